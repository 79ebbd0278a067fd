/*
 * Builds an IEqualityComparer<T> from an equality delegate and an optional hash delegate.
 */
using System;
using System.Collections.Generic;

namespace RalteRo.Util
{
    public class FunctionEqualityComparer<T> : IEqualityComparer<T>
    {
        public FunctionEqualityComparer(Func<T, T, bool> predicate, Func<T, int> hash = null)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            EqualPredicate = predicate;
            // Without a hash, every item hashes to 0. Results stay correct, but hashed collections
            // put everything in one bucket and lookups degrade to linear scans.
            if (hash == null)
                hash = _ => 0;
            // A supplied hash must give equal items the same value.
            Hash = hash;
        }

        public Func<T, T, bool> EqualPredicate { get; private set; }

        public Func<T, int> Hash { get; private set; }


        public bool Equals(T x, T y) => EqualPredicate(x, y);

        public int GetHashCode(T obj) => Hash(obj);
    }

    public static class FunctionEqualityComparerExtension
    {
        public static FunctionEqualityComparer<T> AsEqualityComparer<T>(this Func<T, T, bool> predicate,
            Func<T, int> hash = null) =>
            new(predicate, hash);
    }
}
