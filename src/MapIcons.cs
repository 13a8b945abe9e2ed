/*
 * Draws every map icon with IMGUI from small textures built on first use and kept in static
 * fields: 16x16 glyph patterns and 64x64 white shapes (disc, ring, arrow, diamond) tinted through
 * GUI.color. Each public drawing method returns at once unless the current event is a repaint.
 * Most then build on Badge, which stacks a shadow or voxel step, a dark disc, a coloured ring and
 * a glyph, and may add a shadowed label below. Callers set the shared statics Voxel, SideColor and
 * NpcQuestColor before drawing, and they change how later calls look. Rotated icons change
 * GUI.matrix and restore it right after, so nothing drawn afterwards inherits the rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Ícones dos mapas (mapa grande, minimapa, mapa do céu, mapa de sobrevivência): selos de
    /// lugar com um glifo dentro, setas do jogador e do barco, marcadores de missão e os glifos
    /// soltos (pixel art 16x16 pintada na cor pedida). Com Voxel ligado os selos ganham um
    /// degrau escuro embaixo, como peças de tabuleiro (vista em cubos).
    /// </summary>
    public static class MapIcons
    {
        /// <summary>Desenha os selos com volume (a vista em cubos liga antes de desenhar e desliga depois).</summary>
        public static bool Voxel;
        /// <summary>Cor do próximo marcador de missão secundária (a cor de quem deu a missão).</summary>
        public static Color SideColor = VoxelFactory.Hex("5ab8ff");
        /// <summary>
        /// Default colour of PlayerArrow when the caller passes no colour.
        /// </summary>
        public static readonly Color PlayerBlue = VoxelFactory.Hex("4aa8ff");
        /// <summary>Cor do cristal de missão de um NPC pelo nome (o mundo a informa); null = sem cor de missão.</summary>
        public static Func<string, Color> NpcQuestColor;

        /// <summary>
        /// Dark, slightly transparent fill under the rings and arrows, so the coloured outline
        /// stands out on any map background.
        /// </summary>
        static readonly Color Ink = new Color(0.05f, 0.06f, 0.09f, 0.85f);
        static readonly Color MainGold = VoxelFactory.Hex("ffd34d");
        static readonly Color CorruptPurple = VoxelFactory.Hex("b45aff");

        // ------------------------------------------------------------------ glifos
        // Os glifos são os de Gui.Glyph; aqui ficam só os desenhos que só o mapa usa.
        static readonly Dictionary<string, string[]> Pats = new Dictionary<string, string[]>
        {
            ["train"] = new[] {
                "................", "...##########...", "..############..", "..#++##++##++#..", "..#++##++##++#..", "..############..",
                "..############..", "..############..", "..####....####..", "..############..", "...##########...", "...##......##...",
                "..#..#....#..#..", "..####....####..", "#..............#", ".##############." },
            ["cave"] = new[] {
                "................", "................", "................", ".....######.....", "...##########...", "..############..",
                ".######..######.", ".#####....#####.", "#####......#####", "#####......#####", "####........####", "####........####",
                "####........####", "################", "................", "................" },
            ["shrine"] = new[] {
                "................", "################", ".##############.", "..##........##..", "..##........##..", "################",
                "..##........##..", "..##...##...##..", "..##..####..##..", "..##..#++#..##..", "..##..####..##..", "..##...##...##..",
                "..##........##..", ".####......####.", "................", "................" },
            ["fracture"] = new[] {
                "........#.......", ".......##.......", "......##........", "......###.......", ".......###......", "........##......",
                ".......##.......", "......##........", ".....###........", "......###.......", ".......##.......", "......##........",
                ".....##.........", "....##..........", "....#...........", "................" },
        };

        // nomes do mapa que Gui.Glyph conhece por outro nome
        static readonly Dictionary<string, string> Alias = new Dictionary<string, string>
        {
            ["guitar"] = "music", ["firework"] = "party", ["fire"] = "flame",
        };

        /// <summary>
        /// Holds only the textures of names found in Pats. Names that go to Gui.Glyph never reach
        /// this cache.
        /// </summary>
        static readonly Dictionary<string, Texture2D> glyphCache = new Dictionary<string, Texture2D>();

        // branco: a cor vem de GUI.color; '+' sai um pouco mais claro que o corpo
        static Texture2D PatternTex(string[] pat)
        {
            // Point filtering keeps the pixel art sharp at any size.
            const int N = 16;
            var tex = new Texture2D(N, N, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            var px = new Color[N * N];
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    char ch = y < pat.Length && x < pat[y].Length ? pat[y][x] : '.';
                    // Strings run top to bottom but texture row 0 is the bottom, so row y is
                    // flipped. For example, pat[0] fills indices 240..255, the top row. Rows or
                    // columns that are missing count as '.', and any character besides '.' and '+'
                    // is fully opaque.
                    px[(N - 1 - y) * N + x] = ch == '.' ? new Color(1, 1, 1, 0) : ch == '+' ? new Color(1, 1, 1, 0.55f) : Color.white;
                }
            tex.SetPixels(px);
            tex.Apply();
            return tex;
        }

        /// <summary>Glifo solto: o desenho do nome dentro de r, na cor col.</summary>
        public static void Glyph(Rect r, string name, Color col)
        {
            // A null name becomes "". That misses Pats and goes to Gui.Glyph like any other
            // unknown name.
            string key = name ?? "";
            if (!Pats.TryGetValue(key, out var pat))
            {
                // Alias only translates names that Pats lacks, so a map-only pattern always takes
                // precedence.
                Gui.Glyph(r, Alias.TryGetValue(key, out var a) ? a : key, col);
                return;
            }
            // Only the local patterns are limited to repaint (or no event). The Gui.Glyph branch
            // above returns before this check.
            if (Event.current != null && Event.current.type != EventType.Repaint) return;
            // The t == null test also catches a cached texture that Unity has destroyed, and
            // rebuilds it.
            if (!glyphCache.TryGetValue(key, out var t) || t == null) glyphCache[key] = t = PatternTex(pat);
            Color old = GUI.color;
            GUI.color = col;
            // ScaleToFit keeps the square glyph square inside a non-square rect. GUI.color tints
            // the white pixels.
            GUI.DrawTexture(r, t, ScaleMode.ScaleToFit, true);
            GUI.color = old;
        }

        // --------------------------------------------------------- formas básicas
        static Texture2D disc, ring, arrow, diamond;

        static Texture2D Shape(int kind)
        {
            const int S = 64;
            var tex = new Texture2D(S, S, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var px = new Color[S * S];
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    // u and v map pixel centres to -1..1, with v growing upward in the texture,
                    // which is the top of the drawn image.
                    float u = (x + 0.5f) / S * 2f - 1f, v = (y + 0.5f) / S * 2f - 1f;
                    float a;
                    float d = Mathf.Sqrt(u * u + v * v);
                    switch (kind)
                    {
                        // Multiplying by S*0.5 gives an edge about one texel wide. With S = 64,
                        // alpha reaches 1 once d <= 1 - 1/32 and is 0 at d >= 1.
                        case 0: a = Mathf.Clamp01((1f - d) * S * 0.5f); break;                                     // disco
                        // The second factor cuts out the middle: zero for d <= 0.74 and full from
                        // about 0.77. This leaves a band roughly a quarter of the radius wide.
                        case 1: a = Mathf.Clamp01((1f - d) * S * 0.5f) * Mathf.Clamp01((d - 0.74f) * S * 0.5f); break;  // anel
                        case 2:                                                                                      // seta para cima
                        {
                            // ponta em v = 1, base em v = -0.8 com um entalhe no meio
                            float half = (1f - v) * 0.5f * 0.9f;
                            // Worked example at the base, v = -0.8: half = 0.81 and notch = 0.54,
                            // so only 0.54 <= |u| <= 0.81 is filled, which splits the base into
                            // two feet. At the tip, v = 1, half is 0. This shape has a hard edge,
                            // softened only by bilinear filtering.
                            float notch = v < -0.35f ? (-0.35f - v) * 1.2f : 0f;
                            bool inside = v <= 1f && v >= -0.8f && Mathf.Abs(u) <= half && Mathf.Abs(u) >= notch;
                            a = inside ? 1f : 0f;
                            break;
                        }
                        // The default case catches kind 3 and any other value. |u| + |v| < 1 is a
                        // diamond touching the middle of each side.
                        default: a = Mathf.Clamp01((1f - (Mathf.Abs(u) + Mathf.Abs(v))) * S * 0.5f); break;          // losango
                    }
                    px[y * S + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Built on first use; the null check rebuilds a texture that was destroyed.
        /// </summary>
        static Texture2D Disc => disc != null ? disc : (disc = Shape(0));
        static Texture2D Ring => ring != null ? ring : (ring = Shape(1));
        static Texture2D Arrow => arrow != null ? arrow : (arrow = Shape(2));
        static Texture2D Diamond => diamond != null ? diamond : (diamond = Shape(3));

        static Rect Around(Vector2 p, float size) => new Rect(p.x - size * 0.5f, p.y - size * 0.5f, size, size);

        /// <summary>
        /// StretchToFill, so a non-square rect distorts the shape. GUI.color is restored so later
        /// IMGUI drawing is not tinted.
        /// </summary>
        static void Draw(Rect r, Texture2D t, Color c)
        {
            Color old = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, t, ScaleMode.StretchToFill, true);
            GUI.color = old;
        }

        /// <summary>
        /// True outside OnGUI or during Repaint. OnGUI also runs for layout and input events, and
        /// drawing only in repaint avoids needless repeated work.
        /// </summary>
        static bool Painting => Event.current == null || Event.current.type == EventType.Repaint;

        static GUIStyle labelStyle;

        /// <summary>Rótulo com sombra, centrado embaixo (ou em cima) do ponto.</summary>
        static void Label(Vector2 p, string text, int size, Color col)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Created lazily because GUI.skin is only valid inside OnGUI. The one style is shared,
            // so fontSize is set again on every call.
            if (labelStyle == null) labelStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, wordWrap = false };
            labelStyle.fontSize = size;
            // A 320-pixel box centred on the point, 1.4 font-sizes tall. The shadow copy is offset
            // 1 pixel, and its alpha follows col.a so a fading label fades its shadow too.
            var r = new Rect(p.x - 160f, p.y - size * 0.7f, 320f, size * 1.4f);
            Color old = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.8f * col.a);
            GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), text, labelStyle);
            GUI.color = col;
            GUI.Label(r, text, labelStyle);
            GUI.color = old;
        }

        /// <summary>Selo redondo: disco escuro, aro na cor e o glifo dentro; com Voxel, um degrau embaixo.</summary>
        static void Badge(Vector2 p, Color col, float size, string glyph, float glyphK = 0.58f)
        {
            Rect r = Around(p, size);
            if (Voxel)
            {
                // The voxel step is the same disc moved down 14% of the size at 30% brightness. It
                // is drawn first, so only a dark rim shows below the badge. Without Voxel a soft
                // shadow sticks out 3 pixels below and 1 above.
                Rect step = new Rect(r.x, r.y + size * 0.14f, r.width, r.height);
                Draw(step, Disc, new Color(col.r * 0.3f, col.g * 0.3f, col.b * 0.3f, 0.95f));
            }
            else Draw(new Rect(r.x - 2f, r.y - 1f, r.width + 4f, r.height + 4f), Disc, new Color(0f, 0f, 0f, 0.35f));
            Draw(r, Disc, Ink);
            Draw(r, Ring, col);
            if (glyph != null)
            {
                // The glyph fills glyphK of the badge: 0.58 by default, 0.66 for portals.
                float g = size * glyphK;
                Glyph(Around(p, g), glyph, col);
            }
        }

        static void LevelTag(Vector2 p, float size, int level, Color col)
        {
            if (level <= 0) return;
            // Sits 9 pixels below the badge. The font is size*0.45 clamped to 10..14; for example
            // size 24 gives 10.8, rounded to 11. A level of zero or below is not shown.
            Label(new Vector2(p.x, p.y + size * 0.5f + 9f), "Nv " + level, Mathf.Clamp(Mathf.RoundToInt(size * 0.45f), 10, 14), Color.Lerp(col, Color.white, 0.5f));
        }

        // ---------------------------------------------------------------- selos
        /// <summary>Selo de lugar com glifo; label (quando não nulo) vai embaixo.</summary>
        public static void LandmarkBadge(Vector2 p, Color col, float size, string glyph, string label = null)
        {
            if (!Painting) return;
            Badge(p, col, size, glyph);
            // For example, a size 28 badge gives a 14-point label that sits 10 pixels under its
            // lower edge.
            if (label != null) Label(new Vector2(p.x, p.y + size * 0.5f + 10f), label, Mathf.Clamp(Mathf.RoundToInt(size * 0.5f), 11, 15), Color.Lerp(col, Color.white, 0.6f));
        }

        public static void ShrineBadge(Vector2 p, bool on, float size)
        {
            if (!Painting) return;
            Color c = on ? VoxelFactory.Hex("7ae0ff") : new Color(0.55f, 0.58f, 0.65f);
            // Halo alpha swings between 0.12 and 0.24 about every 3.1 seconds. It uses unscaled
            // time, so it keeps moving while the game is paused.
            if (on) Draw(Around(p, size * 1.6f), Disc, new Color(c.r, c.g, c.b, 0.18f + 0.06f * Mathf.Sin(Time.unscaledTime * 2f)));
            Badge(p, c, size, "shrine");
        }

        /// <summary>Portal; dir 1 = leva para cima (céu), -1 = para baixo, 0 = sem seta.</summary>
        public static void PortalBadge(Vector2 p, Color col, float size, int dir)
        {
            if (!Painting) return;
            // Spins 40 degrees per second. The matrix is restored before Badge, so only the outer
            // ring turns.
            float spin = Time.unscaledTime * 40f;
            Matrix4x4 m = GUI.matrix;
            GUIUtility.RotateAroundPivot(spin, p);
            Draw(Around(p, size * 1.3f), Ring, new Color(col.r, col.g, col.b, 0.5f));
            GUI.matrix = m;
            Badge(p, col, size, "portal", 0.66f);
            if (dir != 0)
            {
                // Places the arrow at the badge's upper-right corner, since screen y grows
                // downward. For dir < 0 it turns 180 degrees about its own centre to point down.
                Vector2 a = new Vector2(p.x + size * 0.45f, p.y - size * 0.45f);
                m = GUI.matrix;
                if (dir < 0) GUIUtility.RotateAroundPivot(180f, a);
                Draw(Around(a, size * 0.4f), Arrow, Color.white);
                GUI.matrix = m;
            }
        }

        public static void PortBadge(Vector2 p, float size, bool big, bool hover)
        {
            if (!Painting) return;
            Color c = big ? VoxelFactory.Hex("ffd34d") : VoxelFactory.Hex("8ac8ff");
            // Both flags multiply: a big port under the mouse is drawn 1.2 x 1.15 = 1.38 times the
            // size.
            float s = size * (big ? 1.2f : 1f) * (hover ? 1.15f : 1f);
            if (hover) Draw(Around(p, s * 1.5f), Disc, new Color(c.r, c.g, c.b, 0.22f));
            Badge(p, c, s, "anchor");
        }

        public static void DungeonBadge(Vector2 p, Color col, float size, int level, bool label)
        {
            if (!Painting) return;
            Badge(p, col, size, "cave");
            if (label) LevelTag(p, size, level, col);
        }

        /// <summary>Caverna aberta (masmorra sem instância): selo em losango.</summary>
        public static void OpenDungeonBadge(Vector2 p, Color col, float size, int level, bool label)
        {
            if (!Painting) return;
            // The coloured diamond at 1.15 under an ink diamond at 0.95 leaves a coloured border
            // as the frame.
            Rect r = Around(p, size * 1.15f);
            if (Voxel) Draw(new Rect(r.x, r.y + size * 0.14f, r.width, r.height), Diamond, new Color(col.r * 0.3f, col.g * 0.3f, col.b * 0.3f, 0.95f));
            Draw(r, Diamond, col);
            Draw(Around(p, size * 0.95f), Diamond, Ink);
            Glyph(Around(p, size * 0.52f), "cave", col);
            if (label) LevelTag(p, size, level, col);
        }

        public static void RaidBadge(Vector2 p, Color col, float size, int level, bool label)
        {
            if (!Painting) return;
            // The outer ring breathes between 0.94 and 1.06 of its size.
            float pulse = 1f + 0.06f * Mathf.Sin(Time.unscaledTime * 3f);
            Draw(Around(p, size * 1.45f * pulse), Ring, new Color(col.r, col.g, col.b, 0.45f));
            Badge(p, col, size, "swords");
            if (label) LevelTag(p, size, level, col);
        }

        public static void BossBadge(Vector2 p, Color col, float size, int level, bool label)
        {
            if (!Painting) return;
            Draw(Around(p, size * 1.35f), Disc, new Color(col.r, col.g, col.b, 0.25f + 0.1f * Mathf.Sin(Time.unscaledTime * 4f)));
            Badge(p, col, size, "skull");
            if (label) LevelTag(p, size, level, col);
        }

        public static void CorruptAltarBadge(Vector2 p, float size, string label = null)
        {
            if (!Painting) return;
            Draw(Around(p, size * 1.5f), Disc, new Color(CorruptPurple.r, CorruptPurple.g, CorruptPurple.b, 0.2f + 0.08f * Mathf.Sin(Time.unscaledTime * 2.5f)));
            Badge(p, CorruptPurple, size, "fracture");
            if (label != null) Label(new Vector2(p.x, p.y + size * 0.5f + 10f), label, Mathf.Clamp(Mathf.RoundToInt(size * 0.5f), 11, 15), Color.Lerp(CorruptPurple, Color.white, 0.6f));
        }

        /// <summary>Ponto de corrupção: roxo e pulsando enquanto ativo, apagado depois de limpo; evt = o do evento atual (aro dourado).</summary>
        public static void CorruptPointBadge(Vector2 p, float size, bool active, bool evt)
        {
            if (!Painting) return;
            Color c = active ? CorruptPurple : new Color(0.5f, 0.5f, 0.58f);
            // The gold ring pulses between 1.4 and 1.6 times the badge size, drawn under the
            // badge.
            if (evt) Draw(Around(p, size * (1.5f + 0.1f * Mathf.Sin(Time.unscaledTime * 5f))), Ring, MainGold);
            Badge(p, c, size, "fracture");
        }

        // ------------------------------------------------------------- NPCs
        /// <summary>Glifo e cor do NPC no mapa pelo papel (e pelo nome, para os das missões).</summary>
        public static void NpcKind(string role, string name, out string mark, out Color col)
        {
            // Lowercased so the tests work on any capitalisation, accented letters included. The
            // first matching rule wins; for example "guarda do porto" hits "porto" and gets the
            // anchor before the "guard" test. Roles with no match fall back to "people".
            string r = (role ?? "").ToLowerInvariant();
            if (r.Contains("comida") || r.Contains("bebida") || r.Contains("taverna")) { mark = "chat"; col = VoxelFactory.Hex("ffb040"); }
            else if (r.Contains("música") || r.Contains("bardo")) { mark = "music"; col = VoxelFactory.Hex("ff8fc0"); }
            else if (r.Contains("ferreiro") || r.Contains("forja") || r.Contains("bigorna") || r.Contains("blocos") || r.Contains("obras")) { mark = "hammer"; col = VoxelFactory.Hex("ff9a4a"); }
            else if (r.Contains("runa") || r.Contains("rúnic")) { mark = "rune"; col = VoxelFactory.Hex("b89aff"); }
            else if (r.Contains("barco") || r.Contains("porto") || r.Contains("navio") || r.Contains("barqueir")) { mark = "anchor"; col = VoxelFactory.Hex("8ac8ff"); }
            else if (r.Contains("guilda") || r.Contains("senhor") || r.Contains("lorde") || r.Contains("rei")) { mark = "crown"; col = VoxelFactory.Hex("ffd34d"); }
            else if (r.Contains("loja") || r.Contains("mercad") || r.Contains("venda") || r.Contains("estilista") || r.Contains("armas")) { mark = "bag"; col = VoxelFactory.Hex("7ce08a"); }
            else if (r.Contains("survival") || r.Contains("portal") || r.Contains("viagem")) { mark = "portal"; col = VoxelFactory.Hex("7ae0ff"); }
            else if (r.Contains("missão") || r.Contains("caçador") || r.Contains("guard")) { mark = "quest"; col = MainGold; }
            else { mark = "people"; col = new Color(1f, 0.93f, 0.8f); }
        }

        /// <summary>Selo do NPC: glifo do papel; com missão esperando, o aro toma a cor do cristal de missão.</summary>
        public static void NpcBadge(Vector2 p, string role, string name, float size)
        {
            if (!Painting) return;
            NpcKind(role, name, out string mark, out Color col);
            Color ring = col;
            // Only a quest colour with alpha above 0.05 replaces the ring. A callback can return a
            // transparent colour to keep the role colour.
            if (NpcQuestColor != null && name != null)
            {
                Color q = NpcQuestColor(name);
                if (q.a > 0.05f) ring = q;
            }
            Badge(p, ring, size, mark);
        }

        // ---------------------------------------------------------- setas e marcadores
        /// <summary>Rumo no mapa (graus, 0 = norte/para cima, horário) de uma direção do mundo.</summary>
        public static float Yaw(Vector3 facing) => Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg;

        /// <summary>Seta do jogador girada para yaw; col = null usa o azul do jogador.</summary>
        public static void PlayerArrow(Vector2 p, float yaw, float size, Color? col = null)
        {
            if (!Painting) return;
            Color c = col ?? PlayerBlue;
            // The halo is drawn before rotating, as a disc looks the same at any angle.
            Draw(Around(p, size * 1.1f), Disc, new Color(c.r, c.g, c.b, 0.22f));
            Matrix4x4 m = GUI.matrix;
            GUIUtility.RotateAroundPivot(yaw, p);
            // The step offset is applied before rotation, so the dark copy shifts along the
            // arrow's own axis and turns with it.
            if (Voxel) Draw(new Rect(p.x - size * 0.5f, p.y - size * 0.5f + size * 0.1f, size, size), Arrow, new Color(c.r * 0.3f, c.g * 0.3f, c.b * 0.3f));
            // Three nested arrows: an ink outline at 1.1, the colour at 0.86 and a core blended
            // 60% toward white at 0.4.
            Draw(Around(p, size * 1.1f), Arrow, Ink);
            Draw(Around(p, size * 0.86f), Arrow, c);
            Draw(Around(p, size * 0.4f), Arrow, Color.Lerp(c, Color.white, 0.6f));
            GUI.matrix = m;
        }

        /// <summary>Seta grande de rota de barco sobre o mar.</summary>
        public static void SeaArrow(Vector2 p, float yaw, float size, bool hover)
        {
            if (!Painting) return;
            Color c = hover ? Color.white : VoxelFactory.Hex("ffe08a");
            // Hover scales by 1.12, and a 4% pulse runs on top of it.
            float s = size * (hover ? 1.12f : 1f) * (1f + 0.04f * Mathf.Sin(Time.unscaledTime * 3f));
            Matrix4x4 m = GUI.matrix;
            GUIUtility.RotateAroundPivot(yaw, p);
            // The shadow is offset 2 pixels in the rotated frame, so it follows the arrow's
            // heading.
            Draw(Around(p + new Vector2(0f, 2f), s * 1.08f), Arrow, new Color(0f, 0f, 0f, 0.45f));
            Draw(Around(p, s), Arrow, c);
            Draw(Around(p, s * 0.5f), Arrow, VoxelFactory.Hex("3a7ab8"));
            GUI.matrix = m;
        }

        /// <summary>Marcador da missão principal: losango dourado com "!".</summary>
        public static void MainQuestMarker(Vector2 p, float size)
        {
            if (!Painting) return;
            // Bobs up and down by 6% of the size; the whole marker moves with q.
            float bob = Mathf.Sin(Time.unscaledTime * 3f) * size * 0.06f;
            Vector2 q = new Vector2(p.x, p.y + bob);
            Draw(Around(q, size * 1.5f), Disc, new Color(MainGold.r, MainGold.g, MainGold.b, 0.22f));
            // The voxel step is a dark brown diamond slightly larger than the gold one, 12% lower.
            if (Voxel) Draw(new Rect(q.x - size * 0.55f, q.y - size * 0.55f + size * 0.12f, size * 1.1f, size * 1.1f), Diamond, new Color(0.35f, 0.25f, 0.05f));
            Draw(Around(q, size * 1.15f), Diamond, Ink);
            Draw(Around(q, size), Diamond, MainGold);
            // The glyph is drawn in dark brown so it reads against the gold fill.
            Glyph(Around(q, size * 0.6f), "quest", new Color(0.2f, 0.12f, 0.02f));
        }

        /// <summary>Marcador de missão secundária, na cor de SideColor.</summary>
        public static void SideQuestMarker(Vector2 p, float size)
        {
            if (!Painting) return;
            // SideColor is read at draw time, so callers set it just before each marker to use the
            // quest giver's colour.
            Color c = SideColor;
            if (Voxel) Draw(new Rect(p.x - size * 0.5f, p.y - size * 0.5f + size * 0.12f, size, size), Disc, new Color(c.r * 0.3f, c.g * 0.3f, c.b * 0.3f));
            Draw(Around(p, size * 1.1f), Disc, Ink);
            Draw(Around(p, size * 0.9f), Disc, c);
            Glyph(Around(p, size * 0.55f), "quest", Color.white);
        }
    }
}
