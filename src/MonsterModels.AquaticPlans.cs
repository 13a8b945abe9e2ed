/*
 * Builds procedural, box-based 3D models for the water and swamp monsters. Each builder takes a
 * root Transform and a MonsterDef, gets a CharacterModel rig from Skeleton (or from Blob, for
 * Dew), then sometimes moves the rig's head, arm and leg pivots. It then hangs Box parts off those
 * pivots at local offsets and returns the same model. Colours come from d.color, d.color2 and
 * d.fx, or from Color.Lerp blends of them toward black or white, so one builder can serve
 * differently tinted defs. Parts are positioned relative to their parent pivot, so moving a pivot
 * carries all of its boxes with it.
 */
using UnityEngine;

namespace SelvaNex
{
    // ==========================================================
    // Per-monster body plans, each built on the shared Skeleton
    // and returned as a CharacterModel.
    // ==========================================================
    public static partial class MonsterModels
    {
        // ----- 13 Evolve Plants ------------------------------------------------
        static CharacterModel Plant(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.25f);
            // Shared dark shade, 20% toward black, used for the vine ribs and for every other
            // trunk slat below. Each slat i sits at y = 0.15 + 0.3i and leans back by 0.04i, and
            // its width shrinks by 0.02 per step. Slat 0 is 0.30 wide at y 0.15, and slat 3 is
            // 0.24 wide at y 1.05. Each slat is 0.32 tall on a 0.3 step, so neighbours overlap by
            // 0.02 and leave no gaps.
            Color rim = Color.Lerp(d.color, Color.black, 0.2f);
            // Huge splayed petals hanging off the hips
            for (int i = 0; i < 5; i++)
            {
                // Five petals are spaced 72° apart on a 0.45 radius ring. For i = 1, a ≈ 1.257
                // rad, which puts the petal at about (0.139, -0.18, 0.428).
                float a = i / 5f * Mathf.PI * 2f;
                var p = Box(m.hips, new Vector3(Mathf.Cos(a) * 0.45f, -0.18f, Mathf.Sin(a) * 0.45f),
                    new Vector3(0.5f, 0.12f, 0.14f), Hex(""));
                // The yaw is the negative of the angle because a positive Y rotation in Unity
                // turns +X toward -Z. Using -a turns the petal's long X axis to (cos a, 0, sin a),
                // so each petal points straight out from the hips. For i = 1 that is -72°.
                p.transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
            }
            // Bark torso: tapered trunk of slats
            for (int i = 0; i < 4; i++)
                Box(m.torso, new Vector3(0f, 0.15f + i * 0.3f, i * 0.04f),
                    new Vector3(0.30f - i * 0.02f, 0.32f, 0.30f - i * 0.02f), i % 2 == 0 ? rim : d.color);
            // Big snapdragon head
            m.head.localPosition = new Vector3(0f, 1.45f, 0.25f);
            // The head pivot is moved first, so all jaw, teeth and sepal boxes below are placed
            // relative to the raised, forward head.
            var head = m.head;
            Box(head, new Vector3(0f, 0.18f, 0.1f), new Vector3(0.9f, 0.3f, 0.8f), d.color); // upper jaw
            Box(head, new Vector3(0f, -0.14f, 0.1f), new Vector3(0.85f, 0.22f, 0.75f), d.color); // lower jaw
            // The slit sits between the two jaws (upper at y 0.18, lower at -0.14), slightly
            // forward, to read as the open mouth.
            Box(head, new Vector3(0f, 0.02f, 0.12f), new Vector3(0.8f, 0.12f, 0.7f), Hex("")); // mouth slit
            Box(head, new Vector3(0f, 0.33f, 0.1f), new Vector3(0.7f, 0.06f, 0.6f), d.color2); // stamen
            for (int i = 0; i < 6; i++)
            {      // teeth
                // Six teeth run from x = -0.33 to 0.32 in 0.13 steps.
                float x = -0.33f + i * 0.13f;
                Box(head, new Vector3(x, 0.07f, 0.47f), new Vector3(0.05f, 0.1f, 0.05f), Hex("f2ead0"));
                // Lower teeth shift 0.06 sideways, about half the spacing, so they sit between the
                // upper ones, and 0.02 back.
                Box(head, new Vector3(x + 0.06f, -0.04f, 0.45f), new Vector3(0.05f, 0.09f, 0.05f), Hex("f2ead0"));
            }
            // The sepals sit at ±0.46, just past the upper jaw's half-width of 0.45, so they show
            // as flat panels on the outside of the head.
            foreach (float s in new[] { -1f, 1f }) // side sepals
                Box(head, new Vector3(s * 0.46f, 0.02f, 0.1f), new Vector3(0.05f, 0.3f, 0.7f), d.color2);

            // Vine arms
            m.armL.localPosition = new Vector3(-0.2f, 0.6f, 0f);
            m.armR.localPosition = new Vector3(0.2f, 0.6f, 0f);
            // The arm pivots sit close to the trunk at ±0.2, and the leaf boxes below push outward
            // from them.
            foreach (var arm in new[] { m.armL, m.armR })
            {
                // s is -1 for the left pivot and +1 for the right, so one body mirrors every
                // offset and tilt across the X axis.
                float s = arm == m.armL ? -1f : 1f;
                var v = Box(arm, new Vector3(s * 0.45f, 0.05f, 0f), new Vector3(0.8f, 0.06f, 0.4f), d.color);
                // Each leaf tilts 20° about Z, mirrored by s. The thin rim-coloured rib on the
                // next line is left untilted and set 0.04 higher.
                v.transform.localRotation = Quaternion.Euler(0f, 0f, s * 20f);
                Box(arm, new Vector3(s * 0.45f, 0.09f, 0f), new Vector3(0.6f, 0.02f, 0.06f), rim);
            }
            return m;
        }

        // ----- 14 Crystal Crab -------------------------------------------------
        static CharacterModel Crab(Transform root, MonsterDef d)
        {
            // The crab needs no extra head geometry. Everything, eyes and mouth included, hangs
            // off the torso pivot.
            var m = Skeleton(root, 0.5f);
            var t = m.torso;
            Color rim = Color.Lerp(d.color, Color.black, 0.3f);
            Box(t, new Vector3(0f, 0.12f, 0f), new Vector3(1.3f, 0.45f, 0.95f), d.color); // carapace
            // A smaller, 15% lighter plate sits on top of the carapace. Its top reaches y 0.44,
            // and the three spikes at y 0.47 rest on it.
            Box(t, new Vector3(0f, 0.38f, -0.05f), new Vector3(1.0f, 0.12f, 0.7f), Color.Lerp(d.color, Color.white, 0.15f));
            foreach (float x in new[] { -0.32f, 0f, 0.32f })
                Box(t, new Vector3(x, 0.47f, -0.05f), new Vector3(0.14f, 0.08f, 0.14f), rim); // spikes
            // Per side there is a rim stalk, a black eyeball on top, and a small white glowing box
            // 0.06 further forward as its highlight.
            foreach (float s in new[] { -1f, 1f })
            {
                Box(t, new Vector3(s * 0.2f, 0.45f, 0.4f), new Vector3(0.07f, 0.30f, 0.07f), rim); // eyestalks
                Box(t, new Vector3(s * 0.2f, 0.63f, 0.42f), new Vector3(0.13f, 0.13f, 0.13f), Color.black);
                Box(t, new Vector3(s * 0.2f, 0.65f, 0.48f), new Vector3(0.05f, 0.05f, 0.02f), Color.white, glow: true);
            }
            Box(t, new Vector3(0f, 0f, 0.48f), new Vector3(0.5f, 0.1f, 0.04f), rim); // mouth line
            // Pincer claws in front
            m.armL.localPosition = new Vector3(-0.7f, 0.15f, 0.35f);
            m.armR.localPosition = new Vector3(0.7f, 0.15f, 0.35f);
            // The claw pivots are moved out to ±0.7 and forward, then each claw is built outward
            // along +Z: arm at z 0.25, palm at 0.72, and two pincer jaws near 1.0, one above and
            // one below the palm's centre.
            foreach (var arm in new[] { m.armL, m.armR })
            {
                float s = arm == m.armL ? -1f : 1f;
                Box(arm, new Vector3(s * 0.15f, 0f, 0.25f), new Vector3(0.22f, 0.22f, 0.5f), d.color); // arm
                Box(arm, new Vector3(s * 0.15f, 0.06f, 0.72f), new Vector3(0.42f, 0.38f, 0.5f), d.color); // palm
                Box(arm, new Vector3(s * 0.15f, 0.2f, 1.02f), new Vector3(0.18f, 0.12f, 0.3f), d.color2); // upper pincer
                Box(arm, new Vector3(s * 0.15f, -0.08f, 1f), new Vector3(0.16f, 0.1f, 0.26f), d.color2); // lower pincer
            }
            // Splayed side legs
            foreach (var leg in new[] { m.legL, m.legR })
            {
                // Same mirroring as the claws: -1 for legL and +1 for legR.
                float s = leg == m.legL ? -1f : 1f;
                for (int i = 0; i < 3; i++)
                {
                    // There are three legs per side, at z 0.2, -0.1 and -0.4, so they spread from
                    // front to back along the shell.
                    var l = Box(leg, new Vector3(s * 0.6f, -0.2f, 0.2f - i * 0.3f), new Vector3(0.5f, 0.08f, 0.08f), rim);
                    // A -35° roll mirrored by s tips the legs on both sides so they splay out and
                    // away from the body.
                    l.transform.localRotation = Quaternion.Euler(0f, 0f, s * -35f);
                }
            }
            // The head pivot is only placed here and gets no boxes of its own.
            m.head.localPosition = new Vector3(0f, 0.4f, 0.4f);
            return m;
        }

        // ----- 15 Shellback Turtle ---------------------------------------------
        static CharacterModel Turtle(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.7f);
            // A float bob amount is set only on the aquatic and flying builders in this file;
            // Plant and Crab leave it untouched.
            m.floatBob = 0.12f;
            var t = m.torso;
            Color mossCol = d.color;
            // The dark and light shades of the moss colour feed the scutes, the seam and the shell
            // rim.
            Color dark = Color.Lerp(mossCol, Color.black, 0.32f);
            Color hi = Color.Lerp(mossCol, Color.white, 0.18f);
            Color skin = d.color2;
            Box(t, new Vector3(0f, -0.12f, 0f), new Vector3(1.55f, 0.22f, 1.9f), Color.Lerp(skin, Color.white, 0.25f)); // belly
            Box(t, new Vector3(0f, 0.12f, 0f), new Vector3(1.6f, 0.35f, 1.95f), mossCol); // shell bottom
            Box(t, new Vector3(0f, 0.38f, 0f), new Vector3(1.25f, 0.25f, 1.55f), hi); // shell rim
            Box(t, new Vector3(0f, 0.58f, 0f), new Vector3(0.8f, 0.18f, 1.05f), mossCol); // shell top
            // The scutes form a 3×3 grid: x at -0.42, 0, 0.42 and z at -0.5, 0, 0.5. The outer
            // columns drop by 0.1, to y 0.42 against 0.52 in the middle, so the plates follow the
            // shell's slope.
            for (int i = -1; i <= 1; i++)
                for (int j = -1; j <= 1; j++)
                    Box(t, new Vector3(i * 0.42f, 0.52f - Mathf.Abs(i) * 0.1f, j * 0.5f), new Vector3(0.3f, 0.06f, 0.36f), dark); // scutes
            // The seam matches the shell bottom's centre height but is slightly larger (1.66×2.0
            // against 1.6×1.95), so only a thin dark band shows around the edge.
            Box(t, new Vector3(0f, 0.12f, 0f), new Vector3(1.66f, 0.06f, 2.0f), dark); // shell seam
            // Head + beak poking out the front
            m.head.localPosition = new Vector3(0f, 0.1f, 1.05f);
            // Neck first, then a wider head box further forward, then a dark beak line near the
            // tip at z 0.6.
            Box(m.head, new Vector3(0f, 0f, 0.12f), new Vector3(0.3f, 0.28f, 0.32f), skin);
            Box(m.head, new Vector3(0f, 0.02f, 0.38f), new Vector3(0.42f, 0.36f, 0.42f), skin);
            Box(m.head, new Vector3(0f, -0.08f, 0.6f), new Vector3(0.3f, 0.06f, 0.06f), dark);
            foreach (float s in new[] { -1f, 1f })
            {
                // Each eye is a black box with a tiny white glowing highlight, offset slightly
                // outward and up.
                Box(m.head, new Vector3(s * 0.2f, 0.1f, 0.48f), new Vector3(0.05f, 0.1f, 0.1f), Color.black);
                Box(m.head, new Vector3(s * 0.21f, 0.12f, 0.5f), new Vector3(0.02f, 0.04f, 0.04f), Color.white, glow: true);
            }
            // Stubby flipper arms and rear legs
            m.armL.localPosition = new Vector3(-0.8f, 0f, 0.55f);
            m.armR.localPosition = new Vector3(0.8f, 0f, 0.55f);
            // Flippers hang outward from the front pivots at ±0.8 and are swept back 25° in yaw,
            // mirrored by s.
            foreach (var arm in new[] { m.armL, m.armR })
            {
                float s = arm == m.armL ? -1f : 1f;
                var f = Box(arm, new Vector3(s * 0.45f, -0.05f, 0.1f), new Vector3(0.9f, 0.1f, 0.38f), skin);
                f.transform.localRotation = Quaternion.Euler(0f, s * -25f, 0f);
            }
            // The rear leg pivots sit behind the shell at z -0.8. Their flippers yaw 30° the other
            // way, so the rear flippers angle out toward the back.
            m.legL.localPosition = new Vector3(-0.65f, 0f, -0.8f);
            m.legR.localPosition = new Vector3(0.65f, 0f, -0.8f);
            foreach (var leg in new[] { m.legL, m.legR })
            {
                float s = leg == m.legL ? -1f : 1f;
                var f = Box(leg, new Vector3(s * 0.25f, -0.05f, -0.1f), new Vector3(0.5f, 0.1f, 0.32f), skin);
                f.transform.localRotation = Quaternion.Euler(0f, s * 30f, 0f);
            }
            // The glowing cap is added only when the fx colour has non-zero alpha, so a def with a
            // transparent fx gets a plain shell top.
            if (d.fx.a > 0f) // glowing cap on the shell top
                Box(t, new Vector3(0f, 0.68f, 0f), new Vector3(0.22f, 0.05f, 0.22f), d.fx, glow: true);
            return m;
        }

        // ----- 16 Abyssal Fish -------------------------------------------------
        static CharacterModel Shark(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.5f);
            // This is a larger bob than the turtle's 0.12. The values in this file range from 0.12
            // up to the jellyfish's 0.4.
            m.floatBob = 0.18f;
            var t = m.torso;
            Color darkBlue = d.color2;
            Color belly = Color.Lerp(d.color, Color.black, 0.25f);
            // The body is 0.85 wide, with half-width 0.425. The gill slits added at the end sit at
            // ±0.43 and are 0.02 thick, so they stick out about 0.015 from the flank.
            Box(t, new Vector3(0f, 0f, 0f), new Vector3(0.85f, 0.8f, 2.2f), d.color); // body
            Box(t, new Vector3(0f, -0.28f, 0.1f), new Vector3(0.8f, 0.26f, 2.0f), darkBlue); // belly
            // Tail
            Box(t, new Vector3(0f, 0.05f, -1.35f), new Vector3(0.55f, 0.55f, 0.7f), d.color);
            Box(t, new Vector3(0f, 0.05f, -1.85f), new Vector3(0.3f, 0.35f, 0.5f), belly);
            // The dorsal fin is pitched -25° about X so it rakes back along the body. Box's
            // returned object is rotated inline.
            Box(t, new Vector3(0f, 0.6f, -0.1f), new Vector3(0.12f, 0.7f, 0.6f), belly).transform.localRotation = Quaternion.Euler(-25f, 0f, 0f); // dorsal fin
            // Tail fin lobes
            m.legL.localPosition = new Vector3(0f, 0.05f, -2.1f);
            // Both leg pivots are placed at the tail tip, z -2.1, but the two fin lobes below are
            // attached to legL only.
            m.legR.localPosition = new Vector3(0f, 0.05f, -2.1f);
            // The upper and lower lobes are pitched -30° and +30° in opposite directions, making a
            // forked tail. The upper lobe is taller: 0.9 against 0.55.
            Box(m.legL, new Vector3(0f, 0.35f, -0.25f), new Vector3(0.1f, 0.9f, 0.35f), belly).transform.localRotation = Quaternion.Euler(-30f, 0f, 0f);
            Box(m.legL, new Vector3(0f, -0.3f, -0.15f), new Vector3(0.1f, 0.55f, 0.3f), belly).transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
            // Pectoral fins
            m.armL.localPosition = new Vector3(-0.42f, -0.2f, 0.4f);
            m.armR.localPosition = new Vector3(0.42f, -0.2f, 0.4f);
            // Pectoral fins use belly colour. They yaw and roll by ±20°, mirrored by s, so each
            // fin angles back and droops.
            foreach (var fin in new[] { m.armL, m.armR })
            {
                float s = fin == m.armL ? -1f : 1f;
                var f = Box(fin, new Vector3(s * 0.35f, -0.1f, -0.1f), new Vector3(0.7f, 0.08f, 0.45f), belly);
                f.transform.localRotation = Quaternion.Euler(0f, s * 20f, s * -20f);
            }
            // Cheeky head
            m.head.localPosition = new Vector3(0f, 0.05f, 1.2f);
            var head = m.head;
            Box(head, new Vector3(0f, 0.05f, 0.15f), new Vector3(0.8f, 0.65f, 0.7f), d.color);
            // The dark grin box sits low and forward on the head. The two tooth rows on the next
            // lines frame its top edge at y -0.13 and its bottom edge at -0.31.
            Box(head, new Vector3(0f, -0.22f, 0.3f), new Vector3(0.7f, 0.18f, 0.5f), Hex("")); // grin mouth
            for (int i = 0; i < 6; i++)
            {
                // Six teeth per row run from x -0.28 to 0.27 in 0.11 steps. The upper and lower
                // rows share the same x, so the teeth line up.
                Box(head, new Vector3(-0.28f + i * 0.11f, -0.13f, 0.52f), new Vector3(0.05f, 0.1f, 0.04f), Color.white);
                Box(head, new Vector3(-0.28f + i * 0.11f, -0.31f, 0.52f), new Vector3(0.05f, 0.08f, 0.04f), Color.white);
            }
            // The eyes take the fx colour and glow, and sit at ±0.36, just inside the head's
            // half-width of 0.4.
            foreach (float s in new[] { -1f, 1f })
                Box(head, new Vector3(s * 0.36f, 0.15f, 0.3f), new Vector3(0.05f, 0.1f, 0.1f), d.fx, glow: true); // sclera glow
            // Gill slits
            for (int i = 0; i < 3; i++)
                foreach (float s in new[] { -1f, 1f })
                    Box(t, new Vector3(s * 0.43f, 0.05f, 0.75f - i * 0.12f), new Vector3(0.02f, 0.3f, 0.04f), belly);
            return m;
        }

        // ----- 17 Depth Angler -------------------------------------------------
        static CharacterModel Angler(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.4f);
            // The angler uses a large bob value; only the jellyfish's 0.4 is larger in this file.
            m.floatBob = 0.3f;
            var t = m.torso;
            Color dark = Color.Lerp(d.color, Color.black, 0.35f);
            // The bulb body is 1.1 tall centred at y 0.1, so its top is at 0.65. The four spines
            // at y 0.66, x -0.45, -0.15, 0.15 and 0.45, rise just above it.
            Box(t, new Vector3(0f, 0.1f, 0f), new Vector3(1.2f, 1.1f, 1.2f), d.color); // bulb body
            Box(t, new Vector3(0f, -0.35f, 0.1f), new Vector3(1.1f, 0.35f, 1.0f), dark); // jaw sack
            for (int i = 0; i < 4; i++) // spines along the top
                Box(t, new Vector3(-0.45f + i * 0.3f, 0.66f, -0.1f), new Vector3(0.08f, 0.20f, 0.4f), dark);
            // Both leg pivots share the tail position, and only legL gets the vertical tail fin.
            m.legL.localPosition = new Vector3(0f, 0.1f, -0.65f);
            m.legR.localPosition = new Vector3(0f, 0.1f, -0.65f);
            Box(m.legL, new Vector3(0f, 0f, -0.25f), new Vector3(0.1f, 0.8f, 0.4f), dark);
            m.armL.localPosition = new Vector3(-0.62f, -0.1f, 0.1f);
            m.armR.localPosition = new Vector3(0.62f, -0.1f, 0.1f);
            // Side fins are flat vertical paddles pushed 0.15 outward from each arm pivot.
            foreach (var fin in new[] { m.armL, m.armR })
                Box(fin, new Vector3(fin == m.armL ? -0.15f : 0.15f, 0f, 0f), new Vector3(0.30f, 0.5f, 0.06f), dark);
            // Head: huge mouth + one big lure
            m.head.localPosition = new Vector3(0f, 0.05f, 0.6f);
            var head = m.head;
            Box(head, new Vector3(0f, -0.25f, 0.15f), new Vector3(1.1f, 0.4f, 0.4f), dark);
            // The mouth box sits between the dark lower lip at y -0.25 and the top of the head to
            // form the gape. The teeth below overhang it.
            Box(head, new Vector3(0f, 0.0f, 0.08f), new Vector3(0.9f, 0.30f, 0.2f), Hex("12060c")); // mouth
            for (int i = 0; i < 7; i++)
            {
                // Seven upper teeth run from x -0.42 to 0.42 in 0.14 steps. The lower row shifts
                // 0.07, half a step, and sits further forward with longer teeth, so the two rows
                // interlock.
                Box(head, new Vector3(-0.42f + i * 0.14f, 0.1f, 0.2f), new Vector3(0.04f, 0.22f, 0.04f), Hex(""));
                Box(head, new Vector3(-0.42f + i * 0.14f + 0.07f, -0.12f, 0.28f), new Vector3(0.04f, 0.26f, 0.04f), Hex(""));
            }
            // The eyes take the fx colour and glow, matching the lure bulb so both read as lit.
            foreach (float s in new[] { -1f, 1f })
                Box(head, new Vector3(s * 0.4f, 0.35f, 0.05f), new Vector3(0.14f, 0.14f, 0.06f), d.fx, glow: true); // eyes
            // The lure: stalk arcing forward with glowing bulb
            var stalk = Box(head, new Vector3(0f, 0.75f, 0.1f), new Vector3(0.05f, 0.6f, 0.05f), dark);
            // The stalk is pitched 35° about X so its top leans forward. The next box runs
            // horizontally along Z as the arm that holds the bulb out.
            stalk.transform.localRotation = Quaternion.Euler(35f, 0f, 0f);
            Box(head, new Vector3(0f, 0.95f, 0.45f), new Vector3(0.05f, 0.05f, 0.35f), dark);
            // The bulb hangs at z 0.65, in front of and below the horizontal arm at y 0.95, and
            // glows in the fx colour.
            Box(head, new Vector3(0f, 0.85f, 0.65f), new Vector3(0.22f, 0.22f, 0.22f), d.fx, glow: true); // lure bulb
            return m;
        }

        // ----- 18 Jellyfish ----------------------------------------------------
        static CharacterModel Jelly(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.9f);
            // The largest float bob in this file is set here.
            m.floatBob = 0.4f;
            var t = m.torso;
            // Bell
            Box(t, new Vector3(0f, 0.55f, 0f), new Vector3(1.3f, 0.6f, 1.3f), d.color, glow: true);
            // Every jelly part glows. The cap is a 35% lighter dome on top of the bell, and the
            // frill below is a wider, thin band at the bell's base.
            Box(t, new Vector3(0f, 0.9f, 0f), new Vector3(0.9f, 0.25f, 0.9f), Color.Lerp(d.color, Color.white, 0.35f), glow: true);
            // The core loop after this adds four boxes at the same point, widths 0.25, 0.27, 0.29
            // and 0.31. They nest inside one another, giving one fx-tinted glowing heart inside
            // the bell.
            Box(t, new Vector3(0f, 0.3f, 0f), new Vector3(1.45f, 0.12f, 1.45f), d.color2, glow: true); // frill
            // Core
            for (int i = 0; i < 4; i++)
                Box(t, new Vector3(0f, 0.55f, 0f), new Vector3(0.25f + i * 0.02f, 0.3f, 0.25f), Color.Lerp(d.fx, Color.white, 0.4f), glow: true);
            // Tentacles: 8, glowing
            for (int i = 0; i < 8; i++)
            {
                // Eight tentacles sit 45° apart on a 0.5 radius ring under the bell.
                float a = i / 8f * Mathf.PI * 2f;
                // Lengths cycle 1.2, 1.6, 2.0 by i % 3. Over the eight tentacles that gives 1.2,
                // 1.6, 2.0, 1.2, 1.6, 2.0, 1.2, 1.6.
                float len = 1.2f + (i % 3) * 0.4f;
                // The box is centred at 0.2 - len/2, so its top edge always stays at y 0.2 under
                // the frill and only its bottom end moves. For len 2.0 the centre is at -0.8 and
                // the bottom at -1.8.
                Box(t, new Vector3(Mathf.Cos(a) * 0.5f, 0.2f - len / 2f, Mathf.Sin(a) * 0.5f),
                    new Vector3(0.07f, len, 0.07f), Color.Lerp(d.color2, Color.white, 0.2f), glow: true);
                // The bulb is centred exactly at the tentacle's bottom end, 0.2 - len.
                Box(t, new Vector3(Mathf.Cos(a) * 0.5f, 0.2f - len, Mathf.Sin(a) * 0.5f),
                    new Vector3(0.12f, 0.12f, 0.12f), d.fx, glow: true); // tentacle bulb
            }
            // The head and leg pivots are placed but get no boxes. The tuple assignment sets both
            // legs to the same point below the bell.
            m.head.localPosition = new Vector3(0f, 0.55f, 0.6f);
            (m.legL.localPosition, m.legR.localPosition) = (new Vector3(0f, -0.5f, 0f), new Vector3(0f, -0.5f, 0f));
            return m;
        }

        // ----- 19 Deep Eel -----------------------------------------------------
        static CharacterModel Eel(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.2f);
            // A small bob is set for the eel.
            m.floatBob = 0.15f;
            var t = m.torso;
            // Length segments from head to tail along -Z, slightly weaving, neon top fin.
            for (int i = 0; i < 7; i++)
            {
                // Seven segments run from z 0.6 back to -2.1 in 0.45 steps. Each is 0.5 long, so
                // neighbours overlap by 0.05.
                float z = 0.6f - i * 0.45f;
                // The sideways drift follows a sine of the index: segment 1 sits about 0.196 to
                // the side, segment 2 about 0.243, and later ones swing back, giving a weave.
                float drift = Mathf.Sin(i * 0.9f) * 0.25f;
                // Thickness shrinks by 0.04 per segment, from 0.5 down to 0.26, so the body tapers
                // toward the tail.
                float tr = 0.5f - i * 0.04f;
                Box(t, new Vector3(drift, 0f, z), new Vector3(tr, tr * 1.1f, 0.5f), i % 2 == 0 ? d.color : Color.Lerp(d.color, Color.black, 0.2f));
                // The segment's top is at tr × 0.55, half of its height tr × 1.1. The fin is
                // centred 0.05 above that and is 0.2 tall, so it sinks 0.05 into the body and
                // rises 0.15 above it.
                Box(t, new Vector3(drift, tr * 0.55f + 0.05f, z), new Vector3(0.05f, 0.2f, 0.42f), d.fx, glow: true); // neon fin
            }
            // The tail pivot at z -2.6 sits behind the last segment, which ends at -2.35. The fin
            // is placed a further 0.2 back, on legL only.
            m.legL.localPosition = new Vector3(0f, 0f, -2.6f);
            m.legR.localPosition = new Vector3(0f, 0f, -2.6f);
            Box(m.legL, new Vector3(0f, 0f, -0.2f), new Vector3(0.06f, 0.5f, 0.5f), d.fx, glow: true); // tail fin
            m.armL.localPosition = new Vector3(-0.3f, -0.1f, 0.6f);
            m.armR.localPosition = new Vector3(0.3f, -0.1f, 0.6f);
            // The small side fins push 0.12 outward from arm pivots placed near the head.
            foreach (var fin in new[] { m.armL, m.armR })
                Box(fin, new Vector3(fin == m.armL ? -0.12f : 0.12f, 0f, 0f), new Vector3(0.25f, 0.05f, 0.2f), d.color2);
            // Head: flat, toothy
            m.head.localPosition = new Vector3(0f, 0.05f, 1.15f);
            var head = m.head;
            // The head box is centred on its pivot. The jaw line and the two glowing eyes are set
            // on its front face at z 0.3, half of its 0.6 depth.
            Box(head, new Vector3(0f, 0f, 0f), new Vector3(0.55f, 0.5f, 0.6f), d.color);
            Box(head, new Vector3(0f, -0.15f, 0.3f), new Vector3(0.45f, 0.1f, 0.06f), Hex("")); // jaw
            foreach (float s in new[] { -1f, 1f })
                Box(head, new Vector3(s * 0.2f, 0.12f, 0.3f), new Vector3(0.12f, 0.1f, 0.04f), Hex("ffe24a"), glow: true);
            return m;
        }

        // ----- 20 Tiny Imp -----------------------------------------------------
        static CharacterModel Imp(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.0f);
            // The imp gets a bob value like the swimmers.
            m.floatBob = 0.22f;
            var t = m.torso;
            Color dark = Color.Lerp(d.color, Color.black, 0.4f);
            // Small humanoid body
            Box(t, new Vector3(0f, 0.1f, 0f), new Vector3(0.42f, 0.5f, 0.32f), d.color);
            // The darker belly band sits low on the front of the torso.
            Box(t, new Vector3(0f, -0.12f, 0.02f), new Vector3(0.36f, 0.12f, 0.3f), dark); // belly
            // Round goopy head, glowing eyes
            m.head.localPosition = new Vector3(0f, 0.55f, 0.02f);
            // The head pivot is raised just above the 0.5-tall torso, and the head box is centred
            // on it.
            var head = m.head;
            Box(head, new Vector3(0f, 0f, 0f), new Vector3(0.48f, 0.42f, 0.42f), d.color);
            foreach (float s in new[] { -1f, 1f })
            {
                // The eye glows sit at z 0.215 and are 0.02 thick, so they span 0.205 to 0.225
                // around the head's front face at 0.21 and show on its surface.
                Box(head, new Vector3(s * 0.12f, 0.03f, 0.215f), new Vector3(0.10f, 0.06f, 0.02f), d.color2, glow: true); // eye glow
                // Antennae nubs
                Box(head, new Vector3(s * 0.18f, 0.30f, 0f), new Vector3(0.07f, 0.24f, 0.07f), Hex("")).transform.localRotation = Quaternion.Euler(-15f, 0f, s * -25f);
                // Little ears / fin
                Box(head, new Vector3(s * 0.27f, 0.06f, -0.02f), new Vector3(0.14f, 0.06f, 0.05f), d.color).transform.localRotation = Quaternion.Euler(0f, 0f, s * 25f);
            }
            // The smile and the single off-centre tooth also sit on the head's front face, below
            // the eyes.
            Box(head, new Vector3(0f, -0.11f, 0.215f), new Vector3(0.20f, 0.04f, 0.02f), Hex("")); // smile
            Box(head, new Vector3(0.06f, -0.10f, 0.22f), new Vector3(0.03f, 0.05f, 0.02f), Color.white); // tooth
            // Wings: small, bat-like on the back
            m.wingL = Pivot(t, new Vector3(-0.15f, 0.25f, -0.17f), "WingL");
            // The wing pivots are made here with Pivot and stored on the model, mirrored at ±0.15
            // on the upper back.
            m.wingR = Pivot(t, new Vector3(0.15f, 0.25f, -0.17f), "WingR");
            // Each wing has a thin dark spar along its top edge and a membrane below. The membrane
            // blends the body colour 30% toward fx.
            foreach (var wing in new[] { m.wingL, m.wingR })
            {
                float s = wing == m.wingL ? -1f : 1f;
                Box(wing, new Vector3(s * 0.35f, 0.08f, 0f), new Vector3(0.7f, 0.05f, 0.08f), dark); // spar
                Box(wing, new Vector3(s * 0.32f, -0.08f, 0f), new Vector3(0.6f, 0.3f, 0.04f), Color.Lerp(d.color, d.fx, 0.3f));
            }
            // Little goopy pointy tail
            for (int i = 0; i < 4; i++)
                Box(t, new Vector3(0f, -0.2f - i * 0.08f, -0.2f - i * 0.12f), new Vector3(0.06f, 0.06f, 0.14f), dark);
            // The four tail segments before this step down 0.08 and back 0.12 each, ending near
            // (0, -0.44, -0.56). The glowing tip sits past them at (0, -0.5, -0.72).
            Box(t, new Vector3(0f, -0.5f, -0.72f), new Vector3(0.16f, 0.16f, 0.06f), d.color2, glow: true); // tail tip glow
            // Stubby arms and little legs
            foreach (var arm in new[] { m.armL, m.armR })
                Box(arm, new Vector3(0f, -0.15f, 0.05f), new Vector3(0.1f, 0.3f, 0.1f), d.color);
            // The arm and leg pivots keep their Skeleton positions; only a hanging box is added to
            // each.
            foreach (var leg in new[] { m.legL, m.legR })
                Box(leg, new Vector3(0f, -0.25f, 0f), new Vector3(0.1f, 0.3f, 0.1f), dark);
            return m;
        }

        // ----- 21 Dew ----------------------------------------------------------
        // Legless blob with a stacked drop tip, cheeks, a sprig and orbiting drops.
        static CharacterModel Dew(Transform root, MonsterDef d)
        {
            // Dew starts from the Blob rig instead of Skeleton, and every part below hangs off its
            // torso pivot.
            var m = Blob(root, d, false);
            var t = m.torso;
            // Stacked drop tip on top
            Box(t, new Vector3(0f, 0.98f, 0f), new Vector3(0.50f, 0.24f, 0.50f), d.color);
            // The drop tip is three boxes, each narrower than the last: 0.50, 0.28, then a 40%
            // lighter 0.12 nub at y 1.30.
            Box(t, new Vector3(0f, 1.16f, 0f), new Vector3(0.28f, 0.20f, 0.28f), d.color);
            Box(t, new Vector3(0f, 1.30f, 0f), new Vector3(0.12f, 0.14f, 0.12f), Color.Lerp(d.color, Color.white, 0.4f));
            // Glossy highlights
            Box(t, new Vector3(-0.28f, 0.66f, 0.45f), new Vector3(0.14f, 0.20f, 0.12f), Color.white, glow: true);
            // The two white glowing boxes on the upper left front act as gloss highlights.
            Box(t, new Vector3(-0.18f, 0.86f, 0.40f), new Vector3(0.08f, 0.08f, 0.08f), Color.white, glow: true);
            // The cheeks and the mouth on the next line sit at z 0.505, just in front of the
            // blob's face.
            foreach (float s in new[] { -0.33f, 0.33f })
                Box(t, new Vector3(s, 0.34f, 0.505f), new Vector3(0.12f, 0.06f, 0.02f), Hex("ff9ac0")); // rosy cheek
            Box(t, new Vector3(0f, 0.30f, 0.505f), new Vector3(0.10f, 0.04f, 0.02f), Hex("")); // mouth
            // Tiny crown sprig
            Box(t, new Vector3(0.12f, 1.3f, 0f), new Vector3(0.3f, 0.04f, 0.16f), Hex("6fd65a")).transform.localRotation = Quaternion.Euler(0f, 20f, -25f);
            // Drops orbiting the body
            var drops = Pivot(t, new Vector3(0f, 0.5f, 0f), "Drops");
            // Four drops hang from the Drops pivot, 90° apart on a 0.85 radius ring around the
            // body.
            for (int i = 0; i < 4; i++)
            {
                float a = i / 4f * Mathf.PI * 2f;
                // The vertical offset is sin(2a) × 0.15. At a = 0, π/2, π and 3π/2 that sine is 0
                // or nearly 0, so all four drops sit at about the pivot's height.
                Box(drops, new Vector3(Mathf.Cos(a) * 0.85f, Mathf.Sin(a * 2f) * 0.15f, Mathf.Sin(a) * 0.85f),
                    new Vector3(0.1f, 0.14f, 0.1f), d.fx, glow: true);
            }
            // The drops are children of the Drops pivot, so the Spinner component on it, given
            // speed (0, 90, 0), turns all four together instead of each one separately.
            drops.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 90f, 0f);
            return m;
        }
    }
}
