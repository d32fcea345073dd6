using System;

/// <summary>
/// Score thresholds of a level's one, two and three stars, ascending.
/// </summary>
[Serializable]
public struct GradingPoints
{
    public int point1;
    public int point2;
    public int point3;
}
