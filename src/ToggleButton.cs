using UnityEngine;

/// <summary>
/// On/off look of a settings button: one of two child objects is shown.
/// </summary>
public class ToggleButton : MonoBehaviour
{
    [SerializeField] private GameObject _enabledState;
    [SerializeField] private GameObject _disabledState;

    public void SetState(bool isEnabled)
    {
        if (_enabledState != null)
            _enabledState.SetActive(isEnabled);
        if (_disabledState != null)
            _disabledState.SetActive(!isEnabled);
    }

    public void SetEnabled()
    {
        SetState(true);
    }

    public void SetDisabled()
    {
        SetState(false);
    }
}
