using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The bots play catalogue levels headless through BotGameMainFlow (driven by MainBehavior's
/// updateDelegate), and the balancing tool starts them from its inputs.
/// </summary>
[Collection("Engine")]
public class BotTests : IDisposable
{
    public BotTests()
    {
        Match3Level.Boot();
        UnityEngine.Random.InitState(7);
    }

    public void Dispose()
    {
        TestCatalog.Finish();
    }

    [Theory]
    [InlineData(typeof(BotAILogic), 1)]
    [InlineData(typeof(BotAI2Logic), 1)]
    [InlineData(typeof(BotAI3Logic), 1)]
    [InlineData(typeof(BotAILogic), 4)] // timer bombs: their goal, or a bomb going off
    public void BotPlaysALevelForItsIterations(Type bot, int levelId)
    {
        LuckManager.SetCheckpoints("-default-"); // the game's default: luck from the level's rules
        List<BotResult> results = null;
        LevelLibItem played = null;
        BotGameMainFlow.Instance.Load(levelId, -1, 0, 3, (r, level) => { results = r; played = level; }, null, bot);
        BotGameMainFlow.Instance.Start();
        Assert.True(EngineHost.RunUntil(() => results != null, 2000));

        Assert.Equal(levelId, played.id);
        Assert.Equal(3, results.Count);
        Assert.Contains(results, r => r.isWin);
        foreach (var r in results)
        {
            Assert.True(r.points > 0 && r.gemsDestroy.Count > 0);
            Assert.True(r.isWin ? r.turnWon > 0 && r.turnWon <= played.RestrictionCount + 1 : r.failReason == RestrictionType.BOMB || r.turnFailed == played.RestrictionCount && r.failReason == RestrictionType.TURN);
        }
        // The next level draws its luck from its own rules, not from this one's.
        Assert.Equal("-default-", typeof(LuckManager).GetField("CheckpointsString", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
    }

    [Fact]
    public void BalancingToolRunsTheBotOnItsInputsAndShowsTheResults()
    {
        var scene = EngineHost.CreateSceneObject("BotScene", typeof(AdvencedBotScene)).GetComponent<AdvencedBotScene>();
        ((InputField)EngineHost.GetField(scene, "_levelIdsInput")).text = "1,7";
        ((InputField)EngineHost.GetField(scene, "_iterationsInput")).text = "2";
        EngineHost.RunFrames(1);
        ((Button)EngineHost.GetField(scene, "_startButton")).onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => (bool)EngineHost.GetField(scene, "botDone"), 4000));

        Assert.Equal("2/2", ((Text)EngineHost.GetField(scene, "_resultNavigatorText")).text);
        Assert.Contains("id 7", ((Text)EngineHost.GetField(scene, "_resultText")).text);
        ((Button)EngineHost.GetField(scene, "_prevResultButton")).onClick.Invoke();
        Assert.Contains("id 1", ((Text)EngineHost.GetField(scene, "_resultText")).text);
    }
}
