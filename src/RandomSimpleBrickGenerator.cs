/// <summary>
/// Produces a simple brick on every call, using the next predefined colour when the generator
/// element has one and a luck-aware colour otherwise. Its weight equals the number of level
/// colours, or 0 before Init, and RegularBrickGenerator adds it last as the fallback.
/// </summary>
public class RandomSimpleBrickGenerator : IBrickGenerator
{
    private BrickLibItem _libItem;
    private FieldData _field;

    public RandomSimpleBrickGenerator()
    {
    }

    public void Init(FieldData field)
    {
        _field = field;
        _libItem = BrickLibrary.Instance.GetItem(1);
    }

    public void Load()
    {
    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        var brick = new BrickData();
        var state = new SimpleBrickState();
        ColorLibItem color = (generatorElement.HasPredefinedColors) ? generatorElement.GetNextPredefinedColor() : GenerationManager.GetProperColor(generatorElement, _field);
        state.LoadManual(brick, color);
        brick.LoadManual(_libItem, state, _field);
        return brick;
    }

    public float Weight
    {
        get
        {
            return _field != null ? _field.level.LibItem.Colors.Count : 0;
        }
    }

    public void Clear()
    {
    }
}
