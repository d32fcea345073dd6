/*
 * Floating panel that pins an icon and an HH:MM:SS countdown to a world transform. Load supplies
 * the data and must happen before the timer ends, because Hide reads its OnHide. Start plays a
 * falling appearance and then starts TimerLoop, and Update re-places the panel every frame. The
 * loop refreshes the text until it destroys the panel and runs OnHide.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using ZalmeNex;

public class CountdownPanelController : MonoBehaviour
{
	private const float DURATION = 3f;

	public Color mainTextColor;
	public Color fadedTextColor;

	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Text _timerText;

	private PlaceUIElementAtWorldPosition _placer;
	private CountdownPanelData _data;

	private int SecondsLeft
	{
		get
		{
			// Before Load there is no target, so the timer reads zero.
			if (_data == null)
			{
				return 0;
			}
			return _data.targetTimestamp - DorbeVan.GetTimestamp();
		}
	}

	public void Load(CountdownPanelData data)
	{
		_data = data;
		SetIcon(data.iconSpritePath);
		SetTimer();

		_placer = GetComponent<PlaceUIElementAtWorldPosition>();
		_placer.targetTransform = data.targetTransform;
	}

	private void Start()
	{
		CanvasGroup canvasGroup = transform.GetChild(0).GetComponent<CanvasGroup>();
		FallingAppearing falling = new FallingAppearing(canvasGroup, -90f);

		falling.ShowAppearanceAnim(() =>
		{
			StartCoroutine(TimerLoop());
		});
	}

	private void Update()
	{
		if (_placer != null)
		{
			_placer.SetPosition();
		}
	}

	private IEnumerator TimerLoop()
	{
		float timeStep = 0.5f;
		// The panel lasts at most 3 seconds after appearing: six ticks of 0.5 s (t = 0 to 2.5). It
		// stops early once one second or less remains.
		for (float t = 0f; t < DURATION; t += timeStep)
		{
			SetTimer();
			yield return new WaitForSeconds(timeStep);
			if (SecondsLeft <= 1)
			{
				break;
			}
		}
		Hide();
	}

	private void SetIcon(string path)
	{
		Sprite sprite = Resources.Load<Sprite>(path);
		_icon.sprite = sprite;
	}

	private void SetTimer()
	{
		_timerText.text = CreateStringFromSeconds(SecondsLeft);
	}

	private string CreateStringFromSeconds(int seconds)
	{
		TimeSpan ts = TimeSpan.FromSeconds(seconds);
		// Each field is drawn in the main color when nonzero and faded otherwise. For example, 125
		// seconds gives a faded 00, then 02 and 05 in the main color. Hours ignores whole days, so
		// 90000 seconds shows 01:00:00.
		string hex_h = HexRGB.ColorToHex(ts.Hours > 0 ? mainTextColor : fadedTextColor);
		string hex_m = HexRGB.ColorToHex(ts.Minutes > 0 ? mainTextColor : fadedTextColor);
		string hex_s = HexRGB.ColorToHex(ts.Seconds > 0 ? mainTextColor : fadedTextColor);

		string result = string.Format("<color={3}>{0:D2}:</color><color={4}>{1:D2}:</color><color={5}>{2:D2}</color>",
			ts.Hours, ts.Minutes, ts.Seconds,
			hex_h, hex_m, hex_s);
		return result;
	}

	private void Hide()
	{
		if (this != null && gameObject != null)
		{
			Destroy(gameObject);
			// Destroy takes effect at the end of the frame, so OnHide still runs here.
			if (_data.OnHide != null)
			{
				_data.OnHide();
			}
		}
	}
}
