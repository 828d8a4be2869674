using System;
using UnityEngine;

namespace CyviLin.Util
{
    // A helper to manage animations involving floats
    public class AnimatonFloat : Animaton
    {
        #region Properties
        private float Start { get; set; }

        private float End { get; set; }

        public float Actual { get { return CalculateActual(); } }
        #endregion

        // Easy access starting the animation, forcing some parameters
        public void StartAnimation(AnimType type, float start, float end, float constant, Action endAction = null)
        {
            Type = type;
            Start = start;
            End = end;
            Constant = constant;
            EndAction = endAction;

            // A Length of 0 with constant speed makes FractLength NaN.
            Length = Mathf.Abs(end-start);

            StartTimer();
        }

        // Binds an animation to another animation
        public void BindAnimation(Animaton master, float start, float end, Action endAction = null)
        {
            Master = master;
            Start = start;
            End = end;
            EndAction = endAction;

            Length = Mathf.Abs(end-start);
        }

        // Calculates the number immediately after the start respecting the total length of the float animation
        private float CalculateActual()
        {
            var value = Mathf.Lerp(Start, End, FractLength);

            // Completion is detected only when Actual is read, so EndAction runs during that read.
            if (Mathf.Approximately(value, End))
                StopTimer();

            return value;
        }
    }
}
