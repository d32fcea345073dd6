/// <summary>
/// Told when a brick takes off (BrickData.airborneListener; the locust view).
/// </summary>
public interface IBrickAirborneListener
{
    void OnAirborne();
}
