/*
 * Builds the robe look for an item out of many small placed shapes. GRobe dresses the torso group
 * g with a cloth shell, lapels and one of three variants chosen by ArcVar, then passes each arm to
 * GRobeArm and each leg to RobePanels. GArcLegs separately dresses the hips and legs through
 * GArcLeg. Each builder reads the palette, t, the variant and a seed from the item, and offsets
 * the seed per piece and per side so each side gets its own value. Extra detail is switched on at
 * t of 1, 2 and 3, and star patterns need t of at least 4 together with look 4.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Mantos de traje inteiro: casco fino de pano sobre o busto, tres variantes
    /// (arcano, treino, placas), saia de paineis por perna, mangas largas nos bracos
    /// e calca de tecido leve para o arcano.
    /// </summary>
    public static partial class EquipVisuals
    {
        // ================================================================
        // MANTO
        // ================================================================
        static void GRobe(CharacterModel m, Transform g, Item it, float tw, float td)
        {
            // The palette goes into the static MythicKit.pal as well as the local p, so the value
            // set here is still there after GRobe returns.
            MythicSets.Pal p = MythicKit.pal = GPal(it);
            // t, v and s come from the item. v picks the branch further down: 0 is the arcane
            // coat, 1 the training mantle, and any other value the plates variant.
            int t = GT(it), v = ArcVar(it), s = GSeed(it);
            int look = ArcLook(it);
            // Star constellations need both conditions: t of at least 4 and look exactly 4. The
            // combined flag is passed on to the sleeves and skirt panels, so every part agrees on
            // whether stars appear.
            bool stars = t >= 4;
            bool runic = look == 4;
            // hd is half the torso depth plus 0.006, and front pieces are placed at hd plus a
            // small offset. For td 0.30, hd is 0.156, and the front lining at hd + 0.004 lands at
            // z 0.160.
            float hw = tw * 0.5f, hd = td * 0.5f + 0.006f;
            float back = -hd;
            // clothHi comes from ClothMid and is used for the lighter bands. tr and tmat change
            // with t through ArcTrim and ArcTrimK, so every trim line follows the same t.
            Color cloth = p.cloth, clothHi = ClothMid(p), clothDk = p.clothDk, tr = ArcTrim(p, t);
            MK tmat = ArcTrimK(t);
            // A darker leather, mixed 35% toward black, is used for straps and belts so they stand
            // apart from plain p.leather.
            Color leat = Color.Lerp(p.leather, Color.black, 0.35f);

            // casco fino de pano sobre o busto, com folga igual na frente e nos lados
            Q(g, V(0f, 0.31f, 0f), V(tw + 0.012f, 0.58f, td + 0.012f), cloth, MK.Cloth);
            // faixa de pano mais clara na altura do peito
            Q(g, V(0f, 0.535f, 0f), V(tw + 0.034f, 0.13f, td + 0.034f), clothHi, MK.Cloth);
            // manto runico: constelacoes na frente e atras
            if (stars && runic)
            {
                // The front pattern uses 9 stars at hd + 0.003 and seed s+7. The back uses 6 stars
                // at back − 0.017 and seed s+77, so the two patterns differ.
                Stars(g, V(0f, 0.30f, 0f), tw * 0.85f, 0.46f, hd + 0.003f, 9, s + 7, p);
                Stars(g, V(0f, 0.30f, 0f), tw * 0.85f, 0.46f, back - 0.017f, 6, s + 77, p);
            }

            // forro na frente
            Q(g, V(0f, 0.45f, hd + 0.004f), V(0.16f, 0.26f, 0.012f), p.under, MK.Cloth);
            // lapelas: duas abas que abrem o pano para os lados
            foreach (float sgn in Sd)
            {
                // Each lapel gets its own pivot. Pieces on that pivot are positioned relative to
                // it, so the −16° Z tilt for each side turns the whole flap. Positive sgn sits
                // 0.003 further forward, so the two flaps do not share one depth where they meet.
                Transform lp = VoxelFactory.Pivot(g, V(sgn * 0.1f, 0.60f, hd + 0.012f + (sgn > 0 ? 0.003f : 0f)), "Lapela");
                lp.localRotation = Quaternion.Euler(0f, 0f, sgn * -16f);
                Q(lp, V(sgn * 0.07f, -0.17f, 0f), V(0.14f, 0.34f, 0.022f), p.plate, MK.Plate);
                Q(lp, V(sgn * 0.004f, -0.17f, 0.012f), V(0.016f, 0.34f, 0.008f), tr, tmat);
                // From t 2 up, each lapel gets three studs spaced 0.09 apart downward, starting at
                // y −0.08 on the pivot.
                if (t >= 2)
                    for (int k = 0; k < 3; k++)
                        Q(lp, V(sgn * 0.075f, -0.08f - k * 0.09f, 0.013f), V(0.028f, 0.028f, 0.008f), p.trim, MK.Trim, V(0, 0, 45));
            }
            // filete central na frente
            Q(g, V(0f, 0.17f, hd + 0.006f), V(0.03f, 0.2f, 0.012f), tr, tmat);

            // Arcane coat. A leather band runs around the front and sides at hemY, trimmed above
            // and below at hemY ± 0.135, with criss-cross lacing, a belt, a pouch and a flask.
            if (v == 0)
            {
                // ---- arcano: casaco frontal ----
                float hemY = 0.21f;
                // faixa de couro na frente e nos lados
                Q(g, V(0f, hemY, hd + 0.016f), V(tw * 0.78f, 0.26f, 0.03f), p.leather, MK.Under);
                // Side strips are placed at ±(hw + 0.012), just past half the torso width, and
                // span 86% of td.
                foreach (float sgn in Sd) Q(g, V(sgn * (hw + 0.012f), hemY, 0f), V(0.03f, 0.26f, td * 0.86f), p.leather, MK.Under);
                Q(g, V(0f, hemY + 0.135f, hd + 0.018f), V(tw * 0.8f, 0.018f, 0.034f), tr, tmat);
                Q(g, V(0f, hemY - 0.135f, hd + 0.018f), V(tw * 0.8f, 0.018f, 0.034f), tr, tmat);
                // Four vertical straps, two per side, at x ±0.10 and ±0.18.
                foreach (float sgn in Sd)
                    for (int k = 0; k < 2; k++)
                        Q(g, V(sgn * (0.1f + k * 0.08f), hemY, hd + 0.033f), V(0.012f, 0.22f, 0.006f), leat, MK.Under);
                // Four lacing rows from hemY − 0.09 to hemY + 0.09, 0.06 apart. Each row is an X
                // made of two bars at +32° and −32°, at slightly different depths (0.034 and
                // 0.039), plus an eyelet on each side at ±0.046.
                for (int k = 0; k < 4; k++)
                {
                    float y = hemY - 0.09f + k * 0.06f;
                    // Below t 1 the lacing uses accentDk with MK.Under. From t 1 it switches to
                    // trim colour and material.
                    Color rc = t >= 1 ? p.trim : p.accentDk; MK rm = t >= 1 ? MK.Trim : MK.Under;
                    Q(g, V(0f, y, hd + 0.034f), V(0.1f, 0.012f, 0.006f), rc, rm, V(0, 0, 32f));
                    Q(g, V(0f, y, hd + 0.039f), V(0.1f, 0.012f, 0.006f), rc, rm, V(0, 0, -32f));
                    foreach (float sgn in Sd)
                        Q(g, V(sgn * 0.046f, y, hd + 0.035f), V(0.018f, 0.018f, 0.008f), p.trimDk, MK.Trim);
                }
                // The diamond at t ≥ 2 sits on the top trim line of the band, at hemY + 0.135.
                if (t >= 2)
                    Q(g, V(0f, hemY + 0.135f, hd + 0.04f), V(0.05f, 0.05f, 0.016f), p.hot, MK.Hot, V(0, 0, 45));
                // painel inclinado nas costas
                Q(g, V(0f, 0.71f, -0.28f), V(0.56f, 0.22f, 0.05f), cloth, MK.Cloth, V(-12f, 0, 0));
                // The lining sits at z −0.252, just in front of the −0.28 panel and smaller, with
                // the same −12° tilt. The following trim uses the same tilt so the three layers
                // stay aligned.
                Q(g, V(0f, 0.71f, -0.252f), V(0.52f, 0.19f, 0.008f), p.under, MK.Cloth, V(-12f, 0, 0));
                Q(g, V(0f, 0.82f, -0.3f), V(0.58f, 0.022f, 0.06f), tr, tmat, V(-12f, 0, 0));
                // pontas do painel
                foreach (float sgn in Sd)
                    Q(g, V(sgn * 0.3f, 0.68f, -0.17f), V(0.05f, 0.17f, 0.22f), cloth, MK.Cloth, V(0f, sgn * -18f, sgn * -8f));
                // The glyph is turned 180° about Y to face backward and gets the same −12° X tilt
                // as the back panel.
                if (t >= 2)
                    Glyph(g, V(0f, 0.73f, -0.31f), V(-12f, 180f, 0f), 0.1f, s + 3, p.glow, MK.Glow);
                // pele nas bordas
                Fur(g, V(-hw + 0.05f, 0.6f, hd - 0.04f), V(-0.14f, 0.62f, hd - 0.02f), 3, 0.11f, p, s, t == 3);
                Fur(g, V(0.14f, 0.62f, hd - 0.02f), V(hw - 0.05f, 0.6f, hd - 0.04f), 3, 0.11f, p, s + 50, t == 3);
                Fur(g, V(-hw + 0.06f, 0.62f, back + 0.05f), V(hw - 0.06f, 0.62f, back + 0.05f), 5, 0.12f, p, s + 90, t == 3);

                // ---- cinto de couro ----
                float hemBY = 0.055f;
                // The belt is 0.045 wider and deeper than the torso so it stands out all round. At
                // 0.06 tall it sits at y 0.055, below the coat band.
                Q(g, V(0f, hemBY, 0f), V(tw + 0.045f, 0.06f, td + 0.045f), leat, MK.Under);
                // fivela
                Q(g, V(0f, hemBY, hd + 0.03f), V(0.07f, 0.06f, 0.02f), t >= 1 ? p.trim : p.trimDk, MK.Trim);
                // bolsa e frasco no cinto
                Q(g, V(-hw + 0.03f, -0.01f, hd - 0.03f), V(0.1f, 0.11f, 0.08f), p.leather, MK.Under);
                // The flap is a thin leather strip just above the pouch, at y 0.035, placed
                // further forward than the pouch body.
                Q(g, V(-hw + 0.03f, 0.035f, hd + 0.012f), V(0.1f, 0.03f, 0.02f), leat, MK.Under);
                // The flask uses the glow colour and material on the right side, capped by a small
                // leather stopper.
                Q(g, V(hw - 0.06f, -0.015f, hd + 0.012f), V(0.045f, 0.08f, 0.045f), p.glow, MK.Glow);
                Q(g, V(hw - 0.06f, 0.035f, hd + 0.012f), V(0.03f, 0.026f, 0.03f), p.leather, MK.Under);
            }
            else if (v == 1)
            {
                // ---- treino: mantelete e pala traseira reforcada ----
                Color aw = p.plateDk;
                // manteletes nos dois lados, com placa e rebite
                foreach (float sgn in Sd)
                {
                    // Training mantle. One pivot per side at x ±0.19, 0.032 in front of the torso,
                    // tilted 6° forward and 4° outward. Everything after this line is placed
                    // relative to that pivot.
                    Transform ap = VoxelFactory.Pivot(g, V(sgn * 0.19f, 0.63f, hd + 0.032f), "Mantelete");
                    ap.localRotation = Quaternion.Euler(6f, 0f, sgn * 4f);
                    // The plate is 0.30 wide and hangs 0.11 below the pivot, with a trim edge at
                    // its bottom, −0.216.
                    Q(ap, V(0f, -0.11f, 0f), V(0.30f, 0.22f, 0.03f), aw, MK.Plate);
                    Q(ap, V(0f, -0.216f, 0.004f), V(0.31f, 0.018f, 0.034f), tr, tmat);
                    // Three diamond scallops run along the bottom edge at x −0.1, 0 and 0.1. The y
                    // variable is multiplied by zero, so only the −0.1 + k·0.1 term sets x. From t
                    // 1 each scallop gets a claw stud, which turns hot from t 2.
                    for (int k = 0; k < 3; k++)
                    {
                        float y = -0.10f + k * 0.10f;
                        Q(ap, V(y * 0f + (-0.1f + k * 0.1f), -0.235f, -0.002f), V(0.07f, 0.07f, 0.028f), aw, MK.Plate, V(0, 0, 45));
                        if (t >= 1) Q(ap, V(-0.1f + k * 0.1f, -0.245f, 0.016f), V(0.028f, 0.028f, 0.012f), t >= 2 ? p.hot : p.claw, t >= 2 ? MK.Hot : MK.Claw, V(0, 0, 45));
                    }
                    // A column of three rivets sits on the inner side, −sgn·0.12. Their caps
                    // appear from t 1 and switch from claw to hot only at t 3, one level later
                    // than the scallops.
                    for (int k = 0; k < 3; k++)
                    {
                        Q(ap, V(-sgn * 0.12f, -0.05f - k * 0.065f, 0.019f), V(0.036f, 0.036f, 0.012f), tr, tmat, V(0, 0, 45));
                        if (t >= 1) Q(ap, V(-sgn * 0.12f, -0.05f - k * 0.065f, 0.027f), V(0.02f, 0.02f, 0.01f), t >= 3 ? p.hot : p.claw, t >= 3 ? MK.Hot : MK.Claw, V(0, 0, 45));
                    }
                }
                // pala traseira reforcada
                Q(g, V(0f, 0.50f, back - 0.03f), V(tw + 0.05f, 0.26f, 0.03f), aw, MK.Plate);
                // The trim runs along the lower edge of the back plate: 0.50 − 0.13 = 0.37, plus a
                // small margin.
                Q(g, V(0f, 0.375f, back - 0.034f), V(tw + 0.055f, 0.018f, 0.032f), tr, tmat);
                // fecho metalico na frente
                {
                    // Framed returns a transform and later pieces hang on it. The front clasp is a
                    // 45° diamond whose fill goes from claw to hot at t 2 and whose frame goes
                    // from trimDk to trim at t 1.
                    Transform fk = Framed(g, V(0f, 0.57f, hd + 0.065f), V(0, 0, 45), V(0.06f, 0.06f, 0.016f), t >= 2 ? p.hot : p.claw, t >= 2 ? MK.Hot : MK.Claw, t >= 1 ? p.trim : p.trimDk, 0.018f);
                    // At t 3 four bars are placed at 0.06 from the clasp centre, at 0°, 90°, 180°
                    // and 270°, each rotated to match its angle.
                    if (t >= 3) for (int k = 0; k < 4; k++)
                    {
                        float a0 = k * 90f * Mathf.Deg2Rad;
                        Q(fk, V(Mathf.Cos(a0) * 0.06f, Mathf.Sin(a0) * 0.06f, 0.004f), V(0.05f, 0.012f, 0.01f), p.trim, MK.Trim, V(0, 0, k * 90));
                    }
                }
                // placa frontal emoldurada
                {
                    Transform fl = Framed(g, V(0f, 0.27f, hd + 0.012f), Vector3.zero, V(tw * 0.36f, 0.18f, 0.016f), p.plate, MK.Plate, tr, 0.012f);
                    // The glyph is placed at FrontZ of the plate depth plus 0.004, using the same
                    // 0.016 as the frame, so it stays just in front of the plate.
                    if (t >= 2) Glyph(fl, V(0f, 0f, MythicKit.FrontZ(0.016f) + 0.004f), Vector3.zero, 0.1f, s + 9, p.glow, MK.Glow);
                }
                // cinto de couro com placas
                Q(g, V(0f, 0.10f, 0f), V(tw + 0.05f, 0.09f, td + 0.05f), p.leather, MK.Under);
                // Five belt plates at k·0.12 for k from −2 to 2, spanning x −0.24 to 0.24.
                for (int k = -2; k <= 2; k++)
                {
                    Q(g, V(k * 0.12f, 0.10f, hd + 0.03f), V(0.07f, 0.07f, 0.02f), t >= 1 ? p.trim : p.trimDk, MK.Trim);
                    // k & 1 is zero for −2, 0 and 2, so from t 1 only three of the five plates get
                    // a stud.
                    if (t >= 1 && ((k & 1) == 0)) Q(g, V(k * 0.12f, 0.10f, hd + 0.042f), V(0.032f, 0.032f, 0.012f), t >= 2 ? p.hot : p.claw, t >= 2 ? MK.Hot : MK.Claw, V(0, 0, 45));
                }
            }
            else
            {
                // ---- placas: faixa diagonal na frente e capuz atras ----
                Q(g, V(0f, 0.33f, hd + 0.024f), V(0.12f, 0.74f, 0.02f), p.plate, MK.Plate, V(0, 0, 38));
                // This trim uses the same 38° tilt and centre as the diagonal plate but is placed
                // 0.012 further forward, so it runs down the middle of the sash.
                Q(g, V(0f, 0.33f, hd + 0.036f), V(0.014f, 0.72f, 0.006f), tr, tmat, V(0, 0, 38));
                // On each side a lighter cloth strip runs at x ±0.2, ending in trim at y 0.11.
                // From t 2 there is a glyph per side with seed s+41 on the right and s+43 on the
                // left.
                foreach (float sgn in Sd)
                {
                    Q(g, V(sgn * 0.2f, 0.36f, hd + 0.012f), V(0.08f, 0.5f, 0.014f), clothHi, MK.Cloth);
                    Q(g, V(sgn * 0.2f, 0.11f, hd + 0.016f), V(0.085f, 0.03f, 0.016f), tr, tmat);
                    if (t >= 2) Glyph(g, V(sgn * 0.2f, 0.2f, hd + 0.024f), Vector3.zero, 0.07f, s + (sgn > 0 ? 41 : 43), p.glow, MK.Glow);
                }
                // The hood is built from stacked blocks behind the back, each lower one pushed
                // further back: −0.07, −0.10, −0.12. It is topped by a trim rim at y 0.705 and
                // lined with p.under at −0.15.
                Q(g, V(0f, 0.63f, back - 0.07f), V(0.5f, 0.15f, 0.15f), cloth, MK.Cloth);
                Q(g, V(0f, 0.51f, back - 0.10f), V(0.42f, 0.16f, 0.09f), clothHi, MK.Cloth);
                Q(g, V(0f, 0.42f, back - 0.12f), V(0.12f, 0.12f, 0.06f), cloth, MK.Cloth, V(0, 0, 45));
                Q(g, V(0f, 0.705f, back - 0.07f), V(0.52f, 0.02f, 0.16f), tr, tmat);
                Q(g, V(0f, 0.63f, back - 0.15f), V(0.44f, 0.12f, 0.008f), p.under, MK.Cloth);
                // fecho frontal metalico (placa + rebite)
                {
                    // This clasp sits slightly right of centre, at x 0.02, with a thinner frame
                    // than the training clasp.
                    Transform fk = Framed(g, V(0.02f, 0.36f, hd + 0.04f), V(0, 0, 45), V(0.06f, 0.06f, 0.014f), t >= 2 ? p.hot : p.claw, t >= 2 ? MK.Hot : MK.Claw, t >= 1 ? p.trim : p.trimDk, 0.016f);
                    // At t 3 eight rays are spaced every π/4, 45°, at radius 0.07. Each is rotated
                    // by its own angle converted back to degrees so it points away from the
                    // centre.
                    if (t >= 3) for (int k = 0; k < 8; k++)
                    {
                        float a0 = k / 8f * Mathf.PI * 2f;
                        Q(fk, V(Mathf.Cos(a0) * 0.07f, Mathf.Sin(a0) * 0.07f, 0.002f), V(0.026f, 0.01f, 0.01f), p.trim, MK.Trim, V(0, 0, a0 * Mathf.Rad2Deg));
                    }
                }
                // faixa da cintura com no e pontas pendentes
                Q(g, V(0f, 0.08f, 0f), V(tw + 0.04f, 0.045f, td + 0.04f), p.accentDk, MK.Under);
                Q(g, V(-0.14f, 0.08f, hd + 0.03f), V(0.06f, 0.06f, 0.04f), p.accentDk, MK.Under);
                // Two hanging ends at x −0.17 and −0.11, each 0.03 lower than the one before, each
                // with a trim weight at its tip.
                for (int k = 0; k < 2; k++)
                {
                    float x = -0.17f + k * 0.06f;
                    Q(g, V(x, -0.02f - k * 0.03f, hd + 0.03f), V(0.016f, 0.16f, 0.016f), p.accentDk, MK.Under);
                    Q(g, V(x, -0.12f - k * 0.03f, hd + 0.03f), V(0.04f, 0.07f, 0.04f), tr, tmat);
                }
            }

            // placa emoldurada nas costas
            if (t >= 1 && v != 2)
            {
                Transform plc = Framed(g, V(0f, 0.32f, back - 0.004f), V(0f, 180f, 0f), V(tw * 0.52f, 0.28f, 0.014f), p.plate, MK.Plate, tr, 0.012f);
                if (t >= 2) Glyph(plc, V(0f, 0f, MythicKit.FrontZ(0.014f) + 0.004f), Vector3.zero, 0.12f, s + 21, p.glow, MK.Glow);
            }

            // BRACOS - manga cai como tubo fino pelo lado do braco
            float upR = m.female ? 0.16f : 0.21f;
            // A missing arm is skipped. Side comes from comparing with m.armR, so the right arm
            // gets +1 and seed s+300, and the left gets −1 and seed s+600.
            foreach (Transform arm in new[] { m.armL, m.armR })
                if (arm != null)
                {
                    float sgn = arm == m.armR ? 1f : -1f;
                    GRobeArm(Group(arm), p, upR, sgn, t, v, s + (sgn > 0 ? 300 : 600), stars && runic);
                }

            // ---- SAIA ----
            if (m.hips == null) return;
            // com armadura nas pernas a saia fica curta
            bool armour = applyLegs != null && !IsArcane(applyLegs);
            // Skirt length: 0.30 when the leg item is armour that is not arcane; otherwise 0.60
            // for v 2 and 0.46 for the other variants. With applyLegs null, armour is false.
            float sLen = armour ? 0.30f : (v == 2 ? 0.60f : 0.46f);
            Transform hg = Group(m.hips);
            // lepx is half the depth plus 0.02, and the front and back skirt pivots sit 0.012
            // beyond it on each side.
            float lepx = td * 0.5f + 0.02f;
            Q(hg, V(0f, 0f, 0f), V(tw + 0.03f, 0.08f, td + 0.03f), clothDk, MK.Cloth);
            Transform fp = VoxelFactory.Pivot(hg, V(0f, 0.02f, lepx + 0.012f), "Tabardo");
            // The front tabard tilts −3° and the back panel tilts +3°. Everything on each pivot
            // hangs downward by sLen, so its bottom trim is placed at −sLen + 0.012.
            fp.localRotation = Quaternion.Euler(-3f, 0f, 0f);
            Q(fp, V(0f, -sLen * 0.5f, 0f), V(0.17f, sLen, 0.022f), p.plate, MK.Plate);
            Q(fp, V(0f, -sLen + 0.012f, 0.004f), V(0.175f, 0.03f, 0.026f), tr, tmat);
            // Only the training and plates variants get the diamond tip below the tabard. From t 1
            // a stud sits under it, trim-coloured at t 1 and hot from t 2.
            if (v != 0)
            {
                Q(fp, V(0f, -sLen - 0.012f, 0f), V(0.09f, 0.09f, 0.02f), p.plate, MK.Plate, V(0, 0, 45));
                if (t >= 1) Q(fp, V(0f, -sLen - 0.05f, 0.006f), V(0.03f, 0.03f, 0.016f), t >= 2 ? p.hot : p.trim, t >= 2 ? MK.Hot : MK.Trim, V(0, 0, 45));
            }
            if (t >= 1)
                foreach (float sgn in Sd)
                    Q(fp, V(sgn * 0.064f, -sLen * 0.5f, 0.012f), V(0.012f, sLen * 0.9f, 0.006f), tr, tmat);
            if (t >= 2) Glyph(fp, V(0f, -sLen * 0.62f, 0.014f), Vector3.zero, 0.09f, s + 5, p.glow, MK.Glow);
            // The sLen > 0.4 check leaves out the studs on short skirts. With armour, sLen is
            // 0.30, so they never appear then.
            if (t >= 3 && sLen > 0.4f)
                for (int k = 0; k < 2; k++)
                    Q(fp, V(0f, -0.07f - k * 0.07f, 0.013f), V(0.034f, 0.034f, 0.006f), p.trim, MK.Trim, V(0, 0, 45));
            // estrelas do tabardo so no manto runico
            if (stars && runic) Stars(fp, V(0f, -sLen * 0.3f, 0f), 0.12f, sLen * 0.4f, 0.013f, 3, s + 13, p);
            // The back panel is cloth and slightly wider than the front: 0.2 against 0.17.
            Transform bp = VoxelFactory.Pivot(hg, V(0f, 0.02f, -(lepx + 0.012f)), "Painel");
            bp.localRotation = Quaternion.Euler(3f, 0f, 0f);
            Q(bp, V(0f, -sLen * 0.5f, 0f), V(0.2f, sLen, 0.022f), cloth, MK.Cloth);
            Q(bp, V(0f, -sLen + 0.012f, -0.004f), V(0.205f, 0.03f, 0.026f), tr, tmat);

            // por perna: painel frente + lado + costas, plissado e largo
            float lw = m.female ? 0.22f : 0.26f;
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                if (leg == null) continue;
                // The right leg gets side +1 and seed s+7, the left gets −1 and seed s+3.
                // RobePanels uses the sign to put its side panel on the outer side of each leg.
                float sgnL = leg == m.legR ? 1f : -1f;
                Transform lg = Group(leg);
                RobePanels(lg, p, t, sgnL, lw, sLen, s + (sgnL > 0 ? 7 : 3), 0.045f, cloth, clothHi, stars && runic);
                // sobressaia de placa quando nao ha armadura nas pernas
                if (v != 0 && !armour)
                {
                    // The overskirt appears only for v other than 0, and only without armoured
                    // legs. Its pivot is 0.062 in front of half the leg width and shifted 0.03
                    // toward the leg's side.
                    Transform fl = VoxelFactory.Pivot(lg, V(sgnL * 0.03f, 0.02f, lw * 0.5f + 0.062f), "Sobressaia");
                    fl.localRotation = Quaternion.Euler(-6f, 0f, 0f);
                    Q(fl, V(0f, -0.12f, 0f), V(lw * 0.64f, 0.24f, 0.016f), p.plate, MK.Plate);
                    Q(fl, V(0f, -0.245f, 0f), V(0.07f, 0.07f, 0.016f), p.plate, MK.Plate, V(0, 0, 45));
                    Q(fl, V(0f, -0.236f, 0.004f), V(lw * 0.66f, 0.016f, 0.02f), tr, tmat);
                    // From t 2 a hot stud hangs below the overskirt's diamond tip.
                    if (t >= 2) Q(fl, V(0f, -0.27f, 0.008f), V(0.026f, 0.026f, 0.014f), p.hot, MK.Hot, V(0, 0, 45));
                }
            }
        }

        // ============================================
        // SAIA: paineis plissados (frente, lado, costas)
        // ============================================
        static void RobePanels(Transform lg, MythicSets.Pal p, int t, float sx, float lw, float L, int s, float off, Color main, Color mid, bool stars)
        {
            // Each leg gets three cloth panels on their own pivots: front, outer side and back.
            // Each hangs down by L from y 0.02. The front and back panels are 0.07 wider than the
            // leg, and the side panel is 0.1 deeper than the leg.
            float hw = lw * 0.5f;
            Color tr = ArcTrim(p, t);
            MK tmat = ArcTrimK(t);
            // The front pivot is off beyond half the leg width. Its −5° tilt and the back's +5°
            // tilt are mirrored.
            Transform f = VoxelFactory.Pivot(lg, V(0f, 0.02f, hw + off), "SaiaFrente");
            f.localRotation = Quaternion.Euler(-5f, 0f, 0f);
            Q(f, V(0f, -L * 0.5f, 0f), V(lw + 0.07f, L, 0.022f), main, MK.Cloth);
            Q(f, V(0f, -L + 0.014f, 0.004f), V(lw + 0.075f, 0.03f, 0.026f), tr, tmat);
            // forro aparecendo na barra e filete lateral
            if (t >= 1) Q(f, V(0f, -L - 0.02f, -0.006f), V(lw + 0.06f, 0.05f, 0.012f), p.under, MK.Cloth);
            if (t >= 1) Q(f, V(sx * (lw * 0.5f + 0.012f), -L * 0.5f, 0.012f), V(0.012f, L * 0.9f, 0.006f), tr, tmat);
            // At t 3 three small diamonds sit along the hem at x −0.075, 0 and 0.075.
            if (t >= 3) for (int k = 0; k < 3; k++) Q(f, V((k - 1) * 0.075f, -L + 0.06f, 0.012f), V(0.03f, 0.03f, 0.006f), p.trim, MK.Trim, V(0, 0, 45));
            // The star seed is s·7 + 1, so the seeds GRobe passes (s+7 and s+3) give each leg a
            // different pattern.
            if (stars) Stars(f, V(0f, -L * 0.45f, 0f), lw * 0.8f, L * 0.7f, 0.012f, 3, s * 7 + 1, p);
            // The side pivot is placed at sx·(hw + off), so each leg gets a side panel only on its
            // own outer side. It is tilted sx·5° about Z.
            Transform sd = VoxelFactory.Pivot(lg, V(sx * (hw + off), 0.02f, 0f), "SaiaLado");
            sd.localRotation = Quaternion.Euler(0f, 0f, sx * 5f);
            Q(sd, V(0f, -L * 0.5f, 0f), V(0.022f, L, lw + 0.1f), mid, MK.Cloth);
            Q(sd, V(sx * 0.004f, -L + 0.014f, 0f), V(0.026f, 0.03f, lw + 0.105f), tr, tmat);
            if (t >= 1) Q(sd, V(-sx * 0.006f, -L - 0.02f, 0f), V(0.012f, 0.05f, lw + 0.09f), p.under, MK.Cloth);
            // The glyph is turned sx·90° about Y so it faces the panel's outer side.
            if (t >= 2) Glyph(sd, V(sx * 0.013f, -L * 0.62f, 0f), V(0f, sx * 90f, 0f), 0.085f, s * 3 + 11, p.glow, MK.Glow);
            Transform bk = VoxelFactory.Pivot(lg, V(0f, 0.02f, -(hw + off)), "SaiaTras");
            bk.localRotation = Quaternion.Euler(5f, 0f, 0f);
            Q(bk, V(0f, -L * 0.5f, 0f), V(lw + 0.07f, L, 0.022f), main, MK.Cloth);
            Q(bk, V(0f, -L + 0.014f, -0.004f), V(lw + 0.075f, 0.03f, 0.026f), tr, tmat);
        }

        // ============================================
        // BRACO COM MANGA: ombro + tubo + punho na mao
        // ============================================
        static void GRobeArm(Transform ag, MythicSets.Pal p, float aw, float sx, int t, int v, int s, bool stars)
        {
            // Every variant shares the sleeve tube, cuff and back drape below. Only the shoulder
            // piece depends on v: fur-edged cloth for 0, layered plate for 1, and a two-tier cloth
            // cap for the rest.
            Color cloth = p.cloth, clothHi = ClothMid(p);
            _ = p.clothDk;
            Color tr = ArcTrim(p, t);
            MK tmat = ArcTrimK(t);
            if (v == 0)
            {
                // Arcane shoulder: a cloth cap, with fur on the front and back edges and a second
                // short run of fur on the outer side at sx·(aw/2 + 0.05).
                Q(ag, V(sx * 0.015f, 0f, 0f), V(aw + 0.11f, 0.12f, aw + 0.13f), cloth, MK.Cloth);
                Fur(ag, V(sx * 0.02f, 0.08f, aw * 0.5f + 0.02f), V(sx * 0.02f, 0.08f, -aw * 0.5f - 0.02f), 3, 0.11f, p, s, t == 3);
                Fur(ag, V(sx * (aw * 0.5f + 0.05f), 0.03f, 0.07f), V(sx * (aw * 0.5f + 0.05f), 0.03f, -0.07f), 2, 0.1f, p, s + 20, t == 3);
            }
            else if (v == 1)
            {
                // Training shoulder: a dark plate base and a lower plate tilted −sx·16°. The trim
                // copies that tilt so it stays on the plate edge.
                Q(ag, V(sx * 0.03f, 0.01f, 0f), V(aw + 0.16f, 0.13f, aw + 0.2f), p.plateDk, MK.Plate);
                Q(ag, V(sx * 0.07f, -0.08f, 0f), V(aw + 0.12f, 0.08f, aw + 0.22f), p.plate, MK.Plate, V(0, 0, -sx * 16f));
                Q(ag, V(sx * 0.075f, -0.118f, 0f), V(aw + 0.125f, 0.016f, aw + 0.23f), tr, tmat, V(0, 0, -sx * 16f));
                // Three diamond scales sit front to back at z −0.09, 0 and 0.09 on the outer edge.
                // From t 1 each gets a stud that turns hot from t 2.
                for (int k = 0; k < 3; k++)
                {
                    float y = (k - 1) * 0.09f;
                    Q(ag, V(sx * (aw * 0.5f + 0.10f), -0.13f, y), V(0.026f, 0.06f, 0.06f), p.plateDk, MK.Plate, V(45, 0, 0));
                    if (t >= 1) Q(ag, V(sx * (aw * 0.5f + 0.116f), -0.135f, y), V(0.012f, 0.026f, 0.026f), t >= 2 ? p.hot : p.claw, t >= 2 ? MK.Hot : MK.Claw, V(45, 0, 0));
                }
            }
            else
            {
                Q(ag, V(sx * 0.02f, 0.03f, 0f), V(aw + 0.12f, 0.1f, aw + 0.14f), cloth, MK.Cloth);
                Q(ag, V(sx * 0.05f, -0.04f, 0f), V(aw + 0.15f, 0.07f, aw + 0.17f), clothHi, MK.Cloth, V(0, 0, -sx * 12f));
                Q(ag, V(sx * 0.055f, -0.075f, 0f), V(aw + 0.155f, 0.016f, aw + 0.175f), tr, tmat, V(0, 0, -sx * 12f));
                // From t 2 the cloth shoulder gets a small trim knob and a hanging trimDk pendant
                // on its outer side.
                if (t >= 2)
                {
                    Q(ag, V(sx * (aw * 0.5f + 0.10f), -0.10f, 0f), V(0.03f, 0.03f, 0.03f), tr, tmat);
                    Q(ag, V(sx * (aw * 0.5f + 0.10f), -0.16f, 0f), V(0.035f, 0.09f, 0.035f), p.trimDk, MK.Trim);
                }
            }
            // tubo ate o pulso; a manga se alarga no antebraco
            Q(ag, V(0f, -0.27f, 0f), V(aw + 0.04f, 0.32f, aw + 0.06f), cloth, MK.Cloth);
            Q(ag, V(0f, -0.15f, 0f), V(aw + 0.075f, 0.1f, aw + 0.095f), clothHi, MK.Cloth);
            Q(ag, V(0f, -0.355f, 0f), V(aw + 0.065f, 0.03f, aw + 0.085f), tr, tmat);
            // The drape behind the sleeve is 0.30 long for v 2 and 0.22 otherwise.
            float sH = v == 2 ? 0.30f : 0.22f;
            Q(ag, V(0f, -0.43f, 0f), V(aw + 0.09f, 0.12f, aw + 0.11f), cloth, MK.Cloth);
            // The wide sleeve mouth is 0.15 wider than the arm and shifted 0.01 back, with its
            // trim right under it at −0.535.
            Q(ag, V(0f, -0.50f, -0.01f), V(aw + 0.15f, 0.07f, aw + 0.18f), clothHi, MK.Cloth);
            Q(ag, V(0f, -0.535f, -0.01f), V(aw + 0.155f, 0.024f, aw + 0.185f), tr, tmat);
            // The drape pivot sits 0.06 behind the back of the arm at y −0.46 and leans 10° about
            // X. The drape hangs sH down from it, lined in front and trimmed at the bottom.
            Transform sy = VoxelFactory.Pivot(ag, V(0f, -0.46f, -(aw * 0.5f + 0.06f)), "Caimento");
            sy.localRotation = Quaternion.Euler(10f, 0f, 0f);
            Q(sy, V(0f, -sH * 0.5f, 0f), V(aw + 0.12f, sH, 0.05f), cloth, MK.Cloth);
            Q(sy, V(0f, -sH * 0.5f, 0.03f), V(aw + 0.1f, sH * 0.94f, 0.012f), p.under, MK.Cloth);
            Q(sy, V(0f, -sH + 0.012f, -0.004f), V(aw + 0.125f, 0.026f, 0.056f), tr, tmat);
            // runas na borda frontal/lateral da manga
            if (t >= 2) Q(ag, V(0f, -0.43f, (aw + 0.11f) * 0.5f + 0.004f), V(aw * 0.8f, 0.012f, 0.008f), p.glow, MK.Glow);
            // At t 3 a glyph is placed on the outer face of the cuff at half its width, aw + 0.09,
            // plus 0.005, and turned to face outward.
            if (t >= 3) Glyph(ag, V(sx * ((aw + 0.09f) * 0.5f + 0.005f), -0.43f, 0f), V(0f, sx * 90f, 0f), 0.07f, s + 1, p.glow, MK.Glow);
            // estrelas na lateral da manga
            if (stars)
            {
                // The star pivot sits on the outer face of the upper tube and is turned sx·90° so
                // a flat pattern lies along it. The z argument to Stars is 0 because the pivot
                // already provides the offset.
                Transform zs = VoxelFactory.Pivot(ag, V(sx * ((aw + 0.04f) * 0.5f + 0.002f), -0.27f, 0f), "Estrelas");
                zs.localRotation = Quaternion.Euler(0f, sx * 90f, 0f);
                Stars(zs, Vector3.zero, aw * 0.8f, 0.24f, 0f, 3, s + 9, p);
            }
        }

        // ================================================================
        // CALCA DE TECIDO (arcano: leggings leves)
        // ================================================================
        static void GArcLegs(CharacterModel m, Item it)
        {
            MythicSets.Pal p = MythicKit.pal = GPal(it);
            int t = GT(it), v = ArcVar(it), s = GSeed(it);
            int look = ArcLook(it);
            // Same star rule as GRobe: t of at least 4 and look 4.
            bool stars = t >= 4 && look == 4; // estrelas so no visual runico
            float lw = m.female ? 0.22f : 0.26f;
            // Only v 1 gets the long coat panels at the hips. The other variants get only the
            // per-leg pieces from GArcLeg.
            bool coat = v == 1;
            float coatLen = m.female ? 0.56f : 0.70f;
            float hipD = m.female ? 0.38f : 0.42f;
            // hipZ puts the coat panels 0.02 beyond half the hip depth: 0.23 for hipD 0.42, and
            // 0.21 for 0.38.
            float hipZ = hipD * 0.5f + 0.02f;
            // variante casaco: faixa na cintura e paineis longos na frente e atras
            if (coat && m.hips != null)
            {
                Transform hg = Group(m.hips);
                Color tc = ArcTrim(p, t);
                MK tm = ArcTrimK(t);
                // The waist band uses coatLen + 0.02 as its width, so it is 0.72 wide for the male
                // model and 0.58 for the female.
                Q(hg, V(0f, -0.005f, 0f), V(coatLen + 0.020f, 0.07f, hipD + 0.02f), p.plateDk, MK.Plate);
                foreach (float sgn in Sd)
                {
                    // One panel goes in front and one behind, placed at sgn·hipZ and tilted
                    // sgn·−3°. Each is 0.66 long with trim at −0.65, and the trim depth offset
                    // follows sgn.
                    Transform fp = VoxelFactory.Pivot(hg, V(0f, 0.02f, sgn * hipZ), "SaiaCentro");
                    fp.localRotation = Quaternion.Euler(sgn * -3f, 0f, 0f);
                    Q(fp, V(0f, -0.33f, 0f), V(0.15f, 0.66f, 0.02f), p.cloth, MK.Cloth);
                    Q(fp, V(0f, -0.65f, sgn * 0.004f), V(0.155f, 0.03f, 0.024f), tc, tm);
                    // The glyph is added only on the panel at positive sgn, and only from t 2.
                    if (t >= 2 && sgn > 0) Glyph(fp, V(0f, -0.5f, 0.012f), Vector3.zero, 0.08f, s + 2, p.glow, MK.Glow);
                }
            }
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                if (leg == null) continue;
                float sgn = leg == m.legR ? 1f : -1f;
                // A missing leg is skipped. The right leg's seed is s + MythicBack and the left's
                // is s + 29.
                GArcLeg(Group(leg), p, lw, sgn, t, v, s + (sgn > 0 ? MythicBack : 29), stars);
            }
        }
    }
}
