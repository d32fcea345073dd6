/*
 * Tests the game's window stack, its alert, pet rename, settings and language windows, the Loader
 * scene, the back key, the tutorial bubble, the admin HUD menu and the debug logger by driving the
 * game's own components on the scripted EngineHost. Each test gets a fresh player from the field
 * initializer, builds the scene objects it needs with LoadSceneWindows or LoadSceneHud, then
 * advances time with Tick, RunFrames or RunSeconds before asserting. Those builders make blank
 * objects with Asset (outside the scenes) or Child (under a scene object) and wire them into
 * serialized fields by name. Dispose clears static state and the engine so the next test in the
 * shared "Engine" collection starts empty.
 */
using System;
using System.Linq;
using Garmerel.Log;
using Garmerel.Log.Node;
using Garmerel.Log.Widget;
using Garmerel.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestCatalog;

/// <summary>
/// The window stack, the alert and pet rename windows, the tutorial bubble and the debug HUD through
/// the game's own code. Window prefabs
/// are engine data this source does not hold, so each test builds a blank one (the window component
/// and what its Load reads) and wires it into WindowsManager's prefab field, as the scene would.
/// </summary>
[Collection("Engine")]
public class WindowTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so this initializer gives each test its own
    /// clean engine, empty persistent folder and new player before the test body runs.
    /// </summary>
    private UserData _user = StartPlayer();

    public void Dispose()
    {
        // A static flag that the clear-data test leaves set; resetting it here keeps it from
        // leaking into whichever test runs next.
        ClearDataNode.clearingInProgress = false;
        EngineHost.Reset();
    }

    [Fact]
    public void WindowStackHidesShowsAndReleasesTheCurtain()
    {
        // The alert is shown twice, so both windows come from the same prefab and share one
        // curtain on the canvas.
        var manager = LoadSceneWindows();
        int closedEvents = 0, allClosed = 0;
        manager.OnWindowClosed += w => closedEvents++;
        manager.OnAllWindowsClose += () => allClosed++;

        manager.ShowAlertWindow("first", "", null);
        var first = manager.GetLasOpened();
        manager.ShowAlertWindow("second", "", null);
        var second = manager.GetLasOpened();
        int secondDone = 0;
        second.OnCloseDone += w => secondDone++;
        // Two frames let the second Show hide the first window before its state is read.
        EngineHost.RunFrames(2);

        Assert.True(first.gameObject.activeSelf); // hidden: its body parked, still readable for its next Show
        // 1200 is the same parked offset a closed alert's body reaches in the alert test, so a
        // hidden window is parked where a closing one ends.
        Assert.Equal(1200f, ((RectTransform)first.transform.Find("Body")).anchoredPosition.y, 3);
        Assert.True(second.gameObject.activeSelf);
        Assert.Equal(2, manager.GetOpenWindowsCount());
        // Two open windows still mean a single curtain clone under the canvas.
        Assert.Single(Curtains(manager));

        second.Close();
        second.Close(); // a second close does nothing more
        Assert.True(first.gameObject.activeSelf);
        Assert.Equal(1, manager.GetOpenWindowsCount());
        Assert.Equal(1, closedEvents);
        // The curtain stays while any window remains in the stack; here the first window is still
        // open.
        Assert.True(manager.IsCurtainExist);
        Assert.Equal(0, allClosed);

        manager.CloseAll(true); // ends only if each close leaves the stack at once
        // After CloseAll the all-closed event has fired once and the closed count reaches 2: one
        // for the second window earlier and one for the first now.
        Assert.Equal(1, allClosed);
        Assert.Equal(2, closedEvents);
        Assert.False(manager.IsCurtainExist);
        // With the stack empty there is nothing to close, so this returns false.
        Assert.False(manager.CloseLastOpened());

        // One second lets the closing slides finish; Unity's overloaded == then reports the
        // destroyed windows as null.
        EngineHost.RunSeconds(1f);
        Assert.True(first == null && second == null);
        // OnCloseDone fired only once for the second window, despite its two Close calls.
        Assert.Equal(1, secondDone);
        Assert.Empty(Curtains(manager));
    }

    [Fact]
    public void AlertWindowShowsItsTextsAndCallsBackOnOk()
    {
        var manager = LoadSceneWindows();
        WindowController begun = null, closed = null;
        int called = 0;
        // Records the window passed to OnWindowBeginShow, so the test can check it is the alert
        // just opened.
        manager.OnWindowBeginShow += w => begun = w;

        manager.ShowAlertWindow("Title", "Description", () => called++);
        var alert = (AlertWindow)manager.GetLasOpened();
        alert.OnCloseDone += w => closed = w;
        var title = alert.transform.Find("Title").GetComponent<TMP_Text>();
        var body = (RectTransform)alert.transform.Find("Body");

        Assert.Same(alert, begun);
        Assert.Equal("Title", title.text);
        Assert.Equal("Description", alert.transform.Find("Description").GetComponent<Text>().text);
        // After a second the show animation has finished: the title is fully opaque and the body
        // has slid to y 0.
        EngineHost.RunSeconds(1f);
        Assert.Equal(1f, title.alpha);
        Assert.Equal(0f, body.anchoredPosition.y, 3);

        // The OK button sits under the Buttons group, which is why the path is Buttons/OkBtn.
        alert.transform.Find("Buttons/OkBtn").GetComponent<Button>().OnPointerClick(null);
        Assert.Equal(1, called);
        // The window leaves the stack as soon as OK is clicked, before its close animation ends.
        Assert.Equal(0, manager.GetOpenWindowsCount());
        Assert.Null(closed); // still sliding away

        EngineHost.RunSeconds(0.5f);
        Assert.Same(alert, closed);
        Assert.Equal(1200f, body.anchoredPosition.y, 3);
        Assert.True(alert == null);
    }

    [Fact]
    public void PetRenameWindowRenamesThePetAndCallsBackOnceClosed()
    {
        var manager = LoadSceneWindows();
        // Pet 1 starts as "Tom", so the name field opens already filled with the current name.
        _user.pets.Add(1, "Tom");
        int closed = 0, ended = 0;
        Action onEnd = () => ended++;
        // OnEnd is a static event, so the handler is removed in finally; a failed assert would
        // otherwise leave it attached for later tests.
        PetRenameWindow.OnEnd += onEnd;
        try
        {
            manager.ShowPetRenameWindow(1, () => closed++);
            var window = manager.GetLasOpened();
            var field = window.transform.Find("Name").GetComponent<InputField>();
            Assert.Equal("Tom", field.text);

            // The padding checks that the window trims the name before storing it: " Whiskers " is
            // saved as "Whiskers".
            field.text = " Whiskers ";
            window.transform.Find("Apply").GetComponent<Button>().OnPointerClick(null);
            EngineHost.RunSeconds(0.5f);

            Assert.Equal("Whiskers", _user.pets.GetName(1));
            Assert.Equal(1, closed);
            Assert.Equal(1, ended);
            LogManager.Instance.SetTableFromFile(); // offline: the log went to the file
            // Exactly one rename entry is logged, with status "apply".
            Assert.Equal("apply", LogManager.Instance.Table.petRename.Single().status);
            Assert.True(window == null);
        }
        finally
        {
            PetRenameWindow.OnEnd -= onEnd;
        }
    }

    [Fact]
    public void SettingsWindowReopensAndItsLanguageWindowLoadsTheLanguageLeavingNoWindow()
    {
        var manager = LoadSceneWindows();
        // Picking a language ends in the Loader scene, so one is registered for this test and
        // taken out again in finally.
        EngineHost.RegisterScene("Loader", scene => BuildLoaderScene());
        try
        {
            int closed = 0;
            manager.ShowSettingsWindow(() => closed++);
            var settings = manager.GetLasOpened();
            ButtonOf(settings, "_languageBtn").OnPointerClick(null);
            // Closing the language window with its close button brings the settings window back as
            // the top of the stack.
            ButtonOf(manager.GetLasOpened(), "_closeBtn").OnPointerClick(null);
            EngineHost.RunSeconds(0.5f);

            Assert.Same(settings, manager.GetLasOpened()); // shown again, with its texts
            // The logout label matches the current locale, showing the settings texts were filled
            // again when it reappeared.
            Assert.Equal(Localization.Instance.locale.windows.settings.logout, ButtonOf(settings, "_socialLogoutBtn").GetComponentInChildren<Text>(true).text);
            ButtonOf(settings, "_languageBtn").OnPointerClick(null);
            var language = manager.GetLasOpened();
            ButtonOf(language, "_german").OnPointerClick(null);
            // Three seconds cover the loader animation and the language load that follows the
            // German button.
            EngineHost.RunSeconds(3f);

            Assert.Equal("De", SettingsManager.GetLanguage());
            Assert.Equal("Wird geladen...", Localization.Instance.locale.scenes.loader.text);
            Assert.Equal(0, manager.GetOpenWindowsCount());
            Assert.True(settings == null && language == null);
            Assert.Equal(1, closed);
            // The language switch must not log any exception along the way.
            Assert.DoesNotContain(EngineHost.Logs, l => l.Type == LogType.Exception);
        }
        finally
        {
            // The registered scene list survives EngineHost.Reset, so the Loader scene is removed
            // here or later boot tests would find it.
            RemoveLastScenes(1);
        }
    }

    [Fact]
    public void ShowLoaderOverAShownLoaderRunsItsActionOnceTheFirstIsGone()
    {
        EngineHost.RegisterScene("Loader", scene => BuildLoaderScene());
        try
        {
            int first = 0, second = 0;
            SceneLoader.ShowLoader(() => first++, false);
            EngineHost.RunSeconds(1f);
            SceneLoader.ShowLoader(() => second++, false); // asked while the first loader is still up
            // Hiding the first loader is what lets the queued second request go ahead; after two
            // more seconds each action has run once.
            SceneLoader.HideLoader(null);
            EngineHost.RunSeconds(2f);

            Assert.Equal(1, first);
            Assert.Equal(1, second);
        }
        finally
        {
            RemoveLastScenes(1);
        }
    }

    [Fact]
    public void BackKeyClosesTheTopWindow()
    {
        var manager = LoadSceneWindows();
        // A Main object is needed in the scene for the back key to reach the window stack in this
        // test.
        EngineHost.CreateSceneObject("Main", typeof(Main));
        Main.SetCloseOnBackKeyState(); // as in a new process
        manager.ShowAlertWindow("under", "", null);
        manager.ShowAlertWindow("top", "", null);
        var top = manager.GetLasOpened();
        // Both alerts get two frames to settle before Escape is pressed.
        EngineHost.RunFrames(2);

        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.RunSeconds(0.5f);

        Assert.True(top == null);
        // Only the top alert closes; the one under it stays open.
        Assert.Equal(1, manager.GetOpenWindowsCount()); // one press, one window
    }

    [Fact]
    public void TutorialBubbleReplacesTheLastOneAndLeavesTheStackAlone()
    {
        var manager = LoadSceneWindows();
        int closedEvents = 0;
        manager.OnWindowClosed += w => closedEvents++;
        manager.ShowAlertWindow("under", "", null);

        var old = manager.ShowTutorialBubble("first");
        // Showing a second bubble finds the first clone and destroys it, so only one bubble exists
        // at a time.
        var bubble = manager.ShowTutorialBubble("second");
        EngineHost.RunFrames(2);

        Assert.True(old == null); // the earlier clone is found and destroyed
        Assert.Equal("second", bubble.transform.Find("Text").GetComponent<Text>().text);
        Assert.True(bubble.gameObject.activeSelf);
        // The bubble is not counted in the window stack; only the alert underneath is.
        Assert.Equal(1, manager.GetOpenWindowsCount());

        bubble.Close();
        EngineHost.RunSeconds(0.5f);
        Assert.True(bubble == null);
        // Closing the bubble raises no OnWindowClosed, and the alert and its curtain stay in
        // place.
        Assert.Equal(0, closedEvents);
        Assert.True(manager.IsCurtainExist);
        Assert.Equal(1, manager.GetOpenWindowsCount());
    }

    [Fact]
    public void HudMenuShowsItsNodesAndAToggleNodeOpensItsWidget()
    {
        var hud = LoadSceneHud();
        var menu = hud.transform.Find("Menu").gameObject;
        var widget = hud.transform.Find("PlayLevelWidget").gameObject;

        hud.transform.Find("OpenButton").GetComponent<Button>().OnPointerClick(null);
        Assert.True(menu.activeSelf);
        Assert.True(menu.transform.Find("PlayLevel").gameObject.activeSelf);
        // The menu shows only the nodes that belong to the current scene; RemoveTurns stays hidden
        // outside the Level scene.
        Assert.False(menu.transform.Find("RemoveTurns").gameObject.activeSelf); // Level scene only

        var toggle = menu.transform.Find("PlayLevel").GetComponent<Toggle>();
        toggle.OnPointerClick(null);
        Assert.True(widget.activeSelf);
        // Opening the toggle ties the widget back to the PlayLevel node that opened it.
        Assert.Same(menu.transform.Find("PlayLevel").GetComponent<HUDNode>(), widget.GetComponent<HUDWidget>().ParentNode);

        widget.transform.Find("Cancel").GetComponent<Button>().OnPointerClick(null);
        Assert.False(widget.activeSelf);
        // Cancel both hides the widget and turns the toggle back off.
        Assert.False(toggle.isOn);

        toggle.OnPointerClick(null); // opens again, with one listener on its buttons
        widget.transform.Find("Cancel").GetComponent<Button>().OnPointerClick(null);
        Assert.False(widget.activeSelf);
        Assert.False(toggle.isOn);
    }

    [Fact]
    public void HudClearDataDeletesTheSaveAndQuits()
    {
        // Saving first writes the player's key into PlayerPrefs, so the test can see the
        // clear-data node delete it.
        _user.Save();
        // The save key is the platform and id joined by an underscore, the same key
        // TestCatalog.Reload reads.
        var saveKey = SettingsManager.GetPlatform() + "_" + SettingsManager.GetId();
        Assert.True(PlayerPrefs.HasKey(saveKey));
        var hud = LoadSceneHud();
        var menu = hud.transform.Find("Menu").gameObject;
        hud.transform.Find("OpenButton").GetComponent<Button>().OnPointerClick(null);

        menu.transform.Find("ClearData").GetComponent<Button>().OnPointerClick(null);

        Assert.False(PlayerPrefs.HasKey(saveKey));
        Assert.True(ClearDataNode.clearingInProgress);
        Assert.False(menu.activeSelf);
        // The quit request shows up only after one more engine tick, not in the click itself.
        EngineHost.Tick();
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void DebugLoggerKeepsTheLogAfterLoad()
    {
        // MessageLog is static and outlives earlier tests, so it is emptied before the logger is
        // created.
        DebugLogger.MessageLog.Clear();
        EngineHost.CreateSceneObject("DebugLogger", typeof(DebugLogger));
        Debug.Log("before load");

        UnityEngine.Object.FindObjectOfType<DebugLogger>().Load(); // as LoadScene.TrySendDebugLogs
        Debug.LogWarning("after load");

        // Only what was logged after Load remains, with the log type in brackets before the text;
        // the message from before Load is gone.
        Assert.Equal(new[] { "[Warning] after load" }, DebugLogger.MessageLog);
    }

    /// <summary>
    /// WindowsManager and Canvas as the Load scene holds them, with the alert, pet rename, tutorial
    /// bubble and curtain prefabs wired into their serialized fields.
    /// </summary>
    private static WindowsManager LoadSceneWindows()
    {
        // The callback fills the manager's prefab fields: alert, curtain, tutorial bubble, pet
        // rename, the mobile platform holder with its settings window, and the language window.
        EngineHost.CreateSceneObject("WindowsManager", null, true, go =>
        {
            var manager = go.GetComponent<WindowsManager>();
            EngineHost.SetField(manager, "_alert", AlertPrefab());
            EngineHost.SetField(manager, "_curtainPrefab", Asset<Image>("Curtain", null));
            var bubble = Asset<TutorialBubble>("TutorialBubble", null);
            EngineHost.SetField(bubble, "_text", Asset<Text>("Text", bubble.transform));
            EngineHost.SetField(manager, "_tutorialBubble", bubble.transform);
            EngineHost.SetField(manager, "_petRename", PetRenamePrefab());
            var platform = Asset<MobilePlatformWindowsManager>("MobilePlatform", null);
            // The settings window is reached through MobilePlatformWindowsManager's _Settings
            // field, not through a field on the manager itself.
            EngineHost.SetField(platform, "_Settings", LabelledPrefab<MobileSettingsWindow>(false, "_soundBtn", "_musicBtn", "_languageBtn", "_supportBtn", "_rateBtn", "_socialLoginBtn", "_socialLogoutBtn"));
            EngineHost.SetField(manager, "_mobilePlatform", platform);
            // The language buttons are built in rows (inRows true) because the language window
            // animates them through CanvasGroups.
            EngineHost.SetField(manager, "_language", LabelledPrefab<LanguageWindow>(true, "_russian", "_english", "_german", "_french", "_italian", "_spanish", "_closeBtn"));
        }, typeof(WindowsManager), typeof(DontDestroyOnLoad));
        EngineHost.CreateSceneObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
        // One Tick lets the new objects start before WindowsManager.Instance is read.
        EngineHost.Tick();
        return WindowsManager.Instance;
    }

    /// <summary>A blank AlertWindow prefab: what its Load and Show read, and a body to slide.</summary>
    private static Transform AlertPrefab()
    {
        var alert = Asset<AlertWindow>("AlertWindow", null);
        // OkBtn goes under a Buttons group, matching the Buttons/OkBtn path the alert test clicks
        // through.
        var buttons = Asset<CanvasGroup>("Buttons", alert.transform);
        EngineHost.SetField(alert, "_title", Asset<TextMeshProUGUI>("Title", alert.transform));
        EngineHost.SetField(alert, "_description", Asset<Text>("Description", alert.transform));
        EngineHost.SetField(alert, "_okBtn", Asset<Button>("OkBtn", buttons.transform));
        // Asset returns the object's own transform for RectTransform, so no second transform
        // component is added to Body.
        EngineHost.SetField(alert, "_body", Asset<RectTransform>("Body", alert.transform).transform);
        return alert.transform;
    }

    /// <summary>A blank PetRenameWindow prefab: its name field, buttons (Apply with its label) and title.</summary>
    private static Transform PetRenamePrefab()
    {
        var window = Asset<PetRenameWindow>("PetRenameWindow", null);
        var apply = Asset<Button>("Apply", window.transform);
        // The label is only made, not stored; it is found as a child of the Apply button rather
        // than through a field.
        Asset<Text>("Label", apply.transform);
        EngineHost.SetField(window, "_name", Asset<InputField>("Name", window.transform));
        EngineHost.SetField(window, "_cancelButton", Asset<Button>("Cancel", window.transform));
        EngineHost.SetField(window, "_applyButton", apply);
        EngineHost.SetField(window, "_title", Asset<TextMeshProUGUI>("Title", window.transform));
        return window.transform;
    }

    /// <summary>
    /// A blank window prefab whose buttons carry a Text label (in rows with a CanvasGroup when inRows,
    /// as the language window animates them); placeholders fill the rest.
    /// </summary>
    private static Transform LabelledPrefab<T>(bool inRows, params string[] buttons) where T : WindowController
    {
        // Naming the object after T keeps each prefab's name distinct, for example
        // "LanguageWindow".
        var window = Asset<T>(typeof(T).Name, null);
        foreach (var name in buttons)
        {
            // With inRows each button gets its own Row parent carrying a CanvasGroup; otherwise it
            // sits directly under the window.
            var button = Asset<Button>(name, inRows ? Asset<CanvasGroup>("Row", window.transform).transform : window.transform);
            Asset<Text>("Label", button.transform);
            // The field name is the button name, so every name passed in must match a serialized
            // field of T exactly.
            EngineHost.SetField(window, name, button);
        }
        EngineHost.FillPlaceholders(window);
        return window.transform;
    }

    private static Button ButtonOf(WindowController window, string button)
    {
        // The field is read by name, so a misspelled name or a field that does not hold a Button
        // fails at this line.
        return (Button)EngineHost.GetField(window, button);
    }

    /// <summary>The Loader scene: its animator goes to "idle" on start and to "end" once loaded, as LoaderScene waits for.</summary>
    private static void BuildLoaderScene()
    {
        EngineHost.CreateSceneObject("Loader", null, true, go =>
        {
            var animator = go.AddComponent<Animator>();
            // The controller starts in "hidden", moves to "idle" when the "start" condition is set
            // and to "end" when "isLoaded" is set; these are the states LoaderScene waits for.
            animator.runtimeAnimatorController = new RuntimeAnimatorController().AddState("hidden")
                .AddTransition("hidden", "idle", "start", AnimatorConditionMode.If).AddTransition("idle", "end", "isLoaded", AnimatorConditionMode.If);
            var events = go.AddComponent<AnimatorStateEvent>();
            events.animator = animator;
            EngineHost.SetField(go.GetComponent<LoaderScene>(), "_animator", animator);
            EngineHost.SetField(go.GetComponent<LoaderScene>(), "_stateEvent", events);
            // _loading is left empty on purpose, so LoaderScene runs without that object.
            EngineHost.LeaveNull(go.GetComponent<LoaderScene>(), "_loading");
        }, typeof(LoaderScene));
    }

    private static GameObject[] Curtains(WindowsManager manager)
    {
        var canvas = manager.GetCurrentCanvas().transform;
        // Instantiated curtains get Unity's "(Clone)" suffix, so matching that name counts only
        // curtain copies on the canvas.
        return Enumerable.Range(0, canvas.childCount).Select(i => canvas.GetChild(i).gameObject).Where(g => g.name == "Curtain(Clone)").ToArray();
    }

    /// <summary>
    /// The HUD as the Load scene holds it: an inactive child of the canvas, its menu of nodes and a
    /// widget, activated as LoadScene does for admins.
    /// </summary>
    private static HUDDelegate LoadSceneHud()
    {
        var canvas = EngineHost.CreateSceneObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
        EngineHost.CreateSceneObject("HUDDelegate", canvas.transform, false, go =>
        {
            var hud = go.GetComponent<HUDDelegate>();
            var menu = Child<RectTransform>("Menu", go.transform).gameObject;
            EngineHost.SetField(hud, "_openButton", Child<Button>("OpenButton", go.transform));
            EngineHost.SetField(hud, "_menu", menu);

            var widget = Child<PlayLevelWidget>("PlayLevelWidget", go.transform);
            // The widget starts hidden; only the PlayLevel toggle shows it.
            widget.gameObject.SetActive(false);
            EngineHost.SetField(widget, "_applyBtn", Child<Button>("Apply", widget.transform));
            EngineHost.SetField(widget, "_cancelBtn", Child<Button>("Cancel", widget.transform));
            EngineHost.SetField(widget, "_inputLevelField", Child<InputField>("Level", widget.transform));

            var playLevel = Child<PlayLevelNode>("PlayLevel", menu.transform);
            // Each node's toggle or button is added on the node's own object, so clicking the
            // node's object reaches that control.
            EngineHost.SetField(playLevel, "_toggle", playLevel.gameObject.AddComponent<Toggle>());
            EngineHost.SetField(playLevel, "_widget", widget);
            var removeTurns = Child<RemoveTurnsNode>("RemoveTurns", menu.transform);
            EngineHost.SetField(removeTurns, "_button", removeTurns.gameObject.AddComponent<Button>());
            var clearData = Child<ClearDataNode>("ClearData", menu.transform);
            EngineHost.SetField(clearData, "_button", clearData.gameObject.AddComponent<Button>());
        }, typeof(HUDDelegate));

        // Instance is set even while the HUD object is inactive, before the next line switches it
        // on.
        Assert.NotNull(HUDDelegate.Instance); // found while inactive
        HUDDelegate.Instance.gameObject.SetActive(true); // LoadScene, for admins
        return HUDDelegate.Instance;
    }

    /// <summary>A GameObject outside the scenes (prefab-like), under parent when given, carrying T.</summary>
    private static T Asset<T>(string name, Transform parent) where T : Component
    {
        // A placeholder lives outside the loaded scenes, so scene teardown does not touch it, much
        // like a prefab asset.
        var go = EngineHost.CreatePlaceholder<GameObject>(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return typeof(T) == typeof(RectTransform) ? (T)(Component)go.transform : go.AddComponent<T>();
    }

    /// <summary>A child of a scene object not yet active, carrying T (it wakes with its parent).</summary>
    private static T Child<T>(string name, Transform parent) where T : Component
    {
        // Created with a RectTransform from the start, so the RectTransform case at the return
        // gets a real RectTransform and UI children lay out under it.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return typeof(T) == typeof(RectTransform) ? (T)(Component)go.transform : go.AddComponent<T>();
    }
}
