/*
 * Builds the leather-tier and mythic armour meshes for a voxel character out of small coloured
 * boxes, spikes and framed plates, each placed by local position, size and Euler angles under a
 * group transform. The leg and back builders read tier, style and seed from the item and write the
 * chosen palette into the shared MythicKit.pal before building. The arm builder instead receives
 * an already chosen palette, tier, style and seed from its caller. Tier thresholds (t >= 1 … t >=
 * 4) layer on trim, hot gems and glow parts, and style values 0, 1 and any other value pick three
 * distinct designs. A small mapping from item type and set name to visual ids decides whether an
 * item counts as mythic and which palette it uses.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Mythic- und Leder-Stufen-Visuals: Armschienen, Beinschienen, Rückenteile
    /// und Mythic-Helm. Zwei Paletten: Blut (Standard) und Dunkel ("mythic_dark").
    /// Aufbau über MythicKit (lokale Primitive unter Gruppen-Root).
    /// </summary>
    public static partial class EquipVisuals
    {
        // ---- Armschiene ----
        static void GLeaArm(Transform ag, MythicSets.Pal p, float aw, float sx, int t, int st, int s)
        {
        // Trim colour and trim material both come from the tier, so every trim part in this method
        // upgrades together when t changes.
        Color trim = ArcTrim(p, t); MK tk = ArcTrimK(t);
        // Mixes 35% black into the palette leather to get the darker shade used later for the
        // style-0 cuff rings.
        Color leatherDk = Color.Lerp(p.leather, Color.black, 0.35f);
        if (st == 0) // Lederstola
        {
            // Only the arm with negative sx gets the stacked shoulder plates and fur; the other
            // side gets two flatter cloth layers instead.
            if (sx < 0f)
            {
                // Three plates step outward by 0.03·sx and down by 0.07 each, alternating plate
                // and plateHi, and tilt more with every step: the z angle is -sx·(8 + 10k), giving
                // 8°, 18° and 28°.
                for (int k = 0; k < 3; k++)
                    Q(ag, V(sx * (0.03f + k * 0.03f), 0.04f - k * 0.07f, 0f),
                      V(aw + 0.16f - k * 0.02f, 0.08f, aw + 0.20f - k * 0.01f),
                      (k & 1) == 0 ? p.plate : p.plateHi, MK.Plate, V(0f, 0f, -sx * (8f + k * 10f)));
                // The 28° tilt matches the lowest plate (k = 2), so from tier 1 on the trim strip
                // follows that plate's angle.
                if (t >= 1) Q(ag, V(sx * 0.09f, -0.10f, 0f), V(aw + 0.13f, 0.014f, aw + 0.20f), trim, tk, V(0f, 0f, -sx * 28f));
                Fur(ag, V(0f, 0.10f, aw * 0.5f), V(0f, 0.10f, -aw * 0.5f), 3, 0.1f, p, s, false);
            }
            else
            {
                // Cloth pad plus a narrower mid-tone band tilted 10° stand in for the stacked
                // plates on the positive-sx side.
                Q(ag, V(sx * 0.015f, 0f, 0f), V(aw + 0.1f, 0.12f, aw + 0.12f), p.cloth, MK.Cloth);
                Q(ag, V(sx * 0.03f, -0.07f, 0f), V(aw + 0.11f, 0.05f, aw + 0.13f), ClothMid(p), MK.Cloth, V(0f, 0f, -sx * 10f));
            }
            // Upper sleeve hanging below the shoulder piece; styles 1 and 2 place a same-height
            // sleeve in different colours.
            Q(ag, V(0f, -0.27f, 0f), V(aw + 0.035f, 0.30f, aw + 0.055f), p.cloth, MK.Cloth);
        }
        else if (st == 1) // Lamellarstola
        {
            Q(ag, V(sx * 0.03f, 0.03f, 0f), V(aw + 0.14f, 0.09f, aw + 0.16f), p.plate, MK.Plate);
            Q(ag, V(sx * 0.06f, -0.04f, 0f), V(aw + 0.11f, 0.06f, aw + 0.17f), p.plateDk, MK.Plate, V(0f, 0f, -sx * 16f));
            // Spike count grows with tier: 1 below tier 1, 2 for tiers 1–2, 3 from tier 3.
            int cells = t >= 3 ? 3 : (t >= 1 ? 2 : 1);
            for (int c = 0; c < cells; c++)
            {
                // Centres the spikes along z around 0: three cells give -0.09, 0 and 0.09; two
                // give -0.045 and 0.045.
                float oz = (c - (cells - 1) * 0.5f) * 0.09f;
                // Each further spike leans 6° more, and length grows with tier as 0.14 + 0.02·t,
                // e.g. 0.18 at tier 2.
                Spike(ag, V(sx * (0.05f + aw * 0.3f), 0.07f, oz), V(0f, 0f, -sx * (35f + c * 6f)),
                          0.14f + t * 0.02f, 0.06f, p.plate, MK.Plate, 3, p.plateHi, MK.Plate);
            }
            Q(ag, V(0f, -0.27f, 0f), V(aw + 0.025f, 0.32f, aw + 0.045f), p.under, MK.Cloth);
        }
        else // Krallenrüstung
        {
            Q(ag, V(sx * 0.03f, 0.03f, 0f), V(aw + 0.14f, 0.10f, aw + 0.17f), p.plateHi, MK.Plate);
            Q(ag, V(sx * 0.06f, -0.05f, 0f), V(aw + 0.12f, 0.06f, aw + 0.18f), p.plate, MK.Plate, V(0f, 0f, -sx * 14f));
            // Three small diamond studs at z = -0.08, 0 and 0.08 on the outer side of the claw
            // shoulder.
            for (int k = -1; k <= 1; k++)
                Q(ag, V(sx * (aw * 0.5f + 0.085f), 0.03f, k * 0.08f),
                  V(0.014f, 0.024f, 0.024f), trim, tk, V(45f, 0f, 0f));
            Q(ag, V(0f, -0.27f, 0f), V(aw + 0.03f, 0.32f, aw + 0.05f), p.accent, MK.Cloth);
        }
        // The lamellar style uses a cloth bracer, the other two a plate bracer; the same choice
        // picks its colour below.
        MK rS = st == 1 ? MK.Cloth : MK.Plate;
        // Forearm bracer centred at -0.44 with height 0.17, so it spans roughly -0.355 to -0.525;
        // the cuff rings and accents below are placed against these edges.
        Q(ag, V(0f, -0.44f, 0f), V(aw + 0.06f, 0.17f, aw + 0.08f), st == 1 ? p.accent : p.plate, rS);
        if (st == 1)
        {
            // Four thin wraps from -0.38 downward, alternating +12° and -12° so they read as
            // criss-crossed straps.
            for (int k = 0; k < 4; k++)
                Q(ag, V(0f, -0.38f - k * 0.04f, 0f), V(aw + 0.07f, 0.014f, aw + 0.09f),
                  p.accentDk, MK.Cloth, V(0f, 0f, (k & 1) == 0 ? 12f : -12f));
            // Half the bracer width plus half the plate thickness (0.012) sets this side plate
            // flush against the bracer's outer face on the sx side.
            Q(ag, V(sx * ((aw + 0.06f) * 0.5f + 0.012f), -0.44f, 0f),
              V(0.024f, 0.18f, aw * 0.75f), p.plate, MK.Plate);
            // At 0.026 the glow strip sits just past the side plate's outer face (0.024), so it
            // shows on top of it.
            if (t >= 2) Q(ag, V(sx * ((aw + 0.06f) * 0.5f + 0.026f), -0.44f, 0f),
                          V(0.006f, 0.12f, 0.012f), p.glow, MK.Glow);
        }
        else
        {
            // Style 0 uses dark leather cuffs, style 2 uses the tier trim colour and material.
            Color cuff = st == 0 ? leatherDk : trim; MK ck = st == 0 ? MK.Under : tk;
            // Rings at -0.37 and -0.51 sit just inside the bracer's top and bottom edges.
            Q(ag, V(0f, -0.37f, 0f), V(aw + 0.075f, 0.02f, aw + 0.095f), cuff, ck);
            Q(ag, V(0f, -0.51f, 0f), V(aw + 0.075f, 0.02f, aw + 0.095f), cuff, ck);
            if (st == 0)
            {
                // Stitch marks sit 0.004 in front of the bracer's front face and alternate ±28° to
                // look like cross-stitching.
                for (int k = 0; k < 3; k++) // Nähte
                    Q(ag, V(0f, -0.41f - k * 0.04f, (aw + 0.08f) * 0.5f + 0.004f),
                      V(0.06f, 0.01f, 0.006f), p.accentDk, MK.Cloth, V(0f, 0f, (k & 1) == 0 ? 28f : -28f));
            }
            else
                for (int k = -1; k <= 1; k++)
                    Q(ag, V(k * 0.06f, -0.44f, (aw + 0.08f) * 0.5f + 0.004f),
                      V(0.02f, 0.02f, 0.01f), trim, tk, V(0f, 0f, 45f));
            // From tier 2, a hot gem sits on the outer side of the plate or leather bracer,
            // mirrored by sx.
            if (t >= 2) Q(ag, V(sx * ((aw + 0.06f) * 0.5f + 0.004f), -0.44f, 0f),
                          V(0.012f, 0.03f, 0.03f), p.hot, MK.Hot, V(45f, 0f, 0f));
        }
        // Hand covering at the end of the arm: under-cloth for lamellar, leather otherwise.
        Q(ag, V(0f, -0.555f, 0.02f), V(aw + 0.085f, 0.08f, aw + 0.1f), st == 1 ? p.under : p.leather,
          st == 1 ? MK.Cloth : MK.Under);
    }

        // ---- Beinschienen ----
        static void GLeaLegs(CharacterModel m, Item it)
        {
        // The palette is stored in the shared MythicKit.pal as well as passed on, so the kit
        // helpers called below see the same palette.
        MythicSets.Pal p = MythicKit.pal = GPal(it);
        int t = GT(it), st = LeaStyle(it), s = GSeed(it);
        // Female models get a narrower leg width, which scales every leg part below.
        float lw = m.female ? 0.22f : 0.26f;
        Transform[] legs = { m.legL, m.legR };
        for (int k = 0; k < legs.Length; k++)
        {
            // A missing leg transform is skipped so the other leg is still built.
            if (legs[k] == null) continue;
            // The right leg is mirrored to +1 and the left to -1; offsets and side details use
            // this sign.
            float sx = legs[k] == m.legR ? 1f : -1f;
            // Each leg gets its own seed: MythicBack is added for the right leg and 29 for the
            // left.
            GLeaLeg(Group(legs[k]), p, lw, sx, t, st, s + (sx > 0f ? MythicBack : 29));
        }
    }
        static void GLeaLeg(Transform g, MythicSets.Pal p, float lw, float sx, int t, int st, int s)
        {
        // Half the leg width is the z of the leg's front face; front parts add small offsets to it
        // to sit just in front.
        float fz = lw * 0.5f;
        Color trim = ArcTrim(p, t); MK tk = ArcTrimK(t);
        Color leather = p.leather;
        // Darker (35% black) and lighter (12% white) leather shades are mixed once and reused for
        // straps, caps and the sole.
        Color leatherDk = Color.Lerp(p.leather, Color.black, 0.35f);
        Color leatherHi = Color.Lerp(p.leather, Color.white, 0.12f);
        if (st == 0) // Marschleder: Wadenschutz + Knieplatte
        {
            Q(g, V(0f, -0.28f, 0f), V(lw + 0.03f, 0.56f, lw + 0.05f), p.clothDk, MK.Cloth);
            Q(g, V(0f, -0.12f, 0f), V(lw + 0.05f, 0.03f, lw + 0.07f), leather, MK.Under);
            // The buckle stack on the outer thigh is added only to the leg with positive sx.
            if (sx > 0f)
            {
                Q(g, V(sx * (lw * 0.5f + 0.035f), -0.18f, 0.02f), V(0.035f, 0.16f, 0.06f), leather, MK.Under);
                Q(g, V(sx * (lw * 0.5f + 0.035f), -0.07f, 0.02f), V(0.03f, 0.07f, 0.03f), p.trimDk, MK.Trim);
                Q(g, V(sx * (lw * 0.5f + 0.035f), -0.025f, 0.02f), V(0.045f, 0.022f, 0.045f), trim, tk);
            }
            // Knee plate with a frame: the frame uses the palette trim from tier 1, else the
            // darker plate colour.
            Transform kn = Framed(g, V(0f, -0.34f, fz + 0.035f), Vector3.zero,
                                  V(lw * 0.68f, 0.11f, 0.04f), p.plate, MK.Plate, t >= 1 ? p.trim : p.plateDk, 0.012f);
            // FrontZ(0.04) gives the front of the 0.04-deep knee plate; the extra 0.005 keeps the
            // hot gem in front of it.
            if (t >= 2) Q(kn, V(0f, 0f, MythicKit.FrontZ(0.04f) + 0.005f), V(0.035f, 0.035f, 0.012f),
                          p.hot, MK.Hot, V(0f, 0f, 45f));
            // One shin strap per Sd entry, each rotated by d·25°, so opposite signs cross.
            foreach (float d in Sd)
                Q(g, V(0f, -0.45f, fz + 0.032f), V(lw + 0.04f, 0.022f, 0.012f), leather, MK.Under, V(0f, 0f, d * 25f));
        }
        else if (st == 1) // Panzerschienen: durchgehende Front
        {
            Q(g, V(0f, -0.28f, 0f), V(lw + 0.025f, 0.56f, lw + 0.045f), p.under, MK.Cloth);
            Q(g, V(0f, -0.16f, fz + 0.03f), V(lw * 0.6f, 0.18f, 0.03f), p.plate, MK.Plate);
            // Straps are offset up and down by d·0.07 around the shin plate at -0.16.
            foreach (float d in Sd) // Riemen
                Q(g, V(0f, -0.16f + d * 0.07f, fz + 0.034f), V(lw + 0.035f, 0.02f, 0.012f), leather, MK.Under);
            Q(g, V(0f, -0.34f, fz + 0.04f), V(lw * 0.5f, 0.1f, 0.05f), p.plateHi, MK.Plate, V(0f, 0f, 45f));
            // From tier 1 a knee spike points forward (80° about x) and lengthens with tier: 0.10
            // + 0.015·t.
            if (t >= 1)
                Spike(g, V(0f, -0.34f, fz + 0.06f), V(80f, 0f, 0f), 0.10f + t * 0.015f, 0.05f,
                      p.plate, MK.Plate, 2, p.plateHi, MK.Plate);
            Q(g, V(0f, -0.47f, fz + 0.035f), V(lw * 0.8f, 0.2f, 0.035f), p.plate, MK.Plate);
            // Three thin grooves, 0.055 apart, across the lower shin plate.
            for (int k = 0; k < 3; k++)
                Q(g, V(0f, -0.41f - k * 0.055f, fz + 0.054f), V(lw * 0.7f, 0.01f, 0.006f), p.plateDk, MK.Plate);
            if (t >= 2) Q(g, V(sx * 0.05f, -0.47f, fz + 0.056f), V(0.01f, 0.14f, 0.008f), p.glow, MK.Glow);
            // Side flap hinged on the outer side at knee height and tilted sx·4° so both legs
            // flare outward.
            Transform aba = VoxelFactory.Pivot(g, V(sx * (lw * 0.5f + 0.03f), 0f, 0f), "Aba");
            aba.localRotation = Quaternion.Euler(0f, 0f, sx * 4f);
            Q(aba, V(0f, -0.13f, 0f), V(0.022f, 0.26f, lw * 0.7f), p.bladeDk, MK.Cloth);
            Q(aba, V(0f, -0.27f, 0f), V(0.022f, 0.06f, 0.06f), p.bladeDk, MK.Cloth, V(45f, 0f, 0f));
        }
        else // Wickelriemen + Dolch am Bein
        {
            Q(g, V(0f, -0.26f, 0f), V(lw + 0.045f, 0.50f, lw + 0.065f), p.cloth, MK.Cloth);
            for (int k = 0; k < 2; k++)
                Q(g, V(0f, -0.10f - k * 0.12f, 0f), V(lw + 0.065f, 0.026f, lw + 0.085f),
                  (k & 1) == 0 ? leather : leatherDk, MK.Under);
            // Leg dagger on the outer side, tilted -20° about x; its parts are laid out along the
            // pivot's local y from sheath to pommel.
            Transform dg = VoxelFactory.Pivot(g, V(sx * (lw * 0.5f + 0.045f), -0.16f, 0.03f), "Adaga");
            dg.localRotation = Quaternion.Euler(-20f, 0f, 0f);
            Q(dg, V(0f, -0.06f, 0f), V(0.03f, 0.18f, 0.05f), leather, MK.Under);
            Q(dg, V(0f, 0.05f, 0f), V(0.03f, 0.05f, 0.08f), trim, tk);
            Q(dg, V(0f, 0.10f, 0f), V(0.025f, 0.06f, 0.025f), leatherDk, MK.Under);
            if (t >= 2) Q(dg, V(0f, 0.14f, 0f), V(0.03f, 0.03f, 0.03f), p.hot, MK.Hot, V(45f, 45f, 0f));
            // Tier 3 adds a glow line on the shin front of the wrap style.
            if (t >= 3) Q(g, V(0f, -0.30f, fz + 0.036f), V(0.01f, 0.2f, 0.006f), p.glow, MK.Glow);
        }
        // Boot colour and material follow the lamellar choice: under-cloth for style 1, leather
        // otherwise.
        Color boot = st == 1 ? p.under : leather; MK bS = st == 1 ? MK.Cloth : MK.Under;
        // Boot shaft, foot and sole stack downward; each is deeper and pushed further forward in z
        // so the toe projects ahead of the leg.
        Q(g, V(0f, -0.64f, 0.04f), V(lw + 0.09f, 0.26f, lw + 0.14f), boot, bS);
        Q(g, V(0f, -0.745f, 0.09f), V(lw + 0.08f, 0.1f, lw + 0.22f), boot, bS);
        Q(g, V(0f, -0.796f, 0.1f), V(lw + 0.1f, 0.03f, lw + 0.25f), leatherDk, MK.Under);
        if (st == 0)
        {
            // Fold-over boot cuff; the three tabs in front have the middle one lightened 20% and
            // the outer two turned ±20°.
            Q(g, V(0f, -0.515f, 0.04f), V(lw + 0.125f, 0.07f, lw + 0.175f), p.accent, MK.Cloth);
            for (int k = -1; k <= 1; k++)
                Q(g, V(k * 0.07f, -0.50f, (lw + 0.175f) * 0.5f + 0.04f), V(0.07f, 0.06f, 0.05f),
                  k == 0 ? Color.Lerp(p.accent, Color.white, 0.2f) : p.accent, MK.Cloth, V(0f, 0f, k * 20f));
            // Toe cap placed just ahead of the leg front (lw·0.5 + 0.17).
            Q(g, V(0f, -0.74f, lw * 0.5f + 0.17f), V(lw + 0.06f, 0.08f, 0.06f), p.plate, MK.Plate);
            if (t >= 3) Q(g, V(sx * (lw * 0.5f + 0.047f), -0.64f, 0.04f), V(0.008f, 0.12f, 0.04f),
                          p.trim, MK.Trim, V(0f, 0f, 0f));
            // Tier 4 adds a glow line over the tier-3 trim stripe on the boot's outer side.
            if (t >= 4) Q(g, V(sx * (lw * 0.5f + 0.05f), -0.64f, 0.04f), V(0.006f, 0.08f, 0.012f),
                          p.glow, MK.Glow);
        }
        else if (st == 1) // Stiefelschaft: gekreuzte Riemen
        {
            // Four straps down the boot shaft, alternating ±10° to suggest criss-crossing.
            for (int k = 0; k < 4; k++)
                Q(g, V(0f, -0.56f - k * 0.05f, 0.04f), V(lw + 0.1f, 0.016f, lw + 0.15f),
                  p.accent, MK.Cloth, V(0f, 0f, k % 2 == 0 ? 10f : -10f));
            Q(g, V(0f, -0.745f, lw * 0.5f + 0.17f), V(0.012f, 0.1f, 0.05f), p.accentDk, MK.Cloth);
        }
        else // Knöchelkappe, Lederstreifen
        {
            // Lightened leather ankle band, then two dark leather strips with a trim stud on the
            // outer side of each.
            Q(g, V(0f, -0.52f, 0.04f), V(lw + 0.115f, 0.06f, lw + 0.165f), leatherHi, MK.Under);
            for (int k = 0; k < 2; k++)
            {
                float y = -0.60f - k * 0.08f;
                Q(g, V(0f, y, 0.04f), V(lw + 0.10f, 0.022f, lw + 0.15f), leatherDk, MK.Under);
                Q(g, V(sx * (lw * 0.5f + 0.052f), y, 0.06f), V(0.012f, 0.036f, 0.04f), trim, tk);
            }
        }
    }

        // ---- Cape / Aljava / Rückenteile ----
        static void GLeaBack(CharacterModel m, Transform g, Item it, float back)
        {
        MythicSets.Pal p = MythicKit.pal = GPal(it);
        int t = GT(it), st = LeaStyle(it), s = GSeed(it);
        // Female models use a narrower span; spanD places the belt pouch of style 2 in front.
        float spanW = m.female ? 0.56f : 0.7f, spanD = m.female ? 0.38f : 0.42f;
        Color cloth = p.cloth, clothMid = ClothMid(p), clothDk = p.clothDk;
        Color trim = ArcTrim(p, t); MK tk = ArcTrimK(t);
        // Style 0: hanging cape, slanted quiver with arrows, and a hip dagger.
        if (st == 0)
        {
            // Hängecape
            Q(g, V(0f, 0.58f, back + 0.02f), V(spanW + 0.1f, 0.1f, 0.08f), cloth, MK.Cloth);
            // The cape pivot is tilted 8° back; all cape parts are built under it before CapeCloth
            // is added at the end.
            Transform cape = VoxelFactory.Pivot(g, V(0f, 0.56f, back - 0.04f), "cape");
            cape.localRotation = Quaternion.Euler(8f, 0f, 0f);
            // Three stacked panels that widen by 0.03 each; odd panels are nudged 0.003 in z so
            // overlapping panels do not z-fight.
            for (int k = 0; k < 3; k++)
                Q(cape, V(0f, -0.08f - k * 0.14f, (k & 1) * 0.003f),
                  V(0.70f + k * 0.03f, 0.15f, 0.04f), (k & 1) == 0 ? cloth : clothMid, MK.Cloth);
            for (int k = 0; k < 6; k++)
            {
                // Spreads six diamond tassels across a 0.74 width: centres run from about -0.308
                // to 0.308 in steps of 0.74/6 ≈ 0.123.
                float sx = -0.37f + (k + 0.5f) * (0.74f / 6f);
                Q(cape, V(sx, -0.44f, 0.0015f + (k & 1) * 0.002f), V(0.09f, 0.09f, 0.036f),
                  (k & 1) == 0 ? clothDk : clothMid, MK.Cloth, V(0f, 0f, 45f));
                if (t >= 1) Q(cape, V(sx, -0.498f, 0.003f), V(0.022f, 0.022f, 0.04f), trim, tk,
                              V(0f, 0f, 45f));
            }
            // CapeCloth is added only after all cape children exist.
            cape.gameObject.AddComponent<CapeCloth>();
            // Aljava: Köcher schräg auf dem Rücken
            Transform q = VoxelFactory.Pivot(g, V(0.10f, 0.38f, back - 0.14f), "Aljava");
            // Quiver tilted -25° about z.
            q.localRotation = Quaternion.Euler(0f, 0f, -25f);
            Q(q, Vector3.zero, V(0.17f, 0.56f, 0.15f), p.plate, MK.Plate); // Schaft
            Q(q, V(0f, 0f, -0.078f), V(0.11f, 0.46f, 0.01f), p.plateHi, MK.Plate);
            // Three bands; only the top one (0.24) takes trim colour and material, the others dark
            // leather. Exact comparison works because v comes from the same literals.
            foreach (float v in new[] { -0.24f, 0f, 0.24f })
                Q(q, V(0f, v, 0f), V(0.18f, 0.03f, 0.16f),
                  v == 0.24f ? trim : Color.Lerp(p.leather, Color.black, 0.3f),
                  v == 0.24f ? tk : MK.Under);
            if (t >= 2) Q(q, V(0f, 0f, -0.088f), V(0.05f, 0.05f, 0.012f), p.hot, MK.Hot, V(0f, 0f, 45f));
            if (t >= 3) Q(q, V(0f, -0.12f, -0.086f), V(0.02f, 0.18f, 0.006f), p.trim, MK.Trim);
            // Arrow shafts turn into glowing shafts from tier 4.
            Color capHi = t >= 4 ? p.glow : Color.Lerp(p.leather, Color.white, 0.25f);
            for (int k = 0; k < 7; k++)
            {
                // Seven arrows: cy picks one of three x slots (-0.045, 0, 0.045) with a +0.02
                // shift from k = 3; cx picks a z row from k / 3, so k 0–2 are at -0.04, 3–5 at 0
                // and 6 at 0.04.
                float cy = (k % 3 - 1) * 0.045f + (k >= 3 ? 0.02f : 0f);
                float cx = (k / 3 - 1) * 0.04f;
                // Gives each arrow a staggered height from (k·37) mod 5: k = 0…6 gives lifts 0,
                // 0.04, 0.08, 0.02, 0.06, 0, 0.04.
                float lift = (k * 37) % 5 * 0.02f;
                Q(q, V(cy, 0.33f + lift, cx), V(0.016f, 0.20f, 0.016f), capHi,
                  t >= 4 ? MK.Glow : MK.Under);
                // From tier 2, even-numbered arrows get glowing heads; each head is also turned
                // k·25° about y.
                bool barb = t >= 2 && (k & 1) == 0;
                Q(q, V(cy, 0.44f + lift, cx), V(0.05f, 0.08f, 0.01f), barb ? p.glow : p.bladeDk,
                  barb ? MK.Glow : MK.Cloth, V(0f, k * 25f, 0f));
            }
            // Hüftdolch
            Q(g, V(-0.12f, 0.50f, back - 0.06f), V(0.06f, 0.32f, 0.02f), p.leather, MK.Under, V(0f, 0f, -38f));
        }
        else if (st == 1)
        {
            // Schweifbänder + Halbmondklingen
            Color crest = p.bladeDk;
            // Style 1: per Sd entry, one hanging tail band with its own cloth component, then one
            // crescent blade.
            foreach (float xs in Sd)
            {
                // Tail bands hang from x = ±0.09, tilted 10° back and splayed by xs·6°.
                Transform sw = VoxelFactory.Pivot(g, V(xs * 0.09f, 0.60f, back - 0.03f), "Cauda");
                sw.localRotation = Quaternion.Euler(10f, 0f, xs * 6f);
                // Five segments that narrow by 0.012 each and alternate the crest colour with a
                // 20% darker shade.
                for (int k = 0; k < 5; k++)
                    Q(sw, V(0f, -0.08f - k * 0.16f, (k & 1) * 0.003f),
                      V(0.13f - k * 0.012f, 0.17f, 0.024f), (k & 1) == 0 ? crest : Color.Lerp(crest, Color.black, 0.2f), MK.Cloth);
                // Three small strands form a fringe at the band's end, the middle one lower by
                // 0.04.
                for (int k = 0; k < 3; k++)
                    Q(sw, V(-0.03f + k * 0.03f, -0.88f - (k & 1) * 0.04f, 0.002f),
                      V(0.022f, 0.08f, 0.02f), crest, MK.Cloth);
                if (t >= 1) Q(sw, V(0f, -0.74f, -0.004f), V(0.084f, 0.016f, 0.026f), trim, tk);
                if (t >= 3) Q(sw, V(0f, -0.4f, -0.016f), V(0.012f, 0.50f, 0.006f), p.glow, MK.Glow);
                // Added after the segments so the cloth component is attached once the band's
                // parts are built.
                sw.gameObject.AddComponent<CapeCloth>();
            }
            foreach (float xs in Sd)
            {
                // The positive side sits 0.03 further back so the two crossed crescents do not
                // occupy the same depth.
                Transform cr = VoxelFactory.Pivot(g, V(0f, 0.32f, back - 0.07f - (xs > 0f ? 0.03f : 0f)),
                                                  "Crescente");
                // Crescents are rotated ±40° so they cross on the back.
                cr.localRotation = Quaternion.Euler(0f, 0f, xs * 40f);
                Q(cr, Vector3.zero, V(0.06f, 0.16f, 0.04f), p.leather, MK.Under);
                for (int k = 0; k < 7; k++)
                {
                    // Seven plates are spread evenly from -70° to 70° along a circle of radius
                    // 0.30.
                    float a = Mathf.Lerp(-70f, 70f, k / 6f) * Mathf.Deg2Rad;
                    float rr = 0.30f;
                    // Shifting by -rr + 0.04 puts the middle plate (a = 0) at x = 0.04; the ends
                    // reach x ≈ -0.157 and y ≈ ±0.282.
                    Vector3 pos = V(Mathf.Cos(a) * rr - rr + 0.04f, Mathf.Sin(a) * rr, 0f);
                    // Plates taper toward the tips: the middle (k = 3) is 0.1 wide, the end plates
                    // (k = 0 or 6) about 0.05.
                    float w = 0.075f * (1f - Mathf.Abs(k - 3) / 4.5f) + 0.025f;
                    Q(cr, pos, V(w, 0.10f, 0.026f), p.plate, MK.Plate, V(0f, 0f, a * Mathf.Rad2Deg));
                    // The edge strip moves half a plate width toward the circle's centre along the
                    // radial direction, and becomes glow from tier 3.
                    Q(cr, pos + V(-w * 0.5f * Mathf.Cos(a), -w * 0.5f * Mathf.Sin(a), 0.002f),
                      V(0.014f, 0.10f, 0.028f), t >= 3 ? p.glow : p.plateHi,
                      t >= 3 ? MK.Glow : MK.Plate, V(0f, 0f, a * Mathf.Rad2Deg));
                }
                // Glyph seed differs per side (+3 or +5) so the two crescents can show different
                // glyphs.
                if (t >= 2) Glyph(cr, V(-0.22f, 0f, -0.018f), V(0f, 180f, 0f), 0.06f,
                                  s + (xs > 0f ? 3 : 5), p.glow, MK.Glow);
            }
            // From tier 4 a magic circle is added behind and above the back.
            if (t >= 4) MagicCircle(g, V(0f, 0.66f, back - 0.40f), V(-6f, 0f, 0f), 0.38f, p, true, s);
        }
        else
        {
            // Kurzes, asymmetrisches Cape; Heilbeutel am Gurtband
            Transform cape = VoxelFactory.Pivot(g, V(-0.12f, 0.58f, back - 0.04f), "cape");
            // Style 2: cape pivot is moved to x = -0.12 and tilted 6° about z, so the short cape
            // sits off-centre.
            cape.localRotation = Quaternion.Euler(8f, 0f, 6f);
            for (int k = 0; k < 4; k++)
            {
                // Each lower panel is 0.03 narrower and shifted 0.02 further to negative x.
                float w = 0.44f - k * 0.03f;
                float wx = -k * 0.02f;
                Q(cape, V(wx, -0.08f - k * 0.14f, (k & 1) * 0.003f), V(w, 0.15f, 0.04f),
                  (k & 1) == 0 ? cloth : clothMid, MK.Cloth);
                // Saumkante am linken Rand
                Q(cape, V(wx - w * 0.5f - 0.006f, -0.08f - k * 0.14f, 0.012f),
                  V(0.016f, 0.15f, 0.028f), p.under, MK.Cloth);
            }
            for (int k = 0; k < 3; k++)
                Q(cape, V(-0.14f + k * 0.14f, -0.64f + k * 0.05f, 0.002f), V(0.12f, 0.12f, 0.036f),
                  clothDk, MK.Cloth, V(0f, 0f, 45f));
            // Trim band across the cape from tier 1; two crossed glow strokes from tier 4.
            if (t >= 1) Q(cape, V(0f, -0.20f, -0.026f), V(0.30f, 0.014f, 0.008f), trim, tk);
            if (t >= 4)
            {
                Q(cape, V(-0.03f, -0.32f, -0.028f), V(0.03f, 0.12f, 0.01f), p.glow, MK.Glow, V(0f, 0f, 25f));
                Q(cape, V(0.03f, -0.32f, -0.03f), V(0.03f, 0.12f, 0.01f), p.glow, MK.Glow, V(0f, 0f, -25f));
            }
            cape.gameObject.AddComponent<CapeCloth>();
            // Heilbeutel am Gurtband
            Q(g, V(-0.26f, 0.60f, spanD * 0.5f + 0.05f), V(0.06f, 0.06f, 0.02f),
              t >= 1 ? p.trim : p.trimDk, MK.Trim, V(0f, 0f, 45f));
            // From tier 1 a gem sits on the pouch: claw colour at tier 1, hot from tier 2.
            if (t >= 1) Q(g, V(-0.26f, 0.60f, spanD * 0.5f + 0.062f), V(0.032f, 0.032f, 0.012f),
                          t >= 2 ? p.hot : p.claw, t >= 2 ? MK.Hot : MK.Claw, V(0f, 0f, 45f));
            // Wurfklingen am Rücken
            foreach (float xs in Sd)
            {
                // Two crossed throwing knives; the positive-side pivot sits 0.03 further back and
                // each is rotated ±14°.
                Transform kn = VoxelFactory.Pivot(g, V(0f, 0.12f, back - 0.05f - (xs > 0f ? 0.03f : 0f)),
                                                  "Adaga");
                kn.localRotation = Quaternion.Euler(0f, 0f, xs * 14f);
                // Parts are laid out along local x: xs flips the order, so the two knives point in
                // opposite directions.
                Q(kn, V(-xs * 0.05f, 0f, 0f), V(0.34f, 0.05f, 0.04f), p.leather, MK.Under);
                Q(kn, V(xs * 0.15f, 0f, 0f), V(0.03f, 0.1f, 0.05f), trim, tk);
                Q(kn, V(xs * 0.21f, 0f, 0f), V(0.09f, 0.035f, 0.035f),
                  Color.Lerp(p.leather, Color.black, 0.3f), MK.Under);
                if (t >= 2) Q(kn, V(xs * 0.27f, 0f, 0f), V(0.035f, 0.035f, 0.035f), p.hot, MK.Hot, V(45f, 45f, 0f));
            }
        }
    }

        /// <summary>
        /// Visual id base per item type; legs, chest and head have their own bases and every other
        /// type uses MythicBack.
        /// </summary>
        static int MythicBase(ItemType t)
        {
            switch (t)
            {
                case ItemType.Legs: return MythicLegs;
                case ItemType.Chest: return 19;
                case ItemType.Head: return MythicHead;
                default: return MythicBack;
            }
        }
        /// <summary>
        /// Treats an item as mythic when its visual equals the type's base (blood) or base + 1
        /// (dark); null, None and Rune items never qualify.
        /// </summary>
        public static bool MythicVisual(Item it)
        {
            if (it == null || it.type == ItemType.None || it.type == ItemType.Rune) return false;
            int b = MythicBase(it.type);
            return it.visual == b || it.visual == b + 1;
        }
        /// <summary>
        /// Only the set name "mythic_dark" selects base + 1; any other string, including null,
        /// gives the base id.
        /// </summary>
        public static int MythicVisualFor(ItemType t, string set)
        {
            return MythicBase(t) + (set == "mythic_dark" ? 1 : 0);
        }
        /// <summary>
        /// Only visual = base + 1 yields the dark palette; every other value, including non-mythic
        /// ones, falls back to the blood palette.
        /// </summary>
        static MythicSets.Pal MythicPal(Item it)
        {
            return it.visual == MythicBase(it.type) + 1 ? MythicSets.DarkPal : MythicSets.BloodPal;
        }

        /// <summary>
        /// Short vector constructor that keeps the long part lists compact.
        /// </summary>
        static Vector3 V(float x, float y, float z)
        {
            return new Vector3(x, y, z);
        }
        /// <summary>
        /// Thin forwarders to MythicKit, so part calls here read the same as the kit's own.
        /// </summary>
        static GameObject Q(Transform t, Vector3 pos, Vector3 size, Color c, MK k)
        {
            return MythicKit.Q(t, pos, size, c, k);
        }
        static GameObject Q(Transform t, Vector3 pos, Vector3 size, Color c, MK k, Vector3 e)
        {
            return MythicKit.Q(t, pos, size, c, k, e);
        }
        static Transform Framed(Transform t, Vector3 pos, Vector3 e, Vector3 size, Color pc, MK pk, Color fc, float border)
        {
            return MythicKit.Framed(t, pos, e, size, pc, pk, fc, border);
        }
        /// <summary>
        /// Defaults: three segments, no separate tip colour, trim material for the tip.
        /// </summary>
        static Transform Spike(Transform t, Vector3 pos, Vector3 e, float len, float thick, Color c, MK k,
                               int segs = 3, Color? tip = null, MK tipK = MK.Trim)
        {
            return MythicKit.Spike(t, pos, e, len, thick, c, k, segs, tip, tipK);
        }

        static void MythHead(CharacterModel m, Transform g, Item it)
        {
            // The palette goes into the shared MythicKit.pal before building; its id then picks
            // the dark or the blood helm.
            MythicSets.Pal p = MythicKit.pal = MythicPal(it);
            if (p.id == "mythic_dark") HeadDark(g, p); else HeadBlood(g, p);
        }
        static void HeadBlood(Transform g, MythicSets.Pal p)
        {
            // Helm: eckige Stahlplatte + vertikaler Grat, Kehlreif und seitliche Rahmenplatten
            Q(g, V(0f, 0.57f, -0.02f), V(0.60f, 0.14f, 0.58f), p.plate, MK.Plate);
            // Layers on top of the base plate: a raised, narrower plate, then a thin crest ridge
            // along z.
            Q(g, V(0f, 0.665f, -0.05f), V(0.47f, 0.06f, 0.46f), p.plateHi, MK.Plate);
            Q(g, V(0f, 0.710f, -0.06f), V(0.05f, 0.05f, 0.42f), p.trim, MK.Trim); // Grat
            Q(g, V(0f, 0.490f, 0.282f), V(0.60f, 0.06f, 0.05f), p.trim, MK.Trim); // Kehlreif
            // Two cheek plates left and right of the gorget, tilted ±14°.
            foreach (float s in Sd)
                Q(g, V(s * 0.125f, 0.540f, 0.292f), V(0.24f, 0.07f, 0.04f), p.plate, MK.Plate, V(0f, 0f, s * 14f));
            Q(g, V(0f, 0.500f, 0.310f), V(0.075f, 0.075f, 0.03f), p.trim, MK.Trim, V(0f, 0f, 45f));
            Q(g, V(0f, 0.500f, 0.322f), V(0.042f, 0.042f, 0.02f), p.glow, MK.Hot, V(0f, 0f, 45f));
            // Seitliche Rahmenplatten
            foreach (float s in Sd)
            {
                // Side frame plates turned ±90° about y so their front faces point outward.
                Transform h = Framed(g, V(s * 0.30f, 0.34f, 0.06f), V(0f, s * 90f, 0f),
                                     V(0.36f, 0.25f, 0.04f), p.plate, MK.Plate, p.trim, 0.012f);
                // Leuchtendes Augenband auf der Rahmenfront
                Q(h, V(-0.04f, 0.02f, MythicKit.FrontZ(0.04f) + 0.003f), V(0.20f, 0.012f, 0.008f),
                  p.glow, MK.Glow, V(0f, 0f, -18f));
            }
            // Nackenschutz: 3 fallende Platten mit Zierleiste
            for (int k = 0; k < 3; k++)
            {
                // The three nape plates tilt more with each step: 10°, 17°, 24° about x, each 0.1
                // lower and further back.
                Vector3 e = V(10f + k * 7f, 0f, 0f);
                Q(g, V(0f, 0.440f - k * 0.100f, -0.30f - k * 0.018f),
                  V(0.58f - k * 0.05f, 0.10f, 0.06f), k % 2 == 0 ? p.plate : p.plateHi, MK.Plate, e);
                // The trim strip sits 0.05 below its plate and uses the same angle.
                Q(g, V(0f, 0.390f - k * 0.100f, -0.31f - k * 0.022f),
                  V(0.56f - k * 0.05f, 0.018f, 0.065f), p.trim, MK.Trim, e);
            }
            // Seitliche Stacheln
            foreach (float s in Sd)
                Spike(g, V(s * 0.24f, 0.62f, 0.06f), V(-62f, 0f, -s * 24f), 0.36f, 0.085f,
                      p.trim, MK.Trim, 3, p.plateHi, MK.Plate);
            // Stirn- und Nackenspitze
            Spike(g, V(0f, 0.72f, 0.1f), V(-35f, 0f, 0f), 0.17f, 0.06f, p.plateHi, MK.Plate, 2, p.trim, MK.Trim);
            // Rear spike uses only the first seven arguments, so the kit defaults apply to the
            // tip.
            Spike(g, V(0f, 0.71f, -0.14f), V(-72f, 0f, 0f), 0.2f, 0.06f, p.trim, MK.Trim, 2);
        }
    }
}
