/*
 * Samples cubic Bézier curves as integer points, and reflects points about an origin.
 * CalculateDrawingPoints walks the control points in groups of four that share endpoints, and
 * evaluates each group with the Bernstein form.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyviLin.Util
{
    public static class Bezier
    {
        public static List<IntVector2> CalculateDrawingPoints(List<IntVector2> controlPoints, int segments)
        {
            var drawingPoints = new List<IntVector2>();
            // Consecutive segments share an endpoint, so i advances by 3; with 7 points the
            // segments use indices 0-3 and 3-6, and fewer than 4 points yield an empty list.
            for (var i = 0; i < controlPoints.Count - 3; i += 3)
            {
                var p0 = controlPoints[i];
                var p1 = controlPoints[i + 1];
                var p2 = controlPoints[i + 2];
                var p3 = controlPoints[i + 3];

                // Only the first segment adds its t=0 point, because each later segment starts
                // where the previous one ended and would otherwise duplicate it.
                if (i == 0)
                {
                    drawingPoints.Add(CalculateBezierPoint(0f, p0, p1, p2, p3));
                }

                for (var s = 1; s <= segments; s++)
                {
                    var t = (float) s/segments;
                    drawingPoints.Add(CalculateBezierPoint(t, p0, p1, p2, p3));
                }
            }

            return drawingPoints;
        }

        public static IntVector2 CalculateBezierPoint(float t, IntVector2 p0, IntVector2 p1, IntVector2 p2, IntVector2 p3)
        {
            // The casts truncate toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
            return new IntVector2(
                (int) CalculateBezierCoordinate(t, p0.x, p1.x, p2.x, p3.x),
                (int) CalculateBezierCoordinate(t, p0.y, p1.y, p2.y, p3.y));
        }

        private static float CalculateBezierCoordinate(float t, int p0, int p1, int p2, int p3)
        {
            return Mathf.Pow(1f - t, 3f)*p0 + 3f*Mathf.Pow(1f - t, 2f)*t*p1 + 3f*(1f - t)*Mathf.Pow(t, 2f)*p2 +
                   Mathf.Pow(t, 3f)*p3;
        }

        /// <summary>
        /// Mirrors only x across the vertical line through origin: an origin x of 5 and a point x
        /// of 8 give 2.
        /// </summary>
        public static Vector3 LineReflection(Vector3 origin, Vector3 point)
        {
            return new Vector3
            {
                x = 2*origin.x - point.x,
                y = point.y,
                z = point.z
            };
        }

        public static Vector3 PointReflection(Vector3 origin, Vector3 point)
        {
            return new Vector3
            {
                x = 2*origin.x - point.x,
                y = 2*origin.y - point.y,
                z = point.z
            };
        }

        public static IntVector2 PointReflection(IntVector2 origin, IntVector2 point)
        {
            return new IntVector2
            {
                x = 2 * origin.x - point.x,
                y = 2 * origin.y - point.y
            };
        }
    }
}
