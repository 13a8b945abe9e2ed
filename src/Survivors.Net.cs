/*
 * Runs the networked co-op layer of the survivors mode over Netcode's named custom messages, with
 * the host as the authority. Clients send hello, picks, their own state and effects to the host.
 * The host checks them, keeps the roster in `mates` (keyed by client id) and relays lobby, start,
 * state bundles and effects to everyone. Handlers are registered lazily from NetUpdate once the
 * NetworkManager is listening, and every incoming message is filtered through NetSafe. Connection
 * callbacks only set `netDropMsg`, which NetUpdate consumes on the next frame. NetLate runs after
 * gameplay to turn hp changes into hit and hurt reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode
    {
        // ===================================================== registro de mensagens

        void NetRegister()
        {
            // Each handler is wrapped by the local Reg helper so it runs through NetSafe, which
            // means it receives a BinaryReader over the message bytes and its exceptions are
            // caught.
            var mm = nm.CustomMessagingManager;
            void Reg(string msg, Action<ulong, BinaryReader> handler)
            {
                mm.RegisterNamedMessageHandler(msg, (sender, reader) => NetSafe(handler, sender, reader));
            }
            Reg(MHello, OnHello);
            Reg(MDeny, OnDeny);
            Reg(MLobby, OnLobby);
            Reg(MPick, OnPick);
            Reg(MStart, OnStart);
            Reg(MState, OnState);
            Reg(MStates, OnStates);
            Reg(MFx, OnFx);
            Reg(MMobs, OnMobs);
            Reg(MMobGone, OnMobGone);
            Reg(MMobHit, OnMobHit);
            Reg(MHurt, OnHurt);
            Reg(MOrbs, OnOrbs);
            Reg(MOrbPick, OnOrbPick);
            Reg(MOrbGone, OnOrbGone);
            Reg(MRun, OnRun);
            Reg(MStage, OnStage);
            Reg(MChests, OnChests);
            Reg(MChestReq, OnChestReq);
            Reg(MChestOpen, OnChestOpen);
            Reg(MChestNo, OnChestNo);
            Reg(MAltar, OnAltar);
            Reg(MBanner, OnBanner);
            Reg(MEnd, OnEnd);
            Reg(MToLobby, OnToLobby);
            Reg(MBye, OnBye);
            Reg(MAura, OnAura);
            Reg(MRevive, OnRevive);
            Reg(MBeyond, OnBeyond);
            Reg(MTowerReq, OnTowerReq);
            Reg(MTower, OnTower);
            // Once this is set, NetUpdate stops trying to register again, and NetUpdate and
            // NetLate are allowed to do network work.
            netHandlers = true;
        }

        /// <summary>
        /// Gate for every incoming message. It ignores traffic while offline or not running. A null
        /// payload from RoomService.Read is dropped. On the host, oversized payloads from anyone
        /// other than itself are rejected. On a client, anything not from the server id is
        /// rejected, so one peer cannot pose as the host.
        /// </summary>
        void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
        {
            if (!NetOn || !running) return;
            try
            {
                var data = RoomService.Read(reader);
                if (data == null) return;
                // The MaxNetMsg limit applies only on the host and only to other senders, so the
                // host's own loopback messages are never cut.
                if (NetHost && sender != myNetId && data.Length > MaxNetMsg) return;
                if (NetClient && sender != NetworkManager.ServerClientId) return;
                // The reader and its stream are disposed as soon as the handler returns, so a
                // handler must read everything it needs before returning and must not keep `r`.
                using (var r = new BinaryReader(new MemoryStream(data))) handler(sender, r);
            }
            catch (Exception e) { Debug.LogWarning("[Survivors] mensagem inválida: " + e.Message); }
        }

        /// <summary>
        /// The default delivery is reliable, fragmented and sequenced, so payloads larger than one
        /// packet, such as lobby lists and effect batches, still arrive whole and in order.
        /// </summary>
        void NetSend(string msg, ulong to, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            RoomService.Send(nm, msg, to, data, delivery);
        }

        /// <summary>
        /// Sends only to joined mates. `except` lets a relay skip the original sender, and the
        /// default ulong.MaxValue acts as no exclusion. On the host, `mates` never holds the host's
        /// own id, so it does not send to itself.
        /// </summary>
        void NetSendAll(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced, ulong except = ulong.MaxValue)
        {
            foreach (var m in mates.Values)
                if (m.joined && m.id != except) NetSend(msg, m.id, data, delivery);
        }

        /// <summary>
        /// A client always addresses the host through ServerClientId, whatever id the host has
        /// locally.
        /// </summary>
        void NetToHost(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            NetSend(msg, NetworkManager.ServerClientId, data, delivery);
        }

        // ============================================================ conexão

        void NetOnConnected(ulong id)
        {
            // The host records a new connection as an unjoined SMate stamped with `joinedAt`. It
            // becomes joined only after a valid hello, and NetHostKicks drops it after 20 s if no
            // hello arrives.
            if (!NetHost || id == myNetId) return;
            if (!mates.ContainsKey(id))
                mates[id] = new SMate { id = id, joinedAt = Time.unscaledTime };
        }

        /// <summary>
        /// The host removes the leaver, destroys its fighter and rebroadcasts the lobby so clients
        /// prune it too. A client only cares about losing the host or its own connection.
        /// </summary>
        void NetOnDisconnected(ulong id)
        {
            if (!NetOn) return;
            if (NetHost)
            {
                if (id == myNetId) return;
                SMate m;
                if (mates.TryGetValue(id, out m))
                {
                    // Only joined mates get the notice, so connections that never said hello leave
                    // without a message.
                    if (m.joined) Fx.Text(m.name + " saiu da sala", NoticePos(), new Color(1f, 0.8f, UltPerHit), 0.9f, 2f);
                    if (m.f != null)
                    {
                        fighters.Remove(m.f);
                        Destroy(m.f.gameObject);
                    }
                    mates.Remove(id);
                    NetSendLobby();
                }
            }
            else
            {
                // An existing message, such as a denial reason from OnDeny, is kept rather than
                // replaced by the generic one.
                if (id == NetworkManager.ServerClientId || (nm != null && id == nm.LocalClientId))
                    if (netDropMsg == null) netDropMsg = "A sala foi fechada ou a conexão com o host caiu.";
            }
        }

        Vector3 NoticePos()
        {
            // With no player, the notice falls back to a point above the world origin.
            return player != null ? player.transform.position + Vector3.up * PadReach : Vector3.up * PadReach;
        }

        // ====================== núcleo: leitura, envio de mundo, rede dos outros

        void NetUpdate()
        {
            // The order matters. A pending drop is handled first and ends the frame. Then come the
            // client join timeout, lazy manager lookup and handler registration. After that,
            // per-role upkeep runs. Send timers run only while a run is being played.
            if (!NetOn) return;
            // Drop messages set in callbacks are acted on here, outside the Netcode callback. The
            // field is cleared before leaving so the exit happens only once.
            if (netDropMsg != null)
            {
                string msg = netDropMsg;
                netDropMsg = null;
                NetLeaveToRooms(msg);
                return;
            }
            float dt = Time.unscaledDeltaTime;
            if (NetClient && st == St.Joining)
            {
                helloT += dt;
                // `helloT` only grows while Joining. If 45 unscaled seconds pass without a lobby
                // reply, the client gives up.
                if (helloT > 45f) { NetLeaveToRooms("O host não respondeu."); return; }
            }
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            // Registration waits until the manager is listening and exposes a messaging manager.
            // Until then the rest of the update is skipped.
            if (!netHandlers && nm.IsListening && nm.CustomMessagingManager != null) NetRegister();
            if (!netHandlers) return;

            bool playing = player != null && InRunState;
            // o mundo da partida SÓ está aberto aqui — menu, lobby e fim não escrevem
            NetSync.WorldOn = playing && player.IsAlive && st != St.Ghost;
            if (NetClient)
            {
                if (!helloSent && nm.IsConnectedClient)
                {
                    helloSent = true;
                    // `myNetId` is only known once connected. It is set here before the hello goes
                    // out so later self-checks compare against the right id.
                    myNetId = nm.LocalClientId;
                    NetSendHello();
                }
            }
            else
            {
                NetHostKicks();
                foreach (var m in mates.Values)
                {
                    // Per-mate token buckets refill with unscaled time: hits at 160/s capped at
                    // 240, pickups at 60/s capped at 120, requests at 2/s capped at 6. For
                    // example, 0.5 s adds 80 hit tokens, up to the cap.
                    m.hitTokens = Mathf.Min(240f, m.hitTokens + dt * 160f);
                    m.pickTokens = Mathf.Min(120f, m.pickTokens + dt * 60f);
                    m.reqTokens = Mathf.Min(6f, m.reqTokens + dt * 2f);
                }
            }

            if (!playing) return;
            netStateT -= dt;
            // Each timer is reset to a fixed period instead of adding to it, so a long frame
            // causes one send rather than a burst of catch-up sends. State goes out at 15 Hz,
            // effects about every 66 ms, mobs at 10 Hz and run data at 4 Hz.
            if (netStateT <= 0f) { netStateT = 1f / 15f; NetSendState(); }
            netFxT -= dt;
            if (netFxT <= 0f) { netFxT = 0.066f; NetSendFx(); }
            if (NetHost)
            {
                netMobT -= dt;
                if (netMobT <= 0f) { netMobT = 0.1f; HostSendMobs(); }
                netRunT -= dt;
                if (netRunT <= 0f) { netRunT = 0.25f; HostSendRun(); }
                HostFlushOrbs();
            }
            else
            {
                ClientMobTimeouts();
                netPickT -= dt;
                // Queued orb pickups are flushed at most every 50 ms, and only when something is
                // queued.
                if (netPickT <= 0f && orbPicksOut.Count > 0) { netPickT = 0.05f; ClientFlushPicks(); }
            }
            UpdateMates();
        }

        /// <summary>
        /// On a client, each mob puppet's hp is compared with the value seen last frame. Any drop
        /// is added to `hitsOut` for the host, and `inflight` entries are expired. On the host,
        /// each mate fighter's hp drop becomes a hurt report sent back to that client.
        /// </summary>
        void NetLate()
        {
            if (!NetOn || !netHandlers || !InRunState) return;
            float now = Time.unscaledTime;
            if (NetClient)
            {
                foreach (var kv in mobPuppets)
                {
                    var f = kv.Value;
                    if (f == null) continue;
                    float exp;
                    // The first time a puppet is seen, only its hp is recorded as a baseline, so
                    // existing damage is never reported as a hit.
                    if (!mobExpect.TryGetValue(kv.Key, out exp)) { mobExpect[kv.Key] = f.hp; continue; }
                    float loss = exp - f.hp;
                    if (loss > 0.01f)
                    {
                        // A missing key leaves `cur` at 0, so the first loss for a mob starts a
                        // new total.
                        float cur; hitsOut.TryGetValue(kv.Key, out cur);
                        hitsOut[kv.Key] = cur + loss;
                    }
                    mobExpect[kv.Key] = f.hp;
                }
                // Entries older than 0.35 s are expired from the front, stopping at the first
                // younger one. For example, if `inflightSum[7]` is 30 from entries of 10 and 20
                // and the 10 expires, the total becomes 20. It is removed once it drops to 0.01 or
                // less.
                while (inflight.Count > 0 && now - inflight.Peek().t > 0.35f)
                {
                    var v = inflight.Dequeue();
                    float cur;
                    if (inflightSum.TryGetValue(v.id, out cur))
                    {
                        cur -= v.dmg;
                        if (cur <= 0.01f) inflightSum.Remove(v.id); else inflightSum[v.id] = cur;
                    }
                }
                netHitT -= Time.unscaledDeltaTime;
                if (netHitT <= 0f && hitsOut.Count > 0) { netHitT = 0.05f; ClientFlushHits(); }
            }
            else
            {
                foreach (var m in mates.Values)
                {
                    var f = m.f;
                    // A negative `expectHp` means this mate's hp is not being tracked yet, so it
                    // is skipped.
                    if (f == null || m.expectHp < 0f) continue;
                    float loss = m.expectHp - f.hp;
                    if (loss > 0.01f)
                    {
                        m.hurtOut += loss;
                        if (f.lastAttacker != null && f.lastAttacker.isMonster)
                            m.hurtMob = f.lastAttacker.mobId;
                    }
                    m.expectHp = f.hp;
                    if (m.hurtOut > 0.01f && now - m.hurtT > 0.05f)
                    {
                        m.hurtT = now;
                        // The accumulated damage and attacking mob are copied into locals before
                        // `hurtOut` is zeroed, so the lambda writes the sum. Sends are spaced at
                        // least 50 ms apart per mate, and damage keeps accumulating in between.
                        float dmg = m.hurtOut; uint mob = m.hurtMob;
                        m.hurtOut = 0f;
                        NetSend(MHurt, m.id, RoomService.Build(w => { w.Write(dmg); w.Write(mob); }));
                    }
                }
            }
        }

        /// <summary>
        /// Moves this frame's world events from NetSync into `fxOut`. NetSendFx drains the buffer
        /// periodically.
        /// </summary>
        internal void NetGrabFx()
        {
            if (!NetOn || !NetSync.WorldOn) return;
            var ev = NetSync.TakeEvents();
            if (ev == null || ev.Length == 0) return;
            // A batch that would push the buffer past 24000 bytes is dropped whole, not split.
            // That matches the length limit OnFx accepts.
            if (fxOut.Length + ev.Length > 24000) return;        // não cresce sem fim
            fxOut.Write(ev, 0, ev.Length);
        }

        /// <summary>
        /// The payload is the sender id, the length, then the raw event bytes, and the buffer is
        /// cleared after copying. The host sends to all joined clients. A client sends to the host,
        /// which relays it.
        /// </summary>
        void NetSendFx()
        {
            if (fxOut.Length == 0) return;
            byte[] ev = fxOut.ToArray();
            fxOut.SetLength(0);
            ulong me = myNetId;
            byte[] buf = RoomService.Build(w =>
            {
                w.Write(me); w.Write(ev.Length); w.Write(ev);
            });
            // Effects use reliable sequenced delivery, so event batches are replayed in order.
            if (NetHost) NetSendAll(MFx, buf, NetworkDelivery.ReliableFragmentedSequenced);
            else NetToHost(MFx, buf, NetworkDelivery.ReliableFragmentedSequenced);
        }

        /// <summary>
        /// Reads who, then length, then bytes. Lengths outside 1..24000 are discarded before
        /// reading the bytes.
        /// </summary>
        void OnFx(ulong sender, BinaryReader r)
        {
            ulong who = r.ReadUInt64();
            int n = r.ReadInt32();
            if (n <= 0 || n > 24000) return;
            var data = r.ReadBytes(n);
            if (NetHost)
            {
                SMate m;
                if (!mates.TryGetValue(sender, out m) || !m.joined) return;
                // On the host, the claimed id is replaced by the real sender, so a client can only
                // publish effects as itself. The batch is relayed to everyone except the sender,
                // then also replayed locally below.
                who = sender;
                NetSendAll(MFx, RoomService.Build(w => { w.Write(who); w.Write(data.Length); w.Write(data); }),
                    NetworkDelivery.ReliableFragmentedSequenced, sender);
            }
            // The player's own events are never replayed, and nothing is replayed outside a run.
            if (who == myNetId || player == null || !InRunState) return;
            SMate mf;
            if (!mates.TryGetValue(who, out mf) || mf.f == null) return;
            float dist = (mf.f.transform.position - CamPos()).magnitude;
            // Batches from mates farther than CopaSea from the camera are skipped. The distance is
            // passed on to the replay.
            if (dist > CopaSea) return;                              // longe demais nem repete
            using (NetSync.Local())
                WorldMode.ReplayWorldFx((uint)(who + 1ul), data, dist);
        }

        /// <summary>
        /// Hello layout: int protocol 4 (checked by OnHello and OnStart), name, character byte,
        /// password. The name falls back to "Aventureiro".
        /// </summary>
        void NetSendHello()
        {
            string nomeLocal = BravanixMode.LoadName();
            int chLocal = Mathf.Clamp(selChar, 0, Chars.Length - 1);
            NetToHost(MHello, RoomService.Build(w =>
            {
                // A null password is sent as an empty string. It matches a host whose `roomPass`
                // is empty, or any host that skips the check because `roomPass` is empty.
                w.Write(4); w.Write(nomeLocal ?? "Aventureiro"); w.Write((byte)chLocal); w.Write(joinPass ?? "");
            }));
        }

        /// <summary>
        /// Counts joined clients only. On the host the host itself is not in `mates`, so callers
        /// add 1 for it.
        /// </summary>
        int JoinedCount()
        {
            int n = 0;
            foreach (var m in mates.Values) if (m.joined) n++;
            return n;
        }

        /// <summary>
        /// Slot 0 belongs to the host. This returns the lowest free slot from 1 to 3.
        /// </summary>
        int FreeSlot()
        {
            for (int s = 1; s < 4; s++)
            {
                bool used = false;
                foreach (var m in mates.Values) if (m.joined && m.slot == s) { used = true; break; }
                if (!used) return s;
            }
            // When slots 1 to 3 are all taken, 3 is returned again.
            return 3;
        }

        /// <summary>
        /// Checks run in order: version, password, run already in progress, duplicate hello,
        /// capacity. Each failure sends a reason through NetDeny, except a duplicate, which is
        /// silently ignored.
        /// </summary>
        void OnHello(ulong sender, BinaryReader r)
        {
            if (!NetHost || sender == myNetId) return;
            int v = r.ReadInt32();
            string nm2 = RoomService.Clean(r.ReadString(), 24);
            int ch = r.ReadByte();
            string pass = r.ReadString();

            // The version must equal the literal 4 written by NetSendHello.
            if (v != 4)
            {
                NetDeny(sender, "Versão diferente do jogo: atualize para entrar nesta sala.");
                return;
            }
            if (roomPass.Length > 0 && pass != roomPass)
            {
                NetDeny(sender, "Senha errada.");
                return;
            }
            if (inRun)
            {
                NetDeny(sender, "A partida já começou. Espere voltar ao lobby.");
                return;
            }
            SMate m;
            // A hello can arrive before the connection callback. In that case the mate is created
            // here.
            if (!mates.TryGetValue(sender, out m))
                mates[sender] = m = new SMate { id = sender, joinedAt = Time.unscaledTime };
            // A repeated hello from an already joined mate changes nothing and does not
            // rebroadcast the lobby.
            if (m.joined) return;
            // The +1 counts the host. With `roomMax` 4 and two joined clients, 3 < 4 so the
            // newcomer is the fourth player. With three joined clients, 4 >= 4 and the newcomer is
            // refused.
            if (JoinedCount() + 1 >= roomMax)
            {
                NetDeny(sender, "A sala está cheia.");
                return;
            }
            m.name = string.IsNullOrEmpty(nm2) ? "Aventureiro" : nm2;
            m.ch = Mathf.Clamp(ch, 0, Chars.Length - 1);
            m.slot = FreeSlot();
            m.ready = false;
            m.joined = true;
            NetSendLobby();
            Sfx.Play(Snd.Blink, UltPerHit, 1.2f, 0f);
            Fx.Text(m.name + " entrou na sala!", NoticePos(), new Color(0.55f, 0.9f, 1f), 0.9f, 2f);
        }

        /// <summary>
        /// The reason is sent first and the disconnect is scheduled 2 s later, so the client can
        /// receive the message before the link closes.
        /// </summary>
        void NetDeny(ulong who, string reason)
        {
            NetSend(MDeny, who, RoomService.Build(w => w.Write(reason ?? "")));
            // NetHostKicks performs the disconnect once this deadline passes.
            netKicks.Add(new KeyValuePair<ulong, float>(who, Time.unscaledTime + 2f));
        }

        /// <summary>
        /// Connections still unjoined 20 s after arriving are queued for an immediate kick. The
        /// Exists check keeps them from being queued twice.
        /// </summary>
        void NetHostKicks()
        {
            float now = Time.unscaledTime;
            foreach (var m in mates.Values)
            {
                // conectou mas nunca se apresentou/aceitou a versão: sai de cena
                if (!m.joined && now - m.joinedAt > 20f &&
                    !netKicks.Exists(k => k.Key == m.id))
                    netKicks.Add(new KeyValuePair<ulong, float>(m.id, now));
            }
            // Iterating backwards lets RemoveAt run inside the loop. Entries whose time has not
            // come yet are kept.
            for (int i = netKicks.Count - 1; i >= 0; i--)
            {
                if (now < netKicks[i].Value) continue;
                ulong who = netKicks[i].Key;
                netKicks.RemoveAt(i);
                try
                {
                    bool conn = false;
                    if (nm != null && nm.IsServer)
                        foreach (ulong id in nm.ConnectedClientsIds) if (id == who) { conn = true; break; }
                    // DisconnectClient is called only for ids still in ConnectedClientsIds. Errors
                    // are logged so one failed kick does not stop the loop.
                    if (conn) nm.DisconnectClient(who);
                }
                catch (Exception e) { Debug.LogWarning("[Survivors] expulsar: " + e.Message); }
                SMate m;
                // Only unjoined mates are removed here. Joined ones are cleaned up by
                // NetOnDisconnected.
                if (mates.TryGetValue(who, out m) && !m.joined) mates.Remove(who);
            }
        }

        /// <summary>
        /// The reason, or a default if it is empty, is stored and acted on by NetUpdate's leave
        /// path on the next frame.
        /// </summary>
        void OnDeny(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            string reason = r.ReadString();
            netDropMsg = string.IsNullOrEmpty(reason) ? "O host recusou a entrada." : reason;
        }

        /// <summary>
        /// Lobby layout: title, max byte, run flag, entry count including the host, then entries of
        /// (id, name, char byte, ready, slot byte). The host entry comes first with ready true and
        /// slot 0. Map and flag bytes follow the entries.
        /// </summary>
        void NetSendLobby()
        {
            if (!NetHost) return;
            var lista = new List<SMate>();
            foreach (var m in mates.Values)
                if (m.joined) lista.Add(m);
            string title = roomTitle, myName = BravanixMode.LoadName();
            int max = roomMax;
            int myCh = Mathf.Clamp(InRunState ? charIndex : selChar, 0, Chars.Length - 1);
            bool run = inRun;
            int mp = InRunState ? runMap : selMap;
            // Flag byte: difficulty in the low bits, 64 for Bagunca, 128 for short runs. For
            // example, difficulty 2 with short and Bagunca gives 2|128|64 = 194.
            int df = (InRunState ? runDiff : selDiff) | ((InRunState ? runShort : selShort) ? 128 : 0)
                   | (Bagunca ? 64 : 0);
            byte[] b = RoomService.Build(w =>
            {
                w.Write(title ?? ""); w.Write((byte)max); w.Write(run);
                // The count is a single byte, so the host plus clients must stay below 256.
                w.Write((byte)(lista.Count + 1));
                w.Write(myNetId); w.Write(myName ?? ""); w.Write((byte)myCh);
                w.Write(true); w.Write((byte)0);            // host: sempre pronto, slot 0
                foreach (var m in lista)
                {
                    w.Write(m.id); w.Write(m.name ?? ""); w.Write((byte)m.ch);
                    w.Write(m.ready); w.Write((byte)m.slot);
                }
                w.Write((byte)mp); w.Write((byte)df);
            });
            NetSendAll(MLobby, b);
        }

        /// <summary>
        /// The client rebuilds its roster from the host's list, which includes the host. Any mate
        /// not listed is removed and its fighter destroyed.
        /// </summary>
        void OnLobby(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            roomTitle = r.ReadString();
            // Values outside 2..4 are clamped.
            roomMax = Mathf.Clamp(r.ReadByte(), 2, 4);
            r.ReadBoolean();                                 // (run) — o estado local decide
            int n = r.ReadByte();
            var vistos = new HashSet<ulong>();
            for (int i = 0; i < n; i++)
            {
                ulong id = r.ReadUInt64();
                string nm2 = r.ReadString();
                int ch = r.ReadByte();
                bool ready = r.ReadBoolean();
                int slot = r.ReadByte();
                if (id == NetworkManager.ServerClientId) hostName = nm2;
                // The player's own entry only updates `mySlot` and is kept out of `mates` and
                // `vistos`, so it is never pruned as missing.
                if (id == myNetId) { mySlot = slot; continue; }
                vistos.Add(id);
                SMate m;
                if (!mates.TryGetValue(id, out m)) mates[id] = m = new SMate { id = id };
                m.name = string.IsNullOrEmpty(nm2) ? "?" : nm2;
                m.ch = Mathf.Clamp(ch, 0, Chars.Length - 1);
                m.ready = ready; m.slot = slot; m.joined = true;
            }
            var cair = new List<ulong>();
            // Removal candidates are collected first because `mates` cannot be modified while it
            // is being enumerated.
            foreach (var kv in mates) if (!vistos.Contains(kv.Key)) cair.Add(kv.Key);
            foreach (var id in cair)
            {
                var m = mates[id];
                if (InRunState) Fx.Text(m.name + " saiu da sala", NoticePos(), new Color(1f, 0.8f, UltPerHit), 0.9f, 2f);
                if (m.f != null) { fighters.Remove(m.f); Destroy(m.f.gameObject); }
                mates.Remove(id);
            }
            // The trailing map and flag bytes are read only if at least two bytes remain, so a
            // list without them still parses.
            if (r.BaseStream.Position + 2 <= r.BaseStream.Length)
            {
                int mp = r.ReadByte();
                int df = r.ReadByte();
                bool bag = (df & 64) != 0;
                if (bag != Bagunca && !InRunState) { SetBagunca(bag, false); NetSendPick(); }
                lobbyMap = Mathf.Clamp(mp, 0, MapCount - 1);
                // Decoding 194 gives 194&63 = 2 for difficulty, short set and Bagunca set. A
                // Bagunca change is applied only outside a run, and the pick is re-sent
                // afterwards.
                lobbyDiff = Mathf.Clamp(df & 63, 0, 2);
                lobbyShort = (df & 128) != 0;
            }
            // The first lobby message completes the join and clears the status text.
            if (st == St.Joining) { st = St.Lobby; netStatus = ""; Sfx.Play(Snd.Blink, UltPerHit, 1.2f, 0f); }
        }

        /// <summary>
        /// Sends character and ready state to the host, which answers with a fresh lobby.
        /// </summary>
        void NetSendPick()
        {
            if (!NetClient) return;
            int ch = Mathf.Clamp(selChar, 0, Chars.Length - 1);
            bool ready = lobbyReady;
            NetToHost(MPick, RoomService.Build(w => { w.Write((byte)ch); w.Write(ready); }));
        }

        /// <summary>
        /// Ignored from unknown or unjoined senders and during a run. The character is clamped to a
        /// valid index.
        /// </summary>
        void OnPick(ulong sender, BinaryReader r)
        {
            SMate m;
            if (!NetHost || !mates.TryGetValue(sender, out m) || !m.joined || inRun) return;
            m.ch = Mathf.Clamp(r.ReadByte(), 0, Chars.Length - 1);
            m.ready = r.ReadBoolean();
            NetSendLobby();
        }

        /// <summary>
        /// Only clients are checked, since the host is not in `mates`. With no clients it returns
        /// true.
        /// </summary>
        bool AllReady()
        {
            foreach (var m in mates.Values)
                if (m.joined && !m.ready) return false;
            return true;
        }

        /// <summary>
        /// Preconditions: host, not already in a run, in the lobby, every client ready, and the
        /// host's character unlocked. Any failure returns silently.
        /// </summary>
        void HostStartRun()
        {
            if (!NetHost || inRun || st != St.Lobby || !AllReady()) return;
            if (!IsUnlocked(selChar)) return;                        // personagem fechado
            // A locked map falls back to map 0.
            runMap = MapUnlocked(selMap) ? selMap : 0;
            runDiff = selDiff;
            runShort = selShort;

            inRun = true;
            // The seed is in 1..999999 (the int Range excludes its upper bound) and is shared so
            // every peer builds the same map.
            mapSeed = UnityEngine.Random.Range(1, 1000000);
            var lista = new List<SMate>();
            foreach (var m in mates.Values) if (m.joined) lista.Add(m);
            int seed = mapSeed, myCh = selChar, mp = runMap;
            int df = runDiff | (runShort ? 128 : 0) | (Bagunca ? 64 : 0);
            string myName = BravanixMode.LoadName();
            NetSendAll(MStart, RoomService.Build(w =>
            {
                // Start layout: version 4, seed, map byte, flag byte, count, then entries of (id,
                // slot, char, name). The field order differs from the lobby entries. The host
                // entry is first with slot 0.
                w.Write(4); w.Write(seed); w.Write((byte)mp); w.Write((byte)df);
                w.Write((byte)(lista.Count + 1));
                w.Write(myNetId); w.Write((byte)0); w.Write((byte)myCh); w.Write(myName ?? "");
                foreach (var m in lista)
                {
                    w.Write(m.id); w.Write((byte)m.slot); w.Write((byte)m.ch);
                    w.Write(m.name ?? "");
                }
            }));
            // The host starts its own run after sending, then rebroadcasts the lobby so clients
            // see the run flag set.
            mySlot = 0;
            StartRun(myCh);
            NetSendLobby();
        }

        /// <summary>
        /// Accepted only while in the Lobby, so a late or duplicate start is ignored. A version
        /// mismatch leaves through `netDropMsg`.
        /// </summary>
        void OnStart(ulong sender, BinaryReader r)
        {
            if (!NetClient || st != St.Lobby) return;
            int v = r.ReadInt32();
            if (v != 4) { netDropMsg = "Versão diferente do host: atualizem o jogo."; return; }
            int seed = r.ReadInt32();
            int mp = r.ReadByte(), df = r.ReadByte();
            bool bag = (df & 64) != 0;
            if (bag != Bagunca) SetBagunca(bag, false);
            runMap = Mathf.Clamp(mp, 0, MapCount - 1);
            runDiff = Mathf.Clamp(df & 63, 0, 2);
            runShort = (df & 128) != 0;
            int n = r.ReadByte();
            int myCh = selChar;
            for (int i = 0; i < n; i++)
            {
                ulong id = r.ReadUInt64();
                int slot = r.ReadByte();
                int ch = r.ReadByte();
                string nm2 = r.ReadString();
                // The player's own entry supplies `mySlot` and the character the host recorded for
                // it.
                if (id == myNetId) { mySlot = slot; myCh = ch; continue; }
                SMate m;
                if (!mates.TryGetValue(id, out m)) mates[id] = m = new SMate { id = id };
                m.slot = slot; m.ch = Mathf.Clamp(ch, 0, Chars.Length - 1);
                m.name = string.IsNullOrEmpty(nm2) ? "?" : nm2;
                m.joined = true;
            }
            // If that character is locked locally, the client falls back to `selChar`, or to 0 if
            // that is also locked.
            if (!IsUnlocked(myCh)) myCh = IsUnlocked(selChar) ? selChar : 0;
            mapSeed = seed;
            StartRun(myCh);
        }

        // ------------------------------------------------- estado do jogador (→ todos)
        byte[] NetBuildState()
        {
            // Fixed layout: position, yaw, velocity, flag byte, right arm, left arm and torso
            // local euler angles, hp fraction, max hp (at least 1), level as a short clamped to
            // 1..999, then `runDmg`. NetSendState prefixes the length with one byte, so the result
            // must stay under 256 bytes.
            Vector3 p = player.transform.position;
            // Velocity is estimated from the displacement since the last build, times the 15 Hz
            // send rate. For example, 0.2 m moved gives 3 m/s.
            Vector3 vel = (p - netLastPos) * 15f;
            // Speeds above 30 m/s (squared 900) are treated as a jump in position and sent as
            // zero.
            if (vel.sqrMagnitude > 900f) vel = Vector3.zero;            // recarga/teleporte: não chuta o puppet
            netLastPos = p;
            var model = player.model;
            bool alive = player.IsAlive && st != St.Ghost;
            using (var mem = new MemoryStream(96))
            using (var w = new BinaryWriter(mem))
            {
                w.Write(p.x); w.Write(p.y); w.Write(p.z);
                w.Write(Quaternion.LookRotation(player.facing.sqrMagnitude > 0.001f ? player.facing : Vector3.forward).eulerAngles.y);
                w.Write(vel.x); w.Write(vel.y); w.Write(vel.z);
                // Flag bits: 1 grounded, 2 pose, 16 dead or ghost, 32 stunned, 64 downed. Grounded
                // and stunned gives 33.
                byte fl = 0;
                if (player.Grounded) fl |= 1;
                if (player.hasPose) fl |= 2;
                if (!alive) fl |= 16;
                if (player.stunTimer > 0f) fl |= 32;
                if (downed) fl |= 64;
                w.Write(fl);
                // braços/tronco = pose do personagem NESTE frame
                Vector3 ar = model != null && model.armR != null ? model.armR.localEulerAngles : Vector3.zero;
                Vector3 al = model != null && model.armL != null ? model.armL.localEulerAngles : Vector3.zero;
                Vector3 to = model != null && model.torso != null ? model.torso.localEulerAngles : Vector3.zero;
                w.Write(ar.x); w.Write(ar.y); w.Write(ar.z);
                w.Write(al.x); w.Write(al.y); w.Write(al.z);
                w.Write(to.x); w.Write(to.y); w.Write(to.z);
                w.Write(player.HpFrac);
                w.Write(Mathf.Max(1f, player.maxHp));
                w.Write((short)Mathf.Clamp(plvl, 1, 999));
                w.Write(runDmg);
                w.Flush();
                return mem.ToArray();
            }
        }

        /// <summary>
        /// A client sends only its own state to the host, unreliably. The host bundles its own
        /// state with each joined mate's last state received in the past 3 s and sends the bundle
        /// to all clients.
        /// </summary>
        void NetSendState()
        {
            if (player == null) return;
            TrackDamage();                                          // DPS de todo mundo é por dano real
            if (NetClient) { NetToHost(MState, NetBuildState(), NetworkDelivery.Unreliable); return; }
            byte[] mine = NetBuildState();
            float now = Time.unscaledTime;
            byte[] b = RoomService.Build(w =>
            {
                int cont = 1;
                // The counting loop and the writing loop use the same condition and the same
                // `now`, so the count byte matches the entries that follow.
                foreach (var m in mates.Values) if (m.joined && m.state != null && now - m.stateTime < 3.0f) cont++;
                w.Write((byte)cont);
                w.Write(myNetId); w.Write((byte)mine.Length); w.Write(mine);
                foreach (var m in mates.Values)
                    if (m.joined && m.state != null && now - m.stateTime < 3.0f)
                    { w.Write(m.id); w.Write((byte)m.state.Length); w.Write(m.state); }
            });
            NetSendAll(MStates, b, NetworkDelivery.Unreliable);
        }
    }
}
