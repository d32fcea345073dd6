using DG.Tweening;
using Garmerel;
using Garmerel.Server;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelFailWindow : WindowController
{
    private static readonly float CAT_HIDE_Y = -10f;
    private static readonly float CAT_SHOW_Y = 178f;

    [SerializeField]
    private Button _mapBtn;
    [SerializeField]
    private Button _restartBtn;
    [SerializeField]
    private Transform _conditionsPlace;
    [SerializeField]
    private GameObject _cat;
    [SerializeField]
    private TMP_Text _title;
    [SerializeField]
    private Text _conditionsTitle;
    [SerializeField]
    private Image _bg;
    [SerializeField]
    private Sprite _hardLevelBG;

    private Action<bool> _callback;
    private bool _needAgain;
    private LevelData _levelData;

    public override void Load(params object[] options)
    {
        base.Load();
        _levelData = (LevelData)options[0];
        _callback = (Action<bool>)options[1];
        _mapBtn.onClick.AddListener(() => {
            _mapBtn.interactable = false;
            _needAgain = false;
            Close();
            AudioManager.Instance.FadeSound();
        });
        _restartBtn.onClick.AddListener(() => {
            _restartBtn.interactable = false;
            _needAgain = true;
            AudioManager.Instance.FadeSound();

            if (UserData.Instance.specialOffer.CanShowWindowAfterFail())
            {
                Debug.Log("Show SpecialOfferWindow after LevelFailWindow");
                UserData.Instance.specialOffer.currentStreak = 0;
                WindowsManager.Instance.ShowSpecialOfferWindow(() => Close(), false, "simple");
            }
            else
            {
                Close();
            }
        });
        _cat.transform.localPosition = new Vector3(_cat.transform.localPosition.x, CAT_HIDE_Y, _cat.transform.localPosition.z);
        LoadCondotions();
        _title.text = Localization.Instance.locale.windows.levelFail.title;
        _conditionsTitle.text = Localization.Instance.locale.windows.levelFail.conditions;
        if (_levelData.LibItem.IsHardLevel)
        {
            _bg.sprite = _hardLevelBG;
        }

        RequestSync.Default();
    }

    public override void Show()
    {
        base.Show();
        Sequence sequence = DOTween.Sequence();
        sequence.Insert(0.5f, _cat.transform.DOLocalMoveY(CAT_SHOW_Y, 0.5f));

        ShowAnimForElement(_mapBtn.gameObject, 0.3f);
        ShowAnimForElement(_restartBtn.gameObject, 0.25f);
    }

    private void LoadCondotions()
    {
        UnityEngine.Object conditionPrefab = Resources.Load("UI/LevelFailCondition");
        GameObject lastItem = null;
        foreach (var condition in _levelData.ConditionList)
        {
            var item = (GameObject)Instantiate(conditionPrefab);
            item.transform.SetParent(_conditionsPlace);
            item.transform.localScale = Vector3.one;
            item.GetComponentInChildren<Text>().text = condition.currentCount + "/" + condition.TargetCount;
            string spriteName = "cond_" + condition.Type;
            if (condition.Type == (int)ActionType.ClearColor)
            {
                spriteName += "_" + condition.Color.id;
            }
            item.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>("Pictures/Conditions/" + spriteName);
            item.transform.Find("Fail").gameObject.SetActive(!condition.IsDone);
            item.transform.Find("Complete").gameObject.SetActive(condition.IsDone);
            lastItem = item;
        }
        if (lastItem != null)
            lastItem.transform.Find("Line").gameObject.SetActive(false);
    }

    protected override void OnClose()
    {
        base.OnClose();
        if (_callback != null)
            _callback(_needAgain);
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        _cat.transform.DOLocalMoveY(CAT_HIDE_Y, 0.3f);
        onAnimateComplete();
    }
}
