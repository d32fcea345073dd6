using System;

namespace Garmerel.Native.Tracker
{
    public static class TimestampExtension
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The Unix time in seconds as local time.
        /// </summary>
        public static DateTime TimestampToDateTime(this long unixSeconds)
        {
            return UnixEpoch.AddSeconds(unixSeconds).ToLocalTime();
        }
    }
}
