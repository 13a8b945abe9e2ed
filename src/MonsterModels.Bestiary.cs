using UnityEngine;

namespace SelvaNex
{
    // =======================================================
    // BESTIARY BODIES — monsters with their own box-built
    // silhouettes, coloured from the MonsterDef palette
    // (color, color2, fx):
    //
    //   ShadowStag    — spindle-legged, backswept blade antlers,
    //                   ember eyes, a floating wisp mote.
    //   ThornBeast    — low-slung beast, ridge of thorn plates,
    //                   wide hugging legs.
    //   LunarMoth     — floating body with fanned wings, antennae
    //                   and glowing wing spots.
    //   AmberSentinel — a squat armoured bastion with amber inlays.
    //   FallenArcher  — hooded, cloaked archer carrying a bow.
    // =======================================================
    public static partial class MonsterModels
    {
        // ---------------------------------------------------
        // 1. SHADOW STAG — blade antlers, floating wisp mote.
        // ---------------------------------------------------
        static CharacterModel ShadowStag(Transform root, MonsterDef d)
        {
            float A = 0.95f;
            CharacterModel m = Skeleton(root, A + 0.15f);
            Color bodyCol  = d.color;
            Color bodyDark = Color.Lerp(d.color, Color.black, 0.35f);
            Color bodyLite = Color.Lerp(d.color, Color.white, 0.18f);
            Color hornCol  = d.color2;
            Color eyeCol   = d.fx;
            Color wispHot  = Color.Lerp(d.fx, Color.white, 0.5f);

            Transform T = m.torso;
            B(T, new Vector3(0, 0.08f, 0.35f), new Vector3(0.62f, 0.62f, 0.6f),
              bodyCol, false);                                                 // forequarters
            B(T, new Vector3(0, 0.02f, -0.1f), new Vector3(0.56f, 0.52f, 0.7f), bodyDark, false);
            B(T, new Vector3(0, 0.06f, -0.52f), new Vector3(0.6f, 0.58f, 0.42f), bodyCol, false); // haunch
            B(T, new Vector3(0, -0.2f, 0), new Vector3(0.46f, 0.12f, 1.0f), bodyLite, false);
            for (int i = 0; i < 5; i++)                                        // dorsal embers
                B(T, new Vector3(i % 2 == 0 ? 0.18f : -0.15f, 0.30f, 0.30f - i * 0.20f),
                  new Vector3(0.08f, 0.03f, 0.08f), eyeCol, true);
            for (int i = 0; i < 4; i++)                                        // layered chest fringe
                B(T, new Vector3(0, -0.05f - i * 0.07f, 0.66f - 0.0f),
                  new Vector3(0.36f - i * 0.06f, 0.10f, 0.08f), bodyDark, false);
                

            m.tail = P(T, new Vector3(0, 0.25f, -0.74f), "Tail");
            B(m.tail, new Vector3(0, -0.06f, -0.06f), new Vector3(0.14f, 0.20f, 0.10f), bodyLite, false);

            QuadLegs(m, 0.20f, 0.40f, -0.50f, A, 0.13f,
                bodyCol, bodyDark, C("1a141e"));

            // Head: long snout, ears back — and the antlers are the point.
            m.head.localPosition = new Vector3(0, 0.62f, 0.72f);
            Transform HD = m.head;
            B(HD, new Vector3(0, -0.30f, -0.08f), new Vector3(0.28f, 0.5f, 0.28f), bodyCol, false); // neck bridge
            B(HD, new Vector3(0, 0.02f, 0.06f), new Vector3(0.30f, 0.30f, 0.36f), bodyCol, false);
            B(HD, new Vector3(0, -0.04f, 0.3f), new Vector3(0.20f, 0.18f, 0.24f), bodyLite, false); // long blade muzzle
            B(HD, new Vector3(0, -0.02f, 0.43f), new Vector3(0.10f, 0.06f, 0.03f), C("120c14"), false);
            foreach (float s in new float[] { -1f, 1f })
            {
                B(HD, new Vector3(s * 0.155f, 0.06f, 0.12f), new Vector3(0.020f, 0.06f, 0.10f), // ember eye
                  eyeCol, true);
                B(HD, new Vector3(s * 0.2f, 0.12f, -0.02f), new Vector3(0.20f, 0.07f, 0.06f), bodyDark, false)
                    .transform.localRotation = Quaternion.Euler(0f, s * 15f, s * 20f);                            // ear
                B(HD, new Vector3(s * 0.1f, 0.3f, -0.02f), new Vector3(0.06f, 0.30f, 0.06f), hornCol, false)      // antler beam (up)
                    .transform.localRotation = Quaternion.Euler(-10, 0, s * -20f);
                B(HD, new Vector3(s * 0.24f, 0.52f, -0.06f), new Vector3(0.05f, 0.34f, 0.05f), hornCol, false)    // long fork prong
                    .transform.localRotation = Quaternion.Euler(-15f, 0, s * -38f);
                B(HD, new Vector3(s * 0.16f, 0.62f, 0.06f), new Vector3(0.045f, 0.26f, 0.045f), hornCol, false)   // short brow prong
                    .transform.localRotation = Quaternion.Euler(20f, 0, s * -10f);
                B(HD, new Vector3(s * 0.38f, 0.66f, -0.1f), new Vector3(0.04f, 0.24f, 0.04f), hornCol, false)     // top backswept tine
                    .transform.localRotation = Quaternion.Euler(-20f, 0, s * -60f);
                B(HD, new Vector3(s * 0.43f, 0.75f, -0.1f), new Vector3(0.07f, 0.10f, 0.07f), wispHot, true);     // antler tip glow
                B(HD, new Vector3(s * 0.18f, 0.76f, 0.10f), new Vector3(0.06f, 0.09f, 0.06f), eyeCol, true);      // brow-prong tip glow
            }

            // Floating wisp mote spinning above the head — the stag's identity detail.
            Transform T2 = P(HD, new Vector3(0, 0.6f, -0.02f), "Mote");
            B(T2, Vector3.zero, Vector3.one * 0.080f, wispHot, true);
            var s2 = T2.gameObject.AddComponent<Spinner>();
            s2.speed = new Vector3(0, 90, 0); s2.bobAmount = 0.05f; s2.bobSpeed = 2.2f;

            return m;
        }

        // ---------------------------------------------------
        // 2. THORN BEAST — low coiled beast, thorn-plate crest.
        // ---------------------------------------------------
        static CharacterModel ThornBeast(Transform root, MonsterDef d)
        {
            float A = 0.50f;
            CharacterModel m = Skeleton(root, A + 0.35f);
            Color hide   = d.color;
            Color hideDk = Color.Lerp(d.color, Color.black, 0.35f);
            Color plate  = d.color2;
            Color seed   = d.fx;
            Color bone   = C("d8d0b8");

            Transform T = m.torso;
            B(T, new Vector3(0, 0, 0), new Vector3(1.0f, 0.62f, 1.25f), hideDk, false);     // low squat body
            for (int i = 0; i < 5; i++)                                        // thorn-plate ridge spine
                B(T, new Vector3(0, 0.3f - Mathf.Abs((i - 2)) * 0.04f, 0.48f - i * 0.24f),
                  new Vector3(1.04f - Mathf.Abs(i - 2) * 0.06f, 0.18f, 0.22f),
                  i % 2 == 0 ? plate : Color.Lerp(plate, hide, 0.4f), false);
            for (int side = -1; side <= 1; side++)                             // rows of bone spikes along the back
                for (int k = 0; k < 4; k++)
                    B(T, new Vector3(side * 0.30f, 0.50f + (side == 0 ? 0.06f : 0f),
                            0.40f - k * 0.28f),
                      new Vector3(0.07f, 0.34f + (side == 0 ? 0.12f : 0f), 0.07f),
                      bone, false).transform.localRotation = Quaternion.Euler(-30, 0, side * -25f);

            // bone plate on the ridge, with burning seedling sacs studded along it
            B(T, new Vector3(0.25f, 0.42f, -0.2f), new Vector3(0.3f, 0.08f, 0.30f),
              bone, false);
            for (int i = 0; i < 3; i++)
                B(T, new Vector3(-0.3f + i * 0.3f, 0.47f, -0.35f + i * 0.2f),
                  new Vector3(0.07f, 0.07f, 0.07f), seed, true);

            m.tail = P(T, new Vector3(0, 0.10f, -0.65f), "Tail");             // hooked tail
            for (int i = 0; i < 3; i++)
                B(m.tail, new Vector3(0, 0.02f * i, -0.12f - i * 0.14f),
                  new Vector3(0.22f - i * 0.05f, 0.18f - i * 0.04f, 0.16f),
                  i == 2 ? bone : hideDk, false);

            QuadLegs(m, 0.38f, 0.42f, -0.42f, A, 0.18f,                    // wide hugging stance
                hide, hideDk, C("1a1410"));

            m.head.localPosition = new Vector3(0, 0.05f, 0.72f);
            Transform HD = m.head;
            B(HD, new Vector3(0, 0.00f, 0.10f), new Vector3(0.58f, 0.44f, 0.42f), hideDk, false); // low skull, no neck
            B(HD, new Vector3(0, 0.12f, 0.20f), new Vector3(0.64f, 0.20f, 0.36f), plate, false);  // snout shelf
            B(HD, new Vector3(0, -0.08f, 0.34f), new Vector3(0.36f, 0.22f, 0.20f), hide, false);   // underjaw
            foreach (float s in new float[] { -1f, 1f })
            {
                B(HD, new Vector3(s * 0.20f, -0.06f, 0.42f), new Vector3(0.06f, 0.24f, 0.06f), // canine tusk (down-out)
                  bone, false).transform.localRotation = Quaternion.Euler(-25, 0, s * 25f);
                B(HD, new Vector3(s * 0.17f, 0.04f, 0.32f), new Vector3(0.08f, 0.05f, 0.02f), // eye slit
                  seed, true);
                B(HD, new Vector3(s * 0.26f, 0.28f, 0.10f), new Vector3(0.07f, 0.28f, 0.07f), // big backswept skull spine
                  bone, false).transform.localRotation = Quaternion.Euler(-35, 0, s * -30f);
            }
            return m;
        }

        // ---------------------------------------------------
        // 3. LUNAR MOTH — floating, leaf-fan wings, antennae.
        // ---------------------------------------------------
        static CharacterModel LunarMoth(Transform root, MonsterDef d)
        {
            CharacterModel m = Skeleton(root, 1.5f);
            m.floatBob = 0.32f;
            Color leaf   = d.color;
            Color leafLo = d.color2;
            Color glowC  = d.fx;
            Color body   = C("3a3050");
            Color pale   = C("ece8f4");

            Transform T = m.torso;
            B(T, new Vector3(0, 0.1f, 0.1f), new Vector3(0.34f, 0.34f, 0.34f),  // thorax
              pale, false);
            for (int i = 0; i < 4; i++)                                        // tapered abdomen
                B(T, new Vector3(0, -0.02f - i * 0.03f, -0.18f - i * 0.16f),
                  new Vector3(0.30f - i * 0.05f, 0.26f - i * 0.04f, 0.18f),
                  i % 2 == 0 ? body : Color.Lerp(body, leafLo, 0.35f), false);
            B(T, new Vector3(0, -0.12f, -0.78f), new Vector3(0.07f, 0.07f, 0.07f), leafLo, true); // tail tip pip

            m.head.localPosition = new Vector3(0, 0.18f, 0.36f);
            Transform H = m.head;
            B(H, Vector3.zero, new Vector3(0.24f, 0.22f, 0.20f), body, false);
            foreach (float s in new float[] { -1f, 1f })
            {
                B(H, new Vector3(s * 0.12f, 0.02f, 0.06f), new Vector3(0.12f, 0.15f, 0.13f), // compound eye
                  leafLo, true);
                B(H, new Vector3(s * 0.14f, 0.05f, 0.12f), new Vector3(0.04f, 0.04f, 0.02f), // pupil glint
                  Color.white, true);
                B(H, new Vector3(s * 0.08f, 0.24f, 0.08f), new Vector3(0.025f, 0.32f, 0.025f), // feathery antenna stem
                  pale, false).transform.localRotation = Quaternion.Euler(30f, 0, s * -28f);
                // its little feather barbs along the antenna
                for (int i = 0; i < 4; i++)
                    B(H, new Vector3(s * (0.10f + i * 0.03f), 0.20f + i * 0.06f, 0.10f + i * 0.03f),
                      new Vector3(0.12f, 0.015f, 0.04f), pale, false)
                        .transform.localRotation = Quaternion.Euler(30f, 0, s * -28f);
            }

            // === WINGS: the whole point. Fanned out sideways off the thorax,
            // long hind tails trailing behind. ===
            m.wingL = P(T, new Vector3(-0.15f, 0.18f, 0.05f), "WingL");
            m.wingR = P(T, new Vector3(0.15f, 0.18f, 0.05f), "WingR");
            foreach (Transform wp in new[] { m.wingL, m.wingR })
            {
                float s = wp == m.wingL ? -1f : 1f;
                // forewing — big leading blade, angled out and slightly back
                B(wp, new Vector3(s * 0.62f, 0.05f, 0.10f), new Vector3(1.15f, 0.03f, 0.75f), // fore leaf
                  leaf, false).transform.localRotation = Quaternion.Euler(0f, s * -12f, 0f);
                // hindwing — smaller lower lobe tucked under it, fanned out more
                B(wp, new Vector3(s * 0.48f, -0.01f, -0.50f), new Vector3(0.82f, 0.03f, 0.60f),
                  Color.Lerp(leaf, body, 0.3f), false).transform.localRotation = Quaternion.Euler(0f, s * 18f, 0f);
                // long hind tail trailing astern
                B(wp, new Vector3(s * 0.62f, -0.02f, -1.00f), new Vector3(0.14f, 0.025f, 0.60f),
                  leaf, false).transform.localRotation = Quaternion.Euler(0f, s * 22f, 0f);
                B(wp, new Vector3(s * 0.70f, -0.02f, -1.28f), new Vector3(0.12f, 0.03f, 0.12f), // tail tip pip
                  leafLo, true);
                // deep eyespot high on the wing's leading edge
                B(wp, new Vector3(s * 0.72f, 0.075f, 0.12f), new Vector3(0.26f, 0.02f, 0.26f),
                  C("2a2040"), false);
                B(wp, new Vector3(s * 0.72f, 0.09f, 0.12f), new Vector3(0.14f, 0.02f, 0.14f),
                  glowC, true);
                // a smaller gem set low on the hindwing
                B(wp, new Vector3(s * 0.50f, 0.02f, -0.48f), new Vector3(0.12f, 0.02f, 0.12f),
                  leafLo, true);
                // wing veins fanning out from the body
                for (int i = 0; i < 3; i++)
                    B(wp, new Vector3(s * (0.30f + i * 0.22f), 0.07f, 0.0f + i * 0.08f),
                      new Vector3(0.45f, 0.012f, 0.025f), leafLo, true)
                        .transform.localRotation = Quaternion.Euler(0f, s * (20f - i * 18f), 0f);
                B(wp, new Vector3(s * 0.62f, 0.06f, 0.48f), new Vector3(1.10f, 0.02f, 0.05f), // leading-edge vein
                  pale, false);
            }
            // arms/legs: only small thin tread-hairs — the wings are the creature
            foreach (Transform c in new[] { m.armL, m.armR }) B(c, new Vector3(0, -0.20f, 0.15f),
                new Vector3(0.04f, 0.30f, 0.04f), body, false);
            foreach (Transform c in new[] { m.legL, m.legR }) B(c, new Vector3(0, -0.25f, -0.05f),
                new Vector3(0.04f, 0.30f, 0.04f), body, false);

            // Little dust/light motes circling below the body.
            Transform T2 = P(T, new Vector3(0f, -0.5f, -0.2f), "Dust");
            for (int i = 0; i < 6; i++)
            {
                float a = (float)i / 6f * Mathf.PI * 2f;
                B(T2, new Vector3(Mathf.Cos(a) * 0.6f, -(i % 3) * 0.2f, Mathf.Sin(a) * 0.6f),
                  Vector3.one * 0.05f, i % 2 == 0 ? glowC : leafLo, true);
            }
            var s2 = T2.gameObject.AddComponent<Spinner>();
            s2.speed = new Vector3(0, 60, 0); s2.bobAmount = 0.10f; s2.bobSpeed = 1.4f;


            return m;
        }

        // ---------------------------------------------------
        // 4. AMBER SENTINEL — still reads as a person:
        // a squat walking bastion with glowing amber inlays.
        // ---------------------------------------------------
        static CharacterModel AmberSentinel(Transform root, MonsterDef d)
        {
            CharacterModel m = Skeleton(root, 1.0f);
            Color bronze = d.color;
            Color bronzeD = Color.Lerp(d.color, Color.black, 0.35f);
            Color amber  = d.color2;
            Color amberL = Color.Lerp(d.color2, Color.white, 0.45f);
            Color wood   = C("8a8478");
            Color band   = C("d9b75a");                                        // gold banding
            Color dark   = C("1d1916");

            Transform T = m.torso;
            // A squat boxy suit — solid and low.
            B(T, new Vector3(0, 0.30f, 0), new Vector3(1.0f, 0.95f, 0.66f), bronze, false);
            B(T, new Vector3(0, 0.82f, -0.05f), new Vector3(1.25f, 0.32f, 0.70f), bronzeD, false); // shoulder girdle
            // Rune banding — gilt bars on the slab's front face (four long
            // flutes under a gem ridge).
            B(T, new Vector3(0, 0.35f, 0.34f), new Vector3(0.62f, 0.70f, 0.04f), wood, false); // breastplate
            for (int i = -1; i <= 1; i++)                                      // gem ridge
                B(T, new Vector3(i * 0.2f, 0.66f, 0.365f), new Vector3(0.12f, 0.04f, 0.02f), band, false);
            B(T, new Vector3(0, 0.38f, 0.37f), new Vector3(0.26f, 0.30f, 0.06f), amber, true);            // gem eye badge
            B(T, new Vector3(0, 0.40f, 0.40f), new Vector3(0.12f, 0.14f, 0.03f), amberL, true);
            for (int i = 0; i < 4; i++)                                        // four long flutes, fanned out
                B(T, new Vector3(-0.42f + i * 0.28f, 0.20f + (i % 2) * 0.20f, 0.335f),
                  new Vector3(0.04f, 0.45f, 0.02f), amber, true)
                    .transform.localRotation = Quaternion.Euler(0f, 0f, (i - 1.5f) * 12f);
            B(T, new Vector3(0, 0.98f, -0.1f), new Vector3(1.10f, 0.08f, 0.6f), dark, false);      // rune collar ridge
            foreach (float s in new float[] { -1f, 1f })
            {
                B(T, new Vector3(s * 0.48f, 1.12f, -0.15f), new Vector3(0.10f, 0.5f, 0.10f), // upturned collar fin
                  bronzeD, false).transform.localRotation = Quaternion.Euler(-15f, 0, s * -30f);
                B(T, new Vector3(s * 0.62f, 1.36f, -0.2f), new Vector3(0.30f, 0.2f, 0.30f), dark, false);   // big plate pauldron
                B(T, new Vector3(s * 0.62f, 1.48f, -0.2f), new Vector3(0.10f, 0.1f, 0.10f), amber, true); // its lit rivet
            }

            m.head.localPosition = new Vector3(0, 1.18f, 0.1f);
            Transform H = m.head;
            B(H, Vector3.zero, new Vector3(0.48f, 0.46f, 0.46f), wood, false);            // skull-cap of the heavy helm
            B(H, new Vector3(0, 0.25f, -0.04f), new Vector3(0.36f, 0.12f, 0.42f), Color.Lerp(wood, Color.white, 0.15f), false);
            // Single horizontal eye-slit.
            B(H, new Vector3(0, 0.02f, 0.235f), new Vector3(0.36f, 0.08f, 0.02f), C("1a140c"), false);
            B(H, new Vector3(0, 0.02f, 0.245f), new Vector3(0.28f, 0.035f, 0.01f), amberL, true);
            B(H, new Vector3(0, 0.20f, 0.24f), new Vector3(0.10f, 0.14f, 0.04f), amber, true);       // gem over the slit
            foreach (float s in new float[] { -1f, 1f })
                B(H, new Vector3(s * 0.30f, 0.14f, -0.04f), new Vector3(0.06f, 0.32f, 0.16f), // cheek guard flange
                  band, false).transform.localRotation = Quaternion.Euler(-20, 0, s * -25f);

            // Squared bronze arms set on the slab, with a gilt cuff and a wide gauntlet.
            foreach (Transform a in new[] { m.armL, m.armR })
            {
                float s = a == m.armL ? -1f : 1f;
                a.localPosition = new Vector3(s * 0.72f, 0.82f, 0);
                B(a, new Vector3(0, -0.30f, 0), new Vector3(0.34f, 0.66f, 0.34f), bronze, false);  // square upper arm
                B(a, new Vector3(0, -0.15f, 0), new Vector3(0.40f, 0.16f, 0.40f), band, false);    // gilt cuff low on the upper arm
                B(a, new Vector3(0, -0.78f, 0.04f), new Vector3(0.46f, 0.40f, 0.46f), wood, false); // wide gauntlet
                B(a, new Vector3(s * 0.24f, -0.78f, 0.04f), new Vector3(0.04f, 0.20f, 0.20f),
                  amber, true);                                               // gem inset
            }
            // Heavy, feet planted: shin below the slab, armoured boot below.
            foreach (Transform l in new[] { m.legL, m.legR })
            {
                B(l, new Vector3(0, -0.4f, 0), new Vector3(0.36f, 0.8f, 0.38f), bronzeD, false);  // shin below the slab
                B(l, new Vector3(0, -0.9f, 0.1f), new Vector3(0.44f, 0.2f, 0.56f), wood, false);   // armoured boot
                for (int i = -1; i <= 1; i += 2)                                       // toe rivets
                    B(l, new Vector3(i * 0.18f, -0.95f, 0.30f), new Vector3(0.10f, 0.10f, 0.20f), bronzeD, false);
            }

            return m;
        }

        // ---------------------------------------------------
        // 5. FALLEN ARCHER — hooded and cloaked, a bow hung
        // from the left hand.
        // ---------------------------------------------------
        static CharacterModel FallenArcher(Transform root, MonsterDef d)
        {
            CharacterModel m = Skeleton(root, 0.95f);
            Color cloakC = d.color;
            Color cloakD = Color.Lerp(d.color, Color.black, 0.40f);
            Color emberC = d.color2;
            Color lamedC = d.fx;
            Color gambeson = C("565048");                                                     // cloth under the cuirass
            Color leather  = C("654230");                                                     // tanned leather cuirass
            Color gorget   = C("3a342c");                                                     // darker neck/head straps

            Transform T = m.torso;
            // Close gambeson under it, so the leather's layering reads as armour.
            B(T, new Vector3(0, 0.25f, 0), new Vector3(0.44f, 0.55f, 0.28f), gambeson, false);
            // === LEATHER cuirass over that gambeson ===
            B(T, new Vector3(0, 0.33f, 0.145f), new Vector3(0.36f, 0.36f, 0.03f), leather, false);      // front breastplate plate
            B(T, new Vector3(0.05f, 0.30f, 0.162f), new Vector3(0.03f, 0.30f, 0.01f), lamedC, true).transform.localRotation = Quaternion.Euler(0f, 0f, 20f); // faint glowing gem, off-centre
            B(T, new Vector3(0, 0f, 0.02f), new Vector3(0.48f, 0.08f, 0.32f), cloakD, false);         // flared hem over the waist
            B(T, new Vector3(0.12f, 0f, 0.18f), new Vector3(0.08f, 0.08f, 0.02f), emberC, true);      // fastening stud at that hem
            // Cloak strips hanging down the back.
            for (int i = 0; i < 5; i++)
                B(T, new Vector3(-0.2f + i * 0.1f, -0.05f - (i % 2) * 0.1f, -0.17f),
                  new Vector3(0.10f, 0.95f - (i % 3) * 0.12f, 0.04f),
                  i % 2 == 0 ? cloakC : cloakD, false);
            B(T, new Vector3(0, 0.5f, -0.1f), new Vector3(0.52f, 0.14f, 0.34f), cloakC, false);   // cloak collar across the shoulders
            B(T, new Vector3(0.14f, 0.36f, -0.22f), new Vector3(0.14f, 0.5f, 0.14f), // quiver tube on the back
                gambeson, false).transform.localRotation = Quaternion.Euler(0, 0, -15f);
            for (int i = 0; i < 3; i++)                                               // fletched shaft tips showing at its top
                B(T, new Vector3(0.2f + i * 0.03f, 0.66f, -0.22f),
                  new Vector3(0.03f, 0.18f, 0.03f), emberC, true);
            m.head.localPosition = new Vector3(0, 0.62f, 0.02f);
            Transform H = m.head;
            // Hooded bowl helmet: a mask, not a face.
            B(H, Vector3.zero, new Vector3(0.3f, 0.32f, 0.30f), gorget, false);
            B(H, new Vector3(0, 0.08f, -0.04f), new Vector3(0.36f, 0.32f, 0.34f), cloakC, false);   // widened hood over it
            B(H, new Vector3(0, 0.25f, -0.12f), new Vector3(0.2f, 0.14f, 0.2f), cloakD, false);     // hood peak
            B(H, new Vector3(0, -0.02f, 0.16f), new Vector3(0.24f, 0.2f, 0.02f), gorget, false);        // mask panel
            foreach (float s in new float[] { -1f, 1f })
            {
                B(H, new Vector3(s * 0.065f, 0, 0.172f), new Vector3(0.06f, 0.03f, 0.01f), lamedC, true); // eyes
                B(H, new Vector3(s * 0.20f, 0.04f, 0), new Vector3(0.20f, 0.05f, 0.04f), // rim-and-nasal guard
                  gorget, false).transform.localRotation = Quaternion.Euler(0, s * -10f, s * 28f);
                B(H, new Vector3(s * 0.065f, -0.06f, 0.172f), new Vector3(0.015f, 0.08f, 0.01f), // vent-slit glint
                  lamedC, true);
            }
            B(H, new Vector3(0, -0.1f, 0.17f), new Vector3(0.24f, 0.08f, 0.02f), cloakD, false);    // chin-flap

            // === ARMS ===
            foreach (Transform a in new[] { m.armL, m.armR })
            {
                B(a, new Vector3(0, -0.15f, 0.02f), new Vector3(0.12f, 0.32f, 0.12f), gambeson, false);   // lower bracer
                B(a, new Vector3(0, -0.36f, 0.03f), new Vector3(0.14f, 0.14f, 0.14f), leather, false);  // gauntlet
                B(a, new Vector3(0, -0.48f, 0.04f), new Vector3(0.09f, 0.09f, 0.09f), gorget, false);    // hand
            }
            // === The bow, hung off the left hand, slightly bent at the riser. ===
            Transform bow = P(m.handL, new Vector3(0, -0.48f, 0.12f), "Bow");
            for (int i = -3; i <= 3; i++)                                      // staggered limb segments bent back
            {                                                                   // toward both tips
                float bowBack = -Mathf.Abs(i) * Mathf.Abs(i) * 0.012f;
                B(bow, new Vector3(0f, i * 0.16f, 0.08f + bowBack), new Vector3(0.05f, 0.17f, 0.05f),
                  i == 0 ? gambeson : C("4a141a"), false);
            }
            B(bow, new Vector3(0, 0, 0.02f), new Vector3(0.012f, 1.0f, 0.012f), emberC, true); // bowstring, drawn taut
            B(bow, new Vector3(0, 0.52f, 0.05f), new Vector3(0.07f, 0.07f, 0.07f), lamedC, true); // recurve tips
            B(bow, new Vector3(0, -0.52f, 0.05f), new Vector3(0.07f, 0.07f, 0.07f), lamedC, true);

            // === LEGS ===
            foreach (Transform l in new[] { m.legL, m.legR })
            {
                B(l, new Vector3(0, -0.3f, 0), new Vector3(0.14f, 0.6f, 0.15f), cloakD, false);   // legging
                B(l, new Vector3(0, -0.78f, 0.03f), new Vector3(0.16f, 0.36f, 0.20f), gambeson, false); // boot
            }

            return m;
        }

        // -------------------------------------------------------
        // Shared small helpers.
        // -------------------------------------------------------
        static string K(MonsterDef d, string part) { return "M_" + d.name + "_" + part; }
        static Color? Col(Color c) { return c; }
    }
}
