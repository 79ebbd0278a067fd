using System;

namespace RalteRo.Util.Math
{
    /// <summary>
    /// Immutable running mean: Next returns a new value and leaves the receiver unchanged, so
    /// callers must keep the result.
    /// </summary>
    public struct NanInfKnuthMean
    {
        private long n;
        private double mean;

        public NanInfKnuthMean Next(double x)
        {
            // NaN and infinite samples are skipped and do not increase the count.
            if (x.IsNanOrInf()) return this;
            long n_ = n + 1;

            var delta = x - mean;
            // Welford update: mean 2 with n 1, then x 4 gives delta 2 and new mean 2 + 2/2 = 3.
            var meanPrime = mean + delta/n_;
            return new NanInfKnuthMean { n = n_, mean=meanPrime };
        }

        public double Mean()
        {
            return mean;
        }

        public long Count()
        {
            return n;
        }
    }
}
