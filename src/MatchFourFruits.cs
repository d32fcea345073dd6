/*
 * Teaches a horizontal four-fruit swap on the level scene. Init waits for the scene to load, then
 * Preparations waits for the start animation before Show opens the bubble, draws swap arrows,
 * turns off field hints and pulses bricks. After Show registers its callbacks, a swap removes the
 * visuals and restores hints, and the end of that turn completes the step. Complete calls Clear a
 * second time. A failed level tears down the visuals and starts a new MatchFourFruits after the
 * replay's start animation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class MatchFourFruits : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    /// <summary>
    /// The first sequence comes from PulseBricks over a range and the second from PulseBrick on one
    /// cell. ClearTweenSequence nulls both after killing them.
    /// </summary>
    private Sequence _tweenSequence1;
    private Sequence _tweenSequence2;

    public MatchFourFruits(int levelId) : base(levelId, TutorialScene.Level)
    {

    }

    protected override void Init()
    {
        saveStep = false;
        _data = new MatchGemsData
        {
            upperLeftSwapCell = new Cell(5, 5),
            lowerRightSwapCell = new Cell(5, 6),
            targetCell = new Cell(5, 5),
            targetSide = ObjectSide.Left,
            bubbleSide = ObjectSide.Top,
            bubbleText = Localization.Instance.locale.tutorial.level.matchFourFruits,
            swapOrientation = ObjectOrientation.Horizontal
        };

        // Only the scene is checked here, not the level order, so any load of the level scene lets
        // the step proceed.
        if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded)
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
            // Detaches on the first load of the level scene, whichever level it holds.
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

    private void LevelStartAnimDone()
    {
        LevelScreen.Instance.OnStartAnimDone -= LevelStartAnimDone;
        Preparations();
    }

    private void Preparations()
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        // Checked again because Init can call Preparations directly while the start animation is
        // still playing.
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
        TutorialManager.Instance.StartStep<MatchFourFruits>(UserTutorialData.EStory.MainStory);
    }

    protected override void Show()
    {
        if (!IsLevelScreen())
        {
            return;
        }

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

        _swapArrows = utility.SwapArrows(
        _data.upperLeftSwapCell.row,
        _data.upperLeftSwapCell.col,
        _data.lowerRightSwapCell.row,
        _data.lowerRightSwapCell.col,
        _data.swapOrientation);

        // Hints stay off while the arrows are shown. Clear and ClearForRestart turn them back on.
        LevelScreen.Instance.Level.field.disableHints = true;
        _tweenSequence1 = utility.PulseBricks(3, 6, 6, 6);
        _tweenSequence2 = utility.PulseBrick(5, 5);

        base.Show();

        if (utility != null)
        {
            // The swap clears the visuals at once, while Complete waits for the turn to end, so
            // the step finishes only after the move resolves.
            utility.WaitForSwap(Clear);
            utility.WaitForTurnEnd(Complete);
        }
    }

    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
        {
            GameObject.Destroy(bubble);
        }

        if (_swapArrows != null)
        {
            GameObject.Destroy(_swapArrows);
        }

        LevelScreen.Instance.Level.field.disableHints = false;
        ClearTweenSequence();
    }

    private void Clear()
    {
        // For a GameObject, .gameObject is the object itself, so this tests the same reference
        // twice.
        if (_swapArrows != null && _swapArrows.gameObject != null)
        {
            GameObject.Destroy(_swapArrows);
        }

        if (bubble != null)
        {
            bubble.Close();
        }

        if (IsLevelScreen())
        {
            LevelScreen.Instance.Level.field.disableHints = false;
        }
        
        ClearTweenSequence();
    }

    private void ClearTweenSequence()
    {
        if (_tweenSequence1 != null)
        {
            _tweenSequence1.Kill(true);
        }

        if (_tweenSequence2 != null)
        {
            _tweenSequence2.Kill(true);
        }

        // Nulling lets the second Clear that comes from Complete skip Kill.
        _tweenSequence1 = null;
        _tweenSequence2 = null;
    }

    public override void Complete()
    {
        Clear();

        LevelRoundFlow.LevelFailed -= OnLevelFailed;

        base.Complete();
    }
}
