/*
 * Builds voxel-box models for Christmas decorations (gifts, candy canes, snowmen, a snow-capped
 * block, a sleigh) and for structure pieces (stairs, door panels), and registers the structure
 * decoration types. Each model method receives a DecoOut to emit geometry into and a DecoCtx to
 * read from, and branches on c.vr to pick colours and layout. RegisterStructure ties each DecoType
 * to its model through a delegate; the stair entries wrap StairModel in a lambda that passes a
 * colour from VarC and a wood flag. Ball, SnowmanBody and DP are shared helpers that turn a few
 * parameters into several boxes.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class DecoDefs
    {
        /// <summary>
        /// Uses two parallel colour arrays, cs and ss, read with the same index for each GiftBox
        /// call. Three boxes are always drawn. Only c.vr == 4 draws two more, reading indices 3 and
        /// 4, which is why only that case fills five entries.
        /// </summary>
        private static void GiftsModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            Color[] cs;
            Color[] ss;
            // Any value not matched here, including 0 and negatives, falls to the default palette.
            // Adding a case that draws more boxes needs arrays long enough for the highest index
            // read.
            switch (c.vr)
            {
                case 1: cs = new[] { H("dce3ec"), H("8a2030"), H("dce3ec") }; ss = new[] { H("1f1a2a"), H("dce3ec"), H("1f1a2a") }; break;
                case 2: cs = new[] { H("1f4f8c"), H("e8b830"), H("f2efe4") }; ss = new[] { H("e8302a"), H("1f4f8c"), H("e8302a") }; break;
                case 3: cs = new[] { H("3fb07a"), H("3fb07a"), H("dce3ec") }; ss = new[] { H("e8302a"), H("e8302a"), H("e8302a") }; break;
                case 4: cs = new[] { H("8a3fd0"), H("e8302a"), H("1f1a2a"), H("e8b830"), H("e8302a") }; ss = new[] { H("e8b830"), H("3fb07a"), H("e8302a"), H("e8302a"), H("1f1a2a") }; break;
                default: cs = new[] { H("e8302a"), H("c8201a"), H("3fb07a") }; ss = new[] { H("e8b830"), H("e8b830"), H("e8302a") }; break;
            }
            GiftBox(o, 5.5f, 6, 0, 3.2f, 5, cs[0], ss[0]);
            GiftBox(o, 11.5f, 10, 0, 2.6f, 3.6f, cs[1], ss[1]);
            GiftBox(o, 6, 6.2f, 5, 2.0f, 3.0f, cs[2], ss[2]);
            // With i = 0, 1, 2 the y ranges are 0.8 to 1.3, 2.3 to 2.8 and 3.8 to 4.3, so three
            // thin red bands are stacked at a 1.5 spacing on the first box's footprint.
            if (c.vr == 3)
                for (int i = 0; i < 3; i++) o.Cen(5.5f, 6, 3.25f, 3.25f, 0.8f + i * 1.5f, 1.3f + i*1.5f, H("e8302a"));
            if (c.vr == 4)
            {
                GiftBox(o, 11.8f, 4.0f, 0, 2.0f, 2.6f, cs[3], ss[3]);
                GiftBox(o, 11.6f, 10.2f, 3.6f, 1.6f, 2.4f, cs[4], ss[4]);
            }
            o.C(2, 0, 2, 14.2f, 8, 14);
        }

        private static void CandyCaneModel(DecoOut o, DecoCtx c)
        {
            Color red = H("e8302a"), wh = H("f4efe4");
            // climb a cane (anchored at x,z, going up h) with white/red stripes
            void Cane(float x, float z, float h, float w, int dir, float tilt)
            {
                // Steps y by w, so each segment is w tall except the last, which Mathf.Min clips
                // to h. Segments alternate red for even (int)(y / w) and white for odd. For
                // example, h = 12 and w = 1.4 give nine segments starting at 0, 1.4, … 11.2, and
                // the last is 0.8 tall and red.
                for (float y = 0; y < h; y += w)
                {
                    float t = tilt * y / h;
                    o.B(x - w * .5f + t, y, z - w * .5f, x + w * .5f + t, Mathf.Min(h, y+w), z + w * .5f, ((int)(y / w) & 1) == 0 ? red : wh);
                }
                float tt = x + tilt;
                // curved top
                o.B(tt - w * .5f + (dir > 0 ? 0 : -w * 2), h, z - w * .5f, tt + w * .5f + (dir > 0 ? w * 2 : 0), h + w, z + w * .5f, wh);
                o.B(tt + dir * w * 2 - w * .5f, h - w * 1.5f, z - w * .5f, tt + dir * w * 2 + w * .5f, h, z + w * .5f, red);
                o.B(tt + dir * w * 2 - w * .5f, h - w * 2.5f, z - w * .5f, tt + dir * w * 2 + w * .5f, h - w * 1.5f, z + w * .5f, wh);
            }
            switch (c.vr)
            {
                case 1: // pair, shorter
                    // The two canes use opposite dir and tilt, so they lean away from each other
                    // with their hooks facing outward.
                    Cane(6, 8, 12, 1.4f, 1, 2); Cane(10, 8.8f, 11, 1.4f, -1, -2);
                    o.C(4, 0, 6, 12, 14, 10); break;
                case 2: // giant arch of candy canes
                    Cane(1.5f, 8, 24, 2, 1, 0); Cane(14.5f, 8, 24, 2, -1, 0);
                    o.B(5.5f, 22, 7, 10.5f, 26, 9, H("e8302a"));
                    o.B(7, 21, 6.6f, 9, 23, 9.4f, red);
                    o.C(0, 0, 7, 3, 28, 9); o.C(13, 0, 7, 16, 28, 9); break;
                case 3:
                    Cane(7, 8, 26, 2.6f, 1, 0);
                    o.C(5, 0, 6, 13, 30, 10); break;
                default:
                    Cane(7, 8, 12, 1.5f, 1, 0);
                    o.C(5, 0, 6, 11, 14, 10); break;
            }
        }

        /// <summary>
        /// Approximates a sphere of radius r centred at (cx, cy, cz) with three overlapping boxes.
        /// One box is full height with 0.8r half-width, one is full width in x, and one is full
        /// width in z. The two wide boxes are only 0.6r tall and deep.
        /// </summary>
        private static void Ball(DecoOut o, float cx, float cz, float cy, float r, Color c)
        {
            o.B(cx - r * .8f, cy - r, cz - r * .8f, cx + r * .8f, cy + r, cz + r * .8f, c);
            o.B(cx - r, cy - r * .6f, cz - r * .6f, cx + r, cy + r * .6f, cz + r * .6f, c);
            o.B(cx - r * .6f, cy - r * .6f, cz - r, cx + r * .6f, cy + r * .6f, cz + r, c);
        }

        /// <summary>
        /// Stacks three balls. The bottom ball has centre 5.6s and radius 5.6s, so it rests on y =
        /// 0. The middle ball starts at 10.3s, overlapping the bottom ball's top at 11.2s. The head
        /// reaches 25.1s, just above where the hat brim starts at 24.4s. All face details sit on
        /// the −z side of the body. Because every coordinate is multiplied by s, the same layout
        /// works at the trio scales.
        /// </summary>
        private static void SnowmanBody(DecoOut o, float cx, float cz, float s, int style)
        {
            Color snow = H("f4efe4"), dark = H("2a2830");
            Ball(o, cx, cz, 5.6f * s, 5.6f * s, snow);
            Ball(o, cx, cz, 14.6f * s, 4.3f * s, H("eef4ff"));
            Ball(o, cx, cz, 21.8f * s, 3.3f * s, snow);
            // eyes, nose, buttons
            foreach (float ex in new[] { -1.2f, 1.2f })
                o.B(cx + ex * s - .5f * s, 22.6f * s, cz - 3.4f * s, cx + ex * s + .5f * s, 23.6f * s, cz - 3.0f * s, dark);
            o.B(cx - .5f * s, 21.0f * s, cz - 6f * s, cx + .5f * s, 22 * s, cz - 3f * s, H("ff8c20"));
            for (int i = 0; i < 3; i++)
                o.B(cx - .5f * s, (11.5f + i * 2.4f) * s, cz - 4.6f * s, cx + .5f * s, (12.5f + i * 2.4f) * s, cz - 4.1f * s, dark);
            for (int i = 0; i < 5; i++) // a wee smile
                o.B(cx + (-2 + i) * s - .3f * s, (19.6f - Mathf.Abs(i - 2) * .3f) * s, cz - 3.2f * s, cx + (-2 + i) * s + .3f * s, (20.1f - Mathf.Abs(i - 2) * .3f) * s, cz - 2.9f * s, dark);
            // arms (just body-height sticks)
            Color arm = H("8a6040");
            // Each of the four arm segments steps 1.3s outward and 1.1s upward, giving a diagonal
            // stick. The second box mirrors it in x on the other side.
            for (int i = 0; i < 4; i++)
            {
                o.B(cx + (4 + i * 1.3f) * s, (15 + i * 1.1f) * s, cz - .4f * s, cx + (5.3f + i * 1.3f) * s, (15.8f + i * 1.1f) * s, cz + .4f * s, arm);
                o.B(cx - (5.3f + i * 1.3f) * s, (15 + i * 1.1f) * s, cz - .4f * s, cx - (4 + i * 1.3f) * s, (15.8f + i * 1.1f) * s, cz + .4f * s, arm);
            }
            // Styles of 1 and above get a scarf: dark for style 1 and red for every higher style.
            // Negative styles get no scarf.
            if (style >= 1) // scarf
            {
                Color h1 = style == 1 ? H("1f1a2a") : H("e8302a");
                o.B(cx - 3.6f * s, 17.6f * s, cz - 3.6f * s, cx + 3.6f * s, 19.2f * s, cz + 3.6f * s, h1);
                o.B(cx + 1.2f * s, 13.4f * s, cz - 4 * s, cx + 2.8f * s, 17.6f * s, cz - 3.2f * s, h1);
            }
            // Only styles 0 and 2 take this tall hat with a red band, grey for style 2 and dark
            // for style 0. Styles 1, 3 and above, and negatives fall to the top hat.
            if (style == 2 || style == 0) // pail or muffin hat
            {
                Color k = style == 2 ? H("8a8a94") : dark;
                o.B(cx - 3.6f * s, 24.4f * s, cz - 3.6f * s, cx + 3.6f * s, 25.2f * s, cz + 3.6f * s, k);
                o.B(cx - 2.4f * s, 25.2f * s, cz - 2.4f * s, cx + 2.4f * s, 29.6f * s, cz + 2.4f * s, k);
                o.B(cx - 2.45f * s, 25.4f * s, cz - 2.45f * s, cx + 2.45f * s, 26.4f * s, cz + 2.45f * s, H("e8302a"));
            }
            else // top hat
            {
                o.B(cx - 3 * s, 24.4f * s, cz - 3 * s, cx + 3 * s, 26 * s, cz + 3 * s, dark);
                o.B(cx - 1 * s, 26 * s, cz - 1 * s, cx + 1 * s, 27.6f * s, cz + 1 * s, dark);
            }
        }

        /// <summary>
        /// For c.vr == 3 it draws three scaled snowmen with styles 1, 2 and 0 and returns early so
        /// the single snowman is not drawn as well. Every other value is passed straight to
        /// SnowmanBody as the style.
        /// </summary>
        private static void SnowmanModel(DecoOut o, DecoCtx c)
        {
            if (c.vr == 3) // trio, three heights
            {
                SnowmanBody(o, 4.5f, 6, .42f, 1);
                SnowmanBody(o, 11.5f, 6, .48f, 2);
                SnowmanBody(o, 8, 11.5f, .36f, 0);
                o.C(2, 0, 2, 14, 13, 14);
                return;
            }
            SnowmanBody(o, 8, 8, 1f, c.vr);
            o.C(2.5f, 0, 2.5f, 13.5f, 26, 13.5f);
        }

        /// <summary>
        /// Builds the bitmask m from neighbour checks. Bits 1, 2, 16 and 32 are set for the four
        /// DX/DZ lookups that are not full, bit 4 when At(0, 2, 0) is not full, and bit 8 when
        /// At(0, -2, 0) is not full. The same mask later decides which sides get an overhanging
        /// slab.
        /// </summary>
        private static void SnowBlockModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            int m = 0;
            int[] bit = { 1, 2, 16, 32 };
            for (int d = 0; d < 4; d++) if (!BuildMesher.IsFull(c.At(DX[d], 0, DZ[d]))) m |= bit[d];
            if (!BuildMesher.IsFull(c.At(0, 2, 0))) m |= 4;
            // top side only on a completely clear floor - otherwise snow stays on the floor as patches
            bool topIsFull = BuildMesher.IsFull(c.At(0, 2, 0));
            bool topIsNeighbor = BuildMesher.IsFull(c.At(0, -2, 0));
            if (!topIsNeighbor) m |= 8;
            int[] att = { 2, 3, DecoDefs.CatXmas, 19, DecoDefs.CatFurn, 21, 6 };
            BlockDefs.Def d2 = BlockDefs.Get(att[Mathf.Clamp(c.vr, 0, att.Length - 1)]);
            Color white = H("f4efe4");
            Color side = d2 != null ? d2.side : Color.gray;
            Color bot = d2 != null ? d2.bottom : Color.gray;
            o.jit = (Rnd(c, 1) - .5f) * .05f;
            // When At(0, 2, 0) is full, the top uses d2.top (or white) and passes 0. Otherwise the
            // top is white and 3.2 is passed.
            o.Cube(topIsFull ? (d2 != null ? d2.top : white) : white,
                side, bot, m, topIsFull ? 0 : 3.2f, white);
            o.jit = 0;
            // Returning here skips the overhanging slabs, icicles and drift whenever the cell
            // above is full.
            if (topIsFull) return; // completely sealed - stays on the floor only
            // For each side whose bit is set, one white slab 2.2 wide hangs just outside that face
            // below y = 12.8. The position u = 2 + Rnd·10 keeps the slab between 2 and 14.2 for
            // Rnd in 0..1. The thickness th ranges from 1.2 to 3. Separate seeds d and d + 4 make
            // position and thickness vary independently per side.
            for (int d = 0; d < 4; d++)
            {
                if ((m & bit[d]) == 0) continue;
                float u = 2 + Rnd(c, d) * 10, th = 1.2f + Rnd(c, d + 4) * 1.8f;
                switch (d)
                {
                    case 0: o.B(16, 12.8f - th, u, 16.4f, 12.8f, u + 2.2f, white); break;
                    case 1: o.B(-.4f, 12.8f - th, u, 0, 12.8f, u + 2.2f, white); break;
                    case 2: o.B(u, 12.8f - th, 16, u + 2.2f, 12.8f, 16.4f, white); break;
                    default: o.B(u, 12.8f - th, -.4f, u + 2.2f, 12.8f, 0, white); break;
                }
                // Icicles are added only for c.vr of 5 or 6, and only on sides 2 and 3, the faces
                // at z = 16 and z = 0. Each hangs 2 units below its slab's lower edge.
                if (c.vr == 6 || c.vr == 5)
                {
                    // icicles on the eaves
                    if (d >= 2)
                        o.W(u + .6f, 12.8f - th - 2, d == 3 ? -.5f : 16.1f, u + 1.2f, 12.8f - th, d == 3 ? -.1f : 16.5f, new Color(.85f, .95f, 1,.7f), 63);
                }
            }
            // The drift appears only when rg < 0.5, and its position shifts with rg. For example,
            // rg = 0.25 puts it at x 5 to 9 and z 5.5 to 9.5, at y 16 to 16.8.
            float rg = Rnd(c, 9); // some snow drifts
            if (rg < .5f) o.B(3 + rg * 8, 16, 4 + rg*6, 7 + rg*8, 16.8f, 8+rg*6, white);
        }

        /// <summary>
        /// The body colour comes from VarC. c.vr == 1 swaps the trim from silver to gold, and c.vr
        /// == 2 swaps the runners to a lighter grey. The model extends to z = 31, well past the
        /// 0..16 range the other models use.
        /// </summary>
        private static void SleighModel(DecoOut o, DecoCtx c)
        {
            Color wood = VarC(c, new[] { "c8302a", "ffd34d", "8a6040" });
            Color gold = c.vr == 1 ? H("e8b830") : H("b4b8c0");
            Color runner = c.vr == 2 ? H("e8e8e8") : H("8a8a94");
            o.C(1.5f, 0, 0, 14.5f, 9, 30);
            // The two runners start at x 2 and 12.6 and are each 1.4 wide, so the second ends at x
            // 14, matching the body's x range of 2 to 14.
            foreach (float rx in new[] { 2f, 12.6f })
            { // two upright-ish runners
                o.B(rx, 0, 2, rx + 1.4f, 1.2f, 30, runner);
                o.B(rx, 1.2f, .6f, rx + 1.4f, 3, 2.2f, runner);
                o.B(rx, 3, -.6f, rx + 1.4f, 5.4f, 1, runner);
                o.B(rx, 5.4f, .2f, rx + 1.4f, 6.6f, 2.4f, runner);
                o.B(rx, 1.2f, 29, rx + 1.4f, 2.6f, 31, runner);
                foreach (float h in new[] { 8f, 22f }) o.B(rx + .3f, 1.2f, h, rx + 1.1f, 3.4f, h + 1, runner);
            }
            o.B(2, 3.4f, 4, 14, 9, 28, wood);
            o.B(1.6f, 8.6f, 3.6f, 14.4f, 9.6f, 28.4f, gold); // gold trim
            o.B(2, 3.4f, 1.6f, 14, 12.5f, 4.4f, wood); // dash
            o.B(2.4f, 12.5f, 1.8f, 13.6f, 14, 4.2f, wood);
            o.B(1.8f, 12, 1.4f, 14.2f, 12.8f, 4.6f, gold);
            o.B(4, 9, 14, 12, 10.4f, 22, H("f4efe4")); // fur blanket
            o.B(2, 9, 22, 14, 18, 25, wood); // back rail
            o.B(1.8f, 17.6f, 21.8f, 14.2f, 18.6f, 25.2f, gold);
            for (int i = 0; i < 2; i++) // seat back uprights
            {
                float u = i == 0 ? 1.6f : 13.6f;
                o.B(u, 9, 4, u + .8f, 12.6f, 22, wood);
            }
            o.B(4, 9, 25.5f, 12, 17, 31, H("cfd9e3"));
            o.B(5, 17, 26.5f, 11, 18.6f, 30, H("f4efe4"));
            o.B(6.6f, 18.6f, 27.4f, 9.4f, 19.4f, 29, H("f4efe4"));
            GiftBox(o, 6, 28, 17, 1.4f, 2.2f, H("3fb07a"), H("e8302a")); // seat gifts
            GiftBox(o, 10.4f, 27.6f, 17, 1.2f, 1.8f, H("8a2030"), H("f2efe4"));
            o.B(7.2f, 10.6f, .8f, 8.8f, 12, 1.6f, H("e8b830"));
            o.Cen(8, 1.2f, .25f, .25f, 14, 16, gold); // shaft
            o.CenG(8, 1.2f, .8f, .8f, 16, 17.6f, H("ffe8a0")); // lantern
            o.L(8, 17, 1.2f, new Color(1f, .86f, .55f), 6, .9f, .2f);
        }

        // colour of the current variant
        private static Color VarC(DecoCtx c, params string[] cols) { return H(cols[Mathf.Clamp(c.vr & 15, 0, cols.Length - 1)]); }
        /// <summary>
        /// Inclusive range test, so it only works while the roof ids from RoofStraight through
        /// Skylight stay contiguous.
        /// </summary>
        private static bool IsRoof(int t) { return t >= RoofStraight && t <= Skylight; }

        /// <summary>
        /// In every entry, the vars names and varCols colours have the same length and are paired
        /// by index. Keep them aligned when adding a variant, because VarC clamps its index to the
        /// colour list length.
        /// </summary>
        private static void RegisterStructure()
        {
            // The model lambda colours the wood stair through VarC(c, WoodCols), so its colour
            // follows the same list given as varCols.
            Add(new DecoType {
                id = 64, name = "Escada de Madeira",
                cat = DecoCat.Structure, price = 8, tool = DecoTool.Axe, hard = 1, outN = 4,
                from = "Mestre de Obras ou Bancada de Obras", vars = WoodNames, varCols = WoodCols,
                cost = new[] { CatXmas, 3 }, model = (o, c) => StairModel(o, c, VarC(c, WoodCols), true) });
            Add(new DecoType {
                id = StairStone, name = "Escada de Pedra",
                cat = DecoCat.Structure, price = 10, tool = DecoTool.Shovel, hard = 1.5f, outN = 4,
                from = "Mestre de Obras ou Bancada de Obras", vars = StoneNames, varCols = StoneCols,
                cost = new[] { 9, 3 }, model = (o, c) => StairModel(o, c, VarC(c, StoneCols), false) });
            Add(new DecoType {
                id = DoorWood, name = "Porta de Madeira",
                cat = DecoCat.Structure, price = 60, tool = DecoTool.Axe, hard = 1, height = 2,
                toggle = true, mirrorBit = true,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Carvalho com Janelinha", "Pinho Rústica", "Sombria com Ferragens", "Celeste", "Chalé Vermelho", "Branca com Vidro" },
                varCols = new[] { "c08a52", "d8b07a", "5a3d2e", "6a9ad8", "c8403a", "f4efe4" },
                cost = new[] { CatXmas, 6 }, model = DoorModel });
            Add(new DecoType {
                id = DoorIron, name = "Porta de Metal",
                cat = DecoCat.Structure, price = 120, tool = DecoTool.Shovel, hard = 2, height = 2,
                toggle = true, mirrorBit = true,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Ferro", "Cobre", "Grade de Masmorra", "Dourada Real" },
                varCols = new[] { "b4b8c0", "d8834a", "3a3a44", "f4efe4" },
                cost = new[] { 31, 2 }, model = DoorModel });
            Add(new DecoType {
                id = Trapdoor, name = "Alçapão",
                cat = DecoCat.Structure, price = 35, tool = DecoTool.Axe, hard = 1, toggle = true,
                toggleWhat = "o alçapão",
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Madeira", "Ferro", "Grade" },
                varCols = new[] { "b07c48", "b4b8c0", "3a3a44" },
                cost = new[] { CatXmas, 3 }, model = TrapdoorModel });
            Add(new DecoType {
                id = FenceWood, name = "Cerca",
                cat = DecoCat.Structure, price = 6, tool = DecoTool.Axe, hard = .8f, outN = 4,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Carvalho", "Pinho", "Sombria", "Branca", "Bambu" },
                varCols = new[] { "b07c48", "d8b07a", "5a3d2e", "f4efe4", "b8c860" },
                cost = new[] { CatXmas, 2 }, model = FenceModel });
            Add(new DecoType {
                id = FenceGate, name = "Portão de Cerca",
                cat = DecoCat.Structure, price = 30, tool = DecoTool.Axe, hard = .8f, toggle = true,
                toggleWhat = "o portão",
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Carvalho", "Pinho", "Sombria", "Branca", "Bambu" },
                varCols = new[] { "b07c48", "d8b07a", "5a3d2e", "f4efe4", "b8c860" },
                cost = new[] { CatXmas, 4 }, model = GateModel });
            Add(new DecoType {
                id = WallStone, name = "Mureta de Pedra",
                cat = DecoCat.Structure, price = 8, tool = DecoTool.Shovel, hard = 1.5f, outN = 4,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Pedregulho", "Tijolo de Pedra", "Tijolo Vermelho", "Arenito", "Mármore", "Pedra com Musgo" },
                varCols = new[] { "8a8680", "a8a49c", "b0563e", "e0c88a", "f2f0ea", "7c8a70" },
                cost = new[] { 9, 3 }, model = WallModel });
            Add(new DecoType {
                id = Railing, name = "Grade e Corrimão",
                cat = DecoCat.Structure, price = 14, tool = DecoTool.Shovel, hard = 1.2f, outN = 4,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Ferro Forjado", "Cobre", "Balaústre de Mármore", "Corrimão de Madeira" },
                varCols = new[] { "2a2830", "d8834a", "f2f0ea", "b07c48" },
                cost = new[] { 31, 1 }, model = RailingModel });
            Add(new DecoType {
                id = Ladder, name = "Escada de Mão",
                cat = DecoCat.Structure, price = 10, tool = DecoTool.Axe, hard = .6f, ladder = true,
                wall = true, outN = 3,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Madeira", "Bambu", "Corda", "Ferro" },
                varCols = new[] { "b07c48", "b8c860", "d8c49a", "8a8a94" },
                cost = new[] { CatXmas, 2 }, model = LadderModel });
            Add(new DecoType {
                id = Column, name = "Coluna",
                cat = DecoCat.Structure, price = 30, tool = DecoTool.Shovel, hard = 1.8f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Mármore", "Pedra Polida", "Arenito", "Madeira Entalhada", "Tijolo", "Obsidiana Rúnica" },
                varCols = new[] { "f2f0ea", "c0bcb4", "e0c88a", "8a6040", "b0563e", "2a2440" },
                cost = new[] { 36, 2 }, model = ColumnModel });
            Add(new DecoType {
                id = Arch, name = "Arco",
                cat = DecoCat.Structure, price = 25, tool = DecoTool.Shovel, hard = 1.6f, outN = 2,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Pedra", "Tijolo", "Mármore", "Madeira", "Arenito" },
                varCols = new[] { "a8a49c", "b0563e", "f2f0ea", "8a6040", "e0c88a" },
                cost = new[] { CatGlass, 3 }, model = ArchModel });
        }

        /// <summary>
        /// Draws four steps, each 4 high. Step i spans y 4i to 4i + 4 and z 4i to 16, so every step
        /// is solid to the back and the flight rises 16 units over a 16-unit depth. For wood, the
        /// steps narrow to x 1..15 to leave room for 1-unit stringers at x 0..1 and 15..16.
        /// </summary>
        private static void StairModel(DecoOut o, DecoCtx c, Color m, bool wood)
        {
            Color tr = Lt(m, .14f), riser = Dk(m, .22f);
            float x0 = wood ? 1 : 0, x1 = wood ? 15 : 16;
            for (int i = 0; i < 4; i++)
            {
                float y0 = i * 4, y1 = y0 + 4f, z0 = i * 4;
                o.B(x0, y0, z0, x1, y1, 16, i % 2 == 0 ? m : Dk(m, .07f));
                // The tread lip overhangs the step front by 0.6, from z0 − 0.6 to z0 + 1.4, and
                // occupies the top unit of the step.
                o.B(x0, y1 - 1f, z0 - .6f, x1, y1, z0 + 1.4f, tr);
                o.C(0, y0, z0, 16, y1, 16);
                if (wood)
                { // risers + stringers
                    // Mathf.Max keeps the bottom stringer at y = 0, because y0 − 2.5 would be −2.5
                    // for i = 0. For i = 2 the stringer spans y 5.5 to 13.5 and z 8 to 12.
                    o.B(0, Mathf.Max(0, y0 - 2.5f), z0, 1, y1 + 1.5f, z0 + 4, riser);
                    o.B(15, Mathf.Max(0, y0 - 2.5f), z0, 16, y1 + 1.5f, z0 + 4, riser);
                }
                else
                { // two thin stone step notches
                    float nx = i % 2 == 0 ? 8 : 4;
                    o.B(nx - .3f, y0 + .4f, z0 - .08f, nx + .3f, y1 - 1, z0 + .2f, riser);
                    if (nx < 8) o.B(nx + 8 - .3f, y0 + .4f, z0 - .08f, nx + 8 + .3f, y1 - 1, z0 + .2f, riser);
                }
            }
        }

        // shared door panel - closed plane at z = 6.5; opening at x=0 yaw 0
        private static void DP(DecoOut o, bool open, bool mir, float u0, float u1, float y0, float y1, float t0, float t1, Color col, int kind = 0)
        {
            // Closed: u0..u1 runs along x, and the thickness t0..t1 is added to z = 6.5. Open: the
            // axes swap, so the thickness runs along x and the span runs along z. Mirroring
            // reflects x about 16 and swaps the ends so that x0 < x1. For example, u 1..15 and t
            // 0..1 give x 1..15, z 6.5..7.5 when closed; x 0..1, z 1..15 when open; and x 15..16
            // when open and mirrored.
            float x0, x1, z0, z1;
            if (!open) { x0 = mir ? 16 - u1 : u0; x1 = mir ? 16 - u0 : u1; z0 = 6.5f + t0; z1 = 6.5f + t1; }
            else { x0 = mir ? 16 - t1 : t0; x1 = mir ? 16 - t0 : t1; z0 = u0; z1 = u1; }
            // kind 2 calls W with 63, kind 1 calls G, and any other value, including the default
            // 0, calls B.
            if (kind == 2) o.W(x0, y0, z0, x1, y1, z1, col, 63);
            else if (kind == 1) o.G(x0, y0, z0, x1, y1, z1, col);
            else o.B(x0, y0, z0, x1, y1, z1, col);
        }
    }
}
