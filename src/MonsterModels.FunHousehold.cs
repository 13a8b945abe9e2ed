using Unity.Netcode;
using UnityEngine;

namespace SelvaNex {
    /// <summary>The enemy models: each one a little figure built from boxes on a shared skeleton,
    /// with its own props; some float above the ground with a bob.</summary>
    public static partial class MonsterModels {
        // Chair: a chair standing on four legs, with its seat, the seat's front edge and a slatted
        // back; its face sits on the back.
        static CharacterModel FChair(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0.5f);
            Color c = d.color;
            Color edge = Color.Lerp(c, Color.black, 0.12f);

            // the seat and its edge
            var seat = m.torso;
            Box(seat, new Vector3(0f, 0f, 0f), new Vector3(0.72f, 0.07f, 0.68f), c);
            Box(seat, new Vector3(0f, -0.04f, 0.33f), new Vector3(0.72f, 0.08f, 0.04f), edge);
            // the back
            m.head.localPosition = new Vector3(0f, 0.02f, -0.32f);
            Box(m.head, new Vector3(0f, 0.38f, 0f), new Vector3(0.72f, 0.7f, 0.06f), c);
            // the back's slats
            for (int s = 0; s < 4; s++)
                Box(m.head, new Vector3(-0.24f + s * 0.16f, 0.48f, 0.035f),
                    new Vector3(0.06f, 0.30f, 0.01f), edge);
            // face on the back
            FunEyes(m.head, 0.24f, 0.04f, 0.15f, 0.12f, true, 22f);
            Box(m.head, new Vector3(0f, 0.10f, 0.04f), new Vector3(0.28f, 0.05f, 0.01f), Ink);
            // the legs between the seat and the ground
            m.legL.localPosition = new Vector3(-0.30f, 0f, -0.28f);
            m.legR.localPosition = new Vector3(0.30f, 0f, -0.28f);
            m.armL.localPosition = new Vector3(-0.30f, 0f, 0.28f);
            m.armR.localPosition = new Vector3(0.30f, 0f, 0.28f);
            foreach (var l in new[] { m.legL, m.legR, m.armL, m.armR })
                Rt(l, new Vector3(0f, -0.25f, 0f), new Vector3(0.07f, 0.5f, 0.07f), edge, new Vector3(0f, 0f, 0f));
            return m;
        }

        // Enchicken: all chicken
        static CharacterModel FChicken(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0.3f);
            Color c = d.color;
            Color w = d.color2;
            var body = m.torso;
            Box(body, new Vector3(0f, 0.25f, -0.02f), new Vector3(0.5f, 0.46f, 0.6f), c);
            Box(body, new Vector3(0f, 0.42f, -0.34f), new Vector3(0.3f, 0.3f, 0.16f), Color.Lerp(c, Color.black, 0.06f)); // tail feathers
            foreach (float sx in new[] { -1f, 1f })
                Rt(body, new Vector3(sx * 0.27f, 0.26f, -0.04f), new Vector3(0.06f, 0.28f, 0.40f), Color.Lerp(c, Color.black, 0.1f), new Vector3(0f, 0f, sx * 12f)); // wings
            Box(body, new Vector3(0f, 0.56f, -0.12f), new Vector3(0.30f, 0.30f, 0.30f), Hex(""));
            Box(body, new Vector3(0.04f, 0.74f, -0.12f), new Vector3(0.04f, 0.10f, 0.04f), Hex("c8a070")); // paintbrush tail
            Box(body, new Vector3(0.05f, 0.82f, -0.12f), new Vector3(0.07f, 0.07f, 0.07f), d.fx, round: true); // its touch on top
            // head: comb, beak, wattle
            m.head.localPosition = new Vector3(0f, 0.55f, 0.28f);
            Box(m.head, new Vector3(0f, 0.08f, 0f), new Vector3(0.30f, 0.30f, 0.28f), c);
            Box(m.head, new Vector3(0f, 0.27f, 0f), new Vector3(0.08f, 0.10f, 0.20f), w);                 // comb
            Box(m.head, new Vector3(0f, 0.02f, 0.19f), new Vector3(0.12f, 0.07f, 0.12f), Hex(""));        // beak
            Box(m.head, new Vector3(0f, -0.08f, 0.15f), new Vector3(0.06f, 0.10f, 0.04f), w);            // wattle
            FunEyes(m.head, 0.12f, 0.145f, 0.08f, 0.07f, true, 18f);
            foreach (var lg in new[] { m.legL, m.legR }) Leg(lg, 0.28f, 0.05f, Hex(""), Hex(""), 0.16f);
            m.legL.localPosition = new Vector3(-0.12f, 0f, 0f);
            m.legR.localPosition = new Vector3(0.12f, 0f, 0f);
            return m;
        }

        // Kart: a CART — a wooden frame with rails and stakes, a banner, a gourd and a crate on its
        // floor, a handlebar at the back and four feet under it.
        static CharacterModel FCart(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0.25f);
            Color wood = d.color;
            Color dark = d.color2;
            Color iron = dark;
            var frame = m.torso;
            float w = 0.70f, kz = 0.50f, l = 0.95f;
            float y = 0.35f; // the floor is here; the frame rises kz/2 above it
            // the sideboards (bottom rail + the stakes between the rails)
            foreach (float s in new[] { -1f, 1f }) {
                Box(frame, new Vector3(s * w / 2, y + kz / 2, 0f), new Vector3(0.04f, 0.04f, l), wood); // top rail
                Box(frame, new Vector3(s * w / 2, y, 0f), new Vector3(0.04f, 0.04f, l), wood);           // bottom rail
                for (int st = 0; st < 5; st++)
                    Box(frame,
                        new Vector3(s * w / 2, y + kz / 4, -l / 2 + 0.10f + st * 0.19f),
                        new Vector3(0.03f, kz / 2, 0.03f), wood);
            }
            // the front and back boards
            foreach (float fz in new[] { -l / 2, l / 2 })
            {
                Box(frame, new Vector3(0f, y + kz / 2, fz), new Vector3(w, 0.04f, 0.04f), wood);
                for (int st = 0; st < 4; st++)
                    Box(frame, new Vector3(-w / 2 + 0.14f + st * 0.14f, y + kz / 4, fz),
                        new Vector3(0.03f, kz / 2, 0.03f), wood);
            }
            // the floor
            Box(frame, new Vector3(0f, y, 0f), new Vector3(w, 0.03f, l), Color.Lerp(wood, Color.black, 0.20f));
            // the handlebar across the back
            Box(frame, new Vector3(0f, y + kz / 2 + 0.12f, -l / 2 - 0.12f), new Vector3(w + 0.06f, 0.07f, 0.07f), iron);
            // the banner
            Box(frame, new Vector3(0.15f, y + 0.20f, 0.15f), new Vector3(0.18f, 0.30f, 0.12f), Hex("")); // the banner cloth
            Rt(frame, new Vector3(-0.15f, y + 0.16f, -0.05f), new Vector3(0.12f, 0.12f, 0.50f), Hex("d99a4a"), new Vector3(0f, 30f, 0f)); // the brace
            Box(frame, new Vector3(-0.10f, y + 0.22f, 0.25f), new Vector3(0.16f, 0.26f, 0.16f), Hex("6ac8ff"));   // the gourd
            // a crate of bags at the back
            Box(frame, new Vector3(0.20f, y + 0.14f, -0.25f), new Vector3(0.20f, 0.12f, 0.14f), Hex(""));
            FunEyes(frame, y + 0.30f, l / 2 + 0.03f, 0.14f, 0.14f, true, 22f);
            // the head sits at the front, over the rail
            m.head.localPosition = new Vector3(0f, y + 0.30f, l / 2);
            m.legL.localPosition = new Vector3(-0.30f, 0.05f, -0.38f);
            m.legR.localPosition = new Vector3(0.30f, 0.05f, -0.38f);
            m.armL.localPosition = new Vector3(-0.30f, 0.05f, 0.38f);
            m.armR.localPosition = new Vector3(0.30f, 0.05f, 0.38f);
            foreach (var lg in new[] { m.legL, m.legR, m.armL, m.armR })
            {
                Box(lg, new Vector3(0f, 0.12f, 0f), new Vector3(0.04f, 0.20f, 0.04f), wood);
                Box(lg, new Vector3(0f, -0.06f, 0f), new Vector3(0.06f, 0.14f, 0.14f), Hex(""));
            }
            return m;
        }

        // Smogbomb: a cloud — puffs on puffs around a body, a tail of lightning, and a bright
        // yellow stick held out front. Floats high.
        static CharacterModel FCloud(Transform root, MonsterDef d) {
            var m = Skeleton(root, 1.30f); // floats WAY up where the bombs can reach it
            m.floatBob = 0.25f;
            Color c = d.color;
            Color wh = Color.Lerp(c, Color.white, 0.25f);
            var lumps = m.torso;
            Box(lumps, new Vector3(0f, 0.20f, 0f), new Vector3(1.10f, 0.42f, 0.60f), c);
            Box(lumps, new Vector3(-0.30f, 0.42f, 0f), new Vector3(0.50f, 0.40f, 0.50f), wh);
            Box(lumps, new Vector3(0.22f, 0.48f, 0.02f), new Vector3(0.60f, 0.46f, 0.52f), wh);
            Box(lumps, new Vector3(0.55f, 0.24f, 0f), new Vector3(0.36f, 0.34f, 0.46f), c);
            Box(lumps, new Vector3(-0.60f, 0.20f, 0f), new Vector3(0.30f, 0.28f, 0.40f), c);
            FunEyes(lumps, 0.30f, 0.31f, 0.16f, 0.12f, true, 26f);
            Box(lumps, new Vector3(0f, 0.12f, 0.31f), new Vector3(0.26f, 0.04f, 0.02f), Ink);
            // a tail of lightning hanging down
            for (int k = 0; k < 6; k++)
                Box(lumps, new Vector3(-0.40f + k * 0.16f, -0.18f - (k % 3) * 0.12f, (k % 2) * 0.1f),
                    new Vector3(0.04f, 0.12f, 0.04f), d.fx, round: true);
            // the torch: a yellow stick held out front, lit
            Rt(lumps, new Vector3(0.30f, -0.30f, 0.10f), new Vector3(0.06f, 0.30f, 0.04f), Hex("ffe04a"), new Vector3(0f, 0f, 25f), glow: true);
            m.head.localPosition = new Vector3(0f, 0.30f, 0.30f);
            return m;
        }

        // Clothware: a scarecrow — a stick with rags on and a burlap face.
        static CharacterModel FScarecrow(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0.6f);
            Color wood = d.color;
            Color c = d.color2; // the rags, which are the monster
            Color burlap = Hex("d8b878");
            var body = m.torso;
            Box(body, new Vector3(0f, 0.30f, 0f), new Vector3(0.5f, 0.50f, 0.3f), c);
            for (int r = 0; r < 3; r++) // rags fold over rags
                Box(body, new Vector3(0f, 0.12f + r * 0.17f, 0.155f), new Vector3(0.5f, 0.03f, 0.01f), Color.Lerp(c, Color.black, 0.3f));
            for (int r = 0; r < 3; r++)
                Box(body, new Vector3(-0.17f + r * 0.17f, 0.30f, 0.155f), new Vector3(0.03f, 0.5f, 0.01f), Color.Lerp(c, Color.black, 0.3f));
            Box(body, new Vector3(0f, 0.02f, 0f), new Vector3(0.3f, 0.10f, 0.24f), wood); // hem — it stands on it
            m.head.localPosition = new Vector3(0f, 0.62f, 0f);
            Box(m.head, new Vector3(0f, 0.16f, 0f), new Vector3(0.38f, 0.36f, 0.34f), burlap);
            foreach (float sx in new[] { -1f, 1f })
                Box(m.head, new Vector3(sx * 0.09f, 0.20f, 0.175f), new Vector3(0.08f, 0.08f, 0.01f), Ink);
            for (int s = -2; s <= 2; s++) // a stitched grin
                Box(m.head, new Vector3(s * 0.05f, 0.07f + Mathf.Abs(s) * 0.015f, 0.175f), new Vector3(0.03f, 0.03f, 0.01f), Ink);
            Box(m.head, new Vector3(0f, 0.36f, 0f), new Vector3(0.62f, 0.04f, 0.58f), wood);            // hat
            Box(m.head, new Vector3(0f, 0.44f, 0f), new Vector3(0.32f, 0.14f, 0.30f), wood);            // crown
            Box(m.head, new Vector3(0f, 0.39f, 0f), new Vector3(0.34f, 0.04f, 0.32f), c); // rag tied round it
            foreach (var arm in new[] { m.armL, m.armR }) // its arms: a rag sleeve with a wooden cuff
            {
                float sx = arm == m.armR ? 1f : -1f;
                arm.localPosition = new Vector3(sx * 0.25f, 0.48f, 0f);
                Box(arm, new Vector3(sx * 0.25f, 0f, 0f), new Vector3(0.5f, 0.12f, 0.12f), c);
                Box(arm, new Vector3(sx * 0.54f, 0f, 0f), new Vector3(0.1f, 0.14f, 0.14f), wood);
            }
            Box(m.legL, new Vector3(0.2f, -0.30f, 0f), new Vector3(0.08f, 0.6f, 0.08f), Hex(""));
            return m;
        }

        // Weirdpot: a plant pot that jumped — its face on the front, soil and a sprout on top,
        // stubby feet under it.
        static CharacterModel FPot(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0.18f);
            m.blob = true;
            Color c = d.color;
            Color dk = Color.Lerp(c, Color.black, 0.3f);
            var body = m.torso;
            // the pot's body, with a lighter copy turned across it
            Box(body, new Vector3(0f, 0.26f, 0f), new Vector3(0.64f, 0.50f, 0.64f), c);
            Rt(body, new Vector3(0f, 0.26f, 0f), new Vector3(0.64f, 0.50f, 0.64f), Color.Lerp(c, Color.white, 0.15f), new Vector3(0f, 45f, 0f));
            foreach (float sx in new[] { -1f, 1f })
                Box(body, new Vector3(sx * 0.42f, 0.40f, 0f), new Vector3(0.20f, 0.06f, 0.08f), d.color2); // the handles
            FunEyes(body, 0.30f, 0.33f, 0.12f, 0.10f, true, 24f);
            Box(body, new Vector3(0f, 0.16f, 0.33f), new Vector3(0.20f, 0.06f, 0.02f), Ink); // its mouth, a line
            // the head: a flat disc of soil on top, with a sprout
            m.head.localPosition = new Vector3(0f, 0.52f, 0f);
            Box(m.head, new Vector3(0f, 0.02f, 0f), new Vector3(0.60f, 0.06f, 0.60f), dk); // the soil to the rim
            Box(m.head, new Vector3(0f, 0.08f, 0f), new Vector3(0.12f, 0.08f, 0.12f), d.color2); // a sprout
            Box(m.head, new Vector3(0f, 0.16f, 0f), new Vector3(0.08f, 0.10f, 0.08f), Hex(""));
            Box(m.head, new Vector3(0f, 0.24f, 0f), new Vector3(0.06f, 0.06f, 0.06f), d.fx, round: true); // a flower bud
            // stubby feet under the pot
            foreach (var lg in new[] { m.legL, m.legR })
                Box(lg, new Vector3(0f, -0.10f, 0.04f), new Vector3(0.14f, 0.10f, 0.20f), Hex(""));
            m.legL.localPosition = new Vector3(-0.18f, 0f, 0f);
            m.legR.localPosition = new Vector3(0.18f, 0f, 0f);
            return m;
        }

        // Laführns: a ghost — a tall rounded ghost with painted eyes, its right hand holding a
        // slipper down at its side.
        static CharacterModel FGhost(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0.35f);
            m.floatBob = 0.18f;
            Color c = d.color;
            Color sheet = Color.Lerp(c, Hex(""), 0.4f);
            var body = m.torso;
            Box(body, new Vector3(0f, 0.30f, 0f), new Vector3(0.66f, 0.70f, 0.60f), c);
            for (int f = 0; f < 4; f++) // the sheet draped down under it
                Box(body, new Vector3(-0.24f + f * 0.16f, -0.08f - (f % 2) * 0.06f, 0f), new Vector3(0.15f, 0.14f, 0.60f), f % 2 == 0 ? c : sheet);
            m.head.localPosition = new Vector3(0f, 0.66f, 0f);
            Box(m.head, new Vector3(0f, 0.14f, 0f), new Vector3(0.6f, 0.40f, 0.56f), c);
            Box(m.head, new Vector3(0f, 0.36f, 0f), new Vector3(0.4f, 0.12f, 0.4f), c);
            foreach (float sx in new[] { -1f, 1f })
                Box(m.head, new Vector3(sx * 0.12f, 0.18f, 0.285f), new Vector3(0.10f, 0.14f, 0.01f), Ink); // eyes
            Box(m.head, new Vector3(0f, 0.04f, 0.285f), new Vector3(0.12f, 0.10f, 0.01f), Ink);           // mouth
            // its right hand: a CHINELO slipper
            m.armR.localPosition = new Vector3(0.36f, 0.42f, 0.05f);
            Box(m.armR, new Vector3(0f, -0.12f, 0f), new Vector3(0.14f, 0.30f, 0.14f), c); // the arm goes down
            var slip = P(m.armR, new Vector3(0f, -0.30f, 0.10f), "Chinelo");
            slip.localRotation = Quaternion.Euler(70f, 0f, 0f);
            BagProps.Slipper(slip);
            return m;
        }

        // Llato: a llama — a patterned blanket, a long neck that carries a head with lashes and a
        // pom-pom, tall ears, four legs, a stub tail.
        static CharacterModel FLlama(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0.55f);
            Color wool = d.color;
            Color dk = Color.Lerp(wool, Color.black, 0.12f);
            var body = m.torso;
            Box(body, new Vector3(0f, 0.12f, 0f), new Vector3(0.5f, 0.42f, 0.86f), wool);
            Box(body, new Vector3(0f, 0.36f, -0.05f), new Vector3(0.54f, 0.06f, 0.5f), d.color2); // the blanket
            for (int p = 0; p < 4; p++) // a pattern on it
                Box(body, new Vector3(-0.21f + p * 0.14f, 0.30f, -0.05f), new Vector3(0.07f, 0.08f, 0.52f), p % 2 == 0 ? Hex("") : Hex("4ac8ff"));
            Box(body, new Vector3(0f, 0.22f, -0.46f), new Vector3(0.16f, 0.16f, 0.1f), dk); // tail, a stub
            // the head on a neck
            m.head.localPosition = new Vector3(0f, 0.30f, 0.36f);
            Box(m.head, new Vector3(0f, 0.30f, 0f), new Vector3(0.22f, 0.62f, 0.22f), wool); // the neck
            Box(m.head, new Vector3(0f, 0.66f, 0.06f), new Vector3(0.28f, 0.26f, 0.36f), wool); // the head
            Box(m.head, new Vector3(0f, 0.62f, 0.25f), new Vector3(0.22f, 0.16f, 0.12f), Color.Lerp(wool, Hex("a88a6a"), 0.4f)); // muzzle
            Box(m.head, new Vector3(0f, 0.60f, 0.315f), new Vector3(0.1f, 0.03f, 0.01f), Ink); // nose line
            foreach (float sx in new[] { -1f, 1f })
                Rt(m.head, new Vector3(sx * 0.09f, 0.86f, 0f), new Vector3(0.06f, 0.2f, 0.06f), wool, new Vector3(0f, 0f, sx * -12f)); // ears
            FunEyes(m.head, 0.72f, 0.245f, 0.08f, 0.07f, false, 18f);
            foreach (float sx in new[] { -1f, 1f })
                Box(m.head, new Vector3(sx * 0.08f, 0.83f, 0.240f), new Vector3(0.09f, 0.03f, 0.01f), Ink); // lashes
            Box(m.head, new Vector3(0f, 0.84f, 0.05f), new Vector3(0.16f, 0.08f, 0.2f), dk); // pom-pom
            m.legL.localPosition = new Vector3(-0.17f, 0f, -0.3f);
            m.legR.localPosition = new Vector3(0.17f, 0f, -0.3f);
            m.armL.localPosition = new Vector3(-0.17f, 0f, 0.3f);
            m.armR.localPosition = new Vector3(0.17f, 0f, 0.3f);
            foreach (var lg in new[] { m.legL, m.legR, m.armL, m.armR })
                Leg(lg, 0.5f, 0.12f, wool, Hex(""), 0.14f);
            return m;
        }

        // Repolho: a cabbage with a face — a ball of head leaves around it, a flat top the face
        // sits under, and a white stem for an arm.
        static CharacterModel FCabbage(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0.25f);
            Color leaf = d.color;
            Color pale = Color.Lerp(leaf, Color.white, 0.3f);
            var body = m.torso;
            Box(body, new Vector3(0f, 0.30f, 0f), new Vector3(0.6f, 0.56f, 0.56f), leaf);
            Rt(body, new Vector3(0f, 0.30f, 0f), new Vector3(0.56f, 0.52f, 0.60f), pale, new Vector3(0f, 45f, 0f));
            for (int c = 0; c < 5; c++) // outer leaves curling off
            {
                float a = c * 1.25f;
                Rt(body, new Vector3(Mathf.Cos(a) * 0.26f, 0.12f, Mathf.Sin(a) * 0.26f), new Vector3(0.22f, 0.28f, 0.04f), Color.Lerp(leaf, Color.black, 0.1f), new Vector3(-20f, -c * 72f, 0f));
            }
            Box(body, new Vector3(0f, 0.42f, 0f), new Vector3(0.64f, 0.10f, 0.62f), d.color2); // the flat top
            Rt(body, new Vector3(0.12f, 0.40f, -0.36f), new Vector3(0.06f, 0.06f, 0.30f), d.color2, new Vector3(10f, 30f, 0f));   // a leaf ear
            Rt(body, new Vector3(-0.06f, 0.38f, -0.38f), new Vector3(0.06f, 0.06f, 0.26f), d.color2, new Vector3(-10f, -20f, 0f)); // another leaf ear
            FunEyes(body, 0.42f, 0.315f, 0.11f, 0.08f, true, 25f);
            // its head carries the face
            m.head.localPosition = new Vector3(0f, 0.42f, 0.30f);
            // the arm: a white stem with an end piece
            m.armR.localPosition = new Vector3(0.32f, 0.25f, 0.05f);
            Box(m.armR, new Vector3(0f, 0f, 0.14f), new Vector3(0.04f, 0.04f, 0.4f), Hex("e8ecf2")); // stem
            Box(m.armR, new Vector3(0f, 0f, -0.04f), new Vector3(0.1f, 0.03f, 0.03f), Hex(""));       // end
            foreach (var lg in new[] { m.legL, m.legR })
                Leg(lg, 0.22f, 0.06f, Hex(""), d.color2, 0.14f);
            m.legL.localPosition = new Vector3(-0.14f, 0f, 0f);
            m.legR.localPosition = new Vector3(0.14f, 0f, 0f);
            return m;
        }

        // A toy brick with a face, short arms with mitts and short legs.
        static CharacterModel FBrick(Transform root, MonsterDef d) {
            // a tiny, toy brick — very different from the others, and smaller too
            var m = Skeleton(root, 0.3f);
            Color c = d.color;
            Color mortar = Hex("");
            var body = m.torso;
            Box(body, new Vector3(0f, 0.45f, 0f), new Vector3(0.66f, 0.9f, 0.42f), c);
            for (int r = 0; r < 3; r++) // mortar lines in a toy brick wall
                Box(body, new Vector3(0f, 0.15f + r * 0.30f, 0.215f), new Vector3(0.66f, 0.03f, 0.01f), mortar);
            Box(body, new Vector3(0.10f, 0.30f, 0.215f), new Vector3(0.03f, 0.30f, 0.01f), mortar);   // the joint
            Box(body, new Vector3(-0.15f, 0.60f, 0.215f), new Vector3(0.03f, 0.30f, 0.01f), mortar);  // the joint
            FunEyes(body, 0.66f, 0.225f, 0.14f, 0.10f, true, 15f);
            Box(body, new Vector3(0f, 0.50f, 0.23f), new Vector3(0.36f, 0.08f, 0.04f), d.color2); // its mouth
            foreach (float cs in new[] { -1f, 1f })
                Rt(body, new Vector3(cs * 0.22f, 0.47f, 0.23f), new Vector3(0.14f, 0.07f, 0.04f), d.color2, new Vector3(0f, 0f, cs * 25f)); // cheeks
            m.head.localPosition = new Vector3(0f, 0.66f, 0.2f);
            // short arms and short legs
            foreach (var arm in new[] { m.armL, m.armR })
            {
                float s = arm == m.armR ? 1f : -1f;
                arm.localPosition = new Vector3(s * 0.38f, 0.50f, 0f);
                Box(arm, new Vector3(0f, -0.15f, 0f), new Vector3(0.10f, 0.30f, 0.10f), Color.Lerp(c, Color.black, 0.2f));
                Box(arm, new Vector3(0f, -0.34f, 0f), new Vector3(0.16f, 0.14f, 0.16f), Color.white); // a mitt
            }
            foreach (var lg in new[] { m.legL, m.legR })
                Leg(lg, 0.3f, 0.10f, Color.Lerp(c, Color.black, 0.2f), Hex(""), 0.22f);
            m.legL.localPosition = new Vector3(-0.18f, 0f, 0f);
            m.legR.localPosition = new Vector3(0.18f, 0f, 0f);
            return m;
        }

        // Chuvai: an umbrella resting on its handle — a dome of ribbed fabric with the eyes on it,
        // a shaft with a curved end and a tip on top.
        static CharacterModel FUmbrella(Transform root, MonsterDef d) {
            var m = Skeleton(root, 0f);
            m.blob = true;
            var body = m.torso;
            // the handle, going down to the floor
            Box(body, new Vector3(0f, 0.5f, 0f), new Vector3(0.06f, 1.0f, 0.06f), Hex(""));
            // the curved end at the bottom
            Box(body, new Vector3(0.08f, 0.04f, 0f), new Vector3(0.20f, 0.06f, 0.06f), Hex(""));
            Box(body, new Vector3(0.16f, 0.12f, 0f), new Vector3(0.06f, 0.16f, 0.06f), Hex(""));
            // the canopy dome
            m.head.localPosition = new Vector3(0f, 0.98f, 0f);
            for (int rib = 0; rib < 8; rib++) // ribs of the fabric, laying over the dome
            {
                float a = rib * 45f;
                Rt(m.head, new Vector3(Mathf.Sin(a * Mathf.Deg2Rad) * 0.36f, 0.05f, Mathf.Cos(a * Mathf.Deg2Rad) * 0.36f),
                    new Vector3(0.36f, 0.08f, 0.50f), rib % 2 == 0 ? d.color : d.color2, new Vector3(-18f, a, 0f));
            }
            Box(m.head, new Vector3(0f, 0.16f, 0f), new Vector3(0.42f, 0.14f, 0.42f), d.color);  // the crown
            Box(m.head, new Vector3(0f, 0.28f, 0f), new Vector3(0.06f, 0.12f, 0.06f), Hex("")); // the pole at the top
            FunEyes(m.head, 0.05f, 0.62f, 0.13f, 0.12f, true, 22f);
            return m;
        }
    }
}
