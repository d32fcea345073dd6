/*
 * Mask size plus an anchored position relative to the Hider overlay.
 */
using UnityEngine;

public class RectMaskData {
    public Vector2 size;
    public Vector2 rectPosition;
}
