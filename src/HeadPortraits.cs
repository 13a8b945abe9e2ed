/*
 * Renders a player's head offscreen and caches the result as a GUI texture under each player id.
 * Get checks the cache against the look object and a head-equipment key. On a miss it renders only
 * during a Repaint event, and only once per frame; otherwise it hands back the stale texture or
 * null. Render builds the shared rig on first use through Ensure, builds a temporary character,
 * aims the camera at the head, and copies the render target into a Texture2D. Forget and the
 * overflow flush destroy cached textures, and Badge draws one as a round avatar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
// RETRATOS DOS MEMBROS — a cabeça de cada jogador renderizada fora da tela: um rig
// isolado numa câmera dedicada, capturado em RenderTexture e copiado pra uma
// Texture2D usada na GUI. O cache é por jogador e só refaz o retrato quando a
// aparência ou o equipamento de cabeça mudam; no máximo UM retrato novo por frame, e
// só no evento Repaint — até lá fica a imagem antiga.
public static class HeadPortraits {
    /// <summary>
    /// Size sets the width and height of the render targets and of every returned texture.
    /// </summary>
    public const int Size = 64;

    static Transform root, holder;
    static Camera cam;
    static RenderTexture rt, resolve;
    /// <summary>
    /// lookRef is compared by reference, so editing the same CharacterLook in place does not
    /// invalidate an entry; only a different look object or a changed head key does.
    /// </summary>
    class Entry { public Texture2D tex; public object lookRef; public string headKey; }
    static readonly Dictionary<uint, Entry> cache = new Dictionary<uint, Entry>();
    /// <summary>
    /// lastFrame is set before Render runs, so a render that throws still uses up that frame's
    /// single render.
    /// </summary>
    static int lastFrame = -1;

    static void Ensure() {
        // root being non-null means the whole rig was built together, so this one test guards
        // every field.
        if (root != null) return;
        root = new GameObject("HeadPortraits").transform;
        UnityEngine.Object.DontDestroyOnLoad(root.gameObject);
        root.position = new Vector3(-6000f, -800f, -6400f);
        holder = VoxelFactory.Pivot(root, Vector3.zero, "Holder");
        GameObject cg = new GameObject("HeadPortraitCam");
        cg.transform.SetParent(root, false);
        cam = cg.AddComponent<Camera>();
        // A disabled camera renders only when Render calls cam.Render explicitly.
        cam.enabled = false;
        cam.clearFlags = CameraClearFlags.SolidColor;
        // The clear colour has zero alpha, so everything except the head stays transparent over
        // the badge's dark disc.
        cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
        cam.fieldOfView = 26f;
        cam.nearClipPlane = 0.05f; cam.farClipPlane = 12f;
        // The target has 4x MSAA, which is why Render resolves it into a single-sample texture
        // before copying.
        rt = new RenderTexture(Size, Size, 16) { name = "HeadPortraitRT", antiAliasing = 4 };
        cam.targetTexture = rt;
        GameObject lg = new GameObject("HeadPortraitKey");
        lg.transform.SetParent(root, false);
        lg.transform.localPosition = new Vector3(-1.2f, 2.6f, -2.2f);
        Light key = lg.AddComponent<Light>(); key.type = LightType.Point; key.range = 8f; key.intensity = 2.4f;
        key.color = new Color(1f, 0.95f, 0.88f);
        GameObject fg = new GameObject("HeadPortraitFill");
        fg.transform.SetParent(root, false);
        fg.transform.localPosition = new Vector3(1.4f, 1.4f, -1.8f);
        Light fill = fg.AddComponent<Light>(); fill.type = LightType.Point; fill.range = 7f; fill.intensity = 1.1f;
        fill.color = new Color(0.75f, 0.85f, 1f);
    }

    // Chave do equipamento de cabeça (vazia sem item). Entra na chave do cache —
    // tirar/recolocar o capacete refaz o retrato.
    static string HeadKey(Item head) {
        // For example, an item of type 3, visual 5, rarity 2, look 1 and set 0 gives "3_5_2_1_0".
        return head == null ? "" : ((byte)head.type) + "_" + head.visual + "_" + (byte)head.rarity + "_" + head.look + "_" + head.set;
    }

    /// <summary>Retrato (HeadPortraits.Size px) da cabeça do jogador, ou null. `look`
    /// é a aparência do jogador; `head` é o equipamento de cabeça que ele está vestindo
    /// (ou null). Mudança de qualquer um dos dois refaz o retrato.</summary>
    public static Texture2D Get(uint id, CharacterLook look, Item head = null) {
        if (look == null) return null;
        string headKey = HeadKey(head);
        Entry e;
        cache.TryGetValue(id, out e);
        if (e != null && e.lookRef == (object)look && e.headKey == headKey) return e.tex;
        Event ev = Event.current;
        // An id seen for the first time gets null here, and a known id gets its older portrait;
        // the new one is made on a later Repaint.
        if (ev == null || ev.type != EventType.Repaint || lastFrame == Time.frameCount) return e == null ? null : e.tex;
        lastFrame = Time.frameCount;
        Texture2D fresh = null;
        // A failed render is cached as a null texture with the current keys, so the hit test above
        // returns null without retrying until the look or head changes.
        try { fresh = Render(look, head); } catch (Exception ex) { Debug.LogWarning("[Quarovia] retrato do grupo: " + ex.Message); fresh = null; }
        if (e != null && e.tex != null && e.tex != fresh) UnityEngine.Object.Destroy(e.tex);
        // The flush happens before inserting, so the cache holds at most 65 entries before it
        // resets to one.
        if (cache.Count > 64) {
            foreach (Entry old in cache.Values) if (old.tex != null) UnityEngine.Object.Destroy(old.tex);
            cache.Clear();
        }
        cache[id] = new Entry { tex = fresh, lookRef = look, headKey = headKey };
        return fresh;
    }

    public static void Forget(uint id) {
        Entry e;
        if (cache.TryGetValue(id, out e)) {
            if (e.tex != null) UnityEngine.Object.Destroy(e.tex);
            cache.Remove(id);
        }
    }

    static Texture2D Render(CharacterLook look, Item head) {
        Ensure();
        // Each child is detached before Destroy, which Unity defers to the end of the frame, so
        // holder.childCount drops right away.
        for (int i = holder.childCount - 1; i >= 0; i--) { Transform c = holder.GetChild(i); c.SetParent(null, false); UnityEngine.Object.Destroy(c.gameObject); }
        Transform pivot = VoxelFactory.Pivot(holder, Vector3.zero, "p");
        Texture2D resolved = null;
        try {
            // O rig é construído sem capa/armadura/botas épicas (restauradas logo
            // depois); só a cabeça entra no enquadramento.
            int keepCloak = look.epicBack, keepArmor = look.epicBody, keepBoots = look.epicFeet;
            // The finally restores the three epic slots even if BuildCharacter throws.
            look.epicFeet = look.epicBody = look.epicBack = 0;
            CharacterModel model;
            try { model = VoxelFactory.BuildCharacter(pivot, look, Gui.Accent); }
            finally { look.epicBack = keepCloak; look.epicBody = keepArmor; look.epicFeet = keepBoots; }
            if (model == null || model.head == null) return null;
            if (head != null) EquipVisuals.Apply(model, head, null, null, null, true);
            // Scripts, particles and the model's own lights are switched off, so only the key and
            // fill lights shade the head and nothing runs on the temporary rig.
            MonoBehaviour[] beh = pivot.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = 0; i < beh.Length; i++) beh[i].enabled = false;
            ParticleSystem[] ps = pivot.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < ps.Length; i++) ps[i].gameObject.SetActive(false);
            Light[] lights = pivot.GetComponentsInChildren<Light>(true);
            for (int i = 0; i < lights.Length; i++) lights[i].enabled = false;
            pivot.localRotation = Quaternion.Euler(0f, 198f, 0f);   // quase de frente, um pouco de perfil
            Renderer[] rs = model.head.GetComponentsInChildren<Renderer>(true);
            if (rs.Length == 0) return null;
            // The bounds are seeded from the first renderer even if it is hidden, then grown by
            // every enabled, active one.
            Bounds b = rs[0].bounds;
            foreach (Renderer r in rs) if (r.enabled && r.gameObject.activeInHierarchy) b.Encapsulate(r.bounds);
            // Worked example: a head 0.4 wide and 0.5 tall gives size 0.61, and with a 26° field
            // of view, dist = 0.305 / tan(13°), about 1.32.
            float size = Mathf.Max(b.size.x, b.size.y) * 1.22f;
            float dist = (size * 0.5f) / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 faceCenter = b.center + Vector3.down * (b.size.y * 0.04f);
            // The camera sits in front along -z, past the head's depth, slightly raised, and looks
            // at a point just below the bounds centre.
            cam.transform.position = faceCenter + new Vector3(0f, size * 0.12f, -dist - b.extents.z);
            cam.transform.LookAt(faceCenter);
            cam.nearClipPlane = Mathf.Max(0.02f, dist * 0.3f);
            cam.farClipPlane = dist + b.size.z * 3f + 2f;
            bool fog = RenderSettings.fog;
            // Fog is turned off only for this render and restored in the finally, even if Render
            // throws.
            RenderSettings.fog = false;
            try { cam.Render(); } finally { RenderSettings.fog = fog; }
            // On the GPU path, Blit resolves the MSAA target and CopyTexture copies it with
            // matching formats; any exception falls back to the CPU readback below.
            if ((SystemInfo.copyTextureSupport & CopyTextureSupport.RTToTexture) != 0) {
                try {
                    if (resolve == null) resolve = new RenderTexture(Size, Size, 0) { name = "HeadPortraitResolve", antiAliasing = 1 };
                    RenderTexture prev = RenderTexture.active;
                    try { Graphics.Blit(rt, resolve); } finally { RenderTexture.active = prev; }
                    Texture2D sharp = new Texture2D(Size, Size, resolve.graphicsFormat, UnityEngine.Experimental.Rendering.TextureCreationFlags.None) { hideFlags = HideFlags.HideAndDontSave };
                    sharp.filterMode = FilterMode.Bilinear; sharp.wrapMode = TextureWrapMode.Clamp;
                    Graphics.CopyTexture(resolve, sharp);
                    resolved = sharp;
                } catch (Exception) { resolved = null; }
            }
            // The fallback reads the pixels of the active rt on the CPU, and Apply uploads them to
            // the texture.
            if (resolved == null) {
                RenderTexture prev = RenderTexture.active;
                RenderTexture.active = rt;
                Texture2D tex = new Texture2D(Size, Size, TextureFormat.ARGB32, false) { hideFlags = HideFlags.HideAndDontSave };
                tex.filterMode = FilterMode.Bilinear; tex.wrapMode = TextureWrapMode.Clamp;
                resolved = tex;
                resolved.ReadPixels(new Rect(0, 0, Size, Size), 0, 0);
                resolved.Apply();
                RenderTexture.active = prev;
            }
        } finally {
            // This finally also runs on the early returns, so the temporary rig never stays in the
            // holder.
            pivot.SetParent(null, false);
            UnityEngine.Object.Destroy(pivot.gameObject);
        }
        return resolved;
    }

    /// <summary>Bolinha de avatar: fundo escuro, retrato no miolo e um marcador
    /// apontando pro lado do heading (em yawDeg).</summary>
    public static void Badge(Vector2 p, Texture2D tex, float size, float yawDeg, Color ring, bool showDir = true) {
        // Nothing is drawn for a null texture, and nothing outside Repaint, because all the
        // drawing is immediate-mode.
        if (tex == null || Event.current.type != EventType.Repaint) return;
        float rad = size * 0.5f;
        // The layers, drawn back to front, are a soft shadow, a dark disc, a ring-tinted sheen on
        // the upper part, the portrait inset to 92% and the ring frame.
        Gui.RoundRect(new Rect(p.x - rad - 2f, p.y - rad - 1f, size + 4f, size + 4f), new Color(0f, 0f, 0f, 0.35f), rad + 2f);
        Gui.RoundRect(new Rect(p.x - rad, p.y - rad, size, size), new Color(0.04f, 0.05f, 0.09f, 0.94f), rad);
        Gui.RoundRect(new Rect(p.x - rad + 2f, p.y - rad + 2f, size - 4f, size * 0.45f), new Color(ring.r, ring.g, ring.b, 0.18f), rad);
        GUI.DrawTexture(new Rect(p.x - rad * 0.92f, p.y - rad * 0.92f, size * 0.92f, size * 0.92f), tex, ScaleMode.ScaleToFit, true);
        Gui.RoundFrame(new Rect(p.x - rad, p.y - rad, size, size), ring, Mathf.Max(1.5f, size * 0.08f), rad);
        if (showDir) {
            float a = yawDeg * Mathf.Deg2Rad;
            // GUI y grows downward, so a yaw of 0 puts the marker above the badge and a yaw of 90
            // puts it to the right.
            Vector2 dir = new Vector2(Mathf.Sin(a), -Mathf.Cos(a));
            Vector2 nose = p + dir * (rad + 3f);
            float ns = Mathf.Max(4f, size * 0.22f);
            Gui.RoundRect(new Rect(nose.x - ns * 0.5f - 1f, nose.y - ns * 0.5f - 1f, ns + 2f, ns + 2f), new Color(0.02f, 0.03f, 0.06f, 0.9f), ns * 0.5f + 1f);
            Gui.RoundRect(new Rect(nose.x - ns * 0.5f, nose.y - ns * 0.5f, ns, ns), ring, ns * 0.5f);
        }
    }
}
}
