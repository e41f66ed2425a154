/*
 * Maps a first key to an inner dictionary keyed by a second key, and the indexer creates an empty
 * inner dictionary the first time a first key is read.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiKeyDictionary <T1, T2, T3> : Dictionary <T1, Dictionary<T2, T3>>
{
    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!ContainsKey(key))
            {
                Add(key, new Dictionary<T2, T3>());
            }
            Dictionary<T2, T3> d;
            TryGetValue(key, out d);
            return d;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2) {
        Dictionary<T2, T3> d;

        TryGetValue (key1, out d);

        // TryGetValue leaves d null when key1 is absent, so this returns false.
        if (d == null)
            return false;

        return d.ContainsKey(key2);
    }
}
