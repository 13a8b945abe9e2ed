/*
 * Builds the castle-and-tower landmark centred on FKC: a raised plinth and forecourt, a walled
 * hall with colonnade, dais and throne, a tall round tower on the roof, a run of platforms from
 * the ground to the roof and a spiral up the tower, and a garden crown with a lake on top. All
 * geometry goes through the Cube, Disc, BoxMM, TallOak, FlowerOne and ShrubVar helpers, and key
 * points such as fkStart, fkAltars, fkOrbs, fkLake and fkTopArrival are stored in class fields.
 * Every random detail draws from one seeded generator in a fixed order, so the layout repeats, but
 * adding or removing any Rv call moves every later random placement. The crown is built after the
 * spiral because its open notch is computed from where the spiral ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // World generation: builds the selvanex world.
    public partial class WorldGen
    {
        // ── building ─────────────────────────────────────────────────────

        private void BuildFirmamentTower()
        {
            // FKC holds the centre on the ground plane: its x is world x and its y is used as
            // world z.
            float fcx = FKC.x, fcz = FKC.y;
            // Ground height is sampled once at the centre and every ground-level piece uses GY, so
            // the footprint is treated as flat; fkBase keeps that height.
            float GY = Ground(fcx, fcz); fkBase = GY;
            Color stone = C("ead4a5");
            Color stone2 = C("c6bfae");
            Color stoneD = C("a8a090");
            Color E = C("8e8678");
            Color W = C("b4ad9c");
            Color gold = C("d9b75a");
            Color rune = C("8af0ff");
            Color runeG = C("ffe8a0");
            Color moss = C("5ec060");
            Color moss2 = C("4eb04f");
            // A fixed seed gives the same layout on every build; Rv returns the next draw as a
            // float in [0,1).
            System.Random climbRng = new System.Random(2027);
            float Rv() { return (float)climbRng.NextDouble(); }
            // The flag is on only inside the try; the finally turns it off even if a builder
            // throws, so the return stone built afterwards is made with it off.
            cubeBottoms = true;
            try
            {
                // Plaza level, 6 above ground; the expression GY + 6f used for wall and column
                // bases is the same height.
                float plazaY = GY + 6f;
                // stylobate the castle sits on
                BoxMM(fcx - FKCastleH - 6f, GY - 1f, fcz - FKCastleH - 6f,
                      fcx + FKCastleH + 6f, plazaY, fcz + FKCastleH + 6f, stoneD,
                      true);
                // Banks step outward to the west of the plinth edge, each 1.1 wide and 0.5 lower
                // than the one before (bank 0 tops at plazaY, bank 1 at plazaY - 0.5), alternating
                // colour; sy holds an x coordinate.
                for (int bank = 0; bank < ElfSpotRuneTable; bank++)   // forecourt stepped banks rising to door
                {
                    float sy = fcx - FKCastleH - 6f - bank * 1.1f;
                    BoxMM(sy - 1.1f, GY - 1f, fcz - 15f, sy, plazaY - bank * 0.5f,
                          fcz + 15f, (bank % 2 == 0) ? stone2 : W, true);
                }
                // side takes -1 and +1, giving two ramps 2.4 wide along the z = fcz ∓ 15 edges of
                // the banks.
                for (float side = -1f; side <= 1f; side += 2f)   // ramps down each flank
                    BoxMM(fcx - FKCastleH - 19.5f, GY - 1f, fcz + side * 15f - 1.2f,
                          fcx - FKCastleH - 6f, GY + 7f, fcz + side * 15f + 1.2f, stoneD,
                          true);
                // main volume
                float wTop = plazaY + FKWallH, innerTop = wTop + 2f;
                // Hall centre sits 12 west of the castle centre; the roof opening, dais, guardian,
                // orbs and carpet are all placed from it, so it must be set before them.
                fkHall = new Vector3(fcx - 12f, plazaY, fcz);
                BoxMM(fcx - FKCastleH, GY + 6f, fcz + FKCastleH - 3f,
                      fcx + FKCastleH, wTop, fcz + FKCastleH, stone, true);    // N
                BoxMM(fcx - FKCastleH, GY + 6f, fcz - FKCastleH,
                      fcx + FKCastleH, wTop, fcz - FKCastleH + 3f, stone, true);  // S
                BoxMM(fcx + FKCastleH - 3f, GY + 6f, fcz - FKCastleH,
                      fcx + FKCastleH, wTop, fcz + FKCastleH, stone, true);    // E
                // The west wall is built in three pieces to leave a gate 14 wide (z from -7 to 7)
                // running from the plaza up to GY+24, which is 18 above plazaY.
                BoxMM(fcx - FKCastleH, GY + 6f, fcz - FKCastleH,
                      fcx - FKCastleH + 3f, wTop, fcz - 7f, stone, true);         // W w/ main gate
                BoxMM(fcx - FKCastleH, GY + 6f, fcz + 7f,
                      fcx - FKCastleH + 3f, wTop, fcz + FKCastleH, stone, true);  // W w/ main gate
                BoxMM(fcx - FKCastleH, GY + 24f, fcz - 7f,
                      fcx - FKCastleH + 3f, wTop, fcz + 7f, stone, true);         // W above gate
                // pilasters with rune strips on the 4 walls
                for (int wall = 0; wall < 4; wall++)
                {
                    // t runs -42, -30, …, 42, eight pilasters per wall; wall 0 is the north (+z)
                    // face, 1 south, 2 east, 3 west.
                    for (float t = -42f; t <= 42f; t += 12f)
                    {
                        // On the west wall the pilasters at t = -6 and 6 are skipped so they do
                        // not stand in the gate.
                        if (wall == 3 && Mathf.Abs(t) < 12f) continue;
                        // Walls 0 and 1 run along x and walls 2 and 3 along z; the pilaster sits
                        // ChunkFadeTime outside the wall face.
                        float px0 = wall < 2 ? fcx + t
                            : (wall == 2) ? fcx + FKCastleH + ChunkFadeTime : fcx - FKCastleH - ChunkFadeTime;
                        float pz0 = (wall == 0) ? fcz + FKCastleH + ChunkFadeTime
                            : (wall == 1) ? fcz - FKCastleH - ChunkFadeTime : fcz + t;
                        // The footprint is swapped so the long side of each pilaster lies along
                        // its wall.
                        bool alongX = wall < 2;
                        Cube(px0, plazaY, pz0, alongX ? 2.4f : 1.2f,
                             FKWallH, alongX ? 1.2f : 2.4f, stone2);
                        // Rune strips sit halfway between pilasters, at t + 6.
                        float mx = (wall == 0 || wall == 1) ? fcx + t + 6f : px0;
                        float mz = (wall < 2) ? pz0 : fcz + t + 6f;
                        // |t + 6| < 44 drops the strip that would fall past the last pilaster (t =
                        // 42 gives 48); on the west wall the strip at t + 6 = 0, above the gate,
                        // is also dropped.
                        if (Mathf.Abs(t + 6f) < 44f)
                            if (wall != 3 || Mathf.Abs(t + 6f) >= 12f)
                                Cube(mx, plazaY + ElfFloor, mz, alongX ? 1.6f : 0.5f,
                                    9f, alongX ? 0.5f : 1.6f,
                                    ((int)(t / 12f) % 2 == 0) ? runeG : rune, false, true);
                    }
                }
                // galleries running the walls
                foreach (float bank in new float[] { plazaY + 12f, wTop - 4f })
                {
                    // Each gallery band is 1 thick and overhangs 0.8 outside the walls: south,
                    // north and east runs here.
                    BoxMM(fcx - FKCastleH - 0.8f, bank, fcz - FKCastleH - 0.8f,
                          fcx + FKCastleH + 0.8f, bank + 1f, fcz - FKCastleH + 0.2f, E, true);
                    BoxMM(fcx - FKCastleH - 0.8f, bank, fcz + FKCastleH - 0.2f,
                          fcx + FKCastleH + 0.8f, bank + 1f, fcz + FKCastleH + 0.8f, E, true);
                    BoxMM(fcx + FKCastleH - 0.2f, bank, fcz - FKCastleH - 0.8f,
                          fcx + FKCastleH + 0.8f, bank + 1f, fcz + FKCastleH + 0.8f, E, true);
                    // Only the upper band crosses the west wall whole; the lower band at plazaY +
                    // 12 lies within the gate height (gate top plazaY + 18), so it is split at fcz
                    // ± 8 around the opening.
                    if (bank > plazaY + 18f)
                        BoxMM(fcx - FKCastleH - 0.8f, bank, fcz - FKCastleH - 0.8f,
                              fcx - FKCastleH + 0.2f, bank + 1f, fcz + FKCastleH + 0.8f, E, true);
                    else
                    {
                        BoxMM(fcx - FKCastleH - 0.8f, bank, fcz - FKCastleH - 0.8f,
                              fcx - FKCastleH + 0.2f, bank + 1f, fcz - 8f, E, true);
                        BoxMM(fcx - FKCastleH - 0.8f, bank, fcz + 8f,
                              fcx - FKCastleH + 0.2f, bank + 1f, fcz + FKCastleH + 0.8f, E, true);
                    }
                }
                // pair of flanking columns on each side of the facade
                foreach (float f in new float[] { -1f, 1f })
                    for (int kid = 0; kid < 2; kid++)
                    {
                        // Two columns per side stand LotHalf and LotHalf + 6 from the gate axis,
                        // 3.5 west of the facade.
                        float ftz = fcz + f * (LotHalf + kid * 6f),
                              ftx = fcx - FKCastleH - 3.5f;
                        // Plinth (1), shaft (20) and capital (1.2) stack from GY + 6, so the
                        // capital tops out at GY + 28.2, where the lintel begins.
                        Cube(ftx, GY + 6f, ftz, 3.4f, 1f, 3.4f, stoneD, true);   // plinth
                        Cube(ftx, GY + 7f, ftz, 2.4f, 20f, 2.4f, stone2, true); // shaft
                        Cube(ftx, GY + 27f, ftz, 3.4f, 1.2f, 3.4f, stoneD, true);  // capital
                    }
                // stepped lintel + gold banding around the gate
                BoxMM(fcx - FKCastleH - FallJetV, GY + 28.2f, fcz - 18f,
                      fcx - FKCastleH - 1.5f, GY + 30.4f, fcz + 18f, stone, true); // lintel
                BoxMM(fcx - FKCastleH - 6f, GY + 30.4f, fcz - 12f,
                      fcx - FKCastleH - 1f, GY + 32f, fcz + 12f, stoneD, true);       // step
                // Two gold jambs along the z = ±7 edges and a gold head across GY + 23.8 to 24.6
                // frame the gate opening.
                BoxMM(fcx - FKCastleH - FallSteep, GY + 6f, fcz - 7.6f,
                      fcx - FKCastleH + 0.4f, GY + 24.6f, fcz - 6.8f, gold, true);
                BoxMM(fcx - FKCastleH - FallSteep, GY + 6f, fcz + 6.8f,
                      fcx - FKCastleH + 0.4f, GY + 24.6f, fcz + 7.6f, gold, true);
                BoxMM(fcx - FKCastleH - FallSteep, GY + 23.8f, fcz - 7.6f,
                      fcx - FKCastleH + 0.4f, GY + 24.6f, fcz + 7.6f, gold, true);
                Cube(fcx - FKCastleH - 1.2f, GY + 25.5f, fcz, 0.3f, 2f, 6f, runeG, false, true); // centre device

                // roof slab with an opening over the hall
                float hlx = fkHall.x - 6f, hrx = fkHall.x + 6f;
                float hz1 = fcz - 6f, hz2 = fcz + 6f;
                // The 2-thick roof slab from wTop to innerTop is four boxes around the opening:
                // full-depth pieces west and east of it and two strips south and north of it.
                BoxMM(fcx - FKCastleH, wTop, fcz - FKCastleH, hlx,
                      innerTop, fcz + FKCastleH, W, true);
                BoxMM(hrx, wTop, fcz - FKCastleH, fcx + FKCastleH,
                      innerTop, fcz + FKCastleH, W, true);
                BoxMM(hlx, wTop, fcz - FKCastleH, hrx, innerTop, hz1, W, true);
                BoxMM(hlx, wTop, hz2, hrx, innerTop, fcz + FKCastleH, W, true);
                // Edges 0 and 1 are gold trims along the south (hz1) and north (hz2) sides,
                // lengthened by ChunkFadeTime to cover the corners; edges 2 and 3 trim the west
                // and east sides.
                for (int edge = 0; edge < 4; edge++)
                {
                    if (edge < 2) BoxMM(hlx - ChunkFadeTime, innerTop, edge == 0 ? hz1 - ChunkFadeTime : hz2,
                           hrx + ChunkFadeTime, innerTop + 0.8f, edge == 0 ? hz1 : hz2 + ChunkFadeTime, gold, true);
                    else BoxMM(edge == 2 ? hlx - ChunkFadeTime : hrx, innerTop, hz1, edge == 2 ? hlx : hrx + ChunkFadeTime,
                                  innerTop + 0.8f, hz2, gold, true);
                }

                // fkOculus is the centre of the opening at the underside of the roof.
                fkOculus = new Vector3(fkHall.x, wTop, fcz);
                float lairX = fcx - 36f;
                // Parapet blocks go every 4 along each roof edge; on the north edge blocks within
                // 5 of lairX (fcx - 36) are left out, which is the x where the climb platforms
                // cross onto the roof.
                for (int wall = 0; wall < 4; wall++)  // roof parapet
                    for (float t = -46f; t <= LairR; t += 4f)
                    {
                        float qx = wall < 2 ? fcx + t : wall == 2 ? fcx + FKCastleH - 1f : fcx - FKCastleH + 1f;
                        float qz = wall == 1 ? fcz - FKCastleH + 1f : wall == 0 ? fcz + FKCastleH - 1f : fcz + t;
                        if (wall != 0 || Mathf.Abs(qx - lairX) >= 5f)
                            Cube(qx, innerTop, qz, 2f, 2f, 2f, stone2);
                    }
                // nx and f each take -1 and +1, giving one tower at each of the four corners.
                for (float nx = -1f; nx <= 1f; nx += 2f)   // corner towers
                    for (float f = -1f; f <= 1f; f += 2f)
                    {
                        float bx = fcx + nx * FKCastleH, bz = fcz + f * FKCastleH;
                        // The body starts at GY - 1, so its height argument is its top minus that
                        // base; the top lands at plazaY + ElfKnollR.
                        Disc(bx, GY - 1f, bz, 7f, plazaY + ElfKnollR - (GY - 1f), stone);
                        // Bands every 12, starting LotHalf above the plaza and stopping below
                        // plazaY + 50.
                        for (float ly = plazaY + LotHalf; ly < plazaY + 50f; ly += 12f)
                            Disc(bx, ly, bz, 7.6f, 0.8f, E);      // bands at floors
                        Disc(bx, plazaY + ElfKnollR, bz, 8f, 1.4f, stoneD);
                        for (int l = 0; l < ElfSpotStoreKeeper; l++)   // balusters
                        {
                            float ang = l / LotHalf * 6.2831855f;
                            Cube(bx + Mathf.Cos(ang) * 7.2f, plazaY + 53.4f, bz + Mathf.Sin(ang) * 7.2f,
                                1.8f, 1.8f, 1.8f, stone2);
                        }
                        // Stacked drums, a capital and an orb finish each tower from plazaY + 53.4
                        // upward.
                        Disc(bx, plazaY + 53.4f, bz, 5f, 3f, W);
                        Disc(bx, plazaY + 56.4f, bz, 3f, 3f, W);
                        Cube(bx, plazaY + 59.4f, bz, 1.2f, 3f, 1.2f, stoneD);  // capital
                        Cube(bx, plazaY + 62.4f, bz, 0.7f, 0.7f, 0.7f, runeG, false, true);  // orb
                        for (int sec = 0; sec < 3; sec++)           // runes up the tower side
                        {
                            // Runes at 30°, 150° and 270°, each 9 higher than the last;
                            // 0.017453292 converts degrees to radians.
                            float ga = (sec * 120f + 30f) * 0.017453292f;
                            Cube(bx + Mathf.Cos(ga) * 7.1f, plazaY + 22f + sec * 9f, bz + Mathf.Sin(ga) * 7.1f,
                                1.2f, 3f, 1.2f, sec % 2 == 0 ? runeG : rune, false, true);
                        }
                    }
                // k = i % 4 cycles the walls in the pilaster order, giving 40 streak attempts per
                // wall.
                for (int i = 0; i < 160; i++) { int k = i % 4;   // vertical streaks on the outer walls
                    float off = (Rv() * 2f - 1f) * 44f;
                    // West-wall streaks within 20 of the centre are skipped to keep the gate
                    // clear; a skipped streak consumes one Rv instead of four, which shifts every
                    // later draw.
                    if (k != 3 || Mathf.Abs(off) >= 20f)
                    {
                        float sx = k < 2 ? fcx + off : k == 2 ? fcx + FKCastleH + 0.3f : fcx - FKCastleH - 0.3f;
                        float sz = k == 1 ? fcz - FKCastleH - 0.3f : k == 0 ? fcz + FKCastleH + 0.3f : fcz + off;
                        float len = 3f + Rv() * 12f;
                        // Length runs 3 to 15 and the top ends 0 to 6 below the wall top (plazaY +
                        // FKWallH is wTop).
                        Cube(sx, plazaY + FKWallH - len - Rv() * 6f, sz, k < 2 ? 0.8f : 0.4f,
                            len, k < 2 ? 0.4f : 0.8f, i % 3 == 0 ? moss : moss2, false);
                    }
                }
                // roof garden: tall oaks clear of the tower and the opening
                for (int l = 0; l < 6; l++)
                {
                    // This draw is discarded only to advance the generator; removing it changes
                    // every later random position.
                    Rv();
                    float ox = fcx + (Rv() * 2f - 1f) * 40f;
                    float oz = fcz + (Rv() * 2f - 1f) * 40f;
                    // An oak is kept only outside the square of half-width FKTowerOfs around the
                    // tower centre and outside the 9 box around the hall opening.
                    if (Mathf.Abs(ox - (fcx + FKTowerOfs)) >= FKTowerOfs || Mathf.Abs(oz - fcz) >= FKTowerOfs)
                        if (Mathf.Abs(ox - fkHall.x) >= 9f || Mathf.Abs(oz - fcz) >= 9f)
                            TallOak(ox, innerTop, oz, 1.1f + Rv() * ChunkFadeTime, C("6aa858"), C("8a5d30"));
                }

                // hall interior
                float plazaR = 45f;
                // 15 × 15 tiles spaced 6 apart cover ±42 with a 0.1 gap between tiles; (dx + dz) &
                // 1 picks the checker colour correctly for negative indices too.
                for (int dz = -7; dz <= 7; dz++)   // checkered floor
                    for (int dx = -7; dx <= 7; dx++)
                        Cube(fcx + dx * 6f, plazaY, fcz + dz * 6f, 5.9f, 0.05f, 5.9f,
                            ((dx + dz) & 1) == 0 ? C("") : C("a8a292"), false);
                // Columns stand on a square of half-size 36; wall 0 runs north with x = +t, 1
                // south with x = -t, 2 east with z = -t, 3 west with z = +t, so each wall's next
                // column (cx1, cz1) lies 9 further round the square.
                for (int wall = 0; wall < 4; wall++)   // colonnade with arches
                    for (float t = -36f; t < 36f; t += 9f)
                    {
                        float cx0 = wall == 2 ? fcx + 36f : wall == 1 ? fcx - t : wall == 0 ? fcx + t : fcx - 36f;
                        float cz0 = wall == 2 ? fcz - t : wall == 1 ? fcz - 36f : wall == 0 ? fcz + 36f : fcz + t;
                        // The only gap is the west column at t = 0, on the gate axis: its plinth,
                        // shaft, gold band and rune are left out, but the capital, upper block and
                        // arch are still placed, so the doorway keeps a head.
                        bool gap = wall == 3 && Mathf.Abs(t) < 1f;
                        if (!gap)
                        {
                            Cube(cx0, plazaY, cz0, 3.2f, 1f, 3.2f, stoneD, true);
                            Cube(cx0, plazaY + 1f, cz0, 2.2f, 16f, 2.2f, stone2, true);
                        }
                        Cube(cx0, plazaY + 17f, cz0, 3.2f, 1.2f, 3.2f, stoneD, true);
                        Cube(cx0, plazaY + 18.2f, cz0, 1.6f, LotHalf, 1.6f, stone, true);
                        Cube(cx0, plazaY + 28.2f, cz0, 2.4f, 1f, 2.4f, stoneD, true);
                        if (!gap)
                            Cube(cx0, plazaY + 6f, cz0, 2.4f, 0.4f, 2.4f, gold, true);
                        float cx1 = wall == 1 ? cx0 - 9f : wall == 0 ? cx0 + 9f : cx0;
                        float cz1 = wall == 3 ? cz0 + 9f : wall == 2 ? cz0 - 9f : cz0;
                        bool alongX = wall < 2;
                        // Arch beam from this column to the next, 2.2 thick across the wall.
                        BoxMM(Mathf.Min(cx0, cx1) - (alongX ? 0f : 1.1f), plazaY + 18.2f, Mathf.Min(cz0, cz1) - (alongX ? 1.1f : 0f),
                              Mathf.Max(cx0, cx1) + (alongX ? 0f : 1.1f), plazaY + 19.6f, Mathf.Max(cz0, cz1) + (alongX ? 1.1f : 0f),
                              stone, true);
                        // Blocks at 16 % and 84 % of the span, then at 30 % and 70 % a little
                        // higher, step in under the arch.
                        foreach (float u in new float[] { 0.16f, 0.84f })
                            Cube(Mathf.Lerp(cx0, cx1, u), plazaY + 15.6f, Mathf.Lerp(cz0, cz1, u),
                                alongX ? 1.6f : 2f, V, alongX ? 2f : 1.6f, stone, true);
                        foreach (float u in new float[] { 0.3f, 0.7f })
                            Cube(Mathf.Lerp(cx0, cx1, u), plazaY + 17.2f, Mathf.Lerp(cz0, cz1, u),
                                alongX ? 1.6f : 2f, 1f, alongX ? 2f : 1.6f, stone, true);
                        // Wall infill from above the upper column blocks up to wTop.
                        BoxMM(Mathf.Min(cx0, cx1) - (alongX ? 0f : FallSteep), plazaY + 29.2f, Mathf.Min(cz0, cz1) - (alongX ? FallSteep : 0f),
                              Mathf.Max(cx0, cx1) + (alongX ? 0f : FallSteep), wTop, Mathf.Max(cz0, cz1) + (alongX ? FallSteep : 0f),
                              W, true);
                        // A rune goes on every other column (even index (t + 36) / 9), never on
                        // the gap column.
                        if (!gap && (int)((t + 36f) / 9f) % 2 == 0)
                            Cube(cx0, plazaY + 8f, cz0, 0.7f, FallSteep, 0.7f, runeG, false, true);
                    }
                // gallery floors behind the colonnade
                BoxMM(fcx - plazaR, plazaY + 17.2f, fcz + 36f + 1.1f, fcx + plazaR, plazaY + 18.2f, fcz + plazaR, W, true);
                BoxMM(fcx - plazaR, plazaY + 17.2f, fcz - plazaR, fcx + plazaR, plazaY + 18.2f, fcz - 36f - 1.1f, W, true);
                BoxMM(fcx + 36f + 1.1f, plazaY + 17.2f, fcz - 36f - 1.1f, fcx + plazaR, plazaY + 18.2f, fcz + 36f + 1.1f, W, true);
                BoxMM(fcx - plazaR, plazaY + 17.2f, fcz - 36f - 1.1f, fcx - 36f - 1.1f, plazaY + 18.2f, fcz - 9f, W, true);
                BoxMM(fcx - plazaR, plazaY + 17.2f, fcz + 9f, fcx - 36f - 1.1f, plazaY + 18.2f, fcz + 36f + 1.1f, W, true);

                // stepped dais with rune ring and orb pedestals
                Vector3 hall = fkHall;
                // Three discs of radius 11, 9 and 7, each 0.5 high, stack into steps whose top is
                // at plazaY + 1.5.
                Disc(hall.x, plazaY, hall.z, 11f, 0.5f, stoneD);
                Disc(hall.x, plazaY + 0.5f, hall.z, 9f, 0.5f, stone2);
                Disc(hall.x, plazaY + 1f, hall.z, 7f, 0.5f, stone);
                // 28 markers spaced evenly on a circle of radius 5.6 on the top step.
                for (int i = 0; i < 28; i++)
                {
                    float ra = i / 28f * 6.2831855f;
                    Cube(hall.x + Mathf.Cos(ra) * 5.6f, plazaY + 1.52f, hall.z + Mathf.Sin(ra) * 5.6f,
                        FallSteep, 0.05f, FallSteep, i % 2 == 0 ? rune : runeG, false, true);
                }
                // Guardian stands on the top step, 1.5 west of the dais centre.
                fkGuardianPos = new Vector3(hall.x - 1.5f, plazaY + 1.5f, hall.z);
                // Five pedestals 72° apart starting at 90°, the same angles as the crown spokes;
                // each orb point is the top of its gold cap (2.4 + 0.3) and is appended to fkOrbs.
                for (int l = 0; l < 5; l++)
                {
                    float a = (90f + l * 72f) * 0.017453292f;
                    float ox = hall.x + Mathf.Cos(a) * ElfFloor, oz = hall.z + Mathf.Sin(a) * ElfFloor;
                    Cube(ox, plazaY, oz, 2f, ChunkFadeTime, 2f, stoneD, true);
                    Cube(ox, plazaY + ChunkFadeTime, oz, 1.1f, 1.8f, 1.1f, stone, true);
                    Cube(ox, plazaY + 2.4f, oz, 1.6f, 0.3f, 1.6f, gold, true);
                    fkOrbs.Add(new Vector3(ox, plazaY + 2.7f, oz));
                }
                // Carpet strip 4 wide from the west edge of the hall floor to hall.x - 11, the
                // edge of the bottom dais step.
                BoxMM(fcx - plazaR, plazaY + 0.06f, fcz - 2f, hall.x - 11f,
                      plazaY + 0.12f, fcz + 2f, C("d9b757"), false);
                foreach (float fh in new float[] { -1f, 1f })   // pillars around the tower base
                    foreach (float fi in new float[] { -1f, 1f })
                    {
                        // Pillars stand at ±LotHalf around the tower's centre line, under where
                        // the tower stands on the roof.
                        float px1 = fcx + FKTowerOfs + fh * LotHalf, pz1 = fcz + fi * LotHalf;
                        Cube(px1, plazaY, pz1, 5f, 1.2f, 5f, stoneD, true);
                        Cube(px1, plazaY + 1.2f, pz1, 3.8f, 32.8f, 3.8f, stone2, true);
                        Cube(px1, plazaY + LotHalf, pz1, 4f, ChunkFadeTime, 4f, gold, true);
                    }
                // throne at the east wall
                float throneX = fcx + FKCastleH - 6f;
                Cube(throneX, plazaY, fcz, 6f, 3f, ElfFloor, stoneD, true);
                Cube(throneX, plazaY + 3f, fcz, 4f, ElfFloor, 6f, stone2, true);
                Cube(throneX, plazaY + 17f, fcz, 4.4f, 6f, 5f, stone, true);
                Cube(throneX - 2.25f, plazaY + 19.5f, fcz - 1.2f, 0.2f, 0.8f, FallSteep, runeG, false, true);
                Cube(throneX - 2.25f, plazaY + 19.5f, fcz + 1.2f, 0.2f, 0.8f, FallSteep, runeG, false, true);
                foreach (float side in new float[] { -1f, 1f })
                {
                    Cube(throneX, plazaY + LotHalf, fcz + side * 4.5f, 3f, 2f, 3f, stone, true);
                    Cube(throneX - 1f, plazaY + 3f, fcz + side * 4f, 2f, 7f, 2f, stone, true);
                }
                Cube(throneX - 2.1f, plazaY + 8f, fcz, 0.3f, 4f, 1.4f, rune, false, true);
                for (int tuft = 0; tuft < 90; tuft++)   // scattered tufts on the hall floor
                {
                    float px = fcx + (Rv() * 2f - 1f) * (plazaR - 1f);
                    float pz = fcz + (Rv() * 2f - 1f) * (plazaR - 1f);
                    // Tufts are skipped inside the 12 box around the dais and on the carpet strip
                    // (|pz - fcz| < 3 west of hall.x); a skipped tuft consumes two Rv draws, a
                    // placed one five.
                    if (Mathf.Abs(px - hall.x) >= 12f || Mathf.Abs(pz - fcz) >= 12f)
                        if (Mathf.Abs(pz - fcz) >= 3f || px >= hall.x)
                        {
                            Cube(px, plazaY, pz, ChunkFadeTime + Rv() * 0.8f, 0.3f + Rv() * 0.5f,
                                    ChunkFadeTime + Rv() * 0.8f, tuft % 4 == 0 ? C("c2b89a")
                                    : tuft % 2 == 0 ? moss : C("7aa868"), false);
                        }
                }

                // ── tower ────────────────────────────────────────────────────
                float zcx = fcx + FKTowerOfs, zcz = fcz;
                // Assigned only after the spiral is built; InNotch captures them, so C#'s
                // definite-assignment rule lets InNotch be called only after both are set.
                float notchA;
                float notchB;
                float towerR = 16f;
                // The tower rises 150 above the roof; zH is the crown's top surface.
                float zH = innerTop + 150f;
                fkTop = zH;                                   // top of the tower
                Disc(zcx, innerTop, zcz, towerR + 3f, 2f, stoneD);   // skirting plinth
                // The body stops 2 below zH, where the 2-tall crown cells sit.
                Disc(zcx, innerTop, zcz, towerR, zH - 2f - innerTop, stone); // body
                for (float e = innerTop + 9f; e < zH - 6f; e += 12f) // stringers
                    Disc(zcx, e, zcz, towerR + ChunkFadeTime, 0.7f, E);
                for (int side = 0; side < 4; side++)   // rune strips on the four faces
                {
                    // side 0 faces +x, 1 −x, 2 +z, 3 −z.
                    float runeX = (side == 0) ? 1f : (side == 1) ? -1f : 0f;
                    float runeZ = (side == 2) ? 1f : (side == 3) ? -1f : 0f;
                    for (float e = innerTop + 6f; e < zH - 8f; e += 18f)
                        Cube(zcx + runeX * (towerR + 0.08f), e, zcz + runeZ * (towerR + 0.08f),
                            runeX != 0f ? 0.3f : 0.45f, 9f, runeZ != 0f ? 0.3f : 0.45f,
                            ((int)(e / 18f) + side) % 2 == 0 ? rune : runeG, false, true);
                }
                for (int ridge = 0; ridge < 4; ridge++)    // ridge runes up the body
                {
                    // Ridge runes at 45° + 90°·k, between the face strips.
                    float ang = (45f + ridge * 90f) * 0.017453292f;
                    for (float y = innerTop + ElfFloor; y < zH - LotHalf; y += 21f)
                        Cube(zcx + Mathf.Cos(ang) * (towerR - 0.1f), y, zcz + Mathf.Sin(ang) * (towerR - 0.1f),
                            1.4f, V, 1.4f, (ridge % 2 == 0) ? runeG : rune, false, true);
                }
                for (int i = 0; i < 70; i++)
                {
                    // Moss covers only the lower part of the tower, up to ElfKnollR above the
                    // roof.
                    float ang = Rv() * 6.2831855f, y = innerTop + Rv() * ElfKnollR, cw = 2f + Rv() * 7f;
                    Cube(zcx + Mathf.Cos(ang) * (towerR + 0.25f),
                        y, zcz + Mathf.Sin(ang) * (towerR + 0.25f), SeaFloorY, cw, SeaFloorY,
                        i % 3 == 0 ? moss : moss2, false);
                }

                // ── climb: platforms from the ground to the roof, then a spiral up the tower ──
                float stairZ = fcz + FKCastleH + LotHalf;
                float climbY = GY + 1f;
                int idxA = 0;
                bool first = true;
                // Places one climb platform with its slab top at top: gold if an altar, otherwise
                // alternating by idxA, which runs on across both stair runs and the spiral; an
                // altar adds a post 1.55 along (ox, oz) and joins fkAltars, and the first platform
                // ever placed becomes fkStart.
                void Plat(float px, float pz, float top, float size, bool altar, float ox, float oz, bool hard)
                {
                    Cube(px, top - ChunkFadeTime, pz, size, ChunkFadeTime, size,
                        altar ? gold : idxA % 2 == 0 ? stone : stone2, true);
                    Cube(px, top, pz, 0.24f, 0.05f, 0.24f, hard ? runeG : rune, false, true);
                    if (altar)
                    {
                        Cube(px + ox * 1.55f, top, pz + oz * 1.55f, ChunkFadeTime, 1.3f, ChunkFadeTime, stoneD, true);
                        Cube(px + ox * 1.55f, top + 1.3f, pz + oz * 1.55f, 0.45f, 0.7f, 0.45f, runeG, false, true);
                        fkAltars.Add(new Vector3(px, top, pz));
                    }
                    if (first)
                    {
                        fkStart = new Vector3(px, top, pz);
                        first = false;
                    }
                    idxA++;
                }
                bool InNotch(float ang, float rr)
                {
                    // Points nearer than towerR + 1.2 never count, so the lake and the inner crown
                    // are kept at any angle.
                    if (rr < towerR + 1.2f) return false;
                    // Shifts the angle by whole turns into [notchA, notchA + 2π], then tests it
                    // against notchB; with notchA = 2.8 and notchB = 3.5, ang = -3.0 becomes about
                    // 3.28 and is in the notch.
                    float la = ang;
                    while (la < notchA) la += 6.2831855f;
                    while (la > notchA + 6.2831855f) la -= 6.2831855f;
                    return la <= notchB;
                }
                float xA = fcx - 36f, xB = fcx + 36f;
                float zA = stairZ, zB = stairZ + 3f;
                // With xB - xA = 72, nA = floor(20.28) + 1 = 21 and nB = floor(18.46) + 1 = 19.
                int nA = Mathf.FloorToInt((xB - xA) / 3.55f) + 1;
                int nB = Mathf.FloorToInt((xB - xA) / 3.9f) + 1;
                // climbY rises after each of the nA platforms of the first run and after all but
                // the last of the nB platforms of the second run, nA + nB - 1 steps in all, so the
                // last platform lands exactly at innerTop - 0.5 (39 steps with the numbers above).
                float rise = (innerTop - 0.5f - climbY) / (nA + nB - 1);
                for (int i = 0; i < nA; i++)
                {
                    bool last = i == nA - 1;
                    // The last platform of the first run sits exactly at xB, is 4.2 wide and is an
                    // altar with its post toward +z.
                    Plat(last ? xB : xA + i * 3.55f, zA, climbY, last ? 4.2f : 2.5f, last, 0f, 1f, false);
                    climbY += rise;
                }
                for (int i = 0; i < nB; i++)
                {
                    // The second run comes back along zB; at i = nB - 1 the offset is the full
                    // span, so the last platform sits exactly at xA, and every one is marked hard.
                    Plat(xB - (i + 1) * ((xB - xA) / nB), zB, climbY, 2.2f, false, 0f, 0f, true);
                    if (i < nB - 1) climbY += rise;
                }
                // Four more platforms at xA step south: three outside the north wall, then an
                // altar 7 inside it on the roof, passing through the parapet gap.
                Plat(xA, fcz + FKCastleH + 8.8f, innerTop + 0.4f, 2.2f, false, 0f, 0f, true);
                Plat(xA, fcz + FKCastleH + 5.2f, innerTop + ChunkFadeTime, 2.2f, false, 0f, 0f, true);
                Plat(xA, fcz + FKCastleH + 1.8f, innerTop + ChunkFadeTime, 2.2f, false, 0f, 0f, true);
                Plat(xA, fcz + FKCastleH - 7f, innerTop + ChunkFadeTime, 4.2f, true, 0f, -1f, false);

                // spiral around the tower, starting on the W side
                List<Vector4> arrTab = new List<Vector4>();   // placed platforms: x, y, z, size
                // π points to −x, the west side of the ring.
                float angA = 3.1415927f;                       // W side of ring
                climbY = innerTop + 1f;
                float prevHalf = 0f;
                int cnt = 0;
                // Landings fall on the counts where the segment changes, so each new segment
                // starts with a 4.2 altar platform.
                int[] landings = new int[] { OpenSpotsEach, 82 };
                // Per-segment gaps, rises and sizes: later segments have wider gaps, higher steps
                // and smaller platforms.
                float[] advTab = new float[] { 1.8f, 2.4f, 2.85f };
                float[] riseTab = new float[] { 1.05f, 1.2f, 1.28f };
                float[] sizeTab = new float[] { 2.1f, 1.8f, 1.55f };
                // Ends when the climb reaches zH - 1.4 or after 400 platforms.
                for (; climbY < zH - 1.4f && cnt < 400; cnt++)   // 400 cap is a safety max
                {
                    int seg = cnt < OpenSpotsEach ? 0 : cnt < 82 ? 1 : 2;
                    bool land = Array.IndexOf<int>(landings, cnt) >= 0;
                    // In segments 1 and 2, each platform with cnt % 7 == 3 is shrunk to 78 %, e.g.
                    // 1.8 becomes about 1.4.
                    float g = land ? 4.2f : sizeTab[seg]
                        * (seg >= 1 && cnt % 7 == 3 ? 0.78f : 1f);
                    float ga = g * 0.5f;
                    if (cnt > 0)
                    {
                        float da = advTab[seg] + (Rv() - 0.5f) * 0.3f;
                        // Centre-to-centre arc is previous half-size + gap + this half-size;
                        // dividing by FKSpiralR turns that arc into radians, so edges stay da
                        // apart (±0.15): in segment 0 with two 2.1 platforms, arc = 1.05 + 1.8 +
                        // 1.05 = 3.9.
                        angA += (prevHalf + da + ga) / FKSpiralR;            // advance center along the ring
                        climbY += riseTab[seg] + (Rv() - 0.5f) * 0.12f;    // rise, rolled +-0.06
                    }
                    // The clamp puts the last platform at zH - 1.4 when the rise would overshoot.
                    if (climbY > zH - 1.4f) climbY = zH - 1.4f;
                    float sx = zcx + Mathf.Cos(angA) * FKSpiralR, sz = zcz + Mathf.Sin(angA) * FKSpiralR;
                    arrTab.Add(new Vector4(sx, climbY, sz, g));
                    // The altar post points outward along the radial direction; segments 1 and 2
                    // are marked hard.
                    Plat(sx, sz, climbY, g, land, Mathf.Cos(angA), Mathf.Sin(angA), seg >= 1);
                    prevHalf = ga;
                }

                // the crown rim is left open over the last platforms of the spiral
                float angZR = angA;
                float arrival = angZR;
                // Walks back from the last platform while platforms are within 7.5 of the top,
                // leaving arrival at the angle of the earliest such one; if none qualify it stays
                // angZR.
                for (int t = arrTab.Count - 1; t >= 0 && arrTab[t].y >= zH - 7.5f; --t) { arrival = Mathf.Atan2(arrTab[t].z - zcz, arrTab[t].x - zcx); }
                // Atan2 gives [-π, π] while angZR has grown over many turns, so arrival is shifted
                // by whole turns to lie at or below angZR, within one turn of it.
                while (arrival > angZR) { arrival -= 6.2831855f; }
                while (angZR - arrival > 6.2831855f) { arrival += 6.2831855f; }
                // The notch spans from a small margin before the arrival angle to a small margin
                // past the final angle, so crown pieces above the last stretch of the spiral are
                // left out.
                notchA = arrival - 0.12217305f;
                notchB = angZR + 0.15707964f;
                // fkTopArrival is just inside the tower edge at the final angle, at crown height.
                fkTopArrival = new Vector3(zcx + Mathf.Cos(angZR) * (towerR - 0.5f), zH,
                    zcz + Mathf.Sin(angZR) * (towerR - 0.5f));

                // The crown grid runs ±axis cells of 2.5 in each direction.
                int axis = Mathf.CeilToInt(LotHalf);
                Color grass = C("7cc45f"), grass2 = C("74bc58"), stoneE = C("d9b757"), stoneW = C("f8efe0");
                float rBrick = 10.2f, rGrass = 12.6f, rStone = 22.6f;
                for (int dz = -axis; dz <= axis; dz++)
                    for (int dx = -axis; dx <= axis; dx++)
                    {
                        float dxf = dx * 2.5f, dzf = dz * 2.5f;
                        float dist = Mathf.Sqrt(dxf * dxf + dzf * dzf);
                        // Cells past FKCrownR, inside 8.4 (the lake area) or in the notch are
                        // skipped.
                        if (dist > FKCrownR || dist < 8.4f || InNotch(Mathf.Atan2(dzf, dxf), dist)) continue;
                        bool isBrickRing = (dist > rBrick && dist < rGrass) || (dist > rStone);
                        bool isOnSpoke = false;
                        for (int sp = 0; sp < 5; sp++)
                        {
                            float aSp = (90f + sp * 72f) * 0.017453292f;
                            // perp is the distance from the spoke line and along the distance out
                            // along it; for the 90° spoke perp = |dxf| and along = dzf, so only
                            // the dx = 0 column north of centre matches.
                            float perp = Mathf.Abs(-dxf * Mathf.Sin(aSp) + dzf * Mathf.Cos(aSp));
                            float along = dxf * Mathf.Cos(aSp) + dzf * Mathf.Sin(aSp);
                            if (perp < 1.3f && along > 0f) isOnSpoke = true;
                        }
                        // Beyond rStone is the outer stone ring; the brick ring and spokes get the
                        // trim colour; the rest is a grass checker, where (dz + dx) % 2 is -1 for
                        // negative odd sums, still not 0.
                        Color c = (dist > rStone) ? stoneW : (isBrickRing || isOnSpoke) ? stoneE : ((dz + dx) % 2 == 0) ? grass : grass2;
                        Cube(zcx + dxf, zH - 2f, zcz + dzf, 2.5f, 2f, 2.5f, c);
                    }
                // closing step at the arrival point
                Cube(zcx + Mathf.Cos(angZR) * (towerR + 1.6f), zH - ChunkFadeTime, zcz + Mathf.Sin(angZR) * (towerR + 1.6f),
                    1.6f, ChunkFadeTime, 1.6f, gold);
                // crenellations on the rim
                for (int c = 0; c < SG; c++)
                {
                    // Merlons at radius 24.2, spaced by c / ElfGiantCell of a turn; every 8th is
                    // taller, darker and capped with a finial.
                    float ca = c / ElfGiantCell * 6.2831855f;
                    if (InNotch(ca, FKTowerOfs)) continue;
                    float ex = zcx + Mathf.Cos(ca) * 24.2f, ez = zcz + Mathf.Sin(ca) * (24.2f);
                    Cube(ex, zH, ez, 1.6f, c % 8 == 0 ? 1.6f : 0.8f, 1.6f, c % 8 == 0 ? stoneD : stoneW);
                    if (c % 8 == 0) Cube(ex, zH + 1.6f, ez, ChunkFadeTime, ChunkFadeTime, ChunkFadeTime, runeG, false, true);  // cap finial every 8
                }
                // arrival gate
                float waxNEa = angZR + 0.034906585f;            // ~+2° past the arrival angle
                // Radial unit vector at the gate angle.
                float alz = Mathf.Cos(waxNEa), blz = Mathf.Sin(waxNEa);
                // Tangent vector, the radial one turned 90°.
                float shclz = -blz, buclz = alz;
                float gateX = zcx + alz * (towerR + 0.2f), gateZ = zcz + blz * (towerR + 0.2f);
                // Gate posts sit V to either side along the tangent.
                Cube(gateX + shclz * V, zH, gateZ + buclz * V, FallSteep, 5.4f, FallSteep, stoneD);
                Cube(gateX - shclz * V, zH, gateZ - buclz * V, FallSteep, 5.4f, FallSteep, stoneD);
                // The lintel footprint is axis-aligned, so its 6.4 span is spread over x and z by
                // the tangent's components.
                Cube(gateX, zH + 5.4f, gateZ,
                    Mathf.Abs(shclz) * 6.4f + FallSteep, 0.8f,
                    Mathf.Abs(buclz) * 6.4f + FallSteep, gold);
                Cube(gateX, zH + 6.2f, gateZ,
                    ChunkFadeTime, ChunkFadeTime, ChunkFadeTime, runeG, false, true);
                // Basin disc, then the water disc above it.
                Disc(zcx, zH - 3.2f, zcz, 8.6f, 1.8f, C("c4cdd8"), true);   // lake basin
                Disc(zcx, zH - 1.4f, zcz, 8f, 1.1f, C("7af0ff"), false, true);
                // 28 rim blocks on a circle of radius 8.5, alternating colour.
                for (int rim = 0; rim < 28; rim++)       // rim around the lake
                {
                    float ra = rim / 28f * 6.2831855f;
                    Cube(zcx + Mathf.Cos(ra) * 8.5f, zH - 0.4f, zcz + Mathf.Sin(ra) * 8.5f, 1.3f, 0.55f, 1.3f,
                        (rim % 2 == 0) ? stoneW : stone2, true);
                }
                Disc(zcx, zH - 1.4f, zcz, 1.7f, 1.3f, stone2);  // drum
                Cube(zcx, zH - 0.1f, zcz, FallSteep, 3.6f, FallSteep, C("65b0a0"), false, true);  // inner light
                Cube(zcx, zH + 3.5f, zcz, 0.5f, FallSteep, 0.5f, Color.white, false, true);  // sky beam
                // fkLake is the water disc's position at the crown centre.
                fkLake = new Vector3(zcx, zH - 1.4f, zcz);

                // tall oaks on the diagonals
                float oakR = 17f;
                // Oaks at the four diagonals, radius 17, skipped where in the notch; scale grows
                // by 0.08 per oak.
                for (int sp = 0; sp < 4; sp++)
                {
                    float aSp = (45f + sp * 90f) * 0.017453292f;
                    if (!InNotch(aSp, oakR)) TallOak(zcx + Mathf.Cos(aSp) * oakR, zH, zcz + Mathf.Sin(aSp) * oakR, 1.05f + sp * 0.08f,
                                  C("5fb558"), C("8a5d30"));
                }
                // flowers in the grass ring
                for (int fln = 0; fln < 140; fln++)
                {
                    float a = Rv() * 6.2831855f;
                    // Radius falls in the grass ring, from rGrass + ChunkFadeTime to 1.2 short of
                    // rStone + ChunkFadeTime.
                    float rr = rGrass + ChunkFadeTime + Rv() * (rStone - rGrass - 1.2f);
                    float wx = Mathf.Cos(a) * rr, wz = Mathf.Sin(a) * rr;
                    // A flower in the notch consumes two draws, a placed one three.
                    if (!InNotch(a, rr))
                    {
                        int kind = (int)(Rv() * 6f);
                        // Petal colours cycle through FKPetals by index; every third flower passes
                        // another colour instead.
                        Color petal = C(FKPetals[fln % FKPetals.Length]);
                        FlowerOne(zcx + wx, zH, zcz + wz, kind, fln % 3 == 0 ? C("") : petal, C(""),
                            FallSteep, (int)(zcx + wx), (int)(zcz + wz), fln);
                    }
                }

                // shrubs around the outer stone ring
                for (int sp = 0; sp < ElfSpotStoreKeeper; sp++)
                {
                    // Shrubs at 18° + 36°·k, just inside the outer stone ring.
                    float aSp = (sp * 36f + 18f) * 0.017453292f;
                    float br = rStone - 1.6f;
                    if (InNotch(aSp, br)) continue;
                    float gx = zcx + Mathf.Cos(aSp) * br, gz = zcz + Mathf.Sin(aSp) * br;
                    // Seeds come from the integer tower centre ± sp; odd sp passes null as the
                    // second colour.
                    ShrubVar(gx, zH, gz, 1.1f, C("49ad45"), (int) zcx + sp, (int) zcz - sp,
                        sp % 2 != 0 ? (Color?)null : C("ccac7c"), false);
                }
            }
            finally { cubeBottoms = false; }

            // return stone with a signpost beside it
            fkReturnStone = new Vector3(fcx - 42f, GY, fcz + FKCastleH + 16f);
            Cube(fkReturnStone.x, GY, fkReturnStone.z, 1.8f, 0.5f, 1.8f, C("a8a090"), true);
            Cube(fkReturnStone.x, GY + 0.5f, fkReturnStone.z, 1f, V, 1f, C("ffa000"), true);
            Cube(fkReturnStone.x, GY + 3.1f, fkReturnStone.z, 0.7f, 0.7f, 0.7f, C("8af0ff"), false, true);
            Cube(fcx - 44f, GY, fcz + FKCastleH + 12f, 0.3f, 2f, 0.3f, C("7a614a"), true);
            Cube(fcx - 44f, GY + 1.6f, fcz + FKCastleH + 12f, 0.25f, 1f, 1.8f, C("8a6040"), true);
        }
    }
}
