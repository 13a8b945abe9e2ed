/*
 * Builds voxel-style scenery for an elf area from axis-aligned cubes: a glowing tree, fruit and
 * glow registrations for trees, and a craft quarter of halls around a raised court. Tree and fruit
 * methods read the elfSolidOn flag and, when it is set, append entries to the shared lists
 * elfFruitSpots, elfGlowPools and elfFruitTrees. The service buildings use a site-local frame:
 * ESet stores an origin, floor height and facing in the es* fields, and ESW, ESP, EC and EYaw read
 * those fields to turn local across/inward offsets into world positions. So ESet must run before
 * any of them, and each hall (ElfSvcForge shown) calls ESet and then ElfSvcHall before placing its
 * interior.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldGen
    {
        // ----------------- Ancient Elf King tree ------------------
        private void ElfMagicTree(float x, float g, float z, float s, Color cap, int v)
        {
            // Trunk and bark colours are fixed; only the canopy and glow tints follow the cap
            // argument.
            Color bark = C("d8cfe0"),
                  trunk = C("c8bed4"),
                  lum = C("e6def0");

            // Height and half-width scale with s: for s = 1.2, h = 3.6 and halfW = .5 + .42 = .92.
            float h = 3f * s;
            float halfW = .5f + .35f * s;
            // The variant picks a yaw in whole degrees; in C# a negative v gives a negative
            // remainder, which is still a usable angle.
            float rot = (v % 360) * Mathf.Deg2Rad;

            // root flare
            Cube(x, g, z, halfW * 1.5f, .6f * s, halfW * 1.5f, trunk);
            // Four root buttresses at 90° steps from rot, set at .95 of halfW from the centre and
            // sunk .2 below g; the false goes into the same slot where EC passes its collide flag.
            for (int b = 0; b < 4; ++b)
            {
                var dir = rot + b * Mathf.PI * .5f;
                var bx = x + Mathf.Cos(dir) * (halfW * .95f);
                var bz = z + Mathf.Sin(dir) * (halfW * .95f);
                Cube(bx, g - .2f, bz, halfW * .5f, .35f * s + .2f, halfW * .5f, trunk, false);
            }

            // trunk
            for (int j = 0; j < 4; ++j)
            {
                // Four stacked segments, each a quarter of h tall plus .05 of overlap; t only
                // reaches .75, so the top segment is 13.5% narrower than the base, and sin/cos of
                // j give a small sideways wobble.
                var t = j / (float)4;
                var w = halfW * (1f - .18f * t);
                var dx = Mathf.Sin(j * 1.1f + rot) * .1f * s;
                var dz = Mathf.Cos(j * .9f + rot) * .08f * s;
                Cube(x + dx, g + j * h * .25f, z + dz, w, h * .25f + .05f, w,
                     (j & 1) == 0 ? bark : trunk);
            }

            // glowing vein up the trunk
            var upL = Color.Lerp(cap, Color.white, .45f);
            // The vein sits on the +x face at half the trunk's half-width and starts .6s above the
            // ground.
            Cube(x + halfW * .5f, g + .6f * s, z, .06f, h * .7f, .14f, upL, false, true, true);

            // four diagonal branches
            for (int j = 0; j < 4; ++j)
            {
                // Each diagonal branch is three cubes stepping outward and upward: for k = 1..3
                // the radius is .42s, .84s, 1.26s, the height rises .33s per step from .6h, the
                // width shrinks .39s, .32s, .25s, and only the tip uses lum.
                var dir = rot + j * Mathf.PI * .5f + .7853982f;
                var dx = Mathf.Cos(dir);
                var dz = Mathf.Sin(dir);
                for (int k = 1; k <= 3; ++k)
                {
                    var r = k * (.42f * s);
                    float y = g + h * .6f + (k - 1) * (.33f * s);
                    var bw = (.46f - k * .07f) * s;
                    Cube(x + dx * r, y, z + dz * r, bw, .55f * s, bw, k == 3 ? lum : bark, false);
                }
            }

            // Canopy shades step from slightly darker than cap at the bottom to lighter toward the
            // crown.
            var deep = Color.Lerp(cap, Color.black, .12f);
            var mid = cap;
            var high = Color.Lerp(cap, Color.white, .18f);
            var glintU = Color.Lerp(cap, Color.white, .32f);

            // tier 1 cross
            float ty1 = g + h;
            // Tier 1 is two crossed slabs resting on the trunk top at g + h, with two thinner
            // underside slabs just below.
            Cube(x, ty1, z, 3.6f * s, .75f * s, V * s, Sw(deep, .08f), false);
            Cube(x, ty1, z, V * s, .75f * s, 3.6f * s, Sw(deep, .08f), false);
            Cube(x, ty1 - .1f * s, z, 2.3f * s, .12f * s, 1.5f * s,
                 Color.Lerp(cap, Color.white, SeaFloorY), false, true, true);
            Cube(x, ty1 - .1f * s, z, 1.5f * s, .12f * s, 2.3f * s,
                 Color.Lerp(cap, Color.white, SeaFloorY), false, true, true);
            // A trunk-coloured block under the canopy joins the trunk to the first tier.
            Cube(x, ty1 - .3f * s, z, 1.1f * s, .35f * s, 1.1f * s, trunk, false);

            // tier 2 offset cross
            float ty2 = ty1 + .7f * s;
            // Each tier sits a little higher than the last (.7s, then .6s) and is smaller, so the
            // canopy narrows upward.
            Cube(x, ty2, z, 2.9f * s, .65f * s, 2.1f * s, Sw(mid, .1f), false);
            Cube(x, ty2, z, 2.1f * s, .65f * s, 2.9f * s, Sw(mid, .1f), false);

            // tier 3 plus
            float ty3 = ty2 + .6f * s;
            Cube(x, ty3, z, 2.0f * s, .55f * s, 1.4f * s, Sw(high, .12f), false);
            Cube(x, ty3, z, 1.4f * s, .55f * s, 2.0f * s, Sw(high, .12f), false);
            Cube(x, ty3 + .5f * s, z, 1f * s, .4f * s, 1f * s, Sw(glintU, .14f), false); // crown glint

            // drooping leaf clumps under tier 1
            for (int j = 0; j < 6; ++j)
            {
                // Six clumps 60° apart at radius 1.55s, phased by half of rot; even j are lifted
                // 8% toward white and odd j darkened 6% toward black.
                var ang = rot * .5f + j * Mathf.Deg2Rad * 60f;
                var d = (j & 1) == 0 ? 0.08f : -0.06f;
                var bc = d > 0 ? Color.Lerp(cap, Color.white, d) : Color.Lerp(cap, Color.black, -d);
                Cube(x + Mathf.Cos(ang) * (1.55f * s), ty1 - .22f * s,
                     z + Mathf.Sin(ang) * (1.55f * s), .95f * s, .7f * s, .95f * s,
                     Sw(bc, .12f), false);
            }

            // glowing buds on tier 2
            for (int s2 = 0; s2 < 4; ++s2)
            {
                // Buds sit .4 rad off the cardinal directions of rot, at radius 1.15s just above
                // tier 2.
                var dir = rot + s2 * Mathf.PI * .5f + .4f;
                Cube(x + Mathf.Cos(dir) * 1.15f * s, ty2 + .55f * s, z + Mathf.Sin(dir) * 1.15f * s,
                     .28f * s, .18f * s, .28f * s, glintU, false, true, true);
            }

            // The rectangle passed to ElfKeepRect is a 4s square centred on the trunk.
            ElfKeepRect(x - 2f * s, z - 2f * s, x + 2f * s, z + 2f * s);
            ElfTreeAdd(x, g, z, ElfMagicR(s));
            // Geometry is always built; the fruit, glow and fruit-tree lists only grow when
            // elfSolidOn is set.
            if (elfSolidOn)
            {
                for (int f = 0; f < 3; ++f)
                {
                    // Three spots 120° apart at radius 1.05s on tier 1; w = clamp01(.3 + (s - 1.2)
                    // * .4), so s = 1.2 gives .3, s = 2.95 gives 1, and s below .45 gives 0.
                    var ang = rot + f * Mathf.PI * 2f / 3f;
                    elfFruitSpots.Add(new Vector4(x + Mathf.Cos(ang) * 1.05f * s, ty1,
                        z + Mathf.Sin(ang) * 1.05f * s,
                        Mathf.Clamp01(0.3f + (s - 1.2f) * 0.4f)));
                }
                // The glow pool and fruit-tree entry share the radius 2.8s + 1; the pool sits at
                // ground height, the tree entry at canopy height.
                elfGlowPools.Add(new Vector4(x, g, z, 2.8f * s + 1f));
                elfFruitTrees.Add(new Vector4(x, ty1, z, 2.8f * s + 1f));
            }
        }

        // Fruit spots for a gold tree; only authoritative chunks, only large trees.
        void ElfGoldFruits(float x, float g, float z, float cy, float s, int variant)
        {
            // Small trees (s < 1.15) and calls with elfSolidOn unset add nothing at all.
            if (!elfSolidOn || s < 1.15f) return;
            var a = variant * FallSteep; // phase so a pair differs deterministically
            for (int k = 0; k < 2; ++k)
            {
                // Two spots on opposite sides (π apart) at radius 1.7s; w = clamp01((s - 1) * .8),
                // so s = 1.15 gives .12 and s ≥ 2.25 gives 1.
                float ang = a + k * Mathf.PI;
                elfFruitSpots.Add(new Vector4(x + Mathf.Cos(ang) * 1.7f * s, cy,
                    z + Mathf.Sin(ang) * 1.7f * s, Mathf.Clamp01((s - 1f) * 0.8f)));
            }
            // The radius 3.4s is used both for the ground glow pool and for the canopy-height
            // fruit-tree entry.
            elfGlowPools.Add(new Vector4(x, g, z, 3.4f * s));
            elfFruitTrees.Add(new Vector4(x, cy, z, 3.4f * s));
        }

        // Fruit spots for the ancestral tree: two beside each tuft (w = tuft yaw)
        // plus a ring of eight under the canopy.
        void ElfAncestralFruits(float x, float g, float z, float canopyBottom, List<Vector4> tufts)
        {
            // The tufts list is only read; a null list would throw on Count once elfSolidOn is
            // set.
            if (!elfSolidOn) return;
            for (int t = 0; t < tufts.Count; ++t)
            {
                var tuft = tufts[t];
                for (int k = 0; k < 2; ++k)
                {
                    // The two spots lie perpendicular to the tuft yaw, 2.2 to either side, with w
                    // .85 for the first and 1 for the second.
                    float ang = tuft.w + (k == 0 ? .5f : -.5f) * Mathf.PI;
                    elfFruitSpots.Add(new Vector4(tuft.x + Mathf.Cos(ang) * 2.2f, tuft.y,
                        tuft.z + Mathf.Sin(ang) * 2.2f, .85f + k * .15f));
                }
            }
            for (int k = 0; k < 8; ++k)
            {
                // Eight spots 45° apart at radius PondR under the canopy, each with w 1, starting
                // from a fixed angle.
                float ang = .7926991f + k * Mathf.PI / 4f;
                elfFruitSpots.Add(new Vector4(x + Mathf.Cos(ang) * PondR, canopyBottom,
                    z + Mathf.Sin(ang) * PondR, 1f));
            }
            // Only a fixed 28-unit glow pool is added here; this method adds no fruit-tree entry.
            elfGlowPools.Add(new Vector4(x, g, z, 28f));
        }

        // ---------------- service buildings ----------------
        private void ESet(float x, float z, float y, Vector2 face)
        {
            // These fields are shared state read by ESW, ESP, EC, EYaw and ElfSvcHall, so each
            // building must call this first and everything after uses its frame.
            esX = x; esZ = z; esY = y; esF = face;
        }

        private Vector2 ESW(float a, float b)
        {
            // along is the facing turned 90° and inward is the reverse of the facing; for esF =
            // (0,-1) at origin (-212,-298), along = (1,0), inward = (0,1), and ESW(2,3) =
            // (-210,-295).
            var along = new Vector2(-esF.y, esF.x);
            var inward = -esF;
            return new Vector2(esX + along.x * a + inward.x * b,
                               esZ + along.y * a + inward.y * b);
        }

        private Vector3 ESP(float a, float b, float y)
        {
            var w = ESW(a, b);
            return new Vector3(w.x, y, w.y);
        }

        // local (a across, b inward, y0 bottom) cube on site
        private void EC(float a, float b, float y0, float sa, float sy, float sb,
            Color c, bool collide = true, bool glow = false, bool night = false)
        {
            var w = ESW(a, b);
            // Sizes follow the local axes: when the facing lies mostly on z, across is world x and
            // sa is the x size; otherwise sa and sb swap, which treats the facing as axis-aligned.
            bool alongZ = Mathf.Abs(esF.y) > 0.5f;
            Cube(w.x, y0, w.y, alongZ ? sa : sb, sy, alongZ ? sb : sa, c, collide, glow, night);
        }

        // world xz yaw for a local direction
        private float EYaw(float da, float db)
        {
            // Uses the same basis as ESW without the origin: EYaw(0,-1) is the facing direction
            // and EYaw(0,1) points inward.
            var along = new Vector2(-esF.y, esF.x);
            var inward = -esF;
            var w = along * da + inward * db;
            return YawOf(w.x, w.y);
        }

        // ------------------------------ the craft quarter ------------------------------
        // Trade halls around one raised court, linked to it by paths.

        void ElfServices()
        {
            // The whole quarter is skipped when ElfPadOk rejects the court pad; otherwise sy is
            // the court height used for the plaza and ring.
            var svc = ElfP(ElfSvcCourt.x, ElfSvcCourt.y);
            float sy;
            if (!ElfPadOk(svc, 30f, out sy)) return;
            ElfKeepL(ElfSvcCourt.x - ElfKnollR, ElfSvcCourt.y - 50f,
                     ElfSvcCourt.x + 44f, ElfSvcCourt.y + FKCastleH);
            ElfPlaza(svc.x, sy, svc.y, ElfFloor);
            ElfWalkRing(svc.x, sy, svc.y, 9.5f, 8);

            // paths from the court to the approach and the halls
            ElfPath(new Vector2(-153f, -330f), new Vector2(-197f, -330f));
            ElfPath(new Vector2(-212f, -317f), new Vector2(-212f, -310f));
            ElfPath(new Vector2(-212f, -343f), new Vector2(-212f, -350f));
            ElfPath(new Vector2(-225f, -330f), new Vector2(-232f, -330f));
            ElfPath(new Vector2(-190f, -327f), new Vector2(-183f, -314f));

            // forge
            ElfSvcForge(-212f, -298f);

            // wares and letters
            ElfSvcBoutique(-212f, -362f);

            // old tongue
            ElfSvcRunes(-245f, -330f);

            // stores
            ElfSvcStorage(-182f, -303f);

            // court trees
            foreach (var t2 in new Vector2[] { new Vector2(-236f, OpenY), new Vector2(-188f, -352f), new Vector2(-236f, -360f) })
            {
                // A failed pad skips only that tree; the variant is the rounded x − z, e.g.
                // (-188,-352) gives 164.
                var w2 = ElfP(t2.x, t2.y);
                float sy2;
                if (!ElfPadOk(w2, 3f, out sy2)) continue;
                ElfCherry(w2.x, sy2, w2.y, 1.05f, Mathf.RoundToInt(t2.x - t2.y));
            }
            {
                var gw = ElfP(-186f, -366f);
                float gsy;
                // The gold tree uses a fixed variant 3 and is skipped alone if its pad fails.
                if (ElfPadOk(gw, 3f, out gsy)) ElfGoldTree(gw.x, gsy, gw.y, .9f, 3, EAutumn);
            }
        }

        // ----------------------------- the hero buildings -----------------------------

        // one shared shell: plinth, trim, steps, tiled floor, walls, bands,
        // windows, front arcade, ceiling, roof, lanterns and vines. Returns the
        // interior floor height; skipBack keeps back-wall windows clear of the centre.
        private float ElfSvcHall(float W, float D, float H, Color wall, Color roof,
                                 int hsh, float skipBack)
        {
            // The interior floor is .6 above the site height; ihx and ihz are inner half-extents,
            // with walls .6 thick centred at ihx + .3 and ihz + .3; for the forge (22 × 14) they
            // are 10.4 and 6.4.
            float y0 = esY, iy = y0 + .6f;
            float ihx = W * .5f - .6f, ihz = D * .5f - .6f;
            bool alongZ = Mathf.Abs(esF.y) > 0.5f;
            // plinth + trim
            EC(0, 0, y0 - 4f, W + 3f, 4.6f, D + 3f, EStoneD);
            EC(0, 0, y0 + .3f, W + 3.2f, .2f, D + 3.2f, ETrim, false);
            // front steps
            for (int s = 0; s < 3; ++s)
                EC(0, -D * .5f - 1.8f - s * .6f, y0 - .4f - s * .2f, W * .55f, 1f, .6f,
                   s == 0 ? EStone2 : EStoneD);
            // floor tiles
            int gx = Mathf.Max(1, Mathf.RoundToInt(ihx)), gz = Mathf.Max(1, Mathf.RoundToInt(ihz));
            float tx = 2f * ihx / gx, tz = 2f * ihz / gz;
            for (int i = 0; i < gx; ++i)
                for (int j = 0; j < gz; ++j)
                    EC(-ihx + (i + .5f) * tx, -ihz + (j + .5f) * tz, iy, tx, .05f, tz,
                       ((i + j) & 1) == 0 ? C("f4f1ea") : C("dfe2e8"), false);
            // back + side walls
            EC(0, ihz + .3f, iy, W, H, .6f, wall);
            foreach (float sgn in new[] { -1f, 1f })
                EC(sgn * (ihx + .3f), 0, iy, .6f, H, D, wall);
            // front wall
            var face = ESW(0, 0);
            // The front wall is drawn by ElfWallTex at the site origin; faceDip is set when the
            // facing lies on x, and faceSgn is the sign of the facing's main component.
            bool faceDip = !alongZ;
            float faceSgn = faceDip ? Mathf.Sign(esF.x) : Mathf.Sign(esF.y);
            ElfWallTex(face.x, iy, face.y, alongZ ? W : D, alongZ ? D : W, H,
                       wall, hsh, true, faceDip, faceSgn, ihx, H);
            // wood wainscot band with a gold rail on the back and side walls
            var bandC = C("a87a50");
            // The wainscot sits just inside the back and side walls, 1.1 tall, with the gold rail
            // on top of it.
            EC(0, ihz - .04f, iy, W - 1.2f, 1.1f, .08f, bandC, false);
            EC(0, ihz - .06f, iy + 1.1f, W - 1.2f, .12f, .12f, EGold, false);
            foreach (float sgn in new[] { -1f, 1f })
            {
                EC(sgn * (ihx - .04f), 0, iy, .08f, 1.1f, D - 1.2f, bandC, false);
                EC(sgn * (ihx - .06f), 0, iy + 1.1f, .12f, .12f, D - 1.2f, EGold, false);
            }
            // windows: back wall (centre gap skippable) and both side walls
            int nx = Mathf.Max(1, Mathf.FloorToInt((2f * ihx - 1.6f) / 3.6f));
            for (int s = 0; s < nx; ++s)
            {
                float xx = (s - (nx - 1) * .5f) * 3.6f;
                if (Mathf.Abs(xx) >= skipBack) ElfSvcWindow(xx, D * .5f, 0, iy, H);
            }
            // Side walls use the same rule on the depth: the forge gives 3 windows per side at
            // -3.6, 0, 3.6.
            int nz = Mathf.Max(1, Mathf.FloorToInt((2f * ihz - 1.6f) / 3.6f));
            for (int s = 0; s < nz; ++s)
            {
                float zz = (s - (nz - 1) * .5f) * 3.6f;
                foreach (float sgn in new[] { -1f, 1f })
                    ElfSvcWindow(sgn * W * .5f, zz, sgn, iy, H);
            }
            // front arcade: columns with stepped arches between them
            float posOff = -D * .5f + .4f;
            float postH = H - 1.6f;
            int panels = Mathf.Max(2, Mathf.RoundToInt(W / 4.4f));
            float pw = (W - 1.4f) / panels;
            for (int s = 0; s <= panels; ++s)
            {
                float xx = -W * .5f + .7f + s * pw;
                var pw2 = ESW(xx, posOff);
                ElfColumn(pw2.x, iy, pw2.y, postH);
                if (s == panels) continue;
                float cx2 = xx + pw * .5f;
                float hw = pw * .5f;
                // Each arch is nine blocks from t = -1 to 1 in .25 steps (the 1.01 bound absorbs
                // float drift), rising toward the middle by (1 - |t|) * .9.
                for (float t = -1f; t <= 1.01f; t += .25f)
                    EC(cx2 + t * hw * .85f, posOff, iy + postH - 1.3f + (1f - Mathf.Abs(t)) * .9f,
                       hw * .26f, .32f, .4f, EStone2, false);
            }
            // arcade lintel, ceiling and beams close down to the floor
            bool cut = cubeBottoms; cubeBottoms = true;
            EC(0, posOff, iy + postH, W, 1.6f, .8f, wall);
            EC(0, 0, iy + H - .3f, W - 1.2f, .3f, D - 1.2f,
               Color.Lerp(wall, C("efe6d4"), .5f));
            // Beams every 2.4 while below ihx - .6; the forge gets eight, from -9 to 7.8.
            for (float x = -ihx + 1.4f; x < ihx - .6f; x += 2.4f)
                EC(x, 0, iy + H - .55f, .25f, .25f, D - 1.4f, EWood, false);
            cubeBottoms = cut;
            // gold rails on the lintel front
            EC(0, posOff - .42f, iy + postH + .12f, W - .4f, .16f, .06f, EGold, false);
            EC(0, posOff - .42f, iy + H - .3f, W - .4f, .16f, .06f, EGold, false);
            // name board
            EC(0, posOff - .46f, iy + postH + .35f, 3.2f, 1f, .1f, EWoodD, false);
            // The roof overhangs the walls by 1.1 on each side; its third size is D * .62 + 1.5,
            // 10.18 for the forge.
            ElfGableRoof(face.x, iy + H, face.y, (alongZ ? W : D) + 2.2f,
                         (alongZ ? D : W) + 2.2f, D * .62f + 1.5f, alongZ, roof);
            // flank lanterns in front of the steps, vines on the back corners
            foreach (float sgn in new[] { -1f, 1f })
            {
                // Lanterns stand on ground height y0 beyond the bottom step; vines climb the outer
                // back corners from the floor height.
                var l = ESW(sgn * (W * .3f + .8f), -D * .5f - 2.4f);
                ElfLantern(l.x, y0, l.y);
                var vp = ESW(sgn * (W * .5f + .3f), D * .5f - 1f);
                ElfVine(vp.x, iy, vp.y, H * .8f);
            }
            // Callers place every interior piece relative to this floor height.
            return iy;
        }

        // One tall window: glowing pane and top light, trim sill, gold cap and a
        // dark inner backing. side: 0 = back-wall window, ±1 = side-wall window.
        private void ElfSvcWindow(float a, float b, float side, float y0, float H)
        {
            // For H = 7.5 the pane is 3.15 tall; b or a is the outer wall face, so the pane sits
            // .03 outside it and the backing .63 inside, just past the wall's inner face.
            float sh = H * .42f; // glow height
            // The exact comparison relies on callers passing the literal 0 or ±1.
            if (side == 0)
            {
                EC(a, b + .03f, y0 + 2f, 1.1f, sh, .1f, EWin, false, true, true);
                EC(a, b + .03f, y0 + 2f + sh, .6f, .4f, .1f, EWin, false, true, true);
                EC(a, b + .08f, y0 + 1.9f, 1.4f, .14f, .14f, ETrim, false);
                EC(a, b + .08f, y0 + 2.45f + sh, .5f, .14f, .14f, EGold, false);
                EC(a, b - .63f, y0 + 2f, 1.1f, sh, .06f, C(""), false, true);
            }
            else
            {
                EC(a + side * .03f, b, y0 + 2f, .1f, sh, 1.1f, EWin, false, true, true);
                EC(a + side * .03f, b, y0 + 2f + sh, .1f, .4f, .6f, EWin, false, true, true);
                EC(a + side * .08f, b, y0 + 1.9f, .14f, .14f, 1.4f, ETrim, false);
                EC(a + side * .08f, b, y0 + 2.45f + sh, .14f, .14f, .5f, EGold, false);
                EC(a - side * .63f, b, y0 + 2f, .06f, sh, 1.1f, C(""), false, true);
            }
        }

        // One hanging ceiling lamp: rod, gold cap, glowing shade, gold bottom.
        private void ElfSvcLamp(float a, float b, float y0, float H)
        {
            // The lamp hangs from the ceiling, its rod starting 1.6 below the top of the hall.
            EC(a, b, y0 + H - 1.6f, .06f, 1.3f, .06f, C(""), false);
            EC(a, b, y0 + H - 1.65f, .55f, .08f, .55f, EGold, false);
            EC(a, b, y0 + H - 2.1f, .42f, .45f, .42f, ELamp, false, true);
            EC(a, b, y0 + H - 2.2f, .3f, .1f, .3f, EGold, false);
        }

        // One sun: twelve gold rays around a glowing disc.
        private void ElfSun(float a, float b, float y, float r)
        {
            for (int s = 0; s < 12; ++s)
            {
                // Rays every 30°, even ones thicker (.2 against .14); subtracting t * .5 centres
                // each ray on the circle, since EC takes a bottom height.
                float ang = s * Mathf.PI / 6f;
                float t = s % 2 == 0 ? .2f : .14f;
                float tx = a + Mathf.Cos(ang) * r, ty = y + Mathf.Sin(ang) * r - t * .5f;
                EC(tx, b, ty, t, t, .06f, EGold, false);
            }
            // The disc is .01 toward the front of the rays and spans .9r, its bottom at y - .45r
            // so it is centred near y.
            EC(a, b - .01f, y - r * .45f, r * .9f, r * .9f, .06f, C("ffe08a"), false, true);
        }

        // ------- hall 1: FORGE -------
        void ElfSvcForge(float lx, float lz)
        {
            var sc = ElfP(lx, lz);
            float fy;
            if (!ElfPadOk(sc, 12f, out fy)) return;
            // Facing (0,-1) makes local across world +x and local inward world +z, so the front
            // opens toward -z; the hall is 22 × 14 × 7.5 and skipBack keeps the back-centre window
            // clear for the hearth.
            ESet(sc.x, sc.y, fy, new Vector2(0f, -1f));
            float y0 = ElfSvcHall(22f, 14f, 7.5f, EStone2, ERoofs[0], 301, 3.2f);
            // These values match the hall's interior: hx = ihx, back = ihz, and front equals the
            // arcade row -D/2 + .4.
            float hx = 10.4f, back = 6.4f, front = -6.6f, signY = 5.9f;
            Color steel = C("aeb8c6"), steelL = C("d8dee8"), steelD = C("7d8796");
            Color ember = C(""), fire = C("");

            // hearth against the back wall with its glowing mouth
            float hb = back - 1.2f;
            // The hearth is 2.4 deep centred 1.2 from the back wall, so it fills the space from
            // the back wall's inner face to 4 inward; its mouth sits just proud of that front
            // face.
            EC(0f, hb, y0, 5.2f, 3f, 2.4f, EStone);
            EC(0f, hb - 1.25f, y0 + .35f, 2.6f, 1.6f, .1f, ember, false, true);
            EC(0f, hb - 1.31f, y0 + .5f, 1.6f, 1f, .04f, fire, false, true);
            for (float u = -1f; u <= 1.01f; u += .5f)
                EC(u * 1.45f, hb - 1.27f, y0 + 2.05f + (1f - Mathf.Abs(u)) * .35f,
                   .55f, .22f, .12f, EGold, false);
            // hood
            EC(0f, hb, y0 + 3f, 5.6f, .3f, 2.8f, EGold, false);
            EC(0f, hb + .1f, y0 + 3.3f, 4.2f, 1.2f, 2f, ETrim);
            EC(0f, hb + .25f, y0 + 4.5f, 2.8f, 1.2f, 1.5f, EStone2);
            ElfSun(0f, hb - .95f, y0 + 3.9f, .48f);
            // chimney through the roof
            EC(0f, hb + .35f, y0 + 5.7f, 1.8f, 8.3f, 1.8f, EStone);
            EC(0f, hb + .35f, y0 + 7.5f + 6.5f, 2.3f, .35f, 2.3f, EGold, false);
            EC(0f, hb + .35f, y0 + 7.5f + 6.85f, 1.5f, .5f, 1.5f, ETrim, false);
            EC(0f, hb + .35f, y0 + 7.5f + 7.35f, .9f, .3f, .9f, ember, false, true);
            // bellows
            EC(3.4f, hb - .4f, y0, .9f, .5f, .7f, EWoodD);
            EC(3.4f, hb - .4f, y0 + .5f, 1.1f, .5f, .8f, C(""), false);
            EC(3.4f, hb - .4f, y0 + 1f, .9f, .12f, .7f, EWoodD, false);
            EC(2.75f, hb - .4f, y0 + .75f, .4f, .15f, .15f, steelD, false);
            // coal heap in front of the hearth
            for (int k = 0; k < 6; ++k)
                EC(-1.4f + k * .55f, hb - 1.65f, y0, .4f, .18f + k % 3 * .08f, .4f, C(""), false);

            // four anvils
            foreach (var ap in new[] { new Vector2(-6f, -1.4f), new Vector2(6f, -1.4f),
                                       new Vector2(-6f, 2.4f), new Vector2(6f, 2.4f) })
                ElfSvcAnvil(ap.x, ap.y, y0, steel, steelL, steelD, ember);

            // quench trough
            EC(0f, .7f, y0, 3.2f, .8f, 1.1f, EStone2);
            EC(0f, .7f, y0 + .8f, 3.3f, .06f, 1.2f, EGold, false);
            EC(0f, .7f, y0 + .82f, 2.9f, .05f, .85f, C(""), false, true);

            // weapon rack on one side wall, banners on the other
            EC(hx - .35f, 0f, y0, .5f, .5f, 11f, EWoodD, false);
            string[] bannerHex = { "3f6fa0", "4f8a5a", "8a6aa8", "d9b75a" };
            float[] rackZ = { -5.2f, -1.8f, 1.8f, 5.2f };
            for (int k = 0; k < rackZ.Length; ++k)
            {
                float rz = rackZ[k];
                EC(hx - .4f, rz, y0 + .6f, .08f, 1.9f, .16f, steelL, false);
                EC(hx - .4f, rz, y0 + 2.5f, .06f, .12f, .1f, steelL, false);
                EC(hx - .4f, rz, y0 + .55f, .12f, .1f, .6f, EGold, false);
                EC(hx - .4f, rz, y0 + .1f, .1f, .45f, .12f, EWoodD, false);
                EC(-hx + .07f, rz, y0 + 2f, .12f, 1.5f, .7f, C(bannerHex[k]), false);
                EC(-hx + .07f, rz, y0 + 2.3f, .12f, .9f, 1f, C(bannerHex[k]), false);
                EC(-hx + .15f, rz, y0 + 2.6f, .06f, .3f, .3f, EGold, false);
                EC(-hx + .14f, rz, y0 + 3.4f, .08f, .1f, .5f, EGold, false);
            }

            // workbench with tools
            EC(7f, back - .55f, y0, 3.4f, .95f, .9f, EWood);
            EC(7f, back - .55f, y0 + .95f, 3.6f, .12f, 1f, EWoodD, false);
            EC(5.9f, back - .55f, y0 + 1.07f, .5f, .1f, .2f, steelD, false);
            EC(6.8f, back - .45f, y0 + 1.07f, .2f, .12f, .6f, steelD, false);
            EC(7.9f, back - .55f, y0 + 1.07f, .6f, .25f, .4f, steelL, false);
            EC(7.9f, back - .55f, y0 + 1.32f, .5f, .2f, .3f, EGold, false);

            // ore and ingot crates (the last one glows)
            string[] oreHex = { "c87a45", "9aa0a8", "d8dde4", "7fe0ff" };
            for (int k = 0; k < oreHex.Length; ++k)
            {
                float ca = -8.6f + k % 2 * 1.3f;
                float cb = back - .75f - k / 2 * 1.3f;
                EC(ca, cb, y0, 1.1f, .7f, 1.1f, EWood);
                EC(ca, cb, y0 + .7f, .9f, .18f, .9f, C(oreHex[k]), false, k == 3);
                EC(ca + .2f, cb - .1f, y0 + .88f, .3f, .2f, .3f, C(oreHex[k]), false, k == 3);
            }

            // grindstone
            EC(-8.8f, -4.6f, y0, .9f, .6f, .6f, EWoodD);
            EC(-8.8f, -4.6f, y0 + .6f, .25f, .9f, .9f, C(""), false);
            EC(-8.4f, -4.6f, y0 + .9f, .4f, .08f, .08f, EWoodD, false);

            ElfSvcLamp(-3.5f, 0f, y0, 7.5f);
            ElfSvcLamp(3.5f, 0f, y0, 7.5f);

            // hammer sign over the entrance between two suns
            EC(0f, front - .53f, y0 + signY + .5f, 1.2f, .18f, .06f, EGold, false, true);
            EC(0f, front - .53f, y0 + signY + .68f, .5f, .22f, .06f, EGold, false, true);
            EC(-.1f, front - .53f, y0 + signY + .9f, 1.4f, .18f, .06f, EGold, false, true);
            EC(.75f, front - .53f, y0 + signY + .93f, .35f, .12f, .06f, EGold, false, true);
            foreach (float sg in new[] { -1f, 1f })
                ElfSun(sg * 2.4f, front - .5f, y0 + signY + .85f, .32f);

            // interaction spots and lights
            var a7 = ESP(0f, -3.4f, y0);
            ElfSpotAdd(a7.x, a7.y, a7.z, EYaw(0f, -1f), 8, null, .5f);
            var a9 = ESP(7f, back - 1.7f, y0);
            ElfSpotAdd(a9.x, a9.y, a9.z, EYaw(0f, 1f), 0, null, .5f);
            var a10 = ESP(0f, hb - 2.4f, y0 + 1.6f);
            ElfSpotAdd(a10.x, a10.y, a10.z, 0f, ElfSpotSvcLight, "ff9a40", 12f);
            var a11 = ESP(0f, -1f, y0 + 7.5f - 2.4f);
            // This light hangs 2.4 below the ceiling of the 7.5-tall hall.
            ElfSpotAdd(a11.x, a11.y, a11.z, 0f, ElfSpotSvcLight, "ffe2b0", 14f);
        }

        // anvil on a stone block with a glowing billet and a quench bucket beside it
        void ElfSvcAnvil(float a, float b, float y0, Color steel, Color steelL, Color steelD, Color ember)
        {
            // Stone block, waist and body stack to y0 + 1.3, where the face plate sits; the horn
            // juts 1 along across, and the bucket stands behind at (a + 1.1, b + .9).
            EC(a, b, y0, 1.1f, .5f, .9f, EStone2);
            EC(a, b, y0 + .5f, .6f, .45f, .45f, steelD);
            EC(a, b, y0 + .95f, 1.6f, .35f, .62f, steel);
            EC(a + 1f, b, y0 + 1f, .5f, .22f, .3f, steel, false);
            EC(a, b, y0 + 1.12f, 1.64f, .07f, .66f, EGold, false);
            EC(a, b, y0 + 1.3f, 1.5f, .06f, .58f, steelL, false);
            EC(a - .2f, b, y0 + 1.36f, .5f, .06f, .14f, ember, false, true);
            EC(a + 1.1f, b + .9f, y0, .5f, .6f, .5f, C(""), false);
            EC(a + 1.1f, b + .9f, y0 + .6f, .4f, .04f, .4f, C(""), false, true);
            // Each anvil adds a type-11 spot at its centre, facing the front of the hall.
            var cw = ESW(a, b);
            ElfSpotAdd(cw.x, y0, cw.y, EYaw(0, -1), 11, null, .5f);
        }
    }
}
