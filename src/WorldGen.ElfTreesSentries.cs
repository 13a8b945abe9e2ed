/*
 * Builds the Verdant Expanse giant city trees and the sentry lamps that guard its plazas, bridges,
 * stairs, gates and roads, and keeps the spatial records that let later placements avoid what is
 * already built. Every piece is placed with Cube; solid footprints go into a 2-unit boolean grid
 * (ElfSolidMark/ElfSolidFree), and trees go into 16-unit buckets of discs
 * (ElfTreeAdd/ElfTreeFree). The ElfNote* calls record roads, doors and plazas, which ElfSentryPass
 * reads later. When it runs it clears the sentry list and places sentries only where ElfSentryOk
 * accepts the spot, so the notes must already hold the city's structures.
 */
using UnityEngine;

namespace SelvaNex
{
public partial class WorldGen
{
        /// <summary>
        /// Builds one giant tree: a base slab with turrets, a five-segment tapering core of crossed
        /// boxes, a plateau with four arm piers, a leaf crown, then chains and lanterns. All shape
        /// variation comes from bits of h, so the same h rebuilds the same tree. cb is the canopy
        /// base height, and clear limits how far things may hang below it.
        /// </summary>
        void ElfCityGiant(float x, float g, float z, float R, float cb, float clear, float twCap, int h)
        {
            elfGiantBusy = true;
            float stemTop = cb - g;
            float tw = Mathf.Min(ElfGiantTw(stemTop, R), twCap);           // trunk half-thickness
            float lr = tw * 0.5f;           // lobe radius
            // Turn offset from h; for example h = 1000 gives 1000 % 628 = 372, so r = 3.72
            // radians.
            float r = (h % 628) * 0.01f;    // 0..6.28
            // Bit 3 of h picks between the darker castle colours and the standard bark colours.
            bool castle = (h >> 3 & 1) == 0;
            UnityEngine.Color bark = castle ? C("43382e") : EBark;
            UnityEngine.Color barkD = castle ? C("2e211b") : EBarkD;
            UnityEngine.Color gold = castle ? C("f7c948") : C("8a6a2a");
            UnityEngine.Color neon = C("7fe6ff");
            int fi = (h >> 11) % 100;
            // fi runs 0..99, so the five leaf palettes are picked with weights 30, 25, 17, 14 and
            // 14 percent.
            string[] pal = ElfGiantLeaves[fi < 30 ? 0 : fi < 55 ? 1 : fi < 72 ? 2 : fi < 86 ? 3 : 4];
            Color c1 = C(pal[0]), c2 = C(pal[1]), c3 = C(pal[2]), c4 = C(pal[3]);

            // marble base slab + small castle turrets at the core's corners
            Cube(x, g, z, tw * 1.25f, V, tw * 1.25f, barkD, true);
            // Five turrets 72 degrees apart (0.4π each), starting from r; only the even ones (0,
            // 2, 4) get a gold cap.
            for (int t = 0; t < 5; t++)
            {
                float a = r + t * Mathf.PI * 0.4f;
                float tx = Mathf.Cos(a), tz = Mathf.Sin(a);
                Cube(x + tx * lr * 1.05f, g - 0.3f, z + tz * lr * 1.05f, lr * 0.8f, V, lr * 0.8f, barkD, true);
                Cube(x + tx * lr * 1.6f, g - 0.2f, z + tz * lr * 1.6f, lr * 0.45f, 1.3f, lr * 0.45f, bark);
                if ((t & 1) == 0) Cube(x + tx * lr * 1.05f, g + 2.25f, z + tz * lr * 1.05f, lr * 0.85f, 0.15f, lr * 0.85f, gold);
            }

            // ornate marble core + gold neon bands
            float seg = stemTop / 5f;
            // Keeps the drift of the last core segment, so the plateau is centred on the top of
            // the trunk and not on its base.
            float cdx = 0f, cdz = 0f;
            for (int m = 0; m < 5; m++)
            {
                // f goes 0..1 over the five segments, narrowing the core from lr to 0.62·lr.
                float f = m / 4f;
                float rr = lr * Mathf.Lerp(1f, 0.62f, f);
                // Sideways drift grows with f, so segment 0 sits exactly on (x, z) and the upper
                // ones lean slightly.
                float ox = Mathf.Sin(m * 0.9f + r) * 0.45f * f;
                float oz = Mathf.Cos(m * 0.7f + r) * 0.4f * f;
                float y = g + m * seg;
                Cube(x + ox, y, z + oz, 2f * rr, seg + 0.1f, 1.45f * rr, (m & 1) == 0 ? bark : barkD, true);
                Cube(x + ox, y, z + oz, 1.45f * rr, seg + 0.1f, 2f * rr, (m & 1) == 0 ? barkD : bark, true);
                if (m < 2)
                {
                    Cube(x + ox + rr, y + 0.6f, z + oz, 0.16f, seg * 0.8f, 0.4f, neon, false, true, true);
                    Cube(x + ox, y + 0.9f, z + oz - rr, 0.4f, seg * 0.75f, 0.16f, neon, false, true, true);
                }
                // Gold bands on the second and fourth segments only, a little wider (+0.12) than
                // the core so they stand out.
                if (m == 1 || m == 3)
                    Cube(x + ox, y + seg * 0.4f, z + oz, 2f * rr + 0.12f, 0.5f, 0.8f * rr, gold);
                cdx = ox; cdz = oz;
            }

            // grand canopy: gold marble plateau under a 4-lobe crown
            float PR = lr * 0.62f;
            // PR = 0.62·lr is the radius of the top core segment (f = 1), so the plateau matches
            // the trunk it sits on.
            Cube(x + cdx, cb - 0.5f, z + cdz, PR * 1.8f, 2.4f, PR * 1.8f, bark);
            // Pier height below the canopy, kept in 2.5..6.5; for example clear = 5 gives 3.5, and
            // clear = 10 is held at 6.5.
            float impt = Mathf.Clamp(clear - 1.5f, 2.5f, 6.5f);      // bridge deck height above the wall walk
            float arm = R * 0.27f, barW = Mathf.Max(1.1f, tw * 0.26f);
            for (int b = 0; b < 4; b++)
            {
                // b = 0..3 points along +x, +z, −x and −z; xw makes each pier long on its own axis
                // and thin across it.
                float ex = b == 0 ? 1 : b == 2 ? -1 : 0, ez = b == 1 ? 1 : b == 3 ? -1 : 0;
                bool xw = ex != 0f;                      // springer runs along its own axis
                float px = x + ex * (PR * 0.8f + arm * 0.5f), pz = z + ez * (PR * 0.8f + arm * 0.5f);
                // piers to the battlement cap
                Cube(px, cb - impt, pz, xw ? arm + 0.6f : barW, impt * 0.5f, xw ? barW : arm + 0.6f, bark);
                Cube(x + ex * (PR * 0.8f + arm * 1.5f), cb - impt * 0.6f, z + ez * (PR * 0.8f + arm * 1.5f), xw ? arm + 0.6f : barW * 0.85f, impt * 0.6f + 0.6f, xw ? barW * 0.85f : arm + 0.6f, barkD);
            }
            // two rising crescent tiers (gold marble + gold bands, ascending to the bird roost)
            for (int c = 0; c < 4; c++)
            {
                // Four diagonals (45° plus multiples of 90°); the outer ring (o = 1) is 1.3
                // further out, 1.2 higher and a little smaller.
                float a = 0.785398f + c * Mathf.PI * 0.5f;      // diagonals
                for (int o = 0; o < 2; o++)
                {
                    float rad = PR + 0.6f + o * 1.3f;
                    float s = 1.5f - o * 0.2f;
                    Cube(x + Mathf.Cos(a) * rad, cb - 2.4f + o * 1.2f, z + Mathf.Sin(a) * rad, s, 2.4f, s,
                         o == 0 ? bark : barkD);
                }
            }

            // crown canopy: stacked leaf layers under a cap
            ElfGiantLayer(x, cb, z, R * 0.86f, 1.6f, Sw(Color.Lerp(c1, Color.black, 0.15f), 0.08f), true);
            ElfGiantLayer(x, cb + 1.2f, z, R, 3.0f, Sw(c2, 0.1f), true);
            ElfGiantLayer(x, cb + 3.8f, z, R * 0.8f, 2.8f, Sw(c1, 0.12f), true);
            ElfGiantLayer(x, cb + 6.2f, z, R * 0.56f, 2.4f, Sw(c3, 0.14f), false);
            Cube(x + Mathf.Cos(r) * R * 0.08f, cb + 8.2f, z + Mathf.Sin(r) * R * 0.08f, R * 0.5f, 1.8f, R * 0.5f, Sw(c4, 0.16f));
            // Eight leaf blocks 45 degrees apart at 0.74·R; their heights step over three levels
            // (t % 3) and their colours alternate.
            for (int t = 0; t < 8; t++)     // far side arm hops closing the ring around the leaves
            {
                float a = r * 0.5f + t * Mathf.PI * 0.25f;
                float ln = R * 0.3f;
                Cube(x + Mathf.Cos(a) * R * 0.74f, cb - 1.2f + (t % 3) * 0.8f, z + Mathf.Sin(a) * R * 0.74f,
                     ln, 3.4f, ln, Sw((t & 1) == 0 ? c1 : c3, 0.15f));
            }

            // 4 bronze pendant chains to high lanterns at the top tier
            Color bronze = Sw(C("6a5022"), 0.7f);
            for (int c = 0; c < 4; c++)
            {
                float a = r + 0.785398f + c * Mathf.PI * 0.5f + SeaFloorY;
                // Chain length is 3..8 from three bits of h, capped by clear − 2.5 and then held
                // in 1..9; for example clear = 6 limits every chain to 3.5.
                float cl = Mathf.Clamp(Mathf.Min(3f + ((h >> (c * 3)) % 6), clear - 2.5f), 1f, 9f);
                Cube(x + Mathf.Cos(a) * R * 0.83f, cb - 1.2f - cl, z + Mathf.Sin(a) * R * 0.83f, 0.22f, cl, 0.22f, bronze);
            }

            // perched wind lanterns
            {
                // Larger crowns get more lanterns: 7 when R > 26, 5 when R > 18, otherwise 4.
                int n = (R > 26f ? 7 : R > 18f ? 5 : 4);
                for (int lp = 0; lp < n; lp++)
                {
                    // four on the diagonals, then up to three more on an inner ring
                    float a, rad;
                    if (lp < 4)
                    {
                        a = 0.785398f + lp * Mathf.PI * 0.5f + ((h >> lp) & 7) * 0.05f;
                        // With bits giving 0..4, the radius ranges over 0.42..0.70·R, but it is
                        // never closer than PR + 4 to the trunk; for example R = 20, PR = 3 and
                        // step 0 give max(8.4, 7) = 8.4.
                        rad = Mathf.Max(R * (0.42f + ((h >> (lp + 2)) % 5) * 0.07f), PR + 4f);
                    }
                    else
                    {
                        // Extra lanterns sit 120 degrees apart, starting at 22.5°, on a 0.30·R
                        // ring with the same minimum distance from the trunk.
                        a = 0.3926991f + (lp - 4) * Mathf.PI * 2f / 3f;
                        rad = Mathf.Max(R * 0.30f, PR + 4f);
                    }
                    float lx = x + Mathf.Cos(a) * rad, lz = z + Mathf.Sin(a) * rad;
                    // Lantern drop is 1.2..4.8 from h, limited by clear − 3.8 and held in
                    // 0.4..5.5.
                    float ls = Mathf.Clamp(Mathf.Min(1.2f + ((h >> (lp * 2)) % 5) * 0.9f, clear - 3.8f), 0.4f, 5.5f);
                    ElfGiantLamp(lx, cb, lz, ls, (lp + h) % 3 == 0);
                    float gg = Ground(lx, lz);
                    // A ground glow pool of radius 5.5 is added only where the ground under the
                    // lantern is above 102 and no solid lies within 2.5.
                    if (gg > 102f && ElfSolidFree(lx, lz, 2.5f))
                        elfGlowPools.Add(new UnityEngine.Vector4(lx, gg, lz, 5.5f));
                }
            }

            // hanging cord lanterns under the canopy rim
            Color cord = C("9fe6d6");
            Color glow = C("ffd98a");
            for (int hl = 0; hl < 4; hl++)
            {
                float a = r + hl * Mathf.PI * 0.5f + 0.6f;
                // Odd cords hang further out (0.70·R) than even ones (0.55·R).
                float rad = R * (0.55f + (hl & 1) * 0.15f);
                float hx = x + Mathf.Cos(a) * rad, hz = z + Mathf.Sin(a) * rad;
                float drop = Mathf.Clamp(Mathf.Min(1.5f + ((h >> (hl + 5)) % 4), clear - V), 0.5f, 5f);
                Cube(hx, cb - drop, hz, 0.12f, drop + 0.2f, 0.12f, cord, false, true);
                Cube(hx, cb - drop - 0.8f, hz, 0.8f, 0.8f, 0.8f, glow, false, true);
            }

            // Reserves the trunk square ±tw around (x, z) through ElfKeepRect before registering
            // the tree with ElfGiantAdd.
            ElfKeepRect(x - tw, z - tw, x + tw, z + tw);
            ElfGiantAdd(x, z, R, cb);
            elfGiantBusy = false;
        }

        void ElfSolidMark(UnityEngine.Vector3 min, UnityEngine.Vector3 max)
        {
            // Boxes shorter than 0.45 are left out of the grid, so flat pads and decals do not
            // block placement.
            if (max.y - min.y < 0.45f) return;                       // decals / pads stay walkable
            if (elfSolid == null) elfSolid = new bool[ElfSW * ElfSH];
            // Cells are 2 units wide from ElfKx0/ElfKz0; the 0.01 taken off max stops a box that
            // ends exactly on a cell edge from marking the next cell. For example, x from ElfKx0+2
            // to ElfKx0+4 marks only cell 1.
            int i0 = Mathf.FloorToInt((min.x - ElfKx0) / 2f), i1 = Mathf.FloorToInt((max.x - ElfKx0 - 0.01f) / 2f);
            int k0 = Mathf.FloorToInt((min.z - ElfKz0) / 2f), k1 = Mathf.FloorToInt((max.z - ElfKz0 - 0.01f) / 2f);
            // A box wholly outside the grid marks nothing; one that is partly outside is clipped
            // to the grid edges.
            if (i1 < 0 || k1 < 0 || i0 >= ElfSW || k0 >= ElfSH) return;
            for (int k = Mathf.Max(0, k0); k <= Mathf.Min(ElfSH - 1, k1); k++)
                for (int i = Mathf.Max(0, i0); i <= Mathf.Min(ElfSW - 1, i1); i++)
                    elfSolid[k * ElfSW + i] = true;
        }
        /// <summary>
        /// Returns false if any marked cell near (x, z) has its centre within r + 1.4. A grid that
        /// was never created counts as everywhere free.
        /// </summary>
        bool ElfSolidFree(float x, float z, float r)
        {
            bool[] sg = elfSolid;
            if (sg == null) return true;
            int i0 = Mathf.FloorToInt((x - r - ElfKx0) / 2f), i1 = Mathf.FloorToInt((x + r - ElfKx0) / 2f);
            int k0 = Mathf.FloorToInt((z - r - ElfKz0) / 2f), k1 = Mathf.FloorToInt((z + r - ElfKz0) / 2f);
            // The extra 1.4 is close to the half-diagonal of a 2-unit cell, so a cell whose centre
            // lies just past r still blocks.
            float r2 = (r + 1.4f) * (r + 1.4f);
            for (int k = Mathf.Max(0, k0); k <= Mathf.Min(ElfSH - 1, k1); k++)
                for (int i = Mathf.Max(0, i0); i <= Mathf.Min(ElfSW - 1, i1); i++)
                    if (sg[k * ElfSW + i])
                    {
                        float cx = ElfKx0 + (i + 0.5f) * 2f - x, cz = ElfKz0 + (k + 0.5f) * 2f - z;
                        if (cx * cx + cz * cz <= r2) return false;
                    }
            return true;
        }
        // spatial index for trees: O(cells) neighbour lookups, not O(all trees) /call [PRF]
        void ElfTreeAdd(float x, float g, float z, float r)
        {
            // Does nothing unless elfSolidOn is set. Discs are stored as (x, z, radius, ground)
            // and the largest radius is tracked for ElfTreeFree's search reach.
            if (!elfSolidOn) return;
            int id = elfTreeDiscs.Count;
            elfTreeDiscs.Add(new UnityEngine.Vector4(x, z, r, g)); elfTreeMaxR = Mathf.Max(elfTreeMaxR, r);
            // The disc index goes into the 16×16 bucket that holds its centre; a new bucket list
            // is created on first use.
            long key = Key2(Mathf.FloorToInt(x / 16f), Mathf.FloorToInt(z / 16f));
            System.Collections.Generic.List<int> l;
            if (!elfTreeGrid.TryGetValue(key, out l)) elfTreeGrid[key] = l = new System.Collections.Generic.List<int>();
            l.Add(id);
        }
        bool ElfTreeFree(float x, float g, float z, float r)
        {
            if (elfTreeDiscs.Count == 0) return true;
            // Searches every bucket a disc could reach from: the new radius plus the largest
            // stored radius.
            float reach = r + elfTreeMaxR; int gx0 = Mathf.FloorToInt((x - reach) / 16f), gx1 = Mathf.FloorToInt((x + reach) / 16f);
            int gz0 = Mathf.FloorToInt((z - reach) / 16f), gz1 = Mathf.FloorToInt((z + reach) / 16f);
            for (int gz = gz0; gz <= gz1; gz++)
                for (int gx = gx0; gx <= gx1; gx++)
                {
                    System.Collections.Generic.List<int> l;
                    if (!elfTreeGrid.TryGetValue(Key2(gx, gz), out l)) continue;
                    for (int q = 0; q < l.Count; q++)
                    {
                        // Trees whose ground differs by more than 22 are on another level and
                        // never conflict.
                        UnityEngine.Vector4 o = elfTreeDiscs[l[q]]; if (Mathf.Abs(o.w - g) > 22f) continue;
                        // Discs may overlap by 8%: for r = 4 beside a radius-5 tree, the limit is
                        // 0.92·9 = 8.28, so centres 8 apart are rejected.
                        float R = (r + o.z) * 0.92f; float lx = o.x - x, lz = o.y - z;
                        if (lx * lx + lz * lz < R * R) return false;
                    }
                }
            return true;
        }

        // large centered Giants and inner flora must leave the posted rings
        // inside Verdant Expanse: no wall/gate/building, Giant core, path, plaza
        // or stair may be altered by FireRoot flora [TER004 / CMB005]
        bool ElfTileTreeOk(float cx, float cz, float g, float r)
        {
            // The checks apply only to realm 0 and only once the solid grid exists; otherwise
            // every tile tree is allowed.
            if (realm != 0 || elfSolid == null) return true;
            // reject large centered tree stems before creating bowl terrain too
            if (!ElfGiantClear(cx, cz, r)) return false;
            // The giant-clearance test applies everywhere in the realm; the solid and tree-spacing
            // tests apply only inside the city.
            if (!InElfCity(cx, cz)) return true;
            return ElfSolidFree(cx, cz, Mathf.Max(2f, r * 0.6f)) &&
                   ElfTreeFree(cx, g, cz, r); // no stacked trees
        }
        // per-size trunk radius formulas; foliage may overhang the posted ring.
        static float ElfCherryR(float s) { return 4.1f * s; }         // trunk at ring edge
        static float ElfGoldR(float s) { return 4.3f * s; }
        /// <summary>
        /// For example, s = 1.5 gives a pine trunk radius of 2.7·1.5 + 0.4 = 4.45.
        /// </summary>
        static float ElfPineR(float s) { return 2.7f * s + 0.4f; }
        static float ElfMagicR(float s) { return 2.3f * s; }

        // record posted structure geometry for cross-module gap checks
        void ElfNoteRoad(UnityEngine.Vector2 aw, UnityEngine.Vector2 bw) { if (elfSolidOn) elfRoadSegs.Add(new UnityEngine.Vector4(aw.x, aw.y, bw.x, bw.y)); }
        /// <summary>
        /// Packed as (x, z, faceX, faceZ); ElfSentryOk treats face as the direction out of the
        /// door.
        /// </summary>
        void ElfNoteDoor(float x, float z, UnityEngine.Vector2 face) { if (elfSolidOn) elfDoors.Add(new UnityEngine.Vector4(x, z, face.x, face.y)); }
        /// <summary>
        /// Packed as (x, z, radius, ground height); ElfSentryPass reads x, y as the centre and z as
        /// the radius.
        /// </summary>
        void ElfNotePlaza(float x, float z, float r, float g) { if (elfSolidOn) elfPlazas.Add(new UnityEngine.Vector4(x, z, r, g)); }
        static float SegDist2(UnityEngine.Vector2 p, UnityEngine.Vector2 a, UnityEngine.Vector2 b)
        {
            UnityEngine.Vector2 ab = b - a;
            // Projects p onto the segment and clamps to its ends; the 1e-4 floor avoids dividing
            // by zero, so a zero-length segment gives the distance to a.
            float t = UnityEngine.Mathf.Clamp01(UnityEngine.Vector2.Dot(p - a, ab) / UnityEngine.Mathf.Max(1e-4f, ab.sqrMagnitude));
            return (a + ab * t - p).sqrMagnitude;
        }
        /// <summary>
        /// Accepts a sentry spot only if every test passes; g returns the ground height even when
        /// the spot is rejected.
        /// </summary>
        bool ElfSentryOk(float x, float z, out float g)
        {
            g = Ground(x, z);
            // sentries may only cross-guard plazas and bridge decks; never a lone path/plaza
            if (Mathf.Abs(g - ElfTop) > 1.2f && Mathf.Abs(g - ElfHigh) > 1.2f) return false;
            // Flatness check: all four samples 1.4 away must be within 0.6 of g.
            if (Mathf.Abs(Ground(x + 1.4f, z) - g) > 0.6f || Mathf.Abs(Ground(x - 1.4f, z) - g) > 0.6f ||
                Mathf.Abs(Ground(x, z + 1.4f) - g) > 0.6f || Mathf.Abs(Ground(x, z - 1.4f) - g) > 0.6f) return false;
            if (!ElfSolidFree(x, z, 1.1f)) return false;
            UnityEngine.Vector2 p = new UnityEngine.Vector2(x, z);
            for (int i = 0; i < elfRoadSegs.Count; i++)
            {
                UnityEngine.Vector4 s = elfRoadSegs[i];
                // Keeps sentries 2.9 or more from every recorded road centreline.
                if (SegDist2(p, new UnityEngine.Vector2(s.x, s.y), new UnityEngine.Vector2(s.z, s.w)) < 2.9f * 2.9f) return false;
            }
            for (int i = 0; i < elfDoors.Count; i++)
            {
                UnityEngine.Vector4 d = elfDoors[i];
                UnityEngine.Vector2 face = new UnityEngine.Vector2(d.z, d.w);
                UnityEngine.Vector2 lp = p - new UnityEngine.Vector2(d.x, d.y);
                float along = UnityEngine.Vector2.Dot(lp, face);
                // along is the distance out from the door and across the sideways offset, so a
                // 6-long, 4.4-wide strip in front of each door stays open.
                float across = UnityEngine.Mathf.Abs(lp.x * -face.y + lp.y * face.x);
                if (along > -1f && along < 5f && across < 2.2f) return false;
            }
            for (int i = 0; i < elfPonds.Count; i++)
            {
                // Ponds use their own radius (w) plus 2.4; fountains need 9 clear, and other
                // sentries 7.
                float dx = elfPonds[i].x - x, dz = elfPonds[i].z - z, rr = elfPonds[i].w + 2.4f;
                if (dx * dx + dz * dz < rr * rr) return false;
            }
            for (int i = 0; i < elfPlazaFountains.Count; i++)
            {
                float dx = elfPlazaFountains[i].x - x, dz = elfPlazaFountains[i].z - z;
                if (dx * dx + dz * dz < 9f * 9f) return false;
            }
            for (int i = 0; i < elfSentries.Count; i++)
            {
                float dx = elfSentries[i].x - x, dz = elfSentries[i].z - z;
                if (dx * dx + dz * dz < 7f * 7f) return false;
            }
            return true;
        }
        bool ElfTrySentry(float x, float z)
        {
            float sg;
            // Stops once ElfMaxSentries is reached; the seed depends on position, so the same spot
            // always gives the same sentry.
            if (elfSentries.Count >= ElfMaxSentries || !ElfSentryOk(x, z, out sg)) return false;
            ElfSentry(x, sg, z, ElfH(x * 3f, z * 7f, 141));
            return true;
        }
        // a rejected candidate is retried once a little further out
        void ElfSentryPass()
        {
            // Order matters: plazas are served first, then bridge ends, stair ends, doors and
            // roads. Because of the cap and the 7-unit spacing, earlier groups take the slots.
            elfSentries.Clear();
            // guard every plaza corner, each bridge deck and each gate pair,
            // and line the roads everywhere else so the whole empire is covered.
            for (int i = 0; i < elfPlazas.Count; i++) {
                UnityEngine.Vector4 pl = elfPlazas[i];
                for (int k = 0; k < 4; k++)
                {
                    float an = (45f + k * 90f) * Mathf.Deg2Rad;
                    float R = pl.z + 2.6f;
                    // Plaza sentries stand on the diagonal corners, 2.6 past the plaza radius,
                    // with one retry 2 further out.
                    if (!ElfTrySentry(pl.x + Mathf.Cos(an) * R, pl.y + Mathf.Sin(an) * R))
                        ElfTrySentry(pl.x + Mathf.Cos(an) * (R + 2f), pl.y + Mathf.Sin(an) * (R + 2f));
                }
            }
            for (int i = 0; i < elfBridgeEnds.Count; i++) {
                UnityEngine.Vector4 b = elfBridgeEnds[i];
                UnityEngine.Vector2 dir = new UnityEngine.Vector2(b.z, b.w), perp = new UnityEngine.Vector2(-dir.y, dir.x);
                foreach (float side in new[] { -1f, 1f })
                {
                    // One sentry on each side of a bridge end, 2.5 ahead and 4.1 to the side; a
                    // failed one moves 2.5 further ahead.
                    UnityEngine.Vector2 p = new UnityEngine.Vector2(b.x, b.y) + dir * 2.5f + perp * side * 4.1f;
                    if (!ElfTrySentry(p.x, p.y))
                    {
                        p += dir * 2.5f;
                        ElfTrySentry(p.x, p.y);
                    }
                }
            }
            for (int i = 0; i < elfStairEnds.Count; i++) {
                UnityEngine.Vector4 s = elfStairEnds[i];
                UnityEngine.Vector2 dir = new UnityEngine.Vector2(s.z, s.w), perp = new UnityEngine.Vector2(-dir.y, dir.x);
                foreach (float side in new[] { -1f, 1f })
                {
                    UnityEngine.Vector2 p = new UnityEngine.Vector2(s.x, s.y) + dir * 2.4f + perp * side * 4.6f;
                    // Stair ends get a single attempt per side, with no retry.
                    ElfTrySentry(p.x, p.y);
                }
            }
            for (int i = 0; i < elfDoors.Count; i++)
            {
                UnityEngine.Vector4 d = elfDoors[i];
                UnityEngine.Vector2 face = new UnityEngine.Vector2(d.z, d.w), perp = new UnityEngine.Vector2(-face.y, face.x);
                // A hash of the door position picks which side of the door is tried first; the
                // mirrored spot is the fallback.
                float side = (ElfH(d.x, d.y, 143) & 1) == 0 ? 1f : -1f;
                UnityEngine.Vector2 p = new UnityEngine.Vector2(d.x, d.y) + face * 3.3f + perp * side * 3.7f;
                // a submerged/pond/gate candidate just tries the twin on the other gate face
                if (!ElfTrySentry(p.x, p.y))
                {
                    p = new UnityEngine.Vector2(d.x, d.y) + face * 3.3f - perp * side * 3.7f;
                    ElfTrySentry(p.x, p.y);
                }
            }
            // alt keeps alternating across all segments, so road sentries zigzag from one side to
            // the other.
            int alt = 1;
            for (int i = 0; i < elfRoadSegs.Count; i++)
            {
                UnityEngine.Vector4 s = elfRoadSegs[i];
                UnityEngine.Vector2 A = new UnityEngine.Vector2(s.x, s.y), B = new UnityEngine.Vector2(s.z, s.w);
                float len = (B - A).magnitude;
                if (len < 8f) continue;
                UnityEngine.Vector2 dir = (B - A) / len, perp = new UnityEngine.Vector2(-dir.y, dir.x);
                // Segments shorter than 8 are skipped. Stations are spaced 12 apart from 6 up to
                // len − 3; for example len = 30 gives stations at 6 and 18.
                for (float t = 6f; t < len - 3f; t += 12f)
                {
                    // A hash of 0..6 gives a jitter of −1.2..+1.2 along the road.
                    float jig = (ElfH(A.x + t, A.y - t, 144) % 7) * 0.4f - 1.2f;
                    bool placed = false;
                    for (int k = 0; k < 4 && !placed; k++)
                    {
                        // Tries are made in this order: the preferred side, the other side, then
                        // both sides again 3 further along. The first success ends the station.
                        float side = (k & 1) == 0 ? alt : -alt;
                        UnityEngine.Vector2 p = A + dir * (t + jig + (k >> 1) * 3f) + perp * side * 4f;
                        placed = ElfTrySentry(p.x, p.y);
                    }
                    alt = -alt;
                }
            }
        }

        // a lamp-head sentry: stacked trunk segments in leaf tones carrying a
        // blue holy-fire pillar, with a glow pool so guards pool light on the bridges
        void ElfSentry(float x, float g, float z, int seed)
        {
            UnityEngine.Color bark = EBark, barkD = EBarkD;
            UnityEngine.Color leaf = C("28915c"), neon = C("7fe6ff");
            // The base turn comes from the seed in whole degrees; the plinth, nubs, fork and
            // stakes are all turned by it.
            float a0 = (seed % 360) * Mathf.Deg2Rad;
            for (int t = 0; t < 4; t++)          // small marble plinth
            {
                float ar = a0 + t * Mathf.PI * 0.5f + 0.7853982f;
                float ax = Mathf.Cos(ar), az = Mathf.Sin(ar);
                Cube(x + ax * 0.72f, g - 0.3f, z + az * 0.72f, 0.58f, 0.82f, 0.58f, barkD, true);
                Cube(x + ax * 1.18f, g - 0.2f, z + az * 1.18f, 0.42f, 0.42f, 0.42f, bark);
                Cube(x + ax * 1.5f, g - 0.1f, z + az * 1.5f, 0.26f, 0.22f, 0.26f, barkD);
                Cube(x + ax * 0.72f, g + 0.52f, z + az * 0.72f, 0.5f, 0.07f, 0.5f, leaf);
            }
            float y = g;
            for (int t = 0; t < 4; t++)          // lamp stem segments
            {
                // Each stem block is 0.62 tall but steps up only 0.6, so segments overlap
                // slightly; the width narrows 0.9 → 0.69.
                float sr = 0.9f - t * 0.07f;
                float tx = Mathf.Sin(t * 1.3f + a0) * 0.1f, tz = Mathf.Cos(t * 1.1f + a0) * 0.1f;
                Cube(x + tx, y, z + tz, sr, 0.62f, sr * 0.82f, (t & 1) == 0 ? bark : barkD, true);
                Cube(x + tx, y, z + tz, sr * 0.82f, 0.62f, sr, (t & 1) == 0 ? barkD : bark, true);
                float arm = a0 + t * 1.2f;       // tiny branch nubs
                float ax = Mathf.Cos(arm), az = Mathf.Sin(arm);
                // Each nub is pushed out along whichever axis its angle favours, and it is thin
                // across that axis.
                bool x2 = Mathf.Abs(ax) > Mathf.Abs(az);
                Cube(x + tx + (x2 ? Mathf.Sign(ax) * sr * 0.5f : 0f), y + 0.05f, z + tz + (x2 ? 0f : Mathf.Sign(az) * sr * 0.5f),
                     x2 ? 0.06f : 0.12f, 0.55f, x2 ? 0.12f : 0.06f, neon, false, true);
                y += 0.6f;
            }
            float ty = y;
            for (int t = 0; t < 4; t++)          // trunk fork
            {
                float ar = a0 + t * Mathf.PI * 0.5f, ax = Mathf.Cos(ar), az = Mathf.Sin(ar);
                Cube(x + ax * 0.36f, ty - 0.2f, z + az * 0.36f, 0.3f, 0.55f, 0.3f, barkD);
                Cube(x + ax * 0.5f, ty + 0.3f, z + az * 0.5f, 0.24f, 0.55f, 0.24f, bark);
                Cube(x + ax * 0.4f, ty + 0.8f, z + az * 0.4f, 0.18f, 0.4f, 0.18f, barkD);
                Cube(x + ax * 0.28f, ty + 1.15f, z + az * 0.28f, 0.12f, 0.22f, 0.12f, bark);
            }
            float[] wt = { 0.36f, 0.62f, 0.78f, 0.72f, 0.54f, 0.34f, 0.16f };
            float[] wh = { 0.22f, 0.3f, 0.42f, 0.36f, 0.3f, 0.26f, 0.22f };
            string[] col = { "3fb6ff", "4fc6ff", "6fdcff", "8ae6ff", "a8f0ff", "c8f8ff", "eaffff" };
            // The seven flame layers stack from just below the fork top, growing wider and then
            // narrowing, in lighter colours going up.
            float lw = ty - 0.05f, ytop = 0f;
            for (int k = 0; k < wt.Length; k++)  // weathervane flame
            {
                UnityEngine.Color c = C(col[k]);
                Cube(x, lw, z, wt[k], wh[k], wt[k] * 0.7f, c, false, true);
                Cube(x, lw, z, wt[k] * 0.7f, wh[k], wt[k], c, false, true);
                // ytop is the middle of the third flame layer; it is stored in the sentry record
                // as its light height.
                if (k == 2) ytop = lw + wh[k] * 0.5f;
                lw += wh[k];
            }
            for (int s = 0; s < 2; s++)          // glowing guard stakes
            {
                float ar = a0 + s * Mathf.PI + 0.6f;
                Cube(x + Mathf.Cos(ar) * 1f, g, z + Mathf.Sin(ar) * 1f, 0.16f, 0.3f + s * 0.1f, 0.16f, C("8ae6ff"), false, true);
            }
            ElfKeepRect(x - 1.7f, z - 1.7f, x + 1.7f, z + 1.7f);
            // Recorded as (x, ytop, z, ground); ElfSentryOk reads x and z for the 7-unit spacing.
            elfSentries.Add(new UnityEngine.Vector4(x, ytop, z, g));
            elfGlowPools.Add(new UnityEngine.Vector4(x, g, z, 4.6f));
        }
}
}
