using System;
using System.Security.Cryptography;
using System.Text;

namespace CyviLin.Util
{
    public static class MathUtil
    {
        // The MD5 hash of the UTF-8 text, as lowercase hex
        public static string Md5(string text)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
            var sb = new StringBuilder();
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        // Cuts the value to the given number of decimals, without rounding
        public static float Truncate(float value, int decimals)
        {
            double factor = Math.Pow(10, decimals);
            return (float)(Math.Truncate(value * factor) / factor);
        }
    }
}
