/*
 * One rock of a castle, acting as a HitTarget. Put readies a rock at a position and scale. A
 * qualifying hit disables its physics, collapses its Castle, reports a consumed Castle asset to
 * the current challenge and returns the rock to the pool. Update recycles rocks that fall below
 * the dashboard line.
 */
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Evaluate;
using Scorched.Units;
using Scorched.Units.Armament;
using UnityEngine;

namespace Scorched.Scenes.Battle 
{
    public class CastleRock : MonoBehaviour, HitTarget
    {
        private int uid;
        private bool hit;

        public Castle Castle { get; set; }
        public Rigidbody2D Body {get;set;}

        public void Put(int x, int y,float scale) {
            uid = SceneController.GetNextUid;
            hit = false;
            transform.localPosition = new Vector3(x, y, 0);
            transform.localScale = new Vector3(scale,scale,1f);
            Body =GetComponent<Rigidbody2D>();
            Body.simulated = true;
        }

	    private void Update () {
            // With the default Dashboard.Height of 120, the line is at y -70.
            if (transform.localPosition.y < -Dashboard.Height+50) {
                ObjectPool.Instance.Recycle(gameObject);
            }
        }

        private void OnCollisionEnter2D(Collision2D ocollider) {
            if (hit) return;
            if (ocollider.gameObject.tag == "Unit") {
                this.Hit(ocollider.gameObject.GetComponent<Unit>(),null,0f);
            }
        }


        /// <summary>
        /// Only a hit from a living, player-controlled unit with effectiveness of at least 0.5
        /// counts. Simulation is turned off before Castle.Hit, so this rock is skipped when the
        /// others turn dynamic.
        /// </summary>
        public void Hit(Unit unit, Projectile projectile,float effectiveness) {
            if (!unit.Alive) return;
            if (!unit.IsPlayerControlled) return;
            if (effectiveness < 0.5f) return;
            hit = true;
            Body.simulated = false;
            Castle.Hit();
            AudioController.Instance.PlaySound(Sound.crash,0.2f);
            Objective.Instance.Challenge.Consumed(Asset.Castle,1);
            ObjectPool.Instance.Recycle(gameObject);
        }

        public float GetDistance(Projectile projectile) {
            return Vector3.Distance(projectile.transform.position, transform.position);
        }


        public int GetUid() {
            return uid;
        }
    }
}
