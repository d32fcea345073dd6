using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A level as the game runs it: the shipped catalogue, the Load scene's persistent objects,
/// LevelData + MainLogic with the input, decision and boost logic LevelRoundFlow.LoadLogic gives
/// it, and MainLogic.Update each frame as LevelRoundFlow.OnEnterFrame calls it.
/// </summary>
public sealed class Match3Level
{
    public const int Frame = 16;

    public readonly LevelData Level;
    public readonly MainLogic Logic;
    public readonly FieldViewHitArea HitArea;

    public FieldData Field { get { return Level.field; } }

    public Match3Level(int levelId, int seed = 1, List<BoostLibItem> startBoosts = null)
    {
        Boot();
        UnityEngine.Random.InitState(seed);
        HitArea = EngineHost.CreateSceneObject<FieldViewHitArea>("FieldViewHitArea");
        Level = new LevelData();
        Level.Init();
        var libItem = LevelLibrary.Instance.GetItem(levelId);
        Level.SetStartBoost(startBoosts);
        Level.SetConditions(libItem);
        Level.Load(libItem);
        Logic = new MainLogic(Level);
        Logic.SetLogic(new UserInputLogic(Logic, Level, HitArea, null, new BrickHighlighter(HitArea.transform)),
            new UserDecisionLogic(Logic), new BoostLogic(Level, Logic, HitArea));
        Logic.Start();
    }

    /// <summary>The catalogue and a player as LoadScene leaves them, and the Load scene's persistent objects.</summary>
    public static void Boot()
    {
        TestCatalog.StartPlayer(Catalogue());
        EngineHost.CreateSceneObject("AudioManager", null, true, go =>
        {
            foreach (var f in new[] { "musicSourceObject", "soundSourceObject", "specialSoundSourceObject" })
                EngineHost.SetField(go.GetComponent<AudioManager>(), f, EngineHost.CreateSceneObject(f, go.transform, true, typeof(AudioSource)));
        }, typeof(AudioManager));
        EngineHost.CreateSceneObject("WindowsManager", typeof(WindowsManager));
        EngineHost.CreateSceneObject("Canvas", typeof(Canvas));
    }

    /// <summary>The shipped catalogue (src/StreamingAssets/Library_en.json).</summary>
    public static string Catalogue([System.Runtime.CompilerServices.CallerFilePath] string here = "")
    {
        return System.IO.File.ReadAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(here), "..", "..", "src", "StreamingAssets", "Library_en.json"));
    }

    public void Tick(int frames = 1)
    {
        for (var i = 0; i < frames; i++)
            Logic.Update(Frame);
    }

    /// <summary>Ticks until the field and timeline are stable (or the level is finished).</summary>
    public void Settle(int maxFrames = 3000)
    {
        for (var i = 0; i < maxFrames && !(Logic.isFinished || Stable); i++)
            Tick();
        Tick();
        for (var i = 0; i < maxFrames && !(Logic.isFinished || Stable); i++)
            Tick();
    }

    public bool Stable { get { return Field.IsStable && Level.timeLineManager.IsStable; } }

    /// <summary>A press on one cell and a drag onto its neighbour, as FieldViewHitArea reports them (60-px cells).</summary>
    public void Drag(int row, int col, int toRow, int toCol)
    {
        HitArea.mouseDownDelegate(col * 60, row * 60);
        HitArea.mouseDragDelegate(toCol * 60, toRow * 60);
        HitArea.mouseUpDelegate(toCol * 60, toRow * 60);
    }

    public CellData Cell(int row, int col)
    {
        return Field.GetCell(row, col, true);
    }
}

[Collection("Engine")]
public class Match3Tests : IDisposable
{
    public void Dispose()
    {
        EngineHost.Reset();
    }

    [Fact]
    public void ScratchScene()
    {
        Match3Level.Boot();
        EngineHost.CreateSceneObject("LevelCanvas", typeof(Canvas));
        EngineHost.CreateSceneObject("FieldBGView", typeof(FieldBGView));
        EngineHost.CreateSceneObject("FieldView", typeof(FieldView));
        EngineHost.CreateSceneObject("FieldViewHitArea", typeof(FieldViewHitArea));
        LevelScreen.levelId = 1;
        EngineHost.CreateSceneObject("LevelScreen", typeof(LevelScreen));
        EngineHost.RunFrames(300);
        var lvl = LevelScreen.Instance.Level;
        foreach (var e in EngineHost.Logs) if (e.Type != LogType.Log) Console.WriteLine("LOG " + e + " " + e.StackTrace);
        var ml = (MainLogic)TestCatalog.Get(LevelRoundFlow.Instance, "_mainLogic");
        Console.WriteLine("ML " + (ml != null) + " turns " + lvl.LeftTurnCount + " stable " + lvl.field.IsStable + " moves " + lvl.field.swapManager.swapSearchManager.AvailableMoves.Count);
        var hit = UnityEngine.Object.FindObjectOfType<FieldViewHitArea>();
        var mv = lvl.field.swapManager.swapSearchManager.AvailableMoves[0];
        Console.WriteLine("move " + mv.primarySwapCell.row + "," + mv.primarySwapCell.col + " -> " + mv.secondarySwapCell.row + "," + mv.secondarySwapCell.col + " type " + mv.type);
        hit.mouseDownDelegate(mv.primarySwapCell.col * 60, mv.primarySwapCell.row * 60);
        hit.mouseDragDelegate(mv.secondarySwapCell.col * 60, mv.secondarySwapCell.row * 60);
        hit.mouseUpDelegate(mv.secondarySwapCell.col * 60, mv.secondarySwapCell.row * 60);
        EngineHost.RunFrames(300);
        foreach (var e in EngineHost.Logs) if (e.Type != LogType.Log) Console.WriteLine("LOG " + e + " " + e.StackTrace);
        Console.WriteLine("after turns " + lvl.LeftTurnCount + " passed " + lvl.turnsPassed + " score " + lvl.Score + " stable " + lvl.field.IsStable);
        Assert.True(lvl.field.IsStable);
    }

    [Fact]
    public void Scratch()
    {
        var m = new Match3Level(1);
        m.Settle();
        var moves = m.Field.swapManager.swapSearchManager.AvailableMoves;
        Assert.NotEmpty(moves);
        Assert.True(m.Stable);
    }
}
