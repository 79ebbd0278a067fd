using System;
using System.Collections.Generic;

namespace RalteRo.Util
{
    /// <summary>
    /// Projecting equality comparer: Projects equality inputs into somehow different type
    /// that has equality comparer with that type. Example:
    ///     
    /// I want to have
    /// IList<string> instead of
    /// IEqualityComparer<char>
    /// 
    /// I need
    /// IEqualityComparer<IList<string>>
    ///     
    /// USE THIS or any of its convenience extensions,
    /// for in-build cases: comparer.ProjectFrom(...)
    /// </summary>
    public static class ProjectionEqualityComparison
    {
        // - - - convenience extensions for end users - - -

        public static ProjectionEqualityComparer<TIn, TOut> ProjectFrom<TIn, TOut>(this IEqualityComparer<TOut> comparer,
            Func<TIn, TOut> projection)
        {
            // Extension form, so an existing comparer can be projected with type inference, e.g.
            // StringComparer.OrdinalIgnoreCase.ProjectFrom((Item i) => i.Name).
            return new ProjectionEqualityComparer<TIn, TOut>(projection, comparer);
        }

        // - - - implementation - - -

        public class ProjectionEqualityComparer<TIn, TOut> : IEqualityComparer<TIn>
        {
            public readonly Func<TIn, TOut> Projection;
            public readonly IEqualityComparer<TOut> Comparer;


            public ProjectionEqualityComparer(Func<TIn, TOut> projection,
                IEqualityComparer<TOut> comparer = null)
            {
                // A null comparer falls back to the default equality of TOut, so the Comparer
                // field is never null.
                comparer = comparer ?? EqualityComparer<TOut>.Default;
                Projection = projection;
                Comparer = comparer;
            }

            #region Implementation of IEqualityComparer<TIn>

            public bool Equals(TIn x, TIn y)
            {
                // The projection runs once per argument on every call, so it should be cheap and
                // deterministic.
                return Comparer.Equals(Projection(x), Projection(y));
            }

            /// <summary>
            /// The hash comes from the same projection and comparer as Equals. Inputs that project
            /// to equal values therefore always hash alike, as dictionaries and sets require.
            /// </summary>
            public int GetHashCode(TIn obj)
            {
                return Comparer.GetHashCode(Projection(obj));
            }

            #endregion
        }
    }
}
