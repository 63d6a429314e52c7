// Stand-in for Unity's PlayerPrefs, written for this project: values kept in memory, written by
// Save to PlayerPrefs.json under Application.persistentDataPath and read from there on first use.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Small saved settings by key; ints, floats and strings are kept apart as in Unity.</summary>
    public static class PlayerPrefs
    {
        /// <summary>The saved form: one map per value type.</summary>
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;
        static readonly object s_Lock = new object();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Values
        {
            get
            {
                if (s_Store != null) return s_Store;
                s_Store = new Store();
                if (File.Exists(FilePath))
                {
                    try
                    {
                        s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store();
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning("PlayerPrefs file could not be read: " + e.Message);
                    }
                }
                return s_Store;
            }
        }

        static T Get<T>(Dictionary<string, T> map, string key, T defaultValue)
        {
            return map.TryGetValue(key, out T v) ? v : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) return Get(Values.ints, key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            lock (s_Lock) Values.ints[key] = value;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) return Get(Values.floats, key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_Lock) Values.floats[key] = value;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Get(Values.strings, key, defaultValue);
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock) return Values.ints.ContainsKey(key) || Values.floats.ContainsKey(key) || Values.strings.ContainsKey(key);
        }

        /// <summary>Writes the values to the file under persistentDataPath.</summary>
        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Store != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Store));
            }
        }

        /// <summary>Forgets the values in memory; the next use reads the saved file again.</summary>
        internal static void ClearMemory()
        {
            lock (s_Lock) s_Store = null;
        }
    }
}
