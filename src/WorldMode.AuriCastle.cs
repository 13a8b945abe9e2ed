/*
 * Computes the layout of a walled castle precinct, a stepped obelisk, standing stelae, a channel,
 * a giant open book and a terraced library as explicit coordinate ranges passed to helper calls,
 * with a colour or material value for each range. AuriCastle, AuriObelisk, AuriBook and
 * AuriLibrary each lay out one fixed structure from offsets around their inputs. AuriStele and
 * AuriChannel are reusable pieces sized by their parameters, and AuriObelisk and AuriMonoliths
 * both call AuriStele. Shared fields are written as side effects: AuriCastle sets auriThrone,
 * AuriObelisk sets auriObeliskTop, and AuriMonoliths appends footprints to auriLots.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Exceptions;
using Unity.Collections;
using Newtonsoft.Json;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Lays out, in order, a raised base with a front stair, mirrored side towers, a gallery
        /// hall at height by with an opening in its front wall, an upper storey with a tiered
        /// spire, four corner towers, a colonnade, and a throne dais whose seat position is stored
        /// in auriThrone.
        /// </summary>
        void AuriCastle()
        {
            // z0 is the back edge, z1 the top height and z2 the front edge of the base; the stair
            // run and the wall lines reuse z1 and z2, so changing one means checking the others.
            float z0 = -150f, z1 = 8f, z2 = 40f;
            AB(-64, 0, z0, 64, z1, CorruptDonutOuter, ASand2, true, 0f, true);
            // Extends 0.4 past the base on x and z and tops out 0.2 above z1, so it overhangs the
            // base edges.
            AB(-64.4f, z1 - 0.4f, z0 - 0.4f, 64.4f, z1 + 0.2f, z2 + 0.4f, AGoldD);
            AB(-40, 0, -177, CorruptDonutOuter, z1, z0, ASand2, true, 0f, true);
            AB(-40.4f, z1 - 0.4f, -177.4f, 40.4f, z1 + 0.2f, z0, AGoldD);
            AWallLines(-64, z0, 64, z2, 0, z1 - 0.4f, 2.5f, C(""));
            // A 0.6-high ground band that sits 0.3 outside the base on every side.
            AB(-64.3f, 0, z0 - 0.3f, 64.3f, 0.6f, z2 + 0.3f, ASandD);
            // x takes -60, -52, …, 60 in steps of 8; the first test drops values whose magnitude
            // is not beyond FarCell, and the second drops only ±52, since every other step lies at
            // least 8 away from 52.
            for (float x = -60; x <= 60; x += 8)
                if (Mathf.Abs(x) > FarCell && Mathf.Abs(Mathf.Abs(x) - 52) > 3)
                    AB(x - 0.6f, 1f, z2 + 0.2f, x + 0.6f, 7f, z2 + 0.6f, AMarble);
            // Sixteen stair steps: step i tops out at z1 - 0.5i and spans z2 + 1.4i to z2 + 1.4(i
            // + 1), so the run falls 0.5 for every 1.4 of depth; step 15 tops out at 0.5 over z 61
            // to 62.4, the same z the side blocks below end at.
            for (int i = 0; i < 16; i++)
            {
                float f = z1 - 0.5f * i, zz = z2 + i * 1.4f;
                AB(-14, 0, zz, TunnelCeil, f, zz + 1.4f, i % 2 == 0 ? AMarble : AMarble2, true);
                // A 0.15-deep strip at each step's front edge, running from 0.15 below the step
                // top to 0.02 above it.
                AB(-14, f - 0.15f, zz + 1.3f, TunnelCeil, f + 0.02f, zz + 1.45f, AGold);
            }
            // The body runs once for each side; sx negates every x, so the two towers mirror each
            // other across x = 0.
            foreach (float sx in new[] { -1f, 1f })
            {
                AB(sx * TunnelCeil, 0, CorruptDonutOuter, sx * FarCell, 9.2f, 62.4f, AMarble, true);
                float cx = sx * 17f;
                AC(cx, SvmFogCell, TrSpeed, 3f, FarCell, 3.2f, AMarble, true, 0f, true);
                AC(cx, 40.5f, TrSpeed, RippleSpeed, 0.5f, 3.8f, AGoldD);
                for (int i = 0; i < 4; i++)
                    AGlyph(i * 2 + 1, 0, 37.2f, cx - 0.9f, 12f + i * TrRibWide, 0.6f, AGlow);
                AB(sx * TunnelCeil - 0.2f, 8f, 33f, sx * TunnelCeil + 0.2f, TrSpeed, 35f, AGlow, false, 1f);
            }
            AB(-20.5f, TrSpeed, 30.5f, 20.5f, 39f, 37.5f, AMarble, true, 0f, true);
            AB(-14, 39f, 31f, TunnelCeil, 42f, 37f, AMarble2, true);
            // Eight glyphs 4.1 apart, starting at x = -16 and ending at 12.7, with indices 2 to 9.
            for (int i = 0; i < 8; i++)
                AGlyph(i + 2, 0, 37.5f, -16f + i * 4.1f, 35f, RollTime, AGlow);

            // gx and gz bound the hall footprint, by is its floor height (8, equal to z1 so the
            // hall sits on the base top), and ch is the wall top 15 higher.
            float gx0 = -32f, gx1 = 32f, gz0 = -92f, gz1 = GalHoldZ0, by = 8f, ch = by + 15f;
            AB(gx0, by, gz0, gx1, by + 0.1f, gz1, C(""));
            AB(gx0, by, gz0, gx1, ch, gz0 + 2f, AMarble, true, 0f, true);
            AB(gx0, by, gz0, gx0 + 2f, ch, gz1, AMarble, true, 0f, true);
            AB(gx1 - 2f, by, gz0, gx1, ch, gz1, AMarble, true, 0f, true);
            // The front wall is split at x = ±5; the three calls that follow fill above the gap,
            // leaving an opening 10 wide up to by + 10 that narrows to 7 wide up to by + 11.
            AB(gx0, by, gz1 - 2f, -5f, ch, gz1, AMarble, true, 0f, true);
            AB(5f, by, gz1 - 2f, gx1, ch, gz1, AMarble, true, 0f, true);
            AB(-5f, by + 11f, gz1 - 2f, 5f, ch, gz1, AMarble, true);
            AB(-5f, by + 10f, gz1 - 2f, -3.5f, by + 11f, gz1, AMarble, true);
            AB(3.5f, by + 10f, gz1 - 2f, 5f, by + 11f, gz1, AMarble, true);
            // Three thin ranges just outside the front wall frame the opening on its left, right
            // and top edges.
            AB(-5.4f, by, gz1, -5f, by + 11f, gz1 + 0.4f, AGlow, false, 1f);
            AB(5f, by, gz1, KDrumZ, by + 11f, gz1 + 0.4f, AGlow, false, 1f);
            AB(-5.4f, by + 11f, gz1, KDrumZ, by + 11.4f, gz1 + 0.4f, AGlow, false, 1f);
            AB(gx0, ch, gz0, gx1, ch + 2f, gz1, AMarble2, true, 0f, true);
            // x runs -26, -20, …, 22; the |x| >= 8 test skips -2 and 4, which would fall inside
            // the front-wall opening, so the window pairs on the front and back faces are not
            // symmetric about x = 0.
            for (float x = gx0 + 6f; x < gx1 - 4f; x += 6f)
                if (Mathf.Abs(x) >= 8f)
                {
                    AB(x - 0.8f, by + 5f, gz1, x + 0.8f, by + 11f, gz1 + 0.15f, AWin, false, 0.6f);
                    AB(x - 0.8f, by + 5f, gz0 - 0.15f, x + 0.8f, by + 11f, gz0, AWin, false, 0.6f);
                }

            // The upper storey sits on top of the hall roof (ch + 2) and covers z from -84 to -28.
            AB(-SvmFogCell, ch + 2f, -84f, SvmFogCell, ch + AltarTopR, -28f, AMarble, true, 0f, true);
            AB(-24.3f, ch + 17.5f, -84.3f, 24.3f, ch + 18.2f, -27.7f, AGoldD);
            AWallLines(-SvmFogCell, -84, SvmFogCell, -28, ch + 2f, ch + 17.5f, GainLife, C(""));
            AB(-24.1f, ch + 15.6f, -84.1f, 24.1f, ch + FarCell, -27.9f, AGold);
            AWallLines(-15, -74, 15, -38, ch + AltarTopR, ch + 31f, GainLife, C("d6cab0"));
            AB(-15, ch + AltarTopR, -74, 15, ch + 31f, -38, AMarble2, true, 0f, true);
            // Windows step 5 apart between the two constants, on a thin range just in front of the
            // storey's z = -28 face.
            for (float x = GalHoldZ0; x <= GalHoldZ1; x += 5f)
                AB(x - 0.6f, ch + 6f, -27.95f, x + 0.6f, ch + 13f, -27.8f, AWin, false, 0.6f);
            // Five windows at x = -11, -5.5, 0, 5.5 and 11 on the inner block's z = -38 face.
            for (float x = -11f; x <= 11f; x += 5.5f)
                AB(x - 0.5f, ch + 21f, -37.95f, x + 0.5f, ch + 27f, -37.8f, AWin, false, 0.6f);

            // The spire base ty is ch + 31 = 54, the top of the inner block; each of the five
            // tiers is GainLife tall, centred on x = 0, z = tz, with half-widths shrinking from 12
            // to 3 and gold shades alternating by parity.
            float ty = ch + 31f, tz = -56f;
            float[] tiers = { 12f, 10f, 8f, 5.5f, 3f };
            for (int i = 0; i < tiers.Length; i++)
                AB(-tiers[i], ty + i * GainLife, tz - tiers[i], tiers[i], ty + (i + 1) * GainLife, tz + tiers[i],
                    i % 2 == 0 ? AGold : AGoldD, true, 0f, true);
            AB(-0.8f, ty + 13f, tz - 0.8f, 0.8f, ty + 26f, tz + 0.8f, AGold, false, 0f, true);
            AC(0, ty + 27f, tz, 1.2f, 1.2f, 1.2f, AGlow2, false, 1f, true);

            // One tower at each hall corner, in the order front-left, front-right, back-left,
            // back-right; each tower is a 10 × 10 core with windows, a wider band above, and a
            // stepped cap.
            foreach (var c in new[] { new Vector2(gx0, gz1), new Vector2(gx1, gz1), new Vector2(gx0, gz0), new Vector2(gx1, gz0) })
            {
                AB(c.x - 5f, by, c.y - 5f, c.x + 5f, by + CorruptCrossL, c.y + 5f, AMarble, true, 0f, true);
                // Windows start 8 above the floor every 8 units, one on each face; an offset with
                // d.x = 0 gives a range 1.2 wide in x and 0.16 deep in z, and the reverse for d.y
                // = 0, so every window lies flat against its own face.
                for (float y = by + 8f; y < by + CorruptDonutOuter; y += 8f)
                    foreach (var d in new[] { new Vector2(0, 5), new Vector2(0, -5), new Vector2(5, 0), new Vector2(-5, 0) })
                        AB(c.x + d.x - (d.x == 0 ? 0.6f : 0.08f), y, c.y + d.y - (d.y == 0 ? 0.6f : 0.08f),
                            c.x + d.x + (d.x == 0 ? 0.6f : 0.08f), y + 3f, c.y + d.y + (d.y == 0 ? 0.6f : 0.08f), AWin, false, 0.6f);
                AB(c.x - SvReach, by + CorruptCrossL, c.y - SvReach, c.x + SvReach, by + 45.2f, c.y + SvReach, AGoldD, true);
                for (float y = by + 5.5f; y < by + CorruptCrossL; y += 8f)
                    AB(c.x - 5.05f, y, c.y - 5.05f, c.x + 5.05f, y + 0.09f, c.y + 5.05f, C(""));
                AB(c.x - 5.3f, by, c.y - 5.3f, c.x + 5.3f, by + RollTime, c.y + 5.3f, ASand2);
                // Four cap steps, each 2.4 tall, shrinking from half-width 4.5 to 0.9 and ending
                // at by + 54.8; the piece centred at by + 55.6 sits 0.8 above that top.
                float[] steps = { 4.5f, 3.2f, 2f, 0.9f };
                for (int i = 0; i < steps.Length; i++)
                    AB(c.x - steps[i], by + 45.2f + i * 2.4f, c.y - steps[i],
                        c.x + steps[i], by + 45.2f + (i + 1) * 2.4f, c.y + steps[i], i % 2 == 0 ? AGold : AGoldD, true, 0f, true);
                AC(c.x, by + 55.6f, c.y, 0.5f, 0.5f, 0.5f, AGlow2, false, 1f);
            }
            // z takes -32, -42, -52, -62 and -72 (-82 fails the test), and each row gets a
            // mirrored pair of columns at x = ±12 with a base and a capital.
            for (float z = -32f; z >= -80f; z -= 10f)
                foreach (float sx in new[] { -1f, 1f })
                {
                    AC(sx * 12f, by + 7f, z, NormDmg, 7f, NormDmg, AMarble2, true);
                    AC(sx * 12f, by + 0.4f, z, 1.6f, 0.4f, 1.6f, AGoldD, true);
                    AC(sx * 12f, by + 13.6f, z, 1.6f, 0.5f, 1.6f, AGoldD);
                }
            // The aisle runs from z -80 to just inside the front wall, 3 wide on each side, with
            // thin edging just outside x = ±3.
            AB(-3f, by + 0.1f, -80f, 3f, by + 0.16f, gz1 - 2f, C(""));
            AB(-3.4f, by + 0.1f, -80f, -3f, by + 0.17f, gz1 - 2f, AGold);
            AB(3f, by + 0.1f, -80f, GalHoldY, by + 0.17f, gz1 - 2f, AGold);
            AB(-8f, by + 0.1f, -60.2f, -4f, by + 0.15f, -59.8f, AGlow, false, 1f);
            AB(4f, by + 0.1f, -60.2f, 8f, by + 0.15f, -59.8f, AGlow, false, 1f);

            AB(-9f, by, -90f, 9f, by + 1.5f, -78f, AMarble, true);
            AB(-9.2f, by + 1.3f, -90.2f, 9.2f, by + 1.6f, -77.8f, AGoldD);
            // Front steps of the dais: step i spans z from -78 + 0.8i to -77.2 + 0.8i and its top
            // drops 0.5 per step, giving by + 1.0 and then by + 0.5.
            for (int i = 0; i < 3; i++)
                AB(-4f, by, -78f + i * 0.8f, 4f, by + 1.5f - (i + 1) * 0.5f, -77.2f + i * 0.8f, AMarble2, true);
            AB(-1.8f, by + 1.5f, -88f, StageH, by + 2.4f, -85.4f, AGold, true);
            AB(-1.8f, by + 2.4f, -88.6f, StageH, by + RWallH, -88f, AGold, true);
            AB(-0.6f, by + RWallH, -88.6f, 0.6f, by + 9f, -88f, AGlow, false, 1f);
            AB(-2.2f, by + 1.5f, -88f, -1.8f, by + 3.2f, -85.4f, AGoldD, true);
            AB(StageH, by + 1.5f, -88f, RuneTrigger, by + 3.2f, -85.4f, AGoldD, true);
            // auriThrone takes the AW result at the dais top height, 0.8 in front of the seat
            // block's front face at z = -85.4.
            auriThrone = AW(0, by + 1.5f, -84.6f);
            // Seven glyphs along the back wall face at gz0 + 2, starting at x = -12 and spaced
            // CarQd apart, 9 above the floor.
            for (int i = 0; i < 7; i++)
                AGlyph(i, 0, gz0 + 2f, -12f + i * CarQd, by + 9f, 0.5f, AGlow);
            // Two lights: one mid-hall and one above the dais.
            AuriLight(AW(0, by + 10f, -56f), C(""));
            AuriLight(AW(0, by + 6f, -82f), C(""));
        }

        /// <summary>
        /// Lays out a 30 × 30 plinth rising from height 8 to 12 around (cx, cz), with glyph rows,
        /// front steps and a moat, then two smaller terraces, twelve shrinking 10-high tiers, a cap
        /// of five glowing steps, four corner posts and two flanking stelae; it sets
        /// auriObeliskTop.
        /// </summary>
        void AuriObelisk(float cx, float cz)
        {
            Color tierA = C(""), tierB = C(""), edge = C("f3ebda"), trim = C(""), panel = C("4a4652");
            AB(cx - 15, 8, cz - 15, cx + 15, 12, cz + 15, AMarble, true, 0f, true);
            AB(cx - 15.3f, 11.6f, cz - 15.3f, cx + 15.3f, 12.2f, cz + 15.3f, AGoldD);
            AB(cx - 15.1f, 8, cz - 15.1f, cx + 15.1f, GalHalfW, cz + 15.1f, trim);
            for (int face = 0; face < 4; face++)
            {
                AFaceFrame(face, cx, cz, 15.1f, out float fd, out float fc);
                for (int m = 0; m < 6; m++)
                {
                    float u = fc - 12.5f + m * 5f;
                    // u takes fc - 12.5 + 5m, that is offsets of -12.5, -7.5, -2.5, 2.5, 7.5 and
                    // 12.5; on face 0 the two within 5 of fc (m = 2 and 3) are skipped, leaving a
                    // 10-wide gap in that row.
                    if (face != 0 || Mathf.Abs(u - fc) >= 5f)
                        AGlyph(m + face * 2, face, fd, u - NarrIn, 9.3f, NarrOut, AGlow);
                }
            }
            // Four steps on the +z side: step i spans z from cz + 15 + 1.2i to cz + 16.2 + 1.2i,
            // with tops falling from 11.2 to 8.8, so the last step reaches just above the ground
            // at 8.
            for (int i = 0; i < 4; i++)
                AB(cx - 4, 8, cz + 15 + i * 1.2f, cx + 4, 12 - (i + 1) * 0.8f, cz + 16.2f + i * 1.2f, AMarble2, true);
            AuriMoat(cx, cz, 8f);
            AB(cx - 12, 12.2f, cz - 12, cx + 12, 15, cz + 12, AMarble2, true, 0f, true);
            AB(cx - 12.25f, 14.75f, cz - 12.25f, cx + 12.25f, 15.1f, cz + 12.25f, AGold);
            AB(cx - 3, 12.2f, cz + 12, cx + 3, 14.1f, cz + 12.9f, AMarble, true);
            AB(cx - 3, 12.2f, cz + 12.9f, cx + 3, 13.15f, cz + MemStoneR, AMarble, true);
            AB(cx - 9.8f, 15.1f, cz - 9.8f, cx + 9.8f, GalHoldZ1, cz + 9.8f, AMarble, true, 0f, true);
            AB(cx - 10, 15.1f, cz - 10, cx + 10, 15.5f, cz + 10, trim);
            AB(cx - 10.1f, 19.7f, cz - 10.1f, cx + 10.1f, 20.2f, cz + 10.1f, AGoldD, false, 0f, true);
            for (int face = 0; face < 4; face++)
            {
                AFaceFrame(face, cx, cz, 9.8f, out float fd, out float fc);
                AFace(face, fd, fc - 7, FarCell, fc + 7, 19.1f, 0.06f, panel, 0f, false);
                // od is computed from fd and the 0.06 thickness used for the panel just above; the
                // two glow lines and the glyphs are all placed at od.
                float od = AOut(face, fd, 0.06f);
                AFace(face, od, fc - 7, 18.95f, fc + 7, 19.05f, 0.03f, AGlow2, 1f, false);
                AFace(face, od, fc - 7, 16.05f, fc + 7, 16.15f, 0.03f, AGlow2, 1f, false);
                // Four glyphs per face, 3.5 apart, with indices face*4 + t + 1, which run from 1
                // to 16 with none shared between faces.
                for (int t = 0; t < 4; t++)
                    AObGlyph(face * 4 + t + 1, face, od, fc - 5.25f + t * 3.5f - 0.6f, 16.55f, 0.4f, AGlow);
            }

            float y = 20.2f;
            int glyph = 0;
            // Twelve 10-high tiers stacked from y = 20.2; the half-width is interpolated from 9 at
            // tier 0 to GalHAx1 at tier 11, where tier / 11 reaches exactly 1, and the stack ends
            // at y = 140.2.
            for (int tier = 0; tier < 12; tier++)
            {
                float half = Mathf.Lerp(9f, GalHAx1, tier / 11f);
                float th = 10f;
                AB(cx - half, y, cz - half, cx + half, y + th, cz + half, tier % 2 == 0 ? tierA : tierB, true, 0f, true);
                AB(cx - half - 0.05f, y, cz - half - 0.05f, cx + half + 0.05f, y + 0.16f, cz + half + 0.05f, trim);
                foreach (float sx in new[] { -1f, 1f })
                    foreach (float sz in new[] { -1f, 1f })
                        AB(cx + sx * (half - RollTime), y + 0.16f, cz + sz * (half - RollTime),
                            cx + sx * (half + 0.1f), y + th, cz + sz * (half + 0.1f), edge, false, 0f, tier % 2 == 0);
                // Tiers 2, 5, 8 and 11 get a gold band 0.3 tall that ends 0.2 below the tier top.
                if (tier % 3 == 2)
                    AB(cx - half - 0.18f, y + th - 0.5f, cz - half - 0.18f, cx + half + 0.18f, y + th - 0.2f, cz + half + 0.18f, AGold, false, 0f, true);
                // gs is capped at 1.2 and drops below it only when half < 6; gy centres a block
                // 5*gs high in the tier, so with gs = 1.2 it gives y + 2, and stripe = 1.5*1.2 +
                // 0.75 = 2.55.
                float gs = Mathf.Min(1.2f, half * 0.2f);
                float gy = y + (th - 5f * gs) * 0.5f;
                float stripe = 1.5f * gs + 0.75f;
                for (int face = 0; face < 4; face++)
                {
                    AFaceFrame(face, cx, cz, half, out float fd, out float fc);
                    // The glyph index is tier + face*3, so neighbouring tiers and faces move
                    // through different indices.
                    AObGlyph(glyph + face * 3, face, fd, fc - 1.5f * gs, gy, gs, AGlow);
                    AFace(face, fd, fc - stripe - 0.08f, y + 0.16f, fc - stripe + 0.08f, y + th, 0.05f, AGlow2, 1f, true);
                    AFace(face, fd, fc + stripe - 0.08f, y + 0.16f, fc + stripe + 0.08f, y + th, 0.05f, AGlow2, 1f, true);
                    // Only tiers wider than half 6 get two extra small glyphs set diagonally: one
                    // at y + 2 left of the stripes, and one right of them starting at y + th -
                    // 3.6.
                    if (half > 6f)
                    {
                        float off = stripe + NormDmg;
                        AGlyph(glyph + face + 5, face, fd, fc - off - 0.96f, y + 2f, 0.32f, AGlow);
                        AGlyph(glyph + face + 7, face, fd, fc + off, y + th - 2f - 1.5999999f, 0.32f, AGlow);
                    }
                }
                glyph++;
                y += th;
            }
            AB(cx - 5.2f, y, cz - 5.2f, cx + 5.2f, y + 0.6f, cz + 5.2f, AGold, false, 0f, true);
            y += 0.6f;
            // Five caps, each 2.5 tall, shrinking by 1 from 4.9 to 0.9, alternating the two glow
            // colours.
            float[] caps = { 4.9f, 3.9f, 2.9f, 1.9f, 0.9f };
            for (int i = 0; i < caps.Length; i++)
                AB(cx - caps[i], y + i * 2.5f, cz - caps[i], cx + caps[i], y + (i + 1) * 2.5f, cz + caps[i],
                    i % 2 == 0 ? AGlow : AGlow2, false, 1f, true);
            float tip = y + caps.Length * 2.5f;
            AC(cx, tip + 3.2f, cz, 0.55f, 1.3f, 0.55f, AGlow2, false, 1f, true);
            AC(cx, tip + 5.3f, cz, AltarStepRise, 0.4f, AltarStepRise, AGlow, false, 1f, true);
            // The point is taken at y + 6, inside the third cap step (5 to 7.5 above y), not at
            // the tip.
            auriObeliskTop = AW(cx, y + 6f, cz);
            foreach (float sx in new[] { -1f, 1f })
                foreach (float sz in new[] { -1f, 1f })
                {
                    float px = cx + sx * 13.5f, pz = cz + sz * 13.5f;
                    AB(px - 0.9f, 12.2f, pz - 0.9f, px + 0.9f, 22f, pz + 0.9f, AMarble2, true, 0f, true);
                    AB(px - 1.05f, 21.6f, pz - 1.05f, px + 1.05f, 22.1f, pz + 1.05f, AGold);
                    AB(px - 0.5f, 22.1f, pz - 0.5f, px + 0.5f, 23f, pz + 0.5f, AGoldD);
                    AC(px, SvmFogCell, pz, 0.28f, 0.55f, 0.28f, AGlow2, false, 1f, true);
                    // Posts on the +z side use face 0 and posts on the -z side use face 1.
                    int face = sz > 0 ? 0 : 1;
                    AFaceFrame(face, px, pz, 0.9f, out float fd, out float fc);
                    // The offset (int)(sx*3 + sz*5) gives -8, -2, 2 and 8 for the four corners, so
                    // each post gets a distinct glyph index from PTile.
                    AGlyph((int)(sx * 3f + sz * 5f) + PTile, face, fd, fc - NarrIn, FarCell, NarrOut, AGlow);
                }
            AuriLight(AW(cx, TunnelCeil, cz + 22f), C(""));
            // Two 30-high stelae on the ground plinth level at cx ± TrSpeed, 8 in front of the
            // centre.
            foreach (float s in new[] { -1f, 1f })
                AuriStele(cx + s * TrSpeed, 8, cz + 8f, 3.2f, 30f, 1.4f, 0);
        }

        /// <summary>
        /// hw and hd are half extents in x and z, and h is the height above y0; glyph rows run up
        /// both z faces, and a glowing cap covering 60% of the footprint and 0.6 tall sits on top.
        /// </summary>
        void AuriStele(float x, float y0, float z, float hw, float h, float hd, int axisFace)
        {
            AB(x - hw, y0, z - hd, x + hw, y0 + h, z + hd, C("b7a98e"), true, 0f, true);
            AB(x - hw - 0.5f, y0, z - hd - 0.5f, x + hw + 0.5f, y0 + 1.2f, z + hd + 0.5f, C(""), true);
            float gs = Mathf.Min(0.8f, hw * 0.4f);
            // gs = min(0.8, 0.4*hw), so hw = 3.2 gives 0.8; rows is how many steps of gs*TrRibWide
            // fit in h less 3, and it is 0 when h <= 3.
            int rows = Mathf.FloorToInt((h - 3f) / (gs * TrRibWide));
            for (int i = 0; i < rows; i++)
            {
                // (int)x truncates toward zero, so steles at nearby x share index offsets.
                AGlyph(i + (int)x, 0, z + hd, x - 1.5f * gs, y0 + 2f + i * gs * TrRibWide, gs, AGlow);
                AGlyph(i + 5 + (int)x, 1, z - hd, -x - 1.5f * gs, y0 + 2f + i * gs * TrRibWide, gs, AGlow);
            }
            AB(x - hw * 0.6f, y0 + h, z - hd * 0.6f, x + hw * 0.6f, y0 + h + 0.6f, z + hd * 0.6f, AGlow, false, 1f);
        }

        /// <summary>
        /// Lays a channel along whichever axis the span is longer on; a mostly-x run uses za as its
        /// z centre and ignores zb, a mostly-z run uses xa and ignores xb, and equal spans,
        /// including zero length, take the z branch.
        /// </summary>
        void AuriChannel(float xa, float za, float xb, float zb, float y, float w, float speed = 0.7f)
        {
            float hw = w * 0.5f, top = y + 0.38f;
            // Direction codes passed on: 2 when xb > xa and 3 otherwise on x; 0 when zb > za and 1
            // otherwise on z. Both branches add 0.8-wide marble curbs along each side, from y to y
            // + NarrIn.
            if (Mathf.Abs(xb - xa) > Mathf.Abs(zb - za))
            {
                float x0 = Mathf.Min(xa, xb), x1 = Mathf.Max(xa, xb);
                AuriGoldRect(x0, za - hw, x1, za + hw, top, xb > xa ? 2 : 3, speed, null, true, true);
                AB(x0, y, za - hw - 0.8f, x1, y + NarrIn, za - hw, AMarble, true);
                AB(x0, y, za + hw, x1, y + NarrIn, za + hw + 0.8f, AMarble, true);
                return;
            }
            float z0 = Mathf.Min(za, zb), z1 = Mathf.Max(za, zb);
            AuriGoldRect(xa - hw, z0, xa + hw, z1, top, zb > za ? 0 : 1, speed, null, true, true);
            AB(xa - hw - 0.8f, y, z0, xa - hw, y + NarrIn, z1, AMarble, true);
            AB(xa + hw, y, z0, xa + hw + 0.8f, y + NarrIn, z1, AMarble, true);
        }

        /// <summary>
        /// Lays out a book standing on a sand base: a spine up to 28, seven fanned pages on each
        /// side, then a chain of sheets and channels running toward +z, each starting where the
        /// previous one ends (z + 4, then z + 4.1).
        /// </summary>
        void AuriBook(float tx, float z)
        {
            Color PaperDark = C(""), Spine = C("50362a"), InkD = C("");
            AB(tx - AltarTopR, 0, z - 6, tx + AltarTopR, 1.2f, z + 4, ASand2, true);
            AB(tx - 1.2f, 1.2f, z - 3, tx + 1.2f, 28f, z - 0.6f, Spine, true, 0f, true);
            for (int side = -1; side <= 1; side += 2)
                for (int i = 0; i < 7; i++)
                {
                    // Page i starts 1.2 + 2.3i from the spine on its side, steps 0.75 further
                    // toward +z, and its top falls 0.35 per page, from 26.5 to 24.4.
                    float px0 = tx + side * (1.2f + i * 2.3f), px1 = px0 + side * 2.3f, pz = z - 1.6f + i * 0.75f, y1 = 26.5f - i * 0.35f;
                    AB(px0, 1.2f, pz, px1, y1, pz + NormDmg, APage, true, 0f, i % 2 == 0);
                    AB(px0, 1.2f, pz - RollTime, px1, y1 + 0.4f, pz, PaperDark, true);
                    for (float yy = 3.5f; yy < y1 - 2f; yy += 1.3f)
                    {
                        // Ink lines every 1.3 from height 3.5 are skipped where the AH result mod
                        // 5 is 0; on the left side (side = -1) px1 is less than px0, so Min and
                        // Max order the range before it is inset by NarrOut.
                        if (AH(px0 * 3, yy * 7, 41) % 5 != 0)
                            AB(Mathf.Min(px0, px1) + NarrOut, yy, pz + NormDmg, Mathf.Max(px0, px1) - NarrOut, yy + 0.14f, pz + 1.16f, InkD);
                    }
                }
            AB(tx - 0.9f, 1.2f, z - 0.5f, tx + 0.9f, 25f, z + 0.4f, AGlow, false, 1f, true);
            AuriGoldSheet(AW(tx, 25f, z + NarrIn), Vector3.forward, 2.4f, 23.64f, 0.05f, NarrIn, false, RiftClose, false);
            AuriGoldRect(tx - 1.6f, z + NarrIn, tx + 1.6f, z + 4, 1.36f, 0, 0.5f, null, true, true);
            AuriGoldSheet(AW(tx, 1.36f, z + 4), Vector3.forward, 3.2f, 0.98f, 0.12f, RollTime, false, 1f, false);
            AuriGoldRect(tx - 1.6f, z + 4.1f, tx + 1.6f, z + TunnelCeil, 0.38f, 0, 0.55f, null, true, true);
            AB(tx - 2.4f, 0, z + 4.1f, tx - 1.6f, NarrIn, z + GalPoopY, AMarble, true);
            AB(tx + 1.6f, 0, z + 4.1f, tx + 2.4f, NarrIn, z + GalPoopY, AMarble, true);
            AuriLight(AW(tx, 12f, z + 4), C(""));
        }

        /// <summary>
        /// Lays out three terraces 9 high, all sharing the back edge cz - 34; each level's front
        /// edge moves back by 14 and each side pulls in by 4, so x spans ±40 at level 0 and ±32 at
        /// level 2.
        /// </summary>
        void AuriLibrary(float cx, float cz)
        {
            Color[] rune = { C(""), C(""), C(""), C(""), C(""), C(""), C("a07a3a") };
            for (int i = 0; i < 3; i++)
            {
                float y0 = i * 9f, y1 = y0 + 9f, zz = cz + 34f - i * 14f;
                float x0 = cx - 40f + i * 4f, x1 = cx + 40f - i * 4f;
                AB(x0, y0, cz - 34f, x1, y1, zz, AMarble2, true, 0f, true);
                AB(x0 - 0.3f, y1 - 0.4f, cz - 34f, x1 + 0.3f, y1 + 0.2f, zz + 0.3f, AGoldD);
                // Shelves every 7 from x0 + 4; any shelf within 6 of cx is skipped to keep clear
                // the 9-wide central stair.
                for (float x = x0 + 4; x < x1 - 3; x += 7f)
                    if (Mathf.Abs(x - cx) >= 6)
                    {
                        AB(x - 2.4f, y0 + 0.5f, zz - 0.6f, x + 2.4f, y0 + 7f, zz + 0.02f, C("4a3424"));
                        for (int j = 0; j < 4; j++)
                        {
                            float yy = y0 + 1 + j * 1.5f;
                            AB(x - 2.4f, yy - 0.12f, zz - 0.55f, x + 2.4f, yy, zz + 0.05f, C(""));
                            float d = x - 2.3f;
                            int n = 0;
                            // Books are packed left to right with a 0.03 gap; widths add 0 to 0.16
                            // and heights 0.9 to 1.2 from the AH results, and the loop keeps
                            // adding books while the start is left of x + RuneTrigger.
                            while (d < x + RuneTrigger)
                            {
                                float bw = AltarStepRise + AH(d * 13f, yy * 7f, 42) % 3 * 0.08f;
                                float bh = 0.9f + AH(d * 5f, yy * 3f, 43) % 4 * 0.1f;
                                // Adding the book counter n shifts the colour index for each book,
                                // so neighbours still step through the seven colours when AH
                                // returns the same value.
                                AB(d, yy, zz - 0.4f, d + bw, yy + bh, zz + 0.06f, rune[(AH(d * 7f, yy, 44) + n) % rune.Length]);
                                d += bw + 0.03f;
                                n++;
                            }
                        }
                        AB(x - 3.2f, y0, zz, x - 2.4f, y0 + 7.6f, zz + 0.6f, AMarble, true);
                        AB(x + 2.4f, y0, zz, x + 3.2f, y0 + 7.6f, zz + 0.6f, AMarble, true);
                        AB(x - 3.2f, y0 + 7f, zz, x + 3.2f, y0 + 7.8f, zz + 0.6f, AMarble, true);
                        AB(x - 0.4f, y0 + 7.8f, zz + 0.6f, x + 0.4f, y0 + 8.3f, zz + RollTime, AWin, false, 0.6f);
                    }
                // PEmber stair steps: each is 0.78 deep and rises 0.5, starting TunnelCeil in
                // front of the level's front edge and moving back toward -z.
                for (int f = 0; f < PEmber; f++)
                {
                    float fz = zz + TunnelCeil - f * 0.78f, sy = y0 + (f + 1) * 0.5f;
                    AB(cx - 4.5f, y0, fz - 0.78f, cx + 4.5f, sy, fz, AMarble, true);
                }
            }
            AuriBookStack(cx - 46f, cz + 40f, 4);
            AuriBookStack(cx + 44f, cz + 44f, 3);
            AuriLight(AW(cx, 12f, cz + 30f), C(""));
        }

        void AuriMonoliths()
        {
            foreach (float deg in new[] { 20f, 55f, 125f, 160f, 200f, 235f, 300f, 335f })
            {
                // Each angle is turned into a point TunnelCeil inside the AuriEdge radius for that
                // angle.
                float a = deg * Mathf.Deg2Rad;
                float r = AuriEdge(a) - TunnelCeil, cx = Mathf.Cos(a) * r, cz = Mathf.Sin(a) * r;
                // Keeps a point only if it lies outside the central strip (|x| < 26 with z > 0)
                // and outside the box with x between -68 and 68 and z between -182 and
                // CorruptCrossL.
                if ((Mathf.Abs(cx) >= 26 || cz <= 0) && (cx <= -68 || cx >= 68 || cz >= CorruptCrossL || cz <= -182))
                {
                    AuriStele(cx, 0, cz, RuneTrigger, AltarTopR + AH(cx, cz, ItemScarecrow) % 8, 0.9f, 0);
                    // Records a 7 × 5 footprint centred on the stele; Rect takes its min x and min
                    // z corner, then width and depth.
                    auriLots.Add(new Rect(cx - 3.5f, cz - 2.5f, 7f, 5f));
                }
            }
        }
    }
}
