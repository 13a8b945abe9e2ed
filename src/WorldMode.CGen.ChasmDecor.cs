/*
 * Dresses a cave level with decorative set pieces: broken bridges over chasms, shrines, statues,
 * cages, bone fields, alcove props with glowing eyes and mist, the central Heart, and random
 * per-room floor scatter. Every method draws into the shared CaveKit.Sink of a Reg. Pieces with
 * the solid flag go into g.geo, the rest into s.deco or g.crk, and glows and lights are added as
 * well. Placement reads the grid arrays kind, mark and fDist through IdxAt and FloorYAt, and
 * MarkSolid reserves the spot a prop occupies. Particle loops draw only from g.rp and are scaled
 * by s.particles, so changing the particle amount never shifts the g.rd sequence used for the
 * shapes.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using Random = System.Random;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        private sealed partial class CGen {
            /// <summary>
            /// Builds two broken walkways reaching from opposite rims of a chasm toward its centre
            /// p0, then adds a deep glowing column, a light, a broad glow and drifting particles.
            /// All bridge boxes are aligned to the world X or Z axis, whichever is closest to the
            /// chasm normal.
            /// </summary>
            private void Bridge(Reg g, Chasm ch) {
                CaveKit.Sink s = g.s; Random rd = g.rd; Random rg = g.rg; CaveKit.Pal pl = g.pal;
                Color wall = Dk(Color.Lerp(pl.wall, CHex("8a8494"), 0.35f));
                Color glow = Color.Lerp(wall, Color.black, AltarStepRise); glow.a = 1f;
                // Ties go to X, so a normal with equal X and Z parts gives an X-aligned bridge.
                bool dx = Mathf.Abs(ch.n.x) >= Mathf.Abs(ch.n.z);
                // inw is a unit axis vector pointing the same way as the normal's dominant
                // component; Unity's Mathf.Sign returns 1 for zero.
                Vector3 inw = dx ? new Vector3(Mathf.Sign(ch.n.x), 0, 0) : new Vector3(0, 0, Mathf.Sign(ch.n.z));
                // tan is inw turned a quarter turn in the XZ plane, the sideways direction used
                // for the railings and the offset column.
                Vector3 tan = new Vector3(-inw.z, 0, inw.x);
                // Distance from p0 to each rim. The half-width plus a 1.6 margin is divided by how
                // closely inw lines up with n, so a slanted chasm pushes the rims further out;
                // with a perfect match and hw = 3 this gives 4.6. The Max keeps the divisor from
                // dropping below RollTime.
                float tMax = (ch.hw + 1.6f) / Mathf.Max(RollTime, Mathf.Abs(Vector3.Dot(inw, ch.n)));
                for (int side = -1; side <= 1; side += 2) {
                    // side = -1 and +1 place the two starts on opposite sides of p0.
                    Vector3 start = ch.p0 + inw * (side * tMax);
                    float len = tMax * (NarrIn + F(rd) * AltarStepRise);
                    // Segments begin 1.5 units behind the rim so the deck is anchored in the
                    // ground, and step one unit toward p0 until len.
                    for (float tl = -1.5f; tl < len; tl++) {
                        Vector3 c = start - inw * (side * tl);
                        // The last two units get a random half-width of 1 to 1.4 instead of 1.5,
                        // which frays the broken end.
                        float narrow = tl > len - 2f ? 1f + F(rd) * 0.4f : 1.5f;
                        FBox(s, s.deco, c, inw, 0.52f, narrow, Y - 0.55f, Y + 0.18f, wall);
                        // tl runs -1.5, -0.5, 0.5 and so on, so (int)(tl + 2) is 0, 1, 2 and so
                        // on, and railing posts stand on every other segment starting with the
                        // first.
                        if ((int)(tl + 2) % 2 == 0) {
                            FBox(s, s.deco, c + tan * 1.45f, inw, 0.12f, 0.12f, Y + 0.18f, Y + NormDmg, glow);
                            // Near the broken end only one railing post is kept.
                            if (tl < len - 2f) FBox(s, s.deco, c - tan * 1.45f, inw, 0.12f, 0.12f, Y + 0.18f, Y + NormDmg, glow);
                        }
                    }
                    // end is the tip of the deck, len units in from start.
                    Vector3 end = start - inw * (side * len);
                    // Three chunks hang below the broken end, each 0.9 lower than the last, with a
                    // random height and a sideways offset within ±1 along tan.
                    for (int k = 0; k < 3; k++)
                        FBox(s, s.deco, end + tan * ((F(rd) - 0.5f) * 2f), inw, NarrOut, NarrOut,
                            Y - 1.6f - k * 0.9f - F(rd), Y - 0.6f - k * 0.9f, glow);
                    // Six stacked blocks hang below the rim on the outward side of start, dropping
                    // 2 units each and alternating wall and glow colours.
                    for (int k = 0; k < 6; k++)
                        FBox(s, s.deco, start + inw * (side * 0.6f), inw, 0.9f, 1.2f,
                            Y - 1.5f - k * 2f, Y - 0.5f - k * 2f, k % 2 == 0 ? wall : glow);
                    // A landing sits StageH beyond the rim, away from the chasm. It is added only
                    // if there is floor there, and it goes into g.geo as solid.
                    Vector3 tip = start + inw * (side * StageH);
                    if (FloorAt(tip)) {
                        float hw = 0.9f + F(rg) * NarrOut;
                        s.Box(g.geo, new Vector3(tip.x - hw, Y, tip.z - hw), new Vector3(tip.x + hw, Y + NormDmg, tip.z + hw), glow, true);
                        s.Post(tip.x + 0.4f, tip.z - NarrOut, 0.5f, 0.4f, Y + NormDmg, Y + 1.6f, wall);
                    }
                }
                // A deep glowing slab stands 3 units to the side of the chasm centre.
                FBox(s, s.deco, ch.p0 + tan * 3f, inw, 1.4f, 2f, Y - MemR, Y - 17f, glow);
                AddLight(ch.p0 + Vector3.up * (Y - 6f), CorruptPurple, AltarTopR, 1.2f, 3);
                s.Glow(new Vector3(ch.p0.x, Y - 4f, ch.p0.z), CaveKit.A(CorruptPurple, AltarStepRise), ch.hw * 3f, 0, 0, F(rd));
                // The particle count is FarCell scaled by the graphics particle factor and
                // rounded, so it can be zero.
                int n = Mathf.RoundToInt(FarCell * s.particles);
                for (int i = 0; i < n; i++) {
                    // Samples spread over the full chasm length along ch.t and across ±hw/2 along
                    // ch.n.
                    Vector3 p = ch.p0 + ch.t * ((F(g.rp) - 0.5f) * ch.len) + ch.n * ((F(g.rp) - 0.5f) * ch.hw);
                    s.Glow(new Vector3(p.x, Y - 6f + F(g.rp) * 7f, p.z), CaveKit.A(CorruptPurple, 0.5f),
                        0.1f, 1, 1.5f + F(g.rp), F(g.rp));
                }
            }
            /// <summary>
            /// Adds a non-solid axis-aligned box to list l. hn is the half-extent along n's
            /// dominant axis and ha the half-extent across it; for n = (0,0,-1), hx = ha and hz =
            /// hn. y0 and y1 are the absolute bottom and top.
            /// </summary>
            private static void FBox(CaveKit.Sink s, List<WorldGen.Box> l, Vector3 c, Vector3 n, float hn, float ha, float y0, float y1, Color col, bool glow = false) {
                bool dx = Mathf.Abs(n.x) >= Mathf.Abs(n.z);
                float hx = dx ? hn : ha, hz = dx ? ha : hn;
                s.Box(l, new Vector3(c.x - hx, y0, c.z - hz), new Vector3(c.x + hx, y1, c.z + hz), col, false, glow);
            }

            // ----- decorative set pieces -----
            private void Shrine(Reg g, Vector3 p) {
                // Builds a shrine at p: stepped base, altar and cap, a glowing rune slot, corner
                // posts of random height, candles, a crystal column, floor rune decals, radial
                // cracks and a light.
                CaveKit.Sink s = g.s; Random rd = g.rd; CaveKit.Pal pal = g.pal;
                // Reserves the shrine footprint so later placement steers clear of it.
                MarkSolid(p, GalHoldY);
                Color stone = Dk(Color.Lerp(pal.wall, CHex("6a6474"), 0.5f));
                Color darker = Color.Lerp(stone, Color.black, 0.2f); darker.a = 1f;
                // Half-widths of three square tiers. Tier i reaches Y + 0.15, 0.30 or 0.45 and the
                // tiers alternate stone and darker colours.
                float[] hw = { 3.2f, 2.5f, StageH };
                for (int i = 0; i < 3; i++)
                    s.Box(g.geo, new Vector3(p.x - hw[i], Y, p.z - hw[i]), new Vector3(p.x + hw[i], Y + 0.15f * (i + 1), p.z + hw[i]), i % 2 == 0 ? stone : darker, true, false);
                // The altar body spans ±NormDmg in X and ±RollTime in Z, topped by the cap post on
                // the next line.
                s.Box(g.geo, new Vector3(p.x - NormDmg, Y + NarrIn, p.z - RollTime), new Vector3(p.x + NormDmg, Y + 1.55f, p.z + RollTime), darker, true, false);
                s.Post(p.x, p.z, 1.25f, RiftClose, Y + 1.55f, Y + 1.72f, stone);
                // rune slot
                s.Post(p.x, p.z - 0.71f, 0.8f, 0.02f, Y + RiftClose, Y + 1f, CaveKit.Mul(CorruptPurple, 0.9f), true);
                // corner posts
                for (int k = 0; k < 4; k++) {
                    // k = 0..3 maps to the corners (-1,-1), (1,-1), (-1,1) and (1,1), each RuneR
                    // from the centre.
                    float dx = (k % 2 == 0 ? -1f : 1f), dz = (k < 2 ? -1f : 1f);
                    float h = 0.8f + F(rd) * StageH;
                    s.Post(p.x + dx * RuneR, p.z + dz * RuneR, 0.35f, 0.35f, Y + NarrOut, Y + NarrOut + h, stone);
                }
                // vp is the room palette with a different torch colour for the shrine candles.
                CaveKit.Pal vp = pal; vp.torch = CHex("c27aff");
                CaveKit.Candles(s, new Vector3(p.x - RollTime, Y + 1.72f, p.z), vp, rd);
                CaveKit.Candles(s, new Vector3(p.x + 1.9f, Y + NarrIn, p.z + 1.2f), vp, rd);
                CrystalColumn(s, new Vector3(p.x, Y + 2.5f, p.z), 1.6f, 0.32f, 0.1f, rd, false);
                s.Glow(new Vector3(p.x, Y + 3f, p.z), CaveKit.A(CorruptPurple, NarrOut), 3f, 0, 0, F(rd));
                // faint runes on the floor
                Color bright = Bright(rd, 1f); Color burnt = Burnt(rd);
                // Rune decals are set on a ring of radius 4 around the shrine, only on cells whose
                // kind is 1.
                for (int k = 0; k < IceRaidLevel; k++) {
                    // The angle step depends on CorruptDonutOuter, not on the loop count
                    // IceRaidLevel, so how much of the circle is covered depends on both.
                    float a = k / CorruptDonutOuter * Mathf.PI * 2f;
                    Vector3 rp = p + Dir(a) * 4f;
                    int ri = IdxAt(rp);
                    if (ri >= 0 && kind[ri] == 1) {
                        // Each decal layer sits 0.012 above the one beneath it, the burnt square
                        // under a smaller bright one, so the layers stack instead of sharing a
                        // height.
                        float fy = FloorYAt(ri) + 0.012f;
                        g.crk.Floor(rp.x - 0.32f, rp.z - 0.32f, rp.x + 0.32f, rp.z + 0.32f, fy, burnt);
                        g.crk.Floor(rp.x - 0.16f, rp.z - 0.16f, rp.x + 0.16f, rp.z + 0.16f, fy + 0.012f, bright);
                    }
                }
                // floor cracks
                for (int k = 0; k < 6; k++) FloorCrack(g, p + Dir(k / 6f * 6.28f) * 4.2f, k / 6f * 6.28f, 4f + F(rd) * 4f, 0.32f, 1, 1f);
                // A purple light floats above the altar.
                AddLight(new Vector3(p.x, Y + 3.2f, p.z), CorruptPurple, 11f, 1f, 4);
            }

            /// <summary>
            /// Builds a robed statue on a plinth at p from stacked posts. Legs, torso, robe, arms,
            /// staff, head, cap spikes and glowing face marks are all stacked from the leg height,
            /// then come two crystals, a glow and sometimes a bone pile.
            /// </summary>
            private void Statue(Reg g, Vector3 p) {
                CaveKit.Sink s = g.s; Random rd = g.rd; CaveKit.Pal pal = g.pal;
                // Reserves the statue footprint.
                MarkSolid(p, StageH);
                Color stone = Dk(Color.Lerp(pal.wall, CHex("8a8494"), NarrIn));
                Color darker = Color.Lerp(stone, Color.black, NarrOut); darker.a = 1f;
                // Shared colour for the glowing marks on the body.
                Color ey = CaveKit.Mul(CorruptPurple, 0.9f);
                // plinth + robed body + head + shoulders
                s.Box(g.geo, new Vector3(p.x - 1.3f, Y, p.z - 1.3f), new Vector3(p.x + 1.3f, Y + 1.0f, p.z + 1.3f), darker, true, false);
                s.Post(p.x, p.z, 1.38f, 1.38f, Y + RiftClose, Y + 1f, stone);
                // top is the plinth top. About 35% of statues get short legs (0.8 instead of 1.5),
                // and their right leg is also shifted 0.5 in Z.
                float top = Y + 1f; bool shortLegs = F(rd) < 0.35f; float bodyH = shortLegs ? 0.8f : 1.5f;
                s.Post(p.x - 0.38f, p.z, NarrOut, 0.32f, top, top + bodyH, stone);
                s.Post(p.x + 0.38f, p.z + (shortLegs ? 0.5f : 0f), NarrOut, 0.32f, top, top + bodyH, stone);
                // bt is where the legs end; every part above is placed relative to it, so changing
                // bodyH moves the whole upper figure.
                float bt = top + bodyH;
                s.Post(p.x, p.z, 0.75f, NarrIn, bt, bt + 1.4f, stone);         // torso
                s.Post(p.x, p.z, 0.78f, 0.48f, bt + 0.1f, bt + AltarStepRise, darker);    // robe
                s.Post(p.x, p.z - 0.46f, 0.08f, 0.02f, bt + NarrOut, bt + 1.3f, ey, true); // sash eyes
                // The glowing marks sit at z - 0.46, on the figure's -Z face.
                s.Post(p.x - NarrIn, p.z - 0.46f, 0.04f, 0.02f, bt + 0.6f, bt + NormDmg, ey, true);
                // arms
                s.Post(p.x - 0.95f, p.z, 0.22f, 0.24f, bt + 0.2f, bt + 1.35f, stone);
                // The right arm spans bt+1 to bt+2.1, higher than the left arm's bt+0.2 to
                // bt+1.35, and the staff continues up from its top.
                s.Post(p.x + 0.95f, p.z, 0.22f, 0.24f, bt + 1f, bt + 2.1f, stone); // raised
                s.Post(p.x + 0.95f, p.z, 0.07f, 0.12f, bt + 2.1f, bt + GalHoldY, darker, false); // staff
                // head + cap + spikes
                float hy = bt + 1.45f;
                // The head starts just above the torso; the cap overlaps its top by 0.03.
                s.Post(p.x, p.z, 0.33f, 0.33f, hy, hy + 0.65f, stone);
                s.Post(p.x, p.z, GlBallR, GlBallR, hy + 0.62f, hy + 0.74f, CHex("2a1a30"));
                // Three spikes sit at x offsets -0.22, 0 and 0.22; the middle one rises to 1.12
                // and the side ones to 0.98.
                for (int m = -1; m <= 1; m++)
                    s.Post(p.x + m * 0.22f, p.z, 0.06f, 0.06f, hy + 0.74f, hy + (m == 0 ? 1.12f : 0.98f), CHex("2a1a30"));
                // Three glowing face marks: one high and two lower, set 0.13 to either side.
                s.Post(p.x, p.z - HouseFloorY, 0.06f, 0.02f, hy + 0.8f, hy + 0.9f, CHex("e0a8ff"), true);
                s.Post(p.x - 0.13f, p.z - HouseFloorY, 0.05f, 0.02f, hy + 0.35f, hy + 0.42f, CHex("e0a8ff"), true);
                s.Post(p.x + 0.13f, p.z - HouseFloorY, 0.05f, 0.02f, hy + 0.35f, hy + 0.42f, CHex("e0a8ff"), true);
                // flame
                CaveKit.Crystal(s, new Vector3(p.x - RollTime, bt + 1.2f, p.z), 1f + F(rd) * 0.6f, 0.16f,
                    CHex("7a2ad8"), CHex("e0a8ff"), -0.25f, 0.1f, F(rd));
                // rune plaque
                CaveKit.Crystal(s, new Vector3(p.x - 0.55f, bt + 1.25f, p.z + 0.2f), 0.6f, 0.11f, CHex("7a2ad8"), CHex("e0a8ff"), -0.15f, AltarStepRise, F(rd));
                // A faint glow sits in front of the head.
                s.Glow(new Vector3(p.x, hy + 0.4f, p.z - 0.4f), CaveKit.A(CorruptPurple, 0.18f), 1.6f, 0, 0, F(rd));
                // Half of the statues get bones beside the plinth.
                if (F(rd) < 0.5f) CaveKit.Bones(s, new Vector3(p.x + 1.9f, Y, p.z - 1.2f), pal, rd);
            }

            /// <summary>
            /// Builds an iron cage at p with base and top plates, a hook, a ring of bars with a
            /// gap, a cross bar, bones inside and sometimes a faint glow.
            /// </summary>
            private void Cage(Reg g, Vector3 p) {
                CaveKit.Sink s = g.s; Random rd = g.rd; CaveKit.Pal pal = g.pal;
                MarkSolid(p, 1.2f);
                // Also adds a 2×2 box to the fence list, from below floor level up to the cage
                // top.
                Add(fence, new Vector3(p.x - 1f, Y - 0.5f, p.z - 1f), new Vector3(p.x + 1f, Y + GainLife, p.z + 1f), Color.white, true, false);
                // cage bars enclosing p
                Color iron = CaveKit.Prop(CHex("2a2630")); Color ironL = CaveKit.Prop(CHex("3a3440"));
                // The floor and top plates are 2×2 squares; the bars run between their heights.
                s.Post(p.x, p.z, 1.0f, 1.0f, Y, Y + 0.18f, ironL); s.Post(p.x, p.z, 1.0f, 1.0f, Y + 2.45f, Y + GainLife, ironL);
                s.Post(p.x, p.z, 0.2f, 0.2f, Y + GainLife, Y + 2.9f, iron);
                // Places up to 12 bars evenly around the edge of a 1.9-wide square.
                for (int k = 0; k < 12; k++) {
                    // t is the fraction of the way around. The chained thresholds pick a side, and
                    // (t - start) * 4 * 1.9 turns the fraction into a position along that side
                    // from -0.95.
                    float t = (float)k / 12f;
                    float cx, cz;
                    if (t < AltarStepRise) { cx = -0.95f + t * 4f * 1.9f; cz = -0.95f; }
                    else if (t < 0.5f) { cx = 0.95f; cz = -0.95f + (t - AltarStepRise) * 4f * 1.9f; }
                    else if (t < 0.75f) { cx = 0.95f - (t - 0.5f) * 4f * 1.9f; cz = 0.95f; }
                    else { cx = -0.95f; cz = 0.95f - (t - 0.75f) * 4f * 1.9f; }
                    // The bars for k = 1 and 2 are left out, which opens a gap in the cage wall.
                    if (k != 1 && k != 2) s.Post(p.x + cx, p.z + cz, 0.05f, 0.05f, Y + 0.18f, Y + 2.45f, iron);
                }
                // cross bar
                s.Post(p.x - 0.4f, p.z - 1.35f, 0.5f, 0.04f, Y + 0.2f, Y + 2.3f, iron);
                // The bones sit on the floor plate, offset by NarrOut in X.
                CaveKit.Bones(s, new Vector3(p.x - NarrOut, Y + 0.18f, p.z), pal, rd);
                // Half of the cages get a faint purple glow.
                if (F(rd) < 0.5f) s.Glow(new Vector3(p.x, Y + 1.2f, p.z), CaveKit.A(CorruptPurple, 0.1f), StageH, 1, 0.2f, F(rd));
            }

            // bone fields
            private void BoneField(CRoom h, Reg g) {
                // Scatters 6 to 10 bone props near a room edge found by EdgeSpot. Nothing is
                // placed if no spot is found.
                CaveKit.Sink s = g.s; Random rd = g.rd; CaveKit.Pal pl = g.pal;
                Vector3 edge, dir;
                if (!EdgeSpot(h, rd, out edge, out dir)) return;
                int n = 6 + rd.Next(5);
                for (int i = 0; i < n; i++) {
                    // Each sample lies up to 6 units inward along dir and within ±4 sideways of
                    // the edge point.
                    Vector3 p = edge + dir * (F(rd) * 6f) + new Vector3(-dir.z, 0, dir.x) * ((F(rd) - 0.5f) * 8f);
                    // Samples off the floor or within 8 of an arena are dropped, so fewer than n
                    // props may appear.
                    if (!FloorAt(p) || NearArena(p, 8f)) continue;
                    // Props rest on the sampled cell's floor height, not at Y.
                    p.y = FloorYAt(IdxAt(p));
                    int k = rd.Next(3);
                    if (k == 0) CaveKit.Bones(s, p, pl, rd);
                    else if (k == 1) {
                        // Three bone stubs at x offsets -NarrOut, 0 and +NarrOut. The middle one
                        // floats from NarrOut to 0.6 and the outer ones stand from the floor to
                        // NarrOut.
                        for (int j = 0; j < 3; j++) s.Post(p.x + j * NarrOut - NarrOut, p.z, 0.16f, 0.15f, p.y + (j == 1 ? NarrOut : 0f), p.y + (j == 1 ? 0.6f : NarrOut), CaveKit.Prop(pl.bone));
                    } else { // broken weapon half-buried
                        float sway = (F(rd) - 0.5f) * 0.4f;
                        // Five shaft segments, each 0.42 tall and stepped 0.4 up. Each is shifted
                        // sway * j * 0.4 in X, so the shaft leans, and its top sits near p.x +
                        // sway * 2 where the head piece is placed.
                        for (int j = 0; j < 5; j++) s.Post(p.x + sway * j * 0.4f, p.z, 0.04f, 0.04f, p.y + j * 0.4f, p.y + j * 0.4f + 0.42f, CaveKit.Prop(CHex("4a3a2a")));
                        s.Post(p.x + sway * 2f, p.z, 0.07f, 0.03f, p.y + 2f, p.y + 2.35f, CaveKit.Prop(CHex("6a6470")));
                    }
                }
            }

            /// <summary>
            /// Decorates an alcove. lb.x and lb.z give its position and lb.w its size; one prop is
            /// chosen for the alcove, then glowing eyes are placed deeper in, followed by mist.
            /// </summary>
            private void Alcove(CRoom h, Reg g, Vector4 lb) {
                CaveKit.Sink s = g.s; Random rd = g.rd; Random rg = g.rg; CaveKit.Pal pl = g.pal;
                Vector3 tip = new Vector3(lb.x, 0, lb.z);
                int ti = IdxAt(tip);
                // If the alcove point isn't a kind-1 cell, it is pulled 15% toward the room centre
                // and tested once more.
                if (ti < 0 || kind[ti] != 1) { tip = Vector3.Lerp(tip, h.c, 0.15f); ti = IdxAt(tip); }
                if (ti < 0 || kind[ti] != 1) return;
                // odir points from the room centre out toward the alcove and orients the prop
                // offset and the eye placement.
                Vector3 odir = Fl(tip - h.c).normalized;
                // The prop type comes from g.rg while prop details come from g.rd.
                int choice = rg.Next(6);
                // Cage, statue and candle altar (choices 1 to 3) need a cell at least 2 from a
                // wall, mark bit 0 clear, more than 8 from the room's path, and clear of arenas
                // (12) and keeps (10). If any check fails, the choice falls through to the bone
                // pile.
                bool goodMark = fDist[ti] >= 2 && (mark[ti] & 1) == 0
                    && PathDist(h, tip) > 8f && !NearArena(tip, 12f) && !NearKeep(tip, 10f);
                float fy = FloorYAt(ti);
                if (choice == 1 && goodMark) Cage(g, tip);
                else if (choice == 2 && goodMark && fDist[ti] >= 2) Statue(g, tip);
                else if (choice == 3 && goodMark) {
                    // Candle altar: a solid 1.6×1.2 block with candles and a glowing slot on its
                    // -Z face.
                    MarkSolid(tip, 1.2f);
                    Color wallD = Dk(pl.wall2);
                    s.Box(g.geo, new Vector3(tip.x - 0.8f, Y, tip.z - 0.6f), new Vector3(tip.x + 0.8f, Y + 1f, tip.z + 0.6f), wallD, true, false);
                    CaveKit.Pal vp = pl; vp.torch = CHex("c27aff");
                    CaveKit.Candles(s, new Vector3(tip.x, Y + 1f, tip.z), vp, rd);
                    s.Post(tip.x, tip.z - 0.61f, 0.4f, 0.02f, Y + NarrIn, Y + 0.55f, CaveKit.Mul(CorruptPurple, 0.8f), true);
                } else if (choice == 4) VoidCrystalCluster(s, new Vector3(tip.x, fy, tip.z) + odir * 1.5f, 0.9f, rd);
                else {
                    // bone pile + candles
                    CaveKit.Bones(s, new Vector3(tip.x, fy, tip.z), pl, rd);
                    // The default pile is used for choices 0 and 5 and for any of 1 to 3 that
                    // failed the checks. It gets candles 60% of the time, using the room palette's
                    // own torch colour.
                    if (F(rd) < 0.6f) CaveKit.Candles(s, new Vector3(tip.x + 1.2f, fy, tip.z + 0.6f), pl, rd);
                }
                // glowing eyes deeper in
                int eyes = 1 + rd.Next(2);
                for (int i = 0; i < eyes; i++) {
                    // Eyes are pushed 0.35 * lb.w plus a random share further out, and up to
                    // ±lb.w/2 sideways; spots off the floor are skipped.
                    Vector3 ep = tip + odir * (lb.w * (0.35f + F(rd) * NarrOut))
                        + new Vector3(-odir.z, 0, odir.x) * ((F(rd) - 0.5f) * lb.w);
                    if (!FloorAt(ep)) continue;
                    Eyes(g, ep, 0.9f + F(rd) * 1.6f);
                }
                // Six mist puffs at full particle setting, spread over a disk of radius lb.w.
                Mist(g, tip, lb.w, 6);
            }
            /// <summary>
            /// Draws a pair of glowing eyes at height Y + y above p, with a faint wide halo between
            /// them. The colour is one of two, picked with probability RollTime.
            /// </summary>
            private void Eyes(Reg g, Vector3 p, float y) {
                Random rd = g.rd;
                Color ec = F(rd) < RollTime ? new Color(RiftClose, AltarStepRise, 1f) : new Color(1f, 0.2f, AltarStepRise);
                float sep = 0.15f + F(rd) * 0.07f;
                // All three glows share tw.
                float tw = F(rd);
                g.s.Glow(new Vector3(p.x - sep, Y + y, p.z), CaveKit.A(ec, 0.95f), 0.1f, 1, 0f, tw);
                g.s.Glow(new Vector3(p.x + sep, Y + y, p.z), CaveKit.A(ec, 0.95f), 0.1f, 1, 0f, tw);
                g.s.Glow(new Vector3(p.x, Y + y, p.z), CaveKit.A(ec, 0.07f), 0.9f, 1, 0f, tw);
            }
            /// <summary>
            /// Adds n mist puffs, scaled by the particle setting and rounded, inside a disk of
            /// radius rad around c. Only g.rp is used.
            /// </summary>
            private void Mist(Reg g, Vector3 c, float rad, int n) {
                Random r = g.rp;
                int k = Mathf.RoundToInt(n * g.s.particles);
                for (int i = 0; i < k; i++) {
                    // The square root of a uniform value gives an even spread over the disk's
                    // area. A draw of 0.25 lands at half the radius, not a quarter.
                    Vector3 p = c + Dir(F(r) * 6.28f) * (Mathf.Sqrt(F(r)) * rad);
                    g.s.Glow(new Vector3(p.x, Y + 0.6f + F(r) * 1.6f, p.z), new Color(0.35f, 0.18f, 0.5f, 0.06f + F(r) * 0.04f), 1.4f + F(r) * 1.2f, 1, 1.4f, F(r));
                }
            }

            /// <summary>
            /// Builds the Heart centrepiece at heart's XZ position.
            /// </summary>
            private void Heart(Reg g) {
                CaveKit.Sink s = g.s; Random rd = g.rd;
                Vector3 hp = new Vector3(heart.x, 0, heart.z);
                // The reserved radius of 3 covers the 5×5 base block drawn next.
                MarkSolid(hp, 3f);
                Color stone = CHex("1e1428");
                Color rim = CHex("2e2040");
                s.Box(g.geo, new Vector3(hp.x - 2.5f, Y, hp.z - 2.5f), new Vector3(hp.x + 2.5f, Y + 1.2f, hp.z + 2.5f), stone, true, false);
                s.Post(hp.x, hp.z, GalHoldY, GalHoldY, Y, Y + 0.4f, rim);
                s.Post(hp.x, hp.z, GainLife, GainLife, Y + 1.15f, Y + 1.3f, CaveKit.Mul(CorruptPurple, 0.9f), true);
                CrystalColumn(s, new Vector3(hp.x, Y + 1.2f, hp.z), TunnelCeil + F(rd) * 3f, KPersp, 0.06f, rd, false);
                // Seven crystal columns on a ring 8 to 9.5 out, each placed only where there is
                // floor.
                for (int i = 0; i < 7; i++) {
                    float a = (float)i / 7f * Mathf.PI * 2f + NarrOut;
                    Vector3 cp = hp + Dir(a) * (8f + F(rd) * 1.5f);
                    if (FloorAt(cp)) CrystalColumn(s, new Vector3(cp.x, Y, cp.z), 3.5f + F(rd) * 4f, NarrIn + F(rd) * NarrOut, 0.5f, rd, false);
                }
                // Ten floating crystals, 3 to 8 units out and 3 to 8 above Y.
                for (int i = 0; i < 10; i++) { // floating motes
                    Vector3 mp = hp + Dir(F(rd) * 6.28f) * (3f + F(rd) * 5f);
                    float ht = Y + 3f + F(rd) * 5f;
                    CaveKit.Crystal(s, new Vector3(mp.x, ht, mp.z), 0.5f + F(rd) * 0.6f, 0.12f, CHex("7a2ad8"), CHex("f0c8ff"), 0f, 0f, F(rd));
                }
                // radial floor cracks from the Heart
                Color cLite = Bright(rd, 1.3f); Color cDeep = Burnt(rd);
                // Two rings of crack decals. Each ring has round(rad * 6) points: 33 at 5.5 and 66
                // at 11.
                float[] rs = { 5.5f, 11f };
                foreach (float rad in rs) {
                    int n = Mathf.RoundToInt(rad * 6f);
                    for (int k = 0; k < n; k++) {
                        // On the outer ring every fourth point (k = 3, 7, …, 63) is skipped, so at
                        // most 50 of the 66 are drawn.
                        if (rad > 8f && k % 4 == 3) continue;
                        Vector3 sp = hp + Dir(k / (float)n * Mathf.PI * 2f) * rad;
                        int si = IdxAt(sp);
                        if (si >= 0 && kind[si] == 1) {
                            float fy = FloorYAt(si) + 0.012f;
                            // A burnt square with a smaller bright square raised 0.012 above it,
                            // only on kind-1 cells.
                            g.crk.Floor(sp.x - HouseFloorY, sp.z - HouseFloorY, sp.x + HouseFloorY, sp.z + HouseFloorY, fy, cDeep);
                            g.crk.Floor(sp.x - 0.17f, sp.z - 0.17f, sp.x + 0.17f, sp.z + 0.17f, fy + 0.012f, cLite);
                        }
                    }
                }
                // Fourteen floor cracks start 3.2 out from the base. Their angles step by 6.28 /
                // TunnelCeil with a random jitter, so how far around they reach depends on
                // TunnelCeil.
                for (int k = 0; k < 14; k++)
                    FloorCrack(g, hp + Dir(k / TunnelCeil * 6.28f) * 3.2f, k / TunnelCeil * 6.28f + (F(rd) - 0.5f) * NarrOut, AltarTopR + F(rd) * TunnelCeil, 0.55f, 0, 1.3f);
                // ceiling cracks
                for (int k = 0; k < 6; k++)
                    CeilCrack(g, hp, k / 6f * 6.28f, TunnelCeil + F(rd) * 8f, 0.5f, 0);
                // A main light above the Heart plus two lights 9 units to either side on the X
                // axis.
                AddLight(new Vector3(hp.x, Y + 6f, hp.z), CorruptPurple, TrSpeed, RuneTrigger, 3);
                AddLight(new Vector3(hp.x + 9f, Y + 3f, hp.z), CHex("d58cff"), FarCell, 1f, 4);
                AddLight(new Vector3(hp.x - 9f, Y + 3f, hp.z), CHex("d58cff"), FarCell, 1f, 4);
                s.Glow(new Vector3(hp.x, Y + 6f, hp.z), CaveKit.A(CorruptPurple, NarrOut), 12f, 0, 0, F(rd));
                // 60 motes at full particle setting, spread evenly over a disk of radius
                // TunnelCeil and up to 8 above the floor.
                int n2 = Mathf.RoundToInt(60f * s.particles);
                for (int i = 0; i < n2; i++) {
                    Vector3 p = hp + Dir(F(g.rp) * 6.28f) * (Mathf.Sqrt(F(g.rp)) * TunnelCeil);
                    s.Glow(new Vector3(p.x, Y + 0.5f + F(g.rp) * 8f, p.z), CaveKit.A(CorruptPurple, 0.55f),
                        0.1f, 1, 1.5f + F(g.rp) * 2f, F(g.rp));
                }
            }

            /// <summary>
            /// Scatters small props inside room h at random spots; what each spot gets depends on a
            /// roll of 0 to 9, the cave theme and the palette flags.
            /// </summary>
            private void FloorScatter(CRoom h, Reg g) {
                CaveKit.Sink s = g.s; Random rd = g.rd; CaveKit.Pal pl = g.pal; CaveKit.Theme th = g.th;
                float veg = WorldMode.CaveVegK;
                // fewer floor deco pieces on the light preset
                float rm = GfxPrefs.LightPreset ? 0.6f : 1f;
                // The start room uses FounderTitle, side rooms IceRaidLevel and all other rooms
                // WaveN.
                int n = Mathf.RoundToInt((h.start ? FounderTitle : h.side ? IceRaidLevel : WaveN) * rm);
                for (int i = 0; i < n; i++) {
                    // Even area spread over a disk slightly larger than the room radius; spots
                    // that land off the floor are dropped below.
                    float a = F(rd) * Mathf.PI * 2f, dist = Mathf.Sqrt(F(rd)) * h.r * 1.05f;
                    Vector3 p = h.c + Dir(a) * dist;
                    int idx = IdxAt(p);
                    // k and g8 are drawn before the cell test, so each iteration uses the same
                    // four g.rd draws up to here whether or not it is skipped.
                    int k = rd.Next(10);
                    // g8 is a size factor from RollTime to RollTime + 0.9.
                    float g8 = RollTime + F(rd) * 0.9f;
                    // Cells that aren't kind 1 or that have mark bit 0 set get nothing.
                    if (idx < 0 || kind[idx] != 1 || (mark[idx] & 1) != 0) continue;
                    // p4 marks spots near arenas, the room's path or keeps. Rolls 5 to 7 are
                    // skipped there, and a moss patch gets !p4 passed in.
                    bool p4 = NearArena(p, 7f) || PathDist(h, p) < 2.5f || NearKeep(p, 5f);
                    Vector3 sp = new Vector3(p.x, FloorYAt(idx), p.z);
                    switch (k) {
                        // Rolls 0 and 1: a flat moss-coloured patch in desert or ice, otherwise a
                        // moss patch when the palette has moss and the veg roll passes, or else a
                        // dark floor stain.
                        case 0: case 1: {
                            if (th == CaveKit.Theme.Desert || th == CaveKit.Theme.Ice)
                                s.Post(sp.x, sp.z, 1.2f * g8, 0.8f * g8, sp.y, sp.y + 0.06f, CaveKit.Prop(pl.moss));
                            else {
                                if (pl.mossAmt > 0.1f && F(rd) < veg)
                                    CaveKit.MossPatch(s, sp, NormDmg * g8, pl, rd, !p4);
                                else
                                    s.Post(sp.x, sp.z, 0.9f * g8, RollTime * g8, sp.y, sp.y + 0.03f, CaveKit.Prop(Color.Lerp(pl.floor2, Color.black, NarrOut)));
                            }
                        } break;
                        // Two overlapping stains, the second 0.006 higher so it shows over the
                        // first.
                        case 2: {
                            s.Post(sp.x, sp.z, 0.9f * g8, RollTime * g8, sp.y, sp.y + 0.02f, CaveKit.Prop(CHex("1a0c26")));
                            s.Post(sp.x + 0.2f, sp.z, 0.5f * g8, 0.4f * g8, sp.y, sp.y + 0.026f, CaveKit.Prop(CHex("2a1240")));
                        } break;
                        // Roll 3 drops a bone pile.
                        case 3: {
                            CaveKit.Bones(s, sp, pl, rd);
                        } break;
                        case 4: {
                            // cracked stone chunks
                            for (int j = 0; j < 4; j++) {
                                // Chunk size runs 0.08 to 0.26 and its height equals its size;
                                // each chunk lies within ±0.8 of the spot.
                                float box = 0.08f + F(rd) * 0.18f;
                                Vector3 sp2 = sp + new Vector3((F(rd) - 0.5f) * 1.6f, 0, (F(rd) - 0.5f) * 1.6f);
                                s.Post(sp2.x, sp2.z, box, box * 0.8f, sp.y, sp.y + box, CaveKit.Prop(Color.Lerp(pl.wall, pl.wall2, F(rd))));
                            }
                        } break;
                        // The first theme or palette test that matches picks the prop, and a spot
                        // may get none.
                        case 5: {
                            if (p4) break;
                            if (pl.crystals || th == CaveKit.Theme.Crystal) CaveKit.CrystalCluster(s, sp, 0.5f + g8 * NarrOut, pl, rd);
                            else if (pl.mushrooms) CaveKit.MushroomCluster(s, sp, 0.5f, 3, pl, rd);
                            else if (th == CaveKit.Theme.Desert) CaveKit.Urn(s, sp, RollTime + g8 * NarrOut, pl, rd);
                            else if (pl.ferns && F(rd) < veg) CaveKit.Fern(s, sp, 0.6f + g8 * NarrOut, pl, rd);
                        } break;
                        // Roll 6 adds small void crystals, except near paths and arenas.
                        case 6: {
                            if (p4) break;
                            VoidCrystalCluster(s, sp, 0.4f + F(rd) * 0.4f, rd);
                        } break;
                        // Candles for ruins, desert and jungle, reeds when the palette has them
                        // and the veg roll passes, or a small glowing ember patch in volcano
                        // caves.
                        case 7: {
                            if (p4) break;
                            if (th == CaveKit.Theme.Ruins || th == CaveKit.Theme.Desert || th == CaveKit.Theme.Jungle) CaveKit.Candles(s, sp, pl, rd);
                            else if (pl.reeds && F(rd) < veg) CaveKit.Reeds(s, sp, pl, rd);
                            else if (th == CaveKit.Theme.Volcano) s.Post(sp.x, sp.z, 0.2f, 0.2f, sp.y, sp.y + 0.05f, CHex("ff7a2a"), true);
                        } break;
                        // Rolls 8 and 9 place a small rock scaled by g8.
                        default: {
                            s.Post(sp.x, sp.z, 0.22f * g8, 0.18f * g8, sp.y, sp.y + 0.16f * g8, CaveKit.Prop(Dk(pl.wall2)));
                        } break;
                    }
                }
            }
        }
    }
}
