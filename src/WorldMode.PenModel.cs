/*
 * Builds one of several small pen models out of boxes under a parent transform. PenIdx(kind) picks
 * the layout, and every part goes through HC with a position, size and color. The solid flag
 * decides which parts pass true as HC's sixth argument, mostly main bodies and wall segments. The
 * outermost solid call opens a box record in buildRec keyed by the parent and calls FlushRec once
 * all parts are placed, so a call made while a record is open adds no record of its own. Named
 * constants double as plain dimensions, so one constant can shape several models.
 */
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using static SelvaNex.WorldGen;

namespace SelvaNex
{
public partial class WorldMode : MonoBehaviour
{
    /// <summary>
    /// In BuildPenModel these constants serve only as plain lengths and offsets, and several appear
    /// in more than one case, so changing a value here moves or resizes parts in every model that
    /// uses it.
    /// </summary>
    const float HomeSeaLevel = -0.3f;
    const float CarQd = 3.7f;
    const float AltarStepRise = 0.25f;
    const float TunnelCeil = 14f;
    const float HeroDmg = 2.75f;
    const float NormDmg = 1.1f;
    const float RollTime = 0.7f;
    const float GainLife = 2.6f;
    const float GalHoldY = 3.4f;
    const float GlBallR = 0.36f;
    const float HouseFloorY = 0.34f;
    /// <summary>
    /// Maps a parent transform to a box list. Null means no recording is open; a solid top-level
    /// BuildPenModel call creates it with an empty list for its own parent.
    /// </summary>
    System.Collections.Generic.Dictionary<Transform, System.Collections.Generic.List<WorldGen.Box>> buildRec;
    const float NarrOut = 0.3f;
    const float NarrIn = 0.45f;
    const float KPersp = 1.7f;
    const float StageH = 1.8f;
    const float RippleSpeed = 3.6f;
    const float RuneTrigger = 2.2f;
    void BuildPenModel(Transform p, int kind, bool solid)
    {
        // top is true only when solid is set and no recording is open yet; a call made while
        // buildRec is already set leaves both the record and the FlushRec call to whichever call
        // opened it.
        bool top = solid && buildRec == null;
        if (top) buildRec = new System.Collections.Generic.Dictionary<Transform, System.Collections.Generic.List<WorldGen.Box>> { [p] = new System.Collections.Generic.List<WorldGen.Box>() };
        // Colors shared across cases; each case adds others inline.
        var brown = C("a87448"); var brown2 = C(""); var gold = C("e8c860"); var cream = C("f4efe4");
        // Cases 0 to 3 and 5 to 7 have their own layouts; an index of 4 or any other value falls
        // to default.
        switch (PenIdx(kind))
        {
            case 0:
                // Four legs, one per sign pair, at x = ±0.7 and z = ±0.55.
                foreach (int s2 in new[] { -1, 1 }) foreach (int s3 in new[] { -1, 1 })
                        HC(p, new Vector3(s2 * RollTime, 0.35f, s3 * 0.55f), new Vector3(0.12f, 0.7f, 0.12f), brown2, false, false, true);
                // The main body is the only part in case 0 that takes solid.
                HC(p, new Vector3(0f, 1.05f, 0f), new Vector3(1.6f, 0.8f, 1.3f), brown, false, solid, true);
                HC(p, new Vector3(0f, 0.95f, -0.66f), new Vector3(NarrIn, 0.5f, 0.04f), C("3a2418"), false, false, true);
                HC(p, new Vector3(0.5f, 1.15f, -0.66f), new Vector3(NarrOut, 0.25f, 0.04f), C("ffe8a0"), true, false, true);
                HC(p, new Vector3(0f, 1.6f, 0f), new Vector3(1.9f, 0.18f, 1.6f), C("c8403a"), false, false, true);
                HC(p, new Vector3(0f, StageH, 0f), new Vector3(1.3f, 0.2f, 1.6f), C("b0362f"), false, false, true);
                HC(p, new Vector3(0f, 1.98f, 0f), new Vector3(0.6f, 0.16f, 1.6f), C("c8403a"), false, false, true);
                // Four steps with alternating colors, each 0.17 higher and 0.18 further along -z,
                // so i = 3 puts the last one at y 0.63, z -1.39.
                for (int i = 0; i < 4; i++) HC(p, new Vector3(0f, 0.12f + i * 0.17f, -0.85f - i * 0.18f), new Vector3(0.4f, 0.06f, 0.22f), C(i % 2 == 0 ? "c08a52" : "b07c48"), false, false, true);
                HC(p, new Vector3(1.15f, 0.12f, 0.2f), new Vector3(0.7f, 0.24f, 0.7f), gold, false, false, true);
                HC(p, new Vector3(1.15f, 0.27f, 0.2f), new Vector3(0.18f, 0.12f, 0.14f), cream, false, false, true);
                break;
            case 1:
                // The main body is the only part in case 1 that takes solid.
                HC(p, new Vector3(0f, 1.3f, 0f), new Vector3(GalHoldY, GainLife, GainLife), C("b8402f"), false, solid, true);
                HC(p, new Vector3(0f, 1f, -1.31f), new Vector3(1.4f, 2f, 0.06f), C(""), false, false, true);
                HC(p, new Vector3(0f, 1f, -1.34f), new Vector3(1.5f, 0.1f, 0.04f), cream, false, false, true);
                HC(p, new Vector3(0f, 2f, -1.34f), new Vector3(1.5f, 0.1f, 0.04f), cream, false, false, true);
                foreach (int s in new[] { -1, 1 }) HC(p, new Vector3(s * 0.7f, 1f, -1.34f), new Vector3(0.1f, 2f, 0.04f), cream, false, false, true);
                HC(p, new Vector3(0f, 1f, -1.35f), new Vector3(1.6f, 0.08f, 0.03f), cream, false, false, true);
                // Four stacked layers that narrow by 0.9 each, giving widths of 3.7, 2.8, 1.9 and
                // 1.0, starting at y 2.75 and rising 0.28 per layer.
                for (int i = 0; i < 4; i++) HC(p, new Vector3(0f, HeroDmg + i * 0.28f, 0f), new Vector3(CarQd - i * 0.9f, NarrOut, 2.9f), C(i % 2 == 0 ? "5a4a4a" : "4a3c3c"), false, false, true);
                HC(p, new Vector3(0f, 2.4f, -1.35f), new Vector3(0.6f, 0.5f, 0.04f), gold, false, false, true);
                HC(p, new Vector3(RuneTrigger, 0.4f, -0.6f), new Vector3(0.9f, 0.8f, 0.9f), gold, false, false, true);
                HC(p, new Vector3(RuneTrigger, 0.9f, -0.6f), new Vector3(0.6f, 0.2f, 0.6f), C("f0d878"), false, false, true);
                HC(p, new Vector3(-2.3f, NarrOut, -0.2f), new Vector3(0.6f, 0.4f, 1.6f), brown2, false, false, true);
                HC(p, new Vector3(-2.3f, 0.48f, -0.2f), new Vector3(NarrIn, 0.06f, 1.45f), C("b8c860"), false, false, true);
                break;
            case 2:
                // The main body is the only part in case 2 that takes solid.
                HC(p, new Vector3(0f, 1f, 0.2f), new Vector3(2.8f, 2f, 2f), C("d8b07a"), false, solid, true);
                // Five thin strips across the front face, at x = -1.2, -0.6, 0, 0.6 and 1.2.
                for (int i = -2; i <= 2; i++) HC(p, new Vector3(i * 0.6f, 1f, -0.81f), new Vector3(0.06f, 2f, 0.04f), C("b8905a"), false, false, true);
                HC(p, new Vector3(0f, 0.75f, -0.82f), new Vector3(1f, 1.5f, 0.04f), C(""), false, false, true);
                HC(p, new Vector3(0f, 2.15f, 0f), new Vector3(3.2f, 0.2f, GainLife), C(""), false, false, true);
                HC(p, new Vector3(0f, 2.38f, 0f), new Vector3(2f, 0.24f, GainLife), C("3462a2"), false, false, true);
                HC(p, new Vector3(0f, GainLife, 0f), new Vector3(0.8f, 0.2f, GainLife), C(""), false, false, true);
                HC(p, new Vector3(StageH, 0.35f, -0.4f), new Vector3(0.8f, 0.7f, 0.6f), gold, false, false, true);
                HC(p, new Vector3(StageH, 0.95f, -0.4f), new Vector3(0.7f, 0.5f, 0.55f), C("d8b840"), false, false, true);
                break;
            case 3:
                // Side walls at x = ±1.6 take solid whenever it is set. Of the two full-width z
                // walls, only the +z one does, because the -z side gets its solid pieces below.
                foreach (int s in new[] { -1, 1 })
                {
                    HC(p, new Vector3(s * 1.6f, 0.4f, 0f), new Vector3(0.1f, 0.8f, 3.2f), brown, false, solid, true);
                    HC(p, new Vector3(0f, 0.4f, s * 1.6f), new Vector3(3.2f, 0.8f, 0.1f), brown, false, solid && s > 0, true);
                }
                // Two 1.2-wide segments centered at x = ±1 span -1.6..-0.4 and 0.4..1.6. The solid
                // outline therefore leaves a 0.8 gap around x = 0 on the -z side, while the
                // full-width wall there passes false for solid.
                HC(p, new Vector3(-1f, 0.4f, -1.6f), new Vector3(1.2f, 0.8f, 0.1f), brown, false, solid, true);
                HC(p, new Vector3(1f, 0.4f, -1.6f), new Vector3(1.2f, 0.8f, 0.1f), brown, false, solid, true);
                // These two flat parts pass false as the last argument, unlike most parts in this
                // method.
                HC(p, new Vector3(HomeSeaLevel, 0.03f, 0.1f), new Vector3(StageH, 0.05f, 1.4f), C(""), false, false, false);
                HC(p, new Vector3(0.2f, 0.04f, 0.4f), new Vector3(0.9f, 0.05f, RollTime), C(""), false, false, false);
                foreach (int s in new[] { -1, 1 }) HC(p, new Vector3(s * 1f, 0.75f, NormDmg), new Vector3(0.1f, 1.5f, 0.1f), brown2, false, false, true);
                HC(p, new Vector3(0f, 1.55f, NormDmg), new Vector3(2.4f, 0.12f, NormDmg), C("b85a3a"), false, false, true);
                HC(p, new Vector3(1f, 0.2f, -0.9f), new Vector3(RollTime, NarrOut, 0.4f), brown2, false, false, true);
                HC(p, new Vector3(1f, GlBallR, -0.9f), new Vector3(0.55f, 0.04f, 0.28f), C("e8a040"), false, false, true);
                break;
            case 5:
                // Same pattern as case 3 at a larger size: side walls at x = ±1.8 and z walls at
                // ±1.7, with only the +z wall taking solid.
                foreach (int s in new[] { -1, 1 })
                {
                    HC(p, new Vector3(s * StageH, NarrIn, 0f), new Vector3(0.12f, 0.9f, GalHoldY), brown, false, solid, true);
                    HC(p, new Vector3(0f, NarrIn, s * KPersp), new Vector3(RippleSpeed, 0.9f, 0.12f), brown, false, solid && s > 0, true);
                }
                // Segments of width 1.3 at x = ±1.15 cover 0.5..1.8 on each side, leaving a 1.0
                // gap in the solid -z wall.
                HC(p, new Vector3(-1.15f, NarrIn, -1.7f), new Vector3(1.3f, 0.9f, 0.12f), brown, false, solid, true);
                HC(p, new Vector3(1.15f, NarrIn, -1.7f), new Vector3(1.3f, 0.9f, 0.12f), brown, false, solid, true);
                // Apart from the walls, this block is the only part of case 5 that takes solid.
                HC(p, new Vector3(0.6f, 0.65f, 0.9f), new Vector3(1.8f, 1.3f, NormDmg), C("a8a090"), false, solid, true);
                HC(p, new Vector3(0.6f, 0.55f, HouseFloorY), new Vector3(0.6f, 0.9f, 0.04f), C(""), false, false, true);
                HC(p, new Vector3(0.6f, 1.42f, 0.9f), new Vector3(2.1f, 0.24f, 1.4f), gold, false, false, true);
                HC(p, new Vector3(0.6f, 1.62f, 0.9f), new Vector3(1.3f, 0.2f, 1.4f), C("d8b840"), false, false, true);
                HC(p, new Vector3(-0.9f, NarrOut, 0.6f), new Vector3(1f, 0.6f, 0.9f), C("9a9488"), false, false, true);
                HC(p, new Vector3(-0.9f, 0.75f, 0.6f), new Vector3(0.6f, NarrOut, 0.5f), C(""), false, false, true);
                break;
            case 6:
                // Both flat layers pass true as the fifth argument and false as the last.
                HC(p, new Vector3(0f, 0.04f, 0f), new Vector3(3.2f, 0.06f, GainLife), C(""), true, false, false);
                HC(p, new Vector3(0f, 0.05f, 0f), new Vector3(2.4f, 0.06f, StageH), C(""), true, false, false);
                // Fourteen stones on an ellipse with radii 1.75 and 1.45. The angle is i / 14 of a
                // full turn, so i = 7 gives π and puts the stone at (-1.75, 0.12, 0).
                for (int i = 0; i < 14; i++)
                {
                    float a = i / TunnelCeil * Mathf.PI * 2;
                    // Only stones whose i is divisible by 3 (0, 3, 6, 9 and 12) take solid, so at
                    // most five of the fourteen are solid.
                    HC(p, new Vector3(Mathf.Cos(a) * 1.75f, 0.12f, Mathf.Sin(a) * 1.45f), new Vector3(0.42f, 0.24f, 0.42f),
                        C(i % 2 == 0 ? "a8a090" : "b8b0a0"), false, solid && i % 3 == 0, true);
                }
                HC(p, new Vector3(0.5f, 0.2f, NarrOut), new Vector3(0.8f, 0.14f, RollTime), brown, false, false, true);
                HC(p, new Vector3(0.5f, 0.5f, 0.35f), new Vector3(0.6f, NarrIn, 0.5f), C(""), false, false, true);
                HC(p, new Vector3(0.5f, NarrIn, 0.09f), new Vector3(0.24f, 0.26f, 0.03f), C(""), false, false, true);
                HC(p, new Vector3(0.5f, 0.8f, 0.35f), new Vector3(0.8f, 0.14f, RollTime), C(""), false, false, true);
                // Three posts, each a thin shaft plus a wider cap, offset upward from the listed
                // ground points.
                foreach (var q in new[] { new Vector3(-1.4f, 0, 0.9f), new Vector3(-1.2f, 0, NormDmg), new Vector3(1.5f, 0, -0.8f) })
                {
                    HC(p, q + new Vector3(0f, NarrIn, 0f), new Vector3(0.05f, 0.9f, 0.05f), C(""), false, false, true);
                    HC(p, q + new Vector3(0f, 0.9f, 0f), new Vector3(0.08f, 0.2f, 0.08f), C(""), false, false, true);
                }
                break;
            case 7:
                // Four legs at x = ±0.9 and z = ±0.4.
                foreach (int s in new[] { -1, 1 }) foreach (int sz in new[] { -1, 1 })
                        HC(p, new Vector3(s * 0.9f, AltarStepRise, sz * 0.4f), new Vector3(0.1f, 0.5f, 0.1f), brown2, false, false, true);
                // The main body is the only part in case 7 that takes solid.
                HC(p, new Vector3(0f, 0.8f, 0f), new Vector3(2f, 0.6f, 1f), C("c89a6a"), false, solid, true);
                HC(p, new Vector3(-0.45f, 0.8f, -0.51f), new Vector3(0.9f, NarrIn, 0.03f), C(""), false, false, true);
                // Four thin strips spaced 0.27 apart, starting at x = -0.85.
                for (int i = 0; i < 4; i++) HC(p, new Vector3(-0.85f + i * 0.27f, 0.8f, -0.53f), new Vector3(0.02f, NarrIn, 0.02f), C(""), false, false, true);
                HC(p, new Vector3(0.5f, 0.75f, -0.51f), new Vector3(0.4f, 0.4f, 0.03f), C(""), false, false, true);
                HC(p, new Vector3(0f, 1.2f, 0f), new Vector3(2.3f, 0.14f, 1.3f), C(""), false, false, true);
                HC(p, new Vector3(0f, 1.32f, 0f), new Vector3(1.5f, 0.12f, 1.3f), C("5aae50"), false, false, true);
                // Each pass adds a pair of parts, stepping 0.18 in x and 0.12 in z.
                for (int i = 0; i < 3; i++)
                {
                    HC(p, new Vector3(1.4f + i * 0.18f, 0.08f, -0.6f + i * 0.12f), new Vector3(0.1f, 0.1f, 0.26f), C(""), false, false, true);
                    HC(p, new Vector3(1.4f + i * 0.18f, 0.1f, -0.44f + i * 0.12f), new Vector3(0.08f, 0.06f, 0.1f), C(""), false, false, true);
                }
                break;
            default:
                // Four legs at x = ±0.35 and z = ±0.3.
                foreach (int s in new[] { -1, 1 }) foreach (int sz in new[] { -1, 1 })
                        HC(p, new Vector3(s * 0.35f, AltarStepRise, sz * NarrOut), new Vector3(0.1f, 0.5f, 0.1f), brown2, false, false, true);
                // The lower body is the only part in default that takes solid.
                HC(p, new Vector3(0f, 0.75f, 0f), new Vector3(0.95f, 0.5f, 0.8f), brown2, false, solid, true);
                HC(p, new Vector3(0f, 1.22f, 0f), new Vector3(0.95f, 0.42f, 0.8f), C("e8d49a"), false, false, true);
                HC(p, new Vector3(0f, 1.62f, 0f), new Vector3(NormDmg, 0.12f, 0.95f), C("8a6040"), false, false, true);
                HC(p, new Vector3(0f, 0.56f, -0.41f), new Vector3(GlBallR, 0.06f, 0.03f), C("2a2018"), false, false, true);
                HC(p, new Vector3(0.2f, 0.95f, -0.41f), new Vector3(0.14f, NarrOut, 0.03f), C("ffb020"), true, false, true);
                HC(p, new Vector3(0.2f, 0.8f, -0.42f), new Vector3(0.08f, 0.08f, 0.03f), C(""), true, false, true);
                // Colors cycle by i modulo 5, so the sixth and seventh posts (i = 5 and 6) reuse
                // the first two entries.
                var flag = new[] { "ffd23f", "ff8fc0", "ffffff", "8a6bff", "ff5a6a" };
                for (int i = 0; i < 7; i++)
                {
                    // Angles run from 0.4 to 5.8 radians in steps of 0.9, short of a full 2π turn,
                    // so the seven posts sit on a partial circle of radius 1.15.
                    float a = i * 0.9f + 0.4f;
                    var f = new Vector3(Mathf.Cos(a) * 1.15f, 0, Mathf.Sin(a) * 1.15f);
                    HC(p, f + new Vector3(0f, 0.2f, 0f), new Vector3(0.05f, 0.4f, 0.05f), C(""), false, false, true);
                    HC(p, f + new Vector3(0f, 0.43f, 0f), new Vector3(0.18f, 0.1f, 0.18f), C(flag[i % flag.Length]), false, false, true);
                }
                break;
        }
        // Only the call that opened the record flushes it, and only after every part of the chosen
        // case has been added.
        if (top) FlushRec();
    }
}
}
