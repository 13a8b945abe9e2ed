/*
 * Adds optional decoration to a voxel character, built from axis-aligned boxes and the glow,
 * glyph, segment and crack helpers. Each builder reads one index from CharacterLook and reduces it
 * with CharacterLook.Mod against the matching name table. An index of 0 returns before anything is
 * created, and each other index picks a fixed layout of hard-coded local coordinates. Colours come
 * from the look's Skin, Hair and Rune, often mixed toward black or white with Color.Lerp. Left and
 * right pairs come from looping over s = -1 and 1 and multiplying the x coordinate by s, so each
 * side mirrors the other across the centre line.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class VoxelFactory
    {
        /// <summary>
        /// Builds the face piece chosen by look.primFace under a new "PrimFace" pivot on the head.
        /// Every piece in the switch is parented to that pivot, so moving or removing the pivot
        /// carries the whole piece with it.
        /// </summary>
        static void BuildPrimFace(Transform head, CharacterLook look)
        {
            // A reduced index of 0 means no face piece, and nothing is created, not even the
            // pivot. An index the switch has no case for creates an empty pivot.
            int p = CharacterLook.Mod(look.primFace, CharacterLook.PrimFaceNames.Length);
            if (p == 0) return;
            Color skin = look.Skin;
            // Two tones derived from skin: iris is skin moved 16% toward black and accent is skin
            // moved 10% toward white. A pale skin therefore gets a slightly darker trim and a
            // slightly lighter highlight.
            Color iris = Color.Lerp(skin, Color.black, 0.16f);
            Color accent = Color.Lerp(skin, Color.white, 0.10f);
            Color eye = look.Rune;
            // The pivot sits at the head origin, so the coordinates below are head-local.
            Transform face = Pivot(head, Vector3.zero, "PrimFace");
            // Geometría sobre la estructura del rostro, no encima de los ojos ni la boca.
            switch (p)
            {
                case 1: // Mirada gélida — párpado y mentón.
                    // The vertical skin block sits in front of the face at z about 0.25, and the
                    // glow strip at z 0.277 sits just ahead of it.
                    Cube(face, new Vector3(0f, -0.005f, 0.248f), new Vector3(0.065f, 0.14f, 0.055f), skin, false, false, true, "v");
                    Cube(face, new Vector3(0f, 0.072f, 0.25f), new Vector3(0.105f, 0.026f, 0.065f), iris, false, false, true, "v");
                    Cube(face, new Vector3(0f, -0.082f, 0.252f), new Vector3(0.11f, 0.03f, 0.07f), iris, false, false, true, "v");
                    Cube(face, new Vector3(0f, -0.105f, 0.252f), new Vector3(0.13f, 0.02f, 0.075f), accent, false, false, true, "v");
                    Glow(face, new Vector3(0f, -0.005f, 0.277f), new Vector3(0.012f, 0.100f, 0.006f), eye);
                    break;
                case 2: // Sellada a fuego y hielo.
                    // The same block and glow are placed at x = -0.085 and +0.085, one on each
                    // side.
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(face, new Vector3(s * 0.085f, -0.005f, 0.246f), new Vector3(0.045f, 0.12f, 0.045f), skin, false, false, true, "v");
                        Glow(face, new Vector3(s * 0.085f, -0.005f, 0.270f), new Vector3(0.010f, 0.080f, 0.006f), eye);
                    }
                    Cube(face, new Vector3(0f, 0.066f, 0.248f), new Vector3(0.23f, 0.026f, 0.055f), iris, false, false, true, "v");
                    Cube(face, new Vector3(0f, -0.076f, 0.248f), new Vector3(0.24f, 0.028f, 0.060f), iris, false, false, true, "v");
                    // The centred glyph uses index 1, the same glyph BuildRunes puts on the
                    // forehead.
                    Glyph(face, new Vector3(0f, -0.005f, 0.238f), 0.05f, 1, eye, Vector3.right, Vector3.up, Vector3.forward, 0f);
                    break;
                case 3: // Orejas de elfa — pabellones a los lados.
                    foreach (float s in new[] { -1f, 1f })
                    {
                        // Ear plates sit out at x = ±0.238 and run 0.29 deep along z, so they
                        // extend along the sides of the head, not across the front.
                        Cube(face, new Vector3(s * 0.238f, 0.065f, 0.080f), new Vector3(0.040f, 0.090f, 0.290f), iris, false, false, true, "v");
                        Cube(face, new Vector3(s * 0.244f, 0.110f, 0.080f), new Vector3(0.030f, 0.016f, 0.290f), accent, false, false, true, "v");
                    }
                    Cube(face, new Vector3(0f, 0.004f, 0.226f), new Vector3(0.40f, 0.034f, 0.070f), iris, false, false, true, "v");
                    // Four skin teeth spaced 0.08 apart, at x = -0.12, -0.04, 0.04 and 0.12,
                    // between the upper and lower bars.
                    for (int i = 0; i < 4; i++)
                        Cube(face, new Vector3(-0.12f + i * 0.08f, -0.045f, 0.228f), new Vector3(0.036f, 0.070f, 0.036f), skin, false, false, true, "v");
                    Cube(face, new Vector3(0f, -0.088f, 0.226f), new Vector3(0.38f, 0.024f, 0.064f), iris, false, false, true, "v");
                    Glow(face, new Vector3(0f, 0.004f, 0.263f), new Vector3(0.28f, 0.008f, 0.006f), eye);
                    break;
                case 4: // Rostro tallado — escalones sobre mandíbula y mentón.
                    {
                        // Each ledge has a width and a matching height; the widths shrink from
                        // 0.13 down to 0.026, so the steps narrow toward the chin.
                        float[] ledge = { 0.13f, 0.100f, 0.075f, 0.050f, 0.026f };
                        float[] lh = { 0.040f, 0.050f, 0.050f, 0.045f, 0.035f };
                        float top = 0.030f;
                        for (int i = 0; i < ledge.Length; i++)
                        {
                            // top is a cursor that moves down by half a height before each box and
                            // half again after it, so every box is centred in its own slot.
                            // Starting at 0.030, the centres come out at 0.010, -0.035, -0.085,
                            // -0.1325 and -0.1725, and the cursor ends at -0.190.
                            top -= lh[i] / 2f;
                            // The second vector gets lh[i] + 0.004, slightly more than the cursor
                            // advances, and z grows by 0.004 per step. Colours alternate skin and
                            // accent by parity.
                            Cube(face, new Vector3(0f, top, 0.231f + i * 0.004f), new Vector3(ledge[i], lh[i] + 0.004f, ledge[i] * 0.8f),
                                i % 2 == 0 ? skin : accent, false, false, true, "v");
                            top -= lh[i] / 2f;
                        }
                        Glow(face, new Vector3(0f, -0.070f, 0.276f), new Vector3(0.012f, 0.120f, 0.006f), eye);
                        Glow(face, new Vector3(0f, -0.030f, 0.290f), new Vector3(0.040f, 0.010f, 0.006f), eye);
                    }
                    break;
                case 5: // Códice del Halo — arcos a cada lado.
                    {
                        // Each entry holds an x offset and a z depth for one arc segment, mirrored
                        // to both sides by the loop below.
                        Vector2[] seg = { new Vector2(0.21f, 0.15f), new Vector2(0.23f, 0.02f), new Vector2(0.21f, -0.11f), new Vector2(0.12f, 0.215f) };
                        foreach (float s in new[] { -1f, 1f })
                            for (int i = 0; i < seg.Length; i++)
                            {
                                // Lengths shrink by 0.012 per segment: 0.12, 0.108, 0.096 and
                                // 0.084.
                                float len = 0.12f - i * 0.012f;
                                // The centre y is 0.060 - len/2, so all segments share the same
                                // top height of 0.060 and hang down by their own length. For i = 0
                                // the centre is 0.0.
                                Cube(face, new Vector3(s * seg[i].x, 0.060f - len / 2f, seg[i].y), new Vector3(0.04f, len, 0.04f),
                                    i % 2 == 0 ? skin : accent, false, false, true, "v");
                                // The iris cap sits 0.01 below each segment's bottom end. For i =
                                // 0 that is y = 0.060 - 0.12 - 0.01 = -0.07.
                                Cube(face, new Vector3(s * seg[i].x, 0.060f - len - 0.01f, seg[i].y), new Vector3(0.055f, 0.02f, 0.055f), iris, false, false, true, "v");
                                // Only the first segment on each side gets a glow strip.
                                if (i == 0)
                                    Glow(face, new Vector3(s * seg[i].x, 0.0f, seg[i].y + 0.022f), new Vector3(0.010f, 0.060f, 0.006f), eye);
                            }
                    }
                    break;
                case 6: // Línea de Ley — puente, pendiente a la frente.
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(face, new Vector3(s * 0.135f, 0.075f, 0.246f), new Vector3(0.026f, 0.120f, 0.030f), skin, false, false, true, "v");
                        Cube(face, new Vector3(s * 0.225f, 0.075f, 0.236f), new Vector3(0.026f, 0.120f, 0.030f), skin, false, false, true, "v");
                        Cube(face, new Vector3(s * 0.180f, 0.142f, 0.244f), new Vector3(0.120f, 0.024f, 0.032f), iris, false, false, true, "v");
                        // The left glyph uses index 0 and the right uses index 3, so the two sides
                        // differ.
                        Glyph(face, new Vector3(s * 0.180f, 0.075f, 0.250f), 0.05f, s < 0f ? 0 : 3, eye, Vector3.right, Vector3.up, Vector3.forward, 0f);
                    }
                    Cube(face, new Vector3(0f, 0.020f, 0.248f), new Vector3(0.070f, 0.060f, 0.040f), iris, false, false, true, "v");
                    Glow(face, new Vector3(0f, 0.020f, 0.269f), new Vector3(0.020f, 0.035f, 0.006f), eye);
                    break;
                case 7: // Marca de la Presa — del hombro al brazo, del hombro al cuádriceps.
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(face, new Vector3(s * 0.150f, 0.040f, 0.200f), new Vector3(0.080f, 0.050f, 0.080f), iris, false, false, true, "v");
                        // Each side gets its own "Presa" pivot. The boxes below are placed in that
                        // pivot's space and take on its rotation.
                        Transform arm = Pivot(face, new Vector3(s * 0.150f, 0.020f, 0.210f), "Presa");
                        // The pivot tilts -28° about x, and by -14° times s about z, so the two
                        // sides lean in mirrored directions.
                        arm.localRotation = Quaternion.Euler(-28f, 0f, s * -14f);
                        Cube(arm, new Vector3(0f, -0.060f, 0f), new Vector3(0.050f, 0.120f, 0.050f), accent, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.135f, 0f), new Vector3(0.032f, 0.050f, 0.032f), accent, false, false, true, "v");
                        Cube(arm, new Vector3(0f, -0.17f, 0f), new Vector3(0.016f, 0.030f, 0.016f), skin, false, false, true, "v");
                        Glow(arm, new Vector3(0f, -0.070f, 0.026f), new Vector3(0.010f, 0.070f, 0.006f), eye);
                    }
                    break;
                case 8: // Escalas de Velo — barbijo escamado.
                    // Four stacked layers, each 0.032 lower and 0.008 further forward than the one
                    // above. Widths drop by 0.06 per layer, 0.30 down to 0.12, and colours
                    // alternate skin and iris.
                    for (int i = 0; i < 4; i++)
                        Cube(face, new Vector3(0f, 0.035f - i * 0.032f, 0.226f + i * 0.008f), new Vector3(0.30f - i * 0.06f, 0.030f, 0.070f + i * 0.01f),
                            i % 2 == 0 ? skin : iris, false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f })
                    {
                        // Bisagras a cada lado, por fuera de las escamas.
                        Cube(face, new Vector3(s * 0.18f, -0.005f, 0.226f), new Vector3(0.03f, 0.1f, 0.03f), accent, false, false, true, "v");
                        Glow(face, new Vector3(s * 0.18f, -0.005f, 0.243f), new Vector3(0.008f, 0.060f, 0.006f), eye);
                    }
                    Glow(face, new Vector3(0f, -0.060f, 0.270f), new Vector3(0.060f, 0.008f, 0.006f), eye);
                    break;
            }
        }

        /// <summary>
        /// Places rune marks on the given face transform, all at the front plane z = 0.247, in
        /// look.Rune colour.
        /// </summary>
        static void BuildRunes(Transform face, CharacterLook look)
        {
            // A reduced index of 0 returns with no marks placed.
            int r = CharacterLook.Mod(look.runes, CharacterLook.RuneNames.Length);
            if (r == 0) return;
            Color c = look.Rune;
            Vector3 nx = Vector3.right, ny = Vector3.up, nz = Vector3.forward;
            // Index 6 turns on the forehead, cheek, temple and cheekbone sets together, plus a
            // centre line. Index 5 has its own set and is not part of this combination.
            bool trueSight = r == 6;
            // Frente — sobre la placa de la frente o bajo ella.
            if (r == 1 || trueSight) Glyph(face, new Vector3(0f, 0.398f, 0.247f), 0.062f, 1, c, nx, ny, nz, 0f);
            // Mejillas — arcos pintados sobre volúmenes existentes.
            if (r == 2 || trueSight)
            {
                foreach (float s in new[] { -1f, 1f })
                {
                    Seg(face, new Vector3(s * 0.110f, 0.165f, 0.247f), new Vector3(s * 0.110f, 0.115f, 0.247f), 0.012f, c, nz);
                    Seg(face, new Vector3(s * 0.110f, 0.115f, 0.247f), new Vector3(s * 0.135f, 0.095f, 0.247f), 0.010f, c, nz);
                    Seg(face, new Vector3(s * 0.175f, 0.330f, 0.247f), new Vector3(s * 0.215f, 0.300f, 0.247f), 0.010f, c, nz);
                    Seg(face, new Vector3(s * 0.175f, 0.210f, 0.247f), new Vector3(s * 0.215f, 0.240f, 0.247f), 0.010f, c, nz);
                }
            }
            // Sienes — una runa a cada lado, sobre las orejas.
            if (r == 3 || trueSight)
            {
                foreach (float s in new[] { -1f, 1f })
                    Glyph(face, new Vector3(s * 0.185f, 0.150f, 0.247f), 0.055f, s < 0f ? 0 : 5, c, nx, ny, nz, 0f);
            }
            // Pómulos — líneas cortas bajo los ojos.
            if (r == 4 || trueSight)
            {
                foreach (float s in new[] { -1f, 1f })
                    Glyph(face, new Vector3(s * 0.075f, 0.045f, 0.247f), 0.045f, s < 0f ? 2 : 4, c, nx, ny, nz, 0f);
            }
            // Index 5 puts a row of five glyphs across the forehead using glyph indices 0 to 4,
            // with x from -0.16 to 0.16 in 0.08 steps. It also adds two small glow squares at x =
            // ±0.225.
            if (r == 5)
            {
                for (int g = 0; g < 5; g++)
                    Glyph(face, new Vector3(-0.16f + g * 0.08f, 0.400f, 0.247f), 0.042f, g, c, nx, ny, nz, 0f);
                foreach (float s in new[] { -1f, 1f })
                    Glow(face, new Vector3(s * 0.225f, 0.330f, 0.247f), new Vector3(0.016f, 0.016f, 0.008f), c);
            }
            // This vertical centre line is placed only for index 6.
            if (trueSight)
                Seg(face, new Vector3(0f, 0.33f, 0.247f), new Vector3(0f, 0.20f, 0.247f), 0.010f, c, nz);
        }

        // R1.8 — Marcas y grietas del Hedor del Eco. Brasas sobre la piel.
        static void BuildCracks(CharacterModel m, Transform face, CharacterLook look, bool fem, bool bodyBare)
        {
            // Spreads glowing cracks over the head, face, arms, torso and legs of m; the chosen
            // index decides which areas are used. Marks on the arms, torso and legs that need bare
            // skin are placed only when bodyBare is true. Each Crack call gets its own fixed
            // integer, so the same inputs always give the same set of calls.
            int k = CharacterLook.Mod(look.cracks, CharacterLook.CrackNames.Length);
            if (k == 0) return;
            Color ru = look.Rune;
            // Index 5 sets every area flag below. Index 1 gives the face and arms, 2 the face and
            // cheeks, 3 the arms, and 4 the head mark at z 0.074.
            bool hollow = k == 5;
            // The face crack is parented to face, while the side cracks and the mark under toPier
            // are parented to m.head.
            bool onFace = k == 1 || k == 2 || hollow;
            bool toMeji = k == 2 || hollow;
            bool toBra = k == 1 || k == 3 || hollow;
            bool toPier = k == 4 || hollow;
            if (onFace)
                Crack(face, new Vector3(-0.200f, 0.43f, 0.248f), new Vector2(0.25f, -1f), 0.17f, 11, ru, Vector3.right, Vector3.up, Vector3.forward, 0.014f);
            if (toMeji)
            {
                Crack(face, new Vector3(0.200f, 0.030f, 0.248f), new Vector2(-0.15f, 1f), 0.11f, 23, ru, Vector3.right, Vector3.up, Vector3.forward, 0.014f);
                Crack(m.head, new Vector3(0.256f, 0.40f, 0.050f), new Vector2(-0.30f, -1f), 0.22f, 37, ru, Vector3.forward, Vector3.up, Vector3.right, 0.014f);
                Crack(m.head, new Vector3(-0.256f, 0.20f, 0.120f), new Vector2(-1f, 0.40f), 0.16f, 41, ru, Vector3.back, Vector3.up, Vector3.left, 0.014f);
            }
            if (toPier)
                Crack(m.head, new Vector3(-0.030f, 0.020f, 0.074f), new Vector2(0.40f, -1f), 0.080f, 53, ru, Vector3.right, Vector3.up, Vector3.forward, 0.012f);
            // The width differs for fem, and legW is always 0.06 wider: 0.16 and 0.22 for fem,
            // 0.21 and 0.27 otherwise.
            float armW = fem ? 0.16f : 0.21f;
            float legW = armW + 0.06f;
            foreach (var bra in new[] { m.armL, m.armR })
            {
                // s is 1 for the right arm and -1 for the left, which mirrors the offsets and axes
                // and also shifts the integer passed to Crack.
                float s = bra == m.armR ? 1f : -1f;
                // axore is (0, 0, -s), so the axes passed to Crack flip between sides.
                Vector3 axX = new Vector3(s, 0, 0), axore = new Vector3(0, 0, -s);
                // Placed at x = s * (legW / 2 + 0.003). Without fem that is ±0.138, and the
                // integer is 60 on the left and 62 on the right.
                if (toBra)
                    Crack(bra, new Vector3(s * (legW / 2f + 0.003f), -0.53f, -0.06f * s), new Vector2(0.6f, -1f), 0.13f,
                        61 + (int)s, ru, axore, Vector3.up, axX, 0.012f);
                // The second arm crack needs bare skin and index 3 or 5. It sits at s * (armW / 2
                // + 0.003), which is ±0.108 without fem, with integers 70 and 72.
                if (bodyBare && (k == 3 || k == 5))
                    Crack(bra, new Vector3(s * (armW / 2f + 0.003f), -0.12f, 0.02f * s), new Vector2(0.2f, -1f), 0.30f,
                        71 + (int)s, ru, axore, Vector3.up, axX, 0.014f);
            }
            if (bodyBare && (toPier || hollow))
            {
                var torso = m.torso;
                // The torso cracks sit at z = d / 2 + 0.004: 0.184 for fem and 0.199 otherwise.
                float d = fem ? 0.36f : 0.39f;
                Crack(torso, new Vector3(-0.12f, 0.56f, d / 2f + 0.004f), new Vector2(0.45f, -1f), 0.32f, 83, ru, Vector3.right, Vector3.up, Vector3.forward, 0.016f);
                Crack(torso, new Vector3(0.16f, 0.50f, d / 2f + 0.004f), new Vector2(-0.20f, -1f), 0.20f, 89, ru, Vector3.right, Vector3.up, Vector3.forward, 0.013f);
            }
            if (bodyBare && hollow)
            {
                // Marca en la pierna, descendiendo por la rodilla.
                float legD = fem ? 0.22f : 0.26f;
                foreach (var pierna in new[] { m.legL, m.legR })
                {
                    // dep = (legD + 0.02) / 2 + 0.003 gives 0.123 for fem and 0.143 otherwise.
                    // Both legs use the same local position.
                    float dep = (legD + 0.02f) / 2f + 0.003f;
                    // The left leg gets 97 and the right gets 101, so the two calls differ.
                    Crack(pierna, new Vector3(0.030f, -0.22f, dep), new Vector2(-0.20f, -1f), 0.26f, pierna == m.legL ? 97 : 101,
                        ru, Vector3.right, Vector3.up, Vector3.forward, 0.013f);
                }
            }
        }
        // Barbas del Cabello Azul — ningún monstruo las tiene, ergo ninguna elfa.
        static void BuildBeard(Transform head, CharacterLook look)
        {
            // Builds the facial hair chosen by look.beard under a "Beard" pivot on the head, using
            // shades of look.Hair.
            int b = CharacterLook.Mod(look.beard, CharacterLook.BeardNames.Length);
            // Nothing is built when the index is 0, when look.Female is true, or when look.race is
            // 1, whatever the beard index.
            if (b == 0 || look.Female || (look.race == 1)) return;
            Color hair = look.Hair;
            // Three hair shades: dark is 6% toward black, deep is 22% toward black and lite is 12%
            // toward white. Teeth use a fixed colour, and the glows use the rune colour.
            Color dark = Color.Lerp(hair, Color.black, 0.06f);
            Color deep = Color.Lerp(hair, Color.black, 0.22f);
            Color lite = Color.Lerp(hair, Color.white, 0.12f);
            Color teeth = Hex("d8d4cc");
            Color ru = look.Rune;
            // Every beard box is parented to this pivot at the head origin.
            Transform be = Pivot(head, Vector3.zero, "Beard");
            // bozo draws a moustache bar of the given width and thickness at y 0.128. It adds two
            // taller deep-coloured ends at ±(wid / 2 - 0.004); with wid 0.18 that is ±0.086.
            System.Action<float, float> bozo = (wid, th) =>
            {
                Cube(be, new Vector3(0, 0.128f, 0.252f), new Vector3(wid, th, 0.028f), dark, false, false, false, "v");
                foreach (float e in new[] { -1f, 1f })
                    Cube(be, new Vector3(e * (wid / 2f - 0.004f), 0.110f, 0.250f), new Vector3(0.030f, th + 0.02f, 0.026f), deep, false, false, false, "v");
            };
            // mano draws the sideburns, cheek pads, chin and underside. thick adds to the
            // sideburns' x size and to the front pieces' z size, so 0.040 gives a bulkier beard
            // than 0.020.
            System.Action<float> mano = thick =>
            {
                foreach (float s in new[] { -1f, 1f })
                {
                    Cube(be, new Vector3(s * 0.252f, 0.140f, 0.075f), new Vector3(0.024f + thick, 0.250f, 0.240f), dark, false, false, true, "v");
                    Cube(be, new Vector3(s * 0.170f, 0.060f, 0.244f), new Vector3(0.120f, 0.100f, 0.030f + thick), dark, false, false, true, "v");
                }
                Cube(be, new Vector3(0, 0.035f, 0.246f), new Vector3(0.24f, 0.080f, 0.032f + thick), dark, false, false, true, "v");
                Cube(be, new Vector3(0, 0.012f, 0.100f), new Vector3(0.44f, 0.030f, 0.30f), deep, false, false, true, "v");
            };
            switch (b)
            {
                case 1: // Bigote
                    Cube(be, new Vector3(0, 0.130f, 0.250f), new Vector3(0.11f, 0.016f, 0.020f), dark, false, false, false, "v");
                    // Each end of the bar is tilted about z by s * -25°: +25° on the left and -25°
                    // on the right. The value Cube returns exposes the transform that receives
                    // this rotation.
                    foreach (float s in new[] { -1f, 1f })
                        Cube(be, new Vector3(s * 0.066f, 0.124f, 0.250f), new Vector3(0.032f, 0.013f, 0.018f), dark, false, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * -25f);
                    break;
                case 2: // Chivera
                    // bozo alone, 0.16 wide and 0.034 thick.
                    bozo(0.16f, 0.034f);
                    break;
                case 3: // Perilla
                    // A slightly narrower moustache than case 2, plus a block on the chin and a
                    // small deep piece above it.
                    bozo(0.15f, 0.030f);
                    Cube(be, new Vector3(0, 0.045f, 0.248f), new Vector3(0.085f, 0.075f, 0.032f), dark, false, false, true, "v");
                    Cube(be, new Vector3(0, 0.083f, 0.248f), new Vector3(0.030f, 0.016f, 0.024f), deep, false, false, false, "v");
                    break;
                case 4: // Bigote de herradura
                    Cube(be, new Vector3(0, 0.045f, 0.248f), new Vector3(0.10f, 0.070f, 0.032f), dark, false, false, true, "v");
                    Cube(be, new Vector3(0, 0.128f, 0.250f), new Vector3(0.12f, 0.018f, 0.022f), dark, false, false, false, "v");
                    foreach (float s in new[] { -1f, 1f })
                        Cube(be, new Vector3(s * 0.058f, 0.095f, 0.249f), new Vector3(0.016f, 0.060f, 0.022f), dark, false, false, false, "v");
                    break;
                case 5: // Barba plena
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(be, new Vector3(s * 0.252f, 0.130f, 0.075f), new Vector3(0.016f, 0.200f, 0.220f), deep, false, false, true, "v");
                        Cube(be, new Vector3(s * 0.170f, 0.060f, 0.242f), new Vector3(0.120f, 0.080f, 0.018f), deep, false, false, true, "v");
                    }
                    Cube(be, new Vector3(0, 0.040f, 0.244f), new Vector3(0.24f, 0.070f, 0.020f), deep, false, false, true, "v");
                    Cube(be, new Vector3(0, 0.015f, 0.100f), new Vector3(0.43f, 0.020f, 0.28f), deep, false, false, true, "v");
                    Cube(be, new Vector3(0, 0.129f, 0.249f), new Vector3(0.130f, 0.020f, 0.020f), deep, false, false, false, "v");
                    break;
                case 6: // Pineal — barba de un monstruo menor
                    mano(0.020f);
                    Cube(be, new Vector3(0, -0.020f, 0.234f), new Vector3(0.30f, 0.070f, 0.05f), dark, false, false, true, "v");
                    bozo(0.18f, 0.036f);
                    break;
                case 7: // El maestro falso
                    mano(0.020f);
                    bozo(0.18f, 0.036f);
                    Cube(be, new Vector3(0, -0.120f, 0.234f), new Vector3(0.28f, 0.26f, 0.055f), dark, false, false, true, "v");
                    Cube(be, new Vector3(0, -0.280f, 0.232f), new Vector3(0.18f, 0.100f, 0.05f), dark, false, false, true, "v");
                    Cube(be, new Vector3(0, -0.350f, 0.230f), new Vector3(0.08f, 0.05f, 0.045f), lite, false, false, true, "v");
                    Cube(be, new Vector3(-0.05f, -0.150f, 0.263f), new Vector3(0.012f, 0.200f, 0.006f), lite, false, false, false, "v");
                    break;
                case 8: // La Casa de la Primera Hechicera
                    mano(0.040f);
                    bozo(0.20f, 0.040f);
                    Cube(be, new Vector3(0, -0.080f, 0.239f), new Vector3(0.36f, 0.20f, 0.08f), dark, false, false, true, "v");
                    Cube(be, new Vector3(0, -0.190f, 0.239f), new Vector3(0.30f, 0.04f, 0.07f), deep, false, false, true, "v");
                    // Four thin strips at x = -0.12, -0.04, 0.04 and 0.12 on the front of the
                    // beard block, alternating lite and deep.
                    for (int i = 0; i < 4; i++)
                        Cube(be, new Vector3(-0.12f + i * 0.08f, -0.080f, 0.281f), new Vector3(0.012f, 0.16f, 0.006f), i % 2 == 0 ? lite : deep, false, false, false, "v");
                    break;
                case 9: // Padre — la mía
                    foreach (float s in new[] { -1f, 1f })
                        Cube(be, new Vector3(s * 0.254f, 0.260f, 0.130f), new Vector3(0.020f, 0.200f, 0.080f), dark, false, false, true, "v");
                    bozo(0.17f, 0.034f);
                    break;
                case 10: // Matriarca — la Presa
                    mano(0.020f);
                    bozo(0.18f, 0.036f);
                    Cube(be, new Vector3(0, -0.130f, 0.234f), new Vector3(0.26f, 0.28f, 0.055f), dark, false, false, true, "v");
                    Cube(be, new Vector3(0, -0.310f, 0.232f), new Vector3(0.14f, 0.100f, 0.05f), dark, false, false, true, "v");
                    Cube(be, new Vector3(0, -0.215f, 0.234f), new Vector3(0.20f, 0.035f, 0.07f), teeth, false, false, true, "v");
                    Glow(be, new Vector3(0, -0.215f, 0.271f), new Vector3(0.120f, 0.010f, 0.006f), ru);
                    Glyph(be, new Vector3(0, -0.090f, 0.263f), 0.07f, 1, ru, Vector3.right, Vector3.up, Vector3.forward, 0f);
                    Cube(be, new Vector3(0, -0.375f, 0.232f), new Vector3(0.06f, 0.040f, 0.05f), teeth, false, false, true, "v");
                    break;
                case 11: // Heredero — el Eco
                    mano(0.020f);
                    bozo(0.18f, 0.036f);
                    Cube(be, new Vector3(0, -0.040f, 0.234f), new Vector3(0.30f, 0.090f, 0.05f), dark, false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f })
                    {
                        // Five blocks per side going down 0.055 at a time, from y -0.110 to
                        // -0.330. Odd blocks shift 0.008 outward and use deep, so each column
                        // zigzags.
                        for (int i = 0; i < 5; i++)
                            Cube(be, new Vector3(s * (0.075f + (i % 2) * 0.008f), -0.110f - i * 0.055f, 0.239f), new Vector3(0.060f, 0.058f, 0.050f), i % 2 == 0 ? dark : deep, false, false, true, "v");
                        Cube(be, new Vector3(s * 0.075f, -0.400f, 0.239f), new Vector3(0.070f, 0.050f, 0.060f), teeth, false, false, true, "v");
                        Glow(be, new Vector3(s * 0.075f, -0.400f, 0.271f), new Vector3(0.030f, 0.012f, 0.006f), ru);
                    }
                    break;
                case 12: // Sucesores — poda de la maleza
                    mano(0.020f);
                    bozo(0.18f, 0.036f);
                    for (int i = 0; i < 5; i++)
                    {
                        // Block height peaks in the middle: i = 0 and 4 give 0.16, i = 1 and 3
                        // give 0.22, and i = 2 gives 0.28.
                        float block = 0.16f + (2 - Mathf.Abs(i - 2)) * 0.06f;
                        float x = -0.12f + i * 0.06f;
                        // The centre is at -block / 2, so all five blocks start at y 0 and hang
                        // down by their height. Odd blocks sit 0.004 further forward and use lite.
                        Cube(be, new Vector3(x, -block / 2f, 0.239f + (i % 2) * 0.004f), new Vector3(0.050f, block, 0.050f), i % 2 == 0 ? dark : lite, false, false, true, "v");
                        // Each tooth sits 0.012 below its block's lower end. For the middle block
                        // that is y = -0.292.
                        Cube(be, new Vector3(x, -block - 0.012f, 0.239f), new Vector3(0.062f, 0.024f, 0.060f), teeth, false, false, true, "v");
                        // Only the middle, longest block gets a glow on its tooth.
                        if (i == 2)
                            Glow(be, new Vector3(x, -block - 0.012f, 0.270f), new Vector3(0.030f, 0.010f, 0.006f), ru);
                    }
                    break;
            }
        }
    }
}
