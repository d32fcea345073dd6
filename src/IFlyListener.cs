/// <summary>
/// Event listener for flyings - prepares for fly, flies and lands
/// </summary>
public interface IFlyListener {
    /// <summary>
    /// The target cell is known here, before OnFly starts the flight.
    /// </summary>
    void OnReadyToFly(CellData targetCell, int duration);
    void OnFly(CellData targetCell, int duration);
    void OnLand();
}
