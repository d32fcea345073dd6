/// <summary>
/// Entry point to the game logic: receives actions from the user
/// </summary>
public interface IInputLogic {
    void Start();
    void Finish();
    void Pause();
    void Resume();
    void NotifyUserIsActive();
    void Update(int timePassed);

    /// <summary>
    /// This is write-only: callers cannot read back the value they set.
    /// </summary>
    bool ContinueAfterFail { set; }
}
