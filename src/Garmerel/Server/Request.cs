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
            Error = 1
        }

        public Request()
        {}

        /// <summary>
        /// Adds the fields every request's form carries. Callers add their own fields (game,
        /// safeMode, justRegister, message) themselves, so none of those is added here. The
        /// player's id and auth fields are not part of the form: a query may be built before the
        /// id exists (RequestSync.Default), so Server adds them when it sends.
        /// </summary>
        protected static void AddRequiredFields(ref Query q)
        {
            q.Add("platform", DeviceInfo.Platform);
        }
    }
}
