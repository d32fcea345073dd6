/// <summary>
/// Boost logic of a bot run (BotGameMainFlow): bots play without in-level boosts, so there is
/// nothing to set up or tear down.
/// </summary>
public class EngineBoostLogic : IBoostLogic
{
    public void Init()
    {
    }

    public void Finish()
    {
    }
}
