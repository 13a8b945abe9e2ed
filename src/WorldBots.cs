/*
 * Runs a set of scripted test clients from one Unity component. Start gives each bot a login name,
 * nickname, appearance blob and starting spot. Connect threads and the ground-preparation task
 * never touch bot state themselves: they push actions onto a shared queue, and Update runs that
 * queue on the main thread before it drains each bot's inbox. OnPacket and OnRelay switch a bot
 * between behaviours through its duel, leader and onGround fields, and Update then runs exactly
 * one of DuelBrain, FollowBrain, FreeBrain or WanderBrain for each logged-in bot. Every 0.1 s each
 * live logged-in bot sends a snapshot built by BuildState, and a status line is logged every 10 s.
 * Monster positions come only from broadcasts by non-bot clients, and sightings older than 6 s are
 * dropped every 3 s.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    // Performance test: fake players that log in, walk around the world in a ring, sometimes join a guild,
    // duel and chat. Run a server with several of these to see how it holds up with many people.
    //
    //   Twin.exe "MeuMundo" -drazigalbots 25 [-botminutes 30]
    public class WorldBots : MonoBehaviour
    {
        // A single test bot standing next to the player: logs the account "bot99" in.
        public static bool StandMode;
        /// <summary>
        /// Holds the component that ToggleStandBot created. Non-null means the stand bot exists,
        /// which is what StandBotOn reports.
        /// </summary>
        static WorldBots standBot;

        /// <summary>
        /// Shared password sent by Connect with every bot's login or registration request.
        /// </summary>
        const string BotPass = "bot-password-placeholder";
        /// <summary>
        /// Kind bytes written first in peer-to-peer payloads built by Pack and sent through Relay.
        /// OnRelay switches on the same values.
        /// </summary>
        const byte SDuelInvite = 1, SDuelAccept = 2, SDuelDecline = 3, SDuelEnd = 4;
        const byte STradeInvite = 10, STradeAccept = 11, STradeDecline = 12, STradeOffer = 13, STradeLock = 14, STradeCancel = 15;
        const byte SFriendReq = 40, SFriendAccept = 41, SWhisper = 42, SPartyInvite = 43, SPartyAccept = 44, SPartyDecline = 45, SPartyState = 46, SPartyLeave = 47, SPartyDisband = 48;
        const byte SPartyChat = 50;
        /// <summary>
        /// First byte of a broadcast announcing a duel start or end. StartDuel and EndDuel write
        /// it, and OnPacket's case 23 reads it back from other senders.
        /// </summary>
        const byte BDuelFlag = 1;
        /// <summary>
        /// Field-combat relay kinds: bots send SMobHit to a monster's owner and receive SMobAttack
        /// and SMobKill.
        /// </summary>
        const byte SMobHit = 30, SMobAttack = 31, SMobKill = 32;
        /// <summary>
        /// First byte of a broadcast monster list, which ReadMobs parses.
        /// </summary>
        const byte BMobs = 2;

        /// <summary>
        /// Per-bot state, read and written on the main thread. The exception is inbox, which is
        /// handed to TcpPeer and drained in Update.
        /// </summary>
        class Bot
        {
            /// <summary>
            /// 1-based position in the bot list. FollowBrain uses it to give each follower its own
            /// angle and radius around the leader.
            /// </summary>
            public int index;
            public string user, name;
            public TcpPeer peer;
            /// <summary>
            /// connecting stops Update from starting a second Connect while one is pending.
            /// loggedIn gates all behaviour. triedRegister lets a failed login fall back to
            /// registration only once.
            /// </summary>
            public bool connecting, loggedIn, triedRegister;
            /// <summary>
            /// Server-assigned id from the login reply. It identifies the bot's own entry in party
            /// lists and duel broadcasts, and lets bots ignore each other's chat and monster
            /// reports.
            /// </summary>
            public uint myId;
            /// <summary>
            /// Earliest realtime at which Update may start another Connect for this bot.
            /// </summary>
            public float retryAt;
            /// <summary>
            /// Realm and area are written first in every snapshot. Field bots use 0/0, the town
            /// ring uses 0/1, and followers copy their leader's values.
            /// </summary>
            public byte realm, area = 1;
            /// <summary>
            /// lastPos is the position at the previous snapshot, so BuildState can derive velocity
            /// from the difference.
            /// </summary>
            public Vector3 pos, target, lastPos;
            public float yaw, speed;
            /// <summary>
            /// A wandering bot stands still until this time after reaching a target.
            /// </summary>
            public float waitUntil;
            public float chatAt;
            /// <summary>
            /// Pending chat answer and the time to send it. While reply is non-null, OnBotHeardChat
            /// queues nothing else for this bot.
            /// </summary>
            public string reply;
            public float replyAt;
            public int weapon;
            /// <summary>
            /// Appearance blob from BuildApp, sent right after a successful login.
            /// </summary>
            public byte[] app;
            public uint leader;          // the party leader they follow (0 = nobody)
            public float partyChatAt;
            public uint duel;            // opponent while fighting
            /// <summary>
            /// hp is tracked locally against maxHp 220. BuildState reports the ratio only while
            /// dueling or on the field.
            /// </summary>
            public float hp = 1f, maxHp = 220f;
            /// <summary>
            /// Position where the duel began. DuelBrain ends the duel once the opponent strays more
            /// than 60 m from it.
            /// </summary>
            public Vector3 duelCenter;
            /// <summary>
            /// attackAt is the earliest time of the next hit. swing counts down the 0.45 s attack
            /// animation that BuildState encodes.
            /// </summary>
            public float attackAt, swing;
            public float duelStart;
            /// <summary>
            /// Trade partner id, 0 when there is none. tradeUntil cancels a trade still open 90 s
            /// after it was accepted.
            /// </summary>
            public uint trade;
            public float tradeUntil;
            /// <summary>
            /// Whether the partner put gold or items in; while true the bot refuses to lock.
            /// </summary>
            public bool theyOffered;
            public byte[] watch;        // the leader's latest state (realm,area,pos,...), while following
            // Drazyg testing: bots with free=true go down to the war field, hunt the monsters there,
            // chat, fight back and die.
            public bool free;
            /// <summary>
            /// Set by Descend. From then on an idle bot runs FreeBrain instead of WanderBrain.
            /// </summary>
            public bool onGround;
            /// <summary>
            /// Set when monster damage takes hp to zero. FreeBrain clears it at respawnAt.
            /// </summary>
            public bool dead;
            /// <summary>
            /// Current hunt camp. NearHome picks spots around it, and FreeBrain moves it between
            /// camps.
            /// </summary>
            public Vector3 home;
            /// <summary>
            /// descendAt is the earliest time Descend may run. respawnAt is when a dead field bot
            /// comes back.
            /// </summary>
            public float descendAt, respawnAt;
            /// <summary>
            /// roamAt is the next time to switch camps. Regeneration waits 6 s after lastHurt.
            /// </summary>
            public float roamAt, lastHurt;
            public uint prey;             // the monster they're after (their client's id)
            public int kills;             // monsters credited by their owners' clients
            public readonly ConcurrentQueue<NetPacket> inbox = new ConcurrentQueue<NetPacket>();
        }

        // the latest presence any real client reported about a monster on Drazyg
        class MobSeen
        {
            /// <summary>
            /// Client id that reported the monster. FreeBrain relays its hits to this client.
            /// </summary>
            public uint owner;
            public Vector3 pos;
            /// <summary>
            /// Low bit of the reported flags byte.
            /// </summary>
            public bool alive;
            /// <summary>
            /// Time of the latest report. FreeBrain ignores entries older than 1.2–1.5 s, and
            /// Update deletes them after 6 s.
            /// </summary>
            public float seen;
        }
        /// <summary>
        /// Sightings keyed by monster id and shared by all bots, so several bots may chase the same
        /// monster.
        /// </summary>
        readonly Dictionary<uint, MobSeen> mobs = new Dictionary<uint, MobSeen>();
        /// <summary>
        /// Filled once on the main thread from PrepareGround's result: nearest first, at most 160.
        /// </summary>
        readonly List<Vector3> huntSpots = new List<Vector3>();
        float mobCleanTimer;

        /// <summary>
        /// ground stays null until PrepareGround finishes. Until then GroundAt keeps the given
        /// height and NearHome and StepTo skip the dry-land test.
        /// </summary>
        WorldGen ground;
        /// <summary>
        /// Also requires at least one hunt spot. Descend only runs when this is true, because it
        /// indexes huntSpots.
        /// </summary>
        bool groundReady;

        /// <summary>
        /// Nicknames are assigned by index. Past 50 bots a suffix is added: i=50 gets the first
        /// nickname plus "2", and i=100 gets it plus "3".
        /// </summary>
        static readonly string[] Nicks =
        {
            "Kaito","Luna","Ryuuji","Sakura","Thor","Mika","Zephyr","Yuki","Draven","Hana",
            "Kenji","Aiko","Ragnar","Nami","Shiro","Akemi","Vulcan","Rin","Takeshi","Mei",
            "Orion","Kira","Haruto","Freya","Daichi","Sora","Loki","Emi","Raiden","Nova",
            "Kazuma","Nyra","Goro","Aya","Fenrir","Momo","Jin","Selene","Hiro","Iris",
            "Tetsu","Kaede","Bjorn","Yume","Shinji","Astra","Ren","Chiyo","Odin","Nyx"
        };

        /// <summary>
        /// Town chat lines, sent when a bot's chatAt comes due.
        /// </summary>
        static readonly string[] Lines =
        {
            "oi gente", "alguém pra dungeon?", "que fonte bonita", "bora pro coliseu",
            "alguém quer duelo?", "lag zero aqui", "kkkkk", "alguém viu o Raijorn?",
            "to procurando grupo", "essa música da taverna é boa demais", "gg",
            "onde fica a forja?", "bora pescar", "me chama pro grupo", "testando o chat"
        };

        /// <summary>
        /// Used instead of Lines once a bot is on the field.
        /// </summary>
        static readonly string[] FieldLines =
        {
            "upando aqui fora da cidade", "esses monstros tão dando trabalho kkk", "alguém pra caçar junto?",
            "drop bom hoje", "que campo bonito", "bora matar uns bichos", "matei mais um",
            "cuidado com o elite ali", "to quase subindo de nível"
        };

        readonly List<Bot> bots = new List<Bot>();
        /// <summary>
        /// Work from connect threads and the ground task is run here at the top of Update. This
        /// keeps bot fields, Unity calls and rng on the main thread.
        /// </summary>
        readonly ConcurrentQueue<Action> main = new ConcurrentQueue<Action>();
        string host;
        int port;
        /// <summary>
        /// Seeded from the tick count, so every run differs.
        /// </summary>
        System.Random rng;
        /// <summary>
        /// sendTimer paces the snapshots, reportTimer the status log, and quitAt the process exit.
        /// </summary>
        float sendTimer, reportTimer, quitAt;
        /// <summary>
        /// Town square center and the ring radii that RandomSpot and WanderBrain use.
        /// </summary>
        Vector3 center;
        float ringMin, ringMax;

        // Spawns (or removes) a single test bot that stands next to you so you can watch
        // how remote players look.
        public static void ToggleStandBot()
        {
            if (standBot != null)
            {
                UnityEngine.Object.Destroy(standBot);
                standBot = null;
                Log("robô de teste removido");
                return;
            }
            StandMode = true;
            // Keeps the bot's object across scene loads.
            var go = new GameObject("TestBot");
            UnityEngine.Object.DontDestroyOnLoad(go);
            standBot = go.AddComponent<WorldBots>();
        }

        public static bool StandBotOn { get { return standBot != null; } }

        /// <summary>
        /// Closes every bot's connection. Errors are swallowed so one failing close does not stop
        /// the rest.
        /// </summary>
        void OnDestroy()
        {
            foreach (var b in bots) { try { b.peer?.Close(); } catch { } }
        }

        /// <summary>
        /// Reads the count that follows either flag and clamps it to 1..150. For example,
        /// "-drazygbots 500" gives 150. If no flag is followed by a number, the result is 0. The
        /// loop stops before the last argument so that a[i + 1] exists.
        /// </summary>
        public static int ArgCount()
        {
            var a = Environment.GetCommandLineArgs();
            for (int i = 0; i < a.Length - 1; i++)
                if (a[i] == "-drazigalbots" || a[i] == "-drazygbots")
                    if (int.TryParse(a[i + 1], out int n)) return Mathf.Clamp(n, 1, 150);
            return 0;
        }

        /// <summary>
        /// Returns the first value after the named flag. def is returned when the flag is absent or
        /// is the last argument.
        /// </summary>
        static string Arg(string name, string def)
        {
            var a = Environment.GetCommandLineArgs();
            for (int i = 0; i < a.Length - 1; i++)
                if (a[i] == name) return a[i + 1];
            return def;
        }

        void Start()
        {
            // Stand mode ignores the command-line count and creates one bot.
            int n = StandMode ? 1 : ArgCount();
            string server = Arg("-host", WorldNet.SavedServer);
            port = 7777;
            // A trailing ":port" overrides 7777. "host:9000" gives host "host" and port 9000. A
            // colon at index 0, or a non-numeric tail, leaves the text whole and keeps 7777.
            int colon = server.LastIndexOf(':');
            if (colon > 0 && int.TryParse(server.Substring(colon + 1), out int p)) { port = p; server = server.Substring(0, colon); }
            host = server;
            rng = new System.Random(Environment.TickCount);

            // spread them out in a ring around the square (avoids the NPC signs)
            center = new Vector3(0, 170, 0);
            ringMin = 12.5f;
            ringMax = 26f;

            // A non-numeric value falls back to 60 minutes.
            float minutes = float.TryParse(Arg("-botminutes", "60"), out float m) ? m : 60f;
            // how many of them head down to the war field to act as Drazyg testers (-botfree N):
            // by default a handful of the later bots (not the spread-out ring ones).
            int freeCount = int.TryParse(Arg("-botfree", "20"), out int fc) ? Mathf.Clamp(fc, 0, n) : Mathf.Min(20, n);
            // Stand mode never descends and in practice never times out.
            if (StandMode) { freeCount = 0; minutes = 100000f; }
            // Max(1, minutes) gives the run at least one minute, so a value of zero or below still
            // runs for one minute.
            quitAt = Time.realtimeSinceStartup + Mathf.Max(1, minutes) * 60f;
            Log($"Robôs de teste: {n} conectando em {host}:{port}");

            for (int i = 0; i < n; i++)
            {
                var b = new Bot { index = i + 1 };
                // Login names are zero-padded to two digits: i=0 gives bot01, i=99 gives bot100.
                b.user = StandMode ? "bot99" : "bot" + (i + 1).ToString("00");
                string nick = StandMode ? "Testador" : Nicks[i % Nicks.Length];
                if (!StandMode && i >= Nicks.Length) nick += (i / Nicks.Length + 1).ToString();
                b.name = nick + " [bot]";
                b.weapon = WeaponRegistry.RandomClassic(rng);
                b.pos = RandomSpot();
                b.target = RandomSpot();
                b.lastPos = b.pos;
                // Walking speed is uniform in 3..6 m/s.
                b.speed = 3f + (float)rng.NextDouble() * 3f;
                // First chat line comes 20–110 s after start.
                b.chatAt = Time.realtimeSinceStartup + 20f + (float)rng.NextDouble() * 90f;
                // Logins are spread 0.25 s apart: i=39 first tries 9.75 s after start.
                b.retryAt = Time.realtimeSinceStartup + i * 0.25f; // stagger the logins
                b.app = BuildApp(b);
                // The last freeCount bots are free, e.g. i >= 5 for n=25 and freeCount=20.
                b.free = i >= n - freeCount;
                if (StandMode)
                {
                    // stand still right next to the spawn so you can look at it
                    b.home = center + new Vector3(0, 0, -13.5f);
                    b.pos = b.target = b.lastPos = b.home;
                    b.yaw = 180f; // facing you
                    b.chatAt = float.MaxValue;
                }
                // Free bots leave town 25–95 s after start, once the ground is ready.
                b.descendAt = Time.realtimeSinceStartup + 25f + (float)rng.NextDouble() * 70f;
                bots.Add(b);
            }

            // Generation only runs when some bot will use it.
            if (freeCount > 0) PrepareGround();
        }

        // Builds Drazyg's heightmap off the main thread (terrain + monster camps) and collects the
        // monster spots the free testers will hunt.
        void PrepareGround()
        {
            Log($"preparando o chão de Drazyg para os {bots.FindAll(o => o.free).Count} robôs livres...");
            // Generation runs on a thread-pool task. Its result comes back through the main queue,
            // so ground, huntSpots and groundReady are only assigned on the main thread.
            Task.Run(() =>
            {
                try
                {
                    var g = new WorldGen(0);
                    g.PrepareDataOnly();
                    var spots = new List<Vector3>();
                    // Keeps non-boss spawns in the Meadow and Forest zones.
                    foreach (var s in g.spawns)
                        if (!s.boss && (s.zone == Zone.Meadow || s.zone == Zone.Forest)) spots.Add(s.pos);
                    // nearest camps first
                    spots.Sort((a, c) => (a.x * a.x + a.z * a.z).CompareTo(c.x * c.x + c.z * c.z));
                    // Caps the list at 160 spots, dropping the farthest ones after the sort.
                    if (spots.Count > 160) spots.RemoveRange(160, spots.Count - 160);
                    // groundReady stays false when no spot qualified, and then no bot ever
                    // descends.
                    main.Enqueue(() => { ground = g; huntSpots.AddRange(spots); groundReady = huntSpots.Count > 0; Log(groundReady ? $"chão pronto: {huntSpots.Count} campos de caça perto da cidade" : "nenhum campo de caça encontrado"); });
                }
                catch (Exception e) { main.Enqueue(() => Log($"falhou ao preparar o chão: {e.Message}")); }
            });
        }

        /// <summary>
        /// Angle and radius are each drawn uniformly, with the radius in [ringMin, ringMax]. Points
        /// are therefore denser per area near the inner edge. y stays at the center height of 170.
        /// </summary>
        Vector3 RandomSpot()
        {
            float ang = (float)(rng.NextDouble() * Math.PI * 2);
            float dist = ringMin + (float)rng.NextDouble() * (ringMax - ringMin);
            return center + new Vector3(Mathf.Cos(ang) * dist, 0, Mathf.Sin(ang) * dist);
        }

        /// <summary>
        /// Writes the appearance fields in a fixed order; BinaryWriter length-prefixes each string.
        /// The level is 1..39, because Next's upper bound is exclusive.
        /// </summary>
        byte[] BuildApp(Bot b)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(b.name);
                w.Write(UnityEngine.JsonUtility.ToJson(CharacterLook.RandomAny(rng)));
                w.Write((byte)b.weapon);
                w.Write((byte)0);
                w.Write((short)rng.Next(1, 40)); // level
                w.Write((short)1); // rebirth
                w.Write((short)-1); // reborn advance
                w.Write((byte)0); // effects 1,2
                w.Write((sbyte)-1); // companion
                w.Write(""); // summon
                w.Write(""); // pet
                // Two int zeros, four bytes each.
                w.Write(0); w.Write(0); // minigame bests
                w.Write((byte)0); // server hero
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Builds a payload of one kind byte followed by whatever write adds. With write null the
        /// payload is the kind byte alone, as for SFriendAccept.
        /// </summary>
        static byte[] Pack(byte kind, Action<BinaryWriter> write = null)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(kind);
                write?.Invoke(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Wraps the payload in message kind 20 as target id, length and bytes. OnPacket's case 21
        /// unpacks the same shape on arrival. Nothing is sent while peer is null.
        /// </summary>
        static void Relay(Bot b, uint to, byte[] payload)
        {
            b.peer?.Send(WorldProto.Build(20, w => { w.Write(to); w.Write(payload.Length); w.Write(payload); }));
        }

        /// <summary>
        /// Like Relay but without a target, as message kind 22. Other bots receive it in case 23.
        /// </summary>
        static void Broadcast(Bot b, byte[] payload)
        {
            b.peer?.Send(WorldProto.Build(22, w => { w.Write(payload.Length); w.Write(payload); }));
        }

        static void Whisper(Bot b, uint to, string text)
        {
            Relay(b, to, Pack(SWhisper, w => w.Write(text)));
        }

        /// <summary>
        /// Sends message kind 28 with a player id; 0 is sent when the bot leaves a party.
        /// OnPacket's case 4 keeps only that player's state in watch.
        /// </summary>
        static void SetWatch(Bot b, uint id)
        {
            b.peer?.Send(WorldProto.Build(28, w => w.Write(id)));
        }

        /// <summary>
        /// Reads the three position floats at offsets 2, 6 and 10, right after the realm and area
        /// bytes, matching BuildState's layout. Callers need at least 14 bytes, which case 4
        /// checks.
        /// </summary>
        static Vector3 StatePos(byte[] s) => new Vector3(BitConverter.ToSingle(s, 2), BitConverter.ToSingle(s, 6), BitConverter.ToSingle(s, 10));

        /// <summary>
        /// Velocity is the distance moved since the previous snapshot divided by step, with step
        /// floored at 0.02 s. For example, 0.6 m over 0.1 s gives 6 m/s.
        /// </summary>
        byte[] BuildState(Bot b, float step)
        {
            Vector3 vel = (b.pos - b.lastPos) / Mathf.Max(0.02f, step);
            // Above 30 m/s (900 squared) the move was a teleport or respawn, so zero velocity is
            // sent instead.
            if (vel.sqrMagnitude > 900) vel = Vector3.zero;
            // lastPos is advanced here, so this must run exactly once per sent snapshot.
            b.lastPos = b.pos;

            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(b.realm); w.Write(b.area);
                w.Write(b.pos.x); w.Write(b.pos.y); w.Write(b.pos.z);
                w.Write(b.yaw);
                w.Write(vel.x); w.Write(0f); w.Write(vel.z);
                // Bit 1 is set in every snapshot, bit 2 while swinging and alive, and bit 16 while
                // dead. The flags land at byte 30, after 2 bytes, 12 of position, 4 of yaw and 12
                // of velocity.
                byte flags = 1;
                bool attacking = b.swing > 0 && !b.dead;
                if (attacking) flags |= 2;
                if (b.dead) flags |= 16;
                w.Write(flags);
                // Nine floats follow in both branches, so the HP and special fields after them
                // stay at fixed offsets.
                if (attacking)
                {
                    // t runs from 0 to 1 over the 0.45 s swing. Scaling by 2.2 finishes the arm
                    // motion within about 45% of the swing: swing 0.3 gives t 0.33 and a lerp
                    // factor of 0.73.
                    float t = 1f - b.swing / 0.45f;
                    float armX = Mathf.Lerp(-130f, -85f, Mathf.Clamp01(t * 2.2f));
                    float armZ = Mathf.Lerp(70f, -75f, Mathf.Clamp01(t * 2.2f));
                    w.Write(armX); w.Write(armZ); w.Write(0f); // right arm
                    w.Write(-20f); w.Write(0f); w.Write(-25f); // left arm
                    w.Write(5f); w.Write(Mathf.Lerp(35f, -35f, Mathf.Clamp01(t * 2.2f))); w.Write(0f); // slash rotation
                }
                else
                    for (int i = 0; i < 9; i++) w.Write(0f);
                // duelists and Drazyg testers report their HP so passing players see their health bar;
                // everyone else stays at full so nothing extra is drawn.
                w.Write(b.duel != 0 || b.onGround ? Mathf.Clamp01(b.hp / b.maxHp) : 1f);
                // Closes the snapshot.
                w.Write(0f); // special type (normal)
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Blocks a dedicated background thread for up to 7 s on the TCP connect. On success the
        /// main thread creates the peer and sends message kind 1 with a version string, the
        /// register flag, the user and the password. On failure connecting is cleared and a retry
        /// is set 5 s out. host and port are copied to locals before the thread starts.
        /// </summary>
        void Connect(Bot b, bool register)
        {
            b.connecting = true;
            var h = host; var pt = port;
            new Thread(() =>
            {
                try
                {
                    var tc = new TcpClient();
                    // A timeout, or a client that reports not connected, throws so that the catch
                    // schedules the retry.
                    if (!tc.ConnectAsync(h, pt).Wait(7000) || !tc.Connected) throw new Exception("sem resposta");
                    main.Enqueue(() =>
                    {
                        b.peer = new TcpPeer(tc, b.inbox);
                        b.peer.Send(WorldProto.Build(1, w =>
                        {
                            w.Write("0.9.0-beta");
                            w.Write(register); w.Write(b.user); w.Write(BotPass);
                        }));
                    });
                }
                catch (Exception e)
                {
                    main.Enqueue(() => { b.connecting = false; b.retryAt = Time.realtimeSinceStartup + 5f; Log($"{b.name}: falhou ao conectar ({e.Message})"); });
                }
            }) { IsBackground = true, Name = "DrazygBot" }.Start();
        }

        /// <summary>
        /// Parses one server message by its leading kind byte on the main thread; kinds not listed
        /// are ignored.
        /// </summary>
        void OnPacket(Bot b, byte[] data, float now)
        {
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                byte k = r.ReadByte();
                switch (k)
                {
                    // Login reply. Success records the id and sends the appearance blob as message
                    // kind 5. Failure closes the connection; if the message says the account is
                    // missing or the credentials are wrong, a single registration attempt follows.
                    // Otherwise the bot retries in 15 s.
                    case 2:
                    {
                        bool ok = r.ReadBoolean();
                        string msg = r.ReadString();
                        uint id = r.ReadUInt32();
                        if (ok)
                        {
                            b.loggedIn = true; b.connecting = false; b.myId = id;
                            b.peer.Send(WorldProto.Build(5, w => { w.Write(b.app.Length); w.Write(b.app); }));
                        }
                        else
                        {
                            try { b.peer?.client.Close(); } catch { }
                            b.peer = null; b.connecting = false;
                            // triedRegister is never cleared, so any later failure only waits 15
                            // s.
                            if (!b.triedRegister && (msg.Contains("não encontrada") || msg.Contains("incorretos")))
                            { b.triedRegister = true; Connect(b, true); return; }
                            Log($"{b.name}: {msg}");
                            b.retryAt = now + 15f;
                        }
                        break;
                    }
                    // State list: a count, then id, length and blob for each player. It is parsed
                    // only while the bot watches someone, and blobs under 14 bytes are skipped
                    // because StatePos reads up to byte 13.
                    case 4:
                        // keep the latest state of the one I'm watching (duel opponent or party leader)
                        var pl = b.duel != 0 ? b.duel : b.leader;
                        if (pl != 0)
                        {
                            int sc = r.ReadInt32();
                            for (int i = 0; i < sc; i++)
                            {
                                uint id = r.ReadUInt32();
                                int sl = r.ReadInt32();
                                var blob = r.ReadBytes(sl);
                                if (id == pl && blob.Length >= 14) b.watch = blob;
                            }
                        }
                        break;
                    // Damage is clamped to 0..400 and counted only from the current opponent. At 1
                    // hp or less the bot loses: from 220 hp, hits of 14 leave 10 after fifteen,
                    // and the sixteenth ends the duel.
                    case 12:
                    {
                        uint from = r.ReadUInt32();
                        float dmg = Mathf.Clamp(r.ReadSingle(), 0, 400);
                        if (b.duel != 0 && from == b.duel)
                        {
                            b.hp -= dmg;
                            if (b.hp <= 1) EndDuel(b, false);
                        }
                        break;
                    }
                    // Public chat: sender id, sender name and text.
                    case 17:
                    {
                        uint from = r.ReadUInt32();
                        string who = r.ReadString();
                        string text = r.ReadString();
                        OnBotHeardChat(b, from, who, text, now);
                        break;
                    }
                    // A payload relayed from another player, handled by OnRelay.
                    case 21:
                    {
                        uint from = r.ReadUInt32();
                        int l = r.ReadInt32();
                        byte[] payload = r.ReadBytes(l);
                        OnRelay(b, from, payload, now);
                        break;
                    }
                    // A broadcast from another player. Monster lists need at least the kind byte
                    // plus a count. Duel flags are 22 bytes: kind, two ids at offsets 1 and 5,
                    // three floats and the started bool at offset 21.
                    case 23:
                    {
                        uint from = r.ReadUInt32();
                        int l = r.ReadInt32();
                        byte[] payload = r.ReadBytes(l);
                        // someone else's Drazyg mobs: remember them
                        if (payload.Length >= 5 && payload[0] == BMobs) ReadMobs(from, payload, now);
                        // a duel ended by someone else: free the bot that was stuck fighting them
                        else if (payload.Length >= 22 && payload[0] == BDuelFlag && b.duel != 0)
                        {
                            uint a2 = BitConverter.ToUInt32(payload, 1), c2 = BitConverter.ToUInt32(payload, 5);
                            // Clears the duel only when the flag says ended and names both this
                            // bot and its current opponent.
                            if (payload[21] == 0 && (a2 == b.duel || c2 == b.duel) && (a2 == b.myId || c2 == b.myId))
                            { b.duel = 0; b.hp = b.maxHp; }
                        }
                        break;
                    }
                    // Sub-kind 13 carries a guild name; the bot answers with message kind 24,
                    // sub-kind 14 and the same name.
                    case 25:
                        // asked into a guild: join it
                        if (r.ReadByte() == 13)
                        {
                            string gname = r.ReadString();
                            b.peer?.Send(WorldProto.Build(24, w => { w.Write((byte)14); w.Write(gname); }));
                            Log($"{b.name} entrou na guilda {gname}");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Every bot receives the same chat and runs this choice on its own. Because each computes
        /// the same named bot or hash index, at most one bot replies.
        /// </summary>
        void OnBotHeardChat(Bot b, uint from, string who, string text, float now)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Lines spoken by any bot are ignored, so bots never answer each other.
            foreach (var o in bots) if (o.myId == from) return; // not echoing other bots

            string low = text.ToLowerInvariant();
            Bot named = null;
            foreach (var o in bots)
            {
                if (!o.loggedIn) continue;
                // If a bot's nickname (its name without the bot tag) appears in the text, only that
                // bot may answer; the first match in list order wins.
                if (low.Contains(o.name.Replace(" [bot]", "").ToLowerInvariant())) { named = o; break; }
            }
            bool speakToMe;
            if (named != null) speakToMe = named == b;
            else
            {
                // Without a name, a hash of text plus speaker picks one logged-in bot, and h % 100
                // < 70 lets it answer about 70% of the time. For example, h=1234 with 25 online
                // picks index 9 (1234 % 25) and answers, since 34 < 70.
                int h = Mathf.Abs((text + who).GetHashCode());
                var loggedIn = bots.FindAll(o => o.loggedIn);
                speakToMe = loggedIn.Count > 0 && loggedIn[h % loggedIn.Count] == b && (h % 100) < 70;
            }
            // A bot that still has a reply pending drops this one.
            if (!speakToMe || b.reply != null) return;

            b.reply = BotReply(low, who, named != null);
            // The reply goes out 1.2–3.7 s later.
            b.replyAt = now + 1.2f + (float)rng.NextDouble() * 2.5f;
        }

        /// <summary>
        /// Tests keyword groups in order and returns a random line from the first group that
        /// matches, so earlier groups win: "oi bot" hits the bot group before the greetings. "hi "
        /// carries a trailing space. The "?" key in the question group catches any question not
        /// matched earlier.
        /// </summary>
        string BotReply(string low, string who, bool named) {
            bool Has(params string[] k) { foreach (var t in k) if (low.Contains(t)) return true; return false; }
            string w = string.IsNullOrEmpty(who) ? "" : who;
            if (Has("bot", "robô", "robo")) return Pick("sou bot de teste sim kkk, mas respondo o chat", "bot de teste reportando! " + w + " precisa de algo?", "beep boop, bot aqui :)");
            if (Has("oi", "olá", "ola", "eae", "eai", "salve", "opa", "hello", "hi ")) return Pick("oi " + w + "!", "eae " + w + ", tudo certo?", "salve " + w + "!", "opa! bem-vindo(a) " + w);
            if (Has("gg")) return Pick("gg!", "gg wp", "ggzão");
            if (Has("dungeon", "masmorra")) return Pick("bora! me chama pro grupo", "to dentro, chama no grupo", "dungeon é comigo");
            if (Has("duelo", "pvp", "x1")) return Pick("manda o desafio que eu aceito", "x1? bora!", "chega mais no duelo " + w);
            if (Has("grupo", "party")) return Pick("me convida que eu entro", "chama que eu te sigo", "bora de grupo");
            if (Has("koerai", "show", "palco")) return Pick("o show da Koerai no palco é demais", "fui no palco ver a Koerai, que música boa", "Blue Pulse não sai da minha cabeça");
            if (Has("forja", "ferreira")) return Pick("a forja da Hana fica a leste da fonte", "forja? leste da praça");
            if (Has("raijorn", "dragão", "dragao")) return Pick("o Raijorn fica nas Ruínas do Trovão, leva grupo!", "Raijorn é tenso, vai nível 30 pelo menos");
            if (Has("onde", "como", "?")) return Pick("boa pergunta " + w + ", olha o mapa (M)", "acho que a Guia Nívea sabe", "não sei não, sou só um bot kkk", "olha no mapa, tem os ícones dos NPCs");
            if (Has("obrigad", "valeu", "vlw")) return Pick("de nada!", "tmj " + w, "nada não :)");
            if (Has("kkk", "haha", "rsrs")) return Pick("kkkkkk", "kkk", "rindo aqui também");
            if (named) return Pick("oi! falou comigo?", "to aqui " + w + "!", "fala " + w);
            return Pick("verdade", "boa!", "pode crer", "kkk", "isso aí");
        }

        static readonly string[] WhisperReplies = {
            "opa! sou um bot de teste, mas to aqui kkk",
            "eae! me chama pro grupo que eu te sigo",
            "salve! bora duelar?",
            "oi :) sou bot, só ando e aceito convite",
            "fala! tudo certo por aqui"
        };

        /// <summary>
        /// Uniform choice among the given lines.
        /// </summary>
        string Pick(params string[] opts) { return opts[rng.Next(opts.Length)]; }

        /// <summary>
        /// Handles peer-to-peer payloads by kind byte; an empty payload is ignored.
        /// </summary>
        void OnRelay(Bot b, uint from, byte[] payload, float now)
        {
            if (payload.Length == 0) return;
            using (var r = new BinaryReader(new MemoryStream(payload)))
            {
                byte k = r.ReadByte();
                switch (k)
                {
                    case SFriendReq: // everyone is my friend now
                        Relay(b, from, Pack(SFriendAccept));
                        break;
                    case SWhisper:
                    {
                        // A missing or unreadable text counts as empty.
                        string text = ""; try { text = r.ReadString(); } catch { }
                        // Empty whispers, and one in four of the rest, get a canned line. The
                        // others go through BotReply as if the bot were named.
                        Whisper(b, from, string.IsNullOrEmpty(text) || rng.Next(4) == 0 ? WhisperReplies[rng.Next(WhisperReplies.Length)] : BotReply(text.ToLowerInvariant(), "", true));
                        break;
                    }
                    case SPartyInvite:
                        // busy or already grouped: decline
                        if (b.leader != 0 || b.duel != 0) Relay(b, from, Pack(SPartyDecline, w => w.Write(b.leader != 0)));
                        else
                        {
                            Relay(b, from, Pack(SPartyAccept));
                            // watch is cleared so FollowBrain waits for the new leader's first
                            // state instead of using an old one.
                            b.leader = from; b.watch = null;
                            SetWatch(b, from);
                            b.partyChatAt = now + 2f;
                            Log($"{b.name} entrou num grupo");
                        }
                        break;
                    // Leader id, a member count byte, then id and name pairs. If the bot is
                    // missing from its own leader's list it leaves. If it is listed, it adopts the
                    // stated leader. Otherwise nothing changes.
                    case SPartyState:
                    {
                        uint leader = r.ReadUInt32();
                        int n = r.ReadByte();
                        bool listed = false;
                        for (int i = 0; i < n; i++) { uint id = r.ReadUInt32(); r.ReadString(); if (id == b.myId) listed = true; }
                        if (!listed && b.leader == leader) { LeaveParty(b); }
                        else if (listed) b.leader = leader;
                        break;
                    }
                    // Only the followed leader's disband counts.
                    case SPartyDisband:
                        if (from == b.leader) LeaveParty(b);
                        break;
                    // Declines while dueling or trading. Being in a party does not block a duel;
                    // EndDuel later returns the watch to the leader.
                    case SDuelInvite:
                        if (b.duel != 0 || b.trade != 0) Relay(b, from, Pack(SDuelDecline));
                        else StartDuel(b, from, now);
                        break;
                    case SDuelEnd:
                        if (b.duel == from) EndDuel(b, true);
                        break;
                    // Accepts, then offers zero gold and an empty item list at once, so the
                    // partner sees an empty offer.
                    case STradeInvite:
                        if (b.trade != 0 || b.duel != 0) Relay(b, from, Pack(STradeDecline));
                        else
                        {
                            Relay(b, from, Pack(STradeAccept));
                            b.trade = from; b.theyOffered = false;
                            b.tradeUntil = now + 90;
                            Relay(b, from, Pack(STradeOffer, w => { w.Write(0); w.Write("{\"items\":[]}"); }));
                        }
                        break;
                    case STradeOffer:
                        if (from == b.trade)
                        {
                            int gold = r.ReadInt32(); string items = r.ReadString();
                            // Any gold, or any item entry containing "uid", counts as an offer.
                            b.theyOffered = gold > 0 || items.Contains("\"uid\"");
                            if (b.theyOffered) Whisper(b, from, "sou bot de teste, não posso ficar com seus itens. Tira da troca que eu confirmo :)");
                        }
                        break;
                    // Locks back only when the partner offered nothing, and clears the trade at
                    // once.
                    case STradeLock:
                        if (from == b.trade && r.ReadBoolean())
                        {
                            if (!b.theyOffered)
                            {
                                Relay(b, from, Pack(STradeLock, w => w.Write(true)));
                                b.trade = 0; // it was empty anyway
                            }
                            else Whisper(b, from, "não vou fechar com itens seus na troca, tira eles primeiro");
                        }
                        break;
                    case STradeCancel:
                        if (from == b.trade) b.trade = 0;
                        break;
                    // Monster damage is clamped to 0..300 and halved, so two 300 hits kill from
                    // 220 hp (220 − 150 − 150 < 0). The hit is ignored while dueling, while dead
                    // or while in town.
                    case SMobAttack:
                        // a real client on Drazyg hit me with a monster ability: I tanked it
                        if (b.onGround && !b.dead && b.duel == 0)
                        {
                            r.ReadUInt32(); // attacker's monster id
                            float dmg = Mathf.Clamp(r.ReadSingle(), 0, 300);
                            b.hp -= dmg * 0.5f;
                            b.lastHurt = now;
                            if (b.hp <= 0)
                            {
                                b.dead = true; b.prey = 0; b.swing = 0;
                                // Respawn comes 6 s later in FreeBrain.
                                b.respawnAt = now + 6f;
                                // One death in three posts a chat line as message kind 7.
                                if (rng.Next(3) == 0) b.peer?.Send(WorldProto.Build(7, w => { w.Write(Pick("morri kkkk", "esse bicho bate forte", "caí, já volto")); w.Write((byte)0); }));
                            }
                        }
                        break;
                    case SMobKill:
                        // a monster's owner credits me with a kill
                        b.kills++;
                        break;
                }
            }
        }

        // someone's mob positions around Drazyg
        void ReadMobs(uint from, byte[] payload, float now)
        {
            foreach (var o in bots) if (o.myId == from) return; // our own flock
            // Each record is 80 bytes. Only the id, position and alive bit are kept, and the rest
            // is read past. A truncated payload throws inside the try, and the records read before
            // the error stay stored.
            try
            {
                using (var r = new BinaryReader(new MemoryStream(payload)))
                {
                    r.ReadByte();
                    int n = r.ReadInt32();
                    // A count outside 0..2000 abandons the whole payload.
                    if (n < 0 || n > 2000) return;
                    for (int i = 0; i < n; i++)
                    {
                        uint id = r.ReadUInt32();
                        r.ReadInt32(); r.ReadInt16(); r.ReadByte();
                        var pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        r.ReadSingle(); r.ReadSingle(); r.ReadSingle(); r.ReadSingle();
                        byte flags = r.ReadByte();
                        for (int j = 0; j < 9; j++) r.ReadSingle();
                        r.ReadSingle();
                        // Entries are updated in place by id, so a later report from another
                        // client takes over owner.
                        if (!mobs.TryGetValue(id, out var s)) mobs[id] = s = new MobSeen();
                        s.owner = from; s.pos = pos; s.alive = (flags & 1) != 0; s.seen = now;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Stops following on the server too, then puts the bot back: at its camp on the field, at
        /// a fresh ring spot in town, or at the stand spot.
        /// </summary>
        void LeaveParty(Bot b)
        {
            b.leader = 0; b.watch = null;
            SetWatch(b, 0);
            // back outside if they were roaming Drazyg, otherwise back where the circle walks
            if (b.onGround) { b.realm = 0; b.area = 0; b.pos = GroundAt(b.home); b.lastPos = b.pos; b.target = b.pos; }
            else { b.realm = 0; b.area = 1; if (!StandMode) { b.pos = RandomSpot(); b.lastPos = b.pos; b.target = RandomSpot(); } else { b.pos = b.lastPos = b.target = b.home; } }
        }

        /// <summary>
        /// Accepts, watches the opponent, restores hp and gives a 1.2 s opening before the first
        /// hit. The broadcast start flag carries both ids and the bot's position as the duel
        /// center, which also bounds the fight in DuelBrain.
        /// </summary>
        void StartDuel(Bot b, uint from, float now)
        {
            Relay(b, from, Pack(SDuelAccept));
            b.duel = from; b.watch = null;
            SetWatch(b, from);
            b.hp = b.maxHp;
            b.duelStart = now;
            b.attackAt = now + 1.2f;
            b.duelCenter = b.pos;
            // tell everyone the duel started
            uint me = b.myId; var c = b.duelCenter;
            Broadcast(b, Pack(BDuelFlag, w => { w.Write(me); w.Write(from); w.Write(c.x); w.Write(c.y); w.Write(c.z); w.Write(true); }));
            Log($"{b.name} aceitou um duelo");
        }

        /// <summary>
        /// Only a loss relays SDuelEnd to the opponent, since a win is reached from the opponent's
        /// SDuelEnd or DuelBrain's checks. Either way the end flag is broadcast with a zero center,
        /// a chat line is posted, hp is restored and the watch returns to the party leader (0 when
        /// there is none).
        /// </summary>
        void EndDuel(Bot b, bool won)
        {
            uint other = b.duel;
            // Not dueling: repeated calls do nothing.
            if (other == 0) return;
            if (!won) Relay(b, other, Pack(SDuelEnd));
            uint me = b.myId;
            Broadcast(b, Pack(BDuelFlag, w => { w.Write(me); w.Write(other); w.Write(0f); w.Write(0f); w.Write(0f); w.Write(false); }));
            b.peer?.Send(WorldProto.Build(7, w =>
            {
                w.Write(won ? "ganhei o duelo! gg" : "perdi, gg! bora de novo?");
                w.Write((byte)0);
            }));
            b.duel = 0; b.hp = b.maxHp;
            b.watch = null;
            SetWatch(b, b.leader);
        }

        /// <summary>
        /// Runs queued main-thread work first, so new peers and their login requests exist before
        /// any bot logic runs this frame.
        /// </summary>
        void Update()
        {
            while (main.TryDequeue(out var a)) a();
            float now = Time.realtimeSinceStartup;
            // Stand mode never times out.
            if (!StandMode && now >= quitAt) { Log("tempo do teste acabou, saindo"); Application.Quit(); return; }

            // dt is capped at 0.25 s, so a long stall moves bots by at most a quarter second's
            // worth.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.25f);
            foreach (var b in bots)
            {
                while (b.inbox.TryDequeue(out var np))
                {
                    // Packets left over from an earlier peer are dropped, since their peer no
                    // longer matches.
                    if (np.peer != b.peer) continue;
                    // Null data marks a disconnect. Duel, party and trade ids are zeroed without
                    // telling anyone, and a reconnect waits 5 s.
                    if (np.data == null)
                    {
                        if (b.loggedIn) Log($"{b.name} caiu do servidor");
                        b.loggedIn = false; b.connecting = false; b.peer = null;
                        b.duel = 0; b.leader = 0; b.trade = 0;
                        b.retryAt = now + 5f;
                        continue;
                    }
                    if (np.data.Length == 0) continue;
                    OnPacket(b, np.data, now);
                }

                if (!b.loggedIn)
                {
                    // A bot that is not logged in only retries its connection.
                    if (!b.connecting && now >= b.retryAt) Connect(b, false);
                    continue;
                }

                if (b.swing > 0) b.swing -= dt;
                // A trade still open after 90 s is cancelled and the partner told.
                if (b.trade != 0 && now > b.tradeUntil) { Relay(b, b.trade, Pack(STradeCancel)); b.trade = 0; }

                // A free bot descends only when idle, the ground is ready and its descend time has
                // passed.
                if (b.free && !b.onGround && groundReady && b.leader == 0 && b.duel == 0 && now >= b.descendAt) Descend(b, now);

                // Duel takes priority over following, following over field hunting, and field
                // hunting over town wandering.
                if (b.duel != 0) DuelBrain(b, now, dt);
                else if (b.leader != 0) FollowBrain(b, now, dt);
                else if (b.onGround) FreeBrain(b, now, dt);
                else WanderBrain(b, now, dt);

                // Sends the chat answer queued by OnBotHeardChat once its delay passes.
                if (b.reply != null && now >= b.replyAt)
                {
                    var msg = b.reply; b.reply = null;
                    b.peer?.Send(WorldProto.Build(7, w => { w.Write(msg); w.Write((byte)0); }));
                }

                // Chat pauses during duels. The next line comes 60–180 s later.
                if (b.duel == 0 && now >= b.chatAt)
                {
                    b.chatAt = now + 60f + (float)rng.NextDouble() * 120f;
                    string line = b.onGround ? FieldLines[rng.Next(FieldLines.Length)] : Lines[rng.Next(Lines.Length)];
                    b.peer?.Send(WorldProto.Build(7, w => { w.Write(line); w.Write((byte)0); }));
                }
            }

            // step includes the overshoot: a timer at −0.03 makes this snapshot cover 0.13 s,
            // which keeps BuildState's velocity right after a slow frame.
            sendTimer -= Time.unscaledDeltaTime;
            if (sendTimer <= 0)
            {
                float step = 0.1f - sendTimer;
                sendTimer = 0.1f;
                foreach (var b in bots)
                {
                    if (!b.loggedIn || b.peer == null || !b.peer.Alive) continue;
                    var state = BuildState(b, step);
                    b.peer.Send(WorldProto.Build(3, w => { w.Write(state.Length); w.Write(state); }));
                }
            }

            // Status log every 10 s.
            reportTimer -= Time.unscaledDeltaTime;
            if (reportTimer <= 0)
            {
                reportTimer = 10f;
                int loggedIn = 0, grouped = 0, dueling = 0, inField = 0, fighting = 0, kills = 0;
                foreach (var b in bots) { if (b.loggedIn) loggedIn++; if (b.leader != 0) grouped++; if (b.duel != 0) dueling++; if (b.onGround) inField++; if (b.prey != 0) fighting++; kills += b.kills; }
                Log($"{loggedIn} de {bots.Count} robôs online  •  em grupo: {grouped}  •  duelando: {dueling}  •  em Drazyg: {inField} (lutando: {fighting}, abates: {kills})  •  monstros vistos: {mobs.Count}");
            }
            // Every 3 s, deletes sightings not refreshed for 6 s.
            mobCleanTimer -= Time.unscaledDeltaTime;
            if (mobCleanTimer <= 0)
            {
                mobCleanTimer = 3f;
                List<uint> gone = null;
                // Keys are collected first and removed after the loop, so the dictionary is not
                // changed while it is enumerated.
                foreach (var kv in mobs) if (now - kv.Value.seen > 6f) (gone ?? (gone = new List<uint>())).Add(kv.Key);
                if (gone != null) foreach (var g in gone) mobs.Remove(g);
            }
        }

        /// <summary>
        /// In stand mode the bot walks back to its spot at up to 5 m/s and then faces 180°.
        /// Otherwise it walks between random ring spots.
        /// </summary>
        void WanderBrain(Bot b, float now, float dt)
        {
            if (StandMode)
            {
                var toHome = b.home - b.pos; toHome.y = 0;
                if (toHome.magnitude > 0.3f) { b.pos += toHome.normalized * Mathf.Min(toHome.magnitude, 5f * dt); b.yaw = Mathf.Atan2(toHome.x, toHome.z) * Mathf.Rad2Deg; }
                else { b.pos = b.home; b.yaw = 180f; }
                return;
            }
            if (now < b.waitUntil) return;
            var dir = b.target - b.pos;
            dir.y = 0;
            float dist = dir.magnitude;
            // Within 0.4 m of the target, a new ring spot is chosen and the bot waits up to 4 s.
            if (dist < 0.4f) { b.target = RandomSpot(); b.waitUntil = now + (float)rng.NextDouble() * 4f; return; }
            var step = dir / dist * Mathf.Min(dist, b.speed * dt);
            // keep them out of the middle (avoids the NPC signs)
            var nxt = b.pos + step;
            var rel = new Vector2(nxt.x - center.x, nxt.z - center.z);
            // A straight path can cut through the ring's inner area. A step landing more than 0.5
            // m inside ringMin is not taken, and a new target is picked instead.
            if (rel.magnitude < ringMin - 0.5f) b.target = RandomSpot();
            else b.pos = nxt;
            b.yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        }

        // ---------- Drazyg ----------

        Vector3 GroundAt(Vector3 p) { p.y = ground != null ? ground.Ground(p.x, p.z) : p.y; return p; }

        /// <summary>
        /// Tries up to 8 random points 3..3+radius m from home and returns the first on dry land,
        /// falling back to home itself. Without ground, the first point is accepted.
        /// </summary>
        Vector3 NearHome(Bot b, float radius)
        {
            for (int tries = 0; tries < 8; tries++)
            {
                float ang = (float)(rng.NextDouble() * Math.PI * 2);
                float dist = 3f + (float)rng.NextDouble() * radius;
                var p = b.home + new Vector3(Mathf.Cos(ang) * dist, 0, Mathf.Sin(ang) * dist);
                if (ground == null || ground.DryLand(p.x, p.z)) return GroundAt(p);
            }
            return GroundAt(b.home);
        }

        void Descend(Bot b, float now)
        {
            b.onGround = true; b.realm = 0; b.area = 0;
            // huntSpots is non-empty here because Update only calls Descend when groundReady is
            // true.
            b.home = huntSpots[rng.Next(huntSpots.Count)];
            b.pos = NearHome(b, 8f);
            b.lastPos = b.pos; b.target = b.pos;
            b.hp = b.maxHp; b.dead = false; b.prey = 0;
            // The first camp change comes 120–300 s later.
            b.roamAt = now + 120f + (float)rng.NextDouble() * 180f;
            b.chatAt = now + 30f + (float)rng.NextDouble() * 90f;
        }

        void FreeBrain(Bot b, float now, float dt)
        {
            // A dead bot stays put until respawnAt, then comes back at full hp near its camp.
            if (b.dead) { if (now < b.respawnAt) return; b.dead = false; b.hp = b.maxHp; b.pos = NearHome(b, 6f); b.lastPos = b.pos; b.target = b.pos; return; }
            // Regenerates 18 hp/s once 6 s pass without a monster hit: from 100 hp, full takes
            // about 6.7 s.
            if (now - b.lastHurt > 6f) b.hp = Mathf.Min(b.maxHp, b.hp + 18f * dt); // out of a fight: lick wounds

            // fight whatever the real clients on Drazyg see as a nearby monster
            MobSeen prey = null;
            // Keeps the current prey while it is alive, reported within 1.5 s and within 45 m.
            // Otherwise it searches for the nearest live monster reported within 1.2 s and closer
            // than 32 m. The wider keep limit stops a chase from dropping as soon as the target
            // steps past 32 m.
            if (b.prey != 0 && mobs.TryGetValue(b.prey, out var kept) && kept.alive && now - kept.seen < 1.5f && Combat.Flat(kept.pos - b.pos).magnitude < 45f) prey = kept;
            else
            {
                b.prey = 0;
                float best = 32f;
                foreach (var kv in mobs)
                {
                    var m = kv.Value; if (!m.alive || now - m.seen > 1.2f) continue;
                    float d = Combat.Flat(m.pos - b.pos).magnitude;
                    if (d < best) { best = d; b.prey = kv.Key; prey = m; }
                }
            }

            if (prey != null)
            {
                var to = prey.pos - b.pos; to.y = 0;
                float dist = to.magnitude;
                if (dist > 0.01f) b.yaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
                // Closes in at up to 6 m/s, aiming to stop 1.9 m away. Steps onto water are
                // skipped.
                if (dist > 2.1f) StepTo(b, b.pos + to / dist * Mathf.Min(dist - 1.9f, 6f * dt));
                // Within 3.2 m the bot hits every 0.8–1.4 s for 7–16 damage. The hit goes to the
                // monster's owner client with a 3 m knockback along the approach direction.
                if (dist < 3.2f && now >= b.attackAt)
                {
                    b.attackAt = now + 0.8f + (float)rng.NextDouble() * 0.6f;
                    b.swing = 0.45f;
                    float dmg = 7f + (float)rng.NextDouble() * 9f;
                    var kb = (dist > 0.01f ? to / dist : Vector3.forward) * 3f;
                    uint id = b.prey;
                    Relay(b, prey.owner, Pack(SMobHit, w => { w.Write(id); w.Write(dmg); w.Write(kb.x); w.Write(kb.z); w.Write(0f); w.Write(0.1f); w.Write(false); w.Write(false); w.Write(1f); w.Write(0.85f); w.Write(0.5f); }));
                }
                return;
            }

            // nothing near: wander the war field between the camps, not back to the exact same spot
            if (now >= b.roamAt)
            {
                b.roamAt = now + 120f + (float)rng.NextDouble() * 180f;
                var pick = b.home; float bestD = float.MaxValue;
                for (int tries = 0; tries < 6; tries++)
                {
                    var c = huntSpots[rng.Next(huntSpots.Count)];
                    float d = (c - b.home).magnitude;
                    if (d > 8f && d < bestD) { bestD = d; pick = c; }
                }
                b.home = pick;
                b.target = NearHome(b, 10f);
            }
            if (now < b.waitUntil) return;
            var dir = b.target - b.pos; dir.y = 0;
            float dd = dir.magnitude;
            // At the target the bot picks a new spot within 26 m and waits 1–5 s; one time in four
            // it also swings.
            if (dd < 0.5f) { b.target = NearHome(b, 26f); b.waitUntil = now + 1f + (float)rng.NextDouble() * 4f; if (rng.Next(4) == 0) b.swing = 0.45f; return; }
            b.yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            // A step blocked by water picks a new target instead of moving.
            if (!StepTo(b, b.pos + dir / dd * Mathf.Min(dd, b.speed * dt))) b.target = NearHome(b, 26f);
        }

        // moves along the war field, but never steps off it (no falling into the sea)
        bool StepTo(Bot b, Vector3 next)
        {
            // Returns false without moving when the next point is water; otherwise y snaps to the
            // terrain.
            if (ground != null && !ground.DryLand(next.x, next.z)) return false;
            b.pos = GroundAt(next);
            return true;
        }

        void FollowBrain(Bot b, float now, float dt)
        {
            // Nothing happens until the first leader state arrives.
            if (b.watch == null) return;
            var lp = StatePos(b.watch);
            // Copies realm and area, so the bot appears wherever the leader is.
            b.realm = b.watch[0]; b.area = b.watch[1];
            // not right on top of the leader: ring formation around them
            float off = b.index * 67f * Mathf.Deg2Rad, rad = 2.5f + (b.index % 3);
            Vector3 spot = lp + new Vector3(Mathf.Cos(off), 0, Mathf.Sin(off)) * rad;
            var diff = spot - b.pos;
            float dist = diff.magnitude;
            if (dist > 40f) { b.pos = spot; b.lastPos = spot; return; } // too far behind: teleport
            else if (dist > 0.6f)
            {
                // Runs at 9 m/s when more than 8 m behind, otherwise at 6 m/s.
                float speed = dist > 8f ? 9f : 6f;
                b.pos += diff / dist * Mathf.Min(dist, speed * dt);
                b.yaw = Mathf.Atan2(diff.x, diff.z) * Mathf.Rad2Deg;
            }
            // Height is taken from the leader. Byte 30 of the leader's state is its flags byte,
            // and bit 2 there means the leader is swinging.
            b.pos.y = lp.y;
            // when the leader swings, the bot swings too (so it looks like it's fighting with them)
            if (b.watch.Length > 30 && (b.watch[30] & 2) != 0 && b.swing <= 0 && rng.NextDouble() < 0.08) b.swing = 0.45f;
            // A party chat line goes to the leader every 90–180 s.
            if (now >= b.partyChatAt)
            {
                b.partyChatAt = now + 90f + (float)rng.NextDouble() * 90f;
                var lines = new[] { "to contigo!", "bora!", "pode ir que eu sigo", "partiu" };
                Relay(b, b.leader, Pack(SPartyChat, w => w.Write(lines[rng.Next(lines.Length)])));
            }
        }

        void DuelBrain(Bot b, float now, float dt)
        {
            // With no opponent state yet, the bot waits 6 s after the duel began before claiming
            // the win.
            if (b.watch == null) { if (now - b.duelStart > 6) EndDuel(b, true); return; } // they left the arena: win
            var op = StatePos(b.watch);
            // An opponent more than 60 m from the duel center counts as a win.
            if ((op - b.duelCenter).magnitude > 60) { EndDuel(b, true); return; }

            var dir = op - b.pos; dir.y = 0;
            float dist = dir.magnitude;
            if (dist > 0.01f) b.yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            // Holds a 1.4–2.2 m gap: it closes in at up to 5.5 m/s, stopping at 2 m, and backs off
            // at 2 m/s when closer than 1.4 m.
            if (dist > 2.2f) b.pos += dir / dist * Mathf.Min(dist - 2f, 5.5f * dt);
            else if (dist < 1.4f) b.pos -= (dir / Mathf.Max(dist, 0.01f)) * 2f * dt;
            b.pos.y = op.y;

            // Within 3.2 m it hits every 0.9–1.5 s, sending message kind 9 with the target, 6–14
            // damage and a 4 m knockback.
            if (now >= b.attackAt && dist < 3.2f)
            {
                b.attackAt = now + 0.9f + (float)rng.NextDouble() * 0.6f;
                b.swing = 0.45f;
                float dmg = 6f + (float)rng.NextDouble() * 8f;
                var kb = (dist > 0.01f ? dir / dist : Vector3.forward) * 4f;
                uint target = b.duel;
                b.peer?.Send(WorldProto.Build(9, w =>
                {
                    w.Write(target); w.Write(dmg);
                    w.Write(kb.x); w.Write(kb.z); w.Write(0f);
                    w.Write(0.15f); w.Write(false); w.Write(false);
                    w.Write(1f); w.Write(0.6f); w.Write(0.4f);
                }));
            }
        }

        /// <summary>
        /// Every line is tagged so bot output is easy to filter in the log.
        /// </summary>
        static void Log(string s) => Debug.Log($"[DrazygBots] {s}");
    }
}
