/*
 * Runs the duel's match lifecycle: teardown on exit, seating and spawning duelists at match start,
 * and the per-frame loop that feeds input and bot decisions into the simulation and then handles
 * respawns, regeneration and end-of-match checks. The best-of-rounds game runs its own round clock
 * instead of the countdown and respawn rules used by the timed games. Outcomes such as round
 * results, respawns and the match end are decided only where Authority holds. EndMatchAuth and
 * RespawnAuth send the result first and then apply it through ShowEnd and DoRespawn. Networking
 * picks a role, registers message handlers once the manager is listening, and runs a hello/start
 * handshake in the Joining state. After that, state is sent at NetRate intervals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Duelo Arcano — duelo em primeira pessoa: modos por tempo, melhor de rodadas
    /// e em equipes, com bots e jogadores em rede na mesma partida.
    /// </summary>
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        #region Ciclo

        void ExitCore()
        {
            // Returns early when not running, so a second exit does nothing.
            if (!running) return;
            // The network is shut down, which unregisters message handlers, before duelists and
            // the map are destroyed.
            NetShutdown();
            ClearMatch();
            DestroyMap();
            if (root != null) Destroy(root.gameObject);
            root = null;
            running = false;
            paused = false;
            st = St.Idle;
            EndDuelCamera();
            // Puts the arena and storm objects back to the active flags held in prevArena and
            // prevStorm.
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(prevArena);
            if (Storm.I != null) Storm.I.gameObject.SetActive(prevStorm);
            var bg = Background.I;
            // The background's world look is reset only when restoreWorld is set.
            if (bg != null && restoreWorld)
            {
                bg.celestial = false;
                bg.SetWorldMode(false);
                bg.regionSnow = 0f;
                bg.regionDust = 0f;
            }
            // In minigame mode the time scale is left alone, matching Update, which also only
            // touches it outside minigames.
            if (!minigame) Time.timeScale = 1f;
        }

        // ------------------------------------------------------------------
        // Partida local
        // ------------------------------------------------------------------

        void BeginMatch(List<SeatDef> defs, ulong myOwner)
        {
            // Old duelists and seats are cleared before the new map is built, so no duelist from a
            // previous match survives into this one.
            ClearMatch();
            BuildMap(mapId);
            for (int i = 0; i < 4; i++) teamScore[i] = 0;
            matchOver = false;
            winnerSeat = winnerTeam = -1;

            // A negative start gives a four-second countdown. Update beeps each time matchT
            // crosses a whole second below zero and sounds the gong when it reaches 0.
            // CheckMatchEnd ignores negative matchT.
            matchT = -4f;
            roundNo = 1;
            roundPhase = 0;
            roundWinner = -1;
            // roundT uses the same four-second lead-in for phase 0 of UpdateRoundClock.
            roundT = -4f;
            killFeed.Clear();
            me = null;

            foreach (SeatDef d in defs)
            {
                // A seat is the local player's only when it is human and owned by myOwner. Bots
                // are driven here only on the peer with Authority.
                bool mine = !d.bot && d.owner == myOwner;
                bool controlled = mine || (d.bot && Authority);
                // Remote humans, and bots on a peer without Authority, are spawned with the third
                // argument true.
                Duelist du = SpawnDuelist(d, mine, !controlled);
                if (mine) me = du;
            }

            // Collects start spawns already taken, so StartSpawn gives each duelist a different
            // point outside the final game.
            var used = new List<int>();
            foreach (Duelist du in duelists)
            {
                int k = StartSpawn(du, used);
                used.Add(k);
                PlaceAt(du, spawns[k].p, spawns[k].yaw);
                du.alive = true;
                GiveLoadout(du);
            }

            if (me != null)
            {
                lookYaw = me.yaw;
                // The same 8-degree starting pitch is used by DoRespawn.
                lookPitch = 8f;
                lastSpawnT = matchT;
            }
            pivotInit = false;
            st = St.Play;
            paused = false;
            deathCam = false;
            Sfx.PlayMusic(mapId == 0 ? Music.MgCoins : Music.Theme2);

            // For the final game the subtitle shows the series length. Example: roundsToWin 3
            // gives "Melhor de 5".
            string sub = game == G_FINAL ? ("Melhor de " + (roundsToWin * 2 - 1)) + "  •  " + MapNames[mapId]
                                         : MapNames[mapId];
            Fx.Banner(GameNames[game].ToUpperInvariant(), sub, Gui.Accent, 2.6f);
        }

        void ClearMatch()
        {
            foreach (Duelist du in duelists) DestroyDuelist(du);
            duelists.Clear();
            // Every seat slot is nulled, so BySeat returns null for any seat until seats are
            // filled again.
            for (int i = 0; i < seats.Length; i++) seats[i] = null;
            ClearTracers();
            me = null;
            matchOver = false;
        }

        void AssignTeams(List<SeatDef> defs)
        {
            for (int i = 0; i < defs.Count; i++)
            {
                SeatDef s = defs[i];
                // Teams are dealt round-robin over at least two teams. Example: five defs with
                // teamCount 2 get teams 0,1,0,1,0. Without Teams every seat gets -1.
                s.team = Teams ? (i % Mathf.Max(2, teamCount)) : -1;
                defs[i] = s;
            }
        }

        Color DuelistColor(Duelist s)
        {
            // Precedence: a duelist's own colour wins, then the seat colour when there are no
            // teams, then the team colour.
            if (s.hasOwnColor) return s.ownColor;
            if (!Teams || s.team < 0) return SeatColors[s.seat % SeatColors.Length];
            // The team index is clamped to 0..3 because four team colours are kept.
            return teamColors[Mathf.Clamp(s.team, 0, 3)];
        }

        void ResetTeamLook()
        {
            // Restores all four team colours and names from their defaults.
            for (int i = 0; i < 4; i++)
            {
                teamColors[i] = TeamColorsDef[i];
                teamNames[i] = TeamNames[i];
            }
        }

        #endregion

        #region Quadro

        void Update()
        {
            if (!running) return;
            NetUpdate();
            // NetUpdate can end the session through HallEnd or MinigameFinish, so running is
            // checked again before any simulation.
            if (!running) return;

            // Real frame time is capped at NetRate, so a long frame never produces one oversized
            // simulation step.
            float rdt = Mathf.Min(Time.unscaledDeltaTime, NetRate);

            // Outside play and results only the idle camera moves.
            if (st != St.Play && st != St.Results)
            {
                UpdateIdleCamera(rdt);
                return;
            }

            // Escape first closes an open loadout menu; otherwise it toggles pause. Prefs are
            // saved whenever the result is unpaused.
            if (!minigame && InputUtil.KeyDown(AVKey.Escape) && st == St.Play)
            {
                if (loadoutOpen) loadoutOpen = false;
                else paused = !paused;
                if (!paused) SavePrefs();
            }
            // The loadout toggle works only during live, unpaused play before the match ends.
            if (st == St.Play && !paused && !matchOver &&
                (InputUtil.KeyDown(AVKey.B) || InputUtil.PadDown(InputUtil.PadBtn.Up)))
                loadoutOpen = !loadoutOpen;

            // Minigame pause freezes the simulation only without networking.
            bool mgPause = minigame && MgRunner.I != null && MgRunner.I.Paused && !NetOn;
            // When networked, pausing does not freeze the simulation, because the other peers keep
            // running.
            bool freeze = (paused && !NetOn && !minigame) || mgPause;
            float dt = freeze ? 0f : rdt;
            if (!minigame) Time.timeScale = freeze ? 0f : 1f;

            // With dt at zero nothing simulates. The else branch below still updates look when the
            // local duelist is absent or dead, or the game is paused.
            if (dt > 0f)
            {
                if (st == St.Play && !matchOver)
                {
                    float prev = matchT;
                    // matchT also advances in the final game. There the round clock drives
                    // countdown sounds and round phases instead.
                    matchT += dt;
                    if (game != G_FINAL)
                    {
                        if (prev < 0f && matchT >= 0f)
                        {
                            Sfx.Play(Snd.Gong, 0.6f, 1.2f);
                            Toast("LUTEM!", Gui.Accent, 1.2f);
                        }
                        else if (prev < 0f && Mathf.FloorToInt(prev) != Mathf.FloorToInt(matchT) && matchT < -0.05f)
                            Sfx.Play(Snd.Beep, 0.5f, 1.0f);
                    }
                    else UpdateRoundClock(dt);
                }

                // Syncs transforms moved since the last physics step, so physics queries made
                // during Sim see current positions.
                Physics.SyncTransforms();
                for (int i = 0; i < duelists.Count; i++)
                {
                    Duelist s = duelists[i];
                    // Puppets are updated before the alive check, so dead puppets still get
                    // UpdatePuppet.
                    if (s.puppet) { UpdatePuppet(s, dt); continue; }
                    if (!s.alive) continue;
                    // Duelists that are neither local nor have ai get default input.
                    DIn input = default;
                    if (s == me) input = ReadInput();
                    else if (s.ai != null) input = BotThink(s, dt);
                    Sim(s, input, dt);
                    UpdateArms(s, input, dt);
                }

                // Respawns, regeneration and end checks run only with Authority. Other peers
                // receive their results as messages.
                if (Authority)
                {
                    UpdateRespawns();
                    UpdateRegen(dt);
                    if (st == St.Play && !matchOver) CheckMatchEnd();
                }

                if (me == null || !me.alive) UpdateLookOnly();

                for (int i = 0; i < duelists.Count; i++) AnimateBody(duelists[i], dt);

                // Tracers use real frame time rather than dt.
                UpdateTracers(rdt);
                UpdateMapFx(dt);
            }
            else if (me == null || !me.alive || paused) UpdateLookOnly();

            // resultados em rede: a autoridade devolve todos ao salão após a espera.
            if (st == St.Results && Authority && hallMode && NetOn
                && Time.unscaledTime - resultsAt > ResultsWait)
            {
                // resultsAt is stamped in ShowEnd, so the wait counts unscaled seconds since the
                // results screen opened.
                HallBackAll();
            }

            if (minigame) MinigameUpdate();
            // Atmosphere follows the local duelist, or the map centre when there is none.
            HoldAtmosphere(me != null ? me.pos : mapCenter);
        }

        void LateUpdate()
        {
            if (!running) return;
            float rdt = Mathf.Min(Time.unscaledDeltaTime, NetRate);
            // Fog is applied every frame while running. The duel camera moves after Update has
            // finished moving duelists.
            ApplyFog();
            if (st == St.Play || st == St.Results) UpdateDuelCamera(rdt);
        }

        void UpdateRoundClock(float dt)
        {
            // Phase 0 is the countdown, phase 1 the fight, and phase 2 the pause after a round
            // result.
            float prev = roundT;
            roundT += dt;

            // Phase 0 runs on every peer, so each peer plays its own countdown sounds and enters
            // phase 1 locally.
            if (roundPhase == 0)
            {
                if (prev < 0f && Mathf.FloorToInt(prev) != Mathf.FloorToInt(roundT) && roundT < -0.05f)
                    Sfx.Play(Snd.Beep, 0.5f, 1.0f);
                if (prev < 0f && roundT >= 0f)
                {
                    roundPhase = 1;
                    Sfx.Play(Snd.Gong, 0.65f, 1.2f);
                    Toast("LUTEM!", Gui.Accent, 1.2f);
                }
                return;
            }
            // Peers without Authority stop here, so round results are decided in one place.
            if (!Authority) return;

            if (roundPhase == 1)
            {
                Duelist a = null, b = null;
                // Only the first two duelists in the list take part in the round decision. With
                // fewer than two nothing is decided.
                foreach (Duelist su in duelists) { if (a == null) a = su; else if (b == null) b = su; }
                if (a == null || b == null) return;
                // -2 means undecided and -1 means a draw.
                int win = -2;
                if (!a.alive && !b.alive) win = -1;
                else if (!a.alive) win = b.seat;
                else if (!b.alive) win = a.seat;
                else if (roundT >= RoundTime)
                    win = Mathf.Abs(a.hp - b.hp) < 0.5f ? -1 : (a.hp > b.hp ? a.seat : b.seat);
                if (win == -2)
                {
                    return;
                }
                Duelist w = BySeat(win);
                // On a draw BySeat(-1) returns null, so no one's round wins change.
                if (w != null) w.roundWins++;
                // The phase is set before NetSendRound, so what is sent reflects the new phase.
                RoundSet(2, win);
                NetSendRound();
                return;
            }
            // 3.2 seconds after a result, the match ends if someone has roundsToWin wins.
            // Otherwise the next round starts and every fighter is respawned.
            if (roundPhase == 2 && roundT >= 3.2f)
            {
                foreach (Duelist su in duelists)
                    if (su.roundWins >= roundsToWin) { winnerSeat = su.seat; EndMatchAuth(); return; }
                roundNo++;
                RoundSet(0, -1);
                NetSendRound();
                ResetRoundFighters();
            }
        }

        void RoundSet(int phase, int winner)
        {
            roundPhase = phase;
            roundWinner = winner;
            if (phase == 0)
            {
                // The next countdown lasts 3.2 seconds, so beeps fall at -3, -2 and -1 before the
                // gong.
                roundT = -3.2f;
                Fx.Banner("RODADA " + roundNo, MatchPointText(), Gui.Accent, StandH);
                Sfx.Play(Snd.Gong, 0.5f, 0.9f);
            }
            else if (phase == 2)
            {
                roundT = 0f;
                Duelist w = BySeat(winner);
                // A draw (winner -1) or an unknown seat shows the draw banner.
                if (w == null) Fx.Banner("EMPATE!", "ninguém leva a rodada", Color.white, 2.0f);
                else
                {
                    bool mine = w == me;
                    Fx.Banner(mine ? "VOCÊ VENCEU A RODADA!" : (w.name.ToUpperInvariant() + " VENCE A RODADA"),
                              "", mine ? Gui.Accent : w.color, 2.2f);
                    Sfx.Play(mine ? Snd.Fanfare : Snd.Defeat, 0.55f, mine ? 1.2f : 0.8f);
                }
                Fx.SlowMo(0.6f);
            }
        }

        string MatchPointText()
        {
            // Shown when any duelist is one win short. Example: roundsToWin 3 and a duelist with 2
            // wins. It never appears in a single-round match.
            foreach (Duelist d in duelists) if (d.roundWins == roundsToWin - 1 && roundsToWin > 1) return "PONTO DECISIVO!";
            return "";
        }

        void ResetRoundFighters()
        {
            int k = 0;
            foreach (Duelist d in duelists)
            {
                // The k-th duelist goes to DuelSpawn(k), so fighters alternate between the two
                // duel spawns.
                int s = DuelSpawn(k++);
                RespawnAuth(d, spawns[s].p, spawns[s].yaw);
            }
        }

        int DuelSpawn(int k)
        {
            int n = 0;
            for (int i = 0; i < spawns.Count; i++)
                if (spawns[i].duel) { if (n == (k % 2)) return i; n++; }
            // With fewer than two duel spawns, k itself is clamped to 0..Count-1.
            return Mathf.Clamp(k, 0, spawns.Count - 1);
        }

        void AddScore(Duelist s, int pts)
        {
            // A null duelist, such as a missing killer, is ignored.
            if (s == null) return;
            s.score += pts;
        }

        void OnKilledAuth(Duelist victim, Duelist killer, int weapon)
        {
            victim.alive = false;
            victim.deaths++;
            victim.streak = 0;
            victim.deadT = 0f;
            // In the final game respawnAt is never reached. Fighters come back only through
            // ResetRoundFighters.
            victim.respawnAt = game == G_FINAL ? float.MaxValue : matchT + respawnDelay;

            if (killer != null && killer != victim)
            {
                killer.kills++;
                killer.streak++;
                // A kill is worth 125, or 100 with weapon 2.
                AddScore(killer, 100 + (weapon == 2 ? 0 : 25));
                if (Teams && killer.team >= 0) teamScore[Mathf.Clamp(killer.team, 0, 3)]++;
                for (int i = 0; i < duelists.Count; i++)
                {
                    Duelist h = duelists[i];
                    if (h == killer || h == victim) continue;
                    // dmgBy is indexed by seat. Any other duelist with at least 35 recorded damage
                    // on the victim gets an assist worth 40.
                    if (victim.dmgBy[h.seat] >= 35f)
                    {
                        h.assists++;
                        AddScore(h, 40);
                    }
                }
            }
            else
            {
                // Deaths without another killer cost 50 points. In the frags game they also remove
                // a kill, though never below zero.
                AddScore(victim, -50);
                if (game == G_FRAGS && victim.kills > 0) victim.kills--;
            }
            // The victim's damage record is cleared, so assists in the next life count only new
            // damage.
            for (int i = 0; i < victim.dmgBy.Length; i++) victim.dmgBy[i] = 0f;
        }

        void ShowKill(Duelist victim, Duelist killer, int weapon)
        {
            // Applies the death locally and clears action timers and guard, so a dead duelist
            // carries no attack, dash or wall state.
            victim.alive = false;
            // The killer's seat is stored, or -1 when there is none.
            victim.killer = killer != null ? killer.seat : -1;
            victim.killerWeapon = weapon;
            victim.deadT = 0f;
            victim.atkT = -1f;
            victim.guard = false;
            victim.dashT = -1f;
            victim.wallT = -1f;
            AddFeed(killer, victim, weapon);
            KillFx(victim, killer, weapon);

            if (victim == me)
            {
                // The camera position is captured before OnMyDeath runs.
                deathCamFrom = CamPos;
                OnMyDeath();
            }
            if (me != null && killer == me && victim != me)
            {
                hitMarkT = 1f;
                hitMarkKill = true;
                Sfx.Play(Snd.Counter, 0.6f, 1.25f);
                string belo = weapon == 2 ? "ABATE" : "ABATE CORTANTE";
                // Streak messages take precedence over the weapon text. Example: a streak of 4
                // shows "SEQUÊNCIA x4", 5–6 the storm message, and 7 or more the legend message.
                if (killer.streak >= 3)
                    belo = killer.streak >= 7 ? "LENDA DA MANSÃO!" :
                           killer.streak >= 5 ? "TEMPESTADE ARCANA!" : "SEQUÊNCIA x" + killer.streak;
                Toast(belo, Gui.Accent, 1.4f);
            }
        }

        void CheckMatchEnd()
        {
            // No end check during the countdown or in the final game, which ends through the round
            // clock.
            if (matchT < 0f || game == G_FINAL) return;
            bool tempo = matchT >= timeLimit;
            int lim = ScoreLimit;

            if (Teams)
            {
                int best = -1, bestS = -1;
                bool tie = false;
                for (int t = 0; t < teamCount; t++)
                {
                    // The tie flag resets whenever a higher score appears, so it is true only when
                    // another team equals the top. Example: 3,5,5 is a tie (winnerTeam -1), while
                    // 5,3 makes team 0 the winner.
                    if (teamScore[t] > bestS) { bestS = teamScore[t]; best = t; tie = false; }
                    else if (teamScore[t] == bestS) tie = true;
                }
                if (bestS >= lim || tempo)
                {
                    winnerTeam = tie ? -1 : best;
                    EndMatchAuth();
                }
            }
            else
            {
                Duelist best = null;
                foreach (Duelist s in duelists) if (best == null || s.kills > best.kills) best = s;
                // The match ends when the top killer reaches the limit or time runs out. The
                // winner then comes from LeaderSeat, which breaks kill ties by score.
                if ((best != null && best.kills >= lim) || tempo)
                {
                    winnerSeat = LeaderSeat();
                    EndMatchAuth();
                }
            }
        }

        int LeaderSeat()
        {
            Duelist best = null;
            foreach (Duelist s in duelists)
            {
                if (best == null) { best = s; continue; }
                int v = game == G_FINAL ? s.roundWins : s.kills;
                int bv = game == G_FINAL ? best.roundWins : best.kills;
                // Compares round wins in the final game and kills otherwise, then score. On a full
                // tie the earlier duelist in the list keeps the lead.
                if (v > bv || (v == bv && s.score > best.score)) best = s;
            }
            return best != null ? best.seat : -1;
        }

        void EndMatchAuth()
        {
            // The matchOver guard sends the end only once. The send comes before ShowEnd, which
            // sets that flag.
            if (matchOver) return;
            NetSendEnd();
            ShowEnd();
        }

        void ShowEnd()
        {
            // The guard makes repeated calls do nothing.
            if (matchOver) return;
            matchOver = true;
            st = St.Results;
            resultsAt = Time.unscaledTime;
            paused = false;
            loadoutOpen = false;
            // With teams only a real winning team counts, so a draw (-1) plays the defeat sound
            // for everyone.
            bool mineWon = me != null && (Teams ? (winnerTeam >= 0 && me.team == winnerTeam) : (winnerSeat == me.seat));
            Sfx.Play(mineWon ? Snd.Fanfare : Snd.Defeat, 0.7f, 1.0f);
            Sfx.MusicIntensity(false);
            // Minigames schedule their exit 3.5 seconds after the results open.
            if (minigame) miniEndAt = Time.unscaledTime + 3.5f;
        }

        void UpdateRespawns()
        {
            // No timed respawns in the final game or after the end.
            if (matchOver || game == G_FINAL) return;
            for (int i = 0; i < duelists.Count; i++)
            {
                Duelist s = duelists[i];
                if (s.alive) continue;
                if (matchT < s.respawnAt) continue;
                int k = PickSpawn(s);
                RespawnAuth(s, spawns[k].p, spawns[k].yaw);
            }
        }

        void RespawnAuth(Duelist s, Vector3 p, float yaw)
        {
            // Sends the spawn before applying it, so remote peers get the same point and facing.
            NetSendSpawn(s, p, yaw);
            DoRespawn(s, p, yaw);
        }

        void DoRespawn(Duelist s, Vector3 p, float yaw)
        {
            s.alive = true;
            s.hp = MaxHp;
            s.stunT = 0f;
            // Spawn protection lasts 1.6 seconds outside the final game and counts down in
            // UpdateRegen.
            s.spawnProtect = game == G_FINAL ? 0f : 1.6f;
            // A far-past hurt time means no earlier damage delays regeneration or keeps damage
            // records.
            s.lastHurtT = -99f;
            s.vel = Vector3.zero;
            s.push = Vector3.zero;
            PlaceAt(s, p, yaw);
            // A melee choice queued while dead is applied on respawn, and arms are rebuilt before
            // the loadout is given.
            if (s.isMe && pendingMelee >= 0)
            {
                s.melee = pendingMelee;
                pendingMelee = -1;
                RebuildArms(s);
            }
            GiveLoadout(s);
            Fx.Burst(p + Vector3.up * 1f, s.color, 20, 5f, 0.12f, 0.6f, -2f, 0.6f);
            Fx.Ring(p, 1.2f, s.color, 24, 5f, InterpDelay, 0.2f, 0.5f);
            // For the local duelist, look and camera state are reset to the new spawn facing.
            if (s == me)
            {
                lookYaw = yaw;
                lookPitch = 8f;
                deathCam = false;
                lastSpawnT = matchT;
                pivotInit = false;
                Sfx.Play(Snd.Portal, 0.5f, 1.2f);
            }
            if (s.ai != null) s.ai.Reset();
        }

        int StartSpawn(Duelist s, List<int> used)
        {
            // In the final game the duelist's position in the list picks a duel spawn, and used is
            // ignored.
            if (game == G_FINAL)
            {
                int k = 0;
                foreach (Duelist d in duelists) { if (d == s) break; k++; }
                return DuelSpawn(k);
            }
            int best = 0;
            float bestScore = float.MinValue;
            for (int i = 0; i < spawns.Count; i++)
            {
                // Each taken index is skipped. If every spawn is taken, index 0 is returned.
                if (used.Contains(i)) continue;
                DSpawn sp = spawns[i];
                float sc;
                // Teams 0 and 1 score MaxHp on their own team's spawn, 10 on neutral ones and -50
                // on the other team's. Without teams, neutral spawns score 10.
                if (Teams) sc = (sp.team == s.team % 2 && s.team < 2) ? MaxHp : (sp.team < 0 ? 10f : -50f);
                else sc = sp.team < 0 ? 10f : 0f;
                // Teams 2 and above only prefer neutral spawns, at 50.
                if (Teams && s.team >= 2) sc = sp.team < 0 ? 50f : 0f;
                // Adds a fixed tie-break of 0–0.96 from seat and index. Example: seat 0, index 1
                // gives 104729 % 97 = 66, so +0.66.
                sc += ((s.seat * 7919 + i * 104729) % 97) * 0.01f;
                if (sc > bestScore) { bestScore = sc; best = i; }
            }
            return best;
        }

        int PickSpawn(Duelist s)
        {
            int best = 0;
            float bestScore = float.MinValue;
            for (int i = 0; i < spawns.Count; i++)
            {
                DSpawn sp = spawns[i];
                // Duel spawns are skipped when there are more than four spawns.
                if (sp.duel && spawns.Count > 4) continue;
                // near is the nearest living enemy and far the nearest living ally. Both stay 999
                // when there is none.
                float near = 999f, far = 999f;
                foreach (Duelist o in duelists)
                {
                    if (o == s || !o.alive) continue;
                    float d = Vector3.Distance(o.pos, sp.p);
                    if (Enemy(s, o)) near = Mathf.Min(near, d); else far = Mathf.Min(far, d);
                }
                float sc = Mathf.Min(near, ShotRange) * 2f;
                // Enemies closer than 10 units weigh heavily. Example: an enemy 6 away scores 12 -
                // 120 = -108.
                if (near < 10f) sc -= 120f;
                if (Teams)
                {
                    if (sp.team == s.team) sc += 20f;
                    if (far < LvR) sc += 10f;
                }
                // Random jitter of 0–8 spreads respawns among spawns with similar scores.
                sc += (float)rng.NextDouble() * 8f;
                if (sc > bestScore) { bestScore = sc; best = i; }
            }
            return best;
        }

        bool Enemy(Duelist a, Duelist b)
        {
            // Null and self are never enemies. Without teams every other duelist is.
            if (a == null || b == null || a == b) return false;
            return !Teams || a.team != b.team;
        }

        void UpdateRegen(float dt)
        {
            for (int i = 0; i < duelists.Count; i++)
            {
                Duelist s = duelists[i];
                if (!s.alive) continue;
                if (s.spawnProtect > 0f) s.spawnProtect -= dt;
                // Outside the final game, health regenerates at CounterDmg per second once 6
                // seconds pass without damage, capped at MaxHp.
                if (game != G_FINAL && s.hp < MaxHp && matchT - s.lastHurtT > 6f)
                    s.hp = Mathf.Min(MaxHp, s.hp + CounterDmg * dt);
                for (int k = 0; k < s.dmgBy.Length; k++)
                    if (s.dmgBy[k] > 0f && matchT - s.lastHurtT > 8f) s.dmgBy[k] = 0f;
            }
        }

        void Toast(string text, Color c, float secs)
        {
            // There is one toast slot; a new toast replaces the current one.
            toast = text;
            toastC = c;
            toastStart = Time.unscaledTime;
            toastUntil = toastStart + secs;
        }

        #endregion

        #region Helpers

        string BotName(int i)
        {
            // Names are deterministic per index. Example: with five names, index 1 gives (7+3) % 5
            // = 0.
            return BotNames[Mathf.Abs(i * 7 + 3) % BotNames.Length];
        }

        static float BotSkill(int level, System.Random r)
        {
            // Levels 0 and 1 have their own base; any other level uses 0.86. Jitter of ±0.1 is
            // added and the result clamped to 0..1. Example: level 2 gives 0.76–0.96.
            float bases = level == 0 ? 0.25f : level == 1 ? 0.55f : 0.86f;
            return Mathf.Clamp01(bases + ((float)r.NextDouble() - 0.5f) * 0.2f);
        }

        Duelist BySeat(int seat)
        {
            // Out-of-range seats, including the -1 used for draws, give null.
            if (seat < 0 || seat >= seats.Length) return null;
            return seats[seat];
        }

        static string Clock(float s)
        {
            // Negative times show as 0:00. Example: 125.7 gives "2:05".
            if (s < 0f) s = 0f;
            int m = Mathf.FloorToInt(s / 60f);
            int sec = Mathf.FloorToInt(s - m * 60f);
            return m + ":" + sec.ToString("00");
        }

        static Color H(string hex) { return VoxelFactory.Hex(hex); }

        #endregion

        #region Rede

        bool NetOn { get { return netRole != NetRole.Off; } }
        bool NetHost { get { return netRole == NetRole.Host; } }
        bool NetClient { get { return netRole == NetRole.Client; } }

        void NetBegin(bool isHost, IEnumerable<KeyValuePair<ulong, string>> peers)
        {
            nm = RoomService.EnsureManager();
            netRole = isHost ? NetRole.Host : NetRole.Client;
            // The host uses id 0, while a client takes its id from the manager.
            myNetId = isHost ? 0UL : nm.LocalClientId;
            mates.Clear();
            if (peers != null)
                foreach (KeyValuePair<ulong, string> p in peers)
                    if (p.Key != myNetId) mates[p.Key] = new Mate { id = p.Key, name = p.Value ?? "?" };
            hallStarted = false;
            hallWaitT = 0f;
            hallHelloT = 0f;
            hallReady.Clear();
            hallStartData = null;
            // Handlers are registered later, in NetUpdate, once the manager is listening.
            netHandlers = false;
            NetHook();
            st = St.Joining;
            netStatus = "Preparando o Duelo Arcano";
        }

        void NetHook()
        {
            // Falls back to NetworkManager.Singleton when none is held yet.
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            nm.OnClientDisconnectCallback += NetOnDisconnected;
        }

        void NetUnhook()
        {
            if (nm == null) return;
            nm.OnClientDisconnectCallback -= NetOnDisconnected;
            // Named handlers are unregistered only if NetRegister ran.
            if (netHandlers && nm.CustomMessagingManager != null)
                foreach (string m in NetMsgs) nm.CustomMessagingManager.UnregisterNamedMessageHandler(m);
            netHandlers = false;
        }

        void NetShutdown()
        {
            // Already off with nothing registered means there is nothing to undo.
            if (netRole == NetRole.Off && !netHandlers) return;
            NetUnhook();
            netRole = NetRole.Off;
            netDropMsg = null;
            mates.Clear();
            hallReady.Clear();
            hallStartData = null;
            hallStarted = false;
        }

        void NetRegister()
        {
            var cmm = nm.CustomMessagingManager;
            void Reg(string name, Action<ulong, BinaryReader> handler)
            {
                // Every handler is wrapped in NetSafe, so checks and error catching apply to all
                // message types.
                cmm.RegisterNamedMessageHandler(name, (sender, reader) => NetSafe(handler, sender, reader));
            }
            Reg(MHello, OnHello);
            Reg(MStart, OnStart);
            Reg(MState, OnState);
            Reg(MStates, OnStates);
            Reg(MShot, OnShot);
            Reg(MClaim, OnClaim);
            Reg(MHit, OnHit);
            Reg(MKill, OnKill);
            Reg(MSpawn, OnSpawn);
            Reg(MFell, OnFell);
            Reg(MInfo, OnInfo);
            Reg(MRound, OnRound);
            Reg(MEnd, OnEnd);
            Reg(MToLobby, OnToLobby);
            Reg(MGone, OnGone);
            // Set so NetUpdate does not register twice.
            netHandlers = true;
        }

        void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
        {
            // Messages arriving when not networked or not running are dropped.
            if (!NetOn || !running) return;
            try
            {
                byte[] data = RoomService.Read(reader);
                if (data == null) return;
                // The host drops oversized messages from other peers.
                if (NetHost && sender != myNetId && data.Length > MaxNetMsg) return;
                // A client accepts messages only from the server.
                if (NetClient && sender != NetworkManager.ServerClientId) return;
                using (var br = new BinaryReader(new MemoryStream(data)))
                    handler(sender, br);
            }
            catch (Exception e)
            {
                // A malformed message is logged and dropped instead of throwing out of the message
                // callback.
                Debug.LogWarning("[Duelo] mensagem inválida: " + e.Message);
            }
        }

        void NetSend(string msg, ulong to, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            // The default delivery is reliable and fragmented, so messages may exceed one packet.
            RoomService.Send(nm, msg, to, data, delivery);
        }

        void NetSendAll(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced, ulong except = ulong.MaxValue)
        {
            foreach (Mate m in mates.Values)
            {
                // Every mate except the one given is sent to. The default except matches no id
                // used here.
                if (m.id == except) continue;
                NetSend(msg, m.id, data, delivery);
            }
        }

        void NetToHost(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            NetSend(msg, NetworkManager.ServerClientId, data, delivery);
        }

        void NetOut(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            // The host broadcasts and a client sends only to the host. With networking off nothing
            // is sent.
            if (NetHost) NetSendAll(msg, data, delivery);
            else if (NetClient) NetToHost(msg, data, delivery);
        }

        void NetOnDisconnected(ulong id)
        {
            if (!NetOn) return;
            if (NetHost)
            {
                // The host reacts to disconnects only in minigames.
                if (minigame) PlayerLeft(id);
                return;
            }
            if (id == NetworkManager.ServerClientId || (nm != null && id == nm.LocalClientId))
            {
                // Only a drop message is set here. NetUpdate handles it next frame, outside the
                // callback, and only the first message is kept.
                if (netDropMsg == null) netDropMsg = "O anfitrião saiu da partida.";
            }
        }

        void NetUpdate()
        {
            if (!NetOn) return;

            // A pending drop ends the session before anything else runs.
            if (netDropMsg != null)
            {
                string m = netDropMsg;
                netDropMsg = null;
                Debug.Log("[Duelo] " + m);
                if (minigame) MinigameFinish(false);
                else HallEnd(false);
                return;
            }
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            // Handlers are registered only once the manager is listening and has a messaging
            // manager.
            if (!netHandlers && nm.IsListening && nm.CustomMessagingManager != null) NetRegister();
            if (!netHandlers) return;

            float rdt = Time.unscaledDeltaTime;

            if (st == St.Joining)
            {
                if (NetClient)
                {
                    hallHelloT -= rdt;
                    if (hallHelloT <= 0f)
                    {
                        // Starting from 0, the first hello goes out immediately and then once per
                        // second. The int 1 written is the protocol number OnHello checks.
                        hallHelloT = 1f;
                        NetToHost(MHello, RoomService.Build(w =>
                        {
                            w.Write(1);
                        }));
                    }
                    hallWaitT += rdt;
                    // A client gives up after 30 seconds without a start.
                    if (hallWaitT > 30f)
                    {
                        netDropMsg = "O anfitrião não começou a partida.";
                    }
                }
                else if (!hallStarted)
                {
                    hallWaitT += rdt;
                    bool all = true;
                    foreach (Mate m in mates.Values)
                        if (!hallReady.Contains(m.id)) { all = false; break; }
                    // The host starts once every mate has said hello, or after 8 seconds
                    // regardless.
                    if (all || hallWaitT > 8f)
                        HostStart();
                }
                return;
            }
            if (st != St.Play && st != St.Results) return;

            netStateT -= rdt;
            if (netStateT <= 0f)
            {
                // States are sent every NetRate seconds, and info from the host once per second.
                netStateT = NetRate;
                if (NetHost) HostSendStates();
                else ClientSendState();
            }
            if (NetHost)
            {
                netInfoT -= rdt;
                if (netInfoT <= 0f) { netInfoT = 1f; NetSendInfo(); }
            }
        }

        void OnHello(ulong sender, BinaryReader r)
        {
            if (!NetHost) return;
            int proto = r.ReadInt32();
            // A hello with any other protocol number is logged and ignored, and unknown senders
            // are ignored too.
            if (proto != 1) { Debug.LogWarning("[Duelo] versão diferente: " + sender); return; }
            if (!mates.ContainsKey(sender)) return;
            hallReady.Add(sender);
            // A hello arriving after the start gets the start message directly, so late peers can
            // still join.
            if (hallStarted && hallStartData != null)
                NetSend(MStart, sender, BuildStart());
        }

        void HostStart()
        {
            // Marked started first, then the match begins locally. The start data is built after
            // BeginMatch, cached for late hellos and broadcast.
            hallStarted = true;
            startDefs = BuildDefs(true, myNetId);
            BeginMatch(startDefs, myNetId);
            hallStartData = BuildStart();
            NetSendAll(MStart, hallStartData);
        }

        #endregion
    }
}
