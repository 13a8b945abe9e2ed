using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- paleta do mundo ----
        public static readonly Color CorruptPurple = new Color(0.66f, 0.32f, 1f);
        public static readonly Color PartyCol = new Color(0.45f, 0.85f, 1f);
        public static readonly Color HomeCol = new Color(0.55f, 0.9f, 0.5f);
        static readonly Color MainGold = new Color(1f, 0.82f, 0.3f);
        static readonly Color BmCol = new Color(1f, 0.72f, 0.32f);
        static readonly Color CharSec = new Color(0.62f, 0.86f, 1f);

        // ---- índices de material da forja (grade 7 x 20) e tamanhos de fonte que os repetem ----
        const int PHay = 13;
        const int PEmber = 18;
        const int PStar = 19;
        const int PFine = 21;          // Pó de Runa
        const int PObsidian = 22;      // Madeira de Carvalho / Rocha do Fundo
        const int FounderTitle = 26;   // Madeira de Palmeira

        // ---- contagens e limites ----
        const int IceRaidLevel = 40;
        const int ExploreCell = 32;
        const int ItemSwing = 46;
        const int ItemCampfire = 60;
        const int CorruptActiveCap = 70;
        const int CommChatMaxC = 140;

        // ---- medidas do mundo ----
        const float TrSitBack = -0.1f;
        const float RuneR = 2.7f;
        const float GalHAz0 = -2.5f;
        const float GalHBx1 = -2.4f;
        const float GalHAx1 = 4.8f;
        const float KDrumZ = 5.4f;
        const float SvReach = 5.65f;
        const float TrRibWide = 6.5f;
        public const float RWallH = 7.5f;
        const float GalHalfW = 8.5f;
        const float GalCabinZ = -17f;
        const float GalHoldZ0 = -20f;
        const float MemR = 19f;
        const float GhX = 82f;
        const float DomeUp = 126f;
        const float EgCell = 128f;
        const float EgShowR = 150f;
        const float TreeGuideArtS = 180f;
        const float LumberRegrow = 420f;
        const float ReviveWait = 600f;

        // ---- medidas de tela (px) ----
        const float DomeDown = 78f;
        const float RnSpacing = 96f;
        const float TravSpawnMin = 110f;
        const float SkyInner = 118f;
        const float CoreHalfGap = 136f;
        const float HeroRaidDrop = 160f;
        const float TravHubR = 190f;
        const float SideBuildR = 220f;
        const float CorruptNeed = 240f;
        const float CpFieldR = 320f;
        const float SerpentR = 330f;
        const float TerrSubR = 760f;

        // ---- pontos do Reino dos Céus (chão em y = 170) ----
        static readonly Vector3 SkyDescend = new Vector3(70f, 170f, 0f);          // Círculo da Descida (leste)
        public static readonly Vector3 KaraokeCenter = new Vector3(60f, 170f, -104f); // palco de karaokê, na trilha da Folha de Prata
    }
}
