using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SweetSugar.Scripts.Levels.LevelEditor.CellElements;
using Xunit;

/// <summary>
/// A level as the game plays it: the shipped catalogue and a player as LoadScene leaves them, the
/// Load scene's persistent objects, and the Level scene's objects (LevelScreen, FieldView,
/// FieldBGView, FieldViewHitArea, the pool of brick prefabs, the camera). LevelScreen's Awake
/// starts the round (LevelRoundFlow → LevelData.Load → LoadViews → MainLogic with UserInputLogic,
/// UserDecisionLogic and BoostLogic), and each frame MainBehavior drives LevelRoundFlow.OnEnterFrame.
/// </summary>
public sealed class Match3Level
{
    /// <summary>Pool prefabs the level views spawn by name (PFPoolManager), blank placeholders.</summary>
    private static readonly string[] PoolNames =
    {
        "line", "color_bomb", "garbage", "antiline", "bird", "pie", "rune", "swissknife", "transform_effect", "color_transform",
        "flashEffect", "bubble", "bubbleForBag", "flask_work", "Flask_trail", "caterpillar_road", "caterpillar_receiver", "MoneyBoxHitEffect",
        "balloon_anim", "balloon_anim_bubble",
    };

    /// <summary>
    /// The level screen the round runs on; Level and Field are read through it on every access
    /// rather than cached.
    /// </summary>
    public readonly LevelScreen Screen;
    /// <summary>
    /// Tests call its mouse delegates directly with pixel coordinates; Drag and Hammer turn a cell
    /// into pixels at 60 px per cell.
    /// </summary>
    public readonly FieldViewHitArea HitArea;

    public LevelData Level { get { return Screen.Level; } }
    public FieldData Field { get { return Level.field; } }
    /// <summary>
    /// Read by reflection from the LevelRoundFlow singleton on each access; Settle's stop condition
    /// checks for null first, so frames stop when no MainLogic is set.
    /// </summary>
    public MainLogic Logic { get { return (MainLogic)EngineHost.GetField(LevelRoundFlow.Instance, "_mainLogic"); } }

    /// <summary>
    /// seed goes to UnityEngine.Random.InitState, so the same seed gives the same random sequence;
    /// startBoosts are boost ids looked up in BoostLibrary. Order matters here: pool prefabs,
    /// resources, camera, canvas, field views and the static level settings must all exist before
    /// LevelScreen is created.
    /// </summary>
    public Match3Level(int levelId, int seed = 1, params int[] startBoosts)
    {
        // The Load-scene state comes first, as in the game, where the Level scene follows it.
        Boot();
        UnityEngine.Random.InitState(seed);
        var brickView = Prefab("brick_view", typeof(BrickView), typeof(Animator));
        // The brick view's controller gets idle, drop and blink states;
        // IdlePlayerIsShownAHintAfterTwoHintDelays looks for the blink state by name, so that test
        // needs it.
        brickView.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController().AddState("idle").AddState("drop").AddState("blink");
        var prefabs = new List<GameObject> { brickView, Prefab("BallisticGameObject", typeof(BallisticGameObject)) };
        foreach (var name in PoolNames)
            prefabs.Add(Art(name));
        // Walks every child Art gave the Flask_trail prefab (its Image and named parts) and gives
        // each a ParticleSystem.
        foreach (Transform trail in prefabs.Find(p => p.name == "Flask_trail").transform)
            trail.gameObject.AddComponent<ParticleSystem>(); // the comet's trails
        // Colours 1 to 6 with four kinds each make 24 prefabs, named like brick_3 or timer_bomb_6.
        for (var color = 1; color <= 6; color++)
            foreach (var kind in new[] { "brick_", "bomb_", "timer_bomb_", "sprawler_" })
                prefabs.Add(Art(kind + color));
        // level -1 registers the bare path and 0 to 6 register the path with that digit appended,
        // so "Level/shell_l" yields "Level/shell_l" plus "Level/shell_l0" to "Level/shell_l6",
        // eight blank arts per path.
        foreach (var path in ResourceNames)
            for (var level = -1; level <= 6; level++)
                EngineHost.RegisterResource(level < 0 ? path : path + level, Art(path));
        // The pool manager gets the whole prefab list in its private _prefabs field: the brick
        // view, the ballistic object, the named pool art and the 24 coloured bricks.
        EngineHost.CreateSceneObject("PFPoolManager", null, true, go => EngineHost.SetField(go.GetComponent<PFPoolManager>(), "_prefabs", prefabs), typeof(PFPoolManager));
        // Tagged MainCamera so that Camera.main finds it.
        EngineHost.CreateSceneObject("Main Camera", null, true, go => go.tag = "MainCamera", typeof(Camera));
        EngineHost.CreateSceneObject("LevelCanvas", typeof(RectTransform), typeof(Canvas));
        EngineHost.CreateSceneObject("FieldBGView", typeof(FieldBGView));
        EngineHost.CreateSceneObject("FieldView", typeof(FieldView));
        // Kept in a field so tests can feed input straight to its delegates.
        HitArea = EngineHost.CreateSceneObject<FieldViewHitArea>("FieldViewHitArea");
        // These statics are what LevelScreen starts the round with; they must be set before the
        // screen object below exists, as the level start window leaves them.
        LevelScreen.levelId = levelId;
        LevelScreen.startBoosts = startBoosts.Select(BoostLibrary.Instance.GetItem).ToList();
        // The callback wires the condition panel and the boost panel into the screen's private
        // fields, each panel holding its item prefab.
        Screen = EngineHost.CreateSceneObject("LevelScreen", null, true, go =>
        {
            var screen = go.GetComponent<LevelScreen>();
            EngineHost.SetField(screen, "_conditionPanel", Panel<ConditionPanel>(go, Prefab("ConditionPanelItem", typeof(ConditionPanelItem))));
            var boostItem = Prefab("BoostPanelItem", typeof(BoostPanelItem), typeof(Button));
            // The boost item's private _counter object gets a Text child.
            Prefab("Text", typeof(Text)).transform.SetParent(((GameObject)EngineHost.GetField(boostItem.GetComponent<BoostPanelItem>(), "_counter")).transform, false);
            var boostPanel = Panel<BoostPanel>(go, boostItem);
            EngineHost.SetField(boostPanel, "bagChild", EngineHost.CreateSceneObject("bagChild", boostPanel.transform, true, typeof(Animator)).transform); // the bag's animated part
            EngineHost.SetField(screen, "_boostPanel", boostPanel);
        }, typeof(RectTransform), typeof(LevelScreen)).GetComponent<LevelScreen>();
        // Runs the opening frames, so each test starts from a resting board with Moves already
        // found.
        Settle();
    }

    /// <summary>Resources the level views load by path ("...l" + level for the levelled ones), blank placeholders.</summary>
    private static readonly string[] ResourceNames =
    {
        "Level/color_bomb_hit", "Level/line_hit", "Level/generator", "Level/floor", "Level/chains", "Level/stone", "Level/brick_highlight",
        "Level/shell_l", "Level/shell_leaf_l", "Level/color_shell_c", "Level/trash_l", "level/Marker ", "level/star", "level/grass",
    };

    /// <summary>A blank piece of art: sprite, animator, and the parts the views look up by name.</summary>
    private static GameObject Art(string name)
    {
        // Every pool and resource art shares this shape: a sprite, an animator and a canvas group,
        // plus one Image child and eleven named children, all blank.
        var go = Prefab(name, typeof(SpriteRenderer), typeof(Animator), typeof(CanvasGroup));
        Prefab("Image", typeof(Image)).transform.SetParent(go.transform, false);
        foreach (var part in new[] { "splash", "gem", "blow", "fruit", "garbage", "shine", "bird_out", "bird_fly", "chains", "nut", "ball" })
        {
            var child = Prefab(part, typeof(SpriteRenderer), typeof(Animator));
            child.transform.SetParent(go.transform, false);
        }
        return go;
    }

    /// <summary>A level panel whose _prefab is the given item prefab.</summary>
    private static T Panel<T>(GameObject screen, GameObject item) where T : Component
    {
        // The panel is made a child of the screen, and its private _prefab is set to the item
        // prefab.
        return EngineHost.CreateSceneObject(typeof(T).Name, screen.transform, true, p => EngineHost.SetField(p.GetComponent<T>(), "_prefab", item), typeof(RectTransform), typeof(T)).GetComponent<T>();
    }

    public static GameObject Prefab(string name, params Type[] components)
    {
        var go = EngineHost.CreatePlaceholder<GameObject>(name);
        foreach (var t in components)
            go.AddComponent(t);
        // FillPlaceholders is called on the first listed component, or on the Transform when no
        // component is given, so the order of the types decides which component it is called on.
        EngineHost.FillPlaceholders(go.GetComponent(components.Length > 0 ? components[0] : typeof(Transform)));
        return go;
    }

    /// <summary>A goal's line in a window: its count, picture, divider and done/not-done marks.</summary>
    public static GameObject Condition(string name, params Type[] components)
    {
        var condition = Prefab(name, components);
        // The Text child gets a Text component; Image, Line, Fail and Complete each get an Image.
        foreach (var part in new[] { "Text", "Image", "Line", "Fail", "Complete" })
            Prefab(part, part == "Text" ? typeof(Text) : typeof(Image)).transform.SetParent(condition.transform, false);
        return condition;
    }

    /// <summary>The catalogue and a player as LoadScene leaves them, and the Load scene's persistent objects.</summary>
    public static void Boot()
    {
        TestCatalog.StartPlayer();
        // The mobile platform holds the out-of-turns, get-lives and bomb-explosion window prefabs;
        // tests later find these windows with FindObjectOfType after opening them.
        EngineHost.CreateSceneObject("WindowsManager", null, true, go =>
        {
            var platform = EngineHost.CreatePlaceholder<GameObject>("MobilePlatform").AddComponent<MobilePlatformWindowsManager>();
            EngineHost.SetField(platform, "_OutTurns", Prefab("OutTurns", typeof(MobileOutTurnsWindow)).transform);
            EngineHost.SetField(platform, "_GetLives", Prefab("GetLives", typeof(MobileGetLivesWindow)).transform);
            EngineHost.SetField(platform, "_BombExplosion", Prefab("BombExplosion", typeof(MobileBombExplosionWindow)).transform);
            EngineHost.FillPlaceholders(platform);
            EngineHost.SetField(go.GetComponent<WindowsManager>(), "_mobilePlatform", platform);
            // The goal lines the fail windows load are registered under UI/ paths, each built by
            // Condition with its count, picture, divider and marks.
            EngineHost.RegisterResource("UI/LevelFailConditionOutTurns", Condition("LevelFailConditionOutTurns"));
            EngineHost.RegisterResource("UI/LevelFailCondition", Condition("LevelFailCondition"));
            EngineHost.RegisterResource("UI/OutTurnsWindowBoost", Prefab("OutTurnsWindowBoost", typeof(Image)));
            EngineHost.SetField(go.GetComponent<WindowsManager>(), "_moneyBoxTurns", Prefab("MoneyBoxTurns", typeof(MoneyBoxTurnsWindow)).transform);
        }, typeof(WindowsManager));
        EngineHost.CreateSceneObject("Canvas", typeof(RectTransform), typeof(Canvas));
    }

    /// <summary>
    /// Both must hold: bricks resting on the field while the timeline manager still runs effects
    /// does not count as stable.
    /// </summary>
    public bool Stable { get { return Field.IsStable && Level.timeLineManager.IsStable; } }

    /// <summary>Runs frames until the field and timeline rest (or the round ends).</summary>
    public void Settle(int maxFrames = 3000)
    {
        EngineHost.RunFrames(2);
        // Two fixed frames before each wait let work queued by the last input begin before Stable
        // is tested; the second round catches effects that start only after the first rest. Each
        // wait also stops when the round ends or pauses, for example for the out-of-turns window.
        // Each wait gives up after maxFrames frames; its result is ignored, so a level that never
        // rests just leaves Settle at the limit.
        EngineHost.RunUntil(() => Logic == null || Logic.isFinished || Logic.IsPaused() || Stable, maxFrames);
        EngineHost.RunFrames(2);
        EngineHost.RunUntil(() => Logic == null || Logic.isFinished || Logic.IsPaused() || Stable, maxFrames);
    }

    /// <summary>A press on one cell and a drag onto its neighbour, as FieldViewHitArea reports them (60-px cells), then frames until rest.</summary>
    public void Drag(CellData from, CellData to)
    {
        // Cell (row, col) maps to x = col * 60 and y = row * 60, so cell (4, 2) is pressed at
        // (120, 240); down, drag and up are sent with no frames between them.
        HitArea.mouseDownDelegate(from.col * 60, from.row * 60);
        HitArea.mouseDragDelegate(to.col * 60, to.row * 60);
        HitArea.mouseUpDelegate(to.col * 60, to.row * 60);
        Settle();
    }

    /// <summary>
    /// Read live from the swap search manager, so it reflects the board as it stands after the last
    /// Settle.
    /// </summary>
    public List<MoveData> Moves { get { return Field.swapManager.swapSearchManager.AvailableMoves; } }

    public CellData Cell(int row, int col)
    {
        return Field.GetCell(row, col, true);
    }

    /// <summary>The error and exception lines logged so far.</summary>
    public static List<string> Errors()
    {
        // Only Exception and Error entries count; each joins the message and the stack trace with
        // a newline, so substring checks can match either.
        return EngineHost.Logs.Where(e => e.Type == LogType.Exception || e.Type == LogType.Error).Select(e => e.Message + "\n" + e.StackTrace).ToList();
    }
}

/// <summary>
/// Catalogue levels played as the player plays them: drags on the field's hit area, boosts from
/// the boost panel, start boosts from the level start, the out-of-turns window.
/// </summary>
[Collection("Engine")]
public class Match3Tests : IDisposable
{
    /// <summary>
    /// The round is cleared only when a level screen exists and MainLogic is set, so tests that
    /// only Boot skip it; TestCatalog.Finish runs after every test.
    /// </summary>
    public void Dispose()
    {
        if (LevelScreen.Instance != null && EngineHost.GetField(LevelRoundFlow.Instance, "_mainLogic") != null)
            LevelRoundFlow.Instance.Clear();
        TestCatalog.Finish();
    }

    /// <summary>Drags the best move (most cells) or the least one, until the round ends or stops for a window.</summary>
    private static void PlayOut(Match3Level m, bool best, int maxMoves = 60)
    {
        // Stops at maxMoves, when the round finishes, or when it pauses for a window.
        for (var n = 0; n < maxMoves && !m.Logic.isFinished && !m.Logic.IsPaused(); n++)
        {
            // best takes the move with the most cells, otherwise the one with the fewest; ties go
            // to the earlier move in Moves, because OrderBy is stable. An empty Moves list makes
            // First throw and fails the test.
            var move = best ? m.Moves.OrderByDescending(x => x.cells.Count).First() : m.Moves.OrderBy(x => x.cells.Count).First();
            m.Drag(move.primarySwapCell, move.secondarySwapCell);
        }
    }

    [Fact]
    public void DraggedMatchesBlowRefillCountTurnsAndWinTheLevel()
    {
        var m = new Match3Level(1);
        // Level 1 with the default seed offers a four-cell move right after loading.
        var move = m.Moves.First(x => x.cells.Count == 4);
        m.Drag(move.primarySwapCell, move.secondarySwapCell);

        // One move takes the turns from 20 to 19; RewindBoostRestoresTheBoardAndGivesTheTurnBack
        // shows the same count of 20 coming back.
        Assert.Equal(19, m.Level.LeftTurnCount);
        Assert.True(m.Level.TotalBrickBlow >= 3 && m.Level.Score > 0);
        // After the blow and the refill, every enabled non-empty cell holds a brick again.
        Assert.All(m.Field.cells.Where(c => c.isEnabled && !c.isEmpty), c => Assert.NotNull(c.fixedBrick));

        // Best moves for up to 60 turns must win the level with every goal done.
        PlayOut(m, true);
        Assert.True(m.Logic.isFinished && m.Logic.isSuccess);
        Assert.All(m.Level.ConditionList, c => Assert.True(c.IsDone));
        // Only errors whose text contains WindowsManager.Show are allowed; any other logged error
        // fails the test.
        Assert.DoesNotContain(Match3Level.Errors(), e => !e.Contains("WindowsManager.Show"));
    }

    [Fact]
    public void OutOfTurnsOpensItsWindowAndClosingItLosesTheLevel()
    {
        var m = new Match3Level(2);
        // Level 2 played with its smallest moves runs out of turns; the round then pauses for the
        // out-of-turns window rather than finishing.
        PlayOut(m, false);

        Assert.Equal(0, m.Level.LeftTurnCount);
        Assert.Equal(RestrictionType.TURN, m.Level.FailedRestrictionType);
        Assert.True(m.Logic.IsPaused() && !m.Logic.isFinished);
        var window = UnityEngine.Object.FindObjectOfType<MobileOutTurnsWindow>();
        ((Button)EngineHost.GetField(window, "_closeButton")).onClick.Invoke();
        // 120 frames give the window's close and the fail flow time to end the round as lost.
        EngineHost.RunFrames(120);
        Assert.True(m.Logic.isFinished && !m.Logic.isSuccess);
    }

    [Fact]
    public void LivesWindowBuysTheMissingLivesWithCrystals()
    {
        // No level is built: Boot alone sets up the player and the WindowsManager the lives window
        // needs.
        Match3Level.Boot();
        var user = UserData.Instance;
        user.lives.ChangeCount(-2);
        var (crystals, paws) = (user.money.GetCount(TestCatalog.Crystal), user.money.GetCount(TestCatalog.Paw));
        // Two lives are missing, so the price is twice the first point price; for example, a point
        // price of 30 would make 60. The starting crystals must cover it.
        var price = 2 * SettingsLibrary.Instance.client.health.pointPrice[0].Count;
        Assert.True(crystals >= price);

        WindowsManager.Instance.GetLivesWindow();
        ((Button)EngineHost.GetField(UnityEngine.Object.FindObjectOfType<MobileGetLivesWindow>(), "_buyBtn")).onClick.Invoke();

        // Lives refill to full, the price comes out of crystals, and paws are left untouched.
        Assert.True(user.lives.IsFull());
        Assert.Equal(crystals - price, user.money.GetCount(TestCatalog.Crystal));
        Assert.Equal(paws, user.money.GetCount(TestCatalog.Paw));
    }

    /// <summary>Clicks a level boost as the boost panel does.</summary>
    private static void UseBoost(Match3Level m, int id)
    {
        // Goes through LevelScreen.ProcessBoostItemClick, the same entry the boost panel uses,
        // then settles.
        m.Screen.ProcessBoostItemClick(BoostLibrary.Instance.GetItem(id));
        m.Settle();
    }

    /// <summary>A hammer bought and struck on one cell, then frames until rest.</summary>
    private static void Hammer(Match3Level m, CellData cell)
    {
        // Boost 12 is the hammer; one is added first because using it spends it, which is why
        // ColourGoalCountsItsColourAndTheHammerPeelsAShell expects none left. The strike is a
        // mouse up alone on the cell, with no down or drag.
        UserData.Instance.boost.AddBoost(12, 1);
        UseBoost(m, 12);
        m.HitArea.mouseUpDelegate(cell.col * 60, cell.row * 60);
        m.Settle();
    }

    [Fact]
    public void SwappedColourBombBlowsEveryBrickOfTheOtherColour()
    {
        var m = new Match3Level(2);
        // With level 2 and the default seed, cell (3, 5) holds a colour bomb and its left
        // neighbour a brick whose colour is counted.
        var bomb = m.Cell(3, 5);
        var other = m.Cell(3, 4);
        var color = other.fixedBrick.color;
        // Only simple bricks of that colour are counted, so specials of the same colour do not
        // raise the expected number.
        var ofColor = m.Field.cells.Count(c => c.fixedBrick != null && c.fixedBrick.color == color && c.fixedBrick.State is SimpleBrickState);
        Assert.IsType<ColorBombBrickState>(bomb.fixedBrick.State);

        m.Drag(bomb, other);
        // Level 2 starts with 25 turns, and the bomb swap takes one.
        Assert.Equal(24, m.Level.LeftTurnCount);
        // brickBlows is indexed by colour id; ">=" allows for more bricks of that colour blown by
        // later cascades.
        Assert.True(m.Level.brickBlows[color.id] >= ofColor);
        Assert.DoesNotContain(m.Field.cells, c => c.fixedBrick != null && c.fixedBrick.State is ColorBombBrickState);
    }

    [Fact]
    public void GloveBoostSwapsWithoutAMatchOrATurnAndSpendsTheBoost()
    {
        var m = new Match3Level(2);
        var a = m.Cell(0, 0);
        var b = m.Cell(0, 1);
        var (brickA, brickB) = (a.fixedBrick, b.fixedBrick);
        // Boost 7 is the glove. The drag on the two top-left bricks swaps them without taking a
        // turn (25 stays 25) and spends the boost. If the swap happens to make a match, the bricks
        // blow instead, so either b's brick sits in a or something blew.
        UseBoost(m, 7);
        m.Drag(a, b);

        Assert.Equal(25, m.Level.LeftTurnCount);
        Assert.Equal(0, UserData.Instance.boost.GetCount(7));
        Assert.True(a.fixedBrick == brickB || m.Level.TotalBrickBlow > 0);
    }

    [Fact]
    public void GloveTappedOnOneCellWaitsForTheNextDrag()
    {
        var m = new Match3Level(2);
        var tapped = m.Cell(0, 0);
        var (a, b) = (m.Cell(5, 1), m.Cell(5, 2));
        var (brickTapped, brickB) = (tapped.fixedBrick, b.fixedBrick);
        UseBoost(m, 7);
        // With the glove active, a press and release on pixel (0, 0), which is cell (0, 0), must
        // leave that brick in place; the glove then applies to the next drag on row 5.
        m.HitArea.mouseDownDelegate(0, 0);
        m.HitArea.mouseUpDelegate(0, 0);
        m.Drag(a, b);

        Assert.Same(brickTapped, tapped.fixedBrick);
        Assert.True(a.fixedBrick == brickB || m.Level.TotalBrickBlow > 0);
    }

    [Fact]
    public void DartsKeepTheirCellsLockedUntilEachDartLands()
    {
        var m = new Match3Level(2);
        // Called straight on the boost manager, which skips the boost panel and the player's
        // stock.
        m.Level.boostManager.ProcessDarts(); // the darts boost's action (BoostLogic)
        EngineHost.RunSeconds(0.5f); // the darts fly at 0.2 s and land 320, 400 and 500 ms later
        // The darts fly at 0.2 s and the first lands 320 ms later, at 0.52 s; at 0.5 s none has
        // landed, so each dart still holds a fall lock on its cell, one cell per dart.
        Assert.Equal(SettingsLibrary.Instance.client.dartsNum, m.Field.cells.Count(c => c.fallLockCount > 0));
    }

    [Fact]
    public void TapAfterADragSwapSelectsTheTappedCell()
    {
        var m = new Match3Level(2);
        var move = m.Moves.First();
        m.Drag(move.primarySwapCell, move.secondarySwapCell);
        // The tapped cell must hold a brick, and both the brick and the cell must allow a swap, so
        // the tap selects it rather than being ignored.
        var cell = m.Field.cells.First(c => c.isEnabled && c.fixedBrick != null && c.fixedBrick.AllowsSwap && c.AllowsSwap);
        m.HitArea.mouseDownDelegate(cell.col * 60, cell.row * 60);
        m.HitArea.mouseUpDelegate(cell.col * 60, cell.row * 60);
        // The tap must register as UserInputLogic's click source, which is read by reflection.
        Assert.Same(cell, EngineHost.GetField(m.Logic.UserInputLogic, "clickSourceCell"));
    }

    [Fact]
    public void FogMovedToAnotherCellFreesTheCellItLeft()
    {
        var m = new Match3Level(1);
        var (from, to) = (m.Cell(0, 0), m.Cell(0, 1));
        var fog = new FogCED();
        // The fog element is built by hand with parameter id 10, then added to the cell.
        fog.Init(from, m.Field, new CEDParamStruct { id = 10 });
        from.AddElement(fog);
        to.TransferElementFrom(from, typeof(FogCED)); // as the rotator moves fog where no brick arrives
        // After the transfer, the cell the fog left stops blocking bricks and the new cell blocks
        // them.
        Assert.False(from.blocksBricks);
        Assert.True(to.blocksBricks);
    }

    [Fact]
    public void StartBoostsAddTurnsAndPlaceTheirBricks()
    {
        // Level 1, default seed, start boosts 1 and 8: its 20 turns plus five from the boosts make
        // 25, and a colour bomb is on the board.
        var m = new Match3Level(1, 1, 1, 8);
        Assert.Equal(25, m.Level.LeftTurnCount);
        Assert.Contains(m.Field.cells, c => c.fixedBrick != null && c.fixedBrick.State is ColorBombBrickState);
    }

    [Fact]
    public void RewindBoostRestoresTheBoardAndGivesTheTurnBack()
    {
        var m = new Match3Level(1);
        // The board is recorded as one colour id per cell, with 0 for a cell without a brick.
        var before = m.Field.cells.Select(c => c.fixedBrick == null ? 0 : c.fixedBrick.color.id).ToList();
        var move = m.Moves.First();
        m.Drag(move.primarySwapCell, move.secondarySwapCell);
        Assert.Equal(19, m.Level.LeftTurnCount);

        UserData.Instance.boost.AddBoost(25, 1);
        UseBoost(m, 25);
        // Boost 25 undoes the move: turns go back to 20 and the colour list matches the recorded
        // one cell for cell.
        Assert.Equal(20, m.Level.LeftTurnCount);
        Assert.Equal(before, m.Field.cells.Select(c => c.fixedBrick == null ? 0 : c.fixedBrick.color.id).ToList());
    }

    [Fact]
    public void ColourGoalCountsItsColourAndTheHammerPeelsAShell()
    {
        // Level 7 with seed 3; six best moves must blow some of the goal's colour.
        var m = new Match3Level(7, 3);
        PlayOut(m, true, 6);
        var goal = m.Level.ConditionList.OfType<ColorConditionData>().Single();
        Assert.True(goal.currentCount > 0);
        // The goal's count must equal brickBlows for its colour id, so it counts every brick of
        // that colour blown.
        Assert.Equal(m.Level.brickBlows[goal.Color.id], goal.currentCount);

        var shellCell = m.Field.cells.First(c => c.elements.Any(e => e is ShellCED));
        var shell = shellCell.elements.OfType<ShellCED>().Single();
        var layers = shell.level;
        Hammer(m, shellCell);
        // A shell with several layers loses one; a single-layer shell leaves the cell.
        Assert.True(layers > 1 ? shell.level == layers - 1 : !shellCell.elements.Contains(shell));
        Assert.Equal(0, UserData.Instance.boost.GetCount(12));
    }

    [Fact]
    public void TimerBombBlownByTheHammerCountsTheTimerBombGoal()
    {
        var m = new Match3Level(4);
        // The Single and First calls below fail the test if level 4 has no timer-bomb goal or no
        // timer bomb after three moves.
        PlayOut(m, false, 3); // the generator drops its first bomb
        var goal = m.Level.ConditionList.OfType<TimerBombConditionData>().Single();
        var bombCell = m.Field.cells.First(c => c.fixedBrick != null && c.fixedBrick.isTimerBomb);
        Hammer(m, bombCell);

        // The hammered bomb counts once toward the timer-bomb goal, with no error logged.
        Assert.Equal(1, goal.currentCount);
        Assert.Empty(Match3Level.Errors());

        // The goal done, the seconds left are spent on special bricks.
        while (!goal.IsDone && !m.Logic.isFinished)
        {
            PlayOut(m, false, 1);
            var bomb = m.Field.cells.FirstOrDefault(c => c.fixedBrick != null && c.fixedBrick.isTimerBomb);
            if (bomb != null)
                Hammer(m, bomb);
        }
        // Up to 6000 frames for the remaining time to be spent; the level must win with LeftTime
        // at 0.
        EngineHost.RunUntil(() => m.Logic.isFinished, 6000);
        Assert.True(m.Logic.isSuccess);
        Assert.Equal(0, m.Level.LeftTime);
    }

    [Fact]
    public void IdlePlayerIsShownAHintAfterTwoHintDelays()
    {
        var m = new Match3Level(1);
        // Reads each brick view's Animator, whose controller has the blink state added in
        // Match3Level.
        Func<bool> blinking = () => m.Field.cells.Any(c => c.fixedBrick != null && ((Component)c.fixedBrick.listener).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("blink"));
        // hintDelay is in milliseconds: a delay of 5000 gives 5000 * 2 / 1000 - 1 = 9 s with no
        // blink, then 1.5 s later, at 10.5 s, some brick must blink.
        EngineHost.RunSeconds(UserInputLogic.hintDelay * 2 / 1000f - 1);
        Assert.False(blinking());
        EngineHost.RunSeconds(1.5f);
        Assert.True(blinking());
    }

    /// <summary>
    /// Recolours the board (BrickData.ChangeColor) so nothing matches, then paints the given cells
    /// in colour 1; returns that colour.
    /// </summary>
    private static ColorLibItem Paint(Match3Level m, params (int row, int col)[] cells)
    {
        var colors = m.Level.LibItem.Colors;
        // colors[(row + 2 * col) % 3] gives row neighbours colours two apart mod 3 and column
        // neighbours one apart, so no two neighbours share a colour: (0,0) gets 0, (0,1) gets 2
        // and (1,0) gets 1.
        foreach (var c in m.Field.cells.Where(c => c.fixedBrick != null))
            c.fixedBrick.ChangeColor(colors[(c.row + 2 * c.col) % 3]);
        // The given cells then take colour 0, set up so a single swap lines them up.
        foreach (var (row, col) in cells)
            m.Cell(row, col).fixedBrick.ChangeColor(colors[0]);
        return colors[0];
    }

    [Theory]
    [InlineData(typeof(LineBrickState), 0, 1, 3)]        // four in a row
    [InlineData(typeof(ColorBombBrickState), 0, 1, 3, 4)] // five in a row
    public void RowMatchesOfFourAndFiveLeaveTheirSpecialAtTheSwap(Type special, params int[] rowCols)
    {
        var m = new Match3Level(1);
        // Row 5's listed columns and cell (4, 2) are painted colour 0: columns 0, 1 and 3 for four
        // in a row, plus column 4 for five.
        Paint(m, rowCols.Select(c => (5, c)).Append((4, 2)).ToArray());
        // Dragging (4, 2) down onto (5, 2) puts colour 0 at column 2 of row 5, joining the painted
        // cells; the special must appear at (5, 2), the swap's target.
        m.Drag(m.Cell(4, 2), m.Cell(5, 2));
        Assert.IsType(special, m.Cell(5, 2).fixedBrick.State);
    }

    /// <summary>A blank LevelStartWindow prefab: its boost and goal prefabs and the children its Load finds by name.</summary>
    private static Transform LevelStartPrefab()
    {
        var window = Match3Level.Prefab("LevelStartWindow", typeof(LevelStartWindow)).GetComponent<LevelStartWindow>();
        var boost = Match3Level.Prefab("LevelStartBoost", typeof(LevelStartBoostItem), typeof(CanvasGroup));
        // The start boost item's private _counter object gets a Text child.
        Match3Level.Prefab("Text", typeof(Text)).transform.SetParent(((GameObject)EngineHost.GetField(boost.GetComponent<LevelStartBoostItem>(), "_counter")).transform, false);
        EngineHost.SetField(window, "_levelStartBoostPrefab", boost.GetComponent<LevelStartBoostItem>());
        EngineHost.SetField(window, "_levelStartConditionPrefab", Match3Level.Condition("LevelStartCondition", typeof(CanvasGroup)));
        // The boosts place and the conditions place are read back from the window's private fields
        // and given the children its Load looks up by name.
        Match3Level.Prefab("LayoutGroup", typeof(RectTransform)).transform.SetParent((Transform)EngineHost.GetField(window, "_boostsPlace"), false);
        Match3Level.Prefab("Background", typeof(Image)).transform.SetParent((Transform)EngineHost.GetField(window, "_conditionsPlace"), false);
        return window.transform;
    }

    [Fact]
    public void LevelStartWindowOpensForEveryLevelAndStartsWithTheChosenBoost()
    {
        Match3Level.Boot();
        EngineHost.SetField(WindowsManager.Instance, "_levelStart", LevelStartPrefab());
        // Every catalogue level's start window is opened and closed immediately; its boost list
        // must have as many entries as the level's StartBoostList, and no error may be logged.
        foreach (var level in LevelLibrary.Instance.itemsDict.Values.Cast<LevelLibItem>())
        {
            var window = WindowsManager.Instance.ShowLevelStartWindow(level.id);
            Assert.Equal(level.StartBoostList.Count, ((List<GameObject>)EngineHost.GetField(window, "_boosts")).Count);
            window.CloseImmediately();
        }
        Assert.Empty(Match3Level.Errors());

        // One colour bomb in stock; level 2's window then shows one boost, the bomb, which Single
        // requires.
        UserData.Instance.boost.AddBoost(BoostLibrary.ID_COLOR_BOMB, 1);
        var start = WindowsManager.Instance.ShowLevelStartWindow(2);
        var bomb = ((List<GameObject>)EngineHost.GetField(start, "_boosts")).Single().GetComponent<LevelStartBoostItem>();
        ((Button)EngineHost.GetField(bomb, "_button")).onClick.Invoke();
        ((Button)EngineHost.GetField(start, "_startBtn")).onClick.Invoke();
        // Two frames let the start button's flow set LevelScreen's static level id and start
        // boosts.
        EngineHost.RunFrames(2);

        Assert.Equal(2, LevelScreen.levelId);
        Assert.Equal(new[] { BoostLibrary.ID_COLOR_BOMB }, LevelScreen.startBoosts.Select(b => b.id));
        // Choosing the bomb and starting spends it from the player's stock.
        Assert.Equal(0, UserData.Instance.boost.GetCount(BoostLibrary.ID_COLOR_BOMB));
    }

    [Fact]
    public void OutOfTurnsAndTimerBombWindowsSellTheirOffers()
    {
        var m = new Match3Level(2);
        var crystals = UserData.Instance.money.GetCount(TestCatalog.Crystal);
        // 60 + 90 + 60 = 210 crystals are added; after the three buys the balance is back at the
        // starting count, so together the offers cost exactly that.
        UserData.Instance.money.AddCount(TestCatalog.Crystal, 60 + 90 + 60);
        Func<int> bombs = () => m.Field.cells.Count(c => c.fixedBrick != null && c.fixedBrick.State is ColorBombBrickState);
        var before = bombs();
        var results = new List<(bool, int)>();
        Action<bool, int> callback = (ok, turns) => results.Add((ok, turns));

        // Three times out of turns: five turns, then five turns and a colour bomb; then a timer bomb goes off.
        WindowsManager.Instance.ShowOutTurnsWindow(m.Level, callback);
        ((Button)EngineHost.GetField(WindowsManager.Instance.GetLasOpened(), "_buyButton")).onClick.Invoke();
        WindowsManager.Instance.ShowOutTurnsWindow(m.Level, callback);
        ((Button)EngineHost.GetField(WindowsManager.Instance.GetLasOpened(), "_buyButton")).onClick.Invoke();
        WindowsManager.Instance.ShowBombExplosionWindow(m.Level, callback);
        ((Button)EngineHost.GetField(WindowsManager.Instance.GetLasOpened(), "_buyButton")).onClick.Invoke();
        // Two frames let the bought colour bomb reach the board before it is counted.
        EngineHost.RunFrames(2);

        // Each buy reports success: five turns for each out-of-turns offer and none for the
        // timer-bomb offer.
        Assert.Equal(new[] { (true, 5), (true, 5), (true, 0) }, results);
        Assert.Equal(crystals, UserData.Instance.money.GetCount(TestCatalog.Crystal));
        // One more colour bomb is on the board, from the second out-of-turns offer.
        Assert.Equal(before + 1, bombs());
        Assert.Empty(Match3Level.Errors());
    }

    [Fact]
    public void LineAndBombSwappedInTheTopRowBlowAndTheLevelGoesOn()
    {
        var m = new Match3Level(1);
        Paint(m); // then a line and a bomb side by side, as the admin's debug keys make them (UserInputLogic)
        ((SimpleBrickState)m.Cell(0, 2).fixedBrick.State).TransformToHorLine();
        ((SimpleBrickState)m.Cell(0, 3).fixedBrick.State).TransformToBomb();
        // Dragging the bomb at (0, 3) onto the line at (0, 2) combines them in the top row.
        m.Drag(m.Cell(0, 3), m.Cell(0, 2));

        Assert.True(m.Stable);
        Assert.Equal(19, m.Level.TurnsLeft); // one turn taken (the count before the final effects, if the swap won the level)
        // Neither special may be left anywhere on the board after the combination.
        Assert.DoesNotContain(m.Field.cells, c => c.fixedBrick != null && (c.fixedBrick.State is LineBrickState || c.fixedBrick.State is BombBrickState));
        Assert.Empty(Match3Level.Errors());
    }

    [Fact]
    public void ABoardLeftWithoutMovesIsShuffled()
    {
        var m = new Match3Level(5);
        UseBoost(m, 7);
        // A glove drag from pixel (0, 0) to (60, 0), which is cell (0, 0) onto (0, 1), with no
        // frames run before the recolour.
        m.HitArea.mouseDownDelegate(0, 0);
        m.HitArea.mouseDragDelegate(60, 0);
        m.HitArea.mouseUpDelegate(60, 0);
        var colors = m.Level.LibItem.Colors;
        foreach (var c in m.Field.cells.Where(c => c.fixedBrick != null))
            c.fixedBrick.ChangeColor(colors[c.row % 2 * 2 + c.col % 2]); // tiles of four colours: no swap makes a match
        m.Settle();

        // Settle finds no moves, so the end-turn manager shuffles exactly once, moves become
        // available, and no restriction has failed (-1).
        Assert.Equal(1, m.Level.endTurnManager.shufflesCount);
        Assert.NotEmpty(m.Moves);
        Assert.Equal(-1, m.Level.FailedRestrictionType);
    }
}
