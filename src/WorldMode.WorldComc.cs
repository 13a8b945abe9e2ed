/*
 * Builds a rabbit model and animates critters. Rabbit stacks boxes on the critter's body plus a
 * head pivot with two ear pivots. It runs Sculpt.Sculptify on the result, then stores the head and
 * ears on the critter for Animate. Each frame, Animate counts down a graze timer that switches
 * grazing on and off while idle, eases a graze weight, and poses the parts from it and from time.
 * Rabbits hop and return early; other kinds swing legs and move neck, ears and tail on their own
 * timers.
 */
using SelvaNex;
using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        internal static partial class WildlifeModels {
            static readonly string[] DeerFur = { "a8693a", "96592f", "b97c48" };
            public static void Rabbit(Critter cr, bool snow) {
                // Snow rabbits always get fur index 3; others pick 0 to 2, since the int Range
                // excludes its max, so the fourth fur appears only in snow.
                int fr = snow ? 3 : UnityEngine.Random.Range(0, 3);
                Color fur = C(new[] { "b89a7a", "8a6a50", "d8cfc2", "f4f4f6" }[fr]);
                Color shade = Color.Lerp(fur, Color.white, 0.55f);
                Color tail = C("f4f0ea");
                Transform p = cr.body;
                B(p, 0f, 0.2f, -0.02f, 0.32f, 0.28f, 0.42f, fur);
                B(p, 0f, 0.21f, -0.14f, 0.38f, NarrOut, 0.26f, fur);
                B(p, 0f, 0.32f, -0.04f, 0.24f, 0.06f, GlBallR, Color.Lerp(fur, Color.black, 0.15f));
                B(p, 0f, 0.16f, 0.15f, 0.24f, 0.22f, 0.1f, shade);
                B(p, 0f, 0.08f, 0f, 0.26f, 0.06f, HouseFloorY, shade);
                B(p, 0f, 0.27f, -0.27f, 0.14f, 0.14f, 0.1f, tail);
                foreach (float side in new[] { -1f, 1f }) {
                    B(p, side * 0.13f, 0.04f, -0.08f, 0.1f, 0.08f, 0.26f, fur);
                    B(p, side * 0.08f, 0.05f, 0.16f, 0.07f, 0.1f, 0.08f, shade);
                }
                Transform head = VoxelFactory.Pivot(p, new Vector3(0f, NarrOut, 0.17f), "Head");
                B(head, 0f, 0.07f, 0.07f, 0.26f, 0.24f, 0.24f, fur);
                B(head, 0f, 0f, 0.13f, 0.24f, 0.1f, 0.16f, shade);
                B(head, 0f, 0.04f, 0.2f, 0.06f, 0.05f, 0.03f, C("e89aa8"));
                foreach (float side in new[] { -1f, 1f }) {
                    G(head, side * 0.13f, 0.1f, 0.1f, 0.02f, 0.06f, 0.06f, C("140e0c"));
                    G(head, side * 0.134f, 0.12f, 0.115f, 0.012f, 0.02f, 0.02f, Color.white);
                }
                Transform earL = VoxelFactory.Pivot(head, new Vector3(-0.06f, 0.18f, 0.03f), "EarL");
                Transform earR = VoxelFactory.Pivot(head, new Vector3(0.06f, 0.18f, 0.03f), "EarR");
                foreach (var ear in new[] { (earL, -1f), (earR, 1f) }) {
                    Transform v = ear.Item1;
                    B(v, 0f, 0.13f, 0f, 0.07f, 0.26f, 0.05f, fur);
                    B(v, 0f, 0.13f, 0.025f, 0.04f, 0.2f, 0.03f, C("c08090"));
                    // Each ear tilts back 8 degrees and leans outward by 10 toward its own side.
                    v.localRotation = Quaternion.Euler(-8f, 0f, ear.Item2 * 10f);
                }
                // The sculpt name includes the fur index, so each fur variant gets its own name.
                Sculpt.Sculptify(p, "COELHO_" + fr, 0.025f, true, false, DeerPaint);
                cr.head = head; cr.earL = earL; cr.earR = earR;
                // A random initial timer keeps rabbits spawned together from grazing in sync.
                cr.grazeT = UnityEngine.Random.Range(0.5f, 3f);
            }
            public static void Animate(Critter c, bool moving, bool flee, float t, float dt) {
                c.grazeT -= dt;
                // Moving cancels grazing and holds the timer at 0.6 or more, so grazing cannot
                // resume the instant the critter stops. When idle and expired, grazing flips: on
                // for 3–7 s, off for 1.2–3 s.
                if (moving || flee) { c.grazeOn = false; c.grazeT = Mathf.Max(c.grazeT, 0.6f); }
                else if (c.grazeT <= 0f) { c.grazeOn = !c.grazeOn; c.grazeT = c.grazeOn ? UnityEngine.Random.Range(3f, 7f) : UnityEngine.Random.Range(1.2f, 3f); }
                // The weight approaches its target at 1.3 per second, or 4 when fleeing, so the
                // head comes up in about a quarter second.
                c.graze = Mathf.MoveTowards(c.graze, c.grazeOn ? 1f : 0f, dt * (flee ? 4f : 1.3f));
                float g = Mathf.SmoothStep(0f, 1f, c.graze);
                // Chewing only runs once the eased weight is above 0.9, that is, with the head
                // fully down.
                float chew = g > 0.9f ? Mathf.Sin(t * 9f + c.phase) * 3f : 0f;
                if (c.kind == CritterKind.Rabbit) {
                    float hop = moving ? Mathf.Abs(Mathf.Sin(t * (flee ? TunnelCeil : 9f) + c.phase)) * 0.35f : 0f;
                    c.body.localPosition = new Vector3(0f, hop, 0f);
                    c.body.localRotation = Quaternion.Euler(moving ? -Mathf.Sin(t * (flee ? TunnelCeil : 9f) + c.phase) * 10f : g * 6f, 0f, 0f);
                    if (c.head != null) c.head.localRotation = Quaternion.Euler(g * 32f + chew * 1.5f, Mathf.Sin(t * RollTime + c.phase) * 12f * (1 - g), 0f);
                    // Ears twitch only while the sine exceeds RiftClose, which gives short spikes
                    // scaled by 120.
                    float twitch = Mathf.Max(0f, Mathf.Sin(t * 1.3f + c.phase * 3f) - RiftClose) * 120f;
                    if (c.earL != null) c.earL.localRotation = Quaternion.Euler(-8f + (flee ? -25f : 0f) + g * AltarTopR, 0f, -10f - twitch);
                    if (c.earR != null) c.earR.localRotation = Quaternion.Euler(-8f + (flee ? -25f : 0f) + g * AltarTopR, 0f, 10f + twitch * 0.5f);
                    // Rabbits end here and never touch parts, neck or tail.
                    return;
                }
                float speed = flee ? 11f : 5.5f;
                float leg = moving ? Mathf.Sin(t * speed + c.phase) * (flee ? TrSpeed : 22f) : 0f;
                // Parts 0 and 3 swing together and the rest swing opposite, so c.parts must be
                // non-null for every non-rabbit critter.
                for (int i = 0; i < c.parts.Length; i++) c.parts[i].localRotation = Quaternion.Euler(i == 0 || i == 3 ? leg : -leg, 0f, 0f);
                float bob = moving ? Mathf.Abs(Mathf.Sin(t * speed + c.phase)) * (flee ? 0.12f : 0.04f) : 0f;
                c.body.localPosition = new Vector3(0f, bob, 0f);
                // Body pitch is slerped at dt*6 rather than set, which smooths changes between
                // grazing and fleeing.
                c.body.localRotation = Quaternion.Slerp(c.body.localRotation, Quaternion.Euler(g * 6f + (flee && moving ? -4f : 0f), 0f, 0f), dt * 6f);
                // Only the neck is null-checked, so a critter that has a neck must also have a
                // head.
                if (c.neck != null) {
                    float look = (1f - g) * Mathf.Sin(t * NarrIn + c.phase) * AltarTopR;
                    float trot_bob = moving ? Mathf.Sin(t * speed * 2f + c.phase) * 3f : 0f;
                    c.neck.localRotation = Quaternion.Euler(Mathf.Lerp(NeckRest, 150f, g) + trot_bob + (flee ? -8f : 0f), look * 0.6f, 0f);
                    c.head.localRotation = Quaternion.Euler(Mathf.Lerp(GalCabinZ, -58f, g) + chew, look * 0.4f, 0f);
                }
                c.earT -= dt;
                if (c.earT <= 0f) c.earT = UnityEngine.Random.Range(1.5f, 4.5f);
                // The ear swivel plays as a half-sine of up to 35 degrees during the last
                // AltarStepRise seconds before the timer resets to 1.5–4.5 s.
                float swivel = c.earT > AltarStepRise ? 0f : Mathf.Sin(c.earT / AltarStepRise * Mathf.PI) * 35f;
                if (c.earL != null) c.earL.localRotation = Quaternion.Euler(flee ? GalHoldZ0 : 0f, -swivel, -22f);
                if (c.earR != null) c.earR.localRotation = Quaternion.Euler(flee ? GalHoldZ0 : 0f, swivel * 0.6f, 22f);
                c.tailT -= dt;
                if (c.tailT <= 0f) c.tailT = UnityEngine.Random.Range(1f, 3.5f);
                // The tail wags only in the final 0.4 s of each 1–3.5 s cycle.
                float wag = c.tailT < 0.4f ? Mathf.Sin(c.tailT * CorruptDonutOuter) * NeckRest : 0f;
                if (c.tail != null) c.tail.localRotation = Quaternion.Euler(flee ? -70f : 0f, 0f, wag);
            }
        }
    }
}
