/*
 * Shows an event announcement window whose pictures, texts and buttons are set up in Load from
 * three positional options: a rarity, a preview flag and a close callback. Pressing play either
 * opens the event scene or, if the event is missing or inactive, shows an alert instead. Close
 * runs the callback only when the alert has not taken it over.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventSkinWindow : WindowController
{
	[SerializeField] private Button _closeBtn;
	[SerializeField] private Button _playBtn;
	[SerializeField] private Image _eventImage;
	[SerializeField] private Image _eventTopImage;
	[SerializeField] private TMP_Text _title;
	[SerializeField] private TMP_Text _description;
	[SerializeField] private TMP_Text _btnLabel;
	private PetSkinLibrary.Rarity _eventRarity;
	private System.Action _onClose;
	private bool _sendCallback = false;
	private bool _needShowSkinPreview;

	public EventSkinWindow() { }

	public override void Load(params object[] options)
	{
		base.Load();
		
		// Options must hold at least three items of these types in this order, or the casts fail.
		_eventRarity = (PetSkinLibrary.Rarity)options[0];
		_needShowSkinPreview = (bool)options[1];
		_onClose = (System.Action)options[2];
		_sendCallback = true;
		
		SetImages();
		
		_title.text = Localization.Instance.locale.windows.skinEvent.title;
		_btnLabel.text = Localization.Instance.locale.windows.skinEvent.btnLable;
		_description.text = Localization.Instance.locale.windows.skinEvent.description;

		_closeBtn.onClick.AddListener(Close);
		_playBtn.onClick.AddListener(OnPlayClick);
	}

	private void OnPlayClick()
	{
		if (UserData.Instance.events.UsualEvent == null || !UserData.Instance.events.UsualEvent.IsActive)
		{
			// The alert receives _onClose as its callback, so clearing this flag stops Close from
			// invoking it a second time.
			_sendCallback = false;
			WindowsManager.Instance.ShowAlertWindow(Localization.Instance.locale.alerts.eventEnd
			.titleTimeOut, Localization.Instance.locale.alerts.eventEnd.descriptionTimeOut,
				callback: _onClose);
		}
		else
		{
			SceneLoader.LoadEvent(UserData.Instance.events.UsualEvent);
		}
		Close();
	}

	private void SetImages()
	{
		string postfix = "Halloween";
		string bgPostfix = "Halloween";
		string previewPostfix = string.Empty;

		if (_needShowSkinPreview)
		{
			previewPostfix = "_skin";
		}

		// Only the HalloweenEvent rarity uses the preview suffix. With preview on it loads
		// "Halloween_skin_pic_02", while any other rarity loads "Halloween_pic_02" whatever the
		// flag. The top image is always "Halloween_pic_01".
		if(_eventRarity == PetSkinLibrary.Rarity.HalloweenEvent)
		{
			postfix = "Halloween" + previewPostfix;
			bgPostfix = "Halloween";
		}

		_eventImage.sprite = Resources.Load<Sprite>("Pictures/EventSkins/" + postfix + "_pic_02");
		_eventTopImage.sprite = Resources.Load<Sprite>("Pictures/EventSkins/" + bgPostfix + "_pic_01");
	}
	public override void Close()
	{
		base.Close();
		if (_onClose != null && _sendCallback)
		{
			_onClose.Invoke();
		}
	}
}
