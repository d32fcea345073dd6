/*
 * Shows a single quest inside the scroll bar: its preview picture, a day or night background and
 * border chosen by IsGarden, a grayscale effect for quests after the user's current one and a
 * complete marker for quests before it. Load fills the visuals and wires the button to report the
 * quest on click. Show switches visibility through the canvas group alpha, SetBorderFade sets or
 * tweens the border alpha, and CompleteQuest animates the complete marker in. Coroutines started
 * for gray fades run on MainBehavior's runner and are stopped in OnDestroy.
 */
using Assets.Scripts._Main.Main_screen.ScrollBar;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestScrollBarElement : MonoBehaviour, IScrollBarElement
{
    [SerializeField] private GameObject _mainObject;
    [SerializeField] private Button _button;
    [SerializeField] private Image _questImage;

    [Header("background")]
    [SerializeField] private Image _backGroundImage;
    [SerializeField] private Sprite _dayBackGroundSprite;
    [SerializeField] private Sprite _nightBackGroundSprite;

    [Header("border")]
    [SerializeField] private Image _border;
    [SerializeField] private Sprite _dayBorderSprite;
    [SerializeField] private Sprite _nightBorderSprite;

    [Header("Complete state")]
    [SerializeField] private UIGrayscaleShader _grayScaleImage;
    [SerializeField] private UIGrayscaleShader _grayScaleBackground;
    [SerializeField] private Image _completeImage;
    [SerializeField] private CanvasGroup _canvasGroup;

    public Image Image => _questImage;
    public QuestLibItem QuestLib { get; private set; }

    private QuestLibItem _currentUserQuestLib;
    private Action<QuestLibItem> _onClickAction;
    private Color _chachedColor;

    /// <summary>
    /// Handles of gray-fade coroutines started on MainBehavior, kept so OnDestroy can stop them.
    /// </summary>
    private readonly List<Coroutine> _setGrayCoroutines = new List<Coroutine>();

    public void Load(QuestLibItem quest, QuestLibItem currentUserQuest, Action<QuestLibItem> onClick)
    {
        _currentUserQuestLib = currentUserQuest;
        QuestLib = quest;

        SetImages(QuestLib);

        // Quests after the current one get full gray at once; the current quest stays in color
        // and, per SetImages, without the complete marker.
        if (quest.id > _currentUserQuestLib.id)
        {
            SetGray(1f);
        }

        _onClickAction = onClick;
        _button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (_onClickAction != null)
        {
            _onClickAction.Invoke(QuestLib);
        }
    }

    public void Show(bool visibleState)
    {
        var alphaVal = visibleState ? 1f : 0f;

        if(_canvasGroup.alpha != alphaVal)
        {
            _canvasGroup.alpha = alphaVal;
        }
    }

    private void SetImages(QuestLibItem quest)
    {
        _questImage.sprite = Resources.Load<Sprite>($"Pictures/Preview/quest/{quest.pictureId}");
        _backGroundImage.sprite = quest.IsGarden() ? _dayBackGroundSprite : _nightBackGroundSprite;
        _border.sprite = quest.IsGarden() ? _dayBorderSprite : _nightBorderSprite;
        // Only quests before the current one start with the complete marker; the current one gets
        // it later through CompleteQuest.
        _completeImage.gameObject.SetActive(quest.id < _currentUserQuestLib.id);
    }

    public void CompleteQuest()
    {
        // The marker's Y scale is collapsed to 0, then tweened back to its original Y over 1.25 s
        // with an elastic ease, so it pops in.
        var completeImageScale = _completeImage.rectTransform.localScale;
        _completeImage.rectTransform.localScale = new Vector2(completeImageScale.x, 0f);
        _completeImage.gameObject.SetActive(true);

        _completeImage.rectTransform.DOScaleY(completeImageScale.y, 1.25f).SetEase(Ease.OutElastic, 0.1f);
    }

    private void SetGray(float val, float duration = 0)
    {
        // A duration of 0 or less sets both grayscale amounts at once; any positive duration goes
        // through the coroutines.
        if (duration <= 0)
        {
            _grayScaleImage.Amount = val;
            _grayScaleBackground.Amount = val;
        }
        else
        {
            SetGrayByTime(val, duration);
        }
    }

    private void SetGrayByTime(float val, float duration)
    {
        _setGrayCoroutines.Add(MainBehavior.Instance.StartCoroutine(SetGrayByTimeEnumerator(_grayScaleImage, val, duration)));
        _setGrayCoroutines.Add(MainBehavior.Instance.StartCoroutine(SetGrayByTimeEnumerator(_grayScaleBackground, val, duration)));
    }

    /// <summary>
    /// Every 0.02 s lowers Amount by 0.04, clamped at 0, and keeps looping until stopped; starting
    /// from 1 it reaches 0 after about 25 steps, roughly 0.5 s.
    /// </summary>
    private IEnumerator SetGrayByTimeEnumerator(UIGrayscaleShader _grayScale, float val, float duration)
    {
        while (true)
        {
            yield return new WaitForSeconds(0.02f);

            if (_grayScale.Amount > 0)
            {
                _grayScale.Amount -= 0.04f;
                if (_grayScale.Amount < 0)
                {
                    _grayScale.Amount = 0;
                }
            }
        }
    }

    public void SetBorderFade(float val, float duration = 0)
    {
        // Exactly 0 sets the alpha at once; any other value starts a DOTween fade.
        if(duration == 0)
        {
            // Color is a struct, so the border color is copied here, changed and assigned back.
            _chachedColor = _border.color;
            _chachedColor.a = val;
            _border.color = _chachedColor;
        }
        else
        {
            _border.DOFade(val, duration);
        }
    }

    private void OnDestroy()
    {
        // The coroutines run on MainBehavior rather than on this object, so they would outlive it
        // unless stopped here.
        foreach(var coroutine in _setGrayCoroutines)
        {
            if (coroutine != null)
            {
                MainBehavior.Instance.StopCoroutine(coroutine);
            }
        }
    }
}
