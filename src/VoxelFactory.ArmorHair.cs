/*
 * Adds voxel detail to character models: clothing and armour trims on the torso, legs and arms, a
 * segmented skirt under the hips, and hair pieces on the head. AddArmorDetail reads a style number
 * through CharacterLook.StyleOf and branches on a dress set and a robe set; robe styles return
 * after the arm passes. BuildHair records the head's child count, lets BuildHairShape add the hair
 * cubes, then has TextureHair walk only those new children. TextureHair adds thin strip blocks
 * over broad flat slabs whose material colour is close to the hair colour. Fringe and HairLock
 * parent their strand cubes directly to the head.
 */
using System;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

namespace SelvaNex
{
    public static partial class VoxelFactory
    {
            /// <summary>
            /// Each trim is a cube parented to a body part so it moves with that part; the fem flag
            /// narrows every size, for example torso width w is 0.52 instead of 0.64.
            /// </summary>
            static void AddArmorDetail(CharacterModel m, CharacterLook look, bool fem)
            {
                int st = CharacterLook.StyleOf(look);
                // Styles 24 and 25 return before any cube is made, so they get no detail at all.
                if (st == 24 || st == 25) return;
                Color o = look.Outfit, ac = look.Accent;
                // w and t are the torso width and depth used to place trims just outside its
                // walls, su is the sleeve base and lw the leg width; for a male model the strap
                // sits at x = 0.64/2 + 0.006 = 0.326.
                float w = fem ? 0.52f : 0.64f, t = fem ? 0.34f : 0.37f;
                float su = fem ? 0.16f : 0.21f;
                float lw = fem ? 0.22f : 0.26f;
                // Style 22 is in both sets, so it skips the belt and also the legs and arms; style
                // 23 is robe only, so it keeps the belt but skips the rest.
                bool dress = st is 3 or 5 or 8 or 9 or 19 or 20 or 21 or 22;
                bool robe = st is 22 or 23;
                // dul is a brown nudged 15% toward the outfit colour and dull is that darkened
                // 35%; both are reused for the knee band and the pouch.
                Color dul = Color.Lerp(Hex("6b4a2f"), o, 0.15f);
                Color dull = Color.Lerp(dul, Color.black, 0.35f);
                Color gold = Hex("e0b84a");
                Color back = Color.Lerp(o, Color.black, 0.22f);
                // double-sided shoulder straps over the chest (hangers shed their robe)
                Cube(m.torso, new Vector3(w/2f + 0.006f, 0.3f, 0f), new Vector3(0.012f, fem?0.5f:0.56f, t - 0.06f), back, false, false, true, "v");
                Cube(m.torso, new Vector3(-w/2f - 0.006f, 0.3f, 0f), new Vector3(0.012f, fem?0.5f:0.56f, t - 0.06f), back, false, false, true, "v");
                // collar yoke (all tops: warriors + hangers)
                Cube(m.torso, new Vector3(0, 0.60f, 0), new Vector3(w - 0.08f, 0.02f, t - 0.06f), Color.Lerp(o, Color.white, 0.18f), false, false, true, "v");
                // centre-front placket with a button eye
                Cube(m.torso, new Vector3(0, fem?0.575f:0.60f, 0.01f), new Vector3(fem?0.3f:0.36f, 0.075f, t*0.78f), Color.Lerp(o, Color.white, 0.14f), false, false, true, "v");
                // The button's z of t*0.39 + 0.006 is just past the placket's front face at
                // t*0.78/2, so it shows in front of it; for t = 0.37 that is about 0.150.
                Cube(m.torso, new Vector3(0, fem?0.585f:0.612f, t*0.39f + 0.006f), new Vector3(0.10f, 0.06f, 0.02f), Color.Lerp(o, Color.black, 0.3f), false, false, true, "v");
                // Hanger bottoms wear their own lines, not warrior belt/skirt
                if (!dress)
                {
                    // The belt is 0.03 wider and 0.035 deeper than the torso so it wraps around
                    // it.
                    Cube(m.torso, new Vector3(0, -0.04f, 0), new Vector3(w+0.03f, 0.07f, t+0.035f), Color.Lerp(o, Color.black, 0.12f), false, false, true, "v");
                }
                if (!robe)
                {
                    // Both legs get the same local offsets, so the pieces mirror without any sign
                    // flip.
                    foreach (Transform leg in new[]{m.legL, m.legR})
                    {
                        Cube(leg, new Vector3(0, -0.775f, 0.04f), new Vector3(lw+0.05f, 0.05f, lw+0.13f), Hex("1a1620"), false, false, true, "v");
                        Cube(leg, new Vector3(0, -0.57f, 0.02f), new Vector3(lw+0.05f, 0.06f, lw+0.08f), dull, false, false, true, "v");
                        // centre knee-cap (offset along +z = front wall on both legs)
                        Cube(leg, new Vector3(0, -0.72f, 0.16f), new Vector3(lw - 0.02f, 0.08f, 0.04f), Color.Lerp(Hex("2a2433"), Color.white, 0.15f), false, false, true, "v");
                        // The accent plate at y -0.36 is added only for styles outside the dress
                        // set.
                        if (!dress) Cube(leg, new Vector3(0, -0.36f, 0.14f), new Vector3(lw - 0.04f, 0.12f, 0.03f), Color.Lerp(ac, Color.black, 0.15f), false, false, true, "v");
                    }
                }
                // Arms: AAA double-walled sleeve, cuff, shoulder puff with acorn,
                // hanger dress cuffs; robe/mage (22/23) wear their own proper sleeves
                switch (st)
                {
                    // Styles 6 and 8 get no sleeve cuffs.
                    case 6: case 8:
                        break; // leathers (tasset), reindeer hood (antler rim)
                    default:
                        if (!robe)
                        {
                            Color pipe = st == 9 ? Hex("f8f4ec") : dul; // chef
                            foreach (Transform arm in new[]{m.armL, m.armR})
                            {
                                // sw is the cuff width: 0.21 + 0.085 = 0.295 for male and 0.245
                                // for female.
                                float sw = su + 0.085f;
                                // Here the right arm takes -1; the shoulder pass below gives -1 to
                                // the left arm instead.
                                float side = arm == m.armR ? -1f : 1f;
                                Cube(arm, new Vector3(0, -0.60f, 0.012f), new Vector3(sw, 0.22f, sw), pipe, false, false, true, "v");
                                // The darker ring is 0.03 wider than the cuff so it stands proud
                                // of it; the lighter band sits on the front face at z = sw/2 +
                                // 0.02.
                                Cube(arm, new Vector3(0, -0.49f, 0.006f), new Vector3(sw + 0.03f, 0.07f, sw + 0.03f), Color.Lerp(pipe, Color.black, 0.25f), false, false, true, "v");
                                Cube(arm, new Vector3(0, -0.575f, sw/2f + 0.02f), new Vector3(sw + 0.006f, 0.08f, 0.035f), Color.Lerp(pipe, Color.white, 0.12f), false, false, true, "v");
                                Cube(arm, new Vector3(side * (sw/2f + 0.02f), -0.60f, 0.06f), new Vector3(0.05f, 0.11f, 0.08f), pipe, false, false, true, "v");
                            }
                        }
                        break;
                }
                switch (st)
                {
                    case 2: case 7: case 9: case 17: case 26: break; // witch/druid/chef/libra/assassin: no shoulder tag
                    default:
                        // Robe styles also skip the shoulder cap.
                        if (!robe)
                        {
                            // The cap is three layers: a darkened base, a lighter top at y 0.06
                            // and a wider gold rim at y -0.07.
                            Color acorn = Color.Lerp(ac, o, 0.35f);
                            foreach (Transform arm in new[]{m.armL, m.armR})
                            {
                                float side = arm == m.armL ? -1f : 1f;
                                Cube(arm, new Vector3(side*0.02f, 0, 0), new Vector3(su + 0.14f, fem ? 0.10f : 0.13f, su + 0.16f), Color.Lerp(acorn, Color.black, 0.15f), false, false, true, "v");
                                Cube(arm, new Vector3(side*0.02f, 0.06f, 0), new Vector3(su + 0.08f, 0.05f, su + 0.10f), Color.Lerp(acorn, Color.white, 0.2f), false, false, true, "v");
                                Cube(arm, new Vector3(side*0.02f, -0.07f, 0), new Vector3(su + 0.15f, 0.03f, su + 0.17f), gold, false, false, true, "v");
                            }
                        }
                        break;
                }
                // Robe styles stop here, so they get no chest rune or pouch.
                if (robe) return;
                // gold chest rune + pouch with drawstring (the bag hangs at the left
                // hip (-x); offset front+side, -0.02 from the side wall)
                Cube(m.torso, new Vector3(0, 0.03f, t/2f + 0.03f), new Vector3(0.11f, 0.09f, 0.025f), gold, false, false, true, "v");
                // The plate's front face is at t/2 + 0.0425 and this inset's at t/2 + 0.05, so the
                // darker inset shows on the plate's face.
                Cube(m.torso, new Vector3(0, 0.03f, t/2f + 0.045f), new Vector3(0.05f, 0.04f, 0.010f), Hex("8a6a20"), false, false, true, "v");
                Cube(m.torso, new Vector3(-w/2f + 0.06f, -0.04f, 0.08f), new Vector3(0.10f, 0.12f, 0.10f), dul, false, false, true, "v");
                Cube(m.torso, new Vector3(-w/2f + 0.06f, 0.01f, 0.13f), new Vector3(0.10f, 0.03f, 0.02f), dull, false, false, true, "v");
            }

            /// <summary>
            /// Slabs stack downward under a new Skirt pivot, with segs = max(2,
            /// round(length/0.14)); a length of 0.5 gives 4 segments, each 0.125 + 0.01 tall. The
            /// last slab takes the hem colour.
            /// </summary>
            static void Skirt(CharacterModel m, Color c, Color hem, float length, float width, float depth, bool flare = false)
            {
                Transform p = Pivot(m.hips, new Vector3(0, 0, 0), "Skirt");
                // hip-anchored budget: several segments tapering out and shrinking
                int segs = Mathf.Max(2, Mathf.RoundToInt(length / 0.14f));
                for (int i = 0; i < segs; i++)
                {
                    // t runs from 0 at the top to 1 at the bottom; because segs is at least 2,
                    // segs - 1 is never zero.
                    float t = (float)i / (segs - 1);
                    // Width and depth grow by 0.08 from top to bottom, or by 0.22 and 0.20 when
                    // flared.
                    float w = width + (flare ? 0.22f : 0.08f) * t, d = depth + (flare ? 0.20f : 0.08f) * t;
                    float h = length / segs + 0.01f;
                    // Each slab's top sits at 0.04 - i*(length/segs), and its extra 0.01 of height
                    // overlaps the slab below.
                    Cube(p, new Vector3(0, 0.04f - i * (length / segs) - h/2f, 0), new Vector3(w, h, d), i == segs - 1 ? hem : c, false, false, true, "v");
                }
            }

        static void BuildHair(Transform head, int style, Color hair, bool fem, Color? skin = null)
        {
            // Recording the count first limits TextureHair to cubes added by BuildHairShape and
            // keeps the head's other parts out.
            int hairFirst = head.childCount; // hair cubes are these objects
            // The mapped style drives both the shape and the style 52 check.
            style = CharacterLook.ShownHair(style);
            BuildHairShape(head, style, hair, fem, skin); // the "hairTail-" back strand lives there
            if (style == 52) return; // painted skull mask: no texture strokes
            TextureHair(head, hairFirst, hair);
        }

        /// <summary>
        /// Strands are centred across the width at step = width/strands; a width of 0.42 with 7
        /// strands gives step 0.06 and centres from -0.18 to 0.18. Each cube is step + 0.012 wide,
        /// so neighbours overlap.
        /// </summary>
        static void Fringe(Transform head, Color hair, Color hl, float width, float len, float top, float z, bool straight, int strands = 7)
        {
            Color sh = Color.Lerp(hair, Color.black, 0.10f);
            float step = width / strands;
            for (int i = 0; i < strands; i++)
            {
                float sx = -width/2f + (i + 0.5f) * step;
                // A sine hash of the index and strand count gives a value in [0,1) that is the
                // same on every build.
                float vary = Mathf.Abs(Mathf.Sin(i * 12.9898f + strands * 3.1f) * 43758.5453f) % 1f;
                // Straight fringes alternate between 92% and 100% of len, while swept ones range
                // from 60% to 100%.
                float l = straight ? len * (0.92f + 0.08f * (i % 2)) : len * (0.6f + 0.4f * vary);
                Color c = (i % 3 == 1) ? hl : (i % 3 == 2) ? sh : hair;
                // Front faces are staggered by a few thousandths so neighbouring strands do not
                // share one plane.
                float dz = ((i % 2 == 0) ? 0.004f : -0.002f) + i % 3 * 0.0015f;
                GameObject t = Cube(head, new Vector3(sx, top - l/2f, z + dz), new Vector3(step + 0.012f, l, 0.05f + i % 2 * 0.006f), c, false, false, false, "v");
                if (!straight) // curved, tapering locks sweeping to one side
                {
                    // Strands tilt 2.5 degrees per step from the centre; with 7 strands the first
                    // is at +7.5 and the last at -7.5.
                    t.transform.localRotation = Quaternion.Euler(0, 0, (i - (strands-1)/2f) * -2.5f);
                    // The tip nub sits just below the strand's end and is nudged 0.006 toward the
                    // centre.
                    Cube(head, new Vector3(sx + (i < strands/2 ? 0.006f : -0.006f), top - l - 0.012f, z + dz - 0.003f), new Vector3(step * 0.5f, 0.026f, 0.040f), c, false, false, false, "v");
                }
            }
        }

        static void HairLock(Transform head, Vector3 root, Vector3 dir, float len, float w, Color c, Color tipC)
        {
            dir.Normalize();
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, dir);
            // The body is centred half a length along dir and rotated so its local up follows dir;
            // the tip cube sits 0.035 past the end.
            Cube(head, root + dir * (len * 0.5f), new Vector3(w, len, w*0.85f), c, false, false, true, "v").transform.localRotation = rot;
            Cube(head, root + dir * (len + 0.035f), new Vector3(w*0.55f, 0.08f, w*0.5f), tipC, false, false, true, "v").transform.localRotation = rot;
        }

        /// <summary>
        /// Colours count as near when the summed absolute RGB difference is under 0.035; alpha is
        /// ignored.
        /// </summary>
        static bool Near(Color a, Color b) => Mathf.Abs(a.r-b.r) + Mathf.Abs(a.g-b.g) + Mathf.Abs(a.b-b.b) < 0.035f;

        // Domelight monolumination flattens broad mass; turn every plain hair slab into a
        // dome of staggered strip blocks (shades + non-blocky tip jags) and grow scallop
        // caps onto the sphere. Geometry adds 8 parts/block but renders far under budget.
        static void TextureHair(Transform head, int start, Color hair)
        {
            Color hl = Color.Lerp(hair, Color.white, 0.13f);
            Color sh = Color.Lerp(hair, Color.black, 0.10f);
            Color hu = Color.Lerp(hair, Color.white, 0.09f);
            // end is taken before the loop so strips added during it are never visited.
            int end = head.childCount;
            int stranded = 0;
            // The cap is checked per slab, so a slab reached at 29 can still add up to 4 strips.
            for (int i = start; i < end && stranded < 30; i++)
            {
                Transform p = head.GetChild(i);
                MeshRenderer mr = p.GetComponent<MeshRenderer>();
                if (mr == null || mr.sharedMaterial == null) continue;
                Color c = mr.sharedMaterial.color;
                if (!Near(c, hair) && !Near(c, hl)) continue; // underlay, bob swing, stubble
                Vector3 s = p.localScale;
                // span is the smallest scale axis, with ties going to x, then y.
                int span = s.x <= s.y && s.x <= s.z ? 0 : (s.y <= s.z ? 1 : 2); // thin axis

                int across = (span + 1) % 3, along = (span + 2) % 3;
                // Only slabs that are at most 0.14 thick and at least 0.30 on both other axes
                // qualify.
                if (s[span] > 0.14f || s[across] < 0.30f || s[along] < 0.30f) continue; // flat slab tofts
                if (span == 1) continue; // hat crown (the crown-dome pass converts it first)
                // Slabs whose up axis tilts more than 20 degrees are skipped.
                if (Vector3.Angle(p.localRotation * Vector3.up, Vector3.up) > 20f) continue; // leans

                // dome: cut ACROSS the slab's longer tangent axis (1:1 width:length bank
                // ratio reads as clown tufts), offset per band (outer bank sheds first,
                // inner stacks on for top volume); never cut along the slab's facet plane
                int cut = 1;
                // Because span is never 1 here, cut is either across or along. For span 2, across
                // is 0 and along is 1, so lay becomes 0 (x).
                int lay = cut == across ? along : across;
                Vector3 pAxis = Vector3.zero; pAxis[span] = 1f;
                // fs chooses the slab face pointing away from (0, 0.3, -0.02) in head space, so
                // strips land on the outer side.
                Vector3 ctr = p.localPosition - new Vector3(0f, 0.3f, -0.02f);
                float fs = Vector3.Dot(p.localRotation * pAxis, ctr) >= 0 ? 1f : -1f;
                // An s[lay] of 0.48 gives 3 bands; the result is clamped to between 1 and 4.
                int bands = Mathf.Clamp(Mathf.RoundToInt(s[lay] / 0.16f), 1, 4); // 1:2+ banks
                for (int b = 0; b < bands; b++)
                {
                    // jag is a repeatable offset in [-0.15, 0.15) that shifts each band along lay.
                    float jag = (Mathf.Abs(Mathf.Sin((i*7 + b) * 78.233f) * 43758.5453f) % 1f - 0.5f) * 0.30f;
                    Vector3 lp = Vector3.zero;
                    // lp is in the slab's unit cube space (-0.5 to 0.5), so bands spread evenly
                    // across lay.
                    lp[lay] = -0.5f + (b + 0.5f + jag) / bands;            // ragged tip line
                    lp[cut] = b % 2 == 0 ? 0.04f : -0.06f;                 // depth stagger
                    // The extra 0.006/s[span] lifts the strip 0.006 above the face in head units;
                    // for s[span] = 0.1 it gives 0.56, which is 0.056 from the centre.
                    lp[span] = fs * (0.5f + 0.006f / Mathf.Max(0.01f, s[span])); // outer face
                    Vector3 bs = Vector3.zero;
                    bs[cut] = s[cut] * (b % 2 == 0 ? 0.60f : 0.42f);       // overlaps the ones below
                    bs[lay] = 0.010f; bs[span] = 0.008f;
                    // lp goes from slab-local to world to head-local, and the strip copies the
                    // slab's rotation; bs is applied as a head-local scale.
                    Cube(head, head.InverseTransformPoint(p.TransformPoint(lp)), bs, b % 2 == 0 ? sh : hu, false, false, false, "v").transform.localRotation = p.localRotation;
                    stranded++;
                }
            }
        }
    }
}
