/*
 * Builds histograms whose bin width is a power of two. The overloads reduce their input to a list
 * and a value/weight selector pair, then pass it to the ICollection overload. That overload picks
 * the smallest exponent that spans min..max in fewer than binCount bins, places each item in a bin
 * under the chosen edge semantics, and sums the weights per bin. The result holds the exponent,
 * the counts and an index offset. Interpret then yields one interpretation per bin index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RalteRo.Util.Linq;
using RalteRo.Util.Math;

namespace RalteRo.Util
{
    public static class TwoPowBinsResultExtensions
    {
        public static IEnumerable<TwoPowBinsInterpretation> Interpret(this TwoPowBinsResult binsResult)
        {
            // A result built from empty input has null BinCounts and gives null here, not an empty
            // sequence.
            return binsResult.BinCounts == null
                ? null
                : binsResult.BinCounts.Select((x, i) => new TwoPowBinsInterpretation(binsResult, i));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TwoPowBinsResult TwoPowBins(
            this IEnumerable<float> items,
            int binCount = 0, TwoPowBinSemantics? binSemantics = null)
        {
            // A weight of 1 for every value makes the bins plain occurrence counts.
            return items.ToList().TwoPowBins(x => x, x => 1L, binCount, null, null, binSemantics);
        }

        /// <summary>
        /// Used whenever binCount is 0. It is a mutable static, so a change affects every later
        /// call.
        /// </summary>
        public static int DefaultBinCount = 200;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TwoPowBinsResult TwoPowBins(
            this IEnumerable<double> items,
            int binCount = 0, TwoPowBinSemantics? binSemantics = null)
        {
            return items.ToList().TwoPowBins(x => x, x => 1L, binCount, null, null, binSemantics);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TwoPowBinsResult TwoPowBins<T>(
            this IEnumerable<T> items,
            Func<T, double> selector,
            Func<T, long> count,
            int binCount = 0, double? forceMin = null, double? forceMax = null,
            TwoPowBinSemantics? binSemantics = null)
        {
            return items.ToList().TwoPowBins(selector, count, binCount, forceMin, forceMax, binSemantics);
        }

        private static readonly double Log2 = System.Math.Log(2.0);

        public static TwoPowBinsResult TwoPowBins<T>(
            this ICollection<T> items,
            Func<T, double> selector,
            Func<T, long> count,
            int binCount = 0, double? forceMin = null, double? forceMax = null,
            TwoPowBinSemantics? binSemantics = null)
        {
            if(items == null)
                throw new ArgumentNullException(nameof(items));
            // Empty input returns the default result, whose BinCounts is null.
            if(!items.Any())
                return default(TwoPowBinsResult);
            if(binCount == 0)
                binCount = DefaultBinCount;
            var usedSemantics = binSemantics ?? TwoPowBinsResult.TwoPowBinSemanticsDefault;
            var min = forceMin ?? items.Select(selector).NanInfMin();
            var max = forceMax ?? items.Select(selector).NanInfMax();
            var range = max - min;
            // A NaN or infinite range cannot be divided into finite bins, so the method throws
            // before choosing a size.
            if(MathExtensions.IsNanOrInf(range))
                throw new InvalidOperationException($"Cannot bin results between {min} and {max}");
            // Example: a range of 1000 with 200 bins gives log2(5) ≈ 2.32, which rounds up to 3,
            // so the bins are 8 wide. A zero range falls back to |min| or |max|. A single value of
            // 3 gives ceil(log2(3/200)) = -6, so the bins are 1/64 wide.
            var logOfBinSize = System.Math.Ceiling(
                System.Math.Log((range > double.Epsilon ? range : 
                    System.Math.Abs(min) > double.Epsilon ? System.Math.Abs(min) :
                    System.Math.Abs(max) > double.Epsilon ? System.Math.Abs(max) :
                    double.Epsilon) 
                    / binCount, 2));
            // The clamp keeps the cast to long defined if the logarithm falls below the long
            // range.
            long log2 = logOfBinSize < long.MinValue ? long.MinValue : (long) logOfBinSize;
            double binSize;
            Func<double, long> index;
            long minIdx;
            // The rounding in index can add a bin beyond the estimate, so each pass doubles the
            // bin size until index(max) - minIdx is below binCount. Example: min 0, max 1000, size
            // 8 gives floor(125) = 125 < 200, so the loop stops at once.
            while(true)
            {
                binSize = System.Math.Pow(2, log2);
                // Very negative exponents make Pow underflow to zero, and epsilon stands in so
                // that the division by binSize stays finite.
                if(System.Math.Abs(binSize) <= double.Epsilon)
                    binSize = double.Epsilon;
                if(usedSemantics == TwoPowBinSemantics.MinInclusiveMaxExclusive)
                    index = v => (long) System.Math.Floor(v / binSize);
                else if(usedSemantics == TwoPowBinSemantics.Qualavel)
                    index = v =>
                        System.Math.Max((long) System.Math.Ceiling(v / binSize) - 1,
                            (long) System.Math.Floor(min / binSize));
                else
                    throw new NotSupportedException("Unsupported binning semantics");
                minIdx = index(min);
                var countBins = index(max) - minIdx;
                // countBins is a difference, so the real number of bins is countBins + 1, which is
                // at most binCount.
                if(countBins < binCount)
                    break;
                log2++;
            }

            var filtBins = items.GroupBy(x =>
                {
                    var v = selector(x);
                    // NaN and infinite values get bin -1. The Where below drops them, together
                    // with values outside a forced min or max.
                    return MathExtensions.IsNanOrInf(v) ? -1 : (int)(index(v) - minIdx);
                }, 
                    (bin, xs) => new {bin, cnt = xs.Sum(count)})
                .Where(x => x.bin >= 0 && x.bin < binCount);
            // Offset combines minIdx with the firstBin reported by ToFullArray, so it is in the
            // same absolute index units as index(v).
            var bins = filtBins.ToFullArray(x => x.bin, x => x.cnt, out var firstBin, 0L);
            return new TwoPowBinsResult
            {
                BinSize2Exp = log2,
                BinCounts = bins,
                Offset = minIdx + firstBin,
            };
        }
    }
}
