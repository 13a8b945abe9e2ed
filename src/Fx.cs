/*
 * Visual-effects facade. Most public static effects first write an event with their arguments to
 * NetSync when recording, then draw locally only when Visual holds. Particles are plain structs in
 * one list: Update simulates them, and LateUpdate rebuilds them every frame into two dynamic
 * meshes, additive for normal particles and translucent for those flagged alpha. Count decides how
 * many particles a call may add, from the options scale, the live cap and the Essential and ownFx
 * overrides; ExtraOk separately rations optional effects per frame. Update also takes control of
 * Time.timeScale for pause, hit stop and slow motion, and decays the shake, flash, banner,
 * speed-line and popup state that other components read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Efeitos do jogo. A fachada estática grava cada efeito de rede (NetSync, lido de volta pelo
    /// NetReplay) e o desenha aqui: partículas próprias (quadrados virados para a câmera numa malha
    /// só, aditiva ou translúcida), anéis, raios e afins das classes de efeito, tremor de câmera,
    /// clarão, faixa de título e números flutuantes (desenhados pelo Hud a partir deste estado).
    /// </summary>
    public class Fx : MonoBehaviour
    {
        /// <summary>
        /// Instance set in Awake. OnDestroy clears it only if it still points to this instance.
        /// </summary>
        public static Fx I;

        // ---------- estado lido pelo Hud e pelas câmeras ----------
        public float shake;
        /// <summary>
        /// While true, Update holds Time.timeScale at 0.
        /// </summary>
        public bool paused;
        /// <summary>
        /// Popups age in scaled time inside Update. Text caps the list at 80 by dropping the
        /// oldest.
        /// </summary>
        public readonly List<Popup> popups = new List<Popup>();
        public string banner, bannerSub;
        public Color bannerColor = Color.white;
        /// <summary>
        /// bannerTime counts down from bannerMax in unscaled time.
        /// </summary>
        public float bannerTime, bannerMax;
        public Color flashColor = Color.white;
        /// <summary>
        /// Fades at 1.6 per unscaled second, so a full flash of 1 is gone in 0.625 s.
        /// </summary>
        public float flashAlpha;
        /// <summary>
        /// Drops by 1 per unscaled second.
        /// </summary>
        public float speedLines;
        public Color speedLinesColor = Color.white;

        /// <summary>Maior que zero: efeitos do próprio jogador, que nunca são cortados pelo orçamento.</summary>
        public static int ownFx;
        /// <summary>Maior que zero: o chamador já aplicou a escala de partículas das opções.</summary>
        public static int prescaled;
        /// <summary>Quanto a noite apaga brilhos e luzes (0..1).</summary>
        public static float NightDim;
        /// <summary>
        /// Number of live particles, or 0 when there is no instance.
        /// </summary>
        public static int LiveCount => I != null ? I.parts.Count : 0;
        /// <summary>
        /// Nesting depth of open Essential scopes.
        /// </summary>
        static int essential;

        /// <summary>Texto flutuante no mundo; life conta de 0 até max.</summary>
        public class Popup
        {
            public string text;
            public Vector3 world;
            public Color color;
            /// <summary>
            /// A popup rises at 1.4 per second at birth, slowing linearly to a stop at max, when it
            /// is removed.
            /// </summary>
            public float size = 1f, life, max = 1f;
        }

        /// <summary>Escopo em que os efeitos são obrigatórios (avisos de ataque): nada é cortado.</summary>
        public struct EssentialScope : IDisposable
        {
            /// <summary>
            /// Disposing decrements the shared counter, so scopes nest. Each Essential() call must
            /// be disposed exactly once, normally through using.
            /// </summary>
            public void Dispose() { essential--; }
        }
        /// <summary>
        /// Returns a default struct, because the counter lives in the static field rather than in
        /// the scope.
        /// </summary>
        public static EssentialScope Essential() { essential++; return default; }

        /// <summary>
        /// True inside an Essential scope or while ownFx is above zero. Count then returns at least
        /// one particle whenever Visual holds and n &gt; 0, and ExtraOk always grants.
        /// </summary>
        static bool Must => essential > 0 || ownFx > 0;
        /// <summary>
        /// Drawing needs an instance and a process outside batch mode. In a batch-mode run, effects
        /// are still recorded but add nothing.
        /// </summary>
        static bool Visual => I != null && !Application.isBatchMode;

        // ---------- partículas ----------
        // kind: 0 virada para a câmera, 1 deitada no chão, 2 risco ao longo da velocidade, 3 segmento fixo (axis)
        struct Part
        {
            /// <summary>
            /// axis is used only by kind 3, which draws the segment from p to p + axis.
            /// </summary>
            public Vector3 p, v, axis;
            public Color c0, c1;
            /// <summary>
            /// Over life/max, size lerps to size1 and color to c1. grav pulls down per second, and
            /// drag removes that fraction of the velocity per second.
            /// </summary>
            public float size, size1, life, max, grav, drag;
            public byte kind;
            /// <summary>
            /// alpha sends the particle to the translucent mesh and exempts it from night dimming.
            /// </summary>
            public bool alpha;
        }
        readonly List<Part> parts = new List<Part>();

        /// <summary>
        /// A running area spell. t counts up to dur, and acc carries fractional emissions between
        /// frames so that low rates still emit.
        /// </summary>
        struct Area { public int kind; public Vector3 p; public float r, dur, t, acc; public Color c; }
        readonly List<Area> areas = new List<Area>();

        /// <summary>
        /// A temporary light; i is the starting intensity it fades from.
        /// </summary>
        struct Glow { public Light l; public float t, max, i; }
        readonly List<Glow> glows = new List<Glow>();

        /// <summary>
        /// An afterimage copy. s0 holds each piece's starting scale, s1 the end multiplier and a
        /// the starting alpha.
        /// </summary>
        struct Ghost { public GameObject go; public Material m; public float t, max, a, s1; public Color c; public Vector3[] s0; public Transform[] parts; }
        readonly List<Ghost> ghosts = new List<Ghost>();

        /// <summary>
        /// Counted down in unscaled time, so they keep running while timeScale is lowered.
        /// hitStopScale is the time scale used during a hit stop.
        /// </summary>
        float shakeAmp, shakeT, shakeDur, hitStopT, hitStopScale = 0.05f, slowT;
        /// <summary>
        /// timeOwned is true while Fx has overridden Time.timeScale, and timeBefore holds the scale
        /// to restore.
        /// </summary>
        bool timeOwned;
        float timeBefore = 1f;
        /// <summary>
        /// Cost of the extras granted by ExtraOk this frame, reset at the start of each Update.
        /// </summary>
        int extraSpent;

        Mesh addMesh, blendMesh;
        /// <summary>
        /// Static, so every instance shares them, and each is created only once.
        /// </summary>
        static Material addMat, blendMat, ghostMat;
        /// <summary>
        /// Per-frame buffers reused to avoid allocation: the A lists feed the additive mesh and the
        /// B lists the translucent one.
        /// </summary>
        readonly List<Vector3> vA = new List<Vector3>(), vB = new List<Vector3>();
        readonly List<Color> cA = new List<Color>(), cB = new List<Color>();
        readonly List<Vector2> uA = new List<Vector2>(), uB = new List<Vector2>();
        readonly List<int> tA = new List<int>(), tB = new List<int>();

        void Awake()
        {
            I = this;
            // The additive layer is drawn at queue 3100, after the translucent one at 3090.
            addMesh = MakeLayer("FxAditivo", AddMat());
            blendMesh = MakeLayer("FxTranslucido", BlendMat());
        }

        Mesh MakeLayer(string name, Material m)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var mesh = new Mesh { name = name };
            // Marked dynamic because it is rewritten every frame.
            mesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = m;
            // Particles neither cast nor receive shadows.
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mesh;
        }

        static Texture2D dotTex;
        static Texture2D Dot()
        {
            if (dotTex != null) return dotTex;
            // A 32×32 soft dot shared by both particle materials, hidden and not saved with the
            // scene.
            dotTex = new Texture2D(32, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // d is the distance from the center divided by the radius of 15.5. The alpha
                    // (1 - d)^1.6 falls from 1 at the center to 0 at the edge; halfway out, at d =
                    // 0.5, it is about 0.33.
                    float d = Mathf.Clamp01(new Vector2(x - 15.5f, y - 15.5f).magnitude / 15.5f);
                    dotTex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Pow(1f - d, 1.6f)));
                }
            dotTex.Apply();
            return dotTex;
        }
        static Material AddMat()
        {
            if (addMat != null) return addMat;
            var sh = Resources.Load<Shader>("RennemexAdditive");
            // Uses the shader loaded from Resources when present, otherwise Sprites/Default.
            return addMat = new Material(sh != null ? sh : Shader.Find("Sprites/Default")) { mainTexture = Dot(), renderQueue = 3100 };
        }
        /// <summary>
        /// Translucent material at queue 3090, drawn before the additive one.
        /// </summary>
        static Material BlendMat() => blendMat != null ? blendMat : blendMat = new Material(Shader.Find("Sprites/Default")) { mainTexture = Dot(), renderQueue = 3090 };

        /// <summary>Quantas partículas cabem, já com a escala das opções e o teto de vivas.</summary>
        static int Count(int n, bool mob = false)
        {
            // Returns 0 with no instance, in batch mode, or when n ≤ 0.
            if (!Visual || n <= 0) return 0;
            // prescaled callers have already scaled n, so the factor is 1.
            float k = prescaled > 0 ? 1f : GfxPrefs.ParticleScale;
            // Essential or own effects keep at least 35% of the requested count.
            if (Must) k = Mathf.Max(k, 0.35f);
            int m = Mathf.RoundToInt(n * k);
            // A count that rounds to zero becomes one particle with probability n·k, so tiny
            // requests still show on average: n = 1 with k = 0.3 gives one particle 30% of the
            // time.
            if (m == 0 && k > 0f && UnityEngine.Random.value < n * k) m = 1;
            // Must skips the live cap and returns at least 1.
            if (Must) return Mathf.Max(1, m);
            // Mob effects get 60% of the live cap, so they are cut first. The result is the room
            // left under the cap, at most m: with a cap of 1000, 950 alive and m = 80, other
            // effects get 50 and mob effects get 0.
            int cap = Mathf.RoundToInt(GfxPrefs.LiveCap * (mob ? 0.6f : 1f));
            return Mathf.Clamp(cap - I.parts.Count, 0, m);
        }

        static void Add(Vector3 p, Vector3 v, Color c0, Color c1, float size, float size1, float life, float grav, byte kind = 0, bool alpha = false, float drag = 0f, Vector3 axis = default)
        {
            // At full night, additive particles are dimmed to 70% in RGB. Translucent ones keep
            // their color.
            float dim = 1f - 0.3f * NightDim;
            if (!alpha) { c0 = new Color(c0.r * dim, c0.g * dim, c0.b * dim, c0.a); c1 = new Color(c1.r * dim, c1.g * dim, c1.b * dim, c1.a); }
            // life starts at 0, and max is floored at 0.05 s.
            I.parts.Add(new Part { p = p, v = v, c0 = c0, c1 = c1, size = size, size1 = size1, life = 0f, max = Mathf.Max(0.05f, life), grav = grav, kind = kind, alpha = alpha, drag = drag, axis = axis });
        }
        /// <summary>
        /// Same color with alpha 0, used as the end color so that particles fade out.
        /// </summary>
        static Color Clear(Color c) => new Color(c.r, c.g, c.b, 0f);

        void Update()
        {
            // udt drives the time-scale timers and the screen effects, so they keep running during
            // a hit stop. dt drives popups, particles, areas, glows and ghosts, which slow down
            // with the game.
            float udt = Time.unscaledDeltaTime, dt = Time.deltaTime;
            extraSpent = 0;
            // tempo: pausa, congelamento do golpe e câmera lenta; quando acabam, volta a escala de antes (uma vez só)
            hitStopT -= udt; slowT -= udt;
            // Priority is pause (0), then hit stop (hitStopScale), then slow motion (0.3).
            // timeBefore is captured only on the first overriding frame, so chained effects
            // restore the original scale rather than an intermediate one.
            if (paused || hitStopT > 0f || slowT > 0f)
            {
                if (!timeOwned) timeBefore = Time.timeScale;
                Time.timeScale = paused ? 0f : hitStopT > 0f ? hitStopScale : 0.3f;
                timeOwned = true;
            }
            else if (timeOwned) { Time.timeScale = timeBefore; timeOwned = false; }

            // The shake decays linearly from shakeAmp to zero over shakeDur. With amp 5, dur 0.25
            // and 0.1 s left, shake is 2.
            if (shakeT > 0f) { shakeT -= udt; shake = shakeT > 0f ? shakeAmp * shakeT / shakeDur : 0f; if (shakeT <= 0f) shakeAmp = 0f; }
            flashAlpha = Mathf.Max(0f, flashAlpha - udt * 1.6f);
            speedLines = Mathf.Max(0f, speedLines - udt);
            if (bannerTime > 0f) bannerTime -= udt;

            // The lists are walked backward so that RemoveAt does not skip entries.
            for (int i = popups.Count - 1; i >= 0; i--)
            {
                var p = popups[i];
                p.life += dt;
                p.world += Vector3.up * (1.4f * (1f - Mathf.Clamp01(p.life / p.max)) * dt);
                if (p.life >= p.max) popups.RemoveAt(i);
            }

            for (int i = parts.Count - 1; i >= 0; i--)
            {
                var q = parts[i];
                q.life += dt;
                // Expired particles are removed before they move.
                if (q.life >= q.max) { parts.RemoveAt(i); continue; }
                q.v += Vector3.down * (q.grav * dt);
                // Linear damping clamped at 0: drag 6 over a 0.2 s frame stops the particle
                // instead of reversing it.
                if (q.drag > 0f) q.v *= Mathf.Max(0f, 1f - q.drag * dt);
                q.p += q.v * dt;
                // Part is a struct, so the changed copy has to be written back.
                parts[i] = q;
            }

            for (int i = areas.Count - 1; i >= 0; i--)
            {
                var a = areas[i];
                a.t += dt;
                if (a.t >= a.dur) { areas.RemoveAt(i); continue; }
                // EmitArea changes the copy through ref, and the copy is then stored back.
                EmitArea(ref a, dt);
                areas[i] = a;
            }

            for (int i = glows.Count - 1; i >= 0; i--)
            {
                var g = glows[i];
                g.t += dt;
                // A glow whose light is already gone, or whose time is up, is removed, destroying
                // its light object when it still exists.
                if (g.l == null || g.t >= g.max) { if (g.l != null) Destroy(g.l.gameObject); glows.RemoveAt(i); continue; }
                // Intensity fades linearly from i to zero.
                g.l.intensity = g.i * (1f - g.t / g.max);
                glows[i] = g;
            }

            for (int i = ghosts.Count - 1; i >= 0; i--)
            {
                var g = ghosts[i];
                g.t += dt;
                // An expired ghost destroys both its object and its own material instance.
                if (g.go == null || g.t >= g.max) { if (g.go != null) Destroy(g.go); if (g.m != null) Destroy(g.m); ghosts.RemoveAt(i); continue; }
                float k = g.t / g.max;
                // Alpha falls with the square of the remaining fraction: at half life it is a/4.
                g.m.color = new Color(g.c.r, g.c.g, g.c.b, g.a * (1f - k) * (1f - k));
                // Each piece's scale lerps from its copied scale to s1 times that scale.
                for (int j = 0; j < g.parts.Length; j++) g.parts[j].localScale = g.s0[j] * Mathf.Lerp(1f, g.s1, k);
                ghosts[i] = g;
            }
        }

        void LateUpdate()
        {
            // Billboard axes come from the main camera, or from world axes when there is none.
            var cam = Camera.main;
            Vector3 right = Vector3.right, up = Vector3.up, fwd = Vector3.forward;
            if (cam != null) { right = cam.transform.right; up = cam.transform.up; fwd = cam.transform.forward; }
            vA.Clear(); cA.Clear(); uA.Clear(); tA.Clear(); vB.Clear(); cB.Clear(); uB.Clear(); tB.Clear();
            foreach (var q in parts)
            {
                // k is the fraction of life used, from 0 to 1.
                float k = q.life / q.max;
                Color c = Color.Lerp(q.c0, q.c1, k);
                // Alpha fades in over the first 0.05 s and fades out linearly over the last 40% of
                // life. At k = 0.8 it is halved.
                c.a *= Mathf.Clamp01(q.life / 0.05f) * (k > 0.6f ? 1f - (k - 0.6f) / 0.4f : 1f);
                float s = Mathf.Lerp(q.size, q.size1, k);
                Vector3 a, b;
                // Kind 1 lies flat on the horizontal plane.
                if (q.kind == 1) { a = Vector3.right * s; b = Vector3.forward * s; }
                else if (q.kind >= 2)
                {
                    // Streak length: kind 3 uses half its fixed axis. Kind 2 uses 0.03 s of travel
                    // plus size along its direction, so faster particles draw longer streaks.
                    Vector3 along = q.kind == 3 ? q.axis * 0.5f : q.v * 0.03f + q.v.normalized * s;
                    // The width axis is perpendicular to both the streak and the view direction,
                    // so the quad faces the camera. When the two are parallel, camera right is
                    // used.
                    Vector3 side = Vector3.Cross(along, fwd);
                    side = side.sqrMagnitude > 1e-8f ? side.normalized * s * 0.5f : right * s * 0.5f;
                    a = side; b = along;
                }
                else { a = right * s; b = up * s; }
                // Kind 3 is centered on the midpoint of p to p + axis, and with b at half the axis
                // the quad covers exactly that segment.
                Vector3 center = q.kind == 3 ? q.p + q.axis * 0.5f : q.p;
                // alpha particles go into the translucent buffers, all others into the additive
                // ones.
                var vs = q.alpha ? vB : vA; var cs = q.alpha ? cB : cA; var us = q.alpha ? uB : uA; var ts = q.alpha ? tB : tA;
                int n = vs.Count;
                // Four corners with matching UVs, forming triangles (n, n+1, n+2) and (n, n+2,
                // n+3).
                vs.Add(center - a - b); vs.Add(center - a + b); vs.Add(center + a + b); vs.Add(center + a - b);
                for (int j = 0; j < 4; j++) cs.Add(c);
                us.Add(new Vector2(0f, 0f)); us.Add(new Vector2(0f, 1f)); us.Add(new Vector2(1f, 1f)); us.Add(new Vector2(1f, 0f));
                ts.Add(n); ts.Add(n + 1); ts.Add(n + 2); ts.Add(n); ts.Add(n + 2); ts.Add(n + 3);
            }
            Fill(addMesh, vA, cA, uA, tA);
            Fill(blendMesh, vB, cB, uB, tB);
        }

        static void Fill(Mesh m, List<Vector3> v, List<Color> c, List<Vector2> u, List<int> t)
        {
            if (m == null) return;
            m.Clear();
            if (v.Count == 0) return;
            // 16-bit indices cannot address more than 65535 vertices, so a larger particle mesh
            // switches to 32-bit indices.
            if (v.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(v); m.SetColors(c); m.SetUVs(0, u); m.SetTriangles(t, 0);
            m.RecalculateBounds();
        }

        void OnDestroy()
        {
            if (I == this) I = null;
            // Restores the time scale if Fx was still overriding it, so destroying Fx cannot leave
            // the game paused or slowed.
            if (timeOwned) Time.timeScale = timeBefore;
        }

        // ---------- orçamento ----------
        /// <summary>
        /// Pode gastar um efeito extra (cosmético) aqui? Não em servidor, não com partículas
        /// desligadas, não longe ou atrás da câmera, não acima do orçamento deste quadro.
        /// </summary>
        public static bool ExtraOk(Vector3 p, int cost = 1, float radius = 0f)
        {
            if (!Visual) return false;
            // Must always grants the request without charging the budget.
            if (Must) return true;
            if (GfxPrefs.ParticleScale <= 0f) return false;
            // The per-frame budget is 12 at Particles level 2 or higher, otherwise 5, and cost
            // counts against it.
            if (I.extraSpent + cost > (GfxPrefs.Particles >= 2 ? 12 : 5)) return false;
            // Refused once live particles exceed 85% of the live cap.
            if (I.parts.Count > GfxPrefs.LiveCap * 0.85f) return false;
            var cam = Camera.main;
            if (cam != null)
            {
                Vector3 d = p - cam.transform.position;
                // radius lets a large effect count from its near edge rather than its center.
                float dist = d.magnitude - radius;
                // Refused beyond 110. Beyond 8, it is also refused when the point lies behind the
                // camera by more than radius along the view direction.
                if (dist > 110f) return false;
                if (dist > 8f && Vector3.Dot(d, cam.transform.forward) < -radius) return false;
            }
            // Only granted requests are charged.
            I.extraSpent += cost;
            return true;
        }

        // ---------- tela ----------
        public static void HitStop(float dur, float scale = 0.05f)
        {
            // The event is recorded even when there is no instance.
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.HitStop); w.Write(dur); w.Write(scale); }
            if (I == null) return;
            // The longer of the current and the new duration wins. The scale is replaced by the
            // latest call's value, clamped to 0..1.
            I.hitStopT = Mathf.Max(I.hitStopT, dur);
            I.hitStopScale = Mathf.Clamp01(scale);
        }

        public static void SlowMo(float dur)
        {
            if (NetSync.Recording) NetSync.Ev(EvOp.SlowMo).Write(dur);
            // Slow motion keeps whichever remaining time is longer.
            if (I != null) I.slowT = Mathf.Max(I.slowT, dur);
        }

        /// <summary>Tremor de câmera: amount em décimos da força usada pelas câmeras, caindo até zero em time.</summary>
        public static void Shake(float amount, float time = 0.25f)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Shake); w.Write(amount); w.Write(time); }
            if (I == null) return;
            // amount is multiplied by 10. A shake weaker than the current one is ignored, while an
            // equal or stronger one restarts the decay from its full value.
            float a = amount * 10f;
            // The duration is floored at 0.05 s.
            if (a >= I.shake) { I.shakeAmp = a; I.shakeDur = I.shakeT = Mathf.Max(0.05f, time); I.shake = a; }
        }

        public static void Flash(Color c, float amount)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Flash); w.W(c); w.Write(amount); }
            if (I == null) return;
            I.flashColor = c;
            // The color is always replaced, but the alpha keeps the stronger of the two flashes.
            I.flashAlpha = Mathf.Max(I.flashAlpha, Mathf.Clamp01(amount));
        }

        public static void SpeedLines(float amount, Color c)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.SpeedLines); w.Write(amount); w.W(c); }
            if (I == null) return;
            // The strength keeps the larger value, while the color is replaced.
            I.speedLines = Mathf.Max(I.speedLines, amount);
            I.speedLinesColor = c;
        }

        public static void Banner(string title, string sub, Color c, float dur = 2f)
        {
            // Null strings are recorded as empty.
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Banner); w.Write(title ?? ""); w.Write(sub ?? ""); w.W(c); w.Write(dur); }
            if (I == null) return;
            I.banner = title; I.bannerSub = sub; I.bannerColor = c;
            // Banner duration is floored at 0.1 s.
            I.bannerTime = I.bannerMax = Mathf.Max(0.1f, dur);
        }

        /// <summary>Texto flutuante sobre um ponto do mundo.</summary>
        public static void Text(string text, Vector3 at, Color c, float size = 1f, float life = 1.2f)
        {
            // The event is recorded before the empty-text check, so an empty text is recorded but
            // never shown.
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Text); w.Write(text ?? ""); w.W(at); w.W(c); w.Write(size); w.Write(life); }
            if (!Visual || string.IsNullOrEmpty(text)) return;
            // At 80 popups, the oldest is dropped to make room.
            if (I.popups.Count >= 80) I.popups.RemoveAt(0);
            I.popups.Add(new Popup { text = text, world = at, color = c, size = size, max = Mathf.Max(0.2f, life) });
        }

        /// <summary>Selo flutuante com ícone ("icon:nome", "skill:nome" ou texto); style dá a seta (+1 sobe, -1 desce).</summary>
        public static void Badge(string glyph, Vector3 at, Color c, int style = 1, bool large = false, float dur = 1.2f) =>
            Text("◈" + (large ? 'B' : 'A') + (style > 0 ? '+' : style < 0 ? '-' : '=') + glyph, at, c, 1f, dur);

        // ---------- partículas ----------
        /// <summary>Estouro de n partículas; up puxa as direções para cima, color2 dá o miolo quente.</summary>
        public static void Burst(Vector3 p, Color c, int n, float speed, float size = 0.12f, float life = 0.5f, float grav = 0f, float up = 0f, Color? color2 = null)
        {
            // Burst and MobBurst write the same Burst event, so the record does not carry the mob
            // flag.
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Burst); w.W(p); w.W(c); w.Write(n); w.Write(speed); w.Write(size); w.Write(life); w.Write(grav); w.Write(up);
                w.Write(color2.HasValue); if (color2.HasValue) w.W(color2.Value);
            }
            DoBurst(p, c, n, speed, size, life, grav, up, color2, false);
        }

        /// <summary>Estouro de monstro: igual, mas cortado primeiro quando há muitas partículas.</summary>
        public static void MobBurst(Vector3 p, Color c, int n, float speed, float size = 0.12f, float life = 0.5f, float grav = 0f, float up = 0f, Color? color2 = null)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Burst); w.W(p); w.W(c); w.Write(n); w.Write(speed); w.Write(size); w.Write(life); w.Write(grav); w.Write(up);
                w.Write(color2.HasValue); if (color2.HasValue) w.W(color2.Value);
            }
            DoBurst(p, c, n, speed, size, life, grav, up, color2, true);
        }

        static void DoBurst(Vector3 p, Color c, int n, float speed, float size, float life, float grav, float up, Color? core, bool mob)
        {
            int m = Count(n, mob);
            for (int i = 0; i < m; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // Adding up·Vector3.up before normalizing tilts the directions upward; up = 0
                // keeps a uniform sphere.
                d = (d + Vector3.up * up).normalized;
                // Every third particle (i = 0, 3, 6, …) takes the core color when one is given.
                Color c0 = core.HasValue && i % 3 == 0 ? core.Value : c;
                float s = size * UnityEngine.Random.Range(0.7f, 1.3f);
                // Speeds are 45–100% of speed. Size shrinks to 40%, life varies from 70% to 120%
                // of life, and drag is fixed at 1.5.
                Add(p, d * speed * UnityEngine.Random.Range(0.45f, 1f), c0, Clear(c), s, s * 0.4f, life * UnityEngine.Random.Range(0.7f, 1.2f), grav, 0, false, 1.5f);
            }
        }

        /// <summary>Uma partícula solta (folha, vaga-lume, brasa) que vai de c0 a c1.</summary>
        public static void Mote(Vector3 p, Vector3 v, Color c0, Color c1, float size = 0.1f, float dur = 0.6f, float gravity = 0f)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Mote); w.W(p); w.W(v); w.W(c0); w.W(c1); w.Write(size); w.Write(dur); w.Write(gravity); }
            // Added only when Count allows a single particle.
            if (Count(1) > 0) Add(p, v, c0, c1, size, size, dur, gravity);
        }

        /// <summary>Faíscas em cone em volta de dir (spread 0 = reto, 1 = para todo lado).</summary>
        public static void Sparks(Vector3 p, Vector3 dir, Color c, int n, float speed, float spread = 0.5f, float life = 0.25f)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Sparks); w.W(p); w.W(dir); w.W(c); w.Write(n); w.Write(speed); w.Write(spread); w.Write(life); }
            DoSparks(p, dir, c, n, speed, spread, life);
        }

        static void DoSparks(Vector3 p, Vector3 dir, Color c, int n, float speed, float spread, float life)
        {
            int m = Count(n);
            // A zero direction falls back to up.
            Vector3 d0 = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.up;
            for (int i = 0; i < m; i++)
            {
                // Slerps toward a random direction by spread times a random fraction. Spread 0
                // stays straight; spread 1 can point anywhere.
                Vector3 d = Vector3.Slerp(d0, UnityEngine.Random.onUnitSphere, Mathf.Clamp01(spread) * UnityEngine.Random.value).normalized;
                // Sparks are kind 2 streaks with gravity 12, starting 40% toward white and
                // shrinking from 0.06 to 0.03.
                Add(p, d * speed * UnityEngine.Random.Range(0.5f, 1.1f), Color.Lerp(c, Color.white, 0.4f), Clear(c), 0.06f, 0.03f, life * UnityEngine.Random.Range(0.6f, 1.2f), 12f, 2);
            }
        }

        /// <summary>
        /// Anel de n partículas no raio r, abrindo a speed e subindo a rise; inset (0..1) espalha
        /// parte delas para dentro do anel; dur e maxR, quando dados, fixam a vida e o raio final.
        /// </summary>
        public static void Ring(Vector3 p, float r, Color c, int n = 32, float speed = 6f, float rise = 0f, float size = 0.2f, float life = 0.4f,
            float inset = 0f, float dur = 0f, float maxR = 0f)
        {
            // dur replaces life, and maxR sets the speed so the ring reaches maxR as life ends: r
            // = 1, maxR = 5 and life = 0.4 give a speed of 10.
            if (dur > 0f) life = dur;
            if (maxR > 0f) speed = (maxR - r) / Mathf.Max(0.05f, life);
            // The event carries the derived speed and life, but not inset, dur or maxR.
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Ring); w.W(p); w.Write(r); w.W(c); w.Write(n); w.Write(speed); w.Write(rise); w.Write(size); w.Write(life); }
            DoRing(p, r, c, n, speed, rise, size, life, false, inset);
        }

        public static void MobRing(Vector3 p, float r, Color c, int n, float speed, float rise, float size, float life)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Ring); w.W(p); w.Write(r); w.W(c); w.Write(n); w.Write(speed); w.Write(rise); w.Write(size); w.Write(life); }
            DoRing(p, r, c, n, speed, rise, size, life, true);
        }

        static void DoRing(Vector3 p, float r, Color c, int n, float speed, float rise, float size, float life, bool mob = false, float inset = 0f)
        {
            int m = Count(n, mob);
            // Random start angle, then m particles evenly spaced around the ring. Each starts at
            // radius r minus up to inset·r.
            float a0 = UnityEngine.Random.value * Mathf.PI * 2f;
            for (int i = 0; i < m; i++)
            {
                float a = a0 + i * Mathf.PI * 2f / Mathf.Max(1, m);
                var d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Add(p + d * (r * (1f - Mathf.Clamp01(inset) * UnityEngine.Random.value)), d * speed + Vector3.up * rise, c, Clear(c), size, size * 0.6f, life, 0f);
            }
        }

        /// <summary>
        /// Marca no chão: nature 0 brilho, 1 chamuscado, 2 neve; lift a ergue (um patamar que
        /// sobe) e rings solta anéis que abrem a partir dela.
        /// </summary>
        public static void Ground(Vector3 p, float r, Color c, float life = 2f, int nature = 0, float lift = 0f, int rings = 0)
        {
            // lift is applied before recording, so the recorded position already includes it. The
            // extra rings are not recorded.
            p += Vector3.up * lift;
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Ground); w.W(p); w.Write(r); w.W(c); w.Write(life); w.Write((byte)nature); }
            DoGround(p, r, c, life, nature, false);
            // Ring i starts at 0.3r, expands at r·(1.2 + 0.5i) and lasts 0.6 + 0.2i s, so later
            // rings go wider.
            for (int i = 0; i < rings; i++) DoRing(p + Vector3.up * 0.1f, r * 0.3f, c, 32, r * (1.2f + i * 0.5f), 0f, 0.16f, 0.6f + i * 0.2f);
        }

        public static void MobGround(Vector3 p, float r, Color c, float life = 2f, int nature = 0)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Ground); w.W(p); w.Write(r); w.W(c); w.Write(life); w.Write((byte)nature); }
            DoGround(p, r, c, life, nature, true);
        }

        static void DoGround(Vector3 p, float r, Color c, float life, int nature, bool mob)
        {
            // A single Count check decides every piece of the mark; the pieces added after it are
            // not checked again.
            if (Count(1, mob) == 0) return;
            Vector3 g = p + Vector3.up * 0.06f;
            // Nature 1 adds a dark translucent scorch and nature 2 a snow patch that grows
            // slightly. Both lie flat for the whole life.
            if (nature == 1) Add(g, Vector3.zero, new Color(0.12f, 0.07f, 0.05f, 0.7f), new Color(0.12f, 0.07f, 0.05f, 0.5f), r, r, life, 0f, 1, true);
            else if (nature == 2) Add(g, Vector3.zero, new Color(0.95f, 0.97f, 1f, 0.8f), new Color(0.9f, 0.95f, 1f, 0.6f), r, r * 1.05f, life, 0f, 1, true);
            // A colored glow is always added on top, growing from 0.6r to 1.1r: alpha 0.6 for
            // nature 0, 0.35 over scorch or snow.
            Add(g + Vector3.up * 0.02f, Vector3.zero, new Color(c.r, c.g, c.b, nature == 0 ? 0.6f : 0.35f), Clear(c), r * 0.6f, r * 1.1f, life, 0f, 1);
        }

        // ---------- formas das classes de efeito ----------
        public static void SlashArc(Vector3 o, Vector3 dir, float reach, float arc, Color c, float height = 1.1f, bool reverse = false, float thick = 0.2f, float tilt = 0f)
        {
            if (NetSync.Recording) WriteSlash(o, dir, reach, arc, c, height, reverse, thick, tilt);
            // SlashRibbon draws this version. SlashArcClassic records the same event but draws
            // particles.
            if (Visual) SlashRibbon.Spawn(o, dir, reach, arc, c, height, reverse, thick, tilt);
        }

        /// <summary>Corte antigo: um leque de riscos de partícula ao longo do arco.</summary>
        public static void SlashArcClassic(Vector3 o, Vector3 dir, float reach, float arc, Color c, float height = 1.1f, bool reverse = false, float thick = 0.2f, float tilt = 0f)
        {
            if (NetSync.Recording) WriteSlash(o, dir, reach, arc, c, height, reverse, thick, tilt);
            // The arc is kept horizontal. A vertical or zero dir falls back to forward.
            dir.y = 0f;
            if (dir.sqrMagnitude < 1e-6f) dir = Vector3.forward;
            dir.Normalize();
            // About one streak per 8 degrees of arc, between 6 and 40: a 120-degree arc asks for
            // 15.
            int m = Count(Mathf.Clamp(Mathf.RoundToInt(arc / 8f), 6, 40));
            for (int i = 0; i < m; i++)
            {
                // k spreads the streaks from 0 to 1 across the arc, and ang runs from -arc/2 to
                // +arc/2, mirrored by reverse. tilt raises or lowers the height linearly across
                // the arc.
                float k = m > 1 ? i / (float)(m - 1) : 0.5f, ang = (k - 0.5f) * arc * (reverse ? -1f : 1f);
                // The tangent points along the sweep, and reverse flips it.
                Vector3 d = Quaternion.AngleAxis(ang, Vector3.up) * dir, tan = Vector3.Cross(Vector3.up, d) * (reverse ? 1f : -1f);
                Vector3 at = o + d * reach + Vector3.up * (height + tilt * (k - 0.5f));
                Add(at, tan * (4f + reach * 2f), Color.Lerp(c, Color.white, 0.3f), Clear(c), 0.08f + thick * 0.5f, 0.04f, 0.18f + 0.2f * k, 0f, 2, false, 6f);
            }
        }

        static void WriteSlash(Vector3 o, Vector3 dir, float reach, float arc, Color c, float height, bool reverse, float thick, float tilt)
        {
            var w = NetSync.Ev(EvOp.SlashArc); w.W(o); w.W(dir); w.Write(reach); w.Write(arc); w.W(c); w.Write(height); w.Write(reverse); w.Write(thick); w.Write(tilt);
        }

        /// <summary>Coluna de luz vertical.</summary>
        public static void Pillar(Vector3 p, Color c, float height, float width = 1.2f, float life = 0.5f)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Pillar); w.W(p); w.W(c); w.Write(height); w.Write(width); w.Write(life); }
            if (Visual) GlowColumn.Spawn(p, c, height, width, life);
        }

        /// <summary>
        /// Raio entre dois pontos (bolts segmentos; 0 = reto). Com segs e jag o raio é traçado aqui,
        /// em segs trechos desviados até jag para os lados.
        /// </summary>
        public static void Lightning(Vector3 from, Vector3 to, Color c, float width = 0.1f, int bolts = 8, float linger = 0.2f, int segs = 0, float jag = 0f)
        {
            // segs replaces bolts, so the recorded count matches. jag is not recorded.
            if (segs > 0) bolts = segs;
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Lightning); w.W(from); w.W(to); w.W(c); w.Write(width); w.Write(bolts); w.Write(linger); }
            if (!Visual) return;
            // Without both segs and jag, LightningBolt draws the straight version.
            if (segs <= 0 || jag <= 0f) { LightningBolt.Spawn(from, to, c, width, bolts, linger); return; }
            // side and up span the plane across the bolt. For a vertical bolt the cross product
            // vanishes, so world right is used.
            Vector3 d = to - from, side = Vector3.Cross(d, Vector3.up);
            if (side.sqrMagnitude < 1e-6f) side = Vector3.right;
            side.Normalize();
            Vector3 up = Vector3.Cross(side, d).normalized, prev = from;
            using (Essential())
                for (int i = 1; i <= segs; i++)
                {
                    // Inner joints are pushed randomly by up to jag along each cross axis. The
                    // last joint is exactly at to.
                    Vector3 next = i == segs ? to : from + d * (i / (float)segs) + (side * UnityEngine.Random.Range(-1f, 1f) + up * UnityEngine.Random.Range(-1f, 1f)) * jag;
                    // Each segment is a white kind-3 core plus a halo three times wider, tinted at
                    // 60% alpha.
                    Add(prev, Vector3.zero, Color.white, Clear(c), width, width * 0.5f, linger, 0f, 3, false, 0f, next - prev);
                    Add(prev, Vector3.zero, new Color(c.r, c.g, c.b, 0.6f), Clear(c), width * 3f, width, linger, 0f, 3, false, 0f, next - prev);
                    prev = next;
                }
        }

        /// <summary>Onda de choque no chão até o raio r.</summary>
        public static void Shockwave(Vector3 p, float r, Color c, float dur = 0.6f)
        {
            // Not recorded. The ring grows from 15% of r out to r.
            if (Visual) ShockRing.Spawn(p, r * 0.15f, r, c, dur);
        }

        /// <summary>Impacto: style 0 estouro, 1 faíscas, 2 pancada grande.</summary>
        public static void Impact(Vector3 p, Vector3 normal, Color c, float size = 1f, int style = 0)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Impact); w.W(p); w.W(normal); w.W(c); w.Write(size); w.Write((byte)style); }
            if (!Visual) return;
            // A zero normal falls back to up.
            Vector3 nrm = normal.sqrMagnitude > 1e-6f ? normal.normalized : Vector3.up;
            Add(p, Vector3.zero, Color.Lerp(c, Color.white, 0.6f), Clear(c), size * 0.5f, size * 1.6f, 0.18f, 0f);
            // Style 1 sends 14 tight sparks (spread 0.45) and no burst. Other styles send 6 sparks
            // with spread 0.8 plus a burst of 18 particles for style 2, otherwise 8.
            DoSparks(p, nrm, c, style == 1 ? 14 : 6, 9f * Mathf.Max(0.6f, size), style == 1 ? 0.45f : 0.8f, 0.3f);
            if (style != 1) DoBurst(p, c, style == 2 ? 18 : 8, 5f * size, 0.12f * size, 0.45f, 4f, 0.3f, Color.white, false);
            // Style 2 also adds a shock ring growing to 2.5·size and a 0.2 s light.
            if (style == 2) { using (Essential()) ShockRing.Spawn(p, 0.2f, 2.5f * size, c, 0.45f); GlowAt(p, c, 6f * size, 2f, 0.2f); }
        }

        /// <summary>Cratera: boca escura no chão, borda acesa e torrões; depth é quanto tempo ela fica.</summary>
        public static void Crater(Vector3 p, float r, Color c, float depth = 3f)
        {
            if (!Visual) return;
            Vector3 g = p + Vector3.up * 0.05f;
            // The dark mouth grows from 0.2r to r and lasts depth seconds. The glowing rim lasts
            // at most 1.2 s.
            Add(g, Vector3.zero, new Color(0.08f, 0.05f, 0.04f, 0.85f), new Color(0.08f, 0.05f, 0.04f, 0.6f), r * 0.2f, r, depth, 0f, 1, true);
            Add(g + Vector3.up * 0.02f, Vector3.zero, new Color(c.r, c.g, c.b, 0.7f), Clear(c), r, r * 1.25f, Mathf.Min(depth, 1.2f), 0f, 1);
            // 8 + 3r clods before scaling: r = 2 asks for 14.
            int m = Count(Mathf.RoundToInt(8 + r * 3f));
            for (int i = 0; i < m; i++)
            {
                // y is made positive and at least 0.8, so every clod flies upward.
                Vector3 d = UnityEngine.Random.insideUnitSphere; d.y = Mathf.Abs(d.y) + 0.8f;
                Add(g, d * UnityEngine.Random.Range(3f, 6f + r), new Color(0.3f, 0.22f, 0.16f), new Color(0.3f, 0.22f, 0.16f, 0f), 0.16f, 0.12f, 0.9f, 16f, 0, true);
            }
        }

        /// <summary>Traço reto de luz a partir de from.</summary>
        public static void Line(Vector3 from, Vector3 dir, float len, Color c)
        {
            if (!Visual) return;
            Vector3 d = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward;
            // Two kind-3 segments from from to from + d·len: a bright thin core and a wider glow
            // at half alpha.
            Add(from, Vector3.zero, Color.Lerp(c, Color.white, 0.35f), Clear(c), 0.22f, 0.05f, 0.3f, 0f, 3, false, 0f, d * len);
            Add(from, Vector3.zero, new Color(c.r, c.g, c.b, 0.5f), Clear(c), 0.6f, 0.2f, 0.22f, 0f, 3, false, 0f, d * len);
        }

        /// <summary>Luz pontual passageira (range em metros, intensity, life em segundos).</summary>
        public static void GlowAt(Vector3 p, Color c, float range, float intensity, float life)
        {
            // At most 10 lights at once unless Must.
            if (!Visual || (I.glows.Count >= 10 && !Must)) return;
            var go = new GameObject("FxLuz");
            go.transform.SetParent(I.transform, false);
            go.transform.position = p;
            var l = go.AddComponent<Light>();
            l.type = LightType.Point; l.color = c; l.range = range;
            // Night lowers light intensity by up to 40%.
            float i = intensity * (1f - 0.4f * NightDim);
            l.intensity = i;
            I.glows.Add(new Glow { l = l, t = 0f, max = Mathf.Max(0.05f, life), i = i });
        }

        public static void Explosion(Vector3 p, float size, Color c, float dur)
        {
            // 24·size + 8 particles before scaling: size 1 asks for 32.
            DoBurst(p, c, Mathf.RoundToInt(24 * size) + 8, 8f * size, 0.3f * size, dur * 0.8f, 4f, 0.4f, new Color(1f, 0.95f, 0.7f), false);
            // Smoke and the light go through their own limits; the shock ring needs Visual.
            Smoke(p, size);
            if (Visual) ShockRing.Spawn(p, 0.3f, 4f * size, c, dur * 0.6f);
            GlowAt(p, c, 10f * size, 3f, dur * 0.5f);
        }

        public static void Smoke(Vector3 p, float size)
        {
            // 6 + 10·size puffs. Gravity of -0.3 makes them drift upward, and each grows to 2.2
            // times its size.
            int m = Count(Mathf.RoundToInt(6 + size * 10f));
            for (int i = 0; i < m; i++)
            {
                Vector3 v = UnityEngine.Random.insideUnitSphere * 0.8f + Vector3.up * UnityEngine.Random.Range(0.6f, 1.6f);
                float s = UnityEngine.Random.Range(0.3f, 0.6f) * Mathf.Max(0.3f, size * 3f);
                Add(p + UnityEngine.Random.insideUnitSphere * size, v, new Color(0.35f, 0.33f, 0.32f, 0.55f), new Color(0.5f, 0.5f, 0.5f, 0f), s, s * 2.2f, UnityEngine.Random.Range(1f, 1.8f), -0.3f, 0, true, 0.8f);
            }
        }

        /// <summary>Aura de reforço: anel no chão e brilhos subindo em volta de p.</summary>
        public static void Buff(Vector3 p, Color c, float dur)
        {
            // A ring at 0.9 expanding slowly at 0.4 and rising at 1.2, lasting at least 0.3 s.
            DoRing(p + Vector3.up * 0.1f, 0.9f, c, 20, 0.4f, 1.2f, 0.12f, Mathf.Max(0.3f, dur));
            int m = Count(10);
            for (int i = 0; i < m; i++)
            {
                Vector2 r = UnityEngine.Random.insideUnitCircle * 0.8f;
                Add(p + new Vector3(r.x, UnityEngine.Random.Range(0f, 1.5f), r.y), Vector3.up * UnityEngine.Random.Range(1f, 2.2f), Color.Lerp(c, Color.white, 0.4f), Clear(c), 0.1f, 0.05f, Mathf.Max(0.3f, dur), 0f);
            }
        }

        /// <summary>Teleporte: faixa de luz e anel; arrive faz as partículas convergirem.</summary>
        public static void Warp(Vector3 p, Color c, bool arrive = false)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Warp); w.W(p); w.W(c); w.Write(arrive); }
            if (!Visual) return;
            int m = Count(24);
            for (int i = 0; i < m; i++)
            {
                Vector2 r = UnityEngine.Random.insideUnitCircle * 1.2f;
                Vector3 at = p + new Vector3(r.x, UnityEngine.Random.Range(0f, 2.4f), r.y);
                // On arrival, each particle flies toward one meter above p at 2.2 times its
                // offset, covering the distance in about 0.45 s, which is its lifetime.
                Vector3 v = arrive ? (p + Vector3.up - at) * 2.2f : Vector3.up * UnityEngine.Random.Range(5f, 10f);
                Add(at, v, Color.Lerp(c, Color.white, 0.35f), Clear(c), 0.08f, 0.03f, 0.45f, 0f, 2);
            }
            // The flat disk shrinks from 2.2 to 0.3 on arrival and grows the other way on
            // departure.
            Add(p + Vector3.up * 0.05f, Vector3.zero, new Color(c.r, c.g, c.b, 0.8f), Clear(c), arrive ? 2.2f : 0.3f, arrive ? 0.3f : 2.2f, 0.45f, 0f, 1);
            Add(p + Vector3.up * 1.2f, Vector3.zero, Color.Lerp(c, Color.white, 0.5f), Clear(c), 0.8f, 2f, 0.3f, 0f);
        }

        /// <summary>Efeito de magia das classes de efeito (círculos, foice, dragões…).</summary>
        public static void Magic(int kind, Vector3 o, Vector3 dir, float size, float dur, Color c)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Magic); w.Write((byte)kind); w.W(o); w.W(dir); w.Write(size); w.Write(dur); w.W(c); }
            if (Visual) MagicFx.Play(kind, o, dir, size, dur, c);
        }
        /// <summary>
        /// Same effect with a white color.
        /// </summary>
        public static void Magic(int kind, Vector3 o, Vector3 dir, float size, float dur) => Magic(kind, o, dir, size, dur, Color.white);

        /// <summary>Tiro visual (raio, rasgo, gelo…) de FxShot.</summary>
        public static void Shot(int kind, Vector3 from, Vector3 dir, float len, Color c, float width, float dur)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Shot); w.Write((byte)kind); w.W(from); w.W(dir); w.Write(len); w.W(c); w.Write(width); w.Write(dur); }
            if (Visual) FxShot.Spawn(kind, from, dir, len, c, width, dur);
        }

        public static void ArcanaCard(Vector3 p, int id, float life)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Card); w.W(p); w.Write(id); w.Write(life); }
            if (Visual) ArcanaCardFx.Spawn(p, id, life);
        }

        /// <summary>Anjo de luz pairando em p por life segundos, no tamanho scale.</summary>
        public static void Angel(Vector3 p, float life, float scale)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Angel); w.W(p); w.Write(life); w.Write(scale); }
            if (Visual) AngelFx.Spawn(p, life, scale);
        }

        /// <summary>
        /// Magia de área que dura dur segundos: 0 nevasca, 1 marca no alvo, 2 erupção, 3 tremor,
        /// 4 campo elétrico, 5 coluna que levanta, 6 campo de gelo, 7 galáxia, 8 implosão,
        /// 9 explosão de fogo, 10 tempestade de runas.
        /// </summary>
        public static void Spell(int kind, Vector3 p, float r, float dur, Color c)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Spell); w.Write((byte)kind); w.W(p); w.Write(r); w.Write(dur); w.W(c); }
            if (!Visual) return;
            // The galaxy is handed to GalaxyFx with no ground mark and no area emitter.
            if (kind == 7) { GalaxyFx.Spawn(p, r, dur, c); return; }
            using (Essential())
            {
                Vector3 g = p + Vector3.up * 0.05f;
                switch (kind)
                {
                    case 1:
                        // Target marker: 8 particles per unit of radius, between 16 and 64,
                        // standing still for dur, plus a flat disk growing to r while its alpha
                        // rises.
                        DoRing(g, r, c, Mathf.Clamp(Mathf.RoundToInt(r * 8f), 16, 64), 0f, 0f, 0.14f, dur);
                        Add(g, Vector3.zero, new Color(c.r, c.g, c.b, 0.05f), new Color(c.r, c.g, c.b, 0.35f), 0.1f, r, dur, 0f, 1);
                        break;
                    case 2: case 9:
                        // The eruption (2) lifts its burst more (up 1.5) than the fire explosion
                        // (9, up 0.4).
                        DoBurst(p + Vector3.up * 0.3f, c, 30, 9f, 0.3f, 0.8f, 9f, kind == 2 ? 1.5f : 0.4f, Color.Lerp(c, Color.white, 0.6f), false);
                        ShockRing.Spawn(p, r * 0.2f, r, c, 0.5f);
                        GlowAt(p + Vector3.up, c, r * 2f, 2.5f, 0.35f);
                        // The scorch lasts at least 1 s.
                        DoGround(p, r * 0.8f, c, Mathf.Max(dur, 1f), 1, false);
                        break;
                    case 0: case 6:
                        DoGround(p, r, c, dur, 2, false);
                        break;
                    default:
                        DoGround(p, r, c, dur, 0, false);
                        break;
                }
            }
            // Every kind except 7 also gets an area emitter for at least 0.1 s.
            I.areas.Add(new Area { kind = kind, p = p, r = r, dur = Mathf.Max(0.1f, dur), c = c });
        }

        // o que cada magia de área solta enquanto dura
        void EmitArea(ref Area a, float dt)
        {
            // Emissions per second: none for the marker (1), 2 for the tremor (3), 8 for the
            // electric field (4), 30 for the rest. acc carries fractions, so a rate of 2 at 60 fps
            // emits once every 30 frames.
            float rate = a.kind == 1 ? 0f : a.kind == 3 ? 2f : a.kind == 4 ? 8f : 30f;
            a.acc += rate * dt;
            while (a.acc >= 1f)
            {
                a.acc -= 1f;
                // A refusal from Count still uses up the emission.
                if (Count(1) == 0) continue;
                // A random point inside the radius, 0.2 above the center.
                Vector2 d2 = UnityEngine.Random.insideUnitCircle * a.r;
                Vector3 at = a.p + new Vector3(d2.x, 0.2f, d2.y);
                Color c = a.c, hot = Color.Lerp(a.c, Color.white, 0.5f);
                switch (a.kind)
                {
                    // Snowflakes start 5–8 higher and fall diagonally.
                    case 0: Add(at + Vector3.up * UnityEngine.Random.Range(5f, 8f), new Vector3(1.2f, -5f, 0.4f), Color.white, new Color(c.r, c.g, c.b, 0f), 0.1f, 0.08f, 1.5f, 0f); break;
                    // Each tremor pulse is a ground ring expanding at 2r per second plus three
                    // dust sparks.
                    case 3: DoRing(a.p, 0.4f, new Color(0.55f, 0.45f, 0.32f, 0.8f), 20, a.r * 2f, 0.6f, 0.3f, 0.5f, false); DoSparks(at, Vector3.up, new Color(0.5f, 0.4f, 0.3f), 3, 6f, 0.5f, 0.6f); break;
                    case 4: DoSparks(at, UnityEngine.Random.onUnitSphere, hot, 3, 7f, 1f, 0.2f); break;
                    case 5: Add(at, Vector3.up * UnityEngine.Random.Range(6f, 10f), hot, new Color(c.r, c.g, c.b, 0f), 0.12f, 0.05f, 0.9f, 0f, 2); break;
                    case 6: Add(at, Vector3.up * UnityEngine.Random.Range(0.3f, 0.9f), new Color(0.9f, 0.97f, 1f, 0.7f), new Color(c.r, c.g, c.b, 0f), 0.14f, 0.3f, 1.4f, 0f); break;
                    case 8:
                    {
                        // The implosion starts on the rim, 0.6r up, and its velocity carries it to
                        // one meter above the center in 0.6 s, its lifetime.
                        Vector3 rim = a.p + new Vector3(d2.normalized.x, 0.6f, d2.normalized.y) * a.r;
                        Add(rim, (a.p + Vector3.up - rim) / 0.6f, hot, new Color(c.r, c.g, c.b, 0f), 0.12f, 0.04f, 0.6f, 0f, 2);
                        break;
                    }
                    case 10:
                    {
                        float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                        var d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                        // Rune sparks start on the rim and move tangentially at 6 with 1.5 upward,
                        // circling the area.
                        Add(a.p + d * a.r + Vector3.up * UnityEngine.Random.Range(0.2f, 2f), Vector3.Cross(Vector3.up, d) * 6f + Vector3.up * 1.5f, hot, new Color(c.r, c.g, c.b, 0f), 0.16f, 0.06f, 0.7f, 0f);
                        break;
                    }
                    // By default, a rising ember with slight negative gravity.
                    default: Add(at, Vector3.up * UnityEngine.Random.Range(1.5f, 3.5f), hot, new Color(c.r, c.g, c.b, 0f), 0.14f, 0.05f, 0.9f, -0.5f); break;
                }
            }
        }

        // ---------- o próprio personagem ----------
        static Renderer[] RenderersOf(CharacterModel m)
        {
            if (m == null || m.root == null) return null;
            // Renderers are collected lazily. If none were collected, every renderer under the
            // root is used.
            if (m.renderers == null || m.renderers.Length == 0) m.CollectRenderers();
            return m.renderers != null && m.renderers.Length > 0 ? m.renderers : m.root.GetComponentsInChildren<Renderer>();
        }

        /// <summary>Fantasma do personagem na cor c que some em life segundos, indo à escala endScale.</summary>
        public static void Afterimage(CharacterModel model, Color c, float life = 0.25f, float alpha = 0.8f, float endScale = 1f)
        {
            if (NetSync.Recording)
            {
                int fi = NetSync.FighterIndex(model);
                // Recorded only when the model maps to a fighter index; alpha and endScale are not
                // recorded.
                if (fi >= 0) { var w = NetSync.Ev(EvOp.Afterimage); w.Write(fi); w.W(c); w.Write(life); }
            }
            // At most 24 ghosts at once unless Must.
            if (!Visual || (I.ghosts.Count >= 24 && !Must)) return;
            var rs = RenderersOf(model);
            if (rs == null) return;
            // A shared base material. Each ghost clones it so its alpha fades on its own, and
            // Update destroys the clone when the ghost ends.
            if (ghostMat == null) ghostMat = new Material(Shader.Find("Sprites/Default")) { renderQueue = 3080 };
            var root = new GameObject("FxFantasma");
            var mat = new Material(ghostMat) { color = new Color(c.r, c.g, c.b, alpha) };
            var ps = new List<Transform>(); var s0 = new List<Vector3>();
            foreach (var r in rs)
            {
                // Disabled or inactive pieces are skipped, as are renderers without a MeshFilter
                // mesh.
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                var mf = r.GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) continue;
                var g = new GameObject("v");
                g.transform.SetParent(root.transform, false);
                // Copies sit in world space under a root at the origin, with lossyScale as their
                // local scale, so the pose is frozen as it is at this moment.
                g.transform.SetPositionAndRotation(r.transform.position, r.transform.rotation);
                g.transform.localScale = r.transform.lossyScale;
                g.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
                var mr = g.AddComponent<MeshRenderer>();
                mr.sharedMaterial = mat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                ps.Add(g.transform); s0.Add(g.transform.localScale);
            }
            I.ghosts.Add(new Ghost { go = root, m = mat, t = 0f, max = Mathf.Max(0.05f, life), a = alpha, s1 = endScale, c = c, parts = ps.ToArray(), s0 = s0.ToArray() });
        }

        /// <summary>O personagem se desfaz em pedaços da cor das suas partes, lançados com vel.</summary>
        public static void Shatter(CharacterModel model, Vector3 vel)
        {
            if (NetSync.Recording)
            {
                int fi = NetSync.FighterIndex(model);
                if (fi >= 0) { var w = NetSync.Ev(EvOp.Shatter); w.Write(fi); w.W(vel); }
            }
            if (!Visual) return;
            var rs = RenderersOf(model);
            if (rs == null) return;
            using (Essential())
            {
                // Samples at most about 28 renderers: 100 renderers give a step of 3 and 34
                // pieces.
                int step = Mathf.Max(1, rs.Length / 28);
                for (int i = 0; i < rs.Length; i += step)
                {
                    var r = rs[i];
                    if (r == null || !r.gameObject.activeInHierarchy) continue;
                    var mat = r.sharedMaterial;
                    // The piece color comes from the shared material, forced opaque, or gray when
                    // there is no material.
                    Color c = mat != null ? mat.color : Color.gray; c.a = 1f;
                    // Piece size follows the renderer's scale, clamped to 0.06–0.3.
                    float s = Mathf.Clamp(r.transform.lossyScale.magnitude * 0.35f, 0.06f, 0.3f);
                    Vector3 v = vel + UnityEngine.Random.insideUnitSphere * 4f + Vector3.up * 2f;
                    // Pieces are translucent particles with gravity 16 and drag 0.5, living 0.9 to
                    // 1.4 s.
                    Add(r.transform.position, v, c, new Color(c.r, c.g, c.b, 0f), s, s * 0.7f, UnityEngine.Random.Range(0.9f, 1.4f), 16f, 0, true, 0.5f);
                }
            }
        }
    }
}
