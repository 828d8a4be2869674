using UnityEngine;



namespace Scorched.Core
{
    static class LevelBasics
    {
        // Max and min stop height
        public static float MaxStopHeight
        {
            get
            {
                // Top bound sits 90 units below the upper camera edge, so it moves with the main
                // camera's orthographic size.
                return Camera.main.orthographicSize - 90;
            }
        }

        public static float MinStopHeight
        {
            get
            {
                // Bottom bound sits 240 units above the lower camera edge; with a size under 165
                // it rises above MaxStopHeight.
                return -Camera.main.orthographicSize + 240;
            }
        }

        // Min distance between two stops
        public static float MinDistance
        {
            get
            {
                // Example: size 500 gives 410 and -260, a span of 670 and a distance of 268.
                return (MaxStopHeight - MinStopHeight) / 2.5f;
            }
        }

        // Difference of two stops height
        public static float MinHeightDiff
        {
            get
            {
                return MinDistance / 3.0f;
            }
        }

        // Width of ground slice
        public static int SliceWidth
        {
            get
            {
                return 166;
            }
        }
    }
}
