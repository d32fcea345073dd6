/// <summary>
/// Holds the counters and tuning values shared by the special generators. LoadParams resets
/// everything and then copies probability, caps, alive limit and weight from a level generator
/// struct. Subclasses may adjust the values in OverrideWithCondition and in their own LoadParams
/// overrides. SaveToObject and LoadFromObject persist only the four counters.
/// </summary>
public class BaseGenerator
{
    protected float probability;
    protected int totalToGenerate;
    protected int maxAliveCount;
    protected int totalGenerated;
    protected int currentAliveCount;
    protected float weight;
    protected bool overrideWithCondition;

    public BaseGenerator()
    {
    }

    protected virtual void LoadParams(LevelGeneratorStruct struc)
    {
        // Clearing first means a null struct leaves every value at zero, which disables
        // count-limited generators.
        ClearParams();
        if (struc == null)
            return;

        probability = struc.Props.probability;
        totalToGenerate = struc.Props.maxCount;
        maxAliveCount = struc.Props.onFieldCount;
        weight = struc.Props.weight;
        // Any non-empty value except the exact, case-sensitive text "false" turns the override on.
        // For example, "true" or "1" enables it, while "" or "false" does not.
        if (string.IsNullOrEmpty(struc.Props.overrideWithCondition) == false && struc.Props.overrideWithCondition != "false")
        {
            overrideWithCondition = true;
            // This runs after the other props are copied, so an override can replace
            // totalToGenerate.
            OverrideWithCondition();
        }
        else
        {
            overrideWithCondition = false;
        }
    }

    protected virtual void OverrideWithCondition()
    {

    }

    protected virtual void ClearParams()
    {
        currentAliveCount = 0;
        totalGenerated = 0;
        probability = 0f;
        totalToGenerate = 0;
        maxAliveCount = 0;
        weight = 0f;
        overrideWithCondition = false;
    }

    public virtual float Weight
    {
        get
        {
            return weight;
        }
    }

    public virtual GeneratorSaveData SaveToObject()
    {
        return new GeneratorSaveData
        {
            currentAliveCount = currentAliveCount,
            totalGenerated = totalGenerated,
            totalToGenerate = totalToGenerate,
            maxAliveCount = maxAliveCount,
        };
    }

    // Load it the same way we saved it
    public virtual void LoadFromObject(GeneratorSaveData file)
    {
        // Probability, weight and the override flag are not restored here; they keep whatever
        // LoadParams set.
        currentAliveCount = file.currentAliveCount;
        totalGenerated = file.totalGenerated;
        totalToGenerate = file.totalToGenerate;
        maxAliveCount = file.maxAliveCount;
    }
}
