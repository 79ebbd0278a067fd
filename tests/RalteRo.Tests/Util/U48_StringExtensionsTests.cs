/*
 * Checks Truncate, which keeps at most the given number of leading characters. Also checks
 * TrimEmptyNull, which trims whitespace and turns an all-whitespace result into null.
 */
using System;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U48_StringExtensionsTests
    {
        [Fact]
        public void U48_StringExtensions_TruncateAndTrimEmptyNull()
        {
            Assert.Equal("abc", "abcdef".Truncate(3));
            Assert.Equal("ab", "ab".Truncate(3));
            Assert.Equal("a b", "  a b \t".TrimEmptyNull());
            // Tabs count as whitespace, so nothing is left and null is returned.
            Assert.Null(" \t ".TrimEmptyNull());
        }

        [Fact]
        public void Truncate_NullOrEmptyPassThrough_NegativeLengthThrows()
        {
            // Null and empty strings are returned before the length is checked, so -1 throws only
            // for a non-empty string.
            Assert.Null(((string)null).Truncate(-1));
            Assert.Equal("", "".Truncate(-1));
            Assert.Null(((string)null).TrimEmptyNull());
            Assert.Throws<ArgumentOutOfRangeException>(() => "abc".Truncate(-1));
        }
    }
}
