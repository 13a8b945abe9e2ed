/*
 * Runs online multiplayer on Unity Services and Netcode for GameObjects. It signs in anonymously
 * and then creates or joins a private relay session by code, or takes over a network already
 * opened by the Hall. Five named messages carry the traffic: clients send a profile hello and
 * throttled input to the host. The host keeps the roster and rebroadcasts it after changes,
 * forwards queued match events reliably, and streams match snapshots unreliably at about 30 Hz.
 * State is shared through the static NetSync flags and MatchManager.I. Message handlers are
 * registered lazily in Update once the manager is listening, and Leave or HallDetach undoes the
 * setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;

namespace SelvaNex
{
    /// <summary>
    /// Orquestração do multijogador online via Unity Gaming Services (Lobby + Relay + NGO):
    /// host/join por código, roster, relógio, inputs e snapshots e retorno ao Hall.
    /// </summary>
    public class NetGame : MonoBehaviour
    {
        /// <summary>
        /// CreateRoom and JoinRoom only proceed from Offline. Fail, Leave and HallDetach return to
        /// Offline.
        /// </summary>
        public enum Phase { Offline, Connecting, Lobby, InMatch }
        /// <summary>
        /// Static handle set in Awake so other code reaches the live instance; the last instance to
        /// wake wins.
        /// </summary>
        public static NetGame I;

        public Phase phase;
        /// <summary>
        /// User-facing progress or error text; Fail fills it with a truncated exception message.
        /// </summary>
        public string status = "";

        /// <summary>
        /// Sent to clients as a single byte in every roster message, and overwritten on clients
        /// from each one.
        /// </summary>
        public MatchMode onlineMode = MatchMode.Online1v1;
        /// <summary>
        /// Passed into MatchConfig by StartOnlineMatch; only UseHallSession clamps it, to 0..2.
        /// </summary>
        public int botDifficulty = 1;
        /// <summary>Mapa definido pelo host.</summary>
        public int arenaMap;
        /// <summary>
        /// Authoritative on the host. On clients each roster message replaces it wholesale with
        /// only id, name, weapon and team, so look, aura and golden stay unset there.
        /// </summary>
        public readonly List<NetPlayerInfo> roster = new List<NetPlayerInfo>();
        /// <summary>Disparado ao iniciar a partida online (o host inicia localmente, o cliente via evento).</summary>
        public Action onEnterMatch;
        /// <summary>Disparado quando o host encerra a sala (se um cliente voltar para o lobby).</summary>
        public Action onLeftSession;

        /// <summary>
        /// Empty when no session exists, which includes Hall mode, where session is kept null.
        /// </summary>
        public string Code => session?.Code ?? "";
        public bool IsHost => NetSync.IsHost;

        private ISession session;
        private NetworkManager nm;
        /// <summary>
        /// Keyed by network client id and filled only through the NetSync.MakeRemoteBrain factory.
        /// OnInput ignores senders that have no brain yet.
        /// </summary>
        private readonly Dictionary<long, RemoteBrain> remoteBrains = new Dictionary<long, RemoteBrain>();
        private readonly KeyboardBrain localBrain = new KeyboardBrain();
        /// <summary>
        /// Becomes true once the named handlers are registered; Update keeps retrying until then.
        /// </summary>
        private bool handlersRegistered;
        /// <summary>
        /// Makes a client send its hello once per connection; JoinRoom and UseHallSession reset it.
        /// </summary>
        private bool helloSent;

        /// <summary>
        /// Countdowns in unscaled seconds, each reloaded to 1/30 s after a send.
        /// </summary>
        private float snapTimer, inputTimer;
        /// <summary>
        /// Latches one-shot presses between input sends so a press made on a frame that does not
        /// send is still delivered. The bits are 1 basic, 2 skill1, 4 skill2, 8 ult, 16 dodge, 32
        /// jump and 64 cast.
        /// </summary>
        private byte pendingButtons;
        /// <summary>
        /// Only travels with bit 64; a later cast in the same window overwrites an earlier one.
        /// </summary>
        private Vector3 pendingCast;

        /// <summary>
        /// Static, so it is shared by all instances and survives object recreation.
        /// </summary>
        private static bool servicesReady;

        /// <summary>
        /// Names must match on both ends. Hello and In go client to host; Roster, Ev and Snap go
        /// host to clients.
        /// </summary>
        private const string MsgHello = "av.hello";
        private const string MsgRoster = "av.roster";
        private const string MsgEv = "av.ev";
        private const string MsgSnap = "av.snap";
        private const string MsgIn = "av.in";

        /// <summary>Sessão criada no Hall (host já existente ou join em andamento) que será embutida na partida.</summary>
        private bool hallSession;
        /// <summary>Disparado quando o host do Hall sai da sala (clientes voltam ao início).</summary>
        public Action onHallLeave;
        /// <summary>Disparado quando o host do Hall volta para o lobby pós-partida (apenas clientes navegam).</summary>
        public Action onHallBack;

        private void Awake()
        {
            I = this;
            // Returns the same RemoteBrain for an id on every call, so the fighter built from it
            // and OnInput feed one shared object.
            NetSync.MakeRemoteBrain = id =>
            {
                if (!remoteBrains.TryGetValue(id, out RemoteBrain brain))
                {
                    brain = new RemoteBrain();
                    remoteBrains[id] = brain;
                }
                return brain;
            };
            // NetReplay calls this on clients when it replays a back-to-lobby event: the match is
            // aborted and the UI is told to return.
            NetReplay.onBackToLobby = () =>
            {
                MatchManager.I?.Abort();
                phase = Phase.Lobby;
                onLeftSession?.Invoke();
            };
        }

        // ---------- Serviços e NetworkManager ----------

        private async Task EnsureServices()
        {
            // Skips work only when the flag, the service state and the sign-in all hold; otherwise
            // it initializes again.
            if (servicesReady && UnityServices.State == ServicesInitializationState.Initialized &&
                AuthenticationService.Instance.IsSignedIn)
                return;

            status = "Conectando aos serviços...";
            var options = new InitializationOptions();
            // A random profile per initialization gives each process its own anonymous identity;
            // the suffix lies in 0..99999998.
            options.SetProfile("p" + UnityEngine.Random.Range(0, 99999999));
            await UnityServices.InitializeAsync(options);
            if (!AuthenticationService.Instance.IsSignedIn)
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            servicesReady = true;
        }

        /// <summary>
        /// Reuses an existing NetworkManager singleton. Otherwise it builds one that survives scene
        /// loads, with scene management and connection approval off.
        /// </summary>
        private void EnsureNetworkManager()
        {
            if (NetworkManager.Singleton != null)
            {
                nm = NetworkManager.Singleton;
                return;
            }
            var go = new GameObject("NetworkManager");
            DontDestroyOnLoad(go);
            var transport = go.AddComponent<UnityTransport>();
            transport.MaxPayloadSize = 256000; // permite replays e snapshots grandes sem fragmentar
            nm = go.AddComponent<NetworkManager>();
            if (nm.NetworkConfig == null) nm.NetworkConfig = new NetworkConfig();
            nm.NetworkConfig.NetworkTransport = transport;
            nm.NetworkConfig.EnableSceneManagement = false;
            nm.NetworkConfig.ConnectionApproval = false;
        }

        // ---------- Criar / entrar ----------

        public async void CreateRoom()
        {
            // The guard blocks double clicks while an attempt is in flight, because Connecting is
            // not Offline. As async void, failures must be caught here and are routed to Fail.
            if (phase != Phase.Offline) return;
            phase = Phase.Connecting;
            try
            {
                await EnsureServices();
                EnsureNetworkManager();

                status = "Criando sala...";
                // Sem código custom: o Lobby + Relay geram o código da sala.
                // Sessão privada = fora do matchmaking público; só entra quem tem o código.
                var opts = new SessionOptions { MaxPlayers = 4, IsPrivate = true }.WithRelayNetwork();
                session = await MultiplayerService.Instance.CreateSessionAsync(opts);

                NetSync.Online = true;
                NetSync.IsHost = true;
                // The host takes id 0, which is what NetworkManager.ServerClientId compares
                // against elsewhere, and starts in team 0.
                NetSync.LocalId = 0;
                roster.Clear();
                roster.Add(LocalInfo(NetSync.LocalId, 0));

                phase = Phase.Lobby;
                status = "Sala criada! Passe o código para seus amigos.";
                // Only connect and disconnect callbacks are attached here; the named message
                // handlers wait for Update.
                Hook();
            }
            catch (Exception e) { Fail("Não foi possível criar a sala", e); }
        }

        public async void JoinRoom(string code)
        {
            if (phase != Phase.Offline) return;
            // Normalizes input, for example " ab12c " to "AB12C". Under four characters is
            // rejected without touching phase.
            code = (code ?? "").Trim().ToUpperInvariant();
            if (code.Length < 4) { status = "Digite o código da sala."; return; }

            phase = Phase.Connecting;
            try
            {
                await EnsureServices();
                EnsureNetworkManager();

                status = "Entrando na sala " + code + "...";
                session = await MultiplayerService.Instance.JoinSessionByCodeAsync(code);

                NetSync.Online = true;
                NetSync.IsHost = false;
                // Makes Update send the profile once NGO reports the client connected.
                helloSent = false;
                phase = Phase.Lobby;
                status = "Conectado! Aguardando o host iniciar.";
                Hook();
            }
            catch (Exception e) { Fail("Não foi possível entrar na sala", e); }
        }

        private void Fail(string what, Exception e)
        {
            Debug.LogException(e);
            string msg = e.Message;
            // Keeps status readable: a 300-character message becomes its first 140 characters plus
            // "...".
            if (msg.Length > 140) msg = msg.Substring(0, 140) + "...";
            status = what + ": " + msg;
            phase = Phase.Offline;
            // Clears the NetSync flags so Update and LateUpdate stop treating the game as online.
            NetSync.Reset();
            session = null;
        }

        public async void Leave()
        {
            // In Hall mode onHallLeave fires before detaching, while roster and phase still hold
            // their values.
            if (hallSession)
            {
                // No Hall a rede é compartilhada com a conversa: só encerra a partida da sessão, nunca desconecta.
                onHallLeave?.Invoke();
                HallDetach();
                return;
            }
            // The session reference is taken and cleared, and all local state is reset
            // synchronously before any await, so the UI sees Offline immediately and a repeated
            // call finds no session.
            var current = session;
            session = null;
            Unhook();
            MatchManager.I?.Abort();
            NetSync.Reset();
            roster.Clear();
            remoteBrains.Clear();
            phase = Phase.Offline;
            status = "";
            try
            {
                // Leave errors are only logged so the local shutdown below still runs.
                if (current != null) await current.LeaveAsync();
            }
            catch (Exception e) { Debug.LogWarning(e.Message); }
            if (nm != null && nm.IsListening) nm.Shutdown();
        }

        // ---------- Handlers de rede ----------

        private void Hook()
        {
            // In Hall mode nm may not have been set yet, so the singleton is used.
            if (nm == null) nm = NetworkManager.Singleton;
            nm.OnClientConnectedCallback += OnClientConnected;
            nm.OnClientDisconnectCallback += OnClientDisconnected;
        }

        private void Unhook()
        {
            if (nm == null) return;
            nm.OnClientConnectedCallback -= OnClientConnected;
            nm.OnClientDisconnectCallback -= OnClientDisconnected;
            // Unregistering happens only if registration happened, and the flag is cleared either
            // way so Update can register again later.
            if (handlersRegistered && nm.CustomMessagingManager != null)
            {
                var cm = nm.CustomMessagingManager;
                cm.UnregisterNamedMessageHandler(MsgHello);
                cm.UnregisterNamedMessageHandler(MsgRoster);
                cm.UnregisterNamedMessageHandler(MsgEv);
                cm.UnregisterNamedMessageHandler(MsgSnap);
                cm.UnregisterNamedMessageHandler(MsgIn);
            }
            handlersRegistered = false;
        }

        private void OnClientConnected(ulong id)
        {
            // The host resends the roster on connect; the newcomer's own entry appears only after
            // its hello arrives.
            if (NetSync.IsHost) SendRoster();
        }

        private void OnClientDisconnected(ulong id)
        {
            if (NetSync.IsHost)
            {
                // The host drops the player, hands their fighter to a bot, forgets their brain and
                // rebroadcasts the reduced roster.
                roster.RemoveAll(p => p.id == (long)id);
                MatchManager.I?.ReplaceWithBot((long)id);
                remoteBrains.Remove((long)id);
                SendRoster();
            }
            else if (id == nm.LocalClientId || id == NetworkManager.ServerClientId)
            {
                // Caiu a conexão com o host: encerra a sessão para nunca ficar preso num lobby morto.
                Leave();
                // Set after Leave because Leave clears status.
                status = "A conexão com o host caiu.";
                onLeftSession?.Invoke();
            }
        }

        private NetPlayerInfo LocalInfo(long id, int team)
        {
            var p = Profile.Current;
            // A favorite weapon id of 8 or more is replaced by 0, the same rule StartOnlineMatch
            // applies to p1Weapon.
            int w = p.favoriteWeapon < 8 ? p.favoriteWeapon : 0;
            return new NetPlayerInfo
            {
                id = id, name = p.playerName, look = p.look.Clone(), weapon = w, team = team,
                aura = p.HasAura(w), golden = p.HasGoldenWeapon(w),
            };
        }

        private void RegisterHandlers()
        {
            var cm = nm.CustomMessagingManager;
            cm.RegisterNamedMessageHandler(MsgHello, OnHello);
            cm.RegisterNamedMessageHandler(MsgRoster, OnRoster);
            cm.RegisterNamedMessageHandler(MsgEv, OnEvents);
            cm.RegisterNamedMessageHandler(MsgSnap, OnSnapshot);
            cm.RegisterNamedMessageHandler(MsgIn, OnInput);
            handlersRegistered = true;
        }

        private void Send(string msg, ulong to, byte[] data, NetworkDelivery delivery)
        {
            // WriteValueSafe on a byte array writes a length prefix followed by the bytes,
            // matching the ReadValueSafe in Read. The writer is sized from the payload and
            // disposed by using.
            using var w = new FastBufferWriter(data.Length + 16, Unity.Collections.Allocator.Temp, data.Length + 64);
            w.WriteValueSafe(data);
            nm.CustomMessagingManager.SendNamedMessage(msg, to, w, delivery);
        }

        /// <summary>Envia para todos os clientes conectados (exceto o próprio host).</summary>
        private void SendToClients(string msg, byte[] data, NetworkDelivery delivery)
        {
            // The host's own id is skipped, so a host alone sends nothing.
            foreach (var c in nm.ConnectedClientsIds)
                if (c != NetworkManager.ServerClientId) Send(msg, c, data, delivery);
        }

        // ---------- Payloads ----------

        private static byte[] Read(FastBufferReader reader)
        {
            reader.ReadValueSafe(out byte[] data);
            return data;
        }

        /// <summary>Serializa num MemoryStream (cabe em qualquer tamanho, ao contrário de FastBufferWriter).</summary>
        private static byte[] Build(Action<BinaryWriter> write)
        {
            // The BinaryWriter is flushed and the array copied before either stream is disposed.
            using var ms = new MemoryStream();
            using (var bw = new BinaryWriter(ms))
            {
                write(bw);
                bw.Flush();
                return ms.ToArray();
            }
        }

        private void SendHello()
        {
            // The field order (name, look as JSON, weapon, aura, golden) must match the reads in
            // OnHello.
            var me = LocalInfo((long)nm.LocalClientId, 0);
            byte[] data = Build(w =>
            {
                w.Write(me.name ?? "Jogador");
                w.Write(JsonUtility.ToJson(me.look));
                w.Write(me.weapon);
                w.Write(me.aura);
                w.Write(me.golden);
            });
            Send(MsgHello, NetworkManager.ServerClientId, data, NetworkDelivery.ReliableSequenced);
        }

        private void OnHello(ulong sender, FastBufferReader reader)
        {
            // Only the host accepts hellos; a repeated hello from the same sender updates that
            // sender's existing entry.
            if (!NetSync.IsHost) return;
            using var r = new BinaryReader(new MemoryStream(Read(reader)));
            var p = roster.Find(x => x.id == (long)sender);
            if (p == null)
            {
                // New players balance teams: with red 2 and blue 1 the newcomer goes to team 1; on
                // a tie they go to team 0.
                int red = roster.FindAll(x => x.team == 0).Count;
                int blue = roster.FindAll(x => x.team == 1).Count;
                p = new NetPlayerInfo { id = (long)sender, team = red > blue ? 1 : 0 };
                roster.Add(p);
                Sfx.Play(Snd.Blink, 0.6f, 1.2f);
            }
            p.name = r.ReadString();
            p.look = JsonUtility.FromJson<CharacterLook>(r.ReadString());
            // The weapon is clamped to 0..41, so a value of 50 is stored as 41.
            p.weapon = Mathf.Clamp(r.ReadInt32(), 0, 41);
            p.aura = r.ReadBoolean();
            p.golden = r.ReadBoolean();
            SendRoster();
        }

        public void SendRoster()
        {
            // Does nothing off host or before the network is listening, which makes calls from
            // SetTeam on clients harmless.
            if (!NetSync.IsHost || nm == null || !nm.IsListening) return;
            byte[] data = Build(w =>
            {
                // The layout is a mode byte, a player count, and per player an int64 id, a name,
                // an int32 weapon and an int32 team, then the map as one signed byte.
                w.Write((byte)onlineMode);
                w.Write(roster.Count);
                foreach (var p in roster) { w.Write(p.id); w.Write(p.name ?? ""); w.Write(p.weapon); w.Write(p.team); }
                w.Write((sbyte)arenaMap);
            });
            SendToClients(MsgRoster, data, NetworkDelivery.ReliableSequenced);
        }

        private void OnRoster(ulong sender, FastBufferReader reader)
        {
            if (NetSync.IsHost) return;
            using var r = new BinaryReader(new MemoryStream(Read(reader)));
            onlineMode = (MatchMode)r.ReadByte();
            int count = r.ReadInt32();
            roster.Clear();
            for (int i = 0; i < count; i++)
                roster.Add(new NetPlayerInfo { id = r.ReadInt64(), name = r.ReadString(), weapon = r.ReadInt32(), team = r.ReadInt32() });
            // The map byte is optional; a payload that ends after the players leaves arenaMap
            // unchanged.
            if (r.BaseStream.Position < r.BaseStream.Length)
                arenaMap = r.ReadSByte();
        }

        /// <summary>Bloco de eventos gerado no host e reproduzido no cliente.</summary>
        private void OnEvents(ulong sender, FastBufferReader reader)
        {
            if (NetSync.IsHost) return;
            byte[] data = Read(reader);
            // The client enters the match on the first event block after which MatchManager is
            // counting down with fighters. Replay errors are logged so this check still runs.
            bool wasInMatch = phase == Phase.InMatch;
            try { NetReplay.Replay(data); }
            catch (Exception e) { Debug.LogException(e); }
            if (!wasInMatch && MatchManager.I != null && MatchManager.I.state == MatchManager.State.Countdown &&
                MatchManager.I.fighters.Count > 0)
            {
                phase = Phase.InMatch;
                onEnterMatch?.Invoke();
            }
        }

        private void OnSnapshot(ulong sender, FastBufferReader reader)
        {
            // Snapshots are ignored on the host and whenever no MatchManager exists; a malformed
            // one is logged and dropped.
            if (NetSync.IsHost || MatchManager.I == null) return;
            byte[] data = Read(reader);
            try { using var r = new BinaryReader(new MemoryStream(data)); MatchManager.I.ApplySnapshot(r); }
            catch (Exception e) { Debug.LogWarning("Snapshot inválido: " + e.Message); }
        }

        private void OnInput(ulong sender, FastBufferReader reader)
        {
            if (!NetSync.IsHost) return;
            if (!remoteBrains.TryGetValue((long)sender, out var brain)) return;
            using var r = new BinaryReader(new MemoryStream(Read(reader)));
            // Move and aim are read as XZ pairs, with Y forced to 0.
            var move = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
            var aim = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
            byte b = r.ReadByte();
            // The cast point is read only when bit 64 is set and at least 12 bytes, three floats,
            // remain. It is delivered before the rest of the command.
            if ((b & 64) != 0 && r.BaseStream.Length - r.BaseStream.Position >= 12)
                brain.ReceiveCast(new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
            brain.Receive(move, aim, b);
        }

        // ---------- Lobby (ações do host) ----------

        public void SetTeam(long id, int team)
        {
            var p = roster.Find(x => x.id == id);
            if (p != null)
            {
                // Any team outside 0..1 is clamped; a roster broadcast follows only if the id
                // exists.
                p.team = Mathf.Clamp(team, 0, 1);
                SendRoster();
            }
        }

        /// <summary>Troca a arma favorita do jogador local; no host, atualiza a lista para os outros verem.</summary>
        public void SetLocalWeapon(int w)
        {
            // Saved to the profile first. The host then edits its own roster entry, while a client
            // resends its hello so the host updates the entry.
            Profile.Current.favoriteWeapon = w;
            Profile.Save();
            if (NetSync.IsHost)
            {
                var p = roster.Find(x => x.id == NetSync.LocalId);
                if (p != null)
                {
                    p.weapon = w;
                    p.aura = Profile.Current.HasAura(w);
                    p.golden = Profile.Current.HasGoldenWeapon(w);
                }
                SendRoster();
            }
            else if (nm != null && nm.IsConnectedClient)
            {
                SendHello();
            }
        }

        public void StartOnlineMatch()
        {
            if (!NetSync.IsHost || MatchManager.I == null) return;
            // The host's name and look are refreshed from the profile before the roster is copied
            // into the match.
            var local = roster.Find(x => x.id == NetSync.LocalId);
            if (local != null) // aplica visual atual do host (caso tenha mudado no lobby)
            {
                var info = LocalInfo(local.id, local.team);
                local.name = info.name; local.look = info.look;
            }

            var mgr = MatchManager.I;
            mgr.onlinePlayers.Clear();
            mgr.onlinePlayers.AddRange(roster);
            // Brains from a previous match are discarded; the factory recreates them as fighters
            // are built.
            remoteBrains.Clear();
            // Set before StartMatch so LateUpdate begins snapshots once fighters exist; clients
            // follow through the event stream.
            phase = Phase.InMatch;
            mgr.StartMatch(new MatchConfig
            {
                mode = onlineMode, botDifficulty = botDifficulty, arenaMap = arenaMap,
                p1Weapon = Profile.Current.favoriteWeapon < 8 ? Profile.Current.favoriteWeapon : 0,
            });
            onEnterMatch?.Invoke(); // host entra direto; clientes entram ao receber o evento de iniciar
        }

        // ---------- Host (modo Hall: rede embutida em outra sessão/sala) ----------

        public bool InHallSession => hallSession;

        /// <summary>Assume uma sessão de rede já criada/conectada no Hall (embutindo a partida na sala).</summary>
        public void UseHallSession(bool host, MatchMode mode, int botDiff)
        {
            // Any earlier Hall attachment is undone first, so handlers and state are not doubled.
            if (hallSession) HallDetach();
            nm = NetworkManager.Singleton;
            session = null;
            hallSession = true;
            // Online2v2 maps to OnlineHost2v2, and every other mode maps to OnlineHost1v1.
            onlineMode = mode == MatchMode.Online2v2 ? MatchMode.OnlineHost2v2 : MatchMode.OnlineHost1v1;
            botDifficulty = Mathf.Clamp(botDiff, 0, 2);
            NetSync.Online = true;
            NetSync.IsHost = host;
            // The host uses 0; a client uses its NGO id, or 0 if no manager exists yet, and Update
            // corrects it once connected.
            NetSync.LocalId = host || nm == null ? 0 : (long)nm.LocalClientId;
            roster.Clear();
            remoteBrains.Clear();
            if (host) roster.Add(LocalInfo(NetSync.LocalId, 0));
            helloSent = false;
            // Forces Update to register the named handlers on this network.
            handlersRegistered = false;
            phase = Phase.Lobby;
            status = "";
            if (nm != null) Hook();
        }

        /// <summary>Desacopla a partida da sessão do Hall sem desligar a rede (a conversa segue vinculada).</summary>
        public void HallDetach()
        {
            // Calling it when not attached does nothing. Unlike Leave, it neither leaves a session
            // nor shuts the network down.
            if (!hallSession) return;
            hallSession = false;
            Unhook();
            MatchManager.I?.Abort();
            NetSync.Reset();
            roster.Clear();
            remoteBrains.Clear();
            phase = Phase.Offline;
            status = "";
        }

        public void HostBackToLobby()
        {
            if (!NetSync.IsHost) return;
            MatchManager.I?.Abort();
            // The event is queued and sent to clients by LateUpdate; clients act on it through
            // NetReplay.onBackToLobby.
            NetSync.Ev(EvOp.BackToLobby);
            phase = Phase.Lobby;
            if (hallSession) onHallBack?.Invoke();
        }

        // ---------- Loop principal ----------

        private void Update()
        {
            if (!NetSync.Online || nm == null) return;

            // Registration waits until the manager listens and exposes CustomMessagingManager,
            // which also covers Hall networks started elsewhere.
            if (!handlersRegistered && nm.IsListening && nm.CustomMessagingManager != null)
                RegisterHandlers();
            if (!handlersRegistered) return;

            if (!NetSync.IsHost)
            {
                // Kept in sync every frame because the client id is only known after connecting.
                if (nm.IsConnectedClient) NetSync.LocalId = (long)nm.LocalClientId;
                if (!helloSent && nm.IsConnectedClient) { helloSent = true; SendHello(); }
                ClientInput();
            }
        }

        private void ClientInput()
        {
            var mgr = MatchManager.I;
            var f = mgr != null ? mgr.LocalFighter : null;
            // Nothing is read or sent while the local fighter is missing or dead, or the client is
            // not connected.
            if (f == null || !f.IsAlive || !nm.IsConnectedClient)
                return;

            var cmd = localBrain.Tick(f);
            if (cmd.skill1) pendingButtons |= 2;
            if (cmd.skill2) pendingButtons |= 4;
            if (cmd.ult) pendingButtons |= 8;
            if (cmd.dodge) pendingButtons |= 16;
            if (cmd.jump) pendingButtons |= 32;
            if (cmd.cast) { pendingCast = cmd.castPoint; pendingButtons |= 64; }

            // At about 30 Hz, a skill1 press on a frame with 0.02 s left sets bit 2 in
            // pendingButtons. The next sending frame includes it, plus bit 1 only if basic is held
            // on that frame.
            inputTimer -= Time.unscaledDeltaTime;
            if (inputTimer > 0) return;
            inputTimer = 1f / 30f;

            byte buttons = pendingButtons;
            if (cmd.basic) buttons |= 1;
            pendingButtons = 0;

            byte[] data = Build(w =>
            {
                w.Write(cmd.move.x); w.Write(cmd.move.z);
                w.Write(cmd.aim.x); w.Write(cmd.aim.z);
                w.Write(buttons);
                // The cast point is appended only when bit 64 is set, which is the condition
                // OnInput checks.
                if ((buttons & 64) != 0) { w.Write(pendingCast.x); w.Write(pendingCast.y); w.Write(pendingCast.z); }
            });
            Send(MsgIn, NetworkManager.ServerClientId, data, NetworkDelivery.ReliableSequenced);
        }

        private void LateUpdate()
        {
            // Off host or before registration, queued events are discarded each frame so the queue
            // cannot grow.
            if (!NetSync.Online || !NetSync.IsHost || nm == null || !handlersRegistered)
            {
                NetSync.ClearEvents();
                return;
            }

            // ConnectedClientsIds includes the host, so a count above 1 means at least one client.
            bool hasClients = nm.ConnectedClientsIds.Count > 1;

            byte[] ev = NetSync.TakeEvents();
            // Events are taken every frame even with no clients, so events produced while the host
            // is alone are never sent.
            if (ev != null && hasClients)
                SendToClients(MsgEv, ev, NetworkDelivery.ReliableFragmentedSequenced);

            var mgr = MatchManager.I;
            // Snapshots start only in a match with fighters, and are sent unreliably since each
            // one supersedes the previous.
            if (!hasClients || mgr == null || phase != Phase.InMatch || mgr.fighters.Count == 0) return;

            snapTimer -= Time.unscaledDeltaTime;
            if (snapTimer > 0) return;
            snapTimer = 1f / 30f;

            byte[] data = Build(mgr.WriteSnapshot);
            SendToClients(MsgSnap, data, NetworkDelivery.UnreliableSequenced);
        }

        private void OnDestroy()
        {
            // Only an online instance leaves; in Hall mode this detaches the match without closing
            // the network.
            if (NetSync.Online) Leave();
        }
    }
}
