/*
 * Holds the fixed catalog of Epic accessories and the logic around it. Account ownership is kept
 * as "epic:i" strings in the current profile's unlocks. Achievements are checked against the
 * current world save. Each CharacterLook slot stores the worn index plus one, so zero means empty.
 * Apply attaches an EpicFx to a freshly built model only when some slot is filled. The rest lazily
 * builds and caches shared resources for EpicFx: two materials, procedural sprites for glows,
 * rings, flames and 5x5 glyphs, and wing membrane and vein sprites drawn in the same local space
 * as the Elbow, Wrist and Tips skeleton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Acessórios Épicos: catálogo, posse (desbloqueios da conta), o que o visual veste e os
    /// sprites/materiais que EpicFx usa. O visual guarda índice + 1 em CharacterLook.epic* (0 = nada).
    /// </summary>
    public static class EpicGear
    {
        public static readonly Color EpicColor = VoxelFactory.Hex("c77dff");

        // estilos seguem EpicFx: asas 0 roxa / 1 rubra; coroa 0 flores / 1 gelo / 2 vazio;
        // anel 0 runas / 1 elementos / 2 solar / 3 vazio; aura 0 azul / 1 solar / 2 lilás / 3 vazio
        public static readonly EpicDef[] All =
        {
            new EpicDef { name = "Asas do Crepúsculo", slot = EpicSlot.Back, style = 0, unlock = "derrote o Colosso Primordial",
                desc = "Asas de membrana violeta com veias de energia. Com a Montaria Voadora, levam você pelos céus." },
            new EpicDef { name = "Asas do Dragão Rubro", slot = EpicSlot.Back, style = 1, unlock = "vença o Nível de Ruptura 10",
                desc = "Asas de couro rubro com veias em brasa, arrancadas da própria Ruptura." },
            new EpicDef { name = "Coroa de Flores Eternas", slot = EpicSlot.Head, style = 0, price = 25000,
                desc = "Um aro de ouro que flutua sobre a cabeça, com flores que nunca murcham." },
            new EpicDef { name = "Coroa de Gelo Eterno", slot = EpicSlot.Head, style = 1, unlock = "chegue ao nível 50",
                desc = "Espinhos de gelo translúcido girando devagar sobre a cabeça." },
            new EpicDef { name = "Coroa do Vazio", slot = EpicSlot.Head, style = 2, dimensional = true, unlock = "cai dos chefes da Corrupção Dimensional",
                desc = "Cristais roxos tortos em volta de uma pérola que pulsa com a Ruptura." },
            new EpicDef { name = "Anel Rúnico", slot = EpicSlot.Body, style = 0, price = 30000,
                desc = "Um anel de runas ciano gira em volta da cintura." },
            new EpicDef { name = "Anel dos Elementos", slot = EpicSlot.Body, style = 1, unlock = "derrote 100 chefes",
                desc = "Cinco runas elementais maiores orbitam o corpo, cada uma com seu brilho." },
            new EpicDef { name = "Anel Solar", slot = EpicSlot.Body, style = 2, price = 60000,
                desc = "Dois anéis, ouro e violeta, girando em sentidos opostos." },
            new EpicDef { name = "Anel do Vazio", slot = EpicSlot.Body, style = 3, dimensional = true, unlock = "cai dos chefes da Corrupção Dimensional",
                desc = "Dois anéis de glifos do Vazio, violeta e anil." },
            new EpicDef { name = "Aura Glacial", slot = EpicSlot.Feet, style = 0, price = 20000,
                desc = "Chamas azuis sobem do chão em volta dos pés." },
            new EpicDef { name = "Aura Solar", slot = EpicSlot.Feet, style = 1, unlock = "conclua a Missão Épica O Chamado da Ruptura",
                desc = "Chamas douradas e laranja e orbes de luz em volta do corpo." },
            new EpicDef { name = "Aura Lilás", slot = EpicSlot.Feet, style = 2, price = 40000,
                desc = "Chamas lilás e rosa com orbes que orbitam devagar." },
            new EpicDef { name = "Aura do Vazio", slot = EpicSlot.Feet, style = 3, dimensional = true, unlock = "cai dos chefes da Corrupção Dimensional",
                desc = "Chamas violeta e anil do outro lado da Ruptura." },
        };

        // conquistas: índice em All → condição no save atual
        static readonly Dictionary<int, Func<WorldSave, bool>> Earned = new Dictionary<int, Func<WorldSave, bool>>
        {
            { 0, s => s.colossi >= 1 },
            { 1, s => s.ruptureBest >= 10 },
            { 3, s => s.level >= 50 },
            { 6, s => s.bossKills >= 100 },
            { 10, s => s.epicQuest >= 2 },
        };

        // ---------- posse ----------
        static string Key(int i) => "epic:" + i;

        public static bool Owned(int i)
        {
            // Out-of-range indices are never owned, even for a GM. A GM owns every valid index
            // without needing a profile at all.
            if (i < 0 || i >= All.Length) return false;
            if (WorldNet.IsGM) return true;
            var pr = Profile.Current;
            // Ownership is only the presence of the "epic:i" key, so a missing profile or a null
            // unlocks list reads as not owned.
            return pr != null && pr.unlocks != null && pr.unlocks.Contains(Key(i));
        }

        public static void Unlock(int i)
        {
            if (i < 0 || i >= All.Length) return;
            var pr = Profile.Current;
            if (pr == null) return;
            // The list is created on demand, so the first unlock also works on a profile that
            // never had one.
            if (pr.unlocks == null) pr.unlocks = new List<string>();
            // Keys already held return before Profile.Save, so repeated calls neither duplicate
            // the entry nor save again.
            if (pr.unlocks.Contains(Key(i))) return;
            pr.unlocks.Add(Key(i));
            Profile.Save();
        }

        /// <summary>Libera o que o save já conquistou; devolve o primeiro liberado agora, ou -1.</summary>
        public static int CheckEarned()
        {
            WorldSave s = WorldSave.Current;
            if (s == null) return -1;
            int first = -1;
            // Dictionary enumeration order decides which key counts as first. Example: a save at
            // level 50 with 100 boss kills, owning neither key, unlocks both 3 and 6 and returns
            // whichever the dictionary yields first.
            foreach (var kv in Earned)
            {
                var pr = Profile.Current;
                // Ownership is tested on the profile directly rather than through Owned, so a GM,
                // for whom Owned is true for every index, still gets the real keys written.
                bool had = pr != null && pr.unlocks != null && pr.unlocks.Contains(Key(kv.Key));
                // Held items and unmet conditions are skipped, so each call only reports newly
                // earned ones. Catalog entries with no key in Earned are never granted here.
                if (had || !kv.Value(s)) continue;
                Unlock(kv.Key);
                if (first < 0) first = kv.Key;
            }
            return first;
        }

        // ---------- o que está vestido ----------
        public static int Worn(CharacterLook l, EpicSlot slot)
        {
            // Returns -1 for no look, an empty slot (stored 0) or EpicSlot.None. Otherwise it
            // returns the stored value minus one, e.g. epicBody = 8 reads back as index 7, Anel
            // Solar.
            if (l == null) return -1;
            switch (slot)
            {
                case EpicSlot.Head: return l.epicHead - 1;
                case EpicSlot.Body: return l.epicBody - 1;
                case EpicSlot.Feet: return l.epicFeet - 1;
                case EpicSlot.Back: return l.epicBack - 1;
                default: return -1;
            }
        }

        /// <summary>Veste o item i no lugar (i = -1 tira o que estiver lá).</summary>
        public static void Wear(CharacterLook l, int i, EpicSlot slot)
        {
            if (l == null) return;
            // Any index outside All, including -1, becomes 0, so the slot is cleared; e.g. i = 7
            // on Body stores 8. EpicSlot.None matches no case and leaves the look unchanged.
            int v = i >= 0 && i < All.Length ? i + 1 : 0;
            switch (slot)
            {
                case EpicSlot.Head: l.epicHead = v; break;
                case EpicSlot.Body: l.epicBody = v; break;
                case EpicSlot.Feet: l.epicFeet = v; break;
                case EpicSlot.Back: l.epicBack = v; break;
            }
        }

        public static string SlotName(EpicSlot slot)
        {
            // EpicSlot.None and any unlisted value fall back to the generic label.
            switch (slot)
            {
                case EpicSlot.Head: return "Cabeça";
                case EpicSlot.Body: return "Corpo";
                case EpicSlot.Feet: return "Pés";
                case EpicSlot.Back: return "Costas";
                default: return "Acessório";
            }
        }

        /// <summary>Põe os efeitos dos Épicos vestidos no modelo recém-montado.</summary>
        public static void Apply(CharacterModel m, CharacterLook look)
        {
            if (m == null || m.root == null || look == null) return;
            // With every slot empty no EpicFx component is added, so looks without Epics carry no
            // extra component.
            if (Worn(look, EpicSlot.Back) < 0 && Worn(look, EpicSlot.Head) < 0 && Worn(look, EpicSlot.Body) < 0 && Worn(look, EpicSlot.Feet) < 0) return;
            // The component goes on the model root and Build receives both the model and the look,
            // so the root must already exist when Apply runs.
            var fx = m.root.gameObject.AddComponent<EpicFx>();
            fx.Build(m, look);
        }

        // ---------- esqueleto das asas (espaço local da asa: x para fora, y para cima) ----------
        public static readonly Vector2 Elbow = new Vector2(0.55f, 0.35f);
        public static readonly Vector2 Wrist = new Vector2(1.05f, 0.55f);
        /// <summary>
        /// Tips run from the top leading tip down to the lowest trailing one. WingSprite fans
        /// triangles and cuts notches between neighbours in this order, and its vein pass reads
        /// exactly four tips.
        /// </summary>
        public static readonly Vector2[] Tips = { new Vector2(1.6f, 0.3f), new Vector2(1.45f, -0.15f), new Vector2(1.15f, -0.45f), new Vector2(0.75f, -0.55f) };

        // ---------- materiais ----------
        static Material addMat, alphaMat;
        /// <summary>
        /// Both getters go through EnsureMats, so the materials are created on first access rather
        /// than at class load.
        /// </summary>
        public static Material AddMat { get { EnsureMats(); return addMat; } }
        public static Material AlphaMat { get { EnsureMats(); return alphaMat; } }

        static void EnsureMats()
        {
            // If either material is missing, both are rebuilt. Destroyed Unity objects compare
            // equal to null, which also triggers a rebuild.
            if (addMat != null && alphaMat != null) return;
            Shader add = Resources.Load<Shader>("RennemexAdditive");
            Shader alpha = Resources.Load<Shader>("RennemexAlphaParticle");
            // A shader that is not found or not supported on the current GPU falls back to
            // Sprites/Default.
            Shader fallback = Shader.Find("Sprites/Default");
            // Render queues 3012 and 3010 both sit in the transparent range, with additive drawn
            // after alpha-blended. HideAndDontSave keeps the materials out of the hierarchy and
            // out of scene saving.
            addMat = new Material(add != null && add.isSupported ? add : fallback) { renderQueue = 3012, hideFlags = HideFlags.HideAndDontSave };
            alphaMat = new Material(alpha != null && alpha.isSupported ? alpha : fallback) { renderQueue = 3010, hideFlags = HideFlags.HideAndDontSave };
        }

        // ---------- sprites procedurais ----------
        static Sprite soft, ring, wisp;
        /// <summary>
        /// Glyph sprites are cached by clamped glyph number. Wing sprites are cached by style * 2
        /// plus one for the veins variant.
        /// </summary>
        static readonly Dictionary<int, Sprite> glyphs = new Dictionary<int, Sprite>();
        static readonly Dictionary<int, Sprite> wings = new Dictionary<int, Sprite>();

        static Texture2D NewTex(int w, int h)
        {
            // Textures are clamped, bilinear and without mipmaps. Callers that want blocky pixels
            // switch to point filtering afterwards.
            return new Texture2D(w, h, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
        }

        static Sprite Radial(int n, Func<float, float> alphaAt)
        {
            var t = NewTex(n, n);
            float half = n / 2f;
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // u and v map each pixel centre to -1..1 across the texture, so r is 0 at the
                    // centre and 1 at the middle of an edge. Example: pixel 0 of a 64 texture
                    // gives u = (0.5 - 32) / 32 ≈ -0.98. For Ring, alpha peaks at r = 0.9, falls
                    // to half at r = 0.86, and the second factor halves it again at r = 1.
                    float u = (x + 0.5f - half) / half, v = (y + 0.5f - half) / half;
                    // Colour is pure white and only alpha varies, so tint comes from whatever
                    // draws the sprite.
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(alphaAt(Mathf.Sqrt(u * u + v * v)))));
                }
            t.Apply();
            // Pixels per unit equal the texture size, so the sprite is one unit across whatever
            // its resolution.
            return Sprite.Create(t, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
        }

        /// <summary>Brilho redondo e macio, 1 unidade de diâmetro.</summary>
        public static Sprite Soft() { if (soft == null) soft = Radial(64, r => Mathf.Pow(1f - r, 1.8f)); return soft; }
        /// <summary>Anel fino, 1 unidade de diâmetro.</summary>
        public static Sprite Ring() { if (ring == null) ring = Radial(128, r => (1f - Mathf.Abs(r - 0.9f) / 0.08f) * Mathf.Clamp01((1f - r) * 10f + 0.5f)); return ring; }

        /// <summary>Chama em blocos (mais larga embaixo, ponta em cima).</summary>
        public static Sprite Wisp()
        {
            if (wisp != null) return wisp;
            const int w = 16, h = 24;
            var t = NewTex(w, h);
            t.filterMode = FilterMode.Point;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // fy runs from 0 on the bottom row to 1 on the top row.
                    float fy = y / (float)(h - 1);
                    // Half-width shrinks quadratically from 0.45 to 0.05 of the width, so the
                    // flame stays wide most of the way up. At the middle row (y = 12, fy ≈ 0.52)
                    // it is still about 0.34.
                    float half = Mathf.Lerp(0.45f, 0.05f, fy * fy);
                    float dx = Mathf.Abs((x + 0.5f) / w - 0.5f);
                    // Inside the outline, alpha fades from 1 at the base to 0.35 at the tip;
                    // outside it is fully transparent.
                    float a = dx <= half ? Mathf.Lerp(1f, 0.35f, fy) : 0f;
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            t.Apply();
            // The pivot sits at bottom centre, so the flame rises from where it is placed. At 24
            // pixels per unit it is one unit tall and two-thirds of a unit wide.
            wisp = Sprite.Create(t, new Rect(0, 0, w, h), new Vector2(0.5f, 0f), h);
            return wisp;
        }

        // glifos em grade 5x5: 0-7 runas, 8-12 elementos, 13-18 arcanos
        static readonly string[] GlyphPat =
        {
            "..#..|..#..|#####|..#..|..#..", "#...#|.#.#.|..#..|.#.#.|#...#", "#####|#....|###..|#....|#####", "#...#|##..#|#.#.#|#..##|#...#",
            ".###.|#...#|..#..|.#.#.|#...#", "###..|#..#.|###..|#..#.|#...#", "..#..|.#.#.|#...#|.#.#.|..#..", "#.#.#|.###.|..#..|.###.|#.#.#",
            "..#..|.###.|#####|.###.|..#..", "..#..|.#.#.|#...#|#...#|.###.", ".#.#.|#####|.#.#.|#####|.#.#.", "..##.|.##..|##...|.##..|..##.",
            "...#.|..#..|.###.|..#..|.#...", ".###.|#...#|#.#.#|#...#|.###.", "#...#|.###.|.#.#.|.###.|#...#", "..#..|#.#.#|.###.|#.#.#|..#..",
            "#####|#...#|#.#.#|#...#|#####", "..#..|..#..|#.#.#|.#.#.|#...#", ".#.#.|#.#.#|..#..|#.#.#|.#.#.",
        };

        public static Sprite Glyph(int g)
        {
            // Out-of-range numbers clamp to the first or last pattern instead of throwing.
            g = Mathf.Clamp(g, 0, GlyphPat.Length - 1);
            if (glyphs.TryGetValue(g, out var s) && s != null) return s;
            string[] rows = GlyphPat[g].Split('|');
            // Each pattern cell becomes 4x4 pixels, plus a 2-pixel transparent border on each
            // side: 24 pixels square.
            const int px = 4, n = 5 * px + 4;
            var t = NewTex(n, n);
            t.filterMode = FilterMode.Point;
            // Every pixel is first set transparent, so only filled cells show.
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++) t.SetPixel(x, y, new Color(1f, 1f, 1f, 0f));
            for (int r = 0; r < 5; r++)
                for (int c = 0; c < 5; c++)
                {
                    // Only '#' cells are painted; any other character stays empty.
                    if (rows[r][c] != '#') continue;
                    // Pattern rows run top to bottom while texture y runs bottom up, hence n - 3 -
                    // (...). Row 0 lands on y 21 to 18 and row 4 on y 5 to 2; column 0 covers x 2
                    // to 5.
                    for (int yy = 0; yy < px; yy++) for (int xx = 0; xx < px; xx++)
                            t.SetPixel(2 + c * px + xx, n - 3 - (r * px + yy), Color.white);
                }
            t.Apply();
            s = Sprite.Create(t, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
            glyphs[g] = s;
            return s;
        }

        // distância de p ao segmento ab
        static float SegDist(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            // k is the projection of p onto ab, clamped so points beyond an end measure to that
            // endpoint. The Max keeps a zero-length segment from dividing by zero.
            float k = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(1e-6f, ab.sqrMagnitude));
            return (p - (a + ab * k)).magnitude;
        }

        static bool InTri(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);
            float d2 = (p.x - c.x) * (b.y - c.y) - (b.x - c.x) * (p.y - c.y);
            float d3 = (p.x - a.x) * (c.y - a.y) - (c.x - a.x) * (p.y - a.y);
            // p counts as inside when the three edge tests never disagree in sign. Zeros agree
            // with either sign, so points on an edge or vertex are inside, whatever the triangle's
            // winding.
            bool neg = d1 < 0 || d2 < 0 || d3 < 0, pos = d1 > 0 || d2 > 0 || d3 > 0;
            return !(neg && pos);
        }

        /// <summary>
        /// Membrana da asa (veins = false) ou as veias que brilham por cima (veins = true), no
        /// mesmo espaço do esqueleto: o pivô do sprite é o ombro.
        /// </summary>
        public static Sprite WingSprite(int style, bool veins)
        {
            int key = style * 2 + (veins ? 1 : 0);
            if (wings.TryGetValue(key, out var s) && s != null) return s;
            const float x0 = 0f, x1 = 1.7f, y0 = -0.7f, y1 = 0.8f;
            const int W = 128;
            // H keeps pixels square: 128 × 1.5 / 1.7 rounds to 113, and ppu is about 75.3 pixels
            // per wing unit.
            int H = Mathf.RoundToInt(W * (y1 - y0) / (x1 - x0));
            float ppu = W / (x1 - x0);
            // Style 0 gets the violet colours; every other style uses the red set.
            Color skin = style == 0 ? new Color(0.42f, 0.26f, 0.62f, 0.88f) : new Color(0.55f, 0.12f, 0.08f, 0.9f);
            Color edge = style == 0 ? new Color(0.22f, 0.12f, 0.36f, 0.95f) : new Color(0.3f, 0.05f, 0.04f, 0.95f);
            Color vein = style == 0 ? new Color(0.8f, 0.55f, 1f, 1f) : new Color(1f, 0.62f, 0.22f, 1f);
            var t = NewTex(W, H);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    // Each pixel centre is converted to wing space, where the shoulder is the
                    // origin.
                    Vector2 p = new Vector2(x0 + (x + 0.5f) / ppu, y0 + (y + 0.5f) / ppu);
                    // The membrane is a fan of triangles from the shoulder: shoulder-elbow-wrist,
                    // shoulder-wrist-each tip, and shoulder with each pair of neighbouring tips.
                    // The loop stops at the first triangle that contains p.
                    bool inside = InTri(p, Vector2.zero, Elbow, Wrist);
                    for (int k = 0; k < Tips.Length && !inside; k++)
                    {
                        inside = InTri(p, Vector2.zero, Wrist, Tips[k]);
                        if (!inside && k + 1 < Tips.Length) inside = InTri(p, Vector2.zero, Tips[k], Tips[k + 1]);
                    }
                    // borda de fuga recortada: um entalhe redondo entre cada par de pontas
                    for (int k = 0; k + 1 < Tips.Length && inside; k++)
                    {
                        // Example: tips 0 and 1 are about 0.47 apart, so a circle of radius about
                        // 0.17 around their midpoint is cut away.
                        Vector2 mid = (Tips[k] + Tips[k + 1]) * 0.5f;
                        float rad = (Tips[k] - Tips[k + 1]).magnitude * 0.35f;
                        if ((p - mid).magnitude < rad) inside = false;
                    }
                    Color c = new Color(0f, 0f, 0f, 0f);
                    if (inside)
                    {
                        // The membrane shades from skin to edge colour with distance from the
                        // shoulder, reaching the edge colour at 1.7 units.
                        if (!veins) c = Color.Lerp(skin, edge, Mathf.Clamp01(p.magnitude / 1.7f));
                        else
                        {
                            // Veins are five bones: wrist to each tip, plus elbow to the last tip.
                            // Alpha falls linearly to zero 0.035 units from the nearest bone,
                            // about 2.6 pixels here, and veins are drawn only inside the membrane.
                            float d = Mathf.Min(SegDist(p, Wrist, Tips[0]), SegDist(p, Wrist, Tips[1]));
                            d = Mathf.Min(d, Mathf.Min(SegDist(p, Wrist, Tips[2]), SegDist(p, Wrist, Tips[3])));
                            d = Mathf.Min(d, SegDist(p, Elbow, Tips[3]));
                            float a = Mathf.Clamp01(1f - d / 0.035f);
                            c = new Color(vein.r, vein.g, vein.b, a);
                        }
                    }
                    t.SetPixel(x, y, c);
                }
            t.Apply();
            // The pivot is the origin's place in the box, (0, 0.7 / 1.5 ≈ 0.47), so it falls on
            // the shoulder and skeleton coordinates match sprite units.
            s = Sprite.Create(t, new Rect(0, 0, W, H), new Vector2((0f - x0) / (x1 - x0), (0f - y0) / (y1 - y0)), ppu);
            wings[key] = s;
            return s;
        }
    }
}
