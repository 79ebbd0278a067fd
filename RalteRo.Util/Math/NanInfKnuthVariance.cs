using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace RalteRo.Util.Math
{
    /// <summary>
    /// Running mean and variance that skip NaN and infinite samples, with both sums carried in
    /// Kahan form.
    /// </summary>
    public struct NanInfKnuthVariance
    {
        private long n;
        private NanInfSumKahan mean;
        private NanInfSumKahan S;

        public NanInfKnuthVariance Next(double x)
        {
            // Invalid samples return the receiver unchanged, so neither the count nor the sums
            // move.
            if (x.IsNanOrInf()) return this;

            // The count must rise before delta / n so the first sample enters at full weight.
            n++;

            var oldMean = mean.Final();

            var delta = x - oldMean;
            // The mean accumulates increments of delta / n, so it is only approximate if it is fed
            // out of order.
            mean = mean.Next(delta / n);
            // delta2 must use the updated mean; delta * delta2 is the Welford increment to the sum
            // of squared deviations.
            var delta2 = x - mean.Final();
            S = S.Next(delta * delta2);
            // Returns a mutated copy; the caller's original is unchanged because this is a struct.
            return this;
        }

        /// <summary>
        /// Empty gives NaN and a single sample gives 0; samples 2 and 4 give S 2 and a population
        /// variance of 1.
        /// </summary>
        public double PopulationVariance => n < 1L ? double.NaN : n < 2L ? 0.0 : S.Final() / n;
        /// <summary>
        /// Divides by n - 1; for samples 2 and 4 this gives a sample variance of 2.
        /// </summary>
        public double SampleVariance => n < 1L ? double.NaN :  n < 2L ? 0.0 : S.Final() / (n - 1);
        public double Mean => n < 1L ? double.NaN : mean.Final();
        public long Count => n;
    }

    public static class NanInfKnuthVarianceExtensions
    {
        public static NanInfKnuthVariance NanInfKnuthVariance<TSource>(this IEnumerable<TSource> source,
                                    Func<TSource, double> sampleFunc)
        {
                // The fold threads each returned struct into the next step, which is required
                // because Next does not change the accumulator in place.
                return source.Aggregate(new NanInfKnuthVariance(), (agg, next) => agg.Next(sampleFunc(next)));
        }
    }

    /// <summary>
    /// https://en.wikipedia.org/wiki/Algorithms_for_calculating_variance#Welford.27s_online_algorithm
    /// </summary>
    public struct NanInfWeightedKnuthMean
    {
        private NanInfSumKahan sumweight;
        private double mean;
        private long n;

        public  NanInfWeightedKnuthMean Next(double x, double weight)
        {
            // Only x is screened; a NaN or infinite weight still enters the weight sum.
            if (x.IsNanOrInf()) return this;

            long nPrime = n + 1;
            var sumweightPrime = sumweight.Next(weight);

            // The weighted step x - mean is scaled by weight / total weight; with total weight
            // zero this divides by zero.
            var delta = (x - mean) * weight / sumweightPrime.Final();
            double meanPrime = mean + delta;
            return new NanInfWeightedKnuthMean {n = nPrime, mean = meanPrime, sumweight = sumweightPrime };
        }

        public double Mean()
        {
            // NaN until at least one valid sample has arrived.
            if (n < 1) return double.NaN;

            return mean;
        }
    }

    /// <summary>
    /// https://en.wikipedia.org/wiki/Algorithms_for_calculating_variance#Weighted_incremental_algorithm
    /// </summary>
    public struct NanInfWeightedVar
    {
        /// <summary>
        /// The overall mean is fixed at construction; each group's deviation is measured from it.
        /// </summary>
        private readonly double _totalMean;
        private NanInfSumKahan _weightedVarianceSum;
        private NanInfSumKahan _weightedMeanDeviationSumSquared;
        private NanInfSumKahan _totalWeight;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public NanInfWeightedVar(double totalMean)
        {
            _totalMean = totalMean;
            _weightedVarianceSum = new NanInfSumKahan();
            _weightedMeanDeviationSumSquared = new NanInfSumKahan();
            _totalWeight = new NanInfSumKahan();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public NanInfWeightedVar Next(double var, double mean, double weight)
        {
            // Only NaN is rejected here; infinities are filtered later inside each Kahan sum.
            if (Double.IsNaN(var) || Double.IsNaN(mean) || Double.IsNaN(weight)) return this;

            double meanDeviation = mean - _totalMean;
            return new NanInfWeightedVar(_totalMean)
            {
                _weightedVarianceSum = _weightedVarianceSum.Next((weight - 1) * var),
                _weightedMeanDeviationSumSquared = _weightedMeanDeviationSumSquared.Next(weight * meanDeviation* meanDeviation),
                _totalWeight = _totalWeight.Next(weight)
            };
        }

        public double XVariance()
        {
            // A non-positive or NaN total weight yields NaN rather than a division by zero.
            double tw = _totalWeight.Final();
            if (tw <= 0 || double.IsNaN(tw)) return Double.NaN;
            return (_weightedVarianceSum.Final() + _weightedMeanDeviationSumSquared.Final()) / tw;
        }

        public double Variance()
        {
            // Subtracting 1 from the total weight gives the sample-style denominator; a total
            // weight of 1 or less yields NaN.
            double tw = _totalWeight.Final() - 1;
            if (tw <= 0 || double.IsNaN(tw)) return Double.NaN;
            return (_weightedVarianceSum.Final() + _weightedMeanDeviationSumSquared.Final()) / tw;
        }
    }
}
