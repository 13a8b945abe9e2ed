using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Estado dos painéis e do HUD do mundo: quais janelas estão abertas, a mochila (arrastar,
    // trocar, reciclar), o cartão do item, o chat e os balões, o relógio dos ritmos do laço
    // principal, a loja do carrinho e o Salão de Jogos.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- janelas abertas ----
        bool showSmith, showRunecraft, showWardrobe, showWeaponShop, showShipyard, showGalCustom, showEmoteShop;
        bool showGuide, showPass, showArenaPvp, showLegendPick;
        bool bmInvOpen, storeOpen, padHub;
        int socialTab;
        int invTab;
        uint cardId;                            // cartão de jogador aberto (0 = nenhum)

        // ---- interação ----
        Interactable nearest;                   // ponto de interação mais perto (F)
        Interactable farmIt;                    // a fazenda mais perto (um só ponto que anda)
        Seat sittingSeat;
        int sitFrame = -1;
        MountRig myMount;
        int mySeat;                             // assento no barco (0 = leme)
        bool boatCam;

        // ---- mochila ----
        Item hoverItem;
        Vector2 hoverAt;
        bool dragging;
        int dragUid;
        Vector2 dragFrom;                       // ponto de tela onde o arrasto começou
        int swapUid;
        float swapOpenT;
        int salvageConfirm;
        int equipSlotSel = -1;
        List<Item> padBag;
        Rect padBagView;
        Vector2 invScroll;
        Rect bagViewScreen;
        bool recycleOpen, recycleClick;
        Vector2 recycleClickPos;
        Rect detailSocketsRect;
        int detailSocketsUid;
        int socketFxUid;
        Rect jobShieldRect;
        int weaponUpLv;
        const string JobBackupTag = "antes-das-linhagens";
        const int CVoid = 41;                   // última classe de arma (e o bioma "passagem" da Corrupção)

        // ---- cartão do item ----
        GUIStyle cardStyle;
        static readonly string[] CardStatNames = { "Dano", "Vida", "Defesa", "Crítico", "Vel. de ataque", "Velocidade", "Recarga", "Dano de habilidade" };
        static readonly string[] rarityUpper = new string[RarityInfo.Names.Length];

        // ---- barras da vida e da XP ----
        float hpHitFlash, hpHealGlow, xpGlow;

        // ---- textos ----
        GUIStyle wrap, wrapSmall;
        string toastTitle, toastSub;
        Action optShowControls;
        static Texture2D cursorTex;
        Fighter bossChipOf;
        // caveira 7 x 8 do aviso de chefe
        static readonly string[] SkullRows = { ".#####.", "#######", "#.###.#", "#..#..#", "#######", ".##.##.", ".#####.", ".#.#.#." };
        // raios (crescentes) em que se procura o ponto de caça de uma missão
        static readonly float[] HuntRadii = { 90f, 220f, 480f };

        // ---- chat e balões ----
        GUIStyle chatLine, chatShadow, chatField;
        GUIStyle bubbleStyle;
        readonly Dictionary<string, Vector2> bubbleSizes = new Dictionary<string, Vector2>();
        bool typingSent;
        string playerBubble;
        float playerBubbleUntil;

        // ---- missões ----
        string qaKey;                           // missão esperando a confirmação de abandono
        string qaTitle;
        Color qaCol;
        int hiddenCount;

        // ---- saque no chão ----
        readonly Collider[] lootHits = new Collider[16];
        float lootFullMsg = -9f;
        uint lootSeq;
        // traços de cada runa (x1, y1, x2, y2 em -1..1), por elemento
        static readonly float[][] RuneStrokes =
        {
            new[] { 0f, -0.8f, 0f, 0.8f, -0.5f, -0.2f, 0.5f, 0.4f },                         // neutro
            new[] { 0f, -0.8f, 0f, 0.8f, 0f, 0.2f, 0.55f, 0.7f, 0f, 0.2f, -0.55f, 0.7f },     // fogo
            new[] { -0.5f, 0.8f, -0.5f, -0.8f, 0.5f, 0.8f, 0.5f, -0.8f, -0.5f, 0f, 0.5f, 0f }, // gelo
            new[] { 0.4f, 0.8f, -0.3f, 0f, -0.3f, 0f, 0.3f, 0f, 0.3f, 0f, -0.4f, -0.8f },     // raio
            new[] { 0f, -0.8f, 0f, 0.8f, 0f, 0.8f, 0.5f, 0.3f, 0f, 0f, 0.5f, -0.5f },         // veneno
            new[] { -0.6f, 0f, 0.6f, 0f, 0f, -0.8f, 0f, 0.8f, -0.4f, -0.6f, 0.4f, 0.6f },     // luz
            new[] { -0.5f, -0.8f, 0.5f, 0.8f, 0.5f, -0.8f, -0.5f, 0.8f },                     // sombra
        };
        const float RacialCooldown = 1800f;     // habilidade racial: 30 minutos

        // ---- ritmos do laço principal ----
        float musicTimer, spawnTimer, streamTimer, visTimer, claimTimer, mobSendTimer, potionCd;
        bool streamBusy, wasInSky;
        Vector3 lastStreamAt = new Vector3(1e6f, 0f, 0f);
        float deadTimer;
        float loadProgress;
        bool arriveBySea;
        bool parked;
        bool cineHidden;
        float cineRefreshT;
        float mountCastFx, mountCastHp;
        static Sprite haloSprite;
        static Material haloMat;
        Light playerFill;                       // luz de preenchimento que segue o herói
        Camera forgeCam;
        Transform forgePreviewRoot;
        int riftState;                          // fenda de viagem: 0 fechada, 1 abrindo, 2 aberta, 3 fechando
        bool bannerPlacing, bpPlacing;

        // ---- cena do herói ----
        Transform heroFx;
        static Texture2D heroSoftTex;

        // ---- Salão de Jogos ----
        public static readonly List<string> HallPartyNames = new List<string>();   // o grupo que vai junto
        public static readonly List<string> HallAutoInvite = new List<string>();   // chamados ao chegar
        public static HallInvite PendingHallInvite;                                // convite aceito no mundo
        HallInvite worldInvite;
        public bool toGameHall;
        bool ghViewPending;
        Vector3 ghViewSpot, ghViewFacing;
        float ghViewYaw, ghViewDist, ghViewPitch;
        readonly Dictionary<int, Material> ghIconMats = new Dictionary<int, Material>();

        /// <summary>Saída do mundo (true = para a arena).</summary>
        public Action<bool> onExit;

        // ---- inspeção de outro jogador ----
        const int InspectMaxBytes = 60000;

        // ---- carrinho do mercador e lojas de outros jogadores ----
        static readonly string[] CartStyleNames = { "Carrinho de Madeira", "Carroça Pintada", "Banca Real", "Carrinho Celeste", "Caravana Dourada", "Carrinho das Sombras" };
        static readonly string[] CartStyleReq =
        {
            "liberado com o carrinho", "alcance o nível 20", "alcance o nível 35", "visite Himmelstor como mercador",
            "venda 100 itens no carrinho", "complete a Corrupção Dimensional",
        };
        CartRig myCart;
        bool shopOpen;
        string shopNameText;
        float cartNetT;
        Vector2 cartScrollL;
        uint nearShop;
        uint shopViewOf;
        bool shopViewLoading;
        float shopBuyPendingT;
        Vector2 shopScroll;

        // ---- chapeleira ----
        List<CosmeticEntry> hatEntries;
        static readonly Vector3 MimiPos = new Vector3(47.6f, 170f, -10.4f);

        // ---- masmorras: lista do painel ----
        float dgScroll;

        // ---- lotes e casas ----
        LotView buildLot;
        int buildEnterFrame = -1;
        int buildSel;
        float buildRot;
        bool ghostOk;
        Vector3 buildLocal;
        Rect buildUi;
        static readonly string[] BuildCats = { "Casas", "Árvores", "Plantas e pedras", "Jardim", "Interior", "Luzes", "Festa e fazenda" };
        static readonly Vector2[] HouseSize = { new Vector2(6f, 5f), new Vector2(8f, 7f), new Vector2(11f, 9f) };
        static readonly int[] HousePrice = { 8000, 20000, 45000 };
        static readonly bool DrazygLotsOn = false;   // terrenos de Drazyg fechados: as casas vão para a Ilha do Lar

        // ---- cidade élfica ----
        Transform elfRoot;
        TavernInfo elfTavern;

        // ---- Aurivantus ----
        Transform auriRing;
        Vector2[] auriFallsCache;

        // ---- Memorial da Fratura ----
        bool skyMemorialFound;
        Vector2 skyMemorialXZ;
        Vector2 memEntry;                       // direção da entrada (do centro para a torre)
        Vector3 memStatueTop;
        GameObject memFlower;
        float memFxT;
        const float MemWallR = 17.2f;           // raio do Muro dos Nomes

        // ---- Coliseu ----
        int coloMode;                           // 0 nada, 1 exibição, 2 duelo na arena

        // ---- palco da temporada ----
        static readonly bool StageEnabled = true;
        static readonly StageArtist CurrentArtist = new StageArtist
        {
            name = "Koerai", title = "a Voz Celeste", song = "Blue Pulse",
            lines = new[]
            {
                "Oi, oi! Chegou bem na hora do refrão!",
                "Cada batida deste palco é para quem ainda luta lá embaixo.",
                "Se a música te alcançar no meio da batalha, é porque eu cantei alto o bastante!",
            },
            look = () => new CharacterLook
            {
                gender = 1, hairStyle = Cosmetics.KoeraiHair, outfitStyle = Cosmetics.KoeraiOutfit, eyeStyle = 3,
                hairO = VoxelFactory.Hex("4ae8ff"), outfitO = VoxelFactory.Hex("2a2238"), accentO = VoxelFactory.Hex("ff4ad8"), eyeO = VoxelFactory.Hex("4ae8ff"),
            },
        };
    }
}
