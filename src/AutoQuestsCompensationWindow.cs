/*
 * Shows the crystal compensation owed for auto quests as a one-item drop and clears it when the
 * player accepts. Load builds the drop from UserData and starts the VisualizeDrop animation, and a
 * coroutine enables and fades in the button after 0.3 s. The button's handler saves the drop,
 * zeroes the stored amount, fades the window's parts out and saves UserData.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AutoQuestsCompensationWindow : WindowController
{
    [SerializeField]
    private HorizontalLayoutGroup _layoutGroup;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private GameObject _hider;
    [SerializeField]
    private Transform _bubbleText;
    [SerializeField]
    private TMP_Text _title;

    private Action _callback;

    private VisualizeDrop _vDrop;

    public override void Load(object[] options)
    {
        base.Load();

        // options[0] is an Action or null, run from OnClose.
        _callback = (Action)options[0];

        _title.text = Localization.Instance.locale.windows.autoQuestsCompensation.title;
        _bubbleText.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.autoQuestsCompensation.about;

        _button.interactable = false;

        _button.onClick.AddListener(() => { DropEnd(); });

        // One currency entry of type 3 whose count is the stored compensation amount.
        DropData drop = new DropData()
        {
            data = new DropData.Data()
            {
                currency = new DropData.Data.DropDataCurrency[1],
            },
        };

        drop.data.currency[0] = new DropData.Data.DropDataCurrency
        {
            currency = 3,
            count = UserData.Instance.autoQuestCrystalCompensation,
        };

        var drops = new List<DropData>();
        drops.Add(drop);

        _vDrop = new VisualizeDrop();

        // Close is passed to VisualizeDrop together with the drop list.
        _vDrop.Load(_layoutGroup, drops, Close);
        _vDrop.StartDrop(0.3f);

        // Run on MainBehavior rather than on this window; its 0.3 s wait matches the StartDrop
        // delay, so the button becomes clickable as the drop starts.
        MainBehavior.Instance.StartCoroutine(DropStart());
    }

    private IEnumerator DropStart()
    {
        yield return new WaitForSeconds(0.3f);

        _button.interactable = true;

        _button.GetComponent<CanvasGroup>().DOFade(1f, 0.55f);
    }

    private void DropEnd()
    {
        // Removing the listeners first makes a second click do nothing, so the reward is not saved
        // twice.
        _button.onClick.RemoveAllListeners();
        _button.GetComponent<CanvasGroup>().DOFade(0f, 0.55f);
        // Zeroed before UserData.Save, so the saved data no longer holds the compensation.
        UserData.Instance.autoQuestCrystalCompensation = 0;

        _vDrop.SaveDrop(true);

        _hider.SetActive(false);

        _button.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
        _bubbleText.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
        _title.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);

        _vDrop.DropEnd(true);

        UserData.Instance.Save();
    }

    protected override void OnClose()
    {
        base.OnClose();

        if(_callback != null)
        {
            _callback();
        }
    }
}
