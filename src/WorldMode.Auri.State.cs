/*
 * Holds the gold city's shared data: a fixed color palette, tables of resident names and spoken
 * lines, fields that the city's builders fill in, and a plaza center that falls back to a default
 * point until it is set. Two small builders draw on it. The gate brazier stacks fixed-height
 * pieces around one point. The library book stack piles books by adding each book's thickness to a
 * running height, so every book rests on the one below.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Aurivantus: paleta da cidade de ouro (mármore, ouro, areia, turquesa e brilhos) ----
        static readonly Color AMarble = new Color(0.95f, 0.93f, 0.89f);
        static readonly Color AMarble2 = new Color(0.89f, 0.86f, 0.81f);
        static readonly Color AGold = new Color(0.91f, 0.75f, 0.31f);
        static readonly Color AGoldD = new Color(0.72f, 0.56f, 0.18f);
        static readonly Color ASand2 = new Color(0.9f, 0.83f, 0.66f);
        static readonly Color ASandD = new Color(0.78f, 0.69f, 0.47f);
        static readonly Color ATeal = new Color(0.25f, 0.72f, 0.66f);
        static readonly Color AGlow = new Color(1f, 0.91f, 0.62f);
        static readonly Color AGlow2 = new Color(0.66f, 0.96f, 1f);
        static readonly Color AWin = new Color(1f, 0.88f, 0.62f);
        static readonly Color APage = new Color(0.96f, 0.92f, 0.82f);
        static readonly Color AuriBedC = new Color(0.78f, 0.6f, 0.22f);   // leito dourado sob a água de ouro

        static readonly string[] AuriNames =
        {
            "Aelor", "Ysmera", "Caldrin", "Oriel", "Thessa", "Valen", "Irsa", "Moriel", "Auren", "Selvia",
            "Draeth", "Lunara", "Enrik", "Zaphir", "Ilyth", "Corvane",
        };
        static readonly string[] AuriLines =
        {
            "Os Primordiais ergueram esta cidade do que restou do mundo antigo.",
            "O ouro das fontes nunca para de correr. Dizem que é a memória da cidade.",
            "Já subiu ao topo do obelisco? De lá se vê o reino inteiro.",
            "As runas das pedras acendem quando alguém de coração sincero passa.",
            "A Grande Biblioteca guarda livros mais velhos que as montanhas.",
            "Cuidado na Escadaria Mágica: os degraus de luz somem para quem duvida.",
            "O Arconte Valdrun não dorme. Vigia a cidade desde a Queda.",
        };

        // ---- estado da cidade ----
        Transform auriNear, auriFar, auriAurora, auriInscr;
        List<WorldGen.Box> af;                // caixas do conjunto de longe, só durante a montagem
        System.Random arng;
        float auriY0;
        Vector3 auriCircleDown, auriObeliskTop, auriSvcOrb, auriSvcMirror, auriThrone;
        AuriWaterMB auriGwNear, auriGwFar;
        Material auriGoldWaterMat, auriGoldFountWaterMat, auriAuroraMat, auriSoftMat;
        Texture2D auriAuroraTex;
        /// <summary>
        /// These three textures are static, so every WorldMode instance shares them.
        /// </summary>
        static Texture2D auriSoftTex, auriRuneTex, auriRuneTexMip;
        float[] auriStoneNext;
        int auriStN;
        float auriStZTop, auriMoteT;

        // centro da praça (o lago de ouro); quem monta a praça pode marcar outro ponto
        Vector3 auriPlazaAt;
        bool auriPlazaSet;
        /// <summary>
        /// Assigning sets both the stored point and the flag. Reads return the stored point only
        /// after that, and return AW(0f, 0f, 0f) before.
        /// </summary>
        Vector3 auriPlaza
        {
            get => auriPlazaSet ? auriPlazaAt : AW(0f, 0f, 0f);
            set { auriPlazaAt = value; auriPlazaSet = true; }
        }

        // braseiro de portão: pé de mármore, bacia de ouro e brasa acesa
        void AuriBrazier(float x, float y, float z)
        {
            AB(x - 0.7f, y, z - 0.7f, x + 0.7f, y + 0.3f, z + 0.7f, AMarble2);
            AC(x, y + 1.1f, z, 0.22f, 0.8f, 0.22f, AMarble);
            // This gold piece runs from y+1.9 to y+2.3. The next piece starts at its top and uses
            // a half-width of 0.7 instead of 0.6, so it overhangs as a wider lip.
            AB(x - 0.6f, y + 1.9f, z - 0.6f, x + 0.6f, y + 2.3f, z + 0.6f, AGold, false);
            AB(x - 0.7f, y + 2.3f, z - 0.7f, x + 0.7f, y + 2.4f, z + 0.7f, AGoldD, false);
            // Two warm pieces at y+2.5 and y+2.8 sit above the basin. The light goes higher still,
            // at y+3.
            AC(x, y + 2.5f, z, 0.4f, 0.2f, 0.4f, new Color(1f, 0.55f, 0.2f), false, 1f);
            AC(x, y + 2.8f, z, 0.22f, 0.18f, 0.22f, new Color(1f, 0.85f, 0.4f), false, 1f);
            AuriLight(AW(x, y + 3f, z), new Color(1f, 0.7f, 0.35f));
        }

        // pilha de livros gigantes na Grande Biblioteca (n livros, cada um girado e de uma cor)
        void AuriBookStack(float x, float z, int n)
        {
            Color[] covers = { new Color(0.55f, 0.2f, 0.18f), new Color(0.2f, 0.32f, 0.55f), new Color(0.25f, 0.45f, 0.3f), new Color(0.45f, 0.3f, 0.5f) };
            float y = 0f;
            for (int i = 0; i < n; i++)
            {
                // Each level is smaller than the one below: i=0 gives half-sizes 2.2 by 1.6, and
                // i=3 gives 1.6 by 1.24. The thickness is 0.7 plus 0.1 times AH mod 3.
                float hw = 2.2f - i * 0.2f, hd = 1.6f - i * 0.12f, th = 0.7f + (AH(x + i, z, 61) % 3) * 0.1f;
                // A value from 0 to 1 becomes an offset between -0.3 and 0.3, so books sit
                // slightly off-center.
                float ox = (AH01(x, z + i, 62) - 0.5f) * 0.6f, oz = (AH01(z, x + i, 63) - 0.5f) * 0.6f;
                // One base hash plus i makes books next to each other step through the four covers
                // in order.
                Color cov = covers[(AH(x, z, 64) + i) % covers.Length];
                AB(x + ox - hw, y, z + oz - hd, x + ox + hw, y + th, z + oz + hd, cov);
                // The pages are inset 0.1 along x and 0.08 top and bottom, but reach 0.02 past the
                // cover along z.
                AB(x + ox - hw + 0.1f, y + 0.08f, z + oz - hd - 0.02f, x + ox + hw - 0.15f, y + th - 0.08f, z + oz + hd + 0.02f, APage, false);
                AB(x + ox - hw - 0.02f, y + th * 0.4f, z + oz - hd, x + ox - hw + 0.02f, y + th * 0.6f, z + oz + hd, AGold, false);
                // Raising y by this book's thickness puts the next book on its top. When n is 0 or
                // less, nothing is drawn.
                y += th;
            }
        }
    }
}
