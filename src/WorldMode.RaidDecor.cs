/*
 * Builds the decorative geometry of raid rooms as lists of coloured boxes, plus point lights
 * parented under dungeonRoot. DecorateRaidHall lays out piers, pennants, vault ribs, chandeliers
 * and a wall ledge. It finds walls by probing outward from the room centre with Acc and takes
 * heights from GoMul, passing one cutY by reference through every call. DecorateRaidRoom wraps the
 * room and the caller's System.Random in a RaidHall helper and places shelves, an altar, statues
 * or columns, bones and per-wing props through its Prop method. Boss rooms go to
 * DecorateThroneHall. Both methods measure heights from CurRaidY.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Fills three caller-owned lists. Piers go to boxes with a true flag passed to AddBox.
        /// Bands, capitals and banners go to deco. Ribs, chandelier parts and the ledge course are
        /// built directly as WorldGen.Box and added to up.
        /// </summary>
        void DecorateRaidHall(RaidRoom room, System.Random r, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            // Every height below is an offset from Y. cutY starts 10 above it and is passed by
            // reference into each Acc, GoMul and AddBox call, so any of those calls may change the
            // value seen by the calls after it.
            float Y = CurRaidY;
            float cutY = Y + 10f;
            Color stone = VoxelFactory.Hex("2e2934");
            Color gold = VoxelFactory.Hex("c9a24a");
            // The wing's flame colour is used here for the pier bands and the candle flames.
            Color stone2 = RaidFlameCol(room.wing);
            // The wall colour is sampled on the centre row, two cells past the room's +x
            // half-width, then lightened 12% toward white.
            Color wallCol = Color.Lerp(RaidWallCol(room.c.x + room.hw + 2, room.c.y), Color.white, 0.12f);
            // Wings 1, 2 and 3 each have their own pennant colour; any other wing value, including
            // 0, takes the last one.
            Color pennant = room.wing == 1 ? VoxelFactory.Hex("2f5a2a") : room.wing == 2 ? VoxelFactory.Hex("22406e") : room.wing == 3 ? VoxelFactory.Hex("4a2468") : VoxelFactory.Hex("6e1f24");
            // w2 and h2 are twice the half-sizes and set the spacing and probe ranges below; for
            // hw = 10, w2 = 20.
            float w2 = room.hw * 2f, h2 = room.hh * 2f; Vector3 c = room.center;

            // --- wall piers rising to the vault with a glowing band and a capital,
            // pennants beside every other pier, rib beams under the vault, iron
            // chandeliers and a stone ledge course high along the walls.
            int windows = 0;
            // Sides 0 and 1 step t along x and probe toward +z and -z; sides 2 and 3 step along z
            // and probe toward +x and -x.
            for (int s = 0; s < 4; s++)
            {
                bool hs = s < 2; float sign = s % 2 == 0 ? 1f : -1f, span = hs ? w2 : h2;
                // Piers are 10 apart and start 6 in from each end of the span. With span = 20, t
                // takes -14, -4 and 6; the next value, 16, is past 14.
                for (float t = -span + 6f; t <= span - 6f; t += 10f)
                {
                    Vector3 dir = hs ? new Vector3(0f, 0f, sign) : new Vector3(sign, 0f, 0f);
                    Vector3 baseP = c + (hs ? new Vector3(t, 0f, 0f) : new Vector3(0f, 0f, t));
                    Vector3 pos = baseP; bool found = false;
                    // Walks outward in 2-unit steps starting at 4 until Acc first fails, then
                    // backs off 2.2 to land just short of that step. If Acc holds at every step up
                    // to the far span plus 4, found stays false and this slot gets no pier.
                    for (float dd = 4f; dd < (hs ? h2 : w2) + 4f; dd += 2f)
                    {
                        Vector3 p = baseP + dir * dd;
                        if (!Acc(p, ref cutY)) { pos = baseP + dir * (dd - 2.2f); found = true; break; }
                    }
                    // The backed-off point must also pass Acc, or the slot is dropped.
                    if (!found || !Acc(pos, ref cutY)) continue;
                    windows++; MarkRaidDecor(pos, 1);
                    // The value GoMul returns at the pier sets how far above Y the shaft and its
                    // capital reach.
                    float bot = GoMul(pos, ref cutY);
                    // pier against the wall
                    AddBox(boxes, new Vector3(pos.x - 1f, Y, pos.z - 1f), new Vector3(pos.x + 1f, Y + 1.2f, pos.z + 1f), wallCol, true, false, ref cutY);
                    // The shaft rises from the top of the 1.2 plinth to Y + bot, so each pier's
                    // height follows GoMul at its own spot.
                    AddBox(boxes, new Vector3(pos.x - 0.75f, Y + 1.2f, pos.z - 0.75f), new Vector3(pos.x + 0.75f, Y + bot, pos.z + 0.75f), wallCol, true, false, ref cutY);
                    // a glowing band, and a capital under the vault
                    AddBox(deco, new Vector3(pos.x - 0.95f, Y + 6.2f, pos.z - 0.95f), new Vector3(pos.x + 0.95f, Y + 6.6f, pos.z + 0.95f), stone2, false, true, ref cutY);
                    // The capital covers the top 1.4 of the shaft and ends at the same Y + bot.
                    AddBox(deco, new Vector3(pos.x - 1.1f, Y + bot - 1.4f, pos.z - 1.1f), new Vector3(pos.x + 1.1f, Y + bot, pos.z + 1.1f), Color.Lerp(wallCol, Color.white, 0.15f), false, false, ref cutY);
                    // banner beside every other pier
                    if (((int)(t / 10f) + s) % 2 == 0)
                    {
                        // The banner test truncates t/10 toward zero, and C# % keeps the sign.
                        // With s = 0, t = -14 gives -1 % 2 = -1, so no banner. t = -4 and t = 6
                        // both give 0 and get one. The banner is then placed 5 along the wall from
                        // the pier and 0.9 further along the probe direction.
                        Vector3 bp = pos + (hs ? new Vector3(5f, 0f, 0f) : new Vector3(0f, 0f, 5f));
                        bp = bp + dir * 0.9f;
                        if (Acc(bp, ref cutY))
                        {
                            MarkRaidDecor(bp, 1);
                            // Swapping the components between the hs cases keeps the cloth 1.4
                            // along the wall and 0.1 across it on all four sides.
                            Vector3 wide = hs ? new Vector3(1.4f, 0f, 0.1f) : new Vector3(0.1f, 0f, 1.4f);
                            AddBox(deco, new Vector3(bp.x - wide.x, Y + 4.2f, bp.z - wide.z), new Vector3(bp.x + wide.x, Y + 13f, bp.z + wide.z), pennant, false, false, ref cutY);
                            Vector3 gw = hs ? new Vector3(1.5f, 0f, 0.14f) : new Vector3(0.14f, 0f, 1.5f);
                            AddBox(deco, new Vector3(bp.x - gw.x, Y + 13f, bp.z - gw.z), new Vector3(bp.x + gw.x, Y + 13.3f, bp.z + gw.z), gold, false, false, ref cutY);
                            // A half-width tail hangs below the cloth, from 3.6 to 4.2.
                            AddBox(deco, new Vector3(bp.x - wide.x * 0.5f, Y + 3.6f, bp.z - wide.z * 0.5f), new Vector3(bp.x + wide.x * 0.5f, Y + 4.2f, bp.z + wide.z * 0.5f), pennant, false, false, ref cutY);
                            Vector3 sw = hs ? new Vector3(0.6f, 0f, 0.16f) : new Vector3(0.16f, 0f, 0.6f);
                            AddBox(deco, new Vector3(bp.x - sw.x, Y + 8.6f, bp.z - sw.z), new Vector3(bp.x + sw.x, Y + 9.8f, bp.z + sw.z), gold, false, true, ref cutY); // pommel
                        }
                    }
                }
            }
            // rib beams under the vault, crossed by a second set in boss and miniboss halls
            int rings = (room.boss || room.miniboss) ? 2 : 1;
            // Ring 0 lays beams running along x in rows across z. Ring 1 swaps both axes, so boss
            // and miniboss halls get a crossed grid.
            for (int ring = 0; ring < rings; ring++)
            {
                // Rows start 8 in from the edge and repeat every 12; with h2 = 20 they fall at
                // offsets -12, 0 and 12.
                float zy = -(ring == 0 ? h2 : w2) + 8f;
                while (zy <= (ring == 0 ? h2 : w2) - 8f)
                {
                    float zx = -(ring == 0 ? w2 : h2);
                    // Each segment is 4.1 long (2.05 each way) and centred every 4, so neighbours
                    // overlap slightly. With w2 = 20 the centres run from -18 to 18 in ten steps.
                    while (zx < (ring == 0 ? w2 : h2))
                    {
                        Vector3 ap = c + (ring == 0 ? new Vector3(zx + 2f, 0f, zy) : new Vector3(zy, 0f, zx + 2f));
                        // Segments where Acc fails are skipped, which leaves gaps in the beam.
                        if (Acc(ap, ref cutY))
                        {
                            float fb = GoMul(ap, ref cutY);
                            Vector3 wh = ring == 0 ? new Vector3(2.05f, 0f, 0.6f) : new Vector3(0.6f, 0f, 2.05f);
                            // Each segment ends 0.1 above the GoMul height and hangs 1.4 below it,
                            // in the wall colour darkened 15%.
                            up.Add(new WorldGen.Box { min = new Vector3(ap.x - wh.x, Y + fb - 1.4f, ap.z - wh.z), max = new Vector3(ap.x + wh.x, Y + fb + 0.1f, ap.z + wh.z), col = Color.Lerp(wallCol, Color.black, 0.15f) });
                        }
                        zx += 4f;
                    }
                    zy += 12f;
                }
            }
            // iron chandeliers: a hanging rod, a four-spoke crown and a ring of eight candles
            int chandeliers = room.boss ? 5 : room.miniboss ? 3 : room.branch ? 1 : 2;
            // The count is 5 for a boss hall, 3 for a miniboss hall, 1 for a branch, and 2
            // otherwise.
            for (int k = 0; k < chandeliers; k++)
            {
                // Chandelier 0 hangs at the centre. The rest sit at half the smaller span, at
                // angles k·1.57 + 0.78 radians: about 135, 225 and 315 degrees, then 45 degrees
                // for k = 4. A boss hall therefore gets the centre plus all four diagonals, and a
                // miniboss hall the centre plus two.
                Vector3 cp = k == 0 ? c : c + new Vector3(Mathf.Cos(k * 1.57f + 0.78f), 0f, Mathf.Sin(k * 1.57f + 0.78f)) * Mathf.Min(w2, h2) * 0.5f;
                // With exactly two chandeliers, the second moves onto the +z axis at 0.45 of h2
                // instead of a diagonal.
                if (chandeliers == 2 && k == 1) cp = c + new Vector3(0f, 0f, h2 * 0.45f);
                if (!Acc(cp, ref cutY)) continue;
                float top = GoMul(cp, ref cutY);
                // The crown hangs 6.5 below the GoMul height but never below 11.5 above Y: top =
                // 20 gives 13.5, and top = 16 gives 11.5.
                float hang = Mathf.Max(11.5f, top - 6.5f);
                float reach = room.boss ? 3.4f : 2.4f;
                // The rod spans from the crown up to the GoMul height.
                up.Add(new WorldGen.Box { min = new Vector3(cp.x - 0.12f, Y + hang, cp.z - 0.12f), max = new Vector3(cp.x + 0.12f, Y + top, cp.z + 0.12f), col = stone });
                for (int sp = 0; sp < 4; sp++)
                {
                    float ang = sp * Mathf.PI / 2f;
                    Vector3 end = cp + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * reach;
                    // Taking the Min and Max of centre and tip lets one formula build spokes
                    // pointing in either direction along each axis. Each spoke is a thin bar 1.2
                    // above the crown base, running out to reach.
                    up.Add(new WorldGen.Box { min = new Vector3(Mathf.Min(cp.x, end.x) - 0.15f, Y + hang + 1.2f, Mathf.Min(cp.z, end.z) - 0.15f), max = new Vector3(Mathf.Max(cp.x, end.x) + 0.15f, Y + hang + 1.35f, Mathf.Max(cp.z, end.z) + 0.15f), col = stone });
                }
                // Eight candles sit on the reach circle at 45-degree steps. Each is a dish, a wax
                // stick and a glowing flame, stacked upward.
                for (int cd = 0; cd < 8; cd++)
                {
                    float ang = cd * Mathf.PI / 4f;
                    Vector3 cnd = cp + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * reach;
                    up.Add(new WorldGen.Box { min = new Vector3(cnd.x - 0.35f, Y + hang - 0.1f, cnd.z - 0.35f), max = new Vector3(cnd.x + 0.35f, Y + hang + 0.15f, cnd.z + 0.35f), col = stone });
                    up.Add(new WorldGen.Box { min = new Vector3(cnd.x - 0.12f, Y + hang + 0.15f, cnd.z - 0.12f), max = new Vector3(cnd.x + 0.12f, Y + hang + 0.75f, cnd.z + 0.12f), col = VoxelFactory.Hex("efe6cc") });
                    up.Add(new WorldGen.Box { min = new Vector3(cnd.x - 0.1f, Y + hang + 0.75f, cnd.z - 0.1f), max = new Vector3(cnd.x + 0.1f, Y + hang + 1.05f, cnd.z + 0.1f), col = stone2, glow = true });
                }
                var lamp = new GameObject("RaidChandelier"); lamp.transform.SetParent(dungeonRoot, false);
                // Subtracting cp.y places the light at exactly Y + hang - 0.5, just under the
                // candles, whatever height the centre point carries.
                lamp.transform.position = cp + new Vector3(0f, Y + hang - 0.5f - cp.y, 0f);
                var lampLight = lamp.AddComponent<Light>(); lampLight.type = LightType.Point;
                lampLight.color = Color.Lerp(RaidLightCol(room.wing), new Color(1f, 0.85f, 0.6f), 0.4f);
                // When the larger span is 20, the range is 28, or 22 in a boss hall.
                lampLight.range = Mathf.Max(w2, h2) * (room.boss ? 1.1f : 1.4f);
                lampLight.intensity = 1.2f;
                lampLight.shadows = LightShadows.None;
            }
            // a stone ledge course high along the walls
            for (int s = 0; s < 4; s++)
            {
                bool hs = s < 2; float sign = s % 2 == 0 ? 1f : -1f, span = hs ? w2 : h2;
                // Ledge segments are placed every 4 across the whole span, centred at t + 2, so
                // they tile the wall end to end.
                for (float t = -span; t < span; t += 4f)
                {
                    Vector3 dir = hs ? new Vector3(0f, 0f, sign) : new Vector3(sign, 0f, 0f);
                    Vector3 baseP = c + (hs ? new Vector3(t + 2f, 0f, 0f) : new Vector3(0f, 0f, t + 2f));
                    // Skips steps where Acc holds. At the first failing step it checks a point 1.6
                    // back; if that point also fails, the walk ends with no segment.
                    for (float dd = 4f; dd < (hs ? h2 : w2) + 4f; dd += 2f)
                    {
                        Vector3 pos = baseP + dir * dd;
                        if (Acc(pos, ref cutY)) continue;
                        Vector3 nxt = baseP + dir * (dd - 1.6f);
                        if (!Acc(nxt, ref cutY)) break;
                        Vector3 bar = hs ? new Vector3(2.05f, 0f, 0.5f) : new Vector3(0.5f, 0f, 2.05f);
                        // The segment runs from ColoArena above Y up to Y + 15.2 and is 4.1 long
                        // along the wall. The break stops the walk at the first wall reached.
                        up.Add(new WorldGen.Box { min = new Vector3(nxt.x - bar.x, Y + ColoArena, nxt.z - bar.z), max = new Vector3(nxt.x + bar.x, Y + 15.2f, nxt.z + bar.z), col = Color.Lerp(wallCol, Color.white, 0.1f) });
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// rh carries the room, r, this object and the floor height into its helpers. rh.r and r
        /// are the same Random, so draws through either advance one shared sequence, and adding or
        /// reordering a draw shifts every later prop. The light and shelves go into every room;
        /// entrance and boss rooms return before the bones and wing props.
        /// </summary>
        void DecorateRaidRoom(RaidRoom room, System.Random r, List<WorldGen.Box> boxes, List<WorldGen.Box> deco)
        {
            var rh = new RaidHall();
            rh.room = room; rh.r = r; rh.self = this; rh.Y = CurRaidY;
            // --- ossuary furnishings: the room's light, skull shelves along the walls
            // with an altar at mid-wall, entrance statues or columns, strewn bones and
            // the props of each wing.
            Color bone = VoxelFactory.Hex("e8e2d0");
            Color onyx = VoxelFactory.Hex("15101c");
            Color slate = VoxelFactory.Hex("5a5466");
            Color stone = VoxelFactory.Hex("3a3440");
            Color hot = RaidFlameCol(rh.room.wing);
            // the room's own light
            var tint = new GameObject("RaidLight"); tint.transform.SetParent(dungeonRoot, false);
            tint.transform.position = rh.room.center + new Vector3(0f, 6.5f, 0f);
            var rcol = tint.AddComponent<Light>(); rcol.type = LightType.Point;
            rcol.color = RaidLightCol(rh.room.wing);
            // For hw = 10 and hh = 8 the range is 10·2·2.1 = 42, or 32 in a boss room.
            rcol.range = Mathf.Max(rh.room.hw, rh.room.hh) * 2f * (rh.room.boss ? 1.6f : 2.1f);
            rcol.intensity = rh.room.boss ? 1.6f : 1.3f;
            rcol.shadows = LightShadows.None;
            // Rooms whose larger half-size reaches PTile get two shelves per wall slot; smaller
            // rooms get one.
            int step = Mathf.Max(rh.room.hw, rh.room.hh) >= PTile ? 2 : 1;
            for (int side = 0; side < 4; side++)
            {
                int half = side < 2 ? rh.room.hw : rh.room.hh;
                // Slots are 2 cells apart and stop one short of each corner.
                for (int t = -half + 1; t <= half - 1; t += 2)
                {
                    int wx, wz, nx, nz;
                    // Side 0 is the +z wall, 1 the -z wall, 2 the +x wall and 3 the -x wall; (nx,
                    // nz) points away from the centre.
                    if (side == 0) { wx = rh.room.c.x + t; wz = rh.room.c.y + rh.room.hh; nx = 0; nz = 1; }
                    else if (side == 1) { wx = rh.room.c.x + t; wz = rh.room.c.y - rh.room.hh; nx = 0; nz = -1; }
                    else if (side == 2) { wx = rh.room.c.x + rh.room.hw; wz = rh.room.c.y + t; nx = 1; nz = 0; }
                    else { wx = rh.room.c.x - rh.room.hw; wz = rh.room.c.y + t; nx = -1; nz = 0; }
                    // A slot is used only when RFl holds at the wall cell and fails at the next
                    // cell outward along the normal.
                    if (!RFl(wx, wz) || RFl(wx + nx, wz + nz)) continue;
                    // iw lies one unit outward from wp along the normal. inward points back toward
                    // the centre, and ax runs along the wall.
                    Vector3 wp = RW(wx, wz), iw = wp + new Vector3(nx, 0f, nz) * 1f;
                    Vector3 inward = new Vector3(-nx, 0f, -nz);
                    Vector3 ax = new Vector3(Mathf.Abs(nz), 0f, Mathf.Abs(nx)); // along the wall
                    // Because t starts at -half + 1 and steps by 2, it hits exactly one of 0 or 1.
                    // With half = 6, t runs -5..5 and the altar lands on t = 1; with half = 5, t
                    // runs -4..4 and it lands on t = 0.
                    if (t == 0 || t == 1)
                    {
                        // the altar: a ledge at mid-wall bearing a glowing flame
                        Vector3 av = iw + inward * 0.25f;
                        MarkRaidDecor(wp, 1);
                        // The ledge is 0.45 across the wall and 0.18 along it on every side. The
                        // flame above it gets a core lerped halfway to white.
                        rh.Prop(deco, av, new Vector3(nx != 0 ? 0.45f : 0.18f, 0.18f, nz != 0 ? 0.45f : 0.18f), 2.8f, stone, false, false);
                        rh.Prop(deco, av + inward * 0.2f, new Vector3(0.22f, 0.4f, 0.22f), 3f, stone, false, false);
                        rh.Prop(deco, av + inward * 0.2f, new Vector3(0.16f, 0.35f, 0.16f), 3.4f, hot, false, true);
                        rh.Prop(deco, av + inward * 0.2f, new Vector3(0.08f, 0.2f, 0.08f), 3.75f, Color.Lerp(hot, Color.white, 0.5f), false, true);
                    }
                    else
                    {
                        // wall shelves: a dark plank with a slate lip, and on it a skull
                        // or a bundle of bones
                        for (int s = 0; s < step; s++)
                        {
                            // The shelf offsets are 0.9 and, when step is 2, 2.6.
                            float sp = 0.9f + s * 1.7f;
                            Vector3 pv = iw + inward * 0.03f;
                            // The plank is 1.4 along the wall and 0.06 across it. Its y component
                            // is set separately to 1 because ax has no y part.
                            Vector3 py = ax * 1.4f + new Vector3(Mathf.Abs(nx) * 0.06f, 0f, Mathf.Abs(nz) * 0.06f); py.y = 1f;
                            rh.Prop(deco, pv, py, sp, onyx, false, false); // plank
                            // The slate lip is wider (1.6) and its offset is 0.12 below the
                            // plank's.
                            rh.Prop(deco, iw + inward * 0.03f, ax * 1.6f + new Vector3(Mathf.Abs(nx) * 0.1f, 0.12f, Mathf.Abs(nz) * 0.1f), sp - 0.12f, slate, false, false);
                            // A skull comes up 65% of the time. Otherwise a second roll at 0.5
                            // decides between bones and an empty shelf, so each of those comes up
                            // 17.5% of the time.
                            if (r.NextDouble() < 0.65)
                            {
                                // a skull with two dark eye sockets on the inward face
                                Vector3 sv = iw + inward * 0.2f + ax * (float)(r.NextDouble() * 0.6 - 0.3);
                                // The skull shifts along the wall by a uniform amount in [-0.3,
                                // 0.3).
                                rh.Prop(deco, sv, new Vector3(0.42f, 0.38f, 0.42f), sp + 0.02f, bone, false, false);
                                // The eye sockets sit ±0.1 along the wall and 0.2 further inward,
                                // with an offset 0.16 above the skull's.
                                foreach (float g in new[] { -0.1f, 0.1f })
                                    rh.Prop(deco, sv + inward * 0.2f + ax * g, new Vector3(0.1f, 0.09f, 0.1f), sp + 0.18f, onyx, false, false);
                            }
                            else if (r.NextDouble() < 0.5)
                            {
                                // a bundle of bones lying along the shelf
                                rh.Prop(deco, iw + inward * 0.25f, ax * 0.9f + new Vector3(Mathf.Abs(nx) * 0.14f, 0.12f, Mathf.Abs(nz) * 0.14f), sp + 0.02f, bone, false, false);
                            }
                        }
                    }
                }
            }
            // The two statues stand 6 either side of the centre on x and 4 toward +z. The return
            // that follows skips the columns, bones and wing props.
            if (rh.room.entrance) // a pair of statues, each holding a small flame
            {
                foreach (float side in new[] { -6f, 6f })
                {
                    Vector3 bp = rh.room.center + new Vector3(side, 0f, 4f);
                    // Only the plinth goes into boxes with the true flag; the figure, head, face
                    // and flame go into deco.
                    rh.Prop(boxes, bp, new Vector3(1.6f, 0.8f, 1.6f), 0f, slate, true, false);
                    rh.Prop(deco, bp, new Vector3(1f, 2.4f, 0.8f), 0.8f, VoxelFactory.Hex("6a6476"), false, false);
                    rh.Prop(deco, bp, new Vector3(0.8f, 0.8f, 0.8f), 3.2f, slate, false, false);
                    rh.Prop(deco, bp + new Vector3(0f, 0f, -0.38f), new Vector3(0.5f, 0.5f, 0.06f), 3.3f, onyx, false, false);
                    rh.Prop(deco, bp + new Vector3(0f, 0f, -0.45f), new Vector3(0.5f, 0.15f, 0.3f), 2.2f, VoxelFactory.Hex("6a6476"), false, false);
                    rh.Prop(deco, bp + new Vector3(0f, 0f, -0.62f), new Vector3(0.18f, 0.25f, 0.18f), 2.35f, hot, false, true);
                }
                return;
            }
            else if (rh.room.boss) { DecorateThroneHall(rh.room, r, boxes, deco); return; }
            else if (rh.room.hw >= PTile && rh.room.hh >= PTile && rh.room.shape != 1)
            {
                // big halls: twin rows of columns near the side walls; the lane down
                // the middle stays clear
                for (int sx = -1; sx <= 1; sx += 2)
                    for (int z = -rh.room.hh + 4; z <= rh.room.hh - 4; z += 5)
                    {
                        // Columns stand 4 in from each side wall on x, and every 5 along z
                        // starting 4 in: hh = 12 gives z = -8, -3, 2 and 7. Shape 1 halls, and
                        // halls below PTile on either axis, get no columns.
                        Vector3 bp = RW(rh.room.c.x + sx * (rh.room.hw - 4), rh.room.c.y + z);
                        if (!rh.Acc(bp)) continue;
                        // Only wing 2 rolls here, at 35% per column. The roll comes after the Acc
                        // check, so a skipped spot uses no draw. A rolled column is shorter and
                        // gets a fallen drum instead of a capital.
                        bool bedLabs = rh.room.wing == 2 && rh.r.NextDouble() < 0.35;
                        rh.Prop(boxes, bp, new Vector3(1.9f, 0.5f, 1.9f), 0f, slate, true, false);
                        rh.Prop(boxes, bp, new Vector3(1.3f, bedLabs ? 2.6f : 6.2f, 1.3f), 0.5f, VoxelFactory.Hex("4e4858"), true, false);
                        if (!bedLabs) // capital under the vault
                            rh.Prop(deco, bp, new Vector3(1.9f, 0.6f, 1.9f), 6.7f, slate, false, false);
                        else // a broken stump with its fallen drum beside it
                            rh.Prop(deco, bp + new Vector3(1.4f, 0f, 0.6f), new Vector3(1.2f, 0.9f, 1.2f), 0f, VoxelFactory.Hex("4e4858"), false, false);
                    }
            }
            // strewn bones: scattered long bones and a few skulls
            {
                // Gives 3 to 6 clusters, since r.Next(4) yields 0 to 3.
                int lamps = 3 + r.Next(4);
                for (int i = 0; i < lamps; i++)
                {
                    Vector3 lp = rh.RandomFloorPos(4f);
                    if (!rh.Acc(lp)) continue;
                    // Each cluster gets 5 to 9 bones, offset by up to ±0.8 on both floor axes.
                    for (int j = 0, n = 5 + r.Next(5); j < n; j++)
                    {
                        Vector3 o = new Vector3((float)r.NextDouble() - 0.5f, 0f, (float)r.NextDouble() - 0.5f) * 1.6f;
                        // off cycles 0, 0.1, 0.2 as j advances. The east runs also darken toward
                        // onyx by 0, 10 or 20% on the same cycle.
                        float off = (j % 3) * 0.1f;
                        if (r.NextDouble() < 0.5) // east runs
                            rh.Prop(deco, lp + o, new Vector3(0.9f, 0.11f, 0.11f), off, Color.Lerp(bone, onyx, 0.1f * (j % 3)), false, false);
                        else // north runs
                            rh.Prop(deco, lp + o, new Vector3(0.11f, 0.11f, 0.9f), off, bone, false, false);
                    }
                    // The bound redraws r.Next(3) at every check, so two to four skulls are
                    // placed. Passes 0 and 1 always run, pass 2 runs when the draw is above 0, and
                    // pass 3 only when it is 2.
                    for (int j = 0; j < 2 + r.Next(3); j++)
                    {
                        Vector3 o = new Vector3((float)r.NextDouble() - 0.5f, 0f, (float)r.NextDouble() - 0.5f) * 1.2f;
                        // The first skull's offsets are raised by 0.25. Each skull gets a dark
                        // band 0.17 toward -z.
                        rh.Prop(deco, lp + o, new Vector3(0.36f, 0.32f, 0.36f), 0.15f + (j == 0 ? 0.25f : 0f), bone, false, false);
                        rh.Prop(deco, lp + o + new Vector3(0f, 0f, -0.17f), new Vector3(0.24f, 0.08f, 0.04f), 0.3f + (j == 0 ? 0.25f : 0f), onyx, false, false);
                    }
                }
            }
            // the props of each wing
            switch (rh.room.wing)
            {
                // Wings 0 and 2 share the tombs and candelabra, and wing 2 also gets statues. Wing
                // 1 has its own case; any other wing value adds no wing props.
                case 0:
                case 2: // stone tombs with a candle at either end
                {
                    int heaps = 2 + r.Next(3);
                    for (int i = 0; i < heaps; i++)
                    {
                        Vector3 hp = rh.RandomFloorPos(6f);
                        // Gives 2 to 4 tombs. A spot within 3 units of the centre on x is dropped
                        // after its position has been drawn, which keeps the middle clear along
                        // that axis.
                        if (!rh.Acc(hp) || Mathf.Abs(hp.x - rh.room.center.x) < 3f) continue;
                        bool medal = r.NextDouble() < 0.6;
                        // With medal (60%) the tomb runs long along z; otherwise it runs along x.
                        Vector3 sz = medal ? new Vector3(1.4f, 0.9f, 2.6f) : new Vector3(2.6f, 0.9f, 1.4f);
                        rh.Prop(boxes, hp, sz, 0f, VoxelFactory.Hex("5a5466"), true, false);
                        // The lid is 0.2 larger on x and z and 0.65 thinner, offset 0.9 up.
                        rh.Prop(deco, hp, sz + new Vector3(0.2f, -0.65f, 0.2f), 0.9f, VoxelFactory.Hex("6a6476"), false, false);
                        rh.Prop(deco, hp, medal ? new Vector3(0.6f, 0.18f, 1.7f) : new Vector3(1.7f, 0.18f, 0.6f), 1.15f, VoxelFactory.Hex("7a7488"), false, false);
                        Vector3 mh = hp + (medal ? new Vector3(0f, 0f, 0.75f) : new Vector3(0.75f, 0f, 0f));
                        rh.Prop(deco, mh, new Vector3(0.4f, 0.3f, 0.4f), 1.15f, VoxelFactory.Hex("8a8498"), false, false);
                        foreach (Vector3 tip in new[] { new Vector3(-0.55f, 0f, -1.1f), new Vector3(0.55f, 0f, 1.1f) })
                        {
                            // Swapping x and z when the tomb runs along x keeps both candles at
                            // its ends: (-0.55, -1.1) becomes (-1.1, -0.55).
                            Vector3 tp = hp + (medal ? tip : new Vector3(tip.z, 0f, tip.x));
                            rh.Prop(deco, tp, new Vector3(0.12f, 0.3f, 0.12f), 0.9f, VoxelFactory.Hex("f0e8d0"), false, false);
                            rh.Prop(deco, tp, new Vector3(0.08f, 0.12f, 0.08f), 1.2f, hot, false, true);
                        }
                    }
                    // candelabra: a T-stand bearing three candles
                    int gongs = 2 + r.Next(2);
                    // Places 2 or 3 candelabra.
                    for (int i = 0; i < gongs; i++)
                    {
                        Vector3 gp = rh.RandomFloorPos(5f);
                        if (!rh.Acc(gp)) continue;
                        rh.Prop(deco, gp, new Vector3(0.6f, 0.15f, 0.6f), 0f, stone, false, false);
                        rh.Prop(deco, gp, new Vector3(0.12f, 2.3f, 0.12f), 0.15f, stone, false, false);
                        rh.Prop(deco, gp, new Vector3(1.1f, 0.08f, 0.08f), 2f, stone, false, false);
                        foreach (float peg in new[] { -0.5f, 0f, 0.5f })
                        {
                            // The centre candle's offset is 2.45 and the outer pair's is 2.08.
                            // Each flame is offset 0.26 above its candle.
                            rh.Prop(deco, gp + new Vector3(peg, 0f, 0f), new Vector3(0.1f, 0.26f, 0.1f), peg == 0f ? 2.45f : 2.08f, VoxelFactory.Hex("f0e8d0"), false, false);
                            rh.Prop(deco, gp + new Vector3(peg, 0f, 0f), new Vector3(0.08f, 0.14f, 0.08f), peg == 0f ? 2.71f : 2.34f, hot, false, true);
                        }
                    }
                    // winged statues on plinths
                    if (rh.room.wing == 2)
                    {
                        // The bound redraws r.Next(2) at every check, so one statue is always
                        // tried and a second only when that draw is 1.
                        for (int i = 0; i < 1 + r.Next(2); i++)
                        {
                            Vector3 cp = rh.RandomFloorPos(6f);
                            if (!rh.Acc(cp)) continue;
                            Color limestone = VoxelFactory.Hex("c8c4d0");
                            rh.Prop(boxes, cp, new Vector3(1.4f, 1f, 1.4f), 0f, VoxelFactory.Hex("5a5466"), true, false);
                            rh.Prop(deco, cp, new Vector3(0.7f, 1.4f, 0.5f), 1f, limestone, false, false);
                            rh.Prop(deco, cp + new Vector3(0.1f, 0f, 0f), new Vector3(0.42f, 0.42f, 0.42f), 2.4f, limestone, false, false);
                            rh.Prop(deco, cp + new Vector3(-0.6f, 0f, 0.25f), new Vector3(0.6f, 1.2f, 0.12f), 1.5f, VoxelFactory.Hex("b8b4c4"), false, false);
                            rh.Prop(deco, cp + new Vector3(0.6f, 0f, 0.25f), new Vector3(0.6f, 0.7f, 0.12f), 1.5f, VoxelFactory.Hex("b8b4c4"), false, false);
                            rh.Prop(deco, cp + new Vector3(0.9f, 0f, -0.6f), new Vector3(0.5f, 0.3f, 0.4f), 0f, limestone, false, false);
                        }
                    }
                    break;
                }
                case 1: // glowing moss pools and cross markers
                {
                    int vents = 2 + r.Next(3);
                    for (int i = 0; i < vents; i++)
                    {
                        Vector3 vp = rh.RandomFloorPos(5f);
                        if (!rh.Acc(vp)) continue;
                        // Pool width falls in [2, 5) and depth in [1.5, 4). The paler inner layer
                        // and the three specks stay within those sizes.
                        float vw = 2f + (float)r.NextDouble() * 3f, vd = 1.5f + (float)r.NextDouble() * 2.5f;
                        rh.Prop(deco, vp, new Vector3(vw, 0.04f, vd), 0.01f, VoxelFactory.Hex("5aff3a"), false, true);
                        rh.Prop(deco, vp + new Vector3(0.3f, 0f, -0.2f), new Vector3(vw * 0.6f, 0.05f, vd * 0.5f), 0.02f, VoxelFactory.Hex("b8ff6a"), false, true);
                        for (int t = 0; t < 3; t++)
                            rh.Prop(deco, vp + new Vector3(((float)r.NextDouble() - 0.5f) * vw * 0.7f, 0f, ((float)r.NextDouble() - 0.5f) * vd * 0.7f), Vector3.one * 0.14f, 0.05f, VoxelFactory.Hex("d8ffa8"), false, true);
                    }
                    // Places 2 to 4 markers, each a solid block in boxes.
                    int forges = 2 + r.Next(3);
                    for (int i = 0; i < forges; i++)
                    {
                        Vector3 mp = rh.RandomFloorPos(3f);
                        if (!rh.Acc(mp)) continue;
                        // a dark upright marker with a cross on its face
                        Color ore = VoxelFactory.Hex("4a3428");
                        rh.Prop(boxes, mp, new Vector3(0.95f, 2.1f, 0.55f), 0f, ore, true, false);
                        // The cross is a vertical bar and a shorter horizontal bar, both on the
                        // marker's -z side.
                        rh.Prop(deco, mp + new Vector3(0f, 0f, -0.29f), new Vector3(0.12f, 1f, 0.04f), 0.7f, VoxelFactory.Hex("8a7a5a"), false, false);
                        rh.Prop(deco, mp + new Vector3(0f, 0f, -0.29f), new Vector3(0.5f, 0.12f, 0.04f), 1.3f, VoxelFactory.Hex("8a7a5a"), false, false);
                    }
                    break;
                }
            }
        }
    }
}
