using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_ADS
using UnityEngine.Advertisements;
#endif
using UnityEngine.SceneManagement;
using static LogTable.ActionLogTable;
using TMPro;

public class MobileGetLivesWindow : WindowController
{
	private static readonly float DOG_SHOW_Y;
	private static readonly float DOG_HIDE_Y = -240f;

	[SerializeField]
	private Button _closeBtn;
	[SerializeField]
	private Button _buyBtn;
	[SerializeField]
	private Button _askButton;
	[SerializeField]
	private Text _askButtonText;
	[SerializeField]
	private TMP_Text _descriptionText;
	[SerializeField]
	private TMP_Text _title;
	[SerializeField]
	private Text _price;
	[SerializeField]
	private TMP_Text _buyCount;
	[SerializeField]
	private Text _additionalText;
	[SerializeField]
	private GameObject _dog;
	[SerializeField]
	private GameObject _plusImage;
	[SerializeField]
	private GameObject _pillowContainer;

	private int _livesToBuy;
	private int _totalPrice;
	private Action _onCloseCallback;
	private bool _canShowLoginRewards;
	private bool _livesTimerRunning;

	public override void Load(object[] options)
	{
		base.Load();

		_onCloseCallback = (Action)options[0];

		_closeBtn.onClick.AddListener(CustomClose);
		_buyBtn.onClick.AddListener(BuyLives);
		_askButtonText.text = Localization.Instance.locale.virality.invite.askButtonText;

		_askButton.onClick.AddListener(OnAskClick);
		_askButton.gameObject.SetActive(ViralityManager.Instance.HasFreeLives);

		_additionalText.text = Localization.Instance.locale.windows.getLives.additional;
		_additionalText.gameObject.SetActive(!ViralityManager.Instance.HasFreeLives);

		UserData.Instance.lives.onLivesChange += OnLivesChange;
		_dog.transform.localPosition = new Vector3(_dog.transform.localPosition.x,
												DOG_HIDE_Y,
												_dog.transform.localPosition.z);
	}

	public override void Show()
	{
		base.Show();

		ShowAnimForElement(_buyBtn.gameObject, 0.3f, setActive: true);
		ShowAnimForElement(_closeBtn.gameObject, 0.4f, setActive: true);

		_dog.transform.DOLocalMoveY(DOG_SHOW_Y,
			0.5f,
			false);

		OnLivesChange();
	}

	private void OnAskClick()
	{
		Garmerel.Native.Crossplatform.DeviceInfo.CheckInternet(ProcessAsk, NoInternet);
	}

	private void NoInternet()
	{
		WindowsManager.Instance.ShowAlertNoInternetWindow();
	}

	private void ProcessAsk()
	{
		ViralityManager.Instance.AskFreeLive(OnFreeLivesSuccessAsked, OnAskFail, OnLoginSuccess);
	}

	private void OnAskFail()
	{
		if (ViralityManager.Instance.HasLoginRewards && _canShowLoginRewards)
		{
			WindowsManager.Instance.ShowFacebookRewardWindow(onClosedCallback: null, showRewardWindow: true);
		}
	}

	private void OnLoginSuccess()
	{
		_canShowLoginRewards = true;
	}

	private void OnFreeLivesSuccessAsked()
	{
		Debug.Log("Take FB additional lives");
		UserData.Instance.lives.ChangeCount(1);
		Close();
	}

	private void BuyLives()
	{
		if (UserData.Instance.money.TestCovers(CreativeMoney.SOFT, _totalPrice))
		{
			int moneyCount = _totalPrice;
			UserData.Instance.lives.RestoreFully();
			UserData.Instance.money.SubtractMoney(CreativeMoney.SOFT, moneyCount, true);
			Debug.Log("Buy lives success");
			Close();
			var currentScene = SceneManager.GetActiveScene();

			BoostBuyPlace buyPlace = currentScene.name == "Level" ?
				BoostBuyPlace.INGAME :
				BoostBuyPlace.EXIT_WINDOW;

			int[] appliedGoalIds = currentScene.name == "Level" ?
				LevelScreen.Instance.Level.conditionManager.GetIds() :
				null;

			int[] appliedGoalPercentages = currentScene.name == "Level" ?
				LevelScreen.Instance.Level.conditionManager.GetPercentages() :
				null;

			LogManager.Instance.Table.AddBoostBuy(UserData.Instance.levelProgress.GetCurrentLevel().id,
				UserData.Instance.levelProgress.GetCurrentLevelOrder(), 999, 0,
				moneyCount, buyPlace, 0,
				appliedGoalIds, appliedGoalPercentages);

			Garmerel.Server.RequestSync.Default();
		}
		else
		{
			WindowsManager.Instance.ShowBankWindow();
		}
	}

	private void OnLivesChange()
	{
		if (_livesTimerRunning)
		{
			return;
		}
		_descriptionText.text = UserData.Instance.lives.GetTimeToNextAutoIncrement().ToString();
		UpdateLivesTimer();
	}

	private void UpdateLivesTimer()
	{
		UserLivesData livesData = UserData.Instance.lives;
		_livesToBuy = livesData.CountToFull();
		if (_livesToBuy > 0)
		{
			_buyCount.text = _livesToBuy.ToString();
			_totalPrice = _livesToBuy * SettingsLibrary.Instance.client.health.pointPrice[0].Count;
			_price.text = _totalPrice.ToString();
			if (livesData.GetCount() == 0)
			{
				_title.text = Localization.Instance.locale.windows.getLives.title;
			}
			else
			{
				_title.text = Localization.Instance.locale.windows.getLives.titleNotFull;
			}

			int time = livesData.GetTimeToNextAutoIncrement();
			_descriptionText.text = time.SecondsToTime(false, false, true);
			_livesTimerRunning = true;
			this.Invoke(1, UpdateLivesTimer);
		}
		else
		{
			_livesTimerRunning = false;
			_descriptionText.gameObject.SetActive(false);
			_buyCount.text = livesData.GetCount().ToString();
			_title.text = Localization.Instance.locale.windows.getLives.titleFull;
			_buyBtn.gameObject.SetActive(false);
			_plusImage.SetActive(false);
			_buyCount.gameObject.transform.localPosition += new Vector3(-15, 0);
			_pillowContainer.gameObject.transform.localPosition += new Vector3(0, -25);
		}
	}

	protected override void OnClose()
	{
		base.OnClose();
		if (ViralityManager.Instance.HasLoginRewards && _canShowLoginRewards)
		{
			WindowsManager.Instance.ShowFacebookRewardWindow(_onCloseCallback, true);
		}
		else if (_onCloseCallback != null)
		{
			_onCloseCallback();
		}
	}

	private void OnDestroy()
	{
		UserData.Instance.lives.onLivesChange -= OnLivesChange;
	}

	protected override void CloseAnimation(Action onAnimateComplete)
	{
		_dog.transform.DOLocalMoveY(DOG_HIDE_Y,
			0.3f,
			false);

		onAnimateComplete();
	}

	private void CustomClose()
	{
		base.Close();
		if (ScenesInfo.CurrentScene.IsLevelScene && UserData.Instance.specialOffer.IsActive)
		{
			WindowsManager.Instance.ShowSpecialOfferWindow(null, false, "simple");
			UserData.Instance.specialOffer.SetWindowOpened();
		}
	}
}
