using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Garmerel.Native.Crossplatform;
using Garmerel.Server;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's server jobs through the game's own code, under the engine stand-in, against the
/// game-server stand-in on a loopback port.
/// </summary>
[Collection("Engine")]
public class ServerTests : IDisposable
{
    private const string ClientVersion = "1.0.1"; // DeviceInfo.BundleVersion "1.0" + "." + VersionCode 1

    private readonly string _dir;
    private readonly string _catalogPath;
    private GameServer _server;

    public ServerTests()
    {
        // A GUID-named temp folder per test instance keeps each test's files apart from other
        // tests and from leftovers.
        _dir = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_dir);
        _catalogPath = Path.Combine(_dir, "Library_en.json");
        // Written with the client's own version, so the version check passes unless a test
        // rewrites it.
        WriteCatalogue(ClientVersion);
        _server = GameServer.Start(_dir);
        _server.MapHosts();
        // Engine log echo is on only when SERVER_TESTS_LOG is exactly "1".
        EngineHost.EchoLog = Environment.GetEnvironmentVariable("SERVER_TESTS_LOG") == "1";
        StartDevice("device-a");
    }

    public void Dispose()
    {
        // The server is stopped and the host mapping removed before the engine reset; a failed
        // delete of the folder is swallowed, so cleanup cannot fail the test.
        _server.Dispose();
        GameServer.UnmapHosts();
        EngineHost.Reset();
        try
        {
            Directory.Delete(_dir, true);
        }
        catch (Exception)
        {
        }
    }

    [Fact]
    public void RegisterGivesANewPlayerIdAndKeepsIt()
    {
        // The first id comes from a register request, which also marks the register as new.
        var id = GenerateUniqueId();
        Assert.False(string.IsNullOrEmpty(id));
        Assert.True(SharedPrefs.isNewRegister);
        Assert.Equal(1, _server.CountRequests("register"));

        // The next run reads the kept id and does not register again.
        StartDevice("device-a");
        // A second start of device-a reads the kept id, so the register count stays at 1.
        Assert.Equal(id, GenerateUniqueId());
        Assert.Equal(1, _server.CountRequests("register"));
    }

    [Fact]
    public void SyncKeepsTheSaveAndASecondDeviceGetsItBack()
    {
        LoadCatalogue();
        UserData.Instance = new UserData();
        UserData.Instance.UserName = "Whiskers";
        // A save with a name and 77 crystals is synced; the server keeps it under the player's
        // unique id.
        UserData.Instance.money.SetValue((int)MoneyType.Crystal, 77);
        Assert.Equal(Request.ResponseStatus.OK, Await<SyncResponse>(cb => RequestSync.Default(cb)).Item1);
        var id = SharedPrefs.UniqueId;
        Assert.Contains("Whiskers", _server.GetKeptGame(id));

        // Another device with the player's id but no local save: the loader's safe-mode sync.
        StartDevice("device-b");
        // device-b gets device-a's id in PlayerPrefs but no local save, so the name and crystals
        // can only come from the server.
        PlayerPrefs.SetString(SharedPrefs.UNIQUE_ID_SAVE_KEY, id);
        LoadCatalogue();
        UserData.Instance = new UserData();
        var reply = Await<SyncResponse>(cb => RequestSync.SafeMode(cb));
        Assert.Equal(Request.ResponseStatus.OK, reply.Item1);
        UserData.Instance.LoadFromSync(reply.Item2);

        Assert.Equal("Whiskers", UserData.Instance.UserName);
        Assert.Equal(77, UserData.Instance.money.GetCount((int)MoneyType.Crystal));
        // The id is set from the sync reply, so it is no longer 0.
        Assert.NotEqual(0, UserData.Instance.id);
        // Saved under the key the next start's LoadUser reads.
        Assert.True(PlayerPrefs.HasKey(SettingsManager.GetPlatform() + "_" + SettingsManager.GetId()));
    }

    [Fact]
    public void APaidBankPackGivesItsCrystalsOnceAndTheNextPurchaseIsUnpaid()
    {
        LoadCatalogue();
        UserData.Instance = new UserData();
        UserData.Instance.Init();
        LogManager.Instance.Init();
        IAPManager.Instance.InitializePurchasing();
        // Purchasing must finish initialising within 100 frames before the bank is used.
        Assert.True(EngineHost.RunUntil(() => IAPManager.Instance.IsInitialized(), 100));
        LoadSceneWindows();
        var crystals = UserData.Instance.money.GetCount((int)MoneyType.Crystal);

        StandInStore.PayNextPurchase();
        var pack = BuyFromBank();
        Assert.True(pack.amount > 0);
        Assert.Equal(crystals + pack.amount, UserData.Instance.money.GetCount((int)MoneyType.Crystal)); // as many as the card shows
        // The billing callback reaches the server once, carrying the store product id and the bank
        // pack's id.
        Assert.True(EngineHost.RunUntil(() => _server.CountRequests("billing.callback") == 1, 600));
        var callback = _server.Received.Find(r => r.Method == "billing.callback").Fields;
        Assert.Equal(pack.StoreIdentifier, callback["productId"]);
        Assert.Equal(pack.id.ToString(), callback["bankId"]);
        EngineHost.RunSeconds(1f);
        // The reply (a player with no validated payment) leaves the figures of the purchase.
        Assert.Equal(pack.price, UserData.Instance.Paid);

        // The drop is taken and the bank closes; the next pack bought is not paid.
        var bank = (NewBankWindow)WindowsManager.Instance.GetLasOpened();
        ((Button)EngineHost.GetField(bank, "_completeButton")).OnPointerClick(null);
        // bank == null relies on a destroyed Unity object comparing equal to null, so this waits
        // until the bank window is destroyed.
        Assert.True(EngineHost.RunUntil(() => bank == null, 600));
        BuyFromBank();
        EngineHost.RunSeconds(1f);
        // The unpaid buy changes nothing: the crystals, the callback count and Paid all stay as
        // they were after the first buy.
        Assert.Equal(crystals + pack.amount, UserData.Instance.money.GetCount((int)MoneyType.Crystal));
        Assert.Equal(1, _server.CountRequests("billing.callback"));
        Assert.Equal(pack.price, UserData.Instance.Paid);
    }

    [Fact]
    public void ALanguageChangeOnlineLoadsTheAskedLanguage()
    {
        // The German catalogue archive is copied into the server's folder.
        File.Copy(Path.Combine(EngineHost.StreamingAssetsPath, "Library_de.zip"), Path.Combine(_dir, "Library_de.zip"));
        LoadCatalogue();
        var done = false;
        // As the language window does behind its loader.
        SettingsManager.SetLanguage(Localization.Languages.De.ToString());
        LibraryManager.Instance.LoadLanguage(() => done = true);
        Assert.True(EngineHost.RunUntil(() => done, 600));

        Assert.Equal("De", _server.Received.FindLast(r => r.Method == "lib").Fields["lang"]);
        // The skip text comes from the German catalogue, which shows the loaded locale is the one
        // asked for.
        Assert.Equal("Überspringen", Localization.Instance.locale.common.introSkipText);
    }

    [Fact]
    public void UpdateLibraryWritesTheServersCatalogue()
    {
        // The server's catalogue gets version 7.7.7; finding that string in the written
        // Library.txt shows the file came from the server.
        WriteCatalogue("7.7.7");
        var done = false;
        var failed = false;
        LibraryManager.Instance.UpdateLibrary(() => done = true, true, () => failed = true);
        Assert.True(EngineHost.RunUntil(() => done || failed, 600));
        Assert.True(done);
        var library = File.ReadAllText(Path.Combine(Application.persistentDataPath, "Library", "Library.txt"));
        Assert.Contains("7.7.7", library);
    }

    [Fact]
    public void AppVersionCheckReadsTheServersVersion()
    {
        WriteCatalogue("9.0.0");
        // 9.0.0 differs from the client's 1.0.1, so the check reports the app as not actual;
        // writing 1.0.1 back makes it actual again.
        Assert.False(CheckVersion());
        WriteCatalogue(ClientVersion);
        Assert.True(CheckVersion());
    }

    [Fact]
    public void LogUploadSendsTheTableAndKeepsNothingBack()
    {
        LoadCatalogue();
        UserData.Instance = new UserData();
        LogManager.Instance.Init();
        // Session 4242 is the marker looked for both in the upload and in any leftover file.
        LogManager.Instance.Table.AddSession(4242);
        LogManager.Instance.TrySend();
        Assert.True(EngineHost.RunUntil(() => _server.CountRequests("stat.log") == 1, 600));
        // Five more frames let the upload's reply be handled before the file is checked.
        EngineHost.RunFrames(5);

        var message = _server.Received.Find(r => r.Method == "stat.log").Fields["message"];
        Assert.Contains("\"session_id\":4242", message);
        // Each log list goes under a type of its own (skin chests apart from chests).
        var types = JsonNode.Parse(message).AsArray().Select(m => (string)m["type"]).ToList();
        Assert.Equal(types.Count, types.Distinct().Count());
        // A failed upload would have written the batch to LogTable.bin for the next try.
        var file = Path.Combine(Application.persistentDataPath, "LogTable.bin");
        Assert.True(!File.Exists(file) || !File.ReadAllText(file).Contains("4242"));
    }

    [Fact]
    public void CheckInternetOnlineAndOffline()
    {
        // Online, the check passes after at least one ping; after unmapping the hosts and
        // forgetting the kept result it must fail.
        Assert.True(CheckInternet());
        Assert.True(_server.CountRequests("ping") >= 1);

        GameServer.UnmapHosts();
        ForgetInternetCheck();
        Assert.False(CheckInternet());
    }

    [Fact]
    public void BundlesDownloadWithProgressFromTheCanvasStaticUrl()
    {
        var canvas = Await<CanvasResponse>(cb => RequestCanvas.Default(cb));
        Assert.Equal(Request.ResponseStatus.OK, canvas.Item1);
        Main.staticUrl = canvas.Item2._game.game.staticUrl;
        Assert.StartsWith("http://127.0.0.1:", Main.staticUrl);

        var progress = new List<float>();
        var done = false;
        var loader = new ParallelBundleLoader(Bundles("cat", "dog", "box"), () => done = true, () => Assert.Fail("download error"),
            (index, p) => progress.Add(index + p));
        loader.StartLoading(-1);
        Assert.True(EngineHost.RunUntil(() => done, 600));

        // One asset request per bundle: three in all, with the first bundle cached afterwards.
        Assert.Equal(3, _server.CountRequests("asset"));
        Assert.Contains(progress, p => p > 0f);
        Assert.True(DLCManager.IsCached("bundles/cat"));
    }

    [Fact]
    public void BundleDownloadRetriesWhenTheServerIsBack()
    {
        Main.staticUrl = "dw.static.example/pets/"; // the shipped CDN host, mapped to the stand-in
        // The server is stopped before loading, so the first loader reports exactly one error and
        // never finishes.
        _server.Dispose();

        var done = false;
        var errors = 0;
        new ParallelBundleLoader(Bundles("owl"), () => done = true, () => errors++).StartLoading(-1);
        Assert.True(EngineHost.RunUntil(() => errors == 1, 600));
        Assert.False(done);

        // The server is back (the loader's retry builds a new loader, as LoadScene.PreloadAssets does).
        _server = GameServer.Start(_dir);
        _server.MapHosts();
        new ParallelBundleLoader(Bundles("owl"), () => done = true, () => errors++).StartLoading(-1);
        Assert.True(EngineHost.RunUntil(() => done, 600));
        Assert.Equal(1, errors);
        // The retry makes one asset request, and the error count stays at 1.
        Assert.Equal(1, _server.CountRequests("asset"));
    }

    // ---- helpers ----

    /// <summary>
    /// The server's catalogue: the shipped one with the given app version.
    /// </summary>
    private void WriteCatalogue(string appVersion)
    {
        var catalogue = JsonNode.Parse(TestCatalog.Catalogue());
        // control.client.app_version is the only field changed in the shipped catalogue.
        catalogue["control"]["client"]["app_version"] = appVersion;
        File.WriteAllText(_catalogPath, catalogue.ToJsonString());
    }

    /// <summary>
    /// The catalogue loaded as the loader leaves it before LoadUser.
    /// </summary>
    private void LoadCatalogue()
    {
        TestCatalog.LoadCatalogue(File.ReadAllText(_catalogPath));
    }

    /// <summary>
    /// A new start of the app on a device (its own persistent folder): the engine starts empty and
    /// the game's static state of a previous start is forgotten, as in a new process.
    /// </summary>
    private void StartDevice(string device)
    {
        // The engine is reset and the asset cache cleared first; then the game's static fields are
        // set back to empty strings, -1, false or null; DeviceInfo.Init runs last, on that clean
        // state.
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(_dir, device);
        Caching.ClearCache();

        SetStatic(typeof(SharedPrefs), "_uniqueId", string.Empty);
        ((List<Action>)GetStatic(typeof(SharedPrefs), "Callbacks")).Clear();
        SharedPrefs.isInvoked = false;
        SharedPrefs.isNewRegister = false;
        SharedPrefs.isFirstGeneration = false;
        ForgetInternetCheck();
        foreach (var name in new[] { "_platform", "_id", "_language", "_appVer" })
            SetStatic(typeof(SettingsManager), name, string.Empty);
        foreach (var name in new[] { "_isAuthorized", "_soundEnabled", "_musicEnabled", "_libVer", "_notificationTimestamp" })
            SetStatic(typeof(SettingsManager), name, -1);
        UserData.Instance = null;
        Main.staticUrl = "dw.static.example/pets/";

        DeviceInfo.Init();
    }

    private static void ForgetInternetCheck()
    {
        // Resets the fields DeviceInfo keeps between internet checks, so the next CheckInternet
        // does not reuse an earlier result.
        SetStatic(typeof(DeviceInfo), "_prevTimestamp", 0);
        SetStatic(typeof(DeviceInfo), "_lastResult", false);
        SetStatic(typeof(DeviceInfo), "_isWait", false);
    }

    private static string GenerateUniqueId()
    {
        var done = false;
        SharedPrefs.GenerateUniqueId(string.Empty, () => done = true);
        // Each of these helpers waits up to 600 frames; the assert fails the test when the
        // callback never fires.
        Assert.True(EngineHost.RunUntil(() => done, 600));
        return SharedPrefs.UniqueId;
    }

    private static bool CheckInternet()
    {
        bool? result = null;
        DeviceInfo.CheckInternet(() => result = true, () => result = false);
        Assert.True(EngineHost.RunUntil(() => result.HasValue, 600));
        return result.Value;
    }

    private static bool CheckVersion()
    {
        bool? actual = null;
        AppVersionChecker.CheckVersion((isActual, library) => actual = isActual);
        Assert.True(EngineHost.RunUntil(() => actual.HasValue, 600));
        return actual.Value;
    }

    private static Tuple<Request.ResponseStatus, T> Await<T>(Action<Action<Request.ResponseStatus, T>> send)
    {
        Tuple<Request.ResponseStatus, T> reply = null;
        // send receives a callback that stores status and response together; reply stays null
        // until then.
        send((status, response) => reply = Tuple.Create(status, response));
        Assert.True(EngineHost.RunUntil(() => reply != null, 600));
        return reply;
    }

    /// <summary>
    /// Opens the bank as the map's shop button does and presses the buy button of its first pack card; the card's pack.
    /// </summary>
    private static BankLibItem BuyFromBank()
    {
        WindowsManager.Instance.ShowBankWindow(null, "map", true);
        // The first card is read from the window's private field right after opening; two frames
        // run before the click and ten after, for the purchase flow.
        var card = ((NewBankWindowItem[])EngineHost.GetField(WindowsManager.Instance.GetLasOpened(), "_mainLayoutSingleItems"))[0];
        EngineHost.RunFrames(2);
        ((Button)EngineHost.GetField(card, "_buyButton")).OnPointerClick(null);
        EngineHost.RunFrames(10);
        // The pack is read from the card's private _lib field.
        return (BankLibItem)EngineHost.GetField(card, "_lib");
    }

    /// <summary>
    /// AudioManager, WindowsManager and Canvas as the Load scene holds them, the bank prefab wired into its field: a blank
    /// NewBankWindow with one single-pack card (its diamonds, one per pack order) and a close button with its label.
    /// </summary>
    private static void LoadSceneWindows()
    {
        var card = EngineHost.CreatePrefab("SingleItem", go =>
        {
            var diamonds = EngineHost.CreatePrefab("Diamonds", null).transform;
            diamonds.SetParent(go.transform, false);
            // Six Diamond children go under Diamonds, which is stored in the card's
            // diamondsTransform field.
            for (var i = 0; i < 6; i++)
                EngineHost.CreatePrefab("Diamond", null).transform.SetParent(diamonds, false);
            EngineHost.SetField(go.GetComponent<NewBankSingleItem>(), "diamondsTransform", diamonds);
        }, typeof(NewBankSingleItem));
        var bank = EngineHost.CreatePrefab("NewBankWindow", go =>
        {
            var close = EngineHost.CreatePrefab("CloseBtn", null, typeof(Button));
            close.transform.SetParent(go.transform, false);
            EngineHost.CreatePrefab("Text", null, typeof(Text)).transform.SetParent(close.transform, false);
            card.transform.SetParent(go.transform, false);
            EngineHost.SetField(go.GetComponent<NewBankWindow>(), "_closeBtn", close.GetComponent<Button>());
            // A count of 1 matches the single card placed in _mainLayoutSingleItems.
            EngineHost.SetField(go.GetComponent<NewBankWindow>(), "_bankSingleItemsCount", 1);
            EngineHost.SetField(go.GetComponent<NewBankWindow>(), "_mainLayoutSingleItems", new[] { card.GetComponent<NewBankWindowItem>() });
        }, typeof(NewBankWindow));
        GameStart.BuildAudioManager();
        EngineHost.CreateSceneObject("WindowsManager", null, true,
            go => EngineHost.SetField(go.GetComponent<WindowsManager>(), "_bank", bank.transform), typeof(WindowsManager));
        EngineHost.CreateSceneObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
        // One engine tick runs after the objects are created, before any window is opened.
        EngineHost.Tick();
    }

    private static List<IBundleLoadable> Bundles(params string[] names)
    {
        var list = new List<IBundleLoadable>();
        // Ids start at 1 and links are "bundles/" plus the name: Bundles("cat", "dog") gives (1,
        // bundles/cat) and (2, bundles/dog).
        for (var i = 0; i < names.Length; i++)
            list.Add(new Bundle(i + 1, "bundles/" + names[i]));
        return list;
    }

    /// <summary>
    /// Uses one string as both asset name and link; every instance reports itself as not local.
    /// </summary>
    private sealed class Bundle : IBundleLoadable
    {
        private readonly int _id;
        private readonly string _link;

        public Bundle(int id, string link)
        {
            _id = id;
            _link = link;
        }

        public string GetAssetName() { return _link; }
        public int GetID() { return _id; }
        public string GetLink() { return _link; }
        public bool IsLocal() { return false; }
    }

    private static void SetStatic(Type type, string name, object value)
    {
        // Looks up public and non-public static fields; the assert fails the test when a field is
        // missing by that name.
        var field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        Assert.NotNull(field);
        field.SetValue(null, value);
    }

    private static object GetStatic(Type type, string name)
    {
        var field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        Assert.NotNull(field);
        return field.GetValue(null);
    }
}
