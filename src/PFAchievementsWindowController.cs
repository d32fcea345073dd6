/*
 * Runs an achievements book window. Load localizes the labels, places the body at y 1200 and the
 * back button at its hidden x, and wires the buttons and the three static page events. It then
 * fills the book's papers with achievement items from the library, four per block. Page flips,
 * whether dragged or made with the arrow buttons, go to every loaded item so each can run its
 * open-page effect, and the arrows fade according to the current paper. Opening an item's present
 * hands its drop to a VisualizeDrop in the layout group and hides the book; EndDrop shrinks and
 * destroys that drop and brings the book back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class PFAchievementsWindowController : WindowController
{
    /// <summary>
    /// Hidden and shown x positions of the back button; y stays at 510 in both states and only x is
    /// tweened between them.
    /// </summary>
    private static readonly float BACK_BUTTON_HIDE_X = -1250.0f;
    private static readonly float BACK_BUTTON_SHOW_X = -860.0f;
    private static readonly float BACK_BUTTON_SHOW_Y = 510.0f;

    /// <summary>
    /// These are static, so every instance of the window shares them; this window adds its handlers
    /// in Load and removes the same handlers in OnDestroy.
    /// </summary>
    public static Action<Paper> OnPageFlip;
    public static Action OnPageBeginDrag;
    public static Action OnPageEndDrag;

    [SerializeField] private Button _backButton;
    [SerializeField] private BookPro _book;
    [SerializeField] private HorizontalLayoutGroup _layoutGroup;
    [SerializeField] private Button _dropButton;
    [SerializeField] private CanvasGroup _leftButtonView;
    [SerializeField] private CanvasGroup _rightButtonView;
    [SerializeField] private Button _leftButton;
    [SerializeField] private Button _rightButton;
    [SerializeField] private Text _title;
    [SerializeField] private TMP_Text _completeText;
    

    /// <summary>
    /// Holds only the items that received library data (Loaded true), in paper order;
    /// BeginItemsEffects walks this list.
    /// </summary>
    private readonly List<PFAchievementItem> _loadedAchievementItems = new List<PFAchievementItem>();
    /// <summary>
    /// The item whose present was opened last; EndDropIEnumerator recolors it once the book has
    /// faded back in.
    /// </summary>
    private PFAchievementItem _lastOpenedAchieve;

    /// <summary>
    /// Achievements per book block; CreateAchievements divides the library count by this to size
    /// the book.
    /// </summary>
    private const int COL_ACHIEVEMENTS_IN_BLOCK = 4;

    private VisualizeDrop _vDrop;
    /// <summary>
    /// Set while a button-driven flip runs, so further arrow clicks are ignored until PageFlipper's
    /// completion callback clears it.
    /// </summary>
    private bool _isPageFlipping;

    public override void Load(object[] options)
    {
        _title.text = Localization.Instance.locale.windows.achievements.title;
        _completeText.text = Localization.Instance.locale.windows.achievements.complete;

        _body.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 1200.0f);
        _backButton.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(BACK_BUTTON_HIDE_X, BACK_BUTTON_SHOW_Y);
        _backButton.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.achievements.backBtn;
        _backButton.onClick.AddListener(Close);
        _dropButton.onClick.AddListener(EndDrop);

        // The left arrow starts fully transparent; ShowLeftRightButtons later fades each arrow in
        // according to CurrentPaper.
        _leftButtonView.alpha = 0f;
        _leftButton.onClick.AddListener(OnLeftClick);
        _rightButton.onClick.AddListener(OnRightClick);

        // Subscribing to static delegates; each of these additions is paired with a removal in
        // OnDestroy.
        OnPageFlip += BeginItemsEffects;
        OnPageBeginDrag += HideLeftRightButtons;
        OnPageEndDrag += ShowLeftRightButtons;

        CreateAchievements();

        _book.gameObject.SetActive(true);
        OnPageFlip(_book.ExpandedPage);
    }

    public override void Show()
    {
        base.Show();

        // Slides the back button from its hidden x to its shown x after a 0.2 s delay, with an
        // overshooting ease.
        _backButton.GetComponent<RectTransform>().DOAnchorPosX(BACK_BUTTON_SHOW_X, 0.5f).SetEase(Ease.OutBack, 2f).SetDelay(0.2f);
    }

    protected override void CloseAnimation(Action onAnimateComplete)
        {
            base.CloseAnimation(onAnimateComplete);
            // Mirrors Show: the back button slides back out to the hidden x while the base close
            // animation runs.
            _backButton.GetComponent<RectTransform>().DOAnchorPosX(BACK_BUTTON_HIDE_X, 0.5f).SetEase(Ease.OutBack, 2f);
        }

    private void CreateAchievements() {
        // Ceiling division. With 10 achievements, 10 / 4 = 2 with remainder 2, so the book gets 3
        // blocks; with 8 it gets exactly 2.
        var achievesBlockCount = AchievementsLibrary.Instance.itemsDict.Keys.Count / COL_ACHIEVEMENTS_IN_BLOCK;
        if (AchievementsLibrary.Instance.itemsDict.Keys.Count % COL_ACHIEVEMENTS_IN_BLOCK != 0)
            achievesBlockCount += 1;

        _book.LoadByBlocks(achievesBlockCount);
        // A copy of the keys, consumed from the front, so achievements are placed in dictionary
        // key order.
        var keys = new List<int>(AchievementsLibrary.Instance.itemsDict.Keys);
        var achievesEnded = false;
        foreach (var paper in _book.papers)
        {
            // A paper counts as flat when both of its sides have children; items from both sides
            // are then filled in one pass.
            var isFlatPage = paper.Back.transform.childCount != 0 && paper.Front.transform.childCount != 0;
            // The side holding an "AchievmentGroup" child is the item source; without one on Back,
            // Front is used. Direction is -1 for Front and 1 for Back.
            var backGameObject = paper.Back.transform.Find("AchievmentGroup") != null ? paper.Back : paper.Front;
            var direction = backGameObject == paper.Front ? -1 : 1;
            var turnPartIndex = -1;
            var achivesOnPage = new List<PFAchievementItem>(backGameObject.transform.GetComponentsInChildren<PFAchievementItem>(true));

            // Example with the group on Back and two items per side: [b0, b1, f0, f1] reverses to
            // [f1, f0, b1, b0]. Direction becomes -1 for the front items, and at i == 2 it flips
            // back to 1 for the back items.
            if (isFlatPage)
            {
                turnPartIndex = achivesOnPage.Count;
                direction *= -1;
                achivesOnPage.AddRange(paper.Front.transform.GetComponentsInChildren<PFAchievementItem>(true));
                achivesOnPage.Reverse();
            }

            // Each slot takes the next key. When the keys run out, the remaining slots stay
            // unloaded, and the Loaded filter below leaves them out of the list.
            for (var i = 0; i < achivesOnPage.Count; i++)
            {
                if (i == turnPartIndex)
                    direction *= -1;
                if (keys.Count > 0)
                {
                var item = AchievementsLibrary.Instance.GetItem(keys[0]);
                achivesOnPage[i].Load(item, paper, direction, OnPresentOpen);
                keys.RemoveAt(0);
                }
                else
                {
                    achievesEnded = true;
                    break;
                }
            }

            _loadedAchievementItems.AddRange(achivesOnPage.Where(o => o.Loaded));

            // Stops visiting papers once the keys are used up. If they end exactly on a paper's
            // last slot, the break happens on the next paper's first slot.
            if (achievesEnded)
                break;
        }
    }

    /// <summary>
    /// Every loaded item receives the flipped paper and decides for itself whether to play its
    /// effect.
    /// </summary>
    private void BeginItemsEffects(Paper p) {
        if (p == null) return;

        foreach (var t in _loadedAchievementItems)
            t.ShowAfterOpenPage(p);
    }

    /// <summary>
    /// This is the callback each item receives in CreateAchievements. Input stays locked until the
    /// body's fade-out finishes in DropStart.
    /// </summary>
    private void OnPresentOpen(DropData[] drop, PFAchievementItem lastItem) {
        WindowsManager.Instance.GetCurrentCanvas().LockInput();
        _lastOpenedAchieve = lastItem;
        _vDrop = new VisualizeDrop();
        _vDrop.Load(_layoutGroup, drop.ToList(), Close);
        _vDrop.SaveDrop(true);
        _vDrop.StartDrop();

        StartCoroutine(DropStart());
    }

    /// <summary>
    /// Timeline: after 0.5 s the back button slides out and the body fades over 0.5 s, then is
    /// disabled and input is unlocked; 0.7 s after that start, the drop button and completion text
    /// fade in.
    /// </summary>
    IEnumerator DropStart()
    {
        yield return new WaitForSeconds(0.5f);
        _backButton.GetComponent<RectTransform>().DOAnchorPosX(BACK_BUTTON_HIDE_X, 0.4f).SetEase(Ease.OutBack, 2f);
        _body.GetComponent<CanvasGroup>().DOFade(0f, 0.5f).OnComplete(() =>
        {
            _body.gameObject.SetActive(false);
            WindowsManager.Instance.GetCurrentCanvas().UnlockInput();
        });

        yield return new WaitForSeconds(0.7f);

        _dropButton.gameObject.SetActive(true);
        _dropButton.GetComponent<CanvasGroup>().DOFade(1f, 0.8f);

        _completeText.gameObject.SetActive(true);
        _completeText.GetComponent<CanvasGroup>().DOFade(1f, 0.8f);
    }

    /// <summary>
    /// Listeners are removed first so repeated taps cannot start the coroutine twice;
    /// EndDropIEnumerator adds the listener back after the drop button has faded out.
    /// </summary>
    private void EndDrop()
    {
        _dropButton.onClick.RemoveAllListeners();

        StartCoroutine(EndDropIEnumerator());
        _vDrop.OnlyTextVisualize();
    }

    IEnumerator EndDropIEnumerator()
    {
        yield return new WaitForSeconds(0.1f);
        // Each drop child shrinks to zero, staggered by 0.15 s.
        for (var i = 0; i < _layoutGroup.transform.childCount; i++) 
        {
            _layoutGroup.transform.GetChild(i).DOScale(0, 0.4f).SetEase(Ease.InBack, 2f);
            yield return new WaitForSeconds(0.15f);
        }

        // An extra wait of childCount × 0.15 s: with 4 children the loop takes 0.6 s, and this
        // waits another 0.6 s.
        yield return new WaitForSeconds(_layoutGroup.transform.childCount * 0.15f);
        for (var i = 0; i < _layoutGroup.transform.childCount; i++)
        {
            // Unity defers Destroy until the end of the frame, so childCount stays stable while
            // this loop runs.
            Destroy(_layoutGroup.transform.GetChild(i).gameObject);
        }

        _layoutGroup.enabled = true;

        _completeText.GetComponent<CanvasGroup>().DOFade(0, 0.7f).OnComplete(() =>
        {
            _completeText.gameObject.SetActive(false);
        });

        _dropButton.GetComponent<CanvasGroup>().DOFade(0, 0.7f).OnComplete(() =>
        {
            _dropButton.gameObject.SetActive(false);
            _dropButton.onClick.AddListener(EndDrop);
        });
        _backButton.GetComponent<RectTransform>().DOAnchorPosX(BACK_BUTTON_SHOW_X, 0.5f).SetEase(Ease.OutBack, 2f);
        _body.gameObject.SetActive(true);
        // Copied to a local so the fade callback recolors the item captured at this moment.
        var achieve = _lastOpenedAchieve;
        _body.GetComponent<CanvasGroup>().DOFade(1f, 0.8f).SetDelay(0.1f).OnComplete(() =>
        {
            if (achieve != null)
            {
                achieve.SetColorToAchieve();
            }
        });
    }

    private void OnLeftClick()
    {
        // No left flip while a flip is running or at or before StartFlippingPaper;
        // ShowLeftRightButtons uses the same threshold, so the visible arrow matches the clickable
        // one.
        if (_isPageFlipping || _book.CurrentPaper <= _book.StartFlippingPaper)
            return;

        ManuallyFlipPage(FlipMode.LeftToRight);
    }
    
    private void OnRightClick()
    {
        // No right flip past EndFlippingPaper, the same bound ShowLeftRightButtons uses for the
        // right arrow.
        if (_isPageFlipping || _book.CurrentPaper > _book.EndFlippingPaper)
            return;

        ManuallyFlipPage(FlipMode.RightToLeft);
    }

    /// <summary>
    /// Blocks drag interaction on the book for the 1 s flip and hides the arrows right away; the
    /// completion callback re-enables the book and shows the arrows again.
    /// </summary>
    private void ManuallyFlipPage(FlipMode flipMode)
    {
        _book.interactable = false;
        _isPageFlipping = true;
        PageFlipper.FlipPage(_book, 1.0f, flipMode, () => {
            _book.interactable = true;
            _isPageFlipping = false;
            ShowLeftRightButtons();
        });
        HideLeftRightButtons();
    }

    private void HideLeftRightButtons()
    {
        _rightButtonView.DOFade(0f, 0.4f);
        _leftButtonView.DOFade(0f, 0.4f);
    }

    private void ShowLeftRightButtons()
    {
        if (_book.CurrentPaper <= _book.EndFlippingPaper)
            _rightButtonView.DOFade(1f, 0.4f);
        if (_book.CurrentPaper > _book.StartFlippingPaper)
            _leftButtonView.DOFade(1f, 0.4f);
    }

    private void OnDestroy() {
        OnPageFlip -= BeginItemsEffects;
        OnPageBeginDrag -= HideLeftRightButtons;
        OnPageEndDrag -= ShowLeftRightButtons;
    }
}
