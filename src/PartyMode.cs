/*
 * Declares the board-game mode's constants and shared state, and builds its 3D board from a seed.
 * BuildBoard drives construction. It reuses the mounted board when seed and theme match. Otherwise
 * it clears the old one and runs path generation, space typing and the terrain, sea, space, decor
 * and lava builders in a fixed order on one seeded System.Random. The pieces it builds are
 * collected as voxel boxes through Add and AddC and meshed in chunks at the end. Only then are the
 * per-space trap and pile arrays sized, so callers must not touch them before the first build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Unity.Services.Multiplayer;

namespace SelvaNex
{
    /// <summary>Festa do Tabuleiro: jogo de tabuleiro 3D pra até 8, com vez,
    /// dado, casas de efeito, itens, loja e minigames.</summary>
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Space type codes. They are stored in each space's type and used to index SpaceColors
        /// when tiles are drawn, so they must stay contiguous from zero.
        /// </summary>
        const byte SpStart = 0, SpBlue = 1, SpRed = 2, SpItem = 3, SpEvent = 4,
                   SpSpike = 5, SpGoal = 6, SpHeal = 7, SpShop = 8, SpChest = 9,
                   SpPortal = 10, SpCurrent = 11;

        public static PartyMode I;
        public Action onExit;
        PSt st;
        bool running, paused;
        Camera cam;
        Transform root;
        /// <summary>
        /// Per-space trap owner, where -1 means no trap. Rebuilt with one entry per space on every
        /// fresh build and reset to -1 on reuse.
        /// </summary>
        int[] trapOwner;
        /// <summary>
        /// Per-space pile count, zeroed both on a fresh build and on a reuse of the same board.
        /// </summary>
        int[] pile;
        Transform boardRoot;
        Transform camPivot;
        Transform[] trapMarks, pileMarks;
        const int PreviewSeed = 777;
        const float TileTop = 0.42f;
        Vector3 boardCenter;
        /// <summary>
        /// Shared by every instance and created once by EnsureMats, so they outlive a single board.
        /// </summary>
        static Material pLit, pGlow;
        /// <summary>
        /// Only non-null during BuildBoard, from allocation until the chunked mesh is built. Add
        /// and AddC called outside that window would hit a null list.
        /// </summary>
        List<WorldGen.Box> boxes;
        /// <summary>
        /// Partner index for each portal space, or -1. Links are always written both ways by
        /// AssignTypes.
        /// </summary>
        int[] portalTwin;
        const int BeaconMax = 10;
        Transform hereMark;
        Transform dieA, dieB, dieG;
        int rollKind, rollV1, rollV2;
        bool overview;
        Vector3 camFocus, camLead;
        int[] bfsDist, bfsQueue;
        IPartyGoal goal;
        int winHeight;
        const int GoalItems = 3;
        const int AskDuel = 10;
        public const string DisplayName = "Festa do Tabuleiro";
        bool hallDriven, hallStarted;
        float hallWaitT, hallHelloT;
        byte[] hallStartData;
        bool hostAnswered;
        int ansA, ansB;
        bool moveBroke;
        const float AfkTime = 25f;
        int selChar;
        int setupWin;
        CharacterLook setupLook;
        int uiPickMode;
        float forkPrevX;
        float mgIntroAt;
        bool showLegend;
        Transform podiumRoot;
        string pbTitle;
        float pbDur;
        /// <summary>
        /// Banner text sizes: normal, big and subtitle.
        /// </summary>
        const int PbSize = 56, PbBigSize = 112, PbSubSize = 24;
        /// <summary>
        /// Item kinds from 12 up are the thirteen PlusKinds (12 through 24), which together with
        /// the twelve basic kinds below give ItemKinds = 25.
        /// </summary>
        const int ItPlus0 = 12, ItBow = 12, ItBomb = 13, ItMeteor = 14, ItSwap = 15,
                  ItHook = 16, ItCage = 17, ItSteal = 18, ItCurse = 19, ItTriple = 20,
                  ItBlink = 21, ItReverse = 22, ItMirror = 23, ItBreath = 24;
        /// <summary>
        /// Counts the item codes from ItBow (12) through ItBreath (24) inclusive: 24 - 12 + 1 = 13.
        /// </summary>
        const int PlusKinds = 13;
        const byte E_Plus = 120;
        const int PsShot = 1, PsReflect = 2, PsHit = 3, PsPull = 4, PsSwap = 5, PsStatus = 6,
                  PsSteal = 7, PsMeteor = 8, PsBoom = 9, PsBomb = 10, PsBlink = 11,
                  PsThird = 12, PsBreath = 13;
        /// <summary>
        /// Status effect codes, indexed from zero; StatusKinds counts them.
        /// </summary>
        const int StFreeze = 0, StCurse = 1, StReverse = 2, StMirror = 3;
        const int StatusKinds = 4;
        int[] plBomb;
        Transform[] plBombT;
        Transform[] plHazT;
        int[] plHazOwner;
        Transform plFxRoot;
        int[] plD, plD2, plQ, plP0, plP1;
        int plVictim, plFrom;
        const int AFly = 0, APawnArc = 1, ARise = 2, ADrag = 3, ADie = 4, AProp = 5;
        Vector3 plCamPos, plCamWant;
        float plCamW;
        float plPrevX;
        Transform aimRoot, aimArrow, aimRing;
        Transform[] aimDots, rangeMarks, areaMarks;
        bool plPrevCam;
        bool[] plRangeSp, plHitSp;
        bool plAreaOn;
        Transform[] aimSeat;
        bool plMarkX;
        string plTipTitle, plTipText;
        Color plTipColor;
        const float CineDur = 2.8f;
        Rect plCardAnchor;
        bool plCardShop;
        float partyFlash;
        const byte E_Map = 33;
        const int MkMark = 1, MkAttack = 2, MkObst = 3, MkToll = 4, MkSweep = 5, MkChest = 6,
                  MkPortal = 7, MkPush = 8, MkMerchant = 9, MkStar = 10, MkWeather = 11,
                  MkStrike = 12;
        const byte MonWolf = 0, MonSpider = 1, MonHarpy = 2, MonWraith = 3, MonBeast = 4,
                   MonSerpent = 5, MonDragon = 6, MonHound = 7;
        const int WtNone = 0, WtWind = 1, WtGold = 2, WtStorm = 3, WtFury = 4, WtSnow = 5;
        Transform sweepT;
        Vector3 sweepA, sweepB;
        int sweepState;
        Transform merchantT;
        Transform starT;
        Transform lighthouseBeam;
        CharacterModel merchantModel;
        Vector3 merchantFrom;
        int mapWeather;
        float mapCamUntil;
        Vector3 mapCamPos;
        int mapForkPick;
        int mapPendingStyle;
        bool mapPendingPortal;
        const byte ObNone = 0, ObGate = 1, ObBridge = 2, ObToll = 3;
        const byte WkWater = 0, WkIce = 1, WkAbyss = 2, WkLava = 3;
        static MapDef[] mapDefs;
        MapDef mapDef;
        int mainCount;
        bool[] spBridge;
        const float Cell = 2f;
        const int GX0 = -36, GX1 = 36, GZ0 = -38, GZ1 = 19;
        static Material mapFallMat, mapFoamMat, mapMistMat, mapSparkMat;
        static Texture2D mapSoftTex;
        static MaterialPropertyBlock mapMpb;
        static Mesh mapDisc;
        /// <summary>
        /// Minigame kind codes from 0 to MgKinds - 1.
        /// </summary>
        const int MgBlocks = 0, MgFloor = 1, MgKing = 2, MgCrystals = 3, MgBomb = 4, MgColors = 5;
        const int MgKinds = 6;
        const float MgSpeed = 6.2f;
        const float BlockFall = 1.15f;
        int mgSeed, mgTick, mgObjSeq;
        float mgClock, mgCountT, mgSpawnT;
        bool mgRound, mgEnded, mgReadyLocal, mgHostInit;
        int mgCountShown;
        Transform mgRoot;
        Transform[] tiles;
        MeshRenderer[] tileR;
        byte[] tileState;
        byte[] tileColor;
        float[] tileT;
        int tileGrid;
        float tileSize, tileStart;
        Vector3 zonePos, zoneVis;
        Transform zoneT;
        float zoneMoveT;
        float bombFuse, bombPassCd, bombGapT;
        bool bombFirst;
        Transform bombT;
        int colorRound;
        float colorStateT;
        bool colorDropped;
        const byte E_MgReady = 57;
        const string MMgReady = "pty.mgrdy";
        float mgRdyClock;
        object mgRdyCmm;
        int seatCount;
        int mySeat;
        int round;
        bool gameOn;
        const int ItDouble = 0, ItGold = 1, ItGlove = 2, ItTrap = 3, ItScroll = 4, ItShield = 5,
                  ItTea = 6, ItMagnet = 7, ItBoots = 8, ItGoal0 = 9;
        const int ItemKinds = 25;
        /// <summary>
        /// One-byte event codes carried in network event messages; values are spread out so
        /// minigame events sit in their own 40-and-up range.
        /// </summary>
        const byte E_Phase = 1, E_Round = 2, E_Turn = 3, E_Ask = 4, E_Roll = 5, E_Step = 6,
                   E_Coins = 7, E_Goal = 8, E_Hp = 10, E_KO = 11, E_ItemGet = 12, E_ItemUse = 13,
                   E_Shield = 14, E_Trap = 15, E_Pile = 16, E_Tele = 17, E_Swap = 18,
                   E_Toast = 20, E_Banner = 21, E_SeatBot = 22, E_Winner = 24, E_Land = 25,
                   E_MgIntro = 40, E_MgGo = 41, E_MgOut = 42, E_MgObj = 43, E_MgTake = 44,
                   E_MgTile = 45, E_MgZone = 46, E_MgBomb = 47, E_MgColor = 48, E_MgDrop = 49,
                   E_MgPush = 50, E_MgSpawn = 51, E_MgRank = 52, E_MgEnd = 53, E_MgBack = 54,
                   E_MgFall = 55;
        /// <summary>
        /// Kind of prompt currently waiting on a player; AskNone means none.
        /// </summary>
        const int AskNone = 0, AskPre = 1, AskFork = 2, AskBuy = 3, AskShop = 4;
        int askKind, askA, askB, askC;
        bool askSent;
        float askShownT;
        int finalStep;
        int finalOrderPacked;

        /// <summary>
        /// Sentinel for an unowned network slot, chosen because no real client id is expected to
        /// reach ulong.MaxValue.
        /// </summary>
        const ulong NoOwner = ulong.MaxValue;
        public const int MaxSeats = 8;
        public const int MaxHp = 5;
        public const int MaxItems = 3;
        const float StepTime = 0.3f;
        const int NetProto = 4;
        const string RoomTag = "PTY1";
        const int MaxNetMsg = 8000;
        const int QuickTotal = 4;
        const float QuickWait = 30f;
        const string PrefChar = "Obsanix.Party.Char";
        const string PrefTotal = "Obsanix.Party.Total";
        const string PrefRounds = "Obsanix.Party.Rounds";
        /// <summary>
        /// Reliable, sequenced and fragmented Netcode delivery, so messages larger than one packet
        /// still arrive whole and in order.
        /// </summary>
        const NetworkDelivery Rel = NetworkDelivery.ReliableFragmentedSequenced;
        /// <summary>
        /// Named-message channel names; host and clients must use the same strings for handlers to
        /// match.
        /// </summary>
        const string MHello = "pty.hello", MDeny = "pty.deny", MLobby = "pty.lobby",
                     MPick = "pty.pick", MStart = "pty.start", MEv = "pty.ev",
                     MSnap = "pty.snap", MIn = "pty.in", MPos = "pty.pos",
                     MAll = "pty.all", MToLobby = "pty.tolobby", MBye = "pty.bye",
                     MMove = "pty.move", MChat = "pty.chat";
        NetRole netRole;
        ISession session;
        NetworkManager nm;
        bool netHandlers, helloSent, netBusy, netLeaving;
        ulong myNetId;
        string netDropMsg;
        float helloT, netPosT, netSnapT, lastJoinT, slotCheckT;
        int roomWin;
        bool roomQuick;
        bool lobbyReady;
        float lobbyOpenT;
        bool inGameNet;
        int joinSeq, myJoinOrder;
        bool quickMode, quickRetry;
        int quickIdx;
        string rejoinIgnore;
        float rejoinUntil, rejoinT;
        bool rejoinBusy;
        bool roomsBusy;
        int cWin;
        PartyRoomSlots.Slot passAsk;
        const byte E_MgExt = 56;
        const int MgExtBase = 100;
        const int FmtFfa = 0, FmtHalves = 1, FmtSolo = 2;
        bool mgExt;
        bool mgExtDone;
        MgResult mgExtResult;
        int mgExtFormat;
        int mgPool;
        int extPacked;
        bool duelExt;

        // ============================================================
        //  TEMAS
        // ============================================================
        public const int ThemeCount = 6;
        int boardTheme;

        float themeFxT;
        float themeFx2T;
        Vector3 mapLighthouse, mapSmoke;

        // ============================================================
        //  CONSTRUÇÃO DO TABULEIRO
        // ============================================================
        void EnsureMats()
        {
            // Runs once per process: the static materials are only created while still null.
            if (pLit != null) return;
            var litShader = Resources.Load<Shader>("RennemexVertexLit");
            var glowShader = Resources.Load<Shader>("RennemexVertexGlow");
            // Falls back to VoxelFactory materials when the custom shaders are not found in
            // Resources, so the board still renders.
            pLit = litShader != null ? new Material(litShader) : new Material(VoxelFactory.Lit(Color.white));
            pGlow = glowShader != null ? new Material(glowShader) : new Material(VoxelFactory.Unlit(Color.white));
        }

        /// <summary>
        /// Records one axis-aligned voxel box in the pending list that BuildBoard meshes later.
        /// </summary>
        void Add(Vector3 min, Vector3 max, Color c, bool glow = false)
        {
            Color32 c32 = c;
            // Alpha is forced to opaque whatever the input color carries, so every board box is
            // drawn solid.
            c32.a = 255;
            boxes.Add(new WorldGen.Box { min = min, max = max, col = c32, glow = glow });
        }

        /// <summary>
        /// Center-and-size form of Add: a box at (0,1,0) of size (2,2,2) becomes min (-1,0,-1) and
        /// max (1,2,1).
        /// </summary>
        void AddC(Vector3 center, Vector3 size, Color c, bool glow = false) =>
            Add(center - size * 0.5f, center + size * 0.5f, c, glow);

        /// <summary>
        /// Uniform float in [a, b), since NextDouble never returns 1.
        /// </summary>
        static float Rf(System.Random r, float a, float b) => Mathf.Lerp(a, b, (float)r.NextDouble());

        static Color Jit(System.Random r, Color c, float a = 0.06f)
        {
            // Scales brightness by a random factor in [1-a, 1+a]; with the default 0.06 a channel
            // of 0.5 lands between 0.47 and 0.53. Alpha is reset to 1.
            float k = 1f + ((float)r.NextDouble() * 2f - 1f) * a;
            return new Color(c.r * k, c.g * k, c.b * k, 1f);
        }

        void ClearBoard()
        {
            // Tears down every board-dependent object and list, and resets the Background snow and
            // weather the map had turned on.
            ClearMapPieces();
            if (Background.I != null) { Background.I.regionSnow = 0f; Background.I.ForceWeather(false, false); }
            if (boardRoot) Destroy(boardRoot.gameObject);
            boardRoot = null; FreeMapMeshes(); forkArrows[0] = forkArrows[1] = null; trapMarks = null; pileMarks = null;
            spaces.Clear(); mapBrs.Clear(); lavaCrusts.Clear();
            // Puts the cached seed out of reach, so the next BuildBoard takes the full rebuild
            // path instead of the reuse shortcut.
            builtBoardSeed = int.MinValue;
        }
        void BuildBoard(int seed)
        {
            // Theme comes from the seed, so every machine with the same seed picks the same map
            // definition; the clamp keeps the index inside the array.
            boardTheme = ThemeFor(seed);
            mapDef = MapDefs()[Mathf.Clamp(boardTheme, 0, ThemeCount - 1)];
            // Revanche com o mesmo seed de rodada reaproveita o tabuleiro que já
            // está montado em vez de destruir e recriar tudo.
            if (builtBoardSeed == seed && builtTheme == boardTheme && boardRoot)
            {
                // Only the mutable per-space state is reset here; geometry, types and portal links
                // stay as they were built.
                for (int i = 0; i < trapOwner.Length; i++)
                {
                    trapOwner[i] = -1;
                    pile[i] = 0;
                    RefreshTrap(i);
                    RefreshPile(i);
                }
                MapResetState();
                goal?.Reset(0);
                return;
            }
            // Full rebuild path: the old board is cleared before any new object is created under
            // root.
            ClearBoard();
            EnsureMats();
            builtBoardSeed = seed;
            builtTheme = boardTheme;
            // Every generator below draws from this one RNG in sequence. Reordering the calls, or
            // adding a draw to any of them, changes the board produced by a given seed.
            var rng = new System.Random(seed);
            boardRoot = new GameObject("Tabuleiro").transform;
            boardRoot.SetParent(root, false);
            mapKeep.Clear();
            Keep(0, 18f, 7f);
            mapFallSpots.Clear();
            mapLighthouse = Vector3.zero; mapSmoke = Vector3.zero;
            // Slot 11 of SpaceNames belongs to SpCurrent and is set before the path and types are
            // generated.
            SpaceNames[11] = CurrentName;
            GenMapPath(rng);
            AssignTypes(rng);
            boxes = new List<WorldGen.Box>(6000);
            BuildMapTerrain(rng);
            BuildMapSea(rng);
            BuildSpaces();
            BuildMapPath(rng);
            BuildMapRibbons();
            for (int i = 0; i < mapDef.falls.Length; i++) BuildMapFall(mapDef.falls[i], i);
            MapReserveSpots();
            BuildMapDecor(rng);
            BuildLavaCrusts(rng);
            // All collected boxes become chunked meshes here; the list is dropped right after,
            // closing the window in which Add works.
            WorldGen.BuildBoxMeshChunked(boardRoot, "TabuleiroMalha", boxes, pLit, pGlow, false, 24f, false);
            boxes = null;
            FlushMapMeshes();
            int n = spaces.Count;
            // Sized from the final space count, which is only known once the path has been
            // generated.
            trapOwner = new int[n]; pile = new int[n];
            for (int i = 0; i < n; i++)
            {
                trapOwner[i] = -1;
            }
            trapMarks = new Transform[n]; pileMarks = new Transform[n];
            BuildForkArrows();
            // Map pieces get their own RNG derived from the seed, so their draws do not shift the
            // main sequence above.
            BuildMapPieces(new System.Random(seed ^ 0x5BD1E995));
            goal?.OnBoardBuilt(boardRoot);
            // Atmosphere is only applied while the mode is running, so a board built ahead of time
            // leaves the scene lighting alone.
            if (running) ApplyAtmosphere();
        }

        void AssignTypes(System.Random r)
        {
            int n = spaces.Count;
            // Tipo de cada casa: bifurcação e junção de ramo ficam azuis. Loja,
            // baú e corrente saem da lista do tema por cima disso.
            spaces[0].type = SpStart;
            var hasBranch = new bool[n];
            // Marks every space that is the join point of a branch, so it is kept blue along with
            // fork spaces.
            for (int b = 0; b < mapBrs.Count; b++) hasBranch[mapBrs[b].join] = true;
            // Last index given a red or spike type. Starting at -9 lets the first hazard pass the
            // spacing check.
            int lastHazard = -9;
            for (int i = 1; i < n; i++)
            {
                var s = spaces[i];
                if (s.next1 >= 0 || hasBranch[i])
                {
                    s.type = SpBlue;
                    continue;
                }
                // One roll in 0..99 per non-blue space, mapped through cumulative thresholds. On
                // the main path: blue 42%, red 15%, item 11%, event 10%, spike 6%, goal 8%, heal
                // 8%.
                int v = r.Next(100);
                byte pick;
                // Spaces on a branch with an obstacle favour items and goals and never roll
                // spikes; plain branches allow a small 5% spike band.
                if (s.fork >= 0 && mapDef.br[Mathf.Clamp(s.fork, 0, mapDef.br.Length - 1)].obst != ObNone)
                    pick = v < 22 ? SpItem
                         : v < 36 ? SpGoal
                         : v < 46 ? SpEvent
                         : v < 54 ? SpHeal
                         : v < 64 ? SpRed
                         : SpBlue;
                else if (s.fork >= 0)
                    pick = v < 20 ? SpItem
                         : v < 30 ? SpGoal
                         : v < 38 ? SpHeal
                         : v < 48 ? SpEvent
                         : v < 58 ? SpRed
                         : v < 63 ? SpSpike
                         : SpBlue;
                else
                    pick = v < 42 ? SpBlue
                         : v < 57 ? SpRed
                         : v < 68 ? SpItem
                         : v < 78 ? SpEvent
                         : v < 84 ? SpSpike
                         : v < 92 ? SpGoal
                         : SpHeal;
                // Keeps hazards off the first two spaces, and on the main path stops two hazards
                // from sitting side by side. With a hazard at 5, a red rolled at 6 becomes blue
                // and one at 7 stays red. Branch spaces skip the spacing check but still update
                // lastHazard.
                if ((pick == SpRed || pick == SpSpike) && (i <= 2 || (s.fork < 0 && i - lastHazard < 2))) pick = SpBlue;
                if (pick == SpRed || pick == SpSpike) lastHazard = i;
                s.type = pick;
            }
            // O front tem de ser o mesmo em toda máquina e depois de a forma do
            // percurso estar pronta, senão cada um forja um tabuleiro.
            var taken = new bool[n];
            // Places a special type on the nearest plain, untaken space to a theme point and
            // reserves it. Points with no free space are dropped silently.
            void Put(Vector2 at, byte t)
            {
                int ix = NearestPlainSpace(at, taken);
                if (ix < 0) return;
                spaces[ix].type = t;
                taken[ix] = true;
            }
            // The start space is reserved so no special type replaces it.
            taken[0] = true;
            // Shops claim spaces first, then chests, then currents. When two points compete for
            // the same space, the earlier list wins and the later point falls to the next nearest.
            foreach (var p in mapDef.shops) Put(p, SpShop);
            foreach (var p in mapDef.chests) Put(p, SpChest);
            foreach (var p in mapDef.currents) Put(p, SpCurrent);
            // Portal aos pares porque o efeito é ligar os dois: um isolado só não faz nada.
            portalTwin = new int[n];
            for (int i = 0; i < n; i++) portalTwin[i] = -1;
            // Portal points are consumed two at a time; a trailing odd point is ignored.
            for (int p = 0; p + 1 < mapDef.portals.Length; p += 2)
            {
                // Usa o par já sorteado, não quem cair perto: ponto caindo em cima
                // do outro deixava os dois se apontando de volta e a rodada se
                // repetia forever no mesmo quinhão.
                int a = NearestPlainSpace(mapDef.portals[p], taken);
                if (a < 0) continue;
                taken[a] = true;
                int b = NearestPlainSpace(mapDef.portals[p + 1], taken);
                // If the second portal cannot be placed, the first is released. Its type was not
                // yet changed, so the space keeps its rolled type.
                if (b < 0) { taken[a] = false; continue; }
                taken[b] = true;
                spaces[a].type = SpPortal; spaces[b].type = SpPortal;
                portalTwin[a] = b; portalTwin[b] = a;
            }
        }

        UnityEngine.Vector3 SpotPos(int space, int seat)
        {
            // An out-of-range space index yields the world origin instead of throwing.
            if (space < 0 || space >= spaces.Count) return new UnityEngine.Vector3(0, 0, 0);
            // Seats sit π/4 apart, so eight seats fill a full circle, offset by 0.4 rad. Seat 2
            // sits at 1.97 rad.
            float ang = seat * 0.7853982f + 0.4f;
            // The larger start tile (3.2 wide) spreads pawns on a 1.15 ring; with one seat the
            // lone pawn is centred, otherwise the ring is 0.52.
            float rr = space == 0 ? 1.15f : seatCount <= 1 ? 0f : 0.52f;
            return spaces[space].pos + new Vector3(
                UnityEngine.Mathf.Cos(ang) * rr, TileTop, UnityEngine.Mathf.Sin(ang) * rr);
        }

        bool GoalReserved(float x, float z, float r) =>
            goal != null && goal.Reserved(new Vector3(x, 0, z), r);

        /// <summary>
        /// Tests in the XZ plane whether a point lies within r of any space centre or of any link
        /// segment to its next0 or next1 space. Height is ignored.
        /// </summary>
        bool NearPath(Vector3 p, float r)
        {
            float rr = r * r;
            for (int i = 0; i < spaces.Count; i++)
            {
                var sp = spaces[i].pos;
                float a = p.x-sp.x, b = p.z-sp.z;
                if (a*a + b*b < rr) return true;
                for (int ch = 0; ch < 2; ch++)
                {
                    int next = ch == 0 ? spaces[i].next0 : spaces[i].next1;
                    if (next < 0) continue;
                    var ep = spaces[next].pos;
                    var d = new Vector2(ep.x-sp.x, ep.z-sp.z);
                    float len2 = d.sqrMagnitude;
                    // Skips links whose two ends coincide, which would make the projection divide
                    // by nearly zero.
                    if (len2 < 0.001f) continue;
                    // Projects the point onto the link and clamps to the segment. For a link from
                    // (0,0) to (4,0) and point (2,1), u = 0.5 and the distance is 1.
                    float u = Mathf.Clamp01(((p.x-sp.x)*d.x + (p.z-sp.z)*d.y) / len2);
                    float dx = sp.x + d.x*u - p.x, dz = sp.z + d.y*u - p.z;
                    if (dx*dx + dz*dz < rr) return true;
                }
            }
            return false;
        }
        void BuildSpaces()
        {
            // Themes 3, 5 and 2 have their own deck, edge and brass palettes; every other theme
            // uses the last default.
            Color deck = boardTheme == 3 ? Hex("8a78a8")
                       : boardTheme == 5 ? Hex("9a8a82")
                       : boardTheme == 2 ? Hex("e8f2fa")
                       : Hex("e8e2d4");
            Color edge = boardTheme == 3 ? Hex("6a5888")
                       : boardTheme == 5 ? Hex("6a5a56")
                       : boardTheme == 2 ? Hex("c4d8e8")
                       : Hex("cfc6b2");
            Color brass = boardTheme == 3 ? Hex("b07aff")
                        : boardTheme == 5 ? Hex("ff9a3a")
                        : boardTheme == 2 ? Hex("bfe8ff")
                        : Hex("d8b45a");
            for (int i = 0; i < spaces.Count; i++)
            {
                var s = spaces[i]; var p = s.pos;
                Color tile = SpaceColors[s.type];
                // Start tile is drawn larger, matching the wider seat ring SpotPos uses for space
                // 0.
                float sz = s.type == SpStart ? 3.2f : 1.9f;
                Color inner = Color.Lerp(tile, Hex("2a2433"), 0.55f);
                // Colunazinha marcada na face de baixo: sem isso fica a placa voxel toda liza
                AddC(p + new Vector3(0, 0.06f, 0), new Vector3(sz + 0.44f, 0.12f, sz + 0.44f), edge);
                AddC(p + new Vector3(0, 0.15f, 0), new Vector3(sz + 0.2f, StepTime, sz + 0.2f), deck);
                AddC(p + new Vector3(0, 0.33f, 0), new Vector3(sz, 0.08f, sz), inner);
                AddC(p + new Vector3(0, 0.38f, 0), new Vector3(sz - 0.24f, 0.06f, sz - 0.24f), tile);
                // Friso com leve brilho: desenha a casa e dá presença no chão escuro
                Color mq = Color.Lerp(tile, Color.white, 0.55f); float hh = (sz - 0.12f) * 0.5f;
                AddC(p + new Vector3(0, 0.385f, hh), new Vector3(sz - 0.4f, 0.03f, 0.06f), mq, true);
                AddC(p + new Vector3(0, 0.385f, -hh), new Vector3(sz - 0.4f, 0.03f, 0.06f), mq, true);
                AddC(p + new Vector3(hh, 0.385f, 0), new Vector3(0.06f, 0.03f, sz - 0.4f), mq, true);
                AddC(p + new Vector3(-hh, 0.385f, 0), new Vector3(0.06f, 0.03f, sz - 0.4f), mq, true);
                // Pés metálicos nas quinas
                float o = (sz + 0.2f) * 0.5f - 0.08f;
                for (int k = 0; k < 4; k++)
                    AddC(p + new Vector3(k < 2 ? -o : o, 0.33f, k % 2 == 0 ? -o : o),
                        new Vector3(0.16f, 0.12f, 0.16f), brass);
                // Picto pixelado por casa: todo mundo fala a mesma língua na roda
                Icon(i, s.type, p + new Vector3(0, TileTop, 0));
            }
        }
    }
}
