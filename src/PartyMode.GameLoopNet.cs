/*
 * Runs the party board mode's lifecycle and its online rooms. Enter shows a preview board in the
 * Setup state. BeginGame seats players and pawns, ClearGame and Exit tear the match down, and
 * Update drives network, keys, pawns, board effects and minigames each frame. For online play the
 * local side can create or join a room through RoomService, take a quick-queue match, move to a
 * free slot when another session claims its slot, or hand the room to a successor when the host
 * leaves the lobby. Shared fields such as netRole, session, mates, st and netBusy gate these
 * calls, and async methods recheck running and st after each await because the player may cancel
 * meanwhile.
 */
#define UNITY_ASSERTIONS
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Unity.Services.Multiplayer;
using Unity.Netcode;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Exceptions;
using Newtonsoft.Json;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Unity.Services.Authentication;
using Unity.Collections;
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        public void Enter(Camera c)
        {
            // Starts in Setup with no hall driving the session. Any MatchManager match is aborted
            // and every keyboard camera mode is switched off, so the free cursor can reach the
            // setup menu.
            cam = c; running = true; paused = false;
            st = PartyMode.PSt.Setup; hallDriven = false; setupLook = null;
            MatchManager.I?.Abort();
            KeyboardBrain.ThirdPerson = false; KeyboardBrain.AutoRun = false; KeyboardBrain.MoveOnly = false; KeyboardBrain.ActionCam = false; KeyboardBrain.CursorFree = false; KeyboardBrain.FreeLook = false;
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null) Storm.I.gameObject.SetActive(false);
            Background.I?.SetWorldMode(true);
            Sfx.PlayMusic(PartyMode.BoardMusic);
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            // Saved choices are clamped on read: character into 0..Looks-1 and total players into
            // 2..8, defaulting to 4.
            selChar = Mathf.Clamp(PlayerPrefs.GetInt(PartyMode.PrefChar, 0), 0, PartyMode.Looks - 1);
            setupTotal = Mathf.Clamp(PlayerPrefs.GetInt(PartyMode.PrefTotal, 4), 2, 8);
            setupRounds = PlayerPrefs.GetInt(PartyMode.PrefRounds, 10);
            // Rounds are only kept when they equal 10, ItSwap or ItTriple; any other saved value
            // falls back to 10.
            if (setupRounds != 10 && setupRounds != PartyMode.ItSwap && setupRounds != PartyMode.ItTriple) setupRounds = 10;
            // Everything the mode builds hangs under this root, so Exit can remove it with a
            // single Destroy.
            root = new GameObject("FestaDoTabuleiro").transform;
            camPivot = VoxelFactory.Pivot(root, Vector3.zero, "CameraFesta");
            goal = CreateGoal();
            BuildDice();
            BuildBoard(PartyMode.PreviewSeed);
            ApplyAtmosphere();
            SetupCamera(true);
        }

        public void Exit()
        {
            // Does nothing unless the mode is running, so a second Exit is a no-op.
            if (!running) return;
            // The network goes down first, with a goodbye to clients when hosting, before
            // coroutines stop and the board is cleared.
            NetShutdown(true);
            StopAllCoroutines();
            Time.timeScale = 1f;
            ClearGame(); ClearBoard();
            if (root != null) Destroy(root.gameObject);
            root = null; camPivot = null; running = false; paused = false;
            ClearPBanner();
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(true);
            if (Storm.I != null) Storm.I.gameObject.SetActive(true);
            Background.I?.SetWorldMode(false);
            var rig = CameraRig.I;
            // Puts the shared CameraRig back to fixed follow values and clears its targets so it
            // no longer follows anything from the board.
            if (rig != null) { rig.follow = null; rig.targets.Clear(); rig.followSharp = false; rig.followSide = 0f; rig.fovBoost = 0f; rig.followHeight = 1f; rig.followPitch = 52f; }
            onExit?.Invoke();
        }

        void ClearGame()
        {
            // Wipes the current match but keeps the board geometry. It ends shared and duel
            // minigame runs, destroys the arena, pawns and podium, resets turn and ask state, and
            // drops queued events and toasts.
            StopAllCoroutines();
            EndShared();
            EndDuelExt();
            DestroyArena();
            // Walks all 8 seats, not just seatCount, so seats left over from a larger earlier game
            // are also cleared.
            for (int i = 0; i < 8; i++) { if (seats[i] != null && seats[i].pawn != null) seats[i].pawn.Destroy(); seats[i] = null; }
            seatCount = 0; gameOn = false; turnSeat = -1; askKind = 0; askSeat = -1; hostAnswered = false;
            evOut.Clear(); toasts.Clear(); HideDice(); HideForkArrows();
            DestroyPodium(); PlusReset(); goal?.Reset(0);
            // Trap owners go back to -1 and piles to 0, each refreshed so the board visuals match
            // the reset values.
            if (trapOwner != null) for (int i = 0; i < trapOwner.Length; i++) { trapOwner[i] = -1; RefreshTrap(i); }
            if (pile != null) for (int i = 0; i < pile.Length; i++) { pile[i] = 0; RefreshPile(i); }
            round = 0; finalStep = 0; overview = false; mgId = -1;
            // Restaura a velocidade do tempo que o pause de uma partida em curso pode ter mudado.
            Time.timeScale = 1f; paused = false;
        }

        void BeginGame(int seed, int rounds, PartyMode.SeatDef[] defs, int count, int[] turnOrder)
        {
            // Seats the match from scratch. defs must hold at least seatCount entries, since count
            // is only clamped to 1..8, not to defs.Length.
            ClearGame();
            seatCount = Mathf.Clamp(count, 1, 8);
            maxRounds = rounds;
            // The board is rebuilt from the given seed, replacing the preview board.
            BuildBoard(seed);
            for (int i = 0; i < seatCount; i++)
            {
                var d = defs[i];
                // Every seat starts with 10 coins, 5 hp and space 0, and takes its color from
                // SeatColors by seat index.
                var ps = new PartyMode.PSeat
                {
                    name = string.IsNullOrEmpty(d.name) ? "?" : d.name,
                    ch = Mathf.Clamp(d.ch, 0, PartyMode.Looks - 1),
                    bot = d.bot, owner = d.owner, color = PartyMode.SeatColors[i],
                    coins = 10, hp = 5, space = 0,
                };
            ps.pawn = new PartyPawn();
                // An explicit look wins. Otherwise bots get BotLook(seed, i) and humans a fresh
                // look for their character.
                ps.look = d.look ?? (d.bot ? BotLook(seed, i) : PartyMode.LookOf(ps.ch).NewLook());
                ps.pawn.Build(root, ps.look, ps.color, ps.name);
                ps.pawn.Place(SpotPos(0, i));
                ps.pawn.yaw = 180f;                                // todo mundo começa de frente pro tabuleiro
                seats[i] = ps;
                // The turn slot comes from turnOrder clamped into 0..seatCount-1, or the seat
                // index when turnOrder is null or too short. With count 3 and turnOrder {2,0,1},
                // order becomes {2,0,1}.
                order[i] = turnOrder != null && i < turnOrder.Length ? Mathf.Clamp(turnOrder[i], 0, seatCount - 1) : i;
            }
            // The match starts in Intro with no turn seat yet, and the goal is sized to the seat
            // count.
            gameOn = true; round = 0; turnSeat = -1;
            ClearPBanner();
            goal.Reset(seatCount);
            st = PartyMode.PSt.Intro;
            Sfx.PlayMusic(PartyMode.BoardMusic);
            SetupCamera(true);
        }

        void StartOffline()
        {
            // Saves the three setup choices so the next Enter restores them.
            PlayerPrefs.SetInt(PartyMode.PrefChar, selChar);
            PlayerPrefs.SetInt(PartyMode.PrefTotal, setupTotal);
            PlayerPrefs.SetInt(PartyMode.PrefRounds, setupRounds);
            int n = Mathf.Clamp(setupTotal, 2, 8);
            var defs = new PartyMode.SeatDef[n];
            // The local player always takes seat 0 with owner 0 and their own look.
            defs[0] = new PartyMode.SeatDef { name = BravanixMode.LoadName(), ch = selChar, bot = false, owner = 0UL, look = MyLook() };
            // Bot names cycle through BotNames by seat index, so with more bots than names the
            // names repeat.
            for (int i = 1; i < n; i++)
                defs[i] = new PartyMode.SeatDef { name = "Bot " + PartyMode.BotNames[i % PartyMode.BotNames.Length], ch = rng.Next(PartyMode.Looks), bot = true, owner = PartyMode.NoOwner };
            int[] turn = ShuffledOrder(n);
            mySeat = 0;
            // The seed lies in 1..999999 and feeds BuildBoard and the bots' looks. The local side
            // then runs HostGame as host of the offline match.
            int seed = rng.Next(1, 1000000);
            BeginGame(seed, setupRounds, defs, n, turn);
            StartCoroutine(HostGame());
        }

        /// <summary>
        /// Fisher–Yates shuffle of 0..n-1. For n=3, slot 2 swaps with a random slot in 0..2, then
        /// slot 1 with one in 0..1, so every permutation is reachable.
        /// </summary>
        int[] ShuffledOrder(int n)
        {
            var o = new int[n];
            for (int i = 0; i < n; i++) o[i] = i;
            for (int i = n - 1; i > 0; i--) { int j = rng.Next(i + 1); int t = o[i]; o[i] = o[j]; o[j] = t; }
            return o;
        }

        void BackToSetup()
        {
            // Leaves a finished or abandoned offline match for the Setup screen without leaving
            // the mode, restoring the preview board.
            ClearGame(); BuildBoard(PartyMode.PreviewSeed);
            st = PartyMode.PSt.Setup;
            Sfx.PlayMusic(PartyMode.BoardMusic);
            SetupCamera(true);
        }

        void Update()
        {
            if (!running) return;
            // Network handling runs before keys, pawns and minigame each frame.
            NetUpdate();
            float dt = Time.deltaTime;
            UpdateKeys();
            UpdatePawns(dt);
            UpdateBoardFx(dt);
            UpdateMinigame(dt);
            // Mini-jogo/duelo rodando no MgRunner: só espelha o pause do Esc pra ele.
            if (mgExt || duelExt) { MgRunner.ExternalPause = paused; return; }
            UpdateCamera();
            PlusTick(dt);
            HoldAtmosphere();
        }

        /// <summary>
        /// These are the states where Esc pauses and the Tab and ask keys apply. Setup, Lobby and
        /// Joining are left out.
        /// </summary>
        bool InGameState => st == PartyMode.PSt.Intro || st == PartyMode.PSt.Board || st == PartyMode.PSt.MgIntro
                         || st == PartyMode.PSt.MgCount || st == PartyMode.PSt.MgPlay || st == PartyMode.PSt.MgResults || st == PartyMode.PSt.Final;

        void UpdateKeys()
        {
            // The room list screen has its own key handling and skips everything below.
            if (st == PartyMode.PSt.Online) { UpdateOnlineKeys(); return; }
            if (!InGameState) return;
            if (InputUtil.KeyDown(AVKey.Escape))
            {
                // UI de escolha aberta: Esc só fecha ela.
                if (uiPickMode != 0 ) { uiPickMode = 0; uiPickSlot = -1; return; }
                paused = !paused;
                // Offline pause freezes the game through timeScale 0. ClearGame, Exit and
                // NetLeaveToRooms set it back to 1.
                if (!NetOn) Time.timeScale = paused ? 0f : 1f;   // na festa online o tempo não para
                return;
            }
            if (paused) return;
            // The Tab overview toggle only works on the board or in its intro.
            if (InputUtil.KeyDown(AVKey.Tab) && (st == PartyMode.PSt.Board || st == PartyMode.PSt.Intro)) overview = !overview;
            // Only offline does Space mark the local player ready in a minigame intro.
            if (st == PartyMode.PSt.MgIntro && !NetOn && InputUtil.KeyDown(AVKey.Space)) mgReadyLocal = true;
            UpdateAskKeys();
        }

        void UpdatePawns(float dt)
        {
            if (!gameOn) return;
            // Board rules apply only outside these four minigame states. In them the pawns are
            // just ticked.
            bool inMg = st == PartyMode.PSt.MgIntro || st == PartyMode.PSt.MgCount || st == PartyMode.PSt.MgPlay || st == PartyMode.PSt.MgResults;
            float now = Time.time;
            for (int i = 0; i < seatCount; i++)
            {
                var ps = seats[i]; if (ps == null || ps.pawn == null) continue;
                if (!inMg)
                {
                    ps.pawn.moveSpeed = 0f;   // no tabuleiro ninguém mexe sozinho
                    // A cheer pose falls back to 0 once Time.time passes cheerUntil for that seat.
                    // In Final the poses are kept.
                    if (ps.pawn.pose != 0 && now > cheerUntil[i] && st != PartyMode.PSt.Final) ps.pawn.pose = 0;
                    // Olha pro tabuleiro (yaw 180) quando não está ocupado.
                    if (!ps.pawn.Busy && st != PartyMode.PSt.Final) ps.pawn.yaw = Mathf.MoveTowardsAngle(ps.pawn.yaw, 180f, dt * 240f);
                }
                ps.pawn.Tick(dt);
            }
        }

        void LateUpdate()
        {
            // Lighting is reapplied after the frame's Update calls, unless an external minigame or
            // duel is running.
            if (!running || mgExt || duelExt) return;   // no mini-jogo/duelo quem ilumina manda
            ApplyPartyLight();
        }

        // ============================ rede ============================
        bool NetOn => netRole != PartyMode.NetRole.Off;
        bool NetHost => netRole == PartyMode.NetRole.Host;
        bool NetClient => netRole == PartyMode.NetRole.Client;
        /// <summary>
        /// IsHostSide is also true offline, so host-side game logic runs in solo play.
        /// </summary>
        bool IsHostSide => netRole != PartyMode.NetRole.Client;   // no solo o "anfitrião" é quem manda

        /// <summary>Cria a sala de festa na vaga pedida e vira o anfitrião.</summary>
        async void NetCreateRoom(int slot, string title, string pass, int total, int rounds, bool quick, int win, string ignoreId = null, string note = null)
{
    // Refuses while another network call is in flight, while already online, or while in an Arena
    // room.
    if (netBusy || NetOn) return;
    if (NetSync.Online) { netStatus = "Saia da sala da Arena antes de abrir uma sala da Festa."; return; }
    netBusy = true;
    try
    {
        if (!RoomService.Ready) netStatus = "Conectando aos serviços...";
        await RoomService.EnsureServices();
        nm = RoomService.EnsureManager();
        netStatus = note ?? "Criando sala...";
        hostName = RoomService.Clean(BravanixMode.LoadName(), PartyMode.ItTriple);
        // Slot is clamped to 1..30 and total players to 2..8. Rounds keep ItSwap or ItTriple,
        // otherwise 10.
        roomSlot = Mathf.Clamp(slot, 1, 30);
        roomTitle = RoomService.Clean(string.IsNullOrWhiteSpace(title) ? "Festa de " + hostName : title, 28);
        roomPass = (pass ?? "").Trim();
        roomTotal = Mathf.Clamp(total, 2, 8);
        roomRounds = rounds == PartyMode.ItSwap || rounds == PartyMode.ItTriple ? rounds : 10;
        roomQuick = quick; roomWin = win;
        // The session name packs the room fields, and false marks it as not yet playing, so room
        // lists can tell lobbies apart.
        var s = await RoomService.Create(SessionName(false), roomTotal);
        // o jogador pode ter cancelado no meio do Create()
        if (!running || (st != PartyMode.PSt.Online && st != PartyMode.PSt.Joining))
        {
            // After a cancel the fresh session is left at once and the manager shut down, so
            // nothing is left half open.
            RoomService.Leave(s, true, "[Festa]");
            if (nm != null && nm.IsListening) nm.Shutdown();
            return;
        }
        session = s;
        netRole = PartyMode.NetRole.Host;
        // As host the local id is 0, which is Netcode's ServerClientId. Mates and chat start empty
        // for the new room.
        myNetId = 0UL; mates.Clear(); chat.Clear();
        inGameNet = false; joinSeq = 0; quickMode = false; rejoinSlot = -1; rejoinIgnore = ignoreId;
        NetHook();
        netStatus = note ?? "";
        st = PartyMode.PSt.Lobby;
        lobbyOpenT = Time.unscaledTime; lastJoinT = -99f;
        slotCheckT = 1.5f;       // alguém pode ter pego a vaga na corrida da criação
        Fx.Banner("SALA " + roomSlot, quick ? "fila rápida: começa sozinha em 30 s (bots completam as vagas)" : "você é o anfitrião  •  código " + NetCode, PartyMode.NetBlue, 3f);
        return;
    }
    catch (Exception e)
    {
        // netBusy is still cleared by the finally block after a failure.
        NetFail("Não foi possível criar a sala", e);
        return;
    }
    finally
    {
        netBusy = false;
    }
}

        string SessionName(bool playing)
        {
            // The password flag is sent only as "has a password". Total and rounds go as text,
            // quick mode as "Q" or "N".
            return PartyRoomSlots.Name(RoomTag, roomPass.Length > 0, roomSlot, playing, roomTitle, hostName, roomTotal.ToString(), roomRounds.ToString(), roomQuick ? "Q" : "N");
        }

        async void NetJoin(string sessionId, string code, string pass, string title)
{
    if (netBusy || NetOn) return;
    if (NetSync.Online) { netStatus = "Saia da sala da Arena antes de entrar numa sala da Festa."; return; }
    // The code is trimmed and upper-cased. A join needs either a session id or a code of at least
    // 4 characters.
    code = (code ?? "").Trim().ToUpperInvariant();
    if (string.IsNullOrEmpty(sessionId) && code.Length < 4) { netStatus = "Digite o código da sala."; return; }
    netBusy = true;
    // Joining is set before the awaits, so a cancel that changes st is detected once Join returns.
    st = PartyMode.PSt.Joining;
    roomTitle = string.IsNullOrEmpty(title) ? code : title;
    try
    {
        if (!RoomService.Ready) netStatus = "Conectando aos serviços...";
        await RoomService.EnsureServices();
        nm = RoomService.EnsureManager();
        // During a rejoin the status is left alone, so the relocation message stays visible.
        if (rejoinSlot < 0) netStatus = "Entrando na sala...";
        var s = await RoomService.Join(sessionId, code);
        if (!running || st != PartyMode.PSt.Joining)   // cancelou o "CONECTANDO..." no meio do caminho
        {
            RoomService.Leave(s, false, "[Festa]");
            if (nm != null && nm.IsListening) nm.Shutdown();
            return;
        }
        session = s;
        netRole = PartyMode.NetRole.Client;
        helloSent = false; helloT = 0f;
        joinPass = (pass ?? "").Trim();
        mates.Clear(); lobbyReady = false;
        NetHook();
        if (rejoinSlot < 0) netStatus = "Conectado! Esperando o anfitrião...";
        return;
    }
    catch (Exception e)
    {
        // A failed rejoin only logs and shuts the network down. rejoinSlot is kept, so RejoinTick
        // can try again.
        if (rejoinSlot >= 0) { Debug.LogWarning("[Festa] reencontrar a sala: " + e.Message); NetShutdown(false); return; }
        NetFail("Não foi possível entrar na sala", e);
        // A failed normal join returns to the room list state.
        if (st == PartyMode.PSt.Joining) st = PartyMode.PSt.Online;
        return;
    }
    finally
    {
        netBusy = false;
    }
}
        void NetFail(string what, Exception e)
{
    Debug.LogWarning("[Festa] " + what + ": " + e);
    string msg=e.Message??"";
    // A 200-character message is cut to its first 140 characters followed by "...".
    if(msg.Length>140)msg=msg.Substring(0,140)+"...";
    NetShutdown(false);
    netStatus=what+": "+msg;
    // In quick mode the failure sets quickRetry instead of showing the error.
    if(quickMode) { quickRetry = true; netStatus = "Procurando outra festa..."; }
}

        string NetCode => session?.Code ?? "";
        string SessionId => session?.Id;

        /// <summary>Desliga a rede e sai da sala. No host, manda adeus pros clientes antes.</summary>
        void NetShutdown(bool sayBye, bool migrate = false)
{
    // When the hall drives the session, only local bookkeeping is reset. The session reference is
    // dropped without Leave and the manager is not shut down.
    if (hallDriven)
    {
        NetUnhook();
        netRole = PartyMode.NetRole.Off;
        netDropMsg = null;
        session = null;
        mates.Clear(); netKicks.Clear(); evOut.Clear();
        inGameNet = false;
        return;
    }
    // Already off with no session means there is nothing to close.
    if (netRole == PartyMode.NetRole.Off && session == null) return;
    bool host = NetHost;
    if (host && sayBye && netHandlers && nm != null && nm.IsListening)
    {
        try
        {
            bool mg = migrate;
            // The goodbye carries the migrate flag and a closing text. Send errors are swallowed
            // so shutdown always continues.
            NetSendAll(PartyMode.MBye, RoomService.Build(w =>
            {
                w.Write(mg);
                w.Write("O anfitrião fechou a sala.");
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }
        catch { }
    }
    var s = session;
    // Session and role are cleared and the callbacks unhooked before nm.Shutdown, so
    // NetOnDisconnected sees NetOn false and ignores disconnects caused by our own shutdown.
    session = null;
    NetUnhook();
    netRole = PartyMode.NetRole.Off;
    netDropMsg = null;
    mates.Clear(); netKicks.Clear(); evOut.Clear();
    inGameNet = false;
    try
    {
        if (nm != null && nm.IsListening) nm.Shutdown();
    }
    catch (Exception e)
    {
        Debug.LogWarning("[Festa] rede: " + e.Message);
    }
    // Leave receives whether we hosted, captured before the role was reset.
    if (s != null) RoomService.Leave(s, host, "[Festa]");
}

        /// <summary>Sai da sala/partida online e volta pra lista de salas.
        /// Na fila rápida, ainda entrando, procura outra festa.</summary>
        void NetLeaveToRooms(string msg)
{
    // netLeaving stops a nested call from re-entering while the teardown below runs.
    if (netLeaving) return;
    netLeaving = true;
    try
    {
        // Computed before ClearGame and NetShutdown change state. It is true only in quick mode
        // while still joining a room outside a rejoin.
        bool migrate = quickMode && st == PartyMode.PSt.Joining && rejoinSlot < 0;
        ClearGame();
        // A host leaving from the lobby sends its goodbye with migrate true, so the clients'
        // handler learns the room is being passed on.
        NetShutdown(true, NetHost && st == PartyMode.PSt.Lobby);
        BuildBoard(PartyMode.PreviewSeed);
        paused = false; Time.timeScale = 1f;
        st = PartyMode.PSt.Online;
        netStatus = msg ?? ""; roomsT = -999f;
        rejoinSlot = -1;
        SetupCamera(true); Sfx.PlayMusic(PartyMode.BoardMusic);
        // A quick-mode join that is dropped goes on to search again; any other leave ends quick
        // mode.
        if (migrate) { quickRetry = true; netStatus = "Procurando outra festa..."; }
        else quickMode = false;
        return;
    }
    finally
    {
        netLeaving = false;
    }
}

        async void QuickQueue()
{
    if (netBusy || NetOn) return;
    if (NetSync.Online) { netStatus = "Saia da sala da Arena antes de entrar na fila."; return; }
    quickMode = true; quickList.Clear(); quickIdx = 0;
    netBusy = true;
    netStatus = "Procurando uma festa na fila rápida...";
    List<PartyRoomSlots.Slot> slots = null;
    try
    {
        // Candidates are unlocked rooms not yet playing with a free seat, sorted most players
        // first: players 1, 3 and 2 become 3, 2, 1.
        slots = await PartyRoomSlots.Query(RoomTag);
        foreach (var z in slots) if (!z.locked && !z.playing && z.players < z.max) quickList.Add(z);
        quickList.Sort((A, B) => B.players.CompareTo(A.players));
        // The query result also refreshes the cached room list, which QuickNext uses to find a
        // free slot.
        rooms.Clear(); rooms.AddRange(slots); roomsT = Time.unscaledTime;   // reaproveita o cache da sala
    }
    catch (Exception e) { Debug.LogWarning("[Festa] fila rápida: " + e.Message); }
    finally { netBusy = false; }
    // A failed query only logs, leaving the list empty, so QuickNext goes straight to creating a
    // room.
    if (!running || st != PartyMode.PSt.Online || !quickMode) return;
    QuickNext();
}

        void QuickNext()
{
    // Tries the candidates one at a time. quickIdx advances on each try, and NetFail's quickRetry
    // leads back here after a failed join.
    if (!running || !quickMode || NetOn || netBusy) return;
    if (st != PartyMode.PSt.Online && st != PartyMode.PSt.Joining) { quickMode = false; return; }
    st = PartyMode.PSt.Online;
    if (quickIdx < quickList.Count)
    {
        var z = quickList[quickIdx]; quickIdx++;
        NetJoin(z.id, "", "", z.Field(0));
        netStatus = "Entrando na Sala " + z.slot + "...";
        return;
    }
    quickMode = false;
    // With no candidate left, quick mode ends and a room is opened in the first free slot from 1,
    // for 4 players and 10 rounds in quick mode.
    int slot = PartyRoomSlots.FirstFree(rooms, 1, null, -1);
    if (slot < 0)
    {
        netStatus = "Todas as 30 salas estão ocupadas. Tente de novo daqui a pouco.";
        return;
    }
    NetCreateRoom(slot, "Fila rápida de " + RoomService.Clean(BravanixMode.LoadName(), PartyMode.ItMeteor), "", 4, 10, true, 0);
}

        void CancelQuick()
        {
            quickMode = false; quickRetry = false;
        }

        async void HostCheckSlot()
        {
            // Only a host waiting in its lobby checks whether another session now claims its slot.
            if (!NetHost || st != PartyMode.PSt.Lobby || inGameNet || netBusy) return;
            List<PartyRoomSlots.Slot> slots;
            try { slots = await PartyRoomSlots.Query(RoomTag); }
            catch (Exception e) { Debug.LogWarning("[Festa] conferir sala: " + e.Message); return; }
            if (!NetHost || st != PartyMode.PSt.Lobby || inGameNet || session == null) return;
            // Nothing happens unless ShouldMove reports a conflict and a free slot exists after
            // the current one.
            if (!PartyRoomSlots.ShouldMove(slots, roomSlot, SessionId, rejoinIgnore)) return;
            int to = PartyRoomSlots.FirstFree(slots, roomSlot + 1, SessionId, roomSlot);
            if (to < 0) return;
            string msg = "Sala " + roomSlot + " ocupada, você foi para a Sala " + to;
            int ts = to;
            string me = hostName;
            string ms = msg;
            // Clients learn the new slot, the host's name and the reason, so they can look for the
            // recreated room.
            NetSendAll(PartyMode.MMove, RoomService.Build(w =>
            {
                w.Write(ts);
                w.Write(me ?? "");
                w.Write(ms);
            }), NetworkDelivery.ReliableFragmentedSequenced);
            if (evOut.Count > 0) evOut.Clear();
            // Conditions are checked again after the wait, since the game may have started or the
            // room closed meanwhile.
            await Task.Delay(600);      // dá tempo de a mensagem chegar antes de sair
            if (!NetHost || st != PartyMode.PSt.Lobby || inGameNet || !running) return;
            // Settings are captured before the shutdown, and the room is recreated with them in
            // the new slot.
            string t = roomTitle, p = roomPass; int tt = roomTotal, rr = roomRounds, ww = roomWin;
            bool qq = roomQuick;
            NetShutdown(false);
            // NetCreateRoom gives up after Create unless st is Online or Joining.
            st = PartyMode.PSt.Online;   // NetCreateRoom tolera isso
            NetCreateRoom(to, t, p, tt, rr, qq, ww, null, msg);
            AddToast(msg, PartyMode.TextColors[2]);
        }

        void ClientRelocate(int slot, string newHost, string why, bool iAmHost)
{
    // Title, password, own session id and settings are captured before NetShutdown.
    string t = roomTitle, p = joinPass, myid = SessionId;
    int tt = roomTotal, rr = roomRounds, ww = roomWin;
    bool qq = roomQuick;
    NetShutdown(false);
    mates.Clear();
    if (iAmHost)
    {
        // sou o novo anfitrião: sobe a sala na vaga
        st = PartyMode.PSt.Online;
        // The old session id is passed as ignoreId, so the new host's slot check does not treat
        // the old room as a rival.
        NetCreateRoom(slot, t, p, tt, rr, qq, ww, myid, why);
        return;
    }
    // Other clients look for a room in the same slot whose host name matches, ignoring the old
    // session id, for up to 35 s. RejoinTick does the searching.
    rejoinSlot = slot; rejoinHost = newHost ?? ""; rejoinIgnore = myid;
    rejoinPass = p;
    rejoinUntil = Time.unscaledTime + 35f; rejoinT = 2f; st = PartyMode.PSt.Joining;
    roomTitle = t; netStatus = why;
}

        async void RejoinTick()
{
    // rejoinBusy keeps queries from overlapping, since each tick can start one while the last is
    // still awaiting.
    if (rejoinBusy || netBusy || NetOn || rejoinSlot < 0) return;
    rejoinBusy = true;
    try
    {
        var slots = await PartyRoomSlots.Query(RoomTag);
        if (rejoinSlot < 0 || NetOn || !running) return;
        PartyRoomSlots.Slot pick = null;
        foreach (var z in slots)
            if (z.slot == rejoinSlot && z.id != rejoinIgnore && !z.playing)
                if (rejoinHost.Length == 0 || z.Field(1) == rejoinHost) { pick = z; break; }
        if (pick != null) NetJoin(pick.id, "", rejoinPass, pick.Field(0));
    }
    catch (Exception e)
    {
        Debug.LogWarning("[Festa] reencontrar: " + e.Message);
    }
    finally
    {
        rejoinBusy = false;
    }
}

/// <summary>Quem assume a sala: o cliente que entrou primeiro (eu incluso).</summary>
        ulong Successor()
        {
            // Picks the lowest joinOrder among joined mates with a nonzero id, and the local
            // player only with a positive, strictly lower order. Mates at 3 and 2 with mine at 1
            // gives me; with mine at 0 it gives the mate at 2. NoOwner when no one qualifies.
            ulong best = PartyMode.NoOwner; int bo = int.MaxValue;
            foreach (var m in mates.Values)
                if (m.joined && m.id != 0UL && m.joinOrder < bo) { bo = m.joinOrder; best = m.id; }
            if (myJoinOrder > 0 && myJoinOrder < bo) best = myNetId;
            return best;
        }

        void HostGoneFromLobby(string why)
        {
            // The successor's name becomes the host name the others expect when rejoining the same
            // slot. An unknown successor leaves it empty, so any host is accepted.
            ulong succ = Successor();
            string name;
            if (succ == myNetId) name = RoomService.Clean(BravanixMode.LoadName(), PartyMode.ItTriple);
            else if (mates.TryGetValue(succ, out var pm)) name = pm.name; else name = "";
            ClientRelocate(roomSlot, name, "Trocando de anfitrião... " + why, succ == myNetId);
        }

        void NetHook()
{
    // Falls back to the singleton when no manager is stored. Without any manager no callbacks are
    // added.
    if (nm == null) nm = NetworkManager.Singleton;
    if (nm == null) return;
    nm.OnClientConnectedCallback += NetOnConnected;
    nm.OnClientDisconnectCallback += NetOnDisconnected;
}

void NetUnhook()
{
    if (nm == null) return;
    nm.OnClientConnectedCallback -= NetOnConnected;
    nm.OnClientDisconnectCallback -= NetOnDisconnected;
    // Named handlers are removed only if NetRegister ran, which netHandlers records, and the flag
    // is then cleared.
    if (netHandlers && nm.CustomMessagingManager != null)
        foreach (var m in PartyMode.NetMsgs) nm.CustomMessagingManager.UnregisterNamedMessageHandler(m);
    netHandlers = false;
}

        void NetRegister()
{
    // nm must already be set. Each handler goes through NetSafe, and netHandlers is set so
    // unhooking and the host goodbye know the messages exist.
    var cmm = nm.CustomMessagingManager;
    cmm.RegisterNamedMessageHandler(PartyMode.MHello, (X, r) => NetSafe(OnHello, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MDeny, (X, r) => NetSafe(OnDeny, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MLobby, (X, r) => NetSafe(OnLobby, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MPick, (X, r) => NetSafe(OnPick, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MStart, (X, r) => NetSafe(OnStart, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MEv, (X, r) => NetSafe(OnEv, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MSnap, (X, r) => NetSafe(OnSnap, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MIn, (X, r) => NetSafe(OnIn, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MPos, (X, r) => NetSafe(OnPos, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MAll, (X, r) => NetSafe(OnAll, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MToLobby, (X, r) => NetSafe(OnToLobby, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MBye, (X, r) => NetSafe(OnBye, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MMove, (X, r) => NetSafe(OnMove, X, r));
    cmm.RegisterNamedMessageHandler(PartyMode.MChat, (X, r) => NetSafe(OnChat, X, r));
    netHandlers = true;
}

        /// <summary>Nunca deixa um pacote ruim derrubar a festa.</summary>
        void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
{
    // Nothing is handled once the network is off or the mode stopped.
    if (!NetOn || !running) return;
    try
    {
        byte[] data = RoomService.Read(reader);
        if (data == null) return;
        // The host drops oversized messages from clients but not its own.
        if (NetHost && sender != myNetId && data.Length > PartyMode.MaxNetMsg) return;   // nem cliente abusa
        // A client only accepts messages sent by the host.
        if (NetClient && sender != NetworkManager.ServerClientId) return;                // cliente só ouve o host
        // The reader is disposed after the handler returns, so a handler must finish reading
        // before it returns.
        using (var br = new BinaryReader(new MemoryStream(data))) handler(sender, br);
    }
    catch (Exception e)
    {
        // A malformed message is logged and dropped without touching the session.
        Debug.LogWarning("[Festa] mensagem inválida: " + e.Message);
    }
}

        // Por padrão tudo vai confiável, em ordem e fragmentado.
        void NetSend(string msg, ulong to, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
            => RoomService.Send(nm, msg, to, data, delivery);
        /// <summary>
        /// Only mates marked joined receive. A connection that has not finished joining gets
        /// nothing.
        /// </summary>
        void NetSendAll(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)   // manda pra cada cliente que entrou
{
    foreach (var m in mates.Values)
        if (m.joined) NetSend(msg, m.id, data, delivery);
}

        void NetToHost(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced) => NetSend(msg, NetworkManager.ServerClientId, data, delivery);

        void NetOnConnected(ulong id)
{
    // Only the host records connections, skipping its own id and hall-driven sessions. A repeated
    // id keeps the first entry and its connect time.
    if (!NetHost || id == myNetId || hallDriven) return;
    if (!mates.ContainsKey(id)) mates[id] = new PartyMode.PMate { id = id, joinedAt = Time.unscaledTime };
}

        void NetOnDisconnected(ulong id)
        {
            // Ignores disconnects once the network is off.
            if (!NetOn) return;   // eu mesmo estou desligando: não quero reagir ao próprio Shutdown
            if (NetHost)
            {
                if (id == myNetId) return;
                if (mates.TryGetValue(id, out var m))
                {
                    if (m.joined) AddToast(m.name + " saiu da sala", PartyMode.TextColors[3]);
                    mates.Remove(id);
                    if (gameOn)
                    {
                        int i = SeatOf(id);
                        // During a game the leaver's seat gets an ItReverse event. In the lobby
                        // the updated list is sent to the rest.
                        if (i >= 0) Emit(PartyMode.ItReverse, i, 0, 0, 0, 0);
                    }
                    else NetSendLobby();
                }
                return;
            }
            // CLIENTE: caiu a conexão com o anfitrião
            if (id == NetworkManager.ServerClientId || id == (nm != null ? nm.LocalClientId : ulong.MaxValue))
            {
                if (netDropMsg != null) return;
                // Losing the host before the game marks the drop with "#migrate". In a game it
                // stores a plain message. netDropMsg is set only once per drop.
                if (st == PartyMode.PSt.Lobby && !gameOn) netDropMsg = "#migrate";
                else netDropMsg = "O anfitrião saiu da partida ou a conexão caiu.";
            }
        }

        int SeatOf(ulong owner)
        {
            // Bots are skipped, so only a human seat matches an owner id. Returns -1 when none
            // does.
            for (int i = 0; i < seatCount; i++)
                if (seats[i] != null && !seats[i].bot && seats[i].owner == owner) return i;
            return -1;
        }
    }
}
