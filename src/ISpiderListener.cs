/// <summary>
/// Event listener spider
/// </summary>
public interface ISpiderListener {
    /// <summary>
    /// It reports which leg went, by index, rather than how many remain.
    /// </summary>
    void OnLegDestroyed(int index);
}
