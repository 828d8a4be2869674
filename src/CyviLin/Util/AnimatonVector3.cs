using System;
using UnityEngine;

namespace CyviLin.Util
{
    // A helper to manage animations with Vector3 positions
    public class AnimatonVector3 : Animaton
    {
        #region Properties
        private Vector3 Start { get; set; }

        private Vector3 End { get; set; }

        public Vector3 Actual { get { return CalculateActual(); } }
        #endregion

        public void StartAnimation(AnimType type, Vector3 start, Vector3 end, float constant, Action endAction = null)
        {
            Type = type;
            Start = start;
            End = end;
            Constant = constant;
            EndAction = endAction;


            Length = Vector3.Distance(Start, End);

            StartTimer();
        }

        // Binds an animation to another animation
        public void BindAnimation(Animaton master, Vector3 start, Vector3 end, Action endAction = null)
        {
            Master = master;
            Start = start;
            End = end;
            EndAction = endAction;

            Length = Vector3.Distance(Start, End);
        }

        // Calculates the position immediately after the start respecting the total length of the Vector3 animation
        private Vector3 CalculateActual()
        {
            var value = Vector3.Lerp(Start, End, FractLength);

            // Needs every axis to match. Reading Actual is what ends the animation and fires
            // EndAction.
            if (Mathf.Approximately(value.x, End.x) && Mathf.Approximately(value.y, End.y) && Mathf.Approximately(value.z, End.z))
                StopTimer();

            return value;
        }
    }
}
