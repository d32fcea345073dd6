using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Garmerel.Native.Crossplatform;
using UnityEngine;

/// <summary>
/// Shared setup of the meta tests: a fresh engine, an empty persistent folder, the shipped
/// catalogue loaded through LibraryData and a new player, as LoadScene's LoadUser leaves them.
/// </summary>
public static class TestCatalog
{
    public const int Paw = CurrencyHelper.Currency.paw, Crystal = CurrencyHelper.Currency.crystal, Key = CurrencyHelper.Currency.key;

    /// <summary>Starts a clean game with the catalogue (default: Catalogue()) loaded and a new player; returns the player.</summary>
    public static UserData StartPlayer(string catalogue = null)
    {
        EngineHost.EchoLog = false;
        EngineHost.Reset();
        EngineHost.ClearLogs();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "meta-tests-" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.DeleteAll();
        foreach (var name in new[] { "_platform", "_id", "_language", "_appVer" })
            SetStatic(typeof(SettingsManager), name, string.Empty);
        SetStatic(typeof(SharedPrefs), "_uniqueId", string.Empty);
        ((System.Collections.Generic.List<Action>)typeof(SharedPrefs).GetField("Callbacks", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear(); // a registration of an earlier test
        SharedPrefs.isInvoked = false;
        ForgetInternetCheck();
        DeviceInfo.Init();
        GameStart.BuildAudioManager();
        LoadCatalogue(catalogue ?? Catalogue());
        ActiveEventData.Instance.Clear();
        UserData.Instance = new UserData();
        UserData.Instance.Init();
        LogManager.Instance.Init();
        return UserData.Instance;
    }

    /// <summary>The garden's HUD, its quest hint waiting hidden in it.</summary>
    public static LocationUI CreateLocationUI()
    {
        return EngineHost.CreateSceneObject("LocationUI", null, true, go =>
        {
            var hint = EngineHost.CreateSceneObject("QuestHint", go.transform, false, typeof(QuestHint));
            EngineHost.SetField(go.GetComponent<LocationUI>(), "_questHint", hint.GetComponent<QuestHint>());
        }, typeof(LocationUI)).GetComponent<LocationUI>();
    }

    /// <summary>Ends a test: the engine starts empty again and the player's folder is removed.</summary>
    public static void Finish()
    {
        var dir = Application.persistentDataPath;
        ActiveEventData.Instance.Clear();
        EngineHost.Reset();
        EngineHost.ClearLogs(); // the errors these jobs log on purpose stay out of the next test's log
        try
        {
            Directory.Delete(dir, true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>The next internet check asks again (DeviceInfo keeps the last answer for a while).</summary>
    public static void ForgetInternetCheck()
    {
        SetStatic(typeof(DeviceInfo), "_prevTimestamp", 0);
        SetStatic(typeof(DeviceInfo), "_lastResult", false);
        SetStatic(typeof(DeviceInfo), "_isWait", false);
    }

    public static void LoadCatalogue(string json)
    {
        LibraryData.Clear();
        JsonUtility.FromJson<LibraryData>(json).Init();
    }

    /// <summary>Saves the player and starts again from the save, as the next boot does.</summary>
    public static UserData Reload()
    {
        UserData.Instance.Save();
        var json = PlayerPrefs.GetString(SettingsManager.GetPlatform() + "_" + SettingsManager.GetId());
        UserData.Instance = new UserData();
        UserData.Instance.LoadFromSave(json);
        return UserData.Instance;
    }

    public static void SetStatic(Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    public static object Get(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    public static void Set(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    /// <summary>
    /// Takes the last scenes a test registered out of the build again: the build outlives
    /// EngineHost.Reset, and the boot's tests need the Loader scene missing.
    /// </summary>
    public static void RemoveLastScenes(int count)
    {
        var scenes = (System.Collections.IList)typeof(EngineHost).GetField("_buildScenes", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        for (var i = 0; i < count; i++)
            scenes.RemoveAt(scenes.Count - 1);
    }

    /// <summary>Raises a static event of the game as its owner does.</summary>
    public static void Raise(Type owner, string eventName, params object[] args)
    {
        ((Delegate)owner.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.DynamicInvoke(args);
    }

    public static int Now()
    {
        return ZalmeNex.PFExtension.GetTimestamp();
    }

    /// <summary>The shipped catalogue (src/StreamingAssets/Library_en.json).</summary>
    public static string Catalogue()
    {
        return File.ReadAllText(ShippedPath());
    }

    private static string ShippedPath([CallerFilePath] string thisFile = "")
    {
        return Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "src", "StreamingAssets", "Library_en.json");
    }
}
