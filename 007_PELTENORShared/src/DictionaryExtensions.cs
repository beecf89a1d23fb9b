/*
 * Looks up a key in a read-only dictionary, returning a supplied default when the key is absent.
 */
using System.Collections.Generic;

namespace PELTENOR.Shared
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(
            this IReadOnlyDictionary<TKey, TValue> dictionary,
            TKey key,
            TValue defaultValue = default)
        {
            // A null dictionary also yields the default rather than throwing.
            if (dictionary == null) return defaultValue;

            return dictionary.TryGetValue(key, out var value)
                ? value
                : defaultValue;
        }
    }
}
