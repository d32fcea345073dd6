using System;

/// <summary>
/// One goal of a level as stored in the level data ({id, fields:{count, color}}). The id is a
/// ConditionDataType; a default Condition (id 0) stands for the score goal.
/// </summary>
[Serializable]
public struct Condition
{
    public int id;
    public Fields fields;

    [Serializable]
    public struct Fields
    {
        public int count;
        public int color;
    }
}
