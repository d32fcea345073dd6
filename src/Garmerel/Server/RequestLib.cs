using UnityEngine;

namespace Garmerel.Server
{
    /// <summary>
    /// Asks the server for the catalogue (LibraryData) and for the current app version. A library
    /// name chosen in the debug panel (PlayerPrefs "currentLib") asks for that catalogue.
    /// </summary>
    public static class RequestLib
    {
        public static void Default(System.Action<Request.ResponseStatus, LibraryData> callback)
        {
            Send("lib", callback);
        }

        public static void AppVersion(System.Action<Request.ResponseStatus, LibraryData> callback)
        {
            Send("appVersion", callback);
        }

        private static void Send(string method, System.Action<Request.ResponseStatus, LibraryData> callback)
        {
            var query = new Query();
            query.Add("lang", SettingsManager.GetLanguage());
            var currentLib = PlayerPrefs.GetString("currentLib", string.Empty);
            if (!string.IsNullOrEmpty(currentLib))
            {
                query.Add("lib", currentLib);
            }
            query.platform = Native.Crossplatform.DeviceInfo.Platform;
            query.method = method;
            Server.Instance.TrySendRequest(query, callback);
        }
    }
}
