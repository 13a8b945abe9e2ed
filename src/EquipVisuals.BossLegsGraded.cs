/*
 * Builds boss-set leg and back armor under a character model's transforms, attaches an aura when
 * enough boss pieces share a set, lays tinted under-suit lining cubes, and answers classification
 * questions for graded armor items. BossLegs and BossBack derive one index from the item and use
 * it twice: to pick a palette, which is also stored in MythicKit.pal, and to pick a build branch.
 * Every part is placed relative to a group or pivot transform. MainColorOf and MatColor find a
 * piece's dominant color, which the UnderSuit methods shade into lining tones. The predicates
 * combine GradedArmor, rarity, set and the visual index, and each one screens out mythic and boss
 * items.
 */
using System.Collections.Generic;
using UnityEngine;
using SelvaNex;

namespace SelvaNex
{
    public static partial class EquipVisuals
    {
        /// <summary>
        /// Rebuilds the boss leg armor on each existing leg, with one branch per boss index and
        /// default for anything else. All sizes scale from the leg thickness bc, and side-mounted
        /// parts mirror through sd.
        /// </summary>
        static void BossLegs(CharacterModel m, Item it)
        {
            int fi = BossIdx(it);
            // The palette is assigned to the shared MythicKit.pal before any part is built, so it
            // is already set while the builder calls below run.
            var p = MythicKit.pal = BossPal(fi);
            // Base leg thickness, 0.22 for female models and 0.26 otherwise. UnderSuitLegs uses
            // the same values, so lining and armor share one size.
            var bc = m.female ? 0.22f : 0.26f;
            foreach (var leg in new[] { m.legL, m.legR })
            {
                // A missing leg is skipped rather than aborting, so a model with one leg still
                // gets armor on it.
                if (leg == null) continue;
                // Mirror sign: +1 for the right leg and -1 for the left. Multiplying an x offset
                // by it puts side parts on each leg's own side.
                float sd = leg == m.legR ? 1f : -1f;
                var g = Group(leg);
                // Half the thickness gives the front face depth. For a male leg, bc = 0.26 and bh
                // = 0.13, so a part at bh + 0.05 sits at z 0.18, just proud of the surface.
                float bh = bc * 0.5f;
                switch (fi)
                {
                    case 0:
                        Q(g, V(0f, -0.30f, 0), V(bc + 0.02f, 0.58f, bc + 0.04f), p.under, MK.Under);
                        // Three pieces at x = (k-1)*bc*0.30, rolled -8, 0 and +8 degrees. The
                        // middle one is pushed 0.006 further forward so it overlaps its neighbours
                        // cleanly. k = 0 and 2 take plate, k = 1 takes plateHi.
                        for (int k = 0; k < 3; k++)
                            Feather(g, V((k - 1) * bc * 0.30f, 0, bh + 0.03f + (k == 1 ? 0.006f : 0f)),
                                V(-4f, 0, (k - 1) * 8f), 0.28f, bc * 0.36f,
                                (k & 1) == 0 ? p.plate : p.plateHi, p.accent, MK.Plate);
                        Framed(g, V(0f, -0.34f, bh + 0.05f), Vector3.zero, V(bc * 0.70f, 0.11f, 0.05f),
                            p.plate, MK.Plate, p.trim, 0.012f);
                        Spike(g, V(0f, -0.31f, bh + 0.08f), V(70f, 0, 0), 0.12f, 0.06f, p.trim, MK.Trim, 2, null, MK.Trim);
                        Q(g, V(0f, -0.48f, bh + 0.035f), V(bc + 0.03f, 0.16f, 0.05f), p.plate, MK.Plate);
                        Q(g, V(0f, -0.48f, bh + 0.065f), V(0.03f, 0.15f, 0.03f), p.trim, MK.Trim);
                        Q(g, V(0f, -0.67f, 0.04f), V(bc + 0.08f, 0.20f, bc + 0.12f), p.plate, MK.Plate);
                        // Three pieces at x = k*bc*0.32, each yawed k*14 degrees (-14, 0, 14), so
                        // they fan outward from the centre.
                        for (int k = -1; k <= 1; k++)
                            Q(g, V(k * bc * 0.32f, -0.76f, bc * 0.5f + 0.15f), V(0.035f, 0.035f, 0.14f),
                                p.claw, MK.Blade, V(18f, k * 14f, 0f));
                        // The single rear piece is tilted -20 degrees, the opposite way to the
                        // front ones.
                        Q(g, V(0f, -0.72f, -0.16f), V(0.035f, 0.035f, 0.12f), p.claw, MK.Blade, V(-20f, 0, 0));
                        // Each branch ends with a bottom piece near y -0.79, the lowest part of
                        // the leg.
                        Q(g, V(0f, -0.79f, 0.06f), V(bc + 0.08f, 0.04f, bc + 0.18f), p.under, MK.Under);
                        break;
                    case 1:
                        Q(g, V(0f, -0.30f, 0), V(bc + 0.03f, 0.58f, bc + 0.05f), p.plate, MK.Plate);
                        // Three thin bands stepping down 0.07 each: y -0.08, -0.15 and -0.22.
                        for (int k = 0; k < 3; k++)
                            Q(g, V(0f, -0.08f - k * 0.07f, 0), V(bc + 0.05f, 0.014f, bc + 0.07f), p.under, MK.Under);
                        Q(g, V(0f, -0.34f, bh + 0.035f), V(bc * 0.70f, 0.10f, 0.04f), p.plateHi, MK.Plate);
                        Q(g, V(0f, -0.34f, bh + 0.057f), V(0.03f, 0.03f, 0.01f), p.trim, MK.Trim, V(0, 0, 45f));
                        // These three side parts take their x from sd, so the left leg gets them
                        // at negative x.
                        Q(g, V(sd * (bc * 0.5f + 0.017f), -0.20f, 0), V(0.008f, 0.34f, 0.012f), p.plateDk, MK.Plate);
                        Q(g, V(sd * (bc * 0.5f + 0.030f), -0.18f, 0.02f), V(0.04f, 0.12f, 0.08f), p.leather, MK.Under);
                        Q(g, V(sd * (bc * 0.5f + 0.052f), -0.14f, 0.02f), V(0.01f, 0.04f, 0.085f), p.plateHi, MK.Plate);
                        Q(g, V(0f, -0.62f, 0.03f), V(bc + 0.07f, 0.30f, bc + 0.10f), p.leather, MK.Under);
                        // Three stripes at y -0.56, -0.63 and -0.70, with the roll alternating +18
                        // and -18 degrees by k's parity.
                        for (int k = 0; k < 3; k++)
                            Q(g, V(0f, -0.56f - k * 0.07f, bc * 0.5f + 0.085f), V(bc * 0.6f, 0.012f, 0.006f),
                                p.trimDk, MK.Trim, V(0, 0, (k & 1) == 0 ? 18f : -18f));
                        Q(g, V(0f, -0.74f, bc * 0.5f + 0.10f), V(bc + 0.03f, 0.08f, 0.06f), p.plateHi, MK.Plate);
                        Q(g, V(0f, -0.49f, 0.03f), V(bc + 0.09f, 0.02f, bc + 0.12f), p.trimDk, MK.Trim);
                        for (int k = 0; k < 4; k++)
                        {
                            // The angles are 45, 135, 225 and 315 degrees. Sin gives x and cos
                            // gives z on a ring of radius bc*0.55. For k = 0 and bc = 0.26, x ≈
                            // 0.101 and z ≈ 0.131 after the 0.03 forward shift.
                            float ang = k * 90f + 45f;
                            Feather(g, V(Mathf.Sin(ang * Mathf.Deg2Rad) * bc * 0.55f, -0.46f,
                                0.03f + Mathf.Cos(ang * Mathf.Deg2Rad) * bc * 0.55f), V(160f, ang, 0f),
                                0.14f, 0.06f, p.cloth, p.accent, MK.Cloth);
                        }
                        Q(g, V(0f, -0.79f, 0.06f), V(bc + 0.07f, 0.04f, bc + 0.18f), p.under, MK.Under);
                        break;
                    case 2:
                        Q(g, V(0f, -0.24f, 0), V(bc + 0.02f, 0.46f, bc + 0.04f), p.clothDk, MK.Cloth);
                        Q(g, V(0f, -0.60f, 0.03f), V(bc + 0.07f, 0.38f, bc + 0.10f), p.plate, MK.Plate);
                        Q(g, V(0f, -0.41f, 0.03f), V(bc + 0.10f, 0.05f, bc + 0.13f), p.plateHi, MK.Plate);
                        // Three rows at y -0.50, -0.59 and -0.68. Each row pairs a band with a
                        // small trim stud on the sd side.
                        for (int k = 0; k < 3; k++)
                        {
                            Q(g, V(0f, -0.50f - k * 0.09f, 0.03f), V(bc + 0.09f, 0.02f, bc + 0.12f), p.leather, MK.Under);
                            Q(g, V(sd * (bc * 0.5f + 0.05f), -0.50f - k * 0.09f, 0.03f), V(0.02f, 0.035f, 0.035f), p.trim, MK.Trim);
                        }
                        Q(g, V(0f, -0.75f, bc * 0.5f + 0.10f), V(bc + 0.04f, 0.08f, 0.08f), p.plateHi, MK.Plate);
                        Q(g, V(0f, -0.79f, 0.06f), V(bc + 0.08f, 0.04f, bc + 0.20f), p.under, MK.Under);
                        break;
                    case 3:
                        Q(g, V(0f, -0.30f, 0), V(bc + 0.03f, 0.58f, bc + 0.05f), p.clothDk, MK.Cloth);
                        // A 3x3 grid whose colour follows the parity of r + c. In `r + c & 1`, +
                        // binds tighter than &, so this is (r+c)&1 and gives a checkerboard.
                        for (int r = 0; r < 3; r++)
                            for (int c = 0; c < 3; c++)
                                Q(g, V((c - 1) * bc * 0.32f, -0.04f - r * 0.07f, bh + 0.035f),
                                    V(bc * 0.30f, 0.06f, 0.025f), (r + c & 1) == 0 ? p.plate : p.plateHi, MK.Plate);
                        Q(g, V(0f, -0.02f, bh + 0.045f), V(bc + 0.02f, 0.02f, 0.02f), p.trim, MK.Trim);
                        Q(g, V(0f, -0.34f, bh + 0.050f), V(bc * 0.60f, 0.10f, 0.05f), p.plateHi, MK.Plate);
                        Q(g, V(0f, -0.34f, bh + 0.077f), V(0.05f, 0.05f, 0.01f), p.trim, MK.Trim, V(0, 0, 45f));
                        // Three pieces at x = k*bc*0.3, yawed -18, 0 and +18 degrees.
                        for (int k = -1; k <= 1; k++)
                            Q(g, V(k * bc * 0.3f, -0.52f, bh + 0.03f), V(bc * 0.26f, 0.24f, 0.035f),
                                p.plate, MK.Plate, V(0, k * 18f, 0));
                        Q(g, V(0f, -0.41f, bh + 0.05f), V(bc + 0.04f, 0.016f, 0.02f), p.trim, MK.Trim);
                        Q(g, V(0f, -0.64f, bh + 0.05f), V(bc + 0.04f, 0.016f, 0.02f), p.cloth, MK.Cloth);
                        Q(g, V(0f, -0.72f, 0.03f), V(bc + 0.05f, 0.14f, bc + 0.08f), p.under, MK.Under);
                        Q(g, V(0f, -0.79f, 0.06f), V(bc + 0.08f, 0.035f, bc + 0.20f), p.accentDk, MK.Plate);
                        break;
                    default:
                        // The base shifts 0.02 toward the leg's own side and is 0.13 wider than
                        // bc.
                        Q(g, V(sd * 0.02f, -0.28f, 0), V(bc + 0.13f, 0.56f, bc + 0.15f), p.cloth, MK.Cloth);
                        // Three strips on the front face of the wider base. z = (bc+0.15)*0.5 +
                        // 0.004 keeps them just in front of it.
                        for (int k = -1; k <= 1; k++)
                            Q(g, V(k * (bc + 0.10f) * 0.3f, -0.28f, (bc + 0.15f) * 0.5f + 0.004f),
                                V(0.012f, 0.54f, 0.008f), p.clothDk, MK.Cloth);
                        Q(g, V(0f, -0.60f, 0.02f), V(bc + 0.05f, 0.20f, bc + 0.07f), p.plate, MK.Plate);
                        // Three bands 0.065 apart, rolled -8, 0 and +8 degrees.
                        for (int k = 0; k < 3; k++)
                            Q(g, V(0f, -0.53f - k * 0.065f, 0.02f), V(bc + 0.07f, 0.012f, bc + 0.09f),
                                p.leather, MK.Under, V(0, 0, (k - 1) * 8f));
                        Q(g, V(0f, -0.74f, 0.04f), V(bc + 0.03f, 0.10f, bc + 0.08f), p.under, MK.Under);
                        Q(g, V(0f, -0.79f, 0.06f), V(bc + 0.08f, 0.035f, bc + 0.2f), p.accent, MK.Plate);
                        Q(g, V(0f, -0.76f, bc * 0.5f + 0.10f), V(0.03f, 0.03f, 0.06f), p.accentDk, MK.Cloth);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the boss back piece under g. back is the depth of the back surface, and parts are
        /// offset from it. Branches with a moving part build it under a named pivot and add
        /// CapeCloth to that pivot last.
        /// </summary>
        static void BossBack(CharacterModel m, Transform g, Item it, float back)
        {
            int fi = BossIdx(it);
            var p = MythicKit.pal = BossPal(fi);
            switch (fi)
            {
                case 0:
                    Q(g, V(0f, 0.6f, back + 0.01f), V(0.74f, 0.10f, 0.14f), p.plate, MK.Plate);
                    Q(g, V(0f, 0.655f, back - 0.02f), V(0.60f, 0.025f, 0.08f), p.trim, MK.Trim);
                    foreach (float sd in Sd)
                    {
                        // The glow marker sits 0.018 further out than its trim diamond, so it
                        // stays visible on top.
                        Q(g, V(sd * 0.27f, 0.6f, back - 0.06f - 0.012f), V(0.09f, 0.09f, 0.03f), p.trim, MK.Trim, V(0, 0, 45f));
                        Q(g, V(sd * 0.27f, 0.6f, back - 0.06f - 0.03f), V(0.045f, 0.045f, 0.02f), p.glow, MK.Hot, V(0, 0, 45f));
                    }
                    // The cape parts are parented to this pivot, so the 8-degree tilt and the
                    // CapeCloth component act on the whole cape.
                    var capeL = VoxelFactory.Pivot(g, V(0f, 0.56f, back - 0.06f), "cape");
                    capeL.localRotation = Quaternion.Euler(8f, 0, 0);
                    Q(capeL, V(0f, -0.40f, 0.01f), V(0.62f, 0.80f, 0.03f), p.clothDk, MK.Cloth);
                    // Six feather rows of six or seven columns, starting 0.66 wide and stepping
                    // 0.15 down per row.
                    FeatherCape(capeL, p, 6, 6, 0.66f, 0.15f);
                    capeL.gameObject.AddComponent<CapeCloth>();
                    break;
                case 1:
                    var mant = VoxelFactory.Pivot(g, V(0f, 0.6f, back - 0.03f), "cape");
                    mant.localRotation = Quaternion.Euler(6f, 0, 0);
                    Q(mant, V(0f, -0.24f, 0.01f), V(0.58f, 0.48f, 0.03f), p.clothDk, MK.Cloth);
                    Q(mant, V(0f, 0.02f, 0f), V(0.66f, 0.07f, 0.08f), p.plate, MK.Plate);
                    foreach (float sd in Sd) Q(mant, V(sd * 0.24f, 0.02f, -0.045f), V(0.05f, 0.05f, 0.02f), p.trim, MK.Trim, V(0, 0, 45f));
                    // A shorter feather cape than branch 0: four rows, starting 0.60 wide, 0.13
                    // step.
                    FeatherCape(mant, p, 4, 6, 0.60f, 0.13f);
                    foreach (float sd in Sd)
                    {   // penas longas sobre o manto
                        Feather(mant, V(sd * 0.12f, -0.30f, -0.06f), V(0, 0, sd * 6f), 0.66f, 0.10f, p.cloth, p.accent, MK.Cloth);
                        Feather(mant, V(sd * 0.22f, -0.32f, -0.06f), V(0, 0, sd * 12f), 0.50f, 0.09f, p.clothDk, p.accent, MK.Cloth);
                    }
                    mant.gameObject.AddComponent<CapeCloth>();
                    break;
                case 2:
                    foreach (float sd in Sd)
                    {
                        // One pivot per value of Sd. Its x position and roll both scale by sd, so
                        // the two pivots mirror each other.
                        var f = VoxelFactory.Pivot(g, V(sd * 0.13f, 0.62f, back - 0.04f), "AsaDobrada");
                        f.localRotation = Quaternion.Euler(6f, 0, sd * 6f);
                        Q(f, V(sd * 0.06f, -0.04f, 0f), V(0.20f, 0.12f, 0.08f), p.cloth, MK.Cloth);
                        for (int k = 0; k < 3; k++)          // cobertoras superiores
                            Feather(f, V(sd * (0.02f + k * 0.06f), -0.06f, -0.03f), V(0, 0, sd * (4f + k * 4f)),
                                0.28f, 0.10f, p.cloth, p.accent, MK.Cloth);
                        for (int k = 0; k < 4; k++)          // coberteiras medias
                            Feather(f, V(sd * (0f + k * 0.055f), -0.22f, -0.015f), V(0, 0, sd * (2f + k * 3f)),
                                0.48f, 0.10f, (k & 1) == 0 ? p.cloth : p.clothDk, p.accent, MK.Cloth);
                        // Four long feathers whose lengths shrink by 0.05 each: 0.70, 0.65, 0.60
                        // and 0.55.
                        for (int k = 0; k < 4; k++)          // penas longas
                            Feather(f, V(sd * (0.02f + k * 0.05f), -0.42f, 0f), V(-4f, 0, sd * (3f + k * 4f)),
                                0.70f - k * 0.05f, 0.10f, p.clothDk, p.accent, MK.Cloth);
                        Q(f, V(sd * 0.16f, -0.06f, -0.06f), V(0.03f, 0.03f, 0.03f), p.trim, MK.Trim);
                    }
                    // This strap is built on g rather than a pivot, so it does not move with
                    // either folded piece.
                    Q(g, V(0f, 0.60f, back + 0f), V(0.50f, 0.05f, 0.06f), p.leather, MK.Under);
                    break;
                case 3:
                    Q(g, V(0f, 0.42f, back - 0.02f), V(0.12f, 0.08f, 0.06f), p.plateHi, MK.Plate);
                    Q(g, V(0f, 0.12f, back - 0.02f), V(0.10f, 0.06f, 0.06f), p.plateHi, MK.Plate);
                    // A pole 1.60 tall centred at 0.9 spans y 0.10 to 1.70, and its cap sits at
                    // 1.72.
                    Q(g, V(0f, 0.9f, back - 0.05f), V(0.035f, 1.60f, 0.035f), p.plateDk, MK.Plate);
                    Q(g, V(0f, 1.72f, back - 0.05f), V(0.05f, 0.06f, 0.05f), p.trim, MK.Trim, V(0, 45f, 0));
                    // The flag hangs from this pivot. The cloth is centred at -0.42 with height
                    // 0.86, so its top is at 0.01, where the bar sits. Its x runs from 0.02 to
                    // 0.36, where the edge strip is.
                    var bd = VoxelFactory.Pivot(g, V(0.02f, 1.62f, back - 0.05f), "Bandeira");
                    Q(bd, V(0.19f, -0.42f, 0), V(0.34f, 0.86f, 0.016f), p.cloth, MK.Cloth);
                    Q(bd, V(0.19f, 0.01f, 0), V(0.38f, 0.03f, 0.02f), p.plateDk, MK.Plate);
                    Q(bd, V(0.36f, -0.42f, 0f), V(0.012f, 0.86f, 0.02f), p.clothDk, MK.Cloth);
                    foreach (float sd in new[] { -0.013f, 0.013f })
                    {     // emblema nas duas faces da bandeira
                        // The same square is drawn unrotated here and rotated 45 degrees on the
                        // next line. The overlap forms an eight-pointed shape.
                        Q(bd, V(0.19f, -0.36f, sd), V(0.20f, 0.20f, 0.006f), p.trim, MK.Trim);
                        Q(bd, V(0.19f, -0.36f, sd), V(0.20f, 0.20f, 0.006f), p.trim, MK.Trim, V(0, 0, 45f));
                        // Depths sd, 1.5·sd and 2·sd stack each emblem layer outward from its
                        // face, so no layer hides behind the one under it.
                        Q(bd, V(0.19f, -0.36f, sd * 1.5f), V(0.12f, 0.12f, 0.006f), p.plate, MK.Plate, V(0, 0, 45f));
                        Q(bd, V(0.19f, -0.36f, sd * 2f), V(0.05f, 0.05f, 0.006f), p.glow, MK.Hot, V(0, 0, 45f));
                    }
                    // bandeira ondula no vento
                    bd.gameObject.AddComponent<CapeCloth>();
                    break;
                default:
                    var cape = VoxelFactory.Pivot(g, V(0f, 0.6f, back - 0.03f), "cape");
                    cape.localRotation = Quaternion.Euler(6f, 0, 0);
                    for (int row = 0; row < 4; row++)
                    {
                        // Row r has 9 + r columns and width 0.56 + 0.06r: 9 columns over 0.56 at
                        // the top, 12 over 0.74 at the bottom.
                        int cols = 9 + row;
                        float w = 0.56f + row * 0.06f;
                        for (int col = 0; col < cols; col++)
                        {
                            // Column centres split the row width evenly. For row 0, col 0: -0.28 +
                            // 0.5*0.56/9 ≈ -0.249.
                            float x = -w * 0.5f + (col + 0.5f) * w / cols;
                            // (col*7 + row*3) % 4 gives 0–3 steps of 0.025. For col 1, row 0: 7 %
                            // 4 = 3, so ph = 0.075 and ch = 0.335.
                            float ph = (col * 7 + row * 3) % 4 * 0.025f;
                            float ch = 0.26f + ph;
                            // The centre is moved down by half of ch, so every strip's top edge
                            // stays at -0.08 - 0.17·row. Only the bottom edge varies, which makes
                            // a ragged hem. Each row is also pushed 0.008 back.
                            Q(cape, V(x, -0.08f - row * 0.17f - ch * 0.5f, -row * 0.008f),
                                V(w / cols * 0.9f, ch, 0.025f), (col + row & 1) == 0 ? p.accent : p.accentDk, MK.Cloth,
                                V(0, 0, (col % 3 - 1) * 4f));
                        }
                    }
                    Q(cape, V(0f, -0.02f, 0f), V(0.6f, 0.05f, 0.05f), p.leather, MK.Under);
                    Q(cape, V(0f, -0.30f, -0.04f), V(0.14f, 0.14f, 0.01f), p.clothDk, MK.Cloth, V(0, 0, 45f));
                    Q(cape, V(0f, -0.30f, -0.047f), V(0.07f, 0.07f, 0.008f), p.glow, MK.Hot, V(0, 0, 45f));
                    cape.gameObject.AddComponent<CapeCloth>();
                    break;
            }
        }

        /// <summary>
        /// Lays rows × columns of feathers under cp. Odd rows get one extra column and each row is
        /// 0.03 wider. Each feather is 1.15 times its slot width, so neighbours overlap by about
        /// 15%. Rows also step back 0.012 each and odd columns 0.006 more, so later feathers layer
        /// in depth.
        /// </summary>
        static void FeatherCape(Transform cp, MythicSets.Pal p, int rows, int cols, float width, float rowStep)
        {
            for (int row = 0; row < rows; row++)
            {
                float w = width + row * 0.03f;
                int c = cols + (row & 1);
                for (int col = 0; col < c; col++)
                {
                    float x = -w * 0.5f + (col + 0.5f) * w / c;
                    // Length grows 0.02 per row, plus a 0–2 step jitter of 0.03. For row 0, col 1:
                    // 5 % 3 = 2, so len = 0.30.
                    float len = 0.24f + row * 0.02f + (col * 5 + row * 3) % 3 * 0.03f;
                    var col2 = (col + row) % 3 == 0 ? p.clothDk : p.cloth;
                    Feather(cp, V(x, -row * rowStep, -0.012f * row - 0.006f * (col & 1)), V(0, 0, (col % 3 - 1) * 4f),
                        len, w / c * 1.15f, col2, p.accent, MK.Cloth);
                }
            }
        }

        /// <summary>
        /// Counts boss-visual pieces per index among the four slots. The index needs at least two
        /// pieces to win, and the one with the most wins. Because the comparison is strict, a tie
        /// keeps the lower index. Example: head and chest at index 3 and legs at index 1 gives s =
        /// 3 and size 1.4 + 0.45 = 1.85. Four matching pieces give 2.75.
        /// </summary>
        static void BossAuraFor(CharacterModel m, Item head, Item chest, Item legs, Item back)
        {
            var n = new int[5];
            foreach (var it in new[] { head, chest, legs, back })
                if (it != null && BossVisual(it)) n[BossIdx(it)]++;
            int s = -1;
            for (int i = 0; i < 5; i++) if (n[i] >= 2 && (s < 0 || n[i] > n[s])) s = i;
            // Nothing is attached without a qualifying set or a torso to hang the aura on.
            if (s < 0 || m.torso == null) return;
            var p = BossPal(s);
            // Indices 0–2 blend the accent 25% toward the glow colour, and higher indices use the
            // glow colour itself.
            var c = s <= 2 ? Color.Lerp(p.accent, p.glow, 0.25f) : p.glow;
            GradeAura.Attach(Group(m.torso), c, p.hot, 1.4f + 0.45f * (n[s] - 1), 9, false, AuraMaterial());
        }

        /// <summary>
        /// Reads the tint from _BaseColor first, then from _Color through Material.color. It falls
        /// back to gray when there is no material or neither property exists.
        /// </summary>
        static Color MatColor(MeshRenderer mr)
        {
            var m = mr.sharedMaterial;
            if (m == null) return Color.gray;
            if (m.HasProperty("_BaseColor")) return m.GetColor("_BaseColor");
            return m.HasProperty("_Color") ? m.color : Color.gray;
        }

        // Cor principal da peca = cor do cubo de maior volume (cubos sem iluminacao ficam de fora).
        static Color MainColorOf(List<Transform> groups, Color fallback)
        {
            // Starting at -1 lets the first eligible cube win even when its volume is zero.
            float best = -1f;
            var col = fallback;
            // A null list returns the fallback as given, with its own alpha. The other paths force
            // alpha to 1 below.
            if (groups == null) return col;
            foreach (var g in groups)
            {
                if (g == null) continue;
                // Passing true includes inactive children, so hidden cubes still count toward the
                // main colour.
                foreach (var mf in g.GetComponentsInChildren<MeshFilter>(true))
                {
                    // Only the shared cube mesh is measured, and cubes using the unlit base shader
                    // are skipped.
                    if (mf.sharedMesh != VoxelFactory.CubeMesh) continue;
                    var mr = mf.GetComponent<MeshRenderer>();
                    if (mr == null || mr.sharedMaterial == null ||
                        mr.sharedMaterial.shader == VoxelFactory.UnlitBase.shader) continue;
                    var s = mf.transform.lossyScale;
                    // World scale is used so parent scaling counts. Abs keeps mirrored (negative)
                    // scales from giving a negative volume.
                    float v = Mathf.Abs(s.x * s.y * s.z);
                    // The strict > means that of two equal-volume cubes, the first one found wins.
                    if (v > best) { best = v; col = MatColor(mr); }
                }
            }
            col.a = 1f;
            return col;
        }

        // cubo opaco do forro da roupa
        static void FillCube(Transform g, Vector3 p, Vector3 s, Color c)
        {
            // The cube is renamed "forro" after creation, overriding the "v" name passed in.
            var t = VoxelFactory.Cube(g, p, s, c, false, false, true, "v");
            t.name = "forro";
        }

        // roupa por baixo do peito: forro no torso e nos bracos, tingido a partir da cor da peca.
        static void UnderSuitChest(CharacterModel m, Color main)
        {
            // When the torso is missing, the arms get no lining either, because the method exits
            // before the arm loop.
            if (m == null || m.torso == null) return;
            // Shades from the main colour: 22% toward black, 50% toward black, and 8% toward
            // white.
            var dark = Color.Lerp(main, Color.black, 0.22f);
            var deep = Color.Lerp(main, Color.black, 0.50f);
            var hi = Color.Lerp(main, Color.white, 0.08f);
            bool women = m.female;
            var tg = Group(m.torso);
            if (women)
            {
                FillCube(tg, V(0f, 0.40f, 0f), V(0.526f, 0.372f, 0.374f), dark);
                FillCube(tg, V(0f, 0.15f, 0f), V(0.452f, 0.212f, 0.312f), dark);
                FillCube(tg, V(0f, 0.03f, 0f), V(0.548f, 0.108f, 0.368f), deep);  // cintura
            }
            else
            {
                FillCube(tg, V(0f, 0.30f, 0f), V(0.652f, 0.592f, 0.414f), dark);  // peito
                FillCube(tg, V(0f, 0.52f, 0f), V(0.703f, 0.146f, 0.394f), hi);    // ombros
                FillCube(tg, V(0f, 0.03f, 0f), V(0.664f, 0.094f, 0.394f), deep);  // cintura
            }
            // bracos
            float r = women ? 0.16f : 0.21f;
            foreach (var arm in new[] { m.armL, m.armR })
            {
                if (arm == null) continue;
                float sd = arm == m.armR ? 1f : -1f;
                var ag = Group(arm);
                FillCube(ag, V(0f, -0.235f, 0f), V(r + 0.012f, 0.55f, r + 0.032f), dark);
                FillCube(ag, V(0f, 0f, 0f), V(r + 0.016f, 0.08f, r + 0.036f), hi);
                // A wider block near the top of the arm, thicker on female models (0.18) than on
                // male ones (0.22), plus 0.012.
                FillCube(ag, V(0f, -0.06f, 0f), V(r + 0.072f, (women ? 0.18f : 0.22f) + 0.012f, r + 0.102f), dark);
                FillCube(ag, V(sd * (r * 0.5f + 0.008f), -0.25f, 0f), V(0.006f, 0.44f, 0.014f), deep); // costura lateral
                FillCube(ag, V(0f, -0.28f, r * 0.5f + 0.02f), V(r * 0.6f, 0.07f, 0.01f), hi);         // so na frente
                FillCube(ag, V(0f, -0.48f, 0f), V(r + 0.02f, 0.05f, r + 0.04f), deep);
            }
        }

        // roupa por baixo das pernas: forro na coxa e na bota.
        static void UnderSuitLegs(CharacterModel m, Color main)
        {
            // Leg shades: 25%, 52% and 45% toward black. The boot and sole take the darker ones.
            var dark = Color.Lerp(main, Color.black, 0.25f);
            var deep = Color.Lerp(main, Color.black, 0.52f);
            var bot = Color.Lerp(main, Color.black, 0.45f);
            float bc = m.female ? 0.22f : 0.26f;
            foreach (var leg in new[] { m.legL, m.legR })
            {
                if (leg == null) continue;
                float sd = leg == m.legR ? 1f : -1f;
                var g = Group(leg);
                // Each lining cube is a little larger than bc (+0.012 wide, +0.032 deep), so it
                // wraps the leg's own geometry.
                FillCube(g, V(0f, -0.29f, 0f), V(bc + 0.012f, 0.60f, bc + 0.032f), dark);       // coxa
                FillCube(g, V(sd * (bc * 0.5f + 0.008f), -0.30f, 0f), V(0.006f, 0.50f, 0.014f), deep); // costura lateral
                // A front panel, lightened 8% from the dark shade so it reads against the thigh.
                FillCube(g, V(0f, -0.34f, bc * 0.5f + 0.02f), V(bc * 0.6f, 0.08f, 0.01f),
                    Color.Lerp(dark, Color.white, 0.08f));
                FillCube(g, V(0f, -0.68f, 0.035f), V(bc + 0.066f, 0.226f, bc + 0.116f), bot);   // bota
                FillCube(g, V(0f, -0.58f, 0.035f), V(bc + 0.07f, 0.03f, bc + 0.12f), deep);
                FillCube(g, V(0f, -0.745f, bc / 2f + 0.115f), V(bc + 0.052f, 0.112f, 0.072f), bot);
                FillCube(g, V(0f, -0.785f, 0.045f), V(bc + 0.092f, 0.052f, bc + 0.182f), deep); // sola
            }
        }

        /// <summary>
        /// True only when GradedArmor is on, the item exists, its type is neither None nor Rune,
        /// and it is neither mythic nor boss visual.
        /// </summary>
        public static bool Graded(Item it)
        {
            return GradedArmor && it != null && it.type != ItemType.None && it.type != ItemType.Rune
                && !MythicVisual(it) && !BossVisual(it);
        }

        static int GSeed(Item it)
        {
            // Clearing the sign bit makes the seed non-negative. For example, -1 becomes
            // int.MaxValue.
            return ItemStyle.Seed(it) & int.MaxValue;
        }

        static int GT(Item it)
        {
            // The rarity as an integer, clamped to 0–4.
            return Mathf.Clamp((int)it.rarity, 0, 4);
        }

        static bool GAngel(Item it)
        {
            // Celestial items count as angelic unless they belong to the dragon set, the arcane
            // sets or the leather sets.
            return it.rarity == Rarity.Celestial && it.set != "dragon" && !IsArcane(it) && !IsLeatherSet(it);
        }

        /// <summary>
        /// Angelic items are always family 6. Otherwise the visual index is looked up in HeadFams,
        /// and an out-of-range index gives family 0.
        /// </summary>
        static int HeadFam(Item it)
        {
            if (GAngel(it))
            {
                return 6;
            }
            int v = it.visual;
            return v < 0 || v >= HeadFams.Length ? 0 : HeadFams[v];
        }

        /// <summary>
        /// Same pattern as HeadFam, but both the angelic case and the out-of-range case give family
        /// 1.
        /// </summary>
        static int ChestFam(Item it)
        {
            if (GAngel(it))
            {
                return 1;
            }
            int v = it.visual;
            return v < 0 || v >= ChestFams.Length ? 1 : ChestFams[v];
        }

        /// <summary>
        /// Mirrors ChestFam using LegFams.
        /// </summary>
        static int LegFam(Item it)
        {
            if (GAngel(it))
            {
                return 1;
            }
            int v = it.visual;
            return v < 0 || v >= LegFams.Length ? 1 : LegFams[v];
        }

        static bool AngelCirclet(Item it)
        {
            // True when bit 7 of the seed is clear, so the choice is fixed per item.
            return ((GSeed(it) >> 7) & 1) == 0;
        }

        /// <summary>
        /// The checks run in order. A name containing "capuz" (any case) makes a hood even for
        /// mythic or boss items. Otherwise mythic and boss items are never hoods. Without graded
        /// armor only visual 2 is a hood. Leather-set items always are, and other graded items are
        /// hoods when they are head family 5.
        /// </summary>
        public static bool HeadIsHood(Item it)
        {
            if (it == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(it.name) && it.name.IndexOf("capuz", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            if (MythicVisual(it) || BossVisual(it))
            {
                return false;
            }
            if (!GradedArmor)
            {
                return it.visual == 2;
            }
            if (IsLeatherSet(it))
            {
                return true;
            }
            return Graded(it) && HeadFam(it) == 5;
        }

        /// <summary>
        /// Mythic and boss items never keep hair. Without graded armor a fixed list of visuals
        /// does. With it, arcane and leather items don't, while families 3 and 4 always do and
        /// family 6 does only when AngelCirclet holds.
        /// </summary>
        public static bool HeadKeepsHair(Item it)
        {
            if (it == null || MythicVisual(it) || BossVisual(it))
            {
                return false;
            }
            if (!GradedArmor)
            {
                int gv = it.visual;
                return gv == 3 || gv == 4 || gv == 5 || gv == 12 || gv == 19 || gv == 21;
            }
            if (IsArcane(it) || IsLeatherSet(it))
            {
                return false;
            }
            int f = HeadFam(it);
            return f == 3 || f == 4 || (f == 6 && AngelCirclet(it));
        }

        /// <summary>
        /// Returns -1 for anything that is not a graded head item. Arcane and leather sets override
        /// the family mapping. Leather and family 5 both return 2, matching the hood rule.
        /// </summary>
        public static int HeadIcon(Item it)
        {
            if (it == null || it.type != ItemType.Head || !Graded(it))
            {
                return -1;
            }
            if (IsArcane(it))
            {
                return 6;
            }
            if (IsLeatherSet(it))
            {
                return 2;
            }
            switch (HeadFam(it))
            {
                case 2: return 1;
                // Family 1 returns 1 only for visuals 6, 22 and MythicLegs, and 0 for all others.
                case 1: return (it.visual == 6 || it.visual == 22 || it.visual == MythicLegs) ? 1 : 0;
                case 5: return 2;
                case 3: return 3;
                case 4: return 4;
                case 6: return 5;
                default: return 0;
            }
        }

        /// <summary>
        /// Without graded armor, wings follow BackIsWings on the visual. With it, only Celestial
        /// back items outside the arcane and leather sets show wings.
        /// </summary>
        public static bool ShowsWings(Item it)
        {
            if (it == null || it.type != ItemType.Back || MythicVisual(it) || BossVisual(it))
            {
                return false;
            }
            if (!GradedArmor)
            {
                return BackIsWings(it.visual);
            }
            if (IsArcane(it) || IsLeatherSet(it))
            {
                return false;
            }
            return it.rarity == Rarity.Celestial;
        }

        /// <summary>
        /// The back visuals that DropVisual keeps unchanged.
        /// </summary>
        static bool IsCapeVisual(int v)
        {
            return v == 0 || v == 1 || v == 6 || v == 7 || v == 12 || v == MythicBack
                || v == LeaLegs0 || IsArcaneVisual(ItemType.Back, v) || IsLeatherVisual(ItemType.Back, v);
        }

        /// <summary>
        /// Remaps a dropped item's visual index by type. Types other than Head, Chest and Back pass
        /// through unchanged. For Back, Celestial items and cape visuals keep theirs, and
        /// everything else is folded into 0, 1, 12, 6 or 7. Example: a non-Celestial back with
        /// visual 4 matches no branch and becomes 7.
        /// </summary>
        public static int DropVisual(ItemType t, int v, Rarity r)
        {
            switch (t)
            {
                case ItemType.Head:
                    if (v == 9) { return 10; }
                    if (v == 7) { return 2; }
                    if (v == 15) { return LeaLegs0; }
                    if (v == 16) { return 0; }
                    if (v == 12) { return 3; }
                    return v;
                case ItemType.Chest:
                    if (v == 2) { return 10; }
                    if (v == 16) { return 10; }
                    if (v == 12) { return 0; }
                    return v;
                case ItemType.Back:
                    if (r == Rarity.Celestial || IsCapeVisual(v))
                    {
                        return v;
                    }
                    if (v == 3 || v == 5) { return 0; }
                    if (v == 9 || v == 16) { return 1; }
                    if (v == 8) { return 12; }
                    return (v == 11 || v == 14) ? 6 : 7;
                default:
                    return v;
            }
        }

        /// <summary>
        /// Manhattan distance over RGB, with alpha ignored. For channels in 0–1 the range is 0–3.
        /// Red against blue gives 2.
        /// </summary>
        static float CDist(Color a, Color b)
        {
            return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b);
        }
    }
}
