// Stand-in for UnityEngine.Resources and TextAsset (Unity can't be had here). Resources live in a folder on disk:
// Resources.Root (default: the SELVANEX_RESOURCES environment variable, else a "Resources" folder beside the program).
// Load<TextAsset>("a/b") reads a/b.<ext> (txt, json, bytes, csv, xml, html, htm, yaml, fnt) and gives null when there is
// no such file. Art has no files here: Shader, Material, Texture2D and AudioClip come back as blank placeholders with the
// asset's name (missing art is a blank placeholder); other types give null. The same path gives the same object.
// LoadAll lists the folder and its subfolders: text files as TextAssets, audio files as placeholder clips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }

        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public static class Resources
    {
        static string root;
        static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();
        static readonly string[] TextExt = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] AudioExt = { ".ogg", ".wav", ".mp3", ".aif", ".aiff" };

        public static string Root
        {
            get
            {
                if (root == null)
                {
                    string env = Environment.GetEnvironmentVariable("SELVANEX_RESOURCES");
                    root = !string.IsNullOrEmpty(env) ? env : Path.Combine(AppContext.BaseDirectory, "Resources");
                }
                return root;
            }
            set { root = value; lock (loaded) loaded.Clear(); }
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            var key = (systemTypeInstance, path);
            lock (loaded)
                if (loaded.TryGetValue(key, out var o) && o != null) return o;
            Object r = Make(systemTypeInstance, path);
            if (r != null) lock (loaded) loaded[key] = r;
            return r;
        }

        static Object Make(Type t, string path)
        {
            string name = path.Contains('/') ? path.Substring(path.LastIndexOf('/') + 1) : path;
            if (t == typeof(TextAsset) || t == typeof(Object))
            {
                string file = FindFile(path, TextExt);
                if (file != null) return new TextAsset(File.ReadAllBytes(file), name);
                if (t == typeof(TextAsset)) return null;
            }
            return Placeholder(t, name, path);
        }

        static Object Placeholder(Type t, string name, string path)
        {
            if (t == typeof(Shader)) return Shader.Find(name);
            if (t == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            // Uma música em branco dura como uma música (3 min de silêncio); os outros sons, 1 s.
            if (t == typeof(AudioClip)) return path.StartsWith("Music/") ? AudioClip.Create(name, 180 * 1000, 1, 1000, false) : AudioClip.Create(name, 44100, 1, 44100, false);
            return null;
        }

        static string FindFile(string path, string[] exts)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (var ext in exts)
            {
                string f = Path.Combine(dir, stem + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, (path ?? "").Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return Array.Empty<T>();
            var result = new List<T>();
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                Object o = null;
                if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && TextExt.Contains(ext)) o = Load(rel, typeof(TextAsset));
                else if (typeof(T).IsAssignableFrom(typeof(AudioClip)) && AudioExt.Contains(ext)) o = Load(rel, typeof(AudioClip));
                if (o is T x) result.Add(x);
            }
            return result.ToArray();
        }
    }
}
