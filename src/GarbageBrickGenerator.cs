/// <summary>
/// Produces a new garbage brick on every call, with no count or limit checks of its own. How often
/// it is used depends only on the weight that Load reads, through RegularBrickGenerator's weighted
/// roll.
/// </summary>
public sealed class GarbageBrickGenerator : BaseGenerator, IBrickGenerator
{
    private BrickLibItem _libItem;
    private FieldData _field;

    public GarbageBrickGenerator()
    {
    }

    public void Init(FieldData field)
    {
        _field = field;
        _libItem = BrickLibrary.Instance.GetItem(10);
    }

    public void Load()
    {
        LoadParams(_field.level.LibItem.GetSpecialGeneratorById(2));
    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        var brick = new BrickData();
        var state = new GarbageBrickState();
        state.LoadManual(brick);
        brick.LoadManual(_libItem, state, _field);
        return brick;
    }

    public void Clear()
    {
    }
}
