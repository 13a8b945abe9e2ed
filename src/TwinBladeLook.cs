/*
 * Builds a twin-bladed katar out of voxel cubes and draws its inventory icon, with colours taken
 * from a table of blade pairs. GradeOf turns an item into a grade from 0 to 4, and PairOf and
 * PairIndex turn that grade into a pair index. PairIndex picks among the pairs whose minimum grade
 * lies within two grades below the item's grade, and PairAt maps an index back to a Pair, with -1
 * meaning the gold pair. Build creates a root under a socket, picks one side's Tone, then calls
 * BuildBlade and BuildHilt; both add cubes as the grade rises and drop some when lite or the
 * performance tier is 2 or higher. Icon draws a pattern and its mirrored copy in the two sides'
 * colours and overlays them, caching the mirrored patterns in a static field.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Katar — lâmina dupla construída em voxel: lâminas curvas sobre a empunhadura,
    /// guarda, corda e pomo. Cada grau ganha detalhe por camada (filetes, losangos,
    /// raio, pinos, sino e borla). As duas lâminas usam os tons do MESMO par.
    /// </summary>
    public static class TwinBladeLook
    {
        /// <summary>
        /// Same value as the literal fallback index 2 that PairIndex and PairOf return.
        /// </summary>
        public const int DefaultPair = 2;

        /// <summary>
        /// Nine colours for one blade side; T fills them from hex strings in declaration order, and
        /// the blade, hilt and icon code each read a different subset.
        /// </summary>
        public struct Tone
        {
            public Color blade, tip, edge, spine, trim, wrap, cord, glow, tassel;
        }

        /// <summary>
        /// Two tones sharing one name; Build picks a or b by side, and Icon uses both at once.
        /// </summary>
        public struct Pair
        {
            public string name;
            /// <summary>
            /// PairIndex offers this pair only to grades from minGrade to minGrade + 2.
            /// </summary>
            public int minGrade; // disponível a partir desse grau (0 Comum … 4 Lendário)
            public Tone a, b;   // a = lado 0, b = lado 1
        }

        /// <summary>
        /// The blade starts at z 0.2 and runs toward +z, just past the guard at z 0.165 built by
        /// BuildHilt.
        /// </summary>
        private const float Z0 = 0.2f; // início das lâminas no eixo z
        /// <summary>
        /// Mirrored copies of IconA, filled on the first Icon call and shared by every later call.
        /// </summary>
        private static string[][] iconB;

        /// <summary>
        /// The position in this array is the pair index that PairIndex returns and PairAt reads, so
        /// reordering entries changes which pair existing items get. The minGrade values never
        /// decrease: two pairs each for grades 0 to 3 and one for grade 4.
        /// </summary>
        public static readonly Pair[] Pairs = new Pair[]
        {
            P("Aço Gêmeo", 0,
                T("a8b0bc", "dfe8f2", "f0f6ff", "4e5460", "7e848c", "2a2420", "5a3a2a", "bcd8ff", "8a2a2a"),
                T("9a948c", "d8d0c4", "f4eee4", "4a443e", "8a7a60", "2a2018", "6a4a30", "ffd8a0", "2a4a8a")),
            P("Ferro e Bronze", 0,
                T("7e848c", "b8c0c8", "e0e6ee", "3a3e46", "5a5e66", "1e1a18", "4a3a2a", "c0d0e0", "4a4a52"),
                T("b08050", "e0b078", "ffe0b0", "5a3a20", "c8904a", "2a1a10", "7a4a2a", "ffc87a", "b8402a")),
            P("Sol e Lua", 1,
                T("b8343a", "ff7a5a", "ffd8c8", "4a1418", "e8b84a", "2a0e10", "c8283a", "ff6a4a", "d8202e"),
                T("3a6ac8", "9ad8ff", "e8f6ff", "16244a", "d0d8e8", "0e1830", "3a7aff", "7ad0ff", "2a5ad8")),
            P("Jade e Ouro", 1,
                T("3a9a78", "9af0c8", "e0fff0", "143a2c", "d8c070", "10261e", "2a8a5a", "7affc8", "1a8a5a"),
                T("d8a83a", "fff0a0", "fffbe0", "6a4210", "3a9a78", "2a1a08", "e8b84a", "ffe07a", "e8a020")),
            P("Noite e Neve", 2,
                T("2a2834", "5a5870", "c8c8d8", "0e0c14", "9a9aa8", "0a0a0e", "2a2a36", "b8a8ff", "1a1a24"),
                T("e8ecf2", "ffffff", "ffffff", "9aa2b0", "3a3a48", "e8e4dc", "f0ece4", "c8e8ff", "f4f4f4")),
            P("Violeta e Brasa", 2,
                T("6a3ab0", "c08aff", "f0e0ff", "241040", "c8a0e8", "180a28", "8a4ad8", "c08aff", "7a2ad0"),
                T("c8501a", "ffb04a", "fff0c8", "4a1a08", "2a2a2a", "1a0a06", "e8602a", "ff9a3a", "ff6a1a")),
            P("Mar e Trovão", 3,
                T("1a8a9a", "7af0f0", "e0ffff", "0a2e36", "e8d8a0", "0a1e24", "2ab8c8", "6affff", "1aa0b8"),
                T("e8c83a", "fff8b0", "ffffff", "5a4a10", "3a4a8a", "1a1a30", "f0d040", "fff07a", "f0c820")),
            P("Dragão e Fênix", 3,
                T("1e5a4a", "4ad8a0", "d8ffe8", "0a1e18", "e8b84a", "0a1410", "1e6a4a", "6affb0", "c8a03a"),
                T("e86a1a", "ffd04a", "fff6d0", "6a1a08", "f0d080", "2a0a04", "d8301a", "ffb03a", "ff4a1a")),
            P("Céu e Abismo", 4,
                T("f4f0e8", "fff8d8", "ffffff", "b8a880", "f0cc6a", "e8e0d0", "fff1b0", "fff0a0", "fff4d0"),
                T("2a2a6a", "6a6ae8", "d8d8ff", "0e0e2a", "c8a0ff", "0a0a1a", "4a3ab8", "a8a0ff", "3a2aa8")),
        };

        /// <summary>
        /// Reached only through a negative index in PairAt, which PairIndex returns for golden
        /// weapons; its minGrade is never consulted.
        /// </summary>
        public static readonly Pair GoldPair = P("Ouro e Marfim", 0,
            T("e8b84a", "fff1a8", "fffbe0", "8a5a10", "fff1a8", "3a2408", "e8b84a", "ffe07a", "e8a020"),
            T("f0e8d8", "fffaf0", "ffffff", "a89870", "e8b84a", "3a2408", "f0e8d8", "fff0c0", "fff4e0"));

        /// <summary>
        /// Three 16 by 16 character patterns, one per icon band; Icon draws each one alongside its
        /// horizontal mirror.
        /// </summary>
        private static readonly string[][] IconA = new string[][]
        {
            new string[]
            {
                "...............h",
                ".............bh.",
                "............dbh.",
                "...........dbh..",
                "..........dbh...",
                ".........dbh....",
                "........dbh.....",
                ".......dbh......",
                "......dbh.......",
                ".....dbh........",
                "...gdbh.........",
                "....g...........",
                "...w.g..........",
                "..w.............",
                ".w..............",
                "g...............",
            },
            new string[]
            {
                "..............dh",
                ".............bh.",
                "............dbh.",
                "...........dbh..",
                "..........dbh...",
                ".........dbh....",
                "........dbh.....",
                ".......dbh......",
                "..y...dbh.......",
                "..g..dbh........",
                "...gdbh.........",
                "....g...........",
                "...w.g..........",
                "..k...gy........",
                "gw..............",
                "ygk.............",
            },
            new string[]
            {
                "..............dh",
                ".............bh.",
                "............dbh.",
                "...........dbh..",
                "..........drh...",
                ".........dbh....",
                "........drh.....",
                ".......dbh......",
                "..y...drh.......",
                "..g..dbh........",
                "...gdbh.........",
                "....e...........",
                "...w.g..........",
                "..k...gy........",
                "gw..............",
                "ygke............",
            },
        };

        /// <summary>
        /// Pair initialiser used by the static tables.
        /// </summary>
        private static Pair P(string name, int minGrade, Tone a, Tone b)
            => new Pair { name = name, minGrade = minGrade, a = a, b = b };

        /// <summary>
        /// The parameter order must match the call sites in Pairs and GoldPair, because every
        /// string is converted positionally through VoxelFactory.Hex.
        /// </summary>
        private static Tone T(string blade, string tip, string edge, string spine, string trim,
                              string wrap, string cord, string glow, string tassel)
        {
            return new Tone
            {
                blade = VoxelFactory.Hex(blade),
                tip = VoxelFactory.Hex(tip),
                edge = VoxelFactory.Hex(edge),
                spine = VoxelFactory.Hex(spine),
                trim = VoxelFactory.Hex(trim),
                wrap = VoxelFactory.Hex(wrap),
                cord = VoxelFactory.Hex(cord),
                glow = VoxelFactory.Hex(glow),
                tassel = VoxelFactory.Hex(tassel),
            };
        }

        /// <summary>
        /// Golden returns -1, and variant 0 returns 2. Otherwise it counts the eligible pairs,
        /// takes k from WeaponDetail.Form, and returns the k-th eligible pair in array order. For
        /// grade 4 the window is minGrade 2 to 4, so indices 4 to 8 are eligible (n = 5); for grade
        /// 0 only indices 0 and 1 are (n = 2). If k is not below n, the second loop ends without a
        /// match and 2 is returned.
        /// </summary>
        public static int PairIndex(int variant, int grade, bool golden)
        {
            if (golden) return -1;
            if (variant == 0) return 2;
            int n = 0;
            for (int i = 0; i < Pairs.Length; i++)
                if (Pairs[i].minGrade <= grade && Pairs[i].minGrade >= grade - 2) n++;
            if (n == 0) return 2;
            // Counts down through the same eligibility test as the first loop, so both loops must
            // stay identical.
            int k = WeaponDetail.Form(variant, n, 77);
            for (int i = 0; i < Pairs.Length; i++)
                if (Pairs[i].minGrade <= grade && Pairs[i].minGrade >= grade - 2)
                    if (k-- == 0) return i;
            return 2; // defensivo: nunca devolve fora da lista
        }

        public static Pair PairAt(int idx)
        {
            // Negative selects the gold pair; any other value is clamped into the array, so 99
            // gives the last pair.
            return idx < 0 ? GoldPair : Pairs[Mathf.Clamp(idx, 0, Pairs.Length - 1)];
        }

        /// <summary>
        /// Rarity is clamped to 0..4, and items at level 25 or above gain one grade only while
        /// below 2. Rarity 1 at level 30 becomes 2, and rarity 2 stays 2, so the bonus never lifts
        /// a grade above 2. A null item gets grade 2.
        /// </summary>
        public static int GradeOf(Item it)
        {
            if (it == null) return 2;
            int g = Mathf.Clamp((int)it.rarity, 0, 4);
            if (it.level >= 25 && g < 2) g += 1; // milestone dá um tom a mais
            return g;
        }

        /// <summary>
        /// Masking with int.MaxValue clears the sign bit so the seed passed as variant is never
        /// negative. Golden is fixed false, so the result is never the gold pair.
        /// </summary>
        public static int PairOf(Item it)
        {
            return it == null
                ? 2
                : PairIndex(ItemStyle.Seed(it) & int.MaxValue, GradeOf(it), false);
        }

        public static string PairName(Item it)
        {
            return PairAt(PairOf(it)).name;
        }

        /// <summary>
        /// Monta a arma no <paramref name="socket"/>: lâmina com o tom do lado <paramref name="side"/>
        /// e empunhadura. Quando <paramref name="lite"/>: silhueta simples, sem detalhes.
        /// <paramref name="shine"/>: -1 sai sem GearShine; 0-4 aplica o brilho desse grau.
        /// </summary>
        public static Transform Build(Transform socket, int side, int g, int variant, bool golden,
                                      bool lite, int shine)
        {
            if (socket == null) return null;
            Transform root = VoxelFactory.Pivot(socket, Vector3.zero, "TwinBlade");
            root.gameObject.AddComponent<ItemStyle.OwnLook>();

            Pair pair = PairAt(PairIndex(variant, g, golden));
            Tone tn = side == 0 ? pair.a : pair.b;
            // The blade shape form is derived from the variant separately from the pair choice.
            int form = WeaponDetail.FormOf(variant, 11);
            // Light keeps the base silhouette and finer trim but skips the sparkles, lightning
            // lines and tassel; lite additionally skips all blade detail and most of the hilt.
            bool light = lite || PerfTier.Level >= 2;

            BuildBlade(root, tn, g, form, lite, light);
            BuildHilt(root, tn, g, lite, light);

            // Lite builds never get a shine even when a grade is passed, and a shine above 4 is
            // clamped to the legendary value.
            if (!lite && shine >= 0)
                GearShine.Apply(root, (Rarity)Mathf.Clamp(shine, 0, 4));
            return root;
        }

        /// <summary>
        /// Every cube in this weapon goes through here with the name "v"; unlit is also passed
        /// inverted as another VoxelFactory flag.
        /// </summary>
        private static GameObject C(Transform r, Vector3 p, Vector3 s, Color c, bool unlit = false)
        {
            return VoxelFactory.Cube(r, p, s, c, unlit, false, !unlit, "v");
        }

        /// <summary>
        /// Box stretched from a to b, with its local z along the segment. The length is padded by
        /// 0.6 × wide so consecutive bars overlap at their joints. From (0, 0.060, 0.165) to (0,
        /// 0.090, 0.147): length ≈ 0.035, depth ≈ 0.049. Zero-length segments create nothing.
        /// </summary>
        private static GameObject Bar(Transform r, Vector3 a, Vector3 b, float thick, float wide, Color c)
        {
            Vector3 d = b - a;
            float len = d.magnitude;
            if (len < 0.0001f) return null;
            GameObject go = C(r, (a + b) * 0.5f, new Vector3(thick, wide, len + wide * 0.6f), c);
            // LookRotation points z along the segment with Vector3.right as up, then the 90° roll
            // swaps the box's thick and wide axes around that direction.
            go.transform.localRotation = Quaternion.LookRotation(d / len, Vector3.right) * Quaternion.Euler(0f, 0f, 90f);
            return go;
        }

        /// <summary>
        /// Blade parameters shared by the helpers below; r is the parent every rib is created
        /// under.
        /// </summary>
        private struct BladeShape { public float wBase, curve, wMax; public Tone tn; public float gradK; public Transform r; }
        /// <summary>
        /// One rib's centre on the arc and its tilt; Rib offsets are given in this rotated frame.
        /// </summary>
        private struct RibFrame { public Vector3 O; public Quaternion q; }

        /// <summary>Queda do arco em t (0..1): o pé fica em meia base, a ponta desce pela curvatura.</summary>
        private static float DropAt(float t, ref BladeShape a) { return -a.wBase * 0.5f - a.curve * t * t; }

        /// <summary>Largura em t: cresce até 60% do comprimento e afina até a ponta.</summary>
        private static float WidthAt(float t, ref BladeShape a) { if (t < 0.6f) return Mathf.Lerp(a.wBase, a.wMax, t / 0.6f); float u = (t - 0.6f) / 0.4f; return a.wMax * (1f - Mathf.Pow(u, 1.6f) * 0.8f); }

        /// <summary>A lâmina vai clareando até a ponta.</summary>
        private static Color ShadeAt(float t, ref BladeShape a) { return Color.Lerp(a.tn.blade, a.tn.tip, Mathf.SmoothStep(0f, 1f, t) * a.gradK); }

        /// <summary>
        /// Places a cube at O plus the offset rotated by q, and gives it the same tilt. Callers
        /// that want an extra twist overwrite localRotation on the returned object.
        /// </summary>
        private static GameObject Rib(Vector3 off, Vector3 size, Color c, bool unlit, ref BladeShape a, ref RibFrame b)
        {
            GameObject d = C(a.r, b.O + b.q * off, size, c, unlit);
            d.transform.localRotation = b.q;
            return d;
        }

        /// <summary>Lâmina feita de sete costelas que seguem o arco, o afinamento e o gradiente.</summary>
        private static void BuildBlade(Transform r, Tone tn, int g, int form, bool lite, bool light)
        {
            // sp is the blade length along z. Form 2 is shorter and wider with almost no curve,
            // form 1 is the most curved and slimmest, and any other form falls in between.
            float sp = form == 2 ? 0.66f : 0.7f;
            BladeShape m;
            m.tn = tn; m.r = r;
            m.wBase = form == 2 ? 0.084f : 0.07f;
            m.wMax = form == 2 ? 0.112f : form == 1 ? 0.08f : 0.086f;
            m.curve = form == 2 ? 0.025f : form == 1 ? 0.085f : 0.055f;
            // Each of the seven ribs covers one seg of length; ribs are sampled at their centres,
            // t = (i + 0.5) / 7.
            float seg = sp / 7f;
            // Lower grades stop the base-to-tip colour blend early: grade 0 reaches 45% of the tip
            // colour and grade 1 reaches 70%.
            m.gradK = g == 1 ? 0.7f : g == 0 ? 0.45f : 1f;
            Color sparkle = Soft(tn.glow, tn.blade, 0.3f);

            // base da lâmina junto à empunhadura
            C(m.r, new Vector3(0, 0, Z0 - 0.0120f), new Vector3(0.034f, m.wBase + 0.014f, 0.030f),
              Color.Lerp(tn.trim, Color.black, 0.25f));

            for (int i = 0; i < 7; i++)
            {
                RibFrame u;
                float t = (i + 0.5f) / 7f, w = WidthAt(t, ref m);
                // Form 0, rib 0: t ≈ 0.071, z = 0.2 + 0.7 × 0.071 = 0.25, and the drop is -0.035 -
                // 0.055 × 0.0051 ≈ -0.0353.
                u.O = new Vector3(0f, DropAt(t, ref m), Z0 + sp * t);
                // lean is the slope of DropAt with respect to z (d/dt of -curve·t² divided by sp);
                // the rib is pitched by its arctangent so it follows the arc.
                float lean = -2f * m.curve * t / sp;
                u.q = Quaternion.Euler(Mathf.Atan(-lean) * Mathf.Rad2Deg, 0f, 0f);
                // An 8% longer rib than seg hides the seams between neighbouring tilted ribs.
                float h = seg * 1.08f;
                Color bt = ShadeAt(t, ref m);

                // costela: corpo, gume e espinha
                Rib(new Vector3(0, w * 0.29f, 0), new Vector3(0.024f, w * 0.58f, h), bt, false, ref m, ref u);
                Rib(new Vector3(0, w * 0.75f, 0), new Vector3(0.014f, w * 0.50f, h), Color.Lerp(bt, tn.edge, 0.42f), false, ref m, ref u);
                // Only the last rib can switch its spine to the edge colour, at legendary grade or
                // on form 1.
                bool azTip = i == 6 && (g >= 4 || form == 1);
                Rib(new Vector3(0, 0.006f, 0), new Vector3(0.030f, 0.013f, h),
                    azTip ? Color.Lerp(tn.edge, bt, 0.3f) : Color.Lerp(tn.spine, bt, 0.18f),
                    false, ref m, ref u);

                if (!lite)
                {
                    // A fine highlight along the cutting edge from grade 1.
                    if (g >= 1) Rib(new Vector3(0, w - 0.002f, 0), new Vector3(0.008f, 0.008f, h), tn.edge, false, ref m, ref u);
                    // Side grooves on both faces (s = -1 and +1) of the first five ribs.
                    if (g >= 1 && i < 5)
                        foreach (float s in new float[] { -1f, 1f })
                            Rib(new Vector3(s * 0.0125f, w * 0.26f, 0),
                                new Vector3(0.003f, Mathf.Max(0.01f, w * 0.16f), seg * 0.98f), Color.Lerp(bt, tn.spine, 0.55f), false, ref m, ref u);
                    // Unlit sparkles on ribs 0, 2 and 4 only, skipped in light mode; at grade 4
                    // each sparkle gets a short cross bar.
                    if (g >= 3 && !light && i < 5 && (i & 1) == 0)
                        foreach (float s in new float[] { -1f, 1f })
                        {
                            Rib(new Vector3(s * 0.0145f, w * 0.26f, 0),
                                new Vector3(0.0015f, 0.004f, seg * 0.62f), sparkle, true, ref m, ref u);
                            if (g >= 4)
                                Rib(new Vector3(s * 0.0145f, w * 0.26f, seg * 0.42f),
                                    new Vector3(0.0015f, 0.012f, 0.004f), sparkle, true, ref m, ref u);
                        }

                    // FILETE: losangos dourados na primeira costela
                    if (g >= 2 && i == 0)
                        foreach (float s in new float[] { -1f, 1f })
                            for (int k = 0; k < 2; k++)
                                Rib(new Vector3(s * 0.0128f, w * (0.2f + k * 0.18f), -seg * 0.15f + k * seg * 0.3f),
                                    new Vector3(0.002f, 0.016f, 0.016f), tn.trim, false, ref m, ref u).transform.localRotation =
                                    u.q * Quaternion.Euler(45f, 0f, 0f);

                    // losangos descendo da espinha perto da ponta
                    if ((form == 1 || g >= 3) && i >= 3 && i < 6 && (form == 1 || i != 3))
                        Rib(new Vector3(0, -0.004f, seg * 0.2f), new Vector3(0.018f, 0.018f, 0.020f),
                            Color.Lerp(tn.spine, tn.edge, 0.35f), false, ref m, ref u).transform.localRotation =
                            u.q * Quaternion.Euler(-35f, 0f, 0f);
                }
            }

            // RAIO (lendário): filetes de luz ao longo da lâmina
            if (g >= 4 && !light)
            {
                // Two lightning lines per face, centred at t = 0.25 and t = 0.57. The tilt is the
                // same arctangent formula the ribs use, so the lines stay aligned with the blade.
                for (int j = 0; j < 2; j++)
                {
                    float tj = 0.25f + j * 0.32f;
                    float wj = WidthAt(tj, ref m);
                    Vector3 oj = new Vector3(0, DropAt(tj, ref m), Z0 + sp * tj);
                    Quaternion qj = Quaternion.Euler(Mathf.Atan(2f * m.curve * tj / sp) * Mathf.Rad2Deg, 0f, 0f);
                    foreach (float s in new float[] { -1f, 1f })
                    {
                        var ray = C(m.r, oj + qj * new Vector3(s * 0.0078f, wj * 0.78f, 0),
                                    new Vector3(0.0015f, 0.003f, sp * 0.26f),
                                    Soft(tn.glow, tn.edge, 0.35f), true);
                        ray.transform.localRotation = qj;
                    }
                }
            }

            // CRISTA na ponta
            {
                float w1 = WidthAt(1f, ref m);
                // Tilt for t = 1, the same slope formula as the ribs evaluated at the tip.
                Quaternion q1 = Quaternion.Euler(Mathf.Atan(2f * m.curve / sp) * Mathf.Rad2Deg, 0f, 0f);
                // The crest sits just past the blade's end, centred slightly below the spine at t
                // = 1; with form 0 the tip width is 0.2 × 0.086 ≈ 0.017.
                var spn = C(m.r, new Vector3(0, DropAt(1f, ref m) + w1 * 0.45f, Z0 + sp + 0.004f),
                            new Vector3(0.014f, 0.022f, 0.022f), tn.edge);
                spn.transform.localRotation = q1 * Quaternion.Euler(45f, 0f, 0f);
            }
        }

        /// <summary>Empunhadura: guarda, barras, corda, pomo em anel e, a partir do grau 1, borla.</summary>
        private static void BuildHilt(Transform r, Tone tn, int g, bool lite, bool light)
        {
            Color trim = tn.trim;
            Color trimDark = Color.Lerp(tn.trim, Color.black, 0.30f);

            // guarda
            C(r, new Vector3(0, 0, 0.165f), new Vector3(0.046f, 0.120f, 0.032f), trim);
            // A second, darker guard plate toward the grip from grade 2.
            if (g >= 2) C(r, new Vector3(0, 0, 0.143f), new Vector3(0.040f, 0.142f, 0.018f), trimDark);

            // barra curva da guarda
            Vector3[] po = g == 0 || lite
                ? new[] { new Vector3(0, 0.060f, 0.165f), new Vector3(0, 0.090f, 0.147f), new Vector3(0, 0.100f, 0.115f) }
                : new[] { new Vector3(0, 0.060f, 0.165f), new Vector3(0, 0.096f, 0.145f),
                          new Vector3(0, 0.108f, 0.105f), new Vector3(0, 0.104f, 0.065f),
                          new Vector3(0, 0.088f, 0.030f) };
            for (int i = 0; i + 1 < po.Length; i++)
                Bar(r, po[i], po[i + 1], 0.026f, 0.024f, i % 2 == 0 ? trim : Color.Lerp(trim, trimDark, 0.5f));

            if (lite)
            {
                // Lite replaces the whole grip with one cord-coloured block and a pommel cap, then
                // returns before any grade details.
                C(r, new Vector3(0, 0, -0.025f), new Vector3(0.052f, 0.060f, 0.290f), tn.cord);
                C(r, new Vector3(0, 0, -0.188f), new Vector3(0.052f, 0.062f, 0.030f), trim);
                return;
            }

            // ponta da barra curva
            if (g >= 2) C(r, po[po.Length - 1] + new Vector3(0, -0.012f, 0), new Vector3(0.030f, 0.026f, 0.026f), trim).transform.localRotation = Quaternion.Euler(45f, 0f, 0f);

            // barra do lado oposto
            if (g >= 1)
            {
                // This curl on the opposite side leans toward the blade (rising z) rather than the
                // grip; grade 0 gets a single block instead.
                Vector3[] mo = { new Vector3(0, -0.060f, 0.165f), new Vector3(0, -0.088f, 0.181f),
                                 new Vector3(0, -0.096f, 0.209f), new Vector3(0, -0.082f, 0.227f) };
                for (int i = 0; i + 1 < mo.Length; i++)
                    Bar(r, mo[i], mo[i + 1], 0.024f, 0.020f, trim);
            }
            else
                C(r, new Vector3(0, -0.070f, 0.173f), new Vector3(0.030f, 0.026f, 0.030f), trim);
            if (g >= 2)
            {
                foreach (float s in new float[] { -1f, 1f })
                {
                    // Pins become unlit from grade 3.
                    var pin = C(r, new Vector3(s * 0.0245f, 0, 0.165f), new Vector3(0.004f, 0.030f, 0.030f),
                                Soft(tn.glow, tn.trim, 0.2f), g >= 3);
                    pin.transform.localRotation = Quaternion.Euler(45f, 0, 0);
                }
            }
            if (g >= 3)
            {
                foreach (float s in new float[] { -1f, 1f })
                {
                    var bell = C(r, new Vector3(0, s * 0.045f, 0.191f), new Vector3(0.030f, 0.026f, 0.026f), trim);
                    bell.transform.localRotation = Quaternion.Euler(45f + s * 10f, 0, 0);
                }
            }

            // corda: cabo central com faixas alternadas
            C(r, new Vector3(0, 0, 0.13f), new Vector3(0.056f, 0.066f, 0.026f), trimDark);
            C(r, new Vector3(0, 0, -0.025f), new Vector3(0.048f, 0.056f, 0.29f), tn.wrap);
            // Bands are spread evenly from z = -0.15 to 0.1; with 5 bands that gives -0.15,
            // -0.0875, -0.025, 0.0375 and 0.1. bands - 1 is never zero because there are always at
            // least 5 bands.
            int bands = g == 0 ? 5 : 7;
            Color cordMid = Color.Lerp(tn.cord, tn.wrap, 0.4f);
            for (int i = 0; i < bands; i++)
            {
                float z = Mathf.Lerp(-0.15f, 0.1f, (float)i / (bands - 1));
                var band = C(r, new Vector3(0, 0, z), new Vector3(0.054f, 0.062f, 0.022f),
                             (i % 2 == 0) ? tn.cord : cordMid);
                // From grade 1, alternating ±16° yaw gives the wrap a braided look.
                if (g >= 1)
                    band.transform.localRotation = Quaternion.Euler(0, (i % 2 == 0) ? 16f : -16f, 0);
            }
            if (g >= 2)
                foreach (float z in new float[] { -0.165f, 0.112f })
                    C(r, new Vector3(0, 0, z), new Vector3(0.058f, 0.066f, 0.012f), trim);

            // pomo: base e anel
            C(r, new Vector3(0, 0, -0.188f), new Vector3(0.052f, 0.062f, 0.030f), trim);
            if (g >= 2) C(r, new Vector3(0, 0, -0.208f), new Vector3(0.040f, 0.048f, 0.016f), trimDark);
            // Centre of the pommel ring, below the grip; the tassel hangs from this point.
            Vector3 mb = new Vector3(0f, 0f, -0.262f);
            {
                int n = g == 0 ? 4 : 8;
                for (int i = 0; i < n; i++)
                {
                    // Ring of radius 0.042 in the y-z plane. With four segments the half-step
                    // offset puts the corners at 45°, 135° and so on, so the sides run along y and
                    // z.
                    float a0 = ((i + (n == 4 ? 0.5f : 0f)) * Mathf.PI * 2f / n), a1 = ((i + 1 + (n == 4 ? 0.5f : 0f)) * Mathf.PI * 2f / n);
                    Bar(r, mb + new Vector3(0, Mathf.Cos(a0) * 0.042f, Mathf.Sin(a0) * 0.042f), mb + new Vector3(0, Mathf.Cos(a1) * 0.042f, Mathf.Sin(a1) * 0.042f), 0.02f, 0.016f, trim);
                }
            }
            // Everything below is the tassel, built only from grade 1 and never in light mode.
            if (g < 1 || light) return;

            // BORLA: cordão + nó + leque de fios
            Vector3 tasBase = mb + new Vector3(0, 0, -0.042f), knot = tasBase + new Vector3(0, -0.022f, -0.035f);
            Bar(r, tasBase, knot, 0.012f, 0.012f, tn.cord);
            C(r, knot, new Vector3(0.030f, 0.030f, 0.030f), tn.tassel).transform.localRotation = Quaternion.Euler(45f, 0, 0);
            Vector3 fanTop = knot;
            if (g >= 3)
            {
                fanTop = knot + new Vector3(0, -0.012f, -0.03f);
                C(r, fanTop, new Vector3(0.024f, 0.024f, 0.024f), Soft(tn.glow, tn.trim, 0.35f)).transform.localRotation = Quaternion.Euler(0f, 45f, 45f);
            }
            // Three, four or five strands by grade. With five, s runs -0.5, -0.25, 0, 0.25 and
            // 0.5, so the outer strands reach x ±0.025 and sit slightly lower and 0.0075 less far
            // back.
            int fanN = g >= 4 ? 5 : g >= 2 ? 4 : 3;
            Color tinsel = Color.Lerp(tn.tassel, Color.white, 0.25f);
            for (int i = 0; i < fanN; i++)
            {
                float s = fanN == 1 ? 0f : ((float)i / (fanN - 1) - 0.5f);
                Vector3 wire = fanTop + new Vector3(s * 0.05f, -0.03f - Mathf.Abs(s) * 0.01f, -0.085f + Mathf.Abs(s) * 0.015f);
                Bar(r, fanTop + new Vector3(s * 0.012f, 0f, -0.01f), wire, 0.012f, 0.012f, tn.tassel);
                if (g >= 3) C(r, wire, new Vector3(0.013f, 0.013f, 0.016f), tinsel);
            }
        }

        /// <summary>
        /// Blends glow toward the metal colour and forces full opacity, so glow colours never come
        /// out translucent.
        /// </summary>
        private static Color Soft(Color glow, Color metal, float k)
        {
            Color c = Color.Lerp(glow, metal, k);
            c.a = 1f;
            return c;
        }

        /// <summary>Espelha cada linha do padrão na horizontal.</summary>
        private static string[] Mirror(string[] p)
        {
            // Reverses each row's characters; the row order is kept.
            string[] mr = new string[p.Length];
            for (int y = 0; y < p.Length; y++) { char[] cs = p[y].ToCharArray(); Array.Reverse(cs); mr[y] = new string(cs); }
            return mr;
        }

        /// <summary>
        /// Ícone com as duas lâminas: o padrão e o seu espelho sobrepostos.
        /// plain — as cores passadas; senão cada lâmina na paleta do seu lado do par da arma.
        /// </summary>
        public static Texture2D Icon(int band, Color main, Color gold, Color gem, Color wood, Item it, bool plain)
        {
            // Out-of-range bands are clamped, so any value selects one of the three patterns.
            band = Mathf.Clamp(band, 0, 2);
            if (iconB == null) { iconB = new string[3][]; for (int i = 0; i < 3; i++) iconB[i] = Mirror(IconA[i]); }
            Texture2D a, b;
            if (plain)
            {
                a = ItemIcons.DrawPattern(IconA[band], main, gold, gem, wood);
                // In plain mode the mirrored blade is lightened 12% toward white so the two blades
                // stay distinguishable.
                b = ItemIcons.DrawPattern(iconB[band], Color.Lerp(main, Color.white, 0.12f), gold, gem, wood);
            }
            else
            {
                // Each blade takes its side's colours: the blade blended 40% toward the tip, then
                // trim, softened glow and cord, in the same parameter order as the plain colours.
                Pair p = PairAt(PairOf(it));
                a = ItemIcons.DrawPattern(IconA[band], Color.Lerp(p.a.blade, p.a.tip, 0.4f), p.a.trim, Soft(p.a.glow, p.a.blade, 0.15f), p.a.cord);
                b = ItemIcons.DrawPattern(iconB[band], Color.Lerp(p.b.blade, p.b.tip, 0.4f), p.b.trim, Soft(p.b.glow, p.b.blade, 0.15f), p.b.cord);
            }
            var pa = a.GetPixels32(); var pb = b.GetPixels32();
            // Any pixel of the mirrored blade with non-zero alpha overwrites the first one, so b
            // is drawn on top where the blades cross. The loop stops at the shorter pixel array.
            for (int i = 0; i < pa.Length && i < pb.Length; i++) if (pb[i].a > 0) pa[i] = pb[i];
            // The result takes a's size and is hidden and not saved with the scene, so the caller
            // owns it and must destroy it.
            var t = new Texture2D(a.width, a.height, TextureFormat.RGBA32, false)
            { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            t.SetPixels32(pa);
            t.Apply();
            // The two intermediate textures are freed; outside play mode Unity requires
            // DestroyImmediate.
            if (Application.isPlaying) { UnityEngine.Object.Destroy(a); UnityEngine.Object.Destroy(b); }
            else { UnityEngine.Object.DestroyImmediate(a); UnityEngine.Object.DestroyImmediate(b); }
            return t;
        }

        /// <summary>
        /// The key depends only on the item's pair index, so items with the same pair produce the
        /// same key.
        /// </summary>
        public static string IconKey(Item it) { return "_tb" + PairOf(it); }
    }
}
