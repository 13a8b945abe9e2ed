using UnityEngine;

namespace SelvaNex
{
    public static partial class EquipVisuals
    {
        // Paleta do set Grau do jogador. Cachea pelo look para raridades que
        // compartilham as cores.
        static MythicSets.Pal ArcPal(Item it)
        {
            Color H(string h) { return VoxelFactory.Hex(h); }
            int lk = ArcLook(it);
            string key = "arc" + lk;
            MythicSets.Pal q;
            if (gpals.TryGetValue(key, out q) && q != null) return q;
            q = new MythicSets.Pal { index = ArcLegs0 + gpals.Count, id = "grau" + gpals.Count };
            switch (lk)
            {
                case 0: // aco polido: blindagem cinza-prata com frisos gravados.
                    q.cloth = H("acb8c6"); q.clothDk = H("33405a");
                    q.plate = H("b8a888"); q.plateHi = H("d0c0a8"); q.plateDk = H("8e8068");
                    q.under = H("53597e"); q.leather = H("5a402c");
                    q.accent = H("c4b89c"); q.accentDk = H("8a8270");
                    q.trim = H("aaa898"); q.trimDk = H("5e4830");
                    q.claw = H("d8dce4"); q.hot = H("ecf0f6"); q.glow = H("7ac0ff");
                    q.bladeDk = H("5a6070"); q.engrave = 0;
                    break;
                case 1: // losango azul-real: tunica e manto azul marinho sobre cota de malha.
                    q.cloth = H("23408f"); q.clothDk = H("152a60");
                    q.plate = H("3c5490"); q.plateHi = H("5a80dc"); q.plateDk = H("24408a");
                    q.under = H("dccca4"); q.leather = H("35486e");
                    q.accent = H("eee4ce"); q.accentDk = H("c4b89e");
                    q.trim = H("b8a064"); q.trimDk = H("806830");
                    q.claw = H("dceaf6"); q.hot = H("b0eeff"); q.glow = H("6ad8ff");
                    q.bladeDk = H("32486a"); q.engrave = 1;
                    break;
                case 2: // Sentença andoriana: couraca ovoide alta (manto claro + dourado).
                    q.cloth = H("46247a"); q.clothDk = H("2c1450");
                    q.plate = H("6a3e9c"); q.plateHi = H("8c5cca"); q.plateDk = H("482476");
                    q.under = H("c0a874"); q.leather = H("3e2622");
                    q.accent = H("dcd2ec"); q.accentDk = H("ae9ec4");
                    q.trim = H("e0b84a"); q.trimDk = H("a8842e");
                    q.claw = H("e8dcc8"); q.hot = H("ecc4ff"); q.glow = H("c27aff");
                    q.bladeDk = H("605a92"); q.engrave = 2;
                    break;
                case 3: // placas de garanhÃ£o: chapas de vermelho e carvÃ£o com dragÃ£o e Ã¢mbar.
                    q.cloth = H("6e1020"); q.clothDk = H("3e0812");
                    q.plate = H("221c26"); q.plateHi = H("34303c"); q.plateDk = H("141016");
                    q.under = H("c89a3a"); q.leather = H("2c2620");
                    q.accent = H("4a3a40"); q.accentDk = H("1c1820");
                    q.trim = H("f0c040"); q.trimDk = H("b08a20");
                    q.claw = H("c81830"); q.hot = H("ff7060"); q.glow = H("ffae3a");
                    q.bladeDk = H("e8c060"); q.engrave = 3;
                    break;
                case 4: // manto arquimÃ¡gico: Ã­ndigo, Ã¡reas de prata, run­as e dragÃµes ciano.
                    q.cloth = H("1a1650"); q.clothDk = H("0c0a32");
                    q.plate = H("282478"); q.plateHi = H("3c389c"); q.plateDk = H("18165a");
                    q.under = H("746aa8"); q.leather = H("241e44");
                    q.accent = H("4a4080"); q.accentDk = H("2c2560");
                    q.trim = H("f2d68a"); q.trimDk = H("c0a050");
                    q.claw = H("6ae0ff"); q.hot = H("c8f4ff"); q.glow = H("9ad8ff");
                    q.bladeDk = H("b09a54"); q.engrave = 4;
                    break;
                default: // sudÃ¡rio com dragÃµes e runas de prata.
                    q.cloth = H("f0ece2"); q.clothDk = H("dcd8cc");
                    q.plate = H("dad04a"); q.plateHi = H("f8f0c0"); q.plateDk = H("b0ac5a");
                    q.under = H("605c52"); q.leather = H("6a4a2c");
                    q.accent = H("dde4e8"); q.accentDk = H("b4bcc0");
                    q.trim = H("c0c8cc"); q.trimDk = H("c09a40");
                    q.claw = H("7ac8ff"); q.hot = H("ffffff"); q.glow = H("a8d8ff");
                    q.bladeDk = H("d8b860"); q.engrave = 4;
                    break;
            }
            // Acabamento: pouco metalico; o look 0 com brilho menor.
            q.metal = 0.08f;
            q.gloss = lk == 0 ? 0.30f : 0.55f;
            // Brilho no contorno (rim), mais forte conforme o look.
            float[] rmult = { 0f, 0.03f, 0.06f, 0.12f, 0.18f, 0.16f };
            q.rim = q.glow * rmult[lk];
            q.blade = q.trimDk;
            gpals[key] = q;
            return q;
        }

        // Cores de icone de UI para os conjuntos Grau e de Couro.
        public static void ArcIconColors(Item it, ref Color main, ref Color gold, ref Color gem)
        {
            if (!IsArcane(it) && !IsLeatherSet(it)) return;
            MythicSets.Pal p = IsArcane(it) ? ArcPal(it) : LeaPal(it);
            main = Color.Lerp(p.cloth, p.plateHi, 0.25f);
            gold = p.trim;
            gem = p.glow;
        }

        // Hash determinÃ­stico 0..1 a partir de um inteiro (sem estado).
        static float Hash01(int x)
        {
            unchecked
            {
                uint h = (uint)x * 0x9E3779B1u;
                h ^= h >> 15; h *= 0x85EBCA77u; h ^= h >> 13;
                return (h & 0xFFFFFF) / 16777216f;
            }
        }

        // Placa em duas camadas: base larga na cor a, miolo mais estreito e saliente na cor b.
        static void RS(Transform p, Vector3 pos, float w, float h, float d, Color a, Color b, MK k, Vector3 e)
        {
            Q(p, pos, V(w, h, d * 0.70f), a, k, e);
            Q(p, pos, V(w * 0.70f, h - 0.006f, d), b, k, e);
        }

        // Cor e material do friso por tier: abaixo de 1 usa bladeDk em pano; senao trim.
        static Color ArcTrim(MythicSets.Pal p, int t) { return t < 1 ? p.bladeDk : p.trim; }
        static MK ArcTrimK(int t) { return t < 1 ? MK.Cloth : MK.Trim; }

        // Faixa de pelo/penas: n tufos distribuidos de a ate b, alternando o tom
        // accent com variantes mais clara e mais escura.
        static void Fur(Transform p, Vector3 a, Vector3 b, int n, float size,
                        MythicSets.Pal pal, int seed, bool ermine)
        {
            Color c0 = Color.Lerp(pal.accent, Color.white, 0.25f);
            Color c2 = Color.Lerp(pal.accent, Color.black, 0.14f);
            for (int i = 0; i < n; i++)
            {
                float f = n <= 1 ? 0.5f : (float)i / (n - 1);
                Vector3 pos = Vector3.Lerp(a, b, f);
                float h = Hash01(seed + i * 7);
                float sz = size * (0.82f + 0.36f * h);
                Color col = (i % 3 == 0) ? pal.accent : (i % 3 == 1) ? c0 : c2;
                Vector3 ro = V((h - 0.5f) * 22f, h * 40f, (Hash01(seed + i * 13) - 0.5f) * 26f);
                Q(p, pos + V(0f, (h - 0.5f) * size * 0.25f, (i % 2) * 0.008f),
                  V(sz, sz * 0.8f, sz), col, MK.Cloth, ro);
                if (ermine && i % 3 == 1)
                    // cauda do arminho, em accentDk.
                    Q(p, pos + V(0f, sz * 0.42f, (i % 2) * 0.008f),
                      V(0.026f, 0.014f, 0.040f), pal.accentDk, MK.Cloth, ro);
            }
        }

        // Uma runa: haste vertical + dois tracos diagonais.
        static void Glyph(Transform parent, Vector3 pos, Vector3 euler, float sz, int seed, Color col, MK k)
        {
            Transform t = VoxelFactory.Pivot(parent, pos, "Runa");
            t.localRotation = Quaternion.Euler(euler);
            float th = Mathf.Max(0.011f, sz * 0.14f);
            Q(t, Vector3.zero, V(th, sz, 0.008f), col, k);
            for (int a = 0; a < 2; a++)
            {
                float u = (Hash01(seed + a * 17) - 0.5f) * sz * 0.6f;
                float s = Hash01(seed + a * 31) < 0.5f ? -1f : 1f;
                if (a == 1 && Hash01(seed + 5) < 0.5f) s = -s;   // inverte o lado do segundo traco.
                Q(t, V(s * sz * 0.17f, u, 0.002f * (a + 1)),
                  V(sz * 0.4f, th, 0.008f), col, k, V(0f, 0f, s * (25f + Hash01(seed + a * 7) * 35f)));
            }
        }

        // Brilhos (cruz ou losango) espalhados por uma area (Z fixo).
        static void Stars(Transform p, Vector3 c, float w, float h, float z, int n, int seed, MythicSets.Pal pal)
        {
            for (int i = 0; i < n; i++)
            {
                float dx = (Hash01(seed + i * 13) - 0.5f) * w;
                float dy = (Hash01(seed + i * 29 + 5) - 0.5f) * h;
                float sz = 0.016f + Hash01(seed + i * 41) * 0.012f;
                Vector3 o = c + V(dx, dy, z + (i % 2) * 0.002f);
                if (Hash01(seed + i * 53) > 0.78f)
                {
                    Q(p, o, V(sz * 2.4f, sz * 0.6f, 0.014f), pal.hot, MK.Hot);
                    Q(p, o + V(0, 0, 0.003f), V(sz * 0.6f, sz * 2.4f, 0.014f), pal.hot, MK.Hot);
                }
                else
                    Q(p, o, V(sz, sz, 0.014f), pal.hot, MK.Hot, V(0f, 0f, 45f));
            }
        }

        // CÃ­rculo mÃ¡gico: anel externo de 24 segmentos com 6 runas, girando; anel
        // interno de 16 segmentos com 8 raios, girando ao contrario; na versao
        // celestial, 8 estrelas em volta; gema no centro.
        static void MagicCircle(Transform parent, Vector3 pos, Vector3 euler,
                                float r, MythicSets.Pal p, bool celestial, int seed)
        {
            Transform ring = VoxelFactory.Pivot(parent, pos, "CirculoMagico");
            ring.localRotation = Quaternion.Euler(euler);
            Transform outer = VoxelFactory.Pivot(ring, Vector3.zero, "giro");
            for (int i = 0; i < 24; i++)
            {
                float a = i / 24f * Mathf.PI * 2f;
                Q(outer, V(Mathf.Cos(a) * r, Mathf.Sin(a) * r, (i % 2) * 0.002f),
                  V(Mathf.PI * 2f * r / 24f * 1.04f, 0.016f, 0.010f), p.glow, MK.Glow,
                  V(0f, 0f, a * Mathf.Rad2Deg + 90f));
            }
            for (int i = 0; i < 6; i++)
            {
                float a = (i + 0.5f) / 6f * Mathf.PI * 2f;
                Glyph(outer, V(Mathf.Cos(a) * r * 0.84f, Mathf.Sin(a) * r * 0.84f, 0.004f),
                      V(0f, 0f, a * Mathf.Rad2Deg - 90f), r * 0.2f, seed + i * 19, p.hot, MK.Glow);
            }
            outer.gameObject.AddComponent<Spinner>().speed = V(0f, 0f, 10f);
            Transform inner = VoxelFactory.Pivot(ring, V(0f, 0f, 0.006f), "giro2");
            float r2 = r * 0.66f;
            for (int i = 0; i < 16; i++)
            {
                float a = i / 16f * Mathf.PI * 2f;
                Q(inner, V(Mathf.Cos(a) * r2, Mathf.Sin(a) * r2, (i % 2) * 0.002f),
                  V(Mathf.PI * 2f * r2 / 16f * 1.04f, 0.012f, 0.008f),
                  celestial ? p.hot : p.glow, MK.Glow, V(0f, 0f, a * Mathf.Rad2Deg + 90f));
            }
            float r3 = r2 * 0.7f;
            for (int ring2 = 0; ring2 < 2; ring2++)
                for (int i = 0; i < 4; i++)
                {
                    float a = (ring2 * 45f + i * 90f) * Mathf.Deg2Rad;
                    Q(inner, V(Mathf.Cos(a) * r3, Mathf.Sin(a) * r3, 0.003f + ring2 * 0.002f),
                      V(r3 * 2f, 0.010f, 0.006f), p.glow, MK.Glow, V(0f, 0f, a * Mathf.Rad2Deg + 90f));
                }
            if (celestial)
            {
                // 8 estrelas em volta do anel interno.
                for (int i = 0; i < 8; i++)
                {
                    float a = i / 8f * Mathf.PI * 2f;
                    Q(inner, V(Mathf.Cos(a) * r3 * 1.42f, Mathf.Sin(a) * r3 * 1.42f, 0.006f),
                      V(0.030f, 0.030f, 0.012f), p.hot, MK.Hot, V(0f, 0f, 45f));
                }
            }
            inner.gameObject.AddComponent<Spinner>().speed = V(0f, 0f, -16f);
            Q(ring, V(0f, 0f, 0.010f), V(0.05f, 0.05f, 0.014f), p.hot, MK.Hot, V(0f, 0f, 45f));
        }
    }
}
