/*
 * Checks that LeastCommonMultiple returns the smallest span every interval divides (60 ms for 4, 6
 * and 10 ms) and refuses an empty list.
 */
using System;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U22_IntervalLeastCommonMultipleTests
    {
        [Fact]
        public void U22_LeastCommonMultiple_OfMillisecondIntervals()
        {
            var lcm = new[] { Interval.FromMillis(4), Interval.FromMillis(6), Interval.FromMillis(10) }.LeastCommonMultiple();

            Assert.Equal(TimeSpan.FromMilliseconds(60), lcm.AsTimeSpan());
        }

        [Fact]
        public void U22_LeastCommonMultiple_OfNothingIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new Interval[0].LeastCommonMultiple());
        }
    }
}
