/*
 * Holds plain settings for one click step of a guide: the UI element to point at, bubble text,
 * highlighted area, mask and pointer placement, with defaults that show both pointer and hider.
 */
using UnityEngine;

public class ClickData
{
    public string uiElementName;
    public string bubbleText;
    public WorldMaskData highlightedArea;
    public Hider.MaskType hiderMaskType;

    public ObjectSide pointerTargetSide = ObjectSide.UpperLeft;
    public ObjectFlipMode pointerFlipMode = ObjectFlipMode.Right;
    public ObjectPositionMode pointerPosMode = ObjectPositionMode.Close;
    public Vector2 pointerOwnPos = Vector2.zero;
    public bool showUiPointer = true;
    public bool showHider = true;

    public ObjectSide bubbleSide = ObjectSide.Center;
    public Vector2 standardVectorMultiplier = new Vector2(1.04f, 1.04f);
}
