using System.Collections;
using UnityEngine;

namespace CyviLin.Util
{
    // A static class to hold some functions to control Coroutine execution
    public static class CoroutineUtil
    {
        // Coroutine running on real time rather than game time
        public static IEnumerator WaitForSecondsRealTime(float delay)
        {
            // The outer loop runs only once.
            bool keepGoing = true;
            while (keepGoing)
            {
                // Uses real time, so timeScale and pauses do not affect it. It yields each frame
                // until the delay has passed.
                float pauseEndTime = Time.realtimeSinceStartup + delay;
                while (Time.realtimeSinceStartup < pauseEndTime)
                {
                    yield return 0;
                }
                keepGoing = false;
            }
        }
    }
}
