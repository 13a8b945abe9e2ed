using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Aurivantus: o que falta da montagem da cidade de ouro (portão norte, praça da fonte, rios,
    // altar da Corrupção, arcada do pé da escada, estátuas) e as suas medidas.
    public partial class WorldMode : MonoBehaviour
    {
        // o centro da cidade é o da Cidade das Dunas, no Deserto de Âmbar
        static readonly Vector2 AuriCenter = WorldGen.CityDunas;
        const float AuriNearDist = 1200f;                 // mais perto que isto a cidade monta a parte de perto

        static readonly Color ASand = new Color(0.87f, 0.77f, 0.56f);
        static readonly Color ADark = new Color(0.16f, 0.13f, 0.11f);
        // camadas de rocha debaixo do ilhão
        static readonly Color ARock1 = new Color(0.56f, 0.46f, 0.35f);
        static readonly Color ARock2 = new Color(0.49f, 0.4f, 0.31f);
        static readonly Color ARock3 = new Color(0.62f, 0.52f, 0.39f);
        static readonly Color ARock4 = new Color(0.44f, 0.36f, 0.28f);

        // glifos 5×3 ('X' = caixinha), linha 0 no topo; o 0 é o Y da Galeria do portão
        static readonly string[][] AGlyphs =
        {
            new[] { "X.X", "X.X", ".X.", ".X.", ".X." },
            new[] { "XXX", "X..", "XXX", "..X", "XXX" },
            new[] { "X.X", "XXX", "X.X", "XXX", "X.X" },
            new[] { ".X.", "X.X", "XXX", "X.X", ".X." },
            new[] { "XXX", ".X.", ".X.", ".X.", "XXX" },
            new[] { "X..", "XX.", "X.X", "XX.", "X.." },
            new[] { "XXX", "X.X", "X.X", "X.X", ".X." },
            new[] { ".X.", "XXX", ".X.", "X.X", "X.X" },
            new[] { "X.X", ".X.", "X.X", ".X.", "X.X" },
            new[] { "XX.", "X.X", "XX.", "X.X", "XX." },
            new[] { "..X", ".XX", "X.X", ".XX", "..X" },
            new[] { "XXX", "X.X", ".X.", "X.X", "XXX" },
        };

        // lotes de serviço (x, z relativos ao centro): forja e runas a leste, boutique e cofre a oeste
        static readonly Rect[] AuriServiceLots = { new Rect(56f, 43f, 62f, 31f), new Rect(-118f, 43f, 62f, 31f) };
        // lote do Altar da Corrupção (octógono de raio AltarTopR com degraus), a leste
        static readonly Rect AuriAltarLot = new Rect(125f, -31f, 62f, 62f);

        const string AuriSmithText = "O ouro de Aurivantus só aceita o martelo de quem tem paciência. Traga o minério e forjamos juntos.";
        const string AuriRuneText = "As runas dos Primordiais ainda respondem. Grave-as na mesa rúnica e funda as que não lhe servem.";
        const string AuriStylistText = "Tecidos de luz dourada e cortes dos primeiros povos: escolha o visual e eu ajusto tudo.";
        const string AuriStorageText = "O que guardar aqui fica sob o selo do cofre e te espera em qualquer armazém do reino.";

        List<WorldGen.Box> an;                            // caixas da parte de perto, só durante a montagem
        float auriZN;                                     // z do arco norte (topo da escada)
        float auriStFootY, auriStFootZ;                   // pé da escada de luz
        Vector3 auriSvcChest;                             // o baú do armazém no salão do cofre

        // a fonte de ouro: a meio caminho entre z=66 e a borda norte menos 18u
        static float auriFountZ => AuriFountainXZ.y - AuriCenter.y;
        // o círculo mágico de subida, na avenida entre a fonte e o portão
        Vector3 auriCircleUp => AW(-22f, 0.05f, 150f);

        // Portão norte: dois pilonos, verga alta com a Galeria do glifo Y (boca na face norte a 43,5 m),
        // braseiros e luz no topo; a passagem central (±8) recebe a escada de luz.
        void AuriGate(float x, float z)
        {
            foreach (float s in new[] { -1f, 1f })
            {
                float a = x + s * 8f, b = x + s * 16f;
                AB(a, 0f, z - 4.5f, b, 30f, z + 4.5f, AMarble, true, 0f, true);
                AB(a - s * 0.3f, 0f, z - 4.8f, b + s * 0.3f, 1.2f, z + 4.8f, ASandD);                // soco
                for (float y = 6f; y < 30f; y += 6f)                                                  // frisos de ouro
                    AB(a - s * 0.1f, y, z - 4.6f, b + s * 0.1f, y + 0.3f, z + 4.6f, AGoldD, false);
                AGlyph(4 + (s > 0f ? 1 : 0), 1, z - 4.5f, -(x + s * 12f) - 0.9f, 12f, 0.6f, AGlow, 1f, true);
                AGlyph(6 + (s > 0f ? 1 : 0), 0, z + 4.5f, x + s * 12f - 0.9f, 12f, 0.6f, AGlow, 1f, true);
                AuriBrazier(x + s * 11f, 0f, z - 7.5f);
            }
            // verga e galeria: sólida até 41,5, depois a boca (x ±1,6) recuada na face norte
            AB(x - 16f, 30f, z - 4.5f, x + 16f, 41.5f, z + 4.5f, AMarble2, true, 0f, true);
            AB(x - 16f, 41.5f, z - 4.5f, x - 1.6f, 45.5f, z + 4.5f, AMarble2, true, 0f, true);
            AB(x + 1.6f, 41.5f, z - 4.5f, x + 16f, 45.5f, z + 4.5f, AMarble2, true, 0f, true);
            AB(x - 1.6f, 41.5f, z - 4.5f, x + 1.6f, 45.5f, z + 3.8f, AMarble2);
            AB(x - 1.6f, 41.5f, z + 3.8f, x + 1.6f, 45.5f, z + 3.9f, ADark, false);
            AB(x - 1.9f, 41.2f, z + 4.4f, x + 1.9f, 45.8f, z + 4.6f, AGold, false);                 // moldura da boca
            AB(x - 16f, 45.5f, z - 4.5f, x + 16f, 48f, z + 4.5f, AMarble, true, 0f, true);
            AB(x - 16.3f, 47.7f, z - 4.8f, x + 16.3f, 48.3f, z + 4.8f, AGold, false);
            AB(x - 8f, 29.6f, z - 4.5f, x + 8f, 30f, z + 4.5f, AGoldD, false);                     // forro da passagem
            AGlyph(0, 1, z - 4.5f, -x - 1.5f, 33f, 1f, AGlow, 1f, true);                            // o Y na face da cidade
            AGlyph(0, 0, z + 4.5f, x - 1.5f, 33f, 1f, AGlow, 1f, true);
            AC(x, 49.2f, z, 2.4f, 1.2f, 2.4f, AGold, false);                                        // coroa
            AC(x, 51.2f, z, 0.7f, 0.8f, 0.7f, AGlow2, false, 1f, true);
            AuriLight(AW(x, 50f, z), AGlow);
            AuriLight(AW(x, 4f, z - 6f), new Color(1f, 0.75f, 0.4f));
        }

        // Praça da fonte de ouro: o piso circular, a bacia da fonte (a água vem de FountainFx),
        // anéis de ouro, glifos no chão, bancos e postes de luz. Marca auriPlaza no centro da fonte.
        void AuriPlaza()
        {
            float fz = auriFountZ;
            auriPlaza = AW(0f, 0f, fz);
            for (float px = -26f; px < 26f; px += 2f)                                               // piso em ladrilhos
                for (float pz = -26f; pz < 26f; pz += 2f)
                {
                    float d = Mathf.Sqrt((px + 1f) * (px + 1f) + (pz + 1f) * (pz + 1f));
                    if (d > 26f || d < 8.6f) continue;
                    bool alt = (((int)(px / 2f) + (int)(pz / 2f)) & 1) == 0;
                    AB(px + 0.04f, 0f, fz + pz + 0.04f, px + 1.96f, 0.05f, fz + pz + 1.96f, alt ? AMarble : AMarble2, false);
                }
            ARing(0f, fz, 24.5f, 96, 1.7f, 0.05f, 0.03f, AGold, false);
            ARing(0f, fz, 12.5f, 56, 1.5f, 0.05f, 0.03f, AGoldD, false, 0f, AGold);
            ARing(0f, fz, 8.7f, 40, 1.5f, 0f, 2.1f, AMarble2);                                      // borda da bacia
            ARing(0f, fz, 8.7f, 40, 1.6f, 2.1f, 0.2f, AGold, false);
            AB(-8f, -0.3f, fz - 8f, 8f, 0.9f, fz + 8f, AuriBedC, false);                            // fundo dourado
            AC(0f, 2.2f, fz, 0.9f, 2.2f, 0.9f, AMarble);                                            // coluna central
            AC(0f, 3.5f, fz, 3f, 0.25f, 3f, AMarble2);                                              // prato de cima
            AC(0f, 3.78f, fz, 3.1f, 0.06f, 3.1f, AGold, false);
            AC(0f, 4.6f, fz, 0.35f, 0.6f, 0.35f, AGlow, false, 1f);
            for (int q = 0; q < 8; q++)                                                             // glifos entre a bacia e as pedras
            {
                float a = (q + 0.5f) * Mathf.PI / 4f;
                AGlyphFlat(q + 1, Mathf.Cos(a) * 14.5f - 0.6f, fz + Mathf.Sin(a) * 14.5f - 1f, 0.4f, 0.05f, AGlow, 1f);
            }
            for (int q = 0; q < 8; q++)                                                             // postes e bancos
            {
                float a = q * Mathf.PI / 4f, lx = Mathf.Cos(a) * 22.5f, lz = fz + Mathf.Sin(a) * 22.5f;
                AC(lx, 0.2f, lz, 0.45f, 0.2f, 0.45f, AMarble2);
                AC(lx, 2.2f, lz, 0.14f, 1.8f, 0.14f, AGoldD);
                AC(lx, 4.2f, lz, 0.32f, 0.3f, 0.32f, AGlow, false, 1f);
                if (q % 2 == 0) AuriLight(AW(lx, 4.6f, lz), AGlow);
                float ba = a + Mathf.PI / 8f, bx = Mathf.Cos(ba) * 20.5f, bz = fz + Mathf.Sin(ba) * 20.5f;
                AC(bx, 0.45f, bz, 0.9f, 0.08f, 0.9f, AMarble);
                AC(bx, 0.2f, bz, 0.25f, 0.2f, 0.25f, AMarble2);
            }
        }

        // Rios de ouro: o rio do norte atravessa a cidade em z = 80 de cachoeira a cachoeira (ponte na
        // avenida) e os dois braços correm no alto do terraço do castelo e caem numa poça ao pé dele.
        void AuriRivers()
        {
            float rz = EgAnimR;
            float xw = AuriFalls[1].x, xe = AuriFalls[0].x;
            AuriGoldRect(xw, rz - 2.5f, 0f, rz + 2.5f, 0.38f, 3, 0.6f, null, true, true);
            AuriGoldRect(0f, rz - 2.5f, xe, rz + 2.5f, 0.38f, 2, 0.6f, null, true, true);
            foreach (float sz in new[] { -1f, 1f })
            {
                float z0 = rz + sz * 2.5f, z1 = rz + sz * 3.3f;
                AB(xw, 0f, z0, -7.5f, NarrIn, z1, AMarble);
                AB(7.5f, 0f, z0, xe, NarrIn, z1, AMarble);
                AB(xw, NarrIn, z1 - sz * 0.1f, xe, NarrIn + 0.06f, z1, AGoldD, false);
            }
            // ponte da avenida
            AB(-7.5f, 0.5f, rz - 5f, 7.5f, 0.8f, rz + 5f, AMarble);
            AB(-7.5f, 0f, rz - 5f, -6.5f, 0.5f, rz - 3.3f, AMarble2);
            AB(6.5f, 0f, rz - 5f, 7.5f, 0.5f, rz - 3.3f, AMarble2);
            AB(-7.5f, 0f, rz + 3.3f, -6.5f, 0.5f, rz + 5f, AMarble2);
            AB(6.5f, 0f, rz + 3.3f, 7.5f, 0.5f, rz + 5f, AMarble2);
            AB(-7.5f, 0f, rz - 6.5f, 7.5f, 0.5f, rz - 5f, AMarble2);                              // rampas
            AB(-7.5f, 0f, rz + 5f, 7.5f, 0.5f, rz + 6.5f, AMarble2);
            foreach (float sx in new[] { -1f, 1f })
            {
                AB(sx * 7.5f - 0.3f, 0.8f, rz - 5f, sx * 7.5f + 0.3f, 1.8f, rz + 5f, AGold, true);   // parapeitos
                AC(sx * 7.2f, 2.3f, rz - 4.6f, 0.25f, 0.5f, 0.25f, AGlow, false, 1f);
                AC(sx * 7.2f, 2.3f, rz + 4.6f, 0.25f, 0.5f, 0.25f, AGlow, false, 1f);
            }
            AGlyphFlat(2, -0.6f, rz - 1f, 0.4f, 0.8f, AGlow, 1f);
            // braços no terraço do castelo (z -146 → 40) e a queda na poça ao pé do terraço
            foreach (float sx in new[] { -1f, 1f })
            {
                float cx = sx * 52f;
                AuriChannel(cx, -146f, cx, 40f, 8f, 7f);
                AuriGoldSheet(AW(cx, 8.38f, 40.3f), Vector3.forward, 6.4f, 8f, 0.9f, 0.8f, false, 1f, false);
                AuriGoldRect(cx - 3.5f, 40.6f, cx + 3.5f, 45.6f, 0.38f, 0, 0.4f, null, true, true);
                AB(cx - 4.3f, 0f, 40.6f, cx - 3.5f, NarrIn, 45.6f, AMarble);
                AB(cx + 3.5f, 0f, 40.6f, cx + 4.3f, NarrIn, 45.6f, AMarble);
                AuriLight(AW(cx, 3f, 43f), AGlow);
            }
        }

        // Altar da Corrupção de Aurivantus: o mesmo altar octogonal dos outros reinos, no lote leste.
        void BuildCorruptAltarAuri()
        {
            corruptAltars.RemoveAll(a => !a.sky && a.city == "Aurivantus");
            Vector2 c = AuriAltarLot.center;
            Vector3 baseC = AW(c.x, 0f, c.y);
            BuildCorruptAltarBoxes(baseC, (mn, mx, col, collide, glow) =>
                an.Add(new WorldGen.Box { min = mn, max = mx, col = col, collide = collide, glow = glow }));
            RegisterCorruptAltar(baseC, false, "Aurivantus");
        }

        // Arcada do pé da escada de luz: dois pilares, a travessa e o umbral onde gira o portal.
        void AuriFootArch(float z, float y)
        {
            AB(-9f, y - 0.2f, z - 2f, 9f, y + 0.3f, z + 2f, AMarble2);
            foreach (float s in new[] { -1f, 1f })
            {
                AB(s * 7f, y + 0.3f, z - 1.2f, s * 8.6f, y + 8.4f, z + 1.2f, AMarble);
                AB(s * 6.9f, y + 0.3f, z - 1.3f, s * 8.7f, y + 1f, z + 1.3f, AGoldD, false);
                AC(s * 7.8f, y + 8.9f, z, 1.1f, 0.5f, 1.5f, AGold, false);
                AuriLight(AW(s * 7.8f, y + 9.6f, z), AGlow);
            }
            AB(-7f, y + 5.6f, z - 0.9f, 7f, y + 5.8f, z + 0.9f, AGold, false);                     // umbral
            AB(-9f, y + 8.4f, z - 1.5f, 9f, y + 9.4f, z + 1.5f, AMarble2);                          // travessa
            AB(-9.2f, y + 9.4f, z - 1.6f, 9.2f, y + 9.6f, z + 1.6f, AGold, false);
            AGlyph(9, 0, z + 1.5f, -1f, y + 8.5f, 0.18f, AGlow, 1f);
        }

        // Estátua em pé (guardião): manto, braços, cabeça com coroa, lança de ouro e olhos acesos.
        void AuriStatue(float x, float y, float z, Color c)
        {
            AB(x - 0.5f, y, z - 0.35f, x + 0.5f, y + 0.25f, z + 0.35f, c);
            AB(x - 0.45f, y + 0.25f, z - 0.3f, x + 0.45f, y + 1.7f, z + 0.3f, c);
            AB(x - 0.5f, y + 1.7f, z - 0.3f, x + 0.5f, y + 2.5f, z + 0.3f, c);
            AB(x - 0.75f, y + 1.5f, z - 0.18f, x - 0.5f, y + 2.45f, z + 0.18f, c);
            AB(x + 0.5f, y + 1.5f, z - 0.18f, x + 0.75f, y + 2.45f, z + 0.18f, c);
            AC(x, y + 2.8f, z, 0.24f, 0.3f, 0.24f, c);
            AB(x - 0.27f, y + 3.08f, z - 0.27f, x + 0.27f, y + 3.2f, z + 0.27f, AGold, false);
            AB(x - 0.14f, y + 2.84f, z - 0.26f, x + 0.14f, y + 2.9f, z - 0.24f, AGlow, false, 1f);
            AB(x + 0.78f, y, z - 0.06f, x + 0.9f, y + 3.6f, z + 0.06f, AGoldD, false);
            AC(x + 0.84f, y + 3.75f, z, 0.1f, 0.15f, 0.1f, AGlow, false, 1f);
        }
    }
}
