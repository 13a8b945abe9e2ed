/*
 * Builds a block world from an integer seed. The constructor draws per-world noise offsets and two
 * crater sites from one System.Random. Column turns 2-D noise at one (x, z) into a Col holding
 * height, climate, biome and floating-island span. Generate builds a 16×128×16 chunk in stages: it
 * caches those columns, fills layered blocks and water, carves caves from 3-D noise, and places
 * ores, island mass and plants. It then runs Trees over a global cell grid, so a tree whose cell
 * lies in a neighbour chunk still draws its crown here. Randomness after the constructor comes
 * from Hash, Perlin noise and System.Random instances seeded from coordinates and the world seed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Deterministic voxel terrain: climate noise → 14 biomes → surface blocks,
    /// caves, ore veins, surface plants and trees, plus floating islands high
    /// above the world. The same seed always yields the same chunks.
    /// </summary>
    public sealed class SvWorldGen
    {
        /// <summary>
        /// Chunk edge length in blocks; Idx packs lx and lz into four bits each, so it only works
        /// while this stays 16.
        /// </summary>
        public const int CS = 16;
        /// <summary>
        /// World height; Idx puts y above bit 8 and Pack keeps only seven bits of y, so y must stay
        /// in 0..127.
        /// </summary>
        public const int H = 128;
        /// <summary>
        /// Water level: columns with h below it are filled with water up to and including this y,
        /// and plants, trees and the spawn search compare against it.
        /// </summary>
        public const int Sea = 40;
        /// <summary>
        /// Half-width used to normalise the Chebyshev distance r in Column; land starts to sink
        /// once max(|x|,|z|) passes 0.86·R, about 1321 blocks.
        /// </summary>
        public const int R = 1536;
        /// <summary>
        /// Bytes per chunk: 16·128·16 = 32768, the length of Chunk.b.
        /// </summary>
        public const int Vol = CS * H * CS;

        /// <summary>
        /// Biome ids 0..13; the methods below use the same numbers as literals (11 corruption, 12
        /// river, 13 lake), so these values and those literals have to change together.
        /// </summary>
        const byte Ocean = 0;
        const byte Beach = 1;
        const byte Meadow = 2;
        const byte Forest = 3;
        const byte Taiga = 4;
        const byte Desert = 5;
        const byte Mesa = 6;
        const byte Swamp = 7;
        const byte Jungle = 8;
        const byte Mountain = 9;
        const byte Peaks = 10;
        const byte Corrupt = 11;
        const byte River = 12;
        const byte Lake = 13;

        /// <summary>
        /// Kind code stored in the top byte of the entries Generate adds to Chunk.features.
        /// </summary>
        public const int FeatWaterfall = 1;

        /// <summary>
        /// Clamps the id into 0..13, so an out-of-range biome yields the first or last colour
        /// instead of throwing.
        /// </summary>
        public static Color BiomeColor(int b) => SvBiomeCols[Mathf.Clamp(b, 0, 13)];

        static Color[] BuildBiomeCols()
        {
            // Needs SvBiome.Cols to hold at least 14 hex strings; Convert.ToInt32(s, 16) throws on
            // text that is not hexadecimal.
            var c = new Color[14];
            for (int i = 0; i < c.Length; i++)
            {
                // Parses RRGGBB digits, e.g. "FF8000" gives 0xFF8000; the shifts split it into
                // bytes scaled to 0..1 (red 1, green about 0.5, blue 0).
                int v = Convert.ToInt32(SvBiome.Cols[i], 16);
                c[i] = new Color(((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f, 1f);
            }
            return c;
        }

        /// <summary>
        /// Also mixed into Hash and into each tree's Random, so every hashed choice changes with
        /// the seed.
        /// </summary>
        public readonly int seed;
        readonly float ox, oz;            // per-world coordinate offsets
        readonly float o3;                // 3-D noise slice offset
        readonly float c1x, c1z, c1r;     // corruption crater centres and radii
        readonly float c2x, c2z, c2r;

        /// <summary>
        /// Draws values from one System.Random in a fixed order; inserting or reordering a draw
        /// changes every world for an existing seed.
        /// </summary>
        public SvWorldGen(int seed)
        {
            this.seed = seed;
            var rnd = new System.Random(seed);
            // Offsets fall in [-4500, 4500); callers add them to x and z, which moves each seed to
            // a different region of the 2-D noise fields.
            ox = (float)rnd.NextDouble() * 9000f - 4500f;
            oz = (float)rnd.NextDouble() * 9000f - 4500f;
            o3 = (float)rnd.NextDouble() * 200f;
            float ang = (float)(rnd.NextDouble() * Math.PI * 2);
            float d1 = 840f + (float)rnd.NextDouble() * 200f;
            // First crater centre lies 840–1040 blocks from the origin at a random angle, with
            // radius 170–230.
            c1x = Mathf.Cos(ang) * d1; c1z = Mathf.Sin(ang) * d1; c1r = 170f + (float)rnd.NextDouble() * 60f;
            // The second crater sits 0.7π to 1.3π further round, so it lands roughly opposite the
            // first, 900–1060 out with radius 130–180.
            float angB = ang + Mathf.PI * (0.7f + (float)rnd.NextDouble() * 0.6f);
            float d2 = 900f + (float)rnd.NextDouble() * 160f;
            c2x = Mathf.Cos(angB) * d2; c2z = Mathf.Sin(angB) * d2; c2r = 130f + (float)rnd.NextDouble() * 50f;
        }

        // ---------- small helpers ----------

        public static int Idx(int lx, int y, int lz) => (y << 8) | (lz << 4) | lx;
        /// <summary>
        /// Packs chunk coordinates into one long: cx in the high 32 bits and cz's unsigned 32-bit
        /// pattern in the low bits, so a negative cz does not spill into cx; KX and KZ undo it.
        /// </summary>
        public static long Key(int cx, int cz) => ((long)cx << 32) ^ (uint)cz;
        public static int KX(long k) => (int)(k >> 32);
        /// <summary>
        /// Casting through uint then int restores a negative cz, e.g. -1 is stored as 0xFFFFFFFF
        /// and comes back as -1.
        /// </summary>
        public static int KZ(long k) => (int)(uint)(k & 0xffffffff);
        /// <summary>
        /// Packs a block position into one int: x+2048 in bits 19..30, z+2048 in bits 7..18, y in
        /// the low 7 bits. x and z must lie in -2048..2047 and y in 0..127 to round-trip; y is
        /// masked, so 130 returns as 2. Example: Pack(-3, 64, 5) stores 2045, and PX gives 2045 −
        /// 2048 = -3.
        /// </summary>
        public static int Pack(int x, int y, int z) => ((x + 2048) << 19) | ((z + 2048) << 7) | (y & 127);
        public static int PX(int p) => ((p >> 19) & 4095) - 2048;
        public static int PZ(int p) => ((p >> 7) & 4095) - 2048;
        public static int PY(int p) => p & 127;

        /// <summary>
        /// Single 2-D Perlin sample; callers do their own shifting and scaling.
        /// </summary>
        static float P2(float x, float z) => WorldNoise.Perlin(x, z);

        /// <summary>
        /// Fractal noise: oct octaves at doubling frequency and halving amplitude, each shifted by
        /// its own offset, divided by the total weight (1, 1.5, 1.75, …). The result is a weighted
        /// average of single samples and stays in their range. oct must be at least 1, since 0
        /// gives 0/0.
        /// </summary>
        static float F(float x, float z, int oct)
        {
            float v = 0, amp = 1, norm = 0, freq = 1;
            for (int o = 0; o < oct; o++)
            {
                v += WorldNoise.Perlin(x * freq + o * 31.7f, z * freq - o * 17.3f) * amp;
                norm += amp; amp *= 0.5f; freq *= 2f;
            }
            return v / norm;
        }

        /// <summary>
        /// Scales contrast about 0.5 and clamps: with k = 2.3, 0.6 becomes 0.73 and 0.3 becomes
        /// 0.04; inputs beyond 0.5 ± 0.5/k saturate at 0 or 1.
        /// </summary>
        static float Stretch(float v, float k) => Mathf.Clamp01((v - 0.5f) * k + 0.5f);

        // ---------- branch-free 3-D noise for the block volume ----------
        static int[] BuildPerm(int s)
        {
            // Fisher–Yates shuffle of 0..255, written twice into a 512 array so N3 can read p[A +
            // 1] and p[AA + 1] up to index 511 without wrapping.
            var p = new int[512];
            var src = new int[256];
            for (int i = 0; i < 256; i++) src[i] = i;
            var rnd = new System.Random(s);
            for (int i = 255; i > 0; i--) { int j = rnd.Next(i + 1); int t = src[i]; src[i] = src[j]; src[j] = t; }
            for (int i = 0; i < 512; i++) p[i] = src[i & 255];
            return p;
        }
        /// <summary>
        /// Fixed seed, so N3 is the same in every world; Generate makes caves differ per seed by
        /// adding o3 to its inputs.
        /// </summary>
        static readonly int[] perm3 = BuildPerm(91827);
        /// <summary>
        /// Quintic 6t⁵−15t⁴+10t³; its first and second derivatives are zero at 0 and 1, so cell
        /// seams don't show.
        /// </summary>
        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
        static float Lp(float a, float b, float t) => a + (b - a) * t;
        /// <summary>
        /// Uses the low four bits of the hash to pick one of twelve cube-edge gradients (four
        /// repeated to fill 16) and returns its dot product with the offset (x, y, z).
        /// </summary>
        static float G3(int h, float x, float y, float z)
        {
            int g = h & 15;
            float u = g < 8 ? x : y;
            float v = g < 4 ? y : g == 12 || g == 14 ? x : z;
            return (((g & 1) == 0) ? u : -u) + (((g & 2) == 0) ? v : -v);
        }
        /// <summary>
        /// Floor for the cell index: a cast truncates toward zero, so negative inputs subtract one,
        /// e.g. -0.5 → -1.
        /// </summary>
        static int Fl(float f) => f >= 0 ? (int)f : (int)f - 1;
        /// <summary>
        /// Improved-Perlin 3-D noise: finds the unit cell, hashes its eight corners through perm3,
        /// and blends the corner gradients with Fade weights along x, then y, then z. Masking cell
        /// indices to 0..255 makes the field repeat every 256 units.
        /// </summary>
        public static float N3(float x, float y, float z)
        {
            int X = Fl(x), Y = Fl(y), Z = Fl(z);
            x -= X; y -= Y; z -= Z;
            X &= 255; Y &= 255; Z &= 255;
            float u = Fade(x), v = Fade(y), w = Fade(z);
            var p = perm3;
            // A and B are the rows for X and X+1; AA, AB, BA and BB add Z to give each corner
            // pair's entry. Each sum is at most 510, so the +1 reads stay inside the 512 table.
            int A = p[X] + Y, AA = p[A] + Z, AB = p[A + 1] + Z, B = p[X + 1] + Y, BA = p[B] + Z, BB = p[B + 1] + Z;
            return Lp(Lp(Lp(G3(p[AA], x, y, z), G3(p[BA], x - 1, y, z), u),
                         Lp(G3(p[AB], x, y - 1, z), G3(p[BB], x - 1, y - 1, z), u), v),
                     Lp(Lp(G3(p[AA + 1], x, y, z - 1), G3(p[BA + 1], x - 1, y, z - 1), u),
                         Lp(G3(p[AB + 1], x, y - 1, z - 1), G3(p[BB + 1], x - 1, y - 1, z - 1), u), v), w);
        }
        /// <summary>
        /// Integer hash of a position, a salt and the seed, returning [0, 1) in 24-bit steps.
        /// Products wrap in C#'s default unchecked context, and the mixing relies on that.
        /// Different salts give independent values at the same position, so tree placement (51, 53)
        /// and tree kind (61) don't correlate.
        /// </summary>
        public float Hash(int x, int y, int z, int salt)
        {
            int h = x * 374761393 + y * 668265263 + z * 1274126177 + salt * 1442695041 + seed * 97;
            h = (h ^ (int)((uint)h >> 13)) * 1274126177;
            // Keeps the low 24 bits so the division by 2²⁴ is exact in float and the result stays
            // below 1.
            return (float)((uint)((h ^ (int)((uint)h >> 16)) & 0xffffff)) / 16777216f;
        }

        // ---------------------------------------------------------------
        // Column data
        // ---------------------------------------------------------------
        public struct Col
        {
            public int h;           // terrain surface
            /// <summary>
            /// Biome id 0..13, decided by the ordered rules near the end of Column.
            /// </summary>
            public byte biome;
            /// <summary>
            /// Stretched climate noise, clamped to 0..1 by Stretch.
            /// </summary>
            public float temp, hum;
            public float mount;     // highland blend [0..1]
            /// <summary>
            /// Weight of the nearer crater from CorruptW: 1 inside 55% of its radius, fading to 0
            /// at the rim.
            /// </summary>
            public float corrupt;
            /// <summary>
            /// river is set only where the carved bed ends up under water; beach only when the
            /// beach rule picks biome 1.
            /// </summary>
            public bool river, beach;
            public int islTop, islBot;   // floating island mass, islTop==0 → none
            /// <summary>
            /// Island strength in 0..1; Trees uses it for island oaks and Generate for waterfall
            /// features.
            /// </summary>
            public float islK;
        }

        // Biome climate targets (temperature, humidity), indexed by biome id.
        static readonly float[] BT = { 0f, 0f, 0.55f, 0.5f, 0.16f, 0.86f, 0.9f, 0.62f, 0.86f };
        /// <summary>
        /// Entries 0 and 1 are placeholders: Column only loops over ids 2..8, so ocean and beach
        /// never win the climate pick.
        /// </summary>
        static readonly float[] BH = { 0f, 0f, 0.36f, 0.64f, 0.5f, 0.12f, 0.42f, 0.9f, 0.82f };

        /// <summary>
        /// Evaluates every 2-D field for one world column without touching a chunk. It can
        /// therefore be called for positions outside the chunk being built: tree cells, cave
        /// margins and the spawn search. Steps run in a fixed order — continent and height, climate
        /// blend, rivers, lakes, craters, peak taper, biome rules, islands — and each step edits
        /// the h left by the earlier ones.
        /// </summary>
        public Col Column(int x, int z)
        {
            var c = new Col();
            float nx = x + ox, nz = z + oz;

            // Continentalness: low frequency, stretched, plus an edge taper
            // toward open ocean.
            float r = Mathf.Max(Mathf.Abs(x), Mathf.Abs(z)) / (float)R;
            // Stretched continent noise plus a 0.12 bias toward land.
            float land = Stretch(F(nx / 640f, nz / 640f, 4), 2.3f) + 0.12f;
            // Edge taper: at the corner x = z = 1536, r is 1 and land drops by (1 − 0.86)·4.5 =
            // 0.63.
            land -= Mathf.Max(0f, r - 0.86f) * 4.5f;
            // Raise land around the origin so the spawn area stays solid ground.
            float rOrigin = Mathf.Sqrt((float)x * x + (float)z * z);
            // Adds +0.30 at the origin, falling linearly to 0 at 280 blocks.
            land += Mathf.Max(0f, 1f - rOrigin / 280f) * 0.30f;
            // coast is 0 for land ≤ 0.36 and 1 for land ≥ 0.47, and blends water and land height
            // in between.
            float coast = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.36f, 0.47f, land));

            float hills = F(nx / 110f, nz / 110f, 3) - 0.5f;
            float detail = F(nx / 26f, nz / 26f, 2) - 0.5f;
            // Mountain provinces: a broad noise field carves out ridged belts.
            float mount = Mathf.SmoothStep(0f, 1f,
                Mathf.InverseLerp(0.56f, 0.74f, Stretch(F(nx / 520f + 71f, nz / 520f - 33f, 3), 1.8f)));
            // Mountains are suppressed near the origin: zero within 88 blocks (220·0.4), full
            // strength from 308.
            mount *= Mathf.Clamp01(rOrigin / 220f - 0.4f);
            // Folding F around 0.5 gives 1 along the noise's mid contour; squaring narrows these
            // lines into sharp ridges.
            float ridge = 1f - Mathf.Abs(2f * F(nx / 170f, nz / 170f, 3) - 1f);
            ridge *= ridge;

            // At land = 0.47 with flat hills and detail the base is 43, three above Sea.
            float baseLand = 43f + (land - 0.47f) * 34f + hills * 18f + detail * 4f;
            // Ridges add up to 64 blocks, and only where mount is non-zero.
            float landH = baseLand + ridge * 64f * mount + mount * 10f + (F(nx / 40f, nz / 40f, 2) - .5f) * 14f * mount;
            // Sea floor: 37 near the coast, sinking to 15 once land ≤ 0.17.
            float waterH = 37f - Mathf.Clamp01((0.42f - land) / 0.25f) * 22f + detail * 3f;

            // Climate fields.
            float temp = Stretch(F(nx / 560f + 500f, nz / 560f, 2), 2.4f);
            float hum = Stretch(F(nx / 480f - 300f, nz / 480f + 700f, 2), 2.4f);
            c.temp = temp; c.hum = hum;

            // Per-column jitter keeps boundaries organic.
            float jx = (P2(nx / 9f, nz / 9f) - 0.5f) * 0.07f;
            // Jitter of ±0.035 on each climate axis; it shifts only the biome pick, not the height
            // blend.
            float jy = (P2(nx / 9f + 40f, nz / 9f) - 0.5f) * 0.07f;

            // Land biome heights are blended by climate distance; the nearest
            // jittered climate target picks the biome.
            float wsum = 0f, hsum = 0f, bestD = 1e9f;
            // Meadow is only a seed value: the first iteration always replaces it, because bestD
            // starts at 1e9.
            int best = 2;
            for (int b2 = 2; b2 <= 8; b2++)
            {
                float ddT = temp - BT[b2], ddH = hum - BH[b2];
                // Gaussian weight on climate distance: e^-0.5 ≈ 0.61 at distance 0.1 and about
                // 0.011 at 0.3, so nearby biome targets dominate the blended height.
                float w = Mathf.Exp(-(ddT * ddT + ddH * ddH) / 0.02f);
                wsum += w;
                hsum += w * BiomeHeight(b2, landH, baseLand, nx, nz, hills, detail);
                float jT = temp + jx - BT[b2], jH = hum + jy - BH[b2];
                float dt2 = jT * jT + jH * jH;
                if (dt2 < bestD) { bestD = dt2; best = b2; }
            }
            // Falls back to the unblended height if every weight underflowed.
            float landH2 = wsum > 1e-5f ? hsum / wsum : landH;
            // Mountains keep their unblended ridge height.
            landH2 = Mathf.Lerp(landH2, landH, mount);

            // Water height at coast 0, blended land height at coast 1.
            float h = Mathf.Lerp(waterH, landH2, coast);

            // Rivers: carved along the mid contour of a low-frequency noise field.
            float rCell = F(nx / 460f + 13f, nz / 460f + 71f, 2);
            // Distance of the river field from its mid contour; river beds follow the places where
            // this is near 0.
            float rBand = Mathf.Abs(rCell - 0.5f);
            c.river = false;
            // Rivers are skipped offshore and in strong mountains.
            if (coast > 0.5f && mount < 0.65f)
            {
                // carve is 1 for rBand ≤ 0.0102 and 0 from 0.0391, so banks fade in over that
                // width.
                float carve = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.0102f, 0.0391f, rBand));
                // Bank height is 38, dropping to 36 on the centre line where rBand is 0.
                float bank = 38f - Mathf.Clamp01(1f - rBand / 0.017f) * 2f;  // flat banks widen the lane
                h = Mathf.Lerp(h, Mathf.Min(h, bank), carve * (1f - mount));
                // Only the narrow core counts as river, and only where carving left it below Sea +
                // 0.5.
                c.river = rBand < 0.01615f && h < Sea + .5f;
            }

            // Lake basins away from the origin.
            float lakeN = F(nx / 190f - 50f, nz / 190f + 90f, 2);
            bool lake = false;
            // Lakes need strong lake noise and lie more than 120 blocks from the origin.
            if (lakeN > .64f && rOrigin > 120f)
            {
                float area = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.64f, .72f, lakeN)) * coast * (1f - mount);
                // Basin target is 36 at lakeN 0.72 and moves 0.2 per 0.01 of lakeN: 34.4 at 0.8,
                // 37.6 at 0.64.
                h = Mathf.Lerp(h, 36f - (lakeN - .72f) * 20f, area);
                lake = area > .5f && h < Sea + 0.5f;
            }

            // Corruption craters.
            float cw = Mathf.Max(CorruptW(x, z, c1x, c1z, c1r), CorruptW(x, z, c2x, c2z, c2r));
            c.corrupt = cw;
            // Craters only reshape columns that are at least partly land.
            if (cw > 0f && coast > 0.3f)
            {
                float k = 1f - Mathf.Abs(2f * F(nx / 46f + 9f, nz / 46f, 2) - 1f);
                // At full weight the height changes by −2 (k = 0) up to +12 (k = 1), giving rugged
                // ridges inside the crater.
                h += cw * (k * k * 14f - 2f);
            }
            // Soft top taper for high peaks.
            if (h > 96f) h = 96f + (h - 96f) * 0.55f;
            // Clamped to 5..118. For example, a raw 120 was first tapered to 109.2 and floors to
            // 109.
            c.h = Mathf.Clamp(Mathf.FloorToInt(h), 5, H - 10);
            // The biome rules below run in order, so ocean beats corruption, corruption beats
            // river, and river beats the lake flag set earlier.
            c.mount = mount;

            // Biome pick + shoreline/edge rules.
            if (coast < 0.5f && c.h < Sea) { c.biome = 0; }
            else if (cw > 0.45f + jx * 2f && c.h >= 38) { c.biome = 11; }
            else if (c.river) { c.biome = 12; }
            else if (lake) { c.biome = 13; }
            else if (mount > 0.5f && c.h > 62) { c.biome = (c.h > 92 || (temp < 0.3f && c.h > 78)) ? (byte)10 : (byte)9; }
            else if (c.h <= 42 && land < 0.53f && best != 7) { c.biome = 1; c.beach = true; }
            else c.biome = (byte)best;

            // ---- floating islands: a rare smooth broad field high in the sky
            float isl = Stretch(F(nx / 230f + 400f, nz / 230f - 900f, 3), 2.2f);
            // ik needs island noise above 0.72 (full at 0.9). It is zero within 96 blocks of the
            // origin, full from 256, and shrinks by up to 60% toward the world edge.
            float ik = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.72f, 0.9f, isl))
                       * Mathf.Clamp01(rOrigin / 160f - 0.6f) * (1f - r * 0.6f);
            if (ik > 0.05f)
            {
                // Top height is 92 plus up to 14 from noise plus up to 3 from strength.
                int top = 92 + Mathf.FloorToInt(P2(nx / 140f, nz / 140f) * 14f + ik * 3f);
                // halfH holds the full thickness from bot to top: at least 2 blocks, about 32 when
                // ik and the detail noise are both 1.
                float halfH = ik * ik * 30f * (.55f + .45f * P2(nx / 13f, nz / 13f)) + 2f;
                int bot = top - Mathf.FloorToInt(halfH);
                // Keeps the island only with more than ten blocks of air above the ground and a
                // top below 122; otherwise islTop stays 0.
                if (bot > c.h + 10 && top < 122)
                {
                    c.islTop = top; c.islBot = bot; c.islK = ik;
                }
            }
            return c;
        }

        /// <summary>
        /// Per-biome reshaping of the land height; Column weights these results by climate
        /// distance, so transitions between biomes stay gradual.
        /// </summary>
        static float BiomeHeight(int b, float h, float baseLand, float nx, float nz, float hills, float detail)
        {
            switch (b)
            {
                case 5: // desert: flat dune plains with gentle ridges
                    // Absolute sine of x, bent by noise, gives repeating dune crests up to 4
                    // blocks high; the hills term is partly cancelled to flatten the plain.
                    return h - hills * 6f + Mathf.Abs(Mathf.Sin(nx * 0.06f + P2(nx / 30, nz / 30) * 6f)) * 4f;
                case 6: // mesa: terraced plateau ramp
                    {
                        // Lifts the ground 8 to 24 blocks depending on plateau noise.
                        float step = h + 8f + 16f * Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.42f, 0.62f, F(nx / 95f, nz / 95f, 2)));
                        float terr = 5f;
                        float cellBase = Mathf.Floor(step / terr) * terr;
                        float frac = step - cellBase;
                        // Terraces 5 blocks tall: within each step the ground stays at cellBase
                        // until 62% of the way up, then climbs to the next step within about 0.4
                        // block. Example: step 47.3 → 45; step 48.6 has frac 3.6, (0.5·2.6) clamps
                        // to 1, → 50.
                        return cellBase + Mathf.Clamp01((frac - terr * 0.62f) * 2.6f) * terr;
                    }
                case 7: // swamp: flood toward sea level, soft hummocks
                    // Moves 78% of the way toward a level just above Sea, so swamps sit at the
                    // waterline with small bumps.
                    return Mathf.Lerp(h, Sea + 0.4f + detail * 3.2f, 0.78f);
                case 8: // jungle: hilly
                    return h + hills * 10f;
                case 4: // taiga: slightly hillier
                    return h + hills * 6f;
                case 2: // meadow: flattened toward the base land height
                    // Pulls 35% toward baseLand, removing part of the ridge and mountain lift.
                    return Mathf.Lerp(h, baseLand, 0.35f);
                default:
                    return h;
            }
        }

        /// <summary>
        /// 1 within 55% of the radius and smoothly 0 at the radius and beyond, e.g. radius 200
        /// keeps full weight out to 110 blocks.
        /// </summary>
        static float CorruptW(int x, int z, float cx, float cz, float r)
        {
            float dx = x - cx, dz = z - cz;
            float d = Mathf.Sqrt(dx * dx + dz * dz);
            return 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(r * 0.55f, r, d));
        }

        /// <summary>
        /// Each call recomputes the whole Column.
        /// </summary>
        public byte BiomeAt(int x, int z) => Column(x, z).biome;

        public int GroundAt(int x, int z) => Column(x, z).h;

        // ---------------------------------------------------------------
        // Block rules
        // ---------------------------------------------------------------
        static byte SurfTop(byte bio, int y, float t, float hash)
        {
            // Top block per biome; the hash varies ocean, river and lake floors per column, and t
            // lets cold taiga use block 6.
            switch (bio)
            {
                case 2: return 12;
                case 3: return 1;
                case 4: return t < 0.26f ? (byte)6 : (byte)13;
                case 5: return 4;
                case 6: return 5;
                case 7: return 10;
                case 8: return 11;
                case 1: return 4;
                // Deep ocean floor (y < 28) always uses 14; shallower floor uses 15 in 15% of
                // columns, else 4.
                case 0: return y < 28 ? (byte)14 : hash < 0.15f ? (byte)15 : (byte)4;
                case 12: return hash < 0.35f ? (byte)14 : (byte)4;
                case 13: return hash < 0.3f ? (byte)15 : (byte)4;
                case 11: return 23;
                case 10: return 6;
                // Mountain tops switch to the peaks' block above y 92.
                case 9: return y <= 92 ? (byte)3 : (byte)6;
                default: return 1;
            }
        }

        /// <summary>
        /// Top block without building a chunk, using a fixed hash of 0.5: ocean at h ≥ 28, river
        /// and lake resolve to 4, and mesa returns 16 without asking SurfTop.
        /// </summary>
        public static byte SurfaceBlock(Col c)
        {
            if (c.biome == 6) return 16;
            return SurfTop(c.biome, c.h, c.temp, 0.5f);
        }

        /// <summary>
        /// Places at most one plant on the block above the surface. The cell must be empty, above
        /// Sea and below H, and the block under it must pass SvB.Solid. A hash with salt 41 picks
        /// the plant, and each biome's thresholds are cumulative, e.g. forest n = 0.25 gives 106.
        /// </summary>
        void SurfacePlant(byte[] b, int lx, int lz, Col c, int wx, int wz)
        {
            int iy = c.h + 1;
            if (iy >= H || iy <= Sea) return;
            int s = Idx(lx, iy, lz);
            if (b[s] != 0) return;
            byte top = b[Idx(lx, c.h, lz)];
            if (!SvB.Solid(top)) return;
            float n = Hash(wx, iy, wz, 41);
            float px = wx + ox, pz = wz + oz;
            byte plant = 0;
            switch (c.biome)
            {
                case 2: // meadow: flower patches and grass
                    {
                        // Low-frequency noise picks one flower kind per roughly 18-block area, so
                        // flowers grow in patches.
                        float k = P2(px / 18f, pz / 18f);
                        byte fl = k < .35f ? (byte)102 : k < .45f ? (byte)104 : k < .55f ? (byte)101 : k < .62f ? (byte)119 : k < .7f ? (byte)103 : (byte)105;
                        // 24% of cells get the patch flower, 36% block 100, and the rest stay
                        // empty.
                        plant = n < .24f ? fl : n < .6f ? (byte)100 : (byte)0;
                    }
                    break;
                case 3: // forest
                    plant = n < .2f ? (byte)100 : n < .28f ? (byte)106 : n < .295f ? (byte)107 : n < .31f ? (byte)111 : n < .34f ? (byte)101 : (byte)0;
                    break;
                case 4: // taiga
                    // Block 100 is skipped on block-6 tops, which SurfTop gives taiga with t <
                    // 0.26.
                    plant = n < .1f ? (byte)106 : n < .12f ? (byte)107 : (n < .17f && top != 6) ? (byte)100 : (byte)0;
                    break;
                case 5: // desert
                    plant = n < .02f ? (byte)110 : n < .03f ? (byte)116 : (byte)0;
                    break;
                case 6: // mesa: rare plants only
                    plant = n < .015f ? (byte)110 : n < .02f ? (byte)116 : (byte)0;
                    break;
                case 7: // swamp
                    plant = n < .25f ? (byte)100 : n < .33f ? (byte)109 : n < .37f ? (byte)111 : (byte)0;
                    break;
                case 8: // jungle
                    plant = n < .22f ? (byte)117 : n < .36f ? (byte)106 : n < .4f ? (byte)105 : n < .58f ? (byte)100 : n < .6f ? (byte)107 : (byte)0;
                    break;
                case 9: // mountains: grass only on grass-capable tops
                    // Block 100 only where SvB.IsGrassTop accepts the surface block.
                    plant = n < .03f ? (byte)116 : (n < .09f && SvB.IsGrassTop(top)) ? (byte)100 : (byte)0;
                    break;
                case 1: plant = n < .02f ? (byte)116 : (byte)0; break;
                case 11: plant = n < .08f ? (byte)113 : n < .1f ? (byte)116 : (byte)0; break;
                case 12: case 13: plant = (n < .12f && c.h >= Sea) ? (byte)109 : (byte)0; break;
            }
            if (plant != 0) b[s] = plant;
        }

        // ---------------------------------------------------------------
        // Trees — global cell grid so crowns reach across chunk borders
        // ---------------------------------------------------------------
        const int TreeCell = 6, TreeReach = 6;

        /// <summary>
        /// Visits every 6×6 tree cell whose candidate could reach this chunk, i.e. the chunk grown
        /// by TreeReach on each side. Each cell holds one candidate at a hashed spot, and its
        /// position, roll and shape depend only on cell coordinates and the seed. Neighbouring
        /// chunks therefore rebuild the same tree, and each keeps only its own part through Set.
        /// Example: chunk 0 spans x 0..15, so cells −1..3 are scanned (FloorDiv(−6,6) = −1,
        /// FloorDiv(22,6) = 3).
        /// </summary>
        void Trees(Chunk ch, Col[] cols)
        {
            int bx = ch.cx * CS, bz = ch.cz * CS;
            int c0 = FloorDiv(bx - TreeReach, TreeCell), c1 = FloorDiv(bx + CS + TreeReach, TreeCell);
            int r0 = FloorDiv(bz - TreeReach, TreeCell), r1 = FloorDiv(bz + CS + TreeReach, TreeCell);
            for (int cz = r0; cz <= r1; cz++)
                for (int cx = c0; cx <= c1; cx++)
                {
                    // The candidate sits 0..5 blocks from its cell corner on each axis.
                    int ix = cx * TreeCell + (int)(Hash(cx, 1, cz, 51) * TreeCell);
                    int iz = cz * TreeCell + (int)(Hash(cx, 2, cz, 53) * TreeCell);
                    int lx = ix - bx, lzloc = iz - bz;
                    // Uses the cached column inside this chunk and recomputes Column for
                    // candidates in neighbouring chunks.
                    Col c = lx >= 0 && lzloc >= 0 && lx < CS && lzloc < CS ? cols[lzloc * CS + lx] : Column(ix, iz);
                    // roll decides whether the tree grows; it is compared against the biome's need
                    // below.
                    float roll = Hash(cx, 3, cz, 57);

                    // Floating-island trees (oaks).
                    if (c.islTop > 0)
                    {
                        // Island columns only ever get oaks, only on islands with islK above 0.3
                        // and 30% of the time; no ground tree is tried under an island.
                        if (c.islK > .3f && roll < .3f) Tree(ch, ix, c.islTop + 1, iz, 0, Hash(cx, 4, cz, 59));
                        continue;
                    }
                    // No ground trees where the column is at or below Sea or above 110.
                    if (c.h <= Sea || c.h > 110) continue;

                    // need is the chance of a tree; kind stays −1 for Ocean, Peaks, River and
                    // Lake, which never get trees.
                    int kind = -1; float need = 0f;
                    float pick = Hash(cx, 5, cz, 61);
                    switch (c.biome)
                    {
                        case 2: need = .07f; kind = pick < .5f ? 0 : 1; break;   // meadow oaks + elms
                        case 3: need = .78f; kind = pick < .62f ? 0 : 1; break;  // forest
                        case 4: need = c.temp < .22f ? .35f : .62f; kind = 2; break;
                        case 5: need = .05f; kind = 6; break;                    // desert acacia
                        case 6: need = .03f; kind = pick < .5f ? 6 : 8; break;   // mesa acacia/baobab
                        case 7: need = .36f; kind = 4; break;                    // swamp mangrove
                        case 8: need = .96f; kind = 3; break;                    // jungle palms
                        // Spruces appear in 14% of cells below 86 and never above it.
                        case 9: need = c.h < 86 ? .14f : 0f; kind = 2; break;    // alpine spruce
                        case 1: need = .07f; kind = 5; break;                    // coastal
                        case 11: need = .22f; kind = 7; break;                   // corrupted tree
                    }
                    // Columns flagged as river are skipped even when a higher-priority rule, such
                    // as corruption, gave them another biome.
                    if (kind < 0 || roll >= need || c.river) continue;
                    // The trunk starts on the block above the surface; the last hash seeds the
                    // tree's shape.
                    Tree(ch, ix, c.h + 1, iz, kind, Hash(cx, 6, cz, 63));
                }
        }

        /// <summary>
        /// Floor division for positive b: −6/6 → −1 and −7/6 → −((7+5)/6) = −2, where C#'s / alone
        /// gives −1.
        /// </summary>
        static int FloorDiv(int a, int b) => a < 0 ? -(( -a + b - 1) / b) : a / b;

        /// <summary>
        /// Writes one block, given in world coordinates, into this chunk only, and drops anything
        /// outside it or outside y 1..H−1. Unforced writes (leaves, strands) only fill cells that
        /// hold 0 or that SvB.Plant accepts. Forced writes (trunks) overwrite any block except 22.
        /// </summary>
        void Set(Chunk ch, int wx, int y, int wz, byte v, bool force = false)
        {
            int lx = wx - ch.cx * CS, lz = wz - ch.cz * CS;
            if (lx < 0 || lz < 0 || lx >= CS || lz >= CS || y < 1 || y >= H) return;
            int s = Idx(lx, y, lz);
            byte cur = ch.b[s];
            if (!force)
            {
                if (cur != 0 && !SvB.Plant(cur)) return;
            }
            else if (cur == 22) return;
            ch.b[s] = v;
        }

        // kind 0 oak, 1 elm, 2 spruce, 3 palm, 4 mangrove, 5 coastal, 6 acacia, 7 corrupt tree, 8 baobab
        void Tree(Chunk ch, int x, int y, int z, int kind, float r)
        {
            // Shape randomness comes from a Random seeded by the cell hash, the position and the
            // seed; the number and order of draws below fix each shape, so adding a draw changes
            // every later part of that tree.
            var rnd = new System.Random((int)(r * 10000000) ^ (x * 73856093) ^ (z * 19349663) ^ seed);
            float Rf() => (float)rnd.NextDouble();
            switch (kind)
            {
                case 0: case 1: // oak / elm: round-domed leafy crown
                    {
                        bool elm = kind == 1;
                        // Oaks get 4–6 logs, elms 5–7.
                        int trunk = (elm ? 5 : 4) + rnd.Next(3);
                        byte logK = elm ? (byte)29 : (byte)26;
                        byte lvs = elm ? (byte)33 : (byte)30;
                        for (int i = 0; i < trunk; i++) Set(ch, x, y + i, z, logK, true);
                        // The crown is centred on the top log.
                        int c = y + trunk - 1;
                        // Only oaks draw from rnd here, so oaks and elms consume the random
                        // sequence differently.
                        float rad = elm ? 2.2f : 2.6f + Rf() * .8f;
                        int ri = Mathf.CeilToInt(rad);
                        for (int dy = -2; dy <= ri; dy++)
                            for (int dz = -ri; dz <= ri; dz++)
                                for (int dx = -ri; dx <= ri; dx++)
                                {
                                    // Squashed ellipsoid: vertical offsets are scaled by 1.25 for
                                    // oaks (flatter crown) and 0.8 for elms (taller crown), e.g.
                                    // an oak with dy = 2 adds 6.25 to d.
                                    float d = dx * dx + dz * dz + dy * (elm ? .8f : 1.25f) * (dy * (elm ? .8f : 1.25f));
                                    // Up to 1.5 of jitter on the squared radius roughens the
                                    // outline.
                                    if (d > rad * rad + Rf() * 1.5f) continue;
                                    // Randomly thins 18% of the outer shell.
                                    if (d > (rad - .8f) * (rad - .8f) && Rf() < 0.18f) continue;
                                    Set(ch, x + dx, c + dy, z + dz, lvs);
                                }
                        // Oaks with 5 or 6 logs get two side logs one below the crown centre, at x
                        // ± 1 and z − 1..z + 1.
                        if (!elm && trunk > 4)
                            for (int b = 0; b < 2; b++)
                            {
                                int bx = rnd.Next(2) == 0 ? -1 : 1, bz = rnd.Next(3) - 1;
                                Set(ch, x + bx, c - 1, z + bz, logK, true);
                            }
                        Set(ch, x, c + 1, z, lvs);
                        break;
                    }
                case 2: // spruce: tall pole + tiered conical boughs
                    {
                        // Trunk 7–10 tall; top is two blocks above the last log.
                        int trunk = 7 + rnd.Next(4);
                        for (int i = 0; i < trunk; i++) Set(ch, x, y + i, z, 27, true);
                        int top = y + trunk + 1;
                        for (int cy = y + 2; cy <= top; cy++)
                        {
                            int lvl = top - cy;
                            // Radius grows 0.45 per level below the tip, capped at 3.2: lvl 0 →
                            // 0.4 (centre only), lvl 6 → 3.1.
                            float rad = Mathf.Min(3.2f, lvl * .45f + .4f);
                            // Odd levels from 3 down shrink by 0.9, e.g. lvl 3 goes from 1.75 to
                            // 0.85.
                            if ((lvl & 1) == 1 && lvl > 1) rad -= .9f;   // stagger tiers
                            int ri = Mathf.CeilToInt(rad);
                            for (int dx = -ri; dx <= ri; dx++)
                                for (int dz = -ri; dz <= ri; dz++)
                                {
                                    if (dx * dx + dz * dz > rad * rad + .3f) continue;
                                    // Leaves skip the trunk column below the trunk top.
                                    if (dx == 0 && dz == 0 && cy < y + trunk) continue;
                                    Set(ch, x + dx, cy, z + dz, 31);
                                }
                        }
                        // One extra tip leaf above the top tier.
                        Set(ch, x, top + 1, z, 31);
                        break;
                    }
                case 3: // palm
                    {
                        bool twin = Rf() < .28f;   // 28% of palms get a 2x2 trunk
                        // Twin palms are 13–18 blocks tall, single ones 8–12.
                        int h2 = twin ? 13 + rnd.Next(6) : 8 + rnd.Next(5);
                        for (int i = 0; i < h2; i++)
                        {
                            Set(ch, x, y + i, z, 28, true);
                            if (twin) { Set(ch, x + 1, y + i, z, 28, true); Set(ch, x, y + i, z + 1, 28, true); Set(ch, x + 1, y + i, z + 1, 28, true); }
                        }
                        int c = y + h2;
                        float arm = twin ? 5.2f : 3.4f;
                        int a = Mathf.CeilToInt(arm);
                        for (int dy = -2; dy <= 1; dy++)
                            for (int dz = -a; dz <= a; dz++)
                                for (int dx = -a; dx <= a; dx++)
                                {
                                    // Frond radius per layer: full arm at dy −1 and 0, arm − 1.2
                                    // at dy −2, arm − 1.5 at dy 1, giving a drooping dome.
                                    float mdl = arm - (dy > 0 ? 1.5f : dy < -1 ? 1.2f : 0f);
                                    if (dx * dx + dz * dz > mdl * mdl + Rf()) continue;
                                    Set(ch, x + dx, c + dy, z + dz, 32, false);
                                    // hanging strands under the frond edge
                                    if (dy == -2 && dx * dx + dz * dz > (mdl - 1.4f) * (mdl - 1.4f) && Rf() < .22f)
                                    {
                                        // 22% of the outer-ring cells in the lowest layer drop a
                                        // strand of 2–6 blocks.
                                        int dep = 2 + rnd.Next(5);
                                        for (int i = 1; i <= dep; i++) Set(ch, x + dx, c + dy - i, z + dz, 115, false);
                                    }
                                }
                        break;
                    }
                case 4: // mangrove: wide two-layer crown
                    {
                        // Trunk 4–6 tall; the crown sits on the block above it.
                        int bend = 4 + rnd.Next(3);
                        for (int i = 0; i < bend; i++) Set(ch, x, y + i, z, 26, true);
                        int c = y + bend;
                        for (int dy = -1; dy <= 0; dy++)
                        {
                            // Upper disc of radius 2.6 at c, wider disc of 3.8 one block below.
                            float rad = dy == 0 ? 2.6f : 3.8f;
                            int ri = Mathf.CeilToInt(rad);
                            for (int dz = -ri; dz <= ri; dz++)
                                for (int dx = -ri; dx <= ri; dx++)
                                {
                                    if (dx * dx + dz * dz > rad * rad + Rf()) continue;
                                    Set(ch, x + dx, c + dy, z + dz, 48, false);
                                    // 20% of lower-disc cells drop a strand of 2–5 blocks.
                                    if (dy == -1 && Rf() < .2f)
                                    {
                                        int dep = 2 + rnd.Next(4);
                                        for (int i = 1; i <= dep; i++) Set(ch, x + dx, c - 1 - i, z + dz, 115, false);
                                    }
                                }
                        }
                        break;
                    }
                case 5: // coastal: leans one way
                    {
                        int trunk = 5 + rnd.Next(3);
                        int lean = rnd.Next(4);
                        // lean 0..3 maps to +x, −x, +z, −z.
                        int leanX = lean == 1 ? -1 : lean == 0 ? 1 : 0;
                        int leanZ = lean == 3 ? -1 : lean == 2 ? 1 : 0;
                        int tx = x, tz = z;
                        for (int i = 0; i < trunk; i++)
                        {
                            // The trunk shifts once at mid-height and once at the top log, ending
                            // two blocks from its base; e.g. trunk 6 shifts at i = 3 and i = 5.
                            if (i == trunk / 2 || i == trunk - 1) { tx += leanX; tz += leanZ; }
                            Set(ch, tx, y + i, tz, 44, true);
                        }
                        int c = y + trunk;
                        Set(ch, tx, c, tz, 45, false);
                        // These local arrays hide the ox and oz fields inside this case; they list
                        // four straight directions, then four diagonals.
                        int[] ox = { 1, -1, 0, 0, 1, -1, 1, -1 }, oz = { 0, 0, 1, -1, 1, -1, -1, 1 };
                        for (int dir = 0; dir < 8; dir++)
                        {
                            // Straight arms are three blocks long, diagonals two, and each arm's
                            // last block drops one level.
                            int ext = ox[dir] != 0 && oz[dir] != 0 ? 2 : 3;
                            for (int e = 1; e <= ext; e++)
                                Set(ch, tx + ox[dir] * e, c - (e == ext ? 1 : 0), tz + oz[dir] * e, 45, false);
                        }
                        break;
                    }
                case 6: // acacia: short trunk with an optional side branch
                    {
                        int trunk = 2 + rnd.Next(3);
                        for (int i = 0; i < trunk; i++) Set(ch, x, y + i, z, 34, true);
                        // Trunks of 3 or 4 get a pair of side logs at y + 1 and y + 2 with 60%
                        // chance; this case places no leaves.
                        if (trunk >= 3 && Rf() < .6f)
                        {
                            int side = rnd.Next(2) == 0 ? 1 : -1;
                            Set(ch, x + side, y + 1, z, 34, true);
                            Set(ch, x + side, y + 2, z, 34, true);
                        }
                        break;
                    }
                case 7: // corrupted tree: crooked trunk with a scattered crown
                    {
                        int trunk = 5 + rnd.Next(4);
                        int tx = x, tz = z;
                        for (int i = 0; i < trunk; i++)
                        {
                            // From the third log on, every other log may step ±1 in x and z, which
                            // makes the trunk crooked.
                            if (i > 1 && i % 2 == 0)
                            {
                                tx += rnd.Next(3) - 1;
                                tz += rnd.Next(3) - 1;
                            }
                            Set(ch, tx, y + i, tz, 42, true);
                        }
                        int top = y + trunk;
                        // The crown is 14 random blocks within ±2 of the top in x and z and ±1 in
                        // y; repeats land on the same cell, so it stays sparse.
                        for (int i = 0; i < 14; i++)
                        {
                            int dx = rnd.Next(5) - 2;
                            int dy = rnd.Next(3) - 1;
                            int dz = rnd.Next(5) - 2;
                            Set(ch, tx + dx, top + dy, tz + dz, 43, false);
                        }
                        if (Rf() < .5f) Set(ch, tx, top + 2, tz, 25, true);
                        if (Rf() < .3f)
                        {
                            int n = 2 + rnd.Next(4);
                            // The optional pillar stands at a fixed offset (x + 2, z + 1) from the
                            // base and is 2–5 blocks tall.
                            for (int i = 0; i < n; i++) Set(ch, x + 2, y + i, z + 1, 25, true);
                        }
                        break;
                    }
                case 8: // baobab: stubby trunk with two stubs
                    {
                        int trunk = 3 + rnd.Next(2);
                        for (int i = 0; i < trunk; i++) Set(ch, x, y + i, z, 26, true);
                        // Two single stubs on opposite sides, one at the top log's level and one a
                        // block higher.
                        Set(ch, x + 1, y + trunk - 1, z, 26, true);
                        Set(ch, x - 1, y + trunk, z, 26, true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds one chunk in a fixed order: cache columns, sample 3-D noise grids, then per
        /// column fill layers and water, carve caves, place ores and add island mass. Cave floors
        /// and surfaces are decorated next, and Trees runs last. Each pass depends on the ones
        /// before it: ores look for host blocks written by the fill, and decoration looks for the
        /// air left by carving.
        /// </summary>
        public Chunk Generate(int cx, int cz)
        {
            // heights and biomes are indexed lz·16 + lx; b uses Idx.
            var ch = new Chunk { cx = cx, cz = cz, b = new byte[Vol], heights = new int[CS * CS], biomes = new byte[CS * CS] };
            var b = ch.b; int bx = cx * CS, bz = cz * CS;

            // Per-column data first (cached for the tree/plant passes).
            var cols = new Col[CS * CS];
            for (int lz = 0; lz < CS; lz++)
                for (int l = 0; l < CS; l++)
                {
                    var c = Column(bx + l, bz + lz);
                    cols[lz * CS + l] = c;
                    ch.heights[lz * CS + l] = c.h;
                    ch.biomes[lz * CS + l] = c.biome;
                }

            // Density volume: coarse 4-block grid, tri-linearly upsampled.
            const int GN = 33;
            // Each grid holds 5×5×33 samples spaced 4 blocks apart, covering x and z 0..16 and y
            // 0..128, so Tri always has a corner past the last block.
            var d1 = new float[GN * 5 * 5]; var d2 = new float[GN * 5 * 5]; var dt = new float[GN * 5 * 5];
            for (int cy = 0; cy < GN; cy++)
                for (int j = 0; j < 5; j++)
                    for (int i = 0; i < 5; i++)
                    {
                        float wx = bx + i * 4, wy = cy * 4, wz = bz + j * 4;
                        int o = (cy * 5 + j) * 5 + i;
                        // d1 and d2 use opposite o3 shifts and different offsets, so the two
                        // fields are independent.
                        d1[o] = N3(wx / 38f + o3, wy / 20f, wz / 38f);
                        d2[o] = N3(wx / 38f - o3, wy / 20f + 50, wz / 38f + 11);
                        // dt is a broader field for open pockets, with a larger scale in x and z
                        // than in y.
                        dt[o] = N3(wx / 64f, wy / 30f + o3, wz / 64f + 37);
                    }

            // Trilinear interpolation of a grid at a block: the cell is (lx>>2, lz>>2, y>>2) and
            // the fractions are quarters. Neighbour offsets are +1 for x, +5 for z and +25 for y;
            // y = 127 reads layers 31 and 32, the last one.
            float Tri(float[] g, int lx, int y, int lz)
            {
                int u = lx >> 2, v = lz >> 2, wq = y >> 2;
                float fu = (lx & 3) * .25f, fz = (lz & 3) * .25f, fy = (y & 3) * .25f;
                int o = (wq * 5 + v) * 5 + u;
                float c00 = Lp(g[o], g[o + 1], fu), c10 = Lp(g[o + 5], g[o + 6], fu);
                float c01 = Lp(g[o + 25], g[o + 26], fu), c11 = Lp(g[o + 30], g[o + 31], fu);
                return Lp(Lp(c00, c10, fz), Lp(c01, c11, fz), fy);
            }

            // Heights of underwater columns around the chunk; caves stay
            // below them so they never open under water.
            var cellY = new int[20 * 20];
            // A 20×20 grid covering this chunk plus two columns of margin on each side; q and a
            // map to x and z offsets −2..17.
            for (int a = 0; a < 20; a++)
                for (int q = 0; q < 20; q++)
                {
                    int ex = q - 2, ez = a - 2;
                    int fy = (ex >= 0 && ex < CS && ez >= 0 && ez < CS) ? cols[ez * CS + ex].h : Column(bx + ex, bz + ez).h;
                    // Land columns store int.MaxValue so they never lower the cave roof.
                    cellY[a * 20 + q] = fy < Sea ? fy : int.MaxValue;
                }

            // Byte-level fill, column by column.
            for (int lz = 0; lz < CS; lz++)
                for (int l = 0; l < CS; l++)
                {
                    Col c = cols[lz * CS + l];
                    int wx = bx + l, wz = bz + lz;
                    float px = wx + ox, pz = wz + oz;
                    int h = c.h;
                    byte bio = c.biome;
                    // hsh feeds SurfTop's per-column choice for ocean, river and lake floors.
                    float hsh = Hash(wx, 0, wz, 3);
                    float temp = c.temp;
                    byte surf = SurfTop(bio, h, temp, hsh);
                    // Soil reaches depth 3 or 4 below the surface.
                    int soil = 3 + (int)(Hash(wx, 1, wz, 5) * 2);
                    // Noise shift of the mesa band pattern, so the stripes wobble from column to
                    // column.
                    int soft = (int)(P2(px / 60f, pz / 60f) * 7);
                    // Thin lines in corruption, where the noise is within 0.022 of 0.5, get block
                    // 25 on top.
                    bool rail = bio == 11 && Mathf.Abs(P2(px / 14f, pz / 14f) - 0.5f) < 0.022f;
                    // Mountain columns below 80 with high noise get block 1 on top and 2 in the
                    // soil beneath.
                    bool oasis = bio == 9 && h < Sea + 40 && P2(px / 20f, pz / 20f) > .56f;

                    // Layers are tested in order by depth below the surface: floor, top, mesa
                    // bands, soil, deep fill. Mesa bands apply at depth < 34 above y 30: 5 on the
                    // top two layers, then a 10-entry table indexed by y + soft, wrapped so
                    // negatives stay in range (y 45 + soft 3 → entry 8). Deep fill is 21 below y
                    // 24, 24 in corruption down to depth 8, else 3.
                    for (int y = 0; y <= h; y++)
                    {
                        int depth = h - y;
                        byte v;
                        // y = 0 is always 22; y = 1 and y = 2 each become 22 in about half the
                        // columns, roughening the floor.
                        if (y == 0 || (y <= 2 && Hash(wx, y, wz, 7) < .5f)) v = 22;
                        else if (depth == 0) v = oasis ? (byte)1 : rail ? (byte)25 : surf;
                        else if (bio == 6 && depth < 34 && y > 30)
                            v = depth <= 1 ? (byte)5 : MesaBands[(((y + soft) % MesaBands.Length) + MesaBands.Length) % MesaBands.Length];
                        else if (depth <= soil)
                        {
                            switch (bio)
                            {
                                // Desert and beach: 4 down to depth 3, 20 beyond.
                                case 5: case 1: v = depth <= 3 ? (byte)4 : (byte)20; break;
                                // Water-floored biomes repeat their top block two layers deep,
                                // then use 2.
                                case 0: case 12: case 13: v = depth <= 2 ? surf : (byte)2; break;
                                case 7: v = 9; break;
                                case 11: v = 24; break;
                                case 9: case 10: v = oasis ? (byte)2 : (byte)3; break;
                                default: v = 2; break;
                            }
                        }
                        else v = y < 24 ? (byte)21 : (bio == 11 && depth < 9 ? (byte)24 : (byte)3);
                        b[Idx(l, y, lz)] = v;
                    }
                    // water fill above the surface; only the top layer can freeze
                    for (int y = h + 1; y <= Sea; y++)
                    {
                        // Only the y = Sea layer can become 7: in taiga, peaks, or any non-ocean
                        // column with temp < 0.2. Columns with h ≥ Sea get no water.
                        b[Idx(l, y, lz)] = y == Sea && (bio == 4 || bio == 10 || (temp < .2f && bio != 0))
                            ? (byte)7 : (byte)8;
                    }

                    // caves + overhangs: 3-D noise carve
                    int rampRoof = h <= Sea + 1 ? h - 6 : h + 1;
                    for (int dd = 0; dd <= 4; dd++)
                        for (int du = 0; du <= 4; du++)
                        {
                            int ch2 = cellY[(lz + dd) * 20 + (l + du)];
                            // An underwater column within two blocks lowers the roof to five below
                            // its floor, e.g. an ocean floor at 30 keeps caves here under y 25.
                            if (ch2 != int.MaxValue && ch2 - 5 < rampRoof) rampRoof = ch2 - 5;
                        }
                    // Carving starts at y 4 and stops below the top layer.
                    for (int y = 4; y < rampRoof && y < H - 1; y++)
                    {
                        float v1 = Tri(d1, l, y, lz), v2 = Tri(d2, l, y, lz);
                        // A worm cell needs both fields within about 0.105 of zero, the
                        // intersection of two noise surfaces, which gives long tubes.
                        bool worm = v1 * v1 + v2 * v2 < 0.011f;
                        // Pockets exist only below 54, and their threshold rises 0.03 per block
                        // below 12 (0.60 at y 4), so deep pockets are rarer.
                        bool pocket = y < 54 && Tri(dt, l, y, lz) > .36f + (y < 12 ? (12 - y) * .03f : 0);
                        if (worm || pocket)
                        {
                            int idx2 = Idx(l, y, lz);
                            // This loop never carves blocks 22, 8 or 7, so water and those floor
                            // blocks stay.
                            if (b[idx2] != 22 && b[idx2] != 8 && b[idx2] != 7) b[idx2] = 0;
                        }
                    }

                    // ores: veins in host stone
                    for (int y = 3; y < h - 1; y++)
                    {
                        int idx = Idx(l, y, lz);
                        byte cur = b[idx];
                        // Ores only replace host blocks 3, 21 and 24.
                        if (cur != 3 && cur != 21 && cur != 24) continue;
                        // vein is shared by each 2×2×2 cell, so ores come in small clumps; the
                        // per-block hash then drops 28% of them.
                        int ax = wx >> 1, ay = y >> 1, az = wz >> 1;
                        float vein = Hash(ax, ay, az, 11);
                        if (Hash(wx, y, wz, 13) > .72f) continue;
                        // Tiers are tried deepest first with rising thresholds, so a roll that
                        // misses a rare ore can still match a commoner one: at y 20 with vein
                        // 0.01, 39 (< 0.0035) and 38 (< 0.0075) fail and 37 (< 0.0125) is placed.
                        byte ov = 0;
                        if (cur == 24)
                        {
                            // Host 24 only ever gets ore 40, at 3%.
                            if (vein < .03f) ov = 40;
                        }
                        else if (y < 22 && vein < .0035f) ov = 39;
                        else if (y < 30 && vein < .0075f) ov = 38;
                        else if (y < 42 && vein < .0125f) ov = 37;
                        else if (y < 62 && vein < .0245f) ov = 36;
                        else if (y > 18 && y < 96 && vein < .0395f) ov = 35;
                        else if (y > 8 && vein < .0585f) ov = 41;
                        if (ov != 0) b[idx] = ov;
                    }

                    // floating island mass
                    if (c.islTop > 0)
                        for (int y = c.islBot; y <= c.islTop; y++)
                        {
                            int lvl = c.islTop - y;
                            // Island layers from the top: one 49, two 2, then 46 down to islBot.
                            // The cave pass ran earlier and does not reach these blocks.
                            b[Idx(l, y, lz)] = lvl == 0 ? (byte)49 : lvl <= 2 ? (byte)2 : (byte)46;
                        }

                    // strands hanging below some islands
                    if (c.islTop > 0 && Hash(wx, 9, wz, 17) < .16f)
                    {
                        // 16% of island columns hang 2–7 blocks of 114, stopping once the next
                        // block would be within two of the ground.
                        int fd = 2 + (int)(Hash(wx, 8, wz, 19) * 6);
                        for (int t = 1; t <= fd && c.islBot - t > h + 2; t++)
                            b[Idx(l, c.islBot - t, lz)] = (byte)114;
                    }

                    // feature marker on thin islands
                    if (c.islTop > 0 && c.islK < .2f && c.islK > .07f && Hash(wx, 5, wz, 23) < .006f)
                        ch.features.Add((FeatWaterfall << 24) | (l << 16) | (c.islTop << 8) | lz);
                }

            // Cave floor decoration and surface plants.
            for (int lz = 0; lz < CS; lz++)
                for (int l = 0; l < CS; l++)
                {
                    Col c = cols[lz * CS + l];
                    int wx = bx + l, wz = bz + lz;
                    // Scans for air resting on blocks 3, 21 or 24, from y 5 up to three below the
                    // surface.
                    for (int y = 5; y < c.h - 2; y++)
                    {
                        int idx = Idx(l, y, lz);
                        if (b[idx] != 0) continue;
                        byte below = b[Idx(l, y - 1, lz)];
                        if (!(below == 3 || below == 21 || below == 24)) continue;
                        float r = Hash(wx, y, wz, 29);
                        // 20% of such floors become 25 in corruption or 47 elsewhere; smaller r
                        // bands then add an item on the same spot, e.g. r = 0.07 converts the
                        // floor and adds 111.
                        if (r < .2f) b[Idx(l, y - 1, lz)] = c.biome == 11 ? (byte)25 : (byte)47;
                        if (r < .05f) b[idx] = 112;
                        else if (r < .065f && y < 34) b[idx] = 118;
                        else if (r < .09f) b[idx] = 111;
                        else if (r < .1f) b[idx] = 116;
                    }

                    // Runs after carving, so plants see the final surface.
                    SurfacePlant(b, l, lz, c, wx, wz);

                    // island tops: sparse plants
                    if (c.islTop > 0 && c.islTop + 1 < H)
                    {
                        float r = Hash(wx, c.islTop, wz, 31);
                        int i2 = Idx(l, c.islTop + 1, lz);
                        // 25% get 100, 8% one of two flowers chosen by a second hash, the rest
                        // nothing.
                        if (b[i2] == 0) b[i2] = r < .25f ? (byte)100 : r < .33f ? (Hash(wx, 2, wz, 33) < .5f ? (byte)104 : (byte)103) : (byte)0;
                    }
                }

            // Trees run last, so unforced leaves can replace plants placed above but not terrain.
            Trees(ch, cols);
            return ch;
        }

        /// <summary>
        /// Searches outward in 40 rings of 8 probes at radius ring·6, up to 234 blocks. Each ring
        /// is rotated 0.37 rad so probes don't line up, and ring 0 tests the origin eight times.
        /// Returns the block above the first column with height 42..69 that is not river or lake;
        /// if none qualifies, falls back to the origin.
        /// </summary>
        public Vector3Int SpawnPoint()
        {
            for (int ring = 0; ring < 40; ring++)
                for (int k = 0; k < 8; k++)
                {
                    float ang = k / 8f * 3.1415927f * 2f + ring * 0.37f;
                    int x = Mathf.RoundToInt(Mathf.Cos(ang) * ring * 6f);
                    int z = Mathf.RoundToInt(Mathf.Sin(ang) * ring * 6f);
                    Col c = Column(x, z);
                    if (c.h > 41 && c.h < 70 && c.biome != 12 && c.biome != 13)
                        return new Vector3Int(x, c.h + 1, z);
                }
            return new Vector3Int(0, Column(0, 0).h + 1, 0);
        }

        /// <summary>
        /// Band table for mesa cliffs; Generate indexes it by (y + soft) mod 10.
        /// </summary>
        static readonly byte[] MesaBands = { 16, 16, 17, 18, 19, 17, 16, 18, 17, 19 };
        /// <summary>
        /// Built once during type initialisation and read only through BiomeColor.
        /// </summary>
        static readonly Color[] SvBiomeCols = BuildBiomeCols();

        /// <summary>
        /// Result of Generate: chunk coordinates, block bytes in Idx order, and per-column heights
        /// and biomes at lz·16 + lx.
        /// </summary>
        public sealed class Chunk
        {
            public int cx, cz;
            public byte[] b;
            public int[] heights;
            public byte[] biomes;
            /// <summary>
            /// Each entry packs kind &lt;&lt; 24, local x &lt;&lt; 16, island top y &lt;&lt; 8 and
            /// local z; every part fits in a byte, since x and z are 0..15 and y is below 122.
            /// Generate adds FeatWaterfall only on thin islands (islK 0.07–0.2) in 0.6% of their
            /// columns.
            /// </summary>
            public readonly List<int> features = new List<int>(); // chunk-local encoded features
        }
    }
}
