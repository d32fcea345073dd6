using UnityEngine;

/// <summary>
/// Shows its reminder mark while CheckCondition holds. The mark is refreshed when the controller is
/// enabled and whenever LocationUI.UpdateReminders runs.
/// </summary>
public abstract class ReminderControllerBase : MonoBehaviour
{
    /// <summary>
    /// A child object: the controller itself must stay active, or UpdateReminders cannot find it.
    /// </summary>
    [SerializeField] private GameObject _reminder;

    protected abstract bool CheckCondition();

    public void UpdateReminder()
    {
        if (_reminder != null)
            _reminder.SetActive(CheckCondition());
    }

    private void OnEnable()
    {
        UpdateReminder();
    }
}
