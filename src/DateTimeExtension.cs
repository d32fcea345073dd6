using System;

namespace GarmeRel
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// The Unix time in seconds as local time. The DateTime argument is not read: callers pass
        /// default(DateTime).
        /// </summary>
        public static DateTime FromSecondsTimeStamp(this DateTime dateTime, int unixSeconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixSeconds).ToLocalTime();
        }
    }
}
