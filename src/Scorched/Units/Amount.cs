/*
 * Tracks a gauge value such as shield or life against a maximum, clamping writes to the maximum
 * once one is set, and reports it as a percentage or on a Progress bar.
 */
using Scorched.UI;
using System;
using UnityEngine;

namespace Scorched.Units
{
    /// <summary>
    /// シールドやライフ等の容量の管理クラス
    /// </summary>
    public class Amount
    {
        private bool maxInitialised;
        private float stvalue;
        private float maximum;

        public Amount()
        {
            Maximum = 0f;
            Value = 0.0f;
            // Setting Maximum above turned the flag on, so it is cleared again: a new Amount does
            // not clamp until Maximum is assigned.
            maxInitialised = false;
        }


        public float Value
        {
            get
            {
                return stvalue;
            }
            set
            {
                stvalue = value;
                // Only the upper bound is kept; changing Maximum later does not clamp the stored
                // value again.
                if (maxInitialised && stvalue > Maximum)
                {
                    stvalue = Maximum;
                }
            }
        }

        public float Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                maximum = value;
                maxInitialised = true;
            }
        }

        public float Percent
        {
            get
            {
                return (Value / Maximum) * 100f;
            }
        }

        public void Adjust(float value)
        {
            Value += value;
        }

        public Amount Clone()
        {
            return new Amount() { maxInitialised = maxInitialised, stvalue = stvalue, maximum = maximum };

        }

        public void UpdateProgress(Progress progress)
        {
            progress.SetPercent(0, Maximum, Value);
        }
    }
}
