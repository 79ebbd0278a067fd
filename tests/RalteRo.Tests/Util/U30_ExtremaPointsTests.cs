/*
 * Tests ExtremaPoints, which keeps the ends of a series and its turning points while skipping NaN
 * values, and ApplyFence, which combines each pair of neighbours.
 */
using System.Linq;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U30_ExtremaPointsTests
    {
        [Fact]
        public void U30_ExtremaPoints_KeepsEndsAndTurningPoints()
        {
            // 3 lies on a rising run and is dropped, the repeated 5 is kept once as the peak, NaN
            // is skipped, 2 is a trough and 4 is the last point.
            Assert.Equal(new[] { 1.0, 5, 2, 4 }, new[] { 1.0, 3, 5, 5, double.NaN, 2, 4 }.ExtremaPoints());
            Assert.Equal(new[] { 1f, 5, 2, 4 }, new[] { 1f, 3, 5, 5, float.NaN, 2, 4 }.ExtremaPoints());
        }

        [Fact]
        public void U30_ExtremaPoints_EdgeInputs()
        {
            Assert.Empty(new[] { double.NaN }.ExtremaPoints());
            // A flat series has no turning point and keeps a single value.
            Assert.Equal(new[] { 2.0 }, new[] { 2.0, 2, 2 }.ExtremaPoints());
            Assert.Equal(new[] { 2f }, new[] { 2f, 2, 2 }.ExtremaPoints());
            Assert.Equal(new[] { 1f, 3 }, new[] { float.NaN, 1f, 3 }.ExtremaPoints());
            Assert.Empty(new float[0].ExtremaPoints());
            // Neighbour pairs (1,3) and (3,2) give 3-1 = 2 and 2-3 = -1.
            Assert.Equal(new[] { 2, -1 }, new[] { 1, 3, 2 }.ApplyFence((l, r) => r - l));
        }
    }
}
