/*
 * Grows the subtitle from zero scale to its full (1, 1.5, 1) scale. When Session.TitleAnimated is
 * set, StartAnimation runs an animated value toward 1 with a sound and hands endAction to that
 * animation. Otherwise it snaps to full size and calls endAction at once. While the animation
 * runs, Update applies the value raised to the seventh power to all three axes.
 */
using UnityEngine;

using CyviLin.Util;
using Scorched.Core;
using Scorched.Audio;

namespace Scorched.Scenes.Title
{
    public class SubTitleCtrl : MonoBehaviour
    {
        readonly AnimatonFloat animScale = new AnimatonFloat();

        Vector3 actScale;
        Vector3 origScale;

        protected void Awake()
        {
            actScale = Vector3.zero;
            origScale = new Vector3(1.0f, 1.5f, 1f);
            // Starting at zero scale keeps the subtitle invisible until StartAnimation or Display
            // runs.
            transform.localScale = actScale;
        }

        public void StartAnimation(System.Action endAction)
        {
            if(Session.Instance.TitleAnimated)
            {
                animScale.StartAnimation(Animaton.AnimType.ConstantTime, transform.localScale.x, 1, 1.5f, endAction);
                AudioController.Instance.PlaySound(Sound.crashit);
            }
            else
            {
                transform.localScale = origScale;
                endAction();
            }
        }

        public void Display()
        {
            transform.localScale = origScale;
        }

        protected void Update()
        {
            if (animScale.IsAnimating)
            {
                // The seventh power keeps growth small early and steep late: a value of 0.5 gives
                // about 0.008 of full size, and 0.9 gives about 0.48.
                float t = Mathf.Pow(animScale.Actual, 7);
                actScale.x = origScale.x * t;
                actScale.y = origScale.y * t;
                actScale.z = origScale.z * t;

                transform.localScale = actScale;
            }
        }
    }
}
