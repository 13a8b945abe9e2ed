/*
 * Builds the port map and runs the mode's lifecycle and per-frame loop. Enter switches the mode
 * on, hides the other scene systems and loads preferences. BeginMatch then clears any previous
 * match, builds the map, spawns and places every soldier, and starts a four-second countdown held
 * in matchT. Update runs only while running: it advances that countdown, simulates the locally run
 * soldiers, and on the authority (offline or host) handles respawns, pickups, capture and the end
 * check. LateUpdate then moves the camera, and ExitCore undoes what Enter changed, with running,
 * st, matchT, matchOver, soldiers and me shared by all these steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        // ---------- mapa: porto ------------------------------------------------------------------

        private void BuildPort()
        {
            theme = new MapTheme { fog = H("f0b890"), tint = H("ffb070"), tod = 0.69f, fogStart = 55f, fogEnd = 200f };
            // Set below the quay and pier surfaces at y 0 and above the top of the water slab,
            // whose centre −1.45 and height 0.2 put its top at −1.35.
            killY = -1f;
            // The box reaches one unit past the quays, which end at x and z ±30.
            Bounds(V(-31f, -2f, -31f), V(31f, 9f, 31f));

            Color woodLight = H("");
            Color wood = H("74563a");
            Color woodDark = H("4a3828");
            Color stone = H("8a8478");
            Color roof = H("a04a3a");
            Color sail = H("efe6d0");
            Color water = H("");
            Color brass = H("d9b45a");
            Color lamp = H("ffc870");

            // water plane with foam streaks
            VB(V(0f, -1.45f, 0f), V(260f, 0.2f, 260f), water, false);
            // Sixty random streaks sit at y −1.33, just above the −1.35 water top, scattered over
            // a 160 by 160 area.
            for (int k = 0; k < 60; k++)
                VB(V(Rnd(-80f, 80f), -1.33f, Rnd(-80f, 80f)), V(Rnd(1f, 4f), 0.04f, Rnd(0.2f, 0.5f)), Color.Lerp(water, Color.white, 0.35f), false);

            // quays on both sides
            for (int side = -1; side <= 1; side += 2)
            {
                float inner = 5f * side;
                float outer = 30f * side;
                // Min and Max order the z range for either sign: side −1 gives inner −5 and outer
                // −30, so the slab spans z −30 to −5, and side 1 gives 5 to 30. Its top at y 0 is
                // the level the quay spawns and pickups below are placed on.
                SBox(V(-30f, -1.6f, Mathf.Min(inner, outer)), V(30f, 0f, Mathf.Max(inner, outer)), stone);
                // 29 planks at a 2.05 step cover x ±29.7. p & 1 alternates the two wood tones and
                // also works for negative p, since −3 & 1 is 1.
                for (int p = -14; p <= 14; p++)
                    VB(V(p * 2.05f, 0.01f, 8.4f * side), V(2f, 0.02f, 6.6f), Jit((p & 1) == 0 ? woodLight : wood, 0.05f), false);
                for (int q = -7; q <= 7; q++)
                    VB(V(q * 4f, 0.01f, 20f * side), V(3.9f, 0.02f, 13f), Jit(Color.Lerp(stone, wood, 0.15f), 0.04f), false);
                // Posts along the quay edge at z ±5.15, reaching from y −1.5 up to 0.1.
                for (int r = -7; r <= 7; r++)
                    VB(V(r * 4.2f, -0.7f, 5.15f * side), V(0.4f, 1.6f, 0.4f), woodDark, false);
                foreach (float x in new[] { -18f, -12f, -3f, 3f, 12f, 18f })
                {
                    SB(V(x, 0.35f, 5.6f * side), V(0.6f, 0.7f, 0.6f), H("3a3430"), false);
                    VB(V(x, 0.75f, 5.6f * side), V(0.8f, 0.12f, 0.8f), H("3a3430"), false);
                }
                // Railings run along the back edge and along both ends from z ±6 to ±30. The edge
                // facing the channel at z ±5 is left open.
                Balustrade(V(-30f, 0f, 30f * side), V(30f, 0f, 30f * side), wood, woodDark, 1f);
                Balustrade(V(-30f, 0f, 6f * side), V(-30f, 0f, 30f * side), wood, woodDark, 1f);
                Balustrade(V(30f, 0f, 6f * side), V(30f, 0f, 30f * side), wood, woodDark, 1f);
            }

            // side piers
            for (int side = -1; side <= 1; side += 2)
            {
                // Each pier at x ±24 spans z −5.2 to 5.2, crossing the gap between the quays at ±5
                // with 0.2 of overlap on each. Its top at y 0 matches theirs.
                float px = 24f * side;
                SBox(V(px - 1.6f, -0.4f, -5.2f), V(px + 1.6f, 0f, 5.2f), woodLight);
                for (int x = -4; x <= 4; x++)
                    VB(V(px, 0.01f, x * 1.1f), V(3.1f, 0.03f, 0.9f), Jit(wood, 0.05f), false);
                Balustrade(V(px - 1.6f, 0f, -5f), V(px - 1.6f, 0f, 5f), wood, woodDark, 1f);
                Balustrade(V(px + 1.6f, 0f, -5f), V(px + 1.6f, 0f, 5f), wood, woodDark, 1f);
                VB(V(px, -0.8f, 0f), V(0.6f, 1.4f, 0.6f), woodDark, false);
            }

            // ship hull and bow
            SBox(V(-15f, -1.6f, -3.4f), V(14f, 2.2f, 3.4f), H(""));
            // The hull block covers x −15 to 14 and z ±3.4 with its top at 2.2, the deck height
            // that the cargo, gangway ends and deck pickups are placed on.
            VB(V(-0.5f, 0.6f, 0f), V(29.2f, 0.25f, 7f), brass, false);
            VB(V(-0.5f, -0.4f, 0f), V(29.4f, 1.2f, 7.2f), H(""), false);
            // Four stepped bow pieces. Each step moves 0.9 forward and 0.25 down, and loses 0.4 of
            // height and 1.5 of width, so y = 3 gives x 17.2, height 1.2 and width 1.5.
            for (int y = 0; y < 4; y++)
                VB(V(14.5f + y * 0.9f, 1.2f - y * 0.25f, 0f), V(1f, 2.4f - y * 0.4f, 6f - y * 1.5f), H(""), false);
            VBR(V(19f, 2.8f, 0f), V(5f, 0.3f, 0.3f), Quaternion.Euler(0f, 0f, 18f), woodDark, false);
            VB(V(18f, 2.4f, 0f), V(0.9f, 0.9f, 0.6f), brass, false);
            VB(V(18.6f, 2.6f, 0f), V(0.6f, 0.4f, 0.4f), brass, false);
            VB(V(18.95f, 2.65f, 0f), V(0.1f, 0.1f, 0.1f), H("ff5030"), true);

            // main deck
            for (int z = -12; z <= 12; z++)
                VB(V(z * 1.15f, 2.21f, 0f), V(1.1f, 0.02f, 6.7f), Jit((z & 1) == 0 ? woodLight : wood, 0.04f), false);

            // rails and cannons
            for (int side = -1; side <= 1; side += 2)
            {
                float rz = 3.25f * side;
                // The three rail segments cover x −15 to −8.2, −5.8 to 5.8 and 8.2 to 13.5. This
                // leaves 2.4-wide gaps around x ±7, where the 2.2-wide gangways built further down
                // reach the deck.
                SB(V(-11.6f, 2.75f, rz), V(6.8f, 1.1f, 0.3f), wood, false);
                SB(V(0f, 2.75f, rz), V(11.6f, 1.1f, 0.3f), wood, false);
                SB(V(10.85f, 2.75f, rz), V(5.3f, 1.1f, 0.3f), wood, false);
                VB(V(-0.5f, 3.33f, rz), V(29f, 0.08f, 0.38f), brass, false);
                // Three guns per side sit at x −3.5, 0.5 and 4.5. The barrel and muzzle offsets
                // are multiplied by side, so both sides point outward.
                for (int g = -1; g <= 1; g++)
                {
                    Vector3 gun = V(g * 4f + 0.5f, 2.6f, 2.35f * side);
                    SB(gun, V(1.2f, 0.8f, 1f), H("4a3628"), false);
                    VB(gun + V(0f, 0.3f, 0.55f * side), V(0.38f, 0.38f, 1.4f), H("222226"), false);
                    VB(gun + V(0f, 0.3f, 1.2f * side), V(0.46f, 0.46f, 0.12f), H(""), false);
                }
            }

            // aftcastle
            SBox(V(-15f, 2.2f, -3.4f), V(-9f, 4.6f, 3.4f), H(""));
            // Five planks at y 4.61 cover the aftcastle top at 4.6 between x −15 and −9.
            for (int k = 0; k < 5; k++)
                VB(V(-14.4f + k * 1.2f, 4.61f, 0f), V(1.15f, 0.02f, 6.7f), Jit(woodLight, 0.04f), false);
            // The numbers fit the climb: six steps of 0.4 give the 2.4 rise from deck 2.2 to
            // aftcastle 4.6, and six of 0.7 run 4.2 from x −4.8 to its front face at x −9.
            Stairs(V(-4.8f, 2.2f, 0f), Vector3.left, 6, 0.4f, 0.7f, 2.4f, woodLight);
            // The two front railings stop at z ±1.3, leaving the opening where the 2.4-wide stairs
            // arrive.
            Balustrade(V(-9f, 4.6f, -3.3f), V(-9f, 4.6f, -1.3f), wood, brass, 1f);
            Balustrade(V(-9f, 4.6f, 1.3f), V(-9f, 4.6f, 3.3f), wood, brass, 1f);
            Balustrade(V(-15f, 4.6f, -3.3f), V(-9f, 4.6f, -3.3f), wood, brass, 1f);
            Balustrade(V(-15f, 4.6f, 3.3f), V(-9f, 4.6f, 3.3f), wood, brass, 1f);
            Balustrade(V(-15f, 4.6f, -3.3f), V(-15f, 4.6f, 3.3f), wood, brass, 1f);
            SB(V(-13f, 5.2f, 0f), V(0.3f, 1.2f, 0.3f), woodDark, false);
            VB(V(-13f, 5.9f, 0f), V(0.15f, 1.4f, 1.4f), H(""), false);
            VB(V(-13f, 5.9f, 0f), V(0.15f, 0.25f, 0.25f), brass, false);
            VB(V(-15.2f, 3.4f, 0f), V(0.2f, 1.4f, 4f), woodDark, false);
            // Three panels on the stern face, at z −1.3, 0 and 1.3.
            for (int k = -1; k <= 1; k++)
                VB(V(-15.32f, 3.5f, k * 1.3f), V(0.06f, 0.7f, 0.8f), lamp, true);
            Lantern(V(-15.4f, 5.4f, 2.8f), lamp, true, 10f);
            Lantern(V(-15.4f, 5.4f, -2.8f), lamp, false, 9f);

            // masts and sails
            float[] masts = { -2f, 7f };
            for (int k = 0; k < masts.Length; k++)
            {
                float mx = masts[k];
                SB(V(mx, 8.2f, 0f), V(0.6f, 12f, 0.6f), H(""), false);
                VB(V(mx, 7f, 0f), V(0.3f, 0.3f, 9f), woodDark, false);
                VB(V(mx, 11.5f, 0f), V(0.3f, 0.3f, 7f), woodDark, false);
                VB(V(mx + 0.25f, 9.2f, 0f), V(0.1f, 4.2f, 8.4f), sail, false);
                VB(V(mx + 0.25f, 12.8f, 0f), V(0.1f, 2.4f, 6.4f), sail, false);
                // The first mast carries the team 0 colour and the second the team 1 colour.
                VB(V(mx + 0.32f, 9.4f, 0f), V(0.04f, 1.6f, 1.6f), k == 0 ? TeamColors[0] : TeamColors[1], false);
                VB(V(mx, 13.9f, 0f), V(1.6f, 0.8f, 1.6f), H(""), false);
                VB(V(mx, 14.6f, 0f), V(0.1f, 1.4f, 0.1f), woodDark, false);
                VB(V(mx + 0.6f, 15f, 0f), V(1.2f, 0.6f, 0.04f), H(""), false);
                // Two lines per mast, tilted ±25 degrees about x so each leans toward its own
                // side.
                VBR(V(mx, 5.3f, 2f), V(0.06f, 6.5f, 0.06f), Quaternion.Euler(-25f, 0f, 0f), H("c8b080"), false);
                VBR(V(mx, 5.3f, -2f), V(0.06f, 6.5f, 0.06f), Quaternion.Euler(25f, 0f, 0f), H("c8b080"), false);
            }

            // deck cargo
            Crate(V(2.5f, 2.2f, -1f), 1.1f, woodLight, 10f);
            Crate(V(2.5f, 2.2f, 0.4f), 1.1f, wood, -5f);
            // Placed at y 3.3, which is the 2.2 deck plus the 1.1 size of the two crates beneath
            // it.
            Crate(V(2.5f, 3.3f, -0.3f), 0.9f, woodLight, 30f);
            Barrel(V(-6.5f, 2.2f, 1.6f), H(""));
            Barrel(V(-6.5f, 2.2f, -1.6f), H(""));
            Barrel(V(10.5f, 2.2f, 0.9f), H(""));
            SB(V(10.5f, 2.6f, -1.2f), V(1.6f, 0.8f, 1.2f), woodDark, false);

            // Set after the deck exists. The y of 2.22 equals the plank top (centre 2.21 plus half
            // of 0.02), and a radius of 3.6 exceeds the hull half-width of 3.4, so the circle
            // covers the whole deck width between x 0.9 and 8.1.
            domPos = V(4.5f, 2.22f, 0f);
            domR = 3.6f;

            // gangways
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    Ramp(V(7f * sx, 0.02f, 8.8f * sz), V(7f * sx, 2.22f, 3.45f * sz), 2.2f, wood, 0.25f);

            // warehouses
            for (int sz = -1; sz <= 1; sz += 2)
                for (int sx = -1; sx <= 1; sx += 2)
                    Warehouse(V(18f * sx, 0f, 20f * sz), sx, sz, wood, woodDark, roof, lamp);

            // quay cover, cranes, lamps, team spawns and town front
            for (int side = -1; side <= 1; side += 2)
            {
                // Every position in this loop is scaled by side in z only, so the two halves
                // mirror each other across the ship's centre line.
                Crate(V(-3f, 0f, 13f * side), 1.4f, woodLight, 0f);
                Crate(V(-1.6f, 0f, 13.2f * side), 1.2f, wood, 15f);
                Crate(V(-2.4f, 1.4f, 13f * side), 1f, woodLight, -10f);
                Crate(V(4f, 0f, 16f * side), 1.4f, wood, 30f);
                Barrel(V(5.6f, 0f, 15.2f * side), H(""));
                Barrel(V(-8f, 0f, 10f * side), H(""));
                Barrel(V(-8.9f, 0f, 10.8f * side), H(""));
                Crate(V(10.2f, 0f, 10.2f * side), 1.3f, woodLight, 45f);

                // The crane at x −12, z ±9 has its arm and hanging crate offset by −side. With
                // side 1, the arm centre is at z 6.8 and the crate at 4.6, over the channel.
                Vector3 crane = V(-12f, 0f, 9f * side);
                SB(crane + Vector3.up * 2.5f, V(0.7f, 5f, 0.7f), woodDark, false);
                VB(crane + V(0f, 5f, -2.2f * side), V(0.4f, 0.4f, 5f), woodDark, false);
                VB(crane + V(0f, 3.6f, -4.4f * side), V(0.05f, 2.8f, 0.05f), H("c8b080"), false);
                Crate(crane + V(0f, 1.6f, -4.4f * side), 0.9f, woodLight, 0f);

                for (int lx = -1; lx <= 1; lx += 2)
                {
                    VB(V(13f * lx, 1.6f, 7f * side), V(0.2f, 3.2f, 0.2f), woodDark, false);
                    Lantern(V(13f * lx, 3.3f, 7f * side), lamp, lx > 0, 10f);
                }

                // Side −1 is team 0 with yaw 0, and side 1 is team 1 with yaw 180, so each team
                // starts at its own back edge.
                float yaw = side < 0 ? 0f : 180f;
                int team = side >= 0 ? 1 : 0;
                // Seven team spawns per side: five at x −6 to 6 on z ±26.5, and two at x ±10 on z
                // ±27.
                for (int k = -2; k <= 2; k++)
                    AddSpawn(V(k * 3f, 0f, 26.5f * side), yaw, team);
                AddSpawn(V(-10f, 0f, 27f * side), yaw, team);
                AddSpawn(V(10f, 0f, 27f * side), yaw, team);

                // Seven facades at x −25.5 to 25.5 on z ±33, which lies outside the ±31 bounds.
                for (int k = -3; k <= 3; k++)
                {
                    // (k + 3) % 3 cycles 0, 1, 2, so the heights run 6, 7.6, 9.2 and repeat. For k
                    // −3, 0 and 3 the height is 6.
                    float height = 6f + (k + 3) % 3 * 1.6f;
                    // In C#, k % 2 is −1 for odd negative k, so the test for 0 still alternates
                    // the two colours across the row.
                    VB(V(k * 8.5f, height * 0.5f, 33f * side), V(8f, height, 4f), Jit(k % 2 == 0 ? H("c8b89a") : H("b89a7a"), 0.05f), false);
                    VBR(V(k * 8.5f, height + 0.9f, 33f * side), V(8.4f, 1.8f, 4.4f), Quaternion.identity, roof, false);
                    for (int w = -1; w <= 1; w++)
                        VB(V(k * 8.5f + w * 2.4f, height * 0.6f, 31f * side - 0.02f * side), V(0.9f, 1.1f, 0.05f), lamp, true);
                }
            }

            // free-for-all spawns
            AddSpawn(V(-24f, 0f, -12f), 0f, -1);
            // These use team −1, the same value AssignTeams gives when Teams is false. The 3.95
            // entries sit 0.1 above the warehouse loft tops at 3.85, and the 4.65 one sits on the
            // aftcastle top at 4.6.
            AddSpawn(V(24f, 0f, 12f), 180f, -1);
            AddSpawn(V(18f, 3.95f, -21f), 270f, -1);
            AddSpawn(V(-18f, 3.95f, 21f), 90f, -1);
            AddSpawn(V(-11f, 4.65f, 2f), 90f, -1);
            AddSpawn(V(12f, 0f, -12f), 315f, -1);
            AddSpawn(V(-12f, 0f, 12f), 135f, -1);
            AddSpawn(V(0f, 0f, -17f), 0f, -1);

            // pickups and weapon pads
            for (int side = -1; side <= 1; side += 2)
            {
                // Here side scales both x and z, so the two copies are point-symmetric about the
                // centre rather than mirrored: side 1 gives (18, 20) and side −1 gives (−18, −20).
                AddPickup(V(18f * side, 0.02f, 20f * side), 0);
                // At y 3.87 this lands on a loft top at 3.85. With side 1, it is in the warehouse
                // centred at (−18, 20), whose loft covers z 20 to 24.75.
                AddPickup(V(-18f * side, 3.87f, 22.5f * side), 1);
                AddPickup(V(24f * side, 0.02f, -8f * side), 2);
                AddPickup(V(0f, 0.02f, 18f * side), 2);
            }
            AddPickup(V(-11.5f, 4.62f, -1.6f), 1);
            AddPickup(V(12.5f, 2.22f, 0f), 3);
            AddWeaponPad(V(-11f, 4.62f, 1.6f), 8);
            AddWeaponPad(V(8.6f, 2.22f, 1.6f), 9);
            for (int side = -1; side <= 1; side += 2)
            {
                AddWeaponPad(V(24f * side, 0.02f, 0f), W_Estilhaco);
                // This is the same loft spot mirrored in x from the pickup above, so the four
                // lofts get two pickups and two pads between them.
                AddWeaponPad(V(18f * side, 3.87f, 22.5f * side), 7);
            }
        }

        /// <summary>
        /// Builds one warehouse centred at c on a quay. s and t are the x and z signs of its
        /// quadrant, and every offset multiplied by them turns the same layout toward the channel
        /// and the map centre.
        /// </summary>
        private void Warehouse(Vector3 c, int s, int t, Color wood, Color dark, Color roof, Color lamp)
        {
            // For c = (18, 0, 20) and s = t = 1: front is 15, facing the channel; back is 25;
            // innerX is 12, toward x 0; outerX is 24.
            float front = c.z - 5f * t;
            float back = c.z + 5f * t;
            float innerX = c.x - 6f * s;
            float outerX = c.x + 6f * s;

            // walls with door and window openings
            SB(V(c.x - 3.9f, 3.8f, front), V(4.2f, 7.6f, 0.5f), wood, false);
            SB(V(c.x + 3.9f, 3.8f, front), V(4.2f, 7.6f, 0.5f), wood, false);
            SB(V(c.x, 5.8f, front), V(3.6f, 3.6f, 0.5f), wood, false);
            SB(V(c.x, 3.8f, back), V(12.5f, 7.6f, 0.5f), wood, false);
            SB(V(outerX, 3.8f, c.z), V(0.5f, 7.6f, 10f), wood, false);
            // On the inner wall, two 3.2-deep panels cover 1.8 to 5 from the centre on each side.
            // The middle 3.6 is closed only from y 2.6 to 4.8 and from 6 to 7.6, leaving a
            // 2.6-high opening at floor level and a 1.2-high slot above.
            SB(V(innerX, 3.8f, c.z - 3.4f * t), V(0.5f, 7.6f, 3.2f), wood, false);
            SB(V(innerX, 3.8f, c.z + 3.4f * t), V(0.5f, 7.6f, 3.2f), wood, false);
            SB(V(innerX, 3.7f, c.z), V(0.5f, 2.2f, 3.6f), wood, false);
            SB(V(innerX, 6.8f, c.z), V(0.5f, 1.6f, 3.6f), wood, false);

            // loft
            SBox(V(c.x - 6f + 0.25f, 3.6f, Mathf.Min(c.z, back) + (t > 0 ? 0f : 0.25f)),
                 V(c.x + 6f - 0.25f, 3.85f, Mathf.Max(c.z, back) - (t > 0 ? 0.25f : 0f)), dark);
            // The loft runs from the centre line to the back, and the 0.25 trimmed on the back
            // side, chosen by t, keeps it off half of the 0.5 back wall. This railing stops at c.x
            // + 3.7s, leaving the outer 2.3 open for the stairs.
            Balustrade(V(c.x - 5.7f * s, 3.85f, c.z), V(c.x + 3.7f * s, 3.85f, c.z), wood, dark, 1f);
            // The stairs start at outerX − 1.2s, inside that gap, 4.4 toward the front. Nine steps
            // of 0.4 rise 3.6 to the loft underside, and 9 × 0.48 = 4.32 brings them to z c.z −
            // 0.08t.
            Stairs(V(outerX - 1.2f * s, 0f, c.z - 4.4f * t), t > 0 ? Vector3.forward : Vector3.back, 9, 0.4f, 0.48f, 1.8f, wood);

            // roof
            CB(V(c.x, 7.7999997f, c.z), V(12.5f, 0.4f, 10.5f), Quaternion.identity);
            // The tilt sign follows t, as does the offset of each slope, so the pair keeps the
            // same shape relative to the front in every quadrant.
            VBR(V(c.x, 8.2f, c.z - 2.5f * t), V(13f, 0.3f, 5.8f), Quaternion.Euler(18f * t, 0f, 0f), roof, false);
            VBR(V(c.x, 8.2f, c.z + 2.5f * t), V(13f, 0.3f, 5.8f), Quaternion.Euler(-18f * t, 0f, 0f), roof, false);
            VB(V(c.x, 8.95f, c.z), V(13.1f, 0.25f, 0.4f), dark, false);

            // facade trim and sign
            for (int k = -1; k <= 1; k++)
                VB(V(c.x + k * 4f, 3.8f, front - 0.28f * t), V(0.3f, 7.6f, 0.1f), dark, false);
            VB(V(c.x, 2.9f, front - 0.3f * t), V(3.2f, 0.25f, 0.1f), dark, false);
            VB(V(c.x, 3.4f, front - 0.32f * t), V(2.4f, 0.6f, 0.06f), H(""), false);

            // interior cover
            Crate(V(c.x + 2.8f * s, 0f, c.z - 2.5f * t), 1.2f, wood, 20f);
            Crate(V(c.x - 3.6f * s, 0f, c.z + 0.8f * t), 1.2f, Color.Lerp(wood, Color.white, 0.1f), -10f);
            Barrel(V(c.x + 0.5f * s, 0f, c.z + 3.5f * t), H(""));
            // s × t is positive only for the warehouses at (18, 20) and (−18, −20).
            Lantern(V(c.x, 3.1f, c.z - 2f * t), lamp, s * t > 0, 9f);
        }

        // ---------- estado ------------------------------------------------------------------------

        public static bool Available => Released || Application.isEditor;

        public static bool Active => I != null && I.running;

        /// <summary>
        /// Offline, this client runs the rules itself; online, only the host does.
        /// </summary>
        private bool Authority => !NetOn || NetHost;

        private bool Teams => game == 0 || game == 3;

        /// <summary>
        /// Games 0, 1 and 3 have fixed limits. Every other value of game, 2 included, yields 0.
        /// </summary>
        private int ScoreLimit
        {
            get
            {
                switch (game)
                {
                    case 0: return 60;
                    case 1: return 25;
                    case 3: return 250;
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// True during the pre-start countdown while matchT is still negative. CanPlay takes over
        /// at matchT 0, and it also turns false once matchOver is set.
        /// </summary>
        private bool Counting => st == St.Play && matchT < 0f;

        private bool CanPlay => st == St.Play && !matchOver && matchT >= 0f;

        private void Awake()
        {
            // Each new instance takes over I, so the most recent Awake wins.
            I = this;
            // Turns off Unity's GUILayout pass for this behaviour's OnGUI, so only non-layout GUI
            // calls work there.
            useGUILayout = false;
        }

        private void OnDestroy()
        {
            if (running)
                ExitCore();
            if (I == this)
                I = null;
        }

        // ---------- persistencia de preferencias -------------------------------------------------

        private void LoadPrefs()
        {
            // Each stored value is clamped to its range, so edited or stale prefs cannot push
            // sensitivity, field of view or grenade index out of bounds. The grenade range 0–2
            // matches the three grenade slots that GiveLoadout fills.
            sens = Mathf.Clamp(PlayerPrefs.GetFloat(PrefSens, 1f), 0.2f, 3f);
            fovPref = Mathf.Clamp(PlayerPrefs.GetFloat(PrefFov, 78f), 65f, 100f);
            invertY = PlayerPrefs.GetInt(PrefInv, 0) == 1;
            prefPrimary = PlayerPrefs.GetInt(PrefPrim, 1);
            // A stored primary that is not listed in Primaries falls back to weapon 1.
            if (Array.IndexOf(Primaries, prefPrimary) < 0)
                prefPrimary = 1;
            prefGren = Mathf.Clamp(PlayerPrefs.GetInt(PrefGren, 0), 0, 2);
            dmgNumbers = PlayerPrefs.GetInt(PrefDmgNum, 1) == 1;
        }

        /// <summary>
        /// PlayerPrefs.Save writes immediately. Update calls this whenever an Escape press leaves
        /// the game unpaused.
        /// </summary>
        private void SavePrefs()
        {
            PlayerPrefs.SetFloat(PrefSens, sens);
            PlayerPrefs.SetFloat(PrefFov, fovPref);
            PlayerPrefs.SetInt(PrefInv, invertY ? 1 : 0);
            PlayerPrefs.SetInt(PrefPrim, prefPrimary);
            PlayerPrefs.SetInt(PrefGren, prefGren);
            PlayerPrefs.SetInt(PrefDmgNum, dmgNumbers ? 1 : 0);
            PlayerPrefs.Save();
        }

        // ---------- entrada / saida do modo ------------------------------------------------------

        public void Enter(Camera c)
        {
            // A second Enter while running is ignored, so setup never runs twice.
            if (running)
                return;
            cam = c != null ? c : Camera.main;
            running = true;
            paused = false;
            st = St.Idle;
            LoadPrefs();
            // MatchManager.I, when present, is aborted, and the arena and storm objects are
            // hidden. ExitCore re-enables both objects.
            MatchManager.I?.Abort();
            if (ArenaBuilder.I != null)
                ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null)
                Storm.I.gameObject.SetActive(false);
            Background.I?.SetWorldMode(true);
            // A fresh root object is created on each Enter. ExitCore destroys it and sets root
            // back to null.
            root = new GameObject("FronteArcano").transform;
            BeginFpsCamera();
        }

        public void Exit()
        {
            if (!running)
                return;
            // In the hall, this only leaves the match: the mode stays running and onExit is not
            // raised.
            if (hallMode)
            {
                LeaveMatch();
                return;
            }
            ExitCore();
            onExit?.Invoke();
        }

        private void ExitCore()
        {
            if (!running)
                return;
            // Networking is shut down before the match and map are torn down. Afterwards, the
            // objects hidden by Enter are re-enabled and the background settings are reset.
            NetShutdown();
            ClearMatch();
            DestroyMap();
            ClearViewmodel();
            if (root != null)
                Destroy(root.gameObject);
            root = null;
            running = false;
            paused = false;
            st = St.Idle;
            EndFpsCamera();
            if (ArenaBuilder.I != null)
                ArenaBuilder.I.gameObject.SetActive(true);
            if (Storm.I != null)
                Storm.I.gameObject.SetActive(true);
            Background bg = Background.I;
            if (bg != null)
            {
                bg.celestial = false;
                bg.SetWorldMode(false);
                bg.regionSnow = 0f;
                bg.regionDust = 0f;
            }
            // Update sets the time scale to 0 while paused offline, so leaving must restore it.
            Time.timeScale = 1f;
        }

        // ---------- partida ------------------------------------------------------------------------

        private void BeginMatch(List<SeatDef> defs, ulong myOwner)
        {
            // ClearMatch removes the previous soldiers, projectiles and tracers before the new map
            // is built.
            ClearMatch();
            BuildMap(mapId);
            teamScore[0] = teamScore[1] = 0;
            matchOver = false;
            winnerTeam = winnerSeat = -1;
            // A four-second countdown: Update beeps as matchT passes −3, −2 and −1, and plays the
            // gong at 0, when CanPlay becomes true.
            matchT = -4f;
            killFeed.Clear();
            me = null;
            ResetPickups();
            ResetCapture();

            foreach (SeatDef def in defs)
            {
                // A seat is this client's own when it is human and its owner matches myOwner. Bots
                // are also run locally on the authority, and every other seat is passed !local as
                // true to SpawnSoldier.
                bool mine = !def.bot && def.owner == myOwner;
                bool local = mine || def.bot && Authority;
                Soldier s = SpawnSoldier(def, mine, !local);
                if (mine)
                    me = s;
            }

            // Spawn indices already handed out are collected and passed to StartSpawn for each
            // next soldier, so each pick can take the earlier ones into account.
            List<int> used = new List<int>();
            foreach (Soldier s in soldiers)
            {
                int idx = StartSpawn(s, used);
                used.Add(idx);
                PlaceAt(s, spawns[idx].p, spawns[idx].yaw);
                s.alive = true;
                GiveLoadout(s);
            }

            // The look angles start from the local soldier's yaw with a level pitch.
            if (me != null)
            {
                lookYaw = me.yaw;
                lookPitch = 0f;
            }
            st = St.Play;
            paused = false;
            arsenalOpen = false;
            deathCam = false;
            Sfx.PlayMusic(MapMusic(mapId));
            Fx.Banner(GameNames[game].ToUpperInvariant(), MapNames[mapId], Gui.Accent, 2.6f);
        }

        /// <summary>
        /// Every seat slot is reset to null and projectiles and tracers are cleared. The map itself
        /// is left to BuildMap and DestroyMap.
        /// </summary>
        private void ClearMatch()
        {
            foreach (Soldier s in soldiers)
                DestroySoldier(s);
            soldiers.Clear();
            for (int i = 0; i < seats.Length; i++)
                seats[i] = null;
            ClearProjectiles();
            ClearTracers();
            me = null;
            matchOver = false;
        }

        private void AssignTeams(List<SeatDef> defs)
        {
            for (int i = 0; i < defs.Count; i++)
            {
                SeatDef def = defs[i];
                // With teams, seats alternate 0, 1, 0, 1 by list order; otherwise every seat gets
                // −1. Storing def back keeps the change even if SeatDef is a value type, whose
                // list indexer returns a copy.
                def.team = Teams ? i % 2 : -1;
                defs[i] = def;
            }
        }

        private Color SoldierColor(Soldier s)
        {
            // Seat colours wrap with modulo, so seats beyond the palette reuse colours.
            if (!Teams || s.team < 0)
                return SeatColors[s.seat % SeatColors.Length];
            return TeamColors[s.team];
        }

        private void GiveLoadout(Soldier s)
        {
            // Every weapon's magazine and reserve are refilled, all grenades and ownership are
            // cleared, and the timers are reset. fireCd 0.35 holds off the first shot right after
            // spawning.
            for (int w = 0; w < WeaponCount; w++)
            {
                s.mag[w] = W(w).mag;
                s.reserve[w] = W(w).reserve;
            }
            for (int g = 0; g < 3; g++)
                s.gren[g] = 0;
            for (int w = 0; w < WeaponCount; w++)
                s.owned[w] = false;

            s.lungeT = -1f;
            s.meleeLunge = false;
            s.reloadT = -1f;
            s.fireCd = 0.35f;
            s.meleeT = -1f;
            s.throwT = -1f;
            s.bloomK = 0f;

            // Game 2 follows Ladder: the weapon comes from the soldier's level clamped to the
            // ladder's range, with one grenade of type 1.
            if (game == 2)
            {
                s.weapon = Ladder[Mathf.Clamp(s.level, 0, Ladder.Length - 1)];
                s.prevWeapon = s.weapon;
                s.gren[1] = 1;
                s.grenSel = 1;
            }
            else
            {
                // Otherwise, the local player uses the saved primary and bots keep their own. The
                // primary and weapons 5 and 6 become owned, 5 is the previous weapon, and two
                // grenades of the preferred type are given.
                s.primary = s.isMe ? prefPrimary : s.primary;
                s.owned[s.primary] = s.owned[5] = s.owned[6] = true;
                s.weapon = s.primary;
                s.prevWeapon = 5;
                int gren = s.isMe ? prefGren : s.grenPref;
                s.gren[gren] = 2;
                s.grenSel = gren;
            }
            s.swapT = 0f;
            if (s.isMe)
                OnMyWeaponChanged(true);
        }

        private bool Has(Soldier s, int wid)
        {
            // In game 2, only the current ladder weapon and weapon 6 count, matching GiveLoadout.
            // Otherwise, an out-of-range id returns false before owned is indexed.
            if (game == 2)
                return wid == Ladder[Mathf.Clamp(s.level, 0, Ladder.Length - 1)] || wid == 6;
            return wid >= 0 && wid < WeaponCount && s.owned[wid];
        }

        // ---------- loop ----------------------------------------------------------------------------

        private void Update()
        {
            if (!running)
                return;
            // Network traffic is processed on every running frame, even outside play.
            NetUpdate();
            // Capping the step at 0.05 keeps a long frame from moving anything by more than 50 ms.
            float raw = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            if (st != St.Play && st != St.Results)
            {
                UpdateIdleCamera(raw);
                return;
            }

            // Escape closes the arsenal first and toggles pause only when the arsenal is already
            // closed. Prefs are saved whenever the result is unpaused, so closing the arsenal also
            // saves.
            if (InputUtil.KeyDown(AVKey.Escape) && st == St.Play)
            {
                if (arsenalOpen)
                    arsenalOpen = false;
                else
                    paused = !paused;
                if (!paused)
                    SavePrefs();
            }
            if (st == St.Play && !paused && !matchOver)
            {
                if (InputUtil.KeyDown(AVKey.B) || InputUtil.PadDown(InputUtil.PadBtn.Up))
                    arsenalOpen = !arsenalOpen;
            }

            // Only offline play freezes. Online, pause leaves dt and the time scale at full rate,
            // so the shared match keeps going.
            bool frozen = paused && !NetOn;
            float dt = frozen ? 0f : raw;
            Time.timeScale = frozen ? 0f : 1f;

            if (dt > 0f)
            {
                if (st == St.Play && !matchOver)
                {
                    float before = matchT;
                    matchT += dt;
                    // The first branch fires on the frame matchT crosses 0. The second fires at
                    // each whole-second boundary before that, such as −3.02 to −2.98.
                    if (before < 0f && matchT >= 0f)
                    {
                        Sfx.Play(Snd.Gong, 0.6f, 1.2f, 0f);
                        Toast("LUTEM!", Gui.Accent, 1.2f);
                    }
                    else if (before < 0f && Mathf.FloorToInt(before) != Mathf.FloorToInt(matchT) && matchT < -0.05f)
                    {
                        Sfx.Play(Snd.Beep, 0.5f, 1f, 0f);
                    }
                }

                // Pushes moved transforms into the physics scene, so the queries made by the
                // simulation below see this frame's positions.
                Physics.SyncTransforms();
                for (int i = 0; i < soldiers.Count; i++)
                {
                    Soldier s = soldiers[i];
                    // Puppet soldiers go only through UpdatePuppet. Live, locally run soldiers get
                    // input from ReadInput for me, from BotThink for bots, and default input
                    // otherwise, and then move and use weapons.
                    if (s.puppet)
                    {
                        UpdatePuppet(s, dt);
                    }
                    else if (s.alive)
                    {
                        SIn input = default(SIn);
                        if (s == me)
                            input = ReadInput();
                        else if (s.ai != null)
                            input = BotThink(s, dt);
                        Sim(s, input, dt);
                        UpdateWeapon(s, input, dt);
                    }
                }

                UpdateProjectiles(dt);
                UpdateAreas(dt);
                // Respawns, regeneration, pickups, capture and the end check run only on the
                // authority. The steps outside this block run on every client.
                if (Authority)
                {
                    UpdateRespawns();
                    UpdateRegen(dt);
                    UpdatePickups(dt);
                    UpdateCapture(dt);
                    if (st == St.Play && !matchOver)
                        CheckMatchEnd();
                }
                UpdatePickupVisuals(dt);
                // Every soldier is animated, dead and puppet ones included.
                for (int i = 0; i < soldiers.Count; i++)
                    AnimateBody(soldiers[i], dt);
                UpdateTracers(raw);
            }

            // Online in the hall, the host sends everyone back once ResultsWait seconds of
            // unscaled time have passed since resultsAt.
            if (st == St.Results && Authority && hallMode && NetOn && Time.unscaledTime - resultsAt > ResultsWait)
                HallBackAll();

            // Centred on the local soldier, or on mapCenter when there is none.
            HoldAtmosphere(me != null ? me.pos : mapCenter);
        }

        /// <summary>
        /// Runs after all Update calls, so the camera follows the positions settled this frame. Fog
        /// is applied in every state, but the camera moves only in play and results.
        /// </summary>
        private void LateUpdate()
        {
            if (!running)
                return;
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            ApplyFog();
            if (st == St.Play || st == St.Results)
                UpdateFpsCamera(dt);
        }

        private void AddScore(Soldier s, int pts)
        {
            // A null soldier is ignored.
            if (s != null)
                s.score += pts;
        }
    }
}
