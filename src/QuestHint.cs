/*
 * Timed hint bubble for a quest. Load sets the picture, caption and the required label. Show
 * scales the bubble in, locks the door and mutes pets, creates the paw slots 0.05 s later and
 * starts the hide timer. Paw slots are filled from the user's count of currency 1, and Start
 * animates a big paw that flies into the slot for that count. After 4 s the hint selects itself so
 * that losing selection closes it early; otherwise it closes at 10 s. Both closing paths destroy
 * the paws, unlock special UI and open the quests window if the user can pay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuestHint : WindowController, IDeselectHandler
{
    [SerializeField] private Image _questImage;
    [SerializeField] private Text _questDescription;
    [SerializeField] private TMPro.TMP_Text _required;
    [SerializeField] private GameObject _pawPrefab;
    [SerializeField] private RectTransform _mainGroupLayoutRect;
    [SerializeField] private HorizontalLayoutGroup _pawsGroup;
    [SerializeField] private Image _tail;

    private readonly List<GameObject> _paws = new List<GameObject>();
    private QuestLibItem _questLib;
    private Action<Action> _callback;
    /// <summary>
    /// Set by CloseImmediately while ShowingProcess is true; the next Show reads it, clears it and
    /// returns without showing.
    /// </summary>
    private bool _wasHidedImmediately = false;
    private bool _tutorStage;

    public bool ShowingProcess { get; set; }

    private Coroutine _hideCoroutine = null;

    public override void Load(object[] options) {
        _questLib = options[0] as QuestLibItem;
        // options[1] must be a bool. In the tutorial stage, OnDeselect does not close the hint.
        _tutorStage = (bool)options[1];
        LoadQuestImage(_questLib);
        _questDescription.text = Macros.Pet(_questLib.caption);
        _required.text = Localization.Instance.locale.windows.quest.hintRequired;
    }

    public override void Show() {
        _tail.gameObject.SetActive(true);
        LocationScene.Instance.DoorIsLocked = true;
        if (_wasHidedImmediately)
        {
            Debug.Log("was hided by immedi");
            _wasHidedImmediately = false;
            ShowingProcess = false;
            InputUtility.UnlockSpecialUi();
            return;
        }
        gameObject.SetActive(true);
        // LoadPaws is scheduled by name, so renaming the method needs this string changed too.
        this.Invoke(0.05f, "LoadPaws");

        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).OnComplete(()=>{
            ShowingProcess = false;
        });

        PhrasesManager.Instance.MutePets();
        
        // The handle is kept so CloseImmediately can stop the timed hide.
        _hideCoroutine = StartCoroutine(HideIEnumerator());
    }

    private void Start()
    {
        StartCoroutine(AnimBigPaw());
    }

    /// <summary>
    /// The 0.5 s wait lets LoadPaws, scheduled at 0.05 s, fill _paws first. The index is the slot
    /// numbered after the user's count: with 3 paws owned and 5 slots it is 2; a count of 0 or
    /// above the slot count gives 0.
    /// </summary>
    IEnumerator AnimBigPaw()
    {
        // Canvas input is unlocked only when the user cannot pay the price.
        if (!UserData.Instance.money.TestCovers(_questLib.Price))
        {
            WindowsManager.Instance.GetCurrentCanvas().UnlockInput();
        }
        yield return new WaitForSeconds(0.5f);

        if (LocationUI.bigPaw != null)
        {
            int userMoney = UserData.Instance.money.GetCount(1);
            int index = 0;
            for (int i = 0; i < _paws.Count; i++)
                if (userMoney == i + 1)
                    index = i;
            
            // The big paw grows and brightens for 0.4 s, then from 0.5 s it shrinks to 0.8 and
            // fades to 0.4, while it jumps to the slot over 1 s and is destroyed on landing.
            LocationUI.bigPaw.transform.DOScale(1f, 0.4f).SetEase(Ease.Linear);
            LocationUI.bigPaw.transform.DOScale(0.8f, 0.5f).SetEase(Ease.Linear).SetDelay(0.5f);
            LocationUI.bigPaw.GetComponentInChildren<CanvasGroup>().DOFade(1, 0.4f).SetEase(Ease.Linear);
            LocationUI.bigPaw.GetComponentInChildren<CanvasGroup>().DOFade(0.4f, 0.5f).SetEase(Ease.Linear).SetDelay(0.5f);
            LocationUI.bigPaw.transform.DOJump(_paws[index].transform.position, 2.5f, 1, 1).SetEase(Ease.Linear).OnComplete(()=>
            {
                Destroy(LocationUI.bigPaw);
                LocationUI.bigPaw = null;
            });

            yield return new WaitForSeconds(0.9f);
            // Plays at 0.9 s, just before the 1 s jump lands.
            _paws[index].GetComponent<Animator>().Play("play");
        }
    }

    private void LoadQuestImage(QuestLibItem quest)
    {
        _questImage.sprite = Resources.Load<Sprite>("Pictures/Preview/quest/" + _questLib.pictureId);
        _questImage.SetNativeSize();
    }

    private void LoadPaws()
    {
        var userMoney = UserData.Instance.money.GetCount(1);
        
        for (var i = 0; i < _questLib.Price.Count; i++)
        {
            var paw = Instantiate(_pawPrefab, _pawsGroup.transform);
            paw.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);

            // A slot is full when i < userMoney - 1, or when i < userMoney and there is no big
            // paw. With 3 paws owned, 5 slots and a big paw, slots 0 and 1 are full and slot 2 is
            // left for AnimBigPaw's "play".
            if (userMoney >= i + 1)
            {
                if (i < userMoney - 1 || LocationUI.bigPaw == null)
                {
                    paw.GetComponent<Animator>().Play("full");
                }
            }
            
            _paws.Add(paw);
        }

        // Forces the layout to rebuild now so its size reflects the newly created paws.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_mainGroupLayoutRect);
    }

    IEnumerator HideIEnumerator()
    {
        yield return new WaitForSeconds(4);

        // Selecting itself makes the EventSystem call OnDeselect once something else is selected,
        // which closes the hint early.
        EventSystem.current.SetSelectedGameObject(this.gameObject);

        yield return new WaitForSeconds(6);
        transform.DOScale(0, 0.15f).OnComplete(() =>
        {
            Close();
            foreach (var paw in _paws)
                Destroy(paw);
            InputUtility.UnlockSpecialUi();
            if (UserData.Instance.money.TestCovers(_questLib.Price))
            {
                Main.SetCloseOnBackKeyState(true);
                WindowsManager.Instance.ShowQuestsWindow(UserData.Instance.quest.GetCurrentQuest(), true, () =>
                {
                    Main.SetCloseOnBackKeyState(false);
                });
            }
        });
        // Runs right after the scale-out tween starts, not when it ends, and always passes null.
        _callback?.Invoke(null);
    }

    /// <summary>
    /// Does not call base.Close. It unmutes pets, unlocks the door and raises the static
    /// OnDisabled.
    /// </summary>
    public override void Close()
    {
        PhrasesManager.Instance.UnmutePets();
        gameObject.SetActive(false);
        LocationScene.Instance.DoorIsLocked = false;
        OnDisabled?.Invoke();
    }

    public void SetCallback(Action<Action> callback) {
        _callback = callback;
    }

    public void OnDeselect(BaseEventData eventData) {
        if (_tutorStage)
            return;

        transform.DOScale(0, 0.15f).OnComplete(() =>
        {
            Close();
            foreach (var paw in _paws)
                Destroy(paw);
            InputUtility.UnlockSpecialUi();
            if (UserData.Instance.money.TestCovers(_questLib.Price))
            {
                Main.SetCloseOnBackKeyState(true);
                WindowsManager.Instance.ShowQuestsWindow(UserData.Instance.quest.GetCurrentQuest(), true, () =>
                {
                    Main.SetCloseOnBackKeyState(false);
                });
            }
        });
        _callback?.Invoke(null);
    }

    /// <summary>
    /// Stops the timed hide and scales the hint out if it is active. During a show in progress it
    /// flags the next Show to be skipped, and it destroys any flying big paw.
    /// </summary>
    public override void CloseImmediately()
    {
        if (_hideCoroutine != null)
        {
            StopCoroutine(_hideCoroutine);
        }

        if (gameObject.activeSelf)
        {
            transform.DOScale(0, 0.15f).OnComplete(()=> { Close(); });
        }
        if (ShowingProcess)
        {
            _wasHidedImmediately = true;
        }
        if (LocationUI.bigPaw != null)
        {
            Destroy(LocationUI.bigPaw);
        }
    }

    public static event Action OnDisabled;
}
