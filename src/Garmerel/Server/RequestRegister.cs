namespace Garmerel.Server
{
    /// <summary>
    /// Registers a new player on the server, which answers with the player's id. Called from
    /// SharedPrefs.GenerateUniqueId, so it does not wait for an id itself.
    /// </summary>
    public static class RequestRegister
    {
        [System.Serializable]
        public class RegisterResponse
        {
            public string platformId;
        }

        public static void Default(System.Action<Request.ResponseStatus, RegisterResponse> callback)
        {
            var query = new Query();
            query.Add("device", UnityEngine.SystemInfo.deviceUniqueIdentifier);
            query.platform = Native.Crossplatform.DeviceInfo.Platform;
            query.method = "register";
            Server.Instance.TrySendRequest(query, callback);
        }
    }
}
