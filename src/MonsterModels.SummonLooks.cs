/*
 * Builds the procedural character models for summon-type monsters from a MonsterDef, one static
 * builder per creature. Most builders start from Skeleton and place its head and limb transforms.
 * GoblinS builds its own transform hierarchy instead. Each builder fills the transforms with
 * Sculpt.Part shapes whose per-point colour lambdas take d.color, d.color2 and d.fx mixed with
 * fixed tones, then returns the CharacterModel. SpiderS and WispSpirit change the static
 * Sculpt.Light flag for their sculpts and restore it in a finally block. IsSummonLook tells
 * whether a def's look value lies in the summon range.
 */
using System;
using UnityEngine;
namespace SelvaNex
{
    public static partial class MonsterModels
    {
        /// <summary>
        /// Builds the dragon: a torso with bands and a neck, a head with a bone cone and eyes, two
        /// wing transforms, four legs and a curved tail, then returns the rig. Wings and tail are
        /// new transforms under the torso, so their sculpts use coordinates local to those
        /// transforms.
        /// </summary>
        static CharacterModel DragonS(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.35f);
            // membrane moves d.color 55% toward a fixed dark tone and then darkens it by 0.2.
            // belly darkens d.color and then moves it 60% toward a second tone. Both colours
            // follow the def colour. glow (d.color2) is reused for the spikes and the tail pieces.
            Color main = d.color,
                membrane = Sculpt.Dk(Color.Lerp(d.color, C("3a2418"), 0.55f), 0.2f),
                belly = Color.Lerp(Sculpt.Dk(d.color, 0.2f), C("5a3424"), 0.6f),
                bone = C("F5EFE2"),
                glow = d.color2;
            // torso
            Sculpt.Part(m.torso, K(d, "corpo"), 0.08f, (g) =>
            {
                g.Capsule(new Vector3(0f, 0.02f, 0f), 0.5f, 0.68f, 0.44f, 0.45f, (p) => belly);
                g.Rib(new Vector3(0f, 0.12f, 0f), new Vector3(0, 0, -1), 0.6f, 1.25f, 1.45f, (p) => main);
                g.Rib(new Vector3(0f, 0.12f, 0f), new Vector3(0, 0, -1), 0.55f, 0f, Mathf.PI, (p) => membrane);
                // The neck limb runs from (0,1,1.15) to (0,-0.18,0.95). Its radius lerps from 0.3
                // to 0.13 as t goes from 0 to 1, and its side offset stays zero.
                g.Limb(new Vector3(0f, 1f, 1.15f), new Vector3(0f, -0.18f, 0.95f),
                    (t) => Mathf.Lerp(0.3f, 0.13f, t), (t) => 0f, (p, t) => main, 1f);
            }, main, 0.02f);
            // dorsal spikes
            foreach (int z in new[] { 0, 1, 3, 5, 7 })
            {
                // Only the first two spikes rise. For z=0, y is 0.98+0.1=1.08; for z=1 it is
                // 0.98-0.12+0.1=0.96; every later z gets 0.98-0.3=0.68. Depth is 1.06-0.3z, which
                // gives 1.06, 0.76, 0.16, -0.44 and -1.04 along the back.
                Vector3 p = new Vector3(0f, 0.98f - (z < 2 ? z * 0.12f : 0.3f) + (z < 2 ? 0.1f : 0f), 1.2f - z * 0.3f - 0.14f);
                B(m.torso, p, new Vector3(0.05f, 0.06f, 0.06f), glow);
            }
            // head
            m.head.localPosition = new Vector3(0f, 0.88f, 1.58f);
            Sculpt.Part(m.head, K(d, "cabeca"), 0.05f, (g) =>
            {
                g.Skull(new Vector3(0f, 0f, 0f), new Vector3(0.3f, 0.24f, 0.4f), 0.45f, 0.75f, 0.55f, (p) => main);
                g.Cone(new Vector3(0f, 0f, 0.25f), new Vector3(0f, 0f, 1f), 0.15f, 0.7f, 0.09f, (p) => bone);
            }, main, 0.02f);
            // s mirrors each eye pair across x. The tilt s*-14 degrees about z turns the two eyes
            // in opposite directions.
            foreach (float s in new[] { -1f, 1f })
            {
                B(m.head, new Vector3(s * 0.25f, 0.24f, 0.36f), new Vector3(0.09f, 0.05f, 0.05f), C("ffe24a")).transform.localRotation = Quaternion.Euler(0f, 0f, s * -14f);
                // This second, smaller object sits 0.025 further forward in z than the first one,
                // with softColor turned off.
                B(m.head, new Vector3(s * 0.25f, 0.24f, 0.385f), new Vector3(0.015f, 0.05f, 0.02f), C("120a14"), softColor: false);
            }
            B(m.head, new Vector3(0f, -0.06f, 0.66f), new Vector3(0.34f, 0.05f, 0.5f), C("160c10"));
            // chest flame
            B(m.torso, new Vector3(0f, 0.12f, 1.27f), new Vector3(0.22f, 0.2f, 0.06f), C("ffa02a"));
            // wings
            m.wingL = P(m.torso, new Vector3(-0.6f, 0.5f, 0.3f), "WingL"); m.wingR = P(m.torso, new Vector3(0.6f, 0.5f, 0.3f), "WingR");
            // The same sculpt code serves both wings. Only the sign s and the part key change
            // between them.
            foreach (var w in new[] { m.wingL, m.wingR })
            {
                // s is -1 for the left wing and +1 for the right. It mirrors every x coordinate in
                // the wing sculpt and picks which key string is passed to K.
                float s = w == m.wingL ? -1f : 1f;
                Sculpt.Part(w, K(d, s < 0f ? "asaE" : "asaD"), 0.08f, (g) =>
                {
                    // arm bone out to the wing tip
                    g.Capsule(Vector3.zero, s * 1.35f, 0.13f, 0.055f, 0.5f, (p) => main);
                    // the three finger bones
                    float ang = 8f * Mathf.Deg2Rad;
                    // Three finger capsules all start at x=s*1.25 and fan out in height.
                    for (int k = 0; k < 3; k++)
                    {
                        // With ang at 8 degrees, sin(ang) is about 0.139. This gives a of about
                        // -0.077, 0 and +0.077 for k=0, 1 and 2.
                        float a = (k / 2f - 0.5f) * 1.1f * Mathf.Sin(ang);
                        // forward varies only slightly between fingers. For the middle finger it
                        // is cos(0.14)*1.25, about 1.24.
                        float forward = Mathf.Cos(ang + (k - 1f) * 0.06f) * 1.25f;
                        float tx = s * 1.35f + s * forward * 0f + a * s;
                        // Each finger ends at height a-0.05. The ends therefore sit at about
                        // -0.127, -0.05 and +0.027, and the three fingers spread vertically.
                        g.Capsule(new Vector3(s * 1.25f, 0f, 0f), new Vector3(tx, a - 0.05f, forward), 0.05f, 0.032f, 0.2f, (p) => main);
                    }
                    // membrane
                    g.Ellipsoid(new Vector3(s * 0.75f, -0.05f, 0.55f), new Vector3(0.7f, 0.03f, 0.6f), (p) => membrane);
                }, membrane, 0.02f);
            }
            // The front limbs sit 0.33 below the rig origin and 0.83 forward. The hind limbs sit
            // at origin height and 0.83 back.
            m.armL.localPosition = new Vector3(-0.55f, -0.33f, 0.83f); m.armR.localPosition = new Vector3(0.55f, -0.33f, 0.83f);
            m.legL.localPosition = new Vector3(-0.55f, 0f, -0.83f); m.legR.localPosition = new Vector3(0.55f, 0f, -0.83f);
            // Both front legs share one key string and one sculpt, so the left and right legs come
            // out identical.
            foreach (var x in new[] { m.armL, m.armR })
            {
                Sculpt.Part(x, K(d, "pataF"), 0.06f, (g) =>
                {
                    // The front limb drops to y=-0.38 with a constant radius of 0.06.
                    g.Limb(new Vector3(0f, 0.02f, 0.03f), new Vector3(0f, -0.38f, 0.08f), (t) => 0.06f, (t) => 0f, (p, t) => main, 0.9f);
                }, main, 0.02f);
            }
            foreach (var x in new[] { m.legL, m.legR })
            {
                Sculpt.Part(x, K(d, "pataT"), 0.06f, (g) =>
                {
                    // The hind limb drops further, to y=-0.48, and leans back (z -0.05) where the
                    // front limb leans forward.
                    g.Limb(new Vector3(0f, 0.02f, 0.03f), new Vector3(0f, -0.48f, -0.05f), (t) => 0.06f, (t) => 0f, (p, t) => main, 0.9f);
                }, main, 0.02f);
            }
            // tail
            m.tail = P(m.torso, new Vector3(0f, 0.1f, -1.3f), "Tail");
            // The tail is built along -z from the tail transform, which sits 1.3 behind the torso.
            Sculpt.Part(m.tail, K(d, "cauda"), 0.08f, (g) =>
            {
                // The offset t*t*-0.42 bends the tail downward more and more toward its end. It is
                // 0 at t=0, -0.105 at t=0.5 and -0.42 at t=1.
                g.Limb(new Vector3(0f, 0f, 0.3f), new Vector3(0f, 0.02f, -2.2f), (t) => Mathf.Lerp(0.2f, 0.08f, t), (t) => t * t * -0.42f, (p, t) => main, 1f);
                // The tip cone is placed at y=-0.42, the offset at t=1, so it sits on the lowered
                // end of the curve near z=-2.2.
                g.Cone(new Vector3(0f, -0.42f, -2.12f), new Vector3(0f, -1f, 0.2f), 0.1f, 0.19f, 0.08f, (p) => glow);
            }, main, 0.02f);
            B(m.tail, new Vector3(0f, -0.36f, -3.3f), new Vector3(0.08f, 0.06f, 0.35f), glow);
            return m;
        }
        /// <summary>
        /// Builds the frog: a flat spotted body, a round head with a throat part scaled down after
        /// sculpting, two eyes, and four limbs ending in pads of the belly colour.
        /// </summary>
        static CharacterModel FrogS(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.7f);
            // spot is the skin colour darkened by 0.35, so the spots stay in the def's hue.
            Color skin = d.color, belly = d.color2, spot = Sculpt.Dk(skin, 0.35f);
            Sculpt.Part(m.torso, K(d, "corpo"), 0.05f, (g) =>
            {
                // Points where Sculpt.N(p, 5f) is above 0.68 take the spot colour and all other
                // points take skin. Raising the threshold gives fewer spots.
                g.Ellipsoid(Vector3.zero, new Vector3(0.28f, 0.12f, 0.37f), (p) => Sculpt.N(p, 5f) > 0.68f ? spot : skin);
            }, skin, 0.02f);
            m.head.localPosition = new Vector3(0f, 0.16f, 0.6f);
            Sculpt.Part(m.head, K(d, "cabeca"), 0.04f, (g) =>
            {
                g.Ellipsoid(Vector3.zero, new Vector3(0.24f, 0.18f, 0.23f), (p) => skin);
            }, skin, 0.02f);
            // The throat is its own transform 0.2 below and 0.2 ahead of the head origin.
            var throat = P(m.head, new Vector3(0f, -0.2f, 0.2f), "Papo");
            Sculpt.Part(throat, K(d, "papo"), 0.03f, (g) =>
            {
                // It is sculpted at half-extent 0.5 and then shrunk by the transform scale below.
                g.Ellipsoid(Vector3.zero, Vector3.one * 0.5f, (p) => belly);
            }, belly, 0.02f);
            // Scaling after sculpting shrinks the finished part. The 0.5 half-extent ends up as
            // 0.175, and the 0.02 value passed to Part is scaled the same way.
            throat.localScale = Vector3.one * 0.35f;
            // The two eyes are mirrored by s at x=±0.26 and placed high on the head (y 0.31).
            foreach (float s in new[] { -1f, 1f }) B(m.head, new Vector3(s * 0.26f, 0.31f, 0.25f), Vector3.one * 0.035f, Color.white);
            m.armL.localPosition = new Vector3(-0.44f, -0.24f, 0.38f); m.armR.localPosition = new Vector3(0.44f, -0.24f, 0.38f);
            m.legL.localPosition = new Vector3(-0.44f, 0f, -0.38f); m.legR.localPosition = new Vector3(0.44f, 0f, -0.38f);
            foreach (var x in new[] { m.armL, m.armR })
            {
                Sculpt.Part(x, K(d, "bracoF"), 0.04f, (g) =>
                {
                    // The front limb ends at y=-0.5, and the pad below is centred just past that,
                    // at -0.56, so it closes the limb end.
                    g.Limb(Vector3.zero, new Vector3(0f, -0.5f, 0.05f), (t) => 0.055f, (t) => 0f, (p, t) => skin, 0.9f);
                    g.Ellipsoid(new Vector3(0f, -0.56f, 0.04f), new Vector3(0.1f, 0.07f, 0.13f), (p) => belly);
                }, skin, 0.02f);
            }
            foreach (var x in new[] { m.legL, m.legR })
            {
                Sculpt.Part(x, K(d, "pernaT"), 0.04f, (g) =>
                {
                    // The hind limb is longer (-0.66) and thicker (0.1). Its pad at -0.7 is larger
                    // to match.
                    g.Limb(Vector3.zero, new Vector3(0f, -0.66f, 0.05f), (t) => 0.1f, (t) => 0f, (p, t) => skin, 0.9f);
                    g.Ellipsoid(new Vector3(0f, -0.7f, 0.06f), new Vector3(0.16f, 0.1f, 0.22f), (p) => belly);
                }, skin, 0.02f);
            }
            return m;
        }
        /// <summary>
        /// Builds the wolf: torso, skull with snout, nose and two rows of teeth, a jaw on its own
        /// hinge transform, two-segment legs with knee transforms, and a two-segment tail.
        /// </summary>
        static CharacterModel WolfS(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.1f);
            // light lifts d.color by 0.35. shade moves fur 60% toward d.color2 and then darkens it
            // by 0.25, and the teeth use that shade.
            Color fur = d.color, dark = d.color2, light = Sculpt.Lt(d.color, 0.35f), shade = Sculpt.Dk(Color.Lerp(fur, dark, 0.6f), 0.25f), scar = C("b88a86"), bone = C("ece6e0");
            Sculpt.Part(m.torso, K(d, "corpo"), 0.05f, (g) =>
            {
                g.Capsule(Vector3.zero, 0.85f, 0.43f, 0.36f, 0.4f, (p) => fur);
                g.Ellipsoid(new Vector3(0f, -0.26f, 0.2f), new Vector3(0.38f, 0.45f, 0.13f), (p) => light);
                g.Rib(new Vector3(0f, -0.03f, 0f), new Vector3(-0.4f, 0.9f, 0f).normalized, 0.34f, -1.2f, 1.2f, (p) => scar);
            }, fur, 0.02f);
            m.head.localPosition = new Vector3(0f, 0.36f, 0.95f);
            // hinge is both the jaw transform's position and its pivot, because a transform
            // rotates about its own origin.
            Vector3 hinge = new Vector3(0f, -0.07f, 0.14f);
            // The upper tooth positions come in mirrored x pairs. The last pair is at x=±0.015,
            // near the centre line.
            Vector3[] upT = new[] { new Vector3(0.045f, 0.47f, 0.1f), new Vector3(-0.045f, 0.47f, 0.1f), new Vector3(0.07f, 0.36f, 0.05f), new Vector3(-0.07f, 0.36f, 0.05f), new Vector3(0.075f, 0.27f, 0.04f), new Vector3(-0.075f, 0.27f, 0.04f), new Vector3(0.015f, 0.55f, 0.035f), new Vector3(-0.015f, 0.55f, 0.035f) };
            Vector3[] loT = new[] { new Vector3(0.06f, 0.42f, 0.07f), new Vector3(-0.06f, 0.42f, 0.07f), new Vector3(0.07f, 0.32f, 0.035f), new Vector3(-0.07f, 0.32f, 0.035f) };
            Sculpt.Part(m.head, K(d, "cranio"), 0.035f, (g) =>
            {
                g.Ellipsoid(new Vector3(0f, 0f, 0.1f), new Vector3(0.2f, 0.19f, 0.23f), (p) => fur);
                g.Cone(new Vector3(0f, -0.04f, 0.3f), new Vector3(0f, -0.1f, 1f), 0.21f, 0.62f, 0.32f, (p) => light);
                g.Ellipsoid(new Vector3(0f, -0.012f, 0.61f), new Vector3(0.032f, 0.03f, 0.025f), (p) => bone);
                g.Ellipsoid(new Vector3(0f, -0.012f, 0.635f), Vector3.one * 0.01f, (p) => C("17101a"));
                g.Ellipsoid(new Vector3(-0.028f, -0.02f, 0.585f), Vector3.one * 0.005f, (p) => dark);
                g.Ellipsoid(new Vector3(0.028f, -0.02f, 0.585f), Vector3.one * 0.005f, (p) => dark);
                // Each upper tooth is pushed 0.03 outward by the sign of its x, raised 0.04 and
                // moved 0.08 forward. A tooth exactly at x=0 would get no sideways push.
                foreach (var v in upT) g.Ellipsoid(v + new Vector3(v.x > 0f ? 0.03f : v.x < 0f ? -0.03f : 0f, 0.04f, 0.08f), Vector3.one * 0.0225f, (p) => shade);
                // Lower teeth are used at their listed positions and are a little smaller (0.02
                // against 0.0225).
                foreach (var v in loT) g.Ellipsoid(v, Vector3.one * 0.02f, (p) => shade);
            }, fur, 0.02f);
            Sculpt.Part(P(m.head, hinge, "Jaw"), K(d, "mandibula"), 0.035f, (g) =>
            {
                // The jaw is sculpted at the hinge transform's origin, so opening the jaw turns
                // this capsule about the hinge.
                g.Capsule(Vector3.zero, -0.48f, 0.042f, 0.1f, 0.5f, (p) => light);
            }, light, 0.02f);
            foreach (float s in new[] { -1f, 1f })
            {
                // The eyes take d.fx and are rotated y s*12 and z s*-18, which mirrors the angle
                // on each side.
                B(m.head, new Vector3(s * 0.11f, 0.13f, 0.255f), new Vector3(0.075f, 0.026f, 0.03f), d.fx).transform.localRotation = Quaternion.Euler(0f, s * 12f, s * -18f);
                B(m.head, new Vector3(s * 0.105f, 0.13f, 0.272f), new Vector3(0.012f, 0.026f, 0.012f), C("120a0a"), softColor: false);
            }
            m.armL.localPosition = new Vector3(-0.22f, -0.21f, 0.5f); m.armR.localPosition = new Vector3(0.22f, -0.21f, 0.5f);
            m.legL.localPosition = new Vector3(-0.2f, 0f, -0.5f); m.legR.localPosition = new Vector3(0.2f, 0f, -0.5f);
            // fk and hk are each used twice, once as the upper segment end of one leg pair and
            // once as the lower segment of the other. Front legs drop 0.42 then 0.66, and hind
            // legs drop 0.66 then 0.42. Both feet therefore end 1.08 below their hip.
            Vector3 fk = new Vector3(0f, -0.42f, 0.03f), hk = new Vector3(0f, -0.66f, -0.14f);
            foreach (var x in new[] { m.armL, m.armR })
            {
                Sculpt.Part(x, K(d, "pataF1"), 0.04f, (g) =>
                {
                    // Sin(t*3)*0.04 bows the upper front leg sideways along its length.
                    g.Limb(Vector3.zero, fk, (t) => 0.09f, (t) => Mathf.Sin(t * 3f) * 0.04f, (p, t) => fur, 1f);
                }, fur, 0.02f);
                // The knee transform sits exactly at the upper segment's end, so the lower segment
                // starts where the upper one stops and can turn there.
                var knee = P(x, fk, "Knee");
                Sculpt.Part(knee, K(d, "pataF2"), 0.04f, (g) =>
                {
                    g.Limb(Vector3.zero, hk, (t) => 0.06f, (t) => 0f, (p, t) => light, 0.85f);
                    // The claw cone starts at hk, the lower segment's end, and points down.
                    g.Cone(hk, new Vector3(0f, -1f, 0.05f), 0.058f, 0.16f, 0.032f, (p) => C("d9d6d0"));
                }, light, 0.02f);
            }
            foreach (var x in new[] { m.legL, m.legR })
            {
                Sculpt.Part(x, K(d, "pataT1"), 0.04f, (g) =>
                {
                    g.Limb(Vector3.zero, hk, (t) => 0.12f, (t) => Mathf.Sin(t * 3f) * 0.05f, (p, t) => fur, 1f);
                }, fur, 0.02f);
                var knee = P(x, hk, "Knee");
                Sculpt.Part(knee, K(d, "pataT2"), 0.04f, (g) =>
                {
                    g.Limb(Vector3.zero, fk, (t) => 0.08f, (t) => 0f, (p, t) => light, 0.85f);
                    g.Ellipsoid(new Vector3(0f, -0.36f, 0.03f), new Vector3(0.09f, 0.06f, 0.12f), (p) => light);
                    // The hind claw sits at fk because that is where the hind leg's lower segment
                    // ends.
                    g.Cone(fk, new Vector3(0f, -1f, 0.02f), 0.054f, 0.16f, 0.03f, (p) => C("d9d6d0"));
                }, light, 0.02f);
            }
            m.tail = P(m.torso, new Vector3(0f, 0.22f, -0.85f), "Tail");
            // tmid equals the first tail segment's end vector, so the tip transform is parented
            // exactly at that end.
            Vector3 tmid = new Vector3(0f, -0.12f, -0.35f);
            Sculpt.Part(m.tail, K(d, "caudaA"), 0.045f, (g) =>
                g.Limb(Vector3.zero, new Vector3(0f, -0.12f, -0.35f), (t) => 0.15f, (t) => 0f, (p, t) => fur, 1f), fur, 0.02f);
            // The tip is a child of the first tail transform, so it follows any turn of the base
            // segment and can also turn on its own.
            Sculpt.Part(P(m.tail, tmid, "TailTip"), K(d, "caudaB"), 0.045f, (g) =>
            {
                g.Limb(Vector3.zero, new Vector3(0f, -0.18f, -0.35f), (t) => 0.12f, (t) => 0f, (p, t) => fur, 1f);
                g.Cone(new Vector3(0f, -0.18f, -0.33f), new Vector3(0f, -1f, 0.3f), 0.09f, 0.18f, 0.05f, (p) => light);
            }, fur, 0.02f);
            return m;
        }
        /// <summary>
        /// Builds the boar: a short torso with a band and a belly patch, a head with snout, nostril
        /// and mirrored tusks, two eyes, four straight legs and a small tail.
        /// </summary>
        static CharacterModel BoarS(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.9f);
            // mud darkens the hide by 0.35 and moves it 60% toward a fixed tone, which keeps the
            // belly patch related to d.color.
            Color hide = d.color, dark = d.color2, mud = Color.Lerp(Sculpt.Dk(hide, 0.35f), C("3e3630"), 0.6f), snout = C("c88a7a"), tusk = C("f0ead8"), scar = C("c49a86");
            Sculpt.Part(m.torso, K(d, "corpo"), 0.05f, (g) =>
            {
                g.Capsule(Vector3.zero, 0.42f, 0.44f, 0.35f, 0.4f, (p) => hide);
                g.Rib(new Vector3(0f, -0.01f, 0f), new Vector3(0f, -1f, 0.1f), 0.37f, -1.3f, 1.3f, (p) => scar);
                g.Ellipsoid(new Vector3(0f, -0.31f, 0.1f), new Vector3(0.36f, 0.16f, 0.3f), (p) => mud);
            }, hide, 0.02f);
            m.head.localPosition = new Vector3(0f, 0.08f, 0.8f);
            Sculpt.Part(m.head, K(d, "cabeca"), 0.04f, (g) =>
            {
                g.Ellipsoid(new Vector3(0f, 0f, 0.1f), new Vector3(0.19f, 0.17f, 0.26f), (p) => hide);
                g.Cone(new Vector3(0f, -0.02f, 0.3f), new Vector3(0f, -0.1f, 1f), 0.18f, 0.3f, 0.16f, (p) => snout);
                g.Ellipsoid(new Vector3(0f, -0.035f, 0.455f), new Vector3(0.015f, 0.03f, 0.01f), (p) => C("3a2626"));
                // Each tusk starts beside the snout at x=±0.13 and points outward along s*0.15, so
                // the pair splays apart.
                foreach (float s in new[] { -1f, 1f })
                    g.Cone(new Vector3(s * 0.13f, -0.035f, 0.425f), new Vector3(s * 0.15f, 0.05f, 1f), 0.042f, 0.5f, 0.01f, (p) => tusk);
            }, hide, 0.02f);
            foreach (float s in new[] { -1f, 1f })
            {
                // The eye tilt s*-16 degrees about z mirrors the two eyes.
                B(m.head, new Vector3(s * 0.16f, 0.065f, 0.385f), new Vector3(0.055f, 0.03f, 0.02f), C("ff3a22")).transform.localRotation = Quaternion.Euler(0f, 0f, s * -16f);
            }
            m.armL.localPosition = new Vector3(-0.3f, -0.24f, 0.45f); m.armR.localPosition = new Vector3(0.3f, -0.24f, 0.45f);
            m.legL.localPosition = new Vector3(-0.3f, 0f, -0.45f); m.legR.localPosition = new Vector3(0.3f, 0f, -0.45f);
            foreach (var x in new[] { m.armL, m.armR })
            {
                Sculpt.Part(x, K(d, "pataF"), 0.04f, (g) =>
                {
                    g.Limb(new Vector3(0f, 0.02f, 0.03f), new Vector3(0f, -0.38f, 0.08f), (t) => 0.075f, (t) => 0f, (p, t) => hide, 0.9f);
                }, hide, 0.02f);
            }
            foreach (var x in new[] { m.legL, m.legR })
            {
                Sculpt.Part(x, K(d, "pataT"), 0.04f, (g) =>
                {
                    g.Limb(new Vector3(0f, 0.02f, 0.03f), new Vector3(0f, -0.48f, -0.05f), (t) => 0.075f, (t) => 0f, (p, t) => hide, 0.9f);
                }, hide, 0.02f);
            }
            m.tail = P(m.torso, new Vector3(0f, 0.12f, -0.76f), "Tail");
            // The tail rises as it goes back: the offset t*0.15 adds 0.15 at its end, on top of
            // the 0.1 rise in the end point.
            Sculpt.Part(m.tail, K(d, "cauda"), 0.03f, (g) =>
                g.Limb(Vector3.zero, new Vector3(0f, 0.1f, -0.2f), (t) => 0.055f, (t) => t * 0.15f, (p, t) => hide, 1f), hide, 0.02f);
            return m;
        }
        /// <summary>
        /// Builds a rig with no walking body, either a mushroom or a blob chosen by the mushroom
        /// flag. Both variants hang everything on the torso, add eyes, and set the head position at
        /// the end.
        /// </summary>
        static CharacterModel BlobS(Transform root, MonsterDef d, bool mushroom)
        {
            // m.blob is set before either branch, so both variants carry it.
            var m = Skeleton(root, 0f); m.blob = true;
            if (mushroom)
            {
                Color cap = d.color, stem = d.color2;
                Sculpt.Part(m.torso, K(d, "cogumelo"), 0.045f, (g) =>
                {
                    // The stem rises 0.85 from the torso origin. Its radius thins from 0.34 to
                    // 0.26 and ripples by ±0.03 through Sin(t*3).
                    g.Limb(Vector3.zero, new Vector3(0f, 0.85f, 0f), (t) => Mathf.Lerp(0.34f, 0.26f, t) + Mathf.Sin(t * 3f) * 0.03f, (t) => Vector3.zero, (p, t) => Col(stem * 1f), 1f);
                    // Below y 0.93 the cap's underside uses a darkened stem colour. Atan2 times 6
                    // wraps through about 37.7 units around the circle, and the fraction test
                    // under 0.3 darkens part of each unit to 0.85, making radial gills. Above
                    // 0.93, noise over 0.66 gives white spots, and other points scale the cap
                    // colour from 0.85 to 1.1 as y climbs from 0.9 to 1.35.
                    g.Ellipsoid(new Vector3(0f, 1f, 0f), new Vector3(0.74f, 0.38f, 0.74f),
                        (p) => p.y < 0.93f ? Col(Sculpt.Dk(stem, 0.15f) * (Mathf.Repeat(Mathf.Atan2(p.z, p.x) * 6f, 1f) < 0.3f ? 0.85f : 1f)) :
                        (Sculpt.N(p, 3.4f) > 0.66f ? Col(Color.white) : Col(cap * Mathf.Lerp(0.85f, 1.1f, Mathf.InverseLerp(0.9f, 1.35f, p.y)))));
                    // This removes points between y 0.7 and 0.86 that lie more than 0.36 from the
                    // stem axis. It hollows the space under the cap rim but keeps the stem.
                    g.Erase((p) => (p.y < 0.86f && p.x * p.x + p.z * p.z > 0.36f * 0.36f && p.y > 0.7f));
                }, cap, 0.02f);
                // The eyes sit on the torso and are placed for the mushroom shape. moving is off
                // for both variants.
                Eyes(m.torso, 0.55f, 0.33f, 0.13f, 0.12f, Color.black, moving: false);
            }
            else {
                Color c = d.color, core = d.color2;
                Sculpt.Part(m.torso, K(d, "gosma"), 0.045f, (g) =>
                {
                    // Fill covers a box of ±0.56 in x and z and y from 0.02 to 1. The lambda
                    // returns null for points outside the shape and a colour for points inside.
                    g.Fill(new Vector3(-0.7f * 0.8f, 0.02f, -0.7f * 0.8f), new Vector3(0.7f * 0.8f, 1f, 0.7f * 0.8f), (p) =>
                    {
                        // bb is the body radius at height y. Below 0.38 it follows a half ellipse:
                        // y=0 gives 0, y=0.19 gives sqrt(0.75)*0.53 ≈ 0.46, and y=0.38 gives the
                        // full 0.53. Above 0.38 it shrinks toward 0.04 with exponent 1.4, reaching
                        // 0.04 at y=0.93.
                        float bb = p.y < 0.38f ? Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((p.y - 0.38f) / 0.38f, 2f))) * (0.53f) : Mathf.Lerp(0.53f, 0.04f, Mathf.Pow((p.y - 0.38f) / 0.55f, 1.4f));
                        // Everything above 0.93 is cut off, so the shape ends at a radius of 0.04
                        // and not at a point.
                        if (p.y > 0.93f) return null;
                        if (new Vector2(p.x, p.z).magnitude > bb) return null;
                        // ty goes from 0 at y=0.1 to 1 at y=0.85 and is clamped outside that
                        // range.
                        float ty = Mathf.InverseLerp(0.1f, 0.85f, p.y);
                        // top is brightest; underside darkens
                        Color z = Color.Lerp(Sculpt.Dk(core, 0.05f), Sculpt.Lt(c, 0.2f), ty);
                        // Blending 55% back toward c damps the gradient, so the body stays close
                        // to the def colour.
                        z = Color.Lerp(z, c, 0.55f);
                        if (new Vector2(p.x, p.z).magnitude > bb - 0.06f) z = Sculpt.Lt(z, 0.12f); // rim glow
                        // A highlight band at the rim on one upper front side (x<-0.1, z>0.15, y
                        // 0.45 to 0.7) is lightened a further 0.55.
                        if (p.x < -0.1f && p.z > 0.15f && p.y > 0.45f && p.y < 0.7f && (new Vector2(p.x, p.z).magnitude > bb - 0.05f)) z = Sculpt.Lt(z, 0.55f);
                        return Col(z);
                    });
                }, c, 0.04f);
                Eyes(m.torso, 0.5f, 0.51f, 0.2f, 0.15f, Color.black, moving: false);
                // Only defs whose name starts with this prefix get the extra top and cheek pieces.
                // Other blobs are left plain.
                if (d.name.StartsWith("Tota"))
                {
                    // sprout and cheeks
                    B(m.torso, new Vector3(0f, 0.95f, 0f), new Vector3(0.07f, 0.22f, 0.07f), C("5bbf3e"), softColor: false);
                    // These pieces are fixed colours with softColor off, so they do not follow the
                    // def colours.
                    B(m.torso, new Vector3(0.12f, 1.08f, 0f), new Vector3(0.3f, 0.05f, 0.16f), C("6fd65a"), softColor: false).transform.localRotation = Quaternion.Euler(0, 0, 22);
                    B(m.torso, new Vector3(-0.09f, 1.03f, 0.02f), new Vector3(0.2f, 0.05f, 0.12f), C("8ae86a"), softColor: false).transform.localRotation = Quaternion.Euler(0, 25, -18);
                    B(m.torso, new Vector3(0.22f, 0.42f, 0.47f), new Vector3(0.12f, 0.08f, 0.04f), C("ff9ab8"), softColor: false);
                    B(m.torso, new Vector3(-0.22f, 0.42f, 0.47f), new Vector3(0.12f, 0.08f, 0.04f), C("ff9ab8"), softColor: false);
                }
            }
            // This runs for both variants, placing the head 0.6 up on the torso.
            m.head.localPosition = new Vector3(0f, 0.6f, 0f);
            return m;
        }
        /// <summary>
        /// Builds the goblin on its own transform hierarchy instead of Skeleton. It sets hips
        /// height, limbs, hands, head, weapon sockets and an equip root, sculpts a body, and hangs
        /// either a staff or a blade under the right-hand socket.
        /// </summary>
        static CharacterModel GoblinS(Transform root, MonsterDef d)
        {
            // hipsY matches the 0.8 hips height set just below.
            var m = new CharacterModel { hipsY = 0.8f };
            m.root = P(root, Vector3.zero, "Model"); m.hips = P(m.root, new Vector3(0, 0.8f, 0), "Hips");
            m.legL = P(m.hips, new Vector3(-0.14f, 0, 0), "LegL"); m.legR = P(m.hips, new Vector3(0.14f, 0, 0), "LegR");
            m.torso = P(m.hips, new Vector3(0, 0.02f, 0), "Torso"); m.armL = P(m.torso, new Vector3(-0.33f, 0.5f, 0.02f), "ArmL"); m.armR = P(m.torso, new Vector3(0.33f, 0.5f, 0.02f), "ArmR");
            // Each hand is placed where the arm limb sculpt ends, (0,-0.6,0.04), so held items sit
            // at the arm's tip.
            m.handL = P(m.armL, new Vector3(0, -0.6f, 0.04f), "HandL"); m.handR = P(m.armR, new Vector3(0, -0.6f, 0.04f), "HandR");
            m.head = P(m.torso, new Vector3(0, 0.58f, 0.06f), "Head");
            // Both sockets are children of the hands, so anything built under them follows the
            // hands.
            m.weaponSocket = P(m.handR, Vector3.zero, "WeaponSocket");
            m.weaponSocketL = P(m.handL, Vector3.zero, "WeaponSocketL");
            m.equipRoot = P(m.root, Vector3.zero, "Equip");
            Color skin = d.color, cloth = d.color2, leather = C("5a3f2a");
            // The shaman variant depends only on the def name containing this text. It widens the
            // torso, adds a lower cone and swaps the blade for a staff.
            bool shaman = d.name.Contains("Xamã");
            Sculpt.Part(m.torso, K(d, "tronco"), 0.035f, (g) =>
            {
                // Each shaman size grows in the same direction: 0.45 against 0.36, 0.3 against
                // 0.25, and 0.26 against 0.2.
                g.Capsule(Vector3.zero, (shaman ? 0.45f : 0.36f), (shaman ? 0.3f : 0.25f), (shaman ? 0.26f : 0.2f), 0.4f, (p) => cloth);
                if (shaman) g.Cone(new Vector3(0f, -0.22f, 0.12f), new Vector3(0f, -1f, 0.15f), 0.2f, 0.1f, 0.05f, (p) => leather);
            }, skin, 0.02f);
            Sculpt.Part(m.head, K(d, "cabeca"), 0.03f, (g) =>
            {
                g.Ellipsoid(new Vector3(0f, 0f, 0.02f), new Vector3(0.1f, 0.11f, 0.09f), (p) => skin);
                g.Cone(new Vector3(0f, -0.02f, 0.12f), new Vector3(0f, -0.2f, 1f), 0.05f, 0.18f, 0.02f, (p) => skin);
            }, skin, 0.02f);
            foreach (float s in new[] { -1f, 1f }) B(m.head, new Vector3(s * 0.09f, 0.29f, 0.195f), new Vector3(0.035f, 0.025f, 0.015f), d.fx);
            foreach (var x in new[] { m.armL, m.armR })
            {
                Sculpt.Part(x, K(d, "braco"), 0.035f, (g) =>
                    g.Limb(Vector3.zero, new Vector3(0f, -0.6f, 0.04f), (t) => 0.04f, (t) => 0f, (p, t) => skin, 0.9f), skin, 0.02f);
            }
            foreach (var x in new[] { m.legL, m.legR })
            {
                // The leg drops 0.8, the hips height, so the feet reach the model root's level.
                Sculpt.Part(x, K(d, "perna"), 0.035f, (g) =>
                    g.Limb(Vector3.zero, new Vector3(0f, -0.8f, 0.03f), (t) => 0.045f, (t) => 0f, (p, t) => skin, 0.9f), skin, 0.02f);
            }
            if (shaman)
            {
                // The staff shaft is 1.2 long, centred 0.3 out from the socket. The head pieces at
                // 0.92 and 1 sit near its far end, and the inner piece takes d.fx.
                B(m.weaponSocket, new Vector3(0f, 0f, 0.3f), new Vector3(0.05f, 0.05f, 1.2f), C("5a3424"), softColor: false);
                B(m.weaponSocket, new Vector3(0f, 0f, 0.92f), new Vector3(0.14f, 0.14f, 0.14f), C("ffa02a"), softColor: false);
                B(m.weaponSocket, new Vector3(0f, 0f, 1f), new Vector3(0.07f, 0.07f, 0.07f), d.fx);
            }
            else
            {
                // The blade variant stacks grip, guard and two blade pieces along socket z, each
                // with a fixed colour.
                B(m.weaponSocket, new Vector3(0f, 0f, 0.08f), new Vector3(0.05f, 0.05f, 0.22f), C("4a2a16"), softColor: false);
                B(m.weaponSocket, new Vector3(0f, 0f, 0.21f), new Vector3(0.16f, 0.04f, 0.04f), C("5a5048"), softColor: false);
                B(m.weaponSocket, new Vector3(0f, 0.02f, 0.5f), new Vector3(0.03f, 0.13f, 0.55f), C("a9abaf"), softColor: false);
                B(m.weaponSocket, new Vector3(0f, -0.04f, 0.55f), new Vector3(0.032f, 0.05f, 0.4f), C("565960"), softColor: false);
            }
            return m;
        }
        /// <summary>
        /// Builds the spider: abdomen and cephalothorax ellipsoids with a band, a head with two
        /// fangs and eight eyes, and one part for all legs on each side.
        /// </summary>
        static CharacterModel SpiderS(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.55f);
            // Sculpt.Light is a static flag. It is saved, set to the opposite of Sculpt.Detailed
            // for these sculpts, and restored in finally, so an exception cannot leave it changed
            // for later models.
            bool saveL = Sculpt.Light; Sculpt.Light = !Sculpt.Detailed;
            try
            {
            Color body = d.color, dark = Sculpt.Dk(d.color, 0.45f), mark = d.color2;
            float S, V;
            Color.RGBToHSV(d.color, out _, out S, out V);
            // Dark bodies (HSV value under 0.4) get a fixed eye colour, and brighter ones use
            // d.fx.
            var eyeC = V < 0.4f ? C("ff3424") : d.fx;
            Sculpt.Part(m.torso, K(d, "aranha_corpo"), 0.035f, (g) =>
            {
                g.Ellipsoid(new Vector3(0f, 0.02f, -0.55f), new Vector3(0.55f, 0.24f, 0.7f), (p) => body);
                g.Ellipsoid(new Vector3(0f, 0.05f, 0.42f), new Vector3(0.38f, 0.2f, 0.38f), (p) => body);
                g.Rib(new Vector3(0f, 0.04f, -0.3f), new Vector3(0, 1, 0), 0.33f, 0f, Mathf.PI, (p) => dark);
            }, body, 0.02f);
            m.head.localPosition = new Vector3(0f, 0.12f, 0.46f);
            Color fang = C("1a1214");
            Sculpt.Part(m.head, K(d, "aranha_boca"), 0.03f, (g) =>
            {
                g.Ellipsoid(new Vector3(0f, -0.04f, 0.02f), new Vector3(0.18f, 0.19f, 0.16f), (p) => dark);
                g.Ellipsoid(new Vector3(0f, 0.04f, -0.02f), new Vector3(0.15f, 0.18f, 0.16f), (p) => body);
                // The fangs start at x=±0.06 and point toward the opposite side (direction x
                // ∓0.08), so they angle inward.
                g.Cone(new Vector3(0.06f, -0.06f, 0.16f), new Vector3(-0.08f, -0.22f, 0.95f), 0.05f, 0.4f, 0.02f, (p) => fang);
                g.Cone(new Vector3(-0.06f, -0.06f, 0.16f), new Vector3(0.08f, -0.22f, 0.95f), 0.05f, 0.4f, 0.02f, (p) => fang);
            }, dark, 0.02f);
            // Four eyes per side, mirrored by s, give eight eyes that shrink from 0.07 to 0.032 as
            // they move outward and back.
            foreach (float s in new[] { -1f, 1f })
            {
                B(m.head, new Vector3(s * 0.055f, 0.06f, 0.05f), Vector3.one * 0.07f, eyeC);
                B(m.head, new Vector3(s * 0.05f, 0.12f, 0.01f), Vector3.one * 0.045f, eyeC);
                B(m.head, new Vector3(s * 0.13f, 0.08f, 0f), Vector3.one * 0.038f, eyeC);
                B(m.head, new Vector3(s * 0.17f, 0.04f, -0.06f), Vector3.one * 0.032f, eyeC);
            }
            foreach (var x in new[] { m.legL, m.legR })
            {
                // s is -1 for the left leg transform and +1 for the right. It mirrors the leg
                // coordinates and picks the key string.
                float s = x == m.legL ? -1f : 1f;
                Sculpt.Part(x, K(d, s < 0f ? "aranha_patasE" : "aranha_patasD"), 0.03f, (g) =>
                {
                    // The upper segment ends at (s*1.3,-0.35,0.5), the same point where the lower
                    // segment starts, so the two join. Sin(t*4)*0.06*s bends it outward on both
                    // sides.
                    g.Limb(new Vector3(s * 0.1f, -0.02f, 0f), new Vector3(s * 1.3f, -0.35f, 0.5f), (t) => 0.085f * (1f - 0.1f * Mathf.Sin(t * 3f)), (t) => Mathf.Sin(t * 4f) * 0.06f * s, (p, t) => body, 1f);
                    g.Limb(new Vector3(s * 1.3f, -0.35f, 0.5f), new Vector3(s * 2.5f, -1.6f, 0f), (t) => 0.05f, (t) => 0f, (p, t) => dark, 0.6f);
                    // The foot cone starts at x=s*2.3, just short of the lower segment's end at
                    // 2.5, and points mostly down.
                    g.Cone(new Vector3(s * 2.3f, -1.55f, 0.06f), new Vector3(s * 0.3f, -1f, 0.1f), 0.065f, 0.1f, 0.01f, (p) => dark);
                }, body, 0.02f);
            }
            } finally { Sculpt.Light = saveL; }
            return m;
        }
        /// <summary>
        /// Builds a floating spirit: a spinning core, two eyes, two spinning rings of shard limbs,
        /// and an IceWisp attached to the torso.
        /// </summary>
        static CharacterModel WispSpirit(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.05f);
            // floatBob is the only hover setting assigned here.
            m.floatBob = 0.24f;
            Color ice = d.color, frost = d.color2;
            var core = P(m.torso, new Vector3(0f, 0.05f, 0f), "Core");
            // The core is tilted 45 degrees on x and y before its two nested pieces are added. The
            // Spinner with speed (0,70,25) then turns it.
            core.localRotation = Quaternion.Euler(45f, 45f, 0f);
            B(core, Vector3.zero, Vector3.one * 0.32f, Sculpt.Lt(ice, 0.25f));
            B(core, Vector3.zero, Vector3.one * 0.19f, Color.white);
            core.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 70f, 25f);
            m.head.localPosition = new Vector3(0f, 0.16f, 0.3f);
            foreach (float s in new[] { -1f, 1f })
                B(m.head, new Vector3(s * 0.11f, 0f, 0f), new Vector3(0.075f, 0.12f, 0.03f), Color.white).transform.localRotation = Quaternion.Euler(0f, 0f, s * -18f);
            // As in SpiderS, the static Sculpt.Light flag is saved, set, and restored in finally,
            // so it is only changed for the shard sculpts.
            bool saveL = Sculpt.Light; Sculpt.Light = !Sculpt.Detailed;
            try
            {
                var sh = P(m.torso, new Vector3(0f, 0.05f, 0f), "Shards");
                Sculpt.Part(sh, K(d, "wisp_coroa"), 0.03f, (g) =>
                {
                    // The six directions are normalized, so each shard's rotation depends only on
                    // direction and not on length.
                    Vector3[] dix = { new Vector3(0.32f, 0f, 0.2f).normalized, new Vector3(-0.3f, 0.05f, 0.22f).normalized, new Vector3(0.1f, -0.1f, -0.3f).normalized, new Vector3(-0.2f, 0.02f, -0.3f).normalized, new Vector3(0f, 0.3f, 0.1f).normalized, new Vector3(0.1f, -0.25f, 0.15f).normalized };
                    foreach (var r in dix)
                    {
                        // FromToRotation maps up onto r, so rotating (0,-0.55,0) points each shard
                        // 0.55 along -r from the centre.
                        var y = Quaternion.FromToRotation(Vector3.up, r);
                        // The shard's radius function returns t itself. Points below sculpt y 0
                        // take ice and points above take frost.
                        g.Limb(Vector3.zero, y * new Vector3(0f, -0.55f, 0f), (t) => t, (t) => 0f, (p, t) => (p.y < 0f ? ice : frost), 0.9f);
                    }
                }, ice, 0.02f);
                // The first ring spins at -55 about y and the second at +80, so the two rings turn
                // in opposite directions at different rates.
                sh.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, -55f, 0f);
                // The second ring sits 0.35 lower and is tilted 18 degrees on x and 10 on z, so
                // its plane differs from the first ring's.
                var sh2 = P(m.torso, new Vector3(0f, -0.35f, 0f), "Shards2");
                sh2.localRotation = Quaternion.Euler(18f, 0f, 10f);
                Sculpt.Part(sh2, K(d, "wisp_coroa2"), 0.03f, (g) =>
                {
                    // Four shorter shards (0.26 against 0.55) make the lower ring.
                    Vector3[] dix = { new Vector3(0.1f, 0f, 0.1f).normalized, new Vector3(-0.09f, 0.05f, 0.12f).normalized, new Vector3(0f, -0.06f, -0.11f).normalized, new Vector3(0.05f, -0.02f, -0.12f).normalized };
                    foreach (var r in dix)
                    {
                        var y = Quaternion.FromToRotation(Vector3.up, r);
                        g.Limb(Vector3.zero, y * new Vector3(0f, -0.26f, 0f), (t) => t, (t) => 0f, (p, t) => ice, 0.9f);
                    }
                }, ice, 0.02f);
                sh2.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 80f, 0f);
            }
            finally { Sculpt.Light = saveL; }
            // The IceWisp receives the torso and all three def colours.
            IceWisp.Attach(m.torso, ice, frost, d.fx);
            return m;
        }

        /// <summary>
        /// Returns false for a null def. Otherwise it is true when look is at least SummonLook0 and
        /// below 48.
        /// </summary>
        static bool IsSummonLook(MonsterDef d) { return d != null && d.look >= SummonLook0 && d.look < 48; }
    }
}
