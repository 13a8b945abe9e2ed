/*
 * Dresses an already built voxel character by adding cube pieces to its torso, hips, arms and
 * legs, choosing one recipe from the integer style read off the look. Style numbers 1 to 30 each
 * have a recipe; several pairs share a block and branch inside it. Each recipe tints its pieces
 * from the look's outfit and accent colours, from two shades derived from the outfit, from the
 * skin colour or from fixed hex colours. Sizes come from a body width, depth and limb thickness
 * that change with the feminine build. Some recipes hide the torso's TeamEmblem child. The cape
 * recipes build their cape rows under a separate pivot and then attach a CapeSway component to it.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class VoxelFactory
    {
        // Layers the outfit of the look's style over the base body, tinted from outfit/accent and sized for the body build.
        static void BuildOutfit(CharacterModel m, CharacterLook look, bool fem)
        {
            // StyleOf reduces the look to one integer. Only 1 to 30 have a case below, so 0,
            // negative or larger values fall to default and leave the body unchanged.
            int style = CharacterLook.StyleOf(look);
            Color outfit = look.Outfit;
            Color accent = look.Accent;
            // light is used for trims and straps. Color.Lerp blends every channel, alpha included,
            // so an outfit of (0.2, 0.4, 0.6) gives light = (0.44, 0.58, 0.72), 30% of the way to
            // white.
            Color light = Color.Lerp(outfit, Color.white, 0.3f);
            // dark is the outfit scaled by 0.65 toward black, e.g. (0.2, 0.4, 0.6) becomes (0.13,
            // 0.26, 0.39). It is used for belts, hems and back panels.
            Color dark = Color.Lerp(outfit, Color.black, 0.35f);
            // Body width and depth follow the build chosen by fem. Most pieces sit at bodyD / 2
            // plus a small offset so they lie just outside the torso's front (+z) or back (-z)
            // face; for the non-feminine build bodyD / 2 + 0.01 = 0.205.
            float bodyW = fem ? 0.53f : 0.66f;
            float bodyD = fem ? 0.35f : 0.39f;
            // limb is the arm thickness. Sleeves and cuffs are sized as limb plus a margin so they
            // enclose the arm. Legs mostly use fixed sizes, or their own legW in styles 22 to 25.
            float limb = fem ? 0.16f : 0.21f;

            // Every case adds its pieces and returns at once, so recipes never combine. Shared
            // cases such as 16/19 test style again inside their block.
            switch (style)
            {
                // Style 1: two straps crossing into a V on the chest, a dark belt band, a hanging
                // strip below it, and light cuffs on the arms and legs.
                case 1:
                    // Rotated -28 degrees about z. The matching strap below uses +28 and sits at
                    // 0.012 instead of 0.01, so the two overlapping faces stay at different
                    // depths.
                    Cube(m.torso, new Vector3(-0.06f, 0.36f, bodyD / 2f + 0.01f), new Vector3(0.08f, 0.46f, 0.02f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -28f);
                    Cube(m.torso, new Vector3(0.06f, 0.36f, bodyD / 2f + 0.012f), new Vector3(0.08f, 0.46f, 0.02f), light, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 28f);
                    // The belt is bodyW + 0.03 by bodyD + 0.03, which wraps the whole torso with
                    // 0.015 to spare on each side.
                    Cube(m.torso, new Vector3(0f, 0.05f, 0f), new Vector3(bodyW + 0.03f, 0.12f, bodyD + 0.03f), Hex("1d1d24"), false, false, true, "v");
                    Cube(m.torso, new Vector3(0.12f, -0.06f, bodyD / 2f + 0.01f), new Vector3(0.08f, 0.2f, 0.03f), Hex("1d1d24"), false, false, true, "v");
                    // Arm cuffs at y -0.44. limb + 0.02 by limb + 0.04 makes them slightly deeper
                    // front to back than they are wide.
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.44f, 0f), new Vector3(limb + 0.02f, 0.14f, limb + 0.04f), Hex("e8e4dc"), false, false, true, "v");
                    // Leg cuffs use fixed sizes rather than limb, so they don't change with the
                    // build.
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.5f, 0f), new Vector3(0.25f, 0.16f, 0.27f), Hex("e8e4dc"), false, false, true, "v");
                    return;

                // Style 2: tall accent panels on both sides, a back panel with a lighter square on
                // it, layered accent shoulder pieces and a dark waist band.
                case 2:
                {
                    // Side panels sit at x = ±(bodyW / 2 - 0.05). For bodyW 0.66 the centre is
                    // 0.28, and the 0.165 width reaches 0.3625, overhanging the side by about
                    // 0.03.
                    Cube(m.torso, new Vector3(-bodyW / 2f + 0.05f, 0.21f, 0f), new Vector3(0.165f, 0.83f, bodyD + 0.05f), accent, false, false, true, "v");
                    Cube(m.torso, new Vector3(bodyW / 2f - 0.05f, 0.21f, 0f), new Vector3(0.165f, 0.83f, bodyD + 0.05f), accent, false, false, true, "v");
                    // Transform.Find looks only at the torso's direct children. When no TeamEmblem
                    // exists it returns null and nothing happens; otherwise the emblem's
                    // GameObject is deactivated, not removed.
                    Transform emblem = m.torso.Find("TeamEmblem");
                    if (emblem != null) emblem.gameObject.SetActive(false);
                    // The back panel is centred at -bodyD / 2 - 0.02 and is 0.88 tall. The small
                    // square after it sits 0.034 further back, in the accent colour halfway toward
                    // white.
                    Cube(m.torso, new Vector3(0f, 0.16f, -bodyD / 2f - 0.02f), new Vector3(bodyW + 0.06f, 0.88f, 0.05f), accent, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.36f, -bodyD / 2f - 0.054f), new Vector3(0.16f, 0.16f, 0.014f), Color.Lerp(accent, Color.white, 0.5f), false, false, true, "v");
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        // Two stacked arm pieces: the wider one (limb + 0.12) hangs centred at
                        // -0.28, and the narrower one overlaps it above at -0.07.
                        Cube(arm, new Vector3(0f, -0.28f, 0f), new Vector3(limb + 0.12f, 0.36f, limb + 0.16f), accent, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.07f, 0f), new Vector3(limb + 0.09f, 0.26f, limb + 0.12f), accent, false, false, true, "v");
                    }
                    Cube(m.torso, new Vector3(0f, 0.05f, 0f), new Vector3(bodyW + 0.02f, 0.1f, bodyD + 0.02f), dark, false, false, true, "v");
                    return;
                }

                // Style 3 starts with a skirt whose first size argument depends on fem (0.6 or
                // 0.7). The rest goes on the torso and arms only, so the legs are left to the
                // skirt.
                case 3:
                    Skirt(m, outfit, dark, fem ? 0.6f : 0.7f, 0.58f, 0.46f, false);
                    // The width is three quarters of bodyW, and the depth is bodyD times the
                    // shared HeadScale factor.
                    Cube(m.torso, new Vector3(0f, 0.6f, -0.05f), new Vector3(bodyW * 0.75f, 0.12f, bodyD * HeadScale), accent, false, false, true, "v");
                    // This block is centred at -bodyD / 2 - 0.08. Its 0.14 depth spans from 0.01
                    // to 0.15 behind the torso's back face.
                    Cube(m.torso, new Vector3(0f, 0.48f, -bodyD / 2f - 0.08f), new Vector3(0.36f, 0.3f, 0.14f), dark, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.3f, bodyD / 2f + 0.01f), new Vector3(0.06f, 0.5f, 0.02f), accent, false, false, true, "v");
                    // Outfit cuffs at the lower arm, limb + 0.1 wide.
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.46f, 0f), new Vector3(limb + 0.1f, 0.14f, limb + 0.12f), outfit, false, false, true, "v");
                    return;

                // Style 4 layers a fixed-colour vest over the torso. Only one front strip takes
                // the outfit colour; the collar, belt, pouch, sleeves and boots use other fixed
                // colours.
                case 4:
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.03f, 0.5f, bodyD + 0.03f), Hex("7a5236"), false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.36f, bodyD / 2f + 0.03f), new Vector3(0.14f, 0.42f, 0.02f), outfit, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.6f, -0.02f), new Vector3(bodyW * 0.8f, 0.12f, bodyD), Hex("5a3a24"), false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.04f, 0f), new Vector3(bodyW + 0.05f, 0.08f, bodyD + 0.05f), Hex("3a2418"), false, false, true, "v");
                    // Pouch on the +x side at bodyW / 2 - 0.05, pushed 0.1 forward and hanging
                    // below the belt.
                    Cube(m.torso, new Vector3(bodyW / 2f - 0.05f, -0.04f, 0.1f), new Vector3(0.12f, 0.14f, 0.12f), Hex("8a6040"), false, false, true, "v");
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.3f, 0f), new Vector3(limb + 0.025f, 0.4f, limb + 0.045f), Hex("7a5236"), false, false, true, "v");
                    // Boots at y -0.55, pushed 0.02 forward so the toe side sticks out a little
                    // more.
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.55f, 0.02f), new Vector3(0.27f, 0.34f, 0.3f), Hex("4a3020"), false, false, true, "v");
                    return;

                // Style 5: skirt first, then a wide accent sash at the waist with a block behind
                // it, two light chest straps and long outfit sleeves.
                case 5:
                    Skirt(m, outfit, dark, 0.62f, 0.5f, 0.42f, false);
                    Cube(m.torso, new Vector3(0f, 0.1f, 0f), new Vector3(bodyW + 0.04f, 0.18f, bodyD + 0.04f), accent, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.1f, -bodyD / 2f - 0.06f), new Vector3(0.24f, 0.18f, 0.1f), accent, false, false, true, "v");
                    // The two light straps are angled -25 and +25 degrees and meet on the chest.
                    // The second sits 0.002 further forward.
                    Cube(m.torso, new Vector3(-0.05f, 0.4f, bodyD / 2f + 0.01f), new Vector3(0.07f, 0.34f, 0.02f), light, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -25f);
                    Cube(m.torso, new Vector3(0.05f, 0.4f, bodyD / 2f + 0.012f), new Vector3(0.07f, 0.34f, 0.02f), light, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 25f);
                    // Sleeves are centred 0.06 behind the arm and are limb + 0.2 deep. They reach
                    // limb / 2 + 0.16 backward but only limb / 2 + 0.04 forward.
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.42f, -0.06f), new Vector3(limb + 0.04f, 0.4f, limb + 0.2f), outfit, false, false, true, "v");
                    return;

                // Style 6: an outfit torso block, a dark front band, a pack behind, and two thin
                // white vertical marks on the chest at x ±0.05.
                case 6:
                    Cube(m.torso, new Vector3(0f, 0.27f, 0f), new Vector3(bodyW + 0.04f, 0.56f, bodyD + 0.04f), outfit, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.14f, bodyD / 2f + 0.03f), new Vector3(bodyW * 0.6f, 0.14f, 0.02f), dark, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.56f, -bodyD / 2f - 0.06f), new Vector3(0.4f, 0.24f, 0.12f), outfit, false, false, true, "v");
                    Cube(m.torso, new Vector3(-0.05f, 0.42f, bodyD / 2f + 0.03f), new Vector3(0.02f, 0.16f, 0.02f), Color.white, false, false, true, "v");
                    Cube(m.torso, new Vector3(0.05f, 0.42f, bodyD / 2f + 0.03f), new Vector3(0.02f, 0.16f, 0.02f), Color.white, false, false, true, "v");
                    foreach (Transform leg in new[] { m.legL, m.legR })
                    {
                        // Legs are split into an accent upper block and a lower block in the
                        // look's skin colour, so the lower leg takes the skin tone.
                        Cube(leg, new Vector3(0f, -0.14f, 0f), new Vector3(0.28f, 0.28f, 0.3f), accent, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.42f, 0f), new Vector3(0.22f, 0.3f, 0.24f), look.Skin, false, false, true, "v");
                    }
                    return;

                case 7:
                {
                    // Style 7: steel is a fixed colour for the chest block, shoulder pieces and
                    // knee pieces. The outfit colour appears only on the front and back tabards.
                    Color steel = Hex("a8b0c0");
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.02f, 0.56f, bodyD + 0.02f), steel, false, false, true, "v");
                    // The front and back tabards share the same size and height. Centred at 0.12
                    // and 0.84 tall, they run from -0.30 to 0.54, lower than the steel block's
                    // 0.02 to 0.58.
                    Cube(m.torso, new Vector3(0f, 0.12f, bodyD / 2f + 0.02f), new Vector3(bodyW * 0.62f, 0.84f, 0.03f), outfit, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.12f, -bodyD / 2f - 0.02f), new Vector3(bodyW * 0.62f, 0.84f, 0.03f), outfit, false, false, true, "v");
                    // Accent cross: a 0.14 by 0.2 upright and a 0.22 by 0.06 crossbar. The bar
                    // sits 0.005 further forward so their faces don't coincide.
                    Cube(m.torso, new Vector3(0f, 0.36f, bodyD / 2f + 0.04f), new Vector3(0.14f, 0.2f, 0.02f), accent, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.36f, bodyD / 2f + 0.045f), new Vector3(0.22f, 0.06f, 0.02f), accent, false, false, true, "v");
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.04f, 0f), new Vector3(limb + 0.14f, 0.2f, limb + 0.16f), steel, false, false, true, "v");
                    // Steel knee pieces at y -0.36, pushed 0.03 forward.
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.36f, 0.03f), new Vector3(0.24f, 0.2f, 0.26f), steel, false, false, true, "v");
                    return;
                }

                // Style 8 passes accent as the skirt's second colour and true as its last
                // argument. The middle size argument depends on fem (0.62 or 0.66).
                case 8:
                    Skirt(m, outfit, accent, 0.42f, fem ? 0.62f : 0.66f, 0.5f, true);
                    Cube(m.torso, new Vector3(0f, 0.2f, 0f), new Vector3(bodyW - 0.02f, 0.24f, bodyD + 0.01f), dark, false, false, true, "v");
                    // Three accent bars are stacked up the front at y 0.12, 0.20 and 0.28, spaced
                    // 0.08 apart.
                    for (int i = 0; i < 3; i++)
                        Cube(m.torso, new Vector3(0f, 0.12f + i * 0.08f, bodyD / 2f + 0.01f), new Vector3(0.12f, 0.02f, 0.02f), accent, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.55f, bodyD / 2f - 0.02f), new Vector3(bodyW - 0.06f, 0.08f, 0.04f), Color.white, false, false, true, "v");
                    return;

                // Style 9 uses only fixed robe, gold and stripe colours. It never reads outfit,
                // accent, light or dark, so the look's colours don't change it.
                case 9:
                {
                    Color robe = Hex("f8f4ec");
                    Color gold = Hex("d9b75a");
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.02f, 0.58f, bodyD + 0.02f), robe, false, false, true, "v");
                    // This narrow centre stripe and the wrist bands below pass true as the fifth
                    // Cube argument, where the other pieces in this case pass false.
                    Cube(m.torso, new Vector3(0f, 0.3f, bodyD / 2f + 0.02f), new Vector3(0.04f, 0.5f, 0.01f), Hex("8af0ff"), true, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.05f, 0f), new Vector3(bodyW + 0.05f, 0.1f, bodyD + 0.05f), gold, false, false, true, "v");
                    // The skirt is built after the torso pieces, in robe and gold.
                    Skirt(m, robe, gold, 0.36f, 0.6f, 0.44f, false);
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        // Per arm: a gold shoulder block, a robe sleeve from -0.09 to -0.51, and a
                        // thin band from -0.45 to -0.49 near the sleeve's lower end.
                        Cube(arm, new Vector3(0f, -0.06f, 0f), new Vector3(limb + 0.12f, 0.24f, limb + 0.14f), gold, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.3f, 0f), new Vector3(limb + 0.02f, 0.42f, limb + 0.04f), robe, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.47f, 0f), new Vector3(limb + 0.04f, 0.04f, limb + 0.06f), Hex("8af0ff"), true, false, true, "v");
                    }
                    // Gold shoes at y -0.66, 0.34 deep and pushed 0.03 forward.
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.66f, 0.03f), new Vector3(0.28f, 0.24f, 0.34f), gold, false, false, true, "v");
                    return;
                }

                // Style 10 branches on fem. The feminine branch builds a white top with an outfit
                // collar, chest piece and skirt. The other branch builds a full outfit coat with
                // buttons and dark trousers. Both then get sleeves.
                case 10:
                    if (fem)
                    {
                        Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.03f, 0.52f, bodyD + 0.03f), Color.white, false, false, true, "v");
                        // Collar behind the neck; its width is bodyW scaled by HeadScale.
                        Cube(m.torso, new Vector3(0f, 0.56f, -bodyD / 2f - 0.03f), new Vector3(bodyW * HeadScale, 0.2f, 0.04f), outfit, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.52f, bodyD / 2f + 0.02f), new Vector3(0.24f, 0.08f, 0.02f), outfit, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.42f, bodyD / 2f + 0.03f), new Vector3(0.1f, 0.12f, 0.02f), accent, false, false, true, "v");
                        Skirt(m, outfit, dark, 0.34f, 0.58f, 0.44f, true);
                    }
                    else
                    {
                        Cube(m.torso, new Vector3(0f, 0.28f, 0f), new Vector3(bodyW + 0.03f, 0.58f, bodyD + 0.03f), outfit, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.6f, -0.01f), new Vector3(bodyW * 0.7f, 0.12f, bodyD + 0.02f), outfit, false, false, true, "v");
                        // Four buttons up the front at y 0.10, 0.23, 0.36 and 0.49.
                        for (int i = 0; i < 4; i++)
                            Cube(m.torso, new Vector3(0f, 0.1f + i * 0.13f, bodyD / 2f + 0.02f), new Vector3(0.05f, 0.05f, 0.02f), Hex("e8c860"), false, false, true, "v");
                        // Trousers are added only in the non-feminine branch; the feminine branch
                        // covers the legs with its skirt instead.
                        foreach (Transform leg in new[] { m.legL, m.legR })
                            Cube(leg, new Vector3(0f, -0.3f, 0f), new Vector3(0.26f, 0.5f, 0.28f), dark, false, false, true, "v");
                    }
                    // Sleeves are added for both builds. fem picks white, the same as the feminine
                    // top; otherwise the coat's outfit colour is used.
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.3f, 0f), new Vector3(limb + 0.025f, 0.42f, limb + 0.045f), fem ? Color.white : outfit, false, false, true, "v");
                    return;

                case 11:
                {
                    // Style 11: cloak is the outfit blended halfway toward a fixed dark colour. It
                    // colours every piece except the trim bars and the accent belt.
                    Color cloak = Color.Lerp(outfit, Hex("1a1418"), 0.5f);
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.04f, 0.56f, bodyD + 0.04f), cloak, false, false, true, "v");
                    // The back drape hangs below the torso block. Centred at -0.12 and 0.6 tall,
                    // it reaches down to -0.42, and the two side drapes below match it.
                    Cube(m.torso, new Vector3(0f, -0.12f, -bodyD / 2f - 0.02f), new Vector3(bodyW + 0.06f, 0.6f, 0.05f), cloak, false, false, true, "v");
                    // side is -1 then 1, which mirrors each drape across x. For bodyW 0.66 they
                    // sit at ±0.30.
                    foreach (float side in new[] { -1f, 1f })
                        Cube(m.torso, new Vector3(side * (bodyW / 2f - 0.03f), -0.12f, 0f), new Vector3(0.06f, 0.6f, bodyD + 0.05f), cloak, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.64f, -0.02f), new Vector3(bodyW * HeadScale, 0.16f, bodyD + 0.04f), cloak, false, false, true, "v");
                    // Three bars, off-centre at x 0.08, at y 0.16, 0.30 and 0.44.
                    for (int i = 0; i < 3; i++)
                        Cube(m.torso, new Vector3(0.08f, 0.16f + i * 0.14f, bodyD / 2f + 0.03f), new Vector3(0.14f, 0.03f, 0.02f), Hex("c0c8d8"), false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.04f, 0f), new Vector3(bodyW + 0.06f, 0.07f, bodyD + 0.06f), accent, false, false, true, "v");
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.3f, 0f), new Vector3(limb + 0.035f, 0.44f, limb + 0.055f), cloak, false, false, true, "v");
                    return;
                }

                // Style 12: a light outfit top and a white collar band. The accent chest square
                // and accent wrist bands pass true as the fifth Cube argument. The skirt is in
                // outfit and white.
                case 12:
                    Cube(m.torso, new Vector3(0f, 0.32f, 0f), new Vector3(bodyW + 0.03f, 0.5f, bodyD + 0.03f), light, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.56f, bodyD / 2f + 0.02f), new Vector3(bodyW * 0.7f, 0.06f, 0.02f), Color.white, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.36f, bodyD / 2f + 0.03f), new Vector3(0.12f, 0.12f, 0.02f), accent, true, false, true, "v");
                    Skirt(m, outfit, Color.white, 0.3f, 0.62f, 0.46f, true);
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        // Per arm: a white shoulder cap at -0.06 and an accent band near the hand
                        // at -0.44.
                        Cube(arm, new Vector3(0f, -0.06f, 0f), new Vector3(limb + 0.1f, 0.14f, limb + 0.12f), Color.white, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.44f, 0f), new Vector3(limb + 0.04f, 0.06f, limb + 0.06f), accent, true, false, true, "v");
                    }
                    return;

                // Style 13: a fixed-colour shirt, two outfit front panels, a sash band with a
                // tilted hanging end, and dark boots.
                case 13:
                    Cube(m.torso, new Vector3(0f, 0.32f, 0f), new Vector3(bodyW + 0.02f, 0.52f, bodyD + 0.02f), Hex("f2ece0"), false, false, true, "v");
                    // Panels at x = ±0.3 bodyW, each 0.32 bodyW wide. This leaves a 0.28 bodyW gap
                    // down the middle, and each panel stops 0.04 bodyW short of its side.
                    foreach (float side in new[] { -1f, 1f })
                        Cube(m.torso, new Vector3(side * bodyW * 0.3f, 0.3f, bodyD / 2f + 0.02f), new Vector3(bodyW * 0.32f, 0.5f, 0.03f), outfit, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.06f, 0f), new Vector3(bodyW + 0.05f, 0.12f, bodyD + 0.05f), Hex("d0433a"), false, false, true, "v");
                    // Hanging sash end on the +x side, tilted 10 degrees about z.
                    Cube(m.torso, new Vector3(bodyW / 2f - 0.02f, -0.06f, 0.12f), new Vector3(0.08f, 0.24f, 0.04f), Hex("d0433a"), false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 10f);
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.58f, 0.02f), new Vector3(0.27f, 0.3f, 0.3f), Hex("2a2020"), false, false, true, "v");
                    return;

                case 14:
                {
                    // Style 14 uses only fixed leather and strap colours; neither outfit nor
                    // accent is read.
                    Color leather = Hex("8a5a36");
                    Color strap = Hex("6a4428");
                    Cube(m.torso, new Vector3(0f, 0.32f, 0f), new Vector3(bodyW + 0.03f, 0.54f, bodyD + 0.03f), leather, false, false, true, "v");
                    // Three straps across the chest at y 0.14, 0.30 and 0.46, each 0.8 bodyW wide.
                    for (int i = 0; i < 3; i++)
                        Cube(m.torso, new Vector3(0f, 0.14f + i * 0.16f, bodyD / 2f + 0.02f), new Vector3(bodyW * 0.8f, 0.04f, 0.02f), strap, false, false, true, "v");
                    // One vertical strip on the -x side at -0.25 bodyW.
                    Cube(m.torso, new Vector3(-bodyW * 0.25f, 0.44f, bodyD / 2f + 0.03f), new Vector3(0.04f, 0.3f, 0.02f), Hex("3a2418"), false, false, true, "v");
                    // Strap-coloured shoulder bands on the arms, and knee bands on the legs at y
                    // -0.34.
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.02f, 0f), new Vector3(limb + 0.12f, 0.18f, limb + 0.14f), strap, false, false, true, "v");
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.34f, 0.03f), new Vector3(0.26f, 0.14f, 0.28f), strap, false, false, true, "v");
                    return;
                }

                case 15:
                {
                    Skirt(m, outfit, dark, 0.66f, 0.52f, 0.44f, false);
                    Cube(m.torso, new Vector3(0f, 0.1f, 0f), new Vector3(bodyW + 0.05f, 0.2f, bodyD + 0.05f), accent, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.12f, -bodyD / 2f - 0.08f), new Vector3(0.3f, 0.24f, 0.12f), accent, false, false, true, "v");
                    string[] flowers = { "ff8fc0", "ffffff", "ffd34d" };
                    for (int i = 0; i < 6; i++)
                        Cube(m.torso, new Vector3(-bodyW * 0.35f + i % 3 * bodyW * 0.35f, 0.28f + i / 3 * 0.2f, bodyD / 2f + 0.02f), new Vector3(0.07f, 0.07f, 0.02f), Hex(flowers[i % 3]), false, false, true, "v");
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        Cube(arm, new Vector3(0f, -0.42f, -0.06f), new Vector3(limb + 0.05f, 0.44f, limb + 0.22f), outfit, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.6f, -0.06f), new Vector3(limb + 0.06f, 0.04f, limb + 0.23f), accent, false, false, true, "v");
                    }
                    return;
                }

                case 16:
                case 19:
                {
                    // Styles 16 and 19 share this block; mantle is the outfit blended halfway
                    // toward a fixed colour.
                    Color mantle = Color.Lerp(outfit, Hex("5a4a3a"), 0.5f);
                    Color strap = Hex("5a3a22");
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.03f, 0.56f, bodyD + 0.03f), outfit, false, false, true, "v");
                    // A mantle across the back shoulders, bodyW + 0.12 wide, so it overhangs each
                    // side by 0.06. A longer panel hangs below it.
                    Cube(m.torso, new Vector3(0f, 0.56f, -bodyD / 2f - 0.04f), new Vector3(bodyW + 0.12f, 0.18f, 0.08f), mantle, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.28f, -bodyD / 2f - 0.06f), new Vector3(bodyW + 0.08f, 0.5f, 0.05f), mantle, false, false, true, "v");
                    // Diagonal strap across the chest, rotated 35 degrees about z. At 0.7 long it
                    // is longer than the 0.56-tall torso block.
                    Cube(m.torso, new Vector3(0f, 0.3f, bodyD / 2f + 0.02f), new Vector3(0.06f, 0.7f, 0.02f), strap, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 35f);
                    // Bag on the +x side centred at bodyW / 2 + 0.04. Its 0.12 width spans from
                    // 0.02 inside the torso's side to 0.1 outside it.
                    Cube(m.torso, new Vector3(bodyW / 2f + 0.04f, 0.02f, 0.04f), new Vector3(0.12f, 0.16f, 0.2f), strap, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.06f, 0f), new Vector3(bodyW + 0.05f, 0.08f, bodyD + 0.05f), Hex("6b4a2f"), false, false, true, "v");
                    // This is the only difference between the two styles: style 19 adds a skirt in
                    // outfit and accent.
                    if (style == 19)
                        Skirt(m, outfit, accent, 0.3f, 0.56f, 0.42f, true);
                    // Strap cuffs on the arms at -0.4, and boots on the legs at -0.56.
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.4f, 0f), new Vector3(limb + 0.04f, 0.12f, limb + 0.06f), strap, false, false, true, "v");
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.56f, 0.02f), new Vector3(0.26f, 0.24f, 0.3f), Hex("5a3a22"), false, false, true, "v");
                    return;
                }

                case 17:
                case 20:
                {
                    // Styles 17 and 20 share a torso block in the outfit darkened 15% and the
                    // boots. fur is the outfit 35% toward a fixed colour.
                    Color fur = Color.Lerp(outfit, Hex("c8a878"), 0.35f);
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW, 0.56f, bodyD), Color.Lerp(outfit, Color.black, 0.15f), false, false, true, "v");
                    // Style 17 adds a fur collar and chest layer, accent toggles and band, and two
                    // stacked blocks behind the back.
                    if (style == 17)
                    {
                        Cube(m.torso, new Vector3(0f, 0.56f, 0f), new Vector3(bodyW + 0.04f, 0.1f, bodyD + 0.04f), fur, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.36f, 0f), new Vector3(bodyW + 0.09f, 0.32f, bodyD + 0.08f), fur, false, false, true, "v");
                        // Six accent toggles spaced 0.18 bodyW apart, from -0.45 to +0.45 bodyW.
                        // For bodyW 0.66 that is -0.297 to 0.297.
                        for (int i = 0; i < 6; i++)
                            Cube(m.torso, new Vector3(-bodyW * 0.45f + i * bodyW * 0.18f, 0.16f, bodyD / 2f + 0.045f), new Vector3(0.04f, 0.08f, 0.02f), accent, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.33f, bodyD / 2f + 0.045f), new Vector3(bodyW + 0.06f, 0.04f, 0.015f), accent, false, false, true, "v");
                        // A wide flat piece with a smaller block on top, both 0.06 behind the back
                        // face.
                        Cube(m.torso, new Vector3(0f, 0.5f, -bodyD / 2f - 0.06f), new Vector3(0.42f, 0.04f, 0.34f), Hex("8a6a3a"), false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.53f, -bodyD / 2f - 0.06f), new Vector3(0.22f, 0.08f, 0.18f), Hex("8a6a3a"), false, false, true, "v");
                    }
                    else
                    {
                        // Style 20 adds a fur back drape with a block above it, a belt with three
                        // pouches, and a skirt.
                        Cube(m.torso, new Vector3(0f, 0.3f, -bodyD / 2f - 0.05f), new Vector3(bodyW + 0.14f, 0.62f, 0.06f), fur, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.62f, -bodyD / 2f - 0.08f), new Vector3(0.36f, 0.16f, 0.14f), fur, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.06f, 0f), new Vector3(bodyW + 0.05f, 0.07f, bodyD + 0.05f), Hex("6b4a2f"), false, false, true, "v");
                        // Three pouches on the belt at x = -0.3, 0 and +0.3 bodyW.
                        for (int i = 0; i < 3; i++)
                            Cube(m.torso, new Vector3(-bodyW * 0.3f + i * bodyW * 0.3f, 0f, bodyD / 2f + 0.04f), new Vector3(0.1f, 0.1f, 0.06f), Hex("8a5a36"), false, false, true, "v");
                        Skirt(m, outfit, accent, 0.42f, 0.55f, 0.42f, false);
                    }
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.56f, 0.02f), new Vector3(0.26f, 0.24f, 0.3f), Hex("4a3020"), false, false, true, "v");
                    return;
                }

                case 18:
                case 21:
                {
                    // Styles 18 and 21 share a pale shirt (the outfit 25% toward white), cuffs and
                    // boots.
                    Color leather = Hex("7a5232");
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.02f, 0.56f, bodyD + 0.02f), Color.Lerp(outfit, Color.white, 0.25f), false, false, true, "v");
                    // Style 18 adds two leather front panels with pocket flaps and an accent
                    // collar. Style 21 adds a leather waist wrap, fixed-colour bars and a darker
                    // skirt.
                    if (style == 18)
                    {
                        Cube(m.torso, new Vector3(-bodyW * 0.27f, 0.3f, bodyD / 2f + 0.02f), new Vector3(bodyW * 0.42f, 0.5f, 0.02f), leather, false, false, true, "v");
                        Cube(m.torso, new Vector3(bodyW * 0.27f, 0.3f, bodyD / 2f + 0.02f), new Vector3(bodyW * 0.42f, 0.5f, 0.02f), leather, false, false, true, "v");
                        // Two rows of flaps, one per side, at y 0.18 and 0.38 and x = ±0.27 bodyW,
                        // over the panel centres.
                        for (int row = 0; row < 2; row++)
                        {
                            foreach (float side in new[] { -1f, 1f })
                                Cube(m.torso, new Vector3(side * bodyW * 0.27f, 0.18f + row * 0.2f, bodyD / 2f + 0.04f), new Vector3(0.12f, 0.1f, 0.03f), Hex("5a3a22"), false, false, true, "v");
                        }
                        // The collar is bodyD + 0.1 deep and centred 0.02 forward, so it sticks
                        // out 0.07 at the front and 0.03 at the back.
                        Cube(m.torso, new Vector3(0f, 0.66f, 0.02f), new Vector3(bodyW * 0.7f, 0.12f, bodyD + 0.1f), accent, false, false, true, "v");
                    }
                    else
                    {
                        Cube(m.torso, new Vector3(0f, 0.2f, 0f), new Vector3(bodyW + 0.04f, 0.3f, bodyD + 0.04f), leather, false, false, true, "v");
                        // Three fixed-colour bars at y 0.10, 0.19 and 0.28.
                        for (int i = 0; i < 3; i++)
                            Cube(m.torso, new Vector3(0f, 0.1f + i * 0.09f, bodyD / 2f + 0.03f), new Vector3(0.14f, 0.02f, 0.02f), Hex("e0b84a"), false, false, true, "v");
                        // The skirt takes the outfit darkened 20%, with leather as its second
                        // colour.
                        Skirt(m, Color.Lerp(outfit, Color.black, 0.2f), leather, 0.3f, 0.56f, 0.42f, false);
                    }
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.46f, 0f), new Vector3(limb + 0.04f, 0.14f, limb + 0.06f), Hex("6b4a2f"), false, false, true, "v");
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.56f, 0.02f), new Vector3(0.27f, 0.26f, 0.3f), Hex("4a3020"), false, false, true, "v");
                    return;
                }

                case 22:
                {
                    // Style 22 is a cropped outfit top over a skin-coloured midriff, black straps
                    // with silver fittings, and a long dark back panel. It also adds belts, studs
                    // and a flap on the hips, and a laced boot on each leg. trim is the outfit 22%
                    // toward white.
                    Color skin = look.Skin;
                    Color strapBlack = Hex("161219");
                    Color silver = Hex("c9ced8");
                    Color trim = Color.Lerp(outfit, Color.white, 0.22f);
                    // Same TeamEmblem lookup as style 2: it is skipped when absent and deactivated
                    // when present.
                    Transform emblem = m.torso.Find("TeamEmblem");
                    if (emblem != null) emblem.gameObject.SetActive(false);
                    // The top covers y 0.26 to 0.58. The skin midriff below spans 0.08 to 0.26 and
                    // is bodyW - 0.05 by bodyD - 0.03, so it is inset from the top's edges.
                    Cube(m.torso, new Vector3(0f, 0.42f, 0f), new Vector3(bodyW + 0.02f, 0.32f, bodyD + 0.02f), outfit, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.56f, bodyD / 2f + 0.012f), new Vector3(bodyW * 0.62f, 0.05f, 0.02f), trim, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.17f, 0f), new Vector3(bodyW - 0.05f, 0.18f, bodyD - 0.03f), skin, false, false, true, "v");
                    // A black band at y 0.28, just over the seam between top and midriff, with a
                    // silver square on it at x 0.09.
                    Cube(m.torso, new Vector3(0f, 0.28f, 0f), new Vector3(bodyW + 0.04f, 0.045f, bodyD + 0.04f), strapBlack, false, false, true, "v");
                    Cube(m.torso, new Vector3(0.09f, 0.28f, bodyD / 2f + 0.03f), new Vector3(0.06f, 0.06f, 0.02f), silver, false, false, true, "v");
                    // Two straps up the chest at x ±0.12, each rotated side * 14 degrees so they
                    // lean opposite ways.
                    foreach (float side in new[] { -1f, 1f })
                        Cube(m.torso, new Vector3(side * 0.12f, 0.44f, bodyD / 2f + 0.022f), new Vector3(0.035f, 0.32f, 0.015f), strapBlack, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, side * 14f);
                    // A small silver cross: an upright 0.02 by 0.1, and a bar 0.07 by 0.02 that
                    // sits 0.002 further out.
                    Cube(m.torso, new Vector3(0f, 0.5f, bodyD / 2f + 0.03f), new Vector3(0.02f, 0.1f, 0.012f), silver, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.47f, bodyD / 2f + 0.032f), new Vector3(0.07f, 0.02f, 0.012f), silver, false, false, true, "v");
                    // The dark back panel runs from -0.25 to 0.61 and is bodyW + 0.16 wide. The
                    // outfit hem below it at -0.22 is wider still (bodyW + 0.22) and 0.015 further
                    // back.
                    Cube(m.torso, new Vector3(0f, 0.18f, -bodyD / 2f - 0.035f), new Vector3(bodyW + 0.16f, 0.86f, 0.05f), dark, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, -0.22f, -bodyD / 2f - 0.05f), new Vector3(bodyW + 0.22f, 0.12f, 0.05f), outfit, false, false, true, "v");
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // Dark side panels at ±(bodyW / 2 + 0.035), just outside the torso sides,
                        // each with a silver stud near its front edge at -0.1.
                        Cube(m.torso, new Vector3(side * (bodyW / 2f + 0.035f), 0.16f, -0.02f), new Vector3(0.05f, 0.8f, bodyD + 0.02f), dark, false, false, true, "v");
                        Cube(m.torso, new Vector3(side * (bodyW / 2f + 0.036f), -0.1f, bodyD / 2f - 0.02f), new Vector3(0.055f, 0.04f, 0.04f), silver, false, false, true, "v");
                    }
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        // Per arm, top to bottom: a skin shoulder, an outfit sleeve from -0.16 to
                        // -0.52 with a trim band at -0.18, and a black wrist band at -0.54. A
                        // silver stud sits on the band's front face at limb / 2 + 0.05.
                        Cube(arm, new Vector3(0f, -0.07f, 0f), new Vector3(limb + 0.05f, 0.17f, limb + 0.08f), skin, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.34f, 0f), new Vector3(limb + 0.13f, 0.36f, limb + 0.15f), outfit, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.18f, 0f), new Vector3(limb + 0.15f, 0.06f, limb + 0.17f), trim, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.54f, 0f), new Vector3(limb + 0.07f, 0.09f, limb + 0.09f), strapBlack, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.54f, limb / 2f + 0.05f), new Vector3(0.04f, 0.04f, 0.01f), silver, false, false, true, "v");
                    }
                    // The skirt comes first. The pieces after it pass m.hips instead of m.torso,
                    // so their offsets are given relative to the hips.
                    Skirt(m, outfit, dark, 0.3f, 0.56f, 0.42f, false);
                    Cube(m.hips, new Vector3(0f, 0.02f, 0f), new Vector3(0.6f, 0.06f, 0.46f), strapBlack, false, false, true, "v");
                    // A second, slightly larger belt dropped to -0.08 and tilted -7 degrees about
                    // z.
                    Cube(m.hips, new Vector3(0.02f, -0.08f, 0f), new Vector3(0.64f, 0.045f, 0.5f), strapBlack, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -7f);
                    Cube(m.hips, new Vector3(0.12f, 0.02f, 0.235f), new Vector3(0.07f, 0.06f, 0.02f), silver, false, false, true, "v");
                    // Seven silver studs in a hanging arc. t = i / 6 runs from 0 to 1, x goes from
                    // -0.22 to 0.22, and y = -0.14 - sin(πt) * 0.1. The ends sit at -0.14 and the
                    // middle stud (i = 3, t = 0.5) dips to -0.24.
                    for (int i = 0; i < 7; i++)
                    {
                        float t = i / 6f;
                        Cube(m.hips, new Vector3(-0.22f + t * 0.44f, -0.14f - Mathf.Sin(t * Mathf.PI) * 0.1f, 0.27f), new Vector3(0.05f, 0.035f, 0.02f), silver, false, false, true, "v");
                    }
                    // A single outfit flap on the -x side at -0.28, reaching from -0.07 to -0.69,
                    // with a dark edge at -0.7.
                    Cube(m.hips, new Vector3(-0.28f, -0.38f, 0.05f), new Vector3(0.1f, 0.62f, 0.36f), outfit, false, false, true, "v");
                    Cube(m.hips, new Vector3(-0.28f, -0.7f, 0.05f), new Vector3(0.1f, 0.05f, 0.36f), dark, false, false, true, "v");
                    // Four silver studs down the +x side at y -0.20, -0.27, -0.34 and -0.41.
                    for (int i = 0; i < 4; i++)
                        Cube(m.hips, new Vector3(0.3f, -0.2f - i * 0.07f, 0.12f), new Vector3(0.03f, 0.05f, 0.03f), silver, false, false, true, "v");
                    // legW is a leg width kept separate from limb: 0.22 for fem and 0.26
                    // otherwise. boot is the outfit 25% toward black.
                    float legW = fem ? 0.22f : 0.26f;
                    Color boot = Color.Lerp(outfit, Color.black, 0.25f);
                    foreach (Transform leg in new[] { m.legL, m.legR })
                    {
                        // Per leg: skin thigh, boot from -0.39 to -0.73, a black cuff at -0.4 and
                        // three laces at -0.47, -0.55 and -0.63. The laces sit on the boot's front
                        // at legW / 2 + 0.06. Below come a black sole at -0.79 and a lighter toe
                        // cap pushed forward to z 0.18.
                        Cube(leg, new Vector3(0f, -0.25f, 0f), new Vector3(legW + 0.012f, 0.3f, legW + 0.032f), skin, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.56f, 0.02f), new Vector3(legW + 0.06f, 0.34f, legW + 0.08f), boot, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.4f, 0.02f), new Vector3(legW + 0.075f, 0.05f, legW + 0.095f), strapBlack, false, false, true, "v");
                        for (int i = 0; i < 3; i++)
                            Cube(leg, new Vector3(0f, -0.47f - i * 0.08f, legW / 2f + 0.065f), new Vector3(legW - 0.04f, 0.02f, 0.012f), strapBlack, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.79f, 0.05f), new Vector3(legW + 0.08f, 0.1f, legW + 0.16f), strapBlack, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.72f, 0.18f), new Vector3(legW + 0.02f, 0.09f, 0.06f), Color.Lerp(boot, Color.white, 0.18f), false, false, true, "v");
                    }
                    // Only the left leg gets this band and its silver buckle, so the two legs
                    // differ on purpose of the code as written.
                    Cube(m.legL, new Vector3(0f, -0.2f, 0f), new Vector3(legW + 0.04f, 0.05f, legW + 0.06f), strapBlack, false, false, true, "v");
                    Cube(m.legL, new Vector3(0f, -0.2f, legW / 2f + 0.035f), new Vector3(0.05f, 0.05f, 0.012f), silver, false, false, true, "v");
                    return;
                }

                case 23:
                {
                    // Style 23 uses six fixed colours and never reads outfit or accent. It hides
                    // TeamEmblem and layers cloth and plate over the torso, hips, arms and legs.
                    // It also hangs a segmented cape from a pivot.
                    Color cloth = Hex("f4f1ea");
                    Color plate = Hex("dcd8d0");
                    Color gold = Hex("e6bf4e");
                    Color darkGold = Hex("b8902e");
                    Color gem = Hex("9af6ff");
                    Color glow = Hex("fff0a8");
                    Transform emblem = m.torso.Find("TeamEmblem");
                    if (emblem != null) emblem.gameObject.SetActive(false);
                    // The base cloth is bodyW + 0.05 by bodyD + 0.05. The chest panel, plates,
                    // trim and emblem each step further forward, from 0.03 to 0.07 past the front
                    // face, so later layers sit on earlier ones.
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.05f, 0.6f, bodyD + 0.05f), cloth, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.4f, bodyD / 2f + 0.035f), new Vector3(bodyW * 0.8f, 0.3f, 0.03f), Color.Lerp(cloth, Color.white, 0.4f), false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.22f, bodyD / 2f + 0.03f), new Vector3(bodyW * 0.6f, 0.08f, 0.025f), plate, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.12f, bodyD / 2f + 0.03f), new Vector3(bodyW * 0.5f, 0.08f, 0.025f), plate, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.56f, bodyD / 2f + 0.04f), new Vector3(bodyW * 0.82f, 0.03f, 0.02f), gold, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.62f, 0f), new Vector3(bodyW * 0.62f, 0.08f, bodyD * 0.85f), gold, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.66f, -0.02f), new Vector3(bodyW * 0.5f, 0.06f, bodyD * 0.7f), cloth, false, false, true, "v");
                    // Emblem stack at y 0.38: a gold cross, a darkGold square turned 45 degrees
                    // into a diamond, and a smaller glow diamond in front at bodyD / 2 + 0.07.
                    // Like the gem pieces, the glow diamond passes true as the fifth Cube
                    // argument.
                    Cube(m.torso, new Vector3(0f, 0.38f, bodyD / 2f + 0.055f), new Vector3(0.05f, 0.2f, 0.015f), gold, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.38f, bodyD / 2f + 0.055f), new Vector3(0.2f, 0.05f, 0.015f), gold, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.38f, bodyD / 2f + 0.058f), new Vector3(0.12f, 0.12f, 0.015f), darkGold, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                    Cube(m.torso, new Vector3(0f, 0.38f, bodyD / 2f + 0.07f), new Vector3(0.07f, 0.07f, 0.015f), glow, true, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                    // Gold belt, with a cloth plate and a gem set 0.012 in front of it.
                    Cube(m.torso, new Vector3(0f, 0.04f, 0f), new Vector3(bodyW + 0.08f, 0.1f, bodyD + 0.08f), gold, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.04f, bodyD / 2f + 0.05f), new Vector3(0.12f, 0.1f, 0.02f), cloth, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.04f, bodyD / 2f + 0.062f), new Vector3(0.05f, 0.05f, 0.01f), gem, true, false, true, "v");
                    // Front tabard on the hips at bodyD / 2 + 0.02 forward, with a gold cross and
                    // a gold hem on it.
                    Cube(m.hips, new Vector3(0f, -0.2f, bodyD / 2f + 0.02f), new Vector3(0.26f, 0.44f, 0.02f), cloth, false, false, true, "v");
                    Cube(m.hips, new Vector3(0f, -0.2f, bodyD / 2f + 0.032f), new Vector3(0.03f, 0.36f, 0.01f), gold, false, false, true, "v");
                    Cube(m.hips, new Vector3(0f, -0.12f, bodyD / 2f + 0.032f), new Vector3(0.14f, 0.03f, 0.01f), gold, false, false, true, "v");
                    Cube(m.hips, new Vector3(0f, -0.4f, bodyD / 2f + 0.03f), new Vector3(0.26f, 0.03f, 0.02f), gold, false, false, true, "v");
                    // Mirrored plates at x ±0.24, tilted side * 8 degrees, each with a gold edge
                    // below at ±0.25 and the same tilt.
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(m.hips, new Vector3(side * 0.24f, -0.12f, 0.02f), new Vector3(0.16f, 0.26f, bodyD + 0.06f), plate, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, side * 8f);
                        Cube(m.hips, new Vector3(side * 0.25f, -0.25f, 0.02f), new Vector3(0.165f, 0.03f, bodyD + 0.07f), gold, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, side * 8f);
                    }
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        // side is -1 for the left arm and 1 for the right. It mirrors the shoulder
                        // pieces' x offsets and the fins' z tilt between the arms.
                        float side = arm == m.armL ? -1f : 1f;
                        Cube(arm, new Vector3(side * 0.03f, 0.02f, 0f), new Vector3(limb + 0.2f, 0.16f, limb + 0.22f), cloth, false, false, true, "v");
                        Cube(arm, new Vector3(side * 0.04f, -0.07f, 0f), new Vector3(limb + 0.22f, 0.06f, limb + 0.24f), plate, false, false, true, "v");
                        Cube(arm, new Vector3(side * 0.04f, -0.1f, 0f), new Vector3(limb + 0.23f, 0.025f, limb + 0.25f), gold, false, false, true, "v");
                        Cube(arm, new Vector3(side * 0.03f, 0.1f, 0f), new Vector3(limb + 0.14f, 0.04f, limb + 0.16f), gold, false, false, true, "v");
                        // Three gold fins per shoulder, each stepping out, up and back. i = 0 sits
                        // at x side * 0.12, y 0.16, z -0.04, with depth 0.14 and an x tilt of -20.
                        // i = 2 sits at side * 0.16, 0.26, -0.10, with depth 0.08 and a tilt of
                        // -36.
                        for (int i = 0; i < 3; i++)
                            Cube(arm, new Vector3(side * (0.12f + i * 0.02f), 0.16f + i * 0.05f, -0.04f - i * 0.03f), new Vector3(0.03f, 0.06f, 0.14f - i * 0.03f), gold, false, false, true, "v").transform.localRotation = Quaternion.Euler(-20f - i * 8f, 0f, side * -15f);
                        Cube(arm, new Vector3(side * 0.03f, 0.02f, limb / 2f + 0.115f), new Vector3(0.05f, 0.05f, 0.01f), gem, true, false, true, "v");
                        // Lower arm: a cloth sleeve from -0.24 to -0.48 with gold bands at -0.26
                        // and -0.47, then a plate bracer at -0.6 with a gold strip on its front.
                        Cube(arm, new Vector3(0f, -0.36f, 0f), new Vector3(limb + 0.05f, 0.24f, limb + 0.07f), cloth, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.26f, 0f), new Vector3(limb + 0.07f, 0.03f, limb + 0.09f), gold, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.47f, 0f), new Vector3(limb + 0.08f, 0.04f, limb + 0.1f), gold, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.6f, 0.005f), new Vector3(limb + 0.04f, 0.16f, limb + 0.045f), plate, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.6f, limb / 2f + 0.03f), new Vector3(limb * 0.6f, 0.03f, 0.01f), gold, false, false, true, "v");
                    }
                    // Legs use legW as in style 22: a cloth greave, a gold diamond with a gem at
                    // -0.3, a gold band, a plate boot and a darkGold sole edge.
                    float legW = fem ? 0.22f : 0.26f;
                    foreach (Transform leg in new[] { m.legL, m.legR })
                    {
                        Cube(leg, new Vector3(0f, -0.44f, 0.01f), new Vector3(legW + 0.05f, 0.36f, legW + 0.06f), cloth, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.3f, legW / 2f + 0.04f), new Vector3(0.12f, 0.12f, 0.04f), gold, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                        Cube(leg, new Vector3(0f, -0.3f, legW / 2f + 0.065f), new Vector3(0.04f, 0.04f, 0.01f), gem, true, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.62f, 0.02f), new Vector3(legW + 0.07f, 0.03f, legW + 0.08f), gold, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.72f, 0.05f), new Vector3(legW + 0.07f, 0.16f, legW + 0.14f), plate, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.785f, 0.05f), new Vector3(legW + 0.08f, 0.03f, legW + 0.16f), darkGold, false, false, true, "v");
                    }
                    // The cape hangs from its own pivot at the top of the back, tilted 6 degrees
                    // about x. Its rows are added to the pivot rather than the torso, and CapeSway
                    // goes on the pivot's GameObject.
                    Transform cape = Pivot(m.torso, new Vector3(0f, 0.6f, -bodyD / 2f - 0.05f), "PaladinCape");
                    cape.localRotation = Quaternion.Euler(6f, 0f, 0f);
                    // The gold bar and the two clasps below are added to the torso, not the cape
                    // pivot.
                    Cube(m.torso, new Vector3(0f, 0.6f, -bodyD / 2f - 0.03f), new Vector3(bodyW + 0.12f, 0.08f, 0.06f), gold, false, false, true, "v");
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(m.torso, new Vector3(side * (bodyW / 2f - 0.02f), 0.6f, bodyD / 2f + 0.03f), new Vector3(0.09f, 0.09f, 0.03f), gold, false, false, true, "v");
                        Cube(m.torso, new Vector3(side * (bodyW / 2f - 0.02f), 0.6f, bodyD / 2f + 0.045f), new Vector3(0.04f, 0.04f, 0.01f), gem, true, false, true, "v");
                    }
                    // Nine rows, each 0.035 wider and 0.15 lower than the last. Each row is 0.16
                    // tall, so neighbours overlap by 0.01. Row 0 is bodyW + 0.08 wide at y -0.07,
                    // and row 8 is bodyW + 0.36 at -1.27.
                    int rows = 9;
                    for (int r = 0; r < rows; r++)
                    {
                        float rowW = bodyW + 0.08f + r * 0.035f;
                        float rowY = -0.07f - r * 0.15f;
                        // Even rows use cloth; odd rows use cloth halfway to plate, chosen by r &
                        // 1.
                        Cube(cape, new Vector3(0f, rowY, 0f), new Vector3(rowW, 0.16f, 0.05f), (r & 1) == 0 ? cloth : Color.Lerp(cloth, plate, 0.5f), false, false, true, "v");
                        // Gold edge strips hug each row's sides at ±(rowW / 2 - 0.02) and are
                        // 0.005 deeper than the row.
                        foreach (float side in new[] { -1f, 1f })
                            Cube(cape, new Vector3(side * (rowW / 2f - 0.02f), rowY, -0.005f), new Vector3(0.04f, 0.16f, 0.055f), gold, false, false, true, "v");
                    }
                    // hemY and hemW repeat the last row's numbers (r = rows - 1). The hem sits 0.1
                    // below row 8 at -1.37 and matches its width, so changing rows or the per-row
                    // steps keeps them lined up.
                    float hemY = -0.07f - (rows - 1) * 0.15f - 0.1f;
                    float hemW = bodyW + 0.08f + (rows - 1) * 0.035f;
                    Cube(cape, new Vector3(0f, hemY, 0f), new Vector3(hemW, 0.06f, 0.06f), gold, false, false, true, "v");
                    // Five diamonds at the centres of five equal slices of the hem. For bodyW
                    // 0.66, hemW is 1.02, so x runs -0.408, -0.204, 0, 0.204, 0.408.
                    for (int i = 0; i < 5; i++)
                        Cube(cape, new Vector3(-hemW / 2f + (i + 0.5f) * hemW / 5f, hemY - 0.06f, 0f), new Vector3(0.07f, 0.07f, 0.05f), darkGold, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                    // crestZ -0.035 is past the rows' back face at -0.025, so the crest lies on
                    // the side away from the body. The darkGold diamond sits 0.002 nearer the
                    // rows, and the glow sits 0.008 further out.
                    float crestZ = -0.035f;
                    Cube(cape, new Vector3(0f, -0.45f, crestZ), new Vector3(0.06f, 0.42f, 0.01f), gold, false, false, true, "v");
                    Cube(cape, new Vector3(0f, -0.36f, crestZ), new Vector3(0.3f, 0.06f, 0.01f), gold, false, false, true, "v");
                    Cube(cape, new Vector3(0f, -0.36f, crestZ + 0.002f), new Vector3(0.2f, 0.2f, 0.008f), darkGold, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                    Cube(cape, new Vector3(0f, -0.36f, crestZ - 0.008f), new Vector3(0.08f, 0.08f, 0.008f), glow, true, false, true, "v");
                    // Four pairs of gem drops at y -0.75, -0.92, -1.09 and -1.26. Their x
                    // alternates between ±0.12 and ±0.17, because i % 2 * 0.05 adds 0.05 only for
                    // odd i. Each diamond has a thin drop 0.06 below it.
                    for (int i = 0; i < 4; i++)
                    {
                        float gemY = -0.75f - i * 0.17f;
                        foreach (float side in new[] { -1f, 1f })
                        {
                            Cube(cape, new Vector3(side * (0.12f + i % 2 * 0.05f), gemY, crestZ), new Vector3(0.05f, 0.05f, 0.008f), gem, true, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                            Cube(cape, new Vector3(side * (0.12f + i % 2 * 0.05f), gemY - 0.06f, crestZ), new Vector3(0.015f, 0.05f, 0.008f), gem, true, false, true, "v");
                        }
                    }
                    // CapeSway is added only after every row, hem and crest piece has been placed
                    // under the pivot.
                    cape.gameObject.AddComponent<CapeSway>();
                    return;
                }

                case 24:
                case 25:
                {
                    // Styles 24 and 25 build skin-coloured torso, arms and legs. bare (style 24)
                    // gets crease lines, a dark waistband and outfit shorts; style 25 gets a
                    // slimmer torso with outfit chest pieces. crease is skin 12% darker.
                    Color skin = look.Skin;
                    Color crease = Color.Lerp(skin, Color.black, 0.12f);
                    Transform emblem = m.torso.Find("TeamEmblem");
                    if (emblem != null) emblem.gameObject.SetActive(false);
                    bool bare = style == 24;
                    float legW = fem ? 0.22f : 0.26f;
                    // shoe is the accent 15% toward white and is used for both styles' soles.
                    Color shoe = Color.Lerp(accent, Color.white, 0.15f);
                    if (bare)
                    {
                        // These torso sizes are fixed numbers that don't use bodyW, bodyD or fem,
                        // so both builds get the same torso here.
                        Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(0.646f, 0.584f, 0.41f), skin, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.525f, 0f), new Vector3(0.71f, 0.17f, 0.415f), skin, false, false, true, "v");
                        // Crease lines sit at z 0.208, 0.003 in front of the 0.41-deep block's
                        // face at 0.205.
                        foreach (float side in new[] { -1f, 1f })
                            Cube(m.torso, new Vector3(side * 0.13f, 0.42f, 0.208f), new Vector3(0.2f, 0.012f, 0.01f), crease, false, false, true, "v");
                        // Two horizontal creases at y 0.18 and 0.27, and one vertical line centred
                        // at y 0.25 through them.
                        for (int i = 0; i < 2; i++)
                            Cube(m.torso, new Vector3(0f, 0.18f + i * 0.09f, 0.208f), new Vector3(0.16f, 0.01f, 0.01f), crease, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.25f, 0.208f), new Vector3(0.01f, 0.2f, 0.01f), crease, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.03f, 0f), new Vector3(0.67f, 0.095f, 0.415f), dark, false, false, true, "v");
                        Cube(m.torso, new Vector3(0.03f, 0f, 0.21f), new Vector3(0.02f, 0.08f, 0.01f), Color.white, false, false, true, "v");
                        Cube(m.torso, new Vector3(-0.03f, 0f, 0.21f), new Vector3(0.02f, 0.07f, 0.01f), Color.white, false, false, true, "v");
                    }
                    else
                    {
                        // The non-bare torso is three stacked skin blocks, 0.54, 0.46 and 0.5 wide
                        // from top to bottom. Mirrored outfit pieces go on the chest, and thin
                        // outfit straps are tilted -20 about x and side * -10 about z.
                        Cube(m.torso, new Vector3(0f, 0.4f, 0f), new Vector3(0.54f, 0.38f, 0.37f), skin, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.15f, 0f), new Vector3(0.46f, 0.22f, 0.33f), skin, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.03f, 0f), new Vector3(0.5f, 0.1f, 0.34f), skin, false, false, true, "v");
                        foreach (float side in new[] { -1f, 1f })
                        {
                            // The outfit pieces at z 0.185 with depth 0.04 span 0.165 to 0.205,
                            // straddling the 0.37-deep block's front face at 0.185. The light
                            // inner pieces sit on top at 0.206.
                            Cube(m.torso, new Vector3(side * 0.1f, 0.43f, 0.185f), new Vector3(0.17f, 0.12f, 0.04f), outfit, false, false, true, "v");
                            Cube(m.torso, new Vector3(side * 0.1f, 0.43f, 0.206f), new Vector3(0.07f, 0.05f, 0.005f), light, false, false, true, "v");
                            Cube(m.torso, new Vector3(side * 0.12f, 0.53f, 0.12f), new Vector3(0.025f, 0.12f, 0.025f), outfit, false, false, true, "v").transform.localRotation = Quaternion.Euler(-20f, 0f, side * -10f);
                        }
                        Cube(m.torso, new Vector3(0f, 0.43f, 0f), new Vector3(0.55f, 0.035f, 0.38f), outfit, false, false, true, "v");
                        Cube(m.torso, new Vector3(0f, 0.43f, 0.2f), new Vector3(0.04f, 0.04f, 0.03f), light, false, false, true, "v");
                    }
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        // Arms are skin for both styles; the shoulder block's height depends on
                        // fem (0.19 or 0.23).
                        Cube(arm, new Vector3(0f, -0.06f, 0f), new Vector3(limb + 0.07f, fem ? 0.19f : 0.23f, limb + 0.1f), skin, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.3f, 0f), new Vector3(limb + 0.012f, 0.43f, limb + 0.032f), skin, false, false, true, "v");
                    }
                    foreach (Transform leg in new[] { m.legL, m.legR })
                    {
                        // Per leg: a skin leg and foot, a sole in shoe colour, and two darker
                        // laces turned ±30 degrees about y.
                        Cube(leg, new Vector3(0f, -0.3f, 0f), new Vector3(legW + 0.012f, 0.6f, legW + 0.032f), skin, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.68f, 0.03f), new Vector3(legW + 0.03f, 0.2f, legW + 0.1f), skin, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.785f, 0.04f), new Vector3(legW + 0.05f, 0.035f, legW + 0.16f), shoe, false, false, true, "v");
                        foreach (float side in new[] { -1f, 1f })
                            Cube(leg, new Vector3(side * 0.05f, -0.75f, 0.1f), new Vector3(0.025f, 0.025f, 0.12f), Color.Lerp(shoe, Color.black, 0.3f), false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, side * 30f, 0f);
                        // bare adds outfit shorts with an accent side stripe, a dark hem at -0.33,
                        // and three light dots stepping diagonally: x -0.07, 0, 0.07 at y -0.08,
                        // -0.16, -0.24.
                        if (bare)
                        {
                            Cube(leg, new Vector3(0f, -0.17f, 0f), new Vector3(legW + 0.04f, 0.34f, legW + 0.06f), outfit, false, false, true, "v");
                            // stripeSide is -1 on the left leg and 1 on the right, so the stripe
                            // lands on opposite x sides of the two legs.
                            float stripeSide = leg == m.legL ? -1f : 1f;
                            Cube(leg, new Vector3(stripeSide * (legW / 2f + 0.022f), -0.17f, 0f), new Vector3(0.012f, 0.34f, 0.06f), accent, false, false, true, "v");
                            Cube(leg, new Vector3(0f, -0.33f, 0f), new Vector3(legW + 0.045f, 0.03f, legW + 0.065f), dark, false, false, true, "v");
                            for (int i = 0; i < 3; i++)
                                Cube(leg, new Vector3((i - 1) * 0.07f, -0.08f - i * 0.08f, legW / 2f + 0.032f), new Vector3(0.04f, 0.04f, 0.008f), light, false, false, true, "v");
                        }
                        else
                        {
                            // Style 25 only gets a short outfit band at the top of each leg, plus
                            // the hip band below.
                            Cube(leg, new Vector3(0f, -0.04f, 0f), new Vector3(legW + 0.03f, 0.09f, legW + 0.05f), outfit, false, false, true, "v");
                        }
                    }
                    // An outfit hip band with light side tabs at ±0.25, added only for style 25.
                    if (!bare)
                    {
                        Cube(m.hips, new Vector3(0f, -0.01f, 0f), new Vector3(0.48f, 0.08f, 0.35f), outfit, false, false, true, "v");
                        foreach (float side in new[] { -1f, 1f })
                            Cube(m.hips, new Vector3(side * 0.25f, -0.03f, 0f), new Vector3(0.03f, 0.06f, 0.06f), light, false, false, true, "v");
                    }
                    return;
                }

                case 26:
                {
                    // Style 26 uses fixed shirt, vest, belt, strap and pack colours, so neither
                    // outfit nor accent changes it. It adds shirt sleeves, a vest of front, back
                    // and side panels, shoulder straps and a pack on the back.
                    Color shirt = Hex("f2eee4");
                    Color vest = Hex("7a5236");
                    Color belt = Hex("4e3220");
                    Color strap = Hex("5a3a22");
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.02f, 0.56f, bodyD + 0.02f), shirt, false, false, true, "v");
                    foreach (Transform arm in new[] { m.armL, m.armR })
                        Cube(arm, new Vector3(0f, -0.12f, 0f), new Vector3(limb + 0.04f, 0.26f, limb + 0.04f), shirt, false, false, true, "v");
                    // Front vest halves at ±0.3 bodyW, each 0.36 bodyW wide, leaving a 0.24 bodyW
                    // opening down the centre.
                    foreach (float side in new[] { -1f, 1f })
                        Cube(m.torso, new Vector3(side * bodyW * 0.3f, 0.32f, bodyD / 2f + 0.012f), new Vector3(bodyW * 0.36f, 0.5f, 0.025f), vest, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.32f, -bodyD / 2f - 0.012f), new Vector3(bodyW + 0.03f, 0.5f, 0.025f), vest, false, false, true, "v");
                    foreach (float side in new[] { -1f, 1f })
                        Cube(m.torso, new Vector3(side * (bodyW / 2f + 0.01f), 0.32f, 0f), new Vector3(0.025f, 0.5f, bodyD + 0.03f), vest, false, false, true, "v");
                    // Straps at ±0.26 bodyW run up the front and over the shoulder at y 0.6. Their
                    // bodyD + 0.06 depth wraps them from front to back.
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(m.torso, new Vector3(side * bodyW * 0.26f, 0.42f, bodyD / 2f + 0.03f), new Vector3(0.06f, 0.32f, 0.02f), strap, false, false, true, "v");
                        Cube(m.torso, new Vector3(side * bodyW * 0.26f, 0.6f, 0f), new Vector3(0.06f, 0.03f, bodyD + 0.06f), strap, false, false, true, "v");
                    }
                    Cube(m.torso, new Vector3(0f, 0.06f, 0f), new Vector3(bodyW + 0.05f, 0.08f, bodyD + 0.05f), belt, false, false, true, "v");
                    Color pack = Hex("8a6440");
                    // The pack is centred 0.13 behind the back face, and its 0.22 depth fills from
                    // 0.02 to 0.24 behind it. The pocket at 0.25 sticks out to 0.275.
                    Cube(m.torso, new Vector3(0f, 0.32f, -bodyD / 2f - 0.13f), new Vector3(bodyW * 0.78f, 0.46f, 0.22f), pack, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.5f, -bodyD / 2f - 0.13f), new Vector3(bodyW * 0.8f, 0.12f, 0.24f), Color.Lerp(pack, Color.black, 0.2f), false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.22f, -bodyD / 2f - 0.25f), new Vector3(bodyW * 0.5f, 0.18f, 0.05f), Color.Lerp(pack, Color.white, 0.08f), false, false, true, "v");
                    // A fixed-colour block across the top of the pack at y 0.62, held by two strap
                    // bands at ±0.3 bodyW.
                    Cube(m.torso, new Vector3(0f, 0.62f, -bodyD / 2f - 0.13f), new Vector3(bodyW * 0.92f, 0.12f, 0.13f), Hex("a83a2a"), false, false, true, "v");
                    foreach (float side in new[] { -1f, 1f })
                        Cube(m.torso, new Vector3(side * bodyW * 0.3f, 0.62f, -bodyD / 2f - 0.13f), new Vector3(0.03f, 0.13f, 0.14f), strap, false, false, true, "v");
                    return;
                }

                case 27:
                {
                    // Style 27: an outfit tunic with a light front strip and gold buttons, an
                    // accent collar, a belt with a hanging tab, a skirt, sleeves with cuffs, and
                    // an eight-row cape.
                    Color belt = Hex("e4e8f0");
                    Color gold = Hex("e2b65a");
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.02f, 0.58f, bodyD + 0.02f), outfit, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.32f, bodyD / 2f + 0.02f), new Vector3(0.12f, 0.52f, 0.01f), light, false, false, true, "v");
                    // Gold buttons at y 0.12, 0.24, 0.36 and 0.48.
                    for (int i = 0; i < 4; i++)
                        Cube(m.torso, new Vector3(0f, 0.12f + i * 0.12f, bodyD / 2f + 0.028f), new Vector3(0.05f, 0.05f, 0.008f), gold, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.6f, 0f), new Vector3(bodyW * 0.78f, 0.1f, bodyD * 0.95f), accent, false, false, true, "v");
                    // Collar points at x ±0.12, turned side * -25 degrees.
                    foreach (float side in new[] { -1f, 1f })
                        Cube(m.torso, new Vector3(side * 0.12f, 0.6f, bodyD / 2f + 0.01f), new Vector3(0.14f, 0.06f, 0.03f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, side * -25f);
                    Cube(m.torso, new Vector3(0f, 0.06f, 0f), new Vector3(bodyW + 0.05f, 0.09f, bodyD + 0.05f), belt, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, -0.02f, bodyD / 2f + 0.03f), new Vector3(0.08f, 0.24f, 0.02f), belt, false, false, true, "v");
                    // Both skirt size arguments depend on fem, and fem itself is passed as the
                    // last argument, so all three vary with the build.
                    Skirt(m, outfit, accent, fem ? 0.78f : 0.72f, fem ? 0.56f : 0.66f, 0.44f, fem);
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        Cube(arm, new Vector3(0f, -0.3f, 0f), new Vector3(limb + 0.02f, 0.42f, limb + 0.04f), outfit, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.5f, 0f), new Vector3(limb + 0.12f, 0.14f, limb + 0.16f), light, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.57f, 0f), new Vector3(limb + 0.13f, 0.03f, limb + 0.17f), accent, false, false, true, "v");
                    }
                    // Cape pivot at the top of the back, tilted 5 degrees about x.
                    Transform cape = Pivot(m.torso, new Vector3(0f, 0.6f, -bodyD / 2f - 0.04f), "ElfCape");
                    cape.localRotation = Quaternion.Euler(5f, 0f, 0f);
                    // Rows step down 0.15 and 0.004 further back each time (z -0.01 to -0.038), so
                    // each lower row lies behind the one above. Widths grow by 0.03 per row. The
                    // last row (i == 7) is accent; the rest are the outfit 12% toward white.
                    for (int i = 0; i < 8; i++)
                        Cube(cape, new Vector3(0f, -0.08f - i * 0.15f, -0.01f - i * 0.004f), new Vector3(bodyW + 0.05f + i * 0.03f, 0.16f, 0.025f), i == 7 ? accent : Color.Lerp(outfit, Color.white, 0.12f), false, false, true, "v");
                    cape.gameObject.AddComponent<CapeSway>();
                    return;
                }

                case 28:
                {
                    Color leather = Hex("5a4030");
                    // Style 28: green is the outfit 55% toward a fixed colour, so the fixed value
                    // outweighs the outfit. Leather and gold are fixed.
                    Color green = Color.Lerp(outfit, Hex("3f6b3a"), 0.55f);
                    Color gold = Hex("e2b65a");
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.03f, 0.56f, bodyD + 0.03f), green, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.25f, bodyD / 2f + 0.025f), new Vector3(bodyW * 0.55f, 0.4f, 0.01f), Color.Lerp(green, Color.black, 0.15f), false, false, true, "v");
                    // Diagonal leather strap, rotated 38 degrees about z and 0.72 long.
                    Cube(m.torso, new Vector3(0f, 0.32f, bodyD / 2f + 0.035f), new Vector3(0.07f, 0.72f, 0.02f), leather, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 38f);
                    Cube(m.torso, new Vector3(0f, 0.05f, 0f), new Vector3(bodyW + 0.06f, 0.09f, bodyD + 0.06f), leather, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.05f, bodyD / 2f + 0.04f), new Vector3(0.08f, 0.08f, 0.02f), gold, false, false, true, "v");
                    // Here the skirt's size arguments come from bodyW - 0.02 and bodyD + 0.02, so
                    // this skirt scales with the build.
                    Skirt(m, green, leather, 0.3f, bodyW - 0.02f, bodyD + 0.02f, false);
                    Cube(m.torso, new Vector3(0f, 0.5f, -bodyD / 2f - 0.07f), new Vector3(0.36f, 0.24f, 0.12f), Color.Lerp(green, Color.black, 0.25f), false, false, true, "v");
                    // A tall leather block behind the back on the +x side, tilted -20 degrees. The
                    // three thin pieces above it use the same tilt at x 0.2, 0.225 and 0.25.
                    Cube(m.torso, new Vector3(0.12f, 0.32f, -bodyD / 2f - 0.1f), new Vector3(0.12f, 0.5f, 0.12f), leather, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -20f);
                    for (int i = 0; i < 3; i++)
                        Cube(m.torso, new Vector3(0.2f + i * 0.025f, 0.62f, -bodyD / 2f - 0.1f), new Vector3(0.025f, 0.16f, 0.025f), Hex("f2f0e8"), false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -20f);
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        Cube(arm, new Vector3(0f, -0.3f, 0f), new Vector3(limb + 0.02f, 0.42f, limb + 0.04f), Color.Lerp(green, Color.white, 0.1f), false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.45f, 0f), new Vector3(limb + 0.05f, 0.18f, limb + 0.07f), leather, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.45f, limb / 2f + 0.04f), new Vector3(0.05f, 0.1f, 0.01f), gold, false, false, true, "v");
                    }
                    foreach (Transform leg in new[] { m.legL, m.legR })
                        Cube(leg, new Vector3(0f, -0.55f, 0.02f), new Vector3(0.27f, 0.36f, 0.3f), leather, false, false, true, "v");
                    // Six-row cape on its own pivot, tilted 6 degrees. Widths grow 0.04 per row,
                    // all rows sit at z -0.03, and the last row (i == 5) is leather.
                    Transform cape = Pivot(m.torso, new Vector3(0f, 0.58f, -bodyD / 2f - 0.06f), "RangerCape");
                    cape.localRotation = Quaternion.Euler(6f, 0f, 0f);
                    for (int i = 0; i < 6; i++)
                        Cube(cape, new Vector3(0f, -0.12f - i * 0.15f, -0.03f), new Vector3(bodyW + 0.02f + i * 0.04f, 0.16f, 0.025f), i == 5 ? leather : green, false, false, true, "v");
                    cape.gameObject.AddComponent<CapeSway>();
                    return;
                }

                case 29:
                {
                    Color trimWhite = Hex("e4e8f0");
                    // Style 29: pale is the outfit 45% toward white, and pieces alternate between
                    // outfit and pale with a fixed trim. The skirt's first size argument, 0.86, is
                    // the largest in this method.
                    Color pale = Color.Lerp(outfit, Color.white, 0.45f);
                    Cube(m.torso, new Vector3(0f, 0.34f, 0f), new Vector3(bodyW + 0.02f, 0.5f, bodyD + 0.02f), pale, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.44f, bodyD / 2f + 0.02f), new Vector3(0.3f, 0.2f, 0.01f), outfit, false, false, true, "v");
                    // Three trim lines at x -0.08, 0 and 0.08, fanned by (i - 1) * -18 to 18, 0
                    // and -18 degrees.
                    for (int i = 0; i < 3; i++)
                        Cube(m.torso, new Vector3((i - 1) * 0.08f, 0.44f, bodyD / 2f + 0.028f), new Vector3(0.02f, 0.18f, 0.006f), trimWhite, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, (i - 1) * -18f);
                    Cube(m.torso, new Vector3(0f, 0.22f, 0f), new Vector3(bodyW + 0.05f, 0.06f, bodyD + 0.05f), trimWhite, false, false, true, "v");
                    Cube(m.torso, new Vector3(0f, 0.05f, 0f), new Vector3(bodyW + 0.03f, 0.18f, bodyD + 0.03f), outfit, false, false, true, "v");
                    Skirt(m, outfit, pale, 0.86f, 0.56f, 0.46f, true);
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        Cube(arm, new Vector3(0f, -0.24f, 0f), new Vector3(limb + 0.02f, 0.3f, limb + 0.04f), pale, false, false, true, "v");
                        // A wide sleeve at -0.5, set 0.03 back and limb + 0.2 deep, with a pale
                        // cuff at -0.66 set further back.
                        Cube(arm, new Vector3(0f, -0.5f, -0.03f), new Vector3(limb + 0.16f, 0.26f, limb + 0.2f), outfit, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.66f, -0.06f), new Vector3(limb + 0.17f, 0.08f, limb + 0.16f), pale, false, false, true, "v");
                    }
                    return;
                }

                case 30:
                {
                    // Style 30: a dark outfit base, four stacked chest plates with gold trim, a
                    // ring of pieces around the hips, armoured shoulders and boots, and a six-row
                    // cape. leaf is the outfit 40% toward a fixed colour.
                    Color plate = Hex("e8e4da");
                    Color gold = Hex("e2b65a");
                    Color leaf = Color.Lerp(outfit, Hex("6a9a5a"), 0.4f);
                    Cube(m.torso, new Vector3(0f, 0.3f, 0f), new Vector3(bodyW + 0.04f, 0.58f, bodyD + 0.04f), Color.Lerp(outfit, Color.black, 0.2f), false, false, true, "v");
                    // Plate rows at y 0.14, 0.26, 0.38 and 0.50. rowW = bodyW * (0.8 - |i - 2| *
                    // 0.08) peaks at i = 2, giving 0.64, 0.72, 0.80 and 0.72 bodyW, which is
                    // 0.422, 0.475, 0.528 and 0.475 for bodyW 0.66.
                    for (int i = 0; i < 4; i++)
                    {
                        float rowY = 0.14f + i * 0.12f;
                        float rowW = bodyW * (0.8f - Mathf.Abs(i - 2f) * 0.08f);
                        Cube(m.torso, new Vector3(0f, rowY, bodyD / 2f + 0.03f), new Vector3(rowW, 0.1f, 0.03f), plate, false, false, true, "v");
                        // These gold trims, the centre line and the knee strips pass false as the
                        // seventh Cube argument; every other piece in this method passes true.
                        // Each trim is rowW scaled by HeadScale.
                        Cube(m.torso, new Vector3(0f, rowY - 0.045f, bodyD / 2f + 0.045f), new Vector3(rowW * HeadScale, 0.015f, 0.01f), gold, false, false, false, "v");
                    }
                    Cube(m.torso, new Vector3(0f, 0.36f, bodyD / 2f + 0.05f), new Vector3(0.025f, 0.46f, 0.01f), gold, false, false, false, "v");
                    Cube(m.torso, new Vector3(0f, 0.05f, 0f), new Vector3(bodyW + 0.06f, 0.1f, bodyD + 0.06f), gold, false, false, true, "v");
                    // The ring gets its own pivot under m.hips at the origin, so its eight pieces
                    // hang from that pivot rather than directly from the hips.
                    Transform leafSkirt = Pivot(m.hips, Vector3.zero, "LeafSkirt");
                    for (int i = 0; i < 8; i++)
                    {
                        // Eight pieces at 45-degree steps on an ellipse with x radius 0.42 bodyW
                        // and z radius 0.5 bodyD. The y rotation equals the angle, so each piece's
                        // thin z side points away from the centre. An 8-degree tilt is split
                        // between x and z by cos and sin. For i = 0: position (0, -0.16, 0.5
                        // bodyD), rotation (-8, 0, 0). For i = 2: position (0.42 bodyW, -0.16, 0),
                        // rotation (0, 90, 8). Even i are plate, odd i are leaf.
                        float ang = i * Mathf.PI * 2f / 8f;
                        Cube(leafSkirt, new Vector3(Mathf.Sin(ang) * (bodyW * 0.42f), -0.16f, Mathf.Cos(ang) * (bodyD * 0.5f)), new Vector3(0.18f, 0.32f, 0.04f), i % 2 == 0 ? plate : leaf, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(-8f * Mathf.Cos(ang), ang * Mathf.Rad2Deg, 8f * Mathf.Sin(ang));
                    }
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        // Per arm: a plate shoulder with a gold band on top, a leaf-coloured
                        // sleeve, and a plate bracer at -0.46.
                        Cube(arm, new Vector3(0f, -0.05f, 0f), new Vector3(limb + 0.16f, 0.16f, limb + 0.18f), plate, false, false, true, "v");
                        Cube(arm, new Vector3(0f, 0.035f, 0f), new Vector3(limb + 0.1f, 0.03f, limb + 0.12f), gold, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.3f, 0f), new Vector3(limb + 0.02f, 0.42f, limb + 0.04f), leaf, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.46f, 0f), new Vector3(limb + 0.06f, 0.16f, limb + 0.08f), plate, false, false, true, "v");
                    }
                    foreach (Transform leg in new[] { m.legL, m.legR })
                    {
                        Cube(leg, new Vector3(0f, -0.56f, 0.02f), new Vector3(0.28f, 0.32f, 0.31f), plate, false, false, true, "v");
                        Cube(leg, new Vector3(0f, -0.42f, 0.17f), new Vector3(0.12f, 0.03f, 0.01f), gold, false, false, false, "v");
                    }
                    // Cape pivot 0.05 behind the back, tilted 6 degrees. The six rows widen by
                    // 0.03 each, and the last (i == 5) is gold.
                    Transform cape = Pivot(m.torso, new Vector3(0f, 0.6f, -bodyD / 2f - 0.05f), "ElfArmorCape");
                    cape.localRotation = Quaternion.Euler(6f, 0f, 0f);
                    for (int i = 0; i < 6; i++)
                        Cube(cape, new Vector3(0f, -0.1f - i * 0.15f, -0.02f), new Vector3(bodyW + 0.04f + i * 0.03f, 0.16f, 0.025f), i == 5 ? gold : outfit, false, false, true, "v");
                    cape.gameObject.AddComponent<CapeSway>();
                    return;
                }

                // Style numbers without a recipe, including 0, return without adding anything.
                default:
                    return;
            }
        }
    }
}
