/*
 * Runs a tutorial step that introduces the chameleon on the level whose order equals LevelId. Init
 * starts at once if that level is already loaded. Otherwise it waits for the scene load and the
 * level's start animation before Preparations locks the fruit field and Show opens a bubble and
 * pulses chameleon cells. A click release only removes the visuals and unlocks input, and the step
 * completes when the level is won. A failed level tears the step down and starts a fresh
 * ChameleonStep once the replay's start animation ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using TutorialUtilityResult = TutorialUtility.WaitForClickType;

public class ChameleonStep : TutorialStep
{
    /// <summary>
    /// Bubble text and side, filled once in Init and read by Show.
    /// </summary>
    private ClickData _data;
    private Sequence _tweenSequence1;

    public ChameleonStep(int levelId) : base(levelId, TutorialScene.Unknow)
    {

    }

    protected override void Init()
    {
        saveStep = true;
        _data = new ClickData { bubbleText = Localization.Instance.locale.tutorial.level.introduceChameleon, bubbleSide = ObjectSide.Bottom };
        // Both conditions are needed: the scene can be loaded while it shows a different level,
        // and in that case the step waits for a later load.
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

         _tweenSequence1 = utility.PulseCellObjects<ChameleonCED>(0, 0, 7, 9, 1.2f);

        base.Show();
    }

    private void Preparations()
    {
        // Removing before adding keeps exactly one handler even if Preparations runs more than
        // once, because removing a delegate that was never added does nothing.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelComplete += OnLevelComplete;

        InputUtility.LockFruitField();

        Show();

        if (utility != null)
        {
            // The click only calls Clear, not Complete. The field is unlocked, but the step stays
            // active until LevelComplete or LevelFailed fires.
            utility.WaitForAnyClick(Clear, TutorialUtilityResult.onUp);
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
        TutorialManager.Instance.StartStep<ChameleonStep>(UserTutorialData.EStory.MainStory);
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
            // Passing true completes the sequence before killing it, so the pulsed objects are
            // left in their end state.
            _tweenSequence1.Kill(true);
        }

        InputUtility.UnlockFruitField();
    }

}
