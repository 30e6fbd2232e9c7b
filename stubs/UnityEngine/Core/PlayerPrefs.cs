// Stand-in for UnityEngine.PlayerPrefs: key-value settings kept in a JSON file under persistentDataPath, written for this project's callers.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, object> s_Values;

        static string FilePath => Host.PersistentDataPath.Length == 0 ? null : Path.Combine(Host.PersistentDataPath, FileName);

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, object>();
                    string path = FilePath;
                    if (path != null && File.Exists(path))
                    {
                        var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));
                        foreach (KeyValuePair<string, object> pair in stored)
                        {
                            s_Values[pair.Key] = pair.Value is long l ? (int)l : pair.Value;
                        }
                    }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value ?? "");

        /// <summary>
        /// Each set writes the whole file at once, as DeleteKey does after removing a key. Unity
        /// keeps changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            string path = FilePath;
            if (path == null || s_Values == null)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
        }

        /// <summary>Forgets the cached values; the next call reads the file again.</summary>
        internal static void Reset() => s_Values = null;
    }
}
