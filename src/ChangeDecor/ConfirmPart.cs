/*
 * A bottom panel that asks the player to confirm or cancel choosing one decor style, and charges
 * for the style when it still has to be bought. Init stores the handler that receives (confirmed,
 * subID). Load sets the panel's mode from the first-show flag and the style's status, and Show and
 * Hide slide the panel between two Y positions. A confirm either reports success at once, deducts
 * crystals or keys and then reports success, or opens the bank or keys window when the player
 * cannot pay; a cancel reports false.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ChangeDecor
{
    internal class ConfirmPart : MonoBehaviour, IChangeDecorPart
    {

        [SerializeField] private Button _confirmBtn;
        [SerializeField] private Button _cancelBtn;
        [SerializeField] private RectTransform _bg;
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private GameObject _price;
        [SerializeField] private TextMeshProUGUI _priceTF;
        [SerializeField] private Image _currencyImage;

        /// <summary>
        /// Panel heights: the shorter one hides the price row, and the taller one leaves room for
        /// it.
        /// </summary>
        private const int MIN_BG_HEIGHT = 310;
        private const int MAX_BG_HEIGHT = 360;
        private Action<bool, int> _onBtnTap;
        private int _subID;
        /// <summary>
        /// Anchored Y positions of the panel when it is slid off screen and when it is visible.
        /// </summary>
        private const int HIDDEN_Y = -380;
        private const int SHOWN_Y = -209;
        private bool _isFirstShow;
        private Price _crystalCount;
        private UserDecorData.StyleStatus _decorStatus;

        /// <summary>
        /// Call once before Load; each call adds another listener to both buttons.
        /// </summary>
        public void Init(Action<bool, int> onBtnTap)
        {
            _confirmBtn.onClick.AddListener(OnConfirmClick);
            _cancelBtn.onClick.AddListener(OnCancelClick);

            _onBtnTap = onBtnTap;
        }

        /// <summary>
        /// The price row appears only when the style must be paid for; on first show, or when the
        /// style is already purchased, the panel reads as setup instead.
        /// </summary>
        public void Load(int decorID, int subID, bool isFirstShow, Price crystalCount, Sprite _currencySprite)
        {
            _subID = subID;
            _isFirstShow = isFirstShow;
            _crystalCount = crystalCount;
            _decorStatus = UserData.Instance.decor.GetStatus(decorID, subID);
            
            _currencyImage.sprite = _currencySprite;

            if (isFirstShow || _decorStatus == UserDecorData.StyleStatus.Purchased)
            {
                _bg.sizeDelta = new Vector2(_bg.sizeDelta.x, MIN_BG_HEIGHT);
                _price.SetActive(false);
                _title.text = Localization.Instance.locale.windows.changeDecor.setup;
            }
            else
            {
                _bg.sizeDelta = new Vector2(_bg.sizeDelta.x, MAX_BG_HEIGHT);
                _price.SetActive(true);
                _title.text = Localization.Instance.locale.windows.changeDecor.purchase;
                // Crystals take precedence: a price of 0 crystals and 5 keys shows 5, while any
                // nonzero crystal amount shows only that amount.
                _priceTF.text = crystalCount.GetCrystals() > 0 ? crystalCount.GetCrystals().ToString() : crystalCount.GetKeys().ToString();
            }
        }

        private void OnConfirmClick()
        {
            // First show confirms without checking the style's status or charging anything.
            if (_isFirstShow)
            {
                _onBtnTap(true, _subID);
                return;
            }
            var crystalCount = _crystalCount;
            // Statuses other than Purchased and AvailableForPurchase, such as Placed, make confirm
            // do nothing.
            if (_decorStatus == UserDecorData.StyleStatus.Purchased)
            {
                _onBtnTap(true, _subID);
            }
            else if (_decorStatus == UserDecorData.StyleStatus.AvailableForPurchase)
            {
                if (UserData.Instance.money.TestCovers(crystalCount))
                {
                    // The charge happens before the handler is called, so the handler sees the
                    // updated balance.
                    UserData.Instance.money.SubtractMoney(crystalCount);
                    _onBtnTap(true, _subID);
                }
                else
                {
                    // Touch input stays locked while the store window is open; on the crystal
                    // path, OnBankClosed unlocks it.
                    InputUtility.LockLeanTouch();

                    // Crystals are checked first, matching the price shown in Load.
                    if (_crystalCount.GetCrystals() > 0)
                    {
                        ChangeDecorModeController.Instance.UI.ShowHardMoneyPanel();
                        WindowsManager.Instance.ShowBankWindow(OnBankClosed, "changeDecor");
                    }
                    else if (_crystalCount.GetKeys() > 0)
                    {
                        ChangeDecorModeController.Instance.UI.ShowSoftMoneyPanel();
                        WindowsManager.Instance.ShowKeysWindow();
                    }
                }
            }
        }

        void OnBankClosed()
        {
            ChangeDecorModeController.Instance.UI.HideHardMoneyPanel();
            InputUtility.UnlockLeanTouch();
        }

        private void OnCancelClick()
        {
            _onBtnTap(false, _subID);
        }

        public void Hide(bool forced, Action callback = null)
        {
            // The buttons are disabled at once, before the panel moves, so no tap is handled
            // during the slide.
            UpdateBtns(false);
            if (forced)
            {
                // A forced move skips the tween and invokes the callback synchronously.
                _bg.anchoredPosition = new Vector3(_bg.localPosition.x, HIDDEN_Y);
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                _bg.DOAnchorPosY(HIDDEN_Y, .2f).OnComplete(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
        }

        public void Show(bool forced, Action callback = null)
        {
            if (forced)
            {
                _bg.anchoredPosition = new Vector3(_bg.localPosition.x, SHOWN_Y);
                UpdateBtns(true);
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                // The buttons become interactive only after the 0.2 s slide ends.
                _bg.DOAnchorPosY(SHOWN_Y, .2f).OnComplete(() =>
                {
                    UpdateBtns(true);
                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
        }

        private void UpdateBtns(bool enabled)
        {
            _confirmBtn.interactable = enabled;
            _cancelBtn.interactable = enabled;
        }
    }
}
