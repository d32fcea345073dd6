/*
 * Runs the daily bonus window for a run of ten days. Load fills in localized texts, hides the
 * location UI and marks claimed days as stands and later days as bubbles. It places the pet on the
 * last claimed day and sets everything hidden so that Show can fade and scale it in. When the
 * manager allows a claim, the next day's item gets three callbacks: HideCloseBtn,
 * ShowCompleteGroup (which swaps to the complete group) and ShowItemGroup (which rebuilds the days
 * and restores the close button). Close runs base.Close, then the callback from options[0], then
 * restores the location UI.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusWindow : WindowController
{
    [SerializeField]
    private Button _closeBtn;

    [SerializeField]
    private Text _description;

    [SerializeField]
    private TMPro.TMP_Text _completeTitle;

    [SerializeField]
    private CanvasGroup _completeGroup;

    [SerializeField]
    private Button _okButton;

    [SerializeField]
    private CanvasGroup _itemsGroup;

    [SerializeField]
    private GameObject _mainPet;

    [SerializeField]
    private Vector3 _mainPetStartPosition;

    [SerializeField]
    private List<DailyBonusItem> _items;

    private DailyBonusItem _curOpenedItem;

    private Action _callback;

    public override void Load(object[] options)
    {
        base.Load();
        // options[0] must be an Action or null, because the cast throws on any other type; Close
        // invokes it after base.Close.
        _callback = (Action)options[0];

        _description.text = Localization.Instance.locale.windows.daily.description;
        _completeTitle.text = Localization.Instance.locale.windows.daily.completeTitle;
        _closeBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.daily.backBtn;

        // The location UI stays hidden while the window is open, and Close calls ShowUI to bring
        // it back.
        FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);

        _okButton.onClick.AddListener(OnOkClick);
        // HideCloseBtn removes this listener and ShowItemGroup adds it again, so the close button
        // does nothing while a claim is in progress.
        _closeBtn.onClick.AddListener(Close);

        UpdateItems();
        UpdatePets();

        // Everything starts invisible so that Show can fade it in over one second; the Text alpha
        // is changed through a copy of its color.
        _itemsGroup.alpha = 0f;
        Color descriptionColor = _description.color;
        descriptionColor.a = 0f;
        _description.color = descriptionColor;

        // This sets the world position (not the anchored one) to y 120, so the button starts away
        // from its resting spot, and Show slides its anchored Y to -65.
        var backBtnPos = _closeBtn.transform.GetComponent<RectTransform>().position;
        backBtnPos.y = 120;
        _closeBtn.transform.GetComponent<RectTransform>().position = backBtnPos;

        // The pet starts at zero scale, and Show and ShowItemGroup grow it back to one.
        _mainPet.transform.localScale = Vector3.zero;
    }

    public override void Show()
    {
        base.Show();
        _itemsGroup.DOFade(1f, 1f);
        _description.DOFade(1f, 1f);
        _mainPet.transform.DOScale(Vector3.one, 1f);
        _closeBtn.transform.GetComponent<RectTransform>().DOAnchorPosY(-65f, 0.3f);
    }

    private void UpdatePets()
    {
        var petId = DailyBonusManager.Instance.GetFinalDropPetId();

        // Exactly one of three children is made active: 5, 6 and any unlisted id show "cat", 7 and
        // 8 show "dog", 9 and 10 show "rabbit". For example, id 8 activates "dog" and deactivates
        // the other two. A missing child makes Find return null and the call throws.
        switch (petId)
        {
            case 5:
                _mainPet.transform.Find("cat").gameObject.SetActive(true);
                _mainPet.transform.Find("dog").gameObject.SetActive(false);
                _mainPet.transform.Find("rabbit").gameObject.SetActive(false);
                break;
            case 6:
                _mainPet.transform.Find("cat").gameObject.SetActive(true);
                _mainPet.transform.Find("dog").gameObject.SetActive(false);
                _mainPet.transform.Find("rabbit").gameObject.SetActive(false);
                break;
            case 7:
                _mainPet.transform.Find("cat").gameObject.SetActive(false);
                _mainPet.transform.Find("dog").gameObject.SetActive(true);
                _mainPet.transform.Find("rabbit").gameObject.SetActive(false);
                break;
            case 8:
                _mainPet.transform.Find("cat").gameObject.SetActive(false);
                _mainPet.transform.Find("dog").gameObject.SetActive(true);
                _mainPet.transform.Find("rabbit").gameObject.SetActive(false);
                break;
            case 9:
                _mainPet.transform.Find("cat").gameObject.SetActive(false);
                _mainPet.transform.Find("dog").gameObject.SetActive(false);
                _mainPet.transform.Find("rabbit").gameObject.SetActive(true);
                break;
            case 10:
                _mainPet.transform.Find("cat").gameObject.SetActive(false);
                _mainPet.transform.Find("dog").gameObject.SetActive(false);
                _mainPet.transform.Find("rabbit").gameObject.SetActive(true);
                break;
            default:
                _mainPet.transform.Find("cat").gameObject.SetActive(true);
                _mainPet.transform.Find("dog").gameObject.SetActive(false);
                _mainPet.transform.Find("rabbit").gameObject.SetActive(false);
                break;
        }
    }

    private void UpdateItems()
    {
        // The pet is reset here and then moved onto each claimed item in turn, so it ends on the
        // last claimed day. For example, with last day 3, items 0–2 become stands, the pet sits at
        // item 2's local position and items 3–9 become bubbles.
        _mainPet.transform.localPosition = _mainPetStartPosition;

        // The loop is fixed at ten, so _items needs at least ten entries or the indexing throws.
        for (int i = 0; i < 10; i++)
        {
            if (i < UserData.Instance.dailyBonus.GetLastDay())
            {
                _items[i].SetStand();
                _mainPet.transform.localPosition = _items[i].transform.localPosition;
            }
            else
            {
                _items[i].SetBubble();
            }
        }

        // GetLastDay doubles as the index of the next unclaimed item; once every item is claimed,
        // nothing gets activated or timed.
        if (UserData.Instance.dailyBonus.GetLastDay() < _items.Count)
        {
            if (DailyBonusManager.Instance.IsEnabled())
            {
                _items[UserData.Instance.dailyBonus.GetLastDay()].SetActive(HideCloseBtn, ShowCompleteGroup, ShowItemGroup);
            }
            else
            {
                _items[UserData.Instance.dailyBonus.GetLastDay()].SetTimer();
            }
        }
    }

    private void HideCloseBtn()
    {
        // RemoveAllListeners also drops the Close listener added in Load, and the button slides to
        // anchored Y 120.
        _closeBtn.onClick.RemoveAllListeners();
        _closeBtn.transform.GetComponent<RectTransform>().DOAnchorPosY(120f, 0.3f);
    }

    private void ShowCompleteGroup(Sprite sprite, int count, DailyBonusItem item)
    {
        // The item is kept so that OnOkClick can end its drop.
        _curOpenedItem = item;
        _mainPet.transform.DOScale(Vector3.zero, 1f);
        _itemsGroup.DOFade(0f, 1f);
        _description.DOFade(0f, 1f);
        _completeGroup.gameObject.SetActive(true);
        _completeGroup.DOFade(1f, 1f);
        _curOpenedItem.ShowDrop();
    }

    private void OnOkClick()
    {
        // The field is null until ShowCompleteGroup runs, so OK does nothing before a drop;
        // removing the listeners stops a second tap from calling EndDrop again.
        if (_curOpenedItem != null)
        {
            _okButton.onClick.RemoveAllListeners();
            _curOpenedItem.EndDrop();
        }
    }

    private void ShowItemGroup()
    {
        // Rebuilding from UserData turns the claimed day into a stand and moves the pet, and
        // UpdatePets reads the final pet id again.
        UpdateItems();

        UpdatePets();

        _mainPet.transform.DOScale(Vector3.one, 1f);
        _itemsGroup.DOFade(1f, 1f);
        _description.DOFade(1f, 1f);
        _completeGroup.DOFade(0f, 1f);

        // FindObjectOfType searches the scene on each call and expects a LocationUI to exist.
        var locationUI = FindObjectOfType<LocationUI>();
        locationUI.HideHardMoneyPanel();
        locationUI.HidePlayButton();

        // Close is re-attached only after the 0.5 s delay and the 0.3 s slide, so the button stays
        // inert while it returns.
        _closeBtn.transform.GetComponent<RectTransform>().DOAnchorPosY(-65f, 0.3f).SetDelay(.5f).OnComplete(() => 
        {
            _closeBtn.onClick.AddListener(Close);
        });
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        // Removing the Close listener first stops a second close from starting during the fade.
        HideCloseBtn();
        _mainPet.transform.DOScale(Vector3.zero, 1f);
        _itemsGroup.DOFade(0f, 1f);
        // onAnimateComplete fires when the one-second description fade ends, which is when the pet
        // and item tweens of the same length also finish.
        _description.DOFade(0f, 1f).OnComplete(() =>
        {
            onAnimateComplete();
        });
    }

    public override void Close()
    {
        base.Close();

        if (_callback != null)
            _callback();

        FindObjectOfType<LocationUI>().ShowUI();
    }
}
