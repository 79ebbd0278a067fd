using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U52_TwoPowBinsTests
    {
        [Fact]
        public void U52_TwoPowBins_MinInclusiveMaxExclusive()
        {
            var bins = new[] { 0.0, 1, 2, 3 }.TwoPowBins(4, TwoPowBinSemantics.MinInclusiveMaxExclusive);

            Assert.Equal(0, bins.BinSize2Exp);
            Assert.Equal(0, bins.Offset);
            Assert.Equal(new long[] { 1, 1, 1, 1 }, bins.BinCounts);
        }

        [Fact]
        public void U52_TwoPowBins_QualavelPutsUpperBoundsIntoTheLowerBin()
        {
            var bins = new[] { 0.0, 1, 2, 3 }.TwoPowBins(4, TwoPowBinSemantics.Qualavel);

            Assert.Equal(new long[] { 2, 1, 1 }, bins.BinCounts);
        }

        [Fact]
        public void U52_TwoPowBins_OfNothingHasNoCountsAndNaNRangeIsRefused()
        {
            Assert.Null(new double[0].TwoPowBins().BinCounts);
            Assert.Throws<System.InvalidOperationException>(() => new[] { double.NaN }.TwoPowBins());
        }
    }
}
