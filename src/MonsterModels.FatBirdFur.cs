/*
 * Builds monster body parts into the voxel grid `g` by stacking ellipsoids, capsules, cones,
 * chains, triangles and box fills, each with a per-point colour callback that returns null to
 * leave a point empty. There are two patterned torsos, a membrane wing, and the head, tuft, leg
 * and small-wing parts. Each method works in its own local coordinates. Within FatBirdHead the
 * order of calls matters, because the brow fill only colours points that earlier shapes have
 * already filled.
 */
using System;
using static SelvaNex.HiVoxel;
using UnityEngine;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        // Membrane "feathers"/skin between long back bones (like a pterosaur/bat wing).
        static void MembraneA(VG g, float s, Color membrane, Color bone, Func<Vector3, float, Color?> boneTone)
        {
            // Every x coordinate is multiplied by s, while y and z stay fixed. The wing runs from
            // the body origin through the shoulder to the wrist `wr`, which fans out to three
            // finger ends.
            Vector3 shoulder = new Vector3(s * 1f, 0.45f, 0.1f), wr = new Vector3(s * 2.2f, 0.55f, -0.15f);
            Vector3 fw = new Vector3(s * 3.1f, 0.2f, -0.6f), outr = new Vector3(s * 2.6f, -0.1f, -1.2f);
            Vector3 tip = new Vector3(s * 1.7f, -0.15f, -1.4f), tailT = new Vector3(s * 0.3f, 0f, -0.85f);
            // The angle around the wrist uses the x offset times s, so s = -1 gives the same
            // stripes as s = 1 on the mirrored side. |sin(9θ)| < 0.06 is true near θ = kπ/9, which
            // draws lighter radial ribs every 20°.
            Func<Vector3, Color?> mb = p => Mathf.Abs(Mathf.Sin(Mathf.Atan2(p.z - wr.z, (p.x - wr.x) * s) * 9f)) < 0.06f ? Sculpt.Lt(membrane, 0.08f) : membrane;
            // Five triangles tile the skin from the origin, shoulder and wrist out to fw, outr,
            // tip and tailT.
            Sculpt.Tri(g, wr, fw, outr, mb); Sculpt.Tri(g, wr, outr, tip, mb);
            Sculpt.Tri(g, shoulder, wr, tip, mb); Sculpt.Tri(g, Vector3.zero, shoulder, tip, mb); Sculpt.Tri(g, Vector3.zero, tip, tailT, mb);
            Sculpt.Chain(g, new[] { Vector3.zero, shoulder, wr }, new[] { 0.16f, 0.11f, 0.08f }, boneTone);
            // Each finger bone is a capsule from the wrist to one of the three outer membrane
            // corners, so the skin edges run along bones.
            foreach (var k in new[] { fw, outr, tip }) g.Capsule(wr, k, 0.06f, 0.025f, boneTone);
            Sculpt.Cone(g, wr, wr + new Vector3(s * 0.15f, 0.3f, 0.1f), 0.05f, (p, t) => Col(bone));
        }

        static void FatBird(VG g, Color belly, Color spot, Color skin)
        {
            // Rotund body with a pale belly, dark spots and a tail fan.
            Func<Vector3, Color?> bodyTone = p =>
            {
                // Points below y = -0.12 are always belly, so spots and stripes appear only above
                // that.
                if (p.y < -0.12f) return belly * 1.0f;
                Color bk = Sculpt.N(p, 4.2f) > 0.62f ? spot : skin * 1.0f;
                if (Mathf.Abs(Mathf.Abs(p.x) - 0.24f) < 0.035f && p.y > 0.1f) bk = Color.Lerp(bk, Sculpt.Lt(belly, 0.2f), 0.6f);
                return bk;
            };
            // body
            g.Ellipsoid(new Vector3(0, -0.02f, -0.08f), new Vector3(0.55f, 0.36f, 0.55f), bodyTone);
            foreach (var si in new[] { -1, 1 }) g.Ellipsoid(new Vector3(si * 0.36f, -0.06f, -0.32f), new Vector3(0.26f, 0.28f, 0.3f), bodyTone); // haunches
            // tail fan: 16 feather tufts in a golden-angle spiral
            for (int k = 0; k < 16; k++)
            {
                // 2.399 rad is the golden angle (about 137.5°). len cycles 0.15, 0.23, 0.31, 0.39
                // with k % 4. For k = 5, a = 11.995 and len = 0.23.
                float a = k * 2.399f, len = 0.15f + (k % 4) * 0.08f;
                // y drops by 0.35 × len, so longer tufts sit lower. For len 0.23, y = 0.1995.
                Vector3 c = new Vector3(Mathf.Cos(a) * len, 0.28f - len * 0.35f, -0.1f + Mathf.Sin(a) * len * 0.9f);
                g.Ellipsoid(c, Vector3.one * 0.05f, p => Col(Sculpt.Dk(skin, 0.15f)));
            }
        }

        static void FatBirdHead(VG g, Color belly, Color skin)
        {
            g.Ellipsoid(new Vector3(0f, 0f, 0.05f), new Vector3(0.5f, 0.26f, 0.36f), p => p.y < -0.06f ? Col(belly) : Col(skin * 1.0f));
            g.Ellipsoid(new Vector3(0f, -0.12f, 0.05f), new Vector3(0.46f, 0.14f, 0.32f), p => Col(Sculpt.Lt(belly, 0.08f)));
            // The gape is slightly wider (0.505, 0.37) than the head (0.5, 0.36) but only 0.025
            // tall, so it breaks the surface as a thin dark line around the face.
            g.Ellipsoid(new Vector3(0f, -0.05f, 0.08f), new Vector3(0.505f, 0.025f, 0.37f), p => Col(C("120a0c"))); // mouth gape
            foreach (var si in new[] { -1, 1 })
            {
                g.Ellipsoid(new Vector3(si * 0.27f, 0.2f, 0.1f), new Vector3(0.15f, 0.14f, 0.15f), p => Col(skin));   // cheek puff
                g.Ellipsoid(new Vector3(si * 0.29f, 0.25f, 0.17f), new Vector3(0.105f, 0.105f, 0.1f), p => Col(C("120a0c"))); // eye
                // The box spans ±0.07 in x around each eye. It returns a colour only where `g.v`
                // already holds a key, so it darkens existing head and cheek voxels and adds none.
                g.Fill(new Vector3(si * 0.29f - 0.07f, 0.23f, 0.22f), new Vector3(si * 0.29f + 0.07f, 0.27f, 0.3f), p => g.v.ContainsKey(g.Key(p)) ? Col(C("120a0c")) : (Color?)null); // brow shadow
                g.Ellipsoid(new Vector3(si * 0.08f, 0.09f, 0.4f), new Vector3(0.025f, 0.02f, 0.02f), p => Col(C("120a0c"))); // nostril
            }
        }

        static void FBTuft(VG g, Color belly)
        {
            g.Ellipsoid(Vector3.zero, new Vector3(0.2f, 0.13f, 0.16f), p => Col(Sculpt.Lt(belly, p.y < -0.04f ? 0.22f : 0.1f)));
        }

        static void FBLeg(VG g, Color belly, Color skin)
        {
            Sculpt.Chain(g, new[] { Vector3.zero, new Vector3(0, -0.2f, 0.1f), new Vector3(0, -0.42f, 0.15f) }, new[] { 0.1f, 0.08f, 0.06f }, (p, t) => Col(skin * 1.0f)); // thigh and shin
            // f = -1, 0, 1 puts toe tips at x = -0.12, 0, 0.12. Each toe starts just below the
            // shin end at y = -0.42.
            for (int f = -1; f <= 1; f++) // three forward toes
            { Vector3 tip = new Vector3(f * 0.12f, -0.45f, 0.3f); g.Capsule(new Vector3(0, -0.43f, 0.15f), tip, 0.035f, 0.025f, (p, t) => Col(skin)); g.Ellipsoid(tip, Vector3.one * 0.035f, p => Col(Sculpt.Lt(belly, 0.2f))); }
        }

        static void FBWing(VG g, Color skin)
        {
            g.Ellipsoid(new Vector3(0, -0.1f, 0.05f), new Vector3(0.18f, 0.22f, 0.3f), p => Col(skin * 1.0f)); // shoulder cap
            g.Capsule(new Vector3(0, -0.25f, 0.2f), new Vector3(0, -0.45f, -0.15f), 0.12f, 0.08f, (p, t) => Col(Sculpt.Dk(skin, 0.08f))); // humeral bone
            g.Capsule(new Vector3(0, -0.55f, -0.15f), new Vector3(0, -0.63f, 0.3f), 0.08f, 0.05f, (p, t) => Col(Sculpt.Dk(skin, 0.12f)));  // ulna (forearm)
            var hand = new Vector3(0, -0.64f, 0.28f);
            // f = -2 to 2 gives finger ends at x offsets -0.16 to 0.16 in 0.08 steps.
            for (int f = -2; f <= 2; f++) // finger bones fan out forward off the hand
            { g.Capsule(hand, hand + new Vector3(f * 0.08f, -0.03f, 0.18f), 0.03f, 0.025f, (p, t) => Col(skin)); } // Fingers
            // The triangle corners match the outermost finger ends exactly, so the membrane spans
            // the whole fan.
            Sculpt.Tri(g, hand, hand + new Vector3(-0.16f, -0.03f, 0.18f), hand + new Vector3(0.16f, -0.03f, 0.18f),
                       p => Col(Sculpt.Dk(skin, 0.2f))); // membrane between the fingers
        }

        static void FurBeast(VG g, Color light, Color fur, Color dark, Color shade, Color scar)
        {
            // furry torso: pale underside, darker back
            Func<Vector3, Color?> coat = p => Col(Sculpt.Fur(p.y < -0.18f ? light : p.y > 0.22f ? Color.Lerp(fur, dark, 0.55f) : fur, p));
            g.Ellipsoid(new Vector3(0f, 0.1f, 0.42f), new Vector3(0.38f, 0.46f, 0.52f), coat);  // chest
            g.Ellipsoid(new Vector3(0f, 0.3f, 0.32f), new Vector3(0.3f, 0.3f, 0.34f), coat);    // shoulders
            g.Ellipsoid(new Vector3(0f, 0f, -0.3f), new Vector3(0.24f, 0.28f, 0.5f),
                p => Mathf.Abs(p.x) > 0.17f && p.y < 0.1f && p.y > -0.2f && p.z > -0.35f && Mathf.Repeat(p.z * 9f, 1f) < 0.28f ? Col(shade) : coat(p)); // flanks with rib shading
            g.Ellipsoid(new Vector3(0f, 0.02f, -0.65f), new Vector3(0.29f, 0.34f, 0.3f), coat); // haunches
            // ragged ruff around the neck
            g.Fill(new Vector3(-0.5f, -0.45f, 0.25f), new Vector3(0.5f, 0.7f, 1f), p =>
            {
                Vector3 rel = p - new Vector3(0f, 0.15f, 0.6f);
                // e ≤ 1 is an ellipsoid centred at (0, 0.15, 0.6) with semi-axes of about 0.45,
                // 0.49 and 0.36.
                float e = rel.x * rel.x / 0.2f + rel.y * rel.y / 0.24f + rel.z * rel.z / 0.13f;
                if (e > 1f) return null;
                // Only the outer shell (e > 0.7) loses points, where H falls below 0.5, which
                // frays the ruff edge. The band between 0.62 and 0.7 is always kept and always
                // darkened.
                if (e > 0.7f && Sculpt.H(p, 0.05f) < 0.5f) return null;
                return Col(Sculpt.Fur(e > 0.62f ? Color.Lerp(fur, dark, 0.35f) : fur, p));
            });
            // mane spikes fanned around the ruff
            for (int k = 0; k < 9; k++)
            {
                // ang runs from -1.3 to 1.3 rad in 0.325 steps. k = 4 gives ang = 0, a root at (0,
                // 0.54, 0.62), and a spike leaning up and back.
                float ang = (k / 8f - 0.5f) * 2.6f;
                Vector3 root = new Vector3(Mathf.Sin(ang) * 0.36f, 0.22f + Mathf.Cos(ang) * 0.32f, 0.62f);
                Sculpt.Cone(g, root, root + new Vector3(Mathf.Sin(ang) * 0.16f, Mathf.Cos(ang) * 0.12f, -0.34f), 0.08f, (p, t) => Col(Sculpt.Fur(Color.Lerp(fur, dark, 0.3f + t * 0.4f), p)));
            }
            // chin tufts
            for (int k = 0; k < 4; k++)
                Sculpt.Cone(g, new Vector3((k - 1.5f) * 0.1f, -0.25f, 0.82f), new Vector3((k - 1.5f) * 0.12f, -0.5f, 0.74f), 0.06f, (p, t) => Col(Sculpt.Fur(light, p)));
            // neck
            Sculpt.Chain(g, new[] { new Vector3(0f, 0.2f, 0.65f), new Vector3(0f, 0.38f, 0.85f) }, new[] { 0.25f, 0.2f }, (p, t) => coat(p));
            // paired back spikes from the shoulders to the tail
            for (int k = 0; k < 11; k++)
            {
                // z steps from 0.75 to -0.75 by 0.15. Spikes at z ≤ 0.1 are lower and shorter. k =
                // 4 (z 0.15) gives y = 0.496 and h = 0.236, while k = 5 (z 0) gives y = 0.278 and
                // h = 0.13.
                float z = 0.75f - k * 0.15f;
                float y = (z > 0.1f ? 0.52f : 0.32f) - Mathf.Abs(z - 0.35f) * 0.12f;
                float h = (z > 0.1f ? 0.26f : 0.16f) - k * 0.006f;
                // Tips splay out to x = ±0.112, the roots' x times 1.6.
                foreach (var x in new[] { -0.07f, 0.07f })
                    Sculpt.Cone(g, new Vector3(x, y - 0.05f, z), new Vector3(x * 1.6f, y + h, z - 0.2f), 0.06f, (p, t) => Col(Color.Lerp(dark, Sculpt.Dk(dark, 0.35f), t)));
            }
            // three scars on the left flank
            for (int k = 0; k < 3; k++)
                g.Capsule(new Vector3(-0.39f, 0.25f - k * 0.08f, 0.55f), new Vector3(-0.36f, 0.05f - k * 0.08f, 0.3f), 0.02f, 0.015f, (p, t) => Col(scar));
        }
    }
}
