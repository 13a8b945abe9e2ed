/*
 * Builds region-themed set pieces for the arena: a sarcophagus, a sun statue, and swamp, ice,
 * ruins and jungle props. Each region method switches on an integer kind to pick one arrangement,
 * and the default branch catches every unlisted value. Each piece is placed relative to an origin
 * p and a facing f through OtC and OtB, or at absolute x/z through otS.Post with heights offset by
 * otY. Light comes from otS.Glow, and sizes, offsets and variants are varied by OtF() and otR. The
 * ruins and ice branches hand off to helpers: OtCoffin, OtCandelabra, OtSkullPile (which repeats
 * OtSkull) and OtFrozenWarrior.
 */
using UnityEngine;

namespace SelvaNex
{
    /// World-themed props — each makes the arena read as the region it's
    /// recreating, not just its color palette.
    public partial class WorldMode : MonoBehaviour
    {
        // Sarcophagus: a stone box with glowing bands, either sealed by its
        // lid or opened with the lid pushed aside.
        void OtSarcophagus(CaveKit.Pal pal, Vector3 p, Vector3 f, bool open)
        {
            // Colors come from OtPr with fixed strings, except plate, which is pal.glowA scaled by
            // .55 so the bands follow the region's palette.
            var stone = OtPr("8a6a46"); var lid = OtPr("c89a40"); var gold = OtPr("f0c050");
            var glow = OtPr("2a5aa0");
            var plate = CaveKit.Mul(pal.glowA, 0.55f);
            // plinth and box
            OtC(p, f, 0, 0, .68f, 1.32f, 0f, .3f, stone, false);
            OtC(p, f, 0, 0, .56f, 1.2f, .3f, .92f, lid, false);
            // Despite its name, the loop value goes into the first and fourth numbers of OtB. This
            // gives two thin bands .02 across, centred at -.57 and .57 and spanning heights .58 to
            // .64. Like the other palette-glow pieces, they pass true as the last argument.
            foreach (float y in new[] { -.57f, .57f })
                OtB(p, f, y - .01f, .58f, -1f, y + .01f, .64f, 1, plate, true);
            // A third band runs crosswise from 1.2 to 1.22 in the third coordinate, matching the
            // box's 1.2 extent, so it lies along that end face.
            OtB(p, f, -.4f, .58f, 1.2f, .4f, .64f, 1.22f, plate, true);
            // The closed branch adds lid and head pieces above .92. The open branch instead sets a
            // dark interior piece from .88 to .92, level with the box rim.
            if (!open)
            {
                // the lid
                OtC(p, f, 0, 0, .6f, 1.24f, .92f, 1.1f, lid, false);
                // The head end sits at the negative third coordinate, -1.2 to -.58, and rises to
                // 1.38, above the lid's 1.1 top. The two dark slits mirror each other between ±.07
                // and ±.2.
                OtB(p, f, -.34f, 1.1f, -1.16f, .34f, 1.38f, -.58f, gold, false);
                OtB(p, f, -.36f, 1.1f, -1.2f, .36f, 1.3f, -1.1f, glow, false);
                OtB(p, f, -.2f, 1.3f, -.6f, -.07f, 1.36f, -.58f, OtPr("1a1410"), false);
                OtB(p, f, .07f, 1.3f, -.6f, .2f, 1.36f, -.58f, OtPr("1a1410"), false);
                // the glowing chest plate
                OtB(p, f, -.42f, 1.1f, -.3f, .42f, 1.22f, .1f, glow, false);
                // Scaled by .7 instead of the plate's .55 and flagged true, the inner piece is
                // brighter than the bands. It reaches 1.26, just above the 1.22 top of the plate
                // around it.
                OtB(p, f, -.12f, 1.12f, -.25f, .12f, 1.26f, .05f, CaveKit.Mul(pal.glowA, 0.7f), true);
            }
            else
            {
                // open: lid pushed aside, empty interior
                OtB(p, f, .3f, .92f, -1.1f, 1.5f, 1.1f, 1.3f, lid, false);
                // The dark interior piece is slightly smaller than the box (.48 by 1.12 against
                // .56 by 1.2), so a rim of box color stays visible around it.
                OtC(p, f, 0, 0, .48f, 1.12f, .88f, .92f, OtPr("1a140e"), false);
                OtC(p, f, 0, .1f, .26f, .85f, .92f, 1.08f, OtPr("cfc0a0"), false);
                // The two pieces at -.88 share the head end with the closed lid's head pieces. The
                // glowing one sits inside the pale one, narrower and only from 1.04 to 1.08.
                OtC(p, f, 0, -.88f, .18f, .18f, .92f, 1.14f, OtPr("cfc0a0"), false);
                OtC(p, f, 0, -.88f, .12f, .02f, 1.04f, 1.08f, CaveKit.Mul(pal.glowA, 0.8f), true);
            }
            // The light is placed at 1.2 for both states, so an open sarcophagus is lit as
            // brightly as a closed one.
            otS.Glow(p + Vector3.up * 1.2f, CaveKit.A(pal.glowA, 0.12f), 3.0f, 0, 0f, OtF());
        }

        // Sun statue: a stone dais with a banner disc behind, a glowing star
        // on its stand, and a crown on a cushion at the side.
        void OtSunStatue(CaveKit.Pal pal, Vector3 p, Vector3 f)
        {
            // All fixed colors here use OtPr, except the two small pieces below that use OtH. Only
            // glow derives from the palette, at .9 of pal.glowA.
            var gold = OtPr("b08a5e"); var bronze = OtPr("d8a040"); var amber = OtPr("f0c860");
            var blue = OtPr("2a6ab0"); var star = OtPr("e8dcb0");
            var glow = CaveKit.Mul(pal.glowA, 0.9f);
            // the dais: a raised disc with its step
            OtC(p, f, 0, 0, .95f, .95f, 0f, .7f, gold, false);
            // A ring 1.0 across, from .6 to .7, overlaps the top of the .95 dais, so its glow
            // shows as an edge just outside the stone.
            OtC(p, f, 0, 0, 1.0f, 1.0f, .6f, .7f, CaveKit.Mul(pal.glowA, 0.5f), true);
            // Two bronze pieces at ±.24 rise from the dais top at .7 up to 2.
            OtC(p, f, -.24f, .05f, .2f, .25f, .7f, 2f, bronze, false);
            OtC(p, f, .24f, .05f, .2f, .25f, .7f, 2f, bronze, false);
            // the banner behind it: a gold-rimmed blue disc on a post
            OtC(p, f, 0, .05f, .56f, .36f, 1.6f, 2.25f, star, false);
            OtC(p, f, 0, .05f, .58f, .38f, 2.1f, 2.22f, amber, false);
            OtC(p, f, 0, 0, .5f, .3f, 2.25f, 3.2f, bronze, false);
            OtC(p, f, 0, 0, .62f, .37f, 2.98f, 3.24f, blue, false);
            OtC(p, f, 0, .02f, .6f, .37f, 3.06f, 3.14f, amber, false);
            OtC(p, f, 0, 0, .28f, .3f, 3.24f, 3.86f, bronze, false);
            // The blue side pieces span ±.28 to ±.42 between 3.15 and 3.9. The amber cap from 3.86
            // to 3.96 spans both of them.
            OtB(p, f, -.42f, 3.15f, -.32f, -.28f, 3.9f, .2f, blue, false);
            OtB(p, f, .28f, 3.15f, -.32f, .42f, 3.9f, .2f, blue, false);
            OtB(p, f, -.42f, 3.86f, -.32f, .42f, 3.96f, .22f, amber, false);
            // the star on its stand
            OtB(p, f, -.17f, 3.58f, .3f, -.06f, 3.66f, .32f, OtH("6ae8ff"), true);
            OtB(p, f, .06f, 3.58f, .3f, .17f, 3.66f, .32f, OtH("6ae8ff"), true);
            // The star is a central piece from 4 to 4.68, a narrower cap up to 4.78 and two side
            // arms from 4.12 to 4.56. The light at 4.35 falls inside that span.
            OtB(p, f, -.36f, 4f, -.06f, .36f, 4.68f, .06f, glow, true);
            OtB(p, f, -.24f, 4.68f, -.06f, .24f, 4.78f, .06f, glow, true);
            OtB(p, f, -.46f, 4.12f, -.05f, -.36f, 4.56f, .05f, glow, true);
            OtB(p, f, .36f, 4.12f, -.05f, .46f, 4.56f, .05f, glow, true);
            otS.Glow(p + Vector3.up * 4.35f, CaveKit.A(pal.glowA, 0.35f), 2.6f, 0, 0f, OtF());
            // the crown on its cushion at the dais's side
            OtC(p, f, .68f, 0, .14f, .16f, 2.3f, 3.05f, bronze, false);
            OtB(p, f, .6f, 2.3f, 0, .82f, 2.48f, .55f, bronze, false);
            OtC(p, f, .75f, .58f, .06f, .06f, .7f, 4.4f, OtPr("8a6a2a"), false);
            OtC(p, f, .75f, .58f, .2f, .06f, 4.25f, 4.33f, amber, false);
            OtB(p, f, .6f, 4.4f, .52f, .9f, 4.7f, .64f, glow, true);
            OtC(p, f, -.68f, 0, .14f, .16f, 2.6f, 3.05f, bronze, false);
            OtB(p, f, -.6f, 2.6f, .1f, .15f, 2.78f, .36f, bronze, false);
        }

        // swamp ──────────────────────────────────────────────────────────
        void OtPropSwamp(CaveKit.Pal pal, Vector3 p, Vector3 f, int kind)
        {
            // side is f turned a quarter turn in the horizontal plane, so f = (0,0,1) gives
            // (1,0,0). Its length equals f's horizontal length, so side offsets are in metres only
            // when f is level and unit length.
            var side = new Vector3(f.z, 0, -f.x);
            // Kinds 0, 1 and 2 pick a set piece. Every other value, negative ones included, falls
            // to the default.
            switch (kind)
            {
                case 0: // colony cap, lit
                    {
                        // OtShroomPal receives otR.Next(7) as its variant. The cluster makes its
                        // own draw, so it may get a different variant than the cap, while the
                        // light uses the cap's glowA.
                        var c = OtShroomPal(pal, otR.Next(7));
                        CaveKit.GlowMushroom(otS, p, 1.5f + OtF() * 1f, c, true, OtF(), otR);
                        CaveKit.MushroomCluster(otS, p + f * 2.2f, 1.4f, 5, OtShroomPal(pal, otR.Next(7)), otR);
                        otS.Glow(p + Vector3.up * 3f, CaveKit.A(c.glowA, 0.24f), 8f, 0, 0f, OtF());
                        break;
                    }
                case 1: // spore pool
                    {
                        var c = OtShroomPal(pal, otR.Next(7));
                        // The pool's second radius is .8 r and its light radius is 3 r. For
                        // example, OtF() = .5 gives r = 2.7, then 2.16 and 8.1.
                        float r = 2f + OtF() * 1.4f;
                        CaveKit.Pool(otS, p, r, r * .8f, pal, CaveKit.Theme.Swamp, otR, false, 0f);
                        otS.Glow(p + Vector3.up * .3f, CaveKit.A(c.glowA, .3f), r * 3f, 0, 0f, OtF());
                        // spores rising off it
                        int n = Mathf.RoundToInt(14 * otS.particles);
                        for (int i = 0; i < n; i++)
                            otS.Glow(p + new Vector3((OtF() - .5f) * r * 1.6f, .3f + OtF() * 3.5f, (OtF() - .5f) * r * 1.6f),
                                CaveKit.A(i % 2 == 0 ? c.glowA : c.glowB, 0.6f), 0.09f, 1, 0.6f + OtF(), OtF());
                        for (int i = 0; i < 4; i++)
                        {
                            // 6.28 is roughly one full turn in radians. Each of the four small
                            // mushrooms therefore sits at a drawn angle, 1.1 r out, just past the
                            // pool radius r.
                            float ang = OtF() * 6.28f; Vector3 o = OtDir(ang) * r * 1.1f;
                            CaveKit.GlowMushroom(otS, p + o, 0.6f + OtF() * 0.6f, c, false, OtF(), otR);
                        }
                        break;
                    }
                case 2: // pink rift crack
                    {
                        // Both cracks use the same OtH color. The main crack passes 6 +
                        // otR.Next(4), and the one shifted 1.2 sideways passes a fixed 4.
                        var c = OtH("ff3ac8");
                        OtCrack(p, c, 6 + otR.Next(4));
                        OtCrack(p + side * 1.2f, c, 4);
                        // fleshy mounds around it
                        for (int i = 0; i < 4; i++)
                        {
                            // Mounds land anywhere in a square reaching 1.5 either side of p, in
                            // world x and z rather than along f.
                            Vector3 o = p + new Vector3((OtF() - .5f) * 3f, 0, (OtF() - .5f) * 3f);
                            float rr = 0.15f + OtF() * 0.25f;
                            // Each mound body rises rr * 1.4 from otY, topped by a half-width cap
                            // up to rr * 1.6 in the crack color at .8. For example, rr = .3 gives
                            // a body to .42 and a cap to .48.
                            otS.Post(o.x, o.z, rr, rr, otY, otY + rr * 1.4f, OtPr("4a1a4a"), false);
                            otS.Post(o.x, o.z, rr * 0.5f, rr * 0.5f, otY + rr * 1.4f, otY + rr * 1.6f, CaveKit.Mul(c, 0.8f), true);
                        }
                        break;
                    }
                default: // mushrooms + moss patch
                    // The two mushrooms sit on opposite sides of p, 1.3 and 1.4 along side, with
                    // the second also moved .6 along f. The moss patch stays centred on p.
                    CaveKit.GlowMushroom(otS, p - side * 1.3f, 1.0f + OtF() * 0.5f, OtShroomPal(pal, otR.Next(7)), true, OtF(), otR);
                    CaveKit.GlowMushroom(otS, p + side * 1.4f + f * 0.6f, 0.7f + OtF() * 0.4f, OtShroomPal(pal, otR.Next(7)), true, OtF(), otR);
                    CaveKit.MossPatch(otS, p, 2f, pal, otR, true);
                    break;
            }
        }

        // ice ────────────────────────────────────────────────────────────
        void OtPropIce(CaveKit.Pal pal, Vector3 p, Vector3 f, int kind)
        {
            // Kind 1 builds the warrior and kind 2 the crystals. Kind 0 and every other value
            // build the column.
            switch (kind)
            {
                case 1: // frozen warrior
                    OtFrozenWarrior(pal, p, f);
                    break;
                case 2: // ice crystal cluster, lit
                    CaveKit.CrystalCluster(otS, p, 1.6f + OtF() * 0.6f, pal, otR);
                    otS.Glow(p + Vector3.up * 2f, CaveKit.A(pal.glowA, 0.2f), 6f, 0, 0f, OtF());
                    break;
                default: // ice column rising from the floor to the ceiling
                    // The column's height comes from OtCeil(p) and is measured up from otY,
                    // because every Post below adds otY.
                    float ceil = OtCeil(p);
                    var bl = OtPr("bfe4ff"); var gg = OtPr("a8d4f8"); var wh = OtPr("d8f0ff");
                    float r0 = 0.9f + OtF() * 0.5f;
                    // Segments are 1.2 apart. For example, ceil = 6 gives n = 5, with bases at 0,
                    // 1.2, 2.4, 3.6 and 4.8. A ceil of 0 or less gives no segments.
                    int n = Mathf.CeilToInt(ceil / 1.2f);
                    for (int i = 0; i < n; i++)
                    {
                        // Each segment is 1.25 tall, so it overlaps the next by .05. The last is
                        // clipped to ceil + .3: with ceil = 6 it runs from 4.8 to 6.05.
                        float y0 = i * 1.2f, y1 = Mathf.Min(ceil + .3f, y0 + 1.25f);
                        // dt is 0 at 45% of the height and grows toward the ends, giving a waist.
                        // With n = 5, i = 0 gives dt = .7 and radius .88 r0, while i = 2 gives dt
                        // = .1 and .64 r0.
                        float dt = Mathf.Abs((i + .5f) / n - .45f) * 2f;
                        float r = r0 * (.6f + .4f * dt) * (i % 2 == 0 ? 1f : .92f);
                        // Odd segments are shrunk by .92, and colors cycle bl, gg, wh by i % 3, so
                        // neighbouring segments differ.
                        otS.Post(p.x, p.z, r, r * .9f, otY + y0, otY + y1, i % 3 == 0 ? bl : (i % 3 == 1 ? gg : wh), false);
                    }
                    // The glowing strip stops at 10 high even when the column is taller. It
                    // reaches r0 * .72 + .04 along the third coordinate.
                    OtB(p, f, -.12f, .3f, 0, .12f, Mathf.Min(ceil, 10f) - .2f, r0 * .72f + .04f, CaveKit.Mul(pal.glowA, .55f), true);
                    // The base is a flat ring 1.5 r0 by 1.4 r0 and .3 tall, wider than any
                    // segment.
                    otS.Post(p.x, p.z, r0 * 1.5f, r0 * 1.4f, otY, otY + .3f, OtPr("e8f6ff"), false);
                    otS.Glow(p + Vector3.up * 2.5f, CaveKit.A(pal.glowA, 0.2f), 5f, 0, 0f, OtF());
                    break;
            }
        }

        // a figure locked in a block of ice — frosted greys, dim glowing eyes
        void OtFrozenWarrior(CaveKit.Pal pal, Vector3 p, Vector3 f)
        {
            var flesh = OtPr("5a6e8a"); var fr = OtPr("8aa0b8"); var cloth = OtPr("3e4e6a");
            var iceC = OtPr("a0b8d0");
            // The legs sit at -.17 and .17, the right one shifted .1 in the second offset, and
            // both run from .1 to .95, where the torso starts.
            OtC(p, f, -.17f, 0, .13f, .15f, 0.1f, .95f, cloth, false);
            OtC(p, f, .17f, .1f, .13f, .15f, 0.1f, .95f, cloth, false);
            OtC(p, f, 0, 0, .36f, .22f, .95f, 1.75f, flesh, false);
            OtC(p, f, 0, 0, .46f, .26f, 1.55f, 1.8f, OtPr("4a5a78"), false);
            OtC(p, f, 0, 0, .2f, .2f, 1.8f, 2.15f, fr, false);
            OtC(p, f, 0, 0, .23f, .23f, 2.05f, 2.25f, OtPr("4a5a78"), false);
            // dim eyes
            OtB(p, f, -.1f, 1.98f, .2f, -.03f, 2.03f, .21f, CaveKit.Mul(pal.glowA, 0.6f), true);
            OtB(p, f, .03f, 1.98f, .2f, .1f, 2.03f, .21f, CaveKit.Mul(pal.glowA, 0.6f), true);
            OtC(p, f, -.46f, .05f, .1f, .12f, 1.1f, 1.75f, flesh, false);
            OtC(p, f, -.6f, .15f, .04f, .32f, .9f, 1.6f, OtPr("4a5a78"), false);
            // The right arm is placed higher than the left, from 1.65 to 2.3. A thin iceC piece
            // continues from there up to 3.2, with a narrow crosspiece at 2.28 to 2.34.
            OtC(p, f, .46f, .05f, .1f, .12f, 1.65f, 2.3f, flesh, false);
            OtC(p, f, .46f, .05f, .05f, .05f, 2.3f, 3.2f, iceC, false);
            OtC(p, f, .46f, .05f, .15f, .05f, 2.28f, 2.34f, OtPr("6a5a40"), false);
            // the ice block around him, on a base with corner posts
            float gw = .85f + OtF() * 0.15f, gh = .7f;
            // Both ice pieces pass colors with alpha .26 and .3 to OtIceB. The first spans 0 to
            // 3.4, above the figure's highest point at 3.2.
            OtIceB(p, f, 0, 0, gw, gh, 0, 3.4f, new Color(.72f, .9f, 1f, .26f));
            OtIceB(p, f, .1f, .05f, gw * .8f, gh * .85f, 3.4f, 3.75f, new Color(.8f, .94f, 1f, .3f));
            // The base is .12 wider than the ice on each axis and .18 tall. The corner posts start
            // at that .18 top.
            OtC(p, f, 0, 0, gw + .12f, gh + .12f, 0f, .18f, OtPr("e8f6ff"), false);
            // Each tuple's signs put a post at ±gw and ±gh, the same extents given to the first
            // ice piece, and the posts end at its 3.4 top.
            foreach (var fl in new[] { (-1f, -1f), (1f, -1f), (-1f, 1f), (1f, 1f) })
                OtC(p, f, fl.Item1 * gw, fl.Item2 * gh, .05f, .05f, 0.18f, 3.4f, OtPr("dff4ff"), false);
            otS.Glow(p + Vector3.up * 1.8f, CaveKit.A(pal.glowA, 0.18f), 3.6f, 0, 0f, OtF());
        }

        // ruins ──────────────────────────────────────────────────────────
        void OtPropRuins(CaveKit.Pal pal, Vector3 p, Vector3 f, int kind)
        {
            // Kinds 0 and 3 are the closed and open coffin and kind 1 is the figure. Every other
            // value gives the candelabra and skull pile.
            switch (kind)
            {
                case 0: // coffin, closed
                    OtCoffin(pal, p, f, false);
                    break;
                case 3: // coffin, open
                    OtCoffin(pal, p, f, true);
                    break;
                case 1: // carved stone figure with a glowing seam, rubble around it
                    {
                        var r = OtPr("8a8698"); var rd = OtPr("6e6a7c");
                        // The figure's pieces stack with no gaps: base 0–.6, step .6–.7, body
                        // .7–2.2, upper 2.2–3.1, head 3.1–3.3.
                        OtC(p, f, 0, 0, .8f, .8f, 0f, .6f, rd, false);
                        OtC(p, f, 0, 0, .7f, .7f, 0.6f, .7f, r, false);
                        OtC(p, f, 0, 0, .55f, .45f, .7f, 2.2f, r, false);
                        OtC(p, f, 0, 0, .48f, .4f, 2.2f, 3.1f, rd, false);
                        OtC(p, f, -.15f, .1f, .3f, .3f, 3.1f, 3.3f, r, false);
                        OtC(p, f, .55f, .15f, .14f, .16f, 2.2f, 2.95f, r, false);
                        OtC(p, f, .55f, .35f, .12f, .2f, 2.05f, 2.3f, r, false);
                        // The seam is a thin piece, .03 deep at offset .42, between heights 1.2
                        // and 1.6.
                        OtC(p, f, 0, .42f, .4f, 0.03f, 1.2f, 1.6f, CaveKit.Mul(pal.glowA, 0.45f), true);
                        // a fallen block beside it
                        Vector3 bo = p + f * 1.6f + new Vector3(f.z, 0, -f.x) * .9f;
                        // The two block pieces overlap between .35 and .55, and the upper one is
                        // slightly wider, so it reads as a tilted second stone.
                        otS.Post(bo.x, bo.z, 0.32f, 0.34f, otY, otY + 0.55f, rd, false);
                        otS.Post(bo.x, bo.z, 0.36f, 0.38f, otY + 0.35f, otY + 0.62f, r, false);
                        for (int i = 0; i < 4; i++)
                        {
                            // The four rubble stones sit 1 plus up to 1.5 times OtF() along f,
                            // with side offsets within ±1.5 times the OtF() spread.
                            Vector3 o = p + f * (1f + OtF() * 1.5f) + new Vector3(f.z, 0, -f.x) * ((OtF() - .5f) * 3f);
                            float rr = .12f + OtF() * .22f;
                            otS.Post(o.x, o.z, rr, rr * .8f, otY, otY + rr, r, false);
                        }
                        CaveKit.Candles(otS, p + f * .9f, pal, otR);
                        break;
                    }
                default: // candelabra + skull pile
                    OtCandelabra(pal, p, f);
                    // With levels = 2 the pile holds nine skulls, then four, for 13 in all.
                    OtSkullPile(pal, p + f * 1.3f, 2);
                    break;
            }
        }

        // three candles on an iron stand, each with its own small light
        void OtCandelabra(CaveKit.Pal pal, Vector3 p, Vector3 f)
        {
            var m = OtPr("2e2c34");
            OtC(p, f, 0, 0, .35f, .35f, 0f, .12f, m, false); // base plate
            OtC(p, f, 0, 0, .07f, .07f, .12f, 2.3f, m, false); // stem
            OtC(p, f, 0, 0, .75f, .05f, 2f, 2.08f, m, false);  // bench
            foreach (float xx in new[] { -.7f, 0f, .7f })
            {
                // The centre candle stands on the stem top at 2.3. The outer two stand on the
                // bench top at 2.08.
                float top = xx == 0 ? 2.3f : 2.08f;
                OtC(p, f, xx, 0, .09f, .09f, top, top + .08f, m, false);
                OtC(p, f, xx, 0, .05f, .05f, top + .08f, top + .3f, OtPr("d8d0c0"), false);
                // The flame piece uses pal.torch, flagged true, from .3 to .42 above the holder
                // top.
                OtC(p, f, xx, 0, .035f, .035f, top + .3f, top + .42f, pal.torch, true);
                // localised point light over each flame
                Vector3 fpos = p + new Vector3(f.z, 0, -f.x) * xx + Vector3.up * (top + .4f);
                otS.Glow(fpos, CaveKit.A(pal.torch, 0.6f), 0.55f, 3, 0f, OtF());
            }
            // A broad, faint light at 2.4, alpha .2 and radius 4.5, covers the whole stand.
            otS.Glow(p + Vector3.up * 2.4f, CaveKit.A(pal.torch, 0.2f), 4.5f, 0, 0f, OtF());
        }

        // one skull: cranium + jaw + eye glow
        void OtSkull(Vector3 c, Vector3 f, CaveKit.Pal pal, bool lit)
        {
            // Heights are relative to c: the cranium runs from 0 to .36, and the jaw starts just
            // below at -.02, shifted .14 forward.
            OtC(c, f, 0, 0, 0.21f, 0.2f, 0f, .36f, CaveKit.Prop(pal.bone), false);            // cranium
            OtC(c, f, 0, 0.14f, 0.13f, 0.08f, -0.02f, .1f, CaveKit.Prop(CaveKit.Mul(pal.bone, .85f)), false); // jaw
            // A lit skull gets pal.torch and passes true. An unlit one gets a dark OtPr color and
            // passes false.
            OtB(c, f, -.15f, .15f, .2f, .15f, .23f, .22f, lit ? pal.torch : OtPr("141016"), lit); // eye glow
        }

        // skull pile: square layers of skulls, narrowing upward
        void OtSkullPile(CaveKit.Pal pal, Vector3 p, int levels)
        {
            // The facing is fixed to Vector3.back, so skulls face the same way whatever facing the
            // caller used.
            Vector3 f = Vector3.back;
            for (int lvl = 0; lvl < levels; lvl++)
            {
                // Each layer is one narrower than the last. With levels = 2, widths are 3 then 2.
                int w = levels - lvl + 1;
                for (int x = 0; x < w; x++)
                    for (int z = 0; z < w; z++)
                    {
                        // Offsets are centred on p in .42 steps: w = 3 gives -.42, 0 and .42, and
                        // w = 2 gives -.21 and .21. Each layer is raised .34.
                        float ox = (x - (w - 1) * .5f) * .42f, oz = (z - (w - 1) * .5f) * .42f;
                        // Only top-layer skulls can be lit, each when its own OtF() draw is below
                        // .5.
                        OtSkull(p + new Vector3(ox, lvl * .34f, oz), f, pal, lvl == levels - 1 && OtF() < .5f);
                    }
            }
        }

        void OtCoffin(CaveKit.Pal pal, Vector3 p, Vector3 f, bool open)
        {
            var wood = OtPr("4a3428"); var pl = OtPr("5a4030"); var m = OtPr("2e2c34");
            // riser + box
            OtC(p, f, 0, 0, .55f, 1.15f, 0f, .12f, OtPr("3a3436"), false);
            // The box is two halves: the head half from -1.1 to .3 is .58 wide, and the foot half
            // from .3 to 1.1 is .42 wide.
            OtB(p, f, -.58f, .12f, -1.1f, .58f, .75f, .3f, wood, false);
            OtB(p, f, -.42f, .12f, .3f, .42f, .75f, 1.1f, wood, false);
            // The bands at -.6 and .6 take widths .6 and .44, matching the wider and narrower
            // halves they wrap.
            foreach (float xx in new[] { -.6f, .6f })
                OtC(p, f, 0, xx, xx < 0 ? .6f : .44f, .05f, 0.1f, .78f, m, false);
            if (!open)
            {
                // The lid repeats both halves .04 wider and from .75 to .88.
                OtB(p, f, -.62f, .75f, -1.14f, .62f, .88f, .3f, pl, false);
                OtB(p, f, -.46f, .75f, 0.3f, .46f, .88f, 1.14f, pl, false);
                // The two thin glowing pieces cross: one long along the length at -.2, one across
                // at -.45, both on the lid top.
                OtC(p, f, 0, -.2f, .05f, .55f, .88f, .91f, CaveKit.Mul(pal.glowA, 0.5f), true);
                OtC(p, f, 0, -.45f, .28f, .05f, .88f, .91f, CaveKit.Mul(pal.glowA, 0.5f), true);
                // candles at the head
                CaveKit.Candles(otS, p - f * .75f + Vector3.up * .88f, pal, otR);
            }
            else
            {
                // open: lid stood up at the side, a skull and ribs inside
                OtB(p, f, .75f, 0f, -1.0f, .9f, 1.05f, 1.0f, pl, false);
                OtC(p, f, 0, 0, .45f, 1f, .7f, .74f, OtPr("161216"), false);
                // The skull sits .72 up on the dark floor piece (.7–.74). It is always lit, unlike
                // pile skulls.
                OtSkull(p - f * .75f + Vector3.up * .72f, f, pal, true);
                {
                    var bone = CaveKit.Prop(pal.bone);
                    // Four ribs at -.35, -.15, .05 and .25 are crossed by one long piece at .1.
                    for (int i = 0; i < 4; i++)
                        OtC(p, f, 0, -.35f + i * .2f, .28f, .04f, .74f, .8f, bone, false);
                    OtC(p, f, 0, .1f, .04f, .6f, .74f, .82f, bone, false);
                }
            }
        }

        // jungle ─────────────────────────────────────────────────────────
        void OtPropJungle(CaveKit.Pal pal, Vector3 p, Vector3 f, int kind)
        {
            // altE, at .75 of pal.glowA, is shared by the gate bands, the tree bands and the altar
            // slits.
            var moss = OtPr("6a7a5e"); var bark = OtPr("54624a"); var altE = CaveKit.Mul(pal.glowA, 0.75f);
            Vector3 side = new Vector3(f.z, 0, -f.x);
            switch (kind)
            {
                case 0: // gate: a slab framed by glowing bands, a beam above, water dripping into a basin
                    OtB(p, f, -1.3f, 0f, -.9f, 1.3f, 4.6f, .05f, bark, false);      // back slab
                    OtB(p, f, -1.36f, 4.4f, -.9f, 1.36f, 4.62f, .1f, altE, true);   // span band
                    OtB(p, f, -1.36f, 0f, -.9f, -1.3f, 4.4f, .1f, altE, true);      // west jamb band
                    OtB(p, f, 1.3f, 0f, -.9f, 1.36f, 4.4f, .1f, altE, true);        // east jamb band
                    OtB(p, f, -.6f, 3.3f, -.2f, .6f, 3.75f, .7f, moss, false);      // beam soffit
                    OtB(p, f, -.5f, 2.65f, 0f, .5f, 3.3f, 1.45f, moss, false);      // beam mass
                    OtB(p, f, -.42f, 2.2f, 0f, .42f, 2.42f, 1.25f, bark, false);    // cross piece
                    OtB(p, f, -.4f, 3.3f, .45f, -.22f, 3.48f, .66f, altE, true);    // soffit rune: north
                    OtB(p, f, .22f, 3.3f, .45f, .4f, 3.48f, .66f, altE, true);      // soffit rune: south
                    // two pale teeth under the beam
                    OtB(p, f, -.36f, 2.42f, 1.15f, -.26f, 2.65f, 1.25f, OtPr("e8d080"), false);
                    OtB(p, f, .26f, 2.42f, 1.15f, .36f, 2.65f, 1.25f, OtPr("e8d080"), false);
                    // moss along the top of the beam
                    OtB(p, f, -.62f, 3.75f, -.2f, .62f, 3.82f, .6f, CaveKit.Prop(pal.moss), false);
                    // water dripping off the beam, glowing as it falls into a basin
                    Vector3 inPt = p + f * 1.2f + Vector3.up * 2.4f;
                    var inY = pal.waterGlow;
                    Vector3 ti;
                    // The last argument i / 8 gives the eight drips evenly staggered phases: 0,
                    // .125 and so on up to .875.
                    for (int i = 0; i < 8; i++)
                        otS.Glow(inPt + new Vector3((OtF() - .5f) * .2f, 0, (OtF() - .5f) * .2f), CaveKit.A(inY, .45f), .12f, 2, 2.3f, i / 8f);
                    // The loop places four faint lights at .5, 1.1, 1.7 and 2.3 in the falling
                    // line, stopping before 2.4.
                    for (float fb = .5f; fb < 2.4f; fb += .6f)
                        otS.Glow(p + f * 1.3f + Vector3.up * fb, CaveKit.A(inY, .07f), .5f, 0, 0, OtF());
                    // ti matches the basin's 1.6 offset along f. The pool sits .4 up, just below
                    // the basin's .45 top.
                    ti = p + f * 1.6f;
                    OtC(p, f, 0, 1.6f, 1.1f, .9f, 0f, .45f, bark, false);
                    CaveKit.Pool(otS, ti + Vector3.up * .4f, .85f, .65f, pal, CaveKit.Theme.Jungle, otR, true, OtF());
                    otS.Glow(inPt, CaveKit.A(pal.glowA, 0.18f), 3f, 0, 0f, OtF());
                    break;

                case 1: // great tree: trunk with glowing bands, vines hanging from the top
                    {
                        // The height is capped at 14 whatever OtCeil returns.
                        float top = Mathf.Min(OtCeil(p), 14f);
                        otS.Post(p.x, p.z, 1f, 1f, otY, otY + 0.6f, bark, false);
                        // The trunk starts on the .6 base and runs to top + .2.
                        otS.Post(p.x, p.z, 0.75f, 0.75f, otY + 0.6f, otY + top + 0.2f, moss, false);
                        // glowing bands up the trunk
                        for (float y = StageH; y < Mathf.Min(top, 10f) - .5f; y += 2.4f)
                        {
                            otS.Post(p.x, p.z, 0.8f, 0.8f, otY + y, otY + y + .12f, altE, true);
                            otS.Post(p.x, p.z, 0.82f, 0.82f, otY + y + .12f, otY + y + .3f, bark, false);
                        }
                        // Offsets (i - 1.5) * .5 spread the vines at -.75, -.25, .25 and .75 along
                        // side. Their length is capped at top - 2.
                        for (int i = 0; i < 4; i++)   // hanging vines from the top
                            CaveKit.Vine(otS, new Vector3(p.x, otY + top - .5f, p.z) + side * ((i - 1.5f) * .5f) + f * .8f,
                                Mathf.Min(top - 2f, 2.5f + OtF() * 5f), pal, otR, false);
                        CaveKit.Fern(otS, p + f * 1.2f, 1.1f, pal, otR);
                        CaveKit.Fern(otS, p - side * 1.2f, .9f, pal, otR);
                        otS.Glow(p + f * .9f + Vector3.up * 1.9f, CaveKit.A(pal.glowA, 0.16f), 3f, 0, 0f, OtF());
                        break;
                    }
                case 2: // brazier with a mossy stump beside it
                    CaveKit.Brazier(otS, p, pal, OtF());
                    // The stump stands 1.6 along side, .9 tall, with a slightly wider moss cap
                    // from .9 to .96.
                    otS.Post(p.x + side.x * 1.6f, p.z + side.z * 1.6f, 0.6f, 0.5f, otY, otY + 0.9f, bark, false);
                    otS.Post(p.x + side.x * 1.6f, p.z + side.z * 1.6f, 0.62f, 0.52f, otY + 0.9f, otY + 0.96f, CaveKit.Prop(pal.moss), false);
                    CaveKit.Fern(otS, p - side * 1.4f, 1.2f, pal, otR);
                    CaveKit.Fern(otS, p + f * 1.3f, 0.8f, pal, otR);
                    break;
                default: // altar pillar: square stack narrowing upward + shaft + head
                    {
                        OtC(p, f, 0, 0, .8f, .8f, 0f, .5f, bark, false); // pedestal
                        // Each step is four pieces around the centre, narrowing by .12. The
                        // half-widths go .62, .5, .38, and the steps start at .5, .86 and 1.22,
                        // each .32 tall, so the last tops out at 1.54.
                        float w = .62f;
                        for (int k = 0; k < 3; k++)     // stepped profile tapering in and up
                        {
                            float y0 = .5f + k * .36f, ew = w;
                            Color l = k % 2 == 0 ? moss : OtPr("3a8a6a");
                            OtC(p, f, 0, -ew + .12f, ew, .12f, y0, y0 + .32f, l, false);
                            OtC(p, f, 0, ew - .12f, ew, .12f, y0, y0 + .32f, l, false);
                            OtC(p, f, -ew + .12f, 0, .12f, ew, y0, y0 + .32f, l, false);
                            OtC(p, f, ew - .12f, 0, .12f, ew, y0, y0 + .32f, l, false);
                            w -= .12f;
                        }
                        // The shaft starts at 1.5, inside the top step, so no gap shows.
                        OtC(p, f, 0, 0, .2f, .2f, 1.5f, 2.3f, moss, false); // shaft
                        // head block
                        OtB(p, f, -.3f, 2.3f, -.25f, .3f, 2.7f, .55f, moss, false);
                        // two glowing slits facing forward
                        OtB(p, f, -.26f, 2.5f, .4f, -.12f, 2.62f, .56f, altE, true);
                        OtB(p, f, .12f, 2.5f, .4f, .26f, 2.62f, .56f, altE, true);
                        otS.Glow(p + f * .5f + Vector3.up * 2.55f, CaveKit.A(pal.glowA, .25f), 1.6f, 0, 0f, OtF());
                        CaveKit.Fern(otS, p + side * 1.1f, .9f, pal, otR);
                        break;
                    }
            }
        }
    }
}
