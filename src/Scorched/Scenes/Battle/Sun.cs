/*
 * Sun sprite that starts at a random x between -400 and 400 (y 300, z 120) and, every frame, turns
 * to face a point offset by Origo from the camera.
 */
namespace Scorched.Scenes.Battle
{
    using CyviLin.Util;
    using UnityEngine;

    public class Sun : MonoBehaviour
    {
        public SpriteRenderer Main;
        public SpriteRenderer Tail;
        private readonly Vector3 Origo = new Vector3(0, 30, 120);

        private void Start()
        {
            // set starting position - x is random
            this.transform.localPosition = new Vector3(Rnd.Range(-400f, 400f), 300, 120);
        }

        public void SetDaylight()
        {
            this.Main.color = ColorUtil.ToColor("FFFFFFFF");
            this.Tail.enabled = true;
        }

        /// <summary>
        /// Night mode swaps the tint and hides the tail; SetDaylight sets its own tint and shows
        /// the tail again.
        /// </summary>
        public void SetNightLight()
        {
            this.Main.color = ColorUtil.ToColor("FFFFFF64");
            this.Tail.enabled = false;
        }

        /// <summary>
        /// Atan2 gives the angle of the target vector from the +x axis. Adding 90 degrees turns the
        /// sprite so its local −y axis points at the target. For example, a target straight below
        /// gives −90 + 90 = 0, so no rotation.
        /// </summary>
        private void Update()
        {
            // compute vector to move
            Vector3 moveVector = Camera.main.transform.position + this.Origo - this.transform.position;

            // compute angle to rotate
            float degrees = Mathf.Atan2(moveVector.y, moveVector.x) * Mathf.Rad2Deg + 90;

            // rotate
            this.transform.rotation = Quaternion.AngleAxis(degrees, Vector3.forward);
        }
    }
}
