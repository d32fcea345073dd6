/*
 * Builds a horizontal strip of style items for one decor and slides it up or down. Init stores the
 * click handler and creates the item list, so it must run before Load, whose CreateItems iterates
 * that list. Each Load destroys the previous items and creates one item per asset. An item's
 * selection reaches the handler through OnSelected as a 1-based style number. Show and Hide move
 * only the strip's Y position.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using TMPro;

namespace ChangeDecor
{
	internal class SelectPart : MonoBehaviour, IChangeDecorPart
	{
		/// <summary>
		/// Horizontal step in pixels between consecutive items; it also drives the side panel
		/// width.
		/// </summary>
		private const int ITEM_WIDTH = 275;

		private const int HIDDEN_Y = -320;
		private const int SHOWN_Y = 0;

		[SerializeField]
		private RectTransform _itemsBG;

		[SerializeField]
		private Transform _itemPrefab;

		[SerializeField]
		private RectTransform _leftBG;

		[SerializeField]
		private RectTransform _rightBG;

		[SerializeField]
		private TextMeshProUGUI _title;

		private UnityEngine.Object[] _assets;
		private Action<int> _onItemClick;
		private int _decorID;
		private List<Transform> _items;
		private int _price;

		public void Init(Action<int> onItemClick)
		{
			_onItemClick = onItemClick;
			_title.text = Localization.Instance.locale.windows.changeDecor.choose;
			_items = new List<Transform>();
		}

		public void Load(int decorID, bool isFirstShow, int currentStyle, UnityEngine.Object[] assets, Price price, Sprite currencySprite)
		{
			_decorID = decorID;
			_assets = assets;
			// The crystal price wins when positive; otherwise the key price is used, even if that
			// is zero too.
			if (price.GetCrystals() > 0)
			{
				_price = price.GetCrystals();
			}
			else
			{
				_price = price.GetKeys();
			}
			CreateItems(isFirstShow, currencySprite);
		}

		private void CreateItems(bool isFirstShow, Sprite currencySprite)
		{
			foreach (Transform i in _items)
			{
				// Detaching first removes the item from the layout at once, since Destroy only
				// takes effect at the end of the frame.
				i.SetParent(null);
				UnityEngine.Object.Destroy(i.gameObject);
			}
			_items.Clear();
			int styleCount = _assets.Length;
			// Each side panel gets half of the amount by which the items' total width exceeds the
			// background width. For example, 4 styles and an 800-wide background give (1100 - 800)
			// / 2 = 150. With fewer items than fit, the width is negative.
			float sidePanelWidth = (ITEM_WIDTH * styleCount - _itemsBG.sizeDelta.x) / 2f;
			_leftBG.sizeDelta = new Vector2(sidePanelWidth, _leftBG.sizeDelta.y);
			_rightBG.sizeDelta = new Vector2(sidePanelWidth, _rightBG.sizeDelta.y);
			int itemX = 0;
			// j is 1-based: it is the style ID passed to the item and to the status lookup, while
			// the texture is read at j - 1.
			for (int j = 1; j <= styleCount; j++)
			{
				Transform transform = UnityEngine.Object.Instantiate(_itemPrefab, _leftBG, false);
				transform.localPosition += new Vector3(itemX, 0f, 0f);
				ChangeDecorWindowItem component = transform.GetComponent<ChangeDecorWindowItem>();
				// On a first show every item is treated as Placed; otherwise the stored status for
				// this decor and style is cast to the enum.
				UserDecorData.StyleStatus status = (isFirstShow ? UserDecorData.StyleStatus.Placed : ((UserDecorData.StyleStatus)UserData.Instance.decor.GetStatus(_decorID, j)));
				component.Load(j, status, OnSelected, (Texture2D)_assets[j - 1], _price, currencySprite);
				itemX += ITEM_WIDTH;
				_items.Add(transform);
			}
		}

		public void OnSelected(int subID)
		{
			if (_onItemClick != null)
			{
				_onItemClick(subID);
			}
		}

		public void Show(bool forced, Action callback = null)
		{
			// A forced move snaps the strip into place and runs the callback synchronously;
			// otherwise it tweens for 0.2 seconds and calls back on completion.
			if (forced)
			{
				_itemsBG.anchoredPosition = new Vector2(_itemsBG.localPosition.x, SHOWN_Y);
				if (callback != null)
				{
					callback();
				}
				return;
			}
			_itemsBG.DOAnchorPosY(SHOWN_Y, 0.2f).OnComplete(delegate
			{
				if (callback != null)
				{
					callback();
				}
			});
		}

		public void Hide(bool forced, Action callback = null)
		{
			if (forced)
			{
				_itemsBG.anchoredPosition = new Vector2(_itemsBG.localPosition.x, HIDDEN_Y);
				if (callback != null)
				{
					callback();
				}
				return;
			}
			_itemsBG.DOAnchorPosY(HIDDEN_Y, 0.2f).OnComplete(delegate
			{
				if (callback != null)
				{
					callback();
				}
			});
		}
	}
}
