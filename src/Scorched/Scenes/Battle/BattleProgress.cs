/*
 * Drives a horizontal progress bar with up to three star markers. The value is set directly or, by
 * TimeBased, counts down to zero or up to MaxValue each frame, invoking OnDone when it passes that
 * limit. Refresh shrinks the fill by moving its right offset, places each star at its trigger
 * point, and swaps star sprites as the value crosses triggers, playing a sound for each swap while
 * shown. Redraws happen only while Base is enabled, and the bar starts hidden.
 */
using Scorched.Audio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle
{
    public class BattleProgress : MonoBehaviour
    {
        public TimeBase TimeBased;

        public Image Base;
        public Image Progress;
        public float MaxValue;

        [SerializeField]
        private float value;
        public float Value
        {
            get => value;
            set
            {
                this.value = value;
                // While hidden the redraw is skipped; showing the bar later through Visible calls
                // Refresh.
                if (Base.enabled)
                    Refresh();
            }
        }

        public Image Star1;
        public float Star1Trigger;

        public Image Star2;
        public float Star2Trigger;

        public Image Star3;
        public float Star3Trigger;

        public Sprite StarDisabled;
        public Sprite StarEnabled;

        public bool Visible
        {
            set
            {
                // Refresh runs before Base is enabled, so sprite swaps made while showing play no
                // sound.
                if (value)
                    Refresh();
                Base.enabled = value;
                Progress.enabled = value;
                Star1.enabled = value;
                Star2.enabled = value;
                Star3.enabled = value;
            }
        }

        public MyOnDone OnDone;

        private void Awake()
        {
            Visible = false;
        }

        private void Update()
        {
            // Counting stops at 0; OnDone is invoked only when a frame's subtraction goes below 0,
            // after which value is clamped.
            if (TimeBased == TimeBase.Wane && value > 0)
            {
                value -= Time.deltaTime;
                if (value < 0)
                {
                    value = 0;
                    OnDone.Invoke();
                }
                if (Base.enabled)
                    Refresh();
            }

            // Mirrors the countdown, stopping at MaxValue and invoking OnDone only when a frame
            // overshoots it.
            if (TimeBased == TimeBase.Grow && value < MaxValue)
            {
                value += Time.deltaTime;
                if (value > MaxValue)
                {
                    value = MaxValue;
                    OnDone.Invoke();
                }
                if (Base.enabled)
                    Refresh();
            }
        }

        private void Refresh()
        {
            // The fill changes only while value lies within 0 to MaxValue; the stars are updated
            // either way.
            if (value >= 0 && MaxValue >= value)
            {
                var width = ((RectTransform) transform).rect.width;
                // The right offset is the unfilled share; e.g. width 200, MaxValue 10, value 4
                // gives 120, leaving 80 filled.
                var fillRight = (width / MaxValue) * (MaxValue - value);
                var offsetMax = Progress.transform.GetComponent<RectTransform>().offsetMax;
                offsetMax.x = -fillRight;
                Progress.transform.GetComponent<RectTransform>().offsetMax = offsetMax;
            }

            // A negative trigger hides that star.
            if (Star1Trigger < 0)
            {
                Star1.enabled = false;
            }
            else
            {
                SetStarPosition(Star1, Star1Trigger);

                var oldSprite = Star1.sprite;
                Star1.sprite = value >= Star1Trigger ? StarEnabled : StarDisabled;
                // A sound plays only when the sprite actually changes while shown: starup on
                // reaching the trigger, stardown on dropping below it.
                if (oldSprite != Star1.sprite && Base.enabled)
                    AudioController.Instance.PlaySound(value >= Star1Trigger ? Sound.starup : Sound.stardown);

                Star1.enabled = true;
            }

            if (Star2Trigger < 0)
            {
                Star2.enabled = false;
            }
            else
            {
                SetStarPosition(Star2, Star2Trigger);

                var oldSprite = Star2.sprite;
                Star2.sprite = value >= Star2Trigger ? StarEnabled : StarDisabled;
                if (oldSprite != Star2.sprite && Base.enabled)
                    AudioController.Instance.PlaySound(value >= Star2Trigger ? Sound.starup : Sound.stardown);

                Star2.enabled = true;
            }

            if (Star3Trigger < 0)
            {
                Star3.enabled = false;
            }
            else
            {
                SetStarPosition(Star3, Star3Trigger);

                var oldSprite = Star3.sprite;
                Star3.sprite = value >= Star3Trigger ? StarEnabled : StarDisabled;
                if (oldSprite != Star3.sprite && Base.enabled)
                    AudioController.Instance.PlaySound(value >= Star3Trigger ? Sound.starup : Sound.stardown);

                Star3.enabled = true;
            }
        }

        private void SetStarPosition(Image star, float triggerValue)
        {
            var width = ((RectTransform) transform).rect.width;
            // Maps the trigger onto the bar measured from its center; e.g. width 200, MaxValue 10,
            // trigger 4 gives position 20 and x -20, which is 80 units from the left edge.
            var position = (width / MaxValue) * (MaxValue - triggerValue) - width / 2;

            var localPosition = star.transform.localPosition;
            localPosition.x = -position;
            star.transform.localPosition = localPosition;
        }

        /// <summary>
        /// Counts by sprite, so it reflects the last Refresh rather than the current value, and a
        /// star hidden by a negative trigger keeps whatever sprite it had.
        /// </summary>
        public int ActiveStarCount
        {
            get
            {
                var star = 0;
                if (Star1.sprite == StarEnabled)
                    star++;
                if (Star2.sprite == StarEnabled)
                    star++;
                if (Star3.sprite == StarEnabled)
                    star++;
                return star;
            }
        }

        /// <summary>
        /// With None, the value changes only through Value.
        /// </summary>
        public enum TimeBase
        {
            None,
            Grow,
            Wane
        };

        /// <summary>
        /// Serializable so OnDone's listeners can be set in the Inspector.
        /// </summary>
        [System.Serializable]
        public class MyOnDone : UnityEvent{}
    }
}
