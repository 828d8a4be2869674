using System;

namespace CyviLin.Util
{
    /// <summary>
    /// A point of whole numbers (pixels, map positions). A class: it may be null and changed in place.
    /// </summary>
    [Serializable]
    public class IntVector2
    {
        public int x;
        public int y;

        public IntVector2() { }

        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public IntVector2(IntVector2 other) : this(other.x, other.y) { }

        public static IntVector2 zero { get { return new IntVector2(0, 0); } }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
