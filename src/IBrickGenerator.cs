using ZalmeNex;

/// <summary>
/// Makes a new brick for a generator cell, or returns null to let the next generator try.
/// Weight is the share it gets in RegularBrickGenerator's weighted choice.
/// </summary>
public interface IBrickGenerator : IElementWithWeight
{
    BrickData TryGenerateBrick(GeneratorCED generatorElement);
}
