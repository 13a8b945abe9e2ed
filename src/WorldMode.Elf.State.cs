using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Estado da Cidade Élfica (Lumenrael): frutos de luz, brilhos, os elfos e as falas deles.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- frutos de luz e fontes de brilho ----
        Vector4[] egSrc;                    // x, y, z = fonte de luz; w = alcance
        float[] egSrcInt;                   // intensidade de cada fonte
        static Mesh egHaloMesh;
        static Color[] egHaloBase;          // cores originais do halo (o alfa é escalado à noite)
        static Mesh[] egFruitMesh;          // 4 variantes
        float egMoteAcc, egScan;

        // quadrado de meias-diagonais a e b em ctr, visível dos dois lados
        static void EgQuad(List<Vector3> v, List<Vector2> uv, List<Color> c, List<int> t, Vector3 ctr, Vector3 a, Vector3 b, Color col)
        {
            int i = v.Count;
            v.Add(ctr - a - b); v.Add(ctr + a - b); v.Add(ctr + a + b); v.Add(ctr - a + b);
            uv.Add(new Vector2(0f, 0f)); uv.Add(new Vector2(1f, 0f)); uv.Add(new Vector2(1f, 1f)); uv.Add(new Vector2(0f, 1f));
            for (int k = 0; k < 4; k++) c.Add(col);
            t.Add(i); t.Add(i + 2); t.Add(i + 1); t.Add(i); t.Add(i + 3); t.Add(i + 2);
            t.Add(i); t.Add(i + 1); t.Add(i + 2); t.Add(i); t.Add(i + 2); t.Add(i + 3);
        }

        // ---- elfos da cidade ----
        System.Random erng = new System.Random(5150);
        float elfMoteT;
        static readonly string[] ElfNames = {
            "Aerin", "Caelith", "Elowen", "Faelyn", "Galadren", "Ithilwen", "Laerien", "Mirethil",
            "Naeris", "Orophin", "Sylvara", "Thalanil", "Vaelis", "Yllindra", "Eldarion", "Lúthien",
        };
        static readonly string[] ElfLines = {
            "As árvores altas guardam a cidade há mil invernos.",
            "À noite, os frutos de luz acendem as pontes.",
            "Ande devagar: as raízes têm memória.",
            "O Lorde Aelindor recebe viajantes no trono.",
            "Dizem que a Corrupção não atravessa a nossa névoa.",
            "Já provou o hidromel da Folha de Lua?",
        };
        static readonly string[] ElfPatronLines = {
            "Mais uma rodada, Ilwen!",
            "O bardo Faelar toca melhor depois da terceira taça.",
            "Hidromel de flor da lua: nada se compara.",
            "Um brinde aos que voltam das profundezas!",
        };
        static readonly string[] ElfCouncilLines = {
            "O conselho pede calma: as fronteiras estão vigiadas.",
            "A névoa do leste ficou mais densa este ano.",
            "Votamos amanhã sobre as novas pontes.",
            "Os guardiões das árvores pedem mais arqueiros.",
        };
        const string ElfStylistText = "Bem-vindo ao ateliê! Roupas tecidas com fio de luar e cortes que só os elfos sabem fazer.";
        const string ElfSmithText = "A bigorna élfica canta com o metal certo. Traga minério e eu mostro como se forja com paciência.";
        const string ElfRuneText = "As runas guardam a voz da floresta. Grave-as na mesa rúnica e funda as que não usar.";
        const string ElfStorageText = "O que guardares aqui fica seguro entre as raízes, e te espera em qualquer armazém do reino.";

        // ---- estações de trabalho das tendas élficas (bigorna e mesa rúnica) ----
        SvcSub svcSub;

        // a estação montada pela tenda vira a estação de trabalho (bigorna 0, mesa rúnica 1)
        void EnterSvcSubmode(Action<WorldMode> make)
        {
            svcSub = null;
            make?.Invoke(this);
            if (svcSub == null || player == null) return;
            StartStation(svcSub.kind, svcSub.at, svcSub.stand);
        }

        abstract class SvcSub
        {
            public readonly int kind;
            public readonly Vector3 at, stand;
            protected SvcSub(int kind, Vector3 at, Vector3 stand) { this.kind = kind; this.at = at; this.stand = stand; }
        }
        sealed class AnvilSub : SvcSub { public AnvilSub(WorldMode owner, Vector3 at, Vector3 stand) : base(0, at, stand) { } }
        sealed class RuneSub : SvcSub { public RuneSub(WorldMode owner, Vector3 at, Vector3 stand) : base(1, at, stand) { } }
    }
}
