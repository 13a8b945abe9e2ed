using UnityEngine;

namespace SelvaNex
{
    // Estado do mapa explorado, das missões épica e lendária, da viagem entre reinos e das facções.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- mapa explorado: 1 bit por célula de ExploreCell x ExploreCell ----
        byte[] exploreBits;
        int exploreN;                       // células por lado
        bool exploreDirty;
        int exploreVersion;                 // muda a cada célula nova (o minimapa refaz o cache)
        float exploreT, exploreSaveT;

        // ---- missões épica e lendária ----
        static readonly Color LegendGold = new Color(1f, 0.76f, 0.26f);
        static readonly Color EpicPurple = new Color(0.72f, 0.4f, 1f);
        const int SwordArtGold = 20000;     // Ygras do prêmio lendário
        Item[] legendPreview;               // uma arma Primordial de cada tipo, para os ícones
        float epicNextCheck;

        // ---- viagem entre reinos ----
        float realmAskCd;
        bool pendingBySea;

        // ---- facções (Terras de Valhar) ----
        float factionTimer;
        static readonly string[] RankNames = { "Recruta", "Soldado", "Cabo", "Sargento", "Tenente", "Capitão", "Comandante", "Marechal" };
        static readonly int[] RankHonor = { 0, 100, 300, 700, 1500, 3000, 6000, 12000 };
        static readonly string[] SoldierNames = { "Soldado", "Lanceiro", "Arqueiro", "Cavaleiro", "Sentinela", "Guarda", "Batedor", "Escudeiro" };
    }
}
