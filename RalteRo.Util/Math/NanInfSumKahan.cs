/*
 * Kahan compensated summation that skips NaN and infinite inputs; Next returns a new value rather
 * than changing this one, so callers must keep its result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace RalteRo.Util.Math
{
    public struct NanInfSumKahan
    {
        private double sum;
        private double c;


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SuppressMessage("ReSharper", "RedundantAssignment"), SuppressMessage("ReSharper", "NotAccessedVariable")]
        public NanInfSumKahan Next(double inputI)
        {
            if (inputI.IsNanOrInf()) return this;
            var y = inputI - c;
            var t = sum + y;
            // cPrime holds the low-order part of y lost when it was added to sum; the next input
            // subtracts it to compensate.
            double cPrime = t - sum - y;
            return new NanInfSumKahan {c = cPrime, sum = t};
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SuppressMessage("ReSharper", "RedundantAssignment"), SuppressMessage("ReSharper", "NotAccessedVariable")]
        public double Final()
        {
            return sum;
        }

        public override string ToString()
        {
            return $"sum={sum:R} (c={c:R})";
        }
    }
}
