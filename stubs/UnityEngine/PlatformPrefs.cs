// Stand-in for Unity's UnityEngine.PlayerPrefs: ints and strings kept in playerprefs.json in the
// player's folder (StandIns.Settings.PlayerDataDir). Read again when the folder or the file
// changes, written on every set and delete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string loadedFile;
        static DateTime loadedStamp;
        static Dictionary<string, object> prefs;

        static Dictionary<string, object> Prefs()
        {
            string file = Path.Combine(StandIns.Settings.PlayerDataDir, "playerprefs.json");
            if (file == loadedFile && File.GetLastWriteTimeUtc(file) == loadedStamp) return prefs;
            prefs = new Dictionary<string, object>();
            if (File.Exists(file))
            {
                var stored = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file));
                foreach (var pair in stored)
                    prefs[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32() : pair.Value.GetString();
            }
            loadedFile = file;
            loadedStamp = File.GetLastWriteTimeUtc(file);
            return prefs;
        }

        static void Write()
        {
            File.WriteAllText(loadedFile, JsonSerializer.Serialize(prefs));
            loadedStamp = File.GetLastWriteTimeUtc(loadedFile);
        }

        public static bool HasKey(string key) => Prefs().ContainsKey(key);

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            return Prefs().TryGetValue(key, out object value) && value is int i ? i : defaultValue;
        }

        public static string GetString(string key)
        {
            return Prefs().TryGetValue(key, out object value) && value is string s ? s : "";
        }

        public static void SetInt(string key, int value)
        {
            Prefs()[key] = value;
            Write();
        }

        public static void SetString(string key, string value)
        {
            Prefs()[key] = value;
            Write();
        }

        public static void DeleteKey(string key)
        {
            Prefs().Remove(key);
            Write();
        }

        /// <summary>
        /// Save does nothing in this stub because each set and delete already writes the file;
        /// Unity's Save writes modified preferences to disk, which otherwise happens when the
        /// application quits.
        /// </summary>
        public static void Save() { }
    }
}
