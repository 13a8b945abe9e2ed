// Stand-in for UnityEngine.PlayerPrefs (Unity can't be had here): int/float/string values by key, kept in memory and
// written to PlayerPrefs.json in Application.persistentDataPath by Save (and on Application.Quit); read lazily on first
// use. A key read as another type than it was stored gives the default, as in Unity. Reload() drops the memory copy.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                var d = new Dictionary<string, object>();
                try
                {
                    string path = FilePath;
                    if (File.Exists(path))
                        foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                        {
                            if (!(p.Value is JObject o)) continue;
                            string t = (string)o["t"];
                            JToken v = o["v"];
                            if (t == "i") d[p.Name] = (int)v;
                            else if (t == "f") d[p.Name] = (float)v;
                            else if (t == "s") d[p.Name] = (string)v ?? "";
                        }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read the saved values: " + e.Message); }
                return values = d;
            }
        }

        /// <summary>
        /// Calls from any thread are serialized through the gate lock here, whereas Unity throws
        /// when PlayerPrefs is used off the main thread.
        /// </summary>
        public static void SetInt(string key, int value) { lock (gate) Values[key] = value; }
        public static void SetFloat(string key, float value) { lock (gate) Values[key] = value; }
        public static void SetString(string key, string value) { lock (gate) Values[key] = value ?? ""; }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (gate) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (gate) return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (gate) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }

        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) Values.Remove(key); }

        public static void Save()
        {
            lock (gate)
            {
                var o = new JObject();
                foreach (var kv in Values)
                {
                    string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    o[kv.Key] = new JObject { ["t"] = t, ["v"] = JToken.FromObject(kv.Value) };
                }
                string path = FilePath, tmp = path + ".tmp";
                File.WriteAllText(tmp, o.ToString());
                File.Move(tmp, path, true);
            }
        }

        public static void Reload() { lock (gate) values = null; }
    }
}
