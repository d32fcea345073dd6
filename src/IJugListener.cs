/// <summary>
/// Listener for Jug actions
/// </summary>
interface IJugListener {
    void OnHit(int fillLevel);
    /// <summary>
    /// Filling is signalled by its own call rather than by a fillLevel value.
    /// </summary>
    void OnFilled();
}
