/*
 * Builds 32x32 point-filtered pixel-art textures for ore and wood per material index and draws
 * them with IMGUI. OreTex and WoodTex paint a color array with a transparent background, and
 * Finish adds a one-pixel dark outline and uploads the result. Ore and Wood fill their caches
 * lazily and rebuild the whole array whenever Materials.Count differs from its length. Draw and
 * DrawHi paint only during Repaint and restore GUI.color afterwards. DrawHi sets the icon on a
 * shared disc that Disc builds once, and GlowOf supplies the halo color that Draw expects.
 */
using UnityEngine;

namespace SelvaNex
{
    // Ícones 2D de 32x32 desenhados em píxel-art com polimento: contorno escuro de
    // 1px (como a arte da interface) e iluminação de cima usada pelo restante do
    // jogo. Aqui ficam o ícone de minério e o de madeira.
    public static class ResIcons
    {
        /// <summary>
        /// Pixels are indexed y * S + x. Because SetPixels fills rows bottom to top, y = 0 is the
        /// bottom row, so larger y draws higher in the icon.
        /// </summary>
        private const int S = 32;
        /// <summary>
        /// These caches are indexed by material id and hold one texture per id once it has been
        /// requested.
        /// </summary>
        private static Texture2D[] ore, wood;

        private static Color Ink { get { return new Color(0.05f, 0.04f, 0.08f, 1f); } }

        // Desenha o recorte pintado no tom do material e fecha tudo num contorno
        // escuro de 1px que acompanha o formato (3x3 em volta de cada pixel).
        private static Texture2D Finish(Color[] px, string name)
        {
            var o = new Color[S * S];
            for (int y = 0; y < S; y++) for (int x = 0; x < S; x++)
            {
                int i = y * S + x;
                // Pixels with any alpha above 0.01 are copied unchanged, so the 0.25-alpha shadow
                // row in WoodTex survives. Only fully transparent pixels can become outline.
                if (px[i].a > 0.01f) { o[i] = px[i]; continue; }
                bool edge = false;
                for (int dy = -1; dy <= 1 && !edge; dy++)
                    for (int dx = -1; dx <= 1 && !edge; dx++)
                    {
                        int cx = x + dx, cy = y + dy;
                        // A neighbour must have alpha above 0.3 to produce an outline, so the
                        // faint shadow row gets no ink around it. Neighbours outside the grid
                        // count as empty.
                        if (cx >= 0 && cy >= 0 && cx < S && cy < S && px[cy * S + cx].a > 0.3f) edge = true;
                    }
                o[i] = edge ? Ink : new Color(0, 0, 0, 0);
            }
            var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.HideAndDontSave;
            tex.name = name;
            // Apply(false, true) skips mipmaps and marks the texture non-readable, so its pixels
            // cannot be changed after this call.
            tex.SetPixels(o); tex.Apply(false, true);
            return tex;
        }

        // Ruído determinístico que dá textura à pedra.
        private static float H(int x, int y, int s)
        {
            // Integer multiplications wrap around, and the uint casts make the shifts logical
            // rather than sign-extending. The low 16 bits are mapped to the range 0 to 1.
            int h = x * 374761393 + y * 668265263 + s * 1442695041;
            h = (h ^ (int)((uint)h >> 13)) * 1274126177;
            return ((h ^ (int)((uint)h >> 16)) & 0xffff) / 65535f;
        }

        // Pedra iluminada de cima com cristais do mineral.
        private static Texture2D OreTex(int m)
        {
            Color c = Materials.Colors[Mathf.Clamp(m, 0, Materials.Count - 1)];
            Color lit = Color.Lerp(c, Color.white, 0.5f), deep = Color.Lerp(c, Color.black, 0.3f);
            var px = new Color[S * S];
            // Draws a crystal upward from row by for len rows. The half-width stays w until t =
            // 0.55 and then tapers to 0. For w = 2 and len = 15, the row 12 above by has t = 0.8,
            // so half = round(2 * 0.444) = 1. The left side is lit, the centre column is mid-tone
            // and the right side is dark.
            System.Action<int, int, int, int> crys = (bx, by, w, len) =>
            {
                for (int y = by; y < by + len && y < S; y++)
                {
                    float t = (y - by) / (float)len;
                    int half = Mathf.Max(0, Mathf.RoundToInt(w * (1f - Mathf.Max(0f, t - 0.55f) / 0.45f)));
                    for (int x = bx - half; x <= bx + half; x++)
                    {
                        if (x < 0 || x >= S) continue;
                        Color col = x < bx ? lit : (x == bx ? Color.Lerp(c, lit, 0.5f) : deep);
                        // The top fifth of each crystal is painted near-white, which overrides the
                        // side shading.
                        if (t > 0.8f) col = Color.Lerp(lit, Color.white, 0.5f);
                        px[y * S + x] = col;
                    }
                }
            };
            for (int y = 0; y < S; y++) for (int x = 0; x < S; x++)
            {
                // Rock fills an ellipse centred at (16, 11) with radii 12.5 by 8.5. Rows below 3
                // are skipped, which gives it a flat base.
                float u = (x + 0.5f - 16f) / 12.5f, v = (y + 0.5f - 11f) / 8.5f;
                if (u * u + v * v > 1f || y < 3) continue;
                // Shading rises from dark at y = 4 to light at y = 18, which keeps the lighting
                // from above.
                float sh = Mathf.Clamp01((y - 4f) / 14f);
                Color rock = Color.Lerp(new Color(0.30f, 0.29f, 0.34f), new Color(0.56f, 0.54f, 0.60f), sh);
                if (x < 14 && y > 12) rock = Color.Lerp(rock, Color.white, 0.12f);
                // The noise scales each rock pixel by a factor between 0.92 and 1.08.
                float n = 0.92f + 0.16f * H(x, y, 3);
                px[y * S + x] = new Color(rock.r * n, rock.g * n, rock.b * n, 1f);
            }
            // The crystals are drawn after the rock, so they overwrite it.
            crys(17, 12, 2, 15);                 // cristal central
            crys(11, 11, 1, 10); crys(22, 10, 1, 8);
            // Focos de brilho do mineral (cor cheia).
            int[] d = { 8, 8, 13, 6, 20, 7, 24, 11, 10, 13 };
            // The array d holds x,y pairs. Each pair recolours a 2x2 block only where a pixel is
            // already opaque, so highlights never spill outside the rock.
            for (int i = 0; i + 1 < d.Length; i += 2)
                for (int dy = 0; dy < 2; dy++) for (int dx = 0; dx < 2; dx++)
                {
                    int cx = d[i] + dx, cy = d[i + 1] + dy;
                    if (px[cy * S + cx].a > 0f) px[cy * S + cx] = ((cx + cy) % 2 == 0 ? c : lit);
                }
            // The spark overwrites the pixel at x 16, y 25, which falls inside the tip of the
            // central crystal.
            px[25 * S + 16] = Color.white;       // faísca
            return Finish(px, "OreMapIcon_" + m);
        }

        // Cor da folhagem usada também no corte transversal da árvore cortada.
        private static Color LeafOf(int m)
        {
            // Ids 23 to 27 have their own foliage colors, and every other id falls back to the
            // default green.
            switch (m)
            {
                case 23: return VoxelFactory.Hex("2e6a3a");
                case 24: return VoxelFactory.Hex("5a3a7a");
                case 25: return VoxelFactory.Hex("7ae8d0");
                case 26: return VoxelFactory.Hex("5fbf4a");
                case 27: return VoxelFactory.Hex("ff7a2a");
                default: return VoxelFactory.Hex("4f9a44");
            }
        }

        // Árvore da espécie: copa em blocos e tronco sobre uma sombra no chão.
        private static Texture2D WoodTex(int m)
        {
            Color bark = Color.Lerp(Materials.Colors[Mathf.Clamp(m, 0, Materials.Count - 1)], Color.black, 0.15f);
            Color barkL = Color.Lerp(bark, Color.white, 0.25f);
            Color leaf = LeafOf(m), leafL = Color.Lerp(leaf, Color.white, 0.3f), leafD = Color.Lerp(leaf, Color.black, 0.3f);
            var px = new Color[S * S];
            // P discards out-of-grid writes, so shapes may safely extend past the edges.
            System.Action<int, int, Color> P = (x, y, c) => { if (x >= 0 && y >= 0 && x < S && y < S) px[y * S + x] = c; };
            System.Action<float, float, float> ball = (bx, by, rad) =>
            {
                for (int y = Mathf.FloorToInt(by - rad); y <= Mathf.CeilToInt(by + rad); y++)
                    for (int x = Mathf.FloorToInt(bx - rad); x <= Mathf.CeilToInt(bx + rad); x++)
                    {
                        float dx = x + 0.5f - bx, dy = y + 0.5f - by;
                        if (dx * dx + dy * dy > rad * rad) continue;
                        // The value l grows toward the upper left, so the upper-left part of each
                        // ball uses leafL and the lower-right part uses leafD.
                        float l = (-dx + dy) / rad;
                        P(x, y, l > 0.45f ? leafL : (l < -0.5f ? leafD : leaf));
                    }
            };
            // Sombra e base do tronco.
            for (int x = 10; x <= 21; x++) P(x, 2, new Color(0, 0, 0, 0.25f));
            // Trunk height is 18 rows for id 26, 8 rows for id 23 and 11 rows otherwise.
            int h = m == 26 ? 18 : (m == 23 ? 8 : 11);
            for (int y = 3; y < 3 + h; y++)
                for (int x = 14; x <= 17; x++)
                {
                    // The lean uses integer division. Rows 3 to 10 stay straight, row 11 shifts by
                    // 1, and row 20 shifts by 289 / 60 = 4, which brings the trunk toward the
                    // canopy centre at x 21.
                    int lean = m == 26 ? ((y - 3) * (y - 3) / 60) : 0;
                    P(x + lean, y, x == 14 ? barkL : bark);
                }
            if (m == 23)
            {
                // Draws three stacked triangular tiers starting at y 9, 15 and 21, with base
                // half-widths 11, 8 and 5. Each tier tapers over 8 rows, and higher tiers
                // overwrite the lower ones.
                for (int k = 0; k < 3; k++)
                {
                    int y0 = 9 + k * 6, r = 11 - k * 3;
                    for (int y = y0; y < y0 + 8; y++)
                    {
                        int half = Mathf.RoundToInt(r * (1f - (y - y0) / 8f));
                        for (int x = 16 - half; x <= 16 + half; x++)
                            P(x, y, x < 16 ? leafL : (x == 16 ? leaf : leafD));
                    }
                }
                P(16, 29, Color.white);
            }
            else if (m == 26)
            {
                // Copa espalhada no topo, pendendo rala para baixo.
                int cx = 21, cy = 21;
                // Six arms of 9 pixels spread from (21, 21). Vertical spread is squashed by 0.6,
                // and each arm droops by k*k/14, which is 5 pixels at k = 9. Each pixel has a dark
                // pixel drawn under it.
                for (int i = 0; i < 6; i++)
                {
                    float a = i / 6f * Mathf.PI * 2f + 0.25f;
                    for (int k = 1; k <= 9; k++)
                    {
                        int x = cx + Mathf.RoundToInt(Mathf.Cos(a) * k);
                        int y = cy + Mathf.RoundToInt(Mathf.Sin(a) * k * 0.6f) - k * k / 14;
                        P(x, y, k < 4 ? leafL : leaf);
                        P(x, y - 1, leafD);
                    }
                }
                P(cx - 1, cy - 2, VoxelFactory.Hex("6a4a2a")); P(cx + 1, cy - 2, VoxelFactory.Hex("6a4a2a"));
            }
            else
            {
                // Every id other than 23 and 26 gets three overlapping balls, plus a few accent
                // pixels for ids 22, 25 and 27.
                ball(11, 17, 6f); ball(21, 17, 6f); ball(16, 22, 7.5f);
                if (m == 27) { P(12, 20, VoxelFactory.Hex("fff0a0")); P(20, 24, VoxelFactory.Hex("fff0a0")); P(17, 16, VoxelFactory.Hex("ffd060")); }
                if (m == 25) { P(11, 21, Color.white); P(21, 19, Color.white); P(16, 26, VoxelFactory.Hex("bff4ff")); }
                if (m == 22) { P(10, 14, VoxelFactory.Hex("8a5a2a")); P(22, 15, VoxelFactory.Hex("8a5a2a")); }
            }
            return Finish(px, "WoodMapIcon_" + m);
        }

        public static Texture2D Ore(int m)
        {
            // If Materials.Count changes, the cache is replaced by an empty array, so every icon
            // is regenerated on its next request.
            if (ore == null || ore.Length != Materials.Count) ore = new Texture2D[Materials.Count];
            // Out-of-range ids return null, and Draw and DrawHi then draw nothing.
            if (m < 0 || m >= ore.Length) return null;
            return ore[m] != null ? ore[m] : (ore[m] = OreTex(m));
        }

        public static Texture2D Wood(int m)
        {
            if (wood == null || wood.Length != Materials.Count) wood = new Texture2D[Materials.Count];
            if (m < 0 || m >= wood.Length) return null;
            return wood[m] != null ? wood[m] : (wood[m] = WoodTex(m));
        }

        // Desenho já escalado pela GUI para um quadrado de "size" na posição p.
        public static void Draw(Vector2 p, Texture2D tex, float size, bool depleted, Color glow)
        {
            // Non-Repaint events such as Layout or input draw nothing.
            if (tex == null || Event.current.type != EventType.Repaint) return;
            var prev = GUI.color;
            // The glow square is 1.6 times the size and centred on p. A glow with zero alpha, as
            // GlowOf returns for ordinary materials, is skipped.
            if (!depleted && glow.a > 0f) Gui.RadialGlow(new Rect(p.x - size * 0.8f, p.y - size * 0.8f, size * 1.6f, size * 1.6f), glow);
            GUI.color = depleted ? new Color(0.55f, 0.55f, 0.6f, 0.42f) : prev;
            // The icon is raised by 0.12 of its size. For size 40, it spans p.y - 24.8 to p.y +
            // 15.2.
            GUI.DrawTexture(new Rect(p.x - size * 0.5f, p.y - size * 0.62f, size, size), tex);
            GUI.color = prev;
        }

        // Cor da folhagem exposta no corte transversal da árvore.
        public static Color LeafCol(int m) { return LeafOf(m); }

        private static Texture2D disc;

        // Disco escuro com anel claro na borda, tingido pela cor da GUI.
        private static Texture2D Disc()
        {
            // The disc is built on the first call and stored before its pixels are filled.
            if (disc != null) return disc;
            var t = new Texture2D(48, 48, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            t.hideFlags = HideFlags.HideAndDontSave;
            disc = t;
            for (int y = 0; y < 48; y++) for (int x = 0; x < 48; x++)
            {
                // Here u and v run from -1 to 1, and d is the distance from the centre. Inside
                // 0.82 the disc is dark at alpha 0.738, from 0.82 to 1 it is a white ring at full
                // alpha, and beyond that it is transparent.
                float u = (x + 0.5f) / 24f - 1f, v = (y + 0.5f) / 24f - 1f;
                float d = Mathf.Sqrt(u * u + v * v);
                float fill = d > 1f ? 0f : (d > 0.82f ? 1f : 0.82f);
                float ring = d > 0.82f && d <= 1f ? 1f : 0f;
                t.SetPixel(x, y, ring > 0f ? new Color(1, 1, 1, fill)
                                           : new Color(0.10f, 0.10f, 0.12f, fill * 0.9f));
            }
            t.Apply();
            return t;
        }

        // Ícone realçado sobre uma placa redonda tingida na cor do recurso.
        public static void DrawHi(Vector2 p, Texture2D tex, float size, bool depleted, Color col)
        {
            if (tex == null || Event.current.type != EventType.Repaint) return;
            var prev = GUI.color;
            float w = size * 0.92f; // placa um pouco maior que o ícone
            if (!depleted) Gui.RadialGlow(new Rect(p.x - size * 0.95f, p.y - size * 0.95f, size * 1.9f, size * 1.9f),
                new Color(col.r, col.g, col.b, 0.32f));
            // The plate tint is the resource color moved 20% toward white. Because the ring is
            // white, it shows this tint fully.
            GUI.color = depleted ? new Color(0.5f, 0.5f, 0.55f, 0.45f)
                : new Color(Mathf.Lerp(col.r, 1f, 0.2f), Mathf.Lerp(col.g, 1f, 0.2f), Mathf.Lerp(col.b, 1f, 0.2f), 0.95f);
            GUI.DrawTexture(new Rect(p.x - w / 2, p.y - w / 2, w, w), Disc());
            GUI.color = depleted ? new Color(0.6f, 0.6f, 0.65f, 0.45f) : prev;
            float s = size * 0.86f;
            // The icon is 0.86 of the size, slightly smaller than the 0.92 plate, and raised by
            // 0.06 of its size.
            GUI.DrawTexture(new Rect(p.x - s / 2, p.y - s * 0.56f, s, s), tex);
            GUI.color = prev;
        }

        // Brilho do placar conforme a raridade: dois materiais especiais têm halo
        // fixo, e os minerais de nível 4 para cima ganham um halo da própria cor.
        public static Color GlowOf(int m)
        {
            // Ids 25 and 27 get fixed halos before any ore check.
            if (m == 25) return new Color(0.48f, 0.85f, 1f, 0.40f);
            if (m == 27) return new Color(1f, 0.48f, 0.16f, 0.40f);
            if (m >= 0 && m < Materials.Count && Materials.IsOre(m) && Materials.Tier[m] >= 4)
            {
                var c = Materials.Colors[m];
                c.a = 0.32f;
                return c;
            }
            // A fully transparent result means no halo.
            return new Color(0, 0, 0, 0);
        }
    }
}
