using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial speech bubble. WindowsManager clones it under the canvas without putting it on the
/// window stack, so it takes no curtain and closing it gives none back. Its Show does not raise
/// OnWindowBeginShow, which tutorial steps read as "another window opened" and answer by hiding
/// their bubble. options[0] is the text.
/// </summary>
public class TutorialBubble : WindowController
{
    /// <summary>
    /// Gap in canvas units between the bubble and the canvas edge it is moved to.
    /// </summary>
    private const float EDGE_MARGIN = 150f;

    [SerializeField] private Text _text;

    private bool _isClosing;

    public override void Load(params object[] options)
    {
        base.Load(options);

        _text.text = (string)options[0];
    }

    public override void Show()
    {
        gameObject.SetActive(true);
        transform.DOKill();
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Anchors the bubble to a side or corner of the canvas; Center puts it in the middle.
    /// </summary>
    public void MoveToSide(ObjectSide side)
    {
        Vector2 anchor = GetAnchor(side);
        RectTransform rect = GetComponent<RectTransform>();
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        rect.pivot = anchor;
        // Pulled in from the edges it touches, so the bubble does not sit on the screen border.
        rect.anchoredPosition = new Vector2((0.5f - anchor.x) * 2f * EDGE_MARGIN, (0.5f - anchor.y) * 2f * EDGE_MARGIN);
    }

    public void MoveToBottom()
    {
        MoveToSide(ObjectSide.Bottom);
    }

    public void MoveToLowerLeft()
    {
        MoveToSide(ObjectSide.LowerLeft);
    }

    private static Vector2 GetAnchor(ObjectSide side)
    {
        switch (side)
        {
            case ObjectSide.Top:
                return new Vector2(0.5f, 1f);
            case ObjectSide.UpperRight:
                return new Vector2(1f, 1f);
            case ObjectSide.Right:
                return new Vector2(1f, 0.5f);
            case ObjectSide.LowerRight:
                return new Vector2(1f, 0f);
            case ObjectSide.Bottom:
                return new Vector2(0.5f, 0f);
            case ObjectSide.LowerLeft:
                return new Vector2(0f, 0f);
            case ObjectSide.Left:
                return new Vector2(0f, 0.5f);
            case ObjectSide.UpperLeft:
                return new Vector2(0f, 1f);
            default:
                return new Vector2(0.5f, 0.5f);
        }
    }

    /// <summary>
    /// Shrinks away and is destroyed. Steps close their bubble from several paths, so only the
    /// first call counts.
    /// </summary>
    public override void Close()
    {
        if (_isClosing)
            return;
        _isClosing = true;

        CloseAnimation(OnClose);
    }

    public override void CloseImmediately()
    {
        if (_isClosing)
            return;
        _isClosing = true;

        OnClose();
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        if (!gameObject.activeInHierarchy)
        {
            onAnimateComplete();
            return;
        }

        transform.DOKill();
        transform.DOScale(Vector3.zero, 0.2f).OnComplete(() => { onAnimateComplete(); });
    }

    protected override void OnClose()
    {
        transform.DOKill();
        base.OnClose();
    }
}
