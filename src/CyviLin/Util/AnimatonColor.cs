using System;
using UnityEngine;
using UnityEngine.UI;

namespace CyviLin.Util
{
    public class AnimatonColor : Animaton
    {
        #region Properties
        private Color32 Start { get; set; }

        private Color32 End { get; set; }
        
        public Color32 Actual { get { return CalculateActual(); } }

        #endregion

        // Easy access for starting the animation for Colors
        public void StartAnimation(AnimType type, Color32 start, Color32 end, float constant, Action endAction = null)
        {
            Type = type;
            Start = start;
            End = end;
            Constant = constant;
            EndAction = endAction;

            // Length matters only for constant speed. Alpha is left out of it, so changing only
            // alpha gives a Length of 0.
            Length = CalculateLength(Start, End);

            StartTimer();
        }

        // Binds the Color animation to another animation
        public void BindAnimation(Animaton master, Color32 start, Color32 end, Action endAction = null)
        {
            // A child does not start a timer: it follows the master's progress and running state.
            Master = master;
            Start = start;
            End = end;
            EndAction = endAction;

            Length = CalculateLength(Start, End);
        }

        // Calculates the number immediately after the start respecting the total length of the Color animation
        private Color32 CalculateActual()
        {
            var value = Color32.Lerp(Start, End, FractLength);

            // Reaching End stops the timer, which here is the master's only when unbound. A bound
            // child stops only its own unused timer but still runs its EndAction.
            if (value.r == End.r && value.g == End.g && value.b == End.b && value.a == End.a)
                StopTimer();

            return value;
        }

        // Calculates the distance between two colors, as if they were RGB vectors
        private float CalculateLength(Color32 start, Color32 end)
        {
            Vector3 a = new Vector3(start.r, start.g, start.b);
            Vector3 b = new Vector3(end.r, end.g, end.b);

            return Vector3.Distance(a, b);
        }
    }
}
