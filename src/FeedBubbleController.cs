/*
 * Drives a bubble anchored to a world point that shows a cooldown progress ring, then shakes to
 * invite a tap once the cooldown ends. Start begins AppearanceLoop, which wakes on steps of one
 * eighth of the cooldown to refresh SetProgress, then shakes the button every two to four seconds.
 * Hide and Show toggle IsHiding, which OnClick, SetProgress, ShowShakeAnim and
 * ChangeVisibleOfToyBubble check first, so setting it ends the loops at their next check and
 * freezes the ring. A tap shows a floating countdown built by TryShowTimer and HideTime, whose
 * kill callback returns the label to the height saved in Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ZalmeNex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FeedBubbleController : MonoBehaviour {

    [SerializeField] private Image _icon;
    [SerializeField] private RectTransform _iconBound;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private TransformWorldPointToUI _placer;

    [SerializeField] private Image[] _progressImage;
    [SerializeField] private Button _btn;
    [SerializeField] private RectTransform _roundedCorners;

    [SerializeField] private GameObject _timer;
    [SerializeField] private TMP_Text _timeText;

    /// <summary>
    /// Checked in Start: a bubble that starts while this toy is already its pet's current toy fades
    /// out and destroys itself at once.
    /// </summary>
    public static ToyController ReminderToy;
    public static ToyController PrevToy;

    public static event Action OnLoaded;
    public bool IsHiding { get; private set; }

    private ToyController _toy;

    private Action _onClick;

    private float _timerYPosition;

    /// <summary>
    /// False after ChangeVisibleOfToyBubble fades to zero; SetProgress then leaves the canvas alpha
    /// alone instead of forcing it back to 1.
    /// </summary>
    private bool _isVisible = true;

    private Sequence _timeAnim;

    private Coroutine _appearanceLoop;


    private void Start() {
        SetInputCamera();

        _btn.onClick.AddListener(OnClick);

        _appearanceLoop = StartCoroutine(AppearanceLoop());
        if (OnLoaded != null) {
            OnLoaded();
        }

        if (ReminderToy != null && ReminderToy.PetController != null && ReminderToy.PetController.currentToy == ReminderToy) {
            Hide();
        }

        // Saved even after the Hide call above, so HideTime's kill callback can return the
        // floating timer to this height.
        _timerYPosition = _timer.transform.localPosition.y;
    }

    /// <summary>
    /// Refreshes the ring when focus or pause changes, so time spent away shows without waiting for
    /// the loop's next wake-up.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus) {
        var progress = UserData.Instance.feedTimings.IsPlayReady;
        Debug.LogFormat("OnApplicationFocus {0} ready {1}", hasFocus, progress);
        SetProgress(progress);
    }

    private void OnApplicationPause(bool pauseStatus) {
        var progress = UserData.Instance.feedTimings.IsPlayReady;
        Debug.LogFormat("OnApplicationPause {0} ready {1}", pauseStatus, progress);
        SetProgress(progress);
    }

    private void OnClick() {
        // Ignored during fade-out; ShowShakeAnim also makes the button non-interactable while a
        // shake runs, so taps during a shake never reach here.
        if (IsHiding) {
            return;
        }
        TryShowTimer();
        ShowShakeAnim();
        if (_onClick != null) {
            _onClick();
        }
    }

    private void SetInputCamera() {
        var canvas = GetComponent<Canvas>();
        var cameraObj = GameObject.Find("UI Camera");
        if (cameraObj != null) {
            canvas.worldCamera = cameraObj.GetComponent<Camera>();
        }
    }

    /// <summary>
    /// Skips toys without a reminder point and bath toys; otherwise anchors the bubble to the
    /// point, stores the tap callback and activates the object, which runs Start on first
    /// activation.
    /// </summary>
    public void Setup(float showDelay, string spritePath, ToyController toy, Action onClick) {
        if (toy.ReminderPoint == null) {
            return;
        }
        if (toy is BathController) {
            return;
        }
        _placer.Setup(toy.ReminderPoint, 0);

        _onClick = onClick;

        gameObject.SetActive(true);

    }

    private IEnumerator AppearanceLoop() {
        IsHiding = false;
        _canvasGroup.alpha = 1;

        // The tutorial flag shows the ring as full at once and goes straight to the shaking phase.
        if (UserTutorialData.IsCreateAdditionalCompote) {
            SetProgress(1);
        } else {
            var progress = UserData.Instance.feedTimings.IsPlayReady;
            SetProgress(progress);
            while (!IsHiding && progress <= 1) {
                var time = PFExtension.GetTimestamp();
                // The next refresh lies on a grid of cooldown/8 steps counted from the later of
                // LastPlayTime and one full cooldown ago; the difference is passed to
                // WaitForSeconds, so times are treated as seconds.
                float nextTime = Mathf.Max((float) UserData.Instance.feedTimings.LastPlayTime, (float) (time - SettingsLibrary.Instance.client.InteractionDropCooldown));
                var delta = SettingsLibrary.Instance.client.InteractionDropCooldown / 8f;
                // Example with cooldown 800: delta is 100; if LastPlayTime is now-250, distance
                // 250 gives count 3, so nextTime is now+50 and the wait is 50 s. If LastPlayTime
                // is older than 800 s, nextTime is now-800, count is 8 and the wait is 0.
                if (nextTime < time) {
                    var distance = time - nextTime;
                    var count = Mathf.Ceil(distance / delta);
                    nextTime += delta * count;
                }
                yield return new WaitForSeconds(nextTime - time);
                progress = UserData.Instance.feedTimings.IsPlayReady;
                SetProgress(progress);
            }
        }

        // Reached once hiding starts or progress passes 1; keeps nudging the player with a random
        // shake every 2 to 4 seconds until hidden.
        while (!IsHiding) {
            ShowShakeAnim();
            var cooldown = UnityEngine.Random.Range(2f, 4f);
            yield return new WaitForSeconds(cooldown);
        }
    }

    /// <summary>
    /// Sets IsHiding first so the loop and SetProgress stop touching the bubble, and kills earlier
    /// fades so they don't fight the 0.5 s fade-out. Pass false to keep the object for a later
    /// Show.
    /// </summary>
    public void Hide(bool needDestroy = true) {
        IsHiding = true;

        _canvasGroup.DOKill();
        _canvasGroup.DOFade(0, 0.5f).OnComplete(() => {
            if (needDestroy && gameObject != null) {
                Destroy(gameObject);
            }
        });
    }

    /// <summary>
    /// Re-targets the bubble, stops any running appearance loop and starts a new one from scratch,
    /// then fades back in.
    /// </summary>
    public void Show(ToyController toy) {
        IsHiding = false;

        _placer.ChangeTarget(toy.ReminderPoint);

        if (_appearanceLoop != null) {
            StopCoroutine(_appearanceLoop);
        }
        _appearanceLoop = StartCoroutine(AppearanceLoop());

        _canvasGroup.DOKill();
        _canvasGroup.DOFade(1, 0.5f);
    }

    /// <summary>
    /// Fade driven by the caller and ignored while hiding; it records whether alpha is zero so
    /// SetProgress won't undo it.
    /// </summary>
    public void ChangeVisibleOfToyBubble(float alphaValue, float time = 0.25f) {
        if (IsHiding) {
            return;
        }

        _isVisible = alphaValue == 0 ? false : true;

        _canvasGroup.DOKill();
        _canvasGroup.DOFade(alphaValue, time);
    }

    private void SetProgress(float progress) {
        if (IsHiding) {
            return;
        }
        if (_progressImage == null) {
            return;
        }
        // Needs at least nine ring images: the partial branch lights at most indices 0 to 7, and
        // the full branch lights only the last one.
        if (_progressImage.Length < 9) {
            return;
        }

        // Zero or less hides the whole bubble and every ring image.
        if (progress <= 0) {
            _canvasGroup.alpha = 0;
            for (var i = 0; i < _progressImage.Length; i++) {
                _progressImage[i].gameObject.SetActive(false);
            }
        }
        else if (progress < 1) {
            if (_isVisible) {
                _canvasGroup.alpha = 1;
            }
            // Example: progress 0.4 gives 2.8, rounded to 3, so images 0 to 3 are shown and the
            // icon turns gray.
            var index = Mathf.RoundToInt(progress * 7f);
            index = Mathf.Min(index, _progressImage.Length - 1);
            for (var i = 0; i < _progressImage.Length; i++) {
                var image = _progressImage[i].GetComponent<Image>();
                // Newly shown images start transparent and fade in over 1 s; images already
                // visible are left as they are, and those past the index are turned off.
                if (i <= index && !image.gameObject.activeInHierarchy) {
                    image.color = new Color(1, 1, 1, 0);
                    image.gameObject.SetActive(true);
                    image.DOFade(1f, 1f);
                }
                else {
                    image.gameObject.SetActive(i <= index);
                }
            }
            _icon.color = Color.gray;
        } else {
            // Full: only the last image stays on and the icon returns to white.
            IsHiding = false;
            if (_isVisible) {
                _canvasGroup.alpha = 1;
            }
            for (var i = 0; i < _progressImage.Length - 1; i++) {
                _progressImage[i].gameObject.SetActive(false);
            }
            _progressImage[_progressImage.Length - 1].gameObject.SetActive(true);
            _icon.color = Color.white;
        }
    }

    private void ShowShakeAnim() {
        if (IsHiding) {
            return;
        }
        // The button is disabled for the 1 s shake and enabled again when it completes.
        var strength = UnityEngine.Random.Range(0.05f, 0.15f);
        _btn.transform.DOShakeScale(1f, strength).OnComplete(() => {
            _btn.interactable = true;
        });
        _btn.interactable = false;
    }

    private void TryShowTimer() {

        // No timer before the first play, when the tutorial flag is set, or once the cooldown has
        // passed.
        if (UserData.Instance.feedTimings.LastPlayTime <= 0) {
            return;
        }

        // Example: cooldown 3600 and 1000 s elapsed leave 2600 s, that is 0 h 43 min 20 s; hours
        // is 0 and minutes is 43, so the label shows minutes and seconds with the localized short
        // suffixes.
        var timeToEnd = SettingsLibrary.Instance.client.InteractionDropCooldown - (PFExtension.GetTimestamp() - UserData.Instance.feedTimings.LastPlayTime);

        if (UserTutorialData.IsCreateAdditionalCompote ||
           timeToEnd <= 0) {
            return;
        }

        var time = TimeSpan.FromSeconds(timeToEnd);
        var hours = (int) time.TotalHours;
        // TotalMinutes includes whole hours, so it only picks the format; the text itself uses
        // time.Minutes and time.Seconds.
        var minutes = (int) time.TotalMinutes;

        var hour = Localization.Instance.locale.common.time.shortHour;
        var minute = Localization.Instance.locale.common.time.shortMinute;
        var second = Localization.Instance.locale.common.time.shortSecond;
        
        var hourText = hours + hour + " " + time.Minutes + minute;
        var minuteText = time.Minutes + minute + " " + time.Seconds + second;
        var secondText = time.Seconds + second;

        if (hours > 0) {
            _timeText.text = hourText;
        }
        else if (minutes > 0) {
            _timeText.text = minuteText;
        }
        else {
            _timeText.text = secondText;
        }

        // Killing the running animation runs its kill callback, which resets the label's position,
        // alpha and visibility before the timer is shown again.
        if (_timeAnim != null) {
            _timeAnim.Kill(false);
        }
        _timer.SetActive(true);
        _timeAnim = HideTime();
    }

    private Sequence HideTime() {
        var seq = DOTween.Sequence();
        // After a 1 s pause the label rises one local unit and fades out over 1 s; when the fade
        // ends the label is hidden and its alpha restored.
        seq.Insert(
            1,
            _timer.transform.DOLocalMove(
                new Vector3(_timer.transform.localPosition.x, _timer.transform.localPosition.y + 1f, _timer.transform.localPosition.z),
                1f
            ));
        seq.Insert(
            1,
            _timeText.DOFade(0, 1f).OnComplete(() => {
                _timeText.alpha = 1;
                _timer.SetActive(false);
            })
        );
        seq.SetLoops(1);
        // Restores the saved Y on kill, because the rise leaves the label shifted upward.
        seq.OnKill(() => {
            _timer.transform.localPosition = new Vector3(_timer.transform.localPosition.x, _timerYPosition, _timer.transform.localPosition.z);
            _timeText.alpha = 1;
            _timer.SetActive(false);
        });

        return seq;
    }

    public RectTransform GetRoundedCorners() {
        return _roundedCorners;
    }
}
