// Stand-in for the Facebook SDK for Unity's Facebook.Unity.FB (sign-in, sharing and payments are not rebuilt).
using System;
using System.Collections.Generic;
using Sdk;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// No Facebook account on this machine. Init calls back on a later frame and then IsInitialized is true;
    /// IsLoggedIn stays false. Login, graph calls, requests, shares and payments answer cancelled with an
    /// error text on a later frame. App events and purchases are only logged.
    /// </summary>
    public static class FB
    {
        private const string NotAvailable = "Facebook is not available here (stand-in): no account, request cancelled";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            LaterFrame.Run(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                    onInitComplete();
            });
        }

        /// <summary>
        /// Only writes to the Unity log here; the real ActivateApp reports an app activation to
        /// Facebook.
        /// </summary>
        public static void ActivateApp()
        {
            Debug.Log("FB stand-in: ActivateApp");
        }

        /// <summary>
        /// Does nothing in this stub; the real FB.LogOut signs the user out and clears the current
        /// access token.
        /// </summary>
        public static void LogOut()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null,
            FacebookDelegate<ILoginResult> callback = null)
        {
            Cancel(callback);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null,
            IDictionary<string, string> formData = null)
        {
            Cancel(callback);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            Cancel(callback);
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "",
            string linkDescription = "", Uri picture = null, string mediaSource = "",
            FacebookDelegate<IShareResult> callback = null)
        {
            Cancel(callback);
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB stand-in: LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : string.Empty)
                + Describe(parameters));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB stand-in: LogPurchase " + logPurchase + " " + currency + Describe(parameters));
        }

        /// <summary>
        /// Payments inside the Facebook canvas (Gameroom).
        /// </summary>
        public static class Canvas
        {
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1,
                int? quantityMin = null, int? quantityMax = null, string requestId = null, string pricepointId = null,
                string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
            {
                Cancel(callback);
            }
        }

        private static void Cancel<T>(FacebookDelegate<T> callback) where T : IResult
        {
            // With no callback this stub does nothing at all, while the real SDK still starts the
            // login, request, share or payment.
            if (callback == null)
                return;
            var result = new StandInResult(NotAvailable);
            LaterFrame.Run(() => callback((T)(IResult)result));
        }

        private static string Describe(Dictionary<string, object> parameters)
        {
            if (parameters == null || parameters.Count == 0)
                return string.Empty;
            var pairs = new List<string>();
            foreach (var pair in parameters)
                pairs.Add(pair.Key + "=" + pair.Value);
            return " {" + string.Join(", ", pairs) + "}";
        }
    }
}
