/*
 * Places the decorative props for each cave zone: wall-cell dressing, set pieces stood against a
 * room's wall, and features hung from a room's ceiling. OtWallCell decides a cell's decoration
 * only from the hash values it is passed, so the same cell always gets the same decoration. OtRoom
 * takes its angles, spacing and sizes from OtF, so the room results depend on how many values were
 * drawn before it. Both use a frame built from the inward direction f and a sideways vector at
 * right angles to it, then send the finished pieces to otS directly or through the CaveKit
 * helpers.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    // Zone dressing (part of WorldMode) — the props that give each zone its contents: wall-cell
    // decorations, set pieces stood against a room's wall, and features hung from its ceiling.
    // Props are built from decorated boxes and cylinders (OtB/OtC in the wall's local frame) plus
    // the shared CaveKit pieces, all drawn from the same random stream.
    public partial class WorldMode
    {
        // ── wall cells ──
        // One wall cell facing into the zone: `face` is its foot, `f` points into the room, r1/r2 and h
        // are the cell's hashes, and `parity` alternates along the wall.
        void OtWallCell(Zone z, CaveKit.Pal pal, Vector3 face, Vector3 f, float ceil, bool room, float r1, float r2, uint h, int parity)
        {
            // Sideways axis along the wall: f rotated a quarter turn about Y, with the same length
            // as f. For example, f = (0,0,1) gives side = (1,0,0).
            Vector3 side = new Vector3(f.z, 0f, -f.x);
            // Each zone case returns on its own, and zones not listed get no wall decoration.
            // Within a case the r1 tests run in order, so a later range only applies when the
            // earlier tests failed.
            switch (z)
            {
                case Zone.Meadow:
                    // Disjoint r1 bands: below 0.035 a crystal, from 0.035 to under 0.05 a shelf
                    // (rooms only), and nothing otherwise.
                    if (r1 < 0.035f)
                    {
                        // The crystal stands 0.35 into the room and is shifted up to ±0.6 along
                        // the wall, e.g. r2 = 0.75 gives +0.3.
                        Vector3 at = face + f * 0.35f + side * ((r2 - 0.5f) * 1.2f);
                        // Height runs from 0.8 to 2.4 and width from 0.16 to 0.30 as r2 rises. The
                        // f.x/f.z tilt leans it toward the room, and r2 below 0.5 keeps the plain
                        // crystal colour.
                        CaveKit.Crystal(otS, at, 0.8f + r2 * 1.6f, 0.16f + r2 * 0.14f, r2 < 0.5f ? pal.crystal : Color.Lerp(pal.crystal, pal.crystalCore, 0.3f), pal.crystalCore, f.x * 0.3f, f.z * 0.3f, r2);
                    }
                    else if (r1 < 0.05f && room)
                    {
                        // a leaning shelf on two posts
                        Color wood = OtPr("6a4a2c");
                        // The two posts differ in their height values (2.6+r2 against 2.3+r2),
                        // which is what makes the board laid across them lean.
                        OtC(face, f, -0.6f, 0.12f, 0.16f, 0.12f, 0f, 2.6f + r2, wood, false, null);
                        OtC(face, f, 0.55f, 0.12f, 0.16f, 0.12f, 0f, 2.3f + r2, OtPr("5e4228"), false, null);
                        OtC(face, f, 0f, 0.28f, 0.95f, 0.1f, 1.6f, 1.85f, OtPr("74522f"), false, null);
                    }
                    // Tested apart from the r1 branches, so roughly one cell in 140 gets a lantern
                    // whatever else it holds.
                    if (r2 > 0.993f) OtLantern(face + f * 0.4f + Vector3.up * 2.3f, pal.torch, pal.metal);
                    return;

                case Zone.Forest:
                    // Roots need a ceiling over 5. The start height is capped at 0.6 below the
                    // ceiling: ceil 8 with r2 0.5 gives min(7.4, 7.5) = 7.4.
                    if (r1 < 0.045f && ceil > 5f)
                    {
                        // a root coming out of the wall high up and diving into the floor
                        float hi = Mathf.Min(ceil - 0.6f, 4.5f + r2 * 6f);
                        // The start is just off the wall. The end lands 2 to 4.2 out near the
                        // floor, and the middle point lies farther out still at three quarters of
                        // the height, so the curve bows into the room before dropping.
                        Vector3 from = face + f * 0.2f + Vector3.up * hi;
                        Vector3 to = face + f * (2f + r2 * 2.2f) + side * ((r2 - 0.5f) * 2f) + Vector3.up * 0.25f;
                        Vector3 mid = face + f * (2.6f + r2) + Vector3.up * (hi * 0.75f);
                        // The last flag is set only for r2 below 0.3.
                        OtRoot(from, mid, to, 0.42f + r2 * 0.2f, 0.22f, pal.root, pal.glowA, r2 < 0.3f);
                        return;
                    }
                    // Bracket fungus covers r1 from the root band (or 0 when the ceiling is too
                    // low) up to 0.085.
                    if (r1 < 0.085f)
                    {
                        // bracket fungus, three shelves
                        float y0 = 1.1f + r2 * 2.8f;
                        // Each of the three shelves rises 0.34, steps 0.25 sideways, gets 0.04
                        // deeper (0.20 to 0.28) and 0.04 narrower in half-width (0.24 to 0.16).
                        for (int k = 0; k < 3; k++)
                        {
                            float y = y0 + k * 0.34f;
                            float u = r2 - 0.5f + (k - 1) * 0.25f;
                            float depth = 0.2f + k * 0.04f;
                            float half = 0.24f - k * 0.04f;
                            // The cap box sits on top and a thin 0.025 gill strip sits under it
                            // with its flag set.
                            OtB(face, f, u - half, y, 0f, u + half, y + 0.07f, depth, CaveKit.Prop(pal.cap), false, null);
                            OtB(face, f, u - half, y - 0.025f, 0f, u + half, y, depth, CaveKit.Mul(pal.gill, 0.8f), true, null);
                        }
                        // One soft glow sits a little above the lowest shelf.
                        otS.Glow(face + f * 0.4f + Vector3.up * (y0 + 0.3f), CaveKit.A(pal.glowA, 0.24f), 1.8f, 0, 0f, r2);
                        return;
                    }
                    // Webs take only the thin band from 0.085 to 0.091, and only in rooms.
                    if (r1 < 0.091f && room)
                    {
                        OtWeb(face, f, 2.2f + r2 * 1.5f, 1.1f + r2 * 0.6f);
                        return;
                    }
                    // Bones appear on roughly the top 1.5% of r1 values.
                    if (r1 > 0.985f) CaveKit.Bones(otS, face + f * 0.9f, pal, otR);
                    return;

                case Zone.Desert:
                    {
                        // a glowing frieze band, with glyphs above it in rooms
                        Color band = CaveKit.Mul(pal.glowA, 0.55f);
                        // This band is added on every desert cell, inside rooms or not, at height
                        // 2.5 to 2.58 and spanning u from -1 to 1.
                        OtB(face, f, -1f, 2.5f, 0f, 1f, 2.58f, 0.05f, band, true, null);
                        if (room && r1 < 0.3f)
                        {
                            // Two glyphs sit at u = -0.5 and u = 0.5. The second reads the hash
                            // shifted by 6 bits, so the two glyphs vary independently.
                            for (int q = 0; q < 2; q++)
                            {
                                float u = -0.5f + q;
                                uint bits = h >> (q * 6);
                                // Bits 2 and 3 raise the glyph by 0 to 3 steps of 0.12, putting it
                                // between 2.78 and 3.14. For example, bits 0b0101 give a step of 1
                                // (y = 2.90), the top bar from bit 0, and no side tick.
                                float y = 2.78f + ((bits >> 2) & 3u) * 0.12f;
                                OtB(face, f, u - 0.07f, y, 0f, u + 0.07f, y + 0.22f, 0.04f, CaveKit.Mul(pal.glowA, 0.7f), true, null);
                                if ((bits & 1u) != 0u)
                                    OtB(face, f, u - 0.2f, y + 0.22f, 0f, u + 0.2f, y + 0.28f, 0.04f, CaveKit.Mul(pal.glowA, 0.6f), true, null);
                                if ((bits & 2u) != 0u)
                                    OtB(face, f, u + 0.1f, y + 0.06f, 0f, u + 0.22f, y + 0.14f, 0.04f, CaveKit.Mul(OtH("6ad8e8"), 0.6f), true, null);
                            }
                        }
                        // A faint room glow is gated by r2 instead of r1, so it does not follow
                        // the glyph test.
                        if (room && r2 < 0.04f)
                            otS.Glow(face + f * 0.3f + Vector3.up * 2.9f, CaveKit.A(pal.glowA, 0.12f), 2.6f, 0, 0f, r1);
                        return;
                    }

                case Zone.Swamp:
                    {
                        // CaveVegK scales the vine band. Because this test runs first, raising it
                        // eats into the fungus and spore bands below whenever the ceiling is over
                        // 4.
                        if (r1 < 0.06f * CaveVegK && ceil > 4f)
                        {
                            for (int u = 0; u < 2; u++)
                            {
                                // Two vines hang 0.8 apart from just above the ceiling, with the
                                // pair shifted up to ±0.2 by r2.
                                Vector3 top = face + f * 0.25f + side * ((u - 0.5f) * 0.8f + (r2 - 0.5f) * 0.4f) + Vector3.up * (ceil + 0.1f);
                                // Length is 1.5 to 6 but never more than the ceiling minus 2.2.
                                CaveKit.Vine(otS, top, Mathf.Min(ceil - 2.2f, 1.5f + r2 * 4.5f), pal, otR, false);
                            }
                            return;
                        }
                        if (r1 < 0.11f)
                        {
                            // h modulo 7 picks one of seven mushroom palettes, so neighbouring
                            // cells can glow in different colours.
                            CaveKit.Pal shroom = OtShroomPal(pal, (int)(h % 7u));
                            float y0 = 0.9f + r2 * 2.6f;
                            for (int k = 0; k < 3; k++)
                            {
                                float y = y0 + k * 0.3f;
                                float u = r2 - 0.5f + (k - 1) * 0.22f;
                                float depth = 0.22f + k * 0.03f;
                                float half = 0.22f - k * 0.04f;
                                OtB(face, f, u - half, y, 0f, u + half, y + 0.07f, depth, CaveKit.Prop(shroom.cap), false, null);
                                OtB(face, f, u - half, y - 0.025f, 0f, u + half, y, depth, CaveKit.Mul(shroom.gill, 0.85f), true, null);
                            }
                            otS.Glow(face + f * 0.4f + Vector3.up * (y0 + 0.3f), CaveKit.A(shroom.glowA, 0.26f), 1.8f, 0, 0f, r2);
                            return;
                        }
                        if (r1 < 0.14f)
                        {
                            // glowing spores stuck to the wall
                            CaveKit.Pal spore = OtShroomPal(pal, (int)((h >> 8) % 7u));
                            for (int k = 0; k < 4; k++)
                            {
                                // A 4-bit field maps to u from -0.5 to 0.5. The 3-bit height field
                                // (0.6 to 3.0) overlaps these bits, so a spore's height and
                                // position are not fully independent.
                                float u = ((h >> (k * 4)) & 15u) / 15f - 0.5f;
                                float y = 0.6f + ((h >> (k * 3 + 2)) & 7u) / 7f * 2.4f;
                                OtB(face, f, u - 0.06f, y, 0f, u + 0.06f, y + 0.1f, 0.05f, CaveKit.Mul(spore.glowA, 0.85f), true, null);
                            }
                            otS.Glow(face + f * 0.3f + Vector3.up * 1.6f, CaveKit.A(spore.glowA, 0.15f), 2f, 0, 0f, r2);
                        }
                        return;
                    }

                case Zone.Ice:
                    {
                        // The crystal (below 0.06) and the frost seam (0.06 to 0.1) are exclusive.
                        // The stalactite test below is separate and can add to either one.
                        if (r1 < 0.06f)
                        {
                            Vector3 at = face + f * 0.3f + side * ((r2 - 0.5f) * 1.2f);
                            CaveKit.Crystal(otS, at, 0.9f + r2 * 1.8f, 0.18f + r2 * 0.14f, pal.crystal, pal.crystalCore, f.x * 0.35f, f.z * 0.35f, r2);
                        }
                        else if (r1 < 0.1f)
                        {
                            // a frost seam with a cross bar
                            float u = (r2 - 0.5f) * 1.4f;
                            // The seam top is capped 0.5 under the ceiling: ceil 6 with r2 0.8
                            // gives min(5.5, 7) = 5.5.
                            float top = Mathf.Min(ceil - 0.5f, 3f + r2 * 5f);
                            OtB(face, f, u - 0.05f, 0.4f, 0f, u + 0.05f, top, 0.04f, CaveKit.Mul(pal.glowA, 0.5f), true, null);
                            // The cross bar and its glow sit at half the seam's top height.
                            OtB(face, f, u - 0.18f, top * 0.5f, 0f, u + 0.18f, top * 0.5f + 0.06f, 0.04f, CaveKit.Mul(pal.glowA, 0.4f), true, null);
                            otS.Glow(face + f * 0.3f + Vector3.up * (top * 0.5f), CaveKit.A(pal.glowA, 0.12f), 2.4f, 0, 0f, r2);
                        }
                        // Icicles are keyed on r2 but sized and placed with r1. Below 0.4 the flag
                        // is on and the glow colour is passed in.
                        if (r2 < 0.1f && ceil > 3f)
                        {
                            Vector3 at = face + f * 0.35f + side * ((r1 - 0.5f) * 1.4f) + Vector3.up * (ceil + 0.2f);
                            CaveKit.Stalactite(otS, at, 0.8f + r1 * 1.6f, 0.14f + r1 * 0.08f, pal.wall, pal.crystalCore, 0f, 0f, r1 < 0.4f, pal.glowA, r1, 4);
                        }
                        return;
                    }

                case Zone.Ruins:
                    // With even parity only, at most every other cell along a room wall holds an
                    // ossuary, so two never touch.
                    if (room && (parity & 1) == 0 && r1 < 0.3f)
                    {
                        OtOssuary(face, f, pal, h);
                        return;
                    }
                    // Candles can appear on any cell that took no ossuary, including odd-parity
                    // room cells.
                    if (r1 > 0.97f) CaveKit.Candles(otS, face + f * 0.45f, pal, otR);
                    return;

                case Zone.Jungle:
                    if (r1 < 0.12f * CaveVegK && ceil > 4f)
                    {
                        // 2 plus the floor of 2×r2 vines, e.g. r2 = 0.7 gives 3.
                        int n = 2 + (int)(r2 * 2f);
                        for (int k = 0; k < n; k++)
                        {
                            // The spacing is 0.45 from (k - n/2). For n = 2 that gives -0.45 and
                            // 0, so the group is not centred on the cell.
                            Vector3 top = face + f * 0.22f + side * ((k - n * 0.5f) * 0.45f + (r2 - 0.5f) * 0.4f) + Vector3.up * (ceil + 0.1f);
                            // Each vine's length comes from its own 5-bit slice of h (2 to 8),
                            // capped at the ceiling minus 2.
                            CaveKit.Vine(otS, top, Mathf.Min(ceil - 2f, 2f + ((h >> (k * 5)) & 31u) / 31f * 6f), pal, otR, false);
                        }
                    }
                    // The band here is keyed on r2, so it can appear together with vines. When the
                    // low two bits of h are zero (about one room cell in four that has the band),
                    // a dark plaque with an inset glow is added.
                    if (room && r2 < 0.3f)
                    {
                        Color band = CaveKit.Mul(pal.glowA, 0.55f);
                        OtB(face, f, -1f, 2.5f, 0f, 1f, 2.56f, 0.04f, band, true, null);
                        if ((h & 3u) == 0u)
                        {
                            OtB(face, f, -0.25f, 2.75f, 0f, 0.25f, 3.25f, 0.04f, OtPr("4a5a40"), false, null);
                            OtB(face, f, -0.12f, 2.88f, 0.04f, 0.12f, 3.12f, 0.07f, band, true, null);
                        }
                    }
                    return;

                default:
                    return;
            }
        }

        // A wall of skull niches: two shelves of three, now and then one with a lit eye.
        void OtOssuary(Vector3 face, Vector3 f, CaveKit.Pal pal, uint h)
        {
            // Shelves use a dimmer bone than the skulls so the two read apart.
            Color bone = CaveKit.Prop(pal.bone);
            Color boneDim = CaveKit.Prop(CaveKit.Mul(pal.bone, 0.82f));
            // Back panel from 1 to 3.1 with a wider, deeper cap slab above it.
            OtB(face, f, -0.92f, 1f, 0f, 0.92f, 3.1f, 0.04f, OtPr("24222a"), false, null);
            OtB(face, f, -0.98f, 3.1f, 0f, 0.98f, 3.25f, 0.12f, OtPr("6a6676"), false, null);
            for (int row = 0; row < 2; row++)
            {
                // Shelves sit at 1.15 and 2.10. Each skull rests on its shelf's top face at shelf
                // + 0.12.
                float shelf = 1.15f + row * 0.95f;
                OtB(face, f, -0.88f, shelf, 0f, 0.88f, shelf + 0.12f, 0.2f, boneDim, false, null);
                for (int col = 0; col < 3; col++)
                {
                    // Columns sit at u = -0.58, 0 and 0.58.
                    float u = -0.58f + col * 0.58f;
                    float y = shelf + 0.12f;
                    OtB(face, f, u - 0.21f, y, 0f, u + 0.21f, y + 0.36f, 0.36f, bone, false, null);
                    // A skull is lit when its 4-bit slice of h is zero. The slices start 1 bit
                    // apart and overlap, so lit eyes are not independent. Taken alone, each is
                    // about one chance in sixteen.
                    bool lit = ((h >> (row * 3 + col)) & 15u) == 0u;
                    // The eye runs from depth 0.36 to 0.38, just in front of the skull's face at
                    // 0.36.
                    OtB(face, f, u - 0.15f, y + 0.15f, 0.36f, u + 0.15f, y + 0.23f, 0.38f, lit ? pal.torch : OtPr("141016"), lit, null);
                    // The glow sits beside its skull, using the same sideways vector as
                    // OtWallCell.
                    if (lit)
                        otS.Glow(face + f * 0.5f + new Vector3(f.z, 0f, -f.x) * u + Vector3.up * (y + 0.2f), CaveKit.A(pal.torch, 0.25f), 0.9f, 0, 0f, col * 0.3f);
                }
            }
        }

        // ── room set pieces ──
        // Props stood round the room's wall at evenly spread angles, then features hung from its ceiling.
        void OtRoom(Zone z, CaveKit.Pal pal, Vector3 ctr, float rad, bool last, bool start)
        {
            // Start rooms get 4 props. Others get floor(rad×0.22), plus 6 in the last room: rad 30
            // gives 6, or 12 when last.
            int count = start ? 4 : (int)(rad * 0.22f) + (last ? 6 : 0);
            // A random start angle turns the whole ring so rooms do not line up.
            float a0 = OtF() * Mathf.PI * 2f;
            for (int d = 0; d < count; d++)
            {
                // Props are spread evenly with ±0.15 rad of jitter. The jitter is drawn before the
                // wall spot is tested, so a skipped prop still uses up a value.
                float ang = a0 + (float)d / (float)count * Mathf.PI * 2f + (OtF() - 0.5f) * 0.3f;
                // Kinds cycle 0 to 3 around the ring from an offset set by a0 (a0×10 runs up to
                // about 62), so each kind appears about equally often.
                int kind = (d + (int)(a0 * 10f)) % 4;
                float reach;
                switch (z)
                {
                    case Zone.Meadow: reach = kind == 0 ? 0.8f : kind == 1 ? 2.6f : kind == 2 ? 1.6f : 2.2f; break;
                    case Zone.Forest: reach = kind == 0 ? 1f : kind == 1 ? 3.2f : kind == 2 ? 0.6f : 2f; break;
                    case Zone.Desert: reach = kind == 0 ? 2f : kind == 1 ? 1.6f : kind == 2 ? 3.5f : 1.5f; break;
                    case Zone.Swamp: reach = kind == 0 || kind == 1 ? 4f : 3f; break;
                    case Zone.Ice: reach = kind == 1 ? 2f : kind == 2 ? 3f : 2.2f; break;
                    case Zone.Ruins: reach = kind == 2 ? 1.5f : 1.8f; break;
                    case Zone.Jungle: reach = kind == 0 ? 0.4f : 2.2f; break;
                    // An unlisted zone leaves here, before any ceiling features.
                    default: return;
                }
                Vector3 p, f;
                // If no wall spot is found the prop is dropped, with no retry, so a room can end
                // up with fewer props than count.
                if (!OtWallSpot(ctr, rad, ang, reach, out p, out f)) continue;
                switch (z)
                {
                    case Zone.Meadow: OtPropMeadow(pal, p, f, kind, last); break;
                    case Zone.Forest: OtPropForest(pal, p, f, kind); break;
                    case Zone.Desert: OtPropDesert(pal, p, f, kind); break;
                    case Zone.Swamp: OtPropSwamp(pal, p, f, kind); break;
                    case Zone.Ice: OtPropIce(pal, p, f, kind); break;
                    case Zone.Ruins: OtPropRuins(pal, p, f, kind); break;
                    case Zone.Jungle: OtPropJungle(pal, p, f, kind); break;
                }
            }

            // ceiling features
            int hangs = start ? 2 : 4 + (int)(rad * 0.05f);
            for (int j = 0; j < hangs; j++)
            {
                float ang = OtF() * Mathf.PI * 2f;
                // Anchors land 20% to 80% of the radius from the centre. Meadow, Desert and Jungle
                // have no case below, so their attempts draw values and add nothing.
                float dist = (0.2f + OtF() * 0.6f) * rad;
                Vector3 m = ctr + OtDir(ang) * dist;
                if (!OtFloor(m)) continue;
                float cl = OtCeil(m);
                // cl is measured from the floor level otY, so top sits 0.1 above the ceiling.
                Vector3 top = new Vector3(m.x, otY + cl + 0.1f, m.z);
                switch (z)
                {
                    case Zone.Forest:
                        {
                            // a root arching across the ceiling, sagging in the middle
                            float pa = ang + 1.2f + OtF() * 1.5f;
                            Vector3 q = m + OtDir(pa) * (6f + OtF() * 8f);
                            if (!OtFloor(q)) continue;
                            Vector3 end = new Vector3(q.x, otY + OtCeil(q) - 0.2f, q.z);
                            // The midpoint sags 3 to 6 below the straight line between the ends.
                            OtRoot(top + Vector3.down * 0.4f, (top + end) * 0.5f + Vector3.down * (3f + OtF() * 3f), end, 0.7f, 0.45f, pal.root, pal.glowA, false);
                            for (int s = 0; s < 3; s++)
                                CaveKit.Vine(otS, (top + end) * 0.5f + Vector3.down * 3f + new Vector3((OtF() - 0.5f) * 2f, 0f, (OtF() - 0.5f) * 2f), 1.5f + OtF() * 3f, pal, otR, true);
                            break;
                        }
                    case Zone.Swamp:
                        for (int t = 0; t < 5; t++)
                            CaveKit.Vine(otS, top + new Vector3((OtF() - 0.5f) * 2.4f, 0f, (OtF() - 0.5f) * 2.4f), Mathf.Min(cl - 3f, 2f + OtF() * 6f), pal, otR, false);
                        break;
                    case Zone.Ice:
                        for (int u = 0; u < 4; u++)
                        {
                            Vector3 v = top + new Vector3((OtF() - 0.5f) * 3f, 0f, (OtF() - 0.5f) * 3f);
                            // Four icicles in a 3-wide patch. The extra length is capped at 6 and
                            // at 35% of the ceiling height.
                            CaveKit.Stalactite(otS, v, 2f + OtF() * Mathf.Min(6f, cl * 0.35f), 0.4f + OtF() * 0.4f, pal.wall, pal.crystalCore, 0f, 0f, true, pal.glowA, OtF(), 5);
                        }
                        break;
                    case Zone.Ruins:
                        {
                            // a cage hung on a chain, with a skull inside
                            float len = Mathf.Min(cl - 3.5f, 4f + OtF() * 5f);
                            if (len < 1.5f) break;
                            Color iron = OtPr("2e2c34");
                            for (float dn = 0f; dn < len; dn += 0.3f)
                            {
                                // Links are 0.3 long and alternate between 0.07×0.03 and
                                // 0.03×0.07, so each link turns a quarter against its neighbours.
                                bool wide = ((int)(dn / 0.3f) & 1) == 0;
                                otS.HangPost(top.x, top.z, wide ? 0.07f : 0.03f, wide ? 0.03f : 0.07f, top.y - dn - 0.3f, top.y - dn, iron, false);
                            }
                            float y = top.y - len;
                            for (int c = 0; c < 4; c++)
                            {
                                // The four corner bars at ±0.45 are 1.5 tall and hang below the
                                // chain's end.
                                float dx = c < 2 ? -0.45f : 0.45f;
                                float dz = c % 2 == 0 ? -0.45f : 0.45f;
                                otS.HangPost(top.x + dx, top.z + dz, 0.04f, 0.04f, y - 1.5f, y, iron, false);
                            }
                            // Thin top and bottom plates frame the bars, and a skull sits on the
                            // bottom plate.
                            otS.HangPost(top.x, top.z, 0.5f, 0.5f, y - 0.08f, y, iron, false);
                            otS.HangPost(top.x, top.z, 0.5f, 0.5f, y - 1.58f, y - 1.5f, iron, false);
                            otS.HangPost(top.x, top.z, 0.2f, 0.18f, y - 1.5f, y - 1.12f, CaveKit.Prop(pal.bone), false);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Wall props for meadow rooms. kind picks the piece and last only enlarges the main
        /// crystal cluster.
        /// </summary>
        void OtPropMeadow(CaveKit.Pal pal, Vector3 p, Vector3 f, int kind, bool last)
        {
            Color wood = OtPr("6a4a2c");
            Color dark = OtPr("4e3620");
            Color beam = OtPr("74522f");
            switch (kind)
            {
                case 0:
                    // a gateway: two posts, braces and a lintel with a lantern under it
                    foreach (float u in new float[] { -2.1f, 2.1f })
                    {
                        OtC(p, f, u, 0f, 0.28f, 0.28f, 0f, 4.3f, wood, false, null);
                        OtC(p, f, u, 0f, 0.36f, 0.36f, 0f, 0.3f, dark, false, null);
                        // Two braces step 0.32 in toward the centre from each post and 0.3 lower
                        // each time, bracing the post against the lintel.
                        for (int k = 1; k <= 2; k++)
                            OtC(p, f, u - Mathf.Sign(u) * k * 0.32f, 0f, 0.16f, 0.16f, 3.75f - k * 0.3f, 4.05f - k * 0.3f, dark, false, null);
                    }
                    OtC(p, f, 0f, 0f, 2.55f, 0.32f, 4.05f, 4.55f, beam, false, null);
                    OtC(p, f, 0f, 0.3f, 0.03f, 0.03f, 3.45f, 4.05f, CaveKit.Prop(pal.metal), false, null);
                    OtLantern(p + f * 0.3f + Vector3.up * 3.2f, pal.torch, pal.metal);
                    return;
                case 1:
                    // Base size is 1.5, or 2.1 in the last room, plus up to 0.7.
                    CaveKit.CrystalCluster(otS, p, (last ? 2.1f : 1.5f) + OtF() * 0.7f, pal, otR);
                    // A smaller cluster stands 1.8 out and 1.4 to the side of the main one.
                    CaveKit.CrystalCluster(otS, p + f * 1.8f + new Vector3(f.z, 0f, -f.x) * 1.4f, 0.7f, pal, otR);
                    otS.Glow(p + Vector3.up * 2.5f, CaveKit.A(pal.crystal, 0.22f), 6f, 0, 0f, OtF());
                    return;
                case 2:
                    {
                        // barrels, a crate and a signpost
                        Color oak = OtPr("8a6238");
                        Color hoop = OtPr("5e4024");
                        Color iron = OtPr("3e3834");
                        OtC(p, f, -0.6f, 0f, 0.55f, 0.55f, 0f, 1.1f, oak, false, null);
                        OtC(p, f, -0.6f, 0f, 0.57f, 0.57f, 0.5f, 0.6f, hoop, false, null);
                        OtC(p, f, -0.45f, 0.1f, 0.4f, 0.4f, 1.1f, 1.9f, OtPr("7a5634"), false, null);
                        OtC(p, f, 0.75f, 0.2f, 0.38f, 0.38f, 0f, 1.2f, OtPr("6e4a2a"), false, null);
                        foreach (float y in new float[] { 0.2f, 0.95f })
                            OtC(p, f, 0.75f, 0.2f, 0.41f, 0.41f, y, y + 0.08f, iron, false, null);
                        OtC(p, f, 0.75f, 0.2f, 0.32f, 0.32f, 1.2f, 1.28f, CaveKit.Prop(pal.crystal), false, null);
                        OtC(p, f, 1.5f, -0.1f, 0.05f, 0.05f, 0f, 1.3f, OtPr("7a5634"), false, null);
                        OtC(p, f, 1.5f, -0.1f, 0.38f, 0.06f, 1.25f, 1.38f, iron, false, null);
                        for (int k = 0; k < 3; k++)
                            OtC(p, f, (OtF() - 0.5f) * 2.6f, 0.9f + OtF() * 0.6f, 0.1f, 0.1f, 0f, 0.16f, pal.crystalCore, true, null);
                        otS.Glow(p + f * 1f + Vector3.up * 0.3f, CaveKit.A(pal.crystal, 0.15f), 2f, 0, 0f, OtF());
                        return;
                    }
                default:
                    // a lamp post
                    OtC(p, f, 0f, 0f, 0.14f, 0.14f, 0f, 2.6f, wood, false, null);
                    // An arm reaching 0.35 out at the top, with the lantern hung farther out.
                    OtC(p, f, 0f, 0.35f, 0.08f, 0.45f, 2.5f, 2.62f, dark, false, null);
                    OtLantern(p + f * 0.7f + Vector3.up * 2.15f, pal.torch, pal.metal);
                    CaveKit.CrystalCluster(otS, p + new Vector3(f.z, 0f, -f.x) * 1.4f, 0.9f, pal, otR);
                    return;
            }
        }

        /// <summary>
        /// Wall props for forest rooms, chosen by kind.
        /// </summary>
        void OtPropForest(CaveKit.Pal pal, Vector3 p, Vector3 f, int kind)
        {
            Vector3 side = new Vector3(f.z, 0f, -f.x);
            switch (kind)
            {
                case 0:
                    {
                        // roots out of the wall, arching down into the floor
                        float cl = OtCeil(p);
                        // The root count is 2 plus otR.Next(2).
                        int n = 2 + otR.Next(2);
                        for (int d = 0; d < n; d++)
                        {
                            // Roots are centred 1.6 apart: for n = 3 the offsets are -1.6, 0 and
                            // +1.6.
                            Vector3 off = side * ((d - (n - 1) * 0.5f) * 1.6f);
                            // Each root starts 1.2 behind the spot, high on the wall, capped 0.8
                            // under the ceiling.
                            Vector3 from = p - f * 1.2f + off + Vector3.up * Mathf.Min(cl - 0.8f, 6f + OtF() * 5f);
                            Vector3 to = p + f * (3.5f + OtF() * 2.5f) + off * 1.4f + Vector3.up * 0.3f;
                            // If the landing point has no floor, the root ends 1.5 out in front of
                            // the spot.
                            if (!OtFloor(to)) to = p + f * 1.5f + Vector3.up * 0.3f;
                            // The middle point holds 90% of the start's height over otY, so the
                            // root arches out before it falls.
                            Vector3 mid = p + f * (3f + OtF() * 2f) + off + Vector3.up * (from.y - otY) * 0.9f;
                            // Only the first root gets the flag set.
                            OtRoot(from, mid, to, 0.8f + OtF() * 0.25f, 0.35f, pal.root, pal.glowA, d == 0);
                        }
                        CaveKit.MushroomCluster(otS, p + f * 2f, 1.2f, 4, pal, otR);
                        return;
                    }
                case 1:
                    CaveKit.GlowMushroom(otS, p, 1.3f + OtF() * 0.8f, pal, true, OtF(), otR);
                    CaveKit.MushroomCluster(otS, p + f * 1.6f + side * 1.2f, 1.1f, 5, pal, otR);
                    otS.Glow(p + Vector3.up * 2f, CaveKit.A(pal.glowA, 0.2f), 7f, 0, 0f, OtF());
                    return;
                case 2:
                    // a web with wrapped cocoons and the bones of what it caught
                    OtWeb(p, f, 2.4f, 2f);
                    for (int j = 0; j < 3; j++)
                    {
                        // Three cocoons hang 2.6 to 4.6 up, each with a 1.2 thread above it.
                        Vector3 at = p + side * ((OtF() - 0.5f) * 3f) + f * 0.2f;
                        float y = 2.6f + OtF() * 2f;
                        otS.Post(at.x, at.z, 0.2f, 0.2f, otY + y - 0.55f, otY + y, OtPr("dcdce4"), false);
                        otS.Post(at.x, at.z, 0.015f, 0.015f, otY + y, otY + y + 1.2f, OtPr("cfd0dc"), false);
                    }
                    CaveKit.Bones(otS, p + f * 1.6f, pal, otR);
                    CaveKit.Bones(otS, p + f * 2.4f + side * 1.5f, pal, otR);
                    return;
                default:
                    {
                        // a curtain of vines
                        float cl = OtCeil(p);
                        for (int n = 0; n < 6; n++)
                            CaveKit.Vine(otS, new Vector3(p.x, otY + cl + 0.1f, p.z) + side * ((n - 2.5f) * 0.5f), Mathf.Min(cl - 2f, 3f + OtF() * 5f), pal, otR, true);
                        CaveKit.Bones(otS, p + f * 0.8f, pal, otR);
                        CaveKit.MushroomCluster(otS, p - side * 1.2f, 0.9f, 4, pal, otR);
                        return;
                    }
            }
        }

        /// <summary>
        /// Wall props for desert rooms, chosen by kind.
        /// </summary>
        void OtPropDesert(CaveKit.Pal pal, Vector3 p, Vector3 f, int kind)
        {
            switch (kind)
            {
                case 0:
                    // The flag is set on about 30% of sarcophagi.
                    OtSarcophagus(pal, p, f, OtF() < 0.3f);
                    return;
                case 1:
                    OtSunStatue(pal, p, f);
                    return;
                case 2:
                    {
                        // a shaft of light through a crack, falling on a heap of sand
                        float cl = OtCeil(p);
                        // The shaft's top is the ceiling less 0.3, but never more than 9.6 above
                        // otY.
                        float top = Mathf.Min(otY + cl - 0.3f, otY + 10f - 0.4f);
                        Color sun = OtH("ffe0a8");
                        for (int g = 0; g < 10; g++)
                            otS.Glow(new Vector3(p.x + (OtF() - 0.5f) * 0.25f, top, p.z + (OtF() - 0.5f) * 0.25f), CaveKit.A(sun, 0.4f), 0.11f, 2, top - otY - 0.1f, g / 10f);
                        // Faint glows every 1.1 from 0.6 up fill the shaft's column.
                        for (float y = otY + 0.6f; y < top; y += 1.1f)
                            otS.Glow(new Vector3(p.x, y, p.z), CaveKit.A(sun, 0.05f), 0.6f, 0, 0f, OtF());
                        // Two crossed slabs at the ceiling mark the crack.
                        otS.HangPost(p.x, p.z, 0.6f, 0.12f, otY + cl - 0.05f, otY + cl + 0.2f, OtPr("3a2a1a"), false);
                        otS.HangPost(p.x + 0.3f, p.z + 0.1f, 0.12f, 0.45f, otY + cl - 0.05f, otY + cl + 0.2f, OtPr("3a2a1a"), false);
                        Color sand = CaveKit.Prop(pal.moss);
                        Color sandB = CaveKit.Prop(pal.mossB);
                        // The sand heap is four stacked tiers shrinking from 1.4 to 0.25 wide,
                        // with alternating colours and 0.58 tall in all.
                        otS.Post(p.x, p.z, 1.4f, 1.3f, otY, otY + 0.15f, sand, false);
                        otS.Post(p.x, p.z, 1f, 0.95f, otY + 0.15f, otY + 0.32f, sandB, false);
                        otS.Post(p.x, p.z, 0.6f, 0.55f, otY + 0.32f, otY + 0.48f, sand, false);
                        otS.Post(p.x, p.z, 0.25f, 0.25f, otY + 0.48f, otY + 0.58f, sandB, false);
                        return;
                    }
                default:
                    {
                        // urns and a spill of gold
                        Vector3 side = new Vector3(f.z, 0f, -f.x);
                        CaveKit.Urn(otS, p - side * 0.9f, 1.3f, pal, otR);
                        CaveKit.Urn(otS, p + side * 0.6f + f * 0.3f, 1f, pal, otR);
                        Color gold = OtH("ffcc50");
                        Vector3 heap = p + f * 1.2f;
                        otS.Post(heap.x, heap.z, 0.6f, 0.5f, otY, otY + 0.12f, CaveKit.Prop(OtH("c89a30")), false);
                        otS.Post(heap.x, heap.z, 0.35f, 0.3f, otY + 0.12f, otY + 0.24f, CaveKit.Mul(gold, 0.75f), true);
                        for (int l = 0; l < 6; l++)
                        {
                            // Six coins scattered ±0.8 by ±0.7 around the heap, flat on the floor.
                            Vector3 coin = heap + new Vector3((OtF() - 0.5f) * 1.6f, 0f, (OtF() - 0.5f) * 1.4f);
                            otS.Post(coin.x, coin.z, 0.08f, 0.08f, otY, otY + 0.04f, CaveKit.Mul(gold, 0.7f), true);
                        }
                        otS.Glow(heap + Vector3.up * 0.4f, CaveKit.A(gold, 0.2f), 2.4f, 0, 0f, OtF());
                        return;
                    }
            }
        }
    }
}
