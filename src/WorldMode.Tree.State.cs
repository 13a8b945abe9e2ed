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

        // trilha de 50 níveis (grátis nos pares, premium em todos) só com prêmios do passe: títulos e emotes
        // do passe, cores de nome (menos a do Fundador, que é da loja) e as peças dos conjuntos da trilha;
        // os tipos se alternam e os prêmios se espalham até o nível 50
        static Dictionary<int, PassReward> PassTrack(bool premium)
        {
            int half = premium ? 1 : 0, n = 0;
            var kinds = new[] { new List<PassReward>(), new List<PassReward>(), new List<PassReward>(), new List<PassReward>() };
            for (int i = 0, k = 0; i < Titles.All.Length; i++) if (Titles.All[i].how == Emotes.SeasonPass && k++ % 2 == half) kinds[0].Add(PwT(i, premium));
            for (int i = 1, k = 0; i < NameStyles.All.Length; i++) if (i != 8 && k++ % 2 == half) kinds[1].Add(PwN(i, premium));
            foreach (var set in StyleSets.All) if (set.premium == premium) for (int slot = 0; slot < 4; slot++) kinds[2].Add(PwA(set.id, slot, premium));
            for (int i = 0, k = 0; i < Emotes.All.Length; i++) if (Emotes.All[i].unlock == Emotes.SeasonPass && k++ % 2 == half) kinds[3].Add(PwE(i, premium));
            foreach (var l in kinds) n += l.Count;
            var pool = new List<PassReward>();
            for (int step = 0; pool.Count < n; step++)
            {
                var l = kinds[step % 4];
                if (l.Count > 0) { pool.Add(l[0]); l.RemoveAt(0); }
            }
            var d = new Dictionary<int, PassReward>();
            int slots = premium ? 50 : 25;
            for (int j = 0; j < pool.Count; j++)
            {
                int s = (j + 1) * slots / pool.Count;      // o último prêmio cai no nível 50
                d[premium ? s : s * 2] = pool[j];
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
