using UnityEngine;

namespace SelvaNex
{
    // Estado da bigorna: abas do ferreiro, a forja de grade, o Aprimorar em 3D e o +10.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- ferreiro (abas: 0 armas, 1..4 armaduras, 5 aprimorar 3D, 6 ferramentas, 7 +10) ----
        int smithTab;
        int smithWeapon;                    // arma escolhida na aba de armas
        int smithTier;
        bool smithVariant;
        float smithResultT;                 // até quando o item forjado fica à mostra
        bool toolSelAxe;                    // aba de ferramentas: machado (true) ou picareta
        bool idleTapping;                   // o ferreiro ocioso está batendo na bigorna
        int anvilTapStep;                   // ciclo de 4 notas das marteladas

        // ---- forja de grade (7 x 20 células de material, -1 = vazio) ----
        int forgeType;
        int[,] forgeGrid;
        RenderTexture forgeRT;
        Transform forgePreviewHolder;
        bool forgePainting, forgeErasing;
        // metais, gemas e essências da fundição
        static readonly int[] ForgePalette = { 12, 13, 14, 15, 16, 17, 18, 19, 20, 5, 6, 9 };

        // ---- Aprimorar em 3D ----
        int enhanceTool;                    // 0 colar, 1 tirar, 2 pintar, 3 conta-gotas
        int enhanceDrag;                    // 0 nada, 1 botão direito, 2 órbita (esquerdo), 3 arrastar (meio)
        bool enhanceDragged;
        Vector2 enhanceDownAt;
        string enhanceMsg;
        float enhanceMsgT;
        int enhanceBrush;
        int enhanceMirror;                  // bits: 1 = x, 2 = y, 4 = z
        Vector2 enhanceScroll;
        static readonly string[] EnhTools = { "Colar", "Tirar", "Pintar", "Conta-gotas" };
        static readonly string[] EnhViews = { "3D", "Frente", "Lado", "Topo" };
        static readonly string[] EnhBrushes = { "1", "Cruz", "3x3", "Linha" };
        static readonly string[] EnhHints =
        {
            "clique para colar voxels do material escolhido  •  botão direito gira  •  Alt pega a cor",
            "clique num voxel novo para tirá-lo (os já forjados ficam)",
            "clique num voxel novo para pintar o grupo dele com o material escolhido",
            "clique num voxel para pegar o material dele",
        };

        // ---- +10 (Aprimorar / Encantar) ----
        int plusSel;                        // uid do item escolhido
        Vector2 plusScroll;
        string plusMsg;
        Color plusMsgC;
        float plusMsgT;
        float plusFlashT = -99f;
        bool plusFlashOk;
        static readonly string[] PlusStatNames = { "Dano", "Vida", "Dano recebido", "Chance de crítico", "Velocidade de ataque", "Velocidade", "Recarga", "Habilidades" };
    }
}
