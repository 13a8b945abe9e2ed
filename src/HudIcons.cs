/*
 * Builds pixel-art icon textures from a color: a faceted crystal, a feathered wing and a horse
 * drawn from a character pattern. Each builder looks up a key made from the icon name and the
 * color. On a miss it fills a Color32 array whose row 0 is the bottom row, then hands the array to
 * Make, which outlines it and uploads it as a point-filtered texture. Sparkle stands apart,
 * drawing a small plus-shaped glint with three Gui.Rect calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Procedural pixel HUD icons, tinted per color and cached; Make adds a
    // 1px dark outline around every opaque sprite pixel.
    public static class HudIcons
    {
        /// <summary>
        /// A hit whose texture has been destroyed compares equal to null under Unity's equality, so
        /// it is rebuilt.
        /// </summary>
        static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Channels are scaled to 0–255 and truncated (0.5 gives 127), so nearly equal colors share
        /// one texture; alpha is not part of the key.
        /// </summary>
        static string Key(string k, Color c) { return k + ((int)(c.r * 255)) + "_" + ((int)(c.g * 255)) + "_" + ((int)(c.b * 255)); }

        static Texture2D Make(int w, int h, Color32[] px)
        {
            // Writes go to a copy while neighbor tests read the original, so new outline pixels
            // never spawn further outline.
            var g = (Color32[])px.Clone();
            Color32 ink = new Color32(14, 12, 26, 255);
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
            {
                // Only transparent pixels with an opaque pixel among their eight neighbors become
                // ink; opaque pixels on the texture border get no outline past the edge.
                if (px[y * w + x].a > 0) continue;
                bool nb = false;
                for (int dy = -1; dy <= 1 && !nb; dy++) for (int dx = -1; dx <= 1 && !nb; dx++)
                {
                    int nx = x + dx, ny = y + dy;
                    if (nx >= 0 && ny >= 0 && nx < w && ny < h && px[ny * w + nx].a > 0) nb = true;
                }
                if (nb) g[y * w + x] = ink;
            }
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            // Point filtering keeps hard pixel edges when the icon is scaled.
            t.filterMode = FilterMode.Point; t.wrapMode = TextureWrapMode.Clamp; t.hideFlags = HideFlags.HideAndDontSave;
            t.SetPixels32(g); t.Apply(); return t;
        }
        public static Texture2D Crystal(Color c)
        {
            string k = Key("crystal", c);
            if (cache.TryGetValue(k, out var t) && t != null) return t;
            var px = new Color32[24 * 34];
            // Diamond layout: cx centers the 24 columns. Rows above split use upH as their
            // half-height and rows below use loDrop, so the lower point is longer.
            float cx = 11.5f, split = 15.299999f, halfw = 10.2f, upH = 13.6f, loDrop = 17.68f;
            Color hi = Color.Lerp(c, Color.white, 0.55f), mid = c;
            Color dk = Color.Lerp(c, Color.black, 0.38f), drk = Color.Lerp(c, Color.black, 0.6f);
            for (int y = 0; y < 34; y++)
            {
                // lift counts rows from the top, because array row 0 is the bottom.
                float lift = (33 - y);
                for (int x = 0; x < 24; x++)
                {
                    float dx = (x - cx) / halfw;
                    float dy = lift < split ? (split - lift) / upH : (lift - split) / loDrop;
                    // L1 distance. At the top row, x=11 gives dy=15.3/13.6≈1.125, which is
                    // outside; the first opaque top pixels are at lift 3, where dist≈0.953.
                    float dist = Mathf.Abs(dx) + dy;
                    if (dist > 1f) continue;
                    bool up = lift < split, left = x < cx;
                    Color p;
                    float light = Mathf.Abs(dx) * 1.9f + dy * 1.9f;
                    if (up) p = light < 0.75f ? hi : (left ? Color.Lerp(hi, mid, 0.35f) : mid);
                    else p = left ? (Mathf.Abs(dx) > dy * 0.55f ? mid : Color.Lerp(mid, dk, 0.3f))
                                  : (Mathf.Abs(dx) > dy * 0.55f ? dk : drk);
                    // Girdle line: only lift 15 lies within 0.6 of split.
                    if (Mathf.Abs(lift - split) < 0.6f) p = Color.Lerp(p, Color.white, 0.35f);
                    // Columns 11 and 12 are both within 0.6 of cx, giving a 2px seam on the lower
                    // half.
                    if (Mathf.Abs(x - cx) < 0.6f && !up) p = Color.Lerp(p, Color.black, 0.12f);
                    // The outer 14% of the shape gets a light rim on upper or left pixels and a
                    // dark rim on lower-right ones.
                    if (dist > 0.86f) p = Color.Lerp(p, (left || up) ? Color.white : Color.black, 0.18f);
                    p.a = 1;
                    px[y * 24 + x] = p;
                }
            }
            // Five glint pixels on a short diagonal: i=0 lands at (6,24) and i=4 at (8,19); only
            // opaque pixels are overwritten.
            for (int i = 0; i < 5; i++)
            {
                int x = (int)(cx - 5 + i * 0.6f);
                int y = 33 - (int)(split - 6 + i * 1.4f);
                if (x >= 0 && y >= 0 && x < 24 && y < 34 && px[y * 24 + x].a > 0) px[y * 24 + x] = Color.white;
            }
            t = Make(24, 34, px); cache[k] = t; return t;
        }
        public static Texture2D Wing(Color c)
        {
            string k = Key("wing", c);
            if (cache.TryGetValue(k, out var t) && t != null) return t;
            var px = new Color32[40 * 40];
            Color light = Color.Lerp(c, Color.white, 0.82f), t1 = Color.Lerp(c, Color.white, 0.5f), t2 = c;
            Color dk = Color.Lerp(c, Color.black, 0.35f);
            // Pixel coordinates with y up; the feathers fan out from this point.
            Vector2 mount = new Vector2(31, 9);
            int tiers = 7;
            // Seven feathers spread from 100° to 185°. Length peaks at 30 near f=0.35 and falls to
            // about 25 for the first feather and 21 for the last.
            for (int k2 = 0; k2 < tiers; k2++)
            {
                float f = k2 / (float)(tiers - 1);
                float ang = Mathf.Lerp(100f, 185f, f) * Mathf.Deg2Rad;
                float len = Mathf.Lerp(30f, 20f, Mathf.Abs(f - 0.35f) * 1.4f);
                Vector2 axis = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                Vector2 axis2 = new Vector2(-axis.y, axis.x);
                for (int py = 0; py < 40; py++)
                    for (int px2 = 0; px2 < 40; px2++)
                    {
                        Vector2 q = new Vector2(px2, py) - mount;
                        float along = Vector2.Dot(q, axis);
                        if (along < 2 || along > len) continue;
                        // Width follows a sine taper of up to 3.1 either side of the axis; pixels
                        // closer than 2 or beyond len are skipped.
                        float halfw = 3.1f * Mathf.Sin(Mathf.Clamp01(along / len) * Mathf.PI * 0.92f + 0.12f);
                        float u = Vector2.Dot(q, axis2);
                        if (Mathf.Abs(u) > halfw) continue;
                        Color cc = (u > halfw * 0.35f) ? light : ((u < -halfw * 0.45f) ? t2 : t1);
                        if (along > len - 2.2f) cc = Color.Lerp(cc, Color.white, 0.3f);
                        cc.a = 1;
                        int idx = py * 40 + px2;
                        // Even-index feathers overwrite, while odd ones only fill empty pixels, so
                        // even feathers stay on top where they overlap.
                        if (px[idx].a == 0 || k2 % 2 == 0) px[idx] = cc;
                    }
            }
            // Coverts are drawn over the feathers between radius 1.5 and 12 in the 95°–190° atan2
            // range. They are dark inside radius 5, then a two-tone checker of 2.5-pixel rings and
            // 14° sectors.
            for (int py = 0; py < 40; py++)
                for (int px2 = 0; px2 < 40; px2++)
                {
                    Vector2 q = new Vector2(px2, py) - mount;
                    float m = q.magnitude;
                    float ang = Mathf.Atan2(q.y, q.x) * Mathf.Rad2Deg;
                    if (ang < 95f || ang > 190f) continue;
                    if (m < 12f && m > 1.5f)
                    {
                        Color cc = (m < 5f) ? dk : (((int)(m / 2.5f) + (int)(ang / 14f)) % 2 == 0 ? t2 : t1);
                        cc.a = 1;
                        px[py * 40 + px2] = cc;
                    }
                }
            // Leading edge: 26 points on a curve from the mount to (9,23) at f=1, each stamped 2
            // wide and 3 tall with its top row light.
            for (int i = 0; i < 26; i++)
            {
                float f = i / 25f;
                Vector2 p = mount + new Vector2(-f * 22f, f * 20f - f * f * 6f);
                for (int oy = -1; oy <= 1; oy++)
                    for (int ox = -1; ox <= 0; ox++)
                    {
                        int x = Mathf.RoundToInt(p.x) + ox, y = Mathf.RoundToInt(p.y) + oy;
                        if (x < 0 || y < 0 || x >= 40 || y >= 40) continue;
                        Color cc = (oy == 1) ? light : t1;
                        cc.a = 1;
                        px[y * 40 + x] = cc;
                    }
            }
            t = Make(40, 40, px); cache[k] = t; return t;
        }
        public static Texture2D Horse(Color c)
        {
            string k = Key("horse", c);
            if (cache.TryGetValue(k, out var t) && t != null) return t;
            var pat = HorsePat;
            // cols comes from the first row, so every row must be at least that long.
            int rows = pat.Length, cols = pat[0].Length;
            // m mane, h horse, e eye, n tail, s shadow, g gold blaze
            Color horse = new Color(0.62f, 0.42f, 0.27f), horseLight = Color.Lerp(horse, Color.white, 0.25f);
            Color maneH = Color.Lerp(c, Color.black, 0.15f), maneL = Color.Lerp(c, Color.white, 0.3f);
            Color tail = new Color(0.45f, 0.3f, 0.2f), shade = Color.Lerp(c, Color.black, 0.3f);
            Color gold = new Color(1f, 0.82f, 0.35f);
            var px = new Color32[cols * rows];
            for (int ry = 0; ry < rows; ry++)
                for (int cx2 = 0; cx2 < cols; cx2++)
                {
                    char ch = pat[ry][cx2];
                    if (ch == '.') continue;
                    Color cc;
                    switch (ch)
                    {
                        case 'm': cc = ((cx2 + ry) % 3 == 0) ? maneL : maneH; break;
                        case 'e': cc = new Color(0.08f, 0.06f, 0.1f); break;
                        case 'n': cc = tail; break;
                        case 's': cc = shade; break;
                        case 'g': cc = gold; break;
                        // Any other letter, such as h for the body, is lighter in the top six rows
                        // or the left six columns.
                        default: cc = (ry < 6 || cx2 < 6) ? horseLight : horse; break;
                    }
                    cc.a = 1;
                    // Pattern row 0 is the top, so rows are flipped into the bottom-up array.
                    px[(rows - 1 - ry) * cols + cx2] = cc;
                }
            // Shading line across columns 9–15 at pattern row 8 + (x-9)/3 (integer division:
            // 8,8,8,9,9,9,10). Only opaque pixels change, so x=9, a '.' in row 8, is skipped while
            // x=12 in row 9 is shaded.
            for (int x = 9; x < 16; x++)
            {
                int bottom = 8 + (x - 9) / 3;
                int py = rows - 1 - bottom;
                if (px[py * cols + x].a > 0) px[py * cols + x] = shade;
            }
            t = Make(cols, rows, px); cache[k] = t; return t;
        }
        /// <summary>
        /// Plus-shaped glint of half-size s: a horizontal and a vertical bar, each 1.5px thick and
        /// 2s long, plus a center square 0.6s wide, all centered on p.
        /// </summary>
        public static void Sparkle(Vector2 p, float s, Color c)
        {
            Gui.Rect(new Rect(p.x - s, p.y - 0.75f, s * 2, 1.5f), c);
            Gui.Rect(new Rect(p.x - 0.75f, p.y - s, 1.5f, s * 2), c);
            Gui.Rect(new Rect(p.x - s * 0.3f, p.y - s * 0.3f, s * 0.6f, s * 0.6f), c);
        }
        /// <summary>
        /// 18 rows of 18 characters, top row first, using the legend given in Horse.
        /// </summary>
        static readonly string[] HorsePat = {
            "......mm..........", ".....mmmhh........", "....mmmhhhh.......", "...mmmhhhhhh......",
            "...mmhhhhehhh.....", "..mmmhhhhhhhhh....", "..mmhhhhhhhhhhh...", ".mmmhhhhhhhhhhhh..",
            ".mmhhhhh...hhhhhn.", "mmmhhhh.....hhhnnn", "mmhhhhh......nnnn.", "mmhhhhh...........",
            ".mhhhhh...........", ".mhhhhhh..........", "..hhhhhh..........", "..sssssss.........",
            "..sgssssg.........", "..sssssss........."};
    }
}
