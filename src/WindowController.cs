using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Base of every window. WindowsManager clones the prefab, puts it on its stack and calls Open,
/// which runs Load then Show. Close takes the window off the stack at once, re-shows the window
/// below, plays CloseAnimation and then OnClose, which raises OnCloseDone and destroys the window.
/// Subclasses use Start, Update and OnDestroy as their own Unity messages, so this class has none.
/// </summary>
public abstract class WindowController : MonoBehaviour
{
    /// <summary>
    /// Y the body is parked at while hidden, and slides to when it closes.
    /// </summary>
    private const float BODY_HIDE_Y = 1200f;

    public WindowsManager.WindowType windowType;

    /// <summary>
    /// Main panel of the window. It may be null, then the window opens and closes without moving.
    /// </summary>
    [SerializeField]
    protected Transform _body;

    /// <summary>
    /// Raised once, after the close animation, just before the window is destroyed. The window is
    /// already off the stack then.
    /// </summary>
    public event Action<WindowController> OnCloseDone;
    /// <summary>
    /// Raised by subclasses through ShowAnimDone when their own show animation ends.
    /// </summary>
    public event Action OnShowAnimDone;

    private bool _isClosing;
    /// <summary>
    /// Set in Open when WindowsManager.Show has put the window on a stack. Windows cloned without
    /// it (the forced no-internet window, the tutorial bubble) hold no curtain count, so they give
    /// none back.
    /// </summary>
    private bool _isOnStack;

    public void Open(params object[] options)
    {
        _isOnStack = IsOnTopOfItsStack();
        // WindowsManager leaves clones inactive, and Loads read their children (GetComponentInChildren).
        gameObject.SetActive(true);
        Load(options);
        Show();
    }

    /// <summary>
    /// WindowsManager.Show adds the window just before Open, so the window is then the top of its
    /// stack. Popups are above every other window, so with popups open a non-popup window cannot be
    /// seen from here and is taken as stacked.
    /// </summary>
    private bool IsOnTopOfItsStack()
    {
        WindowsManager manager = WindowsManager.Instance;
        if (manager == null)
            return false;

        if (windowType != WindowsManager.WindowType.Popup && manager.OpenedPopupsExist)
            return true;

        return manager.GetLasOpened() == this;
    }

    /// <summary>
    /// Parks the body above the screen, where Show slides it down from.
    /// </summary>
    public virtual void Load(params object[] options)
    {
        ParkBody();
    }

    private void ParkBody()
    {
        if (_body != null)
        {
            RectTransform body = _body.GetComponent<RectTransform>();
            if (body != null)
                body.anchoredPosition = new Vector2(body.anchoredPosition.x, BODY_HIDE_Y);
        }
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
        if (_body != null)
        {
            RectTransform body = _body.GetComponent<RectTransform>();
            if (body != null)
            {
                body.DOKill();
                body.DOScale(new Vector3(1.07f, 0.9f, 1f), 0.12f).SetDelay(0.12f).OnComplete(() =>
                {
                    body.DOScale(1f, 0.3f).SetEase(Ease.OutBack, 3.5f);
                });
                body.DOAnchorPosY(0f, 0.3f).SetEase(Ease.OutBack);
            }
        }

        if (WindowsManager.Instance != null && WindowsManager.Instance.OnWindowBeginShow != null)
        {
            WindowsManager.Instance.OnWindowBeginShow(this);
        }
    }

    /// <summary>
    /// Called on the window below when another one opens over it: the body is parked above the
    /// screen until ShowLastOpened calls Show again. The window stays active, because subclasses
    /// read their children in Show before base.Show.
    /// </summary>
    public virtual void Hide()
    {
        if (_body != null)
            _body.DOKill();
        ParkBody();
    }

    /// <summary>
    /// Safe to call again: only the first call closes. The window leaves its stack before this
    /// returns, so WindowsManager.CloseAll moves on to the next one.
    /// </summary>
    public virtual void Close()
    {
        if (!BeginClose())
            return;

        CloseAnimation(OnClose);
    }

    /// <summary>
    /// Like Close, without the animation.
    /// </summary>
    public virtual void CloseImmediately()
    {
        if (!BeginClose())
            return;

        OnClose();
    }

    private bool BeginClose()
    {
        if (_isClosing)
            return false;
        _isClosing = true;

        if (_isOnStack)
        {
            _isOnStack = false;
            WindowsManager manager = WindowsManager.Instance;
            if (manager != null)
            {
                manager.RemoveOpened(this);
                manager.ShowLastOpened(this);
            }
        }
        return true;
    }

    /// <summary>
    /// Slides the body up and away, then calls back. Without a body it calls back at once.
    /// </summary>
    protected virtual void CloseAnimation(Action onAnimateComplete)
    {
        RectTransform body = _body != null ? _body.GetComponent<RectTransform>() : null;
        if (body == null || !gameObject.activeInHierarchy)
        {
            onAnimateComplete();
            return;
        }

        body.DOKill();
        body.DOAnchorPosY(BODY_HIDE_Y, 0.3f).SetEase(Ease.InBack).OnComplete(() => { onAnimateComplete(); });
    }

    protected virtual void OnClose()
    {
        if (OnCloseDone != null)
            OnCloseDone(this);

        if (_body != null)
            _body.DOKill();
        Destroy(gameObject);
    }

    protected void ShowAnimDone()
    {
        if (OnShowAnimDone != null)
            OnShowAnimDone();
    }

    /// <summary>
    /// Pops an element in: it fades in (when it has a CanvasGroup) and shrinks from 2 to 0.9, then
    /// swings to 1 + up, 1 + down and settles at 1, from delay to delay + 0.6 s. The tweens go into
    /// seq when one is given.
    /// </summary>
    protected void ShowAnimForElement(GameObject go, float delay = 0, Sequence seq = null, bool setActive = true, float up = 0.05f, float down = -0.05f)
    {
        if (go == null)
            return;

        if (setActive)
            go.SetActive(true);

        if (seq == null)
            seq = DOTween.Sequence();

        Transform t = go.transform;
        t.localScale = new Vector3(2f, 2f, 2f);
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (group != null)
        {
            group.alpha = 0;
            seq.Insert(delay, group.DOFade(1f, 0.2f).SetEase(Ease.Linear));
        }

        float upScale = 1f + up;
        float downScale = 1f + down;
        seq.Insert(delay, t.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear));
        seq.Insert(delay + 0.2f, t.DOScale(new Vector3(upScale, upScale, upScale), 0.15f).SetEase(Ease.Linear));
        seq.Insert(delay + 0.35f, t.DOScale(new Vector3(downScale, downScale, downScale), 0.15f).SetEase(Ease.Linear));
        seq.Insert(delay + 0.5f, t.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear));
    }
}
