/*
 * Checks that LimitInt narrows a long to an int by clamping values outside the int range to
 * int.MinValue or int.MaxValue, while in-range values pass through unchanged.
 */
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U24_LimitRangeTests
    {
        [Fact]
        public void U24_LimitInt_ClampsInsteadOfWrapping()
        {
            Assert.Equal(int.MaxValue, 3000000000L.LimitInt());
            Assert.Equal(int.MinValue, (-3000000000L).LimitInt());
            Assert.Equal(-7, (-7L).LimitInt());
        }
    }
}
