/*
 * Builds the fixed scenery for four arenas, one method each, by stacking boxes, oriented boxes,
 * leaf shapes and rocks through the Map helpers. Each method puts a central landmark at a fixed
 * point, calls Keep with its centre and a radius, and then fills the ground through Scatter
 * callbacks that get a position p and an index i. Every random value comes from the single
 * System.Random passed in, drawn in a fixed order, so a given seed always yields the same layout.
 * Adding, removing or reordering any draw, including draws inside skipped branches, shifts every
 * placement that follows it.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Builds the central great tree, the arches along the main path, several Scatter layers of
        /// plants, mushrooms and rocks, and reed beds around each lake in mapDef.lakes.
        /// </summary>
        void DecorForest(System.Random r)
        {
            Color barkW = Hex("efe6d4"), gold = Hex("ffd86a"), b = Hex("fff2c0"), green = Hex("7acb52"), teal = Hex("8fe0d0");
            // The landmark sits on the terrain by taking its height from GroundAt at (-58, -15).
            Vector3 c = new Vector3(-58, GroundAt(-58, -15), -15);
            Keep(c.x, c.z, 9);
            float hh = 17;
            // With hh = 17 the trunk box is centred at 8.5 and 17 tall, so it runs from the ground
            // up to c.y + 17, the height the canopy layers below are measured from.
            MapBox(c + new Vector3(0, hh * 0.5f, 0), new Vector3(3.6f, hh, 3.6f), Hex("e8dcc4"), false);
            MapBox(c + new Vector3(0, hh * 0.35f, 0), new Vector3(4.2f, hh * 0.7f, 2.6f), Hex("dccfb4"), false);
            for (int rr = 0; rr < 4; rr++)
            {
                // Four roots point at yaws of 45, 135, 225 and 315 degrees, each pitched by -24
                // degrees, with a flagged vertical strip running up the trunk above each one.
                Vector3 d = Quaternion.Euler(0, 45 + rr * 90, 0) * Vector3.forward;
                MapOBox(c + d * 2.6f + Vector3.up * 0.6f, new Vector3(1.4f, 1.2f, 3.4f), Quaternion.LookRotation(d) * Quaternion.Euler(-24, 0, 0), Hex("d8c8a8"), false);
                MapOBox(c + d * 1.82f + Vector3.up * (hh * 0.45f), new Vector3(0.12f, hh * 0.7f, 0.2f), Quaternion.LookRotation(d), Hex("7ae0ff"), true);
            }
            for (int s = 0; s < 6; s++)
            {
                // Six branches at yaws of 15, 75, ... 315 degrees each get a leaf clump whose
                // colour alternates gold and teal by the parity of s, plus a thin cord and a
                // flagged block hanging below it.
                Vector3 d = Quaternion.Euler(0, s * 60 + 15, 0) * Vector3.forward;
                MapOBox(c + Vector3.up * (hh * 0.82f) + d * 3.4f, new Vector3(1.0f, 1.0f, 6.5f), Quaternion.LookRotation(d) * Quaternion.Euler(-28, 0, 0), Hex("e2d6bc"), false);
                MapLeaf(c + Vector3.up * (hh * 0.92f + 1.4f) + d * 6.4f, new Vector3(5.0f, 2.2f, 5.0f), Jit(r, s % 2 == 0 ? gold : teal, 0.05f), 0.4f);
                MapBox(c + Vector3.up * (hh * 0.92f - 0.2f) + d * 6.6f, new Vector3(0.04f, 1.2f, 0.04f), Hex("c9a24a"), false);
                MapBox(c + Vector3.up * (hh * 0.92f - 0.9f) + d * 6.6f, new Vector3(0.36f, 0.42f, 0.36f), Hex("bff4ff"), true);
            }
            // Four stacked leaf discs form the crown, from 13 wide at hh + 1.6 down to 5.5 wide at
            // hh + 5.6, with a flat 15 by 11 skirt at hh + 0.2.
            MapLeaf(c + Vector3.up * (hh + 1.6f), new Vector3(13, 3, 13), Jit(r, gold, 0.04f), 0.42f);
            MapLeaf(c + Vector3.up * (hh + 3.8f), new Vector3(9.5f, 2.6f, 9.5f), Jit(r, b, 0.04f), 0.4f);
            MapLeaf(c + Vector3.up * (hh + 5.6f), new Vector3(5.5f, 2, 5.5f), Jit(r, gold, 0.04f), 0.38f);
            MapLeaf(c + Vector3.up * (hh + 0.2f), new Vector3(15, 1.4f, 11), Jit(r, Hex("8fe0c0"), 0.04f), 0.44f);
            for (int k = 0; k < 14; k++)
            {
                // A step of 25.7 degrees spreads the 14 small lights over nearly a full turn (the
                // last sits at 334 degrees), and every third light takes the pale blue colour.
                Vector3 d = Quaternion.Euler(0, k * 25.7f, 0) * Vector3.forward;
                MapBox(c + Vector3.up * (hh + 0.4f) + d * Rf(r, 4.5f, 7.0f), new Vector3(0.3f, 0.3f, 0.3f), k % 3 == 0 ? Hex("bff4ff") : Hex("fff0a0"), true);
            }
            MapBox(c + new Vector3(4.2f, 0.3f, (-2)), new Vector3(1.6f, 0.6f, 1.2f), Hex("f2ece0"), false);
            MapBox(c + new Vector3(4.2f, 0.75f, (-2)), new Vector3(0.5f, 0.3f, 0.5f), Hex("8fe0ff"), true);
            // Arches go on main path indices 6, 19, 32 and so on while the index is below
            // mainCount; if mainCount is 6 or less, no arch is placed.
            for (int i = 6; i < mainCount; i += 13)
            {
                PathArch(i, Hex("f4eee2"), Hex("e8c060"), Hex("bff4ff"), r, true);
            }
            Scatter(r, 46, 3.2f, 7f, (p, i) => { float ht = Rf(r, 4.5f, 8f); bool tl = i % 3 == 0; LayeredTree(p, ht, barkW, tl ? teal : gold, tl ? Hex("bff0e0") : green, tl ? Hex("bff4ff") : Hex("fff0a0"), r, 0.55f); }, 0);
            Scatter(r, 40, 4, 7, (p, i) =>
            {
                // Only places outside the central band get these dark trees: a p of (-60, 0) or
                // (10, -60) passes, while (10, 0) returns early. Because the return comes before
                // any Rf call, skipped places draw no random numbers.
                if (Mathf.Abs(p.x) < 52 && p.z > -54) return;
                float ht = Rf(r, 5, 8f);
                MapBox(p + new Vector3(0, 0.6f, 0), new Vector3(0.45f, 1.2f, 0.45f), Hex("5a4030"), false);
                // The four tiers shrink in width from 2.8 to 2.2, 1.6 and 1.0, and each sits ht *
                // 0.2 higher than the one below.
                for (int t = 0; t < 4; t++) { float wd = 2.8f - t * 0.6f; MapLeaf(p + Vector3.up * (1.2f + t * ht * 0.2f), new Vector3(wd, ht * 0.22f, wd), Jit(r, t % 2 == 0 ? Hex("2f6a4a") : Hex("3a7a52"), 0.05f), 0.4f); }
            }, 0);
            Scatter(r, 26, 2, 2.5f, (p, i) =>
            {
                // r.Next(3) returns 0 to 2, so each spot holds one to three mushrooms, and the cap
                // colour alternates by the parity of i.
                int n = 1 + r.Next(3);
                for (int m = 0; m < n; m++)
                {
                    Vector3 pt = p + new Vector3(Rf(r, -0.8f, 0.8f), 0, Rf(r, -0.8f, 0.8f));
                    float h2 = Rf(r, 0.6f, 1.8f);
                    Color c2 = i % 2 == 0 ? Hex("7ad8ff") : Hex("ff8ad0");
                    MapBox(pt + new Vector3(0, h2 * 0.5f, 0), new Vector3(0.22f, h2, 0.22f), Hex("f4eee2"), false);
                    // The cap is 0.75 of the stem height wide, with a smaller flagged top 0.45
                    // wide made brighter by Shade.
                    MapBox(pt + new Vector3(0, h2 + 0.1f, 0), new Vector3(h2 * 0.75f, 0.24f, h2 * 0.75f), c2, true);
                    MapBox(pt + new Vector3(0, h2 + 0.28f, 0), new Vector3(h2 * 0.45f, 0.14f, h2 * 0.45f), Shade(c2, 1.1f), true);
                }
            }, 0);
            Scatter(r, 70, 1.6f, 1, (p, i) =>
            {
                for (int m = 0; m < 5; m++)
                {
                    // Five grass blades are 72 degrees apart, each turned by a further 0 to 30
                    // degrees and tilted 30 degrees outward.
                    Vector3 d = Quaternion.Euler(0, m * 72 + Rf(r, 0f, 30f), 0) * Vector3.forward;
                    MapOBox(p + d * 0.35f + Vector3.up * 0.28f, new Vector3(0.18f, 0.06f, 0.8f), Quaternion.LookRotation(d) * Quaternion.Euler(-30, 0, 0), Jit(r, Hex("4aa83a"), 0.07f), false, 0.3f);
                }
            }, 0);
            Scatter(r, 40, 2, 2, (p, i) => { MapRock(p, Rf(r, 0.5f, 1.3f), r, Hex("6ab04a")); }, 0);
            foreach (PartyMode.MEll e in mapDef.lakes)
            {
                for (int j = 0; j < 40; j++)
                {
                    // The angle runs from 0 to 6.28, roughly one turn, and the radius is 0.2 to
                    // 0.92 of the ellipse's own rx and rz, so every pad lands inside the lake's
                    // outline.
                    float h3 = Rf(r, 0, 6.28f);
                    float rr2 = Rf(r, 0.2f, 0.92f);
                    float x = e.x + Mathf.Cos(h3) * e.rx * rr2, z = e.z + Mathf.Sin(h3) * e.rz * rr2;
                    // Pads within 1.6 of the path are skipped, yet their random draws are already
                    // spent, so the draw count per lake does not depend on the path.
                    if (!NearPath(new Vector3(x, 0, z), 1.6f))
                    {
                        MapOBox(new Vector3(x, -0.48f, z), new Vector3(0.9f, 0.05f, 0.8f), Quaternion.Euler(0, Rf(r, 0f, 90f), 0), Jit(r, Hex("4aa83a"), 0.08f), false);
                        // Flowers go on j = 0, 4, 8 and so on, and only when that pad was placed.
                        if (j % 4 == 0) MapBox(new Vector3(x + 0.1f, -0.38f, z), new Vector3(0.22f, 0.16f, 0.22f), Hex("ffb0e0"), true);
                    }
                }
                for (int i = 0; i < 50; i++)
                {
                    float h4 = Rf(r, 0, 6.28f);
                    // Reeds ring the shoreline: each axis radius is moved by -0.6 to 0.8, so the
                    // ring is a little uneven and mostly slightly outside the water.
                    float x = e.x + Mathf.Cos(h4) * (e.rx + Rf(r, -0.6f, 0.8f)), z = e.z + Mathf.Sin(h4) * (e.rz + Rf(r, -0.6f, 0.8f));
                    if (!NearPath(new Vector3(x, 0, z), 1.6f))
                    {
                        float ht = Rf(r, 0.7f, 1.6f);
                        // The stalk is centred at -0.4 + ht / 2, so its foot always sits at y =
                        // -0.4 whatever its height, and every third reed gets a brown head near
                        // its top.
                        MapLeaf(new Vector3(x, -0.4f + ht * 0.5f, z), new Vector3(0.07f, ht, 0.07f), Jit(r, Hex("6f9a3e"), 0.06f), 0.35f);
                        if (i % 3 == 0) MapLeaf(new Vector3(x, -0.4f + ht - 0.15f, z), new Vector3(0.13f, 0.3f, 0.13f), Hex("6b4a2a"), 0.4f);
                    }
                }
            }
            MapRock(new Vector3(-35, 0, -23), 1.4f, r, Hex("6ab04a"));
            MapRock(new Vector3(-36, 0, -12), 1.1f, r, Hex("6ab04a"));
            // This Keep comes after all the Scatter calls and the two fixed rocks.
            Keep(-32, -18, 5);
        }
        /// <summary>
        /// Builds a marble shrine at (0, 0, -18), up to four corner pavilions, ruined columns, gold
        /// trees, banners, a cloud layer beneath the ground and a ring of floating islands.
        /// </summary>
        void DecorSky(System.Random r)
        {
            Color marble = Hex("f6f0e4"), marbleD = Hex("e2d8c6"), gold = Hex("e8c060");
            Vector3 ct = new Vector3(0, 0, -18);
            Keep(ct.x, ct.z, 4.5f);
            MapBox(ct + new Vector3(0, 0.25f, 0), new Vector3(5.6f, 0.5f, 5.6f), marbleD, false);
            MapBox(ct + new Vector3(0, 0.6f, 0), new Vector3(4.2f, 0.3f, 4.2f), gold, false);
            for (int rr = 0; rr < 8; rr++)
            {
                // Eight columns stand 45 degrees apart on a 2.4 radius around the flagged crystal;
                // the crystal is turned 45 degrees and the cube above it is tipped onto a corner.
                Vector3 d = Quaternion.Euler(0, rr * 45, 0) * Vector3.forward;
                MapBox(ct + d * 2.4f + Vector3.up * 1.4f, new Vector3(0.4f, 2.2f, 0.4f), marble, false);
                MapBox(ct + d * 2.4f + Vector3.up * 2.6f, new Vector3(0.56f, 0.2f, 0.56f), gold, false);
            }
            MapOBox(ct + Vector3.up * 3.4f, new Vector3(1.3f, 3.0f, 1.3f), Quaternion.Euler(0, 45, 0), Hex("bfe8ff"), true);
            MapOBox(ct + Vector3.up * 5.3f, new Vector3(0.8f, 0.8f, 0.8f), Quaternion.Euler(45, 45, 0), Hex("ffffff"), true);
            Vector3[] corners = new Vector3[] { new Vector3(-31, 0, 14), new Vector3(31, 0, 14), new Vector3(-54, 0, -20), new Vector3(56, 0, -14) };
            foreach (Vector3 cc in corners)
            {
                Vector3 pos = new Vector3(cc.x, GroundAt(cc.x, cc.z), cc.z);
                // Each corner candidate is dropped if it lies within 3.2 of the path or if
                // Occludes reports a clash within 5, so between zero and four pavilions appear.
                if (NearPath(pos, 3.2f) || Occludes(pos.x, pos.z, 5f)) continue;
                Keep(pos.x, pos.z, 3.5f);
                MapBox(pos + Vector3.up * 0.2f, new Vector3(4.4f, 0.4f, 4.4f), marbleD, false);
                for (int k = 0; k < 4; k++)
                {
                    // k = 0..3 gives pillar offsets (-1.7, -1.7), (-1.7, 1.7), (1.7, -1.7) and
                    // (1.7, 1.7); each pillar spans 0.4 to 3.4 above the 0.4-high base, up to the
                    // roof slab at 3.5.
                    float cx = k < 2 ? -1.7f : 1.7f, cz = (k & 1) == 0 ? -1.7f : 1.7f;
                    MapBox(pos + new Vector3(cx, 1.9f, cz), new Vector3(0.4f, 3, 0.4f), marble, false);
                }
                MapBox(pos + Vector3.up * 3.5f, new Vector3(4.4f, 0.3f, 4.4f), gold, false);
                MapBox(pos + Vector3.up * 4, new Vector3(3.4f, 0.7f, 3.4f), Hex("f4f0e6"), false);
                MapBox(pos + Vector3.up * 4.6f, new Vector3(2.2f, 0.6f, 2.2f), gold, false);
                MapBox(pos + Vector3.up * 5.1f, new Vector3(0.4f, 0.5f, 0.4f), Hex("bfe8ff"), true);
            }
            Scatter(r, 28, 3, 5, (p, i) =>
            {
                // Every third column (i % 3 == 0) is half height; a draw of 4 becomes 2, and in
                // place of a capital it gets a block on its side, rotated 90 degrees about z,
                // beside it.
                float hg = Rf(r, 2.5f, 5f) * (i % 3 == 0 ? 0.5f : 1f);
                MapBox(p + new Vector3(0, 0.2f, 0), new Vector3(1.2f, 0.4f, 1.2f), marbleD, false);
                MapBox(p + new Vector3(0, 0.4f + hg * 0.5f, 0), new Vector3(0.7f, hg, 0.7f), marble, false);
                // Four thin ribs sit at the corners, ±0.36 on x and z, matching the shaft's
                // height.
                for (int j = 0; j < 4; j++) MapBox(p + new Vector3(j < 2 ? -0.36f : 0.36f, 0.4f + hg * 0.5f, (j & 1) == 0 ? -0.36f : 0.36f), new Vector3(0.08f, hg, 0.08f), marbleD, false);
                if (i % 3 != 0)
                {
                    MapBox(p + new Vector3(0, 0.5f + hg, 0), new Vector3(1.0f, 0.2f, 1.0f), gold, false);
                    MapBox(p + new Vector3(0, 0.72f + hg, 0), new Vector3(1.2f, 0.26f, 1.2f), marble, false);
                }
                else MapOBox(p + new Vector3(0.9f, 0.3f, 0.4f), new Vector3(0.7f, 1.4f, 0.7f), Quaternion.Euler(0, 20, 90), marble, false);
            }, 0);
            Scatter(r, 30, 3, 6, (p, i) => { LayeredTree(p, Rf(r, 3.5f, 6f), Hex("f2ece0"), Hex("ffd86a"), Hex("fff2c0"), Hex("fff0a0"), r, 0.4f); }, 0);
            Scatter(r, 12, 2.5f, 4, (p, i) =>
            {
                MapBox(p + new Vector3(0, 1.8f, 0), new Vector3(0.12f, 3.6f, 0.12f), gold, false);
                // Each banner hangs 0.45 to the side of its 3.6-tall pole and alternates blue and
                // white by index.
                MapLeaf(p + new Vector3(0.45f, 3, 0), new Vector3(0.8f, 1.2f, 0.05f), i % 2 == 0 ? Hex("4aa8ff") : Hex("f4f0e6"), 0.2f);
            }, 0);
            for (int i = 0; i < 46; i++)
            {
                // Clouds fill an ellipse around z = -16 whose z extent is 0.8 of its x extent, at
                // 20 to 80 out and 8 to 26 units below ground level.
                float a = Rf(r, 0, 6.28f), rr2 = Rf(r, 20f, 80f);
                Vector3 ctr = new Vector3(Mathf.Cos(a) * rr2, Rf(r, -26f, -8f), (-16) + Mathf.Sin(a) * rr2 * 0.8f);
                float bw = Rf(r, 5f, 11f);
                MapBox(ctr, new Vector3(bw, 1.4f, bw * 0.7f), Hex("ffffff"), false);
                MapBox(ctr + new Vector3(bw * 0.2f, 0.9f, 0), new Vector3(bw * 0.55f, 1.1f, bw * 0.45f), Hex("f4f8ff"), false);
                MapBox(ctr + new Vector3(-bw * 0.25f, 0.6f, bw * 0.1f), new Vector3(bw * 0.4f, 0.9f, bw * 0.4f), Hex("eef4ff"), false);
            }
            for (int i = 0; i < 10; i++)
            {
                // The ten islands are evenly spaced at i / 10 of a turn, 74 to 96 out on the same
                // 0.8-squashed ellipse.
                float a = i / 10.0f * 6.28f, rr2 = Rf(r, 74f, 96f);
                Vector3 ctr = new Vector3(Mathf.Cos(a) * rr2, Rf(r, -8f, 6f), (-16) + Mathf.Sin(a) * rr2 * 0.8f);
                float w = Rf(r, 4f, 8f);
                // Each island is four layers stepping down 0.9 each, with widths of w times 1,
                // 0.78, 0.56 and 0.34; only the top layer is green. Even-numbered islands also
                // carry a column with a gold cap.
                for (int j = 0; j < 4; j++) MapBox(ctr + Vector3.down * j * 0.9f, new Vector3(w * (1 - j * 0.22f), 0.9f, w * (1 - j * 0.22f)), j == 0 ? Hex("8ad86a") : Hex("a89880"), false);
                if (i % 2 == 0) { MapBox(ctr + Vector3.up * 2.2f, new Vector3(0.7f, 3.6f, 0.7f), marble, false); MapBox(ctr + Vector3.up * 4.1f, new Vector3(1.0f, 0.3f, 1.0f), gold, false); }
            }
        }
        /// <summary>
        /// Builds a stone lodge with a pitched roof at the centre, snow-laden pines, a mix of
        /// spires, slabs and rocks, snow mounds, and a row of ice posts near (-20, -4.6).
        /// </summary>
        void DecorIce(System.Random r)
        {
            Vector3 ct = new Vector3(0, GroundAt(0, -22.0f), -16.5f);
            Keep(ct.x, ct.z, 4);
            Color iceL = Hex("8a9aac"), iceD = Hex("6a7a8c");
            MapBox(ct + new Vector3(0, 0.3f, 0), new Vector3(7f, 0.6f, 4.4f), iceD, false);
            MapBox(ct + new Vector3(0, 2.2f, 0.4f), new Vector3(6f, 3.4f, 3.2f), iceL, false);
            MapBox(ct + new Vector3(0, 4.2f, 0.4f), new Vector3(6.6f, 0.5f, 3.8f), iceD, false);
            // The two roof slabs tilt 24 degrees in opposite directions about z and meet over the
            // ridge beam at 5.6.
            MapOBox(ct + new Vector3(-1.6f, 5.0f, 0.4f), new Vector3(3.6f, 0.4f, 4.0f), Quaternion.Euler(0, 0, 24), iceL, false);
            MapOBox(ct + new Vector3(1.6f, 5.0f, 0.4f), new Vector3(3.6f, 0.4f, 4.0f), Quaternion.Euler(0, 0, -24), iceL, false);
            // The flagged panel sits at z -1.22, just beyond the wall's front face at 0.4 - 1.6 =
            // -1.2.
            MapBox(ct + new Vector3(0, 1.6f, -1.22f), new Vector3(1.6f, 2.4f, 0.1f), Hex("8fe0ff"), true);
            for (int sgn = -1; sgn <= 1; sgn += 2) { MapBox(ct + new Vector3(sgn * 2.4f, 1.9f, -1.5f), new Vector3(0.5f, 3.2f, 0.5f), Hex("d8ecf8"), false); MapBox(ct + new Vector3(sgn * 2.4f, 3.6f, -1.5f), new Vector3(0.7f, 0.25f, 0.7f), Hex("ffffff"), false); }
            MapBox(ct + new Vector3(0, 5.6f, 0.4f), new Vector3(6.4f, 0.3f, 0.6f), Hex("ffffff"), false);
            Scatter(r, 70, 3, 7, (p, i) =>
            {
                float hg = Rf(r, 3.5f, 7f);
                MapBox(p + new Vector3(0, 0.6f, 0), new Vector3(0.4f, 1.2f, 0.4f), Hex("5a4434"), false);
                float wb = Rf(r, 2.2f, 2.9f);
                for (int t = 0; t < 4; t++)
                {
                    // With wb = 2.5, tier widths are 2.5, 1.95, 1.4 and 0.85, each tier rises hg *
                    // 0.22 above the last, and a thin white slab sits hg * 0.13 above each tier's
                    // base.
                    float pw = 1.1f + t * hg * 0.22f;
                    float wd = wb * (1f - t * 0.22f);
                    MapLeaf(p + Vector3.up * pw, new Vector3(wd, hg * 0.24f, wd), t % 2 == 0 ? Hex("2f5a4c") : Hex("3a6a5a"), 0.42f);
                    MapBox(p + Vector3.up * (pw + hg * 0.13f), new Vector3(wd * 0.92f, 0.14f, wd * 0.92f), Hex("ffffff"), false);
                }
                MapBox(p + Vector3.up * (1.2f + hg * 0.92f), new Vector3(0.3f, 0.5f, 0.3f), Hex("ffffff"), false);
            }, 0);
            Scatter(r, 40, 2, 3, (p, i) =>
            {
                // The index picks one of three props in turn: a spire when i % 3 == 0, a base with
                // a tilted upright slab when it is 1, and a white rock when it is 2.
                if (i % 3 == 0)
                {
                    float hg = Rf(r, 1.2f, 3);
                    float wd = hg * 0.38f, yy = p.y;
                    // The three spire segments are each hg / 3 tall and stacked by advancing yy;
                    // width drops by 0.62 per segment, and only the top segment (t == 2) is
                    // flagged.
                    for (int t = 0; t < 3; t++) { MapOBox(new Vector3(p.x, yy + hg / 6f, p.z), new Vector3(wd, hg / 3f, wd), Quaternion.Euler(0, 45, 0), t % 2 == 0 ? Hex("bfe8ff") : Hex("8fd0f4"), t == 2); yy += hg / 3f; wd *= 0.62f; }
                }
                else if (i % 3 == 1)
                {
                    MapBox(p + new Vector3(0, 0.15f, 0), new Vector3(1.1f, 0.3f, 0.6f), Hex("6a7a8c"), false);
                    MapOBox(p + new Vector3(0, 0.75f, 0), new Vector3(0.8f, 1.1f, 0.2f), Quaternion.Euler(Rf(r, -8f, 8f), 0, Rf(r, -6f, 6f)), Hex("9aaab8"), false);
                    MapBox(p + new Vector3(0, 1.36f, 0), new Vector3(0.84f, 0.1f, 0.26f), Hex("ffffff"), false);
                }
                else MapRock(p, Rf(r, 0.6f, 1.4f), r, Hex("ffffff"));
            }, 0);
            Scatter(r, 50, 1.6f, 1, (p, i) =>
            {
                MapBox(p + new Vector3(0, 0.2f, 0), new Vector3(Rf(r, 1f, 2f), 0.4f, Rf(r, 0.8f, 1.6f)), Hex("ffffff"), false);
                MapBox(p + new Vector3(0.2f, 0.45f, 0), new Vector3(0.7f, 0.3f, 0.6f), Hex("f4faff"), false);
            }, 0);
            Vector3 f = new Vector3(-20, 0, -4.6f);
            for (int i = 0; i < 9; i++)
            {
                float ic = Rf(r, 3.5f, 5f);
                // Nine posts run from x = -22.4 to -17.6 in 0.6 steps, each centred at half its
                // 3.5 to 5 height so its foot is at y = 0; every third post is flagged.
                MapBox(new Vector3(f.x - 2.4f + i * 0.6f, ic * 0.5f, f.z + Rf(r, -0.2f, 0.2f)), new Vector3(0.55f, ic, 0.5f), i % 2 == 0 ? Hex("bfe8ff") : Hex("dff4ff"), i % 3 == 0);
            }
            Keep(f.x, f.z, 3);
        }
        /// <summary>
        /// Builds a glowing crystal on a dark plinth at (-24.5, 1, -18.5), then stacked spires,
        /// bare trees, crystal clusters, rocks, broken walls and stones along the first river.
        /// </summary>
        void DecorRift(System.Random r)
        {
            Vector3 ct = new Vector3(-24.5f, 1f, -18.5f);
            MapBox(ct + new Vector3(0, 0.15f, 0), new Vector3(2.4f, 0.3f, 2.4f), Hex("2a1e40"), false);
            MapOBox(ct + new Vector3(0, 1.4f, 0), new Vector3(0.8f, 2.2f, 0.8f), Quaternion.Euler(0, 45, 8), Hex("a64aff"), true);
            MapOBox(ct + new Vector3(0, 2.8f, 0), new Vector3(0.45f, 0.8f, 0.45f), Quaternion.Euler(0, 20, -10), Hex("e0a0ff"), true);
            Keep(ct.x, ct.z, 2);
            Scatter(r, 16, 3.4f, 8, (p, i) =>
            {
                float w = 1.6f;
                float y = p.y;
                // The layer count is Rf(5, 10) / 0.8 rounded, about 6 to 12; each layer is 0.8
                // higher, 0.88 times as wide, twisted 9 degrees more and swayed by sin(n * 0.5) *
                // 0.3 on x.
                for (int k = UnityEngine.Mathf.RoundToInt(Rf(r, 5f, 10f) / 0.8f), n = 0; n < k; n++)
                {
                    MapOBox(new Vector3(p.x + Mathf.Sin(n * 0.5f) * 0.3f, y + 0.4f, p.z), new Vector3(w, 0.82f, w), Quaternion.Euler(0f, n * 9f, 0f), n % 2 == 0 ? Hex("5a4a80") : Hex("4a3c6c"), false);
                    y += 0.8f;
                    w *= 0.88f;
                }
                // The flagged tip uses the y left after the last layer, so it always caps the
                // stack whatever its height.
                MapOBox(new Vector3(p.x, y + 0.4f, p.z), new Vector3(0.36f, 0.8f, 0.36f), Quaternion.Euler(0, 45, 0), Hex("d080ff"), true);
            }, 0);
            Scatter(r, 44, 3, 6, (p, i) =>
            {
                float hh = Rf(r, 3f, 6f);
                Color t = Hex("4a3a58");
                // The trunk is hh * 0.9 tall and centred at hh * 0.45, so its base stays at ground
                // level; three branches at random headings leave it at 55 to 85 percent of hh.
                MapOBox(p + Vector3.up * hh * 0.45f, new Vector3(0.5f, hh * 0.9f, 0.5f), Quaternion.Euler(0f, Rf(r, 0f, 90f), Rf(r, -6f, 6f)), t, false);
                for (int j = 0; j < 3; j++)
                {
                    Vector3 d = Quaternion.Euler(0, Rf(r, 0, 360f), 0) * Vector3.forward;
                    MapOBox(p + Vector3.up * hh * Rf(r, 0.55f, 0.85f) + d * 0.6f, new Vector3(0.22f, 0.22f, 1.4f), Quaternion.LookRotation(d) * Quaternion.Euler(-30, 0, 0), t, false);
                }
                // The glowing strip sits at z 0.26, just past the 0.5-wide trunk's face at 0.25,
                // and even-numbered trees also get a flagged knot at the top.
                MapBox(p + new Vector3(0, hh * 0.5f, 0.26f), new Vector3(0.07f, hh * 0.5f, 0.04f), Hex("c06aff"), true);
                if (i % 2 == 0) MapBox(p + new Vector3(0, hh * 0.95f, 0), new Vector3(0.3f, 0.3f, 0.3f), Hex("e0a0ff"), true);
            }, 0);
            Scatter(r, 40, 2, 2.5f, (p, i) =>
            {
                // Two to four flagged shards, alternating two purples by m, tilt up to 25 degrees
                // on x and z.
                int n = 2 + r.Next(3);
                for (int m = 0; m < n; m++) MapOBox(p + new Vector3(Rf(r, -0.6f, 0.6f), Rf(r, 0.3f, 0.9f), Rf(r, -0.6f, 0.6f)), new Vector3(0.3f, Rf(r, 0.8f, 2f), 0.3f), Quaternion.Euler(Rf(r, -25f, 25f), Rf(r, 0, 90f), Rf(r, -25f, 25f)), m % 2 == 0 ? Hex("b04dff") : Hex("7a2fd0"), true);
            }, 0);
            Scatter(r, 30, 2, 2, (p, i) => { MapRock(p, Rf(r, 0.6f, 1.4f), r, Hex("5a3a7a")); }, 0);
            Scatter(r, 10, 3, 3, (p, i) =>
            {
                Quaternion dslant = Quaternion.Euler(0f, Rf(r, 0f, 180f), 0f);
                // All four blocks share one random yaw: offsets run -1.3, -0.4, 0.5, 1.4 along the
                // turned x axis, and odd blocks are 0.6 taller.
                for (int j = 0; j < 4; j++) MapOBox(p + dslant * new Vector3(j * 0.9f - 1.3f, 0.5f + (j % 2) * 0.3f, 0), new Vector3(0.9f, 1 + (j % 2) * 0.6f, 0.5f), dslant, j % 2 == 0 ? Hex("6a5a84") : Hex("5a4a72"), false);
            }, 0);
            // This needs mapDef.rivers to hold at least one river with two or more points, because
            // r.Next(riv.p.Length - 1) gives a segment index from 0 to Length - 2, so seg + 1
            // stays in range.
            PartyMode.MRiver riv = mapDef.rivers[0];
            for (int i = 0; i < 16; i++)
            {
                int seg = r.Next(riv.p.Length - 1);
                Vector2 pp = Vector2.Lerp(riv.p[seg], riv.p[seg + 1], Rf(r, 0f, 1f));
                // Stones within 3 of the path are skipped after their position draws, so fewer
                // than 16 may appear; the rest sit at y -4 to 1.5, many of them below the surface.
                if (NearPath(new Vector3(pp.x, 0, pp.y), 3)) continue;
                Vector3 pos = new Vector3(pp.x, Rf(r, -4f, 1.5f), pp.y);
                float s = Rf(r, 0.6f, 1.6f);
                MapOBox(pos, new Vector3(s, s * 0.7f, s), Quaternion.Euler(Rf(r, 0f, 30f), Rf(r, 0f, 90f), Rf(r, 0f, 30f)), Hex("5a4870"), false);
                // The flagged cube under each stone is 0.4 of its size and sits half a size below
                // its centre.
                MapBox(pos + Vector3.down * s * 0.5f, new Vector3(s * 0.4f, s * 0.4f, s * 0.4f), Hex("c06aff"), true);
            }
        }
    }
}
