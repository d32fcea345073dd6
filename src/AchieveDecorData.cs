using System;

/// <summary>
/// A decor an achievement asks for, and how many of it.
/// </summary>
[Serializable]
public class AchieveDecorData
{
    public int id;
    public int count;
}
