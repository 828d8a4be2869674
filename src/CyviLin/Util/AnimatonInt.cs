using System;
using UnityEngine;

namespace CyviLin.Util
{
    // A helper to manage animations involving integers
    public class AnimatonInt : Animaton
    {
        #region Properties

        private int Start { get; set; }

        private int End { get; set; }

        public int Actual { get { return CalculateActual(); } }
        #endregion

        // Easy access starting the animation, forcing some parameters
        public void StartAnimation(AnimType type, int start, int end, float constant, Action endAction = null)
        {
            Type = type;
            Start = start;
            End = end;
            Constant = constant;
            EndAction = endAction;

            Length = Math.Abs(end - start);

            StartTimer();
        }

        // Binds an animation to another animation
        public void BindAnimation(Animaton master, int start, int end, Action endAction = null)
        {
            Master = master;
            Start = start;
            End = end;
            EndAction = endAction;

            Length = Math.Abs(end - start);
        }

        // Calculates the number immediately after the start respecting the total length of the int animation
        private int CalculateActual()
        {
            // Rounded, so the animation ends once it is within 0.5 of End, a little before the
            // fraction reaches 1.
            var value = (int)Math.Round(Mathf.Lerp(Start, End, FractLength));

            // EndAction runs every time Actual is read at End until StartTime is cleared. This is
            // safe here because StopTimer clears it first.
            if (value == End)
                StopTimer();

            return value;
        }
    }
}
