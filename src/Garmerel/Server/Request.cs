using Garmerel.Native.Crossplatform;

namespace Garmerel.Server
{
    /// <summary>
    /// Base of the server requests. Holds the reply status and the fields every request carries.
    /// </summary>
    public class Request
    {
        public enum ResponseStatus
        {
            OK = 0,
            Success = OK,
            Error = 1
        }

        public Request()
        {}

        /// <summary>
        /// Adds the player's id and auth fields. Callers add their own fields (game, safeMode,
        /// justRegister, message) themselves, so none of those is added here.
        /// </summary>
        protected static void AddRequiredFields(ref Query q)
        {
            q.Add("platformId", SharedPrefs.UniqueId);
            q.Add("authvars", SharedPrefs.Authvars);
            q.Add("platform", DeviceInfo.Platform);
        }
    }
}
