using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- estado central do mundo persistente ----
        public Fighter player;          // o herói local
        public WorldGen gen;            // o terreno do reino atual
        public bool running;
        bool loading;
        Camera cam;
        Transform root;                 // raiz de tudo que o mundo cria
        Transform skyRoot;              // Reino dos Céus
        Transform auriRoot;             // Aurivantus
        Transform dungeonRoot;          // instância atual (masmorra, raide, ilha do lar, survival...)

        /// <summary>Câmera de cinema: esconde a interface (tecla de atalho ou cenas).</summary>
        public static bool Cinematic;

        // ---- onde o herói está ----
        public bool inSky;
        public bool inDungeon;
        bool inOpen;
        bool inRaid;
        bool inHome;
        bool inSurvival;
        bool inCorruption;
        bool inOpening;
        bool inArenaPvp;
        bool onBoat;
        bool onTrain;
        bool diving;
        bool mining;
        bool stationAnim;
        bool dead;
        bool canBeRevived;
        bool cutOn;
        Vector3 lastLandPos;

        // ---- instância atual ----
        Vector3 dungeonStart;
        Zone dungeonZone;
        int dungeonDepth;
        uint dungeonOwner;
        int corruptPhase;
        Fighter boss;

        /// <summary>No mapa aberto da Corrupção (o clima da caverna segue este estado).</summary>
        public bool CorruptOnMap => inCorruption && corruptOpenMap;

        // ---- barco ----
        Transform boat;
        float boatYaw;
        float boatSpeed;

        // ---- voo ----
        bool wingsOn;
        SwordRig mySword;

        // ---- interface ----
        Dialog dialog;
        GUIStyle descStyle;
        InspectView inspect;
        bool menuOpen, chatOpen, emoteWheel;
        bool showMap, showTree, showInv, showChar, showSocial, showCompanions, showQuests, showForge;
        bool showRuneTable, showCart, showShopView, showTrade, showStarter, showPrologue;
        bool showDebug, showCorrupt, showSkipAsk, showControls;
        int homeUi;                     // painel aberto da Ilha do Lar (HomeUi), 0 = fechado
        int svPanel;                    // painel do survival (SvPanel), 0 = nenhum

        // ---- social ----
        GuildInfo myGuild;
        uint partyLeader;
        uint duelWith;
        TavernInfo curTavern;
        BuildView homeView;             // a ilha do lar carregada

        // ---- survival ----
        SvWorldInv svInv;
        Vector3 svOrigin;               // canto do bloco (0,0,0) do mundo survival
        bool svLoading;

        // ---- abertura ----
        CaveKit.Sink otS;               // coletor das caixas do cenário da abertura

        // ---- foto da ilha do lar ----
        Texture2D homeSnapTex;

        /// <summary>A foto mais recente da ilha do lar, ou null se ainda não houver.</summary>
        Texture2D HomeSnapTex() => homeSnapTex;

        // guarda as asas: sem voo, sem tela de voo; fx = com som e penas
        void DismissWings(bool fx)
        {
            wingsOn = false;
            wingsReady = false;
            Hud.FlyMode = false;
            if (player == null) return;
            player.flying = false; player.flyInput = 0f; player.flyTilt = Quaternion.identity;
            if (!fx) return;
            Vector3 p = player.transform.position;
            Sfx.Play(Snd.WingOpen, 0.6f, 0.8f);
            using (NetSync.Local()) Fx.Burst(p + Vector3.up * 1.5f, Color.white, 14, 4f, 0.1f, 0.6f, -1f, 0.5f);
        }

        // guarda a Espada Voadora e devolve o herói ao chão
        void DismissSword(bool fx)
        {
            if (mySword != null) { mySword.Remove(); mySword = null; }
            Hud.FlyMode = false;
            if (player == null) return;
            player.flying = false; player.flyInput = 0f; player.flyTilt = Quaternion.identity;
            if (!fx) return;
            Vector3 p = player.transform.position;
            Sfx.Play(Snd.Wind, 0.5f, 1.2f);
            using (NetSync.Local()) Fx.Ring(p, 0.6f, SwordRig.Edge(Save.swordColor), 30, 8f, 0.16f, 0.2f, 0.4f);
        }
    }
}
