using System.Text;

namespace CyviLin.Util
{
    public static class StringUtil
    {
        // The last count characters (the whole text when it is shorter)
        public static string Tail(string text, int count)
        {
            return text.Length <= count ? text : text.Substring(text.Length - count);
        }

        // The text with a combining long stroke over each character
        public static string StrikeThrough(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text) sb.Append(c).Append('\u0336');
            return sb.ToString();
        }
    }
}
