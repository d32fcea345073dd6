/// <summary>
/// Counters of a special generator in a rewind snapshot. pregen is used by the locust manager.
/// </summary>
public struct GeneratorSaveData
{
    public int currentAliveCount;
    public int totalGenerated;
    public int totalToGenerate;
    public int maxAliveCount;
    public int pregen;
}
