using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using Xunit;

/// <summary>
/// The start as the player runs it (player/GameStart): the Load scene boots the game against the server stand-in
/// until it asks for the next scene, which this source does not hold.
/// </summary>
[Collection("Engine")]
public class StartTests : IDisposable
{
    private static readonly string[] Steps =
    {
        "BasicInitializations", "InitGPGS", "TryGetUniqueId", "CheckGameUpdate", "CallCanvas", "TrySendDebugLogs",
        "CreateLibrary", "Finish CreateLibrary", "UpdateLibrary", "LoadUser", "Sync", "UserSetting",
        "PrefinalInitializations", "FinalProcess", "FinishLoading", "PreloadAssets", "Finish PreloadAssets"
    };

    private readonly string _dir = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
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
    public void TheStartBootsANewPlayerAndTheNextStartLoadsIt()
    {
        var first = Start();
        try
        {
            AssertSteps("---LOAD--- Sync (safe mode)");
            // The catalogue was extracted from the shipped zip and loaded.
            Assert.True(File.Exists(Path.Combine(_dir, "Library", "Library.txt")));
            Assert.Equal(LevelLibrary.Instance.itemsDict.Count, LevelLibrary.Instance.GetLastLevel().id);
            Assert.Equal("Loading...", Localization.Instance.locale.scenes.loader.text);
            // A player id was registered; the new player was created at level 1 and saved.
            Assert.Equal(1, first.Server.CountRequests("register"));
            Assert.False(string.IsNullOrEmpty(SharedPrefs.UniqueId));
            Assert.Equal(1, UserData.Instance.levelProgress.GetCurrentLevelOrder());
            Assert.True(PlayerPrefs.HasKey(SettingsManager.GetPlatform() + "_" + SettingsManager.GetId()));
            Assert.Equal(1, first.Server.CountRequests("syncGame"));
            // The new player's launch session was sent.
            Assert.Equal(1, first.Server.CountRequests("stat.log"));
            // Purchasing is up, nothing paid; ChooseScene went for the garden (no intro, no news), through the Loader scene.
            Assert.True(IAPManager.Instance.IsInitialized());
            Assert.Equal(0f, UserData.Instance.Paid);
            Assert.False(SettingsLibrary.Instance.client.introOnStart.enabled);
            Assert.True(UserData.Instance.quest.GetCurrentQuest().IsGarden());
            Assert.True(SceneLoader.isLoadingNow);
            Assert.Equal("Loader", first.MissingScene);
        }
        finally
        {
            first.Server.Dispose();
        }

        // The next start loads the saved player and syncs it; the server keeps its game.
        var second = Start();
        try
        {
            AssertSteps("---LOAD--- Sync");
            Assert.Equal(0, second.Server.CountRequests("register"));
            Assert.Equal(1, second.Server.CountRequests("syncGame"));
            Assert.NotNull(second.Server.GetKeptGame(SharedPrefs.UniqueId));
            Assert.Equal("Loader", second.MissingScene);
        }
        finally
        {
            second.Server.Dispose();
        }
    }

    [Fact]
    public void TheStartShowsTheUpdateWindowWhenTheServerHasANewerVersion()
    {
        EngineHost.AndroidBundleVersion = "0.9"; // the server answers the shipped catalogue's 1.0
        try
        {
            Start(300).Server.Dispose();

            Assert.IsType<Config.GameUpdateWindow>(WindowsManager.Instance.GetLasOpened());
            Assert.DoesNotContain(EngineHost.Logs, l => l.Type == LogType.Exception);
            Assert.DoesNotContain(EngineHost.Logs.ToArray(), entry => entry.Message == "---LOAD--- CallCanvas"); // the boot waits for the update
        }
        finally
        {
            EngineHost.AndroidBundleVersion = "1.0";
        }
    }

    /// <summary>Starts the player on the test's device folder, with the game's static state as in a new process.</summary>
    private GameStart.Result Start(int maxFrames = 5000)
    {
        EngineHost.EchoLog = Environment.GetEnvironmentVariable("START_TESTS_LOG") == "1";
        EngineHost.Reset();
        EngineHost.ClearLogs();
        LibraryData.Clear();
        UserData.Instance = null;
        SetStatic(typeof(SharedPrefs), "_uniqueId", string.Empty);
        ((List<Action>)typeof(SharedPrefs).GetField("Callbacks", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        SharedPrefs.isInvoked = false;
        SharedPrefs.isNewRegister = false;
        SharedPrefs.isFirstGeneration = false;
        SetStatic(typeof(DeviceInfo), "_prevTimestamp", 0);
        SetStatic(typeof(DeviceInfo), "_lastResult", false);
        SetStatic(typeof(DeviceInfo), "_isWait", false);
        foreach (var name in new[] { "_platform", "_id", "_language", "_appVer" })
            SetStatic(typeof(SettingsManager), name, string.Empty);
        foreach (var name in new[] { "_isAuthorized", "_soundEnabled", "_musicEnabled", "_libVer", "_notificationTimestamp" })
            SetStatic(typeof(SettingsManager), name, -1);
        typeof(SceneLoader).GetProperty("isLoadingNow").SetValue(null, false);
        ForgetDestroyedListeners(typeof(UnityEngine.SceneManagement.SceneManager));
        Main.staticUrl = "dw.static.example/pets/";
        return GameStart.Run(_dir, maxFrames, "en", keepServer: true);
    }

    /// <summary>The ---LOAD--- steps came in order, with the given sync step, and no exception before the scene request.</summary>
    private static void AssertSteps(string syncStep)
    {
        var lines = new List<string>();
        foreach (var entry in EngineHost.Logs.ToArray())
        {
            if (entry.Message != null && entry.Message.StartsWith("---LOAD--- ", StringComparison.Ordinal))
                lines.Add(entry.Message);
            if (entry.Type == LogType.Exception && !lines.Contains("---LOAD--- Finish PreloadAssets"))
                Assert.Fail("Exception during the boot: " + entry.Message + "\n" + entry.StackTrace);
        }
        var at = -1;
        foreach (var step in Steps)
        {
            var line = step == "Sync" ? syncStep : "---LOAD--- " + step;
            var next = lines.IndexOf(line, at + 1);
            Assert.True(next > at, "missing or out of order: " + line + "\n" + string.Join("\n", lines));
            at = next;
        }
    }

    /// <summary>Drops the handlers of objects the reset destroyed from a type's static events (a new process has none).</summary>
    private static void ForgetDestroyedListeners(Type type)
    {
        foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
        {
            var handlers = field.GetValue(null) as Delegate;
            if (handlers == null)
                continue;
            Delegate kept = null;
            foreach (var handler in handlers.GetInvocationList())
            {
                var owner = handler.Target as UnityEngine.Object;
                if (ReferenceEquals(owner, null) || owner != null)
                    kept = Delegate.Combine(kept, handler);
            }
            field.SetValue(null, kept);
        }
    }

    private static void SetStatic(Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }
}
