// Stand-in for Unity Ads' UnityEngine.Advertisements.Advertisement (ads are not rebuilt).
using Sdk;

namespace UnityEngine.Advertisements
{
    /// <summary>
    /// No ad service on this machine: not supported, and every Show answers Failed on a later frame.
    /// </summary>
    public static class Advertisement
    {
        public static bool isSupported
        {
            get { return false; }
        }

        public static void Initialize(string gameId, bool testMode)
        {
            Debug.Log("Advertisement stand-in: no ad service; Initialize(" + gameId + ") ignored");
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            var callback = showOptions != null ? showOptions.resultCallback : null;
            if (callback != null)
                LaterFrame.Run(() => callback(ShowResult.Failed));
        }
    }
}
