/*
 * Equality by object identity: Equals uses ReferenceEquals and GetHashCode uses
 * RuntimeHelpers.GetHashCode, so any overridden Equals or GetHashCode is ignored and hashing stays
 * consistent with identity.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RalteRo.Util
{
    public class ReferenceEqualityComparer<T> : IEqualityComparer<T>
    {
        public static ReferenceEqualityComparer<T> Default = new ReferenceEqualityComparer<T>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(T x, T y) => ReferenceEquals(x, y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
