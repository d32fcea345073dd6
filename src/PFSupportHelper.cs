using Garmerel.Native.Crossplatform;

/// <summary>
/// Opens the support page for this player in the web view.
/// </summary>
public static class PFSupportHelper
{
    public static void OpenSupportWebView()
    {
        WebView.Instance.OpenUrl(Garmerel.Server.Server.Url + "support?platformId=" + SharedPrefs.UniqueId);
    }
}
