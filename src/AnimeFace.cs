/*
 * Draws a character's face as a 32×24 pixel texture and shows it on one quad attached to the head.
 * Build turns the look into a Spec, creates the shared quad mesh and shader on first use, gives
 * each face its own material, and attaches a FaceAnimator that later swaps textures. Get caches
 * one texture per Spec key and expression. Draw fills the static px buffer through the Eye, Brow,
 * Cheek and Mouth helpers, which all write through P. Row 0 is the bottom of the texture, so
 * larger y is higher on the face: mouth near y 3, cheeks at 6, eyes at 12, brows around 18–19.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// 日漫风格脸：用一块程序生成的 32×24 像素贴图贴在头部前表面。
    /// 贴图按规格与表情生成一次后缓存复用；表情切换只换贴图引用。
    public static class AnimeFace
    {
        /// <summary>
        /// The patch spans 0.416 by 0.312 head units. That 4:3 ratio matches 32:24, so each texel
        /// is square on the head.
        /// </summary>
        const int W = 32, H = 24;
        // 贴片在头部局部坐标中的范围
        const float X0 = -0.208f, X1 = 0.208f;
        const float Y0 = 0.070f,  Y1 = 0.382f;
        const float Z = 0.2446f;

        static Mesh quad;
        static Shader shader;
        static Color32[] px;
        static Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

        // 规格键：贴图随之变化
        public struct Spec
        {
            public bool fem;
            public int eyeStyle, mouthStyle, makeup;
            public Color eye, eye2, skin, hair, lip;
            /// <summary>
            /// Alpha is left out of the colour parts, so colours that differ only in alpha share a
            /// texture. Each hex part is a fixed six characters, so the joined string stays
            /// unambiguous.
            /// </summary>
            public string Key => (fem ? "f" : "m") + eyeStyle + "_" + mouthStyle + "_" + makeup + "_"
                + UnityEngine.ColorUtility.ToHtmlStringRGB(eye) + UnityEngine.ColorUtility.ToHtmlStringRGB(eye2)
                + UnityEngine.ColorUtility.ToHtmlStringRGB(skin) + UnityEngine.ColorUtility.ToHtmlStringRGB(hair)
                + UnityEngine.ColorUtility.ToHtmlStringRGB(lip);
        }

        public static void Build(Transform head, CharacterLook look, bool fem, Color lip)
        {
            // Only shown eye style 8 gives the second eye the accent colour. Makeup is forced to 0
            // for non-feminine faces, which also makes Mouth derive their lip colour from skin.
            var s = new Spec
            {
                fem = fem,
                eyeStyle = CharacterLook.ShownEye(look.eyeStyle),
                mouthStyle = CharacterLook.ShownMouth(look.mouthStyle),
                makeup = fem ? look.ShownMakeup : 0,
                eye = look.Eye,
                eye2 = CharacterLook.ShownEye(look.eyeStyle) == 8 ? look.Accent : look.Eye,
                skin = look.Skin, hair = look.Hair, lip = lip,
            };
            // Mesh and shader are created once and shared by every face. Only the material is per
            // face, so each FaceAnimator can swap its own texture.
            if (quad == null)
            {
                quad = new Mesh { name = "AnimeFaceQuad" };
                quad.vertices = new[] { new Vector3(X0, Y0, Z), new Vector3(X1, Y0, Z), new Vector3(X0, Y1, Z), new Vector3(X1, Y1, Z) };
                quad.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                quad.triangles = new[] { 0, 2, 1, 1, 2, 3 };
                quad.RecalculateNormals();
                quad.RecalculateBounds();
            }
            if (shader == null) shader = Shader.Find("Sprites/Default");

            // 单一贴片铺满整张脸
            var go = new GameObject("AnimeFace");
            go.transform.SetParent(head, false);
            go.AddComponent<MeshFilter>().sharedMesh = quad;
            var mr = go.AddComponent<MeshRenderer>();
            var mat = new Material(shader) { renderQueue = 2460 };
            mat.mainTexture = Get(s, DefaultExpr(s));
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            go.AddComponent<FaceAnimator>().Init(s, mat);
        }

        // 该角色的默认表情
        public static FaceExpr DefaultExpr(Spec s)
        {
            if (s.eyeStyle == 9) return FaceExpr.Happy;
            return FaceExpr.Neutral;
        }

        // 取（或生成并缓存）该规格与表情的贴图
        public static Texture2D Get(Spec s, FaceExpr e)
        {
            string key = s.Key + "_" + (int)e;
            // The null check also catches a cached texture that was destroyed; it is then redrawn
            // and the entry replaced.
            if (cache.TryGetValue(key, out var tex) && tex != null) return tex;
            tex = Draw(s, e);
            cache[key] = tex;
            return tex;
        }

        // ── 绘制 ──

        static void P(int x, int y, Color c)
        {
            // Writes outside the 32×24 grid are dropped, so shapes near the edge are clipped
            // instead of failing.
            if (x < 0 || y < 0 || x >= W || y >= H) return;
            int i = y * W + x;
            // Near-opaque colours overwrite the pixel; anything else is composited over it.
            // Example: ink at alpha 0.55 over an empty pixel keeps the ink colour with alpha 0.55,
            // while over an opaque pixel the result stays opaque with 55% ink.
            if (c.a >= 0.999f) { px[i] = c; return; }
            Color bg = px[i];
            float a = c.a + bg.a * (1 - c.a);
            // Both alphas are zero, so the pixel stays transparent.
            if (a <= 0f) return;
            Color o = (c * c.a + bg * bg.a * (1 - c.a)) / a;
            o.a = a;
            px[i] = o;
        }
        static void HLine(int x0, int x1, int y, Color c)
        {
            // Inclusive at both ends, and the argument order does not matter.
            for (int x = Mathf.Min(x0, x1); x <= Mathf.Max(x0, x1); x++) P(x, y, c);
        }

        static Texture2D Draw(Spec s, FaceExpr e)
        {
            // A fresh buffer on each call. P and every helper write into this shared field, so it
            // must be set before any of them run.
            px = new Color32[W * H];
            var ol = new Color(0.10f, 0.070f, 0.120f, 1f);   // 轮廓
            var brow = Color.Lerp(s.hair, ol, s.fem ? 0.55f : 0.65f);
            int ey = 12;
            for (int k = 0; k < 2; k++)
            {
                int side = k == 0 ? -1 : 1;
                // The left eye is centred at x 8 and the right at x 23. side is -1 for the left
                // and +1 for the right, and k picks which eye. Each side draws eye, then brow,
                // then cheek, and the mouth comes last, so later marks composite over earlier
                // ones.
                int cx = k == 0 ? 8 : 23;
                Color col = k == 1 ? s.eye2 : s.eye;   // 双色瞳时第二只眼取 eye2
                Eye(s, e, cx, ey, side, col, ol, k);
                Brow(s, e, cx, ey, side, brow, k);
                Cheek(s, e, cx, ey, side);
            }
            Mouth(s, e, ol);
            // Point filtering keeps pixel edges hard. HideAndDontSave keeps the cached textures
            // alive across scene loads.
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
            };
            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }

        // 眼形
        static void Eye(Spec s, FaceExpr e, int cx, int ey, int side, Color col, Color ink, int k)
        {
            int st = s.eyeStyle;
            bool fem = s.fem;
            // The left eye covers x 4..11 and the right x 19..26.
            int x0 = cx - 4, x1 = cx + 3;         // 7 宽
            int outer = side < 0 ? x0 : x1;       // 外眼角
            int inner = side < 0 ? x1 : x0;
            // Eye style 12 draws its second eye as the closed arch in every expression except KO
            // and Hurt.
            bool sleepOP = st == 12 && k == 1 && e != FaceExpr.KO && e != FaceExpr.Hurt;
            if (e == FaceExpr.Happy || sleepOP)
            {
                // 开心 / 样式 12 的第二只眼：上拱弧
                for (int x = x0; x <= x1; x++)
                {
                    float t = (x - x0) / (float)(x1 - x0);
                    // sin peaks mid-eye, so y rises from 11 at the ends to 14 in the middle, drawn
                    // two pixels thick.
                    int y = ey - 1 + Mathf.RoundToInt(Mathf.Sin(t * Mathf.PI) * 3f);
                    P(x, y, ink);
                    P(x, y - 1, ink);
                }
                if (fem) { P(outer + side, ey, ink); P(outer + side * 2, ey + 1, ink); }   // 外眼角上挑
                return;
            }
            if (e == FaceExpr.Blink)
            {
                for (int x = x0; x <= x1; x++)
                {
                    float t = (x - x0) / (float)(x1 - x0);
                    // Here the middle dips to y 9 from 10 at the ends. Masculine faces thicken
                    // only the end columns.
                    int y = ey - 2 - Mathf.RoundToInt(Mathf.Sin(t * Mathf.PI) * 1.2f);
                    P(x, y, ink);
                    if (fem || x == x0 || x == x1) P(x, y + 1, ink);
                }
                if (fem) P(outer + side, ey - 1, ink);
                return;
            }
            if (e == FaceExpr.Hurt)
            {
                // 受击：向内收拢的尖角形
                for (int v = 0; v <= 3; v++)
                {
                    // This local px hides the static buffer name, but P still writes to the field.
                    // Columns step from the outer side toward the inner corner while the two rows
                    // close from ey±3 to ey, forming a point toward the nose.
                    int px = side < 0 ? x0 + 1 + v : x1 - 1 - v;
                    P(px, ey + 3 - v, ink);
                    P(px, ey - 3 + v, ink);
                    if (v < 3)
                    {
                        P(px + (side < 0 ? 1 : -1), ey + 3 - v, ink);
                        P(px + (side < 0 ? 1 : -1), ey - 3 + v, ink);
                    }
                }
                return;
            }
            if (e == FaceExpr.KO)
            {
                // ✕ 形
                for (int v = 0; v <= 5; v++)
                {
                    // Two diagonals over six columns, one rising and one falling, cross near the
                    // eye centre.
                    P(x0 + 1 + v, ey - 3 + v, ink);
                    P(x0 + 1 + v, ey + 2 - v, ink);
                }
                return;
            }
            if (st == 13 && e != FaceExpr.Surprised)
            {   // 小方块瞳 + 中心亮点
                // Style 13 skips the outline, shading and makeup, and draws a 2×4 pupil from y 10
                // to 13.
                for (int y = ey - 2; y <= ey + 1; y++) HLine(cx - 1, cx, y, Color.Lerp(ink, col, 0.25f));
                P(cx - 1, ey + 1, Color.white);
                return;
            }

            // The open eye box is y 8..16 for feminine faces and 9..15 for masculine ones; styles
            // 3, 11 and 7 get one more row on top.
            int yb = ey - (fem ? 4 : 3), yt = ey + (fem ? 4 : 3);
            if (st == 3 || st == 11 || st == 7) yt += 1;

            // 刻画
            int cut = 0;        // 顶线削低量
            float slant = 0f;   // 顶线随水平位置的倾斜
            // Top gives each column's upper outline row: yt minus cut, lowered by slant times the
            // column's fraction of the way from the outer to the inner corner. It reads yt, cut
            // and slant when called, so the switches below, including Surprised raising yt, change
            // it. Mathf.RoundToInt rounds halves to even, so a slant of 2.5 lowers the inner end
            // by 2, and -1.5 raises it by 2.
            int Top(int x)
            {
                float d = Mathf.Abs(x - outer) / (float)(x1 - x0);
                return yt - cut - Mathf.RoundToInt(slant * d);
            }
            switch (st)
            {
                case 5: cut = 3; break;             // 窄眼
                case 14: cut = 2; break;            // 下挂角
                case 6: cut = 3; slant = 2f; break; // 恶魔：削低 + 倾斜
                case 1: slant = 1f; break;          // 斜眼
                case 10: cut = 2; slant = -1.5f; break; // 柔角眼：内端低
            }
            // feel（情绪）
            switch (e)
            {
                // Angry and Determined only strengthen the style's cut and slant. Sad replaces the
                // slant, and Surprised clears both.
                case FaceExpr.Angry: cut = Mathf.Max(cut, 2); slant = Mathf.Max(slant, 2.5f); break;
                case FaceExpr.Determined: cut = Mathf.Max(cut, 1); slant = Mathf.Max(slant, 1.5f); break;
                case FaceExpr.Sad: cut = Mathf.Max(cut, 2); slant = -1.5f; break;
                case FaceExpr.Surprised: cut = 0; slant = 0f; yt += 1; break;   // 惊讶：圆眼睁大
            }

            Color dark = Color.Lerp(col, Color.black, 0.55f);
            Color hi = Color.Lerp(col, Color.white, 0.40f);
            Color deep = Color.Lerp(col, Color.black, 0.80f);
            bool feelSur = e == FaceExpr.Surprised;

            for (int x = x0; x <= x1; x++)
            {
                int top = Top(x);
                bool edge = (x == x0 || x == x1);
                P(x, top, ink);
                P(x, top - 1, ink);
                // 红妆 2：顶线加粗一行
                int need = top + 1;
                // need is one row above the outline, so makeup 2 thickens the lid upward.
                if (s.makeup == 2) P(x, need, ink);
                if (edge)
                {
                    for (int y = yb + 1; y <= top - 2; y++) P(x, y, ink);
                }
                else
                {
                    for (int y = yb + 1; y <= top - 2; y++)
                    {
                        // v is measured against yt, not the column's own top, so it stays below 1.
                        // Above 0.6 the iris darkens toward the top; below it, it lightens toward
                        // the bottom. Surprised paints near-white instead.
                        float v = (y - yb) / (float)Mathf.Max(1, yt - yb);
                        Color c = (feelSur) ? new Color(0.97f, 0.97f, 1f)
                            : v > 0.6f ? Color.Lerp(col, dark, (v - 0.6f) / 0.4f)
                            : Color.Lerp(hi, col, v / 0.6f);
                        P(x, y, c);
                    }
                    P(x, yb, new Color(ink.r, ink.g, ink.b, 0.55f));   // 底线收口
                }
            }
            // 外眼角
            if (fem || s.makeup == 2)
            {
                // Flick beyond the outer corner. For the left eye the outer corner is x 4, so
                // pixels land at x 3 and 2, one row higher each; makeup 2 adds a third.
                int top = Top(outer);
                P(outer + side, top, ink);
                P(outer + side * 2, top + 1, ink);
                if (s.makeup == 2) P(outer + side * 3, top + 2, ink);
            }

            // 瞳
            int gy = Top(cx) - 2;
            // gy, two rows under the centre column's top, keeps the pupil and highlight below the
            // lid.
            if (feelSur)
            {   // 惊讶：小瞳，无高光
                P(cx - 1, ey, deep); P(cx, ey, deep);
                P(cx - 1, ey - 1, deep); P(cx, ey - 1, deep);
                // Surprised returns here, so it gets no highlight, sparkle or tear.
                return;
            }
            else if (st == 4)
            {
                for (int y = ey - 2; y <= Mathf.Min(gy, ey + 2); y++) P(cx - 1 + 0, y, deep); // 竖线瞳
            }
            else if (st == 7)
            {
                var gold = new Color(1f, 0.96f, 0.72f);
                P(cx - 1, ey, gold); P(cx - 2, ey, gold); P(cx, ey, gold); P(cx - 1, ey + 1, gold); P(cx - 1, ey - 1, gold);
            }
            else
            {
                for (int y = ey - 1; y <= Mathf.Min(gy, ey + 1); y++) { P(cx - 1, y, deep); P(cx, y, deep); }
            }
            // 高光
            int hy = Mathf.Min(gy, ey + 2);
            // Skipped when the lid sits low. Example: masculine style 6 Angry has yt 15, cut 3 and
            // slant 2.5. At cx the fraction is 4/7, giving top 11, gy 9 and hy 9; 9 is below yb+2
            // = 11, so no highlight is drawn.
            if (hy >= yb + 2)
            {
                P(cx - 2, hy, Color.white); P(cx - 1, hy, Color.white);
                if (hy - 1 > yb + 1) { P(cx - 2, hy - 1, Color.white); P(cx - 1, hy - 1, new Color(1, 1, 1, 0.75f)); }
            }
            // Drawn even when the highlight above is skipped.
            P(cx + 1, yb + 2, new Color(1, 1, 1, 0.85f));   // 下方小亮点
            if (st == 3 || st == 11) P(cx + 1, hy, new Color(1, 1, 1, 0.8f));

            // 泪（忧伤）
            if (e == FaceExpr.Sad && k == 0)
            {
                // Only the left eye (k 0) gets a tear, placed one column past its inner corner,
                // toward the nose.
                P(inner - side, yb - 1, new Color(0.6f, 0.85f, 1f));
                P(inner - side, yb - 2, new Color(0.6f, 0.85f, 1f, 0.7f));
            }
        }

        // 眉毛
        static void Brow(Spec s, FaceExpr e, int cx, int ey, int side, Color brow, int k)
        {
            // KO faces have no brows.
            if (e == FaceExpr.KO) return;
            int st = s.eyeStyle;
            // Baseline y is 19 for feminine faces and 18 for masculine ones. Style 14 changes only
            // the left brow, making the pair uneven.
            int yb = ey + (s.fem ? 7 : 6);
            if (st == 3 || st == 11 || st == 7) yb += 1;
            float slant = 0f;
            if (st == 1) slant = 1f;                // 斜眼配斜眉
            if (st == 6) slant = 2f;                // 恶魔
            if (st == 14 && k == 0) { yb += 1; slant = -1f; }  // 下挂角
            // Angry and Sad set the slant outright; Determined only raises it.
            switch (e)
            {
                case FaceExpr.Angry: slant = 2.5f; yb -= 1; break;
                case FaceExpr.Determined: slant = Mathf.Max(slant, 1.5f); break;
                case FaceExpr.Sad: slant = -2f; break;
                case FaceExpr.Hurt: slant = -1.5f; break;
                case FaceExpr.Surprised: slant = 0f; yb += 2; break;
                case FaceExpr.Happy: yb += 1; slant = -0.5f; break;
            }
            int x0 = cx - 3, x1 = cx + 2;
            int outer = side < 0 ? x0 : x1;        // 外侧翘角
            for (int x = x0; x <= x1; x++)
            {
                // Same slant rule as the eye top, over a brow six pixels wide. Masculine brows add
                // a row above on every column except the two ends.
                float d = Mathf.Abs(x - outer) / (float)(x1 - x0);
                int y = yb - Mathf.RoundToInt(slant * d);
                P(x, y, brow);
                if (!s.fem && x != x0 && x != x1) P(x, y + 1, brow);
            }
        }

        // 腮红
        static void Cheek(Spec s, FaceExpr e, int cx, int ey, int side)
        {
            // Blush rows sit at y 6 and 7, the upper one at 70% strength. Makeup 5 also adds a
            // white dot at x 4 (left) or 27 (right), y 8.
            int y = ey - 6;
            float strength = 0f;
            var col = new Color(1f, 0.55f, 0.62f);
            switch (s.makeup)
            {
                case 1: strength = 0.45f; break;
                case 3: strength = 0.40f; col = new Color(1f, 0.70f, 0.76f); break;
                case 4: strength = 0.65f; col = new Color(1f, 0.45f, 0.55f); break;   // 红妆
                case 5: strength = 0.40f; col = new Color(1f, 0.72f, 0.80f); break;   // 晕染
            }
            // Happy and Hurt faces blush even with no makeup.
            if (e == FaceExpr.Happy || e == FaceExpr.Hurt) strength = Mathf.Max(strength, 0.30f);
            if (strength > 0f)
            {
                // Blush spans x 5..8 beside the left eye and x 22..25 beside the right.
                int cxx = cx + side - 1;
                for (int xx = cxx - 1; xx <= cxx + 2; xx++)
                {
                    P(xx, y, new Color(col.r, col.g, col.b, strength));
                    P(xx, y + 1, new Color(col.r, col.g, col.b, strength * 0.7f));
                }
                if (s.makeup == 4) P(cxx, y + 1, new Color(1f, 0.92f, 0.94f, 0.9f));   // 高光
            }
            // 晕染眼角光
            if (s.makeup == 5) P(cx + side * 4, y + 2, Color.white);
        }

        // 嘴
        static void Mouth(Spec s, FaceExpr e, Color ink)
        {
            int cx = 16, y = 3;
            // Makeup 1, 2, 4 and 5 use the given lip colour; all other faces darken the skin 60%
            // toward the outline colour.
            var lip = s.makeup == 1 || s.makeup == 2 || s.makeup == 4 || s.makeup == 5
                ? s.lip : Color.Lerp(s.skin, ink, 0.6f);
            var dark = new Color(0.45f, 0.12f, 0.16f);
            // half sets the width: the default line runs x 14..17 on feminine faces and 13..18 on
            // masculine ones.
            int half = s.fem ? 1 : 2;
            // Every expression listed here returns early, so mouthStyle and the makeup 5 dot apply
            // only to unlisted ones such as Neutral and Blink.
            switch (e)
            {
                case FaceExpr.Happy:
                    HLine(cx - half - 1, cx + half, y + 1, lip);
                    HLine(cx - half, cx + half - 1, y, dark);   // 微张笑口
                    P(cx - 1, y, new Color(1f, 0.55f, 0.6f)); // 舌
                    HLine(cx - half + 1, cx + half - 2, y - 1, lip);// 上唇
                    if (half == 1) P(cx - 1, y - 1, lip);
                    return;
                case FaceExpr.Angry:
                    HLine(cx - half - 1, cx + half, y + 1, ink);
                    HLine(cx - half - 1, cx + half, y, Color.white);   // 呲牙
                    HLine(cx - half - 1, cx + half, y - 1, ink);
                    return;
                case FaceExpr.Hurt:
                    // x & 1 alternates rows even for negative offsets: on feminine faces x -2..1
                    // lands on y 4, 3, 4, 3.
                    for (int x = -half - 1; x <= half; x++) P(cx + x, y + ((x & 1) == 0 ? 1 : 0), lip);   // 波口
                    return;
                case FaceExpr.Surprised:
                    P(cx - 1, y + 1, lip); P(cx, y + 1, lip);
                    P(cx - 2, y, lip); P(cx + 1, y, lip);
                    P(cx - 1, y, dark); P(cx, y, dark);
                    P(cx - 1, y - 1, lip); P(cx, y - 1, lip);
                    return;
                case FaceExpr.Sad:
                case FaceExpr.KO:
                    HLine(cx - half, cx + half - 1, y + 1, lip);
                    P(cx - half - 1, y, lip); P(cx + half, y, lip);
                    return;
                case FaceExpr.Determined:
                    HLine(cx - half - 1, cx + half, y, lip);
                    return;
            }
            switch (s.mouthStyle)
            {
                case 1:   // 撇嘴
                    HLine(cx - half, cx + half - 1, y, lip);
                    P(cx - half - 1, y + 1, lip); P(cx + half, y + 1, lip);
                    break;
                case 2:   // 微笑
                    HLine(cx - half + 1, cx + half, y, lip);
                    P(cx + half + 1, y + 1, lip);                       // 上翘
                    break;
                case 3:   // 笑
                    P(cx - 2, y + 1, lip); P(cx - 1, y, lip); P(cx, y + 1, lip); P(cx + 1, y, lip); P(cx + 2, y + 1, lip);
                    break;
                case 4:   // 圆
                    P(cx - 1, y, Color.Lerp(lip, Color.black, 0.35f)); P(cx, y, Color.Lerp(lip, Color.black, 0.35f));
                    P(cx - 1, y + 1, lip); P(cx, y + 1, lip);
                    break;
                case 5:   // 虎牙
                    HLine(cx - half - 1, cx + half, y, lip);
                    P(cx + half - 1, y - 1, Color.white);
                    break;
                default:  // 平
                    HLine(cx - half - 1, cx + half, y, lip);
                    break;
            }
            if (s.makeup == 5) P(cx - 1, y + 1, new Color(1, 1, 1, 0.7f));
        }
    }
}
