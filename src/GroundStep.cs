/*
 * Shows a one-click tip about destroying ground on the level whose order equals LevelId, with the
 * same scene-load and start-animation gating as the chameleon step. Preparations locks the fruit
 * field, and Show opens a top-side bubble and pulses trash cells. Releasing any click completes
 * the step directly. If the level fails first, the step is torn down and a new GroundStep starts
 * after the replay's start animation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TutorialUtilityResult = TutorialUtility.WaitForClickType;
using DG.Tweening;

public class GroundStep : TutorialStep
{
    private ClickData _data;
    private Sequence _tweenSequence1;

    public GroundStep(int levelId) : base(levelId, TutorialScene.Unknow)
    {

    }

    protected override void Init()
    {
        saveStep = false;
        _data = new ClickData { bubbleText = Localization.Instance.locale.tutorial.level.destroyGround, bubbleSide = ObjectSide.Top };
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

        _tweenSequence1 = utility.PulseCellObjects<TrashCED>(0, 0, 7, 9, 1.1f);

        base.Show();
    }

    private void Preparations()
    {
        // Only LevelFailed is watched, because a click finishes the step and there is no
        // LevelComplete handler.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        InputUtility.LockFruitField();

        Show();

        if (utility != null)
        {
            // Complete is the click callback, so one click release closes the bubble, kills the
            // pulse and unlocks the field.
            utility.WaitForAnyClick(Complete, TutorialUtilityResult.onUp);
        }
    }

    private void OnLevelFailed(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        ClearForRestart();
        // Replay is handled in two stages, first OnLevelReplay and then the next start animation,
        // so the new step starts on a level that has settled.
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
        TutorialManager.Instance.StartStep<GroundStep>(UserTutorialData.EStory.MainStory);
    }

    private void ClearForRestart()
    {
        // RestartStep runs before the visuals are removed. This path destroys the bubble instead
        // of closing it.
        RestartStep();

        if (bubble != null)
        {
            GameObject.Destroy(bubble);
        }

        if (_tweenSequence1 != null)
        {
            _tweenSequence1.Kill(true);
        }
    }

    public override void Complete()
    {
        // Unsubscribes first so that a later level failure cannot call ClearForRestart on a
        // finished step.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;

        if (bubble != null)
        {
            bubble.Close();
        }

        if (_tweenSequence1 != null)
        {
            _tweenSequence1.Kill(true);
        }

        InputUtility.UnlockFruitField();

        base.Complete();
    }
}
