using TMPro;
using UnityEngine;

/// <summary>
/// Level-screen counter of the turns collected for the super level. UpdateCount reads the saved
/// count at level start; each leftover turn sent to it at the end of a won level adds one.
/// </summary>
public class SuperLevelTurnPanel : MonoBehaviour
{
    [SerializeField] private TMP_Text _countText;

    private int _count;

    public void UpdateCount()
    {
        _count = UserData.Instance.events.SuperLevelEvent.MoveCount;
        ShowCount();
    }

    public void IncrementCountByOne()
    {
        _count++;
        ShowCount();
    }

    private void ShowCount()
    {
        if (_countText != null)
            _countText.text = _count.ToString();
    }
}
