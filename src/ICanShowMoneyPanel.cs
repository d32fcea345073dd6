/// <summary>
/// A screen that can show the hard-currency panel (LevelScreen, the location UI).
/// </summary>
public interface ICanShowMoneyPanel
{
    bool ShowHardMoneyPanel(float offset = 0);
}
