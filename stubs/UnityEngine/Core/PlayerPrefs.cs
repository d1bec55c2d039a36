// Stand-in for Unity's PlayerPrefs: typed values kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store = new Store();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Load() =>
            store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();

        static void Set<T>(Dictionary<string, T> into, string key, T value)
        {
            store.ints.Remove(key);
            store.floats.Remove(key);
            store.strings.Remove(key);
            into[key] = value;
            // This stub writes a JSON file under persistentDataPath on every Set, while Unity
            // keeps prefs in a platform store such as the registry and writes on Save or on quit.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(store, Formatting.Indented));
        }

        public static int GetInt(string key, int defaultValue = 0) => store.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => store.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => store.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Set(store.ints, key, value);
        public static void SetFloat(string key, float value) => Set(store.floats, key, value);
        public static void SetString(string key, string value) => Set(store.strings, key, value);
    }
}
