/*
 * Sculpts boar and goblin body parts as voxel shapes, each method adding ellipsoids, capsules,
 * limbs, cones, chains and filled boxes to a VG in local part coordinates. Every shape takes a
 * color callback that gets a position (and, for swept shapes, a parameter t along it), so shading
 * such as fur, mud or darker tips is chosen per voxel. Callbacks that return null, as Vest and
 * Hood do, leave positions uncolored, which lets a box fill carve out shells and openings. The
 * boar head ends with an erase pass after all its shapes.
 */
using static SelvaNex.HiVoxel;
using UnityEngine;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        private sealed partial class BoarParts
        {
            /// <summary>
            /// Builds the boar head from a skull ellipsoid, a snout limb ending in a flat disc, a
            /// brow ridge and a mouth line, then mirrored nostrils, tusks, ears, eyes and cheek
            /// tufts for s = -1 and s = 1.
            /// </summary>
            internal void Head(VG g)
            {
                g.Ellipsoid(new Vector3(0f, 0f, 0.1f), new Vector3(0.34f, 0.32f, 0.34f), HeadFur);
                g.Limb(new Vector3(0f, -0.04f, 0.28f), new Vector3(0f, -0.12f, 0.66f), BoarSnoutRadius, BoarSnoutBend, (p, t) => HeadFur(p), 1f);
                g.Capsule(new Vector3(-0.22f, 0.16f, 0.3f), new Vector3(0.22f, 0.16f, 0.3f), 0.07f, 0.07f, (p, t) => Col(Sculpt.Dk(dark, 0.15f)), 1f);
                // The snout disc is darker only where p.y is below -0.2, its lower edge (center
                // -0.13, semi-axis 0.12, so the bottom is at -0.25).
                g.Ellipsoid(new Vector3(0f, -0.13f, 0.74f), new Vector3(0.15f, 0.12f, 0.05f), p => Col(p.y < -0.2f ? Sculpt.Dk(snout, 0.15f) : snout));
                // The callback colors only positions already present in g.v, so it recolors
                // existing snout and head voxels inside this thin box to draw the mouth line
                // instead of adding new ones.
                g.Fill(new Vector3(-0.18f, -0.24f, 0.4f), new Vector3(0.18f, -0.21f, 0.7f), p => g.v.ContainsKey(g.Key(p)) ? Col(C("3a1612")) : null);
                foreach (var s in new[] { -1f, 1f })
                {
                    g.Ellipsoid(new Vector3(s * 0.055f, -0.12f, 0.78f), new Vector3(0.03f, 0.045f, 0.02f), BoarNostril);
                    // Each tusk curves up and outward through four points, thinning from radius
                    // 0.055 to 0.01; the first 15% uses a darkened root color, and the rest
                    // lightens toward white, by up to 40% at the tip.
                    Sculpt.Chain(g,
                        new[] { new Vector3(s * 0.13f, -0.2f, 0.56f), new Vector3(s * 0.24f, -0.08f, 0.66f), new Vector3(s * 0.25f, 0.1f, 0.62f), new Vector3(s * 0.19f, 0.22f, 0.52f) },
                        new[] { 0.055f, 0.045f, 0.03f, 0.01f },
                        (p, t) => Col(t < 0.15f ? Sculpt.Dk(tusk, 0.35f) : Color.Lerp(tusk, Color.white, t * 0.4f)));
                    Sculpt.Cone(g, new Vector3(s * 0.1f, -0.24f, 0.62f), new Vector3(s * 0.14f, -0.12f, 0.68f), 0.025f, (p, t) => Col(tusk));
                    Sculpt.Cone(g, new Vector3(s * 0.2f, 0.22f, 0.02f), new Vector3(s * 0.36f, 0.42f, -0.12f), 0.09f, (p, t) => Col(Color.Lerp(dark, C(""), t * 0.5f)));
                    g.Ellipsoid(new Vector3(s * 0.16f, 0.06f, 0.36f), new Vector3(0.045f, 0.035f, 0.03f), BoarEye);
                    Sculpt.Cone(g, new Vector3(s * 0.26f, -0.08f, 0.1f), new Vector3(s * 0.38f, -0.16f, -0.08f), 0.07f, (p, t) => Col(Sculpt.Fur(Sculpt.Dk(dark, 0.2f), p)));
                }
                // Runs after every part above, so the trim also reaches the tusks, ears and tufts.
                g.Erase(BoarTrim);
            }

            /// <summary>
            /// Above y 0.12 the hide is blended 40% toward the dark color; below that it stays
            /// plain hide.
            /// </summary>
            Color? HeadFur(Vector3 p) => Col(Sculpt.Fur(p.y > 0.12f ? Color.Lerp(hide, dark, 0.4f) : hide, p));

            internal void FrontLeg(VG g)
            {
                // The leg changes from hide to mud once t passes 0.45 along the limb, and the hoof
                // sits at y -0.62, just past the limb's end at -0.56.
                g.Limb(Vector3.zero, new Vector3(0f, -0.56f, 0.02f), BoarLegRadius, BoarLegBend, (p, t) => Col(Sculpt.Fur(t > 0.45f ? mud : hide, p)), 1f);
                Hoof(g, new Vector3(0f, -0.62f, 0.03f));
            }

            internal void HindLeg(VG g)
            {
                // A thigh ellipsoid, then a shank capsule tapering from radius 0.09 to 0.06 that
                // turns to mud past t 0.35, with the hoof 0.06 below its end.
                g.Ellipsoid(new Vector3(0f, -0.12f, 0f), new Vector3(0.17f, 0.23f, 0.23f), p => Col(Sculpt.Fur(hide, p)));
                g.Capsule(new Vector3(0f, -0.3f, 0f), new Vector3(0f, -0.8f, 0.02f), 0.09f, 0.06f, (p, t) => Col(Sculpt.Fur(t > 0.35f ? mud : Sculpt.Dk(hide, 0.1f), p)), 1f);
                Hoof(g, new Vector3(0f, -0.86f, 0.03f));
            }

            internal void Tail(VG g)
            {
                // A four-point chain curls down and back, and a darker tuft ellipsoid caps its
                // end.
                Sculpt.Chain(g,
                    new[] { Vector3.zero, new Vector3(0.05f, -0.08f, -0.1f), new Vector3(-0.03f, -0.16f, -0.08f), new Vector3(0f, -0.24f, -0.14f) },
                    new[] { 0.035f, 0.03f, 0.025f, 0.02f },
                    (p, t) => Col(dark));
                g.Ellipsoid(new Vector3(0f, -0.3f, -0.16f), new Vector3(0.05f, 0.08f, 0.05f), p => Col(Sculpt.Dk(dark, 0.3f)));
            }
        }

        private sealed partial class GoblinParts
        {
            /// <summary>
            /// These fields are read by the color callbacks, so they must be set before Torso or
            /// Head is called.
            /// </summary>
            public Color skin;
            /// <summary>
            /// Turns on the bead necklace, the hood and the horns, and makes the vest cloth instead
            /// of leather.
            /// </summary>
            public bool shaman;
            public Color cloth;
            public Color leather;

            Color? Skin(Vector3 p) => Col(skin * 1f);

            /// <summary>
            /// Stacks belly, chest and back ellipsoids with a neck capsule, wraps the chest in the
            /// Vest shell, then adds a belt, a buckle, and front and back loincloth triangles.
            /// </summary>
            internal void Torso(VG g)
            {
                g.Ellipsoid(new Vector3(0f, 0.18f, 0.03f), new Vector3(0.2f, 0.2f, 0.17f), Skin);
                g.Ellipsoid(new Vector3(0f, 0.42f, -0.03f), new Vector3(0.25f, 0.17f, 0.15f), Skin);
                g.Ellipsoid(new Vector3(0f, 0.46f, -0.1f), new Vector3(0.2f, 0.14f, 0.12f), Skin);
                g.Capsule(new Vector3(0f, 0.5f, 0f), new Vector3(0f, 0.6f, 0.05f), 0.08f, 0.07f, (p, t) => Skin(p), 1f);
                g.Fill(new Vector3(-0.27f, 0.25f, -0.2f), new Vector3(0.27f, 0.58f, 0.2f), Vest);
                g.Ellipsoid(new Vector3(0f, 0.08f, 0.02f), new Vector3(0.22f, 0.045f, 0.19f), GoblinBelt);
                g.Ellipsoid(new Vector3(0f, 0.08f, 0.2f), new Vector3(0.04f, 0.04f, 0.02f), GoblinBuckle);
                Sculpt.Tri(g, new Vector3(-0.15f, 0.05f, 0.19f), new Vector3(0.15f, 0.05f, 0.19f), new Vector3(0f, -0.25f, 0.17f), p => Col(cloth));
                Sculpt.Tri(g, new Vector3(-0.15f, 0.05f, -0.16f), new Vector3(0.15f, 0.05f, -0.16f), new Vector3(0f, -0.22f, -0.15f), p => Col(Sculpt.Dk(cloth, 0.15f)));
                if (shaman)
                {
                    for (int i = 0; i < 7; i++)
                    {
                        // For i from 0 to 6, a runs from -0.96 to 0.96; the middle bead (i = 3)
                        // sits at x 0, y 0.48, z 0.14, and the end beads at x ±0.139, y ≈0.497, z
                        // ≈0.123, so the string hangs lowest and furthest forward at the center.
                        float a = (i - 3) * 0.32f;
                        g.Ellipsoid(new Vector3(Mathf.Sin(a) * 0.17f, 0.52f - Mathf.Cos(a) * 0.04f, 0.1f + Mathf.Cos(a) * 0.04f), Vector3.one * 0.025f, GoblinBead);
                    }
                }
            }

            Color? Vest(Vector3 p)
            {
                // d is measured from the chest ellipsoid's center, and each term divides by a
                // squared semi-axis (0.0729 = 0.27², 0.0361 = 0.19², 0.0289 = 0.17²), so e equals
                // 1 on that ellipsoid's surface.
                var d = p - new Vector3(0f, 0.42f, -0.03f);
                float e = d.x * d.x / 0.072900005f + d.y * d.y / 0.0361f + d.z * d.z / 0.028900001f;
                // Keeping only 0.8 ≤ e ≤ 1 leaves a thin shell over the chest instead of the solid
                // Fill box.
                if (e > 1f || e < 0.8f) return null;
                // Cuts a front opening 0.14 wide where the shell faces forward.
                if (d.z > 0.08f && Mathf.Abs(d.x) < 0.07f) return null;
                return Col(shaman ? cloth : leather * 1f);
            }

            internal void Head(VG g)
            {
                g.Ellipsoid(new Vector3(0f, 0.25f, 0f), new Vector3(0.22f, 0.21f, 0.21f), Skin);
                g.Ellipsoid(new Vector3(0f, 0.12f, 0.09f), new Vector3(0.16f, 0.1f, 0.13f), Skin);
                g.Capsule(new Vector3(0f, 0.27f, 0.18f), new Vector3(0f, 0.17f, 0.3f), 0.05f, 0.025f, (p, t) => Col(Sculpt.Dk(skin, 0.08f)), 1f);
                g.Capsule(new Vector3(-0.15f, 0.34f, 0.16f), new Vector3(0.15f, 0.34f, 0.16f), 0.035f, 0.035f, (p, t) => Col(Sculpt.Dk(skin, 0.25f)), 1f);
                // Gap reads g, so g is assigned before Fill calls it.
                var mouth = new GoblinMouth { g = g };
                g.Fill(new Vector3(-0.11f, 0.11f, 0.12f), new Vector3(0.11f, 0.14f, 0.25f), mouth.Gap);
                // Five teeth sit 0.04 apart, and each step from the center sets a tooth back by
                // 0.012, so the outer ones at i = ±2 are at z 0.176 and follow the jaw's curve.
                for (int i = -2; i <= 2; i++)
                    g.Ellipsoid(new Vector3(i * 0.04f, 0.145f, 0.2f - Mathf.Abs(i) * 0.012f), new Vector3(0.015f, 0.02f, 0.015f), GoblinTooth);
                foreach (var s in new[] { -1f, 1f })
                {
                    // Each ear runs outward and back through three points, tapering to 0.01; past
                    // the first 15% of its length, voxels forward of z -0.05 - 0.1t take the
                    // lighter inner color and the rest take skin.
                    Sculpt.Chain(g,
                        new[] { new Vector3(s * 0.18f, 0.28f, -0.02f), new Vector3(s * 0.4f, 0.36f, -0.08f), new Vector3(s * 0.58f, 0.44f, -0.14f) },
                        new[] { 0.07f, 0.045f, 0.01f },
                        (p, t) => Col(p.z > -0.05f - t * 0.1f && t > 0.15f ? Sculpt.Lt(C("c07a6a"), 0.05f) : skin));
                    g.Ellipsoid(new Vector3(s * 0.09f, 0.29f, 0.17f), new Vector3(0.05f, 0.04f, 0.03f), GoblinEye);
                }
                g.Ellipsoid(new Vector3(0.1f, 0.38f, 0.12f), Vector3.one * 0.022f, p => Col(Sculpt.Dk(skin, 0.2f)));
                g.Ellipsoid(new Vector3(-0.04f, 0.22f, 0.29f), Vector3.one * 0.015f, p => Col(Sculpt.Dk(skin, 0.2f)));
                if (shaman)
                {
                    g.Fill(new Vector3(-0.26f, 0.2f, -0.26f), new Vector3(0.26f, 0.52f, 0.22f), Hood);
                    foreach (var s in new[] { -1f, 1f })
                        Sculpt.Cone(g, new Vector3(s * 0.12f, 0.46f, -0.04f), new Vector3(s * 0.2f, 0.62f, -0.1f), 0.04f, GoblinHorn);
                }
            }

            Color? Hood(Vector3 p)
            {
                var d = p - new Vector3(0f, 0.27f, -0.02f);
                float e = d.x * d.x / 0.058f + d.y * d.y / 0.055f + d.z * d.z / 0.058f;
                // Keeps a shell with 0.75 < e ≤ 1, only above d.y 0.02 and behind d.z 0.12, so the
                // hood covers the top and back of the head and leaves the face open.
                if (e <= 1f && e > 0.75f && d.y > 0.02f && d.z < 0.12f) return Col(cloth);
                return null;
            }
        }
    }
}
