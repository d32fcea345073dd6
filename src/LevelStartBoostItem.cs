/*
 * Drives one boost slot on the level-start screen. Load binds a boost, loads its icon by id from
 * Resources and wires the button according to the owned count. With stock, a click passes the
 * boost and this item to the select callback. With none, a click opens a buy panel whose
 * completion reloads the slot and then selects it. Check and Uncheck swap the background sprite
 * and toggle the counter and add badges, with Uncheck rereading the count each time.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


public class LevelStartBoostItem : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private Image _icon;
    [SerializeField] private GameObject _counter;
    [SerializeField] private GameObject _add;
    [SerializeField] private Image _background;
    [SerializeField] private Sprite _checked;
    [SerializeField] private Sprite _unchecked;
    [SerializeField] private Sprite _notAvaible;
    [SerializeField] private BoostBuyPanel _boostBuyPanelPrefab;

    private BoostLibItem _boost;
    /// <summary>
    /// -1 means no boost has been loaded yet.
    /// </summary>
    public int BoostId => _boost != null ? _boost.id : -1;

    private Action<BoostLibItem, LevelStartBoostItem> _selectCallback;
    private bool _isChecked = false;


    public void Load(LevelLibItem level, BoostLibItem boost, Action<BoostLibItem, LevelStartBoostItem> selectCallback)
    {
        _boost = boost;
        _selectCallback = selectCallback;

        // Load runs again after a purchase, so old listeners are dropped first to keep one handler
        // per click.
        _button.onClick.RemoveAllListeners();
        _button.gameObject.name = "LevelStartBoostButton_" + _boost.id;
        SetIcon();

        int count = UserData.Instance.boost.GetCount(_boost.id);
        if (count > 0)
        {
            _counter.SetActive(true);
            _add.SetActive(false);
            _counter.GetComponentInChildren<Text>().text = count.ToString();
            _button.onClick.AddListener(() => { _selectCallback.Invoke(_boost, this); });
        }
        else
        {
            _counter.SetActive(false);
            _add.SetActive(true);
            _button.onClick.AddListener(() =>
            {
                var panel = Instantiate(_boostBuyPanelPrefab);
                panel.Load(level, _boost, () =>
                {
                    // Reloading first rereads the new count, so the slot switches to
                    // select-on-click wiring before the selection is reported.
                    Load(level, _boost, _selectCallback);
                    _selectCallback.Invoke(boost, this);
                });

                // The panel is parented three levels up but gets this slot's local position copied
                // as is.
                panel.transform.SetParent(transform.parent.parent.parent, false);
                panel.transform.localScale = Vector3.one;
                panel.transform.localPosition = transform.localPosition;
            });
        }

        // Every Load ends unchecked, so a reloaded slot loses any selected look until Check is
        // called again.
        Uncheck();
    }

    public void SetNotAvaibleBoost()
    {
        _button.onClick.RemoveAllListeners();
        _background.sprite = _notAvaible;
        // Each call adds a new GrayscaleShader component at full strength.
        _icon.gameObject.AddComponent<GrayscaleShader>().amount = 1;
        _counter.SetActive(false);
    }

    public void DisableCounter()
    {
        _counter.SetActive(false);
    }

    private void SetIcon()
    {
        _icon.sprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + _boost.id);
    }

    public void Check()
    {
        _background.sprite = _checked;
        _counter.SetActive(false);
        _add.SetActive(false);
    }

    public void Uncheck()
    {
        _background.sprite = _unchecked;

        int count = UserData.Instance.boost.GetCount(_boost.id);
        if (count > 0)
        {
            _counter.SetActive(true);
            _add.SetActive(false);
        }
        else
        {
            _counter.SetActive(false);
            _add.SetActive(true);
        }
    }
}
