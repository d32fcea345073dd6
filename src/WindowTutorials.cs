/*
 * Three tutorial steps not bound to a fixed tutorial scene. BalloonStep waits for the level scene
 * whose level order equals its LevelId, locks the fruit field, shows a bubble and pulses
 * LocustBrickState bricks until a click clears them; it completes when the level completes.
 * CreatePolosatik points at cell (1,6) and completes on mouse release. HamsterGemMatch guides a
 * horizontal swap of (1,1) and (1,2), clearing on the swap and completing at turn end. After a
 * failed level and replay, BalloonStep restarts itself, while the other two start HamsterGemMatch.
 */
using DG.Tweening;
using UnityEngine;

public class BalloonStep : TutorialStep
{
    private ClickData _data;
    private Sequence _tweenSequence1;

    public BalloonStep(int levelId) : base(levelId, TutorialScene.Unknow) { }

    protected override void Init()
    {
        Debug.LogWarning("INIT");
        saveStep = true;

        _data = new ClickData()
        {
            bubbleSide = ObjectSide.Top,
            bubbleText = Localization.Instance.locale.tutorial.level.introduceBalloon,
        };

        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;
        // Each handler is removed before it is added, so repeated Init calls leave one
        // subscription of each.
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelComplete += OnLevelComplete;
        
        // The step starts at once only if the loaded level's order matches LevelId. A loaded scene
        // for another level falls through to waiting for the next scene load.
        if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded 
            && LevelScreen.Instance.Level.LibItem.order == LevelId)
        {
            Preparations();
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;

            // sceneLoaded is already unsubscribed, so a load of a different level ends the wait
            // without showing anything.
            if (LevelScreen.Instance.Level.LibItem.order == LevelId)
            {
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

        // PulseBricks receives LocustBrickState as its type argument, the span (0,0) to (7,9), and
        // 1.2f.
        _tweenSequence1 = utility.PulseBricks<LocustBrickState>(0, 0, 7, 9, 1.2f);
        base.Show();
    }

    private void Preparations()
    {
        Debug.LogWarning("prepare");
        // The field stays locked until Clear runs, which happens on a released click, on
        // completion or on restart.
        InputUtility.LockFruitField();
        Show();

        // A released click clears the bubble, the pulse and the lock, but the step completes only
        // through LevelComplete.
        if (utility != null)
            utility.WaitForAnyClick(Clear, TutorialUtility.WaitForClickType.onUp);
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
        // Unlike the other steps, a failed balloon level restarts this same step.
        TutorialManager.Instance.StartStep<BalloonStep>(UserTutorialData.EStory.MainStory);
    }

    /// <summary>
    /// RestartStep runs before Clear, and Clear also unlocks the fruit field.
    /// </summary>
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

    /// <summary>
    /// Shared by the click, restart and completion paths. Each of them ends with the fruit field
    /// unlocked.
    /// </summary>
    private void Clear()
    {
        if (bubble != null)
            bubble.Close();

        if (_tweenSequence1 != null)
            _tweenSequence1.Kill(true);
        InputUtility.UnlockFruitField();
    }
}

/// <summary>
/// Points at cell (1,6) and pulses its brick. Any mouse release completes the step.
/// </summary>
public class CreatePolosatik : TutorialStep
{
    private UiPointerController _pointer;
    private Sequence _tweenSequence;

    public CreatePolosatik(int levelId) : base(levelId, TutorialScene.Unknow) { }

    protected override void Init()
    {
        // saveStep is false, and the failure path starts HamsterGemMatch rather than this step.
        saveStep = false;
        Preparations();
    }

    private void Preparations()
    {
        // Outside the level screen the step shows nothing and subscribes to nothing.
        if (!IsLevelScreen()) return;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;
        Show();
    }

    protected override void Show()
    {
        // Hints are disabled while the pointer is shown and re-enabled in both Complete and
        // ClearForRestart.
        _pointer = utility.PointArrowToCell(1, 6, ObjectSide.UpperRight, ObjectFlipMode.Left, ObjectPositionMode.Far);
        LevelScreen.Instance.Level.field.disableHints = true;
        _tweenSequence = utility.PulseBrick(1, 6);
        base.Show();
        // The first mouse release completes the step.
        if (utility != null)
            utility.WaitForMouseUp(Complete);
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
        // A failure here restarts the tutorial at HamsterGemMatch.
        TutorialManager.Instance.StartStep<HamsterGemMatch>(UserTutorialData.EStory.MainStory);
    }

    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
            Object.Destroy(bubble);

        if (_pointer != null && _pointer.gameObject != null)
            Object.Destroy(_pointer.gameObject);

        LevelScreen.Instance.Level.field.disableHints = false;

        if (_tweenSequence != null)
            _tweenSequence.Kill(true);
    }

    /// <summary>
    /// Undoes what Show set up. This step never creates a bubble, so no bubble is closed.
    /// </summary>
    public override void Complete()
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        if (_pointer != null && _pointer.gameObject != null)
            Object.Destroy(_pointer.gameObject);

        LevelScreen.Instance.Level.field.disableHints = false;

        if (_tweenSequence != null)
            _tweenSequence.Kill(true);

        base.Complete();
    }
}

public class HamsterGemMatch : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    /// <summary>
    /// Holds the four single-brick pulses created in Show. ClearTweenSequences completes and kills
    /// each one.
    /// </summary>
    private System.Collections.Generic.List<Sequence> _tweenSequences = new System.Collections.Generic.List<Sequence>();
    public HamsterGemMatch(int levelId) : base(levelId, TutorialScene.Unknow) { }

    protected override void Init()
    {
        // saveStep is true, so this step, unlike CreatePolosatik, sets it.
        saveStep = true;

        var upperLeftSwapCell = new Cell(1, 1);
        var lowerRightSwapCell = new Cell(1, 2);
        // The target is the right swap cell (1,2). Both cells share row 1, which matches the
        // horizontal orientation passed to SwapArrows.
        var targetCell = new Cell(1, 2);
        _data = new MatchGemsData()
        {
            upperLeftSwapCell = upperLeftSwapCell,
            lowerRightSwapCell = lowerRightSwapCell,
            targetCell = targetCell,
            targetSide = ObjectSide.Left,
            bubbleSide = ObjectSide.LowerLeft,
            bubbleText = Localization.Instance.locale.tutorial.level.hamsterGemMatch,
            swapOrientation = ObjectOrientation.Horizontal
        };

        // Unlike BalloonStep, any level scene load is accepted without checking the level order.
        if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded)
        {
            Preparations();
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
            // Preparations waits for the start animation itself, so this handler does not need to.
            Preparations();
        }
    }

    private void Preparations()
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;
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
        TutorialManager.Instance.StartStep<HamsterGemMatch>(UserTutorialData.EStory.MainStory);
    }

    protected override void Show()
    {
        if (!IsLevelScreen()) return;
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
        
        LevelScreen.Instance.Level.field.disableHints = true;
        // One pulse for (1,1) and one for each of its neighbors (0,1), (1,2) and (2,1).
        _tweenSequences.Add(utility.PulseBrick(0, 1));
        _tweenSequences.Add(utility.PulseBrick(1, 1));
        _tweenSequences.Add(utility.PulseBrick(1, 2));
        _tweenSequences.Add(utility.PulseBrick(2, 1));
        base.Show();

        if (utility != null)
        {
            // The swap only clears the guidance, and the end of that turn completes the step.
            utility.WaitForSwap(Clear);
            utility.WaitForTurnEnd(Complete);
        }
    }

    /// <summary>
    /// Unlike the other steps, the visuals are torn down before RestartStep is called.
    /// </summary>
    private void ClearForRestart()
    {
        if (bubble != null)
            Object.Destroy(bubble);
        if (_swapArrows != null)
            Object.Destroy(_swapArrows);

        ClearTweenSequences();
        RestartStep();
    }

    private void ClearTweenSequences()
    {
        for(int i = 0; i < _tweenSequences.Count; i++)
        {
            if (_tweenSequences[i] != null)
                _tweenSequences[i].Kill(true);
        }
    }

    private void Clear()
    {
        if (_swapArrows != null && _swapArrows.gameObject != null)
            Object.Destroy(_swapArrows);

        if (bubble != null)
            bubble.Close();

        LevelScreen.Instance.Level.field.disableHints = false;
        ClearTweenSequences();
    }

    /// <summary>
    /// Swap arrows are hidden while any window is open and return when all windows close.
    /// </summary>
    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);
        if (_swapArrows != null)
            _swapArrows.SetActive(false);
    }

    protected override void OnAllWindowsClosed()
    {
        base.OnAllWindowsClosed();
        if (_swapArrows != null)
            _swapArrows.SetActive(true);
    }

    /// <summary>
    /// Clear runs again before the failure handler is detached and the base class finishes the
    /// step.
    /// </summary>
    public override void Complete()
    {
        Clear();
        LevelRoundFlow.LevelFailed -= OnLevelFailed;

        base.Complete();
    }
}
