using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace RalteRo.Util
{
    /// <summary>
    /// Projecting comparer: Projects comparison inputs into somehow different type
    /// that has a comparer with that type.
    ///     
    /// USE THIS or any of its convenience extensions,
    /// for in-build cases: comparer.ProjectFrom(...)
    /// </summary>
    public static class ProjectionComparison
    {
        // - - - convenience extensions for end users - - -

        public static ProjectionComparer<TIn, TOut> ProjectFrom<TIn, TOut>(this IComparer<TOut> comparer,
            Func<TIn, TOut> projection)
        {
            // Extension form of the constructor, letting type inference pick TIn from the
            // projection.
            return new ProjectionComparer<TIn, TOut>(projection, comparer);
        }

        // - - - implementation - - -

        public class ProjectionComparer<TIn, TOut> : IComparer<TIn>
        {
            public readonly Func<TIn, TOut> Projection;
            public readonly IComparer<TOut> Comparer;


            public ProjectionComparer(Func<TIn, TOut> projection,
                IComparer<TOut> comparer = null)
            {
                // A null comparer falls back to Comparer<TOut>.Default, so the Comparer field is
                // never null.
                comparer = comparer ?? Comparer<TOut>.Default;
                Projection = projection;
                Comparer = comparer;
            }

            #region Implementation of IComparer<TIn>

            public int Compare(TIn x, TIn y)
            {
                // Ordering is decided only by the projected values. Inputs with equal projections
                // compare as 0.
                return Comparer.Compare(Projection(x), Projection(y));
            }

            #endregion
        }
    }
}
