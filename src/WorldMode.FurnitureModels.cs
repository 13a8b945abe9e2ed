/*
 * Adds a hard-coded set of parts under a parent transform, chosen by an integer kind code from 30
 * to 67; any other code adds nothing because the switch has no default. Each case is a straight
 * run of HC calls that take a parent, two vectors, a Color from C or the local palette, and three
 * flags. Loops and the arrays { -1, 1 } repeat a call for mirrored or evenly spaced copies. Some
 * cases first get a child transform from AnimPart and hang parts on it instead of on p, sometimes
 * setting a HomeAnim phase on each child so copies are offset from one another. The solid argument
 * is passed on only to chosen HC calls and to ItemLight, so the caller's flag reaches just those
 * parts.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;
using Unity.Services.Authentication;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// The kind code selects one case and the other two arguments are only passed on. A kind
        /// below 30 or above 67 leaves this method without any call.
        /// </summary>
        void BuildItemBoxes2(Transform p, int kind, bool solid)
        {
            // A palette built on every call. Cases use these locals for the tones they repeat, but
            // many still pass hex strings to C inline. The local white comes from C("f4efe4") and
            // is a separate value from UnityEngine.Color.white; both appear below, so keep them
            // apart when changing a colour.
            Color wood = C("8a6040"), dk = C("3a2a20"), gold = C("c08a52"), white = C("f4efe4"), stone = C("a8a090");
            // C# treats all case sections as one declaration space. That is why cases that declare
            // locals such as f, cols, a or x wrap their bodies in braces or loops, which lets the
            // same names be declared again in other cases without a clash.
            switch (kind)
            {
                // Only the first call passes solid through. The rest pass false in that slot.
                case 30:
                    HC(p, new Vector3(0, AltarStepRise, 0), new Vector3(1f, 0.5f, 0.9f), C("d4c8b0"), false, solid, true);
                    HC(p, new Vector3(0, 0.8f, 0.37f), new Vector3(1f, RollTime, 0.18f), C("345fa0"), false, false, true);
                    // m takes -1 and then 1, so the call runs twice, mirrored across x = 0 at plus
                    // and minus NarrIn.
                    foreach (int m in new int[] { -1, 1 })
                        HC(p, new Vector3(m * NarrIn, 0.62f, 0), new Vector3(0.14f, NarrOut, 0.9f), C("345fa0"), false, false, true);
                    HC(p, new Vector3(0, 0.55f, -0.05f), new Vector3(0.72f, 0.12f, RollTime), C("ffe08a"), false, false, true);
                    HC(p, new Vector3(0.1f, 0.75f, 0.2f), new Vector3(NarrOut, NarrOut, 0.12f), C("ffe08a"), false, false, true);
                    break;
                // Only the top piece receives solid, and the four pieces placed by the nested loop
                // below do not.
                case 31:
                    HC(p, new Vector3(0, 0.42f, 0), new Vector3(1.2f, 0.08f, RollTime), gold, false, solid, true);
                    // mx and mz each run over -1 and 1, giving the four corners (±0.5, 0.2,
                    // ±0.27). Each combination makes one call.
                    foreach (int mx in new int[] { -1, 1 })
                        foreach (int mz in new int[] { -1, 1 })
                            HC(p, new Vector3(mx * 0.5f, 0.2f, mz * 0.27f), new Vector3(0.08f, 0.4f, 0.08f), dk, false, false, true);
                    HC(p, new Vector3(HomeSeaLevel, 0.5f, 0), new Vector3(NarrOut, 0.06f, 0.22f), C("a8322f"), false, false, true);
                    HC(p, new Vector3(NarrOut, 0.55f, 0.05f), new Vector3(0.14f, 0.16f, 0.14f), C("c8704a"), false, false, true);
                    HC(p, new Vector3(NarrOut, 0.68f, 0.05f), new Vector3(0.16f, 0.12f, 0.16f), C("4a9adf"), false, false, true);
                    break;
                // The first piece takes solid. The four after it are placed 0.23 to 0.24 along -z
                // or on top of it.
                case 32:
                    HC(p, new Vector3(0, NarrOut, 0), new Vector3(0.55f, 0.6f, NarrIn), wood, false, solid, true);
                    HC(p, new Vector3(0, NarrOut, -0.23f), new Vector3(NarrIn, 0.04f, 0.02f), dk, false, false, true);
                    HC(p, new Vector3(0, 0.38f, -0.24f), new Vector3(0.08f, 0.05f, 0.02f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0, 0.66f, 0), new Vector3(0.14f, 0.12f, 0.14f), C("3a3440"), false, false, true);
                    // This is the only call in this case whose fifth argument is true.
                    HC(p, new Vector3(0, RiftClose, 0), new Vector3(NarrOut, 0.26f, NarrOut), C("ffe8a0"), true, false, true);
                    break;
                // A tall body that receives solid, with mirrored parts on its -z face.
                case 33:
                    HC(p, new Vector3(0, 1.15f, 0), new Vector3(StageH, 2.3f, RollTime), C("6a4030"), false, solid, true);
                    foreach (int mx in new int[] { -1, 1 })
                    {
                        HC(p, new Vector3(mx * NarrIn, 1.25f, -0.36f), new Vector3(0.8f, KPersp, 0.03f), C("e8dcc4"), false, false, true);
                        HC(p, new Vector3(mx * 0.08f, 1.25f, -0.39f), new Vector3(0.05f, 0.22f, 0.04f), C("d9b75a"), false, false, true);
                    }
                    for (int i = 0; i < 2; i++)
                        HC(p, new Vector3(0, 0.2f + i * 0f, -0.36f), new Vector3(KPersp, NarrOut, 0.03f), C("5a3428"), false, false, true);
                    // The top piece at y 2.35 is a little wider than the body (1.9 against StageH)
                    // and is not passed solid.
                    HC(p, new Vector3(0, 2.35f, 0), new Vector3(1.9f, 0.12f, 0.76f), C("3a2a20"), false, false, true);
                    break;
                // Five layered parts share the base's x extent. Their z offsets and sizes place
                // them on the base toward +z.
                case 34:
                    HC(p, new Vector3(0, 0.22f, 0), new Vector3(NormDmg, 0.44f, 2.1f), wood, false, solid, true);
                    HC(p, new Vector3(0, 0.52f, 0.05f), new Vector3(1f, 0.18f, 1.95f), white, false, false, true);
                    HC(p, new Vector3(0, 0.58f, HomeSeaLevel), new Vector3(1.02f, 0.12f, 1.3f), C("5aaa6a"), false, false, true);
                    // This piece uses UnityEngine.Color.white and not the local white used two
                    // lines above.
                    HC(p, new Vector3(0, 0.68f, 0.75f), new Vector3(RollTime, 0.18f, GlBallR), UnityEngine.Color.white, false, false, true);
                    HC(p, new Vector3(0, 0.8f, 1.02f), new Vector3(NormDmg, 1f, 0.1f), dk, false, false, true);
                    break;
                // A body at y 1, with flat parts on its -z face at z between -0.21 and -0.23. The
                // two "1a1820" pieces share y HeroCount or 1.72 with the face piece.
                case 35:
                    HC(p, new Vector3(0, 1f, 0), new Vector3(0.6f, 2f, 0.4f), C("5a3428"), false, solid, true);
                    HC(p, new Vector3(0, 2.1f, 0), new Vector3(RollTime, 0.2f, NarrIn), dk, false, false, true);
                    HC(p, new Vector3(0, HeroCount, -0.21f), new Vector3(0.42f, 0.42f, 0.02f), white, false, false, true);
                    HC(p, new Vector3(0, 1.72f, -0.23f), new Vector3(0.03f, 0.16f, 0.01f), C("1a1820"), false, false, true);
                    HC(p, new Vector3(0.05f, HeroCount, -0.23f), new Vector3(0.12f, 0.03f, 0.01f), C("1a1820"), false, false, true);
                    HC(p, new Vector3(0, RiftClose, -0.205f), new Vector3(0.4f, 0.95f, 0.01f), C("ffe0a0"), false, false, true);
                    // gw is placed on the -z face at y 1.28 with the int argument 1 and axis
                    // Vector3.forward. The two calls after it attach to gw, not to p, so their
                    // offsets are measured from gw; one sits at HomeSeaLevel and one 0.62 below
                    // gw.
                    Transform gw = AnimPart(p, new Vector3(0, 1.28f, -0.22f), 1, 2.1f, FarCell, Vector3.forward);
                    HC(gw, new Vector3(0, HomeSeaLevel, 0), new Vector3(0.03f, 0.6f, 0.02f), C("d9b75a"), false, false, true);
                    HC(gw, new Vector3(0, -0.62f, 0), new Vector3(0.14f, 0.14f, 0.03f), C("ffe08a"), false, false, true);
                    break;
                // The base takes solid. The five parts on top sit at y between 0.93 and 1.15.
                case 36:
                    HC(p, new Vector3(0, NarrIn, 0), new Vector3(2f, 0.9f, RollTime), dk, false, solid, true);
                    HC(p, new Vector3(0, 0.93f, 0), new Vector3(2.1f, 0.08f, 0.76f), C("6a6458"), false, false, true);
                    HC(p, new Vector3(-0.5f, 0.95f, 0), new Vector3(0.6f, 0.04f, 0.44f), C("8ad0ff"), true, false, true);
                    HC(p, new Vector3(-0.5f, 1.15f, 0.28f), new Vector3(0.06f, 0.4f, 0.06f), C("ffe08a"), false, false, true);
                    HC(p, new Vector3(NarrIn, 1.05f, 0), new Vector3(0.32f, 0.18f, 0.32f), C("3a3440"), false, false, true);
                    HC(p, new Vector3(RiftClose, 1.02f, 0.1f), new Vector3(0.24f, 0.12f, 0.24f), C("d8834a"), false, false, true);
                    // i runs -1, 0 and 1, so there are three panels at x = -0.65, 0 and 0.65, all
                    // on z = -0.36.
                    for (int i = -1; i <= 1; i++)
                        HC(p, new Vector3(i * 0.65f, 0.5f, -0.36f), new Vector3(0.55f, 0.6f, 0.02f), C("f4efe4"), false, false, true);
                    break;
                // Only the frame takes solid. The 3 by 4 grid of small parts below is decorative.
                case 37:
                    HC(p, new Vector3(0, 0.9f, 0), new Vector3(1.2f, StageH, GlBallR), wood, false, solid, true);
                    // Rows r = 0..2 sit at y 0.35, 0.9 and 1.45, and columns c = 0..3 at x -0.42,
                    // -0.14, 0.14 and 0.42. The palette index (r*4 + c) % 5 cycles through five
                    // strings. For example, r = 1 and c = 2 give 6 % 5 = 1, which is "e8402a".
                    for (int r = 0; r < 3; r++)
                        for (int c = 0; c < 4; c++)
                            HC(p, new Vector3(-0.42f + c * 0.28f, 0.35f + r * 0.55f, -0.08f), new Vector3(0.18f, 0.26f, 0.18f),
                                C(new string[] { "ff8a2a", "e8402a", "ffb020", "6fd65a", "c8a0ff" }[(r * 4 + c) % 5]), false, false, true);
                    break;
                // An outer piece of size RollTime and an inner one of 0.78, both centred at (0,
                // NarrIn, 0), followed by thin slabs.
                case 38:
                    HC(p, new Vector3(0, NarrIn, 0), new Vector3(RollTime, 0.9f, RollTime), stone, false, solid, true);
                    HC(p, new Vector3(0, NarrIn, 0), new Vector3(0.78f, 0.6f, 0.78f), dk, false, false, true);
                    // Two thin slabs at y 0.15 and 0.75 take a Color built directly with an alpha
                    // of 0.25, not one that goes through C.
                    foreach (float y in new float[] { 0.15f, 0.75f })
                        HC(p, new Vector3(0, y, 0), new Vector3(0.74f, 0.07f, 0.74f), new Color(0.5f, 0.55f, 0.5f, 0.25f), false, false, true);
                    HC(p, new Vector3(0, 0.91f, 0), new Vector3(0.6f, 0.02f, 0.6f), C("bcd0be"), false, false, true);
                    break;
                // i runs -1, 0 and 1. The centre panel sits at z 0 and the two side panels are
                // pushed back to z 0.12.
                case 39:
                    foreach (int i in new int[] { -1, 0, 1 })
                    {
                        Vector3 at = new Vector3(i * 0.55f, 0.9f, i == 0 ? 0f : 0.12f);
                        // solid && i == 0 gives the flag only to the centre panel, so at most one
                        // of the three takes solid.
                        HC(p, at, new Vector3(0.5f, StageH, 0.06f), C("d8b07a"), false, solid && i == 0, true);
                        // The two thinner layers are offset along -z from at (-0.035 and -0.045)
                        // so that they lie in front of the panel. The centre uses "ffc4dc" and the
                        // sides use "f4efe4".
                        HC(p, at + new Vector3(0, 0.1f, -0.035f), new Vector3(0.4f, 1.4f, 0.01f), C(i == 0 ? "ffc4dc" : "f4efe4"), false, false, true);
                        HC(p, at + new Vector3(0, NarrOut, -0.045f), new Vector3(0.18f, 0.18f, 0.01f), C("ffe08a"), false, false, true);
                    }
                    break;
                // The top piece takes solid. The pieces below it at x NarrIn and -0.6 are 0.72
                // tall, which reaches from the floor to under the top at 0.76.
                case 40:
                    HC(p, new Vector3(0, 0.76f, 0), new Vector3(1.4f, 0.08f, RollTime), wood, false, solid, true);
                    HC(p, new Vector3(NarrIn, 0.38f, 0), new Vector3(NarrIn, 0.72f, 0.65f), dk, false, false, true);
                    HC(p, new Vector3(-0.6f, 0.38f, 0), new Vector3(0.08f, 0.72f, 0.65f), dk, false, false, true);
                    HC(p, new Vector3(-0.2f, 0.81f, 0), new Vector3(0.4f, 0.01f, NarrOut), white, false, false, true);
                    HC(p, new Vector3(0.4f, RiftClose, 0.15f), new Vector3(0.08f, 0.12f, 0.08f), C("f4efe4"), false, false, true);
                    HC(p, new Vector3(0.4f, 0.95f, 0.15f), new Vector3(0.04f, 0.07f, 0.04f), UnityEngine.Color.white, true, false, true);
                    HC(p, new Vector3(0, NarrIn, -0.6f), new Vector3(NarrIn, 0.06f, NarrIn), gold, false, false, true);
                    HC(p, new Vector3(0, 0.75f, -0.8f), new Vector3(NarrIn, 0.55f, 0.06f), gold, false, false, true);
                    break;
                // The braces scope br to this case. Everything created inside them is a child of
                // br.
                case 41:
                    {
                        // br sits at p's origin with the int argument 1 and axis Vector3.right.
                        // The six parts inside the braces use br as their parent, so their offsets
                        // are relative to br.
                        Transform br = AnimPart(p, Vector3.zero, 1, 1.2f, 5f, Vector3.right);
                        foreach (int s in new int[] { -1, 1 })
                            HC(br, new Vector3(s * NarrOut, 0.05f, 0), new Vector3(0.06f, 0.08f, 0.95f), dk, false, false, true);
                        HC(br, new Vector3(0, 0.42f, 0), new Vector3(0.66f, 0.08f, 0.6f), gold, false, false, true);
                        HC(br, new Vector3(0, 0.9f, NarrOut), new Vector3(0.66f, 0.9f, 0.06f), gold, false, false, true);
                        foreach (int s in new int[] { -1, 1 })
                            HC(br, new Vector3(s * NarrOut, 0.22f, 0), new Vector3(0.06f, GlBallR, 0.06f), dk, false, false, true);
                        HC(br, new Vector3(0, 0.48f, 0), new Vector3(0.5f, 0.06f, 0.46f), C("c8403a"), false, false, true);
                    }
                    // This is the only call in this case that takes solid. It is attached to p
                    // after the block and is not a child of br. It is also the only call here that
                    // passes false as the last flag.
                    HC(p, new Vector3(0, 0.02f, 0), new Vector3(RollTime, 0.04f, 0.9f), C("4a3428"), false, solid, false);
                    break;
                // Every call in this case passes false both in the solid slot and as the last
                // flag, so kind 42 ignores the solid argument.
                case 42:
                    for (int i = 0; i < 4; i++)
                    {
                        // The width narrows by NarrIn per layer: 2 for i = 0 and 2 - 3*NarrIn for
                        // i = 3.
                        float w = 2f - i * NarrIn;
                        // Each layer is two pieces with x and z extents swapped, w by 0.6w and
                        // then 0.6w by w. Layers rise by 0.006 and the second piece sits 0.001
                        // above the first; layer 3 is at 0.033 and 0.034. Even layers use "3d8ad8"
                        // and odd layers use "f4efe4".
                        HC(p, new Vector3(0, 0.015f + i * 0.006f, 0), new Vector3(w, 0.02f, w * 0.6f), C(i % 2 == 0 ? "3d8ad8" : "f4efe4"), false, false, false);
                        HC(p, new Vector3(0, 0.016f + i * 0.006f, 0), new Vector3(w * 0.6f, 0.02f, w), C(i % 2 == 0 ? "3d8ad8" : "f4efe4"), false, false, false);
                    }
                    break;
                // The braces scope fo and the loop's f to this case.
                case 43:
                    {
                        HC(p, new Vector3(0, 0.4f, 0), new Vector3(1.2f, 0.8f, 0.5f), dk, false, solid, true);
                        HC(p, new Vector3(0, NormDmg, 0), new Vector3(NormDmg, 0.6f, 0.44f), C("4fc458"), true, false, true);
                        HC(p, new Vector3(0, 0.83f, 0), new Vector3(1.08f, 0.06f, 0.42f), C("2f9a3a"), false, false, true);
                        HC(p, new Vector3(-0.35f, 0.95f, 0.05f), new Vector3(0.05f, 0.24f, 0.05f), C("4fae52"), false, false, true);
                        HC(p, new Vector3(NarrOut, 0.92f, -0.05f), new Vector3(0.05f, 0.18f, 0.05f), C("6fd65a"), false, false, true);
                        HC(p, new Vector3(0, 1.42f, 0), new Vector3(1.14f, 0.05f, 0.48f), C("3a3440"), false, false, true);
                        string[] fo = new string[] { "ff8a2a", "ffd23f", "ff5a8a" };
                        for (int i = 0; i < 3; i++)
                        {
                            // The three copies start at y 1.0, 1.12 and 1.24 with the int argument
                            // 2 and axis Vector3.up. The fourth argument grows by AltarStepRise
                            // per copy.
                            Transform f = AnimPart(p, new Vector3(0, 1f + i * 0.12f, 0), 2, 0.9f + i * AltarStepRise, 0.32f, Vector3.up);
                            // The code expects the transform from AnimPart to carry a HomeAnim
                            // component; without one GetComponent returns null and this line
                            // throws. Phases of 0, 2.1 and 4.2 offset the three copies from one
                            // another.
                            f.GetComponent<HomeAnim>().phase = i * 2.1f;
                            HC(f, Vector3.zero, new Vector3(0.1f, 0.07f, 0.04f), C(fo[i]), true, false, true);
                            HC(f, new Vector3(-0.07f, 0, 0), new Vector3(0.05f, 0.08f, 0.02f), C(fo[i]), true, false, true);
                        }
                    }
                    break;
                // The body takes solid. The four corner pieces and the top pieces below are
                // decorative.
                case 44:
                    HC(p, new Vector3(0, 0.38f, 0), new Vector3(0.9f, 0.55f, KPersp), white, false, solid, true);
                    HC(p, new Vector3(0, 0.62f, 0), new Vector3(0.74f, 0.04f, 1.5f), C("8ad0ff"), true, false, true);
                    // mx and mz over ±1 place four corner pieces at (±0.35, 0.06, ±RollTime).
                    foreach (int mx in new int[] { -1, 1 })
                        foreach (int mz in new int[] { -1, 1 })
                            HC(p, new Vector3(mx * 0.35f, 0.06f, mz * RollTime), new Vector3(0.12f, 0.12f, 0.12f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0, RiftClose, 0.78f), new Vector3(0.06f, 0.4f, 0.06f), C("ffe08a"), false, false, true);
                    HC(p, new Vector3(0, 1.02f, 0.68f), new Vector3(0.06f, 0.06f, 0.2f), UnityEngine.Color.white, false, false, true);
                    // The four pieces sit at x = -0.2, -0.07, 0.06 and 0.19. z alternates between
                    // HomeSeaLevel for even i and HomeSeaLevel + 0.2 for odd i.
                    for (int i = 0; i < 4; i++)
                        HC(p, new Vector3(-0.2f + i * 0.13f, 0.68f, HomeSeaLevel + (i % 2) * 0.2f), new Vector3(0.14f, 0.1f, 0.14f), UnityEngine.Color.white, false, false, true);
                    break;
                // Only the base takes solid. The three flat layers at y 1 and y 1.3 step along -z,
                // from 0 to -0.045 and -0.05.
                case 45:
                    HC(p, new Vector3(0, 0.05f, 0), new Vector3(0.6f, 0.1f, 0.4f), dk, false, solid, true);
                    HC(p, new Vector3(0, 1f, 0), new Vector3(0.66f, KPersp, 0.08f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0, 1f, -0.045f), new Vector3(0.54f, 1.56f, 0.01f), C("cfe8f4"), true, false, true);
                    HC(p, new Vector3(-0.12f, 1.3f, -0.05f), new Vector3(0.06f, 0.5f, 0.01f), UnityEngine.Color.white, true, false, true);
                    break;
                // Both posts on each side pass solid, so this case gives the flag to four pieces.
                case 46:
                    foreach (int s in new int[] { -1, 1 })
                    {
                        HC(p, new Vector3(s * NormDmg, 1.2f, -0.35f), new Vector3(0.14f, 2.4f, 0.14f), wood, false, solid, true);
                        HC(p, new Vector3(s * NormDmg, 1.2f, 0.35f), new Vector3(0.14f, 2.4f, 0.14f), wood, false, solid, true);
                    }
                    // The cross piece at y 2.42 spans 2.4 in x and joins the post pairs at x =
                    // ±NormDmg.
                    HC(p, new Vector3(0, 2.42f, 0), new Vector3(2.4f, 0.14f, 0.14f), dk, false, false, true);
                    {
                        // f hangs from y 2.38 with the int argument 1 and axis Vector3.right. Its
                        // children sit at negative y offsets down to -1.85, so they hang below
                        // that point.
                        Transform f = AnimPart(p, new Vector3(0, 2.38f, 0), 1, 1.4f, 12f, Vector3.right);
                        foreach (int s in new int[] { -1, 1 })
                            HC(f, new Vector3(s * 0.5f, -0.9f, 0), new Vector3(0.04f, StageH, 0.04f), C("c8b89a"), false, false, true);
                        HC(f, new Vector3(0, -1.85f, 0), new Vector3(1.2f, 0.1f, 0.5f), gold, false, false, true);
                        HC(f, new Vector3(0, -1.55f, 0.22f), new Vector3(1.2f, 0.5f, 0.06f), gold, false, false, true);
                        HC(f, new Vector3(0, -1.78f, -0.02f), new Vector3(1f, 0.08f, 0.4f), C("e8402a"), false, false, true);
                    }
                    break;
                case 47:
                    foreach (int s in new int[] { -1, 1 })
                    {
                        HC(p, new Vector3(s * 1.6f, 0.9f, 0), new Vector3(0.18f, StageH, 0.18f), dk, false, solid, true);
                        HC(p, new Vector3(s * 1.6f, 1.85f, 0), new Vector3(0.26f, 0.1f, 0.26f), C(""), false, false, true);
                    }
                    // Seven segments run x = -1.2 to 1.2 in steps of 0.4, centred between the
                    // posts.
                    for (int i = 0; i < 7; i++)
                    {
                        float x = -1.2f + i * 0.4f;
                        // The sag follows sin(i/6·π). i = 0 and i = 6 give about 0, so y ≈ 1.35,
                        // while i = 3 gives 1, the lowest point at 1.35 - NarrIn.
                        float y = 1.35f - Mathf.Sin(i / 6f * Mathf.PI) * NarrIn;
                        HC(p, new Vector3(x, y, 0), new Vector3(0.42f, 0.06f, 0.75f),
                            i % 2 == 0 ? C("e8402a") : C("ffd23f"), false, false, true);
                    }
                    break;
                // Here solid goes to the base and to all four pillars, five pieces in all.
                case 48:
                    HC(p, new Vector3(0, 0.12f, 0), new Vector3(RippleSpeed, 0.24f, RippleSpeed), stone, false, solid, true);
                    // sx and sz over ±1 place the four pillars at (±1.55, 1.4, ±1.55).
                    foreach (int sx in new int[] { -1, 1 })
                        foreach (int sz in new int[] { -1, 1 })
                            HC(p, new Vector3(sx * 1.55f, 1.4f, sz * 1.55f), new Vector3(0.22f, 2.4f, 0.22f), white, false, solid, true);
                    // Four stacked layers with x and z extents of 4, 3, 2 and 1, at heights RuneR,
                    // +0.28, +0.56 and +0.84. Even layers use "4a7a5a" and odd layers "3e6a4e".
                    for (int r = 0; r < 4; r++)
                        HC(p, new Vector3(0, RuneR + r * 0.28f, 0), new Vector3(4f - r * 1f, NarrOut, 4f - r * 1f),
                            r % 2 == 0 ? C("4a7a5a") : C("3e6a4e"), false, false, true);
                    HC(p, new Vector3(0, 3.95f, 0), new Vector3(0.24f, 0.4f, 0.24f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0, 2.3f, 0), new Vector3(NarrOut, GlBallR, NarrOut), C("ffe8a0"), true, false, true);
                    foreach (int sx in new int[] { -1, 1 })
                        HC(p, new Vector3(sx * 1.55f, 0.55f, 0), new Vector3(0.08f, 0.5f, 3f), white, false, false, true);
                    HC(p, new Vector3(0, 0.55f, 1.55f), new Vector3(3f, 0.5f, 0.08f), white, false, false, true);
                    // ItemLight gets the solid flag as its last argument, as the base HC call
                    // does.
                    ItemLight(p, new Vector3(0, RuneTrigger, 0), C("ffe0a0"), 7f, 0.9f, solid);
                    break;
                // Three stacked pieces, each a little smaller and offset, with only the bottom one
                // taking solid.
                case 49:
                    HC(p, new Vector3(0, 0.35f, 0), new Vector3(1.4f, RollTime, 1f), C("e0c050"), false, solid, true);
                    HC(p, new Vector3(0.1f, RiftClose, 0), new Vector3(1f, 0.4f, 0.8f), C("d4b040"), false, false, true);
                    HC(p, new Vector3(-0.2f, 1.12f, 0.05f), new Vector3(0.6f, 0.2f, 0.5f), C("f0d878"), false, false, true);
                    break;
                case 50:
                    HC(p, new Vector3(0, 0.5f, 0), new Vector3(0.8f, 0.4f, NormDmg), C("8a8478"), false, solid, true);
                    HC(p, new Vector3(0, 0.22f, -0.6f), new Vector3(0.12f, 0.44f, 0.44f), dk, false, false, true);
                    foreach (int s in new int[] { -1, 1 })
                        HC(p, new Vector3(s * NarrOut, 0.55f, RiftClose), new Vector3(0.06f, 0.06f, RollTime), wood, false, false, true);
                    HC(p, new Vector3(-0.15f, 0.8f, 0), new Vector3(GlBallR, 0.28f, GlBallR), C("ffe08a"), false, false, true);
                    HC(p, new Vector3(0.18f, 0.78f, AltarStepRise), new Vector3(0.28f, 0.22f, 0.28f), UnityEngine.Color.white, false, false, true);
                    HC(p, new Vector3(0.15f, 0.76f, -0.25f), new Vector3(0.22f, 0.2f, 0.22f), C("e8402a"), false, false, true);
                    break;
                // A tall pole takes solid. Every later part is placed around its top, between y
                // 1.3 and 2.1.
                case 51:
                    HC(p, new Vector3(0, 1f, 0), new Vector3(0.12f, 2f, 0.12f), wood, false, solid, true);
                    HC(p, new Vector3(0, 1.45f, 0), new Vector3(1.4f, 0.1f, 0.1f), wood, false, false, true);
                    HC(p, new Vector3(0, 1.3f, 0), new Vector3(0.55f, 0.6f, NarrOut), C("e8eef6"), false, false, true);
                    foreach (int s in new int[] { -1, 1 })
                        HC(p, new Vector3(s * 0.5f, 1.42f, 0), new Vector3(NarrOut, 0.2f, 0.22f), C("c8403a"), false, false, true);
                    HC(p, new Vector3(0, 1.88f, 0), new Vector3(GlBallR, GlBallR, NarrOut), C("e8c890"), false, false, true);
                    foreach (int s in new int[] { -1, 1 })
                        HC(p, new Vector3(s * 0.08f, 1.92f, -0.16f), new Vector3(0.06f, 0.06f, 0.02f), C("1a1820"), false, false, true);
                    HC(p, new Vector3(0, 2.1f, 0), new Vector3(0.6f, 0.06f, 0.5f), C("d8b840"), false, false, true);
                    HC(p, new Vector3(0, RuneTrigger, 0), new Vector3(0.32f, 0.16f, NarrOut), C("d8b840"), false, false, true);
                    foreach (int s in new int[] { -1, 1 })
                        HC(p, new Vector3(s * RollTime, 1.4f, 0), new Vector3(0.12f, 0.16f, 0.12f), C("f0d878"), false, false, true);
                    break;
                // The body is 4 tall, centred at y 2, and takes solid. Three tiers above it step
                // inward, from 2.3 to 1.5 to RollTime.
                case 52:
                    HC(p, new Vector3(0, 2f, 0), new Vector3(2f, 4f, 2f), white, false, solid, true);
                    HC(p, new Vector3(0, 4.3f, 0), new Vector3(2.3f, 0.5f, 2.3f), C("b85a3a"), false, false, true);
                    HC(p, new Vector3(0, 4.75f, 0), new Vector3(1.5f, NarrIn, 1.5f), C("a44e32"), false, false, true);
                    HC(p, new Vector3(0, 5.1f, 0), new Vector3(RollTime, 0.35f, RollTime), C("b85a3a"), false, false, true);
                    HC(p, new Vector3(0, RollTime, -1.01f), new Vector3(RollTime, 1.3f, 0.04f), dk, false, false, true);
                    HC(p, new Vector3(0, GainLife, -1.01f), new Vector3(NarrIn, NarrIn, 0.04f), C("ffe8a0"), true, false, true);
                    HC(p, new Vector3(0, RippleSpeed, -1.15f), new Vector3(NarrOut, NarrOut, NarrOut), dk, false, false, true);
                    Transform cab = AnimPart(p, new Vector3(0, RippleSpeed, -1.35f), 0, 1.4f, 1f, Vector3.forward);
                    for (int i = 0; i < 4; i++)
                    {
                        // Four rotations of 0, 90, 180 and 270 degrees about z.
                        Quaternion a = Quaternion.Euler(0, 0, i * 90f);
                        // Only the position is rotated by a, not the size. Odd i therefore swaps
                        // the size from tall to wide, which keeps each arm's long side pointing
                        // outward from cab's centre.
                        HC(cab, a * new Vector3(0, 1.3f, 0), i % 2 == 0 ? new Vector3(0.12f, GainLife, 0.06f) : new Vector3(GainLife, 0.12f, 0.06f), wood, false, false, true);
                        // For i = 1, rotating (0.28, 1.5, 0.03) by 90° about z gives (-1.5, 0.28,
                        // 0.03). The z value is unchanged by this rotation.
                        Vector3 wp = a * new Vector3(0.28f, 1.5f, 0.03f);
                        Vector3 ws = i % 2 == 0 ? new Vector3(NarrIn, 2.0f, 0.03f) : new Vector3(2.0f, NarrIn, 0.03f);
                        HC(cab, wp, ws, C("f4efe4"), false, false, true);
                    }
                    HC(cab, Vector3.zero, new Vector3(GlBallR, GlBallR, 0.2f), C("ffe8a0"), false, false, true);
                    break;
                // The stone base takes solid. A thin layer with the fifth argument set to true
                // lies on top at y 0.21.
                case 53:
                    HC(p, new Vector3(0, 0.1f, 0), new Vector3(2.8f, 0.2f, RuneTrigger), stone, false, solid, true);
                    HC(p, new Vector3(0, 0.21f, 0), new Vector3(2.4f, 0.03f, StageH), C("e8f4ff"), true, false, true);
                    // Eight pieces on an ellipse with radii 1.35 in x and 1.05 in z.
                    for (int i = 0; i < 8; i++)
                    {
                        // 0.785 is roughly π/4. For i = 2, a ≈ 1.57, which places the piece near
                        // (0, AltarStepRise, 1.05).
                        float a = i * 0.785f;
                        HC(p, new Vector3(Mathf.Cos(a) * 1.35f, AltarStepRise, Mathf.Sin(a) * 1.05f), new Vector3(NarrIn, NarrOut, 0.4f), C(i % 2 == 0 ? "9a9690" : "b0aca4"), false, false, true);
                    }
                    HC(p, new Vector3(0.6f, 0.24f, NarrOut), new Vector3(0.4f, 0.02f, 0.4f), C("4fae52"), false, false, true);
                    HC(p, new Vector3(0.6f, 0.28f, NarrOut), new Vector3(0.12f, 0.06f, 0.12f), C("ffe08a"), false, false, true);
                    for (int i = 0; i < 3; i++)
                    {
                        // All three copies start at (-0.2, 0.2, 0) with the int argument 2. The
                        // fourth argument is 0.6, 0.8 and 1.0 and the fifth is 0.55, 0.67 and 0.79
                        // for i = 0..2.
                        Transform o = AnimPart(p, new Vector3(-0.2f, 0.2f, 0), 2, 0.6f + i * 0.2f, 0.55f + i * 0.12f, Vector3.up);
                        // Phases 0, 2.3 and 4.6 offset the copies. The code again expects a
                        // HomeAnim component on each returned transform.
                        o.GetComponent<HomeAnim>().phase = i * 2.3f;
                        // Only the middle copy (i == 1) uses "ffffff"; the other two use "ff8a2a".
                        HC(o, Vector3.zero, new Vector3(0.22f, 0.06f, 0.1f), C(i == 1 ? "ffffff" : "ff8a2a"), true, false, true);
                        HC(o, new Vector3(-0.14f, 0, 0), new Vector3(0.1f, 0.05f, 0.14f), C("ffe08a"), true, false, true);
                    }
                    break;
                // Two pieces in this case take solid: the body at z 0.6 and the stone base at z
                // -0.6.
                case 54:
                    HC(p, new Vector3(0, NormDmg, 0.6f), new Vector3(2.4f, RuneTrigger, 1f), C("8a8680"), false, solid, true);
                    HC(p, new Vector3(-0.7f, 2.3f, 0.6f), new Vector3(1f, 0.5f, 0.9f), C("9a9690"), false, false, true);
                    HC(p, new Vector3(0.8f, 2.4f, RollTime), new Vector3(0.8f, 0.6f, 0.8f), C("7c7872"), false, false, true);
                    HC(p, new Vector3(0, 0.1f, -0.6f), new Vector3(2.8f, 0.2f, 1.6f), stone, false, solid, true);
                    HC(p, new Vector3(0, 0.21f, -0.6f), new Vector3(2.4f, 0.03f, 1.3f), C("c0e0f0"), true, false, true);
                    HC(p, new Vector3(0, 1.2f, 0.08f), new Vector3(0.8f, 2f, 0.06f), C("ffffff"), true, false, true);
                    // Three copies at x = -0.25 + i*AltarStepRise on y 1.2, with the int argument
                    // 4.
                    for (int i = 0; i < 3; i++)
                    {
                        Transform pl = AnimPart(p, new Vector3(-0.25f + i * AltarStepRise, 1.2f, 0.04f), 4, 3.2f + i * RollTime, 0.5f, Vector3.up);
                        // The phase steps by KPersp, so the copies get 0, KPersp and 2*KPersp.
                        pl.GetComponent<HomeAnim>().phase = i * KPersp;
                        HC(pl, Vector3.zero, new Vector3(0.14f, 0.5f, 0.03f), C("eef8ff"), true, false, true);
                    }
                    {
                        // The braces scope st to this block. It uses the int argument 3 with axis
                        // Vector3.up.
                        Transform st = AnimPart(p, new Vector3(0, NarrOut, -0.15f), 3, 1.5f, 1.2f, Vector3.up);
                        HC(st, Vector3.zero, new Vector3(1f, 0.12f, 0.5f), C("ff6f80"), true, false, true);
                    }
                    HC(p, new Vector3(-0.9f, NarrOut, -0.9f), new Vector3(0.4f, 0.4f, 0.4f), C("4fae52"), false, false, true);
                    HC(p, new Vector3(1f, 0.28f, -1f), new Vector3(NarrOut, 0.06f, NarrOut), C("4fae52"), false, false, true);
                    break;
                // Nine segments, each passing solid, so every segment takes the flag.
                case 55:
                    for (int i = 0; i < 9; i++)
                    {
                        // z runs -2 to 2 in steps of 0.5.
                        float z = -2f + i * 0.5f;
                        // The rise follows sin(i/8·π)·0.6. i = 0 and 8 stay near 0.15 and i = 4
                        // peaks at 0.75.
                        float y = 0.15f + Mathf.Sin(i / 8f * Mathf.PI) * 0.6f;
                        HC(p, new Vector3(0, y, z), new Vector3(1.6f, 0.12f, 0.46f),
                            i % 2 == 0 ? C("c08a52") : C("b07c48"), false, solid, true);
                        // Rails at x = ±0.75 sit NarrIn above each segment's y, so they follow the
                        // same curve.
                        foreach (int s in new int[] { -1, 1 })
                            HC(p, new Vector3(s * 0.75f, y + NarrIn, z), new Vector3(0.08f, 0.08f, 0.5f), C("c8403a"), false, false, true);
                        // Only even i adds the upright pair, which gives five pairs for i = 0, 2,
                        // 4, 6 and 8.
                        if (i % 2 == 0)
                            foreach (int s in new int[] { -1, 1 })
                                HC(p, new Vector3(s * 0.75f, y + 0.22f, z), new Vector3(0.08f, NarrIn, 0.08f), C("c8403a"), false, false, true);
                    }
                    break;
                // Only the pole takes solid. The part on wl takes its offsets from wl, which sits
                // at y 1.25 and 0.06 along -z.
                case 56:
                    {
                        HC(p, new Vector3(0, 0.6f, 0), new Vector3(0.06f, 1.2f, 0.06f), wood, false, solid, true);
                        // The fourth argument is 4, with int argument 0 and axis Vector3.forward.
                        Transform wl = AnimPart(p, new Vector3(0, 1.25f, -0.06f), 0, 4f, 1f, Vector3.forward);
                        string[] cols = new string[] { "ff5a6a", "ffd23f", "3d8ad8", "6fd65a" };
                        for (int i = 0; i < 4; i++)
                        {
                            // Rotating (0.12, 0.12, 0) in steps of 90° about z gives (0.12, 0.12),
                            // (-0.12, 0.12), (-0.12, -0.12) and (0.12, -0.12). The sizes are equal
                            // in x and y, so unlike kind 52 no swap is needed.
                            Quaternion a = Quaternion.Euler(0, 0, i * 90f);
                            HC(wl, a * new Vector3(0.12f, 0.12f, 0), new Vector3(0.22f, 0.22f, 0.02f), C(cols[i]), false, false, true);
                        }
                        HC(wl, Vector3.zero, new Vector3(0.06f, 0.06f, 0.06f), dk, false, false, true);
                    }
                    break;
                // The pole takes solid. The top parts sit between y 1.75 and 2.1, and bp hangs
                // just above them.
                case 57:
                    {
                        HC(p, new Vector3(0, 0.8f, 0), new Vector3(0.08f, 1.6f, 0.08f), wood, false, solid, true);
                        HC(p, new Vector3(0, 1.75f, 0), new Vector3(NarrIn, 0.4f, 0.4f), C("f2c83a"), false, false, true);
                        HC(p, new Vector3(0, 2f, 0), new Vector3(0.56f, 0.12f, 0.5f), C("c8403a"), false, false, true);
                        HC(p, new Vector3(0, 2.1f, 0), new Vector3(NarrOut, 0.1f, 0.5f), C("c8403a"), false, false, true);
                        HC(p, new Vector3(0, 1.75f, -0.205f), new Vector3(0.14f, 0.14f, 0.01f), UnityEngine.Color.white, false, false, true);
                        // bp uses the int argument 4 with a small fifth argument of 0.03. Its
                        // three children step along -z from 0 to -0.13.
                        Transform bp = AnimPart(p, new Vector3(0.1f, 2.22f, 0), 4, 2.5f, 0.03f, Vector3.up);
                        HC(bp, Vector3.zero, new Vector3(0.12f, 0.1f, 0.16f), UnityEngine.Color.white, false, false, true);
                        HC(bp, new Vector3(0, 0.06f, -0.08f), new Vector3(0.08f, 0.08f, 0.08f), UnityEngine.Color.white, false, false, true);
                        HC(bp, new Vector3(0, 0.05f, -0.13f), new Vector3(0.03f, 0.03f, 0.04f), C("f0a030"), false, false, true);
                    }
                    break;
                // Both posts take solid. The two cross pieces at y 0.75 and 0.4 span 2 in x,
                // reaching both posts at ±0.95.
                case 58:
                    foreach (int s in new int[] { -1, 1 })
                        HC(p, new Vector3(s * 0.95f, 0.5f, 0), new Vector3(0.16f, 1f, 0.16f), white, false, solid, true);
                    HC(p, new Vector3(0, 0.75f, 0), new Vector3(2f, 0.12f, 0.12f), wood, false, false, true);
                    HC(p, new Vector3(0, 0.4f, 0), new Vector3(2f, 0.12f, 0.12f), C("7a5434"), false, false, true);
                    break;
                case 59:
                    {
                        string[] cols = new string[] { "ff8fc0", "ffffff", "ffd23f", "c8a0ff", "ff5a6a" };
                        // i runs 0..12 inclusive, which gives 13 points over a half circle.
                        for (int i = 0; i <= 12; i++)
                        {
                            // a goes from 0 to π in steps of π/12.
                            float a = i / 12f * Mathf.PI;
                            // x = cos(a)·NormDmg runs from +NormDmg at i = 0 to -NormDmg at i =
                            // 12. y rises from 0.2 to 0.2 + RuneTrigger at i = 6.
                            Vector3 at = new Vector3(Mathf.Cos(a) * NormDmg, 0.2f + Mathf.Sin(a) * RuneTrigger, 0);
                            // Only the two end points (i = 0 and i = 12) take solid.
                            HC(p, at, new Vector3(0.24f, 0.24f, 0.24f), white, false, solid && (i == 0 || i == 12), true);
                            // The colour index is i % 5. For example, i = 7 gives index 2, which
                            // is "ffd23f".
                            HC(p, at + new Vector3(0, 0, -0.14f), new Vector3(0.16f, 0.14f, 0.08f), C(cols[i % cols.Length]), false, false, true);
                        }
                        break;
                    }
                case 60:
                    {
                        // Eight pieces on a circle of radius 0.55, spaced about π/4 apart.
                        for (int i = 0; i < 8; i++)
                        {
                            float a = i * 0.785f;
                            // solid && i % 2 == 0 passes the flag to the even pieces only, four of
                            // the eight.
                            HC(p, new Vector3(Mathf.Cos(a) * 0.55f, 0.1f, Mathf.Sin(a) * 0.55f), new Vector3(0.28f, 0.2f, 0.28f),
                                C(i % 2 == 0 ? "8a8680" : "9a9690"), false, solid && i % 2 == 0, true);
                        }
                        // This piece and the one below have swapped x and z sizes, which makes a
                        // cross at the centre.
                        HC(p, new Vector3(0, 0.12f, 0), new Vector3(RollTime, 0.1f, 0.14f), white, false, false, true);
                        HC(p, new Vector3(0, 0.12f, 0), new Vector3(0.14f, 0.1f, RollTime), white, false, false, true);
                        // sp uses the int argument 3 with axis Vector3.up. Its three children
                        // stack at y AltarStepRise, 0.42 and RollTime.
                        Transform sp = AnimPart(p, new Vector3(0, 0.15f, 0), 3, 1.6f, 1.3f, Vector3.up);
                        HC(sp, new Vector3(0, AltarStepRise, 0), new Vector3(0.42f, 0.5f, 0.42f), gold, true, false, true);
                        HC(sp, new Vector3(0, 0.42f, 0), new Vector3(0.24f, 0.5f, 0.24f), C("ffb040"), true, false, true);
                        HC(sp, new Vector3(0, RollTime, 0), new Vector3(0.1f, 0.22f, 0.1f), C("f08020"), true, false, true);
                        // The light is placed on p, not on sp, at y 0.8, and it receives solid.
                        ItemLight(p, new Vector3(0, 0.8f, 0), C("ffa050"), 8f, 1.3f, solid);
                        break;
                    }
                case 61:
                    {
                        HC(p, new Vector3(0, RollTime, 0), new Vector3(0.08f, 1.4f, 0.08f), C("5a4030"), false, solid, true);
                        HC(p, new Vector3(0, 1.45f, 0), new Vector3(0.18f, 0.18f, 0.18f), C("3a3440"), false, false, true);
                        // my sits above the top cap at y 1.55, with int argument 3 and fourth
                        // argument StageH.
                        Transform my = AnimPart(p, new Vector3(0, 1.55f, 0), 3, StageH, 1.2f, Vector3.up);
                        HC(my, new Vector3(0, 0.1f, 0), new Vector3(0.16f, 0.22f, 0.16f), C("ffb040"), true, false, true);
                        HC(my, new Vector3(0, 0.2f, 0), new Vector3(0.08f, 0.16f, 0.08f), C("f08020"), true, false, true);
                        // The light goes on p at y StageH and does not hang under my.
                        ItemLight(p, new Vector3(0, StageH, 0), C("ffb060"), 6f, 0.9f, solid);
                        break;
                    }
                case 62:
                    {
                        HC(p, new Vector3(0, NormDmg, 0), new Vector3(0.1f, RuneTrigger, 0.1f), C("3a3440"), false, solid, true);
                        HC(p, new Vector3(0, RuneTrigger, HomeSeaLevel), new Vector3(0.08f, 0.08f, 0.6f), C("3a3440"), false, false, true);
                        // pv sits at (0, 2.15, -0.55) with the int argument 1 and axis
                        // Vector3.right. Its children hang below it at negative y.
                        Transform pv = AnimPart(p, new Vector3(0, 2.15f, -0.55f), 1, 1.3f, 6f, Vector3.right);
                        HC(pv, new Vector3(0, -0.12f, 0), new Vector3(0.02f, 0.24f, 0.02f), C("3a3440"), false, false, true);
                        HC(pv, new Vector3(0, -0.45f, 0), new Vector3(GlBallR, 0.46f, GlBallR), white, true, false, true);
                        HC(pv, new Vector3(0, -0.2f, 0), new Vector3(0.24f, 0.05f, 0.24f), C("3a2018"), false, false, true);
                        HC(pv, new Vector3(0, -0.7f, 0), new Vector3(0.24f, 0.05f, 0.24f), C("3a2018"), false, false, true);
                        // ItemLight is placed on p, not pv, so it stays where it is set rather
                        // than following pv.
                        ItemLight(p, new Vector3(0, 1.6f, -0.55f), C("ff9a70"), 6f, 0.8f, solid);
                        break;
                    }
                case 63:
                    // With a step of 2, s takes only -1 and 1, which places two posts at x = ±1.6.
                    for (int s = -1; s <= 1; s += 2)
                        HC(p, new Vector3(s * 1.6f, 1.2f, 0), new Vector3(0.1f, 2.4f, 0.1f), C("2a2830"), false, solid, true);
                    {
                        string[] cols = new string[] { "ffe8a0", "ff9cc7", "8ad0ff", "b8ff9a" };
                        for (int i = 0; i <= 12; i++)
                        {
                            // The step is 3.2/12 ≈ 0.267, so the 13 points span exactly -1.6 to
                            // 1.6, from post to post.
                            float x = -1.6f + i * (3.2f / 12f);
                            // The sag follows sin(i/12·π)·0.4. i = 6 reaches the lowest point, y
                            // 1.9.
                            float y = 2.3f - Mathf.Sin(i / 12f * Mathf.PI) * 0.4f;
                            HC(p, new Vector3(x, y, 0), new Vector3(0.27f, 0.02f, 0.02f), C("2a2830"), false, false, true);
                            // Only odd i adds a hanging piece, six in all. The index (i/2) % 4
                            // uses integer division: i = 1, 3, 5, 7, 9 and 11 map to 0, 1, 2, 3, 0
                            // and 1.
                            if (i % 2 == 1)
                                HC(p, new Vector3(x, y - 0.08f, 0), new Vector3(0.09f, 0.11f, 0.09f), C(cols[(i / 2) % cols.Length]), true, false, true);
                        }
                        break;
                    }
                // The base takes solid. Mirrored panels at x = ±0.16 flank the central piece.
                case 64:
                    HC(p, new Vector3(0, 0.08f, 0), new Vector3(GlBallR, 0.16f, GlBallR), C("2a2830"), false, solid, true);
                    HC(p, new Vector3(0, NarrIn, 0), new Vector3(NarrOut, 0.5f, NarrOut), C("ffe0a0"), true, false, true);
                    foreach (int m in new int[] { -1, 1 })
                        HC(p, new Vector3(m * 0.16f, NarrIn, 0), new Vector3(0.03f, 0.52f, 0.32f), C("2a2830"), false, false, true);
                    HC(p, new Vector3(0, 0.74f, 0), new Vector3(0.38f, 0.08f, 0.38f), C("2a2830"), false, false, true);
                    HC(p, new Vector3(0, TrSitHeight, 0), new Vector3(0.08f, 0.14f, 0.08f), C("2a2830"), false, false, true);
                    // The light sits at y 0.5 inside the central piece and receives solid.
                    ItemLight(p, new Vector3(0, 0.5f, 0), C("ffd890"), 5f, 0.8f, solid);
                    break;
                // Only the two posts at x = ±KPersp take solid. Everything hanging from bb does
                // not.
                case 65:
                    {
                        foreach (int s in new int[] { -1, 1 })
                            HC(p, new Vector3(s * KPersp, 1.3f, 0), new Vector3(0.1f, GainLife, 0.1f), C("8a6040"), false, solid, true);
                        string[] cols = new string[] { "ff5a6a", "ffd23f", "3d8ad8", "6fd65a", "ff8fc0", "8a6bff" };
                        // bb sits at (0, 2.5, 0) with the int argument 1 and axis Vector3.right.
                        // Every piece made in the loop is attached to bb.
                        Transform bb = AnimPart(p, new Vector3(0, 2.5f, 0), 1, NormDmg, 3f, Vector3.right);
                        // The loop count comes from PTile.
                        for (int i = 0; i < PTile; i++)
                        {
                            // x starts at -1.5 and moves by NarrOut per step.
                            float x = -1.5f + i * NarrOut;
                            // The dip follows -sin(i/10·π)·0.35. i = 5 reaches -0.35, and i = 0
                            // and i = 10 sit near 0.
                            float y = -Mathf.Sin(i / 10f * Mathf.PI) * 0.35f;
                            HC(bb, new Vector3(x, y, 0), new Vector3(0.31f, 0.02f, 0.02f), white, false, false, true);
                            HC(bb, new Vector3(x, y - 0.14f, 0), new Vector3(0.18f, 0.22f, 0.02f), C(cols[i % cols.Length]), false, false, true);
                        }
                        break;
                    }
                // The top at y 0.75 takes solid. The four legs at (±0.8, ±0.38) do not.
                case 66:
                    HC(p, new Vector3(0, 0.75f, 0), new Vector3(StageH, 0.08f, 0.9f), white, false, solid, true);
                    HC(p, new Vector3(0, 0.4f, -0.46f), new Vector3(StageH, RollTime, 0.02f), C("ffe8a0"), false, false, true);
                    foreach (int sx in new int[] { -1, 1 })
                        foreach (int sz in new int[] { -1, 1 })
                            HC(p, new Vector3(sx * 0.8f, 0.37f, sz * 0.38f), new Vector3(0.08f, 0.74f, 0.08f), dk, false, false, true);
                    HC(p, new Vector3(0, 0.95f, 0), new Vector3(0.5f, NarrOut, 0.5f), C("3a3440"), false, false, true);
                    HC(p, new Vector3(0, 1.17f, 0), new Vector3(GlBallR, 0.18f, GlBallR), C("ffe0a0"), false, false, true);
                    HC(p, new Vector3(0, 1.32f, 0), new Vector3(0.05f, 0.12f, 0.05f), C("ffe8a0"), false, false, true);
                    HC(p, new Vector3(0, 1.41f, 0), new Vector3(0.04f, 0.06f, 0.04f), C("ffffff"), true, false, true);
                    // x = -0.75 + (i % 3)·0.2, plus NormDmg for i > 2. z = -0.15, plus
                    // AltarStepRise for odd i. For example, i = 4 gives x = -0.55 + NormDmg and z
                    // = -0.15, while i = 1 gives x = -0.55 and z = -0.15 + AltarStepRise.
                    for (int i = 0; i < 6; i++)
                        HC(p, new Vector3(-0.75f + (i % 3) * 0.2f + (i > 2 ? NormDmg : 0f), 0.83f, -0.15f + (i % 2) * AltarStepRise),
                            new Vector3(0.12f, 0.1f, 0.12f), C(new string[] { "e8402a", "ffd23f", "8a5a3a", "ff8fc0", "6fd65a", "ffffff" }[i]), false, false, true);
                    break;
                // Only the small base takes solid. The five copies are created through AnimPart
                // with the int argument 4.
                case 67:
                    {
                        HC(p, new Vector3(0, 0.1f, 0), new Vector3(0.24f, 0.2f, 0.24f), C("8a8478"), false, solid, true);
                        string[] cols = new string[] { "ff5a6a", "3d8ad8", "ffd23f", "ff8fc0", "6fd65a" };
                        for (int i = 0; i < 5; i++)
                        {
                            // The angles step by 1.25 rad, so the five copies do not fall at
                            // evenly spaced angles on the circle of radius 0.35.
                            float a = i * 1.25f;
                            // y = 2 + (i % 3)·NarrOut, so the copies use three heights; i = 3
                            // repeats the height of i = 0.
                            Transform b = AnimPart(p, new Vector3(Mathf.Cos(a) * 0.35f, 2f + (i % 3) * NarrOut, Mathf.Sin(a) * 0.35f), 4, 0.9f + i * 0.15f, 0.08f, Vector3.up);
                            // The phase is simply i (0..4). This again expects a HomeAnim
                            // component on the returned transform.
                            b.GetComponent<HomeAnim>().phase = i;
                            HC(b, Vector3.zero, new Vector3(0.42f, 0.5f, 0.42f), C(cols[i]), false, false, true);
                            HC(b, new Vector3(0, -0.27f, 0), new Vector3(0.06f, 0.06f, 0.06f), C(cols[i]), false, false, true);
                            HC(b, new Vector3(-0.08f, 0.1f, -0.2f), new Vector3(0.08f, 0.12f, 0.02f), UnityEngine.Color.white, false, false, true);
                            // A thin piece 1.3 long, centred 0.95 below each copy, hangs beneath
                            // it as part of that copy's hierarchy.
                            HC(b, new Vector3(0, -0.95f, 0), new Vector3(0.01f, 1.3f, 0.01f), white, false, false, true);
                        }
                        break;
                    }
            }
        }
    }
}
