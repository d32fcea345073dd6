/// <summary>
/// Told when a chameleon recolours (ChameleonCED.chameleonListener).
/// </summary>
public interface IChameleonListener
{
    void OnColorize();
}
