using System;
using System.Collections;
using UnityEngine;
using Garmerel.Native.Crossplatform;

namespace Garmerel.Server
{
    /// <summary>
    /// Sends a query to the game server and answers its callback on a later frame with the reply's
    /// response. The base URL is the setting "GAME_SERVER_URL" (environment), else this machine.
    /// The player's id and auth fields go in the URL as they are when the request is sent.
    /// A request that gets no answer at all is sent again, up to MaxTries in all; an answer with an
    /// error is final.
    /// </summary>
    public class Server
    {
        public static bool isTry;

        public static string Url = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8380/";

        /// <summary>
        /// The reply's error type that marks a banned player.
        /// </summary>
        public const string BANNED_ERROR = "banned";

        private const int MaxTries = 3;

        private static Server _instance;

        public static Server Instance
        {
            get { return _instance ?? (_instance = new Server()); }
        }

        public void TrySendRequest<T>(Query query, Action<Request.ResponseStatus, T> callback)
        {
            var state = new RequestState<T> { query = query, callback = callback, counter = 0 };
            MainBehavior.Instance.StartCoroutine(Send(state));
        }

        private static string GetRequestUrl(Query query)
        {
            var url = Url.EndsWith("/") ? Url : Url + "/";
            return url + query.method + "?platform=" + query.platform
                   + "&platformId=" + Uri.EscapeDataString(SharedPrefs.UniqueId)
                   + "&authvars=" + Uri.EscapeDataString(SharedPrefs.Authvars);
        }

        private IEnumerator Send<T>(RequestState<T> state)
        {
            while (true)
            {
                state.counter++;
                var www = new WWW(GetRequestUrl(state.query), state.query.GetForm());
                yield return www;

                // No answer at all (the server is away): try again on a later frame.
                if (!string.IsNullOrEmpty(www.error) && www.bytes.Length == 0 && state.counter < MaxTries)
                {
                    Debug.LogWarning($"Server {state.query.method}: {www.error}, try {state.counter} of {MaxTries}");
                    yield return null;
                    continue;
                }

                var status = Request.ResponseStatus.Error;
                var response = default(T);
                if (string.IsNullOrEmpty(www.error))
                {
                    try
                    {
                        var data = JsonUtility.FromJson<ResponseData<T>>(www.text);
                        response = data.response;
                        if (string.IsNullOrEmpty(data.error.type))
                        {
                            status = Request.ResponseStatus.OK;
                        }
                        else
                        {
                            Debug.LogWarning($"Server {state.query.method}: {data.error.type} {data.error.message}");
                            if (data.error.type == BANNED_ERROR)
                            {
                                UserData.Ban();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning($"Server {state.query.method}: bad reply {e.Message}");
                    }
                }
                else
                {
                    Debug.LogWarning($"Server {state.query.method}: {www.error}");
                }

                if (status == Request.ResponseStatus.OK)
                {
                    OnAccepted(state.query, response as SyncResponse);
                }

                if (state.callback != null)
                {
                    state.callback(status, response);
                }
                yield break;
            }
        }

        /// <summary>
        /// The server took the request: a banned mark is lifted, and an account reply (sync,
        /// billing) gives the player's server id, platform and authorization to the settings, which
        /// also name the local save.
        /// </summary>
        private static void OnAccepted(Query query, SyncResponse account)
        {
            if (UserData.IsBanned())
            {
                UserData.UnBan();
            }

            if (account == null || account._id == 0)
                return;

            if (SettingsManager.GetId() != account._id.ToString())
            {
                SettingsManager.SetId(account._id.ToString());
            }

            if (SettingsManager.GetPlatform() != query.platform)
            {
                SettingsManager.SetPlatform(query.platform);
            }

            if (!SettingsManager.IsAuthorized())
            {
                SettingsManager.SetAuthorized(true);
            }
        }
    }
}
