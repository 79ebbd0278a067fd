/*
 * Checks the statistics extensions that skip NaN and infinite values on double and float arrays.
 * It covers running Knuth mean and variance, compensated summation, pooled group statistics and
 * default substitution. Each expected result is worked out from the valid samples only.
 */
using System.Linq;
using RalteRo.Util.Math;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U41_NanInfStatisticsTests
    {
        /// <summary>
        /// Only 2, 4 and 6 are valid here, so every skipping statistic works on three values with
        /// mean 4.
        /// </summary>
        static readonly double[] Samples = { 2, double.NaN, 4, double.PositiveInfinity, 6 };

        [Fact]
        public void U41_NanInfStatistics_SkipInvalidSamples()
        {
            Assert.Equal(2, Samples.NanInfMin());
            Assert.Equal(6, Samples.NanInfMax());
            Assert.Equal(3, Samples.NanInfCount());
            Assert.Equal(12, Samples.NanInfSum());
            Assert.Equal(4, Samples.NanInfAvg());
            // Stdev 2 comes from the sample variance: squared deviations 4, 0 and 4 sum to 8, and
            // 8 divided by n-1 = 2 gives 4.
            Assert.Equal(2, Samples.NanInfStdev(), 12);
            // CountNan counts only the NaN and not the infinity, unlike CountNanInf, which gives 2
            // below.
            Assert.Equal(1, Samples.CountNan());
            Assert.Equal(2, Samples.NanInfFirst());
        }

        [Fact]
        public void FloatOverloads_MatchDoubles()
        {
            var f = Samples.Select(x => (float)x).ToArray();
            Assert.Equal(2f, f.NanInfMin());
            Assert.Equal(6f, f.NanInfMax());
            Assert.Equal(3, f.NanInfCount());
            Assert.Equal(12, f.NanInfSum());
            // 2² + 4² + 6² = 4 + 16 + 36 = 56.
            Assert.Equal(56, f.NanInfSumSquares());
            Assert.Equal(4, f.NanInfVar(), 12);
            Assert.Equal(2, f.NanInfStdev(), 12);
            Assert.Equal(2, f.CountNanInf());
            // When no sample is valid, the minimum is NaN rather than a sentinel or an exception.
            Assert.True(float.IsNaN(new[] { float.NaN, float.NegativeInfinity }.NanInfMin()));
            Assert.True(float.IsNaN(new[] { float.NaN }.NanInfFirst()));
        }

        [Fact]
        public void KnuthVariance_EmptySingleAndPair()
        {
            // An empty input gives NaN, yet a single value gives a sample variance of 0 rather
            // than NaN.
            var empty = new double[0].NanInfKnuthVariance(x => x);
            Assert.True(double.IsNaN(empty.Mean) && double.IsNaN(empty.SampleVariance));
            Assert.Equal(0, new[] { 5.0 }.NanInfKnuthVariance(x => x).SampleVariance);
            var v = new[] { 2.0, double.NaN, 4.0 }.NanInfKnuthVariance(x => x);
            // The valid values 2 and 4 give mean 3 and squared deviations 1 and 1, so the
            // population variance is 2/2 = 1 and the sample variance is 2/1 = 2.
            Assert.Equal((2L, 3.0, 1.0, 2.0), (v.Count, v.Mean, v.PopulationVariance, v.SampleVariance));
            // Next returns the updated accumulator, so the calls chain; the NaN step leaves count
            // and mean unchanged.
            var m = new NanInfKnuthMean().Next(2).Next(double.NaN).Next(4);
            Assert.Equal((2L, 3.0), (m.Count(), m.Mean()));
        }

        [Fact]
        public void KahanSum_KeepsSmallAddends()
        {
            // Each 1e-16 is below half the spacing of doubles near 1, so adding them one by one to
            // 1.0 in plain order would leave 1.0; the expected 1.000000000000001 shows the ten
            // addends are kept.
            var values = new[] { 1.0 }.Concat(Enumerable.Repeat(1e-16, 10)).ToArray();
            Assert.Equal(1.000000000000001, values.NanInfSum(), 15);
            Assert.NotEqual(1.0, values.NanInfSum());
        }

        [Fact]
        public void WeightedMeanAndVariance_PoolGroups()
        {
            // groups of the data 0,4,4,4: one sample 0, three samples 4 (mean 3, sample variance 4)
            var groups = new[] { (mean: 0.0, var: 0.0, n: 1.0), (mean: 4.0, var: 0.0, n: 3.0) };
            // Weighted mean (0·1 + 4·3) / 4 = 3.
            Assert.Equal(3, groups.NanInfKnuthAgg(g => g.mean, g => g.n).Mean(), 12);
            // A NaN group mean yields a NaN weighted mean.
            Assert.True(double.IsNaN(new[] { 1.0 }.NanInfKnuthAgg(x => double.NaN, x => 1).Mean()));
            // Within-group variances are 0 and the between-group squares are 1·(0−3)² + 3·(4−3)² =
            // 12; divided by total weight minus one, 3, this gives 4.
            Assert.Equal(4, groups.NanInfWeightedVar(g => g.mean, g => g.var, g => g.n), 12);
            // A NaN within-group variance likewise yields NaN.
            Assert.True(double.IsNaN(new[] { (mean: 1.0, var: double.NaN, n: 2.0) }
                .NanInfWeightedVar(g => g.mean, g => g.var, g => g.n)));
        }

        [Fact]
        public void NanDefault_ReplacesOnlyInvalid()
        {
            // Both NaN and negative infinity are replaced, while a finite value passes through
            // unchanged.
            Assert.Equal(-1, double.NaN.NanOrInfDefaultTo(-1));
            Assert.Equal(-1, float.NegativeInfinity.NanOrInfDefaultTo(-1f));
            Assert.Equal(2.5, 2.5f.NanOrInfDefaultTo(-1f));
        }
    }
}
