/*
 * Confirmation popup for paying a quest's price. Load reads the quest from options[0] and an
 * optional close callback from options[1], shows the price and wires the buttons. OK checks the
 * user's money: if it is not enough, another window opens, the location UI returns and the panel
 * closes; otherwise the price is subtracted, the quest is completed and a server sync is
 * requested. Back-key closing is enabled in Load and disabled in Close, and OnClose runs the
 * stored callback.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class QuestConfirmPanel : WindowController{
    [SerializeField] private RectTransform _buttons;
    [SerializeField] private Button _cancelButton;
    [SerializeField] private Button _okButton;
    [SerializeField] private CurrencyImage _currencyImage;
    [SerializeField] private Text _currencyText;
    [SerializeField] private Text _description;

    private QuestLibItem _libItem;
    private Action _animCallback;
    private Action _onClose;

    public override void Load(object[] options) {
        Main.SetCloseOnBackKeyState(true);

        base.Load(options);

        _libItem = (QuestLibItem) options[0];
        // The second option is optional; without it nothing extra runs on close.
        _onClose = options.Length > 1 ? (Action) options[1] : null;
        _currencyImage.Load(_libItem.Price);
        _currencyText.text = _libItem.Price.Count.ToString();

        _cancelButton.onClick.AddListener(OnCancelClick);
        _okButton.onClick.AddListener(OnOkClick);
    }

    public override void Show() {
        base.Show();

        // The location UI is hidden while the panel is open; both the cancel path and the
        // not-enough-money path show it again.
        FindObjectOfType<LocationUI>().HideUI();
    }

    /// <summary>
    /// Replaces base Hide entirely: only the buttons slide down to y -150 over 1 s.
    /// </summary>
    public override void Hide() {
        _buttons.DOAnchorPosY(-150, 1);
    }

    private IEnumerator PlayPetAnim(PetController pet, Vector3 startPos, float time) {
        yield return new WaitForSeconds(time);
    }

    private void OnOkClick()
    {
        if (!UserData.Instance.money.TestCovers(_libItem.Price))
        {
            WindowsManager.Instance.ShowLetsPlayWindow();
            FindObjectOfType<LocationUI>().ShowUI();
            Close();
            return;
        }
        // The success path subtracts the price's currency and count and completes the quest, but
        // does not close the panel here.
        UserData.Instance.money.SubtractMoney(_libItem.Price.GetCurrency(), _libItem.Price.Count,true);
        UserData.Instance.quest.Complete(_libItem);
        Garmerel.Server.RequestSync.Default();
    }

    private void OnCancelClick()
    {
        FindObjectOfType<LocationUI>().ShowUI();
        Close();
    }

    private void ShowQuestRewardAnim(Vector3 position) {
        // Does nothing when the quest has no drop or the drop has no currency; otherwise it spawns
        // the drop prefab at the position with y forced to 0.5 and loads the crystal amount.
        if (_libItem.Drop == null || _libItem.Drop.currency == null)
            return;
        Debug.Log("Quest drop reward");
        position.y = 0.5f;
        var prefab = Resources.Load<QuestDropController>("QuestDropController");
        var questReward = Instantiate(prefab);
        questReward.transform.position = position;
        questReward.Load(_libItem.Drop.currency.crystal, false);
    }

    public override void Close() {
        base.Close();

        Main.SetCloseOnBackKeyState(false);
    }

    protected override void OnClose() {
        base.OnClose();
        _onClose?.Invoke();
    }
}
