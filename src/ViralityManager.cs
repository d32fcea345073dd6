/// <summary>
/// The virality manager of this platform (mobile), created on first use.
/// </summary>
public static class ViralityManager
{
    private static IViralityManager _instance;

    public static IViralityManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MobileViralityManager();
            }
            return _instance;
        }
    }
}
