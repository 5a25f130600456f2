/*
 * Copies a dictionary's values into a new list that is detached from the dictionary.
 */
using System.Collections.Generic;

public static class DictionaryExtension
{
    public static List<V> GetValues<K, V>(this Dictionary<K, V> target)
    {
        return new List<V>(target.Values);
    }
}
