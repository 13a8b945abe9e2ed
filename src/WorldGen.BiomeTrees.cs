/*
 * Builds the forest and ice biome trees for one 256-unit terrain tile, plus several other
 * box-built plants and props, all made of Cube calls. PlaceBiomeTrees walks a jittered grid
 * aligned to world coordinates and drops candidates by tile flags, settlements, zone, noise
 * clearings, hashed density and special-site exclusion, then hands the survivors to GiantTree or
 * GiantPine. Every random choice is a hash of world position, so the same spot always gets the
 * same tree. NearSpecial rejects spots near shrines, bosses, docks, entrances and similar sites,
 * using a coarse boolean grid from RebuildSpecialGrid as a quick prefilter before exact distance
 * tests. The grid is built lazily the first time NearSpecial finds it null.
 */
using System;
using UnityEngine;
namespace SelvaNex
{
    // ==================== 오픈월드 지형 ====================
    public partial class WorldGen
    {
        /// <summary>
        /// Lazily caches six road NPC spots from WorldMode.MqRoadNpcSpot as XY vectors, so
        /// NearSpecial and RebuildSpecialGrid do not query them on every call.
        /// </summary>
        static Vector2[] MqSpots { get {
            if (mqSpots != null) return mqSpots;
            var a = new Vector2[6];
            for (int i = 0; i < a.Length; i++) { var q = WorldMode.MqRoadNpcSpot(i); a[i] = new Vector2(q.x, q.y); }
            return mqSpots = a;
        } }
        /// <summary>
        /// True only in realm 0, east of x = 11000, where GreatFracture covers the cell centre;
        /// trees are kept out of that area.
        /// </summary>
        bool FractureKeep(int x, int z) { return realm == 0 && x > 11000 && GreatFracture.Covers(x + .5f, z + .5f); }

        /// <summary>
        /// Each candidate comes from global grid coordinates, so neighbouring tiles agree on where
        /// candidates fall, and a candidate is placed only by the tile that contains it.
        /// </summary>
        void PlaceBiomeTrees(Tile t)
        {
            // Looked up once per tile with a 256 extent; -1 means no territory island applies,
            // which skips TerrBiomeTree for every candidate.
            int terrIsland = (realm == 0) ? WorldTerritories.IslandNearRect(t.X0, t.Z0, 256f) : -1;
            int gStep = 22;
            // Snaps the grid start down to a multiple of 22 so it is world-aligned; e.g. X0 = 300
            // gives FloorMod 14 and gx0 = 286, whose candidates at 292..301 lie partly inside the
            // tile.
            int gx0 = t.X0 - FloorMod(t.X0, gStep), gz0 = t.Z0 - FloorMod(t.Z0, gStep);
            for (int gz = gz0; gz < t.Z0 + 256; gz += gStep)
            for (int gx = gx0; gx < t.X0 + 256; gx += gStep)
            {
                // The jitter of 6..15 inside each 22-unit cell keeps candidates in adjacent cells
                // at least 13 units apart on each axis.
                int x = gx + 6 + (int)(Hash(gx, gz, 131) % 10), z = gz + 6 + (int)(Hash(gx, gz, 132) % 10);
                if (!t.Contains(x, z)) continue;
                int li = t.Local(x, z);
                // Any of the flag bits in mask 47 blocks the cell.
                if ((t.fl[li] & 47) != 0) continue;
                if (realm == 0 && settlements.Count > 0 && InSettlement(x + .5f, z + .5f, ElfFloor)) continue;
                var zone = t.zn[li];
                if (zone != Zone.Forest && zone != Zone.Ice) continue;
                float fx = x + .5f, fz = z + .5f, fy = t.h[li];
                bool alpine = zone == Zone.Ice && IsAlpine(fx, fz);
                float k = AlpK(fx, fz);
                // Low-frequency Perlin noise above 0.6 leaves open clearings in forest; ice zones
                // skip this test.
                if (zone == Zone.Forest && Perlin(fx * 0.004f + 3f, fz * 0.004f + 9f) > 0.6f) continue;
                // Keep threshold for H01: forest 0.32, lowland ice 0.45, alpine ice 0.4 below 6*k,
                // 0.3 below 16*k and 0 at or above it, so the highest alpine ground gets no trees.
                float dens = zone == Zone.Forest ? 0.32f : (alpine ? (fy < 6 * k ? 0.4f : fy < 16 * k ? 0.3f : 0f) : 0.45f);
                if (H01(gx, gz, 133) >= dens) continue;
                if (zone == Zone.Ice && !alpine && IceOpen(fx, fz)) continue;
                if (!Walkable(x, z) || NearSpecial(x, z) || FractureKeep(x, z)) continue;
                // Finds the 40-unit block holding the candidate and that block's hashed point at
                // offset 6..33 plus 0.5; trees closer than 16 units to it (256 is 16 squared) are
                // dropped.
                int lx = FloorDiv(x, 40) * 40, lz = FloorDiv(z, 40) * 40;
                float jx2 = lx + 6 + (int)(Hash(lx, lz, 31) % 28) + .5f, jz2 = lz + 6 + (int)(Hash(lx, lz, 32) % 28) + .5f;
                if ((jx2 - fx) * (jx2 - fx) + (jz2 - fz) * (jz2 - fz) < 256) continue;
                float hs = H01(gx, gz, 134);
                // When TerrBiomeTree returns true it has handled the spot, and the ordinary biome
                // tree is not placed.
                if (terrIsland >= 0 && TerrBiomeTree(terrIsland, gx, gz, fx, fy, fz, zone, hs)) continue;
                if (zone == Zone.Forest)
                {
                    // Forest trees are 55% GiantTree kind 1 and 45% GiantPine, each only if
                    // ElfTileTreeOk accepts a radius scaled with tree size; e.g. hs = 0.5 gives
                    // scale 2.15 and a 25.8 radius for the giant tree.
                    if (H01(gx, gz, 135) < 0.55f) { if (ElfTileTreeOk(fx, fz, fy, 12f * (1.5f + hs * 1.3f))) GiantTree(fx, fy, fz, 1.5f + hs * 1.3f, 1); }
                    else if (ElfTileTreeOk(fx, fz, fy, 0.7f * (5.5f * (1.8f + hs * 1.5f) + 2f))) GiantPine(fx, fy, fz, 1.8f + hs * 1.5f, C(""), C(""), false);
                }
                else
                {
                    // oos is true for lowland ice and for alpine ice above 6*k, and it selects the
                    // pine colours along with the last GiantPine argument.
                    bool oos = !alpine || fy > 6 * k;
                    if (H01(gx, gz, 135) < 0.8f) GiantPine(fx, fy, fz, 1.8f + hs * 1.7f, oos ? C("5fb552") : C(""), oos ? C("38665a") : C(""), oos);
                    else GiantTree(fx, fy, fz, 1.4f + hs * 1.0f, 5);
                }
            }
        }

        /// <summary>
        /// kind picks bark colour, trunk size and decoration. With s = 1 the default kind gets tw =
        /// 3.2*1.3 = 4.16 and th = 20, and kind 5 gets tw = 2.86 and th = 26. Kinds 5 and 6 return
        /// early with their own tops; kind 2 gets a flat canopy and returns; the other kinds get a
        /// layered crown.
        /// </summary>
        void GiantTree(float x, float g, float z, float s, int kind)
        {
            Color bk = kind == 3 ? C("8a6250") : kind == 4 ? C("8a7260") : kind == 6 ? C("4a4040") : kind == 7 ? C("") : kind == 1 ? C("") : C("5e4030");
            Color bk2 = Color.Lerp(bk, Color.black, 0.15f);
            float tw = (kind == 5 ? 2.2f : kind == 2 ? V : 3.2f) * s * 1.3f, th = (kind == 6 ? 16f : kind == 5 ? 26f : kind == 2 ? 30f : 20f) * s;
            Cube(x, g, z, tw, th, tw, bk, col: true);
            // Two crossed flat slabs widen the trunk base along each axis.
            Cube(x, g, z, tw + .4f, 2.5f * s, tw * .6f, bk2, col: true); Cube(x, g, z, tw * .6f, 2.5f * s, tw + .4f, bk2, col: true);
            // Six buttress roots sit at 60-degree steps around the trunk at 0.75*tw, with the ring
            // rotated by s radians so differently sized trees do not line up.
            for (int k = 0; k < 6; k++)
            {
                float a = k / 6f * Mathf.PI * 2 + s, rr = tw * .75f;
                Cube(x + Mathf.Cos(a) * rr, g, z + Mathf.Sin(a) * rr, 1.4f * s, 1.6f * s, 1.4f * s, bk2, col: true);
                Cube(x + Mathf.Cos(a) * rr * 1.6f, g, z + Mathf.Sin(a) * rr * 1.6f, s, .8f * s, s, bk2);
                // Kind 1 adds a thin slab on each root and, on even roots, a small stem-and-cap
                // piece further out, tinted by ForestCap(k / 6).
                if (kind == 1)
                {
                    Cube(x + Mathf.Cos(a) * rr, g + 1.6f * s, z + Mathf.Sin(a) * rr, 1.5f * s, .18f, 1.5f * s, C("4a330a"));
                    if (k % 2 == 0)
                    {
                        float mx = x + Mathf.Cos(a) * rr * 2.1f, mz = z + Mathf.Sin(a) * rr * 2.1f;
                        Cube(mx, g, mz, .18f, .35f, .18f, C(""));
                        Cube(mx, g + .35f, mz, .5f, .16f, .5f, ForestCap(k / 6f));
                    }
                }
            }
            // Kind 1 also gets two crossed bands up the trunk at 30% and 62% of its height, plus
            // four small pieces stepping up around it at quarter turns.
            if (kind == 1)
            {
                Cube(x, g + th * .3f, z, tw + .12f, th * .08f, tw * .5f, C("7a5530"));
                Cube(x, g + th * .62f, z, tw * .5f, th * .06f, tw + .12f, C("6a4730"));
                for (int k = 0; k < 4; k++)
                {
                    float a = k * Mathf.PI * .5f + 0.4f, rr = tw * .5f + .03f, ca = Mathf.Cos(a), sa = Mathf.Sin(a);
                    float th2 = g + V * s + k * .9f * s;
                    Cube(x + ca * rr, th2, z + sa * rr, .18f + Mathf.Abs(sa) * .5f, .7f, .18f + Mathf.Abs(ca) * .5f, C("26342a"));
                }
            }
            // Kind 6 grows five straight branches at 72-degree steps, each rising from 45% to 85%
            // of trunk height, made of four cubes stepping out 1.6*s and up 0.9*s, with a cap slab
            // on top.
            if (kind == 6)
            {
                for (int k = 0; k < 5; k++)
                {
                    float a = (k * 72f + 15f) * UnityEngine.Mathf.Deg2Rad, by = g + th * (.45f + k * .1f);
                    for (int j = 1; j <= 4; j++) { float rr = j * 1.6f * s, ca = UnityEngine.Mathf.Cos(a), sa = UnityEngine.Mathf.Sin(a);
                        Cube(x + ca * rr, by + j * .9f * s, z + sa * rr, s, s, s, bk); }
                }
                Cube(x, g + th, z, tw * .7f, 1.2f, tw * .7f, C("8a8a8a"));
                return;
            }
            // Kind 5 stacks seven tiers from 30% of trunk height, each 3.2*s above the last and
            // 1.8*s narrower, alternating two colours; each 3*s tier plus its 0.5*s trim fills
            // most of the gap.
            if (kind == 5)
            {
                for (int k = 0; k < 7; k++)
                {
                    float tk = (ElfFloor - k * 1.8f) * s, by = g + th * .3f + k * 3.2f * s;
                    Cube(x, by, z, tk, 3f * s, tk, k % 2 == 0 ? C("3a2a12") : C("38665a"), col: false);
                    Cube(x, by + 3f * s, z, tk * .85f, .5f * s, tk * .85f, C("7ec8e8"), col: false);
                }
                return;
            }
            Color leaf, leaf2, fr;
            switch (kind)
            {
                case 1: leaf = C("3a9f2a"); leaf2 = C("66b84a"); fr = C("26592f"); break;
                case 2: leaf = C("2a8a44"); leaf2 = C("3fa84a"); fr = C("4fb85a"); break;
                case 3: leaf = C("e8748a"); leaf2 = C("f298b3"); fr = C("ff86b8"); break;
                case 4: leaf = C("2a8a44"); leaf2 = C("3aa85a"); fr = C("ff5d7a"); break;
                // Kind 7 takes one of four palettes from a hash of the floored position mod 4, so
                // a given spot always gets the same palette.
                case 7: { int tt = (int)(Hash(Mathf.FloorToInt(x), Mathf.FloorToInt(z), 171) % 4);
                          string[][] pal = { new[] { "3a7aff", "5a9aff", "8ac0ff" }, new[] { "2ac0a8", "3fe0c0", "8af0dc" },
                                             new[] { "8a4aff", "b46bff", "d8a8ff" }, new[] { "ff5ac0", "ff86d8", "ffc0ec" } };
                          leaf = C(pal[tt][0]); leaf2 = C(pal[tt][1]); fr = C(pal[tt][2]); break; }
                default: leaf = C("5fae52"); leaf2 = C("78c266"); fr = C("7cc45f"); break;
            }
            // Kind 2 gets four branches at 90 degrees, all at 85% of trunk height; the others get
            // six at 60 degrees, at 55%, 65% and 75% of height in turn.
            int nb = kind == 2 ? 4 : 6;
            for (int k = 0; k < nb; k++)
            {
                float a = (k * (360f / nb) + 20) * Mathf.Deg2Rad, by = g + th * (kind == 2 ? .85f : .55f + (k % 3) * .1f);
                // Seven segments step out 1.25*s and up 0.42*s each and narrow by 0.06*s, reaching
                // about 8.75*s, just past the foliage blob placed at 8.6*s.
                for (int j = 1; j <= 7; j++)
                    Cube(x + Mathf.Cos(a) * j * 1.25f * s, by + j * .42f * s, z + Mathf.Sin(a) * j * 1.25f * s,
                        (1.5f - j * .06f) * s, 1.3f * s, (1.5f - j * .06f) * s, bk);
                Cube(x + Mathf.Cos(a) * 8.6f * s, by + 1.6f * s, z + Mathf.Sin(a) * 8.6f * s,
                    7f * s, 4.2f * s, 7f * s, Sw(k % 2 == 0 ? leaf : leaf2, .3f));
                if (kind == 1 && k % 2 == 1)
                    Cube(x + Mathf.Cos(a) * 9f * s, by + V * s - 4f * s, z + Mathf.Sin(a) * 9f * s, 0.22f, 4f * s, 0.22f, Sw(C("ffd966"), .7f));
            }
            float top = g + th;
            // Kind 2 ends with two stacked canopy slabs, an offset top slab and ElfSpotStoreKeeper
            // thin hanging strands of varying radius and length, then returns before the round
            // crown.
            if (kind == 2)
            {
                Cube(x, top, z, 22 * s, 3 * s, 22 * s, leaf); Cube(x, top + 3 * s, z, 16 * s, 2.4f * s, 16 * s, leaf2);
                Cube(x + 3 * s, top + 5.4f * s, z - 2 * s, 8 * s, 1.8f * s, 8 * s, fr);
                for (int k = 0; k < ElfSpotStoreKeeper; k++) { float a = k / 10f * Mathf.PI * 2;
                    float dr = (6f + (k % 3) * 2.5f) * s, dy2 = (4f + (k % 4) * 2f) * s;
                    Cube(x + Mathf.Cos(a) * dr, top - dy2, z + Mathf.Sin(a) * dr, .25f, dy2, .25f, C("2e6a2e")); }
                return;
            }
            Cube(x, top - .5f, z, tw * .8f, 5f * s, tw * .8f, bk);
            Cube(x, top - 2.5f * s, z, 15 * s, 5.5f * s, 15 * s, Sw(leaf, .3f));
            Cube(x, top - 3.4f * s, z, 12 * s, 1 * s, 12 * s, Sw(Color.Lerp(leaf, Color.black, .15f), .3f));
            Cube(x, top + 2.5f * s, z, 13 * s, 2.5f * s, 13 * s, Sw(fr, .3f));
            // Fourteen foliage blobs ring the crown, alternating 6*s and 3.5*s radius, with sizes
            // cycling in thirds and heights cycling in fourths so the outline looks uneven.
            for (int i = 0; i < 14; i++)
            {
                float a = i / 14f * Mathf.PI * 2 + s * 3;
                float dr = (i % 2 == 0 ? 6f : 3.5f) * s, fs = (7f + (i % 3) * 2f) * s;
                Cube(x + Mathf.Cos(a) * dr, top - 1.5f * s + (i % 4) * 1.1f * s, z + Mathf.Sin(a) * dr,
                    fs, fs * .6f, fs, Sw(i % 3 == 0 ? fr : i % 2 == 0 ? leaf : leaf2, .3f));
            }
            Cube(x, top + 3.5f * s, z, 10 * s, 4f * s, 10 * s, Sw(leaf2, .3f));
            // Kind 7 hangs ElfSpotStoreKeeper stalks with end pieces under the crown and lays thin
            // slabs at the six root positions, matching the root ring angles.
            if (kind == 7)
            {
                for (int k = 0; k < ElfSpotStoreKeeper; k++)
                {
                    float ka = k / 10f * Mathf.PI * 2 + .3f, kr = (4f + (k % 3) * 2f) * s, kf = (1.2f + (k % 4) * .8f) * s;
                    Cube(x + Mathf.Cos(ka) * kr, top - 1.5f * s - kf, z + Mathf.Sin(ka) * kr, .12f, kf, .12f, Sw(leaf, .7f));
                    Cube(x + Mathf.Cos(ka) * kr, top - 1.5f * s - kf - .6f * s, z + Mathf.Sin(ka) * kr, .6f * s, .6f * s, .6f * s, fr);
                }
                for (int k = 0; k < 6; k++) { float a = k / 6f * Mathf.PI * 2 + s, rr = tw * .75f;
                    Cube(x + Mathf.Cos(a) * rr, g + 1.6f * s, z + Mathf.Sin(a) * rr, .5f * s, .08f, .5f * s, leaf2); }
            }
            // Kind 3 scatters six small cubes across the crown, with z offsets from (i*7 % 5) - 2
            // spreading them over five rows.
            if (kind == 3)
                for (int i = 0; i < 6; i++)
                    Cube(x + (i - 2.5f) * 2.4f * s, top - 2.2f * s, z + ((i * 7 % 5) - 2) * 2f * s, .7f, .7f, .7f, C("ffe0ef"));
        }

        /// <summary>
        /// Trunk height grows linearly with s, e.g. s = 1 gives 7. Root flare and vine angles use x
        /// and canopy angles use z, so trees of equal size still vary by position.
        /// </summary>
        void JungleTree(float x, float g, float z, float s)
        {
            float th = 4.5f + s * 2.5f;
            Color bk = C("4a3824");
            Cube(x, g, z, 0.6f + 0.1f * s, th, 0.6f + 0.1f * s, bk, col: true);
            // Each of the four root flares is stretched along its direction by the absolute cosine
            // and sine of its angle.
            for (int k = 0; k < 4; k++) { float a = k * 1.571f + x * 0.3f;
                Cube(x + Mathf.Cos(a) * 0.5f, g, z + Mathf.Sin(a) * 0.5f, Mathf.Abs(Mathf.Cos(a)) * 0.7f + 0.15f, 0.9f + (k % 2) * 0.4f, Mathf.Abs(Mathf.Sin(a)) * 0.7f + 0.15f, C("574828")); }
            Cube(x + 0.25f, g + th * .4f, z, 0.08f, th * .5f, 0.66f, Sw(C("574828"), 0));
            string[] kind = { "2f8a3a", "3fa84a", "2a7a36", "4cb552" };
            float r = 2.4f * s;
            for (int k = 0; k < 7; k++)
            {
                // Cluster 0 sits on the trunk axis with the largest size, 3.2*s; the others ring
                // it at 0.55 to 0.79 of r.
                float a = k * 0.9f + z * 0.2f, rr = k == 0 ? 0 : r * (0.55f + (k % 3) * 0.12f);
                float cx = x + Mathf.Cos(a) * rr, cz = z + Mathf.Sin(a) * rr, ty = g + th - 0.4f + (k == 0 ? 0.8f : (k % 2) * .5f);
                float off = (k == 0 ? 3.2f : 2.2f) * s;
                Cube(cx, ty - 0.3f, cz, off * .85f, 0.5f, off * .85f, Sw(C("235f2c"), 0.3f));
                Cube(cx, ty, cz, off, 0.95f * s, off, Sw(C(kind[k % kind.Length]), 0.4f));
                Cube(cx + 0.3f, ty + 0.95f * s, cz - 0.2f, off * .55f, 0.45f * s, off * .55f, Sw(C("6ac25a"), 0.6f));
                // Fruit hangs under clusters 2, 4 and 6, with the colour alternating on k/2
                // parity, so 2 and 6 share one colour and 4 gets the other.
                if (k > 0 && k % 2 == 0)
                {
                    Color fr = (k / 2 % 2 == 0) ? C("ff3044") : C("e8463a");
                    Cube(cx, ty - 0.75f, cz, 0.05f, 0.45f, 0.05f, C("4a330a"));
                    Cube(cx, ty - 1.05f, cz, 0.32f, 0.36f, 0.32f, Sw(fr, 0.55f));
                    Cube(cx + 0.06f, ty - 0.8f, cz + 0.06f, 0.1f, 0.08f, 0.1f, Sw(Color.Lerp(fr, Color.white, .5f), 0.55f));
                }
            }
            // Four vines hang from just below the canopy with lengths cycling through 1.4, 2.2 and
            // 3.0, each with a small leaf piece half-way down.
            for (int k = 0; k < 4; k++)
            {
                float a = k * 1.7f + x, rr = r * .8f, uh = 1.4f + (k % 3) * .8f;
                Cube(x + Mathf.Cos(a) * rr, g + th - 0.3f - uh, z + Mathf.Sin(a) * rr, 0.12f, uh, 0.12f, Sw(C("6a3b91"), 0.85f));
                Cube(x + Mathf.Cos(a) * rr + 0.1f, g + th - 0.3f - uh * .5f, z + Mathf.Sin(a) * rr, 0.25f, 0.12f, 0.18f, Sw(C("5fae52"), 0.9f));
            }
        }

        /// <summary>
        /// Four fronds at 90-degree steps, rotated by s radians, each stretched along its own
        /// direction by the absolute cosine and sine.
        /// </summary>
        void Fern(float x, float g, float z, float s)
        {
            for (int i = 0; i < 4; i++)
            {
                float a = i * 90 * Mathf.Deg2Rad + s;
                Cube(x + Mathf.Cos(a) * 0.45f, g, z + Mathf.Sin(a) * 0.45f,
                    Mathf.Abs(Mathf.Cos(a)) * 0.8f + 0.25f, 0.35f + s * 0.2f, Mathf.Abs(Mathf.Sin(a)) * 0.8f + 0.25f,
                    Sw(i % 2 == 0 ? C("3a9038") : C("4fb058"), 0.3f));
            }
        }

        /// <summary>
        /// pick chooses the petal colour: pick = 0.5 gives index 2. The modulo keeps pick = 1
        /// inside the five entries.
        /// </summary>
        void TropicalFlower(float x, float g, float z, float pick)
        {
            string[] cols = { "ff4a6a", "ff9a2a", "ffd34d", "c86aff", "ff6ad0" };
            Cube(x, g, z, 0.12f, 0.7f, 0.12f, C("6a4a26"));
            Cube(x, g + 0.7f, z, 0.5f, 0.2f, 0.5f, C(cols[(int)(pick * cols.Length) % cols.Length]));
            Cube(x, g + 0.82f, z, 0.16f, 0.1f, 0.16f, C("ffe06c"));
        }

        /// <summary>
        /// Two pillars 8*s apart, with a 10*s lintel at height 7*s that spans past both.
        /// </summary>
        void SandArch(float x, float g, float z, float s)
        {
            Color a = C("c9693f"), b = C("b5523b");
            Cube(x - 4 * s, g, z, 2f * s, 7f * s, 2.4f * s, a, col: true);
            Cube(x + 4 * s, g, z, 2f * s, 7f * s, 2.4f * s, b, col: true);
            Cube(x, g + 7 * s, z, 10f * s, 2f * s, 2.4f * s, a, col: true);
        }

        /// <summary>
        /// Number of special-grid cells per side, from the world Size and cell size SG.
        /// </summary>
        int SGN => Size / SG;
        /// <summary>
        /// Each special site marks every grid cell its exclusion circle can touch, so NearSpecial
        /// can skip exact tests wherever the cell is unmarked.
        /// </summary>
        void RebuildSpecialGrid()
        {
            int sgn = SGN;
            specialGrid = new bool[sgn * sgn];
            void Mark(float px, float pz, float rad)
            {
                // Padding the radius by one cell guarantees that the cell holding any point inside
                // the real radius is marked, even after flooring.
                rad += SG;
                // Adding Half turns world coordinates into grid coordinates from 0; the indices
                // are clamped to the grid so sites near the edge still mark valid cells.
                int x0 = System.Math.Max(0, Mathf.FloorToInt((px - rad + Half) / SG)), x1 = System.Math.Min(sgn - 1, Mathf.FloorToInt((px + rad + Half) / SG));
                int z0 = System.Math.Max(0, Mathf.FloorToInt((pz - rad + Half) / SG)), z1 = System.Math.Min(sgn - 1, Mathf.FloorToInt((pz + rad + Half) / SG));
                for (int gz = z0; gz <= z1; gz++) for (int gx = x0; gx <= x1; gx++) specialGrid[gz * sgn + gx] = true;
            }
            // Shrines are marked unless they are city shrines. NearSpecial's exact test also skips
            // settlement shrines, so the grid may flag more cells than the exact test hits, never
            // fewer.
            for (int i = 0; i < shrineList.Count; i++) if (!IsCityShrine(i)) Mark(shrineList[i].x, shrineList[i].z, ElfFloor);
            foreach (var fk in worldBosses) Mark(fk.pos.x, fk.pos.z, FKTowerOfs);
            foreach (var dk in docks) Mark(dk.land.x, dk.land.z, 9f);
            if (realm == 0) foreach (var sp in MqSpots) Mark(sp.x, sp.y, 12f);
            foreach (var e in dungeonEntrances) Mark(e.x, e.z, 9f);
            foreach (var e in openEntrances) Mark(e.x, e.z + 8, 22f);
            if (hasRaid) Mark(raidEntrance.x, raidEntrance.z + 5, 22f);
            if (hasIceRaid) Mark(iceRaidEntrance.x, iceRaidEntrance.z + 4, FKTowerOfs);
            if (hasHeroSword) Mark(HeroSword.x, HeroSword.z, 40f);
            // Lots are marked with radius 17 because NearSpecial tests them as a square of
            // half-width 12, whose corners lie about 16.97 away.
            foreach (var l in lots) Mark(l.x, l.z, 17f);
            { var boss = bossPos; Mark(boss.x, boss.z, 54f); }
        }

        /// <summary>
        /// Rebuilds the grid and records specialVersion as a weighted sum of shrine, boss, dock and
        /// dungeon-entrance counts.
        /// </summary>
        void FreezeSpecials()
        {
            RebuildSpecialGrid();
            specialVersion = shrineList.Count + worldBosses.Count * 1000 + docks.Count * 100000 + dungeonEntrances.Count * 10000000;
        }
        /// <summary>
        /// The realm-0 area tests come first and return without the grid; the grid then rejects
        /// most spots in one lookup before the per-site distance checks.
        /// </summary>
        bool NearSpecial(int x, int z)
        {
            if (realm == 0 && x > 11000 && ForgottenSpecial(x + .5f, z + .5f)) return true;
            if (realm == 0 && ElfKept(x + .5f, z + .5f)) return true;
            if (realm == 0 && TrainKeep(x + .5f, z + .5f)) return true;
            if (realm == 0 && TerrCoreNear(x, z)) return true;
            // Builds the grid on first use; until then FreezeSpecials has not run for the current
            // sites.
            if (specialGrid == null) FreezeSpecials();
            int cntx = (x + Half) / SG, cntz = (z + Half) / SG, sgn = SGN;
            if (cntx < 0 || cntz < 0 || cntx >= sgn || cntz >= sgn || !specialGrid[cntz * sgn + cntx]) return false;
            var p = new Vector2(x + .5f, z + .5f);
            // The exact radii match those given to Mark, so a true result always falls in a marked
            // cell.
            for (int i = 0; i < shrineList.Count; i++) if (!IsCityShrine(i) && !IsSettlementShrine(i) && Vector2.Distance(p, new Vector2(shrineList[i].x, shrineList[i].z)) < ElfFloor) return true;
            foreach (var f in worldBosses) if (Vector2.Distance(p, new Vector2(f.pos.x, f.pos.z)) < FKTowerOfs) return true;
            foreach (var d in docks) if (Vector2.Distance(p, new Vector2(d.land.x, d.land.z)) < 9) return true;
            foreach (var e in dungeonEntrances) if (Vector2.Distance(p, new Vector2(e.x, e.z)) < 9) return true;
            foreach (var e in openEntrances) if (Vector2.Distance(p, new Vector2(e.x, e.z + 8)) < 22) return true;
            if (hasRaid && Vector2.Distance(p, new Vector2(raidEntrance.x, raidEntrance.z + 5)) < 22) return true;
            if (hasIceRaid && Vector2.Distance(p, new Vector2(iceRaidEntrance.x, iceRaidEntrance.z + 4)) < FKTowerOfs) return true;
            if (realm == 0) foreach (var sp in MqSpots) if (Vector2.Distance(p, sp) < 12) return true;
            if (hasHeroSword && Vector2.Distance(p, new Vector2(HeroSword.x, HeroSword.z)) < 40) return true;
            // Lots use an axis-aligned square of half-width 12, not a circle.
            foreach (var l in lots) if (Mathf.Abs(p.x - l.x) < 12 && Mathf.Abs(p.y - l.z) < 12) return true;
            // The boss position is always checked, with a radius of 54.
            return Vector2.Distance(p, new Vector2(bossPos.x, bossPos.z)) < 54;
        }

        /// <summary>
        /// s is capped at 2.1 so oaks stay bounded. Trunk height is at least 3.2 and follows 2.5*s
        /// above s = 1.28; e.g. s = 2 gives thickness 1.15 and height 5.
        /// </summary>
        void TallOak(float x, float g, float z, float s, Color leaf, Color leaf2)
        {
            s = Mathf.Min(s, 2.1f);
            float tk = .55f + .3f * s, th = Mathf.Max(3.2f, 2.5f * s);
            Color bk = C("6b4a2e");
            Cube(x, g, z, tk, th, tk, bk, col: true);
            Cube(x, g, z, tk + .5f, .45f, tk + .5f, C("553a26"));
            Cube(x + tk * .5f, g, z, .35f, .3f, tk * .6f, C("553a26"));
            Cube(x - tk * .5f, g, z + .1f, .3f, .25f, tk * .5f, C("553a26"));
            Cube(x + .6f * s, g + th - .9f * s * .5f, z, 1.2f * s, .3f, .3f, bk);
            Cube(x - .5f * s, g + th - .6f * s * .5f, z + .2f, .3f, .3f, 1.1f * s, bk);
            // The crown stacks layers at c, 0.78c, 0.8c, 0.55c and 0.3c, getting narrower upward,
            // with c = 3.4*s.
            float cy = g + th - .5f;
            float c = 3.4f * s;
            Cube(x, g + th - .1f, z, tk * .85f, 2.2f * s, tk * .85f, bk);
            Cube(x, cy, z, c, 1.1f * s, c, Sw(leaf, .2f));
            Cube(x, cy - .35f * s, z, c * .78f, .4f * s, c * .78f, Sw(Color.Lerp(leaf, Color.black, .2f), .1f));
            Cube(x + 0.2f * s, cy + 1.1f * s, z - 0.15f * s, c * .8f, 1f * s, c * .8f, Sw(leaf2, .2f));
            Cube(x - 0.1f * s, cy + 2.1f * s, z + 0.1f * s, c * .55f, .8f * s, c * .55f, Sw(leaf, .2f));
            Cube(x, cy + 2.9f * s, z, c * .3f, .5f * s, c * .3f, Sw(leaf2, .2f));
            for (int k = 0; k < 6; k++) { float a = k * 1.047f + .4f, rr = c * .36f;
                Cube(x + Mathf.Cos(a) * rr, cy + (k % 3) * .45f * s + .2f * s, z + Mathf.Sin(a) * rr, 1.5f * s, 1f * s, 1.5f * s, Sw(k % 2 == 0 ? leaf2 : leaf, .2f)); }
            // Blossom colour is leaf2 mixed 45% toward white, so it always follows the given
            // foliage colours.
            Color fr = Color.Lerp(leaf2, Color.white, .45f);
            for (int k = 0; k < 7; k++) { float a = k * 0.9f + 1.1f, rr = c * (.3f + (k % 3) * .12f);
                Cube(x + Mathf.Cos(a) * rr, cy + 1.1f * s + (k % 4) * .35f * s, z + Mathf.Sin(a) * rr, .3f, .3f, .3f, Sw(fr, .2f)); }
        }

        /// <summary>
        /// Arms sit at different heights, 1.6*s and 2.4*s, on opposite sides. A position hash below
        /// 0.4 adds a top flower, so the same spot always matches.
        /// </summary>
        void Saguaro(float x, float g, float z, float s)
        {
            Color bk = C("3f8f3a"), ar = C("5fa04a");
            float th = 4.5f * s;
            Cube(x, g, z, 0.9f * s, th, 0.9f * s, bk, col: true);
            Cube(x, g + th, z, 0.7f * s, 0.3f, 0.7f * s, ar);
            Cube(x + 0.75f * s, g + 1.6f * s, z, 0.7f * s, 0.5f * s, 0.6f * s, bk);
            Cube(x + 1.05f * s, g + 1.6f * s, z, 0.6f * s, 1.9f * s, 0.6f * s, bk);
            Cube(x - 0.75f * s, g + 2.4f * s, z, 0.7f * s, 0.5f * s, 0.6f * s, bk);
            Cube(x - 1.05f * s, g + 2.4f * s, z, 0.6f * s, 1.4f * s, 0.6f * s, bk);
            if (H01(Mathf.FloorToInt(x), Mathf.FloorToInt(z), 41) < .4f) Cube(x, g + th + .3f, z, .35f, .25f, .35f, C("ff3f7a"));
        }
    }
}
