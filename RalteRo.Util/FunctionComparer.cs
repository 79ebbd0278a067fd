/*
 * Adapts a comparison delegate to IComparer<T>, with an extension that builds one from any value
 * of T.
 */
using System;
using System.Collections.Generic;

namespace RalteRo.Util
{
    public class FunctionComparer<T> : IComparer<T>
    {
        public readonly Func<T, T, int> Projection;

        public FunctionComparer(Func<T, T, int> projection) => Projection = projection;

        public int Compare(T x, T y)
        {
            return Projection(x, y);
        }
    }

    public static class FunctionComparerExtensions
    {
        /// <summary>
        /// The item's value is never read; it only lets the compiler infer T.
        /// </summary>
        public static FunctionComparer<T> DeclareFunctionComparer<T>(this T item, Func<T, T, int> projection)
        {
            return new FunctionComparer<T>(projection);                
        }
    }
}
