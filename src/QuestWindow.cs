/*
 * Shows a quest's description, paw counter, progress bar and scroll bar, and in completion mode
 * spends the quest price, marks it complete and plays the completion sequence. Load reads its
 * options, wires the buttons and, when completing, applies the quest at once. Show then starts a
 * coroutine that builds the paws two frames later and, when completing, starts
 * ApplyQuestEnumerator, which runs OpenLock and ChangeQuest side by side. For the last quest of
 * its global quest, OpenLock reveals the drop and waits for the get-drop button. Otherwise it
 * hides the window and starts the quest effect, whose callback raises the completion events and
 * closes. OnClose defers the final UI restore and callbacks until the decor check finishes.
 */
using DG.Tweening;
using Garmerel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestWindow : WindowController
{
    /// <summary>
    /// Sound key for the looping music that starts when the drop is revealed and is cleared once
    /// the player takes the drop.
    /// </summary>
    private const string CAT_PIANO = "Windows/cat_piano";
    /// <summary>
    /// Both constants are passed to DOAnchorPosX for the drop cat: 620 slides it into view in
    /// OpenLock, and 1500 moves it away in OnGetDropBtn.
    /// </summary>
    private static readonly float CAT_HIDE_Y = 1500f;
    private static readonly float CAT_SHOW_Y = 620f;
    [SerializeField]
    private TMP_Text _title;
    [SerializeField]
    private Button _closeBtn;
    [Header("Quest info")]
    [SerializeField]
    private TMP_Text _questDescription;
    [SerializeField]
    private GameObject _idleKey;
    [SerializeField]
    private Animator _questInfoAnimator;
    [SerializeField]
    private RectTransform _questInfoRect;
    [SerializeField]
    private CanvasGroup _questInfoPawsCanvasGroup;
    [Header("Paws")]
    [SerializeField]
    private HorizontalLayoutGroup _pawsGroup;
    [SerializeField]
    private GameObject _pawPrefab;
    [SerializeField]
    private TMP_Text _textQuestComplete;
    [Header("Chest")]
    [SerializeField]
    private Transform _chest;
    [Header("Drop")]
    [SerializeField]
    private HorizontalLayoutGroup _dropLayoutGroup;
    [SerializeField]
    private GameObject _dropHider;
    [SerializeField]
    private GameObject _dropCat;
    [SerializeField]
    private Button _getDropButton;
    [SerializeField]
    private Button _pawsButton;
    [SerializeField]
    private QuestScrollBarController _scrollBarController;
    [SerializeField]
    private QuestWindowProgressBarController _progressBarController;
    private QuestLibItem _questLib;
    /// <summary>
    /// Global quest that contains _questLib; it supplies the drop data and the quest list OpenLock
    /// uses to detect the final quest.
    /// </summary>
    private GlobalQuestLibItem _globalQuestLib;
    private bool _stopChestIdle;
    private GameObject _ballisticsContainer;
    private GameObject _containerUI;
    /// <summary>
    /// Set from options[1]. When true, the close button is hidden, ApplyQuest runs in Load and the
    /// completion coroutines start from ShowEnumerator.
    /// </summary>
    private bool _completion;
    private Action _onClose;
    /// <summary>
    /// Set only on OpenLock's final-quest branch, so QuestEffectCallback re-shows the location UI
    /// only after a drop was shown.
    /// </summary>
    private bool _showDrop;
    /// <summary>
    /// Static; holds the id captured in ApplyQuest before the quest is completed, and
    /// QuestEffectCallback reports it later through OnQuestComplete.
    /// </summary>
    private static int _lastCompletedQuest;
    /// <summary>
    /// A public static delegate field rather than an event; it is invoked at the end of OnClose's
    /// decor callback.
    /// </summary>
    public static Action OnWindowFinalized;
    public static event Action<int> OnQuestComplete;
    public static event Action OnQuestCompleted;
    public static event Action OnBeginGetDrop;
    /// <summary>
    /// Guards Show, so a repeated call doesn't replay the animations or start a second
    /// ShowEnumerator.
    /// </summary>
    private bool _isShown;
    private GameObject _curtain;
    private VisualizeDrop _vDrop;
    private Action _onFadeInWindow;
    private readonly List<DropItem> _dropItems = new List<DropItem>();
    /// <summary>
    /// Instantiated paws in price order; AnimateBigPaw indexes into this list.
    /// </summary>
    private List<GameObject> _paws = new List<GameObject>();
    /// <summary>
    /// Expects options as [QuestLibItem, bool completion, Action onClose]; the casts throw on a
    /// missing or wrong-typed entry. Input is locked here and is released by Show only in view
    /// mode.
    /// </summary>
    public override void Load(params object[] options)
    {
        base.Load();
        _questLib = (QuestLibItem)options[0];
        _completion = (bool)options[1];
        _onClose = (Action)options[2];
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());
        _title.text = Localization.Instance.locale.windows.quest.title;
        _textQuestComplete.text = Localization.Instance.locale.windows.quest.completed;
        if (_completion)
        {
            _closeBtn.gameObject.SetActive(false);
        }
        // The listener is added even in completion mode, where the button is hidden.
        _closeBtn.onClick.AddListener(Close);
        _pawsButton.onClick.AddListener(OnPawsClick);
        _globalQuestLib = GlobalQuestLibrary.Instance.GetItemByQuest(_questLib.id);
        _questDescription.text = Macros.Pet(_questLib.caption);
        _getDropButton.onClick.AddListener(OnGetDropBtn);
        _getDropButton.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.quest.dropBtn;
        // The scroll bar calls back whenever another quest element is selected, so the description
        // and paw state follow the selection.
        _scrollBarController.Load(_questLib, (QuestLibItem _libItem) => ScrollBarElementChanged(_libItem));
        _progressBarController.Load(_questLib);
        // The currency 1 balance is buffered before ApplyQuest subtracts the price, so LoadPaws
        // works from the balance the window opened with.
        userMoneyBuf = UserData.Instance.money.GetCount(1);
        if (_completion)
        {
            InputUtility.LockUi(WindowsManager.Instance.GetCurrentCanvas());
            // Runs during Load, before Show, so the save data is updated before any completion
            // animation plays.
            ApplyQuest();
        }
        _vDrop = new VisualizeDrop();
        _vDrop.Load(_dropLayoutGroup, _globalQuestLib.DropData.ToList(), _onFadeInWindow);
    }
    private int curQuestId = -1;
    /// <summary>
    /// Cached on the first read and never refreshed, so every later read in this window returns
    /// that first value.
    /// </summary>
    private int CurQuestId {
        get {
        if (curQuestId==-1) {
            curQuestId=UserData.Instance.quest.GetCurrentQuest().id;
        }
        return curQuestId;
        }}
    private bool _needToShowLetsPlay;
    public override void Show()
    {
        if (_isShown)
        {
            return;
        }
        _isShown = true;
        base.Show();
        ShowAnimForElement(_closeBtn.gameObject, 0.3f, null, true, 0.05f, -0.03f);
        if (!_completion)
        {
            // In view mode this releases the lock taken in Load. In completion mode input stays
            // locked until the get-drop button or OnClose.
            InputUtility.UnlockInput(WindowsManager.Instance.GetCurrentCanvas());
        }
        InputUtility.LockLeanTouch();
        // Hosted on MainBehavior rather than on this window, so the coroutine keeps running if
        // this window's object is deactivated.
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(ShowEnumerator());
    }
    private IEnumerator ShowEnumerator()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        LoadPaws();
        if (_completion)    
        {
            StartCoroutine(ApplyQuestEnumerator());
        }
    }
    private void Start()
    {
        _ballisticsContainer = GameObject.Find("BallisticsItems");
        _containerUI = GameObject.Find("DropItems");
    }
    /// <summary>
    /// Example with current quest 7: selecting 5 shows the completed label and hides the paws;
    /// selecting 7 shows the paws; selecting 9 hides both.
    /// </summary>
    public void ScrollBarElementChanged(QuestLibItem _libItem)
    {
        _questDescription.text = Macros.Pet(_libItem.caption);
        _textQuestComplete.gameObject.SetActive(_libItem.id < CurQuestId);
        _pawsGroup.gameObject.SetActive(_libItem.id == CurQuestId);
        if (_libItem.id == CurQuestId)
        {
            // Reads the live balance rather than userMoneyBuf. For balance 2 and four paw
            // children, "full" plays on children 0 and 1 only.
            var userMoney = UserData.Instance.money.GetCount(1);
            for (var i = 0; i < _pawsGroup.transform.childCount; i++)
            {
                if (i < userMoney)
                {
                    _pawsGroup.transform.GetChild(i).GetComponent<Animator>().Play("full");
                }
            }
        }
    }
    private int userMoneyBuf;
    /// <summary>
    /// The quest id is stored before the price is subtracted and the quest is completed. The log,
    /// achievement progress and server sync then follow in that order.
    /// </summary>
    private void ApplyQuest()
    {
        var quest = UserData.Instance.quest.GetCurrentQuest();
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());
        _lastCompletedQuest = quest.id;
        UserData.Instance.money.SubtractMoney(quest.Price.GetCurrency(), quest.Price.Count, true);
        UserData.Instance.quest.Complete(quest, true);
        LogManager.Instance.Table.AddQuest(quest.id, 0, quest.Price.GetPaws(), quest.Price.GetCrystals(), quest.Drop.currency.paw, quest.Drop.currency.crystal);
        UserData.Instance.achievements.AddProgressByQuest(quest.id, true);
        Garmerel.Server.RequestSync.Default();
        UserData.Instance.NeedToShowQuest(false, true);
    }
    private IEnumerator ApplyQuestEnumerator()
    {
        // The wait grows with the price. For a price count of 3 it is 0.5 + 0.5 × 3 = 2 s, while
        // LoadPaws staggers its paws at 0.4, 0.65 and 0.9 s.
        yield return new WaitForSeconds(0.5f + (0.5f * _questLib.Price.Count));
        if (!QuestEffects.IsNonQuestHint(_questLib))
        {
            QuestReminderController.AddAction(QuestReminderType.QuestComplete);
        }
        // Both coroutines start together, so the info panel shrinks while OpenLock drives the bars
        // and the drop or effect.
        StartCoroutine(OpenLock());
        StartCoroutine(ChangeQuest());
    }
    /// <summary>
    /// The button is shown only by OpenLock's final-quest branch. This hides the cat, the button
    /// and the drop cover, starts the quest effect and ends the drop visual.
    /// </summary>
    private void OnGetDropBtn()
    {
        OnBeginGetDrop?.Invoke();
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());
        AudioManager.Instance.ClearCustomSound(CAT_PIANO);
        var loc = FindObjectOfType<LocationUI>();
        LocationUI.questRewardsInProcess = true;
        loc.ShowUI();
        _dropHider.SetActive(false);
        _dropCat.GetComponent<RectTransform>().DOAnchorPosX(CAT_HIDE_Y, 0.5f);
        _getDropButton.GetComponent<RectTransform>().DOAnchorPosY(-750, 0.5f);
        bool isFaded = false;
        // The quest effect's callback raises the completion events and closes the window.
        QuestEffectController.Start(_questLib, QuestEffectCallback);
        // isFaded limits the body slide-up to one run for this assignment, however many times the
        // action is invoked.
        _onFadeInWindow = () => 
        {
            if (isFaded)
            {
                return;
            }
            isFaded = true;
            if (_body != null)
            {
                _body.GetComponent<RectTransform>().DOAnchorPosY(1200, 0.3f).SetEase(Ease.OutBack);
            }
        };
        _vDrop.DropEnd(true);
    }
    /// <summary>
    /// Raises both completion events with the id saved in ApplyQuest and turns off back-key closing
    /// before closing.
    /// </summary>
    private void QuestEffectCallback()
    {
        OnQuestComplete?.Invoke(_lastCompletedQuest);
        OnQuestCompleted?.Invoke();
        Main.SetCloseOnBackKeyState(false);
        if (_showDrop)
        {
            FindObjectOfType<LocationUI>().ShowUI();
        }
        Close();
    }

    /// <summary>
    /// The progress bar starts filling after 1.5 s and the scroll bar after 1 s. The branch depends
    /// on whether this quest is the last id in the global quest's list. A missing id gives IndexOf
    /// -1, which takes the else branch for any non-empty list.
    /// </summary>
    private IEnumerator OpenLock()
    {
        _progressBarController.CompleteQuest(1.5f);
        _scrollBarController.CompleteQuest(1f);
        var questIndex = Array.IndexOf(_globalQuestLib.quests, _questLib.id);
        if (questIndex == _globalQuestLib.quests.Length - 1)
        {
            // Leaves 4 s for the bar and chest animations before the drop appears.
            yield return new WaitForSeconds(4f);
            _showDrop = true;
            _vDrop.SaveDrop(true);
            _vDrop.StartDrop(0.3f, true);
            yield return new WaitForEndOfFrame();
            FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);
            InputUtility.LockLeanTouch();
            if (_body != null)
            {
                _body.GetComponent<RectTransform>().DOAnchorPosY(1200, 0.3f).SetEase(Ease.OutBack);
            }
            _dropHider.SetActive(true);
            // The curtain is found by its clone name and hidden here; Close shows it again.
            _curtain = GameObject.Find("Curtain(Clone)");
            if (_curtain != null)
            {
                _curtain.SetActive(false);
            }
            _dropCat.SetActive(true);
            _dropCat.GetComponent<RectTransform>().DOAnchorPosX(CAT_SHOW_Y, 0.5f);
            AudioManager.Instance.PlayInCustomSource(CAT_PIANO, true, true, 0.05f);
            _getDropButton.gameObject.SetActive(true);
            _getDropButton.GetComponent<RectTransform>().DOAnchorPosY(-370, 0.5f);
            // Unlocks the UI so the get-drop button can be pressed; OnGetDropBtn locks input
            // again.
            InputUtility.UnlockUi(WindowsManager.Instance.GetCurrentCanvas());
            yield return new WaitForSeconds(5);
        }
        else
        {
            // On this branch the quest effect starts 2.75 + 0.5 = 3.25 s after OpenLock begins,
            // and its callback closes the window.
            yield return new WaitForSeconds(2.75f);
            FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);
            if (_body != null)
            {
                _body.GetComponent<RectTransform>().DOAnchorPosY(1200, 0.3f).SetEase(Ease.OutBack);
            }
            _curtain = GameObject.Find("Curtain(Clone)");
            if (_curtain != null)
            {
                _curtain.SetActive(false);
            }
            yield return new WaitForSeconds(0.5f);
            QuestEffectController.Start(_questLib, QuestEffectCallback);
        }
    }
    private IEnumerator ChangeQuest()
    {
        yield return new WaitForSeconds(0.5f);
        // Shrinks the info panel to zero over 1.25 s with an InBack ease while its paws fade out
        // over the same time.
        _questInfoRect.DOScale(0f, 1.25f).SetEase(Ease.InBack, 1f);
        _questInfoPawsCanvasGroup.DOFade(0, 1.25f);
    }
    /// <summary>
    /// animationDelay is the number of paws that play "play". With a paw price of 3, a balance of 3
    /// plays 2 and leaves the last one, which AnimateBigPaw plays at index GetPaws() - 1. A balance
    /// of 2 also plays 2.
    /// </summary>
    private void LoadPaws()
    {
        int userMoney = userMoneyBuf;
        var animationDelay = 0;
        if (_questLib.Price.GetPaws() == userMoney)
        {
            animationDelay = userMoney - 1;
        }
        else
        {
            animationDelay = userMoney;
        }
        // The number of paws comes from Price.Count, while the comparison above uses
        // Price.GetPaws().
        for (int i = 0; i < _questLib.Price.Count; i++)
        {
            var paw = Instantiate(_pawPrefab, _pawsGroup.transform);
            // includeInactive is true, so a button on an inactive child is still found and
            // enabled.
            var pawClick = paw.GetComponentInChildren<Button>(true);
            if (pawClick != null)
            {
                pawClick.enabled = true;
                pawClick.onClick.AddListener(OnPawsClick);
            }
            if (i < animationDelay)
            {
                // Each closure captures that iteration's paw; paw i plays after 0.4 + 0.25 × i s.
                this.Invoke(0.4f + (i * 0.25f), () =>
                {
                    paw.GetComponent<Animator>().Play("play");
                });
            }
            _paws.Add(paw);
        }
    }
    public void AnimateBigPaw()
    {
        StartCoroutine(AnimateBigPawCoroutine());
    }
    IEnumerator AnimateBigPawCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        if (LocationUI.bigPaw != null)
        {
            // The value is the paw price, not a balance. The target is the last paw, so _paws must
            // hold at least that many entries.
            var userMoney = _questLib.Price.GetPaws();
            var index = userMoney - 1;
            LocationUI.bigPaw.transform.SetParent(transform, false);
            LocationUI.bigPaw.transform.DOScale(1, 0.4f).SetEase(Ease.Linear);
            LocationUI.bigPaw.transform.DOScale(0.8f, 0.5f).SetEase(Ease.Linear).SetDelay(0.5f);
            LocationUI.bigPaw.GetComponentInChildren<CanvasGroup>().DOFade(1, 0.4f).SetEase(Ease.Linear);
            LocationUI.bigPaw.GetComponentInChildren<CanvasGroup>().DOFade(0.4f, 0.5f).SetEase(Ease.Linear).SetDelay(0.5f);
            // The big paw jumps onto the target paw over 1 s, and on completion it is destroyed
            // and the static reference is cleared.
            LocationUI.bigPaw.transform.DOJump(_paws[index].transform.position, 2.5f, 1, 1).SetEase(Ease.Linear).OnComplete(() =>
            {
                Destroy(LocationUI.bigPaw);
                LocationUI.bigPaw = null;
            });
            // At 0.9 s, just before the 1 s jump ends, the target paw plays its "play" animation.
            yield return new WaitForSeconds(0.9f);
            _paws[index].GetComponent<Animator>().Play("play");
        }
    }
    public override void Close()
    {
        base.Close();
        // Shows again the curtain that OpenLock hid, but only when the window manager reports that
        // a curtain exists.
        if (WindowsManager.Instance.IsCurtainExist && _curtain != null)
        {
            _curtain.SetActive(true);
        }
    }
    protected override void OnClose()
    {
        base.OnClose();
        InputUtility.UnlockInput(WindowsManager.Instance.GetCurrentCanvas());
        // Everything after base.OnClose waits for the decor check's callback, including the input
        // unlock's follow-up UI restore and both close callbacks.
        LocationScene.Instance.CheckForNewDecors(() =>
        {
            AfterQuestChangeDecorCollection.StopDecorAddTracking();
            AfterQuestChangeDecorCollection.CleanUp();
            var locationUI = FindObjectOfType<LocationUI>();
            locationUI.ShowUI();
            if (_completion)
            {
                var dayNightController = FindObjectOfType<DayNightCircleController>();
                if (dayNightController != null)
                {
                    var currentGlobalQuest = GlobalQuestLibrary.Instance.GetItemByQuest(_questLib.id);
                    // The day/night fill uses the post-completion fraction: order 2 of 5 quests
                    // gives (2 + 1) / 5 = 0.6.
                    var fillValue = (currentGlobalQuest.GetQuestOrder(_questLib.id) + 1f) / currentGlobalQuest.quests.Length;
                    dayNightController.UpdateTimeByGlobalQuest(_questLib, fillValue);
                }
                if (_questLib.IsLastForGlobal)
                {
                    locationUI.ShowChangeLocationSuggestionText();
                }
            }
            LocationUI.questRewardsInProcess = false;
            // Set by OnPawsClick when the balance didn't cover the price.
            if (_needToShowLetsPlay)
            {
                WindowsManager.Instance.ShowLetsPlayPanel(Localization.Instance.locale.windows.letsPlay.description);
            }
            // The static finalized hook runs before the per-window close callback from Load's
            // options.
            OnWindowFinalized?.Invoke();
            _onClose?.Invoke();
        });
    }

    /// <summary>
    /// When the balance can't cover the quest price, the window closes and the flag makes OnClose's
    /// callback show the lets-play panel. When the price is covered, the click does nothing.
    /// </summary>
    private void OnPawsClick()
    {
        if (!UserData.Instance.money.TestCovers(_questLib.Price))
        {
            FindObjectOfType<LocationUI>().ShowUI();
            Close();
            _needToShowLetsPlay = true;
            return;
        }
    }
}
