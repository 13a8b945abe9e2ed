/*
 * Builds hand-placed block models for three monsters (a plate-stacked boss, a void horror and a
 * scorpion), adds a ground-and-orbit decoration layer with DimensionalMark, picks a golem style,
 * and offers glyph and flame helpers. Each builder calls Skeleton, fills the torso, head, arm and
 * leg transforms of the returned CharacterModel, then returns that same model. Colours come from
 * MonsterDef color, color2 and fx, shaded toward black or white. ScorpionS changes the static
 * Sculpt.Light flag for its own build and restores it before handing the model to
 * DesertMotion.Attach.
 */
using UnityEngine;

namespace SelvaNex
{
    // Cada monstro tem um visual PROPRIO: cada boss ganha sua forma e cada tipo generico seu proprio template.
    public static partial class MonsterModels
    {
        // Fase Fragmentos: o Prato decorado. Burlesco, colorido; uma pilha de pratos se empilha
        // ao redor do corpo e a face e um prato gigante.
        static CharacterModel FPlatesBoss(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.3f);
            var t = m.torso;
            var rim = new[] { C("a86a3a"), C("e8c048"), C("6aa84a"), C("c83a2a") };   // arabesco do prato
            // Seven plates rise in y from 0.08 to 0.86 in steps of 0.13, while sin(k*1.7) and
            // cos(k*1.3) sway x by at most 0.05 and z by at most 0.04, so the stack wobbles with
            // no randomness and every build looks the same.
            for (int k = 0; k < 7; k++)   // a pilha de pratos burlescos
            {
                var pl = P(t, new Vector3(Mathf.Sin(k * 1.7f) * 0.05f, 0.08f + k * 0.13f, Mathf.Cos(k * 1.3f) * 0.04f), "Prato");
                // Each plate turns k*20 degrees about y (0 to 120) and tilts at most 6 degrees on
                // x and z, which gives the uneven burlesque pile.
                pl.localRotation = Quaternion.Euler(Mathf.Sin(k) * 6f, k * 20f, Mathf.Cos(k) * 6f);
                // The value alternates by parity: even plates get 0.9 and odd plates 0.84.
                BagProps.DishPlate(pl, 0.9f - (k % 2) * 0.06f);
                // rim[k % rim.Length] cycles the four colours, so with seven plates k=4, 5 and 6
                // reuse the first three colours again.
                B(pl, new Vector3(0.1f, 0.04f, 0.08f), new Vector3(0.16f, 0.04f, 0.12f), rim[k % rim.Length], false);   // borda ornada
            }
            m.head.localPosition = new Vector3(0, 1.0f, 0);
            // The face uses the same 0.9 value as the even plates in the stack.
            BagProps.DishPlate(P(m.head, Vector3.zero, "Cara"), 0.9f);   // rosto de prato gigante
            // Six pieces spread in x from -0.25 to 0.25 in steps of 0.1, each turned k*25 degrees
            // about y (0 to 125).
            for (int k = 0; k < 6; k++)
                Rt(m.head, new Vector3(-0.25f + k * 0.1f, 0.08f, -0.05f), new Vector3(0.04f, 0.04f, 0.4f), C("f0d070"), new Vector3(0, k * 25f, 0), false);
            // olhos e sorriso (o mesmo rosto Fragmentos): olhos brancos com pupila
            foreach (float sx in new[] { -1f, 1f })
            {
                B(m.head, new Vector3(sx * 0.14f, 0.12f, 0.2f), new Vector3(0.14f, 0.14f, 0.14f), C("ffffff"), false);
                // The second call sits 0.08 further forward in z and 0.02 higher than the first,
                // with a smaller vector and the flag set to true.
                B(m.head, new Vector3(sx * 0.14f, 0.14f, 0.28f), new Vector3(0.06f, 0.06f, 0.02f), Color.white, true);
            }
            // os BRACOS empunham o PRATO GIGANTE que da nome ao chefe
            m.armL.localPosition = new Vector3(-0.5f, 0.7f, 0);
            m.armR.localPosition = new Vector3(0.5f, 0.7f, 0);
            B(m.armR, new Vector3(0, 0.1f, 0), new Vector3(0.08f, 0.9f, 0.04f), C("c8cdd5"), false);   // cabo do prato gigante
            // k runs from -1 to 1, so three pieces land at x = -0.05, 0 and 0.05.
            for (int k = -1; k <= 1; k++)                                         // os tres arcos do prato
                B(m.armR, new Vector3(k * 0.05f, 0.62f, 0), new Vector3(0.03f, 0.2f, 0.03f), C("e8ecf2"), false);
            B(m.armL, new Vector3(0, 0.1f, 0), new Vector3(0.08f, 0.9f, 0.03f), C("c8cdd5"), false);
            B(m.armL, new Vector3(0.04f, 0.6f, 0), new Vector3(0.12f, 0.24f, 0.03f), C("e8ecf2"), false);  // o outro prato do par
            foreach (var leg in new[] { m.legL, m.legR })
            {
                // In each pair the second call's vector is 0.01 larger in x and z than the first
                // and sits 0.1 higher.
                B(leg, new Vector3(0, -0.12f, 0.04f), new Vector3(0.26f, 0.16f, 0.36f), C("ffffff"), false);
                B(leg, new Vector3(0, -0.02f, 0.04f), new Vector3(0.27f, 0.05f, 0.37f), C("3aa84a"), false);   // enrolado verde
            }
            m.legL.localPosition = new Vector3(-0.2f, 0f, 0);
            m.legR.localPosition = new Vector3(0.2f, 0f, 0);
            return m;
        }

        /// <summary>
        /// Builds the void horror: a pitched torso with seeded random blocks, a mirrored head and
        /// limbs, and a ring of shards. Every position is either a fixed formula or a draw from a
        /// random generator seeded by the monster name.
        /// </summary>
        static CharacterModel VoidHorror(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.15f);
            m.floatBob = 0.12f;
            // The seed is the name's hash, so in one run the same name always gets the same
            // layout. The draws come in a fixed order: 70 for the ten torso blocks (7 each) and
            // then 24 for the eight shards (3 each). Adding or moving any R() call shifts every
            // later value.
            var rnd = new System.Random(d.name.GetHashCode());
            float R() => (float)rnd.NextDouble();

            var dark = d.color;
            // Lerp toward black scales RGB by 1-t. For a colour of (0.5, 0.2, 0.8), dark2 is (0.2,
            // 0.08, 0.32) and mid is (0.35, 0.14, 0.56). glow2 moves halfway to white.
            var dark2 = Color.Lerp(d.color, Color.black, 0.6f);
            var mid = Color.Lerp(d.color, Color.black, 0.3f);
            var glow = d.color2;
            var glow2 = Color.Lerp(d.color2, Color.white, 0.5f);
            var fx = d.fx;
            var void5 = C("07030c");

            // === TORSO: bloco cubico monstruoso inclinado, coberto de ossos/pontos ===
            var torso = m.torso;
            // The 22-degree pitch is inherited by every piece and pivot parented to the torso
            // below, including the shard ring.
            torso.localRotation = Quaternion.Euler(22f, 0, 0);
            B(torso, new Vector3(0, 0.15f, 0), new Vector3(0.9f, 0.75f, 0.62f), dark, false);                  // peitoral
            B(torso, new Vector3(0, 0.5f, -0.1f), new Vector3(1.05f, 0.4f, 0.6f), mid, false);                 // trapezio cubico enorme
            B(torso, new Vector3(0, -0.28f, 0.02f), new Vector3(0.62f, 0.3f, 0.48f), dark2, false);            // abdomen
            // espinhos/blocos arbitrarios coerentes na superficie do torso
            for (int k = 0; k < 10; k++)
            {
                // x falls within ±0.45, y within -0.24 to 0.56 and z within ±0.275. The uniform
                // size runs from 0.16 to 0.36, and colours alternate dark2/mid. Arguments are
                // drawn before the three rotation draws.
                B(torso, new Vector3((R() - 0.5f) * 0.9f, (R() - 0.3f) * 0.8f, (R() - 0.5f) * 0.55f),
                    Vector3.one * (0.16f + R() * 0.2f), k % 2 == 0 ? dark2 : mid, false).transform.localRotation =
                    Quaternion.Euler(R() * 40, R() * 40, R() * 40);
            }
            // Four rows times two sides make 8 pieces. y falls from 0.32 to -0.07, the x value
            // shrinks from 0.28 to 0.19, and the roll sx*(-18+4k) goes -18, -14, -10, -6, mirrored
            // per side.
            for (int k = 0; k < 4; k++)                                     // espinha brilhante da fenda
                foreach (float sx in new[] { -1f, 1f })
                    B(torso, new Vector3(sx * 0.2f, 0.32f - k * 0.13f, 0.32f), new Vector3(0.28f - k * 0.03f, 0.045f, 0.04f),
                        glow2, true).transform.localRotation = Quaternion.Euler(0, 0, sx * (-18f + k * 4f));
            // a Fenda do Nada no peito: laminas finas convergentes e um umbigo de void
            B(torso, new Vector3(0, 0.12f, 0.3f), new Vector3(0.16f, 0.5f, 0.04f), void5, false);   // corpo da fenda
            // The Spinner goes on the "Core" pivot and not on the piece. The piece's 45/0/45
            // rotation therefore stays fixed relative to the pivot while the pivot turns at 160 on
            // z.
            var slitC = P(torso, new Vector3(0, 0.14f, 0.33f), "Core");
            B(slitC, Vector3.zero, new Vector3(0.16f, 0.16f, 0.16f), glow, true).transform.localRotation = Quaternion.Euler(45, 0, 45);   // umbigo
            slitC.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 0, 160f);
            // Five pieces sit at x -0.3 to 0.3 in steps of 0.15, with y alternating 0.1 and 0.3.
            // The roll (k-2)*18 fans them from -36 to 36 degrees.
            for (int k = 0; k < 5; k++)   // laminas nas costas do torso
                B(torso, new Vector3(-0.3f + k * 0.15f, 0.1f + (k % 2) * 0.2f, -0.32f), new Vector3(0.04f, 0.42f, 0.02f),
                    glow, true).transform.localRotation = Quaternion.Euler(0, 0, (k - 2) * 18f);
            // costela de agulhas nas costas (descentralizada do corpo pra cima, abrindo pra fora)
            for (int k = 0; k < 7; k++)
            {
                // dx runs from -0.42 to 0.42 in steps of 0.14.
                var dx = (k - 3) * 0.14f;
                // hh peaks in the middle. k=3 gives 0.35+3*0.16 = 0.83, and k=0 or k=6 gives 0.35.
                var hh = 0.35f + (3 - Mathf.Abs(k - 3)) * 0.16f;
                // The height becomes 0.55+hh*0.3, so 0.799 at the centre and 0.655 at the ends.
                // The roll -dx*40 reaches ±16.8 degrees at the ends, opening the needles outward.
                B(torso, new Vector3(dx, 0.55f + hh * 0.3f, -0.3f), new Vector3(0.1f, hh, 0.1f),
                    k % 2 == 0 ? fx : glow2, true).transform.localRotation = Quaternion.Euler(-35f, 0, -dx * 40f);
            }

            // === CABECA: cubo monstruoso com chifres e torres de olhos ===
            m.head.localPosition = new Vector3(0, 0.72f, 0.36f);
            var head = m.head;
            foreach (float sx in new[] { -1f, 1f })     // chifres cubicos grossos
            {
                // The mirrored pair is rolled sx*-10 degrees, so both lean by the same amount in
                // opposite directions.
                B(head, new Vector3(sx * 0.17f, 0.04f, 0), new Vector3(0.26f, 0.5f, 0.42f), dark, false)
                    .transform.localRotation = Quaternion.Euler(0, 0, sx * -10f);
                // Four pieces per side (8 in all) at x ±0.055, with y falling from 0.2 to -0.16.
                for (int k = 0; k < 4; k++)             // blocos de pedra na testa
                    B(head, new Vector3(sx * 0.055f, 0.2f - k * 0.12f, 0.2f),
                        new Vector3(0.06f, 0.05f, 0.04f), C("f2ead8"), false);
                for (int k = 0; k < 3; k++)            // 3 olhos de cada lado
                {
                    // x alternates by k. k=0 and 2 sit at 0.2, and k=1 sits at 0.26, times sx. y
                    // runs 0.18, 0.05, -0.08.
                    var ey = new Vector3(sx * (0.2f + (k % 2) * 0.06f), 0.18f - k * 0.13f, 0.215f);
                    B(head, ey, new Vector3(0.08f - k * 0.012f, 0.05f, 0.02f), glow2, true);
                    // The 0.012 z offset puts the dark piece just in front of its glowing eye
                    // piece.
                    B(head, ey + new Vector3(0, 0, 0.012f), new Vector3(0.025f, 0.04f, 0.01f), void5, false);
                }
                // Each side is pitched -40 and rolled sx*-30 degrees.
                B(head, new Vector3(sx * 0.2f, 0.32f, -0.12f), new Vector3(0.08f, 0.42f, 0.08f), fx, true)
                    .transform.localRotation = Quaternion.Euler(-40f, 0, sx * -30f);   // espinho na nuca
            }
            // The two centre pieces stack at z 0.19 and 0.2, so the glowing one lies in front of
            // the dark one.
            B(head, new Vector3(0, 0.02f, 0.19f), new Vector3(0.09f, 0.52f, 0.04f), void5, false);    // fenda do crânio
            B(head, new Vector3(0, 0.02f, 0.2f), new Vector3(0.03f, 0.42f, 0.02f), glow, true);

            // === BRACOS: mao-garra de agulhas, antebraco com lamina no cotovelo ===
            foreach (var arm in new[] { m.armL, m.armR })
            {
                // sx comes from comparing Transform references: -1 for armL and 1 for armR. It
                // mirrors the x ±0.58 shoulder position and the scepter offsets.
                var sx = arm == m.armL ? -1f : 1f;
                arm.localPosition = new Vector3(sx * 0.58f, 0.42f, 0);
                B(arm, new Vector3(0, -0.28f, 0.05f), new Vector3(0.2f, 0.6f, 0.2f), mid, false);          // braco
                B(arm, new Vector3(0, -0.72f, 0.12f), new Vector3(0.15f, 0.5f, 0.15f), dark2, false);      // antebraco
                B(arm, new Vector3(0, -0.5f, 0.15f), new Vector3(0.05f, 0.3f, 0.02f), glow, true);       // lamina presa no cotovelo
                // mao: tres dedos inclinados
                for (int k = -1; k <= 1; k++)
                    B(arm, new Vector3(k * 0.06f, -1.04f, 0.2f), new Vector3(0.04f, 0.24f, 0.04f), C("1a1020"), false)
                        .transform.localRotation = Quaternion.Euler(25f, 0, k * 12f);
                // o CETRO da Fenda (lamina + janela brilhante) em cada mao
                B(arm, new Vector3(sx * 0.1f, -0.95f, 0.32f), new Vector3(0.06f, 0.7f, 0.16f), fx, true)
                    .transform.localRotation = Quaternion.Euler(55, 0, 0);
                // This matches the previous call's position and 55-degree pitch, with a smaller
                // vector in glow2.
                B(arm, new Vector3(sx * 0.1f, -0.95f, 0.32f), new Vector3(0.025f, 0.6f, 0.04f), glow2, true)
                    .transform.localRotation = Quaternion.Euler(55, 0, 0);
            }

            // === PERNAS: cubos afunilados empilhados em degrau ===
            foreach (var leg in new[] { m.legL, m.legR })
            {
                var sx = leg == m.legL ? -1f : 1f;
                // Six blocks per leg drift outward by sx*(0.05 to 0.25) and step down in y from
                // -0.15 to -1.0 by 0.17. z alternates -0.03/0.03, and size shrinks from 0.24 to
                // 0.09. Pitch climbs to 45 degrees and roll to sx*30.
                for (int k = 0; k < 6; k++)             // afunilamento ao invés de bloco unico: pilar cubico inclinado
                    B(leg, new Vector3(sx * (0.05f + k * 0.04f), -0.15f - k * 0.17f, (k % 2) * 0.06f - 0.03f),
                        Vector3.one * (0.24f - k * 0.03f), k % 2 == 0 ? dark2 : dark, false)
                        .transform.localRotation = Quaternion.Euler(k * 9f, 0, sx * k * 6f);
                // At y -1.05 this lies just below the lowest block at -1.0.
                B(leg, new Vector3(sx * 0.27f, -1.05f, 0), new Vector3(0.07f, 0.07f, 0.07f), glow, true); // pe com um olho no tornozelo
            }

            // === CHIFRES FLUTUANTES (8 agulhas girando ao redor) ===
            var floatRing = P(torso, new Vector3(0, 0.2f, 0), "Shards");
            for (int k = 0; k < 8; k++)
            {
                // Eight angles lie 45 degrees apart on a radius of 1.05. (k%3)*0.3-0.3 gives
                // heights -0.3, 0 and 0.3 repeating.
                var ang = k / 8f * Mathf.PI * 2f;
                B(floatRing, new Vector3(Mathf.Cos(ang) * 1.05f, (k % 3) * 0.3f - 0.3f, Mathf.Sin(ang) * 1.05f),
                    new Vector3(0.08f, 0.22f, 0.08f), k % 2 == 0 ? fx : glow,
                    true).transform.localRotation = Quaternion.Euler(R() * 60, R() * 90, R() * 60);
            }
            // The Spinner sits on the ring pivot, so all eight shards move together about the
            // pitched torso's y axis.
            var ringSpin = floatRing.gameObject.AddComponent<Spinner>();
            ringSpin.speed = new Vector3(0, -70f, 0);
            ringSpin.bobAmount = 0.1f;
            ringSpin.bobSpeed = 1.3f;

            return m;
        }

        // ---- MARCA DIMENSIONAL -------------------------------------------------- aneis em vein/hot
        // e fumaca escura ao redor do monstro marcado
        static void DimensionalMark(CharacterModel m, MonsterDef d)
        {
            // Only the model and its root are checked. A null d throws at d.scale.
            if (m == null || m.root == null) return;
            // Scale 2 gives 0.5. Scale 0.1 is clamped to 0.3, giving 3.33.
            float yScale = 1f / Mathf.Max(0.3f, d.scale);
            // With radius 1 and scale 2, halo = 1*0.5*1.7 = 0.85. With radius 0.3 and scale 1,
            // halo = 0.51, which is raised to the 0.8 floor.
            float halo = Mathf.Max(0.8f, d.radius * yScale * 1.7f);
            Color vein = UdVein, hot = UdHot;

            // (1) anel remendado no CHAO: corrupcao do cenario na area do monstro
            var ring = P(m.root, new Vector3(0, 0.05f, 0), "CorruptAura");
            // There are 16 pieces 22.5 degrees apart, and every fourth (k=0, 4, 8, 12) is hot. The
            // yaw -ang+90 turns each piece's local x onto the circle's tangent. For example, k=0
            // at (halo, 0, 0) gets yaw 90, pointing local x along -z.
            for (int k = 0; k < 16; k++)
            {
                float ang = k / 16f * Mathf.PI * 2f;
                B(ring, new Vector3(Mathf.Cos(ang) * halo, 0, Mathf.Sin(ang) * halo), new Vector3(0.24f, 0.03f, 0.07f),
                    k % 4 == 0 ? hot : vein, true).transform.localRotation = Quaternion.Euler(0, -ang * Mathf.Rad2Deg + 90f, 0);
            }
            ring.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 35f, 0);   // remendo girando devagar

            // (2) faixa de fumaca escura por baixo
            var smoke = P(m.root, new Vector3(0, 0.06f, 0), "CorruptAura2");
            // Six positions at 0.65*halo each get two pieces (12 in all): a yawed smoke piece at y
            // 0 and a hot piece 0.02 above it.
            for (int k = 0; k < 6; k++)
            {
                float ang = k / 6f * Mathf.PI * 2f;
                B(smoke, new Vector3(Mathf.Cos(ang) * halo * 0.65f, 0, Mathf.Sin(ang) * halo * 0.65f), new Vector3(0.16f, 0.03f, 0.16f),
                    UdSmoke, false).transform.localRotation = Quaternion.Euler(0, 45f, 0);
                B(smoke, new Vector3(Mathf.Cos(ang) * halo * 0.65f, 0.02f, Mathf.Sin(ang) * halo * 0.65f), new Vector3(0.07f, 0.03f, 0.07f),
                    hot, true);
            }
            // The negative speed turns this band opposite to the 35 of the outer ring.
            smoke.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -55f, 0);

            // (3) aneis orbitando a cabeca e subindo pelo tronco: assinatura de anomalia ambulante
            if (m.head != null)
            {
                var haloHead = P(m.head, new Vector3(0, 0.55f, 0), "CorruptHalo");
                // Seven pieces on radius 0.32 alternate vein/hot and y 0/0.06. Because 7 is odd,
                // k=6 and k=0 are both vein and sit side by side.
                for (int k = 0; k < 7; k++)
                {
                    float ang = k / 7f * Mathf.PI * 2f;
                    B(haloHead, new Vector3(Mathf.Cos(ang) * 0.32f, (k % 2) * 0.06f, Mathf.Sin(ang) * 0.32f),
                        new Vector3(0.05f, 0.18f, 0.05f), k % 2 == 0 ? vein : hot, true)
                        .transform.localRotation = Quaternion.Euler(0, 0, 20f);
                }
                var hs = haloHead.gameObject.AddComponent<Spinner>();
                hs.speed = new Vector3(0, 90f, 0);
                hs.bobAmount = 0.05f;
                hs.bobSpeed = 2f;
            }
            if (m.torso != null)
            {
                var trunk = P(m.torso, new Vector3(0, 0.3f, 0), "CorruptSmoke");
                for (int k = 0; k < 5; k++)
                {
                    float ang = k / 5f * Mathf.PI * 2f;
                    // Five pieces rise from y 0 to 0.48 in steps of 0.12 and shrink from 0.1 to
                    // 0.06. k%2 picks both the colour and the flag: even gives UdSmoke and false,
                    // odd gives vein and true.
                    B(trunk, new Vector3(Mathf.Cos(ang) * 0.5f, k * 0.12f, Mathf.Sin(ang) * 0.5f), Vector3.one * (0.1f - k * 0.01f),
                        k % 2 == 0 ? UdSmoke : vein, k % 2 == 1);
                }
                var ts = trunk.gameObject.AddComponent<Spinner>();
                ts.speed = new Vector3(0, 60f, 0);
                ts.bobAmount = 0.12f;
                ts.bobSpeed = 0.9f;
            }
        }

        // qual golem desenhar: prefere marcadores explicitos no nome (Magma/Cristal/Âmbar), cai na zona
        public static int GolemStyle(MonsterDef d)
        {
            if (d == null) return 3;
            string n = d.name ?? "";
            if (n.Contains("Magma") || d.zone == Zone.Volcano) return 1;
            if (n.Contains("Cristal") || n.Contains("Prism") || d.zone == Zone.Crystal) return 2;
            if (d.zone == Zone.Desert || n.Contains("Areia") || n.Contains("Âmbar") || n.Contains("Duna")) return 0;
            return 3;
        }

        // glifo do deserto: cada bit "1" vira um tijolinho no quadriculado 3x3
        static void DesertGlyph(Transform t, Vector3 at, int kind, float s, Color c, float depth)
        {
            // The double modulo keeps a negative kind in range. With 4 glyphs, kind -1 gives
            // ((-1%4)+4)%4 = 3. Each entry needs at least nine characters, or g[k] throws.
            string g = DesertGlyphs[((kind % DesertGlyphs.Length) + DesertGlyphs.Length) % DesertGlyphs.Length];
            for (int k = 0; k < 9; k++)
                if (g[k] == '1')
                    B(t, at + new Vector3((k % 3 - 1) * s, (1 - k / 3) * s, 0), new Vector3(s * 0.8f, s * 0.8f, depth), c, true);
        }

        // chama: dois cubos girados 45 graus, o menor e mais quente por cima
        static Transform DesertFlame(Transform t, Vector3 at, float w, float h, Color c, Color hot)
        {
            var f = P(t, at, "Chama");
            B(f, new Vector3(0, h * 0.5f, 0), new Vector3(w, h, w), c, true).transform.localRotation = Quaternion.Euler(0, 45, 0);
            B(f, new Vector3(0, h * 0.95f, 0), new Vector3(w * 0.5f, h * 0.4f, w * 0.5f), hot, true).transform.localRotation = Quaternion.Euler(0, 45, 0);
            return f;
        }

        // ESCORPIAO DO DESERTO via Sculpt
        static CharacterModel ScorpionS(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.55f);

            // The static flag is saved here and restored in finally, so even if a part throws,
            // later builders see the value they had before.
            bool prevLite = Sculpt.Light;
            Sculpt.Light = !Sculpt.Detailed;
            try
            {
                var shell = d.color;
                var shellD = Sculpt.Dk(d.color, 0.38f);
                var shellL = Sculpt.Lt(d.color, 0.28f);
                var under = Color.Lerp(d.color, d.color2, 0.55f);
                var memb = Sculpt.Lt(Color.Lerp(d.color2, C("d8c09a"), 0.35f), 0.1f);
                var tipC = Sculpt.Dk(d.color2, 0.55f);
                var venom = d.fx;
                var glow = Sculpt.Lt(d.fx, 0.45f);
                var eye = Color.Lerp(C("ffe24a"), d.fx, 0.35f);
                var dust = C("d9bf86");

                bool desert = d.zone == Zone.Desert;
                // An "Astral" name turns on the nine glowing carapace dots below. A null name
                // counts as not legendary.
                bool legend = d.name != null && d.name.Contains("Astral");

                // TORSO: caixa plana e larga (disco chato)
                var t = m.torso;
                Sculpt.Part(t, K(d, "esc_corpo"), 0.035f, v => Sculpt.Orb(v, shellD, under, 21, 13, 13, 0.02f, 0.4f, 0.35f, 1.1f, 0.025f),
                    shell, 0.02f);

                // All four limbs share the same ±0.14, -0.02 placement.
                m.armL.localPosition = new Vector3(-0.14f, -0.02f, 0);
                m.armR.localPosition = new Vector3(0.14f, -0.02f, 0);
                m.legL.localPosition = new Vector3(-0.14f, -0.02f, 0);
                m.legR.localPosition = new Vector3(0.14f, -0.02f, 0);

                // PATAS: variantes distintas em cada membro, trocadas entre esquerda e direita
                A(m.armL, "esc_patasA_E", -1f, 0, 2);
                A(m.legL, "esc_patasB_E", -1f, 1, 3);
                A(m.armR, "esc_patasA_D", 1f, 1, 3);
                A(m.legR, "esc_patasB_D", 1f, 0, 2);

                m.head.localPosition = new Vector3(0, 0.03f, 0.6f);
                var h = m.head;
                Sculpt.Part(h, K(d, "esc_cabeca"), 0.03f, v => { Sculpt.Dome(v, shell, 17, 11, 11, 0.02f, 0.55f, 0.5f, 0.45f, 0.5f); Sculpt.Orb(v, shellD, Color.clear, 7, 5, 5, 0.015f, 0.3f, 0.2f, 0.3f, 0.04f); },
                    shell, 0.02f);

                // MANDIBULAS e OLHOS: um olho frontal e tres laterais de cada lado
                foreach (float sx in new[] { -1f, 1f })
                {
                    // Each side gets one front pair at z -0.205/-0.24 and three side pieces. Those
                    // run x 0.17 to 0.23, z -0.08 to -0.16, and shrink from 0.032 to 0.024.
                    B(h, new Vector3(sx * 0.045f, 0.15f, -0.205f), new Vector3(0.06f, 0.03f, 0.03f), shellD, false);
                    B(h, new Vector3(sx * 0.045f, 0.165f, -0.24f), new Vector3(0.05f, 0.045f, 0.05f), eye, true);
                    for (int i = 0; i < 3; i++)
                        B(h, new Vector3(sx * (0.17f + i * 0.03f), 0.11f - i * 0.015f, -0.08f - i * 0.04f),
                            Vector3.one * (0.032f - i * 0.004f), eye, true);
                }

                // PINCAS: braco, pinca e dedo esculpidos, um par espelhado
                foreach (float sx in new[] { -1f, 1f })
                {
                    string v = sx < 0 ? "E" : "D";
                    // The claw pivots are parented to the head, not to armL/armR, so the pincers
                    // move with the head.
                    var arm = P(h, new Vector3(sx * 0.2f, -0.01f, -0.06f), sx < 0 ? "ClawL" : "ClawR");
                    Sculpt.Part(arm, K(d, "esc_braco" + v), 0.03f, v2 => Sculpt.Mold(v2, shellD, 7, 9, 5, 0.11f, 1.05f, 0.03f, 0.02f, 0.05f), shell, 0.02f);
                    var chela = P(arm, new Vector3(sx * 0.3f, 0.06f, 0.3f), sx < 0 ? "ChelaL" : "ChelaR");
                    // sx -1 yaws the left pincer +14 degrees, and the right gets -14.
                    chela.localRotation = Quaternion.Euler(0, -sx * 14f, 0);   // pinça gira pra dentro

                    // Shades alternate by side: the right pincer is shellD with a shell finger,
                    // and the left is the reverse.
                    Sculpt.Part(chela, K(d, "esc_pinca" + v), 0.03f, v2 =>
                        Sculpt.Mold(v2, sx > 0 ? shellD : shell, 11, 9, 5, 0f, 0.78f, 0.023f, -0.01f, 0.11f), shell, 0.02f);

                    Sculpt.Part(P(chela, new Vector3(sx * 0.05f, 0.005f, 0.24f), sx < 0 ? "FingerL" : "FingerR"), K(d, "esc_dedo" + v), 0.03f,
                        v2 => Sculpt.Mold(v2, sx > 0 ? shell : shellD, 7, 9, 5, 0f, 0.68f, 0.02f, 0.005f, 0.05f), shell, 0.02f);
                }

                // CAUDA de 4 gomos curtos segmentados, todos na cor da casca
                m.tail = P(t, new Vector3(0, 0.1f, -0.74f), "Tail");
                float wL = 0.27f, wW = 0.26f, wH = 0.25f, wP = 0.24f;
                float w0 = 0.12f, w1 = 0.108f, w2 = 0.098f, w3 = 0.088f;
                float[] seg = { wL, wW, wH, wP };
                float[] rad = { w0, w1, w2, w3 };
                float[] pitch = { -40f, 35f, 35f, 35f };
                var cur = m.tail;
                for (int i = 0; i < 4; i++)
                {
                    // Each segment after the first is a child of the previous one, placed one
                    // previous-length along its y. The pitches add up: -40, -5, 30, 65 relative to
                    // the tail, then 105 at the stinger.
                    var sg = P(cur, i == 0 ? Vector3.zero : new Vector3(0, seg[i - 1], 0), "Seg" + i);
                    sg.localRotation = Quaternion.Euler(pitch[i], 0, 0);
                    // L and r are declared inside the loop body, so each lambda captures its own
                    // segment's values even if it runs after the loop.
                    float L = seg[i], r = rad[i];
                    Sculpt.Part(sg, K(d, "esc_cauda" + i), 0.03f, v2 => Sculpt.Lathe(v2, shell, L, r, 10, 8, 9, 0f, 0.82f, 0.72f), shell, 0.02f);
                    cur = sg;
                }

                // FERRÃO na ponta da cauda: bulbo esculpido, espinhos de veneno e ponta brilhante
                var stinger = P(cur, new Vector3(0, seg[3], 0), "Stinger");
                stinger.localRotation = Quaternion.Euler(40f, 0, 0);
                Sculpt.Part(stinger, K(d, "esc_ferrao"), 0.03f, v2 => Sculpt.Orb(v2, shell, glow, 12, 8, 7, 0.012f, 0.42f, 0.36f, 0.45f, 0.045f),
                    shell, 0.02f);
                foreach (float sx in new[] { -1f, 1f })
                    B(stinger, new Vector3(sx * 0.093f, 0.1f, 0.03f), new Vector3(0.02f, 0.09f, 0.07f), venom, true);
                B(stinger, new Vector3(0, 0.07f, 0.1f), new Vector3(0.06f, 0.06f, 0.02f), venom, true);
                B(stinger, new Vector3(0, 0.285f, 0.205f), Vector3.one * 0.028f, glow, true);
                P(stinger, new Vector3(0, 0.28f, 0.22f), "VenomTip");

                if (legend)
                {
                    // pontos brilhantes espalhados pela carapaca, sempre na mesma disposicao
                    var rng = new System.Random(5);
                    for (int i = 0; i < 9; i++)
                    {
                        // sx lies within ±0.24 and sz between 0.4 and -0.65. The height
                        // 0.2-|sx|*0.3 drops to 0.128 at the edges. Pieces with i = 0, 3 and 6 use
                        // the larger 0.04 size.
                        float sx = ((float)rng.NextDouble() * 2f - 1f) * 0.24f;
                        float sz = 0.4f - (float)rng.NextDouble() * 1.05f;
                        B(t, new Vector3(sx, 0.2f - Mathf.Abs(sx) * 0.3f, sz), Vector3.one * (i % 3 == 0 ? 0.04f : 0.028f), glow, true);
                    }
                }
            }
            finally
            {
                Sculpt.Light = prevLite;
            }
            // This runs after finally has restored Sculpt.Light. If the build throws, it is
            // skipped and the exception propagates.
            DesertMotion.Attach(root, m, d, DesertMotion.Kind.Scorpion);
            return m;
        }
    }
}
