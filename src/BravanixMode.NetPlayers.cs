/*
 * Runs the room's multiplayer: the host admits or refuses joining players, sends each one its
 * gzip-compressed world edits in numbered parts, and broadcasts a roster of names, looks, weapons
 * and levels. Each side packs its player into a fixed 76-byte state several times a second; guests
 * send theirs to the host, which relays every recent state in one message. Received states drive
 * puppet Fighters that UpdateMates creates, rebuilds and poses. Local block edits queue in
 * outEdits and go out in batches. Everything shares the mates dictionary keyed by network id, and
 * the ready flag marks who finished the welcome step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class BravanixMode : MonoBehaviour
    {
        // ---------- eventos de rede ----------

        void OnHello(ulong sender, BinaryReader r)
        {
            // Only the host answers join requests, and its own id is ignored. The reads follow a
            // fixed order: version int, name, look JSON, weapon byte, level short, password.
            if (!NetHost || sender == myNetId) return;
            int v = r.ReadInt32();
            string name = RoomClean(r.ReadString(), TrailerSize);
            string lookJson = r.ReadString();
            int wid = r.ReadByte(), lv = r.ReadInt16();
            string pass = r.ReadString();
            // anda igual ao Avenit: versão, senha e lugar — a recusa vai pelo canal
            // de eventos (empacotado); cortar a conexão na hora só dava timeout mudo
            if (v != 1) { NetDeny(sender, "Versão diferente do jogo: atualize para entrar nesta sala."); return; }
            // An empty roomPass means the room has no password; otherwise the text must match
            // exactly.
            if (roomPass.Length > 0 && pass != roomPass) { NetDeny(sender, "Senha errada."); return; }
            // Counts ready mates plus the host itself. With roomMax 4 and two ready mates, 2 + 1 =
            // 3 is below 4 and the join goes on; a third ready mate makes 4 and the request is
            // refused. Mates still downloading are not ready, so they are not counted.
            int filled = 0; foreach (NetMate other in mates.Values) if (other.ready) filled++;
            if (filled + 1 >= roomMax) { NetDeny(sender, "A sala está cheia."); return; }
            if (world == null) { NetDeny(sender, "O host ainda está abrindo o mundo. Tente de novo."); return; }

            NetMate m;
            // An unready entry for this sender may already exist and is reused. joinedAt is set
            // only on creation, and NetHostKicks measures its 20 s timeout from it.
            if (!mates.TryGetValue(sender, out m)) { m = new NetMate { id = sender, joinedAt = Time.unscaledTime }; mates[sender] = m; }
            // NetSendWelcome sets ready, so a repeated hello after the welcome stops here without
            // resending the world.
            if (m.ready) return; // pedido repetido: já está entrando
            m.name = string.IsNullOrEmpty(name) ? "Aventureiro" : name;
            // Look JSON that is empty, longer than 20000 characters or fails to parse leaves look
            // null, and SpawnMate then uses a random look.
            try { m.look = string.IsNullOrEmpty(lookJson) || lookJson.Length > 20000 ? null : JsonUtility.FromJson<CharacterLook>(lookJson); } catch { m.look = null; }
            // Weapon ids are kept to 0..41 and levels to 1..999. appDirty makes UpdateMates
            // refresh the puppet.
            m.weapon = Mathf.Clamp(wid, 0, 41); m.level = Mathf.Clamp(lv, 1, 999); m.appDirty = true;
            // The welcome comes first because it sets ready, and only ready mates appear in the
            // roster sent next.
            NetSendWelcome(m);
            NetSendRoster();
            Sfx.Play(Snd.Blink, 0.6f, 1.2f);
            if (player != null) Fx.Text(m.name + " entrou na sala!", player.transform.position + Vector3.up * 2.6f, new Color(0.55f, 0.9f, 1f), 0.9f, 2f);
        }

        void NetDeny(ulong who, string reason)
        {
            // aviso empacotado e corte um pouco depois: o cliente lê o que o host
            // escreveu; se a saída for imediata o canal de eventos pode ficar preso
            NetSend(MDeny, who, NetBuild(w => { w.Write(reason ?? ""); }), NetworkDelivery.ReliableSequenced);
            // The disconnect is queued two seconds ahead; NetHostKicks carries it out once that
            // time has passed.
            netKicks.Add(new KeyValuePair<ulong, float>(who, Time.unscaledTime + 2f));
        }

        // host: quem não terminou de entrar em 20 s (travou, desistiu) leva um tchau
        void NetHostKicks()
        {
            float now = Time.unscaledTime;
            // A mate that is neither ready nor holding world data 20 s after joinedAt gets a kick
            // due now, unless one is already queued for its id.
            foreach (NetMate m in mates.Values)
                if (!m.ready && m.worldData == null && now - m.joinedAt > 20f
                    && !netKicks.Exists(k => k.Key == m.id)) netKicks.Add(new KeyValuePair<ulong, float>(m.id, now));
            // Walks backwards so RemoveAt does not skip the entry that moves into the freed slot.
            for (int i = netKicks.Count - 1; i >= 0; i--)
            {
                if (now < netKicks[i].Value) continue;
                ulong id = netKicks[i].Key; netKicks.RemoveAt(i);
                // Disconnects only if the id is still among the server's connected clients.
                // Exceptions are logged so the remaining kicks still run.
                try { if (nm != null && nm.IsServer) foreach (ulong c in nm.ConnectedClientsIds) if (c == id) { nm.DisconnectClient(id); break; } }
                catch (Exception e) { Debug.LogWarning("[Bravanix] expulsar: " + e.Message); }
                NetMate gone;
                // Ready mates are kept in the dictionary here; only entries that were never
                // admitted are removed.
                if (mates.TryGetValue(id, out gone) && !gone.ready) mates.Remove(id);
            }
        }

        void OnDeny(ulong sender, BinaryReader r)
        {
            // The guest only stores the reason in netDropMsg; an empty reason becomes a generic
            // refusal text.
            if (!NetClient) return;
            string reason = r.ReadString();
            netDropMsg = string.IsNullOrEmpty(reason) ? "O host recusou a entrada." : reason;
        }

        void NetSendWelcome(NetMate m)
        {
            byte[] edits;
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true and the GZipStream is disposed before ToArray, so the
                // compressed tail is written into ms before it is read.
                using (GZipStream gz = new GZipStream(ms, CompressionLevel.Fastest, true))
                using (BinaryWriter w = new BinaryWriter(gz)) world.WriteEdits(w);
                edits = ms.ToArray();
            }
            // a mensagem leva só o cabeçalho; o mundo vem em partes logo depois
            m.worldData = edits;
            // Ceiling division. If PartSize were 1000, 2500 bytes would give (2500 + 999) / 1000 =
            // 3 parts.
            m.parts = (edits.Length + PartSize - 1) / PartSize;
            m.sendPart = 0;
            // From here on the mate counts toward the room limit, is listed in the roster, and its
            // states are accepted and relayed.
            m.ready = true;
            // With no Background the guest is told a time of day of 0.3.
            float tod = Background.I != null ? Background.I.timeOfDay : 0.3f;
            string wn = worldName, hn = hostName;
            int sd = seed, gv = genVersion, total = edits.Length, parts = m.parts;
            Vector3 sp = spawn;
            NetSend(MWelcome, m.id, NetBuild(w =>
            {
                // Protocol version 1, which OnWelcome checks first; every field after it must be
                // written in the order OnWelcome reads it.
                w.Write(1);
                w.Write(wn ?? ""); w.Write(sd); w.Write(gv);
                w.Write(sp.x); w.Write(sp.y); w.Write(sp.z);
                w.Write(tod); w.Write(hn ?? "");
                // The header ends with the compressed byte count and the part count. The bytes
                // themselves go out in NetHostSendParts.
                w.Write(total); w.Write(parts); // mapa em pedaços (vem na sequência)
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        void NetHostSendParts()
        {
            foreach (NetMate m in mates.Values)
            {
                if (m.worldData == null) continue;
                // At most two parts per mate per call, which spreads a large world over many
                // calls. sendPart is advanced before the send, and the lambda uses the local idx.
                for (int k = 0; k < 2 && m.sendPart < m.parts; k++)
                {
                    int idx = m.sendPart++, off = idx * PartSize;
                    // The last part can be shorter: with 2500 bytes and PartSize 1000, index 2
                    // gives off 2000 and len 500.
                    int len = Mathf.Min(PartSize, m.worldData.Length - off);
                    byte[] src = m.worldData;
                    NetSend(MPart, m.id, NetBuild(w => { w.Write(idx); w.Write(len); w.Write(src, off, len); }), NetworkDelivery.ReliableFragmentedSequenced);
                }
                // Clearing worldData frees the buffer and makes the check above skip this mate
                // from then on.
                if (m.sendPart >= m.parts) m.worldData = null; // mandou tudo: libera
            }
        }

        void OnWelcome(ulong sender, BinaryReader r)
        {
            // Ignored once a world exists, so a second welcome cannot restart loading.
            if (!NetClient || world != null) return;
            int v = r.ReadInt32();
            if (v != 1) { netDropMsg = "Versão diferente do host: atualizem o jogo."; return; }
            // The generator version is clamped to 1..2 before CreateWorld uses it.
            gWorld = r.ReadString(); gSeed = r.ReadInt32(); gGen = Mathf.Clamp(r.ReadInt32(), 1, 2);
            gSpawn = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); gTod = r.ReadSingle();
            hostName = r.ReadString();
            int total = r.ReadInt32(); gParts = r.ReadInt32();
            // Totals above 200000000 bytes or part counts above 100000 are rejected before
            // anything is allocated.
            if (total < 0 || total > 200000000 || gParts < 0 || gParts > 100000) { netDropMsg = "O mundo recebido é inválido."; return; }
            // gHave records which parts have arrived, so a repeated part is not counted twice in
            // gGot.
            gBuf = new byte[total]; gHave = new bool[gParts]; gGot = 0;
            netStatus = "Recebendo o mundo de " + hostName + "...";
            // A world with no edits has zero parts, so the guest world is built at once.
            if (gParts == 0) NetBuildGuestWorld();
        }

        void OnPart(ulong sender, BinaryReader r)
        {
            if (!NetClient || gBuf == null || world != null) return;
            int idx = r.ReadInt32(), len = r.ReadInt32();
            // Drops indices out of range, parts already received, negative lengths and parts that
            // would run past the buffer end.
            if (idx < 0 || idx >= gParts || gHave[idx] || len < 0 || idx * PartSize + len > gBuf.Length) return;
            byte[] buf = r.ReadBytes(len);
            // Copies buf.Length bytes because ReadBytes can return fewer than requested when the
            // message ends early.
            Buffer.BlockCopy(buf, 0, gBuf, idx * PartSize, buf.Length);
            gHave[idx] = true; gGot++;
            netStatus = "Recebendo o mundo de " + hostName + "...  " + Mathf.RoundToInt(100f * gGot / Mathf.Max(1, gParts)) + "%";
            // Parts can arrive in any order because each is copied to idx * PartSize. Building
            // starts once the number of distinct parts reaches gParts.
            if (gGot >= gParts) NetBuildGuestWorld();
        }

        void NetBuildGuestWorld()
        {
            weaponId = pickWeapon; // a arma escolhida vale na sala também
            // The base world is generated from name, seed and generator version, and the host's
            // edits are then replayed over it.
            CreateWorld(gWorld, gSeed, gGen);
            try
            {
                // With a null or empty buffer ReadEdits is skipped. A decompression error is
                // logged and the guest goes on with the unedited world.
                using (MemoryStream ms = new MemoryStream(gBuf ?? new byte[0]))
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress))
                using (BinaryReader rd = new BinaryReader(gz))
                    if (gBuf != null && gBuf.Length > 0) world.ReadEdits(rd);
            }
            catch (Exception e) { Debug.LogWarning("[Bravanix] mundo do host: " + e.Message); }
            gBuf = null; gHave = null;
            // netApplying makes NetBlockEdited ignore these edits, so edits queued while loading
            // are not sent back out as local ones.
            netApplying = true;
            foreach (NetEdit e in pendingEdits) world.SetFromNet(e.x, e.y, e.z, e.v);
            netApplying = false; pendingEdits.Clear();
            spawn = gSpawn;
            if (Background.I != null) Background.I.timeOfDay = gTod;
            // The start point comes from LoadGuestProgress, which receives the host's spawn.
            Vector3 at = LoadGuestProgress(spawn);
            FinishStart(at);
            netStatus = "";
            // An empty sentApp never equals a key, so NetCheckApp sends the profile on its next
            // call.
            sentApp = "";
        }

        // ---------- roster: look + arma de cada um ----------

        // o local usa: host manda o roster, convidado manda o perfil
        void NetCheckApp()
        {
            if (player == null) return;
            int w = player.weaponId, lv = prog != null ? prog.level : 1;
            // The key joins weapon id and level: weapon 7 at level 12 gives "7:12". A change of
            // name or look alone sends nothing.
            string key = w + ":" + lv;
            if (key == sentApp) return; // só quando mudou arma ou level
            sentApp = key;
            // The host has no entry in mates; it lists itself first in its own roster.
            if (NetHost) { NetSendRoster(); return; } // o próprio host já está no roster
            string look = JsonUtility.ToJson(LoadLook()), wn = LoadName();
            // The field order (name, look, weapon byte, level short) matches what OnApp reads.
            NetToHost(MApp, NetBuild(bw => { bw.Write(wn ?? ""); bw.Write(look ?? ""); bw.Write((byte)Mathf.Clamp(w, 0, 255)); bw.Write((short)lv); }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        void OnApp(ulong sender, BinaryReader r)
        {
            NetMate m;
            // Only ready mates may update their profile.
            if (!NetHost || !mates.TryGetValue(sender, out m) || !m.ready) return;
            string nm2 = RoomClean(r.ReadString(), TrailerSize);
            string lookJson = r.ReadString();
            // An empty name keeps the previous one. An oversized or unparsable look is ignored and
            // the old look stays.
            if (!string.IsNullOrEmpty(nm2)) m.name = nm2;
            try { if (!string.IsNullOrEmpty(lookJson) && lookJson.Length <= 20000) m.look = JsonUtility.FromJson<CharacterLook>(lookJson); } catch { }
            int aw = r.ReadByte(); m.weapon = Mathf.Clamp(aw, 0, 41);
            int lv = r.ReadInt16(); m.level = Mathf.Clamp(lv, 1, 999);
            m.appDirty = true;
            NetSendRoster();   // com o look/nome novos, pra todos que já tinham esse mate
        }

        void NetSendRoster()
        {
            if (!NetHost) return;
            // mate que nunca terminou de chegar (aba fechada na carga) não aparece pra ninguém
            List<NetMate> list = new List<NetMate>();
            // Mates that never became ready are left out of the list.
            foreach (NetMate m in mates.Values) if (m.ready) list.Add(m);
            string myName = LoadName(), myLook = JsonUtility.ToJson(LoadLook());
            int myW = player != null ? player.weaponId : weaponId;
            int myLv = prog != null ? prog.level : 1;
            byte[] p = NetBuild(w =>
            {
                // The count byte includes the host's own entry: three ready mates give 4.
                w.Write((byte)(list.Count + 1));
                // The host's entry always comes first, with its local name, look, weapon and
                // level.
                w.Write(myNetId); w.Write(myName ?? ""); w.Write(myLook ?? "");
                w.Write((byte)Mathf.Clamp(myW, 0, 255)); w.Write((short)myLv);
                foreach (NetMate m in list)
                {
                    w.Write(m.id); w.Write(m.name ?? "");
                    w.Write(m.look != null ? JsonUtility.ToJson(m.look) : "");
                    w.Write((byte)Mathf.Clamp(m.weapon, 0, 255)); w.Write((short)m.level);
                }
            });
            // confiável: a roupa só chega quando muda — sem isso, perder
            // um pacote faltava o Fighter desse mate no cliente
            NetSendAll(MRoster, p, NetworkDelivery.ReliableFragmentedSequenced);
        }

        void OnRoster(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            // On a guest the roster is the full list of who is in the room.
            int n = r.ReadByte();
            HashSet<ulong> listed = new HashSet<ulong>();
            for (int i = 0; i < n; i++)
            {
                ulong id = r.ReadUInt64(); string nm2 = r.ReadString();
                string lookJson = r.ReadString(); int w = r.ReadByte(); int lv = r.ReadInt16();
                // Your own entry's fields are still read so the stream stays aligned; then the
                // entry is skipped.
                if (id == myNetId) continue; // você mesmo: o Fighter local já sabe
                listed.Add(id);
                NetMate m; if (!mates.TryGetValue(id, out m)) { m = new NetMate { id = id }; mates[id] = m; }
                m.name = string.IsNullOrEmpty(nm2) ? "?" : nm2;
                try { m.look = string.IsNullOrEmpty(lookJson) ? null : JsonUtility.FromJson<CharacterLook>(lookJson); } catch { m.look = null; }
                // The level gets only a lower bound of 1 here.
                m.weapon = Mathf.Clamp(w, 0, 41); m.level = Mathf.Max(1, lv);
                m.appDirty = true; // reconstrói (ou cria) no UpdateMates com o estado mais recente
            }
            // quem saiu da sala do host: a estrutura local some junto
            List<ulong> gone = new List<ulong>();
            // Any mate missing from this roster is removed, including entries OnStates created for
            // ids the host no longer lists.
            foreach (KeyValuePair<ulong, NetMate> kv in mates) if (!listed.Contains(kv.Key)) gone.Add(kv.Key);
            foreach (ulong id in gone)
            {
                NetMate m = mates[id];
                // The leave notice appears only for mates that had a visible Fighter.
                if (player != null && m.f != null) Fx.Text(m.name + " saiu da sala", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.8f, 0.6f), 0.9f, 2f);
                DropMatePuppet(m);
                mates.Remove(id);
            }
        }

        void OnBye(ulong sender, BinaryReader r)
        {
            // Like OnDeny, the guest only stores the host's reason, or a default text, in
            // netDropMsg.
            if (!NetClient) return; // aviso de saída: o host fechou a sala
            string reason = r.ReadString();
            netDropMsg = string.IsNullOrEmpty(reason) ? "O host fechou a sala." : reason;
        }

        void OnTime(ulong sender, BinaryReader r)
        {
            // hora do dia do host: só corrige se o relógio local desviou
            if (!NetClient || Background.I == null) return;
            // Repeat wraps the host's value into [0, 1).
            float t = Mathf.Repeat(r.ReadSingle(), 1f);
            // Treats the day as 360 degrees so times across midnight count as close. Host 0.999
            // and local 0.001 are 0.002 apart, under the 0.004 limit, so nothing changes; a
            // straight subtraction would give 0.998.
            if (Mathf.Abs(Mathf.DeltaAngle(t * 360f, Background.I.timeOfDay * 360f)) / 360f > 0.004f) Background.I.timeOfDay = t;
        }

        // ---------- estado: quem você é neste instante (~15 vezes por segundo) ----------

        byte[] NetBuildState()
        {
            Vector3 p = player.transform.position;
            // Speed is the position change times 15, matching about 15 sends per second. A squared
            // length above 900 means more than 30 units per second and is treated as a teleport.
            Vector3 vel = (p - netLastPos) * 15f;
            if (vel.sqrMagnitude > 900f) vel = Vector3.zero; // teleporte (lobby → mapa): não finge um arranco
            netLastPos = p;
            CharacterModel cm = player.model;
            byte held = 0; bool armed = Armed;
            // An item is sent only when unarmed and at least one is left; otherwise held stays 0.
            if (!armed) { byte it = HeldItem; if (it != 0 && Count(it) > 0) held = it; }
            // 76 bytes fixos: posição, yaw, velocidade, flags (byte 28), 3 poses,
            // vida, mergulho, item na mão e arma
            using (MemoryStream ms = new MemoryStream(96))
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                // Byte offsets: position 0, yaw 12, velocity 16, flags 28, right arm 29, left arm
                // 41, torso 53, hp 65, dive byte 69, diveInput 70, held 74, weapon 75, for 76
                // bytes in all.
                w.Write(p.x); w.Write(p.y); w.Write(p.z);
                // A facing of almost zero length falls back to forward, which gives a yaw of 0.
                w.Write(Quaternion.LookRotation(player.facing.sqrMagnitude > 0.001f ? player.facing : Vector3.forward).eulerAngles.y);
                w.Write(vel.x); w.Write(vel.y); w.Write(vel.z);
                // Flag bits: 1 grounded, 2 pose, 8 swimming, 16 dead, 32 stunned, 64 armed.
                byte fl = 0;
                if (player.Grounded) fl |= 1;
                if (player.hasPose) fl |= 2;
                if (player.swimming) fl |= 8;
                // Also marks death when the mode is in St.Dead, even if the fighter still reports
                // alive.
                if (!player.IsAlive || st == St.Dead) fl |= 16;
                if (player.stunTimer > 0f) fl |= 32;
                if (armed) fl |= 0x40;              // armado: o mate mostra a arma
                w.Write(fl);
                Vector3 ra = cm != null && cm.armR != null ? cm.armR.localEulerAngles : Vector3.zero;
                Vector3 la = cm != null && cm.armL != null ? cm.armL.localEulerAngles : Vector3.zero;
                Vector3 to = cm != null && cm.torso != null ? cm.torso.localEulerAngles : Vector3.zero;
                w.Write(ra.x); w.Write(ra.y); w.Write(ra.z);
                w.Write(la.x); w.Write(la.y); w.Write(la.z);
                w.Write(to.x); w.Write(to.y); w.Write(to.z);
                w.Write(player.HpFrac);             // 0..1
                w.Write((byte)(player.diving ? 1 : 0));
                w.Write(player.diveInput);
                w.Write(held);
                w.Write((byte)Mathf.Clamp(player.weaponId, 0, 255));
                w.Flush();
                // ToArray returns only the written bytes, not the 96-byte capacity.
                return ms.ToArray();
            }
        }

        void NetSendState()
        {
            if (NetClient)
            { // convidado: um recado para o host; o host reenvia a todos
                if (player == null) return;
                // A guest sends only its own state; other players' states come back from the host
                // in MStates.
                NetToHost(MState, NetBuildState(), NetworkDelivery.Unreliable); // não confiável: o próximo já vem
                return;
            }
            // The host adds its own state only while it has a player.
            byte[] mine = player != null ? NetBuildState() : null;
            float now = Time.unscaledTime;
            byte[] p = NetBuild(w =>
            {
                int count = (mine != null ? 1 : 0);
                // This count uses the same filter as the writing loop below, so the count byte
                // matches the entries written.
                foreach (NetMate m in mates.Values) if (m.ready && m.state != null && now - m.stateTime < 3f) count++;
                w.Write((byte)count);
                // Each entry is id, length byte, then the state bytes.
                if (mine != null) { w.Write(myNetId); w.Write((byte)mine.Length); w.Write(mine); }
                foreach (NetMate m in mates.Values)
                    if (m.ready && m.state != null && now - m.stateTime < 3f)
                    { w.Write(m.id); w.Write((byte)m.state.Length); w.Write(m.state); }
            });
            NetSendAll(MStates, p, NetworkDelivery.Unreliable);
        }

        void OnState(ulong sender, BinaryReader r)
        {
            NetMate m;
            if (!NetHost || !mates.TryGetValue(sender, out m) || !m.ready) return;
            // ReadBytes(128) returns fewer bytes when the message is shorter, so a 76-byte state
            // arrives whole. Only storing happens here; relaying is left to NetSendState.
            StoreState(m, r.ReadBytes(128)); // um estado de cada vez: o reenvio a todos vem nos ~15 Hz
        }

        void OnStates(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            int n = r.ReadByte();
            for (int i = 0; i < n; i++)
            {
                ulong id = r.ReadUInt64();
                int len = r.ReadByte();
                byte[] s = r.ReadBytes(len);
                // Your own bytes are read before skipping, so the next entry starts in the right
                // place.
                if (id == myNetId) continue; // o seu próprio: o Fighter local já sabe
                NetMate m;
                // An unknown id gets a new entry; its name and look come with a later roster.
                if (!mates.TryGetValue(id, out m)) { m = new NetMate { id = id }; mates[id] = m; }
                StoreState(m, s);
            }
        }

        static void StoreState(NetMate m, byte[] s)
        {
            // estado de 76 bytes (ver NetBuildState); menor que isso é descartado
            if (s == null || s.Length < 76) return;
            Vector3 pos = new Vector3(BitConverter.ToSingle(s, 0), BitConverter.ToSingle(s, 4), BitConverter.ToSingle(s, 8));
            // Rejects positions that are not numbers, and infinite x or z, so a bad packet cannot
            // move the puppet.
            if (float.IsNaN(pos.x) || float.IsNaN(pos.y) || float.IsNaN(pos.z) || float.IsInfinity(pos.x) || float.IsInfinity(pos.z)) return;
            // stateNew tells UpdateMates to apply it. stateTime drives the 3 s freshness checks
            // and the 6 s puppet removal.
            m.state = s; m.stateNew = true; m.stateTime = Time.unscaledTime; m.pos = pos;
            // alive is read from bit 16 of the flags at byte 28; NetAddMobCenters uses it.
            m.alive = (s[28] & 16) == 0; // byte 28: flags
        }

        // mates reconstruídos a partir dos seus bytes: o Fighter de cada um
        // segue o último estado que o dono mandou
        void UpdateMates()
        {
            if (root == null) return;
            float now = Time.unscaledTime;
            foreach (NetMate m in mates.Values)
            {
                if (m.state == null) continue;
                // The host shows only mates that finished joining; a guest shows every mate it has
                // a state for.
                if (NetHost && !m.ready) continue; // host: só quem terminou de entrar
                // After 6 s without a state the puppet is destroyed but the entry stays, and the
                // next state creates a new one.
                if (now - m.stateTime > 6f) { if (m.f != null) DropMatePuppet(m); continue; }
                // cria o Fighter na primeira vez; look/arma novos reconstroem o que já existe
                if (m.f == null) { m.f = SpawnMate(m); m.appDirty = false; }
                else if (m.appDirty)
                {
                    m.appDirty = false;
                    m.f.displayName = m.name; m.f.level = m.level;
                    if (m.look != null) m.f.RebuildModel(m.look);
                    if (m.f.weaponId != m.weapon) m.f.SwitchWeapon(m.weapon);
                    // -999 never equals a value MateHeld is asked for, so the next MateHeld call
                    // rebuilds the held item.
                    m.held = -999; // a peça na mão era do modelo antigo
                }
                // Appearance is refreshed even without a new state; pose and motion only when a
                // new state came in.
                if (!m.stateNew) continue;
                m.stateNew = false;
                ApplyMateState(m);
            }
        }

        Fighter SpawnMate(NetMate m)
        {
            GameObject go = new GameObject("Jogador_" + m.name);
            go.transform.SetParent(root, true);
            go.transform.position = m.pos;
            Fighter f = go.AddComponent<Fighter>();
            // Uses team color 0 and a random look when none was received.
            f.Init(m.name, 0, MatchManager.TeamColors[0], m.look ?? CharacterLook.Random(), Mathf.Clamp(m.weapon, 0, 41), null, false, false);
            f.SetupPuppet();          // quem manda é o estado, não a física
            f.remotePlayer = true;
            // The 64-bit network id is cast to uint for the Fighter.
            f.netId = (uint)m.id;
            f.level = m.level;
            // o anel do time some: o mate não tem time
            Transform ring = f.transform.Find("TeamRing");
            if (ring != null) ring.gameObject.SetActive(false);
            // Registered in fighters; DropMatePuppet removes it again.
            fighters.Add(f);
            m.held = -999; m.heldModel = null;
            return f;
        }

        void DropMatePuppet(NetMate m)
        {
            if (m.f != null) { fighters.Remove(m.f); Destroy(m.f.gameObject); }
            // Resets held to -999 so a Fighter spawned later starts with no held item assumed.
            m.f = null; m.heldModel = null; m.held = -999;
        }

        void ApplyMateState(NetMate m)
        {
            Fighter f = m.f; byte[] s = m.state;
            if (f == null || s == null) return;
            // Reads in exactly the order NetBuildState writes.
            using (BinaryReader r = new BinaryReader(new MemoryStream(s)))
            {
                Vector3 pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float yaw = r.ReadSingle();
                Vector3 vel = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                byte fl = r.ReadByte();
                Vector3 ra = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Vector3 la = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Vector3 to = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float hp = Mathf.Clamp01(r.ReadSingle());
                bool divOn = r.ReadByte() != 0;   // mergulhando
                float diveInput = r.ReadSingle();
                int held = r.ReadByte();
                int wid = Mathf.Clamp((int)r.ReadByte(), 0, 41);
                bool alive = (fl & 16) == 0;
                bool armed = (fl & 64) != 0;
                // Revives a dead puppet whose owner is alive again; death itself goes through the
                // last argument of ApplyNet.
                if (alive && !f.IsAlive) f.PuppetRevive();
                f.swimming = (fl & 8) != 0;
                f.diving = divOn; f.diveInput = diveInput;
                // A weapon change also resets held, because the item in hand belonged to the old
                // weapon.
                if (f.weaponId != wid) { f.SwitchWeapon(wid); m.held = -999; } // a peça na mão era da arma antiga
                // Horizontal and vertical velocity are passed separately, and hp is the fraction
                // times the puppet's maxHp: 0.5 with maxHp 200 gives 100.
                f.ApplyNet(pos, yaw, new Vector3(vel.x, 0f, vel.z), vel.y, (fl & 1) != 0, (fl & 32) != 0, (fl & 2) != 0, ra, la, to, hp * f.maxHp, 0f, 0f, 0f, 0f, alive);
                // An armed mate is asked for -1; otherwise the item byte, where 0 means empty
                // hands.
                MateHeld(m, armed ? -1 : held);
            }
        }

        // o mate segura o item selecionado; armado, mostra a arma
        void MateHeld(NetMate m, int want) // want -1 = armado
        {
            Fighter f = m.f;
            if (f == null || f.model == null) return;
            bool armed = want < 0;
            // holdingTool is updated on every call, before the early return.
            f.holdingTool = !armed;
            // The hand model is rebuilt only when the wanted item changes.
            if (want == m.held) return;
            m.held = want;
            if (m.heldModel != null) { Destroy(m.heldModel.gameObject); m.heldModel = null; }
            Transform sock = f.model.weaponSocket;
            // Both weapon sockets are visible only while armed.
            if (sock != null) sock.gameObject.SetActive(armed);
            if (f.model.weaponSocketL != null) f.model.weaponSocketL.gameObject.SetActive(armed);
            // With want 0 or no socket, nothing is built and the hands stay empty.
            if (want <= 0 || sock == null) return;
            Transform holder = new GameObject("NaMao").transform;
            holder.SetParent(sock.parent, false);
            // The holder copies the socket's local transform under the same parent, so the item
            // sits where the weapon would.
            holder.localPosition = sock.localPosition; holder.localRotation = sock.localRotation; holder.localScale = sock.localScale;
            ArivItems.BuildModel(holder, (byte)want);
            m.heldModel = holder;
        }

        // mates com Fighter vivo
        IEnumerable<Fighter> NetMates()
        {
            // Yields nothing while the network is off.
            if (!NetOn) yield break;
            foreach (NetMate m in mates.Values)
                if (m.f != null && m.f.IsAlive) yield return m.f;
        }

        // host: os mates vivos também servem de centro para as criaturas
        void NetAddMobCenters(List<Vector3> list)
        {
            if (!NetHost) return;
            float now = Time.unscaledTime;
            foreach (NetMate m in mates.Values)
                if (m.ready && m.state != null && m.alive && now - m.stateTime < 3f && list.Count < 9) list.Add(m.pos);
        }

        // host: o mundo também carrega em volta dos mates que estão longe
        void NetWorldCenters()
        {
            if (world == null) return;
            // Cleared on every call, so on a guest, or with no player, the list stays empty.
            world.extraCenters.Clear();
            if (!NetHost || player == null) return;
            float now = Time.unscaledTime;
            Vector3 me = player.transform.position;
            foreach (NetMate m in mates.Values)
                if (m.ready && m.state != null && now - m.stateTime < 3f
                    && Combat.Flat(m.pos - me).magnitude > 40f
                    && world.extraCenters.Count < 8)
                    world.extraCenters.Add(m.pos);
        }

        // ---------- edição do mundo ----------

        // bloco mexido aqui: vira edição para os outros
        void NetBlockEdited(int x, int y, int z)
        {
            // Skips edits while offline, while network edits are being applied (which would echo
            // them back), with no world, or during joining.
            if (!NetOn || netApplying || world == null || st == St.Joining) return;
            outEdits.Add(new NetEdit
            {
                who = myNetId, x = x, y = (byte)Mathf.Clamp(y, 0, 255), z = z,
                v = world.Get(x, y, z)
            });
        }

        static byte[] PackEdits(List<NetEdit> list, int from, int count)
        {
            return NetBuild(w =>
            {
                // The count is a ushort; NetFlushEdits never passes more than 300.
                w.Write((ushort)count);
                for (int i = from; i < from + count; i++)
                {
                    NetEdit e = list[i];
                    // Each record is who, x, y, z and v, in the order the reading side must use.
                    w.Write(e.who); w.Write(e.x); w.Write(e.y); w.Write(e.z); w.Write(e.v);
                }
            });
        }

        void NetFlushEdits()
        {
            if (outEdits.Count == 0) return;
            const int per = 300; // edições por mensagem
            // Splits the queue into messages of up to 300: 650 edits go out as 300, 300 and 50.
            for (int i = 0; i < outEdits.Count; i += per)
            {
                int count = Mathf.Min(per, outEdits.Count - i);
                byte[] p = PackEdits(outEdits, i, count);
                // The host sends edits to everyone; a guest sends them to the host.
                if (NetHost) NetSendAll(MEdit, p, NetworkDelivery.ReliableFragmentedSequenced);
                else NetToHost(MEdit, p, NetworkDelivery.ReliableFragmentedSequenced);
            }
            outEdits.Clear();
        }
    }
}
