/*
 * Makes icon textures by rendering 3D models in an off-screen studio. Ensure builds the studio
 * once: a disabled camera and two point lights far from the scene. Get builds a model through a
 * callback, scales and centres it, renders it once and copies the pixels into a cached Texture2D.
 * New renders happen only during an OnGUI Repaint and at most once per frame, so callers must
 * accept null and ask again later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public static class BagIcons
    {
        /// <summary>
        /// Cache keyed by the caller's string. A failed build stores null, so TryGetValue succeeds
        /// and that key is never retried.
        /// </summary>
        static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();
        static Transform root;
        static Transform holder;
        static Camera cam;
        static RenderTexture rt;
        static RenderTexture rtBig;
        /// <summary>
        /// Frame number of the last new render, used to allow one render per frame.
        /// </summary>
        static int frame = -1;

        static void Ensure()
        {
            // A destroyed root compares equal to null in Unity, so the studio would be rebuilt;
            // otherwise it survives scene loads through DontDestroyOnLoad.
            if (root != null) return;
            root = new GameObject("BagIconStudio").transform;
            UnityEngine.Object.DontDestroyOnLoad(root.gameObject);
            // With the camera's 0.1–10 unit clip range, the view is limited to the area around
            // this remote point.
            root.position = new Vector3(6000f, -900f, 6000f);
            holder = VoxelFactory.Pivot(root, Vector3.zero, "Holder");
            var camGo = new GameObject("BagIconCam");
            camGo.transform.SetParent(root, false);
            camGo.transform.localPosition = new Vector3(0f, 0.1f, -3.2f);
            cam = camGo.AddComponent<Camera>();
            // Disabled so it draws only when Get calls cam.Render.
            cam.enabled = false;
            cam.clearFlags = CameraClearFlags.SolidColor;
            // Clears to zero alpha, so pixels outside the model stay transparent in the read-back
            // texture.
            cam.backgroundColor = new Color(0, 0, 0, 0);
            cam.fieldOfView = 34f;
            cam.nearClipPlane = 0.1f;
            cam.farClipPlane = 10f;
            rt = new RenderTexture(128, 128, 16) { name = "BagIconRT", antiAliasing = 4 };
            cam.targetTexture = rt;
            var key = new GameObject("Key");
            key.transform.SetParent(root, false);
            key.transform.localPosition = new Vector3(-1.4f, 1.8f, -2.4f);
            var l1 = key.AddComponent<Light>();
            l1.type = LightType.Point;
            l1.range = 8f;
            l1.intensity = 2.6f;
            l1.color = new Color(1f, 0.96f, 0.9f);
            var fill = new GameObject("Fill");
            fill.transform.SetParent(root, false);
            fill.transform.localPosition = new Vector3(1.6f, 0.4f, -1.8f);
            var l2 = fill.AddComponent<Light>();
            l2.type = LightType.Point;
            l2.range = 7f;
            l2.intensity = 1.2f;
            l2.color = new Color(0.8f, 0.88f, 1f);
        }

        /// <summary>
        /// Resolutions of 128 or less use the default 128 px target. Larger ones point the camera
        /// at a 256 px target for the nested call; the finally block restores it even on an
        /// exception. The cache is shared, so a key first made at one size is returned at that
        /// size.
        /// </summary>
        public static Texture2D Get(string key, Action<Transform> build, Vector3 euler, int res)
        {
            if (res <= 128) return Get(key, build, euler);
            if (cache.TryGetValue(key, out var tex)) return tex;
            Ensure();
            if (rtBig == null) rtBig = new RenderTexture(256, 256, 16) { name = "BagIconRT256", antiAliasing = 4 };
            var prev = rt;
            rt = rtBig;
            cam.targetTexture = rtBig;
            try { return Get(key, build, euler); }
            finally { rt = prev; cam.targetTexture = prev; }
        }

        public static Texture2D Get(string key, Action<Transform> build, Vector3 euler)
        {
            if (cache.TryGetValue(key, out var tex)) return tex;
            var ev = Event.current;
            if (ev == null || ev.type != EventType.Repaint || Application.isBatchMode) return null;
            // Allows only one new render per frame; the next cache miss in the same frame gets
            // null.
            if (frame == Time.frameCount) return null;
            frame = Time.frameCount;
            Transform obj = null;
            try
            {
                Ensure();
                obj = VoxelFactory.Pivot(holder, Vector3.zero, "Obj");
                build(obj);
                // Disables the model's scripts so they don't run during its short life in the
                // studio.
                foreach (var mb in obj.GetComponentsInChildren<MonoBehaviour>(true)) mb.enabled = false;
                obj.localRotation = Quaternion.Euler(euler);
                var rends = obj.GetComponentsInChildren<Renderer>();
                if (rends.Length > 0)
                {
                    // Fits the model: the union of all renderer bounds is scaled so its largest
                    // side becomes 1.55 units (m = 3.1 gives s = 0.5). Sizes under 0.001 keep
                    // scale 1.
                    var b = rends[0].bounds;
                    for (int i = 1; i < rends.Length; i++) b.Encapsulate(rends[i].bounds);
                    float m = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
                    float s = m > 0.001f ? 1.55f / m : 1f;
                    obj.localScale = Vector3.one * s;
                    // The bounds were measured before scaling, so the centre's offset from the
                    // holder is scaled by s. Subtracting it moves the scaled centre onto the
                    // holder, which assumes the object starts at the holder's position.
                    obj.position -= (b.center - holder.position) * s;
                }
                // Fog is switched off for this render only and then restored.
                bool f = RenderSettings.fog;
                RenderSettings.fog = false;
                cam.Render();
                RenderSettings.fog = f;
                // Destroy is deferred to the end of the frame, so the object is deactivated and
                // unparented first to take it out of the studio at once.
                obj.gameObject.SetActive(false);
                obj.SetParent(null, false);
                UnityEngine.Object.Destroy(obj.gameObject);
                var act = RenderTexture.active;
                RenderTexture.active = rt;
                // The size is read from the current target, so this works for both 128 and 256 px.
                int size = rt.width;
                // HideAndDontSave keeps the texture out of the hierarchy and out of saving and
                // unused-asset unloading.
                var made = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
                made.filterMode = FilterMode.Bilinear;
                made.wrapMode = TextureWrapMode.Clamp;
                tex = made;
                tex.ReadPixels(new Rect(0, 0, size, size), 0, 0);
                tex.Apply();
                // Puts back whatever render target was active before the read-back.
                RenderTexture.active = act;
                cache[key] = tex;
                return tex;
            }
            catch (Exception e)
            {
                // Logs the error, removes any partly built model, and caches null for the key.
                Debug.LogWarning("[Draziland] ícone da Bagunça: " + e.Message);
                if (obj != null)
                {
                    obj.gameObject.SetActive(false);
                    obj.SetParent(null, false);
                    UnityEngine.Object.Destroy(obj.gameObject);
                }
                cache[key] = null;
                return null;
            }
        }

        /// <summary>
        /// Weapon i maps to key "w" + i and weapon id 100 + i (i = 3 gives "w3" and 103), shown at
        /// a fixed tilted angle.
        /// </summary>
        public static Texture2D Weapon(int i)
        {
            int id = 100 + i;
            return Get("w" + i, t => BagWeapons.Create(id).BuildModel(t, false),
                new Vector3(-20f, 125f, -35f));
        }
    }
}
