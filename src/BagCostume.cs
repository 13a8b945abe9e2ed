/*
 * Builds voxel costumes on a CharacterModel. Apply reads the look's costume number and hands the
 * model to one builder per costume. Each builder attaches coloured boxes to the model's head,
 * torso, arm, leg and hip transforms through the B and R helpers, which wrap VoxelFactory.Cube.
 * Some builders first switch off existing head children with HideHead. Some create a named
 * sub-pivot so a group of boxes can be placed or tilted as one unit. Pieces coloured from the look
 * (Outfit, Hair, Skin) follow the character's own colours, and the rest use fixed hex colours.
 */
using UnityEngine;
using static SelvaNex.VoxelFactory;

namespace SelvaNex
{
    /// <summary>
    /// Voxel costumes: each costume adds its own set of cubes to the character model's parts.
    /// </summary>
    public static class BagCostume
    {
        /// <summary>
        /// Costume ids that Apply matches against look.costume; any other value, including 0, falls
        /// through the switch and adds nothing.
        /// </summary>
        public const int Baker = 1, Granny = 2, Pigeon = 3, Can = 4, Intern = 5, Goblin = 6, Slime = 7, Cat = 8;

        /// <summary>
        /// Short alias for VoxelFactory.Hex, so every builder can write a colour inline as a hex
        /// string.
        /// </summary>
        static Color H(string h) => Hex(h);

        /// <summary>
        /// Every costume box goes through here with the same fixed Cube flags and the name "v";
        /// only position, size, colour and glow vary. Position and size are local to p, so a box
        /// moves with the body part it is attached to.
        /// </summary>
        static GameObject B(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false)
        { return Cube(p, pos, size, c, glow, false, true, "v"); }

        /// <summary>
        /// Makes the box through B, then replaces its local rotation with the given Euler angles.
        /// Because the rotation is local, a box under a tilted pivot such as the intern's hat adds
        /// its own angle on top of the pivot's tilt.
        /// </summary>
        static GameObject R(Transform p, Vector3 pos, Vector3 size, Color c, Vector3 euler, bool glow = false)
        { var g = B(p, pos, size, c, glow); g.transform.localRotation = Quaternion.Euler(euler); return g; }

        /// <summary>
        /// Switches off head children instead of destroying them, so the base head geometry stays
        /// in the hierarchy but is not drawn.
        /// </summary>
        static void HideHead(CharacterModel m, bool all)
        {
            // A model without a head is left as it is.
            if (m.head == null) return;
            // With all false the loop starts at index 5, so children 0 to 4 stay visible; for
            // example, a head with 8 children loses only children 5, 6 and 7. Callers run this
            // before adding any boxes, so only the children present at that moment are affected.
            for (int i = all ? 0 : 5; i < m.head.childCount; i++) m.head.GetChild(i).gameObject.SetActive(false);
        }

        public static void Apply(CharacterModel m, CharacterLook look)
        {
            // A missing model or look means no costume is applied.
            if (m == null || look == null) return;
            switch (look.costume)
            {
                case Baker: BakerC(m, look); break;
                case Granny: GrannyC(m, look); break;
                case Pigeon: PigeonC(m, look); break;
                case Can: CanC(m, look); break;
                case Intern: InternC(m, look); break;
                case Goblin: GoblinC(m, look); break;
                case Slime: SlimeC(m, look); break;
                case Cat: CatC(m, look); break;
            }
        }

        // ——— baker: round belly, apron, white cap ———
        static void BakerC(CharacterModel m, CharacterLook look)
        {
            // Both white and cap are cream tones. The white layers form the cap body, and the cap
            // colour is reused on the apron pocket.
            Color white = H("f6efe0"), cap = H("e4e2da"), eye = H("3a2418");
            Transform head = m.head;
            // The flat band at y 0.52 is the hat brim. The four white boxes above it, offset left,
            // right and centre, build up the hat crown.
            B(head, new Vector3(0f, 0.52f, 0f), new Vector3(0.54f, 0.12f, 0.52f), cap);
            B(head, new Vector3(0f, 0.74f, 0f), new Vector3(0.6f, 0.34f, 0.56f), white);
            B(head, new Vector3(-0.16f, 0.9f, 0.05f), new Vector3(0.3f, 0.22f, 0.3f), white);
            B(head, new Vector3(0.15f, 0.92f, -0.04f), new Vector3(0.32f, 0.24f, 0.32f), white);
            B(head, new Vector3(0f, 0.98f, 0.02f), new Vector3(0.28f, 0.16f, 0.28f), white);
            B(head, new Vector3(0f, 0.17f, 0.27f), new Vector3(0.30f, 0.07f, 0.05f), eye);
            // The s loop mirrors each piece left and right. With s = -1 the brow sits at x -0.18
            // rolled -25°, and with s = 1 it sits at x 0.18 rolled +25°.
            foreach (float s in new[] { -1f, 1f })
            {
                R(head, new Vector3(s * 0.18f, 0.19f, 0.26f), new Vector3(0.10f, 0.06f, 0.05f), eye, new Vector3(0, 0, s * 25f));
                B(head, new Vector3(s * 0.23f, 0.23f, 0.25f), new Vector3(0.05f, 0.05f, 0.04f), eye);
                B(head, new Vector3(s * 0.15f, 0.20f, 0.255f), new Vector3(0.05f, 0.025f, 0.02f), H("ff4d6d"));
            }
            B(head, new Vector3(0.12f, 0.33f, 0.255f), new Vector3(0.08f, 0.04f, 0.01f), Color.white);

            Transform t = m.torso;
            // The apron front sits at z 0.205, just ahead of the torso. Its pocket and patch are
            // pushed to z 0.222 and 0.223 so they show in front of it.
            B(t, new Vector3(0f, 0.22f, 0.205f), new Vector3(0.5f, 0.46f, 0.03f), white);
            B(t, new Vector3(0f, 0.12f, 0.222f), new Vector3(0.22f, 0.12f, 0.01f), cap);
            B(t, new Vector3(-0.12f, 0.34f, 0.223f), new Vector3(0.10f, 0.08f, 0.01f), H("f6efe0"));
            foreach (float s in new[] { -1f, 1f }) B(t, new Vector3(s * 0.2f, 0.52f, 0.2f), new Vector3(0.05f, 0.14f, 0.03f), white);
            // This wider, deeper box in the look's Outfit colour sits behind the apron at z 0.15
            // and forms the round belly, so it takes the character's chosen clothing colour.
            B(t, new Vector3(0f, 0.18f, 0.15f), new Vector3(0.56f, 0.32f, 0.12f), look.Outfit);
        }

        // ——— Granny: round dome, blue rinse, pearls, cardigan ———
        static void GrannyC(CharacterModel m, CharacterLook look)
        {
            Color hair = look.Hair, cardi = H("ff8ac8"), pearl = H("6ac8ff");
            Transform head = m.head;
            // The bun sits behind and above the head. The second, smaller box is lightened 20%
            // toward white and gives the bun a highlight.
            B(head, new Vector3(0f, 0.60f, -0.12f), new Vector3(0.26f, 0.22f, 0.24f), hair);
            B(head, new Vector3(0f, 0.66f, -0.14f), new Vector3(0.20f, 0.12f, 0.18f), Color.Lerp(hair, Color.white, 0.2f));
            // Two thin rods meet at the bun centre, both pitched 20° and yawed +45° and -45°. This
            // crosses them in an X through the bun.
            R(head, new Vector3(0f, 0.66f, -0.14f), new Vector3(0.03f, 0.03f, 0.5f), H("d8dce8"), new Vector3(20f, 45f, 0));
            R(head, new Vector3(0f, 0.66f, -0.14f), new Vector3(0.03f, 0.03f, 0.5f), H("d8dce8"), new Vector3(20f, -45f, 0));
            B(head, new Vector3(0.18f, 0.72f, 0.04f), new Vector3(0.06f, 0.06f, 0.06f), cardi);
            B(head, new Vector3(-0.18f, 0.72f, -0.32f), new Vector3(0.06f, 0.06f, 0.06f), pearl);
            foreach (float s in new[] { -1f, 1f })
            {
                // Each lens is a frame box with a glowing box just in front of it (z 0.265 and
                // 0.27). The extra box at x 0 is the bridge between the lenses.
                B(head, new Vector3(s * 0.11f, 0.22f, 0.265f), new Vector3(0.14f, 0.12f, 0.015f), H("c8a040"));
                B(head, new Vector3(s * 0.11f, 0.22f, 0.27f), new Vector3(0.10f, 0.08f, 0.01f), H("cfe8ff"), true);
            }
            B(head, new Vector3(0f, 0.23f, 0.27f), new Vector3(0.06f, 0.02f, 0.01f), H("c8a040"));

            Transform t = m.torso;
            B(t, new Vector3(0f, 0.5f, 0f), new Vector3(0.62f, 0.14f, 0.42f), cardi);
            // The five buttons alternate colour by i % 2. For i = -2, 0 and 2 the result is 0, so
            // they use plain cardigan pink. For i = -1 and 1, C# returns -1 and 1, so they are
            // lightened 40% toward white.
            for (int i = -2; i <= 2; i++) B(t, new Vector3(i * 0.12f, 0.42f, 0.2f), new Vector3(0.08f, 0.08f, 0.03f), i % 2 == 0 ? cardi : Color.Lerp(cardi, Color.white, 0.4f));
            B(t, new Vector3(0f, 0.3f, 0.2f), new Vector3(0.22f, 0.14f, 0.03f), cardi);
            // The pearls sit at y = 0.50 - |i| × 0.01: 0.50 in the centre and 0.48 at i = ±2. This
            // gives a shallow curve with the ends lower.
            for (int i = -2; i <= 2; i++)
                B(t, new Vector3(i * 0.05f, 0.50f - Mathf.Abs(i) * 0.01f, 0.205f), new Vector3(0.035f, 0.035f, 0.03f), H("fffaf0"));
            // The yarn prop is attached to its own pivot on the hips, to the right and forward,
            // and is tinted with the pearl colour.
            BagProps.Yarn(Pivot(m.hips, new Vector3(0.24f, -0.05f, 0.12f), "Novelo"), pearl, 0.18f);
        }

        // ——— Pigeon: compact barrel, gray/teal, head mask, stubby legs + tail fan ———
        static void PigeonC(CharacterModel m, CharacterLook look)
        {
            // HideHead with all true hides every original head child, because the boxes below
            // replace the whole head.
            HideHead(m, all: true);
            Color feather = H("3c3a48"), belly = H("6e6c80"), neck = H("788aa6"), beak = H("2a1f18");
            Color eye = H("8ff36a"), wing = H("5e6678");
            Transform head = m.head;
            // small bird head
            B(head, new Vector3(0, 0.27f, 0), new Vector3(0.52f, 0.48f, 0.52f), feather);
            B(head, new Vector3(0, 0.20f, 0.04f), new Vector3(0.56f, 0.30f, 0.46f), belly);
            B(head, new Vector3(0, 0.02f, 0), new Vector3(0.44f, 0.14f, 0.42f), neck);
            B(head, new Vector3(0, -0.03f, 0.03f), new Vector3(0.38f, 0.08f, 0.38f), H("a86ac8"));
            B(head, new Vector3(0, 0.22f, 0.33f), new Vector3(0.12f, 0.08f, 0.16f), beak);
            B(head, new Vector3(0, 0.20f, 0.42f), new Vector3(0.08f, 0.05f, 0.08f), H("d06a2a"));
            B(head, new Vector3(0, 0.27f, 0.30f), new Vector3(0.10f, 0.05f, 0.08f), H("f2f2ea"));
            foreach (float s in new[] { -1f, 1f })
            {
                // Each eye stacks three boxes, each a little further forward: a glowing iris, a
                // dark pupil and a tiny glowing highlight.
                B(head, new Vector3(s * 0.2f, 0.32f, 0.20f), new Vector3(0.1f, 0.1f, 0.06f), eye, true);
                B(head, new Vector3(s * 0.21f, 0.32f, 0.235f), new Vector3(0.05f, 0.05f, 0.02f), H("140f14"));
                B(head, new Vector3(s * 0.19f, 0.345f, 0.24f), new Vector3(0.02f, 0.02f, 0.01f), Color.white, true);
            }
            Color mask = H("16141c");
            // The dark mask is two stepped blocks with a slightly darker, wider brim at y 0.49,
            // plus a small red patch on the front.
            B(head, new Vector3(0, 0.56f, 0), new Vector3(0.50f, 0.18f, 0.50f), mask);
            B(head, new Vector3(0, 0.66f, 0), new Vector3(0.36f, 0.08f, 0.36f), mask);
            B(head, new Vector3(0, 0.49f, 0.08f), new Vector3(0.6f, 0.04f, 0.62f), Color.Lerp(mask, Color.black, 0.12f));
            B(head, new Vector3(0, 0.60f, 0.255f), new Vector3(0.12f, 0.08f, 0.01f), H("ff5a4a"));

            Transform t = m.torso;
            B(t, new Vector3(0, 0.35f, 0.17f), new Vector3(0.6f, 0.46f, 0.08f), belly);
            B(t, new Vector3(0, 0.55f, 0.15f), new Vector3(0.5f, 0.1f, 0.1f), neck);
            foreach (var arm in new[] { m.armL, m.armR })
            {
                // The side sign comes from which arm is being dressed: +1 for armR and -1 for
                // armL. Wings and feather tips mirror outward.
                float s = arm == m.armR ? 1 : -1;
                B(arm, new Vector3(s * 0.13f, -0.30f, -0.04f), new Vector3(0.08f, 0.50f, 0.34f), wing);
                // The three feather tips step down and back from the wing. Their y values are
                // -0.50, -0.56 and -0.62, and their z values are -0.12, -0.16 and -0.20.
                for (int i = 0; i < 3; i++) B(arm, new Vector3(s * 0.15f, -0.50f - i * 0.06f, -0.12f - i * 0.04f), new Vector3(0.06f, 0.10f, 0.12f), H("3e4454"));
            }
            // Tail fan. For i = 0, 1 and 2, x is -0.12, 0 and 0.12, and yaw is -18°, 0° and 18°,
            // all pitched -25°. Only the middle feather uses the wing colour.
            for (int i = 0; i < 3; i++)
                R(m.hips, new Vector3((i - 1) * 0.12f, 0.05f, -0.28f), new Vector3(0.1f, 0.04f, 0.3f), i == 1 ? wing : feather, new Vector3(-25, (i - 1) * 18, 0));
            // Each leg gets three toes at x -0.07, 0 and 0.07, pointing forward near the bottom of
            // the leg.
            foreach (var leg in new[] { m.legL, m.legR })
                for (int i = -1; i <= 1; i++) B(leg, new Vector3(i * 0.07f, -0.76f, 0.24f), new Vector3(0.05f, 0.04f, 0.16f), H("d08a2a"));
        }

        // ——— can: tall cylinder, red band, pull tab ———
        static void CanC(CharacterModel m, CharacterLook look)
        {
            HideHead(m, all: true);
            Color metal = H("c8ccd4"), label = H("e8ecf2"), black = H("22141a"), red = H("e84848");
            Transform head = m.head;
            // Pairs of equal boxes, one turned 45° about y, overlap into an eight-sided outline.
            // This approximates the can's round body, and the same trick is used for the red band
            // and the arm rims.
            B(head, new Vector3(0, 0.30f, 0), new Vector3(0.46f, 0.62f, 0.46f), metal);
            R(head, new Vector3(0, 0.30f, 0), new Vector3(0.46f, 0.62f, 0.46f), label, new Vector3(0, 45, 0));
            B(head, new Vector3(0, 0.3f, 0), new Vector3(0.50f, 0.20f, 0.50f), red);
            R(head, new Vector3(0, 0.3f, 0), new Vector3(0.50f, 0.20f, 0.50f), red, new Vector3(0, 45, 0));
            B(head, new Vector3(0, 0.30f, 0.26f), new Vector3(0.30f, 0.05f, 0.01f), Color.white);
            B(head, new Vector3(0, 0.48f, 0.24f), new Vector3(0.34f, 0.08f, 0.03f), H("e67a6e"));
            // These two small glowing boxes sit side by side at x ±0.08 on the front strip.
            foreach (float s in new[] { -0.08f, 0.08f }) B(head, new Vector3(s, 0.48f, 0.26f), new Vector3(0.06f, 0.04f, 0.01f), H("5ad8ff"), true);
            // The can top is a dark lid, a pale plate and a pull tab pitched -20°.
            B(head, new Vector3(0, 0.62f, 0), new Vector3(0.42f, 0.03f, 0.42f), black);
            B(head, new Vector3(0.04f, 0.65f, 0.06f), new Vector3(0.14f, 0.02f, 0.08f), label);
            R(head, new Vector3(0.06f, 0.67f, 0.12f), new Vector3(0.06f, 0.02f, 0.08f), black, new Vector3(-20, 0, 0));
            B(head, new Vector3(-0.2f, 0.16f, 0.16f), new Vector3(0.06f, 0.08f, 0.04f), black);
            B(head, new Vector3(0.17f, 0.42f, -0.18f), new Vector3(0.06f, 0.06f, 0.05f), black);
            // The plume rises and leans back. For i = 0 to 3, y goes from 0.72 to 0.84, z from
            // -0.06 to -0.24 and pitch from -30° to -60°. The colour fades from red toward cream
            // by 0, 0.2, 0.4 and 0.6.
            for (int i = 0; i < 4; i++)
                R(head, new Vector3(0, 0.72f + i * 0.04f, -0.06f - i * 0.06f), new Vector3(0.05f, 0.12f, 0.08f), Color.Lerp(red, H("fff5e0"), i * 0.2f), new Vector3(-30 - i * 10, 0, 0));

            Transform t = m.torso;
            B(t, new Vector3(0, 0.32f, 0.20f), new Vector3(0.58f, 0.50f, 0.04f), label);
            // Three thin dark stripes cross the torso label at y 0.15, 0.29 and 0.43.
            for (int i = 0; i < 3; i++) B(t, new Vector3(0, 0.15f + i * 0.14f, 0.225f), new Vector3(0.58f, 0.02f, 0.01f), black);
            foreach (var a in new[] { m.armL, m.armR })
            {
                // Each arm gets a red octagonal rim with a small lighter cap on top.
                B(a, new Vector3(0, 0f, 0), new Vector3(0.34f, 0.06f, 0.34f), red);
                R(a, new Vector3(0, 0f, 0), new Vector3(0.34f, 0.06f, 0.34f), red, new Vector3(0, 45, 0));
                B(a, new Vector3(0, 0.035f, 0f), new Vector3(0.20f, 0.02f, 0.20f), H("ffe0a0"));
            }
        }

        // ——— intern: tall orange hat, glasses, tie ———
        static void InternC(CharacterModel m, CharacterLook look)
        {
            Color orange = H("d06a2a"), hat = H("2a1f18"), yellow = H("ffe04a");
            Transform head = m.head;
            // The hat gets its own pivot rolled -14° about z. Every hat box is placed in that
            // tilted frame, so changing this one rotation tilts the whole hat together.
            Transform hatP = Pivot(head, new Vector3(0.04f, 0.5f, 0), "Chapeu"); hatP.localRotation = Quaternion.Euler(0, 0, -14);
            // The brim is at the pivot origin. Orange tiers narrow and shift right as they rise to
            // a bent tip rolled -40°, with a glowing ball at the end. The yellow boxes are a band
            // and two glowing marks.
            B(hatP, new Vector3(0, 0f, 0), new Vector3(0.86f, 0.06f, 0.82f), hat);
            B(hatP, new Vector3(0, 0.18f, 0), new Vector3(0.50f, 0.32f, 0.50f), orange);
            B(hatP, new Vector3(0.02f, 0.44f, 0), new Vector3(0.36f, 0.26f, 0.36f), orange);
            B(hatP, new Vector3(0.08f, 0.64f, 0), new Vector3(0.24f, 0.20f, 0.24f), orange);
            R(hatP, new Vector3(0.2f, 0.78f, 0), new Vector3(0.14f, 0.18f, 0.14f), orange, new Vector3(0, 0, -40));
            B(hatP, new Vector3(0.3f, 0.84f, 0), new Vector3(0.08f, 0.08f, 0.08f), yellow, true);
            B(hatP, new Vector3(0, 0.08f, 0), new Vector3(0.52f, 0.06f, 0.52f), yellow);
            B(hatP, new Vector3(-0.1f, 0.30f, 0.255f), new Vector3(0.10f, 0.10f, 0.01f), yellow, true);
            B(hatP, new Vector3(0.12f, 0.50f, 0.185f), new Vector3(0.06f, 0.06f, 0.01f), yellow, true);
            foreach (float s in new[] { -1f, 1f })
            {
                // Glasses use the same frame-then-lens layering as Granny's, pushed slightly
                // further forward.
                B(head, new Vector3(s * 0.11f, 0.26f, 0.262f), new Vector3(0.14f, 0.13f, 0.015f), H("2a1f18"));
                B(head, new Vector3(s * 0.11f, 0.26f, 0.268f), new Vector3(0.10f, 0.09f, 0.01f), H("fafafa"), true);
            }
            B(head, new Vector3(0f, 0.27f, 0.268f), new Vector3(0.06f, 0.02f, 0.01f), H("8a5a1a"));

            Transform t = m.torso;
            // Two brown strips hang from the collar at x ±0.08, rolled ±18°, so they lean toward
            // each other.
            foreach (float s in new[] { -1f, 1f })
                R(t, new Vector3(s * 0.08f, 0.46f, 0.20f), new Vector3(0.03f, 0.24f, 0.02f), H("7a4a1a"), new Vector3(0, 0, s * 18));
            B(t, new Vector3(0f, 0.30f, 0.215f), new Vector3(0.16f, 0.20f, 0.02f), Color.white);
            B(t, new Vector3(0f, 0.36f, 0.226f), new Vector3(0.16f, 0.05f, 0.01f), H("2a78e0"));
            B(t, new Vector3(-0.03f, 0.27f, 0.226f), new Vector3(0.06f, 0.07f, 0.01f), H("d06a2a"));
            // The long hips box in the look's Outfit colour covers the legs down to y -0.82, where
            // a yellow hem finishes it.
            B(m.hips, new Vector3(0f, -0.40f, 0f), new Vector3(0.62f, 0.80f, 0.40f), look.Outfit);
            B(m.hips, new Vector3(0f, -0.82f, 0.02f), new Vector3(0.68f, 0.06f, 0.46f), yellow);
        }

        // ——— goblin: big ears, red cap ———
        static void GoblinC(CharacterModel m, CharacterLook look)
        {
            // The ears and arm pieces use the look's Skin colour. skinS darkens it 25% for the
            // brows.
            Color skin = look.Skin, skinS = Color.Lerp(skin, Color.black, 0.25f);
            Transform head = m.head;
            foreach (float s in new[] { -1f, 1f })
            {
                // Each ear is an inner slab rolled s × 12° and an outer tip further out rolled s ×
                // 18°. This bends the ear upward as it goes out, with a pink inner strip slightly
                // in front.
                R(head, new Vector3(s * 0.36f, 0.32f, -0.02f), new Vector3(0.3f, 0.12f, 0.08f), skin, new Vector3(0, 0, s * 12));
                R(head, new Vector3(s * 0.52f, 0.36f, -0.02f), new Vector3(0.18f, 0.08f, 0.06f), skin, new Vector3(0, 0, s * 18));
                R(head, new Vector3(s * 0.38f, 0.32f, 0.02f), new Vector3(0.2f, 0.06f, 0.02f), H("e88a8a"), new Vector3(0, 0, s * 12));
                B(head, new Vector3(s * 0.09f, 0.14f, 0.27f), new Vector3(0.04f, 0.07f, 0.03f), H("4a3018"));
            }
            B(head, new Vector3(0f, 0.4f, 0f), new Vector3(0.54f, 0.08f, 0.52f), H("e84848"));
            B(head, new Vector3(0.1f, 0.4f, 0.265f), new Vector3(0.12f, 0.05f, 0.01f), Color.white);
            // The brows use the opposite roll sign from the ears, s × -15°, so they slant the
            // other way.
            foreach (float s in new[] { -1f, 1f })
                R(head, new Vector3(s * 0.11f, 0.33f, 0.262f), new Vector3(0.14f, 0.035f, 0.01f), skinS, new Vector3(0, 0, s * -15));

            Transform t = m.torso;
            foreach (float s in new[] { -1f, 1f })
            {
                // Chest plates are lightened 8% and the four belly blocks are darkened 8% from
                // Skin. This gives shading without any fixed colour.
                B(t, new Vector3(s * 0.20f, 0.40f, 0.17f), new Vector3(0.20f, 0.14f, 0.06f), Color.Lerp(skin, Color.white, 0.08f));
                B(t, new Vector3(s * 0.08f, 0.20f, 0.19f), new Vector3(0.10f, 0.08f, 0.03f), Color.Lerp(skin, Color.black, 0.08f));
                B(t, new Vector3(s * 0.08f, 0.10f, 0.19f), new Vector3(0.1f, 0.08f, 0.03f), Color.Lerp(skin, Color.black, 0.08f));
            }
            foreach (var a in new[] { m.armL, m.armR })
            {
                B(a, new Vector3(0f, -0.22f, 0.04f), new Vector3(0.28f, 0.16f, 0.24f), skin);
                B(a, new Vector3(0f, -0.50f, 0f), new Vector3(0.26f, 0.08f, 0.27f), H("e84848"));
            }
        }

        // ——— slime: big round head, swirl, ring light, smile ———
        static void SlimeC(CharacterModel m, CharacterLook look)
        {
            // Everything on the original head is hidden, then a new head is built from Skin-based
            // shades. brownL is 35% lighter and teal is 15% darker.
            HideHead(m, all: true);
            Color brown = look.Skin, brownL = Color.Lerp(brown, Color.white, 0.35f), teal = Color.Lerp(brown, Color.black, 0.15f);
            Transform head = m.head;
            B(head, new Vector3(0, 0.24f, 0), new Vector3(0.60f, 0.44f, 0.56f), brown);
            B(head, new Vector3(0, 0.48f, 0), new Vector3(0.44f, 0.16f, 0.42f), brown);
            B(head, new Vector3(0, 0.58f, -0.02f), new Vector3(0.22f, 0.10f, 0.22f), brownL);
            B(head, new Vector3(-0.17f, 0.42f, 0.24f), new Vector3(0.10f, 0.06f, 0.06f), Color.white, true);
            B(head, new Vector3(-0.22f, 0.32f, 0.27f), new Vector3(0.04f, 0.04f, 0.02f), Color.white, true);
            B(head, new Vector3(0, 0.02f, 0), new Vector3(0.66f, 0.06f, 0.6f), teal);
            // The drips along the head's lower edge alternate in length. For even i (-2, 0, 2), y
            // is -0.07. For odd i, y is -0.04, since in C# -1 % 2 is -1, not 0.
            for (int i = -2; i <= 2; i++) B(head, new Vector3(i * 0.13f, -0.04f - (i % 2 == 0 ? 0.03f : 0f), 0.27f), new Vector3(0.06f, 0.08f, 0.05f), teal);
            foreach (float s in new[] { -1f, 1f })
            {
                // Each eye is a dark block with a glowing highlight set slightly up, inward and
                // forward of it.
                B(head, new Vector3(s * 0.13f, 0.28f, 0.285f), new Vector3(0.12f, 0.16f, 0.02f), H("14101c"));
                B(head, new Vector3(s * 0.11f, 0.32f, 0.297f), new Vector3(0.045f, 0.05f, 0.01f), Color.white, true);
            }
            B(head, new Vector3(0f, 0.15f, 0.285f), new Vector3(0.16f, 0.04f, 0.02f), H("14101c"));
            B(head, new Vector3(0, 0.13f, 0.29f), new Vector3(0.08f, 0.04f, 0.01f), H("e05a8a"));
            Color swirl = H("fff6ea");
            B(head, new Vector3(0, 0.52f, -0.04f), new Vector3(0.46f, 0.14f, 0.44f), swirl);
            B(head, new Vector3(0, 0.47f, -0.30f), new Vector3(0.34f, 0.04f, 0.22f), Color.Lerp(swirl, Color.black, 0.15f));
            B(head, new Vector3(0, 0.60f, -0.04f), new Vector3(0.06f, 0.03f, 0.06f), Color.white);
            B(head, new Vector3(0, 0.43f, 0.27f), new Vector3(0.36f, 0.06f, 0.02f), H("e05a8a"));

            foreach (float s in new[] { -1f, 1f })
            {
                B(m.torso, new Vector3(s * 0.30f, 0.45f, 0.16f), new Vector3(0.08f, 0.14f, 0.06f), teal);
                B(m.hips, new Vector3(s * 0.22f, -0.12f, 0.17f), new Vector3(0.06f, 0.12f, 0.05f), teal);
            }
            // The ring is built on its own pivot behind and above the torso, so its ten segments
            // and stand move as one group.
            Transform halo = Pivot(m.torso, new Vector3(0f, 0.75f, -0.34f), "RingLight");
            for (int i = 0; i < 10; i++)
            {
                // Segments are spaced 36° apart on a circle of radius 0.38 in the pivot's x-y
                // plane. Rolling each by its angle plus 90° lays its long x side along the
                // tangent. For i = 0, a = 0 puts the segment at (0.38, 0) standing vertical.
                float a = i / 10f * Mathf.PI * 2f;
                R(halo, new Vector3(Mathf.Cos(a) * 0.38f, Mathf.Sin(a) * 0.38f, 0), new Vector3(0.16f, 0.06f, 0.04f), H("fffbe8"), new Vector3(0, 0, a * Mathf.Rad2Deg + 90f), true);
            }
            // The thin stand hangs below the ring centre at y -0.5.
            B(halo, new Vector3(0, -0.5f, 0.02f), new Vector3(0.04f, 0.3f, 0.04f), H("8a6a3a"));
        }

        // ——— cat: pointed ears, muzzle, tail, chef hat ———
        static void CatC(CharacterModel m, CharacterLook look)
        {
            // With all false, the first five head children stay visible and only the later ones
            // are hidden, so part of the base head remains under the cat features.
            HideHead(m, all: false);
            Color fur = look.Skin, furS = Color.Lerp(fur, Color.black, 0.18f), white = H("fff6ea"), inner = H("ff9ab0");
            Transform head = m.head;
            B(head, new Vector3(0f, 0.15f, 0.25f), new Vector3(0.26f, 0.14f, 0.06f), white);
            B(head, new Vector3(0f, 0.21f, 0.285f), new Vector3(0.07f, 0.05f, 0.02f), inner);
            B(head, new Vector3(-0.035f, 0.14f, 0.284f), new Vector3(0.05f, 0.02f, 0.01f), H("1a1018"));
            B(head, new Vector3(0.035f, 0.14f, 0.284f), new Vector3(0.05f, 0.02f, 0.01f), H("1a1018"));
            foreach (float s in new[] { -1f, 1f })
            {
                // Each eye is a glowing green base, a tall thin dark slit and a small glowing
                // highlight, layered forward in z.
                B(head, new Vector3(s * 0.12f, 0.3f, 0.255f), new Vector3(0.12f, 0.12f, 0.02f), H("8aff6a"), true);
                B(head, new Vector3(s * 0.12f, 0.3f, 0.268f), new Vector3(0.03f, 0.1f, 0.01f), H("101418"));
                B(head, new Vector3(s * 0.10f, 0.33f, 0.27f), new Vector3(0.025f, 0.025f, 0.01f), Color.white, true);
                // Two whiskers per side at y 0.16 and 0.20 fan apart: the lower one is rolled s ×
                // -8° and the upper one s × 8°.
                for (int i = 0; i < 2; i++) R(head, new Vector3(s * 0.25f, 0.16f + i * 0.04f, 0.26f), new Vector3(0.24f, 0.012f, 0.012f), white, new Vector3(0, 0, s * (i == 0 ? -8 : 8)));
                // Each ear is two stacked fur blocks with a pink inner patch slightly forward.
                B(head, new Vector3(s * 0.15f, 0.55f, 0f), new Vector3(0.16f, 0.12f, 0.1f), fur);
                B(head, new Vector3(s * 0.16f, 0.64f, 0f), new Vector3(0.10f, 0.08f, 0.08f), fur);
                B(head, new Vector3(s * 0.15f, 0.56f, 0.04f), new Vector3(0.08f, 0.07f, 0.03f), inner);
            }
            // Three dark stripes on the forehead, at x -0.07, 0 and 0.07.
            for (int i = -1; i <= 1; i++) B(head, new Vector3(i * 0.07f, 0.44f, 0.245f), new Vector3(0.03f, 0.08f, 0.02f), furS);
            // The chef hat sits on its own pivot tilted -10° in pitch and 8° in roll, so both of
            // its boxes lean together.
            Transform hat = Pivot(head, new Vector3(0f, 0.52f, -0.06f), "Touca"); hat.localRotation = Quaternion.Euler(-10, 0, 8);
            B(hat, Vector3.zero, new Vector3(0.24f, 0.08f, 0.24f), H("e4e2da"));
            B(hat, new Vector3(0, 0.14f, 0), new Vector3(0.30f, 0.2f, 0.30f), white);

            Transform t = m.torso;
            B(t, new Vector3(0f, 0.30f, 0.20f), new Vector3(0.60f, 0.52f, 0.03f), white);
            // Two columns of three pink buttons at x ±0.09, at y 0.18, 0.30 and 0.42.
            for (int i = 0; i < 3; i++)
                foreach (float s in new[] { -1f, 1f })
                    B(t, new Vector3(s * 0.09f, 0.18f + i * 0.12f, 0.22f), new Vector3(0.04f, 0.04f, 0.01f), inner);
            B(t, new Vector3(0f, 0.56f, 0.15f), new Vector3(0.36f, 0.08f, 0.14f), H("e84848"));
            // The red collar box and a small tab rolled 20° form the neckerchief.
            R(t, new Vector3(0.06f, 0.48f, 0.21f), new Vector3(0.1f, 0.12f, 0.02f), H("e84848"), new Vector3(0, 0, 20));
            Transform tail = Pivot(m.hips, new Vector3(0f, 0.05f, -0.22f), "Rabo");
            // Tail segments rise 0.1 each. z is -i × 0.07 for i ≤ 2, then (i - 2) × 0.04 is added
            // back: i = 3 gives -0.17 and i = 4 gives -0.20, so the tip curls forward. Only the
            // last segment is white.
            for (int i = 0; i < 5; i++) B(tail, new Vector3(0, i * 0.1f, -i * 0.07f + (i > 2 ? (i - 2) * 0.04f : 0)), new Vector3(0.09f, 0.12f, 0.09f), i == 4 ? white : fur);
            // The tail pivot is stored in the model's tail field, so code holding the model can
            // reach the whole tail through one transform.
            m.tail = tail;
        }
    }
}
