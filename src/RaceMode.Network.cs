/*
 * Carries the multiplayer race over Netcode named messages. Each handler is wrapped by NetSafe,
 * which filters by role and sender and gives the handler a BinaryReader over the payload.
 * NetUpdate runs once per frame and drives the timed work: it handles a pending drop once, sends
 * the client's hello and pings, runs the host's kicks and auto start, and sends position state.
 * The host's mates dictionary decides who is in the room, and NetSendLobby rebroadcasts it on
 * every change; clients rebuild their own mates from each lobby message. The race start carries a
 * start time on the host clock, which clients translate through a clockOffset refined by ping and
 * pong.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    // Transporte da corrida MP sobre o RoomService.
    // Handshake leve: o cliente manda Hello; o host responde Deny, ou inclui o
    // cliente no lobby. Lobby e largada vão ao grupo; posição vai sem garantia de
    // entrega, e o cliente acerta o relógio com o host por ping.
    public partial class RaceMode
    {
        // ---------------- registro ----------------
        private void NetRegister()
        {
            // H registers a handler under the RoomService prefix and wraps it in NetSafe, so every
            // handler gets the same filtering and exception logging.
            CustomMessagingManager cmm = nm.CustomMessagingManager;
            void H(string cmd, Action<ulong, BinaryReader> a)
                => cmm.RegisterNamedMessageHandler(RoomService.Prefix + cmd,
                    (sender, rd) => NetSafe(a, sender, rd));
            H(MHello, OnHello);
            H(MDeny, OnDeny);
            H(MLobby, OnLobby);
            H(MPick, OnPick);
            H(MStart, OnStart);
            H(MPing, OnPing);
            H(MPong, OnPong);
            H(MState, OnState);
            H(MStates, OnStates);
            H(MBoxReq, OnBoxReq);
            H(MBox, OnBox);
            H(MUse, OnUse);
            H(MTrap, OnTrap);
            H(MTrapGone, OnTrapGone);
            H(MTrapHit, OnTrapHit);
            H(MOrb, OnOrb);
            H(MOrbGone, OnOrbGone);
            H(MHit, OnHit);
            H(MFin, OnFin);
            H(MFins, OnFins);
            H(MRes, OnRes);
            H(MToLobby, OnToLobby);
            H(MBye, OnBye);
            H(MChat, OnChat);
            H(MGone, OnGone);
            // Setting this flag stops NetUpdate from calling NetRegister again on later frames.
            netHandlers = true;
        }

        /// <summary>
        /// Every message is dropped while the network is off or the mode is not running, before any
        /// bytes are read.
        /// </summary>
        private void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, Unity.Netcode.FastBufferReader reader)
        {
            if (!NetOn || !running) return;
            try
            {
                // A null result from RoomService.Read means the message is ignored.
                byte[] data = RoomService.Read(reader);
                if (data == null) return;
                // Mensagem de cliente maior que MaxNetMsg é descartada.
                if (NetHost && sender != myNetId)
                {
                    if (data.Length > MaxNetMsg) return;
                }
                // A client acts only on messages whose sender is the server id, so every message a
                // client handles comes from the host.
                if (NetClient && sender != NetworkManager.ServerClientId) return;
                // A read past the end of the payload throws and is logged by the catch below. Any
                // fields the handler assigned before that read keep their new values.
                using (BinaryReader br = new BinaryReader(new MemoryStream(data)))
                    handler(sender, br);
            }
            catch (Exception e) { Debug.LogWarning("[Corrida] mensagem inválida: " + e.Message); }
        }

        /// <summary>
        /// The default delivery is reliable, fragmented and sequenced; only position state passes
        /// Unreliable.
        /// </summary>
        private void NetSend(string msg, ulong to, byte[] data, Unity.Netcode.NetworkDelivery delivery = Unity.Netcode.NetworkDelivery.ReliableFragmentedSequenced)
        {
            RoomService.Send(nm, msg, to, data, delivery);
        }

        /// <summary>
        /// Only joined mates receive the message. On the host, mates never holds the host's own id,
        /// so the host never sends to itself. The default except of ulong.MaxValue leaves no one
        /// out.
        /// </summary>
        private void NetSendAll(string msg, byte[] data, Unity.Netcode.NetworkDelivery delivery = Unity.Netcode.NetworkDelivery.ReliableFragmentedSequenced, ulong except = ulong.MaxValue)
        {
            foreach (Mate m in mates.Values)
                if (m.joined && m.id != except) NetSend(msg, m.id, data, delivery);
        }

        /// <summary>
        /// The recipient is NetworkManager.ServerClientId, the id used for the host throughout this
        /// code.
        /// </summary>
        private void NetToHost(string msg, byte[] data, Unity.Netcode.NetworkDelivery delivery = Unity.Netcode.NetworkDelivery.ReliableFragmentedSequenced)
        {
            NetSend(msg, NetworkManager.ServerClientId, data, delivery);
        }

        // ---------------- conexões ----------------
        private void NetOnConnected(ulong id)
        {
            // The host records every new connection as an unjoined mate stamped with joinedAt.
            // NetHostKicks drops that mate if no Hello arrives within 20 s.
            if (!NetHost || id == myNetId) return;
            if (!mates.ContainsKey(id))
                mates[id] = new Mate { id = id, joinedAt = Time.unscaledTime };
        }

        private void NetOnDisconnected(ulong id)
        {
            if (!NetOn) return;
            if (NetHost)
            {
                if (id == myNetId) return;
                // Jogador que caiu sai do roster do hall.
                if (hallMode)
                    hallRoster.RemoveAll(p => p != null && !p.bot && p.clientId == id);
                // Mates that never sent Hello are removed silently; only joined mates get a chat
                // line.
                if (mates.TryGetValue(id, out Mate m))
                {
                    if (m.joined) AddChat("", m.name + " saiu da sala");
                    // Quem sai no meio da corrida perde o corredor; os demais são avisados.
                    if (m.seat >= 0 && (st == St.Race || st == St.Results))
                    {
                        int seat = m.seat;
                        RemoveRunnerSeat(seat);
                        mates.Remove(id);
                        // The seat is sent as a single byte, so seat numbers must stay within 0 to
                        // 255.
                        NetSendAll(MGone, RoomService.Build(w => { w.Write((byte)seat); }));
                    }
                    else
                    {
                        mates.Remove(id);
                    }
                    // The lobby is rebroadcast because OnLobby on each client removes any mate
                    // missing from the list.
                    NetSendLobby();
                    if (NetHost && st == St.Lobby) UpdateRoomName();
                }
                return;
            }
            // Cliente: queda do host (ou a própria) vira aviso tratado no NetUpdate.
            if (id == NetworkManager.ServerClientId || (nm != null && id == nm.LocalClientId))
            {
                // Only the first drop reason is kept, so a reason already set by OnDeny is not
                // overwritten.
                if (netDropMsg == null) netDropMsg = "O host saiu da sala.";
            }
        }

        /// <summary>
        /// The local runner is never removed here, even when its seat is given.
        /// </summary>
        private void RemoveRunnerSeat(int seat)
        {
            Runner r = BySeat(seat);
            if (r == null || r == me) return;
            r.Destroy();
            runners.Remove(r);
        }

        // ---------------- frame ----------------
        private void NetUpdate()
        {
            // Room updates run even when the network is off.
            RoomsUpdate();
            if (!NetOn) return;
            if (hallEndPending) { hallEndPending = false; HallFinish(true); return; }
            // Aviso de queda é tratado uma única vez.
            if (netDropMsg != null)
            {
                // The message is cleared before acting on it, so the drop is handled on exactly
                // one frame.
                string msg = netDropMsg;
                netDropMsg = null;
                if (hallMode)
                {
                    Debug.Log("[Corrida] " + msg);
                    HallFinish(false);
                    return;
                }
                // A drop counts as a lobby drop when migration was flagged or when the lobby was
                // showing with no race under way. The flag is reset so it does not carry into the
                // next drop.
                bool inLobby = netDropMigrate || (st == St.Lobby && !inRace);
                netDropMigrate = false;
                if (quickMode && st == St.Joining)
                {
                    // Sala combinada caiu: descarta a rede e volta a procurar.
                    NetShutdown(false, false);
                    // The state is set back to Joining after NetShutdown so the quick search
                    // continues about 1 s later.
                    st = St.Joining;
                    netStatus = "Procurando outra sala...";
                    quickNextT = Time.unscaledTime + 1f;
                    return;
                }
                if (migrating && st == St.Joining)
                {
                    // Migração falhou: tenta de novo em 3 s.
                    NetShutdown(false, false);
                    st = St.Joining;
                    migrateNextT = Time.unscaledTime + 3f;
                    return;
                }
                // A lost host while everyone is still in the lobby starts a migration instead of
                // leaving the room.
                if (inLobby && st == St.Lobby)
                {
                    BeginMigration();
                    return;
                }
                // Every other case returns to the room list and shows the drop reason.
                NetLeaveToRooms(msg);
                return;
            }
            float dt = Time.unscaledDeltaTime;
            if (NetClient && st == St.Joining)
            {
                // helloT grows only while joining. After 40 s without a lobby or deny reply, the
                // client gives up.
                helloT += dt;
                if (helloT > 40f) // conectou mas nunca recebeu resposta do host
                {
                    NetLeaveToRooms("O host não respondeu."); return;
                }
            }
            // The NetworkManager is fetched lazily and checked again, since it may not exist yet.
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            // Handlers are registered only once the manager is listening and has a messaging
            // manager.
            if (!netHandlers && nm.IsListening && nm.CustomMessagingManager != null)
                NetRegister();
            if (!netHandlers) return;
            if (NetClient)
            {
                // Hello is sent once, when the connection is confirmed. myNetId is taken at the
                // same moment, and OnLobby uses it to recognise its own entry.
                if (!helloSent && nm.IsConnectedClient)
                {
                    helloSent = true;
                    myNetId = nm.LocalClientId;
                    NetSendHello();
                }
                netPingT -= dt;
                if (helloSent && netPingT <= 0f)
                {
                    // Pings go out every GoodLate seconds until the first valid pong sets
                    // clockSynced, then every 2 s.
                    netPingT = clockSynced ? 2f : GoodLate;
                    // The client sends its own realtime clock, which the host echoes back in
                    // MPong.
                    double now = Time.realtimeSinceStartupAsDouble;
                    NetToHost(MPing, RoomService.Build(w => w.Write(now)));
                }
            }
            else if (hallMode)
            {
                // In hall mode the host has no lobby; it only checks whether the hall group can
                // start.
                if (st == St.Joining) HallHostMaybeStart();
            }
            else
            {
                // NetHostKicks runs every frame, both for hello timeouts and for disconnects
                // scheduled by NetDeny.
                NetHostKicks();
                // Auto-largada no horário marcado.
                if (st == St.Lobby && autoStartAt > 0f && Time.unscaledTime >= autoStartAt)
                    HostStartRace(true);
            }

            // Estado de posição a cada NetRate.
            if (st != St.Race && st != St.Results) return;
            // The timer is reset to NetRate rather than added to, so a long frame still sends at
            // most one state message.
            netStateT -= dt;
            if (netStateT <= 0f)
            {
                netStateT = NetRate;
                // The host sends every runner's state, while a client sends only its own runner.
                if (NetHost) HostSendStates();
                else if (me != null) ClientSendState();
            }

            // Host: tempo dos resultados esgotado - volta o grupo para a sala.
            if (NetHost && st == St.Results && Time.unscaledTime - resultsAt > ResultsWait)
                HostBackToLobby();
        }

        // ---------------- handshake ----------------
        private void NetSendHello()
        {
            // The fields are written in the order OnHello reads them: version 1, name, character
            // byte, password.
            string n = BravanixMode.LoadName();
            // The character is clamped to a valid index before the byte cast.
            int ch = Mathf.Clamp(selChar, 0, CharCount - 1);
            NetToHost(MHello, RoomService.Build(w => { w.Write(1); w.Write(n ?? "Corredor"); w.Write((byte)ch); w.Write(joinPass ?? ""); }));
        }

        /// <summary>
        /// Counts joined mates only. The host is not in mates, so callers add 1 for it.
        /// </summary>
        private int JoinedCount()
        {
            int n = 0;
            foreach (Mate m in mates.Values) if (m.joined) n++;
            return n;
        }

        private void OnHello(ulong sender, BinaryReader r)
        {
            if (!NetHost || sender == myNetId) return;
            // The version is read first, so hall mode can act on it without reading the lobby
            // fields.
            int v = r.ReadInt32();
            if (hallMode)
            {
                // Grupo já combinado pelo jogo: não entra no lobby nem pede senha.
                if (v == 1) hallHello.Add(sender);
                else Debug.LogWarning("[Corrida] versão diferente: " + sender);
                return;
            }
            // The name is cleaned to at most 20 characters, and an empty result becomes "Corredor"
            // below.
            string name = RoomService.Clean(r.ReadString(), 20);
            int ch = r.ReadByte();
            string pass = r.ReadString();
            // The checks run in order: version, password, race already started, repeated hello,
            // then room full. Each refusal goes through NetDeny.
            if (v != 1) { NetDeny(sender, "Versão diferente do jogo: atualize para entrar nesta sala."); return; }
            // An empty roomPass means the room has no password and any password is accepted.
            if (roomPass.Length > 0 && pass != roomPass) { NetDeny(sender, "Senha errada."); return; }
            if (inRace) { NetDeny(sender, "A corrida já começou. Escolha outra sala."); return; }
            if (!mates.TryGetValue(sender, out Mate m))
                mates[sender] = m = new Mate { id = sender, joinedAt = Time.unscaledTime };
            // A repeated Hello from a joined mate is ignored without any reply.
            if (m.joined) return; // olá repetido
            // With roomMax 4, two joined mates give 2+1=3, so a third is admitted. With three
            // joined, 3+1=4 triggers the refusal, capping the room at host plus three.
            if (JoinedCount() + 1 >= roomMax) { NetDeny(sender, "A sala está cheia."); return; }
            m.name = string.IsNullOrEmpty(name) ? "Corredor" : name;
            m.ch = Mathf.Clamp(ch, 0, CharCount - 1);
            m.ready = false;
            m.joined = true;
            // joinSeq only grows, so order fixes both the lobby listing and the grid seats in join
            // order.
            m.order = ++joinSeq;
            AddChat("", m.name + " entrou na sala");
            NetSendLobby();
            UpdateRoomName();
            Sfx.Play(Snd.Blink, 0.6f, 1.2f, 0f);
            // Sala rápida cheia: largada em até 5 s.
            if (roomQuick && JoinedCount() + 1 >= roomMax)
                autoStartAt = Mathf.Min(autoStartAt < 0 ? float.MaxValue : autoStartAt, Time.unscaledTime + 5f);
        }

        /// <summary>
        /// The reason is sent first. The client is then queued for a disconnect two seconds later,
        /// which NetHostKicks carries out.
        /// </summary>
        private void NetDeny(ulong who, string reason)
        {
            NetSend(MDeny, who, RoomService.Build(w => w.Write(reason ?? "")));
            netKicks.Add(new KeyValuePair<ulong, float>(who, Time.unscaledTime + 2f));
        }

        /// <summary>
        /// Handles two kinds of removal: unjoined connections older than 20 s, and disconnects
        /// whose scheduled time has come.
        /// </summary>
        private void NetHostKicks()
        {
            float now = Time.unscaledTime;
            // Quem entrou sem dizer olá some sozinho após 20 s.
            foreach (Mate m in mates.Values)
                if (!m.joined && now - m.joinedAt > 20f
                    && !netKicks.Exists(k => k.Key == m.id))
                    netKicks.Add(new KeyValuePair<ulong, float>(m.id, now));
            // The loop runs backwards so RemoveAt does not skip the next entry.
            for (int i = netKicks.Count - 1; i >= 0; i--)
            {
                if (now < netKicks[i].Value) continue;
                ulong who = netKicks[i].Key;
                netKicks.RemoveAt(i);
                try
                {
                    bool stillHere = false;
                    // Only clients still in ConnectedClientsIds are disconnected, so an entry for
                    // a client that already left is simply dropped.
                    if (nm != null && nm.IsServer)
                    {
                        var list = nm.ConnectedClientsIds;
                        foreach (ulong id in list) if (id == who) { stillHere = true; break; }
                    }
                    if (stillHere) nm.DisconnectClient(who);
                }
                catch (Exception e) { Debug.LogWarning("[Corrida] expulsar: " + e.Message); }
                // Only unjoined mates are removed here. Joined mates leave through
                // NetOnDisconnected.
                if (mates.TryGetValue(who, out Mate m) && !m.joined)
                    mates.Remove(who);
            }
        }

        /// <summary>
        /// OnDeny stores the reason for NetUpdate to show and clears netDropMigrate, so a refusal
        /// never starts a migration. quickDenied is also set.
        /// </summary>
        private void OnDeny(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            string reason = r.ReadString();
            netDropMsg = string.IsNullOrEmpty(reason) ? "O host recusou a entrada." : reason;
            netDropMigrate = false;
            quickDenied = true;
        }

        // ---------------- lobby ----------------
        // Host manda a lista (inclui ele mesmo, order do lobby).
        private void NetSendLobby()
        {
            // Hall mode has no lobby, so nothing is sent.
            if (!NetHost || hallMode) return;
            var list = new List<Mate>();
            foreach (Mate m in mates.Values) if (m.joined) list.Add(m);
            list.Sort((a, b) => a.order.CompareTo(b.order));
            // Room fields are copied into locals before the Build lambda captures them.
            string title = roomTitle;
            string myName = BravanixMode.LoadName();
            string pass = roomPass;
            int max = roomMax;
            int slot = roomSlot;
            int track = roomTrack;
            int myCh = selChar;
            bool bots = roomBots;
            bool quick = roomQuick;
            bool race = inRace;
            // The auto start is sent as seconds remaining, or -1 when none is set. For example,
            // autoStartAt 100 at time 97 sends 3.
            float auto = autoStartAt > 0f ? Mathf.Max(0f, autoStartAt - Time.unscaledTime) : -1f;
            long stamp = roomStamp;
            byte[] data = RoomService.Build(w =>
            {
                w.Write(title ?? ""); w.Write((byte)max); w.Write((byte)slot); w.Write((sbyte)track);
                w.Write(bots); w.Write(quick); w.Write(race); w.Write(auto); w.Write(pass ?? "");
                w.Write(stamp);
                // The count includes the host, so the whole list must fit in one byte.
                w.Write((byte)(list.Count + 1));
                // The host's entry comes first, always marked ready and with order 0.
                w.Write(myNetId); w.Write(myName ?? ""); w.Write((byte)myCh); w.Write(true); w.Write(0);
                foreach (Mate m in list)
                {
                    w.Write(m.id); w.Write(m.name ?? ""); w.Write((byte)m.ch);
                    w.Write(m.ready); w.Write(m.order);
                }
            });
            NetSendAll(MLobby, data);
        }

        /// <summary>
        /// The fields are read in exactly the order NetSendLobby writes them.
        /// </summary>
        private void OnLobby(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            roomTitle = r.ReadString();
            // roomMax is clamped to 2–8 and the track to -1–2, whatever the host sent.
            roomMax = Mathf.Clamp(r.ReadByte(), 2, 8);
            roomSlot = r.ReadByte();
            roomTrack = Mathf.Clamp(r.ReadSByte(), -1, 2);
            roomBots = r.ReadBoolean();
            roomQuick = r.ReadBoolean();
            // The race flag is read only to move past it.
            r.ReadBoolean(); // inRace
            // The remaining seconds are stored with the local receive time, so the countdown can
            // be measured from that moment.
            lobbyAutoIn = r.ReadSingle();
            lobbyAutoAt = Time.unscaledTime;
            roomPass = r.ReadString();
            roomStamp = r.ReadInt64();
            int n = r.ReadByte();
            HashSet<ulong> seen = new HashSet<ulong>();
            for (int k = 0; k < n; k++)
            {
                ulong id = r.ReadUInt64();
                string name = r.ReadString();
                int ch = r.ReadByte();
                bool ready = r.ReadBoolean();
                int order = r.ReadInt32();
                // The entry with the server id supplies hostName.
                if (id == NetworkManager.ServerClientId) hostName = name;
                // The client's own entry is not added to mates; only its order is kept.
                if (id == myNetId) { myOrder = order; continue; }
                seen.Add(id);
                if (!mates.TryGetValue(id, out Mate m))
                    mates[id] = m = new Mate { id = id };
                m.name = string.IsNullOrEmpty(name) ? "?" : name;
                m.ch = Mathf.Clamp(ch, 0, CharCount - 1);
                m.ready = ready;
                m.order = order;
                m.joined = true;
            }
            // Ids missing from this list are collected first and removed afterwards, since a
            // dictionary cannot change while it is enumerated.
            var gone = new List<ulong>();
            foreach (KeyValuePair<ulong, Mate> kv in mates)
                if (!seen.Contains(kv.Key)) gone.Add(kv.Key);
            foreach (ulong id in gone) mates.Remove(id);
            // The first lobby message ends the join and clears the migration and quick-search
            // flags.
            if (st == St.Joining)
            {
                st = St.Lobby;
                netStatus = "";
                migrating = false;
                quickMode = false;
                Sfx.Play(Snd.Blink, 0.6f, 1.2f, 0f);
            }
        }

        /// <summary>
        /// Sends the client's character and ready flag, and the host answers with a fresh lobby.
        /// </summary>
        private void NetSendPick()
        {
            if (!NetClient) return;
            int ch = Mathf.Clamp(selChar, 0, CharCount - 1);
            bool ready = lobbyReady;
            NetToHost(MPick, RoomService.Build(w => { w.Write((byte)ch); w.Write(ready); }));
        }

        private void OnPick(ulong sender, BinaryReader r)
        {
            // Picks from unknown or unjoined senders, or sent after the race started, are ignored.
            if (!NetHost || !mates.TryGetValue(sender, out Mate m) || !m.joined || inRace) return;
            m.ch = Mathf.Clamp(r.ReadByte(), 0, CharCount - 1);
            m.ready = r.ReadBoolean();
            NetSendLobby();
        }

        /// <summary>
        /// The host's own readiness is not checked. With no joined mates the result is true.
        /// </summary>
        private bool AllReady()
        {
            foreach (Mate m in mates.Values)
                if (m.joined && !m.ready) return false;
            return true;
        }

        // ---------------- chat ----------------
        private void AddChat(string who, string text)
        {
            // An empty who marks a system line with a bullet. Only the last 8 lines are kept.
            chat.Add((string.IsNullOrEmpty(who) ? "• " : who + ": ") + text);
            while (chat.Count > 8) chat.RemoveAt(0);
        }

        /// <summary>
        /// The host shows its line locally and broadcasts it. A client sends an empty name, and the
        /// host fills in the registered one.
        /// </summary>
        private void NetSendChat(string text)
        {
            text = RoomService.Clean(text, 80);
            if (text.Length == 0) return;
            string me = BravanixMode.LoadName();
            if (NetHost)
            {
                AddChat(me, text);
                NetSendAll(MChat, RoomService.Build(w => { w.Write(me ?? ""); w.Write(text); }));
            }
            else NetToHost(MChat, RoomService.Build(w => { w.Write(""); w.Write(text); }));
        }

        /// <summary>
        /// The host replaces the sent name with the mate's registered name and drops empty text.
        /// Clients show lines as received, and NetSafe has already limited them to the host.
        /// </summary>
        private void OnChat(ulong sender, BinaryReader r)
        {
            string who = r.ReadString();
            string text = RoomService.Clean(r.ReadString(), 80);
            if (NetHost)
            {
                if (!mates.TryGetValue(sender, out Mate m) || !m.joined || text.Length == 0) return;
                who = m.name;
                AddChat(who, text);
                NetSendAll(MChat, RoomService.Build(w => { w.Write(who); w.Write(text); }));
            }
            else AddChat(who, text);
        }

        // ---------------- corrida ----------------
        // Host sorteia a pista, monta a grade (host, humanos, bots) e manda a largada
        // com o horário de partida no relógio do host.
        private void HostStartRace(bool auto)
        {
            // Starts only on the host, from the lobby, and once per race.
            if (!NetHost || inRace || st != St.Lobby) return;
            // A manual start needs every joined mate ready; an auto start skips this check.
            if (!auto && !AllReady()) return;
            inRace = true;
            autoStartAt = -1f;
            // A roomTrack of -1 means a random track from 0 to 2.
            int track = roomTrack >= 0 ? roomTrack : rng.Next(3);
            var humans = new List<Mate>();
            foreach (Mate m in mates.Values) if (m.joined) humans.Add(m);
            humans.Sort((a, b) => a.order.CompareTo(b.order));
            var lineup = new List<SeatInfo>();
            // Seat 0 is always the host, and joined humans follow in join order.
            lineup.Add(new SeatInfo { seat = 0, name = BravanixMode.LoadName(), ch = selChar,
                owner = myNetId, bot = false });
            int seat = 1;
            foreach (Mate m in humans)
            {
                m.seat = seat;
                lineup.Add(new SeatInfo { seat = seat, name = m.name, ch = m.ch,
                    owner = m.id, bot = false });
                seat++;
            }
            if (roomBots)
            {
                int nb = 0;
                // Bots fill the seats up to roomMax. For example, roomMax 6 with two humans uses
                // seats 0–2, so bots take seats 3, 4 and 5 with nb 0, 1 and 2.
                for (; seat < roomMax; seat++)
                {
                    lineup.Add(new SeatInfo { seat = seat, name = BotName(nb),
                        ch = rng.Next(CharCount), owner = myNetId, bot = true,
                        skill = BotSkill(1, nb) });
                    nb++;
                }
            }
            // Network races always have items on.
            itemsOn = true;
            SendStartAndRace(track, lineup);
            UpdateRoomName();
        }

        private void SendStartAndRace(int track, List<SeatInfo> lineup)
        {
            // The start time is 5.2 s ahead on the host clock, giving the message time to arrive.
            double go = NetNow + 4.0 + 1.2;
            // The host's current time is also sent, so a client whose clock is not yet synced can
            // estimate its offset.
            double hostNow = NetNow;
            bool items = itemsOn;
            NetSendAll(MStart, RoomService.Build(w =>
            {
                // Version 1 comes first, and OnStart ignores any other value.
                w.Write(1); w.Write((byte)track); w.Write(go); w.Write(hostNow); w.Write(items);
                w.Write((byte)lineup.Count);
                foreach (SeatInfo s in lineup)
                {
                    w.Write((byte)s.seat); w.Write(s.owner); w.Write(s.name ?? "");
                    w.Write((byte)s.ch); w.Write(s.bot); w.Write(s.skill);
                    // The look is sent as JSON, or as an empty string when the seat has none.
                    w.Write(s.look != null ? JsonUtility.ToJson(s.look) : "");
                }
            }));
            // The host starts its own race with the same lineup and start time it sent.
            StartNetRace(track, lineup, go);
        }

        private void OnStart(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            if (r.ReadInt32() != 1) return;
            // The track is clamped to 0–2 here; it was already chosen on the host.
            int track = Mathf.Clamp(r.ReadByte(), 0, 2);
            double go = r.ReadDouble();
            double hn = r.ReadDouble();
            // This estimate ignores latency and is used only until the first valid pong.
            if (!clockSynced) clockOffset = hn - Time.realtimeSinceStartupAsDouble;
            itemsOn = r.ReadBoolean();
            int count = r.ReadByte();
            var lineup = new List<SeatInfo>();
            for (int i = 0; i < count; i++)
            {
                var s = new SeatInfo
                {
                    seat = r.ReadByte(), owner = r.ReadUInt64(), name = RoomService.Clean(r.ReadString(), 20),
                    ch = r.ReadByte(), bot = r.ReadBoolean(), skill = r.ReadSingle()
                };
                string look = r.ReadString();
                // An invalid look is logged and skipped, and the seat keeps no custom look.
                if (!string.IsNullOrEmpty(look)) { try { s.look = JsonUtility.FromJson<CharacterLook>(look); } catch (Exception e) { Debug.LogWarning("[Corrida] visual inválido: " + e.Message); } }
                lineup.Add(s);
            }
            StartNetRace(track, lineup, go);
        }

        /// <summary>
        /// Order matters here: the old race is cleared, then the track is built, then runners are
        /// placed for the given start time.
        /// </summary>
        private void StartNetRace(int track, List<SeatInfo> lineup, double go)
        {
            timeTrial = false;
            ClearRace();
            BuildTrack(track);
            BeginRace(lineup, go, NetHost);
            // If BeginRace left no local runner, the player is sent back to the room list.
            if (me == null) { NetLeaveToRooms("Não foi possível entrar na corrida."); return; }
        }

        // ---------------- clock sync ----------------
        private void OnPing(ulong sender, BinaryReader r)
        {
            // The client's time is echoed back together with the host's NetNow.
            if (!NetHost) return;
            double t0 = r.ReadDouble();
            double now = NetNow;
            NetSend(MPong, sender, RoomService.Build(w => { w.Write(t0); w.Write(now); }));
        }

        private void OnPong(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            double t0 = r.ReadDouble();
            double th = r.ReadDouble();
            double t1 = Time.realtimeSinceStartupAsDouble;
            float rtt = (float)(t1 - t0);
            // Resposta com ida e volta absurda não mexe no offset.
            if (rtt < 0f || rtt > 3f) return;
            // The host time is assumed to be half a round trip old when the pong arrives. For
            // example, t0=10.0, th=105.2 and t1=10.4 give rtt 0.4 and an offset of
            // 105.2+0.2-10.4=95.0.
            double off = th + rtt * 0.5 - t1;
            // The first sample is taken as it is. Later samples within 1.5 times the best rtt move
            // the offset 30% of the way toward them.
            if (!clockSynced) { clockOffset = off; clockSynced = true; bestRtt = rtt; }
            else if (rtt <= bestRtt * 1.5f) clockOffset += (off - clockOffset) * 0.3;
            // bestRtt creeps up 2% on each pong, so a single very low sample cannot block every
            // later update.
            bestRtt = Mathf.Min(bestRtt * 1.02f, rtt);
        }

        // ---------------- estado dirigido ----------------
        // seat, tempo, posição, velocidade, yaw, anim, flags e progresso.
        private void WriteState(BinaryWriter w, Runner r, double t)
        {
            // The layout must match ReadState and WriteSnap field for field.
            Vector3 p = r.Pos;
            w.Write((byte)r.seat);
            w.Write(t);
            w.Write(p.x); w.Write(p.y); w.Write(p.z);
            w.Write(r.hv.x); w.Write(r.vy); w.Write(r.hv.z);
            // Yaw is wrapped to 0–360 and stored in hundredths as a ushort. For example, -90
            // becomes 270, which is stored as 27000.
            w.Write((ushort)Mathf.RoundToInt(Mathf.Repeat(r.yaw, 360f) * 100f));
            w.Write(r.anim);
            w.Write(r.flags);
            w.Write(r.progress);
        }

        /// <summary>
        /// Reads the layout written by both WriteState and WriteSnap. The yaw is divided back by
        /// 100.
        /// </summary>
        private static RaceMode.Snap ReadState(BinaryReader r, out int seat)
        {
            seat = r.ReadByte();
            return new Snap
            {
                t = r.ReadDouble(),
                p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()),
                v = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()),
                yaw = r.ReadUInt16() / 100f,
                anim = r.ReadByte(),
                flags = r.ReadByte(),
                prog = r.ReadSingle()
            };
        }

        /// <summary>
        /// Sent unreliably and stamped with NetNow on the host's timeline; later packets replace
        /// lost ones.
        /// </summary>
        private void ClientSendState()
        {
            Runner r = me;
            if (r == null || r.go == null) return;
            double t = NetNow;
            NetToHost(MState, RoomService.Build(w => WriteState(w, r, t)), Unity.Netcode.NetworkDelivery.Unreliable);
        }

        private void OnState(ulong sender, BinaryReader rd)
        {
            // Only mates holding a seat can send state.
            if (!NetHost || !mates.TryGetValue(sender, out Mate m) || m.seat < 0) return;
            Snap s = ReadState(rd, out int seat);
            if (seat != m.seat) return; // nunca confia em número de assento; sender manda
            Runner r = BySeat(seat);
            // Only puppet runners take snaps; a locally simulated runner is never overwritten.
            if (r == null || !r.puppet) return;
            PushSnap(r, s);
        }

        // Host manda o próprio estado de cada corredor local e o último snap de cada remoto.
        private void HostSendStates()
        {
            // A single timestamp is shared by every locally simulated runner in this message.
            double now = NetNow;
            byte[] data = RoomService.Build(w =>
            {
                // The count pass must use the same conditions as the write pass, or clients would
                // read past the end or stop early.
                int count = 0;
                foreach (Runner x in runners)
                    if (x.go != null && (!x.puppet || x.snapN > 0)) count++;
                w.Write((byte)count);
                foreach (Runner x in runners)
                {
                    if (x.go == null) continue;
                    // Local runners, meaning the host and its bots, are written from live state.
                    // Puppets relay the slot just before snapHead in their 16-entry ring; for
                    // example, snapHead 0 reads slot 15.
                    if (!x.puppet) WriteState(w, x, now);
                    else if (x.snapN > 0) WriteSnap(w, x.seat, x.snaps[(x.snapHead + 15) % 16]);
                }
            });
            // The broadcast is unreliable, since a newer state follows every NetRate.
            NetSendAll(MStates, data, Unity.Netcode.NetworkDelivery.Unreliable);
        }

        /// <summary>
        /// Uses the same layout as WriteState, so clients read both with ReadState.
        /// </summary>
        private static void WriteSnap(BinaryWriter w, int seat, Snap s)
        {
            w.Write((byte)seat);
            w.Write(s.t);
            w.Write(s.p.x); w.Write(s.p.y); w.Write(s.p.z);
            w.Write(s.v.x); w.Write(s.v.y); w.Write(s.v.z);
            w.Write((ushort)Mathf.RoundToInt(Mathf.Repeat(s.yaw, 360f) * 100f));
            w.Write(s.anim);
            w.Write(s.flags);
            w.Write(s.prog);
        }
    }
}
