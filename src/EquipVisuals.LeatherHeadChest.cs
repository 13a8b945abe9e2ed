/*
 * Builds leather-armour head and chest visuals as child pieces under a given transform. It picks
 * one of three shapes from LeaStyle and adds detail cumulatively as the tier value t passes 1, 2,
 * 3 and 4. Both methods resolve the item's palette and store it in the static MythicKit.pal before
 * drawing anything, so that field still holds this item's palette after the call. GLeaChest also
 * reaches the character's arm, hip and leg groups: it hands each arm to GLeaArm and each leg to
 * RobePanels with a seed offset per side, so one call dresses torso, arms, hips and legs wherever
 * those parts are non-null.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class EquipVisuals
    {
        /// <summary>
        /// Draws the head piece: a shared hood, mask band and side cheeks, then a style branch adds
        /// its own face and crown; st 2 is the narrower "half" variant, with hw 0.58 instead of
        /// 0.62.
        /// </summary>
        static void GLeaHead(Transform g, Item it)
        {
            // MythicKit.pal is assigned here, before any call to LMask, LFeather, Spike or Glyph,
            // so the static field equals this item's palette for the rest of the method.
            var p = MythicKit.pal = GPal(it);
            // t gates every "t >= n" check, so a higher tier keeps all lower-tier pieces and adds
            // more; sd seeds the Glyph calls, and a negative sd turns on the extra mask in the
            // cowl style.
            int t = GT(it), st = LeaStyle(it), sd = GSeed(it);
            Color clo = p.cloth, clm = ClothMid(p), clk = p.clothDk;
            Color trim = ArcTrim(p, t);
            MK tk = ArcTrimK(t);
            // half also swaps several other sizes and offsets below, for example hoff -0.275
            // against -0.29 and the top piece's second size value 0.11 against 0.13.
            bool half = st == 2;
            float hw = half ? 0.58f : 0.62f;
            float hoff = half ? -0.275f : -0.29f;
            Q(g, V(0, half ? 0.585f : 0.6f, -0.03f), V(hw, half ? 0.11f : 0.13f, half ? 0.56f : 0.6f), clo, MK.Cloth);
            Q(g, V(0, 0.33f, hoff), V(hw, 0.56f, half ? 0.07f : 0.1f), clo, MK.Cloth);
            // The side offset is s * (hw * 0.5 - 0.015), which is 0.295 for the full hood and
            // 0.275 when half, so these pieces follow the narrower width.
            foreach (float s in Sd) Q(g, V(s * (hw * 0.5f - 0.015f), 0.34f, -0.03f),
                V(0.06f, 0.52f, half ? 0.46f : 0.5f), clm, MK.Cloth);
            // Mask — the shared beaked/cuffed/flat statement.
            Q(g, V(0, half ? 0.548f : 0.565f, 0.262f), V(hw + 0.02f, 0.06f, 0.05f), clk, MK.Cloth);
            foreach (float s in Sd) Q(g, V(s * (hw * 0.5f - 0.01f), 0.33f, 0.215f), V(0.075f, 0.48f, 0.04f), clk, MK.Cloth);
            // From tier 1, thin trim lines edge the mask band and the cheeks, each with a slightly
            // larger third V value than the piece it edges (0.287 against 0.262, 0.237 against
            // 0.215).
            if (t >= 1)
            {
                Q(g, V(0, half ? 0.575f : 0.592f, 0.287f), V(hw - 0.02f, 0.014f, 0.008f), trim, tk);
                foreach (float s in Sd) Q(g, V(s * (hw * 0.5f - 0.01f), 0.33f, 0.237f), V(0.014f, 0.44f, 0.008f), trim, tk);
            }
            foreach (float s in Sd) Q(g, V(s * 0.13f, 0.30f, half ? -0.312f : -0.342f),
                V(0.045f, 0.42f, 0.012f), clk, MK.Cloth);
            if (st == 0)
            {
                // Cowl — pointed hood with a cinched tassel.
                var pnt = VoxelFactory.Pivot(g, V(0, 0.63f, -0.2f), "Ponta");
                // All three tassel segments and the tier-1 knot are children of pnt, so this one
                // -107 degree rotation about x tilts the whole stack together.
                pnt.localRotation = Quaternion.Euler(-107f, 0, 0);
                // Each step narrows the first size value by 0.065 (0.24, 0.175, 0.11), moves up
                // 0.09, tilts a further -8 degrees, and alternates clo and clm on even and odd i.
                for (int i = 0; i < 3; i++)
                    Q(pnt, V(0, 0.05f + i * 0.09f, -i * 0.012f),
                        V(0.24f - i * 0.065f, 0.11f, 0.09f - i * 0.02f), i % 2 == 0 ? clo : clm, MK.Cloth, V(-i * 8f, 0, 0));
                if (t >= 1) Q(pnt, V(0, 0.29f, -0.03f), V(0.05f, 0.05f, 0.05f), trim, tk, V(0, 0, 45));
                // Only a negative seed adds the lower mask and its edge line; below tier 1 that
                // line falls back to clothDk with MK.Under.
                if (sd < 0)
                {
                    LMask(g, clk, MK.Cloth);
                    Q(g, V(0, 0.252f, 0.276f), V(0.52f, 0.014f, 0.008f), t >= 1 ? trim : p.clothDk, t >= 1 ? tk : MK.Under);
                }
                if (t >= 1)
                {
                    // fBase lies 45% of the way from bladeDk to accent. The feather length grows
                    // 0.03 per tier, so t = 1 gives 0.35 and t = 4 gives 0.44, and fFork is true
                    // from tier 2.
                    Color fTip = p.bladeDk, fBase = Color.Lerp(p.bladeDk, p.accent, 0.45f);
                    bool fFork = t >= 2;
                    LFeather(g, V(-0.31f, 0.48f, -0.05f),
                        Quaternion.Euler(0, 0, 18f) * Quaternion.Euler(-35f, 0, 0) * Quaternion.Euler(0, -90f, 0),
                        0.32f + t * 0.03f, fTip, fBase, fFork, p);
                }
                if (t >= 2)
                {
                    Q(g, V(0, 0.565f, 0.292f), V(0.07f, 0.04f, 0.014f), p.trim, MK.Trim, V(0, 0, 30));
                    Q(g, V(0, 0.565f, 0.296f), V(0.07f, 0.04f, 0.014f), p.trim, MK.Trim, V(0, 0, -30));
                    Q(g, V(0, 0.565f, 0.304f), V(0.03f, 0.03f, 0.012f), p.hot, MK.Hot, V(0, 0, 45));
                }
                // Tier 3 adds three small pieces per side, each 0.12 lower than the last, angled s
                // * (25 + i * 10): 25, 35 and 45 degrees, mirrored by the sign of s.
                if (t >= 3)
                    foreach (float s in Sd)
                        for (int i = 0; i < 3; i++)
                            Q(g, V(s * (hw * 0.5f - 0.005f), 0.48f - i * 0.12f, 0.245f), V(0.012f, 0.06f, 0.03f), p.trim, MK.Trim, V(0, 0, s * (25 + i * 10)));
                if (t >= 4)
                {
                    // The ring hangs from an inner "giro" pivot at zero offset inside the placed
                    // "Folhas" pivot; the Spinner goes on the inner one, so the outer pivot's
                    // placement stays as set here.
                    var pivot = VoxelFactory.Pivot(VoxelFactory.Pivot(g, V(0, 0.72f, -0.03f), "Folhas"), Vector3.zero, "giro");
                    for (int i = 0; i < 8; i++)
                    {
                        // Each step is an eighth of a turn. i = 2 gives ang = pi/2, cos 0 and sin
                        // 1, so that piece sits at (0, 0, 0.36). (i & 1) lifts every odd piece by
                        // 0.03, and the y rotation 90 - ang in degrees + 30 gives 120 degrees at i
                        // = 0 and 30 at i = 2.
                        float ang = i / 8f * Mathf.PI * 2f;
                        Q(pivot, V(Mathf.Cos(ang) * 0.36f, (i & 1) * 0.03f, Mathf.Sin(ang) * 0.36f), V(0.035f, 0.012f, 0.07f), p.glow, MK.Glow,
                            V(0, 90f - ang * Mathf.Rad2Deg + 30f, 0));
                    }
                    var spin = pivot.gameObject.AddComponent<Spinner>();
                    spin.speed = V(0, 24f, 0); spin.bobAmount = 0.015f; spin.bobSpeed = 1.2f;
                }
            }
            else if (st == 1)
            {
                // Plated rim — face plate with horns around the head.
                LMask(g, p.plate, MK.Plate);
                foreach (float s in Sd) Q(g, V(s * 0.284f, 0.14f, 0.12f), V(0.012f, 0.2f, 0.06f), p.plateDk, MK.Plate);
                // x = (i - 2.5) * 0.058 centres the six pieces 0.058 apart: i = 0 gives -0.145 and
                // i = 5 gives 0.145.
                for (int i = 0; i < 6; i++)
                {
                    float y = 0.25f, x = (i - 2.5f) * 0.058f;
                    Q(g, V(x, y, 0.276f), V(0.03f, 0.04f, 0.012f), p.plateHi, MK.Plate);
                }
                // This strip uses under with MK.Under below tier 3 and switches to glow with
                // MK.Glow from tier 3.
                Q(g, V(0, 0.226f, 0.277f), V(0.4f, 0.012f, 0.006f), t >= 3 ? p.glow : p.under, t >= 3 ? MK.Glow : MK.Under);
                Q(g, V(0, 0.05f, 0.274f), V(0.22f, 0.04f, 0.012f), p.plateDk, MK.Plate);
                Q(g, V(0, 0.55f, 0.278f), V(0.5f, 0.05f, 0.04f), p.plate, MK.Plate);
                foreach (float s in Sd) Q(g, V(s * 0.12f, 0.53f, 0.296f), V(0.12f, 0.03f, 0.012f), p.plateDk, MK.Plate, V(0, 0, s * -12f));
                // Each of the four crown pieces is 0.015 lower, 0.13 further back and 0.008
                // narrower than the one before, alternating plate and plateHi.
                for (int i = 0; i < 4; i++)
                    Q(g, V(0, 0.675f - i * 0.015f, 0.16f - i * 0.13f), V(0.075f - i * 0.008f, 0.05f, 0.09f), i % 2 == 0 ? p.plate : p.plateHi, MK.Plate);
                // The spike length 0.16 + t * 0.04 grows with tier, from 0.20 at t = 1 to 0.32 at
                // t = 4; the -s * 38 z rotation mirrors the pair.
                if (t >= 1)
                    foreach (float s in Sd) Spike(g, V(s * 0.22f, 0.62f, 0.02f), V(-50f, 0, -s * 38f), 0.16f + t * 0.04f, 0.075f, p.plate, MK.Plate, 3, p.plateHi, MK.Plate);
                if (t >= 2) Glyph(g, V(0, 0.55f, 0.30f), Vector3.zero, 0.06f, sd + 5, p.glow, MK.Glow);
                if (t >= 4)
                {
                    var pivot = VoxelFactory.Pivot(VoxelFactory.Pivot(g, V(0, 0.42f, -0.40f), "Eclipse"), Vector3.zero, "giro");
                    for (int i = 0; i < ArcLegs0; i++)
                    {
                        // The angle step is a sixteenth of a turn, so i = 4 lands at pi/2. Each
                        // step places an under piece at radius 0.36 and a glow piece just outside
                        // it at 0.395, both turned about z by the angle plus 90 degrees.
                        float a = i / 16f * Mathf.PI * 2f;
                        Q(pivot, V(Mathf.Cos(a) * 0.36f, Mathf.Sin(a) * 0.36f, 0f), V(0.15f, 0.05f, 0.02f), p.under, MK.Cloth, V(0, 0, a * Mathf.Rad2Deg + 90f));
                        Q(pivot, V(Mathf.Cos(a) * 0.395f, Mathf.Sin(a) * 0.395f, 0.004f), V(0.15f, 0.012f, 0.014f), p.glow, MK.Glow, V(0, 0, a * Mathf.Rad2Deg + 90f));
                    }
                    // Only a z speed is set on this Spinner, whereas the cowl ring sets a y speed
                    // plus bob values.
                    pivot.gameObject.AddComponent<Spinner>().speed = V(0, 0, 14f);
                }
            }
            else
            {
                // Half-mask with two trailing tails.
                Q(g, V(0, 0.50f, 0.258f), V(0.52f, 0.05f, 0.03f), p.leather, MK.Under);
                // This single accent sits only at x = 0.14, off centre; it uses trim from tier 1
                // and trimDk below that.
                Q(g, V(0.14f, 0.50f, 0.276f), V(0.05f, 0.05f, 0.014f), t >= 1 ? p.trim : p.trimDk, MK.Trim);
                LMask(g, p.plateDk, MK.Plate);
                // x = (i - 1.5) * 0.10 gives -0.15, -0.05, 0.05 and 0.15, four studs centred on
                // zero.
                for (int i = 0; i < 4; i++) Q(g, V((i - 1.5f) * 0.10f, 0.20f, 0.276f), V(0.022f, 0.022f, 0.01f), trim, tk, V(0, 0, 45));
                if (t >= 3) Q(g, V(0, 0.13f, 0.275f), V(0.40f, 0.012f, 0.006f), p.glow, MK.Glow);
                foreach (float s in Sd)
                {
                    // Each tail has its own pivot, so the 28 degree x tilt and the s * 10 degree z
                    // splay turn its strip, end piece and tier-1 band together; the s > 0 tail
                    // uses clo and the other uses clm.
                    var tail = VoxelFactory.Pivot(g, V(s * 0.09f, 0.45f, -0.31f), "Cauda");
                    tail.localRotation = Quaternion.Euler(28f, 0, s * 10f);
                    Q(tail, V(0f, -0.20f, 0f), V(0.09f, 0.40f, 0.03f), s > 0 ? clo : clm, MK.Cloth);
                    Q(tail, V(0f, -0.42f, 0f), V(0.065f, 0.065f, 0.03f), clk, MK.Cloth, V(0, 0, 45f));
                    if (t >= 1) Q(tail, V(0f, -0.37f, -0.004f), V(0.092f, 0.014f, 0.034f), trim, tk);
                }
                if (t >= 2)
                {
                    // Tier 2 adds a rod and a hot gem at the same spot, on the positive x side
                    // (0.31) only.
                    Q(g, V(0.31f, 0.50f, 0f), V(0.02f, 0.22f, 0.025f), p.plateHi, MK.Plate, V(0, 0, -35f));
                    Q(g, V(0.31f, 0.50f, 0f), V(0.035f, 0.035f, 0.035f), p.hot, MK.Hot, V(45, 45, 0));
                }
                if (t >= 4)
                {
                    Q(g, V(-0.02f, 0.56f, 0.29f), V(0.02f, 0.08f, 0.012f), p.glow, MK.Glow, V(0, 0, 25f));
                    Q(g, V(0.02f, 0.56f, 0.293f), V(0.02f, 0.08f, 0.012f), p.glow, MK.Glow, V(0, 0, -25f));
                    Q(g, V(0, 0.60f, 0.296f), V(0.03f, 0.016f, 0.012f), p.hot, MK.Hot);
                }
            }
        }

        /// <summary>
        /// Draws the torso in one of three styles, then the arms, the hip belt and the leg pieces.
        /// fz and bz sit 0.006 beyond half of td on each side: td = 0.30 gives hd 0.15, fz 0.156
        /// and bz -0.156.
        /// </summary>
        static void GLeaChest(CharacterModel m, Transform g, Item it, float tw, float td)
        {
            var p = MythicKit.pal = GPal(it);
            int t = GT(it), st = LeaStyle(it), sd = GSeed(it);
            float hw = tw * 0.5f, hd = td * 0.5f;
            float fz = hd + 0.006f, bz = -fz;
            Color cl = p.cloth, cm = ClothMid(p), ck = p.clothDk;
            Color trim = ArcTrim(p, t);
            MK tk = ArcTrimK(t);
            // band is leather darkened 35% toward black; the style 0 and style 2 belts use it.
            Color band = Color.Lerp(p.leather, Color.black, 0.35f);
            // ---- core form, one per style.
            float au = m.female ? 0.16f : 0.21f, du = m.female ? 0.22f : 0.26f;
            // au and du (0.16 and 0.22 for female models, 0.21 and 0.26 otherwise) are not used by
            // the torso pieces; au goes to each GLeaArm call and du to RobePanels.
            if (st == 0)
            {
                Q(g, V(0, 0.31f, 0f), V(tw + 0.012f, 0.58f, td + 0.012f), cl, MK.Cloth);
                for (int i = 0; i < 4; i++)
                {
                    // Four rows drop 0.105 each (0.50, 0.395, 0.29, 0.185) and narrow by 3% of tw
                    // each (tw = 0.5 gives 0.45 down to 0.405). Each row sits 0.004 further
                    // forward, so later rows stack over earlier ones.
                    float y = 0.50f - i * 0.105f, ww = tw * (0.90f - i * 0.03f);
                    Q(g, V(0, y, fz + 0.012f + i * 0.004f), V(ww, 0.12f, 0.03f), i % 2 == 0 ? p.plate : p.plateHi, MK.Plate, V(-4f, 0, 0));
                    // Only the lowest row (i == 3) takes the trim colour and kind; the upper edges
                    // use plateDk with MK.Out.
                    if (t >= 1) Q(g, V(0, y - 0.058f, fz + 0.030f + i * 0.004f), V(ww - 0.01f, 0.014f, 0.008f), i == 3 ? trim : p.plateDk, i == 3 ? tk : MK.Out);
                }
                foreach (float s in Sd)
                {
                    Q(g, V(s * (hw + 0.012f), 0.33f, 0f), V(0.03f, 0.42f, td * 0.85f), p.plateDk, MK.Plate);
                    for (int i = 0; i < 3; i++) Q(g, V(s * (hw + 0.03f), 0.22f + i * 0.10f, 0f), V(0.008f, 0.012f, 0.1f), p.accentDk, MK.Cloth, V(0, s * 30f, 0));
                }
                // The two front Fur runs leave a gap between x = -0.12 and 0.12, while the back
                // run spans nearly the full width and passes 5 where the front runs pass 3; each
                // run gets its own seed (sd, sd + 50, sd + 90).
                Fur(g, V(-hw + 0.05f, 0.60f, fz - 0.04f), V(-0.12f, 0.62f, fz - 0.02f), 3, 0.11f, p, sd, false);
                Fur(g, V(0.12f, 0.62f, fz - 0.02f), V(hw - 0.05f, 0.60f, fz - 0.04f), 3, 0.11f, p, sd + 50, false);
                Fur(g, V(-hw + 0.06f, 0.62f, bz + 0.05f), V(hw - 0.06f, 0.62f, bz + 0.05f), 5, 0.12f, p, sd + 90, false);
                Q(g, V(0, 0.33f, fz + 0.042f), V(0.065f, 0.80f, 0.02f), p.leather, MK.Under, V(0, 0, -38f));
                Q(g, V(0, 0.33f, bz - 0.024f), V(0.065f, 0.80f, 0.02f), p.leather, MK.Under, V(0, 0, 38f));
                // The two studs follow the -38 degree line of the front strap. With ba = 38
                // degrees, sin is about 0.616 and cos about 0.788, so k = 0.14 gives about (0.086,
                // 0.440) and k = -0.14 gives (-0.086, 0.220).
                float ba = 38f * Mathf.Deg2Rad;
                foreach (float k in new[] { -0.14f, 0.14f })
                    Q(g, V(Mathf.Sin(ba) * k, 0.33f + Mathf.Cos(ba) * k, fz + 0.056f),
                        V(0.07f, 0.04f, 0.012f), trim, tk, V(0, 0, -38f));
                if (t >= 2)
                {
                    Q(g, V(0, 0.33f, fz + 0.062f), V(0.07f, 0.07f, 0.014f), p.trim, MK.Trim, V(0, 0, 45));
                    Q(g, V(0, 0.33f, fz + 0.072f), V(0.036f, 0.036f, 0.012f), p.hot, MK.Hot, V(0, 0, 45));
                }
                if (t >= 3)
                    foreach (float x in new[] { -0.22f, 0f, 0.22f })
                        Q(g, V(x, 0.50f, fz + 0.032f), V(0.03f, 0.05f, 0.008f), p.trim, MK.Trim, V(0, 0, 35));
                if (t >= 4)
                    foreach (float s in Sd)
                        Q(g, V(s * 0.20f, 0.30f, fz + 0.034f), V(0.012f, 0.32f, 0.006f), p.glow, MK.Glow, V(0, 0, s * 12));
                // The belt is tw + 0.045 by td + 0.045, larger than the 0.012 margin of the torso
                // piece, so it wraps outside it.
                Q(g, V(0, 0.07f, 0f), V(tw + 0.045f, 0.065f, td + 0.045f), band, MK.Under);
                Q(g, V(0, 0.07f, fz + 0.030f), V(0.075f, 0.065f, 0.02f), t >= 1 ? p.trim : p.trimDk, MK.Trim);
                Q(g, V(hw - 0.08f, 0.01f, fz - 0.02f), V(0.11f, 0.10f, 0.07f), p.leather, MK.Under);
                Q(g, V(hw - 0.08f, 0.055f, fz + 0.016f), V(0.11f, 0.03f, 0.02f), band, MK.Under);
                Q(g, V(-hw + 0.06f, -0.04f, fz - 0.04f), V(0.05f, 0.20f, 0.05f), p.leather, MK.Under, V(0, 0, 12));
                Q(g, V(-hw + 0.04f, 0.09f, fz - 0.04f), V(0.035f, 0.08f, 0.035f), p.trimDk, MK.Trim, V(0, 0, 12));
                Q(g, V(-hw + 0.03f, 0.135f, fz - 0.04f), V(0.05f, 0.025f, 0.05f), trim, tk, V(0, 0, 12));
                // Framed heraldic plate on the back.
                var emb = Framed(g, V(0, 0.36f, bz - 0.004f), V(0, 180f, 0f), V(tw * 0.55f, 0.30f, 0.016f), p.plate, MK.Plate, p.plateDk, 0.014f);
                // The glyph offset passes FrontZ the same 0.016 depth that was given to Framed,
                // plus 0.004, so it stays tied to the plate's thickness.
                if (t >= 2) Glyph(emb, V(0, 0, MythicKit.FrontZ(0.016f) + 0.004f), Vector3.zero, 0.10f, sd + 7, p.glow, MK.Glow);
            }
            else if (st == 1)
            {
                Q(g, V(0, 0.31f, 0f), V(tw + 0.012f, 0.58f, td + 0.012f), p.under, MK.Cloth);
                foreach (float s in Sd)
                {
                    // In each crossed pair, the s > 0 strap is pushed 0.003 further out (forward
                    // on the front, backward on the back), so the two crossing pieces do not share
                    // a depth.
                    Q(g, V(0, 0.33f, fz + 0.008f + (s > 0 ? 0.003f : 0)), V(0.05f, 0.76f, 0.012f), p.leather, MK.Under, V(0, 0, s * 36f));
                    Q(g, V(0, 0.33f, bz - 0.008f - (s > 0 ? 0.003f : 0)), V(0.05f, 0.76f, 0.012f), p.leather, MK.Under, V(0, 0, s * 36f));
                }
                Q(g, V(0, 0.36f, fz + 0.024f), V(0.06f, 0.38f, 0.03f), p.plate, MK.Plate);
                for (int i = 0; i < 4; i++)
                    foreach (float s in Sd)
                    {
                        // Ribs step down 0.08 per row, alternate their depth by 0.003 through (i &
                        // 1), and tilt more with each row: s * (-14 - i * 5) gives -14 degrees at
                        // i = 0 and -29 at i = 3 on the s > 0 side.
                        var rib = VoxelFactory.Pivot(g, V(s * 0.03f, 0.50f - i * 0.08f, fz + 0.026f + (i & 1) * 0.003f), "Costela");
                        rib.localRotation = Quaternion.Euler(0f, 0f, s * (-14f - i * 5f));
                        Q(rib, V(s * 0.10f, 0, 0), V(0.20f - i * 0.015f, 0.036f, 0.03f), i % 2 == 0 ? p.plate : p.plateHi, MK.Plate);
                        Q(rib, V(s * 0.21f, -0.016f, -0.012f), V(0.05f, 0.036f, 0.03f), p.plateDk, MK.Plate, V(0, 0, s * -25));
                    }
                foreach (float s in Sd) Q(g, V(s * 0.16f, 0.575f, fz + 0.012f), V(0.24f, 0.036f, 0.03f), p.plateHi, MK.Plate, V(0, 0, s * 8));
                // Six back segments step down 0.085, from 0.55 to 0.125, alternating plate and
                // plateHi, each flanked by a mirrored pair of small pieces.
                for (int i = 0; i < 6; i++)
                {
                    Q(g, V(0, 0.55f - i * 0.085f, bz - 0.022f), V(0.075f, 0.05f, 0.04f), i % 2 == 0 ? p.plate : p.plateHi, MK.Plate);
                    foreach (float s in Sd) Q(g, V(s * 0.06f, 0.55f - i * 0.085f, bz - 0.016f), V(0.05f, 0.022f, 0.026f), p.plateDk, MK.Plate, V(0, 0, s * -15));
                }
                if (t >= 2) Glyph(g, V(0, 0.26f, fz + 0.042f), Vector3.zero, 0.07f, sd + 3, p.glow, MK.Glow);
                if (t >= 3) foreach (float s in Sd) Q(g, V(s * 0.10f, 0.33f, fz + 0.043f), V(0.012f, 0.24f, 0.006f), p.glow, MK.Glow);
                // fTip (bladeDk) colours the collar, both side pieces (darkened 20%) and the Ponta
                // tail, so this style's cloth accents share one dark tone.
                Color fTip = p.bladeDk;
                Q(g, V(0, 0.635f, 0.11f), V(0.42f, 0.10f, 0.1f), fTip, MK.Cloth);
                Q(g, V(0, 0.635f, -0.13f), V(0.42f, 0.10f, 0.1f), fTip, MK.Cloth);
                foreach (float s in Sd) Q(g, V(s * 0.20f, 0.635f, -0.01f), V(0.08f, 0.10f, 0.3f), Color.Lerp(fTip, Color.black, 0.2f), MK.Cloth);
                // The tail pivot sits off centre at x = 0.13. Its three fringe pieces at x -0.033,
                // 0 and 0.033 drop the middle one a further 0.02 through (i & 1).
                var tail = VoxelFactory.Pivot(g, V(0.13f, 0.60f, fz + 0.05f), "Ponta");
                tail.localRotation = Quaternion.Euler(-4f, 0f, 8f);
                Q(tail, V(0f, -0.20f, 0f), V(0.10f, 0.40f, 0.024f), fTip, MK.Cloth);
                for (int i = 0; i < 3; i++) Q(tail, V(-0.033f + i * 0.033f, -0.42f - (i & 1) * 0.02f, 0), V(0.026f, 0.06f, 0.022f), fTip, MK.Cloth);
                if (t >= 1) Q(tail, V(0f, -0.36f, 0.004f), V(0.102f, 0.016f, 0.026f), trim, tk);
                Q(g, V(0, 0.07f, 0f), V(tw + 0.045f, 0.065f, td + 0.045f), p.leather, MK.Under);
                Q(g, V(0, 0.075f, fz + 0.032f), V(0.09f, 0.085f, 0.03f), p.plate, MK.Plate);
                // The pair beside the buckle takes glow from tier 3 and under below that.
                foreach (float s in Sd) Q(g, V(s * 0.02f, 0.085f, fz + 0.048f), V(0.024f, 0.022f, 0.006f), t >= 3 ? p.glow : p.under, t >= 3 ? MK.Glow : MK.Under);
            }
            else
            {
                Q(g, V(0, 0.31f, 0f), V(tw + 0.012f, 0.58f, td + 0.012f), p.plate, MK.Plate);
                Q(g, V(0, 0.46f, fz + 0.004f), V(0.15f, 0.24f, 0.012f), p.accent, MK.Cloth);
                foreach (float s in Sd)
                {
                    // Each lapel pivot turns s * -16 degrees about z and its flap is offset s *
                    // 0.07, so the two flaps mirror each other.
                    var lap = VoxelFactory.Pivot(g, V(s * 0.10f, 0.60f, fz + 0.012f + (s > 0 ? 0.003f : 0)), "Lapela");
                    lap.localRotation = Quaternion.Euler(0f, 0f, s * -16f);
                    Q(lap, V(s * 0.07f, -0.16f, 0), V(0.14f, 0.32f, 0.022f), p.plateHi, MK.Plate);
                }
                Q(g, V(0, 0.68f, -0.24f), V(0.5f, 0.18f, 0.05f), p.plateDk, MK.Plate, V(-14f, 0, 0));
                foreach (float s in Sd) Q(g, V(s * 0.27f, 0.66f, -0.12f), V(0.05f, 0.14f, 0.22f), p.plateDk, MK.Plate, V(0, s * -16, s * -8));
                foreach (float s in Sd)
                {
                    Q(g, V(0, 0.32f, fz + 0.03f + (s > 0 ? 0.004f : 0)), V(0.055f, 0.7f, 0.016f), p.leather, MK.Under, V(0, 0, s * 34f));
                    // i runs from -2 to 2 but skips 0, because the larger centre stud is added
                    // after this loop. With along = i * 0.11, s = 1 and i = 1, sin 34 ≈ 0.559 and
                    // cos 34 ≈ 0.829 put the stud at about (-0.061, 0.411).
                    for (int i = -2; i <= 2; i++)
                    {
                        if (i == 0) continue;
                        float along = i * 0.11f, ang = s * 34f * Mathf.Deg2Rad;
                        Q(g, V(-Mathf.Sin(ang) * along, 0.32f + Mathf.Cos(ang) * along, fz + 0.044f), V(0.02f, 0.02f, 0.01f), trim, tk, V(0, 0, 45));
                    }
                }
                Q(g, V(0, 0.32f, fz + 0.05f), V(0.07f, 0.07f, 0.014f), trim, tk, V(0, 0, 45));
                if (t >= 2) Q(g, V(0, 0.32f, fz + 0.06f), V(0.034f, 0.034f, 0.012f), p.hot, MK.Hot, V(0, 0, 45));
                if (t >= 3) foreach (float s in Sd) Q(g, V(s * 0.27f, 0.32f, fz + 0.012f), V(0.01f, 0.30f, 0.006f), p.glow, MK.Glow);
                // Two stacked belts: by is 0.10, then 0.025. The second belt is 0.01 larger, uses
                // band instead of leather and is turned 5 degrees, and its buckle moves from x
                // 0.08 to -0.10.
                for (int tl = 0; tl < 2; tl++)
                {
                    float by = 0.10f - tl * 0.075f;
                    Q(g, V(0, by, 0), V(tw + 0.045f + tl * 0.01f, 0.05f, td + 0.045f + tl * 0.01f), tl == 0 ? p.leather : band, MK.Under, V(0, 0, tl == 1 ? 5f : 0));
                    Q(g, V(tl == 0 ? 0.08f : -0.10f, by, fz + 0.03f + tl * 0.006f), V(0.05f, 0.05f, 0.016f), trim, tk);
                }
                Q(g, V(hw - 0.05f, 0f, fz - 0.02f), V(0.09f, 0.09f, 0.06f), band, MK.Under);
                var emb = Framed(g, V(0, 0.36f, bz - 0.004f), V(0, 180f, 0f), V(tw * 0.5f, 0.26f, 0.014f), p.plateHi, MK.Plate, p.plateDk, 0.012f);
                // Same FrontZ rule as the style 0 back plate, here with the 0.014 depth passed to
                // Framed.
                if (t >= 2) Glyph(emb, V(0, 0, MythicKit.FrontZ(0.014f) + 0.004f), Vector3.zero, 0.09f, sd + 9, p.glow, MK.Glow);
            }
            // ---- shared arms.
            foreach (var arm in new[] { m.armL, m.armR })
            {
                // A missing arm is skipped, and any arm other than m.armR gets dir -1; the seed
                // offset is 300 for the right side and 600 for the left.
                if (arm == null) continue;
                float dir = arm == m.armR ? 1f : -1f;
                GLeaArm(Group(arm), p, au, dir, t, st, sd + (dir > 0 ? 300 : 600));
            }
            // Hip belt.
            if (m.hips == null) return;
            var beltG = Group(m.hips);
            // sk is half of td plus 0.02, so td = 0.30 gives 0.17 and the Tanga pivots sit at s *
            // 0.182.
            float sk = td * 0.5f + 0.02f;
            // Style 1 uses the same under tone here as for its torso base; the other styles use
            // clothDk.
            Q(beltG, V(0, 0, 0), V(tw + 0.03f, 0.08f, td + 0.03f), st == 1 ? p.under : ck, MK.Cloth);
            if (st == 1)
            {
                foreach (float s in Sd)
                {
                    var tanga = VoxelFactory.Pivot(beltG, V(0f, 0.02f, s * (sk + 0.012f)), "Tanga");
                    tanga.localRotation = Quaternion.Euler(s * -3f, 0, 0);
                    Q(tanga, V(0f, -0.20f, 0f), V(0.15f, 0.40f, 0.020f), p.bladeDk, MK.Cloth);
                    Q(tanga, V(0f, -0.41f, 0f), V(0.080f, 0.080f, 0.020f), p.bladeDk, MK.Cloth, V(0, 0, 45f));
                    Q(tanga, V(0f, -0.06f, s * 0.014f), V(0.080f, 0.080f, 0.012f), p.plate, MK.Plate, V(0, 0, 45f));
                    if (t >= 1) Q(tanga, V(0f, -0.37f, s * 0.004f), V(0.152f, 0.016f, 0.024f), trim, tk);
                }
            }
            else
            {
                // Styles 0 and 2 hang RobePanels from each leg instead of the style 1 flaps. Style
                // 0 passes 0.26 with cl and cm, style 2 passes 0.20 with plateDk and plate, and
                // each side gets seed offset 7 or 3.
                foreach (var leg in new[] { m.legL, m.legR })
                {
                    if (leg == null) continue;
                    float dir = leg == m.legR ? 1f : -1f;
                    RobePanels(Group(leg), p, t, dir, du, st == 0 ? 0.26f : 0.20f,
                        sd + (dir > 0 ? 7 : 3), 0.045f, st == 0 ? cl : p.plateDk, st == 0 ? cm : p.plate,
                        false);
                }
            }
        }

    }
}
