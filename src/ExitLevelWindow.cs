/*
 * Asks the player about leaving a level, listing the level's conditions or, while the super-level
 * event is active with buffered turns, a SuperLevelFailUnderlay instead. Each button records a
 * choice in _abortLevel and closes; OnClose then reports that choice through the callback. A cat
 * slides up from CAT_HIDE_Y to CAT_SHOW_Y on show and back on close.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ExitLevelWindow : WindowController {

    [SerializeField]
    private Button _closeBtn;

    [SerializeField]
    private Button _continueButton;

    [SerializeField]
    private Transform _conditionsPlace;

    [SerializeField]
    private GameObject _cat;

    [SerializeField]
    private TMPro.TMP_Text _title;

    [SerializeField]
    private Text _conditionsTitle;

    [SerializeField]
    private SuperLevelFailUnderlay _superLevelFail;
    
    private System.Action<bool> _callback;
    /// <summary>
    /// Stays false unless the continue button sets it, and is read only in OnClose.
    /// </summary>
    private bool _abortLevel;
    private static readonly float CAT_HIDE_Y = -10;
    private static readonly float CAT_SHOW_Y = 178;
    private LevelData _levelData;

    public override void Load(object[] options) {
        base.Load();

        _levelData = (LevelData) options[0];
        _callback = (Action<bool>) options[1];

        // Each button disables itself first so a second tap cannot run Close again; close reports
        // false, continue reports true.
        _closeBtn.onClick.AddListener(() => {
            _closeBtn.interactable = false;
            _abortLevel = false;
            Close();
            AudioManager.Instance.FadeSound();
        });
        _continueButton.onClick.AddListener(() => {
            _continueButton.interactable = false;
            _abortLevel = true;
            Close();
            AudioManager.Instance.FadeSound();
        });
        _cat.transform.localPosition = new Vector3(_cat.transform.localPosition.x, CAT_HIDE_Y ,_cat.transform.localPosition.z);
        _title.text = Localization.Instance.locale.windows.levelExit.title;
        // The underlay replaces the list only when both hold; a buffered count of 0 falls through
        // to the list.
        if (UserData.Instance.events.SuperLevelEvent.IsActive && _levelData.BufferedSuperLVLTurnCount > 0) {
            _superLevelFail.Load(_levelData.BufferedSuperLVLTurnCount);
            _superLevelFail.gameObject.SetActive(true);
            _conditionsTitle.gameObject.SetActive(false);
        } else {
            _superLevelFail.gameObject.SetActive(false);
            LoadCondotions();
            _conditionsTitle.text = Localization.Instance.locale.windows.levelExit.conditions;
        }
        Garmerel.Server.RequestSync.Default(null);
    }

    public override void Show() {
        base.Show();

        var seq = DOTween.Sequence();
        seq.Insert(0.5f, _cat.transform.DOLocalMoveY(CAT_SHOW_Y, 0.5f));
        ShowAnimForElement(_closeBtn.gameObject, 0.3f);
        ShowAnimForElement(_continueButton.gameObject, 0.25f);
    }

    private void LoadCondotions() {
        var prefab = Resources.Load("UI/LevelFailCondition");
        GameObject lineObject = null;
        // Row text is current/target, e.g. 3/10; the icon is cond_<Type>, with the color id
        // appended for type 10.
        foreach (var conditionData in _levelData.ConditionList) {
            var container = (GameObject) Instantiate(prefab);
            container.transform.SetParent(_conditionsPlace);
            container.transform.localScale = Vector3.one;
            container.GetComponentInChildren<Text>().text = conditionData.currentCount + "/" + conditionData.TargetCount;
            var spriteName = "cond_" + conditionData.Type;
            if (conditionData.Type == 10) {
                spriteName += "_" + conditionData.Color.id;
            }

            container.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>("Pictures/Conditions/" + spriteName);
            container.transform.Find("Fail").gameObject.SetActive(!conditionData.IsDone);
            container.transform.Find("Complete").gameObject.SetActive(conditionData.IsDone);
            lineObject = container;
        }

        // lineObject ends as the last row, whose Line separator is hidden; with no conditions
        // nothing is touched.
        if (lineObject != null) {
            lineObject.transform.Find("Line").gameObject.SetActive(false);
        }
    }

    protected override void OnClose() {
        base.OnClose();
        if (_callback != null) {
            _callback(_abortLevel);
        }
    }

    protected override void CloseAnimation(Action onAnimateComplete) {
        // The tween is only started; onAnimateComplete runs right away rather than when it
        // finishes.
        _cat.transform.DOLocalMoveY(CAT_HIDE_Y, 0.3f);
        onAnimateComplete();
    }
}
