namespace Garmerel.Server
{
    /// <summary>
    /// Passes a store purchase to the server for its receipt check. Fire and forget for the caller;
    /// the server's answer is the player's account, whose billing figures replace the local ones.
    /// </summary>
    public class RequestBilling : Request
    {
        protected static string method = "billing.callback";

        public RequestBilling()
        {}

        public static void Callback(string token, string packageName, string storeSpecificId, int bankId, string userId = null)
        {
            Native.Crossplatform.SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                var query = new Query();
                query.Add("token", token);
                query.Add("packageName", packageName);
                query.Add("productId", storeSpecificId);
                query.Add("bankId", bankId.ToString());
                query.Add("userId", userId);
                AddRequiredFields(ref query);
                query.platform = Native.Crossplatform.DeviceInfo.Platform;
                query.method = method;
                Server.Instance.TrySendRequest<SyncResponse>(query, (status, response) =>
                {
                    if (status == ResponseStatus.OK && UserData.Instance != null && response.billing.count > 0)
                    {
                        UserData.Instance.LoadBillingFromSync(response);
                    }
                });
            });
        }
    }
}
