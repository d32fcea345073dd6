/*
 * Holds string-to-string localization entries as a Unity asset with a static Instance that Init
 * publishes and Clear withdraws. It also maps the device's system language to a short language
 * code. StringStringDict adds a Set overload that wraps a key and value into a pair for its
 * serializable dictionary base.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LocalizationDict;

[Serializable]
public class LocalizationLibrary : ScriptableObject
{
    public static LocalizationLibrary Instance { get; private set; }

    public const string DEFAULT_LANGUAGE = "en";

    /// <summary>
    /// Only ru and en are listed here, although GetSystemLanguage can also return de, fr, it or es.
    /// </summary>
    public static readonly List<string> Languages = new List<string>()
    {
        "ru", "en"
    };

    [SerializeField]
    public int version;

    [SerializeField]
    public StringStringDict dict = new StringStringDict();

    public void Init()
    {
        Instance = this;
    }

    public void Clear()
    {
        Instance = null;
    }

    public static string GetSystemLanguage()
    {
        // Belarusian and Ukrainian devices also get ru, and any language not listed falls back to
        // DEFAULT_LANGUAGE; for example, Japanese returns en.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Belarusian:
            case SystemLanguage.Russian:
            case SystemLanguage.Ukrainian:
                return "ru";
            case SystemLanguage.German:
                return "de";
            case SystemLanguage.French:
                return "fr";
            case SystemLanguage.Italian:
                return "it";
            case SystemLanguage.Spanish:
                return "es";
        }
        
        return DEFAULT_LANGUAGE;
    }
}

namespace LocalizationDict
{
    [Serializable]
    public class StringStringDict : SerializeDictionary<string, string, StringStringPair>
    {
        public void Set(string key, string value)
        {
            Set(new StringStringPair(key, value));
        }
    }

    [Serializable]
    public class StringStringPair : SerializeKeyAndValue<string, string>
    {
        public StringStringPair(string key, string value) : base(key, value)
        {
        }
    }
}
