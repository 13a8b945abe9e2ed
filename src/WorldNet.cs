/*
 * Runs the client side of a TCP link to an authoritative world server. It connects on a background
 * thread, sends a login packet, and completes login only when the server's reply arrives. Worker
 * threads never touch game state: the connect thread posts actions to the main queue and the peer
 * posts packets to the inbox, and Update drains both on Unity's main thread. Handle dispatches
 * incoming packets by opcode, mirrors other players into the remotes table, and forwards chat,
 * voice, PvP and social messages elsewhere. Character saves are batched through MarkDirty and a
 * 12-second timer before FlushSave uploads them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Unity.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Cliente de um mundo persistente (servidor autoritativo, TCP).</summary>
    public class WorldNet : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recent instance. Static helpers such as Online, MarkDirty and
        /// OnlineNames read through it, so they do nothing while no instance exists.
        /// </summary>
        public static WorldNet I;
        /// <summary>
        /// Set true on the first accepted login and never reset by this class.
        /// </summary>
        public static bool PlayedOnline;
        /// <summary>
        /// Cleared on Disconnect and on a refused login, and forced true whenever the login reply
        /// grants IsAdmin.
        /// </summary>
        public static bool IsGM;          // admin (anúncios do mundo): vem do servidor no login

        /// <summary>
        /// Raised only when a session that had logged in ends with a non-null reason, so Connect's
        /// internal Disconnect(null) stays silent.
        /// </summary>
        public static event Action<string> Disconnected;

        /// <summary>Build final (sem -dev na linha de comando) só joga no Servidor Oficial.</summary>
        public static bool ServerLocked
        {
            // Recomputed on every read. Editor and debug builds are never locked, and neither is a
            // build started with an argument exactly equal to "-dev".
            get
            {
                if (Application.isEditor || Debug.isDebugBuild) return false;
                foreach (string arg in Environment.GetCommandLineArgs())
                    if (arg == "-dev") return false;
                return true;
            }
        }
        /// <summary>
        /// PlayerPrefs key under which the chosen server address is kept.
        /// </summary>
        static string ServerKey => "Obsanix.Server";
        public const string OfficialServer = "203.0.113.10";
        public static string SavedServer
        {
            get
            {
                // Lookup order is: locked builds use the official server, then the stored pref,
                // then servidor.txt, then the official server. For example, an unlocked build with
                // an empty pref and no file returns OfficialServer.
                if (ServerLocked) return OfficialServer;
                string s = PlayerPrefs.GetString(ServerKey, "");
                if (!string.IsNullOrEmpty(s)) return s;
                try
                {
                    // The file sits one folder above Application.dataPath; any read error is
                    // swallowed and falls through to the official server.
                    var f = Path.Combine(Application.dataPath, "..", "servidor.txt");
                    if (File.Exists(f)) return File.ReadAllText(f).Trim();
                }
                catch { }
                return OfficialServer;
            }
            // Null is stored as an empty string, which the getter treats as unset, so assigning
            // null restores the fallback chain.
            set { PlayerPrefs.SetString(ServerKey, value ?? ""); PlayerPrefs.Save(); }
        }
        /// <summary>
        /// During Connecting the peer may already exist but loggedIn is still false, so every Send
        /// method that checks Online drops its packet until the login reply is accepted.
        /// </summary>
        public static bool Online => I != null && I.peer != null && I.peer.Alive && I.loggedIn;

        /// <summary>
        /// Server id of this client, used to skip our own entries in state rounds and app messages.
        /// </summary>
        public uint MyId { get; private set; }
        public string Host { get; private set; } = "";
        /// <summary>
        /// True from Connect until FinishLogin; while set, further Connect calls are ignored.
        /// </summary>
        public bool Connecting { get; private set; }

        /// <summary>
        /// Replaced on each connection and only ever assigned on the main thread; packets carry
        /// their peer so Update can discard ones from a previous connection.
        /// </summary>
        TcpPeer peer;
        bool loggedIn;
        /// <summary>
        /// Called exactly once by FinishLogin, with null on success or an error message.
        /// </summary>
        Action<string> loginDone;
        /// <summary>
        /// saveDirty and saveTimer together implement the delayed save driven by MarkDirty and
        /// checked in Update.
        /// </summary>
        bool saveDirty;
        float saveTimer;
        /// <summary>
        /// Most recent admin notice; if the connection then drops, it becomes the disconnect
        /// reason, and Update clears it on every drop.
        /// </summary>
        string pendingNotice;

        /// <summary>
        /// Local mirror of another player. State blobs come from op 4, and appearance fields are
        /// parsed from the op 6 envelope.
        /// </summary>
        public class Remote
        {
            public uint id;
            public string name = "?";
            /// <summary>
            /// Raw blob from the latest state round. OnlineNames reads a position from three floats
            /// at byte offsets 2, 6 and 10.
            /// </summary>
            public byte[] state;
            public byte[] app;
            /// <summary>
            /// Time.realtimeSinceStartup when the last state blob arrived.
            /// </summary>
            public float stateTime;
            /// <summary>
            /// Set after every op 6 parse; this class never clears it.
            /// </summary>
            public bool appDirty;
            public bool gm;
            public bool admin;
            public CharacterLook look;
            public int weapon;
            public int faction;
            public int level;
            public int arenaLevel = 1;
            public int pet = -1;         // [-1, PetCount)
            public int petAcc;
            public int mount = -1;       // -1 = sem montaria
            public int mountCoat = -1;   // -1 = padrão
            public int mountMane = -1;
            public string guildTag = "";
            public string guildName = "";
            public int guildColA, guildColB, guildEmblem;
            public int guildEmblemVer; // ECE-058: versão do emblema
            public int title = -1;     // -1 = sem título
            public int nameStyle;      // NameStyles; inválido cai em 0 (Normal)
            public int idlePose;       // IdlePoses
            public string status = ""; // ECE-079
            public bool swordOn;
            public int swordModel;
            public int swordColor;
            public int swordGlow;
            public int swordAura;
            public bool mark;             // marca de arena
            /// <summary>
            /// Reset to all -1 on every op 6 message before the optional block is read.
            /// </summary>
            public int[] appear = new int[] { -1, -1, -1, -1 }; // ECE-020: -1 = equipado; cai no equipado se o servidor enviar aparência inválida
            // equipamento visível: Item[4] ou null
            public Item[] gear;
            /// <summary>
            /// Replaced only when the envelope carries its three bytes; otherwise the previous
            /// array, or null, is kept.
            /// </summary>
            public int[] equipped;
            /// <summary>
            /// Removed through WorldMode when the player leaves (op 11) or when ClearRemotes runs.
            /// </summary>
            public Fighter f;        // a encarnação no mundo (avatar ao alcance)
        }
        /// <summary>
        /// Keyed by server id. Entries are created lazily by Get and removed by op 11 or
        /// ClearRemotes.
        /// </summary>
        public readonly Dictionary<uint, Remote> remotes = new Dictionary<uint, Remote>();

        /// <summary>Donos dos locais do mundo aberto. Fonte = mensagem 18 do servidor;
        /// limpa ao desconectar.</summary>
        public readonly Dictionary<int, uint> spotOwners = new Dictionary<int, uint>();
        public int spotRealm = -1;  // realm cujos dados traz o mapa acima

        /// <summary>
        /// Filled by TcpPeer from its own thread. A packet with null data marks a closed
        /// connection.
        /// </summary>
        readonly ConcurrentQueue<NetPacket> inbox = new ConcurrentQueue<NetPacket>();
        /// <summary>
        /// Actions posted by the connect thread; they run at the start of the next Update on the
        /// main thread.
        /// </summary>
        readonly ConcurrentQueue<Action> main = new ConcurrentQueue<Action>();

        public static WorldNet Ensure()
        {
            if (I) return I;
            var go = new GameObject("WorldNet");
            DontDestroyOnLoad(go);
            return go.AddComponent<WorldNet>();
        }
        void Awake()
        {
            // A later instance's Awake overwrites I.
            I = this;
            VoiceChat.Ensure(); // rede da voz
        }

        public static void ParseAddress(string addr, out string host, out int port)
        {
            addr = (addr ?? "").Trim();
            port = 7777;
            host = addr;
            int colon = addr.LastIndexOf(':');
            if (colon > 0 && addr.IndexOf(':') == colon
                && int.TryParse(addr.Substring(colon + 1), out int p)) { host = addr.Substring(0, colon); port = p; }
        }

        /// <summary>
        /// Drops any existing session first via Disconnect(null), then resolves the address and
        /// connects on a background thread so the frame does not block.
        /// </summary>
        public void Connect(string address, string user, string pass, bool register, Action<string> done, string accessKey = "")
        {
            if (Connecting) return;
            Disconnect(null);
            ParseAddress(address, out string host, out int port);
            Host = host;
            Connecting = true;
            loginDone = done;
            new System.Threading.Thread(() =>
            {
                try
                {
                    var tcp = new TcpClient();
                    // Wait returns false if the socket is not up within 7 seconds. A failed task
                    // throws an AggregateException, which the catch below unwraps.
                    if (!tcp.ConnectAsync(host, port).Wait(7000) || !tcp.Connected)
                        throw new Exception("o servidor não respondeu");
                    // The peer is created and the login request (op 1: version string, register
                    // flag, user, password, access key) is sent on the main thread. Login
                    // completes later, when op 2 arrives in Handle.
                    main.Enqueue(() =>
                    {
                        peer = new TcpPeer(tcp, inbox);
                        peer.Send(WorldProto.Build(1, w =>
                        {
                            w.Write("0.9.0-beta");
                            w.Write(register);
                            w.Write(user ?? "");
                            w.Write(pass ?? "");
                            w.Write(accessKey ?? "");
                        }));
                    });
                }
                catch (Exception ex)
                {
                    // Reports the inner exception's message when the task wrapped it, so the user
                    // sees the socket error instead of the wrapper text.
                    string m = ex is AggregateException && ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                    // The message hides host and port when the build is locked to the official
                    // server.
                    main.Enqueue(() => FinishLogin(ServerLocked
                        ? "Não foi possível conectar ao Servidor Oficial (" + m + ")"
                        : "Não foi possível conectar em " + host + ":" + port + " (" + m + ")"));
                }
            }) { IsBackground = true, Name = "QuaroviaConnect" }.Start();
        }

        /// <summary>
        /// The callback is cleared before it is invoked, so a callback that calls Connect again
        /// installs its own. An error also closes and drops the peer.
        /// </summary>
        void FinishLogin(string err)
        {
            Connecting = false;
            var cb = loginDone;
            loginDone = null;
            if (err != null) { peer?.Close(); peer = null; loggedIn = false; }
            cb?.Invoke(err);
        }

        /// <summary>
        /// FlushSave has to run before loggedIn is cleared, because FlushSave and UploadSlot both
        /// return early when not logged in. The event fires last, after all session state is reset.
        /// </summary>
        public void Disconnect(string reason)
        {
            bool was = loggedIn;
            if (was) FlushSave();
            loggedIn = false;
            IsGM = false; IsAdmin = false;
            peer?.Close();
            peer = null;
            ClearRemotes();
            spotOwners.Clear();
            // Stops the background from following server-sent weather.
            if (Background.I) Background.I.serverWeather = false; // ECE-050
            if (was && reason != null) Disconnected?.Invoke(reason);
        }

        /// <summary>
        /// Removes each remote's avatar from the world before emptying the table, so no fighter is
        /// left orphaned.
        /// </summary>
        void ClearRemotes()
        {
            foreach (var r in remotes.Values)
                if (r.f) WorldMode.I?.RemoveRemote(r.f);
            remotes.Clear();
        }

        /// <summary>
        /// Uploads the current slot on quit, whether or not the save is marked dirty.
        /// </summary>
        void OnApplicationQuit()
        {
            if (loggedIn) FlushSave();
        }

        /// <summary>
        /// Queued main-thread actions run first, so a peer created this frame is in place before
        /// its packets are compared against it.
        /// </summary>
        void Update()
        {
            while (main.TryDequeue(out var a)) a();
            // Packets beyond 500 wait for the next frame.
            const int MaxPerFrame = 500; // limite por frame para não travar com rajadas
            for (int i = 0; i < MaxPerFrame && inbox.TryDequeue(out var pkt); i++)
            {
                // Drops packets from a peer that has since been replaced or closed.
                if (pkt.peer != peer) continue; // peer antigo
                // A null payload means the connection closed. During login it fails the login
                // callback; otherwise it ends the session, using a pending admin notice as the
                // reason if one exists.
                if (pkt.data == null)
                {
                    if (Connecting) FinishLogin("A conexão caiu durante o login.");
                    else Disconnect(pendingNotice ?? "A conexão com o servidor caiu.");
                    pendingNotice = null; // ECE-108: consome o aviso de desligamento
                    continue;
                }
                // A malformed message is logged and skipped, and the loop carries on with the next
                // packet.
                try { Handle(pkt.data); } catch (Exception e) { Debug.LogWarning("[Quarovia] mensagem do servidor inválida: " + e.Message); }
            }
            // Unscaled time keeps the save countdown running even when timeScale is zero.
            if (loggedIn && saveDirty)
            {
                saveTimer -= Time.unscaledDeltaTime;
                if (saveTimer <= 0) FlushSave();
            }
        }

        /// <summary>
        /// The reader yields the opcode; opcodes not listed here are ignored.
        /// </summary>
        void Handle(byte[] data)
        {
            using var r = WorldProto.Reader(data, out byte op);
            switch (op)
            {
                case 2: // login ok + mundos salvos (4 slots)
                    {
                        // Every fixed field is read before ok is checked, so a refusal still
                        // consumes a well-formed reply.
                        bool ok = r.ReadBoolean();
                        string err = r.ReadString();
                        uint id = r.ReadUInt32();
                        string an = r.ReadString();
                        string pj = r.ReadString();
                        int n = r.ReadInt32();
                        if (!ok) { IsGM = false; IsAdmin = false; FinishLogin(err); return; } // ECE-091: não preserva flag de admin num login recusado
                        MyId = id;
                        loggedIn = true;
                        PlayedOnline = true;
                        Account.SetOnline(an);
                        var locals = new HashSet<int>();
                        // Entries with a slot of 4 or more, or with empty JSON, are skipped. Each
                        // imported slot is recorded so the upload loop below leaves it alone.
                        for (int i = 0; i < n; i++)
                        {
                            int slot = r.ReadByte();
                            string json = r.ReadString();
                            if (slot >= 4 || string.IsNullOrEmpty(json)) continue;
                            WorldSave.ImportJson(slot, json);
                            locals.Add(slot);
                        }
                        // The trailing fields are read only while bytes remain, so a shorter reply
                        // leaves IsGM and IsAdmin false and both strings empty.
                        IsGM = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
                        AccessKey = r.BaseStream.Position < r.BaseStream.Length ? r.ReadString() : "";
                        AccessKind = r.BaseStream.Position < r.BaseStream.Length ? r.ReadString() : "";
                        IsAdmin = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
                        if (IsAdmin) IsGM = true;
                        // The profile is imported before the uploads below, because UploadSlot
                        // exports the profile alongside each slot.
                        if (!string.IsNullOrEmpty(pj)) Profile.ImportJson(pj);
                        // slot com save local e nada na nuvem → sobe
                        for (int s = 0; s < 4; s++)
                            if (!locals.Contains(s) && WorldSave.Peek(s) != null)
                                UploadSlot(s);
                        // Login succeeds only after all slots are imported and missing ones are
                        // queued for upload.
                        FinishLogin(null);
                        break;
                    }
                case 4: // rodada de estado
                    {
                        // Each entry is an id, a length and the blob. Our own entry is skipped,
                        // and unknown ids create a placeholder remote.
                        int n = r.ReadInt32();
                        for (int i = 0; i < n; i++)
                        {
                            uint id = r.ReadUInt32();
                            int len = r.ReadInt32();
                            var blob = r.ReadBytes(len);
                            if (id == MyId) continue;
                            var rm = Get(id);
                            rm.state = blob;
                            rm.stateTime = Time.realtimeSinceStartup;
                        }
                        break;
                    }
                case 6: // app: equipamento/nome de todos (quando muda)
                    {
                        // The gm and admin flags follow the blob and are optional; admin implies
                        // gm.
                        uint id = r.ReadUInt32();
                        int len = r.ReadInt32();
                        var blob = r.ReadBytes(len);
                        bool gm = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
                        bool ad = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
                        if (id == MyId) break;
                        var rm = Get(id);
                        rm.app = blob;
                        rm.admin = ad; rm.gm = gm || ad;
                        // The blob is parsed as its own stream, and every field after level is
                        // guarded by a remaining-length check. Absent arena level, pet, mount,
                        // guild and equipped fields keep their previous values. Sword, title, name
                        // style, coat, emblem version, pose, status, appearance, mark and gear are
                        // reset instead.
                        using var ar = new BinaryReader(new MemoryStream(blob));
                        rm.name = ar.ReadString();
                        // Unparseable look JSON leaves look null instead of aborting the rest of
                        // the parse.
                        try { rm.look = JsonUtility.FromJson<CharacterLook>(ar.ReadString()); } catch { rm.look = null; }
                        rm.weapon = Mathf.Clamp(ar.ReadByte(), 0, 41);
                        rm.faction = ar.ReadByte();
                        rm.level = ar.ReadInt16();
                        if (ar.BaseStream.Position < ar.BaseStream.Length) rm.arenaLevel = ar.ReadInt16();
                        // The pet block needs 4 bytes: an int16 pet, a byte accessory and a signed
                        // mount byte.
                        if (ar.BaseStream.Position + 4 <= ar.BaseStream.Length)
                        {
                            rm.pet = Mathf.Clamp(ar.ReadInt16(), -1, Companions.PetCount - 1);
                            rm.petAcc = ar.ReadByte();
                            int mt = ar.ReadSByte();     // ECE-096: -1 é "sem montaria"
                            // Any negative mount byte means no mount; other values are clamped to
                            // the last index of Companions.Mounts.
                            rm.mount = mt < 0 ? -1 : Mathf.Clamp(mt, 0, Companions.Mounts.Length - 1);
                        }
                        if (ar.BaseStream.Position < ar.BaseStream.Length)
                        {
                            rm.guildTag = ar.ReadString();
                            rm.guildName = ar.ReadString();
                            rm.guildColA = ar.ReadInt32();
                            rm.guildColB = ar.ReadInt32();
                            rm.guildEmblem = ar.ReadByte();
                        }
                        // The sword block is five bytes; without it the sword is shown off.
                        if (ar.BaseStream.Position + 5 <= ar.BaseStream.Length)
                        {
                            rm.swordOn = ar.ReadByte() != 0;
                            rm.swordModel = Mathf.Clamp(ar.ReadByte(), 0, SwordRig.ModelNames.Length - 1);
                            rm.swordColor = Mathf.Clamp(ar.ReadByte(), 0, SwordRig.ColorNames.Length - 1);
                            rm.swordGlow = Mathf.Clamp(ar.ReadByte(), 0, 3);
                            rm.swordAura = Mathf.Clamp(ar.ReadByte(), 0, 3);
                        }
                        else rm.swordOn = false;
                        // ECE-038 / ECE-086: -1 = sem título; qualquer id fora do catálogo vira -1.
                        rm.title = ar.BaseStream.Position + 2 <= ar.BaseStream.Length ? ar.ReadInt16() : -1;
                        if (!Titles.Valid(rm.title)) rm.title = -1;
                        // A missing byte or an id outside the catalog falls back to style 0.
                        rm.nameStyle = ar.BaseStream.Position + 1 <= ar.BaseStream.Length ? ar.ReadByte() : 0;
                        if (!NameStyles.Valid(rm.nameStyle)) rm.nameStyle = 0;   // fora do catálogo = Normal
                        if (ar.BaseStream.Position + 3 <= ar.BaseStream.Length)
                        {
                            rm.equipped = new int[3];   // ECE-096: array novo a cada mensagem
                            for (int s = 0; s < 3; s++)
                            {
                                int it = ar.ReadByte();
                                rm.equipped[s] = it == 255 ? -1 : Mathf.Clamp(it, 0, 41);
                            }
                        }
                        // Reset before the optional block, so an envelope without it shows the
                        // default coat and mane.
                        rm.mountCoat = rm.mountMane = -1; // ECE-019c: sem bloco de montaria = padrão
                        if (ar.BaseStream.Position + 3 <= ar.BaseStream.Length)
                        {
                            // mNav replaces the mount only when a mount is already set and mNav is
                            // a valid index, so this block never turns "no mount" into a mount.
                            int mNav = ar.ReadSByte();
                            if (rm.mount >= 0 && mNav >= 0 && mNav < Companions.Mounts.Length)
                                rm.mount = mNav;
                            rm.mountCoat = MountCoats.ValidCoat(MountCoats.FromByte(ar.ReadByte()));
                            rm.mountMane = MountCoats.ValidMane(MountCoats.FromByte(ar.ReadByte()));
                        }
                        rm.guildEmblemVer = ar.BaseStream.Position + 4 <= ar.BaseStream.Length ? ar.ReadInt32() : 0;
                        rm.idlePose = ar.BaseStream.Position + 1 <= ar.BaseStream.Length ? IdlePoses.Clamp(ar.ReadByte()) : 0;
                        rm.status = ""; // ECE-079: sem status no envelope = vazio
                        // Line breaks become spaces, and the trimmed text is cut to 40 characters;
                        // a 55-character status keeps its first 40.
                        if (ar.BaseStream.Position < ar.BaseStream.Length)
                        {
                            string s = ar.ReadString() ?? "";
                            s = s.Replace("\n", " ").Replace("\r", " ").Trim();
                            rm.status = s.Length > 40 ? s.Substring(0, 40) : s;
                        }
                        // ECE-020: aparência em 4 slots; sem o bloco fica -1 (equipado).
                        for (int s = 0; s < 4; s++) rm.appear[s] = -1;
                        if (ar.BaseStream.Position + 4 <= ar.BaseStream.Length)
                            for (int s = 0; s < 4; s++)
                            {
                                int st = ar.ReadByte();
                                // A byte outside StyleSets.All becomes -1, so that slot shows the
                                // equipped item instead.
                                rm.appear[s] = st < StyleSets.All.Length ? st : -1; // fora do catálogo = resto do equipado
                            }
                        // True only when the byte is exactly 1.
                        rm.mark = ar.BaseStream.Position + 1 <= ar.BaseStream.Length && ar.ReadByte() == 1;
                        // equipamento no MESMO envelope (op 6). Se não couber inteiro, descarta só o gear.
                        rm.gear = null;
                        // Each of the 4 slots starts with a tag byte, and only tag 1 is followed
                        // by an item; slot s maps to ItemType s+1. A truncated block throws, which
                        // discards the whole gear array but keeps every field parsed before it.
                        try
                        {
                            if (ar.BaseStream.Position + 4 <= ar.BaseStream.Length)
                            {
                                rm.gear = new Item[4];
                                for (int slot = 0; slot < 4; slot++)
                                {
                                    int tag = ar.ReadByte();
                                    if (tag != 1) continue;
                                    var it = new Item { type = (ItemType)(byte)(slot + 1) };
                                    it.visual = ar.ReadInt16();
                                    it.rarity = (Rarity)Mathf.Clamp(ar.ReadByte(), 0, 5);
                                    it.level = ar.ReadByte();
                                    it.look = ar.ReadInt32();
                                    it.set = ar.ReadString();
                                    if (string.IsNullOrEmpty(it.set)) it.set = null;
                                    var cat = EquipVisuals.Catalog(it.type);
                                    // The visual index is clamped into the type's catalog before
                                    // the catalog is indexed for the item name.
                                    it.visual = Mathf.Clamp(it.visual, 0, cat.Length - 1);
                                    it.name = cat[it.visual].name;
                                    rm.gear[slot] = it;
                                }
                            }
                        }
                        catch { rm.gear = null; }
                        // Marks the remote for the visual side to rebuild its appearance.
                        rm.appDirty = true;
                        break;
                    }
                case 11: // jogador saiu
                    {
                        // Unknown ids are ignored; a known remote has its avatar removed before
                        // the entry is dropped.
                        uint goneId = r.ReadUInt32();
                        if (remotes.TryGetValue(goneId, out var gone))
                        {
                            if (gone.f) WorldMode.I?.RemoveRemote(gone.f);
                            remotes.Remove(goneId);
                        }
                        break;
                    }
                case 27: // ECE-102: áudio de outro jogador (ADPCM)
                    {
                        // The payload is sequence, ushort length, ADPCM bytes and an optional
                        // trailing flag, all passed on to VoiceChat.
                        uint vfrom = r.ReadUInt32();
                        ushort vseq = r.ReadUInt16();
                        int vlen = r.ReadUInt16();
                        var vadpcm = r.ReadBytes(vlen);
                        bool vw = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
                        VoiceChat.OnVoice(vfrom, vseq, vadpcm, vw);
                        break;
                    }
                case 17: // chat
                    {
                        // OnRemoteChat is called before the faction byte is read and skips our own
                        // messages, while AddChat below logs everyone's.
                        uint from = r.ReadUInt32();
                        string nm = r.ReadString();
                        string txt = r.ReadString();
                        if (WorldMode.Active && from != MyId) WorldMode.I.OnRemoteChat(from, txt);
                        int fac = r.ReadByte();
                        // Factions 1 to 3 index FactionColors at fac-1; any other value uses the
                        // fixed light blue.
                        Color col = fac >= 1 && fac <= 3 ? WorldGen.FactionColors[fac - 1] : new Color(0.75f, 0.88f, 1f);
                        if (WorldMode.Active) WorldMode.I.AddChat(nm, txt, col);
                        break;
                    }
                case 12: // golpe PvP de outro jogador
                    {
                        // An attacker missing from remotes yields a null fighter, but the hit is
                        // still applied.
                        uint atkId = r.ReadUInt32();
                        float dmg = r.ReadSingle();
                        var kb = new Vector3(r.ReadSingle(), 0, r.ReadSingle());
                        float launch = r.ReadSingle();
                        float stun = r.ReadSingle();
                        bool heavy = r.ReadBoolean();
                        bool ult = r.ReadBoolean();
                        Color c = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        remotes.TryGetValue(atkId, out var ag);
                        WorldMode.I?.ReceivePvpHit(ag != null ? ag.f : null, dmg, kb, launch, stun, heavy, ult, c);
                        break;
                    }
                case 21: // mensagem social
                    {
                        // Sender id, then a length-prefixed blob, handed on with the flag false.
                        uint sfrom = r.ReadUInt32();
                        int len = r.ReadInt32();
                        var blob = r.ReadBytes(len);
                        WorldMode.I?.OnSocial(sfrom, blob, false);
                        break;
                    }
                case 23: // mensagem social (variante com flag)
                    {
                        // Same layout as op 21, handed on with the flag true.
                        uint sfrom = r.ReadUInt32();
                        int len = r.ReadInt32();
                        var blob = r.ReadBytes(len);
                        WorldMode.I?.OnSocial(sfrom, blob, true);
                        break;
                    }
                case 15: // parâmetros do mundo vindos do servidor
                    // Three floats are read and passed in order to Background.
                    Background.I?.ApplyServerWorld(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    break;
                case 18: // donos dos locais do mundo aberto
                    {
                        // Each message replaces the whole map. Duplicate spot ids keep the last
                        // owner listed.
                        int realm = r.ReadByte();
                        int n = r.ReadInt32();
                        spotOwners.Clear();
                        spotRealm = realm;
                        for (int i = 0; i < n; i++)
                        {
                            int sp = r.ReadInt32();
                            spotOwners[sp] = r.ReadUInt32();
                        }
                        break;
                    }
                // The subtype byte is read here, and the reader itself is passed on, so the
                // handler must consume the rest before the reader is disposed.
                case 25: WorldMode.I?.OnServerSocial(r.ReadByte(), r); break;
                case 13: WorldMode.I?.PvpKillCredit(r.ReadString()); break;
                case 14: // aviso do admin
                    {
                        string nm = r.ReadString();
                        // Kept so that a connection drop right after this notice reports it as the
                        // reason.
                        pendingNotice = nm;
                        if (WorldMode.Active) WorldMode.I.AddChat("Servidor", nm, new Color(1f, 0.6f, 0.5f));
                        break;
                    }
            }
        }

        /// <summary>
        /// New entries keep the placeholder name "?", which OnlineNames skips until an op 6 message
        /// names them.
        /// </summary>
        Remote Get(uint id)
        {
            if (!remotes.TryGetValue(id, out var r)) { r = new Remote { id = id }; remotes[id] = r; }
            return r;
        }

        // ---- envio ----
        public void SendState(byte[] blob)
        {
            if (!Online) return;
            // Op 3 with a length-prefixed blob; the mirror of the op 4 entries other clients
            // receive.
            peer.Send(WorldProto.Build(3, w => { w.Write(blob.Length); w.Write(blob); }));
        }
        public void SendApp(byte[] blob)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(5, w => { w.Write(blob.Length); w.Write(blob); }));
        }
        /// <summary>ECE-102: um pacote de áudio comprimido; no máximo 8 alvos (nulo = nenhum).</summary>
        public void SendVoice(ushort seq, byte[] adpcm, List<uint> targets)
        {
            // Packets over 4000 bytes are dropped, which keeps the length within a ushort. At most
            // 8 targets are written, and extras are silently cut.
            if (!Online || adpcm == null || adpcm.Length > 4000) return;
            peer.Send(WorldProto.Build(26, w =>
            {
                w.Write(seq);
                w.Write((ushort)adpcm.Length);
                w.Write(adpcm);
                int n = targets != null ? Mathf.Min(targets.Count, 8) : 0;
                w.Write((byte)n);
                for (int i = 0; i < n; i++) w.Write(targets[i]);
            }));
        }

        public void SendChat(string text, int faction)
        {
            if (!Online) return;
            // Faction is clamped to 0..3 and sent as a byte.
            peer.Send(WorldProto.Build(7, w => { w.Write(text ?? ""); w.Write((byte)Mathf.Clamp(faction, 0, 3)); }));
        }
        public void SendHit(uint target, float dmg, Vector3 kb, float launch, float stun, bool heavy, bool ult, Color c)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(9, w =>
            {
                // Only knockback x and z are sent; the receiving op 12 rebuilds the vector with y
                // set to 0.
                w.Write(target); w.Write(dmg); w.Write(kb.x); w.Write(kb.z);
                w.Write(launch); w.Write(stun); w.Write(heavy); w.Write(ult);
                w.Write(c.r); w.Write(c.g); w.Write(c.b);
            }));
        }

        public void SendSocial(byte sub, Action<BinaryWriter> write = null)
        {
            if (!Online) return;
            // Op 24 carries a subtype byte followed by whatever the optional writer appends.
            peer.Send(WorldProto.Build(24, w => { w.Write(sub); write?.Invoke(w); }));
        }

        /// <summary>Pedido/recado/aceite/recusa: o servidor entrega a este nome.</summary>
        public void SendToName(string name, byte[] payload)
        {
            // Subtype 2 writes the target name, then a length-prefixed payload. The Online check
            // happens inside SendSocial.
            SendSocial(2, w => { w.Write(name ?? ""); w.Write(payload.Length); w.Write(payload); });
        }

        /// <summary>Envia um pacote a um jogador específico (op 20).</summary>
        public void SendRelay(uint target, byte[] payload)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(20, w => { w.Write(target); w.Write(payload.Length); w.Write(payload); }));
        }

        /// <summary>Envia um pacote a todos (op 22).</summary>
        public void SendBroadcast(byte[] payload)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(22, w => { w.Write(payload.Length); w.Write(payload); }));
        }

        /// <summary>Reivindica locais de um realm (op 16).</summary>
        public void SendClaims(int realm, List<int> spots)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(16, w =>
            {
                // Realm is narrowed to a byte, so a realm of 300 would be sent as 44. The spot
                // list is count-prefixed.
                w.Write((byte)realm); w.Write(spots.Count);
                foreach (var sp in spots) w.Write(sp);
            }));
        }

        /// <summary>Avisa quem abateu este jogador (op 10).</summary>
        public void SendKilled(uint killer)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(10, w => w.Write(killer)));
        }

        /// <summary>Algo do personagem mudou (XP, amigo, gema...): regrava no servidor, com calma.</summary>
        public static void MarkDirty()
        {
            // The timer is set only on the first mark, so later marks never postpone the save:
            // marks at 0 s and 10 s still save at 12 s.
            if (I == null || !I.loggedIn) return;
            if (!I.saveDirty) I.saveTimer = 12f;
            I.saveDirty = true;
        }
        public void FlushSave()
        {
            // The dirty flag is cleared even when nothing can be sent, so a dropped connection
            // does not retry this save.
            saveDirty = false;
            saveTimer = 12f;
            if (peer == null || !peer.Alive || !loggedIn) return;
            // Only the currently active slot is uploaded.
            UploadSlot(WorldSave.Slot);
        }
        void UploadSlot(int slot)
        {
            if (peer == null || !peer.Alive || !loggedIn) return;
            // Every upload carries the profile JSON along with the slot's world, so profile
            // changes ride on any slot upload.
            string world = WorldSave.ExportSlot(slot);
            string prof = Profile.ExportJson();
            peer.Send(WorldProto.Build(8, w =>
            {
                // Op 8 layout is slot byte, world JSON, profile JSON; a null export is written as
                // an empty string.
                w.Write((byte)slot); w.Write(world ?? ""); w.Write(prof ?? "");
            }));
        }
        public void SendDelete(int slot)
        {
            if (!Online) return;
            // Op 19 with the slot as a single byte.
            peer.Send(WorldProto.Build(19, w => w.Write((byte)slot)));
        }

        /// <summary>Subtipos sociais da construção, como o servidor os manda (WorldProto.SoBuild*).</summary>
        public enum S : byte
        {
            /// <summary>
            /// Each value is taken from a WorldProto constant, so the byte sent by the server maps
            /// directly onto these names.
            /// </summary>
            BuildState = WorldProto.SoBuildData, BuildLeave = WorldProto.SoBuildUnsub, BuildOps = WorldProto.SoBuildOps,
            BuildErr = WorldProto.SoBuildReject, RemotePressed = WorldProto.SoIslandPeekData,
        }

        /// <summary>Corpo de uma ação da Ilha do Lar (ação, objeto, argumento, faixa e reino), sem o tipo
        /// da mensagem: quem manda decide por onde vai.</summary>
        public static byte[] BuildHomeAction(HomeAction action, int id, int arg, float z, int realm)
        {
            // Layout is byte action, int id, int arg, float z, int realm, 17 bytes in all. Flush
            // runs before ToArray so nothing is left in the writer.
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write((byte)action); w.Write(id); w.Write(arg); w.Write(z); w.Write(realm);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>Jogadores online que este cliente conhece, eu incluído.</summary>
        public static int OnlineCount(Vector3 near) => Online ? OnlineNames(near).Count + 1 : 0;

        /// <summary>Nomes dos outros jogadores online, dos mais perto de near aos mais longe.</summary>
        public static List<string> OnlineNames(Vector3 near)
        {
            // Returns an empty list while offline. Each name is paired with its squared distance
            // from near.
            var list = new List<KeyValuePair<float, string>>();
            if (Online)
                foreach (var rm in I.remotes.Values)
                {
                    if (string.IsNullOrEmpty(rm.name) || rm.name == "?") continue;
                    float d = float.MaxValue;
                    // A blob shorter than 14 bytes cannot hold the position, so that player gets
                    // float.MaxValue and sorts last.
                    if (rm.state != null && rm.state.Length >= 14)
                        d = (new Vector3(BitConverter.ToSingle(rm.state, 2), BitConverter.ToSingle(rm.state, 6), BitConverter.ToSingle(rm.state, 10)) - near).sqrMagnitude;
                    list.Add(new KeyValuePair<float, string>(d, rm.name));
                }
            // Squared distance sorts in the same order as distance, so no square root is needed.
            list.Sort((a, b) => a.Key.CompareTo(b.Key));
            var names = new List<string>(list.Count);
            foreach (var kv in list) names.Add(kv.Value);
            return names;
        }

        /// <summary>
        /// Cleared on Disconnect and on a refused login; when true, the login handler also sets
        /// IsGM.
        /// </summary>
        public static bool IsAdmin; // vem do servidor no login
        /// <summary>
        /// Empty unless the login reply carries it.
        /// </summary>
        public static string AccessKind = ""; // ECE-059: vem do servidor no login
        /// <summary>
        /// Empty unless the login reply carries it.
        /// </summary>
        public static string AccessKey = ""; // ECE-056: vem do servidor no login
    }
}
