/*
 * Registers eight garden decorations and the procedural models that build them on a 16-unit tile
 * grid. Each registration pairs a list of variant names with a same-length list of hex colors. Its
 * model method then branches on c.vr, and the case comments in each model follow the order of the
 * variant names. The Bloom and Stem helpers are shared by the flower pot and planter models.
 * PlanterModel and HedgeModel also look at neighboring placements and stretch their shapes to the
 * tile edge so that adjacent pieces join.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Decorações novas (paisagismo e natal) — modelos processuais
    /// (caixas de 16 unidades por tile).
    /// </summary>
    public static partial class DecoDefs
    {
        static void RegisterGarden()
        {
            // Nine variants here, so the switch in FlowerPotModel has cases 0 to 7 plus a default
            // that handles 8 and any other value.
            Add(new DecoType {
                id = FlowerPot, name = "Vaso de Flores", cat = CatGarden, price = 15, tool = -1, hard = 0.3f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Rosas", "Tulipas", "Girassol", "Lavanda", "Margaridas", "Orquídea", "Suculenta", "Samambaia", "Lírio Celeste" },
                varCols = new[] { "e8402a", "ff7ac0", "ffd23f", "a070e0", "f4f4f4", "f0c0ff", "7ac0a0", "4fae52", "7ae8ff" },
                cost = new[] { 8, 1, 2, 1 }, model = FlowerPotModel
            });
            // PlanterModel reads this variant order: 3 (herbs) and 4 (strawberries) have their own
            // branches, and 0 to 2 draw flowers.
            Add(new DecoType {
                id = Planter, name = "Jardineira", cat = CatGarden, price = 18, tool = 1, hard = 0.5f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Flores Vermelhas", "Flores Amarelas", "Flores Mistas", "Ervas", "Morangos" },
                varCols = new[] { "e8402a", "ffd23f", "ff8fc0", "4fae52", "e8304a" },
                cost = new[] { CatXmas, 2, 2, 1 }, model = PlanterModel
            });
            // HedgeModel handles variant 3 (topiary) as a standalone shape. Variants 0 to 2 join
            // with neighboring hedges.
            Add(new DecoType {
                id = Hedge, name = "Cerca Viva", cat = CatGarden, price = 6, tool = 1, hard = 0.4f, body = true, outN = 2,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Verde", "Florida", "Outono", "Topiária" },
                varCols = new[] { "3f8a3a", "3f8a3a", "c86a2a", "3f8a3a" },
                cost = new[] { 19, 2 }, model = HedgeModel
            });
            // PottedTreeModel has explicit cases only for 0 (bonsai) and 3 (pine). Every other
            // variant uses the round-canopy default with per-variant extras.
            Add(new DecoType {
                id = PottedTree, name = "Arvorezinha no Vaso", cat = CatGarden, price = 40, tool = 1, hard = 0.5f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Bonsai", "Limoeiro", "Cerejeira", "Pinheirinho", "Bola de Topiária", "Oliveira" },
                varCols = new[] { "4f9a45", "6fbf4a", "ffa8cc", "2f6a3a", "4fae52", "9ab890" },
                cost = new[] { 8, 1, 19, 2 }, model = PottedTreeModel
            });
            // PathModel has cases for variants 1 to 3. Variants 0 and 4 share the default stone
            // branch, and 4 adds moss.
            Add(new DecoType {
                id = GardenPath, name = "Caminho de Jardim", cat = CatGarden, price = 4, tool = 0, hard = 0.6f, outN = 4,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Pedras Redondas", "Lajotas", "Cascalho", "Tábuas", "Pedras com Musgo" },
                varCols = new[] { "a8a49c", "c0b8a8", "9a9288", "a87a48", "7c8a70" },
                cost = new[] { 9, 1 }, model = PathModel
            });
            Add(new DecoType {
                id = Fountain, name = "Fonte", cat = CatGarden, price = 140, tool = 0, hard = 1.5f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Pedra", "Mármore", "Concha", "Lírios" },
                varCols = new[] { "a8a49c", "f2f0ea", "f0d8c8", "a8a49c" },
                cost = new[] { 36, 4, 6, 1 }, model = FountainModel
            });
            Add(new DecoType {
                id = Trellis, name = "Treliça com Trepadeira", cat = CatGarden, price = 20, tool = 1, hard = 0.5f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Rosas", "Hera", "Glicínias", "Uvas" },
                varCols = new[] { "e8402a", "3f8a3a", "a070e0", "6a3a8a" },
                cost = new[] { CatXmas, 1, 19, 1 }, model = TrellisModel
            });
            Add(new DecoType {
                id = FlowerBed, name = "Canteiro de Flores", cat = CatGarden, price = CatLight, tool = -1, hard = 0.4f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[] { "Primavera", "Tropical", "Azul e Branco", "Girassóis", "Tulipas" },
                varCols = new[] { "ff8fc0", "ff8a2a", "5a8aff", "ffd23f", "e8402a" },
                cost = new[] { 2, 2 }, model = FlowerBedModel
            });
        }

        // ---------------- helpers de desenho ----------------

        // flor simples: duas caixas cruzadas + miolo no topo
        static void Bloom(DecoOut o, float x, float z, float y, float s, Color c, Color mid)
        {
            // The two arms use swapped x/z extents: s across, 0.4s deep, 0.9s tall. The third call
            // is the center, from 0.85s to 1.15s, so it overlaps the arm tops. Example: with s =
            // 1.2 the arms end at y + 1.08 and the center spans y + 1.02 to y + 1.38.
            o.B(x - s, y, z - s * 0.4f, x + s, y + s * 0.9f, z + s * 0.4f, c);
            o.B(x - s * 0.4f, y, z - s, x + s * 0.4f, y + s * 0.9f, z + s, c);
            o.B(x - s * 0.35f, y + s * 0.85f, z - s * 0.35f, x + s * 0.35f, y + s * 1.15f, z + s * 0.35f, mid);
        }

        /// <summary>
        /// Draws a 0.44-wide stalk from y0 to y1 and two side leaves. The first leaf starts at 40%
        /// of the height on the -x side, and the second starts one unit higher on the +x side.
        /// Example: y0 = 6.3 and y1 = 11 give h = 8.18, so the leaves sit at 8.18 to 8.78 and 9.18
        /// to 9.78.
        /// </summary>
        static void Stem(DecoOut o, float x, float z, float y0, float y1, Color leaf)
        {
            o.B(x - 0.22f, y0, z - 0.22f, x + 0.22f, y1, z + 0.22f, leaf);
            float h = y0 + (y1 - y0) * 0.4f;
            o.B(x - 1.3f, h, z - 0.3f, x - 0.2f, h + 0.6f, z + 0.3f, leaf);
            o.B(x + 0.2f, h + 1f, z - 0.3f, x + 1.2f, h + 1.6f, z + 0.3f, leaf);
        }

        // ---------------- modelos ----------------

        static void FlowerPotModel(DecoOut o, DecoCtx c)
        {
            // Rotation is forced to 0 for every variant.
            o.rot = 0;
            // The succulent (variant 6) gets a different pot color and a narrower pot, radius 2.6
            // instead of 3.2.
            Color clay = c.vr == 6 ? H(Constant.ColVetrol) : H("c8704a");
            // vaso com borda
            float r = c.vr == 6 ? 2.6f : 3.2f;
            // Every pot layer is derived from r, so the foot, body, rim, soil and band all shrink
            // together for the succulent.
            o.Cen(8f, 8f, r - 0.4f, r - 0.4f, 0f, 1f, Dk(clay, 0.15f)); // pé
            o.Cen(8f, 8f, r, r, 1f, 5f, clay);
            o.Cen(8f, 8f, r + 0.6f, r + 0.6f, 5f, 6.2f, Lt(clay, 0.1f)); // borda
            o.Cen(8f, 8f, r - 0.4f, r - 0.4f, 5.6f, 6.3f, H(Constant.ColSoil)); // terra
            o.Cen(8f, 8f, r + 0.05f, r + 0.05f, 2.4f, 3f, Dk(clay, 0.12f));
            // Receives the rim's outer half-width (r + 0.6) and the rim top height 6.2. The pot's
            // bounds therefore exclude the plant above it.
            o.C(8f - r - 0.6f, 0f, 8f - r - 0.6f, 8f + r + 0.6f, 6.2f, 8f + r + 0.6f);
            Color leaf = H("4fae52"); Color petalA = H(Constant.ColMad); Color petalB = H(Constant.ColSkill);
            switch (c.vr)
            {
                case 0: // rosas: três caules com flor vermelha
                    // Stems start at 6.3, the top of the soil layer, so plants rise out of the
                    // dirt. The second stem passes petalA instead of leaf as its color.
                    Stem(o, 7f, 7.5f, 6.3f, 11f, leaf);
                    Stem(o, 9.5f, 8.5f, 6.3f, 12.5f, petalA);
                    Stem(o, 7.8f, 9.8f, 6.3f, 10f, leaf);
                    // Each Vector3 stores (x, top height, z), matching Stem's (x, z, y0, y1)
                    // arguments. As a result each rose head sits on the top of its stem.
                    foreach (var v in new[] { new Vector3(7f, 11f, 7.5f), new Vector3(9.5f, 12.5f, 8.5f), new Vector3(7.8f, 10f, 9.8f) })
                    {
                        o.Cen(v.x, v.z, 1.2f, 1.2f, v.y, v.y + 1.8f, H("d8302a"));
                        o.Cen(v.x, v.z, 0.7f, 0.7f, v.y + 1.8f, v.y + 2.2f, H("a82020"));
                    }
                    break;
                case 1: // tulipas: três caules, cálice tulipa
                    string[] tu = { "ff7ac0", "ffd23f", "e8402a" };
                    for (int i = 0; i < 3; i++)
                    {
                        // i % 2 staggers the middle tulip: stems are at x 6.4, 8.0 and 9.6, and
                        // the middle one moves 1.4 in z and rises 1.2 higher (11.7 against 10.5).
                        float sx = 6.4f + i * 1.6f, sz = 7.4f + (i % 2) * 1.4f, top = 10.5f + (i % 2) * 1.2f;
                        o.B(sx - .2f, 6.3f, sz - .2f, sx + .2f, top, sz + .2f, leaf);
                        o.B(sx - .3f, 6.3f, sz - 1.2f, sx + .3f, 9f, sz - .2f, petalA);
                        o.Cen(sx, sz, 1f, 1f, top, top + 2.2f, H(tu[i])); // copa
                        o.Cen(sx, sz, .5f, .5f, top + 2.2f, top + 2.6f, H(tu[i])); // ponta fechada
                    }
                    break;
                case 2: // girassol: caule alto e folha bojuda
                    Stem(o, 8f, 8f, 6.3f, 15f, leaf);
                    o.B(5.6f, 9.5f, 7.6f, 7.8f, 10.3f, 8.4f, leaf);
                    o.B(8.2f, 11.5f, 7.6f, 10.6f, 12.3f, 8.4f, leaf);
                    o.B(5.2f, 15f, 7.2f, 10.8f, 19.6f, 8.6f, petalB); // pétalas
                    o.B(6.2f, 14.2f, 7.4f, 9.8f, 20.4f, 8.4f, petalB); // pétalas (2ª camada)
                    o.B(6.4f, 16.2f, 6.8f, 9.6f, 18.4f, 7.4f, H("6a4a2a")); // miolo bojudo
                    break;
                case 3: // lavanda: hastes com espiga roxa
                    for (int i = 0; i < 7; i++)
                    {
                        // i % 4 picks the column and i / 4 the row, so seven stalks fill a row of
                        // four and a row of three. Each stalk uses its own Rnd index, so stalk
                        // heights vary independently.
                        float sx = 6f + (i % 4) * 1.3f, sz = 6.6f + (i / 4) * 2f + (i % 2) * 0.6f, top = 11f + Rnd(c, i) * 3f;
                        o.B(sx - .2f, 6.3f, sz - .2f, sx + .2f, top - 2.5f, sz + .2f, H("7aa070"));
                        o.B(sx - .45f, top - 2.5f, sz - .45f, sx + .45f, top, sz + .45f, H(Constant.ColMadball));
                    }
                    break;
                case 4: // margaridas: caules com pétalas brancas e miolo
                    for (int i = 0; i < 4; i++)
                    {
                        // The four daisies sit on a 2x2 grid. Top heights cycle with i % 3: 9.5,
                        // 10.5, 11.5 and then 9.5 again.
                        float sx = 6.4f + (i % 2) * 3f, sz = 6.6f + (i / 2) * 2.8f, top = 9.5f + (i % 3);
                        Stem(o, sx, sz, 6.3f, top, leaf);
                        Bloom(o, sx, sz, top, 1.2f, H("f8f8f8"), petalB);
                    }
                    break;
                case 5: // orquídea: haste curva com três flores rosa
                    o.B(7.8f, 6.3f, 7.8f, 8.2f, 12f, 8.2f, leaf);
                    o.B(8f, 12f, 7.8f, 11f, 12.4f, 8.2f, H("f8f8f8"));
                    o.B(6f, 6.3f, 7f, 10f, 6.8f, 9f, leaf);
                    o.B(7f, 6.3f, 6f, 9f, 6.8f, 10f, leaf);
                    // The three blooms step down and outward: x 9, 10.1, 11.2 and y 10.5, 9.3,
                    // 8.1. Only the middle one (i == 1) gets the pinker petal color.
                    for (int i = 0; i < 3; i++) Bloom(o, 9f + i * 1.1f, 8f, 10.5f - i * 1.2f, 1f, H(i == 1 ? "ff9ae0" : "f8e8ff"), H("c040a0"));
                    break;
                case 6: // suculenta: roseta de folhas gordas
                    for (int i = 0; i < 3; i++)
                    {
                        // The three rosette layers shrink while rising: size 2.6, 1.8 and 1.0 at y
                        // 6.3, 7.2 and 8.1. Each layer uses two calls with swapped width and
                        // depth.
                        float size = 2.6f - i * 0.8f, y = 6.3f + i * 0.9f;
                        Color folha = i == 2 ? H("9ae0b0") : i == 1 ? H("8acaa2") : H("5aa088");
                        o.Cen(8f, 8f, size, 0.8f, y, y + 1.2f, folha);
                        o.Cen(8f, 8f, 0.8f, size, y, y + 1.2f, folha);
                    }
                    o.Cen(8f, 8f, .4f, .4f, 9f, 9.6f, H("ffd040"));
                    break;
                case 7: // samambaia: folhas arqueadas cruzadas
                    for (int i = 0; i < 6; i++)
                    {
                        // 1.047 is roughly a sixth of a full turn in radians, so six fronds spread
                        // evenly around the pot center.
                        float a = i * 1.047f, cx = Mathf.Cos(a), cz = Mathf.Sin(a);
                        for (int k = 0; k < 3; k++)
                        {
                            // The segments sit at radii 1.2, 2.8 and 4.4. Their heights are 9, 9.6
                            // and 8.6, so each frond peaks at its middle segment to form an arch.
                            float fx = 8f + cx * (1.2f + k * 1.6f), fz = 8f + cz * (1.2f + k * 1.6f), fy = 7f + (k == 1 ? 2.6f : k == 0 ? 2f : 1.6f);
                            o.B(fx - .9f, fy, fz - .9f, fx + .9f, fy + .5f, fz + .9f, (k % 2 == 0) ? leaf : petalA);
                        }
                    }
                    break;
                // Default also catches any c.vr outside 0 to 7, not just 8.
                default: // 8 — lírio celeste: cacho de sinos com brilho
                    Color b = H("7ae8ff");
                    o.B(7.8f, 6.3f, 7.8f, 8.2f, 11f, 8.2f, leaf);
                    o.B(5.6f, 6.3f, 7.4f, 7.8f, 7f, 8.6f, leaf);
                    o.B(8.2f, 6.3f, 7.4f, 10.4f, 7f, 8.6f, leaf);
                    o.T(6.2f, 11f, 7.4f, 9.8f, 12.4f, 8.6f, b, 3); // sino
                    o.T(7.4f, 11f, 6.2f, 8.6f, 12.4f, 9.8f, b, 3);
                    o.T(6.8f, 12.4f, 6.8f, 9.2f, 13.6f, 9.2f, Lt(b, 0.4f), 3); // topo
                    o.T(7.7f, 12.6f, 7.7f, 8.3f, 14.4f, 8.3f, H(Constant.ColL3), 3); // núcleo brilhante
                    o.L(8f, 12f, 8f, b, 4.5f, 0.6f, 0f);
                    break;
            }
        }

        /// <summary>
        /// Builds a box running along x. A side is flagged when SameSide returns true for offset -1
        /// or +1. On a flagged side, the box and soil extend to x = 0 or 16 and that side's feet
        /// are skipped, so a row of planters forms one continuous trough.
        /// </summary>
        static void PlanterModel(DecoOut o, DecoCtx c)
        {
            // caixa de madeira com terra dentro
            bool nN = c.SameSide(-1, 0), nE = c.SameSide(1, 0);
            Color wood = H("b4873f"); Color dark = Dk(wood, 0.15f);
            o.B(nN ? 0f : 0.5f, 1f, 4f, nE ? 16f : 15.5f, 6f, 12f, wood);
            o.B(nN ? 0f : 0.2f, 5.6f, 3.7f, nE ? 16f : 15.8f, 6.4f, 12.3f, dark);
            // Four front slats at x 0.2, 4.2, 8.2 and 12.2, each 0.3 wide. They sit at z 3.85 to
            // 4.0, just in front of the box face at z = 4.
            for (int i = 0; i < 4; i++) o.B(i * 4 + 0.2f, 1f, 3.85f, i * 4 + 0.5f, 5.6f, 4f, dark); // travessas frente
            if (!nN) { o.B(0.5f, 0f, 4f, 1.8f, 1f, 5.3f, dark); o.B(0.5f, 0f, 10.7f, 1.8f, 1f, 12f, dark); }
            if (!nE) { o.B(14.2f, 0f, 4f, 15.5f, 1f, 5.3f, dark); o.B(14.2f, 0f, 10.7f, 15.5f, 1f, 12f, dark); }
            o.B(nN ? 0 : 1, 5.4f, 4.6f, nE ? 16 : 15, 6f, 11.4f, H(Constant.ColSoil));
            o.C(0f, 0f, 4f, 16f, 6.4f, 12f);
            // buquês espalhados
            Color leaf = H("4fae52");
            // The palette is picked by the variant index clamped to 0..4. The empty array at index
            // 3 is only selected for herbs, which take their own branch and never read cols.
            string[] cols = new[] { new[] { "e8402a" }, new[] { "ffd23f" }, new[] { "e8402a", "ffd23f", "ff8fc0", "a060e0", "f4f4f4" }, new string[0], new[] { "e8304a" } }[Mathf.Clamp(c.vr, 0, 4)];
            for (int i = 0; i < 5; i++)
            {
                // Five bouquets sit at x 2, 5, 8, 11 and 14. They alternate between z 6.6 and 9.0,
                // so they zigzag along the trough.
                float sx = 2f + i * 3f, sz = 6.6f + (i % 2) * 2.4f;
                if (c.vr == 3)
                {
                    // ervas cortadas: feixinhos em pé
                    for (int k = 0; k < 3; k++)
                    {
                        // The seed index i * 3 + k gives each of the 15 herb bundles its own Rnd
                        // index.
                        float top = 8.5f + Rnd(c, i * 3 + k) * 2.5f;
                        o.B(sx - .8f + k * .8f, 6f, sz - .4f, sx - .3f + k * .8f, top, sz + .4f, k % 2 == 0 ? leaf : H("6fd65a"));
                    }
                }
                else if (c.vr == 4)
                {
                    // morangos: pé baixo com frutas vermelhas
                    o.B(sx - 1.4f, 6f, sz - 1.2f, sx + 1.4f, 7.4f, sz + 1.2f, leaf);
                    // Two berries per plant on opposite corners, one toward -z and one toward +z.
                    o.B(sx - .6f, 6.4f, sz - 1.6f, sx + .4f, 7.6f, sz - .8f, H("e8304a"));
                    o.B(sx + .5f, 6.6f, sz + .4f, sx + 1.4f, 7.8f, sz + 1.4f, H("e8304a"));
                    o.B(sx - .3f, 7.6f, sz - 1.4f, sx + .1f, 7.9f, sz - 1f, leaf); // folhinha em pé
                }
                else
                {
                    float h = 9f + Rnd(c, i) * 2f;
                    Stem(o, sx, sz, 6f, h, leaf);
                    // The color index is computed from i + c.x and the palette length. For the
                    // mixed variant, this makes the flower order depend on c.x as well as on
                    // position in the trough.
                    Bloom(o, sx, sz, h, 1.1f, H(cols[Md(i + c.x, cols.Length)]), H(Constant.ColMad));
                }
            }
        }

        static void HedgeModel(DecoOut o, DecoCtx c)
        {
            const int N = 16;
            // Rotation is reset so the neighbor offsets below refer to fixed x/z directions.
            o.rot = 0;
            // Autumn (variant 2) swaps all three tones to oranges. Other variants share the
            // greens.
            Color leaf = c.vr == 2 ? H("c86a2a") : H(Constant.ColSkill); // outono laranja
            Color light = c.vr == 2 ? H("e0902a") : H(Constant.ColMadball);
            Color shade = c.vr == 2 ? H("a84a1a") : H("357a32");
            // The topiary returns early, so it never reads neighbors and never joins adjacent
            // hedges.
            if (c.vr == 3) // topiária: bola num suporte
            {
                o.Cen(8f, 8f, 5f, 5f, 0f, 3f, shade);
                o.Cen(8f, 8f, 1f, 1f, 3f, 6f, H(Constant.ColMad));
                o.Cen(8f, 8f, 5.5f, 4f, 6f, 15f, leaf);
                o.Cen(8f, 8f, 4f, 5.5f, 6f, 15f, leaf);
                o.Cen(8f, 8f, 4.5f, 4.5f, 5.2f, 15.8f, light);
                o.C(2.5f, 0f, 2.5f, 13.5f, N, 13.5f);
                return;
            }
            // com cerca viva vizinha, a face encosta no limite do tile
            bool horE = BuildCore.VType(c.At(1, 0, 0)) == Hedge;   // vizinho a leste (x=15)
            bool horW = BuildCore.VType(c.At(-1, 0, 0)) == Hedge;  // vizinho a oeste (x=0)
            bool horN = BuildCore.VType(c.At(0, 0, 1)) == Hedge;   // vizinho ao norte (z=15)
            bool horS = BuildCore.VType(c.At(0, 0, -1)) == Hedge;  // vizinho ao sul (z=0)
            // The check at vertical offset 2 decides whether the top is raised to the full 16 or
            // stays at 14.5. When it is true, top tufts and top flowers are also skipped.
            bool level = BuildCore.VType(c.At(0, 2, 0)) == Hedge;
            float x0 = horW ? 0f : 1f, x1 = horE ? N : N - 1;
            float z0 = horS ? 0f : 1f, z1 = horN ? N : N - 1;
            float topY = level ? N : N - 1.5f; // caixa nivelada ou um pouco mais baixa
            // corpo: bloco de verde denso
            o.B(x0, 0f, z0, x1, topY, z1, leaf);
            // This call receives the full 16-unit cube whatever the neighbors are, unlike the
            // body, which changes with them.
            o.C(0f, 0f, 0f, N, N, N);
            // tufos de folhas nas faces livres e no topo
            for (int k = 0; k < 10; k++)
            {
                // The three values use seed offsets 0, 17 and 33, so each tuft gets three separate
                // Rnd draws.
                float r = Rnd(c, k), g = Rnd(c, k + 17), bb = Rnd(c, k + 33);
                float top = 1f + r * 12.5f, sx = 1.5f + g * 11f;
                Color col = k % 3 == 0 ? light : k % 3 == 1 ? shade : leaf;
                // Cycling face by k % 4 over ten tufts gives the south and north faces three tufts
                // each, and the west and east faces two each.
                int face = k % 4;
                if (face == 0 && !horS) o.B(sx, top, z0 - .6f, sx + 2.4f, top + 2f, z0 + .4f, col);
                if (face == 1 && !horN) o.B(sx, top, z1 - .4f, sx + 2.4f, top + 2f, z1 + .6f, col);
                if (face == 2 && !horW) o.B(x0 - .6f, top, sx, x0 + .4f, top + 2f, sx + 2.4f, col);
                if (face == 3 && !horE) o.B(x1 - .4f, top, sx, x1 + .6f, top + 2f, sx + 2.4f, col);
                if (!level && bb < 0.6f) o.B(1.5f + bb * 10f, N - 1.5f, 1.5f + r * 10f, 4f + bb * 10f, N - 0.6f, 4f + r * 10f, col);
                // Flowers reuse the tuft's face and height, offset a little further out from the
                // face, so they sit just in front of their tuft.
                if (c.vr == 1 && bb > 0.35f) // floridas: brotos rosa/brancos nas faces
                {
                    Color fl = H(r > 0.5f ? "ff8fc0" : "f8f8f8");
                    if (face == 0 && !horS) o.B(sx + 0.6f, top + 0.4f, z0 - .9f, sx + 1.6f, top + 1.4f, z0 - .5f, fl);
                    if (face == 1 && !horN) o.B(sx + 0.6f, top + 0.4f, z1 + .5f, sx + 1.6f, top + 1.4f, z1 + .9f, fl);
                    if (face == 2 && !horW) o.B(x0 - .9f, top + 0.4f, sx + 0.6f, x0 - .5f, top + 1.4f, sx + 1.6f, fl);
                    if (face == 3 && !horE) o.B(x1 + .5f, top + 0.4f, sx + 0.6f, x1 + .9f, top + 1.4f, sx + 1.6f, fl);
                    if (!level) o.B(5f + g * 6f, N - 1.5f, 5f + bb * 6f, 6f + g * 6f, N - 0.4f, 6f + bb * 6f, fl); // flores no topo
                }
            }
        }

        static void PottedTreeModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            // Pot color differs only for the bonsai (variant 0) and the topiary ball (variant 4).
            // All other variants share the terracotta tone.
            Color pot = c.vr == 0 ? H(Constant.ColL2) : c.vr == 4 ? H("f4efe4") : H("c8704a");
            o.Cen(8f, 8f, 3.4f, 3.4f, 0f, 5.5f, pot);
            o.Cen(8f, 8f, 4f, 4f, 5.5f, 6.8f, Lt(pot, 0.08f));
            o.Cen(8f, 8f, 3.2f, 3.2f, 6.2f, 6.9f, H(Constant.ColSoil));
            // Receives the pot's 4 to 12 square up to the rim height of 6.8. The canopy is not
            // included.
            o.C(4f, 0f, 4f, 12f, 6.8f, 12f);
            Color trunk = H(Constant.ColSoil);
            switch (c.vr)
            {
                case 0: // bonsai: tronco torto baixo, copa larga plana
                    // Four trunk pieces step up and sideways to form the crooked trunk. The three
                    // canopy pads hang off its ends at different heights.
                    o.B(7.4f, 6.8f, 7.4f, 8.8f, 9f, 8.8f, trunk);
                    o.B(8.4f, 9f, 7.6f, 10f, 10.6f, 9f, trunk);
                    o.B(6.4f, 10.2f, 7.6f, 9.8f, 11.4f, 9f, trunk);
                    o.B(5.6f, 11.4f, 7.6f, 7f, 12.6f, 8.8f, trunk);
                    Color bon = H(Constant.ColMadball);
                    o.Cen(5f, 8.2f, 2.8f, 2.4f, 12.4f, 14.2f, bon);
                    o.Cen(10.4f, 8.2f, 2.4f, 2.2f, 10.6f, 12.2f, Lt(bon, 0.1f));
                    o.Cen(7.8f, 8.2f, 2.2f, 2f, 14f, 15.6f, Dk(bon, 0.1f));
                    break;
                case 3: // pinheiro: escalonado
                    o.Cen(8f, 8f, .7f, .7f, 6.8f, 9f, trunk);
                    Color pi = H(Constant.ColMadball);
                    // Four tiers, each 1.1 narrower and 2.6 higher than the one below, alternating
                    // two tones. They end at 19.2, just below the tip at 19.4.
                    for (int i = 0; i < 4; i++)
                        o.Cen(8f, 8f, 4.5f - i * 1.1f, 4.5f - i * 1.1f, 9f + i * 2.6f, 11.4f + i * 2.6f, i % 2 == 0 ? pi : Lt(pi, 0.1f));
                    o.Cen(8f, 8f, .6f, .6f, 19.4f, 20.6f, H(Constant.ColMad));
                    break;
                default: // copa redonda (limoeiro/cerejeira/bola/oliveira)
                    o.Cen(8f, 8f, .8f, .8f, 6.8f, 13f, trunk);
                    // The canopy color array is indexed by c.vr clamped to 0..5, matching the six
                    // variants. Index 0 and index 3 are never reached here because cases 0 and 3
                    // return earlier in the switch.
                    Color co = H(new[] { "4fae52", "6fbf4a", "ffa8cc", "4fae52", "4fae52", "9ab890" }[Mathf.Clamp(c.vr, 0, 5)]);
                    // The topiary ball is smaller and set higher. For the others, rr = 4.6 and cy
                    // = 16 give the two crossed layers a span of 12.32 to 19.68 and the third
                    // layer a span of 11.4 to 20.6.
                    float rr = c.vr == 4 ? 3.6f : 4.6f, cy = c.vr == 4 ? 16.5f : 16f;
                    o.Cen(8f, 8f, rr, rr * 0.75f, cy - rr * 0.8f, cy + rr * 0.8f, co);
                    o.Cen(8f, 8f, rr * 0.75f, rr, cy - rr * 0.8f, cy + rr * 0.8f, Dk(co, 0.06f));
                    o.Cen(8f, 8f, rr * 0.7f, rr * 0.7f, cy - rr, cy + rr, Lt(co, 0.06f));
                    if (c.vr == 1) // limoeiro: limões amarelos na copa
                        foreach (var f in new[] { new Vector3(4.2f, 15f, 8f), new Vector3(11.6f, 16.4f, 9f), new Vector3(8f, 13.6f, 4.2f), new Vector3(9f, 17.6f, 11.8f) })
                            o.Cen(f.x, f.z, .8f, .8f, f.y, f.y + 1.4f, H("ffe040"));
                    if (c.vr == 2) // cerejeira: frutinhos
                        for (int i = 0; i < 5; i++)
                        {
                            // 1.26 radians is about a fifth of a turn, so five fruits ring the
                            // trunk at radius 4. Each fruit is 0.2 taller than the previous one.
                            float ang = i * 1.26f;
                            o.Cen(8f + Mathf.Cos(ang) * 4f, 8f + Mathf.Sin(ang) * 4f, .6f, .6f, 12f, 12.4f + i * .2f, H(Constant.ColAcid));
                        }
                    if (c.vr == 5) // oliveira: azeitonas
                        for (int i = 0; i < 4; i++)
                        {
                            // Quarter-turn spacing with a 0.4 offset places four olives around the
                            // canopy at radius 4.4. They alternate between heights 15 and 16.
                            float ang = i * 1.57f + 0.4f;
                            o.Cen(8f + Mathf.Cos(ang) * 4.4f, 8f + Mathf.Sin(ang) * 4.4f, .5f, .5f, 15f + (i % 2), 16f + (i % 2), H(Constant.ColCrown));
                        }
                    break;
            }
        }

        static void PathModel(DecoOut o, DecoCtx c)
        {
            // Every path variant shares the same rotation reset and the same flat 16x16x1 call
            // below.
            o.rot = 0;
            o.C(0f, 0f, 0f, 16f, 1f, 16f);
            switch (c.vr)
            {
                case 1: // lajotas: grid 2x2 de placas claras
                    Color lo = H("c0b8a8");
                    for (int z = 0; z < 2; z++) for (int x = 0; x < 2; x++)
                            o.B(x * 8 + .5f, 0f, z * 8 + .5f, x * 8 + 7.5f, 1.2f, z * 8 + 7.5f, ((x + z + c.x + c.z) & 1) == 0 ? lo : Dk(lo, 0.08f));
                    break;
                case 2: // cascalho: pedrinhas soltas
                    o.B(0f, 0f, 0f, 16f, .6f, 16f, H("9a9288"));
                    // Fourteen pebbles are placed with Rnd indices i for x and i + 20 for z, so
                    // the two coordinates use different draws.
                    for (int i = 0; i < 14; i++)
                    {
                        float x = Rnd(c, i) * 15f, z = Rnd(c, i + 20) * 15f;
                        o.B(x, .6f, z, x + 1f, 1f, z + 1f, (i % 2 == 0) ? H(Constant.ColL2) : H("7c7468"));
                    }
                    break;
                case 3: // tábuas de madeira
                    Color wd = H("a87a48");
                    for (int k = 0; k < 4; k++)
                        o.B(0f, 0f, k * 4 + 0.15f, 16f, 1.2f, k * 4 + 3.85f, (k & 1) == 0 ? wd : Dk(wd, 0.1f));
                    foreach (float x in new[] { 2f, 14f })
                        for (int k = 0; k < 4; k++) o.B(x - .3f, 1.2f, k * 4 + 1.7f, x + .3f, 1.3f, k * 4 + 2.3f, H(Constant.ColMadball));
                    break;
                default: // pedras redondas (padrão, 0) com musgo opcional (4)
                    Color st = c.vr == 4 ? H("8a9080") : H("a8a49c");
                    // Four base stone positions, one per tile quadrant. Each is jittered by up to
                    // ±0.75 in x and z as (Rnd − 0.5) × 1.5, and its size is 2.6 + Rnd.
                    Vector3[] pos = { new Vector3(4f, 0, 4.5f), new Vector3(11.5f, 0, 5f), new Vector3(5.5f, 0, 11.5f), new Vector3(12f, 0, 12f) };
                    for (int i = 0; i < pos.Length; i++)
                    {
                        float s = 2.6f + Rnd(c, i) * 1f;
                        float x = pos[i].x + (Rnd(c, i + 4) - 0.5f) * 1.5f, z = pos[i].z + (Rnd(c, i + 8) - 0.5f) * 1.5f;
                        Color col = (i & 1) == 0 ? st : Dk(st, 0.08f);
                        // The two calls swap the s and 0.7s extents between x and z, so together
                        // they form a rounded cross outline.
                        o.B(x - s, 0f, z - s * 0.7f, x + s, 1.1f, z + s * 0.7f, col);
                        o.B(x - s * 0.7f, 0f, z - s, x + s * 0.7f, 1.1f, z + s, col);
                        // The moss is drawn only for variant 4, as a thin layer from 1.1 to 1.35
                        // on top of each stone, offset toward one corner.
                        if (c.vr == 4) o.B(x - s * .6f, 1.1f, z - .6f, x + .2f, 1.35f, z + s * .6f, H("9ae0b0"));
                    }
                    break;
            }
        }
    }
}
