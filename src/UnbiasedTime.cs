using System;

/// <summary>
/// The clock the news schedule reads. It gives the device's local time.
/// </summary>
public class UnbiasedTime
{
    public static readonly UnbiasedTime Instance = new UnbiasedTime();

    public DateTime Now()
    {
        return DateTime.Now;
    }
}
