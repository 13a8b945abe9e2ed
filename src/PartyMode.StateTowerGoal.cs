/*
 * Holds the party board mode's shared state and lookup tables, plus a tower goal in which seats
 * claim board spaces, collect voxel blocks and duel over spaces that are already owned. The goal
 * has to be set up in order: OnBoardBuilt sizes its per-space arrays from the mode's space list,
 * then Reset builds one plot per seat. As a seat moves, the OnPassSpace and OnLandSpace coroutines
 * run. They ask the player through the mode's AskWait, read the answer from ansA, move coins with
 * HostCoins and announce claims, shields and duels through Emit.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    // Partida no tabuleiro, ao estilo party game. Os jogadores rolam um dado e andam pelo caminho.
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// One shared System.Random drives the goal's random choices, including block kinds, duel
        /// games and duel seeds.
        /// </summary>
        private readonly System.Random rng = new System.Random();

        public static readonly bool Released = true;

        /// <summary>
        /// Per-seat arrays in this class are all sized 8, which sets the mode's fixed capacity of
        /// eight seats.
        /// </summary>
        private readonly PSeat[] seats = new PSeat[8];
        private readonly int[] order = new int[8];
        private readonly List<PSpace> spaces = new List<PSpace>();
        private readonly Transform[] forkArrows = new Transform[2];
        private int builtBoardSeed = int.MinValue;
        private float boardSize = 60f;
        private readonly Transform[] beacons = new Transform[10];
        private int beaconFrom = -1;
        private int beaconSteps = -1;
        private readonly List<int> beaconSpots = new List<int>();
        private Color hereColor = Color.clear;
        private float rollT = -1f;
        private int rollSeat = -1;
        private int maxRounds = 10;
        private int turnSeat = -1;
        private int askSeat = -1;
        private readonly List<PToast> toasts = new List<PToast>();
        /// <summary>
        /// One entry per seat, indexed by seat number like the other eight-slot arrays.
        /// </summary>
        private readonly float[] cheerUntil = new float[8];

        private string netStatus = "";
        private string roomTitle = "";
        private string hostName = "";
        private string roomPass = "";
        private string joinPass = "";
        private int roomSlot = 1, roomTotal = 4, roomRounds = 10;
        private float lobbyAutoLeft = -1f;
        private readonly Dictionary<ulong, PMate> mates = new Dictionary<ulong, PMate>();
        private readonly List<KeyValuePair<ulong, float>> netKicks = new List<KeyValuePair<ulong, float>>();
        private readonly List<PEv> evOut = new List<PEv>();
        /// <summary>
        /// Fourteen message names, each prefixed with "pty.".
        /// </summary>
        private static readonly string[] NetMsgs = { "pty.hello", "pty.deny", "pty.lobby", "pty.pick", "pty.start", "pty.ev", "pty.snap", "pty.in", "pty.pos", "pty.all", "pty.tolobby", "pty.bye", "pty.move", "pty.chat" };
        private static readonly Color NetBlue = new Color(0.55f, 0.9f, 1f);
        private readonly List<string> chat = new List<string>();
        private readonly List<PartyRoomSlots.Slot> quickList = new List<PartyRoomSlots.Slot>();
        private int rejoinSlot = -1;
        private string rejoinHost = "", rejoinPass = "";

        private readonly List<PartyRoomSlots.Slot> rooms = new List<PartyRoomSlots.Slot>();
        private float roomsT = -999f;
        private string roomsErr = "";

        /// <summary>
        /// Pool labels: all, classic and new.
        /// </summary>
        private static readonly string[] PoolNames = { "Todos", "Clássicos", "Novos" };

        private string joinCodeField = "";
        private string passField = "";
        private string chatField = "";
        private int createSlot = -1;
        private string cTitle = "", cPass = "";
        private int cTotal = 4, cRounds = 10;

        public static readonly string[] ThemeNames =
        {
            "Floresta de Lumenrael", "Ilhas de Himmelstor", "Tumba de Gelo",
            "Reino Corrompido", "Enseada dos Galeões", "Ninho do Dragão"
        };
        /// <summary>
        /// Each entry is the description for the ThemeNames entry at the same index, six of each.
        /// </summary>
        public static readonly string[] ThemeDescs =
        {
            "Árvores que brilham, cachoeira, lago com o Troll da Ponte, lobos e aranhas.",
            "Ilhas no céu ligadas por pontes de vento. Cuidado com as harpias!",
            "Montes nevados, a cripta dos espectros e um lago congelado que escorrega.",
            "A fenda do vazio corta a ilha: pontes que desabam e portais roxos.",
            "Cais, galeões e a ponte levadiça. A serpente do mar vigia a baía.",
            "Vulcão, rios de lava e um dragão de verdade no rochedo."
        };

        /// <summary>
        /// Eight colours, one per seat. TowerGoal.Reset also uses them to tint each seat's plot and
        /// crown.
        /// </summary>
        private static readonly Color[] SeatColors = { Hex("4aa8ff"), Hex("ff5a6a"), Hex("5ad86a"), Hex("ffd04a"), Hex("b07aff"), Hex("ff9a3c"), Hex("4ae0e0"), Hex("ff7ac8") };
        private static readonly Color[] TextColors = { Color.white, Hex("ffd04a"), Hex("8fe0ff"), Hex("ff8a7a"), Hex("9cff8a"), Hex("d8a8ff") };
        private static readonly string[] BotNames = { "Pipoca", "Trovinha", "Lumi", "Faísca", "Brisa", "Pudim", "Cometa", "Biscoito" };

        /// <summary>
        /// ItemNames, ItemDescs, ItemColorsBase and ItemShorts each have nine entries. ItemPrices
        /// and ItemGlyph have twelve.
        /// </summary>
        private static readonly string[] ItemNames = { "Dado Duplo", "Dado Dourado", "Luva Saltitante", "Mola Arapuca", "Pergaminho do Vento", "Escudo de Bolha", "Chá de Coração", "Ímã de Moedas", "Botas do Vento" };
        private static readonly string[] ItemDescs =
        {
            "Rola dois dados neste turno (2 a 12 casas).",
            "Você escolhe o número do dado (1 a 6).",
            "Um soquinho de mola num jogador: ele perde 2 corações e você pega até 5 moedas dele.",
            "Deixa uma mola-arapuca na casa onde você está. Quem passar por ela perde 1 coração e 6 moedas para você.",
            "Uma rajada de vento leva você para uma casa aleatória do tabuleiro.",
            "Uma bolha protege você do próximo dano ou roubo de moedas.",
            "Recupera 3 corações.",
            "Puxa 2 moedas de cada um dos outros jogadores (a bolha protege).",
            "Soma +3 casas ao dado deste turno."
        };
        private static readonly int[] ItemPrices = { 8, 10, 8, 6, 7, 6, 5, 9, 6, 12, 9, 9 };
        private static readonly Color[] ItemColorsBase =
        {
            Hex("f4f4ff"), Hex("ffd23f"), Hex("ff6a5a"), Hex("ff9a3c"), Hex("8fe0ff"), Hex("7ad8ff"), Hex("ff8ac0"), Hex("c8a8ff"), Hex("9cffd0")
        };
        private static readonly string[] ItemGlyph = { "2D", "D", "L", "M", "V", "B", "C", "I", "+3", "X", "T", "A" };

        private static readonly string[] SpaceNames =
        {
            "Início", "Casa azul", "Casa vermelha", "Casa de item", "Casa de evento", "Espinhos",
            "Casa especial", "Fonte de cura", "Loja do Mascate", "Baú do tesouro", "Portal rúnico", "Correnteza"
        };
        /// <summary>
        /// Each entry is the description for the SpaceNames entry at the same index, twelve of
        /// each.
        /// </summary>
        private static readonly string[] SpaceDescs =
        {
            "Onde todos começam (e voltam depois de um nocaute).",
            "+3 moedas (na reta final, +6).",
            "-3 moedas (na reta final, -6).",
            "Ganha um item aleatório.",
            "Algo inesperado: troca de lugar, vento mágico, chuva de moedas...",
            "Perde 1 coração.",
            "Casa do objetivo (veja a regra da partida).",
            "Recupera 2 corações e ganha 2 moedas.",
            "Ao passar: compre um item com moedas.",
            "Abre o baú: moedas ou item... ou um baú mordedor! Fica vazio por 2 rodadas.",
            "Leva você na hora para o outro portal do mesmo par.",
            "A força do lugar empurra você algumas casas (veja as setas na casa)."
        };
        private static readonly Color[] SpaceColors =
        {
            Hex("f4f0e6"), Hex("3a8cff"), Hex("ff4a4a"), Hex("44c860"), Hex("a65aff"), Hex("ff8a2a"),
            Hex("ffd23f"), Hex("ff7ab0"), Hex("2ac8b8"), Hex("e0a040"), Hex("7a6aff"), Hex("5ad8ff")
        };
        /// <summary>
        /// Six unit axes, one per die face.
        /// </summary>
        private static readonly Vector3[] DieNormals = { Vector3.up, Vector3.forward, Vector3.right, Vector3.left, Vector3.back, Vector3.down };
        private static readonly int[] WinHeightOptions = { 0, 40, 60, 80 };
        private static readonly Vector3 PodiumPos = new Vector3(0f, 0f, 17f);

        /// <summary>
        /// PlusNames, PlusDescs, PlusPrices, PlusColors, PlusGlyph, PlusAimKind, PlusRanges and
        /// PlusShorts are parallel arrays of thirteen entries, matched by index.
        /// </summary>
        private static readonly string[] PlusNames =
        {
            "Arco das Nuvens", "Bomba Rúnica", "Meteoro do Dragão", "Espelho Trocador", "Gancho do Kraken", "Prisão de Gelo", "Mão Sombria",
            "Maldição do Dado", "Dado Triplo do Dragão", "Pedra do Portal", "Vento Contrário", "Bolha Espelhada", "Sopro do Dragão"
        };
        private static readonly string[] PlusDescs =
        {
            "Dispara uma flecha encantada num jogador a até 10 casas: ele perde 2 corações.",
            "Arremessa uma bomba numa casa a até 6 casas. Quem passar ou parar nela perde 2 corações e você ganha 3 moedas.",
            "Um meteoro cai numa casa a até 12 casas: quem estiver nela ou nas casas vizinhas perde 2 corações.",
            "Troca de lugar com qualquer jogador do tabuleiro.",
            "Puxa um jogador a até 10 casas para a sua casa e rouba 3 moedas dele.",
            "Prende um jogador num bloco de gelo: ele perde a próxima vez.",
            "Rouba um item de um jogador a até 8 casas (se ele não tiver itens, rouba 5 moedas).",
            "O próximo dado de um jogador vale só a metade.",
            "Rola três dados neste turno (3 a 18 casas).",
            "Teleporta você para uma casa à sua escolha, até 8 casas à frente (antes do dado).",
            "Na próxima vez, o jogador escolhido anda para trás.",
            "Devolve o próximo item de ataque usado em você para quem usou.",
            "Fogo em volta de você: quem estiver a até 3 casas perde 1 coração e derruba 3 moedas no chão."
        };
        private static readonly int[] PlusPrices = { 9, 7, 13, 10, 9, 11, 8, 7, 12, 8, 8, 8, 10 };
        private static readonly Color[] PlusColors =
        {
            Hex("bfe8ff"), Hex("b07aff"), Hex("ff7a2a"), Hex("e8f0ff"), Hex("3ad8c0"), Hex("8fd8ff"), Hex("c060ff"),
            Hex("9a5aff"), Hex("ff4a4a"), Hex("4ae0e0"), Hex("9cffb0"), Hex("ffc8f0"), Hex("ffb02a")
        };
        private static readonly string[] PlusGlyph = { "Ar", "Bo", "Me", "Es", "Ga", "Ge", "Mã", "Ma", "3D", "Po", "Ve", "BE", "So" };
        private static readonly int[] PlusAimKind = { 1, 2, 2, 1, 1, 1, 1, 1, 0, 3, 1, 0, 0 }; // Arco=jogador, Bomba=casa, Meteoro=casa, Trocador/Kraken/Prisão/Mão=jogador, Dado Triplo=imediato
        /// <summary>
        /// Reach in spaces for each Plus item. Zero appears on entries with no distance limit and
        /// on immediate ones; for example, the meteor reaches 12 and the dragon breath reaches 3.
        /// </summary>
        private static readonly int[] PlusRanges = { 10, 6, 12, 0, 10, 0, 8, 0, 0, 8, 0, 0, 3 };

        /// <summary>
        /// Twenty-five weights.
        /// </summary>
        private static readonly int[] ItemWeights = { 10, 8, 10, 9, 7, 9, 8, 8, 9, 8, 8, 8, 9, 8, 4, 6, 8, 6, 7, 7, 5, 7, 6, 6, 6 };

        /// <summary>
        /// Four statuses. This count matches the second dimension of plStatus, plStatusT and
        /// plStatusVis.
        /// </summary>
        private static readonly string[] StatusNames = { "Congelado", "Amaldiçoado", "Vento Contrário", "Bolha Espelhada" };
        private static readonly Color[] StatusColors = { Hex("8fd8ff"), Hex("9a5aff"), Hex("9cffb0"), Hex("ffc8f0") };

        private static readonly AVKey[] SlotKeys = { AVKey.Alpha1, AVKey.Alpha2, AVKey.Alpha3 };
        private static readonly string[] ItemShorts =
        {
            "Rola 2 dados: anda de 2 a 12 casas.",
            "Você escolhe o número do dado (1 a 6).",
            "Soco num jogador: -2 corações e você pega até 5 moedas.",
            "Armadilha na sua casa: quem passar perde 1 coração e 6 moedas.",
            "Leva você para uma casa aleatória.",
            "Bloqueia o próximo dano ou roubo.",
            "Recupera 3 corações.",
            "Puxa 2 moedas de cada adversário.",
            "+3 casas no dado deste turno."
        };
        private static readonly string[] PlusShorts =
        {
            "Flecha num jogador: -2 corações.",
            "Bomba numa casa: quem pisar perde 2 corações.",
            "Cai numa casa: -2 corações nela e nas vizinhas.",
            "Troca de lugar com um jogador.",
            "Puxa um jogador até você e rouba 3 moedas.",
            "O jogador perde a próxima vez.",
            "Rouba um item (ou 5 moedas) de um jogador.",
            "O próximo dado do jogador vale a metade.",
            "Rola 3 dados: anda de 3 a 18 casas.",
            "Teleporta para uma casa até 8 à frente.",
            "O jogador anda para trás na próxima vez.",
            "Devolve o próximo ataque para quem usou.",
            "Fogo até 3 casas: -1 coração e 3 moedas no chão."
        };
        /// <summary>
        /// The same six axes as DieNormals, with forward and back swapped.
        /// </summary>
        private static readonly Vector3[] PlDieN = { Vector3.up, Vector3.back, Vector3.right, Vector3.left, Vector3.forward, Vector3.down };

        /// <summary>
        /// MonNames, MonCoins, MonPush and MonVerb are parallel, with eight monsters each.
        /// </summary>
        private static readonly string[] MonNames = { "Lobo Sombrio", "Aranha Tecelã", "Harpia da Tempestade", "Espectro de Gelo", "Fera Corrompida", "Serpente do Mar", "Dragão Rubro", "Cão de Magma" };
        private static readonly int[] MonCoins = { 3, 3, 2, 4, 3, 3, 5, 3 };
        private static readonly int[] MonPush = { 2, 0, 3, 0, 2, 2, 2, 1 };
        private static readonly string[] MonVerb = { "mordeu", "enrolou na teia", "derrubou com as asas", "congelou", "atropelou", "afundou", "queimou", "mordeu" };

        /// <summary>
        /// WeatherNames, WeatherDescs and WeatherColors are parallel, with six entries each.
        /// </summary>
        private static readonly string[] WeatherNames = { "", "Vento a Favor", "Chuva Dourada", "Tempestade", "Fúria dos Monstros", "Nevasca" };
        private static readonly string[] WeatherDescs =
        {
            "",
            "todo mundo anda +2 casas nesta rodada",
            "casas azuis dão o dobro de moedas",
            "raios caem em quem estiver azarado",
            "os monstros marcam mais casas e batem mais forte",
            "todo mundo anda 1 casa a menos"
        };
        private static readonly Color[] WeatherColors = { Color.white, Hex("9cffd0"), Hex("ffd23f"), Hex("8fa8ff"), Hex("ff6a5a"), Hex("dff4ff") };

        /// <summary>
        /// MgNames, MgHow, MgGoal, MgDur, MgElim and MgAccent are parallel, with six minigames
        /// each.
        /// </summary>
        private static readonly string[] MgNames = { "Chuva de Blocos", "Piso Quebradiço", "Rei da Colina", "Caça aos Cristais", "Bomba de Confete", "Pise na Cor Certa" };
        private static readonly string[] MgHow =
        {
            "Blocos gigantes caem do céu! Fique de olho nas sombras no chão e saia de baixo antes do bloco chegar.",
            "Cada piso em que você pisa racha e cai logo depois. Continue andando e não fique sem chão!",
            "Fique dentro do círculo brilhante para somar pontos. O círculo muda de lugar. Use o impulso para empurrar os outros para fora da plataforma!",
            "Cristais brotam pela clareira. Pegue o máximo que puder! Os dourados valem 3.",
            "Uma bomba de confete passa de mão em mão: encoste em alguém para passar a bomba. Quem estiver com ela quando estourar sai da rodada.",
            "Uma cor é anunciada: corra para um piso dessa cor! Os outros pisos somem por um instante. Cada vez fica mais rápido."
        };
        private static readonly string[] MgGoal = { "o último de pé vence", "o último de pé vence", "mais tempo no círculo vence", "mais cristais vence", "o último de pé vence", "o último de pé vence" };
        private static readonly float[] MgDur = { 40f, 45f, 30f, 30f, 60f, 55f };
        /// <summary>
        /// The true entries are games 0, 1, 4 and 5, which are exactly the ones whose MgGoal is "o
        /// último de pé vence". The two false entries score by circle time or by crystals.
        /// </summary>
        private static readonly bool[] MgElim = { true, true, false, false, true, true };
        private static readonly int[] RankCoins = { 10, 6, 4, 3, 2, 1, 1, 1 };
        private static readonly Vector3 ArenaOrigin = new Vector3(0f, 0f, 320f);
        /// <summary>
        /// Four tile colours, whose names are in TileColorNames at the same indices.
        /// </summary>
        private static readonly Color[] TileColors = { Hex("ff6a6a"), Hex("5aa8ff"), Hex("ffd84a"), Hex("6ad86a") };
        private static readonly string[] TileColorNames = { "VERMELHO", "AZUL", "AMARELO", "VERDE" };
        private static readonly Color[] MgAccent = { Hex("ffb23a"), Hex("e8c890"), Hex("9cff8a"), Hex("8fe0ff"), Hex("ff7ac8"), Hex("ffd84a") };

        private int mgExtGame = -1;
        private readonly List<MapMon> mapMons = new List<MapMon>();
        private readonly List<MapOb> mapObs = new List<MapOb>();
        private float sweepAnim = 99f;
        private readonly List<int> sweepLane = new List<int>();
        private readonly List<Transform> sweepWarn = new List<Transform>();
        private readonly Dictionary<int, Transform> chestT = new Dictionary<int, Transform>();
        private readonly Dictionary<int, int> chestEmpty = new Dictionary<int, int>();
        private readonly Dictionary<int, float> chestAnim = new Dictionary<int, float>();
        private readonly List<Transform> portalT = new List<Transform>();
        private int merchantAt = -1, starAt = -1;
        private float merchantMoveT = 99f;
        private float mapCamDist = 18f;
        private int mapPendingPush = -1;
        private readonly List<MapLeap> mapLeaps = new List<MapLeap>();
        private readonly List<MapBr> mapBrs = new List<MapBr>();
        private readonly Dictionary<long, WorldGen.MB> mapMb = new Dictionary<long, WorldGen.MB>();
        private readonly List<Mesh> mapMeshes = new List<Mesh>();
        private readonly List<Vector3> mapFallSpots = new List<Vector3>();
        private readonly List<LavaCrust> lavaCrusts = new List<LavaCrust>();
        private int boardThemeOpt = -1, builtTheme = -1;
        private readonly List<Vector4> mapKeep = new List<Vector4>();
        private int mgId = -1, mgLast1 = -1, mgLast2 = -1;
        private float mgDurNow = 30f, mgCamDist = 24f, mgHalf = 7, mgRadius = 8f;
        private readonly List<MgObj> mgObjs = new List<MgObj>();
        private int bombHolder = -1, colorTarget = -1;
        private float colorWarn = 3f;
        private readonly bool[] mgRdy = new bool[8];
        private readonly float[] mgRdyAt = new float[8];
        private float mgRdyLeft = 30f, mgRdyLeftAt = -1f;
        /// <summary>
        /// Indexed by seat, then by status. The four status columns follow the order of
        /// StatusNames.
        /// </summary>
        private readonly bool[,] plStatus = new bool[8, 4];
        private readonly float[,] plStatusT = new float[8, 4];
        private readonly Transform[,] plStatusVis = new Transform[8, 4];
        private readonly bool[] plTriple = new bool[8];
        private int hallRounds = 10;
        private readonly List<HallPlayer> hallRoster = new List<HallPlayer>();
        private readonly HashSet<ulong> hallReady = new HashSet<ulong>();
        private int setupTotal = 4;
        private int setupRounds = 10;
        private int uiPickSlot = -1;
        private string pbSub = "";
        private Color pbColor = Color.white;
        private float pbStart = -99f;
        private readonly List<PAnim> anims = new List<PAnim>();
        private readonly bool[] plHitSeat = new bool[8];
        private readonly bool[] plInSeat = new bool[8];
        private float plCamDist = 16f, plCamPitch = 50f;
        private float plCamUntil = -1f;
        private float plCamDistWant = 16f, plCamPitchWant = 50f;
        private int plPick = -1;
        private int aimBuiltFor = -1;
        private int plFocus = -1, plShopFocus = -1;
        private float plBadT = -9f;
        private readonly List<Transform> dotPool = new List<Transform>();
        private Color plMarkColor = Color.white;
        private int plAreaIt = -1, plAreaUser = -1, plAreaPick = -1;
        private int plPrevIt = -1, plPrevSeat = -1, plPrevKey = -1;
        private float plPrevT = -9f, plPrevSince = -9f;
        private int plCineIt = -1, plCineUser = -1, plCineTgt = -1, plCineSpace = -1;
        private float plCineT0 = -99f;
        private int plTipIt = -1;
        private int plCardIt = -1, plCardSeat = -1, plCardSlot = -1;
        private float partyFlashT = 3f;
        /// <summary>
        /// A board space. The type starts at 1, the link fields next0, next1 and fork all start at
        /// -1, and pos is the world position.
        /// </summary>
        private class PSpace { public byte type = 1; public int next0 = -1, next1 = -1, fork = -1; public Vector3 pos; }

        private partial class TowerGoal : IPartyGoal
        {
            /// <summary>
            /// The owning mode. The goal reads its spaces, seats, rng and round through this
            /// reference, and raises events and prompts through it.
            /// </summary>
            private readonly PartyMode m;
            /// <summary>
            /// Block kinds passed to Gain. OnLandSpace rolls among these four values.
            /// </summary>
            private const byte BComum = 0;
            private const byte BOuro = 1;
            private const byte BCristal = 2;
            private const byte BRunico = 3;
            private const float Unit = 0.32f;
            private const float BlockW = 2.2f;
            private const float PlotGap = 6f;
            private const float PlotLift = 0.32f;
            /// <summary>
            /// Event codes sent through m.Emit for claims, gains, builds, knocks, shields, duels
            /// and the camera.
            /// </summary>
            private const int GOwn = 0;
            private const int GGain = 1;
            private const int GBuild = 2;
            private const int GKnock = 3;
            private const int GShield = 4;
            private const int GDuel = 5;
            private const int GDuelEnd = 6;
            private const int GCam = 7;
            /// <summary>
            /// Goal item indices. ItemNeedsTarget returns true for ItDemolish and ItSnuff only.
            /// </summary>
            private const int ItDemolish = 0;
            private const int ItTowerShield = 1;
            private const int ItSnuff = 2;
            /// <summary>
            /// The coin cost of one gold block, offered when a seat passes a type-8 space.
            /// </summary>
            private const int GoldPrice = 8;
            /// <summary>
            /// Per-space owner seat, where -1 means unowned. OnBoardBuilt allocates it to the
            /// board's space count.
            /// </summary>
            private int[] owner;
            private Transform[] lanterns;
            private MeshRenderer[][] lanternR;
            private Transform boardRoot;
            private Transform towerRoot;
            private bool towerCam;
            private int seatN;
            private bool duelOn;
            private bool duelDone;
            private MgResult duelRes;
            private const float PieceH = 0.5f;
            private const float TagW = 210f;
            private const float TagH = 50f;
            /// <summary>
            /// One tower per seat slot. An entry stays null for any seat index at or above the seat
            /// count given to Reset.
            /// </summary>
            private readonly Tower[] towers = new Tower[8];
            private readonly List<Debris> debris = new List<Debris>();
            private int duelA = -1;
            private int duelD = -1;
            private int duelWinner = -1;
            private readonly Vector2[] tagPos = new Vector2[8];
            private readonly int[] tagOrder = new int[8];

            public TowerGoal(PartyMode owner)
            {
                m = owner;
            }

            public string Title { get { return "TORRES DE VOXEL"; } }
            public string Rule { get { return "Acenda lanternas nas casas para dominar o território e ganhar blocos. A torre mais alta no fim vence!"; } }
            public string ScoreName { get { return "altura"; } }
            public string SpaceName { get { return "Pedreira"; } }
            public string SpaceDesc { get { return "Ganha um bloco aleatório para a sua torre (às vezes de ouro, cristal ou rúnico)."; } }

            /// <summary>
            /// The index is clamped to 0..2, so an out-of-range k never throws. For example, k = 5
            /// reads entry 2 and k = -1 reads entry 0.
            /// </summary>
            public string ItemName(int k) { return INames[Mathf.Clamp(k, 0, 2)]; }
            public string ItemDesc(int k) { return IDescs[Mathf.Clamp(k, 0, 2)]; }
            public bool ItemNeedsTarget(int k) { return k == ItDemolish || k == ItSnuff; }
            public Color ItemColor(int k) { return IColors[Mathf.Clamp(k, 0, 2)]; }

            private static bool Claimable(byte t)
            {
                // Only space types 1, 2, 3, 5 and 7 can be owned. Other types never get a lantern
                // owner and never charge a toll.
                return t == 1 || t == 2 || t == 3 || t == 5 || t == 7;
            }

            /// <summary>
            /// The toll grows every three rounds through integer division. At round 0 it is 3, at
            /// round 7 it is 3 + 2 = 5, and at round 9 it is 6.
            /// </summary>
            private int Toll { get { return 3 + m.round / 3; } }

            private static Vector3 PlotPos(int i, int n)
            {
                // Plots are centred on x = 0 and spaced PlotGap apart. With n = 4 they sit at x =
                // -9, -3, 3 and 9.
                float x = (i - (n - 1) * 0.5f) * PlotGap;
                // z bends down toward the edges along a shallow parabola. At x = ±9, z = 26.5 -
                // 0.012·81 ≈ 25.53, so the plots form an arc.
                return new Vector3(x, PlotLift, 26.5f - 0.012f * x * x);
            }

            public bool Reserved(Vector3 p, float r)
            {
                // This checks a point of radius r against the band from the plot arc 3.5 units
                // inward, widened by r on both axes. The same parabola is used as in PlotPos, so
                // the band follows the plots wherever x falls.
                return p.z > 26.5f - 0.012f * p.x * p.x - 3.5f - r && Mathf.Abs(p.x) < AfkTime + r;
            }

            public void OnBoardBuilt(Transform root)
            {
                // towerRoot is only forgotten here, not destroyed. Reset builds a fresh one under
                // the new board root.
                boardRoot = root;
                towerRoot = null;
                int count = m.spaces.Count;
                // Must run after the mode's space list is filled. OnLandSpace and Reset index
                // owner by space number, and every entry starts unowned (-1).
                owner = new int[count];
                for (int i = 0; i < count; i++)
                {
                    owner[i] = -1;
                }
                lanterns = new Transform[count];
                lanternR = new MeshRenderer[count][];
                for (int i = 0; i < 8; i++)
                {
                    towers[i] = null;
                }
                debris.Clear();
            }

            public void BuildSpaceIcon(Vector3 o)
            {
                // Three small cubes in the first three block colours, forming the icon drawn on
                // the goal space.
                m.AddC(o + new Vector3(-0.2f, 0.12f, -0.1f), new Vector3(0.36f, 0.24f, 0.36f), BlockColors[0], false);
                m.AddC(o + new Vector3(0.22f, 0.12f, 0.05f), new Vector3(0.34f, 0.24f, 0.34f), BlockColors[1], true);
                m.AddC(o + new Vector3(0f, 0.36f, -0.02f), new Vector3(StepTime, 0.24f, StepTime), BlockColors[2], true);
            }

            public void Reset(int seats)
            {
                // The seat count is stored before the early return below, so it is updated even
                // when no plots get built.
                seatN = seats;
                if (owner != null)
                {
                    for (int i = 0; i < owner.Length; i++)
                    {
                        owner[i] = -1;
                        // Each lantern is refreshed after its owner is cleared, so the visible
                        // lanterns match the empty ownership.
                        RefreshLantern(i);
                    }
                }
                if (towerRoot != null)
                {
                    // The previous towers are destroyed before new ones are built. Calling Reset
                    // again therefore replaces the plots instead of stacking a second set under
                    // the board.
                    Object.Destroy(towerRoot.gameObject);
                }
                towerRoot = null;
                debris.Clear();
                for (int i = 0; i < 8; i++)
                {
                    towers[i] = null;
                }
                towerCam = false;
                // Any duel arena still open from the previous game is closed, and the stored
                // winner is cleared.
                EndDuelArena();
                duelWinner = -1;
                // With no board, or with zero or fewer seats, the goal is left fully cleared but
                // without towers. TowerOf-style lookups then find null entries.
                if (boardRoot == null || seats <= 0)
                {
                    return;
                }
                towerRoot = VoxelFactory.Pivot(boardRoot, Vector3.zero, "Torres");
                for (int i = 0; i < seats; i++)
                {
                    Tower tower = new Tower();
                    Color color = SeatColors[i];
                    // Each seat gets a plot pivot at its arc position, tinted with its seat
                    // colour. The crown built on it holds a child named "Gema", which is kept as
                    // the gem.
                    tower.plot = VoxelFactory.Pivot(towerRoot, PlotPos(i, seats), "Terreno" + i);
                    BuildPlot(tower.plot, color);
                    tower.crown = BuildCrown(tower.plot, color);
                    tower.gem = tower.crown.Find("Gema");
                    towers[i] = tower;
                }
            }

            public void OnGameStart()
            {
            }

            public void OnTurnStart(int s)
            {
                // A seat with a shielded tower triggers a shield event at the start of each of its
                // turns.
                Tower tower = TowerOf(s);
                if (tower != null && tower.shield)
                {
                    m.Emit(8, s, GShield, 0, 0, 0, null);
                }
            }

            public IEnumerator OnPassSpace(int s, int space)
            {
                // Only type-8 spaces offer a purchase when passed. Every other space returns at
                // once without yielding a frame.
                if (m.spaces[space].type != 8)
                {
                    yield break;
                }
                PSeat p = m.seats[s];
                // The prompt is skipped when the seat cannot afford a gold block, so a broke
                // player is never asked.
                if (p.coins < GoldPrice)
                {
                    yield break;
                }
                // Waits for the seat's yes/no choice, passing the price. ansA equal to 1 means the
                // offer was accepted.
                yield return m.StartCoroutine(m.AskWait(3, s, GoldPrice, 0, 2));
                // Coins are checked again after the answer, because the prompt spans frames in
                // which the balance can change. Without this check the purchase could push coins
                // below zero.
                if (m.ansA != 1 || p.coins < GoldPrice)
                {
                    yield break;
                }
                // The coins are charged first, then one gold block is granted. The short wait lets
                // the gain show before movement continues.
                m.HostCoins(s, -GoldPrice, false);
                Gain(s, BOuro, 1);
                yield return new WaitForSeconds(0.5f);
            }

            public IEnumerator OnLandSpace(int s, int space)
            {
                PSpace sp = m.spaces[space];
                PSeat p = m.seats[s];
                if (sp.type == 6)
                {
                    // Block kind from one roll: below 50 gives common, 50–79 gives gold, 80–94
                    // gives crystal, and 95 or more gives runic. For example, a roll of 87 yields
                    // crystal.
                    int roll = m.rng.Next(MgExtBase);
                    byte kind;
                    if (roll >= 50)
                    {
                        kind = roll < 80 ? BOuro : roll < 95 ? BCristal : BRunico;
                    }
                    else
                    {
                        kind = BComum;
                    }
                    Gain(s, kind, 1);
                    // A goal space only grants its block. It is not claimable, so the code returns
                    // here.
                    yield break;
                }
                if (sp.type == 3)
                {
                    // An item-type space adds a common block, then carries on to the claim logic,
                    // since type 3 is also claimable.
                    Gain(s, BComum, 1);
                }
                if (!Claimable(sp.type))
                {
                    yield break;
                }
                int own = owner[space];
                // An unowned claimable space is taken straight away with a claim event. No toll is
                // charged.
                if (own < 0)
                {
                    m.Emit(8, s, GOwn, space, 0, 0, null);
                    yield return new WaitForSeconds(0.5f);
                    yield break;
                }
                // Nothing happens on the seat's own space, or when the recorded owner is no longer
                // a valid seat.
                if (own == s || !m.ValidSeat(own))
                {
                    yield break;
                }
                int toll = Toll;
                // The lander chooses between paying the toll and challenging the owner. ansA equal
                // to 1 starts a duel.
                yield return m.StartCoroutine(m.AskWait(3, s, toll, own, 1));
                if (m.ansA == 1)
                {
                    yield return m.StartCoroutine(Duel(s, own, space));
                    // This reads the duelWinner field rather than anything returned by Duel. An
                    // attacker who wins takes over the space and pays nothing.
                    if (duelWinner == s)
                    {
                        m.Emit(8, s, GOwn, space, 0, 0, null);
                        yield return new WaitForSeconds(0.6f);
                        yield break;
                    }
                }
                // A lost or declined duel costs the toll, capped at what the seat holds. With a
                // toll of 5 and 3 coins, 3 coins are paid; with 0 coins there is no transfer and
                // no toast.
                int paid = Mathf.Min(toll, p.coins);
                if (paid > 0)
                {
                    m.HostCoins(s, -paid, false);
                    // The payer's coins are deducted before the owner's are added, so the owner
                    // receives exactly the amount paid.
                    m.HostCoins(own, paid, true);
                    m.Toast(s, 1, p.name + " pagou " + paid + " moedas de pedágio para " + m.seats[own].name);
                }
                yield return new WaitForSeconds(0.5f);
            }

            private IEnumerator Duel(int attacker, int defender, int space)
            {
                // Two duel games are drawn independently, so both picks can land on the same game.
                int gameA = m.rng.Next(PartyDuelGame.Pool.Length);
                int gameB = m.rng.Next(PartyDuelGame.Pool.Length);
                // The seed falls between 1 and 1073741823, because Next's upper bound is
                // exclusive, so it is never zero.
                int seed = m.rng.Next(1, 1073741824);
                duelDone = false;
                duelRes = null;
                // Both game indices travel in one argument as gameA + gameB · ItHook, together
                // with the seed, to whoever runs the duel.
                m.Emit(8, attacker, GDuel, defender, gameA + gameB * ItHook, seed, null);
                float t = 0f;
                // The loop polls each frame until duelDone is set, or until 130 seconds pass. Time
                // is measured unscaled, so a changed timeScale does not stretch or shrink the
                // limit.
                while (!duelDone && t < 130f)
                {
                    t += Time.unscaledDeltaTime;
                    yield return null;
                }
                // The defender wins by default. This covers a timeout, an aborted result, or fewer
                // than two ranks.
                int winner = defender;
                MgResult res = duelRes;
                if (res != null && !res.aborted && res.playerRank != null && res.playerRank.Length >= 2)
                {
                    // A lower rank is better. A tie (rank[0] == rank[1]) goes to the attacker.
                    winner = res.playerRank[0] <= res.playerRank[1] ? attacker : defender;
                }
                // The winner is passed as the event seat with both duelists as arguments, followed
                // by a pause before the landing logic reads duelWinner.
                m.Emit(8, winner, GDuelEnd, attacker, defender, 0, null);
                yield return new WaitForSeconds(2.2f);
            }
        }
    }
}
