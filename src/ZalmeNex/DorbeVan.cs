using System;

namespace ZalmeNex
{
	/// <summary>
	/// The same clock and interpolation as PFExtension, for the lives, feeding and reward timers.
	/// </summary>
	public static class DorbeVan
	{
		public static int GetTimestamp()
		{
			return PFExtension.GetTimestamp();
		}

		/// <summary>
		/// The Unix time in seconds as local time, so calendar days are the player's days.
		/// </summary>
		public static DateTime TimestampToDateTime(int unixSeconds)
		{
			return PFExtension.UNIX_EPOCH.AddSeconds(unixSeconds).ToLocalTime();
		}

		public static float LinearInterp(float x0, float y0, float x1, float y1, float x)
		{
			return PFExtension.LinearInterp(x0, y0, x1, y1, x);
		}
	}
}
