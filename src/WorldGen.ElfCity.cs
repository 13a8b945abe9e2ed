/*
 * Builds the elf city for realm 0. It resets the city's shared lists and grids, reserves waterfall
 * sites, then places the heart, halls, bridges, plazas, towers, roads, districts, sentries and
 * forests in a fixed order. A coarse keep grid (elfKeep) of 4-unit cells records claimed ground.
 * ElfKeepRect marks rectangles and ElfKept tests points, and the placers here check it before
 * building and claim their own footprint after, so earlier features win over later ones.
 * Local-coordinate helpers send points through ElfP before sampling Ground or the keep grid, and
 * geometry is emitted as Cube calls.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        /// <summary>
        /// Marks every keep cell overlapping a world rectangle, with corners in either order since
        /// min and max are taken. Cells are 4 units wide from ElfKx0/ElfKz0, and parts outside
        /// columns 0–279 or rows 0–469 are dropped. Example: x from ElfKx0+5 to ElfKx0+13 gives
        /// i0=1 and i1=3, so three columns are marked.
        /// </summary>
        void ElfKeepRect(float x0, float z0, float x1, float z1)
        {
            // Allocates on first use if BuildElfCity has not. 131600 is 280×470, matching the
            // clamp limits below.
            if (elfKeep == null) elfKeep = new bool[131600];
            int i0 = Mathf.FloorToInt((Mathf.Min(x0, x1) - ElfKx0) / 4f);
            int i1 = Mathf.FloorToInt((Mathf.Max(x0, x1) - ElfKx0) / 4f);
            int j0 = Mathf.FloorToInt((Mathf.Min(z0, z1) - ElfKz0) / 4f);
            int j1 = Mathf.FloorToInt((Mathf.Max(z0, z1) - ElfKz0) / 4f);
            // Rows are stored with stride ElfKW, so the loop limits and ElfKW must describe the
            // same grid.
            for (int j = Mathf.Max(0, j0); j <= Mathf.Min(469, j1); j++)
                for (int i = Mathf.Max(0, i0); i <= Mathf.Min(279, i1); i++) elfKeep[j * ElfKW + i] = true;
        }
        /// <summary>
        /// Returns false before the grid exists and for points off the grid, so unclaimed and
        /// off-grid ground both read as free.
        /// </summary>
        bool ElfKept(float x, float z)
        {
            if (elfKeep == null) return false;
            // FloorToInt keeps small negative offsets negative (-0.5/4 floors to -1), so points
            // just west or south of the origin fail the bounds test instead of folding into cell
            // 0.
            int i = Mathf.FloorToInt((x - ElfKx0) / 4f), j = Mathf.FloorToInt((z - ElfKz0) / 4f);
            if (i < 0 || j < 0 || i >= ElfKW || j >= ElfKH) return false;
            return elfKeep[j * ElfKW + i];
        }

        /// <summary>
        /// Floors both coordinates, hashes them with the salt and masks off the sign bit, so the
        /// result is never negative and works as a System.Random seed.
        /// </summary>
        int ElfH(float a, float b, int salt) => (int)(Hash(Mathf.FloorToInt(a), Mathf.FloorToInt(b), salt) & 0x7FFFFFFF);

        /// <summary>
        /// ElfG and ElfKeptL are the local forms of Ground and ElfKept: the point goes through ElfP
        /// first.
        /// </summary>
        float ElfG(float lx, float lz) { Vector2 w = ElfP(lx, lz); return Ground(w.x, w.y); }
        bool ElfKeptL(float lx, float lz) { Vector2 w = ElfP(lx, lz); return ElfKept(w.x, w.y); }
        /// <summary>
        /// Each corner is converted separately, and ElfKeepRect takes min and max, so the bounding
        /// box of the two converted corners is claimed.
        /// </summary>
        void ElfKeepL(float lx0, float lz0, float lx1, float lz1)
        {
            Vector2 a = ElfP(lx0, lz0), b = ElfP(lx1, lz1);
            ElfKeepRect(a.x, a.y, b.x, b.y);
        }

        /// <summary>
        /// Order matters throughout: every placer that checks the keep grid sees only the claims
        /// made before it.
        /// </summary>
        void BuildElfCity()
        {
            // Other realms return before any state is touched.
            if (realm != 0) return;
            elfPathN = 0;
            // The keep grid is reallocated rather than cleared, so every claim from an earlier
            // build is dropped. elfSolid is four times the keep grid's size.
            elfKeep = new bool[131600];
            elfSolid = new bool[526400];
            elfTopY = new float[131600];
            // elfSolidOn stays true for the whole build and is switched off only after the last
            // feature.
            elfSolidOn = true;
            elfTreeDiscs.Clear();
            elfTreeGrid.Clear();
            elfTreeMaxR = 0f;
            ElfGiantReset();
            elfRoadSegs.Clear();
            elfDoors.Clear();
            elfPlazas.Clear();
            elfBridgeEnds.Clear();
            elfStairEnds.Clear();
            elfFruitSpots.Clear();
            elfGlowPools.Clear();
            elfSentries.Clear();
            elfFruitTrees.Clear();
            // Fall sites are reserved first so later features keep clear of them.
            List<FallSite> fsI = ElfFallSites();
            // At most 11 fall sites are reserved, fewer if ElfFallSites returns fewer.
            for (int i = 0; i < 11 && i < fsI.Count; i++)
            {
                FallSite s = fsI[i]; Vector2 du = s.dir.normalized;
                // The reserved box runs from 27 units behind the site's top (against dir) to 2
                // units past it, padded by half the fall width plus 2. Example: width 6 pads 5
                // units on every side.
                Vector2 head = s.top - du * 27f, foot = s.top + du * 2f;
                float pad = s.width * 0.5f + 2f;
                ElfKeepRect(Mathf.Min(head.x, foot.x) - pad, Mathf.Min(head.y, foot.y) - pad,
                    Mathf.Max(head.x, foot.x) + pad, Mathf.Max(head.y, foot.y) + pad);
            }
            elfSpots.Clear();
            elfWalks.Clear();
            elfIndoorLights.Clear();
            elfPlazaFountains.Clear();
            elfPonds.Clear();
            hasElfTavern = false;
            // The heart, its ancestral tree and the grand fountain, then the council hall, tavern and services.
            ElfHeart(-140f, ElfOpenR, ElfKnollR);
            // Ground is sampled at the converted world point so the tree sits on the terrain.
            Vector2 tw = ElfP(-140f, 88f);
            ElfAncestralTree(tw.x, Ground(tw.x, tw.y), tw.y);
            Vector2 fw = ElfP(ElfGrandFountainL.x, ElfGrandFountainL.y);
            ElfGrandFountain(fw.x, Ground(fw.x, fw.y), fw.y);
            ElfCouncilHall(232f, TrStationHalf);
            ElfTavern(-62f, OpenY);
            ElfServices();
            ElfLumenrael();
            // Bridges; each returns its two landing points for the road network.
            ElfBridgeAcross(new Vector2(-150f, -162f), false, false, out Vector2 uL, out Vector2 us);
            // Only this bridge's return value is kept, in ElfBridgeSpot.
            ElfBridgeSpot = ElfBridgeAcross(new Vector2(18f, -95f), true, true, out Vector2 eN, out Vector2 ekk);
            ElfBridgeAcross(new Vector2(-268f, CapitalWall), true, false, out Vector2 geN, out Vector2 gt);
            ElfBridgeAcross(new Vector2(29f, 200f), true, false, out Vector2 hp, out Vector2 iS);
            ElfBridgeAcross(new Vector2(FKCrownR, OpenY), true, false, out Vector2 jE, out Vector2 kS);
            // The Lumenrael plaza and its gate arch.
            Vector2 lum = new Vector2(-130f, -330f);
            Vector2 pp = ElfP(lum.x, lum.y);
            ElfPlaza(pp.x, Ground(pp.x, pp.y), pp.y, FKTowerOfs);
            Vector2 plo = ElfP(-125f, -448f);
            ElfGateArch(plo.x, Ground(plo.x, plo.y), plo.y);
            // Claims the local strip around the gate arch at (-125, -448) and the approach toward
            // the plaza.
            ElfKeepL(-140f, -470f, -110f, OpenY);
            // West and east plazas
            Vector2 wLote = new Vector2(-425f, 120f), wp = ElfP(wLote.x, wLote.y);
            ElfPlaza(wp.x, Ground(wp.x, wp.y), wp.y, 20f);
            Vector2 eLote = new Vector2(225f, -20f), ep = ElfP(eLote.x, eLote.y);
            ElfPlaza(ep.x, Ground(ep.x, ep.y), ep.y, 22f);
            // Walk rings around the three plazas.
            ElfWalkRing(pp.x, Ground(pp.x, pp.y), pp.y, 18f, ElfSpotStoreKeeper);
            ElfWalkRing(wp.x, Ground(wp.x, wp.y), wp.y, 15f, 9);
            ElfWalkRing(ep.x, Ground(ep.x, ep.y), ep.y, 16f, 9);
            // Landmark towers and domes.
            ElfSpireTower(-480f, 255f);
            ElfSpireTower(WarpR0, 40f);
            ElfCupolaTower(150f, -200f);
            ElfLatticeDome(-480f, -40f, 5f);
            ElfLatticeDome(360f, 260f, FallJetV);
            // Land roads linking plazas and bridge landings.
            ElfPath(lum + new Vector2(0f, FKTowerOfs), uL);
            ElfPath(lum + new Vector2(FKTowerOfs, 0f), jE);
            ElfPath(us, new Vector2(-150f, -62f));
            ElfPath(eN, new Vector2(-60f, -95f));
            ElfPath(new Vector2(-60f, -95f), new Vector2(-125f, -80f));
            ElfPath(gt, new Vector2(-200f, CapitalWall));
            ElfPath(geN, wLote + new Vector2(20f, 0f));
            ElfPath(hp, new Vector2(-110f, 150f));
            ElfPath(iS, new Vector2(240f, 150f));
            ElfPath(ekk, eLote - new Vector2(22f, 0f));
            ElfPath(kS, eLote - new Vector2(0f, 22f));
            ElfPath(eLote + new Vector2(0f, 22f), new Vector2(240f, 140f));
            // Dwelling districts.
            ElfDistrict(-555f, -120f, -305f, 335f, wLote, 21);
            ElfDistrict(65f, -400f, 415f, 335f, eLote, 22);
            ElfDistrict(-430f, -455f, -20f, -205f, lum, 23);
            // Sentries and forests are placed last, over whatever ground is still free.
            ElfSentryPass();
            ElfGiantForest();
            ElfForest();
            ElfCliffVines();
            elfSolidOn = false;
        }

        /// <summary>Lumenrael — the city's upper quarter on the knoll's west shoulder.</summary>
        void ElfLumenrael()
        {
            // lumTop is the y of ElfLip's result at (-80, -90) facing -z, minus CityElfica.y. It
            // is then used as a local z bound for the pavement and the last hall.
            float lumTop = ElfLip(-80f, -90f, new Vector2(0f, -1f)).y - CityElfica.y;
            ElfArcadeSpot = ElfArcade(-114f, -46f, lumTop);
            // Paved first, so its claim covers the ground from lumTop+6 to -60 before the halls
            // test their centres.
            ElfPave(-140f, lumTop + 6f, -46f, -60f);
            // Each hall tests only its centre against the keep grid and then claims its own
            // footprint, so an earlier hall can suppress a later one whose centre falls inside its
            // claim.
            ElfRivHall(-160f, -40f, FKCastleH, 18f, 9f, true, 3);
            ElfGothicHall(-222f, -52f, 18f, FKTowerOfs, 13f);
            ElfSpireTower(-200f, -4f);
            ElfRivHall(-104f, -22f, 26f, 16f, 8f, false, 5);
            ElfRivHall(-58f, -58f, 22f, 13f, 7f, true, 7);
            ElfCupolaTower(-52f, -8f);
            ElfRivHall(-32f, lumTop + 16f, 16f, 11f, 6f, true, 9);
            ElfLatticeDome(-242f, -100f, 5f);
            ElfRivHall(-222f, 128f, 22f, 12f, 8f, false, 11);
            ElfPool(-190f, -95f, 16f, 8f);                      // the scholars' reflecting pool
            ElfStairsUp(-150f, 148f);
            // The pavilion and tower are placed relative to ElfKnoll, at offsets converted through
            // ElfP.
            Vector2 sq = ElfP(ElfKnoll.x, ElfKnoll.y + 8f);
            float sqg = Ground(sq.x, sq.y);
            ElfPavilion(sq.x, sqg, sq.y, 8f);
            Vector2 tw = ElfP(ElfKnoll.x + 26f, ElfKnoll.y + 22f);
            ElfTower(tw.x, Ground(tw.x, tw.y), tw.y, 3.4f, 30f, ERoofs[1]);
            // Cherry trees ringing the knoll where the ground is at the high level and free.
            for (int k = 0; k < ElfSpotStoreKeeper; k++)
            {
                // Angles start at 0.3 rad and step by π/5 (36°) on a circle of radius FKWallH
                // around the knoll, for ElfSpotStoreKeeper trees.
                float ang = k * Mathf.PI / 5f + 0.3f;
                Vector2 p = ElfP(ElfKnoll.x + Mathf.Cos(ang) * FKWallH, ElfKnoll.y + Mathf.Sin(ang) * FKWallH);
                float g = Ground(p.x, p.y);
                // A tree is planted only where ground is within 1 unit of ElfHigh and unclaimed.
                // Scale cycles through 1, 1.15 and 1.3 with k.
                if (Mathf.Abs(g - ElfHigh) < 1f && !ElfKept(p.x, p.y)) ElfCherry(p.x, g, p.y, 1f + k % 3 * 0.15f, k);
            }
        }
        /// <summary>A checkered pale-stone pavement over a local rectangle, laid only where the ground is near the top level.</summary>
        void ElfPave(float lx0, float lz0, float lx1, float lz1)
        {
            // Steps 2 units from the min corner in both axes, and includes the max when it lands
            // on the step. Example: x from -140 to -46 gives 48 columns.
            for (float z = Mathf.Min(lz0, lz1); z <= Mathf.Max(lz0, lz1); z += 2f)
                for (float xx = Mathf.Min(lx0, lx1); xx <= Mathf.Max(lx0, lx1); xx += 2f)
                {
                    Vector2 w = ElfP(xx, z); float g = Ground(w.x, w.y);
                    // Cells whose ground is more than ChunkFadeTime from ElfTop get no tile.
                    if (Mathf.Abs(g - ElfTop) > ChunkFadeTime) continue;
                    // The parity of the summed rounded 2-unit indices alternates EPath and EPath2
                    // into a checkerboard tied to local coordinates.
                    int k = Mathf.RoundToInt(xx / 2f) + Mathf.RoundToInt(z / 2f);
                    Cube(w.x, g, w.y, 2f, 0.15f, 2f, (k & 1) == 0 ? EPath : EPath2, false, false, false);
                }
            // The whole rectangle is claimed, including cells that got no tile.
            ElfKeepL(lx0, lz0, lx1, lz1);
        }
        /// <summary>A stone-lined pool at a local point, skipped where its pad is not usable or already claimed.</summary>
        void ElfPool(float lx, float lz, float w, float d)
        {
            Vector2 p = ElfP(lx, lz);
            // Radius is a quarter of width plus depth, clamped to 3–6.5. The call (-190, -95, 16,
            // 8) gives 6.
            float R = Mathf.Clamp((w + d) * 0.25f, 3f, 6.5f);
            // ElfPadOk checks a pad of R+1.4 and also supplies the ground height g used for the
            // basin.
            if (!ElfPadOk(p, R + 1.4f, out float g)) return;
            float ER = R + 1.2f;
            // Only the centre and the four corners of the square with half-side R+1.2 are sampled.
            if (ElfKept(p.x, p.y) || ElfKept(p.x - ER, p.y - ER) || ElfKept(p.x + ER, p.y + ER)
                || ElfKept(p.x - ER, p.y + ER) || ElfKept(p.x + ER, p.y - ER)) return;
            // The seed comes from the scaled local position, so the same spot always yields the
            // same pool.
            ElfPoolAt(p, g, R, ElfH(lx * 3f, lz * 5f, 77));
        }
        /// <summary>Stone basin, rim, lilies, floating motes and water threads at a resolved footprint.</summary>
        void ElfPoolAt(Vector2 p, float g, float R, int hs)
        {
            // Every random choice comes from this one generator, drawn in a fixed order. A given
            // seed reproduces the same pool, and adding or reordering draws changes everything
            // after them.
            ElfPoolCapture pr = new ElfPoolCapture { rng = new System.Random(hs) };
            float ER = R + 1.2f;
            // The basin floor sits 1.8 below ground, so basin and rim cubes reach from there
            // upward.
            float basinTop = g - 1.8f;
            Color[] bases = { C("8fdcf0"), C("204f63"), C("1a4354"), C("235868") };
            // Fills integer offsets from -R to R that lie within R-0.2 of the centre. With R=6,
            // cells out to a distance of 5.8 are filled.
            for (float dx = -R; dx <= R; dx++)
                for (float dz = -R; dz <= R; dz++)
                {
                    if (dx * dx + dz * dz > (R - 0.2f) * (R - 0.2f)) continue;
                    int bi = pr.rng.Next(bases.Length);
                    // Each basin column rises from basinTop to g+0.25, 2.05 tall, with 0.08 added
                    // on about 15% of draws.
                    Cube(p.x + dx, basinTop, p.y + dz, 1.0f, (g + 0.25f - basinTop) + (PoolNext01(ref pr) < 0.15f ? 0.08f : 0f), 1.0f,
                        bases[bi], true, false, false);
                    if (PoolNext01(ref pr) < 0.12f)
                        Cube(p.x + dx + (PoolNext01(ref pr) - 0.5f) * 0.5f, g + 0.25f, p.y + dz + (PoolNext01(ref pr) - 0.5f) * 0.5f,
                            SeaFloorY, 0.14f, 0.3f, EShellP, false, false, false);   // pearly shell
                }
            // Stone rim ring with occasional moss caps, and an outer course.
            {
                // Rim stone count is the circumference over 0.95, clamped to 18–44. With R=6 that
                // is round(39.7)=40.
                int n = Mathf.Clamp(Mathf.RoundToInt(R * 2f * Mathf.PI / 0.95f), 18, 44);
                for (int k = 0; k < n; k++)
                {
                    float a = k / (float)n * Mathf.PI * 2f;
                    float rr = R + 0.25f, hgt = g + 0.75f + PoolNext01(ref pr) * 0.22f;
                    // Half the stones are EStone; the rest pick EStone2 or EStoneD by a second
                    // draw against ChunkFadeTime.
                    Color c = PoolNext01(ref pr) < 0.5f ? EStone : (PoolNext01(ref pr) < ChunkFadeTime ? EStone2 : EStoneD);
                    Cube(p.x + Mathf.Cos(a) * rr, basinTop, p.y + Mathf.Sin(a) * rr, 1.05f, hgt - basinTop, 1.05f,
                        c, true, false, false);
                    // About 40% of rim stones get a thin moss cap, jittered up to 0.15 off the
                    // stone.
                    if (PoolNext01(ref pr) < 0.4f) Cube(p.x + Mathf.Cos(a) * rr + (PoolNext01(ref pr) - 0.5f) * 0.3f, hgt,
                        p.y + Mathf.Sin(a) * rr + (PoolNext01(ref pr) - 0.5f) * 0.3f, 0.7f + PoolNext01(ref pr) * 0.3f, 0.1f,
                        0.7f + PoolNext01(ref pr) * 0.3f, PoolNext01(ref pr) < 0.5f ? C("2d6b74") : C("6ab0b4"), false, false, false);
                    float p2 = R + 1.05f;                                // outer course
                    Cube(p.x + Mathf.Cos(a) * p2, basinTop, p.y + Mathf.Sin(a) * p2, FallSteep, g + 0.3f - basinTop, FallSteep,
                        EStoneD, true, false, false);
                }
            }
            // Two to four lilies, placed between 0.2R and 0.75R from the centre, with colours
            // alternating by index.
            int lilies = 2 + pr.rng.Next(3);
            for (int k = 0; k < lilies; k++)
            {
                float a = PoolNext01(ref pr) * Mathf.PI * 2f, rr = (0.2f + PoolNext01(ref pr) * 0.55f) * R;
                float lx2 = p.x + Mathf.Cos(a) * rr, lz2 = p.y + Mathf.Sin(a) * rr;
                Color pc = (k % 2 == 0) ? C("7fe0ff") : C("f3a8c4");
                Cube(lx2, g + 0.2f, lz2, 0.28f, 0.42f + PoolNext01(ref pr) * 0.2f, 0.28f, pc, false, true, false);
                Cube(lx2 + 0.22f, g + 0.2f, lz2 - 0.12f, 0.2f, 0.28f, 0.2f, pc, false, true, false);
            }
            // Motes float at waterTop, g+0.72, just above the rim's base height of g+0.75 minus
            // nothing drawn there.
            float waterTop = g + 0.72f;
            // Three to six motes. Each is two crossed flat cubes, and even-numbered motes carry a
            // small three-cube blossom stack.
            int specks = 3 + pr.rng.Next(4);                       // plankton: faint luminous motes
            for (int k = 0; k < specks; k++)
            {
                float a = PoolNext01(ref pr) * Mathf.PI * 2f, rr = (0.25f + PoolNext01(ref pr) * ChunkFadeTime) * R;
                float sx = p.x + Mathf.Cos(a) * rr, sz = p.y + Mathf.Sin(a) * rr;
                float sl = ChunkFadeTime + PoolNext01(ref pr) * SeaFloorY;
                Color sc = PoolNext01(ref pr) < 0.5f ? C("7fd0e8") : C("f0c8e4");
                Cube(sx, waterTop, sz, sl, 0.05f, sl * 0.7f, sc, false, false, false);
                Cube(sx, waterTop, sz, sl * 0.7f, 0.05f, sl, sc, false, false, false);
                if (k % 2 == 0)
                {
                    Cube(sx, waterTop + 0.05f, sz, 0.3f, 0.16f, 0.3f, C("ea9c5e"), false, false, false);
                    Cube(sx, waterTop + 0.12f, sz, 0.16f, 0.14f, 0.16f, C("fde0e8"), false, false, false);
                    Cube(sx, waterTop + 0.22f, sz, 0.07f, 0.06f, 0.07f, C("f6d400"), false, true, true);
                }
            }
            // Two to four groups of three thin threads, set ChunkFadeTime inside the basin edge.
            int cat = 2 + pr.rng.Next(3);                          // water-curtain threads at the waterline
            for (int k = 0; k < cat; k++)
            {
                float a = PoolNext01(ref pr) * Mathf.PI * 2f, rr = R - ChunkFadeTime;
                float cx = p.x + Mathf.Cos(a) * rr, cz = p.y + Mathf.Sin(a) * rr;
                for (int t = 0; t < 3; t++)                        // thin threads streaming down
                    Cube(cx + (t - 1) * 0.16f, g + 0.25f, cz + (PoolNext01(ref pr) - 0.5f) * 0.2f, 0.07f, FallSteep + PoolNext01(ref pr) * ChunkFadeTime, 0.07f,
                        Sw(C("8fdcf0"), ChunkFadeTime), false, false, false);
            }
            // Stores the pond as (x, surface height g+0.68, z, radius) in elfPonds.
            elfPonds.Add(new Vector4(p.x, g + 0.68f, p.y, R));
            // Claims a square of half-side R+2.2 around the pool.
            ElfKeepRect(p.x - ER - 1f, p.y - ER - 1f, p.x + ER + 1f, p.y + ER + 1f);
        }
        /// <summary>A stone hall seated flat above the highest sampled ground under its footprint, with trusses,
        /// windows, a columned entry portico, a gable roof and dormers. Skipped on slopes over 3 m or claimed ground.</summary>
        void ElfRivHall(float lx, float lz, float len, float dep, float wallH, bool ridgeX, int hsh)
        {
            Vector2 wc = ElfP(lx, lz);
            float cx = wc.x, cz = wc.y;
            // rx and rz are the world X and Z extents; the ridge axis gets len and the other gets
            // dep.
            float rx = ridgeX ? len : dep, rz = ridgeX ? dep : len;
            float gLo = float.MaxValue, gHi = float.MinValue;
            // Samples ground at a 3×3 grid of corners, edge midpoints and centre to measure the
            // slope.
            for (int a = -1; a <= 1; a++)
                for (int b = -1; b <= 1; b++)
                {
                    float g = Ground(cx + a * rx * 0.5f, cz + b * rz * 0.5f);
                    gLo = Mathf.Min(gLo, g); gHi = Mathf.Max(gHi, g);
                }
            // Skips the hall when the sampled spread exceeds 3. Only the centre is tested against
            // the keep grid.
            if (gHi - gLo > 3f || ElfKept(cx, cz)) return;
            // The floor takes the highest sample, so no corner is buried, and the deep plinth
            // fills the gap on the low side.
            float g0 = gHi;
            // Roof colour comes from hsh modulo the palette; the wall stone alternates with hsh
            // parity.
            Color roof = ERivRoofs[hsh % ERivRoofs.Length];
            Cube(cx, g0 - 5f, cz, rx + 4f, 5.6f, rz + 4f, EStoneD, true, false, false);   // plinth
            Cube(cx, g0 + 0.45f, cz, rx + 4.2f, 0.2f, rz + 4.2f, ETrim, false, false, false); // float line
            float fy = g0 + ChunkFadeTime;
            Cube(cx, fy, cz, rx, wallH, rz, (hsh & 1) == 0 ? EStone : EStone2, true, false, false);
            ElfWallTex(cx, fy, cz, rx, rz, wallH, (hsh & 1) == 0 ? EStone : EStone2, hsh, false, false, 0f, 1.4f, 3.2f);
            ElfMossBase(cx, fy, cz, rx + 4f, rz + 4f, hsh);
            // Passes e=0 and e=1 put trusses on the two walls facing ±X, running along Z (span
            // rz). Passes e=2 and e=3 put them on the walls facing ±Z, running along X.
            for (int e = 0; e < 4; e++)
            {
                bool alongRidge = e < 2;
                float side = (e & 1) == 0 ? 1f : -1f;
                float span = alongRidge ? rz : rx;
                // The truss count is span/3.6 rounded, at least 2. A span of 16 gives 4 bays and 5
                // trusses.
                int ns = Mathf.Max(2, Mathf.RoundToInt(span / 3.6f));
                for (int k = 0; k <= ns; k++)
                {
                    float t = -span * 0.5f + k * span / ns;
                    if (alongRidge) Cube(cx + side * (rx * 0.5f + 0.1f), fy, cz + t, 0.25f, wallH, 0.45f, EWood, false, false, false);
                    else Cube(cx + t, fy, cz + side * (rz * 0.5f + 0.1f), 0.45f, wallH, 0.25f, EWood, false, false, false);
                    // The last truss has no bay after it, so windows fall only between trusses.
                    if (k == ns) continue;
                    float mid = t + span / ns * 0.5f;
                    for (int wn = 0; wn < 2; wn++)
                    {
                        // Two stacked windows per bay, each wallH*0.5-2 tall, which is 2.5 for
                        // wallH 9.
                        float wy = fy + FallSteep + wn * wallH * 0.5f, wh = wallH * 0.5f - 2f;
                        if (alongRidge)
                        {
                            Cube(cx + side * (rx * 0.5f + 0.05f), wy, cz + mid, 0.14f, wh, 1.2f, EWin, false, true, true);
                            Cube(cx + side * (rx * 0.5f + 0.05f), wy + wh, cz + mid, 0.14f, 0.5f, 0.7f, EWin, false, true, true);
                        }
                        else
                        {
                            Cube(cx + mid, wy, cz + side * (rz * 0.5f + 0.05f), 1.2f, wh, 0.14f, EWin, false, true, true);
                            Cube(cx + mid, wy + wh, cz + side * (rz * 0.5f + 0.05f), 0.7f, 0.5f, 0.14f, EWin, false, true, true);
                        }
                    }
                }
            }
            // Horizontal collar beams linking the truss tops
            Cube(cx, fy + wallH * 0.5f - 0.2f, cz, rx + 0.4f, 0.4f, rz + 0.4f, EWoodD, false, false, false);
            Cube(cx, fy + wallH - 0.4f, cz, rx + 0.5f, 0.4f, rz + 0.5f, EWoodD, false, false, false);
            // Arched entry portico along the door side.
            float doorF = cz - rz * 0.5f;                                   // world Z of the door side
            float dLen = rx;                                                // along the door line
            // Portico bays are 3.6 long like the trusses, giving segs+1 columns, 3 units in front
            // of the door face.
            int segs = Mathf.Max(2, Mathf.RoundToInt(dLen / 3.6f));
            for (int k = 0; k <= segs; k++)
            {
                float t = cx - dLen * 0.5f + k * dLen / segs;
                ElfColumn(t, fy, doorF - 3f, wallH * 0.5f);
                if (k == segs) continue;
                float aMid = t + dLen / segs * 0.5f;
                float aHalf = dLen / segs * 0.5f;
                // Nine stones per arch at u from -1 to 1 in 0.25 steps, lifted by
                // (1-|u|)*FallSteep so the middle rises highest.
                for (float u = -1f; u <= 1.01f; u += 0.25f)
                    Cube(aMid + u * aHalf * 0.85f, fy + wallH * 0.5f - 1.2f + (1f - Mathf.Abs(u)) * FallSteep,
                        doorF - 3f, aHalf * 0.24f, 0.3f, SeaFloorY, EStone2, false, false, false);
            }
            // cubeBottoms is forced on only for the lintel and restored at once, so later cubes
            // keep the caller's setting.
            bool saveOnEntryApron = cubeBottoms;
            cubeBottoms = true;
            Cube(cx, fy + wallH * 0.5f, doorF - 1.6f, dLen + ChunkFadeTime, SeaFloorY, 3.6f, ETrim, true, false, false); // lintel
            cubeBottoms = saveOnEntryApron;
            Cube(cx, fy - 0.05f, doorF - 1.6f, dLen + ChunkFadeTime, 0.15f, 3.6f, EPath, false, false, false);      // threshold
            // Colonnade posts every 0.8 units along the door line; the 0.01 tolerance keeps the
            // last post.
            for (float sx = -dLen * 0.5f; sx <= dLen * 0.5f + 0.01f; sx += 0.8f)
                Cube(cx + sx, fy + wallH * 0.5f + SeaFloorY, doorF - 3.25f, 0.16f, FallSteep, 0.16f, EStone2, false, false, false); // colonnade
            Cube(cx, fy + wallH * 0.5f + 1.25f, doorF - 3.25f, dLen + 0.5f, 0.2f, 0.3f, EGold, false, false, false);     // architrave
            Cube(cx, fy + wallH * 0.5f + 0.3f, doorF - 3.3f, dLen * 0.8f, SeaFloorY, 0.4f, Sw(ECherry[hsh % ECherry.Length], 0.15f), false, false, false); // welcome mat
            // Portico steps
            for (int s = 0; s < 3; s++)
                Cube(cx, g0 - 0.4f - s * 0.2f, doorF - 4.2f - s * ChunkFadeTime, 5f, 1f, ChunkFadeTime, EStoneD, true, false, false);
            // Roof rise is 0.62 of the cross-ridge extent plus 2. With rz 13 and ridgeX true, that
            // is 10.06.
            ElfGableRoof(cx, fy + wallH, cz, rx + 2.2f, rz + 2.2f, (ridgeX ? rz : rx) * 0.62f + 2f, ridgeX, roof);
            // Dormers with windows on both sides of the roof.
            float gyC = ridgeX ? rx : rz;
            // gyC is len in both orientations. Dormers sit every 9 units, starting 6 in from one
            // end, so len 26 gives two and halls under 12 long get none.
            for (float u = -gyC * 0.5f + 6f; u <= gyC * 0.5f - 6f + 0.01f; u += 9f)
                foreach (float se in new float[] { -1f, 1f })
                {
                    // Each dormer pair sits 0.3 of the cross-ridge extent out from the ridge, one
                    // on each slope.
                    float off = (ridgeX ? rz : rx) * 0.3f;
                    float lxw = ridgeX ? u : se * off, lzw = ridgeX ? se * off : u;
                    float wby = fy + wallH + 2.2f;  // window sill level
                    if (ridgeX)
                    {
                        Cube(cx + lxw, wby, cz + lzw, 2.2f, 2.2f, V, EStone2, true, false, false); // window surround
                        Cube(cx + lxw, wby + 0.4f, cz + lzw + se * 1.32f, 1f, 1.3f, 0.12f, EWin, false, true, true); // window (forward)
                    }
                    else
                    {
                        Cube(cx + lxw, wby, cz + lzw, V, 2.2f, 2.2f, EStone2, true, false, false);
                        Cube(cx + lxw + se * 1.32f, wby + 0.4f, cz + lzw, 0.12f, 1.3f, 1f, EWin, false, true, true);
                    }
                    // The dormer roof's ridge runs across the main ridge.
                    ElfGableRoof(cx + lxw, wby + 2.2f, cz + lzw, ridgeX ? 3f : 3.4f, ridgeX ? 3.4f : 3f, 1.8f, !ridgeX, roof);
                }
            // Odd hsh gets a second vine at the +X/+Z corner; the -X/-Z vine is always added.
            if (hsh % 2 == 1) ElfVine(cx + rx * 0.5f + 0.3f, fy, cz + rz * 0.5f - 1f, wallH);   // trailing vine
            ElfVine(cx - rx * 0.5f - 0.3f, fy, cz - rz * 0.5f + 1f, wallH * 0.8f);
            // The claim reaches 8 units past the door face to cover the portico and steps, and 4
            // on the other sides.
            ElfKeepRect(cx - rx * 0.5f - 4f, cz - rz * 0.5f - 8f, cx + rx * 0.5f + 4f, cz + rz * 0.5f + 4f);
        }
        /// <summary>A gable roof (two planes meeting at a ridge beam) spanning <paramref name="sx"/>×<paramref name="sz"/>,
        /// ridge running along world X if <paramref name="alongX"/>, rising <paramref name="rise"/> above <paramref name="y"/>.</summary>
        void ElfGableRoof(float x, float y, float z, float sx, float sz, float rise, bool alongX, Color col)
        {
            float alongSpan = alongX ? sz : sx;     // width of each plane (down the slope)
            float throwSpan = alongX ? sx : sz;     // length (along the ridge/eave)
            // Steps is rise/ChunkFadeTime rounded, at least 3. Each row is dLift tall and narrower
            // by alongSpan/steps, stacking into a stepped gable.
            int steps = Mathf.Max(3, Mathf.RoundToInt(rise / ChunkFadeTime));
            float dLift = rise / steps;
            // cubeBottoms is forced on for the tile rows and restored before the ridge and frames
            // are drawn.
            bool saveOnRoof = cubeBottoms; cubeBottoms = true;
            for (int k = 0; k < steps; k++)
            {
                // Width shrinks linearly toward the ridge but never below 0.5.
                float w = Mathf.Max(0.5f, alongSpan * (1f - (float)k / steps));
                ElfTileRow(x, y + k * dLift, z, throwSpan, dLift, w, alongX, col, k);
            }
            cubeBottoms = saveOnRoof;
            // ridge beam
            if (alongX) Cube(x, y + rise, z, throwSpan + 0.3f, 0.3f, SeaFloorY, EGold, false, false, false);
            else Cube(x, y + rise, z, SeaFloorY, 0.3f, throwSpan + 0.3f, EGold, false, false, false);
            // Each gable end is built at half the ridge length plus 0.08 from the centre.
            foreach (float end in new float[] { -1f, 1f })
            {
                float ex = alongX ? x + end * (throwSpan * 0.5f + 0.08f) : x;
                float ez = alongX ? z : z + end * (throwSpan * 0.5f + 0.08f);
                for (int k = 0; k < steps; k++)                                       // frames against the gable
                {
                    // The frame legs use the same per-row width as the tiles, inset 0.2, so they
                    // trace the stepped edge.
                    float w = Mathf.Max(0.5f, alongSpan * (1f - (float)k / steps));
                    foreach (float sgn in new float[] { -1f, 1f })                    // two legs per end
                    {
                        if (alongX) Cube(ex + end * 0.06f, y + k * dLift, z + sgn * (w * 0.5f - 0.2f), 0.2f, dLift, 0.45f, EWoodD, false, false, false);
                        else Cube(x + sgn * (w * 0.5f - 0.2f), y + k * dLift, ez + end * 0.06f, 0.45f, dLift, 0.2f, EWoodD, false, false, false);
                    }
                }
                // Tall gables get a tie beam, a window and a gold rosette.
                if (rise > 4f)
                {
                    // The window starts one step above the eave and is 0.45 of the rise tall; the
                    // rosette sits 0.5 above it.
                    float ty = y + dLift, rise2 = rise * 0.45f;
                    if (alongX)
                    {
                        Cube(ex, y, z, 0.25f, SeaFloorY, alongSpan * 0.92f, EWood, false, false, false);      // tie beam
                        Cube(ex, ty, z, 0.14f, rise2, Mathf.Min(1.8f, alongSpan * 0.12f), EWin, false, true, true);   // window
                        Cube(ex + end * 0.04f, ty + rise2 + 0.5f, z, 0.14f, 1.1f, 1.1f, EGold, false, false, false); // gold rosette
                    }
                    else
                    {
                        Cube(x, y, ez, alongSpan * 0.92f, SeaFloorY, 0.25f, EWood, false, false, false);
                        Cube(x, ty, ez, Mathf.Min(1.8f, alongSpan * 0.12f), rise2, 0.14f, EWin, false, true, true);
                        Cube(x, ty + rise2 + 0.5f, ez + end * 0.04f, 1.1f, 1.1f, 0.14f, EGold, false, false, false);
                    }
                }
                // King post and finial stand on the ridge at each gable end.
                Cube(ex, y + rise, ez, 0.25f, 1.8f, 0.25f, EGoldD, false, false, false);      // king post
                Cube(ex, y + rise + 1.8f, ez, 0.45f, 0.45f, 0.45f, EGold, false, false, false); // its gold finial
                foreach (float s in new float[] { -1f, 1f })              // eave sconces, one per side
                {
                    // One sconce at each lower corner of the gable, 0.1 beyond the eave.
                    float bx = alongX ? ex : x + s * (alongSpan * 0.5f + 0.1f), bz = alongX ? z + s * (alongSpan * 0.5f + 0.1f) : ez;
                    Cube(bx, y + 0.1f, bz, 0.4f, ChunkFadeTime, 0.4f, EWoodD, false, false, false);
                    Cube(bx, y + 0.7f, bz, 0.3f, 0.4f, 0.3f, EGold, false, false, false);
                }
            }
        }
        /// <summary>A gothic hall on a stone plinth with piers, arched windows, a gilded entry bay, a steep roof
        /// and corner turrets; skipped where the ground is already claimed.</summary>
        void ElfGothicHall(float lx, float lz, float w, float d, float h)
        {
            Vector2 wc = ElfP(lx, lz);
            float cx = wc.x, cz = wc.y;
            // Ground is sampled only at the centre; unlike ElfRivHall there is no slope check.
            float g0 = Ground(cx, cz);
            if (ElfKept(cx, cz)) return;
            Cube(cx, g0 - 5f, cz, w + 5f, 5.6f, d + 5f, EStoneD, true, false, false);
            float fy = g0 + ChunkFadeTime;
            Cube(cx, fy, cz, w, h, d, EStone2, true, false, false);                               // the body, off the plinth
            // Piers at d/4 intervals give five positions per side from -d/2 to +d/2; the 0.01
            // tolerance keeps the last one.
            for (float z = -d * 0.5f; z <= d * 0.5f + 0.01f; z += d / 4f)                          // pier bays with windows
                foreach (float s in new float[] { -1f, 1f })
                {
                    float px = cx + s * (w * 0.5f + ChunkFadeTime);
                    Cube(px, fy, cz + z, 1.2f, h * 0.85f, 1.3f, ETrim, true, false, false);
                    Cube(px, fy + h * 0.85f, cz + z, 0.7f, 1.4f, 0.7f, ETrim, false, false, false);
                    Cube(px, fy + h * 0.85f + 1.4f, cz + z, SeaFloorY, 2.2f, SeaFloorY, EGoldD, false, false, false); // capital
                    // The last pier is skipped for windows, so each window sits d/8 past its pier,
                    // midway to the next.
                    if (z < d * 0.5f - 0.1f)
                    {
                        float bz = cz + z + d / 8f;
                        Cube(cx + s * (w * 0.5f + 0.05f), fy + 2f, bz, 0.14f, h * 0.55f, 1.1f, EWin, false, true, true);   // arched window
                        Cube(cx + s * (w * 0.5f + 0.05f), fy + 2f + h * 0.55f, bz, 0.14f, 0.7f, ChunkFadeTime, EWin, false, true, true);
                        Cube(cx + s * (w * 0.5f + 0.05f), fy + 2.7f + h * 0.55f, bz, 0.14f, 0.5f, 0.25f, EWin, false, true, true);
                    }
                }
            // Entry bay on the south end with gilt columns.
            float gz = cz - d * 0.5f - 0.06f;
            // Door, transom steps and gilt columns all sit on the -Z face, 0.06 outside the body.
            Cube(cx, fy, gz, 3.2f, 5f, 0.25f, EWoodD, false, false, false);
            Cube(cx, fy + 5f, gz, 2.2f, FallSteep, 0.25f, EWoodD, false, false, false);
            Cube(cx, fy + 5.9f, gz, 1f, ChunkFadeTime, 0.25f, EWoodD, false, false, false);
            foreach (float s in new float[] { -1f, 1f })
                Cube(cx + s * 1.9f, fy, gz - 0.1f, 0.45f, 6.2f, SeaFloorY, EGold, false, false, false);
            Cube(cx, fy + 6.5f, gz - 0.1f, 1.2f, 0.45f, SeaFloorY, EGold, false, false, false);
            // Lit bays sit 4.5 to each side of the door.
            foreach (float s in new float[] { -4.5f, 4.5f })                                        // lit bays flanking
            {
                Cube(cx + s, fy + 3f, gz, 1.1f, h * 0.5f, 0.14f, EWin, false, true, true);
                Cube(cx + s, fy + 3f + h * 0.5f, gz, ChunkFadeTime, 0.7f, 0.14f, EWin, false, true, true);
            }
            float tripley = fy + h + 2.2f;                                                         // gold arc of studs
            // Each stud is π/8 further round a circle of radius 1.9 in the door face, centred 2.2
            // above the wall top.
            for (int k = 0; k < ElfSpotRuneOrb; k++)
            {
                float ang = k * Mathf.PI / 8f;
                Cube(cx + Mathf.Cos(ang) * 1.9f, tripley + Mathf.Sin(ang) * 1.9f, gz - 0.15f, 0.5f, 0.5f, 0.25f, EGold, false, false, false);
            }
            Cube(cx, tripley - 1.2f, gz - 0.05f, V, V, 0.14f, EWin, false, true, true);     // transom light
            for (int k = 0; k < 3; k++)                                                             // steps up to the door
                Cube(cx, g0 - 0.4f - k * 0.2f, gz - FallSteep - k * ChunkFadeTime, 6f, 1f, ChunkFadeTime, EStoneD, true, false, false);
            // The ridge runs along Z with rise 0.95w. w=18 gives 17.1, so the gable tie beam,
            // window and rosette are drawn.
            ElfGableRoof(cx, fy + h, cz, w + 1.6f, d + 1.6f, w * 0.95f, false, ESlate);
            // Turrets flank the entry, 0.8 outside the side walls and 0.8 in front of the door
            // face.
            foreach (float s in new float[] { -1f, 1f })                                             // turrets
                ElfTurret(cx + s * (w * 0.5f + 0.8f), fy, gz - 0.8f, 1.3f, h + 5f);
            ElfVine(cx - w * 0.5f - 0.2f, fy, cz + d * 0.25f, h * 0.7f);
            // The claim reaches 6 units past the entry face and 4 on the other sides.
            ElfKeepRect(cx - w * 0.5f - 4f, cz - d * 0.5f - 6f, cx + w * 0.5f + 4f, cz + d * 0.5f + 4f);
        }
    }
}
