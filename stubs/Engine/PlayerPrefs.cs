// Stand-in for Unity's UnityEngine.PlayerPrefs: kept in "PlayerPrefs.json" under persistentDataPath, written by Save() and at quit,
// so a second run reads what the first saved (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.json";

        /// <summary>
        /// Every read and write goes through this lock, so calls from any thread work here, whereas
        /// Unity's PlayerPrefs throws when called from a thread other than the main one.
        /// </summary>
        private static readonly object Lock = new object();
        private static Dictionary<string, object> _values;
        private static string _loadedFrom;
        private static bool _dirty;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
        }

        private static string FilePath
        {
            get { return Path.Combine(EngineHost.PersistentDataPath, FileName); }
        }

        /// <summary>
        /// The store is loaded on first use and again whenever EngineHost.PersistentDataPath names
        /// another folder, so it follows that folder, unlike Unity, whose prefs are not kept under
        /// persistentDataPath (on Windows they live in the registry).
        /// </summary>
        private static Dictionary<string, object> Values
        {
            get
            {
                var path = FilePath;
                if (_values == null || _loadedFrom != path)
                {
                    if (_values != null && _dirty)
                        Save(); // the values of the previous folder go to its own file first
                    _values = Load(path);
                    _loadedFrom = path;
                    _dirty = false;
                }
                return _values;
            }
        }

        private static Dictionary<string, object> Load(string path)
        {
            var result = new Dictionary<string, object>();
            try
            {
                if (!File.Exists(path))
                    return result;
                var root = JObject.Parse(File.ReadAllText(path));
                foreach (var p in root.Properties())
                {
                    var o = p.Value as JObject;
                    if (o == null)
                        continue;
                    var type = (string)o["type"];
                    var v = o["value"];
                    if (type == "int")
                        result[p.Name] = (int)v;
                    else if (type == "float")
                        result[p.Name] = (float)v;
                    else
                        result[p.Name] = (string)v ?? string.Empty;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            return result;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        private static void Set(string key, object value)
        {
            lock (Lock)
            {
                Values[key] = value;
                _dirty = true;
            }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            lock (Lock)
            {
                object v;
                return Values.TryGetValue(key, out v) && v is int i ? i : defaultValue;
            }
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (Lock)
            {
                object v;
                return Values.TryGetValue(key, out v) && v is float f ? f : defaultValue;
            }
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }

        public static string GetString(string key, string defaultValue)
        {
            lock (Lock)
            {
                object v;
                return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (Lock)
                return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (Lock)
            {
                if (Values.Remove(key))
                    _dirty = true;
            }
        }

        public static void DeleteAll()
        {
            lock (Lock)
            {
                Values.Clear();
                _dirty = true;
            }
        }

        public static void Save()
        {
            lock (Lock)
            {
                if (_values == null || !_dirty)
                    return;
                var root = new JObject();
                foreach (var kv in _values)
                {
                    var type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
                    root[kv.Key] = new JObject { ["type"] = type, ["value"] = JToken.FromObject(kv.Value) };
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_loadedFrom));
                    var tmp = _loadedFrom + ".tmp";
                    File.WriteAllText(tmp, root.ToString());
                    File.Copy(tmp, _loadedFrom, true);
                    File.Delete(tmp);
                    _dirty = false;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: could not write " + _loadedFrom + ": " + e.Message);
                }
            }
        }

        /// <summary>Forgets the values in memory (the next read loads the file again), as a new run would.</summary>
        internal static void Unload()
        {
            lock (Lock)
            {
                _values = null;
                _loadedFrom = null;
                _dirty = false;
            }
        }
    }
}
