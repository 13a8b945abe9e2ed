/*
 * Moves glowing ice-coloured sprite wisps around anchor points; each wisp has a halo, a core and a
 * three-sprite trail that face the camera. Init sizes every per-wisp array to the total count and
 * creates the child sprites hidden. LateUpdate then culls each wisp by camera distance, steers it
 * along layered sine paths and pushes it away from the player. It also smooths the position and
 * trail with lerps that do not depend on frame rate. All per-wisp state lives in parallel arrays
 * indexed by wisp number, and LateUpdate does nothing until Init has run.
 */
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public class IceWisps : MonoBehaviour
    {
        /// <summary>
        /// A wisp is shown while the camera is within VisDist plus its own orbit radius of its
        /// anchor, e.g. 75 + 3 = 78 units.
        /// </summary>
        private const float VisDist = 75f;
        private const int Trail = 3;
        private Transform[] halo;
        private Transform[] core;
        private Transform[,] trail;
        private SpriteRenderer[] haloR;
        private SpriteRenderer[] coreR;
        private SpriteRenderer[,] trailR;
        private Vector3[] anchor;
        private Vector3[] pos;
        private Vector3[] push;
        /// <summary>
        /// Trail positions per wisp: slot 0 follows the wisp, and each later slot chases the slot
        /// before it.
        /// </summary>
        private Vector3[,] hist;
        private float[] rad;
        private float[] seed;
        private float[] speed;
        private float[] baseA;
        private Color[] col;
        private float floorY;
        private int n;
        private Transform camT;

        /// <summary>
        /// Creates a hidden child sprite with a uniform scale; LateUpdate's distance test turns it
        /// on later.
        /// </summary>
        private Transform Make(string name, Sprite sprite, Material mat, float size, out SpriteRenderer sr)
        {
            var g = new GameObject(name);
            g.transform.SetParent(transform, false);
            sr = g.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sharedMaterial = mat;
            sr.enabled = false;
            g.transform.localScale = Vector3.one * size;
            return g.transform;
        }

        private void LateUpdate()
        {
            // halo stays null until Init runs, and the camera transform is cached on first use.
            if (halo == null) return;
            if (camT == null)
            {
                var c = Camera.main;
                if (c == null) return;
                camT = c.transform;
            }
            var t = Time.time;
            // Clamping dt to 0.05 keeps a long frame from snapping the smoothing straight to its
            // target.
            var dt = Mathf.Min(Time.deltaTime, 0.05f);
            var camPos = camT.position;
            var camRot = camT.rotation;
            // Falls back to the camera position when there is no player, so the push is measured
            // from the viewer.
            var pp = WorldMode.I != null && WorldMode.I.player != null ? WorldMode.I.player.transform.position : camPos;
            for (int i = 0; i < n; i++)
            {
                bool vis = (anchor[i] - camPos).sqrMagnitude < (VisDist + rad[i]) * (VisDist + rad[i]);
                // Renderer flags are written only when visibility changes.
                if (haloR[i].enabled != vis)
                {
                    haloR[i].enabled = vis;
                    coreR[i].enabled = vis;
                    for (int k = 0; k < Trail; k++) trailR[i, k].enabled = vis;
                }

                if (!vis) continue;
                float phase = t * speed[i] + seed[i];
                // Two sine/cosine pairs give an orbit of radius rad plus a 1.2-unit wobble at
                // higher frequencies.
                Vector3 target = anchor[i] + new Vector3(Mathf.Sin(phase * 1.3f) * rad[i] + Mathf.Sin(phase * 3.1f + 1f) * 1.2f, 0,
                    Mathf.Cos(phase * 0.9f) * rad[i] + Mathf.Cos(phase * 2.7f) * 1.2f);
                // Height hovers about 3.2 above floorY, swings by ±1.6 and adds a small fast
                // jitter of ±0.12.
                target.y = floorY + 3.2f + Mathf.Sin(phase * 2.2f + seed[i]) * 1.6f + Mathf.Sin(t * 4.5f + seed[i]) * 0.12f;
                var away = target - pp;
                away.y = 0;
                float dd = away.magnitude;
                // Within 3.5 horizontal units of the player the wisp is pushed outward and
                // slightly up; at 1.5 units the outward push is 2 × 1.4 = 2.8 and the lift 0.8.
                // The dd > 0.01 check avoids dividing by a near-zero length.
                Vector3 wantedPush = dd < 3.5f && dd > 0.01f ? away / dd * (3.5f - dd) * 1.4f + Vector3.up * (3.5f - dd) * 0.4f : Vector3.zero;
                // 1 - exp(-dt*k) gives the same smoothing per second at any frame rate; at dt 0.02
                // and k 3 it moves about 5.8% of the way.
                push[i] = Vector3.Lerp(push[i], wantedPush, 1 - Mathf.Exp(-dt * 3));
                target += push[i];
                // A zero position marks a wisp that has not been placed yet, so it snaps to its
                // target on its first visible frame.
                pos[i] = pos[i] == Vector3.zero ? target : Vector3.Lerp(pos[i], target, 1 - Mathf.Exp(-dt * 2.5f));
                // Walks from the tail so each slot chases the value its predecessor had last
                // frame, before slot 0 moves.
                for (int k = Trail - 1; k > 0; k--) hist[i, k] = Vector3.Lerp(hist[i, k], hist[i, k - 1], 1 - Mathf.Exp(-dt * 9));
                hist[i, 0] = Vector3.Lerp(hist[i, 0] == Vector3.zero ? pos[i] : hist[i, 0], pos[i], 1 - Mathf.Exp(-dt * 9));

                // Twinkle factor between 0.5 and 1.0 that scales every sprite's alpha.
                float tw = 0.75f + 0.25f * Mathf.Sin(t * 2.3f + seed[i] * 3);
                Color c = col[i];
                halo[i].position = pos[i]; halo[i].rotation = camRot;
                haloR[i].color = new Color(c.r, c.g, c.b, baseA[i] * tw * 0.55f);
                core[i].position = pos[i]; core[i].rotation = camRot;
                coreR[i].color = new Color(1, 1, 1, 0.9f * tw);
                for (int k = 0; k < Trail; k++)
                {
                    trail[i, k].position = hist[i, k]; trail[i, k].rotation = camRot;
                    // Trail alpha fades per slot: 0.45, 0.33 and 0.21 before the twinkle.
                    trailR[i, k].color = new Color(c.r, c.g, c.b, (0.45f - k * 0.12f) * tw);
                }
            }
        }

        /// <summary>Cria os wisps: counts[i] em volta de cada âncora, no raio dado, flutuando acima de floorY.</summary>
        public void Init(System.Collections.Generic.List<Vector3> anchors, System.Collections.Generic.List<float> radii,
            System.Collections.Generic.List<int> counts, float floor, Sprite sprite, Material mat, uint rngSeed)
        {
            floorY = floor;
            n = 0;
            // Only indices present in both lists are summed, and negatives count as zero, so the
            // array sizes match what the creation loop below fills.
            for (int a = 0; a < anchors.Count && a < counts.Count; a++) n += Mathf.Max(0, counts[a]);
            halo = new Transform[n]; core = new Transform[n]; trail = new Transform[n, Trail];
            haloR = new SpriteRenderer[n]; coreR = new SpriteRenderer[n]; trailR = new SpriteRenderer[n, Trail];
            anchor = new Vector3[n]; pos = new Vector3[n]; push = new Vector3[n]; hist = new Vector3[n, Trail];
            rad = new float[n]; seed = new float[n]; speed = new float[n]; baseA = new float[n]; col = new Color[n];
            // A seeded generator makes the same seed produce the same wisp layout.
            var st = new LcgState { lcg = rngSeed };
            Color iceA = new Color(0.62f, 0.88f, 1f), iceB = new Color(0.86f, 0.96f, 1f);
            int i = 0;
            for (int a = 0; a < anchors.Count && a < counts.Count; a++)
                for (int k = 0; k < counts[a]; k++, i++)
                {
                    float r = a < radii.Count ? radii[a] : 4f;
                    // The anchor is jittered by up to ±r/2 on each horizontal axis; with no radius
                    // entry r defaults to 4.
                    anchor[i] = anchors[a] + new Vector3((NextFloat(ref st) - 0.5f) * r, 0f, (NextFloat(ref st) - 0.5f) * r);
                    // The orbit radius is 35% to 85% of r.
                    rad[i] = r * (0.35f + NextFloat(ref st) * 0.5f);
                    seed[i] = NextFloat(ref st) * 100f;
                    speed[i] = 0.25f + NextFloat(ref st) * 0.35f;
                    baseA[i] = 0.55f + NextFloat(ref st) * 0.4f;
                    col[i] = Color.Lerp(iceA, iceB, NextFloat(ref st));
                    halo[i] = Make("WispHalo" + i, sprite, mat, 1.6f, out haloR[i]);
                    core[i] = Make("WispCore" + i, sprite, mat, 0.45f, out coreR[i]);
                    // Trail sprites shrink to 0.5, 0.4 and 0.3.
                    for (int t = 0; t < Trail; t++) trail[i, t] = Make("WispTrail" + i + "_" + t, sprite, mat, 0.5f - t * 0.1f, out trailR[i, t]);
                }
        }

        private struct LcgState
        {
            public uint lcg;
        }

        private static float NextFloat(ref LcgState state)
        {
            // A 32-bit linear congruential step; the top 24 bits divided by 2^24 give a float in
            // [0, 1).
            state.lcg = state.lcg * 1664525u + 1013904223u;
            return (state.lcg >> 8) / 16777216.0f;
        }
    }
}
