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
        /// Returns true if the given floating point numbers are within a precision value of each other
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public  static bool NearlyEqual(this float a, float b, float epsilon = float.MinValue)
        {
            // Exact equality short-circuits first, so equal infinities compare true before any
            // subtraction.
            if (a == b) return true;
            var aAbs = System.Math.Abs(a);
            var bAbs = System.Math.Abs(b);
            var diff = System.Math.Abs(a - b);

            // Near zero a relative difference is meaningless, so this branch compares the absolute
            // difference instead.
            if (a == 0.0 || b == 0.0 || diff < float.Epsilon)
            {
                return diff < epsilon * float.Epsilon;
            }
            else
            {
                // Relative test: for 100 and 101, diff / (|a|+|b|) = 1/201, about 0.005, which is
                // then compared with epsilon.
                return diff / (aAbs + bAbs) < epsilon;
            }
        }

        /// <summary>
        /// Returns true if the given floating point numbers are within a precision value of each other
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool NearlyEqual(this double a, double b, double epsilon = float.MinValue)
        {
            // Same scheme as the float overload, carried out in double precision.
            if (a == b) return true;
            var aAbs = System.Math.Abs(a);
            var bAbs = System.Math.Abs(b);
            var diff = System.Math.Abs(a - b);

            if (a == 0.0 || b == 0.0 || diff < double.Epsilon)
            {
                return diff < epsilon * double.Epsilon;
            }
            else
            {
                return diff / (aAbs + bAbs) < epsilon;
            }
        }
    }
}
