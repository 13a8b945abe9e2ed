/*
 * Lays out the Forgotten Kingdom, a five-lobed island centred at world x 15000, z 0 and bounded by
 * a circle of radius 4000. It uses pure functions of world position plus one build step. FKShape
 * is the core: it measures noisy normalized distances to the central disc and to five lobes placed
 * along FKDirX/FKDirZ, and gives a land mask and a region number. ForgottenHeight, FKRegion,
 * ForgottenTop and ForgottenDecor all recompute that shape for each column, so heights, colours
 * and props agree on where each region lies. Spawn, road and special-area tests are plain distance
 * checks against the centre and the lobe tips. BuildForgotten then places the tower, arenas, docks
 * and north route.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// what it is: World generator and layout data for the data-defined voxel map.
    /// edit here to: change biomes, shape, roads, districts, houses and towers.
    /// also changes: controls the streamed map generated around the player.
    /// </summary>
    public partial class WorldGen
    {
        // The Forgotten Kingdom — Reino Esquecido
        public const float FKCoreR = 2000f;
        /// <summary>
        /// Lobe centres sit this far from the kingdom centre. FKTip adds 460 more, so the tips lie
        /// 2710 out.
        /// </summary>
        public const float FKLobeD = 2250f;
        /// <summary>
        /// Lobe radius used to normalize distances in FKShape and ForgottenHeight. Lobe centre plus
        /// radius is 2250 + 1150 = 3400, inside the 4000 bound that NearForgotten uses.
        /// </summary>
        public const float FKLobeR = 1150f;
        /// <summary>
        /// Half-size of the box test in NearForgotten; the 16e6 used there and in FKShape is this
        /// value squared.
        /// </summary>
        public const float FKOuter = 4000f;
        /// <summary>
        /// ForgottenHeight's literals follow this radius: height is forced flat inside 172.5 (0.75
        /// × 230) and terrain is fully back by 310.5 (1.35 × 230).
        /// </summary>
        public const float FKPlateauR = 230f;
        public const float FKPlateauH = 6f;
        /// <summary>
        /// Radius passed to Flatten around each colossus tip in PlaceColossusSites.
        /// </summary>
        public const float FKArenaR = 92f;
        /// <summary>
        /// Base land height in ForgottenHeight, and the size factor for trees in ForgottenDecor.
        /// </summary>
        const float V = 2.6f;
        bool cubeBottoms;
        public float fkTop;
        public float fkBase;
        public Vector3 fkLake, fkReturnStone, fkTopArrival;
        public Vector3 fkStart;
        public Vector3 fkNorthDock;

        public const float FKTowerR = 16f;
        public const float FKSpiralR = 20.5f;
        public const float FKCrownR = 25f;
        public const float FKLakeR = 8f;
        public const float FKCastleH = 48f;
        public const float FKWallH = 34f;
        public const float FKTowerOfs = 24f;
        public Vector3 fkHall, fkGuardianPos, fkOculus;

        public Vector3 ElfArcadeSpot;
        public Vector3 ElfBridgeSpot;
        /// <summary>
        /// Grid of ElfKW by ElfKH cells, each ElfKeepCell units wide, anchored at ElfKx0, ElfKz0.
        /// That spans 280 × 4 = 1120 in x and 470 × 4 = 1880 in z.
        /// </summary>
        bool[] elfKeep;
        const int ElfKeepCell = 4;
        const float ElfKx0 = -6220f;
        const float ElfKz0 = 100f;
        const int ElfKW = 280;
        const int ElfKH = 470;
        int elfPathN;
        public const int ElfSpotCitizen = 0;
        public const int ElfSpotSeat = 1;
        public const int ElfSpotKeeper = 2;
        public const int ElfSpotBard = 3;
        public const int ElfSpotLord = 4;
        public const int ElfSpotSage = 5;
        public const int ElfSpotGuard = 6;
        public bool hasElfTavern;
        public Rect elfTavernArea;
        public Vector3 elfTavernFire;
        public Vector3 elfTreeTop;
        public Vector3 elfFountain;
        public Vector3 elfCouncilCenter;
        float[] elfTopY;
        bool elfGiantBusy;
        const float ElfGiantCell = 64f;
        float elfGiantMaxR;
        const float ElfOpenR = 62f;
        const int ElfSolidCell = 2;
        const int ElfSW = 560;
        const int ElfSH = 940;
        /// <summary>
        /// A finer grid over the same extent as elfKeep: 560 × 2 = 1120 and 940 × 2 = 1880.
        /// </summary>
        bool[] elfSolid;
        bool elfSolidOn;
        const float ElfTreeCell = 16f;
        float elfTreeMaxR;
        const int ElfMaxSentries = 240;
        public const int ElfSpotStylist = 7;
        public const int ElfSpotSmith = 8;
        public const int ElfSpotRuneMaster = 9;
        public const int ElfSpotStoreKeeper = 10;
        public const int ElfSpotAnvil = 11;
        public const int ElfSpotRuneTable = 12;
        public const int ElfSpotMirror = 13;
        public const int ElfSpotStoreChest = 14;
        public const int ElfSpotSvcLight = 15;
        public const int ElfSpotRuneOrb = 16;
        float esX;
        float esZ;
        float esY;
        public const float S = 4.5f;
        public const int ChunkSize = 32;
        /// <summary>
        /// One tile is TileChunks chunks across: 8 × 32 = 256.
        /// </summary>
        public const int TileSize = 256;
        public const int TileChunks = 8;
        public const float WarpR0 = 330f;
        public const float WaterLevel = 1f;
        public const float SeaFloorY = 0.35f;
        public const float HubRadius = 252f;
        public const int MapRes = 2048;
        public const int Seed = 1337;
        public const float SkyY = 170f;
        /// <summary>
        /// Each flag is a distinct power of two, so several can be ORed into one byte.
        /// </summary>
        const byte FRoad = 1;
        const byte FWater = 2;
        const byte FBlocked = 4;
        const byte FPlaza = 8;
        const byte FGlow = 16;
        const byte FDeep = 32;
        public Vector3[] shrines;
        public Zone[] shrineZones;
        public const float LairR = 46f;
        public Vector3 raidEntrance;
        public bool hasRaid;
        public Texture2D minimap;
        System.Random rng;
        Material litMat;
        Material glowMat;
        Material waterTopMat;
        public readonly int realm;
        readonly Island[] isles;
        readonly float coastIn;
        readonly float coastOut;
        public const int CityShrineCount = 2;
        public const float CapitalR = 66f;
        public const float CapitalWall = 60f;
        public const float LotHalf = 10f;
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so threads generating in parallel never
        /// share the current tile; the value starts at default on every thread.
        /// </summary>
        [ThreadStatic] static Tile curTile;
        Transform parent;
        [ThreadStatic] static bool noSettleStamps;
        const int StampCell = 128;
        bool buildingStatic;
        Vector3 heroC;
        public const float PondR = 6.6f;
        bool[] specialGrid;
        const int SG = 64;
        static Vector2[] mqSpots;
        public Vector3 HeroSword;
        public bool hasHeroSword;
        /// <summary>
        /// volatile so a reader on another thread sees the latest progress written by the
        /// generator.
        /// </summary>
        volatile float spotProgress;
        volatile float mapProgress;
        const int SpotGrid = 26;
        const int ChestGrid = 150;
        const int VeinGrid = 56;
        const int Bucket = 256;
        Color32[] mapPx;
        public Texture2D detailMap;
        public Rect detailRect;
        const int DetailRes = 768;
        Color32[] detailPx;
        Rect detailPending;
        float detailPendingStep;
        volatile int detailState;
        Vector4 detailLastAsk;
        public Texture2D detailPrev;
        public Rect detailPrevRect;
        int detailCur;
        float detailStableAt;
        public Texture2D localMap;
        public Vector2 localMapOrigin;
        public const int LocalMapSize = 256;
        Color32[] localPx;
        const int FoliageSets = 3;
        int builtCount;
        Vector3 sortFocus;
        Comparison<long> sortByDist;
        const float ChunkFadeTime = 0.6f;
        MaterialPropertyBlock fadeMpb;
        public const float FallMinDrop = 5f;
        public const float FallSteep = 0.9f;
        public const float FallLipV = 4.5f;
        public const float FallJetV = 5.5f;
        public Vector3 iceRaidEntrance;
        public bool hasIceRaid;
        const int LumberGrid = 52;
        public const int OpenSpotsEach = 40;
        public const int OpenVeinsEach = 56;
        public const float OpenY = -300f;
        int settleShrineN;
        static SettleDef[] settleDefs;
        HashSet<int> settleSpots;
        HashSet<int> settleChests;
        HashSet<int> settleVeins;
        HashSet<int> settleLumber;
        public const float CoreFlatR = 9f;
        Vector3[] terrCores;
        public const byte VmLand = 0;
        public const byte VmShallow = 1;
        public const byte VmDeep = 2;
        const float AlpsR = 3900f;
        /// <summary>
        /// GN cells of GCell give a span of 512 × 80 = 40960, which is twice GHalf.
        /// </summary>
        const int GN = 512;
        const float GHalf = 20480f;
        const float GCell = 80f;
        public const float ElfTop = 105f;
        public const float ElfHigh = 122f;
        public const float ElfRiverY = -2.5f;
        public const float ElfKnollR = 52f;
        public const float ElfFloor = 14f;
        public const byte FallSpring = 0;
        public const byte FallCrevice = 1;
        public const int ElfFallCount = 11;
        List<FallSite> fallSites;
        List<FallSite> contFalls;
        public const float TrStep = 3f;
        public const float TrStationHalf = 160f;
        public const float TrStationSide = 16f;
        static Vector2[] trPath;
        static int[] trStIdx;
        static volatile Vector2[] trStC;
        static Vector2[] trStDir;
        static string[] trStName;

        /// <summary>
        /// Returns the lobe centre for index i: FKLobeD along direction i, measured from x 15000, z
        /// 0.
        /// </summary>
        public static Vector2 FKLobe(int i)
        {
            return new Vector2(15000f + FKDirX[i] * FKLobeD, FKDirZ[i] * FKLobeD);
        }
        /// <summary>
        /// Returns the lobe tip, 460 beyond the lobe centre along the same direction. Colossi, the
        /// special zones and the no-spawn zones all key off it.
        /// </summary>
        public static Vector2 FKTip(int i)
        {
            return new Vector2(15000f + FKDirX[i] * (FKLobeD + 460f), FKDirZ[i] * (FKLobeD + 460f));
        }
        // Castle centre and the guardian's arena.
        public static Vector2 FKShrine { get { return new Vector2(14100f, 16f); } }
        public static Vector2 FKGuardian { get { return new Vector2(14986.5f, 0f); } }

        /// <summary>
        /// Uses a cheap box rejection first, then the exact circle test: 16e6 is 4000², so the
        /// point must lie strictly within FKOuter of (15000, 0).
        /// </summary>
        public static bool NearForgotten(float wx, float wz)
        {
            float dx = wx - 15000f;
            if (dx < -FKOuter || dx > FKOuter || wz < -FKOuter || wz > FKOuter) return false;
            return dx * dx + wz * wz < 16e6f;
        }

        /// <summary>
        /// Returns a land mask and, through reg, 0 for the core or 1 + lobe index for the nearest
        /// lobe. Beyond radius 4000 it returns 0 with reg 0 and both distances left at 9. Distances
        /// are divided by their radius, so 1 is the rim. The shared wob offset is built from two
        /// Perlin samples centred on 0.5 and scaled by 0.3 and 0.1, and shifts core and lobe
        /// distances alike, which makes the coast ragged.
        /// </summary>
        static float FKShape(float wx, float wz, out int reg, out float dCore, out float dLobe)
        {
            reg = 0; dCore = 9f; dLobe = 9f;
            float dx = wx - 15000f, dz = wz;
            float len2 = dx * dx + dz * dz;
            if (len2 > 16e6f) return 0f;
            float wob = (Perlin(wx * 0.0017f + 31f, wz * 0.0017f - 17f) - 0.5f) * 0.3f
                      + (Perlin(wx * 0.007f - 5f, wz * 0.007f + 13f) - 0.5f) * 0.1f;
            dCore = Mathf.Sqrt(len2) / FKCoreR + wob;
            int best = 0;
            for (int i = 0; i < 5; i++)
            {
                float lx = dx - FKDirX[i] * FKLobeD, lz = dz - FKDirZ[i] * FKLobeD;
                float dl = Mathf.Sqrt(lx * lx + lz * lz) / FKLobeR + wob;
                if (dl < dLobe) { dLobe = dl; best = i; }
            }
            // A lobe wins only if its distance beats the core's plus (Perlin − 0.5) × 0.22, so the
            // border wavers. With dCore 0.9 and dLobe 0.85, the point is still lobe unless that
            // jitter drops below −0.05.
            reg = dLobe < dCore + (Perlin(wx * 0.011f + 3f, wz * 0.011f - 7f) - 0.5f) * 0.22f ? best + 1 : 0;
            // The mask depends only on the nearer shape and is blended by Smooth between 0.86 and
            // 1 of a radius, so overlapping lobes and core merge into one landmass.
            return 1f - Smooth(0.86f, 1f, Mathf.Min(dCore, dLobe));
        }

        /// <summary>
        /// Returns −1 outside the kingdom circle; otherwise it returns FKShape's region, 0 for the
        /// core or 1 to 5 for the lobes.
        /// </summary>
        public static int FKRegion(float wx, float wz)
        {
            if (!NearForgotten(wx, wz)) return -1;
            int reg; float c2, l2; FKShape(wx, wz, out reg, out c2, out l2);
            return reg;
        }

        /// <summary>
        /// The caller supplies the noise samples n1, nm, n2 and nb. Where FKShape's mask is zero or
        /// less, the method returns −9 instead of a height.
        /// </summary>
        float ForgottenHeight(float wx, float wz, float n1, float nm, float n2, float nb)
        {
            int reg; float dCore, dLobe; float shape = FKShape(wx, wz, out reg, out dCore, out dLobe);
            if (shape <= 0f) return -9f;
            float X = wx / S, Z = wz / S;
            float dx = wx - 15000f, dz = wz;
            // The base is V plus weighted noise, plus up to 2.4 toward the core, blended by Smooth
            // over dCore 0.15 to 0.95.
            float h = V + n1 * 1.3f + nm * 1.1f + nb * 0.7f
                    + (1f - Smooth(0.15f, 0.95f, dCore)) * 2.4f;
            // Only ridge values above 0.72 add height, scaled by 9, so just the crests rise; a
            // ridge of 0.82 adds 0.9.
            h += Mathf.Max(0f, Ridged(X * 0.03f + 7f, Z * 0.03f - 2f) - 0.72f) * 9f;
            for (int i = 0; i < 5; i++)
            {
                float lx = dx - FKDirX[i] * FKLobeD, lz = dz - FKDirZ[i] * FKLobeD;
                float dl = Mathf.Sqrt(lx * lx + lz * lz);
                // Lobe weight is blended by Smooth over 0.5 to 0.92 of the lobe radius. A lobe
                // whose weight comes out at zero or below is skipped.
                float g = 1f - Smooth(0.5f, 0.92f, dl / FKLobeR);
                if (g <= 0f) continue;
                float lh;
                switch (i)
                {
                    case 0: // Forest — rolling green and oaks
                        float wv = Perlin(wx * 0.012f + 3f, wz * 0.012f + 9f);
                        // This case has three bands. Above 0.6 the ground climbs 12 per unit (wv
                        // 0.8 gives 4.2). Below 0.3 it drops to −0.6, under WaterLevel. In between
                        // it sits at 0.5.
                        lh = wv > 0.6f ? 1.8f + (wv - 0.6f) * 12f : (wv < 0.3f ? -0.6f : 0.5f);
                        break;
                    case 1: // Obsidian — glass flows and sea angles
                        lh = 3f + nm * 0.5f + n2 * 0.25f;
                        break;
                    case 2: // Sands — dunes and stone walls
                        // Ridges over 0.42 rise at 46 per unit, so a ridge of 0.52 adds 4.6 over
                        // the 3.5 base.
                        lh = 3.5f + Mathf.Max(0f, Ridged(X * 0.022f + 11f, Z * 0.022f - 6f) - 0.42f) * 46f
                           + Mathf.Max(0f, n1) * 4f;
                        break;
                    case 3: // Ice — craggy spires
                        lh = 3f + Mathf.Abs(nm) * 5f + Mathf.Max(0f, Ridged(X * 0.035f - 4f, Z * 0.035f + 21f) - 0.55f) * 16f;
                        break;
                    default: // Ash — burnt low ground
                        lh = 3.2f + n2 * 0.3f;
                        break;
                }
                // Because lobes are applied in turn, a later lobe partly overwrites an earlier one
                // where their weights overlap.
                h = Mathf.Lerp(h, lh, g);
            }
            // The centre is flat — a plain round the plateau, blending out into the terrain.
            float tdx = wx - 15000f, tdz = wz;
            float rr = Mathf.Sqrt(tdx * tdx + tdz * tdz);
            // Within 172.5 of the centre, height is pulled to FKPlateauH; from 310.5 out, the lobe
            // terrain stands. Smooth blends the ring between.
            h = Mathf.Lerp(FKPlateauH, h, Smooth(172.5f, 310.5f, rr));
            // The mask pulls the rim toward −0.8, below WaterLevel, so the island sinks into water
            // at its edge; shape 0.5 gives the midpoint of −0.8 and h.
            return Mathf.Lerp(-0.8f, h, shape);
        }

        /// <summary>
        /// There are no road columns within 190 of the centre. There is one straight strip 3.2 wide
        /// running from the centre to 1500 west, and one winding strip per lobe covering 190 to
        /// 2600 along its direction.
        /// </summary>
        static bool FKRoad(float wx, float wz)
        {
            float dx = wx - 15000f, dz = wz;
            if (dx * dx + dz * dz < 190f * 190f) return false;
            // One sandstone line from the start to the island, and a winding road out along each lobe.
            if (dx < 0f && dx > -1500f && Mathf.Abs(dz) < 1.6f) return true;
            for (int i = 0; i < 5; i++)
            {
                // along and side are the point's coordinates in the lobe's frame, built from
                // FKDirX/FKDirZ: how far out it is, and how far across.
                float along = dx * FKDirX[i] + dz * FKDirZ[i];
                if (along < 190f || along > 2600f) continue;
                float side = -dx * FKDirZ[i] + dz * FKDirX[i];
                // The sine swing of up to 40 fades in over the first 300 past 190, so each road
                // leaves the centre straight. At along 340 the factor is 0.5, so the swing is at
                // most 20. i × 1.7 shifts the phase per lobe.
                float curve = Mathf.Sin(along * 0.0045f + i * 1.7f) * 40f
                            * Mathf.Clamp01((along - 190f) / 300f);
                if (Mathf.Abs(side - curve) < 1.6f) return true;
            }
            return false;
        }

        /// <summary>
        /// Marks a 160 by 152 box round the centre, and a circle of radius 98 round each lobe tip.
        /// </summary>
        bool ForgottenSpecial(float x, float z)
        {
            if (!NearForgotten(x, z)) return false;
            float dx = x - 15000f, dz = z;
            if (Mathf.Abs(dx) < 80f && Mathf.Abs(dz) < 76f) return true;
            for (int i = 0; i < 5; i++)
            {
                Vector2 t = FKTip(i);
                float tx = x - t.x, tz = z - t.y;
                if (tx * tx + tz * tz < 98f * 98f) return true;
            }
            return false;
        }

        // No spawns near the centre or the lobe tips.
        public static bool ForgottenNoSpawn(float x, float z)
        {
            if (!NearForgotten(x, z)) return false;
            float dx = x - 15000f, dz = z;
            // These zones are larger than ForgottenSpecial's: a 300 radius round the centre
            // instead of its box, and 150 round tips instead of 98.
            if (dx * dx + dz * dz < 300f * 300f) return true;
            for (int i = 0; i < 5; i++)
            {
                Vector2 t = FKTip(i);
                float tx = x - t.x, tz = z - t.y;
                if (tx * tx + tz * tz < 150f * 150f) return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the surface colour of the column at integer x, z with height h. chk picks one of
        /// each pair of shades, and v is passed on to Tint.
        /// </summary>
        Color ForgottenTop(int x, int z, float h, bool chk, float v)
        {
            // Columns at or above ElfFloor (14) skip the region palette and use stone shades; a
            // hash under 0.25 from seed 78 picks the darkest.
            if (h >= ElfFloor)
            {
                float ss = H01(x, z, 78);
                return Tint(ss < 0.25f ? C("444e70") : (chk ? C("525e84") : C("8e929a")), v);
            }
            // The region is sampled at the column centre, offset +0.5 on each axis.
            int reg = FKRegion(x + 0.5f, z + 0.5f);
            switch (reg)
            {
                case 0: // Forest
                    return Tint(chk ? C("8ec078") : C("86b870"), v);
                case 1:
                    if (h <= 2f) return Tint(chk ? C("3a8890") : C("2a7880"), v); // mossy stone
                    return Tint(chk ? C("6ab88a") : C("62b082"), v);             // sea-green glass
                case 2: // Sands
                    return Tint(chk ? C("c2c070") : C("b8b668"), v);
                case 3: // Ice
                    if (h >= 7f) return Tint(chk ? C("8aa898") : C("90949c"), v);
                    return Tint(chk ? C("7aa070") : C("72986a"), v);
                case 4: // Ash
                    // Halving x and z means the hash changes only every second column, so the dark
                    // patches come as 2 by 2 blocks.
                    float a = H01(x >> 1, z >> 1, 79);
                    return Tint(a < 0.18f ? C("444852") : (chk ? C("565662") : C("565662")), v);
                default:
                    return Tint(chk ? C("cec6b4") : C("c4bcaa"), v);
            }
        }

        /// <summary>
        /// Builds a column stack: a 0.5-high plinth, then a shaft 2.5 to 2.5 + 5s tall from hash
        /// seed 81. A thin non-colliding strip sits at +0.56 in z, just past the shaft's 0.55
        /// half-width. A capstone is added when seed 82 is under 0.4, and a fallen block when seed
        /// 83 is under 0.5.
        /// </summary>
        void AncientColumn(float cx, float g, float cz, float s, int x, int z)
        {
            Color cs = C("d8d6cc"), cd = C("b0aca0"), cl = C("f2e0a8");
            float ch = 2.5f + H01(x, z, 81) * 5f * s;
            Cube(cx, g, cz, 1.6f, 0.5f, 1.6f, cd, true, false, false);
            Cube(cx, g + 0.5f, cz, 1.1f, ch, 1.1f, cs, true, false, false);
            Cube(cx, g + 0.5f + ch * 0.3f, cz + 0.56f, 0.6f, ch * 0.4f, 0.05f, cl, false, false, false);
            if (H01(x, z, 82) < 0.4f) Cube(cx, g + 0.5f + ch, cz, 1.5f, 0.45f, 1.5f, cd, true, false, false);
            if (H01(x, z, 83) < 0.5f) Cube(cx + 2.2f, g, cz + 0.4f, 2.2f, 1f, 1f, cs, true, false, false);
        }

        /// <summary>
        /// Picks at most one prop per column. r is tested against rising thresholds, so each option
        /// gets the band between its threshold and the one before. In case 0, columns take r below
        /// 0.006, oaks the next 0.0045 and birches 0.0025. Reordering or changing a threshold
        /// shifts every later share.
        /// </summary>
        void ForgottenDecor(int x, int z, float cx, float cz, float g, float r, float s, float tv)
        {
            int reg = FKRegion(cx, cz);
            switch (reg)
            {
                case 0: // Forest
                    if (r < 0.006f) { AncientColumn(cx, g, cz, s, x, z); break; }
                    if (r < 0.0105f) { TallOak(cx, g, cz, V * tv * (1.2f + H01(x, z, 14) * 1.4f), C("2a6b2e"), C("a8c890")); break; }
                    if (r < 0.013f) { Birch(cx, g, cz, V * tv * (1f + H01(x, z, 16) * 0.5f), C("c8dca8")); break; }
                    if (r < 0.05f)
                    {
                        ShrubVar(cx, g, cz, s * 2f, C("2e6a2c"), x, z, H01(x, z, 17) < 0.3f ? (Color?)C("3f8a3f") : null, false);
                        break;
                    }
                    if (r < 0.065f) { StoneVar(cx, g, cz, x, z, 0, 1.8f); break; }
                    if (r < 0.075f) { MossRock(cx, g, cz, s * 1.8f, x, z); break; }
                    if (r < 0.3f) { FlowerPatch(x, z, g, FKPetals, 4, 1.8f); break; }
                    if (r < 0.45f) { TallGrass(x, z, g, C("7aa868"), C("b8d898"), 2.2f); break; }
                    if (r < 0.85f) { GrassBlades(x, z, g, C("7aa868"), C("a8d08a"), 2f); break; }
                    break;
                case 1: // Obsidian
                    // When water is within 3 columns, reeds are checked first and take every r
                    // under 0.3, ahead of the rest of the case.
                    if (NearWater(x, z, 3) && r < 0.3f) { Reeds(x, z, g); break; }
                    if (r < 0.011f) { Willow(cx, g, cz, V * tv * (0.9f + H01(x, z, 16) * 0.6f), C("6f4f94"), C("f0b8d8")); break; }
                    if (r < 0.06f) { Fern(cx, g, cz, s * 2.2f); break; }
                    if (r < 0.08f) { StoneVar(cx, g, cz, x, z, 7, 1.8f); break; }
                    if (r < 0.2f) { FlowerPatch(x, z, g, FKPetals, 3, 1.7f); break; }
                    if (r < 0.6f) { GrassBlades(x, z, g, C("4fa080"), C("7ad0b8"), 2f); break; }
                    break;
                case 2: // Sands
                    if (r < 0.004f)
                    {
                        float ch = 3f + s * 3f;
                        Cube(cx, g, cz, 1.4f, ch, 0.9f, C("a8a090"), true, false, false);
                        Cube(cx, g + ch, cz, 1f, 0.5f, 0.7f, C("98907e"), true, false, false);
                        break;
                    }
                    if (r < 0.007f) { Acacia(cx, g, cz, V * tv * s * 1.2f); break; }
                    if (r < 0.02f) { StoneVar(cx, g, cz, x, z, 2, 1.8f); break; }
                    if (r < 0.05f) { FlowerPatch(x, z, g, FKPlainPetals, 3, 1.7f); break; }
                    if (r < 0.4f) { TallGrass(x, z, g, C("b8b060"), C("e0d88a"), V); break; }
                    if (r < 0.62f) { DryGrass(x, z, g); break; }
                    break;
                case 3: // Ice
                    // Height gates split case 3 by altitude: pines only below 8, crystals only
                    // from 10 up, grass only below 10. A column that fails a gate falls through to
                    // the next check.
                    if (g < 8f && r < 0.014f) { Pine(cx, g, cz, V * tv * s * 1.2f, C("2e6a48"), C("38584a"), false); break; }
                    if (r < 0.09f) { StoneVar(cx, g, cz, x, z, 3, 2f); break; }
                    if (g >= 10f && r < 0.11f) { Crystals(cx, g, cz, s * 1.8f, C("7ac0b8")); break; }
                    if (r < 0.4f && g < 10f) { GrassBlades(x, z, g, C("6aaa90"), C("8aa882"), 2f); break; }
                    break;
                case 4: // Ash
                    if (r < 0.012f) { DeadTree(cx, g, cz, V * tv * s); break; }
                    if (r < 0.045f) { Cube(cx, g, cz, 1.2f, 0.6f, 0.5f, C("3a3e4c"), true, false, false); Cube(cx + 0.3f, g + 0.6f, cz, 0.5f, 0.5f, 0.5f, C("6a4430"), true, false, false); break; }
                    if (r < 0.12f) { StoneVar(cx, g, cz, x, z, 4, 2f); break; }
                    if (r < 0.32f) { AshGrass(x, z, g); break; }
                    break;
                default: // the centre
                    if (r < 0.012f) { Crystals(cx, g, cz, s * 2f, C("ffe8a0")); break; }
                    if (r < 0.03f) { Cube(cx, g, cz, 1.4f, 0.25f, 0.3f, C("f0ead8"), false, false, false); Cube(cx + 0.4f, g, cz + 0.5f, 0.25f, 0.5f, 0.25f, C("f0ead8"), false, false, false); break; }
                    if (r < 0.06f) { StoneVar(cx, g, cz, x, z, 5, 1.8f); break; }
                    if (r < 0.28f) { AshGrass(x, z, g); }
                    break;
            }
        }

        // A small lily on the lake.
        void ForgottenWaterDecor(int x, int z)
        {
            // The pad lies at WaterLevel, 0.06 thick; a flower is stacked on top when the hash
            // with seed 84 is under 0.4.
            float cx = x + 0.5f, cz = z + 0.5f;
            Cube(cx, WaterLevel, cz, 0.9f, 0.06f, 0.9f, C("5aa86a"), false, false, false);
            if (H01(x, z, 84) < 0.4f)
                Cube(cx + 0.1f, WaterLevel + 0.06f, cz, 0.22f, 0.2f, 0.22f, H01(x, z, 85) < 0.5f ? C("f0b8d8") : C("f8deee"), false, false, false);
        }

        // The five colossi, one at each lobe tip, each on ground flattened round its arena.
        void PlaceColossusSites()
        {
            // The list is cleared first, so a repeat call does not duplicate the bosses.
            colossi.Clear();
            for (int i = 0; i < 5; i++)
            {
                Vector2 t = FKTip(i);
                int def = MonsterDefs.ColossusId(i);
                // A lobe with no colossus definition gets neither a boss nor a flattened arena.
                if (def < 0) continue;
                colossi.Add(new WorldBoss { pos = new Vector3(t.x, 0f, t.y), zone = Zone.Forgotten, def = def, level = 50, place = ColossusPlaces[i] });
                float ground;
                // Tips 2 and 0 use fixed floor heights. The others use quantized raw terrain
                // height, raised to at least 2.5.
                if (i == 2) ground = 4f;
                else if (i == 0) ground = 0.5f;
                else ground = Mathf.Max(2.5f, Quantize(RawHeight(t.x, t.y)));
                // Each arena is flattened at radius FKArenaR (92), with 128 as the next argument.
                // The boss's stored y is 0, not this ground height.
                Flatten(t.x, t.y, ground, FKArenaR, 128f, false);
            }
        }

        /// <summary>
        /// Approximates a round slab with 6 boxes. Each box is the DiscHX/DiscHZ factor times the
        /// diameter 2r, and all are centred on cx, cz from y0 up.
        /// </summary>
        void Disc(float cx, float y0, float cz, float r, float h, Color col, bool collide = true, bool glow = false)
        {
            for (int i = 0; i < 6; i++)
                Cube(cx, y0, cz, DiscHX[i] * 2f * r, h, DiscHZ[i] * 2f * r, col, collide, glow, false);
        }

        /// <summary>
        /// Converts two corners into the centre-and-size form that Cube takes. Abs lets the x and z
        /// corners come in either order, but height is y1 − y0 as given, so a y1 below y0 gives a
        /// negative height.
        /// </summary>
        void BoxMM(float x0, float y0, float z0, float x1, float y1, float z1, Color col, bool collide = true, bool glow = false)
        {
            Cube((x0 + x1) * 0.5f, y0, (z0 + z1) * 0.5f, Mathf.Abs(x1 - x0), y1 - y0, Mathf.Abs(z1 - z0), col, collide, glow, false);
        }

        /// <summary>
        /// Builds the placed structures in a fixed order: the tower, the colossus arenas, a dock
        /// 900 west of FKC facing −x, a dock at ToWorld(0, 787.5) facing +z, and then the north
        /// route.
        /// </summary>
        void BuildForgotten()
        {
            BuildFirmamentTower();
            BuildColossusArenas();
            MakeDock("Cais do Reino Corrompido", FKC + new Vector2(-900f, 0f), new Vector2(-1f, 0f), false);
            MakeDock("Cais do Norte", ToWorld(new Vector2(0f, 787.5f)), new Vector2(0f, 1f), false);
            BuildNorthRoute();
        }
    }
}
