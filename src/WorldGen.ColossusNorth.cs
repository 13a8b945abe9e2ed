/*
 * Lays out block geometry for the world: five kinds of arena ring around each colossus, a buoyed
 * sea lane north from the last dock with a lighthouse, a two-post gate near the -z edge, and a
 * standalone elf-town backdrop built in its own instance. Nearly every piece goes through Cube
 * with a position, size and color, and the builders read shared state such as colossi, docks,
 * Ground and IsDeep. Random layouts come from System.Random with fixed seeds, so a world
 * reproduces the same pieces as long as the number and order of random draws stays the same. The
 * class's field lists also sit here, and the backdrop path relies on a second instance getting its
 * own empty copies of them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        /// <summary>
        /// Each colossus gets a ring of set pieces chosen by its index in colossi: indices 0 to 3
        /// each have their own layout, and every later index shares the skeleton-and-crystal
        /// layout. A flat ring at radius 14 is added to every arena at the end.
        /// </summary>
        private void BuildColossusArenas()
        {
            for (int ci = 0; ci < colossi.Count; ci++)
            {
                WorldBoss wb = colossi[ci];
                // Snaps the boss to the terrain. gy then serves as the base height for the
                // branches that use it.
                float gy = Ground(wb.pos.x, wb.pos.z);
                wb.pos.y = gy;
                // Seeding by index makes each arena's jitter repeatable. R01 draws from this one
                // stream, so adding or reordering a draw shifts every later piece of the same
                // arena.
                System.Random r = new System.Random(4100 + ci);
                float R01() { return (float)r.NextDouble(); }
                float cx = wb.pos.x, cz = wb.pos.z;
                // Accent color from the boss's monster definition, used for the ornaments and the
                // inner ring.
                Color mf = MonsterDefs.Get(wb.def).fx;
                if (ci == 0)
                {
                    // 거대한 석주가 둘레에 늘어선 고리 — 일부는 쓰러진 석주
                    for (int k = 0; k < 14; k++)
                    {
                        // Pillars are spaced 360/14 degrees apart with up to 0.1 rad of jitter,
                        // and heights run from 6 to just under 15.
                        float ang = k / 14f * Mathf.PI * 2f + R01() * 0.1f;
                        float px = cx + Mathf.Cos(ang) * 78f, pz = cz + Mathf.Sin(ang) * 78f;
                        float h = 6f + R01() * 9f;
                        // k = 2, 7 and 12 give three toppled pillars lying flat; the other eleven
                        // stand.
                        if (k % 5 == 2)
                        {
                            Cube(px, 0.2f, pz, 9f, 1.6f, 1.8f, C("a8a89a"));
                        }
                        else
                        {
                            // Heights stack from the bottom: the shaft runs from -1 up to h, the
                            // cap sits on h and the accent cube on h + 0.6. These y values are
                            // absolute, not offset by gy.
                            Cube(px, -1f, pz, 2.4f, h + 1f, 2.4f, C("a8a89a"));
                            Cube(px + 1.25f, 0.5f, pz, 0.1f, h * 0.5f, 1.4f, C("706a60"), false, false, false);
                            Cube(px, h, pz, 3f, 0.6f, 3f, C("d6d2c8")); // 밑받침 — 머리 위 ~가슴 높이
                            Cube(px, h + 0.6f, pz, 0.8f, 0.8f, 0.8f, mf, false, true, false);
                        }
                    }
                }
                else if (ci == 1)
                {
                    // 넓은 장로의 방 — 중앙 높은 단과 열린 배관
                    for (int k = 0; k < 16; k++)
                    {
                        // Pillars have no angular jitter, so each lines up with the next for the
                        // lintels. Only the height uses R01, with one draw per pillar.
                        float ang = k / 16f * Mathf.PI * 2f;
                        float px = cx + Mathf.Cos(ang) * 80f, pz = cz + Mathf.Sin(ang) * 80f;
                        float h = 7f + R01() * 3f;
                        Cube(px, gy - 0.5f, pz, 2.2f, h + 0.5f, 1.6f, C("a8a090"));
                        // Even pillars get a lintel reaching to the next pillar, built as one
                        // axis-aligned box over both centers. For k = 0 the gap is about 6.1 in x
                        // and 30.6 in z, so the box measures about 8.3 by 32.2. It sits at this
                        // pillar's h, which can differ from the neighbor's.
                        if (k % 2 == 0)
                        {
                            float ang2 = (k + 1) / 16f * Mathf.PI * 2f;
                            float qx = cx + Mathf.Cos(ang2) * 80f, qz = cz + Mathf.Sin(ang2) * 80f;
                            Cube((px + qx) * .5f, gy + h, (pz + qz) * .5f, Mathf.Abs(qx - px) + 2.2f, 1.2f, Mathf.Abs(qz - pz) + 1.6f, C("98907e"));
                        }
                        // Every fourth pillar, four in all, carries an accent block at a little
                        // over half its height.
                        if (k % 4 == 0) Cube(px, gy + h * 0.55f, pz, 0.5f, 0.5f, 1.7f, mf, false, true, false);
                    }
                    // The dais sits about 64.6 from the center, inside the pillar ring of radius
                    // 80.
                    float ox0 = cx + 62f, oz0 = cz + 18f;
                    Cube(ox0, gy, oz0, 6f, 4f, 7f, C("f0ead8")); // 장로의 보좌 단
                    Cube(ox0, gy + 4f, oz0 - 1f, 5f, 2f, 5f, C("e0dac8"));
                    // Mirrors a beam and a post to each side of the dais.
                    foreach (float sx in new float[] { -1f, 1f })
                    {
                        Cube(ox0 + sx * 4.5f, gy + 4.5f, oz0, 4f, 1.2f, 1.2f, C("4a4a58")); // 가로들보
                        Cube(ox0 + sx * 6.8f, gy + 5.2f, oz0 + 1.2f, 1.2f, 4f, 1.2f, C("4a4a58")); // 기둥
                    }
                    Cube(ox0 - 1.4f, gy + 2f, oz0 + 3.55f, 1.2f, 1.2f, 0.2f, C("1a1418"));
                    Cube(ox0 + 1.4f, gy + 2f, oz0 + 3.55f, 1.2f, 1.2f, 0.2f, C("1a1418"));
                }
                else if (ci == 2)
                {
                    for (int k = 0; k < 18; k++)
                    {
                        // Each spire draws three values in order (angle jitter, radius 86 to 96,
                        // height 18 to 36).
                        float ang = k / 18f * Mathf.PI * 2f + R01() * 0.12f;
                        float d = 86f + R01() * 10f;
                        float px = cx + Mathf.Cos(ang) * d, pz = cz + Mathf.Sin(ang) * d;
                        float h = 18f + R01() * 18f;
                        // Each spire starts from the terrain under its own footprint rather than
                        // the arena's gy.
                        float gyp = Ground(px, pz);
                        // The three tapering tiers are 0.5h, 0.35h and 0.2h tall, stacked from gyp
                        // - 1. The top therefore ends at gyp - 1 + 1.05h, which is where every
                        // third spire gets its accent cube.
                        Cube(px, gyp - 1f, pz, 5f, h * 0.5f, 5f, C(""));
                        Cube(px, gyp - 1f + h * 0.5f, pz, 3.4f, h * 0.35f, 3.4f, C(""));
                        Cube(px, gyp - 1f + h * 0.85f, pz, 1.8f, h * 0.2f, 1.8f, C("b0b4ba"));
                        if (k % 3 == 0) Cube(px, gyp - 1f + h * 1.05f, pz, 0.9f, 0.9f, 0.9f, mf, false, true, false);
                        // Odd spires, nine in all, get a thin panel offset 2.6 in +x.
                        if (k % 2 == 1) Cube(px + 2.6f, gyp + h * 0.4f, pz, 0.25f, 3f, 1.6f, C("5a5289"), false, false, false); // 펼친 막
                    }
                }
                else if (ci == 3)
                {
                    // 아래로 내리는 계단 성
                    for (int k = 0; k < 24; k++)
                    {
                        // Skips k = 5, 11, 17 and 23, leaving 20 wall pieces. The skip comes
                        // before R01, so gaps consume no random draws.
                        if (k % 6 == 5) continue;
                        float ang = k / 24f * Mathf.PI * 2f;
                        float px = cx + Mathf.Cos(ang) * 82f, pz = cz + Mathf.Sin(ang) * 82f;
                        float h = 4f + R01() * 4f;
                        // Where |sin| exceeds 0.7, nearest ±z of the center, the wall is 18 long
                        // in x; elsewhere it is 18 long in z. For example, k = 6 (angle π/2) gives
                        // an x-long wall, while k = 0 gives a z-long one.
                        bool radial = Mathf.Abs(Mathf.Sin(ang)) > 0.7f;
                        Cube(px, gy - 0.5f, pz, radial ? 18f : 3f, h, radial ? 3f : 18f, k % 2 == 0 ? C("39394a") : C("2f2f40"));
                        // k = 0, 4, 8, 12, 16 and 20 give six towers, and none of them falls on a
                        // skipped index.
                        if (k % 4 == 0)
                        {
                            // The tower runs from gy - 0.5 up to gy + h + 5.5, where the platform
                            // is placed.
                            Cube(px, gy - 0.5f, pz, 6f, h + 6f, 6f, C("52525e")); // 탑
                            Cube(px, gy + h + 5.5f, pz, 7f, 0.8f, 7f, C(""));  // 연단 — 타격 가능 높이
                            // 성에서 중심으로 이어지는 돌길 — 아래로 완만히 내려앉는다
                            float dxp = cx - px, dzp = cz - pz;
                            // About fifteen blocks step from 5% to under 55% of the way toward the
                            // center.
                            for (float t = 0.05f; t < 0.55f; t += 0.035f)
                            {
                                float ex = px + dxp * t, ez = pz + dzp * t;
                                // Height combines a linear drop of 10t with a sine dip of up to 4.
                                // At t = 0.05 it is about gy + h + 3.4, around t = 0.275 about gy
                                // + h - 1.75, and near t = 0.54 about gy + h - 0.6.
                                float ey = gy + h + 5f - Mathf.Sin(t / 0.55f * Mathf.PI) * 4f - t * 10f; // 중심으로 갈수록 내려간다
                                // Color is chosen by the parity of the whole-number percentage of
                                // t, not by block index.
                                Cube(ex, ey, ez, 0.8f, 0.8f, 0.8f, (int)(t * 100) % 2 == 0 ? C("4a4a5c") : C("3a3a4c"), false, false, false);
                            }
                        }
                    }
                }
                else
                {
                    // 거대 해골 세 구와 수정 고리
                    for (int s = 0; s < 3; s++)
                    {
                        // Places three skeletons at 30, 150 and 270 degrees, 100 from the center,
                        // each on its own ground height. The last argument is true for the first
                        // and third. This branch draws nothing from R01.
                        float ang = (s * 120f + 30f) * Mathf.Deg2Rad;
                        float hx = cx + Mathf.Cos(ang) * 100f, hz = cz + Mathf.Sin(ang) * 100f;
                        GiantSkeleton(hx, Ground(hx, hz), hz, 2.4f, s % 2 == 0);
                    }
                    for (int k = 0; k < 12; k++)
                    {
                        // Twelve crystal clusters at radius 96 alternate between two colors.
                        float ang = k / 12f * Mathf.PI * 2f;
                        float px = cx + Mathf.Cos(ang) * 96f, pz = cz + Mathf.Sin(ang) * 96f;
                        Crystals(px, Ground(px, pz), pz, 2.2f, k % 2 == 0 ? C("ffe8a0") : C("8af0ff"));
                    }
                }
                // A thin ring of 30 tiles at radius 14 in the accent color. Arena 0 places it at y
                // = 1, in line with that branch's absolute heights; the other arenas place it at
                // gy.
                for (int k = 0; k < 30; k++)
                {
                    float ang = k / 30f * Mathf.PI * 2f;
                    float gylocal = ci == 0 ? 1f : gy;
                    Cube(cx + Mathf.Cos(ang) * 14f, gylocal, cz + Mathf.Sin(ang) * 14f,
                        1.4f, 0.06f, 1.4f, mf, false, true, false);
                }
            }
        }

        private void BuildNorthRoute()
        {
            // 마지막 선착장이 북쪽 항로의 출발점이다.
            Dock startDock = docks[docks.Count - 1];
            // docks must be non-empty before this runs; with an empty list the lookup above
            // indexes -1 and throws. fkNorthDock keeps the dock's land point.
            fkNorthDock = startDock.land;

            // Waypoints run as follows: 30 north of the dock's boat point; CapitalWall east and
            // 600 south of the kraken home; 500 north of it; then north to 300 short of Half.
            Vector3 home = WorldMode.KrakenHome;
            // 선착장에서 크라켄 해역을 돌아 북쪽 끝까지 가는 항로 꼭짓점.
            List<Vector2> pts = new List<Vector2>
            {
                new Vector2(startDock.boat.x, startDock.boat.z + 30f),
                new Vector2(home.x + WorldGen.CapitalWall, home.z - 600f),
                new Vector2(home.x, home.z + 500f),
                new Vector2(home.x, Half - 300f),
            };
            // fkRoute is cleared and refilled at y = 1, so calling this again replaces the route
            // instead of appending to it.
            fkRoute.Clear(); foreach (Vector2 p in pts) fkRoute.Add(new Vector3(p.x, 1f, p.y));

            // 부표는 항로를 따라 420m 간격으로 양쪽에 둔다.
            const float spacing = 420f;
            // travelled carries the distance since the last buoy slot across corners, so the 420
            // spacing stays continuous along the whole polyline.
            float travelled = 0f;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                // dir divides by at least 1, which avoids division by zero when two waypoints
                // coincide. A zero-length segment then places nothing, since d < len fails.
                Vector2 a = pts[i], b = pts[i + 1]; float len = Vector2.Distance(a, b); Vector2 dir = (b - a) / Mathf.Max(1f, len);
                // Example: a first segment of 1000 gives slots at 0, 420 and 840 and leaves
                // travelled = 160. The next segment then starts at (420 - 160) % 420 = 260, which
                // is 420 past the slot at 840.
                for (float d = (spacing - travelled) % spacing; d < len; d += spacing)
                {
                    // Slots within 900 of the home get warning buoys. Slots in shallow water or
                    // within 200 of the home are skipped but still advance the spacing.
                    Vector2 p = a + dir * d; bool warn = Vector2.Distance(p, new Vector2(home.x, home.z)) < 900f;
                    if (!IsDeep(p.x, p.y) || Vector2.Distance(p, new Vector2(home.x, home.z)) < 200f) continue;
                    // The pair sits 18 to the left and right of the lane, using (-dir.y, dir.x)
                    // and its negation as the perpendicular.
                    Buoy(p.x - dir.y * 18f, p.y + dir.x * 18f, warn); Buoy(p.x + dir.y * 18f, p.y - dir.x * 18f, warn);
                }
                travelled = (travelled + len) % spacing;
            }

            // 선착장 옆 등대
            Vector3 keep = startDock.land + new Vector3(10f, 0f, -2f); float ky = Ground(keep.x, keep.z);
            // Six 3-tall tiers run from ky to ky + 18, narrowing by 0.15 each (3.4 down to 2.65)
            // and alternating two colors. The gallery, lamp and cap then stack at 18, 18.6 and
            // 20.6.
            for (int k = 0; k < 6; k++) Cube(keep.x, ky + k * 3f, keep.z, 3.4f - k * .15f, 3f, 3.4f - k * .15f, k % 2 == 0 ? C("f2ece0") : C("c0392b"));
            Cube(keep.x, ky + 18f, keep.z, 3.8f, 0.6f, 3.8f, C("3a3440"));
            Cube(keep.x, ky + 18.6f, keep.z, 2f, 2f, 2f, C("6aa0d8"), false, true, false);
            Cube(keep.x, ky + 20.6f, keep.z, 2.6f, 1.2f, 2.6f, C("3a3440"));
        }

        // 부표는 충돌 없는 장식 Cube이고 꼭대기만 빛난다.
        private void Buoy(float x, float z, bool warn)
        {
            // warn swaps the colors of the lower and middle parts and switches the lamp color.
            Color red = warn ? C("c0392b") : C("f2ece0"), white = warn ? C("f2ece0") : C("c0392b");
            // The parts stack from 0.3: body to 1.0, collar to 1.6, pole to 2.8, and the lamp on
            // top.
            Cube(x, 0.3f, z, 1.3f, 0.7f, 1.3f, red, false, false, false); Cube(x, 1f, z, 1f, 0.6f, 1f, white, false, false, false);
            Cube(x, 1.6f, z, 0.25f, 1.2f, 0.25f, C("3a3440"), false, false, false); Cube(x, 2.8f, z, 0.6f, 0.6f, 0.6f, warn ? C("ff5a3a") : C("ffe89a"), false, true, false);
        }

        private void BuildValharMistGate()
        {
            // The gate line sits 150 in from -Half on z and is centered on x = 0.
            float z = -(Half - 150f);
            foreach (float sx in new float[] { -44f, 44f })
            {
                // Posts at x = ±44 rise from -2 by FKWallH. Each gets a cap at 32 and a glowing
                // strip 3.6 out in +z, just past the post's half-depth of 3.5.
                Cube(sx, -2f, z, 7f, WorldGen.FKWallH, 7f, C("8f9aa7")); Cube(sx, 32f, z, 9f, 2f, 9f, C("6d7784"));
                Cube(sx, 8f, z + 3.6f, 1.4f, 18f, 0.4f, C("8af0ff"), false, true, false);
            }
            // At 97 wide, the beam spans -48.5 to 48.5, covering both posts out to their outer
            // faces at ±47.5.
            Cube(0f, WorldGen.FKWallH, z, 97f, 2.2f, 4f, C("6d7784")); // 성벽 높이의 가로보
            Cube(0f, 33.2f, z + 2.1f, 80f, 0.6f, 0.3f, C("8af0ff"), false, true, false); // 가로보 아래 발광 띠
        }
        public readonly List<Vector3> fkAltars = new List<Vector3>();
        public readonly List<Vector3> fkOrbs = new List<Vector3>();
        // 작전 지도가 실제 항로를 그리도록 부표 항로의 꼭짓점을 보관한다.
        public readonly List<Vector3> fkRoute = new List<Vector3>();

        /// <summary>
        /// Read by BuildColossusArenas, which rewrites each entry's pos.y.
        /// </summary>
        public readonly List<WorldBoss> colossi = new List<WorldBoss>();

        public readonly List<ElfSpot> elfSpots = new List<ElfSpot>();
        public readonly List<List<Vector3>> elfWalks = new List<List<Vector3>>();
        public readonly List<Vector3> elfIndoorLights = new List<Vector3>();
        public readonly List<Vector4> elfPonds = new List<Vector4>();               // x,z,wr,bank
        public readonly List<Vector3> elfPlazaFountains = new List<Vector3>();
        private readonly List<Vector4> elfGiants = new List<Vector4>();
        /// <summary>
        /// Lists of indices into elfGiants, grouped under long keys.
        /// </summary>
        private readonly Dictionary<long, List<int>> elfGiantGrid = new Dictionary<long, List<int>>();
        /// <summary>
        /// Bounds start inverted (x0/z0 at float.MaxValue, x1/z1 at float.MinValue), so the first
        /// min/max against any point would replace both ends.
        /// </summary>
        private float elfGiantX0 = float.MaxValue, elfGiantZ0 = float.MaxValue,
                      elfGiantX1 = float.MinValue, elfGiantZ1 = float.MinValue;
        public readonly List<Vector4> elfFruitSpots = new List<Vector4>();
        public readonly List<Vector4> elfGlowPools = new List<Vector4>();               // x,z,half,y
        public readonly List<Vector4> elfSentries = new List<Vector4>();
        public readonly List<Vector4> elfFruitTrees = new List<Vector4>();
        private readonly List<Vector4> elfTreeDiscs = new List<Vector4>();
        private readonly Dictionary<long, List<int>> elfTreeGrid = new Dictionary<long, List<int>>();
        private readonly List<Vector4> elfRoadSegs = new List<Vector4>();               // x,z,dirx,dirz
        private readonly List<Vector4> elfDoors = new List<Vector4>();
        private readonly List<Vector4> elfPlazas = new List<Vector4>();
        private readonly List<Vector4> elfBridgeEnds = new List<Vector4>();             // x,z,dirx,dirz
        private readonly List<Vector4> elfStairEnds = new List<Vector4>();
        private Vector2 esF = new Vector2(0, -1);

        public readonly List<SpawnSpot> spawns = new List<SpawnSpot>();
        public readonly List<Vector3> chests = new List<Vector3>();
        public readonly List<Zone> chestZones = new List<Zone>();
        public readonly List<Vector3> shrineList = new List<Vector3>();
        public readonly List<Zone> shrineZoneList = new List<Zone>();
        public Vector3 bossPos = ToWorld3(new Vector2(-819f, 0f));
        public readonly List<Dock> docks = new List<Dock>();
        public readonly List<Vein> veins = new List<Vein>();
        public readonly List<Vector3> dungeonEntrances = new List<Vector3>();
        public readonly List<Zone> dungeonZones = new List<Zone>();
        /// <summary>
        /// Starts at -1, which is no valid list index; openSpotBase, openVeinBase, settleShrine0
        /// and specialVersion start the same way.
        /// </summary>
        public int cityShrine0 = -1;
        public readonly List<Vector3> lots = new List<Vector3>(); // 빈 부지 위치
        private readonly Dictionary<long, WorldGen.Tile> tiles = new Dictionary<long, WorldGen.Tile>();
        /// <summary>
        /// tiles is a plain Dictionary, while readyTiles, doneJobs and digs use the thread-safe
        /// concurrent types.
        /// </summary>
        private readonly ConcurrentDictionary<long, WorldGen.Tile> readyTiles = new ConcurrentDictionary<long, WorldGen.Tile>();
        private readonly List<WorldGen.Stamp> stamps = new List<WorldGen.Stamp>();
        private readonly Dictionary<long, List<int>> stampGrid = new Dictionary<long, List<int>>();

        public readonly List<WorldBoss> worldBosses = new List<WorldBoss>();

        // ---- private ----
        private readonly Dictionary<long, List<Box>> staticBoxes = new Dictionary<long, List<Box>>(); // 셀별 정적 박스
        private float heroK = 1f;
        public readonly List<Vector3> lampSpots = new List<Vector3>();
        public readonly List<Vector4> benchSpots = new List<Vector4>();
        private int specialVersion = -1;
        private readonly Dictionary<long, List<int>> spotBuckets = new Dictionary<long, List<int>>();
        private readonly Dictionary<long, List<int>> chestBuckets = new Dictionary<long, List<int>>(); // 셀별 상자 인덱스
        private readonly Dictionary<long, List<int>> veinBuckets = new Dictionary<long, List<int>>();
        private readonly List<int> veinTmp = new List<int>();
        public float detailStep = 999f;
        public float detailShownAt = -99f;
        public float detailPrevStep = 999f;
        private readonly Texture2D[] detailTex = new Texture2D[2];
        private readonly Dictionary<long, MeshRenderer[]> foliage = new Dictionary<long, MeshRenderer[]>();
        private readonly Dictionary<long, GameObject> built = new Dictionary<long, GameObject>();
        private readonly HashSet<long> emptyChunks = new HashSet<long>();
        private readonly List<long> streamQueue = new List<long>();
        private readonly List<long> killList = new List<long>();
        private readonly HashSet<long> hiddenChunks = new HashSet<long>();
        private readonly Dictionary<long, float> chunkFade = new Dictionary<long, float>();
        private readonly HashSet<long> fadingChunks = new HashSet<long>();
        private readonly HashSet<long> fadeOutChunks = new HashSet<long>();
        private readonly Dictionary<long, MeshRenderer[]> fadeRenderers = new Dictionary<long, MeshRenderer[]>();
        private readonly List<long> fadeTmp = new List<long>();
        private readonly HashSet<long> pendingJobs = new HashSet<long>();
        private readonly ConcurrentQueue<WorldGen.ChunkJob> doneJobs = new ConcurrentQueue<WorldGen.ChunkJob>();
        private readonly List<WorldGen.Bake> bakes = new List<WorldGen.Bake>();
        private readonly ConcurrentDictionary<long, float> digs = new ConcurrentDictionary<long, float>();
        public readonly List<LumberTree> lumberTrees = new List<LumberTree>();
        private readonly Dictionary<long, List<int>> lumberBuckets = new Dictionary<long, List<int>>();
        public readonly List<Vector3> openEntrances = new List<Vector3>();
        public readonly List<Zone> openZones = new List<Zone>();
        public int openSpotBase = -1, openVeinBase = -1;
        private readonly HashSet<int> openFilled = new HashSet<int>();
        public readonly List<Settlement> settlements = new List<Settlement>();
        private int settleShrine0 = -1;
        /// <summary>
        /// Plain object kept as a lock target.
        /// </summary>
        private readonly object contFallLock = new object();
        private readonly Dictionary<int, string> stationShrineName = new Dictionary<int, string>();

        // 배경 조각만 짓는 용도 — 지형·섬 목록만 기본 렐름으로 잡는다
        private WorldGen(bool piecesOnly)
        {
            // Only realm and isles are set here, but every field initializer above still runs, so
            // this instance starts with its own empty lists and maps.
            realm = 0;
            isles = Islands;
        }

        // 엘프 마을 배경을 별도 인스턴스로 지어 정적 박스를 한데 모은다
        public static ElfBackdrop BuildLumenraelBackdrop()
        {
            // The throwaway instance keeps the backdrop's pieces and boxes out of the main world's
            // state.
            WorldGen gen = new WorldGen(true);
            ElfBackdrop bd = new ElfBackdrop();
            gen.ElfBackdropPieces(bd);
            // Flattens the per-cell staticBoxes map left on the throwaway instance into one list
            // on the backdrop.
            foreach (KeyValuePair<long, List<Box>> kv in gen.staticBoxes) bd.boxes.AddRange(kv.Value);
            return bd;
        }

        private void ElfBackdropPieces(ElfBackdrop r)
        {
            // cliffZ 104 matches the front face of the 8-deep cliff blocks centered at z 108.
            r.cliffZ = 104f;
            r.cliffH = 34f;
            Vector2 plaza = new Vector2(0f, 24f);
            Vector3[] pools = { new Vector3(-24f, 12f, 5f), new Vector3(24f, 12f, 5f), new Vector3(-21f, 44f, 4f), new Vector3(21f, 44f, 4f) }; // x,z,반지름
            float[] fallXs = { -32f, 32f, 0f };
            // Fixed seed 4242. Every brng.Next and Rnd call below shares this stream, so
            // reordering or adding a draw changes the rest of the layout.
            System.Random brng = new System.Random(4242);
            float Rnd() { return (float)brng.NextDouble(); }
            // The cliff top is 34 plus a sine swing of ±4 and noise of about ±3, giving roughly 27
            // to 41. The waterfalls reuse it, so they start at the cliff's height.
            float CliffTop(float x) { return 34f + Mathf.Sin(x * 0.07f) * 4f + (Mathf.PerlinNoise(x * 0.09f, 3f) - 0.5f) * 6f; }

            // 풀밭 — 광장과 연못 자리는 비운다
            Color[] grass = { C("6fae52"), C("74b457"), C("68a64c"), C("") };
            // The grass is a 2-unit grid, 85 columns by 73 rows. It leaves a radius-13 hole for
            // the plaza (169 = 13²) and skips each pool's radius shrunk by 0.4.
            for (float z = -40f; z < 106f; z += 2f)
            {
                for (float x = -84f; x <= 84f; x += 2f)
                {
                    if ((new Vector2(x, z) - plaza).sqrMagnitude < 169f) continue;
                    bool inPool = false;
                    foreach (Vector3 p in pools)
                        if (new Vector2(x - p.x, z - p.y).sqrMagnitude < (p.z - 0.4f) * (p.z - 0.4f)) inPool = true;
                    if (inPool) continue;
                    // Colors are drawn only for kept cells, so changing the holes shifts every
                    // later random value.
                    Color g = grass[brng.Next(grass.Length)];
                    if (Mathf.PerlinNoise(x * 0.05f + 11f, z * 0.05f) > 0.62f) g = Color.Lerp(g, C("9cc860"), 0.35f);
                    Cube(x, -1f, z, 2f, 1f, 2f, g, false, false, false);
                    // The else branch draws a new Rnd, so a small cube appears on about 0.92 ×
                    // 0.035 ≈ 3.2% of cells and a stalk on 8%.
                    if (Rnd() < 0.08f)
                        Cube(x + (Rnd() - 0.5f), 0f, z + (Rnd() - 0.5f), 0.12f, 0.5f + Rnd() * 0.4f, 0.12f, Sw(C(""), 0.6f), false, false, false);
                    else if (Rnd() < 0.035f)
                        Cube(x + (Rnd() - 0.5f), 0f, z + (Rnd() - 0.5f), 0.26f, 0.26f, 0.26f, Rnd() < 0.5f ? C("") : C("f0c860"), false, false, false);
                }
            }

            // 중앙 산책로 — 광장 둘레는 건너뛴다
            for (float z = -40f; z < 50f; z += 2f)
            {
                // Rows with |z - 24| < 14 (z = 12 to 36) are left to the plaza, and each remaining
                // row is four 2-wide tiles.
                if (Mathf.Abs(z - plaza.y) < 14f) continue;
                // Tiles form a checkerboard by the parity of z/2 + x. C# gives -1 for odd
                // negatives, which is still nonzero, so the pattern holds left of zero too.
                for (float x = -3f; x <= 3f; x += 2f)
                    Cube(x, 0f, z, 2f, 0.15f, 2f, (int)(z / 2f + x) % 2 == 0 ? EPath : EPath2, false, false, false);
            }

            // The plaza is called with radius 14, one more than the grass hole.
            ElfPlaza(plaza.x, 0f, plaza.y, 14f);
            r.fountains.Add(new Vector3(plaza.x, 0f, plaza.y));
            for (int i = 0; i < pools.Length; i++)
            {
                Vector3 p = pools[i];
                // Pool seeds step by 37 from 900.
                ElfPoolAt(new Vector2(p.x, p.y), 0f, p.z, 900 + i * 37);
            }
            r.ponds.AddRange(elfPonds);

            ElfGreatHall(0f, 0f, 72f);
            r.lamps.Add(new Vector3(0f, 4f, 57f));
            // z runs -32, -22.5, -13, -3.5 and 6, giving ten lanterns. Only the pair at z = -13
            // also adds a light.
            for (float z = -32f; z <= 6f; z += 9.5f)
            {
                foreach (float sx in new float[] { -1f, 1f })
                {
                    ElfLantern(sx * 4.6f, 0f, z);
                    if (Mathf.Abs(z + 13f) < 1f) r.lamps.Add(new Vector3(sx * 4.6f, 3.6f, z));
                }
            }

            // Houses come in mirrored pairs, each direction vector pointing toward x = 0.
            ElfHouse(-46f, 0f, 22f, 10f, 13f, 2, new Vector2(1f, 0f), 5);
            ElfHouse(46f, 0f, 24f, 10f, 13f, 2, new Vector2(-1f, 0f), 10);
            ElfHouse(-50f, 0f, 60f, 11f, 14f, 3, new Vector2(1f, 0f), 19);
            ElfHouse(50f, 0f, 62f, 11f, 14f, 3, new Vector2(-1f, 0f), 22);
            ElfPavilion(-30f, 0f, -12f, 4.2f);

            ElfGoldTree(-24f, 0f, -10f, 1.15f, 1, null);
            ElfGoldTree(16f, 0f, -18f, 1.05f, 2, null);
            ElfGoldTree(-36f, 0f, 40f, 1.3f, 3, null);
            ElfGoldTree(36f, 0f, 42f, 1.25f, 4, null);
            ElfGoldTree(-64f, 0f, 6f, 1.5f, 0, EAutumn);
            ElfGoldTree(64f, 0f, 8f, 1.45f, 2, EAutumn);
            ElfGoldTree(-28f, 0f, 84f, 1.3f, 1, null);
            ElfGoldTree(28f, 0f, 86f, 1.3f, 3, null);
            ElfCherry(-30f, 0f, 26f, 1.1f, 1);
            ElfCherry(30f, 0f, 28f, 1.1f, 2);
            ElfCherry(-12f, 0f, 50f, 0.95f, 3);
            ElfCherry(12f, 0f, 50f, 0.95f, 4);
            ElfCherry(-56f, 0f, 36f, 1.2f, 5);
            ElfCherry(56f, 0f, 40f, 1.2f, 6);

            // 북쪽 절벽 — 위에 소나무를 띄엄띄엄 심는다
            Color[] rock = { C("b9b4aa"), C("aaa59a"), C(""), C("") };
            // Places 46 columns, one every 4 units from -90 to 90.
            for (float x = -90f; x <= 90f; x += 4f)
            {
                float top = CliffTop(x);
                // Blocks are 4 tall except the last, which Mathf.Min clips to end exactly at top.
                // With top = 30, blocks start at -1, 3, …, 27, and the last is 3 tall.
                for (float y = -1f; y < top; y += 4f)
                {
                    // Perlin noise shifts each block by up to ±1.2 in z.
                    float jz = (Mathf.PerlinNoise(x * 0.11f, y * 0.13f) - 0.5f) * 2.4f;
                    Cube(x, y, 108f + jz, 4.2f, Mathf.Min(4f, top - y), 8f, rock[brng.Next(rock.Length)], false, false, false);
                    if (Rnd() < 0.18f)
                        Cube(x + (Rnd() - 0.5f) * 2f, y + Rnd() * 3f, 104f + jz - 0.1f, 1.4f, 0.8f, 0.4f, Sw(C(""), 0.15f), false, false, false);
                }
                Cube(x, top, 108f, 4.2f, 0.6f, 8f, C(""), false, false, false);
                // Bitwise & on the truncated column index plants a pine on every other column,
                // negative ones included (-22 & 1 = 0).
                if (((int)(x / 4f) & 1) == 0) ElfPine(x + 0.5f, top + 0.6f, 109f + Rnd() * 2f, 0.9f + Rnd() * 0.5f);
            }

            // 폭포 — 가운데가 가장 굵고, 양옆 폭포 아래에는 연못
            foreach (float fx in fallXs)
            {
                // The center fall gets the value 7 and the side falls 5.5. The side falls also get
                // a radius-6 pool at z 97, seeded 1268 and 1332.
                r.falls.Add(new Vector4(fx, CliffTop(fx), 102.2f, fx == 0f ? 7f : 5.5f));
                if (fx != 0f) ElfPoolAt(new Vector2(fx, 97f), 0f, 6f, 1300 + (int)fx);
            }
            // Recopies elfPonds as it stands after the waterfall pools, replacing the earlier
            // copy; appending instead would repeat its entries.
            r.ponds.Clear();
            r.ponds.AddRange(elfPonds);

            // Each Rect is (x, y, width, height). The pairs at 50 and 70 are mirrored about x = 0.
            r.meadows.Add(new Rect(6f, -2f, 10f, 10f));
            r.meadows.Add(new Rect(28f, 50f, 12f, 14f));
            r.meadows.Add(new Rect(-40f, 50f, 12f, 14f));
            r.meadows.Add(new Rect(-16f, -8f, 8f, 12f));
            r.meadows.Add(new Rect(36f, 70f, 8f, 18f));
            r.meadows.Add(new Rect(-44f, 70f, 8f, 18f));
        }
    }
}
