/*
 * Keeps app settings as one text block in PlayerPrefs under the key "Settings", with one "Name
 * value" line per setting, each ending in CRLF. Every public setter rewrites or appends its line,
 * saves, and then updates a static cache field. Every getter returns its cache unless it still
 * holds its sentinel (-1 or empty string); otherwise it parses the stored line and caches the
 * result. The first read when no block exists writes a default set of lines and saves it. All
 * state is static, so every caller shares one store.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZalmeNex;

public class SettingsManager : MonoBehaviour {
    /// <summary>
    /// Cache fields, where empty string or -1 means "not loaded yet". A stored value that parses to
    /// empty, or a stored -1, never sticks in the cache, so each call rereads PlayerPrefs.
    /// </summary>
    private static string _platform = string.Empty;
    private static string _id = string.Empty;
    private static string _language = string.Empty;
    private static int _isAuthorized = -1;
    private static int _soundEnabled = -1;
    private static int _musicEnabled = -1;
    private static int _libVer = -1;
    private static string _appVer = string.Empty;
    private static int _notificationTimestamp = -1;

    /// <summary>
    /// ToString of each member is the key written at the start of its stored line, so renaming a
    /// member leaves its old line unmatched.
    /// </summary>
    public enum Settings {
        Platform,
        Id,
        IsAuthorized,
        Language,
        MusicEnabled,
        SoundEnabled,
        LibraryVersion,
        AppVersion,
        NotificationTimestamp
    }

    private static string GetSettingValue(Settings settingName)
    {
        return ParseSettingValue(GetSettingData(settingName));
    }

    /// <summary>
    /// Replaces the first line whose name matches, or appends a new one, then writes the whole
    /// block back. For three stored lines with a match at position 1, the loop breaks with index 1,
    /// which is less than count 3, so nothing is appended. With no match, index ends at 3, equal to
    /// count, so the line is added.
    /// </summary>
    private static void SetSettingValue(Settings settingName, string settingValue)
    {
        List<string> settings = new List<string>();
        // If reading throws, the list stays empty and the saved block then holds only this one
        // setting.
        try {
            settings = GetSettingsFileContentsSplit();
        } catch {}

        int count = settings.Count;
        int index = 0;

        foreach (var setting in settings)
        {
            string name = ParseSettingName(setting);
            if (name == settingName.ToString())
            {
                // The value is not checked for spaces; a value like "en US" later splits into
                // three tokens, and ParseSettingValue returns empty for it.
                settings[index] = settingName + " " + settingValue;
                break;
            }
            index += 1;
        }
        if (index == count)
        {
            settings.Add(settingName + " " + settingValue);
        }

        string content = ConcatSettings(settings);
        SetSettingsFileContents(content);
    }

    /// <summary>
    /// Writing and saving the defaults on first access means later reads find the key and skip this
    /// branch.
    /// </summary>
    private static string GetSettingsFileContents()
    {
        if (PlayerPrefs.HasKey("Settings")) {
            return PlayerPrefs.GetString("Settings");
        } else {
            List<string> settings = new List<string>() {
                Settings.Platform + " " + "local",
                Settings.Id + " 0",
                Settings.IsAuthorized + " " + "false",
                Settings.MusicEnabled + " 1",
                Settings.SoundEnabled + " 1",
                Settings.LibraryVersion + " " + LibraryManager.LibraryVersion,
                Settings.Language + " " + LocalizationLibrary.GetSystemLanguage(),
                Settings.NotificationTimestamp + " " + DorbeVan.GetTimestamp(),
                Settings.AppVersion + " " + "0"
            };
            string content = ConcatSettings(settings);
            PlayerPrefs.SetString("Settings", content);
            PlayerPrefs.Save();
            return content;
        }
    }

    private static void SetSettingsFileContents(string settingsFileContents)
    {
        PlayerPrefs.SetString("Settings", settingsFileContents);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns the first matching line, or an empty string when none match. ParseSettingValue turns
    /// an empty string into empty, because Split gives one token.
    /// </summary>
    private static string GetSettingData(Settings settingName)
    {
        List<string> settings = GetSettingsFileContentsSplit();
        string name = settingName.ToString();
        foreach (string setting in settings)
        {
            if (ParseSettingName(setting) == name)
            {
                return setting;
            }
        }
        return string.Empty;
    }

    private static List<string> GetSettingsFileContentsSplit()
    {
        // Splitting on '\r' and '\n' separately leaves an empty entry between each CR and LF; the
        // check below drops those entries.
        char[] charSeparators = new char[] { '\r', '\n' };
        string[] settings = GetSettingsFileContents().Split(charSeparators);
        List<string> settingsFiltered = new List<string>();
        foreach (var setting in settings)
        {
            if (setting != string.Empty)
            {
                settingsFiltered.Add(setting);
            }
        }
        return settingsFiltered;
    }

    private static string[] SplitSettingData(string settingData)
    {
        string[] strings = settingData.Split(' ');
        return strings;
    }

    private static string ParseSettingName(string settingData)
    {
        string[] strings = SplitSettingData(settingData);
        return strings[0];
    }

    private static string ParseSettingValue(string settingData)
    {
        string[] strings = SplitSettingData(settingData);
        // Exactly two tokens are required: "Id 0" gives "0", while a bare "Language" or a value
        // containing spaces gives empty.
        return strings.Length == 2 ? strings[1] : string.Empty;
    }

    private static string ConcatSettings(List<string> settings)
    {
        string content = string.Empty;
        foreach (string setting in settings)
        {
            content += setting + "\r\n";
        }
        return content;
    }

    public static void SetPlatform(string platformName)
    {
        SetSettingValue(Settings.Platform, platformName);
        _platform = platformName;
    }

    public static void SetId(string idName)
    {
        SetSettingValue(Settings.Id, idName);
        _id = idName;
    }

    public static void SetAuthorized(bool isAuth)
    {
        // IsAuthorized is stored as the text "true"/"false" but cached as 1/0.
        string value = isAuth ? "true" : "false";
        SetSettingValue(Settings.IsAuthorized, value);
        _isAuthorized = isAuth ? 1 : 0;
    }

    public static void SetLanguage(string language)
    {
        SetSettingValue(Settings.Language, language);
        _language = language;
    }

    public static void SetSound(bool isOn)
    {
        string value = isOn ? "1" : "0";
        SetSettingValue(Settings.SoundEnabled, value);
        _soundEnabled = isOn ? 1 : 0;
    }

    public static void SetMusic(bool isOn)
    {
        string value = isOn ? "1" : "0";
        SetSettingValue(Settings.MusicEnabled, value);
        _musicEnabled = isOn ? 1 : 0;
    }

    public static void SetLibraryVersion(int version)
    {
        SetSettingValue(Settings.LibraryVersion, version.ToString());
        _libVer = version;
    }

    public static void SetAppVersion(string version)
    {
        SetSettingValue(Settings.AppVersion, version);
        _appVer = version;
    }

    public static void SetNotificationTimestamp(int timestamp)
    {
        SetSettingValue(Settings.NotificationTimestamp, timestamp.ToString());
        _notificationTimestamp = timestamp;
    }

    public static string GetPlatform()
    {
        if (_platform != string.Empty)
            return _platform;

        string platform = GetSettingValue(Settings.Platform);
        _platform = platform;
        return _platform;
    }

    public static string GetId()
    {
        if (_id != string.Empty)
            return _id;

        string id = GetSettingValue(Settings.Id);
        _id = id;
        return _id;
    }

    public static bool IsAuthorized()
    {
        if (_isAuthorized != -1)
            return _isAuthorized == 1;

        string isAuth = GetSettingValue(Settings.IsAuthorized);
        // Any stored text other than exactly "true", including empty, caches as not authorized.
        _isAuthorized = isAuth == "true" ? 1 : 0;
        return _isAuthorized == 1;
    }

    public static string GetLanguage()
    {
        if (_language != string.Empty)
            return _language;

        string language = GetSettingValue(Settings.Language);
        _language = language;
        return _language;
    }

    public static bool IsMusicEnable()
    {
        if (_musicEnabled != -1)
            return _musicEnabled == 1;

        string isOn = GetSettingValue(Settings.MusicEnabled);
        // Only the exact text "1" counts as on; a missing line reads as off.
        _musicEnabled = isOn == "1" ? 1 : 0;
        return _musicEnabled == 1;
    }

    public static bool IsSoundEnable()
    {
        if (_soundEnabled != -1)
            return _soundEnabled == 1;

        string isOn = GetSettingValue(Settings.SoundEnabled);
        _soundEnabled = isOn == "1" ? 1 : 0;
        return _soundEnabled == 1;
    }

    public static int GetLibraryVersion()
    {
        if (_libVer != -1)
            return _libVer;

        // int.Parse throws FormatException when the line is missing or not numeric, because the
        // value is then empty or non-digits.
        int version = int.Parse(GetSettingValue(Settings.LibraryVersion));
        _libVer = version;
        return _libVer;
    }

    public static string GetAppVersion()
    {
        if (_appVer != string.Empty)
            return _appVer;

        string version = GetSettingValue(Settings.AppVersion);
        _appVer = version;
        return _appVer;
    }

    public static int GetNotificationTimestamp()
    {
        if (_notificationTimestamp != -1)
            return _notificationTimestamp;

        // This parses the same way as the library version and throws on an empty or non-numeric
        // value, including one left by a missing line.
        int timestamp = int.Parse(GetSettingValue(Settings.NotificationTimestamp));
        _notificationTimestamp = timestamp;
        return _notificationTimestamp;
    }
}
