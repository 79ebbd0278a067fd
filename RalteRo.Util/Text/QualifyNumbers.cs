/*
 * Appends ".0" to integers that follow +, -, * or /, so "x / 2" becomes "x / 2.0". Numbers like
 * "3.5", or integers with no operator before them, are left unchanged.
 */
using System.Text.RegularExpressions;

namespace RalteRo.Util.Text
{
    public static class QualifyNumbers
    {
        private static readonly Regex ReplaceRegex = new Regex(@"(?:[\-\+\*\/]\s*)([0-9]+)(?!\.)\b");

        private static string Replace(Match m) => $"{m.Value}.0";

        public static string QualifyNumbersAsDoubles(this string s) => ReplaceRegex.Replace(s, Replace);
    }
}
