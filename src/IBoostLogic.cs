/// <summary>
/// In-level boost handling that MainLogic starts and stops with the round (BoostLogic for the
/// player, EngineBoostLogic for the bots).
/// </summary>
public interface IBoostLogic
{
    void Init();
    void Finish();
}
