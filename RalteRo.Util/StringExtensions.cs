/*
 * String helpers: Truncate cuts to at most maxLength characters, e.g. "abcdef" with 3 gives "abc",
 * and TrimEmptyNull trims and turns an empty or whitespace-only result into null.
 */
using System.Linq;

namespace RalteRo.Util
{

    public static class StringExtensions
    {
        public static string Truncate(this string value, int maxLength)
        {
            if (!string.IsNullOrEmpty(value) && value.Length > maxLength)
            {
                return value.Substring(0, maxLength);
            }

            return value;
        }

        public static string TrimEmptyNull(this string value)
        {
            if (value == null)
                return null;

            value = value.Trim();

            return value.Count() == 0 ? null : value;
        }

    }
}
