using System;
using System.Runtime.CompilerServices;

namespace RalteRo.Util.Math
{
    /// <summary>
    ///  Contains functions for comparing floating point numbers
    /// </summary>
    public static class FloatingComparison
    {
        /// <summary>
        /// Smallest positive normal values; below them a relative difference is meaningless.
        /// </summary>
        const float FloatMinNormal = 1.17549435E-38f;
        const double DoubleMinNormal = 2.2250738585072014E-308;

        /// <summary>
        /// Returns true if the given floating point numbers are within a precision value of each other;
        /// the default is the machine epsilon, about one rounding step apart
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public  static bool NearlyEqual(this float a, float b, float epsilon = 1.1920929E-07f)
        {
            // Exact equality short-circuits first, so equal infinities compare true before any
            // subtraction.
            if (a == b) return true;
            var aAbs = System.Math.Abs(a);
            var bAbs = System.Math.Abs(b);
            var diff = System.Math.Abs(a - b);

            // Near zero a relative difference is meaningless, so this branch compares the absolute
            // difference instead.
            if (a == 0.0 || b == 0.0 || diff < FloatMinNormal)
            {
                return diff < epsilon * FloatMinNormal;
            }
            else
            {
                // Relative test: for 100 and 101, diff / (|a|+|b|) = 1/201, about 0.005, which is
                // then compared with epsilon.
                return diff / (aAbs + bAbs) < epsilon;
            }
        }

        /// <summary>
        /// Returns true if the given floating point numbers are within a precision value of each other;
        /// the default is the machine epsilon, about one rounding step apart
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool NearlyEqual(this double a, double b, double epsilon = 2.220446049250313E-16)
        {
            // Same scheme as the float overload, carried out in double precision.
            if (a == b) return true;
            var aAbs = System.Math.Abs(a);
            var bAbs = System.Math.Abs(b);
            var diff = System.Math.Abs(a - b);

            if (a == 0.0 || b == 0.0 || diff < DoubleMinNormal)
            {
                return diff < epsilon * DoubleMinNormal;
            }
            else
            {
                return diff / (aAbs + bAbs) < epsilon;
            }
        }
    }
}
