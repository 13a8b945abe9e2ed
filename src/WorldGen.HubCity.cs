/*
 * Builds the hub city and the faction capitals from many Cube calls, placing each piece by polar
 * offsets around the world origin or around a capital's centre. BuildHubCity lays out the house
 * rings, stalls, fountains, avenue lamps and baskets, planter beds, benches, a trim wall with
 * pavilions and outer trees, and hands the repeated structures to House, Garden, Stall, Fountain
 * and Lamp. BuildCapitals does the same for each entry in Capitals, reading FactionColors at the
 * same index. Lamp and the bench code append positions to the shared lampSpots and benchSpots
 * lists, each under a lock on that list. House forces the shared cubeBottoms flag on for its roof
 * and soffit, then restores the caller's value.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Services.Leaderboards;
using Newtonsoft.Json;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;


namespace SelvaNex
{
    public partial class WorldGen
    {
        // ------------------------------------------------------- city & commons

        private void BuildHubCity()
        {
            // Houses line streets, never the plaza spokes (or the PvP lanes)
            bool NearAxis(Vector2 cp, float cr) => Mathf.Abs(cp.x) < cr || Mathf.Abs(cp.y) < cr;

            // NearAxis is true when a point lies within cr of either coordinate axis, a band 2·cr
            // wide along each axis line through the origin. Hub pieces that are not snapped to
            // Ground sit at this fixed height g.
            float g = 2f;
            // houses: warm stone walls, teal & brass roof accents by direction + index
            string[] H = { "efe6d2", "e6d6b8", "f2ece0", "d9c6a5", "f0e0d0" };
            // Ring houses take wall colour H[(i+ri)%5] and roof colour R[(i*3+ri)%5], so
            // neighbouring walls step one colour while neighbouring roofs step three.
            string[] R = { "2f8a7a", "3d6fb5", "c0453c", "8a4fb0", "d08a2a" };

            // rings at 3 radii; angular steps keep neighbours ~15 units apart,
            // so no house lands on another. The garden lot trades a house away.
            float[] rings = { FKArenaR, 118f, 142f };
            for (int ri = 0; ri < rings.Length; ri++)
            {
                float r = rings[ri];
                // Slot count keeps arc spacing near 15. For r=118, 2π·118/15 ≈ 49.4 rounds to 49;
                // for r=142, ≈ 59.5 rounds to 59.
                int n = Mathf.RoundToInt(Mathf.PI * 2 * r / 15f);
                for (int i = 0; i < n; i++)
                {
                    // The 0.5·ri term turns ring 1 by half a slot and ring 2 by a whole slot, so
                    // adjacent rings do not start on the same angle.
                    Vector2 p = Dir((i + 0.5f * ri) * 360f / n) * r;
                    // The axis test runs before the garden test, so a slot inside an avenue band
                    // becomes neither a house nor a garden.
                    if (NearAxis(p, 9f)) continue;
                    // On the middle ring, every sixth slot (i = 0, 6, 12, …) gets a garden lot
                    // instead of a house.
                    if (ri == 1 && i % 6 == 0) { Garden(p.x, g, p.y); continue; }
                    // -p.normalized points from the house back to the origin, and House uses it to
                    // choose the wall that gets the door.
                    House(p.x, g, p.y, C(H[(i + ri) % H.Length]), C(R[(i * 3 + ri) % R.Length]), -p.normalized);
                }
            }

            // merchant stalls on the diagonals, between spokes
            for (int k = 0; k < 4; k++)
            {
                // Each diagonal a gets five stalls at a−14° … a+14° in 7° steps on radius 58,
                // about 7.1 units of arc apart (58·7·π/180).
                float a = 45f + k * 90f;
                for (int j = -2; j <= 2; j++)
                {
                    Vector2 p = Dir(a + j * 7f) * 58f;
                    // With j ≥ −2, k+j+5 is at least 3, so the modulo never sees a negative index.
                    Stall(p.x, g, p.y, C(R[(k + j + 5) % R.Length]));
                }
            }

            // fountains on the diagonals, 74 out
            for (int k = 0; k < 4; k++)
            {
                // Four fountains sit at 45°, 135°, 225° and 315°, 74 from the centre.
                Vector2 p = Dir(45f + k * 90f) * 74f;
                Fountain(p.x, g, p.y);
            }

            // lamp posts on both sides of every avenue
            for (int s = 0; s < 4; s++)
            {
                Vector2 outDir = Dir(s * 90f);
                // side is outDir turned a quarter turn, so ±4.6·side places one lamp on each kerb
                // of the avenue.
                Vector2 side = new Vector2(-outDir.y, outDir.x);
                // Lamps start 30 out and repeat every 16 until HubRadius. The basket loop below
                // walks the same d values and 4.6 offsets, so its arms and baskets land on these
                // posts for every d that both loops reach.
                for (float d = 30f; d < HubRadius; d += 16f)
                    foreach (int o in new[] { -1, 1 })
                    {
                        Vector2 lp = outDir * d + side * 4.6f * o;
                        Lamp(lp.x, Ground(lp.x, lp.y), lp.y);
                    }
            }

            // hanging flower baskets on the avenue lamps; between the house rings,
            // planter beds with benches, flower pots and small oaks
            {
                // kinLamp is the bloom palette for baskets, beds and pots. It is indexed modulo
                // its seven entries using the block number, so colours roll along each avenue.
                string[] kinLamp = { "ff8fc0", "ffd34d", "ffffff", "b88aff", "ff7a5a", "8ad8ff", "ff5a7a" };
                for (int av = 0; av < 4; av++)
                {
                    Vector2 outDir = Dir(av * 90f);
                    Vector2 side = new Vector2(-outDir.y, outDir.x);
                    // alongX records which world axis the avenue runs along, and the block pieces
                    // below swap their x and z sizes with it.
                    bool alongX = Mathf.Abs(outDir.x) > 0.5f;
                    // d = 30, 46, …, 222 gives thirteen blocks per kerb, each 16 long, with its
                    // bed centred 8 past d.
                    for (float d = 30f; d < 238f; d += 16f)
                    {
                        // no planter bed where a house ring or fountain ring crosses the avenue
                        bool onFlower = false;
                        // A block loses its bed when the bed centre d+8 lies within 11.5 of a
                        // fountain, house or lamp ring. For example, d=62 puts the centre at 70,
                        // only 4 from the fountain ring at 74, so that block keeps just its lamp
                        // dressing.
                        foreach (float rr in new[] { 74f, FKArenaR, 118f, 142f, 163.5f })
                            if (Mathf.Abs(d + 8f - rr) < 11.5f) onFlower = true;
                        // ch is the block number (d=30 gives 1, d=46 gives 2). It rotates colours
                        // and alternates benches and oaks.
                        int ch = (int)(d / 16f);
                        foreach (int o in new[] { -1, 1 })
                        {
                            Vector2 lp = outDir * d + side * 4.6f * o;
                            float lg = Ground(lp.x, lp.y);
                            // lamp arm
                            Vector2 arm = lp + side * .32f * o;
                            // The arm runs 0.32 from the post, away from the avenue centreline,
                            // with its long side turned across the avenue by alongX.
                            Cube(arm.x, lg + 2.86f, arm.y, alongX ? .08f : .64f, .08f, alongX ? .64f : .08f, C(""), false, false, false);
                            // basket: chain, rim, base, soil, blooms, trailing stems
                            Vector2 bk = lp + side * .6f * o;
                            // Chain, rim, base and soil hang at 0.6 out, the tip of the arm.
                            Cube(bk.x, lg + 2.6f, bk.y, .03f, .26f, .03f, C("4a4652"), false, false, false);
                            Cube(bk.x, lg + 2.36f, bk.y, .5f, .12f, .5f, C("7a5236"), false, false, false);
                            Cube(bk.x, lg + 2.28f, bk.y, .36f, .08f, .36f, C("6a4630"), false, false, false);
                            Cube(bk.x, lg + 2.48f, bk.y, .46f, .06f, .46f, Sw(C(""), .3f), false, false, false);
                            for (int f = 0; f < 5; f++)
                            {
                                // 1.256 is about 2π/5, so the five blooms sit evenly round a 0.16
                                // circle. The +2 for o>0 shifts the palette so the two kerbs
                                // differ.
                                float fa = f * 1.256f;
                                Cube(bk.x + Mathf.Cos(fa) * .16f, lg + 2.54f, bk.y + Mathf.Sin(fa) * .16f, .12f, .1f, .12f,
                                    Sw(C(kinLamp[(ch + f + (o > 0 ? 2 : 0)) % kinLamp.Length]), .5f), false, false, false);
                            }
                            // Three trailing stems hang below the basket at fixed offsets.
                            foreach (Vector2 st in new[] { new Vector2(.2f, .2f), new Vector2(-.2f, .1f), new Vector2(.05f, -.21f) })
                                Cube(bk.x + st.x, lg + 2.12f, bk.y + st.y, .05f, .34f, .05f, Sw(C("5fae52"), .8f), false, false, false);

                            if (!onFlower)
                            {
                                // planter bed: kerb, rim, soil, hedge, a row of flowers
                                Vector2 bed = outDir * (d + 8f) + side * 6.2f * o;
                                float bg = Ground(bed.x, bed.y);
                                // The bed is 11 long along the avenue and 1.8 deep across it, and
                                // alongX decides which of bw and bd is the long one.
                                float bw = alongX ? 11f : 1.8f, bd = alongX ? 1.8f : 11f;
                                Cube(bed.x, bg, bed.y, bw + .4f, .3f, bd + .4f, C("a39a88"), true, false, false);
                                Cube(bed.x, bg + .3f, bed.y, bw + .44f, .06f, bd + .44f, C(""), false, false, false);
                                Cube(bed.x, bg + .3f, bed.y, bw, .1f, bd, C("4e3828"), false, false, false);
                                // The hedge is pushed 0.45 further from the avenue, which leaves
                                // the flower row on the avenue side of the bed.
                                Vector2 hedge = bed + side * .45f * o;
                                float hw = alongX ? bw : .7f, hd = alongX ? .7f : bd;
                                Cube(hedge.x, bg + .4f, hedge.y, hw, .5f, hd, C(""), false, false, false);
                                Cube(hedge.x, bg + .9f, hedge.y, hw * .96f, .12f, hd * .96f, Sw(C(""), .25f), false, false, false);
                                for (int k = 0; k < 14; k++)
                                {
                                    // along runs from −5.07 to +5.07 in 0.78 steps, inside the
                                    // bed's 5.5 half-length.
                                    float along = (k - 6.5f) * .78f;
                                    // Flowers alternate between 0.15 and 0.5 toward the avenue,
                                    // giving a staggered double row in front of the hedge.
                                    float off = k % 2 == 0 ? -.15f : -.5f;
                                    Vector2 fp = bed + outDir * along + side * off * o;
                                    // Height cycles through .22, .29 and .36 by (k·7+ch)%3,
                                    // because % and * bind left to right.
                                    float fh = .22f + (k * 7 + ch) % 3 * .07f;
                                    // k/3 is integer division, so flowers come in colour runs of
                                    // three. The +3 for o>0 offsets the far kerb's palette.
                                    string fc = kinLamp[(k / 3 + ch + (o > 0 ? 3 : 0)) % kinLamp.Length];
                                    Cube(fp.x, bg + .4f, fp.y, .05f, fh, .05f, Sw(C(""), .6f), false, false, false);
                                    Cube(fp.x + .07f, bg + .4f + fh * .45f, fp.y, .12f, .04f, .06f, Sw(C("5fae52"), .6f), false, false, false);
                                    Cube(fp.x, bg + .4f + fh, fp.y, .2f, .07f, .2f, Sw(C(fc), .7f), false, false, false);
                                    Cube(fp.x, bg + .4f + fh + .035f, fp.y, .08f, .05f, .08f, Sw(C(""), .7f), false, false, false);
                                }

                                // a bench on every other block, flanked by two flower pots
                                if ((ch + (o > 0 ? 1 : 0)) % 2 == 0)
                                {
                                    // At 4.35 out, the bench sits just inside the lamp line,
                                    // between the road and the bed.
                                    Vector2 bc = outDir * (d + 8f) + side * 4.35f * o;
                                    float bgr = Ground(bc.x, bc.y);
                                    float len = 2.4f;
                                    Vector2 run = outDir;
                                    // back points away from the avenue, so the rear posts and
                                    // backrest fall on the bed side and the seat faces the road.
                                    Vector2 back = side * o;
                                    foreach (float e in new[] { -1f, 1f })
                                    {
                                        // The legs stand ±1.008 along the avenue, which is 0.42 of
                                        // the 2.4 bench length.
                                        Vector2 leg = bc + run * (len * .42f * e);
                                        Cube(leg.x, bgr, leg.y, .1f, .42f, .1f, C(""), true, false, false);
                                        Vector2 post = leg + back * .24f;
                                        Cube(post.x, bgr, post.y, .1f, .85f, .1f, C(""), false, false, false);
                                        Vector2 rest = leg + back * .1f;
                                        Cube(rest.x, bgr + .6f, rest.y, alongX ? .1f : .5f, .08f, alongX ? .5f : .1f, C("6a4630"), false, false, false);
                                    }
                                    for (int sl = 0; sl < 3; sl++)
                                    {
                                        // Three seat slats lie across the depth at −0.16, 0 and
                                        // +0.16, alternating two wood tones.
                                        Vector2 slat = bc + back * (-.16f + sl * .16f);
                                        Cube(slat.x, bgr + .42f, slat.y, alongX ? len : .13f, .07f, alongX ? .13f : len,
                                            sl % 2 == 0 ? C("a0703f") : C("94663a"), false, false, false);
                                    }
                                    foreach (float bh in new[] { .62f, .82f })
                                    {
                                        Vector2 br = bc + back * .26f;
                                        Cube(br.x, bgr + bh, br.y, alongX ? len : .06f, .11f, alongX ? .06f : len, C("a0703f"), false, false, false);
                                    }
                                    // Each entry is (x, ground height, z, yaw). The point is
                                    // nudged 0.1 toward the road. The yaw is atan2(−back.x,
                                    // −back.y) in degrees, measured from +z toward +x, so it faces
                                    // the avenue. The add runs under a lock on the list,
                                    // serialising it with any other code that locks the same list.
                                    lock (benchSpots)
                                        benchSpots.Add(new Vector4(bc.x - back.x * .1f, bgr, bc.y - back.y * .1f, Mathf.Atan2(-back.x, -back.y) * Mathf.Rad2Deg));
                                    foreach (float e in new[] { -1f, 1f })
                                    {
                                        // One pot stands at each end of the bench, 1.8 along the
                                        // avenue from its centre (1.2 half-length plus 0.6).
                                        Vector2 pot = bc + run * (len * .5f + .6f) * e;
                                        float pg = Ground(pot.x, pot.y);
                                        Cube(pot.x, pg, pot.y, .38f, .14f, .38f, C("a8512e"), true, false, false);
                                        Cube(pot.x, pg + .14f, pot.y, .48f, .3f, .48f, C("c8663a"), true, false, false);
                                        Cube(pot.x, pg + .44f, pot.y, .58f, .08f, .58f, C("d97848"), false, false, false);
                                        Cube(pot.x, pg + .46f, pot.y, .44f, .06f, .44f, C("4e3828"), false, false, false);
                                        Cube(pot.x, pg + .52f, pot.y, .46f, .32f, .46f, Sw(C(""), .4f), false, false, false);
                                        Cube(pot.x, pg + .84f, pot.y, .3f, .16f, .3f, Sw(C("5fae52"), .5f), false, false, false);
                                        for (int pf = 0; pf < 4; pf++)
                                        {
                                            // The four blooms sit about a quarter turn apart
                                            // starting at 0.4 rad, with heights alternating 0.8
                                            // and 0.9 via pf%2.
                                            float pa = pf * 1.57f + .4f;
                                            Cube(pot.x + Mathf.Cos(pa) * .18f, pg + .8f + pf % 2 * .1f, pot.y + Mathf.Sin(pa) * .18f, .12f, .1f, .12f,
                                                Sw(C(kinLamp[(pf + ch + 4) % kinLamp.Length]), .6f), false, false, false);
                                        }
                                    }
                                }
                                // Oaks stand 9.2 out, behind the bed, on odd blocks of either kerb
                                // and only where the block has a bed.
                                if (ch % 2 == 1)
                                {
                                    Vector2 oak = outDir * (d + 8f) + side * 9.2f * o;
                                    Oak(oak.x, Ground(oak.x, oak.y), oak.y, .55f, C(""), C(""));
                                }
                            }
                        }
                    }
                }
            }

            // a ring of lamps at 163.5, off the avenues
            for (int i = 0; i < 36; i++)
            {
                // The ring has 36 lamps every 10°, offset by 5°. Any within 6 of an axis line are
                // dropped, and the rest sit at the fixed height g rather than on Ground.
                Vector2 cp = Dir(i * 360f / 36f + 5f) * 163.5f;
                if (NearAxis(cp, 6f)) continue;
                Lamp(cp.x, g, cp.y);
            }

            // low trim wall ring, open where an avenue or diagonal crosses it
            float trimR = 244f;
            // Blocks are placed about 3 apart: 2π·244/3 ≈ 511.0 gives 511 blocks. Each is 3.2
            // wide, so neighbours overlap slightly.
            int trimN = Mathf.RoundToInt(2 * Mathf.PI * trimR / 3f);
            for (int i = 0; i < trimN; i++)
            {
                float deg = i * 360f / trimN;
                // aDeg is the angular distance from deg to the nearest multiple of 45°.
                float aDeg = Mathf.Abs(Mathf.DeltaAngle(deg, Mathf.Round(deg / 45f) * 45f));
                Vector2 q = Dir(deg) * trimR;
                float gq = Ground(q.x, q.y);
                // Turning aDeg into arc length at radius 244 leaves a gap 14 wide at all eight
                // directions. For example, 1° off gives π/180·244 ≈ 4.3 < 7, so that block is
                // skipped; the half-gap is about 1.64°.
                if (aDeg * Mathf.Deg2Rad * trimR < 7f) continue; // road gap
                // Even and odd blocks alternate two shades, and only even blocks get the cap on
                // top.
                Cube(q.x, gq, q.y, 3.2f, 2.2f, 3.2f, i % 2 == 0 ? C("171d29") : C("1b2332"), true, false, false);
                if (i % 2 == 0) Cube(q.x, gq + 2.2f, q.y, 1.2f, .6f, 1.2f, C("2f8a7a"), true, false, false);
            }

            // airy pavilions on the trim ring every 45°: two pillars and a lintel each
            for (int i = 0; i < 8; i++)
            {
                Vector2 dir = Dir(i * 45f);
                Vector2 side = new Vector2(-dir.y, dir.x);
                foreach (int o in new[] { -1, 1 })
                {
                    // Placing the pillars 7.5 across puts each one just outside the 7-unit
                    // half-gap left in the wall.
                    Vector2 p = dir * trimR + side * 7.5f * o;
                    float gp = Ground(p.x, p.y);
                    // Each pillar is 9 tall, with a cap at 9 and a top block at 9.8.
                    Cube(p.x, gp, p.y, 2.6f, 9f, 2.6f, C("e8e4da"), true, false, false);
                    Cube(p.x, gp + 9f, p.y, 3.4f, .8f, 3.4f, C("3a9dd6"), true, false, false);
                    Cube(p.x, gp + 9.8f, p.y, .8f, 1.4f, .8f, C("ffd86e"), false, true, false);
                }
                Vector2 peak = dir * trimR;
                // The lintel is 15 long and sits at 7.6 between the pillars. Its long side runs
                // along z when |dir.x| > 0.5 and along x otherwise.
                Cube(peak.x, Ground(peak.x, peak.y) + 7.6f, peak.y,
                    Mathf.Abs(dir.x) > .5f ? 2.4f : 15f, 1.4f,
                    Mathf.Abs(dir.x) > .5f ? 15f : 2.4f, C("d9b75a"), false, false, false);
            }

            // giant trees further out, off the avenues
            for (int i = 0; i < ElfSpotStoreKeeper; i++)
            {
                // Trees sit at 18°, 54°, … in 36° steps, with radius alternating between 196 and
                // 218 by i%2.
                Vector2 p = Dir(i * 36f + 18f) * (196f + (i % 2) * 22f);
                if (NearAxis(p, 14f)) continue;
                // Scale cycles through 1.1, 1.22 and 1.34 with i%3.
                float scale = 1.1f + (i % 3) * 0.12f;
                GiantTree(p.x, Ground(p.x, p.y), p.y, scale, 3);
            }
        }

        // A flower garden: raised lot with voxel flowers and an oak
        private void Garden(float x, float g, float z)
        {
            // A 9×9 raised lot is laid first, with an 8×8 top 0.3 higher.
            Cube(x, g, z, 9, .3f, 9, C("a89f8f"), true, false, false);
            Cube(x, g + .3f, z, 8, .25f, 8, C("5fae52"), false, false, false);
            string[] F = { "ff8fc0", "ffd34d", "ffffff", "b88aff", "ff7a5a" };
            for (int i = 0; i < ElfSpotRuneOrb; i++)
            {
                float a = i / 16f * 2 * Mathf.PI;
                // The flowers ring the oak on a radius-3 circle, with colours cycling through
                // five.
                Cube(x + Mathf.Cos(a) * 3, g + .55f, z + Mathf.Sin(a) * 3, .6f, .4f, .6f, C(F[i % F.Length]), false, false, false);
            }
            // The oak stands on the lot's top surface at g+0.3.
            Oak(x, g + .3f, z, .9f, C("6a4630"), C("6fbf6a"));
        }

        // A market stall: post-and-awning booth (solid posts; awning & wares are touch-through)
        private void Stall(float x, float g, float z, Color roof)
        {
            // The counter is 3.2 × 2 at the base of the stall.
            Cube(x, g, z, 3.2f, 1f, 2f, C("8a6040"), true, false, false);
            // Corner posts stand at ±1.5 in x and ±0.9 in z, just inside the counter's 1.6 × 1.0
            // half-size.
            foreach (var o in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                Cube(x + o.x * 1.5f, g, z + o.y * .9f, .18f, 2.6f, .18f, C("4a3020"), true, false, false);
            // The awning sits at 2.6, the posts' height, and overhangs the counter. The layer
            // above it is lightened 35% toward white.
            Cube(x, g + 2.6f, z, 3.8f, .25f, 2.6f, roof, false, false, false);
            Cube(x, g + 2.85f, z, 3.2f, .2f, 1.6f, Color.Lerp(roof, Color.white, .35f), false, false, false);
            string[] W = { "ff7a5a", "ffd34d", "7cc45f", "ff8fc0", "8ad8ff" };
            for (int k = 0; k < 4; k++)
                Cube(x - 1.1f + k * .72f, g + 1f, z, .5f, .35f, .5f, C(W[(k + (int)x) & 3]), false, false, false);
        }

        // A fountain: stone rim, round basin, jets, tiered centre
        private void Fountain(float x, float g, float z)
        {
            // stone rim + gutter steps communicating with the four corner spouts
            for (int i = 0; i < 28; i++)
            {
                float a = i / 28f * 2 * Mathf.PI;
                float X = x + Mathf.Cos(a) * 4.35f, Z = z + Mathf.Sin(a) * 4.35f;
                // 28 blocks 1.15 wide sit on radius 4.35. Their spacing, 2π·4.35/28 ≈ 0.98, is
                // less than their width, so the rim closes.
                Cube(X, g, Z, 1.15f, .85f, 1.15f, i % 2 == 0 ? C("ded7c6") : C("cfc5ae"), true, false, false);
                Cube(X, g + .85f, Z, 1.25f, .14f, 1.25f, C("ebe4d4"), false, false, false);
                // i%7==0 hits i = 0, 7, 14 and 21, giving four spouts a quarter turn apart, 4.9
                // out.
                if (i % 7 == 0)
                    Cube(Mathf.Cos(a) * 4.9f + x, g, Mathf.Sin(a) * 4.9f + z, .7f, .35f, .7f, C("b8ae98"), false, false, false);
            }
            // basin: checkered stone floor + water surface (two shades)
            for (float iz = -3.6f; iz <= 3.6f; iz += 1.2f)
                for (float ix = -3.6f; ix <= 3.6f; ix += 1.2f)
                    if (ix * ix + iz * iz < 15.21f)
                        Cube(x + ix, g, z + iz, 1.2f, .12f, 1.2f,
                            ((int)((ix + iz) * 2) & 1) == 0 ? C("3d909a") : C("24667f"), false, false, false);
            // The basin tiles above keep only grid points with ix²+iz² < 15.21, within radius 3.9
            // and inside the rim at 4.35. Six jets follow at 0.3 + 1.1k rad on radius 2.6.
            for (int k = 0; k < 6; k++)
            {
                float a = k * 1.1f + .3f;
                Cube(x + Mathf.Cos(a) * 2.6f, g + .12f, z + Mathf.Sin(a) * 2.6f, .35f, .12f, .3f, C("9fd9e0"), false, false, false);
            }
            // centre pillar, bowl, upper lip, crown, spray
            Cube(x, g, z, 1.5f, .5f, 1.5f, C("cfc5ae"), true, false, false);
            // The column rises from 0.5 to 2.3, with a band at 1.2 wrapped around it.
            Cube(x, g + .5f, z, 1f, 1.8f, 1f, C("d3c8b3"), true, false, false);
            Cube(x, g + 1.2f, z, 1.25f, .18f, 1.25f, C("d9b75a"), false, false, false);
            // The crown blocks sit on radius 1.45 at height 2.2, level with the wide bowl plate.
            for (int i = 0; i < ElfSpotRuneTable; i++)
            {
                float a = i / 12f * 2 * Mathf.PI;
                Cube(x + Mathf.Cos(a) * 1.45f, g + 2.2f, z + Mathf.Sin(a) * 1.45f, .55f, .35f, .55f, C("ebe4d4"), false, false, false);
            }
            Cube(x, g + 2.2f, z, 2.6f, .18f, 2.6f, C("ebe4d4"), false, false, false);
            // A thin water film covers the bowl, and the spray column reaches 3.3, where a block
            // caps it.
            Cube(x, g + 2.38f, z, 2.2f, .06f, 2.2f, C("9fd9e0"), false, false, false);
            Cube(x, g + 2.4f, z, .45f, .9f, .45f, C("bfe7ea"), false, false, false);
            Cube(x, g + 3.3f, z, .32f, .32f, .32f, C("e8fbff"), false, true, false);
        }

        /// <summary>
        /// Records a light point at g+3.5 (the post height 3.2 plus half the 0.6 head), then builds
        /// the post and head. The lampSpots add is locked the same way as the bench list.
        /// </summary>
        private void Lamp(float x, float g, float z)
        {
            lock (lampSpots)
                lampSpots.Add(new Vector3(x, g + 3.5f, z));
            Cube(x, g, z, .3f, 3.2f, .3f, C("3a3440"), true, false, false);
            Cube(x, g + 3.2f, z, .6f, .6f, .6f, C("ffe2a8"), false, true, true);
        }

        // ------------------------------------------------------- Elven Towns

        private void BuildCapitals()
        {
            // Capitals use base height 2.5, half a unit above the hub's 2.
            float g = 2.5f;
            for (int s = 0; s < Capitals.Length; s++)
            {
                var cp = Capitals[s];
                var crownC = FactionColors[s];
                // Capitals 0 and 1 get their own stone colour, and any higher index shares the
                // third. FactionColors needs an entry for every capital index.
                Color stone = s == 0 ? C("2a1e31") : s == 1 ? C("241e2e") : C("24201f");
                // stoneD is stone shifted 20% toward black. It is used for alternate courses, gate
                // lintels and tower shafts.
                Color stoneD = Color.Lerp(stone, Color.black, .2f);

                // gated wall ring with alternating courses, open at the ward gates
                const int N = 96;
                // The wall has 96 segments, each 3.75° wide, on radius CapitalWall around cp.
                for (int i = 0; i < N; i++)
                {
                    float deg = i * 360f / N;
                    // Inside a gate angle (7° tolerance), only a lintel at g+5 is placed, so the
                    // passage below stays open.
                    bool gap = IsGateDeg(s, deg, 7f);
                    Vector2 q = cp + Dir(deg) * CapitalWall;
                    if (gap)
                        Cube(q.x, g + 5f, q.y, 4.4f, 1.6f, 4.4f, stoneD, true, false, false); // lintel only
                    else
                    {
                        // Segments alternate the two stone shades, and even segments also get a
                        // crown block.
                        Cube(q.x, g, q.y, 4.4f, 6, 4.4f, i % 2 == 0 ? stone : stoneD, true, false, false);
                        if (i % 2 == 0) Cube(q.x, g + 6, q.y, 1.4f, 1.0f, 1.4f, stone, true, false, false); // crown course
                    }
                }

                // towers around the wall, sigil banner on a short mast
                for (int o = 0; o < ElfSpotRuneTable; o++)
                {
                    // Towers go every 30°, starting 15° past the capital's base angle, and one
                    // that falls in a gate window (6°) is moved.
                    float deg = CapitalBaseDeg(s) + o * 30 + 15;
                    if (IsGateDeg(s, deg, 6f)) deg += LotHalf; // never in a gate
                    Vector2 q = cp + Dir(deg) * CapitalWall;
                    Cube(q.x, g, q.y, 6, LotHalf, 6, stoneD, true, false, false);
                    // A platform sits at g+10, with a mast above it and a faction banner offset 1
                    // in x.
                    Cube(q.x, g + 10f, q.y, 7, 1, 7, stone, true, false, false);
                    Cube(q.x, g + 11f, q.y, .3f, 4, .3f, C("3a2418"), false, false, false);
                    Cube(q.x + 1, g + 13.4f, q.y, 2, 1.4f, .1f, FactionColors[s], false, false, false);
                }

                // keep: broad base, upper storey, crown course, spire and banner
                Cube(cp.x, g, cp.y, 14f, 9, 14f, stone, true, false, false);
                // The keep stacks a 9 base, a 1 ledge, a 7 upper storey, a 1 crown course and a 6
                // spire, with the banner at 21.8.
                Cube(cp.x, g + 9, cp.y, 15, 1, 15, stoneD, true, false, false);
                Cube(cp.x, g + 10, cp.y, 8, 7, 8, stone, true, false, false);
                Cube(cp.x, g + 17, cp.y, 9, 1, 9, crownC, true, false, false);
                Cube(cp.x, g + 18, cp.y, 1, 6, 1, C(""), false, false, false);
                Cube(cp.x + 1.8f, g + 21.8f, cp.y, 3, 2, .12f, crownC, false, true, false);

                // inward is the unit vector from the capital toward the world origin, where the
                // hub is built.
                Vector2 inward = -cp.normalized;

                // keep door facing the hub
                Vector2 door = cp + inward * 7.1f;
                // The door sits 7.1 from the centre along inward, just past the keep base's 7
                // half-width.
                Cube(door.x, g, door.y, 3, 4, 3, C("3a2418"), false, false, false);

                // two rings of houses inside the wall, clear of the gates
                for (int tier = 0; tier < 2; tier++)
                {
                    int cnt = tier == 0 ? ElfSpotStoreKeeper : ElfSpotRuneOrb;
                    float rad = tier == 0 ? 30f : LairR;
                    for (int hi = 0; hi < cnt; hi++)
                    {
                        // The half-slot term 180/cnt puts slot edges, not houses, on the base
                        // angle. The inner ring clears gates by 13° and the outer ring by 9°.
                        float deg = CapitalBaseDeg(s) + hi * (360f / cnt) + 180f / cnt;
                        if (IsGateDeg(s, deg, tier == 0 ? 13f : 9f)) continue;
                        Vector2 hp = cp + Dir(deg) * rad;
                        // Facing cp−hp turns each door toward the keep. Roofs are darkened 0.25 on
                        // the inner ring and 0.35 on the outer ring.
                        House(hp.x, g, hp.y, C("f2ece0"), Color.Lerp(crownC, Color.black, .25f + .1f * tier), (cp - hp).normalized);
                    }
                }

                // eight lamps around the keep, lit in the faction colour
                for (int l = 0; l < 8; l++)
                {
                    // Eight lamps stand every 45° on radius 20. They are built with Cube directly,
                    // so unlike Lamp they are not added to lampSpots.
                    Vector2 lp = cp + Dir(l * 45f) * 20f;
                    Cube(lp.x, g, lp.y, .3f, 3f, .3f, C("3a3440"), true, false, false);
                    Cube(lp.x, g + 3f, lp.y, .6f, .6f, .6f, crownC, false, true, false);
                }
            }
        }

        // one small house: plinth, corner posts, walled cabin, stepped roof,
        // chimney, and a door facing the plaza with lit windows and flower boxes.
        private void House(float x, float g, float z, Color wall, Color roof, Vector2 toCenter)
        {
            // The house is 7 wide in x and 6 deep in z, with walls 3.2 tall on a 0.35 plinth.
            // Every offset below assumes these sizes.
            float w = 7, d = 6, h = 3.2f;
            Cube(x, g, z, w + 0.6f, 0.35f, d + 0.6f, C("a89f8f"), true, false, false); // plinth
            Cube(x, g + 0.35f, z, w, h, d, wall, true, false, false); // walls
            // timber corner posts + one mid-rail band, so houses don't read as one slab
            Color post = C("4a3020");
            // Posts stand at the four wall corners, ±3.5 in x and ±3 in z.
            foreach (var c2 in new Vector2[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                Cube(x + c2.x * (w / 2), g + 0.35f, z + c2.y * (d / 2), 0.45f, h + 0.1f, 0.45f, post, true, false, false);
            // The rail runs 55% of the way up the walls, 0.1 wider than them.
            Cube(x, g + 0.35f + h * 0.55f, z, w + 0.1f, 0.25f, d + 0.1f, post, false, false, false);
            // top is the top of the walls, where the roof starts.
            float top = g + 0.35f + h;
            // stepped roof: an eave and three narrowing tiers
            bool wasBottoms = cubeBottoms;
            cubeBottoms = true; // a roof is fully closed: no jump-through soffit
            Cube(x, top, z, w + 1.2f, 0.6f, d + 1.2f, roof, true, false, false); // eave
            // The tiers shrink in depth to 5, 3 and 1, so the ridge runs along x, and each tier is
            // darker than the one below.
            Cube(x, top + 0.6f, z, w + 0.4f, 0.6f, d - 1.0f, roof, true, false, false);
            Cube(x, top + 1.2f, z, w - 0.4f, 0.6f, d - 3.0f, Color.Lerp(roof, Color.black, .15f), true, false, false);
            Cube(x, top + 1.8f, z, w - 1.2f, 0.4f, d - 5.0f, Color.Lerp(roof, Color.black, .3f), true, false, false);
            cubeBottoms = wasBottoms;
            // chimney neck on the ridge, away from the door
            Cube(x + w * 0.3f, top + 0.6f, z + 0.8f, 0.7f, 2, 0.7f, C("8a8070"), true, false, false);
            // door on the side facing the plaza, with two glowing windows
            bool xDoor = Mathf.Abs(toCenter.x) > Mathf.Abs(toCenter.y);
            // xDoor picks the x face when toCenter's x part is larger, and ties go to the z face.
            // Unity's Mathf.Sign returns 1 for 0. For example, toCenter (−0.8, 0.6) gives xDoor
            // with s = −1, putting the door on the −x face at x−3.55.
            float s = xDoor ? Mathf.Sign(toCenter.x) : Mathf.Sign(toCenter.y);
            Color glow = C("ffe7b6"); // warm lit windows
            if (xDoor)
            {
                float fx = x + s * (w / 2 + 0.05f);
                // The door slab is 0.2 thick on the face, 2.1 tall and 1.3 wide.
                Cube(fx, g + 0.35f, z, .2f, 2.1f, 1.3f, C("4a3020"), false, false, false); // lintel only — no posts in the doorway
                // The windows sit 2.0 either side of the door, within the 3 half-depth.
                Cube(fx, g + 1.6f, z - 2.0f, 0.15f, 0.9f, 0.9f, glow, false, true, true);
                Cube(fx, g + 1.6f, z + 2.0f, 0.15f, 0.9f, 0.9f, glow, false, true, true);
            }
            else
            {
                // A z-facing door sits at z ± 3.05, with windows 2.2 either side, within the 3.5
                // half-width.
                float fz = z + s * (d / 2 + 0.05f);
                Cube(x, g + 0.35f, fz, 1.3f, 2.1f, .2f, C("4a3020"), false, false, false);
                Cube(x - 2.2f, g + 1.6f, fz, 0.9f, 0.9f, 0.15f, glow, false, true, true);
                Cube(x + 2.2f, g + 1.6f, fz, 0.9f, 0.9f, 0.15f, glow, false, true, true);
            }
            // flower boxes under the windows, opposite wall gets none (walking only)
            Color petal = C("ffc2dd");
            Color[] blooms = { C("ff8fc0"), C("ffd34d"), C("b88aff"), C("8ad8ff") };
            // The hash takes Abs before %, so petalOff is 0..3, and a house at the same position
            // always gets the same boxes.
            int petalOff = (int)Mathf.Abs(x * 7.3f + z * 3.1f) % blooms.Length; // same house → same box
            // The loop runs with sgn = −1 and then +1, one pass per window beside the door.
            for (int sgn = -1; sgn <= 1; sgn += 2)
            {
                if (xDoor)
                {
                    // The boxes sit 0.12 out from the door face, under each window.
                    float bx = x + s * (w / 2 + 0.12f), bz = z + sgn * 2.0f;
                    Cube(bx, g + 1.5f, bz, .12f, 1.1f, 1.15f, petal, false, false, false);        // soil box
                    Cube(bx + s * .12f, g + 1.38f, bz, .35f, .18f, 1.2f, C("7a5236"), false, false, false);
                    // (petalOff + sgn + 4) % 4 makes the two boxes differ by two colours. For
                    // example, petalOff 1 gives 0 and 2.
                    Cube(bx + s * .16f, g + 1.56f, bz, .25f, .16f, 1f, blooms[(petalOff + sgn + 4) % blooms.Length], false, false, false);
                    // lit windows on the other walls
                    Cube(x - s * (w / 2 + 0.05f), g + 1.6f, z + sgn * 1.6f, 0.15f, 0.8f, 0.8f, glow, false, true, true);
                    Cube(x + sgn * 1.8f, g + 1.6f, z + (d / 2 + 0.05f), 0.8f, 0.8f, 0.15f, glow, false, true, true);
                    Cube(x + sgn * 1.8f, g + 1.6f, z - (d / 2 + 0.05f), 0.8f, 0.8f, 0.15f, glow, false, true, true);
                }
                else
                {
                    float bz = z + s * (d / 2 + 0.12f), bx = x + sgn * 2.2f;
                    Cube(bx, g + 1.5f, bz, 1.15f, 1.1f, .12f, petal, false, false, false);
                    Cube(bx, g + 1.38f, bz + s * .12f, 1.2f, .18f, .35f, C("7a5236"), false, false, false);
                    Cube(bx, g + 1.56f, bz + s * .16f, 1f, .16f, .25f, blooms[(petalOff + sgn + 4) % blooms.Length], false, false, false);
                    // In this branch, each pass adds a window on the back face and one on each x
                    // face.
                    Cube(x + sgn * 1.6f, g + 1.6f, z - s * (d / 2 + 0.05f), 0.8f, 0.8f, 0.15f, glow, false, true, true);
                    Cube(x + (w / 2 + 0.05f), g + 1.6f, z + sgn * 1.4f, 0.15f, 0.8f, 0.8f, glow, false, true, true);
                    Cube(x - (w / 2 + 0.05f), g + 1.6f, z + sgn * 1.4f, 0.15f, 0.8f, 0.8f, glow, false, true, true);
                }
            }
            // eave overhang (soffit), closed from below
            cubeBottoms = true;
            // The soffit sits just under the roof line, 1.3 wider than the walls in the darkest
            // roof tone. It is built with cubeBottoms on, and the flag is restored right after.
            Cube(x, top - .05f, z, w + 1.3f, .12f, d + 1.3f, Color.Lerp(roof, Color.black, .35f), false, false, false); // soffit
            cubeBottoms = wasBottoms;
            // name placard above the door
            if (xDoor) Cube(x + s * (w / 2 + 0.25f), g + 2.3f, z + 1.1f, 0.3f, 0.4f, 0.3f, glow, false, true, true);
            else Cube(x + 1.1f, g + 2.3f, z + s * (d / 2 + 0.25f), 0.3f, 0.4f, 0.3f, glow, false, true, true);
        }
    }
}
