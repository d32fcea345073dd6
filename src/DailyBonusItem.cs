/*
 * One daily-bonus slot with three looks: a stand, a white waiting bubble and a green claimable
 * bubble, set by SetStand, SetBubble and SetActive. The first click on an active slot fills a
 * spinner with sample items and the real drop, prepares a VisualizeDrop, and spins. After the
 * spin, a second click within 5 seconds skips ahead. Either way, the end-animation callback
 * receives the drop's icon, its count and this item; ShowDrop and EndDrop then drive the prepared
 * drop.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusItem : MonoBehaviour
{
	private System.Action _clickCallback;
	private System.Action<Sprite, int, DailyBonusItem> _endAnimCallback;
	private Sprite _dropSprite;
	private int _dropCount;

	private bool _canSkip;
	private bool _isSkip;

	[SerializeField]
	private Animator _animator;

	[SerializeField]
	private Image _gift;

	[SerializeField]
	private Image _prize;

	[SerializeField]
	private Image _whiteBubble;

	[SerializeField]
	private Image _greenBubble;

	[SerializeField]
	private GameObject _stand;

	[SerializeField]
	private Button _button;

	[SerializeField]
	private DailySpinnerController _spinner;

	[SerializeField]
	private Text _timer;

	[SerializeField]
	private HorizontalLayoutGroup _layoutGroup;

	private VisualizeDrop _vDrop;
	private DailyItemLibItem _dropItem;
	private System.Action _onDropEnded;

	private void Awake()
	{
		_vDrop = new VisualizeDrop();
		_button.onClick.AddListener(OnClick);
		_button.interactable = false;
	}

	private System.Collections.IEnumerator Start()
	{
		// A random delay of 0 to 1.5 s staggers the idle animations across slots, and a slot
		// already playing its spin is left alone.
		yield return new WaitForSeconds(Random.Range(0f, 1.5f));
		if (_animator.isActiveAndEnabled)
		{
			if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("play"))
			{
				_animator.Play("idle");
			}
		}
	}

	public void SetStand()
	{
		_stand.SetActive(true);
		_timer.gameObject.SetActive(false);
		_animator.gameObject.SetActive(false);
	}

	public void SetBubble()
	{
		_stand.SetActive(false);
		_animator.gameObject.SetActive(true);
		if (_animator.isActiveAndEnabled)
		{
			_animator.Play("idle");
		}
		_whiteBubble.gameObject.SetActive(true);
		_greenBubble.gameObject.SetActive(false);
		_timer.gameObject.SetActive(false);
		_button.interactable = false;
	}

	public void SetActive(System.Action clickCallback, System.Action<Sprite, int, DailyBonusItem> endAnimCallback, System.Action onDropEnd)
	{
		_clickCallback = clickCallback;
		_endAnimCallback = endAnimCallback;
		_onDropEnded = onDropEnd;

		_whiteBubble.gameObject.SetActive(false);
		_greenBubble.gameObject.SetActive(true);
		_timer.gameObject.SetActive(false);
		_button.interactable = true;
	}

	public void SetTimer()
	{
		_timer.text = DailyBonusManager.Instance.GetTimeForNextDrop();
		_timer.gameObject.SetActive(true);
	}

	private void OnClick()
	{
		// The skip path opens only after the spin. _isSkip keeps the 5 s timer below from firing
		// the end callback a second time.
		if (_canSkip)
		{
			_isSkip = true;
			_button.interactable = false;
			_animator.Play("tap");
			this.Invoke(1.5f, () =>
			{
				_endAnimCallback(_dropSprite, _dropCount, this);
			});
			return;
		}

		_button.interactable = false;
		_clickCallback();

		DailyBonusLibItem bonus = DailyBonusLibrary.Instance.GetItemByDay(UserData.Instance.dailyBonus.GetLastDay() + 1);
		// Only indices divisible by 15 (0, 15, 30, …) among the next day's bonus items become
		// spinner filler.
		for (int i = 0; i < bonus.items.Length; i++)
		{
			if (i % 15 != 0)
				continue;
			DailyItemLibItem item = DailyItemLibrary.Instance.GetItem(bonus.items[i].itemId);

			AddSpinnerItem(item);
		}

		_dropItem = DailyBonusManager.Instance.GetDrop();
		// With no drop, the drop-ended callback runs directly and the spinner never starts.
		if (_dropItem == null)
		{
			if (_onDropEnded != null)
			{
				_onDropEnded();
			}
			return;
		}
		_vDrop.Load(_layoutGroup, _dropItem.drop.ToList(), _onDropEnded, null);
		_vDrop.SaveDrop(true);

		// The real drop is added last, so _dropSprite and _dropCount now describe it, and the
		// prize image shows it.
		AddSpinnerItem(_dropItem);

		_prize.sprite = _dropSprite;
		_prize.GetComponentInChildren<TMPro.TMP_Text>().text = "x" + _dropCount;

		_spinner.Run(() =>
		{
			_canSkip = true;
			_button.interactable = true;
			_animator.Play("drop");
			this.Invoke(5f, () =>
			{
				if (!_isSkip)
				{
					_canSkip = false;
					_button.interactable = false;
					_endAnimCallback(_dropSprite, _dropCount, this);
				}
			});
		});
		_animator.Play("play");
	}

	public void ShowDrop(float idle = 0.3f)
	{
		_vDrop.StartDrop(idle, true, false, null);
	}

	public void EndDrop()
	{
		_vDrop.DropEnd(true);
	}

	private void AddSpinnerItem(DailyItemLibItem dropItem)
	{
		Sprite icon = null;
		int count = 0;

		// Icon priority is first boost, then currency, then feed. A boost whose sprite fails to
		// load falls through to currency. If both crystals and paws are positive, paws win because
		// they are checked later. With nothing matched, a null icon and a zero count are added.
		if (dropItem.Drop.GetFirstBoostId() > 0)
		{
			icon = Resources.Load<Sprite>("Pictures/Boosts/boost_" + dropItem.Drop.GetFirstBoostId());
			count = dropItem.Drop.boosts[dropItem.Drop.GetFirstBoostId()];
		}

		if (icon == null)
		{
			if (dropItem.Drop.currency.crystal > 0)
			{
				icon = Resources.Load<Sprite>("Pictures/Currency/ico_currency_02_01");
				count = dropItem.Drop.currency.crystal;
			}
			if (dropItem.Drop.currency.paw > 0)
			{
				icon = Resources.Load<Sprite>("Pictures/Currency/ico_currency_01_01");
				count = dropItem.Drop.currency.paw;
			}
		}

		if (icon == null && dropItem.Drop.GetFirstFeedId() > 0)
		{
			icon = Resources.Load<Sprite>("Pictures/Feeding/feed_ico_" + dropItem.Drop.GetFirstFeedId());
			count = dropItem.Drop.feed[dropItem.Drop.GetFirstFeedId()];
		}

		// Every call overwrites these fields, so they hold the last item added.
		_dropSprite = icon;
		_dropCount = count;
		_spinner.AddItem(icon, count);
	}
}
