/*
 * Tests the EnumParse and ParseEnum helpers, which accept either member names or numeric strings.
 * EnumParse ignores case unless honorCase is set. TryParse returns null on failure, where Parse
 * throws ArgumentException.
 */
using System;
using RalteRo.Util;
using RalteRo.Util.Text;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U18_EnumParseTests
    {
        [Fact]
        public void U18_EnumParse_ParsesNamesAndNumbers()
        {
            Assert.Equal(DayOfWeek.Monday, EnumParse.Parse<DayOfWeek>("Monday"));
            Assert.Equal(DayOfWeek.Tuesday, EnumParse.Parse<DayOfWeek>("2"));
            // ParseEnum parses member names as well.
            Assert.Equal(DayOfWeek.Friday, ParseEnum.Parse<DayOfWeek>("Friday"));
        }

        [Fact]
        public void HonorCase_DecidesCaseSensitivity()
        {
            Assert.Equal(DayOfWeek.Monday, EnumParse.Parse<DayOfWeek>("monday"));
            Assert.Equal(DayOfWeek.Monday, EnumParse.TryParse<DayOfWeek>("MONDAY"));
            Assert.Null(EnumParse.TryParse<DayOfWeek>("monday", honorCase: true));
            var ex = Assert.Throws<ArgumentException>(() => EnumParse.Parse<DayOfWeek>("monday", honorCase: true));
            // The exception names the method's input parameter, s.
            Assert.Equal("s", ex.ParamName);
        }

        [Fact]
        public void UnknownNames_FailOrThrow()
        {
            Assert.Null(EnumParse.TryParse<DayOfWeek>("Someday"));
            Assert.Throws<ArgumentException>(() => ParseEnum.Parse<DayOfWeek>("Someday"));
        }
    }
}
