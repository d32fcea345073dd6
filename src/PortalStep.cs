/*
 * Level tutorial that introduces portals on the level whose order equals LevelId. Once the level
 * scene and its start animation are ready, it locks the fruit field, shows a centered bubble and
 * pulses the PortalCED cell objects. The first click clears the hint and unlocks the field, but
 * the step completes only when a "simple" level is won. If the level is failed, the hint is
 * cleared. After the player replays and the start animation finishes, TutorialManager starts a new
 * PortalStep.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class PortalStep : TutorialStep
{
    private ClickData _data;
    private Sequence _tweenSequence1;

    public PortalStep(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        saveStep = true;
        _data = new ClickData
        {
            bubbleText = Localization.Instance.locale.tutorial.level.introducePortal,
            bubbleSide = ObjectSide.Center
        };
        // When already in the right level the step prepares at once. Unlike SceneLoaded, this
        // branch does not check the level type.
        if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded &&
            LevelScreen.Instance.Level.LibItem.order == LevelId)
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
        // Any other scene, level order or level type leaves the handler subscribed for the next
        // load.
        if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded 
            && LevelScreen.Instance.Level.LibItem.order == LevelId 
            && LevelScreen.Instance.Level.LibItem.type == "simple")
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            // If the start animation has already finished, OnStartAnimDone will not fire again, so
            // preparation runs right away.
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

    private void LevelStartAnimDone()
    {
        LevelScreen.Instance.OnStartAnimDone -= LevelStartAnimDone;
        Preparations();
    }

    protected override void Show()
    {
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _tweenSequence1 = utility.PulseCellObjects<PortalCED>(0, 0, 7, 9, 1.2f);
        
        base.Show();
    }

    private void Preparations()
    {
        // Removing each handler before adding it keeps exactly one subscription, even when
        // Preparations runs again for a restarted step.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelComplete += OnLevelComplete;
        
        InputUtility.LockFruitField();
        Show();
        
        if (utility != null)
        {
            // A click only clears the hint and unlocks the field; completion waits for
            // OnLevelComplete.
            utility.WaitForAnyClick(Clear, TutorialUtility.WaitForClickType.onUp);
        }
    }

    private void OnLevelFailed(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        ClearForRestart();
        LevelScreen.Instance.OnLevelReplay += OnLevelReplay;
    }

    private void OnLevelComplete(LevelLibItem level)
    {
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        // Both handlers are removed before the type check, so a non-simple completion leaves the
        // step incomplete and no longer listening.
        if (level.Type != "simple")
            return;
        
        Complete();
    }

    private void OnLevelReplay()
    {
        LevelScreen.Instance.OnLevelReplay -= OnLevelReplay;
        LevelScreen.Instance.OnStartAnimDone += OnStartAnimDoneAgain;
    }

    private void OnStartAnimDoneAgain()
    {
        LevelScreen.Instance.OnStartAnimDone -= OnStartAnimDoneAgain;
        TutorialManager.Instance.StartStep<PortalStep>(UserTutorialData.EStory.MainStory);
    }

    private void ClearForRestart()
    {
        RestartStep();
        Clear();
    }

    public override void Complete()
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        
        Clear();
        base.Complete();
    }

    private void Clear()
    {
        if (bubble != null)
        {
            bubble.Close();
        }

        if (_tweenSequence1 != null)
        {
            // Kill(true) completes the pulse tween before killing it, so the pulsed objects end in
            // the tween's final state.
            _tweenSequence1.Kill(true);
        }
        
        InputUtility.UnlockFruitField();
    }
}
