using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Procedural mode icons + medallions, rendered as textures through the IMGUI
    // layer. The shapes are written against a 0..1 square, rasterised once per
    // kind and size, and cached.
    public static class HallIcons
    {
        // Rasterised sizes, picked by SizeFor.
        static readonly int[] Sizes = { 24, 48, 96 };
        static readonly Dictionary<int, Texture2D> cache = new Dictionary<int, Texture2D>();

        static readonly Color32 Edge = new Color32(14, 12, 26, 255);
        static readonly Color None = new Color(0f, 0f, 0f, 0f);

        public const int Small = 0, Medium = 1, Large = 2;

        public static int SizeFor(float h)
        {
            // The height is scaled before the thresholds apply. A scaled height of 40 picks Medium
            // (48px), and anything above 60 picks Large.
            float p = h * Gui.Scale;
            return p <= 30f ? Small : p <= 60f ? Medium : Large;
        }

        /// <summary>
        /// The enum value is used directly as the kind, so mode ids line up with Sample's cases
        /// 0..6. Other values sample as fully transparent.
        /// </summary>
        public static Texture2D Mode(HallModeId id, int size) { return Get((int)id, size); }
        /// <summary>
        /// Kinds 10..12 are kept clear of the mode range so their cache keys never collide with a
        /// mode icon.
        /// </summary>
        public static Texture2D Lock(int size) { return Get(10, size); }
        public static Texture2D Check(int size) { return Get(11, size); }
        public static Texture2D All(int size) { return Get(12, size); }

        // The "all modes" medallion.
        public static void MedallionAll(Rect r, float hover = 0f, float alpha = 1f)
        {
            var c0 = new Color(0.55f, 0.35f, 0.95f);
            var c1 = new Color(0.25f, 0.85f, 1f);
            float rad = r.width / 2f;

            if (hover > 0.01f)
                Gui.SoftGlow(r, new Color(c1.r, c1.g, c1.b, 0.35f * hover * alpha), 8f);
            Gui.RoundRect(new Rect(r.x, r.y + 2f, r.width, r.height), new Color(0f, 0f, 0f, 0.3f * alpha), rad);
            Gui.VGrad(r, new Color(c0.r * 0.55f, c0.g * 0.55f, c0.b * 0.55f, 0.95f * alpha),
                         new Color(c1.r * 0.22f, c1.g * 0.25f, c1.b * 0.32f, 0.95f * alpha), rad);
            Gui.RoundFrame(r, new Color(c1.r, c1.g, c1.b, (0.55f + 0.35f * hover) * alpha), 1.5f, rad);

            // The badge shapes above are drawn on every event, but the icon texture only on
            // Repaint.
            if (Event.current.type != EventType.Repaint) return;
            float pad = r.width * 0.12f;
            var prev = GUI.color;
            // Alpha is applied through GUI.color and the previous colour is restored, so later
            // IMGUI drawing is not tinted.
            if (alpha < 1f) GUI.color = new Color(1, 1, 1, alpha);
            // The texture size comes from the padded inner height, not from the badge height.
            GUI.DrawTexture(new Rect(r.x + pad, r.y + pad, r.width - pad * 2f, r.height - pad * 2f), All(SizeFor(r.height - pad * 2f)), ScaleMode.ScaleToFit, true);
            GUI.color = prev;
        }

        // Bare icon, no medallion: for chips that are already a medallion colour.
        public static void Draw(Rect r, HallModeId id, float alpha = 1f)
        {
            if (Event.current.type != EventType.Repaint) return;
            var t = Mode(id, SizeFor(r.height));
            if (t == null) return;
            var prev = GUI.color;
            if (alpha < 1f) GUI.color = new Color(1, 1, 1, alpha);
            GUI.DrawTexture(r, t, ScaleMode.ScaleToFit, true);
            GUI.color = prev;
        }

        public static void DrawLock(Rect r, float alpha = 1f)
        {
            if (Event.current.type != EventType.Repaint) return;
            var prev = GUI.color;
            if (alpha < 1f) GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(r, Lock(SizeFor(r.height)), ScaleMode.ScaleToFit, true);
            GUI.color = prev;
        }

        public static void DrawCheck(Rect r, float alpha = 1f)
        {
            if (Event.current.type != EventType.Repaint) return;
            var prev = GUI.color;
            if (alpha < 1f) GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(r, Check(SizeFor(r.height)), ScaleMode.ScaleToFit, true);
            GUI.color = prev;
        }

        public static void Medallion(Rect r, HallModeId id, float hover = 0f, float alpha = 1f)
        {
            var m = HallModes.Get(id);
            var c0 = m.color;
            var c1 = m.color2;
            float rad = r.width / 2f;

            if (hover > 0.01f)
                Gui.SoftGlow(r, new Color(m.glow.r, m.glow.g, m.glow.b, 0.35f * hover * alpha), 8f);
            Gui.RoundRect(new Rect(r.x, r.y + 2f, r.width, r.height), new Color(0f, 0f, 0f, 0.3f * alpha), rad);
            Gui.VGrad(r, new Color(c0.r * 0.55f, c0.g * 0.55f, c0.b * 0.55f, 0.95f * alpha),
                         new Color(c1.r * 0.25f, c1.g * 0.25f, c1.b * 0.3f, 0.95f * alpha), rad);
            Gui.RoundFrame(r, new Color(c0.r, c0.g, c0.b, (0.55f + 0.35f * hover) * alpha), 1.5f, rad);

            // The padding is a little larger than the 0.12 used by the "all" medallion.
            float pad = r.width * 0.14f;
            Draw(new Rect(r.x + pad, r.y + pad, r.width - pad * 2f, r.height - pad * 2f), id, alpha);
        }

        // ------------------------------------------------------------ texture

        static Texture2D Get(int kind, int size)
        {
            // Out-of-range size indices are pulled to the nearest valid one, so callers can pass
            // any int and still get a 24, 48 or 96 texture.
            size = Mathf.Clamp(size, 0, Sizes.Length - 1);
            // Size is 0..2 after the clamp, so kind*10+size is unique per kind and size: kind 12
            // at Medium gives key 121.
            int key = kind * 10 + size;
            // The null check uses Unity's overloaded comparison, which also catches a cached
            // texture that has since been destroyed; that entry is rebuilt and overwritten.
            if (cache.TryGetValue(key, out var t) && t != null) return t;
            t = Build(kind, Sizes[size]);
            cache[key] = t;
            return t;
        }

        // Two passes. Pass 1 supersamples the shape and its halo: colour is the
        // alpha-weighted mean and alpha is the covered fraction. Pass 2 lays a
        // dark ink outline under the fill, reaching as far as a small max-filter
        // of the fill's coverage, and puts the halo underneath both.
        static Texture2D Build(int kind, int n)
        {
            // The 24 and 48 textures take 4x4 = 16 samples per pixel and the 96 texture takes 3x3
            // = 9, which keeps the largest build's Sample calls down.
            int ss = n <= 48 ? 4 : 3;
            // Step between subsamples in icon space: n=24 with ss=4 gives 1/96.
            float du = 1f / (n * ss);

            var fill = new Color[n * n];
            var halo = new Color[n * n];
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                float sr = 0f, sg = 0f, sb = 0f, sa = 0f, hr = 0f, hg = 0f, hb = 0f, ha = 0f;
                for (int j = 0; j < ss; j++)
                for (int i = 0; i < ss; i++)
                {
                    // Sample points sit at subcell centres, so none falls exactly on the 0 or 1
                    // border.
                    float u = (x * ss + i + 0.5f) * du;
                    float v = (y * ss + j + 0.5f) * du;
                    var c = Sample(kind, u, v);
                    if (c.a > 0f)
                    {
                        sr += c.r * c.a; sg += c.g * c.a; sb += c.b * c.a; sa += c.a;
                    }
                    // Halo is accumulated separately and drawn underneath the fill.
                    var h = Halo(kind, u, v);
                    if (h.a > 0f)
                    {
                        hr += h.r * h.a; hg += h.g * h.a; hb += h.b * h.a; ha += h.a;
                    }
                }
                // Alpha-weighted mean colour; alpha is the covered fraction.
                float cov = 1f / (ss * ss);
                // Sample measures v downward, while SetPixels32 treats row 0 as the bottom row.
                // Writing row n-1-y stores the image upright, and pass 2 then reads and writes
                // without any further flip.
                int i1 = (n - 1 - y) * n + x;
                // Pixels with no coverage become transparent black, which also avoids dividing by
                // zero.
                fill[i1] = sa > 0f ? new Color(sr / sa, sg / sa, sb / sa, sa * cov) : new Color(0, 0, 0, 0);
                halo[i1] = ha > 0f ? new Color(hr / ha, hg / ha, hb / ha, ha * cov) : new Color(0, 0, 0, 0);
            }

            // Outline reach grows with resolution.
            int rr = n >= 96 ? 2 : 1;
            var px = new Color32[n * n];
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                // Ink alpha comes from the strongest fill coverage in a small
                // disc around the pixel.
                float src = 0f;
                for (int j = -rr; j <= rr; j++)
                for (int i = -rr; i <= rr; i++)
                {
                    // rr=1 keeps all 9 cells of the 3x3 block (i*i+j*j <= 2). rr=2 keeps the 21
                    // cells of the 5x5 block that remain once the four corners are dropped.
                    if (i * i + j * j > rr * rr + 1) continue;
                    int xx = x + i, yy = y + j;
                    if (xx < 0 || yy < 0 || xx >= n || yy >= n) continue;
                    float a = fill[yy * n + xx].a;
                    if (a > src) src = a;
                }

                // Fill over the ink, then both over the halo.
                var f = fill[y * n + x];
                // Boosted so the outline is solid from about 0.72 neighbouring coverage (0.72*1.4
                // = 1), while soft edges still fade out.
                var ink = new Color(Edge.r / 255f, Edge.g / 255f, Edge.b / 255f, Mathf.Clamp01(src * 1.4f));
                // Order matters for Over: fill on top of ink, then the result on top of the halo.
                // Swapping the arguments would put the glow over the shape.
                var top = Over(f, ink);
                top = Over(top, halo[y * n + x]);
                // Assigning Color to Color32 clamps each channel to 0..1 and quantises it to a
                // byte.
                px[y * n + x] = top;   // Color32 store, y already flipped in the write loop
            }

            var t = new Texture2D(n, n, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Bilinear;
            t.wrapMode = TextureWrapMode.Clamp;
            // The texture stays out of scene saves and is not unloaded with the scene, so the
            // cache entry lives for the session.
            t.hideFlags = HideFlags.HideAndDontSave;   // session-only, never saved with the scene
            t.name = "HallIcon" + kind + "_" + n;
            t.SetPixels32(px);
            t.Apply();
            return t;
        }

        // Porter-Duff over on straight (non-premultiplied) colours.
        static Color Over(Color src, Color dst)
        {
            float a = src.a + dst.a * (1f - src.a);
            // An almost fully transparent result is returned as zero so the division below cannot
            // blow up.
            if (a <= 0.0001f) return new Color(0, 0, 0, 0);
            return new Color(
                (src.r * src.a + dst.r * dst.a * (1f - src.a)) / a,
                (src.g * src.a + dst.g * dst.a * (1f - src.a)) / a,
                (src.b * src.a + dst.b * dst.a * (1f - src.a)) / a,
                a);
        }

        struct SparkleCapture { public float u, v; }
        static Vector2[] infPts;

        // u,v in 0..1 with y measured DOWN.
        static Color Sample(int kind, float u, float v)
        {
            switch (kind)
            {
                case 0: return Swords(u, v);
                case 1: return Boot(u, v);
                case 2: return Tower(u, v);
                case 3: return Reticle(u, v);
                case 4: return KartMode.IconSample(u, v);
                case 5: return MgIcons.Banners(u, v);
                case 6: return DuelMode.IconSample(u, v);
                case 10: return Padlock(u, v);
                case 11: return CheckMark(u, v);
                case 12: return Infinity(u, v);
                default: return new Color(0, 0, 0, 0);
            }
        }

        // Soft glow drawn behind the shape; only the tower's crown has one.
        static Color Halo(int kind, float u, float v)
        {
            if (kind == 2) // tower apex
            {
                // The halo centre sits near the crown's brightest point (0.5, 0.145). The radius
                // is 0.26, and squaring a gives a soft falloff.
                float d = Vector2.Distance(new Vector2(u, v), new Vector2(0.5f, 0.15f));
                float a = Mathf.Clamp01(1f - d / 0.26f);
                if (a <= 0f) return new Color(0, 0, 0, 0);
                return new Color(1f, 0.85f, 0.4f, a * a * 0.75f);
            }
            return new Color(0, 0, 0, 0);
        }

        static Color Infinity(float u, float v)
        {
            // Four-pointed sparkle centred on (cx,cy).
            float Sparkle(float cx, float cy, float rr)
            {
                float dx = Mathf.Abs(u - cx), dy = Mathf.Abs(v - cy);
                return dx * dy < rr * rr * 0.012f && dx + dy < rr ? 1f : 0f;
            }

            // A lemniscate sampled as a point table; the stroke is everything
            // within a fixed distance of the nearest point, coloured along the
            // curve and shaded above and below it. Two sparkles sit in the corners.
            const int N = 160;
            if (Sparkle(0.84f, 0.17f, 0.13f) > 0f) return new Color(1f, 0.97f, 0.8f, 1f);
            if (Sparkle(0.16f, 0.86f, 0.09f) > 0f) return new Color(0.8f, 0.97f, 1f, 1f);
            // The point table is built once and shared by every size, because the curve does not
            // depend on resolution.
            if (infPts == null)
            {
                infPts = new Vector2[N];
                for (int k = 0; k < N; k++)
                {
                    float p = k / (float)N * Mathf.PI * 2f;
                    float s = Mathf.Sin(p), cs = Mathf.Cos(p);
                    float w = 1f + s * s;
                    // Parametric lemniscate x = cos/(1+sin²), y = sin·cos/(1+sin²), scaled to 0.4
                    // and 0.42 and centred on (0.5, 0.53).
                    infPts[k] = new Vector2(0.5f + 0.4f * cs / w, 0.53f + 0.42f * s * cs / w);
                }
            }
            // Starts above any squared distance inside the unit square (at most 2), so the first
            // point always replaces it.
            float best = 9f; int bi = 0;
            var here = new Vector2(u, v);
            for (int k = 0; k < N; k++)
            {
                float d = (infPts[k] - here).sqrMagnitude;
                if (d < best) { best = d; bi = k; }
            }
            float dist = Mathf.Sqrt(best);
            if (dist > 0.075f) return new Color(0, 0, 0, 0);

            // Position along the curve selects a colour cycle gold, pink, cyan and back to gold.
            // The last span is 0.34 wide so it reaches t=1 and closes the loop.
            float t = bi / (float)N;
            var ca = new Color(1f, 0.8f, 0.3f);
            var cb = new Color(1f, 0.35f, 0.82f);
            var cc = new Color(0.3f, 0.9f, 1f);
            Color c = t < 0.33f ? Color.Lerp(ca, cb, t / 0.33f)
                   : t < 0.66f ? Color.Lerp(cb, cc, (t - 0.33f) / 0.33f)
                   :             Color.Lerp(cc, ca, (t - 0.66f) / 0.34f);
            // Lighter above the centreline, darker below it.
            float lobe = Vector2.Dot(here - infPts[bi], new Vector2(0f, 1f)) / Mathf.Max(1e-4f, dist) * (dist / 0.075f);
            c = lobe < 0f ? Color.Lerp(c, Color.white, -lobe * 0.45f)
                          : Color.Lerp(c, Color.black, lobe * 0.35f);
            // Bright core line along the curve.
            if (dist < 0.0165f && lobe < 0.1f) c = Color.Lerp(c, Color.white, 0.5f);
            c.a = 1f;
            return c;
        }

        static Color Reticle(float u, float v)
        {
            float px = u - 0.5f, py = v - 0.5f;
            float r = Mathf.Sqrt(px * px + py * py);
            float land = Mathf.Abs(px) + Mathf.Abs(py);   // diamond centre
            var gold = new Color(1f, 0.82f, 0.35f, 1f);
            // Cyan diamond, gold ring and crosshair, each edged in ink.
            var ink = (Color)Edge;
            // Whitening saturates once land drops to about 0.007. The upper half (py<0) gets the
            // stronger highlight.
            if (land < 0.09f) return Color.Lerp(new Color(0.55f, 0.95f, 1f, 1f), Color.white, Mathf.Clamp01((0.09f - land) * 12f) * (py < 0f ? 0.6f : 0.2f));
            // The checks run from the centre outward, so each ink band only shows where the
            // coloured band inside it has not already claimed the pixel.
            if (land < 0.12f) return ink;
            if (Mathf.Abs(r - 0.34f) < 0.045f) return Color.Lerp(gold, new Color(0.75f, 0.5f, 0.15f, 1f), Mathf.Clamp01(py * 2f + 0.5f));
            if (Mathf.Abs(r - 0.34f) < 0.07f) return ink;
            // Crosshair arms between the diamond and the rim.
            if (r > 0.18f && r < 0.47f && (Mathf.Abs(px) < 0.035f || Mathf.Abs(py) < 0.035f)) return gold;
            if (r > 0.16f && r < 0.49f)
                if (Mathf.Abs(px) < 0.06f || Mathf.Abs(py) < 0.06f) return ink;
            return new Color(0, 0, 0, 0);
        }

        // Rounded rectangle signed distance in the 0..1 icon square.
        static float Box(float u, float v, float x0, float y0, float x1, float y1, float r)
        {
            float cx = (x0 + x1) * 0.5f, cy = (y0 + y1) * 0.5f;
            float hx = (x1 - x0) * 0.5f - r, hy = (y1 - y0) * 0.5f - r;
            float dx = Mathf.Abs(u - cx) - hx, dy = Mathf.Abs(v - cy) - hy;
            float ax = Mathf.Max(dx, 0f), ay = Mathf.Max(dy, 0f);
            // Signed distance to a rounded box, negative inside and zero on the edge; callers test
            // < 0.
            return Mathf.Sqrt(ax * ax + ay * ay) + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
        }

        // Ellipse, returned as a normalised radius: < 1 is inside.
        static float Ellipse(float u, float v, float cx, float cy, float rx, float ry)
        {
            float dx = (u - cx) / rx, dy = (v - cy) / ry;
            // The squared normalised radius is returned, so "< 1 is inside" holds without a square
            // root.
            return dx * dx + dy * dy;
        }

        // A sword with its tip at (tx,ty) and its pommel towards (px,py).
        static Color Sword(float u, float v, float tx, float ty, float px, float py)
        {
            var dir = new Vector2(px - tx, py - ty);
            float len = dir.magnitude;
            // Tip and pommel must be different points; len is the divisor.
            dir /= len;
            var p = new Vector2(u - tx, v - ty);

            // along is in blade lengths, 0 at the tip and 1 at the pommel end. across uses the
            // same unit.
            float along = Vector2.Dot(p, dir) / len;              // 0 at the tip
            float across = (p.x * (-dir.y) + p.y * dir.x) / len;  // signed distance from the axis

            // A small margin past both ends lets the pommel disc extend beyond the axis range.
            if (along < -0.02f || along > 1.04f) return new Color(0, 0, 0, 0);

            // Pommel, then the grip, the gold guard and the blade.
            if (Vector2.Distance(new Vector2(u, v), new Vector2(tx, ty) + dir * len * 0.93f) < 0.052f)
            {
                var pommel = new Color(1f, 0.83f, 0.3f);
                if (Vector2.Dot(new Vector2(u, v) - (new Vector2(tx, ty) + dir * len * 0.93f), new Vector2(-0.7f, -0.7f)) > 0.01f)
                    return Color.Lerp(pommel, Color.white, 0.4f);
                return pommel;
            }

            if (along > 0.66f && along < 0.9f && Mathf.Abs(across) < 0.042f)
            {
                var grip = new Color(0.5f, 0.28f, 0.15f);
                if (Mathf.Repeat(along * 26f, 1f) < 0.35f) return Color.Lerp(grip, Color.black, 0.3f);
                return across < 0f ? Color.Lerp(grip, Color.white, 0.15f) : grip;
            }

            if (along > 0.6f && along < 0.67f && Mathf.Abs(across) < 0.17f)
            {
                var gold = new Color(0.98f, 0.76f, 0.24f);
                return along < 0.63f ? Color.Lerp(gold, Color.white, 0.35f) : Color.Lerp(gold, new Color(0.6f, 0.35f, 0.1f), 0.25f);
            }

            if (along >= 0f && along <= 0.6f)
            {
                // Half width grows from 0.003 at the tip to its full 0.06 at along = 0.133, giving
                // the point.
                float halfWidth = 0.06f * Mathf.Clamp01(along / 0.14f + 0.05f);   // tapers to a point
                if (Mathf.Abs(across) < halfWidth)
                {
                    var steel = new Color(0.78f, 0.84f, 0.92f);
                    if (Mathf.Abs(across) < halfWidth * 0.18f) return new Color(0.97f, 0.99f, 1f); // fuller highlight
                    return across < 0f ? Color.Lerp(steel, Color.white, 0.45f) : Color.Lerp(steel, new Color(0.3f, 0.36f, 0.5f), 0.35f);
                }
            }
            return new Color(0, 0, 0, 0);
        }

        static Color Swords(float u, float v)
        {
            // Both blades, overlapping in the middle - that's the clash.
            var a = Sword(u, v, 0.86f, 0.12f, 0.12f, 0.88f);
            var b = Sword(u, v, 0.14f, 0.12f, 0.88f, 0.88f);
            // Where the blades cross, b is drawn over a.
            if (b.a > 0f) return Tint(b, u, v);
            if (a.a > 0f) return Tint(a, u, v);
            return new Color(0, 0, 0, 0);
        }

        // Warms the lower part of the icon slightly.
        static Color Tint(Color c, float u, float v)
        {
            // Tinting starts at v=0.45. At the bottom edge warm is 0.33, which becomes a blend of
            // about 0.115.
            float warm = Mathf.Clamp01((v - 0.45f) * 0.6f);
            return Color.Lerp(c, new Color(1f, 0.45f, 0.25f), warm * 0.35f);
        }

        static Color Boot(float u, float v)
        {
            // A kicking boot with motion strokes behind it.
            var cyan = new Color(0.25f, 0.85f, 0.95f);
            var deep = new Color(0.1f, 0.55f, 0.6f);
            var near = new Color(0.95f, 0.99f, 1f);

            // Sole.
            if (v > 0.76f && v < 0.85f && Box(u, v, 0.34f, 0.74f, 0.9f, 0.85f, 0.04f) < 0f)
                return new Color(0.07f, 0.3f, 0.36f);

            // Toe, drawn before the body, with a highlight.
            if (v < 0.79f && Ellipse(u, v, 0.62f, 0.7f, 0.27f, 0.11f) < 1f && u > 0.36f)
            {
                if (Ellipse(u, v, 0.74f, 0.66f, 0.09f, 0.04f) < 1f) return Color.Lerp(cyan, Color.white, 0.55f);
                return v < 0.66f ? Color.Lerp(cyan, Color.white, 0.15f) : cyan;
            }

            // Body: heel cap on top, a lace band, lit and shadow sides.
            if (Box(u, v, 0.38f, 0.16f, 0.62f, 0.74f, 0.05f) < 0f)
            {
                if (v < 0.26f) return Color.Lerp(near, cyan, 0.25f);                                    // heel cap
                if (Mathf.Abs(v - 0.44f) < 0.025f) return new Color(1f, 0.85f, 0.35f);                   // lace
                if (u < 0.45f) return Color.Lerp(cyan, Color.white, 0.25f);                              // lit side
                if (u > 0.56f) return Color.Lerp(cyan, deep, 0.45f);                                     // shadow side
                return cyan;
            }

            // Motion: three tapered swoosh strokes, each along its own angle,
            // getting shorter from one to the next.
            for (int k = 0; k < 3; k++)
            {
                // Strokes at 150, 166 and 182 degrees. Sin is negated because v grows downward, so
                // positive angles point up.
                float start = (150f + k * 16f) * Mathf.Deg2Rad;
                var axis = new Vector2(Mathf.Cos(start), -Mathf.Sin(start));
                var o = new Vector2(0.4f, 0.27f + k * 0.075f);
                var p = new Vector2(u, v) - o;
                float along = Vector2.Dot(p, axis);                      // >= 0 forward along the stroke
                float across = p.x * (-axis.y) + p.y * axis.x;           // signed distance off the axis
                float reach = 0.32f - k * 0.06f;                        // forward extent
                if (along < 0f || along > reach) continue;
                // The 0.1 phase keeps the start of the stroke from having zero width (about
                // 0.005). The 0.95 factor leaves a thin tip at the far end.
                float hw = 0.05f * Mathf.Sin(Mathf.Clamp01(along / reach) * Mathf.PI * 0.95f + 0.1f); // tapered both ends
                if (Mathf.Abs(across) < hw)
                    return across < 0f ? near : Color.Lerp(near, cyan, 0.35f);
            }

            // Three speed dashes behind the boot, shorter as they go down.
            for (int k = 0; k < 3; k++)
            {
                float y = 0.56f + k * 0.09f;
                float x = 0.31f - k * 0.03f;
                // Dash k runs left from x, and each dash is 0.04 shorter than the one above it:
                // the first covers u 0.11..0.31.
                if (Box(u, v, x - 0.2f + k * 0.04f, y - 0.018f, x, y + 0.018f, 0.018f) < 0f)
                    return Color.Lerp(cyan, Color.white, 0.4f);
            }

            return new Color(0, 0, 0, 0);
        }

        static Color Tower(float u, float v)
        {
            // A stepped tower: apex stone, glowing crown, a short stem, three
            // widening courses and a doorway in the bottom one.
            var purple = new Color(0.55f, 0.36f, 0.95f);
            var gold2 = new Color(1f, 0.8f, 0.3f);

            // Apex stone.
            if (Box(u, v, 0.40f, 0.04f, 0.60f, 0.08f, 0.015f) < 0f) return Color.Lerp(gold2, new Color(0.5f, 0.3f, 0.1f), 0.3f);
            // Crown: bright in the middle, fading to orange at the edges.
            if (Box(u, v, 0.42f, 0.08f, 0.58f, 0.21f, 0.03f) < 0f)
            {
                float dd = Vector2.Distance(new Vector2(u, v), new Vector2(0.5f, 0.145f));
                return Color.Lerp(new Color(1f, 1f, 0.85f), new Color(1f, 0.62f, 0.18f), Mathf.Clamp01(dd / 0.08f));
            }
            if (Mathf.Abs(u - 0.5f) < 0.018f && v >= 0.21f && v < 0.27f) return Color.Lerp(gold2, Color.black, 0.35f);

            // Courses, widening downward.
            if (Tier(u, v, 0.37f, 0.63f, 0.27f, 0.40f, purple, gold2, out var c)) return c;
            if (Tier(u, v, 0.27f, 0.73f, 0.40f, 0.61f, purple, gold2, out c)) return c;
            if (Tier(u, v, 0.16f, 0.84f, 0.61f, 0.90f, purple, gold2, out c))
            {
                // Doorway.
                if (Box(u, v, 0.45f, 0.75f, 0.55f, 0.92f, 0.05f) < 0f) return new Color(0.16f, 0.08f, 0.3f);
                return c;
            }
            return new Color(0, 0, 0, 0);
        }

        // One course: a lit belt along the top with a gold line under it, a shaded
        // right end, a grid of joints and a lit left edge.
        static bool Tier(float u, float v, float x0, float x1, float y0, float y1, Color face, Color gold, out Color c)
        {
            c = None;
            // Bounds are inclusive, and neighbouring courses share edges at v=0.40 and 0.61. The
            // course tested first wins on those lines.
            if (u < x0 || u > x1 || v < y0 || v > y1) return false;
            float cap = (y1 - y0) * 0.24f;                  // belt along the top
            if (v < y0 + cap)
            {
                c = Color.Lerp(face, Color.white, 0.38f);   // lit belt
                if (v > y0 + cap - 0.012f) c = gold;        // ...with a gold line under it
                return true;
            }
            float side = (x1 - x0) * 0.2f;                  // shaded right end
            c = u > x1 - side ? Color.Lerp(face, new Color(0.12f, 0.05f, 0.25f), 0.45f) : face;
            float jw = 0.085f;                              // joint spacing
            // Joints fall every 0.085 in both directions; vertical joints are measured from the
            // left edge, horizontal joints from the bottom of the belt.
            if (Mathf.Repeat(u - x0, jw) < 0.01f || Mathf.Repeat(v - y0 - cap, jw) < 0.01f)
                c = Color.Lerp(c, new Color(0.1f, 0.04f, 0.2f), 0.35f);
            if (u < x0 + 0.02f) c = Color.Lerp(c, Color.white, 0.2f); // lit left edge
            return true;
        }

        static Color Padlock(float u, float v)
        {
            var key = new Color(1f, 0.8f, 0.32f);
            // Body: a rounded rect from y=0.44 down.
            if (Box(u, v, 0.20f, 0.44f, 0.80f, 0.90f, 0.08f) < 0f)
            {
                if (Box(u, v, 0.45f, 0.58f, 0.55f, 0.76f, 0.04f) < 0f) return new Color(0.3f, 0.18f, 0.05f); // keyhole
                if (v >= 0.55f) return key;
                return Color.Lerp(key, Color.white, 0.3f);
            }
            // The U-shaped shackle above it.
            float bow = Vector2.Distance(new Vector2(u, v), new Vector2(0.5f, 0.42f));
            // The shackle region reaches down to v=0.46, just past the body's top at 0.44, so the
            // arms join the body with no gap.
            if (v < 0.46f && bow > 0.17f && bow < 0.26f) return new Color(0.82f, 0.86f, 0.92f);
            return new Color(0, 0, 0, 0);
        }

        static Color CheckMark(float u, float v)
        {
            var green = new Color(0.45f, 1f, 0.55f);
            if (Seg(u, v, 0.18f, 0.52f, 0.42f, 0.76f) < 0.075f) return green;
            if (Seg(u, v, 0.42f, 0.76f, 0.84f, 0.26f) < 0.075f) return green;
            return new Color(0, 0, 0, 0);
        }

        static float Seg(float u, float v, float ax, float ay, float bx, float by)
        {
            var p = new Vector2(u, v);
            var a = new Vector2(ax, ay);
            var d = new Vector2(bx, by) - a;
            // Clamping the projection measures distance to the segment itself, so the two check
            // strokes get round ends.
            var t = Mathf.Clamp01(Vector2.Dot(p - a, d) / d.sqrMagnitude);
            return Vector2.Distance(p, a + d * t);
        }
    }
}
