/*
 * Reuses LevelStartWindow loading, then replaces the reward and conditions titles with the texts
 * for a hard level.
 */
using UnityEngine;
using UnityEngine.UI;

public class HardLevelStartWindow : LevelStartWindow
{
    [SerializeField] private TMPro.TMP_Text _rewardTitle;

    public override void Load(object[] options)
    {
        base.Load(options);

        _rewardTitle.text = Localization.Instance.locale.windows.hardLevelStart.reward;
        // _conditionsTitle is inherited; it is set after base.Load, so any text the base wrote
        // there is replaced.
        _conditionsTitle.text = Localization.Instance.locale.windows.hardLevelStart.conditions;
    }
}
