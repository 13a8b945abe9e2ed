using UnityEngine;

namespace SelvaNex
{
    // Estado do mapa das Rupturas (o painel do Cristal da Corrupção): rolagem, toque, dicas e os
    // desenhos gerados por código (fundos e ícones das sete faixas).
    public partial class WorldMode : MonoBehaviour
    {
        // ---- rolagem e toque ----
        int rnHover, rnHoverPrev;           // nó sob o cursor (0 = nenhum)
        float rnView, rnViewTarget;         // altura do mapa na tela (segue o alvo)
        static float[] rnPX, rnPY;          // posição de cada Ruptura (1..50): x em meia-largura, y acumulado
        bool rnDrag, rnDragMoved;
        float rnDragDist;
        Vector2 rnDragLast;
        float rnShakeAmp;
        int rnDenyNode;                     // nó que recusou (recua num solavanco)
        int rnDenyMsgTier;
        int rnChargeVia;                    // como a entrada foi pedida (convite do grupo)

        // ---- textos em cache (refeitos só quando mudam) ----
        string rnTipA, rnTipB, rnStStr, rnUnlStr, rnRecStr, rnShardStr;
        Color rnTipCol, rnStCol;
        static readonly string[] rnSNum = new string[51], rnSTitle = new string[51], rnSMon = new string[51], rnSMul = new string[51],
            rnSMyth = new string[51], rnSChest = new string[51], rnSLoot = new string[51], rnSDeny = new string[51];
        const string RnMapHint = "arraste ou role para subir e descer  •  clique numa Ruptura para escolher  •  dois cliques para entrar";
        const string RnLvMsg = "A Corrupção Dimensional libera no nível 50";

        // ---- texturas geradas: 0-1 nebulosas, 2 estrelas, 3 rachaduras, 4 redemoinho, 5 vinheta,
        //      6 linha, 7 espinho, 8..14 ícones das faixas ----
        static readonly Texture2D[] rnTex = new Texture2D[15];
        static readonly bool[] rnTexBroken = new bool[15];
        // fundo primeiro (o mapa abre com cara de pronto), depois os ícones
        static readonly int[] RnBakeOrder = { 5, 1, 0, 4, 2, 3, 8, 9, 10, 11, 12, 13, 14, 7, 6 };

        // ---- as sete faixas (índice = tipo do ícone; 6 = o Coração, Ruptura 50) ----
        static readonly string[] RnBandName = { "Cristais Partidos", "Estilhaços", "O Olho Rachado", "Crânios do Vazio", "A Coroa Partida", "O Soberano", "O Coração da Corrupção" };
        static readonly int[] RnThornN = { 0, 3, 4, 6, 6, 8, 12 };
        static readonly Color[] RnBase = {
            new Color(0.2f, 0.08f, 0.32f), new Color(0.16f, 0.05f, 0.2f),
            new Color(0.2f, 0.08f, 0.05f), new Color(0.1f, 0.02f, 0.06f),
            new Color(0.3f, 0.22f, 0.05f), new Color(0.12f, 0.05f, 0.12f),
            new Color(0.3f, 0.05f, 0.1f)
        };
        static readonly Color[] RnNeb1 = {
            new Color(0.45f, 0.15f, 0.7f), new Color(0.6f, 0.12f, 0.35f),
            new Color(0.7f, 0.3f, 0.1f), new Color(0.55f, 0.05f, 0.15f),
            new Color(0.7f, 0.55f, 0.15f), new Color(0.35f, 0.1f, 0.4f),
            new Color(0.8f, 0.1f, 0.25f)
        };
        static readonly Color[] RnNeb2 = {
            new Color(0.15f, 0.2f, 0.55f), new Color(0.3f, 0.08f, 0.5f),
            new Color(0.45f, 0.1f, 0.3f), new Color(0.25f, 0.02f, 0.3f),
            new Color(0.5f, 0.25f, 0.1f), new Color(0.2f, 0.05f, 0.3f),
            new Color(0.5f, 0.05f, 0.3f)
        };

        // ---- formas dos ícones, em coordenadas do ícone (-1..1) ----
        static readonly Vector2[] RnCrys = { RnV(0f, 1f), RnV(0.46f, 0.42f), RnV(0.38f, -0.52f), RnV(0f, -1f), RnV(-0.38f, -0.52f), RnV(-0.46f, 0.42f) };
        static readonly Vector2[] RnJaw = { RnV(-0.3f, -0.05f), RnV(0.3f, -0.05f), RnV(0.27f, -0.48f), RnV(0.14f, -0.6f), RnV(-0.14f, -0.6f), RnV(-0.27f, -0.48f) };
        static readonly Vector2[] RnNose = { RnV(0f, 0f), RnV(0.055f, -0.13f), RnV(-0.055f, -0.13f) };
        static readonly Vector2[][] RnCrackSkull = {
            new[] { RnV(0.04f, 0.6f), RnV(0.09f, 0.46f), RnV(0.02f, 0.34f), RnV(0.07f, 0.26f) },
            new[] { RnV(-0.26f, 0.5f), RnV(-0.2f, 0.38f), RnV(-0.25f, 0.3f) }
        };
        static readonly Vector2[] RnCrown = { RnV(-0.4f, 0.3f), RnV(0.4f, 0.3f), RnV(0.44f, 0.74f), RnV(0.24f, 0.56f), RnV(0f, 0.82f), RnV(-0.24f, 0.56f), RnV(-0.44f, 0.74f) };
    }
}
