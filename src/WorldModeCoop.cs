/*
 * Runs the arena PvP mode inside the world scene, plus its queue and ranking panel. UpdateArenaPvp
 * is the per-frame entry point. It compares the ArenaCore phase and round against the last seen
 * pair and calls ArenaOnPhase once per change for banners, gates, respawns and bot spawns. It then
 * keeps fighters inside the arena, applies ring damage, picks whom to spectate and leaves once the
 * match is done. In practice mode the ArenaCore is built and ticked locally with bot Fighters kept
 * in arenaBots. Online, phaseLeft only counts down locally while arenaLastState is watched for
 * timeouts. The panel half sends ranking and history requests and parses the binary replies into
 * arenaTop and arenaHist for drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // =================================================================
        //  ARENA PvP
        // =================================================================
        private void UpdateArenaPvp(Vector3 pp)
        {
            // While the panel is open or arenaQ is 1, arena status is re-requested at most once
            // every 15 seconds of unscaled time.
            if (WorldNet.Online && (showArenaPvp || arenaQ == 1)
                && Time.unscaledTime - arenaStatusAt > 15f) RequestArenaStatus();
            // The "match found" notice stays up 2.5 seconds past arenaFoundEnd, then clears.
            if (arenaFoundOn && Time.unscaledTime > arenaFoundEnd + 2.5f) arenaFoundOn = false;
            // Everything below needs an active arena with a core.
            if (!inArenaPvp || arenaCore == null) return;

            float dt = Time.deltaTime;
            var c = arenaCore;
            nearest = null;
            if (Background.I != null) Background.I.underground = false;
            Fx.NightDim = Background.I != null ? Background.I.Night : 0f;
            // Raises the camera's far clip to at least 520 so the whole arena stays visible.
            if (cam != null && cam.farClipPlane < 520f) cam.farClipPlane = 520f;

            if (arenaPractice) ArenaPracticeTick(dt);
            else
            {
                c.phaseLeft -= dt;
                // Online, the match is abandoned if the connection is down or no arena state has
                // arrived for 10 seconds.
                if (!WorldNet.Online || Time.unscaledTime - arenaLastState > 10f)
                {
                    AddChat("Arena PvP", "A conexão com a partida caiu. Voltando ao mundo.", ArenaRed);
                    LeaveArenaPvp(false);
                    return;
                }
            }
            // Re-checked after the practice tick or the online timeout, and arenaCore is re-read,
            // so the rest of the frame only touches the current arena.
            if (!inArenaPvp || arenaCore == null) return;
            c = arenaCore;

            // A change of round counts even when the phase byte is unchanged, so each new round's
            // Prep fires ArenaOnPhase again.
            if (c.phase != arenaSeenPhase || c.round != arenaSeenRound)
            {
                var was = arenaSeenPhase;
                arenaSeenPhase = c.phase;
                arenaSeenRound = c.round;
                ArenaOnPhase(c, was);
            }
            if (c.phase == ArenaCore.Prep)
            {
                // Beeps once per whole second from 5 down to 1; the last beep is pitched higher
                // (1.45 vs 1.1). Example: phaseLeft 3.2 gives n = 4, then 2.9 gives n = 3 and a
                // new beep.
                int n = Mathf.CeilToInt(c.phaseLeft);
                if (n != arenaCountdown && n >= 1 && n <= 5)
                {
                    arenaCountdown = n;
                    Sfx.Play(Snd.Beep, 0.55f, n <= 1 ? 1.45f : 1.1f);
                }
            }

            if (player != null && player.IsAlive)
            {
                // Before the fight, in team modes, the local player is kept on their own team's
                // half. Solo practice has no sides.
                if (!arenaSolo && (c.phase == ArenaCore.Prep || c.phase == ArenaCore.Wait))
                    ArenaClampSide(player, ArenaMyTeam);
                ArenaClampInside(player);
            }
            // Only practice bots are clamped here; remote players are not.
            if (arenaPractice)
                foreach (var kv in arenaBots)
                    if (kv.Value != null && kv.Value.IsAlive) ArenaClampInside(kv.Value);

            UpdateArenaRing(dt);
            UpdateArenaSpectate();
            UpdateArenaAmbient(dt, pp);

            // arenaEndAt is set on entering Done, so the match closes on its own about 10.5
            // seconds later.
            if (c.phase == ArenaCore.Done && arenaEndAt > 0f && Time.unscaledTime >= arenaEndAt)
                LeaveArenaPvp(true);
        }
        private void ArenaOnPhase(ArenaCore c, byte was)
        {
            // Computed once so every branch compares scores and winners from the local team's
            // point of view.
            int myTeam = ArenaMyTeam;
            if (c.phase == ArenaCore.Wait)
            {
                SetArenaGates(true);
            }
            else if (c.phase == ArenaCore.Prep)
            {
                var me = ArenaMeP;
                // A player flagged as left is not respawned. Team 0 spawns facing +Z and team 1
                // faces −Z, toward each other.
                if (me != null && !me.left)
                    ArenaRespawnMe(ArenaSpawnWorld(me.team, me.idx),
                        me.team == 0 ? Vector3.forward : Vector3.back);

                // Practice bots are rebuilt on every Prep, so each round starts with fresh bots at
                // their spawn points.
                if (arenaPractice) ArenaSpawnBots();
                SetArenaGates(true);
                arenaSpectate = 0;
                // -1 makes the first Prep beep fire even if the previous round ended on the same
                // number.
                arenaCountdown = -1;
                arenaRingTick = 0f;
                int ms = myTeam == 0 ? c.scoreA : c.scoreB;
                int ot = myTeam == 0 ? c.scoreB : c.scoreA;
                // The score is shown as "mine x theirs" whichever team the player is on.
                Fx.Banner("RODADA " + c.round, "placar " + ms + " x " + ot + "  •  prepare-se", ArenaGold, 2.4f);
                Sfx.Play(Snd.Gong, 0.7f, 0.9f);
            }
            else if (c.phase == ArenaCore.Fight)
            {
                SetArenaGates(false);
                if (!arenaSolo)
                {
                    Fx.Banner("LUTEM!", "portões abertos", ArenaRed, 1.4f);
                    Sfx.Play(Snd.Gong, 1f, 1.15f);
                    Sfx.Play(Snd.Cheer, 0.8f, 1.05f, 0.06f);
                    Fx.Shake(0.25f, 0.3f);
                }
            }
            else if (c.phase == ArenaCore.Between)
            {
                // roundWinner 2 means a tie. Otherwise it is compared with the team index 0 or 1.
                bool tie = c.roundWinner == 2;
                bool me = c.roundWinner == myTeam;
                int ms = myTeam == 0 ? c.scoreA : c.scoreB;
                int ot = myTeam == 0 ? c.scoreB : c.scoreA;
                string sub = "placar " + ms + " x " + ot
                    + (c.phaseLeft > 0f && was == ArenaCore.Fight && c.Alive(0) > 0 && c.Alive(1) > 0
                        ? "  •  tempo esgotado: vence quem tem mais vida" : "");
                Fx.Banner(tie ? "RODADA EMPATADA" : me ? "RODADA VENCIDA" : "RODADA PERDIDA", sub,
                    tie ? Color.white : me ? ArenaGold : ArenaRed, 2.6f);
                Sfx.Play(me ? Snd.Quest : Snd.Reroll, 0.7f, me ? 1.1f : 0.7f);
                if (me) Sfx.Play(Snd.Cheer, 0.7f, 1f, 0.06f);
            }
            else if (c.phase == ArenaCore.Done)
            {
                SetArenaGates(false);
                // 9 seconds for the result plus 1.5 seconds of margin before UpdateArenaPvp
                // leaves.
                arenaEndAt = Time.unscaledTime + 9f + 1.5f;
                bool tie = c.winner == 2;
                bool me = c.winner == myTeam;
                var mine = ArenaMeP;
                if (mine != null && mine.left) me = false;   // abandonou pra correr da derrota? não conta
                Fx.Banner(tie ? "EMPATE" : me ? "VITÓRIA!" : "DERROTA",
                    (myTeam == 0 ? c.scoreA : c.scoreB) + " x " + (myTeam == 0 ? c.scoreB : c.scoreA)
                        + (arenaPractice ? "  •  modo treino" : ""),
                    tie ? Color.white : me ? ArenaGold : ArenaRed, 3.4f);
                // Losses and ties both use the lower-pitched reroll sound; only a win gets the
                // cheer and slow motion.
                Sfx.Play(me ? Snd.Quest : Snd.Reroll, 1f, me ? 1f : 0.6f);
                if (me) { Sfx.Play(Snd.Cheer, 1f, 1f, 0.06f); Fx.SlowMo(0.8f); }
                if (player != null) FaceAnimator.Show(player,
                    me ? FaceExpr.Yeah : FaceExpr.Sad, 3f);
            }
        }
        private void ArenaClampSide(Fighter f, int team)
        {
            var p = f.transform.position;
            // The half-width of the no-cross zone around the gate line is GateZ plus 0.6. Team 0
            // must stay at dz ≤ −gz and team 1 at dz ≥ gz. Example: GateZ 2 gives gz 2.6, so a
            // team 0 fighter at dz −1 is moved to origin.z − 2.7.
            float gz = ArenaPvp.GateZ(arenaCore.mode) + 0.6f;
            float dz = p.z - arenaOrigin.z;
            // Only Z is corrected; X and Y are kept, so sliding along the gate is allowed.
            if (team == 0 && dz > -gz) f.Teleport(new Vector3(p.x, p.y, arenaOrigin.z - gz - 0.1f));
            else if (team == 1 && dz < gz) f.Teleport(new Vector3(p.x, p.y, arenaOrigin.z + gz + 0.1f));
        }
        private void ArenaClampInside(Fighter f)
        {
            var p = f.transform.position;
            var d = new Vector2(p.x - arenaOrigin.x, p.z - arenaOrigin.z);
            // The circular limit sits 0.7 inside arenaR. Example: arenaR 20 gives lim 19.3, and a
            // fighter 25 out is pulled back to 19.2 on the same bearing.
            float lim = arenaR - 0.7f;
            // Falling more than 4 units below the arena floor is treated as out of bounds. The
            // player goes back to dungeonStart and a bot goes to the arena centre, 0.4 above it.
            if (p.y < arenaOrigin.y - 4f)
            {
                f.Teleport(f == player ? dungeonStart : arenaOrigin + Vector3.up * 0.4f);
                return;
            }
            if (d.sqrMagnitude <= lim * lim) return;
            d = d.normalized * (lim - 0.1f);
            // Y is kept unless it is below the floor, so jumping fighters are not snapped down.
            f.Teleport(new Vector3(arenaOrigin.x + d.x, Mathf.Max(p.y, arenaOrigin.y + 0.05f), arenaOrigin.z + d.y));
        }
        private void UpdateArenaRing(float dt)
        {
            var c = arenaCore;
            float rr = ArenaPvp.RingRadius(c.mode, c.phase, c.phaseLeft);
            // The ring only shrinks in team fights, and only after RingStartSeconds of the round
            // have passed, i.e. while phaseLeft is below RoundSeconds − RingStartSeconds.
            bool shrinking = !arenaSolo && c.phase == ArenaCore.Fight && c.phaseLeft < ArenaPvp.RoundSeconds - ArenaPvp.RingStartSeconds;
            // The ring visual is updated every frame even when it does nothing, so its radius
            // tracks RingRadius.
            SetArenaRing(shrinking, rr);
            if (!shrinking || player == null || !player.IsAlive) return;
            arenaRingTick -= dt;
            if (arenaRingTick > 0f) return;
            // Damage ticks every 0.5 seconds. At 4% of max HP per tick, staying outside costs 8%
            // per second.
            arenaRingTick = 0.5f;
            var p = player.transform.position;
            var d = new Vector2(p.x - arenaOrigin.x, p.z - arenaOrigin.z);
            // Uses the horizontal distance only, so height does not matter for the ring.
            if (d.magnitude <= rr) return;
            player.TakeHit(new HitInfo { damage = player.maxHp * 0.04f, fxColor = ArenaRed });
            Fx.Text("fora do anel!", p + Vector3.up * 1.7f, ArenaRed, 0.9f, 0.8f);
        }
        private void UpdateArenaSpectate()
        {
            var rig = CameraRig.I;
            if (rig == null || player == null) return;
            // While alive, or in solo practice, the camera follows the player and any spectate
            // target is dropped.
            if (player.IsAlive || arenaSolo)
            {   // o modo solo nunca pode virar observador
                arenaSpectate = 0;
                if (rig.follow != player.transform) rig.follow = player.transform;
                return;
            }
            var mates = ArenaMates(alive: true);
            // With no living teammates the camera stays on the fallen player.
            if (mates.Count == 0) { arenaSpectate = 0; return; }   // tela "você caiu"
            int k = -1;
            // Looks up the previously watched fighter by id. If they died or left, the view falls
            // back to the first living mate.
            for (int i = 0; i < mates.Count; i++) if (ArenaFighterId(mates[i]) == arenaSpectate) k = i;
            if (k < 0) k = 0;
            if (!chatOpen && !InputLocked)
            {
                // E and Q cycle forward and back with wrap-around. Example: with 3 mates and k =
                // 0, Q gives (0 + 3 − 1) % 3 = 2.
                if (InputUtil.KeyDown(AVKey.E)) k = (k + 1) % mates.Count;
                if (InputUtil.KeyDown(AVKey.Q)) k = (k + mates.Count - 1) % mates.Count;
            }
            var f = mates[k];
            // Stored as an id rather than an index so the choice survives changes in the mates
            // list order or size.
            arenaSpectate = ArenaFighterId(f);
            if (rig.follow != f.transform) rig.follow = f.transform;
        }

        private List<Fighter> ArenaMates(bool alive)
        {
            var res = new List<Fighter>();
            if (arenaCore == null) return res;
            int myTeam = ArenaMyTeam;
            foreach (var p in arenaCore.players)
            {
                // Skips the local player, other teams and anyone flagged as left.
                if (p.id == ArenaMe || p.team != myTeam || p.left) continue;
                var f = ArenaFighterOf(p.id);
                // With alive false, dead teammates with a Fighter are included too.
                if (f != null && (!alive || f.IsAlive)) res.Add(f);
            }
            return res;                              // ordem da sala: a mesma para todo mundo
        }
        private Fighter ArenaFighterOf(uint id)
        {
            // Resolves an arena id to a Fighter: the local player first, then practice bots, then
            // remote players.
            if (id == ArenaMe) return player;
            if (arenaBots.TryGetValue(id, out var b)) return b;
            return RemoteFighter(id);
        }
        private uint ArenaFighterId(Fighter f)
        {
            // 0 means "no fighter": a null killer or a Fighter not known to the arena.
            if (f == null) return 0;
            if (f == player) return ArenaMe;
            if (f.remotePlayer) return f.netId;
            foreach (var kv in arenaBots) if (kv.Value == f) return kv.Key;
            return 0;
        }
        /// <summary>
        /// Returns true when the death is handled by the arena, covering the local player or a
        /// practice bot, and false to let the caller's normal handling run.
        /// </summary>
        private bool ArenaOnDied(Fighter victim, Fighter killer)
        {
            if (!inArenaPvp || arenaCore == null) return false;
            if (victim == player)
            {
                uint kid = ArenaFighterId(killer);
                // Practice deaths go straight into the local core. Online, the server is told with
                // a leading 0 byte and the killer's id, which is 0 when no known killer.
                if (arenaPractice) arenaCore.Died(ArenaMe, kid);
                else WorldNet.I?.SendSocial(NetMsg.S_ArenaDied, w =>
                    { w.Write((byte)0); w.Write(kid); });
                // The kill feed entry uses an empty killer name when there was no killer.
                if (arenaPractice) ArenaAddKill(killer != null ? killer.displayName : "", player.displayName, true);
                dead = false;                        // não é o menu da caída do mundo
                arenaSpectate = 0;
                if (!arenaSolo)
                    Fx.Banner("VOCÊ CAIU", ArenaMates(true).Count > 0
                        ? "assistindo o seu time  •  Q / E troca quem você assiste"
                        : "aguarde a próxima rodada", ArenaRed, 2.2f);
                return true;
            }
            if (arenaPractice)
                foreach (var kv in arenaBots)
                    if (kv.Value == victim) { arenaCore.Died(kv.Key, ArenaFighterId(killer)); ArenaAddKill(killer != null ? killer.displayName : "", victim.displayName, killer == player); return true; }
            return false;
        }
        private bool ArenaCanHit(Fighter a, Fighter b)
        {
            // Arena hits are only allowed during Fight in an online match.
            if (arenaCore == null || arenaCore.phase != ArenaCore.Fight || arenaPractice) return false;
            // Only hits where one side is the local player and the other is a remote player are
            // judged here; every other pair is refused.
            Fighter enemy = a == player ? b : b == player ? a : null;
            if (enemy == null || !enemy.remotePlayer) return false;
            var me = ArenaMeP;
            var them = arenaCore.Find(enemy.netId);
            // Both must be in the match, on different teams, alive and not left.
            return me != null && them != null && them.team != me.team && them.alive && !them.left && me.alive;
        }
        private bool ArenaSees(WorldNet.Remote rm)
        {
            // Needs at least 14 bytes because X is read as a float at offset 2 and Z at offset 10
            // (bytes 10–13). Byte 1 must also equal 5.
            if (arenaCore == null || arenaPractice || rm.state == null || rm.state.Length < 14
                || rm.state[1] != 5) return false;
            // Only remotes who are in this match are considered.
            if (arenaCore.Find(rm.id) == null) return false;
            float dx = BitConverter.ToSingle(rm.state, 2) - arenaOrigin.x,
                  dz = BitConverter.ToSingle(rm.state, 10) - arenaOrigin.z;
            // Remotes are seen up to 30 units beyond the arena edge, compared with squared
            // distances to avoid a square root.
            float maxR = arenaR + 30f;
            return dx * dx + dz * dz < maxR * maxR;
        }
        private int ArenaTeamFor(uint id)
        {
            var me = ArenaMeP;
            var p = arenaCore != null ? arenaCore.Find(id) : null;
            // Teammates get 0. Rivals, unknown ids, or having no entry of one's own all give 97.
            if (me == null || p == null || p.team != me.team) return 97;   // vermelho = rival
            return 0;
        }
        private void ArenaStartPractice(int map, int mode, bool bots)
        {
            // Any current arena is left first, so practice never stacks on a live match.
            if (inArenaPvp) LeaveArenaPvp(true);
            if (!ArenaCanEnter(out string bn))
            { Toast("Treino da arena", bn, ArenaRed); return; }
            mode = Mathf.Clamp(mode, 0, 2);
            // The practice core has id −1 and slot 40. Mode and map are clamped to 0–2 so array
            // lookups such as arenaRating[mode] stay in range.
            var c = new ArenaCore { id = -1, slot = 40, mode = (byte)mode, map = (byte)Mathf.Clamp(map, 0, 2) };
            c.players.Add(new ArenaCore.P
            {
                id = ArenaMe, name = string.IsNullOrEmpty(Save.charName) ? "Você" : Save.charName,
                team = 0, idx = 0, arrived = true, level = Save.level, rating = arenaRating[mode]
            });
            if (bots)
            {
                int ts = ArenaPvp.TeamSize(mode);
                int n = 0;
                // Allies fill slots 1 to TeamSize − 1 next to the player at slot 0, and rivals
                // fill 0 to TeamSize − 1. A single counter n walks ArenaBotNames with wrap-around
                // so names rotate across both teams.
                for (int i = 1; i < ts; i++)
                    c.players.Add(new ArenaCore.P
                    {
                        id = 0xA0000000u + (uint)i, name = "Aliado " + ArenaBotNames[n++ % ArenaBotNames.Length],
                        team = 0, idx = (byte)i, arrived = true, level = Save.level
                    });
                for (int i = 0; i < ts; i++)
                    c.players.Add(new ArenaCore.P
                    {
                        id = 0xA0000010u + (uint)i, name = "Rival " + ArenaBotNames[n++ % ArenaBotNames.Length],
                        team = 1, idx = (byte)i, arrived = true, level = Save.level
                    });
                // With bots the match starts in Wait for 1.5 seconds, so the core's own tick
                // drives it into Prep and the first round.
                c.phase = ArenaCore.Wait;
                c.phaseLeft = 1.5f;
            }
            else
            {
                // Without bots it goes straight into an endless Fight at round 1.
                // ArenaPracticeTick keeps phaseLeft pinned there.
                c.phase = ArenaCore.Fight;
                c.phaseLeft = 99999f;
                c.round = 1;
            }
            EnterArenaPvp(c, practice: true, solo: !bots);
        }
        private void ArenaPracticeTick(float dt)
        {
            var c = arenaCore;
            // Solo practice never ticks the core; the timer is reset every frame so it can never
            // run out.
            if (arenaSolo) { c.phaseLeft = 99999f; return; }
            var me = c.Find(ArenaMe);
            if (me != null)
                me.hp = player != null && player.IsAlive ? player.HpFrac : 0f;
            foreach (var kv in arenaBots)
            {
                var p = c.Find(kv.Key);
                if (p != null)
                    p.hp = kv.Value != null && kv.Value.IsAlive ? kv.Value.HpFrac : 0f;
            }
            c.Tick(dt);
        }
        private void ArenaSpawnBots()
        {
            // Old bots are removed from fighters and destroyed before new ones are made, so
            // repeated Preps do not pile up bots.
            foreach (var kv in arenaBots)
                if (kv.Value != null) { fighters.Remove(kv.Value); Destroy(kv.Value.gameObject); }
            arenaBots.Clear();
            if (arenaCore == null || arenaRoot == null) return;
            int myTeam = ArenaMyTeam;
            // Bot strength scales with the player's level. Example: level 11 gives gear = 1 + 0.07
            // × 10 = 1.7, maxHp = weapon MaxHp × 0.6 × 1.7 × 1.15, and damageMult = 1.53.
            float gear = 1f + 0.07f * (Mathf.Max(1, Save.level) - 1);
            foreach (var p in arenaCore.players)
            {
                if (p.id == ArenaMe || p.left) continue;
                bool foe = p.team != myTeam;
                var w = ArenaSpawnWorld(p.team, p.idx);
                var go = new GameObject("RoboArena");
                go.transform.SetParent(arenaRoot, true);
                go.transform.position = w + Vector3.up * 0.1f;
                var f = go.AddComponent<Fighter>();
                // Each bot gets its own System.Random seeded from rng, and its outfit is tinted
                // red for foes and blue for allies.
                var look = RandomElfLook(new System.Random(rng.Next()));
                var color = foe ? ArenaRed : ArenaBlue;
                look.outfitO = color * 0.85f;
                f.Init(p.name, foe ? 5 : 0, color, look,
                    WeaponRegistry.RandomClassic(rng),
                    new DelayedBrain(new BotBrain(1), Mathf.Max(0.2f, arenaCore.phaseLeft)),
                    false, false);
                f.level = Mathf.Max(1, Save.level);
                f.maxHp = f.weapon.MaxHp * 0.6f * gear * 1.15f;
                f.hp = f.maxHp;
                f.damageMult = gear * 0.9f;
                f.facing = p.team == 0 ? Vector3.forward : Vector3.back;
                fighters.Add(f);
                // Keyed by the arena player id so deaths and HP syncing can map the Fighter back
                // to its ArenaCore entry.
                arenaBots[p.id] = f;
            }
        }
        // ----- painel: Fila / Ranking / Histórico / Temporada -------------
        private void OpenArenaPvpMenu()
        {
            dialog = null;
            showArenaPvp = true;
            // Opening the arena panel closes the other panels and any dialog.
            showInv = showTree = showMap = showChar = showQuests = showSocial = false;
            // arenaTab is clamped in case it holds a value outside the current tab list.
            arenaTab = Mathf.Clamp(arenaTab, 0, ArenaTabNames.Length - 1);
            RequestArenaStatus();
            Sfx.Play(Snd.Portal, 0.5f, 1.25f);
        }
        private void RequestArenaTop(int mode)
        {
            if (!WorldNet.Online || WorldNet.I == null) return;
            // The send time is stored per mode so the panel can limit refreshes to one every 5
            // seconds.
            arenaTopAt[mode] = Time.unscaledTime;
            byte m = (byte)mode;
            WorldNet.I.SendSocial(NetMsg.C_ArenaTop, w => w.Write(m));
        }
        private void RequestArenaHist()
        {
            if (!WorldNet.Online || WorldNet.I == null) return;
            arenaHistAt = Time.unscaledTime;
            WorldNet.I.SendSocial(NetMsg.C_ArenaHist, null);
        }
        /// <summary>
        /// Fields are read in wire order: name, tag, rating, wins, losses, tier, class byte. The
        /// tier is clamped to the known tier names, and class byte 255 becomes −1.
        /// </summary>
        private static ArenaTopRow ReadArenaRow(System.IO.BinaryReader r)
        {
            var row = new ArenaTopRow
            {
                name = r.ReadString(), tag = r.ReadString(),
                rating = r.ReadInt32(), wins = r.ReadInt32(), losses = r.ReadInt32(),
                tier = Mathf.Clamp(r.ReadByte(), 0, ArenaPvp.TierNames.Length - 1)
            };
            int cls = r.ReadByte();
            row.cls = cls == 255 ? -1 : cls;
            return row;
        }
        private void OnArenaTop(System.IO.BinaryReader r)
        {
            // Reply layout: mode, season, total ranked, row count, that many rows, then the
            // player's position. An extra row for the player follows only when the position is
            // beyond the rows sent.
            int mode = Mathf.Clamp(r.ReadByte(), 0, 2);
            arenaSeason = r.ReadInt32();
            arenaTopTotal[mode] = r.ReadInt32();
            int n = r.ReadByte();
            var list = arenaTop[mode];
            list.Clear();
            for (int i = 0; i < n; i++) list.Add(ReadArenaRow(r));
            arenaTopPos[mode] = r.ReadInt32();
            // Example: 20 rows and position 57 reads one more row for the player; position 3 or 0
            // leaves it null.
            arenaTopMine[mode] = arenaTopPos[mode] > n ? ReadArenaRow(r) : null;
            arenaTopGot[mode] = true;
        }
        private void OnArenaHist(System.IO.BinaryReader r)
        {
            arenaHist.Clear();
            // Each history row carries a timestamp, mode, map, outcome, rating delta and new
            // rating, both scores, and the mates and foes strings. Mode and map are clamped to 0–2
            // after reading.
            int n = r.ReadByte();
            for (int i = 0; i < n; i++)
            {
                var row = new ArenaHistRow
                {
                    when = r.ReadInt64(),
                    mode = r.ReadByte(), map = r.ReadByte(), outcome = r.ReadByte(),
                    delta = r.ReadInt16(), rating = r.ReadInt16(),
                    sa = r.ReadByte(), sb = r.ReadByte(),
                    mates = r.ReadString(), foes = r.ReadString()
                };
                row.mode = Mathf.Clamp(row.mode, 0, 2);
                row.map = Mathf.Clamp(row.map, 0, 2);
                arenaHist.Add(row);
            }
            arenaHistGot = true;
        }

        private void DrawArenaOverlays()
        {
            if (showArenaPvp) DrawArenaPvpPanel();
            DrawArenaFound();
        }
        private void DrawArenaPvpPanel()
        {
            // The panel cannot be shown while inside an arena; it closes itself instead.
            if (inArenaPvp) { showArenaPvp = false; return; }

            // Capped at 1040 × 690 and shrunk to fit smaller screens with margins.
            float pw = Mathf.Min(1040f, Gui.W - 40f), ph = Mathf.Min(690f, Gui.H - 60f);
            var rect = new Rect(Gui.W / 2f - pw / 2f, Gui.H / 2f - ph / 2f, pw, ph);
            float t0 = Time.unscaledTime;
            Gui.SoftGlow(rect, new Color(1f, 0.55f, 0.3f, 0.18f + 0.05f * Mathf.Sin(t0 * 1.5f)), 26f);
            Gui.GlassPanel(rect, 22f);
            Gui.RoundFrame(new Rect(rect.x + 3f, rect.y + 3f, rect.width - 6f, rect.height - 6f),
                new Color(1f, 0.75f, 0.4f, 0.32f), 1.5f, 8f);
            Gui.OrnateTitle(rect.center.x, rect.y + 40f, "Arena PvP", 30, 200f, 1f);
            Gui.Text(new Rect(rect.x, rect.y + 62f, rect.width, 20f),
                "Filas rápidas ranqueadas  •  Temporada " + arenaSeason, 14, Gui.GlassSub, TextAnchor.MiddleCenter);
            if (Gui.GlassClose(new Rect(rect.xMax - 46f, rect.y + 16f, 30f, 30f)))
            { showArenaPvp = false; return; }

            // abas
            float tx = rect.x + 30f;
            for (int i = 0; i < ArenaTabNames.Length; i++)
            {
                var tr = new Rect(tx, rect.y + 92f, 180f, 36f);
                string label = ArenaTabNames[i], ic = ArenaTabIcons[i];
                Color tint = i == 0 ? ArenaRed : i == 1 ? ArenaGold : i == 2 ? ArenaBlue : new Color(0.8f, 0.6f, 1f);
                if (Gui.PillTab(tr, label, ic, tint, arenaTab == i, 15))
                {
                    arenaTab = i;
                    // Clicking the Ranking tab refetches the selected mode if its data is over 5
                    // seconds old. History refetches if it never arrived or is over 10 seconds
                    // old.
                    if (i == 1 && Time.unscaledTime - arenaTopAt[arenaRankMode] > 5f)
                        RequestArenaTop(arenaRankMode);
                    if (i == 2 && (!arenaHistGot || Time.unscaledTime - arenaHistAt > 10f)) RequestArenaHist();
                }
                tx += 190f;
            }

            var body = new Rect(rect.x + 30f, rect.y + 142f, rect.width - 60f,
                rect.yMax - (rect.y + 142f) - 26f);
            // Tab 0 and any unexpected value show the queue tab.
            switch (arenaTab)
            {
                case 1: DrawArenaRanking(body); break;
                case 2: DrawArenaHistory(body); break;
                case 3: DrawArenaSeason(body); break;
                default: DrawArenaQueueTab(body); break;
            }
        }

        // insígnia da divisão: escudo/gema/estrela/coroa conforme a divisão
        private static void ArenaTierBadge(Rect b, int tier, float glow = 0f)
        {
            // The glyph follows the clamped tier: 0–2 shield, 3–4 gem, 5 star, 6 and above crown.
            // The glow strength scales the halo alpha, and 0 draws none.
            tier = Mathf.Clamp(tier, 0, ArenaPvp.TierNames.Length - 1);
            var tc = ArenaPvp.TierColor(tier);
            float rr = b.width / 2f;
            if (glow > 0f) Gui.SoftGlow(b, new Color(tc.r, tc.g, tc.b, 0.35f * glow), b.width * 0.35f);
            Gui.RoundRect(new Rect(b.x, b.y + 2f, b.width, b.height), new Color(0, 0, 0, 0.35f), rr);
            Gui.VGrad(b, Color.Lerp(tc, Color.white, 0.25f), Color.Lerp(tc, Color.black, 0.35f), rr);
            Gui.RoundFrame(b, new Color(1, 1, 1, 0.7f), Mathf.Max(1f, b.width / 30f), rr);
            string g = tier >= 6 ? "crown" : tier == 5 ? "star" : tier >= 3 ? "gem" : "shield";
            float s = b.width * 0.52f;
            Gui.Glyph(new Rect(b.center.x - s / 2f, b.center.y - s / 2f, s, s), g, new Color(0.12f, 0.08f, 0.05f, 0.9f));
        }
    }
}
