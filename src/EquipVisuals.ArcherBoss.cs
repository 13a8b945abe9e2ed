/*
 * Builds archer and boss equipment visuals by placing many small parts under a given Transform,
 * with the palette, tier and seed deciding colours and which extras appear. GArcLeg chooses a
 * plated leg or a robe-panel leg from v and always finishes with ArcBoot. GArcBack reads tier,
 * variant, seed and look from the item, builds a shoulder or hood piece, then a tilted cape pivot
 * with eight rows, an emblem and a hem, adds CapeCloth and, from tier 3, a magic circle. Boss
 * items use visual indices in five-wide blocks per ItemType. BossPal lazily caches the boss
 * palettes, and BossHead assigns MythicKit.pal before building, which Lame then reads.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public static partial class EquipVisuals
    {
        // perna do arqueiro: v 0 = placa com joelheira, senão manto de painéis
        static void GArcLeg(Transform g, MythicSets.Pal p, float lw, float sx, int t, int v, int s, bool stars)
        {
            // Half the leg width; front-face details such as straps, the crest and the star pivot
            // sit at z = half plus a small offset so they lie just outside the plate.
            float half = lw * 0.5f;
            Color tc = ArcTrim(p, t);
            MK tk = ArcTrimK(t);
            if (v == 0)
            {
                Q(g, V(0f, -0.2f, 0.005f), V(lw + 0.06f, 0.42f, lw + 0.08f), p.plate, MK.Plate);
                Q(g, V(0f, -0.33f, 0.005f), V(lw + 0.075f, 0.12f, lw + 0.095f), Color.Lerp(p.plate, p.plateDk, 0.4f), MK.Plate);
                Q(g, V(0f, -0.41f, 0.005f), V(lw + 0.052f, 0.04f, lw + 0.072f), tc, tk);
                Q(g, V(0f, -0.47f, 0.01f), V(lw + 0.03f, 0.12f, lw + 0.05f), p.cloth, MK.Cloth);
                Q(g, V(0f, 0f, 0.005f), V(lw + 0.066f, 0.05f, lw + 0.086f), p.clothDk, MK.Cloth);
                // sx picks the side; the strip sits just past half the width, e.g. lw = 0.2 gives
                // x = sx * 0.132. Tier 2 adds a thinner glow strip 0.005 further out.
                if (t >= 1) Q(g, V(sx * (lw * 0.5f + 0.032f), -0.2f, 0.005f), V(0.008f, 0.38f, 0.05f), tc, tk);
                if (t >= 2) Q(g, V(sx * (lw * 0.5f + 0.037f), -0.2f, 0.005f), V(0.006f, 0.3f, 0.012f), p.glow, MK.Glow);
                // The two straps tilt +14 and -14 degrees times sx, so the crossing pattern
                // mirrors between left and right legs.
                for (int strap = 0; strap < 2; strap++)
                    Q(g, V(0f, -0.1f - strap * 0.13f, half + 0.046f), V(lw + 0.07f, 0.024f, 0.012f), p.leather, MK.Under, V(0f, 0f, sx * (strap == 0 ? 14f : -14f)));
                if (t >= 3)
                {
                    // The tier-3 crest is two diamonds rotated 45 degrees, the hot one 0.01
                    // further forward so it shows over the trim one.
                    Q(g, V(0f, -0.41f, half + 0.042f), V(0.05f, 0.05f, 0.016f), p.trim, MK.Trim, V(0f, 0f, 45f));
                    Q(g, V(0f, -0.41f, half + 0.052f), V(0.026f, 0.026f, 0.012f), p.hot, MK.Hot, V(0f, 0f, 45f));
                }
                // Stars hang from their own pivot on the front face; seed s + 3 keeps them apart
                // from the robe-panel seed s + 11 used in the other branch.
                if (stars)
                    Stars(VoxelFactory.Pivot(g, V(0f, -0.2f, half + 0.042f), "Estrelas"), Vector3.zero, lw * 0.7f, 0.06f, 0f, 2, s + 3, p);
            }
            else
            {
                // Robe variant: a darker plate base under panels 0.62 long, drawn by RobePanels
                // with the cloth and ClothMid colours.
                Q(g, V(0f, -0.28f, 0f), V(lw + 0.03f, 0.56f, lw + 0.05f), p.plateDk, MK.Plate);
                RobePanels(g, p, t, sx, lw, 0.62f, s + 11, 0.03f, p.cloth, ClothMid(p), stars);
                if (t >= 1)
                {
                    // Four laces step down 0.035 and back 0.03 each, all tilted 40 degrees about
                    // X, so they follow the side of the leg.
                    for (int lace = 0; lace < 4; lace++)
                        Q(g, V(sx * (half + 0.05f), -0.06f - lace * 0.035f, 0.05f - lace * 0.03f), V(0.01f, 0.026f, 0.01f), p.trim, MK.Trim, V(40f, 0f, 0f));
                    // The knot under the laces turns from claw to hot colour from tier 2.
                    Q(g, V(sx * (half + 0.05f), -0.21f, -0.07f), V(0.012f, 0.032f, 0.032f), t >= 2 ? p.hot : p.claw, t >= 2 ? MK.Hot : MK.Claw, V(45f, 0f, 0f));
                }
            }
            // Both leg variants end here, so every archer leg gets the same boot.
            ArcBoot(g, p, lw, sx, t, stars);
        }
        /// <summary>
        /// Stacks the boot from shaft to sole, using leather plus two shades from it: 35% towards
        /// black and 12% towards white.
        /// </summary>
        static void ArcBoot(Transform g, MythicSets.Pal p, float lw, float sx, int t, bool stars)
        {
            Color leather = p.leather;
            Color dark = Color.Lerp(p.leather, Color.black, 0.35f);
            Color light = Color.Lerp(p.leather, Color.white, 0.12f);
            Q(g, V(0f, -0.64f, 0.04f), V(lw + 0.09f, 0.26f, lw + 0.14f), leather, MK.Under);
            Q(g, V(0f, -0.52f, 0.04f), V(lw + 0.115f, 0.06f, lw + 0.165f), light, MK.Under);
            if (t >= 1) Q(g, V(0f, -0.494f, 0.04f), V(lw + 0.12f, 0.014f, lw + 0.17f), p.trim, MK.Trim);
            Q(g, V(0f, -0.745f, 0.09f), V(lw + 0.08f, 0.1f, lw + 0.22f), leather, MK.Under);
            // The toe cap is pushed forward by half the leg width plus 0.2, so it stays in front
            // of the foot whatever lw is.
            Q(g, V(0f, -0.748f, lw * 0.5f + 0.2f), V(lw * 0.62f, 0.08f, 0.1f), leather, MK.Under);
            Q(g, V(0f, -0.722f, lw * 0.5f + 0.255f), V(lw * 0.34f, 0.06f, 0.07f), light, MK.Under, V(-35f, 0f, 0f));
            Q(g, V(0f, -0.796f, 0.1f), V(lw + 0.1f, 0.03f, lw + 0.27f), dark, MK.Under);
            // One strap below tier 2, two from tier 2, each 0.08 lower; the side buckle uses trim
            // from tier 1 and trimDk at tier 0.
            int straps = t >= 2 ? 2 : 1;
            for (int i = 0; i < straps; i++)
            {
                float y = -0.6f - i * 0.08f;
                Q(g, V(0f, y, 0.04f), V(lw + 0.1f, 0.022f, lw + 0.15f), dark, MK.Under);
                Q(g, V(sx * (lw * 0.5f + 0.052f), y, 0.06f), V(0.012f, 0.036f, 0.04f), t >= 1 ? p.trim : p.trimDk, MK.Trim);
            }
            // z is half the cuff depth from the lighter cuff layer plus 0.044, so the gem sits on
            // its front; with lw = 0.2 that is 0.1825 + 0.044 = 0.2265.
            if (t >= 2) Q(g, V(0f, -0.52f, (lw + 0.165f) * 0.5f + 0.044f), V(0.036f, 0.036f, 0.012f), p.hot, MK.Hot, V(0f, 0f, 45f));
            if (t >= 3) Q(g, V(sx * (lw * 0.5f + 0.047f), -0.67f, 0.04f), V(0.006f, 0.1f, 0.012f), p.glow, MK.Glow);
            if (stars) Q(g, V(0f, -0.7f, lw * 0.5f + 0.29f), V(0.026f, 0.026f, 0.014f), p.hot, MK.Hot, V(0f, 0f, 45f));
        }
        // costas do arqueiro: ombreira de placa ou capuz, capa com emblema e barra
        static void GArcBack(CharacterModel m, Transform g, Item it, float back)
        {
            // Setting MythicKit.pal here as well lets helpers that read the shared palette use
            // this item's colours.
            MythicSets.Pal pal = MythicKit.pal = GPal(it);
            int tier = GT(it);
            int variant = ArcVar(it);
            int seed = GSeed(it);
            int look = ArcLook(it);
            // Tier 4 and look 4 together turn on the star decorations on the cape rows, emblem and
            // hem.
            bool top = tier >= 4;
            bool starry = look == 4;
            // Shoulder width and chest depth depend on the model's female flag; depth sets where
            // the chest clasps sit.
            float sw = m.female ? 0.56f : 0.7f;
            float depth = m.female ? 0.38f : 0.42f;
            Color cloth = pal.cloth;
            Color mid = ClothMid(pal);
            Color dark = pal.clothDk;
            Color tc = ArcTrim(pal, tier);
            MK tk = ArcTrimK(tier);
            if (variant == 0)
            {
                Color plateDk = pal.plateDk;
                Q(g, V(0f, 0.615f, back + 0.09f), V(sw + 0.12f, 0.07f, 0.3f), plateDk, MK.Plate);
                Q(g, V(0f, 0.47f, back - 0.005f), V(sw + 0.1f, 0.26f, 0.05f), plateDk, MK.Plate);
                Q(g, V(0f, 0.652f, back + 0.09f), V(sw + 0.125f, 0.012f, 0.305f), tc, tk);
                // Five plate diamonds at x = -0.34, -0.17, 0, 0.17, 0.34; from tier 1 each gets a
                // gem, claw colour at tier 1 and hot from tier 2.
                for (int i = 0; i < 5; i++)
                {
                    float x = (i - 2) * 0.17f;
                    Q(g, V(x, 0.335f, back - 0.005f), V(0.09f, 0.09f, 0.045f), plateDk, MK.Plate, V(0f, 0f, 45f));
                    if (tier >= 1)
                        Q(g, V(x, 0.33f, back - 0.033f), V(0.034f, 0.034f, 0.012f), tier >= 2 ? pal.hot : pal.claw, tier >= 2 ? MK.Hot : MK.Claw, V(0f, 0f, 45f));
                }
                Q(g, V(0f, 0.36f, back - 0.032f), V(sw + 0.11f, 0.016f, 0.012f), tc, tk);
                // Clasps sit just in front of the chest: 0.38 * 0.5 + 0.05 = 0.24 for female
                // models, 0.26 for others.
                float front = depth * 0.5f + 0.05f;
                foreach (float sd in Sd)
                {
                    Q(g, V(sd * 0.24f, 0.585f, front), V(0.06f, 0.06f, 0.02f), tier >= 1 ? pal.trim : pal.trimDk, MK.Trim, V(0f, 0f, 45f));
                    if (tier >= 1)
                        Q(g, V(sd * 0.24f, 0.585f, front + 0.012f), V(0.032f, 0.032f, 0.012f), tier >= 2 ? pal.hot : pal.claw, tier >= 2 ? MK.Hot : MK.Claw, V(0f, 0f, 45f));
                }
                // corrente caída entre os fechos do peito
                for (int i = 0; i < 5; i++)
                {
                    // Links sample t = 0.1, 0.3 … 0.9 along a sine sag of depth 0.05 from x = -0.2
                    // to 0.2. slope is dy/dx of that curve, so each link follows it; at t = 0.1
                    // slope ≈ -0.373 gives about -20.5 degrees, and at t = 0.5 the link is flat.
                    // Odd links move 0.003 forward so neighbours do not share a plane.
                    float t = (i + 0.5f) / 5f;
                    float x = Mathf.Lerp(-0.2f, 0.2f, t);
                    float y = 0.585f - 0.05f * Mathf.Sin(t * Mathf.PI);
                    float slope = Mathf.Cos(t * Mathf.PI) * -0.05f * Mathf.PI / 0.4f;
                    Q(g, V(x, y, front + (i & 1) * 0.003f), V(0.06f, 0.014f, 0.012f), tier >= 1 ? pal.trim : pal.trimDk, MK.Trim, V(0f, 0f, Mathf.Atan(slope) * Mathf.Rad2Deg));
                }
            }
            else
            {
                // Hood variant: layered cloth pieces behind the neck with a trim rim on top, an
                // under-colour lining face and, from tier 1, a trim diamond at the bottom.
                Q(g, V(0f, 0.6f, back + 0.03f), V(sw * 0.8f, 0.05f, 0.14f), cloth, MK.Cloth);
                Q(g, V(0f, 0.62f, back - 0.075f), V(0.52f, 0.16f, 0.15f), cloth, MK.Cloth);
                Q(g, V(0f, 0.5f, back - 0.11f), V(0.44f, 0.16f, 0.09f), mid, MK.Cloth);
                Q(g, V(0f, 0.4f, back - 0.13f), V(0.12f, 0.12f, 0.06f), cloth, MK.Cloth, V(0f, 0f, 45f));
                Q(g, V(0f, 0.7f, back - 0.075f), V(0.54f, 0.02f, 0.16f), tc, tk);
                Q(g, V(0f, 0.62f, back - 0.155f), V(0.46f, 0.12f, 0.008f), pal.under, MK.Cloth);
                if (tier >= 1) Q(g, V(0f, 0.34f, back - 0.155f), V(0.03f, 0.03f, 0.016f), tc, tk, V(0f, 0f, 45f));
            }

            // Everything below is parented to this pivot, so the 9-degree forward tilt and the
            // CapeCloth added at the end affect the whole cape, emblem and hem.
            Transform cape = VoxelFactory.Pivot(g, V(0f, 0.57f, back - 0.04f), "cape");
            cape.localRotation = Quaternion.Euler(9f, 0f, 0f);
            for (int row = 0; row < 8; row++)
            {
                // Rows widen by 0.026 each, from 0.7 at row 0 to 0.882 at row 7, and step down
                // 0.15; even and odd rows alternate colour and a 0.003 z offset.
                float w = 0.7f + row * 0.026f;
                float y = -0.08f - row * 0.15f;
                Q(cape, V(0f, y, (row & 1) * 0.003f), V(w, 0.16f, 0.045f), (row & 1) == 0 ? cloth : mid, MK.Cloth);
                foreach (float sd in Sd)
                {
                    Q(cape, V(sd * (w * 0.5f + 0.008f), y, 0.012f + (row & 1) * 0.002f), V(0.018f, 0.162f, 0.03f), pal.under, MK.Cloth);
                    if (tier >= 1)
                        Q(cape, V(sd * (w * 0.5f - 0.04f), y, -0.026f - (row & 1) * 0.003f), V(0.02f, 0.16f, 0.008f), tc, tk);
                    // Glyphs go only on odd rows before 7, that is rows 1, 3 and 5, with a seed
                    // that differs per row and per side.
                    if (tier >= 2 && (row & 1) == 1 && row < 7)
                        Glyph(cape, V(sd * (w * 0.5f - 0.1f), y, -0.031f - (row & 1) * 0.003f), V(0f, 180f, 0f), 0.07f, seed + row * 13 + (sd > 0f ? 1 : 0), pal.glow, MK.Glow);
                    // Stars go on even rows 0, 2, 4 and 6 when the top tier and the starry look
                    // are both present.
                    if (top && starry && (row & 1) == 0)
                        Stars(cape, V(sd * 0.2f, y, 0f), 0.16f, 0.12f, -0.03f, 2, seed + row * 31 + (sd > 0f ? 7 : 0), pal);
                }
            }
            // Two strips 1 long run down the cape face at x = sd * 0.21 over the row pattern.
            foreach (float sd in Sd)
                Q(cape, V(sd * 0.21f, -0.62f, -0.029f), V(0.04f, 1f, 0.01f), dark, MK.Cloth);

            // emblema nas costas da capa
            float emY = -0.42f;
            // The ring has 16 segments, each 5% longer than its arc so neighbours overlap; at
            // radius 0.13 a segment is about 0.0536 long, turned 90 degrees past its angle to lie
            // along the circle.
            if (tier >= 1)
            {
                int segs = 16;
                float rad = tier >= 3 ? 0.16f : 0.13f;
                for (int i = 0; i < segs; i++)
                {
                    float ang = (float)i / segs * Mathf.PI * 2f;
                    Q(cape, V(Mathf.Cos(ang) * rad, emY + Mathf.Sin(ang) * rad, -0.03f - (i & 1) * 0.002f), V(Mathf.PI * 2f * rad / segs * 1.05f, 0.016f, 0.008f), tc, tk, V(0f, 0f, ang * Mathf.Rad2Deg + 90f));
                }
                // At the top tier with the starry look a five-point constellation replaces the
                // glyph: a hot diamond at each point and a glow bar between neighbours, sized by
                // their distance, centred at their midpoint and turned by Atan2 of their
                // difference.
                if (top && starry)
                {
                    Vector2[] pts = new Vector2[] { new Vector2(-0.08f, 0.06f), new Vector2(-0.02f, 0.09f), new Vector2(0.05f, 0.04f), new Vector2(0.03f, -0.04f), new Vector2(-0.06f, -0.07f) };
                    for (int i = 0; i < pts.Length; i++)
                    {
                        Q(cape, V(pts[i].x, emY + pts[i].y, -0.036f), V(0.03f, 0.03f, 0.012f), pal.hot, MK.Hot, V(0f, 0f, 45f));
                        if (i < pts.Length - 1)
                        {
                            Vector2 dir = pts[i + 1] - pts[i];
                            Vector2 c = (pts[i] + pts[i + 1]) * 0.5f;
                            Q(cape, V(c.x, emY + c.y, -0.033f - (i & 1) * 0.002f), V(dir.magnitude, 0.008f, 0.006f), pal.glow, MK.Glow, V(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg));
                        }
                    }
                }
                else if (tier >= 2)
                {
                    Glyph(cape, V(0f, emY, -0.034f), V(0f, 180f, 0f), 0.13f, seed + 99, pal.glow, MK.Glow);
                    if (tier >= 3)
                        for (int i = 0; i < 4; i++)
                        {
                            float ang = (45f + i * 90f) * Mathf.Deg2Rad;
                            Q(cape, V(Mathf.Cos(ang) * rad * 0.7f, emY + Mathf.Sin(ang) * rad * 0.7f, -0.034f), V(0.03f, 0.03f, 0.01f), pal.hot, MK.Hot, V(0f, 0f, 45f));
                        }
                }
                else
                    Q(cape, V(0f, emY, -0.032f), V(0.06f, 0.06f, 0.01f), tc, tk, V(0f, 0f, 45f));
            }

            // barra da capa: tiras rasgadas ou orla bordada
            float hemY = -0.08f - 7 * 0.15f - 0.075f;
            // hemY and hemW repeat the numbers of row 7 of the cape loop: its centre -1.13 minus
            // half the row height, -1.205, and its width 0.882. They must change together with the
            // row count or spacing.
            float hemW = 0.7f + 7 * 0.026f;
            if (variant == 0)
            {
                for (int i = 0; i < 7; i++)
                {
                    // Seven torn strips, each 0.08 plus 0.16 times a seeded hash long, centred in
                    // seven equal slots of 0.126; strip 0 sits at x = -0.441 + 0.063 = -0.378.
                    float len = 0.08f + 0.16f * Hash01(seed + i * 13);
                    float x = -hemW * 0.5f + (i + 0.5f) * hemW / 7f;
                    Transform strip = VoxelFactory.Pivot(cape, V(x, hemY + 0.01f, (i & 1) == 0 ? 0.0015f : 0.004f), "Tira");
                    // Each strip pivot twists by (hash - 0.5) * 10 degrees about Z, with its own
                    // seed stride, so strips hang unevenly but the same for the same seed.
                    strip.localRotation = Quaternion.Euler(0f, 0f, (Hash01(seed + i * 29) - 0.5f) * 10f);
                    Q(strip, V(0f, -len * 0.5f, 0f), V(hemW / 7f * 0.84f, len, 0.04f), (i & 1) == 0 ? dark : mid, MK.Cloth);
                    float off = (Hash01(seed + i * 7) - 0.5f) * hemW / 7f * 0.3f;
                    // The end tab moves sideways by a seeded amount of up to 15% of a slot either
                    // way.
                    Q(strip, V(off, -len - 0.025f, 0.002f), V(hemW / 7f * 0.42f, 0.06f, 0.036f), dark, MK.Cloth);
                    // Glow tips appear from tier 3 when the look is not starry; the starry tips
                    // need the top tier, so a starry tier-3 cape gets neither.
                    if (tier >= 3 && !starry)
                    {
                        Q(strip, V(off, -len - 0.06f, 0.003f), V(0.03f, 0.03f, 0.03f), pal.glow, MK.Glow, V(0f, 0f, 45f));
                        if ((i & 1) == 1)
                            Q(strip, V(off + 0.02f, -len - 0.1f, 0.004f), V(0.018f, 0.018f, 0.018f), pal.hot, MK.Hot, V(0f, 0f, 45f));
                    }
                    else if (top && starry)
                    {
                        Q(strip, V(off, -len - 0.07f, 0.003f), V(0.026f, 0.026f, 0.014f), pal.hot, MK.Hot, V(0f, 0f, 45f));
                        if ((i & 1) == 0)
                            Q(strip, V(off - 0.02f, -len - 0.12f, 0.004f), V(0.018f, 0.018f, 0.012f), pal.hot, MK.Hot, V(0f, 0f, 45f));
                    }
                }
            }
            else
            {
                // Embroidered-hem variant: a wide trim band, a thinner trim line above it and an
                // under-colour lining behind.
                Q(cape, V(0f, hemY + 0.012f, -0.004f), V(hemW + 0.012f, 0.03f, 0.05f), tc, tk);
                Q(cape, V(0f, hemY + 0.07f, -0.026f), V(hemW * 0.92f, 0.016f, 0.008f), tc, tk);
                // From tier 2, seven glow diamonds at x = -0.3 to 0.3 in steps of 0.1.
                if (tier >= 2)
                    for (int i = -3; i <= 3; i++)
                        Q(cape, V(i * 0.1f, hemY + 0.042f, -0.029f), V(0.03f, 0.03f, 0.006f), pal.glow, MK.Glow, V(0f, 0f, 45f));
                Q(cape, V(0f, hemY - 0.02f, 0.012f), V(hemW - 0.02f, 0.05f, 0.02f), pal.under, MK.Cloth);
                // From tier 1, nine tassels spread over 90% of the hem width, one every hemW * 0.9
                // / 8, odd ones 0.002 further back.
                if (tier >= 1)
                    for (int i = 0; i < 9; i++)
                        Q(cape, V(-hemW * 0.45f + i * hemW * 0.9f / 8f, hemY - 0.035f, 0.003f + (i & 1) * 0.002f), V(0.016f, 0.07f, 0.016f), tc, tk);
            }
            // Added after every child is in place, so CapeCloth is attached to the finished cape
            // hierarchy.
            cape.gameObject.AddComponent<CapeCloth>();
            if (tier >= 3)
                MagicCircle(g, V(0f, 0.66f, back - 0.4f), V(-6f, 0f, 0f), top ? 0.44f : 0.38f, pal, top, seed);
        }

        /// <summary>
        /// A boss visual is an item whose visual lies in [base, base + 5) for its type; null, None
        /// and Rune items never count.
        /// </summary>
        public static bool BossVisual(Item it)
        {
            if (it == null || it.type == ItemType.None || it.type == ItemType.Rune) return false;
            int b = BossBase(it.type);
            return it.visual >= b && it.visual < b + 5;
        }
        /// <summary>
        /// Clamping set to 0–4 keeps the result inside the range BossVisual accepts.
        /// </summary>
        public static int BossVisualFor(ItemType t, int set) => BossBase(t) + Mathf.Clamp(set, 0, 4);
        /// <summary>
        /// Any type other than Head, Chest or Legs falls through to 24, not only Hands.
        /// </summary>
        static int BossBase(ItemType t)
        {
            switch (t)
            {
                case ItemType.Head: return BossHead0;
                case ItemType.Chest: return BossChest0;
                case ItemType.Legs: return 21;
                default: return 24; // Hands
            }
        }
        /// <summary>
        /// Clamped to 0–4, so a bad visual still picks one of the five boss sets.
        /// </summary>
        static int BossIdx(Item it) => Mathf.Clamp(it.visual - BossBase(it.type), 0, 4);
        static MythicSets.Pal BossPal(int k)
        {
            Color H(string s) => VoxelFactory.Hex(s);
            // Built on the first call and kept in bossPals; the order of entries is the index
            // shared by BossIdx, BossIconColors and BossHead. Each rim colour is scaled down by
            // its own factor.
            if (bossPals == null) bossPals = new MythicSets.Pal[] {
                new MythicSets.Pal { index = 5000, id = "boss_corvo_placa",
                    plate = H("24232d"), plateHi = H("353441"), plateDk = H("141319"),
                    trim = H("a8adbc"), trimDk = H(""), under = H(""), leather = H(""),
                    glow = H(""), hot = H("ff8a94"), cloth = H("17151d"), clothDk = H("0a090e"),
                    claw = H(""), accent = H(""), accentDk = H("263252"), blade = H("1a1920"), bladeDk = H(""),
                    rim = (H("6a5aff")) * 0.22f, metal = 0.6f, gloss = 0.82f, engrave = 2 },
                new MythicSets.Pal { index = 5001, id = "boss_corvo_couro",
                    plate = H("2a2229"), plateHi = H("3a3038"), plateDk = H("18131a"),
                    trim = H(""), trimDk = H("55555f"), under = H("121016"), leather = H("2e2428"),
                    glow = H(""), hot = H("ff9aa2"), cloth = H("15131a"), clothDk = H("09080c"),
                    claw = H(""), accent = H("40396e"), accentDk = H("283048"), blade = H("1a1920"), bladeDk = H(""),
                    rim = (H("6a5aff")) * 0.16f, metal = 0.12f, gloss = 0.5f, engrave = 2 },
                new MythicSets.Pal { index = 5002, id = "boss_corvo_mago",
                    plate = H(""), plateHi = H(""), plateDk = H("100f15"),
                    trim = H("c49c4a"), trimDk = H(""), under = H(""), leather = H(""),
                    glow = H("5affb4"), hot = H("c8ffe6"), cloth = H("16141b"), clothDk = H("0a090d"),
                    claw = H(""), accent = H(""), accentDk = H(""), blade = H(""), bladeDk = H(""),
                    rim = (H("5affb4")) * 0.18f, metal = 0.3f, gloss = 0.78f, engrave = 3 },
                new MythicSets.Pal { index = 5003, id = "boss_samurai_placa",
                    plate = H("1b1619"), plateHi = H("2d2327"), plateDk = H(""),
                    trim = H("dba842"), trimDk = H("9a7020"), under = H("140f12"), leather = H("3a2418"),
                    glow = H("ff4a22"), hot = H("ffb070"), cloth = H("b41e24"), clothDk = H(""),
                    claw = H(""), accent = H("ac181e"), accentDk = H(""), blade = H(""), bladeDk = H(""),
                    rim = (H("ff4a22")) * 0.18f, metal = 0.42f, gloss = 0.93f, engrave = 2 },
                new MythicSets.Pal { index = 5004, id = "boss_samurai_couro",
                    plate = H(""), plateHi = H(""), plateDk = H("3a2416"), trim = H(""), trimDk = H(""),
                    under = H(""), leather = H("4a3020"),
                    glow = H("ffb040"), hot = H("ffe0a0"), cloth = H("27335c"), clothDk = H("161e3a"),
                    claw = H(""), accent = H("c8a860"), accentDk = H("8a7038"), blade = H(""), bladeDk = H(""),
                    rim = (H("ffb040")) * 0.12f, metal = 0.1f, gloss = 0.42f, engrave = 1 },
            };
            // The index is clamped, so out-of-range set numbers reuse the first or last palette.
            return bossPals[Mathf.Clamp(k, 0, bossPals.Length - 1)];
        }
        public static void BossIconColors(Item it, ref Color main, ref Color gold, ref Color gem)
        {
            // A negative index means the item is not in a boss set, and the ref colours are left
            // as the caller passed them.
            int ix = BossSets.IndexOf(it);
            if (ix < 0) return;
            MythicSets.Pal pal = BossPal(ix);
            // Sets 0–2 mix 30% accent into the plate colour, set 3 mixes 45%, and any other set
            // uses plate alone.
            main = (ix <= 2) ? Color.Lerp(pal.plate, pal.accent, 0.3f)
                 : ix == 3 ? Color.Lerp(pal.plate, pal.accent, 0.45f)
                 : pal.plate;
            gold = pal.trim;
            gem = pal.glow;
        }
        // pena: cálamo, lâmina larga, ponta e raque; penas longas ganham barbas
        static Transform Feather(Transform t, Vector3 pos, Vector3 e, float len, float w, Color c, Color sheen, MK k)
        {
            // The blade is four pieces stacked down from the pivot, centred at 17%, 48%, 76% and
            // 93% of len and widest in the middle, plus a rachis at least 0.012 wide on top.
            Transform f = VoxelFactory.Pivot(t, pos, "Pena");
            f.localRotation = Quaternion.Euler(e);
            Q(f, V(0f, -len * 0.17f, 0f), V(w * 0.62f, len * 0.34f, 0.026f), c, k);
            Q(f, V(0f, -len * 0.48f, 0.002f), V(w, len * 0.34f, 0.022f), c, k);
            Q(f, V(0f, -len * 0.76f, 0f), V(w * 0.62f, len * 0.26f, 0.02f), c, k);
            Q(f, V(0f, -len * 0.93f, 0f), V(w * 0.26f, len * 0.12f, 0.018f), c, k);
            Q(f, V(0f, -len * 0.46f, 0.014f), V(Mathf.Max(0.012f, w * 0.09f), len * 0.82f, 0.008f), sheen, MK.Cloth);
            // Only feathers longer than 0.16 get two pairs of angled barbs, light on one side and
            // shaded on the other, with a notch and a lit tip.
            if (len > 0.16f)
            {
                Color shade = Color.Lerp(c, Color.black, 0.35f);
                Color lit = Color.Lerp(c, sheen, 0.45f);
                for (int i = 0; i < 2; i++)
                {
                    float y = -len * (0.36f + i * 0.22f);
                    Q(f, V(-w * 0.26f, y, 0.0135f), V(w * 0.42f, 0.008f, 0.004f), lit, MK.Cloth, V(0f, 0f, -28f));
                    Q(f, V(w * 0.26f, y - len * 0.04f, 0.0135f), V(w * 0.42f, 0.008f, 0.004f), shade, MK.Cloth, V(0f, 0f, 28f));
                }
                Q(f, V(w * 0.2f, -len * 0.64f, 0.0125f), V(w * 0.08f, len * 0.08f, 0.004f), shade, MK.Cloth);
                Q(f, V(0f, -len * 0.95f, 0.011f), V(w * 0.18f, len * 0.06f, 0.004f), lit, MK.Cloth);
            }
            return f;
        }
        static void FeatherFan(Transform t, Vector3 pos, float tiltX, float a0, float a1, int n, float len, float w, Color c, Color sheen, MK k, float zStep = 0.012f)
        {
            for (int i = 0; i < n; i++)
            {
                // n == 1 puts the single feather at the middle angle and avoids dividing by zero;
                // length runs from 86% at the ends to 100% at the centre, and each feather moves
                // zStep further forward.
                float u = n == 1 ? 0.5f : i / (float)(n - 1);
                float ang = Mathf.Lerp(a0, a1, u);
                float l = len * (0.86f + 0.14f * Mathf.Sin(u * Mathf.PI));
                Feather(t, pos + V(0f, 0f, i * zStep), V(tiltX, 0f, ang), l, w, (i & 1) == 0 ? c : Color.Lerp(c, sheen, 0.25f), sheen, k);
            }
        }
        // lâmina de armadura com filete inferior e cordões verticais
        static void Lame(Transform t, Vector3 pos, Vector3 size, Vector3 e, Color plate, Color lace, MK k, int laces)
        {
            // Its bottom edge uses MythicKit.pal.trimDk, so the shared palette must be set before
            // calling; BossHead and GArcBack set it.
            Transform l = VoxelFactory.Pivot(t, pos, "Lamina");
            l.localRotation = Quaternion.Euler(e);
            Q(l, Vector3.zero, size, plate, k);
            Q(l, V(0f, -size.y * 0.5f + 0.006f, size.z * 0.5f + 0.002f), V(size.x * 0.98f, 0.012f, 0.006f), MythicKit.pal.trimDk, MK.Trim);
            for (int i = 0; i < laces; i++)
            {
                // Laces are centred in equal slots, at most 0.02 or 40% of a slot wide; size.x =
                // 0.3 with 3 laces gives x = -0.1, 0, 0.1 and width 0.02. Zero laces skips the
                // loop.
                float x = -size.x * 0.5f + (i + 0.5f) * size.x / laces;
                Q(l, V(x, 0.004f, size.z * 0.5f + 0.004f), V(Mathf.Min(0.02f, size.x / laces * 0.4f), size.y * 0.8f, 0.006f), lace, MK.Cloth);
            }
        }
        static void BossHead(CharacterModel m, Transform g, Item it)
        {
            // The shared palette is set before dispatch so the head builders and Lame use this
            // set's colours; since ix is clamped to 0–4, default handles only set 4.
            int ix = BossIdx(it);
            MythicSets.Pal pal = MythicKit.pal = BossPal(ix);
            switch (ix)
            {
                case 0: HeadRavenKnight(g, pal); return;
                case 1: HeadRavenRogue(g, pal); return;
                case 2: HeadPlagueDoctor(g, pal); return;
                case 3: HeadShogun(g, pal); return;
                default: HeadRonin(g, pal); return;
            }
        }
    }
}
