using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestCatalog;

/// <summary>
/// The garden's jobs through the game's own classes: the location shown from the player's
/// progress, a quest's effect on it, and the pets walking, playing, eating, bathing and changing
/// skins. Each test builds the objects the garden scene holds ("Decor" with decor_&lt;id&gt;
/// holders, "Pets" with pet_&lt;id&gt;, the camera, LocationScene, LocationUI), as few as the code
/// reads.
/// </summary>
[Collection("Engine")]
public class LocationTests : IDisposable
{
    private const int RabbitBowl = 38, Bath = DecorLibrary.BATH_GARDEN, CatBasket = 14, ButterflyBush = 11;

    private readonly UserData _user = StartPlayer();

    private readonly Transform _decor, _pets;
    private readonly LocationScene _location;
    private readonly LocationUI _ui;

    public LocationTests()
    {
        EngineHost.ClearLogs();
        EngineHost.CreateSceneObject("WindowsManager", typeof(WindowsManager));
        EngineHost.CreateSceneObject("MessagePanel", typeof(RectTransform), typeof(MessagePanelManager));
        _ui = CreateLocationUI();
        var camera = EngineHost.CreateSceneObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 1, -20);
        camera.GetComponent<Camera>().orthographicSize = 20; // the garden's width in view: x -11 .. 11
        _decor = new GameObject("Decor").transform;
        _pets = new GameObject("Pets").transform;
        _location = EngineHost.CreateSceneObject("LocationScene", null, true, go =>
        {
            EngineHost.SetField(go.GetComponent<LocationScene>(), "_camera", camera.GetComponent<Camera>());
            EngineHost.LeaveNull(go.GetComponent<LocationScene>(), "_birdLocationPoint");
        }, typeof(LocationScene)).GetComponent<LocationScene>();
        ToyController.IgnoreTap = false;
    }

    public void Dispose()
    {
        EngineHost.PlaceholderComponentsOnDemand = false;
        SetStatic(typeof(LocationScene), "OnDecorStartedToAppear", null); // quest effects run here with no quest window to end their tracking
        AfterQuestChangeDecorCollection.StopDecorAddTracking();
        AfterQuestChangeDecorCollection.CleanUp();
        Finish();
    }

    // ---- the scene's objects ----

    /// <summary>Makes the path of children under root (as a rig or a model holds them); the last gets the components.</summary>
    private static GameObject Node(Transform root, string path, params Type[] components)
    {
        var t = root;
        foreach (var name in path.Split('/'))
        {
            var child = t.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(t, false);
            }
            t = child;
        }
        foreach (var c in components)
            t.gameObject.AddComponent(c);
        return t.gameObject;
    }

    /// <summary>A decor holder of the garden with its model ("decor") and the model's points.</summary>
    private T Holder<T>(int id, Vector3 position, bool shown, params string[] points) where T : DecorController
    {
        var holder = EngineHost.CreateSceneObject("decor_" + id, _decor, true, go =>
        {
            go.transform.position = position;
            EngineHost.SetField(go.GetComponent<T>(), "_decorId", id);
            if (go.GetComponent<T>() is FeederController)
                EngineHost.LeaveNull(go.GetComponent<T>(), "_smallFeeder"); // a bowl without a small pet's bowl beside it
            Node(go.transform, "decor").SetActive(shown);
            foreach (var point in points)
                Node(go.transform, "decor/" + point);
        }, typeof(T));
        return holder.GetComponent<T>();
    }

    private GameObject Model(int id)
    {
        return _decor.Find("decor_" + id + "/decor").gameObject;
    }

    private static void Rig(GameObject rig, RuntimeAnimatorController controller = null)
    {
        var animator = rig.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        rig.AddComponent<AnimatorStateEvent>().animator = animator;
        rig.AddComponent<SkinnedMeshRenderer>().material = new Material(Shader.Find("Standard")) { name = "default" };
    }

    private RabbitController Rabbit(RuntimeAnimatorController controller = null)
    {
        return EngineHost.CreateSceneObject("pet_4", _pets, true, go =>
        {
            go.transform.position = new Vector3(-5, 0, 0);
            Rig(Node(go.transform, "rabbit"), controller);
        }, typeof(RabbitController)).GetComponent<RabbitController>();
    }

    private CatController Cat()
    {
        const string spine = "cat_anim/CATRigHub001/CATRigSpine1", hub = spine + "/CATRigSpine2/CATRigHub002", neck = hub + "/CATRigSpine1 1/CATRigSpine2 1";
        return EngineHost.CreateSceneObject("pet_2", _pets, true, go =>
        {
            Node(go.transform, neck + "/CATRigHub003");
            Node(go.transform, "cat_anim/cat_hat_and_dones", typeof(Animator));
            foreach (var wet in new[] { spine + "/wetSkin_1", spine + "/wetSkin_2", "cat_anim/CATRigHub001/CATRigRLegCollarbone/wetSkin_3", neck + "/wetSkin_4", neck + "/wetSkin_5", spine + "/wetSkin_PS1", spine + "/wetSkin_PS2", neck + "/wetSkin_PS3" })
                Node(go.transform, wet);
            foreach (var butterfly in new[] { "Butterflyes/bf_1_anim", "Butterflyes/bf_2_anim" })
                Rig(Node(go.transform, butterfly));
            Node(go.transform, "Butterflyes/bf_1_anim/butterfly_1");
            Rig(go.transform.Find("cat_anim").gameObject);
            EngineHost.SetField(go.GetComponent<CatController>(), "_wetMaterial", new GameObject[8]);
        }, typeof(CatController)).GetComponent<CatController>();
    }

    private static void Tap(Component decor)
    {
        Raise(typeof(LocationInputManager), "OnLocationTap", decor.transform.Find("decor").gameObject);
    }

    /// <summary>The quest and decor style windows of WindowsManager, their parts answering for the art they hold.</summary>
    private void Windows()
    {
        EngineHost.PlaceholderComponentsOnDemand = true;
        EngineHost.CreateSceneObject("Canvas", typeof(RectTransform), typeof(Canvas));
        var quest = Match3Level.Prefab("QuestWindow", typeof(QuestWindow)).GetComponent<QuestWindow>();
        Match3Level.Prefab("Text", typeof(UnityEngine.UI.Text)).transform.SetParent(((Component)EngineHost.GetField(quest, "_getDropButton")).transform);
        var scrollBar = EngineHost.GetField(quest, "_scrollBarController");
        EngineHost.SetField(scrollBar, "_elementPrefab", Match3Level.Prefab("Quest", typeof(QuestScrollBarElementMain)).GetComponent<QuestScrollBarElementMain>());
        EngineHost.SetField(WindowsManager.Instance, "_quest", quest.transform);
        EngineHost.SetField(WindowsManager.Instance, "_changeDecor", Match3Level.Prefab("ChangeDecorWindow", typeof(ChangeDecorWindow)).transform);
    }

    private static ChangeDecorWindow StyleWindow()
    {
        return UnityEngine.Object.FindObjectOfType<ChangeDecorWindow>();
    }

    /// <summary>Picks a style in the open style window and confirms it, then waits for the window to close.</summary>
    private static void ChooseStyle(int style)
    {
        EngineHost.RunSeconds(1f);
        var cell = UnityEngine.Object.FindObjectsOfType<ChangeDecorWindowItem>().Single(c => (int)EngineHost.GetField(c, "_subID") == style);
        ((UnityEngine.UI.Button)EngineHost.GetField(cell, "_btn")).onClick.Invoke();
        EngineHost.RunSeconds(1f);
        ((UnityEngine.UI.Button)EngineHost.GetField(EngineHost.GetField(StyleWindow(), "_confirmPart"), "_confirmBtn")).onClick.Invoke();
        EngineHost.RunUntil(() => StyleWindow() == null, 600);
    }

    private static void AssertNoExceptions()
    {
        var errors = EngineHost.Logs.Where(l => l.Type == LogType.Exception || l.Type == LogType.Error).ToList();
        Assert.True(errors.Count == 0, string.Join("\n", errors.Select(l => l.Message + "\n" + l.StackTrace)));
    }

    // ---- the jobs ----

    [Fact]
    public void LocationShowsTheDecorAndPetsOfTheProgressAndItsHud()
    {
        foreach (var id in new[] { 1, 2, 10, 12 })
            Holder<DecorController>(id, new Vector3(id * 3, 0, 0), true);
        Rabbit();
        EngineHost.CreateSceneObject("pet_3", _pets, true);
        _user.pets.Add(4, "Bunny");
        _user.quest.Complete(QuestLibrary.Instance.GetItem(1)); // the bench
        var loaded = 0;
        Action onLoaded = () => loaded++;
        LocationScene.OnAllLoaded += onLoaded;
        EngineHost.Tick();

        _location.Load();
        EngineHost.RunUntil(() => loaded > 0, 600);
        _ui.OnLoaderClose();
        EngineHost.RunUntil(() => _ui.IsUiVisible, 600);
        LocationScene.OnAllLoaded -= onLoaded;

        Assert.Equal(1, loaded);
        Assert.True(Model(1).activeSelf && Model(2).activeSelf && Model(10).activeSelf);
        Assert.False(Model(12).activeSelf); // not placed by any quest done
        Assert.True(_pets.Find("pet_4").gameObject.activeSelf);
        Assert.False(_pets.Find("pet_3").gameObject.activeSelf); // the dog is not the player's
        Assert.True(_ui.IsUiVisible);
        Assert.Equal(-73f, ((RectTransform)EngineHost.GetField(_ui, "_hardMoneyPanel")).anchoredPosition.y, 1);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationWonLevelLeadsToPayingTheQuestAndShowingItsEffect()
    {
        var quest = _user.quest.GetCurrentQuest(); // the bench
        Holder<DecorController>(quest.place.decor[0], new Vector3(4, 0, 0), false);
        Windows();
        var hint = _ui.GetComponentInChildren<QuestHint>(true);
        EngineHost.Tick();

        // A won level short of the price: the hint shows the quest once and lets the garden be.
        _user.NeedToShowQuest(true); // as the level win window leaves it
        _ui.OnLoaderClose();
        EngineHost.RunSeconds(11f);
        Assert.False(hint.gameObject.activeSelf || _user.needShowQuestComplete);
        Assert.Null(UnityEngine.Object.FindObjectOfType<QuestWindow>());

        _user.money.AddCount(Paw, quest.Price.Count); // the paws the won levels brought
        _user.NeedToShowQuest(true);
        _ui.OnLoaderClose();
        EngineHost.RunSeconds(1f);
        Assert.True(hint.gameObject.activeSelf); // the hint shows the quest's paws, then opens its window to pay
        EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<QuestWindow>() != null, 1200);
        EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<QuestWindow>() == null, 1200);
        EngineHost.RunSeconds(1f);

        Assert.Equal(0, _user.money.GetCount(Paw));
        Assert.Equal(quest.id, Reload().quest.GetLastCompleted());
        Assert.True(Model(quest.place.decor[0]).activeSelf); // the effect placed the bench
        Assert.False(_user.needShowQuestComplete || hint.gameObject.activeSelf || _location.camInCutscene);
        Assert.True(_ui.IsUiVisible);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationLongPressOnAQuestsDecorChangesItsStyle()
    {
        Func<QuestLibItem, int> styled = q => q.place.decor.FirstOrDefault(id => DecorLibrary.Instance.GetItem(id).decorSelect);
        while (styled(_user.quest.GetCurrentQuest()) == 0)
            _user.quest.Complete(_user.quest.GetCurrentQuest());
        var quest = _user.quest.GetCurrentQuest();
        var bed = styled(quest); // the flower bed
        Holder<DecorController>(bed, new Vector3(4, 0, 0), false);
        Cat(); // the quest has it play
        Windows();
        _user.money.AddCount(Paw, quest.Price.Count);
        var crystals = _user.money.GetCount(Crystal);
        EngineHost.Tick();

        // The quest button pays the quest the paws cover; after its effect the player picks the new decor's style.
        ((UnityEngine.UI.Button)EngineHost.GetField(_ui, "_questButton")).onClick.Invoke();
        EngineHost.RunUntil(() => StyleWindow() != null, 1200);
        ChooseStyle(1);
        EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<QuestWindow>() == null, 600);
        Assert.Equal(UserDecorData.StyleStatus.Placed, _user.decor.GetStatus(bed, 1));

        // A long press on it opens the style window; another style is bought and kept.
        Raise(typeof(LocationInputManager), "OnFingerHeldSet", new Lean.LeanFinger { Age = 1.5f }, Model(bed));
        Assert.NotNull(StyleWindow());
        ChooseStyle(2);

        Assert.Equal(2, Reload().decor.GetStyle(bed));
        Assert.Equal(crystals - DecorLibrary.Instance.GetItem(bed).Price.GetCrystals(), _user.money.GetCount(Crystal));
        Assert.Equal(LocationUI.LocationState.Normal, _ui.CurrentLocationState);
        Assert.False(AfterQuestChangeDecorCollection.IsTracking()); // else the next quest's decor would be asked for twice
        AssertNoExceptions();
    }

    [Fact]
    public void LocationLongPressOnAStyledDecorThatTheStartCompletedOpensOneStyleWindow()
    {
        _user.money.AddCount(Paw, 4); // the paws of won levels, spent as the Load scene's UserSetting step spends them
        _user.quest.CompleteQuestsByMoney();
        var bed = _user.GetActiveDecors(1).Single(id => DecorLibrary.Instance.GetItem(id).decorSelect); // the flower bed
        Holder<DecorController>(bed, new Vector3(4, 0, 0), false);
        Windows();
        EngineHost.Tick();
        _location.Load();
        EngineHost.RunSeconds(1f);

        // The finger stays down: the long press is reported on each frame.
        for (var frame = 0; frame < 2; frame++)
            Raise(typeof(LocationInputManager), "OnFingerHeldSet", new Lean.LeanFinger { Age = 1.5f }, Model(bed));
        EngineHost.RunSeconds(1f);

        Assert.Single(UnityEngine.Object.FindObjectsOfType<ChangeDecorWindow>());
        Assert.Equal(new[] { 1, 2 }, UnityEngine.Object.FindObjectsOfType<ChangeDecorWindowItem>().Select(c => (int)EngineHost.GetField(c, "_subID")).OrderBy(i => i));

        ChooseStyle(1); // placed, as for any owned decor
        Assert.Equal(UserDecorData.StyleStatus.Placed, Reload().decor.GetStatus(bed, 1));
        Assert.Equal(LocationUI.LocationState.Normal, _ui.CurrentLocationState);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationQuestEffectsShowThePetAndSwapTheDecorThenCallBack()
    {
        var cat = Cat();
        cat.gameObject.SetActive(false); // Load leaves a pet the player lacks hidden
        Holder<ToyController>(CatBasket, new Vector3(8, 0, 0), false, "fbx/helper");
        Holder<DecorController>(2, new Vector3(-6, 0, 0), true);
        Holder<DecorController>(12, new Vector3(14, 0, 0), false);
        var camera = Camera.main.transform;
        var done = new List<int>();

        // Quest 2 brings the cat and its basket; the camera goes to the cat first.
        cat.transform.position = new Vector3(5, 0, 2);
        QuestEffectController.Start(QuestLibrary.Instance.GetItem(2), () => done.Add(2));
        EngineHost.RunUntil(() => done.Count == 1, 600);
        Assert.Equal(5f, camera.position.x, 2);
        Assert.True(cat.gameObject.activeSelf && _user.pets.IsEnabled(2));
        Assert.True(Model(CatBasket).activeSelf);

        // Quest 3 puts the flower bed where the old fence stood and the cat plays (trick 1).
        QuestEffectController.Start(QuestLibrary.Instance.GetItem(3), () => done.Add(3));
        EngineHost.RunUntil(() => done.Count == 2, 600);
        EngineHost.RunSeconds(1f);

        Assert.Equal(new[] { 2, 3 }, done);
        Assert.Equal(14f, camera.position.x, 2);
        Assert.True(Model(12).activeSelf);
        Assert.Null(_decor.Find("decor_2/decor")); // removed with its model
        Assert.False(_location.camInCutscene);

        // Quest 4 plants the butterflies' bush (QuestEffects' own case): the cat runs there and plays with them.
        Holder<BushController>(ButterflyBush, new Vector3(-8, 0, 0), false);
        var butterfly = cat.transform.Find("Butterflyes/bf_2_anim").gameObject;
        butterfly.SetActive(false); // flown off after quest 3's trick
        QuestEffectController.Start(QuestLibrary.Instance.GetItem(4), () => done.Add(4));
        EngineHost.RunUntil(() => done.Count == 3, 600);
        Assert.True(EngineHost.RunUntil(() => cat.transform.position.x == -8, 600));
        EngineHost.RunSeconds(1f);
        Assert.Equal(new[] { 2, 3, 4 }, done);
        Assert.True(Model(ButterflyBush).activeSelf);
        Assert.True(butterfly.activeSelf); // the trick, with the loops of animation 2
        AssertNoExceptions();
    }

    [Fact]
    public void LocationPetWalksToAPointAndReports()
    {
        var rabbit = Rabbit();
        EngineHost.Tick();
        var arrived = 0;

        rabbit.MoveTo(new Vector3(4, 0, 2), false, () => arrived++);
        EngineHost.RunUntil(() => arrived > 0, 600);
        rabbit.GoTo(new Vector3(-2, 0, 1), () => arrived++, null, rabbit.runSpeed); // a run, as PetWishes sends it
        EngineHost.RunUntil(() => arrived > 1, 600);
        EngineHost.RunSeconds(1f);

        Assert.Equal(2, arrived);
        Assert.Equal(new Vector3(-2, 0, 1), rabbit.transform.position);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationPetPlaysWithAToyForRewardsWithinTheCooldownAndDailyCap()
    {
        _user.pets.Add(2, "Tom");
        var cat = Cat();
        var basket = Holder<ToyController>(CatBasket, new Vector3(10, 0, 0), true, "fbx/helper", "DropPoint");
        EngineHost.Tick();
        var ended = 0;
        Action<ToyController> onEnd = toy => ended++;
        ToyController.OnToyInteractionEnd += onEnd;
        Func<int> play = () =>
        {
            var before = _user.money.GetCount(Crystal);
            Tap(basket);
            Assert.Same(basket, cat.currentToy);
            EngineHost.RunUntil(() => ended == 1, 2000);
            ended = 0;
            return _user.money.GetCount(Crystal) - before;
        };
        Action cooldownPasses = () =>
        {
            var save = _user.feedTimings.CreateSave();
            foreach (var time in save.LastPlayDecorList)
                time.time -= SettingsLibrary.Instance.client.InteractionDropCooldown;
            _user.feedTimings.Clear();
            _user.feedTimings.LoadFromSave(save);
        };

        Assert.Equal(1, play()); // the basket drops a crystal
        Assert.Equal(new Vector3(10, 0, 0), cat.transform.position);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<QuestDropController>());
        Assert.Equal(0, play()); // again at once: the pet plays, the cooldown holds the reward back
        var later = new List<int>();
        for (var i = 0; i < 3; i++)
        {
            cooldownPasses();
            later.Add(play());
        }
        ToyController.OnToyInteractionEnd -= onEnd;

        Assert.Equal(new[] { 1, 1, 0 }, later); // three crystals a day
        Assert.Null(cat.currentToy);
        Assert.False(basket.ActionDoing);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationPetEatsFromItsFeeder()
    {
        var packet = (FeedPacketController)EngineHost.CreatePlaceholder(typeof(FeedPacketController), "FeedPacket");
        EngineHost.RegisterResource("FeedPacket", packet.gameObject);
        _user.pets.Add(4, "Bunny");
        var rabbit = Rabbit();
        var bowl = Holder<FeederController>(RabbitBowl, new Vector3(6, 0, 0), true, "AnimPoint", "feed/grain", "FeedDropPoint", "FeedPackPoint-Land", "FeedPackPoint-Air");
        var grain = _decor.Find("decor_38/decor/feed/grain").gameObject;
        EngineHost.Tick();
        Assert.False(grain.activeSelf);
        var keys = _user.money.GetCount(Key);

        Tap(bowl);
        EngineHost.RunUntil(() => grain.activeSelf, 600); // the packet landed and filled the bowl
        EngineHost.RunUntil(() => rabbit.currentToy == null, 2000);

        Assert.Equal(new Vector3(6, 0, 0), rabbit.transform.position);
        Assert.False(grain.activeSelf); // eaten up
        Assert.Equal(keys + 1, _user.money.GetCount(Key));
        Assert.Null(UnityEngine.Object.FindObjectOfType<FeedPacketController>());
        AssertNoExceptions();
    }

    [Fact]
    public void LocationPetTakesABathAndComesOutClean()
    {
        var swims = new RuntimeAnimatorController()
            .AddState("stay").AddParameter("swims", AnimatorControllerParameterType.Trigger)
            .AddTransition(null, "swims", "swims", AnimatorConditionMode.If)
            .AddExitTransition("swims", "swims_shake_off").AddExitTransition("swims_shake_off", "swims_end").AddExitTransition("swims_end", "stay");
        var rabbit = Rabbit(swims);
        rabbit.gameObject.SetActive(false); // Load leaves a pet the player lacks hidden
        Holder<FeederController>(RabbitBowl, new Vector3(6, 0, 0), false, "AnimPoint", "feed/grain");
        Holder<BathController>(Bath, new Vector3(3, 0, 0), false, "fbx/helper", "BathBubble");
        EngineHost.CreateSceneObject("WashingManager", typeof(WashingManager));
        EngineHost.Tick();
        var done = new List<int>();

        // The quest after the dog's brings the rabbit and its bowl.
        QuestEffectController.Start(QuestLibrary.Instance.GetItem(QuestLibrary.BUY_RABBIT), () => done.Add(QuestLibrary.BUY_RABBIT));
        EngineHost.RunUntil(() => done.Count == 1, 600);
        Assert.True(rabbit.gameObject.activeSelf && _user.pets.IsEnabled(4));
        Assert.True(Model(RabbitBowl).activeSelf);
        var soot = new Material(Shader.Find("Standard")) { name = "soot" };
        EngineHost.SetField(rabbit, "_questMaterial", soot); // a quest made it dirty
        rabbit.RetrieveQuestMaterial();
        var renderer = rabbit.GetComponentInChildren<SkinnedMeshRenderer>();
        Assert.Same(soot, renderer.material);
        var washed = 0;
        Action<BathController> onWashed = bath => washed++;
        BathController.OnBathInteractionFinish += onWashed;

        // The next puts up the bath and bathes it there.
        QuestEffectController.Start(QuestLibrary.Instance.GetItem(QuestLibrary.RABBIT_WASH_QUEST), () => done.Add(QuestLibrary.RABBIT_WASH_QUEST));
        EngineHost.RunUntil(() => done.Count == 2, 600);
        Assert.True(Model(Bath).activeSelf);
        EngineHost.RunUntil(() => washed > 0, 2000);
        EngineHost.RunSeconds(2f);
        BathController.OnBathInteractionFinish -= onWashed;

        Assert.Equal(1, washed);
        Assert.Equal(new[] { QuestLibrary.BUY_RABBIT, QuestLibrary.RABBIT_WASH_QUEST }, done);
        Assert.Equal(new Vector3(3, 0, 0), rabbit.transform.position);
        Assert.Same(rabbit.defaultMaterial, renderer.material);
        Assert.Null(_decor.Find("decor_" + Bath + "/decor")); // the bath goes away after use
        Assert.Null(rabbit.currentToy);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationPetWearsTheSkinThePlayerChose()
    {
        var skin = new Material(Shader.Find("Standard")) { name = "skin" };
        EngineHost.RegisterResource("PetSkins/9/skin", skin);
        _user.pets.Add(4, "Bunny");
        var rabbit = Rabbit();
        EngineHost.Tick();
        var renderer = rabbit.GetComponentInChildren<SkinnedMeshRenderer>();

        _user.pets.SetSkin(PetSkinLibrary.Instance.GetItem(9)); // the pumpkin rabbit
        _location.ShowPet(4);
        Assert.Equal("skin", renderer.material.name);
        Assert.Same(rabbit.SkinMaterial, renderer.material);

        _user.pets.SetSkin(PetSkinLibrary.Instance.GetItem(3)); // back to the classic one
        _location.ShowPet(4);
        Assert.Same(rabbit.defaultMaterial, renderer.material);
        Assert.Equal(3, Reload().pets.GetSkin(4));
        AssertNoExceptions();
    }

    // ---- the rules ----

    [Fact]
    public void LocationDecorFollowsTheProgressOfItsOwnLocation()
    {
        Holder<DecorController>(1, Vector3.zero, true);
        Holder<DecorController>(2, Vector3.zero, true);
        Holder<DecorController>(10, Vector3.zero, false);
        Holder<DecorController>(12, Vector3.zero, false);
        Holder<DecorController>(108, Vector3.zero, true);
        foreach (var quest in new[] { 1, 2, 3 })
            _user.quest.Complete(QuestLibrary.Instance.GetItem(quest));
        _user.pets.Add(5, "Blue"); // the blue cat (first pay offer) keeps its box (LoadScene preloads it)

        // Before the change of location (SceneLoader.LoadLocationByID): the bench, the basket (the
        // scene holds no place for it: made from its asset) and the flower bed in place of the old
        // fence; a second check changes nothing and reports as well.
        var checks = 0;
        _location.CheckForNewDecors(() => checks++);
        _location.CheckForNewDecors(() => checks++);
        Assert.Equal(2, checks);
        Assert.Equal(new[] { 1, 10, CatBasket, 12, 108 }, new[] { 1, 2, 10, CatBasket, 12, 108 }.Where(id => _decor.Find("decor_" + id + "/decor") != null && Model(id).activeSelf));

        // The house shows its own decor only, whatever the garden holds.
        foreach (Transform holder in _decor)
            UnityEngine.Object.Destroy(holder.gameObject);
        EngineHost.Tick();
        Holder<DecorController>(3, Vector3.zero, false);
        EngineHost.SetField(_location, "_locationId", 2);
        var loaded = 0;
        Action onLoaded = () => loaded++;
        LocationScene.OnAllLoaded += onLoaded;
        _location.Load();
        LocationScene.OnAllLoaded -= onLoaded;
        Assert.Equal(1, loaded);
        Assert.True(Model(3).activeSelf);
        Assert.Equal(1, _decor.childCount);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationQuestEffectEndsAlsoWhereItsDecorHasNoPlace()
    {
        var done = 0;
        EngineHost.SetField(_location, "_locationId", 2); // the house: the bench belongs to the garden
        QuestEffectController.Start(QuestLibrary.Instance.GetItem(1), () => done++);
        EngineHost.RunUntil(() => done == 1, 600);
        Assert.Null(_decor.Find("decor_10"));

        EngineHost.SetField(_location, "_locationId", 1); // the garden scene lacks its holder
        QuestEffectController.Start(QuestLibrary.Instance.GetItem(1), () => done++);
        EngineHost.RunUntil(() => done == 2, 600);
        Assert.Equal(2, done);
        Assert.True(Model(10).activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationPetCallbacksFireOnceHoweverTheMoveEnds()
    {
        var tricks = new RuntimeAnimatorController().AddState("stay").AddState("trick_1").AddExitTransition("trick_1", "stay");
        var rabbit = Rabbit(tricks);
        EngineHost.Tick();
        var calls = new int[4];

        rabbit.DoAction(1, true, () => calls[0]++); // ended by the animation going back to "stay"
        rabbit.RotateTo(new Vector3(0, 90, 0), () => calls[1]++, 1f);
        rabbit.RotateTo(new Vector3(0, 180, 0), () => calls[2]++, 0.2f); // cuts the first turn short
        EngineHost.RunSeconds(1.5f); // the trick's timer would end it at 4 s
        Assert.Equal(new[] { 1, 1, 1, 0 }, calls);
        Assert.Equal(180f, rabbit.transform.eulerAngles.y, 1); // the later turn holds
        rabbit.DoAction(-2, false, () => calls[3]++); // idle: no state reports its end, the timer does
        EngineHost.RunSeconds(6f);

        Assert.Equal(new[] { 1, 1, 1, 1 }, calls);
        AssertNoExceptions();
    }

    [Fact]
    public void LocationHudReportsEveryShowAndHideAndBringsBackWhatItHid()
    {
        EngineHost.Tick();
        int shown = 0, hidden = 0;
        _ui.OnShowAnimDone += () => shown++;
        _ui.OnHideAnimDone += () => hidden++;

        _ui.ShowUI();
        _ui.HideUI(true, true, true, true, true); // a window opens before the HUD is in
        EngineHost.RunSeconds(1.5f);
        Assert.Equal((1, 1, false), (shown, hidden, _ui.IsUiVisible));
        Assert.True(_ui.ShowSoftMoneyPanel()); // hidden before: the window that shows it hides it again

        _ui.ShowChangeLocationSuggestionText(); // the global quest is done: the way on shows ...
        _ui.HideUI(true, true, true, true, true);
        _ui.ShowUI();
        EngineHost.RunSeconds(1.5f);
        Assert.Equal((2, 2, true), (shown, hidden, _ui.IsUiVisible));
        Assert.False(_ui.ShowHardMoneyPanel()); // already there: the window leaves it
        var changeLocation = ((Component)EngineHost.GetField(_ui, "_changeLocationButton")).GetComponent<RectTransform>();
        Assert.Equal(110f, changeLocation.anchoredPosition.y, 1); // ... and comes back with the HUD
        AssertNoExceptions();
    }

    [Fact]
    public void LocationPetTakenOffItsToyGoesBackToItsOwnMoves()
    {
        _user.pets.Add(2, "Tom");
        var cat = Cat();
        var basket = Holder<ToyController>(CatBasket, new Vector3(4, 0, 0), true, "fbx/helper", "DropPoint");
        UnityEngine.Random.InitState(7);
        EngineHost.Tick();

        Tap(basket);
        EngineHost.RunSeconds(3f); // at the basket, playing
        cat.currentToy = null; // the pets panel shows it (PetPanel.ShowPet) ...
        cat.Deactivate();
        cat.DeactivateAction(); // ... and closes (PetPanel.OnClose)
        cat.Deactivate();
        cat.Activate();
        var stand = cat.transform.position;
        EngineHost.RunSeconds(60f);

        Assert.NotEqual(stand, cat.transform.position); // it walks about again
        AssertNoExceptions();
    }

    [Fact]
    public void LocationPetTellsWhenItComesIntoAndLeavesTheView()
    {
        var rabbit = Rabbit();
        var seen = new List<string>();
        Action<PetController> onVisible = pet => seen.Add("in"), onInvisible = pet => seen.Add("out");
        PetController.OnPetBecameVisible += onVisible;
        PetController.OnPetBecameInvisible += onInvisible;

        EngineHost.RunSeconds(1f); // before the camera (PhrasesManager lets it speak)
        rabbit.MoveTo(new Vector3(-200, 0, 0)); // runs far off to the side
        EngineHost.RunUntil(() => rabbit.transform.position.x == -200, 6000);
        EngineHost.RunSeconds(1f);
        rabbit.transform.position = Vector3.zero;
        EngineHost.RunSeconds(1f);
        rabbit.gameObject.SetActive(false); // a quest takes it away
        PetController.OnPetBecameVisible -= onVisible;
        PetController.OnPetBecameInvisible -= onInvisible;

        Assert.Equal(new[] { "in", "out", "in", "out" }, seen);
        AssertNoExceptions();
    }
}
