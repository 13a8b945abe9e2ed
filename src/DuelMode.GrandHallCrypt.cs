/*
 * Lays out a two-storey hall and the crypt beneath it by calling shared builder helpers with fixed
 * world coordinates. BuildGrandHall places the ground floor, a gallery at y 11, the roof and a
 * stepped keep on top. BuildCrypt places the room below y 0 and a corridor running south. Both
 * methods use one coordinate frame, so openings left in one line up with parts of the other: the
 * ground slab's pits sit over the crypt stairs and over its glowing floor circle. The noShadow
 * field is set true around the slab and box calls and reset to false right after, so the following
 * calls run with it false.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Positions are in world units with the hall centred on the origin: outer walls at x ±30
        /// and z ±26, floor top at y 0, gallery floor top at y 11, wall tops and roof underside at
        /// y 21.4.
        /// </summary>
        void BuildGrandHall(Color stone, Color trim, Color marA, Color marB, Color plaster, Color glass,
                            Color frame, Color crimson, Color roof, Color roof2, Color warm)
        {
            // Ground floor: a gothic hall with an upper gallery.
            float[] g1Pits = {
                -7, -15, 7, -3, -29.4f, 6, -25, 24.2f, 25, 6, 29.4f, 24.2f,
            };
            noShadow = true;
            SlabHoles(-29.4f, -25.4f, 29.4f, 25.4f, -1.0f, 0, marA, g1Pits);
            noShadow = false;
            Checker(-29.4f, -25.4f, 29.4f, 25.4f, 0f, 3f, marA, marB, g1Pits);
            Carpet(-3f, -25.3f, 3f, -16f, 0.03f, crimson, trim);
            Carpet(-3f, -2.5f, 3f, 17f, 0.03f, crimson, trim);
            // Each wall is two calls, y 0 to 11 and y 11 to 21.4 (11 + 10.4). The trailing arrays
            // hold three values per entry, so {-14, 5, 6.5, 14, 5, 6.5} is two entries, and an
            // empty array passes none.
            WallX(-26f, -30.6f, 30.6f, 0, 11f, 1.2f, stone, trim, new float[] { 0f, 10f, 9f });
            WallX(-26f, -30.6f, 30.6f, 11, 10.4f, 1.2f, stone, trim, Array.Empty<float>());
            WallX(26f, -30.6f, 30.6f, 0, 11f, 1.2f, stone, trim, new float[] { 0f, 8f, 8.5f });
            WallX(26f, -30.6f, 30.6f, 11, 10.4f, 1.2f, stone, trim, new float[] { -14, 5, 6.5f, 14, 5, 6.5f });
            // side takes only -1 and 1, mirroring the walls at x ±30. The south-wall windows
            // inside the loop also run once per sign, giving pairs at x ±16, ±9 and ±21.
            for (int side = -1; side <= 1; side += 2)
            {
                WallZ(30f * side, -26.6f, 26.6f, 0, 11f, 1.2f, stone, trim, new float[] { 0f, 8f, 7.5f });
                WallZ(30f * side, -26.6f, 26.6f, 11, 10.4f, 1.2f, stone, trim, new float[] { 0f, 7f, 6.5f });
                Window(false, 30f * side, 1.2f, -14f, 13.4f, 3f, 5.6f, frame, glass);
                Window(false, 30f * side, 1.2f, 14f, 13.4f, 3f, 5.6f, frame, glass);
                // 11 + side and 21 + side give each wall its own indices: 10 and 12, 20 and 22.
                Painting(false, 30f * side, 1.2f, -side, -14f, 3f, 3.6f, 2.6f, 11 + side);
                Painting(false, 30f * side, 1.2f, -side, 15f, 3f, 3f, 3.4f, 21 + side);
                Window(true, -26f, 1.2f, 16f * side, 2.6f, 3.6f, 6f, frame, glass);
                Window(true, -26f, 1.2f, 9f * side, 13.6f, 3.2f, 5.6f, frame, glass);
                Window(true, -26f, 1.2f, 21f * side, 13.6f, 3.2f, 5.6f, frame, glass);
            }
            Window(true, 26f, 1.2f, 0f, 13.2f, 6f, 6f, frame, Color.clear);
            for (int i = -1; i <= 1; i += 2)
            {
                // Two 12-high columns at x ±7.5 stand at z -28, beyond the south wall at -26. The
                // 18-wide block above reaches past both of them.
                Column(V(7.5f * i, 0, -28), 12f, 1.6f, stone, trim);
            }
            // Three blocks narrowing 18, 13, 7 stack at y 12.6, 13.6 and 14.4 over the column
            // pair.
            VB(V(0, 12.6f, -28f), V(18, 1.2f, 2.6f), stone, false);
            VB(V(0, 13.6f, -28f), V(13, .8f, 2.2f), trim, false);
            VB(V(0, 14.4f, -28f), V(7, .8f, 2), stone, false);
            VB(V(0f, 12.9f, -29.35f), V(1.8f, 1.8f, .1f), H("9ad8ff"), true);
            // Gallery floor around the open middle of the hall.
            noShadow = true;
            // The four slabs span y 10.4..11 and leave x -22..22, z -18..18 open. The tiles sit
            // 0.1 inside each slab edge. The trim beams at y 10.2 are 44 and 36 long, the full
            // width and depth of that opening.
            SBox(V(-29.4f, 10.4f, 18f), V(29.4f, 11f, 25.4f), plaster);
            SBox(V(-29.4f, 10.4f, -25.4f), V(29.4f, 11f, -18f), plaster);
            SBox(V(-29.4f, 10.4f, -18f), V(-22f, 11f, 18f), plaster);
            SBox(V(22f, 10.4f, -18f), V(29.4f, 11f, 18f), plaster);
            noShadow = false;
            Color plB = H("b8aac8");
            Checker(-29.3f, 18.1f, 29.3f, 25.3f, 11f, 2, marA, plB);
            Checker(-29.3f, -25.3f, 29.3f, -18.1f, 11f, 2, marA, plB);
            Checker(-29.3f, -17.9f, -22.1f, 17.9f, 11f, 2, marA, plB);
            Checker(22.1f, -17.9f, 29.3f, 17.9f, 11f, 2, marA, plB);
            VB(V(0f, 10.2f, 18.05f), V(44, .4f, .4f), trim, false);
            VB(V(0f, 10.2f, -18.05f), V(44, .4f, .4f), trim, false);
            VB(V(-22.05f, 10.2f, 0f), V(.4f, .4f, 36), trim, false);
            VB(V(22.05f, 10.2f, 0f), V(.4f, .4f, 36), trim, false);
            Color brA = H("efe8f4");
            // The arrays list gap start/end pairs along each rail. The north pairs, -14.6..-9.4
            // and 9.4..14.6, enclose the stair handrails at |x| 9.45 and 14.55, so both flights
            // land in an opening.
            Rail(true, 18f, -22f, 22f, 11f, brA, trim, new float[] { -14.6f, -9.4f, 9.4f, 14.6f });
            Rail(true, -18f, -22f, 22f, 11f, brA, trim, new float[] { -3, 3 });
            Rail(false, -22f, -18f, 18f, 11f, brA, trim, new float[] { -2, 2 });
            Rail(false, 22f, -18f, 18f, 11f, brA, trim, new float[] { -2, 2 });
            // The stairs up to the gallery, with their handrails and newel posts.
            for (int m = -1; m <= 1; m += 2)
            {
                // 32 steps of 0.34375 rise exactly 11, the gallery height. They run 32 × 0.68 =
                // 21.76, from z -3.8 to 17.96, at the gallery edge z 18. Width 5 about x ±12
                // covers 9.5..14.5, just inside the handrails.
                Stairs(V(12f * m, 0, -3.8f), Vector3.forward, 32, .34375f, .68f, 5f, H("e6dfe8"), trim);
                // g and h are the handrail ends, 1.3 above the floor and 1.1 above the gallery.
                // The rail sits at their midpoint, is stretched to their distance, and
                // LookRotation(h - g) tilts its z axis along the slope. Changing only x reuses the
                // same ends for the outer handrail.
                Vector3 g = V(9.45f * m, 1.3f, -3.8f), h = V(9.45f * m, 12.1f, 17.96f);
                VBR((g + h) * .5f, V(.2f, .2f, Vector3.Distance(g, h)), Quaternion.LookRotation(h - g), trim, false);
                g.x = h.x = 14.55f * m;
                VBR((g + h) * .5f, V(.2f, .2f, Vector3.Distance(g, h)), Quaternion.LookRotation(h - g), trim, false);
                Column(V(9.45f * m, 0, -4.2f), 2f, .5f, brA, trim);
                VB(V(9.45f * m, 2.2f, -4.2f), V(.36f, .36f, .36f), warm, true);
                Column(V(14.55f * m, 0, -4.2f), 2f, .5f, brA, trim);
                VB(V(14.55f * m, 2.2f, -4.2f), V(.36f, .36f, .36f), warm, true);
                foreach (float gz in new float[] { -12f, -4f, 4f, 12f })
                {
                    // The second column of each pair starts at y 11, on the gallery floor.
                    Column(V(22f * m, 0, gz), 10.4f, 1.4f, brA, trim);
                    Column(V(22f * m, 11, gz), 10.4f, 1.1f, brA, trim);
                }
                foreach (float gz in new float[] { 6f, 18f })
                {
                    Column(V(gz * m, 0, 18), 10.4f, 1.4f, brA, trim);
                    Column(V(gz * m, 0, -18), 10.4f, 1.4f, brA, trim);
                }
                Rail(false, 25f * m, 6, 20.5f, 0, brA, trim, Array.Empty<float>());
                // Min and Max keep the lower x first: for m = -1 the ends -25 and -29.4 are passed
                // as -29.4, -25.
                Rail(true, 6, Mathf.Min(25f * m, 29.4f * m), Mathf.Max(25f * m, 29.4f * m), 0, brA, trim, Array.Empty<float>());
                Statue(V(9f * m, 0, -21.5f), m > 0 ? -30f : 30f, Color.clear);
                Candelabra(V(28.6f * m, 0, -24.6f));
                Candelabra(V(28.6f * m, 11, -24.6f));
                Candelabra(V(28.6f * m, 11, 24.6f));
                Planter(V(28.4f * m, 0, -4), Color.clear);
                ArmorStand(V(27f * m, 11, 4), -90 * m);
                ArmorStand(V(27f * m, 11, -4), -90 * m);
            }
            // These rails and the trim strips centred at z -15.1 and -2.9 border the central pit.
            // Its middle, z -9, is where the first chandelier hangs and where the crypt's floor
            // circle lies below.
            Rail(true, -15f, -7, 7, 0, brA, trim, new float[] { -2, 2 });
            Rail(true, -3, -7, 7, 0, brA, trim, Array.Empty<float>());
            Rail(false, -7f, -15, -3, 0, brA, trim, Array.Empty<float>());
            Rail(false, 7f, -15, -3, 0, brA, trim, Array.Empty<float>());
            VBox(V(-7.3f, -.3f, -15.3f), V(7.3f, .06f, -14.9f), trim, false);
            VBox(V(-7.3f, -.3f, -3.1f), V(7.3f, .06f, -2.7f), trim, false);
            Chandelier(V(0, 16.5f, -9f), 3.2f, LvR, true);
            Chandelier(V(0, 17f, 9f), 2.6f, LvR, true);
            SB(V(-20, 12.6f, 23.8f), V(1.6f, 3.2f, 1.2f), H("4a3020"), false);
            VB(V(-20f, 13.4f, 23.18f), V(1f, 1, .05f), H("f2ead0"), true);
            SB(V(20f, 11.6f, 23.6f), V(3f, 1.2f, 1.6f), H("6a4228"), false);
            VB(V(20f, 12.22f, 23.6f), V(3.1f, .06f, 1.7f), trim, false);
            SB(V(0, 11.6f, -22.5f), V(4f, 1.2f, 1.6f), H("6a4228"), false);
            // Roof with its beams.
            noShadow = true;
            // The roof box starts at 21.4, the wall tops. Beams below it are 6 apart in x (k -4..4
            // gives 9 beams, x -24..24) and 7 apart in z (7 beams, z -21..21).
            SBox(V(-30.6f, 21.4f, -26.6f), V(30.6f, LvR, 26.6f), roof);
            noShadow = false;
            for (int k = -4; k <= 4; k++)
            {
                VB(V(k * 6f, 21.05f, 0), V(.6f, .7f, 50), Color.clear, false);
            }
            for (int k = -3; k <= 3; k++)
            {
                VB(V(0, 21.05f, k * 7f), V(58, .7f, .6f), Color.clear, false);
            }
            Checker(-30, -26, 30, 26, LvR, 3f, roof2, Color.clear);
            // The stepped keep on top of the roof.
            SBox(V(-10, LvR, -10), V(10f, 23.4f, 10f), roof2);
            SBox(V(-7, 23.4f, -7), V(7f, 24.8f, 7f), roof);
            SBox(V(-4, 24.8f, -4), V(4f, 26.2f, 4f), roof2);
            VBox(V(-4.3f, 26.2f, -4.3f), V(4.3f, 26.5f, 4.3f), trim, false);
            VB(V(0f, 27.4f, 0f), V(2.2f, StandH, 2.2f), H("9ad8ff"), true);
            Ember(V(0f, 27.4f, 0f), H("9ad8ff"));
            RoofEdgeX(-26.6f, -30.6f, 30.6f, LvR, stone, trim);
            for (int m = -1; m <= 1; m += 2)
            {
                SB(V(18f * m, Gravity, 20f), V(2.2f, 4, 2.2f), Color.clear, false);
                // Each cap sits at y 26.2, the height of the keep's top tier.
                VB(V(18f * m, 26.2f, 20f), V(2.8f, .4f, 2.8f), trim, false);
            }
        }

        /// <summary>
        /// The crypt uses the hall's footprint: slab y -10..-9, and walls 9 high from -9, so they
        /// end at 0.
        /// </summary>
        void BuildCrypt(Color stone, Color trim, Color warm)
        {
            Color cBl = H("7f7690"), cWhi = H("5f586e");
            Color bone = Color.clear;
            noShadow = true;
            SBox(V(-30.6f, -10, -26.6f), V(30.6f, -9, 26.6f), cWhi);
            noShadow = false;
            Checker(-29.4f, -25.4f, 29.4f, 25.4f, -9f, 3f, H("8a8098"), H("6a6278"));
            WallX(-26f, -30.6f, 30.6f, -9, 9f, 1.2f, cBl, trim, new float[] { 0f, 8f, 7f });
            WallX(26f, -30.6f, 30.6f, -9, 9f, 1.2f, cBl, trim, Array.Empty<float>());
            WallZ(-30f, -26.6f, 26.6f, -9, 9f, 1.2f, cBl, trim, Array.Empty<float>());
            WallZ(30f, -26.6f, 26.6f, -9, 9f, 1.2f, cBl, trim, Array.Empty<float>());
            // A 4 × 4 grid of 16 columns, each 8 high from -9, ending at y -1, the lower bound
            // passed to SlabHoles.
            foreach (float cx in new float[] { -18f, -9f, 9f, 18f })
            {
                foreach (float cz in new float[] { -16f, -6f, 4f, 14f })
                {
                    Column(V(cx, -9, cz), 8f, 1.3f, cBl, H("a89cb4"));
                }
            }
            // Stairs down into the crypt, and sarcophagi in the side bays.
            for (int m = -1; m <= 1; m += 2)
            {
                // 26 steps of 0.34615386 rise 9.0, from the crypt floor at -9 to y 0. They run 26
                // × 0.68 = 17.68, from z 6.4 to 24.08. At x ±27.4 with width 4 they fill x
                // 25.4..29.4, inside the ground floor's side pits.
                Stairs(V(27.4f * m, -9, 6.4f), Vector3.forward, 26, .34615386f, .68f, 4f, Color.HSVToRGB(.66f, .1f, .72f), trim);
                for (int k = 0; k < 3; k++)
                {
                    // k = 0..2 gives three sarcophagi per side at z -14, -4 and 6. Each is built
                    // in layers at 0.6, 1.3, 1.45 and 1.5 above the same base point q.
                    Vector3 q = V(13.5f * m, -9, -14f + k * 10); SB(q + Vector3.up * .6f, V(2.2f, 1.2f, 4f), H("8a8296"), false);
                    VB(q + Vector3.up * 1.3f, V(2.4f, .2f, 4.2f), H("a89cb4"), false);
                    VB(q + Vector3.up * 1.45f, V(.8f, .1f, 2.6f), trim, false);
                    VB(q + Vector3.up * 1.5f, V(.3f, .06f, .3f), bone, true);
                }
                Candelabra(V(28.4f * m, -9, -24f));
                Candelabra(V(4f * m, -9, 24f));
            }
            // A glowing circle on the floor, and lights in the crypt.
            for (int k = 0; k < 24; k++)
            {
                float ang = k * Mathf.PI * 2f / 24f;
                VBR(V(Mathf.Cos(ang) * 5f, -8.97f, -9f + Mathf.Sin(ang) * 5f), V(1.2f, .04f, .25f), Quaternion.Euler(0, -ang * Mathf.Rad2Deg, 0), bone, true);
            }
            VB(V(0f, -8.97f, -9f), V(2.6f, .04f, 2.6f), bone, true);
            Ember(V(0f, -8.6f, -9f), bone);
            PointLight(V(0f, -4, -9), bone, 18f, 1.4f);
            PointLight(V(-18, -4, 10), Color.clear, 16f, 1.2f);
            PointLight(V(18, -4, 10), Color.clear, 16f, 1.2f);
            // A long corridor running south from the crypt.
            noShadow = true;
            // The corridor slab ends at z -26.6, the same outer extent the crypt's walls and slab
            // use.
            SBox(V(-5, -10, -91), V(5f, -9, -26.6f), cWhi);
            noShadow = false;
            // Starting at -88 with steps of 2.2 while below -27 gives 28 tiles, the last at -28.6.
            // Each tile is 2.1 long, leaving a 0.1 gap.
            for (float cz = -88f; cz < -27f; cz += 2.2f)
            {
                VB(V(0f, -8.99f, cz), V(9.6f, .02f, 2.1f), Jit(H("7a7288"), NetRate), false);
            }
            WallZ(-5.6f, -91f, -26.6f, -9, 8f, 1.2f, cBl, trim, Array.Empty<float>());
            WallZ(5.6f, -91f, -26.6f, -9, 8f, 1.2f, cBl, trim, Array.Empty<float>());
            WallX(-91f, -6.2f, 6.2f, -9, 8f, 1.2f, cBl, trim, Array.Empty<float>());
            // cz takes -84, -75, … -39, giving six pairs of wall lights, each with a beam across
            // the corridor at y -1.15.
            for (float cz = -84f; cz < -30f; cz += 9f)
            {
                for (int m = -1; m <= 1; m += 2)
                {
                    VB(V(4.9f * m, -4.5f, cz), V(.1f, .5f, 1.6f), bone, true);
                    VB(V(4.85f * m, -4.5f, cz), V(.16f, .8f, 1.9f), trim, false);
                }
                VB(V(0, -1.15f, cz), V(8, .3f, .6f), H("8a8098"), false);
            }
            // The same 26 steps rising 9 run Vector3.back, from z -72 to about -89.68, reaching y
            // 0 at the corridor's south end. The rails at x ±2.5, just outside the 4-wide flight,
            // and at z -71.5 fence its top at ground level.
            Stairs(V(0f, -9, -72f), Vector3.back, 26, .34615386f, .68f, 4f, Color.HSVToRGB(.66f, .1f, .72f), trim);
            Rail(false, -2.5f, -88f, -71.5f, 0, stone, trim, Array.Empty<float>());
            Rail(false, 2.5f, -88f, -71.5f, 0, stone, trim, Array.Empty<float>());
            Rail(true, -71.5f, -2.5f, 2.5f, 0, stone, trim, Array.Empty<float>());
            for (int m = -1; m <= 1; m += 2)
            {
                // Pillars 5 high at x ±3.4, z -90.6 stand over the top of the stairs, carrying a
                // lintel at y 5.2 and a glowing block.
                Column(V(3.4f * m, 0, -90.6f), 5f, .8f, stone, trim);
            }
            VB(V(0f, 5.2f, -90.6f), V(8, .6f, 1f), stone, false);
            VB(V(0f, 5.7f, -90.6f), V(1, .6f, .6f), bone, true);
        }
    }
}
