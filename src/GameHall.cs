/*
 * Runs an immediate-mode game lobby: a grid of 60 numbered room slots, dialogs to create, unlock
 * or quick-match a room, a waiting room with seats, chat, bots and friend invites, and the
 * hand-off of a started match to an `IHallMode`. `st` chooses what `Draw` renders, while `Update`
 * polls the network (`NetUpdate`) and the timers (`RoomsUpdate`) every frame. In a room the host
 * owns all room state and rebroadcasts a full `hall.room` snapshot after every change; clients
 * only send hello, ready, look and chat. Each async service call copies `busyToken` and drops its
 * result if the token changed while it waited. A lost host with other humans present is replaced
 * by the earliest-joined human, who reopens the room; the others search the list for it.
 */
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace SelvaNex
{
    // SALÃO DE JOGOS: o jogador entra com o seu personagem, escolhe um dos 60 números da lista,
    // chama os amigos e, quando todo mundo apertar PRONTO, o anfitrião começa. Qualquer um pode
    // abrir a própria sala na lista.
    // Os modos são negociados por `IHallMode`: esta classe cuida da lista, dos números, da sala
    // de espera, do chat, dos robôs, dos convites e das mensagens; cada modo cuida da própria partida.
    public class GameHall : MonoBehaviour
    {
        /// <summary>
        /// Single live instance, set in `Awake` and cleared in `OnDestroy` only while it still
        /// points at this component, so a newer instance is never cleared by an older one being
        /// destroyed.
        /// </summary>
        public static GameHall I;
        /// <summary>
        /// Invoked by the list's back button; `onCustomize` comes from the customize buttons, and
        /// `onArenaOffline` from the offline arena button and from `StartOffline` when Arena is
        /// picked.
        /// </summary>
        public Action onBack;
        public Action onCustomize;
        public Action onArenaOffline;
        // Chamado toda vez que o salão aparece de novo.
        public Action onShown;

        // Chamado quando a partida começa (true) e quando termina (false).
        public Action<bool> onMatch;

        /// <summary>
        /// Frame of the most recent `Draw`. Starting at -100 makes the first `Draw` see a gap
        /// larger than 3 frames, so it runs `OnShownAgain`, and keeps `Visible` false until the
        /// hall is drawn at least once.
        /// </summary>
        int drawnFrame = -100;

        // Partida terminada, aguardando processar no Update (fora do OnGUI).
        int pendingOver = -1; // -1 nada, 0 volta à lista, 1 volta à sala de espera

        /// <summary>
        /// Screen state: List and Busy draw the room grid (Busy adds the spinner overlay), Room
        /// draws the waiting room, and Match draws nothing from this class.
        /// </summary>
        HSt st;
        const string Log = "[Salão]";
        const float RefreshEvery = 4f;
        /// <summary>
        /// Seconds a quick-queue room waits after creation before `RoomsUpdate` calls
        /// `HostStart(true)`, starting even if not everyone is ready.
        /// </summary>
        const float QuickWait = 30f;
        /// <summary>
        /// Mode running the current match; set in `BeginMatch`, cleared in `ProcessOver`.
        /// </summary>
        IHallMode activeMode;
        bool offlineMatch;
        /// <summary>
        /// Delegate for `OnModeOver`, created once in `Awake` so `ProcessOver` can compare it by
        /// reference and detach only a handler that is still this hall's.
        /// </summary>
        Action<bool> overHandler;
        /// <summary>
        /// Snapshot of the profile look, cloned by `RefreshMyLook`; `myLookJson` is its serialized
        /// form, used both for change detection and as the look sent over the network.
        /// </summary>
        CharacterLook myLook;
        string myLookJson = "";
        string myName = "";
        float lookCheckT;
        /// <summary>
        /// Text of the banner drawn by `DrawToast`; it stays up until `toastUntil` and fades during
        /// its last 0.4 s.
        /// </summary>
        string toast = "";
        Color toastColor = Color.white;
        float toastUntil;

        // Convites
        bool fromWorld;
        /// <summary>
        /// Set by `WorldConnectionLost`, after which `RefreshMyLook` no longer rereads the profile
        /// while a look snapshot exists; the `FromWorld` setter clears it.
        /// </summary>
        bool lookFrozen;
        /// <summary>
        /// Per-name cooldown in seconds between two invites to the same name; `InviteKeep` is how
        /// long an incoming invite stays on screen.
        /// </summary>
        const float InviteGap = 12f;
        const float InviteKeep = 60f;
        bool inviteOpen;
        /// <summary>
        /// Index of the first visible row in the scrolling invite list.
        /// </summary>
        int inviteFirst;
        float inviteListT;
        /// <summary>
        /// Last time the world was asked who is online; -999 makes the first rebuild ask at once,
        /// and later rebuilds ask at most every 6 s.
        /// </summary>
        float whoAskT = -999f;
        string inviteName = "";
        HallInvite incoming;
        readonly List<InviteRow> inviteRows = new List<InviteRow>();
        /// <summary>
        /// Time each name was last invited, keyed by the lowercased name so case differences share
        /// one cooldown.
        /// </summary>
        readonly Dictionary<string, float> invitedAt = new Dictionary<string, float>();

        // Rede
        const int Proto = 1;
        /// <summary>
        /// Upper bound in bytes on any payload the host accepts from a client; `Safe` drops larger
        /// ones before parsing.
        /// </summary>
        const int MaxClientMsg = 16000;
        /// <summary>
        /// Reliable, ordered and fragmented delivery, so a full room snapshot larger than one
        /// packet still arrives whole and in send order.
        /// </summary>
        const NetworkDelivery Rel = NetworkDelivery.ReliableFragmentedSequenced;
        const string MHello = "hall.hello";
        const string MDeny = "hall.deny";
        const string MRoom = "hall.room";
        const string MReady = "hall.ready";
        const string MLook = "hall.look";
        const string MChat = "hall.chat";
        const string MStart = "hall.start";
        const string MBye = "hall.bye";
        /// <summary>
        /// Names that `Unhook` unregisters; it holds the same eight strings as the constants above,
        /// which are exactly the names `Register` registers.
        /// </summary>
        static readonly string[] NetMsgs = { "hall.hello", "hall.deny", "hall.room", "hall.ready", "hall.look", "hall.chat", "hall.start", "hall.bye" };
        NetRole role;
        ISession session;
        NetworkManager nm;
        /// <summary>
        /// True once the named message handlers are registered, which `NetUpdate` does as soon as
        /// the manager is listening.
        /// </summary>
        bool handlers;
        bool helloSent;
        /// <summary>
        /// Guards `CreateRoom` and `JoinRoom` against starting a second connect while one is
        /// awaiting a service call.
        /// </summary>
        bool netBusy;
        /// <summary>
        /// This peer's network id: 0 for the host (set in `CreateRoom`), the manager's local client
        /// id for a client once the hello is sent.
        /// </summary>
        ulong myId;
        /// <summary>
        /// Seconds a client has waited in Busy without a room snapshot; past 25 s `NetUpdate` gives
        /// up.
        /// </summary>
        float helloT;
        /// <summary>
        /// Incremented by every new async operation and by `CancelBusy`; each continuation compares
        /// its saved copy and stops if a newer operation or a cancel happened meanwhile.
        /// </summary>
        int busyToken;
        string busyText = "";
        /// <summary>
        /// Reason for leaving the room, set by network callbacks (deny, bye, disconnect, timeout)
        /// and consumed on the next `NetUpdate`, outside the callback.
        /// </summary>
        string dropMsg;
        /// <summary>
        /// Whether the pending drop should start a host change rather than a plain leave.
        /// </summary>
        bool dropMigrate;
        /// <summary>
        /// Set when the connection drops during a match; `ProcessOver` then leaves the room instead
        /// of returning to it.
        /// </summary>
        bool hostLost;

        // Sala
        readonly List<Seat> seats = new List<Seat>();
        /// <summary>
        /// Host side: connected clients that have not sent a hello yet, with their connect time.
        /// </summary>
        readonly Dictionary<ulong, float> pending = new Dictionary<ulong, float>();
        /// <summary>
        /// Host side: clients to disconnect, each with the earliest time to do it; `Deny` schedules
        /// 2 s ahead so the deny message can go out before the drop.
        /// </summary>
        readonly List<KeyValuePair<ulong, float>> kicks = new List<KeyValuePair<ulong, float>>();
        /// <summary>
        /// Room number 1 to 60 shown in the list and used as the slot the session is listed under.
        /// </summary>
        int roomSlot = 1;
        HallModeId roomMode;
        int roomMax = 4;
        string roomTitle = "";
        string roomOwner = "";
        string roomPass = "";
        string joinPass = "";
        /// <summary>
        /// Index of the chosen value for each option of the room's mode; the side panel shows the
        /// option rows only while its length matches the mode's option count.
        /// </summary>
        int[] roomOpt = new int[0];
        bool roomQuick;
        bool roomPlaying;
        bool myReady;
        /// <summary>
        /// Creation stamp; `CheckSlotCollision` compares stamps to decide which of two rooms on the
        /// same number must move.
        /// </summary>
        long roomStamp;
        /// <summary>
        /// Join counter: each admitted human gets the next value as `order`, the host has 0, and
        /// `BeginMigration` picks the lowest order as the next host.
        /// </summary>
        int joinSeq;
        /// <summary>
        /// Incremented on any room change; `DrawRoom` rebuilds its cached texts when `builtVersion`
        /// differs.
        /// </summary>
        int roomVersion;
        /// <summary>
        /// Time at which the host force-starts, or -1 for none; clients rebuild it from the
        /// remaining seconds carried in `hall.room`.
        /// </summary>
        float autoStartAt = -1f;
        readonly List<ChatLine> chat = new List<ChatLine>();
        /// <summary>
        /// Number of chat lines kept; older lines are dropped from the front.
        /// </summary>
        const int ChatKeep = 40;
        /// <summary>
        /// Host-side token bucket for relaying client chat: each relayed line costs one token,
        /// `RoomsUpdate` refills 1.5 per second up to 5, and the bucket is shared by all clients.
        /// </summary>
        float chatTokens = 5f;
        /// <summary>
        /// Coalesces session name writes: `nameSaving` while a write is in flight, `nameDirty` when
        /// another change came in meanwhile.
        /// </summary>
        bool nameSaving;
        bool nameDirty;
        /// <summary>
        /// Next time the host checks for another room on the same number: 1.5 s after creating,
        /// then every 20 s.
        /// </summary>
        float slotCheckAt = -1f;
        bool slotChecking;

        // Troca de anfitrião
        bool migrating;
        /// <summary>
        /// Whether this peer is the one that reopens the room during a host change; the `migrate*`
        /// fields below keep the old room's settings for that.
        /// </summary>
        bool migrateMe;
        /// <summary>
        /// Deadline for the whole host change, 30 s after it begins.
        /// </summary>
        float migrateUntil;
        /// <summary>
        /// Next attempt time; set to `float.MaxValue` while this peer's own `CreateRoom` is in
        /// flight so `RoomsUpdate` does not start another.
        /// </summary>
        float migrateNextT;
        int migrateSlot;
        int migrateMax;
        HallModeId migrateMode;
        int[] migrateOpt;
        bool migrateQuick;
        string migrateHost = "";
        string migrateTitle = "";
        string migratePass = "";

        // Fila rápida
        bool quickMode;
        float quickNextT;
        HallModeId quickWantMode;
        int[] quickWantOpt;
        /// <summary>
        /// Session ids already tried in the current quick search, so a room whose join failed is
        /// not picked again.
        /// </summary>
        readonly HashSet<string> quickTried = new HashSet<string>();

        // Tela da sala
        string chatInput = "";
        int chatVersion;
        int builtVersion = -1;
        string bannerText = "";
        string ownerText = "";
        string seatsText = "";
        /// <summary>
        /// Last whole second shown by the quick-start countdown; the countdown string is rebuilt
        /// only when it changes.
        /// </summary>
        int cdSecs = -1;
        string cdText = "";

        // Lista
        readonly HallRooms.Info[] slots = new HallRooms.Info[60];
        /// <summary>
        /// Time of the last list refresh; -999 forces a refresh on the next `Update` that allows
        /// it.
        /// </summary>
        float roomsT = -999f;
        bool roomsBusy;
        string roomsErr = "";
        /// <summary>
        /// Mode filter for the grid: -1 shows every mode, otherwise a `HallModeId` value.
        /// </summary>
        int filter = -1;
        int page;
        readonly int[] modeRooms = new int[HallModes.All.Length];
        string countsText = "";
        string allTabCount = "";
        readonly string[] modeTabCount = new string[HallModes.All.Length];
        /// <summary>
        /// Hover animation value 0..1 for each of the 60 cards, indexed by slot - 1.
        /// </summary>
        readonly float[] cardHover = new float[60];
        int hoverSlot = -1;
        int lastHoverSlot = -1;
        /// <summary>
        /// Page and page size the range and page texts were built for; they are rebuilt only when
        /// either changes.
        /// </summary>
        int pageTextPage = -1;
        int pageTextPer = -1;
        string rangeText = "";
        string pageText = "";

        // Janelas
        Dlg dialog;
        int createSlot = 1;
        HallModeId createMode;
        string createTitle = "";
        string createPass = "";
        /// <summary>
        /// Player count chosen in the create dialog for each mode, indexed by `HallModeId` and
        /// clamped to the mode's range each time the dialog draws.
        /// </summary>
        readonly int[] createMax = { 2, 8, 4, 8, 8, 8, 8 };
        /// <summary>
        /// Option choices for the create and quick dialogs, one array per mode, filled with
        /// defaults in `Awake` and kept between dialog openings.
        /// </summary>
        readonly int[][] createOpt = new int[HallModes.All.Length][];
        HallRooms.Info passTarget;
        string passText = "";
        HallModeId quickModeSel;
        readonly int[][] quickOpt = new int[HallModes.All.Length][];
        /// <summary>
        /// Hover animation values keyed by an arbitrary integer: 100 + mode index for mode picker
        /// cards, 200 + seat for waiting-room seats.
        /// </summary>
        readonly Dictionary<int, float> animKeys = new Dictionary<int, float>();

        // Retratos
        readonly HallStage stage = new HallStage();
        /// <summary>
        /// Width over height of a portrait area: 2:3.
        /// </summary>
        const float StageAspect = 2f / 3f;
        /// <summary>
        /// Shared 1x32 gradient texture, built on first use by `FadeTex`.
        /// </summary>
        static Texture2D fadeTex;

        /// <summary>
        /// Bot display names; `BotName` picks one by seat modulo the ten entries.
        /// </summary>
        static readonly string[] BotNames = { "Kaito", "Yuki", "Ren", "Akira", "Hana", "Sora", "Mika", "Jin", "Aoi", "Rin" };
        static readonly Color InviteGold = new Color(1f, 0.8f, 0.4f);
        /// <summary>
        /// Two-digit labels "00" to "60", precomputed so the grid does not format numbers each
        /// frame.
        /// </summary>
        static readonly string[] SlotNum = BuildNums();
        static readonly Color Red = new Color(1f, 0.5f, 0.45f);
        static readonly Color Green = new Color(0.45f, 1f, 0.6f);
        static readonly Color Orange = new Color(1f, 0.68f, 0.3f);

        public bool InMatch { get { return st == HSt.Match; } }
        public bool InRoom { get { return role != NetRole.Off; } }
        /// <summary>
        /// True when `Draw` ran within the last 3 frames; `Update` uses it so list refreshes and
        /// look checks only happen while the hall is on screen.
        /// </summary>
        bool Visible { get { return Time.frameCount - drawnFrame <= 3; } }

        /// <summary>
        /// Ensures an `ArenaHallMode` component exists and registers it, then seeds the quick and
        /// create option arrays with each mode's defaults.
        /// </summary>
        void Awake()
        {
            I = this;
            useGUILayout = false;
            overHandler = OnModeOver;
            if (GetComponent<ArenaHallMode>() == null) gameObject.AddComponent<ArenaHallMode>();
            HallModes.Register(GetComponent<ArenaHallMode>(), true, null, null);
            for (int i = 0; i < quickOpt.Length; i++) quickOpt[i] = HallModes.All[i].Defaults();
            for (int i = 0; i < createOpt.Length; i++) createOpt[i] = HallModes.All[i].Defaults();
        }

        /// <summary>
        /// Entry point when the hall is opened: forces a look snapshot, closes any list dialog and
        /// schedules an immediate list refresh, and drops a mode filter whose mode is no longer
        /// available.
        /// </summary>
        public void Open()
        {
            RefreshMyLook(true);
            if (st == HSt.List) { roomsT = -999f; dialog = Dlg.None; }
            if (filter >= 0 && !HallModes.Available((HallModeId)filter)) filter = -1;
            Sfx.PlayMusic(Music.Menu);
        }

        // =====================================================================
        //  DESENHO
        // =====================================================================
        public void Draw()
        {
            // Must run inside a GUI pass because it reads `Event.current`. A gap of more than 3
            // frames since the previous call means the hall was hidden, so the shown-again refresh
            // runs before drawing.
            if (Time.frameCount - drawnFrame > 3) OnShownAgain();
            drawnFrame = Time.frameCount;
            // During a match the hall draws nothing, but `drawnFrame` is still updated above, so
            // `Visible` stays true.
            if (st == HSt.Match) return;

            DrawBackdrop();
            bool on = GUI.enabled;
            // While an invite window is open, the page below is drawn with GUI disabled so clicks
            // cannot reach it; the previous enabled state is restored after the dialogs are drawn.
            if (InviteModal) GUI.enabled = false; // o modal cobre a página inteira

            switch (st)
            {
                case HSt.List: DrawList(); break;
                case HSt.Busy: DrawList(); DrawBusy(); break;
                case HSt.Room: DrawRoom(); break;
            }

            if (st == HSt.List || st == HSt.Busy) DrawDialog();
            if (st == HSt.List) GameRanking.DrawWindow();
            GUI.enabled = on;

            if (st == HSt.Room && inviteOpen)
            {
                // Um convite novo por cima da janela de chamar amigos fica na frente.
                if (incoming != null) GUI.enabled = false;
                DrawInvitePanel();
                GUI.enabled = on;
            }
            // Convites valem na lista e na sala de espera.
            if (st == HSt.List || st == HSt.Room) DrawIncomingInvite();

            // Runs once per frame, on the repaint pass only, rather than once for each GUI event
            // of the frame.
            if (Event.current.type == EventType.Repaint) PumpWorldCalls();
            DrawToast();
        }

        /// <summary>
        /// Rereads the look without forcing, schedules a list refresh, and tells listeners that the
        /// hall is back on screen unless a match is running.
        /// </summary>
        void OnShownAgain()
        {
            RefreshMyLook(false);
            if (st == HSt.List) roomsT = -999f;
            if (st != HSt.Match) onShown?.Invoke();
        }

        /// <summary>
        /// `translate` is false when the caller has already built a localized string containing
        /// player or room names, so that text is shown as given.
        /// </summary>
        void Toast(string text, Color c, float secs = 3.5f, bool translate = true)
        {
            toast = translate ? Loc.T(text ?? "") : (text ?? "");
            toastColor = c;
            toastUntil = Time.unscaledTime + secs;
        }

        // Nome que o personagem usa nas salas.
        static string ProfileName()
        {
            // Falls back to "Jogador" for an empty or blank profile name and limits the result to
            // 16 characters.
            string n = Profile.Current.playerName;
            return RoomService.Clean(string.IsNullOrWhiteSpace(n) ? "Jogador" : n, 16);
        }

        void RefreshMyLook(bool force)
        {
            // Compares the serialized look and the name with the last snapshot. When nothing
            // changed and `force` is false it returns early; when `force` is true it reclones but
            // still only notifies the room if something actually changed.
            if (lookFrozen && myLook != null) return;
            Profile p = Profile.Current;
            // A profile without a look gets a fresh one first, so serialization and cloning never
            // see null.
            if (p.look == null) p.look = new CharacterLook();
            string json = JsonUtility.ToJson(p.look);
            string name = ProfileName();
            if (!force && json == myLookJson && name == myName && myLook != null) return;
            bool changed = json != myLookJson || name != myName;
            myLookJson = json;
            myName = name;
            // Cloned so later edits to the profile look do not alter the snapshot until the next
            // refresh notices them.
            myLook = p.look.Clone();
            if (changed && role != NetRole.Off) OnMyLookChanged();
        }

        void Update()
        {
            // A finished match is processed here, before network polling, so the state change
            // happens outside the GUI pass and before this frame's network work.
            if (pendingOver >= 0)
            {
                int back = pendingOver; pendingOver = -1;
                ProcessOver(back == 1);
            }
            NetUpdate();
            RoomsUpdate();

            // A lista se atualiza sozinha de 4 em 4 s enquanto o jogador está vendo a lista.
            float now = Time.unscaledTime;
            // Refreshes every 4 s while the list is visible, not while the create dialog is open
            // and not while a query is already running.
            if (st == HSt.List && Visible && dialog != Dlg.Create && !roomsBusy && now - roomsT > 4f)
                RefreshRooms();
            if (st == HSt.Room && Visible)
            {
                // In the waiting room the profile is polled once per second so customization
                // changes reach the other players.
                if (now >= lookCheckT) { lookCheckT = now + 1f; RefreshMyLook(false); }
            }
        }

        void BeginMatch(IHallMode mode, bool online, bool isHost, string settings,
            List<HallPlayer> roster)
        {
            // Sets the state to Match before starting the mode so the hall stops drawing, and
            // hooks `MatchOver` so the mode can report the end.
            if (mode == null) return;
            activeMode = mode;
            offlineMatch = !online;
            mode.MatchOver = overHandler;
            st = HSt.Match;
            dialog = Dlg.None;
            stage.Clear();
            using (NetSync.Local())
                Sfx.Play(Snd.Enter, 0.7f);
            onMatch?.Invoke(true);
            // If the mode throws while starting, the end is queued at once: online matches return
            // to the waiting room (1), offline ones to the list (0).
            try
            {
                if (online) mode.BeginOnline(isHost, settings, roster);
                else mode.BeginOffline(settings, roster);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                pendingOver = online ? 1 : 0;
                Toast("Não foi possível começar a partida.", new Color(1f, 0.55f, 0.5f));
            }
        }

        void OnModeOver(bool backToRoom)
        {
            // Only records the request; `Update` runs `ProcessOver` so the mode may report the end
            // from anywhere, including inside a GUI pass.
            pendingOver = backToRoom ? 1 : 0;
        }

        // Volta do jogo depois da partida: a sala de espera (online, se a rede ainda estiver de
        // pé) ou a lista. Roda fora do OnGUI, no Update.
        void ProcessOver(bool back)
        {
            // Ignored unless a match is running, so a repeated end report does nothing. Detaches
            // and cleans up the mode first; offline matches and lost rooms return to the list.
            if (st != HSt.Match) return;
            IHallMode mode = activeMode;
            activeMode = null;
            // The handler is removed only if the mode still holds this hall's delegate, leaving
            // another owner's handler in place.
            if (mode != null && mode.MatchOver == overHandler) mode.MatchOver = null;
            if (mode != null) HallModes.Cleanup(mode.Id);

            bool offline = offlineMatch;
            offlineMatch = false;
            if (offline || role == NetRole.Off)
            {
                st = HSt.List;
                roomsT = -999f;
                onMatch?.Invoke(false);
                return;
            }
            // Returning to the room needs three things: the mode asked for it, the network is
            // still connected, and no drop happened during the match.
            bool alive = NetConnected();
            if (back && alive && !hostLost)
            {
                // Voltou à sala de espera: todos os humanos precisam confirmar de novo.
                st = HSt.Room;
                // Everyone confirms again: the host clears every other human's ready flag and
                // rebroadcasts, while a client sends its own reset flag to the host.
                myReady = false;
                if (role == NetRole.Host)
                {
                    roomPlaying = false;
                    autoStartAt = -1f;
                    foreach (Seat s in seats)
                        if (!s.bot && s.id != myId) s.ready = false;
                    UpdateRoomName();
                    SendRoom();
                }
                else SendReady();
                AddSys("De volta à sala de espera.");
            }
            else
            {
                // Without a way back, the host closes the room for all, a client whose host
                // vanished gets the room-fell message, and other clients get a plain left message.
                string msg = (role == NetRole.Host)
                    ? "Você saiu da partida e a sala foi fechada."
                    : !alive || hostLost
                        ? "A sala caiu: o anfitrião saiu da partida."
                        : "Você saiu da partida.";
                LeaveRoom(msg, false);
            }
            onMatch?.Invoke(false);
        }

        // =====================================================================
        //  PARTIDA SOLO
        // =====================================================================
        void StartOffline(HallModeId id, int[] opt)
        {
            // Arena offline is handed to the outside callback; other modes build a local roster
            // here and start without a network.
            if (id == HallModeId.Arena) { dialog = Dlg.None; onArenaOffline?.Invoke(); return; }
            IHallMode mode = HallModes.Mode(id);
            if (mode == null || !HallModes.Available(id))
                { Toast("Este modo não está disponível.", new Color(1f, 0.55f, 0.5f)); return; }
            HallModeInfo info = HallModes.Get(id);
            List<HallPlayer> roster = new List<HallPlayer>();
            roster.Add(new HallPlayer { clientId = 0, name = myName, look = myLook, seat = 0, ready = true });
            // Player at seat 0 plus bots up to the mode's quick size clamped to [2, maxPlayers].
            // Example: quickMax 4 and maxPlayers 8 give start 4, so bots sit at seats 1, 2 and 3.
            int start = Mathf.Clamp(info.quickMax, 2, info.maxPlayers);
            // Bot client ids count down from `ulong.MaxValue` by seat, the same scheme the online
            // bots use.
            for (int seat = 1; seat < start; seat++)
                roster.Add(new HallPlayer
                {
                    clientId = ulong.MaxValue - (ulong)seat, name = BotName(seat),
                    look = CharacterLook.Random(), bot = true, ready = true, seat = seat
                });
            BeginMatch(mode, false, true, info.Settings(opt), roster);
        }

        static string BotName(int seat)
        {
            // `Abs` keeps the index non-negative for any input; seat 12 picks entry 2.
            return BotNames[Mathf.Abs(seat) % BotNames.Length] + " (bot)";
        }

        void OnDestroy()
        {
            // Portraits are released first; if still in a room, a host says goodbye (no host
            // change) before the network goes down.
            stage.Clear();
            if (role != NetRole.Off)
                ShutdownNet(true, false, "O anfitrião fechou a sala.");
            if (I == this) I = null;
        }

        // =====================================================================
        //  CONVIDAR AMIGOS
        // =====================================================================
        public bool FromWorld
        {
            // Setting this also resets invite state: it unfreezes the look and closes both invite
            // windows, so switching entry paths never leaves a stale invite open.
            get { return fromWorld; }
            set
            {
                fromWorld = value;
                lookFrozen = false;
                incoming = null;
                inviteOpen = false;
            }
        }

        bool InviteModal
        {
            // True when the invite panel is open in the waiting room or when an incoming invite is
            // shown on the list or in the room; `Draw` and `Modal` use it to block the page below.
            get { return (inviteOpen && st == HSt.Room) || (incoming != null && (st == HSt.List || st == HSt.Room)); }
        }

        bool CanInvite
        {
            // Invites need the world entry path, a live world connection, and an active room
            // session whose id can be sent.
            get { return FromWorld && WorldNet.Online && WorldNet.I != null && role != NetRole.Off && session != null; }
        }

        // O nome do personagem no mundo (ou o do perfil, se não houver).
        static string MyWorldName()
        {
            // Uses the world save's character name when present, otherwise the profile name.
            var ws = WorldSave.Current;
            string m = ws != null ? ws.charName : "";
            return string.IsNullOrWhiteSpace(m) ? ProfileName() : m;
        }

        void OpenInvites()
        {
            // `inviteListT` at -999 makes the panel rebuild its rows on the first draw.
            inviteOpen = true;
            inviteName = "";
            inviteFirst = 0;
            inviteListT = -999f;
            using (NetSync.Local())
                Sfx.Play(Snd.Click, 0.6f, 1.1f);
        }

        // Grupo + amigos, com quem está por perto ou online primeiro.
        void RebuildInviteRows()
        {
            // Rows come from party names first, then (only while the world connection is up) saved
            // friends, deduplicated case-insensitively. Each is marked online if it is a nearby
            // remote or reported online by the world.
            inviteListT = Time.unscaledTime;
            inviteRows.Clear();
            string mine = MyWorldName();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            WorldMode wm = WorldMode.I;
            // Asks the world who is online at most every 6 s; the answer is read through
            // `HallFriendOnline` on later rebuilds.
            if (wm != null && WorldNet.Online && Time.unscaledTime - whoAskT > 6f)
            {
                whoAskT = Time.unscaledTime;
                wm.HallRequestWho();
            }
            var near = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (WorldNet.I != null)
                foreach (var rm in WorldNet.I.remotes.Values)
                    if (rm != null && !string.IsNullOrEmpty(rm.name)) near.Add(rm.name);

            void AddInvite(string who, bool party)
            {
                // Skips blanks, the literal name "jogador", the player's own world name, and any
                // name already added; `seen.Add` returning false catches duplicates.
                if (string.IsNullOrWhiteSpace(who) || who == "jogador"
                    || string.Equals(who, mine, StringComparison.OrdinalIgnoreCase) || !seen.Add(who)) return;
                bool online = near.Contains(who) || (wm != null && wm.HallFriendOnline(who));
                inviteRows.Add(new InviteRow { name = who, party = party, online = online, tag = party ? "Grupo" : "Amigo" });
            }

            foreach (string n in WorldMode.HallPartyNames) AddInvite(n, true);
            WorldSave sv = WorldNet.Online ? WorldSave.Current : null;
            if (sv != null && sv.friends != null)
                foreach (string n in sv.friends) AddInvite(n, false);
            // Sort order: online before offline, then party before friends, then by name ignoring
            // case.
            inviteRows.Sort((a, b) => a.online != b.online ? (a.online ? -1 : 1)
                : a.party != b.party ? (a.party ? -1 : 1)
                : string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));
        }

        float InvitedAgo(string name)
        {
            float t;
            // Never-invited names report 999 s, well above `InviteGap`, so their button is live.
            return invitedAt.TryGetValue(name.ToLowerInvariant(), out t) ? Time.unscaledTime - t : 999f;
        }

        void SendInvite(string name)
        {
            // Names are cleaned to 20 characters first; an empty result is ignored.
            name = RoomService.Clean(name, 20);
            if (name.Length == 0) return;
            if (!CanInvite)
            {
                Toast("Convites só com o servidor de Draziland conectado.", Orange);
                return;
            }
            if (string.Equals(name, MyWorldName(), StringComparison.OrdinalIgnoreCase)) return; // você mesmo
            // The time is stored before sending, so the cooldown holds even if the send fails.
            if (InvitedAgo(name) < InviteGap) return; // evita clique duplo disparar dois convites
            invitedAt[name.ToLowerInvariant()] = Time.unscaledTime;

            // The invite carries the password this peer knows: the host's room password, or the
            // one a client joined with, so the invited player passes the host's hello check.
            HallInvite inv = new HallInvite
            {
                from = MyWorldName(),
                session = session.Id,
                slot = roomSlot,
                mode = roomMode,
                pass = role == NetRole.Host ? roomPass : joinPass,
                title = roomTitle
            };
            WorldNet.I.SendToName(name, inv.Pack());
            AddChat("", Loc.T("Convite enviado para") + " " + name + ".", true);
            using (NetSync.Local())
                Sfx.Play(Snd.Blink, 0.5f, 1.25f);
        }

        void PumpWorldCalls()
        {
            // Names queued by the world for automatic invites; they stay queued until the player
            // is in a room and able to invite.
            List<string> calls = WorldMode.HallAutoInvite;
            if (calls.Count == 0) return;
            if (st != HSt.Room || !CanInvite) return; // guarda para depois
            // The queue is copied and cleared before sending so each name is sent once.
            string[] todo = calls.ToArray();
            calls.Clear();
            foreach (string n in todo) SendInvite(n);
        }

        void DrawInvitePanel()
        {
            if (!inviteOpen) return;
            // The panel closes itself if the waiting room was left, and Escape closes it.
            if (st != HSt.Room) { inviteOpen = false; return; }

            float sw = Gui.W, sh = Gui.H;
            Gui.Rect(new Rect(0, 0, sw, sh), new Color(0f, 0f, 0f, 0.55f));

            Event e = Event.current;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                e.Use();
                inviteOpen = false;
                return;
            }
            // Rows are rebuilt at most every 1.5 s while the panel is open.
            if (Time.unscaledTime - inviteListT > 1.5f) RebuildInviteRows();

            Rect R = new Rect(sw / 2f - 330f, Mathf.Max(20f, sh / 2f - 330f), 660f, Mathf.Min(660f, sh - 40f));
            Gui.GlassPanel(R, 22f);
            Gui.OrnateTitle(R.center.x, R.y + 38f, "CONVIDAR AMIGOS", 28, 140f, 1f);
            // `Loc.Suspend` is saved, set while drawing strings that are already passed through
            // `Loc.T` or are player names, then restored to its previous value.
            bool oldT = Loc.Suspend; Loc.Suspend = true;
            Gui.Text(new Rect(R.x, R.y + 62f, R.width, 24f), Loc.T(HallModes.RoomName(roomSlot)) + "  •  " + Loc.T(RoomInfo.name),
                16, Gui.Accent, TextAnchor.MiddleCenter, 1);
            Loc.Suspend = oldT;

            float x = R.x + 30f, w = R.width - 60f, y = R.y + 98f;
            if (!WorldNet.Online)
            {
                Gui.Para(new Rect(x, y, w, 80f), "Convites só com o servidor de Draziland conectado.", 16, Gui.GlassSub);
            }
            else
            {
                Gui.Text(new Rect(x, y, w, 22f), "o convite aparece para quem estiver em Draziland ou no Salão de Jogos",
                    13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                y += 30f;

                Rect LR = new Rect(x, y, w, R.yMax - 202f - y);
                Gui.GlassInset(LR, 8f);
                if (inviteRows.Count == 0)
                {
                    Gui.Para(new Rect(LR.x + 20f, LR.y + 20f, LR.width - 40f, 80f),
                        "Nenhum amigo ou membro do grupo ainda. Adicione amigos no mundo (menu Social) ou convide pelo nome abaixo.",
                        15, Gui.GlassSub);
                }
                else
                {
                    // Rows are 50 px tall. Example: a list 308 px high gives per = floor(300 / 50)
                    // = 6; with 10 rows the scroll range is 0..4, one row per wheel notch.
                    int per = Mathf.Max(1, Mathf.FloorToInt((LR.height - 8f) / 50f));
                    int max = Mathf.Max(0, inviteRows.Count - per);
                    if (e.type == EventType.ScrollWheel && LR.Contains(e.mousePosition))
                        { inviteFirst += e.delta.y > 0f ? 1 : -1; e.Use(); }
                    inviteFirst = Mathf.Clamp(inviteFirst, 0, max);

                    for (int r = 0; r < per && inviteFirst + r < inviteRows.Count; r++)
                    {
                        InviteRow row = inviteRows[inviteFirst + r];
                        Rect rr = new Rect(LR.x + 6f, LR.y + 4f + r * 50f, LR.width - 12f, 44f);
                        bool hv = rr.Contains(e.mousePosition);
                        Gui.GlassRow(rr, hv, false, 8f);
                        Color dot = row.online ? Green : new Color(1f, 1f, 1f, 0.25f);
                        Gui.RoundRect(new Rect(rr.x + 12f, rr.y + rr.height / 2f - 5f, 10f, 10f), dot, 5f);
                        oldT = Loc.Suspend; Loc.Suspend = true;
                        Gui.TextFit(new Rect(rr.x + 32f, rr.y, rr.width - 32f - 300f, rr.height), row.name,
                            18, row.online ? Color.white : new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleLeft, 1);
                        Loc.Suspend = oldT;
                        Gui.Text(new Rect(rr.xMax - 290f, rr.y, 120f, rr.height),
                            row.online ? row.tag : (row.party ? "Grupo (offline)" : "Amigo (offline)"),
                            13, row.party ? InviteGold : Gui.GlassSub, TextAnchor.MiddleRight, 0);

                        // A name invited within the cooldown shows a dead "sent" button; otherwise
                        // the button is highlighted for online rows.
                        float ago = InvitedAgo(row.name);
                        Rect btn = new Rect(rr.xMax - 160f, rr.y + 5f, 150f, rr.height - 10f);
                        if (ago < InviteGap) Gui.MenuButton(btn, "ENVIADO", null, 0, 14);
                        else if (Gui.MenuButton(btn, "CONVIDAR", "party", row.online ? 1 : 0, 14))
                            SendInvite(row.name);
                    }
                    if (max > 0)
                        Gui.Text(new Rect(LR.x, LR.yMax - 2f, LR.width, 18f), "role para ver mais", 12,
                            Gui.GlassHint, TextAnchor.UpperCenter, 0);
                }
                y = R.yMax - 176f;
                Gui.Text(new Rect(x, y, w, 22f), "Convidar pelo nome do personagem", 14, Color.white, TextAnchor.MiddleLeft, 1);
                // Enter only counts while the name field has focus, and the key event is consumed
                // so the field does not also act on it.
                bool enter = e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                    && GUI.GetNameOfFocusedControl() == "HallInvName";
                if (enter) e.Use();
                inviteName = Gui.Field(new Rect(x, y + 26f, w - 180f, 44f), inviteName, 20, false, "HallInvName");
                // The typed name is sent and the field cleared only when it is not blank.
                if (Gui.MenuButton(new Rect(x + w - 170f, y + 26f, 170f, 44f), "CONVIDAR", "party", 2, 15) || enter)
                    if (!string.IsNullOrWhiteSpace(inviteName)) { SendInvite(inviteName); inviteName = ""; }
            }

            if (Gui.MenuButton(new Rect(R.center.x - 110f, R.yMax - 78f, 220f, 56f), "FECHAR", null, 0, 18))
                inviteOpen = false;
        }

        // Chamado quando o servidor de Draziland desconecta: ao sair do salão a sessão volta para o login.
        public void WorldConnectionLost()
        {
            // Closes both invite windows, freezes the look snapshot and warns that leaving the
            // hall goes back to the login.
            inviteOpen = false;
            incoming = null;
            lookFrozen = true;
            Toast("A conexão com o servidor de Draziland caiu. Ao sair do salão você volta para o login.",
                Orange, 6f);
        }

        // Chegada de um convite.
        public void OnInvite(HallInvite inv)
        {
            // Invites are ignored outside the world entry path and for the session this peer is
            // already in.
            if (inv == null || !FromWorld) return;
            if (role != NetRole.Off && session != null
                && session.Id == inv.session) return; // já estou na sala do convite
            // While the current invite is under 4 s old, a newer one is dropped so the window does
            // not change under the player's cursor.
            if (incoming != null && Time.unscaledTime - incoming.at < 4f) return; // um por vez
            incoming = inv;
            using (NetSync.Local())
                Sfx.Play(Snd.Gong, 0.45f, 1.35f);
        }

        public void OnInviteDeclined(string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            // In a room the decline is posted as a chat line; on the list it appears as a banner
            // with the name already built in.
            if (role != NetRole.Off) AddSysName(name, "recusou o convite.");
            else Toast(name + " " + Loc.T("recusou o convite."), Orange, 3.5f, false);
        }

        void DeclineIncoming()
        {
            HallInvite inv = incoming;
            incoming = null;
            if (inv == null || !WorldNet.Online || WorldNet.I == null) return;
            // The decline is relayed to the sender's id when the invite carried one, otherwise it
            // is sent by name.
            if (inv.fromId != 0) WorldNet.I.SendRelay(inv.fromId, HallInvite.PackDecline(MyWorldName()));
            else WorldNet.I.SendToName(inv.from, HallInvite.PackDecline(MyWorldName()));
        }

        void DrawIncomingInvite()
        {
            HallInvite inv = incoming;
            if (inv == null) return;
            // An invite older than `InviteKeep` disappears on its own without a reply.
            if (Time.unscaledTime - inv.at > InviteKeep) { incoming = null; return; }

            float sw = Gui.W, sh = Gui.H;
            Gui.Rect(new Rect(0, 0, sw, sh), new Color(0f, 0f, 0f, 0.5f));

            HallModeInfo inf = HallModes.Get(inv.mode);
            Rect R = new Rect(sw / 2f - 320f, sh / 2f - 160f, 640f, 320f);
            Gui.SoftGlow(R, new Color(inf.glow.r, inf.glow.g, inf.glow.b, 0.25f), 14f);
            Gui.GlassPanel(R, 22f);
            HallIcons.Medallion(new Rect(R.x + 28f, R.y + 28f, 84f, 84f), inv.mode,
                0.6f + 0.4f * Mathf.Sin(Time.unscaledTime * 3f), 1f);
            Gui.Text(new Rect(R.x + 130f, R.y + 28f, R.width - 160f, 34f), "CONVITE DO SALÃO DE JOGOS",
                22, InviteGold, TextAnchor.MiddleLeft, 2);
            bool oldT = Loc.Suspend; Loc.Suspend = true;

            string desc = inv.from + " " + Loc.T("te convidou para a") + " " + Loc.T(HallModes.RoomName(inv.slot))
                + " " + Loc.T("do Salão de Jogos");
            Gui.Para(new Rect(R.x + 130f, R.y + 66f, R.width - 160f, 60f), desc, 18, Color.white);
            Gui.TextFit(new Rect(R.x + 130f, R.y + 128f, R.width - 160f, 26f),
                Loc.T(inf.name) + (inv.title.Length > 0 ? "  •  " + inv.title : ""),
                16, new Color(Mathf.Lerp(inf.color.r, 1f, 0.4f), Mathf.Lerp(inf.color.g, 1f, 0.4f), Mathf.Lerp(inf.color.b, 1f, 0.4f)),
                TextAnchor.MiddleLeft, 1);
            Loc.Suspend = oldT;
            if (role != NetRole.Off)
                Gui.Text(new Rect(R.x + 30f, R.y + 170f, R.width - 60f, 24f), "aceitar sai da sua sala atual",
                    13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);

            // Seconds left, rounded up so the countdown reads 60 right after arrival and 1 during
            // the final second.
            int left = Mathf.Max(0, Mathf.CeilToInt(InviteKeep - (Time.unscaledTime - inv.at)));
            Loc.Suspend = true;
            Gui.Text(new Rect(R.x + 30f, R.y + 196f, R.width - 60f, 22f), left + " s", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            Loc.Suspend = oldT;

            // `incoming` is cleared before accepting, and the method returns so the decline button
            // is not drawn in the same pass.
            if (Gui.MenuButton(new Rect(R.xMax - 30f - 240f, R.yMax - 82f, 240f, 58f), "ENTRAR NA SALA", "play2", 1, 19))
                { incoming = null; AcceptInvite(inv); return; }
            if (Gui.MenuButton(new Rect(R.x + 30f, R.yMax - 82f, 200f, 58f), "RECUSAR", null, 0, 18))
                DeclineIncoming();
        }

        // Aceita o convite: sai da sala de onde estiver e entra na indicada (mesma senha no
        // ingresso). Sala cheia, jogando ou que sumiu avisam na hora.
        public async void AcceptInvite(HallInvite inv)
        {
            // Rejects unreleased modes, a running match and a connect already in progress. Leaving
            // the current room counts as a user leave, so a host may hand the room over.
            if (inv == null) return;
            if (!HallModes.Available(inv.mode))
                { Toast("Este modo ainda não foi liberado.", Orange); return; }
            if (st == HSt.Match)
                { Toast("Termine a partida antes de entrar em outra sala.", Orange); return; }
            if (netBusy) return;
            bool fromRoom = role != NetRole.Off;
            if (fromRoom)
            {
                // Accepting an invite to the room the player is already in does nothing.
                if (session != null && session.Id == inv.session) return; // já está aqui
                LeaveRoom(null, true);
            }
            dialog = Dlg.None;
            inviteOpen = false;
            quickMode = false;
            migrating = false;
            // Takes a fresh busy token; a cancel or any newer operation while the query runs makes
            // the result be dropped.
            int tok = ++busyToken;
            st = HSt.Busy;
            busyText = Loc.T("Procurando a") + " " + Loc.T(HallModes.RoomName(inv.slot)) + "...";
            HallRooms.Info target = null;
            try
            {
                List<HallRooms.Info> lst = await HallRooms.Query();
                if (tok != busyToken || st != HSt.Busy) return;
                foreach (HallRooms.Info x in lst)
                    if (x.id == inv.session) { target = x; break; }
                // Falls back to a room with the same number, mode and cleaned title, which finds a
                // room reopened under a new session, for example after a host change.
                if (target == null)
                    foreach (HallRooms.Info x in lst)
                        if (x.slot == inv.slot && x.mode == inv.mode && x.title == RoomService.Clean(inv.title, 24))
                            { target = x; break; }
            }
            catch (Exception e)
            {
                Debug.LogWarning(Log + " convite: " + e.Message);
                // A failed query that was not cancelled continues with no target and reports that
                // the room is gone.
                if (tok != busyToken || st != HSt.Busy) return;
            }
            if (target == null)
            {
                st = HSt.List;
                roomsT = -999f;
                Toast("A sala do convite não existe mais.", Orange, 4f);
                return;
            }
            if (target.playing)
            {
                st = HSt.List;
                roomsT = -999f;
                Toast("Partida em andamento: espere voltar para a sala de espera.", Orange);
                return;
            }
            if (target.players >= target.max)
            {
                st = HSt.List;
                roomsT = -999f;
                Toast("A sala está cheia.", Orange);
                return;
            }
            // Back to List because `JoinRoom` only starts from a non-busy state; it sets Busy
            // again with its own token.
            st = HSt.List;
            JoinRoom(target.id, inv.pass, target.slot);
        }

        // =====================================================================
        //  REDE: SALAS / SALA DE ESPERA
        //  O anfitrião é o dono da sala: decide o modo e as opções, põe robôs e
        //  começa a partida. Os clientes enviam o personagem e o pronto.
        // =====================================================================

        bool NetConnected()
        {
            // A host only needs to be listening; a client must also be connected as a client.
            return nm != null && nm.IsListening && (role == NetRole.Host || nm.IsConnectedClient);
        }

        HallModeInfo RoomInfo { get { return HallModes.Get(roomMode); } }

        /// <summary>
        /// Counts seated humans, the host included, and ignores bots.
        /// </summary>
        int Humans()
        {
            int n = 0;
            foreach (Seat s in seats) if (!s.bot) n++;
            return n;
        }

        /// <summary>
        /// Finds a human by network id; bots are skipped so a bot id can never match a client.
        /// </summary>
        Seat SeatOf(ulong id)
        {
            foreach (Seat s in seats) if (!s.bot && s.id == id) return s;
            return null;
        }

        Seat SeatAt(int seat)
        {
            // Finds whoever sits at a seat index, human or bot.
            foreach (Seat s in seats) if (s.seat == seat) return s;
            return null;
        }

        int FreeSeatIndex()
        {
            // Lowest unoccupied seat below `roomMax`, or -1 when every seat is taken.
            for (int i = 0; i < roomMax; i++) if (SeatAt(i) == null) return i;
            return -1;
        }

        void AddChat(string who, string text, bool sys)
        {
            who = who ?? ""; text = text ?? "";
            // System lines (flagged, or with no author) show the bare text; others are shown as
            // "author: text".
            chat.Add(new ChatLine { who = who, text = text, sys = sys || who.Length == 0,
                line = (sys || who.Length == 0) ? text : who + ": " + text });
            // Keeps only the newest 40 lines; adding a 41st removes the oldest one.
            if (chat.Count > ChatKeep) chat.RemoveRange(0, chat.Count - ChatKeep);
            chatVersion++;
        }

        void AddSys(string text)
        {
            AddChat("", Loc.T(text), true);
        }

        void AddSysName(string name, string text)
        {
            AddChat("", (name ?? "?") + " " + Loc.T(text), true);
        }

        static CharacterLook ParseLook(string json)
        {
            // Empty, oversized (over 6000 characters) or unparsable look data yields a random
            // look, so a seat never ends up with a null look.
            if (string.IsNullOrEmpty(json) || json.Length > 6000) return CharacterLook.Random();
            try { return JsonUtility.FromJson<CharacterLook>(json) ?? CharacterLook.Random(); }
            catch { return CharacterLook.Random(); }
        }

        void Fail(string what, Exception e)
        {
            // Logs the full exception, drops the network without a goodbye, and shows the message
            // cut to 120 characters.
            Debug.LogWarning(Log + " " + what + ": " + e);
            string msg = e.Message ?? "";
            if (msg.Length > 120) msg = msg.Substring(0, 120) + "...";
            ShutdownNet(false, false, null);
            Toast(Loc.T(what) + ": " + msg, new Color(1f, 0.55f, 0.5f), 5f, false);
        }

        string NameNow()
        {
            // The session name carries the room's listing state (number, mode, playing flag, size,
            // options, stamp, quick flag, lock, owner, title), so it must be rebuilt whenever any
            // of these change.
            return HallRooms.BuildName(roomSlot, roomMode, roomPlaying, roomMax,
                RoomInfo.Token(roomOpt), roomStamp, roomQuick,
                roomPass.Length > 0, roomOwner, roomTitle);
        }

        // =====================================================================
        //  ENTRAR / CRIAR / SAIR DA SALA
        // =====================================================================

        async void CreateRoom(int slot, HallModeId mode, string title, string pass, int max, int[] opt, bool quick)
        {
            // Refuses while busy, already in a room, inside an arena code room, or for an
            // unavailable mode; a host change reuses this path with `migrating` set.
            if (netBusy || role != NetRole.Off) return;
            if (NetSync.Online)
                { Toast("Saia da sala online da Arena (por código) antes.", new Color(1f, 0.55f, 0.5f)); return; }
            if (!HallModes.Available(mode))
                { Toast("Este modo não está disponível.", new Color(1f, 0.55f, 0.5f)); return; }
            netBusy = true;
            int tok = ++busyToken;
            st = HSt.Busy;
            busyText = migrating ? "Trocando de anfitrião…" : "Abrindo a " + HallModes.RoomName(slot) + "...";
            try
            {
                await RoomService.EnsureServices();
                nm = RoomService.EnsureManager();
                HallModeInfo info = HallModes.Get(mode);
                // Room fields are set before the session exists because `NameNow` builds the
                // listed name from them.
                roomSlot = Mathf.Clamp(slot, 1, 60);
                roomMode = mode;
                roomOwner = RoomService.Clean(myName, 14);
                roomTitle = RoomService.Clean(string.IsNullOrWhiteSpace(title) ? "Sala de " + myName : title, 24);
                roomPass = (pass ?? "").Trim();
                roomOpt = opt != null ? (int[])opt.Clone() : info.Defaults();
                // A mode option can force the player count. Otherwise the requested size is
                // clamped: for example a request of 10 with a 2 to 8 range becomes 8.
                int forced = info.MaxFor(roomOpt);
                roomMax = forced > 0 ? forced : Mathf.Clamp(max, info.minPlayers, info.maxPlayers);
                roomQuick = quick;
                roomPlaying = false;
                roomStamp = HallRooms.StampNow();
                IHostSession s = await RoomService.Create(NameNow(), info.sessionMax);
                // Cancelado enquanto esperava: larga a sessão recém-criada.
                if (tok != busyToken || st != HSt.Busy)
                {
                    RoomService.Leave(s, true, Log);
                    if (nm != null && nm.IsListening) nm.Shutdown();
                    return;
                }
                // Host seat: id 0, seat 0, order 0 and always ready, so it sorts first for any
                // later host change.
                session = s;
                role = NetRole.Host;
                myId = 0;
                seats.Clear();
                pending.Clear();
                kicks.Clear();
                joinSeq = 0;
                seats.Add(new Seat { id = myId, name = myName, look = myLook,
                    lookJson = myLookJson, ready = true, seat = 0, order = 0 });
                // A host change keeps the old chat; a fresh room starts empty.
                if (!migrating) chat.Clear(); // a troca de anfitrião mantém o papo
                hostLost = false;
                Hook();
                st = HSt.Room;
                roomVersion++;
                // The first number-collision check runs 1.5 s after opening; quick rooms also arm
                // the 30 s auto start.
                slotCheckAt = Time.unscaledTime + 1.5f;
                autoStartAt = quick ? Time.unscaledTime + QuickWait : -1f;
                if (migrating) AddChat("", Loc.T("Você agora é o anfitrião da") + " " + Loc.T(HallModes.RoomName(roomSlot)), true);
                else AddChat("", Loc.T(HallModes.RoomName(roomSlot)) + " " + Loc.T("aberta. Chame seus amigos!"), true);
                migrating = false;
                quickMode = false;
                using (NetSync.Local())
                    Sfx.Play(Snd.Blink, 0.6f, 1.15f);
            }
            catch (Exception e)
            {
                Fail("Não foi possível criar a sala", e);
                // During a host change a failed create is retried in 3 s by `RoomsUpdate`, and the
                // busy screen stays up until the 30 s deadline.
                if (migrating)
                {
                    // Troca de anfitrião: tenta de novo daqui a pouco.
                    st = HSt.Busy; migrateNextT = Time.unscaledTime + 3f;
                    busyText = "Trocando de anfitrião…";
                }
                else { quickMode = false; st = HSt.List; }
            }
            finally { netBusy = false; }
        }

        async void JoinRoom(string sessionId, string pass, int slot)
        {
            // The password is not given to the session service; it goes in the hello, and the host
            // checks it there.
            if (netBusy || role != NetRole.Off || string.IsNullOrEmpty(sessionId)) return;
            if (NetSync.Online)
                { Toast("Saia da sala online da Arena (por código) antes.", new Color(1f, 0.55f, 0.5f)); return; }
            netBusy = true;
            int tok = ++busyToken;
            st = HSt.Busy;
            if (!migrating) busyText = "Entrando na " + HallModes.RoomName(slot) + "...";
            try
            {
                await RoomService.EnsureServices();
                nm = RoomService.EnsureManager();
                ISession s = await RoomService.Join(sessionId, "");
                // A cancel or newer operation while joining leaves the just-joined session and
                // stops the manager.
                if (tok != busyToken || st != HSt.Busy)
                {
                    RoomService.Leave(s, false, Log);
                    if (nm != null && nm.IsListening) nm.Shutdown();
                    return;
                }
                session = s;
                role = NetRole.Client;
                helloSent = false;
                helloT = 0f;
                // The client stays in Busy until the first `hall.room` arrives, which is when
                // `OnRoom` moves it into the room.
                joinPass = (pass ?? "").Trim();
                seats.Clear();
                pending.Clear();
                myReady = false;
                hostLost = false;
                roomSlot = slot;
                if (!migrating) chat.Clear();
                Hook();
            }
            catch (Exception e)
            {
                Fail("Não foi possível entrar na sala", e);
                // During a host change a failed join keeps the busy screen and `MigrateFind` tries
                // again. In the quick queue the next room is tried after 1 s; otherwise the player
                // goes back to the list.
                if (migrating)
                {
                    st = HSt.Busy;
                    busyText = "Trocando de anfitrião…";
                }
                else if (quickMode)
                {
                    // Fila rápida: tenta a próxima sala.
                    st = HSt.Busy;
                    quickNextT = Time.unscaledTime + 1f;
                    busyText = "Procurando outra sala...";
                }
                else st = HSt.List;
            }
            finally { netBusy = false; }
        }

        // Desliga a rede e sai da sessão. Quem era anfitrião manda o adeus antes do shutdown.
        void ShutdownNet(bool sayBye, bool migrate, string reason)
        {
            // Does nothing when there is no role and no session.
            if (role == NetRole.Off && session == null) return;
            bool isHost = role == NetRole.Host;
            // Only a host with registered handlers and a listening manager sends the goodbye,
            // carrying the reason and whether clients should start a host change; send errors are
            // ignored.
            if (isHost && sayBye && handlers && nm != null && nm.IsListening)
            {
                string why = reason ?? ""; bool mg = migrate;
                try { SendAll(MBye, RoomService.Build(w => { w.Write(why); w.Write(mg); })); }
                catch { }
            }
            // State is cleared and handlers removed before the manager shuts down, so no callback
            // runs against a half-closed room; the session is left last.
            ISession s = session;
            session = null;
            Unhook();
            role = NetRole.Off;
            seats.Clear();
            pending.Clear();
            kicks.Clear();
            roomPlaying = false;
            autoStartAt = -1f;
            dropMsg = null; dropMigrate = false;
            myReady = false;
            try
            {
                if (nm != null && nm.IsListening) nm.Shutdown();
            }
            catch (Exception ex)
            {
                Debug.LogWarning(Log + " rede: " + ex.Message);
            }
            if (s != null) RoomService.Leave(s, isHost, Log);
        }

        // Sai da sala. O anfitrião que sai por vontade própria com gente na sala, fora da
        // partida, pede a troca de anfitrião.
        void LeaveRoom(string msg, bool userLeft)
        {
            // A host leaving by choice, outside a match, with another human present asks clients
            // to start a host change. Every other exit sends a plain goodbye when hosting, with a
            // reason that depends on whether a match is running.
            bool host = role == NetRole.Host;
            if (host && userLeft && Humans() > 1 && !roomPlaying)
                ShutdownNet(true, true, "O anfitrião saiu.");
            else
                ShutdownNet(true, false, host ? (roomPlaying ? "O anfitrião saiu no meio da partida." : "O anfitrião fechou a sala.") : "");
            st = HSt.List;
            quickMode = false;
            migrating = false;
            hostLost = false;
            roomsT = -999f;
            if (!string.IsNullOrEmpty(msg)) Toast(msg, new Color(1f, 0.8f, 0.55f), 4.5f, true);
        }

        void CancelBusy()
        {
            // Also stops the quick queue and any host change and drops a half-made connection with
            // a goodbye.
            busyToken++; // anula respostas pendentes da rede
            quickMode = false;
            migrating = false;
            if (role != NetRole.Off) ShutdownNet(true, false, "");
            st = HSt.List;
            roomsT = -999f;
        }

        void Hook()
        {
            // Falls back to the global manager when none was kept; without one there is nothing to
            // hook.
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            nm.OnClientConnectedCallback += OnConnected;
            nm.OnClientDisconnectCallback += OnDisconnected;
        }

        void Unhook()
        {
            if (nm == null) return;
            nm.OnClientConnectedCallback -= OnConnected;
            nm.OnClientDisconnectCallback -= OnDisconnected;
            // Message handlers are unregistered only if they were registered; `handlers` is then
            // false so `NetUpdate` can register again on a later room.
            if (handlers && nm.CustomMessagingManager != null)
                foreach (string name in NetMsgs)
                    nm.CustomMessagingManager.UnregisterNamedMessageHandler(name);
            handlers = false;
        }

        void Register()
        {
            // Must only run once the manager is listening and has a messaging manager; `NetUpdate`
            // checks both before calling.
            CustomMessagingManager c = nm.CustomMessagingManager;
            Reg(c, MHello, OnHello);
            Reg(c, MDeny, OnDeny);
            Reg(c, MRoom, OnRoom);
            Reg(c, MReady, OnReady);
            Reg(c, MLook, OnLook);
            Reg(c, MChat, OnChat);
            Reg(c, MStart, OnStart);
            Reg(c, MBye, OnBye);
            handlers = true;
        }

        void Reg(CustomMessagingManager c, string name, Action<ulong, BinaryReader> h)
        {
            // Every handler is wrapped by `Safe`, so all incoming messages pass through the same
            // checks.
            c.RegisterNamedMessageHandler(name, (s, r) => Safe(h, s, r));
        }

        void Safe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
        {
            // Messages arriving after leaving are ignored. The payload is copied into bytes and
            // read with a `BinaryReader`.
            if (role == NetRole.Off) return;
            try
            {
                byte[] data = RoomService.Read(reader);
                if (data == null) return;
                // The host drops oversized client payloads, and a client accepts messages only
                // from the server id.
                if (role == NetRole.Host && sender != myId && data.Length > MaxClientMsg) return;
                if (role == NetRole.Client && sender != NetworkManager.ServerClientId) return;
                using (var br = new BinaryReader(new MemoryStream(data)))
                    handler(sender, br);
            }
            catch (Exception e)
            {
                // A short or malformed payload makes a read throw; it is logged and the message
                // dropped without affecting the room.
                Debug.LogWarning(Log + " mensagem inválida: " + e.Message);
            }
        }

        void Send(string msg, ulong to, byte[] data)
        {
            RoomService.Send(nm, msg, to, data, Rel);
        }

        void ToHost(string msg, byte[] data)
        {
            Send(msg, NetworkManager.ServerClientId, data);
        }

        // Para o anfitrião: o pacote vai para todos os humanos, menos ele mesmo.
        void SendAll(string msg, byte[] data, ulong except = ulong.MaxValue)
        {
            // Bots, this peer and the optional excluded id are skipped; `ulong.MaxValue` as the
            // default excludes nobody real.
            foreach (Seat s in seats)
                if (!s.bot && s.id != myId && s.id != except) Send(msg, s.id, data);
        }

        // -------------------------------------------------------------
        //  Conexão / saída (qualquer lado)
        // -------------------------------------------------------------
        void OnConnected(ulong id)
        {
            // Only the host tracks new connections, and only for ids without a seat.
            if (role != NetRole.Host || id == myId) return;
            // Ainda não sabemos quem é: espera o "hall.hello"; se não vier em 20 s, expulsa.
            if (SeatOf(id) == null) pending[id] = Time.unscaledTime;
        }

        void OnDisconnected(ulong id)
        {
            if (role == NetRole.Off) return;
            // Host: a seated human who drops loses the seat, the running mode is told, the room is
            // notified in chat and rebroadcast. Pending entries are removed either way.
            if (role == NetRole.Host)
            {
                if (id == myId) return;
                pending.Remove(id);
                Seat s = SeatOf(id);
                if (s == null) return;
                seats.Remove(s);
                if (st == HSt.Match && activeMode != null)
                    try { activeMode.PlayerLeft(id); } catch (Exception e) { Debug.LogException(e); }
                AddSysName(s.name, "saiu da sala.");
                SendRoom();
            }
            else if (id == NetworkManager.ServerClientId || (nm != null && id == nm.LocalClientId))
            {
                // A drop of the server or of this client starts a host change, unless a deny or
                // goodbye already set its own reason, which is kept.
                if (dropMsg == null)
                {
                    dropMsg = "A conexão com a sala caiu.";
                    dropMigrate = true;
                }
            }
        }

        void NetUpdate()
        {
            if (role == NetRole.Off) return;
            float now = Time.unscaledTime;

            // Drops are handled here, outside the network callbacks, and nothing else runs this
            // frame. In a match the drop is only recorded so the match can end on its own.
            if (dropMsg != null)
            {
                string msg = dropMsg; bool mig = dropMigrate;
                dropMsg = null; dropMigrate = false;
                // A client in the waiting room starts a host change. During the quick queue or a
                // host change the busy screen stays and a retry is scheduled; any other case
                // leaves the room with the message.
                if (st == HSt.Match)
                {
                    hostLost = true;
                }
                else if (mig && st == HSt.Room && role == NetRole.Client)
                    BeginMigration();
                else if (quickMode && st == HSt.Busy)
                {
                    ShutdownNet(false, false, null);
                    st = HSt.Busy; quickNextT = now + 1f; busyText = "Procurando outra sala...";
                }
                else if (migrating && st == HSt.Busy)
                {
                    ShutdownNet(false, false, null);
                    st = HSt.Busy; migrateNextT = now + 3f;
                }
                else LeaveRoom(msg, false);
                return;
            }

            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;

            // Cliente que não recebeu a sala em 25 s: o anfitrião não respondeu.
            if (role == NetRole.Client && st == HSt.Busy)
            {
                // Unscaled delta is used so a paused time scale does not stop the timeout.
                helloT += Time.unscaledDeltaTime;
                if (helloT > 25f) { dropMsg = "O anfitrião não respondeu."; return; }
            }

            // Handlers are registered on the first frame the manager is listening, before any
            // hello is sent.
            if (!handlers && nm.IsListening && nm.CustomMessagingManager != null) Register();
            if (!handlers) return;

            if (role == NetRole.Client)
            {
                // A client sends its hello once, on the first frame it is connected, and records
                // its local id then.
                if (!helloSent && nm.IsConnectedClient)
                {
                    helloSent = true;
                    myId = nm.LocalClientId;
                    SendHello();
                }
            }
            else
            {
                HostKicks(now);
            }
        }

        void HostKicks(float now)
        {
            // Pendentes (conectados mas ainda não apresentados) que não se apresentaram.
            if (pending.Count > 0)
            {
                // At most one silent connection is moved to the kick list per frame.
                ulong gone = ulong.MaxValue;
                foreach (var kv in pending)
                    if (now - kv.Value > 20f) { gone = kv.Key; break; }
                if (gone != ulong.MaxValue)
                {
                    pending.Remove(gone);
                    kicks.Add(new KeyValuePair<ulong, float>(gone, now));
                }
            }

            // Os que estão de saída: desconecta só quem ainda está conectado.
            for (int i = kicks.Count - 1; i >= 0; i--)
            {
                // Walks backwards so removing by index does not skip entries, and only disconnects
                // ids still connected to the server.
                if (now < kicks[i].Value) continue;
                ulong id = kicks[i].Key;
                kicks.RemoveAt(i);
                try
                {
                    bool valid = false;
                    if (nm.IsServer)
                        foreach (ulong c in nm.ConnectedClientsIds)
                            if (c == id) { valid = true; break; }
                    if (valid) nm.DisconnectClient(id);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(Log + " expulsar: " + e.Message);
                }
            }
        }

        void SendHello()
        {
            // Field order must match `OnHello`'s reads: protocol, name, look JSON, password.
            // Values are copied into locals before the build callback.
            string name = myName;
            string lj = myLookJson;
            string pass = joinPass ?? "";
            ToHost(MHello, RoomService.Build(w =>
            {
                w.Write(Proto); w.Write(name ?? "Jogador"); w.Write(lj ?? ""); w.Write(pass);
            }));
        }

        void Deny(ulong who, string reason)
        {
            // The reason is sent first; the disconnect follows 2 s later from `HostKicks`.
            Send(MDeny, who, RoomService.Build(w => w.Write(reason ?? "")));
            pending.Remove(who);
            kicks.Add(new KeyValuePair<ulong, float>(who, Time.unscaledTime + 2f));
        }

        void OnHello(ulong sender, BinaryReader r)
        {
            // Checks in order: protocol, password, repeated hello from a seated player, running
            // match, human count.
            if (role != NetRole.Host || sender == myId) return;
            int version = r.ReadInt32();
            string name = RoomService.Clean(r.ReadString(), 16);
            string lj = r.ReadString();
            string pass = r.ReadString();

            if (version != Proto)
            {
                Deny(sender, "Versão diferente do jogo: atualize para entrar nesta sala.");
                return;
            }
            if (roomPass.Length > 0 && pass != roomPass)
            {
                Deny(sender, "Senha errada.");
                return;
            }

            Seat existing = SeatOf(sender);
            // A repeated hello from a seated player only refreshes the name and look and
            // rebroadcasts.
            if (existing != null)
            {
                existing.name = string.IsNullOrEmpty(name) ? "Jogador" : name;
                if (lj != existing.lookJson) { existing.lookJson = lj; existing.look = ParseLook(lj); }
                SendRoom();
                return;
            }
            if (roomPlaying) { Deny(sender, "A partida já começou. Espere voltar para a sala de espera."); return; }
            if (Humans() >= roomMax) { Deny(sender, "A sala está cheia."); return; }

            // Sala cheia de robôs: um robô sai para dar lugar ao humano.
            if (seats.Count >= roomMax) RemoveLastBot();
            // If bots filled every seat, the bot at the highest seat left first. Example: room of
            // 4 with host and 3 bots, the bot in seat 3 goes and the newcomer takes seat 3.
            int at = FreeSeatIndex();
            if (at < 0) { Deny(sender, "A sala está cheia."); return; }

            // The newcomer leaves the pending list, gets the next join order, and the room is
            // rebroadcast to everyone.
            pending.Remove(sender);
            var seat = new Seat
                { id = sender, name = string.IsNullOrEmpty(name) ? "Jogador" : name,
                  lookJson = lj, look = ParseLook(lj), seat = at, order = ++joinSeq };
            seats.Add(seat);
            AddSysName(seat.name, "entrou na sala.");
            using (NetSync.Local())
                Sfx.Play(Snd.Blink, 0.55f, 1.2f);
            SendRoom();
        }

        void OnDeny(ulong sender, BinaryReader r)
        {
            if (role != NetRole.Client) return;
            string why = r.ReadString();
            // The host's reason becomes the drop message, with no host change.
            dropMsg = string.IsNullOrEmpty(why) ? "O anfitrião recusou a entrada." : why;
            dropMigrate = false;
        }

        // hall.room (anfitrião -> todos): estado completo da sala.
        void SendRoom()
        {
            // The version rises even when not hosting so local screen texts rebuild; only a host
            // with handlers sends.
            roomVersion++;
            if (role != NetRole.Host || !handlers) return;
            int slot = roomSlot;
            int max = roomMax;
            byte mode = (byte)roomMode;
            string title = roomTitle;
            string owner = roomOwner;
            string tok = RoomInfo.Token(roomOpt);
            bool quick = roomQuick;
            bool playing = roomPlaying;
            // Sends the seconds remaining rather than a time, since each peer's unscaled clock
            // differs; -1 means no countdown.
            float left = autoStartAt > 0f ? Mathf.Max(0f, autoStartAt - Time.unscaledTime) : -1f;
            var snap = new List<Seat>(seats);
            byte[] data = RoomService.Build(w =>
            {
                w.Write(Proto);
                w.Write((byte)slot);
                w.Write(mode);
                w.Write(title ?? "");
                w.Write(owner ?? "");
                w.Write((byte)max);
                w.Write(tok);
                w.Write(quick);
                w.Write(playing);
                w.Write(left);
                w.Write((byte)snap.Count);
                foreach (Seat s in snap)
                {
                    w.Write(s.id);
                    w.Write(s.name ?? "");
                    w.Write(s.bot);
                    // The host's own seat is always sent as ready. Bytes limit slot, size, seat
                    // count and seat index to 0..255.
                    w.Write(s.ready || s.id == myId);
                    w.Write((byte)s.seat);
                    w.Write(s.order);
                    w.Write(s.lookJson ?? "");
                }
            });
            SendAll(MRoom, data);
        }

        void OnRoom(ulong sender, BinaryReader r)
        {
            // Reads in the same order `SendRoom` writes. Mode is clamped to known modes, slot to
            // 1..60 and size to 1..8, so bad values cannot index outside arrays.
            if (role != NetRole.Client) return;
            int v = r.ReadInt32();
            if (v != Proto) return;
            int newSlot = r.ReadByte();
            HallModeId newMode = (HallModeId)Mathf.Clamp((int)r.ReadByte(), 0, HallModes.All.Length - 1);
            roomTitle = r.ReadString();
            roomOwner = r.ReadString();
            int newMax = r.ReadByte();
            string newTok = r.ReadString();
            roomQuick = r.ReadBoolean();
            roomPlaying = r.ReadBoolean();
            float left = r.ReadSingle();
            // A number change by the host (for example after a collision) is announced only while
            // in the room and only for valid numbers.
            if (newSlot != roomSlot && st == HSt.Room && newSlot >= 1)
                AddChat("", Loc.T("A sala mudou para a") + " " + Loc.T(HallModes.RoomName(newSlot)), true);
            roomSlot = Mathf.Clamp(newSlot, 1, 60);
            roomMode = newMode;
            roomMax = Mathf.Clamp(newMax, 1, 8);
            roomOpt = RoomInfo.Parse(newTok);
            // The remaining seconds are turned back into a time on this peer's clock.
            autoStartAt = left >= 0f ? Time.unscaledTime + left : -1f;

            int n = r.ReadByte();
            var old = new List<Seat>(seats);
            seats.Clear();
            for (int i = 0; i < n; i++)
            {
                ulong id = r.ReadUInt64();
                string name = RoomService.Clean(r.ReadString(), 16);
                bool bot = r.ReadBoolean();
                bool ready = r.ReadBoolean();
                int seat = r.ReadByte();
                int order = r.ReadInt32();
                string lj = r.ReadString();
                // Reaproveita o `Seat` com o mesmo id: a aparência só é relida se mudou.
                Seat s = null;
                // Seat objects are reused by id and bot flag so a look is only reparsed when its
                // JSON changed; this peer's own seat uses `myLook` directly.
                foreach (Seat o in old)
                    if (o.id == id && o.bot == bot) { s = o; break; }
                if (s == null) s = new Seat { id = id, bot = bot };
                s.name = name;
                s.ready = ready;
                s.seat = seat;
                s.order = order;
                if (s.look == null || s.lookJson != lj)
                {
                    s.lookJson = lj;
                    s.look = id == myId ? myLook : ParseLook(lj);
                }
                seats.Add(s);
            }
            Seat me = SeatOf(myId);
            if (me != null) myReady = me.ready;
            roomVersion++;

            // Primeira sala recebida: entrei.
            if (st == HSt.Busy)
            {
                // The first snapshot while busy means the host admitted this client, which ends
                // the quick search or host change.
                st = HSt.Room;
                quickMode = false;
                migrating = false;
                using (NetSync.Local())
                    Sfx.Play(Snd.Blink, 0.6f, 1.2f);
                AddChat("", Loc.T("Você entrou na") + " " + Loc.T(HallModes.RoomName(roomSlot)), true);
            }
        }

        void SendReady()
        {
            // Sends the current ready flag; only clients send it.
            if (role != NetRole.Client) return;
            bool v = myReady;
            ToHost(MReady, RoomService.Build(w => w.Write(v)));
        }

        void OnReady(ulong sender, BinaryReader r)
        {
            if (role != NetRole.Host) return;
            // Ready from an unseated sender is ignored; a valid one is rebroadcast at once.
            Seat s = SeatOf(sender);
            if (s == null) return;
            s.ready = r.ReadBoolean();
            SendRoom();
        }

        // Meu personagem ou o nome mudou na sala de espera: o anfitrião aplica e reenvia a sala;
        // o cliente manda para o anfitrião.
        void OnMyLookChanged()
        {
            // Host: updates its own seat and the owner name shown in the list, then rebroadcasts.
            // Client: updates its own seat at once so the screen reacts before the host's echo,
            // and sends name and look.
            if (role == NetRole.Host)
            {
                Seat s = SeatOf(myId);
                if (s != null)
                {
                    s.name = myName;
                    s.look = myLook;
                    s.lookJson = myLookJson;
                }
                roomOwner = RoomService.Clean(myName, 14);
                SendRoom();
            }
            else if (role == NetRole.Client && handlers)
            {
                Seat old = SeatOf(myId);
                if (old != null)
                {
                    old.name = myName; old.look = myLook; old.lookJson = myLookJson;
                }
                string name = myName;
                string lj = myLookJson;
                ToHost(MLook, RoomService.Build(w => { w.Write(name ?? ""); w.Write(lj ?? ""); }));
            }
            roomVersion++;
        }

        void OnLook(ulong sender, BinaryReader r)
        {
            // Only seated senders can change their look; an empty name keeps the old one, and an
            // unchanged JSON is not reparsed.
            if (role != NetRole.Host) return;
            Seat s = SeatOf(sender);
            if (s == null) return;
            string name = RoomService.Clean(r.ReadString(), 16);
            string lj = r.ReadString();
            if (!string.IsNullOrEmpty(name)) s.name = name;
            if (lj != s.lookJson)
            {
                s.lookJson = lj;
                s.look = ParseLook(lj);
            }
            SendRoom();
        }

        // Chat ("hall.chat").
        // cliente -> anfitrião: {"", texto}; anfitrião -> todos: {autor, texto}.
        void SendChat(string text)
        {
            // Text is cleaned to 80 characters and blank messages dropped. The host adds its own
            // line locally and broadcasts it with its name; a client sends an empty author and
            // waits for the host's echo.
            text = RoomService.Clean(text, 80);
            if (text.Length == 0) return;
            if (role == NetRole.Host)
            {
                string who = myName;
                AddChat(who, text, false);
                SendAll(MChat, RoomService.Build(w => { w.Write(who); w.Write(text); }));
            }
            else if (role == NetRole.Client)
            {
                ToHost(MChat, RoomService.Build(w => { w.Write(""); w.Write(text); }));
            }
        }

        void OnChat(ulong sender, BinaryReader r)
        {
            // The author field is read from every sender but ignored on the host, which writes the
            // seat name instead, so clients cannot choose who a line appears to come from.
            string who = r.ReadString();
            string text = RoomService.Clean(r.ReadString(), 80);
            if (text.Length == 0) return;
            if (role == NetRole.Host)
            {
                // Só quem está sentado fala, e com limite de ritmo.
                Seat s = SeatOf(sender);
                if (s == null) return;
                // When the shared bucket is below one token the line is dropped silently.
                if (chatTokens < 1f) return;
                chatTokens--;
                who = s.name;
                AddChat(who, text, false);
                SendAll(MChat, RoomService.Build(w => { w.Write(who); w.Write(text); }));
            }
            else
            {
                // On clients an empty author means a system line, which plays no click.
                AddChat(who, text, string.IsNullOrEmpty(who));
                if (!string.IsNullOrEmpty(who))
                    using (NetSync.Local())
                        Sfx.Play(Snd.Click, 0.25f, 1.5f, 0.05f);
            }
        }

        void OnBye(ulong sender, BinaryReader r)
        {
            // Clients take the host's reason and host-change flag as the next drop.
            if (role != NetRole.Client) return;
            string why = r.ReadString();
            bool mig = r.ReadBoolean();
            dropMsg = string.IsNullOrEmpty(why) ? "O anfitrião fechou a sala." : why;
            dropMigrate = mig;
        }

        // -------------------------------------------------------------
        //  Comandos do anfitrião
        // -------------------------------------------------------------
        bool AllReady()
        {
            // Checks every human except the host; bots count as ready, so a host alone or with
            // only bots is always ready.
            foreach (Seat s in seats)
                if (!s.bot && s.id != myId && !s.ready) return false;
            return true;
        }

        void HostSetOpt(int i, int v)
        {
            // The new value is clamped by the option. If the options now force a player count and
            // more humans are present than that, the change is undone with a notice; otherwise the
            // room is resized.
            if (role != NetRole.Host || roomPlaying || i < 0 || i >= roomOpt.Length) return;
            HallModeInfo m = RoomInfo;
            int old = roomOpt[i];
            roomOpt[i] = m.options[i].Clamp(v);
            // Example: an option forcing 2 players with 3 humans seated reverts; with 2 humans it
            // shrinks the room to 2, removing bots first.
            int forced = m.MaxFor(roomOpt);
            if (forced > 0)
            {
                if (Humans() > forced)
                {
                    roomOpt[i] = old;
                    Toast("Tem gente demais na sala para isso.", new Color(1f, 0.7f, 0.5f));
                    return;
                }
                SetMax(forced);
            }
            UpdateRoomName();
            SendRoom();
        }

        void HostSetMax(int v)
        {
            // Size is locked while an option forces it. The lower bound is the larger of the mode
            // minimum and the humans present, so nobody is pushed out.
            if (role != NetRole.Host || roomPlaying) return;
            HallModeInfo m = RoomInfo;
            if (m.MaxFor(roomOpt) > 0) return;
            v = Mathf.Clamp(v, Mathf.Max(m.minPlayers, Humans()), m.maxPlayers);
            if (v == roomMax) return;
            SetMax(v);
            UpdateRoomName();
            SendRoom();
        }

        void SetMax(int v)
        {
            // Bots are removed from the end of the seat list until the count fits. Seated humans
            // whose seat index is now out of range move to the lowest free seat, if any.
            roomMax = v;
            // Vagas que ficaram para fora tiram os robôs do fim.
            for (int i = seats.Count - 1; i >= 0 && seats.Count > roomMax; i--)
                if (seats[i].bot) seats.RemoveAt(i);
            foreach (Seat s in seats)
                if (s.seat >= roomMax)
                {
                    int free = FreeSeatIndex();
                    if (free >= 0) s.seat = free;
                }
        }

        void HostAddBot(int seat)
        {
            // Not allowed during a match or for modes that fill bots themselves. An invalid or
            // occupied seat falls back to the lowest free one.
            if (role != NetRole.Host || roomPlaying || RoomInfo.autoBots) return;
            if (seat < 0 || seat >= roomMax || SeatAt(seat) != null) seat = FreeSeatIndex();
            if (seat < 0) return;
            // Bots get order 1000 + seat, above human join counters; the host change only
            // considers humans anyway.
            seats.Add(new Seat { id = ulong.MaxValue - (ulong)seat, name = BotName(seat), bot = true,
                ready = true, seat = seat, look = CharacterLook.Random(),
                order = 1000 + seat });
            Seat nb = seats[seats.Count - 1];
            nb.lookJson = JsonUtility.ToJson(nb.look);
            using (NetSync.Local())
                Sfx.Play(Snd.Click, 0.4f, 1.3f);
            SendRoom();
        }

        void HostRemoveBot(int seat)
        {
            if (role != NetRole.Host || roomPlaying) return;
            Seat s = SeatAt(seat);
            if (s == null || !s.bot) return;
            seats.Remove(s);
            SendRoom();
        }

        void RemoveLastBot()
        {
            // Picks the bot with the highest seat index.
            Seat pick = null;
            foreach (Seat s in seats)
                if (s.bot && (pick == null || s.seat > pick.seat)) pick = s;
            if (pick != null) seats.Remove(pick);
        }

        // Troca o time: vai para um assento vago do outro time ou troca de lugar com quem estiver lá.
        void HostSwapTeam(int seat)
        {
            // Team is seat parity. It first looks for a free seat of the other parity; if none, it
            // takes the first seat of that parity and swaps with its occupant.
            if (role != NetRole.Host || roomPlaying) return;
            Seat s = SeatAt(seat);
            if (s == null) return;
            int target = -1;
            // Example: room of 4, seat 1 moving, seats 0 and 2 taken: no free even seat, so seat
            // 0's occupant moves to 1 and this player to 0.
            for (int i = 0; i < roomMax; i++)
                if (i % 2 != seat % 2 && SeatAt(i) == null) { target = i; break; }
            if (target < 0)
            {
                for (int i = 0; i < roomMax; i++)
                    if (i % 2 != seat % 2) { target = i; break; }
                if (target < 0) return;
                Seat b = SeatAt(target);
                if (b != null) b.seat = seat;
            }
            s.seat = target;
            using (NetSync.Local())
                Sfx.Play(Snd.Click, 0.4f, 1.1f);
            SendRoom();
        }

        // -------------------------------------------------------------
        //  Início da partida (anfitrião)
        // -------------------------------------------------------------
        void HostStart(bool forced)
        {
            // Only the host starts, from the room and outside a match; `forced` skips the ready
            // check.
            if (role != NetRole.Host || roomPlaying || st != HSt.Room) return;
            if (!forced && !AllReady()) return;
            HallModeInfo m = RoomInfo;
            IHallMode mode = HallModes.Mode(roomMode);
            if (mode == null || !HallModes.Available(roomMode))
                { Toast("Este modo não está disponível.", new Color(1f, 0.55f, 0.5f)); return; }
            // Without self-filling bots, quick rooms fill every seat with bots and others fill
            // only up to the larger of 2 and the mode minimum.
            if (!m.autoBots)
            {
                // Fila rápida completa a sala inteira com robôs; as outras, até o mínimo do modo.
                int wanted = roomQuick ? roomMax : Mathf.Max(2, m.minPlayers);
                while (seats.Count < wanted && FreeSeatIndex() >= 0) AddBotQuiet();
            }
            // Roster and settings are taken after bots are added; the room is then marked playing
            // and rebroadcast before the start message, so clients already see it playing.
            List<HallPlayer> roster = BuildRoster();
            string settings = m.Settings(roomOpt);
            roomPlaying = true;
            autoStartAt = -1f;
            UpdateRoomName();
            SendRoom();
            byte modeByte = (byte)roomMode;
            var snap = new List<Seat>(seats);
            SendAll(MStart, RoomService.Build(w =>
            {
                w.Write(Proto);
                w.Write(modeByte);
                w.Write(settings);
                w.Write((byte)snap.Count);
                foreach (Seat s in snap)
                {
                    w.Write(s.id);
                    w.Write(s.name ?? "");
                    w.Write(s.bot);
                    w.Write((byte)s.seat);
                    w.Write(s.lookJson ?? "");
                }
            }));
            // The start message mirrors the roster (id, name, bot, seat, look) and `OnStart` reads
            // it in that order; the host then starts its own copy.
            BeginMatch(mode, true, true, settings, roster);
        }

        void AddBotQuiet()
        {
            // Adds a bot at the lowest free seat without sound or rebroadcast; `HostStart` sends
            // the room once after filling.
            int at = FreeSeatIndex();
            if (at < 0) return;
            CharacterLook look = CharacterLook.Random();
            seats.Add(new Seat { id = ulong.MaxValue - (ulong)at, name = BotName(at), bot = true, ready = true,
                seat = at, look = look, lookJson = JsonUtility.ToJson(look), order = 1000 + at });
        }

        List<HallPlayer> BuildRoster()
        {
            // Sorted by seat; the host's own entry uses the current look snapshot, and bots always
            // count as ready.
            var plist = new List<HallPlayer>();
            foreach (Seat s in seats)
                plist.Add(new HallPlayer
                {
                    clientId = s.id, name = s.name,
                    look = (s.id == myId && !s.bot) ? myLook : s.look,
                    bot = s.bot, ready = s.ready || s.bot, seat = s.seat
                });
            plist.Sort((a, b) => a.seat.CompareTo(b.seat));
            return plist;
        }

        void OnStart(ulong sender, BinaryReader r)
        {
            // Reads in the order `HostStart` writes. Looks are reused from stored seats whose id,
            // bot flag and JSON match, to avoid reparsing.
            if (role != NetRole.Client) return;
            int v = r.ReadInt32();
            if (v != Proto) return;
            HallModeId mode = (HallModeId)Mathf.Clamp((int)r.ReadByte(), 0, HallModes.All.Length - 1);
            string settings = r.ReadString();
            int n = r.ReadByte();
            var plist = new List<HallPlayer>();
            for (int i = 0; i < n; i++)
            {
                ulong id = r.ReadUInt64();
                string name = RoomService.Clean(r.ReadString(), 16);
                bool bot = r.ReadBoolean();
                int seat = r.ReadByte();
                string lj = r.ReadString();
                CharacterLook look = null;
                // Reaproveita o `CharacterLook` já guardado do hall.room.
                if (!bot && id == myId) look = myLook;
                else
                    foreach (Seat s in seats)
                        if (s.id == id && s.bot == bot && s.lookJson == lj) { look = s.look; break; }
                if (look == null) look = ParseLook(lj);
                plist.Add(new HallPlayer { clientId = id, name = name, look = look, bot = bot, ready = true, seat = seat });
            }
            plist.Sort((a, b) => a.seat.CompareTo(b.seat));
            roomPlaying = true;
            roomMode = mode;
            IHallMode inst = HallModes.Mode(mode);
            // A mode unknown or unavailable in this build makes the client leave instead of
            // joining the match.
            if (inst == null || !HallModes.Available(mode))
            {
                LeaveRoom("Este modo não está disponível nesta versão do jogo.", false);
                return;
            }
            BeginMatch(inst, true, false, settings, plist);
        }

        // -------------------------------------------------------------
        //  Nome da sala na lista
        // -------------------------------------------------------------
        async void UpdateRoomName()
        {
            // Only the host writes the name. A change during a write marks it dirty and the
            // running write loops once more, only while still hosting the same session.
            if (role != NetRole.Host || session == null) return;
            if (nameSaving) { nameDirty = true; return; } // a gravação em andamento repete no fim
            nameSaving = true;
            ISession s0 = session;
            try
            {
                do
                {
                    nameDirty = false;
                    await HallRooms.SetName(s0, NameNow());
                } while (nameDirty && role == NetRole.Host && session == s0);
            }
            catch (Exception e)
            {
                Debug.LogWarning(Log + " nome da sala: " + e.Message);
            }
            finally { nameSaving = false; }
        }

        // Duas salas com o mesmo número: a mais nova muda para o próximo número livre.
        async void CheckSlotCollision()
        {
            // Reads the list, marks every number taken by another room, and flags a clash if
            // another room on this number has an older stamp, or the same stamp and an id that
            // sorts lower, so only the newer room moves.
            if (slotChecking || role != NetRole.Host || session == null) return;
            slotChecking = true;
            try
            {
                List<HallRooms.Info> lst = await HallRooms.Query();
                if (role != NetRole.Host || session == null) return;
                string sid = session.Id;
                bool[] taken = new bool[61];
                bool clash = false;
                foreach (HallRooms.Info x in lst)
                {
                    if (x.id == sid) continue;
                    taken[x.slot] = true;
                    if (x.slot == roomSlot
                        && (x.stamp < roomStamp || (x.stamp == roomStamp && string.CompareOrdinal(x.id, sid) < 0)))
                        clash = true;
                }
                if (!clash) return;
                int oldSlot = roomSlot;
                int newSlot = -1;
                for (int k = 1; k <= 60; k++)
                {
                    // Searches upward from the current number and wraps. Example: old number 60, k
                    // = 1 gives (59 + 1) % 60 + 1 = 1.
                    int n = (oldSlot - 1 + k) % 60 + 1;
                    if (!taken[n] && n != oldSlot) { newSlot = n; break; }
                }
                if (newSlot < 0) return;
                roomSlot = newSlot;
                // The new number is saved to the listing, shown locally, sent to clients as a
                // system chat line, and rebroadcast.
                UpdateRoomName();
                string msg = Loc.T(HallModes.RoomName(oldSlot)) + " " + Loc.T("estava ocupada: sua sala agora é a")
                    + " " + Loc.T(HallModes.RoomName(newSlot));
                AddChat("", msg, true);
                Toast(msg, Gui.Accent, 4f, false);
                SendAll(MChat, RoomService.Build(w => { w.Write(""); w.Write(msg); }));
                SendRoom();
            }
            catch (Exception e)
            {
                Debug.LogWarning(Log + " conferir número da sala: " + e.Message);
            }
            finally { slotChecking = false; }
        }

        // -------------------------------------------------------------
        //  Troca de anfitrião: o humano que entrou primeiro reabre a sala
        //  com as mesmas opções e os outros o procuram na lista.
        // -------------------------------------------------------------
        void BeginMigration()
        {
            // The next host is the human other than the old host (id 0) with the lowest join
            // order. With no candidate the room simply closes.
            Seat next = null;
            foreach (Seat s in seats)
                if (!s.bot && s.id != NetworkHostId && (next == null || s.order < next.order)) next = s;
            if (next == null)
            {
                LeaveRoom("O anfitrião fechou a sala.", false);
                return;
            }
            migrateSlot = roomSlot;
            migrateTitle = roomTitle;
            // The password this client joined with becomes the new room's password and the
            // password others use to enter it.
            migratePass = joinPass ?? "";
            migrateMax = roomMax;
            migrateMode = roomMode;
            migrateOpt = (int[])roomOpt.Clone();
            migrateQuick = roomQuick;
            // The owner name is cleaned to 14 characters, the same length `CreateRoom` uses for
            // `roomOwner`, so `MigrateFind` can match it in the list.
            migrateHost = RoomService.Clean(next.id == myId ? myName : next.name, 14);
            migrateMe = next.id == myId;
            ShutdownNet(false, false, null);
            st = HSt.Busy;
            migrating = true;
            migrateUntil = Time.unscaledTime + 30f;
            // The new host reopens after 1.5 s; the others start searching after 4 s, then every 3
            // s, until the 30 s deadline.
            migrateNextT = Time.unscaledTime + (migrateMe ? 1.5f : 4f);
            busyText = "Trocando de anfitrião…";
            AddSys("O anfitrião saiu. Trocando de anfitrião…");
        }

        async void MigrateFind()
        {
            try
            {
                List<HallRooms.Info> lst = await HallRooms.Query();
                // Stops if the host change ended or a room was already entered while the query
                // ran. A match needs same number, same mode and the expected owner name.
                if (!migrating || role != NetRole.Off) return;
                foreach (HallRooms.Info x in lst)
                    if (x.slot == migrateSlot && x.mode == migrateMode && x.owner == migrateHost)
                    {
                        JoinRoom(x.id, migratePass, x.slot);
                        return;
                    }
            }
            catch (Exception e)
            {
                Debug.LogWarning(Log + " procurar a sala nova: " + e.Message);
            }
        }

        // -------------------------------------------------------------
        //  Fila rápida
        // -------------------------------------------------------------
        void StartQuick(HallModeId mode, int[] opt)
        {
            // Options are cloned so later edits in the dialog do not change this search. The token
            // bump drops answers from any older operation.
            if (netBusy || role != NetRole.Off) return;
            if (!HallModes.Available(mode)) return;
            quickMode = true;
            quickWantMode = mode;
            quickWantOpt = (int[])opt.Clone();
            quickTried.Clear();
            busyToken++;
            st = HSt.Busy;
            busyText = "Procurando uma sala...";
            quickNextT = 0f;
            QuickStep();
        }

        // Entra na sala esperando mais cheia que sirva; se não houver, abre uma.
        async void QuickStep()
        {
            // Picks the eligible room with the most players, ties going to the lower number.
            // Eligible: known mode, the wanted mode, waiting, not locked, not full, not tried, and
            // options that fit.
            int tok = busyToken;
            try
            {
                List<HallRooms.Info> lst = await HallRooms.Query();
                if (!quickMode || role != NetRole.Off || tok != busyToken) return;
                // If another connect is running, tries again in 1 s.
                if (netBusy) { quickNextT = Time.unscaledTime + 1f; return; }
                HallRooms.Info[] all = new HallRooms.Info[60];
                HallRooms.Fill(all, lst);
                HallModeInfo m = HallModes.Get(quickWantMode);
                HallRooms.Info best = null;
                foreach (HallRooms.Info x in all)
                {
                    if (x == null || !x.known || x.mode != quickWantMode || x.playing || x.locked
                        || x.players >= x.max || quickTried.Contains(x.id) || !m.QuickFits(quickWantOpt, x.opt)) continue;
                    if (best == null || x.players > best.players || (x.players == best.players && x.slot < best.slot))
                        best = x;
                }
                if (best != null)
                {
                    quickTried.Add(best.id);
                    busyText = "Entrando na " + HallModes.RoomName(best.slot) + "...";
                    JoinRoom(best.id, "", best.slot);
                    return;
                }
                // With no room to join, a new one opens on the first free number; if all 60 are
                // taken the search ends.
                int free = -1;
                for (int i = 0; i < all.Length; i++)
                    if (all[i] == null) { free = i + 1; break; }
                if (free < 0)
                {
                    quickMode = false;
                    st = HSt.List;
                    Toast("Todas as salas estão ocupadas. Tente de novo daqui a pouco.", new Color(1f, 0.7f, 0.5f));
                    return;
                }
                // Size comes from the options if they force it, otherwise from the mode's quick
                // size. The room opens as a quick room with the 30 s auto start.
                int max = m.MaxFor(quickWantOpt);
                if (max <= 0) max = m.quickMax;
                busyText = "Nenhuma sala esperando: abrindo a " + HallModes.RoomName(free) + "...";
                CreateRoom(free, quickWantMode, "Fila rápida", "", max, quickWantOpt, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning(Log + " fila rápida: " + e.Message);
                quickMode = false;
                st = HSt.List;
                Toast("Não foi possível procurar salas.", new Color(1f, 0.55f, 0.5f));
            }
        }

        void RoomsUpdate()
        {
            float now = Time.unscaledTime;
            // Refills the chat bucket at 1.5 tokens per second up to 5, using unscaled time.
            chatTokens = Mathf.Min(5f, chatTokens + Time.unscaledDeltaTime * 1.5f);
            // Host-change timers run only while disconnected and not connecting; past the deadline
            // the player goes back to the list.
            if (migrating && role == NetRole.Off && !netBusy)
            {
                if (now > migrateUntil)
                {
                    migrating = false;
                    st = HSt.List;
                    roomsT = -999f;
                    Toast("Não deu para trocar de anfitrião. Escolha uma sala.", new Color(1f, 0.7f, 0.5f));
                }
                else if (now >= migrateNextT)
                {
                    if (migrateMe)
                    {
                        migrateNextT = float.MaxValue;
                        CreateRoom(migrateSlot, migrateMode, migrateTitle, migratePass, migrateMax, migrateOpt, migrateQuick);
                    }
                    else
                    {
                        migrateNextT = now + 3f;
                        MigrateFind();
                    }
                }
            }
            // A quick-search retry scheduled by a failed join or a drop runs once its time comes;
            // 0 means none is scheduled.
            if (quickMode && role == NetRole.Off && !netBusy && quickNextT > 0f && now >= quickNextT)
            {
                quickNextT = 0f;
                QuickStep();
            }
            if (role == NetRole.Host && st == HSt.Room)
            {
                // Host in the waiting room: checks for number collisions every 20 s and fires the
                // auto start once when due.
                if (slotCheckAt > 0f && now >= slotCheckAt)
                {
                    slotCheckAt = now + 20f;
                    CheckSlotCollision();
                }
                if (autoStartAt > 0f && now >= autoStartAt)
                {
                    autoStartAt = -1f;
                    HostStart(true);
                }
            }
        }

        // =====================================================================
        //  TELA DA SALA DE ESPERA
        // =====================================================================
        void RebuildRoomTexts()
        {
            // Caches the banner, owner and seat-count texts; rerun when `roomVersion` moves.
            builtVersion = roomVersion;
            HallModeInfo m = RoomInfo;
            bannerText = Loc.T(HallModes.RoomName(roomSlot)) + "  •  " + Loc.T(m.upperName);
            ownerText = Loc.T("Anfitrião") + ": " + roomOwner;
            seatsText = Humans() + "/" + roomMax + " " + Loc.T("jogadores");
        }

        void DrawRoom()
        {
            if (builtVersion != roomVersion) RebuildRoomTexts();
            float sw = Gui.W, sh = Gui.H;
            HallModeInfo m = RoomInfo;
            bool host = role == NetRole.Host;

            Rect B = new Rect(40f, 24f, sw - 80f, 128f);
            Gui.SoftGlow(B, new Color(m.glow.r, m.glow.g, m.glow.b, 0.18f), 14f);
            Gui.VGrad(B, new Color(m.color.r * 0.45f, m.color.g * 0.45f, m.color.b * 0.5f, 0.92f),
                new Color(m.color2.r * 0.18f, m.color2.g * 0.18f, m.color2.b * 0.22f, 0.92f), 10f);
            Gui.WaveSheen(B, new Color(1f, 1f, 1f, 0.06f), 0.08f, 420f, 0f);
            Gui.RoundFrame(B, new Color(m.color.r, m.color.g, m.color.b, 0.6f), 1.5f, 10f);
            HallIcons.Medallion(new Rect(B.x + 16f, B.y + 12f, 104f, 104f), roomMode,
                0.6f + 0.4f * Mathf.Sin(Time.unscaledTime * 2f), 1f);
            bool oldT = Loc.Suspend; Loc.Suspend = true;
            Gui.TextFit(new Rect(B.x + 140f, B.y + 12f, B.width - 140f - 330f, 46f), bannerText, 38, Color.white, TextAnchor.MiddleLeft, 3);
            Gui.TextFit(new Rect(B.x + 142f, B.y + 60f, B.width - 140f - 330f, 30f), roomTitle, 22,
                new Color(1f, 0.92f, 0.75f), TextAnchor.MiddleLeft, 1);
            Gui.Glyph(new Rect(B.x + 142f, B.y + 97f, 16f, 16f), "crown", new Color(1f, 0.82f, 0.35f));
            Gui.TextFit(new Rect(B.x + 164f, B.y + 92f, 420f, 26f), ownerText, 16, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Loc.Suspend = oldT;

            float rx = B.xMax - 310f;
            Rect pill = new Rect(rx, B.y + 18f, 290f, 34f);
            Color stc = roomPlaying ? Orange : Green;
            Gui.RoundRect(pill, new Color(0.02f, 0.03f, 0.06f, 0.55f), 17f);
            Gui.RoundRect(new Rect(pill.x + 14f, pill.y + 12f, 10f, 10f), stc, 5f);
            Gui.TextFit(new Rect(pill.x + 32f, pill.y, pill.width - 40f, pill.height),
                roomPlaying ? "Partida em andamento" : "Esperando jogadores", 16, stc, TextAnchor.MiddleLeft, 0);
            Loc.Suspend = true;
            Gui.Text(new Rect(rx, B.y + 58f, 290f, 26f), seatsText, 16, Color.white, TextAnchor.MiddleRight, 1);
            Loc.Suspend = oldT;

            float ly = B.y + 90f;
            // The lock shows from the host's own password or, on clients, from the password used
            // to join.
            if (host ? roomPass.Length > 0 : joinPass.Length > 0)
                HallIcons.DrawLock(new Rect(B.xMax - 44f, ly, 24f, 24f), 1f);
            if (autoStartAt > 0f && !roomPlaying)
            {
                // Seconds rounded up, so the countdown reads 30 right after opening and never
                // shows 0 before starting.
                int secs = Mathf.Max(0, Mathf.CeilToInt(autoStartAt - Time.unscaledTime));
                if (secs != cdSecs)
                {
                    cdSecs = secs;
                    cdText = Loc.T("Fila rápida: começa em") + " " + secs + " s";
                }
                Loc.Suspend = true;
                Gui.Text(new Rect(rx - 120f, ly, 370f, 26f), cdText, 17, Gui.Accent, TextAnchor.MiddleRight, 1);
                Loc.Suspend = oldT;
            }
            else if (roomQuick)
                Gui.Text(new Rect(rx - 120f, ly, 370f, 26f), "Sala da Fila rápida", 15, Gui.GlassSub, TextAnchor.MiddleRight, 0);

            float top = B.yMax + 18f;
            float sideW = 400f;
            Rect side = new Rect(sw - 40f - sideW, top, sideW, sh - top - 112f);
            Rect seatsR = new Rect(40f, top, side.x - 24f - 40f, Mathf.Min(480f, (sh - top) * 0.55f));
            Rect chatR = new Rect(40f, seatsR.yMax + 16f, seatsR.width, sh - 36f - (seatsR.yMax + 16f));
            DrawSeats(seatsR, host, m);
            DrawChat(chatR);
            if (FromWorld && WorldNet.Online && chatR.height >= 90f
                && Gui.MenuButton(new Rect(chatR.xMax - 250f, chatR.y + 6f, 238f, 34f), "CONVIDAR AMIGOS", "party", 1, 14))
                OpenInvites();
            DrawRoomSide(side, host, m);

            float by = sh - 92f;
            // Leaving is a user leave, which may hand the room to another human; the method
            // returns since the room no longer exists.
            if (Gui.MenuButton(new Rect(side.x, by, 150f, 60f), "SAIR", "exit", 0, 18))
            {
                LeaveRoom(null, true);
                return;
            }
            Rect main = new Rect(side.x + 164f, by, side.width - 164f, 60f);
            if (host)
            {
                if (roomPlaying) Gui.MenuButton(main, "EM PARTIDA...", null, 0, 18);
                else if (AllReady())
                {
                    // The host sees START when all are ready, otherwise FORCE START, which calls
                    // `HostStart` with the ready check skipped.
                    if (Gui.MenuButton(main, "INICIAR", "play2", 1, 24)) HostStart(false);
                }
                else
                {
                    if (Gui.MenuButton(main, "FORÇAR INÍCIO", null, 3, 19)) HostStart(true);
                    Gui.Text(new Rect(main.x, main.y - 24f, main.width, 20f), "nem todos estão prontos", 13,
                        Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                }
            }
            else if (roomPlaying)
            {
                Gui.MenuButton(main, "AGUARDANDO A PARTIDA...", null, 0, 16);
                Gui.Text(new Rect(main.x, main.y - 24f, main.width, 20f), "os outros ainda estão jogando", 13,
                    Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            }
            else if (Gui.MenuButton(main, myReady ? "PRONTO!  (cancelar)" : "ESTOU PRONTO", null, myReady ? 2 : 1, 21))
            {
                // The local seat updates at once so the badge changes before the host's snapshot
                // confirms it.
                myReady = !myReady;
                Seat s = SeatOf(myId);
                if (s != null) s.ready = myReady;
                SendReady();
            }
        }

        void DrawSeats(Rect A, bool host, HallModeInfo m)
        {
            // Up to 4 seats per row, a second row beyond 4. Example: room of 6 gives 4 columns and
            // 2 rows, seats 4 and 5 on the second row.
            int n = Mathf.Clamp(roomMax, 1, 8);
            int cols = n <= 4 ? n : 4;
            int rows = n <= 4 ? 1 : 2;
            float cw = (A.width - 14f * (cols - 1)) / cols;
            float ch = Mathf.Min(rows == 1 ? 340f : 236f, (A.height - 14f * (rows - 1)) / rows);
            for (int i = 0; i < n; i++)
            {
                Rect r = new Rect(A.x + i % cols * (cw + 14f), A.y + i / cols * (ch + 14f), cw, ch);
                DrawSeat(r, i, SeatAt(i), host, m);
            }
        }

        void DrawSeat(Rect r, int seat, Seat s, bool host, HallModeInfo m)
        {
            bool arena = roomMode == HallModeId.Arena;
            // Team colour by seat parity; it is applied only in Arena rooms.
            Color team = MatchManager.TeamColors[seat % 2];
            bool hv = r.Contains(Event.current.mousePosition);
            float h = HoverAnimKey(200 + seat, hv);
            float footH = Mathf.Clamp(r.height * 0.34f, 76f, 104f);
            // Portrait area sits above the name footer, keeping a 2:3 shape.
            Rect cr = StageRect(r, footH * 0.42f, 8f);

            if (s == null)
            {
                Gui.RoundRect(r, new Color(1f, 1f, 1f, 0.025f + 0.03f * h), 10f);
                Gui.RoundFrame(r, arena ? new Color(team.r, team.g, team.b, 0.25f) : new Color(1f, 1f, 1f, 0.14f), 1f, 10f);
                DrawSilhouette(cr, new Color(1f, 1f, 1f, 0.045f + 0.02f * h));
                float ty = r.y + r.height * 0.36f;
                Gui.Text(new Rect(r.x, ty, r.width, 30f), "Vago", 20, new Color(1f, 1f, 1f, 0.45f), TextAnchor.MiddleCenter, 1);
                // Empty seats show a hint in self-filling modes, or an add-bot button for the host
                // outside a match.
                if (m.autoBots)
                    Gui.Text(new Rect(r.x + 8f, ty + 30f, r.width - 16f, 22f), "um robô entra aqui", 13,
                        Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                else if (host && !roomPlaying
                    && Gui.MenuButton(new Rect(r.center.x - 88f, ty + 38f, 176f, 40f), "ADICIONAR ROBÔ", "robot", 0, 14))
                    HostAddBot(seat);
                if (arena) DrawTeamTag(r, seat);
                return;
            }

            bool me = !s.bot && s.id == myId;
            bool isHost = !s.bot && s.id == NetworkHostId;
            CharacterLook look = me ? myLook : s.look;
            // Glow is the team colour in Arena, otherwise the look's accent.
            Color glow = arena ? team : look != null ? look.Accent : Gui.Electric;
            int weapon = -1;
            bool golden = false;
            // Only this player's own Arena portrait shows the favourite weapon, with its golden
            // flag.
            if (me && arena)
            {
                Profile p = Profile.Current;
                weapon = Mathf.Clamp(p.favoriteWeapon, 0, 7);
                golden = p.HasGoldenWeapon(weapon);
            }
            // The portrait is keyed by seat; the last flag is true only for ready humans.
            Texture tex = look != null
                ? stage.Get(seat, look, weapon, golden, arena ? seat % 2 : -1, glow, s.ready && !s.bot)
                : null;

            Gui.RoundRect(new Rect(r.x, r.y + 4f, r.width, r.height), new Color(0f, 0f, 0f, 0.28f), 10f);
            Gui.VGrad(r, new Color(0.14f, 0.17f, 0.25f, 0.94f), new Color(0.06f, 0.07f, 0.11f, 0.94f), 10f);
            FadeUp(new Rect(r.x + 3f, r.y + 6f, r.width - 6f, r.height * 0.6f), new Color(glow.r, glow.g, glow.b, 0.1f + 0.06f * h));
            if (tex == null)
                DrawSilhouette(cr, new Color(1f, 1f, 1f, 0.05f + 0.025f * Mathf.Sin(Time.unscaledTime * 3f)));
            DrawStageChar(cr, tex, glow, h);

            // After a ready celebration the glow grows from 0.6 to 1.2 times the portrait height
            // and fades from 0.35 to 0 alpha over 0.8 s; at 0.4 s it is 0.9 times the height at
            // alpha 0.175.
            float since = stage.SinceCelebrate(seat);
            if (since < 0.8f)
            {
                float t = since / 0.8f;
                float size = cr.height * (0.6f + 0.6f * t);
                Gui.RadialGlow(new Rect(cr.center.x - size / 2f, cr.center.y - size / 2f, size, size),
                    new Color(Green.r, Green.g, Green.b, 0.35f * (1f - t)));
            }

            if (arena) Gui.RoundRect(new Rect(r.x, r.y, r.width, 6f), team, 3f);
            else Gui.RoundRect(new Rect(r.x, r.y, r.width, 6f), new Color(m.color.r, m.color.g, m.color.b, 0.85f), 3f);
            FadeDown(new Rect(r.x, r.yMax - footH, r.width, footH), new Color(0.02f, 0.03f, 0.06f, 0.94f), 10f);
            if (arena)
                Gui.RoundRect(new Rect(r.x + 12f, r.yMax - 4f, r.width - 24f, 3f), new Color(team.r, team.g, team.b, 0.9f), 1.5f);

            bool oldT = Loc.Suspend; Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x + 10f, r.yMax - 60f, r.width - 20f, 28f), s.name, 19, Color.white, TextAnchor.MiddleCenter, 1);
            Loc.Suspend = oldT;

            if (Event.current.type == EventType.Repaint)
            {
                // Duas passadas: a primeira mede a largura das etiquetas, a segunda desenha centralizado.
                Color gold = new Color(1f, 0.85f, 0.4f);
                float by = r.yMax - 30f;
                float total = 0f;
                // Both passes advance x the same way, so the measured total centres the badges
                // exactly.
                for (int pass = 0; pass < 2; pass++)
                {
                    float x = pass == 0 ? 0f : r.center.x - total / 2f;
                    if (s.bot) Badge(pass, ref x, by, "Robô", Gui.GlassSub, "robot", false);
                    if (isHost) Badge(pass, ref x, by, "Anfitrião", Gui.Accent, "crown", false);
                    if (me) Badge(pass, ref x, by, "Você", gold, null, false);
                    if (!s.bot && !isHost)
                    {
                        if (s.ready) Badge(pass, ref x, by, "Pronto", Green, null, true);
                        else Badge(pass, ref x, by, "Escolhendo...", Gui.GlassHint, null, false);
                    }
                    // The last badge's trailing 6 px gap is not counted in the total.
                    if (pass == 0) total = Mathf.Max(0f, x - 6f);
                }
            }

            // Frame: gold for this player, green for ready humans and bots, a hover-brightened
            // white otherwise.
            Color frame = me ? new Color(1f, 0.85f, 0.4f, 0.85f)
                : (s.ready || s.bot) ? new Color(0.45f, 1f, 0.6f, 0.45f)
                : new Color(1f, 1f, 1f, 0.16f + 0.2f * h);
            Gui.RoundFrame(r, frame, me ? 2f : 1f, 10f);
            if (arena) DrawTeamTag(r, seat);

            if (host && !roomPlaying)
            {
                // Removing a bot returns at once, since the seat it drew from is gone.
                if (s.bot && Gui.GlassClose(new Rect(r.xMax - 32f, r.y + 12f, 22f, 22f)))
                {
                    HostRemoveBot(seat);
                    return;
                }
                // Team swapping is offered only in Arena rooms of 4 or more, on human seats under
                // the cursor.
                if (arena && roomMax >= 4 && !s.bot && hv
                    && Gui.MenuButton(new Rect(r.center.x - 66f, r.y + 40f, 132f, 32f), "Trocar time", null, 0, 13))
                    HostSwapTeam(seat);
            }
        }

        /// <summary>
        /// The host's id is always 0 because `CreateRoom` sets `myId` to 0; used to mark the host's
        /// seat and exclude it from the host change.
        /// </summary>
        static ulong NetworkHostId { get { return 0; } }

        static void DrawTeamTag(Rect r, int seat)
        {
            int t = seat % 2;
            Color c = MatchManager.TeamColors[t];
            Rect tag = new Rect(r.x + 10f, r.y + 12f, 74f, 20f);
            Gui.RoundRect(tag, new Color(c.r, c.g, c.b, 0.25f), 10f);
            Gui.Text(tag, t == 0 ? "Azul" : "Vermelho", 12, c, TextAnchor.MiddleCenter, 0);
        }

        void DrawChat(Rect A)
        {
            // Hidden when shorter than 90 px. Lines are drawn newest first, upward from above the
            // input, until they reach the header.
            if (A.height < 90f) return;
            Gui.GlassInset(A, 8f);
            Gui.Glyph(new Rect(A.x + 14f, A.y + 12f, 18f, 18f), "chat", Gui.Electric);
            Gui.Text(new Rect(A.x + 40f, A.y + 8f, 300f, 26f), "CHAT DA SALA", 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);

            Rect field = new Rect(A.x + 12f, A.yMax - 52f, A.width - 24f - 120f, 40f);
            float lineH = 23f;
            float y = field.y - 8f - lineH;
            bool oldT = Loc.Suspend; Loc.Suspend = true;
            for (int i = chat.Count - 1; i >= 0 && y >= A.y + 36f; i--, y -= lineH)
            {
                ChatLine c = chat[i];
                Gui.TextFit(new Rect(A.x + 16f, y, A.width - 32f, lineH), c.line, 15,
                    c.sys ? new Color(0.6f, 0.85f, 1f, 0.85f) : Color.white, TextAnchor.MiddleLeft, 1);
            }
            Loc.Suspend = oldT;

            Event e = Event.current;
            bool enter = e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                && GUI.GetNameOfFocusedControl() == "HallChat";
            if (enter) e.Use();
            chatInput = Gui.Field(field, chatInput, 80, false, "HallChat");
            // The placeholder shows only while the field is empty and unfocused.
            if (string.IsNullOrEmpty(chatInput) && GUI.GetNameOfFocusedControl() != "HallChat")
                Gui.Text(new Rect(field.x + 14f, field.y, field.width - 20f, field.height), "Escreva uma mensagem...", 15,
                    Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            // Non-short-circuit `|`, so the send button is still drawn and handled on the pass
            // where Enter was pressed.
            if ((Gui.MenuButton(new Rect(field.xMax + 8f, field.y, 112f, 40f), "ENVIAR", null, 2, 15) | enter)
                && !string.IsNullOrWhiteSpace(chatInput))
            {
                SendChat(chatInput);
                chatInput = "";
            }
        }

        void DrawRoomSide(Rect S, bool host, HallModeInfo m)
        {
            Gui.GlassPanel(S, 22f);
            float x = S.x + 22f, w = S.width - 44f, y = S.y + 16f;
            Gui.Text(new Rect(x, y, w, 26f), "OPÇÕES DA SALA", 16, Color.white, TextAnchor.MiddleLeft, 1);
            if (!host) Gui.Text(new Rect(x, y, w, 26f), "só o anfitrião muda", 12, Gui.GlassHint, TextAnchor.MiddleRight, 0);
            y += 36f;

            // Only the host outside a match edits; the player count is locked when options force
            // it.
            bool edit = host && !roomPlaying;
            int forced = m.MaxFor(roomOpt);
            int d = ValueRow(new Rect(x, y, w, 40f), "Jogadores", roomMax.ToString(), m.color, edit && forced <= 0, false);
            if (d != 0) HostSetMax(roomMax + d);
            y += 46f;

            if (roomOpt.Length == m.options.Length)
            {
                int chI = -1, chV = 0;
                y = OptionRows(x, y, w, m, roomOpt, edit, false, ref chI, ref chV) - 4f;
                if (chI >= 0) HostSetOpt(chI, chV);
            }

            if (m.autoBots)
            {
                Gui.Text(new Rect(x, y, w, 20f), "Vagas vazias viram robôs.", 13, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
                y += 26f;
            }
            else if (host && !roomPlaying)
            {
                // Fills free seats with bots, at most 8 attempts, stopping when full.
                if (Gui.MenuButton(new Rect(x, y, w, 38f), "+ COMPLETAR COM ROBÔS", "robot", 0, 14))
                    for (int i = 0; i < 8 && seats.Count < roomMax && FreeSeatIndex() >= 0; i++)
                        HostAddBot(FreeSeatIndex());
                y += 46f;
            }

            if (roomMode == HallModeId.Arena)
            {
                y += 6f;
                Gui.MenuSection(new Rect(x, y, w, 22f), "SUA ARMA");
                y += 30f;
                Profile p = Profile.Current;
                int cols = 3;
                float bw = (w - 8f * (cols - 1)) / cols;
                // Eight weapons on three columns; the profile is saved only when the selection
                // changes.
                for (int i = 0; i < 8; i++)
                {
                    Rect br = new Rect(x + i % cols * (bw + 8f), y + i / cols * 44f, bw, 38f);
                    if (Gui.Button(br, WeaponRegistry.Names[i], Gui.PanelLight, 14, p.favoriteWeapon == i) && p.favoriteWeapon != i)
                    {
                        p.favoriteWeapon = i;
                        Profile.Save();
                    }
                }
                // Rows are rounded up: (8 + 2) / 3 = 3 rows of 44 px.
                y += (8 + cols - 1) / cols * 44f + 6f;
            }

            float py = Mathf.Max(y + 8f, S.yMax - 118f);
            // The character section is skipped if there is no room for its 100 px at the bottom.
            if (py + 100f > S.yMax) return;
            Gui.MenuSection(new Rect(x, py, w, 22f), "SEU PERSONAGEM");
            Rect pic = new Rect(x, py + 30f, 72f, 72f);
            Gui.VGrad(pic, new Color(0.16f, 0.19f, 0.28f), new Color(0.07f, 0.08f, 0.12f), 10f);
            if (myLook != null)
                Gui.RadialGlow(new Rect(pic.x + 6f, pic.y + 4f, pic.width - 12f, pic.height - 8f),
                    new Color(myLook.Accent.r, myLook.Accent.g, myLook.Accent.b, 0.25f));
            Seat mine = SeatOf(myId);
            // Reuses the portrait already rendered for this player's seat, drawn cropped; without
            // one, a name avatar is drawn instead.
            Texture tex = mine != null ? stage.Peek(mine.seat) : null;
            if (tex != null && Event.current.type == EventType.Repaint)
                GUI.DrawTextureWithTexCoords(pic, tex, new Rect(0.185f, 0.52f, 0.63f, 0.42f), true);
            else if (tex == null)
            {
                bool o = Loc.Suspend; Loc.Suspend = true;
                Gui.GlassAvatar(pic, myName);
                Loc.Suspend = o;
            }
            Gui.RoundFrame(pic, new Color(1f, 0.85f, 0.4f, 0.8f), 2f, 10f);
            bool oldT = Loc.Suspend; Loc.Suspend = true;
            Gui.TextFit(new Rect(pic.xMax + 12f, py + 30f, w - 84f, 26f), myName, 18, Color.white, TextAnchor.MiddleLeft, 1);
            Loc.Suspend = oldT;

            Rect act = new Rect(pic.xMax + 12f, py + 60f, w - 84f, 40f);
            if (FromWorld)
            {
                if (WorldNet.Online)
                {
                    if (Gui.MenuButton(act, "CONVIDAR AMIGOS", "party", 1, 15)) OpenInvites();
                }
                else Gui.Text(act, "offline: sem convites", 13, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            }
            else if (Gui.MenuButton(act, "CUSTOMIZAR", "palette", 2, 15))
                onCustomize?.Invoke();
        }

        // =====================================================================
        //  LISTA DE SALAS
        // =====================================================================
        static string[] BuildNums()
        {
            // Index 0 is included so `SlotNum[slot]` works for slots 1 to 60 without offsetting.
            string[] nums = new string[61];
            for (int i = 0; i <= 60; i++) nums[i] = i.ToString("00");
            return nums;
        }

        bool Modal
        {
            // Any open dialog, busy overlay, ranking window or invite window blocks the list.
            get { return dialog != Dlg.None || st == HSt.Busy || GameRanking.WindowBoard != null || InviteModal; }
        }

        async void RefreshRooms()
        {
            // One query at a time. It fills the slot array and counts known rooms and players,
            // overall and by mode, for the tab counters.
            if (roomsBusy) return;
            roomsBusy = true;
            roomsErr = "";
            try
            {
                List<HallRooms.Info> lst = await HallRooms.Query();
                HallRooms.Fill(slots, lst);
                int rooms = 0, players = 0;
                for (int i = 0; i < modeRooms.Length; i++) modeRooms[i] = 0;
                foreach (HallRooms.Info x in slots)
                    if (x != null && x.known)
                    {
                        rooms++;
                        players += x.players;
                        modeRooms[(int)x.mode]++;
                    }
                countsText = rooms + " " + (rooms == 1 ? "sala aberta" : "salas abertas") + "  •  "
                    + players + " " + (players == 1 ? "jogador" : "jogadores");
                allTabCount = rooms.ToString();
                for (int i = 0; i < modeTabCount.Length; i++) modeTabCount[i] = modeRooms[i].ToString();
            }
            catch (Exception e)
            {
                Debug.LogWarning(Log + " lista de salas: " + e.Message);
                roomsErr = "Não foi possível carregar as salas.";
            }
            finally
            {
                roomsBusy = false;
                // Set in `finally`, so a failed query also waits 4 s before the next automatic
                // try.
                roomsT = Time.unscaledTime;
            }
        }

        void DrawBackdrop()
        {
            float sw = Gui.W, sh = Gui.H;
            float t = Time.unscaledTime;
            Gui.VGrad(new Rect(0f, 0f, sw, sh), new Color(0.04f, 0.05f, 0.11f, 0.86f), new Color(0.01f, 0.01f, 0.03f, 0.93f), 0f);
            for (int i = 0; i < HallModes.All.Length; i++)
            {
                HallModeInfo m = HallModes.All[i];
                // One drifting glow per mode, spread horizontally by index and moving slowly with
                // time.
                float cx = sw * (0.25f + 0.25f * i) + Mathf.Sin(t * 0.13f + i * 2.1f) * sw * 0.08f;
                float cy = sh * (0.35f + 0.25f * Mathf.Sin(t * 0.09f + i * 1.7f));
                float size = sh * 0.9f;
                Gui.RadialGlow(new Rect(cx - size / 2f, cy - size / 2f, size, size), new Color(m.glow.r, m.glow.g, m.glow.b, 0.07f));
            }
        }

        public static bool ArenaOnly
        {
            // True when at most one mode is available; the list then hides mode tabs and filters
            // on mode 0.
            get { return HallModes.AvailableCount() <= 1; }
        }

        static bool SinglePick
        {
            get { return ArenaOnly || HallModes.AvailableCount() <= 1; }
        }

        void DrawList()
        {
            // With a single mode the filter is pinned to 0.
            if (ArenaOnly) filter = 0;
            float sw = Gui.W, sh = Gui.H;
            bool modal = Modal;
            bool on = GUI.enabled;
            // A modal state disables the three columns while they are drawn; the previous enabled
            // state is restored after.
            if (modal) GUI.enabled = false;

            Gui.Emblem(new Rect(40f, 26f, 92f, 92f), 1f);
            Gui.Text(new Rect(146f, 30f, 900f, 56f), ArenaOnly && !FromWorld ? "MODO ARENA" : "SALÃO DE JOGOS", 46,
                Color.white, TextAnchor.UpperLeft, 3);
            Gui.Text(new Rect(150f, 88f, 900f, 28f),
                FromWorld ? "Com o seu personagem de Draziland: crie uma sala, chame os amigos ou jogue já na Fila rápida"
                : ArenaOnly ? "Crie uma sala, entre numa aberta ou jogue já na Fila rápida"
                : "Arena, Corrida e Festa: salas abertas para jogar com todo mundo",
                18, Gui.GlassSub, TextAnchor.UpperLeft, 1);

            float top = 150f;
            float bottom = sh - 36f;
            float leftW = 290f;
            // The right column widens on screens at least 1700 px wide.
            float rightW = sw >= 1700f ? 350f : 300f;
            Rect L = new Rect(40f, top, leftW, bottom - top);
            Rect R = new Rect(sw - 40f - rightW, top, rightW, bottom - top);
            Rect C = new Rect(L.xMax + 24f, top, R.x - 24f - (L.xMax + 24f), bottom - top);
            DrawLeft(L, modal);
            DrawGrid(C, modal);
            DrawRight(R, modal);
            GUI.enabled = on;
        }

        void DrawLeft(Rect L, bool modal)
        {
            float y = L.y;
            if (!ArenaOnly)
            {
                Gui.MenuSection(new Rect(L.x, L.y, L.width, 24f), "MODOS");
                y = L.y + 34f;
                if (ModeTab(new Rect(L.x, y, L.width, 58f), -1, filter == -1, modal)) { filter = -1; page = 0; }
                y += 64f;
                for (int i = 0; i < HallModes.All.Length; i++)
                {
                    if (!HallModes.Available((HallModeId)i)) continue;
                    if (ModeTab(new Rect(L.x, y, L.width, 58f), i, filter == i, modal)) { filter = i; page = 0; }
                    y += 64f;
                }
                y += 14f;
            }
            else
            {
                Gui.MenuSection(new Rect(L.x, L.y, L.width, 24f), "JOGAR");
                y = L.y + 34f;
            }

            Rect q = new Rect(L.x, y, L.width, 86f);
            if (!modal && q.Contains(Event.current.mousePosition))
                Gui.SoftGlow(q, new Color(1f, 0.8f, 0.35f, 0.3f), 10f);
            // The quick button opens its dialog only when nothing modal is open.
            if (Gui.MenuButton(q, "", null, 1, 26) && !modal) OpenQuick();
            Gui.Text(new Rect(q.x, q.y + 12f, q.width, 36f), "FILA RÁPIDA", 28, new Color(0.18f, 0.12f, 0.04f), TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(q.x, q.y + 48f, q.width, 24f), ArenaOnly ? "1x1 ou 2x2, entre e jogue já" : "escolha o modo e jogue já",
                15, new Color(0.25f, 0.17f, 0.05f, 0.9f), TextAnchor.MiddleCenter, 0);
            y += 100f;

            // Offline arena and ranking buttons show only with no filter or the mode 0 filter.
            if (filter == -1 || filter == 0)
            {
                if (Gui.MenuButton(new Rect(L.x, y, L.width, 48f), "ARENA OFFLINE", "swords", 0, 17) && !modal)
                    onArenaOffline?.Invoke();
                y += 54f;
                Gui.Text(new Rect(L.x + 4f, y, L.width - 8f, 22f), "contra robôs ou 2 jogadores no mesmo PC", 13,
                    Gui.GlassHint, TextAnchor.UpperCenter, 0);
                y += 30f;
                if (Gui.MenuButton(new Rect(L.x, y, L.width, 44f), "RANKING", "crown", 2, 17) && !modal)
                    GameRanking.Open(GameRanking.Arena);
                y += 52f;
            }

            // The help box sits at the column bottom but never above the content above it.
            float iy = Mathf.Max(y + 10f, L.yMax - 120f);
            Gui.GlassInset(new Rect(L.x, iy, L.width, 110f), 6f);
            Gui.Glyph(new Rect(L.x + 12f, iy + 12f, 18f, 18f), "info", Gui.Electric);
            Gui.Para(new Rect(L.x + 38f, iy + 10f, L.width - 50f, 96f),
                "Clique num número livre para abrir a sua sala. Salas com cadeado pedem senha.", 14, Gui.GlassSub);
        }

        bool ModeTab(Rect r, int id, bool sel, bool modal)
        {
            Event e = Event.current;
            // A tab reacts to a left mouse press inside it, consumes the event and plays a click;
            // it ignores input while modal.
            bool hv = !modal && r.Contains(e.mousePosition);
            Color c = id < 0 ? Gui.Electric : HallModes.All[id].color;
            Gui.GlassRow(r, hv, sel, 8f);
            if (sel) Gui.RoundRect(new Rect(r.x, r.y + 10f, 4f, r.height - 20f), c, 2f);
            Rect ic = new Rect(r.x + 12f, r.y + 7f, r.height - 14f, r.height - 14f);
            if (id < 0) HallIcons.MedallionAll(ic, hv || sel ? 1f : 0f, 1f);
            else HallIcons.Medallion(ic, (HallModeId)id, hv || sel ? 1f : 0f, 1f);
            string label = id < 0 ? "Todos" : HallModes.All[id].tab;
            Gui.TextFit(new Rect(ic.xMax + 12f, r.y, r.width - (ic.xMax + 12f - r.x) - 56f, r.height), label, 20,
                sel ? Color.white : new Color(1f, 1f, 1f, 0.82f), TextAnchor.MiddleLeft, 1);
            string count = id < 0 ? allTabCount : modeTabCount[id];
            if (!string.IsNullOrEmpty(count))
            {
                Rect b = new Rect(r.xMax - 50f, r.y + (r.height - 26f) / 2f, 38f, 26f);
                Gui.RoundRect(b, new Color(c.r, c.g, c.b, sel ? 0.32f : 0.14f), 13f);
                Gui.Text(b, count, 14, Color.white, TextAnchor.MiddleCenter, 0);
            }
            if (hv && e.type == EventType.MouseDown && e.button == 0)
            {
                e.Use();
                using (NetSync.Local())
                    Sfx.Play(Snd.Click, 0.5f, 1.1f);
                return true;
            }
            return false;
        }

        void DrawGrid(Rect C, bool modal)
        {
            // Columns from width, clamped to 3..6, with 4 rows per page. Example: 1000 px gives
            // floor(1012 / 208) = 4, 16 per page, 4 pages, the last covering 49 to 60.
            int cols = Mathf.Clamp(Mathf.FloorToInt((C.width + 12f) / 208f), 3, 6);
            int per = cols * 4;
            int pages = Mathf.Max(1, (60 + per - 1) / per);
            page = Mathf.Clamp(page, 0, pages - 1);
            int first = page * per + 1;
            int last = Mathf.Min(60, first + per - 1);

            Gui.Text(new Rect(C.x, C.y, 200f, 36f), "SALAS", 24, Color.white, TextAnchor.MiddleLeft, 1);
            if (pageTextPage != page || pageTextPer != per)
            {
                pageTextPage = page;
                pageTextPer = per;
                rangeText = SlotNum[first] + " – " + SlotNum[last];
                pageText = (page + 1) + "/" + pages;
            }
            Gui.Text(new Rect(C.x + 96f, C.y, 120f, 36f), rangeText, 18, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Gui.TextFit(new Rect(C.x + 200f, C.y, C.width - 200f - 210f, 36f), roomsErr.Length > 0 ? roomsErr : countsText, 16,
                roomsErr.Length > 0 ? Red : Gui.GlassSub, TextAnchor.MiddleLeft, 0);

            Rect prev = new Rect(C.xMax - 200f, C.y + 2f, 32f, 32f);
            if (ArrowAt(prev, -1, modal) && page > 0) page--;
            Gui.Text(new Rect(prev.xMax, C.y, 60f, 36f), pageText, 16, Color.white, TextAnchor.MiddleCenter, 0);
            if (ArrowAt(new Rect(prev.xMax + 60f, C.y + 2f, 32f, 32f), 1, modal) && page < pages - 1) page++;
            // Manual refresh is ignored while modal or while a query runs.
            if (Gui.MenuButton(new Rect(C.xMax - 72f, C.y, 72f, 36f), roomsBusy ? "..." : "Atualizar", null, 0, 14)
                && !modal && !roomsBusy)
                RefreshRooms();

            float gy = C.y + 48f;
            float gh = C.yMax - gy;
            float cw = (C.width - 12f * (cols - 1)) / cols;
            float ch = Mathf.Min(214f, (gh - 36f) / 4f);
            Vector2 mp = Event.current.mousePosition;
            // Reset every pass so a hover only counts when a card is under the cursor this pass.
            hoverSlot = -1;
            for (int i = 0; i < per; i++)
            {
                int slot = first + i;
                if (slot > 60) break;
                Rect r = new Rect(C.x + i % cols * (cw + 12f), gy + i / cols * (ch + 12f), cw, ch);
                bool hv = !modal && r.Contains(mp);
                if (hv) hoverSlot = slot;
                DrawCard(r, slot, slots[slot - 1], hv, modal);
            }
            // A soft tick plays on repaint when the hovered card changes to a new one.
            if (Event.current.type == EventType.Repaint)
            {
                if (hoverSlot != lastHoverSlot && hoverSlot > 0)
                    using (NetSync.Local())
                        Sfx.Play(Snd.Click, 0.12f, 1.75f, 0.05f);
                lastHoverSlot = hoverSlot;
            }
        }

        bool ArrowAt(Rect r, int dir, bool modal)
        {
            // While modal the arrows are drawn as dim circles and never react.
            if (modal)
            {
                Gui.RoundRect(r, new Color(0.2f, 0.25f, 0.34f, 0.4f), r.width / 2f);
                return false;
            }
            return Gui.ArrowButton(r, dir, Gui.Electric);
        }

        float HoverAnim(int idx, bool hv)
        {
            float v = cardHover[idx];
            // The value moves at 7 units per second only on repaint, so several events per frame
            // do not speed it up.
            if (Event.current.type == EventType.Repaint)
                cardHover[idx] = v = Mathf.MoveTowards(v, hv ? 1f : 0f, Time.unscaledDeltaTime * 7f);
            return v;
        }

        void DrawCard(Rect r, int slot, HallRooms.Info info, bool hv, bool modal)
        {
            Event e = Event.current;
            float h = HoverAnim(slot - 1, hv);
            // Hovered cards lift by up to 3 px.
            Rect c = new Rect(r.x, r.y - 3f * h, r.width, r.height);

            // Free numbers are drawn tinted by the filter's mode and open the create dialog on
            // left press.
            if (info == null)
            {
                HallModeInfo fm = filter >= 0 ? HallModes.All[filter] : null;
                Color fc = fm != null ? fm.color : Gui.Electric;
                Gui.RoundRect(c, new Color(1f, 1f, 1f, 0.025f + 0.05f * h), 8f);
                Gui.RoundFrame(c, new Color(fc.r, fc.g, fc.b, 0.1f + 0.45f * h), 1f, 8f);
                Gui.Text(new Rect(c.x, c.y + c.height * 0.18f, c.width, c.height * 0.4f), SlotNum[slot], 46,
                    new Color(1f, 1f, 1f, 0.16f + 0.4f * h), TextAnchor.MiddleCenter, 0);
                Gui.Text(new Rect(c.x, c.y + c.height * 0.6f, c.width, 24f), h > 0.5f ? "+  Criar sala" : "Livre", 15,
                    h > 0.5f ? new Color(fc.r, fc.g, fc.b, 0.95f) : new Color(1f, 1f, 1f, 0.3f), TextAnchor.MiddleCenter, 0);
                if (fm != null && h > 0.05f)
                    HallIcons.Draw(new Rect(c.x + 10f, c.y + 10f, 24f, 24f), fm.id, h * 0.8f);
                if (hv && e.type == EventType.MouseDown && e.button == 0)
                {
                    e.Use();
                    OpenCreate(slot);
                }
                return;
            }

            HallModeInfo m = HallModes.Get(info.mode);
            // Dimmed when the mode is unknown or filtered out; rooms in a match draw slightly
            // faded.
            bool dim = !info.known || (filter >= 0 && (int)info.mode != filter);
            float a = dim ? 0.28f : info.playing ? 0.78f : 1f;
            bool full = info.players >= info.max;
            if (!dim && h > 0.01f && !info.playing)
                Gui.SoftGlow(c, new Color(m.glow.r, m.glow.g, m.glow.b, 0.28f * h), 10f);
            Gui.RoundRect(new Rect(c.x, c.y + 4f, c.width, c.height), new Color(0f, 0f, 0f, 0.3f * a), 8f);
            Gui.VGrad(c, new Color(0.12f + m.color.r * 0.06f, 0.14f + m.color.g * 0.05f, 0.21f + m.color.b * 0.05f, 0.94f * a),
                new Color(0.05f, 0.06f, 0.1f, 0.94f * a), 8f);

            Rect head = new Rect(c.x, c.y, c.width, 34f);
            Color headLow = new Color(m.color2.r * 0.45f, m.color2.g * 0.45f, m.color2.b * 0.5f, 0.95f * a);
            Gui.VGrad(head, new Color(m.color.r * 0.85f, m.color.g * 0.85f, m.color.b * 0.85f, 0.95f * a), headLow, 8f);
            Gui.Rect(new Rect(c.x, head.yMax - 8f, c.width, 8f), headLow);
            if (h > 0.01f && !dim)
                Gui.WaveSheen(head, new Color(1f, 1f, 1f, 0.18f * h), 0.18f, 180f, 0f);
            Gui.Text(new Rect(head.x + 12f, head.y, 120f, head.height), HallModes.RoomName(slot), 17,
                new Color(1f, 1f, 1f, a), TextAnchor.MiddleLeft, 1);

            string status = info.playing ? "Em partida" : full ? "Cheia" : "Esperando";
            Color sc = info.playing ? Orange : full ? Red : Green;
            Rect pill = new Rect(head.xMax - 98f, head.y + 6f, 90f, 22f);
            Gui.RoundRect(pill, new Color(0.02f, 0.03f, 0.06f, 0.55f * a), 11f);
            Gui.RoundRect(new Rect(pill.x + 8f, pill.y + 7f, 8f, 8f),
                new Color(sc.r, sc.g, sc.b, a * (info.playing ? 0.6f + 0.4f * Mathf.Sin(Time.unscaledTime * 4f) : 1f)), 4f);
            Gui.TextFit(new Rect(pill.x + 20f, pill.y, pill.width - 24f, pill.height), status, 13,
                new Color(sc.r, sc.g, sc.b, a), TextAnchor.MiddleLeft, 0);

            float ms = Mathf.Min(58f, c.height * 0.3f);
            Rect med = new Rect(c.x + 12f, head.yMax + 10f, ms, ms);
            HallIcons.Medallion(med, info.mode, dim ? 0f : h, a);
            float tx = med.xMax + 10f;
            float tw = c.xMax - tx - 10f;
            Gui.TextFit(new Rect(tx, head.yMax + 6f, tw, 20f), info.known ? m.name : "Modo indisponível", 13,
                new Color(Mathf.Lerp(m.color.r, 1f, 0.35f), Mathf.Lerp(m.color.g, 1f, 0.35f), Mathf.Lerp(m.color.b, 1f, 0.35f), a),
                TextAnchor.MiddleLeft, 0);
            bool oldT = Loc.Suspend; Loc.Suspend = true;
            Gui.TextFit(new Rect(tx, head.yMax + 26f, tw, 24f), info.title, 17, new Color(1f, 1f, 1f, a), TextAnchor.MiddleLeft, 1);
            Gui.Glyph(new Rect(tx, head.yMax + 54f, 14f, 14f), "crown", new Color(1f, 0.82f, 0.35f, 0.8f * a));
            Gui.TextFit(new Rect(tx + 18f, head.yMax + 50f, tw - 18f, 22f), info.owner, 13,
                new Color(1f, 1f, 1f, 0.65f * a), TextAnchor.MiddleLeft, 0);
            Loc.Suspend = oldT;

            float sy = med.yMax + 8f;
            if (sy + 22f < c.yMax - 32f)
                Gui.TextFit(new Rect(c.x + 12f, sy, c.width - 24f, 22f), info.summary, 14,
                    new Color(0.85f, 0.9f, 1f, 0.8f * a), TextAnchor.MiddleLeft, 0);

            float fy = c.yMax - 26f;
            // One dot per seat up to 8, filled for players present.
            int dots = Mathf.Clamp(info.max, 1, 8);
            float ds = 10f, dg = 5f;
            for (int i = 0; i < dots; i++)
            {
                Rect dr = new Rect(c.x + 12f + i * (ds + dg), fy + 4f, ds, ds);
                if (i < info.players) Gui.RoundRect(dr, new Color(m.color.r, m.color.g, m.color.b, a), ds / 2f);
                else Gui.RoundFrame(dr, new Color(1f, 1f, 1f, 0.35f * a), 1f, ds / 2f);
            }
            Gui.Text(new Rect(c.x + 12f + dots * (ds + dg) + 4f, fy - 2f, 60f, 22f), info.playersText, 14,
                new Color(1f, 1f, 1f, 0.85f * a), TextAnchor.MiddleLeft, 0);
            float ix = c.xMax - 30f;
            if (info.locked)
            {
                HallIcons.DrawLock(new Rect(ix, fy - 2f, 20f, 20f), a);
                ix -= 26f;
            }
            if (info.quick)
                Gui.Glyph(new Rect(ix, fy, 16f, 16f), "star", new Color(1f, 0.85f, 0.4f, 0.85f * a));
            Gui.RoundFrame(c, new Color(m.color.r, m.color.g, m.color.b, (0.22f + 0.55f * h) * a), 1f, 8f);

            // A left press on a listed room consumes the event and tries to enter it.
            if (hv && e.type == EventType.MouseDown && e.button == 0)
            {
                e.Use();
                OnCardClick(slot, info);
            }
        }

        void OnCardClick(int slot, HallRooms.Info info)
        {
            // Unknown mode, match in progress or full room are refused with a notice; locked rooms
            // open the password dialog instead of joining.
            if (!info.known) { Toast("Esta sala é de um modo que não está disponível.", Orange); return; }
            if (info.playing) { Toast("Partida em andamento: espere voltar para a sala de espera.", Orange); return; }
            if (info.players >= info.max) { Toast("A sala está cheia.", Orange); return; }
            using (NetSync.Local())
                Sfx.Play(Snd.Click, 0.6f, 1.05f);
            if (info.locked)
            {
                passTarget = info;
                passText = "";
                dialog = Dlg.Password;
                return;
            }
            JoinRoom(info.id, "", slot);
        }

        void DrawRight(Rect R, bool modal)
        {
            // Panel height is capped at 640 px and leaves 70 px for the back button.
            Rect P = new Rect(R.x, R.y, R.width, Mathf.Min(R.height - 70f, 640f));
            Gui.GlassPanel(P, 22f);
            Gui.Text(new Rect(P.x + 20f, P.y + 14f, P.width - 40f, 24f), "SEU PERSONAGEM", 15, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            bool oldT = Loc.Suspend; Loc.Suspend = true;
            Gui.TextFit(new Rect(P.x + 20f, P.y + 38f, P.width - 40f, 36f), myName, 28, Color.white, TextAnchor.UpperLeft, 2);
            Loc.Suspend = oldT;
            DrawMyStage(new Rect(P.x + 14f, P.y + 80f, P.width - 28f, P.height - 80f - 120f));
            if (FromWorld)
            {
                Gui.Text(new Rect(P.x + 16f, P.yMax - 112f, P.width - 32f, 22f), "Seu personagem de Draziland", 14,
                    Gui.GlassHint, TextAnchor.UpperCenter, 0);
                Gui.Para(new Rect(P.x + 22f, P.yMax - 84f, P.width - 44f, 70f),
                    "Abra uma sala e use CONVIDAR AMIGOS para chamar o seu grupo e os amigos do mundo.", 14, Gui.GlassSub);
            }
            else
            {
                Gui.Text(new Rect(P.x + 16f, P.yMax - 112f, P.width - 32f, 22f), "Vale para Arena, Corrida e Festa", 14,
                    Gui.GlassHint, TextAnchor.UpperCenter, 0);
                if (Gui.MenuButton(new Rect(P.x + 20f, P.yMax - 82f, P.width - 40f, 58f), "CUSTOMIZAR", "palette", 2, 19) && !modal)
                    onCustomize?.Invoke();
            }
            if (Gui.MenuButton(new Rect(R.x, R.yMax - 56f, R.width, 52f), FromWorld ? "VOLTAR AO MUNDO" : "VOLTAR", null, 0, 18) && !modal)
                onBack?.Invoke();
        }

        void DrawBusy()
        {
            float sw = Gui.W, sh = Gui.H;
            Gui.Rect(new Rect(0f, 0f, sw, sh), new Color(0f, 0f, 0f, 0.55f));
            Rect P = new Rect(sw / 2f - 260f, sh / 2f - 110f, 520f, 220f);
            Gui.GlassPanel(P, 22f);
            float t = Time.unscaledTime;
            Vector2 center = new Vector2(P.center.x, P.y + 62f);
            // Eight dots 45 degrees apart on a 20 px circle, rotating at 4 radians per second with
            // a brightness sweep.
            for (int i = 0; i < 8; i++)
            {
                float ang = t * 4f + i * Mathf.PI / 4f;
                float alpha = 0.25f + 0.75f * Mathf.Repeat(i / 8f + t * 0.6f, 1f);
                Gui.RoundRect(new Rect(center.x + Mathf.Cos(ang) * 20f - 4f, center.y + Mathf.Sin(ang) * 20f - 4f, 8f, 8f),
                    new Color(1f, 0.85f, 0.4f, alpha), 4f);
            }
            Gui.TextFit(new Rect(P.x + 20f, P.y + 100f, P.width - 40f, 32f), busyText, 20, Color.white, TextAnchor.MiddleCenter, 1);
            // Cancel invalidates the pending operation through `CancelBusy`.
            if (Gui.MenuButton(new Rect(P.center.x - 100f, P.yMax - 66f, 200f, 48f), "CANCELAR", null, 0, 17))
                CancelBusy();
        }

        // =====================================================================
        //  JANELAS (criar sala, senha, fila rápida)
        // =====================================================================
        void OpenCreate(int slot)
        {
            createSlot = slot;
            // Starts with the filtered mode if available; falls back to Arena when the remembered
            // mode is not available.
            if (filter >= 0 && HallModes.Available((HallModeId)filter)) createMode = (HallModeId)filter;
            if (!HallModes.Available(createMode)) createMode = HallModeId.Arena;
            createTitle = "";
            createPass = "";
            dialog = Dlg.Create;
            using (NetSync.Local())
                Sfx.Play(Snd.Click, 0.6f, 1.05f);
        }

        void OpenQuick()
        {
            if (filter >= 0 && HallModes.Available((HallModeId)filter)) quickModeSel = (HallModeId)filter;
            if (!HallModes.Available(quickModeSel)) quickModeSel = HallModeId.Arena;
            dialog = Dlg.Quick;
        }

        void DrawDialog()
        {
            // Dialogs draw only on the list; Escape closes any of them.
            if (dialog == Dlg.None || st != HSt.List) return;
            float sw = Gui.W, sh = Gui.H;
            Gui.Rect(new Rect(0f, 0f, sw, sh), new Color(0f, 0f, 0f, 0.55f));
            Event e = Event.current;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                e.Use();
                dialog = Dlg.None;
                return;
            }
            switch (dialog)
            {
                case Dlg.Create: DrawCreate(); break;
                case Dlg.Password: DrawPassword(); break;
                case Dlg.Quick: DrawQuick(); break;
            }
        }

        HallModeId ModePicker(Rect r, HallModeId cur)
        {
            // Cards are laid out across available modes only; with none, the current mode is
            // returned unchanged.
            int n = HallModes.AvailableCount();
            if (n <= 0) return cur;
            float gap = 12f;
            float cw = (r.width - gap * (n - 1)) / n;
            int col = 0;
            Event e = Event.current;
            for (int i = 0; i < HallModes.All.Length; i++)
            {
                HallModeId id = (HallModeId)i;
                if (!HallModes.Available(id)) continue;
                HallModeInfo m = HallModes.All[i];
                Rect c = new Rect(r.x + col * (cw + gap), r.y, cw, r.height);
                col++;
                bool sel = id == cur;
                bool hv = c.Contains(e.mousePosition);
                // Key 100 + mode index keeps these animations apart from the seat ones.
                float h = HoverAnimKey(100 + i, hv || sel);
                if (sel) Gui.SoftGlow(c, new Color(m.glow.r, m.glow.g, m.glow.b, 0.3f), 8f);
                Gui.VGrad(c, new Color(m.color.r * (sel ? 0.4f : 0.18f), m.color.g * (sel ? 0.4f : 0.18f), m.color.b * (sel ? 0.42f : 0.2f), 0.92f),
                    new Color(0.05f, 0.06f, 0.1f, 0.92f), 8f);
                Gui.RoundFrame(c, new Color(m.color.r, m.color.g, m.color.b, sel ? 0.95f : 0.2f + 0.4f * h), sel ? 2f : 1f, 8f);
                float ms = Mathf.Min(64f, c.height - 56f);
                HallIcons.Medallion(new Rect(c.center.x - ms / 2f, c.y + 10f, ms, ms), id, h, 1f);
                Gui.TextFit(new Rect(c.x + 8f, c.y + 14f + ms, c.width - 16f, 24f), m.name, 17, Color.white, TextAnchor.MiddleCenter, 1);
                Gui.TextFit(new Rect(c.x + 8f, c.y + 38f + ms, c.width - 16f, 20f), m.tagline, 12, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                if (hv && e.type == EventType.MouseDown && e.button == 0)
                {
                    e.Use();
                    using (NetSync.Local())
                        Sfx.Play(Snd.Click, 0.55f, 1.1f);
                    cur = id;
                }
            }
            // Returns the mode clicked this pass, or the one passed in.
            return cur;
        }

        float HoverAnimKey(int key, bool on)
        {
            float v;
            animKeys.TryGetValue(key, out v);
            // Missing keys start at 0; values move only on repaint.
            if (Event.current.type == EventType.Repaint)
                animKeys[key] = v = Mathf.MoveTowards(v, on ? 1f : 0f, Time.unscaledDeltaTime * 7f);
            return v;
        }

        // Linha "rótulo  < valor >"; devolve -1/0/+1 conforme a seta clicada.
        int ValueRow(Rect row, string label, string value, Color accent, bool editable, bool userText = false)
        {
            Gui.TextFit(new Rect(row.x, row.y, row.width * 0.42f - 6f, row.height), label, 16, Color.white, TextAnchor.MiddleLeft, 1);
            float bs = Mathf.Min(34f, row.height - 4f);
            Rect right = new Rect(row.xMax - bs, row.y + (row.height - bs) / 2f, bs, bs);
            // The value box shrinks to leave room for both arrows when editable.
            Rect box = new Rect(row.x + row.width * 0.42f + (editable ? bs + 8f : 0f), row.y + (row.height - 34f) / 2f,
                row.width * 0.58f - (editable ? (bs + 8f) * 2f : 0f), 34f);
            Gui.GlassInset(box, 6f);
            bool oldT = Loc.Suspend;
            if (userText) Loc.Suspend = true;
            Gui.TextFit(new Rect(box.x + 8f, box.y, box.width - 16f, box.height), value, 15,
                new Color(1f, 0.88f, 0.58f), TextAnchor.MiddleCenter, 1);
            Loc.Suspend = oldT;
            if (!editable) return 0;
            int d = 0;
            if (Gui.ArrowButton(new Rect(box.x - bs - 8f, right.y, bs, bs), -1, accent)) d = -1;
            if (Gui.ArrowButton(right, 1, accent)) d = 1;
            return d;
        }

        static int Wrap(int v, int n)
        {
            // Wraps any integer into 0..n-1, negatives included: Wrap(-1, 3) = 2, and n = 0 gives
            // 0.
            return n > 0 ? (v % n + n) % n : 0;
        }

        float OptionRows(float x, float y, float w, HallModeInfo m, int[] opt, bool editable, bool quick, ref int chI, ref int chV)
        {
            for (int i = 0; i < m.options.Length; i++)
            {
                HallOption o = m.options[i];
                // Options with fewer than 2 values have nothing to choose and get no row.
                if (o.values.Length < 2) continue;
                string label = o.labels[o.Clamp(opt[i])];
                // In the quick dialog the "any" value is shown as "Any (label)".
                if (quick && o.quickAny >= 0 && opt[i] == o.quickAny)
                    label = "Qualquer (" + o.labels[o.quickAny] + ")";
                int d = ValueRow(new Rect(x, y, w, 42f), o.label, label, m.color, editable, false);
                if (d != 0)
                {
                    chI = i;
                    // The change is reported through `chI` and `chV` rather than applied, so the
                    // caller decides where it goes; stepping past the ends wraps around.
                    chV = Wrap(opt[i] + d, o.values.Length);
                }
                y += 50f;
            }
            return y;
        }

        void DrawCreate()
        {
            float sw = Gui.W, sh = Gui.H;
            HallModeInfo m = HallModes.Get(createMode);
            int[] opt = createOpt[(int)createMode];
            int rows = 0;
            foreach (HallOption o in m.options) if (o.values.Length > 1) rows++;
            // Height in parts: header 128, mode picker 166 if shown, name/password/players 150, 50
            // per option row, buttons 96. Example with the picker and 2 rows: 640 px.
            float ph = 128 + (SinglePick ? 0 : 166) + 150 + 50 * rows + 96;
            Rect P = new Rect(sw / 2f - 380f, Mathf.Max(20f, sh / 2f - ph / 2f), 760f, ph);
            Gui.GlassPanel(P, 22f);
            Gui.OrnateTitle(P.center.x, P.y + 38f, "CRIAR SALA", 28, 140f, 1f);
            Gui.Text(new Rect(P.x, P.y + 62f, P.width, 26f), HallModes.RoomName(createSlot), 18, Gui.Accent, TextAnchor.MiddleCenter, 1);

            float x = P.x + 40f, w = P.width - 80f, y = P.y + 104f;
            if (!SinglePick)
            {
                HallModeId pick = ModePicker(new Rect(x, y, w, 150f), createMode);
                // A mode change returns for this pass, since the layout and option arrays depend
                // on the mode.
                if (pick != createMode) { createMode = pick; return; }
                y += 166f;
            }

            Gui.Text(new Rect(x, y, w * 0.42f, 42f), "Nome da sala", 16, Color.white, TextAnchor.MiddleLeft, 1);
            createTitle = Gui.Field(new Rect(x + w * 0.42f, y + 2f, w * 0.58f, 38f), createTitle, 24, false, "HallTitle");
            if (string.IsNullOrEmpty(createTitle) && GUI.GetNameOfFocusedControl() != "HallTitle")
            {
                bool oldT = Loc.Suspend; Loc.Suspend = true;
                Gui.Text(new Rect(x + w * 0.42f + 14f, y + 2f, w * 0.58f - 20f, 38f), Loc.T("Sala de") + " " + myName, 15,
                    Gui.GlassHint, TextAnchor.MiddleLeft, 0);
                Loc.Suspend = oldT;
            }
            y += 50f;

            Gui.Text(new Rect(x, y, w * 0.42f, 42f), "Senha (opcional)", 16, Color.white, TextAnchor.MiddleLeft, 1);
            createPass = Gui.Field(new Rect(x + w * 0.42f, y + 2f, w * 0.58f, 38f), createPass, 16, true, "HallPass");
            y += 50f;

            // When options force the size, the row only shows it; otherwise the chosen size is
            // clamped to the mode range and adjustable.
            int forced = m.MaxFor(opt);
            int mi = (int)createMode;
            if (forced > 0)
                ValueRow(new Rect(x, y, w, 42f), "Jogadores", forced + "  •  " + Loc.T("vagas vazias viram robôs"), m.color, false, true);
            else
            {
                createMax[mi] = Mathf.Clamp(createMax[mi], m.minPlayers, m.maxPlayers);
                int d = ValueRow(new Rect(x, y, w, 42f), "Jogadores", createMax[mi].ToString(), m.color, true, false);
                if (d != 0) createMax[mi] = Mathf.Clamp(createMax[mi] + d, m.minPlayers, m.maxPlayers);
            }
            y += 50f;

            int chI = -1, chV = 0;
            // Options edit the per-mode array in place, so they persist for the next time this
            // mode is picked.
            OptionRows(x, y, w, m, opt, true, false, ref chI, ref chV);
            if (chI >= 0) opt[chI] = chV;

            if (Gui.MenuButton(new Rect(P.xMax - 40f - 260f, P.yMax - 76f, 260f, 56f), "CRIAR SALA", "plus", 1, 20))
            {
                dialog = Dlg.None;
                // The forced size wins over the stored choice.
                int max = forced > 0 ? forced : createMax[mi];
                CreateRoom(createSlot, createMode, createTitle, createPass, max, opt, false);
            }
            if (Gui.MenuButton(new Rect(P.x + 40f, P.yMax - 76f, 200f, 56f), "CANCELAR", null, 0, 18))
                dialog = Dlg.None;
        }

        void DrawPassword()
        {
            HallRooms.Info target = passTarget;
            // Without a target the dialog closes itself.
            if (target == null) { dialog = Dlg.None; return; }
            float sw = Gui.W, sh = Gui.H;
            Rect P = new Rect(sw / 2f - 280f, sh / 2f - 150f, 560f, 300f);
            Gui.GlassPanel(P, 22f);
            HallIcons.DrawLock(new Rect(P.center.x - 22f, P.y + 18f, 44f, 44f), 1f);
            Gui.Text(new Rect(P.x, P.y + 70f, P.width, 30f), HallModes.RoomName(target.slot), 24, Color.white, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(P.x, P.y + 102f, P.width, 24f), "Esta sala tem senha.", 16, Gui.GlassSub, TextAnchor.MiddleCenter, 0);

            Event e = Event.current;
            bool enter = e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                && GUI.GetNameOfFocusedControl() == "HallJoinPass";
            if (enter) e.Use();
            passText = Gui.Field(new Rect(P.x + 60f, P.y + 138f, P.width - 120f, 44f), passText, 16, true, "HallJoinPass");
            // Non-short-circuit `|` so the button still draws when Enter is pressed; the typed
            // password goes with the join.
            if (Gui.MenuButton(new Rect(P.xMax - 60f - 200f, P.yMax - 76f, 200f, 54f), "ENTRAR", null, 1, 20) | enter)
            {
                dialog = Dlg.None;
                JoinRoom(target.id, passText, target.slot);
            }
            if (Gui.MenuButton(new Rect(P.x + 60f, P.yMax - 76f, 180f, 54f), "CANCELAR", null, 0, 18))
                dialog = Dlg.None;
        }

        void DrawQuick()
        {
            float sw = Gui.W, sh = Gui.H;
            HallModeInfo m = HallModes.Get(quickModeSel);
            int[] opt = quickOpt[(int)quickModeSel];
            int rows = 0;
            foreach (HallOption o in m.options) if (o.values.Length > 1) rows++;
            // Height: header 128, picker 166 if shown, 50 per option row, 70 for the note, 96 for
            // buttons.
            float ph = 128 + (SinglePick ? 0 : 166) + 50 * rows + 70 + 96;
            Rect P = new Rect(sw / 2f - 380f, Mathf.Max(20f, sh / 2f - ph / 2f), 760f, ph);
            Gui.GlassPanel(P, 22f);
            Gui.OrnateTitle(P.center.x, P.y + 38f, "FILA RÁPIDA", 28, 140f, 1f);
            Gui.Text(new Rect(P.x, P.y + 62f, P.width, 26f), SinglePick ? "Escolha as opções" : "Escolha o modo e as opções", 16,
                Gui.GlassSub, TextAnchor.MiddleCenter, 0);

            float x = P.x + 40f, w = P.width - 80f, y = P.y + 104f;
            if (!SinglePick)
            {
                HallModeId pick = ModePicker(new Rect(x, y, w, 150f), quickModeSel);
                if (pick != quickModeSel) { quickModeSel = pick; return; }
                y += 166f;
            }
            int chI = -1, chV = 0;
            y = OptionRows(x, y, w, m, opt, true, true, ref chI, ref chV);
            // Changes go into the per-mode quick array, which `StartQuick` clones.
            if (chI >= 0) opt[chI] = chV;
            Gui.Para(new Rect(x, y + 4f, w, 60f), m.autoBots
                ? "Entra numa sala esperando com vaga (as mais cheias primeiro). Se não tiver, abre uma: começa sozinha em 30 s e robôs ocupam as vagas vazias."
                : "Entra numa sala esperando com vaga (as mais cheias primeiro). Se não tiver, abre uma: começa sozinha em 30 s, com robôs completando a sala.",
                14, Gui.GlassSub);

            if (Gui.MenuButton(new Rect(P.xMax - 40f - 270f, P.yMax - 76f, 270f, 56f), "PROCURAR SALA", "swords", 1, 20))
            {
                dialog = Dlg.None;
                StartQuick(quickModeSel, opt);
            }
            if (Gui.MenuButton(new Rect(P.center.x - 115f, P.yMax - 76f, 230f, 56f), "JOGAR OFFLINE", null, 0, 17))
            {
                dialog = Dlg.None;
                StartOffline(quickModeSel, opt);
            }
            if (Gui.MenuButton(new Rect(P.x + 40f, P.yMax - 76f, 170f, 56f), "CANCELAR", null, 0, 18))
                dialog = Dlg.None;
        }

        void DrawToast()
        {
            float left = toastUntil - Time.unscaledTime;
            if (left <= 0f || string.IsNullOrEmpty(toast)) return;
            // Alpha stays at 1 until the last 0.4 s, then falls to 0. Width follows the text plus
            // 60 px, capped at screen width minus 80.
            float a = Mathf.Clamp01(left / 0.4f);
            float w = Mathf.Min(Gui.W - 80f, Gui.TextWidth(toast, 18) + 60f);
            Rect r = new Rect(Gui.W / 2f - w / 2f, 24f, w, 44f);
            Gui.RoundRect(new Rect(r.x, r.y + 3f, r.width, r.height), new Color(0f, 0f, 0f, 0.35f * a), 22f);
            Gui.RoundRect(r, new Color(0.06f, 0.08f, 0.13f, 0.92f * a), 22f);
            Gui.RoundFrame(r, new Color(toastColor.r, toastColor.g, toastColor.b, 0.7f * a), 1.5f, 22f);
            bool oldT = Loc.Suspend; Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x + 20f, r.y, r.width - 40f, r.height), toast, 18,
                new Color(toastColor.r, toastColor.g, toastColor.b, a), TextAnchor.MiddleCenter, 1);
            Loc.Suspend = oldT;
        }

        // =====================================================================
        //  RETRATOS DOS PERSONAGENS
        // =====================================================================
        void LateUpdate()
        {
            // Advances the portrait renderer once per frame, after `Update`.
            stage.Tick();
        }

        void OnDisable()
        {
            // Portraits are released whenever the component is disabled.
            stage.Clear();
        }

        static Rect StageRect(Rect r, float bottomPad, float topPad)
        {
            // Fits a 2:3 area between the pads; if too wide, it is fitted to the width instead.
            // Example: 200x300 with pads 30 and 8 gives height 262 and width about 175.
            float h = Mathf.Max(8f, r.height - topPad - bottomPad);
            float w = h * StageAspect;
            if (w > r.width - 8f)
            {
                w = Mathf.Max(8f, r.width - 8f);
                h = w / StageAspect;
            }
            return new Rect(r.center.x - w * 0.5f, r.yMax - bottomPad - h, w, h);
        }

        static Texture2D FadeTex()
        {
            // Row 0 is fully opaque and row 31 transparent, with a smooth curve; clamped and
            // bilinear so it stretches without seams.
            if (fadeTex != null) return fadeTex;
            fadeTex = new Texture2D(1, 32, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave
            };
            for (int i = 0; i < 32; i++)
                fadeTex.SetPixel(0, i, new Color(1f, 1f, 1f, Mathf.SmoothStep(1f, 0f, i / 31f)));
            fadeTex.Apply();
            return fadeTex;
        }

        static void FadeDown(Rect r, Color c, float radius)
        {
            // Draws the gradient as stored, with rounded corners no larger than half the smaller
            // side.
            if (Event.current.type != EventType.Repaint) return;
            GUI.DrawTexture(r, FadeTex(), ScaleMode.StretchToFill, true, 0f, c, 0f,
                Mathf.Min(radius, Mathf.Min(r.width, r.height) / 2f));
        }

        static void FadeUp(Rect r, Color c)
        {
            if (Event.current.type != EventType.Repaint) return;
            Color old = GUI.color;
            GUI.color = c;
            // Same gradient with the vertical texture coordinates flipped, so it runs the opposite
            // way to `FadeDown`.
            GUI.DrawTextureWithTexCoords(r, FadeTex(), new Rect(0f, 1f, 1f, -1f));
            GUI.color = old;
        }

        static void DrawStageChar(Rect cr, Texture tex, Color glow, float hover)
        {
            if (Event.current.type != EventType.Repaint) return;
            // A wide soft glow behind the character and a flat floor glow 12% above the bottom,
            // then the texture if there is one.
            float floor = cr.yMax - cr.height * 0.12f;
            Gui.RadialGlow(new Rect(cr.center.x - cr.width * 0.75f, cr.y + cr.height * 0.02f, cr.width * 1.5f, cr.height * 0.95f),
                new Color(glow.r, glow.g, glow.b, 0.14f + 0.08f * hover));
            float sw = cr.width * 1.25f;
            Gui.RadialGlow(new Rect(cr.center.x - sw / 2f, floor - cr.height * 0.07f, sw, cr.height * 0.16f),
                new Color(glow.r, glow.g, glow.b, 0.5f));
            if (tex != null) GUI.DrawTexture(cr, tex, ScaleMode.ScaleToFit, true);
        }

        static void DrawSilhouette(Rect cr, Color c)
        {
            if (Event.current.type != EventType.Repaint) return;
            // Placeholder figure scaled to 72% of the area height: head, body, two arms and two
            // legs as rounded boxes standing on the same floor line as portraits.
            float floor = cr.yMax - cr.height * 0.12f;
            float h = cr.height * 0.72f;
            float cx = cr.center.x;
            float top = floor - h;
            float head = h * 0.27f;
            float body = top + head + h * 0.02f;
            float legs = top + head + h * 0.33f;
            Gui.RadialGlow(new Rect(cx - h * 0.35f, floor - h * 0.06f, h * 0.7f, h * 0.12f), new Color(c.r, c.g, c.b, c.a * 2.5f));
            Gui.RoundRect(new Rect(cx - head / 2f, top, head, head), c, head * 0.3f);
            Gui.RoundRect(new Rect(cx - h * 0.15f, body, h * 0.3f, h * 0.3f), c, h * 0.04f);
            Gui.RoundRect(new Rect(cx - h * 0.235f, body + h * 0.01f, h * 0.07f, h * 0.28f), c, h * 0.03f);
            Gui.RoundRect(new Rect(cx + h * 0.165f, body + h * 0.01f, h * 0.07f, h * 0.28f), c, h * 0.03f);
            Gui.RoundRect(new Rect(cx - h * 0.13f, legs, h * 0.115f, floor - legs), c, h * 0.03f);
            Gui.RoundRect(new Rect(cx + h * 0.015f, legs, h * 0.115f, floor - legs), c, h * 0.03f);
        }

        // Etiqueta do assento: a passada 0 só mede, a 1 desenha.
        static void Badge(int pass, ref float x, float y, string text, Color c, string glyph, bool check)
        {
            // Width is the translated text width plus padding, larger when an icon is shown. Pass
            // 0 only measures; both passes advance x by width plus 6.
            bool icon = glyph != null || check;
            float w = Gui.TextWidth(Loc.T(text), 13) + (icon ? 40f : 22f);
            if (pass == 1)
            {
                Rect b = new Rect(x, y, w, 22f);
                Gui.RoundRect(b, new Color(c.r * 0.22f, c.g * 0.22f, c.b * 0.22f, 0.8f), 11f);
                Gui.RoundFrame(b, new Color(c.r, c.g, c.b, 0.55f), 1f, 11f);
                float tx = b.x + 10f;
                if (check)
                {
                    HallIcons.DrawCheck(new Rect(b.x + 5f, b.y + 2f, 18f, 18f), 1f);
                    tx = b.x + 26f;
                }
                else if (glyph != null)
                {
                    Gui.Glyph(new Rect(b.x + 8f, b.y + 4f, 14f, 14f), glyph, c);
                    tx = b.x + 26f;
                }
                Gui.Text(new Rect(tx, b.y, b.xMax - tx - 4f, b.height), text, 13, c, TextAnchor.MiddleLeft, 0);
            }
            x += w + 6f;
        }

        void DrawMyStage(Rect pv)
        {
            if (myLook == null) return;
            Profile p = Profile.Current;
            // The favourite weapon is clamped to 0..7 before use. Key 8 lies past the seat keys 0
            // to 7, so this preview never shares a seat's portrait.
            int weapon = Mathf.Clamp(p.favoriteWeapon, 0, 7);
            Texture tex = stage.Get(8, myLook, weapon, p.HasGoldenWeapon(weapon), -1, myLook.Accent, false);
            Rect cr = StageRect(pv, 0f, 0f);
            if (tex == null)
                DrawSilhouette(cr, new Color(1f, 1f, 1f, 0.05f + 0.025f * Mathf.Sin(Time.unscaledTime * 3f)));
            DrawStageChar(cr, tex, myLook.Accent, 0f);
        }

        // =====================================================================
        //  TIPOS
        // =====================================================================
        class InviteRow
        {
            /// <summary>
            /// One invite list row: name, tag, online flag and whether the name came from the
            /// party.
            /// </summary>
            public string name;
            public string tag;
            public bool online;
            public bool party;
        }

        /// <summary>
        /// One room seat, human or bot. `id` is the network id or a bot id, `seat` the position
        /// 0..roomMax-1, `order` the join order used for host changes.
        /// </summary>
        class Seat
        {
            public ulong id;
            public CharacterLook look;
            public bool bot;
            public bool ready;
            public int seat;
            public int order;
            public string name = "?";
            public string lookJson = "";
            public string label = "";
        }

        /// <summary>
        /// One chat entry with its display line built once in `AddChat`.
        /// </summary>
        struct ChatLine
        {
            public string who;
            public string text;
            public string line;
            public bool sys;
        }

        /// <summary>
        /// Which list dialog is open; None means the list takes input.
        /// </summary>
        enum Dlg
        {
            None,
            Create,
            Password,
            Quick
        }

        /// <summary>
        /// Screen state driving `Draw`, `Update` and which network branches apply.
        /// </summary>
        enum HSt
        {
            List,
            Busy,
            Room,
            Match
        }

        /// <summary>
        /// This peer's room role; Off means no session and all handlers ignore messages.
        /// </summary>
        enum NetRole
        {
            Off,
            Host,
            Client
        }
    }
}
