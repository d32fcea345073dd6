/*
 * Drives one achievement card in a paged book. Load reads the library entry and the saved
 * progress, works out the needed count and draws the static state. ShowAfterOpenPage then plays
 * the one-time reveal when the card's page side is shown: it animates the progress bar and flies
 * in a shaking present. OnButtonClick earns the reward, hands its drop data to the caller's
 * callback and hides the present. The DOTween tweens and the coroutines, some of which run on
 * MainBehavior.Instance, are killed or stopped in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PFAchievementItem : MonoBehaviour
{
	[SerializeField] private Image _image;
	[SerializeField] private Text _fillBarText;
	[SerializeField] private Slider _fillSlider;
	[SerializeField] private Text _name;
	[SerializeField] private Button _gotButton;
	[SerializeField] private UIGrayscaleShader _grayscale;
	[SerializeField] private Transform _present;
	[SerializeField] private Transform _finalEffect;
	[SerializeField] private GameObject _fillImage;
	
	public bool Loaded { get; private set; }
    
	private Coroutine _presentShakeCoroutine;
	private AchievementsSaveData _achieveSavedItem;
	private AchievementsLibItem _achievmentLibItem;
	/// <summary>
	/// Receives the achievement's drop array and this item once the present is opened.
	/// </summary>
	private Action<DropData[], PFAchievementItem> _onPresentOpen;
	private Paper _paper;
	/// <summary>
	/// -1 means the card sits on the paper's front, 1 on its back; ShowAfterOpenPage compares
	/// against this.
	/// </summary>
	private int _paperSide;
	private bool _effectAfterOpenPageShowed;
	/// <summary>
	/// Coroutines started on MainBehavior.Instance are tracked here so OnDestroy can stop them,
	/// since they outlive this object otherwise.
	/// </summary>
	private List<Coroutine> _allCoroutines = new List<Coroutine>();
	private int _currentCol;
	private int _needCol;
	private bool _canShowFinalEffect = true;
	
	/// <summary>
	/// Adds a click listener on every call, so calling it twice would make one click run
	/// OnButtonClick twice. CalculateCols must run before SetInstantGraphics, which reads both
	/// counts.
	/// </summary>
	public void Load(AchievementsLibItem achievmentLibItem, Paper paper, int paperSide, Action<DropData[], PFAchievementItem> onPresentOpen)
	{
		_achievmentLibItem = achievmentLibItem;
		_achieveSavedItem = UserData.Instance.achievements.GetById(achievmentLibItem.id);
		_onPresentOpen = onPresentOpen;
		_paper = paper;
		_paperSide = paperSide;
		_gotButton.onClick.AddListener(OnButtonClick);
		
		CalculateCols();
		SetInstantGraphics();
		
		gameObject.SetActive(true);
		Loaded = true;
	}

	private void SetInstantGraphics()
	{
		_image.sprite = Resources.Load<Sprite>("Pictures/Achievements/" + _achievmentLibItem.value.previewId);
		_name.text = Macros.Pet(_achievmentLibItem.noComplete);
		_fillBarText.text = _currentCol + "/" + _needCol;
		// The bar starts at the value before any pending gain, so the reveal can animate it up;
		// for example counter 5, pending 2 and need 10 gives 0.3.
		_fillSlider.value = (_currentCol - _achieveSavedItem.needEffectAfterChange) / (float)_needCol;
		
		// Stays grey until earned and no gain is still waiting to be shown; SetColorToAchieve
		// later fades the grey out.
		if (!_achieveSavedItem.earned || _achieveSavedItem.needEffectAfterChange > 0)
		{
			_grayscale.Amount = 1f;
		}

		if (_achieveSavedItem.earned)
		{
			DeactivatePresent();
			// With the bar and present hidden, the title drops to the picture's height.
			_name.rectTransform.localPosition = new Vector2(_name.rectTransform.localPosition.x, _image.rectTransform.localPosition.y);
		}
		
		if (_currentCol == 0 && _achieveSavedItem.needEffectAfterChange == 0)
		{
			_fillImage.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Needed count is the sum of every decor entry's count, for example 3 and 2 give 5; without
	/// decor data it stays 1.
	/// </summary>
	private void CalculateCols()
	{
		_currentCol = 0;
		_needCol = 1;
		
		if (_achieveSavedItem != null)
		{
			_currentCol = _achieveSavedItem.counter;
		}
		
		if (_achievmentLibItem.value != null && _achievmentLibItem.value.decor != null)
		{
			_needCol = 0;
			foreach (AchieveDecorData item in _achievmentLibItem.value.decor)
			{
				_needCol += item.count;
			}
		}
	}
	
	/// <summary>
	/// Acts only once, and only for the paper and side this card was loaded on; &amp;&amp; binds
	/// before ||, so each side is checked against its own face.
	/// </summary>
	public void ShowAfterOpenPage(Paper paper)
	{
		if (!_effectAfterOpenPageShowed)
		{
			if (_paper.Front == paper.Front && _paperSide == -1 || 
			    _paper.Back == paper.Back && _paperSide == 1)
			{
				_effectAfterOpenPageShowed = true;

				// No pending gain: the present is shown only if the goal is complete but the
				// reward is not yet claimed.
				if (_achieveSavedItem.needEffectAfterChange == 0)
				{
					if (!_achieveSavedItem.earned && _achieveSavedItem.completed)
					{
						_allCoroutines.Add(MainBehavior.Instance.StartCoroutine(ShowPresent()));
					}
				}
				else
				{
					// For example current 10, old value 3, need 10: the bar is set to 0.7, tweens
					// to 1.0 after a 0.2 s delay, and then shows the present because 10 reaches
					// 10.
					int oldValue = UserData.Instance.achievements.StartEffectAfterChange(_achieveSavedItem);

					if (oldValue > 0)
					{
						_fillSlider.value = (_currentCol - oldValue) / (float)_needCol;
						_fillSlider.DOValue(_currentCol / (float)_needCol, 1.25f).SetDelay(0.2f).OnComplete(() =>
						{
							if (_currentCol >= _needCol)
							{
								_allCoroutines.Add(StartCoroutine(ShowPresent()));
							}
						});
					}
				}
			}
		}
	}

	/// <summary>
	/// Final state after the reward is claimed; clearing _canShowFinalEffect stops a ShowPresent
	/// that is still running from turning the effect back on.
	/// </summary>
	private void DeactivatePresent()
	{
		_fillSlider.gameObject.SetActive(false);
		_fillBarText.gameObject.SetActive(false);
		_present.gameObject.SetActive(false);
		_canShowFinalEffect = false;
		_finalEffect.gameObject.SetActive(false);
		_name.text = Macros.Pet(_achievmentLibItem.complete);
	}

	private void OnButtonClick()
	{
		// Only a completed and unclaimed achievement reacts; removing the listeners keeps a second
		// click from earning it again.
		if (!_achieveSavedItem.earned && _achieveSavedItem.completed)
		{
			if (_presentShakeCoroutine != null)
			{
				StopCoroutine(_presentShakeCoroutine);
			}
			
			_gotButton.onClick.RemoveAllListeners();
			UserData.Instance.achievements.Earn(_achieveSavedItem);
			
			if (_onPresentOpen != null)
			{
				_onPresentOpen(_achievmentLibItem.value.drop, this);
			}
			
			// Ease.InBack with overshoot 3.5 makes the present swell before it shrinks to zero.
			_present.DOScale(0f, 0.6f).SetEase(Ease.InBack, 3.5f).OnComplete(() =>
			{
				DeactivatePresent();
			});
			
			// Logs the unlock by title to two analytics helpers.
			FacebookEventManager.LogUnlockedAchievementEvent(_achievmentLibItem.title);
			AppsFlyerHelper.LogUnlockedAchievementEvent(_achievmentLibItem.title);
		}
	}
	
	/// <summary>
	/// May run on MainBehavior.Instance, so it checks isActiveAndEnabled before moving the present
	/// and again before starting the shake; the final effect still follows 0.4 s later.
	/// </summary>
	private IEnumerator ShowPresent()
	{
		_name.rectTransform.DOLocalMoveY(_image.rectTransform.localPosition.y, 1f).SetDelay(0.5f);
		_fillSlider.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
		_fillBarText.DOFade(0, 0.5f);
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.3f, 0.5f));
		
		if (isActiveAndEnabled)
		{
			_present.DOLocalMove(Vector3.zero, 0.8f).OnComplete(() =>
			{
				if (isActiveAndEnabled)
				{
					_presentShakeCoroutine = StartCoroutine(PresentShake());
				}
			});
			
			_present.DOScale(1.9f, 0.8f);
		}
		
		yield return new WaitForSeconds(0.4f);
		ShowFinalEffects();
	}
	
	/// <summary>
	/// The random first wait staggers start times when several presents shake; the loop then runs
	/// until OnButtonClick stops it or the object is disabled or destroyed.
	/// </summary>
	private IEnumerator PresentShake()
	{
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1f));
		
		while (true)
		{
			_present.DOShakeRotation(0.8f, 20f, 3, 90f);
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 3f));
		}
	}
	
	private void ShowFinalEffects()
	{
		if (!_canShowFinalEffect)
		{
			return;
		}
		_finalEffect.localScale = Vector3.zero;
		_finalEffect.gameObject.SetActive(true);
		_finalEffect.DOScale(1f, 0.5f);
	}
	
	/// <summary>
	/// Lowers grey by 0.04 every 0.02 s, about 25 steps from 1 to 0, and clamps at zero.
	/// </summary>
	private IEnumerator CompleteAchieve()
	{
		yield return new WaitForSeconds(0.2f);
		
		while (_grayscale.Amount > 0f)
		{
			_grayscale.Amount -= 0.04f;
			
			if (_grayscale.Amount < 0f)
			{
				_grayscale.Amount = 0f;
			}
			
			yield return new WaitForSeconds(0.02f);
		}
	}

	public void SetColorToAchieve()
	{
		_allCoroutines.Add(MainBehavior.Instance.StartCoroutine(CompleteAchieve()));
	}
	
	private void OnDestroy()
	{
		_fillSlider.DOKill();
		
		foreach (Coroutine coroutine in _allCoroutines)
		{
			if (coroutine != null)
			{
				MainBehavior.Instance.StopCoroutine(coroutine);
			}
		}
	}
}
