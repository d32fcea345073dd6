using System;

/// <summary>
/// One entry of a SerializeDictionary, kept as two plain fields so the engine can serialize it.
/// </summary>
[Serializable]
public class SerializeKeyAndValue<TKey, TValue>
{
    public TKey key;
    public TValue value;

    public SerializeKeyAndValue(TKey key, TValue value)
    {
        this.key = key;
        this.value = value;
    }
}
