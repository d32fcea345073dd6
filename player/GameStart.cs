// The start: the engine's part for the game's first scene ("Load"), shared by Program and the tests.
using System;
using System.IO;
using System.Text.RegularExpressions;
using GameServerStandIn;
using Garmerel.Log;
using Garmerel.Native.Crossplatform;
using Garmerel.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Starts the game as the Unity player does: the server stand-in on a loopback port, the engine settings, build scene 0
/// ("Load", the only scene this source holds) and the frames after it, until the game quits, asks for a scene this
/// source does not hold, or the frame limit passes.
/// </summary>
public static class GameStart
{
    public const string LoadSceneName = "Load";

    /// <summary>How a run ended.</summary>
    public sealed class Result
    {
        /// <summary>The scene the game asked for that this source does not hold (null if none).</summary>
        public string MissingScene;
        public bool Quit;
        public int Frames;
        public GameServer Server;
    }

    private static readonly Regex NotInBuild = new Regex("^Scene '(.+)' couldn't be loaded because it has not been added to the build settings");

    /// <summary>
    /// Runs the start. dataDirectory: the device's storage (persistentDataPath, PlayerPrefs) and the server's
    /// players; null: "persistent" beside the program. language: the device's language ("en", "ru", "de", "fr", "it",
    /// "es"; a first start takes it). keepServer: leave the server running (the caller disposes it).
    /// </summary>
    public static Result Run(string dataDirectory = null, int maxFrames = 20000, string language = "en", bool keepServer = false)
    {
        EngineHost.SystemLanguage = DeviceLanguage(language);
        var baseDirectory = AppContext.BaseDirectory;
        dataDirectory = Path.GetFullPath(dataDirectory ?? Path.Combine(baseDirectory, "persistent"));
        EngineHost.PersistentDataPath = dataDirectory;
        EngineHost.StreamingAssetsPath = Path.Combine(baseDirectory, "StreamingAssets");

        var result = new Result();
        // The server answers lib and appVersion with the catalogues the game ships (in the language each request asks for),
        // and keeps its players beside the device's data.
        result.Server = GameServer.Start(EngineHost.StreamingAssetsPath, Path.Combine(dataDirectory, "server"));
        result.Server.MapHosts();
        Debug.Log("Game server stand-in at " + result.Server.BaseUrl);

        Action<EngineHost.LogEntry> onLog = entry =>
        {
            var match = NotInBuild.Match(entry.Message ?? string.Empty);
            if (match.Success && result.MissingScene == null)
                result.MissingScene = match.Groups[1].Value;
        };
        EngineHost.LogWritten += onLog;
        try
        {
            EngineHost.RegisterScene(LoadSceneName, BuildLoadScene);
            EngineHost.LoadFirstScene(LoadSceneName);
            var startFrame = Time.frameCount;
            EngineHost.RunUntil(() => result.MissingScene != null || EngineHost.QuitRequested, maxFrames);
            result.Frames = Time.frameCount - startFrame;
            result.Quit = EngineHost.QuitRequested;
            if (result.MissingScene != null)
                Debug.Log("The game asks for scene '" + result.MissingScene + "', which this source does not hold; stopping after frame " + Time.frameCount + ".");
            else if (!result.Quit)
                Debug.Log("Frame limit (" + maxFrames + ") reached; stopping.");
            LogSummary(result);
            // Closing as the player does: OnApplicationQuit, then PlayerPrefs are written.
            if (!EngineHost.QuitRequested)
                Application.Quit();
            EngineHost.Tick();
        }
        finally
        {
            EngineHost.LogWritten -= onLog;
            if (!keepServer)
                result.Server.Dispose();
        }
        return result;
    }

    private static SystemLanguage DeviceLanguage(string code)
    {
        switch (code)
        {
            case "ru": return SystemLanguage.Russian;
            case "de": return SystemLanguage.German;
            case "fr": return SystemLanguage.French;
            case "it": return SystemLanguage.Italian;
            case "es": return SystemLanguage.Spanish;
            default: return SystemLanguage.English;
        }
    }

    /// <summary>What the boot produced, in a few lines of the log.</summary>
    private static void LogSummary(Result result)
    {
        Debug.Log("Catalogue: " + LevelLibrary.Instance.itemsDict.Count + " levels, " + QuestLibrary.Instance.itemsDict.Count + " quests, language " + SettingsManager.GetLanguage()
            + " (\"" + Localization.Instance.locale.scenes.loader.text + "\")");
        var user = UserData.Instance;
        if (user != null)
        {
            var saveKey = SettingsManager.GetPlatform() + "_" + SettingsManager.GetId();
            Debug.Log("Player: id " + SharedPrefs.UniqueId + (SharedPrefs.isNewRegister ? " (registered now)" : string.Empty) + ", level " + user.levelProgress.GetCurrentLevelOrder()
                + ", save '" + saveKey + "' " + (PlayerPrefs.HasKey(saveKey) ? "kept" : "missing") + ", paid " + user.Paid);
        }
        Debug.Log("Server: register " + result.Server.CountRequests("register") + ", syncGame " + result.Server.CountRequests("syncGame")
            + ", game kept: " + (result.Server.GetKeptGame(SharedPrefs.UniqueId) != null ? "yes" : "no"));
        Debug.Log("Purchasing initialised: " + IAPManager.Instance.IsInitialized());
    }

    /// <summary>Build scene 0, "Load": the objects the scene holds in the editor (their unset references get placeholders).</summary>
    public static void BuildLoadScene(Scene scene)
    {
        // Main carries MainBehavior: both persist (Main.Start, SingletonBehavior.Awake).
        EngineHost.CreateSceneObject("Main", typeof(Main), typeof(MainBehavior));
        EngineHost.CreateSceneObject("LibraryManager", typeof(LibraryManager));
        BuildAudioManager();
        EngineHost.CreateSceneObject("WindowsManager", null, true, go =>
        {
            // The windows the boot itself opens: the update window (the server's version is newer) and the download retry.
            var gameUpdate = EngineHost.CreatePrefab("GameUpdateWindow", prefab =>
            {
                var button = EngineHost.CreatePlaceholder<Button>("UpdateBtn");
                button.transform.SetParent(prefab.transform, false);
                EngineHost.CreatePlaceholder<Text>("Text").transform.SetParent(button.transform, false);
                EngineHost.SetField(prefab.GetComponent<Config.GameUpdateWindow>(), "_updateBtn", button);
            }, typeof(Config.GameUpdateWindow));
            EngineHost.SetField(go.GetComponent<WindowsManager>(), "_gameUpdate", gameUpdate.transform);
            EngineHost.SetField(go.GetComponent<WindowsManager>(), "_assetDownload", EngineHost.CreatePrefab("AssetDownloadWindow", null, typeof(AssetDownloadWindow)).transform);
        }, typeof(WindowsManager), typeof(DontDestroyOnLoad));
        var canvas = EngineHost.CreateSceneObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
        EngineHost.CreateSceneObject("HUDDelegate", canvas.transform, false, typeof(HUDDelegate));
        EngineHost.CreateSceneObject("LoadScene", canvas.transform, true, go =>
        {
            var progress = new GameObject("Progress", typeof(RectTransform), typeof(Image));
            progress.transform.SetParent(go.transform, false);
            var image = progress.GetComponent<Image>();
            image.type = Image.Type.Filled;
            EngineHost.SetField(go.GetComponent<LoadScene>(), "_progress", image);
            EngineHost.SetField(go.GetComponent<LoadScene>(), "_progressText", Text(go, "ProgressText"));
            EngineHost.SetField(go.GetComponent<LoadScene>(), "_userIdText", Text(go, "UserIdText"));
        }, typeof(LoadScene));
    }

    /// <summary>The Load scene's AudioManager with its three sources; the music's source loops (the code never sets it).</summary>
    public static void BuildAudioManager()
    {
        EngineHost.CreateSceneObject("AudioManager", null, true, go =>
        {
            var audio = go.GetComponent<AudioManager>();
            audio.musicSourceObject = AudioSourceChild(go, "Music");
            audio.musicSourceObject.GetComponent<AudioSource>().loop = true;
            audio.soundSourceObject = AudioSourceChild(go, "Sound");
            audio.specialSoundSourceObject = AudioSourceChild(go, "SpecialSound");
        }, typeof(AudioManager));
    }

    private static GameObject AudioSourceChild(GameObject parent, string name)
    {
        var child = new GameObject(name, typeof(AudioSource));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static TMP_Text Text(GameObject parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
        child.transform.SetParent(parent.transform, false);
        return child.GetComponent<TextMeshProUGUI>();
    }
}
