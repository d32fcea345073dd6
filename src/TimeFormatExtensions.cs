using System.Text;

/// <summary>
/// Countdown text, for windows that do not import ZalmeNex.
/// </summary>
public static class TimeFormatExtensions
{
    /// <summary>
    /// A countdown as "dd:hh:mm:ss" with only the chosen parts; by default "hh:mm:ss". The first
    /// part shown holds the larger units left out, and each later part the units left out between
    /// it and the part before, so 3700 s with minutes and seconds only gives "61:40". Negative
    /// values show as zero.
    /// </summary>
    public static string SecondsToTime(this int seconds, bool showDays = false, bool showHours = true, bool showMinutes = true, bool showSeconds = true)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }

        var parts = new[]
        {
            new { show = showDays, unit = 86400 },
            new { show = showHours, unit = 3600 },
            new { show = showMinutes, unit = 60 },
            new { show = showSeconds, unit = 1 }
        };

        var result = new StringBuilder();
        int remaining = seconds;
        foreach (var part in parts)
        {
            if (!part.show)
            {
                continue;
            }

            int value = remaining / part.unit;
            remaining -= value * part.unit;
            if (result.Length > 0)
            {
                result.Append(':');
            }
            result.Append(value.ToString("D2"));
        }
        return result.ToString();
    }
}
