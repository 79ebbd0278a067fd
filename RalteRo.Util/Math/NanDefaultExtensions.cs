/*
 * Replaces NaN or infinite values with a caller-given default and passes finite values through.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalteRo.Util.Math
{
    public static class NanDefaultExtensions
    {
        [SuppressMessage("ReSharper", "RedundantAssignment")]
        public static double NanOrInfDefaultTo(this double val, double defaultTo)
        {
            return val.IsNanOrInf() ? defaultTo : val;
        }

        /// <summary>
        /// The float overload returns a double, widening either the float value or the float
        /// default.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantAssignment")]
        public static double NanOrInfDefaultTo(this float val, float defaultTo)
        {
            return val.IsNanOrInf() ? defaultTo : val;
        }
    }
}
