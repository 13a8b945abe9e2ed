/*
 * Builds the large standing landmarks of a cave region (giant and dead trees, basalt clusters,
 * crystal spires, ice and masonry pillars) and the smaller theme-dependent outcrops, all as boxes,
 * posts, walls, glows and drapes added through the region's builder `g.s`. Each method works in
 * world coordinates around a ground point `p`, with `w` as footprint half-width and `top` as the
 * height above the floor level `Y`. Large shapes go into `g.geo`, and Basalt and Masonry put some
 * upper parts into `g.deco`. Shape choices such as trunk twist, broken height and outcrop
 * proportions read from `g.rg`, while scattered detail mostly reads from `g.rd`. `Outcrop` is the
 * entry point that marks the area solid before picking a shape by theme, and it reuses `Basalt`
 * for volcanic regions.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private sealed partial class CGen
                {
                    // Giant ancient tree: a twisting trunk with crack seams, fungal growths ringing its base,
                    // raised roots tipped with rot tufts, and a hanging canopy.
                    void GiantTree(Reg g, Vector3 p, float w, float top)
                    {
                        var s = g.s; var rd = g.rd; var rg = g.rg;
                        var c0 = CHex("2e2224"); var c1 = CHex("3a2a2a"); var ca = CHex("3e2a52"); var cb = CHex("56386e");
                        // Twist amounts are drawn once per tree, so every trunk segment bends
                        // along the same curve rather than jittering independently.
                        float twH = (F(rg) - .5f) * 1.2f, twZ = (F(rg) - .5f) * 1.2f;
                        var gg = Bright(rd, 1f);
                        var burn1 = Burnt(rd);
                        for (int i = 0; i < 8; i++)
                        {
                            // Each of the eight segments covers one eighth of `top`, and the extra
                            // .05 on `y1` makes neighbouring segments overlap so no gap shows
                            // between them.
                            float t = i / 8f, y0 = top * t, y1 = top * (i + 1) / 8f + .05f;
                            // The trunk tapers from 1.15w at the base to .8w near the top; with w
                            // = 2 and i = 4 (t = .5) the half-width is 2 × .975 = 1.95.
                            float tr = w * Mathf.Lerp(1.15f, .8f, t);
                            // The offset grows with t squared, so the base stays planted and the
                            // bend shows mostly higher up; the top segment (t = .875) is shifted
                            // by about 1.53 times the twist amount.
                            float cx = twH * t * t * 2f, cz = twZ * t * t * 2f;
                            // The first flag passed to Box is true only for segments that start
                            // below 4 units above `Y`.
                            s.Box(g.geo, new Vector3(p.x + cx - tr, Y + y0, p.z + cz - tr), new Vector3(p.x + cx + tr, Y + y1, p.z + cz + tr), (i % 2 == 0) ? c0 : c1, y0 < 4, false);
                            // Crack seams cover only the lower six segments.
                            if (i < 6)
                            {
                                // Segments whose top rises above `cut` write their seams into
                                // `crkUp` instead of `crk`.
                                var d = Y + y1 > cut ? g.crkUp : g.crk;
                                float lean = Mathf.Sin(i * 2.3f + p.x) * tr * .4f;
                                // Each seam is drawn as a wide charred strip on the back face,
                                // shifted sideways by a sine-based lean of up to 40% of the
                                // radius.
                                d.Wall(new Vector3(p.x + cx + lean, 0, p.z + cz - tr), Vector3.back, Vector3.right, .22f, Y + y0, Y + y1, burn1);
                                // A narrower bright strip sits .012 further out in front of the
                                // charred one, so the two do not fight for the same plane.
                                d.Wall(new Vector3(p.x + cx + lean, 0, p.z + cz - tr - .012f), Vector3.back, Vector3.right, .08f, Y + y0, Y + y1, gg);
                                d.Wall(new Vector3(p.x + cx - tr, 0, p.z + cz - lean), Vector3.left, Vector3.forward, .08f, Y + y0, Y + y1, gg);
                            }
                        }
                        // fungal growths ringing the trunk, some with a purple spore
                        int u = 5 + rd.Next(3);
                        for (int i = 0; i < u; i++)
                        {
                            var dir = Dir((i + F(rd) * .5f) / u * Mathf.PI * 2f);
                            for (int k = 0; k < 5; k++)
                            {
                                // Going outward the posts get lower and thinner. At k = 2, for
                                // example, r = w + 2.5, height .675 and half-width .375.
                                float r = w + .5f + k * 1f, h = Mathf.Lerp(1.2f, .15f, k / 4f), rr = Mathf.Lerp(.55f, .2f, k / 4f);
                                s.Post(p.x + dir.x * r, p.z + dir.z * r, rr, rr, Y, Y + h, CaveKit.Prop(k % 2 == 0 ? c1 : c0), false);
                            }
                            // Roughly half the growths get a small glowing spore, placed at the
                            // same distance as the middle post but raised to `Y + .5`.
                            if (F(rd) < .5f)
                                s.Post(p.x + dir.x * (w + 2.5f), p.z + dir.z * (w + 2.5f), .06f, .06f, Y + .5f, Y + .56f, CaveKit.Mul(CorruptPurple, .9f), true);
                        }
                        // raised roots, each ending in a cluster of rot tufts and a purple glow
                        int rn = 3 + rd.Next(2);
                        for (int i = 0; i < rn; i++)
                        {
                            var dir = Dir(F(rd) * Mathf.PI * 2f);
                            float len = Mathf.Min(7.4f, 5.5f + F(rd) * 2.5f), r0 = 3f + F(rd) * 3.5f;
                            // `last` ends as the position of the final root post, which is where
                            // the tufts and the glow are placed.
                            Vector3 last = p;
                            for (float r = 0; r < r0; r += .8f)
                            {
                                last = p + dir * (w + r);
                                float ry = Y + len + r * AltarStepRise;
                                // Root thickness shrinks by .04 per unit of distance from
                                // `GlBallR`, and is never allowed below .14.
                                float rr = Mathf.Max(.14f, GlBallR - r * .04f);
                                s.Post(last.x, last.z, rr, rr, ry, ry + rr * 1.6f, CaveKit.Prop(c0), false);
                            }
                            for (int k = 0; k < 4; k++)
                            {
                                float rx = (F(rd) - .5f) * 2.4f, rz = (F(rd) - .5f) * 2.4f;
                                // Tufts sit at the height the root would reach at `r0`, with
                                // vertical jitter, scattered within ±1.2 of the root tip.
                                float ry = Y + len + r0 * AltarStepRise + (F(rd) - NarrOut) * 1.2f;
                                s.Post(last.x + rx, last.z + rz, .5f + F(rd) * .5f, .5f + F(rd) * .5f, ry, ry + .35f,
                                    CaveKit.Sway(F(rd) < .5f ? ca : cb, .35f), false);
                            }
                            s.Glow(new Vector3(last.x, Y + len + 1f, last.z), CaveKit.A(CorruptPurple, .12f), 2.4f, 0, 0, F(rd));
                        }
                        // The canopy is nine hanging posts scattered over a square of ±3.5w around
                        // the trunk. Each hangs from just above `top` down by `GainLife` plus a
                        // random extra.
                        for (int i = 0; i < 9; i++)
                        {
                            float rx = (F(rd) - .5f) * w * 7f, rz = (F(rd) - .5f) * w * 7f;
                            s.HangPost(p.x + rx, p.z + rz, 1.2f + F(rd), 1.2f + F(rd), Y + top - GainLife + F(rd), Y + top + .1f, CaveKit.Sway(i % 2 == 0 ? ca : cb, .2f), false);
                        }
                    }

                    // Withered dead tree: a dark trunk and bare boughs draped with moss.
                    void DeadTree(Reg g, Vector3 p, float w, float top)
                    {
                        var s = g.s; var rd = g.rd; var rg = g.rg; var pal = g.pal;
                        var bw = CHex("2e2a22"); var bwL = CHex("3a3428");
                        // The twist range is wider than the giant tree's (±.8 instead of ±.6 of
                        // the draw).
                        float twH = (F(rg) - .5f) * 1.6f, twZ = (F(rg) - .5f) * 1.6f;
                        for (int i = 0; i < 8; i++)
                        {
                            float t = i / 8f, y0 = top * t, y1 = top * (i + 1) / 8f + .05f;
                            float tr = w * Mathf.Lerp(1.2f, .75f, t);
                            // The trunk offset follows sines of t, with `GainLife` and
                            // `RuneTrigger` as the X and Z frequencies, so the trunk can wander
                            // back and forth instead of bending one way.
                            float cx = twH * Mathf.Sin(t * GainLife), cz = twZ * Mathf.Sin(t * RuneTrigger);
                            s.Box(g.geo, new Vector3(p.x + cx - tr, Y + y0, p.z + cz - tr), new Vector3(p.x + cx + tr, Y + y1, p.z + cz + tr), (i % 2 == 0) ? bw : bwL, y0 < 4, false);
                        }
                        // A wide low collar twice the trunk width covers the base.
                        s.Post(p.x, p.z, w * 2f, w * 2f, Y, Y + NarrOut, CaveKit.Prop(bwL), false);
                        int bn = 3 + rd.Next(3);
                        for (int i = 0; i < bn; i++)
                        {
                            var dir = Dir(F(rd) * Mathf.PI * 2f);
                            // The bough start height is capped at `top - 1.2`, so boughs never
                            // leave from the crown. `blen` is how far the bough reaches beyond the
                            // trunk surface.
                            float bl = Mathf.Min(3f + F(rd) * 5f, top - 1.2f), blen = 2f + F(rd) * 3f;
                            Vector3 last = p;
                            // Bough posts are placed every `RollTime` units and climb by `NarrIn`
                            // per unit of reach.
                            for (float r = 0; r < blen; r += RollTime)
                            {
                                last = p + dir * (w + r);
                                float yy = Y + bl + r * NarrIn;
                                s.Post(last.x, last.z, .13f, .13f, yy, yy + NarrOut, CaveKit.Prop(bw), false);
                            }
                            // Moss hangs from the bough's ideal end height `bl + blen * NarrIn`.
                            // Because the loop steps by `RollTime`, this can sit slightly beyond
                            // the last post.
                            Drape(g, new Vector3(last.x, Y + bl + blen * NarrIn, last.z), 1.2f + F(rd) * RuneTrigger, pal.moss, pal.mossB);
                        }
                        if (F(rd) < CaveVegK) CaveKit.MushroomCluster(s, new Vector3(p.x + w * RuneTrigger, Y, p.z), .8f, 3, pal, rd);
                    }

                    // Basalt column cluster with glowing lava seams.
                    void Basalt(Reg g, Vector3 p, float w, float top, bool tall)
                    {
                        // In this method the local `rd` reads from `g.rg` and drives the column
                        // layout, while `rng` reads from `g.rd` and drives only the lava seams.
                        var s = g.s; var rd = g.rg; var rng = g.rd;
                        var ob = CHex("2a2224"); var ob2 = CHex("342a2c"); var ob3 = CHex("3e3234");
                        var lavaC = CHex("ff7a2a");
                        int co = 5 + rd.Next(4);
                        for (int i = 0; i < co; i++)
                        {
                            // Column 0 is placed at the centre (angle and radius both zero). The
                            // others spread around a ring at .55–.9 of `w`, with the angles
                            // divided by `co - 1` so the ring columns cover the full circle.
                            float a = i == 0 ? 0f : (i + F(rd) * .4f) / (co - 1) * Mathf.PI * 2f;
                            float rr = i == 0 ? 0f : w * (.55f + F(rd) * .35f);
                            var dir = Dir(a) * rr;
                            Vector3 cc = p + dir;
                            float r = .5f + F(rd) * .35f;
                            // Only the centre column of a tall cluster reaches `top`. Other tall
                            // columns get 3 plus up to 6, and short clusters get .8 plus up to
                            // `RippleSpeed`; `Outcrop` calls with `tall` false, so its `top` of 0
                            // is never read.
                            float h = tall && i == 0 ? top : tall ? 3f + F(rd) * 6f : .8f + F(rd) * RippleSpeed;
                            var cl = i % 3 == 0 ? ob : (i % 3 == 1 ? ob2 : ob3);
                            // The footprint is .87 as deep as it is wide. The part of a column up
                            // to 4 units goes into `g.geo`.
                            s.Box(g.geo, new Vector3(cc.x - r, Y, cc.z - r * .87f), new Vector3(cc.x + r, Y + Mathf.Min(h, 4f), cc.z + r * .87f), cl, true, false);
                            // Any height above 4 is added as a second box in `g.deco`, so a 7-high
                            // column becomes a 4-unit geo box and a 3-unit deco box.
                            if (h > 4f) s.Box(g.deco, new Vector3(cc.x - r, Y + 4f, cc.z - r * .87f), new Vector3(cc.x + r, Y + h, cc.z + r * .87f), cl, false, false);
                            // A darker inset post runs up the column, capped at 9, and ends .02
                            // below that height.
                            s.Post(cc.x, cc.z, r * .62f, r * 1.02f, Y, Y + Mathf.Min(h, 9f) - .02f, CaveKit.Prop(Color.Lerp(cl, Color.black, .2f)), false);
                            // The seam height falls between .5 and 5.5 above the floor, and no
                            // higher than .1 below the column top.
                            float ly = Y + .5f + F(rng) * Mathf.Min(h - .6f, 5f);
                            // Seams appear only on columns taller than 1.2, and then on roughly
                            // 60% of draws.
                            if (h > 1.2f && F(rng) < .6f)
                            {
                                s.Post(cc.x, cc.z, r + .02f, r * .88f, ly, ly + .08f, lavaC, true);
                                s.Glow(new Vector3(cc.x, ly, cc.z), CaveKit.A(lavaC, AltarStepRise), 1.4f, 3, 0, F(rng));
                            }
                        }
                    }

                    // Void-crystal spire: a plinth, a central crystal column, smaller columns around it and a purple glow.
                    void CrystalSpire(Reg g, Vector3 p, float w, float top)
                    {
                        var s = g.s; var rd = g.rd;
                        // The plinth's half-width is `w * NormDmg` and its height is
                        // `RuneTrigger`.
                        s.Box(g.geo, new Vector3(p.x - w * NormDmg, Y, p.z - w * NormDmg), new Vector3(p.x + w * NormDmg, Y + RuneTrigger, p.z + w * NormDmg), CaveKit.Prop(CHex("4a2a6a")), true, false);
                        // The main column is 9 to 17 tall but is capped at half a unit below
                        // `top`.
                        CrystalColumn(s, new Vector3(p.x, Y, p.z), Mathf.Min(top - .5f, 9f + F(rd) * 8f), w, .18f, rd, false);
                        int om = 3 + rd.Next(3);
                        for (int i = 0; i < om; i++)
                        {
                            // Satellite columns sit 1.4w to 1.4w + 1.2 from the centre, in random
                            // directions; 6.28 stands in for a full turn.
                            var d2 = p + Dir(F(rd) * 6.28f) * (w * 1.4f + F(rd) * 1.2f);
                            CrystalColumn(s, new Vector3(d2.x, Y, d2.z), 2f + F(rd) * 4f, .35f + F(rd) * NarrOut, .4f, rd, false);
                        }
                        s.Glow(new Vector3(p.x, Y + 3f, p.z), CaveKit.A(CorruptPurple, .18f), w * 5f, 0, 0, F(rd));
                    }

                    // Ice pillar: alternating pale strata, a glowing core strip, a frosted base and icicles from the top.
                    void IcePillar(Reg g, Vector3 p, float w, float top)
                    {
                        var s = g.s; var pal = g.pal; var rd = g.rd;
                        var bl = CaveKit.Prop(Color.Lerp(pal.wall, CHex("dff4ff"), AltarStepRise));
                        var bl2 = CaveKit.Prop(Color.Lerp(pal.wall2, CHex("9fd8ff"), NarrOut));
                        for (int i = 0; i < 7; i++)
                        {
                            // Seven strata split `top` evenly, with the same .05 overlap used for
                            // the tree trunks.
                            float y0 = top * i / 7f, y1 = top * (i + 1) / 7f + .05f;
                            // The radius wobbles between .75w and (.75 + `AltarStepRise`)w,
                            // following the absolute sine of the stratum index.
                            float rr = w * (.75f + AltarStepRise * Mathf.Abs(Mathf.Sin(i * 1.9f + p.x)));
                            // Each stratum is shifted by up to .35 in X and Z. Seeding the sines
                            // with `p.x` and `p.z` makes pillars at different spots wobble
                            // differently.
                            var k = new Vector3(Mathf.Sin(i * 2.1f + p.z) * .35f, 0, Mathf.Cos(i * KPersp + p.x) * .35f);
                            s.Box(g.geo, new Vector3(p.x + k.x - rr, Y + y0, p.z + k.z - rr), new Vector3(p.x + k.x + rr, Y + y1, p.z + k.z + rr), i % 2 == 0 ? bl : bl2, y0 < 4, false);
                        }
                        // The glowing core strip is as wide as the pillar but only .16w deep. It
                        // runs from .6 above the floor up to `top`, capped at 9.
                        s.Post(p.x, p.z, w * 1.02f, w * .16f, Y + .6f, Y + Mathf.Min(top, 9f), CaveKit.Mul(pal.crystalCore, RollTime), true);
                        s.Post(p.x, p.z, w * 1.6f, w * 1.6f, Y, Y + .08f, CaveKit.Prop(pal.mossB), false);
                        // Five icicles hang from .2 below `top` within ±1.2w of the axis; about
                        // 40% of the draws turn on the glowing variant.
                        for (int i = 0; i < 5; i++) CaveKit.Stalactite(s, new Vector3(p.x + (F(rd) - .5f) * w * 2.4f, Y + top - .2f, p.z + (F(rd) - .5f) * w * 2.4f), 1.2f + F(rd) * 2.5f, AltarStepRise, pal.wall, pal.crystalCore, 0, 0, F(rd) < .4f, pal.glowA, F(rd), 4);
                        s.Glow(new Vector3(p.x, Y + 2.5f, p.z), CaveKit.A(pal.glowA, .16f), w * 3f, 0, 0, F(rd));
                    }

                    // Masonry pillar with a glowing purple band; jungle pillars get vines, broken ones end low with rubble.
                    void Masonry(Reg g, Vector3 p, float w, float top, bool broken)
                    {
                        var s = g.s; var pal = g.pal; var rd = g.rd;
                        // The stone is pulled toward a pale stone colour, weakly (.15) in Desert
                        // regions and by `NarrOut` elsewhere.
                        var c0 = Dk(Color.Lerp(pal.wall, CHex("b8ad98"), g.th == CaveKit.Theme.Desert ? .15f : NarrOut));
                        // The lerp toward black leaves alpha somewhere between c0's alpha and 1,
                        // so alpha is set back to 1 to keep the darker stone opaque.
                        var c1 = Color.Lerp(c0, Color.black, .15f); c1.a = 1f;
                        // A broken pillar stops at a random height between 2.5 and 6; an intact
                        // one reaches `top`.
                        float rising = broken ? 2.5f + F(g.rg) * 3.5f : top;
                        s.Box(g.geo, new Vector3(p.x - w * 1.4f, Y, p.z - w * 1.4f), new Vector3(p.x + w * 1.4f, Y + .55f, p.z + w * 1.4f), c1, true, false);
                        s.Box(g.geo, new Vector3(p.x - w * 1.2f, Y + .55f, p.z - w * 1.2f), new Vector3(p.x + w * 1.2f, Y + .95f, p.z + w * 1.2f), c0, true, false);
                        int ci = 0;
                        // Drums are 1.5 tall starting from the .95 plinth top, and the last one is
                        // clipped to `rising`. With `rising` = 5, the drums cover .95–2.45,
                        // 2.45–3.95 and 3.95–5.
                        for (float y = .95f; y < rising - .01f; y += 1.5f, ci++)
                        {
                            // Even-numbered drums have a radius of w and odd ones .95w, giving
                            // visible joints between them.
                            float yy1 = Mathf.Min(rising, y + 1.5f), rr = w * (ci % 2 == 0 ? 1f : .95f);
                            s.Box(g.geo, new Vector3(p.x - rr, Y + y, p.z - rr), new Vector3(p.x + rr, Y + yy1, p.z + rr), ci % 2 == 0 ? c0 : c1, y < 4, false);
                        }
                        // The glowing band sits at a fixed height from `RuneR` to 2.86 whatever
                        // the pillar height, and is a hair (.03) wider than the drums.
                        s.Post(p.x, p.z, w + .03f, w + .03f, Y + RuneR, Y + 2.86f, CaveKit.Mul(CorruptPurple, .9f), true);
                        s.Glow(new Vector3(p.x, Y + 2.78f, p.z), CaveKit.A(CorruptPurple, .14f), w * 3f, 0, 0, F(rd));
                        // Only Jungle pillars can get vines. The three drapes hang from the front
                        // (−Z) face, starting at the pillar top capped at 9.6.
                        if (g.th == CaveKit.Theme.Jungle && F(rd) < CaveVegK)
                            for (int i = 0; i < 3; i++) Drape(g, new Vector3(p.x + (i - 1) * w * RollTime, Y + Mathf.Min(rising, 9.6f), p.z - w - .06f), 2f + F(rd) * 3f, pal.leaf, pal.leafB);
                        if (broken)
                        {
                            // Two broken fragments rest on the stump's top.
                            s.Post(p.x - w * .4f, p.z + w * .2f, w * .55f, w * .6f, Y + rising, Y + rising + .6f, c0, false);
                            s.Post(p.x + w * NarrIn, p.z - w * NarrOut, w * .4f, w * NarrIn, Y + rising, Y + rising + NarrOut, c1, false);
                            // Two rubble blocks lie in one random direction, each farther out than
                            // the last.
                            var d = Dir(F(rd) * 6.28f);
                            for (int i = 0; i < 2; i++)
                            {
                                var cc2 = p + d * (w * RuneTrigger + 1f + i * KPersp);
                                s.Post(cc2.x, cc2.z, w * .75f, w * .75f, Y, Y + .5f, c1, false);
                            }
                        }
                        else
                        {
                            // An intact pillar gets a wide slab capital, plus a narrower block
                            // under it, both in `g.deco`.
                            s.Box(g.deco, new Vector3(p.x - w * 1.3f, Y + top - NormDmg, p.z - w * 1.3f), new Vector3(p.x + w * 1.3f, Y + top + .2f, p.z + w * 1.3f), c0, false, false);
                            s.Box(g.deco, new Vector3(p.x - w * NormDmg, Y + top - 1.6f, p.z - w * NormDmg), new Vector3(p.x + w * NormDmg, Y + top - NormDmg, p.z + w * NormDmg), c1, false, false);
                        }
                    }

                    // ---- Outcrop (small themed standing piece) ----
                    void Outcrop(Reg g, Vector3 p, float sz)
                    {
                        var s = g.s; var rg = g.rg; var rd = g.rd; var pal = g.pal;
                        // The area is marked solid at 1.5 × `sz` before any shape is chosen, so
                        // every theme blocks the same radius.
                        MarkSolid(p, sz * 1.5f);
                        switch (g.th)
                        {
                            // Volcano reuses the basalt cluster with `tall` false, which keeps
                            // every column short.
                            case CaveKit.Theme.Volcano: Basalt(g, p, sz * 1.2f, 0, false); break;
                            case CaveKit.Theme.Crystal:
                                s.Box(g.geo, new Vector3(p.x - sz, Y, p.z - sz), new Vector3(p.x + sz, Y + .9f, p.z + sz), CaveKit.Prop(CHex("3a2452")), true, false);
                                // The crystal cluster starts at .6, inside the .9-high base, so it
                                // looks embedded in it.
                                VoidCrystalCluster(s, new Vector3(p.x, Y + .6f, p.z), .9f + sz * .5f, rd);
                                break;
                            case CaveKit.Theme.Ice:
                                var bl = CaveKit.Prop(Color.Lerp(pal.wall, CHex("e8f8ff"), NarrOut));
                                // The ice block is 1.2 to 2 times `sz` tall. A thin core strip
                                // rises to 80% of that height, and a frost cap sits on top.
                                float hh = sz * (1.2f + F(rg) * .8f);
                                s.Box(g.geo, new Vector3(p.x - sz * 1.2f, Y, p.z - sz), new Vector3(p.x + sz * 1.2f, Y + hh, p.z + sz), bl, true, false);
                                s.Post(p.x, p.z, sz * 1.22f, sz * .12f, Y + NarrOut, Y + hh * .8f, CaveKit.Mul(pal.crystalCore, .6f), true);
                                s.Post(p.x, p.z, sz * NormDmg, sz * .9f, Y + hh, Y + hh + .1f, CaveKit.Prop(pal.mossB), false);
                                break;
                            case CaveKit.Theme.Ruins:
                                // Ruins lay down a fallen slab, either along X or along Z, 2L long
                                // and 1.5 tall.
                                bool horiz = F(rg) < .5f; float L = sz * GainLife, T = .75f;
                                var c0 = Dk(Color.Lerp(pal.wall, CHex("b8ad98"), NarrOut));
                                if (horiz) s.Box(g.geo, new Vector3(p.x - L, Y, p.z - T), new Vector3(p.x + L, Y + T * 2, p.z + T), c0, true, false);
                                else s.Box(g.geo, new Vector3(p.x - T, Y, p.z - L), new Vector3(p.x + T, Y + T * 2, p.z + L), c0, true, false);
                                // Three dark seam posts cross the slab at −.66L, 0 and +.66L,
                                // standing slightly proud of its top and sides.
                                for (int i = -1; i <= 1; i++)
                                {
                                    float o = i * L * .66f;
                                    if (horiz) s.Post(p.x + o, p.z, .06f, T + .04f, Y, Y + T * 2 + .03f, CaveKit.Prop(Color.Lerp(c0, Color.black, NarrOut)), false);
                                    else s.Post(p.x, p.z + o, T + .04f, .06f, Y, Y + T * 2 + .03f, CaveKit.Prop(Color.Lerp(c0, Color.black, NarrOut)), false);
                                }
                                break;
                            case CaveKit.Theme.Swamp:
                                // The swamp log is 2 × 2.4 × `sz` long and `th * StageH` tall.
                                // Moss sits on top of it, and mushrooms stand .4 beyond its long
                                // side.
                                bool longX = F(rg) < .5f; float seg = sz * 2.4f, th = .6f;
                                var mo = CHex("3a3428");
                                if (longX) s.Box(g.geo, new Vector3(p.x - seg, Y, p.z - th), new Vector3(p.x + seg, Y + th * StageH, p.z + th), mo, true, false);
                                else s.Box(g.geo, new Vector3(p.x - th, Y, p.z - seg), new Vector3(p.x + th, Y + th * StageH, p.z + seg), mo, true, false);
                                CaveKit.MossPatch(s, new Vector3(p.x, Y + th * StageH, p.z), .8f, pal, rd, false);
                                CaveKit.MushroomCluster(s, new Vector3(p.x + (longX ? 0 : th + .4f), Y, p.z + (longX ? th + .4f : 0)), .6f, 3, pal, rd);
                                break;
                            default:
                                // The default boulder has a random width, depth and height, plus a
                                // smaller offset box on top that reaches 1.55 times its height.
                                float rw = sz * (1 + F(rg) * .5f), rz = sz * (.8f + F(rg) * .5f), ry = sz * (.9f + F(rg) * .9f);
                                var lit = Dk(pal.wall2); var shd = Dk(pal.wall);
                                // Built themes swap in paler masonry-like tones for the lit and
                                // shaded faces.
                                if (CaveKit.Built(g.th)) { lit = Dk(Color.Lerp(pal.wall, CHex("b8ad98"), .2f)); shd = Dk(pal.wall2); }
                                s.Box(g.geo, new Vector3(p.x - rw, Y, p.z - rz), new Vector3(p.x + rw, Y + ry, p.z + rz), lit, true, false);
                                s.Box(g.geo, new Vector3(p.x - rw * .6f + NarrOut, Y + ry, p.z - rz * .6f), new Vector3(p.x + rw * .55f, Y + ry * 1.55f, p.z + rz * .5f), shd, true, false);
                                s.Post(p.x + rw * .8f, p.z - rz * .2f, rw * NarrIn, rz * .5f, Y, Y + ry * .5f, shd, false);
                                // A moss cap is added only when the palette's `mossAmt` is above
                                // .15.
                                if (pal.mossAmt > .15f) s.Post(p.x, p.z, rw * .95f, rz * .95f, Y + ry, Y + ry + .06f, CaveKit.Prop(Color.Lerp(pal.moss, pal.mossB, F(rd))), false);
                                if (g.th == CaveKit.Theme.Desert) SandMound(g, p + new Vector3(rw * .6f, 0, rz + .6f), 1.6f);
                                // Four pebbles are scattered .5 to 1.5 beyond the boulder's X
                                // half-width, in random directions.
                                for (int i = 0; i < 4; i++)
                                {
                                    float a = F(rd) * 6.28f, rr = 0.15f + F(rd) * AltarStepRise;
                                    var d = Dir(a); var cc = p + d * (rw + .5f + F(rd));
                                    s.Post(cc.x, cc.z, rr, rr, Y, Y + rr * 1.2f, CaveKit.Prop(shd), false);
                                }
                                break;
                        }
                    }
                }
    }
}
