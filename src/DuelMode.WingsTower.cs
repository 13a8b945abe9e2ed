/*
 * Builds two mirrored side wings, a corner tower at each wing's outer end, and the library block
 * that runs from z 25.4 to 90.6, all as fixed geometry. BuildWing takes a side sign s and mirrors
 * every x value through its local X. It lays the slab, floors, walls, stairs and furnishings for
 * two storeys and a roof, then calls BuildTower with the same s. Bed and RoofEdgeX are helpers
 * that BuildWing uses, while BuildLibrary takes no sign. The shared noShadow field is set true
 * just before some slab calls and back to false right after, so only the calls in between see it
 * true.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        // ─────────────────────────────────────────────────────────
        //  SIDE WINGS: s = +1 builds the positive-x wing, s = -1 mirrors it.
        //  Each runs from 30.6 to 104 along x, two storeys plus a roof.
        // ─────────────────────────────────────────────────────────
        void BuildWing(int s, Color stone, Color trim, Color plaster, Color glass, Color frame,
                       Color crimson, Color roof, Color roof2, Color warm)
        {
            // Only x is mirrored; z values pass through unchanged, so both wings keep their
            // stairs, holes and furniture at the same z.
            float X(float bf) => bf * s;
            // Sorting the mirrored ends keeps b0 below b1 on either side. For s = -1, X(30.6) =
            // -30.6 and X(104) = -104, so b0 = -104 and b1 = -30.6.
            float b0 = Mathf.Min(X(30.6f), X(104f)), b1 = Mathf.Max(X(30.6f), X(104f));
            // The 0.6 trim always comes off the |x| = 104 end, where the end wall stands. That
            // gives x1..x2 = 30.6..103.4 for s = +1 and -103.4..-30.6 for s = -1.
            float x1 = s > 0 ? b0 : b0 + 0.6f, x2 = s > 0 ? b1 - 0.6f : b1;
            // The storey heights add up to the roof: hy + far = 11 + 10.4 = 21.4, which is the
            // underside of the roof slab placed at 21.4.
            float far = 10.4f, zL = -21.4f, zR = 21.4f, hy = 11f;
            noShadow = true;
            // Four openings, each given as x-min, z-min, x-max, z-max: the two railed bays and the
            // two stair wells. The stair wells match the stairs placed later. For example, 32
            // steps × 0.68 = 21.76, so the stair starting at 70 ends at 91.76, and the one
            // starting at 100 ends at 78.24.
            float[] bedHoles = { Mathf.Min(X(44f), X(60f)), -3.5f, Mathf.Max(X(44f), X(60f)), 3.5f,
                                 Mathf.Min(X(76f), X(94f)), -3.5f, Mathf.Max(X(76f), X(94f)), 3.5f,
                                 Mathf.Min(X(69.5f), X(91.76f)), -21.4f, Mathf.Max(X(69.5f), X(91.76f)), -15.4f,
                                 Mathf.Min(X(78.24f), X(100.5f)), 15.4f, Mathf.Max(X(78.24f), X(100.5f)), 21.4f };
            SlabHoles(x1, zL, x2, zR, far, hy, plaster, bedHoles);
            noShadow = false;

            // tiled main hall floor, carpet strips, walls + windows + entrances
            for (float v = b0 + 1f; v < b1; v += 1.6f) VB(V(v, 0.01f, 0), V(1.55f, 0.02f, 11.6f), Jit(new Color(0.32f, 0.05f, 0.16f), 0.05f));
            Checker(b0+0.6f, zL, b1-0.6f, -6.4f, 0, 3f, new Color(0.88f, 0.82f, 0.86f), H("a89aa8"));
            Checker(b0+0.6f, 6.4f, b1-0.6f, zR, 0, 3f, new Color(0.88f, 0.82f, 0.86f), new Color(0.68f, 0.60f, 0.66f));
            // The upper-floor checker is given the same bedHoles list as SlabHoles, so both are
            // built with the same openings.
            Checker(b0+0.6f, zL, b1-0.6f, zR, hy, 3f, H("ded4e6"), new Color(0.68f, 0.60f, 0.66f), bedHoles);
            Carpet(b0+1.5f, -2f, b1-1.5f, 2f, 0.03f, crimson, trim);
            WallX(-22f, b0, b1, 0, hy, 1.2f, stone, trim, X(50f), 5f, 7f, X(86f), 5f, 7f); WallX(-22f, b0, b1, hy, far, 1.2f, stone, trim);
            WallX(LvR, b0, b1, 0, hy, 1.2f, stone, trim, X(35f), 5f, 7f); WallX(LvR, b0, b1, hy, far, 1.2f, stone, trim);
            // X(104) is also where BuildTower puts the tower's inner end, so this wall lies
            // between the wing and its tower.
            WallZ(X(104f), -22.6f, 22.6f, 0, hy, 1.2f, stone, trim, 0, 5f, 7f); WallZ(X(104f), -22.6f, 22.6f, hy, far, 1.2f, stone, trim, -3.6f, 3.6f, 6.5f);
            for (int i = 0; i < 5; i++)
            {
                // The name z holds an x position along the long walls. It takes the values 38,
                // 52.5, 67, 81.5 and 96, mirrored by s.
                float z = X(38 + i * 14.5f);
                // Lower windows are skipped within 4 of the openings at |x| 50 and 86. Only 52.5
                // is dropped, since it is 2.5 from 50, while 81.5 is 4.5 from 86 and stays.
                if (Mathf.Abs(Mathf.Abs(z) - 50f) > 4f && Mathf.Abs(Mathf.Abs(z) - 86f) > 4f) Window(true, -22f, 1.2f, z, 2.4f, 2.6f, 5f, frame, glass);
                Window(true, -22f, 1.2f, z, 13.4f, 2.6f, 5f, frame, glass);
                // On the LvR wall, 38 is dropped for being within 4 of 35, and 52.5 fails the
                // range test. Only 67, 81.5 and 96 get lower windows.
                if (Mathf.Abs(Mathf.Abs(z) - 35f) > 4f) { if (Mathf.Abs(z) < 39f || Mathf.Abs(z) > 63f) Window(true, LvR, 1.2f, z, 2.4f, 2.6f, 5f, frame, glass); }
                // Upper windows on the LvR wall keep only 38, 52.5 and 96, because 67 and 81.5
                // fall inside the 66..95 range.
                if (Mathf.Abs(z) < 66f || Mathf.Abs(z) > 95f) Window(true, LvR, 1.2f, z, 13.4f, 2.6f, 5f, frame, glass);
            }
            WallX(-6f, x1, x2, 0, far, 0.8f, plaster, trim, X(40f), 5f, 7f, X(58f), 5f, 7f, X(80f), 5f, 7f, X(96f), 5f, 7f);
            WallX(6f, x1, x2, 0, far, 0.8f, plaster, trim, X(40f), 5f, 7f, X(58f), 5f, 7f, X(80f), 5f, 7f, X(96f), 5f, 7f);
            WallZ(X(67f), zL, -6.4f, 0, far, 0.8f, plaster, trim, -14f, 4f, 7f);
            WallZ(X(67f), 6.4f, zR, 0, far, 0.8f, plaster, trim, 14f, 4f, 7f);
            // The upper corridor walls use different opening positions from the ground floor. The
            // last opening, at |x| 100, is narrower at 4 wide.
            WallX(-6f, x1, x2, hy, far, 0.8f, plaster, trim, X(36f), 5f, 6.5f, X(68f), 5f, 6.5f, X(100f), 4f, 6.5f);
            WallX(6f, x1, x2, hy, far, 0.8f, plaster, trim, X(36f), 5f, 6.5f, X(70f), 5f, 6.5f, X(100f), 4f, 6.5f);
            WallZ(X(67f), zL, -6.4f, hy, far, 0.8f, plaster, trim, -10f, 4f, 6.5f);
            WallZ(X(67f), 6.4f, zR, hy, far, 0.8f, plaster, trim, 10f, 4f, 6.5f);

            // railed openings over the two bays
            Color u = H("efe8f4");
            // Each Vector2 holds the unmirrored x range of one bay, the same two ranges as the
            // first two bedHoles entries.
            foreach (Vector2 bay in new[] { new Vector2(44f,60f), new Vector2(76f,94f) })
            {
                float bx1 = Mathf.Min(X(bay.x), X(bay.y)), bx2 = Mathf.Max(X(bay.x), X(bay.y));
                // Only the rail on z = -3.5 gets an extra pair of bounds, at the bay's middle
                // ±1.5. For the 44..60 bay that is 50.5..53.5.
                Rail(true, -3.5f, bx1, bx2, hy, u, trim, (bx1+bx2)*0.5f - 1.5f, (bx1+bx2)*0.5f + 1.5f);
                Rail(true, 3.5f, bx1, bx2, hy, u, trim);
                VBox(V(bx1, 10.1f, -3.6f), V(bx2, 10.45f, -3.4f), trim, false);
                VBox(V(bx1, 10.1f, 3.4f), V(bx2, 10.45f, 3.6f), trim, false);
                Chandelier(V((bx1+bx2)*0.5f, 15.5f, 0), 1.8f, zR);
            }
            // 32 steps × 0.34375 = 11, which equals hy, so each inner stair climbs exactly one
            // storey.
            Stairs(V(X(70f), 0, -18.4f), V(s, 0, 0), 32, 0.34375f, 0.68f, 5f, new Color(0.90f,0.85f,0.92f), trim);
            Stairs(V(X(100f), 0, 18.4f), V(-s, 0, 0), 32, 0.34375f, 0.68f, 5f, new Color(0.90f,0.85f,0.92f), trim);
            // The rails stop 3.76 short of each stair's top end. The first stair tops out at 91.76
            // and its rail ends at 88; the second tops out at 78.24 and its rail starts at 82.
            Rail(true, -15.4f, Mathf.Min(X(69.5f), X(88f)), Mathf.Max(X(69.5f), X(88f)), hy, u, trim);
            Rail(true, 15.4f, Mathf.Min(X(82f), X(100.5f)), Mathf.Max(X(82f), X(100.5f)), hy, u, trim);
            // Stands at z = +5 are turned 180 and those at z = -5 are turned 0, so each pair is
            // mirrored across the hall axis.
            foreach (float bz in new[] { 34f, 47f, 63f, 73f, 89f, 101f }) { ArmorStand(V(X(bz), 0, 5f), 180f); ArmorStand(V(X(bz), 0, -5f), 0f); }
            // paintings on the corridor wall
            foreach (float paz in new[] { 44f, 52f, 86f, 92f })
                Painting(true, -6f, 0.8f, 1, X(paz), 2.4f, 2.4f, 1.8f, 100 + (int)paz + (s > 0 ? 7 : 0));

            // Both branches use hard-coded x values, negative in this branch and positive in the
            // other, so this furniture is placed without X.
            if (s < 0) // ---- dining room below, bedrooms above ----
            {
                DiningTable(V(-49f, 0, -14f), LvR, true);
                Fireplace(V(-66.3f, 0, -11f), Vector3.right);
                Chandelier(V(-49f, 7.2f, -14f), 1.6f, far);
                // piano with its bench
                Piano(V(-96f, 0, -10f), 35f);
                SB(V(-90f, 0.5f, -8f), V(4f, 1f, 1.2f), new Color(0.52f, 0.36f, 0.20f));
                VB(V(-90f, 1.3f, -7.6f), V(4f, 0.8f, 0.4f), new Color(0.52f, 0.36f, 0.20f));
                for (int i = 0; i < 5; i++)
                {
                    // The name pz holds an x position: -40.5, -46, -51.5, -57, -62.5. Odd i (-46
                    // and -57) gets a statue at z 18.5; even i gets a planter at z 20.
                    float pz = -40.5f - i * 5.5f;
                    Painting(true, LvR, 1.2f, -1, pz, 3f, 2.4f, 3f, 200 + i);
                    if (i % 2 == 1) Statue(V(pz, 0, 18.5f), 180f, new Color(0.90f, 0.88f, 0.96f));
                    else Planter(V(pz, 0, 20f), new Color(0.24f, 0.30f, 0.16f));
                }
                Bookshelf(V(-75f, 0, 9f), 12f, true, 5f, 0.9f, 0);
                SB(V(-90f, 0.45f, 9f), V(3f, 0.9f, 1.6f), H("6a4228"));
                foreach (float bx in new[] { -40f, -54f, -78f, -100f })
                    if (Mathf.Abs(bx + 78f) < 1f || Mathf.Abs(bx + 100f) < 1f) Bed(V(bx, 11, -10f)); else Bed(V(bx, 11, -17f));
                for (int i = 0; i < 5; i++) ArmorStand(V(-38f - i * 6f, 11, 19.5f), 180f);
                Bookshelf(V(-58f, 11f, 10f), 10f, true, 4.5f, 0.9f, 0);
            }
            else // ---- lounge below, bedrooms above ----
            {
                // benches with spindle backs and lamp posts
                for (int i = 0; i < 4; i++)
                {
                    // The name bz holds an x position: 38, 45.5, 53 and 60.5. Each bench gets five
                    // spindles from bz - 1.8 to bz + 1.8, 0.9 apart.
                    float bz = 38f + i * 7.5f;
                    SB(V(bz, 1.1f, -20.6f), V(4.6f, 2.2f, 0.8f), H("4a3020"));
                    for (int k = 0; k < 5; k++) VB(V(bz - 1.8f + k * 0.9f, 3.2f, -20.7f), V(0.14f, 2f, 0.14f), new Color(0.5f,0.3f,0.16f));
                    SB(V(bz, 1.1f, -12.5f), V(0.7f, 2.2f, 0.7f), H("a8865a"));
                    VB(V(bz, 1.7f, -12.5f), V(1.8f, 0.3f, 0.3f), H("a8865a"));
                    VB(V(bz, 2.5f, -12.5f), V(0.6f, 0.6f, 0.6f), new Color(0.8f, 0.5f, 0.2f));
                }
                Chandelier(V(49f, 7.2f, -14f), 1.5f, far);
                // row of low cabinets and a lit sideboard
                for (int k = 0; k < 4; k++) SB(V(96f, 0.45f, -14f + k * 2.6f), V(6f, 0.9f, 0.8f), new Color(0.16f, 0.15f, 0.18f));
                SB(V(102.6f, 0.7f, -10f), V(1.2f, 1.4f, 4f), new Color(0.20f, 0.10f, 0.06f));
                VB(V(102.6f, 1.45f, -10f), V(1.25f, 0.1f, 4.1f), trim);
                Ember(V(102.6f, 1.9f, -11.5f), warm);
                Ember(V(102.6f, 1.9f, -8.5f), warm);
                // display tables with lit crystals
                for (int r = 0; r < 4; r++)
                {
                    float bz = 42f + r * 6.5f;
                    SB(V(bz, 0.5f, 15f), V(4.4f, 1f, 3f), new Color(0.34f, 0.21f, 0.11f));
                    // Even k gives a short piece at y 1.4 and height 0.9; odd k gives a taller one
                    // at y 1.8 and height 1.5. Rnd scatters each piece up to 0.8 in z.
                    for (int k = 0; k < 5; k++) VB(V(bz-1.7f+k*0.85f, 1.4f + (k%2)*0.4f, 15 + Rnd(-0.8f,0.8f)), V(0.7f, 0.9f + (k%2)*0.6f, 0.7f), Jit(new Color(0.03f,0.13f,0.33f), 0.1f));
                    VBR(V(bz, 2.1f, 15f), V(0.45f, 1.2f, 0.45f), Quaternion.Euler(0, 45f, 15f), new Color(0.04f, 0.1f, 0.28f), true);
                    Ember(V(bz, 2.4f, 15f), new Color(0.85f,0.88f,1f));
                }
                Piano(V(86f, 0, 10f), -20f);
                for (int i = 0; i < 3; i++) Candelabra(V(72f + i * 4f, 0, 8f));
                // upstairs desk, telescope and spinning globe
                SB(V(50f, 11.5f, -14f), V(3f, 1f, 3f), H("4a4458"));
                VBR(V(50f, 13.6f, -14f), V(0.7f, 0.7f, 4.6f), Quaternion.Euler(-35f, 30f, 0f), H("b08a4a"));
                // The lambda receives mb and builds all four pieces through it, at offsets from
                // the spinner's own position.
                this.Spinner(V(58f, 13.2f, -16f), mb => { FBox(mb, Vector3.zero, V(1.8f, 1.8f, 1.8f), new Color(0.05f,0.12f,0.30f)); FBox(mb, Vector3.zero, V(2.4f, 0.1f, 0.1f), H("e0b850"), true); FBox(mb, Vector3.zero, V(0.1f, 0.1f, 2.4f), H("e0b850"), true); FBox(mb, new Vector3(0.30f,0.6f,0.91f), V(0.30f,0.30f,0.02f), new Color(0.05f,0.1f,0.25f), true); });
                SB(V(58f, 11.5f, -16f), V(1.2f, 1f, 1.2f), H("6a4228"));
                // upstairs beds
                foreach (float bx in new[] { 42f, 56f, 82f })
                {
                    SB(V(bx, 11.5f, 14f), V(5f, 1f, 2.8f), H("4a3020"));
                    VB(V(bx, 12.02f, 14f), V(4.6f, 0.04f, 2.4f), new Color(0.78f,0.79f,0.82f));
                }
                Bookshelf(V(96f, 11f, 10f), 10f, true, 4.5f, 0.9f, 0);
            }

            // ---- roof ----
            noShadow = true;
            SBox(V(b0, 21.4f, -22.6f), V(b1, 22f, 22.6f), roof);
            noShadow = false;
            Checker(b0+0.6f, -22f, b1-0.6f, 22f, 22, 3f, roof2, new Color(0.78f, 0.5f, 0.2f));
            // roof edges, open where the outside stair arrives
            RoofEdgeX(-22.6f, b0, b1, 22f, stone, trim);
            // e0..e1 is the gap in the roof edge above the second outside landing (88.96..93.4),
            // widened to start at 88.4. For s = -1 it becomes -93.4..-88.4.
            float e0 = Mathf.Min(X(88.4f), X(93.4f)), e1 = Mathf.Max(X(88.4f), X(93.4f));
            RoofEdgeX(22.1f, b0, e0, 22f, stone, trim);
            RoofEdgeX(22.1f, e1, b1, 22f, stone, trim);
            for (int r = 0; r < 3; r++)
            {
                // The pieces zigzag across the roof: r = 0 at 44 and z -12, r = 1 at 66 and z 12,
                // r = 2 at 88 and z -12.
                Vector3 c = V(X(44f + r * 22f), 22f, r == 1 ? 12f : -12f);
                SB(c + Vector3.up * 2f, V(2.4f, 4f, 2.4f), new Color(0.48f, 0.46f, 0.54f));
                VB(c + Vector3.up * 4.2f, V(3f, 0.4f, 3f), trim);
                Ember(c + Vector3.up * 4.6f, new Color(0.85f, 0.9f, 1f));
            }
            // outside stair up to 11, landing, stair up to the roof
            Stairs(V(X(40f), 0, 24.6f), V(s, 0, 0), 32, 0.34375f, 0.68f, 4f, new Color(0.40f, 0.40f, 0.48f), trim);
            // The first outside stair ends at 40 + 21.76 = 61.76, where this landing starts. Its
            // top at y 11 is where the second stair begins.
            SBox(V(Mathf.Min(X(61.76f), X(67.2f)), 10.6f, 22.6f), V(Mathf.Max(X(61.76f), X(67.2f)), 11f, 26.6f), new Color(0.40f, 0.40f, 0.48f));
            Stairs(V(X(67.2f), 11f, 24.6f), V(s, 0, 0), 32, 0.34375f, 0.68f, 4f, new Color(0.40f, 0.40f, 0.48f), trim);
            // The second stair runs from 67.2 to 88.96 and reaches y 22, the roof's top surface,
            // so this landing sits at roof level.
            SBox(V(Mathf.Min(X(88.96f), X(93.4f)), 21.6f, 22.6f), V(Mathf.Max(X(88.96f), X(93.4f)), 22f, 26.6f), new Color(0.40f, 0.40f, 0.48f));
            Rail(true, 26.7f, Mathf.Min(X(61.76f), X(67.2f)), Mathf.Max(X(61.76f), X(67.2f)), 11f, stone, trim);
            Rail(true, 26.7f, Mathf.Min(X(88.96f), X(93.4f)), Mathf.Max(X(88.96f), X(93.4f)), 22f, stone, trim);
            // The columns stand under the landings. Their heights, 10.6 and 21.6, equal the
            // undersides of the two landing slabs.
            foreach (float archx in new[] { 62.5f, 66.5f }) Column(V(X(archx), 0, 26.2f), 10.6f, 0.8f, stone, trim);
            foreach (float archx in new[] { 89.6f, 92.8f }) Column(V(X(archx), 0, 26.2f), 21.6f, 0.9f, stone, trim);

            BuildTower(s, stone, trim, roof, roof2, frame, glass, warm);
        }

        // four-poster bed with mattress, pillow, canopy and headboard drape
        void Bed(Vector3 c)
        {
            Color frame = H("4a3020"), canopy = new Color(0.03f,0.13f,0.33f), purple = new Color(0.6f,0.3f,0.85f);
            SB(c + Vector3.up*0.4f, V(3.2f,0.8f,4.2f), frame);
            VB(c + Vector3.up*0.85f, V(3f,0.12f,4f), canopy);
            VB(c + V(0,0.95f,-0.6f), V(3f,0.1f,2.6f), purple);
            VB(c + V(0,1.05f,1.5f), V(2.4f,0.3f,0.7f), Color.white);
            // i % 2 picks the x side and i < 2 picks the z end, placing posts at (±1.5, ±2). The
            // pillow and drape sit toward +z, which makes +z the head end.
            for (int i=0;i<4;i++) VB(c + V(i%2==0?-1.5f:1.5f, 1.8f, i<2?-2f:2f), V(0.22f,3.6f,0.22f), frame);
            VB(c + V(0,3.7f,0), V(3.3f,0.2f,4.3f), purple);
            VB(c + V(0,3.3f,2.05f), V(3f,0.8f,0.06f), purple);
        }

        // eave strip: parapet slab at y with a row of cap blocks
        void RoofEdgeX(float z, float xa, float xb, float y, Color col, Color cap)
        {
            // Sorting lets callers pass mirrored or reversed ends.
            float lo = Mathf.Min(xa, xb), hi = Mathf.Max(xa, xb);
            // Spans shorter than 0.2 build nothing.
            if (hi - lo < 0.2f) return;
            SBox(V(lo, y, z), V(hi, y+1.1f, z+0.5f), col);
            // Caps start 0.6 in from lo and repeat every 1.6, stopping before hi - 0.3. A span of
            // 30.6..104 gets 46 caps, from 31.2 to 103.2.
            for (float v = lo + 0.6f; v < hi - 0.30f; v += 1.6f) VB(V(v, y+1.35f, z + 0.25f), V(0.7f, 0.5f, 0.56f), cap);
        }

        // ---- corner tower: stained-glass windows, central shaft with a spiral stair,
        // ceiling around the stair opening and a spire on the roof ----
        void BuildTower(int s, Color stone, Color trim, Color roof, Color roof2, Color frame, Color glass, Color warm)
        {
            // The tower spans |x| 104..120 and ox = 112·s is its centre line. The side walls reach
            // 0.6 past each end so they overlap the end walls.
            float x1 = Mathf.Min(104f * s, 120f * s), x2 = Mathf.Max(104f * s, 120f * s), ox = 112f * s;
            // outer end and both sides closed full height; the inner end only above the upper level
            WallZ(120f * s, -8.6f, 8.6f, 0, 34f, 1.2f, stone, trim);
            WallX(-8f, x1 - 0.6f, x2 + 0.6f, 0, 34f, 1.2f, stone, trim);
            WallX(8f, x1 - 0.6f, x2 + 0.6f, 0, 34f, 1.2f, stone, trim);
            WallZ(104f * s, -8.6f, 8.6f, LvR, ResultsWait, 1.2f, stone, trim, -3.6f, 3.6f, 6f);
            for (int i = 0; i < 3; i++)
            {
                // Windows sit at wy = 4, 15 and 26 on the outer end. The two side walls get theirs
                // 3 higher, at 7, 18 and 29.
                float wy = 4f + i * 11f;
                // Windows on walls at fixed x (the WallZ positions) pass false as the first
                // argument; those on walls at fixed z pass true, matching the wall calls.
                Window(false, 120f * s, 1.2f, 0, wy, StandH, 3.2f, frame, glass);
                Window(true, -8f, 1.2f, ox, wy + 3f, StandH, 3.2f, frame, glass);
                Window(true, 8f, 1.2f, ox, wy + 3f, StandH, 3.2f, frame, glass);
            }
            // checkered floor
            Checker(x1 + 0.6f, -7.4f, x2 - 0.6f, 7.4f, 0, 2f, new Color(0.78f,0.72f,0.84f), new Color(0.44f,0.36f,0.58f));
            // central stair shaft with landing bands
            SB(V(ox, 17f, 0), V(6f, 34f, 6f), H("a89cb4"));
            // Six bands at y 2, 7.5, 13, 18.5, 24 and 29.5, each 0.3 wider than the shaft.
            for (int i = 0; i < 6; i++) VB(V(ox, 2f + i * 5.5f, 0), V(6.3f, 0.4f, 6.3f), trim);
            TowerStairs(ox, 0, s, H("b8aec4"), trim);

            // ceiling slabs around the stair opening
            noShadow = true;
            // se and sf are the tower's inner faces, ox ∓ 7.4·s. The three slabs leave z -3..3
            // uncovered from se to ox + 3·s, a 10.4-long opening over the stair.
            float se = ox - 7.4f * s, sf = ox + 7.4f * s;
            SBox(V(Mathf.Min(se, sf), 32.6f, -7.4f), V(Mathf.Max(se, sf), 33f, -3f), roof);
            SBox(V(Mathf.Min(se, sf), 32.6f, 3f), V(Mathf.Max(se, sf), 33f, 7.4f), roof);
            SBox(V(Mathf.Min(ox + 3f*s, sf), 32.6f, -3f), V(Mathf.Max(ox + 3f*s, sf), 33f, 3f), roof);
            noShadow = false;
            Parapet(x1 - 0.6f, -8.6f, x2 + 0.6f, 8.6f, 34f, stone, trim);
            // ---- spire with finial, plus a glowing orb over the shaft ----
            Vector3 ct = V(ox + 6f*s, 34f, 6f);
            VB(ct + Vector3.up*2f, V(3f,4f,3f), roof2);
            VB(ct + Vector3.up*4.6f, V(1.8f,1.6f,1.8f), roof);
            VB(ct + Vector3.up*6f, V(0.6f,1.4f,0.6f), trim); // finial
            SB(V(ox, 33.6f, 0), V(1.2f,1.2f,1.2f), H("4a4458"));
            VB(V(ox, 34.6f, 0), V(1f,0.8f,1f), warm, true);
            Ember(V(ox, 35, 0), H("ffb060"));
        }

        void BuildLibrary(Color stone, Color trim, Color plaster, Color glass, Color frame, Color roof, Color roof2, Color warm)
        {
            // Y1 sets the library's top level: the end and side walls rise to Y1, and the roof
            // slab, checker and parapet sit at Y1 and Y1 + 0.6.
            float Y1 = Gravity;
            Color fl = new Color(0.40f,0.22f,0.12f);
            // Strips every 1.6 from z 27 while below 90 give 40 strips, the last at z 89.4.
            for (float z = 27f; z < 90f; z += 1.6f) VB(V(0, 0.01f, z), V(71f, 0.02f, 1.55f), Jit(new Color(0.32f,0.05f,0.16f), 0.05f));
            Carpet(-3f, 27f, 3f, 89f, 0.03f, new Color(0.10f,0.05f,0.18f), trim);
            // end walls with the rear doorway and the big rear window
            WallX(26f, -36.6f, -30.6f, 0, Y1, 1.2f, stone, trim);
            WallX(26f, 30.6f, 36.6f, 0, Y1, 1.2f, stone, trim);
            WallX(90f, -36.6f, 36.6f, 0, 11f, 1.2f, stone, trim, 0, 6f, 7.5f);
            WallX(90f, -36.6f, 36.6f, 11f, Y1 - 11f, 1.2f, stone, trim);
            // Over the front, only the band above 21.4 is closed, the height of the wing roofs.
            // Below it, the span -30.6..30.6 stays open between the two short corner walls.
            WallX(26f, -30.6f, 30.6f, 21.4f, Y1 - 21.4f, 1.2f, stone, trim);
            Window(true, 90f, 1.2f, 0, 13f, 10f, 7f, frame, new Color(0.12f,0.16f,0.3f));
            for (int side = -1; side <= 1; side += 2)
            {
                // side runs -1 then +1, so wz is -36 and then 36, and every x in the loop is
                // mirrored by side.
                float wz = 36f * side;
                // side walls with a doorway on each floor and two windows
                WallZ(wz, 25.4f, 90.6f, 0, 11f, 1.2f, stone, trim, 58f, 5f, 7.5f);
                WallZ(wz, 25.4f, 90.6f, 11f, Y1 - 11f, 1.2f, stone, trim, 75f, 4f, 6.5f);
                Window(false, wz, 1.2f, 40f, 14f, 3f, 6f, frame, glass);
                Window(false, wz, 1.2f, 60f, 14f, 3f, 6f, frame, glass);
                // landing outside the upper doorway
                noShadow = true;
                // The landing runs from the side wall 5 units outward, over z 72..78, around the
                // upper doorway at z 75.
                SBox(V(Mathf.Min(wz, wz + 5f * side), 10.4f, 72f), V(Mathf.Max(wz, wz + 5f * side), 11f, 78f), fl);
                noShadow = false;
                Rail(false, wz + 5f * side, 72f, 78f, 11f, fl, trim, 74f, 76f);
                // side gallery with a stair up and shelves along the wall
                noShadow = true;
                // The gallery fills |x| 28.4..35.4 along the whole side, at the same 10.4..11
                // level as the wing landings.
                SBox(V(Mathf.Min(35.4f*side, 28.4f*side), 10.4f, 26.6f), V(Mathf.Max(35.4f*side, 28.4f*side), 11f, 89.4f), fl);
                noShadow = false;
                // The stair runs along +z from z 36 and rises 11 over 21.76, reaching the gallery
                // level at z 57.76.
                Stairs(V(25.9f*side, 0, 36f), Vector3.forward, 32, 0.34375f, 0.68f, 5f, new Color(0.40f,0.22f,0.12f), trim);
                // The extra bounds 52 and 58.5 bracket the stair's top at z 57.76.
                Rail(false, 28.4f*side, 33.6f, 82.4f, 11f, fl, trim, 52f, 58.5f);
                VBox(V(Mathf.Min(28.2f*side, 28.6f*side), 10.1f, 33.6f), V(Mathf.Max(28.2f*side, 28.6f*side), 10.45f, 82.4f), trim, false);
                Bookshelf(V(35f*side, 0, 44f), 14f, false, 9.4f, 0.8f, -side);
                Bookshelf(V(35f*side, 0, 74f), 14f, false, 9.4f, 0.8f, -side);
                Bookshelf(V(35f*side, 11, 50f), 14f, false, 8f, 0.8f, -side);
                Bookshelf(V(35f*side, 11, 83.5f), 9f, false, 8f, 0.8f, -side);
                // tall freestanding stacks on the floor
                foreach (float bx in new[] { 7f, 13f, 18.5f }) Bookshelf(V(bx*side, 0, 52f), 22f, false, 7f, 1.2f, 0);
                // lit reading tables
                foreach (float gx in new[] { 32f, 72f })
                {
                    SB(V(12f*side, 0.85f, gx), V(5f,0.14f,2.2f), H("6a4228"));
                    CB(V(12f*side, 0.42f, gx), V(4.6f,0.84f,1.8f), Quaternion.identity);
                    VB(V(12f*side, 1.2f, gx), V(0.18f,0.6f,0.18f), trim);
                    VB(V(12f*side, 1.6f, gx), V(0.6f,0.3f,0.6f), new Color(0.80f,0.72f,0.32f), true);
                    Ember(V(12f*side, 1.7f, gx), new Color(0.85f,0.82f,0.32f));
                }
            }
            // cross walkways between the side galleries
            noShadow = true;
            // The walkways span x -28.4..28.4 and meet the galleries' inner edges at |x| 28.4.
            // Rails are added only on their inner edges, at 33.6, 82.4, 67.5 and 72.5.
            SBox(V(-28.4f, 10.4f, 26.6f), V(28.4f, 11f, 33.6f), fl);
            SBox(V(-28.4f, 10.4f, 82.4f), V(28.4f, 11f, 89.4f), fl);
            SBox(V(-28.4f, 10.4f, 67.5f), V(28.4f, 11f, 72.5f), fl);
            noShadow = false;
            Rail(true, 33.6f, -28.4f, 28.4f, 11f, fl, trim, -2f, 2f);
            Rail(true, 82.4f, -28.4f, 28.4f, 11f, fl, trim);
            Rail(true, 67.5f, -28.4f, 28.4f, 11f, fl, trim, -1.5f, 1.5f);
            Rail(true, 72.5f, -28.4f, 28.4f, 11f, fl, trim);
            Bookshelf(V(-16f, 11f, 89f), 18f, true, 7f, 0.8f, -1);
            Bookshelf(V(16f, 11f, 89f), 18f, true, 7f, 0.8f, -1);

            // pedestal with a spinning book block
            SB(V(0, 0.8f, 78f), V(2f,1.6f,2f), H("6a4228"));
            VB(V(0, 1.65f, 78f), V(2.3f,0.12f,2.3f), trim);
            // The lambda's parameter s is local to it; BuildLibrary has no side sign.
            this.Spinner(V(0, 3.4f, 78f), s => {
                FBox(s, Vector3.zero, V(2.4f,2.4f,2.4f), new Color(0.29f,0.19f,0.12f));
                FBox(s, new Vector3(0.40f,0.3f,1.21f), V(1f,0.9f,0.02f), H("6ab05a"));
                FBox(s, new Vector3(-1.21f,-0.1f,0.3f), V(0.02f,1f,0.9f), H("6ab05a"));
                FBox(s, Vector3.zero, V(3.1f,0.12f,0.12f), H("e0b850"), true);
                FBox(s, Vector3.zero, V(0.12f,0.12f,3.1f), H("e0b850"), true);
            });
            Chandelier(V(0, 18, 46f), 2.6f, Y1);
            Chandelier(V(0, 18, 80f), 2.2f, Y1);
            Candelabra(V(-4f, 0, 28f));
            Candelabra(V(4f, 0, 28f));

            // roof with beams underneath
            noShadow = true;
            SBox(V(-36.6f, Y1, 25.4f), V(36.6f, Y1 + 0.6f, 90.6f), roof);
            noShadow = false;
            // k from -4 to 4 gives nine beams at x -32..32, 8 apart. Each is 63 long, centred at z
            // 58.
            for (int k = -4; k <= 4; k++) VB(V(k * 8f, Y1 - 0.35f, 58f), V(0.6f, 0.7f, 63f), new Color(0.33f,0.30f,0.40f));
            // The checker and parapet sit at Y1 + 0.6, the top of the roof slab.
            Checker(-36f, 26f, 36f, 90f, Y1 + 0.6f, 3f, roof2, new Color(0.78f,0.5f,0.2f));
            Parapet(-36.6f, 25.4f, 36.6f, 90.6f, Y1 + 0.6f, stone, trim);
        }
    }
}
