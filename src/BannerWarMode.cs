/*
 * Runs a team minigame match. It reads the room's settings and roster, builds a list of seats
 * (humans first, then robots in the empty slots), forms teams, and then plays a series of rounds.
 * In each round a minigame is drawn, handed to MgRunner, and its team ranking is turned into
 * points. The host, or an offline game, drives the phase machine in Update (Teams or Reveal, Next,
 * Game, Score, and finally Final). Online clients only mirror it: they send hellos until a roster
 * message arrives, then apply the host's state messages, which line up with the seats by index.
 * Between games the standing square and the per-phase HUD are drawn, and EndMatch tears everything
 * down and reports through MatchOver.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;

namespace SelvaNex
{
    // Minigame mode 5 — "GUERRA DOS ESTANDARTES" (team play). Players form 2 to 4 teams of
    // 1..4 and play a sequence of team minigames drawn from the chosen pool. Missing seats
    // are filled with robots so every team has the same size. After each game the team's
    // ranking in that game gives it points; the round MVP comes from the minigame's result.
    //
    // Points rule: "3-2-1" gives teamCount - rank points (with 2 teams: 3 for the winner,
    // 1 for the other), "win" gives 1 point only to the game's winner, "double" is like
    // 3-2-1 but the last round counts double.
    //
    // Visuals: before the match and between games the players stand in a square with one
    // bastion per team and the camera orbiting it; when the match ends the winning team
    // goes to a victory podium.
    public class BannerWarMode : MonoBehaviour, IHallMode
    {
        // ---------------- contract ----------------
        public static bool Available { get { return Released || Application.isEditor; } }
        public const int HallIdValue = 5;
        /// <summary>
        /// The first Awake sets this single live instance and OnDestroy clears it. Hall and Active
        /// read through it, so they give null and false before Awake or after the object is
        /// destroyed.
        /// </summary>
        public static BannerWarMode I;
        public static IHallMode Hall { get { return I; } }
        public HallModeId Id { get { return HallModeId.Estandartes; } }
        /// <summary>
        /// The running flag is set in EnterEnv and cleared in ExitEnv, so the mode counts as active
        /// from either Begin call until the match ends.
        /// </summary>
        public static bool Active { get { return I != null && I.running; } }
        /// <summary>
        /// EndMatch invokes this once. It passes true when play goes back to the room (offline, the
        /// host, or a client told "bye") and false when a client leaves the room or the host's room
        /// is lost.
        /// </summary>
        public Action<bool> MatchOver { get; set; }
        public const string DisplayName = "Guerra dos Estandartes";
        public static readonly bool Released = true;
        /// <summary>
        /// This caps the seat list. It also sizes the per-seat stage arrays and sets the number of
        /// lightstones in the square's ring, so raising it affects all three.
        /// </summary>
        public const int MaxSeats = 16;
        /// <summary>
        /// Indexed by team number 0..3, in the same order as the colors TeamColor returns. The
        /// array is passed whole to each minigame, so team 0 is the same team on every screen.
        /// </summary>
        public static readonly string[] TeamNames = { "Ordem do Céu", "Legião Rubra", "Guarda Verdejante", "Coroa Dourada" };
        /// <summary>
        /// A filler robot with no name from the roster is called "Bot " plus the entry at its seat
        /// index modulo the array length, so seat 3 always gets the fourth entry.
        /// </summary>
        private static readonly string[] BotNames = { "Pipoca", "Trovinha", "Lumi", "Faísca", "Brisa", "Pudim",
            "Cometa", "Biscoito", "Garoa", "Bolota", "Fagulha", "Pingo", "Tufão", "Cocada", "Vagalume", "Neblina" };

        /// <summary>
        /// Builds the mode's menu description. The strings in each option's values are what
        /// ParseSettings later reads back, and def is an index into values (the default team size,
        /// index 1, means "2").
        /// </summary>
        public static HallModeInfo HallInfo()
        {
            // Pool choices: all minigames, only combat, only challenges, or one single
            // team minigame (listed by its index).
            List<string> list = new List<string> { "all", "combat", "challenge" };
            List<string> listNames = new List<string> { "Todos os minigames", "Só combate", "Só desafios" };
            // Scans the nine registry slots. Slots 3 and 8 are skipped when MgRegistry.Enabled
            // says no. Slot 3, when enabled, is listed without a teamPlay check, while every other
            // slot needs teamPlay. Each kept slot adds its index as the value, for example "2",
            // and its registry name as the label.
            for (int i = 0; i < 9; i++)
            {
                if ((i == 3 || i == 8) && !MgRegistry.Enabled(i)) continue;
                if (i != 3 && !MgRegistry.Get(i).teamPlay) continue;
                list.Add(i.ToString());
                listNames.Add(MgRegistry.Get(i).name);
            }
            return new HallModeInfo
            {
                id = HallModeId.Estandartes, code = 'G', name = DisplayName, tab = "Estandartes",
                tagline = "Minigames por times, de 1 a 4 por time",
                color = VoxelFactory.Hex("4aa8ff"), color2 = VoxelFactory.Hex("ff5a6a"), glow = VoxelFactory.Hex("ffd04a"),
                minPlayers = 1, maxPlayers = 8, defMax = 4, quickMax = 4, sessionMax = 8,
                options = new[]
                {
                    new HallOption { key = "teams", label = "Times", values = new[] { "2", "3", "4" },
                        labels = new[] { "2 times", "3 times", "4 times" }, def = 0, quickMatch = true },
                    new HallOption { key = "size", label = "Por time", values = new[] { "1", "2", "3", "4" },
                        labels = new[] { "1 por time", "2 por time", "3 por time", "4 por time" }, def = 1, quickMatch = true },
                    new HallOption { key = "pick", label = "Montagem", values = new[] { "random", "lobby" },
                        labels = new[] { "Times aleatórios", "Montar times na sala" }, def = 0 },
                    new HallOption { key = "list", label = "Minigames", values = list.ToArray(), labels = listNames.ToArray(), def = 0,
                        quickMatch = true, quickAny = 0 },
                    new HallOption { key = "rounds", label = "Rodadas", values = new[] { "3", "5", "7" },
                        labels = new[] { "3 rodadas", "5 rodadas", "7 rodadas" }, def = 1 },
                    new HallOption { key = "points", label = "Pontos", values = new[] { "321", "win", "double" },
                        labels = new[] { "Pontos 3-2-1", "Só o vencedor pontua", "Última rodada vale dobro" }, def = 0, summary = false },
                    new HallOption { key = "bot", label = "Robôs", values = new[] { "0", "1", "2" },
                        labels = new[] { "Robôs fáceis", "Robôs normais", "Robôs difíceis" }, def = 1, summary = false },
                },
                upperName = DisplayName.ToUpperInvariant(),
                nameAndTab = DisplayName,
            };
        }

        /// <summary>
        /// Keeps only the non-null entries and sorts them by their room seat, so seat building and
        /// the host's wait for hellos always go through players in the same order.
        /// </summary>
        void CopyRoster(IReadOnlyList<HallPlayer> roster)
        {
            hallRoster.Clear();
            if (roster != null)
                for (int i = 0; i < roster.Count; i++) if (roster[i] != null) hallRoster.Add(roster[i]);
            hallRoster.Sort((a, b) => (a.seat).CompareTo(b.seat));
        }

        /// <summary>
        /// Finds a human roster entry by network client id. OnRoster uses it to rebuild a remote
        /// player's look. It returns null for unknown ids, and robots are never matched.
        /// </summary>
        HallPlayer RosterOf(ulong id)
        {
            foreach (HallPlayer p in hallRoster) if (!p.bot && p.clientId == id) return p;
            return null;
        }

        /// <summary>
        /// Order matters here. A match still running is torn down first, the environment and stage
        /// are built, then the settings and roster are read. Seats are not built yet: the host
        /// builds them in HostBeginOnline once hellos arrive, and a client gets them from the
        /// roster message.
        /// </summary>
        public void BeginOnline(bool isHost, string settings, IReadOnlyList<HallPlayer> roster)
        {
            if (running) { NetShutdown(); ExitEnv(); }
            EnterEnv();
            ParseSettings(settings);
            CopyRoster(roster);
            online = true; host = isHost;
            nm = RoomService.EnsureManager();
            // The host takes id 0 and a client takes its own Netcode id. Seat owners and the
            // sender checks in NetSafe are compared against these ids.
            myId = isHost ? 0UL : nm.LocalClientId;
            // Only the host's value counts. A client overwrites it from the roster message, so
            // robot looks made by BotLook agree on every machine.
            seed = rng.Next(1, 1000000);
            seats.Clear(); mySeat = -1; lastBegun = -1; started = false;
            NetBegin();
            // Joining only shows the loading text until NetUpdate starts the host flow or a roster
            // reaches a client.
            st = WSt.Joining;
            phaseT = 0f;
        }

        /// <summary>
        /// Offline, everything runs on this machine. The host flag is set so that IsHostSide drives
        /// the phase machine and scoring locally.
        /// </summary>
        public void BeginOffline(string settings, IReadOnlyList<HallPlayer> roster)
        {
            if (running) { NetShutdown(); ExitEnv(); }
            EnterEnv();
            ParseSettings(settings);
            CopyRoster(roster);
            online = false; host = true; myId = 0UL;
            seed = rng.Next(1, 1000000);
            lastBegun = -1;

            // A roster with only robots still needs a local player. A human seat with the saved
            // name and MyLook is put in front at seat 0, so HostBuildSeats places it first.
            bool anyHuman = false;
            foreach (HallPlayer p in hallRoster) if (!p.bot) { anyHuman = true; break; }
            if (!anyHuman)
                hallRoster.Insert(0, new HallPlayer { name = BravanixMode.LoadName(), look = MyLook(), seat = 0 });
            HostBuildSeats(hallRoster);
            mySeat = -1;
            // Only the first human seat is played from this machine, and any further humans are
            // turned into robots. Example: humans A and B plus two robots give seats [A, B, bot,
            // bot]; A becomes mySeat and B is played as a robot.
            for (int i = 0; i < seats.Count; i++)
            {
                if (!seats[i].bot)
                {
                    if (mySeat < 0) mySeat = i;
                    else seats[i].bot = true; // offline only one human plays; the others become robots
                }
            }
            // started is set so the state-sending guards behave the same as online, although
            // offline they return early because online is false.
            started = true;
            HostStartFlow();
        }

        // A client left the room (still in the lobby or in the match). The host turns the
        // seat into a robot owned by the host, and the minigame runner is told the peer is gone.
        public void PlayerLeft(ulong clientId)
        {
            // Only the online host changes seats. Clients learn of the change from the next roster
            // and state messages.
            if (!running || !online || !host) return;
            bool changed = false;
            foreach (WSeat s in seats)
            {
                // Every human seat owned by the leaving client becomes a robot owned by the host.
                // The EndsWith check keeps the " (bot)" suffix from being added twice if the same
                // id is reported again.
                if (s.bot || s.owner != clientId) continue;
                s.bot = true; s.owner = myId;
                if (!s.name.EndsWith(" (bot)")) s.name += " (bot)";
                changed = true;
            }
            // The runner is told even before the match starts, so a minigame that is running can
            // drop the peer as well.
            if (MgRunner.I != null) MgRunner.I.PeerLeft(clientId);
            // Before HostBeginOnline the seat list is empty and nothing changes. After that, the
            // roster and state go out at once so clients see the robot flag and the new name.
            if (changed && started) { HostSendRoster(); HostSendState(); RefreshStage(); }
        }

        /// <summary>
        /// Clamping maps an unassigned team of -1 to the first color and anything above 3 to the
        /// fourth, so the color table is never read out of range.
        /// </summary>
        public static Color TeamColor(int t) { return MgRunner.TeamColors[Mathf.Clamp(t, 0, 3)]; }

        // ---------------- state ----------------
        enum WSt { Off, Joining, Teams, Reveal, Next, Game, Score, Final }

        /// <summary>
        /// Per-seat match data. The seat's position in seats is the shared id used by network
        /// messages, roundMap, the stage position arrays and lookKey.
        /// </summary>
        class WSeat
        {
            public string name = "?";
            public CharacterLook look;
            public bool bot;
            /// <summary>
            /// The client id that controls the seat. Robots online are owned by the host's id, and
            /// offline every owner is 0.
            /// </summary>
            public ulong owner;
            /// <summary>
            /// -1 means no team yet. In lobby picking, robots stay at -1 until FillBots runs.
            /// </summary>
            public int team = -1;
            /// <summary>
            /// Counts the rounds in which this seat was the minigame's MVP. MatchMvp ranks by it
            /// first.
            /// </summary>
            public int mvps;
            public int contrib;   // score this seat made in the minigames
            public int roundWins; // rounds the seat took first place
            /// <summary>
            /// The seat index at build time. It is sent to clients so they can rebuild a robot's
            /// look with BotLook(seed, lookKey), even if seats are later removed.
            /// </summary>
            public int lookKey;
            /// <summary>
            /// A value from 0 to 1 handed to the minigame. It is sent as a whole percent byte, so
            /// clients get it rounded to 0.01.
            /// </summary>
            public float skill = 0.7f;
            /// <summary>
            /// The avatar on the standing square. RefreshStage creates it lazily, and ClearStage,
            /// FillBots and OnRoster destroy it.
            /// </summary>
            public MgAvatar av;
        }

        readonly List<HallPlayer> hallRoster = new List<HallPlayer>();
        /// <summary>
        /// Defaults that ParseSettings or OnRoster overwrite. listMode is -1 for all games, -2 for
        /// combat only, -3 for challenges only, or 0..8 for a single registry slot.
        /// </summary>
        int teamCount = 2, teamSize = 2, rounds = 5, botLevel = 1, listMode = -1;
        bool lobbyTeams;          // the host picks the teams on the lobby screen
        /// <summary>
        /// Bit i set means registry slot i may be drawn. For example, 0b101 allows slots 0 and 2.
        /// The host can toggle bits in the lobby, and clients receive the mask with each state
        /// message.
        /// </summary>
        int playMask;             // bits of the games the rounds may draw from
        readonly List<WSeat> seats = new List<WSeat>();
        /// <summary>
        /// The seat index of the human played on this machine, or -1 while it is not known.
        /// </summary>
        int mySeat = -1;

        WSt st = WSt.Off;
        bool running, paused;
        Camera cam;
        /// <summary>
        /// phaseT counts up in unscaled seconds during every phase but Game. phaseLen is the
        /// timeout at which the host moves on.
        /// </summary>
        float phaseT, phaseLen;
        int pointsMode;           // 0 = 3-2-1, 1 = winner only, 2 = 3-2-1 + double last round
        /// <summary>
        /// These arrays always hold four entries indexed by team, and only the first teamCount are
        /// used. lastGain and lastRank describe the round just finished, for the score screen, the
        /// poses and the crest pulses.
        /// </summary>
        int[] teamPoints = new int[4], teamWins = new int[4], lastGain = new int[4], lastRank = new int[4];
        /// <summary>
        /// The seat index of the last round's MVP, or -1 when the result named none.
        /// </summary>
        int lastMvp = -1;
        int seed;
        /// <summary>
        /// round is 1-based once HostNextRound runs. curGame and curSeed define the minigame every
        /// machine builds. lastBegun holds the round whose minigame has already started, so
        /// BeginRound runs at most once per round.
        /// </summary>
        int round, curGame = -1, curSeed, lastBegun = -1;
        /// <summary>
        /// The last two games drawn, which PickGame tries to avoid.
        /// </summary>
        int recent1 = -1, recent2 = -1;                // no immediate repeats
        /// <summary>
        /// Only the host's draws matter. Teams and game picks reach clients through roster and
        /// state messages, never by drawing again.
        /// </summary>
        readonly System.Random rng = new System.Random();
        int finalWinner = -1;
        /// <summary>
        /// Maps each minigame player slot to its seat. It is needed because seats without a valid
        /// team are left out, so slot numbers and seat indices can differ.
        /// </summary>
        readonly List<int> roundMap = new List<int>(); // minigame slot -> seat index

        // host -> clients synchronization
        const int Proto = 1;
        const string MHello = "bw.hello", MRoster = "bw.roster", MSt = "bw.st", MPick = "bw.pick", MBye = "bw.bye";
        /// <summary>
        /// Lists every message name so NetUnhook can unregister each one.
        /// </summary>
        static readonly string[] Msgs = { MHello, MRoster, MSt, MPick, MBye };
        /// <summary>
        /// Reliable, fragmented and sequenced delivery, so roster and state payloads arrive whole
        /// and in the order they were sent.
        /// </summary>
        const NetworkDelivery Rel = NetworkDelivery.ReliableFragmentedSequenced;
        /// <summary>
        /// Client ids that sent a hello with the right protocol number. Before the match starts,
        /// the host waits until every human in the roster is in this set.
        /// </summary>
        readonly HashSet<ulong> hello = new HashSet<ulong>();
        bool online, host;
        /// <summary>
        /// netHandlers means the named handlers are registered, and netHooked means the disconnect
        /// callback is attached. started means the host has built seats. gotRoster means a client
        /// has received seats.
        /// </summary>
        bool netHandlers, netHooked, started, gotRoster;
        ulong myId;
        NetworkManager nm;
        /// <summary>
        /// helloT counts down to the next hello a client sends. stateT counts down to the host's
        /// next periodic state message. waitT is how long the current wait has lasted.
        /// </summary>
        float helloT, stateT, waitT;

        // ---------------- standing square + victory podium ----------------
        static readonly Vector3 StageOrigin = new Vector3(0f, 0f, -420f);
        /// <summary>
        /// A local offset from the square's origin, used for both the podium geometry and the
        /// winners' standing targets.
        /// </summary>
        static readonly Vector3 PodiumAt = new Vector3(0f, 0f, -9f);
        /// <summary>
        /// Bastion angles in radians for two, three and four teams. Bastion turns an angle a into
        /// (cos a · 11, 0, sin a · 9 + 2), so with two teams team 0 sits at (-11, 0, 2) and team 1
        /// at (11, 0, 2).
        /// </summary>
        static readonly float[] Ang2 = { Mathf.PI, 0f };
        static readonly float[] Ang3 = { Mathf.PI * 1.05f, Mathf.PI * 0.5f, -Mathf.PI * 0.05f };
        static readonly float[] Ang4 = { Mathf.PI * 1.1f, Mathf.PI * 0.72f, Mathf.PI * 0.28f, -Mathf.PI * 0.1f };

        /// <summary>
        /// stageRoot parents every piece of the square. camPivot is what the camera rig follows,
        /// and towerGem is animated every frame in UpdateStage.
        /// </summary>
        Transform stageRoot, camPivot, towerGem;
        readonly Transform[] crest = new Transform[4];
        /// <summary>
        /// Local positions per seat relative to the square's origin. stageTarget is where
        /// RefreshStage wants each avatar, and stagePos is where UpdateStage has moved it so far.
        /// </summary>
        readonly Vector3[] stageTarget = new Vector3[MaxSeats], stagePos = new Vector3[MaxSeats];
        /// <summary>
        /// The team count the square was last built for, or -1 after ClearStage. A mismatch makes
        /// RefreshStage rebuild the mesh.
        /// </summary>
        int builtTeams = -1;
        float camYaw;
        /// <summary>
        /// rouletteIdx is the last name the roulette clicked on. tadaDone keeps the landing sound
        /// to once per Next phase, and OnPhaseFx resets both.
        /// </summary>
        int rouletteIdx = -1;
        bool tadaDone;

        static readonly Color Dark = new Color(0.03f, 0.04f, 0.08f, 0.68f);

        // ---------------- lifecycle ----------------
        void Awake() { if (I == null) I = this; }

        /// <summary>
        /// Unhooking here keeps Netcode from calling handlers on a destroyed object if the mode is
        /// removed mid-match.
        /// </summary>
        void OnDestroy()
        {
            NetUnhook();
            if (I == this) I = null;
        }

        /// <summary>
        /// Sets the scene up for the mode. It aborts any normal match, resets the keyboard control
        /// modes, hides the arena and storm, switches the background to world mode, frees the
        /// cursor, ensures a minigame runner exists and builds the square. Setting running is what
        /// lets Update and OnGUI do anything.
        /// </summary>
        void EnterEnv()
        {
            cam = Camera.main;
            running = true; paused = false;
            if (MatchManager.I != null) MatchManager.I.Abort();
            KeyboardBrain.ThirdPerson = false;
            KeyboardBrain.AutoRun = false;
            KeyboardBrain.MoveOnly = false;
            KeyboardBrain.ActionCam = false;
            KeyboardBrain.CursorFree = false;
            KeyboardBrain.FreeLook = false;
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null) Storm.I.gameObject.SetActive(false);
            if (Background.I != null) Background.I.SetWorldMode(true);
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            MgRunner.Ensure();
            BuildStage();
        }

        /// <summary>
        /// Undoes EnterEnv. A minigame that is still running is aborted first, and the stage
        /// avatars and geometry are destroyed. Time scale and the camera rig's follow settings go
        /// back to fixed defaults.
        /// </summary>
        void ExitEnv()
        {
            if (MgRunner.I != null && MgRunner.I.Running) MgRunner.I.Abort();
            ClearStage();
            running = false; paused = false;
            st = WSt.Off;
            Time.timeScale = 1f;
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(true);
            if (Storm.I != null) Storm.I.gameObject.SetActive(true);
            if (Background.I != null) Background.I.SetWorldMode(false);
            CameraRig rig = CameraRig.I;
            if (rig != null)
            {
                rig.follow = null; rig.targets.Clear(); rig.followSharp = false;
                rig.followSide = 0f; rig.fovBoost = 0f; rig.followHeight = 1f; rig.followPitch = 52f;
            }
        }

        /// <summary>
        /// Every option is clamped, so bad text still gives a legal match. "teams" 6 becomes 4, a
        /// missing "size" becomes 2, and rounds may be 1..15 even though the menu only offers 3, 5
        /// and 7.
        /// </summary>
        void ParseSettings(string s)
        {
            teamCount = Mathf.Clamp(HallModes.OptInt(s, "teams", 2), 2, 4);
            teamSize = Mathf.Clamp(HallModes.OptInt(s, "size", 2), 1, 4);
            rounds = Mathf.Clamp(HallModes.OptInt(s, "rounds", 5), 1, 15);
            botLevel = Mathf.Clamp(HallModes.OptInt(s, "bot", 1), 0, 2);
            string pk = HallModes.Opt(s, "pick", "random");
            lobbyTeams = string.Equals(pk, "lobby", StringComparison.OrdinalIgnoreCase);
            string pts = HallModes.Opt(s, "points", "321");
            // Any points value other than "win" or "double" means 3-2-1.
            pointsMode = pts == "win" ? 1 : pts == "double" ? 2 : 0;
            string ls = HallModes.Opt(s, "list", "all");
            // Examples: "combat" gives -2, "4" gives 4, and "12" or any unknown text gives -1,
            // which means all games.
            listMode = ls == "combat" ? -2 : ls == "challenge" ? -3 : int.TryParse(ls, out int li) && li >= 0 && li < 9 ? li : -1;
            playMask = MaskFor(listMode);
        }

        /// <summary>
        /// Builds the allowed-game mask for a list mode from the registry's teamPlay and combat
        /// flags. For example, mode -2 sets the bits of the team games flagged as combat.
        /// </summary>
        static int MaskFor(int mode)
        {
            int m = 0;
            for (int i = 0; i < 9; i++)
            {
                if (!MgRegistry.TeamPlay(i)) continue;
                MgRegistry.Entry e = MgRegistry.Get(i);
                if (mode == -1 || (mode == -2 && e.combat) || (mode == -3 && !e.combat) || mode == i) m |= 1 << i;
            }
            // If nothing matched, for example a single slot that does not support team play, the
            // mask falls back to every team game. A non-empty registry therefore never gives a
            // zero mask.
            if (m == 0)
                for (int i = 0; i < 9; i++)
                    if (MgRegistry.TeamPlay(i)) m |= 1 << i;
            return m;
        }

        // Points of one game's ranking (0 = the game's 1st place).
        int PointsFor(int rank, bool lastRound)
        {
            int points;
            // rank is 0-based. With 3-2-1, 3 teams give 3, 2, 1 and 4 teams give 4, 3, 2, 1, while
            // 2 teams are a special case of 3 and 1. Winner-only gives 1 for rank 0 and 0
            // otherwise. Max keeps points from going negative when rank ≥ teamCount.
            if (pointsMode == 1) points = rank == 0 ? 1 : 0;
            else points = teamCount == 2 ? (rank == 0 ? 3 : 1) : Mathf.Max(0, teamCount - rank);
            // "double" mode only. For example, the winner of the last round with 3 teams gets 6
            // instead of 3.
            if (pointsMode == 2 && lastRound) points *= 2;
            return points;
        }

        // A robot's look comes from the match seed and its seat, so the host and its
        // clients agree on it.
        static CharacterLook BotLook(int seed, int seat)
        {
            // The host and clients hold the same seed and seat numbers, so they seed the same
            // generator and draw the same look. int arithmetic wraps in C#'s default unchecked
            // context, so large seeds still give a seed value.
            return CharacterLook.RandomAny(new System.Random(seed * 31 + seat * 7919 + 17));
        }

        // This client's own look: the world save's character, else the profile's, else random.
        static CharacterLook MyLook()
        {
            WorldSave ws = WorldSave.Current;
            if (ws != null && ws.charCreated && ws.look != null) return ws.look.Clone();
            Profile prof = Profile.Current;
            return (prof == null || prof.look == null) ? CharacterLook.Random() : prof.look.Clone();
        }

        /// <summary>
        /// True offline and on the online host. It gates phase changes, scoring, applying team
        /// picks and toggling the game pool.
        /// </summary>
        bool IsHostSide { get { return !online || host; } }

        /// <summary>
        /// Humans come first, ordered by room seat, then robots fill up to teamCount × teamSize.
        /// Example: 3 teams of 2 with two humans and one roster robot give [H, H, that robot, then
        /// filler robots named from BotNames[3..5]].
        /// </summary>
        void HostBuildSeats(List<HallPlayer> roster)
        {
            seats.Clear();
            int slots = teamCount * teamSize;
            List<HallPlayer> humans = new List<HallPlayer>(), bots = new List<HallPlayer>();
            foreach (HallPlayer p in roster)
            {
                if (p == null) continue;
                if (p.bot) bots.Add(p); else humans.Add(p);
            }
            humans.Sort((a, b) => (a.seat).CompareTo(b.seat));
            foreach (HallPlayer p in humans)
            {
                // Humans beyond MaxSeats get no seat.
                if (seats.Count >= MaxSeats) break;
                seats.Add(new WSeat
                {
                    name = RoomService.Clean(string.IsNullOrEmpty(p.name) ? "Aventureiro" : p.name, 20),
                    owner = online ? p.clientId : 0UL,
                    look = p.look != null ? p.look.Clone() : null,
                });
            }
            // Robots fill the remaining slots; there are always at least two seats so a
            // lone player has a rival.
            int bi = 0;
            // No robots are added when the humans already fill the slots. A single player still
            // gets one robot, because at least two seats are required.
            while (seats.Count < Mathf.Max(slots, 2) && seats.Count < MaxSeats)
            {
                // bi keeps counting past the roster's robots, and from then on src is null and the
                // name comes from BotNames.
                HallPlayer src = bi < bots.Count ? bots[bi] : null;
                int idx = seats.Count;
                seats.Add(new WSeat
                {
                    name = src != null && !string.IsNullOrEmpty(src.name) ? RoomService.Clean(src.name, 20) : "Bot " + BotNames[idx % BotNames.Length],
                    bot = true, owner = online ? myId : 0UL, look = null,
                });
                bi++;
            }
            // Base skill by robot level, with a jitter of ±0.09 from a generator seeded by the
            // match seed. Normal robots land between about 0.59 and 0.77.
            float baseSkill = botLevel == 0 ? 0.42f : botLevel == 1 ? 0.68f : 0.9f;
            System.Random bs = new System.Random(seed);
            for (int i = 0; i < seats.Count; i++)
            {
                WSeat s = seats[i];
                s.lookKey = i;
                // Seats with no look get one here: robots use BotLook, and humans without a look
                // use this machine's MyLook.
                if (s.look == null) s.look = s.bot ? BotLook(seed, i) : MyLook();
                s.skill = Mathf.Clamp01(baseSkill + ((float)bs.NextDouble() - 0.5f) * 0.18f);
            }
        }

        // Random teams at match start: the humans are dealt round-robin from a random
        // team, then the robots fill the teams up.
        void HostRandomTeams()
        {
            // Every seat's team is reset first, so leftover picks from an earlier flow never carry
            // over.
            List<int> humans = new List<int>(), bots = new List<int>();
            for (int i = 0; i < seats.Count; i++)
            {
                seats[i].team = -1;
                if (seats[i].bot) bots.Add(i); else humans.Add(i);
            }
            Shuffle(humans); Shuffle(bots);
            // Humans are dealt one per team starting from a random team. Example: 3 teams,
            // shuffled humans [h2, h0, h1] and start 1 give teams 1, 2 and 0.
            int startTeam = rng.Next(teamCount);
            for (int i = 0; i < humans.Count; i++) seats[humans[i]].team = (startTeam + i) % teamCount;
            // FillBots places the robots and drops surplus ones, which can shrink seats, so
            // indices are only final after this call.
            FillBots();
        }

        // Lobby shuffle: only the HUMANS are moved (round-robin across the teams); the
        // robots stay without a team until the teams are confirmed.
        void HostShuffleHumans()
        {
            // Robots are taken out of their teams so only humans show on the lobby cards. Their
            // places are decided again when the teams are confirmed.
            List<int> humans = new List<int>();
            for (int i = 0; i < seats.Count; i++)
                if (!seats[i].bot) humans.Add(i); else seats[i].team = -1;
            Shuffle(humans);
            int startTeam = rng.Next(teamCount);
            for (int i = 0; i < humans.Count; i++) seats[humans[i]].team = (startTeam + i) % teamCount;
            // The square is refreshed and clients are sent the new teams at once, rather than
            // waiting for the next one-second state message.
            RefreshStage();
            if (online && host) HostSendState();
        }

        // Humans without a team join the smallest team; robots then fill every team up to
        // the team size, and robots left over are dropped.
        void FillBots()
        {
            // counts first tallies humans only. For example, 2 teams of 2 with humans on teams [0,
            // 0, -1] and one robot: the unassigned human goes to team 1, giving [2, 1], and the
            // robot fills team 1 to [2, 2].
            int[] count = new int[teamCount];
            foreach (WSeat s in seats) if (!s.bot && s.team >= 0 && s.team < teamCount) count[s.team]++;
            // Humans are never limited by teamSize, so a team can end up larger than the others
            // when there are more humans than slots.
            foreach (WSeat s in seats)
            {
                if (s.bot) continue;
                if (s.team < 0 || s.team >= teamCount)
                {
                    int best = 0;
                    for (int t = 1; t < teamCount; t++) if (count[t] < count[best]) best = t;
                    s.team = best; count[best]++;
                }
            }
            // Each robot goes to the emptiest team below teamSize. A robot that finds every team
            // full keeps -1 and is removed below.
            foreach (WSeat s in seats)
            {
                if (!s.bot) continue;
                s.team = -1;
                int best = -1;
                for (int t = 0; t < teamCount; t++)
                    if (count[t] < teamSize && (best < 0 || count[t] < count[best])) best = t;
                if (best >= 0) { s.team = best; count[best]++; }
            }
            // Walking backwards keeps RemoveAt from shifting entries not yet visited, and the
            // avatar is destroyed before its seat goes. Later seats move down, so callers send a
            // new roster to clients.
            for (int i = seats.Count - 1; i >= 0; i--)
            {
                if (!seats[i].bot || seats[i].team >= 0) continue;
                if (seats[i].av != null) seats[i].av.Destroy();
                seats.RemoveAt(i);
            }
        }

        /// <summary>
        /// A Fisher-Yates shuffle that uses the host's generator.
        /// </summary>
        void Shuffle(List<int> l)
        {
            for (int i = l.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                int t = l[i]; l[i] = l[j]; l[j] = t;
            }
        }

        /// <summary>
        /// Counts robots as well as humans. It sizes the reveal cards, while TeamHumans drives
        /// lobby capacity.
        /// </summary>
        int TeamMembers(int t)
        {
            int n = 0;
            foreach (WSeat s in seats) if (s.team == t) n++;
            return n;
        }

        int TeamHumans(int t)
        {
            int n = 0;
            foreach (WSeat s in seats) if (s.team == t && !s.bot) n++;
            return n;
        }

        // ---------------- match flow (host side) ----------------
        void HostStartFlow()
        {
            // Scores, the MVP, the winner and the repeat memory are cleared, so a new flow on the
            // same instance starts from zero.
            round = 0;
            for (int i = 0; i < 4; i++) { teamPoints[i] = 0; teamWins[i] = 0; lastGain[i] = 0; lastRank[i] = 0; }
            lastMvp = -1; finalWinner = -1; recent1 = recent2 = -1;
            // When teams are picked in the lobby, everyone starts without a team and has 45 s to
            // choose. Otherwise teams are drawn at once and shown for 4 s.
            if (lobbyTeams)
            {
                foreach (WSeat s in seats) s.team = -1;
                SetPhase(WSt.Teams, 45f);
            }
            else
            {
                HostRandomTeams();
                SetPhase(WSt.Reveal, 4f);
            }
            RefreshStage();
        }

        /// <summary>
        /// Restarts the phase timer and plays the phase's effects. The online host also sends state
        /// right away, so clients change phase without waiting for the periodic send.
        /// </summary>
        void SetPhase(WSt to, float len)
        {
            st = to; phaseT = 0f; phaseLen = len;
            OnPhaseFx(to);
            if (online && host) HostSendState();
        }

        /// <summary>
        /// Runs only from the Teams phase, by button or by timeout. The roster is sent before
        /// SetPhase sends state, because FillBots may have removed seats and clients match the
        /// per-seat rows of state by index.
        /// </summary>
        void HostConfirmTeams()
        {
            if (st != WSt.Teams) return;
            FillBots();
            if (online && host) HostSendRoster();
            RefreshStage();
            SetPhase(WSt.Reveal, 3f);
        }

        void HostNextRound()
        {
            // round goes up before the pick, so the first game is round 1. A fresh curSeed reaches
            // clients through state, so every machine builds the same game.
            round++;
            curGame = PickGame();
            curSeed = rng.Next(1, 1000000);
            SetPhase(WSt.Next, 3.4f);
        }

        /// <summary>
        /// Draws the next game from the allowed slots that MgRegistry.Fits accepts for this team
        /// count and seat count. When none fit, it draws from every slot that fits, and when still
        /// none do, it returns slot 1.
        /// </summary>
        int PickGame()
        {
            List<int> pool = new List<int>();
            // The count passed to Fits includes robot seats.
            int humans = seats.Count;
            int teamsA = teamCount;
            for (int i = 0; i < 9; i++)
                if ((playMask & (1 << i)) != 0 && MgRegistry.Fits(i, MgFormat.Teams, teamsA, humans)) pool.Add(i);
            if (pool.Count == 0)
                for (int i = 0; i < 9; i++)
                    if (MgRegistry.Fits(i, MgFormat.Teams, teamsA, humans)) pool.Add(i);
            if (pool.Count == 0) return 1;
            int pick = pool[rng.Next(pool.Count)];
            // With three or more candidates, up to 12 redraws avoid both recent games. Example:
            // pool {0, 2, 5} with recent games 2 and 5 keeps drawing until 0 or until the tries
            // run out. With exactly two candidates, only the last game is avoided, in up to 8
            // tries, and a single candidate always repeats.
            for (int tries = 0; tries < 12 && pool.Count >= 3 && (pick == recent1 || pick == recent2); tries++)
                pick = pool[rng.Next(pool.Count)];
            for (int tries = 0; tries < 8 && pool.Count == 2 && pick == recent1; tries++)
                pick = pool[rng.Next(pool.Count)];
            recent2 = recent1; recent1 = pick;
            return pick;
        }

        /// <summary>
        /// Game has no timeout, because Update never advances it. The phase ends only when the
        /// minigame's onDone calls back.
        /// </summary>
        void HostStartGame()
        {
            SetPhase(WSt.Game, 0f);
            BeginRound();
        }

        void HostRoundDone(MgResult r)
        {
            // An aborted or rankless result gives no points but still moves the match on: to Final
            // after the last round, otherwise to a 5 s score screen.
            if (r == null || r.aborted || r.teamRank == null)
            {
                SetPhase(round >= rounds ? WSt.Final : WSt.Score, 5f);
                return;
            }
            bool lastRound = round >= rounds;
            for (int t = 0; t < teamCount; t++)
            {
                // A team missing from teamRank is counted as last. Example: 3 teams with ranks [1,
                // 0, 2] under 3-2-1 gain [2, 3, 1], and team 1's win count goes up.
                int rank = t < r.teamRank.Length ? r.teamRank[t] : teamCount - 1;
                lastRank[t] = rank;
                lastGain[t] = PointsFor(rank, lastRound);
                teamPoints[t] += lastGain[t];
                if (rank == 0) teamWins[t]++;
            }
            // The round's MVP comes from the minigame's result.
            lastMvp = -1;                         // reset; then crown a new MVP only if one exists
            // The result's MVP index is a minigame slot, so roundMap turns it into a seat before
            // the seat's MVP count is raised.
            if (r.mvp >= 0 && r.mvp < roundMap.Count) { lastMvp = roundMap[r.mvp]; seats[lastMvp].mvps++; }
            // Per slot: positive scores add to the seat's contribution, negatives count as 0, and
            // a player rank of 0 counts as a round win. The loop stops at the shorter of the two
            // arrays.
            for (int i = 0; i < roundMap.Count && i < r.playerScore.Length; i++)
            {
                WSeat s = seats[roundMap[i]];
                s.contrib += Mathf.Max(0, r.playerScore[i]);
                if (r.playerRank[i] == 0) s.roundWins++;
            }
            // After the last round, play goes straight to the final ranking and skips the score
            // screen.
            if (lastRound) HostFinal();
            else SetPhase(WSt.Score, 6f);
            RefreshStage();
        }

        void HostFinal()
        {
            // Most points wins; ties go to more round wins, then to the lower team index.
            int best = 0;
            // Example: points [7, 7, 4] with wins [1, 2, 0] pick team 1. Strict comparisons leave
            // a full tie with the lower team index.
            for (int t = 1; t < teamCount; t++)
                if (teamPoints[t] > teamPoints[best] || (teamPoints[t] == teamPoints[best] && teamWins[t] > teamWins[best])) best = t;
            finalWinner = best;
            SetPhase(WSt.Final, 30f);
        }

        int MatchMvp()
        {
            // Most round highlights first, then the most score contributed.
            int best = -1;
            // Returns -1 only when there are no seats. Example: two seats with 2 MVPs each and
            // contributions 30 and 45 pick the second, and a full tie keeps the lower seat index.
            for (int i = 0; i < seats.Count; i++)
            {
                WSeat s = seats[i];
                if (best < 0 || s.mvps > seats[best].mvps || (s.mvps == seats[best].mvps && s.contrib > seats[best].contrib)) best = i;
            }
            return best;
        }

        /// <summary>
        /// Runs on the host and on every client. Clients call it from OnState, so the guard stops
        /// the repeated state messages from starting the same round twice. Every machine builds the
        /// setup from the same synced fields.
        /// </summary>
        void BeginRound()
        {
            if (lastBegun == round) return;
            lastBegun = round;
            MgRunner runner = MgRunner.Ensure();
            // origin puts the minigame well away from the square's origin. onLeave sends a
            // player's request to leave through LeaveMatch.
            MgSetup su = new MgSetup
            {
                game = curGame, seed = curSeed, format = MgFormat.Teams, teams = teamCount,
                online = online, host = IsHostSide, myId = myId,
                teamNames = TeamNames, teamColors = new[] { TeamColor(0), TeamColor(1), TeamColor(2), TeamColor(3) },
                origin = new Vector3(0f, 0f, 700f),
                onLeave = () => { LeaveMatch(); },
            };
            // Slot order follows seat order among seats with a valid team. ext carries the seat
            // index into the minigame, and roundMap keeps the same mapping here.
            roundMap.Clear();
            for (int i = 0; i < seats.Count; i++)
            {
                WSeat s = seats[i];
                if (s.team < 0 || s.team >= teamCount) continue; // defensive: every seat has a team by now
                roundMap.Add(i);
                su.players.Add(new MgPlayer { name = s.name, look = s.look, bot = s.bot, owner = s.owner, team = s.team, skill = s.skill, ext = i });
                // On the host, every remote human is a peer of this minigame.
                if (online && host && !s.bot && s.owner != myId && !su.peers.Contains(s.owner)) su.peers.Add(s.owner);
            }
            // Text the minigame shows as a player's reward, worked out from that player's rank
            // with PointsFor. Example: 3 teams under 3-2-1 with rank 0 gives "+3 pontos", while
            // zero points, such as rank 1 under winner-only, gives null.
            su.reward = (res, idx) =>
            {
                if (res == null || res.teamRank == null || idx < 0 || idx >= res.playerRank.Length) return null;
                int gain = PointsFor(res.playerRank[idx], round >= rounds);
                return gain <= 0 ? null : "+" + gain + (gain == 1 ? " ponto" : " pontos");
            };
            // Every machine shows the square again when the game ends, but only the host side
            // scores. Clients get the new points from the next state message.
            su.onDone = (res) => { ShowStage(true); if (IsHostSide) HostRoundDone(res); };
            // The square is hidden while the minigame runs, and UpdateStage, LateUpdate and the
            // name labels skip it while it is inactive.
            ShowStage(false);
            runner.Begin(su);
        }

        // ---------------- everyone's tick ----------------
        void Update()
        {
            if (!running) return;
            NetUpdate();
            // Checked again because NetUpdate can end the match, for example when a client gives
            // up waiting, and nothing else should run after that.
            if (!running) return;

            // Unscaled time keeps phase timers running whatever Time.timeScale is.
            float dt = Time.unscaledDeltaTime;
            // Escape only toggles the menu overlay. It is ignored during Joining and Game, and
            // phaseT keeps counting while the menu is open.
            if (st != WSt.Game && st != WSt.Off && st != WSt.Joining && InputUtil.KeyDown(AVKey.Escape))
                paused = !paused;
            if (st != WSt.Game) phaseT += dt;
            UpdateStage(dt);
            // Clients stop here. Their phase comes only from OnState, so timeouts are decided on
            // the host alone.
            if (!IsHostSide) return;

            switch (st)
            {
                case WSt.Teams: if (phaseT >= phaseLen) HostConfirmTeams(); break;
                case WSt.Reveal: if (phaseT >= phaseLen) HostNextRound(); break;
                case WSt.Next: if (phaseT >= phaseLen) HostStartGame(); break;
                case WSt.Score:
                    if (phaseT >= phaseLen) { if (round >= rounds) HostFinal(); else HostNextRound(); }
                    break;
                // The final screen returns everyone to the room on its own after 30 s.
                case WSt.Final: if (phaseT >= phaseLen) EndMatch(true); break;
            }
        }

        /// <summary>
        /// Runs on the host through SetPhase and on clients when OnState sees a new phase, so every
        /// machine plays the same cues.
        /// </summary>
        void OnPhaseFx(WSt to)
        {
            switch (to)
            {
                case WSt.Teams: Sfx.PlayMusic(Music.Tavern); break;
                case WSt.Reveal: Sfx.Play(Snd.Gong, 0.7f); Fx.Banner(lobbyTeams ? "TIMES FORMADOS!" : "TIMES SORTEADOS!", "", Gui.Accent, 2f); break;
                case WSt.Next:
                    Sfx.Play(Snd.Click, 0.6f, 1.2f); Sfx.PlayMusic(Music.Tavern);
                    // A new roulette begins, so its click and landing sounds are allowed again.
                    tadaDone = false; rouletteIdx = -1; break;
                case WSt.Score: Sfx.Play(Snd.Cheer, 0.6f); break;
                case WSt.Final: Sfx.Play(Snd.Victory, 0.8f); Sfx.PlayMusic(Music.Elf); break;
            }
        }

        // ---------------- leaving / ending ----------------
        void EndMatch(bool back)
        {
            // The guard makes repeated calls harmless, since a disconnect, a timeout and a button
            // can all end the match.
            if (!running) return;
            // Only the host returning everyone to the room sends "bye". Clients receiving it end
            // with back set to true.
            if (online && host && back) HostSendBye();
            NetShutdown();
            // ExitEnv runs before seats.Clear so that ClearStage can still find and destroy every
            // seat's avatar.
            ExitEnv();
            seats.Clear();
            if (MatchOver != null) MatchOver(back);
        }

        // Offline play and the host go back to the room; a client leaves it.
        void LeaveMatch()
        {
            // Offline play and the host end with a return to the room. A client ends with back set
            // to false.
            if (!online) { EndMatch(true); return; }
            if (host) { EndMatch(true); return; }
            EndMatch(false);
        }

        // ---------------- network ----------------
        void NetBegin()
        {
            // helloT starts at 0, so a client's first hello goes out on the first update. stateT
            // starts at 1, so the host's first periodic state comes a second after the start.
            hello.Clear();
            gotRoster = false;
            helloT = 0f; stateT = 1f; waitT = 0f;
            nm = NetworkManager.Singleton;
            // Handlers can only be registered once the manager is listening. If it is not yet,
            // NetUpdate retries every frame.
            if (nm != null && nm.IsListening && nm.CustomMessagingManager != null) NetRegister();
            // The disconnect callback is attached once per hook, and netHooked stops it being
            // added twice.
            if (nm != null && !netHooked) { nm.OnClientDisconnectCallback += OnDisconnected; netHooked = true; }
        }

        /// <summary>
        /// Clearing online stops NetUpdate and makes NetSafe drop any later messages. started is
        /// cleared so no state goes out afterwards.
        /// </summary>
        void NetShutdown()
        {
            NetUnhook();
            online = false; started = false;
        }

        void NetUnhook()
        {
            if (nm != null)
            {
                if (netHooked) nm.OnClientDisconnectCallback -= OnDisconnected;
                // Each handler is unregistered by name. The flags are cleared even without a
                // manager, so the next NetBegin registers again.
                if (netHandlers && nm.CustomMessagingManager != null)
                    foreach (string mName in Msgs) nm.CustomMessagingManager.UnregisterNamedMessageHandler(mName);
            }
            netHooked = false; netHandlers = false;
        }

        void NetRegister()
        {
            var cmm = nm.CustomMessagingManager;
            // Every handler is wrapped in NetSafe, so the sender, size and running checks apply to
            // every message type.
            void reg(string name, Action<ulong, BinaryReader> h) =>
                cmm.RegisterNamedMessageHandler(name, (s, r) => NetSafe(h, s, r));
            reg(MHello, OnHello);
            reg(MRoster, OnRoster);
            reg(MSt, OnState);
            reg(MPick, OnPick);
            reg(MBye, OnBye);
            netHandlers = true;
        }

        /// <summary>
        /// Reads the payload and passes it to the handler as a BinaryReader. Malformed data throws
        /// inside the try and is logged instead of reaching Netcode.
        /// </summary>
        void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
        {
            if (!online || !running) return;
            try
            {
                byte[] data = RoomService.Read(reader);
                if (data == null) return;
                // On the host, messages from clients larger than 200 bytes are dropped. Clients
                // only send hellos and picks, which take a few bytes.
                if (host && sender != myId && data.Length > 200) return;
                // Clients accept messages only from the host, id 0.
                if (!host && sender != 0UL) return;
                using (BinaryReader r = new BinaryReader(new MemoryStream(data))) handler.Invoke(sender, r);
            }
            catch (Exception e) { Debug.LogWarning("[Estandartes] mensagem inválida: " + e.Message); }
        }

        void Send(string msg, ulong to, byte[] data) { RoomService.Send(nm, msg, to, data, Rel); }
        /// <summary>
        /// Goes to each human seat's owner except this machine. Robots are skipped, and a client
        /// without a seat gets nothing until its hello is answered directly.
        /// </summary>
        void SendAll(string msg, byte[] data)
        {
            foreach (WSeat s in seats)
                if (!s.bot && s.owner != myId) Send(msg, s.owner, data);
        }

        void OnDisconnected(ulong id)
        {
            if (!online || !running) return;
            // On the host, a lost client becomes robots. On a client, only the loss of the host
            // (id 0) or of its own connection ends the match.
            if (host) { if (id != myId) PlayerLeft(id); }
            else if (id == 0UL || (nm != null && id == nm.LocalClientId))
            {
                Fx.Banner("A SALA CAIU", "o anfitrião saiu da partida", VoxelFactory.Hex("ff8a7a"), 3f);
                EndMatch(false);
            }
        }

        /// <summary>
        /// Per-frame networking. The manager is looked up and the handlers registered lazily. A
        /// client resends its hello until the roster arrives, the host waits for hellos before
        /// building seats, and once started the host sends state every second.
        /// </summary>
        void NetUpdate()
        {
            if (!online) return;
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            if (!netHandlers && nm.IsListening && nm.CustomMessagingManager != null) NetRegister();
            if (!netHandlers) return;
            float dt = Time.unscaledDeltaTime;

            if (!host)
            {
                if (!gotRoster)
                {
                    helloT -= dt;
                    // One hello per second carries the protocol number. The host answers once
                    // started, so a lost hello or a late join still gets the roster.
                    if (helloT <= 0f) { helloT = 1f; Send(MHello, 0UL, RoomService.Build(w => w.Write(Proto))); }
                    waitT += dt;
                    // A client that has had no roster after 25 s gives up and leaves.
                    if (waitT > 25f)
                    {
                        Fx.Banner("A SALA CAIU", "o anfitrião não começou a partida", VoxelFactory.Hex("ff8a7a"), 3f);
                        EndMatch(false);
                    }
                }
                return;
            }
            // Before building seats, the host waits until every human in the room roster other
            // than itself has said hello, or for at most 8 s.
            if (!started)
            {
                waitT += dt;
                bool all = true;
                foreach (HallPlayer p in hallRoster)
                    if (!p.bot && p.clientId != myId && !hello.Contains(p.clientId)) { all = false; break; }
                if (all || waitT > 8f) HostBeginOnline();
                return;
            }
            // The periodic state resends the phase and scores, which catches up late joiners and
            // corrects timer drift on clients.
            stateT -= dt;
            if (stateT <= 0f) { stateT = 1f; HostSendState(); }
        }

        /// <summary>
        /// started is set before HostStartFlow, so the state sent from SetPhase is allowed. That
        /// first state reaches clients before any roster and is ignored, which is why roster and
        /// state are sent again here, in that order.
        /// </summary>
        void HostBeginOnline()
        {
            started = true;
            HostBuildSeats(hallRoster);
            mySeat = -1;
            for (int i = 0; i < seats.Count; i++)
                if (!seats[i].bot && seats[i].owner == myId) { mySeat = i; break; }
            HostStartFlow();
            HostSendRoster();
            HostSendState();
        }

        void OnHello(ulong sender, BinaryReader r)
        {
            if (!host) return;
            // A hello with a different protocol number is ignored, and that client never leaves
            // Joining until its own timeout.
            if (r.ReadInt32() != Proto) return;
            hello.Add(sender);
            // After the start, a client that says hello gets the roster and state directly.
            if (started) { HostSendRosterTo(sender); HostSendStateTo(sender); }
        }

        /// <summary>
        /// Layout: protocol int, seed int, bytes for team count, team size, rounds and points mode,
        /// a lobby bool, a seat-count byte, then per seat the owner ulong, robot bool, name string,
        /// skill percent byte and lookKey byte. OnRoster must read in exactly this order.
        /// </summary>
        byte[] RosterData()
        {
            // The fields are copied into locals before the writer lambda, so the lambda only reads
            // these fixed values.
            int n = seats.Count, sd = seed, tc = teamCount, ts = teamSize, rd = rounds, pm = pointsMode; bool lb = lobbyTeams;
            return RoomService.Build(w =>
            {
                w.Write(Proto); w.Write(sd); w.Write((byte)tc); w.Write((byte)ts); w.Write((byte)rd);
                w.Write((byte)pm); w.Write(lb); w.Write((byte)n);
                for (int i = 0; i < n; i++)
                {
                    WSeat s = seats[i];
                    w.Write(s.owner); w.Write(s.bot); w.Write(s.name ?? "");
                    w.Write((byte)Mathf.RoundToInt(s.skill * 100f)); w.Write((byte)s.lookKey);
                }
            });
        }

        void HostSendRoster() { if (online && host) SendAll(MRoster, RosterData()); }
        void HostSendRosterTo(ulong id) { if (online && host) Send(MRoster, id, RosterData()); }

        void OnRoster(ulong sender, BinaryReader r)
        {
            if (host) return;
            // A different protocol number means the layouts may not match, so the client stops
            // instead of reading further.
            if (r.ReadInt32() != Proto)
            {
                Fx.Banner("VERSÃO DIFERENTE", "atualizem o jogo", VoxelFactory.Hex("ff8a7a"), 3f);
                EndMatch(false);
                return;
            }
            seed = r.ReadInt32();
            // Clamped the same way as ParseSettings, so a client never holds a setting the host
            // could not have.
            teamCount = Mathf.Clamp(r.ReadByte(), 2, 4);
            teamSize = Mathf.Clamp(r.ReadByte(), 1, 4);
            rounds = Mathf.Clamp(r.ReadByte(), 1, 15);
            pointsMode = r.ReadByte();
            lobbyTeams = r.ReadBoolean();
            // At most MaxSeats seats are read. The avatars of the old seats are destroyed, because
            // seats may have been reordered or removed.
            int n = Mathf.Min(r.ReadByte(), MaxSeats);
            List<WSeat> old = new List<WSeat>(seats);
            foreach (WSeat s in old) { if (s.av != null) s.av.Destroy(); s.av = null; }
            seats.Clear();
            mySeat = -1;
            for (int i = 0; i < n; i++)
            {
                ulong o = r.ReadUInt64();
                bool b = r.ReadBoolean();
                string nm2 = RoomService.Clean(r.ReadString(), 24);
                float sk = r.ReadByte() / 100f;
                int lk = r.ReadByte();
                WSeat s = new WSeat { owner = o, bot = b, name = nm2, skill = sk, lookKey = lk };
                // Team, MVP count, contribution and round wins carry over by index until the next
                // state message overwrites them.
                if (i < old.Count) { s.team = old[i].team; s.mvps = old[i].mvps; s.contrib = old[i].contrib; s.roundWins = old[i].roundWins; }
                // Look order: the room roster entry for a human, this machine's own look for its
                // seat, and otherwise BotLook from the host's seed and the seat's lookKey.
                HallPlayer rp = b ? null : RosterOf(o);
                s.look = rp != null && rp.look != null ? rp.look.Clone()
                       : !b && o == myId ? MyLook()
                       : BotLook(seed, lk);
                // A human who held the same index before keeps the look already shown, which
                // avoids a visible swap on every roster resend.
                if (i < old.Count && old[i].owner == o && old[i].look != null && !b) s.look = old[i].look;
                seats.Add(s);
                if (!b && o == myId) mySeat = i;
            }
            // From now on, state messages are applied. Until this point they are ignored, because
            // their per-seat rows need these seats.
            gotRoster = true;
            RefreshStage();
        }

        /// <summary>
        /// Layout: phase byte, phase time and length as floats, round and rounds as shorts, game as
        /// sbyte, seed int, MVP and winner as sbytes, mask int, team-count byte, four team rows, a
        /// seat-count byte, then per seat team sbyte, MVP byte, robot bool and contribution short.
        /// </summary>
        byte[] StateData()
        {
            int n = seats.Count;
            byte ph = (byte)st; float pt = phaseT, pl = phaseLen; int rd = round, rds = rounds, gm = curGame, sd = curSeed;
            int mv = lastMvp, fw = finalWinner, mask = playMask, tc = teamCount;
            // Copies are taken so the writer lambda reads the values as they were at this call.
            int[] tp = (int[])teamPoints.Clone(), tw = (int[])teamWins.Clone(), lg = (int[])lastGain.Clone(), lr = (int[])lastRank.Clone();
            return RoomService.Build(w =>
            {
                // The signed byte fields keep -1 for "no game", "no MVP" and "no winner".
                w.Write(ph); w.Write(pt); w.Write(pl); w.Write((short)rd); w.Write((short)rds); w.Write((sbyte)gm);
                w.Write(sd); w.Write((sbyte)mv); w.Write((sbyte)fw); w.Write(mask); w.Write((byte)tc);
                for (int t = 0; t < 4; t++) { w.Write((short)tp[t]); w.Write((byte)tw[t]); w.Write((byte)lg[t]); w.Write((byte)lr[t]); }
                w.Write((byte)n);
                for (int i = 0; i < n; i++)
                {
                    WSeat s = seats[i];
                    // MVP counts are clamped to 0..255 and contributions to 0..32767 so each fits
                    // its field.
                    w.Write((sbyte)s.team); w.Write((byte)Mathf.Clamp(s.mvps, 0, 255));
                    w.Write(s.bot); w.Write((short)Mathf.Clamp(s.contrib, 0, 32767));
                }
            });
        }

        /// <summary>
        /// Nothing goes out before started. Clients still joining get state through HostSendStateTo
        /// when their hello arrives.
        /// </summary>
        void HostSendState() { if (online && host && started) SendAll(MSt, StateData()); }
        void HostSendStateTo(ulong id) { if (online && host && started) Send(MSt, id, StateData()); }

        void OnState(ulong sender, BinaryReader r)
        {
            // A client without a roster has no seats to line the per-seat rows up with, so the
            // whole message is skipped.
            if (host || !gotRoster) return;
            // The phase byte is clamped to 0..7, the range of the eight WSt values.
            WSt s = (WSt)Mathf.Clamp(r.ReadByte(), 0, 7);
            float pt = r.ReadSingle(), pl = r.ReadSingle();
            int rd = r.ReadInt16(), rds = r.ReadInt16(), gm = r.ReadSByte(), sd = r.ReadInt32();
            int mv = r.ReadSByte(), fw = r.ReadSByte(), mask = r.ReadInt32();
            teamCount = Mathf.Clamp(r.ReadByte(), 2, 4);
            for (int t = 0; t < 4; t++)
            {
                teamPoints[t] = r.ReadInt16(); teamWins[t] = r.ReadByte(); lastGain[t] = r.ReadByte(); lastRank[t] = r.ReadByte();
            }
            int n = r.ReadByte();
            bool teamsChanged = false;
            for (int i = 0; i < n; i++)
            {
                int team = r.ReadSByte(); int mvps = r.ReadByte(); bool bot = r.ReadBoolean(); int con = r.ReadInt16();
                if (i < seats.Count)
                {
                    WSeat ws = seats[i];
                    if (ws.team != team) { ws.team = team; teamsChanged = true; }
                    ws.mvps = mvps; ws.contrib = con;
                    // The robot flag only changes from human to robot here. A seat going back to
                    // human needs a new roster.
                    if (bot && !ws.bot) ws.bot = true;
                }
            }
            round = rd; rounds = rds; curGame = gm; curSeed = sd; lastMvp = mv; finalWinner = fw; playMask = mask;
            bool phaseChanged = s != st;
            // Effects fire only on a real phase change, so the periodic resend does not replay
            // sounds or banners.
            if (phaseChanged) { st = s; phaseLen = pl; OnPhaseFx(s); }
            // The local timer is only moved on a phase change or when it drifts more than 0.5 s,
            // which keeps countdowns smooth between sends.
            if (phaseChanged || Mathf.Abs(phaseT - pt) > 0.5f) phaseT = pt;
            phaseLen = pl;
            if (teamsChanged || phaseChanged) RefreshStage();
            // A client starts the minigame when state says Game for a round it has not begun.
            // BeginRound's guard blocks repeats.
            if (st == WSt.Game && round != lastBegun && curGame >= 0) BeginRound();
        }

        // ---------------- picking a team (lobby) ----------------
        void PickTeam(int t)
        {
            // Picks count only during the Teams phase and only for a player who has a seat.
            if (st != WSt.Teams || mySeat < 0) return;
            // The host side applies its own pick directly, while a client sends the team number as
            // one byte for the host to validate.
            if (IsHostSide) { HostPick(mySeat, t); return; }
            byte tb = (byte)t;
            Send(MPick, 0UL, RoomService.Build(w => w.Write(tb)));
        }

        void OnPick(ulong sender, BinaryReader r)
        {
            if (!host) return;
            // Read as an unsigned byte, so a negative team cannot arrive, and HostPick rejects
            // values of teamCount or more.
            int t = r.ReadByte();
            for (int i = 0; i < seats.Count; i++)
                if (!seats[i].bot && seats[i].owner == sender) { HostPick(i, t); return; }
        }

        // Capacity of a team: every team reaches the same size, so nobody may stack up —
        // unless there are more humans than seats; there the cap grows to fit everybody.
        int TeamCap()
        {
            int humans = 0;
            foreach (WSeat s in seats) if (!s.bot) humans++;
            // Example: team size 1 with 2 teams and 3 humans gives a cap of ceil(1.5) = 2. Team
            // size 2 with 3 humans stays at 2.
            return Mathf.Max(teamSize, Mathf.CeilToInt(humans / (float)teamCount));
        }

        void HostPick(int seat, int t)
        {
            if (st != WSt.Teams || seat < 0 || seat >= seats.Count || t < 0 || t >= teamCount) return;
            // Picking your own team again, or a team already at the cap in humans, changes nothing
            // and sends nothing.
            if (seats[seat].team == t) return;
            if (TeamHumans(t) >= TeamCap()) return; // full
            seats[seat].team = t;
            Sfx.Play(Snd.Blink, 0.5f, 1.2f);
            RefreshStage();
            HostSendState();
        }

        void HostSendBye() { SendAll(MBye, RoomService.Build(w => w.Write((byte)1))); }
        /// <summary>
        /// A client told "bye" ends with back set to true, returning to the room with the host.
        /// </summary>
        void OnBye(ulong sender, BinaryReader r) { if (host) return; EndMatch(true); }

        // ---------------- drawing: standing stage ----------------
        // Bastion spots around the center square, one per team (index order = the display
        // order of Ordem do Céu, Legião Rubra, Guarda Verdejante, Coroa Dourada).
        Vector3 Bastion(int t)
        {
            // Example: with 3 teams, team 1 has angle π/2 and sits at (0, 0, 11). The clamp keeps
            // an out-of-range team on the last angle.
            float[] ang = teamCount == 3 ? Ang3 : teamCount == 2 ? Ang2 : Ang4;
            float a = ang[Mathf.Clamp(t, 0, ang.Length - 1)];
            return new Vector3(Mathf.Cos(a) * 11f, 0f, Mathf.Sin(a) * 9f + 2f);
        }

        void BuildStage()
        {
            // Any older square is cleared first, so building twice never leaves two squares.
            ClearStage();
            GameObject go = new GameObject("PracaDosEstandartes");
            stageRoot = go.transform;
            stageRoot.position = StageOrigin;
            camPivot = VoxelFactory.Pivot(stageRoot, Vector3.zero, "CameraPraca");
            BuildStageMesh();
            SetupStageCamera(true);
        }

        // (Re)builds the square: marble disk, a ring of lightstones, a central tower with
        // banners, one bastion per team (floor, banner, braziers, columns, spinning crest)
        // and the victory podium. Rebuilt when the number of teams changes.
        void BuildStageMesh()
        {
            // Rebuilding keeps the camera pivot and the avatars, which are named BonecoPraca, and
            // destroys every other child.
            if (stageRoot == null) return;
            for (int i = stageRoot.childCount - 1; i >= 0; i--)
            {
                Transform c = stageRoot.GetChild(i);
                if (c == camPivot || c.name == "BonecoPraca") continue;
                UnityEngine.Object.Destroy(c.gameObject);
            }
            builtTeams = teamCount;
            // A fixed seed makes every rebuild of the square come out the same.
            MgArena a = new MgArena(new System.Random(77), 0);
            a.Disk(17f, 0f, VoxelFactory.Hex("f2ece0"), VoxelFactory.Hex("e6dccb"), 0.9f);
            // Inner ring of lightstones around the standing avatars.
            for (int i = 0; i < MaxSeats; i++)
            {
                // Sixteen stones evenly spaced on a circle of radius 4.2.
                float ang = i / 16f * Mathf.PI * 2f;
                a.AddC(new Vector3(Mathf.Cos(ang) * 4.2f, 0.03f, Mathf.Sin(ang) * 4.2f), new Vector3(0.7f, 0.05f, 0.7f),
                    VoxelFactory.Hex("e8c060"), i % 4 == 0);
            }
            // Central tower with one banner per team color and a floating gem on top.
            Vector3 oc = new Vector3(0f, 0f, 9f);
            a.Column(oc, 9f, 2.2f, false);
            for (int i = 0; i < 4; i++)
            {
                // Four banners at quarter turns around the tower, one per team color, whatever the
                // team count.
                float ang = i * Mathf.PI * 0.5f;
                a.Banner(oc + new Vector3(Mathf.Cos(ang) * 1.9f, 0f, Mathf.Sin(ang) * 1.9f), TeamColor(i), 8.5f, ang);
            }
            // The gem pivot sits above the tower at height 12.4 and z 9, the same point
            // UpdateStage bobs it around.
            towerGem = VoxelFactory.Pivot(stageRoot, oc + new Vector3(0f, 12.4f, 0f), "CristalDaTorre");
            VoxelFactory.Cube(towerGem, Vector3.zero, new Vector3(1.1f, 1.6f, 1.1f), VoxelFactory.Hex("fff2b0"), true, false, false, "v");
            VoxelFactory.Cube(towerGem, Vector3.zero, new Vector3(1.5f, 0.5f, 1.5f), VoxelFactory.Hex("ffd86a"), true, false, false, "v");

            for (int i = 0; i < 4; i++)
            {
                // All four old crests are destroyed on each rebuild, and only teams in play get a
                // new one.
                if (crest[i] != null) { Destroy(crest[i].gameObject); crest[i] = null; }
                if (i >= teamCount) continue;
                Vector3 bp = Bastion(i);
                Color tc = TeamColor(i);
                Color dk = Color.Lerp(tc, Color.black, 0.45f);
                a.AddC(bp + new Vector3(0f, 0.2f, 0f), new Vector3(6.0f, 0.4f, 4.4f), VoxelFactory.Hex("e2d8c6"), false);
                a.AddC(bp + new Vector3(0f, 0.44f, 0f), new Vector3(5.4f, 0.08f, 3.8f), dk, false);
                a.AddC(bp + new Vector3(0f, 0.5f, 0f), new Vector3(4.6f, 0.05f, 3f), tc, true);
                // Bastions further back than z 2 get their banner behind them. The others get it
                // on their outer side in x, so with 2 teams the banners stand at x -14.2 and 14.2.
                Vector3 bannerAt = bp + new Vector3(0f, 0f, bp.z > 2f ? 2.4f : -2.4f);
                if (bp.z <= 2f) bannerAt = bp + new Vector3(bp.x > 0f ? 3.2f : -3.2f, 0f, 0f);
                // Atan2(-z, -x) is the heading from the bastion toward the square's center, which
                // turns the banner to face inward.
                a.Banner(bannerAt, tc, 7f, Mathf.Atan2(-bp.z, -bp.x));
                a.Brazier(bp + new Vector3(2.6f, 0.4f, 1.7f), tc);
                a.Brazier(bp + new Vector3(-2.6f, 0.4f, 1.7f), tc);
                a.Column(bp + new Vector3(2.8f, 0.4f, -1.9f), 3f, 0.7f, true);
                a.Column(bp + new Vector3(-2.8f, 0.4f, -1.9f), 3f, 0.7f, true);
                Transform cg = VoxelFactory.Pivot(stageRoot, bp + new Vector3(0f, 4.2f, 0f), "Brasao");
                VoxelFactory.Cube(cg, Vector3.zero, new Vector3(0.9f, 0.9f, 0.9f), tc, true, false, false, "v");
                VoxelFactory.Cube(cg, Vector3.zero, new Vector3(0.55f, 1.3f, 0.55f), Color.Lerp(tc, Color.white, 0.55f), true, false, false, "v");
                crest[i] = cg;
            }
            // Victory podium: 1st/2nd/3rd.
            float[] ph = { 1.4f, 0.95f, 0.6f };
            // Steps for 1st, 2nd and 3rd: 1st is in the middle and tallest, 2nd on the left, 3rd
            // on the right. RefreshStage uses the same heights and offsets so winners stand on top
            // of them.
            float[] off = { 0f, -2.6f, 2.6f };
            for (int i = 0; i < 3; i++)
            {
                a.AddC(PodiumAt + new Vector3(off[i], ph[i] * 0.5f, 0f), new Vector3(2.4f, ph[i], 2.2f), VoxelFactory.Hex("f2ece0"), false);
                a.AddC(PodiumAt + new Vector3(off[i], ph[i] + 0.03f, 0f), new Vector3(2.5f, 0.06f, 2.3f),
                    i == 0 ? VoxelFactory.Hex("ffd23f") : i == 1 ? VoxelFactory.Hex("d8d8e8") : VoxelFactory.Hex("d89a5a"), true);
            }
            a.Backdrop(20f, -8f);
            a.Bake(stageRoot, "PracaMalha");
        }

        /// <summary>
        /// Avatars are destroyed through the seats list, so this must run while the seats are still
        /// present.
        /// </summary>
        void ClearStage()
        {
            foreach (WSeat s in seats)
            {
                if (s.av != null) s.av.Destroy();
                s.av = null;
            }
            if (stageRoot != null) Destroy(stageRoot.gameObject);
            stageRoot = null; camPivot = null; towerGem = null;
            for (int i = 0; i < 4; i++) crest[i] = null;
            builtTeams = -1;
        }

        /// <summary>
        /// Showing the square again snaps the camera, restores the square's atmosphere and picks
        /// the music for the final or the lobby.
        /// </summary>
        void ShowStage(bool on)
        {
            if (stageRoot != null) stageRoot.gameObject.SetActive(on);
            if (on)
            {
                SetupStageCamera(true);
                MgArena.Atmosphere(0, StageOrigin);
                Sfx.PlayMusic(st == WSt.Final ? Music.Elf : Music.Plains);
            }
        }

        void RefreshStage()
        {
            if (stageRoot == null) return;
            // A changed team count, for example after a roster from the host, rebuilds the square
            // before anyone is placed.
            if (builtTeams != teamCount) BuildStageMesh();
            for (int i = 0; i < seats.Count && i < MaxSeats; i++)
            {
                WSeat s = seats[i];
                Color c = s.team >= 0 ? TeamColor(s.team) : Color.white;
                // New avatars take their team color only here. They are placed on a spiral start
                // spot and walk to their target from there.
                if (s.av == null)
                {
                    s.av = new MgAvatar();
                    s.av.Build(stageRoot, s.look, c, s.name);
                    s.av.root.name = "BonecoPraca";
                    // Example: seat 0 starts at (2.5, 0, -1) and seat 1 at about (1.55, 0, 0.96).
                    stagePos[i] = new Vector3(Mathf.Cos(i * 0.9f) * 2.5f, 0f, Mathf.Sin(i * 0.9f) * 2.5f - 1f);
                    s.av.Place(StageOrigin + stagePos[i]);
                }
            }
            // Per-team slot counters, with index 4 used for seats without a valid team.
            int[] slot = new int[5];
            for (int i = 0; i < seats.Count && i < MaxSeats; i++)
            {
                WSeat s = seats[i];
                int team = s.team >= 0 && s.team < teamCount ? s.team : 4;
                int k = slot[team]++;
                if (team < 4)
                {
                    Vector3 bp = Bastion(team);
                    // This points from the bastion toward the center, and side is perpendicular to
                    // it. Four stand per row at side offsets of -1.65, -0.55, 0.55 and 1.65. The
                    // first row is 0.4 toward the center, each further row steps 1.1 back, and all
                    // stand 0.5 up on the bastion floor.
                    Vector3 outward = (-bp).normalized;
                    Vector3 side = new Vector3(-outward.z, 0f, outward.x);
                    // Standing inside the bastion, on the team colors.
                    stageTarget[i] = bp + new Vector3(0f, 0.5f, 0f) + side * ((k % 4 - 1.5f) * 1.1f) + outward * ((k / 4) * -1.1f + 0.4f);
                }
                else
                {
                    // Seats without a team stand on an arc near the center, 0.7 radians apart.
                    float ang = k * 0.7f + 1f;
                    stageTarget[i] = new Vector3(Mathf.Cos(ang) * 3f, 0f, Mathf.Sin(ang) * 2.2f - 1.5f);
                }
            }
            if (st == WSt.Final && finalWinner >= 0)
            {
                int rankSlot = 0;
                float[] ph = { 1.4f, 0.95f, 0.6f };
                float[] off = { 0f, -2.6f, 2.6f };
                int mvp = MatchMvp();
                // If the match MVP belongs to the winning team, it takes the top step.
                if (mvp >= 0 && mvp < seats.Count && seats[mvp].team == finalWinner)
                {
                    stageTarget[mvp] = PodiumAt + new Vector3(0f, ph[0], 0f);
                    rankSlot = 1;
                }
                for (int i = 0; i < seats.Count && i < MaxSeats; i++)
                {
                    if (seats[i].team != finalWinner || i == mvp) continue;
                    // The remaining winners fill the steps that are left, then a line beside the
                    // podium. Example: a team of four with the MVP puts the MVP on 1st, the next
                    // two on 2nd and 3rd, and the fourth at x -4.6.
                    if (rankSlot < 3) stageTarget[i] = PodiumAt + new Vector3(off[rankSlot], ph[rankSlot], 0f);
                    else stageTarget[i] = PodiumAt + new Vector3(-4.6f + (rankSlot - 3) * 1.2f, 0f, 1.6f);
                    rankSlot++;
                }
            }
        }

        void UpdateStage(float dt)
        {
            // Nothing moves while the square is hidden during a minigame.
            if (stageRoot == null || !stageRoot.gameObject.activeSelf) return;
            float now = Time.unscaledTime;
            for (int i = 0; i < seats.Count && i < MaxSeats; i++)
            {
                WSeat s = seats[i];
                if (s.av == null) continue;
                Vector3 target = stageTarget[i];
                Vector3 cur = stagePos[i];
                Vector3 d = target - cur;
                float dist = new Vector2(d.x, d.z).magnitude;
                // Avatars walk at 7 units per second when more than 6 away and at 4.5 otherwise.
                // MoveTowards never overshoots the target.
                Vector3 np = Vector3.MoveTowards(cur, target, dt * (dist > 6f ? 7f : 4.5f));
                float sp = dt > 0.0001f ? (np - cur).magnitude / dt : 0f;
                stagePos[i] = np;
                s.av.Place(StageOrigin + np);
                // The measured speed feeds the walk animation through frame-rate-independent
                // smoothing (1 - e^(-10·dt)).
                s.av.moveSpeed = Mathf.Lerp(s.av.moveSpeed, sp, 1f - Mathf.Exp(-dt * 10f));
                // A moving avatar faces its heading, and a stopped one turns toward 180 degrees at
                // up to 240 degrees per second.
                if (dist > 0.1f) s.av.yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
                else s.av.yaw = Mathf.MoveTowardsAngle(s.av.yaw, 180f, dt * 240f);
                int pose = 0;
                // Pose 1 is for the final winners or the round's first-place team on the score
                // screen, and pose 2 is for the losers at the end. Any avatar still walking uses
                // pose 0.
                if (st == WSt.Final && finalWinner >= 0) pose = s.team == finalWinner ? 1 : 2;
                else if (st == WSt.Score && s.team >= 0 && s.team < 4 && lastRank[s.team] == 0) pose = 1;
                if (dist > 0.3f) pose = 0;
                s.av.pose = pose;
                s.av.Tick(dt);
            }
            // Floating tower gem over the center; team crests spinning over their bastions.
            if (towerGem != null)
            {
                towerGem.localRotation = Quaternion.Euler(0f, now * 50f, 0f);
                towerGem.localPosition = new Vector3(0f, 12.4f + Mathf.Sin(now * 1.4f) * 0.3f, 9f);
            }
            for (int i = 0; i < 4; i++)
            {
                if (crest[i] == null) continue;
                crest[i].localRotation = Quaternion.Euler(0f, now * 70f + i * 40f, 0f);
                // The crests of first-place teams grow and pulse during Score, easing back to
                // normal size afterwards.
                float k = (st == WSt.Score && i < teamCount && lastRank[i] == 0) ? 1.25f + Mathf.Abs(Mathf.Sin(now * 5f)) * 0.2f : 1f;
                crest[i].localScale = Vector3.Lerp(crest[i].localScale, Vector3.one * k, 1f - Mathf.Exp(-dt * 6f));
            }
            // Fires about twice a second: Repeat(now·2, 1) falls below dt·2 in the frame where a
            // half-second boundary passes.
            if (st == WSt.Final && Mathf.Repeat(now * 2f, 1f) < dt * 2f && finalWinner >= 0)
                Fx.Burst(StageOrigin + PodiumAt + new Vector3(UnityEngine.Random.Range(-3f, 3f), 4f, UnityEngine.Random.Range(-1f, 1f)),
                    TeamColor(finalWinner), 14, 6f, 0.14f, 1f, 14f, 0.6f);
            UpdateStageCamera(dt);
            Background b = Background.I;
            // Set every frame, which keeps the background centered on the square at a fixed time
            // of day.
            if (b != null) { b.center = StageOrigin; b.timeOfDay = 0.45f; }
        }

        void SetupStageCamera(bool snap)
        {
            CameraRig rig = CameraRig.I;
            if (rig == null || camPivot == null) return;
            rig.showcase = false; rig.targets.Clear(); rig.follow = camPivot;
            rig.followSharp = false; rig.followSide = 0f; rig.followHeight = 0f; rig.fovBoost = 0f;
            camPivot.position = StageOrigin + new Vector3(0f, 1f, 0f);
            rig.followDist = 34f; rig.followPitch = 38f;
            // Snapping jumps the camera into place instead of gliding from wherever the minigame
            // left it.
            if (snap) rig.SnapTo(camPivot.position, rig.followDist);
        }

        // While the stage is on-screen the camera orbits the center slowly; in the lobby it
        // settles facing forward, and on the victory podium it closes in and sways gently.
        void UpdateStageCamera(float dt)
        {
            // The minigame owns the camera during Game, so this returns early.
            CameraRig rig = CameraRig.I;
            if (rig == null || camPivot == null || st == WSt.Game) return;
            // Takes the rig back if something else set it to follow another target.
            if (rig.follow != camPivot) { rig.showcase = false; rig.follow = camPivot; }
            Vector3 look = new Vector3(0f, 1f, 0f);
            float dist = 34f, pitch = 36f;
            if (st == WSt.Final)
            {
                look = PodiumAt + new Vector3(0f, 1.6f, 0f); dist = 15f; pitch = 16f;
                // On the final screen the camera sways up to 14 degrees either side of front,
                // while in other non-lobby phases it orbits at 5 degrees per second.
                camYaw = Mathf.MoveTowardsAngle(camYaw, Mathf.Sin(Time.unscaledTime * 0.3f) * 14f, dt * 20f);
            }
            else if (st == WSt.Teams)
            {
                dist = 30f; pitch = 46f;
                camYaw = Mathf.MoveTowardsAngle(camYaw, 0f, dt * 30f);
            }
            else camYaw = Mathf.Repeat(camYaw + dt * 5f, 360f);
            // Frame-rate-independent easing of the pivot and the distance toward their goals.
            camPivot.position = Vector3.Lerp(camPivot.position, StageOrigin + look, 1f - Mathf.Exp(-dt * 3f));
            rig.followDist = Mathf.Lerp(rig.followDist, dist, 1f - Mathf.Exp(-dt * 2f));
            rig.followPitch = pitch;
            rig.followYaw = camYaw;
            rig.followHeight = 0f;
        }

        // Keeps the square's own fog while the stage is shown.
        void LateUpdate()
        {
            // The square's fog is applied each frame only while it is on screen, so the minigame's
            // own fog is left alone during Game.
            if (!running || st == WSt.Game || stageRoot == null || !stageRoot.gameObject.activeSelf) return;
            MgArena.FogFor(0);
        }

        // ---------------- drawing: HUD ----------------
        void OnGUI()
        {
            // The HUD is hidden during a minigame, which draws its own.
            if (!running || st == WSt.Game) return;
            Gui.Begin();
            if (cam == null) cam = Camera.main;
            if (cam != null) Hud.DrawPopups(cam);
            DrawStageNames();
            switch (st)
            {
                case WSt.Joining: DrawJoining(); break;
                case WSt.Teams: DrawTeams(); break;
                case WSt.Reveal: DrawReveal(); break;
                case WSt.Next: DrawTopScore(); DrawNext(); break;
                case WSt.Score: DrawScore(); break;
                case WSt.Final: DrawFinal(); break;
            }
            if (paused) DrawPause();
        }

        /// <summary>
        /// True when this machine's seat is on team t. It is false while mySeat is unknown.
        /// </summary>
        bool Mine(int t) { return mySeat >= 0 && mySeat < seats.Count && seats[mySeat].team == t; }

        void DrawStageNames()
        {
            if (cam == null || stageRoot == null || !stageRoot.gameObject.activeSelf) return;
            for (int i = 0; i < seats.Count; i++)
            {
                WSeat s = seats[i];
                if (s.av == null || !s.av.Visible) continue;
                Vector3 sp = cam.WorldToScreenPoint(s.av.Head + Vector3.up * 0.3f);
                // Points behind or too close to the camera are skipped. The screen position is
                // divided by Gui.Scale and flipped from screen to GUI y.
                if (sp.z < 0.5f) continue;
                float gx = sp.x / Gui.Scale, gy = (Screen.height - sp.y) / Gui.Scale;
                Loc.Suspend = true;
                Gui.Text(new Rect(gx - 110f, gy - 22f, 220f, 22f), s.name, i == mySeat ? 15 : 13,
                    s.team >= 0 ? TeamColor(s.team) : Color.white, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
            }
        }

        void DrawJoining()
        {
            float W = Gui.W, H = Gui.H;
            Gui.Text(new Rect(0f, H * 0.4f, W, 60f), DisplayName.ToUpperInvariant(), 44, Gui.Accent, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0f, H * 0.4f + 64f, W, 30f), "preparando a guerra...", 20, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
        }

        /// <summary>
        /// Draws the lobby: one card per team with human rows and robot placeholders, the list of
        /// players without a team, the host's game pool toggles, and the start and shuffle buttons
        /// or a client's countdown.
        /// </summary>
        void DrawTeams()
        {
            float W = Gui.W, H = Gui.H;
            Gui.Text(new Rect(0f, 26f, W, 54f), "ESCOLHA O SEU ESTANDARTE", 40, Gui.Accent, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0f, 80f, W, 26f), teamCount + " times  •  " + teamSize + " por time  •  "
                + rounds + " rodadas  •  robôs completam as vagas", 17, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            // Team cards: name + members + a button to enter (humans), up to 4 columns.
            int cap = TeamCap();
            // Cards are at most 330 wide with 18 between them. Example: width 1920 with 3 teams
            // computes 588, capped to 330, and the row of cards starts at x 447.
            float cardW = Mathf.Min(330f, (W - 120f - (teamCount - 1) * 18) / teamCount);
            float x0 = W / 2f - (teamCount * cardW + (teamCount - 1) * 18) / 2f;
            Vector2 mp = Event.current.mousePosition;
            for (int t = 0; t < teamCount; t++)
            {
                Color c = TeamColor(t);
                // Card height is 70 plus 38 per row for the larger of team size and cap, plus 66
                // for the footer.
                Rect box = new Rect(x0 + t * (cardW + 18f), 124f, cardW, 70 + Mathf.Max(teamSize, cap) * 38 + 66);
                Gui.RoundRect(box, new Color(c.r * 0.18f, c.g * 0.18f, c.b * 0.18f, 0.9f), 16f);
                Gui.RoundFrame(box, c, Mine(t) ? 2.5f : 1.2f, 16f);
                Gui.RoundRect(new Rect(box.x, box.y, box.width, 8f), c, 4f);
                Gui.TextFit(new Rect(box.x + 10f, box.y + 16f, box.width - 20f, 34f), TeamNames[t], 22, c, TextAnchor.MiddleCenter, 2);
                int rowY = 0;
                for (int i = 0; i < seats.Count; i++)
                {
                    WSeat s = seats[i];
                    if (s.team != t || s.bot) continue;
                    Rect row = new Rect(box.x + 14f, box.y + 60f + rowY * 38, box.width - 28f, 32f);
                    Gui.RoundRect(row, new Color(1f, 1f, 1f, i == mySeat ? 0.16f : 0.07f), 8f);
                    Loc.Suspend = true;
                    Gui.TextFit(new Rect(row.x + 10f, row.y, row.width - 20f, row.height), s.name + (i == mySeat ? "  (você)" : ""), MaxSeats, Color.white, TextAnchor.MiddleLeft, 1);
                    Loc.Suspend = false;
                    rowY++;
                }
                // Empty rows up to the team size show where robots will go.
                for (; rowY < teamSize; rowY++)
                {
                    Rect row = new Rect(box.x + 14f, box.y + 60f + rowY * 38, box.width - 28f, 32f);
                    Gui.RoundRect(row, new Color(1f, 1f, 1f, 0.03f), 8f);
                    Gui.Text(row, "robô", 14, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                }
                Rect foot = new Rect(box.x + 20f, box.yMax - 56f, box.width - 40f, 44f);
                bool teamFull = TeamHumans(t) >= cap;
                // The join button appears only for a team that is not this player's, not full, and
                // only when this machine has a seat.
                if (!Mine(t) && !teamFull && mySeat >= 0)
                {
                    if (Gui.Button(foot, "ENTRAR", c, 18)) PickTeam(t);
                }
                else Gui.Text(foot, Mine(t) ? "seu time" : teamFull ? "cheio" : "", 15, Mine(t) ? c : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
                // An invisible button over the card body, above the footer, also joins the team.
                if (GUI.Button(new Rect(box.x, box.y, box.width, box.height - 60f), GUIContent.none, GUIStyle.none))
                    if (!Mine(t) && !teamFull) PickTeam(t);
                if (box.Contains(mp) && !Mine(t)) Gui.SoftGlow(box, new Color(c.r, c.g, c.b, 0.2f), 10f);
            }
            // People still without a team (humans, until they click " ENTRAR ").
            int unassigned = 0;
            // Humans still without a team are listed. When the teams are confirmed, FillBots puts
            // them in the smallest team.
            foreach (WSeat s in seats) if (!s.bot && s.team < 0) unassigned++;
            float bannerY = H - 300f;
            if (unassigned > 0)
            {
                string names = "";
                foreach (WSeat s in seats) if (!s.bot && s.team < 0) names += (names.Length > 0 ? ", " : "") + s.name;
                Gui.Text(new Rect(0f, bannerY, W, 24f), "sem time:", 15, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(W / 2f - 500f, bannerY + 24f, 1000f, 24f), names, MaxSeats, Color.white, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
            }
            // Game pool: the host turns each team minigame on or off with a click; at least
            // one stays on.
            Rect pool = new Rect(W / 2f - 560f, H - 230f, 1120f, 92f);
            Gui.RoundRect(pool, Dark, 14f);
            Gui.Text(new Rect(pool.x + 16f, pool.y + 6f, 600f, 24f),
                IsHostSide ? "MINIGAMES DA PARTIDA (clique para tirar ou pôr)" : "MINIGAMES DA PARTIDA", 14, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            int shown = 0;
            for (int i = 0; i < 9; i++) if (MgRegistry.TeamPlay(i)) shown++;
            // Cells share the pool's width minus 16 of padding on each side and 8 between cells.
            // With 5 games, each cell is (1120 - 32 - 32) / 5 = 211.2 wide.
            float cellW = (pool.width - 32f - (shown - 1) * 8) / Mathf.Max(1, shown);
            int k2 = 0;
            for (int i = 0; i < 9; i++)
            {
                if (!MgRegistry.TeamPlay(i)) continue;
                MgRegistry.Entry e = MgRegistry.Get(i);
                bool on = (playMask & (1 << i)) != 0;
                Rect cell = new Rect(pool.x + 16f + k2 * (cellW + 8f), pool.y + 36f, cellW, 44f);
                Gui.RoundRect(cell, on ? new Color(e.color.r * 0.35f, e.color.g * 0.35f, e.color.b * 0.35f, 0.95f) : new Color(1f, 1f, 1f, 0.04f), 10f);
                Gui.RoundFrame(cell, on ? e.color : new Color(1f, 1f, 1f, 0.2f), on ? 1.6f : 0.8f, 10f);
                Gui.TextFit(new Rect(cell.x + 6f, cell.y + 2f, cell.width - 12f, 24f), e.name, 14, on ? Color.white : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(cell.x, cell.y + 24f, cell.width, 18f), e.tag, 11, on ? e.color : Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                if (IsHostSide && GUI.Button(cell, GUIContent.none, GUIStyle.none))
                {
                    // XOR toggles the game's bit. A change that would leave no bit set is refused,
                    // so at least one game stays in the pool. Clients see the new mask with the
                    // host's state.
                    int m = playMask ^ (1 << i);
                    if (m != 0) { playMask = m; Sfx.Play(Snd.Click, 0.5f, 1.2f); if (online && host) HostSendState(); }
                }
                k2++;
            }
            // "Start" + shuffle: the host starts when the teams are set. The shuffle only
            // moves the humans.
            float m0 = Mathf.Max(0f, phaseLen - phaseT);
            float by = H - 120f;
            // Only the host side has controls. The countdown shows phaseLen minus phaseT, and
            // Update confirms the teams when it runs out.
            if (IsHostSide)
            {
                // The return stops drawing this lobby frame once the phase has changed.
                if (Gui.MenuButton(new Rect(W / 2f - 330f, by, 320f, 66f), "COMEÇAR", "play2", 4, 24))
                { HostConfirmTeams(); return; }
                if (Gui.Button(new Rect(W / 2f + 10f, by + 6f, 320f, 54f), "EMBARALHAR TIMES", Gui.PanelLight, 18))
                    HostShuffleHumans();
                Gui.Text(new Rect(0f, by + 70f, W, 24f), "começa sozinho em " + Mathf.CeilToInt(m0) + " s  •  quem estiver sem time vai para o menor", 14, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            }
            else
            {
                Gui.Text(new Rect(0f, by + 10f, W, 40f), "o anfitrião começa a partida  •  " + Mathf.CeilToInt(m0) + " s", 20, Color.white, TextAnchor.MiddleCenter, 2);
            }
        }

        /// <summary>
        /// Team cards slide in one after another over the reveal.
        /// </summary>
        void DrawReveal()
        {
            float W = Gui.W;
            Gui.Text(new Rect(0f, 40f, W, 60f), lobbyTeams ? "OS TIMES ESTÃO PRONTOS" : "TIMES SORTEADOS", 44, Gui.Accent, TextAnchor.MiddleCenter, 3);
            float cardW = Mathf.Min(320f, (W - 120f - (teamCount - 1) * 18) / teamCount);
            float x0 = W / 2f - (teamCount * cardW + (teamCount - 1) * 18) / 2f;
            for (int t = 0; t < teamCount; t++)
            {
                // Each card starts 0.25 s after the previous one and takes 0.5 s to arrive.
                // Example: card 2 at phaseT 0.75 has rt 0.5, so it is drawn 30 lower at half
                // opacity.
                float rt = Mathf.Clamp01((phaseT - t * 0.25f) / 0.5f);
                if (rt <= 0f) continue;
                Color c = TeamColor(t);
                int m = TeamMembers(t);
                Rect box = new Rect(x0 + t * (cardW + 18f), 130f + (1f - rt) * 60f, cardW, 64f + m * 34);
                Gui.RoundRect(box, new Color(c.r * 0.2f, c.g * 0.2f, c.b * 0.2f, 0.9f * rt), 16f);
                Gui.RoundFrame(box, new Color(c.r, c.g, c.b, rt), 2f, 16f);
                Gui.TextFit(new Rect(box.x + 10f, box.y + 12f, box.width - 20f, 34f), TeamNames[t], 22, c, TextAnchor.MiddleCenter, 2);
                int ry = 0;
                for (int i = 0; i < seats.Count; i++)
                {
                    if (seats[i].team != t) continue;
                    Loc.Suspend = true;
                    Gui.TextFit(new Rect(box.x + 14f, box.y + 54f + ry * 34, box.width - 28f, 30f), seats[i].name + (i == mySeat ? "  (você)" : ""), MaxSeats, i == mySeat ? Color.white : new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
                    Loc.Suspend = false;
                    ry++;
                }
            }
        }

        void DrawNext()
        {
            float W = Gui.W, H = Gui.H;
            // Roulette of the picked minigames until one is drawn.
            List<int> pool = new List<int>();
            // The roulette shows the allowed team games.
            for (int i = 0; i < 9; i++)
                if ((playMask & (1 << i)) != 0 && MgRegistry.TeamPlay(i)) pool.Add(i);
            // The drawn game is added even when it came from PickGame's fallback outside the mask,
            // so the wheel can land on it.
            if (curGame >= 0 && !pool.Contains(curGame)) pool.Add(curGame);
            if (pool.Count == 0) return;
            int curIdx = Mathf.Max(0, pool.IndexOf(curGame));
            // Whole laps at the start, then an ease-out settle that always lands on the
            // drawn minigame.
            float u = Mathf.Clamp01(phaseT / 2.3f);
            // The wheel takes 2.3 s, with cubic ease-out so it slows toward the end.
            float eased = 1f - Mathf.Pow(1f - u, 3f);
            // Three full laps plus the drawn game's index make the final position land exactly on
            // it. Example: 4 games with the drawn one at index 2 give 14 steps, and 14 mod 4 is 2.
            float laps = pool.Count * 3 + curIdx;
            float distance = eased * laps;
            int baseIdx = Mathf.FloorToInt(distance) % pool.Count;
            float frac = distance - Mathf.Floor(distance);

            Rect rb = new Rect(W / 2f - 380f, H * 0.24f, 760f, 380f);
            Gui.GlassPanel(rb, 22f);
            Gui.Text(new Rect(rb.x, rb.y + 18f, rb.width, 34f), "RODADA " + round + " / " + rounds, 26, Color.white, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(rb.x, rb.y + 54f, rb.width, 24f), "próximo minigame", 15, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            // Names scroll while the wheel runs.
            for (int k = -1; k <= 1; k++)
            {
                MgRegistry.Entry e = MgRegistry.Get(pool[(baseIdx + k + pool.Count) % pool.Count]);
                // The fractional step scrolls the names smoothly while the wheel turns and is
                // dropped once it has stopped.
                float y = rb.y + 150f + (k - ((u < 1f) ? frac : 0f)) * 64f;
                float a = k == 0 ? 1f : 0.35f;
                Gui.Text(new Rect(rb.x, y - 26f, rb.width, 52f), e.name.ToUpperInvariant(), k == 0 ? 40 : 26,
                    new Color(e.color.r, e.color.g, e.color.b, a), TextAnchor.MiddleCenter, 3);
            }
            // Sounds play only on Repaint events, since OnGUI runs several times per frame for
            // other events.
            bool settled = Event.current.type == EventType.Repaint;
            if (u >= 1f && curGame >= 0)
            {
                MgRegistry.Entry e = MgRegistry.Get(curGame);
                Gui.RoundRect(new Rect(rb.x + 60f, rb.y + 236f, rb.width - 120f, 4f), e.color, 2f);
                Gui.Text(new Rect(rb.x, rb.y + 250f, rb.width, 26f), e.tag.ToUpperInvariant(), MaxSeats, e.color, TextAnchor.MiddleCenter, 1);
                // Shows what 1st place earns, including the doubled last round in "double" mode.
                Gui.Text(new Rect(rb.x, rb.y + 290f, rb.width, 30f), "valendo " + PointsFor(0, round >= rounds) + " pontos para o 1º lugar",
                    18, Gui.Accent, TextAnchor.MiddleCenter, 1);
                if (settled && !tadaDone) { tadaDone = true; Sfx.Play(Snd.Tada, 0.6f); }
            }
            else if (settled && baseIdx != rouletteIdx) { rouletteIdx = baseIdx; Sfx.Play(Snd.Click, 0.25f, 1.6f); }
        }

        void DrawTopScore()
        {
            float W = Gui.W;
            float bw = 210f;
            // Centers one box per team, each 210 wide with gaps of 10.
            float x0 = W / 2f - (teamCount * bw + (teamCount - 1) * 10) / 2f;
            for (int t = 0; t < teamCount; t++)
            {
                Color c = TeamColor(t);
                Rect box = new Rect(x0 + t * (bw + 10f), 16f, bw, 44f);
                Gui.RoundRect(box, new Color(c.r * 0.25f, c.g * 0.25f, c.b * 0.25f, 0.9f), 10f);
                Gui.RoundFrame(box, c, Mine(t) ? 2f : 1f, 10f);
                Gui.TextFit(new Rect(box.x + 10f, box.y, box.width - 60f, box.height), TeamNames[t], 14, c, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(box.xMax - 54f, box.y, 46f, box.height), "" + teamPoints[t], 22, Color.white, TextAnchor.MiddleRight, 2);
            }
        }

        int[] SortedTeams()
        {
            int[] idx = new int[teamCount];
            for (int i = 0; i < teamCount; i++) idx[i] = i;
            // Sorts by points and then by round wins, both descending. The score and final tables
            // use this order.
            Array.Sort(idx, (a, b) => teamPoints[b] != teamPoints[a] ? teamPoints[b].CompareTo(teamPoints[a]) : teamWins[b].CompareTo(teamWins[a]));
            return idx;
        }

        void DrawScore()
        {
            float W = Gui.W, H = Gui.H;
            Rect rb = new Rect(W / 2f - 440f, H * 0.12f, 880f, 150f + teamCount * 78 + 60f);
            Gui.GlassPanel(rb, 22f);
            Gui.Text(new Rect(rb.x, rb.y + 18f, rb.width, 40f), "PLACAR", 34, Gui.Accent, TextAnchor.MiddleCenter, 3);
            string gname = curGame >= 0 ? MgRegistry.Get(curGame).name : "";
            Gui.Text(new Rect(rb.x, rb.y + 60f, rb.width, 24f), "rodada " + round + " de " + rounds + "  •  " + gname, MaxSeats, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            // Starting at 1 keeps the bar division defined when every team has 0 points.
            int maxP = 1;
            for (int t = 0; t < teamCount; t++) maxP = Mathf.Max(maxP, teamPoints[t]);
            // Over 1.2 s each bar and number count up from the previous total to the new one.
            // Example: a team at 4 that gained 3 goes from 4 to 7.
            float p = Mathf.Clamp01(phaseT / 1.2f);
            int[] order = SortedTeams();
            for (int row = 0; row < order.Length; row++)
            {
                int t = order[row];
                Color c = TeamColor(t);
                Rect box = new Rect(rb.x + 30f, rb.y + 100f + row * 78, rb.width - 60f, 68f);
                Gui.RoundRect(box, new Color(c.r * 0.16f, c.g * 0.16f, c.b * 0.16f, Mine(t) ? 0.95f : 0.75f), 12f);
                if (row == 0) Gui.RoundFrame(box, Gui.Accent, 1.6f, 12f);
                Gui.Text(new Rect(box.x + 14f, box.y, 50f, box.height), (row + 1) + "º", 26, row == 0 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new Rect(box.x + 70f, box.y + 6f, 260f, 28f), TeamNames[t], 20, c, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(box.x + 70f, box.y + 36f, 260f, 22f), teamWins[t] + (teamWins[t] == 1 ? " rodada vencida" : " rodadas vencidas"), 13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                // The previous total is floored at 0 before counting up.
                float shown = Mathf.Lerp(Mathf.Max(0, teamPoints[t] - lastGain[t]), teamPoints[t], p);
                Rect bar = new Rect(box.x + 340f, box.y + 24f, box.width - 480f, 20f);
                Gui.RoundRect(bar, new Color(1f, 1f, 1f, 0.08f), 10f);
                Gui.RoundRect(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(shown / maxP), bar.height), c, 10f);
                Gui.Text(new Rect(box.xMax - 130f, box.y, 70f, box.height), "" + Mathf.RoundToInt(shown), 28, Color.white, TextAnchor.MiddleRight, 2);
                if (lastGain[t] > 0) Gui.Text(new Rect(box.xMax - 56f, box.y, 50f, box.height), "+" + lastGain[t], 18, Gui.Accent, TextAnchor.MiddleRight, 1);
            }
            // The MVP line appears only when the last result named one, since lastMvp is -1
            // otherwise.
            if (lastMvp >= 0 && lastMvp < seats.Count)
            {
                WSeat s = seats[lastMvp];
                Rect mb = new Rect(rb.x + 30f, rb.yMax - 52f, rb.width - 60f, 38f);
                Gui.RoundRect(mb, new Color(1f, 0.82f, 0.3f, 0.16f), 10f);
                Gui.Text(new Rect(mb.x + 14f, mb.y, 260f, mb.height), "Destaque da rodada:", MaxSeats, Gui.Accent, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(mb.x + 220f, mb.y, mb.width - 240f, mb.height), s.name, 18, s.team >= 0 ? TeamColor(s.team) : Color.white, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
            }
            // After the last round this only says the final is coming. Otherwise it counts down to
            // the next round.
            Gui.Text(new Rect(0f, H - 60f, W, 26f), round >= rounds ? "resultado final em instantes..." : "próxima rodada em " + Mathf.Max(0, Mathf.CeilToInt(phaseLen - phaseT)) + " s", MaxSeats, Gui.GlassHint, TextAnchor.MiddleCenter, 1);
        }

        void DrawFinal()
        {
            float W = Gui.W, H = Gui.H;
            // The winner's title appears only once a winner is set. An aborted last round reaches
            // Final without one.
            if (finalWinner >= 0)
            {
                Color c = TeamColor(finalWinner);
                Gui.Text(new Rect(0f, 30f, W, 70f), TeamNames[finalWinner].ToUpperInvariant(), 56, c, TextAnchor.MiddleCenter, 4);
                Gui.Text(new Rect(0f, 100f, W, 40f), "VENCEU A GUERRA DOS ESTANDARTES!", 28, Gui.Accent, TextAnchor.MiddleCenter, 3);
            }
            // Final standings on the right; the match MVP on the left.
            Rect rb = new Rect(W - 560f, 170f, 520f, 80f + teamCount * 54f);
            // The final standings use the same order as the score screen.
            Gui.GlassPanel(rb, 22f);
            Gui.Text(new Rect(rb.x, rb.y + 14f, rb.width, 34f), "CLASSIFICAÇÃO FINAL", 22, Gui.Accent, TextAnchor.MiddleCenter, 2);
            int[] order = SortedTeams();
            for (int row = 0; row < order.Length; row++)
            {
                int t = order[row];
                Color c = TeamColor(t);
                Rect box = new Rect(rb.x + 20f, rb.y + 58f + row * 54f, rb.width - 40f, 46f);
                Gui.RoundRect(box, new Color(c.r * 0.2f, c.g * 0.2f, c.b * 0.2f, 0.85f), 10f);
                Gui.Text(new Rect(box.x + 12f, box.y, 50f, box.height), (row + 1) + "º", 22, row == 0 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new Rect(box.x + 60f, box.y, 240f, box.height), TeamNames[t], 18, c, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(box.xMax - 170f, box.y, 160f, box.height), teamPoints[t] + " pontos", 18, Color.white, TextAnchor.MiddleRight, 1);
            }
            // The match MVP is worked out again on every draw from the synced MVP counts and
            // contributions.
            int mvp = MatchMvp();
            if (mvp >= 0 && mvp < seats.Count)
            {
                WSeat s = seats[mvp];
                Rect rm = new Rect(40f, 170f, 420f, 150f);
                Gui.GlassPanel(rm, 22f);
                Gui.Text(new Rect(rm.x, rm.y + 14f, rm.width, 30f), "MVP DA PARTIDA", 22, Gui.Accent, TextAnchor.MiddleCenter, 2);
                Texture2D portrait = HeadPortraits.Get(unchecked((uint)(-977207296 + mvp)), s.look);
                Rect pr = new Rect(rm.x + 20f, rm.y + 52f, 84f, 84f);
                Gui.RoundRect(pr, new Color(0.2f, 0.25f, 0.35f, 0.9f), 42f);
                if (portrait != null) GUI.DrawTexture(new Rect(pr.x + 4f, pr.y + 4f, pr.width - 8f, pr.height - 8f), portrait, ScaleMode.ScaleToFit, true);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(rm.x + 120f, rm.y + 56f, rm.width - 140f, 34f), s.name, 22, s.team >= 0 ? TeamColor(s.team) : Color.white, TextAnchor.MiddleLeft, 2);
                Loc.Suspend = false;
                Gui.Text(new Rect(rm.x + 120f, rm.y + 94f, rm.width - 140f, 24f), s.mvps + (s.mvps == 1 ? " destaque" : " destaques") + "  •  " + s.roundWins + " vitórias", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            }
            float by = H - 120f;
            // The host's button, or the 30 s timeout, takes everyone back to the room. A client
            // can only wait for that or leave the room itself.
            if (IsHostSide)
            {
                if (Gui.MenuButton(new Rect(W / 2f - 160f, by, 320f, 64f), online ? "VOLTAR À SALA" : "VOLTAR", null, 4, 22)) { EndMatch(true); return; }
                Gui.Text(new Rect(0f, by + 70f, W, 22f), "volta sozinho em " + Mathf.Max(0, Mathf.CeilToInt(phaseLen - phaseT)) + " s", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            }
            else
            {
                Gui.Text(new Rect(0f, by - 36f, W, 28f), "esperando o anfitrião voltar para a sala...", 17, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
                if (Gui.Button(new Rect(W / 2f - 160f, by + 4f, 320f, 56f), "SAIR DA SALA", Gui.PanelLight, 20)) { EndMatch(false); return; }
            }
        }

        void DrawPause()
        {
            float W = Gui.W, H = Gui.H;
            Gui.Rect(new Rect(0f, 0f, W, H), new Color(0f, 0f, 0f, 0.5f));
            Gui.Text(new Rect(0f, H * 0.28f, W, 70f), "MENU", 60, Color.white, TextAnchor.MiddleCenter, 3);
            // Online, the match keeps running behind this menu.
            if (online) Gui.Text(new Rect(0f, H * 0.28f + 70f, W, 26f), "online a partida não para", 17, new Color(1f, 0.8f, 0.5f), TextAnchor.MiddleCenter, 1);
            float by = H * 0.46f;
            if (Gui.Button(new Rect(W / 2f - 170f, by, 340f, 60f), "CONTINUAR", Gui.Accent, 24)) { paused = false; return; }
            // The online host ends the match for everyone, while a client or offline player leaves
            // through LeaveMatch's own rules.
            if (Gui.Button(new Rect(W / 2f - 170f, by + 76f, 340f, 54f), online && host ? "ENCERRAR A PARTIDA" : "SAIR DA PARTIDA", Gui.PanelLight, 20)) { paused = false; LeaveMatch(); }
        }
    }
}
