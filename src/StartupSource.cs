/// <summary>
/// Session ids to log a session with (LogTable.AddSession).
/// </summary>
public static class StartupSource
{
    /// <summary>
    /// A launch session keeps the id of the current session counter, as AddSession does for -1.
    /// </summary>
    public const int LAUNCH = -1;
}
