/*
 * Builds voxel-style models for party items out of boxes, rings, balls and dice, all placed as
 * local offsets under the Transform passed in, so each model follows that parent. BuildShotModel
 * has its own shapes for a few item ids and hands the rest to BuildItemModel. BuildItemModel
 * covers ids 0 to 24, passes 17 on to BuildIceCage and the steal id on to BuildShadowHand, and
 * shows a plain grey cube for anything else. LightOf maps a theme number to a fresh sun, sky and
 * fog set, and PartyFlash only ever raises the shared partyFlash level.
 */
using Unity.Collections;
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Picks the shot shape for item id it and builds it under t. Ids 12, the hook, the steal
        /// id, 19, 17 and 22 get their own build here. 13, 2 and every other id fall through to the
        /// same pieces BuildItemModel makes. ItHook and ItSteal are constants, so they must differ
        /// from every literal case in this switch, or it will not compile.
        /// </summary>
        static void BuildShotModel(int it, Transform t)
        {
            switch (it)
            {
                // The handle is 1.1 long along z, centered on the origin, so it spans -0.55 to
                // 0.55. The net ball at z 0.6 and its tip at 0.72 sit just past the front end.
                case 12: // a funny long-handled creature net
                    PlB(t, 0, 0, 0, 0.07f, 0.07f, 1.1f, Hex("e8dcc0"), false);
                    PlB(t, 0, 0, 0.6f, 0.16f, 0.16f, 0.16f, Hex("cfe6ff"), true);
                    PlB(t, 0, 0, 0.72f, 0.08f, 0.08f, 0.1f, Hex("ffffff"), true);
                    // Three ring marks near the back end. For each one, a bar sits on top at y 0.1
                    // and two flat bars sit left and right at y -0.04.
                    for (int i = 0; i < 3; i++)
                    {
                        // Worked values: i = 0, 1, 2 puts the rings at z -0.42, -0.51 and -0.60.
                        float z = -0.42f - i * 0.09f;
                        PlB(t, 0, 0.1f, z, 0.03f, 0.14f, 0.1f, Hex("ffffff"), true);
                        PlB(t, 0.1f, -0.04f, z, 0.14f, 0.03f, 0.1f, Hex("e8f4ff"), true);
                        PlB(t, -0.1f, -0.04f, z, 0.14f, 0.03f, 0.1f, Hex("e8f4ff"), true);
                    }
                    return;
                // The shot hook lies in the XZ plane. The item-model hook further down stands in
                // the XY plane.
                case ItHook: // grappling hook on a chain
                    {
                        var steel = Hex("7a808c"); var teal = Hex("3ad8c0");
                        PlB(t, 0, 0, -0.1f, 0.12f, 0.12f, 0.6f, steel, false);
                        // Six blocks, for i = 0 to 5, trace half a circle of radius 0.25 centered
                        // at x -0.25, z 0.2.
                        for (int i = 0; i <= 5; i++)
                        { // the hook's C
                            // a runs from 0 to pi in steps of pi/5. At i = 0 the block is at x 0,
                            // z 0.2. At i = 5 it is at x -0.5, z 0.2, and the peak is z 0.45.
                            float a = Mathf.PI * i / 5f;
                            PlB(t, Mathf.Cos(a) * 0.25f - 0.25f, 0, 0.2f + Mathf.Sin(a) * 0.25f,
                                0.12f, 0.12f, 0.12f, steel, false);
                        }
                        // x -0.5 lines the chain up under the far end of the arc, the i = 5 block
                        // at x -0.5.
                        PlB(t, -0.5f, 0, 0.12f, 0.1f, 0.1f, 0.2f, Hex("d8e0ea"), true); // chain
                        PlB(t, 0.06f, 0.08f, -0.2f, 0.06f, 0.06f, 0.3f, teal, true);
                        return;
                    }
                case ItSteal: // the grabbing shadow hand
                    BuildShadowHand(t);
                    return;
                // 19 goes to BuildSkull here, while BuildItemModel draws 19 as a horned die.
                case 19:
                    BuildSkull(t);
                    return;
                case 17:
                    {
                        var ice = Hex("bfefff");
                        PlB(t, 0, 0, 0, 0.35f, 0.35f, 0.35f, ice, true);
                        // These two bars return Transforms that are turned 45 degrees, one about z
                        // and one about x. This sets the long axis of each bar on a diagonal
                        // across the cube.
                        PlB(t, 0, 0, 0, 0.5f, 0.18f, 0.18f, Hex("8fd8ff"), true).localRotation = Quaternion.Euler(0, 0, 45);
                        PlB(t, 0, 0, 0, 0.18f, 0.5f, 0.18f, Hex("ffffff"), true).localRotation = Quaternion.Euler(45, 0, 0);
                        return;
                    }
                case 22:
                    // Two flat rings. The second is smaller and raised 0.15 along y, so the pair
                    // look stacked.
                    PlRing(t, Vector3.zero, 0.45f, 10, 0.14f, Hex("9cffb0"), true, 0);
                    PlRing(t, Vector3.up * 0.15f, 0.3f, 8, 0.1f, Hex("e0ffe8"), true, 0);
                    return;
                // 13 and 2 do the same as default. They can be given their own shot shape here
                // without touching any other id.
                case 13: BuildItemModel(13, t); return;
                case 2: BuildItemModel(2, t); return;
                default: BuildItemModel(it, t); return;
            }
        }

        /// <summary>
        /// Builds the hand from boxes centered on t. BuildShotModel and BuildItemModel both call it
        /// for the steal id, so both show the same shape.
        /// </summary>
        static void BuildShadowHand(Transform t)
        {
            var tissue = Hex("4a2470"); var vein = Hex("ff7ae8"); var nail = Hex("b07aff");
            // The palm is 0.55 tall, spanning y -0.275 to 0.275. The fingers above and the claws
            // below are placed against these edges.
            PlB(t, 0, 0, 0, 0.5f, 0.55f, 0.16f, tissue, false);            // palm
            for (int i = 0; i < 4; i++)                                    // spindly
            {                                                              // fingers
                // i = 0 to 3 gives finger x values -0.18, -0.06, 0.06 and 0.18. The two middle
                // fingers, i = 1 and 2, are longer.
                float x = -0.18f + i * 0.12f; bool mid = (i == 1 || i == 2);
                float len = mid ? 0.38f : 0.3f;
                // Centering each finger at 0.27 + len/2 starts it at y 0.27, just under the palm
                // top. With len 0.38 the finger spans 0.27 to 0.65.
                PlB(t, x, 0.27f + len * 0.5f, 0, 0.1f, len, 0.1f, tissue, false);
                // The tip is centered at 0.3 + len, so for len 0.38 it spans 0.63 to 0.73 and
                // overlaps the finger top by 0.02. The -0.02 z pushes it slightly forward.
                PlB(t, x, 0.3f + len, -0.02f, 0.06f, 0.1f, 0.06f, vein, true);
            }
            PlB(t, -0.32f, 0.05f, 0, 0.1f, 0.3f, 0.1f, tissue, false).localRotation = Quaternion.Euler(0, 0, 35); // skinny thumb
            // The eye is 0.03 thick and centered at z -0.09, so it spans -0.105 to -0.075. That
            // puts it 0.025 in front of the palm face, which is at z -0.08.
            PlB(t, 0, 0.02f, -0.09f, 0.14f, 0.14f, 0.03f, Hex("fff0a0"), true); // the eye
            // Claw x runs -0.15 to 0.15 in steps of 0.1. i % 2 drops every odd claw by a further
            // 0.1, giving centers at y -0.38 and -0.48 in turn.
            for (int i = 0; i < 4; i++)                                    // claws dripping glow
                PlB(t, -0.15f + i * 0.1f, -0.38f - (i % 2) * 0.1f, 0, 0.1f, 0.2f, 0.1f, nail, true);
        }

        /// <summary>
        /// Builds the model for item id it under t, one case per id. Ids with no case get a grey
        /// 0.6 cube. ItMeteor, ItHook and ItSteal are constants and must not match any literal case
        /// here.
        /// </summary>
        static void BuildItemModel(int it, Transform t)
        {
            switch (it)
            {
                case 0: // a pair of dice
                    {
                        PlDie(t, new Vector3(-0.3f, -0.05f, 0f), 0.55f, Hex("fbf8f0"), Hex("2a2433"), false);
                        // The second die is built under its own pivot. That way one localRotation
                        // tilts the whole die, and PlDie places it at the pivot's origin.
                        var second = VoxelFactory.Pivot(t, new Vector3(0.32f, 0.18f, 0.12f), "d2");
                        second.localRotation = Quaternion.Euler(15, 30, 10);
                        PlDie(second, Vector3.zero, 0.55f, Hex("fbf8f0"), Hex("c8323a"), false);
                        return;
                    }
                case 1: // a big golden die with sparkles
                    PlDie(t, Vector3.zero, 0.8f, Hex("ffd23f"), Hex("6a3a10"), false);
                    PlB(t, 0.42f, 0.45f, -0.3f, 0.12f, 0.12f, 0.12f, Hex("fff8c0"), true);
                    PlB(t, -0.45f, -0.3f, -0.42f, 0.08f, 0.08f, 0.08f, Hex("fff8c0"), true);
                    return;
                case 2: // a boxing glove on a spring
                    {
                        var red = Hex("ff4a3a"); var pale = Hex("ff8a7a"); var coil = Hex("b8bcc8");
                        for (int i = 0; i < 4; i++)
                            PlB(t, 0, 0, 0.62f - i * 0.12f, 0.34f, 0.34f, 0.05f, i % 2 == 0 ? coil : Hex("8a8e98"), false);
                        PlB(t, 0, 0, 0.32f, 0.62f, 0.6f, 0.12f, Hex("f4f0e6"), false); // cuff
                        PlB(t, 0, 0, 0, 0.6f, 0.55f, 0.5f, red, false);
                        PlB(t, 0, 0.02f, -0.27f, 0.52f, 0.42f, 0.08f, pale, false);
                        PlB(t, -0.34f, -0.06f, -0.02f, 0.14f, 0.28f, 0.3f, red, false); // thumb
                        PlB(t, 0.12f, 0.18f, -0.31f, 0.12f, 0.06f, 0.02f, Hex("ffffff"), true);
                        return;
                    }
                case 3: // a spring-loaded trap plate
                    {
                        var steel = Hex("8a8e98"); var plate = Hex("ff9a3c");
                        PlB(t, 0, -0.4f, 0, 0.9f, 0.08f, 0.9f, steel, false);
                        // Four spring layers at y -0.3, -0.17, -0.04 and 0.09. Odd layers are 0.06
                        // narrower, 0.39 against 0.45, which gives the stepped coil look.
                        for (int i = 0; i < 4; i++)
                            PlB(t, 0, -0.3f + i * 0.13f, 0, 0.45f - (i % 2) * 0.06f, 0.05f, 0.45f - (i % 2) * 0.06f,
                                i % 2 == 0 ? Hex("c8ccd8") : steel, false);
                        PlB(t, 0, 0.25f, 0, 0.8f, 0.08f, 0.8f, plate, false);
                        // Five teeth on each of the two edges at z -0.36 and 0.36, with x from
                        // -0.32 to 0.32 in steps of 0.16. Each pair shares one x.
                        for (int i = 0; i < 5; i++)
                        {
                            PlB(t, -0.32f + i * 0.16f, 0.36f, -0.36f, 0.08f, 0.14f, 0.06f, Hex("f4f4ff"), false);
                            PlB(t, -0.32f + i * 0.16f, 0.36f, 0.36f, 0.08f, 0.14f, 0.06f, Hex("f4f4ff"), false);
                        }
                        PlB(t, 0, 0.31f, 0, 0.18f, 0.04f, 0.18f, Hex("ffe07a"), true);
                        return;
                    }
                case 4: // a magic scroll
                    PlB(t, 0, 0, 0, 0.9f, 0.08f, 0.6f, Hex("f2e2b8"), false);
                    PlB(t, 0, 0.045f, 0, 0.6f, 0.02f, 0.06f, Hex("8a6a3a"), false);
                    PlB(t, -0.1f, 0.045f, 0.12f, 0.4f, 0.02f, 0.05f, Hex("8a6a3a"), false);
                    // Each end is a 0.72 roll around a 0.86 rod, so 0.07 of rod shows past each
                    // end of the roll.
                    PlB(t, -0.5f, 0, 0, 0.16f, 0.16f, 0.72f, Hex("f2e2b8"), false);
                    PlB(t, 0.5f, 0, 0, 0.16f, 0.16f, 0.72f, Hex("f2e2b8"), false);
                    PlB(t, -0.5f, 0, 0, 0.1f, 0.1f, 0.86f, Hex("7a4a2a"), false);
                    PlB(t, 0.5f, 0, 0, 0.1f, 0.1f, 0.86f, Hex("7a4a2a"), false);
                    // The sparkles climb in a spiral. At step i the angle is 0.8i radians, the
                    // radius is 0.15 + 0.04i and the height is 0.25 + 0.06i. At i = 6 that is
                    // angle 4.8, radius 0.39 and y 0.61.
                    for (int i = 0; i < 7; i++)
                    {
                        float a = i * 0.8f;
                        PlB(t, Mathf.Cos(a) * (0.15f + i * 0.04f), 0.25f + i * 0.06f, Mathf.Sin(a) * (0.15f + i * 0.04f),
                            0.08f, 0.08f, 0.08f, Hex("8fe0ff"), true);
                    }
                    return;
                case 5: // icy orb
                    PlBall(t, Vector3.zero, 0.55f, 0.16f, Hex("9ae4ff"), Hex("ffffff"), 7, true);
                    PlB(t, -0.2f, 0.25f, -0.5f, 0.12f, 0.2f, 0.05f, Hex("ffffff"), true);
                    return;
                case 6: // a squishmallow hugging a heart
                    {
                        var body = Hex("f4f0e6"); var heart = Hex("ff8ac0"); // ivory bun + pink heart
                        PlB(t, 0.0f, -0.3f, 0, 0.6f, 0.06f, 0.6f, body, false);  // flat sole
                        // The bun is 0.5 wide and 0.36 tall, centered at y -0.08, so its top is at
                        // 0.1. The cap is placed at that height.
                        PlB(t, 0.0f, -0.08f, 0, 0.5f, 0.36f, 0.5f, body, false); // >3:1 bun
                        PlB(t, 0.0f, 0.1f, 0, TileTop, 0.02f, TileTop, Hex("e0607a"), false); // cap
                        PlB(t, 0.32f, -0.05f, 0, 0.1f, 0.22f, 0.08f, body, false); // trailing arm
                        PlB(t, 0.26f, 0.06f, 0, 0.12f, 0.06f, 0.08f, body, false);
                        PlB(t, 0.0f, -0.05f, -0.26f, 0.18f, 0.08f, 0.02f, heart, true); // blush
                        // The heart is centered on hy. Two lobes sit at x ±0.08, a wider bar sits
                        // 0.1 lower and the point sits 0.18 lower, at y 0.24.
                        float hy = 0.42f;                                          // heart
                        PlB(t, -0.08f, hy, 0, 0.14f, 0.14f, 0.1f, heart, true);
                        PlB(t, 0.08f, hy, 0, 0.14f, 0.14f, 0.1f, heart, true);
                        PlB(t, 0.0f, hy - 0.1f, 0, 0.24f, 0.1f, 0.1f, heart, true);
                        PlB(t, 0.0f, hy - 0.18f, 0, 0.1f, 0.08f, 0.1f, heart, true);
                        return;
                    }
                case 7: // a horseshoe magnet
                    {
                        var boot = Hex("e83a3a"); var ball = Hex("e8ecf4");
                        // Each arm is 0.6 tall at y 0.05, spanning -0.25 to 0.35. The bottom bar
                        // at -0.32 spans -0.43 to -0.21 and overlaps the arms, which closes the U.
                        PlB(t, -0.26f, 0.05f, 0, 0.22f, 0.6f, 0.22f, boot, false);
                        PlB(t, 0.26f, 0.05f, 0, 0.22f, 0.6f, 0.22f, boot, false);
                        PlB(t, 0.0f, -0.32f, 0, 0.74f, 0.22f, 0.22f, boot, false);
                        PlB(t, -0.26f, 0.42f, 0, 0.22f, 0.16f, 0.22f, ball, false);
                        PlB(t, 0.26f, 0.42f, 0, 0.22f, 0.16f, 0.22f, ball, false);
                        // The diamond is a square turned 45 degrees about z. It sits 0.1 forward,
                        // in front of the tips.
                        PlB(t, 0.0f, 0.62f, -0.1f, 0.26f, 0.26f, 0.05f, Hex("ffd23f"), true).localRotation = Quaternion.Euler(0, 0, 45);
                        PlB(t, -0.45f, 0.62f, 0, 0.05f, 0.14f, 0.05f, Hex("fff0a0"), true);
                        PlB(t, 0.45f, 0.62f, 0, 0.05f, 0.14f, 0.05f, Hex("fff0a0"), true);
                        return;
                    }
                case 8: // winged boots
                    {
                        var wood = Hex("8a5a32"); var metal = Hex("3a2a20"); var white = Hex("f4faff");
                        PlB(t, 0.0f, 0.12f, 0.1f, 0.36f, 0.6f, 0.36f, wood, false);
                        PlB(t, 0.0f, -0.18f, -0.12f, 0.36f, 0.22f, 0.66f, wood, false);
                        PlB(t, 0.0f, -0.32f, -0.12f, 0.38f, 0.06f, 0.7f, metal, false);
                        PlB(t, 0.0f, 0.4f, 0.1f, 0.4f, 0.08f, 0.4f, Hex("9cffd0"), true);
                        // Three feathers per side. Each one steps up 0.08 and back 0.1, and grows
                        // 0.04 longer: 0.26, 0.30, 0.34. This loop and the next differ only in the
                        // sign of x, so edit them together to keep the wings mirrored.
                        for (int i = 0; i < 3; i++)
                            PlB(t, 0.24f, 0.25f + i * 0.08f, 0.18f + i * 0.1f, 0.05f, 0.08f, 0.26f + i * 0.04f, white, true);
                        for (int i = 0; i < 3; i++)
                            PlB(t, -0.24f, 0.25f + i * 0.08f, 0.18f + i * 0.1f, 0.05f, 0.08f, 0.26f + i * 0.04f, white, true);
                        return;
                    }
                case 9: // a round bomb with a fuse
                    {
                        var dark = Hex("3a3a44"); var orb = Hex("6a6a78");
                        // The body is centered at y -0.15, below the fuse, so the blocks from y
                        // 0.32 sit on top of it.
                        PlBall(t, new Vector3(0, -0.15f, 0), 0.42f, 0.14f, dark, orb, 5, false);
                        // The fuse segments alternate wide in x with wide in z, at y 0.32, 0.45,
                        // 0.58 and 0.71, so it looks twisted.
                        for (int i = 0; i < 4; i++) PlB(t, 0, 0.32f + i * 0.13f, 0, (i % 2 == 0) ? 0.12f : 0.05f,
                            0.12f, (i % 2 == 0) ? 0.05f : 0.12f, Hex("9aa0aa"), false);
                        PlB(t, 0, -0.15f, -0.44f, 0.1f, 0.1f, 0.1f, Hex("ff6a5a"), true);
                        return;
                    }
                case 10: // a blue shield with a golden rim
                    {
                        var blue = Hex("4a8aff"); var gold = Hex("ffd23f");
                        PlB(t, 0, 0.12f, 0, 0.7f, 0.6f, 0.1f, blue, false);
                        PlB(t, 0, -0.28f, 0, 0.46f, 0.22f, 0.1f, blue, false);
                        PlB(t, 0, -0.44f, 0, 0.2f, 0.12f, 0.1f, blue, false);
                        PlB(t, 0, 0.44f, -0.02f, 0.76f, 0.06f, 0.12f, gold, false);
                        PlB(t, -0.37f, 0.1f, -0.02f, 0.06f, 0.66f, 0.12f, gold, false);
                        PlB(t, 0.37f, 0.1f, -0.02f, 0.06f, 0.66f, 0.12f, gold, false);
                        PlB(t, 0, 0.1f, -0.07f, 0.1f, 0.42f, 0.03f, Hex("7ad8ff"), true);
                        PlB(t, 0, 0.18f, -0.07f, 0.34f, 0.1f, 0.03f, Hex("7ad8ff"), true);
                        return;
                    }
                case 11: // a creature locked in an iron cage
                    {
                        var dark = Hex("2a2433"); var bone = Hex("6a6a8a");
                        PlB(t, 0, 0, 0, 0.4f, 0.5f, 0.4f, bone, false); // body
                        PlB(t, 0, 0.3f, 0, 0.5f, 0.08f, 0.5f, dark, false);
                        PlB(t, 0, -0.3f, 0, 0.5f, 0.08f, 0.5f, dark, false);
                        // The four bars land on the corners. i < 2 picks x -0.22, and even i picks
                        // z -0.22, which gives (-,-), (-,+), (+,-) and (+,+).
                        for (int i = 0; i < 4; i++)
                            PlB(t, (i < 2 ? -0.22f : 0.22f), 0, (i % 2 == 0 ? -0.22f : 0.22f), 0.06f, 0.56f, 0.06f, dark, false); // iron bars
                        PlB(t, 0, 0.42f, 0, 0.08f, 0.14f, 0.08f, dark, false);  // hanger
                        // Each chain link moves 0.05 in x and 0.12 in y, so the chain leans a
                        // little to one side.
                        for (int i = 0; i < 3; i++)
                            PlB(t, 0.05f * i, 0.55f + i * 0.12f, 0, 0.1f, 0.1f, 0.1f, Hex("8a8a9a"), false); // chain links
                        return;
                    }
                case 12: // a bow loaded with a net arrow
                    {
                        var limb = Hex("f4f0e6"); var grip = Hex("ffd23f");
                        // Nine blocks trace an elliptical arc with x radius 0.32 and y radius
                        // 0.62. The angle runs symmetrically from -0.95 to 0.95. The middle block,
                        // i = 4, sits at x 0.07, y 0 and uses the grip color.
                        for (int i = 0; i <= 8; i++)
                        {
                            // 0.2375 equals 1.9 / 8. At i = 8 the angle is exactly 0.95, so the
                            // upper end of the bow mirrors the lower one at y about ±0.5.
                            float a = -0.95f + i * 0.2375f;
                            PlB(t, Mathf.Cos(a) * 0.32f - 0.25f, Mathf.Sin(a) * 0.62f, 0, 0.12f, 0.16f, 0.12f, i == 4 ? grip : limb, false);
                        }
                        // The string is 1.0 tall at x -0.35, spanning y -0.5 to 0.5, which about
                        // matches the bow tips.
                        PlB(t, -0.35f, 0, 0, 0.03f, 1f, 0.03f, Hex("ffffff"), true);             // string
                        PlB(t, 0.05f, 0, -0.02f, 0.9f, 0.05f, 0.05f, Hex("e8dcc0"), false);      // shaft
                        PlB(t, 0.55f, 0, -0.02f, 0.14f, 0.14f, 0.14f, Hex("cfe6ff"), true);      // net tip
                        PlB(t, -0.42f, 0.06f, -0.02f, 0.14f, 0.1f, 0.03f, Hex("ffffff"), true);
                        PlB(t, -0.42f, -0.06f, -0.02f, 0.14f, 0.1f, 0.03f, Hex("ffffff"), true);
                        for (int i = 0; i < 3; i++)
                            PlB(t, -0.5f + i * 0.14f, 0.55f - i * 0.05f, 0.05f, 0.18f, 0.12f, 0.12f, Hex("e8f4ff"), true);
                        return;
                    }
                case 13: // a dark orb bomb with a glowing ring
                    PlBall(t, Vector3.zero, 0.42f, 0.14f, Hex("2a2440"), Hex("3a3458"), 4, false);
                    PlRing(t, Vector3.zero, 0.44f, 14, 0.1f, Hex("c08aff"), true, 0);
                    PlB(t, 0, 0.12f, -0.44f, 0.14f, 0.14f, 0.04f, Hex("e0b0ff"), true);
                    PlB(t, 0, 0.45f, 0, 0.2f, 0.1f, 0.2f, Hex("8a8e98"), false);
                    PlB(t, 0.04f, 0.56f, 0, 0.05f, 0.14f, 0.05f, Hex("7a5a3a"), false);
                    PlB(t, 0.1f, 0.64f, 0, 0.05f, 0.06f, 0.05f, Hex("7a5a3a"), false);
                    PlB(t, 0.14f, 0.7f, 0, 0.09f, 0.09f, 0.09f, Hex("ffd060"), true);
                    return;
                case ItMeteor: // a rocky meteor with a fiery tail
                    {
                        // A fixed seed gives the same meteor every time it is built. Each chunk
                        // draws three NextDouble values for position and then three Next(90)
                        // values for rotation. Changing that count or order reshuffles every later
                        // chunk.
                        var rng = new System.Random(77);
                        for (int i = 0; i < 14; i++)
                        {
                            // Each axis comes out between -0.25 and 0.25 before the chunk size is
                            // applied.
                            var p = new Vector3((float)rng.NextDouble() - 0.5f, (float)rng.NextDouble() - 0.5f, (float)rng.NextDouble() - 0.5f) * 0.5f;
                            // Every fourth chunk, i = 0, 4, 8 and 12, is hot: 4 of the 14. The
                            // others alternate between two browns by i % 2.
                            bool hot = i % 4 == 0;
                            PlB(t, p.x, p.y, p.z, 0.3f, 0.3f, 0.3f, hot ? Hex("ff7a2a") : (i % 2 == 0 ? Hex("4a3428") : Hex("5e4434")), hot)
                                .localRotation = Quaternion.Euler(rng.Next(90), rng.Next(90), rng.Next(90));
                        }
                        // The tail runs diagonally up and out in +x +y, from 0.25 to 0.77. Its
                        // blocks shrink from 0.26 to 0.10, and the first two are yellow.
                        for (int i = 0; i < 5; i++)
                            PlB(t, 0.25f + i * 0.13f, 0.25f + i * 0.13f, 0.1f, 0.26f - i * 0.04f, 0.26f - i * 0.04f, 0.26f - i * 0.04f,
                                i < 2 ? Hex("ffd060") : Hex("ff7a2a"), true);
                        return;
                    }
                case 15: // a hand mirror with swap arrows
                    {
                        var gold = Hex("ffd23f");
                        PlRing(t, new Vector3(0f, 0.12f, 0f), 0.4f, 16, 0.12f, gold, false, 1);
                        PlB(t, 0, 0.12f, 0.02f, 0.6f, 0.6f, 0.04f, Hex("cfe0ff"), true);
                        PlB(t, -0.12f, 0.24f, -0.01f, 0.1f, 0.3f, 0.03f, Hex("ffffff"), true);
                        PlB(t, 0, -0.42f, 0, 0.1f, 0.36f, 0.1f, gold, false);  // handle
                        PlB(t, 0, -0.62f, 0, 0.16f, 0.08f, 0.16f, gold, false);
                        PlB(t, -0.62f, 0.3f, 0, 0.2f, 0.07f, 0.07f, Hex("4ae0e0"), true);
                        PlB(t, -0.7f, 0.34f, 0, 0.07f, 0.16f, 0.07f, Hex("4ae0e0"), true);
                        PlB(t, 0.62f, -0.06f, 0, 0.2f, 0.07f, 0.07f, Hex("ff7ac8"), true);
                        PlB(t, 0.7f, -0.1f, 0, 0.07f, 0.16f, 0.07f, Hex("ff7ac8"), true);
                        return;
                    }
                case ItHook:
                    {
                        var steel = Hex("7a808c"); var teal = Hex("3ad8c0");
                        PlB(t, 0, 0.12f, 0, 0.14f, 0.7f, 0.14f, steel, false);
                        // Seven blocks trace the lower half of a circle, with the angle from pi to
                        // 2pi. They go from x 0 to x 0.56, and y drops from -0.25 to -0.53 and
                        // back. This forms the hook's U under the shaft.
                        for (int i = 0; i <= 6; i++)
                        {
                            float a = Mathf.PI + Mathf.PI * i / 6f;
                            PlB(t, Mathf.Cos(a) * 0.28f + 0.28f, -0.25f + Mathf.Sin(a) * 0.28f,
                                0, 0.14f, 0.14f, 0.14f, steel, false);
                        }
                        // The point sits at x 0.56, the end of the U, and rises above it.
                        PlB(t, 0.56f, -0.12f, 0, 0.12f, 0.2f, 0.12f, Hex("d8e0ea"), false);   // point
                        PlRing(t, new Vector3(0f, 0.56f, 0f), 0.12f, 8, 0.06f, steel, false, 1); // ring
                        // The chain weaves side to side with x = 0.12·sin(1.2i) as it runs down
                        // from y 0.4 to -0.2 in steps of 0.12. The -0.09 z keeps it in front of
                        // the shaft.
                        for (int i = 0; i < 6; i++)
                            PlB(t, Mathf.Sin(i * 1.2f) * 0.12f, 0.4f - i * 0.12f, -0.09f, 0.08f, 0.08f, 0.08f, teal, true); // chain
                        return;
                    }
                case 17: BuildIceCage(t); return;
                case ItSteal: BuildShadowHand(t); return;
                case 19: // a cursed horned die
                    PlDie(t, Vector3.zero, 0.7f, Hex("3a1a5a"), Hex("9cff8a"), true);
                    PlB(t, -0.3f, 0.42f, 0, 0.1f, 0.2f, 0.1f, Hex("ece6d8"), false);
                    PlB(t, 0.3f, 0.42f, 0, 0.1f, 0.2f, 0.1f, Hex("ece6d8"), false);
                    PlB(t, -0.34f, 0.56f, 0, 0.07f, 0.12f, 0.07f, Hex("ece6d8"), false);
                    PlB(t, 0.34f, 0.56f, 0, 0.07f, 0.12f, 0.07f, Hex("ece6d8"), false);
                    return;
                case 20: // a stack of three dice
                    {
                        PlDie(t, new Vector3(-0.3f, -0.25f, 0f), 0.5f, Hex("c8323a"), Hex("ffe07a"), true);
                        PlDie(t, new Vector3(0.3f, -0.25f, 0.05f), 0.5f, Hex("c8323a"), Hex("ffe07a"), true);
                        // The top die has its own pivot, so its tilt does not affect the two dice
                        // below, which are placed straight on t.
                        var top = VoxelFactory.Pivot(t, new Vector3(0f, 0.27f, 0f), "d3");
                        top.localRotation = Quaternion.Euler(10, 40, 0);
                        PlDie(top, Vector3.zero, 0.5f, Hex("ffd23f"), Hex("8a1a1a"), false);
                        PlB(t, 0.18f, 0.62f, 0, 0.08f, 0.2f, 0.08f, Hex("ece6d8"), false);
                        PlB(t, 0.24f, 0.74f, 0, 0.06f, 0.1f, 0.06f, Hex("ece6d8"), false);
                        return;
                    }
                case 21: // a tombstone with a glowing cross
                    {
                        var stone = Hex("8a8e98"); var glow = Hex("4ae0e0");
                        PlB(t, 0, 0, 0, 0.45f, 1f, 0.28f, stone, false);
                        PlB(t, 0, 0.55f, 0, 0.35f, 0.12f, 0.24f, Hex("a8acb8"), false);
                        PlB(t, 0, 0.1f, -0.15f, 0.08f, 0.4f, 0.02f, glow, true);
                        PlB(t, 0, 0.22f, -0.15f, 0.24f, 0.07f, 0.02f, glow, true);
                        PlRing(t, new Vector3(0f, 0.05f, 0.18f), 0.62f, 18, 0.1f, glow, true, 1);
                        PlB(t, 0, -0.52f, 0, 0.7f, 0.08f, 0.5f, Hex("5a5e68"), false);
                        return;
                    }
                case 22: // a ring of green light
                    {
                        var green = Hex("9cffb0"); var light = Hex("e0ffe8");
                        // Twelve blocks on a circle of radius 0.45. 0.4181818 is 4.6 / 11, so the
                        // angles run from 0.3 to 4.9 radians and leave an open gap of about 1.68
                        // radians. Every third block, i = 0, 3, 6 and 9, uses the light color.
                        for (int i = 0; i < 12; i++)
                        {
                            float a = 0.3f + i * 0.4181818f;
                            PlB(t, Mathf.Cos(a) * 0.45f, Mathf.Sin(a) * 0.45f, 0, 0.14f, 0.14f, 0.14f, i % 3 == 0 ? light : green, true);
                        }
                        // These two blocks hang 0.14 and 0.24 below the first ring block, at angle
                        // 0.3, so they follow it if that angle changes.
                        PlB(t, Mathf.Cos(0.3f) * 0.45f, Mathf.Sin(0.3f) * 0.45f - 0.14f, 0, 0.3f, 0.1f, 0.14f, light, true);
                        PlB(t, Mathf.Cos(0.3f) * 0.45f, Mathf.Sin(0.3f) * 0.45f - 0.24f, 0, 0.14f, 0.1f, 0.14f, light, true);
                        for (int i = 0; i < 3; i++)
                            PlB(t, -0.15f + i * 0.15f, -0.05f + i * 0.08f, -0.05f, 0.24f, 0.04f, 0.04f, Hex("ffffff"), true);
                        return;
                    }
                case 23: // pink squid on strings
                    {
                        var pk = Hex("ffd8f4"); var wt = Hex("ffffff");
                        PlBall(t, Vector3.zero, 0.55f, 0.16f, pk, wt, 5, true);
                        // Four strings sit a quarter turn apart from 0.4 radians, at radius 0.72.
                        // Odd strings are raised 0.2. Each is yawed by -a so it faces out from the
                        // ball, then tilted 15 degrees.
                        for (int i = 0; i < 4; i++)
                        {
                            float a = i * Mathf.PI / 2f + 0.4f;
                            PlB(t, Mathf.Cos(a) * 0.72f, (i % 2) * 0.2f, Mathf.Sin(a) * 0.72f,
                                0.05f, 0.3f, 0.2f, Hex("c8e8ff"), true).localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg, 15);
                        }
                        return;
                    }
                case 24: // flung jester head-mask
                    {
                        var red = Hex("c8323a"); var dk = Hex("8a1a1a"); var bone = Hex("ece6d8");
                        PlB(t, 0.10f, 0.1f, 0.15f, 0.55f, 0.45f, 0.5f, red, false);
                        PlB(t, 0.10f, 0.02f, -0.30f, 0.42f, 0.24f, 0.45f, red, false);
                        PlB(t, 0.10f, -0.16f, -0.25f, 0.40f, 0.1f, 0.4f, dk, false);
                        PlB(t, -0.05f, 0.20f, -0.05f, 0.08f, 0.08f, 0.04f, Hex("ffe07a"), true);
                        PlB(t, 0.25f, 0.20f, -0.05f, 0.08f, 0.08f, 0.04f, Hex("ffe07a"), true);
                        PlB(t, -0.08f, 0.42f, 0.32f, 0.08f, 0.26f, 0.08f, bone, false);
                        PlB(t, 0.28f, 0.42f, 0.32f, 0.08f, 0.26f, 0.08f, bone, false);
                        PlB(t, 0.10f, 0.40f, 0.10f, 0.08f, 0.10f, 0.3f, dk, false);
                        // The trail goes back along -z in steps of 0.16 and grows from 0.16 to
                        // 0.40. It wiggles by i % 2 in x and i % 3 in y, and the first two blocks
                        // are yellow.
                        for (int i = 0; i < 5; i++)
                            PlB(t, 0.1f + (i % 2) * 0.06f, -0.06f + (i % 3) * 0.04f, -0.6f - i * 0.16f,
                                0.16f + i * 0.06f, 0.16f + i * 0.06f, 0.14f, i < 2 ? Hex("ffe07a") : Hex("ff7a2a"), true);
                        return;
                    }
                default:
                    // Any id without its own case shows this grey cube, so new ids still get a
                    // visible model.
                    PlB(t, 0, 0, 0, 0.6f, 0.6f, 0.6f, Hex("d8d8e8"), false);
                    return;
            }
        }


        // Per-theme pond light (sun/sky/fog) so Party matches its host island theme.
        PLight LightOf(int theme) => theme switch
        {
            1 => new PLight { sun = Hex("fff4e0"), sunI = 1.3f, elev = 55f, yaw = -30f, sky = Hex("c8dcff"), eq = Hex("b4c0dc"), ground = Hex("a89878"), fog = Hex("dcecff") },
            2 => new PLight { sun = Hex("f4f8ff"), sunI = 1.25f, elev = 42f, yaw = -40f, sky = Hex("c8e0ff"), eq = Hex("aac0d4"), ground = Hex("9ab0c4"), fog = Hex("e0eef8") },
            3 => new PLight { sun = Hex("ffd8f4"), sunI = 1.3f, elev = 48f, yaw = -35f, sky = Hex("b49ae4"), eq = Hex("9a88b8"), ground = Hex("6a5880"), fog = Hex("9a7ac0") },
            4 => new PLight { sun = Hex("fff0d8"), sunI = 1.4f, elev = 52f, yaw = -30f, sky = Hex("b8dcff"), eq = Hex("b0bcbc"), ground = Hex("9a8a6a"), fog = Hex("c8e6f4") },
            5 => new PLight { sun = Hex("ffd0a0"), sunI = 1.4f, elev = 44f, yaw = -40f, sky = Hex("ffc4a0"), eq = Hex("b8948a"), ground = Hex("8a5a48"), fog = Hex("d0987a") },
            _ => new PLight { sun = Hex("ffe8c0"), sunI = 1.38f, elev = 46f, yaw = -38f, sky = Hex("bcdcff"), eq = Hex("b0c0a8"), ground = Hex("7a8a5a"), fog = Hex("d4ecdc") },
        };

        /// <summary>
        /// Keeps the larger of the current level and k, so a weaker call never cuts a stronger
        /// flash short and a value at or below the current one changes nothing.
        /// </summary>
        void PartyFlash(float k) => partyFlash = Mathf.Max(partyFlash, k);
    }
}
