/*
 * Builds the wizard's cone hat under g from the item's palette, tier, variant (kind), seed and
 * look. The palette is fetched once and stored in MythicKit.pal before any piece is made. A tilted
 * brim pivot gets a ring of panels. A chain of step pivots forms the cone, each step parented to
 * the one below, so small per-step tilts add up into a bent tip. The band, front ornament, side
 * stones and the kind-0 feather hang off the cone's base pivot. The top device is built from the
 * last step, and for tier 2 and up a rotating orbit hangs from the middle step.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class EquipVisuals
    {
        /// <summary>
        /// Chapéu de cone do mago: aba em gomos, cone de degraus encadeados, tampo com
        /// enfeite na base, dispositivo por variante no topo e órbita de símbolos nos tiers altos.
        /// </summary>
        private static void GWizHat(Transform g, Item it)
        {
            // The chained assignment sets the shared MythicKit.pal to this item's palette before
            // any geometry call below.
            MythicSets.Pal pal = MythicKit.pal = GPal(it);
            int tier = GT(it);
            int kind = ArcVar(it);
            int seed = GSeed(it);
            int look = ArcLook(it);
            // big means tier 4 or more; gold (look 4) switches on the star patterns on the cone
            // and the ring-and-gems orbit instead of glyphs.
            bool big = tier >= 4;
            bool gold = look == 4;
            Color c1 = pal.cloth, c2 = ClothMid(pal), cDk = pal.clothDk;
            Color trim = ArcTrim(pal, tier);
            MK trimK = ArcTrimK(tier);

            Q(g, V(0f, .565f, -.01f), V(.54f, .07f, .52f), pal.under, MK.Cloth);
            foreach (float side in Sd) Q(g, V(side * .262f, .43f, -.03f), V(.05f, .26f, .46f), pal.under, MK.Cloth);

            Q(g, V(0f, .42f, -.258f), V(.54f, .28f, .05f), pal.under, MK.Cloth);
            // Only this rear strip changes with tier, moving from the dark cloth colour to the
            // dark trim colour and material at tier 1.
            Q(g, V(0f, .527f, .248f), V(.5f, .05f, .03f), tier >= 1 ? pal.trimDk : cDk, tier >= 1 ? MK.Trim : MK.Under);

            // Pivot da aba, na base do cone.
            Transform cone = VoxelFactory.Pivot(g, V(0f, .60f, -0.01f), "Aba");
            // Brim tilt per kind: kind 0 gives (-5, 0, 3), kind 1 gives (-2, 0, -2), and any other
            // kind value falls through to (-3, 0, 0).
            cone.localRotation = Quaternion.Euler(kind == 1 ? -2f : kind == 0 ? -5f : -3f, 0f, kind == 1 ? -2f : kind == 0 ? 3f : 0f);

            float rim = .22f;
            // dh is the brim's outer radius and rim its inner one, so each panel is dh - rim long:
            // .38 for kind 0, .28 for kind 1, .22 otherwise.
            float dh = kind == 1 ? 0.50f : kind == 0 ? 0.60f : 0.44f;
            // Phase comes from the low 10 bits of the seed, giving 0 to 10.23 radians; only kind
            // 1's tilt formula reads it.
            float phase = (seed & 1023) * .01f;

            // Aba em gomos: painéis em volta da base, com caimento por variante.
            for (int i = 0; i < ArcLegs0; i++)
            {
                // The angle divides by a fixed 16, so panels are 22.5 degrees apart and offset by
                // half a step; panel 0 centres at 11.25 degrees.
                float a = (i + .5f) / 16f * Mathf.PI * 2f;
                // Tilt ranges: kind 1 spans 5 to 25 degrees with a seed-dependent wobble, kind 0
                // spans 2 to 16, and other kinds get -10 to -6, an upturned brim.
                float tilt = kind == 1 ? 15f + 5f * Mathf.Cos(2f * a) + 5f * Mathf.Sin(3f * a + phase)
                    : kind == 0 ? 9f + 7f * Mathf.Cos(2f * a)
                    : -8f + 2f * Mathf.Cos(2f * a);
                // Odd panels sit .004 higher and are .004 thicker, so overlapping neighbours do
                // not share the same surfaces.
                Transform gomo = VoxelFactory.Pivot(cone, V(Mathf.Cos(a) * rim, (i & 1) * .004f, Mathf.Sin(a) * rim), "Gomo");
                // The yaw of 90 minus the angle in degrees points the panel's local z outward from
                // the centre, and the tilt is then applied about the panel's own x axis.
                gomo.localRotation = Quaternion.Euler(0f, 90f - a * Mathf.Rad2Deg, 0f) * Quaternion.Euler(tilt, 0f, 0f);
                float len = dh - rim;
                // Width is the outer circumference over 16, enlarged 6% so panels overlap; for
                // kind 0 that is 2π·.6/16·1.06 ≈ .25.
                float wid = Mathf.PI * 2f * dh / 16f * 1.06f;
                // Panels 1, 5, 9 and 13 take the middle cloth colour; all others use the main
                // cloth.
                Q(gomo, V(0f, 0f, len * .5f), V(wid, .034f + (i & 1) * .004f, len), i % 4 == 1 ? c2 : c1, MK.Cloth);
                if (tier >= 1)
                    Q(gomo, V(0f, -.023f, len * .5f - .01f), V(wid * .96f, .008f, len * .9f), pal.under, MK.Cloth);
                Q(gomo, V(0f, .002f, len - .012f), V(wid * 1.02f, .046f + (i & 1) * .004f, .03f), trim, trimK);
                if (kind == 2)
                    Q(gomo, V(0f, .03f, len + .004f), V(wid * 1.03f, .05f, .022f), c1, MK.Cloth, V(-38f, 0f, 0f));
                if (tier >= 3 && (i & 1) == 1)
                    Q(gomo, V(0f, .022f, len - .07f), V(.034f, .008f, .034f), pal.trim, MK.Trim, V(0f, 45f, 0f));
                // For big hats each even panel gets one hot dot placed from Hash01: x within ±30%
                // of the width, z between 25% and 75% of the length.
                if (big && (i & 1) == 0)
                    Q(gomo, V((Hash01(seed + i) - .5f) * wid * .6f, .022f, len * (.25f + .5f * Hash01(seed + i * 3))),
                        V(.024f, .014f, .024f), pal.hot, MK.Hot, V(0f, 45f, 0f));

                // Amuletos pendurados na borda da aba.
                if (kind == 1 && tier >= 2 && (i == 3 || i == 7 || (tier >= 3 && i == 12)))
                {
                    Transform amu = VoxelFactory.Pivot(gomo, V(0f, -.02f, len - .02f), "Amuleto");
                    // Rotating by -tilt cancels the panel's pitch, so the three-link chain hangs
                    // straight down from the brim's yawed frame rather than along the slope.
                    amu.localRotation = Quaternion.Euler(-tilt, 0f, 0f);
                    for (int k = 0; k < 3; k++)
                        Q(amu, V(0f, -.02f - k * .03f, (k & 1) * .003f), V(.012f, .026f, .012f), pal.trim, MK.Trim);
                    if (i == 7)
                    {
                        Q(amu, V(-.012f, -.13f, 0f), V(.016f, .05f, .014f), pal.trim, MK.Trim, V(0f, 0f, 22f));
                        Q(amu, V(.012f, -.13f, .003f), V(.016f, .05f, .014f), pal.trim, MK.Trim, V(0f, 0f, -22f));
                    }
                    else
                    {
                        Q(amu, V(0f, -.125f, 0f), V(.035f, .035f, .016f), pal.hot, MK.Hot, V(0f, 0f, 45f));
                    }
                }
            }

            // kind 0 has 8 steps and other kinds 10, matching the lengths of the sx and sz arrays
            // chosen below.
            int legs = kind == 0 ? 8 : 10;
            float rr = kind == 1 ? .088f : kind == 0 ? .085f : .098f; // a altura de cada degrau
            float baseW = kind == 1 ? 0.50f : kind == 0 ? 0.56f : 0.54f;
            float waist = kind == 2 ? 0.10f : 0.07f;
            // Degrees of x and z tilt added at each step. Because every step is a child of the
            // previous one, they accumulate. Only the first legs - 1 entries are read, since the
            // top step makes no further pivot. For kind 0 the x tilts add up to -64 degrees by the
            // top step.
            float[] sx = kind == 1
                ? new float[] { -2, -3, -3, -2, 5, 9, -6, -16, -24, -32 }
                : kind == 0
                    ? new float[] { -3, -3, -4, -6, -9, -15, -24, -32 }
                    : new float[] { -1, -1, -1, -2, -2, -3, -4, -6, -9, -14 };
            float[] sz = kind == 1
                ? new float[] { 0, 1, 2, 3, 3, 2, -3, -7, -11, -15 }
                : kind == 0
                    ? new float[] { .0f, .0f, 1, 1, 2, 5, 9, 13 }
                    : new float[] { 0, 0, 0, 0, 0, 1, 1, 2, 2, 3 };

            // Base do cone; cada degrau encadeia o próximo em cima.
            Transform zen = VoxelFactory.Pivot(g, V(0f, .615f, -0.02f), "Copa");
            zen.localRotation = Quaternion.Euler(kind == 0 ? -6f : -3f, 0f, 0f);
            Transform prev = zen;
            Transform orbitBase = null;
            float orbitR = baseW;
            for (int i = 0; i < legs; i++)
            {
                // t runs from 0 at the base step to 1 at the top; the float 1f keeps the division
                // fractional.
                float t = i / (legs - 1f);
                // Width eases from baseW to waist. Kind 2's smaller exponent narrows faster near
                // the base. For kind 0 at step 4, t ≈ .571 and pow ≈ .604, so rw ≈ .56 - .49·.604
                // ≈ .264.
                float rw = Mathf.Lerp(baseW, waist, Mathf.Pow(t, kind == 2 ? .75f : .9f));
                bool flip = (i & 1) == 1;
                // Steps are rr apart but rr·1.25 tall, so each overlaps the next by a quarter; the
                // two colours swap on odd steps to form stripes.
                RS(prev, V(0f, rr * .5f, 0f), rw, rr * 1.25f, rw, flip ? c2 : c1, flip ? c1 : c2, MK.Cloth, Vector3.zero);
                // Trim rings are added on step 2 from tier 1, step 4 from tier 2 and step 6 from
                // tier 3.
                if (((tier >= 1 && i == 2) || (tier >= 2 && i == 4) || (tier >= 3 && i == 6)) && i < legs - 1)
                    RS(prev, V(0f, rr * .5f, 0f), rw + .014f, .016f, rw + .014f, pal.trim, pal.trimDk, MK.Trim, Vector3.zero);

                // Runas acesas na face de frente dos degraus de baixo.
                if (tier >= 2 && (i == 3 || (tier >= 3 && i == 5)) && rw > .16f)
                    Glyph(prev, V(0f, rr * .5f, rw * .5f + .006f), Vector3.zero, Mathf.Min(.10f, rw * .34f), seed + i * BossHead0, pal.glow, MK.Glow);

                // Remendo costurado na frente do cone.
                if (kind == 1 && tier <= 1 && i == 2)
                {
                    Q(prev, V(-rw * .18f, rr * .5f, rw * .5f + .004f), new Vector3(.10f, .09f, .012f), Color.Lerp(c1, pal.under, .45f), MK.Cloth, V(0f, 0f, 8f));
                    for (int k = 0; k < 3; k++)
                        Q(prev, V(-rw * .18f - .05f + k * .05f, rr * .5f + .045f, rw * .5f + .011f), new Vector3(.008f, .024f, .006f), pal.bladeDk, MK.Cloth, V(0f, 0f, 8f));
                }
                // Stars need both big and gold and a width above .12; the lower four steps get 2
                // each, higher steps 1.
                if (big && gold && rw > .12f)
                    Stars(prev, V(0f, rr * .5f, 0f), rw * .58f, rr * .8f, rw * .5f + .004f,
                        i < 4 ? 2 : 1, seed + i * 101, pal);
                // The middle step (index 4 for kind 0, 5 otherwise) and its width are kept as the
                // orbit's anchor and base radius.
                if (i == legs / 2) { orbitBase = prev; orbitR = rw; }
                if (i < legs - 1)
                {
                    // Encadeado: o pivot fica em cima do degrau.
                    Transform nx = VoxelFactory.Pivot(prev, V(0f, rr, 0f), "Degrau");
                    nx.localRotation = Quaternion.Euler(sx[i], 0f, sz[i]);
                    prev = nx;
                }
            }

            // Topo do cone.
            Transform zfin = prev;
            // Tampo na base do cone.
            float tH = kind == 2 ? .10f : .075f;
            Color tAr = kind == 0 ? pal.leather : pal.plate;
            MK tAk = kind == 0 ? MK.Leather : MK.Plate;
            // The band sits on the cone's base pivot, .035 wider than the bottom step so it covers
            // the cone's lower edge.
            RS(zen, V(0f, tH * .5f + .005f, 0f), baseW + .035f, tH, baseW + .035f, tAr, tAr, tAk, Vector3.zero);
            if (tier >= 1)
            {
                // From tier 1 two trim rings frame the band, one at its bottom and one at its top
                // height tH.
                RS(zen, V(0f, .012f, 0f), baseW + .046f, .014f, baseW + .046f, pal.trim, pal.trimDk, MK.Trim, Vector3.zero);
                RS(zen, V(0f, tH + 0f, 0f), baseW + .046f, .014f, baseW + .046f, pal.trim, pal.trimDk, MK.Trim, Vector3.zero);
            }
            // Enfeite na frente do tampo: cruzes numa variante, plaqueta emoldurada nas outras.
            float fr = (baseW + .035f) * .5f;
            if (kind == 2)
            {
                // Five crosses spaced .085 apart span x from -.17 to .17 across the front.
                for (int k = -2; k <= 2; k++)
                {
                    var ray = V(k * .085f, tH * .5f + .005f, fr + .004f);
                    Q(zen, ray, new Vector3(.04f, .012f, .008f), trim, trimK);
                    Q(zen, ray + V(0f, 0f, .002f), new Vector3(.012f, .04f, .008f), trim, trimK);
                }
            }
            else
            {
                // The framed plate is centred for kind 0 and shifted .10 to the left for kind 1.
                // Its returned transform carries the gem, which is pushed just past the plate's
                // front via FrontZ.
                var cur = Framed(zen, V(kind == 0 ? 0f : -.10f, tH * .5f + .005f, fr + .002f), Vector3.zero,
                    new Vector3(2 * .025f, tH * .6f, .012f), tAr, tAk, tier >= 1 ? pal.trim : pal.trimDk, .016f);
                if (tier >= 1)
                    Q(cur, V(0f, 0f, MythicKit.FrontZ(.012f) + .004f), new Vector3(.03f, .03f, .012f),
                        tier >= 2 ? pal.hot : pal.claw, tier >= 2 ? MK.Hot : MK.Claw, V(0f, 0f, 45f));
            }
            // Diamantinas no tampo.
            if (tier >= 3)
            {
                foreach (float side in Sd)
                {
                    // Each stone sits at 72% of fr to the side and front, yawed 45 degrees by side
                    // to face outward.
                    var g2 = VoxelFactory.Pivot(zen, V(side * fr * .72f, tH * .5f + .005f, fr * .72f), "Pedra");
                    g2.localRotation = Quaternion.Euler(0f, side * 45f, 0f);
                    Q(g2, V(0f, 0f, .012f), new Vector3(.040f, .040f, .016f), pal.trim, MK.Trim, V(0f, 0f, 45f));
                    Q(g2, V(0f, 0f, .022f), new Vector3(.024f, .024f, .012f), pal.hot, MK.Hot, V(0f, 0f, 45f));
                }
            }

            // Pena presa ao lado do tampo.
            if (kind == 0)
            {
                // Feather colour by exact tier: 0 uses accentDk, 1 accent, 2 plateHi, 3 a fixed
                // hex colour; tier 4 and up fall through to accent.
                Color fc1 = tier == 3 ? VoxelFactory.Hex("e8402a") : tier == 2 ? pal.plateHi : tier == 0 ? pal.accentDk : pal.accent;
                Color fc2 = tier == 3 ? pal.trim : Color.Lerp(fc1, pal.clothDk, .3f);
                Transform pena = VoxelFactory.Pivot(zen, V(fr + .01f, tH * .55f, -.06f), "Pena");
                // The rightmost rotation applies first: yaw 90, then pitch back 36, then lean 14
                // degrees outward.
                pena.localRotation = Quaternion.Euler(0f, 0f, -14f) * Quaternion.Euler(-36f, 0f, 0f) * Quaternion.Euler(0f, 90f, 0f);
                // Feather length grows .03 per tier, from .48 at tier 0 to .57 at tier 3.
                float pl = .48f + tier * .03f;
                Q(pena, V(0f, pl * .5f, 0f), new Vector3(.014f, pl, .014f), pal.trimDk, MK.Under);
                for (int k = 0; k < 8; k++)
                {
                    float u = (k + .5f) / 8f;
                    // The sine runs from .25π to π, so vanes are widest a third of the way up and
                    // narrow to .022 at the tip.
                    float pw = Mathf.Sin(Mathf.Lerp(.25f, 1f, u) * Mathf.PI) * .1f + .022f;
                    // From tier 2 the two top vanes glow (u = .8125 and .9375 are above .78).
                    bool tip = tier >= 2 && u > .78f;
                    Q(pena, V(.01f, pl * (.12f + u * .84f), .004f + (k & 1) * .002f), new Vector3(pw, pl / 8f * 1.14f, .016f),
                        tip ? pal.glow : (k & 1) == 0 ? fc1 : fc2, tip ? MK.Glow : MK.Under, V(0f, 0f, (k - 4f) * 1.6f));
                }
                if (tier >= 1)
                    Q(pena, V(0f, .01f, .012f), new Vector3(.035f, .035f, .014f), pal.trim, MK.Trim, V(0f, 0f, 45f));
            }

            // ---- o dispositivo por Kind, no topo ----
            if (kind == 0)
            {
                Q(zfin, V(0f, rr * .85f, 0f), new Vector3(.07f, .07f, .07f), tier >= 2 ? pal.hot : tier >= 1 ? pal.trim : cDk,
                    tier >= 2 ? MK.Hot : tier >= 1 ? MK.Trim : MK.Under, V(0f, 45f, 0f));
            }
            else if (kind == 1)
            {
                if (tier >= 2)
                {
                    Transform p = VoxelFactory.Pivot(zfin, V(0f, rr * .9f, 0f), "Lua");
                    p.localRotation = Quaternion.Euler(60f, 0f, 0f);
                    Q(p, V(0f, -.03f, 0f), new Vector3(.012f, .05f, .012f), pal.trim, MK.Trim);
                    Q(p, V(-.013f, -.08f, 0f), new Vector3(.016f, .05f, .014f), pal.hot, MK.Hot, V(0f, 0f, 22f));
                    Q(p, V(.013f, -.08f, .003f), new Vector3(.016f, .05f, .014f), pal.hot, MK.Hot, V(0f, 0f, -22f));
                }
            }
            else if (tier >= 1)
            {
                Transform s0 = VoxelFactory.Pivot(zfin, V(0f, rr * 1.1f + .04f, 0f), "Estrela"); // ponta: cubo inclinado 45°
                Q(s0, Vector3.zero, new Vector3(.07f, .07f, .07f), tier >= 2 ? pal.hot : pal.trim, tier >= 2 ? MK.Hot : MK.Trim, V(45f, 45f, 0f));
                if (tier >= 2)
                {
                    Q(s0, Vector3.zero, new Vector3(.16f, .026f, .026f), pal.glow, MK.Glow);
                    Q(s0, V(0f, 0f, .002f), new Vector3(.026f, .16f, .026f), pal.glow, MK.Glow);
                }
                // At tier 3 and above the star tip gets a Spinner with speed 50 about y.
                if (tier >= 3)
                    s0.gameObject.AddComponent<Spinner>().speed = V(0f, 50f, 0f);
            }

            // Órbita de símbolos em volta do cone, girando sozinha.
            if (tier >= 2 && orbitBase != null)
            {
                var orb = VoxelFactory.Pivot(orbitBase, V(0f, rr * .5f, 0f), "Orbita");
                orb.localRotation = Quaternion.Euler(14f, 0f, gold ? 18f : 6f);
                var gz = VoxelFactory.Pivot(orb, Vector3.zero, "giro");
                // Orbit radius is half the anchor step's width plus .17 (or .24 when big); for
                // kind 0 non-big, .132 + .17 ≈ .30.
                float R0 = orbitR * .5f + (big ? .24f : .17f);
                if (gold)
                {
                    for (int k = 0; k < 20; k++)
                    {
                        float a0 = k / 20f * Mathf.PI * 2f;
                        // Indices 0, 4, 8, 12 and 16 are skipped, leaving 15 dashes around the
                        // ring.
                        if ((k & 3) == 0) continue; // quatro setores vazados
                        Q(gz, V(Mathf.Cos(a0) * R0, 0f, Mathf.Sin(a0) * R0), new Vector3(.05f, .008f, .012f), pal.glow, MK.Glow, V(0f, 90f - a0 * Mathf.Rad2Deg, 0f));
                    }
                    float[] gs = { .070f, .050f, .040f };
                    Color[] gc = { pal.claw, pal.hot, VoxelFactory.Hex("ff9ad0") };
                    for (int k = 0; k < 3; k++)
                    {
                        // The three gems sit at 20, 150 and 280 degrees; the trim bar below shares
                        // the first gem's 20-degree angle.
                        float ga = (k * 130f + 20f) * Mathf.Deg2Rad;
                        Q(gz, V(Mathf.Cos(ga) * R0, .004f * k, Mathf.Sin(ga) * R0), new Vector3(gs[k], gs[k], gs[k]), gc[k], MK.Hot, V(20f, 30f * k, 0f));
                    }
                    float gd = 20f * Mathf.Deg2Rad;
                    Q(gz, V(Mathf.Cos(gd) * R0, 0f, Mathf.Sin(gd) * R0), new Vector3(.13f, .010f, .030f), pal.trim, MK.Trim, V(0f, 0f, 18f));
                    gz.gameObject.AddComponent<Spinner>().speed = V(0f, 22f, 0f);
                    // Returning here ends the method, so the gold orbit gets neither the glyphs
                    // nor the bob settings used below.
                    return;
                }
                // Four glyphs, or six from tier 3, are evenly spaced; every other one is raised
                // .03 and each is yawed to face outward.
                int n = tier >= 3 ? 6 : 4;
                for (int k = 0; k < n; k++)
                {
                    float a = (float)k / n * Mathf.PI * 2f;
                    Glyph(gz, V(Mathf.Cos(a) * R0, (k & 1) * .03f, Mathf.Sin(a) * R0),
                        new Vector3(0f, 90f - a * Mathf.Rad2Deg, 0f), .070f, seed + k * 7, pal.glow, MK.Glow);
                }
                // At tier 4 a lower, wider ring of dashes uses the same 16-step angles as the
                // brim.
                if (tier >= 4)
                    for (int k = 0; k < ArcLegs0; k++)
                    {
                        float a = (k + .5f) / 16f * Mathf.PI * 2f;
                        Q(gz, V(Mathf.Cos(a) * (R0 + .05f), -.04f, Mathf.Sin(a) * (R0 + .05f)), new Vector3(.06f, .010f, .012f),
                            pal.hot, MK.Glow, V(0f, 90f - a * Mathf.Rad2Deg, 0f));
                    }

                // The glyph ring spins at 26 (34 from tier 3) about y, with bob amount .015 and
                // bob speed 1.3.
                var sp = gz.gameObject.AddComponent<Spinner>();
                sp.speed = V(0f, tier >= 3 ? 34f : 26f, 0f);
                sp.bobAmount = .015f;
                sp.bobSpeed = 1.3f;
            }
        }
    }
}
