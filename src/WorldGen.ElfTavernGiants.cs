/*
 * Builds the elf city's tavern out of cubes and plants the giant trees of the surrounding forest.
 * ElfTopMark records the highest top of placed geometry in each 4 m cell, and ElfTopAt reads it
 * back so a canopy can be raised above what lies beneath it. ElfGiantForest clears the tree store,
 * lays a staggered grid of large seeds and then a 9 m fill pass of smaller ones, sending each seed
 * to ElfGiantTry. ElfGiantTry walks the ElfGiantProbe offsets, asks ElfGiantFit for the free
 * radius and ElfGiantSpotOk about the trunk ring, and shrinks the radius until the canopy height
 * fits. Trees stored through ElfGiantAdd go into a list, a bounding box and a grid of center cells
 * that ElfGiantFit, ElfGiantCovered and ElfGiantClear search.
 */
namespace SelvaNex
{
    public partial class WorldGen
    {
        void ElfTavern(float lx, float lz)
        {
            // p is the lot center mapped through ElfP; every offset below is relative to cx, cz,
            // with the walls at ±9 in x and ±13 in z for the 18 by 26 footprint.
            UnityEngine.Vector2 p = ElfP(lx, lz); float cx = p.x, cz = p.y;
            // a laje do chão e o pé das paredes acompanham o ponto MAIS ALTO do lote,
            // senão as paredes ficam flutuando e o lado de baixo fica aberto.
            float gm = float.MinValue;
            // Samples a 3 by 3 grid at offsets ±9 and ±13: the center, the edge midpoints and the
            // corners of the footprint.
            for (int qi = -1; qi <= 1; qi++) for (int qj = -1; qj <= 1; qj++) gm = UnityEngine.Mathf.Max(gm, Ground(cx + qi * 9f, cz + qj * 13f));
            Cube(cx, gm - 4f, cz, 21, 4.5f, 29, EStoneD, true);                                // base de pedra
            // fy = gm + 0.5 matches the top of the 4.5-tall stone base set at gm - 4, so the
            // ground floor rests on the slab.
            float fy = gm + 0.5f;                                                               // piso térreo
            // The steps run outward from the −x wall, each one 0.7 further out and 0.2 lower, with
            // heights 1.1, 1.0 and 0.9, which makes −x the entrance side.
            for (int k = 0; k < 3; k++) Cube(cx - 9f - 1.9f - k * 0.7f, gm - 0.6f - k * 0.2f, cz, 0.7f, 1.1f - k * 0.1f, 6f, EStone2, true);               // três degraus da entrada
            ElfShell(cx, fy, cz, 18, 26, 7f, EStone2, true, -1, 3.4f, 4.4f);
            ElfWallTex(cx, fy, cz, 18, 26, 7f, EStone2, 77, true, true, -1f, 2f, 4.6f);
            ElfMossBase(cx, fy, cz, 18, 26, 77);
            // The upper floor starts at fy + 7, the wall height given to ElfShell, and is 0.4
            // narrower than the shell; the roof at fy + 11.6 sits on its top and overhangs it by 1
            // on each side.
            Cube(cx, fy + 7f, cz, 17.6f, 4.6f, 25.6f, EStone, true);                            // sobrado
            ElfWindows(cx, fy + 7f, cz, 17.6f, 25.6f, 4.6f, true);             // janelas do sobrado
            ElfWindows(cx, fy + 7f, cz, 17.6f, 25.6f, 4.6f, false);
            ElfGableRoof(cx, fy + 7f + 4.6f, cz, 19.6f, 27.6f, 10.8f, false, ERoofs[4]);    // telhado de duas águas
            // zz takes -10, -6, -2, 2, 6 and 10, and the 10.01 bound absorbs float drift. On the
            // −x side only |zz| > 3 is kept, so -2 and 2 are dropped around the entrance: four
            // windows there and six on +x, each with a gold lintel at fy + 3.8.
            for (int sd = -1; sd <= 1; sd += 2) for (float zz = -10f; zz <= 10.01f; zz += 4f) { if (sd > 0 || UnityEngine.Mathf.Abs(zz) > 3f) { Cube(cx + sd * 9.03f, fy + 1.4f, cz + zz, 0.08f, 2.4f, 1.4f, EWin, false, true, true); Cube(cx + sd * 9.06f, fy + 3.8f, cz + zz, 0.1f, 0.25f, 1.6f, EGold); } }        // janelinhas de vidro nas laterais (fora o vão da entrada)
            Cube(cx - 9f - FallSteep, fy + 5f, cz + 3.2f, 0.12f, 1.4f, 1.8f, C("6b4430")); Cube(cx - 9f - 0.98f, fy + 5.25f, cz + 3.2f, 0.06f, FallSteep, 1.1f, C("ffc04a"), false, true); Cube(cx - 9f - ChunkFadeTime, fy + 6.5f, cz + 3.2f, FallSteep, 0.1f, 0.1f, C("6b4430"));       // janela no alto da fachada
            // balcão comprido da taberna
            UnityEngine.Color cS = C(""), cW = C("6b4430"), cE = C("a87a50");
            // bcX = cx + 5.8 sets the counter 3.2 in from the +x wall and parallel to it; the gold
            // strip at bcX - 0.52 is on the room side.
            float bcX = cx + 9f - 3.2f; Cube(bcX, fy, cz, 1, 1.1f, 13, cW, true); Cube(bcX, fy + 1.1f, cz, 1.3f, 0.12f, 13.2f, cE); Cube(bcX - 0.52f, fy + 0.3f, cz, 0.04f, 0.5f, 12.6f, EGold);
            // A back shelf stands against the +x wall behind the counter, and the runes below are
            // set just in front of it.
            Cube(cx + 9f - 0.75f, fy, cz, ChunkFadeTime, 3.2f, 15.6f, cS, true);
            string[] glow = { "8af0ff", "b8ff9a", "ffd27a", "d6a8ff", "ff9ac0" };   // cores das runas
            // There are three rows 0.85 apart, with columns every 26 * 0.54 / 11 ≈ 1.28 along z
            // from cz - 7.02. The color index (tk + kh) % 5 shifts by one per row, so the colors
            // run diagonally.
            for (int kh = 0; kh < 3; kh++) for (int tk = 0; tk < ElfSpotRuneTable; tk++) Cube(cx + 9f - 1.1f, fy + FallSteep + kh * 0.85f, cz - 7.02f + tk * 26f * 0.54f / 11f, 0.22f, 0.45f, 0.22f, C(glow[(tk + kh) % glow.Length]), false, true);   // runas do balcão
            // barris nos dois cantos atrás do balcão
            foreach (float cxx in new float[] { -11.2f, 11.2f })
            {
                // The barrels sit at cz ± 11.2, beyond both ends of the 13-long counter; the two
                // thin, wider slabs at fy + 0.4 and fy + 1 form the hoops.
                Cube(cx + 9f - 1.5f, fy, cz + cxx, 1.4f, 1.5f, 1.4f, C(""), true); Cube(cx + 9f - 1.5f, fy + 0.4f, cz + cxx, 1.5f, 0.12f, 1.5f, C("")); Cube(cx + 9f - 1.5f, fy + 1f, cz + cxx, 1.5f, 0.12f, 1.5f, C(""));      // barril com dois aros
            }
            ElfSpotAdd(bcX + 1.1f, fy, cz, -90, 2);                                                  // o taverneiro, atrás do balcão
            for (int si = 0; si < 5; si++)
            {
                // Stools are spaced 26 * 0.4 / 4 = 2.6 apart, at z offsets -5.2, -2.6, 0, 2.6 and
                // 5.2 on the room side. Each gets a sit spot with yaw 90, against the keeper's
                // -90.
                float czz = cz - 5.2f + si * 26f * 0.4f / 4f; Cube(bcX - 1.3f, fy, czz, 0.25f, 0.5f, 0.25f, cW); Cube(bcX - 1.3f, fy + 0.45f, czz, 0.7f, 0.12f, 0.7f, C(""));   // banquinhos do balcão
                ElfSpotAdd(bcX - 1.3f, fy, czz, 90f, 1, "Sentar no balcão");
            }
            // lareira na parede do fundo
            float bz = cz + 13f - 1f; Cube(cx - 2f, fy, bz, 3.6f, 3.6f, 1.4f, C(""), true); Cube(cx - 2f, fy + 0.3f, bz - 0.45f, 2f, 1.1f, ChunkFadeTime, C(""), false, true); Cube(cx - 2f, fy + 0.3f, bz - 0.5f, 1.2f, ChunkFadeTime, 0.5f, C(""), false, true);
            // elfTavernFire is stored at fire height, offset by FallSteep toward the room; bz = cz
            // + 12 puts the hearth 1 inside the +z wall.
            Cube(cx - 2f, fy + 3.6f, bz, 4, 0.3f, 1.6f, EGold); elfTavernFire = new UnityEngine.Vector3(cx - 2f, fy + 0.8f, bz - FallSteep);
            // estrado no canto, com lugar pra sentar
            Cube(cx - 9f + V, fy, cz - 13f + V, 4.2f, 0.4f, 4.2f, cE, true); ElfSpotAdd(cx - 9f + V, fy + 0.4f, cz - 13f + V, 45, 3);
            // duas colunas de três mesinhas
            float[] _txs = { cx - 3.4f, cx + 1.6f }, _tzs = { cz - 6.5f, cz, cz + 6.5f };
            foreach (float tx in _txs) foreach (float tz in _tzs)
                {
                    // Only (cx - 3.4, cz - 6.5) meets both tests, so five of the six tables are
                    // built.
                    if (tx < cx - 2f && tz < cz - 5f) continue;       // deixa livre o canto do estrado
                    Cube(tx, fy, tz, 0.4f, 0.8f, 0.4f, cW, true);
                    Cube(tx, fy + 0.8f, tz, 2.2f, 0.14f, 2.2f, cE, true); Cube(tx, fy + 0.94f, tz, 0.18f, 0.3f, 0.18f, C(""), false, true); Cube(tx + 0.5f, fy + 0.94f, tz - 0.4f, 0.25f, 0.3f, 0.25f, C(""));              // mesinha + caneca
                    foreach (float[] bd in new[] { new float[] { 1.7f, 0 }, new float[] { -1.7f, 0 }, new float[] { 0, 1.7f }, new float[] { 0, -1.7f } })
                    {
                        // bd is the offset from the table to a stool, 1.7 along one axis, which
                        // gives one stool per side.
                        float sx = tx + bd[0], sz = tz + bd[1]; Cube(sx, fy, sz, 0.7f, 0.5f, 0.7f, cS);                      // banquinho
                        // The backrest is pushed 0.3 further from the table along the axis of bd;
                        // the other component stays 0.
                        float bvx = bd[0] != 0 ? UnityEngine.Mathf.Sign(bd[0]) * 0.3f : 0, bvz = bd[1] != 0 ? UnityEngine.Mathf.Sign(bd[1]) * 0.3f : 0;  // encosto do lado de fora
                        // The backrest is thin (0.1) along bd and the full stool width (0.7)
                        // across it, so it covers the stool's outer edge.
                        Cube(sx + bvx, fy + 0.5f, sz + bvz, bd[0] != 0 ? 0.1f : 0.7f, 0.85f, bd[1] != 0 ? 0.1f : 0.7f, cW);
                        // -bd points from the stool back to the table, so the yaw passed in faces
                        // the table.
                        ElfSpotAdd(sx, fy, sz, YawOf(-bd[0], -bd[1]), 1, "Sentar à mesa");
                    }
                }
            // vasos de flor pendurados sob o sobrado, em três fileiras
            foreach (float jf in new[] { cz - 7f, cz, cz + 7f })
            {
                // Each pot hangs below the underside of the upper floor at fy + 7: a cord from fy
                // + 5.5, the pot at fy + 5 and a leafy top at fy + 5.45. The next line repeats the
                // set at x = cx + 2.
                Cube(cx - 3f, fy + 7f - 1.5f, jf, 0.06f, 1.2f, 0.06f, cW); Cube(cx - 3f, fy + 7f - 2f, jf, 0.5f, 0.5f, 0.5f, C(""), false, true); Cube(cx - 3f, fy + 7f - 1.55f, jf, 0.7f, 0.06f, 0.7f, C("6fa452"));
                Cube(cx + 2f, fy + 7f - 1.5f, jf, 0.06f, 1.2f, 0.06f, cW); Cube(cx + 2f, fy + 7f - 2f, jf, 0.5f, 0.5f, 0.5f, C(""), false, true); Cube(cx + 2f, fy + 7f - 1.55f, jf, 0.7f, 0.06f, 0.7f, C("6fa452"));
            }
            // hera nas paredes de pedra
            ElfVine(cx - 9f - 0.3f, fy, cz - 13f + 1f, 9f);
            ElfVine(cx - 9f - 0.3f, fy, cz + 13f - 1f, 7f);
            ElfVine(cx + 9f + 0.3f, fy, cz + 4f, LotHalf);
            // elfTavernArea is the inside of the 18 by 26 walls, shrunk by 0.5 on every side.
            hasElfTavern = true; elfTavernArea = UnityEngine.Rect.MinMaxRect(cx - 9f + 0.5f, cz - 13f + 0.5f, cx + 9f - 0.5f, cz + 13f - 0.5f);
            // Two lights hang at fy + 4.5, below the upper floor, one in each half along z.
            elfIndoorLights.Add(new UnityEngine.Vector3(cx, fy + 4.5f, cz - 4f)); elfIndoorLights.Add(new UnityEngine.Vector3(cx, fy + 4.5f, cz + 5f));
            // reserva o lote da taberna, com folga em volta
            ElfKeepRect(cx - 9f - 6f, cz - 13f - 4f, cx + 9f + 4f, cz + 13f + 4f);
        }
        /// <summary>
        /// v % 4 picks the main color and (v + 1) % 4 the top one, each passed through Sw. When v %
        /// 3 == 0, four berries go at x offsets -0.675, -0.225, 0.225 and 0.675 times s, with z
        /// alternating ±0.4s; their 0.25 size is not scaled by s.
        /// </summary>
        void ElfBush(float x, float g, float z, float s, int v) { UnityEngine.Color[] c = { C(""), C(""), C(""), C("6fae52") }; Cube(x, g, z, 2.2f * s, 1.3f * s, 2f * s, Sw(c[v % 4], 0.2f)); Cube(x + 0.5f * s, g + FallSteep * s, z - 0.3f * s, 1.5f * s, FallSteep * s, 1.5f * s, Sw(c[(v + 1) % 4], 0.3f)); if (v % 3 == 0) for (int k = 0; k < 4; k++) Cube(x + (k - 1.5f) * 0.45f * s, g + 1.3f * s, z + ((k & 1) - 0.5f) * 0.8f * s, 0.25f, 0.25f, 0.25f, k % 2 == 0 ? C("") : C("")); }  // arbusto, às vezes com frutinhas
        // Mapa de alturas da cidade em 280x470 células (1 célula = 4m): pras árvores
        // gigantes da floresta saberem onde já tem construção.
        void ElfTopMark(UnityEngine.Vector3 min, UnityEngine.Vector3 max)
        {
            if (elfGiantBusy) return;
            // The map is allocated on first use as ElfKW * ElfKH zeros, so an unmarked cell reads
            // as height 0.
            if (elfTopY == null) elfTopY = new float[ElfKW * ElfKH];
            // Cells are 4 m wide, counted from ElfKx0 and ElfKz0. Taking 0.01 off max stops a box
            // that ends exactly on a cell border from marking the next cell: x from 0 to 8 past
            // ElfKx0 gives i0 = 0 and i1 = floor(7.99 / 4) = 1.
            int i0 = UnityEngine.Mathf.FloorToInt((min.x - ElfKx0) / 4f), i1 = UnityEngine.Mathf.FloorToInt((max.x - ElfKx0 - 0.01f) / 4f);
            int j0 = UnityEngine.Mathf.FloorToInt((min.z - ElfKz0) / 4f), j1 = UnityEngine.Mathf.FloorToInt((max.z - ElfKz0 - 0.01f) / 4f);
            // A box wholly outside the map is ignored; one partly outside is clamped below to
            // columns 0..279 and rows 0..469.
            if (i1 < 0 || j1 < 0 || i0 >= ElfKW || j0 >= ElfKH) return;
            for (int j = UnityEngine.Mathf.Max(0, j0); j <= UnityEngine.Mathf.Min(469, j1); j++)
                for (int i = UnityEngine.Mathf.Max(0, i0); i <= UnityEngine.Mathf.Min(279, i1); i++)
                {
                    // Each cell keeps its maximum top, so the order in which boxes are marked does
                    // not matter.
                    int q = j * ElfKW + i; if (max.y > elfTopY[q]) elfTopY[q] = max.y;
                }
        }
        /// <summary>
        /// Returns the highest marked top among cells whose centers lie within r + 2.88 of (x, z).
        /// 2.88 is just over half a cell diagonal (2.83), so cells that reach into the circle
        /// count. The result is 0 when there is no map, and best never drops below 0.
        /// </summary>
        float ElfTopAt(float x, float z, float r)
        {
            float[] t = elfTopY; if (t == null) return 0f;
            int i0 = UnityEngine.Mathf.FloorToInt((x - r - ElfKx0) / 4f), i1 = UnityEngine.Mathf.FloorToInt((x + r - ElfKx0) / 4f);
            int j0 = UnityEngine.Mathf.FloorToInt((z - r - ElfKz0) / 4f), j1 = UnityEngine.Mathf.FloorToInt((z + r - ElfKz0) / 4f);
            float ro = (r + 2.88f) * (r + 2.88f), best = 0f;
            for (int j = UnityEngine.Mathf.Max(0, j0); j <= UnityEngine.Mathf.Min(469, j1); j++)
                for (int i = UnityEngine.Mathf.Max(0, i0); i <= UnityEngine.Mathf.Min(279, i1); i++)
                {
                    // A cell no higher than the current best is skipped before the distance test.
                    float h = t[j * ElfKW + i]; if (h <= best) continue;
                    float ex = ElfKx0 + (i + 0.5f) * 4f - x, gz = ElfKz0 + (j + 0.5f) * 4f - z;
                    if (ex * ex + gz * gz <= ro) best = h;
                }
            return best;
        }
        /// <summary>
        /// The bounds start inverted at MaxValue and MinValue, so the first ElfGiantAdd sets them
        /// outright.
        /// </summary>
        void ElfGiantReset() { elfGiants.Clear(); elfGiantGrid.Clear(); elfGiantMaxR = 0; elfGiantX0 = elfGiantZ0 = float.MaxValue; elfGiantX1 = elfGiantZ1 = float.MinValue; }
        void ElfGiantAdd(float x, float z, float r, float cb)
        {
            // The Vector4 packs x, z, the radius and cb; i is the list index that the grid stores.
            int i = elfGiants.Count; elfGiants.Add(new UnityEngine.Vector4(x, z, r, cb));
            elfGiantMaxR = UnityEngine.Mathf.Max(elfGiantMaxR, r);
            elfGiantX0 = UnityEngine.Mathf.Min(elfGiantX0, x - r); elfGiantX1 = UnityEngine.Mathf.Max(elfGiantX1, x + r);
            elfGiantZ0 = UnityEngine.Mathf.Min(elfGiantZ0, z - r); elfGiantZ1 = UnityEngine.Mathf.Max(elfGiantZ1, z + r);
            // Only the cell holding the center lists the tree, though its disk can reach other
            // cells, so each query widens its search by elfGiantMaxR.
            long k = Key2(UnityEngine.Mathf.FloorToInt(x / ElfGiantCell), UnityEngine.Mathf.FloorToInt(z / ElfGiantCell));
            System.Collections.Generic.List<int> l;
            if (!elfGiantGrid.TryGetValue(k, out l)) elfGiantGrid[k] = l = new System.Collections.Generic.List<int>();
            l.Add(i);
        }
        // quanto raio cabe na posição (x,z): limitado pela clareira aberta e pelos aros
        // das árvores gigantes já plantadas em volta.
        float ElfGiantFit(float x, float z, float cap)
        {
            // fit starts as the distance from (x, z) to the rim of the clearing of radius ElfOpenR
            // around the ElfP-mapped ElfOpenL, capped at cap. It is negative inside the clearing.
            UnityEngine.Vector2 L = ElfP(ElfOpenL.x, ElfOpenL.y);
            float fit = UnityEngine.Mathf.Min(cap, new UnityEngine.Vector2(x - L.x, z - L.y).magnitude - ElfOpenR);
            // With no trees, or no room left, the clearing bound is returned as it is.
            if (elfGiants.Count == 0 || fit <= 0) return fit;
            // Any tree that can cut into radius cap has its center within cap + elfGiantMaxR, so
            // only grid cells in that reach are scanned.
            float reach = cap + elfGiantMaxR;
            int i0 = UnityEngine.Mathf.FloorToInt((x - reach) / ElfGiantCell), i1 = UnityEngine.Mathf.FloorToInt((x + reach) / ElfGiantCell);
            int j0 = UnityEngine.Mathf.FloorToInt((z - reach) / ElfGiantCell), j1 = UnityEngine.Mathf.FloorToInt((z + reach) / ElfGiantCell);
            for (int j = j0; j <= j1; j++) for (int i = i0; i <= i1; i++)
                {
                    System.Collections.Generic.List<int> l; if (!elfGiantGrid.TryGetValue(Key2(i, j), out l)) continue;
                    for (int k = 0; k < l.Count; k++)
                    {
                        UnityEngine.Vector4 g = elfGiants[l[k]];
                        float dx = g.x - x, dz = g.y - z;
                        // The free radius to a tree is the center distance minus its radius and a
                        // gap of ChunkFadeTime. It goes negative under an existing canopy.
                        fit = UnityEngine.Mathf.Min(fit, UnityEngine.Mathf.Sqrt(dx * dx + dz * dz) - g.z - ChunkFadeTime);
                    }
                }
            return fit;
        }
        // (x,z) cai dentro do raio de alguma árvore gigante já plantada
        bool ElfGiantCovered(float x, float z)
        {
            // Scans the cells within elfGiantMaxR; because of the strict <, a point exactly on a
            // rim is not covered.
            if (elfGiants.Count == 0) return false;
            int i0 = UnityEngine.Mathf.FloorToInt((x - elfGiantMaxR) / ElfGiantCell), i1 = UnityEngine.Mathf.FloorToInt((x + elfGiantMaxR) / ElfGiantCell);
            int j0 = UnityEngine.Mathf.FloorToInt((z - elfGiantMaxR) / ElfGiantCell), j1 = UnityEngine.Mathf.FloorToInt((z + elfGiantMaxR) / ElfGiantCell);
            for (int j = j0; j <= j1; j++) for (int i = i0; i <= i1; i++)
                {
                    System.Collections.Generic.List<int> l; if (!elfGiantGrid.TryGetValue(Key2(i, j), out l)) continue;
                    for (int k = 0; k < l.Count; k++) { UnityEngine.Vector4 g = elfGiants[l[k]]; float dx = g.x - x, dz = g.y - z; if (dx * dx + dz * dz < g.z * g.z) return true; }
                }
            return false;
        }
        // (x,z) com raio r ainda não encosta no aro de árvore gigante já plantada
        bool ElfGiantClear(float x, float z, float r)
        {
            if (elfGiants.Count == 0) return true;
            // The bounding box around all disks answers for far points without any grid lookup.
            if (x + r < elfGiantX0 || x - r > elfGiantX1 || z + r < elfGiantZ0 || z - r > elfGiantZ1) return true;
            float reach = r + elfGiantMaxR;
            int i0 = UnityEngine.Mathf.FloorToInt((x - reach) / ElfGiantCell), i1 = UnityEngine.Mathf.FloorToInt((x + reach) / ElfGiantCell);
            int j0 = UnityEngine.Mathf.FloorToInt((z - reach) / ElfGiantCell), j1 = UnityEngine.Mathf.FloorToInt((z + reach) / ElfGiantCell);
            for (int j = j0; j <= j1; j++) for (int i = i0; i <= i1; i++)
                {
                    System.Collections.Generic.List<int> l; if (!elfGiantGrid.TryGetValue(Key2(i, j), out l)) continue;
                    for (int k = 0; k < l.Count; k++)
                    {
                        var g = elfGiants[l[k]]; float dx = g.x - x, dz = g.y - z, rr = r + g.z;
                        // Disks overlap when the center distance is below the sum of the radii;
                        // disks that exactly touch still count as clear.
                        if (dx * dx + dz * dz < rr * rr) return false;
                    }
                }
            return true;
        }
        /// <summary>
        /// Builds offsets ordered by distance: the center, then five rings where ring a has 6 + 2a
        /// points at radius 3.6a (8 to 16 points at 3.6 to 18), 61 in all. Odd rings are turned by
        /// half a step. ElfGiantTry relies on this order to stop at the first offset past its
        /// search radius.
        /// </summary>
        static UnityEngine.Vector2[] MakeElfGiantProbe()
        {
            var l = new System.Collections.Generic.List<UnityEngine.Vector2>();
            l.Add(UnityEngine.Vector2.zero);
            for (int a = 1; a <= 5; a++) { int n = 6 + a * 2; float rd = a * 3.6f; for (int k = 0; k < n; k++) { float th = (k + (a & 1) * 0.5f) * UnityEngine.Mathf.PI * 2 / n; l.Add(new UnityEngine.Vector2(UnityEngine.Mathf.Cos(th), UnityEngine.Mathf.Sin(th)) * rd); } }
            return l.ToArray();
        }
        /// <summary>
        /// Trunk width grows with h and r and is clamped to 3..5.2. For example, h = 45 and r = 24
        /// give 2 + 1.125 + 0.96 = 4.085.
        /// </summary>
        static float ElfGiantTw(float h, float r) { return UnityEngine.Mathf.Clamp(2f + h * 0.025f + r * 0.04f, 3f, 5.2f); }
        // o anel do tronco tem que cair em chão plano da cidade, longe de ruas, portas,
        // praças, lagos e de tudo o que já foi posto.
        bool ElfGiantSpotOk(float x, float z, float rr, out float g)
        {
            // g is set before any check, so the out value is defined even when the spot is
            // rejected.
            g = Ground(x, z);
            if (!InElfCity(x, z)) return false;
            // The ground at the center must be within 1.2 of ElfTop or of ElfHigh.
            if (UnityEngine.Mathf.Abs(g - ElfTop) > 1.2f && UnityEngine.Mathf.Abs(g - ElfHigh) > 1.2f) return false;   // só no bairro baixo ou no planalto
            if (ElfKept(x, z)) return false;
            // Eight directions 45° apart: the ground at distance rr must stay within 1.4 of g, and
            // neither that point nor the one at rr/2 may be reserved.
            for (int k = 0; k < 8; k++)
            {
                float th = k * UnityEngine.Mathf.PI * 0.25f, c = UnityEngine.Mathf.Cos(th), s = UnityEngine.Mathf.Sin(th);
                float x2 = x + c * rr, z2 = z + s * rr;
                if (UnityEngine.Mathf.Abs(Ground(x2, z2) - g) > 1.4f || ElfKept(x2, z2) || ElfKept(x + c * rr * 0.5f, z + s * rr * 0.5f)) return false;
            }
            if (!ElfSolidFree(x, z, rr)) return false;
            if (TrainKeep(x, z)) return false;      // nem em cima do trilho da ferrovia
            UnityEngine.Vector2 pp = new UnityEngine.Vector2(x, z);
            // Roads need rr + 3 of clearance, tested by squared distance to each segment.
            foreach (var sg in elfRoadSegs) if (SegDist2(pp, new UnityEngine.Vector2(sg.x, sg.y), new UnityEngine.Vector2(sg.z, sg.w)) < (rr + 3f) * (rr + 3f)) return false;
            // rel is split into fu along the door vector and sd across it. A box from 1 + rr
            // behind the door to 6 + rr in front, and 2.4 + rr to each side, must stay free.
            foreach (var dr in elfDoors) { UnityEngine.Vector2 dv = new UnityEngine.Vector2(dr.z, dr.w), rel = pp - new UnityEngine.Vector2(dr.x, dr.y); float fu = UnityEngine.Vector2.Dot(rel, dv), sd = UnityEngine.Mathf.Abs(rel.x * -dv.y + rel.y * dv.x); if (fu > -1f - rr && fu < 6f + rr && sd < 2.4f + rr) return false; }
            // Each list here is a disk test with its own margin. Plazas use their radius in z plus
            // rr + 2, and ponds take x and z with a radius in w. Fountains use LotHalf + rr,
            // bridge ends rr + 8, stair ends rr + 6, sentries and spots rr + 2, and walk points rr
            // + 1.5.
            foreach (var pz in elfPlazas) { UnityEngine.Vector2 rl = pp - new UnityEngine.Vector2(pz.x, pz.y); if (rl.sqrMagnitude < (pz.z + rr + 2f) * (pz.z + rr + 2f)) return false; }
            foreach (var pd in elfPonds) { UnityEngine.Vector2 rl = pp - new UnityEngine.Vector2(pd.x, pd.z); if (rl.sqrMagnitude < (pd.w + rr + 2f) * (pd.w + rr + 2f)) return false; }
            foreach (var fP in elfPlazaFountains) { UnityEngine.Vector2 rl = pp - new UnityEngine.Vector2(fP.x, fP.z); if (rl.sqrMagnitude < (LotHalf + rr) * (LotHalf + rr)) return false; }
            foreach (var be in elfBridgeEnds) { UnityEngine.Vector2 rl = pp - new UnityEngine.Vector2(be.x, be.y); if (rl.sqrMagnitude < (rr + 8f) * (rr + 8f)) return false; }
            foreach (var se in elfStairEnds) { UnityEngine.Vector2 rl = pp - new UnityEngine.Vector2(se.x, se.y); if (rl.sqrMagnitude < (rr + 6f) * (rr + 6f)) return false; }
            foreach (var sn in elfSentries) { UnityEngine.Vector2 rl = pp - new UnityEngine.Vector2(sn.x, sn.z); if (rl.sqrMagnitude < (rr + 2f) * (rr + 2f)) return false; }
            foreach (var sp in elfSpots) { UnityEngine.Vector2 rl = pp - new UnityEngine.Vector2(sp.pos.x, sp.pos.z); if (rl.sqrMagnitude < (rr + 2f) * (rr + 2f)) return false; }
            foreach (var wk in elfWalks) foreach (var w in wk) { UnityEngine.Vector2 rl = pp - new UnityEngine.Vector2(w.x, w.z); if (rl.sqrMagnitude < (rr + 1.5f) * (rr + 1.5f)) return false; }
            return true;
        }
        // altura mínima da copa: acima do topo mais alto da cidade sob a árvore e 20m
        // acima do chão em todo o raio.
        float ElfGiantNeedY(float x, float z, float r)
        {
            // Starts from the tallest marked top within r + 2, which is 0 if nothing is marked.
            float need = ElfTopAt(x, z, r + 2f);
            // Samples the disk on a 6 m grid starting at -r; for r = 16 the offsets are -16, -10,
            // -4, 2, 8 and 14.
            for (float dz = -r; dz <= r; dz += 6f) for (float dx = -r; dx <= r; dx += 6f)
                {
                    if (dx * dx + dz * dz > r * r) continue;
                    need = UnityEngine.Mathf.Max(need, Ground(x + dx, z + dz) + 20f);
                }
            return need;
        }
        // floresta de árvores gigantes: uma grade de sementes desencontrada e depois
        // um preenchimento fino com árvores menores.
        void ElfGiantForest()
        {
            // The reset runs before the elfSolidOn check, so the store is left empty when that
            // flag is off.
            ElfGiantReset();
            if (!elfSolidOn) return;
            int l1 = 0;
            // Rows are 48.496 apart and odd rows shift by 28, half the 56 step, which staggers the
            // seeds; l1 counts the rows.
            for (float z = -462f; z <= 372f; z += 48.496f, l1++)
                for (float x = -562f + ((l1 & 1) != 0 ? 28f : 0f); x <= 422f; x += 56f)
                {
                    // needed and offset jitter the seed by h % 17 - 8 and (h >> 5) % 17 - 8,
                    // within -8..8 for non-negative h.
                    int h = ElfH(x * 3 + 11, z * 5 + 7, 211), needed = h % 17 - 8, offset = (h >> 5) % 17 - 8;
                    // In the large pass the radius is at most 24 + (h >> ElfSpotStoreKeeper) % 11
                    // and at least 16. The search reaches 18.5, covering all five probe rings.
                    ElfGiantTry(x + needed, z + offset, 24f + (h >> ElfSpotStoreKeeper) % 11, 16f, 18.5f, h);
                }
            // árvores menores nos vãos que a grade acima deixou
            for (float z = -466f; z <= 376f; z += 9f) for (float x = -566f; x <= 426f; x += 9f)
                {
                    // The fill pass runs every 9 m and skips points already under a canopy or with
                    // ground below 99.
                    UnityEngine.Vector2 p = ElfP(x, z); if (ElfGiantCovered(p.x, p.y) || Ground(p.x, p.y) < 99) continue;
                    // Smaller trees take a radius of at most 14 + (h >> 8) % 9 and at least
                    // LotHalf. A search of 7.5 reaches only the center and the rings at 3.6 and
                    // 7.2.
                    int h = ElfH(x * 7 + 3, z * 3 + 5, 212); ElfGiantTry(x, z, 14f + (h >> 8) % 9, LotHalf, 7.5f, h);
                }
        }
        // procura em volta de (lx,lz) a primeira posição onde cabe uma árvore; o raio
        // encolhe 18% por tentativa até a copa ficar a no máximo 72m do chão
        bool ElfGiantTry(float lx, float lz, float rmax, float rmin, float search, int h)
        {
            // largura do tronco e o anel que tem que caber em chão livre
            float tw = ElfGiantTw(45f, rmax), rr = tw + 1.2f;
            // tw is fixed per seed from h = 45 and rmax, and rr = tw + 1.2 is the ring that
            // ElfGiantSpotOk checks at every probe.
            for (int i = 0; i < ElfGiantProbe.Length; i++)
            {
                var off = ElfGiantProbe[i];
                // The probe offsets grow in distance, so the first one past search ends the scan.
                if (off.sqrMagnitude > search * search) break;
                UnityEngine.Vector2 pos = ElfP(lx + off.x, lz + off.y);
                float fit = ElfGiantFit(pos.x, pos.y, rmax), g;
                if (fit < rmin) continue;
                if (!ElfGiantSpotOk(pos.x, pos.y, rr, out g)) continue;
                // rep, 30 to 38 for non-negative h, is the lowest canopy height above the ground.
                float rep = 30f + h % 9, nd = 0, need = 0;
                bool ok = false;
                // Each failed try shrinks fit by 18%. With rmax 24 and rmin 16 the tries are 24,
                // 19.68 and 16.14; then 13.23 falls below rmin and the loop stops.
                for (int tries = 0; tries < 4 && fit >= rmin; fit *= 0.82f, tries++)
                {
                    need = ElfGiantNeedY(pos.x, pos.y, fit);
                    // nd is the canopy height: at least rep above the ground and 6 to 9 above
                    // need.
                    nd = UnityEngine.Mathf.Max(g + rep, need + 6f + (h >> 4) % 4);
                    // A smaller radius lowers need, since fewer marked tops and ground samples
                    // fall under it; the first height within 72 of g is accepted.
                    if (nd - g <= 72f) { ok = true; break; }
                }
                if (!ok || fit < rmin) continue;
                // The radius that passed is used; nd - need is the room left above the tallest
                // thing beneath, and the first accepted probe ends the search.
                ElfCityGiant(pos.x, g, pos.y, fit, nd, nd - need, tw, h);
                return true;
            }
            return false;
        }
        // camada da copa: cruz de dois retângulos, com um quadrado no meio se pedido
        void ElfGiantLayer(float x, float y, float z, float r, float th, UnityEngine.Color c, bool square)
        {
            // For r = 10 the two crossing slabs are 18.4 by 7.6 each way, and the optional square
            // is 14 by 14.
            Cube(x, y, z, 1.84f * r, th, 0.76f * r, c);
            Cube(x, y, z, 0.76f * r, th, 1.84f * r, c);
            if (square) Cube(x, y, z, 1.4f * r, th, 1.4f * r, c);
        }
        void ElfGiantLamp(float x, float yTop, float z, float len, bool blue)
        {
            // y is len below yTop. The rod starts there and is 0.4 longer than len, and the cap,
            // glass body, base and finial then step down from y to y - 2.3.
            float y = yTop - len;
            Cube(x, y, z, 0.1f, len + 0.4f, 0.1f, C("")); Cube(x, y - 0.25f, z, 1.3f, 0.25f, 1.3f, EGold); Cube(x, y - 1.75f, z, 0.95f, 1.5f, 0.95f, blue ? C("") : ELamp, false, true, true); Cube(x, y - 2f, z, 1.15f, 0.25f, 1.15f, EGold); Cube(x, y - 2.3f, z, 0.2f, 0.3f, 0.2f, EGoldD);
        }
    }
}
