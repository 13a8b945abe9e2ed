/*
 * Builds the landmark set pieces of a cave level, plus the drifting glow motes for each zone. Each
 * method places static geometry through otS and the OtC/OtB/OtLB/OtRoot helpers around a centre c,
 * building outward in rough layers at the floor height otY. It then groups boxes into one animated
 * centrepiece with OtAnimated and binds a point light from OtLight to it, so the animator can
 * pulse that light. Randomness comes from repeated OtF() draws, so the order of calls fixes the
 * layout that a given seed produces. OtFloor and OtCeil are checked before placing trails and
 * roots, so that pieces stop at, or snap to, real floor and ceiling.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        #region Generators

        void OtMotes(Zone z, CaveKit.Pal pal, Vector3 ctr, float rad)
        {
            // The mote count scales with radius and the particle setting. For example, rad 10 with
            // particles 1 gives round(9) = 9 motes.
            int n = Mathf.RoundToInt(rad * 0.9f * otS.particles);
            for (int i = 0; i < n; i++)
            {
                // The square root of the draw, rather than the raw draw, pushes samples outward so
                // that a uniform draw fills the disc's area evenly instead of bunching near the
                // centre.
                float a = OtF() * Mathf.PI * 2f, d = Mathf.Sqrt(OtF()) * rad * 0.9f;
                Vector3 p = new Vector3(ctr.x + Mathf.Cos(a) * d, otY + 0.6f + OtF() * 7.5f, ctr.z + Mathf.Sin(a) * d);
                Color col;
                float amt, base_;
                switch (z)
                {
                    // The return leaves the whole method, not just this mote, so an unlisted zone
                    // places no motes at all. Ocean, Volcano and Crystal below behave the same
                    // way.
                    default: return;
                    case Zone.Meadow: col = (i % 4 == 0 ? OtH("fff0b0") : OtH("ffc24a")); amt = 0.55f; base_ = 0.06f; break;
                    case Zone.Forest: col = (i % 3 == 0 ? OtH("c8ff80") : OtH("b48aff")); amt = 0.6f; base_ = i % 3 == 0 ? 0.06f : 0.08f; break;
                    case Zone.Desert: col = OtH("ffe0a0"); amt = 0.3f; base_ = 0.07f; break;
                    case Zone.Swamp: col = OtShroomPal(pal, i).glowA; amt = 0.6f; base_ = 0.085f; break;
                    case Zone.Ice: col = (i % 3 == 0 ? OtH("dff6ff") : Color.white); amt = 0.55f; base_ = 0.07f; break;
                    // In Ruins every fourth mote is a pale one, with a lower alpha amount (0.25)
                    // and a smaller base size (0.06) than the blue majority (0.45, 0.13).
                    case Zone.Ruins: col = (i % 4 == 0 ? OtH("e0e8ff") : OtH("7aa0ff")); amt = (i % 4 == 0 ? 0.25f : 0.45f); base_ = (i % 4 == 0 ? 0.06f : 0.13f); break;
                    case Zone.Jungle: col = (i % 3 == 0 ? OtH("ffe08a") : OtH("5affc0")); amt = 0.6f; base_ = 0.07f; break;
                    case Zone.Ocean:
                    case Zone.Volcano:
                    case Zone.Crystal: return;
                }
                // The alpha is amt scaled by 0.6 plus up to 0.4 more, and the size is base_ scaled
                // by 0.7 plus up to 0.7 more. The last two draws vary each mote's timing.
                otS.Glow(p, CaveKit.A(col, amt * (0.6f + OtF() * 0.4f)), base_ * (0.7f + OtF() * 0.7f), 1, 0.8f + OtF() * 2f, OtF());
            }
        }

        // === FOUNDER'S GEODE ==================================================
        void OtGeode(CaveKit.Pal pal, Vector3 c)
        {
            Vector3 f = Vector3.forward;
            Color cr = pal.crystal, cy = pal.crystalCore;
            // The two stone tiers stack: radius 2.6 from 0 to 0.5, then radius 2 from 0.5 to 0.85.
            OtC(c, f, 0, 0, 2.6f, 2.6f, 0f, 0.5f, OtPr("4a3a2c"), false, otS.geo);
            OtC(c, f, 0, 0, 2f, 2f, 0.5f, 0.85f, OtPr("5e4a36"), false, otS.geo);
            // Each emissive band is slightly wider than its tier (2.68 against 2.6, 2.06 against
            // 2) and covers that tier's top slice, so it shows as a glowing lip around the stone.
            OtC(c, f, 0, 0, 2.68f, 2.68f, 0.4f, 0.5f, CaveKit.Mul(cr, 0.6f), true);
            OtC(c, f, 0, 0, 2.06f, 2.06f, 0.78f, 0.85f, CaveKit.Mul(cr, 0.6f), true);
            // The cluster sits at 0.85, the top of the upper tier.
            CaveKit.CrystalCluster(otS, c + Vector3.up * 0.85f, 0.8f, pal, otR);
            int tiles = 11;
            for (int i = 0; i < tiles; i++)
            {
                // There are eleven evenly spaced angles (about 0.57 rad apart) with a small
                // jitter, which is too little to swap neighbours.
                float a = i / (float)tiles * Mathf.PI * 2f + OtF() * 0.2f;
                float rd = 5.2f + OtF() * 1.6f;
                Vector3 d = OtDir(a);
                Vector3 p = c + d * rd;
                // The tilt follows the outward direction d, so each crystal leans away from the
                // centre. Even ones keep the pure crystal colour, and odd ones are blended 35%
                // toward the core colour.
                CaveKit.Crystal(otS, p, 4.5f + OtF() * 4.2f, 0.55f + OtF() * 0.45f,
                    i % 2 == 0 ? cr : Color.Lerp(cr, cy, 0.35f), cy, d.x * 0.1f, d.z * 0.1f, OtF());
                for (int j = 0; j < 3; j++)
                {
                    Vector3 pp = p + new Vector3((OtF() - 0.5f) * 2.4f, 0, (OtF() - 0.5f) * 2.4f);
                    // The three small shards are scattered within 1.2 of the big crystal and lean
                    // twice as far outward.
                    CaveKit.Crystal(otS, pp, 0.6f + OtF() * 1.2f, 0.16f + OtF() * 0.12f, cr, cy, d.x * 0.2f, d.z * 0.2f, OtF());
                }
            }
            // phosphor sap trickling outwards across the floor
            for (int i = 0; i < 14; i++)
            {
                Vector3 d = OtDir(i / 14f * Mathf.PI * 2f + 0.1f);
                for (float r = 2.9f; r < 9.5f; r += 0.55f)
                {
                    // (d.z, 0, -d.x) is perpendicular to d in the ground plane, so the sine term
                    // makes each trail wiggle sideways by up to 0.3. Adding i shifts the phase so
                    // that neighbouring trails differ.
                    Vector3 p = c + d * r + new Vector3(d.z, 0, -d.x) * Mathf.Sin(r * 0.9f + i) * 0.3f;
                    // A trail stops at its first point off the floor rather than skipping it, so
                    // it never jumps across a wall or gap.
                    if (!OtFloor(p)) break;
                    otS.Post(p.x, p.z, 0.12f, 0.12f, otY, otY + 0.025f, CaveKit.Mul(cr, 0.65f), true);
                }
            }
            // Founder's heart: stacked crystal slabs floating above the center
            var wb = new List<WorldGen.Box>();
            // The slab widths rise to 1.15 at the middle and fall back, which gives a lens-shaped
            // stack.
            float[] ring = { 0.25f, 0.6f, 0.95f, 1.15f, 0.95f, 0.6f, 0.25f };
            for (int i = 0; i < ring.Length; i++)
            {
                // With i from 0 to 6, th runs from -1.37 through 0.01 to 1.39 in steps of 0.46, so
                // the stack is centred on the animated pivot.
                float th = -1.6f + i * 0.46f + 0.23f;
                // The middle slab (i == 3) is blended 50% toward the core colour and stands out.
                // The others move from 15% by 3% per slab.
                OtLB(wb, 0, th, 0, ring[i], 0.24f, ring[i] * 0.82f, Color.Lerp(cr, cy, i == 3 ? 0.5f : 0.15f + i * 0.03f), false);
            }
            OtLB(wb, 0, 0, 0, 0.18f, 1.75f, 0.18f, cy, true);      // well shaft: light drops down
            OtLB(wb, 0, 0.05f, 0, 1.2f, 0.07f, 0.98f, CaveKit.Mul(cy, 0.9f), true);
            OtLB(wb, 0, -0.45f, 0, 0.98f, 0.05f, 0.8f, CaveKit.Mul(cr, 0.9f), true);
            // The heart and its light share the same point 5.4 above the centre, so the light
            // moves with the glow it animates.
            var h = OtAnimated(c + Vector3.up * 5.4f, wb, "GeodeHeart");
            var wli = OtLight(c + Vector3.up * 5.4f, Color.Lerp(cr, Color.white, 0.25f), 32f, 2.4f, 0f, 1f);
            h.spin = 22f; h.bob = 0.35f; h.bobSpeed = 1.1f; h.pulse = 0.04f; h.pulseSpeed = 1.6f;
            // Handing the light to the animated object, with lightBase equal to the 2.4 intensity
            // given to OtLight, lets the animator vary it by lightAmt around its starting value.
            // This must follow both creation calls.
            h.li = wli; h.lightBase = 2.4f; h.lightAmt = 0.2f;
            otS.Glow(c + Vector3.up * 5.4f, CaveKit.A(cr, 0.35f), 7.5f, 0, 0, 0.3f);       // beam up the shaft
            otS.Glow(c + Vector3.up * 5.4f, CaveKit.A(cy, 0.55f), 3f, 0, 0, 0.6f);
            for (int i = 0; i < 26; i++)
            {
                Vector3 p = c + OtDir(OtF() * 6.28f) * (1.5f + OtF() * 5f) + Vector3.up * (1 + OtF() * 7);
                otS.Glow(p, CaveKit.A(i % 2 == 0 ? cy : cr, 0.7f), 0.07f, 1, 1f + OtF() * 2f, OtF());
            }
        }

        // === TREE-HEART ========================================================
        void OtTreeHeart(CaveKit.Pal pal, Vector3 c)
        {
            Vector3 f = Vector3.forward;
            // The ceiling height bounds the buttress spirals and positions the side roots.
            float ceil = OtCeil(c);
            Color bark = OtH("3a2a20"), barkL = OtH("4e3826"), rune = OtH("d040ff");
            // the heart trunk base
            OtC(c, f, 0, 0, 1.9f, 1.9f, 0, 2.6f, OtPr("33251c"), false, otS.geo);
            for (int s = 0; s < 5; s++)               // five buttress spirals around the trunk
            {
                float aS = s / 5f * Mathf.PI * 2f;
                int step = 0;
                // Boxes are 0.6 tall on a 0.55 step, so neighbours overlap by 0.05 and the spiral
                // has no gaps. It runs just past the ceiling.
                for (float y = 0; y < ceil + 0.5f; y += 0.55f, step++)
                {
                    // The radius narrows from 2.3 to 1.55 over the first 6 units, then flares
                    // toward 3.4 at the ceiling. Max(1, ceil - 6) keeps the divisor at least 1 for
                    // low ceilings. For example, ceil 12 and y 9 give (9 - 6) / 6 = 0.5, so rr =
                    // 2.475.
                    float rr = y < 6 ? Mathf.Lerp(2.3f, 1.55f, y / 6f) : Mathf.Lerp(1.55f, 3.4f, Mathf.Clamp01((y - 6f) / Mathf.Max(1f, ceil - 6f)));
                    // The box half-width tapers from 0.95 to 0.7 below y 6, then from 0.7 toward
                    // 0.5 by y/ceil. For example, y 9 and ceil 12 give 0.55.
                    float h = y < 6 ? Mathf.Lerp(0.95f, 0.7f, y / 6f) : Mathf.Lerp(0.7f, 0.5f, Mathf.Clamp01(y / ceil));
                    // The angle advances 0.13 rad per unit of height, which turns each column of
                    // boxes into a spiral.
                    Vector3 dd = OtDir(aS + y * 0.13f);
                    Vector3 p = c + dd * rr;
                    otS.Box(otS.deco, new Vector3(p.x - h, otY + y, p.z - h), new Vector3(p.x + h, otY + y + 0.6f, p.z + h), CaveKit.Prop((s + step) % 3 == 0 ? barkL : bark), false);
                    if ((s + step) % 4 == 0 && y < 9)      // heart-veins running through the bark
                    {
                        // The vein box is pushed out by h along dd, so it sits on the outer face
                        // of the bark box.
                        Vector3 pp = p + dd * h;
                        otS.Box(otS.deco, new Vector3(pp.x - 0.1f, otY + y, pp.z - 0.1f), new Vector3(pp.x + 0.1f, otY + y + 0.5f, pp.z + 0.1f), CaveKit.Mul(rune, 0.7f), false, true);
                    }
                }
            }
            // nine floor roots arching out from the trunk
            for (int s = 0; s < 9; s++)
            {
                Vector3 d = OtDir(s / 9f * Mathf.PI * 2f + 0.3f + OtF() * 0.3f);
                float cr = 6.5f + OtF() * 3f;
                Vector3 p = c + d * cr;
                // If the random endpoint is off the floor, the root falls back to a fixed 5 units
                // out. The fallback point is not checked again.
                if (!OtFloor(p)) p = c + d * 5f;
                OtRoot(c + d * 1.8f + Vector3.up * 1.3f, c + d * (cr * 0.5f) + Vector3.up * 1.5f, p + Vector3.up * 0.15f, 0.8f, 0.25f, bark, rune, true);
            }
            // twisted side roots
            for (int r = 0; r < 7; r++)
            {
                Vector3 d = OtDir(r / 7f * Mathf.PI * 2f + OtF() * 0.4f);
                Vector3 low = c + d * 2.8f + Vector3.up * (ceil - 0.6f);
                Vector3 far = c + d * (10f + OtF() * 8f);
                if (!OtFloor(far)) far = c + d * 8f;
                Vector3 high = far + Vector3.up * (OtCeil(far) - 0.3f);
                // The side root runs from just under the ceiling near the trunk to the ceiling
                // further out. Its middle point sags 2.5 below the midpoint, so the root droops.
                OtRoot(low, (low + high) * 0.5f + Vector3.down * 2.5f, high, 0.65f, 0.25f, bark, rune, false);
            }
            // the Heart: ellipsoid silhouette, magenta core
            var hw = new List<WorldGen.Box>();
            OtLB(hw, 0, 0, 0, 0.62f, 0.4f, 0.62f, OtH("5a1838"), false);
            OtLB(hw, 0, 0.15f, 0, 0.5f, 0.62f, 0.5f, OtH("6e2048"), false);
            OtLB(hw, 0, -0.05f, 0, 0.7f, 0.22f, 0.38f, OtH("4a1230"), false);
            // The two emissive strips cross at right angles through the dark ellipsoid layers to
            // draw the glowing seam, and the two small pink boxes below add bright nubs.
            OtLB(hw, 0, 0, 0, 0.66f, 0.12f, 0.2f, OtH("ff4ad8"), true);     // emissive line: the seam
            OtLB(hw, 0, 0.1f, 0, 0.2f, 0.3f, 0.66f, OtH("ff4ad8"), true);
            OtLB(hw, 0.2f, 0.62f, 0.1f, 0.1f, 0.12f, 0.1f, OtH("ff8ae8"), true);
            OtLB(hw, -0.25f, -0.42f, -0.1f, 0.12f, 0.06f, 0.12f, OtH("ff8ae8"), true);
            var heart = OtAnimated(c + Vector3.up * 3.6f, hw, "TreeHeart");
            var hli = OtLight(c + Vector3.up * 3.6f, OtH("d070ff"), 26f, 2.4f, 0, 1f);
            // The heart uses the heartbeat flag with a much larger pulse (0.14) and light swing
            // (0.55) than the other centrepieces.
            heart.heartbeat = true; heart.pulse = 0.14f; heart.pulseSpeed = 0.85f; heart.li = hli; heart.lightBase = 2.4f; heart.lightAmt = 0.55f;
            otS.Glow(c + Vector3.up * 3.6f, CaveKit.A(rune, 0.4f), 5.5f, 0, 0, 0.1f);
            otS.Glow(c + Vector3.up * 3.6f, CaveKit.A(OtH("ff8ae8"), 0.6f), 1.8f, 0, 0, 0.5f);
            for (int cr2 = 0; cr2 < 5; cr2++)
                OtCrack(c + OtDir(cr2 * 1.25f) * 3.2f, rune, 6);
            for (int i = 0; i < 8; i++)
                CaveKit.GlowMushroom(otS, c + OtDir(OtF() * 6.28f) * (3.2f + OtF() * 4f), 0.5f + OtF() * 0.6f, pal, i % 3 == 0, OtF(), otR);
            // motes rising around the Heart
            for (int i = 0; i < 30; i++)
            {
                Vector3 p = c + OtDir(OtF() * 6.28f) * (1 + OtF() * 6f) + Vector3.up * (0.5f + OtF() * 7f);
                otS.Glow(p, CaveKit.A(i % 3 == 0 ? OtH("ff8ae8") : pal.glowA, 0.7f), 0.08f, 1, 1f + OtF() * 2f, OtF());
            }
        }

        // === SUN-ALTAR =========================================================
        void OtSunAltar(CaveKit.Pal pal, Vector3 c)
        {
            Vector3 f = Vector3.forward;
            Color stA = OtPr("c49a68"), stB = OtPr("a07a4e"), gold = OtH("e8b040");
            Color sun = CaveKit.Mul(pal.glowA, 0.7f);
            // stepped plinth
            float[] pr = { 3f, 2.3f, 1.6f };
            for (int s = 0; s < 3; s++)
            {
                float y0 = s * 0.5f, y1 = y0 + 0.5f;
                OtC(c, f, 0, 0, pr[s], pr[s], y0, y1, s % 2 == 0 ? stA : stB, false, otS.geo);
                // A 0.08-thick glowing band, 0.04 wider than its tier, sits at the top of each
                // tier.
                OtC(c, f, 0, 0, pr[s] + 0.04f, pr[s] + 0.04f, y1 - 0.08f, y1, sun, true);
            }
            // steps up the front of the plinth
            for (int i = 0; i < 3; i++)
                OtB(c, f, -0.9f, 0f, -pr[i] - 0.5f, 0.9f, 0.5f * i + 0.25f, -pr[i], i % 2 == 0 ? stB : stA);
            // the center pillar
            OtC(c, f, 0, 0, 0.6f, 0.6f, 1.5f, 2.4f, stA, false);
            OtC(c, f, 0, 0, 0.7f, 0.7f, 2.4f, 2.55f, CaveKit.Prop(gold), false);
            OtC(c, f, 0, 0, 0.45f, 0.45f, 2.55f, 2.6f, sun, true);
            // the Four Suns watch the four corners of the altar
            foreach (var o in new[] { new Vector2(-3.7f, -3.7f), new Vector2(3.7f, -3.7f), new Vector2(-3.7f, 3.7f), new Vector2(3.7f, 3.7f) })
                CaveKit.Brazier(otS, c + new Vector3(o.x, 0, o.y), pal, OtF());
            // four corner columns
            foreach (var o in new[] { new Vector2(-5f, -5f), new Vector2(5f, -5f), new Vector2(-5f, 5f), new Vector2(5f, 5f) })
            {
                OtC(c, f, o.x, o.y, 0.85f, 0.85f, 0f, 0.6f, stB, false, otS.geo);          // base on the plinth
                OtC(c, f, o.x, o.y, 0.55f, 0.55f, 0.6f, 6.2f, stA);         // the column
                // This gives six rings, at 1.4, 2.2, 3.0, 3.8, 4.6 and 5.4. Each is 0.02 wider
                // than the column.
                for (float y = 1.4f; y < 5.8f; y += 0.8f)
                    OtC(c, f, o.x, o.y, 0.57f, 0.57f, y, y + 0.06f, CaveKit.Mul(pal.glowA, 0.5f), true);   // gold rings
                OtC(c, f, o.x, o.y, 0.4f, 0.4f, 6.2f, 6.6f, CaveKit.Prop(gold));                      // capital
                OtC(c, f, o.x, o.y, 0.2f, 0.2f, 6.6f, 6.95f, sun, true);                               // light core
                otS.Glow(c + new Vector3(o.x, 6.7f, o.y), CaveKit.A(pal.glowA, 0.4f), 1.8f, 0, 0, OtF()); // cap light
            }
            // the Sun disc held aloft, rings of studs around it
            var rings = new List<WorldGen.Box>();
            for (float x = -1.75f; x < 1.9f; x += 0.3f)
            {
                // hh is the half-chord of a circle of radius 1.9 (3.61 = 1.9²), so the strips
                // trace a filled disc. For example, x = 1.15 gives about 1.51. The loop variable
                // goes in the height slot, so the disc stands upright in its local x-y plane.
                float hh = Mathf.Sqrt(Mathf.Max(0f, 3.61f - x * x));
                OtLB(rings, 0, x, 0, hh, 0.16f, 0.12f, Color.Lerp(gold, OtH("ffd870"), Mathf.Abs(x) / 1.9f), false);
                // The inner rings use the same half-chord trick at radii 1.15 and 0.5. Strips
                // thinner than 0.05 are skipped, and their larger depths (0.17, 0.22) make them
                // stand proud of the disc.
                float c1 = Mathf.Sqrt(Mathf.Max(0f, 1.3225f - x * x));   // r 1.15
                if (c1 > 0.05f) OtLB(rings, 0, x, 0, c1, 0.16f, 0.17f, OtH("ffe08a"), true);
                float c2 = Mathf.Sqrt(Mathf.Max(0f, 0.25f - x * x));       // r 0.5
                if (c2 > 0.05f) OtLB(rings, 0, x, 0, c2, 0.16f, 0.22f, OtH("fff6d0"), true);
            }
            for (int m = 0; m < 8; m++)              // 8 spokes of three studs each, from radius 2.15 outwards
            {
                float a = m / 8f * Mathf.PI * 2f;
                for (int j = 0; j < 3; j++)
                {
                    // Along each spoke the studs sit at radii 2.15, 2.45 and 2.75 and shrink from
                    // 0.16 to 0.09, so they taper outward past the disc's 1.9 edge.
                    float rr = 2.15f + j * 0.3f, zz = 0.16f - j * 0.035f;
                    OtLB(rings, Mathf.Cos(a) * rr, Mathf.Sin(a) * rr, 0, zz, zz, 0.08f, OtH("ffd060"), true);
                }
            }
            Vector3 discC = c + Vector3.up * 5.6f;
            var sd = OtAnimated(discC, rings, "SunDisc");
            var sli = OtLight(discC, OtH("ffd070"), 34f, 2.6f, 0, 1f);
            sd.spin = 35f; sd.bob = 0.3f; sd.bobSpeed = 0.9f;
            sd.pulse = 0.03f; sd.pulseSpeed = 1.2f; sd.li = sli; sd.lightBase = 2.6f; sd.lightAmt = 0.15f;
            otS.Glow(discC, CaveKit.A(pal.glowA, 0.4f), 9f, 0, 0, 0.2f);   // the disc's own light pillar
            otS.Glow(discC, CaveKit.A(OtH("fff0c0"), 0.5f), 3.5f, 0, 0, 0.7f);
            // Five faint glows (2.8 to 4.6) fill the gap between the pillar top and the disc. Each
            // uses its height as its phase.
            for (float yy = 2.8f; yy < 5f; yy += 0.45f)             // plinth column motes riding up to the disc
                otS.Glow(c + Vector3.up * yy, CaveKit.A(pal.glowA, 0.12f), 1.4f, 0, 0, yy);
            for (int i = 0; i < 24; i++)
            {
                Vector3 p = c + OtDir(OtF() * 6.28f) * (1 + OtF() * 6f) + Vector3.up * (0.6f + OtF() * 6.5f);
                otS.Glow(p, CaveKit.A(OtH("ffe6a0"), 0.6f), 0.07f, 1, 1f + OtF() * 2f, OtF());
            }
        }

        // === MOTHER SHROOM =====================================================
        void OtMotherShroom(CaveKit.Pal pal, Vector3 c)
        {
            Vector3 f = Vector3.forward;
            Color gillW = OtH("e0d4e8"), stemC = OtH("b8a8c8"), spore = OtH("7affd8");
            // stem: eight wavering cream tiers
            OtC(c, f, 0, 0, 1.5f, 1.5f, 0f, 3.0f, CaveKit.Prop(stemC), false, otS.geo);
            // The flare's x and z radii differ slightly (2.3 and 2.2), which gives an uneven oval
            // base.
            OtC(c, f, 0, 0, 2.3f, 2.2f, 0f, 0.5f, CaveKit.Prop(stemC));          // root flare
            OtC(c, f, 0, 0, 1.9f, 1.85f, 0.5f, 1f, CaveKit.Prop(Color.Lerp(stemC, gillW, 0.5f)));
            for (int t = 0; t < 8; t++)
            {
                // The tiers are 0.9 tall on a 0.85 step and overlap by 0.05. The last tier reaches
                // 7.85, up into the cap pivoted at 7.5.
                float y0 = 1f + t * 0.85f, y1 = y0 + 0.9f;
                float wob = t / 7f;
                // wob runs from 0 to 1, narrowing the stem from 1.45 to 1.05, and odd tiers are
                // 0.06 wider. The sin/cos offsets shift each tier's centre so the stem wavers.
                float rr = Mathf.Lerp(1.45f, 1.05f, wob) + (t % 2) * 0.06f;
                OtC(c, f, Mathf.Sin(t * 0.5f) * 0.2f, Mathf.Cos(t * 0.4f) * 0.15f, rr, rr, y0, y1,
                    CaveKit.Prop(Color.Lerp(stemC, gillW, 0.4f + wob * 0.6f)));
            }
            // the gills hanging under the cap: radial blades with emissive margins
            OtC(c, f, 0, 0, 1.9f, 1.9f, 4.4f, 4.6f, CaveKit.Prop(gillW));
            for (int gi = 0; gi < 10; gi++)
            {
                // The inset is 1.2 plus the fractional part of gi * 0.61, scaled by 5.5, so the
                // heights scatter between 1.2 and 6.7. For example, gi = 2 gives 0.22 and a height
                // of 2.41.
                float a = gi * 0.63f, inset = 1.2f + (gi * 0.61f % 1) * 5.5f;
                Vector3 blade = c + OtDir(a) * 1.25f;
                otS.Post(blade.x, blade.z, 0.1f, 0.1f, otY + inset, otY + inset + 0.14f, CaveKit.Mul(spore, 0.8f), true);
            }
            // twelve mycelium strands on the floor leading in
            for (int m = 0; m < 12; m++)
            {
                Vector3 d = OtDir(m / 12f * Mathf.PI * 2f + 0.2f);
                // Each strand gets up to 13 posts from 2.3 to 8.3 and stops at the first one off
                // the floor. The wiggle is wider (0.4) and faster (1.3) than the geode's sap.
                for (float r = 2.3f; r < 8.5f; r += 0.5f)
                {
                    Vector3 p = c + d * r + new Vector3(d.z, 0, -d.x) * Mathf.Sin(r * 1.3f + m) * 0.4f;
                    if (!OtFloor(p)) break;
                    otS.Post(p.x, p.z, 0.09f, 0.09f, otY, otY + 0.03f, CaveKit.Mul(spore, 0.6f), true);
                }
            }
            // the cap
            var cp = new List<WorldGen.Box>();
            Color petTop = OtH("6a2a8a"), petMid = OtH("8a3aa0"), rim = OtH("b45ac8"), dome = OtH("e090f0");
            OtLB(cp, 0, -0.1f, 0, 4.1f, 0.08f, 4.1f, CaveKit.Mul(spore, 0.85f), true);     // base ring, glowing
            OtLB(cp, 0, -0.16f, 0, 2.6f, 0.06f, 2.6f, spore, true);
            OtLB(cp, 0, 0.3f, 0, 4.4f, 0.32f, 4.4f, petTop, false);                       // top slab
            // The cap layers narrow as they rise: top slab 4.4, dome step 3.7, rim 2.8, crown 1.6.
            OtLB(cp, 0, 0.85f, 0, 3.7f, AltarStepRise, 3.7f, petMid, false);                     // dome step
            OtLB(cp, 0, 1.3f, 0, 2.8f, 0.22f, 2.8f, rim, false);
            OtLB(cp, 0, 1.65f, 0, 1.6f, 0.15f, 1.6f, dome, false);                          // dome crown
            OtLB(cp, 0, 0.05f, 0, 4.5f, 0.06f, 4.5f, OtH("ff8ad0"), true);                 // the spore seam
            for (int i = 0; i < 14; i++)                                                    // pips on the cap
            {
                float px = (OtF() - 0.5f) * 6f, pz = (OtF() - 0.5f) * 6f;
                // Chebyshev distance picks the layer a pip lies over. Its thresholds, 1.6, 2.8 and
                // 3.7, match the layer widths.
                float how = Mathf.Max(Mathf.Abs(px), Mathf.Abs(pz));
                // Each height sits 0.02 above that layer's top. For example, the crown is at 1.65
                // with 0.15 giving 1.82, and a pip at (2, -0.5) has how 2 and lands at 1.54 on the
                // rim.
                float py = how < 1.6f ? 1.82f : how < 2.8f ? 1.54f : how < 3.7f ? 1.12f : 0.64f;
                float hh = 0.16f + OtF() * 0.18f;
                // Odd pips are emissive spore-coloured, and even ones are plain pale.
                OtLB(cp, px, py, pz, hh, 0.05f, hh, i % 2 == 0 ? OtH("fff0ff") : spore, i % 2 == 1);
            }
            var cap = OtAnimated(c + Vector3.up * 7.5f, cp, "MotherCap");
            // The light sits at 6.2, under the cap pivot at 7.5, so it lights the gill side.
            var cli = OtLight(c + Vector3.up * 6.2f, OtH("c890ff"), 30f, 2.4f, 0, 1f);
            cap.pulse = 0.045f; cap.pulseSpeed = 1.3f; cap.li = cli; cap.lightBase = 2.4f; cap.lightAmt = 0.35f;
            otS.Glow(c + Vector3.up * 7f, CaveKit.A(spore, 0.35f), 10f, 0, 0, 0.1f);
            otS.Glow(c + Vector3.up * 8f, CaveKit.A(dome, 0.3f), 7f, 0, 0, 0.5f);
            // outer mushroom ring, coloured per the shroom-garden palette
            for (int i = 0; i < 9; i++)
            {
                Vector3 p = c + OtDir(i / 9f * Mathf.PI * 2f + OtF() * 0.3f) * (4.2f + OtF() * 2.6f);
                // Ring positions off the floor are dropped, not moved, so fewer than nine
                // mushrooms may appear.
                if (OtFloor(p))
                    CaveKit.GlowMushroom(otS, p, 0.5f + OtF() * 0.6f, OtShroomPal(pal, i), true, OtF(), otR);
            }
            // The particle setting is floored at 0.3, so even a setting of 0 yields 15 spores, and
            // 1 yields 50.
            int sporeCount = Mathf.RoundToInt(50 * Mathf.Max(0.3f, otS.particles));
            for (int i = 0; i < sporeCount; i++)     // spores rising
            {
                Vector3 p = c + OtDir(OtF() * 6.28f) * (0.5f + OtF() * 7) + Vector3.up * (0.5f + OtF() * 8.5f);
                otS.Glow(p, CaveKit.A(OtShroomPal(pal, i).glowA, 0.65f), 0.09f, 1, 1f + OtF() * 2.5f, OtF());
            }
        }

        #endregion
    }
}
