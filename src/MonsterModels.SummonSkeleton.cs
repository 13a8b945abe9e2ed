using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Modelos 3D das invocações (looks a partir de SummonLook0):
    /// Esqueleto, Elemental de Fogo, Golem, Espectro, Lobo, Ave, Ent e Cavaleiro da Morte.
    /// Cada peça é posicionada e escalada por smK.
    /// </summary>
    public static partial class MonsterModels
    {
        private static Vector3 SV(float x, float y, float z) => new Vector3(x, y, z) * smK;

        private static GameObject Sm(Transform t, float x, float y, float z, float sx, float sy, float sz, Color c, bool glow = false)
            => B(t, new Vector3(x, y, z) * smK, new Vector3(sx, sy, sz) * smK, c, glow);

        private static GameObject SmR(Transform t, float x, float y, float z, float sx, float sy, float sz, Color c, float rx, float ry = 0f, float rz = 0f, bool glow = false)
        {
            var g = Sm(t, x, y, z, sx, sy, sz, c, glow);
            g.transform.localRotation = Quaternion.Euler(rx, ry, rz);
            return g;
        }

        private static Transform SmP(Transform t, float x, float y, float z, string n) => P(t, new Vector3(x, y, z) * smK, n);

        private static void SmSpin(Transform t, float speedY, float bob, float bobSpeed)
        {
            var sp = t.gameObject.AddComponent<Spinner>();
            sp.speed = new Vector3(0f, speedY, 0f);
            sp.bobAmount = bob;
            sp.bobSpeed = bobSpeed;
        }

        private static CharacterModel SummonModel(Transform root, MonsterDef d)
        {
            if (!IsSummonLook(d)) return null;
            try
            {
                smK = 1f;                                      // invocáveis em tamanho-padrão
                switch (d.look - SummonLook0)
                {
                    case 0:  return SumSkeleton(root, d);
                    case 1:  return SumFire(root, d);
                    case 2:  return SumGolem(root, d);
                    case 3:  return SumWraith(root, d);
                    case 4:  return SumWolf(root, d);
                    case 5:  return SumBird(root, d);
                    case 6:  return SumEnt(root, d);
                    default: return SumDeathKnight(root, d);
                }
            }
            finally { smK = 1f; }
        }

        // Esqueleto (40) — crânio com mitra, manto rasgado, escudo e lâmina.
        private static CharacterModel SumSkeleton(Transform root, MonsterDef d)
        {
            const float K = 0.92f;
            var m = Skeleton(root, K);
            Color robe = d.color,
                  mantle = Color.Lerp(d.color, C("6a6050"), 0.45f),
                  glow = d.fx,
                  bone = C("d8ceae"),
                  cloth = d.color2,
                  cloak = Color.Lerp(d.color2, Color.black, 0.4f),
                  hold = C("4a3020"),
                  boneDkr = C("b8ae92"),
                  wood = C("54301c"),
                  rose = C("b0703a"),
                  gem = C("cc7040");
            // ---- TORSO — espinha, vértebras, clavícula, esterno, cinto e tiras do manto ----
            var T = m.torso;
            Sm(T, 0f, 0.32f, -0.08f, 0.09f, 0.62f, 0.09f, mantle);                  // espinha
            Sm(T, 0f, 0.02f, 0f, 0.36f, 0.12f, 0.22f, robe);                        // lombar
            Sm(T, 0f, 0.42f, -0.01f, 0.14f, 0.22f, 0.14f, glow, true);              // núcleo brilhante vertebral
            for (int i = 0; i < 4; i++)
                Sm(T, 0f, 0.30f + i * 0.085f, 0f, 0.30f + i * 0.035f, 0.045f, 0.24f, robe);  // discos vertebrais
            Sm(T, 0f, 0.42f, 0.125f, 0.05f, 0.30f, 0.03f, robe);                    // alma frontal
            Sm(T, 0f, 0.64f, 0.01f, 0.50f, 0.05f, 0.09f, robe);                     // clavícula
            foreach (float s in new float[] { -1, 1 })
                Sm(T, s * 0.13f, 0.52f, -0.13f, 0.14f, 0.18f, 0.03f, mantle);       // costelas dorsais
            // esterno com leve torção
            SmR(T, -0.09f, 0.50f, 0.14f, 0.24f, 0.26f, 0.05f, bone, 0f, 0f, 6f);
            Sm(T, -0.16f, 0.60f, 0.17f, 0.03f, 0.03f, 0.02f, gem);                  // rebites do esterno
            Sm(T, -0.02f, 0.42f, 0.17f, 0.03f, 0.03f, 0.02f, gem);
            Sm(T, -0.09f, 0.375f, 0.165f, 0.20f, 0.03f, 0.02f, wood);               // borda escura por baixo
            // cinto e fivela
            Sm(T, 0f, 0.09f, 0f, 0.4f, 0.06f, 0.26f, wood);
            Sm(T, 0f, 0.09f, 0.135f, 0.08f, 0.07f, 0.02f, rose);
            for (int i = 0; i < 3; i++)
                Sm(T, -0.10f + i * 0.10f, -0.13f - (i % 2) * 0.04f, 0.12f,
                   0.09f, 0.30f - (i % 2) * 0.08f, 0.025f,             // tiras do manto rasgado
                   i == 1 ? cloak : cloth);
            for (int i = 0; i < 2; i++)
                Sm(T, -0.06f + i * 0.12f, -0.16f, -0.12f, 0.11f, 0.36f, 0.025f, cloak);  // tiras das costas
            // capa presa ao tronco, balança com CapeSway
            var summonCape = SmP(T, 0.06f, 0.60f, -0.15f, "Capa");
            Sm(summonCape, 0f, -0.30f, 0f, 0.22f, 0.60f, 0.025f, cloth);           // painel da capa
            SmR(summonCape, 0.04f, -0.66f, 0f, 0.12f, 0.14f, 0.025f, cloak, 0f, 0f, 14f); // cauda escura, levemente inclinada
            summonCape.gameObject.AddComponent<CapeSway>();
            // ---- cabeça: crânio com faixa e mitra ----
            m.head.localPosition = SV(0f, 0.76f, 0.02f);
            var H = m.head;
            Sm(H, 0f, 0.13f, -0.01f, 0.32f, 0.30f, 0.32f, robe);                    // crânio
            Sm(H, 0f, 0.17f, 0.165f, 0.30f, 0.05f, 0.03f, mantle);                  // faixa da testa
            // ---- cavidades oculares com brilho ----
            foreach (float s in new float[] { -1, 1 })
            {
                Sm(H, s * 0.075f, 0.09f, 0.155f, 0.09f, 0.08f, 0.02f, Hole);                 // buraco negro
                Sm(H, s * 0.075f, 0.09f, 0.166f, 0.045f, 0.045f, 0.01f, glow, true);         // brilho central
                SmR(H, s * 0.11f, 0.17f, 0.17f, 0.025f, 0.09f, 0.01f, glow, 0f, 0f, s * -25f, true);  // traços brilhantes angulares
                Sm(H, s * 0.16f, 0.06f, 0.08f, 0.02f, 0.06f, 0.10f, mantle);                 // maçãs do rosto
            }
            Sm(H, 0f, 0.02f, 0.162f, 0.04f, 0.05f, 0.02f, Hole);                    // narina
            Sm(H, 0f, -0.07f, 0.04f, 0.26f, 0.07f, 0.24f, robe);                    // mandíbula
            Sm(H, 0f, -0.035f, 0.158f, 0.22f, 0.015f, 0.02f, Hole);                 // gengiva de sombra
            Sm(H, 0f, -0.02f, 0.162f, 0.20f, 0.025f, 0.015f, boneDkr);              // fileira de dentes superior
            Sm(H, 0f, -0.05f, 0.162f, 0.18f, 0.02f, 0.015f, boneDkr);               // fileira de dentes inferior
            Sm(H, 0f, 0.27f, -0.01f, 0.36f, 0.11f, 0.36f, bone);                    // mitra/topo
            Sm(H, 0f, 0.22f, -0.01f, 0.38f, 0.03f, 0.38f, wood);                    // aba na base da mitra
            Sm(H, 0f, 0.35f, -0.01f, 0.04f, 0.07f, 0.32f, gem);                     // crista no topo
            Sm(H, 0.1f, 0.30f, 0.15f, 0.07f, 0.04f, 0.07f, wood);                   // detalhe frontal da mitra
            foreach (float s in new float[] { -1, 1 })                              // abas laterais da mitra
                SmR(H, s * 0.2f, 0.25f, 0f, 0.03f, 0.14f, 0.1f, rose, 0f, 0f, s * -18f);
            // ---- BRAÇOS — ossos iguais nos dois lados ----
            m.armL.localPosition = SV(-0.28f, 0.6f, 0f);
            m.armR.localPosition = SV(0.28f, 0.6f, 0f);
            void Bone(Transform A)
            {
                Sm(A, 0f, -0.18f, 0f, 0.07f, 0.32f, 0.07f, robe);                  // úmero
                Sm(A, 0f, -0.35f, 0f, 0.10f, 0.08f, 0.10f, mantle);                // cotovelo
                Sm(A, -0.025f, -0.52f, 0.02f, 0.04f, 0.28f, 0.04f, robe);          // rádio e ulna
                Sm(A, 0.025f, -0.52f, 0.02f, 0.04f, 0.28f, 0.04f, mantle);
                Sm(A, 0f, -0.68f, 0.03f, 0.1f, 0.07f, 0.1f, robe);                 // dorso da mão
                for (int i = -1; i <= 1; i++)
                    Sm(A, i * 0.03f, -0.75f, 0.06f, 0.02f, 0.08f, 0.02f, robe);    // falanges
            }
            Bone(m.armL);
            Bone(m.armR);
            // ombreira do braço esquerdo
            Sm(m.armL, -0.04f, 0.02f, 0f, 0.20f, 0.12f, 0.22f, bone);              // ombreira
            Sm(m.armL, -0.05f, -0.05f, 0f, 0.22f, 0.03f, 0.24f, wood);             // borda da ombreira
            SmR(m.armL, -0.08f, 0.12f, 0f, 0.04f, 0.12f, 0.04f, gem, 0f, 0f, 20f); // espigão da ombreira
            // braçadeira no antebraço direito
            Sm(m.armR, 0f, -0.52f, 0.02f, 0.11f, 0.15f, 0.11f, bone);
            Sm(m.armR, 0f, -0.45f, 0.02f, 0.12f, 0.025f, 0.12f, wood);             // borda da braçadeira
            m.handL.localPosition = SV(0f, -0.68f, 0.05f);
            m.handR.localPosition = SV(0f, -0.68f, 0.05f);
            // ---- escudo na mão esquerda ----
            var sh = SmP(m.handL, 0f, 0.04f, 0.1f, "Escudo");
            Sm(sh, 0f, 0f, 0f, 0.44f, 0.54f, 0.05f, hold);                         // placa do escudo
            for (int v = 0; v < 3; v++)
                Sm(sh, -0.14f + v * 0.14f, 0f, 0.028f, 0.01f, 0.50f, 0.01f, C("c89a40"));   // veios verticais
            Sm(sh, 0f, 0.27f, 0.01f, 0.46f, 0.04f, 0.07f, bone);                   // borda do topo
            Sm(sh, 0f, -0.27f, 0.01f, 0.46f, 0.04f, 0.07f, bone);                  // borda da base
            foreach (float s in new float[] { -1, 1 })
                Sm(sh, s * 0.22f, 0f, 0.01f, 0.04f, 0.58f, 0.07f, wood);           // bordas laterais de cima a baixo
            Sm(sh, 0f, 0f, 0.04f, 0.14f, 0.14f, 0.04f, gem);                       // bossa central
            Sm(sh, 0f, 0f, 0.065f, 0.07f, 0.07f, 0.02f, glow, true);               // brilho central
            SmR(sh, 0.1f, 0.12f, 0.03f, 0.02f, 0.16f, 0.01f, glow, 0f, 0f, 30f, true);   // ranhuras luminosas
            SmR(sh, -0.1f, -0.12f, 0.03f, 0.02f, 0.16f, 0.01f, glow, 0f, 0f, 30f, true);
            Sm(sh, -0.12f, 0.16f, 0.03f, 0.08f, 0.06f, 0.01f, Hole);               // furo no escudo
            // lâmina presa no encaixe da arma
            var crk = m.weaponSocket;
            Sm(crk, 0f, 0f, -0.10f, 0.05f, 0.05f, 0.20f, wood);                    // cabo inferior
            Sm(crk, 0f, 0f, -0.22f, 0.08f, 0.08f, 0.06f, gem);                     // pomo
            Sm(crk, 0f, 0f, 0.02f, 0.05f, 0.3f, 0.06f, gem);                       // guarda
            Sm(crk, 0f, 0f, 0.46f, 0.035f, 0.11f, 0.80f, C("dfcda0"));             // lâmina única, lisa
            Sm(crk, 0f, 0.06f, 0.46f, 0.02f, 0.015f, 0.78f, C("a18b5c"));          // fio da lâmina
            Sm(crk, 0f, 0.02f, 0.30f, 0.04f, 0.04f, 0.08f, bone);                  // ligação inferior
            Sm(crk, 0f, -0.04f, 0.62f, 0.04f, 0.04f, 0.10f, bone);                 // ligação superior
            Sm(crk, 0f, 0f, 0.90f, 0.03f, 0.07f, 0.08f, C("dfcda0"));              // ponta da lâmina
            foreach (float s in new float[] { -1, 1 })
                Sm(crk, s * 0.02f, 0f, 0.2f, 0.01f, 0.03f, 0.12f, glow, true);     // brilho na lateral da lâmina
            // -------- PERNAS — fêmur, joelho, tíbia, perônio e pé ---
            m.legL.localPosition = SV(-0.12f, 0f, 0f);
            m.legR.localPosition = SV(0.12f, 0f, 0f);
            foreach (var L in new[] { m.legL, m.legR })
            {
                Sm(L, 0f, -0.22f, 0f, 0.07f, 0.40f, 0.07f, robe);              // coxa
                Sm(L, 0f, -0.45f, 0.02f, 0.10f, 0.08f, 0.10f, mantle);         // joelho
                Sm(L, -0.02f, -0.66f, 0f, 0.04f, 0.36f, 0.04f, robe);          // tíbia
                Sm(L, 0.025f, -0.66f, -0.01f, 0.03f, 0.34f, 0.03f, mantle);    // perônio
                Sm(L, 0f, -0.88f, 0.05f, 0.12f, 0.06f, 0.20f, robe);           // pé
            }
            Sm(m.legR, 0f, -0.64f, 0.04f, 0.12f, 0.20f, 0.06f, bone);          // caneleira na tíbia direita
            Sm(m.legL, 0f, -0.45f, 0.07f, 0.12f, 0.10f, 0.04f, bone);          // joelheira esquerda
            // brasas emitidas pelo modelo
            ((Component)m.root).gameObject.AddComponent<EmberFx>().color = glow;
            return m;
        }


        // Elemental de Fogo (41) — corpo de brasa, labaredas, núcleo incandescente e redemoinho na cintura.
        private static CharacterModel SumFire(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.25f);                            // elemental: alto
            m.floatBob = .14f;                                        // respira flutuando
            Color core = C("d8a860"),                                  // centro quente da chama
                  yel = d.color2,                                      // veio/meio da labareda
                  ash = C("d4d4d4"),                                   // fuligem
                  hot = d.color,                                       // cor principal da chama
                  fg = C("e0301a"),                                    // vermelho
                  fgd = C("9a1808"),                                   // vermelho profundo
                  kin = C("2a1610"),                                   // pele escura
                  kib = C("44221a"),                                   // brasa escura
                  kik = C("5a3424");                                   // brasa clara
            var fx = root.gameObject.AddComponent<FireElementalFx>();   // anima as labaredas, o redemoinho e o núcleo
            void Flame(Transform F, float fx0, float fy0, float fz0, float fw, float fh, Color fc)
            {
                var fl = SmP(F, fx0, fy0, fz0, "Chama");             // pivô da labareda
                SmR(fl, 0f, fh * 0.45f, 0f, fw, fh * 0.9f, fw, fc, 0f, 45f, 0f, true);                 // corpo
                SmR(fl, 0f, fh * 0.55f, 0f, fw * 0.62f, fh * 0.95f, fw * 0.62f, Color.Lerp(fc, yel, 0.6f), 0f, 45f, 0f, true);                    // veio dourado
                SmR(fl, 0f, fh * 1.08f, 0f, fw * 0.3f, fh * 0.3f, fw * 0.3f, core, 0f, 45f, 0f, true);                            // coração quente
                fx.flames.Add(fl);                                    // animada pelo FireElementalFx
            }
            // ---- redemoinho na cintura (gira sozinho) ----
            var swirl = SmP(m.hips, 0f, 0f, 0f, "Redemoinho");
            for (int i = 0; i < 7; i++)
            {
                float t = i / 6f;
                float w = Mathf.Lerp(1.0f, .2f, t);
                SmR(swirl, 0f, -0.10f - t * 1.05f, 0f, w, .24f, w,
                    Color.Lerp(ash, fgd, t), 0f, i * 27f, 0f, true);              // disco achatado girado
                SmR(swirl, 0f, -0.10f - t * 1.05f, 0f, w * 1.12f, .1f, w * .5f,
                    Color.Lerp(yel, fg, t), 0f, i * 27f + 45f, 0f, true);         // capa rasa por cima
            }
            swirl.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 280f, 0);   // rodopia
            fx.vortex = swirl;
            // ---- tronco: peito de brasa com núcleo ----
            var T = m.torso;
            Sm(T, 0f, .50f, 0f, .92f, .86f, .62f, ash, true);                  // peito
            Sm(T, 0f, .55f, .02f, .70f, .70f, .66f, yel, true);                // núcleo
            Sm(T, 0f, .60f, .04f, .40f, .44f, .70f, core, true);               // núcleo interno
            // ---- labaredas em volta do tronco ----
            for (int i = 0; i < 6; i++)
            {
                float a = i / 6f * Mathf.PI * 2f + .5f;
                SmR(T, Mathf.Cos(a) * .42f, .30f + (i % 3) * .22f, Mathf.Sin(a) * .30f,
                    .26f, .42f, .26f, i % 2 == 0 ? fg : fgd, 0f, a * Mathf.Rad2Deg + 45f,
                    i % 2 == 0 ? 12f : -12f, true);
            }
            // topo do tronco
            Sm(T, 0f, .98f, -.02f, 1.22f, .32f, .62f, fg, true);               // topo em chama
            Sm(T, 0f, 1.00f, -.02f, 1.00f, .34f, .50f, ash, true);             // volume interno do topo
            // núcleo incandescente, animado pelo FireElementalFx
            var core2 = SmP(T, 0f, .6f, .4f, "Nucleo");
            SmR(core2, 0f, 0f, 0f, .3f, .3f, .3f, yel, 45f, 45f, 0f, true);        // cubo quente
            SmR(core2, 0f, 0f, 0f, .2f, .2f, .2f, core, 0f, 45f, 45f, true);       // centro
            fx.core = core2;
            // ---- ombreiras, barbatanas e asas ----
            foreach (float s in new float[] { -1, 1 })
            {
                SmR(T, s * .30f, .82f, .36f, .32f, .26f, .07f, kin,
                    0f, s * -14f, s *  8f);                                     // ombreira
                SmR(T, s * .30f, .82f, .40f, .24f, .03f, .02f, hot,
                    0f, s * -14f, s *  8f, true);                              // aro de brasa na ombreira
                SmR(T, s * .40f, .32f, .33f, .22f, .20f, .06f, kib,
                    0f, s * -20f, s * -10f);                                    // barbatana peitoral lateral
                SmR(T, s * .66f, 1.16f, 0f, .52f, .16f, .56f, kib,
                    0f, 0f, s * -16f);                                          // asa dorsal
                SmR(T, s * .66f, 1.07f, 0f, .50f, .04f, .54f, hot,
                    0f, 0f, s * -16f, true);                                    // aba de labareda sob a asa
                SmR(T, s * .70f, 1.26f, -.04f, .26f, .12f, .30f, kik,
                    0f, 20f, s * -24f);                                         // bordo da asa
                Flame(T, s * .66f, 1.22f, .05f, .30f, .55f, hot);           // chama que cresce do bordo da asa
                Flame(T, s * .55f, 1.18f, -.22f, .22f, .45f, fg);           // segunda chama
            }
            // ---- placa do peito e franja de chamas nas costas ----
            Sm(T, 0f, .20f, .34f, .30f, .14f, .06f, kin);
            for (int i = 0; i < 6; i++)
                Flame(T, -.45f + i * .18f, 1.05f, -.30f, .20f, .55f + (i % 2) * .30f,
                      i % 2 == 0 ? hot : fg);                          // franja de chamas
            // ---- pedras em brasa girando em volta do tronco ----
            var emb = SmP(T, 0f, .55f, 0f, "PedrasEmBrasa");
            for (int i = 0; i < 6; i++)
            {
                float a = i / 6f * Mathf.PI * 2f, rr = .95f + (i % 2) * .12f;
                float px = Mathf.Cos(a) * rr, pz = Mathf.Sin(a) * rr, py = (i % 3 - 1) * .25f;
                SmR(emb, px, py, pz, .2f, .16f, .22f, i % 2 == 0 ? kin : kib,
                    i * 30f, i * 50f, 0f);                                            // pedra dura escura
                SmR(emb, px, py, pz, .12f, .2f, .12f, i % 2 == 0 ? hot : yel,
                    i * 30f, i * 50f + 45f, 0f, true);                         // centro em chama
            }
            SmSpin(emb, -55f, .08f, 1.3f);                          // gira + bob suave
            // ---- cabeça ----
            m.head.localPosition = SV(0f, 1.24f, .10f);
            var H = m.head;
            Sm(H, 0f, .20f, 0f, .44f, .44f, .42f, ash, true);                  // crânio de brasa
            Sm(H, 0f, .16f, .2f, .48f, .26f, .08f, kin);                // face
            Sm(H, 0f, .33f, .21f, .52f, .08f, .12f, kib);                   // testa saliente
            SmR(H, 0f, .36f, .27f, .1f, .1f, .04f, hot, 0f, 0f, 45f, true);                // gema na testa
            // ---- olhos, sobrancelhas e bochechas ----
            foreach (float s in new float[] { -1, 1 })
            {
                Sm(H, s * .11f, .22f, .245f, .12f, .06f, .02f, core, true);
                SmR(H, s * .11f, .27f, .25f, .14f, .03f, .02f, kik, 0f, 0f, s * 18f);
                SmR(H, s * .27f, .15f, .05f, .08f, .24f, .3f, kib, 0f, 0f, s * 10f);
            }
            Sm(H, 0f, .04f, .2f, .36f, .1f, .12f, kib);                     // queixo
            Sm(H, 0f, .1f, .245f, .2f, .035f, .02f, yel, true);                 // boca brilhante
            Sm(H, 0f, .44f, 0f, .5f, .06f, .48f, kib);                      // tampa do topo da cabeça
            for (int i = 0; i < 5; i++)
            {
                float a = i / 5f * Mathf.PI * 2f;                          // coroa de pontas em círculo
                SmR(H, Mathf.Sin(a) * .24f, .52f, Mathf.Cos(a) * .23f,
                    .06f, .14f, .06f, i == 0 ? core : yel, 0f, 45f, 0f, true);
            }
            // labaredas no topo da cabeça
            for (int i = 0; i < 5; i++)
            {
                Flame(H, -.18f + i * .09f, .44f, -.06f + (i % 2) * .08f, .13f,
                      .4f + (i == 2 ? .35f : 0f), i == 2 ? yel : hot);                        // central mais alta
            }
            // ---- braços ----
            m.armL.localPosition = SV(-.84f, .88f, 0f);
            m.armR.localPosition = SV(.84f, .88f, 0f);
            foreach (var A in new[] { m.armL, m.armR })
            {
                float s = A == m.armL ? -1 : 1;
                Sm(A, s * .05f, -.28f, 0f, .32f, .5f, .32f, ash, true);              // braço
                Sm(A, s * .06f, -.22f, 0f, .38f, .14f, .38f, kib);             // anel no ombro
                Sm(A, s * .08f, -.72f, .02f, .42f, .44f, .42f, kin);        // antebraço
                Sm(A, s * .08f, -.72f, .23f, .05f, .34f, .02f, hot, true);           // veio de brasa frontal
                Sm(A, s * .29f, -.7f, .02f, .02f, .30f, .05f, hot, true);            // veio de brasa lateral
                Sm(A, s * .08f, -1.08f, .04f, .50f, .42f, .50f, hot, true);                // mão em brasa
                Sm(A, s * .08f, -1.08f, .04f, .30f, .46f, .30f, yel, true);                // veio dourado da mão
                Flame(A, s * .08f, -.95f, -.05f, .26f, .5f, hot);
                Flame(A, s * .2f, -.5f, -.1f, .18f, .35f, fg);
            }
            m.handL.localPosition = SV(-.08f, -1.1f, .05f);
            m.handR.localPosition = SV(.08f, -1.1f, .05f);
            return m;
        }
    }
}
