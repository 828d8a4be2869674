using UnityEngine;

namespace CyviLin.Util
{
    public static class ScreenUtil
    {
        // The screen's diagonal from its pixel size and density
        public static float DeviceDiagonalSizeInInches()
        {
            float width = Screen.width / Screen.dpi;
            float height = Screen.height / Screen.dpi;
            return Mathf.Sqrt(width * width + height * height);
        }
    }
}
