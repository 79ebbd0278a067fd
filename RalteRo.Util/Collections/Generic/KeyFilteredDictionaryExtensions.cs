/*
 * Extension methods that wrap a dictionary in a KeyFilteredDictionary, taking the key filter
 * either as a collection or as a params array, and pass both straight to its constructor.
 */
namespace RalteRo.Util.Collections.Generic {
    using System.Collections;
    using System.Collections.Generic;

    public static class KeyFilteredDictionaryExtensions {
        public static KeyFilteredDictionary<TKey, TValue> FilterKeys<TKey, TValue>(this IDictionary<TKey, TValue> parent, ICollection<TKey> keyFilter) {
            return new KeyFilteredDictionary<TKey, TValue>(parent, keyFilter);
        }
        public static KeyFilteredDictionary<TKey, TValue> FilterKeys<TKey, TValue>(this IDictionary<TKey, TValue> parent, params TKey[] keyFilter) {
            return new KeyFilteredDictionary<TKey, TValue>(parent, keyFilter);
        }
    }
}
