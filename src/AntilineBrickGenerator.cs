/// <summary>
/// Produces a new antiline brick on every call, with no count or limit checks of its own. How often
/// it is used depends only on the weight that Load reads, because RegularBrickGenerator rolls
/// against that weight before calling TryGenerateBrick.
/// </summary>
public sealed class AntilineBrickGenerator : BaseGenerator, IBrickGenerator
{
    private BrickLibItem _libItem;
    private FieldData _field;

    public AntilineBrickGenerator()
    {
    }

    public void Init(FieldData field)
    {
        _field = field;
        _libItem = BrickLibrary.Instance.GetItem(11);
    }

    public void Load()
    {
        LoadParams(_field.level.LibItem.GetSpecialGeneratorById(3));
    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        var brick = new BrickData();
        var state = new AntilineBrickState();
        state.LoadManual(brick);
        brick.LoadManual(_libItem, state, _field);
        return brick;
    }

    public void Clear()
    {
    }
}
