/*
 * Shifts registered UI panels sideways when an iPhone X style device turns between the two
 * landscape orientations. Only on such devices, the constructor computes side offsets from the
 * current orientation and subscribes to orientation events. Each later landscape change recomputes
 * the offsets. Once ReadyToUse is set, it also tweens every registered panel by the reposition
 * offset, measured from the panel's current position. The computed offsets are also readable
 * publicly.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;


public class IphoneXResposition
{
    private OffsetIphoneXSide _iphoneXOffsettedSide;
    /// <summary>
    /// Starts as DeviceOrientation.Unknown, the enum default, which OnOrientationChange treats as
    /// meaning no landscape event has been seen yet.
    /// </summary>
    private DeviceOrientation _currentDeviceOrientation;

    private List<RectTransform> _leftRepositionObjects = new List<RectTransform>();
    private List<RectTransform> _rightRepositionObjects = new List<RectTransform>();

    public int leftPanelsOffsetForShowIphoneX { get; private set; }
    public int rightPanelsOffsetForShowIphoneX { get; private set; }
    /// <summary>
    /// This value is added to each panel's current anchored x, so moves accumulate: a panel at x 40
    /// goes to 160 after a +120 change, and back to 40 after a later -120.
    /// </summary>
    public int leftPanelsOffsetForRepositionIphoneX { get; private set; }

    /// <summary>
    /// Until this is set true, orientation changes still update the offsets but move no panels.
    /// </summary>
    public bool ReadyToUse { private get; set; }

    /// <summary>
    /// Lets the default branch of CalculateCustomOffsetIphoneX apply the left-landscape values only
    /// on the first call, when the device may still be portrait or flat.
    /// </summary>
    private bool _firstCalcCustomOffsetIphoneX = true;


    public IphoneXResposition()
    {
        if (!DevicesOffsetsUtil.IsIphoneX)
            return;

        CalculateCustomOffsetIphoneX();

        DeviceChange.OnOrientationChange -=OnOrientationChange;
        DeviceChange.OnOrientationChange +=OnOrientationChange;

        Debug.Log("### Initialized IphoneXReposition");
    }

    public void AddToLeftRepositionObjects(RectTransform rect)
    {
        _leftRepositionObjects.Add(rect);
    }

    public void AddToRightRepositionObjects(RectTransform rect)
    {
        _rightRepositionObjects.Add(rect);
    }

    public void ClearLeftRepositionObjects()
    {
        _leftRepositionObjects.Clear();
    }

    public void ClearRightRepositionObjects()
    {
        _rightRepositionObjects.Clear();
    }

    public void ClearAllRepositionObjects()
    {
        ClearLeftRepositionObjects();
        ClearRightRepositionObjects();
    }

    private void OnOrientationChange(DeviceOrientation orientation)
    {
        // Portrait, face-up and other orientations are ignored, so the stored orientation is only
        // ever Unknown or a landscape value.
        if ((orientation == DeviceOrientation.LandscapeLeft) ||
            (orientation == DeviceOrientation.LandscapeRight))
        {
            // Without this, a repeated event for the same side would move the panels again by the
            // same offset.
            if (_currentDeviceOrientation == orientation)
                return;

            // The first landscape event uses the after-portrait table: arriving in LandscapeLeft
            // gives a reposition offset of 0, LandscapeRight gives -120.
            if (_currentDeviceOrientation == DeviceOrientation.Unknown)
            {
                CalculateOffsetAfterPortrait();
            }
            else
            {
                CalculateCustomOffsetIphoneX();
            }

            _currentDeviceOrientation = orientation;

            UpdatePositionByCustomOffsetIphoneX();

            Debug.LogWarning("IphoneXReposition: Orientation change! New orientation: " + orientation);
        }
    }

    /// <summary>
    /// Reads DeviceChange.orientation rather than the event argument; for a non-landscape value no
    /// case matches and the offsets keep their previous values.
    /// </summary>
    private void CalculateOffsetAfterPortrait()
    {
        Debug.LogWarning("Calculating offset after portrait. Current Orientation is: "
                         + DeviceChange.orientation);
        switch (DeviceChange.orientation)
        {
            case DeviceOrientation.LandscapeLeft:
            {
                leftPanelsOffsetForShowIphoneX = 0;
                rightPanelsOffsetForShowIphoneX = 0;
                leftPanelsOffsetForRepositionIphoneX = 0;
            }
                break;

            case DeviceOrientation.LandscapeRight:
            {
                leftPanelsOffsetForShowIphoneX = 0;
                rightPanelsOffsetForShowIphoneX = -120;
                leftPanelsOffsetForRepositionIphoneX = -120;
            }
                break;
        }
    }

    /// <summary>
    /// LandscapeLeft sets +120 on the left side and LandscapeRight sets -120; any other orientation
    /// changes nothing after the first call.
    /// </summary>
    private void CalculateCustomOffsetIphoneX()
    {
        switch (DeviceChange.orientation)
        {
            case DeviceOrientation.LandscapeLeft:
            {
                leftPanelsOffsetForShowIphoneX = 120;
                rightPanelsOffsetForShowIphoneX = 0;
                leftPanelsOffsetForRepositionIphoneX = 120;
            }
                break;

            case DeviceOrientation.LandscapeRight:
            {
                leftPanelsOffsetForShowIphoneX = 0;
                rightPanelsOffsetForShowIphoneX = -120;
                leftPanelsOffsetForRepositionIphoneX = -120;
            }
                break;

            default:
            {
                if (!_firstCalcCustomOffsetIphoneX)
                    break;

                leftPanelsOffsetForShowIphoneX = 120;
                rightPanelsOffsetForShowIphoneX = 0;
                leftPanelsOffsetForRepositionIphoneX = 120;
                break;
            }
        }

        _firstCalcCustomOffsetIphoneX = false;
    }

    private void UpdatePositionByCustomOffsetIphoneX()
    {
        if (!ReadyToUse)
            return;

        OffsetLeftObjects();
        OffsetRightObjects();
    }

    /// <summary>
    /// Destroyed panels compare equal to null through Unity's object equality and are skipped; each
    /// tween runs 0.25 s with OutBack overshoot 2.
    /// </summary>
    private void OffsetLeftObjects()
    {
        foreach (var panel in _leftRepositionObjects)
        {
            if (panel == null)
                continue;

            panel.DOAnchorPosX(panel.anchoredPosition.x + leftPanelsOffsetForRepositionIphoneX, 0.25f)
                .SetEase(Ease.OutBack, 2);
        }
    }

    private void OffsetRightObjects()
    {
        foreach (var panel in _rightRepositionObjects)
        {
            if (panel == null)
                continue;

            panel.DOAnchorPosX(panel.anchoredPosition.x + leftPanelsOffsetForRepositionIphoneX,
                0.25f).SetEase(Ease.OutBack, 2);
        }
    }

    /// <summary>
    /// Unsubscribes from orientation events so this instance stops reacting to them.
    /// </summary>
    public void Clear()
    {
        DeviceChange.OnOrientationChange -= OnOrientationChange;
        ClearLeftRepositionObjects();
    }
}
