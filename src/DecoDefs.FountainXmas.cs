/*
 * Builds the block models for a fountain, a trellis, a flower bed and a set of Christmas pieces,
 * and registers the Christmas pieces as DecoType entries whose model field points at these
 * routines. Each model reads the variant number c.vr and writes shapes into the DecoOut through
 * coordinate ranges laid out on a tile of roughly 0 to 16 per axis, with some ranges reaching a
 * little past the edges. Placement jitter comes from Rnd, and each loop adds its own index offset
 * so that different axes and loops draw different values. Some models check neighbouring tiles
 * through SameAt or c.SameSide and drop walls or end bows on shared sides. XmasTreeModel reads its
 * height through Get(XmasTree) rather than from its arguments, and FountainModel, FlowerBedModel
 * and XmasTreeModel set o.rot to 0 before drawing.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Decorações da ilha observadas no print de referência.</summary>
    public static partial class DecoDefs
    {
        // ---------------------------------------------------------------
        // Chafariz: borda de pedra clara, taça central e quatro quedas de água.
        // ---------------------------------------------------------------

        static void FountainModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            var a = VarC(c, "a8a49c", "f2f0ea", "f0d8c8", "a8a49c");
            var water = new Color(0.3f, 0.62f, 0.95f, 0.55f);
            var waterHi = H("8ac8ff");
            o.B(0, 0, 0, 16, 1f, 16f, Dk(a, .15f)); // contorno da margem
            o.B(0, 1f, 0, 16, 6f, 1.6f, a); // 4 peças de borda
            o.B(0, 1f, 14.4f, 16, 6f, 16f, a);
            o.B(0, 1f, 1.6f, 1.6f, 6f, 14.4f, a);
            o.B(14.4f, 1f, 1.6f, 16, 6f, 14.4f, a);
            // The cap spans heights 6 to 6.8, sitting on top of the rim pieces that end at 6, and
            // overhangs them by 0.3 outside and inside, since 1.6 becomes 1.9 and 16 becomes 16.3.
            o.B(-0.3f, 6f, -0.3f, 16.3f, 6.8f, 1.9f, Lt(a, .1f)); // capitel por cima,
            o.B(-0.3f, 6f, 14.1f, 16.3f, 6.8f, 16.3f, Lt(a, .1f)); // redondo-ish
            o.B(-0.3f, 6f, 1.9f, 1.9f, 6.8f, 14.1f, Lt(a, .1f));
            o.B(14.1f, 6f, 1.9f, 16.3f, 6.8f, 14.1f, Lt(a, .1f));
            // The water top at 5.2 stays below the rim top at 6. The pours and splashes in the
            // loop below start from this 5.2 level.
            o.W(1.6f, 1f, 1.6f, 14.4f, 5.2f, 14.4f, water, 4); // água do tanque
            o.Cen(8, 8, 1.4f, 1.4f, 1f, 11, a); // pilar central
            o.Cen(8, 8, 3.8f, 3.8f, 10.4f, 11.8f, a); // taça alargada no topo
            o.Cen(8, 8, 4.2f, 4.2f, 11.8f, 12.4f, Lt(a, .1f));
            o.W(4.6f, 11.8f, 4.6f, 11.4f, 12.1f, 11.4f, water, 4);
            // The four unit directions place one pour on each side of the pillar, 4.4 from the
            // centre at 8. For example, (0, -1) gives px = 8 and pz = 3.6, so the column covers
            // 7.5 to 8.5 by 3.1 to 4.1.
            foreach (var d in new[] { new Vector2(0, -1), new Vector2(0, 1), new Vector2(-1, 0), new Vector2(1, 0) })
            {
                var px = 8 + d.x * 4.4f;
                var pz = 8 + d.y * 4.4f;
                o.T(px - 0.5f, 5.2f, pz - 0.5f, px + 0.5f, 11.8f, pz + 0.5f, waterHi, 5); // caída de água
                o.T(px - 1.2f, 5.1f, pz - 1.2f, px + 1.2f, 5.4f, pz + 1.2f, waterHi, 5); // respingo na base
            }

            for (var i = 0; i < 4; i++)
            {
                // The x and z positions use Rnd indices i and i + 5, which are 0 to 3 and 5 to 8,
                // so the two axes never share an index. Each position is 3 plus ten times the Rnd
                // value.
                var sx = 3 + Rnd(c, i) * 10;
                var sz = 3 + Rnd(c, i + 5) * 10;
                o.T(sx, 5.15f, sz, sx + 0.8f, 5.35f, sz + 0.8f, waterHi, 5);
            }

            // Variants 1 to 3 pick a different top piece above the bowl. Variant 0 and any other
            // value fall to the default elongated jet.
            switch (c.vr)
            {
                case 1: // jorro único
                    o.Cen(8, 8, 1.2f, 2, 12.4f, 14.6f, a);
                    o.Cen(8, 9.6f, 1.6f, .6f, 13.6f, 15.8f, a);
                    o.T(7.6f, 14.6f, 6.6f, 8.4f, 18, 7.4f, waterHi, 5);
                    break;
                case 2: // degraus de cascata de verdade
                    for (var i = 0; i < 5; i++)
                    {
                        // Five steps are each 0.9 wide with a 0.3 gap, starting at x = 5. Their
                        // tops trace 14, 14.8, 15.4, 14.8, 14, so the middle step (i = 2) is the
                        // highest, and their colours alternate between even and odd steps.
                        o.B(5 + i * 1.2f, 12.4f, 7, 5.9f + i * 1.2f, 14 + (i == 2 ? 1.4f : i % 2 == 1 ? .8f : 0), 9, i % 2 == 0 ? a : Dk(a, .1f));
                    }

                    o.T(7.6f, 15.4f, 7.6f, 8.4f, 17.6f, 8.4f, waterHi, 5);
                    break;
                case 3: // três folhas flutuantes
                    o.Cen(8, 8, .8f, .8f, 12.4f, 14.4f, a);
                    o.T(7.6f, 14.4f, 7.6f, 8.4f, 16.6f, 8.4f, waterHi, 5);
                    foreach (var p in new[] { new Vector2(4, 4.5f), new Vector2(11.5f, 11), new Vector2(11, 4) })
                    {
                        // The three leaves sit at height 5.2 to 5.5, just on the tank surface.
                        // Each carries a small piece from 5.5 to 6.4 coloured waterHi.
                        o.B(p.x - 1.4f, 5.2f, p.y - 1.4f, p.x + 1.4f, 5.5f, p.y + 1.4f, H("4fae52")); o.B(p.x - .5f, 5.5f, p.y - .5f, p.x + .5f, 6.4f, p.y + .5f, waterHi);
                    }

                    break;
                default: // jato central alongado
                    o.Cen(8, 8, .9f, .9f, 12.4f, 14, a);
                    o.Cen(8, 8, .5f, .5f, 14, 15, Lt(a, .15f));
                    o.T(7.7f, 15, 7.7f, 8.3f, 16.4f, 8.3f, waterHi, 5);
                    break;
            }

            // The first range matches the outer footprint up to the cap top at 6.8, and the second
            // covers the pillar area from 6.8 up to 12.4, the top of the bowl lip.
            o.C(0, 0, 0, 16, 6.8f, 16);
            o.C(6.6f, 6.8f, 6.6f, 9.4f, 12.4f, 9.4f);
        }

        // ---------------------------------------------------------------
        // Ripas à mostra através da vegetação, sem a maciez retangular do placeholder.
        // ---------------------------------------------------------------

        static void TrellisModel(DecoOut o, DecoCtx c)
        {
            var wood = H("7a552e");
            var woodD = Dk(wood, .08f);
            // Four posts, each 0.7 wide, stand at x = 1, 5.5, 10 and 14.5 and run the full height
            // 0 to 16 in the depth band 7.4 to 8.2.
            foreach (var x in new[] { 1f, 5.5f, 10, 14.5f })
            {
                o.B(x, 0, 7.4f, x + .7f, 16, 8.2f, wood);
            }

            // Four rails cross the posts at heights 2, 6.5, 11 and 15.2. They sit in the depth
            // band 7.8 to 8.6, so they overlap the posts from 7.8 to 8.2 and stick out 0.4 behind
            // them.
            foreach (var y in new[] { 2f, 6.5f, 11, 15.2f })
            {
                o.B(.5f, y, 7.8f, 15.5f, y + .6f, 8.6f, woodD);
            }

            o.C(0, 0, 7, 16, 16, 9);
            // Variant 1 changes the leaf colour and raises the blob count from 18 to 26. It is
            // also the only variant with no bloom case in the switch below.
            var leaf = c.vr == 1 ? H("b14e2a") : H("2f7a3a");
            int blobs = c.vr == 1 ? 26 : 18;
            for (var i = 0; i < blobs; i++)
            {
                var x = Rnd(c, i) * 14 + .5f;
                var y = Rnd(c, i + 40) * 14.5f + .5f;
                // Even blobs go in front (depth 6.6 to 7.4) and odd blobs go behind (8.6 to 9.4),
                // which puts them on either side of the 7.4 to 8.6 band of posts and rails. Every
                // third blob (i % 3 == 0) uses the Lt colour instead of the plain leaf colour.
                var front = (i & 1) == 0;
                o.B(x, y, front ? 6.6f : 8.6f, x + 1.6f, y + 1.4f, front ? 7.4f : 9.4f, i % 3 == 0 ? Lt(leaf, .15f) : leaf);
            }

            o.B(7.6f, 0, 7.2f, 8.4f, 14, 7.5f, H(""));
            int bloomCount = 7;
            for (var i = 0; i < bloomCount; i++)
            {
                // The bloom x and y use index offsets RoofLow and Table, so they draw different
                // Rnd values from the blob loop, which used i and i + 40.
                var x = 1.5f + Rnd(c, i + RoofLow) * 12.5f;
                var y = 3 + Rnd(c, i + Table) * 11.5f;
                switch (c.vr)
                {
                    // Variant 0 draws blooms at depth 5.9 to 7, in front of the front blobs that
                    // start at 6.6. Even and odd blooms alternate between two colours.
                    case 0: o.B(x, y, 6.2f, x + 1.4f, y + 1.4f, 7, H(i % 2 == 0 ? "e8302a" : "ff6a8a")); o.B(x + .4f, y + .4f, 5.9f, x + 1, y + 1, 6.2f, H("a81a1a")); break;
                    // Variant 2 hangs its pieces below y: one from y - 2.6 to y and a second from
                    // y - 3.8 to y - 2.6.
                    case 2: o.B(x, y - 2.6f, 6.3f, x + 1.4f, y, 7.1f, H("a070e0")); o.B(x + .3f, y - 3.8f, 6.4f, x + 1.1f, y - 2.6f, 7, H("d8c0ff")); break;
                    case 3:
                        // Variant 3 stacks three pieces, each 0.9 lower than the last. The middle
                        // piece shifts right by 0.5, and the last one is 0.4 narrower on the
                        // right.
                        for (var k = 0; k < 3; k++)
                            o.B(x + (k == 1 ? .5f : 0) - .1f * k, y - k * .9f, 6.2f, x + 1.2f - (k == 2 ? .4f : 0), y - k * .9f + .9f, 7, H(i % 2 == 0 ? "6a3a8a" : "8ac04a"));
                        break;
                }
            }
        }

        // ---------------------------------------------------------------
        // Canteiro emoldurado por mureta; junto de outro canteiro,
        // a mureta do lado partilhado some e as flores seguem corridas.
        // ---------------------------------------------------------------

        static void FlowerBedModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            // The four SameAt results control the four walls below: a wall is drawn on a side only
            // when the check for that side's offset returns false, so the soil and flowers carry
            // on across shared sides.
            var nE = SameAt(c, 1, 0);
            var nW = SameAt(c, -1, 0);
            var nN = SameAt(c, 0, 1);
            var nS = SameAt(c, 0, -1);
            o.B(0, 0, 0, 16, 2.6f, 16, H("6a4428")); // terra
            o.C(0, 0, 0, 16, 2.6f, 16);
            var wall = H("8a8a82");
            // Each wall is 1 thick inside the tile and reaches 0.4 past its edge (to -0.4 or
            // 16.4). Its top at 3.6 stands 1 above the soil top at 2.6.
            if (!nS)
            {
                o.B(0, 0, -.4f, 16, 3.6f, 1, wall);
            }

            if (!nN)
            {
                o.B(0, 0, 15, 16, 3.6f, 16.4f, wall);
            }

            if (!nW)
            {
                o.B(-.4f, 0, 0, 1, 3.6f, 16, wall);
            }

            if (!nE)
            {
                o.B(15, 0, 0, 16.4f, 3.6f, 16, wall);
            }

            // The index is clamped to 0..4, so a variant outside that range uses the first or last
            // palette. The palettes hold 4, 4, 3, 1 and 2 entries.
            var palette = new[]
            {
            new[] { "ff8fc0", "ffd23f", "f8f8f8", "c8a0ff" }, new[] { "ff8a2a", "e8302a", "ffd23f", "ff5ab0" }, new[] { "5a8aff", "f8f8f8", "8ac8ff" },
            new[] { "ffd23f" }, new[] { "e8402a", "ffd23f" },
        }[Mathf.Clamp(c.vr, 0, 4)];
            var stem = H("4fae52");
            for (var gy = 0; gy < 3; gy++)
            {
                for (var gx = 0; gx < 3; gx++)
                {
                    // The flowers sit in a 3 by 3 grid with base centres at 3, 8 and 13 on each
                    // axis, and i runs from 0 to 8. Each centre is moved by (Rnd - 0.5) times 1.6,
                    // and the z offsets and heights use indices i + 9 and i + 30 so they do not
                    // repeat the x values.
                    var i = gy * 3 + gx;
                    var x = 3 + gx * 5 + (Rnd(c, i) - .5f) * 1.6f;
                    var z = 3 + gy * 5 + (Rnd(c, i + 9) - .5f) * 1.6f;
                    // Variant 4 alternates its two colours by row: rows 0 and 2 take the first and
                    // row 1 the second. Every other variant picks its colour from a value that
                    // also mixes in the tile's c.x and c.z, so neighbouring beds get different
                    // colour orders.
                    var col = H(c.vr == 4 ? palette[gy % 2] : palette[Md(i + c.x + c.z * 3, palette.Length)]);
                    if (c.vr == 3)
                    { // rosas
                        // Roses grow only on cells where gx + gy is even: (0,0), (0,2), (1,1),
                        // (2,0) and (2,2), which is five of the nine cells. The continue skips the
                        // generic stem and bloom for every cell in this variant, including the
                        // empty ones.
                        if ((gx + gy) % 2 == 0)
                        {
                            Stem(o, x, z, 2.6f, 13, stem);
                            o.B(x - 2, 13, z - .6f, x + 2, 16, z + .6f, col);
                            o.B(x - 1.2f, 13.6f, z - .9f, x + 1.2f, 15.4f, z - .6f, H("c2304a"));
                        }

                        continue;
                    }
                    // Variant 4 draws its stem and side leaf directly, then stacks two Cen layers
                    // from 7.5 to 10, and skips the generic Stem and Bloom calls.
                    if (c.vr == 4)
                    {
                        o.B(x - .2f, 2.6f, z - .2f, x + .2f, 7.5f, z + .2f, stem);
                        o.B(x - .4f, 2.6f, z - 1.3f, x + .4f, 5f, z - .2f, stem);
                        o.Cen(x, z, 1, 1, 7.5f, 9.6f, col);
                        o.Cen(x, z, .4f, .4f, 9.6f, 10, col);
                        continue;
                    }

                    // Flower heights run from 5.5 upward by 2.5 times the Rnd value, and the same
                    // height sets the stem top and the bloom position.
                    var h = 5.5f + Rnd(c, i + 30) * 2.5f;
                    Stem(o, x, z, 2.6f, h, stem);
                    Bloom(o, x, z, h, 1.1f, col, H("fff2a8"));
                }
            }
        }

        // --------------------------------------------------------------
        // Demais decorações de Natal
        // --------------------------------------------------------------
        static void RegisterXmas()
        {
            // Árvore com degraus, estrela e presente: a galhardia direta do print.
            Add(new DecoType
            {
                id = XmasTree,
                name = "Árvore de Natal",
                cat = CatXmas,
                price = Garland,
                tool = 1,
                hard = .6f,
                from = "Mestre de Obras (Natal) ou Bancada de Obras",
                vars = new[] { "Pequena", "Média", "Grande", "Nevada", "Dourada" },
                varCols = new[] { "2f7a3a", "2f7a3a", "2f7a3a", "e8f4ff", "ffd34d" },
                heightOf = new[]
                {
                1,
                2,
                3,
                2,
                3,
            },
                cost = new[] { 18, 2, 19, 6, 33, 2 },
                model = XmasTreeModel,
            });

            // In every entry registered here, vars and varCols have one element per variant, as
            // does heightOf where it is given. The model field ties each entry to one of the
            // routines in this class.
            Add(new DecoType { id = Garland, name = "Festão de Natal", cat = CatXmas, price = CatLight, tool = -1, hard = .2f, wall = true, outN = 2, from = "Mestre de Obras (Natal) ou Bancada de Obras", vars = new[] { "Verde com Laços", "Dourado", "Com Luzinhas", "Nevado" }, varCols = new[] { "2f7a3a", "ffd34d", "2f7a3a", "e8f4ff" }, cost = new[] { 19, 2 }, model = GarlandModel });
            Add(new DecoType { id = Wreath, name = "Guirlanda", cat = CatXmas, price = 25, tool = -1, hard = .2f, wall = true, from = "Mestre de Obras (Natal) ou Bancada de Obras", vars = new[] { "Verde com Laço", "Dourada", "Nevada", "Com Sininhos" }, varCols = new[] { "2f7a3a", "ffd34d", "e8f4ff", "2f7a3a" }, cost = new[] { 19, 2, 25, 1 }, model = WreathModel });
            Add(new DecoType { id = Stocking, name = "Meias de Natal", cat = CatXmas, price = 15, tool = -1, hard = .2f, wall = true, from = "Mestre de Obras (Natal) ou Bancada de Obras", vars = new[] { "Vermelha", "Verde", "Listrada", "Trio" }, varCols = new[] { "c8302a", "2f8a4a", "f4f4f4", "c8302a" }, cost = new[] { 25, 1, 24, 1 }, model = StockingModel });
            Add(new DecoType { id = Gifts, name = "Presentes", cat = CatXmas, price = 20, tool = -1, hard = .2f, from = "Mestre de Obras (Natal) ou Bancada de Obras", vars = new[] { "Pilha Vermelha", "Azul e Prata", "Dourados", "Listrados", "Montanha de Presentes" }, varCols = new[] { "c8302a", "3a6ad8", "ffd34d", "f4f4f4", "8a4ac8" }, cost = new[] { 25, 1, 27, 1 }, model = GiftsModel });
            Add(new DecoType { id = CandyCane, name = "Bengala Doce", cat = CatXmas, price = DecoDefs.CatLight, tool = -1, hard = .2f, from = "Mestre de Obras (Natal) ou Bancada de Obras", vars = new[] { "Uma Bengala", "Par Cruzado", "Arco de Bengalas", "Gigante" }, varCols = new[] { "e8302a", "e8302a", "e8302a", "e8302a" }, heightOf = new[] { 1, 1, 2, 2 }, cost = new[] { 25, 1, 24, 1 }, model = CandyCaneModel });
            Add(new DecoType { id = Snowman, name = "Boneco de Neve", cat = CatXmas, price = 30, tool = -1, hard = .4f, from = "Mestre de Obras (Natal) ou Bancada de Obras", vars = new[] { "Clássico", "Cachecol Azul", "Cartola Verde", "Trio Pequeno" }, varCols = new[] { "f4f8ff", "f4f8ff", "f4f8ff", "f4f8ff" }, heightOf = new[] { 2, 2, 2, 1 }, cost = new[] { 5, 4 }, model = SnowmanModel });
            Add(new DecoType { id = SnowBlock, name = "Bloco com Neve", cat = CatXmas, price = 5, tool = 2, hard = .7f, body = true, full = true, from = "Mestre de Obras (Natal) ou Bancada de Obras", vars = new[] { "Grama", "Pedra", "Tábuas", "Folhagem", "Tijolo", "Telha", "Gelo" }, varCols = new[] { "f4f8ff", "f4f8ff", "f4f8ff", "f4f8ff", "f4f8ff", "f4f8ff", "dff4ff" }, cost = new[] { 5, 1, 2, 1 }, model = SnowBlockModel });
            Add(new DecoType { id = 127, name = "Trenó", cat = CatXmas, price = 220, tool = 1, hard = 1f, depth = 2, seatH = 0.62f, seatZ = 1.1f, seatLabel = "Sentar no trenó", from = "Mestre de Obras (Natal) ou Bancada de Obras", vars = new[] { "Vermelho Clássico", "Dourado", "Madeira Rústica" }, varCols = new[] { "c8302a", "ffd34d", "8a6040" }, cost = new[] { CatXmas, 8, 25, 2, 31, 1 }, model = SleighModel });
        }
        static void XmasTreeModel(DecoOut o, DecoCtx c)
        {
            // A worked example with h = 2: total = 32, tiers = 5, bottom = 28.8 and maxRadius =
            // 8.5. The trunk and gift ranges below also widen with h.
            o.rot = 0; var h = Get(XmasTree).Height(c.vr); var total = h * 16;
            var nevada = c.vr == 3;
            var dourada = c.vr == 4;
            var claro = H("2f7a3a");
            var escuro = H("1f6a2e");
            var dark = H("245e2e");
            // Tronco e presente embaixo
            o.Cen(8, 8, 2.6f + h * .4f, 2.6f + h * .4f, 0, 2.6f, dourada ? H("f4efe4") : H("c8302a"));
            o.Cen(8, 8, 2.9f + h * .4f, 2.9f + h * .4f, 2.2f, 2.8f, H("c9a227"));
            o.Cen(8, 8, .9f + h * .2f, .9f + h * .2f, 2.8f, 5, H("ffd34d"));
            // There are always at least three tiers, so tiers - 1 in the loop is never zero for h
            // of 0 or more.
            int tiers = 3 + h;
            var top = 4.2f;
            var bottom = total - 3.2f;
            var maxRadius = 4.5f + h * 2f;
            int cor = 0;
            for (var t = 0; t < tiers; t++)
            {
                // The radius uses t / (tiers - 1), which reaches exactly 1 on the last tier and
                // shrinks r to 1.6. The height uses t / tiers, so the last tier starts one step
                // below bottom and ends at bottom + 1.6.
                var fy = (float)t / (tiers - 1);
                // Each tier is one step tall plus 1.6, so it overlaps the next tier by 1.6. With h
                // = 2 the step is 4.92: tier 0 spans 4.2 to 10.72 and tier 4 spans 23.88 to 30.4.
                var y0 = top + (bottom - top) * t / tiers;
                var y1 = y0 + (bottom - top) / tiers + 1.6f;
                // With h = 2, r goes 8.5, 6.775, 5.05, 3.325 and 1.6 from the bottom tier to the
                // top.
                var r = Mathf.Lerp(maxRadius, 1.6f, fy);
                // dois blocos cruzados de verdes alternados por camada
                o.Cen(8, 8, r, r * .62f, y0, y1, (t & 1) == 0 ? claro : escuro);
                o.Cen(8, 8, r * .62f, r, y0, y1, (t & 1) == 0 ? escuro : claro);
                o.Cen(8, 8, r * .82f, r * .82f, y0 + .4f, y1, claro);
                // saia mais escura na base de cada camada, para dar volume à copa
                o.Cen(8, 8, r * .9f, r * .9f, y0 - .5f, y0 + .4f, dark);
                if (nevada)
                {
                    o.Cen(8, 8, r * .8f, r * .45f, y1, y1 + .5f, H("e8f4ff"));
                    o.Cen(8, 8, r * .45f, r * .8f, y1, y1 + .5f, H("e8f4ff"));
                }

                // adornos: quatro por camada
                for (var j = 0; j < 4; j++)
                {
                    // The quarter-turn spacing puts four ornaments around each tier. The extra t *
                    // 0.7 rotates each tier's set so ornaments on different tiers do not line up
                    // vertically.
                    var a = j * Mathf.PI * .5f + t * .7f;
                    var px = 8 + Mathf.Cos(a) * r * .95f;
                    var pz = 8 + Mathf.Sin(a) * r * .62f * 1.3f;
                    // The z factor 0.62 * 1.3 is about 0.806. Both coordinates are then clamped to
                    // within r of the centre.
                    px = Mathf.Clamp(px, 8 - r, 8 + r); pz = Mathf.Clamp(pz, 8 - r, 8 + r);
                    var orn = dourada ? H(j % 2 == 0 ? "ffd34d" : "f4f4f4") : H(Orn[(t * 4 + j) % Orn.Length]);
                    var s = .55f + h * .1f;
                    o.B(px - s, y0 + .2f, pz - s, px + s, y0 + .2f + s * 2, pz + s, orn);
                    o.B(px - .15f, y0 + .2f + s * 2, pz - .15f, px + .15f, y0 + .6f + s * 2, pz + .15f, H("d9b75a"));
                }

                // luzes piscando, defasadas entre camadas
                for (var j = 0; j < 5; j++)
                {
                    // The spacing 1.2566 is close to 2π/5, which spreads five lights evenly around
                    // the tier, and t * 1.1 shifts each tier's ring. Lights alternate between 30%
                    // and 80% of half the tier's height.
                    var a = j * 1.2566f + t * 1.1f;
                    var px = 8 + Mathf.Cos(a) * r * .8f;
                    var pz = 8 + Mathf.Sin(a) * r * .8f;
                    var py = y0 + .8f + (y1 - y0) * .5f * (j % 2 == 0 ? .3f : .8f);
                    // The cor counter goes up by five in every tier and there are five colours, so
                    // light j always gets colour j. Golden and snowy trees use a single colour for
                    // all lights.
                    var col = dourada || nevada ? H("fff2a8") : H(new[] { "ff5a5a", "ffd23f", "5ab4ff", "6fff8a", "ff8fe0" }[cor++ % 5]);
                    o.T(px - .45f, py, pz - .45f, px + .45f, py + .9f, pz + .45f, col, dourada || nevada ? 0 : 1);
                }

                // Garland bands appear only on trees with h of 2 or more, on the odd tiers. With
                // five tiers, that means tiers 1 and 3.
                if (h >= 2 && t % 2 == 1)
                {
                    o.Cen(8, 8, r * .86f, r * .86f, y0 + 1.6f, y0 + 2, dourada ? H("fff2a8") : H("ffd23f"));
                } // grinalda entre camadas
            }

            // Estrela no topo, puxando o olhar
            var topy = bottom + 1.4f;
            // topy is bottom + 1.4, which is 0.2 below the last tier's top at bottom + 1.6, so the
            // star sits in the peak. With h = 2, s2 = 1.9.
            var s2 = 1.2f + h * .35f;
            var star = H("ffe060");
            // The first two ranges are crossing bars, one 2·s2 wide and 0.7·s2 tall and the other
            // the reverse. The third is a smaller square at 0.6·s2 in a second colour.
            o.T(8 - s2, topy - .35f * s2, 7.6f, 8 + s2, topy + .35f * s2, 8.4f, star, 3);
            o.T(8 - .35f * s2, topy - s2, 7.6f, 8 + .35f * s2, topy + s2, 8.4f, star, 3);
            o.T(8 - .6f * s2, topy - .6f * s2, 7.7f, 8 + .6f * s2, topy + .6f * s2, 8.3f, H("fff2a8"), 3);
            o.L(8, topy, 8, new Color(1f, .9f, .55f), 5 + h * 2, .8f + h * .15f, 0);
            // presentes no chão ao redor
            if (h >= 2)
            {
                // The three gift boxes sit near three corners, at (2.5, 2.5), (13, 3.4) and (12.8,
                // 13), and rest at height 0.
                GiftBox(o, 2.5f, 2.5f, 0, 2.2f, 2.6f, H("e8302a"), H("ffd34d"));
                GiftBox(o, 13, 3.4f, 0, 1.8f, 2.2f, H("3a6ad8"), H("f4f4f4"));
                GiftBox(o, 12.8f, 13, 0, 2f, 3, H("ffd34d"), H("e8302a"));
            }

            // This range is a fixed 4 by 4 square around the centre and runs the full height
            // total.
            o.C(6, 0, 6, 10, total, 10); // colisão do tronco
            // The crown range has a half-width of 0.7·maxRadius and starts at 4. Its top is capped
            // at 20, so with h = 2 it spans about 2.05 to 13.95 and stops at 20 while total is 32.
            o.C(8 - maxRadius * .7f, 4, 8 - maxRadius * .7f, 8 + maxRadius * .7f, Mathf.Min(total, 20f), 8 + maxRadius * .7f);
        }
        /// <summary>Pacote de presente: caixa com uma fita em cruz e laço, em um
        /// ponto só. Reusado na pilha ao pé da árvore.</summary>
        static void GiftBox(DecoOut o, float cx, float cz, float y, float hs, float h, Color box, Color rib)
        {
            // The main box takes hs on both axes. Each ribbon takes hs + 0.05 on one axis and 0.35
            // on the other, and tops out 0.05 higher, so the ribbons just clear the box surfaces.
            o.Cen(cx, cz, hs, hs, y, y + h, box);
            o.Cen(cx, cz, hs + .05f, .35f, y, y + h + .05f, rib); // fita na vertical
            o.Cen(cx, cz, .35f, hs + .05f, y, y + h + .05f, rib); // fita na horizontal
            // The two loops span cx - 0.9 to cx - 0.1 and cx + 0.1 to cx + 0.9, leaving a 0.2 gap
            // at the centre, and rise 0.8 above the box top.
            o.B(cx - .9f, y + h, cz - .3f, cx - .1f, y + h + .8f, cz + .3f, rib); // laço, duas presilhas
            o.B(cx + .1f, y + h, cz - .3f, cx + .9f, y + h + .8f, cz + .3f, rib);
        }
        static void GarlandModel(DecoOut o, DecoCtx c)
        {
            // Festão: guirlanda de galhos em festão, no topo da parede.
            // Os vizinhos «encontram-se»: nas pontas partilhadas não há laço.
            var sw = c.SameSide(-1, 0);
            // sw and se are used only by the end bows of variant 0 further down.
            var se = c.SameSide(1, 0);
            var leaf = H("2f8a4a");
            var dark = H("1f6a2e");
            if (c.vr == 1)
            {
                leaf = H("c84a3a"); dark = H("f0b830");
            }

            // Eight segments, each 2 wide, cover 0 to 16 along the first axis. Each is drawn 0.2
            // past both ends, so neighbouring segments overlap by 0.4.
            for (var i = 0; i < 8; i++)
            {
                var z0 = i * 2f;
                var h = (z0 + 1f) / 16f;
                // The sine sag lowers the middle of the garland. At i = 0, h = 1/16 and y is about
                // 12.85; at i = 3 and i = 4, h is 7/16 or 9/16 and y is about 10.65, the lowest
                // point.
                var y = 13.4f - Mathf.Sin(h * Mathf.PI) * 2.8f;
                o.B(z0 - .2f, y - 1.2f, 13.2f, z0 + 2.2f, y + 1.2f, 15.6f, (i & 1) == 0 ? leaf : dark);
                o.B(z0 + .4f, y - 1.6f, 12.8f, z0 + 1.6f, y - .6f, 14.2f, Dk(leaf, .12f));
                if (c.vr == 3)
                {
                    o.B(z0, y + .9f, 13.2f, z0 + 2, y + 1.5f, 15.2f, H("e8f4ff"));
                }

                // Lights go on odd segments only (i = 1, 3, 5, 7). i / 2 gives 0 to 3, and that
                // value is combined with c.x + c.z to choose from the four colours, so adjacent
                // tiles start on different colours.
                if (c.vr == 2 && (i & 1) == 1)
                {
                    o.T(z0 + .6f, y - 2.2f, 12.6f, z0 + 1.4f, y - 1.2f, 13.4f, H(new[] { "ff5a5a", "ffd23f", "5ab4ff", "6fff8a" }[Md(i / 2 + c.x + c.z, 4)]), 1);
                }

                // The two red pieces at i = 3 span z0 - 0.5 to z0 + 2.5. They sit under the
                // segment from 6 to 8, near the lowest point of the sag.
                if (c.vr == 0 && i == 3)
                {
                    o.B(z0 - .5f, y - 2.2f, 12.6f, z0 + .6f, y - 1.2f, 13.6f, H("e8302a"));
                    o.B(z0 + 1.4f, y - 2.2f, 12.6f, z0 + 2.5f, y - 1.2f, 13.6f, H("e8302a"));
                } // laço vermelho
                if (c.vr == 1 && (i & 1) == 0)
                {
                    o.B(z0 + .6f, y - 2.4f, 12.8f, z0 + 1.6f, y - 1.4f, 13.8f, H("e8302a"));
                }
            }

            if (c.vr == 0)
            {
                // The end bows are centred on the tile edges 0 and 16 and span e - 1.6 to e + 1.6,
                // so half of each bow lies outside the tile.
                foreach (var e in new[] { 0f, 16f })
                {
                    // Because & binds tighter than ||, this reads as (e == 0 and sw) or (e == 16
                    // and se). A bow is skipped only at an end whose side check returned true.
                    if (e == 0f & sw || e == 16f & se)
                    {
                        continue;
                    }

                    o.B(e - 1.6f, 13.2f, 12.6f, e - .2f, 15.2f, 13.6f, H("e8302a")); o.B(e + .2f, 13.2f, 12.6f, e + 1.6f, 15.2f, 13.6f, H("e8302a")); o.B(e - .4f, 13.6f, 12.4f, e + .4f, 14.8f, 13.6f, H("b81a1a"));
                    o.B(e - 1.0f, 10.4f, 12.8f, e - .3f, 13.2f, 13.4f, H("e8302a")); o.B(e + .3f, 10.6f, 12.8f, e + 1.0f, 13.2f, 13.4f, H("e8302a"));
                }
            }

            o.C(0, 10, 13, 16, 16, 16);
        }
        static void WreathModel(DecoOut o, DecoCtx c)
        {
            var m = c.vr == 1 ? H("e8b830") : H("2f7a3a");
            var dk = c.vr == 1 ? H("8a6426") : H("1f6a2e");
            for (var zi = 0; zi < 8; zi++)
            {
                for (var xi = 0; xi < 8; xi++)
                {
                    // ox and oz are offsets from the centre 8, ranging over -5.25 to 5.25 in steps
                    // of 1.5.
                    var ox = xi * 1.5f + 2.75f - 8;
                    var oz = zi * 1.5f + 2.75f - 8;
                    var r = Mathf.Sqrt(ox * ox + oz * oz);
                    // Only cells whose distance lies between 3.2 and 5.9 are kept, which forms a
                    // ring. For example, (0,0) gives about 7.42 and is dropped as a corner, (3,3)
                    // gives about 1.06 and falls in the hole, and (0,3) gives about 5.30 and is
                    // drawn.
                    if (r < 3.2f || r > 5.9f)
                    {
                        continue;
                    }

                    var x = xi * 1.5f + 2;
                    var z = zi * 1.5f + 2;
                    // Cells are coloured in a checkerboard. The dk cells also start 0.5 further
                    // back in depth (13.7 instead of 14.2).
                    o.B(x, z, 14.2f - (xi + zi) % 2 * .5f, x + 1.6f, z + 1.6f, 15.8f, (xi + zi) % 2 == 0 ? m : dk);
                    // Snow is added only on rows zi of 4 and above, which are the cells whose
                    // second coordinate is 8 or more.
                    if (c.vr == 2 && zi >= 4)
                    {
                        o.B(x, z + 1.2f, 13.8f, x + 1.6f, z + 1.7f, 15.4f, H("e8f4ff"));
                    }

                    // Berries go where (3·xi + 5·zi) % 7 == 0, and only on cells that passed the
                    // ring test. For example, (1,5) gives 28 and lies at distance about 4.37, so
                    // it gets a berry, while (2,3) gives 21 but sits inside the hole.
                    if ((xi * 3 + zi * 5) % 7 == 0)
                    {
                        o.B(x + .4f, z + .4f, 13.6f, x + 1.1f, z + 1.1f, 14.2f, c.vr == 1 ? H("e8c048") : H("e8302a"));
                    }
                }
            }

            // The bow is red for variant 1 and for any variant other than 2, which takes the
            // second colour.
            var bow = c.vr == 1 ? H("e8302a") : c.vr == 2 ? H("c9a227") : H("e8302a");
            o.B(5.4f, 2.4f, 13.4f, 7.6f, 4.4f, 14.2f, bow); o.B(8.4f, 2.4f, 13.4f, 10.6f, 4.4f, 14.2f, bow);
            o.B(7.4f, 2.6f, 13.2f, 8.6f, 4.2f, 14.2f, Dk(bow, .2f));
            o.B(6.6f, .4f, 13.6f, 7.4f, 2.6f, 14.2f, bow); o.B(8.6f, .2f, 13.6f, 9.4f, 2.6f, 14.2f, bow);
            if (c.vr == 3)
            {
                foreach (var x in new[] { 6f, 9f })
                {
                    o.B(x, 4.6f, 13.4f, x + 1.4f, 6, 14.4f, H("c8302a")); o.B(x + .4f, 4.2f, 13.6f, x + 1, 4.6f, 14.2f, H("d9a030"));
                }
            }

            o.C(2, 0, 14, 14, 14, 16);
        }
        static void StockingModel(DecoOut o, DecoCtx c)
        {
            // One draws a single stocking at left edge x0 with scale s. Its width is 4.4·s, and
            // all its heights hang down from a top at 14.4.
            void One(float x0, float s, Color col, bool stripes)
            {
                // With s = 1 the cuff line is at 6.4 and the foot reaches x0 + 7.48. With s = 0.6
                // the width is 2.64, the cuff line is at 9.6 and the foot reaches x0 + 4.49.
                var w = 4.4f * s;
                o.B(x0 + w * .45f, 14.6f, 14.8f, x0 + w * .55f + .3f, 16, 16, H("ffd34d"));
                // cano e pé para fora na frente
                float top = 14.4f, cuffY = top - 8 * s;
                o.B(x0, cuffY, 13.6f, x0 + w, top - 1.6f * s, 15.6f, col); // cano
                // The foot runs 1.7 times the stocking width to the right, and extends from 3.2·s
                // below the cuff line to 0.6 above it, overlapping the leg.
                o.B(x0, cuffY - 3.2f * s, 13.6f, x0 + w * 1.7f, cuffY + .6f, 15.6f, col); // talão/pé
                o.B(x0 + w * 1.2f, cuffY - 3.2f * s, 13.5f, x0 + w * 1.75f, cuffY - 1.6f * s, 15.7f, H("")); // dobra da sola
                o.B(x0 - .3f, top - 1.8f * s, 13.3f, x0 + w + .3f, top + .2f, 15.8f, H("f4f4f4")); // punho felpudo
                // The three stripes start 1 above the cuff line and are spaced 2·s apart. They
                // stick out 0.05 past the leg on every side so they show over it.
                if (stripes)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        o.B(x0 - .05f, cuffY + 1 + i * 2 * s, 13.55f, x0 + w + .05f, cuffY + 1.9f + i * 2 * s, 15.65f, H("f4f4f4"));
                    }
                }

                o.B(x0 + w * .2f, top + .2f, 14, x0 + w * .5f, top + 2.4f * s, 14.6f, H("e8302a")); o.B(x0 + w * .2f, top + 2.4f * s - .6f, 14, x0 + w * .8f, top + 2.4f * s, 14.6f, H("f4f4f4"));
            }

            switch (c.vr)
            {
                case 1: One(4.5f, 1, H("2f8a4a"), false); break;
                case 2: One(4.5f, 1, H("c8302a"), true); break;
                case 3: // trio pendurado
                    o.B(0, 14.6f, 14.6f, 16, 15.4f, 15.8f, H("7a552e"));
                    // At scale 0.6 the feet reach 5.29, 10.69 and 15.89. Each one ends before the
                    // next stocking starts at 6.2 or 11.4, and the last stays inside the 16 edge.
                    One(.8f, .6f, H("c8302a"), false); One(6.2f, .6f, H("2f8a4a"), true); One(11.4f, .6f, H("f4f4f4"), false);
                    break;
                default: One(4.5f, 1, H("c8302a"), false); break;
            }

            // This range covers all variants: 1 to 15 across, 2 to 16 in height, and 13 to 16 in
            // depth.
            o.C(1, 2, 13, 15, 16, 16);
        }
    }
}
