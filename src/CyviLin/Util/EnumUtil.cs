using System;
using System.Text;

namespace CyviLin.Util
{
    public class EnumUtil
    {
        public EnumUtil()
        {
        }

        // Get a random enum value
        public static T GetRandom<T>()
        {
            Array values = Enum.GetValues(typeof(T));
            // Rnd.Next returns values below its argument, so every index is in range.
            return (T)values.GetValue(Rnd.Next(values.Length));
        }

        // Get the text of an enum
        public static string GetTextValue<T>(object value)
        {
            var sb = new StringBuilder();
            // Value names that are not defined give a null name, and the next line then throws.
            var str = Enum.GetName(typeof(T), value);
            var chars = str.ToCharArray();

            // Add space to text
            for (var i = 0; i < chars.Length; i++)
            {
                // Puts a space before each capital letter except the first. Example: "LongClick"
                // becomes "Long Click".
                if (Char.IsUpper(chars[i]) && i > 0)
                {
                    sb.Append(" ");
                }

                sb.Append(chars[i]);
            }

            return sb.ToString();
        }
    }
}
