/*
 * Saves and loads each world as one binary file, lists and deletes those saves, and sets up co-op
 * play over Unity Multiplayer sessions. A world file has a fixed-size trailer at its end, so
 * ListWorlds can read the version and spawn point without parsing the whole body. NetCreateRoom
 * and NetJoin set netRole, session and the NetworkManager callbacks. NetUpdate then runs once per
 * frame: it registers the named-message handlers when the manager starts listening, sends the
 * client's hello, and drives the host's timers and the state, effect and mob sends. NetShutdown
 * resets all of this shared network state, and netBusy and netLeaving stop the async and leave
 * paths from running twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class BravanixMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Helpers de arquivos
        // ------------------------------------------------------------------
        private static string Safe(string s)
        {
            // Replaces every character the platform forbids in file names with '_'. For example,
            // "a/b" becomes "a_b".
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            // A blank or whitespace-only result becomes "Mundo". Trimming happens only after the
            // replacement, so a trimmed name is never empty.
            return string.IsNullOrWhiteSpace(s) ? "Mundo" : s.Trim();
        }

        // =====================================================================
        //  SALVAR / CARREGAR — um arquivo por mundo
        //  Formato: ARIV2 + metadados + inventário + hotbar + edições + progresso + usos + TRAILER(24 b).
        // =====================================================================
        // Formato do trailer:
        //   [versão]                  int (1 ou 2)
        //   [spawnX][spawnY][spawnZ]  3 floats (12 bytes)
        //   [0][magic]                8 bytes de padding+magic
        private void SaveWorld()
        {
            // Without a loaded world there is nothing to save, and world.WriteEdits would have no
            // target.
            if (world == null) return;
            // Sessão online como convidado: o mundo é do host; só o progresso próprio é salvo.
            if (NetClient) { SaveGuestProgress(); return; }
            try
            {
                // File.Create truncates any existing file, so each save rewrites the whole world
                // file.
                Directory.CreateDirectory(Dir);
                using (FileStream fs = File.Create(FilePath(worldName)))
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    // BinaryWriter writes strings with a length prefix. LoadWorld and ListWorlds
                    // read this header with ReadString, and the ARIV2 tag tells LoadWorld that the
                    // progress and tool-use blocks follow the edits.
                    w.Write("ARIV2");
                    w.Write(worldName); w.Write(seed); w.Write(weaponId);
                    // Outside St.Play, or with no player object, the saved position is
                    // pendingStart rather than a live transform.
                    Vector3 pos = player != null && st == St.Play ? player.transform.position : pendingStart;
                    w.Write(pos.x); w.Write(pos.y); w.Write(pos.z);
                    // When no Background instance exists, the time of day is saved as 0.3.
                    w.Write(Background.I != null ? Background.I.timeOfDay : 0.3f);
                    // The inventory is a count followed by key/value pairs. LoadWorld reads the
                    // key as a byte and the value as an int32, so the types here must stay byte
                    // and int.
                    w.Write(inv.Count); foreach (var kv in inv) { w.Write(kv.Key); w.Write(kv.Value); }
                    // The hotbar length is written first, so a load can consume every stored slot
                    // even when the current hotbar has a different size.
                    w.Write(hotbar.Length); foreach (byte b in hotbar) w.Write(b);
                    // The edit block has no length prefix of its own. ReadEdits must consume
                    // exactly what WriteEdits produced, or everything after it is misread.
                    world.WriteEdits(w);
                    w.Write(ProgressJson());                // upgrades, quests, level, gold…
                    w.Write(toolUses.Count); foreach (var kv in toolUses) { w.Write(kv.Key); w.Write(kv.Value); }
                    // Trailer: versão + spawn + padding + magic.
                    w.Write(genVersion);
                    w.Write(spawn.x); w.Write(spawn.y); w.Write(spawn.z);
                    // The padding int keeps the trailer at 24 bytes. ReadTrailer reads and
                    // discards it.
                    w.Write(0);                  // padding
                    w.Write(TrailerMagic);
                }
            }
            catch (Exception e) { Debug.LogWarning("[Bravanix] salvar: " + e.Message); }
        }

        /// <summary>Carrega o .ariv do mundo atual (metadados, inventário, hotbar, edições e, no ARIV2, progresso e usos);
        /// devolve a posição salva (ou o fallback).</summary>
        private Vector3 LoadWorld(Vector3 fallback)
        {
            try
            {
                using (FileStream fs = File.OpenRead(FilePath(worldName)))
                using (BinaryReader r = new BinaryReader(fs))
                {
                    string magic = r.ReadString();
                    // Any other header leaves the current inventory and state untouched and
                    // returns the caller's fallback position.
                    if (magic != "ARIV1" && magic != "ARIV2") return fallback;
                    // The world name and seed are skipped here because the caller already has
                    // them. They must still be read to advance the stream.
                    r.ReadString(); r.ReadInt32();
                    weaponId = r.ReadInt32();
                    Vector3 pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    float tod = r.ReadSingle(); if (Background.I != null) Background.I.timeOfDay = tod;
                    int n = r.ReadInt32();
                    // Each stored item is assigned by key. Keys that are not in the file keep
                    // whatever value inv already holds.
                    for (int i = 0; i < n; i++) { byte id = r.ReadByte(); inv[id] = r.ReadInt32(); }
                    int hb = r.ReadInt32();
                    for (int i = 0; i < hb; i++)
                    {
                        byte id = r.ReadByte();
                        // Slots beyond the current hotbar size are still read, which keeps the
                        // stream aligned for ReadEdits. Example: 12 stored slots with a 9-slot
                        // hotbar fill 0–8 and discard 9–11.
                        if (i < hotbar.Length) hotbar[i] = id;
                    }
                    world.ReadEdits(r);
                    // ARIV1 files end after the edits (apart from the trailer), so progress and
                    // tool uses are read only for ARIV2. The trailer is never read here.
                    if (magic == "ARIV2")
                    {
                        ProgressFromJson(r.ReadString());
                        int t = r.ReadInt32();
                        for (int i = 0; i < t; i++) { byte id = r.ReadByte(); toolUses[id] = r.ReadInt32(); }
                    }
                    // Any exception, including a missing file, lands in the catch below and yields
                    // the fallback.
                    return pos;
                }
            } catch (Exception e) { Debug.LogWarning("[Bravanix] carregar: " + e.Message); return fallback; }
        }

        /// <summary>Lê o trailer de um .ariv: devolve versão (1 ou 2) e spawn salvo.
        /// Sem trailer válido, a versão fica 1.</summary>
        private static bool ReadTrailer(string path, out int version, out Vector3 spawnAt)
        {
            // The out values are set first, so every early return reports version 1 and spawn
            // zero.
            version = 1; spawnAt = Vector3.zero;
            try
            {
                if (!File.Exists(path)) return false;
                using (FileStream fs = File.OpenRead(path))
                {
                    // Files under 32 bytes are rejected before the 24-byte seek, leaving room for
                    // more than the trailer.
                    if (fs.Length < 32) return false;                   // muito pequeno para ter trailer
                    // Seeking from the end lets the trailer be read without parsing the
                    // variable-length body.
                    fs.Seek(-24, SeekOrigin.End);
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        int v = r.ReadInt32();
                        Vector3 s = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        r.ReadInt32();                                  // padding
                        int magic = r.ReadInt32();
                        // A file without the magic value, such as one written before the trailer
                        // existed, is treated as having no trailer.
                        if (magic != TrailerMagic) return false;
                        // Only versions 1 and 2 are accepted. Any other value means the trailer is
                        // treated as missing, even if the magic matched.
                        if (v < 1 || v > 2) return false;
                        // A NaN spawn coordinate also rejects the trailer, so callers never
                        // receive a NaN position.
                        if (float.IsNaN(s.x) || float.IsNaN(s.y) || float.IsNaN(s.z)) return false;
                        version = v; spawnAt = s;
                        return true;
                    }
                }
            }
            catch { return false; }
        }

        /// <summary>Lista resumida dos mundos salvos, do mais recente pro mais antigo.</summary>
        private List<WorldInfo> ListWorlds()
        {
            var list = new List<WorldInfo>();
            try
            {
                // No save folder yields an empty list rather than an exception.
                if (!Directory.Exists(Dir)) return list;
                foreach (string file in Directory.GetFiles(Dir, "*.ariv"))
                {
                    try
                    {
                        WorldInfo info; int v; Vector3 trash;
                        using (FileStream fs = File.OpenRead(file))
                        using (BinaryReader r = new BinaryReader(fs))
                        {
                            string magic = r.ReadString();
                            // The continue exits through both using blocks, so the stream is still
                            // closed when a file has an unknown header.
                            if (magic != "ARIV1" && magic != "ARIV2") continue;
                            // Only the header is parsed here. The date comes from the file
                            // system's last write time, not from the file's contents.
                            info = new WorldInfo { name = r.ReadString(), seed = r.ReadInt32(), when = File.GetLastWriteTime(file), path = file };
                        }
                        // ReadTrailer opens the file again, after the reader above has been
                        // closed. A file with a bad trailer is listed as version 1.
                        info.version = ReadTrailer(file, out v, out trash) ? v : 1;
                        list.Add(info);
                    }
                    catch { }
                }
            }
            catch { }
            // Sorts by write time in descending order, so the most recently saved world comes
            // first.
            list.Sort((a, b) => b.when.CompareTo(a.when));
            return list;
        }

        /// <summary>Apaga o arquivo do mundo e força recarregar a lista.</summary>
        private void DeleteWorld(WorldInfo w)
        {
            try
            {
                // Entries built without a path fall back to the path derived from the world name.
                string p = string.IsNullOrEmpty(w.path) ? FilePath(w.name) : w.path;
                if (File.Exists(p)) File.Delete(p);
                // The sound plays whether or not a file existed to delete. It is skipped only if
                // an exception is thrown first.
                Sfx.Play(Snd.Shatter, 0.45f, 0.9f, 0f);
            }
            catch (Exception e) { Debug.LogWarning("[Bravanix] apagar mundo: " + e.Message); }
            // Set outside the try block, so the cached list is dropped even when deletion fails.
            worldList = null;
        }

        /// <summary>Sai do modo e abre a personalização do personagem.</summary>
        private void OpenCustomize()
        {
            // The cached world list is cleared before leaving, so it is rebuilt when the mode is
            // entered again.
            worldList = null;
            Leave(false);
            onCustomize?.Invoke();
        }

        // ------------------------------------------------------------------
        // Multiplayer cooperativo — o mundo inteiro e o save são do host
        // ------------------------------------------------------------------
        private bool NetOn => netRole != NetRole.Off;
        private bool NetHost => netRole == NetRole.Host;
        private bool NetClient => netRole == NetRole.Client;

        // ------------------------------------------------------------------
        // Salas — sessões do Unity Multiplayer Services
        // ------------------------------------------------------------------
        /// <summary>Garante que os serviços do RoomService estejam prontos antes de qualquer chamada.</summary>
        private async System.Threading.Tasks.Task NetEnsureServices()
        {
            // Once the services are ready, the status text is not touched and nothing is awaited.
            if (RoomService.Ready) return;
            netStatus = "Conectando aos serviços...";
            await RoomService.EnsureServices();
        }

        /// <summary>Garante o NetworkManager antes de criar ou entrar numa sessão.</summary>
        private void NetEnsureManager()
        {
            // The manager returned by RoomService is stored in nm, which NetHook, NetSend and
            // NetShutdown all use.
            nm = RoomService.EnsureManager();
        }

        private static string RoomClean(string s, int max)
        {
            return RoomService.Clean(s, max);
        }

        /// <summary>Reconhece nomes de sessão no formato de sala do Bravanix.</summary>
        private static RoomInfo ParseRoom(string sessionName)
        {
            // Only names beginning with "ARV1|" are rooms. Any other session gives null, which
            // lets callers ignore it.
            if (string.IsNullOrEmpty(sessionName) || !sessionName.StartsWith("ARV1|")) return null;
            // The fields are split on '|', so any '|' left inside the title, world or host name
            // shifts the fields after it.
            string[] p = sessionName.Split('|');
            // Names with fewer than five fields are rejected. Extra fields are ignored.
            if (p.Length < 5) return null;
            // Example: "ARV1|1|Sala|Ilha|Host" gives locked = true, name "Sala", world "Ilha",
            // host "Host".
            return new RoomInfo { name = p[2], locked = p[1] == "1", world = p[3], host = p[4] };
        }

        // ------------------------------------------------------------------
        // Criar/entrar — a sala é uma Session do Multiplayer; o password é validado na entrada
        // ------------------------------------------------------------------
        /// <summary>Cria uma sala nova (host) com o mundo escolhido, visível na lista de quem navega em salas.</summary>
        private async void NetCreateRoom(WorldInfo w, string title, string pass, int max)
        {
            // Ignores the call while another create or join is in progress, or while a session is
            // already open.
            if (netBusy || NetOn) return;
            // Refused while the separate Arena session is online.
            if (NetSync.Online) { netStatus = "Saia da sala da Arena antes de abrir uma sala do Bravanix."; return; }
            // Set before the first await, so a second click during the await is rejected by the
            // check above. The finally block below always clears it.
            netBusy = true;
            try
            {
                await NetEnsureServices();
                NetEnsureManager();                                 // pronto ANTES dos callbacks da sessão
                netStatus = "Criando sala...";
                // The host name is limited to 20 characters and the title to 24. An empty title
                // defaults to "Mundo de " plus the host name.
                hostName = RoomClean(LoadName(), 20);
                roomTitle = RoomClean(string.IsNullOrWhiteSpace(title) ? "Mundo de " + hostName : title, 24);
                // The player count is clamped to 2–8. For example, 12 becomes 8 and 1 becomes 2.
                roomPass = (pass ?? "").Trim(); roomMax = Mathf.Clamp(max, 2, 8);

                // Nome da sessão: ARV1|senha?|título|mundo|host
                var prop = ("ARV1|" + (roomPass.Length > 0 ? 1 : 0) + "|" + roomTitle + "|" + RoomClean(w.name, 24) + "|" + hostName);
                var options = new SessionOptions { MaxPlayers = roomMax, IsPrivate = false, Name = prop }.WithRelayNetwork();
                IHostSession created = await MultiplayerService.Instance.CreateSessionAsync(options);
                // The player may leave the mode or the room screen while the await runs. In that
                // case the new session is left, the manager is shut down and no world is started.
                if (!running || st != St.Online) { try { await created.LeaveAsync(); } catch { } if (nm != null && nm.IsListening) nm.Shutdown(); return; }
                session = created;
                netRole = NetRole.Host;
                // The host uses 0 as its own net id. This is the id NetSafe compares the sender
                // with, and the id written into its effect packets.
                myNetId = 0;
                mates.Clear();
                NetHook();
                netStatus = "";
                weaponId = pickWeapon;
                // The world is started only after netRole and the hooks are set, so the host's
                // world starts as a networked session.
                StartWorld(w.name, w.seed, true);
                Fx.Banner("SALA ABERTA", "código " + NetCode + "  •  seus amigos entram pela lista ou pelo código",
                    new Color(0.55f, 0.9f, 1f), 4f);
            }
            catch (Exception e) { NetFail("Não foi possível criar a sala", e); }
            finally { netBusy = false; }
        }

        /// <summary>Entra numa sala — pelo id (lista) ou pelo código digitado.</summary>
        private async void NetJoin(string sessionId, string code, string pass, string title)
        {
            if (netBusy || NetOn) return;
            if (NetSync.Online) { netStatus = "Saia da sala da Arena antes de entrar numa sala do Bravanix."; return; }
            // Codes are trimmed and uppercased before use, so casing and spaces in the typed code
            // do not matter.
            code = (code ?? "").Trim().ToUpperInvariant();
            // Needs either a session id from the list or a code of at least 4 characters.
            if (string.IsNullOrEmpty(sessionId) && code.Length < 4) { netStatus = "Digite o código da sala."; return; }
            netBusy = true;
            // St.Joining is set before any await. Both the post-await check and the failure
            // handler rely on it.
            st = St.Joining;
            roomTitle = string.IsNullOrEmpty(title) ? code : title;
            try
            {
                await NetEnsureServices();
                NetEnsureManager();
                netStatus = "Entrando na sala...";
                // A non-empty session id takes priority over the code.
                ISession joined = !string.IsNullOrEmpty(sessionId)
                    ? await MultiplayerService.Instance.JoinSessionByIdAsync(sessionId)
                    : await MultiplayerService.Instance.JoinSessionByCodeAsync(code);
                // If the player has left the joining screen during the await, the session is
                // abandoned and the manager is shut down.
                if (!running || st != St.Joining) { try { await joined.LeaveAsync(); } catch { } if (nm != null && nm.IsListening) nm.Shutdown(); return; }
                session = joined;
                netRole = NetRole.Client;
                helloSent = false;
                helloT = 0f;
                joinPass = (pass ?? "").Trim();
                mates.Clear();
                pendingEdits.Clear();
                // Clears any partial world-transfer buffers from an earlier attempt before parts
                // for this session arrive.
                gBuf = null; gHave = null; gParts = 0; gGot = 0;
                NetHook();
                netStatus = "Conectado! Recebendo o mundo do host...";
            }
            catch (Exception e)
            {
                NetFail("Não foi possível entrar na sala", e);
                // A failed join returns to the room list, but only if no other screen has been
                // entered in the meantime.
                if (st == St.Joining) st = St.Online;
            }
            finally { netBusy = false; }
        }

        /// <summary>Derruba a rede e mostra o motivo no status.</summary>
        private void NetFail(string what, Exception e)
        {
            Debug.LogWarning("[Bravanix] " + what + ": " + e);
            string d = e.Message ?? "";
            // Long error messages are cut to 140 characters plus "..." for the status line. The
            // full exception is still logged above.
            if (d.Length > 140) d = d.Substring(0, 140) + "...";
            // Called without the goodbye message. The status is set afterwards, so it survives the
            // shutdown.
            NetShutdown(false);
            netStatus = what + ": " + d;
        }

        /// <summary>Código que o host compartilha (gerado pelo serviço).</summary>
        private string NetCode => session != null ? (session.Code ?? "") : "";

        private void NetShutdown(bool sayBye)
        {
            // Returns early only when there is neither a role nor a session, so a session left
            // over with role Off is still cleaned up.
            if (netRole == NetRole.Off && session == null) return;
            // Captured before netRole is reset, because both the goodbye and NetLeaveSession need
            // the old role.
            bool host = NetHost;
            // The goodbye is sent only by a host that asked for it, has its handlers registered
            // and still has a listening manager.
            if (host && sayBye && netHandlers && nm != null && nm.IsListening)
            {
                try { NetSendAll(MBye, NetBuild(w => { w.Write("O host fechou a sala."); }), NetworkDelivery.ReliableSequenced); } catch { }
            }
            // Saved in a local and cleared from the field first, so NetCode and later code already
            // see no session while it is being left.
            ISession gone = session;
            session = null;
            NetUnhook();
            netRole = NetRole.Off;
            netDropMsg = null;
            foreach (var m in mates.Values) DropMatePuppet(m);
            mates.Clear();
            netKicks.Clear();
            outEdits.Clear(); pendingEdits.Clear();
            fxOut.SetLength(0);
            gBuf = null; gHave = null;
            NetSync.WorldOn = false;
            NetSync.ClearEvents();
            if (world != null) world.extraCenters.Clear();               // volta a gerar chunks só ao redor do próprio jogador
            try { if (nm != null && nm.IsListening) nm.Shutdown(); }
            catch (Exception e) { Debug.LogWarning("[Bravanix] rede: " + e.Message); }
            // The service-side leave runs last, after the local transport has been shut down.
            if (gone != null) NetLeaveSession(gone, host);
        }

        /// <summary>Deixa (ou encerra) uma sessão — localmente e no serviço.</summary>
        private static void NetLeaveSession(ISession s, bool host)
        {
            RoomService.Leave(s, host, "[Bravanix]");
        }

        /// <summary>Fecha o mundo, encerra a rede e volta para a lista de salas ou para a seleção.</summary>
        private void NetLeaveToMenu(string msg, bool toRooms)
        {
            // netLeaving blocks nested calls. The finally below always clears it.
            if (netLeaving) return;                                      // evita reentrada
            netLeaving = true;
            try
            {
                // The world is torn down before the network, and NetShutdown then sends the host's
                // goodbye if handlers are registered.
                TearDownWorld();
                NetShutdown(sayBye: true);
                st = toRooms ? St.Online : St.Menu;
                netStatus = msg ?? "";
                worldList = null;
                // A banner is shown only when returning to the main menu. When going back to the
                // room list, the message is shown through netStatus instead.
                if (!string.IsNullOrEmpty(msg) && !toRooms) Fx.Banner("BRAVANIX", msg, new Color(1f, 0.62f, 0.5f), 3f);
            }
            finally { netLeaving = false; }
        }

        private void NetHook()
        {
            // Falls back to the singleton when nm has not been set. Without a manager, no
            // callbacks are attached.
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            // Only the connect and disconnect callbacks are attached here. Message handlers are
            // registered later by NetUpdate, once the manager is listening.
            nm.OnClientConnectedCallback += NetOnConnected;
            nm.OnClientDisconnectCallback += NetOnDisconnected;
        }

        private void NetUnhook()
        {
            if (nm == null) return;
            nm.OnClientConnectedCallback -= NetOnConnected;
            nm.OnClientDisconnectCallback -= NetOnDisconnected;
            // Handlers are unregistered only if NetRegister ran. NetMsgs must list the same names
            // that NetRegister registers.
            if (netHandlers && nm.CustomMessagingManager != null)
                foreach (var m in NetMsgs) nm.CustomMessagingManager.UnregisterNamedMessageHandler(m);
            // Cleared so the next session's NetUpdate registers the handlers again.
            netHandlers = false;
        }

        private void NetRegister()
        {
            var cmm = nm.CustomMessagingManager;
            // Every handler is wrapped in NetSafe, which unpacks the byte-array payload and
            // catches exceptions from the handler.
            cmm.RegisterNamedMessageHandler(MHello, (s, r) => NetSafe(OnHello, s, r));
            cmm.RegisterNamedMessageHandler(MWelcome, (s, r) => NetSafe(OnWelcome, s, r));
            cmm.RegisterNamedMessageHandler(MPart, (s, r) => NetSafe(OnPart, s, r));
            cmm.RegisterNamedMessageHandler(MDeny, (s, r) => NetSafe(OnDeny, s, r));
            cmm.RegisterNamedMessageHandler(MRoster, (s, r) => NetSafe(OnRoster, s, r));
            cmm.RegisterNamedMessageHandler(MApp, (s, r) => NetSafe(OnApp, s, r));
            cmm.RegisterNamedMessageHandler(MState, (s, r) => NetSafe(OnState, s, r));
            cmm.RegisterNamedMessageHandler(MStates, (s, r) => NetSafe(OnStates, s, r));
            cmm.RegisterNamedMessageHandler(MEdit, (s, r) => NetSafe(OnEdit, s, r));
            cmm.RegisterNamedMessageHandler(MFx, (s, r) => NetSafe(OnFx, s, r));
            cmm.RegisterNamedMessageHandler(MMobs, (s, r) => NetSafe(OnMobs, s, r));
            cmm.RegisterNamedMessageHandler(MMobGone, (s, r) => NetSafe(OnMobGone, s, r));
            cmm.RegisterNamedMessageHandler(MMobHit, (s, r) => NetSafe(OnMobHit, s, r));
            cmm.RegisterNamedMessageHandler(MMobAtk, (s, r) => NetSafe(OnMobAtk, s, r));
            cmm.RegisterNamedMessageHandler(MTime, (s, r) => NetSafe(OnTime, s, r));
            cmm.RegisterNamedMessageHandler(MBye, (s, r) => NetSafe(OnBye, s, r));
            // NetUpdate checks this flag both to register only once and to send nothing until the
            // handlers exist.
            netHandlers = true;
        }

        /// <summary>Recebe uma mensagem: só com sala aberta; no host, pacotes grandes demais de outros jogadores são descartados.</summary>
        private void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
        {
            // Messages that arrive after shutdown are dropped.
            if (!NetOn) return;
            try
            {
                // Each message carries a single byte array, written by NetSend with
                // WriteValueSafe.
                reader.ReadValueSafe(out byte[] raw);
                if (raw == null) return;
                // The size limit applies only on the host and only to other senders. Clients
                // accept any size from the host.
                if (NetHost && sender != myNetId && raw.Length > MaxNetMsg) return;     // pacote grande demais: descarta antes de ler
                using (BinaryReader r = new BinaryReader(new MemoryStream(raw))) handler(sender, r);
            }
            catch (Exception e) { Debug.LogWarning("[Bravanix] mensagem inválida: " + e.Message); }
        }

        /// <summary>Envio direto (sem checar NetOn), usado também no aviso de fechamento da sala.</summary>
        private void NetSend(string msg, ulong to, byte[] data, NetworkDelivery delivery)
        {
            if (nm == null || !nm.IsListening || nm.CustomMessagingManager == null || data == null) return;
            // The buffer starts at the payload size plus 16 bytes for the array's length prefix,
            // and may grow to the payload size plus 512. The using block disposes the temporary
            // allocation.
            using (var writer = new FastBufferWriter(data.Length + 16, Unity.Collections.Allocator.Temp, data.Length + 512))
            {
                writer.WriteValueSafe(data);
                nm.CustomMessagingManager.SendNamedMessage(msg, to, writer, delivery);
            }
        }

        private void NetSendAll(string msg, byte[] data, NetworkDelivery delivery, ulong except = ulong.MaxValue)
        {
            // Mates that are not ready get nothing. The default except value skips only a mate
            // whose id is ulong.MaxValue.
            foreach (var m in mates.Values)
                if (m.ready && m.id != except) NetSend(msg, m.id, data, delivery);
        }

        private void NetToHost(string msg, byte[] data, NetworkDelivery delivery) { NetSend(msg, NetworkManager.ServerClientId, data, delivery); }

        private static byte[] NetBuild(Action<BinaryWriter> write)
        {
            // The writer is flushed before ToArray so that no buffered bytes are lost.
            using (MemoryStream ms = new MemoryStream()) using (BinaryWriter w = new BinaryWriter(ms)) { write(w); w.Flush(); return ms.ToArray(); }
        }

        private void NetOnConnected(ulong id)
        {
            // Only the host tracks mates. A connection event for the host's own id is ignored.
            if (!NetHost || id == myNetId) return;
            // New mates start not ready, so NetSendAll skips them until something marks them
            // ready. A repeated connect event keeps the existing entry.
            if (!mates.ContainsKey(id)) mates[id] = new NetMate { id = id, joinedAt = Time.unscaledTime };
        }

        private void NetOnDisconnected(ulong id)
        {
            if (!NetOn) return;
            if (NetHost)
            {
                // The host's own disconnect event is ignored here. The host's own shutdown goes
                // through NetShutdown.
                if (id == myNetId) return;
                if (mates.TryGetValue(id, out NetMate m))
                {
                    // The "left the room" text appears only for mates that were ready and only
                    // while the local player exists.
                    if (m.ready && player != null) Fx.Text(m.name + " saiu da sala", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.8f, 0.6f), 0.9f, 2f);
                    DropMatePuppet(m);
                    mates.Remove(id);
                    // The remaining players receive the updated roster immediately.
                    NetSendRoster();                                            // atualiza a lista de jogadores dos outros
                }
            }
            else if (id == NetworkManager.ServerClientId || (nm != null && id == nm.LocalClientId))
            {
                // Only the first drop message is kept. The actual leave runs in the next
                // NetUpdate, not inside this callback.
                if (netDropMsg == null) netDropMsg = "A sala foi fechada ou a conexão com o host caiu.";
            }
        }

        private void NetUpdate()
        {
            if (!NetOn) return;
            // A pending drop is handled before anything else, and this frame sends nothing more.
            if (netDropMsg != null)
            {
                string m = netDropMsg; netDropMsg = null;
                NetLeaveToMenu(m, toRooms: true);                        // caiu com o mundo aberto ou "entrando..." parado: volta para a lista de salas
                return;
            }
            float dt = Time.unscaledDeltaTime;
            // A client still without a world times out 45 seconds after the join, counted in
            // unscaled time.
            if (NetClient && world == null)
            {
                helloT += dt;
                if (helloT > 45f) { NetLeaveToMenu("O host não respondeu.", toRooms: true); return; }
            }
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            // Handlers are registered lazily, once the manager is listening. Until then, the
            // update stops below.
            if (!netHandlers && nm.IsListening && nm.CustomMessagingManager != null) NetRegister();
            if (!netHandlers) return;

            // NetGrabFx collects effects only while a player exists in the Play or Dead state.
            NetSync.WorldOn = player != null && (st == St.Play || st == St.Dead);

            if (NetClient)
            {
                // The hello is sent once, after the client is connected, and the client's id is
                // learned at that moment.
                if (!helloSent && nm.IsConnectedClient) { helloSent = true; myNetId = nm.LocalClientId; NetSendHello(); }
            }
            else
            {
                // Host: envia save em fatias, expulsa quem abusa e mantém o céu sincronizado
                NetHostSendParts();
                NetHostKicks();
                netTimeT -= dt;
                if (netTimeT <= 0f && Background.I != null)
                {
                    // The time of day is broadcast every 5 seconds.
                    netTimeT = 5f;
                    float tod = Background.I.timeOfDay;
                    NetSendAll(MTime, NetBuild(w => w.Write(tod)), NetworkDelivery.ReliableSequenced);
                }
                foreach (NetMate m in mates.Values)                          // cotas de ações do mundo (anti-flood)
                {
                    // The edit allowance refills at NetShareDist per second, up to 240. It is
                    // spent by the message handlers.
                    m.editTokens = Mathf.Min(240f, m.editTokens + dt * NetShareDist);
                    // The hit allowance refills at 30 per second, capped at NetShareDist. For
                    // example, with dt = 0.5, a mate at 0 gains 15, or reaches the cap if that is
                    // lower.
                    m.hitTokens = Mathf.Min(NetShareDist, m.hitTokens + dt * 30f);
                }
            }
            // Everything below needs a loaded world. A joining client stops here until the world
            // arrives.
            if (world == null) return;

            NetFlushEdits();

            netStateT -= dt;
            // The timer is reset to a fixed value, not carried over. For example, at dt = 0.05 it
            // drops from 0.0667 to 0.0167 and then to −0.033, so state is sent every second frame,
            // which is 10 per second instead of 15.
            if (netStateT <= 0f) { netStateT = 0.06666667f; NetSendState(); }

            netFxT -= dt;
            // Effects are flushed about 15 times per second.
            if (netFxT <= 0f) { netFxT = 0.066f; NetSendFx(); }

            if (NetHost)
            {
                netMobT -= dt;                                              // mobs: o HOST manda; os clients só mostram
                // Only the host sends mob updates, 10 times per second. Clients instead run
                // NetClientMobTimeouts.
                if (netMobT <= 0f) { netMobT = 0.1f; NetHostSendMobs(); }
            }
            else NetClientMobTimeouts();

            netAppT -= dt;
            if (netAppT <= 0f) { netAppT = 1f; NetCheckApp(); }

            UpdateMates();
        }

        // --- Efeitos e sons em volta dos OUTROS jogadores ---

        /// <summary>Junta os eventos de efeito que o jogador LOCAL gerou e os guarda para enviar.</summary>
        internal void NetGrabFx()
        {
            if (!NetOn || !NetSync.WorldOn) return;
            byte[] ev = NetSync.TakeEvents();
            if (ev == null || ev.Length == 0) return;
            // If the new events would push the buffer past 48000 bytes, the whole batch is
            // discarded. The events are already taken from NetSync at this point, so they are
            // lost.
            if (fxOut.Length + ev.Length > 48000) return;                    // teto de tráfego: rajada absurda é descartada
            // fxOut collects events until NetSendFx runs, so several frames go out in one packet.
            fxOut.Write(ev, 0, ev.Length);
        }

        /// <summary>Envia, por host e por client, o que foi armazenado no `fxOut`.</summary>
        private void NetSendFx()
        {
            // An empty buffer sends nothing.
            if (fxOut.Length == 0) return;
            byte[] ev = fxOut.ToArray();
            // The buffer is emptied before sending, so events collected from now on go into the
            // next packet.
            fxOut.SetLength(0);
            // The packet is the sender's id, a length and the event bytes. The host sends it to
            // every ready mate, and a client sends it to the host.
            if (NetHost) NetSendAll(MFx, NetBuild(w =>
            {
                w.Write(myNetId);
                w.Write(ev.Length); w.Write(ev);
            }), NetworkDelivery.ReliableFragmentedSequenced);
            else NetToHost(MFx, NetBuild(w =>
            {
                w.Write(myNetId);
                w.Write(ev.Length); w.Write(ev);
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        /// <summary>Reproduz localmente o efeito de outro jogador, conforme a distância até ele; o host repassa aos demais.</summary>
        private void OnFx(ulong sender, BinaryReader r)
        {
            ulong who = r.ReadUInt64();
            int n = r.ReadInt32();
            // Only lengths from 1 to 48000 are accepted, the same limit that NetGrabFx applies
            // when buffering.
            if (n <= 0 || n > 48000) return;
            byte[] data = r.ReadBytes(n);
            if (NetHost)
            {
                // The host accepts effects only from ready mates.
                if (!mates.TryGetValue(sender, out NetMate m) || !m.ready) return;
                who = sender;                                                // crachá falso não faz efeito em nome de outro
                // The host relays to every ready mate except the sender, then also plays the
                // effect itself below.
                NetSendAll(MFx, NetBuild(w =>
                {
                    w.Write(who);
                    w.Write(data.Length); w.Write(data);
                }), NetworkDelivery.ReliableFragmentedSequenced, except: sender);
            }
            // On a client, a relayed effect that carries its own id is skipped.
            if (who == myNetId) return;                                      // o próprio já aplicou na fonte
            if (player == null || !mates.TryGetValue(who, out NetMate mate) || mate.f == null) return;
            float dist = (mate.f.transform.position - player.transform.position).magnitude;
            // Effects from a mate more than 70 units away are not played.
            if (dist > 70f) return;
            // The id is passed as who + 1, so the host's id 0 becomes 1.
            using (NetSync.Local()) WorldMode.ReplayWorldFx((uint)(who + 1ul), data, dist);
        }

        private void NetSendHello()
        {
            // Inside this method, nm is a local holding the player's name, not the NetworkManager
            // field. The weapon id is clamped to 0–41 so it fits in a byte.
            string look = JsonUtility.ToJson(LoadLook()); string nm = LoadName(); int w = Mathf.Clamp(pickWeapon, 0, 41);
            NetToHost(MHello, NetBuild(bw =>
            {
                // The field order is: int 1, name, look JSON, weapon byte, short 1, password.
                // OnHello must read them in this same order.
                bw.Write(1);
                bw.Write(nm ?? "Aventureiro");
                bw.Write(look ?? "");
                // Written as a single byte, which is why the id is clamped above.
                bw.Write((byte)w);
                bw.Write((short)1);
                bw.Write(joinPass ?? "");
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }
    }
}
