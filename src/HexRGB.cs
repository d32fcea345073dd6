using UnityEngine;

public static class HexRGB
{
    /// <summary>
    /// "#RRGGBB" for rich text colour tags; alpha is left out.
    /// </summary>
    public static string ColorToHex(this Color color)
    {
        return "#" + ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
    }

    private static int ToByte(float channel)
    {
        return Mathf.Clamp(Mathf.RoundToInt(channel * 255f), 0, 255);
    }
}
