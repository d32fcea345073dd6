using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Strip under the fail windows: the turns collected for the super level that quitting would
/// lose.
/// </summary>
public class SuperLevelFailUnderlay : MonoBehaviour
{
    [SerializeField] private Text _description;
    [SerializeField] private Text _count;

    public void Load(int turnCount)
    {
        if (_description != null)
            _description.text = Localization.Instance.locale.windows.superLevel.failDescription;
        if (_count != null)
            _count.text = turnCount.ToString();
    }
}
