/*
 * Checks TwoPowBins, which counts values into bins whose width is a power of two. It covers
 * half-open [min, max) and (min, max] semantics, how the bins are labelled, and the result for
 * empty or NaN input.
 */
using System.Linq;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U52_TwoPowBinsTests
    {
        [Fact]
        public void U52_TwoPowBins_MinInclusiveMaxExclusive()
        {
            // Four values go into four bins: width 2^0 = 1 and offset 0 put each value in its own
            // bin.
            var bins = new[] { 0.0, 1, 2, 3 }.TwoPowBins(4, TwoPowBinSemantics.MinInclusiveMaxExclusive);

            Assert.Equal(0, bins.BinSize2Exp);
            Assert.Equal(0, bins.Offset);
            Assert.Equal(new long[] { 1, 1, 1, 1 }, bins.BinCounts);
        }

        [Fact]
        public void U52_TwoPowBins_QualavelPutsUpperBoundsIntoTheLowerBin()
        {
            var bins = new[] { 0.0, 1, 2, 3 }.TwoPowBins(4, TwoPowBinSemantics.Qualavel);

            // With upper-inclusive bins, the value 1 lands in the lower bin together with 0, so
            // three bins cover the four values.
            Assert.Equal(new long[] { 2, 1, 1 }, bins.BinCounts);
        }

        [Theory]
        [InlineData(TwoPowBinSemantics.MinInclusiveMaxExclusive, "[10,12):2 [12,14):1")]
        [InlineData(TwoPowBinSemantics.Qualavel, "(9,10]:1 (10,11]:1 (11,12]:1")]
        public void U52_TwoPowBins_LabelsBinsAfterEmptyLeadingOnes(TwoPowBinSemantics semantics, string expected)
        {
            // Each value is counted with weight 1, and the empty bins below 10 are left out of the
            // labels.
            var bins = new[] { 10.0, 11, 12 }.TwoPowBins(x => x, x => 1L, 16, 0, 16, semantics);
            var open = semantics == TwoPowBinSemantics.Qualavel ? "(" : "[";
            var close = semantics == TwoPowBinSemantics.Qualavel ? "]" : ")";

            // Half-open bins of width 2 hold 10 and 11, then 12, while upper-inclusive bins of
            // width 1 hold one value each.
            Assert.Equal(expected, string.Join(" ", bins.Interpret().Select(b => $"{open}{b.BinMin},{b.BinMax}{close}:{b.Count}")));
        }

        [Fact]
        public void U52_TwoPowBins_OfNothingHasNoCountsAndNaNRangeIsRefused()
        {
            // No values gives no count array at all rather than an empty one, and an all-NaN input
            // has no range and is refused.
            Assert.Null(new double[0].TwoPowBins().BinCounts);
            Assert.Throws<System.InvalidOperationException>(() => new[] { double.NaN }.TwoPowBins());
        }
    }
}
