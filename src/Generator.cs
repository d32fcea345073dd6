using System;

/// <summary>
/// One special generator of a level as stored in the level data; the id is a
/// SpecialGeneratorLibrary id. LevelGeneratorStruct copies the fields.
/// </summary>
[Serializable]
public class Generator
{
    public int id;
    public Fields fields;

    [Serializable]
    public struct Fields
    {
        public string colors;
        public int maxCount;
        public string overrideWithCondition;
        public float weight;
        public float probability;
        public int onFieldCount;
        public int count;
        public int totalCount;
    }
}
