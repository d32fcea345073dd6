/*
 * Shows a text message with one button; clicking it destroys the alert and then runs the callback
 * passed to Load, if any.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;


public class Alert : MonoBehaviour
{
	[SerializeField]
	private Text _text;

	[SerializeField]
	private Button _button;

	private Action _callback;

	private void Start()
	{
		_button.onClick.AddListener(() =>
			{
				Close();
			});
	}

	public void Load(string text, Action callback)
	{
		_callback = callback;
		_text.text = text;
	}

	public void Close()
	{
		Destroy(gameObject);

		if (_callback != null) {
			_callback();
		}

	}

}
