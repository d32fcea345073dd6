/// <summary>
/// Becomes done on the first CountByType call, whatever the typeId.
/// </summary>
class CrystalConditionData : BaseConditionData
{
    private bool _completed;

    public CrystalConditionData(Condition item): base(item)
    {
    }

    public override bool IsDone => _completed;

    public override void CountByType(int typeId)
    {
        _completed = true;
    }
}
