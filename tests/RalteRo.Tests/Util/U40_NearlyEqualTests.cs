/*
 * Tests NearlyEqual for float and double, with an explicit relative tolerance and with the
 * default, along with the NearlyEqualComparer instances used by Distinct. The examples include
 * infinities, zero against values near zero, and values one rounding step apart.
 */
using System.Linq;
using RalteRo.Util.Math;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U40_NearlyEqualTests
    {
        [Fact]
        public void U40_NearlyEqual_RelativeToleranceAndComparers()
        {
            // 100 and 101 differ by 1, about 1% of their size: inside a 0.01 tolerance but outside
            // 0.001.
            Assert.True(100f.NearlyEqual(101f, 0.01f));
            Assert.False(100f.NearlyEqual(101f, 0.001f));
            Assert.True(100.0.NearlyEqual(101.0, 0.01));
            Assert.False(100.0.NearlyEqual(101.0, 0.001));
            // 1.001 is within 1% of 1.0, so Distinct keeps only the first of them.
            Assert.Equal(new[] { 1.0, 2.0 }, new[] { 1.0, 1.001, 2.0 }.Distinct(NearlyEqualComparer.Epsilon(0.01)));
            Assert.Equal(2, new[] { 1f, 1.001f, 2f }.Distinct(NearlyEqualComparer.Epsilon(0.01f)).Count());
            Assert.True(0f.NearlyEqual(1e-40f, 0.01f));
            // Subnormal values this close to zero count as equal to zero under the given
            // tolerance.
            Assert.True(0.0.NearlyEqual(1e-310, 0.01));
        }

        [Fact]
        public void Defaults_AllowOneRoundingStepButNotAgainstZero()
        {
            Assert.True(float.PositiveInfinity.NearlyEqual(float.PositiveInfinity));
            // 1.0000001f and 1.0000000000000002 are the next representable values above 1, one
            // rounding step away, and the default accepts them.
            Assert.True(1f.NearlyEqual(1.0000001f));
            Assert.True(1.0.NearlyEqual(1.0000000000000002));
            Assert.True(NearlyEqualComparer.Float.Equals(1f, 1.0000001f));
            Assert.True(NearlyEqualComparer.Double.Equals(1.0, 1.0000000000000002));
            // The default tolerance does not treat zero as close to a large value.
            Assert.False(0f.NearlyEqual(1000f));
            Assert.False(0.0.NearlyEqual(1000.0));
            // 1.0001f is many rounding steps above 1, beyond the default tolerance.
            Assert.False(1f.NearlyEqual(1.0001f));
            Assert.False(NearlyEqualComparer.Float.Equals(0f, 1000f));
            Assert.False(NearlyEqualComparer.Double.Equals(0.0, 1000.0));
            Assert.True(NearlyEqualComparer.Double.Equals(3.0, 3.0));
        }
    }
}
