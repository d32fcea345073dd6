/*
 * Shows one condition's target count with an icon loaded from Resources as cond_<Type>, plus the
 * color id for type 10.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelConditionWindowItem : MonoBehaviour {
    [SerializeField]
    private Image _icon;

    [SerializeField]
    private TMPro.TMP_Text _textField;

    public void Load(BaseConditionData item) {
        var key = "cond_" + item.Type;
        if (item.Type == 10) {
            key += "_" + item.Color.id;
        }
        _icon.sprite = Resources.Load<Sprite>("Pictures/Conditions/" + key);
        _textField.text = item.TargetCount.ToString();
    }
}
