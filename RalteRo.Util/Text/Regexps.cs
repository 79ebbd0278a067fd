/*
 * Matches two or more repetitions of the same line-break escape text, with only spaces or tabs
 * between repetitions.
 */
using System.Text.RegularExpressions;

namespace RalteRo.Util.Text
{
    public static class Regexps
    {
        public static Regex DoubleNewLine = new Regex(@"(\\r\\n|\\r|\\n)([ \t]*\1)+", RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
