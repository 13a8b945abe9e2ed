/*
 * Placement and colouring helpers for building a corrupt area. FindPackSpot searches near a point
 * for flat corrupt floor that is far enough from earlier packs and from the start. ZoneFor maps a
 * point back through shift to a world-generator zone and keeps it only if it is a corrupt biome.
 * Tint shifts vertex colours toward grey and blue rust as z moves away from zw0. Two separate
 * Random fields feed these helpers: r drives spot search and rd drives Roll.
 */
using SelvaNex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        private sealed partial class CorruptBuildScope {
            public WorldMode world;
            public System.Random r;
            public List<Vector3> packAt;
            public Vector3 start, shift;
            public float zw0;
            public System.Random rd;
            public float Y;
            public List<WorldGen.Box> solid;
            public Color crysA;
            public List<WorldGen.Box> deco;
            public Color crackA;
            public float GroundAt(Vector3 p) { return world.CorruptGroundAt(p.x, p.z); }
            public bool FindPackSpot(ref Vector3 p) {
                    for (int att = 0; att < 10; att++) {
                        // The first attempt tests p itself, and the other nine jitter it by up to
                        // 7 on x and z.
                        Vector3 cand = att == 0 ? p : p + new Vector3((float)(r.NextDouble() * 2 - 1) * 7f, 0f, (float)(r.NextDouble() * 2 - 1) * 7f);
                        if (!world.CorruptFloorAt(cand)) continue;
                        float h0 = GroundAt(cand);
                        bool level = true;
                        for (int k = 0; k < 6 && level; k++) {
                            // Six samples at 1.047 rad steps (about 60 degrees) on a 4-unit ring
                            // must all be corrupt floor within 0.6 height of the centre.
                            Vector3 q = cand + new Vector3(Mathf.Cos(k * 1.047f), 0f, Mathf.Sin(k * 1.047f)) * 4f;
                            if (!world.CorruptFloorAt(q) || Mathf.Abs(GroundAt(q) - h0) > 0.6f) level = false;
                        }
                        if (!level) continue;
                        // no adjacent packs: reject spots within 17 u of another pack or 26 u of the start
                        bool near = false;
                        foreach (Vector3 o in packAt) if (Combat.Flat(o - cand).sqrMagnitude < 17f * 17f) { near = true; break; }
                        if (near || Combat.Flat(cand - start).magnitude < 26f) continue;
                        // On success p is overwritten, and on failure it is left unchanged. The
                        // spot is not added to packAt here.
                        p = cand;
                        return true;
                    }
                    return false;
            }
            public Zone ZoneFor(Vector3 p) {
                    Zone z = world.gen.ZoneAt(p.x - shift.x, p.z - shift.z);
                    // Zones that are not corrupt biomes fall back to the first entry, so
                    // corruptBiomes must not be empty.
                    return world.corruptBiomes.Contains(z) ? z : world.corruptBiomes[0];
            }
            public Color32 Tint(Vector3 v, Color32 c) {
                // Depth runs from 0 at zw0 to 1 at 640 units beyond, clamped at both ends.
                float depth = Mathf.Clamp01((v.z - zw0) / 640f);
                float noise = Mathf.PerlinNoise(v.x * 0.021f + 3.3f, v.z * 0.021f + KPersp);
                Color sample = c;
                float luminance = sample.r * NarrOut + sample.g * 0.55f + sample.b * 0.15f;
                Color gray = new Color(luminance, luminance, luminance, sample.a);
                // Blue rust = brown/copper rust bodies drenched in BLUE (never magenta)
                Color rustBlue = new Color(luminance * 0.95f + 0.05f, luminance * 0.62f, luminance * 1.35f + 0.08f, sample.a);
                // The blue share starts at 0.16, grows with depth through HouseFloorY, and Perlin
                // noise moves it by up to ±0.18. At depth 0 with noise 0.5 it stays 0.16.
                float isBlue = Mathf.Clamp01(0.16f + HouseFloorY * depth + 0.18f * (noise - 0.5f) * 2f);
                // Mixes 28% grey into the source, blends toward rust blue, then darkens to 82% at
                // full depth, with the original alpha restored after.
                Color madness = Color.Lerp(Color.Lerp(sample, gray, 0.28f), rustBlue, isBlue) * Mathf.Lerp(1f, 0.82f, depth);
                madness.a = sample.a;
                return madness;
            }
            public float Roll() { return (float)rd.NextDouble(); }
        }
    }
}
