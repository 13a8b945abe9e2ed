/*
 * Runs ranked PvP on the world server: a queue of group tickets, match invites, live matches and a
 * persistent Elo ranking. PollArena is the driver and throttles itself to one pass every 0.2 s.
 * Tickets in arenaQueue (indexed by arenaTicketOf) are paired each second into ArenaPending
 * invites (arenaPendingOf). When every player accepts, the invite becomes an ArenaLive match
 * (arenaLiveOf) in one of 81 slots. A finished match is rated once by ArenaRate, which sets
 * arenaDirty so the throttled save writes the ranking. HandleArena turns client packets into
 * queue, answer, death, quit, ranking and GM actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // PvP rankeada do servidor: fila, convite, partida e ranking.
    public partial class WorldServer
    {
        // ---------------------------------------------------------- laço
        void PollArena()
        {
            // The ranking is loaded lazily here and in HandleArena, so arenaRank is non-null
            // before ArenaRate or ArenaRec touch it.
            if (arenaRank == null) LoadArenaRank();
            double now = SecNow;
            // Saving is throttled to at most once per ArenaSaveEvery seconds. The flag is cleared
            // before saving, so any later change sets it again and schedules the next save.
            if (arenaDirty && now >= arenaSaveAt) { arenaDirty = false; arenaSaveAt = now + ArenaSaveEvery; SaveArenaRank(); }

            if (now < arenaTickAt) return;
            arenaTickAt = now + 0.2;
            // dt is the real time since the previous pass, capped at 1 s so a stall cannot push
            // outFor or the match timers forward in one jump. For example, passes at 10.0 and
            // 10.25 give 0.25, a 3 s stall gives 1.0, and the very first pass gives 0.
            float dt = arenaLastTick > 0 ? (float)Math.Min(1.0, now - arenaLastTick) : 0f;
            arenaLastTick = now;

            // pênaltis expirados (o Dictionary não admite remover no foreach)
            if (arenaPenalty.Count > 0 && now >= arenaMmAt)
            {
                // The sweep is tied to the matchmaking clock. While the arena is idle arenaMmAt is
                // not advanced, so the sweep then runs on every pass; otherwise it runs about once
                // a second.
                List<string> gone = null;
                foreach (KeyValuePair<string, double> kv in arenaPenalty)
                    if (kv.Value <= now) (gone ?? (gone = new List<string>())).Add(kv.Key);
                if (gone != null) foreach (string k in gone) arenaPenalty.Remove(k);
            }
            // With nothing queued, pending or live, the pass stops here, so the matchmaking clock
            // stays where it is.
            if (arenaQueue.Count == 0 && arenaPendings.Count == 0 && arenaLives.Count == 0) return;

            // Pruning runs before matchmaking so a ticket with an offline member is dropped
            // instead of being matched.
            ArenaPruneGone();
            if (now >= arenaMmAt)
            {
                arenaMmAt = now + 1.0;
                // Each of modes 0, 1 and 2 is matched separately, so tickets of different modes
                // are never combined.
                for (byte m = 0; m < 3; m++) ArenaMatchmake(m, now);
            }
            ArenaTickPendings(now);
            ArenaTickLives(dt, now);
        }

        /// <summary>
        /// This is the gate used before every send and every liveness check: the id must be known
        /// and the client logged in.
        /// </summary>
        bool ArenaOnline(uint id, out Client c) { return byId.TryGetValue(id, out c) && c.loggedIn; }

        // quem saiu do jogo: cancela a fila do grupo ou conta como desistência na partida
        void ArenaPruneGone()
        {
            // The loop walks backwards because ArenaDropTicket removes entries from arenaQueue
            // inside it. worstId stays 0 when every member is online, so player ids are expected
            // to be nonzero.
            for (int i = arenaQueue.Count - 1; i >= 0; i--)
            {
                ArenaTicket t = arenaQueue[i];
                uint worstId = 0;
                foreach (uint id in t.ids)
                    if (!ArenaOnline(id, out Client c)) { worstId = id; break; }
                if (worstId != 0)
                {
                    ArenaDropTicket(t);
                    foreach (uint id in t.ids)
                        if (ArenaOnline(id, out Client c)) SendArenaStatus(c, "Alguém do grupo saiu do jogo: a fila foi cancelada.");
                }
            }
            // In a running match, any player not yet marked as left who is now offline is counted
            // as having left.
            foreach (ArenaLive l in arenaLives)
                foreach (ArenaCore.P p in l.core.players)
                    if (!p.left && !ArenaOnline(p.id, out Client c)) l.core.Left(p.id);
        }

        /// <summary>
        /// An id is unmapped only while it still points at this ticket, so a newer ticket for the
        /// same player is left intact.
        /// </summary>
        void ArenaDropTicket(ArenaTicket t)
        {
            arenaQueue.Remove(t);
            foreach (uint id in t.ids)
                if (arenaTicketOf.TryGetValue(id, out ArenaTicket cur) && cur == t) arenaTicketOf.Remove(id);
        }

        // faixa de diferença aceita: ±150 +15/s, teto 800; e a partir de 2 min “entra na arena que tiver primeiro”
        static float ArenaRange(double waited) { return waited >= 120 ? 5000f : Mathf.Min(800f, 150f + 15f * (float)waited); }

        /// <summary>
        /// Greedy matching for one mode. Each unused ticket, oldest first, acts as an anchor and
        /// collects the other unused tickets within rating range, closest first. It then fills two
        /// sides with exactly need players each, without splitting a group. If the sides cannot be
        /// filled, nothing is marked used and the next anchor is tried.
        /// </summary>
        void ArenaMatchmake(byte mode, double now)
        {
            int need = ArenaPvp.TeamSize(mode);
            List<ArenaTicket> queued = new List<ArenaTicket>();
            foreach (ArenaTicket t in arenaQueue) if (t.mode == mode) queued.Add(t);
            if (queued.Count == 0) return;
            queued.Sort(delegate (ArenaTicket a, ArenaTicket b) { return a.since.CompareTo(b.since); }); // FIFO: os mais antigos primeiro
            int qSum = 0;
            foreach (ArenaTicket t in queued) qSum += t.ids.Count;
            // If all queued players of this mode together are fewer than two full teams, no match
            // can form.
            if (qSum < need * 2) return;                                         // nem com todo mundo na fila fecha

            HashSet<ArenaTicket> used = new HashSet<ArenaTicket>();
            foreach (ArenaTicket anchor in queued)
            {
                if (used.Contains(anchor)) continue;
                // The range widens with waiting time. An anchor that waited 20 s accepts ±450; at
                // 60 s the result is capped at 800; from 120 s on the range is 5000.
                float range = ArenaRange(now - anchor.since);
                List<ArenaTicket> near = new List<ArenaTicket>();
                foreach (ArenaTicket t in queued)
                {
                    if (t == anchor || used.Contains(t)) continue;
                    // The larger of the two ranges is used, so a candidate that has waited long
                    // can match a newly queued anchor.
                    float r = Mathf.Max(range, ArenaRange(now - t.since));
                    if (Mathf.Abs(t.avg - anchor.avg) <= r) near.Add(t);
                }
                // Candidates are tried closest rating first, so the nearest tickets fill the sides
                // before farther ones.
                near.Sort(delegate (ArenaTicket a, ArenaTicket b) { return Mathf.Abs(a.avg - anchor.avg).CompareTo(Mathf.Abs(b.avg - anchor.avg)); });
                List<ArenaTicket> a0 = new List<ArenaTicket> { anchor };
                List<ArenaTicket> a1 = new List<ArenaTicket>();
                // s0/c0 and s1/c1 are each side's player-weighted average rating, because each
                // ticket adds avg times its size.
                int c0 = anchor.ids.Count, c1 = 0;               // contagem de jogadores por lado
                float s0 = anchor.avg * anchor.ids.Count, s1 = 0f;// soma das médias por lado
                foreach (ArenaTicket t in near)
                {
                    if (c0 == need && c1 == need) break;
                    int size = t.ids.Count;
                    bool f0 = c0 + size <= need, f1 = c1 + size <= need;
                    // A ticket too large for the space left on both sides is skipped. For example,
                    // with need 3, a group of 2 cannot join sides holding 2 and 3.
                    if (!(f0 || f1)) continue;
                    // A ticket goes to side 0 only if it fits there and either does not fit side
                    // 1, or side 1 is non-empty and side 0 has the lower average. Since c1 starts
                    // at 0, the first ticket that fits side 1 goes to side 1. Traced with need 2
                    // and solo players: anchor 1200 on side 0, then 1100 to side 1, then 1000 to
                    // side 1 because 1200 is not below 1100, then 1300 fits only side 0.
                    bool to0 = f0 && (!f1 || (c1 > 0 && s0 / Mathf.Max(1, c0) < s1 / Mathf.Max(1, c1)));
                    if (to0) { a0.Add(t); c0 += size; s0 += t.avg * size; } else { a1.Add(t); c1 += size; s1 += t.avg * size; }
                }
                if (c0 != need || c1 != need) continue;
                foreach (ArenaTicket t in a0) used.Add(t);
                foreach (ArenaTicket t in a1) used.Add(t);
                // The outer loop walks the local queued list, so ArenaCreatePending can remove
                // tickets from arenaQueue inside it.
                ArenaCreatePending(mode, a0, a1, now);
            }
        }

        void ArenaCreatePending(byte mode, List<ArenaTicket> A, List<ArenaTicket> B, double now)
        {
            // The deadline is 10.6 s away, but ArenaSendFound subtracts 0.6 from it. Clients are
            // therefore shown 10 s, while the server waits an extra 0.6 s for late answers.
            ArenaPending p = new ArenaPending { id = arenaNextId++, mode = mode, map = (byte)wrng.Next(3), until = now + 10.0 + 0.6 };
            p.teamA.AddRange(A); p.teamB.AddRange(B);
            foreach (ArenaTicket t in p.All)
            {
                // The ticket objects leave the queue but stay inside the pending, so a cancel can
                // requeue them with their original since.
                ArenaDropTicket(t);
                foreach (uint id in t.ids) arenaPendingOf[id] = p;
            }
            arenaPendings.Add(p);
            ArenaSendFound(p, 0);
            Log($"[arena] partida encontrada {ArenaPvp.ModeNames[mode]} #{p.id} ({ArenaPvp.MapNames[p.map]})");
        }

        /// <summary>
        /// Counts players, not tickets; acceptance is complete when this many ids have said yes.
        /// </summary>
        int ArenaPendingCount(ArenaPending p)
        {
            int n = 0;
            foreach (ArenaTicket t in p.All) n += t.ids.Count;
            return n;
        }

        // o recado do convite a quem está online (cada um vê o que é seu: “yes” marca o seu e a contagem)
        void ArenaSendFound(ArenaPending p, byte state, uint only = 0, byte onlyState = 0)
        {
            // total and yes are taken once for the whole send and written as bytes. left is
            // computed with the same 0.6 s offset used in ArenaCreatePending.
            int total = ArenaPendingCount(p), yes = p.yes.Count;
            float left = Mathf.Max(0f, (float)(p.until - SecNow - 0.6));
            foreach (ArenaTicket t in p.All)
                foreach (uint id in t.ids)
                {
                    // With only set, just that player is sent a message, with onlyState. Otherwise
                    // every member is sent state. mine is worked out for each recipient.
                    if (only != 0 && id != only) continue;
                    if (!ArenaOnline(id, out Client c)) continue;
                    bool mine = p.yes.Contains(id);
                    byte st = only != 0 ? onlyState : state;
                    SendSocial(c, 83, w =>
                    {
                        w.Write(p.id);
                        w.Write(p.mode);
                        w.Write(p.map);
                        w.Write(left);
                        w.Write((byte)total);
                        w.Write((byte)yes);
                        w.Write(mine);
                        w.Write(st);
                    });
                }
        }

        void ArenaAnswer(Client c, int pid, bool accept)
        {
            // Answers that do not match the player's current invite id are ignored, so a late
            // reply to a cancelled invite has no effect.
            if (!arenaPendingOf.TryGetValue(c.id, out ArenaPending p) || p.id != pid) return;
            // A decline cancels the invite at once, with the decliner as the player at fault.
            if (!accept) { ArenaCancelPending(p, new HashSet<uint> { c.id }); return; }
            p.yes.Add(c.id);
            // The match starts on the answer that brings the yes count up to the player count.
            // Earlier answers only refresh everyone's counter.
            if (p.yes.Count >= ArenaPendingCount(p)) ArenaStartLive(p);
            else ArenaSendFound(p, 0);
        }

        // convites com alguém fora do jogo ou com o prazo vencido são cancelados
        void ArenaTickPendings(double now)
        {
            // The loop walks backwards because ArenaCancelPending removes the invite from
            // arenaPendings.
            for (int i = arenaPendings.Count - 1; i >= 0; i--)
            {
                ArenaPending p = arenaPendings[i];
                HashSet<uint> bad = new HashSet<uint>();
                foreach (ArenaTicket t in p.All)
                    foreach (uint id in t.ids) if (!ArenaOnline(id, out Client c)) bad.Add(id);
                // Offline members cancel the invite with disconnected set, so nobody gets a
                // penalty for it.
                if (bad.Count > 0) { ArenaCancelPending(p, bad, true); continue; }
                if (now < p.until) continue;
                HashSet<uint> no = new HashSet<uint>();
                // At the deadline, everyone who has not accepted is counted as at fault.
                foreach (ArenaTicket t in p.All) foreach (uint id in t.ids) if (!p.yes.Contains(id)) no.Add(id);
                ArenaCancelPending(p, no);
            }
        }

        /// <summary>
        /// First the invite is removed and its players are unmapped. Then each ticket is handled by
        /// itself: a group with any member at fault is dropped from matchmaking, and every other
        /// group goes back into the queue unchanged.
        /// </summary>
        void ArenaCancelPending(ArenaPending p, HashSet<uint> bad, bool disconnected = false)
        {
            arenaPendings.Remove(p);
            foreach (ArenaTicket t in p.All)
                foreach (uint id in t.ids)
                    if (arenaPendingOf.TryGetValue(id, out ArenaPending cur) && cur == p) arenaPendingOf.Remove(id);

            double now = SecNow;
            foreach (ArenaTicket t in p.All)
            {
                bool grupoCaiu = false;
                foreach (uint id in t.ids) if (bad.Contains(id)) grupoCaiu = true;
                if (grupoCaiu)
                {
                    // esse grupo não vai para a arena: não volta para a fila; quem foi o motivo (não aceitou) apanha pênalti
                    foreach (uint id in t.ids)
                        if (ArenaOnline(id, out Client c))
                        {
                            bool saiu = bad.Contains(id);
                            // A 60 s penalty is stored under the player's Key. It applies only to
                            // the member at fault, only for a refusal or timeout rather than a
                            // disconnect, and only when that member is solo or the group leader.
                            // Offline members get neither the penalty nor the message.
                            if (saiu && !disconnected && (t.ids.Count == 1 || id == t.leader)) arenaPenalty[Key(c)] = now + 60;
                            ArenaSendFound(p, 3, id, 3);
                            SendArenaStatus(c, saiu ? "Você não aceitou a partida." : "Alguém do seu grupo não aceitou a partida: a fila foi cancelada.");
                        }
                    continue;
                }
                // outros grupos voltam para a frente da fila, no lugar que tinham
                arenaQueue.Add(t);
                foreach (uint id in t.ids) arenaTicketOf[id] = t;
                foreach (uint id in t.ids)
                    if (ArenaOnline(id, out Client c))
                    {
                        ArenaSendFound(p, 2, id, 2);
                        SendArenaStatus(c, "Alguém não aceitou a partida. Você voltou para a frente da fila.");
                    }
            }
        }

        // um dos 81 espaços de arena que não está em uso (-1 se todos ocupados)
        int ArenaFreeSlot()
        {
            HashSet<int> used = new HashSet<int>();
            foreach (ArenaLive l in arenaLives) used.Add(l.core.slot);
            // The scan starts at a random slot and wraps around. With off 79 it tries 79, 80, 0, 1
            // and so on, returning -1 only when all 81 are taken.
            int off = wrng.Next(81);
            for (int k = 0; k < 81; k++)
            {
                int s = (off + k) % 81;
                if (!used.Contains(s)) return s;
            }
            return -1;
        }

        void ArenaStartLive(ArenaPending p)
        {
            // The pending is removed before the slot check; if no slot is free, its tickets go
            // back to the queue below.
            arenaPendings.Remove(p);
            foreach (ArenaTicket t in p.All)
                foreach (uint id in t.ids)
                    if (arenaPendingOf.TryGetValue(id, out ArenaPending cur) && cur == p) arenaPendingOf.Remove(id);
            int slot = ArenaFreeSlot();
            if (slot < 0)
            {
                // todas as instâncias ocupadas: a fila espera (não é erro do jogador)
                foreach (ArenaTicket t in p.All)
                {
                    // When no slot is free, every ticket is requeued with its original since, so
                    // the whole match can form again on a later pass.
                    arenaQueue.Add(t);
                    foreach (uint id in t.ids) arenaTicketOf[id] = t;
                    foreach (uint id in t.ids)
                        if (ArenaOnline(id, out Client c))
                        {
                            ArenaSendFound(p, 2, id, 2);
                            SendArenaStatus(c, "Todas as arenas estão ocupadas. Você continua na fila.");
                        }
                }
                return;
            }
            double now = SecNow;
            ArenaCore core = new ArenaCore { id = p.id, slot = slot, mode = p.mode, map = p.map, phase = 0, phaseLeft = 15f, changed = true };
            for (int team = 0; team < 2; team++)
            {
                // seat counts only the players actually added, so a team's indices stay contiguous
                // even when a member is skipped.
                byte seat = 0;                                                   // posição do jogador dentro do time
                foreach (ArenaTicket t in team == 0 ? p.teamA : p.teamB)
                {
                    float espera = (float)(now - t.since);
                    // This is an exponential moving average, updated once per ticket rather than
                    // once per player. With an average of 30 s and a ticket that waited 80 s, it
                    // becomes 30·0.8 + 80·0.2 = 40.
                    arenaWaitAvg[p.mode] = arenaWaitAvg[p.mode] * 0.8f + espera * 0.2f;     // média da espera daquele modo
                    foreach (uint id in t.ids)
                        if (ArenaOnline(id, out Client c))
                        {
                            string key = Key(c);
                            ArenaAppInfo(c, out int lvl, out int cls);
                            // A class outside 0–254, including the -1 default, is stored as 255,
                            // which ArenaRate treats as unknown.
                            core.players.Add(new ArenaCore.P
                            {
                                id = id, name = c.name, key = key, team = (byte)team, idx = seat++,
                                rating = ArenaRatingOf(key, p.mode), level = lvl, cls = (byte)(cls < 0 || cls > 254 ? 255 : cls)
                            });
                        }
                }
            }
            ArenaLive l = new ArenaLive { core = core };
            arenaLives.Add(l);
            // Every added player is mapped to the match; ArenaHitOk, ArenaBroadcast and
            // HandleArena all look players up through this map.
            foreach (ArenaCore.P pp in core.players) arenaLiveOf[pp.id] = l;
            ArenaSendFound(p, 1);
            ArenaBroadcast(l);
            // The first periodic sync comes 1 s after the broadcast just sent.
            l.nextSync = now + 1.0;
            Log($"[arena] partida #{core.id} começou: {ArenaPvp.ModeNames[core.mode]} em {ArenaPvp.MapNames[core.map]} (slot {slot})");
        }

        // turma e nível a partir dos dados do app (nível 0 e turma -1 se faltarem)
        static void ArenaAppInfo(Client c, out int level, out int cls)
        {
            // The read order is two strings, the class byte, one skipped byte, then a 16-bit
            // level. Data under 4 bytes counts as missing.
            level = 0; cls = -1;
            if (c.app == null || c.app.Length < 4) return;
            try
            {
                // If the read fails, level is reset to 0, but cls keeps any value already read
                // before the failure.
                using (BinaryReader r = new BinaryReader(new MemoryStream(c.app)))
                {
                    r.ReadString(); r.ReadString();
                    cls = r.ReadByte(); r.ReadByte();
                    level = r.ReadInt16();
                }
            }
            catch { level = 0; }
        }

        // dentro da instância do slot dele e na área da arena (um teleporte pra fora conta como fuga)
        static bool ArenaInArena(Client c, ArenaCore core)
        {
            byte[] a = c.state;
            // A state under 31 bytes, or with byte 1 not equal to 5, counts as outside. This also
            // guarantees byte 30 exists for the death check in ArenaTickLives.
            if (a == null || a.Length < 31 || a[1] != 5) return false;
            // Inside means within 40 vertically and with a horizontal distance below the mode
            // radius plus 20. With radius 30, r is 50, and a point at dx 30, dz 40 gives 2500,
            // which is not below 2500, so it is outside.
            Vector3 o = ArenaPvp.OriginOf(core.slot), p = StatePos(a);
            if (Mathf.Abs(p.y - o.y) > 40f) return false;
            float r = ArenaPvp.RadiusOf(core.mode) + 20f;
            float dx = p.x - o.x, dz = p.z - o.z;
            return dx * dx + dz * dz < r * r;
        }

        void ArenaTickLives(float dt, double now)
        {
            for (int i = arenaLives.Count - 1; i >= 0; i--)
            {
                ArenaLive l = arenaLives[i];
                ArenaCore core = l.core;
                if (core.phase != 4)                                             // partida ainda não terminou
                {
                    foreach (ArenaCore.P p in core.players)
                    {
                        if (p.left) continue;
                        if (!ArenaOnline(p.id, out Client c)) { core.Left(p.id); continue; }   // caiu: desistência
                        bool inside = ArenaInArena(c, core);
                        // During preparation only arrival is recorded; being outside is not
                        // counted against the player.
                        if (core.phase == 0)                                     // preparação
                        {
                            if (inside) p.arrived = true;
                            continue;
                        }
                        if (!inside)
                        {
                            // Time outside adds up and resets once the player is back inside. More
                            // than 6 s in a row marks the player as left; at 0.2 s passes that is
                            // about 31 passes.
                            p.outFor += dt;
                            if (p.outFor > 6f) { core.Left(p.id); Log($"[arena] {p.name} saiu da arena #{core.id} (longe ou fora da instância)"); }
                        }
                        else
                        {
                            p.outFor = 0f;
                            byte[] st = c.state;
                            // hp is read as a float at offset 67 when the state is long enough and
                            // clamped to 0..1.
                            if (st.Length >= 71) p.hp = Mathf.Clamp01(BitConverter.ToSingle(st, 67));
                            // When bit 0x10 of byte 30 is set, a living player dies with no
                            // killer, but only during phase 2.
                            if ((st[30] & 0x10) != 0 && p.alive && core.phase == 2) core.Died(p.id, 0);
                        }
                    }
                }
                // Tick also runs for finished matches, so phaseLeft keeps falling toward the
                // removal threshold below.
                core.Tick(dt);
                // rated makes sure the ranking is updated exactly once per match.
                if (core.phase == 4 && !l.rated) { l.rated = true; ArenaRate(l); }
                // A broadcast goes out on any change, and at least once a second.
                if (core.changed || now >= l.nextSync) { core.changed = false; l.nextSync = now + 1.0; ArenaBroadcast(l); }
                // Once finished, the match is dropped after phaseLeft falls below -3. Players are
                // unmapped only if they still point at this match.
                if (core.phase == 4 && core.phaseLeft < -3f)
                {
                    arenaLives.RemoveAt(i);
                    foreach (ArenaCore.P p in core.players)
                        if (arenaLiveOf.TryGetValue(p.id, out ArenaLive cur) && cur == l) arenaLiveOf.Remove(p.id);
                }
            }
        }

        // só quem está naquela partida
        void ArenaBroadcast(ArenaLive l)
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms)) { w.Write((byte)85); l.core.Write(w); w.Flush(); body = ms.ToArray(); }
            byte[] framed = WorldProto.Build(25, wr => wr.Write(body));
            foreach (ArenaCore.P p in l.core.players)
            {
                // Players who left are skipped while the match runs, but they still receive the
                // final state once it ends.
                if (p.left && l.core.phase != 4) continue;
                if (!ArenaOnline(p.id, out Client c)) continue;
                // A player whose mapping was removed, for example after quitting, receives nothing
                // more from this match.
                if (!arenaLiveOf.TryGetValue(p.id, out ArenaLive cur) || cur != l) continue;
                c.peer.Send(framed);
            }
        }

        // acerto entre jogadores: livre se nenhum dos dois está numa arena; na arena, só entre vivos
        // de times diferentes da mesma partida em combate
        bool ArenaHitOk(Client c, Client t, byte[] rest)
        {
            arenaLiveOf.TryGetValue(c.id, out ArenaLive la);
            arenaLiveOf.TryGetValue(t.id, out ArenaLive lb);
            // Players in no match can hit each other freely. If only one of them is in a match, or
            // they are in different matches, the hit is refused.
            if (la == null && lb == null) return true;
            if (la == null || la != lb) return false;                            // só atinge dentro da própria partida
            ArenaCore core = la.core;
            if (core.phase != 2) return false;
            ArenaCore.P pa = core.Find(c.id), pt = core.Find(t.id);
            if (pa == null || pt == null || pa.team == pt.team || !pa.alive || !pt.alive || pa.left || pt.left) return false;
            // The first 4 bytes of rest are read as damage. Only values between 0 and 100000
            // count, capped at 400 per hit, and they serve only as the tiebreak when choosing the
            // MVP.
            if (rest != null && rest.Length >= 4)                                // dano causado (desempate do destaque da partida)
            {
                float dmg = BitConverter.ToSingle(rest, 0);
                if (dmg > 0 && dmg < 100000) pa.dmg += Mathf.Min(dmg, 400f);
            }
            return true;
        }

        void ArenaRate(ArenaLive l)
        {
            ArenaCore core = l.core;
            int mode = core.mode;
            float[] avg = new float[2];
            int[] cnt = new int[2];
            foreach (ArenaCore.P p in core.players) { avg[p.team] += p.rating; cnt[p.team]++; }
            // A team with no players gets an average of 1000.
            for (int t = 0; t < 2; t++) avg[t] = cnt[t] > 0 ? avg[t] / cnt[t] : 1000f;
            ArenaCore.P mvp = null;                                              // o que mais pontuou aparece no resumo
            foreach (ArenaCore.P p in core.players)
                if (!p.left && (mvp == null || p.kills > mvp.kills || (p.kills == mvp.kills && p.dmg > mvp.dmg))) mvp = p;
            string mvpName = mvp != null ? mvp.name : "";
            long nowTicks = DateTime.UtcNow.Ticks;
            List<string> lines = new List<string>();
            foreach (ArenaCore.P p in core.players)
            {
                if (string.IsNullOrEmpty(p.key)) continue;                       // sem chave não entra no ranking
                ArenaRankRec r = ArenaRec(p.key, p.name);
                // Someone who left scores 0 even if their team won. winner 2 is a draw and scores
                // 0.5 for everyone else.
                float score = p.left ? 0f : core.winner == 2 ? 0.5f : (core.winner == p.team ? 1f : 0f);
                int old = r.rating[mode];
                // The Elo change uses team average ratings, not the player's own rating, together
                // with the game count from before this match.
                int delta = ArenaPvp.EloDelta(avg[p.team], avg[1 - p.team], score, r.games[mode]);
                // The result is clamped to 0..9999. With old 1000 and delta +16, neu is 1016, and
                // best rises if 1016 beats it.
                int neu = Mathf.Clamp(old + delta, 0, 9999);
                r.rating[mode] = neu;
                r.best[mode] = Mathf.Max(r.best[mode], neu);
                r.games[mode]++;
                if (score > 0.99f) r.wins[mode]++;
                else if (score < 0.01f) r.losses[mode]++; else r.draws[mode]++;
                if (p.cls != 255) r.cls = p.cls;                                 // guarda a turma para o ranking
                r.last = nowTicks;
                // Outcome codes: 3 left, 1 win, 0 loss, 2 draw. The same code goes into the
                // history and the result message.
                int outcome = p.left ? 3 : score > 0.99f ? 1 : score < 0.01f ? 0 : 2;
                List<string> mates = new List<string>(), foes = new List<string>();
                foreach (ArenaCore.P q in core.players)
                {
                    if (q == p) continue;
                    (q.team == p.team ? mates : foes).Add(q.name);
                }
                // Scores are stored from the player's own side, and the history keeps only the
                // latest 20 games, dropping the oldest first.
                r.hist.Add(new ArenaGameRec
                {
                    when = nowTicks, mode = mode, map = core.map, outcome = outcome, delta = neu - old, rating = neu,
                    sa = p.team == 0 ? core.scoreA : core.scoreB, sb = p.team == 0 ? core.scoreB : core.scoreA,
                    mates = string.Join(", ", mates), foes = string.Join(", ", foes)
                });
                while (r.hist.Count > 20) r.hist.RemoveAt(0);
                // The core is updated with the new rating, so later state written for this match
                // carries it.
                p.rating = neu;
                lines.Add($"{p.name} {old}→{neu}");
                if (ArenaOnline(p.id, out Client c))
                {
                    // The position must come from re-sorted data, so the sort flag is cleared
                    // before ArenaPosOf runs.
                    arenaSorted = false;                                         // a posição é recalculada com o novo rating
                    int pos = ArenaPosOf(p.key, mode), tier = ArenaPvp.TierOf(neu, pos);
                    int w = r.wins[mode], lo = r.losses[mode];
                    byte mine = (byte)(p.team == 0 ? core.scoreA : core.scoreB), theirs = (byte)(p.team == 0 ? core.scoreB : core.scoreA);
                    SendSocial(c, 87, wr =>
                    {
                        wr.Write(core.id); wr.Write((byte)mode); wr.Write(core.map); wr.Write((byte)outcome);
                        wr.Write(old); wr.Write(neu); wr.Write((byte)tier); wr.Write(pos); wr.Write(mine); wr.Write(theirs);
                        wr.Write(mvpName ?? ""); wr.Write(w); wr.Write(lo);
                    });
                }
            }
            // Past ArenaKeep records, the list is sorted by most recent game. The key index for
            // the overflow is cleared before those records are cut.
            if (arenaRank.list.Count > ArenaKeep)
            {
                arenaRank.list.Sort(delegate (ArenaRankRec a, ArenaRankRec b) { return b.last.CompareTo(a.last); });
                for (int i = ArenaKeep; i < arenaRank.list.Count; i++) arenaByKey.Remove(arenaRank.list[i].key);
                arenaRank.list.RemoveRange(ArenaKeep, arenaRank.list.Count - ArenaKeep);
            }
            arenaSorted = false;
            // These changes reach disk through the throttled save in PollArena.
            arenaDirty = true;
            string res = core.winner == 2 ? "empate" : "vitória do time " + (core.winner == 0 ? "A" : "B");
            Log($"[arena] partida #{core.id} terminou {core.scoreA}x{core.scoreB} ({res}): {string.Join(", ", lines)}");
        }

        // ---------------------------------------------------------- pacotes da fila (CA)
        void HandleArena(Client c, byte sub, BinaryReader r)
        {
            if (arenaRank == null) LoadArenaRank();
            // Players without a name are ignored for every sub-packet.
            if (string.IsNullOrEmpty(c.name)) return;
            switch (sub)
            {
                case 82:
                {
                    // pedido do estado atual da fila
                    SendArenaStatus(c, "");
                    break;
                }
                case 80:
                {
                    ArenaEnqueue(c, r);
                    break;
                }
                case 81:
                {
                    // Leaving cancels the whole group ticket, and every online member is told who
                    // left.
                    if (!arenaTicketOf.TryGetValue(c.id, out ArenaTicket t)) { SendArenaStatus(c, ""); break; }
                    ArenaDropTicket(t);
                    foreach (uint id in t.ids)
                        if (ArenaOnline(id, out Client oc)) SendArenaStatus(oc, oc == c ? "Você saiu da fila." : c.name + " saiu da fila: a fila do grupo foi cancelada.");
                    break;
                }
                case 84:
                {
                    int apid = r.ReadInt32();
                    bool yes = r.ReadBoolean();
                    ArenaAnswer(c, apid, yes);
                    break;
                }
                case 86:
                {
                    byte a = r.ReadByte();
                    if (!arenaLiveOf.TryGetValue(c.id, out ArenaLive l)) break;
                    ArenaCore core = l.core;
                    if (a == 0)                                                  // hp zerado por dentro da instância
                    {
                        // The killer id is an optional trailing uint and defaults to 0 when
                        // missing.
                        uint killer = r.BaseStream.Position + 4 <= r.BaseStream.Length ? r.ReadUInt32() : 0;
                        ArenaCore.P dp = core.Find(c.id), kp = killer != 0 ? core.Find(killer) : null;
                        // The kill is credited only to a present opponent of the same match;
                        // anything else is recorded as a death without a killer.
                        if (kp == null || dp == null || kp.team == dp.team || kp.left) killer = 0;   // só um adversário da mesma partida leva o abate
                        core.Died(c.id, killer);
                    }
                    else if (a == 1)                                             // desistiu
                    {
                        // After the match ends, quitting only unmaps the player and does not mark
                        // them as left.
                        if (core.phase != 4) { core.Left(c.id); Log($"[arena] {c.name} desistiu da partida #{core.id}"); }
                        arenaLiveOf.Remove(c.id);
                    }
                    else if (a == 3) ArenaBroadcastTo(l, c);                     // sincronia imediata
                    break;
                }
                case 88:
                {
                    // The mode byte is optional, defaults to 0 and is clamped to 0..2.
                    int mode = r.BaseStream.Position < r.BaseStream.Length ? r.ReadByte() : 0;
                    SendArenaTop(c, Mathf.Clamp(mode, 0, 2));
                    break;
                }
                case 89: { SendArenaHist(c); break; }
                case 90:
                {
                    // GM ajusta ou zera a própria Arena PvP
                    byte what = r.ReadByte();
                    // The action byte is read before the GM check, so a non-GM packet is consumed
                    // and then ignored.
                    if (!c.gm) break;
                    ArenaRankRec rec = ArenaRec(Key(c), c.name);
                    if (what == 0)
                    {
                        int mode = Mathf.Clamp((int)r.ReadByte(), 0, 2);
                        // The rating is clamped to 0..5000. A record with no games is given one,
                        // so the set value is treated as an existing rating.
                        int v = Mathf.Clamp(r.ReadInt32(), 0, 5000);
                        rec.rating[mode] = v; rec.best[mode] = Mathf.Max(rec.best[mode], v);
                        if (rec.games[mode] == 0) rec.games[mode] = 1;
                        Log($"[gm] {c.user} ajustou o rating {ArenaPvp.ModeNames[mode]} de {c.name} para {v}");
                    }
                    else if (what == 1)
                    {
                        // Every mode goes back to 1000 with all counts at zero, and the history is
                        // cleared.
                        for (int m = 0; m < 3; m++) { rec.rating[m] = rec.best[m] = 1000; rec.wins[m] = rec.losses[m] = rec.draws[m] = rec.games[m] = 0; }
                        rec.hist.Clear();
                        Log($"[gm] {c.user} zerou a Arena PvP de {c.name}");
                    }
                    arenaSorted = false;
                    arenaDirty = true;
                    SendArenaStatus(c, "Arena PvP ajustada (GM).");
                    break;
                }
            }
        }

        void ArenaBroadcastTo(ArenaLive l, Client c)
        {
            // Only the requesting client is sent the current state, outside the regular broadcast
            // timing.
            SendSocial(c, 85, w => l.core.Write(w));
        }
    }
}
