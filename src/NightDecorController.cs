/*
 * Turns a decor's "decor/night" light object on at night, subject to an electricity gate and a
 * manual override set by taps. CheckEnabled ties decor ids 30 and 72 to quest 167 and is rechecked
 * on start, after any quest completes and on each SetDayNight. A tap on this object, or on an
 * object whose parent chain reaches it, flips the override.
 */
using UnityEngine;

public class NightDecorController : MonoBehaviour
{
    /// <summary>
    /// After a tap, at most one of these two is true; when both are false the lights follow
    /// SetDayNight's isNight.
    /// </summary>
    private bool _manualyActive;
    private bool _manualyUnactive;

    private Transform _decor;

    private bool _isInAnimationState = false;

    private DecorController _decorController;

    private GameObject _lights;

    private bool _electricityEnabled = false;

    public bool IsInAnimationState
    {
        get
        {
            return _isInAnimationState;
        }
        set
        {
            _isInAnimationState = value;
        }
    }

    // Use this for initialization
    void Start()
    {
        CheckElectricity();
        LocationInputManager.OnLocationTap += OnTapDone;
        QuestWindow.OnQuestCompleted += CheckElectricity;
        _manualyActive = false;
        _manualyUnactive = false;
    }

    private void OnDestroy()
    {
        LocationInputManager.OnLocationTap -= OnTapDone;
        QuestWindow.OnQuestCompleted -= CheckElectricity;
    }

    private void CheckElectricity()
    {
        _electricityEnabled = CheckEnabled();
    }

    public void SetDayNight(bool isNight)
    {
        if (_decor == null)
        {
            Transform found = transform.Find("decor");
            if (found == null)
            {
                return;
            }

            _decor = found;
        }

        CheckElectricity();

        if (_lights == null)
        {
            _lights = _decor.Find("night").gameObject;
        }

        // Precedence: no electricity forces the lights off, then manual on, then manual off, then
        // isNight. For example, lights tapped off at night stay off after SetDayNight(true).
        if (!_electricityEnabled)
        {
            _lights.SetActive(false);
            return;
        }

        if (_manualyActive)
        {
            _lights.SetActive(true);
        }
        else if (_manualyUnactive)
        {
            _lights.SetActive(false);
        }
        else
        {
            _lights.SetActive(isNight);
        }
    }

    public virtual bool CheckEnabled()
    {
        if (_decorController == null)
        {
            // Looked up once and cached, so this object must have a DecorController.
            _decorController = transform.GetComponent<DecorController>();
        }

        switch (_decorController.DecorId)
        {
            case 30:
            case 72: return UserData.Instance.quest.IsCompleted(167);
            default:
                return true;
        }
    }

    private void OnTapDone(GameObject tappedObject)
    {
        if (tappedObject == gameObject)
        {
            TapHandler();
            return;
        }

        if (tappedObject == null || tappedObject.transform == null || tappedObject.transform.parent == null)
        {
            return;
        }

        // The search starts from the parent because a direct tap on this object is handled above.
        var nip = tappedObject.transform.parent.GetComponentInParent<NightDecorController>();
        if (nip != null && nip.gameObject == gameObject)
        {
            TapHandler();
        }
    }

    public void TapHandler()
    {
        // Taps are ignored while IsInAnimationState is set.
        if (_isInAnimationState)
        {
            return;
        }

        Transform tDecor = transform.Find("decor");
        if (tDecor == null)
        {
            return;
        }

        GameObject lights = tDecor.Find("night").gameObject;

        bool electricityEnabled = CheckEnabled();

        //если выключены - выключаем
        if (!electricityEnabled)
        {
            lights.SetActive(false);
            return;
        }

        //переключаем ручное управление
        if (lights.activeSelf)
        {
            _manualyActive = false;
            _manualyUnactive = true;
        }
        else
        {
            _manualyActive = true;
            _manualyUnactive = false;
        }

        if (_manualyActive)
        {
            lights.SetActive(true);
        }
        else if (_manualyUnactive)
        {
            lights.SetActive(false);
        }

    }

}
