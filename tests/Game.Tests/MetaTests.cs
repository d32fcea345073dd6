/*
 * Tests the game's meta systems (saved progress, lives, money, quests, decor, pets, skins, daily
 * bonus, toy rewards, phrases, music and catalogue reload) by calling the game's own code on a
 * player from StartPlayer. Most tests change that player, then compare its Reload result, so they
 * check both the in-memory rule and the saved round trip. The Engine collection keeps these tests
 * from running in parallel with others sharing the engine's static state. Dispose calls Finish
 * after every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestCatalog;

/// <summary>
/// The meta jobs through the game's own code: the player's progress, quests, decor, pets, skins,
/// the daily bonus, the feeding rewards and pet phrases.
/// </summary>
[Collection("Engine")]
public class MetaTests : IDisposable
{
    /// <summary>
    /// The pet id used for adding the pet, its default skin and its phrases.
    /// </summary>
    private const int Cat = 2;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from its own StartPlayer
    /// result.
    /// </summary>
    private readonly UserData _user = StartPlayer();

    public void Dispose()
    {
        Finish();
    }

    [Fact]
    public void MetaProgressSurvivesSaveAndLoad()
    {
        _user.UserName = "Whiskers";
        _user.money.AddCount(Key, 4);
        _user.boost.AddBoost(7, 2);
        _user.pets.Add(Cat, "Tom");
        _user.levelProgress.LevelComplete();
        _user.levelProgress.LevelFail();
        var crystals = _user.money.GetCount(Crystal);
        // The start drop's crystals are saved so the reloaded count can be compared exactly.
        Assert.True(crystals > 0); // the start drop

        // Every later assertion reads this reloaded data, so each one checks that the value was
        // saved.
        var loaded = Reload();

        Assert.Equal("Whiskers", loaded.UserName);
        Assert.Equal(4, loaded.money.GetCount(Key));
        Assert.Equal(crystals, loaded.money.GetCount(Crystal));
        // Three counts the two boosts added here plus the one from the start drop.
        Assert.Equal(3, loaded.boost.GetCount(7)); // one from the start drop
        Assert.Equal("Tom", loaded.pets.GetName(Cat));
        // One win moves the level order from 1 to 2. The failure does not move it back but sets
        // the fail streak to 1.
        Assert.Equal(2, loaded.levelProgress.GetCurrentLevelOrder());
        Assert.Equal(1, loaded.levelProgress.FailStreak);
    }

    [Fact]
    public void MetaLivesAreSpentByALevelAndRefillWithTime()
    {
        var health = SettingsLibrary.Instance.client.health;
        _user.lives.ChangeCount(-1); // LevelScreen starts a level
        _user.lives.ChangeCount(-1);
        Assert.Equal(health.max - 2, _user.lives.GetCount());
        // The two-second slack allows for time passing between spending the life and reading the
        // timer.
        Assert.InRange(_user.lives.GetTimeToNextAutoIncrement(), health.respawnTime - 2, health.respawnTime);

        // The player comes back one and a half respawn periods later: one life is back.
        var save = _user.lives.CreateSave();
        // Moving the last refill back by 1.5 periods (for example 2700 seconds when respawnTime is
        // 1800) covers one full period, so one life comes back and 900 seconds remain.
        save.lastAutoIncrementTime -= health.respawnTime * 3 / 2;
        _user.lives.LoadFromSave(save);
        Assert.Equal(health.max - 1, _user.lives.GetCount());
        Assert.InRange(_user.lives.GetTimeToNextAutoIncrement(), health.respawnTime / 2 - 2, health.respawnTime / 2);

        // Winning gives the life back (LevelRoundFlow), and a full count stops the timer.
        _user.lives.ChangeCount(1);
        // The returned life brings the count back to max, which the reloaded data reports as full.
        Assert.True(Reload().lives.IsFull());
    }

    [Fact]
    public void MetaMoneyAndBoostsAreSpentOnlyWhenCovered()
    {
        Assert.False(_user.money.TestCovers(Key, 1)); // a currency never seen
        _user.money.AddCount(Key, 2);
        // The Price overload covers 2 keys given in its third slot, matching the 2 keys added.
        Assert.True(_user.money.TestCovers(new Price(0, 0, 2)));
        _user.money.SubtractMoney(Key, 2);
        Assert.False(_user.money.TestCovers(Key, 1));

        _user.boost.AddBoost(3, 1);
        // DecrementBoost reports true while a boost is left. The second call finds none and
        // returns false.
        Assert.True(_user.boost.DecrementBoost(3, true));
        Assert.False(_user.boost.DecrementBoost(3, true));
        // The failed decrement leaves the count at 0, not below it, and that count is saved.
        Assert.Equal(0, Reload().boost.GetCount(3));
    }

    [Fact]
    public void MetaQuestCompletionPaysPawsGivesTheGlobalDropAndAchievement()
    {
        var global = GlobalQuestLibrary.Instance.GetByOrder(1);
        var quests = global.quests.Select(QuestLibrary.Instance.GetItem).ToList();
        var achievement = AchievementsLibrary.Instance.GetItemByQuestId(quests[0].id);
        var crystals = _user.money.GetCount(Crystal);
        // The paws pay for every quest of this global quest with one to spare, which is why one
        // paw is left at the end.
        _user.money.AddCount(Paw, quests.Sum(q => q.Price.Count) + 1);

        // The first quest completes the achievement found through quests[0].
        UserQuestData.CompleteQuest(_user.quest.GetCurrentQuest());
        Assert.True(_user.achievements.GetById(achievement.id).completed);
        Assert.Equal(crystals, _user.money.GetCount(Crystal)); // the global drop comes with the last quest
        // Quests are completed until the current one belongs to another global quest or none is
        // left.
        while (_user.quest.GetCurrentQuest() != null && GlobalQuestLibrary.Instance.GetItemByQuest(_user.quest.GetCurrentQuest().id) == global)
            UserQuestData.CompleteQuest(_user.quest.GetCurrentQuest());

        Assert.Equal(1, _user.money.GetCount(Paw));
        Assert.Equal(crystals + global.Drop.currency.crystal, _user.money.GetCount(Crystal));
        Assert.Equal(quests.Last().id, _user.quest.GetLastCompleted());
        // The complete count equals the number of quests in the global quest, since the player
        // started with none.
        Assert.Equal(quests.Count, _user.quest.CompleteCount);

        // The achievement's reward is claimed once and kept.
        _user.achievements.Earn(_user.achievements.GetById(achievement.id));
        // Earning the achievement sets the earned flag, and the flag survives the reload.
        Assert.True(Reload().achievements.GetById(achievement.id).earned);
    }

    [Fact]
    public void MetaQuestReplayAtStartDerivesQuestsFromTheLevel()
    {
        // Every level won is a paw (level order - 1): the replay completes the quests those paws pay for.
        var quests = GlobalQuestLibrary.Instance.GetByOrder(1).quests.Select(QuestLibrary.Instance.GetItem).ToList();
        // One win per paw that the first two quests cost. For example, prices of 3 and 4 give 7
        // wins.
        for (var i = 0; i < quests[0].Price.Count + quests[1].Price.Count; i++)
            _user.levelProgress.LevelComplete();
        var crystals = _user.money.GetCount(Crystal);
        // The quests are reset first, so the replay recomputes them from the paws alone.
        _user.quest.ResetQuestsForCompatibility();
        _user.quest.CompleteQuestsByMoney();

        // The replay stops after the second quest, whose price uses up the last paws.
        Assert.Equal(quests[1].id, _user.quest.GetLastCompleted());
        Assert.Equal(0, _user.money.GetCount(Paw));
        Assert.Equal(crystals, _user.money.GetCount(Crystal)); // the replay grants no rewards
    }

    [Fact]
    public void MetaDecorStyleChangeKeepsOnePlacedStyleAndCountsForTheAchievement()
    {
        // The first decor that offers a style choice and has more than one example, so a second
        // style exists.
        var decor = DecorLibrary.Instance.itemsDict.Values.Cast<DecorLibItem>().First(d => d.decorSelect && d.examples.Length > 1);
        // Style 1 starts as the placed style.
        _user.decor.Add(decor.id, new Dictionary<int, int> { { 1, (int)UserDecorData.StyleStatus.Placed } });
        // The confirm handler is called by name with style 2, as the decor mode screen does.
        Call(ChangeDecorModeController.Instance, "HandleConfirmDecor", decor.id, 2); // the player confirms style 2

        var achievement = AchievementsLibrary.Instance.GetItemByDecorId(decor.id);
        // One play is added for each count the achievement's decor entries ask for.
        for (var i = 0; i < achievement.value.decor.Sum(d => d.count); i++)
            _user.achievements.AddProgressByDecor(decor.id); // the pets play with it (ToyController)

        var loaded = Reload();
        Assert.Equal(2, loaded.decor.GetStyle(decor.id));
        // The old style is moved back to Purchased, so style 2 is the only placed style.
        Assert.Equal(UserDecorData.StyleStatus.Purchased, loaded.decor.GetStatus(decor.id, 1));
        Assert.True(loaded.achievements.GetById(achievement.id).completed);
    }

    [Fact]
    public void MetaPetSkinsAndNamesAreKept()
    {
        _user.pets.Add(Cat, "Cat");
        var defaultSkin = PetSkinHelper.GetDefaultSkinID(Cat);
        // A newly added pet wears its default skin, which also counts as acquired.
        Assert.Equal(defaultSkin, _user.pets.GetSkin(Cat));
        Assert.True(_user.petSkin.IsAquired(defaultSkin));
        _user.AddSkinPet(7);
        // Skin 7 has to be acquired before SetSkin puts it on the pet.
        _user.pets.SetSkin(PetSkinLibrary.Instance.GetItem(7));
        _user.pets.SetName(Cat, "Felix");

        var loaded = Reload();
        Assert.Equal(7, loaded.pets.GetSkin(Cat));
        Assert.Equal("Felix", loaded.pets.GetName(Cat));
        Assert.True(loaded.petSkin.IsAquired(7));
        Assert.True(loaded.petSkin.IsNotApplied(7));
    }

    [Fact]
    public void MetaSkinChestIsBoughtForKeysAndDropsEachMissingSkinOnce()
    {
        _user.pets.Add(Cat, "Cat");
        // Market item 13.
        var chest = ShowSkinChests(13); // the shop's rare chest
        var buy = chest.GetComponent<SkinChestControllerBase>().BuyButton;
        Assert.True(chest.GetComponent<SkinChestControllerBase>().IsSkinAvaible); // on sale, not "Sold out"

        // Two keys is exactly the price, since the balance ends at 0.
        _user.money.AddCount(Key, 2);
        buy.onClick.Invoke();
        // Three seconds of frames let the purchase's frame-driven steps finish.
        EngineHost.RunSeconds(3f);

        Assert.Equal(0, _user.money.GetCount(Key));
        // Skin 7 is the only skin dropped, because it is the only one missing.
        Assert.Equal(new[] { 7 }, _user.petSkin.GetNotAppliedSkins()); // the cat's rare skin
        Assert.Empty(chest.CalculateDropDataForItem()); // nothing left to drop
        Assert.False(chest.GetComponent<SkinChestControllerBase>().IsSkinAvaible);
        // Message and stack trace are joined so a failure shows any error logged during the
        // purchase.
        Assert.Empty(EngineHost.Logs.Where(l => l.Type == LogType.Exception || l.Type == LogType.Error).Select(l => l.Message + l.StackTrace));
    }

    [Fact]
    public void MetaSkinChestsSlideBackToTheirPlaceOnEveryShow()
    {
        var chest = ShowSkinChests(13); // the prefab's chest sits at y 0, and Load raises it by 1000
        Assert.Equal(0f, chest.transform.localPosition.y, 3);

        // A window opened over the shop closes: WindowsManager.ShowLastOpened shows it again.
        var window = chest.GetComponentInParent<SkinChestsWindow>();
        // Hide then Show replays the window's show, which lifts the chest again and slides it
        // back.
        window.Hide();
        window.Show();
        EngineHost.RunSeconds(1f);
        Assert.Equal(0f, chest.transform.localPosition.y, 3);
    }

    /// <summary>The skin chests window (WindowsManager.ShowSkinChestsPanel) with one chest of the given market item, shown.</summary>
    private static SkinChestController ShowSkinChests(int marketId)
    {
        // Makes a placeholder object with the given component. Passing false to SetParent keeps
        // the child's local position under its parent.
        Func<string, Transform, Type, Component> asset = (name, parent, type) =>
        {
            var go = EngineHost.CreatePlaceholder<GameObject>(name);
            if (parent != null)
                go.transform.SetParent(parent, false);
            return go.AddComponent(type);
        };
        var window = (SkinChestsWindow)asset("SkinChestsWindow", null, typeof(SkinChestsWindow));
        var chest = (SkinChestController)asset("Chest", window.transform, typeof(SkinChestController));
        // The chest's private fields are set by name: its market item, its rare type and the base
        // component that owns the buy button.
        EngineHost.SetField(chest, "_marketId", marketId);
        EngineHost.SetField(chest, "_chestType", SkinChestLibrary.ChestType.Rare);
        EngineHost.SetField(chest, "_skinChestBase", chest.gameObject.AddComponent<SkinChestControllerBase>());
        EngineHost.FillPlaceholders(chest.GetComponent<SkinChestControllerBase>());
        EngineHost.FillPlaceholders(chest);
        // The window's list holds only this chest, which lets the caller take it with Single.
        EngineHost.SetField(window, "_skinChests", new List<SkinChestController> { chest });
        EngineHost.FillPlaceholders(window);
        // The WindowsManager's _skinChests field points at this window, so ShowSkinChestsPanel
        // shows it.
        EngineHost.CreateSceneObject("WindowsManager", null, true, go => EngineHost.SetField(go.GetComponent<WindowsManager>(), "_skinChests", window.transform), typeof(WindowsManager));
        EngineHost.CreateSceneObject("Canvas", typeof(RectTransform), typeof(Canvas));
        // The location UI is built before the panel is shown, as in the game.
        CreateLocationUI();
        var shown = WindowsManager.Instance.ShowSkinChestsPanel();
        EngineHost.RunSeconds(1f);
        // Reads the chest from the window that was shown, not from the one built here.
        return ((List<SkinChestController>)EngineHost.GetField(shown, "_skinChests")).Single();
    }

    [Fact]
    public void MetaDailyBonusGivesTheGuaranteedItemsOverTenDays()
    {
        // The guaranteed item for each of days 1 to 10. Single throws if a day has no guaranteed
        // item or more than one.
        var expected = Enumerable.Range(1, 10).Select(day => DailyBonusLibrary.Instance.GetItemByDay(day).items.Single(i => i.guaranteed).itemId).ToList();
        var crystals = _user.money.GetCount(Crystal);
        var items = new List<int>();
        for (var day = 1; day <= 10; day++)
        {
            var item = DailyBonusManager.Instance.GetDrop(); // the daily window takes the day's drop
            _user.ApplyDrop(item.Drop);
            items.Add(item.id);
        }

        Assert.Equal(expected, items);
        // The crystals grow by the sum of the crystal drops of those ten items.
        Assert.Equal(crystals + expected.Sum(id => DailyItemLibrary.Instance.GetItem(id).Drop.currency.crystal), _user.money.GetCount(Crystal));
        // After ten days the day counter goes back to 0, and the completed round is saved.
        Assert.Equal(0, _user.dailyBonus.GetLastDay());
        Assert.Equal(1, Reload().dailyBonus.RoundCount());
    }

    [Fact]
    public void MetaToyRewardsStopAtTheDailyCaps()
    {
        var settings = SettingsLibrary.Instance.client;
        // The decor's controller needs a WindowsManager in the scene.
        EngineHost.CreateSceneObject("WindowsManager", typeof(WindowsManager)); // the location's, which decor subscribes to
        var toy = EngineHost.CreateSceneObject("toy", typeof(DecorController)).GetComponent<DecorController>();
        EngineHost.SetField(toy, "_decorId", 11);
        // The toy with decor id 11 has not been played with yet, so it is ready.
        Assert.True(_user.feedTimings.IsDecorReady(11));

        // ToyController.GiveReward: the day's crystals reach the cap.
        _user.feedTimings.UpdatePlayTime(toy, new CurrencyDrop { crystal = settings.InteractionHardPerDay }, QuestDropController.ETYPE.Crystal);
        Assert.Equal(0f, _user.feedTimings.IsPlayReady);

        // The next day the caps start again once the cooldown has passed; keys have their own cap.
        var save = Reload().feedTimings.CreateSave();
        save.DayBegin--;
        save.LastPlayDecorList[0].time -= settings.InteractionDropCooldown;
        // The data is cleared before loading so no state from the capped day is carried over.
        _user.feedTimings.Clear();
        _user.feedTimings.LoadFromSave(save);
        Assert.True(_user.feedTimings.IsDecorReady(11));
        // Keys reach their own cap, which stops play again.
        _user.feedTimings.UpdatePlayTime(toy, new CurrencyDrop { key = settings.interactionKeysPerDay }, QuestDropController.ETYPE.Key);
        Assert.Equal(0f, _user.feedTimings.IsPlayReady);
    }

    [Fact]
    public void MetaPetPhrasesFollowTheGameEvents()
    {
        var raised = new List<TriggerInfo>();
        // The handler is removed in finally so the shared TriggersManager does not keep the list
        // after this test.
        TriggersManager.Instance.OnTriggerActivate += raised.Add;
        try
        {
            Raise(typeof(LevelRoundFlow), "LevelComplete", LevelLibrary.Instance.GetItem(1));
            Raise(typeof(QuestWindow), "OnQuestComplete", 1);
            // Quest 3 has no trigger, so only two triggers are raised.
            Raise(typeof(QuestWindow), "OnQuestComplete", 3); // no trigger for quest 3
        }
        finally
        {
            TriggersManager.Instance.OnTriggerActivate -= raised.Add;
        }
        Assert.Equal(new[] { 1, 2 }, raised.Select(t => t.triggerId));
        Assert.All(raised, t => Assert.Equal(2, t.priority));
        Assert.Equal(SettingsLibrary.Instance.client.petPhraseDelay, raised[0].delay);
        // The first trigger maps to the cat's phrase for a won level.
        Assert.Equal("Hooray, you won!", PhraseLibrary.Instance.GetItemByPetId(Cat).GetTextByTrigger(raised[0].triggerId));
    }

    [Fact]
    public void MetaMusicFollowsTheScenes()
    {
        // The AudioSource is read from AudioManager's private music object.
        var music = ((GameObject)EngineHost.GetField(AudioManager.Instance, "musicSourceObject")).GetComponent<AudioSource>();
        // Each scene is registered as empty, so only the game's scene-load handling acts.
        foreach (var name in new[] { "Loader", "LocationUI", "Level" })
            EngineHost.RegisterScene(name, scene => { });
        try
        {
            // As SceneLoader loads the garden: the loader (no song), then the garden's HUD.
            SceneManager.LoadSceneAsync("Loader", LoadSceneMode.Additive);
            EngineHost.RunFrames(2);
            // The Loader scene sets no music.
            Assert.Null(music.clip);
            SceneManager.LoadSceneAsync("LocationUI", LoadSceneMode.Additive);
            // Three hundred frames give the garden's song time to fade in fully.
            EngineHost.RunFrames(300);
            Assert.Equal("map_theme_sketch_1_1", music.clip.name);
            Assert.True(music.isPlaying);
            Assert.Equal(1f, music.volume); // faded in

            SceneManager.LoadSceneAsync("Level", LoadSceneMode.Additive);
            EngineHost.RunFrames(2);
            Assert.Equal("game_theme_sketch_1_1", music.clip.name);
            Assert.True(music.isPlaying);
        }
        finally
        {
            // The three scenes added here are removed even when an assertion fails.
            RemoveLastScenes(3);
        }
    }

    [Fact]
    public void MetaCatalogueReloadReplacesEveryLibrary()
    {
        // LibraryManager replaces the library (UpdateLibrary, a language switch): Clear, then Init.
        var root = JsonNode.Parse(Catalogue());
        // Before the reload, the library matches the parsed catalogue.
        Assert.Equal((string)root["globalQuest"][0]["title"], GlobalQuestLibrary.Instance.Items[0].title);
        Assert.Equal(1, PhraseTriggerLibrary.Instance.FindItemForLevelCompleteEvent().id);
        root["globalQuest"][0]["title"] = "The new garden";
        root["rarity"][1]["title"] = "Very rare";
        // The level-complete trigger moves from trigger 1 to a new trigger 3.
        root["phraseTrigger"][0]["levelComplete"] = false;
        root["phraseTrigger"].AsArray().Add(JsonNode.Parse("{\"id\": 3, \"levelComplete\": true}"));
        // The changed catalogue is loaded again, which replaces every library read below.
        LoadCatalogue(root.ToJsonString());

        Assert.Equal("The new garden", GlobalQuestLibrary.Instance.Items[0].title);
        Assert.Equal("Very rare", RarityLibrary.Instance.GetBaseItem(2).title);
        Assert.Equal(3, PhraseTriggerLibrary.Instance.FindItemForLevelCompleteEvent().id);
    }
}
