using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Celebration banner when the Season Pass goes up a level. Totally decorative: reads nothing but the
    /// numbers you hand to Play(). The colour ring fills to full, everything flashes, an arrow ducks in,
    /// the numbers pop, then the whole thing slides away and fades. About four seconds, that is all.
    /// </summary>
    public class PassLevelFx : MonoBehaviour
    {
        static PassLevelFx I;

        /// <summary>
        /// Lazily creates one persistent host on first Play(); later calls reuse it, so a new
        /// level-up restarts the running banner instead of stacking a second one.
        /// </summary>
        static PassLevelFx Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("PassLevelFx");
            DontDestroyOnLoad(go);
            return I = go.AddComponent<PassLevelFx>();
        }

        public static void Play(int level, int gained, string reward)
        {
            var m = Ensure();
            m.level = level;
            // Clamped to at least 1 so the "before" number shown during the fill (level minus
            // gained) is always lower than the final level.
            m.gained = Mathf.Max(1, gained);
            // Null becomes empty, which OnGUI treats as "no reward line".
            m.reward = reward ?? "";
            m.age = 0f;
            m.active = true;
            // Resetting burstDone and clearing sparks lets a replay mid-animation fire the burst
            // and its sound again at FillEnd.
            m.burstDone = false;
            m.sparks.Clear();
            Sfx.Play(Snd.Coin, 0.45f, 1.6f, 0f);
        }

        int level, gained;
        string reward;
        float age;
        bool active, burstDone;
        readonly List<Spark> sparks = new List<Spark>();

        public static readonly Color Orange = new Color(1.00f, 0.56f, 0.14f);
        static readonly Color OrangeL = new Color(1.00f, 0.82f, 0.45f);
        static readonly Color OrangeD = new Color(0.34f, 0.13f, 0.03f);

        const float Life = 4.2f;
        const float FillEnd = 1.15f;

        void Update()
        {
            if (!active) return;
            // Count against unscaled time so the pause flows that normally freeze the world cannot
            // stop the banner. Each step is capped at 0.05 s so one long hitch cannot skip the animation.
            age += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // The burst fires once per Play, on the first frame age passes FillEnd; sparks are
            // evenly spaced round the ring with a little jitter.
            if (!burstDone && age >= FillEnd)
            {
                burstDone = true;
                for (int i = 0; i < 22; i++)
                    sparks.Add(new Spark
                    {
                        ang = i / 22f * Mathf.PI * 2f + Random.Range(-0.1f, 0.1f),
                        speed = Random.Range(60f, 120f),
                        size = Random.Range(3f, 6f),
                        life = Random.Range(0.5f, 0.9f)
                    });
                Sfx.Play(Snd.LevelUp, 0.7f, 1.25f, 0f);
            }
            // Deactivates after Life, which also stops OnGUI drawing; the outro has faded to zero
            // by then.
            if (age > Life) active = false;
        }

        void OnGUI()
        {
            // Draws only on Repaint, so layout and input events cost nothing and the banner never
            // takes clicks.
            if (!active || Event.current.type != EventType.Repaint) return;
            // Never on top of the pause screens, the overworld, or the cutscenes. Nobody should lose a fight to a toast.
            if (WorldMode.UiBusy || WorldMode.Cinematic) return;
            Gui.Begin();
            GUI.depth = -5;
            // The matrix and colour are restored at the end because Seg and Arrow rotate
            // GUI.matrix while drawing.
            var prevMatrix = GUI.matrix;
            var prevCol = GUI.color;

            float a = age;
            // Pops in quickly, holds, then slides out to the left while it fades. The back ease
            // is what gives it that small overshoot so it does not read as a flat slide.
            float intro = 1f - EaseOutBack(Mathf.Clamp01(a / 0.40f));
            // outro stays 1 until 0.55 s before Life, then eases to 0; at age 3.65 s with Life 4.2
            // the slide-out begins.
            float outro = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((a - (Life - 0.55f)) / 0.55f));
            float dim = Mathf.Clamp01(a / 0.20f) * outro;

            float W = 440f, H = 124f;
            var box = new Rect(24f - intro * 200f - (1f - outro) * 60f, 228f, W, H);
            // flash ramps 0 to 1 over the 0.5 s after FillEnd and drives the single sweep; burst
            // decays as exp(-5t), about 0.08 after 0.5 s.
            float flash = burstDone ? Mathf.Clamp01((a - FillEnd) / 0.5f) : 0f;
            float burst = burstDone ? Mathf.Exp(-(a - FillEnd) * 5f) : 0f;

            Gui.RadialGlow(new Rect(box.x - 60f, box.y - 40f, box.width + 120f, box.height + 80f),
                           new Color(Orange.r, Orange.g, Orange.b, (0.18f + 0.35f * burst) * dim));
            Gui.RoundRect(new Rect(box.x + 3f, box.y + 6f, box.width, box.height), new Color(0f, 0f, 0f, 0.35f * dim), 22f);
            Gui.VGrad(box, new Color(0.13f, 0.07f, 0.03f, 0.95f * dim), new Color(0.05f, 0.03f, 0.02f, 0.95f * dim), 22f);
            Gui.RoundFrame(box, new Color(Orange.r, Orange.g, Orange.b, (0.75f + 0.25f * burst) * dim), 2f, 22f);

            // One clean sweep across the panel when the ring completes, then silence.
            if (burstDone && flash < 1f)
                Gui.Rect(new Rect(Mathf.Lerp(box.x - 60f, box.xMax, flash), box.y + 4f, 40f, box.height - 8f),
                         new Color(1f, 0.9f, 0.7f, 0.12f * (1f - flash) * dim));

            // ---- Ring: 36 small segments round a circle, sweeping clockwise as they fill in ----
            var c = new Vector2(box.x + 66f, box.center.y);
            // The ring starts filling 0.3 s in and completes exactly at FillEnd, in step with the
            // burst.
            float fill = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((a - 0.30f) / (FillEnd - 0.30f)));
            const int n = 36;
            for (int i = 0; i < n; i++)
            {
                float f = i / (float)n;
                bool lit = f < fill;
                Color col = lit ? Color.Lerp(Orange, OrangeL, 0.3f + 0.7f * burst) : new Color(1f, 1f, 1f, 0.10f);
                col.a *= dim;
                // The 5 degree offset centres each of the 36 segments (10 degrees apart) in its
                // slot rather than on its leading edge.
                float ang = -90f + f * 360f + 5f; // each bar fixed tangent to the ring
                Seg(c, 42f, ang, 6.5f, lit ? 11f : 9f, col);
            }
            // Little leading-edge light so the fill reads as progress rather than a radial wipe.
            if (!burstDone && fill > 0.01f)
            {
                // Same start angle as the segments (-90 degrees, top of the ring), so the glow
                // sits on the fill's leading edge.
                float ang = (-90f + fill * 360f) * Mathf.Deg2Rad;
                var tip = c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 42f;
                Gui.RadialGlow(new Rect(tip.x - 14f, tip.y - 14f, 28f, 28f), new Color(OrangeL.r, OrangeL.g, OrangeL.b, 0.8f * dim));
            }

            // ---- The arrow: a chevron that hovers, then jumps and bursts at the fill ----
            Gui.RoundRect(new Rect(c.x - 30f, c.y - 30f, 60f, 60f), new Color(OrangeD.r, OrangeD.g, OrangeD.b, 0.9f * dim), 30f);
            // Before the burst the arrow bobs 2 px; after it, one upward jump of 16 px over 0.45 s
            // (negative y is up in IMGUI).
            float hover = !burstDone
                ? Mathf.Sin(a * 7f) * 2f
                : -Mathf.Sin(Mathf.Clamp01((a - FillEnd) / 0.45f) * Mathf.PI) * 16f;
            Arrow(new Vector2(c.x, c.y + 2f + hover), burstDone ? Color.Lerp(OrangeL, Color.white, burst) : Orange, dim);

            // ---- The burst ----
            foreach (var sp in sparks)
            {
                float t = a - FillEnd;
                // Each spark lives only from FillEnd to its own life, 0.5 to 0.9 s, shrinking and
                // fading linearly.
                if (t < 0f || t > sp.life) continue;
                float p = t / sp.life;
                var pos = c + new Vector2(Mathf.Cos(sp.ang), Mathf.Sin(sp.ang)) * (42f + sp.speed * t);
                float s = sp.size * (1f - p);
                Gui.RoundRect(new Rect(pos.x - s / 2f, pos.y - s / 2f, s, s), new Color(OrangeL.r, OrangeL.g, OrangeL.b, (1f - p) * dim), s / 2f);
            }

            // ---- Text ----
            float tx = box.x + 128f;
            Gui.Text(new Rect(tx, box.y + 14f, W - 140f, 20f), "PASSE DE TEMPORADA", 14, new Color(Orange.r, Orange.g, Orange.b, dim), TextAnchor.MiddleLeft, 1);
            // Shows the level before the gain until the ring completes; level 5 with gained 2
            // reads 3 then 5. Never below 0.
            int shown = burstDone ? level : Mathf.Max(0, level - gained);
            // The number switches to the new level when the ring completes, with its own smaller jump.
            float numPop = burstDone ? EaseOutBack(Mathf.Clamp01((a - FillEnd) / 0.35f)) : 1f;
            // The pop overshoots with EaseOutBack, so the font size briefly exceeds 42 before
            // settling.
            int numSize = Mathf.RoundToInt(Mathf.Lerp(30f, 42f, numPop));
            // Offset shadow for presence over a busy moving background.
            string numStr = "NÍVEL " + shown;
            Gui.Text(new Rect(tx + 2f, box.y + 36f + 3f, W - 140f, 50f), numStr, numSize, new Color(OrangeD.r, OrangeD.g, OrangeD.b, 0.9f * dim), TextAnchor.MiddleLeft, 0);
            Gui.Text(new Rect(tx, box.y + 36f, W - 140f, 50f), numStr, numSize, new Color(1f, 1f, 1f, dim), TextAnchor.MiddleLeft, 2);

            // The "+N" tag only appears for multi-level jumps, after the burst.
            if (burstDone && gained > 1)
                Gui.Text(new Rect(box.xMax - 110f, box.y + 14f, 96f, 20f), "+" + gained + " níveis", 13,
                         new Color(OrangeL.r, OrangeL.g, OrangeL.b, dim), TextAnchor.MiddleRight, 1);

            // What the level nets you; only shown once it has actually levelled up, so it is a reveal not a spoiler
            float rewA = burstDone ? Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((a - FillEnd - 0.20f) / 0.40f)) * dim : 0f;
            // An empty reward draws nothing; before the burst rewA is 0, so the line is fully
            // transparent.
            if (!string.IsNullOrEmpty(reward))
                Gui.TextFit(new Rect(tx, box.y + 86f + (1f - rewA) * 6f, W - 140f, 24f), reward, 14,
                            new Color(1f, 1f, 1f, 0.85f * rewA), TextAnchor.MiddleLeft, 1);

            GUI.matrix = prevMatrix;
            GUI.color = prevCol;
        }

        /// <summary>A rounded bar sitting on a ring radius, rotated so its long side is the tangent.</summary>
        static void Seg(Vector2 c, float r, float angDeg, float w, float h, Color col)
        {
            // IMGUI rotates around a pivot in screen pixels, so the pivot is scaled by Gui.Scale
            // while the rect stays in unscaled units.
            var prev = GUI.matrix;
            float rad = angDeg * Mathf.Deg2Rad;
            var pos = c + new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * r;
            var p = pos * Gui.Scale;
            // Translate to pivot, rotate, translate back, then apply the previous matrix, so the
            // existing UI scale is kept.
            GUI.matrix = Matrix4x4.TRS(new Vector3(p.x, p.y, 0f), Quaternion.Euler(0f, 0f, angDeg + 90f), Vector3.one)
                       * Matrix4x4.TRS(new Vector3(-p.x, -p.y, 0f), Quaternion.identity, Vector3.one)
                       * prev;
            Gui.RoundRect(new Rect(pos.x - w / 2f, pos.y - h / 2f, w, h), col, w / 2f);
            GUI.matrix = prev;
        }

        /// <summary>A chevron pointing up, drawn from two bars. Simple enough to read at a glance.</summary>
        static void Arrow(Vector2 c, Color col, float al)
        {
            // Alpha is folded in here so callers pass the fade separately from the colour.
            col.a *= al;
            var prev = GUI.matrix;
            foreach (float side in new[] { -1f, 1f })
            {
                var p0 = new Vector2(c.x, c.y - 12f);
                var p = p0 * Gui.Scale;
                // Each arm pivots at the top of the shaft and is tilted 45 degrees either way to
                // form the chevron tip.
                GUI.matrix = Matrix4x4.TRS(new Vector3(p.x, p.y, 0f), Quaternion.Euler(0f, 0f, side * 45f), Vector3.one)
                           * Matrix4x4.TRS(new Vector3(-p.x, -p.y, 0f), Quaternion.identity, Vector3.one)
                           * prev;
                Gui.RoundRect(new Rect(p0.x - 3.5f, p0.y - 2f, 7f, 20f), col, 3.5f);
                GUI.matrix = prev;
            }
            Gui.RoundRect(new Rect(c.x - 3.5f, c.y - 12f, 7f, 26f), col, 3.5f);
        }

        static float EaseOutBack(float x)
        {
            const float c1 = 1.70158f, c3 = c1 + 1f;
            // Standard ease-out-back: 0 at x=0, 1 at x=1, peaking about 1.1 near x≈0.58.
            return 1f + c3 * Mathf.Pow(x - 1f, 3f) + c1 * Mathf.Pow(x - 1f, 2f);
        }

        struct Spark { public float ang, speed, size, life; }
    }
}
