/*
 * Builds voxel models for two monsters out of colored primitives: minotaur limb parts and a beetle
 * whose shell, legs, horned head, pincers and body segments are each painted by color callbacks.
 * Every shape is a call on the unnamed VG builder g (Limb, Ellipsoid, Capsule) or a Sculpt helper
 * (Cone, Chain, Part), given a callback that returns the color for each point p. Beetle methods
 * share the palette fields set on the instance, so those fields must be filled before any method
 * runs. In Body the wing plates are drawn before their membranes so that the membrane callback can
 * test what is already at each point.
 */
using System;
using static SelvaNex.HiVoxel;
using UnityEngine;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        // ---------- MINOTAUR ----------
        static void Minotaur_Leg(VG g, Color lt, Color steel, Color deep, Color ice)
        {
            // Thigh radius tapers from 0.2 at the hip to 0.165 at the knee (pu from 0 to 1); the
            // shin below tapers from 0.17 to 0.125 and ends where the hoof cap sits.
            g.Limb(Vector3.zero, new Vector3(0, -0.44f, 0.02f), pu => 0.2f - pu * 0.035f, pu => Vector3.Slerp(Vector3.zero, new Vector3(0f, -0.8f, 0.05f), pu), (p, t) => Col(steel));
            g.Limb(new Vector3(0, -0.44f, 0.02f), new Vector3(0, -0.8f, 0.05f), pu => 0.17f - pu * 0.045f, pu => Vector3.Slerp(new Vector3(0f, -0.44f, 0.02f), new Vector3(0f, -0.88f, 0.06f), pu), (p, t) => Col(Sculpt.N(p, 6f) > 0.65f ? lt : ice));
            g.Ellipsoid(new Vector3(0, -0.88f, 0.06f), new Vector3(0.13f, 0.11f, 0.13f), p => Col(deep)); // hoof cap
        }
        static void Minotaur_Arm(VG g, Color lt, Color steel, Color deep)
        {
            // The test on p.y paints a thin ring 0.07 tall, between y -0.4 and -0.33, in lt; the
            // rest of the arm is steel.
            g.Limb(Vector3.zero, new Vector3(0, -0.84f, 0.03f), pu => 0.2f - pu * 0.04f, pu => Vector3.Slerp(Vector3.zero, new Vector3(0f, -0.84f, 0.03f), pu), (p, t) => Col(p.y > -0.4f && p.y < -0.33f ? lt : steel));
            // Placed at y -0.92, below the limb's end at -0.84, and deeper in z (0.23) than wide,
            // so it reads as a flattened hand or fist.
            g.Ellipsoid(new Vector3(0, -0.92f, 0.1f), new Vector3(0.16f, 0.09f, 0.23f), p => Col(deep));
        }
        /// <summary>
        /// The parity of i is read once, so each returned callback paints its whole band one color:
        /// even i gives steel, odd gives deep. A negative odd i gives -1 from %, which is not 0, so
        /// it also gets deep.
        /// </summary>
        static Func<Vector3, Color?> Minotaur_Band(int i, Color steel, Color deep)
        {
            return p => Col(i % 2 == 0 ? steel : deep);
        }

        // ---------- STAG / RHINO BEETLE ----------
        sealed partial class Beetle
        {
            /// <summary>
            /// Palette shared by every Beetle method; all fields must be set before building, since
            /// the callbacks read them when they run.
            /// </summary>
            public Color under, shellD, shell, shellL, memb, dust, tipC;
            public bool desert;

            /// <summary>
            /// q is p relative to the shape's center; w, dz and dy are its half-extents, so au and
            /// av run from 0 at the center to about 1 at the rim. Checks run in priority order:
            /// underside, front/back edge, side rails, top highlight, then plain shell.
            /// </summary>
            public Color ShellColor(Vector3 p, Vector3 q, float w, float dz, float dy)
            {
                float au = Mathf.Abs(q.x) / w, av = Mathf.Abs(q.z) / dz;
                Color cc;
                if (q.y < -dy * 0.25f)
                    cc = Sculpt.Dk(under, 0.05f);
                else if (av > 0.8f)
                    cc = shellD;
                else if (au > 0.82f)
                    cc = Sculpt.Dk(shell, 0.22f); // chitin rails
                else if (q.y > dy * 0.55f && au < 0.45f && av < 0.55f)
                    cc = shellL;
                else
                    cc = shell;
                // Applied after the choice above, so the centerline strip overrides every band on
                // the upper part, including the highlight.
                if (Mathf.Abs(q.x) < 0.025f && q.y > dy * 0.3f)
                    cc = Sculpt.Dk(cc, 0.18f); // centerline plate
                return Sculpt.Speckle(cc, p);
            }

            public void Body(VG g)
            {
                var hd = new Vector3(0f, -0.05f, -0.12f);
                // Belly bands repeat every 1/6.6, about 0.15 in z; the first 20% of each period
                // takes the alternate color.
                g.Ellipsoid(hd, new Vector3(0.33f, 0.1f, 0.62f), p => Col(Sculpt.Speckle(Mathf.Repeat((p.z + 0.6f) * 6.6f, 1f) < 0.2f ? Sculpt.Dk(under, 0.15f) : under, p)));
                for (int k = 5; k >= 0; k--) // wing shell plates, back to front
                {
                    // For k = 5 down to 0: z runs from -0.65 to 0.1 in steps of 0.15, and each
                    // plate is 0.21 deep, so neighbors overlap by 0.06. Width is 0.255, 0.3,
                    // 0.345, then 0.39 for k of 2 or less.
                    float a = 0.1f - k * 0.15f;
                    float w = 0.39f - Mathf.Max(0, k - 2) * 0.045f;
                    float hy = 0.14f - k * 0.008f;
                    var c0 = new Vector3(0, 0.04f - k * 0.006f, a);
                    g.Ellipsoid(c0, new Vector3(w, hy, 0.105f), p => Col(ShellColor(p, p - c0, w, 0.105f, hy)));
                    g.Ellipsoid(c0 + new Vector3(0f, -0.07f, 0f), new Vector3(w * 0.97f, 0.05f, 0.1f), p =>
                    {
                        // Returns null for points whose key is already present, so the lower,
                        // slightly narrower ellipsoid only colors points not yet taken.
                        if (!g.v.ContainsKey(g.Key(p)))
                            return Col(memb); // membrane fills the gaps only
                        return null;
                    });
                }
                var pc = new Vector3(0f, 0.05f, 0.34f);
                // ShellColor gets dz 0.4 while this ellipsoid's half-depth is 0.27, so av stays
                // below about 0.68 and the av > 0.8 edge band does not apply here.
                g.Ellipsoid(pc, new Vector3(0.33f, 0.15f, 0.27f), p =>
                {
                    var q = p - pc;
                    // A narrow shellD strip along the front top, 0.14 wide, overrides the shared
                    // shell coloring.
                    if (q.z > 0.17f && q.y > -0.02f && Mathf.Abs(q.x) < 0.07f)
                        return Col(shellD);
                    return Col(ShellColor(p, q, 0.33f, 0.4f, 0.15f));
                });
                // A fixed seed gives the same 14 bumps on every build. bx falls in [-0.25, 0.25)
                // and bz in (-0.6, 0.4]; height drops by a quarter of |bx| away from the midline.
                var rnd = new System.Random(17);
                for (int i = 0; i < 14; i++)
                {
                    float bx = ((float)rnd.NextDouble() * 2f - 1f) * 0.25f, bz = 0.4f - (float)rnd.NextDouble() * 1.0f;
                    g.Ellipsoid(new Vector3(bx, 0.19f - Mathf.Abs(bx) * 0.25f, bz), Vector3.one * 0.022f, p => Col(shellD));
                }
            }

            /// <summary>
            /// Builds two legs, indices a and b, on the side chosen by sx (-1 or 1 mirrors x). For
            /// index e, z = 0.24 - 0.17e and h = 0.13(1.5 - e): e = 0 gives h 0.195 so joints lean
            /// forward, e = 2 gives -0.065 so they lean back.
            /// </summary>
            public void Legs(Transform grp, string id, string key, float sx, int a, int b)
            {
                Sculpt.Part(grp, K(id, key), 0.03f, g =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        int e = i == 0 ? a : b;
                        float z = 0.24f - e * 0.17f;
                        float h = (1.5f - e) * 0.13f;
                        var hip = new Vector3(sx * 0.12f, 0.02f, z);
                        var knee = new Vector3(sx * 0.4f, 0.22f, z + h * 0.7f);
                        var ankle = new Vector3(sx * 0.64f, -0.04f, z + h * 1.1f);
                        var foot = new Vector3(sx * 0.7f, -0.5f, z + h * 1.25f);
                        g.Capsule(hip, knee, 0.05f, 0.042f, (p, u) => Col(Sculpt.Speckle(u > 0.85f ? shellD : shell, p)));
                        g.Ellipsoid(knee, Vector3.one * 0.05f, p => Col(shellD));
                        g.Capsule(knee, ankle, 0.04f, 0.032f, (p, u) => Col(Sculpt.Speckle(u < 0.5f ? shellL : shell, p)));
                        // Beyond u 0.7 the tip is dust when desert is set, otherwise tipC; nearer
                        // the ankle the color blends from shell toward tipC.
                        g.Capsule(ankle, foot, 0.03f, 0.012f, (p, u) => Col(u > 0.7f ? desert ? dust : tipC : Color.Lerp(shell, tipC, u)));
                        // A small cone on top of each knee, nudged outward by sx.
                        Sculpt.Cone(g, knee, knee + new Vector3(sx * 0.02f, 0.07f, 0f), 0.018f, (p, u) => Col(tipC));
                    }
                }, shell, 0.02f);
            }

            public void Mandibles(VG g)
            {
                foreach (float sx in new[] { -1f, 1f })
                {
                    g.Capsule(new Vector3(sx * 0.05f, -0.02f, -0.04f), new Vector3(sx * 0.045f, -0.04f, 0.07f), 0.045f, 0.03f, (p, u) => Col(u > 0.7f ? tipC : shellL));
                    Sculpt.Cone(g, new Vector3(sx * 0.045f, -0.04f, 0.07f), new Vector3(sx * 0.01f, -0.05f, 0.11f), 0.02f, (p, u) => Col(tipC));
                }
                g.Ellipsoid(new Vector3(0, -0.06f, -0.04f), new Vector3(0.12f, 0.05f, 0.08f), p => Col(under));
            }

            public void Head(VG g)
            {
                var bc0 = new Vector3(0f, 0.11f, 0.01f);
                g.Ellipsoid(bc0, new Vector3(0.1f, 0.125f, 0.11f), p =>
                {
                    var q = p - bc0;
                    if (q.z < -0.04f && Mathf.Abs(q.x) < 0.035f)
                        return Col(shellL);
                    return Col(Sculpt.Speckle(q.y > 0.06f ? Color.Lerp(shell, tipC, 0.3f) : shell, p));
                });
                // Three-point horn tapering from radius 0.042 to 0.008, blending from tipC at its
                // base toward a fixed color at the tip.
                Sculpt.Chain(g, new[] { new Vector3(0f, 0.2f, 0.02f), new Vector3(0f, 0.28f, 0.09f), new Vector3(0f, 0.285f, 0.2f) }, new[] { 0.042f, 0.024f, 0.008f }, (p, u) => Col(Color.Lerp(tipC, C("0a0806"), u))); // horn
            }

            public void PincerArm(VG g, float sx)
            {
                // The shellD ring where u is within 0.06 of 0.5 marks the mid-joint of the arm.
                Sculpt.Chain(g, new[] { Vector3.zero, new Vector3(sx * 0.2f, 0.04f, 0.07f), new Vector3(sx * 0.3f, 0.06f, 0.3f) }, new[] { 0.065f, 0.06f, 0.058f }, (p, u) => Col(Sculpt.Speckle(Mathf.Abs(u - 0.5f) < 0.06f ? shellD : p.y > 0.08f ? shellL : shell, p)));
            }

            public void PincerClaw(VG g, float sx)
            {
                var pc0 = new Vector3(0f, 0f, 0.13f);
                g.Ellipsoid(pc0, new Vector3(0.12f, 0.095f, 0.16f), p =>
                {
                    var q = p - pc0;
                    if (q.y > 0.05f && Mathf.Abs(q.x) < 0.05f)
                        return Col(shellL);
                    if (Sculpt.H(p, 0.035f) < 0.07f)
                        return Col(shellD);
                    return Col(Sculpt.Speckle(q.y < -0.04f ? under : shell, p));
                });
                // The fixed finger is mirrored with -sx, so it sits on the side opposite
                // PincerFinger.
                Sculpt.Chain(g, new[] { new Vector3(-sx * 0.05f, 0f, 0.25f), new Vector3(-sx * 0.07f, -0.005f, 0.38f), new Vector3(-sx * 0.035f, -0.01f, 0.5f) }, new[] { 0.05f, 0.032f, 0.012f }, (p, u) => Col(u > 0.75f ? tipC : Color.Lerp(shell, shellD, u)));
                for (int k = 0; k < 4; k++) // teeth
                {
                    // Four teeth from z 0.3 to 0.45, pointing toward +sx so they face the teeth of
                    // PincerFinger, which point toward -sx.
                    var t0 = new Vector3(-sx * (0.045f - k * 0.004f), -0.005f, 0.3f + k * 0.05f);
                    Sculpt.Cone(g, t0, t0 + new Vector3(sx * 0.035f, 0f, 0.012f), 0.014f, (p, u) => Col(C("")));
                }
            }

            public void PincerFinger(VG g, float sx)
            {
                Sculpt.Chain(g, new[] { Vector3.zero, new Vector3(sx * 0.03f, 0.005f, 0.13f), new Vector3(-sx * 0.015f, 0f, 0.26f) }, new[] { 0.045f, 0.03f, 0.01f }, (p, u) => Col(u > 0.75f ? tipC : Color.Lerp(shellL, shell, u)));
                for (int k = 0; k < 3; k++) // teeth
                {
                    var t0 = new Vector3(sx * (0.012f - k * 0.004f), 0f, 0.07f + k * 0.055f);
                    Sculpt.Cone(g, t0, t0 + new Vector3(-sx * 0.035f, 0f, 0.012f), 0.013f, (p, u) => Col(C("")));
                }
            }

            public void Segment(VG g, float L, float r)
            {
                // The center is at half of L, so the segment rises from its origin along y,
                // overlapping slightly past 0 and L because the half-height is 0.56L.
                var c0 = new Vector3(0, L * 0.5f, 0);
                g.Ellipsoid(c0, new Vector3(r, L * 0.56f, r * 0.92f), p =>
                {
                    var q = p - c0;
                    // Points in the outer 18% of the height at either end become the seam between
                    // stacked segments.
                    if (Mathf.Abs(q.y) / (L * 0.56f) > 0.82f)
                        return Col(memb); // membrane seam
                    if (q.z < -r * 0.55f && Mathf.Abs(Mathf.Abs(q.x) - r * 0.45f) < 0.022f)
                        return Col(shellD); // suture rails
                    if (q.z < -r * 0.3f && Mathf.Abs(q.x) < r * 0.3f)
                        return Col(shellL);
                    return Col(Sculpt.Speckle(q.z > r * 0.5f ? under : shell, p));
                });
                // Two mirrored spines, near the top of the segment, pointing toward -z.
                foreach (float sx in new[] { -1f, 1f })
                    Sculpt.Cone(g, new Vector3(sx * r * 0.45f, L * 0.75f, -r * 0.8f), new Vector3(sx * r * 0.5f, L * 0.9f, -r * 1.15f), 0.018f, (p, u) => Col(tipC));
            }
        }
    }
}
