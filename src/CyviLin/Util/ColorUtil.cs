/*
 * Converts colors to and from hexadecimal strings with two digits per channel, pads strings with
 * zeros, and builds random colors. The Color overloads convert to Color32 and pass to the
 * byte-based formatter; ToColor reads the same layout back and turns parse failures into a log
 * line and transparent black.
 */
using UnityEngine;
using CyviLin.Util;
using System;

namespace CyviLin.Util
{
    public static class ColorUtil
    {
        public static string ToHexaString(Color color)
        {
            return ToHexaString((Color32)color, false);
        }

        public static string ToHexaString(Color color, bool includeAlpha)
        {
            return ToHexaString((Color32)color, includeAlpha);
        }

        public static string ToHexaString(Color32 color, bool includeAlpha)
        {
            string red, green, blue, alpha;

            // "X" formatting of a byte gives one or two uppercase digits with no padding, so 10
            // becomes "A"; the loops below pad it to "0A".
            red = color.r.ToString("X").ToUpper();
            green = color.g.ToString("X").ToUpper();
            blue = color.b.ToString("X").ToUpper();
            alpha = color.a.ToString("X").ToUpper();

            while (red.Length < 2) red = "0" + red;
            while (green.Length < 2) green = "0" + green;
            while (blue.Length < 2) blue = "0" + blue;
            while (alpha.Length < 2) alpha = "0" + alpha;

            // With alpha the result is RRGGBBAA, otherwise RRGGBB, the layout ToColor reads.
            if (includeAlpha)
                return red + green + blue + alpha;

            return red + green + blue;
        }


        public static Color ToColor(string hexastr)
        {
            Color color = new Color(0, 0, 0);
            // Null or empty input skips parsing and returns opaque black, because this Color
            // constructor sets alpha to 1.
            if (hexastr != null && hexastr.Length > 0)
            {
                try
                {
                    // Input shorter than six characters makes Substring throw, which the catch
                    // turns into transparent black; "FF8000" gives r 1, g about 0.5 and b 0.
                    color.r = (Int32.Parse(hexastr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) / 255.0F);
                    color.g = (Int32.Parse(hexastr.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) / 255.0F);
                    color.b = (Int32.Parse(hexastr.Substring(4, 2), System.Globalization.NumberStyles.HexNumber) / 255.0F);

                    // Only exactly eight characters supply an alpha; any other length ignores the
                    // extra characters and stays opaque.
                    if (hexastr.Length == 8)
                        color.a = (Int32.Parse(hexastr.Substring(6, 2), System.Globalization.NumberStyles.HexNumber) / 255.0F);
                    else
                        color.a = 1.0f;
                }
                catch (Exception e)
                {
                    Debug.Log("Could not convert " + hexastr + " to Color. " + e);
                    return new Color(0, 0, 0, 0);
                }
            }

            return color;
        }

        // Add zeros in front of a string until it reaches certain length. Useful for HEXA color conversion
        public static string FillLeadZeros(string value, int length)
        {
            // Strings at or past the length are returned unchanged; "F" with length 2 becomes
            // "0F".
            while (value.Length < length)
                value = "0" + value;

            return value;
        }

        // Append zeros at the end of a string until it reaches certain length.
        public static string FillTrailZeros(string value, int length)
        {
            while (value.Length < length)
                value = value + "0";

            return value;
        }

        // Gets a random color
        public static Color32 GetRandom(bool randomTransparency = false)
        {
            // Rnd.Range excludes its upper bound, so a random channel never reaches 255.
            return new Color32((byte)Rnd.Range(0, 255), (byte)Rnd.Range(0, 255), (byte)Rnd.Range(0, 255),
                randomTransparency ? (byte)Rnd.Range(0, 255) : (byte)255);
        }
    }
}
