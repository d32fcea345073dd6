using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary the engine can serialize: a list of key and value entries, one per key.
/// </summary>
[Serializable]
public class SerializeDictionary<TKey, TValue, TPair> where TPair : SerializeKeyAndValue<TKey, TValue>
{
    [SerializeField]
    private List<TPair> _pairs = new List<TPair>();

    /// <summary>
    /// Replaces the entry with the same key, or adds the pair at the end.
    /// </summary>
    public void Set(TPair pair)
    {
        EqualityComparer<TKey> comparer = EqualityComparer<TKey>.Default;
        for (int i = 0; i < _pairs.Count; i++)
        {
            if (comparer.Equals(_pairs[i].key, pair.key))
            {
                _pairs[i] = pair;
                return;
            }
        }
        _pairs.Add(pair);
    }
}
