/*
 * Checks a lazily formatted join, a rewrite that marks integer literals as doubles, and a regex
 * for repeated escaped line breaks.
 */
using System;
using RalteRo.Util.Text;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U50_TextTests
    {
        [Fact]
        public void U50_LazyJoin_JoinsWhenFormatted()
        {
            var items = new System.Collections.Generic.List<int> { 1, 2 };
            // The join is deferred until formatting, so the item added afterwards appears in the
            // output.
            var joined = ", ".LazyJoin(items);
            items.Add(3);
            Assert.Equal("[1, 2, 3]", string.Format("[{0}]", joined));
            // A null sequence yields null, while a null separator throws.
            Assert.Null(", ".LazyJoin<int>(null));
            Assert.Throws<ArgumentNullException>(() => JoinToStringExtensions.LazyJoin(null, items));
        }

        [Fact]
        public void QualifyNumbers_OnlyIntegersAfterOperators()
        {
            // 2 and 4 follow operators and gain ".0", while 3.5 already has a fraction.
            Assert.Equal("x/2.0 + 3.5*y - 4.0", "x/2 + 3.5*y - 4".QualifyNumbersAsDoubles());
            // The leading 10 does not follow an operator and stays an integer.
            Assert.Equal("10/ 25.5", "10/ 25.5".QualifyNumbersAsDoubles());
        }

        [Fact]
        public void DoubleNewLine_MatchesRepeatedEscapedBreaks()
        {
            // The verbatim string holds backslash-n text, and three escaped breaks with a space
            // between them collapse into one match.
            Assert.Equal("a|b", Regexps.DoubleNewLine.Replace(@"a\n \n\nb", "|"));
            // A single escaped break is not matched.
            Assert.Equal("a\\r\\nb", Regexps.DoubleNewLine.Replace("a\\r\\nb", "|"));
            // Real newline characters are not matched.
            Assert.False(Regexps.DoubleNewLine.IsMatch("a\n\nb"));
        }
    }
}
