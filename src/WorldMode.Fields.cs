/*
 * Holds the instance state of the partial WorldMode MonoBehaviour: the lists, sets, dictionaries,
 * fixed-size arrays, timers, sentinel numbers and UI text that every WorldMode method reads and
 * writes. No logic runs here. Each field gets its value from its initializer when Unity constructs
 * the component, which happens before Awake. No field is marked SerializeField, and the public
 * ones are readonly, so Unity's serializer saves none of them and every run starts from these
 * values. Most containers are readonly: each is allocated once and then cleared and refilled. A
 * few arrays and lists are left assignable so they can be replaced outright.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// These five containers are allocated once with the component. Because they are readonly,
        /// each reference is fixed for the object's life while its contents can still be cleared
        /// and refilled. Reusing them this way adds no container allocations after construction.
        /// </summary>
        readonly List<Light> decoLightPool = new List<Light>();
        readonly List<DecoLight> decoLightPick = new List<DecoLight>();
        readonly List<Vector3> decoLightAt = new List<Vector3>();
        readonly List<float> decoLightCur = new List<float>();
        /// <summary>
        /// KeyValuePair is a struct, so this list stores each float and DecoLight pair inline.
        /// Reading an element returns a copy, so changing a pair means writing a new KeyValuePair
        /// back at its index.
        /// </summary>
        readonly List<KeyValuePair<float, DecoLight>> decoLightTmp = new List<KeyValuePair<float, DecoLight>>();
        /// <summary>
        /// Public and readonly: code outside WorldMode can add, remove and iterate fighters but
        /// cannot replace the list. Any reference another object keeps to it therefore always
        /// points at the live collection. The same holds for npcs, citizens, chat, buffs and
        /// taverns.
        /// </summary>
        public readonly List<Fighter> fighters = new List<Fighter>();
        float saveTimer = 30f;
        /// <summary>
        /// C# lets an enum variable hold a value that no named member has, so this cast compiles
        /// whatever members Zone declares. If Zone is backed by byte, 255 is also the largest value
        /// that type can store.
        /// </summary>
        Zone curZone = (Zone)255;
        public readonly List<Npc> npcs = new List<Npc>();
        int shrineTravelFrom = -1;
        /// <summary>
        /// Starting at -99 puts this value well below zero. Subtracted from any clock that begins
        /// at zero, the gap is already 99 or more. The same negative start recurs on many
        /// timestamp-style floats below, with -9 and -999 as variants.
        /// </summary>
        float lastInviteAt = -99f;
        public readonly List<Citizen> citizens = new List<Citizen>();
        readonly List<Vector3> navNodes = new List<Vector3>();
        /// <summary>
        /// This is a list of pairs rather than a Dictionary. Two entries may therefore carry the
        /// same Vector2, and finding one takes a linear scan over every pair.
        /// </summary>
        readonly List<KeyValuePair<Vector2, float>> reserved = new List<KeyValuePair<Vector2, float>>();
        readonly List<Interactable> interactables = new List<Interactable>();
        readonly Seat decoSeat = new Seat();
        /// <summary>
        /// Reading a missing key through the indexer throws KeyNotFoundException. Writing through
        /// the indexer adds the key or overwrites its value, and TryGetValue reports absence
        /// without throwing.
        /// </summary>
        readonly Dictionary<int, int> bmDecoVar = new Dictionary<int, int>();
        int bmBlockCat = -1;
        /// <summary>
        /// The string fields start as empty text rather than null. Length, equality and
        /// concatenation therefore work on first read without a null check.
        /// </summary>
        string bmInvHover = "";
        float bmGuiErrT = -99f;
        int bmType = 14;
        int bmObj = -1;
        int bmGFrame = -1;
        string bmGhostSig = "";
        string bmWhy = "";
        string bmMineKey = "";
        int bmHeldShown = -1;
        readonly List<Renderer> shrineCrystals = new List<Renderer>();
        readonly List<ShrineBeam> shrineBeams = new List<ShrineBeam>();
        readonly List<ShrineBell> shrineBells = new List<ShrineBell>();
        int ghExitFrame = -1;
        float mountCastT = -1f;
        float lastShipHitT = -99f;
        float shipPvpHurtT = -99f;
        float pkHurtT = -99f;
        float shipEmptyWarnT = -99f;
        /// <summary>
        /// The value is a ValueTuple, which is a struct. The indexer hands back a copy, so changing
        /// either the float or the int only sticks once a whole new tuple is stored back under the
        /// same uint key.
        /// </summary>
        readonly Dictionary<uint, (float, int)> shipHitRate = new Dictionary<uint, (float, int)>();
        readonly List<NightLight> nightLights = new List<NightLight>();
        readonly List<NightLight> nightNear = new List<NightLight>();
        /// <summary>
        /// nightNear keeps insertion order and may hold the same NightLight twice. nightNearSet and
        /// nightLit each hold a light at most once: a repeated Add returns false and changes
        /// nothing.
        /// </summary>
        readonly HashSet<NightLight> nightNearSet = new HashSet<NightLight>();
        readonly HashSet<NightLight> nightLit = new HashSet<NightLight>();
        /// <summary>
        /// Stores one LightRenderMode per Light reference. Add throws if the Light is already a
        /// key, while the indexer overwrites the stored mode.
        /// </summary>
        readonly Dictionary<Light, LightRenderMode> forcedLights = new Dictionary<Light, LightRenderMode>();
        readonly List<NightLight> nightKeep = new List<NightLight>();
        /// <summary>
        /// NaN compares unequal to every float, itself included, and every ordering test against it
        /// is false. No equality check against these two coordinates matches until a real number is
        /// written, whereas waveAnyWet starts already true.
        /// </summary>
        float waveWetX = float.NaN;
        float waveWetZ = float.NaN;
        bool waveAnyWet = true;
        readonly List<Swimmer> sea = new List<Swimmer>();
        readonly List<FloatTreasure> treasures = new List<FloatTreasure>();
        float treasureTimer = 40f;
        /// <summary>
        /// -1 is never a valid index for a List or an array. Using it directly throws
        /// ArgumentOutOfRangeException for a list and IndexOutOfRangeException for an array, so
        /// reads must check the value first.
        /// </summary>
        int openIdx = -1;
        readonly List<Fighter> opActors = new List<Fighter>();
        readonly List<Npc> opNpcs = new List<Npc>();
        readonly List<Fighter> opMobs = new List<Fighter>();
        readonly List<KeyValuePair<Interactable, Transform>> opTalkers = new List<KeyValuePair<Interactable, Transform>>();
        readonly List<Fighter> opSurv = new List<Fighter>();
        readonly List<Transform> opCartWheels = new List<Transform>();
        readonly List<Fighter> opDummies = new List<Fighter>();
        readonly Dictionary<Fighter, float> opDummyHurt = new Dictionary<Fighter, float>();
        /// <summary>
        /// Not readonly, so the whole array can be replaced by one of another length. Until then it
        /// has five entries, all false, because bool arrays start zeroed.
        /// </summary>
        bool[] opAmbush = new bool[5];
        readonly List<GameObject> caravanNpcGos = new List<GameObject>();
        Color opFadeCol = Color.black;
        readonly List<Light> openLights = new List<Light>();
        readonly List<Transform> rideWheels = new List<Transform>();
        readonly List<Fighter> rideWalkers = new List<Fighter>();
        readonly List<Vector3> ridePath = new List<Vector3>();
        readonly List<Transform> rideOxLegs = new List<Transform>();
        int padBagCols = 11;
        float padBagCell = 55f;
        readonly Dictionary<uint, PartyPos> partyPos = new Dictionary<uint, PartyPos>();
        float treeZoom = 0.5f;
        float treeTargetZoom = 0.5f;
        int loadoutWeaponTab = -1;
        readonly Dictionary<uint, bool> remotePvp = new Dictionary<uint, bool>();
        /// <summary>
        /// A bool per Fighter gives three observable states: absent, true and false. ContainsKey or
        /// TryGetValue is needed to tell a missing fighter apart from one stored as false.
        /// </summary>
        readonly Dictionary<Fighter, bool> pkRingState = new Dictionary<Fighter, bool>();
        readonly Dictionary<string, GameObject> duelFlags = new Dictionary<string, GameObject>();
        readonly Dictionary<uint, Interactable> remoteInter = new Dictionary<uint, Interactable>();
        readonly List<int> tradeMine = new List<int>();
        /// <summary>
        /// Starts as the one-character text "0", not as empty text, so it already holds a digit
        /// when first shown or read.
        /// </summary>
        string tradeGoldText = "0";
        /// <summary>
        /// Not readonly, unlike tradeMine. Assigning a new list here leaves any caller still
        /// holding the old reference looking at the old contents.
        /// </summary>
        List<Item> tradeTheirs = new List<Item>();
        readonly List<QDoneCard> qdoneQueue = new List<QDoneCard>();
        readonly List<GuideTarget> guideList = new List<GuideTarget>();
        readonly Dictionary<string, GuideTarget> guideCache = new Dictionary<string, GuideTarget>();
        int guideFrame = -1;
        /// <summary>
        /// Removing keys from a Dictionary while a foreach enumerates it throws
        /// InvalidOperationException. Keys must therefore be collected and removed after the loop
        /// ends.
        /// </summary>
        readonly Dictionary<string, QuestBeacon> beacons = new Dictionary<string, QuestBeacon>();
        readonly List<string> beaconDrop = new List<string>();
        readonly List<string> stepTr = new List<string>();
        float leaveCorruptAsk = -9f;
        float dungeonTpAsk = -9f;
        float racialT = -1f;
        readonly List<RaidRoom> raidRooms = new List<RaidRoom>();
        readonly List<Fighter> raidSummons = new List<Fighter>();
        readonly List<Vector3> raidShrines = new List<Vector3>();
        readonly List<Transform> raidShrineFx = new List<Transform>();
        int raidShrineLit = -1;
        readonly List<RaidRoom> linkFrom = new List<RaidRoom>();
        readonly HashSet<int> rdUsed = new HashSet<int>();
        readonly List<Vector3> iceWispAnchors = new List<Vector3>();
        readonly List<float> iceWispRadii = new List<float>();
        readonly List<int> iceWispCounts = new List<int>();
        readonly List<Fighter> necroShades = new List<Fighter>();
        readonly Dictionary<uint, Tomb> tombs = new Dictionary<uint, Tomb>();
        List<bool> glyphJump = new List<bool>();
        /// <summary>
        /// These three empty arrays have Length 0, so loops over them do nothing at first. C#
        /// arrays cannot grow in place, so a larger set requires a new array assigned to these
        /// non-readonly fields.
        /// </summary>
        Transform[] chestLids = new Transform[0];
        GameObject[] chestObjs = new GameObject[0];
        Interactable[] chestInter = new Interactable[0];
        /// <summary>
        /// HashSet.Add returns false for an index already present, which lets a single call both
        /// test membership and record it.
        /// </summary>
        readonly HashSet<int> builtChests = new HashSet<int>();
        /// <summary>
        /// Two readonly lists share one declaration, and each is a separate instance.
        /// </summary>
        readonly List<int> chestNear = new List<int>(), chestDrop = new List<int>();
        /// <summary>
        /// Four independent System.Random instances are declared (rng, penRng, farmRng, svRng).
        /// Each keeps its own sequence, so drawing from one does not shift the values any other
        /// returns.
        /// </summary>
        readonly System.Random rng = new System.Random();
        int elixir = 4;
        float bmErrLogT = -99f, bmErrWinT = -99f;
        float trainCamPrev = -1f;
        /// <summary>
        /// These are instance fields, not const or static. Code can change them at run time, and
        /// each WorldMode instance starts from these figures.
        /// </summary>
        float BoatMax = 46f;
        float shipHalfLen = 4.4f;
        float shipHalfW = 1.8f;
        float shipSink = 0.55f;
        float shipTurn = 28f;
        /// <summary>
        /// Vector3 is a struct held directly in this field, so a single component such as
        /// helmLocal.y can be assigned in place. Changing a copy read out of the field leaves the
        /// field untouched.
        /// </summary>
        Vector3 helmLocal = new Vector3(0f, 1.32f, -1f);
        float unstuckT = -99f;
        readonly List<SeaBoss> seaBosses = new List<SeaBoss>();
        readonly List<SeaEvt> seaEvts = new List<SeaEvt>();
        readonly List<Fighter> seaTmp = new List<Fighter>();
        readonly List<SurfaceCritter> surf = new List<SurfaceCritter>();
        readonly List<Transform> serpArms = new List<Transform>();
        readonly List<int> serpArmAt = new List<int>();
        readonly List<Vector3> gV = new List<Vector3>();
        readonly List<Color> gC = new List<Color>();
        readonly List<Vector2> gU = new List<Vector2>();
        readonly List<int> gT = new List<int>();
        int storeId = -1;
        readonly Dictionary<int, int> storeItems = new Dictionary<int, int>();
        /// <summary>
        /// A float array starts zero-filled, so all three entries begin at 0.
        /// </summary>
        readonly float[] shipSunkUntil = new float[3];
        float shipLastHurt = -99f;
        float shipBarUntil = -99f;
        float shipChip = 1f;
        /// <summary>
        /// seaSpotOk, seaSpot and seaSpotYaw each have three entries. Indices 0 to 2 are valid in
        /// all of them, and index 3 throws IndexOutOfRangeException in any of them.
        /// </summary>
        readonly bool[] seaSpotOk = new bool[3];
        readonly Vector3[] seaSpot = new Vector3[3];
        readonly float[] seaSpotYaw = new float[3];
        float wardrobeDist = -1f;
        float wStep = 52f;
        int shopRace = -1;
        float shrineCastT = -1f;
        int shrineCastTarget = -1;
        string shrineCastName = "";
        readonly Dictionary<string, SqDef> sqById = new Dictionary<string, SqDef>();
        readonly Dictionary<string, SideGiver> sideByName = new Dictionary<string, SideGiver>();
        readonly List<int> sqTmp = new List<int>();
        readonly List<SqDef> sqDoneNow = new List<SqDef>();
        int sqAnchorProg = -1;
        float sqAnchorAt = -9f;
        string sqAnchorGoal = "";
        readonly List<FloatSign> floatSigns = new List<FloatSign>();
        readonly List<WorldGen.Box> skyBoxes = new List<WorldGen.Box>();
        readonly List<WorldGen.Box> skyDeco = new List<WorldGen.Box>();
        readonly List<WorldGen.Box> skyUnder = new List<WorldGen.Box>();
        readonly List<List<WorldGen.Box>> canopyLists = new List<List<WorldGen.Box>>();
        readonly List<MeshRenderer> canopies = new List<MeshRenderer>();
        readonly List<Seat> seats = new List<Seat>();
        float visWatchT = 2f;
        float bmGatherLastT = -1f;
        /// <summary>
        /// A fixed array of 24 Collider slots that starts all null. Being readonly, the same array
        /// is reused, so anything written into it can occupy at most 24 entries.
        /// </summary>
        readonly Collider[] bmColBuf = new Collider[24];
        readonly HashSet<Interactable> nodeIts = new HashSet<Interactable>();
        int lastZoneTerr = -1;
        readonly List<BuildView> buildViews = new List<BuildView>();
        readonly List<int> bwCells = new List<int>();
        readonly List<long> bwTmpKeys = new List<long>();
        /// <summary>
        /// A Stopwatch counts nothing until Start or Restart is called. Elapsed stays zero before
        /// that and keeps growing until Stop or Reset.
        /// </summary>
        readonly System.Diagnostics.Stopwatch bwWatch = new System.Diagnostics.Stopwatch();
        float fpEyeH = -1f;
        int fpVmKind = -1;
        int fpVmId = -1;
        float fpVmSwap = 1f;
        float fpVmAtkSide = 1f;
        readonly List<Renderer> fpVmR = new List<Renderer>();
        readonly List<Color> fpVmC = new List<Color>();
        float fpVmShade = -1f;
        readonly List<PenMark> penMarks = new List<PenMark>();
        readonly System.Random penRng = new System.Random();
        readonly List<GameObject> fixedFallback = new List<GameObject>();
        readonly List<Interactable> fixedFallbackIts = new List<Interactable>();
        readonly System.Random farmRng = new System.Random();
        string farmPrompt = "";
        float homePendingAt = -99f;
        readonly List<Interactable> homeIts = new List<Interactable>();
        readonly List<BuildView> homeNeighbors = new List<BuildView>();
        readonly List<BuildPlot> peekPlots = new List<BuildPlot>();
        readonly List<long> peekOffs = new List<long>();
        readonly List<HomeBoat> homeBoats = new List<HomeBoat>();
        readonly List<HomeGull> homeGulls = new List<HomeGull>();
        readonly Dictionary<BuildView, List<ResNode>> resNodes = new Dictionary<BuildView, List<ResNode>>();
        string homeVisitName = "";
        /// <summary>
        /// Four collections keyed by long and int. svNatCache stores byte array references, so
        /// changing the contents of an array taken from it changes the cached entry too.
        /// </summary>
        readonly Dictionary<long, SvChunk> svChunks = new Dictionary<long, SvChunk>();
        readonly Dictionary<int, byte> svDiff = new Dictionary<int, byte>();
        readonly Dictionary<long, List<int>> svDiffIdx = new Dictionary<long, List<int>>();
        readonly Dictionary<long, byte[]> svNatCache = new Dictionary<long, byte[]>();
        int svViewR = 6;
        /// <summary>
        /// Positive infinity is greater than every finite float, so any finite y compares below it.
        /// int.MaxValue on svCutSec gives the same effect for integers.
        /// </summary>
        float svCutY = float.PositiveInfinity;
        readonly List<Light> svLightPool = new List<Light>();
        readonly Dictionary<int, bool> svWetCache = new Dictionary<int, bool>();
        int svCutSec = int.MaxValue;
        float svAtkAnimT = -1f;
        string svCraftSearch = "";
        int svJumpIdx = -1;
        int svCraftFlashIdx = -1;
        readonly List<SvRecRow> svRecRows = new List<SvRecRow>();
        readonly List<SvDrop> svDrops = new List<SvDrop>();
        readonly Dictionary<int, Material> svDropMats = new Dictionary<int, Material>();
        float svPickPitch = 1f;
        readonly List<SvFeed> svFeed = new List<SvFeed>();
        float svHunger = 100f;
        float svWarmth = 50f;
        float svMana = -1f;
        string svTempLabel = "";
        string svWeatherName = "";
        readonly List<Fighter> svMobs = new List<Fighter>();
        readonly HashSet<Fighter> svCalmMobs = new HashSet<Fighter>();
        readonly List<SvAnimal> svAnimals = new List<SvAnimal>();
        float svHitAt = -1f;
        float svmDetShownAt = -9f;
        /// <summary>
        /// int.MinValue is a start value no ordinary count reaches. In checked code Math.Abs or
        /// negation of it overflows, because its positive counterpart does not fit in an int.
        /// </summary>
        int svmDetSeed = int.MinValue;
        float svmMpp = 1.5f;
        float svmTargetMpp = 1.5f;
        /// <summary>
        /// Both components are int.MinValue, so this value compares unequal to any cell whose x or
        /// y differs from that extreme.
        /// </summary>
        Vector2Int svmFogLast = new Vector2Int(int.MinValue, int.MinValue);
        int svmSpawnSeed = int.MinValue;
        readonly List<SvmMark> svmMarks = new List<SvmMark>();
        readonly List<Vector2> svmDrawn = new List<Vector2>();
        string svKey = "";
        string svOwnerName = "";
        readonly List<uint> svRoster = new List<uint>();
        readonly Dictionary<int, int> svBag = new Dictionary<int, int>();
        readonly Dictionary<int, int> svWear = new Dictionary<int, int>();
        readonly List<int> svOutPos = new List<int>();
        readonly List<byte> svOutVal = new List<byte>();
        readonly List<byte> svOutFl = new List<byte>();
        float svPendingAt = -99f;
        int svPrevWeapon = -1;
        /// <summary>
        /// byte arithmetic is done in int and must be cast back. An unchecked cast of 256 wraps to
        /// 0, so values past 255 do not survive the cast.
        /// </summary>
        byte svArea = 16;
        readonly List<GameObject> svEntranceGos = new List<GameObject>();
        int svCraftFocus = -1;
        int svMineKey = int.MinValue;
        int svHeldShown = int.MinValue;
        int svLastHeld = int.MinValue;
        readonly List<int> svDropTmp = new List<int>();
        readonly System.Random svRng = new System.Random();
        string svInviteName = "";
        readonly List<GameObject> svSpellFx = new List<GameObject>();
        int svSkillHover = -1;
        float svAir = 1f;
        readonly Dictionary<int, TerrFarBeam> terrFarBeams = new Dictionary<int, TerrFarBeam>();
        /// <summary>
        /// Plain int fields such as this start at a fixed number and stay mutable.
        /// </summary>
        int impSel = 200;
        float impDragX = -1f;
        int impPrevKind = -1;
        readonly List<Mesh> impPrevMeshes = new List<Mesh>();
        int impRenderFrame = -1;
        readonly Dictionary<string, ImpVis> impVis = new Dictionary<string, ImpVis>();
        readonly HashSet<string> impSeen = new HashSet<string>();
        readonly HashSet<string> impKnown = new HashSet<string>();
        readonly Dictionary<string, float> impViewReady = new Dictionary<string, float>();
        readonly List<string> impDrop = new List<string>();
        readonly Dictionary<Texture2D, Material> impEmblemMats = new Dictionary<Texture2D, Material>();
        int bpGhostKind = -1;
        string bpWhy = "";
        /// <summary>
        /// Starts at 99999 on both axes, so a Vector2 near the origin differs from it by about
        /// 141420 in length (the square root of 2 times 99999 squared).
        /// </summary>
        Vector2 bpLast = new Vector2(99999f, 99999f);
        int bpLastRot = -1;
        readonly List<Mesh> bpGhostMeshes = new List<Mesh>();
        readonly List<Critter> critters = new List<Critter>();
        readonly List<Flock> flocks = new List<Flock>();
        readonly List<string> appearOpts = new List<string>();
        /// <summary>
        /// A two-slot array whose entries start null until GameObjects are stored in them.
        /// </summary>
        readonly GameObject[] arenaGates = new GameObject[2];
        readonly List<Transform> arenaRingSegs = new List<Transform>();
        float arenaRingShown = -1f;
        float arenaR = 26f;
        /// <summary>
        /// 255 is byte.MaxValue. In unchecked code, adding 1 and casting back wraps it to 0.
        /// </summary>
        byte arenaSeenPhase = 255;
        int arenaSeenRound = -1;
        int arenaCountdown = -1;
        float arenaEndAt = -1f;
        readonly Dictionary<uint, Fighter> arenaBots = new Dictionary<uint, Fighter>();
        readonly List<ArenaKill> arenaKills = new List<ArenaKill>();
        float arenaStatusAt = -99f;
        string arenaQLeader = "";
        /// <summary>
        /// The arena arrays are each three entries long, so one index from 0 to 2 addresses them
        /// all alike. Ratings and bests start at 1000 each, wins, losses, draws, tiers and
        /// positions start at 0, and arenaTopAt starts at -99.
        /// </summary>
        readonly int[] arenaRating = { 1000, 1000, 1000 };
        readonly int[] arenaBest = { 1000, 1000, 1000 };
        readonly int[] arenaWins = new int[3];
        readonly int[] arenaLosses = new int[3];
        readonly int[] arenaDraws = new int[3];
        readonly int[] arenaTiers = new int[3];
        readonly int[] arenaPos = new int[3];
        int arenaSeason = 1;
        /// <summary>
        /// The initializer builds three distinct lists, one per slot. Adding to arenaTop[0] leaves
        /// arenaTop[1] and arenaTop[2] untouched. readonly fixes the array reference, but each slot
        /// could still be reassigned.
        /// </summary>
        readonly List<ArenaTopRow>[] arenaTop = { new List<ArenaTopRow>(), new List<ArenaTopRow>(), new List<ArenaTopRow>() };
        readonly ArenaTopRow[] arenaTopMine = new ArenaTopRow[3];
        readonly int[] arenaTopPos = new int[3];
        readonly int[] arenaTopTotal = new int[3];
        readonly bool[] arenaTopGot = new bool[3];
        readonly float[] arenaTopAt = { -99f, -99f, -99f };
        readonly List<ArenaHistRow> arenaHist = new List<ArenaHistRow>();
        float arenaHistAt = -99f;
        /// <summary>
        /// arenaEnd and corruptEnd are separate ResultsScreen instances, so state kept in one is
        /// not visible through the other.
        /// </summary>
        readonly ResultsScreen arenaEnd = new ResultsScreen();
        int arenaEndMatch = -1;
        float arenaEndBuilt = -9f;
        readonly List<Transform> flyBooks = new List<Transform>();
        readonly List<Vector2> flyBookPivots = new List<Vector2>();
        readonly List<Transform[]> flyBookCovers = new List<Transform[]>();
        readonly List<Glyph> glyphs = new List<Glyph>();
        int ascTabWeapon = -1;
        /// <summary>
        /// Six-entry arrays, int and float respectively, both zero-filled at start.
        /// </summary>
        readonly int[] attrPend = new int[6];
        readonly float[] attrPop = new float[6];
        readonly List<Vector3> auriSvcAnvils = new List<Vector3>();
        readonly List<Vector3> auriSvcTables = new List<Vector3>();
        readonly List<Vector3> auriSvcTableStand = new List<Vector3>();
        readonly List<Material> auriScroll = new List<Material>();
        readonly List<Vector3> auriLights = new List<Vector3>();
        readonly List<Vector3> auriMagicCircles = new List<Vector3>();
        readonly List<Color> auriLightCols = new List<Color>();
        readonly List<AuriInscr> auriInscrList = new List<AuriInscr>();
        readonly List<Rect> auriLots = new List<Rect>();
        readonly List<Vector4> auriStones = new List<Vector4>();
        /// <summary>
        /// Each long key owns its own List of ints. A key that is absent has no list, so one must
        /// be created and stored before indices can be added under it.
        /// </summary>
        readonly Dictionary<long, List<int>> auriStoneGrid = new Dictionary<long, List<int>>();
        int auriStoneLast = -1;
        readonly List<int> bossSpawnIdx = new List<int>();
        int bossIdxCount = -1;
        readonly float[] buffCd = new float[4];
        readonly Dictionary<int, float> classReadyAt = new Dictionary<int, float>();
        int keyQueued = -1;
        int perfKey = -1;
        int castSlot = -1;
        string castName = "";
        Color castCol = Color.white;
        float castDoneAt = -9f;
        readonly HashSet<string> famQuiet = new HashSet<string>();
        /// <summary>
        /// Two-slot arrays whose entries start null; a shrine spot or glow must be assigned before
        /// use.
        /// </summary>
        readonly CityShrineSpot[] citySpots = new CityShrineSpot[2];
        readonly FountainShrineGlow[] cityGlows = new FountainShrineGlow[2];
        float temperature = 21f;
        float tempShown = 21f;
        float collHeight = 800f;
        int collLooksGender = -99;
        float collLooksAt = -999f;
        readonly List<Fighter> gladiators = new List<Fighter>();
        int betTeam = -1;
        float coloEndTimer = -1f;
        readonly List<CommEntry> commList = new List<CommEntry>();
        int commListPages = 1;
        float commListAskedAt = -99f;
        float commSearchEditAt = -99f;
        string commSearch = "";
        string commSearchSent = "";
        string commNewName = "";
        string commNewDesc = "";
        int commNewColor = 5;
        int commNewEmblem = 8;
        readonly List<CommTopicRow> commTopics = new List<CommTopicRow>();
        int commTopicPages = 1;
        int commPostPages = 1;
        string commTopicTitle = "";
        string commTopicAuthor = "";
        readonly List<CommPostRow> commPosts = new List<CommPostRow>();
        string commReplyText = "";
        string commTopicNewTitle = "";
        string commTopicNewText = "";
        string commChatText = "";
        /// <summary>
        /// Each int key maps to its own list of string pairs. Lines under one key never appear
        /// under another, and a new key needs its list created first.
        /// </summary>
        readonly Dictionary<int, List<KeyValuePair<string, string>>> commChatLog = new Dictionary<int, List<KeyValuePair<string, string>>>();
        int commChatSeen = -1;
        string commMsg = "";
        readonly Dictionary<uint, PetFollower> remotePets = new Dictionary<uint, PetFollower>();
        readonly Dictionary<uint, int> remotePetKey = new Dictionary<uint, int>();
        int compPreviewKey = int.MinValue;
        int flyPrevWing = -1;
        readonly Dictionary<string, CorruptPoint> cpById = new Dictionary<string, CorruptPoint>();
        readonly List<Fighter> cpMobs = new List<Fighter>();
        int corruptTier = 1;
        readonly List<Zone> corruptBiomes = new List<Zone>();
        readonly HashSet<uint> corruptMembers = new HashSet<uint>();
        readonly List<uint> corruptInviteIds = new List<uint>();
        readonly List<CPack> corruptPacks = new List<CPack>();
        readonly Dictionary<Fighter, CPack> corruptMobPack = new Dictionary<Fighter, CPack>();
        readonly HashSet<Fighter> corruptElites = new HashSet<Fighter>();
        readonly List<Vector3> corruptNear = new List<Vector3>();
        readonly List<CorruptAltar> corruptAltars = new List<CorruptAltar>();
        int corruptSelTier = 1;
        readonly List<CAffix> corruptAffixes = new List<CAffix>();
        readonly float[] corruptAffixT = new float[6];
        float corruptBossTakenBase = 1f;
        readonly List<Fighter> corruptCrystals = new List<Fighter>();
        readonly List<Fighter> corruptAdds = new List<Fighter>();
        readonly HashSet<Fighter> corruptSilent = new HashSet<Fighter>();
        readonly HashSet<Fighter> corruptNoGrow = new HashSet<Fighter>();
        readonly List<KeyValuePair<float, Vector3>> corruptPendingAdds = new List<KeyValuePair<float, Vector3>>();
        readonly HashSet<uint> corruptCrystalNet = new HashSet<uint>();
        readonly HashSet<uint> corruptDecorated = new HashSet<uint>();
        readonly List<CHazard> corruptHazards = new List<CHazard>();
        float corruptIntroUi = -99f;
        string corruptIntroName = "";
        string corruptIntroSub = "";
        readonly List<Vector3> corruptTetherPts = new List<Vector3>();
        /// <summary>
        /// Fixed sizes: 28 floats each for the jag and wobble arrays and 110 Vector4 entries for
        /// the stars, all zero at start.
        /// </summary>
        readonly float[] riftJag = new float[28];
        readonly float[] riftWob = new float[28];
        readonly Vector4[] riftStars = new Vector4[110];
        /// <summary>
        /// These two lists are typed separately. RemoveAt on one shifts later indices in that list
        /// only, so pairing them by index holds only while both are edited in step.
        /// </summary>
        readonly List<Vector4> riftSparks = new List<Vector4>();
        readonly List<float> riftSparkLife = new List<float>();
        readonly List<COrb> corruptOrbs = new List<COrb>();
        readonly List<Fighter> orbTargets = new List<Fighter>();
        readonly List<CRoom> corruptRooms = new List<CRoom>();
        float corruptMechT = 10f;
        int corruptMechLast = -1;
        int rnOpenFirst = 1;
        int rnLitPlayed = 50;
        float rnOpenAt = -99f;
        float rnSelAt = -99f;
        float rnDenyAt = -99f;
        float rnShakeAt = -99f;
        float rnShakeDur = 0.3f;
        float rnChargeAt = -1f;
        float rnDenyMsgUntil = -99f;
        float rnBandF = -1f;
        /// <summary>
        /// Three hover floats and three bools, one per slot from 0 to 2, starting at 0 and false.
        /// </summary>
        readonly float[] rnBtnHov = new float[3];
        readonly bool[] rnBtnWasHov = new bool[3];
        readonly float[] rnTearJag = new float[14];
        int rnUnlKey = -1;
        int rnRecKey = -1;
        int rnShardKey = -1;
        int rnTipKey = -1;
        int rnStKey = -1;
        string corruptOpenName = "";
        readonly List<CRankRow> corruptTop = new List<CRankRow>();
        int corruptTopSeason = 1;
        float corruptTopReqAt = -999f;
        float corruptRankTestAt = -999f;
        readonly ResultsScreen corruptEnd = new ResultsScreen();
        readonly Dictionary<uint, float> corruptDmg = new Dictionary<uint, float>();
        readonly List<Item> corruptLoot = new List<Item>();
        float corruptEndBuilt = -9f;
        int craftStation = -1;
        float camDist0 = -1f;
        readonly List<CjNeed> cjNeeds = new List<CjNeed>();
        int enhanceMat = 12;
        int enhanceRightIdx = -1;
        float anvilTapAt = -99f;
        readonly List<SmithBook.Vox> enhCells = new List<SmithBook.Vox>();
        readonly List<int> enhState = new List<int>();
        readonly List<int> enhIdx = new List<int>();
        readonly Dictionary<uint, RemoteBoat> remoteBoats = new Dictionary<uint, RemoteBoat>();
        /// <summary>
        /// The value tuple's elements are named ship, seat and time, so code can read them by those
        /// names instead of Item1 to Item3. Like any ValueTuple, an update needs the whole tuple
        /// written back.
        /// </summary>
        readonly Dictionary<uint, (uint ship, int seat, float time)> seatClaims = new Dictionary<uint, (uint ship, int seat, float time)>();
        int dbgEqRarity = 4;
        int dbgEqLevel = 50;
        int dbgEqMastery = 30;
        string dbgEqSet = "mythic_blood";
        int dbgEqModel = -1;
        int debugTab = -1;
        string debugSearch = "";
        readonly List<DbgAct> debugActs = new List<DbgAct>();
        float heatWaveWait = 60f;
        float air = 1f;
        readonly List<Transform> godRays = new List<Transform>();
        readonly List<Material> godMats = new List<Material>();
        readonly Dictionary<long, BedChunk> beds = new Dictionary<long, BedChunk>();
        readonly List<long> bedQueue = new List<long>();
        readonly HashSet<long> lootedBed = new HashSet<long>();
        readonly Dictionary<long, float> coastCache = new Dictionary<long, float>();
        readonly List<UnderFish> under = new List<UnderFish>();
        readonly List<Fighter> abyss = new List<Fighter>();
        int dungeonIndex = -1;
        float dungeonFloorY = -260f;
        readonly List<Fighter> dungeonMonsters = new List<Fighter>();
        readonly List<Interactable> dungeonInteract = new List<Interactable>();
        int rGridN = 828;
        int rSlotN = 92;
        int rPathN = 14;
        int dGridN = 372;
        readonly Dictionary<int, int> diffChosen = new Dictionary<int, int>();
        readonly Dictionary<int, KeyValuePair<uint, int>> diffFromLeader = new Dictionary<int, KeyValuePair<uint, int>>();
        int diffAskKey = -1;
        readonly HashSet<uint> heroDecorated = new HashSet<uint>();
        readonly List<BossSummon> summons = new List<BossSummon>();
        readonly List<SunkModel> sunkModels = new List<SunkModel>();
        readonly List<PendingRoom> dPending = new List<PendingRoom>();
        readonly List<Vector3> dPendNear = new List<Vector3>();
        readonly List<ElfFruit> egFruits = new List<ElfFruit>();
        /// <summary>
        /// Capacity 64 is preallocated, so adding up to 64 ints does not reallocate the backing
        /// array. A 65th Add doubles capacity to 128.
        /// </summary>
        readonly List<int> egNearFruit = new List<int>(64);
        readonly List<int> egNearSentry = new List<int>(64);
        readonly List<GameObject> egCellGo = new List<GameObject>();
        readonly List<Vector3> egCellCenter = new List<Vector3>();
        readonly List<Mesh> egCellMesh = new List<Mesh>();
        readonly List<Color[]> egCellBase = new List<Color[]>();
        /// <summary>
        /// Preallocating 4096 Color slots avoids backing-array growth until the count passes 4096.
        /// </summary>
        readonly List<Color> egColBuf = new List<Color>(4096);
        /// <summary>
        /// Fixed four-entry arrays for the lights and their companions, plus six-entry best arrays;
        /// the Light slots start null.
        /// </summary>
        readonly Light[] egLights = new Light[4];
        readonly int[] egLightSrc = new int[4];
        readonly float[] egLightCur = new float[4];
        readonly int[] egBest = new int[6];
        readonly float[] egBestD = new float[6];
        float egK = -1f;
        int wheelHover = -1;
        int wheelDragId = -1;
        int wheelDragFrom = -1;
        int wheelPress = -1;
        readonly List<int> legendSel = new List<int>();
        int exploreRealm = -1;
        readonly List<int> veinMapTmp = new List<int>();
        readonly List<int> lumberMapTmp = new List<int>();
        int pendingRealm = -1;
        readonly List<SoldierSlot> soldierSlots = new List<SoldierSlot>();
        readonly List<Vector3> cathFountains = new List<Vector3>();
        readonly List<Vector4> cathBeams = new List<Vector4>();
        float pitch3D = 13f;
        float actionPitch = 12f;
        float actionDist = 6.5f;
        float streamR = 205f;
        readonly List<Renderer> cineOff = new List<Renderer>();
        float cursorHintT = -10f;
        readonly List<int> nearSpots = new List<int>();
        readonly HashSet<int> liveSpots = new HashSet<int>();
        readonly List<int> liveTmp = new List<int>();
        string duelSong = "OutOfBreath";
        public readonly List<WorldMode.TavernInfo> taverns = new List<WorldMode.TavernInfo>();
        readonly List<KeyValuePair<Vector3, Vector3>> tavernSpots = new List<KeyValuePair<Vector3, Vector3>>();

        readonly List<float> tavernYaw = new List<float>();
        readonly List<Transform> serpentSegs = new List<Transform>();
        readonly Dictionary<int, Material> skyMats = new Dictionary<int, Material>();
        readonly List<SpriteRenderer> planetSprites = new List<SpriteRenderer>();
        float skyFadeLast = -1f;
        readonly List<Comet> comets = new List<Comet>();
        float cometTimer = 8f;
        int skyLod = -1;
        readonly List<Renderer> skyLodOff = new List<Renderer>();
        readonly List<Renderer> skyShadowOff = new List<Renderer>();
        readonly HashSet<GameObject> skyPeopleHid = new HashSet<GameObject>();
        float domeFxT = -9f, domeMsgT = -99f;
        public readonly List<ChatLine> chat = new List<ChatLine>();
        string chatText = "", loreHeader = "PRÓLOGO";
        int emote = -1;
        public readonly List<Buff> buffs = new List<Buff>();
        float chatClosedAt = -9f;
        readonly Dictionary<uint, RemoteStatus> remoteStatus = new Dictionary<uint, RemoteStatus>();
        int starterPick = -1;
        readonly List<Transform> starterHidden = new List<Transform>();
        int starterSel = -1;
        string starterDemoLabel = ""; float starterDemoLabelT = -9f;
        readonly List<Renderer> stageTint = new List<Renderer>();
        float stageYaw = 180f;
        float stageDragAt = -9f;
        int supremeProxyId = -1;
        string talkTopic = "";
        string talkTopicText = "";
        readonly List<uint> talkMembers = new List<uint>();
        string talkInTopic = "";
        readonly List<KeyValuePair<string, string>> talkLog = new List<KeyValuePair<string, string>>();
        string talkMsgText = "";
        readonly Dictionary<uint, RemoteTalk> remoteTalks = new Dictionary<uint, RemoteTalk>();
        readonly List<FoodSpot> foods = new List<FoodSpot>();
        readonly Dictionary<string, TerrBannerVis> terrBanners = new Dictionary<string, TerrBannerVis>();
        readonly Dictionary<int, TerrCoreVis> terrCores = new Dictionary<int, TerrCoreVis>();
        readonly HashSet<Fighter> terrBannerFighters = new HashSet<Fighter>();
        readonly Dictionary<string, float> terrShownPts = new Dictionary<string, float>();
        readonly List<string> terrDrop = new List<string>();
        int terrPlantId = -1;
        readonly Dictionary<int, TerrNpcSite> terrSites = new Dictionary<int, TerrNpcSite>();
        int terrUiId = -1;
        readonly List<GameObject> terrShrineGos = new List<GameObject>();
        int bannerGhostState = -1;
        readonly List<CraftToastItem> craftToasts = new List<CraftToastItem>();
        readonly List<TrainStation> trainStations = new List<TrainStation>();
        readonly List<TrainLeg> trainLegs = new List<TrainLeg>();
        readonly List<TrainPortal> trainPortals = new List<TrainPortal>();
        int aboardTrain = -1;
        int aboardCar = -1;
        /// <summary>
        /// The rib lists reserve 456 slots for vertices, UVs and colors and 1356 for triangle
        /// indices. Filling them up to those counts each time does not reallocate.
        /// </summary>
        readonly List<Vector3> trRibV = new List<Vector3>(456);
        readonly List<Vector2> trRibUV = new List<Vector2>(456);
        readonly List<Color> trRibC = new List<Color>(456);
        readonly List<int> trRibTri = new List<int>(1356);
        /// <summary>
        /// Four scratch arrays of 113 entries each, fixed for the component's life.
        /// </summary>
        readonly Vector3[] trRibTmpP = new Vector3[113];
        readonly float[] trRibTmpAge = new float[113];
        readonly float[] trRibTmpPh = new float[113];
        readonly int[] trRibTmpSeg = new int[113];
        float trNightK = -1f;
        readonly List<Color> trNightCol = new List<Color>();
        readonly List<Traveler> travelers = new List<Traveler>();
        float travTimer = 10f;
        int treeGuideDir = 1;
        int treeGuideLang = -1;
        float treeGuideCardH = 344f;
        float treeGuidePointsW = 600f;
        Color treeGuideWCol = Color.white;
        readonly Dictionary<uint, CrestAnim> crestAnims = new Dictionary<uint, CrestAnim>();
        float weaponUpT = -10f;
        int weaponUpW = -1;
        readonly List<UnlockCard> unlockQueue = new List<UnlockCard>();
        /// <summary>
        /// Seven-entry arrays; warFlags holds null Transforms and warFlagOwner and warProg hold
        /// zeros until written.
        /// </summary>
        readonly Vector3[] warPos = new Vector3[7];
        readonly Transform[] warFlags = new Transform[7];
        readonly int[] warFlagOwner = new int[7];
        readonly float[] warProg = new float[7];
        int warNear = -1;
        readonly HashSet<int> wardSeen = new HashSet<int>();
        readonly HashSet<string> wardKeys = new HashSet<string>();
        int wardPick = -1;
        int wardGrade = -1;
        /// <summary>
        /// The tuple elements are named key and item, so entries read as wardList[i].key and
        /// wardList[i].item.
        /// </summary>
        readonly List<(string key, Item item)> wardList = new List<(string key, Item item)>();
        readonly List<Ripple> ripples = new List<Ripple>();
        float lastSplashSoundT = -10f;
        readonly Dictionary<Fighter, float> wetNext = new Dictionary<Fighter, float>();
        readonly Dictionary<Fighter, Vector3> wetLast = new Dictionary<Fighter, Vector3>();
        readonly HashSet<Fighter> wetIn = new HashSet<Fighter>();
        /// <summary>
        /// Unity does not remove destroyed Transforms from a Dictionary. A key stays until removed,
        /// and Unity's overloaded == then reports it as null.
        /// </summary>
        readonly Dictionary<Transform, WakeTrail> wakes = new Dictionary<Transform, WakeTrail>();
        readonly List<WindStreak> windStreaks = new List<WindStreak>();
        readonly Dictionary<Transform, List<Transform>> sailStrips = new Dictionary<Transform, List<Transform>>();
        readonly Dictionary<int, Waterfall> falls = new Dictionary<int, Waterfall>();
        readonly HashSet<int> fallBroken = new HashSet<int>();
        int wshopDay = -1;
        bool wshopMine = true;
        readonly Dictionary<long, Item> wshopStock = new Dictionary<long, Item>();
        readonly List<WeaponVendor> weaponVendors = new List<WeaponVendor>();
        readonly Dictionary<long, WindRune> runeTiles = new Dictionary<long, WindRune>();
        readonly List<WindRune> runesLive = new List<WindRune>();
        float runeLaunchedT = -99f;
        readonly Vector3[] windBuf = new Vector3[24];
        /// <summary>
        /// Placed 1e9 units out on x and z, so its distance from a point near the origin starts at
        /// about 1.41e9.
        /// </summary>
        UnityEngine.Vector3 farCenter = new UnityEngine.Vector3(1e9f, 0f, 1e9f);
        int farLevel = -1;
        float rollT = -1f, rollDir = 1f;
        int wingsId = -1;
        int wingsPrevBack = -1;
        float flyTopT = -1f;
        readonly Dictionary<Fighter, Vector3> stepLast = new Dictionary<Fighter, Vector3>();
        readonly Dictionary<Fighter, float> stepNext = new Dictionary<Fighter, float>();
        int forgeMat = 13;
        string forgeName = "";
        bool forgeDirty = true;
        int runeElement = 1;
        int runeFuseSel = -1;
        readonly Renderer[] fkOrbs = new Renderer[5];
        int fkOrbMask = -1;
        int fkRegion = -2;
        readonly List<GainPopup> gainPops = new List<GainPopup>();
        readonly Dictionary<Transform, ShipRoofs> shipRoofs = new Dictionary<Transform, ShipRoofs>();
        float parkSun = 1f;
        readonly List<GameObject> parkHidden = new List<GameObject>();
        readonly HashSet<int> preWorldRoots = new HashSet<int>();
        float parkFadeT = -99f;
        readonly List<MeshRenderer> glTiles = new List<MeshRenderer>();
        readonly List<MeshRenderer> glLed = new List<MeshRenderer>();
        /// <summary>
        /// Three separate readonly lists are declared in one statement, each its own instance.
        /// </summary>
        readonly List<Transform> glBeams = new List<Transform>(), glEq = new List<Transform>(), glSpeakers = new List<Transform>();
        readonly List<GlPad> glPads = new List<GlPad>();
        readonly List<GlCannonInfo> glCannons = new List<GlCannonInfo>();
        readonly Dictionary<int, float> glKickAt = new Dictionary<int, float>();
        float glDropUntil = -99f, glBounceAt = -99f;
        float glGoalReset = -1f;
        float gmAnnAt = -99f;
        int gmOnline = -1;
        float gmOnlineAsked = -99f, gmOnlineAt = -99f;
        readonly List<string> gmOnlineList = new List<string>();
        float guideHeight = 600f;
        readonly List<uint> partyIds = new List<uint>();
        readonly Dictionary<uint, string> partyNames = new Dictionary<uint, string>();
        readonly Dictionary<string, int> onlineWho = new Dictionary<string, int>();
        readonly Dictionary<string, string> onlineStatus = new Dictionary<string, string>();
        string friendText = "", guildInviteText = "";
        string gName = "", gTag = "";
        int gColA = 2, gColB = 11;
        string gEmblemData = "";
        string guildMsg = "";
        int guildReqTabN = -1;
        string guildReqTabLabel = "Pedidos";

        /// <summary>
        /// Target-typed new() builds a List&lt;GuildBoardEntry&gt;, the same as writing the full
        /// type.
        /// </summary>
        readonly List<GuildBoardEntry> gbList = new();
        string gbQuery = "";
        string gbMsg = "";
        readonly bool[] gbBuilt = new bool[8];
        readonly int[] gbTries = new int[8];
        readonly List<Transform> guildBoardSpots = new();
        readonly Dictionary<string, GuildBadge> guildBadges = new Dictionary<string, GuildBadge>();
        readonly Dictionary<string, GuildEmblemKnown> guildEmblemKnown = new Dictionary<string, GuildEmblemKnown>();
        readonly Dictionary<string, float> guildEmblemAsked = new Dictionary<string, float>();
        int edColor = 1;
        /// <summary>
        /// 24 * 24 = 576 bytes in one flat array. For row and column both from 0 to 23, row * 24 +
        /// column spans 0 to 575, so such an index stays in range.
        /// </summary>
        readonly byte[] edCells = new byte[24 * 24];
        readonly Color32[] edPal = new Color32[16];
        /// <summary>
        /// Each undo entry is an array reference. An entry that must not change with later edits
        /// needs its own copy, because edCells is one readonly array whose contents are edited in
        /// place.
        /// </summary>
        readonly List<byte[]> edUndo = new List<byte[]>();
        bool edDirty = true;
        readonly int[] edCh = new int[3];
        float guildXpFlushT = 20f;
        int gmlN = -1, gmlCap = -1, gmlOn = -1;
        string gmlStr = "";
        int gtLvl = -1, gtXp = -1;
        string gtXpLine = "", gtBonusLine = "";
        readonly string[] gtSkillState = new string[5];
        readonly bool[] gtSkillReady = new bool[5];
        readonly List<LotView> lotViews = new List<LotView>();
        readonly List<Vector3> skyLots = new List<Vector3>();
        int buildCat = 1;
        int ghostKind = -999;
        float toastAt = -99f;
        Color toastCol = Color.white;
        int hudLastLevel = -1;
        float hpShown = -1f;
        float hpChip = -1f;
        float hpLastHurt = -99f;
        float xpShown = -1f;
        int xpLastLevel = -1;
        /// <summary>
        /// Capacity 64 is reserved up front, so the list grows without reallocating until it holds
        /// more than 64 plates.
        /// </summary>
        readonly List<MobPlate> mobPlates = new List<MobPlate>(64);
        float bossChip = 1f;
        readonly List<int> huntTmp = new List<int>();
        readonly Dictionary<int, HuntCache> huntCache = new Dictionary<int, HuntCache>();
        readonly Dictionary<uint, RemoteBubble> remoteBubbles = new Dictionary<uint, RemoteBubble>();
        float typingSentAt = -9f;
        readonly Dictionary<uint, InspectView> inspectCache = new Dictionary<uint, InspectView>();
        readonly Dictionary<uint, float> inspectServed = new Dictionary<uint, float>();
        float inspectLastAsk = -99f;
        float inspectLastServe = -99f;
        readonly List<GameObject> introHidden = new List<GameObject>();
        readonly List<Light> ntLights = new List<Light>();
        readonly List<ParticleSystem> nightFires = new List<ParticleSystem>();
        readonly List<NightPuppet> nightMobs = new List<NightPuppet>();
        readonly List<NightHouse> nightHouses = new List<NightHouse>();
        readonly List<GameObject> lordMarks = new List<GameObject>();
        int invSel = -1;
        int socketTarget = -1;
        readonly Rect[] wslotRects = new Rect[3];
        readonly Rect[] armorRects = new Rect[4];
        int socketFxIdx = -1;
        float socketFxT = -9f;
        Color socketFxC = Color.white;
        readonly List<BagRect> bagRects = new List<BagRect>();
        int swapSlot = -1;
        float bagFullToastT = -99f;
        int recycleConfirm = -1;
        int recycleType = -1;
        int recycleGrade = -1;
        int hoverMat = -1;
        /// <summary>
        /// jobTreePend is assignable and can be swapped for another array, while jobNodePop and
        /// jobBuffCd are readonly. All three hold 16 entries at start.
        /// </summary>
        int[] jobTreePend = new int[16];
        int jobTreeDrag = -1;
        float jobTreeOpenT = -1f;
        readonly float[] jobNodePop = new float[16];
        readonly float[] jobBuffCd = new float[16];
        int jobPick = -1;
        readonly List<GuideTarget> resumeList = new List<GuideTarget>();
        readonly Dictionary<string, GuideTarget> resumeCache = new Dictionary<string, GuideTarget>();
        int resumeFrame = -1;
        int questLogFrame = -9;
        int hiddenFrame = -1;
        readonly List<DgRow> dgRows = new List<DgRow>();
        int karaSlot = -1;
        int karaDiff = 1;
        /// <summary>
        /// laneFlash, laneHeld and kDrumHit are assignable four-entry arrays, starting at 0 and
        /// false.
        /// </summary>
        float[] laneFlash = new float[4];
        bool[] laneHeld = new bool[4];
        string karaPartner = "";
        readonly Dictionary<uint, int> remoteKara = new Dictionary<uint, int>();
        readonly Dictionary<uint, Transform> remoteKaraProp = new Dictionary<uint, Transform>();
        readonly Dictionary<uint, int> remoteKaraCombo = new Dictionary<uint, int>();
        readonly Dictionary<uint, int> remoteKaraScore = new Dictionary<uint, int>();
        readonly Dictionary<uint, int> remoteKaraDiff = new Dictionary<uint, int>();
        int kLiveSong = -1;
        readonly Dictionary<uint, float> kBoardY = new Dictionary<uint, float>();
        readonly Dictionary<uint, float> kBoardBump = new Dictionary<uint, float>();
        readonly Dictionary<uint, int> kBoardRank = new Dictionary<uint, int>();
        readonly List<KSpark> kSparks = new List<KSpark>();
        readonly List<KRing> kRings = new List<KRing>();
        readonly List<KRank> karaTop = new List<KRank>();
        float karaTopReqT = -99f;
        float[] kDrumHit = new float[4];
        float kDrumLastHit = -9f;
        /// <summary>
        /// 512 floats for kSpec and 16 for kBands, both fixed by readonly and zero-filled at start.
        /// </summary>
        readonly float[] kSpec = new float[512];
        readonly float[] kBands = new float[16];
        float kBeatT = -9f;
        readonly List<GroundLoot> groundLoot = new List<GroundLoot>();
        GameObject[] lumberObjs = new GameObject[0];
        GameObject[] lumberStumps = new GameObject[0];
        Interactable[] lumberInter = new Interactable[0];
        readonly HashSet<int> builtLumber = new HashSet<int>();
        readonly List<int> lumberNear = new List<int>();
        readonly List<int> lumberDrop = new List<int>();
        readonly HashSet<int> lumberFalling = new HashSet<int>();
        readonly Dictionary<string, Npc> mqNpcs = new Dictionary<string, Npc>();
        readonly Dictionary<string, (Vector2, Vector2, float)> mqRoad = new Dictionary<string, (Vector2, Vector2, float)>();
        readonly HashSet<string> mqClear = new HashSet<string>();
        readonly List<int> mqSpotTmp = new List<int>();
        float mqHuntAt = -9f;
        string questOpen = "main";
        float mapMpp = 4f;
        float mapTargetMpp = 4f;
        int mapSelected = -1;
        float skyZoom = 1f;
        float skyTargetZoom = 1f;
        float orZoom = 1f;
        float orTargetZoom = 1f;
        /// <summary>
        /// A Stack returns the most recently pushed MapView first. Pop on an empty stack throws
        /// InvalidOperationException, so Count must be checked before popping.
        /// </summary>
        readonly Stack<MapView> mapHistory = new Stack<MapView>();
        readonly HashSet<int> openedChestSet = new HashSet<int>();
        int openedChestCount = -1;
        int shrineAsk = -1;
        int shrineClickIdx = -1;
        float shrineClickT = -9f;
        readonly List<MapTip> mapTips = new List<MapTip>();
        /// <summary>
        /// Starts one million units out on x, far from any point near the origin.
        /// </summary>
        Vector3 mapWarmAt = new Vector3(1e6f, 0f, 0f);
        int terrHere = -1;
        int terrIsleHere = -1;
        int terrBannerLast = -1;
        float terrBannerAt = -99f;
        readonly Dictionary<int, Texture2D> terrMasks = new Dictionary<int, Texture2D>();
        float mementoT = -1f;
        readonly Dictionary<int, string> priceText = new Dictionary<int, string>();
        readonly Dictionary<uint, RemoteCart> remoteCarts = new Dictionary<uint, RemoteCart>();
        string shopViewName = "";
        readonly List<Item> shopViewItems = new List<Item>();
        readonly List<int> shopViewPrices = new List<int>();
        GameObject[] veinObjs = new GameObject[0];
        Interactable[] veinInter = new Interactable[0];
        readonly HashSet<int> builtVeins = new HashSet<int>();
        readonly List<int> veinNear = new List<int>();
        readonly List<int> veinDrop = new List<int>();
        readonly Dictionary<uint, Fighter> ownedMobs = new Dictionary<uint, Fighter>();
        /// <summary>
        /// Each uint key maps to its own HashSet of uints, which records any id at most once no
        /// matter how many times it is added.
        /// </summary>
        readonly Dictionary<uint, HashSet<uint>> mobContrib = new Dictionary<uint, HashSet<uint>>();
        readonly Dictionary<uint, MobPuppet> mobPuppets = new Dictionary<uint, MobPuppet>();
        readonly List<int> claimList = new List<int>();
        readonly List<int> claimNear = new List<int>();
        readonly Dictionary<uint, int> spotOfMob = new Dictionary<uint, int>();
        /// <summary>
        /// The final readonly list of Vector3 positions, allocated once and reused like the others.
        /// </summary>
        readonly List<Vector3> relevantNear = new List<Vector3>();
    }
}
