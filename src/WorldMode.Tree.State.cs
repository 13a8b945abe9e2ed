using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- árvore de passivas: edição com confirmação ----
        // Árvore de outro save (o anfitrião atribuindo pontos de um jogador): aponta Save para ele
        // só durante a chamada; Apply recalcula e Save grava do jeito do dono.
        static WorldSave TreeOverride;
        static System.Action TreeOverrideApply, TreeOverrideSave;
        List<int> treeSnapshot;         // passivas antes da sessão de edição (null = sem edição)
        int[] treeRanksSnapshot;
        bool treeResetPending;          // a sessão pediu reset (pago acima do nível AscMax)
        Vector2 treePan;                // deslocamento da vista da árvore (interpolado até treeTargetPan)

        // ---- painel de habilidades (Q, E e as teclas 1-4) ----
        static readonly string[] loadSlotKeys = new string[6];
        int loadSel;                    // slot que está escolhendo habilidade
        Vector2 loadScroll;

        // ---- caixas da interface da árvore (o guia recorta a penumbra em volta delas) ----
        Rect treeUiPoints, treeUiNode, treeUiConfirm, treeUiReset, treeUiLoadout, treeUiWeaponLine, treeUiAscTab;
        bool treeUiNodeOk;

        // ---- guia da árvore ----
        static readonly string[] TreeGuideTitles =
        {
            "A Árvore de Talentos",
            "Seus pontos",
            "Os nós",
            "Confirmar ou resetar",
            "Habilidades nas teclas",
            "Armas e Ascensão",
        };
        static readonly string[] TreeGuideNums = { "1", "2", "3", "4" };
        bool treeGuideOn;
        int treeGuideStep;
        float treeGuideOpenT, treeGuideStepT;
        readonly Rect[] treeGuideHoles = new Rect[2];
        readonly float[] treeGuideYs = new float[2 + 2 * 2];
        bool treeGuideRound;
        Rect treeGuideNodeCan, treeGuideNodeAny;
        float treeGuideNodeCanD, treeGuideNodeAnyD;
        Vector2 treeGuideCardPos;
        bool treeGuideCardInit;
        GUIStyle treeGuideTitleSt, treeGuideBodySt;
        GUIContent treeGuideTitleC, treeGuideBodyC;
        float treeGuideTitleH, treeGuideBodyH;
        Texture2D treeGuideIcoA, treeGuideIcoB, treeGuideIcoStar, treeGuideIcoSword, treeGuideIcoBig;
        float treeGuideHovHelp, treeGuideHovSkip, treeGuideHovPrev, treeGuideHovNext;

        // ---- Ascensão ----
        public static readonly Color AscGold = new Color(1f, 0.8f, 0.32f);
        Weapon supremeProxyW;           // arma da Ascensão que empresta a Suprema à arma em mãos
        float supremeReadyAll;          // Time.time em que a Suprema (recarga compartilhada) volta
        bool supWasActive;
        static bool crestAscended;             // o brasão do HUD mostra a arma atual ascendida

        // ---- Passe de Temporada e loja ----
        static readonly Color PassGold = new Color(1f, 0.78f, 0.28f);
        static readonly Color PassFreeCol = new Color(0.62f, 0.84f, 1f);
        const string PassName = "O Despertar do Manto";
        static readonly string[] RewardKinds = { "Título", "Estilo de nome", "Visual", "Emote" };
        // nível → recompensa das trilhas grátis e premium
        static readonly Dictionary<int, PassReward> passFree = PassTrack(false);
        static readonly Dictionary<int, PassReward> passPrem = PassTrack(true);
        int passTab;
        float passScroll, passScrollT;
        PassReward? passHover;
        // preço exibido de cada item da loja (centavos); a cobrança é do servidor
        static readonly Dictionary<string, int> ShopPrice = new Dictionary<string, int> { { "pass1", 1990 }, { "founder", 4990 } };
        ShopOrder shopOrder;
        static readonly HashSet<string> shopOwned = new HashSet<string>();
        string shopErr;
        float shopErrAt;
        bool shopServerTest;            // o servidor deixa a loja em modo de teste ("em breve")

        // trilha de 50 níveis: grátis a cada 2 níveis, premium em todos; os tipos se alternam
        static Dictionary<int, PassReward> PassTrack(bool premium)
        {
            var d = new Dictionary<int, PassReward>();
            for (int l = 1; l <= 50; l++)
            {
                if (!premium && l % 2 != 0) continue;
                int kind = (l / (premium ? 1 : 2)) % 4;
                d[l] = new PassReward { kind = kind, id = l / 4 + (premium ? 12 : 0), premium = premium };
            }
            return d;
        }

        // ---- menu do controle (pad) ----
        static readonly PadHubItem[] PadHubItems =
        {
            new PadHubItem("Inventário", "chest", AVKey.I),
            new PadHubItem("Equipamentos", "shield", AVKey.C),
            new PadHubItem("Habilidades", "book", AVKey.K),
            new PadHubItem("Mapa", "map", AVKey.M),
            new PadHubItem("Missões", "quest", AVKey.J),
            new PadHubItem("Passe", "star", AVKey.F1),
            new PadHubItem("Social", "people", AVKey.O),
            new PadHubItem("Mascote", "heart", AVKey.P),
            new PadHubItem("Salão de Jogos", "play", AVKey.F11),
            new PadHubItem("Sair", "exit", AVKey.Escape),
        };
        int padHubSel, padDlgSel;
        float padHubT, padScrollAcc;
        bool padClickQueued;
        Dialog padDlgFor;
        int armorSwapUid;               // peça da mochila escolhida para trocar pelo pad (0 = nenhuma)
    }
}
