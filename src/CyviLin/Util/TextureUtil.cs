using UnityEngine;

namespace CyviLin.Util
{
    /// <summary>
    /// Drawing on textures, pixel by pixel. Coordinates count from the top-left corner: x grows to
    /// the right, y grows downward, and y lands on the engine's row texture.height - y (callers
    /// pass texture.height - worldY to hit a world height). Pixels outside the texture are
    /// skipped. Nothing here calls Apply; callers do that when they are done.
    /// </summary>
    public static class TextureUtil
    {
        // Every pixel becomes transparent
        public static void Clear(this Texture2D texture)
        {
            texture.SetPixels32(new Color32[texture.width * texture.height]);
        }

        // Every pixel becomes the given colour
        public static void FillUp(this Texture2D texture, Color color)
        {
            Color[] colors = new Color[texture.width * texture.height];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = color;
            }
            texture.SetPixels(colors);
        }

        /// <summary>
        /// A straight line with both end points included, thick pixels across (measured along
        /// y for mostly horizontal lines, along x otherwise). With dash and gap above zero it is
        /// broken up: dash pixels drawn, gap pixels left out, starting with a dash.
        /// </summary>
        public static void DrawLine(this Texture2D texture, int x0, int y0, int x1, int y1, Color color, int thick = 1, int dash = 0, int gap = 0)
        {
            SpecLineHelper pattern = new SpecLineHelper(dash, gap);
            DrawPatternLine(texture, x0, y0, x1, y1, color, thick, ref pattern);
        }

        /// <summary>
        /// A dashed line width pixels wide whose rhythm is kept in helper, so a path drawn in
        /// several segments with the same helper stays evenly dashed across the joints.
        /// </summary>
        public static void DrawSpecLine(this Texture2D texture, int x0, int y0, int x1, int y1, Color32 color, int width, ref SpecLineHelper helper)
        {
            DrawPatternLine(texture, x0, y0, x1, y1, color, width, ref helper);
        }

        /// <summary>
        /// The one pixel wide outline of a circle (midpoint algorithm).
        /// </summary>
        public static void DrawCircle(this Texture2D texture, int cx, int cy, int radius, Color color)
        {
            int x = radius;
            int y = 0;
            int err = 1 - radius;
            while (x >= y)
            {
                // One step fills the matching pixel in all eight octants
                Plot(texture, cx + x, cy + y, color);
                Plot(texture, cx - x, cy + y, color);
                Plot(texture, cx + x, cy - y, color);
                Plot(texture, cx - x, cy - y, color);
                Plot(texture, cx + y, cy + x, color);
                Plot(texture, cx - y, cy + x, color);
                Plot(texture, cx + y, cy - x, color);
                Plot(texture, cx - y, cy - x, color);

                y++;
                if (err < 0)
                {
                    err += 2 * y + 1;
                }
                else
                {
                    x--;
                    err += 2 * (y - x) + 1;
                }
            }
        }

        /// <summary>
        /// Every pixel within radius of the centre (radius 0 is the centre pixel alone).
        /// </summary>
        public static void DrawFilledCircle(this Texture2D texture, int cx, int cy, int radius, Color color)
        {
            int limit = radius * radius;
            for (int dy = -radius; dy <= radius; dy++)
            {
                for (int dx = -radius; dx <= radius; dx++)
                {
                    if (dx * dx + dy * dy <= limit)
                    {
                        Plot(texture, cx + dx, cy + dy, color);
                    }
                }
            }
        }

        // Walks the line pixel by pixel (Bresenham) and draws a thick span across it where the
        // pattern says so
        private static void DrawPatternLine(Texture2D texture, int x0, int y0, int x1, int y1, Color color, int thick, ref SpecLineHelper pattern)
        {
            int dx = Mathf.Abs(x1 - x0);
            int dy = -Mathf.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1;
            int sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;

            // Mostly horizontal lines get vertical spans and the other way round, so the dash
            // and gap lengths along the line stay exact
            bool vertical = dx >= -dy;

            int x = x0;
            int y = y0;
            while (true)
            {
                if (pattern.Next(x, y))
                {
                    Span(texture, x, y, color, thick, vertical);
                }
                if (x == x1 && y == y1)
                {
                    break;
                }

                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    y += sy;
                }
            }
        }

        // size pixels in a row or column centred on the pixel; 3 covers one pixel on each side
        private static void Span(Texture2D texture, int x, int y, Color color, int size, bool vertical)
        {
            int from = -(size - 1) / 2;
            int to = from + Mathf.Max(size, 1) - 1;
            for (int i = from; i <= to; i++)
            {
                if (vertical)
                {
                    Plot(texture, x, y + i, color);
                }
                else
                {
                    Plot(texture, x + i, y, color);
                }
            }
        }

        // Sets one top-left based pixel, skipping it when it is off the texture
        private static void Plot(Texture2D texture, int x, int y, Color color)
        {
            int row = texture.height - y;
            if (x < 0 || x >= texture.width || row < 0 || row >= texture.height)
            {
                return;
            }
            texture.SetPixel(x, row, color);
        }
    }

    /// <summary>
    /// The dash rhythm of a line drawn in segments: lineLength pixels drawn, then spaceLength
    /// pixels left out, again and again. Pass the same one by ref to every DrawSpecLine call of a
    /// path. A length of zero or less gives a solid line.
    /// </summary>
    public struct SpecLineHelper
    {
        private int lineLength;
        private int spaceLength;
        private int position;       // pixels walked in the current dash and space
        private bool started;
        private int lastX;          // the last pixel walked, where the next segment starts
        private int lastY;

        public SpecLineHelper(int lineLength, int spaceLength)
        {
            this.lineLength = lineLength;
            this.spaceLength = spaceLength;
            this.position = 0;
            this.started = false;
            this.lastX = 0;
            this.lastY = 0;
        }

        // Moves on to pixel (x, y) and tells whether it is drawn. The joint pixel that ended the
        // previous segment is not counted twice.
        internal bool Next(int x, int y)
        {
            if (started && x == lastX && y == lastY)
            {
                return false;
            }
            started = true;
            lastX = x;
            lastY = y;

            if (lineLength <= 0 || spaceLength <= 0)
            {
                return true;
            }

            bool drawn = position < lineLength;
            position = (position + 1) % (lineLength + spaceLength);
            return drawn;
        }
    }
}
