/*
 * Shows a click-to-dismiss mushroom tip on the level whose order equals LevelId. Scene-load and
 * start-animation gating lead to Preparations, which locks the fruit field and shows the tip once
 * the start animation is done. Show opens the bubble, pulses four bricks and waits for a click
 * release that completes the step. A failed level kills the pulses and destroys the bubble, then
 * starts a new MushroomsStep after the replay's start animation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;
using TutorialUtilityResult = TutorialUtility.WaitForClickType;

public class MushroomsStep : TutorialStep
{
    private ClickData _data;
    /// <summary>
    /// Holds every pulse that Show starts so that ClearTweenSequences can kill them all. The list
    /// is not emptied afterwards.
    /// </summary>
    private List<Sequence> _tweenSequences = new List<Sequence>();

    public MushroomsStep(int levelId) : base(levelId, TutorialScene.Unknow)
    {

    }

    protected override void Init()
    {
        saveStep = false;
        // bubbleSide is not set, so MoveToSide receives the ObjectSide default.
        _data = new ClickData { bubbleText = Localization.Instance.locale.tutorial.level.getMushroomsDown };
        if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded && LevelScreen.Instance.Level.LibItem.order == LevelId)
        {
            Preparations();
        }
        else
        {
            SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
        {
            // Detaches only once the loaded level is LevelId. Otherwise it keeps listening for
            // later loads.
            if (LevelScreen.Instance.Level.LibItem.order == LevelId)
            {
                SceneManager.sceneLoaded -= SceneLoaded;
                if (LevelScreen.Instance.IsStartAnimDone)
                {
                    Preparations();
                }
                else
                {
                    LevelScreen.Instance.OnStartAnimDone += LevelStartAnimDone;
                }
            }
        }
    }

    private void LevelStartAnimDone()
    {
        LevelScreen.Instance.OnStartAnimDone -= LevelStartAnimDone;
        Preparations();
    }

    protected override void Show()
    {
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

        _tweenSequences.Add(utility.PulseBrick(0, 2));
        _tweenSequences.Add(utility.PulseBrick(0, 7));
        _tweenSequences.Add(utility.PulseBrick(1, 4));
        _tweenSequences.Add(utility.PulseBrick(5, 5));

        base.Show();

        if (utility != null)
        {
            // Registered inside Show, after the bubble and pulses exist, so the click completes a
            // step whose visuals are already up.
            utility.WaitForAnyClick(Complete, TutorialUtilityResult.onUp);
        }
    }

    private void Preparations()
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        // The field is locked before the start-animation wait, so input stays blocked while the
        // tip is pending.
        InputUtility.LockFruitField();

        // This extra wait covers Init calling Preparations directly while the start animation may
        // still be running.
        if (LevelScreen.Instance.IsStartAnimDone)
        {
            Show();
        }
        else
        {
            LevelScreen.Instance.OnStartAnimDone += DelayedStart;
        }
    }

    private void DelayedStart()
    {
        LevelScreen.Instance.OnStartAnimDone -= DelayedStart;
        Show();
    }

    private void OnLevelFailed(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        ClearForRestart();
        LevelScreen.Instance.OnLevelReplay += OnLevelReplay;
    }

    private void OnLevelReplay()
    {
        LevelScreen.Instance.OnLevelReplay -= OnLevelReplay;
        LevelScreen.Instance.OnStartAnimDone += OnStartAnimDoneAgain;
    }

    private void OnStartAnimDoneAgain()
    {
        LevelScreen.Instance.OnStartAnimDone -= OnStartAnimDoneAgain;
        TutorialManager.Instance.StartStep<MushroomsStep>(UserTutorialData.EStory.MainStory);
    }

    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
        {
            GameObject.Destroy(bubble);
        }

        ClearTweenSequences();
    }

    private void ClearTweenSequences()
    {
        // Each non-null sequence is completed and killed. A null entry from PulseBrick is skipped.
        for (int i = 0; i < _tweenSequences.Count; ++i)
        {
            if (_tweenSequences[i] != null)
            {
                _tweenSequences[i].Kill(true);
            }
        }
    }

    public override void Complete()
    {
        // Stops listening for failure so that a later loss cannot restart a completed step.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;

        if (bubble != null)
        {
            bubble.Close();
        }

        ClearTweenSequences();

        InputUtility.UnlockFruitField();

        base.Complete();
    }
}
