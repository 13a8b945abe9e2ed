/*
 * Handles kill bookkeeping, Arsenal ladder progression, match-end decisions, respawns and
 * spawn-point scoring, health regeneration, and the named-message network layer between one host
 * and its clients. OnKilledAuth changes kills, streaks, scores and ladder ranks, and CheckMatchEnd
 * reads those values to pick a winner; EndMatchAuth broadcasts the end before ShowEnd applies it
 * locally. Clients only display kills through ShowKill and take hp, armor and poses from host
 * snapshots. NetUpdate runs the per-frame network loop: it registers handlers once the
 * NetworkManager is listening, runs the lobby handshake (version-2 hello, then MStart), then sends
 * timed state packets. Every incoming message passes through NetSafe, and all handlers share
 * soldiers, seats, matchT, matchOver and the mates roster.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Modo Fronte — shooter online em voxel: baixas, assistências, progressão de armas (Arsenal),
    /// renascimento, regeneração e partidas em rede (host + clientes). É um IHallMode.
    /// </summary>
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        // ───────────── baixas ─────────────

        void OnKilledAuth(Soldier victim, Soldier killer, int weapon, bool head)
        {
            // The victim is marked dead with its streak reset; respawnAt is 2 s after matchT in
            // Arsenal and RespawnDelay otherwise, and UpdateRespawns revives the victim once
            // matchT reaches it.
            victim.alive = false;
            victim.deaths++;
            victim.streak = 0;
            victim.deadT = 0f;
            victim.respawnAt = matchT + (game == Arsenal ? 2f : RespawnDelay);

            // A null killer or a self-kill is treated as a suicide, which gives no kill, no
            // assists and a 50-point penalty.
            bool self = killer == null || killer == victim;
            if (!self)
            {
                killer.kills++;
                killer.streak++;
                AddScore(killer, head ? 125 : 100);
                // Team score rises only when game is 0 and the killer has a valid team index;
                // kills in other modes leave teamScore unchanged here.
                if (Teams && killer.team >= 0 && game == 0) teamScore[killer.team]++;
                if (game == Arsenal)
                {
                    // matou com a faca → rebaixa a vítima um rank
                    if (weapon == W_Melee && victim.level > 0)
                    {
                        // levelKills is cleared too, so a demoted victim restarts progress from
                        // zero at the lower rank.
                        victim.level--;
                        victim.levelKills = 0;
                    }
                    killer.levelKills++;
                    // One kill is enough while the killer's current ladder weapon is melee;
                    // otherwise killsPerLevel kills are needed. Example: with killsPerLevel 2 and
                    // a non-melee rank, the second kill makes levelKills 2, resets it and raises
                    // the level by one.
                    int need = Ladder[Mathf.Clamp(killer.level, 0, Ladder.Length - 1)] == W_Melee
                        ? 1 : killsPerLevel;
                    if (killer.levelKills >= need)
                    {
                        killer.levelKills = 0;
                        killer.level++;
                        // Climbing past the last ladder step keeps the level at the last index and
                        // records the winner, which CheckMatchEnd then uses to end the match.
                        if (killer.level >= Ladder.Length)
                        {
                            killer.level = Ladder.Length - 1;
                            winnerSeat = killer.seat; // subiu na última arma
                        }
                    }
                    // Runs after every Arsenal kill, so a promoted killer switches to the new
                    // rank's weapon straight away.
                    ArmsApply(killer);
                }
                // assistência: quem causou dano (≥40) e não matou
                foreach (var m in soldiers)
                {
                    if (m == killer || m == victim) continue;
                    if (victim.dmgBy[m.seat] >= 40f) { m.assists++; AddScore(m, 50); }
                }
            }
            else { AddScore(victim, -50); if (game == 1 && victim.kills > 0) victim.kills--; } // morte besta
            // Damage credit is cleared on every death, suicide or not, so assists never carry over
            // to the next life.
            for (int d = 0; d < victim.dmgBy.Length; d++) victim.dmgBy[d] = 0; // o crédito desta vida acabou
        }

        /// <summary>Arsenal: aplica o rank da escada na arma do soldado (munição cheia).</summary>
        void ArmsApply(Soldier s)
        {
            // Only living, non-puppet soldiers in Arsenal are affected.
            if (s == null || s.puppet || !s.alive || game != Arsenal) return;
            int lv = Ladder[Mathf.Clamp(s.level, 0, Ladder.Length - 1)];
            // No switch happens when the soldier already holds the ladder weapon, or when it holds
            // melee with meleeT non-negative and the ladder weapon is something else.
            if (s.weapon == lv || (s.weapon == W_Melee && lv != W_Melee && s.meleeT >= 0f)) return;
            // The ladder weapon's magazine and reserve are refilled to the weapon defaults before
            // switching.
            s.mag[lv] = W(lv).mag; s.reserve[lv] = W(lv).reserve;
            SwitchTo(s, lv);
        }

        /// <summary>Cliente: exibe a morte de outro (animação) sem alterar o estado dele (virá no próximo snapshot).</summary>
        void ShowKill(Soldier victim, Soldier killer, int weapon, bool head)
        {
            // Only the alive flag and the killer info used for display are set; the rest of the
            // victim's state is left for the next snapshot.
            victim.alive = false;
            victim.killer = killer != null ? killer.seat : -1;
            victim.killerWeapon = weapon;
            victim.deadT = 0f;
            AddFeed(killer, victim, weapon, head);
            KillFx(victim, head);
            // The eye position at death is saved as the start of the death camera.
            if (victim == me) { deathCamFrom = me.Eye; OnMyDeath(); }
            if (me != null && killer == me && victim != me) { hitMarkT = 1f; hitMarkKill = true; hitMarkHead = head; KillConfirm(head); me.myStreakShown = me.streak; if (game == Arsenal) ArmsLevelFx(me); string line = head ? "ABATE NA CABEÇA" : "ABATE";
                // The streak picks the toast text: 3–4 gives "SEQUÊNCIA xN", 5–6 "FÚRIA ARCANA!",
                // 7 or more "IMPARÁVEL!". Example: a streak of 6 shows "FÚRIA ARCANA!".
                if (killer.streak >= 3) line = killer.streak >= 7 ? "IMPARÁVEL!" : killer.streak >= 5 ? "FÚRIA ARCANA!" : ("SEQUÊNCIA x" + killer.streak);
                Toast(line, head ? Gui.Accent : new Color(1f, 0.55f, 0.45f), 1.4f); }
        }

        void CheckMatchEnd()
        {
            // A negative matchT makes the whole check do nothing.
            if (matchT < 0) return;
            bool expired = matchT >= timeLimit;
            int goal = ScoreLimit;
            if (game == Arsenal)
            {
                // Arsenal: o vencedor já decidido (topo da escada) encerra; se o relógio
                // estourar antes disso, encerra pelo rank na hora.
                if (winnerSeat >= 0 || expired)
                {
                    // If time runs out with no one at the top of the ladder, the current rank
                    // leader wins.
                    if (winnerSeat < 0) winnerSeat = LeaderSeat();
                    EndMatchAuth();
                }
                return;
            }
            if (Teams)
            {
                // qualquer time que chegar ao limite (ou o fim do tempo) encerra a partida
                if (teamScore[0] >= goal || teamScore[1] >= goal || expired)
                {
                    // A tie sets winnerTeam to -1, and ShowEnd then counts no player as a winner.
                    winnerTeam = teamScore[0] == teamScore[1] ? -1 : (teamScore[0] > teamScore[1] ? 0 : 1);
                    EndMatchAuth();
                }
                return;
            }
            else
            {
                Soldier best = null;
                // Free-for-all: the kill limit is tested on the highest kill count, but the winner
                // comes from LeaderSeat, which breaks equal kills by score.
                foreach (var s in soldiers) if (best == null || s.kills > best.kills) best = s;
                if ((best != null && best.kills >= goal) || expired)
                {
                    winnerSeat = LeaderSeat();
                    EndMatchAuth();
                    return;
                }
            }
        }

        /// <summary>Líder: Arsenal pelo rank (nível e, no empate, frags); demais pelos frags.</summary>
        int LeaderSeat()
        {
            Soldier best = null;
            foreach (var s in soldiers)
            {
                if (best == null) { best = s; continue; }
                // The Arsenal key is level*100 + levelKills. Example: level 3 with 1 kill gives
                // 301, which beats level 2 with 5 kills (205), as long as levelKills stays under
                // 100.
                int a = game == Arsenal ? s.level * 100 + s.levelKills : s.kills;
                int b = game == Arsenal ? best.level * 100 + best.levelKills : best.kills;
                // Ties are broken by score; if scores are also equal, the soldier found earlier in
                // the list stays the leader.
                if (a > b || (a == b && s.score > best.score)) best = s;
            }
            // Returns -1 when there are no soldiers.
            return best == null ? -1 : best.seat;
        }

        void EndMatchAuth()
        {
            if (matchOver) return;
            // The end message goes out first; ShowEnd then sets matchOver, so repeated calls
            // return at the guard and send nothing more.
            NetSendEnd();
            ShowEnd();
        }

        void ShowEnd()
        {
            if (matchOver) return;
            matchOver = true;
            st = St.Results;
            resultsAt = Time.unscaledTime;
            paused = false; arsenalOpen = false;
            // In team mode a player wins only if a winning team exists and it is theirs; otherwise
            // the seats are compared. With no local soldier, the lose sound plays.
            bool won = me != null && (Teams ? (winnerTeam >= 0 && me.team == winnerTeam) : winnerSeat == me.seat);
            Sfx.Play(won ? Snd.MatchWin : Snd.MatchLose, 0.7f);
            Sfx.MusicIntensity(false);
        }

        void UpdateRespawns()
        {
            if (matchOver) return; // não ressuscita depois do fim da partida
            for (int s = 0; s < soldiers.Count; s++)
            {
                Soldier sd = soldiers[s];
                // A soldier is revived only when it is dead and matchT has reached its respawnAt.
                if (sd.alive || matchT < sd.respawnAt) continue;
                // PickSpawn expects at least one spawn point, because its result indexes spawns.
                int sp = PickSpawn(sd);
                RespawnAuth(sd, spawns[sp].p, spawns[sp].yaw);
            }
        }

        void RespawnAuth(Soldier s, Vector3 p, float yaw)
        {
            // The spawn is broadcast first and then applied on this machine.
            NetSendSpawn(s, p, yaw);
            DoRespawn(s, p, yaw);
        }

        void DoRespawn(Soldier s, Vector3 p, float yaw)
        {
            s.alive = true; s.hp = 100f; s.armor = 0f;
            s.slowT = 0f; s.burnT = 0f;
            // Spawn protection lasts 2 s and is counted down in UpdateRegen; lastHurtT at -99 lets
            // regeneration start at once.
            s.spawnProtect = 2f; s.lastHurtT = -99f;
            s.crouch = s.sliding = s.sprint = s.ads = false;
            s.vel = Vector3.zero;
            PlaceAt(s, p, yaw);
            GiveLoadout(s);
            Fx.Burst(p + Vector3.up * 1f, SoldierColor(s), 20, 5f, 0.12f, 0.6f, -2f);
            if (s == me)
            {
                lookYaw = yaw; lookPitch = 0f;
                deathCam = false;
                Sfx.Play(Snd.Portal, 0.5f, 1.2f); // "nasceu"
            }
            // Clears bot AI state so it does not continue from its previous life.
            if (s.ai != null) s.ai.Reset();
        }

        /// <summary>Spawn inicial: prefere os pontos do próprio time (sem times, os pontos livres).</summary>
        int StartSpawn(Soldier s, List<int> used)
        {
            // Scoring: with teams, an own-team point scores 100, a neutral point 0 and an enemy
            // point -100; without teams a neutral point scores 10. Subtracting i*0.01 favours
            // lower indices on ties. If every point is used, index 0 is returned.
            int best = 0; float bestScore = float.MinValue;
            for (int i = 0; i < spawns.Count; i++)
            {
                if (used.Contains(i)) continue;
                Spawn sp = spawns[i];
                float sc = 0f;
                if (Teams) sc = sp.team == s.team ? 100f : (sp.team < 0 ? 0f : -100f);
                else sc = sp.team < 0 ? 10f : 0f;
                sc -= i * 0.01f;
                if (sc > bestScore) { bestScore = sc; best = i; }
            }
            return best;
        }

        int PickSpawn(Soldier s)
        {
            int best = 0; float bestScore = float.MinValue;
            for (int i = 0; i < spawns.Count; i++)
            {
                Spawn sp = spawns[i];
                Vector3 p = sp.p;
                // The 999 sentinels stand when no other living soldier is present, so the point
                // counts as far from everyone.
                float nearestEnemy = 999f, nearestAlly = 999f;
                foreach (var o in soldiers)
                {
                    if (o == s || !o.alive) continue;
                    float d = Vector3.Distance(o.pos, p);
                    if (Enemy(s, o)) nearestEnemy = Mathf.Min(nearestEnemy, d);
                    else nearestAlly = Mathf.Min(nearestAlly, d);
                }
                // Enemy distance is capped at 40, worth up to 80 points. Example: an enemy at 5 m
                // gives 10 - 120 = -110, while one at 30 m gives 60.
                float sc = Mathf.Min(nearestEnemy, 40f) * 2f;       // quanto mais longe do inimigo, melhor
                if (nearestEnemy < 8f) sc -= 120f;                   // nunca renasce em cima de um inimigo
                if (Teams)
                {
                    if (sp.team == s.team) sc += 25f;
                    // With teams, being on an own-team point adds 25 and having an ally within 20
                    // m adds 10.
                    if (nearestAlly < 20f) sc += 10f;                // nasce com companhia
                }
                // The 0–6 jitter from the shared rng spreads respawns among points with similar
                // scores.
                sc += (float)rng.NextDouble() * 6f;                  // varia um pouco
                if (sc > bestScore) { bestScore = sc; best = i; }
            }
            return best;
        }

        bool Enemy(Soldier a, Soldier b)
        {
            // Without teams every other soldier is an enemy; with teams only soldiers of a
            // different team are.
            return a != b && (!Teams || a.team != b.team);
        }

        void UpdateRegen(float dt)
        {
            for (int i = 0; i < soldiers.Count; i++)
            {
                Soldier s = soldiers[i];
                if (!s.alive) continue;
                if (s.spawnProtect > 0) s.spawnProtect -= dt;
                // Health regenerates at 22 hp/s after 5.5 s without damage. Example: from 50 hp it
                // reaches 100 in about 2.3 s.
                if (s.hp < 100f && matchT - s.lastHurtT > 5.5f) s.hp = Mathf.Min(100f, s.hp + 22f * dt);
                // All assist credit on a soldier expires after 8 s without taking damage, which is
                // later than regeneration starts.
                for (int k = 0; k < s.dmgBy.Length; k++) if (s.dmgBy[k] > 0 && matchT - s.lastHurtT > 8f) s.dmgBy[k] = 0; // o crédito de assistência expira
            }
        }

        void Toast(string text, Color c, float secs)
        {
            // Times use unscaled time, so toasts keep their duration while time scale is changed.
            toast = text; toastC = c; toastStart = Time.unscaledTime; toastUntil = toastStart + secs;
        }

        string BotName(int i)
        {
            // The index is (i*7+3) modulo the list length. Example: i = 2 gives 17 %
            // BotNames.Length; Abs keeps negative i from producing a negative index.
            return BotNames[Mathf.Abs((i * 7) + 3) % BotNames.Length];
        }

        static float BotSkill(int level, System.Random r)
        {
            // Level 0 maps to 0.22, level 1 to 0.52, and any other level to 0.85, each with ±0.1
            // random jitter and clamped to 0–1.
            float baseS = level == 1 ? 0.52f : (level == 0 ? 0.22f : 0.85f);
            return Mathf.Clamp01(baseS + ((float)r.NextDouble() - 0.5f) * 0.2f);
        }

        Soldier BySeat(int seat)
        {
            // Out-of-range seats return null, and every network handler checks for that.
            if (seat < 0 || seat >= seats.Length) return null;
            return seats[seat];
        }

        static string Clock(float s)
        {
            if (s < 0) s = 0;
            int m = Mathf.FloorToInt(s / 60f);
            // Example: 125.7 s gives m = 2 and sec = 5, so the text is "2:05"; negative input
            // shows "0:00".
            int sec = Mathf.FloorToInt(s - m * 60);
            return m + ":" + sec.ToString("00");
        }

        // ───────────── rede (NetworkManager) ─────────────

        bool NetOn { get { return netRole != NetRole.Off; } }
        bool NetHost { get { return netRole == NetRole.Host; } }
        bool NetClient { get { return netRole == NetRole.Client; } }

        void NetHook()
        {
            // The NetworkManager is fetched lazily; without one, no disconnect callback is hooked.
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            // o cliente pode cair no meio da partida → volta pra sala.
            nm.OnClientDisconnectCallback += NetOnDisconnected;
        }

        void NetUnhook()
        {
            if (nm == null) return;
            nm.OnClientDisconnectCallback -= NetOnDisconnected;
            // Message handlers are unregistered only if NetRegister has added them.
            if (netHandlers && nm.CustomMessagingManager != null)
                foreach (var m in NetMsgs) nm.CustomMessagingManager.UnregisterNamedMessageHandler(m);
            netHandlers = false;
        }

        void NetShutdown()
        {
            // Returns early when already offline with no handlers, so repeated calls are cheap.
            if (netRole == NetRole.Off && netHandlers == false) return;
            NetUnhook();
            netRole = NetRole.Off; netDropMsg = null;
            // Clears lobby roster, ready set and cached start data, so a later session starts
            // fresh.
            mates.Clear(); hallReady.Clear(); hallStartData = null; hallStarted = false;
        }

        void NetRegister()
        {
            var m = nm.CustomMessagingManager;
            // Each handler is wrapped in NetSafe; netHandlers becomes true only after all of them
            // are registered.
            m.RegisterNamedMessageHandler(MHello, (s, r) => NetSafe(OnHello, s, r));
            m.RegisterNamedMessageHandler(MStart, (s, r) => NetSafe(OnStart, s, r));
            m.RegisterNamedMessageHandler(MState, (s, r) => NetSafe(OnState, s, r));
            m.RegisterNamedMessageHandler(MStates, (s, r) => NetSafe(OnStates, s, r));
            m.RegisterNamedMessageHandler(MFx, (s, r) => NetSafe(OnFx, s, r));
            m.RegisterNamedMessageHandler(MProj, (s, r) => NetSafe(OnProj, s, r));
            m.RegisterNamedMessageHandler(MClaim, (s, r) => NetSafe(OnClaim, s, r));
            m.RegisterNamedMessageHandler(MHit, (s, r) => NetSafe(OnHit, s, r));
            m.RegisterNamedMessageHandler(MKill, (s, r) => NetSafe(OnKill, s, r));
            m.RegisterNamedMessageHandler(MSpawn, (s, r) => NetSafe(OnSpawn, s, r));
            m.RegisterNamedMessageHandler(MFell, (s, r) => NetSafe(OnFell, s, r));
            m.RegisterNamedMessageHandler(MPick, (s, r) => NetSafe(OnPick, s, r));
            m.RegisterNamedMessageHandler(MDom, (s, r) => NetSafe(OnDom, s, r));
            m.RegisterNamedMessageHandler(MInfo, (s, r) => NetSafe(OnInfo, s, r));
            m.RegisterNamedMessageHandler(MEnd, (s, r) => NetSafe(OnEnd, s, r));
            m.RegisterNamedMessageHandler(MToLobby, (s, r) => NetSafe(OnToLobby, s, r));
            m.RegisterNamedMessageHandler(MMelee, (s, r) => NetSafe(OnMelee, s, r));
            m.RegisterNamedMessageHandler(MGone, (s, r) => NetSafe(OnGone, s, r));
            netHandlers = true;
        }

        /// <summary>Lê a mensagem com proteção: uma mensagem inválida só gera aviso, ninguém é derrubado.</summary>
        void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
        {
            // Messages are ignored while offline or while the mode is not running.
            if (!NetOn || !running) return;
            try
            {
                var data = RoomService.Read(reader);
                if (data == null) return;
                // Host descarta mensagens grandes demais de outros; cliente só aceita o que vem do host.
                if (NetHost && sender != myNetId && data.Length > MaxNetMsg) return;
                if (NetClient && sender != NetworkManager.ServerClientId) return;
                // Handlers read from a copy of the payload, and any exception they throw,
                // including reading past its end, is logged as a warning instead of escaping.
                using (var rd = new BinaryReader(new MemoryStream(data))) handler(sender, rd);
            }
            catch (Exception e) { Debug.LogWarning("[Fronte] mensagem inválida: " + e.Message); }
        }

        void NetSend(string msg, ulong to, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            RoomService.Send(nm, msg, to, data, delivery);
        }

        void NetSendAll(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced, ulong except = ulong.MaxValue)
        {
            // The except id skips one client, such as the sender of a relayed message; the default
            // ulong.MaxValue is used when no client should be skipped.
            foreach (var m in mates.Values) if (m.id != except) NetSend(msg, m.id, data, delivery);
        }

        void NetToHost(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            NetSend(msg, NetworkManager.ServerClientId, data, delivery);
        }

        /// <summary>Host envia para todos; cliente fala com o host.</summary>
        void NetOut(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            // Host sends to every mate, a client sends only to the host, and offline nothing is
            // sent.
            if (NetHost) NetSendAll(msg, data, delivery);
            else if (NetClient) NetToHost(msg, data, delivery);
        }

        void NetOnDisconnected(ulong id)
        {
            // Cliente: se o host cair (ou a própria conexão), encerra e volta pra sala.
            if (!NetOn) return;
            // The host ignores disconnects here; only a client reacts to losing the host or its
            // own connection.
            if (NetHost) return;
            if (id == NetworkManager.ServerClientId
                || (nm != null && id == nm.LocalClientId))
            {
                // Only the first drop reason is kept; NetUpdate consumes it on its next run and
                // calls HallEnd.
                if (netDropMsg == null) netDropMsg = "O anfitrião saiu da partida.";
            }
        }

        void NetUpdate()
        {
            if (!NetOn) return;
            // The drop message is cleared before HallEnd, so leaving the hall happens once.
            if (netDropMsg != null) { var d = netDropMsg; netDropMsg = null; Debug.Log("[Fronte] " + d); HallEnd(false); return; }
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            // Registration waits until the manager is listening and has a messaging manager.
            if (!netHandlers && nm.IsListening && nm.CustomMessagingManager != null) NetRegister();
            if (!netHandlers) return;
            float dt = Time.unscaledDeltaTime;

            if (st == St.Joining) // na sala: cliente avisa a versão e espera; host dá a largada quando todos confirmam
            {
                if (NetClient)
                {
                    // The client repeats its version-2 hello once a second until MStart arrives.
                    hallHelloT -= dt;
                    if (hallHelloT <= 0f)
                    {
                        hallHelloT = 1f;
                        NetToHost(MHello, RoomService.Build(w => { w.Write(2); }));
                    }
                    hallWaitT += dt;
                    // Sem resposta do host, o cliente volta sozinho em vez de deixar a tela presa.
                    if (hallWaitT > 30f && st == St.Joining) netDropMsg = "O anfitrião não começou a partida.";
                }
                else if (!hallStarted)
                {
                    hallWaitT += dt;
                    bool all = true;
                    // With no mates, the check passes right away and the host starts at once;
                    // otherwise it waits for every hello or for 8 s.
                    foreach (var m in mates.Values) if (!hallReady.Contains(m.id)) { all = false; break; }
                    if (all || hallWaitT > 8f) HostStart();
                }
                return;
            }

            if (st != St.Play && st != St.Results) return;

            // States are sent every NetRate seconds: the host sends all soldiers, a client only
            // its own. The host also sends info every second.
            netStateT -= dt;
            if (netStateT <= 0f)
            {
                netStateT = NetRate;
                if (NetHost) HostSendStates(); else ClientSendState();
            }
            if (NetHost)
            {
                netInfoT -= dt;
                if (netInfoT <= 0f) { netInfoT = 1f; NetSendInfo(); }
            }
        }

        // ---- entrada na partida ----

        void OnHello(ulong sender, BinaryReader r)
        {
            if (!NetHost) return;
            // The version number must match BuildStart's and ClientSendState's value of 2.
            if (r.ReadInt32() != 2)
            {
                Debug.LogWarning("[Fronte] versão diferente: " + sender);
                return;
            }
            if (!mates.ContainsKey(sender)) return;
            hallReady.Add(sender);
            // A hello that arrives after the start is answered with a fresh MStart, so late
            // clients can still join.
            if (hallStarted && hallStartData != null) NetSend(MStart, sender, BuildStart());
        }

        void HostStart()
        {
            hallStarted = true;
            // Order matters: BeginMatch creates the soldiers, and only then can BuildStart read
            // their primary, grenade preference and matchT.
            startDefs = BuildDefs(true, myNetId);
            BeginMatch(startDefs, myNetId);
            hallStartData = BuildStart();
            NetSendAll(MStart, hallStartData);
        }

        byte[] BuildStart()
        {
            var defs = startDefs;
            // Values are copied to locals before the writer lambda uses them.
            int g = game, map = mapId, tl = timeLimit, kpl = killsPerLevel, bl = botLevel;
            float t = matchT;
            return RoomService.Build(w =>
            {
                w.Write(2);
                // Field order and widths must match the reads in OnStart; map, killsPerLevel and
                // botLevel are sent as single bytes and timeLimit as a short.
                w.Write((byte)g); w.Write((byte)map); w.Write((short)tl); w.Write((byte)kpl); w.Write((byte)bl); w.Write(t);
                w.Write((byte)defs.Count);
                foreach (var d in defs)
                {
                    var sd = BySeat(d.seat);
                    w.Write((byte)d.seat); w.Write((sbyte)d.team); w.Write(d.owner); w.Write(d.bot);
                    w.Write(d.name ?? "");
                    // A seat with no soldier falls back to primary 1 and grenade preference 0.
                    w.Write((byte)(sd != null ? sd.primary : 1));
                    w.Write((byte)(sd != null ? sd.grenPref : 0));
                    // Visual: só o dos bots (o dos jogadores vem do lobby).
                    w.Write(d.bot ? (d.look != null ? JsonUtility.ToJson(d.look) : "") : "");
                }
            });
        }

        void OnStart(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            // A repeated MStart is ignored once the client is playing or viewing results.
            if (st == St.Play || st == St.Results) return; // já está na partida
            if (r.ReadInt32() != 2) { netDropMsg = "Versão diferente do jogo: atualize para jogar."; return; }
            // The map index is clamped to 0–4.
            game = r.ReadByte(); mapId = Mathf.Clamp(r.ReadByte(), 0, 4);
            timeLimit = r.ReadInt16(); killsPerLevel = r.ReadByte(); botLevel = r.ReadByte();
            float t = r.ReadSingle();
            // The soldier count is capped at MaxSoldiers.
            int n = Mathf.Min(r.ReadByte(), MaxSoldiers);
            var defs = new List<SeatDef>();
            // Loadout preferences are kept aside because the soldiers exist only after BeginMatch.
            var adPrim = new int[n]; var adGren = new int[n];
            for (int i = 0; i < n; i++)
            {
                var d = new SeatDef { seat = r.ReadByte(), team = r.ReadSByte(), owner = r.ReadUInt64(), bot = r.ReadBoolean(), name = RoomService.Clean(r.ReadString(), 20) };
                adPrim[i] = r.ReadByte(); adGren[i] = r.ReadByte();
                string lj = r.ReadString();
                if (d.bot)
                {
                    try { d.look = !string.IsNullOrEmpty(lj) ? JsonUtility.FromJson<CharacterLook>(lj) : null; } catch { d.look = null; }
                    // If the look is missing or unreadable, a random look is generated from a seed
                    // based on the seat.
                    if (d.look == null) d.look = CharacterLook.RandomAny(new System.Random(d.seat * 7919 + 13));
                }
                else // jogador: o visual vem do lobby (por cliente)
                {
                    HallPlayer src = null;
                    foreach (var hp in hallRoster) if (!hp.bot && hp.clientId == d.owner) { src = hp; break; }
                    // A player's look is a clone from the lobby roster; failing that, the own look
                    // for this client, or else a random look seeded from the seat.
                    d.look = src != null && src.look != null ? src.look.Clone()
                        : d.owner == myNetId ? MyLook() : CharacterLook.RandomAny(new System.Random(d.seat * 31 + 7));
                }
                defs.Add(d);
            }
            BeginMatch(defs, myNetId);
            for (int i = 0; i < n; i++)
            {
                var sd = BySeat(defs[i].seat);
                // The local player's own preferences are never replaced by host data.
                if (sd != null && !sd.isMe)
                {
                    sd.primary = Mathf.Clamp(adPrim[i], 0, W_Estilhaco);
                    sd.grenPref = Mathf.Clamp(adGren[i], 0, 2);
                }
            }
            matchT = t; // realinha o relógio com o host
        }

        static void WPos(BinaryWriter w, Vector3 p) { w.Write(p.x); w.Write(p.y); w.Write(p.z); }
        static Vector3 RPos(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
        /// <summary>
        /// Yaw is wrapped into 0–360, scaled by 90 and shifted by 16200 so it fits a short.
        /// Example: 190° becomes 10*90 - 16200 = -15300, and AngF turns that back into -170°, the
        /// same heading.
        /// </summary>
        static short Ang(float a) { return (short)Mathf.RoundToInt(Mathf.Repeat(a + 180f, 360f) * 90f - 16200f); }
        static float AngF(short v) { return (v + 16200f) / 90f - 180f; }

        /// <summary>Bits de necessidade (reserva/granada baixa) que o host usa na economia.</summary>
        byte Needs(Soldier s)
        {
            byte n = 0;
            // Bit 1 is set when any owned weapon with a positive default reserve is below that
            // reserve, or when the selected grenade count is under 2; bit 2 is set when grenade
            // slot 2 is under 2.
            for (int i = 0; i < WeaponCount; i++) if (Has(s, i) && W(i).reserve > 0 && s.reserve[i] < W(i).reserve) { n |= 1; break; }
            if (s.gren[s.grenSel] < 2) n |= 1;
            if (s.gren[2] < 2) n |= 2;
            return n;
        }

        // ---- cliente → host: minha posição ----

        void ClientSendState()
        {
            if (me == null) return;
            var me_ = me;
            NetToHost(MState, RoomService.Build(w =>
            {
                w.Write((byte)me_.seat); WPos(w, me_.pos);
                // Pitch is sent as degrees times 90 in a short, the same scale OnState divides by.
                w.Write(Ang(me_.yaw)); w.Write((short)Mathf.RoundToInt(me_.pitch * 90f));
                w.Write(FlagsOf(me_)); w.Write((byte)me_.weapon);
                w.Write(Needs(me_)); w.Write((sbyte)Mathf.RoundToInt(Mathf.Clamp(me_.lean, -1f, 1f) * 100f)); // cliente reporta os bits de necessidade — a economia roda no host
            }), NetworkDelivery.UnreliableSequenced);
        }

        void OnState(ulong sender, BinaryReader r)
        {
            if (!NetHost) return;
            var s = BySeat(r.ReadByte());
            // The host accepts a state only for a human seat owned by the sender.
            if (s == null || s.bot || s.owner != sender) return;
            var p = RPos(r); float y = AngF(r.ReadInt16()), pt = r.ReadInt16() / 90f;
            // The needs bits are stored even when the soldier is dead.
            byte fl = r.ReadByte(), wp = r.ReadByte(); s.netNeeds = r.ReadByte();
            float lean = r.ReadSByte() / 100f;
            if (!s.alive) return;
            // Outside Arsenal, reporting an unowned primary makes it owned and sets it as the
            // primary.
            if (game != Arsenal && Array.IndexOf(Primaries, (int)wp) >= 0 && !s.owned[wp]) { s.primary = wp; s.owned[wp] = true; }
            // A reported weapon the soldier does not hold is replaced by its current weapon.
            if (wp < WeaponCount && !Has(s, wp)) wp = (byte)s.weapon;
            PushSnap(s, p, y, pt, lean, fl, wp);
        }

        void HostSendStates()
        {
            int n = soldiers.Count;
            var list = soldiers;
            NetSendAll(MStates, RoomService.Build(w =>
            {
                w.Write((byte)n);
                for (int i = 0; i < n; i++)
                {
                    var s = list[i];
                    w.Write((byte)s.seat); WPos(w, s.pos);
                    w.Write(Ang(s.yaw)); w.Write((short)Mathf.RoundToInt(s.pitch * 90f));
                    w.Write(FlagsOf(s)); w.Write((byte)s.weapon);
                    // hp and armor are rounded up into a byte, so 0.3 hp is sent as 1 and a living
                    // soldier never shows 0.
                    w.Write((byte)Mathf.CeilToInt(Mathf.Clamp(s.hp, 0f, 255f)));
                    w.Write((byte)Mathf.CeilToInt(Mathf.Clamp(s.armor, 0f, 255f)));
                    w.Write((sbyte)Mathf.RoundToInt(Mathf.Clamp(s.lean, -1f, 1f) * 100f));
                }
            }), NetworkDelivery.UnreliableSequenced);
        }

        void OnStates(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            int n = r.ReadByte();
            for (int i = 0; i < n; i++)
            {
                var s = BySeat(r.ReadByte());
                var p = RPos(r);
                float y = AngF(r.ReadInt16()), pt = r.ReadInt16() / 90f;
                byte fl = r.ReadByte(), wp = r.ReadByte();
                float hp = r.ReadByte(), ar = r.ReadByte();
                float lean = r.ReadSByte() / 100f;
                if (s == null) continue;
                // Health and armor are copied only for soldiers alive on this client.
                if (s.alive) { s.hp = hp; s.armor = ar; }
                // Snapshots are never applied to the local player or to non-puppet soldiers.
                if (s == me || !s.puppet) continue;
                if (!s.alive && (fl & 64) != 0) continue; // o host confirma a morte (F_DEAD)
                PushSnap(s, p, y, pt, lean, fl, wp);
            }
        }

        // ---- tiros ----

        void NetSendShotFx(Soldier s, int wid, Vector3 muzzle, List<Vector3> ends)
        {
            if (!NetOn) return;
            // At most 16 hit endpoints are sent per shot.
            byte sid = (byte)s.seat; byte wp = (byte)wid; int cnt = Mathf.Min(ends.Count, 16);
            // The endpoints are copied to an array before the lambda captures them.
            var arr = ends.ToArray();
            NetOut(MFx, RoomService.Build(w =>
            {
                w.Write(sid); w.Write(wp); WPos(w, muzzle);
                w.Write((byte)cnt);
                for (int i = 0; i < cnt; i++) WPos(w, arr[i]);
            }), NetworkDelivery.UnreliableSequenced);
        }

        void OnFx(ulong sender, BinaryReader r)
        {
            var s = BySeat(r.ReadByte());
            int wid = r.ReadByte();
            var muzzle = RPos(r);
            int cnt = Mathf.Min(r.ReadByte(), 16);
            // fxEnds is a reused buffer, and all endpoints are read before the sender is
            // validated.
            fxEnds.Clear();
            for (int i = 0; i < cnt; i++) fxEnds.Add(RPos(r));
            // Effects are dropped for the local player's own shots, unknown seats and invalid
            // weapon ids.
            if (s == null || s == me || wid >= WeaponCount) return;
            if (NetHost)
            {
                // The host relays only human shots from the owning client, sends them to everyone
                // except the sender, and calls AlertBots with 28f.
                if (s.bot || s.owner != sender) return;
                var arr = fxEnds.ToArray(); byte sid = (byte)s.seat; byte wp = (byte)wid;
                NetSendAll(MFx, RoomService.Build(w =>
                {
                    w.Write(sid); w.Write(wp); WPos(w, muzzle);
                    w.Write((byte)arr.Length);
                    foreach (var e in arr) WPos(w, e);
                }), NetworkDelivery.UnreliableSequenced, sender);
                AlertBots(s, 28f); // o tiro alerta os bots
            }
            // Muzzle flash, tracers and sound play on both host and clients.
            var wdf = W(wid);
            s.fireFlash = 0.08f; s.lastShotT = Time.unscaledTime;
            ShotFx(s, wdf, muzzle, fxEnds, null);
            ShotSound(s.pos, wdf);
        }

        // ---- projéteis (granada/bomba) ----

        void NetSendProj(int kind, int gtype, int seat, int id, Vector3 p, Vector3 v)
        {
            if (!NetOn) return;
            // Unlike shots and state packets, projectiles use the default reliable delivery.
            NetOut(MProj, RoomService.Build(w =>
            {
                w.Write((byte)kind); w.Write((byte)gtype); w.Write((byte)seat); w.Write(id);
                WPos(w, p); WPos(w, v);
            }));
        }
    }
}
