using UnityEngine;

namespace SelvaNex
{
    // Estado das janelas da guilda: a aba social, a árvore de níveis, o editor de brasão, o
    // quadro de guildas nas cidades e os brasões desenhados.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- aba da guilda no painel social ----
        int guildSub;                           // 0 membros, 1 pedidos, 2 cargos
        Vector2 guildReqScroll;
        static readonly int[] PermColRanks = { 3, 2, 1, 0 };    // colunas da tabela de permissões (Mestre primeiro)

        // ---- sobreposições da aba ----
        bool guildTreeOpen, emblemEdOpen, guildBoardOpen;

        // ---- editor de brasão (cores em RGB inteiro) ----
        int edColA, edColB;
        int edPreset;
        int edTool;                             // 0 pincel, 1 borracha, 2 balde, 3 conta-gotas
        bool edMirror, edStroking, edForFound;
        const string DraftKey = "__rascunho__"; // cache do brasão ainda sem guilda

        // ---- brasões pintados (células, paleta e o buffer da textura) ----
        readonly byte[] badgeCells = new byte[24 * 24];
        readonly Color32[] badgePal = new Color32[16];
        readonly Color32[] badgeBuf = new Color32[24 * 24];
        float guildEmblemAskGap;

        // ---- árvore de níveis da guilda ----
        static string[] gtLvlStr, gtNodeTip;
        static readonly Texture2D[] gtIconOn = new Texture2D[5], gtIconOff = new Texture2D[5];
        static readonly Color[] GtEra =                          // eras de 10 níveis (e as 5 habilidades)
        {
            new Color(0.55f, 0.85f, 1f), new Color(0.55f, 1f, 0.6f), new Color(1f, 0.82f, 0.35f),
            new Color(1f, 0.5f, 0.4f), new Color(0.78f, 0.55f, 1f),
        };
        Vector3[] gtStars;
        float gtRefreshAt;

        // ---- quadro de guildas ----
        float gbAskAt;
        bool gbLoading;
        Vector2 gbScroll;
        float gbBuildT;
        Transform gbRoot;
        static readonly string[] RoadTowns = { "Cidade do Pântano", "Lumenrael", "Aurivantus", "Cidade dos Picos", "Porto Oeste" };
    }
}
