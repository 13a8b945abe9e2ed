/*
 * Builds five static models, a walled citadel, a straight wall segment, a lone tower, a gatehouse
 * and a cathedral, by issuing box, octagon, spire, crenel, window, door, banner and trim calls on
 * the ImpB builder it is given. The methods share no state and can be called in any order; each
 * one begins with b.Foundation and then lays its geometry around the origin, with the main
 * entrance facing -z. Mirrored halves come from loops over sx = -1 and 1, so one body of code
 * places both sides. Trim, plates and grilles are set a few hundredths outward from the face they
 * decorate, so each later layer sits just in front of the one before.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        static void MCitadel(ImpB b)
        {
            b.Foundation(21f, 21f);
            b.Tiles(-16f, -16f, 16f, 16f, 0f, 2f, b.StoneL);
            // O and A are the inner and outer faces of the curtain wall, so with O = 16.4 it is
            // 2.4 thick (A = 18.8) and WH = 10 high. The south wall is built as two pieces from ±4
            // to ±A plus a lintel from y 7.4 to WH, leaving an 8 wide, 7.4 high gate opening.
            float O = 16.4f, A = O + 2.4f, WH = 10f;
            b.Box(-A, 0, O, A, WH, A, b.Stone); b.Box(-A, 0, -A, -O, WH, A, b.Stone); b.Box(O, 0, -A, A, WH, A, b.Stone); b.Box(-A, 0, -A, -4, WH, -O, b.Stone); b.Box(4, 0, -A, A, WH, -O, b.Stone); b.Box(-4, 7.4f, -A, 4, WH, -O, b.Stone);
            // The south plinth is split to match the gate: centres ±(A + 4) / 2 = ±11.4 and width
            // A - 4 = 14.8 make each half run from 4 to 18.8.
            b.D(0, .7f, A + .15f, A * 2, 1.4f, .3f, b.StoneD); b.D(-A - .15f, .7f, 0, .3f, 1.4f, A * 2, b.StoneD); b.D(A + .15f, .7f, 0, .3f, 1.4f, A * 2, b.StoneD); b.D(-(A + 4) * .5f, .7f, -A - .15f, A - 4, 1.4f, .3f, b.StoneD); b.D((A + 4) * .5f, .7f, -A - .15f, A - 4, 1.4f, .3f, b.StoneD);
            b.D(0, WH - 0.25f, A + .2f, A * 2 + .4f, .5f, .4f, b.StoneL); b.D(-A - .2f, WH - 0.25f, 0, .4f, .5f, A * 2 + .4f, b.StoneL); b.D(A + .2f, WH - 0.25f, 0, .4f, .5f, A * 2 + .4f, b.StoneL); b.D(0, WH - 0.25f, -A - .2f, A * 2 + .4f, .5f, .4f, b.StoneL);
            b.Crenel(-A, -A, A, A, WH, .7f, 1.3f, .9f);
            // Slits sit at x = ±4.6, ±9.2 and ±13.8; on the south face |i| must be at least 2, so
            // the ±4.6 pair is dropped and the slits stay clear of the gate and the gatehouse
            // towers at ±6.2.
            for (int i = -3; i <= 3; i++) { if (i == 0) continue; float x = i * 4.6f; b.D(x, 5.5f, A + .06f, .3f, 1.6f, .1f, b.Dark); b.D(-A - .06f, 5.5f, x, .1f, 1.6f, .3f, b.Dark); b.D(A + .06f, 5.5f, x, .1f, 1.6f, .3f, b.Dark); if (Mathf.Abs(i) >= 2) b.D(x, 5.5f, -A - .06f, .3f, 1.6f, .1f, b.Dark); }
            // The two sign loops give all four corners, placing a tower at (±17.6, ±17.6) over
            // each meeting point of the walls.
            for (int sx = -1; sx <= 1; sx += 2) for (int sz = -1; sz <= 1; sz += 2)
                {
                    float cx = sx * 17.6f, cz = sz * 17.6f;
                    b.Oct(cx, cz, 0, 2, 4.8f, b.StoneD); b.Oct(cx, cz, 2, 15, 4.2f, b.StoneL); b.Oct(cx, cz, 9.6f, 10.1f, 4.3f, b.Gold, false); b.Oct(cx, cz, 14.4f, 16.2f, 4.85f, b.Stone);
                    // Eight corbels, one every 45°, ring the tower at radius 4.6, just outside the
                    // 4.2 shaft and under the wider 4.85 cap.
                    for (int k = 0; k < 8; k++) { float a = k * Mathf.PI / 4; b.D(cx + Mathf.Cos(a) * 4.6f, 13.9f, cz + Mathf.Sin(a) * 4.6f, .6f, 1f, .6f, b.StoneD); }
                    b.RingCrenel(cx, cz, 4.4f, 16.2f, 10, 1.2f, .9f); b.Spire(cx, cz, 16.4f, 4.3f, 10.5f, 7, b.Roof, true);
                    // Each corner tower gets one window per face, alternating between heights 7
                    // and 12.
                    b.WinZ(cx, 7, cz - 4.22f, -1, 1.1f, 1.9f); b.WinZ(cx, 12, cz + 4.22f, 1, 1.1f, 1.9f); b.WinX(cx - 4.22f, 12, cz, -1, 1.1f, 1.9f); b.WinX(cx + 4.22f, 7, cz, 1, 1.1f, 1.9f);
                }
            for (int sx = -1; sx <= 1; sx += 2)
            {
                // The two gatehouse towers stand at x = ±6.2 on z = -18.4, which lies inside the
                // south wall's -18.8 to -16.4 band, so they straddle the wall on either side of
                // the gate.
                float tx = sx * 6.2f;
                b.Oct(tx, -18.4f, 0, 14, 2.9f, b.StoneL); b.Oct(tx, -18.4f, 13.4f, 14.6f, 3.3f, b.Stone); b.RingCrenel(tx, -18.4f, 3, 14.6f, 8, 1, .7f);
                b.Spire(tx, -18.4f, 14.8f, 3, 7, 6, b.Roof, true);
                b.BannerZ(tx, 12.6f, -21.2f, -1, 2, 6.5f, true);
            }
            // Thirteen bars run from x = -3.6 to 3.6 in 0.6 steps; centred at 6.2 with height 2.4
            // they span y 5.0 to 7.4, the underside of the lintel, leaving the gate open below the
            // spikes laid at 4.9.
            for (int i = 0; i < 13; i++) { b.D(-3.6f + i * 0.6f, 6.2f, -17.6f, .14f, 2.4f, .14f, b.Iron); }
            for (int j = 0; j < 3; j++) { b.D(0, 5.4f + j * 0.8f, -17.6f, 7.8f, .14f, .16f, b.Iron); }
            for (int i = 0; i < 13; i++) { b.D(-3.6f + i * 0.6f, 4.9f, -17.6f, .18f, .3f, .18f, b.Iron); }
            b.D(0, 7.7f, -18.9f, 8.6f, .6f, .4f, b.StoneL); b.D(0, 8.2f, -19.0f, 1f, 1f, .3f, b.Gold);
            // fz0 and fz1 are the keep's front and back faces; windows, door, banners, corner
            // columns and crenels below all hang off these two values.
            float fz0 = -4, fz1 = 12;
            b.Box(-8, 0, fz0, 8, 22, fz1, b.StoneL); b.Box(-8.6f, 0, fz0 - .6f, 8.6f, 2.2f, fz1 + .6f, b.StoneD);
            foreach (float y in new[] { 7.2f, 14.6f }) b.D(0, y, (fz0 + fz1) * .5f, 16.5f, .4f, fz1 - fz0 + .5f, b.Gold);
            // Four full-height columns, centred at y 11 with height 22, stand just outside the
            // keep's corners at x = ±8.2.
            for (int sx = -1; sx <= 1; sx += 2) for (int o = 0; o <= 1; o++) b.C(sx * 8.2f, 11, o == 0 ? fz0 - .2f : fz1 + .2f, 1.4f, 22, 1.4f, b.Stone);
            // Three storeys sit at y 4.6, 11.8 and 19.0. On the ground row both long faces skip i
            // = -1, 0 and 1 (x = -3.2 to 3.2), leaving room for the 3.4 wide door; the side faces
            // carry five windows at z = -2 to 10.
            for (int r = 0; r < 3; r++) { float y = 4.6f + r * 7.2f; for (int i = -2; i <= 2; i++) { if (r == 0 && Mathf.Abs(i) <= 1) continue; b.WinZ(i * 3.2f, y, fz0, -1, 1.2f, 2.4f); b.WinZ(i * 3.2f, y, fz1, 1, 1.2f, 2.4f); } for (int i = -2; i <= 2; i++) { b.WinX(-8, y, 4 + i * 3, -1, 1.2f, 2.4f); b.WinX(8, y, 4 + i * 3, 1, 1.2f, 2.4f); } }
            b.DoorZ(0, 0, fz0, -1, 3.4f, 5.6f); b.Box(-5, 0, fz0 - 3, 5, .5f, fz0, b.StoneL); b.BannerZ(-5.6f, 20.5f, fz0, -1, 2.4f, 8f); b.BannerZ(5.6f, 20.5f, fz0, -1, 2.4f, 8f);
            b.D(0, 15.4f, fz0 - .1f, 4.6f, 4.6f, .2f, b.Gold);
            // The point lies 0.25 in front of the front face, just ahead of the gold plate, which
            // spans fz0 - 0.2 to fz0.
            b.Dyn(0, new Vector3(0, 15.4f, fz0 - 0.25f), 4f, 0, 0, 0);
            b.Crenel(-8.6f, fz0 - .6f, 8.6f, fz1 + .6f, 22, .6f, 1.2f, .8f);
            b.Box(-8.6f, 21.5f, fz0 - .6f, 8.6f, 22, fz1 + .6f, b.Stone);
            // The upper tier is centred on z = 4, the keep's midline, so its windows at ±5 and z
            // 0.6 and 7.4 face all four ways.
            b.Box(-5, 22, .6f, 5, 30, 7.4f, b.Marble); b.WinZ(-2.2f, 26, .6f, -1, 1.2f, 2.6f); b.WinZ(2.2f, 26, .6f, -1, 1.2f, 2.6f); b.WinZ(0, 26, 7.4f, 1, 1.2f, 2.6f); b.WinX(-5, 26, 4, -1, 1.2f, 2.6f); b.WinX(5, 26, 4, 1, 1.2f, 2.6f);
            b.D(0, 29.8f, 4, 10.6f, .4f, 7.4f, b.Gold);
            b.Pyramid(0, 4, 30, 5.6f, 4, 7, 7, b.Roof);
            b.Oct(0, 4, 37, 42, .9f, b.StoneL);
            for (int k = 0; k < 8; k++) { float a = k * Mathf.PI / 4; b.D(Mathf.Cos(a) * 1.2f, 42.6f, 4 + Mathf.Sin(a) * 1.2f, .4f, 1.2f, .4f, b.Gold); }
            b.D(0, 42.3f, 4, 2.4f, .4f, 2.4f, b.Gold); b.D(0, 44, 4, .9f, .9f, .9f, b.Rune, true);
            for (int sx = -1; sx <= 1; sx += 2)
            {
                b.Box(sx * 16.4f, 0, -2, sx * 12f, 4.6f, 10, b.Plaster);
                b.D(sx * 12f - sx * 0.05f, 2.4f, 4, .1f, 4.4f, .2f, b.WoodD);
                for (int i = 0; i < 3; i++)
                {
                    // Each course runs from sx * (11.6 + 1.3i) to the outer wall at ±16.4: 11.6,
                    // 12.9, then 14.2, each 0.7 higher, so the roof steps up toward the curtain
                    // wall.
                    float x = sx * (11.6f + i * 1.3f), xo = sx * 16.4f;
                    b.Box(Mathf.Min(x, xo), 4.6f + i * 0.7f, -2.4f, Mathf.Max(x, xo), 5.3f + i * 0.7f, 10.4f, i % 2 == 0 ? b.Roof : b.RoofD);
                }
                // The -sx facing puts the annex windows on the inner wall, toward the keep.
                b.WinX(sx * 12f, 2.6f, .5f, -sx, 1, 1.4f); b.WinX(sx * 12f, 2.6f, 7.5f, -sx, 1, 1.4f);
                b.DoorZ(sx * 14.2f, 0, -2, -1, 1.4f, 2.6f); b.Brazier(sx * 3.6f, 0, -14, 1);
            }
            // A low stone basin with water inside and a gold post topped by a rune block stands at
            // (0, -10), between the gate and the keep.
            b.Oct(0, -10, 0, .9f, 2.2f, b.StoneL); b.Oct(0, -10, .5f, .85f, 1.7f, b.Water, false); b.D(0, 1.6f, -10, .3f, 1.4f, .3f, b.Gold); b.D(0, 2.5f, -10, .6f, .6f, .6f, b.Rune, true);
        }

        static void MWall(ImpB b)
        {
            b.Foundation(12, 2.6f);
            b.Box(-12, 0, -2.5f, 12, 1.4f, 2.5f, b.StoneD);
            b.Box(-12, 1.4f, -1.7f, 12, 9, 1.7f, b.Stone);
            b.D(0, 8.8f, -1.85f, 24, .4f, .3f, b.StoneL); b.D(0, 8.8f, 1.85f, 24, .4f, .3f, b.StoneL); b.D(0, 4.6f, -1.75f, 24, .2f, .1f, b.StoneL);
            // Thirteen merlons run from x = -11.5 to 11.3 at 1.9 spacing along the -z half of the
            // wall top.
            for (int i = 0; i < 13; i++) b.C(-11.5f + i * 1.9f, 9.65f, -1.35f, .95f, 1.3f, .7f, b.StoneL);
            b.Box(-12, 9, 1.1f, 12, 9.7f, 1.7f, b.StoneL);
            // Four buttresses stand on the -z face only, each stepping in from 1.6 to 1.2 wide
            // above y 5.8.
            foreach (float x in new[] { -9.5f, -4.2f, 4.2f, 9.5f })
            {
                b.Box(x - .8f, 0, -3.4f, x + .8f, 5.8f, -1.7f, b.StoneL);
                b.Box(x - .6f, 5.8f, -2.6f, x + .6f, 7.8f, -1.7f, b.StoneL);
                b.D(x, 3f, -3.45f, 1.7f, .25f, .12f, b.StoneD);
            }
            foreach (float x in new[] { -6.8f, 6.8f, -11.2f, 11.2f }) b.D(x, 5.4f, -1.75f, .3f, 1.6f, .1f, b.Dark);
            b.TorchZ(-2, 6.2f, -1.7f, -1); b.TorchZ(2, 6.2f, -1.7f, -1);
            b.BannerZ(0, 8.4f, -1.7f, -1, 2.2f, 5.2f);
            b.TorchZ(-6, 6.2f, 1.7f, 1); b.TorchZ(6, 6.2f, 1.7f, 1);
        }

        static void MTower(ImpB b)
        {
            b.Foundation(5.2f, 5.2f);
            b.Oct(0, 0, 0, 2.2f, 5.2f, b.StoneD); b.Oct(0, 0, 2.2f, 20, 4.6f, b.Stone);
            b.Oct(0, 0, 7.6f, 8, 4.7f, b.Gold, false); b.Oct(0, 0, 13.6f, 14, 4.7f, b.Gold, false);
            // Adding π/8 turns the ring of corbels half a step against the 0-angle pattern used on
            // the citadel towers.
            for (int k = 0; k < 8; k++) { float a = k * Mathf.PI / 4 + Mathf.PI / 8; b.D(Mathf.Cos(a) * 5, 18.9f, Mathf.Sin(a) * 5, .7f, 1.2f, .7f, b.StoneD); }
            b.Oct(0, 0, 19.5f, 21.4f, 5.3f, b.StoneL); b.RingCrenel(0, 0, 5, 21.4f, 10, 1.3f, .95f); b.Spire(0, 0, 21.6f, 4.8f, 8.2f, 8, b.Roof, true);
            b.D(.7f, 31.9f, 0, 1.2f, .8f, .08f, b.A);
            for (int j = 0; j < 3; j++)
            {
                // Window rows sit at y 5.2, 10.6 and 16.0; the x-facing windows are raised 1.6 so
                // they do not line up with the z-facing ones.
                float y = 5.2f + j * 5.4f;
                b.WinZ(0, y, -4.62f, -1, 1, 1.8f); b.WinZ(0, y, 4.62f, 1, 1, 1.8f); b.WinX(-4.62f, y + 1.6f, 0, -1, 1, 1.8f); b.WinX(4.62f, y + 1.6f, 0, 1, 1, 1.8f);
            }
            b.DoorZ(0, 0, -4.62f, -1, 1.6f, 2.8f);
            b.BannerX(-4.62f, 12.6f, 0, -1, 1.6f, 4.2f, false); b.BannerX(4.62f, 12.6f, 0, 1, 1.6f, 4.2f, false);
        }

        static void MGate(ImpB b)
        {
            b.Foundation(13, 6.5f);
            for (int sx = -1; sx <= 1; sx += 2)
            {
                // x is the gate-side face and xo the outer face of each flanking block; for sx =
                // -1 they are -5 and -13, hence the Min/Max when a low-to-high pair is needed.
                float x = sx * 5, xo = sx * 13;
                b.Box(x, 0, -6, xo, 2, 5.5f, b.StoneD); b.Box(x, 2, -5.6f, xo, 20, 5.2f, b.StoneL);
                b.D(sx * 9, 9, 0, 8.3f, .4f, 11.2f, b.Gold);
                b.Crenel(Mathf.Min(x, xo), -5.6f, Mathf.Max(x, xo), 5.2f, 20, .6f, 1.3f, .9f);
                b.Pyramid(sx * 9, -0.2f, 20.2f, 3.4f, 4.8f, 4.4f, 5, b.Roof);
                b.D(sx * 9, 25.4f, -0.2f, .3f, 1.6f, .3f, b.Gold);
                foreach (float z in new[] { -5.6f, 5.2f })
                {
                    // Each block gets a turret on all four of its top corners, the two x values
                    // crossed with the front and back z.
                    foreach (float cx in new[] { x, xo })
                    {
                        b.Oct(cx, z, 16, 22, 1.1f, b.Stone); b.Spire(cx, z, 22, 1.2f, 3.4f, 4, b.Roof);
                    }
                }
                for (int i = 0; i < 3; i++) { float y = 5 + i * 4.6f; b.WinZ(sx * 9, y, -5.6f, -1, 1.2f, 2); b.WinX(xo, y, -1.5f, sx, 1.2f, 2); b.WinX(xo, y, 2.5f, sx, 1.2f, 2); }
                b.BannerZ(sx * 7, 18.6f, -5.6f, -1, 2.2f, 7.2f, false); b.BannerZ(sx * 11, 18.6f, -5.6f, -1, 2.2f, 7.2f, false);
                b.Brazier(sx * 5.9f, 0, -6.3f, .9f);
            }
            // The bridge block spans the 10 wide passage from y 10 to 16, with 1.2 wide corbels
            // from 9 to 10 at either edge.
            b.Box(-5, 10, -5, 5, 16, 4.5f, b.Stone); b.Box(-5, 9, -5, -3.8f, 10, 4.5f, b.Stone); b.Box(3.8f, 9, -5, 5, 10, 4.5f, b.Stone);
            b.Crenel(-5, -5, 5, 4.5f, 16, .6f, 1.2f, .85f);
            b.D(0, 10.3f, -5.15f, 8.4f, .6f, .3f, b.StoneL);
            // Bars centred at 7.6 with height 4.6 reach from 5.3 to 9.9; the four crossbars fall
            // at 5.8, 6.9, 8.0 and 9.1.
            for (int i = 0; i < 13; i++) b.D(-3.6f + i * 0.6f, 7.6f, -4.4f, .15f, 4.6f, .15f, b.Iron);
            for (int j = 0; j < 4; j++) b.D(0, 5.8f + j * 1.1f, -4.4f, 7.8f, .15f, .17f, b.Iron);
            for (int i = 0; i < 13; i++) b.D(-3.6f + i * 0.6f, 5.2f, -4.4f, .2f, .4f, .2f, b.Iron);
            b.D(0, 13, -5.12f, 5.4f, 5.4f, .2f, b.Gold); b.D(0, 13, -5.2f, 4.8f, 4.8f, .1f, b.B);
            // Set at z = -5.3, just in front of the B plate, whose face is at -5.25.
            b.Dyn(0, new Vector3(0, 13, -5.3f), 4.4f, 0, 0, 0);
            b.TorchZ(-4.4f, 7, -5, -1); b.TorchZ(4.4f, 7, -5, -1);
        }

        static void MCathedral(ImpB b)
        {
            b.Foundation(14, 24);
            b.Box(-12, 0, -21, 12, 1.5f, 22, b.StoneL); b.StairsZ(0, -21, -1, 18, 1.5f, 1);
            // Three glass tints: A lightened 25% toward white, B lightened 30%, and plain Glass.
            // Windows index them with i % 3 and (i + 1) % 3, so neighbouring and stacked windows
            // differ.
            Color[] g = { Color.Lerp(b.A, Color.white, .25f), Color.Lerp(b.B, Color.white, .3f), b.Glass };
            b.Box(-6, 1.5f, -14, 6, 20, 18, b.Marble); b.Box(-11, 1.5f, -14, -6, 11, 18, b.StoneL); b.Box(6, 1.5f, -14, 11, 11, 18, b.StoneL);
            b.GableZ(-6.6f, 6.6f, -14.4f, 18.4f, 20, 8, .95f, b.Roof);
            for (int sx = -1; sx <= 1; sx += 2)
            {
                // Aisle roof courses run from ±6 out to 11.4, 9.7 and then 8.0, each 0.8 higher,
                // so the roof climbs toward the nave wall.
                for (int i = 0; i < 3; i++) { float x = sx * (11.4f - i * 1.7f), xo = sx * 6; b.Box(Mathf.Min(x, xo), 11 + i * 0.8f, -14.3f, Mathf.Max(x, xo), 11.8f + i * 0.8f, 18.3f, i % 2 == 0 ? b.Roof : b.RoofD); }
                for (int i = 0; i < 7; i++) { float z = -11 + i * 4.4f; b.WinX(sx * 6, 16, z, sx, 1.6f, 4.2f, g[i % 3]); b.WinX(sx * 11, 6, z, sx, 1.4f, 4.4f, g[(i + 1) % 3]); }
                // Six buttresses stand at z = -11.8 to 16.2 in 5.6 steps, between the seven window
                // bays placed at 4.4 spacing.
                for (int i = 0; i < 6; i++)
                {
                    float z = -11.8f + i * 5.6f;
                    b.Box(sx * 11, 1.5f, z - .6f, sx * 13.4f, 14, z + .6f, b.Stone); b.Box(sx * 11, 1.5f, z - .75f, sx * 13.6f, 3, z + .75f, b.StoneD);
                    b.Oct(sx * 12.2f, z, 14, 16, .6f, b.StoneL); b.D(sx * 12.2f, 16.8f, z, .25f, 1.6f, .25f, b.Gold);
                    // Four blocks step inward from x = 11 to 7.25 while rising from 14.6 to 18.5,
                    // forming a flying buttress toward the nave wall at ±6.
                    for (int k = 0; k < 4; k++) b.D(sx * (11 - k * 1.25f), 14.6f + k * 1.3f, z, 1.3f, .7f, .7f, b.Stone);
                }
            }
            for (int sx = -1; sx <= 1; sx += 2)
            {
                b.Box(sx * 5, 1.5f, -21, sx * 12, 32, -14, b.StoneL); b.Box(sx * 5, 1.5f, -21.4f, sx * 12, 4, -13.6f, b.Stone);
                for (int i = 0; i < 3; i++) b.WinZ(sx * 8.5f, 8 + i * 6, -21, -1, 1.6f, 3.6f, g[(i + 1) % 3]);
                b.D(sx * 8.5f, 26, -21.05f, 2.6f, 3.6f, .2f, b.Dark);
                b.D(sx * 8.5f, 28.2f, -21.1f, 3.4f, .4f, .3f, b.Gold);
                b.Crenel(Mathf.Min(sx * 5, sx * 12), -21, Mathf.Max(sx * 5, sx * 12), -14, 32, .5f, 1, .7f);
                b.Oct(sx * 8.5f, -17.5f, 32, 34.5f, 3.2f, b.Stone); b.Spire(sx * 8.5f, -17.5f, 34.5f, 3.2f, 11.5f, 9, b.Roof, true);
                b.BannerX(sx * 12, 24f, -17.5f, sx, 2.2f, 7, false);
            }
            b.Box(-5, 1.5f, -21, 5, 26, -14, b.Marble); b.GableX(-5, 5, -21, -14, 26, 5, 1, b.Roof);
            b.DoorZ(0, 1.5f, -21, -1, 4, 7.4f);
            // The rose window is stacked outward at -21.05, -21.12, -21.2 and -21.24, so each ring
            // sits in front of the last instead of sharing its plane.
            b.D(0, 17.5f, -21.05f, 6.4f, 6.4f, .2f, b.Gold); b.D(0, 17.5f, -21.12f, 5.4f, 5.4f, .1f, Color.Lerp(b.A, Color.white, .3f), true);
            // Eight petals at radius 1.8 alternate between lightened B and Glass.
            for (int i = 0; i < 8; i++) { float a = i * Mathf.PI / 4; b.D(Mathf.Cos(a) * 1.8f, 17.5f + Mathf.Sin(a) * 1.8f, -21.2f, .9f, .9f, .08f, i % 2 == 0 ? Color.Lerp(b.B, Color.white, .35f) : b.Glass, true); }
            b.D(0, 17.5f, -21.24f, 1.4f, 1.4f, .08f, b.Gold, true);
            for (int i = 0; i < 8; i++) { float a = i * Mathf.PI / 4; b.D(Mathf.Cos(a) * 1.3f, 30.5f + Mathf.Sin(a) * 1.3f, -21.1f, .5f, .5f, .1f, b.Gold, true); }
            b.D(0, 30.5f, -21.15f, 1.4f, 1.4f, .1f, b.Gold, true);
            b.Dyn(0, new Vector3(0, 11.5f, -21.25f), 2.4f, 0, 0, 0);
            b.Oct(0, 4, 26, 33, 3.4f, b.StoneL);
            b.WinZ(0, 29.5f, .6f, -1, 1.2f, 3, g[0]); b.WinZ(0, 29.5f, 7.4f, 1, 1.2f, 3, g[0]); b.WinX(-3.4f, 29.5f, 4, -1, 1.2f, 3, g[1]); b.WinX(3.4f, 29.5f, 4, 1, 1.2f, 3, g[1]);
            b.Spire(0, 4, 33, 3.4f, 15, 10, b.Roof);
            // Unlike the other Dyn calls it passes 2 and 1, and it sits at y 52 on the crossing
            // tower's (0, 4) axis with that tower's 3.4 radius.
            b.Dyn(2, new Vector3(0, 52, 4), 3.4f, 1, 0, 0);
            // The apse is a marble octagon of radius 6 centred on z = 18, the nave's east end.
            b.Oct(0, 18, 1.5f, 15, 6, b.Marble);
            // The angles run from -18° to 198° in 54° steps, so the five windows sweep the half of
            // the apse facing +z, at radius 6.05, just outside its wall.
            for (int i = 0; i < 5; i++) { float a = -Mathf.PI * .1f + i * Mathf.PI * .3f; b.D(Mathf.Cos(a) * 6.05f, 8, 18 + Mathf.Sin(a) * 6.05f, 1, 4.4f, 1, g[i % 3], true); }
            b.Pyramid(0, 18, 15, 6, 5.4f, 4, 5, b.Roof);
        }
    }
}
