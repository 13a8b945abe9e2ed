/*
 * Runs the host-authoritative networking of the party mode. NetUpdate is polled every frame and
 * drives rejoin retries, join timeouts, the quick-room auto start, kicks and the timed sends. The
 * On* handlers decode payloads whose field order must match the writer on the other side exactly.
 * A guest sends a hello; the host admits or denies it and rebroadcasts the lobby. HostStartGame
 * then sends seats, seed and turn order so host and guests each call BeginGame. During play the
 * host flushes queued events, sends a full snapshot every second and exchanges minigame positions
 * about fifteen times a second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode
    {
        // ============================================================
        //  REDE: o anfitrião manda em tudo - dono, sorteios, dados,
        //  bots e quem acertar algo; os convidados geram a ação deles
        //  e mostram o resultado dos eventos que chegam.
        // ============ conversa inicial (cliente -> anfitrião) ========

        void NetUpdate()
        {
            // Unscaled time keeps these countdowns running no matter what Time.timeScale is set
            // to.
            float dt = Time.unscaledDeltaTime, now = Time.unscaledTime;

            // festa aberta pela rápida: tenta a próxima sala
            if (quickRetry && !netBusy && !NetOn)
            {
                // The flag is cleared before QuickNext, so one request triggers one attempt rather
                // than one attempt per frame.
                quickRetry = false;
                QuickNext();
            }
            // reencontrando a sala depois de cair a conexão
            if (rejoinSlot >= 0 && !NetOn)
            {
                // The rejoin gives up once rejoinUntil has passed. Until then RejoinTick is
                // retried every 2 seconds while the session is down.
                if (now > rejoinUntil) { rejoinSlot = -1; NetLeaveToRooms("Não foi possível reencontrar a sala."); return; }
                rejoinT -= dt;
                if (rejoinT <= 0f) { rejoinT = 2f; RejoinTick(); }
            }
            if (!NetOn) return;

            // caiu a conexão de onde dá para voltar
            if (netDropMsg != null)
            {
                // The drop message is copied and cleared first, so it is handled only once.
                // Handlers such as OnDeny, OnStart and OnBye only set netDropMsg, and the actual
                // leaving happens here. "#migrate" is the marker OnBye sets when the host quits an
                // idle lobby.
                string drop = netDropMsg;
                netDropMsg = null;
                if (hallDriven) { HallEnd(false, drop == "#migrate" ? "O anfitrião saiu." : drop); return; }
                if (drop == "#migrate") { HostGoneFromLobby(""); return; }
                NetLeaveToRooms(drop);
                return;
            }
            // quem pediu para entrar e não recebe resposta desiste sozinho
            if (NetClient && st == PSt.Joining && !hallDriven)
            {
                // helloT keeps growing until the lobby reply moves the guest out of Joining. If a
                // rejoin is in progress, the code only shuts the connection down so the rejoin
                // loop above can try again.
                helloT += dt;
                if (helloT > QuickWait)
                {
                    if (rejoinSlot >= 0) { NetShutdown(false, false); return; } // ainda reencontrando
                    NetLeaveToRooms("O anfitrião não respondeu.");
                    return;
                }
            }

            // The manager is fetched lazily and looked up again each frame until it exists.
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;

            // os trilhos de sala voltam a escutar assim que a rede sobe de novo
            if (!netHandlers && nm.IsListening && nm.CustomMessagingManager != null) NetRegister();
            // Without registered handlers no message can be read, so nothing below runs.
            if (!netHandlers) return;

            HallTick(dt);
            if (!gameOn && !NetOn) return;

            if (NetClient)
            {
                // assim que chega, diz quem é
                if (!helloSent && nm.IsConnectedClient)
                {
                    // helloSent makes the hello go out once. myNetId is captured here because the
                    // host and OnStart compare ids against it.
                    helloSent = true;
                    myNetId = nm.LocalClientId;
                    NetSendHello();
                }
            }
            else
            {
                // Hall-driven rooms skip the kick sweep.
                if (!hallDriven) NetHostKicks();

                // sala aberta pela rápida: assim que a espera acaba ou a sala
                // enche, o anfitrião encerra a inscrição sozinho - o pessoal
                // não precisa ficar clicando "Estou pronto".
                lobbyAutoLeft = -1f;
                // lobbyAutoLeft was just reset to -1 and is set again only for a quick lobby.
                // NetSendLobby therefore sends -1, meaning no countdown, in every other case.
                if (st == PSt.Lobby && !inGameNet)
                {
                    slotCheckT -= dt;
                    // HostCheckSlot runs every 9 seconds while the lobby is open.
                    if (slotCheckT <= 0f) { slotCheckT = 9f; HostCheckSlot(); }
                    if (roomQuick)
                    {
                        // The value is the seconds left of QuickWait since lobbyOpenT. Once that
                        // time is used up the clamp gives 0 and the game starts.
                        lobbyAutoLeft = Mathf.Max(0f, QuickWait - (now - lobbyOpenT));
                        // The room counts as full including the host: roomTotal 4 with 3 joined
                        // guests gives 3+1 >= 4. An early start also needs 3 seconds without a new
                        // arrival.
                        bool go = JoinedCount() + 1 >= roomTotal && now - lastJoinT > 3f;
                        if (lobbyAutoLeft <= 0f || go) { HostStartGame(); return; }
                    }
                }
                // Queued event results are flushed every frame on the host, so they go out in the
                // same frame they are produced.
                if (evOut.Count > 0) NetFlushEvents();
                if (inGameNet)
                {
                    netSnapT -= dt;
                    // A full snapshot goes out once per second during a networked game.
                    if (netSnapT <= 0f) { netSnapT = 1.0f; NetSendSnap(); }
                }
            }

            // ---------- minigame de tempo real ----------
            if (gameOn && !mgExt && (st == PSt.MgPlay || st == PSt.MgCount))
            {
                netPosT -= dt;
                if (netPosT <= 0f)
                {
                    // An interval of 1/15 s is about 0.067 s. The host broadcasts every seat,
                    // while a guest sends only its own.
                    netPosT = 1f / 15f;
                    if (NetHost) NetSendAllPos();
                    else NetSendMyPos();
                }
            }
        }

        // ----- quem chega: diz o nome, o boneco e a senha -----
        void NetSendHello()
        {
            string nm2 = BravanixMode.LoadName(), pw = joinPass ?? "";
            int look = Mathf.Clamp(selChar, 0, Looks - 1);
            // OnHello reads these fields in the same order: protocol value, name (with a fallback
            // if null), look byte, password (empty if none).
            NetToHost(MHello, RoomService.Build(w =>
            {
                w.Write(4);
                w.Write(nm2 ?? "Aventureiro");
                w.Write((byte)look);
                w.Write(pw);
            }));
        }

        /// <summary>
        /// Only admitted guests are counted. The host is not among them, so callers add 1 for the
        /// host.
        /// </summary>
        int JoinedCount()
        {
            int c = 0;
            foreach (var p in mates.Values) if (p.joined) c++;
            return c;
        }

        void OnHello(ulong sender, BinaryReader r)
        {
            // Only the host answers hellos, and it ignores its own.
            if (!NetHost || sender == myNetId) return;
            int proto = r.ReadInt32();
            // In Hall-driven rooms only the protocol value is read and the rest of the payload is
            // left unread.
            if (hallDriven) { HallOnHello(sender, proto); return; } // sala do Hall-Verso: lá tem o seu código
            string name = RoomService.Clean(r.ReadString(), ItTriple);
            int look = r.ReadByte();
            string pw = r.ReadString();
            // The checks run in order: version, then password (only when the room has one), then
            // game already started. These denials happen before any PMate exists, and NetDeny
            // schedules the disconnect.
            if (proto != 4) { NetDeny(sender, "Versão diferente do jogo: atualize para entrar nesta sala."); return; }
            if (roomPass.Length > 0 && pw != roomPass) { NetDeny(sender, "Senha errada."); return; }
            if (inGameNet) { NetDeny(sender, "A partida já começou."); return; }

            // A newcomer gets a PMate stamped with joinedAt even if the full-room check below then
            // denies it. That unjoined entry is what NetHostKicks later removes.
            if (!mates.TryGetValue(sender, out var p)) mates[sender] = p = new PMate { id = sender, joinedAt = Time.unscaledTime };
            // A repeated hello from an admitted guest changes nothing and sends nothing.
            if (p.joined) return; // já estava dentro
            // Example: with roomTotal 4 and 3 guests already joined, 3+1 >= 4, so this newcomer is
            // refused.
            if (JoinedCount() + 1 >= roomTotal) { NetDeny(sender, "A sala está cheia."); return; }

            p.name = string.IsNullOrEmpty(name) ? "Aventureiro" : name;
            p.ch = Mathf.Clamp(look, 0, Looks - 1);
            p.joined = true;
            p.ready = false;
            // joinSeq only grows, so joinOrder keeps the true arrival order after others leave.
            // Seat assignment relies on it through SortedMates.
            p.joinOrder = ++joinSeq;
            lastJoinT = Time.unscaledTime;
            // Every admission rebroadcasts the whole roster.
            NetSendLobby();
            Sfx.Play(Snd.Blink, 0.6f, 1.2f, 0f);
            AddChat("* " + p.name + " entrou na sala");
        }

        void NetDeny(ulong who, string reason)
        {
            // A null reason is sent as empty, and OnDeny then shows its generic refusal text.
            NetSend(MDeny, who, RoomService.Build(w => w.Write(reason ?? "")));
            netKicks.Add(new KeyValuePair<ulong, float>(who, Time.unscaledTime + 2f)); // expulsa depois da mensagem
        }

        // expulsa quem ficou para trás: conectou e não completou a entrada
        // em 20 segundos, ou foi recusado - sem isso a vaga continua
        // "ocupada" para os outros.
        void NetHostKicks()
        {
            // Works in two passes. First it queues any guest still unjoined 20 s after connecting;
            // the Exists check prevents duplicate queue entries. Then it acts on queued entries
            // whose time has come.
            float now = Time.unscaledTime;
            foreach (var p in mates.Values)
                if (!p.joined && now - p.joinedAt > 20f && !netKicks.Exists(k => k.Key == p.id))
                    netKicks.Add(new KeyValuePair<ulong, float>(p.id, now));
            // The loop walks backwards so RemoveAt does not skip the next entry.
            for (int i = netKicks.Count - 1; i >= 0; i--)
            {
                if (now < netKicks[i].Value) continue;
                ulong who = netKicks[i].Key;
                netKicks.RemoveAt(i);
                try
                {
                    // só desconecta quem ainda está conectado ao servidor
                    bool conn = false;
                    // The id is looked up in ConnectedClientsIds first, so a client that already
                    // left is not disconnected. A failure is only logged, so one bad entry does
                    // not stop the sweep.
                    if (nm != null && nm.IsServer) foreach (var cid in nm.ConnectedClientsIds) if (cid == who) { conn = true; break; }
                    if (conn) nm.DisconnectClient(who);
                }
                catch (Exception e) { Debug.LogWarning("[Festa] expulsar: " + e.Message); }
                // Admitted guests stay in mates; only unjoined leftovers are dropped.
                if (mates.TryGetValue(who, out var pr) && !pr.joined) mates.Remove(who);
            }
        }

        void OnDeny(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            string why = r.ReadString();
            // Nothing is torn down here; NetUpdate consumes netDropMsg on its next pass and
            // returns to the room list.
            netDropMsg = string.IsNullOrEmpty(why) ? "O anfitrião recusou a entrada." : why;
        }

        // ---------- a conversa do saguão (host -> todos) ----------

        // ordem de entrada
        List<PMate> SortedMates()
        {
            var list = new List<PMate>();
            foreach (var p in mates.Values) if (p.joined) list.Add(p);
            // Only joined guests are included, ordered by joinOrder. The host is not in this list.
            list.Sort((a, b) => a.joinOrder.CompareTo(b.joinOrder));
            return list;
        }

        void NetSendLobby()
        {
            if (!NetHost) return;
            var list = SortedMates();
            string title = roomTitle, myName = RoomService.Clean(BravanixMode.LoadName(), ItTriple);
            int slot = roomSlot, total = roomTotal, rounds = roomRounds, win = roomWin;
            int myCh = selChar;
            bool quick = roomQuick;
            float auto = lobbyAutoLeft;
            NetSendAll(MLobby, RoomService.Build(w =>
            {
                w.Write(title ?? "");
                w.Write((byte)slot);
                w.Write((byte)total);
                w.Write((byte)rounds);
                w.Write((byte)win);
                w.Write(quick);
                w.Write(auto);
                // The count includes the host, whose entry goes first with ready true and
                // joinOrder 0, followed by guests in join order. Slot, total, rounds, win, count
                // and look are written as bytes, so each must fit 0-255.
                w.Write((byte)(list.Count + 1));
                w.Write(myNetId); w.Write(myName ?? ""); w.Write((byte)myCh); w.Write(true); w.Write((short)0);
                foreach (var p in list) { w.Write(p.id); w.Write(p.name ?? ""); w.Write((byte)p.ch); w.Write(p.ready); w.Write((short)p.joinOrder); }
            }));
        }

        void OnLobby(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            roomTitle = r.ReadString();
            // Room values from the host are clamped: slot to 1-30 and total to 2-8. Rounds and win
            // are taken as sent.
            roomSlot = Mathf.Clamp((int)r.ReadByte(), 1, 30);
            roomTotal = Mathf.Clamp((int)r.ReadByte(), 2, 8);
            roomRounds = r.ReadByte();
            roomWin = r.ReadByte();
            roomQuick = r.ReadBoolean();
            float auto = r.ReadSingle();
            int count = r.ReadByte();
            var here = new HashSet<ulong>();
            for (int i = 0; i < count; i++)
            {
                ulong id = r.ReadUInt64();
                string name = r.ReadString();
                int ch = r.ReadByte();
                bool ready = r.ReadBoolean();
                int ord = r.ReadInt16();
                // The host's entry is recognised by ServerClientId, and its name goes to hostName.
                // It is still stored in mates like any other player.
                if (id == NetworkManager.ServerClientId) hostName = name; // nome do anfitrião
                // The client's own entry only yields myJoinOrder and never enters mates.
                if (id == myNetId) { myJoinOrder = ord; continue; }
                here.Add(id);
                if (!mates.TryGetValue(id, out var p)) mates[id] = p = new PMate { id = id };
                p.name = string.IsNullOrEmpty(name) ? "?" : name;
                p.ch = Mathf.Clamp(ch, 0, Looks - 1);
                p.ready = ready;
                p.joined = true;
                p.joinOrder = ord;
            }
            // quem sumiu para trás (saiu ou caiu a conexão)
            var gone = new List<ulong>();
            // Any mate missing from this message is removed, so each lobby message replaces the
            // roster completely. Ids are collected first because a Dictionary cannot be modified
            // while it is being enumerated.
            foreach (var kv in mates) if (!here.Contains(kv.Key)) gone.Add(kv.Key);
            foreach (var g in gone) mates.Remove(g);

            lobbyAutoLeft = auto; // ''vai começar em'', se a sala combinou encerrar a inscrição sozinha
            // This rebuilds lobbyOpenT so the local countdown matches the host's. Example: with
            // auto 12, now minus lobbyOpenT becomes QuickWait minus 12. A negative auto means no
            // countdown, and lobbyOpenT is left alone.
            if (auto >= 0) lobbyOpenT = Time.unscaledTime - (QuickWait - auto);

            // chegou o saguão: quem estava entrando agora está na sala
            if (st == PSt.Joining)
            {
                // The first lobby message serves as the admission reply. It ends Joining, so the
                // helloT timeout in NetUpdate stops applying.
                st = PSt.Lobby;
                netStatus = rejoinSlot >= 0 ? "Sala reencontrada!" : "";
                rejoinSlot = -1;
                quickMode = false;
                Sfx.Play(Snd.Blink, 0.6f, 1.2f, 0f);
            }
        }

        void NetSendPick()
        {
            if (!NetClient) return;
            int ch = Mathf.Clamp(selChar, 0, Looks - 1);
            bool ready = lobbyReady;
            // The host answers this with a full lobby broadcast, which is how the guest's own
            // ready state comes back to everyone.
            NetToHost(MPick, RoomService.Build(w => { w.Write((byte)ch); w.Write(ready); }));
        }

        void OnPick(ulong sender, BinaryReader r)
        {
            // The message is ignored from unknown or unjoined senders and once the game has
            // started.
            if (!NetHost || !mates.TryGetValue(sender, out var p) || !p.joined || inGameNet) return;
            p.ch = Mathf.Clamp(r.ReadByte(), 0, Looks - 1);
            p.ready = r.ReadBoolean();
            NetSendLobby();
        }

        // ---------- chat da sala ----------
        void AddChat(string line)
        {
            if (string.IsNullOrEmpty(line)) return;
            // Only the last 8 lines are kept; the oldest line is dropped first.
            if (chat.Count >= 8) chat.RemoveAt(0);
            chat.Add(line);
        }

        void SendChat(string text)
        {
            // Clean with limit 80 runs before the empty check, so text reduced to nothing is not
            // sent.
            text = RoomService.Clean(text, 80);
            if (text.Length == 0) return;
            // The host prefixes its own name and broadcasts. A guest sends only the text, and the
            // host prefixes the name it stored at admission.
            if (NetHost)
            {
                string line = RoomService.Clean(BravanixMode.LoadName(), ItTriple) + ": " + text;
                AddChat(line);
                NetSendAll(MChat, RoomService.Build(w => w.Write(line)));
            }
            else if (NetClient) NetToHost(MChat, RoomService.Build(w => w.Write(text)));
        }

        void OnChat(ulong sender, BinaryReader r)
        {
            string text = r.ReadString();
            if (NetHost)
            {
                // The host relays only lines from joined guests. Guests apply a limit of 110 to
                // the relayed line, which already carries the name prefix.
                if (!mates.TryGetValue(sender, out var p) || !p.joined) return;
                string line = p.name + ": " + RoomService.Clean(text, 80);
                AddChat(line);
                NetSendAll(MChat, RoomService.Build(w => w.Write(line)));
            }
            else AddChat(RoomService.Clean(text, 110));
        }

        // ---------- começo: o anfitrião escolhe o tabuleiro, ordem e vagas ----------
        void HostStartGame()
        {
            // inGameNet is set first, so later calls, picks and hellos are rejected from this
            // point on.
            if (!NetHost || inGameNet || st != PSt.Lobby) return;
            inGameNet = true;
            var list = SortedMates();
            // Example: roomTotal 4 with one guest gives total 4. Seat 0 is the host, seat 1 the
            // guest, and seats 2 and 3 are bots named from BotNames[2] and BotNames[3], with the
            // index wrapping by %. If more guests have joined than roomTotal-1, total grows up to
            // a cap of 8, and anyone past the cap gets no seat.
            int total = Mathf.Clamp(Mathf.Max(roomTotal, list.Count + 1), 2, 8);
            var defs = new SeatDef[total];
            defs[0] = new SeatDef { name = RoomService.Clean(BravanixMode.LoadName(), ItTriple), ch = selChar, bot = false, owner = myNetId, look = MyLook() };
            int c = 1;
            foreach (var p in list) { if (c >= total) break; defs[c++] = new SeatDef { name = p.name, ch = p.ch, bot = false, owner = p.id }; }
            while (c < total) { defs[c] = new SeatDef { name = "Bot " + BotNames[c % BotNames.Length], ch = rng.Next(Looks), bot = true, owner = NoOwner }; c++; }
            var ord = ShuffledOrder(total);
            // The seed is drawn from 1 to 999999 and sent, so every side's BeginGame works from
            // the same seed.
            int seed = rng.Next(1, 1000000), rounds = roomRounds, win = roomWin;
            NetSendAll(MStart, RoomService.Build(w =>
            {
                // OnStart reads this layout: protocol value, seed, rounds, win and total; then
                // owner, bot, name and look for each seat; then the shuffled order as bytes.
                w.Write(4);
                w.Write(seed); w.Write((byte)rounds); w.Write((byte)win); w.Write((byte)total);
                for (int i = 0; i < total; i++) { w.Write(defs[i].owner); w.Write(defs[i].bot); w.Write(defs[i].name ?? ""); w.Write((byte)defs[i].ch); }
                for (int i = 0; i < total; i++) w.Write((byte)ord[i]);
            }));
            // The host's seat is 0 here because defs[0] is its own.
            mySeat = 0;
            winHeight = win;
            PlayerPrefs.SetInt(PrefChar, selChar);
            BeginGame(seed, rounds, defs, total, ord);
            // The first snapshot follows one second after the start.
            netSnapT = 1.0f;
            StartCoroutine(HostGame());
            MarkPlaying(true);
        }

        async void MarkPlaying(bool playing)
        {
            if (!NetHost || session == null) return;
            // A failed session rename is only logged and does not stop the game.
            if (!await PartyRoomSlots.SetName(session, SessionName(playing)))
                Debug.Log("[Festa] não deu para marcar a sala como " + (playing ? "em partida" : "esperando") + " (versão do pacote).");
        }

        void OnStart(ulong sender, BinaryReader r)
        {
            // The start is accepted in the lobby, or while still joining in a Hall-driven room,
            // and only when no game is running.
            if (!NetClient || gameOn || (st != PSt.Lobby && (!hallDriven || st != PSt.Joining))) return;
            int proto = r.ReadInt32();
            if (proto != 4) { netDropMsg = "Versão diferente do anfitrião: atualizem o jogo."; return; }
            int seed = r.ReadInt32();
            int rounds = r.ReadByte();
            int win = r.ReadByte();
            // total is clamped to 1-8. Every field is read before the own-seat check.
            int total = Mathf.Clamp((int)r.ReadByte(), 1, 8);
            var defs = new SeatDef[total];
            int mine = -1;
            for (int i = 0; i < total; i++)
            {
                ulong own = r.ReadUInt64();
                bool bot = r.ReadBoolean();
                string nm2 = RoomService.Clean(r.ReadString(), 24);
                int ch = r.ReadByte();
                // In Hall-driven rooms each seat's look comes from HallLookFor, using owner, bot
                // flag, seed and seat index.
                defs[i] = new SeatDef { owner = own, bot = bot, name = nm2, ch = ch, look = hallDriven ? HallLookFor(own, bot, seed, i) : null };
                if (!bot && own == myNetId) mine = i;
            }
            var ord = new int[total];
            for (int i = 0; i < total; i++) ord[i] = r.ReadByte();
            // mine is the human seat owned by myNetId. Without it the client leaves through
            // netDropMsg.
            if (mine < 0) { netDropMsg = "O anfitrião começou a partida sem você."; return; }
            mySeat = mine;
            winHeight = win;
            PlayerPrefs.SetInt(PrefChar, selChar);
            BeginGame(seed, rounds, defs, total, ord);
        }

        // ---------- volta para a sala de espera (anfitrião) ----------
        void HostBackToLobby()
        {
            if (!NetHost) return;
            if (hallDriven) { HallBackAll(); return; }
            // Coroutines are stopped first, which includes HostGame. Pending events are then
            // flushed before MToLobby so guests see the final results before their game is
            // cleared.
            StopAllCoroutines();
            if (evOut.Count > 0) NetFlushEvents(); // quem terminou recebe o resultado final
            NetSendAll(MToLobby, RoomService.Build(w => w.Write((byte)1)));
            inGameNet = false;
            ClearGame();
            BuildBoard(PreviewSeed);
            st = PSt.Lobby;
            lobbyOpenT = Time.unscaledTime;
            // Ready flags reset, and the following lobby broadcast carries the reset to guests,
            // who also clear lobbyReady in OnToLobby.
            foreach (var p in mates.Values) p.ready = false;
            SetupCamera(true);
            Sfx.PlayMusic(BoardMusic);
            NetSendLobby();
            MarkPlaying(false);
        }

        void OnToLobby(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            if (hallDriven) { HallEnd(true, null); return; }
            ClearGame();
            BuildBoard(PreviewSeed);
            st = PSt.Lobby;
            lobbyReady = false;
            SetupCamera(true);
            Sfx.PlayMusic(BoardMusic);
            // o NetLobby seguinte chega já logo atrás e completa o saguão
        }

        void OnBye(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            bool mig = r.ReadBoolean();
            string reason = r.ReadString();
            // A migrating host triggers "#migrate" only while the client is idle in the lobby.
            // During a game, the reason or a default text ends the session instead.
            if (mig && st == PSt.Lobby && !gameOn) { netDropMsg = "#migrate"; return; }
            netDropMsg = string.IsNullOrEmpty(reason) ? "O anfitrião fechou a sala." : reason;
        }

        void OnMove(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            // All three fields are read before the state check. A relocation is followed only in
            // the lobby and outside a game.
            int slot = r.ReadInt32();
            string banner = r.ReadString();
            string passHost = r.ReadString();
            if (st != PSt.Lobby || gameOn) return;
            ClientRelocate(slot, banner, passHost, false);
        }

        // ---------- resultado da ação do anfitrião -> todos ----------
        void NetFlushEvents()
        {
            // On a non-host the queue is simply discarded.
            if (!NetHost || evOut.Count == 0) { evOut.Clear(); return; }
            byte[] payload = RoomService.Build(w =>
            {
                // Each event is written as t, p, q, a, b, c, then a flag and an optional string.
                // OnEv reads t, p and q as bytes, a and b as shorts and c as an int, so both sides
                // must agree on order and widths.
                w.Write((ushort)evOut.Count);
                for (int i = 0; i < evOut.Count; i++)
                {
                    var e = evOut[i];
                    w.Write(e.t); w.Write(e.p); w.Write(e.q); w.Write(e.a); w.Write(e.b); w.Write(e.c);
                    bool hs = e.s != null; w.Write(hs); if (hs) w.Write(e.s);
                }
            });
            // The queue is cleared once the payload is built, so a later flush never resends these
            // events.
            evOut.Clear();
            NetSendAll(MEv, payload);
        }

        void OnEv(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            int n = r.ReadUInt16();
            for (int i = 0; i < n; i++)
            {
                var e = new PEv { t = r.ReadByte(), p = r.ReadByte(), q = r.ReadByte(), a = r.ReadInt16(), b = r.ReadInt16(), c = r.ReadInt32() };
                if (r.ReadBoolean()) e.s = r.ReadString();
                // Events are applied in the order the host queued them.
                Apply(e);
            }
        }

        void NetSendSnap()
        {
            if (!NetHost || !gameOn) return;
            NetSendAll(MSnap, RoomService.Build(w =>
            {
                // Layout: round, maxRounds, turnSeat and seat count; then per-seat stats; then
                // traps and piles as counted lists of (space, value) pairs; then the MapWrite,
                // goal and PlusWrite blocks. OnSnap reads all of this in the same order.
                w.Write((short)round);
                w.Write((short)maxRounds);
                w.Write((short)turnSeat);
                w.Write((byte)seatCount);
                for (int s = 0; s < seatCount; s++)
                {
                    var se = seats[s];
                    w.Write(se.coins); w.Write((byte)se.hp);
                    // Items go out as sbyte, so only values from -128 to 127 arrive intact.
                    for (int i = 0; i < 3; i++) w.Write((sbyte)se.items[i]);
                    w.Write((short)se.space); w.Write(se.shield); w.Write(se.bot); w.Write((short)se.mgWins);
                    w.Write(se.coinsEarned); w.Write(se.steps); // destaques de fim de festa
                }
                int traps = 0, piles = 0;
                // The counts use the same conditions as the write loops below, so each count
                // matches the number of pairs that follow.
                for (int i = 0; i < trapOwner.Length; i++) { if (trapOwner[i] >= 0) traps++; if (pile[i] > 0) piles++; }
                w.Write((short)traps);
                for (int i = 0; i < trapOwner.Length; i++) if (trapOwner[i] >= 0) { w.Write((short)i); w.Write((byte)trapOwner[i]); }
                w.Write((short)piles);
                for (int i = 0; i < pile.Length; i++) if (pile[i] > 0) { w.Write((short)i); w.Write(pile[i]); }
                MapWrite(w);
                goal.Write(w);
                PlusWrite(w);
            }));
        }

        void OnSnap(ulong sender, BinaryReader r)
        {
            if (!NetClient || !gameOn) return;
            // maxRounds is kept at 1 or more.
            round = r.ReadInt16();
            maxRounds = Mathf.Max(1, r.ReadInt16());
            int ts = r.ReadInt16();
            int n = r.ReadByte();
            for (int s = 0; s < n; s++)
            {
                int coins = r.ReadInt32(), hp = r.ReadByte();
                int i0 = r.ReadSByte(), i1 = r.ReadSByte(), i2 = r.ReadSByte();
                int space = r.ReadInt16();
                bool sh = r.ReadBoolean(), bot = r.ReadBoolean();
                int wins = r.ReadInt16();
                int ce = r.ReadInt32(), stp = r.ReadInt32(); // destaques de fim de festa
                // All of a seat's fields are read before this check, so the stream stays aligned
                // when a seat index is skipped.
                if (!ValidSeat(s)) continue;
                var se = seats[s];
                se.coins = coins; se.hp = hp; se.items[0] = i0; se.items[1] = i1; se.items[2] = i2;
                se.shield = sh; se.mgWins = wins; se.coinsEarned = ce; se.steps = stp;
                if (bot && !se.bot) { se.bot = true; se.owner = NoOwner; } // humano afastado
                // The space index is applied only when it is in range and has changed. The pawn is
                // placed only on the board and when not busy; otherwise only the index is updated.
                if (space >= 0 && space < spaces.Count && space != se.space)
                {
                    se.space = space;
                    if (st == PSt.Board && se.pawn != null && !se.pawn.Busy) se.pawn.Place(SpotPos(space, s));
                }
            }
            if (ts >= 0 && ts < seatCount) turnSeat = ts;
            int traps = r.ReadInt16();
            // Trap and pile tables are cleared and refilled, so any space missing from the lists
            // becomes empty. Out-of-range indices are skipped, and then every space is refreshed.
            for (int i = 0; i < trapOwner.Length; i++) trapOwner[i] = -1;
            for (int i = 0; i < traps; i++) { int sp = r.ReadInt16(); int o = r.ReadByte(); if (sp >= 0 && sp < trapOwner.Length) trapOwner[sp] = o; }
            int piles = r.ReadInt16();
            for (int i = 0; i < pile.Length; i++) pile[i] = 0;
            for (int i = 0; i < piles; i++) { int sp = r.ReadInt16(); int co = r.ReadInt32(); if (sp >= 0 && sp < pile.Length) pile[sp] = co; }
            for (int i = 0; i < trapOwner.Length; i++) { RefreshTrap(i); RefreshPile(i); }
            MapRead(r);
            goal.Read(r);
            PlusRead(r);
        }

        // ---------- entrada dos convidados -> anfitrião ----------
        void SendInput(int kind, int a, int b)
        {
            // Kinds below 10 mark the question answered and clear the pick selection. On the host
            // side the input goes straight to HostInput for its own seat.
            if (kind < 10) { askSent = true; uiPickMode = 0; uiPickSlot = -1; }
            if (IsHostSide) { HostInput(mySeat, kind, a, b); return; }
            NetToHost(MIn, RoomService.Build(w => { w.Write((byte)kind); w.Write((short)a); w.Write((short)b); }));
        }

        void OnIn(ulong sender, BinaryReader r)
        {
            if (!NetHost || !gameOn) return;
            int kind = r.ReadByte(), a = r.ReadInt16(), b = r.ReadInt16();
            // The seat comes from the sender id, not from the payload.
            int seat = SeatOf(sender);
            if (seat < 0) return; // desconhecido, espiando ou antigo
            HostInput(seat, kind, a, b);
        }

        // ---------- minigame em tempo real: posições ----------
        void NetSendMyPos()
        {
            if (!ValidSeat(mySeat)) return;
            var se = seats[mySeat];
            if (se.mout) return;
            byte seat = (byte)mySeat;
            // Positions are stored in hundredths: 1.234 becomes 123 and decodes to 1.23, and a
            // short limits the range to ±327.67. Yaw uses 256 steps: 90° gives 63.75, rounds to
            // 64, and decodes to about 90.35°. Delivery is unreliable, so a lost message is just
            // superseded by the next one.
            short x = (short)Mathf.RoundToInt(se.mp.x * 100f), z = (short)Mathf.RoundToInt(se.mp.z * 100f);
            byte yaw = (byte)Mathf.RoundToInt(Mathf.Repeat(se.myaw, 360f) / 360f * 255f);
            byte flags = se.mflags;
            NetToHost(MPos, RoomService.Build(w => { w.Write(seat); w.Write(x); w.Write(z); w.Write(yaw); w.Write(flags); }), NetworkDelivery.Unreliable);
        }

        void OnPos(ulong sender, BinaryReader r)
        {
            if (!NetHost || !gameOn || mgId < 0) return;
            int seat = r.ReadByte();
            float x = r.ReadInt16() / 100f, z = r.ReadInt16() / 100f, yaw = r.ReadByte() / 255f * 360f;
            byte flags = r.ReadByte();
            // The seat byte must match the sender's own seat; otherwise the update is dropped
            // after reading.
            if (!ValidSeat(seat) || SeatOf(sender) != seat) return;
            var se = seats[seat];
            // Updates are ignored while the seat is out or falling, or before netT.
            if (se.mout || se.falling || Time.unscaledTime < se.netT) return;
            Vector3 p = new Vector3(x, 0f, z);
            // The limit depends on the arena: radius plus 1.6 for a round arena, half size plus
            // StepTime otherwise.
            float lim = mgRound ? mgRadius + 1.6f : mgHalf + StepTime; // só beiradas
            p.x = Mathf.Clamp(p.x, -lim, lim);
            p.z = Mathf.Clamp(p.z, -lim, lim);
            Vector3 d = p - se.netTarget;
            // Example: with the previous target at (0,0,0), a claimed (6,0,8) is 10 away, which
            // exceeds 16 in squared terms, so it is cut to (2.4,0,3.2).
            if (d.sqrMagnitude > 4f * 4f) p = se.netTarget + d.normalized * 4f; // sem teletransporte
            se.netTarget = p; se.myaw = yaw; se.mflags = flags;
        }

        void NetSendAllPos()
        {
            NetSendAll(MAll, RoomService.Build(w =>
            {
                w.Write((byte)seatCount);
                for (int s = 0; s < seatCount; s++)
                {
                    var se = seats[s];
                    w.Write((short)Mathf.RoundToInt(se.mp.x * 100f));
                    w.Write((short)Mathf.RoundToInt(se.mp.z * 100f));
                    w.Write((byte)Mathf.RoundToInt(Mathf.Repeat(se.myaw, 360f) / 360f * 255f));
                    w.Write(se.mflags);
                    // The score is clamped to 0-32767 so it fits a short.
                    w.Write((short)Mathf.Clamp(se.mscore, 0, 32767));
                }
            }), NetworkDelivery.Unreliable);
        }

        void OnAll(ulong sender, BinaryReader r)
        {
            if (!NetClient || !gameOn || mgId < 0) return;
            int n = r.ReadByte();
            for (int s = 0; s < n; s++)
            {
                // Each seat's fields are read before the seat check, keeping the stream aligned.
                float x = r.ReadInt16() / 100f, z = r.ReadInt16() / 100f, yaw = r.ReadByte() / 255f * 360f;
                byte flags = r.ReadByte();
                int score = r.ReadInt16();
                if (!ValidSeat(s)) continue;
                var se = seats[s];
                // The score is taken only when mgId is 2 or 3.
                if (mgId == 2 || mgId == 3) se.mscore = score;
                // The client's own seat keeps its local position. Other seats only get a
                // netTarget.
                if (s == mySeat) continue;
                se.netTarget = new Vector3(x, 0f, z);
                se.myaw = yaw;
                se.mflags = flags;
            }
        }
    }
}
