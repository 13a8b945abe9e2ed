/*
 * Shows short-lived comic effects over the 3D view: speech bubbles that follow a Transform, and
 * burst words with a star behind them at fixed world points. Say and Boom queue entries into two
 * shared lists. Draw, called from OnGUI, removes expired entries and paints the rest, so effects
 * only age out while Draw keeps running. Timing uses unscaled time, so the effects keep animating
 * when the time scale changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public static class BagFx
    {
        /// <summary>
        /// Ordered oldest first; Say keeps at most 8 entries and at most one per Transform.
        /// </summary>
        static readonly List<Bubble> bubbles = new List<Bubble>();
        /// <summary>
        /// Ordered oldest first; Boom keeps at most 7 entries.
        /// </summary>
        static readonly List<Pow> pows = new List<Pow>();
        static readonly string[] HitWords = { "POW!", "PIMBA!", "PLOFT!", "TÓIM!", "CABRUM!", "PAF!", "TUM!", "ZÁS!" };

        /// <summary>
        /// A bubble anchored to Transform t at offset off; mob marks bubbles that fall under the
        /// shared rate limit in Say.
        /// </summary>
        sealed class Bubble
        {
            public Transform t;
            public Vector3 off;
            public string text;
            public Color col;
            /// <summary>
            /// Start time in unscaled seconds; dur is the lifetime in the same units.
            /// </summary>
            public float t0;
            public float dur;
            public bool mob;
        }
        /// <summary>
        /// A burst fixed at a world point; rot is a random tilt in degrees picked in Boom.
        /// </summary>
        sealed class Pow
        {
            public Vector3 world;
            public string text;
            public Color col;
            public float t0;
            public float dur;
            public float size;
            public float rot;
        }

        public static void Clear()
        {
            bubbles.Clear();
            pows.Clear();
        }

        /// <summary>
        /// Unscaled time of the last accepted mob bubble, shared by every mob caller.
        /// </summary>
        static float lastMobSay;

        public static void Say(Transform t, string text, Color col, float dur = 2.2f, float height = 2.7f,
            bool mob = false)
        {
            if (t == null || string.IsNullOrEmpty(text) || Application.isBatchMode) return;
            if (mob)
            {
                // Mob bubbles are limited to one per 1.1 s and three live at once; rejected calls
                // are dropped, not delayed. The count can include expired bubbles that Draw has
                // not removed yet.
                if (Time.unscaledTime - lastMobSay < 1.1f) return;
                int n = 0;
                foreach (var b in bubbles) if (b.mob) n++;
                if (n >= 3) return;
                lastMobSay = Time.unscaledTime;
            }
            // A new bubble replaces any earlier one on the same Transform, so it never stacks.
            bubbles.RemoveAll(b => b.t == t);
            // Index 0 is the oldest entry, so the oldest bubble is evicted to keep the list at 8.
            if (bubbles.Count >= 8) bubbles.RemoveAt(0);
            bubbles.Add(new Bubble
            {
                t = t, off = Vector3.up * height, text = text, col = col,
                t0 = Time.unscaledTime, dur = dur, mob = mob,
            });
        }

        public static void Boom(Vector3 world, string text, Color col, float size = 1f)
        {
            if (Application.isBatchMode) return;
            if (pows.Count >= 7) pows.RemoveAt(0);
            pows.Add(new Pow { world = world, text = text, col = col, t0 = Time.unscaledTime, dur = 0.75f,
                size = size, rot = Random.Range(-14f, 14f) });
        }

        public static string HitWord() => HitWords[Random.Range(0, HitWords.Length)];

        public static void Draw(Camera cam)
        {
            // Runs only on Repaint, so Layout and input events neither remove nor draw anything;
            // Event.current must exist, so Draw has to be called from OnGUI.
            if (cam == null || Event.current.type != EventType.Repaint) return;
            float now = Time.unscaledTime;
            pows.RemoveAll(p => now - p.t0 > p.dur);
            // A destroyed Transform compares equal to null in Unity, so its bubble is dropped here
            // before DrawBubble reads its position.
            bubbles.RemoveAll(b => b.t == null || now - b.t0 > b.dur);
            // Bursts are drawn first so bubbles appear on top of them.
            foreach (var p in pows) DrawPow(cam, p, now);
            foreach (var b in bubbles) DrawBubble(cam, b, now);
        }

        /// <summary>
        /// Turns a world point into Gui units by flipping screen y to top-down and dividing by
        /// Gui.Scale. It returns false when the point is under 0.5 or over 70 units in front of the
        /// camera, or more than 200 px off screen; g is set in every case.
        /// </summary>
        static bool ToGui(Camera cam, Vector3 w, out Vector2 g)
        {
            var s = cam.WorldToScreenPoint(w);
            g = new Vector2(s.x / Gui.Scale, (Screen.height - s.y) / Gui.Scale);
            return s.z > 0.5f && s.z < 70f && s.x > -200 && s.x < Screen.width + 200 && s.y > -200 &&
                   s.y < Screen.height + 200;
        }

        static void DrawPow(Camera cam, Pow p, float now)
        {
            if (!ToGui(cam, p.world, out var g)) return;
            float k = (now - p.t0) / p.dur;
            // Scale overshoots from 0.2 to 1.25 over the first 15% of the life, then settles to 1
            // by 30%; at k = 0.075 it is 0.725.
            float pop = k < 0.15f ? Mathf.Lerp(0.2f, 1.25f, k / 0.15f) :
                        k < 0.3f ? Mathf.Lerp(1.25f, 1f, (k - 0.15f) / 0.15f) : 1f;
            // Fully opaque until 70% of the life, then linear to zero; k = 0.85 gives 0.5.
            float a = 1f - Mathf.Clamp01((k - 0.7f) / 0.3f);
            // Half-width of each star rect; at size 1 and pop 1 the rect is 92 by about 66.
            float rs = 46f * p.size * pop;
            g.y -= k * 18f;
            var mtx = GUI.matrix;
            // Three rects rotated 30° apart form the star. All dark outlines, 3 px larger on each
            // side, are drawn before any fill so no outline covers a fill. The matrix is reset
            // each pass so the rotations don't add up.
            for (int layer = 0; layer < 3; layer++)
            {
                GUI.matrix = mtx;
                // Multiplying g by Gui.Scale undoes the division in ToGui for the pivot.
                GUIUtility.RotateAroundPivot(p.rot + layer * 30f, g * Gui.Scale);
                var rr = new Rect(g.x - rs, g.y - rs * 0.72f, rs * 2f, rs * 1.44f);
                Gui.Rect(new Rect(rr.x - 3, rr.y - 3, rr.width + 6, rr.height + 6),
                    new Color(0.08f, 0.05f, 0.1f, a));
            }
            for (int layer = 0; layer < 3; layer++)
            {
                GUI.matrix = mtx;
                GUIUtility.RotateAroundPivot(p.rot + layer * 30f, g * Gui.Scale);
                Gui.Rect(new Rect(g.x - rs, g.y - rs * 0.72f, rs * 2f, rs * 1.44f),
                    new Color(p.col.r, p.col.g, p.col.b, a));
            }
            GUI.matrix = mtx;
            GUIUtility.RotateAroundPivot(p.rot * 0.6f, g * Gui.Scale);
            Gui.Text(new Rect(g.x - 120f, g.y - 22f * p.size, 240f, 44f * p.size), p.text,
                Mathf.RoundToInt(26f * p.size), new Color(1f, 1f, 1f, a), TextAnchor.MiddleCenter, 3);
            // Restores the saved matrix so later GUI drawing is not rotated.
            GUI.matrix = mtx;
        }

        static void DrawBubble(Camera cam, Bubble b, float now)
        {
            if (!ToGui(cam, b.t.position + b.off, out var g)) return;
            float age = now - b.t0;
            // Pops from 0.3 to 1.1 in 0.12 s, then settles to 1 by 0.22 s.
            float pop = age < 0.12f ? Mathf.Lerp(0.3f, 1.1f, age / 0.12f) :
                        age < 0.22f ? Mathf.Lerp(1.1f, 1f, (age - 0.12f) / 0.1f) : 1f;
            // Fades out over the last 0.25 s: with dur 2.2 and age 2.0, alpha is 0.8.
            float a = Mathf.Clamp01((b.dur - age) * 4f);
            int size = b.mob ? 14 : 16;
            // Width is estimated from the character count: 10 characters at size 16 give 115.6,
            // clamped to 60–300, then multiplied by pop.
            float w = Mathf.Clamp(b.text.Length * size * 0.56f + 26f, 60f, 300f) * pop;
            float h = (size + 18f) * pop;
            g.y -= Mathf.Sin(age * 3f) * 2f;
            // The bottom sits 10 units above the anchor, which leaves room for the tail.
            var r = new Rect(g.x - w / 2f, g.y - h - 10f, w, h);
            var chrome = new Color(0.08f, 0.06f, 0.12f, a);
            Gui.RoundRect(new Rect(r.x - 2.5f, r.y - 2.5f, r.width + 5f, r.height + 5f), chrome, h * 0.45f);
            Gui.RoundRect(r, new Color(1f, 1f, 1f, 0.97f * a), h * 0.45f);
            var mtx = GUI.matrix;
            // The tail is a square rotated 45° about its centre, below the bubble's bottom edge,
            // drawn as outline and then fill.
            var tip = new Vector2(g.x - 6f, r.yMax + 1f);
            GUIUtility.RotateAroundPivot(45f, tip * Gui.Scale);
            Gui.Rect(new Rect(tip.x - 7f, tip.y - 7f, 14f, 14f), chrome);
            Gui.Rect(new Rect(tip.x - 5f, tip.y - 5f, 10f, 10f), new Color(1f, 1f, 1f, 0.97f * a));
            GUI.matrix = mtx;
            // Paints white over the middle 40% of the bottom outline so the tail looks joined to
            // the body.
            Gui.Rect(new Rect(r.x + w * 0.3f, r.yMax - 4f, w * 0.4f, 4f), new Color(1f, 1f, 1f, 0.97f * a));
            // Text is the bubble colour darkened 55% toward black, with the bubble's fade applied.
            var tc = Color.Lerp(b.col, Color.black, 0.55f);
            tc.a = a;
            Gui.TextFit(new Rect(r.x + 8f, r.y, r.width - 16f, r.height), b.text,
                Mathf.RoundToInt(size * pop), tc, TextAnchor.MiddleCenter, 0);
        }
    }
}
