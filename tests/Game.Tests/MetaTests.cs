using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestCatalog;

/// <summary>
/// The meta jobs through the game's own code: the player's progress, quests, decor, pets, skins,
/// the daily bonus and the feeding rewards.
/// </summary>
[Collection("Engine")]
public class MetaTests : IDisposable
{
    private UserData _user = StartPlayer();

    public void Dispose()
    {
        EngineHost.Reset();
    }

    [Fact]
    public void MetaProgressSurvivesSaveAndLoad()
    {
        _user.UserName = "Whiskers";
        _user.money.AddCount(Key, 4);
        _user.boost.AddBoost(7, 2);
        _user.pets.Add(1, "Tom");
        _user.levelProgress.LevelComplete();

        var loaded = Reload();

        Assert.Equal("Whiskers", loaded.UserName);
        Assert.Equal(4, loaded.money.GetCount(Key));
        Assert.Equal(50, loaded.money.GetCount(Crystal)); // the start drop
        Assert.Equal(2, loaded.boost.GetCount(7));
        Assert.Equal("Tom", loaded.pets.GetName(1));
        Assert.Equal(2, loaded.levelProgress.GetCurrentLevelOrder());
    }

    [Fact]
    public void MetaLivesAreSpentByALevelAndRefillWithTime()
    {
        _user.lives.ChangeCount(-1); // LevelScreen starts a level
        _user.lives.ChangeCount(-1);
        Assert.Equal(3, _user.lives.GetCount());
        Assert.InRange(_user.lives.GetTimeToNextAutoIncrement(), 598, 600);

        // The player comes back 25 minutes later: two respawn periods of 10 minutes have passed.
        var save = _user.lives.CreateSave();
        save.lastAutoIncrementTime -= 1500;
        _user.lives.LoadFromSave(save);
        Assert.Equal(5, _user.lives.GetCount());
        Assert.True(_user.lives.IsFull());
    }

    [Fact]
    public void MetaMoneyAndBoostsAreSpentOnlyWhenCovered()
    {
        Assert.False(_user.money.TestCovers(Key, 1)); // a currency never seen
        _user.money.AddCount(Key, 2);
        Assert.True(_user.money.TestCovers(new Price(0, 0, 2)));
        _user.money.SubtractMoney(Key, 2);
        Assert.Equal(0, _user.money.GetCount(Key));

        _user.boost.AddBoost(3, 1);
        Assert.True(_user.boost.DecrementBoost(3, true));
        Assert.False(_user.boost.DecrementBoost(3, true));
        Assert.Equal(0, Reload().boost.GetCount(3));
    }

    [Fact]
    public void MetaQuestCompletionPaysPawsGivesTheGlobalDropAndAchievement()
    {
        _user.money.AddCount(Paw, 3);
        UserQuestData.CompleteQuest(_user.quest.GetCurrentQuest()); // quest 1: one paw
        Assert.Equal(2, _user.money.GetCount(Paw));
        Assert.Equal(2, _user.quest.GetCurrentQuest().id);

        UserQuestData.CompleteQuest(_user.quest.GetCurrentQuest()); // quest 2: two paws, ends global quest 1
        Assert.Equal(0, _user.money.GetCount(Paw));
        Assert.Equal(60, _user.money.GetCount(Crystal));
        Assert.Equal(1, _user.money.GetCount(Key));
        Assert.True(_user.achievements.GetById(1).completed);
        Assert.Equal(3, _user.quest.GetCurrentQuest().id);
        Assert.Equal(2, _user.quest.CompleteCount);

        // The achievement's reward is claimed once.
        _user.achievements.Earn(_user.achievements.GetById(1));
        Assert.True(Reload().achievements.GetById(1).earned);
    }

    [Fact]
    public void MetaQuestReplayAtStartDerivesQuestsFromTheLevel()
    {
        // Level order 4 gives 3 paws of progress: quests 1 (1) and 2 (2) are replayed, none left over.
        for (var i = 0; i < 3; i++)
            _user.levelProgress.LevelComplete();
        _user.quest.ResetQuestsForCompatibility();
        _user.quest.CompleteQuestsByMoney();

        Assert.Equal(2, _user.quest.GetLastCompleted());
        Assert.Equal(0, _user.money.GetCount(Paw));
        Assert.Equal(50, _user.money.GetCount(Crystal)); // the replay grants no rewards
    }

    [Fact]
    public void MetaDecorStyleChangeKeepsOnePlacedStyle()
    {
        _user.decor.Add(10, new Dictionary<int, int> { { 1, (int)UserDecorData.StyleStatus.Placed } });
        Call(ChangeDecorModeController.Instance, "HandleConfirmDecor", 10, 2); // the player confirms style 2

        var loaded = Reload();
        Assert.Equal(2, loaded.decor.GetStyle(10));
        Assert.Equal(UserDecorData.StyleStatus.Purchased, loaded.decor.GetStatus(10, 1));
        Assert.Equal(UserDecorData.StyleStatus.AvailableForPurchase, loaded.decor.GetStatus(10, 3));
    }

    [Fact]
    public void MetaPetSkinsAndNamesAreKept()
    {
        _user.pets.Add(1, "Cat");
        Assert.Equal(101, _user.pets.GetSkin(1)); // the default skin
        _user.AddSkinPet(102);
        _user.pets.SetSkin(PetSkinLibrary.Instance.GetItem(102));
        _user.pets.SetName(1, "Tom");

        var loaded = Reload();
        Assert.Equal(102, loaded.pets.GetSkin(1));
        Assert.Equal("Tom", loaded.pets.GetName(1));
        Assert.True(loaded.petSkin.IsAquired(102));
        Assert.True(loaded.petSkin.IsNotApplied(102));
    }

    [Fact]
    public void MetaSkinChestDropsEachMissingSkinOnce()
    {
        _user.pets.Add(1, "Cat");
        var chest = new GameObject("chest").AddComponent<SkinChestControllerBase>();
        Assert.True(chest.Load(1, 0));

        var dropped = new List<int>();
        for (var i = 0; i < 2; i++)
        {
            var drop = new VisualizeDrop();
            drop.Load(null, chest.CalculateDropDataForItem());
            drop.SaveDrop(false);
            dropped.Add(_user.petSkin.GetNotAppliedSkins().Except(dropped).Single());
        }
        Assert.Equal(new[] { 102, 103 }, dropped.OrderBy(id => id));
        Assert.Empty(chest.CalculateDropDataForItem()); // nothing left to drop
        Assert.False(chest.IsSkinAvaible);
    }

    [Fact]
    public void MetaDailyBonusGivesTheGuaranteedItemsOverTenDays()
    {
        var items = new List<int>();
        for (var day = 1; day <= 10; day++)
        {
            var item = DailyBonusManager.Instance.GetDrop();
            _user.ApplyDrop(item.Drop);
            items.Add(item.id);
        }
        // Odd days give item 1 (5 crystals), even days item 2 (a key); day 10 adds the guaranteed pet.
        Assert.Equal(new[] { 1, 2, 1, 2, 1, 2, 1, 2, 1, 2 }, items);
        Assert.Equal(50 + 25, _user.money.GetCount(Crystal));
        Assert.Equal(5, _user.money.GetCount(Key));
        Assert.True(_user.pets.IsEnabled(2));
        Assert.Equal(0, _user.dailyBonus.GetLastDay());
        Assert.Equal(1, Reload().dailyBonus.RoundCount());
        Assert.False(DailyBonusManager.Instance.IsEnabled() && _user.chestSkin.GetLastDropTime() > 0);
    }

    [Fact]
    public void MetaToyRewardsStopAtTheDailyCaps()
    {
        var toy = EngineHost.CreateSceneObject("toy", typeof(DecorController)).GetComponent<DecorController>();
        EngineHost.SetField(toy, "_decorId", 10);
        var feed = _user.feedTimings;
        Assert.True(feed.IsDecorReady(10));

        feed.UpdatePlayTime(toy, new CurrencyDrop { crystal = 2 }, QuestDropController.ETYPE.Crystal);
        Assert.Equal(0f, feed.IsPlayReady); // two crystals a day reached

        // The next day the caps start again, and the cooldown since the last play has passed.
        var save = Reload().feedTimings.CreateSave();
        save.DayBegin--;
        save.LastPlayDecorList[0].time -= 86400;
        _user.feedTimings.Clear();
        _user.feedTimings.LoadFromSave(save);
        Assert.True(_user.feedTimings.IsDecorReady(10));
        _user.feedTimings.UpdatePlayTime(toy, new CurrencyDrop { key = 1 }, QuestDropController.ETYPE.Key);
        Assert.Equal(0f, _user.feedTimings.IsPlayReady); // one key a day
    }

    [Fact]
    public void MetaPetPhrasesFollowTheGameEvents()
    {
        var raised = new List<TriggerInfo>();
        TriggersManager.Instance.OnTriggerActivate += raised.Add;
        try
        {
            Raise(typeof(LevelRoundFlow), "LevelComplete", LevelLibrary.Instance.GetItem(1));
            Raise(typeof(QuestWindow), "OnQuestComplete", 1);
            Raise(typeof(QuestWindow), "OnQuestComplete", 3); // no trigger for quest 3
        }
        finally
        {
            TriggersManager.Instance.OnTriggerActivate -= raised.Add;
        }
        Assert.Equal(new[] { 1, 2 }, raised.Select(t => t.triggerId));
        Assert.All(raised, t => Assert.Equal(2, t.priority));
        Assert.Equal(1f, raised[0].delay);
        Assert.Equal("Yay", PhraseLibrary.Instance.GetItemByPetId(1).GetTextByTrigger(raised[0].triggerId));
    }
}
