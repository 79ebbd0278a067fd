using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.Math;
using static System.Single;
using static RalteRo.Util.Linq.Utility;

namespace RalteRo.Util.Math
{
    public static class MathExtensions
    {
        #region Floats

        /// <summary> Checks if the given value is invalid (NaN or Infinity) </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNanOrInf(this float f) => IsNaN(f) || IsInfinity(f);

        /// <summary> Min with ignore NaN and Infinity (if all min is NaN) </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float NanInfMin(this IEnumerable<float> floats) =>
            floats.Aggregate(NaN, (state, next) => IsNanOrInf(state) ? IsNanOrInf(next) ? NaN : next : IsNanOrInf(next) ? state : Min(state, next));

        /// <summary> Max with ignore NaN and Infinity (if all max is NaN) </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float NanInfMax(this IEnumerable<float> floats) =>
            floats.Aggregate(NaN, (state, next) => IsNanOrInf(state) ? IsNanOrInf(next) ? NaN : next : IsNanOrInf(next) ? state : Max(state, next));

        /// <summary> Count of all values that is not NaN or Infinity </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long NanInfCount(this IEnumerable<float> floats) => floats.Aggregate(0L, (state, next) => IsNanOrInf(next) ? state : state + 1);

        /// <summary> Compensated sum with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfSum(this IEnumerable<float> floats) => floats.Aggregate(new NanInfSumKahan(), (state, x) => state.Next(x), state => state.Final());

        /// <summary> Compensated sum of all squares with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfSumSquares(this IEnumerable<float> floats) => floats.Select(x => x * x).NanInfSum();

        /// <summary> Knuth online algorithm with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static NanInfKnuthVariance NanInfKnuthAgg(this IEnumerable<float> floats) => floats.Aggregate(new NanInfKnuthVariance(), (state, x) => state.Next(x), state => state);

        /// <summary> Knuth' algorithm with aggregation with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfAvg(this IEnumerable<float> floats) => floats.NanInfKnuthAgg().Mean;

        /// <summary> Knuth' variance algorithm with aggregation with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfVar(this IEnumerable<float> floats) => floats.NanInfKnuthAgg().SampleVariance;

        /// <summary> Variance weighted on the given values with mean, var and weight with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfWeightedVar<TSource>(this IEnumerable<TSource> source, Func<TSource, double> mean, Func<TSource, double> var, Func<TSource, double> weight)
        {
            var de = source.NanInfKnuthAgg(mean, weight).Mean();
            var wasInvalid = false;
            return source.Aggregate(new NanInfWeightedVar(de), (agg, next) =>
            {
                var m = mean(next);
                var v = var(next);
                var w = weight(next);
                // If one item has NaN in some but not all of mean, variance and weight, the whole
                // result becomes NaN; an item with all three NaN is passed on to the aggregator
                // unchanged.
                if (double.IsNaN(m) != double.IsNaN(v) || double.IsNaN(v) != double.IsNaN(w))
                    wasInvalid = true;
                return agg.Next(v, m, w);
            }, agg => wasInvalid ? double.NaN : agg.Variance());
        }

        /// <summary> Standard deviation sample with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfStdev(this IEnumerable<float> floats) => Sqrt(floats.NanInfVar());

        /// <summary>
        /// Weighted running mean over value and weight selectors; how invalid values and weights
        /// are treated is left to NanInfWeightedKnuthMean.
        /// </summary>
        public static NanInfWeightedKnuthMean NanInfKnuthAgg<TSource>(this IEnumerable<TSource> source, Func<TSource, double> value, Func<TSource, double> weight) =>
            source.Aggregate(new NanInfWeightedKnuthMean(), (agg, next) => agg.Next(value(next), weight(next)), agg => agg);

        /// <summary> First not invalid values </summary>
        public static float NanInfFirst(this IEnumerable<float> floats) => floats.FirstOrDefault(x => !x.IsNanOrInf(), float.NaN);

        /// <summary> Count of values that is NaN </summary>
        public static long CountNan(this IEnumerable<float> floats) => floats.Count(IsNaN);

        /// <summary> Count of values that is NaN or Infinity </summary>
        public static long CountNanInf(this IEnumerable<float> floats) => floats.Count(IsNanOrInf);

        #endregion

        #region Doubles

        /// <summary> Checks if the given value is invalid (NaN or Infinity) </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNanOrInf(this double d) => double.IsNaN(d) || double.IsInfinity(d);

        /// <summary> Min with ignore NaN and Infinity (if all min is NaN) </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfMin(this IEnumerable<double> doubles) => doubles.Aggregate(double.NaN,
            (state, next) => IsNanOrInf(state) ? IsNanOrInf(next) ? double.NaN : next : IsNanOrInf(next) ? state : Min(state, next));

        /// <summary> Max with ignore NaN and Infinity (if all max is NaN) </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfMax(this IEnumerable<double> doubles) => doubles.Aggregate(double.NaN,
            (state, next) => IsNanOrInf(state) ? IsNanOrInf(next) ? double.NaN : next : IsNanOrInf(next) ? state : Max(state, next));

        /// <summary> Count of all values that is not NaN or Infinity </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long NanInfCount(this IEnumerable<double> doubles) => doubles.Aggregate(0L, (state, next) => IsNanOrInf(next) ? state : state + 1);

        /// <summary> Compensated sum with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfSum(this IEnumerable<double> doubles) =>
            doubles.Aggregate(new NanInfSumKahan(), (state, x) => state.Next(x), state => state.Final());

        /// <summary> Compensated sum of all squares with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfSumSquares(this IEnumerable<double> doubles) => doubles.Select(x => x * x).NanInfSum();

        /// <summary> Standard deviation sample with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfStdev(this IEnumerable<double> doubles) =>
            doubles.Aggregate(new NanInfKnuthVariance(), (state, x) => state.Next(x), state => Sqrt(state.SampleVariance));

        /// <summary> Knuth' algorithm with aggregation with strategy for Nan and Infinity in favor of subsequent value </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double NanInfAvg(this IEnumerable<double> doubles) => doubles.Aggregate(new NanInfKnuthVariance(), (state, x) => state.Next(x), state => state.Mean);

        /// <summary> First not invalid values </summary>
        public static double NanInfFirst(this IEnumerable<double> doubles) => doubles.FirstOrDefault(x => x.IsNanOrInf() == false, double.NaN);

        /// <summary> Count of values that is NaN </summary>
        public static long CountNan(this IEnumerable<double> doubles) => doubles.Count(double.IsNaN);

        #endregion

        #region Integers

        /// <summary> Least common multiple of all values; 0 for no values </summary>
        public static long LeastCommonMultiple(this IEnumerable<long> values)
            => values.Aggregate(0L, (lcm, x) => lcm == 0 ? Abs(x) : x == 0 ? 0 : lcm / GreatestCommonDivisor(lcm, x) * Abs(x));

        /// <summary> Greatest common divisor by Euclid's algorithm </summary>
        private static long GreatestCommonDivisor(long a, long b)
        {
            while (b != 0)
                (a, b) = (b, a % b);
            return Abs(a);
        }

        #endregion
    }
}
