using System;
using UnityEngine;
using UnityEngine.UI;

namespace CyviLin.Util
{
    /// <summary>
    /// The base class for timed animations. A StartTime of 0 means stopped. A bound child animation
    /// takes its progress and running state from Master.
    /// </summary>
    public class Animaton
    {
        public enum AnimType
        {
            ConstantTime,   // The animation have the same time to execute, and the speed will vary depending on the length
            ConstantSpeed   // The animation have the same speed, so durations will vary depending on the length
        }

        public Animaton()
        {
            Master = null;
            EndAction = null;
           
            // Passing true resets without running an end action.
            StopTimer(true);
        }

        #region Apply Values
        // Set the value to an TextMesh object
        public void SetTransparency(TextMesh text)
        {
            // Fails with a cast error unless the instance is an AnimatonInt.
            SetTransparency(text, ((AnimatonInt)this).Actual);
        }

        public static void SetTransparency(TextMesh text, int value)
        {
            // The cast wraps values outside 0 to 255. Example: 256 becomes 0.
            SetTransparency(text, (byte) value);
        }

        public static void SetTransparency(TextMesh text, byte value)
        {
            var origColor = (Color32)text.color;
            origColor.a = value;
            text.color = origColor;
        }

        // Set the value to an Text object (unity UI)
        public void SetTransparency(Text text)
        {
            SetTransparency(text, ((AnimatonInt)this).Actual);
        }

        public static void SetTransparency(Text text, int value)
        {
            SetTransparency(text, (byte) value);
        } 

        public static void SetTransparency(Text text, byte value)
        {
            var origColor = (Color32)text.color;
            origColor.a = value;
            text.color = origColor;
        }

        // Set the value to an Image object (unity UI)
        public void SetTransparency(Image image)
        {
            SetTransparency(image, ((AnimatonInt)this).Actual);
        }

        public static void SetTransparency(Image image, int value)
        {
            SetTransparency(image, (byte)value);
        }

        public static void SetTransparency(Image image, byte value)
        {
            var origColor = (Color32)image.color;
            origColor.a = value;
            image.color = origColor;
        }

        // Set the value to a SpriteRenderer object
        public void SetTransparency(SpriteRenderer renderer)
        {
            SetTransparency(renderer, ((AnimatonInt)this).Actual);
        }

        public static void SetTransparency(SpriteRenderer renderer, int value)
        {
            SetTransparency(renderer, (byte)value);
        }

        public static void SetTransparency(SpriteRenderer renderer, byte value)
        {
            var origColor = (Color32)renderer.color;
            origColor.a = value;
            renderer.color = origColor;
        }

        // Set the value to a CanvasGroup object
        public void SetTransparency(CanvasGroup group)
        {
            SetTransparency(group, ((AnimatonInt)this).Actual);
        }

        public static void SetTransparency(CanvasGroup group, int value)
        {
            SetTransparency(group, (byte)value);
        }

        public static void SetTransparency(CanvasGroup group, byte value)
        {
            // Maps 0 to 255 onto CanvasGroup alpha from 0 to 1.
            group.alpha = value / 255f;
        }
        #endregion

        #region Properties

        protected AnimType Type { get; set; }

        // The intirinsec constant of the animation (can be time or speed)
        protected float Constant { get; set; }

        // The time when the animation started to run
        private float StartTime { get; set; }

        // Function to be executed when the animation reach its end
        protected Action EndAction { get; set; }

        // The total length of the animation. Can be a timespan or a distance.
        protected float Length { get; set; }

        /// <summary>
        /// The fractional length of the animation between 0 and 1, where 1 mean the end of the animation process
        /// </summary>
        public float FractLength
        {
            get
            {
                if (Master == null)
                {
                    float fract = 0;
                    if (Type == AnimType.ConstantTime)
                    {
                        // A duration of zero completes at once instead of dividing by zero.
                        if(Constant == 0)
                            fract = 1;
                        else
                            fract = (GetTime()-StartTime)/Constant;
                    }
                    else
                    { 
                        // Progress is elapsed time multiplied by speed, as a fraction of Length. A
                        // Length of 0 gives infinity or NaN.
                        var progress = (GetTime() - StartTime) * Constant;
                        fract = progress / Length;
                    }

                    // Clamped at 1 so that lerps end exactly on End. No lower clamp is needed
                    // because elapsed time is never negative.
                    if (fract > 1)
                        fract = 1;

                    return fract;
                }
                else
                {
                    return Master.FractLength;
                }
            }
        }

        // A reference to the master animation, if not null, this is a child animation
        protected Animaton Master { get; set; }

        public bool IsAnimating
        {
            get
            {
                if (Master == null)
                    return StartTime != 0;
                else
                    return Master.IsAnimating;
            }
        }
        #endregion

        // Stops this animation from being a child
        public void UnBindAnimation()
        {
            Master = null;
        }

        #region Helper functions

        private float GetTime()
        {
            return Time.realtimeSinceStartup;
        }

        // Marks the animation timer as started
        protected void StartTimer()
        {
            StartTime = GetTime();
        }

        // Marks the animation timer as stopped and execute the endActionUsed (if any)
        protected void StopTimer(bool initial = false)
        {
            // The timer is cleared before EndAction runs, so the action can start a new animation.
            StartTime = 0;

            if (initial)
                return;

            if(EndAction != null)
                EndAction();
        }
        #endregion

        // Immediately stop the animation
        public void StopAnimation()
        {
            Master = null;
            StopTimer(true);
        }
    }

    // The extension forms of Animaton's transparency setters
    public static class AnimatonExtensions
    {
        public static void SetTransparency(this Text text, int value)
        {
            Animaton.SetTransparency(text, value);
        }

        public static void SetTransparency(this SpriteRenderer renderer, int value)
        {
            Animaton.SetTransparency(renderer, value);
        }
    }
}
