using UnityEngine;

/// <summary>
/// Screen facts that move the UI: the notched iPhone X panels and the field scale of big tablets.
/// </summary>
public static class DevicesOffsetsUtil
{
    /// <summary>
    /// Used when the screen reports no dpi: a phone-sized diagonal.
    /// </summary>
    private const float DEFAULT_DIAGONAL_SIZE = 6f;

    /// <summary>
    /// iPhone X screens are 2436 x 1125, a side ratio of about 2.17; earlier iPhones are 16:9.
    /// </summary>
    private const float IPHONE_X_MIN_RATIO = 2.1f;

    public static bool IsIphoneX
    {
        get
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return false;
            }

            float longSide = Mathf.Max(Screen.width, Screen.height);
            float shortSide = Mathf.Min(Screen.width, Screen.height);
            return shortSide > 0 && longSide / shortSide >= IPHONE_X_MIN_RATIO;
        }
    }

    /// <summary>
    /// The screen diagonal in inches.
    /// </summary>
    public static float diagonalSize
    {
        get
        {
            float dpi = Screen.dpi;
            if (dpi <= 0f)
            {
                return DEFAULT_DIAGONAL_SIZE;
            }

            float width = Screen.width / dpi;
            float height = Screen.height / dpi;
            return Mathf.Sqrt(width * width + height * height);
        }
    }
}
