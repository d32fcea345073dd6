/*
 * Tutorial step for the decor-change window. Init prepares the bubble data and waits for
 * ChangeDecorWindow.OnAnimDone, and DelayedStart then shows the step once. Show makes every
 * ChangeDecorWindowItem pulse and wait for its button, so a click on any decor item completes the
 * step. The tween sequences are kept in a list, so Clear can kill them when it closes the bubble.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ChangeDecorWindowStep : TutorialStep
{
    private ClickData _data;
    private readonly List<Sequence> _itemButtonsSequence = new List<Sequence>();

    public ChangeDecorWindowStep(int levelId) : base(levelId, TutorialScene.LocationUI)
    {
    }

    protected override void Init()
    {
        saveStep = false;
        _data = new ClickData
        {
            bubbleText = Localization.Instance.locale.tutorial.location.changeDecorWindowStep,
            showHider = false,
            bubbleSide = ObjectSide.Top
        };
        // Showing waits until the window's open animation finishes. DelayedStart unsubscribes
        // itself, so later animations do not show the step again.
        ChangeDecorWindow.OnAnimDone += DelayedStart;
    }

    protected override void Show()
    {
        base.Show();
        var list = Object.FindObjectsOfType<ChangeDecorWindowItem>();
        if (utility != null)
        {
            foreach (var item in list)
            {
                // Each item's button calls Complete, so the first decor item clicked ends the
                // step. Its pulse sequence is stored for Clear.
                utility.WaitForButtonClick(item.GetComponentInChildren<Button>(), Complete);
                _itemButtonsSequence.Add(utility.PulseUIElement(item.GetComponent<RectTransform>(), 1.1f));
            }
        }
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
    }

    private void DelayedStart()
    {
        ChangeDecorWindow.OnAnimDone -= DelayedStart;
        Show();
    }

    private void Clear()
    {
        if (bubble != null)
        {
            bubble.Close();
        }

        foreach (var sequence in _itemButtonsSequence)
        {
            sequence?.Kill();
        }
    }

    public override void Complete()
    {
        Clear();
        base.Complete();
    }
}
