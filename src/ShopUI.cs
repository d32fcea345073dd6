/*
 * Sets up the shop screen's buttons in Start, with the close button leading back to the location
 * interface.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ShopUI : MonoBehaviour
{
	[SerializeField] private Button _closeBtn;
	[SerializeField] private Button _petsBtn;
	[SerializeField] private Button _decorationBtn;
	[SerializeField] private Button _leftBtn;
	[SerializeField] private Button _rightBtn;

	private void Start()
	{
		// A single-mode load replaces every open scene with LocationUI alone and bypasses
		// SceneLoader, so no loader is shown and isLoadingNow is left untouched.
		_closeBtn.onClick.AddListener(() => { SceneManager.LoadSceneAsync("LocationUI"); });
		
		_petsBtn.onClick.AddListener(() => { });
		_decorationBtn.onClick.AddListener(() => { });

		_leftBtn.onClick.AddListener(() => { });
		_rightBtn.onClick.AddListener(() => { });
	}
}
