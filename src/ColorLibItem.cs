/*
 * Color entry that converts its hex rgb string into an opaque Unity Color.
 */
using System;
using UnityEngine;
[Serializable]
public class ColorLibItem : BaseLibItem
{
    public string rgb;

    public override void Init()
    {
    }

    public Color GetColor()
    {
        // Reads rgb as base 16: "FF8000" is 16744448, giving r 255, g 128, b 0 and Color(1, 0.502,
        // 0, 1).
        var num = Convert.ToInt32(rgb, 16);
        var r = num >> 16 & 0xFF;
        var g = num >> 8 & 0xFF;
        var b = num & 0xFF;
        return new Color(r / 255f, g / 255f, b / 255f, 1);
    }
}
