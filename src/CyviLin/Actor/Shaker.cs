/*
 * Makes the attached object sway and rumble in a repeating cycle while Shaking is true: a rest of
 * StaticPeriod real-time seconds, then a ramp up and a ramp down of an AnimatonFloat, each given
 * half of ShakingPeriod. Update drives the local position and z rotation from sine and cosine
 * waves scaled by the animation's current value, and scales the audio volume the same way.
 * Coroutines move MyStatus through Hold, Static, ShakeUp and ShakeDown. Each step checks the
 * status it expects before advancing, so clearing Shaking, which forces Hold, makes a pending step
 * see the change and stop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyviLin.Util;

namespace CyviLin.Actor
{
    public class Shaker : MonoBehaviour
    {
        private AudioSource Source;
        public float ShakingPeriod = 3f;
        public float StaticPeriod = 2f;
        public float HorizontalAmplitude = 3f;
        public float HorizontalSpeed = 250f;
        public float VerticalAmplitude = 2.5f;
        public float VerticalSpeed = 150f;

        public bool Shaking;

        private enum Status
        {
            Hold,
            ShakeUp,
            ShakeDown,
            Static
        }

        /// <summary>
        /// Animation value cached on each shaking frame; it scales both the motion amplitude and
        /// the volume.
        /// </summary>
        private float actual;
        /// <summary>
        /// Base volume captured when the AudioSource is assigned; the played volume is this times
        /// actual.
        /// </summary>
        private float volume;

        Status MyStatus;

        private readonly AnimatonFloat animShaker = new AnimatonFloat();

        public AudioSource AudioSource
        {
            get { return Source; }
            // The setter reads the source's volume, so assigning null here throws.
            set { Source = value; volume = Source.volume; }
        }

        void Start()
        {
            MyStatus = Status.Hold;
        }

        void Update()
        {
            if (!Shaking)
            {
                // Forcing Hold resets the cycle and makes the status check of any waiting
                // coroutine fail.
                MyStatus = Status.Hold;
                transform.localEulerAngles = Vector3.zero;
                if (AudioSource != null)
                    AudioSource.Stop();
                return;
            }

            if (MyStatus == Status.ShakeUp || MyStatus == Status.ShakeDown)
            {
                actual = animShaker.Actual;

                Vector3 position = transform.localPosition;
                // The position is overwritten, not offset, so the object oscillates around its
                // parent's origin. Example: with HorizontalAmplitude 3 and actual 0.5, x swings
                // between -1.5 and 1.5.
                position.x = HorizontalAmplitude * Mathf.Sin(Time.time * HorizontalSpeed) * actual;
                position.y = VerticalAmplitude * Mathf.Cos(Time.time * VerticalSpeed) * actual;
                transform.localPosition = position;

                Vector3 angle = transform.localEulerAngles;
                angle.z = HorizontalAmplitude * Mathf.Cos(Time.time * HorizontalSpeed) * actual;
                transform.localEulerAngles = angle;

                if (AudioSource != null)
                    AudioSource.volume = volume * actual;
            }

            // Hold is reached at Start, after Shaking is cleared and when the down ramp ends, so
            // this is what restarts the cycle.
            if (MyStatus == Status.Hold)
                StartStatic();
        }

        void StartShakeUp()
        {
            if (MyStatus != Status.Static)
                return;

            StartCoroutine(ShakeUp());
        }

        IEnumerator ShakeUp()
        {
            yield return null;
            // The ramp is given 0, 1 and half the shaking period, e.g. 1.5 s for the default 3 s,
            // with StartShakeDown passed as the step to run afterwards.
            animShaker.StartAnimation(Animaton.AnimType.ConstantTime, 0, 1, ShakingPeriod / 2, StartShakeDown);
            MyStatus = Status.ShakeUp;
            if (AudioSource != null)
                AudioSource.Play();
        }

        void StartShakeDown()
        {
            if (MyStatus != Status.ShakeUp)
                return;

            MyStatus = Status.ShakeDown;
            StartCoroutine(ShakeDown());
        }

        IEnumerator ShakeDown()
        {
            yield return null;
            animShaker.StartAnimation(Animaton.AnimType.ConstantTime, 1, 0, ShakingPeriod / 2, () =>
            {
                // Returning to Hold lets the next Update begin another rest period.
                MyStatus = Status.Hold;
            });
        }

        void StartStatic()
        {
            if (MyStatus != Status.Hold)
                return;

            MyStatus = Status.Static;
            StartCoroutine(GoStatic());
        }

        IEnumerator GoStatic()
        {
            if (AudioSource != null)
                AudioSource.Stop();
            // A realtime wait, so the rest length ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(StaticPeriod);
            StartShakeUp();
        }
    }
}
