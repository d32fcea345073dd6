/// <summary>
/// Generates rune bricks within an alive limit and a total cap. Plain runes are counted when their
/// state calls Register. Hidden runes are counted earlier, through RegisterHide, and their later
/// Register call only settles the hidden count. Trigger releases a rune's alive slot and notifies
/// the rune receiver in its cell.
/// </summary>
public class RuneBrickGenerator : BaseGenerator, IBrickGenerator
{
    private BrickLibItem _libItem;
    private FieldData _field;
    /// <summary>
    /// Hidden runes counted by RegisterHide but not yet registered by their state.
    /// </summary>
    private int _hideGenerated;

    public RuneBrickGenerator()
    {
    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        // The generator element must allow runes, and both counters must have room.
        if (!generatorElement.CanGenerateRunes || !CanGenerate())
            return null;

        var brick = new BrickData();
        var state = new RuneBrickState();
        brick.LoadManual(_libItem, state, _field);
        state.Load(new BrickParams(), brick);
        return brick;
    }

    public void Init(FieldData field)
    {
        _field = field;
        _libItem = BrickLibrary.Instance.GetItem(7);
    }

    public void Load()
    {
        LoadParams(_field.level.LibItem.GetSpecialGeneratorById(4));
    }

    public void Clear()
    {
    }

    private bool CanGenerate()
    {
        return currentAliveCount < maxAliveCount && totalGenerated < totalToGenerate;
    }

    public void Register(RuneBrickState runeBrickState, bool isHidden)
    {
        if (isHidden)
        {
            // A hidden rune was already counted in RegisterHide, so only the pending count drops
            // here, which avoids counting it twice.
            _hideGenerated--;
        }
        else
        {
            totalGenerated++;
            currentAliveCount++;
        }
    }

    public void RegisterHide(BaseCellElementData cellRuneGenerator)
    {
        _hideGenerated++;
        totalGenerated++;
        currentAliveCount++;
    }

    public void Trigger(BrickData brick)
    {
        if (brick.isRune)
        {
            currentAliveCount--;
            // Expects the brick's cell to hold a RuneReceiverCED; its listener, when present, is
            // told that the element's data changed.
            var receiverElement = brick.FixedCell.GetElementData(typeof(RuneReceiverCED));
            if (receiverElement.listener != null)
                receiverElement.listener.OnElementSpecificDataChanged();
        }
    }
}
