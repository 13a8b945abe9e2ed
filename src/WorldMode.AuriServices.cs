/*
 * Lays out three areas from fixed coordinates, issuing long runs of AB, AC, AGlyph and related
 * calls that each take coordinates and a Color. AuriSvcForge fills the span x 59 to 85, z 52 to
 * 72. AuriSvcRunes is centred on (102, 62). AuriSvcBoutique uses the same footprint mirrored to x
 * -85 to -59, with both halls laid out symmetrically about their centre lines, x 72 and x -72.
 * Repeated fixtures go through AuriSvcAnvil, AuriSvcRuneTable and AuriSvcMannequin, which derive
 * every offset from the centre they are given. While building, the methods add positions to
 * auriSvcAnvils, auriSvcTables, auriSvcTableStand and auriMagicCircles and set auriSvcOrb and
 * auriSvcMirror, so later code can find the fixtures.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void AuriSvcForge()
        {
            Color down = C("4a4038"), upper = C("3a3230"), beaconHalo = C("bdf0ff"),
                  beaconRing = C("88e0ff"), ember = C("ffb050"), chapF = ASand * 0.92f;
            // Multiplying a Unity Color by a float scales alpha too, so 0.92 would leave the
            // colour part transparent; alpha is put back to 1.
            chapF.a = 1f;
            AB(59f, 0f, 52f, 85f, 0.8f, 72f, ASandD);
            // GhX sets the far x end of this strip and, in the loop below, how many trim strips
            // are placed.
            AB(62f, 0f, 50.6f, GhX, 0.4f, 52f, ASand2);
            AB(61.5f, 0.8f, 53.5f, 82.5f, TrSitHeight, 69.5f, down, tq: false);
            // Starts at 64 and steps by 4 while sx stays below GhX, so the strip count follows
            // GhX; if GhX is 64 or less, no strips are placed.
            for (float sx = 64f; sx < GhX; sx += 4f)
                AB(sx - 0.08f, TrSitHeight, 53.5f, sx + 0.08f, TrSitHeight + 0.02f, 69.5f, AGoldD, tq: false);
            // The chapel walls.
            AB(60f, 0.8f, 69.5f, 84f, 11f, 71f, ASand, true, 0f, true);
            // The back wall spans z 69.5–71 and these two side walls span x 60–61.5 and 82.5–84,
            // so the z≈53 side has no full wall, only the two pillars below and the lintel from y
            // 9 up.
            AB(60f, 0.8f, 53f, 61.5f, 11f, 71f, ASand, true, 0f, true);
            AB(82.5f, 0.8f, 53f, 84f, 11f, 71f, ASand, true, 0f, true);
            AWallLines(60f, 69.5f, 84f, 71f, 0.8f, 11f, StageH, chapF);
            AWallLines(60f, 53f, 61.5f, 71f, 0.8f, 11f, StageH, chapF);
            AWallLines(82.5f, 53f, 84f, 71f, 0.8f, 11f, StageH, chapF);
            // Two pillars, 2.4 wide, sit at 68 and 76, symmetric about the hall's centre x of 72;
            // base and cap are 3.0 wide.
            foreach (float px in new[] { 68f, 76f })
            {
                AB(px - 1.2f, 0.8f, 52.4f, px + 1.2f, 9f, 54.2f, ASand2);
                AB(px - 1.5f, 0.8f, 52.1f, px + 1.5f, 1.6f, 54.5f, ASandD);
                AB(px - 1.5f, 8.4f, 52.1f, px + 1.5f, 9f, 54.5f, AGoldD, tq: false);
                // Three glyphs stack at GainLife, +1.9 and +3.8 in y; the first argument g + px
                // gives 68–70 for one pillar and 76–78 for the other, so no two repeat.
                for (int g = 0; g < 3; g++)
                    AGlyph(g + (int)px, 1, 52.4f, -px - 0.6f, GainLife + g * 1.9f, 0.4f, AGlow, 1f, false);
            }
            AB(60f, 9f, 52.4f, 84f, 11f, 54.5f, ASand2, true, 0f, true);
            AB(60f, 9f, 52.25f, 84f, 9.25f, 52.4f, AGold, tq: false);
            AB(60f, 10.75f, 52.25f, 84f, 11f, 52.4f, AGold, tq: false);
            // Pairs 62.5/81.5 and 65.5/78.5 mirror about x 72, matching the pillars.
            foreach (float fx in new float[] { 62.5f, 65.5f, 78.5f, 81.5f })
                AGlyph((int)fx, 1, 52.4f, -fx - NarrIn, 9.35f, NarrOut, AGlow);
            // These four gold pieces sit on the lintel face centred near x 72, between y 9.45 and
            // 10.5, with the fourth reaching up from GalDeckY.
            AB(70.6f, 9.45f, 52.25f, 73.4f, 9.75f, 52.4f, AGold, em: 1f, tq: false);
            AB(71.4f, 9.75f, 52.25f, 72.6f, 10.1f, 52.4f, AGold, em: 1f, tq: false);
            AB(70.4f, 10.1f, 52.25f, 73.8f, 10.5f, 52.4f, AGold, em: 1f, tq: false);
            AB(73.8f, GalDeckY, 52.25f, 74.4f, 10.4f, 52.4f, AGold, em: 1f, tq: false);
            // rx takes 55.5, 58.5, 61.5, 64.5 and 67.5; 70.5 fails the test, so five one-unit
            // battens cross x 60–84.
            for (float rx = 55.5f; rx < 70.5f; rx += 3f)   // ridge battens
                AB(60f, 11f, rx - 0.5f, 84f, 12f, rx + 0.5f, ASand2);
            foreach (float vx in new[] { 66f, 78f })
                AB(vx - 0.5f, 11.2f, 52.4f, vx + 0.5f, 12.1f, 71f, ASandD);
            // The front and back rims run the full x width; the side rims stop at z 53.4 and 69.8
            // so the four pieces meet without overlapping.
            AB(59.7f, 11f, 52.1f, 84.3f, 11.8f, 53.4f, AGoldD);
            AB(59.7f, 11f, 69.8f, 84.3f, 11.8f, 71.3f, AGoldD);
            AB(59.7f, 11f, 53.4f, 61.2f, 11.8f, 69.8f, AGoldD);
            AB(82.8f, 11f, 53.4f, 84.3f, 11.8f, 69.8f, AGoldD);
            // Marble columns with glowing lamps at the four corners.
            foreach (Vector2 c4 in new[] { new Vector2(60.6f, 52.8f), new Vector2(83.4f, 52.8f), new Vector2(60.6f, 70.4f), new Vector2(83.4f, 70.4f) })
            {
                AC(c4.x, 13.3f, c4.y, RollTime, 1.5f, RollTime, AMarble, false, 0f, true);
                AC(c4.x, 15.1f, c4.y, NarrOut, NarrOut, NarrOut, AGlow, em: 1f, tq: false);
            }
            // The dais, with a framed glowing panel.
            AB(66f, 0.8f, 65.5f, 78f, SvReach, 69.5f, upper);
            AB(65.7f, SvReach, 65.2f, 78.3f, 6f, 69.5f, AGoldD, false);
            // The inner piece (z 65.25–65.36) sits just in front of the outer one (65.35–65.5);
            // the three gold bars close the top and both sides at x 69–69.4 and 74.6–75.
            AB(69.4f, 1.2f, 65.35f, 74.6f, 4.2f, 65.5f, beaconHalo, em: 1f, tq: false);
            AB(70.4f, 1.5f, 65.25f, 73.6f, 3.6f, 65.36f, beaconRing, em: 1f, tq: false);
            AB(69f, 4.2f, 65.15f, 75f, 4.6f, 65.5f, AGold, false);
            AB(69f, 1.2f, 65.15f, 69.4f, 4.2f, 65.5f, AGold, false);
            AB(74.6f, 1.2f, 65.15f, 75f, 4.2f, 65.5f, AGold, false);
            // As in the other side-1 AGlyph calls, the fourth argument is a negated x, here near
            // the dais ends at 66 and 78.
            AGlyph(3, 1, 65.5f, -67.925f, StageH, 0.35f, ember);
            AGlyph(6, 1, 65.5f, -77.125f, StageH, 0.35f, ember);
            // The beam: stacked tiers up to a glowing cap.
            AB(68.5f, 6f, 66.5f, 75.5f, 12.2f, 70f, upper, true, 0f, true);
            AB(68.2f, 12f, 66.2f, 75.8f, 12.2f, 70.3f, AGold, false);
            AB(69.3f, 12.2f, 67f, 74.7f, 17f, 69.6f, down, true, 0f, true);
            AB(69.1f, 16.8f, 66.8f, 74.9f, 17f, 69.8f, AGoldD, false);
            AB(70f, 17f, 67.4f, 74f, 22f, 69.2f, upper, true, 0f, true);
            AB(70.6f, 22f, 67.7f, 73.4f, 23.2f, 68.9f, AGold, false, 0f, true);
            AB(71.2f, 23.2f, 67.9f, 72.8f, 24f, 68.7f, beaconHalo, false, 1f, true);
            // Glyph planes 67 and 67.4 are the front faces of the second and third tiers, and
            // their heights, 12.6/14.6 and 17.6/19.6, stay inside those tiers' y ranges.
            for (int rg = 0; rg < 2; rg++)
                AGlyph(rg + 2, 1, 67f, -72.48f, 12.6f + rg * 2f, 0.32f, ember);
            for (int bg = 0; bg < 2; bg++)
                AGlyph(bg + 5, 1, 67.4f, -72.42f, 17.6f + bg * 2f, 0.28f, ember);
            // This strip runs from z 61.2, the pedestal's back edge, to 65.3, just short of the
            // dais front.
            AB(71.4f, TrSitHeight, 61.2f, 72.6f, TrSitHeight + 0.05f, 65.3f, beaconHalo, em: 1f, tq: false);
            // Pedestal with a glowing inlay.
            AB(69.8f, 0.8f, 57.6f, 74.2f, KPersp, 61.2f, AMarble);
            AB(69.7f, 1.6f, 57.5f, 74.3f, 1.72f, 61.3f, AGold, false);
            AB(70.2f, KPersp, 58f, 73.8f, KPersp + 0.05f, 60.8f, C("63e6ff"), em: 1f, tq: false);
            // Four anvils on the floor.
            AuriSvcAnvil(64.5f, 58.5f, TrSitHeight, beaconHalo);
            AuriSvcAnvil(79.5f, 58.5f, TrSitHeight, beaconHalo);
            AuriSvcAnvil(64.5f, 64f, TrSitHeight, beaconHalo);
            AuriSvcAnvil(79.5f, 64f, TrSitHeight, beaconHalo);
            Color lodge = C("8a7a92"), woodWarm = C("6a4a2a"), slate = C("6a6470");
            // The pieces at x 82.2–82.5 sit against the inner face of the east wall (82.5), and
            // those at 61.5–62 against the west wall's inner face (61.5).
            AB(82.3f, 3f, 61.2f, 82.5f, 9.6f, 62.4f, lodge, false);
            AB(82.3f, 9.6f, 61.5f, 82.5f, GalDeckY, 62.1f, lodge, false);
            AB(82.22f, 3.2f, 61.75f, 82.3f, 9.2f, 61.85f, AGlow, em: 1f, tq: false);
            AB(82.2f, GainLife, 60.2f, 82.5f, 3f, 63.4f, AGoldD, false);
            AB(82.25f, 1.4f, 61.6f, 82.5f, GainLife, 62f, woodWarm, false);
            AB(82.2f, NormDmg, 61.5f, 82.5f, 1.4f, 62.1f, AGold, false);
            AB(61.5f, 1.5f, 61.6f, 61.75f, 8.4f, 62f, woodWarm, false);
            AB(61.5f, 8.2f, 60.4f, 62f, 9.6f, 63.2f, slate, false);
            AB(61.5f, 8.7f, 60.35f, 62.05f, 9.1f, 63.25f, AGold, false);
            // The same two-piece fitting is repeated on both walls at z 56.2–58.2.
            AB(61.5f, 3.5f, 56.2f, 61.7f, 5.5f, 58.2f, C("d9c27a"), false);
            AB(61.5f, 4.2f, 56.9f, 61.78f, QdHold, 57.5f, AGold, false);
            AB(82.3f, 3.5f, 56.2f, 82.5f, 5.5f, 58.2f, C("d9c27a"), false);
            AB(82.22f, 4.2f, 56.9f, 82.5f, QdHold, 57.5f, AGold, false);
            // lanTop is read by the same index as lanes and the loop runs to lanes.Length, so
            // lanTop needs at least as many entries as lanes.
            string[] lanTop = { "c87a45", "9aa0a8", "d8dde4", "7fe0ff" };
            Vector2[] lanes = { new Vector2(62.6f, 67.6f), new Vector2(62.6f, 65.3f), new Vector2(81.4f, 67.6f), new Vector2(81.4f, 65.3f) };
            for (int i = 0; i < lanes.Length; i++)
            {
                Vector2 lp = lanes[i];
                AB(lp.x - 1f, TrSitHeight, lp.y - 1f, lp.x + 1f, 1.96f, lp.y + 1f, ASand2);
                AB(lp.x - 1.05f, 1.76f, lp.y - 1.05f, lp.x + 1.05f, 1.86f, lp.y + 1.05f, AGoldD, false);
                // The two lanes per side sit at z 67.6 and 65.3, at x 62.6 and 81.4; only the
                // fourth lane, i == 3, passes 1f instead of 0f.
                AB(lp.x - RiftClose, 1.96f, lp.y - RiftClose, lp.x + RiftClose, 2.16f, lp.y + RiftClose, C(lanTop[i]), false, i == 3 ? 1f : 0f);
            }
            AuriLight(AW(72f, 4f, 62f), C("ff9a40"));   // the dais' warmth
        }

        /// <summary>
        /// F is the base height for every stacked part. The recorded point always uses y 0.8, so
        /// changing F does not move the entry added to auriSvcAnvils.
        /// </summary>
        void AuriSvcAnvil(float x, float z, float F, Color ember)
        {
            Color stone = C("3a3436"), rack = C("6a6470"), fire = C("");
            AB(x - 0.65f, F, z - 0.5f, x + 0.65f, F + 0.5f, z + 0.5f, stone);
            AB(x - NarrOut, F + 0.5f, z - AltarStepRise, x + NarrOut, F + 0.95f, z + AltarStepRise, rack);
            AB(x - RiftClose, F + 0.95f, z - 0.32f, x + RiftClose, F + 1.3f, z + 0.32f, rack);   // body
            // The horn reaches from x + RiftClose to x + 1.35, so every anvil points it toward +x.
            AB(x + RiftClose, F + 1f, z - 0.15f, x + 1.35f, F + 1.22f, z + 0.15f, rack, tq: false);          // horn
            AB(x - 0.8f, F + 1.3f, z - NarrOut, x + 0.8f, F + 1.36f, z + NarrOut, fire, tq: false);          // hot face
            AB(x - 0.87f, F + 1.08f, z - HouseFloorY, x + 0.87f, F + 1.14f, z + HouseFloorY, AGlow, em: 1f, tq: false);   // the light
            AB(x - NarrIn, F + 1.36f, z - 0.07f, x + 0.05f, F + 1.42f, z + 0.07f, ember, em: 1f, tq: false);
            // Mathf.RoundToInt returns the even integer on .5, so the four anvils give seeds 123,
            // 138, 128 (from 128.5) and 144 (from 143.5).
            AGlyph(Mathf.RoundToInt(x + z), 1, z - 0.5f, -x - 0.135f, F + 0.03f, 0.09f, AGlow);
            auriSvcAnvils.Add(AW(x, 0.8f, z));
        }

        /// <summary>
        /// Builds an open circle centred on (102, 62): two crossing base slabs, rings, dotted
        /// spokes, eight standing stones, a central stone with four tables, and two braziers at the
        /// z 50.6 edge.
        /// </summary>
        void AuriSvcRunes()
        {
            Color ring = C("4f4858"), plate = C("5c5466"), edge = C("b7a98e");
            Color warm = C("ff8a3e");
            AB(91.5f, 0f, 55.5f, 112.5f, 0.6f, 68.5f, ring);
            AB(95.5f, 0f, 51.5f, 108.5f, 0.6f, 72.5f, ring);
            AB(93f, 0f, 53f, 111f, 0.62f, 71f, plate);
            AB(98f, 0f, 50.4f, 106f, NarrOut, 51.5f, ASand2);
            // Three rings with ten glyphs around them.
            ARing(102f, 62f, 8.2f, 72, 0.32f, 0.62f, 0.04f, AGlow);
            ARing(102f, 62f, 5.2f, 48, NarrOut, 0.62f, 0.04f, warm);
            ARing(102f, 62f, 2.2f, 24, 0.26f, 0.62f, 0.04f, AGlow2);
            for (int i = 0; i < 10; i++)
            {
                // Steps of 0.2π, or 36°, place ten glyphs on radius 6.7, between the outer two
                // rings; i = 0 lands at x 108.7 − 0.27.
                float a = i * Mathf.PI * 0.2f;
                AGlyphFlat(i + 3, 102f + Mathf.Cos(a) * 6.7f - 0.27f, 62f + Mathf.Sin(a) * 6.7f - NarrIn,
                           0.18f, 0.62f, AGlow);
            }
            // Four dotted lines out from the centre.
            for (int k = 0; k < 4; k++)
            {
                // The angles are 45°, 135°, 225° and 315°; d runs from GainLife while below 5 in
                // steps of NarrIn, keeping the dots inside the 5.2 ring, and NarrIn must be
                // positive for the loop to end.
                float a = k * Mathf.PI * 0.5f + Mathf.PI * 0.25f;
                for (float d = GainLife; d < 5f; d += NarrIn)
                    AC(102f + Mathf.Cos(a) * d, 0.64f, 62f + Mathf.Sin(a) * d, 0.1f, 0.02f, 0.1f,
                       warm, em: 1f, tq: false);
            }
            // Eight standing stones carved with glyphs.
            for (int k = 0; k < 8; k++)
            {
                // Stones sit on radius 10 at 22.5° + 45°·k, between the spoke angles; k = 0 gives
                // ca ≈ 0.924, sa ≈ 0.383, so about (111.24, 65.83).
                float bt = (22.5f + k * 45f) * Mathf.Deg2Rad;
                float ca = Mathf.Cos(bt), sa = Mathf.Sin(bt);
                float sx = 102f + ca * 10f, sz = 62f + sa * 10f;
                // % and * bind left to right, so heights cycle 6.5, 7.7, 8.9 as k % 3 goes 0, 1,
                // 2.
                float sh = 6.5f + k % 3 * 1.2f;
                AB(sx - RollTime, 0.62f, sz - RollTime, sx + RollTime, 0.62f + sh, sz + RollTime, edge, true, 0f, true);
                AB(sx - 0.9f, 0.62f, sz - 0.9f, sx + 0.9f, 1.12f, sz + 0.9f, plate);
                AB(sx - 0.5f, 0.62f + sh, sz - 0.5f, sx + 0.5f, 0.62f + sh + 0.4f, sz + 0.5f, AGold, false);
                AC(sx, 0.62f + sh + 1.3f, sz, 0.22f, NarrIn, 0.22f, warm, em: 1f, tq: false);
                for (int q = 0; q < 3; q++)
                {
                    // Glyph heights 1.82, 3.52 and 5.22 stay below even the shortest stone top,
                    // 0.62 + 6.5 = 7.12.
                    float gy = 1.82f + q * 1.7f;
                    // The dominant axis of the stone's direction picks which face of the stone
                    // faces the centre; at 22.5° + 45°·k, |ca| and |sa| never tie. Side 2 takes a
                    // negated coordinate and side 3 a plain one, as in the plate glyphs of
                    // AuriSvcBoutique.
                    if (Mathf.Abs(ca) > Mathf.Abs(sa))
                    {
                        if (ca > 0f)
                            AGlyph(k + q, 3, sx - RollTime, sz - 0.42f, gy, 0.28f, AGlow);
                        else
                            AGlyph(k + q, 2, sx + RollTime, -sz - 0.42f, gy, 0.28f, AGlow);
                    }
                    else if (sa > 0f)
                        AGlyph(k + q, 1, sz - RollTime, -sx - 0.42f, gy, 0.28f, AGlow);
                    else
                        AGlyph(k + q, 0, sz + RollTime, sx - 0.42f, gy, 0.28f, AGlow);
                }
            }
            // The runestone itself.
            AB(101.1f, 0.62f, 61.1f, 102.9f, 2.02f, 62.9f, AMarble);
            AB(100.9f, 2.02f, 60.9f, 103.1f, 2.22f, 63.1f, AGold, false);
            AuriFaceGlyphs(2, 102f, 62f, 0.9f, 0.87f, 0.2f, AGlow);
            // The orb point sits 2.2 above the stone's gold top at 2.02.
            auriSvcOrb = AW(102f, 4.22f, 62f);
            // The four tables around the stone
            AuriSvcRuneTable(102f, 65.7f, 0.62f, true, Vector3.forward);
            AuriSvcRuneTable(102f, 58.3f, 0.62f, true, Vector3.back);
            AuriSvcRuneTable(105.7f, 62f, 0.62f, false, Vector3.right);
            AuriSvcRuneTable(98.3f, 62f, 0.62f, false, Vector3.left);
            // Gate braziers
            AuriBrazier(96.6f, 0f, 50.6f);
            AuriBrazier(107.4f, 0f, 50.6f);
            AuriLight(AW(102f, 4.5f, 62f), warm);
            // This entry is stored as a raw Vector3 rather than through AW, and its y slot holds
            // 8.2, the same value as the outer ring's radius.
            auriMagicCircles.Add(new Vector3(102f, 8.2f, 62f));
        }

        void AuriSvcRuneTable(float x, float z, float F, bool alongX, Vector3 standDir)
        {
            Color body = C("2a2636"), plinth = C("3a3448"), glint = C("b8d4d8");
            // Swapping the two extents turns the 1.05 long side along x when alongX is true and
            // along z otherwise.
            float rx = alongX ? 1.05f : 0.68f, rz = alongX ? 0.68f : 1.05f;
            AB(x - rx * 0.8f, F, z - rz * 0.8f, x + rx * 0.8f, F + 0.2f, z + rz * 0.8f, plinth);
            AB(x - rx * NarrIn, F + 0.2f, z - rz * NarrIn, x + rx * NarrIn, F + 0.95f, z + rz * NarrIn, body);
            AB(x - rx, F + 0.95f, z - rz, x + rx, F + 1.13f, z + rz, plinth);   // cap
            // The gold rim extends 0.03 past the cap and the top inlay is inset 0.15; the four
            // glints use that same 0.15 inset at the corners.
            AB(x - rx - 0.03f, F + 1.13f, z - rz - 0.03f, x + rx + 0.03f, F + 1.17f, z + rz + 0.03f, AGold, false);
            AB(x - rx + 0.15f, F + 1.13f, z - rz + 0.15f, x + rx - 0.15f, F + 1.175f, z + rz - 0.15f, C("b8d4d8"), false);
            // For the four tables, x·3 + z gives 371.7, 364.3, 379.1 and 356.9, which round to the
            // seeds 372, 364, 379 and 357.
            AGlyphFlat(Mathf.RoundToInt(x * 3f + z), x - 0.18f, z - NarrOut, 0.12f, F + 1.175f, AGlow);
            foreach (float dx in new[] { -1f, 1f }) foreach (float dz in new[] { -1f, 1f })
                AC(x + dx * (rx - 0.15f), F + 1.3f, z + dz * (rz - 0.15f), 0.06f, 0.12f, 0.06f, glint, em: 1f, tq: false);
            Vector3 pos = AW(x, F, z);
            auriSvcTables.Add(pos);
            // The stand point is the table's recorded position moved 1.45 along standDir.
            auriSvcTableStand.Add(pos + standDir * 1.45f);
        }

        void AuriSvcBoutique()
        {
            Color dark = C("");
            AB(-85f, 0f, 52f, -59f, 0.8f, 72f, ASandD);
            AB(-81f, 0f, 50.6f, -63f, 0.4f, 52f, ASand2);
            AB(-82.5f, 0.8f, 53.5f, -61.5f, 0.84f, 69.5f, AMarble2, false);
            // bx takes -82.5 to -62.5 (eleven values) and bz takes 53.5 to 67.5 (eight values).
            // The parity test gives a checkerboard: bx -82.5, bz 53.5 gives 0 + 0, so that tile is
            // placed. Min clamps the last column to -62.5…-61.5, one unit wide.
            for (float bx = -82.5f; bx < -60.9f; bx += 2f)
                for (float bz = 53.5f; bz < 69.4f; bz += 2f)
                    if (((int)((bx + 84f) / 2f) + (int)((bz - 53f) / 2f)) % 2 == 0)
                        AB(bx, 0.84f, bz, Mathf.Min(bx + 2f, -61.5f), TrSitHeight, Mathf.Min(bz + 2f, 69.5f),
                           AMarble, tq: false);
            // Colonnaded hall.
            AB(-84f, 0.8f, 69.5f, -60f, 10.6f, 71f, AMarble, true, 0f, true);
            AB(-84f, 0.8f, 53f, -82.5f, 10.6f, 71f, AMarble, true, 0f, true);
            AB(-61.5f, 0.8f, 53f, -60f, 10.6f, 71f, AMarble, true, 0f, true);
            AWallLines(-84f, 69.5f, -60f, 71f, 0.8f, 10.6f, RuneTrigger, dark);
            AWallLines(-84f, 53f, -82.5f, 71f, 0.8f, 10.6f, RuneTrigger, dark);
            AWallLines(-61.5f, 53f, -60f, 71f, 0.8f, 10.6f, RuneTrigger, dark);
            // Columns at -79, -75, -69 and -65 mirror about -72; each gets three flutes at offsets
            // -0.4, 0 and 0.4, set just in front of its z 52.85 face.
            foreach (float ccx in new[] { -79f, -75f, -69f, -65f })
            {
                AB(ccx - 0.75f, 0.8f, 52.85f, ccx + 0.75f, 9f, 54.35f, AMarble);
                AB(ccx - 1.05f, 0.8f, 52.55f, ccx + 1.05f, 1.2f, 54.65f, ASand2);
                AB(ccx - 1.05f, 8.6f, 52.55f, ccx + 1.05f, 9f, 54.65f, AGoldD, false);
                foreach (float fxo in new[] { -0.4f, 0f, 0.4f })
                    AB(ccx + fxo - 0.09f, 1.2f, 52.78f, ccx + fxo + 0.09f, 8.6f, 52.85f, AMarble2, tq: false);
            }
            AB(-84f, 9f, 52.7f, -60f, 10.6f, 54.5f, AMarble, true, 0f, true);
            AB(-84f, 9f, 52.55f, -60f, 9.2f, 52.7f, AGold, false);
            AB(-84f, 10.4f, 52.55f, -60f, 10.6f, 52.7f, AGold, false);
            foreach (float gx in new[] { -81.5f, -78.5f, -65.5f, -62.5f })
                AGlyph((int)-gx, 1, 52.7f, -gx - 0.39f, 9.3f, 0.26f, AGlow);
            // Gilded crest.
            AB(-72.9f, 9.3f, 52.55f, -71.1f, 9.9f, 52.7f, AGold, em: 1f, tq: false);
            AB(-72.5f, 9.9f, 52.55f, -71.5f, GalDeckY, 52.7f, AGold, em: 1f, tq: false);
            AB(-73.3f, 10.05f, 52.55f, -70.7f, 10.25f, 52.7f, AGold, em: 1f, tq: false);
            // Ceilings.
            AB(-84.4f, 10.6f, 52.3f, -59.6f, 11.2f, 71.4f, AMarble2, true, 0f, true);
            AB(-84.5f, 11f, 52.2f, -59.5f, 11.3f, 71.5f, AGoldD, false);
            AB(-80f, 11.3f, 56f, -64f, 12.4f, 68f, ASand2, true, 0f, true);
            // A stepped roof over the centre.
            for (int t = 0; t < 4; t++)
            {
                // hw shrinks by 22% of 5 per tier (5, 3.9, 2.8, 1.7), each tier 1.3 tall, so the
                // top reaches 17.6, below the finial at 18.6; colours alternate ATeal and AGold.
                float hw = 5f * (1f - t * 0.22f);
                AB(-72f - hw, 12.4f + t * 1.3f, 62f - hw, -72f + hw, 12.4f + (t + 1) * 1.3f,
                   62f + hw, (t % 2 == 0) ? ATeal : AGold, true, 0f, true);
            }
            AC(-72f, 18.6f, 62f, NarrOut, 1f, NarrOut, AGold);   // finial
            AC(-72f, 20.2f, 62f, 0.35f, 0.6f, 0.35f, AGlow2, false, 1f, true);
            // Notice board with glyphs.
            AB(-75.2f, 1f, 69.2f, -68.8f, 8f, 69.5f, AGold);
            AB(-74.6f, 1.6f, 69.1f, -69.4f, 7.4f, 69.2f, C("dce8f2"), em: 1f, tq: false);
            foreach (float sx in new[] { -74f, -72.7f, -71.3f, -70f })
                AGlyph((int)(-sx * 3f), 1, 69.2f, -sx - 0.15f, 7.45f, 0.1f, AGlow);
            AC(-72f, 8.6f, 69.35f, 0.9f, 0.6f, 0.15f, AGold);
            AC(-72f, 8.6f, 69.15f, 0.4f, NarrOut, 0.06f, AGlow2, em: 1f, tq: false);
            // Mirror stand and the walkway to it.
            AB(-74f, TrSitHeight, 66.2f, -70f, 0.89f, 68.6f, C(""), tq: false);
            // The recorded point (-72, 67.4) is the centre of the stand, whose z runs 66.2–68.6.
            auriSvcMirror = AW(-72f, 0.8f, 67.4f);
            // The walkway runs z 54–66, up to where the stand begins at 66.2, with gold edging on
            // both long sides.
            AB(-73.6f, TrSitHeight, 54f, -70.4f, 0.89f, 66f, C(""), tq: false);   // walkway
            AB(-73.9f, TrSitHeight, 54f, -73.6f, TrSitHeight + 0.04f, 66f, AGold, tq: false);
            AB(-70.4f, TrSitHeight, 54f, -70.1f, TrSitHeight + 0.04f, 66f, AGold, tq: false);
            // Display rack.
            AB(-81.4f, 0.8f, 65.4f, -75.8f, 2f, 66.6f, AMarble);
            AB(-81.5f, 2f, 65.3f, -75.7f, 2.12f, 66.7f, AGold, false);
            AB(-80.6f, 2.12f, 65.7f, -79.4f, 2.42f, 66.2f, ATeal, false);
            AB(-79f, 2.12f, 65.7f, -77.8f, 2.42f, 66.2f, C(""), false);
            AB(-77.4f, 2.12f, 65.8f, -76.6f, 2.18f, 66.3f, AGlow, false, 1f);
            // Colour swatch wall.
            Color[] dial = { ATeal, C(""), C(""), AGold, C(""), C(""), C("b8452a") };
            AB(-67.2f, TrSitHeight, 69f, -62f, 6.4f, 69.5f, C(""), true, 0f, true);
            for (int di = 0; di < 4; di++)
            {
                // Each of the four rows is 1.45 higher than the last, with its shelf just under
                // the swatches.
                AB(-67.2f, 1f + di * 1.45f + 0.06f, 68.6f, -62f, 1.16f + di * 1.45f, 69f, C(""), false);
                for (int pi = 0; pi < 7; pi++)
                {
                    // Seven swatches step 0.72 from -67, so the last ends at -62.06, inside the
                    // board's -62 edge.
                    float px = -67f + pi * 0.72f;
                    AB(px, 1.16f + di * 1.45f, 68.55f, px + 0.62f, 1.41f + di * 1.45f + 0.4f, 69f,
                       dial[(pi + di * 3) % dial.Length], false);
                }
            }
            // Four mannequins in the hall, then the framed plates on the side walls.
            AuriSvcMannequin(-80f, 57.5f, ATeal, AGold);
            AuriSvcMannequin(-64f, 57.5f, C(""), AGold);
            AuriSvcMannequin(-80f, 62.5f, C(""), AGlow2);
            AuriSvcMannequin(-64f, 63.5f, C(""), ATeal);
            // Indices 0–1 serve the west-wall plates and 2–3 the east-wall plates, so plateOf
            // needs four entries for the two values in stz.
            Color[] plateOf = { C(""), C(""), C(""), ATeal };
            float[] stz = { 57.5f, 64.5f };
            for (int pl = 0; pl < 2; pl++)
            {
                float pz = stz[pl];
                // The plates lie on the inner wall faces, x -82.5 and -61.5, at z 57.5 and 64.5.
                AB(-82.5f, 3f, pz - 1.2f, -82.38f, 9.4f, pz + 1.2f, plateOf[pl], false);
                AB(-82.52f, 9.2f, pz - 1.3f, -82.36f, 9.5f, pz + 1.3f, AGold, false);
                AGlyph(pl + 7, 2, -82.38f, -pz - 0.6f, KDrumZ, 0.4f, AGlow, 0.6f);
                AB(-61.62f, 3f, pz - 1.2f, -61.5f, 9.4f, pz + 1.2f, plateOf[pl + 2], false);
                AB(-61.64f, 9.2f, pz - 1.3f, -61.48f, 9.5f, pz + 1.3f, AGold, false);
                AGlyph(pl + 3, 3, -61.62f, pz - 0.6f, KDrumZ, 0.4f, AGlow, 0.6f);
            }
            AuriLight(AW(-72f, 7f, 61f), C("ffe0b0"));   // under the ceilings
        }

        void AuriSvcMannequin(float x, float z, Color robe, Color acc)
        {
            // Parts stack from the 0.8 floor: base to 1.4, robe around y 3 and 5, collar at 5.45,
            // shoulder at GalHoldY, head at 6, cap at 6.46.
            AB(x - 0.75f, 0.8f, z - 0.75f, x + 0.75f, 1.4f, z + 0.75f, AMarble2);
            AB(x - 0.8f, 1.26f, z - 0.8f, x + 0.8f, 1.36f, z + 0.8f, AGoldD, false);
            // Body tapering up to the collar
            AC(x, 3f, z, 0.8f, 1.6f, 0.6f, robe, true);
            AC(x, 5f, z, RollTime, 0.4f, NarrIn, robe);
            AC(x, 5.45f, z, 0.95f, 0.12f, 0.5f, acc);
            // Shoulder plate and head
            AC(x, GalHoldY, z, 0.84f, 0.1f, 0.64f, AGold);
            AC(x, 6f, z, 0.35f, 0.42f, 0.35f, AMarble);
            AC(x, 6.46f, z, 0.4f, 0.05f, 0.4f, AGold);
            // The glowing dot sits 0.4 toward lower z, the side where the hall's colonnaded front
            // lies.
            AC(x, 6.46f, z - 0.4f, 0.06f, 0.06f, 0.03f, AGlow, em: 1f, tq: false);
        }
    }
}
