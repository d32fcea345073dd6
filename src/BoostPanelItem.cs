/*
 * Drives a single boost button: an icon loaded from Resources by boost id, an owned-count label or
 * an add marker, and a checked or unchecked background. With stock, a click toggles the selection
 * when the panel is not using a boost and both the field and the timeline are stable, then passes
 * the boost to LevelScreen. With none, a click pauses the round and opens the buy window, resuming
 * when it closes. Refresh clears the selection and redraws the counter only when the count
 * changed, unless forced.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;

public class BoostPanelItem : MonoBehaviour
{
    [SerializeField] Button _button;
    [SerializeField] Image _icon;
    [SerializeField] GameObject _counter;
    [SerializeField] GameObject _add;
    [SerializeField] GameObject _cancel;
    [SerializeField] Image _background;
    [SerializeField] Sprite _checked;
    [SerializeField] Sprite _unchecked;

    /// <summary>
    /// Set at Load; while true, clicks do nothing.
    /// </summary>
    bool _isDisabled;
    /// <summary>
    /// Last count drawn; Load sets -1 so the first Refresh draws any count of zero or more.
    /// </summary>
    private int _prevCount;
    private System.Action _plusBtnHandler;
    private bool _isChecked = false;
    private BoostPanel _boostPanel;

    public BoostLibItem Boost { get; private set; }

    public void Load(BoostLibItem boost, BoostPanel bp, System.Action plusBtnHandler = null, bool isDisabled = false)
    {
        _boostPanel = bp;
        Boost = boost;
        _plusBtnHandler = plusBtnHandler;
        _isDisabled = isDisabled;
        _button.onClick.AddListener(OnClick);
        SetIcon();
        _prevCount = -1;
        Refresh();
    }

    void SetIcon()
    {
        _icon.sprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + Boost.id);
    }

    void OnClick()
    {
        if (_isDisabled)
        {
            return;
        }


        if (UserData.Instance.boost.GetCount(Boost.id) > 0)
        {
            var isStable = LevelScreen.Instance.Level.field.IsStable && LevelScreen.Instance.Level.timeLineManager.IsStable;
            if (_boostPanel != null && !_boostPanel.BoostUsingNow && isStable)
            {
                // A second click on a checked item unchecks it, and the forced Refresh shows the
                // counter that checking hid.
                if (_isChecked)
                {
                    _background.sprite = _unchecked;
                    _cancel.SetActive(false);
                    Refresh(true);
                }
                else
                {
                    _isChecked = true;
                    _background.sprite = _checked;
                    _counter.SetActive(false);
                    _cancel.SetActive(true);
                }
                // Both checking and unchecking send the same call, so LevelScreen tells them apart
                // with its own state.
                LevelScreen.Instance.ProcessBoostItemClick(Boost);
            }
        }
        else
        {
            _isChecked = false;
            // The round stays paused until the buy window runs its close callback.
            LevelRoundFlow.Instance.Pause();
            WindowsManager.Instance.ShowBoostBuyWindow(Boost, () =>
            {
               LevelRoundFlow.Instance.Resume(); 
            });
            if (_plusBtnHandler != null)
                _plusBtnHandler();
        }
    }

    public void Refresh(bool force = false)
    {
        _isChecked = false;
        _background.sprite = _unchecked;
        _cancel.SetActive(false);
        int count = UserData.Instance.boost.GetCount(Boost.id);

        // The selection reset above has already run, so even an early return leaves the item
        // unchecked.
        if (count == _prevCount && !force)
            return;

        _prevCount = count;

        if (count > 0)
        {
            _add.SetActive(false);
            _counter.SetActive(true);
            _counter.GetComponentInChildren<Text>().text = count.ToString();
        }
        else
        {
            _add.SetActive(true);
            _counter.SetActive(false);
        }
    }

    public void Clear()
    {
    }
}
