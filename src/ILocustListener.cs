/// <summary>
/// Event listener for phase change locust
/// </summary>
public interface ILocustListener {
    void OnClimb();
    void OnWin();
    /// <summary>
    /// It takes the new state, so one method both sets and clears the almost-win state.
    /// </summary>
    void ToggleAlmostWin(bool value);
}
