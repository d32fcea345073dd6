/*
 * A window for choosing a style for one decor object, switching between a selection part and a
 * confirmation part. Load reads the decor id, a first-show flag and an optional callback, and
 * hides both parts instantly. PreloadAssets then gathers the decor's preview images before showing
 * the selection part. Picking a style raises OnItemSelected and swaps in the confirmation part;
 * confirming raises OnItemConfirmed, while cancelling restores the current style. Static events
 * let other code follow selection, confirmation, the end of animations and closing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChangeDecorWindow : WindowController
{

    [SerializeField] private Button _backButton;
    [SerializeField] private ChangeDecor.SelectPart _selectPart;
    [SerializeField] private ChangeDecor.ConfirmPart _confirmPart;

    [SerializeField] private Text _backBtnTitle;
    [SerializeField] private Sprite _crystalSprite;
    [SerializeField] private Sprite _keySprite;

    private bool _isFirstShow;
    /// <summary>
    /// Starts true, so any close not marked otherwise counts as backing out and restores the
    /// current style; it is cleared by a confirmation outside first show and by
    /// QuestDecorChoiceComplete.
    /// </summary>
    private bool _isBackBtnClicked = true;
    private Action _callback;
    private int _decorId;
    private ChangeDecor.IChangeDecorPart _currentPart;
    /// <summary>
    /// The style currently in place; it is dispatched again as the selection whenever a choice is
    /// cancelled or abandoned.
    /// </summary>
    private int _currentSubID;

    private Price _price;
    private Sprite _currentSprite;

    public static event Action OnClosed;
    public static event Action OnAnimDone;
    public static event Action<int, int> OnItemSelected;
    public static event Action<int, int> OnItemConfirmed;

    public override void Load(object[] options)
    {
        base.Load(options);
        // options[0] is the decor id and options[1] the first-show flag; options[2], if present,
        // is the callback run when closing finishes.
        _decorId = (int)options[0];
        _isFirstShow = (bool)options[1];
        if (options.Length > 2)
        {
            _callback = (Action)options[2];
        }

        // On first show the back button is hidden, so the player cannot back out.
        _backButton.gameObject.SetActive(!_isFirstShow);
        _backButton.onClick.AddListener(OnBackBtnClick);

        _selectPart.Init(OnItemClick);
        // First show starts from style 1; otherwise the window starts from the decor's saved
        // style.
        _currentSubID = _isFirstShow ? 1 : UserData.Instance.decor.GetStyle(_decorId);
        _selectPart.Hide(true);

        _confirmPart.Init(ConfirmPartActionHandler);
        _confirmPart.Hide(true);
        _currentPart = _selectPart;

        _backBtnTitle.text = Localization.Instance.locale.windows.changeDecor.backBtnText;
        UserData.Instance.decor.CheckDecorValidity(_decorId);
        PreloadAssets();
    }

    private void OnBackBtnClick()
    {
        Close();
    }

    public void OnDecorToChangeSwitched(int decorID)
    {
        Debug.LogWarning("decorID: " + decorID + " _decorID: " + _decorId);
        // Switching to the same decor is ignored.
        if (decorID == _decorId) return;
        // Reverts the old decor's preview to its current style before leaving it.
        DispatchItemSelected(_currentSubID);
        // PreloadAssets runs from the hide callback, so it reads the new _decorId and
        // _currentSubID assigned below as long as the hide is animated, as ConfirmPart's
        // non-forced hide is.
        _currentPart.Hide(false, PreloadAssets);
        _decorId = decorID;
        _currentSubID = UserData.Instance.decor.GetStyle(decorID);
        _currentPart = _selectPart;
    }

    private void PreloadAssets()
    {
        var decor = DecorLibrary.Instance.GetItem(_decorId);
        // Previews fill assets at their examples index, whatever order they arrive in. With zero
        // examples the completion branch never runs and nothing is shown.
        var count = decor.examples.Length;
        var loadCount = 0;
        var assets = new UnityEngine.Object[count];

        Action<int, UnityEngine.Object> onLoadedPreview = (index, o) =>
        {
            assets[index] = o;
            loadCount++;

            if (loadCount == count)
            {
                // Uses the same crystals-first rule as ConfirmPart's price text; _price and
                // _currentSprite are set here and reused by OnItemClick.
                if (decor.Price.GetCrystals() > 0)
                    _currentSprite = _crystalSprite;
                else
                    _currentSprite = _keySprite;

                _price = decor.Price;

                _selectPart.Load(_decorId, _isFirstShow, _currentSubID, assets, _price, _currentSprite);

                _currentPart.Show(false, () =>
                {
                    if (OnAnimDone != null)
                    {
                        OnAnimDone();
                    }
                });
            }
        };

        for (var i = 0; i < count; i++)
        {
            // Copy of i for the download callback, which can run after the loop has moved on.
            var index = i;
            // Previews bundled in Resources are used directly; others are downloaded. For example,
            // decor 7 with example 2 first looks for Decor/7/preview_7_2, and otherwise downloads
            // preview_7_2.png.
            var prev = DLCManager.GetObjectInResouces("Decor/" + _decorId + "/preview_" + _decorId + "_" + decor.examples[i]);
            if (prev != null)
            {
                onLoadedPreview(index, prev);
            }
            else
            {
                DLCManager.DownloadDecorAssetBundle(decor, 0, "preview_" + _decorId + "_" + decor.examples[i] + ".png", o =>
                {
                    onLoadedPreview(index, o);
                });
            }
        }
    }

    public void QuestDecorChoiceComplete()
    {
        _isBackBtnClicked = false;
        Close();
    }

    private void OnItemClick(int subID)
    {
        DispatchItemSelected(subID);

        // Reuses the price and currency sprite that were set when the previews finished loading.
        _confirmPart.Load(_decorId, subID, _isFirstShow, _price, _currentSprite);
        ExchangeParts(_confirmPart);
    }

    private void DispatchItemSelected(int subID)
    {
        if (OnItemSelected != null)
        {
            OnItemSelected(_decorId, subID);
        }
    }

    private void ConfirmPartActionHandler(bool confirmed, int subID)
    {
        if (confirmed)
        {
            // On first show the window stays open after confirming.
            DispatchItemConfirmed(subID);
            if (!_isFirstShow)
            {
                _isBackBtnClicked = false;
                Close();
            }
        }
        else
        {
            // Cancelling reverts the preview to the style in place and returns to the selection
            // part.
            DispatchItemSelected(_currentSubID);
            ExchangeParts(_selectPart);
        }
    }

    private void DispatchItemConfirmed(int subID)
    {
        if (OnItemConfirmed != null)
        {
            OnItemConfirmed(_decorId, subID);
        }
    }

    private void ExchangeParts(ChangeDecor.IChangeDecorPart newCurrentPart)
    {
        // The swap happens inside the hide callback, so the new part appears only after the old
        // one has finished hiding.
        _currentPart.Hide(false, () =>
        {
            _currentPart = newCurrentPart;

            _currentPart.Show(false, () =>
            {
                if (OnAnimDone != null)
                {
                    OnAnimDone();
                }
            });
        });
    }

    protected override void OnClose()
    {
        // When backing out, the current style is re-selected, and closing finishes only when
        // LocationScene reports the decor placed; otherwise closing finishes at once, passing id
        // 0, which OnAllDone does not use.
        if (_isBackBtnClicked)
        {
            LocationScene.OnDecorPlaced += OnAllDone;
            DispatchItemSelected(_currentSubID);
        }
        else
        {
            OnAllDone(0);
        }
    }

    private void OnAllDone(int decorId)
    {
        // Unsubscribes first so that a placement finishes the close only once; removing a handler
        // that was never added has no effect.
        LocationScene.OnDecorPlaced -= OnAllDone;
        base.OnClose();
        _backButton.onClick.RemoveAllListeners();
        if (_callback != null)
        {
            _callback();
        }
        // Clears the change status for the decor shown last, which may differ from the one first
        // loaded.
        UserData.Instance.decor.UpdateDecorChangeStatus(false, _decorId);

        if (OnClosed != null)
        {
            OnClosed();
        }
    }

    /// <summary>
    /// Closing animates by hiding the current part, then asks Unity to unload assets that are no
    /// longer referenced.
    /// </summary>
    protected override void CloseAnimation(Action onAnimateComplete)
    {
        Action callback = () =>
        {
            onAnimateComplete();

            Resources.UnloadUnusedAssets();
        };

        _currentPart.Hide(false, callback);
    }
}
