/*
 * Mask size plus a world-space position for placing a Hider mask.
 */
using UnityEngine;

public class WorldMaskData {
    public Vector2 size;
    public Vector3 worldPosition;
}
