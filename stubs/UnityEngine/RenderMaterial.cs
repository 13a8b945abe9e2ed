// Stand-in for UnityEngine's Shader, Material and MaterialPropertyBlock (Unity can't be had here):
// a shader is a named placeholder; a material keeps its shader and a bag of properties; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        Shader(string name) { this.name = name; }

        // Nenhum shader é compilado aqui: Find devolve sempre o mesmo marcador para o mesmo nome.
        public static Shader Find(string name)
        {
            // An unknown or null name still gives a shader in this stub, unlike Unity, whose
            // Shader.Find returns null when no shader has that name.
            name ??= "";
            lock (found)
            {
                if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader(name);
                return s;
            }
        }

        /// <summary>
        /// This is a fixed true in this stub; Unity returns false when the shader cannot run on the
        /// current hardware.
        /// </summary>
        public bool isSupported => true;
        internal int defaultQueue =>
            name.StartsWith("Sprites/") || name.Contains("Transparent") || name.StartsWith("Particles/") ? 3000 : 2000;

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
    }

    public class Material : Object
    {
        internal readonly Dictionary<int, object> props = new Dictionary<int, object>();
        int queue = -1;
        Shader sh;

        static readonly int ColorId = Shader.PropertyToID("_Color");
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        static readonly HashSet<string> common = new HashSet<string> { "_Color", "_MainTex" };
        static readonly HashSet<string> standard = new HashSet<string> { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor", "_Cutoff", "_BumpMap" };

        public Material(Shader shader) { sh = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            sh = source.sh; name = source.name; queue = source.queue;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
        }

        public Shader shader { get => sh; set => sh = value; }
        public int renderQueue { get => queue >= 0 ? queue : sh != null ? sh.defaultQueue : 2000; set => queue = value; }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }
        public Vector2 mainTextureOffset { get; set; } = Vector2.zero;
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID)
        {
            // Apart from properties already set, this stub counts only the names in the fixed
            // lists, unlike Unity, which checks the properties the shader declares.
            if (props.ContainsKey(nameID)) return true;
            string n = NameOf(nameID);
            if (n == null) return false;
            return sh != null && sh.name == "Standard" ? standard.Contains(n) : common.Contains(n);
        }
        static string NameOf(int id)
        {
            foreach (var s in new[] { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor", "_Cutoff", "_BumpMap" })
                if (Shader.PropertyToID(s) == id) return s;
            return null;
        }

        T Get<T>(int id, T fallback) => props.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => props[nameID] = value;
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int nameID) => Get(nameID, 0f);
        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => props[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) =>
            Get(nameID, nameID == ColorId || nameID == BaseColorId ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f));
        public void SetVector(string name, Vector4 value) => props[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => props[nameID] = value;
        public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => props[nameID] = value;
        Texture GetTexture(int nameID) => Get<Texture>(nameID, null);
        public void SetMatrix(string name, Matrix4x4 value) => props[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => props[nameID] = value;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            props.Clear();
            foreach (var kv in mat.props) props[kv.Key] = kv.Value;
            mainTextureOffset = mat.mainTextureOffset; mainTextureScale = mat.mainTextureScale;
        }

        // Não há GPU: ativar um passe sempre dá certo e não desenha nada.
        public bool SetPass(int pass) => true;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> props = new Dictionary<int, object>();

        public void Clear() => props.Clear();
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => props[nameID] = value;
        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => props[nameID] = value;
        public void SetVector(string name, Vector4 value) => props[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => props[nameID] = value;

        internal void CopyFrom(Dictionary<int, object> other)
        {
            props.Clear();
            foreach (var kv in other) props[kv.Key] = kv.Value;
        }
    }
}
