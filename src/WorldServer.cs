/*
 * Runs the shared world server inside the game process when the server launch flag is present.
 * Start loads accounts and the other stores, starts the web API, and then opens a TCP listener
 * whose background accept thread puts sockets in a pending queue. Each frame, Update accepts that
 * queue, runs every subsystem poll, drains up to 2000 inbox packets into Handle, expires idle
 * logins, and sends snapshots and time messages. Login password hashing is queued as a job, and
 * its callback finishes the login only if the connection is still waiting. Shutdown runs once: it
 * says goodbye to clients, waits briefly for sends to finish, then flushes every store.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using SelvaNex;
namespace SelvaNex
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using Newtonsoft.Json.Linq;
    using UnityEngine;
    using Debug = UnityEngine.Debug;
    /// <summary>Servidor do mundo: um único processo que todos os jogadores conectados dividem.
    /// Aqui ele só encaminha e a autoridade de cada corpo é o próprio jogador. As conexões chegam
    /// por uma thread própria e as mensagens passam pela fila inbox, drenada no Update.</summary>
    public partial class WorldServer : MonoBehaviour
    {
        /// <summary>
        /// Singleton set in Awake; OnDestroy clears it only if it still points at this instance, so
        /// a second instance being destroyed does not null out the live one.
        /// </summary>
        public static WorldServer I;
        /// <summary>
        /// HandleLogin rejects a login once PlayerCount, which counts only logged-in clients,
        /// reaches this value.
        /// </summary>
        public const int MaxPlayers = 100;
        /// <summary>Alcance da voz posicional entre jogadores.</summary>
        const float VoiceRange = 36f;
        /// <summary>
        /// Near compares squared distances, so this radius becomes 200 × 200 = 40000 in squared
        /// units.
        /// </summary>
        const float InterestRadius = 200f;
        // Contas com poderes de moderação; só valem na máquina do servidor.
        static readonly string[] GmUsers = { "DonoDoServidor", "ModeradoraA", "Suporte", "Suporte86" };
        /// <summary>
        /// Every name here also gets GM rights, because IsGmUser returns true whenever IsAdminUser
        /// does.
        /// </summary>
        static readonly string[] AdminUsers = { "DonoDoServidor", "Suporte", "Suporte86" };          // admin ⇒ GM
        TcpListener listener;
        string dataDir;
        AccStore accounts;
        float snapTimer, statusTimer, timeTimer;
        float rain, storm;
        /// <summary>
        /// Volatile because AcceptLoop reads it on another thread; Shutdown also uses it so that it
        /// runs only once.
        /// </summary>
        volatile bool stopping;

        KeyStore keys;
        const string NeedKeyTag = "[CHAVE]";
        /// <summary>
        /// The alphabet has 31 symbols: 23 letters and the digits 2 to 9.
        /// </summary>
        static readonly char[] KeyChars = "ABCDEFGHJKLMNPQRSTUVWXY23456789".ToCharArray(); // sem O/0, I/1

        // ---------------------------------------------------------------
        // A API do site vive dentro do mesmo processo do jogo: HttpListener em uma thread própria.
        // ---------------------------------------------------------------
        HttpListener http;
        Thread httpThread;
        static readonly string[] ApiOrigins = {
            "https://jogo-site.example", "https://www.jogo-site.example", "http://localhost:8081"
        };

        const double ArenaPenaltySecs = 60f;
        const double ArenaSaveEvery = 30f;
        const int ArenaKeep = 4000;
        const int ArenaHistMax = 20;
        const int ArenaShow = 100;
        ArenaRankStore arenaRank;
        bool arenaDirty, arenaSorted;
        double arenaSaveAt, arenaTickAt, arenaMmAt, arenaLastTick;

        IslandIndex islandIndex;
        bool islandIndexDirty; double buildPollAt;

        // ---------------------------------------------------------------
        // Comunidades.
        // ---------------------------------------------------------------
        public const int CommNameMax = 24;
        public const int CommDescMax = 200;
        public const int CommTitleMax = 80;
        public const int CommPostMax = 1000;
        public const int CommChatMax = 140;
        public const int CommListPage = 20;
        public const int CommTopicPage = 20;
        public const int CommPostPage = 15;
        const int CommOwnedMax = 5;
        const int CommTopicsMax = 3000;
        const int CommPostsMax = 5000;
        const int CommChatKeep = 30;
        const int CommPostLines = 15;
        const float CommCreateGap = 300f;
        const float CommTopicGap = 60f;
        const float CommPostGap = 8f;
        CommStore comms;
        bool commsDirty;
        float commFlushAt;

        const int CRankShow = 100;
        const int CRankKeep = 5000;
        const int CRankMaxTier = 50;
        /// <summary>
        /// Run times are in milliseconds, so the accepted range is 10 s to 8 min.
        /// </summary>
        const int CRankMinMs = 10000, CRankMaxMs = 480000;
        const double CRankGap = 10;
        const double CRankSaveEvery = 20;
        /// <summary>
        /// Distinct byte result codes for a corrupt-rank submission.
        /// </summary>
        const byte CRankNewBest = 0, CRankNotBetter = 1, CRankInvalid = 2, CRankSkipped = 3, CRankTooFast = 4;
        CorruptRankStore corruptRank;
        bool corruptRankDirty, corruptRankSorted;
        double corruptRankSaveAt;
        double corruptRankPruneAt;

        bool guildExtDirty;
        double guildSaveAt, guildProgAt, guildPruneAt;

        PayCfg payCfg; // cache do pay.cfg
        DateTime payCfgTime; float payCfgCheckAt;
        float payPollAt;
        /// <summary>
        /// One static client instance, shared by every payment HTTP request.
        /// </summary>
        static readonly System.Net.Http.HttpClient payHttp = new System.Net.Http.HttpClient();

        // Token do PayPal entre as chamadas.
        string ppToken;
        DateTime ppTokenUntil;
        const string StripeVersion = "2026-09-30.endive";
        const string StripeIntegrationId = "YOUR_STRIPE_INTEGRATION_ID";

        /// <summary>
        /// While a login hash is running, Update gives the connection this many seconds instead of
        /// loginTimeout before dropping it.
        /// </summary>
        const float LoginBusyTimeout = 30f;
        const int SendQueueCount = 20000;
        const int InboxMax = 5000;
        /// <summary>
        /// Handle also uses this as the maximum size of an appearance blob.
        /// </summary>
        const int PreLoginFrame = 16384;
        /// <summary>
        /// Matches the limit stated in MsgPassLong.
        /// </summary>
        const int PassMax = 64;
        /// <summary>
        /// PBKDF2 parameters: iteration count, salt length in bytes and derived key length in
        /// bytes.
        /// </summary>
        const int PbkdfIter = 310000;
        const int PbkdfSaltLen = 16;
        const int PbkdfLen = 32;
        const string PbkdfTag = "pbkdf2";
        const int AccFailLimit = 5;
        const int IpFailLimit = 10;
        const double FailForget = 900;
        const double LockBase = 60;
        const double LockMax = 900;
        const double LockoutForget = 3600;
        const double StrikeDecay = 2;
        const double StrikeKick = 300;
        const int KeepDeleted = 5;
        const int KeepBackups = 14;
        static readonly string[] ReservedUsers;
        const string MsgWrongLogin = "Usuário ou senha incorretos.";
        const string MsgTooManyTries = "Muitas tentativas. Espere alguns minutos.";
        const string MsgBusy = "O servidor está ocupado. Tente de novo.";
        const string MsgPassShort = "A senha precisa de pelo menos 8 caracteres.";
        const string MsgPassLong = "A senha pode ter no máximo 64 caracteres.";
        const string MsgReserved = "Esse nome de usuário é reservado. Escolha outro.";
        const string MsgPerIp = "Muitas conexões deste endereço. Feche outras janelas do jogo e tente de novo.";
        const string MsgFlood = "Você foi desconectado por mandar mensagens demais.";
        static readonly Stopwatch secClock;
        double secPruneAt;
        volatile bool fatalStop;
        int rejectedConns;
        static readonly byte[] DummySalt;
        static volatile bool nativeKdfBroken;
        BlockingCollection<HashJob> hashJobs;
        volatile bool backupRunning;
        static readonly string[] BackupSkip;
        static readonly Dictionary<string, KeyValuePair<string, int>> ShopCatalog;
        OrderStore orders;
        IPixProvider pix;
        float shopPollAt;
        GuildStore guilds;
        KaraStore karaoke;
        Dictionary<string, Dictionary<int, int>> stores;
        bool storesDirty;
        double storesSaveAt;
        const int SurvMaxDiff = 250000;
        const int SurvMaxPlayers = 24;
        const double SurvRegrowSec = 1200;
        double survPollAt;
        TerrRec[] terrs;
        double terrNpcAt;
        bool terrDirty, terrPushNow;
        double terrSaveAt, terrTickAt, terrPresenceAt, terrPushAt;
        public const int WarTerritories = 7;
        public const int WarSeasonDays = 7;
        WarStore war;
        float warTickAt;

        /// <summary>
        /// Set to true only after the TCP listener has started, and set to false at the start of
        /// Shutdown.
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>Jogadores conectados que já entraram no jogo.</summary>
        public int PlayerCount { get { int n = 0; foreach (var c in clients.Values) if (c.loggedIn) n++; return n; } }

        /// <summary>
        /// Looks for either server flag anywhere on the command line, using an exact,
        /// case-sensitive match.
        /// </summary>
        public static bool IsServerProcess()
        {
            foreach (var a in Environment.GetCommandLineArgs())
                if (a == "-drazigalserver" || a == "-drazygserver") return true;
            return false;
        }

        /// <summary>
        /// Takes the first occurrence of the flag whose following value parses as an int. The loop
        /// stops one argument early, so a flag given last has no value and is ignored. For example,
        /// "-port 7777" gives 7777, while "-port abc" falls through to def.
        /// </summary>
        static int ArgInt(string name, int def)
        {
            var args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == name && int.TryParse(args[i + 1], out var v)) return v;
            return def;
        }

        /// <summary>
        /// Like ArgInt, but any non-empty following argument is accepted as it stands.
        /// </summary>
        static string ArgStr(string name, string def)
        {
            var args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == name && !string.IsNullOrEmpty(args[i + 1])) return args[i + 1];
            return def;
        }

        // Sem estado conhecido conta como perto; mapas diferentes, nunca.
        static bool Near(Client a, Client b)
        {
            // StatePos reads three floats starting at offset 10, so it needs 14 bytes. Shorter or
            // missing states count as near rather than being read.
            if (a.state == null || b.state == null || a.state.Length < 14 || b.state.Length < 14) return true;
            // Bytes 0 and 1 must match; byte 0 is the realm that message 3 stores in Client.realm.
            if (a.state[0] != b.state[0] || a.state[1] != b.state[1]) return false;
            return (StatePos(a.state) - StatePos(b.state)).sqrMagnitude < InterestRadius * InterestRadius;
        }

        static Vector3 StatePos(byte[] s)
        {
            // The position is three little-endian floats at offsets 2, 6 and 10 of the state blob.
            return new Vector3(BitConverter.ToSingle(s, 2), BitConverter.ToSingle(s, 6), BitConverter.ToSingle(s, 10));
        }

        void Awake()
        {
            I = this;
        }

        void Start()
        {
            // Falls back to the port field's existing value when no valid -port is given.
            port = ArgInt("-port", port);
            // The default is a ServerData folder next to the Unity data folder; GetFullPath
            // resolves the "..".
            dataDir = Path.GetFullPath(ArgStr("-data",
                Path.Combine(Application.dataPath, "..", "ServerData")));
            // This also creates dataDir itself if it is missing.
            Directory.CreateDirectory(Path.Combine(dataDir, "saves"));
            try { LoadAccounts(); }
            catch (Exception e)
            {
                // accounts.json danificado: parar em vez de inicializar e sobrescrever o arquivo salvo.
                fatalStop = true;
                Log("ERRO GRAVE: " + e.Message + ". O servidor NÃO vai abrir para não apagar as contas. " +
                    "Conserte " + AccPath + " (ou o .bak) e ligue de novo.");
                Debug.LogError("[DrazigalServer] accounts.json ilegível: servidor parado.");
                // fatalStop also makes Update return at once, so nothing is written to disk while
                // the application quits.
                Application.Quit(1);
                return;
            }
            // These steps run only after accounts loaded successfully. The listener opens last, so
            // no connection is accepted before the stores are ready.
            MigrateAccess();
            InitSecurity();
            StartApi();
            LoadGuilds();
            LoadCorruptRank();
            try
            {
                // IPAddress.Any listens on every local interface.
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                Running = true;
                // A background thread does not keep the process alive after Unity quits.
                new Thread(AcceptLoop) { IsBackground = true, Name = "DrazilandAccept" }.Start();
                Log("Servidor Draziland 0.9.0-beta ouvindo na porta " + port + "  •  dados em " + dataDir);
            }
            catch (Exception e) { Log("ERRO ao abrir a porta " + port + ": " + e.Message); }
        }

        // Aceita as conexões numa thread própria, assim uma conexão lenta não atrasa o loop do jogo.
        void AcceptLoop()
        {
            while (!stopping)
            {
                try
                {
                    // Blocks until a connection arrives. Shutdown's listener.Stop makes this
                    // throw, and the catch then exits because stopping is set.
                    var s = listener.AcceptTcpClient();
                    // When more than 500 sockets are already waiting for the main thread, a new
                    // one is closed at once instead of being queued.
                    if (pending.Count > 500) { try { s.Close(); } catch { } continue; }
                    pending.Enqueue(s);
                }
                catch
                {
                    if (stopping) break;
                    // Pauses after an accept error so that repeated failures do not spin the
                    // thread.
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Unity may call both OnDestroy and OnApplicationQuit; the stopping guard makes the second
        /// Shutdown call do nothing.
        /// </summary>
        void OnDestroy() { Shutdown(); if (I == this) I = null; }
        void OnApplicationQuit() { Shutdown(); }

        void Shutdown()
        {
            if (stopping) return;
            stopping = true;
            Running = false;
            // Avisa a todos antes de cortar, para o cliente mostrar uma desconexão normal.
            var bye = WorldProto.Build(14, w => w.Write("O servidor foi desligado para manutenção."));
            var closing = new List<TcpPeer>();
            foreach (var c in clients.Values) { c.peer.Send(bye); c.peer.Close(); closing.Add(c.peer); }
            // The maps are emptied before the flush wait, so no further work treats these peers as
            // connected.
            clients.Clear(); byId.Clear();
            // Espera o envio dessa última mensagem (até 1 segundo).
            var flushBy = DateTime.UtcNow.AddSeconds(1);
            // Checks every 20 ms and leaves early once no peer has bytes pending, or after 1 s in
            // any case.
            while (closing.Count > 0 && DateTime.UtcNow < flushBy)
            {
                bool pending = false;
                foreach (var p in closing) if (p.Pending > 0) { pending = true; break; }
                if (!pending) break;
                Thread.Sleep(20);
            }
            // Each flush has its own try, so one failing store does not stop the remaining stores
            // from being saved.
            StopSecurity();
            try { listener?.Stop(); } catch { }
            try { FlushCommunities(); } catch { }
            try { FlushGuildExt(); } catch { }
            try { FlushCorruptRank(); } catch { }
            try { FlushArenaRank(); } catch { }
            try { FlushBuild(); } catch { }
            try { FlushSurv(); } catch { }
            try { FlushTerritories(); } catch { }
            try { FlushStores(); } catch { }
            StopApi();
            Log("Servidor desligado.");
        }

        static void Log(string s) { Debug.Log("[DrazigalServer] " + s); }

        /// <summary>
        /// The result comes from the account's gm flag, then admin status, then the built-in list,
        /// and then gms.txt. The file is read again on every call, so edits take effect without a
        /// restart. Names match case-insensitively and lines are trimmed; a missing or unreadable
        /// file just adds no names.
        /// </summary>
        bool IsGmUser(Acc a)
        {
            if (a == null) return false;
            if (a.gm || IsAdminUser(a)) return true;
            foreach (var n in GmUsers) if (string.Equals(n, a.user, StringComparison.OrdinalIgnoreCase)) return true;
            try // na máquina: gms.txt, um usuário por linha, para promover alguém sem recompilar o jogo.
            {
                var f = Path.Combine(dataDir, "gms.txt");
                if (File.Exists(f))
                    foreach (var n in File.ReadAllLines(f))
                        if (string.Equals(n.Trim(), a.user, StringComparison.OrdinalIgnoreCase)) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Same lookup order as IsGmUser, using the admin flag, AdminUsers and admins.txt.
        /// </summary>
        bool IsAdminUser(Acc a)
        {
            if (a == null) return false;
            if (a.admin) return true;
            foreach (var n in AdminUsers) if (string.Equals(n, a.user, StringComparison.OrdinalIgnoreCase)) return true;
            try // admins.txt (um usuário por linha), como o gms.txt
            {
                var f = Path.Combine(dataDir, "admins.txt");
                if (File.Exists(f))
                    foreach (var n in File.ReadAllLines(f))
                        if (string.Equals(n.Trim(), a.user, StringComparison.OrdinalIgnoreCase)) return true;
            }
            catch { }
            return false;
        }

        void Update()
        {
            // accounts is null when Start never loaded them, so the server does nothing until
            // accounts exist.
            if (fatalStop || accounts == null) return; // parado por erro grave. não mexer no disco
            // Pending sockets are turned into clients and every subsystem is polled before this
            // frame's packets are handled.
            AcceptPending();
            PollShop();
            PollApi();
            PollWar();
            PollCommunities();
            PollGuildExt();
            PollCorruptRank();
            PollArena();
            PollBuild();
            PollSurv();
            PollTerritories();
            PollSecurity();

            // Mensagens vindas das threads, com limite por quadro para não travar em tráfego alto.
            int budget = 2000;
            while (budget-- > 0 && inbox.TryDequeue(out var p))
            {
                // Every dequeued data packet is reported to its peer before the client lookup,
                // including packets from clients that were already dropped.
                if (p.data != null) p.peer.Consumed();
                if (!clients.TryGetValue(p.peer, out var c)) continue; // já tinha caído
                // A null payload is the reader's signal that the connection closed.
                if (p.data == null) { Drop(c); continue; }             // conexão fechada
                if (c.closeAt > 0) continue;                           // já está fechando
                // Rate limiting applies only after login; before that, Handle accepts nothing but
                // one login attempt.
                if (c.loggedIn && !AllowPacket(c, p.data)) continue;   // rate-limit
                // An exception from a malformed packet is logged, and the client stays connected.
                try { Handle(c, p.data); }
                catch (Exception e) { Log("mensagem inválida de " + c.peer.remote + ": " + e.Message); }
            }

            // Expulsa conexões paradas que não entraram no jogo.
            float now = Time.realtimeSinceStartup;
            List<Client> stale = null;
            foreach (var c in clients.Values)
                if (!c.loggedIn && (c.closeAt > 0 ? now >= c.closeAt : now - c.joined > (c.loginBusy ? LoginBusyTimeout : loginTimeout)))
                    (stale ?? (stale = new List<Client>())).Add(c);
            // Drop closes the peer again, which is harmless.
            if (stale != null) foreach (var c in stale) { c.peer.Close(); Drop(c); }

            // Instantâneo das posições.
            snapTimer -= Time.unscaledDeltaTime;
            if (snapTimer <= 0f)
            {
                // The timer is reset to a fixed 0.1 s rather than carrying over the overshoot, so
                // the rate is about 10 per second or a little less.
                snapTimer = 0.1f; // ~10 por segundo
                BroadcastSnapshots();
            }

            UpdateClock(Time.unscaledDeltaTime);

            statusTimer -= Time.unscaledDeltaTime;
            if (statusTimer <= 0f)
            {
                // The player count is logged every 300 s.
                statusTimer = 300f;
                Log(PlayerCount + " jogador(es) online.");
            }
        }

        /// <summary>
        /// The time of day goes from 0 to 1 over 1200 s of real time; with dt = 0.1, todAcc grows
        /// by 1/12000. The double accumulator avoids float rounding drift. The weather alternates
        /// between dry and rainy periods.
        /// </summary>
        void UpdateClock(float dt)
        {
            todAcc = (todAcc + dt / 1200.0) % 1.0;
            tod = (float)todAcc;

            weatherTimer -= dt;
            if (weatherTimer <= 0f)
            {
                if (rain > 0f)
                {
                    // After rain ends, the dry period lasts a random 240 to 480 s.
                    rain = 0f; storm = 0f;
                    weatherTimer = 240f + (float)wrng.NextDouble() * 240f;
                }
                else
                {
                    // Rain intensity is 0.55 to 1.0, a storm of 0.7 happens with a 30% chance, and
                    // the wet period lasts 90 to 180 s.
                    rain = 0.55f + (float)wrng.NextDouble() * 0.45f;
                    storm = wrng.NextDouble() < 0.3 ? 0.7f : 0f;
                    weatherTimer = 90f + (float)wrng.NextDouble() * 90f;
                }
            }

            timeTimer -= dt;
            if (timeTimer <= 0f)
            {
                // Message 15 goes to logged-in clients every 5 s.
                timeTimer = 5f;
                var t = TimeMsg();
                foreach (var c in clients.Values) if (c.loggedIn) c.peer.Send(t);
            }
        }

        byte[] TimeMsg()
        {
            // Message 15 is three floats: time of day, rain and storm.
            return WorldProto.Build(15, w => { w.Write(tod); w.Write(rain); w.Write(storm); });
        }

        void Drop(Client c)
        {
            // Remove returns false for a client already dropped, so the announcement and cleanup
            // run only once per client.
            if (!clients.Remove(c.peer)) return; // Close repetido do mesmo peer
            if (c.peer.Overflowed) Log("conexão lenta demais (fila de envio cheia): "
                + (c.loggedIn ? c.user : c.peer.remote) + " desconectado");
            // Solta as posições marcadas em seu nome.
            var drop = new List<int>();
            // Keys are collected first because the dictionary cannot be changed while it is being
            // enumerated.
            foreach (var kv in spotOwner) if (kv.Value == c.id) drop.Add(kv.Key);
            foreach (var n in drop) spotOwner.Remove(n);
            byId.Remove(c.id);
            c.peer.Close();
            // Only clients that had logged in are announced with message 11 and passed to the
            // subsystem cleanup hooks.
            if (c.loggedIn)
            {
                Log(c.user + " saiu.");
                // Avisa aos outros jogadores.
                var gone = WorldProto.Build(11, w => w.Write(c.id));
                foreach (var o in clients.Values) if (o.loggedIn) o.peer.Send(gone);
                OnCharacterGone(c);
                BuildDropClient(c);
                SurvDropClient(c); TerrDropClient(c);
            }
        }

        void Handle(Client c, byte[] data)
        {
            // The type byte is read up front, and the finally block disposes the reader on every
            // path.
            var r = WorldProto.Reader(data, out byte type);
            try
            {
            // Before login only message 1 counts; every other type is silently ignored.
            if (!c.loggedIn && type != 1) return; // não entrou ainda: só o login vale
            switch (type)
            {
                case 1: HandleLogin(c, r); break;
                case 3: // estado do personagem
                {
                    // State blobs from 1 to 512 bytes replace the previous state, and the first
                    // byte becomes the client's realm.
                    int len = r.ReadInt32();
                    if (len <= 0 || len > 512) return;
                    c.state = r.ReadBytes(len);
                    c.realm = c.state[0];
                    break;
                }
                case 5: // aparência
                {
                    int len = r.ReadInt32();
                    if (len <= 0 || len > PreLoginFrame) return;
                    c.app = r.ReadBytes(len);
                    // The display name is the first string inside the appearance blob, cleaned to
                    // 20 characters.
                    using (var ar = new BinaryReader(new MemoryStream(c.app))) c.name = Clean(ar.ReadString(), 20);
                    var app = WorldProto.Build(6, w =>
                    {
                        w.Write(c.id);
                        // Message 6 is the client id, the blob length, the blob itself, and then
                        // the shop extras.
                        w.Write(c.app.Length); w.Write(c.app); WriteShopExtras(w, c);
                    });
                    foreach (var o in clients.Values)
                        if (o.loggedIn && o != c) o.peer.Send(app);
                    OnCharacterKnown(c);
                    break;
                }
                case 7:
                {
                    // Chat is cut to 140 characters, and empty text is dropped. Message 17 goes to
                    // every other logged-in client in any realm, along with the sender's faction
                    // byte.
                    var text = Clean(r.ReadString(), CommChatMax);
                    if (text.Length == 0) return;
                    int faction = r.ReadByte();
                    Log("[chat] " + c.name + ": " + text);
                    var msg = WorldProto.Build(17, w => { w.Write(c.id); w.Write(PackNick(c)); w.Write(text); w.Write(faction); });
                    foreach (var o in clients.Values)
                        if (o.loggedIn && o != c) o.peer.Send(msg);
                    break;
                }
                case 8: // Salvar o personagem num slot
                {
                    int slot = r.ReadByte(); string json = r.ReadString(); string detail = r.ReadString();
                    // Slots 0 to 3 are valid, and oversized saves are dropped without a reply.
                    if (slot >= 4) return;
                    if (json.Length > 2000000 || detail.Length > 500000) return;
                    WriteSave(c.user, slot, json, detail);
                    break;
                }
                case 19: // Apagar o personagem de um slot (o cliente já zerou a run dele na própria tela).
                {
                    int slot = r.ReadByte();
                    if (slot >= 4) return;
                    // Slot 0 maps to "world" and the others to "world.N". The file is renamed with
                    // a tick suffix instead of deleted, and PruneDeleted then trims the renamed
                    // copies.
                    var path = SavePath(c.user, slot == 0 ? "world" : "world." + slot);
                    try { if (File.Exists(path)) File.Move(path, path + ".apagado-" + DateTime.UtcNow.Ticks); } catch { }
                    PruneDeleted(c.user);
                    Log(c.user + " apagou o personagem do slot " + slot);
                    break;
                }
                case 9: // Golpe em outro jogador do mesmo reino.
                {
                    uint id = r.ReadUInt32();
                    // Everything after the target id is forwarded as it stands.
                    var rest = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
                    // The target must be online, logged in and in the attacker's realm, and
                    // ArenaHitOk must accept the hit.
                    if (!byId.TryGetValue(id, out var t) || !t.loggedIn || t.realm != c.realm) return;
                    if (!ArenaHitOk(c, t, rest)) return; // golpe da arena inválido: não encaminha
                    t.peer.Send(WorldProto.Build(12, w => { w.Write(c.id); w.Write(rest); }));
                    break;
                }
                case 16: // Marcar posições
                {
                    int mp = r.ReadByte();
                    int n = r.ReadInt32();
                    // At most 400 claims per message; a negative count is dropped.
                    if (n < 0 || n > 400) return;
                    c.claims.Clear();
                    // The map number and spot id are packed into one key. For example, map 2 and
                    // spot 123 give 20000123, and the reply recovers 123 with % 10000000.
                    for (int i = 0; i < n; i++) c.claims.Add(mp * 10000000 + r.ReadInt32());
                    // Quem não marca mais solta as posições.
                    var drop = new List<int>();
                    // Spots this client owned but no longer lists are released before ownership is
                    // resolved.
                    foreach (var kv in spotOwner)
                        if (kv.Value == c.id && !c.claims.Contains(kv.Key)) drop.Add(kv.Key);
                    foreach (var s in drop) spotOwner.Remove(s);
                    // Resposta: dono de cada posição; as sem dono válido ficam com quem pediu.
                    var answer = new List<KeyValuePair<int, uint>>();
                    foreach (var fid in c.claims)
                    {
                        uint owner;
                        // A spot stays with another client only while that owner is connected,
                        // logged in and still claiming it; otherwise the requester takes it, so
                        // the first valid claimant keeps it.
                        if (!spotOwner.TryGetValue(fid, out owner) || !byId.TryGetValue(owner, out var oc)
                            || !oc.loggedIn || !oc.claims.Contains(fid))
                        { owner = c.id; spotOwner[fid] = owner; }
                        answer.Add(new KeyValuePair<int, uint>(fid % 10000000, owner));
                    }
                    // Message 18 is the map byte, a count, and then a pair of spot id and owner id
                    // for each claim.
                    c.peer.Send(WorldProto.Build(18, w =>
                    { w.Write((byte)mp); w.Write(answer.Count); foreach (var a in answer) { w.Write(a.Key); w.Write(a.Value); } }));
                    break;
                }
                case 20: // Mensagem direta para um jogador.
                {
                    uint id = r.ReadUInt32();
                    int n = r.ReadInt32();
                    if (n < 0 || n > 64000) return;
                    var payload = r.ReadBytes(n);
                    // Messages to an unknown or offline target are dropped without telling the
                    // sender.
                    if (!byId.TryGetValue(id, out var t) || !t.loggedIn) return;
                    t.peer.Send(WorldProto.Build(21, w => { w.Write(c.id); w.Write(payload.Length); w.Write(payload); }));
                    break;
                }
                case 22: // Encaminha aos jogadores próximos do mesmo reino.
                {
                    int n = r.ReadInt32();
                    if (n < 0 || n > 60000) return;
                    var payload = r.ReadBytes(n);
                    var fwd = WorldProto.Build(23, w => { w.Write(c.id); w.Write(payload.Length); w.Write(payload); });
                    foreach (var o in clients.Values)
                        if (o.loggedIn && o != c && o.realm == c.realm && Near(o, c)) o.peer.Send(fwd);
                    break;
                }
                case 28: c.watchId = r.ReadUInt32(); break; // jogador acompanhado
                case 26: // Voz posicional.
                {
                    ushort sq = r.ReadUInt16();
                    int n = r.ReadUInt16();
                    // The frame must be 4 to 4000 bytes, and the sender needs a state blob of at
                    // least 14 bytes.
                    if (n <= 3 || n > 4000 || c.state == null || c.state.Length < 14) return;
                    var voice = r.ReadBytes(n);
                    float vnow = Time.realtimeSinceStartup;
                    // The count window restarts after 1 s, so the 16th packet within one window is
                    // dropped.
                    if (vnow - c.voiceWindow > 1f) { c.voiceWindow = vnow; c.voiceCount = 0; }
                    if (++c.voiceCount > 15) return; // limite: 15 por segundo
                    // An optional trailing byte gives the number of explicit recipients; when it
                    // is absent, k is 0.
                    int k = r.BaseStream.Position < r.BaseStream.Length ? r.ReadByte() : 0;
                    if (k > 0) // destinatários explícitos (até 8)
                    {
                        var fwd = WorldProto.Build(27, w => { w.Write(c.id); w.Write(sq); w.Write((ushort)voice.Length); w.Write(voice); });
                        // Reads at most 8 recipient ids and ignores the rest. Explicit recipients
                        // skip the range check, but unknown, offline or self ids are skipped.
                        for (int l = 0; l < k && l < 8; l++)
                            if (byId.TryGetValue(r.ReadUInt32(), out var td) && td != c && td.loggedIn)
                                td.peer.Send(fwd);
                        break;
                    }
                    // Otherwise the frame goes to logged-in clients with matching state bytes 0
                    // and 1 within 36 units, which is 1296 squared.
                    var here = StatePos(c.state);
                    var vMsg = WorldProto.Build(27, w => { w.Write(c.id); w.Write(sq); w.Write((ushort)voice.Length); w.Write(voice); });
                    foreach (var o in clients.Values)
                        if (o != c && o.loggedIn && o.state != null && o.state.Length >= 14
                            && o.state[0] == c.state[0] && o.state[1] == c.state[1]
                            && (StatePos(o.state) - here).sqrMagnitude <= VoiceRange * VoiceRange)
                            o.peer.Send(vMsg);
                    break;
                }
                case 24: HandleSocial(c, r); break;
                case 10: // Morte: avisa quem derrotou.
                {
                    uint killerId = r.ReadUInt32();
                    // An unknown or offline killer ends the message; otherwise territory logic
                    // runs and the killer gets message 13 with the victim's name.
                    if (!byId.TryGetValue(killerId, out var killer) || !killer.loggedIn) return;
                    Log(killer.name + " derrotou " + c.name + ".");
                    TerrOnKill(killer, c); // A vitória pode mudar um território
                    killer.peer.Send(WorldProto.Build(13, w => w.Write(c.name ?? "")));
                    break;
                }
                case 2:
                case 4:
                case 6:
                case 17:
                case 18:
                case 21:
                case 23:
                case 25:
                case 27:
                    // These types are ignored when a client sends them.
                    break; // só servidor → cliente
            }
            } finally { r?.Dispose(); }
        }

        /// <summary>
        /// Turns null into an empty string, replaces CR and LF with spaces, trims, and then
        /// truncates. For example, " hi\nyou " becomes "hi you".
        /// </summary>
        static string Clean(string s, int max)
        {
            if (s == null) return "";
            s = s.Replace("\n", " ").Replace("\r", " ").Trim();
            return s.Length <= max ? s : s.Substring(0, max);
        }

        // Login ou cadastro (mensagem 1).
        void HandleLogin(Client c, BinaryReader r)
        {
            // Only one login attempt per connection; later type 1 messages are ignored, and a
            // failure closes the connection through LoginFail.
            if (c.loginTried) return;
            c.loginTried = true;
            string version = r.ReadString();
            bool register = r.ReadBoolean();
            string user = (r.ReadString() ?? "").Trim();
            string pass = r.ReadString() ?? "";
            // The access key is an optional trailing string; older clients that omit it get an
            // empty key.
            string accessKey = r.BaseStream.Position < r.BaseStream.Length ? (r.ReadString() ?? "") : ""; // chave de acesso opcional

            string err = null;
            // Checks run in order: version, capacity, name format, lockout, closed registration,
            // and then name and password rules for registration. The first error found wins.
            if (version != "0.9.0-beta")
                err = "Versão diferente do servidor (0.9.0-beta). Atualize o jogo.";
            else if (PlayerCount >= MaxPlayers)
                err = "Servidor cheio. Tente de novo em alguns minutos.";
            else err = Account.ValidateUser(user);
            // IP ou usuário trancado: nem chega ao hash.
            if (err == null && LoginLockLeft(c.ip, user) > 0) err = MsgTooManyTries;

            // Cadastro fechado: a conta é criada pelo site.
            if (err == null && register && !OpenRegister) err = "Crie sua conta no site jogo-site.example.";

            // The password is checked only when the user name passed.
            if (err == null && register)
                err = NewUserError(user) ?? NewPassError(pass);

            if (err != null) { LoginFail(c, err); return; }

            // Registration hashes a new password. Login hashes against the stored hash and salt,
            // which are null when the account does not exist; AfterLoginHash then reports the
            // wrong-login message.
            var job = new HashJob { create = register, pass = pass };
            Acc acc = null;
            if (register) job.done = j => AfterRegisterHash(c, user, accessKey, j);
            else
            {
                acc = Find(user);
                job.stored = acc?.hash;
                job.salt = acc?.salt;
                job.done = j => AfterLoginHash(c, user, acc, accessKey, j);
            }
            // If the hash queue refuses the job, the client gets the busy message instead of
            // waiting.
            if (!SubmitHash(job)) { LoginFail(c, MsgBusy); return; }
            // Gives the connection the longer LoginBusyTimeout while the hash runs.
            c.loginBusy = true;
        }

        // A ligação ainda está na mesa (não caiu, ninguém assumiu o lugar)?
        bool PendingLogin(Client c)
        {
            // The same Client object must still be in the map, not logged in, and not already
            // closing.
            return clients.TryGetValue(c.peer, out var found) && found == c
                && !c.loggedIn && c.closeAt <= 0f;
        }

        void LoginFail(Client c, string err)
        {
            c.loginBusy = false;
            // Message 2 failure layout: false, the error text, a zero id, two empty strings and a
            // zero int.
            c.peer.Send(WorldProto.Build(2, w =>
            {
                w.Write(false);
                w.Write(err);
                w.Write(0U);
                w.Write("");
                w.Write("");
                w.Write(0);
            }));
            // The 1 s delay lets the error message be sent before Update's stale scan closes the
            // connection.
            c.closeAt = Time.realtimeSinceStartup + 1f; // manda a mensagem de erro, depois fecha
        }

        void AfterLoginHash(Client c, string user, Acc acc, string accessKey, HashJob j)
        {
            // The callback runs after hashing, so the connection may have dropped in the meantime;
            // the lockout bookkeeping still runs either way.
            bool alive = PendingLogin(c);
            if (alive) c.loginBusy = false;
            if (j.error != null) Log("erro ao conferir a senha de " + user + ": " + j.error);
            // The account must still be in the list, in case it was removed while the hash ran.
            if (!j.ok || acc == null || !accounts.list.Contains(acc))
            {
                // Só falha de senha conta para o bloqueio.
                if (j.error == null) NoteLoginFailure(c.ip, user);
                if (alive) LoginFail(c, j.error != null ? MsgBusy : MsgWrongLogin);
                return;
            }
            NoteLoginSuccess(user);
            // A non-null result means the hash was recomputed in the new format. The stored value
            // is replaced only if it has not changed since the job started, so a password changed
            // during hashing is not overwritten.
            if (j.result != null && string.Equals(acc.hash, j.stored, StringComparison.Ordinal))
            { // Senha em formato antigo: regrava no formato novo.
                acc.hash = j.result;
                acc.salt = "";
                SaveAccounts();
                Log("senha de " + acc.user + " convertida para PBKDF2");
            }
            // NoteLoginSuccess and any rehash run even if the client left; only the actual login
            // needs the connection.
            if (alive) CompleteLogin(c, acc, accessKey);
        }

        void AfterRegisterHash(Client c, string user, string accessKey, HashJob j)
        {
            if (!PendingLogin(c)) return;
            c.loginBusy = false;
            if (!j.ok || string.IsNullOrEmpty(j.result))
            {
                if (j.error != null) Log("erro ao criar o hash da senha: " + j.error);
                LoginFail(c, MsgBusy);
                return;
            }
            // Confere o usuário de novo: dois cadastros podem ter saído juntos enquanto este gerava o hash.
            var dupeErr = NewUserError(user);
            if (dupeErr != null) { LoginFail(c, dupeErr); return; }
            // The new account starts with an empty salt, the freshly computed hash, and the
            // creation time in UTC ticks.
            var acc = new Acc { user = user, salt = "", hash = j.result, created = DateTime.UtcNow.Ticks,
                accessInit = true, access = true }; // conta local já nasce com o acesso liberado
            accounts.list.Add(acc);
            SaveAccounts(); // criação de conta nova vai para o disco na hora
            Log("Conta criada: " + user + " (" + c.peer.remote + ")");
            CompleteLogin(c, acc, accessKey);
        }
    }
}
