/*
 * Runs the event screen's overlay: lives and currency bars, settings and back buttons, the event
 * timer panel, and two side offer buttons. Start wires the listeners, loads the timers, subscribes
 * to lives changes and parks the panels offscreen. ShowUI then slides them in. HideUI and ShowUI
 * are paired through a counter that starts at 1, so the first ShowUI, normally from OnLoaderClose,
 * brings the UI in. Each header button hides the UI and restores it when its window closes.
 * Leaving goes through OnBackClick, which loads the location scene.
 */
using System.Collections;
using DG.Tweening;
using ZalmeNex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventUI : MonoBehaviour
{
	#region Header objects

	[SerializeField] private Canvas _canvas;
	[SerializeField] private Button _settingsButton;

	[Header("Lives")]
	[SerializeField] private GameObject _livesPanel;
	[SerializeField] private TMP_Text _livesCount;
	[SerializeField] private TMP_Text _livesTimer;
	[SerializeField] private Button _addLivesButton;
	[SerializeField] private Image _livesImage;
	[SerializeField] private Sprite _livesFullImage;
	[SerializeField] private Sprite _livesEmptyImage;

	[Header("Money")]
	[SerializeField] private GameObject _hardMoneyPanel;
	[SerializeField] private Text _hardMoneyCount;
	[SerializeField] private Button _addHardMoneyButton;
	[SerializeField] private GameObject _softMoneyPanel;
	[SerializeField] private Button _addSoftMoneyButton;

	[SerializeField] private Button _backButton;

	[SerializeField] private GameObject _messagePanel;
	[SerializeField] private TMP_Text _messagePanelTime;
	[SerializeField] private OfferTimer _eventTimer;
	[SerializeField] private Transform _pointer;

	[Header("Special Offer")]
	[SerializeField] private OfferTimer _specialOfferTimer;
	[SerializeField] private OfferTimer _birdSpecialOfferTimer;
	[SerializeField] private Button _birdSpecialOfferButton;
	[SerializeField] private EventChestBubbleController _eventChestBubble;
	[SerializeField] private Button _halloweenButton;
	[SerializeField] private OfferTimer _halloweenTimer;

	public event System.Action OnStartAnimDone;
	public event System.Action OnShowAnimDone;

	#endregion

	public bool IsStartAnimDone { get; private set; }
	public bool IsUiVisible { get; private set; }

	private void Awake()
	{
		// Removed again in OnDestroy, together with the lives handler.
		Main.OnDown_BackKey += OnDown_BackKey;
		_iphoneXReposition = new IphoneXResposition();
		SimplePanClamp panClamp = FindObjectOfType<SimplePanClamp>();
		// The aspect-derived offset shifts both pan limits equally, so the allowed range stays 4
		// units wide.
		float interpolatedOffset = DorbeVan.LinearInterp(1f, 15f, 8f, 10f, Camera.main.aspect);
		panClamp.MinX = 2f - interpolatedOffset;
		panClamp.MaxX = 6f - interpolatedOffset;
	}

	private void AddIphoneXRepositionObjects()
	{
		// Only on iPhone X, the two right-side offer buttons are registered for repositioning,
		// after any earlier registrations are cleared.
		if (!DevicesOffsetsUtil.IsIphoneX)
			return;
		_iphoneXReposition.ClearAllRepositionObjects();
		_iphoneXReposition.AddToRightRepositionObjects(_birdSpecialOfferButton.GetComponent<RectTransform>());
		_iphoneXReposition.AddToRightRepositionObjects(_halloweenButton.GetComponent<RectTransform>());
	}

	private void ActivateIphoneXReposition()
	{
		if (!DevicesOffsetsUtil.IsIphoneX)
			return;
		// Called only after the first show animation completes; see ShowUI.
		_iphoneXReposition.ReadyToUse = true;
	}

	private void Start()
	{
		AddIphoneXRepositionObjects();
		_settingsButton.onClick.AddListener(OnSettingsClick);
		_addLivesButton.onClick.AddListener(OnAddLivesClick);
		// Tapping the lives image forwards to the add-lives button only while that button is
		// active, which UpdateLivesTimer allows only when lives aren't full. The money panels
		// below forward their taps unconditionally.
		_livesImage.GetComponent<Button>().onClick.AddListener(() =>
		{
			if(_addLivesButton.IsActive())
			{
				_addLivesButton.animator.Play("Click");
				_addLivesButton.onClick.Invoke();
			}
		});
		_addHardMoneyButton.onClick.AddListener(OnAddMoneyClick);
		_hardMoneyPanel.GetComponent<Button>().onClick.AddListener(() =>
		{
			_addHardMoneyButton.animator.Play("Click");
			_addHardMoneyButton.onClick.Invoke();
		});
		_addSoftMoneyButton.onClick.AddListener(OnAddSoftMoneyClick);
		_softMoneyPanel.GetComponent<Button>().onClick.AddListener(() =>
		{
			_addSoftMoneyButton.animator.Play("Click");
			_addSoftMoneyButton.onClick.Invoke();
		});
		_backButton.onClick.AddListener(OnBackClick);
		UserData.Instance.lives.onLivesChange += OnLivesChange;
		// Called once right away to fill the counters and start the per-second timer chain.
		OnLivesChange();

		// Parks the panels at their start positions before any ShowUI tween runs from there.
		InitUIAnimation();

		_backButton.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.events.backBtn;
		_messagePanelTime.text = Localization.Instance.locale.windows.events.timeLeft;

		EventDataItem currentEvent = ActiveEventData.Instance.CurrentEvent;
		// The timer receives the end-of-event callback only when the event's level is already
		// completed; otherwise it runs without one.
		if(UserData.Instance.events.LevelCompleted(currentEvent))
			_eventTimer.Load(ActiveEventData.Instance.CurrentEvent, OnEndDrop);
		else
			_eventTimer.Load(ActiveEventData.Instance.CurrentEvent, null);
		_eventTimer.Show();

		_birdSpecialOfferButton.onClick.AddListener(OnBirdSpecialOfferClick);
		_halloweenButton.onClick.AddListener(OnHalloweenButtonClick);

		_specialOfferTimer.Load(UserData.Instance.specialOffer, TryShowFirstPaySpecialOffer);
		_birdSpecialOfferTimer.Load(UserData.Instance.firstPaySpecialOffer, HideFirstPayOfferButton);
		_halloweenTimer.Load(UserData.Instance.events.UsualEvent, HideHalloweenButton);

		TryShowHalloweenButton();

		// The pointer appears only at order 0 of an uncompleted event. It is moved onto the child
		// of "Presents" named after that order and then faded in.
		if (UserData.Instance.events.CurrentOrder(currentEvent) == 0 && !UserData.Instance.events.LevelCompleted(currentEvent) && _pointer)
		{
			_pointer.gameObject.SetActive(true);
			Transform pointOfferAppear = GameObject.Find($"Presents").transform.Find($"{UserData.Instance.events.CurrentOrder(currentEvent).ToString()}");
			_pointer.localPosition = pointOfferAppear.localPosition;
			_pointer.GetComponentInChildren<SpriteRenderer>().DOFade(1f, 0.5f);
		}
	}

	public void OnLoaderClose()
	{
		// The first call drops the hide counter from its initial 1 to 0, which slides the UI in.
		ShowUI();
	}

	public void OnEnd()
	{
		// Input stays locked, because OnBackClick goes straight into a scene load.
		InputUtility.LockInput(_canvas);
		OnBackClick();
	}

	public void HideOfferTimer()
	{
		_specialOfferTimer.Hide();
	}

	public void ShowOfferTimer()
	{
		_specialOfferTimer.Show();
	}

	public void TryShowFirstPaySpecialOffer()
	{
		if(UserData.Instance.firstPaySpecialOffer.IsActive)
			ShowFirstPayOfferButton();
	}

	private void TryShowSimpleSpecialOffer()
	{
		if(UserData.Instance.specialOffer.IsActive)
			_specialOfferTimer.Show();
	}

	private void TryShowHalloweenButton()
	{
		if(UserData.Instance.events.UsualEvent.IsSkinEventOfferActive)
			ShowHalloweenButton();
	}

	public void ShowFirstPayOfferButton()
	{
		_birdSpecialOfferButton.gameObject.SetActive(true);
		_birdSpecialOfferButton.interactable = true;
		// Slides in from X 220 to -115 plus the iPhone X offset over 0.5 s, with overshoot.
		_birdSpecialOfferButton.transform.GetComponent<RectTransform>().DOAnchorPosX(-115 + _iphoneXReposition.rightPanelsOffsetForShowIphoneX, 0.5f).SetEase(Ease.OutBack, 2f);
		_birdSpecialOfferTimer.Show();
	}

	private void ShowHalloweenButton()
	{
		_halloweenButton.gameObject.SetActive(true);
		_halloweenButton.interactable = true;
		// The same slide as the first-pay button, delayed by 1.5 s.
		_halloweenButton.transform.GetComponent<RectTransform>().DOAnchorPosX(-115 + _iphoneXReposition.rightPanelsOffsetForShowIphoneX, 0.5f).SetEase(Ease.OutBack, 2f).SetDelay(1.5f);
		_halloweenTimer.Show();
	}

	public void HideFirstPayOfferButton()
	{
		// When the first-pay button leaves, the plain special-offer timer is shown instead, if
		// that offer is active.
		TryShowSimpleSpecialOffer();
		_birdSpecialOfferButton.interactable = false;
		_birdSpecialOfferButton.DOKill();
		_birdSpecialOfferButton.transform.GetComponent<RectTransform>().DOAnchorPosX(220, 0.5f).OnComplete(()=>_birdSpecialOfferButton.gameObject.SetActive(false));
	}

	public void HideHalloweenButton()
	{
		_halloweenButton.interactable = false;
		_halloweenButton.transform.GetComponent<RectTransform>().DOAnchorPosX(220, 0.5f).SetDelay(0.1f).OnComplete(() => _halloweenButton.gameObject.SetActive(false));
	}

    private void InitUIAnimation()
    {
        // Every element except the message panel starts where HideUI sends it, for example Y 120
        // for the money panels and X -250 for the back button. The message panel starts at X -330,
        // its shown position.
        _hardMoneyPanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-345f, 120f);
        _softMoneyPanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(410f, 120f);
        _settingsButton.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(100f, -75f);
        _livesPanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-130f, -50f);
        _backButton.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-250f, 70f);
        _messagePanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-330f, 90f);
        _birdSpecialOfferButton.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(220f, -310f);
        // The Halloween button goes to Y -550 instead of -310 when the first-pay offer is active,
        // and -310 is the first-pay button's own row.
        _halloweenButton.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(220f, GetYPosForHalloweenButton());
    }

	private void OnBackClick()
	{
		// Later taps do nothing while the location loads.
		_backButton.onClick.RemoveAllListeners();
		SceneLoader.LoadLocation();
	}

	private void OnSettingsClick()
	{
		HideUI();
		WindowsManager.Instance.ShowSettingsWindow(() => { ShowUI(); });
	}

	private void OnAddLivesClick()
	{
		// No window is opened when lives are already full.
		if(UserData.Instance.lives.IsFull())
		{
			return;
		}

		HideUI();
		WindowsManager.Instance.GetLivesWindow(ShowUI);
	}

	private void OnAddMoneyClick()
	{
		// Passing false keeps both money panels on screen while the bank or keys window is open.
		HideUI(false);
		WindowsManager.Instance.ShowBankWindow( () => { ShowUI(); } );
	}

	private void OnAddSoftMoneyClick()
	{
		HideUI(false);
		WindowsManager.Instance.ShowKeysWindow(() => { ShowUI(); });
	}

	private void OnBirdSpecialOfferClick()
	{
		_birdSpecialOfferButton.interactable = false;
		_birdSpecialOfferButton.GetComponent<Animator>().Play("drop");
		// The window opens 0.5 s after the "drop" animation starts, and the button is re-enabled
		// at that point.
		this.Invoke(0.5f, () =>
			{
				WindowsManager.Instance.ShowFirstPaySpecialOfferWindow(null, true, "firstpay");
				_birdSpecialOfferButton.interactable = true;
			});
	}

	private void OnHalloweenButtonClick()
	{
		_halloweenButton.interactable = false;
		WindowsManager.Instance.ShowEventSkinOfferWindowByExtended(() =>
		{
			_halloweenButton.interactable = true;
		}, false, "eventSkin", true);
	}
    private void OnLivesChange()
    {
        _livesCount.text = UserData.Instance.lives.GetCount().ToString();
        // Shown as a plain number until the first tick, one second later, reformats it with
        // SecondsToTime.
        _livesTimer.text = UserData.Instance.lives.GetTimeToNextAutoIncrement().ToString();

        // Each lives change starts another timer chain alongside any that are already running.
        StartCoroutine(UpdateLivesTimer());
    }

    /// <summary>
    /// Ticks every second. While lives aren't full, it shows the timer and add button, picks the
    /// full or empty sprite by count, and restarts itself. Once lives are full, it hides both and
    /// the chain stops.
    /// </summary>
    private IEnumerator UpdateLivesTimer()
    {
        yield return new WaitForSeconds(1f);

        if (!UserData.Instance.lives.IsFull())
        {
            if (!_livesTimer.gameObject.activeSelf)
            {
                _livesTimer.gameObject.SetActive(true);
            }
            int timeToAutoincrement = UserData.Instance.lives.GetTimeToNextAutoIncrement();
            _livesTimer.text = timeToAutoincrement.SecondsToTime();
            StartCoroutine(UpdateLivesTimer());
            _addLivesButton.gameObject.SetActive(true);

            _livesImage.sprite = UserData.Instance.lives.GetCount() > 0 ? _livesFullImage : _livesEmptyImage;
        }
        else
        {
            _livesImage.sprite = _livesFullImage;
            _livesTimer.gameObject.SetActive(false);
            _addLivesButton.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Starts at 1, so the UI counts as hidden until the first ShowUI. Each HideUI adds one, each
	/// ShowUI removes one, and only a count of 0 plays the show animation.
	/// </summary>
	private int _hideCounter = 1;

    public void HideUI(bool hideMoney = true, bool hideSettings = true)
    {
        _hideCounter++;
        Debug.Log("Event HideUI (counter=" + _hideCounter + ")");

        IsUiVisible = false;
        // The money panels rise at 0.1 s, the side panels and back button slide at 0.3 s, and the
        // offer buttons leave from 0.2 s. All of them go to the same offscreen spots as
        // InitUIAnimation.
        Sequence sq = DOTween.Sequence();
        if (hideMoney)
			sq.Insert(0.1f, _hardMoneyPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(120, 0.3f));
        
        if (hideMoney)
			sq.Insert(0.1f, _softMoneyPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(120, 0.3f));
        
        if(hideSettings)
			sq.Insert(0.3f, _settingsButton.transform.GetComponent<RectTransform>().DOAnchorPosX(100, 0.3f));
        sq.Insert(0.3f, _livesPanel.transform.GetComponent<RectTransform>().DOAnchorPosX(-130, 0.3f));
        sq.Insert(0.3f, _backButton.transform.GetComponent<RectTransform>().DOAnchorPosX(-250, 0.3f));
        sq.Insert(0.3f, _messagePanel.transform.GetComponent<RectTransform>().DOAnchorPosX(550, 0.3f));
        sq.Insert(0.2f, _birdSpecialOfferButton.transform.GetComponent<RectTransform>().DOAnchorPosX(220, 0.5f));
        sq.Insert(0.2f, _halloweenButton.transform.GetComponent<RectTransform>().DOAnchorPosX(220, 0.5f));
    }

    public void ShowUI()
    {
        _hideCounter--;
        Debug.Log("Event ShowUI (counter=" + _hideCounter + ")");
        // An unmatched ShowUI clamps the counter at 0. For example, at 0 with the UI visible, the
        // count goes to -1, is reset to 0, and the call returns. If the UI is not visible, it
        // still animates in.
        if (_hideCounter < 0)
        {
            _hideCounter = 0;
            if (IsUiVisible)
                return;
        }
        // The UI is still hidden by another caller. For example, two HideUI calls from 0 give 2,
        // and one ShowUI leaves 1 and returns here.
        if (_hideCounter > 0)
        {
            return;
        }

		_canvas.gameObject.SetActive(true);

        // The offer buttons are not part of this sequence; the completion handler below brings
        // them back.
        Sequence sq = DOTween.Sequence();
		sq.Insert(0.15f, _hardMoneyPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(-73, 0.5f).SetEase(Ease.OutBack, 2f));
		sq.Insert(0.15f, _softMoneyPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(-73, 0.5f).SetEase(Ease.OutBack, 2f));
		sq.Insert(0.4f, _settingsButton.transform.GetComponent<RectTransform>().DOAnchorPosX(-74, 0.5f).SetEase(Ease.OutBack, 2f));
		sq.Insert(0.4f, _livesPanel.transform.GetComponent<RectTransform>().DOAnchorPosX(105, 0.5f).SetEase(Ease.OutBack, 2f));
		sq.Insert(0.4f, _backButton.transform.GetComponent<RectTransform>().DOAnchorPosX(150, 0.5f).SetEase(Ease.OutBack, 2f));
		sq.Insert(0.4f, _messagePanel.transform.GetComponent<RectTransform>().DOAnchorPosX(-330, 0.5f).SetEase(Ease.OutBack, 2f));
        sq.OnComplete(() =>
            {
                IsUiVisible = true;
                InputUtility.UnlockInput(_canvas);
                if (OnShowAnimDone != null)
                    OnShowAnimDone();

                // Only the first completed show activates the iPhone X offsets and raises
                // OnStartAnimDone. Later shows just bring back whichever offer buttons are still
                // active, since HideUI slid them out.
                if(!IsStartAnimDone)
                {
                    IsStartAnimDone = true;
                    ActivateIphoneXReposition();
                    if (OnStartAnimDone != null)
                        OnStartAnimDone();
                    TryShowOffers();
                }
                else
                {
                    TryShowFirstPaySpecialOffer();
                    TryShowHalloweenButton();
                }
            });
    }

    public void TryShowOffers()
    {
        TryShowFirstPaySpecialOffer();
        TryShowSimpleSpecialOffer();
    }

	/// <summary>
	/// While this is set, the end-of-event handling below does nothing.
	/// </summary>
	public bool waitForDrop;
	public void OnEndDrop()
	{
		if(waitForDrop)
			return;

		// With no save, the screen exits at once. A completed save shows the success alert, and an
		// inactive event shows the timeout alert; both alerts then call OnEnd. If neither case
		// applies, nothing happens.
		if(ActiveEventData.Instance.CurrentEvent.CurrentEventSave == null)
		{
			OnEnd();
			return;
		}

		if(ActiveEventData.Instance.CurrentEvent.CurrentEventSave.completed)
		{
			WindowsManager.Instance.ShowAlertWindow(Localization.Instance.locale.alerts.eventEnd.titleSuccess,
				Localization.Instance.locale.alerts.eventEnd.descriptionSuccess, OnEnd);
		}
		else if(!ActiveEventData.Instance.CurrentEvent.IsActive)
		{
			WindowsManager.Instance.ShowAlertWindow(Localization.Instance.locale.alerts.eventEnd.titleTimeOut,
				Localization.Instance.locale.alerts.eventEnd.descriptionTimeOut, OnEnd);
		}
	}

	private void OnDown_BackKey()
	{
		// The back key acts only when no window is open.
		var lastOpenedWindow = WindowsManager.Instance.GetLasOpened();
		if (lastOpenedWindow != null)
			return;

		OnBackClick();
	}

	public void HideChestReminder()
	{
		_eventChestBubble.Hide(true);
	}

	private IphoneXResposition _iphoneXReposition;

	private void OnDestroy()
	{
		Main.OnDown_BackKey -= OnDown_BackKey;
		UserData.Instance.lives.onLivesChange -= OnLivesChange;
		_iphoneXReposition.Clear();
	}

	private float GetYPosForHalloweenButton()
	{
		// The Y position follows whether the first-pay offer is active, the same rule
		// InitUIAnimation relies on.
		if (UserData.Instance.firstPaySpecialOffer.IsActive)
			return -550;

		return -310;
	}
}
