/*
 * Carries the kart session over Netcode named messages in a host–client shape. Clients send the
 * host a hello with their garage choice, clock pings, their own kart state, finish times, events
 * and item uses. The host answers with the start package, pongs, combined states, relayed events
 * and items, finish results and the podium and end signals. Every incoming message passes through
 * NetSafe, which filters by role and sender before the handler reads fields in the exact order the
 * matching writer put them. NetUpdate drives the rest each frame: handler registration, the start
 * and end timers, and throttled state sending. Remote karts are puppets fed by a 16-slot snapshot
 * ring and drawn about 100 ms behind the shared clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;
using U3 = UnityEngine.Vector3;

namespace SelvaNex
{
public partial class KartMode : MonoBehaviour, IHallMode
{
    private void NetRegister()
    {
        var cmm = nm.CustomMessagingManager;
        // Every handler is wrapped in NetSafe, so the role checks, the size limit and parse errors
        // are handled in one place rather than in each On* method.
        void On(string msg, Action<ulong, BinaryReader> handler) =>
            cmm.RegisterNamedMessageHandler(msg, (sender, reader) => NetSafe(handler, sender, reader));
        On(MHello, OnHello);
        On(MStart, OnStart);
        On(MPing, OnPing);
        On(MPong, OnPong);
        On(MState, OnState);
        On(MStates, OnStates);
        On(MEv, OnEv);
        On(MUse, OnUse);
        On(MFin, OnFin);
        On(MFins, OnFins);
        On(MRes, OnRes);
        On(MPodium, OnPodium);
        On(MEnd, OnEnd);
        On(MGone, OnGone);
        // Set only here; NetUpdate retries registration every frame until this is true, and
        // NetEvent and NetUse send nothing before it.
        netHandlers = true;
    }

    private void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
    {
        // Messages that arrive outside an active networked run are dropped before they are read.
        if (!NetOn || !running) return;
        try
        {
            byte[] data = RoomService.Read(reader);
            if (data == null) return;
            // O anfitrião ignora mensagens grandes demais vindas dos outros;
            // o cliente só aceita mensagens do anfitrião.
            if (NetHost && sender != myNetId && data.Length > MaxNetMsg) return;
            // On a client only the server's client id is accepted, so every message a client acts
            // on comes from the host.
            if (NetClient && sender != 0UL) return;
            using var ms = new MemoryStream(data);
            using var br = new BinaryReader(ms);
            // A handler that reads past the end of a short payload throws; the catch below logs it
            // and drops the rest of that message.
            handler(sender, br);
        }
        catch (Exception e) { Debug.LogWarning("[Turbo Arcano] mensagem inválida: " + e.Message); }
    }

    private void NetSend(string msg, ulong to, byte[] data,
        NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
    {
        RoomService.Send(nm, msg, to, data, delivery);
    }
    private void NetSendAll(string msg, byte[] data,
        NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced, ulong except = ulong.MaxValue)
    {
        // The default except value of ulong.MaxValue leaves every mate included unless one has
        // that id; relays pass the original sender so it does not get its own message back.
        foreach (var m in mates.Values)
            if (m.id != except) NetSend(msg, m.id, data, delivery);
    }
    private void NetToHost(string msg, byte[] data,
        NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
    {
        NetSend(msg, NetworkManager.ServerClientId, data, delivery);
    }

    // Quem caiu fora no meio da sessão: o anfitrião tira os pilotos dele;
    // no cliente, a saída do anfitrião encerra a partida.
    private void NetOnDisconnected(ulong id)
    {
        if (!NetOn) return;
        if (NetHost)
        {
            // The host's own disconnect is not handled as a player leaving.
            if (id != myNetId) PlayerGone(id);
        }
        else if (id == NetworkManager.ServerClientId ||
                 (nm != null && id == nm.LocalClientId))
            netDropMsg = netDropMsg ?? "O anfitrião saiu da partida.";
    }

    private void PlayerGone(ulong id)
    {
        // An id with no Mate entry may still own drivers, so those are cleared directly, without
        // touching lineup or telling clients.
        if (!mates.TryGetValue(id, out Mate m)) { RemoveOwner(id); return; }
        mates.Remove(id);
        for (int i = lineup.Count - 1; i >= 0; i--)
            if (!lineup[i].bot && lineup[i].owner == id) lineup.RemoveAt(i);
        // Seats are gathered first because RemoveSeat removes from drivers, which must not change
        // while the foreach walks it.
        var gone = new List<int>();
        foreach (var d in drivers)
            if (!d.bot && d.owner == id) gone.Add(d.seat);
        foreach (int seat in gone)
        {
            RemoveSeat(seat);
            // Each removed seat is announced with its own one-byte MGone message.
            if (NetHost)
                NetSendAll(MGone, RoomService.Build(w => w.Write((byte)seat)),
                    NetworkDelivery.ReliableFragmentedSequenced);
        }
    }

    private void RemoveOwner(ulong id)
    {
        // Walks backwards so RemoveAt does not shift entries not yet visited; the local driver is
        // never removed.
        for (int i = drivers.Count - 1; i >= 0; i--)
            if (!drivers[i].bot && drivers[i].owner == id && drivers[i] != me)
            { drivers[i].Destroy(); drivers.RemoveAt(i); }
    }
    private void RemoveSeat(int seat)
    {
        var d = BySeat(seat);
        // Unknown seats and the local player's own kart are left alone.
        if (d == null || d == me) return;
        d.Destroy();
        drivers.Remove(d);
    }

    private void NetUpdate()
    {
        if (!NetOn) return;
        // A queda da rede vira saída limpa, como qualquer outro motivo de
        // encerrar.
        if (netDropMsg != null)
        {
            string msg = netDropMsg;
            // Cleared before finishing so the exit runs only once, even if NetUpdate is called
            // again.
            netDropMsg = null;
            Debug.Log("[Turbo Arcano] " + msg);
            if (minigame) MinigameFinish(false);
            else HallFinish(false);
            return;
        }
        if (nm == null) nm = NetworkManager.Singleton;
        if (nm == null) return;
        // Registration waits until the manager is listening and has a messaging manager; until
        // then nothing below runs.
        if (!netHandlers && nm.IsListening && nm.CustomMessagingManager != null) NetRegister();
        if (!netHandlers) return;

        float dt = Time.unscaledDeltaTime;

        if (NetClient)
        {
            // Relógio: pings periódicos, mais rápidos até a primeira
            // sincronização.
            netPingT -= dt;
            if (netPingT <= 0f)
            {
                // Before the first pong the client pings every 0.4 s; once synced, every 2 s keeps
                // the offset tracking drift.
                netPingT = clockSynced ? 2f : 0.4f;
                double ct = Time.realtimeSinceStartupAsDouble;
                NetToHost(MPing, RoomService.Build(w => w.Write(ct)),
                    NetworkDelivery.ReliableFragmentedSequenced);
            }
            // The hello goes once, after the garage choice is done and the client is connected;
            // OnStart also sets helloSent, so a start that arrives first suppresses it.
            if (!helloSent && garageReady && nm.IsConnectedClient) NetSendHello();
            // Anfitrião sumiu no meio da montagem: sai com aviso em vez de
            // ficar travado na garagem.
            if (st == St.Joining && Time.unscaledTime - netBeganAt > 60f)
                netDropMsg = "O anfitrião não respondeu.";
        }
        else
        {
            if (!hostStarted)
            {
                // The race starts when the host's garage is ready and every known mate has sent
                // hello, or in any case 22 s after netBeganAt, so one silent client cannot hold
                // the grid.
                bool all = garageReady;
                foreach (var m in mates.Values) if (!m.hello) { all = false; break; }
                if (all || Time.unscaledTime - netBeganAt > 22f)
                {
                    // Forced true so the timeout path counts the host as ready; hostStarted, set
                    // in HostStart, keeps this block from running again.
                    garageReady = true;
                    HostBuildLineup();
                    HostStart(raceTracks[0]);
                }
            }
        }

        // O anfitrião passa os tempos: a prova seguinte, o pódio e, no fim,
        // o aviso de que a sessão acabou (para os clientes também saírem).
        if (NetHost && netEndAt > 0f && Time.unscaledTime >= netEndAt)
        {
            // Disarmed first; only the podium branch re-arms it.
            netEndAt = -1f;
            if (st == St.Results)
            {
                if (!LastRaceOfSession)
                {
                    // Advances to the next entry of raceTracks; clients learn the new index from
                    // the MStart packet.
                    raceIdx++;
                    HostStart(raceTracks[raceIdx]);
                }
                else if (kind == Kind.GrandPrix)
                {
                    NetSendAll(MPodium,
                        RoomService.Build(w => w.Write(true)),
                        NetworkDelivery.ReliableFragmentedSequenced);
                    EnterPodium();
                    // Re-armed so the Podium branch below ends the session ResultsWait seconds
                    // later.
                    netEndAt = Time.unscaledTime + ResultsWait;
                }
                else
                {
                    NetSendAll(MEnd,
                        RoomService.Build(w => w.Write(true)),
                        NetworkDelivery.ReliableFragmentedSequenced);
                    SessionOver();
                }
            }
            else if (st == St.Podium)
            {
                NetSendAll(MEnd,
                    RoomService.Build(w => w.Write(true)),
                    NetworkDelivery.ReliableFragmentedSequenced);
                SessionOver();
            }
            // Returning skips the state send for this frame, whichever branch ran.
            return;
        }

        if (st != St.Race && st != St.Results) return;

        netStateT -= dt;
        if (netStateT > 0f) return;
        // Countdown throttle: at most one state send per NetRate seconds, and leftover time is
        // discarded rather than carried over.
        netStateT = NetRate;

        // The host sends one combined MStates for all karts; a client sends only its own kart.
        if (NetHost) HostSendStates();
        else if (me != null) ClientSendState();
    }

    // Pódio: depois, via NetUpdate, o aviso de fim vai a todos e o
    // anfitrião também sai.
    private void EnterPodium()
    {
        st = St.Podium;
        resultsAt = Time.unscaledTime;
        Sfx.Play(Snd.Victory, 0.8f, 1f, 0f);
    }
    private void SessionOver()
    {
        // Passes true, while the network-drop path in NetUpdate passes false.
        if (minigame) MinigameFinish(true);
        else HallFinish(true);
    }

    // ── mensagens ────────────────────────────────────────────────────
    private void NetSendHello()
    {
        // Set before sending, so a second call cannot send a second hello.
        helloSent = true;
        string name = MyName();
        int veh = selVeh, paint = selPaint;
        // Layout: version 1 as Int32, the name, the vehicle as a byte and the paint as an sbyte so
        // -1 fits; OnHello reads in the same order.
        NetToHost(MHello, RoomService.Build(w => { w.Write(1); w.Write(name ?? "Piloto"); w.Write((byte)veh); w.Write((sbyte)paint); }));
    }
    private void OnHello(ulong sender, BinaryReader r)
    {
        if (!NetHost) return;
        // A version other than 1 drops the hello, so that mate never counts as ready and only the
        // 22 s timeout starts the race.
        if (r.ReadInt32() != 1) return;
        string name = RoomService.Clean(r.ReadString(), 20);
        int veh = Mathf.Clamp(r.ReadByte(), 0, Vehicles.Length - 1);
        // Out-of-range choices are clamped; with 5 vehicles, a vehicle byte of 200 becomes 4, and
        // paint may stay at -1.
        int paint = Mathf.Clamp(r.ReadSByte(), -1, Paints.Length - 1);
        // A hello can create the mate entry, and a repeated hello overwrites the earlier choice.
        if (!mates.TryGetValue(sender, out Mate m)) mates[sender] = m = new Mate { id = sender };
        // An empty or fully cleaned-away name keeps the name the mate already had.
        if (!string.IsNullOrEmpty(name)) m.name = name;
        m.veh = veh; m.paint = paint;
        m.hello = true;
    }

    // Grid definitivo: cada piloto humano com o veículo e a pintura que
    // escolheu; quem não mandou fica com os padrões.
    private void HostBuildLineup()
    {
        // Bots are skipped; a human whose mate never sent hello keeps the seat's current vehicle,
        // paint and name.
        for (int i = 0; i < lineup.Count; i++)
        {
            var s = lineup[i];
            if (s.bot) continue;
            if (s.owner == myNetId)
            { s.veh = selVeh; s.paint = selPaint; }
            else if (mates.TryGetValue(s.owner, out Mate m) && m.hello)
            { s.veh = m.veh; s.paint = m.paint; if (!string.IsNullOrEmpty(m.name)) s.name = m.name; }
            // The updated entry is written back into the list.
            lineup[i] = s;
        }
    }

    private void HostStart(int track)
    {
        hostStarted = true;
        // Start time on the shared clock, 6.2 s ahead: NetNow 100.0 gives go 106.2.
        double go = NetNow + 5.0 + 1.2;
        double hostNow = NetNow;
        var seats = lineup;
        // Settings are copied into locals, so the packet holds their values at call time.
        int k = (int)kind; int ri = raceIdx; int lp = laps; int ccv = cc; bool items = itemsOn;
        NetSendAll(MStart, RoomService.Build(w =>
        {
            // Version, then race settings, each as a single byte, so values above 255 wrap;
            // OnStart clamps most of them on arrival.
            w.Write(1); w.Write((byte)k); w.Write((byte)track); w.Write((byte)ri);
            // hostNow lets a client that has no clock sync yet seed its offset.
            w.Write((byte)lp); w.Write((byte)ccv); w.Write(items); w.Write(go); w.Write(hostNow);
            w.Write((byte)raceTracks.Length);
            foreach (int t in raceTracks) w.Write((byte)t);
            w.Write((byte)seats.Count);
            foreach (var s in seats)
            {
                // Per seat: seat byte, 64-bit owner id, name, bot flag, skill float, vehicle byte,
                // paint and team as sbytes, then the look as JSON or an empty string.
                w.Write((byte)s.seat); w.Write(s.owner); w.Write(s.name ?? "");
                w.Write(s.bot); w.Write(s.skill); w.Write((byte)s.veh); w.Write((sbyte)s.paint);
                w.Write((sbyte)s.team);
                w.Write(s.look != null ? JsonUtility.ToJson(s.look) : "");
            }
            // Exactly eight Grand Prix point values as shorts; OnStart reads the same eight.
            for (int i = 0; i < 8; i++) w.Write((short)gpPoints[i]);
        }));
        // The host begins with the same lineup and go time it just sent.
        BeginRace(track, lineup, go, true);
    }

    private void OnStart(ulong sender, BinaryReader r)
    {
        if (!NetClient) return;
        if (r.ReadInt32() != 1) return;
        // Ranges: kind 0–3, track 0–6, laps 0–9, cc 0–2.
        kind = (Kind)Mathf.Clamp(r.ReadByte(), 0, 3);
        int track = Mathf.Clamp(r.ReadByte(), 0, 6);
        raceIdx = r.ReadByte();
        laps = Mathf.Clamp(r.ReadByte(), 0, 9);
        cc = Mathf.Clamp(r.ReadByte(), 0, 2);
        itemsOn = r.ReadBoolean();
        double go = r.ReadDouble();
        double hostNow = r.ReadDouble();
        // Before any pong, the offset is seeded from the host's send time with no latency
        // correction; OnPong refines it later.
        if (!clockSynced) { clockOffset = hostNow - Time.realtimeSinceStartupAsDouble; }
        int nt = r.ReadByte();
        // At least one slot, so a count of 0 leaves a single entry of track 0.
        int[] tr = new int[Mathf.Max(1, nt)];
        for (int i = 0; i < nt; i++) tr[i] = Mathf.Clamp(r.ReadByte(), 0, 6);
        raceTracks = tr;
        int n = r.ReadByte();
        lineup.Clear();
        for (int i = 0; i < n; i++)
        {
            // Fields are read in the order HostStart wrote them.
            var s = new SeatInfo
            {
                seat = r.ReadByte(), owner = r.ReadUInt64(), name = RoomService.Clean(r.ReadString(), 20),
                bot = r.ReadBoolean(), skill = r.ReadSingle(),
                veh = Mathf.Clamp(r.ReadByte(), 0, Vehicles.Length - 1), paint = r.ReadSByte(),
                team = r.ReadSByte()
            };
            string look = r.ReadString();
            if (!string.IsNullOrEmpty(look))
            {
                // A look that fails to parse is logged, and the seat is still added without it.
                try { s.look = JsonUtility.FromJson<CharacterLook>(look); }
                catch (Exception e) { Debug.LogWarning("[Turbo Arcano] visual inválido: " + e.Message); }
            }
            lineup.Add(s);
        }
        for (int i = 0; i < 8; i++) gpPoints[i] = r.ReadInt16();
        // Marks garage and hello as done, so NetUpdate sends no hello after the start has arrived.
        garageReady = true;
        helloSent = true;
        BeginRace(track, lineup, go, false);
        // A lineup without the local client's seat still starts the race; the client only watches.
        if (me == null) Debug.LogWarning("[Turbo Arcano] você não está na largada (assistindo).");
    }

    private void OnPing(ulong sender, BinaryReader r)
    {
        if (!NetHost) return;
        double t = r.ReadDouble();
        double now = NetNow;
        // Echoes the client's own send time together with the host clock at receipt.
        NetSend(MPong, sender, RoomService.Build(w => { w.Write(t); w.Write(now); }),
            NetworkDelivery.ReliableFragmentedSequenced);
    }
    private void OnPong(ulong sender, BinaryReader r)
    {
        if (!NetClient) return;
        double sent = r.ReadDouble();
        double hostNow = r.ReadDouble();
        double now = Time.realtimeSinceStartupAsDouble;
        // Round trip on the client's clock; negative values or replies over 3 s are discarded.
        float rtt = (float)(now - sent);
        if (rtt < 0f || rtt > 3f) return;
        // Assumes the reply took half the round trip: sent 10.0, received 10.2 and hostNow 50.0
        // give rtt 0.2 and off 50.0 + 0.1 − 10.2 = 39.9.
        double off = hostNow + rtt * 0.5 - now;
        if (!clockSynced)
        {
            clockOffset = off;       // H = now + off  ⇔  H(now) = hostNow + rtt/2
            clockSynced = true;
            bestRtt = rtt;
        }
        else
        {
            // Mantém a amostra da ida e volta mais curta como referência e
            // corrige um pouco a cada retorno dela: o relógio segue reto.
            if (rtt <= bestRtt * 1.5f) clockOffset += (off - clockOffset) * 0.3;
            // The best round trip grows 2% per pong, so an old, unusually fast sample cannot block
            // all new ones: 0.1 becomes 0.102 unless a faster rtt arrives.
            bestRtt = Mathf.Min(bestRtt * 1.02f, rtt);
        }
    }

    private static void WriteDir(BinaryWriter w, U3 v)
    {
        // Each axis becomes a signed byte: clamp to [-1, 1], scale by 127 and round, so 0.7071
        // becomes 90.
        w.Write((sbyte)Mathf.RoundToInt(Mathf.Clamp(v.x, -1f, 1f) * 127f));
        w.Write((sbyte)Mathf.RoundToInt(Mathf.Clamp(v.y, -1f, 1f) * 127f));
        w.Write((sbyte)Mathf.RoundToInt(Mathf.Clamp(v.z, -1f, 1f) * 127f));
    }
    private static U3 ReadDir(BinaryReader r)
    {
        // Only approximately reverses WriteDir (90 gives 0.7087) and does not renormalize; callers
        // normalize.
        return new U3(r.ReadSByte(), r.ReadSByte(), r.ReadSByte()) / 127f;
    }

    private void WriteState(BinaryWriter w, Driver d, double t)
    {
        // Field order here must match ReadState and WriteSnap exactly.
        w.Write((byte)d.seat); w.Write(t);
        w.Write(d.pos.x); w.Write(d.pos.y); w.Write(d.pos.z);
        w.Write(d.vel.x); w.Write(d.vel.y); w.Write(d.vel.z);
        WriteDir(w, d.fwd);
        WriteDir(w, d.up);
        w.Write(d.raceDist);
        // Health goes as a 0–100 percentage: hp 45 of maxHp 60 gives 75; a maxHp below 1 counts as
        // 1, so there is no division by zero.
        w.Write((byte)Mathf.Clamp(Mathf.RoundToInt(d.hp / Mathf.Max(1f, d.maxHp) * 100f), 0, 100));
        w.Write((byte)d.driftLvl);
        w.Write(d.flags);
        w.Write((byte)Mathf.Clamp(d.lives, 0, 9));
        w.Write((byte)Mathf.Clamp(d.kos, 0, 99));
    }

    private static void WriteSnap(BinaryWriter w, int seat, Snap s, byte lives, byte kos)
    {
        // Writes a stored snapshot in the WriteState layout, so the host can relay a remote kart
        // with its original timestamp.
        w.Write((byte)seat); w.Write(s.t);
        w.Write(s.p.x); w.Write(s.p.y); w.Write(s.p.z);
        w.Write(s.v.x); w.Write(s.v.y); w.Write(s.v.z);
        WriteDir(w, s.f); WriteDir(w, s.u);
        w.Write(s.dist); w.Write(s.hp); w.Write(s.lvl); w.Write(s.flags);
        w.Write(lives); w.Write(kos);
    }

    /// <summary>
    /// Reads one WriteState or WriteSnap record; hp stays a percentage byte until UpdatePuppet
    /// scales it back by maxHp.
    /// </summary>
    private static Snap ReadState(BinaryReader r, out int seat, out byte lives, out byte kos)
    {
        seat = r.ReadByte();
        Snap s = default;
        s.t = r.ReadDouble();
        s.p = new U3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        s.v = new U3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        s.f = ReadDir(r);
        s.u = ReadDir(r);
        s.dist = r.ReadSingle();
        s.hp = r.ReadByte();
        s.lvl = r.ReadByte();
        s.flags = r.ReadUInt16();
        lives = r.ReadByte();
        kos = r.ReadByte();
        return s;
    }

    private void ClientSendState()
    {
        var d = me;
        if (d == null || d.go == null) return;
        double t = NetNow;
        // Sent unreliably; a lost state is just replaced by the next one.
        NetToHost(MState, RoomService.Build(w => WriteState(w, d, t)), NetworkDelivery.Unreliable);
    }

    private void OnState(ulong sender, BinaryReader rd)
    {
        if (!NetHost) return;
        var s = ReadState(rd, out int seat, out byte lives, out byte kos);
        var d = BySeat(seat);
        // A state counts only for a puppet seat owned by the client that sent it.
        if (d == null || !d.puppet || d.owner != sender) return;
        PushSnap(d, s);
        d.lives = lives;
        d.kos = kos;
    }

    private void HostSendStates()
    {
        double now = NetNow;
        var payload = RoomService.Build(w =>
        {
            // Counted in a first pass under the same conditions as the write loop below, because
            // the reader relies on this count to know how many records follow.
            int n = 0;
            foreach (var d in drivers)
                if (d.go != null && (!d.puppet || d.snapN > 0)) n++;
            w.Write((byte)n);
            foreach (var d in drivers)
            {
                if (d.go == null) continue;
                // Karts simulated on the host, its own and bots, are written live; puppets relay
                // their newest snapshot at slot (snapHead + 15) % 16, the one before the next
                // write position.
                if (!d.puppet) WriteState(w, d, now);
                else if (d.snapN > 0)
                    WriteSnap(w, d.seat, d.snaps[(d.snapHead + 15) % 16],
                        (byte)Mathf.Clamp(d.lives, 0, 9), (byte)Mathf.Clamp(d.kos, 0, 99));
            }
        });
        NetSendAll(MStates, payload, NetworkDelivery.Unreliable);
    }

    private void OnStates(ulong sender, BinaryReader rd)
    {
        if (!NetClient) return;
        int n = rd.ReadByte();
        for (int i = 0; i < n; i++)
        {
            // Every record is read, even for seats that are skipped, so the stream stays aligned
            // for the next one.
            var s = ReadState(rd, out int seat, out byte lives, out byte kos);
            var d = BySeat(seat);
            if (d != null && d.puppet)
            {
                PushSnap(d, s);
                d.lives = lives;
                d.kos = kos;
            }
        }
    }

    private static void PushSnap(Driver d, Snap s)
    {
        // Late or duplicate packets, judged by timestamp, are dropped, so the ring stays ordered
        // from oldest to newest.
        if (s.t <= d.lastSnapT) return;
        d.lastSnapT = s.t;
        d.snaps[d.snapHead] = s;
        // snapHead is the next slot to write; after 16 pushes the oldest snapshot is overwritten.
        d.snapHead = (d.snapHead + 1) % 16;
        if (d.snapN < 16) d.snapN++;
    }

    // Boneco de um piloto de outra máquina: interpola entre as duas amostras
    // que cercam o passado do relógio (~100 ms) e projeta na pista.
    private void UpdatePuppet(Driver d, float dt)
    {
        if (d.go == null || d.snapN == 0) { ApplyVisual(d, dt, RaceT); return; }
        // Render time sits 100 ms behind the shared clock, so usually two snapshots lie around it.
        double target = NetNow - 0.1f;
        int iN = (d.snapHead + 15) % 16;
        Snap a = d.snaps[iN], b = a;
        bool bracket = false;
        // Checks neighbouring pairs from newest to oldest: with snapHead 3, k = 0 checks slots 1
        // and 2, and k = 1 checks slots 0 and 1.
        for (int k = 0; k < d.snapN - 1; k++)
        {
            int j = (d.snapHead + 15 - k) % 16;
            int i = (d.snapHead + 14 - k) % 16;
            if (d.snaps[i].t <= target && d.snaps[j].t >= target)
            {
                a = d.snaps[i]; b = d.snaps[j]; bracket = true; break;
            }
        }
        if (bracket)
        {
            // With a.t 10.00, b.t 10.05 and target 10.02, span is 0.4: position lies 40% of the
            // way from a to b, and the discrete fields come from a.
            float span = b.t > a.t ? Mathf.Clamp01((float)((target - a.t) / (b.t - a.t))) : 1f;
            // Jumps over 15 m (225 is 15 squared) are not blended; the kart snaps to the nearer
            // sample.
            if ((b.p - a.p).sqrMagnitude > 225f) span = span < 0.5f ? 0f : 1f;   // teleporte (respawn)
            d.pos = U3.Lerp(a.p, b.p, span);
            d.fwd = U3.Slerp(a.f, b.f, span);
            d.up = U3.Slerp(a.u, b.u, span);
            d.vel = U3.Lerp(a.v, b.v, span);
            Snap mix = span < 0.5f ? a : b;
            d.flags = mix.flags; d.raceDist = mix.dist;
            d.hp = mix.hp / 100f * d.maxHp; d.driftLvl = mix.lvl;
            // Flag bit 64 marks a dead kart and 0x1000 one out of battle.
            d.dead = (mix.flags & 64) != 0; d.outOfBattle = (mix.flags & 0x1000) != 0;
        }
        else
        {
            // Sem par (amostra antiga ou só uma): fica na mais nova e,
            // se sumiu, extrapola um pouco pela velocidade.
            var latest = d.snaps[iN];
            // Extrapolation is capped at 0.25 s, and a target older than the newest sample adds
            // nothing.
            float ex = Mathf.Clamp((float)(target - latest.t), 0f, 0.25f);
            d.pos = latest.p + latest.v * ex;
            d.fwd = latest.f; d.up = latest.u; d.vel = latest.v;
            d.flags = latest.flags; d.raceDist = latest.dist;
            d.hp = latest.hp / 100f * d.maxHp; d.driftLvl = latest.lvl;
            d.dead = (latest.flags & 64) != 0; d.outOfBattle = (latest.flags & 0x1000) != 0;
        }
        // Near-zero directions fall back to the world axes before they are normalized.
        if (d.fwd.sqrMagnitude < 0.01f) d.fwd = U3.forward;
        if (d.up.sqrMagnitude < 0.01f) d.up = U3.up;
        d.fwd.Normalize(); d.up.Normalize();
        d.fwdSpeed = U3.Dot(d.vel, d.fwd);
        // The probe argument is true one frame in 15 per kart, staggered by seat.
        bool probe = ((Time.frameCount + d.seat) % 15) == 0;
        d.hitOk = Project(main, d.pos, ref d.hint, out d.hit, probe);
        // Flag 0x0400 marks a finished kart; finishTime keeps any value already set, otherwise it
        // takes the local race time.
        if ((d.flags & 0x0400) != 0 && !d.finished)
        {
            d.finished = true;
            if (d.finishTime <= 0f) d.finishTime = RaceT;
        }
        ApplyVisual(d, dt, RaceT);
    }

    // Efeito localizado (dano recebido, KO, escudo, caixas, projéteis).
    // O anfitrião emite para todos; o cliente manda ao anfitrião, que repassa.
    private void NetEvent(byte ev, int seat, int other, float val)
    {
        if (!NetOn || !netHandlers) return;
        // Layout: event byte, seat byte, other as Int32 and val as a float; OnEv reads in the same
        // order.
        var payload = RoomService.Build(w => { w.Write(ev); w.Write((byte)seat); w.Write(other); w.Write(val); });
        // The host sends straight to every mate; a client goes through the host, whose OnEv relays
        // it.
        if (NetHost) NetSendAll(MEv, payload);
        else NetToHost(MEv, payload);
    }

    private void OnEv(ulong sender, BinaryReader r)
    {
        byte ev = r.ReadByte();
        int seat = r.ReadByte();
        int other = r.ReadInt32();
        float val = r.ReadSingle();
        var d = BySeat(seat);
        if (NetHost)
        {
            // Dano, KO e escudo só valem para o piloto de quem mandou.
            if (ev >= 1 && ev <= 3 && sender != myNetId &&
                (d == null || d.bot || d.owner != sender)) return;
            var payload = RoomService.Build(w => { w.Write(ev); w.Write((byte)seat); w.Write(other); w.Write(val); });
            // Relayed to every mate except the sender.
            NetSendAll(MEv, payload, except: sender);
        }
        // Every receiver, the relaying host included, then applies the event locally.
        switch (ev)
        {
            case 1: // dano no piloto
                if (d != null && d.puppet)
                {
                    // The damage number is shown only when Near reports the kart within 50 units.
                    if (Near(d.pos, 50f))
                        Fx.Text("-" + Mathf.RoundToInt(val), d.pos + d.up * 2.2f,
                            new Color(1f, 0.45f, 0.40f), 1.1f, 0.8f);
                    var from = BySeat(other);
                    if (from != null) from.dmgDealt += val;
                }
                break;
            case 2: // KO: o piloto explodiu
                if (d != null && d.puppet && !d.dead) Explode(d, other, false);
                else if (d != null && d.puppet && battle) // já explodido aqui: só conta o KO de quem acertou
                {
                    var by = BySeat(other);
                    if (by != null && by != d) by.kos++;
                }
                break;
            case 3: // escudo desfeito
                if (d != null && d.puppet) PopShield(d);
                break;
            // The index checks skip out-of-range box and repair numbers; val is stored in back.
            case 4: if (other >= 0 && other < boxes.Count) boxes[other].back = val; break;
            case 5: if (other >= 0 && other < repairs.Count) repairs[other].back = val; break;
            case 6: RemoveProj(other); break;   // projétil removido
        }
    }

    // Item lançado por uma máquina: vai a todas, e cada uma cria o efeito
    // dos pilotos remotos.
    private void NetUse(int it, int seat, int id, int target, U3 pos, U3 fwd)
    {
        if (!NetOn || !netHandlers) return;
        var payload = RoomService.Build(w =>
        {
            // Layout: item kind and seat as bytes, id as Int32, target as an sbyte so -1 fits, the
            // position as floats, then the packed direction.
            w.Write((byte)it); w.Write((byte)seat); w.Write(id); w.Write((sbyte)target);
            w.Write(pos.x); w.Write(pos.y); w.Write(pos.z); WriteDir(w, fwd);
        });
        if (NetHost) NetSendAll(MUse, payload);
        else NetToHost(MUse, payload);
    }

    private void OnUse(ulong sender, BinaryReader r)
    {
        int it = r.ReadByte();
        int seat = r.ReadByte();
        int id = r.ReadInt32();
        int target = r.ReadSByte();
        var pos = new U3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        var fwd = ReadDir(r).normalized;
        var d = BySeat(seat);
        if (NetHost)
        {
            // Any item use from a client must come from a human seat it owns; the host's own pass.
            if (sender != myNetId && (d == null || d.bot || d.owner != sender)) return;
            var payload = RoomService.Build(w =>
            {
                w.Write((byte)it); w.Write((byte)seat); w.Write(id); w.Write((sbyte)target);
                w.Write(pos.x); w.Write(pos.y); w.Write(pos.z); WriteDir(w, fwd);
            });
            NetSendAll(MUse, payload, except: sender);
        }
        // Unknown item kinds are still relayed by the host but are not spawned.
        if (it < 0 || it >= ItemKinds) return;
        // Items of a kart simulated on this machine are not spawned here; a seat with no driver
        // still gets the effect.
        if (d != null && !d.puppet) return;
        SpawnItemEffect(it, seat, id, target, pos, fwd, false);
    }

    private void NetFinish(float t)
    {
        // The client sends only its time; the host works out which seat it belongs to.
        NetToHost(MFin, RoomService.Build(w => w.Write(t)));
    }
    private void OnFin(ulong sender, BinaryReader r)
    {
        if (!NetHost) return;
        float t = r.ReadSingle();
        foreach (var d in drivers)
        {
            // Marks the first unfinished human driver the sender owns; the break keeps each
            // message to one finish.
            if (d.bot || d.owner != sender || d.finished) continue;
            OnFinished(d, t);
            // The host then announces the accepted finish to every mate.
            HostSendFinish(d.seat, t);
            break;
        }
    }
    private void HostSendFinish(int seat, float t)
    {
        NetSendAll(MFins, RoomService.Build(w => { w.Write((byte)seat); w.Write(t); }));
    }
    private void OnFins(ulong sender, BinaryReader r)
    {
        if (!NetClient) return;
        int seat = r.ReadByte();
        float t = r.ReadSingle();
        var d = BySeat(seat);
        // Clients apply the finish time the host decided for that seat.
        if (d != null) OnFinished(d, t);
    }
}
}
