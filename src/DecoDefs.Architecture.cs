/*
 * Registers the roof and glazing decoration types and builds the block model for each one.
 * RegisterRoofs and RegisterGlass pass DecoType entries to Add, and each entry's model delegate
 * points at one of the model methods below. A model reads the variant index c.vr and neighboring
 * cells through c.At or c.AtLocal with BuildCore.VType, then passes coordinates on a 16-unit cell
 * grid to o.B, o.W and o.C. Several helpers are shared: TileC and TileShade serve the roof models,
 * Tint serves the tinted glass and panes, and FrameAndGlass is the common body of three window
 * types.
 */
using UnityEngine;

namespace SelvaNex
{
    // ═══════════════════════════ ARQUITETURA — TEMA VITORIANO ════════════════════════
    // Telhados inclinados de 2 níveis, janelas elaboradas e vitrais de catedral.
    public static partial class DecoDefs
    {
        /// <summary>
        /// All five tile roofs use the same tile variant list and cost array, and differ only in
        /// their model. RoofStraight and RoofLow both use RoofSlope, with rises of 2 and 1. The
        /// skylight has its own variant list, and its frame colors are repeated in SkylightModel.
        /// </summary>
        static void RegisterRoofs()
        {
            int[] tc = { 21, 3 };
            Add(new DecoType { id = RoofStraight, name = "Telhado Inclinado", cat = 9, price = 9, tool = 0, hard = 1f, outN = 4, from = "Mestre de Obras ou Bancada de Obras", vars = TileNames, varCols = TileCols, cost = tc, model = (o, c) => RoofSlope(o, c, 2f) });
            Add(new DecoType { id = RoofOuter, name = "Telhado: Canto de Fora", cat = 9, price = 9, tool = 0, hard = 1f, outN = 4, from = "Mestre de Obras ou Bancada de Obras", vars = TileNames, varCols = TileCols, cost = tc, model = (o, c) => RoofCorner(o, c, false) });
            Add(new DecoType { id = RoofInner, name = "Telhado: Canto de Dentro", cat = 9, price = 9, tool = 0, hard = 1f, outN = 4, from = "Mestre de Obras ou Bancada de Obras", vars = TileNames, varCols = TileCols, cost = tc, model = (o, c) => RoofCorner(o, c, true) });
            Add(new DecoType { id = RoofRidge, name = "Cumeeira", cat = 9, price = 9, tool = 0, hard = 1f, outN = 4, from = "Mestre de Obras ou Bancada de Obras", vars = TileNames, varCols = TileCols, cost = tc, model = RoofRidgeModel });
            Add(new DecoType { id = RoofLow, name = "Telhado Baixo", cat = 9, price = 7, tool = 0, hard = 1f, outN = 4, from = "Mestre de Obras ou Bancada de Obras", vars = TileNames, varCols = TileCols, cost = tc, model = (o, c) => RoofSlope(o, c, 1f) });
            Add(new DecoType { id = Skylight, name = "Claraboia", cat = 9, price = 40, tool = 0, hard = 0.8f, from = "Mestre de Obras ou Bancada de Obras", vars = new[] { "Madeira", "Ferro", "Cobre", "Dourada" }, varCols = new[] { "8a6040", "3a3a44", "d8834a", "ffd34d" }, cost = new[] { 20, 2, 14, 1 }, model = SkylightModel });
        }
        /// <summary>
        /// The clamp means a variant index outside TileCols takes the first or last tile color
        /// instead of throwing.
        /// </summary>
        static Color TileC(DecoCtx c) => H(TileCols[Mathf.Clamp(c.vr, 0, TileCols.Length - 1)]);
        static Color TileShade(Color t, int i, int k, DecoCtx c)
        {
            // The second "% 3" and the "+ 3" keep v in 0..2 even when the sum is negative, because
            // C# % keeps the sign. Example: i=0, k=0, x=-1, z=0 gives -5 % 3 = -2, then (-2 + 3) %
            // 3 = 1, which selects the Dk branch.
            int v = ((i * 7 + k * 3 + c.x * 5 + c.z * 11) % 3 + 3) % 3;
            return v == 1 ? Dk(t, 0.08f) : v == 0 ? t : Lt(t, 0.06f);
        }
        static void RoofSlope(DecoOut o, DecoCtx c, float rise)
        {
            Color t = TileC(c);
            bool sc = c.vr == 4, cop = c.vr == 8;
            Color lead = H("");
            // The slope is built from eight rows that are 2 units deep along z. Each row's top is
            // (lvl+1)*rise, so rise 2 reaches 16 at the back and rise 1 reaches 8.
            for (int lvl = 0; lvl < 8; lvl++)
            {
                float top = (lvl + 1) * rise, z0 = lvl * 2f;
                float slotH = sc ? 3f : 2.3f;
                float off = (lvl & 1) == 0 ? 0f : 2f; // fileiras alternadas desencontradas
                int col = 0;
                // Odd rows start at x=-2 and are clipped to the cell. They give pieces 0..2, 2..6,
                // 6..10, 10..14 and 14..16, while even rows give four pieces 4 wide. The col
                // counter advances on every piece, so its value differs between the two row types.
                for (float xo = -off; xo < 16f; xo += 4f, col++)
                {
                    float a = Mathf.Max(0f, xo), b = Mathf.Min(16f, xo + 4f);
                    if (b - a < 0.2f) continue;
                    Color sh = TileShade(t, col, lvl, c);
                    // Only variant 4 takes this path. It uses no 0.12 gap between pieces, a taller
                    // slot, and a per-piece forward extension scaled by 0.9. The seed lvl*16+col
                    // differs for every piece, because col stays below 16.
                    float ov = sc ? Rnd(c, lvl * 16 + col) * 0.9f : 0f; // tamanhos variados
                    // The box runs 2.6 deep from z0 while rows are spaced 2 apart, so each row
                    // overlaps the next by 0.6.
                    o.B(a + (sc ? 0f : 0.12f), top - slotH, z0 - ov, b - (sc ? 0f : 0.12f), top + (sc ? 0.4f : 0f), z0 + 2.6f, sh);
                }
                if (cop) o.B(0.4f, top, z0 + 0.3f, 15.6f, top + 0.7f, z0 + 2.3f, lead); // cumeeira de cobre
                if (sc && (lvl & 1) == 0) o.B(0f, top - 0.3f, z0 + 0.8f, 16f, top + 0.5f, z0 + 1.2f, Dk(t, 0.2f)); // nervura da sarrafo
            }
            // Collision is four steps, each running from k*4 to the back of the cell. With rise 2
            // the heights are 4, 8, 12 and 16; with rise 1 they are 2, 4, 6 and 8.
            for (int k = 0; k < 4; k++) o.C(0f, 0f, k * 4, 16f, (k + 1) * rise * 2f, 16f);
            // platibanda de trás só quando não há telhado atrás
            bool through = IsRoof(BuildCore.VType(c.AtLocal(0, 0, -1))) || IsRoof(BuildCore.VType(c.AtLocal(0, -2, -1)));
            // The back wall is drawn only when neither the local -z neighbor nor the cell at -2
            // vertically behind it is a roof type.
            if (!through)
            {
                o.B(0f, -1.2f, -2f, 16f, rise - 0.2f, 0.6f, TileShade(t, 1, 9, c)); // platibanda de trás
                o.B(0f, -2.2f, -1.6f, 16f, -1.2f, 0.2f, H("")); // cimalha
                // Only variant 8 adds these four pieces. They sit near x = 2, 6, 10 and 14, each
                // shifted by up to 1.5 through Rnd, with seeds 40..43 and 50..53.
                if (cop) for (int f = 0; f < 4; f++)
                {
                    float gx = 2f + f * 4f + Rnd(c, 40 + f) * 1.5f;
                    o.W(gx, -4f + Rnd(c, 50 + f) * 1.5f, -1.4f, gx + 0.8f, -2.2f, -0.6f, new Color(0.85f, 0.95f, 1f, 0.7f), 63);
                }
            }
            // platibandas laterais nos gabletes descobertos
            for (int s = 0; s < 2; s++)
            {
                int dz = s == 0 ? -1 : 1;
                // A side is skipped when the local x neighbor on that side is also a roof. Roofs
                // placed side by side therefore get no strip between them.
                if (IsRoof(BuildCore.VType(c.AtLocal(dz, 0, 0)))) continue;
                // The strip is 1 wide and straddles the cell edge: -0.6..0.4 on the left and
                // 15.6..16.6 on the right. Per row it follows the roof line from top-3.2 to
                // top+0.5.
                float gx = s == 0 ? -0.6f : 15.6f;
                float gw = gx + 1f;
                for (int lvl = 0; lvl < 8; lvl++)
                {
                    float top = (lvl + 1) * rise;
                    o.B(gx, top - 3.2f, lvl * 2f, gw, top + 0.5f, lvl * 2f + 2.2f, H(""));
                }
            }
        }
        static void RoofCorner(DecoOut o, DecoCtx c, bool inner)
        {
            Color t = TileC(c);
            bool cop = c.vr == 8;
            for (int lz = 0; lz < 8; lz++)
            {
                for (int lx = 0; lx < 8; lx++)
                {
                    // The outer corner takes the lower of its two indices and the inner corner
                    // takes the higher. Example: lx=3, lz=6 gives level 3 with top 8 for the outer
                    // corner, and level 6 with top 14 for the inner one.
                    int lvl = inner ? Mathf.Max(lx, lz) : Mathf.Min(lx, lz);
                    float top = (lvl + 1) * 2f;
                    // The diagonal cells form the seam between the two slopes. The inner corner
                    // uses Dk with 0.25 there. The outer corner uses Dk with -0.15 and rises 0.5
                    // higher.
                    bool valley = lx == lz;
                    Color sh = valley ? Dk(t, inner ? 0.25f : -0.15f) : TileShade(t, lx + lz, lvl, c);
                    // Tiles are 2.1 wide on a 2-unit step, so neighbors overlap by 0.1.
                    o.B(lx * 2f, top - 2.3f, lz * 2f, lx * 2f + 2.1f, top + (valley && !inner ? 0.5f : 0f), lz * 2f + 2.1f, sh);
                    if (cop && !valley) o.B(lx * 2f + 0.2f, top, lz * 2f + 0.2f, lx * 2f + 1.8f, top + 0.6f, lz * 2f + 1.8f, H(""));
                }
            }
            // Collision repeats the same min/max rule on a coarser 4-by-4 grid of 4-unit columns,
            // so the tallest column reaches (3+1)*4 = 16.
            for (int lz = 0; lz < 4; lz++)
                for (int lx = 0; lx < 4; lx++)
                {
                    int lvl = inner ? Mathf.Max(lx, lz) : Mathf.Min(lx, lz);
                    o.C(lx * 4, 0f, lz * 4, lx * 4 + 4, (lvl + 1) * 4, lz * 4 + 4);
                }
        }
        static void RoofRidgeModel(DecoOut o, DecoCtx c)
        {
            Color t = TileC(c);
            bool cop = c.vr == 8;
            for (int lz = 0; lz < 8; lz++)
            {
                // Row heights are symmetric about the middle. lz=0 gives 2, lz=3 and lz=4 give 8,
                // and lz=7 gives 2 again.
                float top = (Mathf.Min(lz, 7 - lz) + 1) * 2f;
                int col = 0;
                // Rows use the same alternating 0 and -2 start as RoofSlope, so the tile joints
                // stagger.
                for (float xo = -((lz & 1) == 0 ? 0f : 2f); xo < 16f; xo += 4f, col++)
                {
                    float a = Mathf.Max(0f, xo), b = Mathf.Min(16f, xo + 4f);
                    if (b - a < 0.2f) continue;
                    o.B(a + 0.12f, top - 2.3f, lz * 2f, b - 0.12f, top, lz * 2f + 2.1f, TileShade(t, col, lz, c));
                }
            }
            Color bd = Dk(t, 0.18f); // cumeeira por cima das telhas
            for (int k = 0; k < 4; k++)
            {
                // The ridge cap is split into four segments 3.6 wide with 0.4 gaps. It covers z
                // 5.6..10.4, above the middle rows whose tops are at 8.
                float x0 = k * 4f + 0.2f, x1 = x0 + 3.6f;
                o.B(x0, 7.6f, 5.6f, x1, 9.4f, 10.4f, bd);
                o.B(x0 + 0.2f, 9.4f, 6.6f, x1 - 0.2f, 10.2f, 9.4f, Lt(bd, 0.1f));
                if (cop) o.B(x0, 10.2f, 6f, x1, 11f, 10f, H(""));
            }
            // Collision is a 4-high slab over the whole cell plus a block up to 8 over the middle
            // band z 4..12.
            o.C(0f, 0f, 0f, 16f, 4f, 16f);
            o.C(0f, 4f, 4f, 16f, 8f, 12f);
            for (int s = 0; s < 2; s++)
            {
                // This uses the same gable-side check and strip as RoofSlope, but follows the
                // ridge's rising-then-falling row heights.
                if (IsRoof(BuildCore.VType(c.AtLocal(s == 0 ? -1 : 1, 0, 0)))) continue;
                float gx = s == 0 ? -0.6f : 15.6f;
                for (int lz = 0; lz < 8; lz++)
                {
                    float top = (Mathf.Min(lz, 7 - lz) + 1) * 2f;
                    o.B(gx, top - 3.2f, lz * 2f, gx + 1f, top + 0.5f, lz * 2f + 2.2f, H(""));
                }
            }
        }
        static void SkylightModel(DecoOut o, DecoCtx c)
        {
            Color fr = VarC(c, new[] { "8a6040", "3a3a44", "d8834a", "ffd34d" });
            // The tile rows in front of and behind the opening always use the first TileCols
            // entry, whatever the variant.
            Color t = H(TileCols[0]);
            Color gl = new Color(0.75f, 0.92f, 1f, 0.3f);
            for (int k = 0; k < 8; k++)
            {
                float top = (k + 1) * 2f, z0 = k * 2f;
                // Rows 1..6 hold the opening. The side frames are 2.5 wide and the center bar
                // spans 7.4..8.6, which leaves two glass runs of 2.5..7.4 and 8.6..13.5.
                if (k >= 1 && k <= 6) // abertura de vidro na banda do meio
                {
                    o.B(0f, top - 2.3f, z0, 2.5f, top + 0.6f, z0 + 2.6f, fr);
                    o.B(13.5f, top - 2.3f, z0, 16f, top + 0.6f, z0 + 2.6f, fr);
                    o.B(7.4f, top - 1.4f, z0, 8.6f, top + 0.5f, z0 + 2.6f, fr);
                    o.W(2.5f, top - 1.6f, z0, 7.4f, top - 0.6f, z0 + 2.6f, gl, 63);
                    o.W(8.6f, top - 1.6f, z0, 13.5f, top - 0.6f, z0 + 2.6f, gl, 63);
                    // Row 1 gets an extra bar at its front (z0..z0+1) and row 6 at its back
                    // (z0+1.6..z0+2.6), which closes the opening at both ends.
                    if (k == 1 || k == 6) // peitoril / padieira de cima
                        o.B(2.5f, top - 1.4f, z0 + (k == 1 ? 0f : 1.6f), 13.5f, top + 0.6f, z0 + (k == 1 ? 1f : 2.6f), fr);
                }
                else o.B(0f, top - 2.3f, z0, 16f, top, z0 + 2.6f, TileShade(t, k, k, c));
            }
            // Collision matches RoofSlope with rise 2, with steps 4, 8, 12 and 16 high.
            for (int k = 0; k < 4; k++) o.C(0f, 0f, k * 4, 16f, (k + 1) * 4, 16f);
        }
        // ── VIDRA\u00c7ARIA ─────────────────────────────────────────────────

        static Color Tint(int v)
        {
            v = Mathf.Clamp(v, 0, TintCols.Length - 1);
            // TintA is indexed with the same clamped v, so it must have at least as many entries
            // as TintCols.
            return A(H(TintCols[v]), TintA[v]);
        }

        /// <summary>
        /// Each entry's variant list is matched by the model it names. For example, Pane's seven
        /// variants are mapped to tint indices in PaneModel, and WindowArch's fourth variant is the
        /// vr==3 branch in ArchWindowModel.
        /// </summary>
        static void RegisterGlass()
        {
            Add(new DecoType
            {
                id = GlassTint,
                name = "Vidro Colorido",
                cat = CatGlass,
                price = 12,
                tool = 0,
                hard = 0.5f,
                body = true,
                outN = 2,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = TintNames,
                varCols = TintCols,
                cost = new[] { 20, 1 },
                model = GlassBlockModel
            });
            Add(new DecoType
            {
                id = Stained,
                name = "Vitral",
                cat = CatGlass,
                price = 45,
                tool = 0,
                hard = 0.5f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Rosácea", "Estrela", "Árvore Mãe", "Dragão Celeste", "Losangos", "Sol e Lua", "Flor" },
                varCols = new[] { "5a7aff", "ffd34d", "6fd65a", "5ad0ff", "e84a4a", "ffb040", "ff8fc0" },
                cost = new[] { 20, 2, 26, 1 },
                model = StainedModel
            });
            Add(new DecoType
            {
                id = Pane,
                name = "Vidraça",
                cat = CatGlass,
                price = 6,
                tool = 0,
                hard = 0.4f,
                outN = 4,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Claro", "Fumê", "Azul", "Verde", "Âmbar", "Rosa", "Fosco" },
                varCols = new[] { "dff4ff", "5a6070", "5aa0ff", "6fd68a", "ffb040", "ff8fc0", "f4f8ff" },
                cost = new[] { 20, 1 },
                model = PaneModel
            });
            Add(new DecoType
            {
                id = WindowFramed,
                name = "Janela com Moldura",
                cat = CatGlass,
                price = 30,
                tool = 1,
                hard = 0.7f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Madeira", "Madeira Branca", "Ferro", "Pedra", "Sombria" },
                varCols = new[] { "c08a52", "f4efe4", "3a3a44", "a8a49c", "5a3d2e" },
                cost = new[] { 20, 1, 14, 2 },
                model = WindowModel
            });
            Add(new DecoType
            {
                id = WindowArch,
                name = "Janela em Arco",
                cat = CatGlass,
                price = 45,
                tool = 0,
                hard = 1f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Pedra", "Madeira", "Mármore", "Óculo Redondo" },
                varCols = new[] { "a8a49c", "c08a52", "f2f0ea", "a8a49c" },
                cost = new[] { 20, 1, 10, 2 },
                model = ArchWindowModel
            });
            // WindowShutter is the only entry here with toggle set, and ShutterModel is the only
            // model here that reads c.open.
            Add(new DecoType
            {
                id = WindowShutter,
                name = "Janela com Venezianas",
                cat = CatGlass,
                price = 55,
                tool = 1,
                hard = 0.7f,
                toggle = true,
                toggleWhat = "as venezianas",
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Verde", "Azul", "Vermelha", "Madeira" },
                varCols = new[] { "4a8a5a", "3d6fb5", "b8403a", "8a6040" },
                cost = new[] { 20, 1, 14, 3 },
                model = ShutterModel
            });
            Add(new DecoType
            {
                id = WindowFlower,
                name = "Janela com Floreira",
                cat = CatGlass,
                price = 60,
                tool = 1,
                hard = 0.7f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Flores Vermelhas", "Flores Amarelas", "Flores Roxas", "Flores Brancas", "Flores Mistas" },
                varCols = new[] { "e8402a", "ffd23f", "a060e0", "f4f4f4", "ff8fc0" },
                cost = new[] { 20, 1, 14, 2, 2, 1 },
                model = FlowerWindowModel
            });
            Add(new DecoType
            {
                id = Cathedral,
                name = "Vitral de Catedral",
                cat = CatGlass,
                price = 160,
                tool = 0,
                hard = 1.2f,
                height = 2,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Celeste", "Rubi", "Esmeralda", "Âmbar Real", "Lua Roxa" },
                varCols = new[] { "4a8aff", "e8304a", "3ac870", "ffb030", "9a5aff" },
                cost = new[] { 20, 4, 10, 4 },
                model = CathedralModel
            });
        }

        static void GlassBlockModel(DecoOut o, DecoCtx c)
        {
            // Aberturas por FACE fazem os vidros encostados da mesma cor se unirem num painel só.
            o.rot = 0;
            // o.rot is cleared before anything is emitted, and the neighbor lookups use c.At
            // rather than c.AtLocal.
            int open = 0;
            // The order matches DX/DZ index i. Bits 4 and 8 are set below for the cells at +2 and
            // -2 vertically, so a fully set mask is 63.
            int[] bitsOf = { 1, 2, 16, 32 }; // x+ x- z+ z-
            for (int i = 0; i < 4; i++)
            {
                ushort nb = c.At(DX[i], 0, DZ[i]);
                // A neighbor of the same type and variant leaves its bit clear, and so does a
                // neighbor that IsFull reports as full. Example: same-variant glass at x+, a full
                // block below and nothing else around gives 2|16|32|4 = 54.
                if (BuildCore.VType(nb) == GlassTint && Var(nb) == c.vr) continue;
                if (!BuildMesher.IsFull(nb)) open |= bitsOf[i];
            }
            ushort ua = c.At(0, 2, 0), da = c.At(0, -2, 0);
            if (!(BuildCore.VType(ua) == GlassTint && Var(ua) == c.vr) && !BuildMesher.IsFull(ua)) open |= 4;
            if (!(BuildCore.VType(da) == GlassTint && Var(da) == c.vr) && !BuildMesher.IsFull(da)) open |= 8;
            o.W(0f, 0f, 0f, 16, 16, 16, Tint(c.vr), open);
            o.C(0f, 0f, 0f, 16, 16, 16);
        }

        // Paleta do vitral: '#' (chumbo) fica de fora; as cores do vitral são semitransparentes
        static Color? GlassPal(char ch)
        {
            // '#' and every unlisted character return null, and PixelRow receives that callback
            // for the colored pass.
            switch (ch)
            {
                case 'r': return H("e8304a"); case 'b': return H("3a6aff"); case 'y': return H("ffd23f");
                case 'g': return H("3ac870"); case 'p': return H("9a5aff"); case 'w': return H("f4f4f4");
                case 'o': return H("ff7a2a"); case 'c': return H("6ad8ff"); case 'k': return H("ff7ac0");
                case 'a': return H("ffb030"); default: return null;
            }
        }
        static void StainedModel(DecoOut o, DecoCtx c)
        {
            // The clamp keeps an out-of-range variant on the first or last pattern. The loop below
            // reads eight rows, so each pattern needs at least eight strings.
            string[] p = StainedPats[Mathf.Clamp(c.vr, 0, StainedPats.Length - 1)];
            Color lead = H("2a2830");
            for (int r = 0; r < 8; r++)
            {
                // Row 0 of the pattern is drawn at the top, at y 14..16, and row 7 at the bottom.
                float y = (7 - r) * 2f;
                o.PixelRow(p[r], GlassPal, 0f, y, 2f, 2f, 7.4f, 8.6f, true, 0.62f);
                // The second pass draws only the '#' cells. They get the fixed color, a slightly
                // deeper z range (7.2..8.8 against 7.4..8.6 for the glass), false instead of true
                // and 1 instead of 0.62.
                o.PixelRow(p[r], ch => ch == '#' ? (Color?)lead : null, 0f, y, 2f, 2f, 7.2f, 8.8f, false, 1f);
            }
            // The four border bars are 0.8 thick and enclose the pattern area from 0.8 to 15.2.
            o.B(0f, 0f, 7f, 16f, 0.8f, 9f, lead);
            o.B(0f, 15.2f, 7f, 16f, 16f, 9f, lead);
            o.B(0f, 0.8f, 7f, 0.8f, 15.2f, 9f, lead);
            o.B(15.2f, 0.8f, 7f, 16f, 15.2f, 9f, lead);
            // Lead bars sit at 4, 8 and 12 in both x and y. They are placed twice in depth, at z
            // 7.15 and 8.65, which are the two faces of the 7.2..8.8 band.
            foreach (float mx in new[] { 4f, 8f, 12f })
                foreach (float mz in new[] { 7.15f, 8.65f })
                {
                    o.B(mx - 0.2f, 0.8f, mz, mx + 0.2f, 15.2f, mz + 0.2f, lead);
                    o.B(0.8f, mx - 0.2f, mz, 15.2f, mx + 0.2f, mz + 0.2f, lead);
                }
            o.C(0f, 0f, 7f, 16f, 16f, 9f);
        }

        // Vidraça finíssima que se liga aos vizinhos.
        static void PaneModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            // The seven pane variants map to tint indices 0..5 and then 8, so the last variant
            // uses TintCols[8].
            Color col = Tint(new[] { 0, 1, 2, 3, 4, 5, 8 }[Mathf.Clamp(c.vr, 0, 6)]);
            Links(c, 3, lk);
            int n = 0;
            for (int i = 0; i < 4; i++) if (lk[i]) n++;
            // An isolated pane picks its direction from c.rot. An even rotation enables lk[0] and
            // lk[1] so it is drawn as the x-running pane; an odd rotation enables lk[2] and lk[3].
            if (n == 0) { bool ew = (c.rot & 1) == 0; lk[ew ? 0 : 2] = lk[ew ? 1 : 3] = true; }
            // E means linked only on lk[0] and lk[1], and N means linked only on lk[2] and lk[3].
            // Any other combination, such as a single link, an L shape or three or four links,
            // falls through to the pillar path.
            bool E = lk[0] && lk[1] && !lk[2] && !lk[3], N = lk[2] && lk[3] && !lk[0] && !lk[1];
            Color edge = new Color(0.92f, 0.97f, 1f, Mathf.Min(1f, col.a + 0.25f));
            if (E)
            {
                // Mask 51 is 32+16+2+1, which sets the four side bits and neither vertical bit.
                // The edge strip's 52 is 32+16+4, the z bits plus the +2 bit.
                o.W(0f, 0f, 7.5f, 16, 16, 8.5f, col, 51); // faces z± — borda de cima mais nítida
                o.W(0f, 15.4f, 7.4f, 16, 16, 8.6f, edge, 52);
                o.C(0f, 0f, 7f, 16, 16, 9f);
                return;
            }
            if (N)
            {
                o.W(7.5f, 0f, 0f, 8.5f, 16, 16, col, 51); // faces x±
                // Mask 7 is 4+2+1, which sets the x bits plus the +2 bit.
                o.W(7.4f, 15.4f, 0f, 8.6f, 16, 16, edge, 7);
                o.C(7f, 0f, 0f, 9f, 16, 16);
                return;
            }
            // Pilar central e braços até ele, um para cada vizinho ligado.
            o.W(7.5f, 0f, 7.5f, 8.5f, 16, 8.5f, edge, 63);
            // The arm extents show the direction of each index: 0 is +x, 1 is -x, 2 is +z and 3 is
            // -z. Example: a pane linked only through lk[0] gets the pillar plus one arm from 8.5
            // to 16. x arms use 60 (z bits and both vertical bits) and z arms use 15 (x bits and
            // both vertical bits).
            for (int i = 0; i < 4; i++) if (lk[i]) switch (i)
                    {
                        case 0: o.W(8.5f, 0f, 7.5f, 16, 16, 8.5f, col, 60); o.C(8.5f, 0f, 7f, 16, 16, 9f); break;
                        case 1: o.W(0f, 0f, 7.5f, 7.5f, 16, 8.5f, col, 60); o.C(0f, 0f, 7f, 7.5f, 16, 9f); break;
                        case 2: o.W(7.5f, 0f, 8.5f, 8.5f, 16, 16, col, 15); o.C(7f, 0f, 8.5f, 9f, 16, 16); break;
                        default: o.W(7.5f, 0f, 0f, 8.5f, 16, 7.5f, col, 15); o.C(7f, 0f, 0f, 9f, 16, 7.5f); break;
                    }
        }

        // Chassi: quadro + vidro + peitoril.
        static void FrameAndGlass(DecoOut o, DecoCtx c, Color fr, Color sill, bool sillOn)
        {
            // A neighbor stacked 2 above or below counts only if it has the same type and the same
            // rotation. Differently oriented windows keep their own top and bottom frames.
            bool up = BuildCore.VType(c.At(0, 2, 0)) == c.type && BuildCore.VRot(c.At(0, 2, 0)) == c.rot;
            bool dn = BuildCore.VType(c.At(0, -2, 0)) == c.type && BuildCore.VRot(c.At(0, -2, 0)) == c.rot;
            bool L = c.SameSide(-1, 0), R = c.SameSide(1, 0); // vizinhos do mesmo lado dispensam a borda
            Color gl = new Color(0.78f, 0.92f, 1f, 0.28f);
            // Each matching neighbor removes a frame bar and lets the glass reach the cell edge.
            // Example: a window with a match above but none below gets lo=2 and hi=16, so it keeps
            // its bottom bar and drops the top one.
            float lo = dn ? 0 : 2, hi = up ? 16 : 14, lt = L ? 0 : 2, rt = R ? 16 : 14;
            if (!dn) o.B(0f, 0f, 6f, 16, 2f, 10f, fr); // soleira
            if (!up) o.B(0f, 14f, 6f, 16, 16f, 10f, fr); // verga
            if (!L) o.B(0f, lo, 6f, 2f, hi, 10f, fr); // batente externo só sem vizinho
            if (!R) o.B(14f, lo, 6f, 16, hi, 10f, fr);
            // The central post and the cross bar are always drawn. They split the glass into
            // quadrants at 7.3/8.7 and 7.4/8.6.
            o.B(7.3f, lo, 7f, 8.7f, hi, 9f, fr); // montante central cruzando
            o.B(lt, 7.4f, 7f, rt, 8.6f, 9f, fr); // travessa intermediária cruzando
            // quatro folhas de vidro entre a moldura
            o.W(lt, lo, 7.6f, 7.3f, 7.4f, 8.4f, gl, 63);
            o.W(8.7f, lo, 7.6f, rt, 7.4f, 8.4f, gl, 63);
            o.W(lt, 8.6f, 7.6f, 7.3f, hi, 8.4f, gl, 63);
            o.W(8.7f, 8.6f, 7.6f, rt, hi, 8.4f, gl, 63);
            // The sill sits in front of the frame at z 3..6. It reaches 0.5 past each side that
            // has no matching neighbor, and is skipped when a window sits below.
            if (sillOn && !dn) o.B(L ? 0 : -.5f, 0f, 3f, R ? 16f : 16.5f, 1.5f, 6f, sill);
            // Collision is always the full 6..10 slab, whichever frame pieces were dropped.
            o.C(0f, 0f, 6f, 16, 16, 10f);
        }

        // Janela clássica com moldura
        static void WindowModel(DecoOut o, DecoCtx c)
        {
            Color fr = VarC(c, new[] { "c08a52", "f4efe4", "3a3a44", "a8a49c", "5a3d2e" });
            // The fourth variant (vr 3) gets an H("") sill. The others use their frame color
            // passed through Dk with 0.1.
            FrameAndGlass(o, c, fr, c.vr == 3 ? H("") : Dk(fr, .1f), true);
        }
        // Janela em arco — ou óculo redondo na última variante
        static void ArchWindowModel(DecoOut o, DecoCtx c)
        {
            Color fr = VarC(c, new[] { "a8a49c", "c08a52", "f2f0ea", "a8a49c" });
            Color gl = new Color(0.78f, 0.92f, 1f, 0.28f);
            // Collision is set once for both branches, before either shape is drawn.
            o.C(0f, 0f, 6f, 16, 16, 10f); // corpo sólido na janela inteira, arco incluso
            if (c.vr == 3) // óculo redondo
            {
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 8; x++)
                    {
                        // Cell centers run from -7 to 7 around the middle. Example: x=0, y=0 gives
                        // d≈9.9, an outer corner. x=0, y=3 gives d≈7.07, a ring cell. x=3, y=3
                        // gives d≈1.41, glass.
                        float dx = x * 2 + 1 - 8, dy = y * 2 + 1 - 8;
                        float d = Mathf.Sqrt(dx * dx + dy * dy);
                        if (d > 7.6f) o.B(x * 2, y * 2, 6f, x * 2 + 2, y * 2 + 2, 10f, Dk(fr, .06f));
                        else if (d > 5.4f) o.B(x * 2, y * 2, 5.4f, x * 2 + 2, y * 2 + 2, 10.6f, (x + y) % 2 == 0 ? fr : Lt(fr, .1f));
                        else o.W(x * 2, y * 2, 7.6f, x * 2 + 2, y * 2 + 2, 8.4f, gl, 63);
                    }
                o.B(7.4f, 2.6f, 7f, 8.6f, 13.4f, 9f, fr); // cruz do óculo
                o.B(2.6f, 7.4f, 7f, 13.4f, 8.6f, 9f, fr);
            }
            else
            {
                o.B(0f, 0f, 6f, 2.5f, 16f, 10f, fr); // montantes
                o.B(13.5f, 0f, 6f, 16f, 16f, 10f, fr);
                o.B(-.5f, 0f, 3f, 16.5f, 1.5f, 10f, Lt(fr, .08f)); // peitoril
                for (int i = 0; i < 11; i++) // arco do topo
                {
                    // Eleven columns 1 wide span 2.5..13.5, and cx is each column center's offset
                    // from 8. Since 30.25 is 5.5 squared, the top follows a circle of radius 5.5
                    // above y=10. Example: i=0 gives cx=-5 and topY≈12.29; i=5 gives cx=0 and
                    // topY=15.5.
                    float x0 = 2.5f + i, x1 = x0 + 1f, cx = x0 + .5f - 8f;
                    float topY = 10f + Mathf.Sqrt(Mathf.Max(0f, 30.25f - cx * cx));
                    // Frame fills each column from the curve up to 16, and glass fills it from the
                    // sill top at 1.5 up to the curve.
                    o.B(x0, topY, 6f, x1, 16f, 10f, i % 2 == 0 ? fr : Dk(fr, .08f));
                    o.W(x0, 1.5f, 7.6f, x1, topY, 8.4f, gl, 63);
                }
                o.B(7.3f, 1.5f, 7f, 8.7f, 15.5f, 9f, Dk(fr, .15f)); // montante central
                o.B(2.5f, 8.2f, 7f, 13.5f, 9.2f, 9f, Dk(fr, .15f)); // travessa
                o.B(6.8f, 14.6f, 5.4f, 9.2f, 16f, 10.6f, Lt(fr, .2f)); // chave do arco
            }
        }
        // Venezianas (abrem/fecham do lado de fora)
        static void ShutterModel(DecoOut o, DecoCtx c)
        {
            Color fr = VarC(c, new[] { "4a8a5a", "3d6fb5", "b8403a", "8a6040" });
            // The window itself always uses the same fixed frame color. The variant color fr is
            // applied only to the shutters.
            FrameAndGlass(o, c, H("f4efe4"), H(""), true);
            bool op = c.open;
            for (int side = 0; side < 2; side++) // duas folhas: esquerda e direita
            {
                float xa, xb, za, zb;
                // Closed shutters sit in front of the frame, which starts at z 6, and meet at x=8.
                // Open shutters swing 7 wide outside the cell, to -6.6..0.4 and 15.6..22.6.
                if (!op) { xa = side == 0 ? 1 : 8; xb = side == 0 ? 8 : 15; za = 4.4f; zb = 5.8f; }
                else { xa = side == 0 ? -6.6f : 15.6f; xb = side == 0 ? 0.4f : 22.6f; za = 5f; zb = 6f; }
                o.B(xa, 1f, za, xb, 15f, zb, fr);
                // Six slats are spaced 2 apart, from 2.2 to 13.2 up, and each stands 0.35 in front
                // of its shutter.
                for (int i = 0; i < 6; i++) o.B(xa + .6f, 2.2f + i * 2f, za - .35f, xb - .6f, 3.2f + i * 2f, za, Lt(fr, .12f));
                o.B(xa + .6f, 1.2f, za - .4f, xb - .6f, 1.9f, za, Dk(fr, .2f));
            }
        }
        // Floreira com flores
        static void FlowerWindowModel(DecoOut o, DecoCtx c)
        {
            // sillOn is false so FrameAndGlass adds no sill. The box below sits where the sill
            // would be.
            FrameAndGlass(o, c, H("f4efe4"), H(""), false);
            Color pot = H("");
            o.B(0.5f, -1.5f, 0.6f, 15.5f, 3.2f, 6f, pot); // floreira
            o.B(0.2f, 2.6f, 0.3f, 15.8f, 3.4f, 6.2f, Dk(pot, .2f)); // borda
            o.B(1.2f, 3.2f, 1.2f, 14.8f, 3.8f, 5.4f, H("")); // terra
            // Variant 4 is tested first and gets six colors. Every other variant gets a single
            // color, and indices above 3 clamp to 3.
            string[] cores = c.vr == 4 ? new[] { "e8402a", "ffd23f", "a060e0", "ff8fc0", "f4f4f4", "ff8a2a" } // mistura
                : (new string[][] { new[] { "e8402a" }, new[] { "ffd23f" }, new[] { "a060e0" }, new[] { "f4f4f4" } })[Mathf.Clamp(c.vr, 0, 3)];
            Color stem = H("4fae52");
            for (int i = 0; i < 6; i++) // seis flores brotando da terra
            {
                // Flowers are spaced 2.3 apart from x 2.2 to 13.7. Their depth alternates between
                // 2.4 and 4.0, and (i % 3) gives stem tops of 6.4, 7.0 and 7.6.
                float x = 2.2f + i * 2.3f, z = 2.4f + (i % 2) * 1.6f;
                o.B(x - .25f, 3.8f, z - .25f, x + .25f, 6.4f + (i % 3) * .6f, z + .25f, stem);          // talo
                o.B(x - 1f, 4.4f, z - .2f, x + .2f, 5f, z + .3f, stem);                                  // folhinha
                float hy = 6.4f + (i % 3) * .6f;
                // With six colors each flower gets its own. With a single color, i % 1 picks that
                // color for every flower.
                Color pc = H(cores[i % cores.Length]); // cada flor uma cor
                // pétalas + botão central
                o.B(x - .9f, hy, z - .9f, x + .9f, hy + 1.4f, z + .9f, pc);
                o.B(x - .35f, hy + 1.4f, z - .35f, x + .35f, hy + 1.8f, z + .35f, H(""));
            }
        }
    }
}
