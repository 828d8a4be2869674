/*
 * A minimap-style marker that is tinted by the parent Unit's owner: green if player-controlled,
 * red otherwise, and gray after Die. Ping grows the marker fourfold, and the animation's
 * completion callback then shrinks it back to the scale captured in Awake. Each frame, Update
 * applies the animated scale and resets the world rotation to zero, so the marker stays upright
 * while its parent turns.
 */
using UnityEngine;
using CyviLin.Util;
using static CyviLin.Util.Animaton;

namespace Scorched.Units
{
    public class OverviewPoint : MonoBehaviour
    {
        SpriteRenderer render;
        Unit unit;
        Vector3 origScale;
        AnimatonVector3 animScale = new AnimatonVector3();

        // Use this for initialization
        void Awake()
        {
            origScale = transform.localScale;
        }

        // Use this for initialization
        void Start()
        {
            unit = GetComponentInParent<Unit>();

            if (unit == null)
                return;

            render = GetComponent<SpriteRenderer>();

            if (unit.IsPlayerControlled)
                render.color = Color.green;
            else
                render.color = Color.red;
        }

        public void Die()
        {
            render.color = Color.gray;
        }

        public void Ping()
        {
            // Stopping first lets a new ping start from whatever scale is current. A ping at scale
            // 2, caught mid-return, grows to 8 rather than to four times origScale.
            animScale.StopAnimation();
            animScale.StartAnimation(AnimType.ConstantTime, transform.localScale, transform.localScale * 4, 0.5f, PingBack);
        }

        // Update is called once per frame
        void Update()
        {
            transform.eulerAngles = Vector3.zero;

            if (animScale.IsAnimating)
                transform.localScale = animScale.Actual;
        }

        void PingBack()
        {
            animScale.StartAnimation(AnimType.ConstantTime, transform.localScale, origScale, 0.5f, null);
        }
    }
}
