/*
 * Scatters decorative geometry, lights and particles through the cave's halls, corridors and wall
 * faces. The hall passes (cracks, lights, air) each take one room, its region index and its Reg.
 * DecorCorridor walks a corridor's point list. WallFaces scans the grid for wall cells beside
 * floor and hands each to LedgeTop or WallDecor, which may in turn call WallCrystal, Banner or
 * Gibbet. All of them read the shared grid arrays (kind, reg, mark, fDist, wDist, ledge) and the
 * arena list, and draw from a region's random streams in a fixed order, so adding or reordering
 * draws shifts every later placement in that region.
 */
using UnityEngine;

namespace SelvaNex
{
    using static CaveKit;

    public partial class WorldMode : MonoBehaviour
    {
        private sealed partial class CGen
        {
            // índice da célula (x, z) na grade da caverna: o mesmo de CI
            static int I(int x, int z) => CI(x, z);

            /// <summary>
            /// Lays cracks in one hall in three passes: random fissures over the hall disc,
            /// cross-cracks along the hall's path, and a radial burst around each arena whose cell
            /// belongs to region hi.
            /// </summary>
            void HallCracks(CRoom h, int hi, Reg g)
            {
                System.Random r = g.rd;
                // The base count is 3 for the start hall, 6 for side halls and 9 otherwise, plus
                // 10 per unit of g.k. For example, a side hall with k = 0.3 gets round(6 + 3) = 9
                // attempts. Attempts that land off the floor are dropped, not retried.
                int fissures = Mathf.RoundToInt((h.start ? 3 : h.side ? 6 : 9) + g.k * 10);
                for (int i = 0; i < fissures; i++)
                {
                    float ang = F(r) * Mathf.PI * 2f;
                    // The square root of a uniform draw spreads points evenly by area over the
                    // disc instead of bunching them at the centre. The 0.95 factor keeps them just
                    // inside the radius.
                    float dist = Mathf.Sqrt(F(r)) * h.r * 0.95f;
                    Vector3 p = h.c + Dir(ang) * dist;
                    if (!FloorAt(p)) continue;
                    FloorCrack(g, p, F(r) * 6.28f, 8f + F(r) * 8f + g.k * 6f, GlBallR + F(r) * 0.14f, 0);
                }
                // Samples every sixth path point from index 6 and stops 3 short of the end, so i -
                // 1 and i + 1 stay valid for the tangent.
                for (int i = 6; i < h.path.Count - 3; i += 6)
                {
                    // A point is kept only when the draw is at most NarrIn + 0.4·k, so a higher k
                    // gives more cross-cracks.
                    if (F(r) > NarrIn + 0.4f * g.k) continue;
                    Vector3 t = Fl(h.path[i + 1] - h.path[i - 1]);
                    // perp is the tangent's heading turned a quarter turn, so the crack runs
                    // across the path. Its origin is shifted up to 3 units to either side.
                    float perp = Mathf.Atan2(t.z, t.x) + Mathf.PI / 2f;
                    Vector3 p = h.path[i] + Dir(perp) * ((F(r) - 0.5f) * 6f);
                    FloorCrack(g, p, perp + (F(r) - 0.5f) * 0.6f, 5f + F(r) * 7f, HouseFloorY, 0);
                    // Half the time a second crack runs the opposite way from the same point,
                    // extending the line across the path.
                    if (F(r) < 0.5f) FloorCrack(g, p, perp + Mathf.PI + (F(r) - 0.5f) * 0.6f, 4f + F(r) * 5f, NarrOut, 1);
                }
                foreach (Vector3 c2 in arenas)
                {
                    // Only arenas whose centre cell lies in this hall's region are decorated.
                    // Centres off the grid give a negative index and are skipped.
                    int cell = IdxAt(c2); if (cell < 0 || reg[cell] != hi) continue;
                    int nr = 5 + r.Next(3);
                    // Places 5 to 7 radial cracks spaced evenly round the arena, each jittered by
                    // up to half a slot. For example, nr = 6, i = 2 and a draw of 0.4 give an
                    // angle of 2.2/6 of a full turn.
                    for (int i = 0; i < nr; i++) FloorCrack(g, c2, (i + F(r) * 0.5f) / nr * Mathf.PI * 2f, 7f + F(r) * 7f, 0.44f, 0, 1.15f);
                    for (int i = 0; i < 3; i++) CeilCrack(g, c2, F(r) * 6.28f, 6f + F(r) * 6f, 0.4f, 0);
                    for (int i = 0; i < 2; i++)
                    {
                        // Two crystal clusters are tried on a ring 9 to 10.5 units out. Each is
                        // placed only on a kind 1 cell with mark bit 0 clear, at that cell's floor
                        // height.
                        Vector3 p = c2 + Dir(F(r) * 6.28f) * (9f + F(r) * 1.5f);
                        int cc = IdxAt(p);
                        if (cc >= 0 && kind[cc] == 1 && (mark[cc] & 1) == 0)
                            VoidCrystalCluster(g.s, new Vector3(p.x, FloorYAt(cc), p.z), 0.6f + F(r) * 0.4f, r);
                    }
                }
                // Side halls also get four ceiling cracks within 0.6 of the radius.
                if (h.side) for (int i = 0; i < 4; i++) CeilCrack(g, h.c + Dir(F(r) * 6.28f) * (F(r) * h.r * 0.6f), F(r) * 6.28f, 8f + F(r) * 8f, 0.4f, 0);
            }
            /// <summary>
            /// Lights one hall: one overhead light at the centre, then a few spoke fixtures near
            /// the hall's edge, then one light per arena in region hi.
            /// </summary>
            void HallLights(CRoom h, int hi, Reg g)
            {
                Pal P = g.pal; System.Random r = g.rd; Sink s = g.s;
                float ceil = CeilAt(h.c);
                Color tint = Color.Lerp(Color.Lerp(P.accent, P.torch, 0.35f), new Color(RollTime, 0.55f, 1f), 0.35f);
                // The overhead light sits 2 below the ceiling over the centre, but no more than 11
                // (side halls) or 15 units above Y. Start halls get the higher 0.9 intensity.
                if (h.side)
                    AddLight(new Vector3(h.c.x, Y + Mathf.Min(ceil - 2f, 11f), h.c.z), new Color(0.55f, 0.35f, RiftClose), h.r * 1.3f, 0.35f, 0);
                else AddLight(new Vector3(h.c.x, Y + Mathf.Min(ceil - 2f, 15f), h.c.z), tint, h.r * 1.5f, h.start ? 0.9f : 0.6f, 0);
                // Spoke count is 2 for start and side halls and 4 or 5 for other halls.
                int nb = h.start ? 2 : h.side ? 2 : 4 + r.Next(2);
                for (int i = 0; i < nb; i++)
                {
                    // Spokes are spread evenly round the circle with up to half a slot of jitter.
                    Vector3 d = Dir((i + F(r) * 0.5f) / nb * Mathf.PI * 2f);
                    int last = -1; Vector3 lp = h.c;
                    // Walks outward from half the radius to 1.3 radii in 1.5-unit steps, keeping
                    // the last kind 1 cell. It stops at the first off-grid or non-kind-1 cell, or
                    // right after taking a cell with fDist 3 or less. For example, r = 10 tests at
                    // most 5, 6.5 … 12.5, six points.
                    for (float dist = h.r * 0.5f; dist < h.r * 1.3f; dist += 1.5f)
                    {
                        Vector3 p = h.c + d * dist;
                        int cell = IdxAt(p); if (cell < 0 || kind[cell] != 1) break;
                        last = cell; lp = p;
                        if (fDist[cell] <= 3) break;
                    }
                    // The spoke is dropped if the walk found no cell, the cell has mark bit 0 set,
                    // or the spot is within 10 of an arena, 6 of the hall path or 6 of a keep.
                    if (last < 0 || (mark[last] & 1) != 0 || NearArena(lp, 10f) || PathDist(h, lp) < 6f || NearKeep(lp, 6f)) continue;
                    lp.y = FloorYAt(last);
                    float rr = F(r);
                    // The fixture is chosen in priority order: volcano pools, then braziers, then
                    // mushrooms, with void crystals as the fallback. Each adds its own light.
                    if (g.th == Theme.Volcano)
                    {
                        Pool(s, lp, 1.6f, 1.3f, P, g.th, r);
                        AddLight(lp + Vector3.up * StageH, CHex("ff8a3a"), AltarTopR, 1.2f, 1);
                    }
                    else if (P.braziers)
                    {
                        // The light goes at the position Brazier returns rather than at the floor
                        // spot.
                        Vector3 bp = Brazier(s, lp, P, rr);
                        AddLight(bp, P.torch, GalHoldZ1, 1.25f, (byte)(F(r) < NarrOut ? 2 : 1));
                    }
                    else if (P.mushrooms)
                    {
                        GlowMushroom(s, lp, NormDmg + rr * 0.4f, P, true, rr, r);
                        AddLight(lp + Vector3.up * 2.4f, Color.Lerp(P.glowA, Color.white, 0.2f), FarCell, 1.05f, 4);
                    }
                    else
                    {
                        VoidCrystalCluster(s, lp, NormDmg, r);
                        AddLight(lp + Vector3.up * RuneTrigger, Color.Lerp(CorruptPurple, P.crystalCore, NarrOut), FarCell, NormDmg, 4);
                    }
                }
                // Each arena light is offset 2 on x and 1.5 on z from the arena centre, at height
                // Y + GalHoldY.
                foreach (Vector3 c in arenas) { int cell = IdxAt(c); if (cell >= 0 && reg[cell] == hi) AddLight(new Vector3(c.x + 2f, Y + GalHoldY, c.z + 1.5f), CorruptPurple, 15f, 1.3f, 3); }
            }
            /// <summary>
            /// Fills one hall with particles: motes, corrupt glows, mist over side halls or lobes,
            /// and eyes at the edge of side halls.
            /// </summary>
            void HallAir(CRoom h, Reg g)
            {
                // The mote loop's draw count scales with s.particles and is taken from g.rp, not
                // g.rd.
                Sink s = g.s; System.Random r = g.rp;
                Motes(s, h.c, h.r * 0.9f, Y, g.th, g.pal, r);
                // For example, radius 20 with particles 1 gives 10 glows; particles 0 gives none.
                int motes = Mathf.RoundToInt(h.r * 0.5f * s.particles);
                for (int i = 0; i < motes; i++)
                {
                    // Uses the same area-even disc spread, with heights 0.6 to 5.6 above Y.
                    Vector3 p = h.c + Dir(F(r) * 6.28f) * (Mathf.Sqrt(F(r)) * h.r * 0.9f);
                    s.Glow(new Vector3(p.x, Y + 0.6f + F(r) * 5f, p.z), A(CorruptPurple, NarrIn), 0.09f, 1, 1f + F(r) * 1.5f, F(r));
                }
                if (h.side) Mist(g, h.c, h.r * 0.8f, PEmber);
                // Each lobe is read as x and z for its centre, y as a flag (only values below 0.5
                // qualify) and w as a radius. A qualifying lobe gets mist half the time, at 0.6 of
                // w.
                foreach (Vector4 b in h.lobes) if (b.y < 0.5f && F(r) < 0.5f) Mist(g, new Vector3(b.x, 0f, b.z), b.w * 0.6f, 6);
                if (h.side)
                    for (int i = 0; i < 2; i++)
                    {
                        Vector3 p, d;
                        // Places up to two pairs of eyes; a failed EdgeSpot simply skips that
                        // pair.
                        if (EdgeSpot(h, g.rd, out p, out d)) Eyes(g, p, 1f + F(g.rd) * 1.4f);
                    }
            }
            /// <summary>
            /// Decorates one corridor point by point: every fourth point gets floor dressing, and
            /// at spaced distances a light or torch is tried.
            /// </summary>
            void DecorCorridor(int ci)
            {
                // Corridor regions follow the room regions in regs, so corridor ci uses entry
                // rooms.Count + ci.
                Cor c = cors[ci]; Reg g = regs[rooms.Count + ci]; Sink s = g.s; System.Random r = g.rd; Pal P = g.pal;
                // tacc is the horizontal distance walked so far. The first light spot comes after
                // 10 to 20 units.
                float tacc = 0f, nextPost = 10f + F(r) * 10f;
                // Starting at 2 and ending 2 short of the end skips the corridor ends and keeps i
                // - 1 and i + 1 valid.
                for (int i = 2; i < c.pts.Count - 2; i++)
                {
                    tacc += Fl(c.pts[i] - c.pts[i - 1]).magnitude;
                    Vector3 p = c.pts[i];
                    // nrm is the flattened tangent turned a quarter turn in the XZ plane, pointing
                    // across the corridor. wid is the corridor radius at this point.
                    Vector3 tan = Fl(c.pts[i + 1] - c.pts[i - 1]).normalized, nrm = new Vector3(-tan.z, 0f, tan.x);
                    float wid = c.rad[i];
                    if (i % 4 == 0)
                    {
                        float perp = Mathf.Atan2(nrm.z, nrm.x);
                        // Void passages always get a cross-crack here; other corridors get one
                        // only with chance AltarStepRise + 0.4·k.
                        if (c.voidPass || F(r) < AltarStepRise + g.k * 0.4f)
                            FloorCrack(g, p, perp + (F(r) - 0.5f) * 0.8f, (c.voidPass ? 6f : 4f) + F(r) * 5f, 0.38f, 0);
                        if (c.voidPass && F(r) < 0.4f)
                        {
                            // Crystals go 2.5 inside a wall chosen by coin flip, and only when
                            // that spot is a kind 1 cell.
                            Vector3 cp = p + nrm * ((F(r) < 0.5f ? 1f : -1f) * (wid - 2.5f));
                            int cc = IdxAt(cp);
                            if (cc >= 0 && kind[cc] == 1)
                                VoidCrystalCluster(s, new Vector3(cp.x, FloorYAt(cc), cp.z), RollTime, r);
                        }
                        if (c.voidPass && F(r) < 0.12f)
                            FloatingRock(g, p + nrm * ((F(r) - 0.5f) * wid), 5.5f + F(r) * 3f);
                        if (c.side || c.voidPass)
                            if (F(r) < 0.07f)
                            {
                                Vector3 ap = p + nrm * ((F(r) < 0.5f ? 1f : -1f) * (wid - 1.6f));
                                if (FloorAt(ap)) Eyes(g, ap, 1f + F(r) * 1.2f);
                            }
                        if (c.voidPass || c.side) Mist(g, p, wid * RollTime, 2);
                        // Bones or rubble go 1.2 inside a random wall whenever that spot is kind
                        // 1. The NarrOut draw chooses between them.
                        Vector3 bp = p + nrm * ((F(r) < 0.5f ? 1f : -1f) * (wid - 1.2f));
                        int bcell = IdxAt(bp);
                        if (bcell >= 0 && kind[bcell] == 1)
                        {
                            Vector3 bf = new Vector3(bp.x, FloorYAt(bcell), bp.z);
                            if (F(r) < NarrOut) Bones(s, bf, P, r);
                            else Rubble(g, bf);
                        }
                    }
                    // After each light spot the next one is set 30 to 40 units further along. A
                    // failed roll still advances it, so gaps can be wider.
                    if (tacc >= nextPost)
                    {
                        nextPost = tacc + 30f + F(r) * 10f;
                        float rr = F(r);
                        if (c.side)
                        {
                            if (rr < 0.5f) AddLight(new Vector3(p.x, Y + 3f, p.z), new Color(0.6f, 0.4f, 0.9f), 12f, RollTime, 2);
                        }
                        else if (c.voidPass)
                        {
                            if (rr < 0.75f) AddLight(new Vector3(p.x, Y + 3.2f, p.z), CorruptPurple, TunnelCeil, 0.9f, 3);
                        }
                        else if (rr < 0.65f)
                        {
                            // Main corridors try a wall torch 0.6 inside a random side 65% of the
                            // time, with its light GainLife above the floor.
                            Vector3 tp = p + nrm * ((F(r) < 0.5f ? 1f : -1f) * (wid - 0.6f));
                            int tcell = IdxAt(tp);
                            if (tcell >= 0 && kind[tcell] == 1)
                            {
                                Vector3 tf = new Vector3(tp.x, FloorYAt(tcell), tp.z);
                                Torch(s, new Vector3(tf.x, tf.y + 2.1f, tf.z), 0f, P, F(r), false);
                                AddLight(new Vector3(tf.x, tf.y + GainLife, tf.z), P.torch, TunnelCeil, 1f, (byte)(F(r) < 0.35f ? 2 : 1));
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Builds a hovering rock: a block of size w = 0.6 to 1.4 whose bottom is h above Y but
            /// capped at 1.2 below cut, a smaller block offset 0.2 on x hanging w/2 below it, a
            /// crystal under that, and a glow at the main block's base.
            /// </summary>
            void FloatingRock(Reg g, Vector3 p, float h)
            {
                Sink s = g.s; System.Random r = g.rd;
                float w = 0.6f + F(r) * 0.8f;
                float top = Mathf.Min(Y + h, cut - 1.2f);
                s.Post(p.x, p.z, w, w * 0.8f, top, top + w * 0.9f, Prop(CHex("24163a")));
                s.Post(p.x + 0.2f, p.z, w * 0.6f, w * 0.5f, top - w * 0.5f, top, Prop(CHex("1a1028")));
                Vector3 cp = new Vector3(p.x, top - w * 0.5f - 0.6f, p.z);
                Crystal(s, cp, 0.6f, 0.12f, CHex("7a2ad8"), CHex("e0a8ff"), 0f, 0f, F(r));
                s.Glow(new Vector3(p.x, top, p.z), A(CorruptPurple, 0.18f), RuneTrigger, 0, 0f, F(r));
            }
            /// <summary>
            /// Scans the grid for wall cells one step from open floor and decorates each from the
            /// region of the floor cell it faces.
            /// </summary>
            void WallFaces()
            {
                // The 2-cell margin keeps the ±1 neighbour lookups within indices 1 to 638.
                for (int z = 2; z < 638; z++)
                {
                    for (int x = 2; x < 638; x++)
                    {
                        int i = I(x, z);
                        if (kind[i] != 0 || wDist[i] != 1) continue;
                        int fx = 0, fz = 0;
                        // The first kind 1 neighbour in the order +x, -x, +z, -z sets the facing
                        // (fx, fz). A cell with none is skipped, and a corner uses only the first
                        // match.
                        if (kind[I(x + 1, z)] == 1) fx = 1; else if (kind[I(x - 1, z)] == 1) fx = -1;
                        else if (kind[I(x, z + 1)] == 1) fz = 1; else if (kind[I(x, z - 1)] == 1) fz = -1; else continue;
                        // The region comes from the floor cell faced, not from the wall cell.
                        // Indices outside regs are skipped.
                        int fi = I(x + fx, z + fz), ri = reg[fi];
                        if (ri < 0 || ri >= regs.Count) continue;
                        Reg g = regs[ri];
                        // Ledge cells get only LedgeTop, with no wall decor or veins.
                        if (ledge[i] > 0) { LedgeTop(g, x, z); continue; }
                        WallDecor(g, x, z, fx, fz);
                        System.Random r = g.rd;
                        Vector3 ww = W(x, z);
                        // Vein chance is 0.016 + 0.05·k, plus 0.08 within 22 of an arena, plus
                        // 0.05 in the void biome, plus 0.15 inside CorruptDonutOuter of the heart
                        // when one exists. For example, k = 0.5 near an arena and away from the
                        // heart gives 0.121.
                        float cb = 0.016f + 0.05f * g.k + (NearArena(ww, 22f) ? 0.08f : 0f) + (g.bio == CVoid ? 0.05f : 0f);
                        float ca = hasHeart && Fl(ww - heart).magnitude < CorruptDonutOuter ? 0.15f : 0f;
                        float cw = cb + ca;
                        if (F(r) < cw)
                        {
                            float fyy = FloorYAt(fi);
                            float off = (F(r) - 0.5f) * 1.4f;
                            WallVein(g, x, z, fx, fz, off, fyy, 3f + F(r) * 6f + g.k * 4f, 0.32f, 0, Bright(r, 1f + g.k * NarrOut), Burnt(r));
                            // The paired floor crack starts 1.3 out from the wall centre, shifted
                            // sideways by the same off as the vein, and points away from the wall.
                            Vector3 pp = W(x, z) + new Vector3(fx, 0f, fz) * 1.3f + new Vector3(Mathf.Abs(fz), 0f, Mathf.Abs(fx)) * off;
                            FloorCrack(g, pp, Mathf.Atan2(fz, fx) + (F(r) - 0.5f) * 0.8f, 3f + F(r) * 4f, 0.32f, 1);
                        }
                    }
                }
            }
            /// <summary>
            /// Puts at most one item on a ledge top at Y + half the ledge value; for example, ledge
            /// 4 gives Y + 2. A single draw rr is tested against thresholds in turn, and the first
            /// match returns.
            /// </summary>
            void LedgeTop(Reg g, int x, int z)
            {
                Sink s = g.s; System.Random r = g.rd; Pal P = g.pal;
                float rr = F(r);
                Vector3 ww = W(x, z); float top = Y + ledge[I(x, z)] * 0.5f;
                // Moss also needs the palette's mossAmt above 0.15. If that fails, the same rr
                // moves on to the later tests.
                if (rr < AltarStepRise && P.mossAmt > 0.15f)
                {
                    s.Post(ww.x, ww.z, 0.9f, 0.9f, top, top + 0.05f, Prop(Color.Lerp(P.moss, P.mossB, F(r))));
                    return;
                }
                if (rr < 0.33f && g.th == Theme.Desert)
                {
                    s.Post(ww.x, ww.z, 0.95f, 0.95f, top, top + 0.12f, Prop(P.moss));
                    return;
                }
                if (rr < GlBallR) { VoidCrystalCluster(s, new Vector3(ww.x, top, ww.z), 0.5f, r); return; }
                if (rr < 0.4f) Candles(s, new Vector3(ww.x, top, ww.z), P, r);
            }
            /// <summary>
            /// Dresses one wall face. bn points from the wall toward the floor and tt runs along
            /// the wall. cen is 1 unit out from the wall cell, and pb is a floor point a further
            /// NarrIn out with a sideways offset of up to 0.7.
            /// </summary>
            void WallDecor(Reg g, int x, int z, int fx, int fz)
            {
                Sink s = g.s; Pal P = g.pal; System.Random r = g.rd; Theme th = g.th;
                int ni = I(x + fx, z + fz);
                float fy = FloorYAt(ni);
                Vector3 ww = W(x, z);
                Vector3 bn = new Vector3(fx, 0f, fz), tt = new Vector3(Mathf.Abs(fz), 0f, Mathf.Abs(fx));
                Vector3 cen = ww + bn * 1f;
                float off = (F(r) - 0.5f) * 1.4f;
                Vector3 pb = new Vector3(cen.x, fy, cen.z) + bn * NarrIn + tt * off;
                // Uses four independent draws: v picks rare features, v2 floor dressing, v3 high
                // or hanging items, and v4 sizes and variants.
                float v = F(r), v2 = F(r), v3 = F(r), v4 = F(r);
                // The override's chance depends on GfxPrefs.LightPreset; with it off, it fires a
                // quarter of the time. The value 0.9 lies above the Desert and Ruins low floor
                // thresholds and below their urn, candle and bones thresholds, so those themes
                // place no floor item for such a cell.
                if (F(r) > (GfxPrefs.LightPreset ? NarrIn : 0.75f)) v2 = 0.9f;
                float K = CaveVegK;
                bool inHall = g.hall >= 0;
                // houseHall means a hall that is neither start nor side. Banners need such a hall
                // or the start room; gibbets need any hall.
                bool houseHall = inHall && !rooms[g.hall].start && !rooms[g.hall].side;
                bool startRoomDeco = inHall && rooms[g.hall].start;
                // Rare features are checked in order: wall crystal at the low end of v, banner
                // above 0.993, gibbet in (0.988, 0.993]. The theme switch below runs whatever v
                // was.
                if (v < 0.012f + 0.022f * g.k + (g.bio == CVoid ? 0.02f : 0f)) { WallCrystal(g, cen, bn, tt, off, fy + 1.2f + F(r) * 4.5f); }
                else if ((houseHall || startRoomDeco) && v > 0.993f)
                {
                    Banner(g, cen, bn, tt, off, fy);
                }
                else if (inHall && v > 0.988f && v <= 0.993f)
                {
                    Gibbet(g, cen, bn, tt, off, fy);
                }
                // Each theme reads v2 for floor items and v3 for hanging or high items. Several
                // themes scale their thresholds by K.
                switch (th)
                {
                    case Theme.Forest:
                    case Theme.Jungle:
                        if (v2 < 0.4f * K) MossPatch(s, pb, RollTime, P, r);
                        else if (P.ferns && v2 < 0.6f * K) Fern(s, pb, 0.8f + v4 * 0.6f, P, r);
                        else if (P.mushrooms && v2 < 0.68f * K) MushroomCluster(s, pb, 0.4f, 2 + r.Next(2), P, r);
                        // Drapes hang from AltarStepRise below cut. Forest drapes use the root
                        // colour when v4 < 0.5, and leaf colour otherwise.
                        if (v3 < (th == Theme.Jungle ? 0.22f : 0.14f) * K) Drape(g, new Vector3(cen.x, cut - AltarStepRise, cen.z) + bn * 0.22f + tt * off, 2f + v4 * 4f, th == Theme.Forest && v4 < 0.5f ? P.root : P.leaf, P.leafB);
                        else if (th == Theme.Forest && v3 > 0.986f) RootBurst(g, cen, bn, tt, off, fy); break;
                    case Theme.Swamp:
                        if (v2 < NarrIn * K) MossPatch(s, pb, 0.8f, P, r); else if (v2 < 0.6f) MushroomCluster(s, pb, NarrIn, 2 + r.Next(2), P, r);
                        if (v3 < 0.2f * K) Drape(g, new Vector3(cen.x, cut - AltarStepRise, cen.z) + bn * 0.22f + tt * off, 2f + v4 * 5f, P.moss, P.mossB);
                        else if (v3 > 0.96f) ShelfFungus(g, cen, bn, tt, off, fy); break;
                    case Theme.Desert:
                        // Places two stacked low slabs, the upper one narrower and set back toward
                        // the wall by NarrOut.
                        if (v2 < 0.4f) { Color mc = Prop(Color.Lerp(P.moss, P.mossB, v4)); s.Post(pb.x - bn.x * 0.1f, pb.z - bn.z * 0.1f, 0.5f + tt.x * 0.5f, 0.5f + tt.z * 0.5f, fy, fy + 0.12f, mc); s.Post(pb.x - bn.x * NarrOut, pb.z - bn.z * NarrOut, NarrOut + tt.x * 0.4f, NarrOut + tt.z * 0.4f, fy + 0.12f, fy + 0.22f, mc); }
                        else if (v2 > 0.96f) Urn(s, pb + bn * 0.1f, 0.8f + v4 * 0.6f, P, r);
                        if (v3 > 0.985f) Torch(s, new Vector3(cen.x, fy + 1.9f, cen.z) + bn * AltarStepRise + tt * off, 0f, P, v4); break;
                    case Theme.Ruins:
                        if (v2 < 0.22f) Rubble(g, pb); else if (v2 > 0.97f) Candles(s, pb, P, r); else if (v2 > 0.94f) Bones(s, pb + bn * 0.4f, P, r);
                        if (v3 < 0.1f * K) MossPatch(s, pb, 0.5f, P, r, false);
                        else if (v3 > 0.986f) Torch(s, new Vector3(cen.x, fy + 2f, cen.z) + bn * AltarStepRise + tt * off, 0f, P, v4);
                        break;
                    case Theme.Ice:
                        if (v2 < NarrOut) s.Post(pb.x, pb.z, 0.5f + v4 * 0.6f, 0.4f, fy, fy + 0.05f + v4 * 0.08f, Prop(P.mossB));
                        if (v3 < 0.16f) Icicle(g, new Vector3(cen.x, cut - 0.2f, cen.z) + bn * NarrOut + tt * off, 1f + v4 * 2.5f, 0.2f + v4 * 0.15f);
                        else if (v3 > 0.95f) IceSlab(g, cen, bn, tt, off, fy); break;
                    case Theme.Volcano:
                        if (v2 < 0.07f) { s.Post(pb.x, pb.z, 0.18f, 0.18f, fy, fy + 0.08f, P.glowA, true); s.Glow(pb + Vector3.up * 0.2f, A(P.glowA, NarrOut), 1.4f, 3, 0f, v4); }
                        else if (v2 < NarrOut) s.Post(pb.x, pb.z, 0.5f, 0.4f, fy, fy + 0.04f, Prop(P.moss));
                        // Lava falls appear only in hall regions.
                        if (v3 > 0.992f && inHall) LavaFall(g, cen, bn, tt, off, fy); break;
                    case Theme.Crystal:
                        if (v2 < 0.18f) Crystal(s, pb, 0.6f + v4 * 1.6f, 0.15f + v4 * 0.12f, P.crystal, P.crystalCore, fx * NarrOut, fz * NarrOut, v4);
                        // The Crystal theme may add a wall crystal 2 to 7 above the floor when v3
                        // < 0.05.
                        if (v3 < 0.05f) { WallCrystal(g, cen, bn, tt, off, fy + 2f + v4 * 5f); return; } break;
                    default:
                        // Themes without a case of their own use void crystals and dark posts in
                        // the void biome, and generic moss, mushrooms and drapes elsewhere.
                        if (g.bio == CVoid)
                        {
                            if (v2 < 0.06f) VoidCrystalCluster(s, pb, NarrIn + v4 * NarrOut, r);
                            else if (v2 < 0.16f) s.Post(pb.x, pb.z, 0.35f, NarrOut, fy, fy + AltarStepRise + v4 * NarrOut, Prop(CHex("1a1028")));
                        }
                        else
                        {
                            if (v2 < 0.4f * K) MossPatch(s, pb, RollTime, P, r);
                            else if (P.mushrooms && v2 < 0.5f * K) MushroomCluster(s, pb, 0.4f, 2, P, r);
                            if (v3 < 0.08f * K) Drape(g, new Vector3(cen.x, cut - AltarStepRise, cen.z) + bn * 0.22f + tt * off, 1.5f + v4 * 3f, P.root, P.moss);
                        } break;
                }
            }
            /// <summary>
            /// Grows 1 to 3 crystal shards out of a wall face near height y. Each shard is four
            /// boxes stepping outward along n, rising by slope and tapering, with a glow at its
            /// tip; one softer glow marks the base.
            /// </summary>
            void WallCrystal(Reg g, Vector3 face, Vector3 n, Vector3 al, float side, float y)
            {
                Sink s = g.s; System.Random r = g.rd;
                Vector3 b = new Vector3(face.x, 0f, face.z) + al * side;
                int sh = 1 + r.Next(3);
                for (int c = 0; c < sh; c++)
                {
                    float ln = NormDmg + F(r) * 1.6f, rr = 0.26f + F(r) * 0.14f, slope = NarrOut + F(r) * NarrIn;
                    float av = (F(r) - 0.5f) * 0.9f, ay = y + (F(r) - 0.5f) * 0.8f;
                    for (int i = 0; i < 4; i++)
                    {
                        // Segment i sits at fraction t = i/4 of the length ln, its radius shrinks
                        // by t·RollTime of rr, and its centre rises slope·ln·t. For example, ln =
                        // 2, slope 0.5 and i = 2 give a rise of 0.5.
                        float t = i / 4f, rad = rr * (1f - t * RollTime);
                        Vector3 p = b + n * (0.15f + ln * t) + al * av;
                        float cy = ay + slope * ln * t;
                        // The first and last segments get their own colours, and the final flag is
                        // set on the outer two segments.
                        Color c0 = i == 3 ? CHex("f0c8ff") : i == 0 ? CHex("5a1aa0") : CHex("7a2ad8");
                        FBox(s, s.deco, p, n, ln / 4f * 0.55f, rad, cy - rad, cy + rad, c0, i >= 2);
                    }
                    Vector3 tip = b + n * (0.15f + ln) + al * av;
                    s.Glow(new Vector3(tip.x, ay + slope * ln, tip.z), A(CorruptPurple, 0.35f), 0.8f + ln * 0.4f, 0, 0f, F(r));
                }
                s.Glow(new Vector3(b.x, y, b.z) + n * 0.6f, A(CorruptPurple, 0.12f), GainLife, 0, 0f, F(r));
            }
            /// <summary>
            /// Hangs a banner on the wall: an iron rod with capped ends, three cloth strips built
            /// from stacked segments, a trim band, an emblem and a glow.
            /// </summary>
            void Banner(Reg g, Vector3 face, Vector3 n, Vector3 al, float side, float fy)
            {
                Sink s = g.s; System.Random r = g.rd;
                Vector3 b = new Vector3(face.x, 0f, face.z) + n * 0.08f + al * (side * 0.4f);
                // The top is 8.6 above the floor but at least 0.6 under cut. The bottom is 4.2 to
                // 5.4 lower.
                float bt = Mathf.Min(cut - 0.6f, fy + 8.6f);
                float bb = bt - (4.2f + F(r) * 1.2f);
                Color iron = Prop(CHex("2a2630")), purple = CHex("c27aff");
                FBox(s, s.deco, b + n * 0.06f, n, 0.06f, 1.35f, bt, bt + 0.12f, iron);
                FBox(s, s.deco, b + n * 0.06f + al * 1.38f, n, 0.07f, 0.07f, bt - 0.04f, bt + 0.18f, purple, true);
                FBox(s, s.deco, b + n * 0.06f - al * 1.38f, n, 0.07f, 0.07f, bt - 0.04f, bt + 0.18f, purple, true);
                Color cy = CHex("2a0f3a"), cm = CHex("3a1652"), trim = CHex("6a4a2a");
                for (int c = -1; c <= 1; c++)
                {
                    // The three strips sit side by side, each 0.42 half-width at a spacing of
                    // 0.42. The middle one hangs 0.4 lower, and each gets its own ragged bottom.
                    float top = bb + F(r) * RollTime + (c == 0 ? -0.4f : 0f), yy = bt;
                    int seg = 0;
                    // Segments of height NormDmg are stacked down from bt, with the last one cut
                    // short at top. Colours alternate, and shade rises from 0.08 at the rod to 0.5
                    // at the bottom; the 0.1 floor guards against a zero span.
                    while (yy > top)
                    {
                        float ny = Mathf.Max(top, yy - NormDmg);
                        float shade = Mathf.Lerp(0.08f, 0.5f, (bt - yy) / Mathf.Max(0.1f, bt - top));
                        FBox(s, s.deco, b + al * (c * 0.42f), n, 0.04f, 0.42f, ny, yy, Sway(seg % 2 == 0 ? cy : cm, shade));
                        yy = ny; seg++;
                    }
                }
                FBox(s, s.deco, b + n * 0.03f, n, 0.03f, 1.28f, bt - 0.32f, bt - 0.18f, Prop(trim));
                // The emblem is centred 1.6 below the rod: a crossbar, an upright, two side posts
                // and a point below.
                float rung = bt - 1.6f;
                Vector3 rp = b + n * 0.06f;
                Color masc = Mul(purple, 1f);
                FBox(s, s.deco, rp, n, 0.03f, 0.5f, rung, rung + 0.14f, masc, true);
                FBox(s, s.deco, rp, n, 0.03f, 0.08f, rung + 0.14f, rung + 0.6f, masc, true);
                FBox(s, s.deco, rp + al * 0.38f, n, 0.03f, 0.07f, rung + 0.14f, rung + NarrIn, masc, true);
                FBox(s, s.deco, rp - al * 0.38f, n, 0.03f, 0.07f, rung + 0.14f, rung + NarrIn, masc, true);
                FBox(s, s.deco, rp, n, 0.03f, 0.12f, rung - 0.55f, rung - NarrOut, CHex("e0a8ff"), true);
                s.Glow(new Vector3(rp.x, rung + 0.1f, rp.z) + n * NarrOut, A(CorruptPurple, 0.22f), StageH, 0, 0f, F(r));
            }
            /// <summary>
            /// Hangs a cage from the wall. It has an arm reaching out from the wall with a brace
            /// under it, a three-link chain at 2.05 out, and a cage of two plates 1.4 apart joined
            /// by corner and middle bars, with bones on its floor.
            /// </summary>
            void Gibbet(Reg g, Vector3 face, Vector3 n, Vector3 al, float side, float fy)
            {
                Sink s = g.s; System.Random r = g.rd; Pal P = g.pal;
                Color iron = Prop(CHex("2a2630"));
                Vector3 b = new Vector3(face.x, 0f, face.z) + al * side;
                // The arm sits 7.4 above the floor but at least 1.2 below cut.
                float bt = Mathf.Min(cut - 1.2f, fy + 7.4f);
                FBox(s, s.deco, b + n * NormDmg, n, NormDmg, 0.12f, bt, bt + 0.22f, iron);
                FBox(s, s.deco, b + n * 0.5f, n, 0.5f, 0.08f, bt - 0.9f, bt - RollTime, iron);
                Vector3 cp = b + n * 2.05f;
                // Chain link k spans from 0.5·k + 0.05 to 0.5·(k + 1) below bt, leaving small gaps
                // between links.
                for (int k = 0; k < 3; k++) FBox(s, s.deco, cp, n, 0.04f, 0.04f, bt - 0.5f * (k + 1), bt - 0.5f * k - 0.05f, iron);
                // cy is the cage top, 1.6 below the arm, and min is its floor.
                float cy = bt - 1.6f, min = cy - 1.4f;
                FBox(s, s.deco, cp, n, 0.55f, 0.55f, cy, cy + 0.08f, iron);
                FBox(s, s.deco, cp, n, 0.55f, 0.55f, min - 0.08f, min, iron);
                for (int i = 0; i < 4; i++)
                {
                    Vector3 bp = cp + n * (i < 2 ? -0.5f : 0.5f) + al * (i % 2 == 0 ? -0.5f : 0.5f);
                    FBox(s, s.deco, bp, n, 0.035f, 0.035f, min, cy, iron);
                }
                FBox(s, s.deco, cp, n, 0.035f, 0.5f, min, cy, iron);
                Bones(s, new Vector3(cp.x, min, cp.z), P, r);
            }
        }
    }
}
