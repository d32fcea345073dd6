/// <summary>
/// One entry in RegularBrickGenerator's weighted list: a generator, its weight, its conditional
/// probability and its luck flags. GetLuckyProbability shifts the probability by luck, up for
/// positive entries and down for negative ones.
/// </summary>
public sealed class RegularBrickGeneratorItem
{
    private const float LUCK_FACTOR = 0.25f;

    public IBrickGenerator generator;
    public float weight;
    /// <summary>
    /// Set by RegularBrickGenerator.UpdateItemsProbabilities, not by the constructor.
    /// </summary>
    public float probability;

    public bool isPositive;
    public bool isNegative;

    public RegularBrickGeneratorItem(IBrickGenerator generator, float weight, bool isPositive = false, bool isNegative = false)
    {
        this.isNegative = isNegative;
        this.isPositive = isPositive;
        this.generator = generator;
        this.weight = weight;
    }

    public float GetLuckyProbability(int luck)
    {
        if (isPositive)
            return probability + luck * (1 - probability) * probability * LUCK_FACTOR;

        if (isNegative)
            return probability - luck * probability * probability * LUCK_FACTOR;

        return probability;
    }
}
