/*
 * Runs co-op sync for a run: the host takes each mate's fixed-layout state blob, and clients take
 * relayed batches of other mates' states; UpdateMates turns both into puppet Fighters. The host
 * streams nearby live monsters to each mate in small unreliable packets, and clients spawn, update
 * and time out mob puppets from them. Clients batch their damage back to the host, which limits it
 * by token buckets, distance and a per-hit cap. Clients keep the damage they sent as "in flight"
 * and subtract it from the hp the host reports. Reward orbs get ids on the host and are mirrored
 * to clients, which only ask to pick; the host grants the pick and broadcasts it so every peer
 * applies the shared rewards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ---- multijogador ----

        void OnState(ulong sender, BinaryReader r)
        {
            // Host only: senders that are unknown or not joined are dropped, as is anything
            // outside a run. Exactly 128 bytes are read and left to StoreState to validate.
            if (!NetHost || !inRun || !mates.TryGetValue(sender, out SMate m) || !m.joined) return;
            StoreState(m, r.ReadBytes(128));
        }
        void OnStates(ulong sender, BinaryReader r)
        {
            // Client only. Layout is a count byte, then per entry an 8-byte id, a length byte and
            // that many state bytes, so each relayed state is at most 255 bytes.
            if (!NetClient || !InRunState) return;
            int n = r.ReadByte();
            for (int k = 0; k < n; k++)
            {
                ulong id = r.ReadUInt64();
                int sz = r.ReadByte();
                byte[] s = r.ReadBytes(sz);
                // The entry is fully read before skipping our own id or an unknown mate, so the
                // reader stays aligned on the next entry.
                if (id == myNetId) continue;
                if (mates.TryGetValue(id, out SMate m)) StoreState(m, s);
            }
        }
        static void StoreState(SMate m, byte[] s)
        {
            // Offsets follow ApplyMateState's sequential read: position 0-11, yaw 12, facing
            // 16-27, flags byte 28, three arm and torso vectors 29-64, hp fraction 65, max hp 69,
            // then level as an int16 at 73. A rejected state leaves the previous one in place.
            if (s == null || s.Length < 75) return;
            Vector3 p = new Vector3(BitConverter.ToSingle(s, 0), BitConverter.ToSingle(s, 4), BitConverter.ToSingle(s, 8));
            if (float.IsNaN(p.x) || float.IsNaN(p.y) || float.IsNaN(p.z) ||
                float.IsInfinity(p.x) || float.IsInfinity(p.z)) return;
            float mh = BitConverter.ToSingle(s, 69);
            // Max hp must lie in 1..1e6, so a garbage blob is refused before it replaces the
            // stored state.
            if (float.IsNaN(mh) || mh < 1f || mh > 1e6f) return;
            // stateNew tells UpdateMates to apply this blob once, and stateTime feeds its 6 s
            // silence timeout. Flag bit 16 set means the mate is dead.
            m.state = s; m.stateNew = true; m.stateTime = Time.unscaledTime;
            m.pos = p; m.alive = (s[28] & 16) == 0; m.maxHp = mh;
            m.lvl = Mathf.Clamp(BitConverter.ToInt16(s, 73), 1, 999);
            // dano causado na run: campo opcional, para não rejeitar estados
            // de clientes mais antigos que não mandam esse campo
            if (s.Length >= 79)
            {
                // Damage is only stored when it is finite and in 0..1e12; otherwise the previous
                // m.dmg stays.
                float d = BitConverter.ToSingle(s, 75);
                if (!float.IsNaN(d) && !float.IsInfinity(d) && d >= 0f && d < 1e12f) m.dmg = d;
            }
        }
        void UpdateMates()
        {
            // A mate whose last state is over 6 s old (unscaled time) loses its puppet: it is
            // taken out of fighters and destroyed. The mate entry stays, so a later state spawns a
            // fresh puppet through the null check below.
            if (root == null) return;                           // cena não está montada/pronta
            float now = Time.unscaledTime;
            foreach (SMate m in mates.Values)
            {
                if (m.state == null || !m.joined) continue;            // ainda não mandou nada
                if (now - m.stateTime > 6f)
                {
                    if (m.f != null) { fighters.Remove(m.f); Destroy(m.f.gameObject); m.f = null; }
                    continue;
                }
                if (m.f == null) m.f = SpawnMatePuppet(m);              // chegou na cena/session
                // stateNew is cleared before applying, so each received blob is applied at most
                // once however often this runs.
                if (m.stateNew) { m.stateNew = false; ApplyMateState(m); }
            }
        }
        Fighter SpawnMatePuppet(SMate m)
        {
            // m.ch is clamped into Chars, so an out-of-range character index falls back to the
            // first or last entry.
            SurvivorsCharacter c = Chars[Mathf.Clamp(m.ch, 0, Chars.Length - 1)];
            var go = new GameObject("Jogador_" + m.name);
            go.transform.SetParent(root, true);
            go.transform.position = m.pos;
            var f = go.AddComponent<Fighter>();
            f.Init(m.name, 0, MatchManager.TeamColors[0], c.NewLookFor(-1, -1), c.weapon, null, false, false);
            f.SetupPuppet();
            // The ulong mate id is narrowed to uint for the fighter's netId.
            f.netId = (uint)m.id;
            f.damageTakenMult = 1f;
            fighters.Add(f);
            // -1 marks "no hp expectation yet" until ApplyMateState records the applied hp.
            m.expectHp = -1f;
            return f;
        }
        void ApplyMateState(SMate m)
        {
            // Reads the blob in the same order as StoreState's offsets. Flag bits: 16 dead, 64
            // sitting (only while alive); bits 1, 32 and 2 are passed straight to ApplyNet.
            Fighter f = m.f; byte[] s = m.state;
            if (f == null || s == null) return;
            using (var r = new BinaryReader(new MemoryStream(s)))
            {
                Vector3 pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float yaw = r.ReadSingle();
                Vector3 fa = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                byte fl = r.ReadByte();
                Vector3 ra = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Vector3 la = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Vector3 ta = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float hpFrac = Mathf.Clamp01(r.ReadSingle()), maxHp = r.ReadSingle();
                bool alive = (fl & 16) == 0;
                // A puppet that died locally is revived as soon as the mate's state says alive
                // again.
                if (alive && !f.IsAlive) f.PuppetRevive();
                f.sitting = alive && (fl & 64) != 0;
                f.maxHp = maxHp;
                f.level = m.lvl;
                // Only the horizontal part of the facing vector is passed as direction, and its y
                // goes as a separate value. Hp is rebuilt from the fraction: 0.5 with max 200
                // gives 100.
                f.ApplyNet(pos, yaw, new Vector3(fa.x, 0f, fa.z), fa.y, (fl & 1) != 0, (fl & 32) != 0,
                    (fl & 2) != 0, ra, la, ta, hpFrac * maxHp, 0, 0, 0, 0, alive);
                m.expectHp = f.IsAlive ? f.hp : -1f;
            }
        }

        // cliente: golpe que o host calculou para nós
        void OnHurt(ulong sender, BinaryReader r)
        {
            // Both fields are read before any check, so an ignored hit still consumes the whole
            // message.
            if (!NetClient) return;
            float dmg = r.ReadSingle();
            uint mobId = r.ReadUInt32();                  // id do inimigo que acertou o golpe
            if (player == null || !player.IsAlive || st == St.Ghost || !InRunState ||
                float.IsNaN(dmg) || dmg <= 0f) return;
            Vector3 kb = Vector3.zero;
            // Knockback of 5 points away from the attacking mob puppet. It is used only when that
            // puppet is known and more than about 0.1 away on Combat.Flat, so a zero vector is
            // never normalized.
            if (mobId != 0 && mobPuppets.TryGetValue(mobId, out Fighter mob) && mob != null)
            {
                Vector3 away = Combat.Flat(player.transform.position - mob.transform.position);
                if (away.sqrMagnitude > 0.01f) kb = away.normalized * 5f;
            }
            // Damage is capped at 5000 per hit; an infinite value also ends up as 5000.
            player.TakeHit(new HitInfo { damage = Mathf.Min(dmg, 5000f), knockback = kb,
                stun = 0.08f, fxColor = new Color(1f, 0.35f, 0.3f) });
        }

        // herói mais próximo de um ponto (host: os mates vivos contam como alvos)
        Fighter NearestHero(Vector3 p, out float dist)
        {
            Fighter best = null; float bd = float.MaxValue;
            // The local player counts unless dead, a ghost or downed. On the host, mates whose
            // puppet is alive, whose reported state is alive and who are not MateDown also count;
            // on a client only the local player can be chosen. With no candidate it returns null
            // and dist 0.
            if (player != null && player.IsAlive && st != St.Ghost && !downed)
            { best = player; bd = Combat.Flat(player.transform.position - p).magnitude; }
            if (NetHost) foreach (SMate m in mates.Values)
                {
                    if (m.f == null || !m.f.IsAlive || !m.alive || MateDown(m)) continue;
                    float d = Combat.Flat(m.f.transform.position - p).magnitude;
                    if (d < bd) { bd = d; best = m.f; }
                }
            dist = best != null ? bd : 0f;
            return best;
        }
        // nº de heróis vivos na luta (host + mates)
        int Heroes()
        {
            // Clients always count one hero, so every Coop multiplier is 1 there.
            if (!NetHost) return 1;
            int n = (player != null && player.IsAlive && st != St.Ghost && !downed) ? 1 : 0;
            foreach (SMate m in mates.Values)
                if (m.f != null && m.f.IsAlive && m.alive && !MateDown(m)) n++;
            // Never below 1, so the multipliers never drop under base. Host plus two live mates
            // gives 3: CoopCount 2.0 and CoopHp 1.5.
            return Mathf.Max(1, n);
        }
        // cada herói extra na partida soma +50% de inimigos
        float CoopCount => NetHost ? 1f + 0.5f * (Heroes() - 1) : 1f;
        // e +25% de vida em cada um deles
        float CoopHp => NetHost ? 1f + 0.25f * (Heroes() - 1) : 1f;
        // e +60% para o chefe por herói extra
        float CoopBoss => NetHost ? 1f + UltPerHit * (Heroes() - 1) : 1f;
        // origem do spawn: um herói vivo sorteado
        Vector3 SpawnOrigin(Vector3 pp)
        {
            // Clients use the given point. The host picks uniformly at random among live heroes
            // through rng, and falls back to pp when none qualify.
            if (!NetHost) return pp;
            List<Vector3> live = new List<Vector3>(4);
            if (player != null && player.IsAlive && st != St.Ghost && !downed) live.Add(player.transform.position);
            foreach (SMate m in mates.Values)
                if (m.f != null && m.f.IsAlive && m.alive && !MateDown(m)) live.Add(m.f.transform.position);
            return live.Count > 0 ? live[rng.Next(live.Count)] : pp;
        }

        // ---- mobs replicados: o host manda nome/pose/dano, o cliente cria marionetes -----

        void HostSendMobs()
        {
            // Mates that haven't joined or haven't sent a state are skipped, because their
            // position is unknown.
            foreach (SMate m in mates.Values)
            {
                if (!m.joined || m.state == null) continue;
                netMobTmp.Clear();
                // The radius is measured from the mate's last reported position. A dead mate
                // spectates, so it gets 400 instead of 80.
                float rad = m.alive ? 80f : 400f;      // morto vira espectador: raio maior
                foreach (Fighter f in fighters)
                    if (f != null && f.isMonster && !f.puppet && f.IsAlive && f.mobId != 0 &&
                        Combat.Flat(f.transform.position - m.pos).magnitude < rad) netMobTmp.Add(f);
                // At most 12 mobs per packet so the count fits one byte: 30 nearby mobs go out as
                // 12, 12 and 6. Delivery is unreliable; ClientMobTimeouts copes with gaps.
                for (int k = 0; k < netMobTmp.Count; k += 12)
                {
                    int from = k, cnt = Mathf.Min(12, netMobTmp.Count - k);
                    byte[] pkt = RoomService.Build(w =>
                    {
                        w.Write((byte)cnt);
                        for (int i = from; i < from + cnt; i++) WriteMob(w, netMobTmp[i]);
                    });
                    NetSend(MMobs, m.id, pkt, NetworkDelivery.Unreliable);
                }
            }
        }
        void WriteMob(BinaryWriter w, Fighter f)
        {
            // Per-mob layout, read back in the same order by OnMobs: uint id, short def id (0
            // without a def), level byte clamped 0..255, position, yaw, velocity, flags byte, nine
            // pose angles only when bit 4 is set, then hp and max hp. That is 44 bytes per mob, or
            // 80 with pose.
            Vector3 p = f.transform.position;
            w.Write(f.mobId);
            w.Write((short)(f.monsterDef != null ? f.monsterDef.id : 0));
            w.Write((byte)Mathf.Clamp(f.level, 0, 255));
            w.Write(p.x); w.Write(p.y); w.Write(p.z);
            // When facing is near zero (squared length up to 1e-3), forward is used to get a
            // defined yaw.
            w.Write(Quaternion.LookRotation(f.facing.sqrMagnitude > 1e-3f ? f.facing : Vector3.forward).eulerAngles.y);
            // Velocity is zero when there is no enabled controller.
            Vector3 v = f.cc != null && f.cc.enabled ? f.cc.velocity : Vector3.zero;
            w.Write(v.x); w.Write(v.y); w.Write(v.z);
            // Flags: 2 grounded, 4 has pose, 8 stunned, 16 warning, 32 listed in minis.
            byte fl = 0;
            if (f.Grounded) fl |= 2;
            if (f.hasPose) fl |= 4;
            if (f.stunTimer > 0f) fl |= 8;
            if (f.warnTimer > 0f) fl |= 16;
            if (minis.Contains(f)) fl |= 32;
            w.Write(fl);
            if (f.hasPose)
            {
                CharacterModel m = f.model;
                Vector3 a = m != null && m.armR != null ? m.armR.localEulerAngles : Vector3.zero;
                Vector3 l = m != null && m.armL != null ? m.armL.localEulerAngles : Vector3.zero;
                Vector3 t = m != null && m.torso != null ? m.torso.localEulerAngles : Vector3.zero;
                w.Write(a.x); w.Write(a.y); w.Write(a.z);
                w.Write(l.x); w.Write(l.y); w.Write(l.z);
                w.Write(t.x); w.Write(t.y); w.Write(t.z);
            }
            w.Write(f.hp); w.Write(f.maxHp);
        }
        void OnMobs(ulong sender, BinaryReader r)
        {
            // Client only. Packets that arrive before the scene root exists or outside a run are
            // dropped whole.
            if (!NetClient || root == null || !InRunState) return;     // chegou tarde: ignora
            int n = r.ReadByte();
            float now = Time.unscaledTime;
            // The camera position sets the 140 radius for spawning new puppets; puppets that
            // already exist keep updating at any distance.
            Vector3 cam = CamPos();
            for (int k = 0; k < n; k++)
            {
                uint id = r.ReadUInt32();
                int did = r.ReadInt16(), lvl = r.ReadByte();
                Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float yaw = r.ReadSingle();
                Vector3 v = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                byte fl = r.ReadByte();
                bool hasPose = (fl & 4) != 0;
                Vector3 a = Vector3.zero, l = Vector3.zero, t = Vector3.zero;
                if (hasPose) { a = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                               l = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                               t = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
                float hp = r.ReadSingle(), maxHp = r.ReadSingle();
                // pacote corrompido: ignora
                if (float.IsNaN(p.x) || float.IsNaN(p.y) || float.IsNaN(p.z) ||
                    float.IsNaN(hp) || float.IsNaN(maxHp) || maxHp <= 0f) continue;
                if (!mobPuppets.TryGetValue(id, out Fighter f) || f == null)
                {
                    if (Combat.Flat(p - cam).magnitude > 140f) continue;   // fora da área: ignora
                    f = SpawnMobPuppet(id, did, lvl, p);
                    if (f == null) continue;
                    // The mini look is applied only when the puppet is created.
                    if ((fl & 32) != 0) { MakeMiniLook(f); minis.Add(f); }
                }
                // Refreshes the 3 s timeout clock, even when the update below is skipped.
                mobSeen[id] = now;
                if (!f.IsAlive)
                {
                    // A puppet killed by local damage under 1.2 s ago stays dead. An older dead
                    // puppet that the host still reports is revived, because the host has reused
                    // or respawned that id.
                    if (now - f.lastHurtTime < 1.2f) continue;   // acabou de levar dano: é uma morte de verdade
                    f.PuppetRevive();                            // acabou de spawnar de novo no host
                }
                // The warning flag keeps warnTimer at 0.2 or more while packets keep reporting it.
                if ((fl & 16) != 0) f.warnTimer = Mathf.Max(f.warnTimer, 0.2f);
                f.maxHp = maxHp;
                // dano local ainda em voo para o host: sem descontar, a vida da
                // marionete voltaria a subir a cada pacote
                inflightSum.TryGetValue(id, out float air);
                // Host hp 100 with 30 damage in flight shows 70. With 120 in flight it shows the
                // floor, min(maxHp, 0.5), so the subtraction alone never brings the puppet to
                // zero.
                float hpSeen = Mathf.Max(Mathf.Min(maxHp, 0.5f), hp - air);
                f.ApplyNet(p, yaw, new Vector3(v.x, 0f, v.z), v.y,
                    (fl & 2) != 0, (fl & 8) != 0, hasPose, a, l, t, hpSeen, 0, 0, 0, 0, true);
                mobExpect[id] = f.hp;
                // The puppet whose id matches bossNetId becomes the local boss reference.
                if (id == bossNetId) boss = f;                   // mesmo chefe do host
            }
        }
        Fighter SpawnMobPuppet(uint id, int defId, int level, Vector3 pos)
        {
            // An unknown def id returns null, and OnMobs then skips that entry.
            MonsterDef d = MonsterDefs.Get(defId);
            if (d == null) return null;
            var go = new GameObject(d.name + " (online)");
            go.transform.SetParent(root, true);
            go.transform.position = pos;
            var f = go.AddComponent<Fighter>();
            f.InitMonster(d, Mathf.Max(1, level), null);
            f.SetupPuppet();
            // In overtime, non-boss puppets get the corrupt look at spawn.
            if (Overtime && !d.boss) MakeCorruptLook(f);
            f.mobId = id;
            fighters.Add(f);
            mobPuppets[id] = f;
            mobExpect.Remove(id);                 // id reutilizado: previsão antiga não vale mais
            return f;
        }
        void RemoveMobPuppet(uint id, float delay)
        {
            // Seen and expected entries are cleared even when no puppet exists, so stale ids don't
            // linger.
            mobSeen.Remove(id);
            mobExpect.Remove(id);
            if (!mobPuppets.TryGetValue(id, out Fighter f)) return;
            mobPuppets.Remove(id);
            // A destroyed Unity object compares equal to null; then only the map entry is dropped.
            if (f == null) return;
            minis.Remove(f); fighters.Remove(f);
            if (f == boss) boss = null;
            // The delay lets an effect on the puppet play first; OnMobGone passes 1.6 s after a
            // shatter.
            Destroy(f.gameObject, delay);
        }
        // cliente: mob sem notícias do host por 3 s → remove a marionete
        void ClientMobTimeouts()
        {
            if (mobSeen.Count == 0) return;
            float now = Time.unscaledTime;
            List<uint> gone = null;
            foreach (KeyValuePair<uint, float> kv in mobSeen)
                if (now - kv.Value > 3f) (gone ?? (gone = new List<uint>())).Add(kv.Key);
            if (gone != null) foreach (uint id in gone) RemoveMobPuppet(id, 0f);
        }

        // host: o mob morreu → some em todos os clientes (com estalo)
        void HostMobGone(Fighter mob)
        {
            // Only the host announces, and only for mobs that have an id, since clients never saw
            // the others.
            if (!NetHost || mob == null || mob.mobId == 0) return;
            uint id = mob.mobId;
            NetSendAll(MMobGone, RoomService.Build(w => { w.Write(id); w.Write(true); }),
                NetworkDelivery.ReliableFragmentedSequenced);
        }
        void OnMobGone(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            uint id = r.ReadUInt32();
            bool boom = r.ReadBoolean();
            mobPuppets.TryGetValue(id, out Fighter f);
            // Shatter, sound and kill happen only for a puppet still alive. One already killed
            // locally just gets removed, with no second effect.
            if (boom && f != null && f.IsAlive)
            {
                Fx.Shatter(f.model, Vector3.up * 4f);
                Sfx.Play(Snd.Poof, 0.5f, 1f, 0.12f);
                f.PuppetKill();
            }
            RemoveMobPuppet(id, boom ? 1.6f : 0f);
        }

        // cliente → host: dano causado nos mobs, em lote por frame
        void ClientFlushHits()
        {
            float now = Time.unscaledTime;
            // Keys are snapshotted so the per-packet closures index a stable list.
            List<uint> ids = new List<uint>(hitsOut.Keys);
            // Up to 200 entries per packet: a ushort count, then uint id and float damage for
            // each, which stays under OnMobHit's limit of 400.
            for (int k = 0; k < ids.Count; k += 200)
            {
                int n = Mathf.Min(200, ids.Count - k), from = k;
                byte[] pkt = RoomService.Build(w =>
                {
                    w.Write((ushort)n);
                    for (int i = from; i < from + n; i++) { w.Write(ids[i]); w.Write(hitsOut[ids[i]]); }
                });
                NetToHost(MMobHit, pkt, NetworkDelivery.ReliableFragmentedSequenced);
            }
            // Each sent amount is queued with its send time and added to the per-id running sum
            // that OnMobs subtracts from host-reported hp.
            foreach (KeyValuePair<uint, float> kv in hitsOut)       // "em voo": dano já dado localmente aguardando confirmação
            {
                inflight.Enqueue(new Inflight { id = kv.Key, dmg = kv.Value, t = now });
                inflightSum.TryGetValue(kv.Key, out float cur);
                inflightSum[kv.Key] = cur + kv.Value;
            }
            hitsOut.Clear();
        }
        void OnMobHit(ulong sender, BinaryReader r)
        {
            // Damage counts only from a joined, alive mate that has a puppet, which becomes the
            // attacker of record.
            if (!NetHost || !inRun || !mates.TryGetValue(sender, out SMate m) || !m.joined ||
                m.f == null || !m.alive) return;                 // morto é espectador: não conta dano
            int n = r.ReadUInt16();
            // An oversized batch is dropped entirely.
            if (n > 400) return;
            // teto do dano aceito por acerto (proporcional ao nível do mate): impede dano
            // simulado/absurdo com id de um inimigo qualquer do mapa
            float maxOne = 900f * (1f + 0.35f * (phase * 3 + stageLevel)) * (1f + 0.1f * m.lvl);
            for (int k = 0; k < n; k++)
            {
                uint id = r.ReadUInt32();
                float dmg = r.ReadSingle();
                // Each entry spends one token even when it is later rejected. Returning stops
                // reading, which is harmless since nothing follows in the message.
                if (m.hitTokens < 1f) return;                // bucket zerado: ignora o resto do lote (o cliente já aplicou a parte dele)
                m.hitTokens--;
                if (float.IsNaN(dmg) || dmg <= 0f) continue;
                Fighter f = null;
                // Linear search over fighters for the real (non-puppet) monster with that id.
                foreach (Fighter g in fighters)
                    if (g != null && g.isMonster && !g.puppet && g.mobId == id) { f = g; break; }
                if (f == null || !f.IsAlive) continue;
                // The 45 limit is measured from the mate's last reported position, not from its
                // puppet.
                if (Combat.Flat(f.transform.position - m.pos).magnitude > 45f) continue;   // longe demais para ter acertado
                f.TakeTrueDamage(Mathf.Min(dmg, maxOne), m.f, Color.white, false);
            }
        }

        // ---- recompensas replicadas: cristal/matéria são coletivos ------------
        // kind: 0 xp, 1 vida, 2 íman, 3 cristal, 4 matéria, 5 equipamento (gear = casa*4+raridade)
        static int OrbKindOf(Orb o) => o.heal ? 1 : o.magnet ? 2 : o.crystal > 0 ? 3 : o.mats > 0 ? 4 : o.gear >= 0 ? 5 : 0;
        /// <summary>
        /// Checks run in the same priority as OrbKindOf, so each kind sends its matching field:
        /// crystal count, material count, gear code, or xp value.
        /// </summary>
        static int OrbVal(Orb o) => o.crystal > 0 ? o.crystal : o.mats > 0 ? o.mats : o.gear >= 0 ? o.gear : o.value;
        void AddOrb(Orb o)          // registra a recompensa com id e, no host, a anuncia aos clientes
        {
            // forceOrbId, set by OnOrbs, makes a mirrored orb reuse the host's id; otherwise ids
            // come from orbSeq, starting at 1, so 0 never names an orb.
            o.id = forceOrbId != 0 ? forceOrbId : ++orbSeq;
            orbs.Add(o);
            if (NetHost) orbsOut.Add(o);
        }
        void HostFlushOrbs()
        {
            if (orbsOut.Count == 0) return;
            // Chunks of 120 orbs: a ushort count, then per orb uint id, kind byte, value short
            // clamped 0..30000, x and z. No height is sent, and an orb without a transform goes
            // out at the origin.
            for (int k = 0; k < orbsOut.Count; k += 120)
            {
                int n = Mathf.Min(120, orbsOut.Count - k), from = k;
                byte[] pkt = RoomService.Build(w =>
                {
                    w.Write((ushort)n);
                    for (int i = from; i < from + n; i++)
                    {
                        Orb o = orbsOut[i];
                        Vector3 p = o.t != null ? o.t.position : Vector3.zero;
                        w.Write(o.id); w.Write((byte)OrbKindOf(o)); w.Write((short)Mathf.Clamp(OrbVal(o), 0, 30000));
                        w.Write(p.x); w.Write(p.z);
                    }
                });
                NetSendAll(MOrbs, pkt, NetworkDelivery.ReliableFragmentedSequenced);
            }
            // Cleared after all chunks, so each announced orb is sent once.
            orbsOut.Clear();
        }
        void OnOrbs(ulong sender, BinaryReader r)
        {
            if (!NetClient || root == null || !InRunState) return;
            int n = r.ReadUInt16();
            for (int k = 0; k < n; k++)
            {
                uint id = r.ReadUInt32();
                int kind = r.ReadByte();
                int val = r.ReadInt16();
                Vector3 p = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
                // Id 0, NaN positions and orbs this client has already asked to pick are skipped,
                // so a picked orb is not recreated before the host's confirmation arrives.
                if (id == 0 || orbPicked.Contains(id) || float.IsNaN(p.x) || float.IsNaN(p.z)) continue;
                // Any AddOrb during the drop below takes this id. The finally resets it to 0 even
                // if a drop throws, so later local orbs go back to orbSeq.
                forceOrbId = id;                       // o orbe nasce com o mesmo id: troca é coerente
                try
                {
                    // Counts are floored at 1 and the gear code at 0.
                    if (kind == 1) DropOrb(p, 0, true);                  // vida
                    else if (kind == 2) DropMagnet(p);                   // íman
                    else if (kind == 3) DropCrystal(p, Mathf.Max(1, val));
                    else if (kind == 4) DropMats(p, Mathf.Max(1, val));
                    else if (kind == 5) DropGearOrb(p, Mathf.Max(0, val));
                    else DropOrb(p, Mathf.Max(1, val));                  // xp
                }
                finally { forceOrbId = 0u; }
            }
        }
        void NetPickOrb(Orb o)      // o cliente só pede o prêmio; quem concede é o host
        {
            // The host grants directly. A client only hides the orb and queues the request; the
            // orb stays in orbs until OnOrbGone removes it.
            if (NetHost) { HostGrantOrb(o, myNetId); return; }
            if (o.t != null) Destroy(o.t.gameObject);
            orbPicksOut.Add(o.id);
            orbPicked.Add(o.id);
        }
        void ClientFlushPicks()
        {
            // Snapshot then clear, so picks added while sending go into the next flush. Each
            // packet holds up to 300 ids.
            List<uint> ids = new List<uint>(orbPicksOut);
            orbPicksOut.Clear();
            for (int k = 0; k < ids.Count; k += 300)
            {
                int n = Mathf.Min(300, ids.Count - k), from = k;
                NetToHost(MOrbPick, RoomService.Build(w =>
                {
                    w.Write((ushort)n);
                    for (int i = from; i < from + n; i++) w.Write(ids[i]);
                }), NetworkDelivery.ReliableFragmentedSequenced);
            }
        }
        void OnOrbPick(ulong sender, BinaryReader r)
        {
            // Only joined, alive mates in a run may pick. A batch over 600 ids is dropped whole.
            if (!NetHost || !inRun || !mates.TryGetValue(sender, out SMate m) || !m.joined || !m.alive) return;
            int n = r.ReadUInt16();
            if (n > 600) return;
            // For 20 s after this mate's magnet was granted, the distance check is skipped.
            bool magnet = Time.unscaledTime < m.magnetUntil;       // o íman que o mate pegou também vale aqui
            for (int k = 0; k < n; k++)
            {
                uint id = r.ReadUInt32();
                if (m.pickTokens < 1f) return;                     // bucket zerado: ignora o resto do lote
                m.pickTokens--;
                int i = orbs.FindIndex(x => x.id == id);
                // Not found means the orb is already granted, for example to another picker who
                // got in first.
                if (i < 0) continue;                              // já pego (corrida entre os dois pedidos)
                Orb o = orbs[i];
                // An orb whose object is gone is purged without a grant.
                if (o.t == null) { orbs.RemoveAt(i); continue; }
                // An orb more than 30 from the mate's last reported position is refused but stays
                // in orbs, so it can still be picked.
                if (!magnet && Combat.Flat(o.t.position - m.pos).magnitude > 30f) continue;   // não estava perto: ignora
                orbs.RemoveAt(i);
                HostGrantOrb(o, sender);
            }
        }
        void HostGrantOrb(Orb o, ulong picker)       // concede uma recompensa a quem pegou e anuncia para todos
        {
            // The position is captured before the object is destroyed, so the broadcast and the
            // reward use where the orb lay.
            Vector3 pos = o.t != null ? o.t.position : Vector3.zero;
            if (o.t != null) Destroy(o.t.gameObject);
            int kind = OrbKindOf(o), val = OrbVal(o);
            uint id = o.id;
            NetSendAll(MOrbGone, RoomService.Build(w =>
            { w.Write(id); w.Write(picker); w.Write((byte)kind); w.Write((short)Mathf.Clamp(val, 0, 30000));
              w.Write(pos.x); w.Write(pos.z); }), NetworkDelivery.ReliableFragmentedSequenced);
            if (kind == 2 && mates.TryGetValue(picker, out SMate mm)) mm.magnetUntil = Time.unscaledTime + 20f;
            // The host applies the reward to itself too, as "mine" only when it was the picker.
            ApplyOrbReward(kind, val, picker == myNetId, pos);
        }
        void OnOrbGone(ulong sender, BinaryReader r)
        {
            if (!NetClient || !InRunState) return;
            uint id = r.ReadUInt32();
            ulong picker = r.ReadUInt64();
            int kind = r.ReadByte(), val = r.ReadInt16();
            Vector3 pos = new Vector3(r.ReadSingle(), 0.5f, r.ReadSingle());
            // The orb may already be gone locally through NetPickOrb's destroy, or may never have
            // been mirrored; the reward is applied either way.
            int i = orbs.FindIndex(x => x.id == id);
            if (i >= 0)
            {
                Orb o = orbs[i];
                if (o.t != null) Destroy(o.t.gameObject);
                orbs.RemoveAt(i);
            }
            // Clears the pending mark so this id no longer blocks OnOrbs.
            orbPicked.Remove(id);
            ApplyOrbReward(kind, val, picker == myNetId, pos);
        }
        // aplica o prêmio de uma coleta: xp, cristal e matéria valem para todos;
        // vida, íman e equipamento só para quem pegou
        void ApplyOrbReward(int kind, int val, bool mine, Vector3 at)
        {
            // Personal rewards need a live, non-ghost local player. Without a player, effects fall
            // back to the orb position.
            bool local = player != null && player.IsAlive && st != St.Ghost;
            Vector3 pp = player != null ? player.transform.position : at;
            switch (kind)
            {
                // XP is gained on every peer from the one broadcast; only the picker hears the
                // coin.
                case 0: GainXp(Mathf.Max(1, val)); if (mine) Sfx.Play(Snd.Coin, 0.25f, 1.6f + UnityEngine.Random.Range(0f, 0.3f)); break;
                case 3: AddCrystals(Mathf.Max(1, val), pp); break;
                // Heals 30% of max hp: 60 for max 200.
                case 1: if (mine && local) { player.Heal(player.maxHp * 0.3f, true); Fx.Text("+vida", pp + Vector3.up * 2.2f, new Color(1f, 0.5f, 0.6f), 0.8f, 1f); } break;
                case 2: if (mine && local) { magnetAll = true; Fx.Text("ÍMÃ!", pp + Vector3.up * 2.4f, Color.white, 1f, 1.2f); } break;
                case 4: AddMats(Mathf.Max(1, val), pp); break;
                // The gear code is split back into val/4 and val%4; code 9 gives 2 and 1.
                case 5: if (mine) GiveGear(val / 4, val % 4, pp); break;
            }
        }
    }
}
