namespace Garmerel.Server
{
    /// <summary>
    /// Asks the server for the game's canvas: where its static files (asset bundles) are served.
    /// </summary>
    public static class RequestCanvas
    {
        public static void Default(System.Action<Request.ResponseStatus, CanvasResponse> callback)
        {
            var query = new Query();
            query.Add("platform", Native.Crossplatform.DeviceInfo.Platform);
            query.platform = Native.Crossplatform.DeviceInfo.Platform;
            query.method = "canvas";
            Server.Instance.TrySendRequest(query, callback);
        }
    }
}
