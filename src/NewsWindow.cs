/*
 * Window whose Load does nothing beyond the base WindowController load and ignores its options.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NewsWindow : WindowController
{
	[SerializeField] private Text _title;
	[SerializeField] private Text _text;
	[SerializeField] private Button _closeBtn;
	[SerializeField] private Text _buttonTitle;
	[SerializeField] private Button _gotoBtn;
	[SerializeField] private Image _picture;

	private Action _callback;

	public override void Load(params object[] options)
	{
		base.Load();
	}
}
