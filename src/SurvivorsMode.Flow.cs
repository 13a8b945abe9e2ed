/*
 * Runs a match from stage to stage. BeginStage resets the per-stage state and places camps,
 * chests, shrines and fountains. F at the altar calls the stage boss, and BossDown drops its
 * rewards and opens an exit beside the altar: a portal after stages 0 and 1, and a final crystal
 * after stage 2, where the deciding player either concludes or enters the endless Beyond. OnDied
 * routes each monster death to boss, mini-boss or ordinary drops, and UpdateOrbs pulls those drops
 * to the player and collects them through ApplyOrbReward. Hazards, horde relocation, camp towers
 * and atmosphere run alongside; online, the host drops loot, spawns Beyond elites and approves
 * towers, while clients send requests or apply what the host broadcasts.
 */
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    // Fluxo da partida: etapa, chefe, saída, Além, mortes, orbes, XP e pontuação.
    public partial class SurvivorsMode : MonoBehaviour
    {
        private bool clientBossSeen;

        // ================================================= jogador
        void HookPlayer(Fighter f)
        {
            // Points the fighter's preHit and cheatDeath callbacks at PlayerPreHit and
            // PlayerCheatDeath, so the fighter calls back into this mode.
            f.preHit = PlayerPreHit;
            f.cheatDeath = PlayerCheatDeath;
        }

        /// <summary>
        /// Puts the passive, shield, ult and hazard timers back to their start values. iceFallT
        /// also times the void bolts in UpdateStorm, so both hazard kinds first fall 4 s after a
        /// reset.
        /// </summary>
        void ResetPassiveState()
        {
            passiveTimer = 2f;
            shotCount = 0;
            secondUsed = 0;
            shieldReady = true; shieldT = 0f;
            ultHitBudget = 5f; ultWasReady = false;
            wasBusy = false;
            hazards.Clear();
            iceFallT = 4f;
        }

        // ================================================= etapa
        void BeginStage()
        {
            // The per-stage reset comes before any spawning: the old exit is removed and the boss
            // fields are cleared so the altar can call a new boss.
            stageClock = 0f;
            bossCalled = false; bossDown = false; boss = null; bossNetId = 0; clientBossSeen = false;
            ClearExit();
            finalCalm = false;
            spawnTimer = 1.5f;
            // NextDouble is in [0, 1), so the first horde comes between 45 s and just under 60 s.
            hordeTimer = 45f + (float)rng.NextDouble() * 15f;
            ResetMinis();
            BuildPool();
            hazards.Clear();
            SpawnCamps();                       // antes dos baús: o layout só depende do mapa (igual em todos)
            if (!NetClient) SpawnChests();      // o cliente recebe a lista pronta do host
            SpawnShrines();
            SpawnFountains();
            Sfx.PlayMusic(StageMusic);
        }

        // Ponto de chegada de um inimigo entre rMin e rMax do foco, de preferência fora da vista da câmera.
        Vector3 ArrivePos(Vector3 pp, float rMin, float rMax)
        {
            // The camera's forward is flattened to the ground plane. When the camera points almost
            // straight down (squared length ≤ 0.01), cone avoidance is switched off.
            Vector3 fwd = cam != null ? Combat.Flat(cam.transform.forward) : Vector3.zero;
            fwd = fwd.sqrMagnitude > 0.01f ? fwd.normalized : Vector3.zero;
            // Up to ten random tries are made. The first six skip directions within about 63° of
            // the camera's forward (dot above 0.45), and later tries accept any direction. A try
            // also fails on unwalkable ground, on a spot not free within 1.5 m, or on a height
            // more than 8 m from the focus. If all ten fail, RingPos picks the point.
            for (int i = 0; i < 10; i++)
            {
                float a = (float)rng.NextDouble() * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // as primeiras tentativas evitam o cone da frente da câmera
                if (i < 6 && fwd != Vector3.zero && Vector3.Dot(dir, fwd) > 0.45f) continue;
                float d = Mathf.Lerp(rMin, rMax, (float)rng.NextDouble());
                Vector3 P = pp + dir * d;
                // Clamping to the play limit before the checks pulls an off-map point onto the
                // border instead of dropping it, which can leave it nearer than rMin.
                P.x = Mathf.Clamp(P.x, -PlayLim, PlayLim); P.z = Mathf.Clamp(P.z, -PlayLim, PlayLim);
                if (!Walkable(P.x, P.z) || !FreeSpot(P, 1.5f)) continue;
                P.y = GroundY(P.x, P.z);
                if (Mathf.Abs(P.y - pp.y) > 8f) continue;
                return P;
            }
            return RingPos(pp, rMin, rMax);
        }

        // ================================================= altar e chefe
        void OnAltarFound()
        {
            Fx.Pillar(altarPos, new Color(1f, 0.6f, 0.35f), 24f, 2.2f, 1.4f);
            Sfx.Play(Snd.Shrine, 0.6f, 1f, 0f);
            Fx.Text("ALTAR ENCONTRADO", (player != null ? player.transform.position : altarPos) + Vector3.up * 2.8f,
                new Color(1f, 0.75f, 0.45f), 1.1f, 2f);
        }

        /// <summary>
        /// A press of F does one thing. Within 3.2 m of the altar, before the boss is called, it
        /// calls the boss; otherwise, next to an open stage portal, it moves on. The final crystal
        /// is handled by TryOpenFinalChoice instead.
        /// </summary>
        void UpdateAltar(Vector3 pp)
        {
            if (player == null || !player.IsAlive || downed || st != St.Play || paused) return;
            if (!InputUtil.KeyDown(AVKey.F)) return;
            if (!bossCalled && Combat.Flat(altarPos - pp).magnitude < 3.2f)
            {
                // A client only asks; the host or a local game calls the boss directly.
                if (NetClient) NetAskBoss(); else CallBoss();
                return;
            }
            if (!nearExit || !exitIsStage) return;
            if (NetClient)
            {
                Fx.Text("O host leva o grupo pelo portal", NoticePos(), NetBlue, 0.9f, 1.6f);
                return;
            }
            Fx.Warp(player.transform.position, LumenCyan, false);
            Sfx.Play(Snd.Portal, 0.8f, 1.1f, 0f);
            // The host moves everyone through HostNextStage. Locally, NextStage runs 0.5 s later
            // so the warp plays first, and the CancelInvoke beforehand stops a second press within
            // that window from queuing a second call.
            if (NetHost) { HostNextStage(); return; }
            CancelInvoke("NextStage");
            Invoke("NextStage", 0.5f);
        }

        // Partida local: o portal leva à próxima etapa, com o XP e os cristais que ficaram no chão.
        void NextStage()
        {
            // Checked again because the call is delayed: the run may have ended or left the in-run
            // states in the meantime.
            if (!running || NetOn || player == null || !InRunState) return;
            int xpSum = 0, crySum = 0;
            // Totals what is still on the ground so it carries into the next stage. Crystal orbs
            // add their crystal count, and only plain XP orbs add their value; mats, gear (gear ≥
            // 0), heal and magnet orbs add nothing. A crystal orb never also counts as XP.
            foreach (var o in orbs)
            {
                if (o.t == null) continue;
                if (o.crystal > 0) crySum += o.crystal;
                else if (o.mats <= 0 && o.gear < 0 && !o.heal && !o.magnet) xpSum += o.value;
            }
            // stageLevel 2 is the last stage: instead of entering a fourth, the local run ends as
            // a win, passing runMap + 1.
            if (stageLevel + 1 >= 3) { LocalEnd(true, runMap + 1); return; }
            NetEnterStage(phase, stageLevel + 1, 0, xpSum, crySum);
        }

        void CallBoss()
        {
            // bossCalled keeps it to one boss per stage; with no root or no boss definition,
            // nothing happens.
            if (bossCalled || root == null) return;
            MonsterDef def = PickStageBoss();
            if (def == null) return;
            // The boss appears 9 m along +z from the altar, and OpenExit later puts the exit 9 m
            // along −z, on the opposite side.
            Vector3 sp = altarPos + new Vector3(0f, 0f, 9f);
            if (!Walkable(sp.x, sp.z)) sp = WalkableNear(altarPos, 9f);
            // Level is MobLevel + 4 + stageLevel. The last argument is 2.5 x (1 + 0.25 x
            // stageLevel) x CoopBoss: 2.5 on stage 0, 3.125 on stage 1 and 3.75 on stage 2, before
            // the co-op factor.
            Fighter f = SpawnMob(def, MobLevel + 4 + stageLevel, sp, 2.5f * (1f + 0.25f * stageLevel) * CoopBoss);
            f.isBoss = true;
            f.knockResist = Mathf.Max(f.knockResist, 0.9f);
            if (f.brain is MonsterBrain mb) mb.relentless = true;
            boss = f;
            bossCalled = true;
            Sfx.PlayMusic(Music.Boss);
            Fx.Pillar(f.transform.position, HudRed, 30f, 3f, 1.5f);
            Fx.Shake(0.4f, 0.5f);
            Announce("O CHEFE DESPERTOU!", f.displayName, HudRed, 3f, (int)Snd.Roar, 1f, 0.9f);
            // The host pushes the run state so clients learn that a boss was called.
            if (NetHost) HostSendRun();
        }

        MonsterDef PickStageBoss()
        {
            // In Bagunça a fun boss is tried first; a negative id falls through to the normal
            // pool.
            if (Bagunca)
            {
                int fid = PickFunBoss();
                if (fid >= 0) return MonsterDefs.Get(fid);
            }
            var ids = new List<int>();
            // Maps the phase to its zones; phase 2, or any value other than 0, 1 and 3, uses
            // ruins, crystal and volcano.
            Zone[] zs = phase == 0 ? new[] { Zone.Forest, Zone.Meadow }
                : phase == 1 ? new[] { Zone.Desert }
                : phase == 3 ? new[] { Zone.Ice }
                : new[] { Zone.Ruins, Zone.Crystal, Zone.Volcano };
            foreach (Zone z in zs)
            {
                ids.Add(MonsterDefs.RegionBoss(z));
                ids.Add(MonsterDefs.DungeonBoss(z));
            }
            if (phase == 3) { ids.Add(MonsterDefs.FrostanBossId); ids.Add(MonsterDefs.IcenusBossId); ids.Add(MonsterDefs.IceWolfBossId); ids.Add(MonsterDefs.FrostKingId); }
            var opt = new List<int>();
            // The first pass drops negative ids, duplicates and anything already in usedBosses. If
            // that leaves nothing, the second pass allows repeats, and with no valid id at all
            // MonsterDefs.BossId is used. For example, phase 1 with both desert bosses already
            // used picks one of them again.
            foreach (int id in ids) if (id >= 0 && !opt.Contains(id) && !usedBosses.Contains(id)) opt.Add(id);
            if (opt.Count == 0) foreach (int id in ids) if (id >= 0 && !opt.Contains(id)) opt.Add(id);
            int pick = opt.Count > 0 ? opt[rng.Next(opt.Count)] : MonsterDefs.BossId;
            usedBosses.Add(pick);
            return MonsterDefs.Get(pick);
        }

        // Chefe da etapa caiu: recompensa e a saída se abre no altar.
        void BossDown(Fighter victim, Vector3 p)
        {
            bossDown = true;
            boss = null;
            // Twenty XP orbs worth 8 + 4·stageLevel each, which is 160 in all on stage 0 and 320
            // on stage 2. The height from insideUnitSphere does no harm because DropOrb rebuilds y
            // from the ground.
            for (int i = 0; i < 20; i++)
                DropOrb(p + Random.insideUnitSphere * 3.5f, 8 + stageLevel * 4, false);
            DropOrb(p + Vector3.right * 1.4f, 0, true);
            DropCrystalsFor(victim, p, true);
            DropMats(p + Vector3.forward * 1.5f, 14 + stageLevel * 5);
            // One gear drop per player, using CoopCount rounded and at least 1. The drops are
            // spread evenly on a 2.4 m circle, so three players get them at 0°, 120° and 240°.
            int gear = Mathf.Max(1, Mathf.RoundToInt(CoopCount));
            for (int i = 0; i < gear; i++)
            {
                float a = i * Mathf.PI * 2f / gear;
                DropGear(p + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 2.4f, 2);
            }
            Fx.Shake(0.6f, 0.6f);
            Fx.Burst(p + Vector3.up * 2f, HudGold, 40, 11f, 0.18f, 1f, 4f, 0.8f);
            Sfx.PlayMusic(StageMusic);
            // Stages 0 and 1 open a portal; stage 2 opens the final crystal, and OpenExit turns on
            // finalCalm for it.
            OpenExit(stageLevel < 2);
            if (stageLevel < 2)
                Announce("CHEFE DERROTADO!", "o portal do altar se abriu  •  siga para a próxima etapa", HudGold, 3.5f, (int)Snd.Fanfare, 1f, 1f);
            else
                Announce("JORNADA COMPLETA!", "a horda recua  •  entre no Cristal de Lumenrael", LumenCyan, 4f, (int)Snd.Fanfare, 1f, 1f);
            if (NetHost) HostSendRun();
        }

        void OpenExit(bool stage)
        {
            // Removes any earlier exit so only one exists at a time.
            ClearExit();
            if (root == null) return;
            exitIsStage = stage;
            // finalCalm is the inverse of stage, so TryOpenFinalChoice only responds at the final
            // crystal.
            finalCalm = !stage;
            Vector3 p = altarPos + new Vector3(0f, 0f, -9f);
            if (!Walkable(p.x, p.z)) p = WalkableNear(altarPos, 9f);
            // y is taken from the ground even after the WalkableNear fallback.
            p.y = GroundY(p.x, p.z);
            exitPos = p;
            exitCrystal = VoxelFactory.Pivot(root, p, stage ? "PortalDoAltar" : "CristalDeLumenrael");
            Color c = LumenCyan, hot = Color.Lerp(LumenCyan, Color.white, 0.55f);
            if (stage)
            {
                // arco de pedra com o véu de luz
                Color stone = VoxelFactory.Hex("4a5368");
                for (int i = 0; i < 14; i++)
                {
                    // Fourteen stones on a half-ellipse: a runs from 0 to π in 13 steps, with x =
                    // 1.8·cos a and y = 0.3 + 2.6·sin a. The ends rest at x = ±1.8, y = 0.3, and
                    // the top stone sits at y = 2.9.
                    float a = i / 13f * Mathf.PI;
                    VoxelFactory.Cube(exitCrystal, new Vector3(Mathf.Cos(a) * 1.8f, 0.3f + Mathf.Sin(a) * 2.6f, 0f), new Vector3(0.5f, 0.5f, 0.5f), stone, false, false, true, "v");
                }
                var veil = VoxelFactory.Pivot(exitCrystal, new Vector3(0f, 1.4f, 0f), "Veu");
                VoxelFactory.Cube(veil, Vector3.zero, new Vector3(2.9f, 2.4f, 0.08f), c, true, false, false, "v");
                VoxelFactory.Cube(veil, Vector3.zero, new Vector3(1.6f, 1.5f, 0.1f), hot, true, false, false, "v");
                veil.gameObject.AddComponent<SurvSpin>().speed = 25f;
            }
            else
            {
                // cristal flutuante e base de runas
                VoxelFactory.Cube(exitCrystal, new Vector3(0f, 0.1f, 0f), new Vector3(2.6f, 0.2f, 2.6f), VoxelFactory.Hex("3a4256"), false, false, true, "v");
                var gem = VoxelFactory.Pivot(exitCrystal, new Vector3(0f, 2.2f, 0f), "Cristal");
                VoxelFactory.Cube(gem, Vector3.zero, new Vector3(0.9f, 1.8f, 0.9f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                VoxelFactory.Cube(gem, new Vector3(0f, 1.05f, 0f), new Vector3(0.5f, 0.5f, 0.5f), hot, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                VoxelFactory.Cube(gem, new Vector3(0f, -1.05f, 0f), new Vector3(0.5f, 0.5f, 0.5f), hot, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                gem.gameObject.AddComponent<SurvSpin>().speed = 40f;
            }
            Fx.Pillar(p, c, 26f, 2.6f, 1.6f);
            Fx.Ring(p + Vector3.up * 0.2f, 0.5f, c, 32, 10f, 0.1f, 0.3f, 0.5f);
            Sfx.Play(Snd.Portal, 0.9f, stage ? 1f : 0.8f, 0f);
        }

        void ClearExit()
        {
            // Unity's Destroy takes effect at the end of the frame, so the reference is cleared at
            // once. This makes nearExit false immediately and lets OpenExit build a new exit in
            // the same frame.
            if (exitCrystal != null) Destroy(exitCrystal.gameObject);
            exitCrystal = null;
        }

        // Cristal de Lumenrael: F abre a escolha final (só quem decide: o jogador local ou o host).
        void TryOpenFinalChoice()
        {
            // Only the deciding side opens the choice, so clients return here. The exit must also
            // be the final crystal, with finalCalm on and the Beyond not yet entered.
            if (!finalCalm || exitIsStage || endless || NetClient || st != St.Play || paused) return;
            if (!nearExit || !InputUtil.KeyDown(AVKey.F)) return;
            st = St.EndChoice;
            menuT = Time.unscaledTime;
            // Only an offline game freezes time; online, the menu opens over a running world.
            if (!NetOn) Time.timeScale = 0f;
            Sfx.Play(Snd.Gong, 0.5f, 0.9f, 0f);
        }

        void ChooseConclude()
        {
            // The time scale is restored before ending, since TryOpenFinalChoice may have set it
            // to 0.
            Time.timeScale = 1f;
            st = St.Play;
            if (NetHost) HostEnd(true, runMap + 1);
            else LocalEnd(true, runMap + 1);
        }

        void ChooseBeyond()
        {
            Time.timeScale = 1f;
            st = St.Play;
            // The host tells clients with a one-byte message; OnBeyond reads that byte and enters
            // the Beyond on the client's side.
            if (NetHost) NetSendAll(MBeyond, RoomService.Build(w => w.Write((byte)1)));
            EnterBeyond();
        }

        void OnBeyond(ulong sender, BinaryReader r)
        {
            // Only clients inside a run act; the byte is read just to consume the payload.
            if (!NetClient || !InRunState) return;
            r.ReadByte();
            EnterBeyond();
        }

        // ================================================= o Além (modo sem fim)
        void EnterBeyond()
        {
            // Thanks to the endless flag, a second call does nothing.
            if (endless) return;
            endless = true;
            endlessT = 0f; endlessTier = 0;
            finalCalm = false;
            ClearExit();
            // o relógio passa do limite: a horda corrupta cresce sem parar
            stageClock = Mathf.Max(stageClock, StageTime);
            // Marked as announced because the clock has just been pushed past StageTime.
            overtimeAnnounced = true;
            if (st == St.EndChoice) st = St.Play;
            Sfx.PlayMusic(CorruptMusic);
            Fx.Banner("O ALÉM", "as hordas sombrias não param de crescer", BeyondCol, 4f);
            Fx.Shake(0.3f, 0.5f);
        }

        void ResetBeyond()
        {
            ClearExit();
            endless = false;
            endlessT = 0f;
            endlessTier = 0;
            finalCalm = false;
            concluded = false;
        }

        void UpdateBeyond(float dt, Vector3 pp)
        {
            if (!endless) return;
            endlessT += dt;
            // tier = 1 + floor(endlessT / 30): tier 1 for the first 30 s, tier 2 from 30 s, tier 4
            // from 90 s. Each new tier runs once, and tier 1 shows no banner. A frame that crosses
            // two thresholds jumps straight to the higher tier.
            int tier = 1 + Mathf.FloorToInt(endlessT / 30f);
            if (tier <= endlessTier) return;
            endlessTier = tier;
            if (tier <= 1) return;
            Fx.Banner("ALÉM +" + tier, "as sombras ficam mais fortes", BeyondCol, 2.5f);
            Sfx.Play(Snd.DarkMagic, 0.6f, 0.9f, 0f);
            // Only the host or a local game spawns, one elite per tier, at level MobLevel + 3 +
            // tier and scale (1.6 + 0.2·tier)·CoopHp (2.0 at tier 2), 34 to 46 m from the spawn
            // origin.
            if (!NetClient && elitePool.Count > 0 && player != null)
            {
                Fighter e = SpawnMob(elitePool[rng.Next(elitePool.Count)], MobLevel + 3 + tier, ArrivePos(SpawnOrigin(pp), 34f, 46f), (1.6f + 0.2f * tier) * CoopHp);
                MakeCorruptLook(e);
            }
        }

        // ================================================= mortes
        void OnDied(Fighter victim, Fighter killer)
        {
            if (!running || victim == null) return;
            if (victim == player) { OnPlayerDied(); return; }
            if (!victim.isMonster) return;
            // A client only counts its own kill and ult charge; drops, counts and removal come
            // from the host.
            if (NetClient)
            {
                if (killer != null && killer == player) { myKills++; UltOnKill(victim); }
                return;
            }
            Vector3 p = victim.transform.position;
            // A broken fountain goes to its own handler and returns before the kill count, the
            // mobTrack cleanup and the delayed Destroy below.
            if (IsFountain(victim)) { OnFountainBroken(victim, killer); return; }
            kills++;
            bool mine = killer != null && killer == player;
            if (mine) { myKills++; UltOnKill(victim); }
            if (Bagunca) { if (mine) BagOnKill(victim); BagMobDied(victim); }
            // Mini-bosses are checked before the stage boss, and only ordinary monsters get the
            // regular drops.
            if (IsMiniBoss(victim)) MiniBossDown(victim, p);
            else if (victim == boss) BossDown(victim, p);
            else
            {
                bool elite = victim.monsterDef != null && victim.monsterDef.elite;
                // Regular XP is 5 + 2·stageLevel for an elite; otherwise it is 1, or 2 when
                // MapTier is 2 or more.
                DropOrb(p, elite ? 5 + stageLevel * 2 : 1 + (MapTier >= 2 ? 1 : 0), false);
                DropCrystalsFor(victim, p, false);
                DropExtrasFor(victim, p);
                // One roll decides the rare extra: below 0.012 a heal orb (1.2%), from 0.012 up to
                // 0.016 a magnet (0.4%), otherwise nothing.
                double r = rng.NextDouble();
                if (r < 0.012) DropOrb(p + Vector3.right * 0.8f, 0, true);
                else if (r < 0.016) DropMagnet(p + Vector3.left * 0.8f);
            }
            if (victim.mobId != 0) mobTrack.Remove(victim.mobId);
            if (NetHost) HostMobGone(victim);
            // o corpo some depois do efeito; a lista de lutadores o solta no próximo Update
            Destroy(victim.gameObject, 1f);
        }

        void OnPlayerDied()
        {
            // Online, a death only puts the player down, unless they are already a ghost; no
            // defeat is recorded here.
            if (NetOn)
            {
                if (InRunState && st != St.Ghost) OnLocalDownOnline();
                return;
            }
            // Ignored if the run has already ended or never began.
            if (st == St.Dead || st == St.Victory || st == St.Select) return;
            // Open chest and shrine picks and the pause are dropped, and the time scale is set
            // back to 1 in case it was frozen.
            chestPick = false; shrinePick = false; openingChest = null;
            paused = false;
            Time.timeScale = 1f;
            st = St.Dead;
            Fx.Banner(endless ? "O ALÉM TE LEVOU" : "VOCÊ CAIU", $"Sobreviveu {Clock(runClock)}  •  {kills} monstros", new Color(1f, 0.4f, 0.4f), 4f);
            Sfx.Play(Snd.Defeat, 0.8f, 1f, 0f);
            RunEnded();
        }

        // ================================================= horda
        // Mantém a horda em cima dos heróis: alvo mais próximo, e quem fica longe ou preso reaparece perto.
        void UpdateHordeMonsters(Vector3 pp)
        {
            float now = Time.time;
            for (int i = 0; i < fighters.Count; i++)
            {
                Fighter f = fighters[i];
                // Only living, non-puppet monsters are handled; fountains are skipped.
                if (f == null || !f.isMonster || !f.IsAlive || f.puppet || IsFountain(f)) continue;
                Vector3 fp = f.transform.position;
                Fighter hero = NearestHero(fp, out float d);
                if (hero == null) continue;
                // Every monster, bosses and minis included, is retargeted to the nearest hero on
                // each call.
                if (f.brain is MonsterBrain mb) mb.target = hero;
                // The boss, minis and mobs without an id are never moved.
                if (f == boss || minis.Contains(f) || f.mobId == 0) continue;
                // A mob farther than 110 m from every hero is moved at once.
                bool relocate = d > 110f;
                if (!relocate)
                {
                    // A mob seen for the first time is only recorded, with its position and the
                    // time.
                    if (!mobTrack.TryGetValue(f.mobId, out Vector4 tr)) { mobTrack[f.mobId] = new Vector4(fp.x, fp.z, now, 0f); continue; }
                    // Each mob is checked at most once per 8 s.
                    if (now - tr.z < 8f) continue;
                    // preso: andou menos de 1,5 m em 8 s longe do herói
                    relocate = new Vector2(fp.x - tr.x, fp.z - tr.y).magnitude < 1.5f && d > 20f;
                    // The record restarts after every check, moved or not. For example, a mob that
                    // moved 1 m in 8 s while 25 m away is relocated, but the same mob at 15 m
                    // stays.
                    mobTrack[f.mobId] = new Vector4(fp.x, fp.z, now, 0f);
                }
                if (!relocate) continue;
                // Relocated mobs land 34 to 46 m from the hero, 0.15 above the ground, and their
                // record restarts there.
                Vector3 np = ArrivePos(hero.transform.position, 34f, 46f);
                np.y = GroundY(np.x, np.z) + 0.15f;
                f.Teleport(np);
                mobTrack[f.mobId] = new Vector4(np.x, np.z, now, 0f);
            }
        }

        // ================================================= orbes
        void DropOrb(Vector3 p, int value, bool heal = false)
        {
            if (root == null) return;
            // Only the x and z of p are used; the orb floats 0.5 above the ground.
            float gy = GroundY(p.x, p.z);
            Transform t = VoxelFactory.Pivot(root, new Vector3(p.x, gy + 0.5f, p.z), heal ? "Vida" : "Experiencia");
            // A heal orb carries no value, so UpdateOrbs only collects it from close range.
            if (heal)
            {
                Color red = new Color(1f, 0.3f, 0.4f);
                VoxelFactory.Cube(t, new Vector3(-0.09f, 0.06f, 0f), new Vector3(0.2f, 0.2f, 0.14f), red, true, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0.09f, 0.06f, 0f), new Vector3(0.2f, 0.2f, 0.14f), red, true, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0f, -0.08f, 0f), new Vector3(0.22f, 0.22f, 0.14f), red, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                AddOrb(new Orb { t = t, heal = true });
                return;
            }
            value = Mathf.Max(1, value);
            // Three tiers by value: 15 or more is drawn at 1.5 size, 5 to 14 at 1.25, and below 5
            // at 1, each in its own color; values below 1 have just been raised to 1.
            Color c = value >= 15 ? new Color(0.8f, 0.45f, 1f) : value >= 5 ? new Color(0.45f, 1f, 0.55f) : new Color(0.45f, 0.8f, 1f);
            float s = value >= 15 ? 1.5f : value >= 5 ? 1.25f : 1f;
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(0.18f, 0.26f, 0.18f) * s, c, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            VoxelFactory.Cube(t, new Vector3(0f, 0.05f, 0f), new Vector3(0.08f, 0.1f, 0.08f) * s, Color.Lerp(c, Color.white, 0.6f), true, false, false, "v");
            AddOrb(new Orb { t = t, value = value });
        }

        void DropMagnet(Vector3 p)
        {
            if (root == null) return;
            Transform t = VoxelFactory.Pivot(root, new Vector3(p.x, GroundY(p.x, p.z) + 0.55f, p.z), "Ima");
            Color red = new Color(0.95f, 0.25f, 0.25f), steel = new Color(0.85f, 0.88f, 0.95f);
            VoxelFactory.Cube(t, new Vector3(0f, -0.14f, 0f), new Vector3(0.42f, 0.12f, 0.12f), red, false, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(-0.15f, 0.04f, 0f), new Vector3(0.12f, 0.26f, 0.12f), red, false, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0.15f, 0.04f, 0f), new Vector3(0.12f, 0.26f, 0.12f), red, false, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(-0.15f, 0.2f, 0f), new Vector3(0.12f, 0.08f, 0.12f), steel, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0.15f, 0.2f, 0f), new Vector3(0.12f, 0.08f, 0.12f), steel, true, false, false, "v");
            // A magnet has no value, so UpdateOrbs only collects it within 1.8 m.
            AddOrb(new Orb { t = t, magnet = true });
        }

        // Giro dos orbes, atração pelo alcance de coleta (ou pelo ímã) e a coleta.
        void UpdateOrbs(float dt, Vector3 pp)
        {
            // Orbs keep spinning while pickup is off. They are only pulled while the player is
            // alive, not downed, not a ghost and inside a run.
            bool can = player != null && player.IsAlive && !downed && st != St.Ghost && InRunState;
            Vector3 target = pp + Vector3.up * 0.6f;
            float pullR = pickupR;
            float speed = 14f * MagnetPullMult;
            bool xpLeft = false;
            float spin = 140f * dt;
            // Runs backwards because entries are removed inside the loop.
            for (int i = orbs.Count - 1; i >= 0; i--)
            {
                Orb o = orbs[i];
                if (o.t == null) { orbs.RemoveAt(i); continue; }
                o.t.Rotate(0f, spin, 0f, Space.World);
                // XP, crystal and mats orbs are pulled inside pickupR, or from anywhere while
                // magnetAll is on; heal, magnet and other orbs only within 1.8 m.
                bool loose = o.value > 0 || o.crystal > 0 || o.mats > 0;
                if (o.value > 0) xpLeft = true;
                if (!can) continue;
                Vector3 pos = o.t.position;
                float d = Combat.Flat(target - pos).magnitude;
                bool pull = loose ? (d < pullR || magnetAll) : d < 1.8f;
                if (!pull) continue;
                // Speed is 14·MagnetPullMult plus 30 − d, so an orb speeds up as it nears: at d =
                // 10 the bonus is 20, at d = 2 it is 28, and beyond 30 m there is none.
                o.t.position = Vector3.MoveTowards(pos, target, (speed + Mathf.Max(0f, 30f - d)) * dt);
                // Collected once within about 1.1 m in 3D (squared distance 1.2).
                if ((o.t.position - target).sqrMagnitude > 1.2f) continue;
                orbs.RemoveAt(i);
                // Online, the orb leaves the local list and goes to NetPickOrb, without being
                // destroyed or applied here.
                if (NetOn) { NetPickOrb(o); continue; }
                Vector3 at = o.t.position;
                Destroy(o.t.gameObject);
                ApplyOrbReward(OrbKindOf(o), OrbVal(o), true, at);
            }
            // The magnet ends once no orb with XP value is left anywhere, in range or not.
            if (magnetAll && !xpLeft) magnetAll = false;
        }

        // ================================================= XP da partida
        static int XpNeedFor(int lv) => 5 + (lv - 1) * 4 + (lv - 1) * (lv - 1) / 3;

        void GainXp(int amount)
        {
            if (amount <= 0) return;
            // Scaled by xpMult and rounded, but any positive amount gives at least 1.
            xp += Mathf.Max(1, Mathf.RoundToInt(amount * xpMult));
            int gained = 0;
            // XpNeedFor uses integer math, 5 + 4(lv − 1) + (lv − 1)²/3, giving 5, 9, 14 and 20 for
            // levels 1 to 4. One gain can pass several levels: at level 1 with 0 XP, 16 XP pays 5
            // for level 2 and 9 for level 3, leaving 2 toward 14.
            while (xp >= xpNeed)
            {
                xp -= xpNeed;
                plvl++;
                gained++;
                xpNeed = XpNeedFor(plvl);
            }
            if (gained == 0) return;
            // Levels wait in pendingLevels, and the menu only opens now in St.Play with the player
            // alive and not downed.
            pendingLevels += gained;
            if (player != null && player.IsAlive)
            {
                Fx.Text("NÍVEL " + plvl + "!", player.transform.position + Vector3.up * 2.6f, Gui.Accent, 1.2f, 1.2f);
                Sfx.Play(Snd.LevelUp, 0.6f, 1f, 0f);
            }
            if (st == St.Play && player != null && player.IsAlive && !downed) OpenLevelUp();
        }

        // ================================================= pontuação e ranking
        int ComputeScore()
        {
            // Concluding or entering the Beyond counts all three stages. Otherwise it is
            // stageLevel, plus one if this stage's boss fell, capped at 3.
            int stagesWon = concluded || endless ? 3 : Mathf.Clamp(stageLevel + (bossDown ? 1 : 0), 0, 3);
            // Example: 200 kills, 600 s, level 20, two stages won, 5 chests, best combo 50, no
            // Beyond and MapTier 0 give 2000 + 1200 + 800 + 3000 + 750 + 200 = 7950. That total is
            // then multiplied by DiffReward, rounded and floored at 0.
            float s = kills * 10f + Mathf.FloorToInt(runClock) * 2f + plvl * 40f + stagesWon * 1500f
                    + run.chestsOpened * 150f + comboBest * 4f + endlessTier * 800f + MapTier * 1000f;
            return Mathf.Max(0, Mathf.RoundToInt(s * DiffReward));
        }

        void SubmitRanking()
        {
            // rankSubmitted lets a run submit only once; the score stays in lastScore.
            if (rankSubmitted) return;
            rankSubmitted = true;
            lastScore = ComputeScore();
            GameRanking.SubmitSurvivors(lastScore, runClock, Char.name, StageText(), kills, endless);
        }

        string StageText()
        {
            // The Beyond label shows at least +1, even before the first tier is reached.
            if (endless) return PhaseName + "  •  Além +" + Mathf.Max(1, endlessTier);
            if (concluded || st == St.Victory) return PhaseName + "  •  concluído";
            return PhaseName + "  •  etapa " + (Mathf.Clamp(stageLevel, 0, 2) + 1) + "/3";
        }

        static string Clock(float s)
        {
            int t = Mathf.Max(0, Mathf.FloorToInt(s));
            // 3725 s gives "1:02:05", 125 s gives "2:05", and a negative value shows "0:00".
            int h = t / 3600, m = t / 60 % 60, sec = t % 60;
            return h > 0 ? h + ":" + m.ToString("00") + ":" + sec.ToString("00") : m + ":" + sec.ToString("00");
        }

        // ================================================= perigos do mapa
        private struct Hazard { public Vector3 p; public float t, r; public bool ice; }
        /// <summary>
        /// Storm bolts and ice blocks both wait here, counting t down to their strike.
        /// </summary>
        private readonly List<Hazard> hazards = new List<Hazard>();

        // Ermo corrompido: raios do vazio caem perto do herói, com aviso no chão.
        void UpdateStorm(float dt, Vector3 pp)
        {
            // Shares iceFallT with UpdateIceFall. The delay between bolts goes from 6 s on stage 0
            // to 4.75 s on stage 1 and 3.5 s on stage 2.
            iceFallT -= dt;
            if (iceFallT <= 0f && player != null && player.IsAlive && !downed)
            {
                iceFallT = Mathf.Lerp(6f, 3.5f, stageLevel / 2f);
                Vector3 p = pp + Scatter(9f);
                p.y = GroundY(p.x, p.z);
                Telegraph.Circle(p, 3f, 1f, CorruptVfx.Purple, null);
                hazards.Add(new Hazard { p = p, t = 1f, r = 3f, ice = false });
            }
            TickHazards(dt);
        }

        // Alpes: blocos de gelo despencam do céu; a sombra avisa onde vão cair.
        void UpdateIceFall(float dt, Vector3 pp)
        {
            iceFallT -= dt;
            if (iceFallT <= 0f && player != null && player.IsAlive && !downed)
            {
                // The delay runs from 5 s down to 2.8 s by stage and is multiplied by 0.7 in
                // overtime. Stage 2 drops 1 + 2 = 3 blocks, the first close (Scatter 5) and the
                // rest wider (Scatter 12).
                iceFallT = Mathf.Lerp(5f, 2.8f, stageLevel / 2f) * (Overtime ? 0.7f : 1f);
                int n = 1 + stageLevel;
                for (int i = 0; i < n; i++)
                {
                    Vector3 p = pp + Scatter(i == 0 ? 5f : 12f);
                    p.y = GroundY(p.x, p.z);
                    Telegraph.Circle(p, 2.4f, 1.2f, new Color(0.7f, 0.9f, 1f), null);
                    hazards.Add(new Hazard { p = p, t = 1.2f, r = 2.4f, ice = true });
                }
            }
            TickHazards(dt);
        }

        void TickHazards(float dt)
        {
            // Hazard is a struct, so the decremented copy must be written back while it still
            // waits.
            for (int i = hazards.Count - 1; i >= 0; i--)
            {
                Hazard h = hazards[i];
                h.t -= dt;
                if (h.t > 0f) { hazards[i] = h; continue; }
                hazards.RemoveAt(i);
                if (h.ice)
                {
                    Fx.Burst(h.p + Vector3.up * 0.4f, new Color(0.8f, 0.95f, 1f), 18, 7f, 0.16f, 0.6f, 14f, 0.5f);
                    Fx.Shockwave(h.p, h.r, new Color(0.7f, 0.9f, 1f), 0.5f);
                    Sfx.Play(Snd.IceBig, 0.5f, 1.1f);
                }
                else SlamFx(h.p);
                if (player == null || !player.IsAlive || downed || st == St.Ghost) continue;
                Vector3 me = player.transform.position;
                // A hit needs the player within r plus half the body radius on the flat, and
                // within 3 m in height.
                if (Combat.Flat(me - h.p).magnitude > h.r + player.bodyRadius * 0.5f || Mathf.Abs(me.y - h.p.y) > 3f) continue;
                Vector3 push = Combat.Flat(me - h.p);
                // The push goes straight away from the center, or backward from the player's
                // facing when standing right on it.
                push = push.sqrMagnitude > 0.01f ? push.normalized : -player.facing;
                // Damage is a share of max HP: 10% plus 3% per stage, so 16% on stage 2.
                player.TakeHit(new HitInfo { damage = player.maxHp * (0.1f + 0.03f * stageLevel), stun = 0.3f,
                    fxColor = h.ice ? new Color(0.7f, 0.9f, 1f) : CorruptVfx.Purple, knockback = push * 7f, heavy = true });
            }
        }

        // Estrondo do chefe do vazio ao aterrissar.
        void SlamFx(Vector3 p)
        {
            Fx.Shockwave(p, CamDistMin, CorruptVfx.Purple, 0.7f);
            CorruptVfx.Crack(p, CamDistMin, CorruptVfx.Purple, 3f);
            Fx.Burst(p + Vector3.up * 0.3f, CorruptVfx.Purple, 22, 9f, 0.16f, 0.6f, 12f, 0.6f);
            Fx.Shake(0.35f, 0.3f);
            Sfx.Play(Snd.UltBoom, 0.6f, 0.8f, 0f);
        }

        // Boneco do chefe (cliente) que saltou longe: a fenda aparece onde ele chegou.
        void RiftArrive(Vector3 p)
        {
            p.y = GroundY(p.x, p.z);
            Fx.Warp(p, CorruptVfx.Purple, true);
            CorruptVfx.Rift(p, BossIntroDur + 1f, UltHitRefill + 1f, 0.45f, 0.7f, 0.5f, CorruptVfx.Purple, true);
            Telegraph.Circle(p, CamDistMin, 0.75f, CorruptVfx.Purple, null);
            Sfx.Play(Snd.Portal, 0.6f, 0.8f, 0f);
        }

        // Partículas do vazio flutuando em volta da câmera no ermo.
        void UpdateVoidMotes()
        {
            if (mapRoot == null || phase != 2) return;
            Vector3 c = CamPos();
            // 10 motes on PerfTier 2 or higher, 24 otherwise; the count is fixed when the list is
            // first built.
            int want = PerfTier.Level >= 2 ? 10 : 24;
            if (voidMotes == null)
            {
                voidMotes = new List<Transform>();
                var holder = VoxelFactory.Pivot(mapRoot, c, "MotasDoVazio");
                for (int i = 0; i < want; i++)
                {
                    var m = VoxelFactory.Pivot(holder, Vector3.zero, "m");
                    VoxelFactory.Cube(m, Vector3.zero, Vector3.one * 0.12f, CorruptVfx.Purple, true, false, false, "v");
                    m.position = c + new Vector3(Random.Range(-20f, 20f), Random.Range(0.5f, 8f), Random.Range(-20f, 20f));
                    voidMotes.Add(m);
                }
            }
            float t = Time.time, dt = Time.deltaTime;
            for (int i = 0; i < voidMotes.Count; i++)
            {
                Transform m = voidMotes[i];
                if (m == null) continue;
                // Each mote drifts up 0.6 m/s with a sideways wobble offset by its index. Past 22
                // m on the flat or 10 m above the camera, it respawns in a 40 x 40 m box around
                // the camera, from 1 m below to 2 m above it.
                Vector3 p = m.position + new Vector3(Mathf.Sin(t * 0.7f + i), 0.6f, Mathf.Cos(t * 0.5f + i * 1.3f)) * dt;
                // sai do raio: renasce do outro lado em volta da câmera
                if (Combat.Flat(p - c).sqrMagnitude > 22f * 22f || p.y > c.y + 10f)
                    p = c + new Vector3(Random.Range(-20f, 20f), Random.Range(-1f, 2f), Random.Range(-20f, 20f));
                m.position = p;
            }
        }

        // ================================================= acampamentos e torres
        void ClearCamps()
        {
            foreach (var c in camps) if (c.root != null) Destroy(c.root.gameObject);
            camps.Clear();
            foreach (var b in bolts) if (b.t != null) Destroy(b.t.gameObject);
            bolts.Clear();
        }

        // Layout a partir da semente do mapa e só dos obstáculos do próprio mapa: igual em todos os jogadores.
        void SpawnCamps()
        {
            ClearCamps();
            if (root == null || tH == null) return;
            // A private Random seeded from mapSeed, phase and stageLevel places the camps, so the
            // shared rng sequence is not consumed.
            var rg = new System.Random(mapSeed * 17 + phase * 41 + stageLevel * 7 + 29);
            int want = runShort ? 2 : 3;
            float lim = PlayLim - 14f;
            int mb = Mathf.Clamp(mapBlockers, 0, blockers.Count);
            // Up to 3000 tries; if they run out, fewer camps than wanted are placed.
            for (int tries = 0; tries < 3000 && camps.Count < want; tries++)
            {
                Vector3 p = new Vector3(Mathf.Lerp(-lim, lim, (float)rg.NextDouble()), 0f, Mathf.Lerp(-lim, lim, (float)rg.NextDouble()));
                // A camp must be at least 60 m from the map center, on walkable ground, and pass
                // FlatSpot with radius 7 and tolerance 0.8.
                if (p.sqrMagnitude < 60f * 60f || !Walkable(p.x, p.z) || !FlatSpot(p.x, p.z, 7f, 0.8f, out float gy)) continue;
                // It must also be at least 40 m from the altar.
                if (Combat.Flat(p - altarPos).sqrMagnitude < 40f * 40f) continue;
                bool ok = true;
                // Only the first mapBlockers entries of blockers count, clamped to the list size.
                // Each one keeps the camp its radius plus 9 m away.
                for (int i = 0; i < mb && ok; i++)
                {
                    Vector4 b = blockers[i];
                    float dx = p.x - b.x, dz = p.z - b.y, rr = b.z + 9f;
                    if (dx * dx + dz * dz < rr * rr) ok = false;
                }
                // Camps stay at least 110 m apart.
                foreach (var c in camps) if ((c.pos - p).sqrMagnitude < 110f * 110f) ok = false;
                if (!ok) continue;
                p.y = gy;
                var camp = new Camp { pos = p, root = VoxelFactory.Pivot(root, p, "Acampamento") };
                Color stone = VoxelFactory.Hex("6a6458"), wood = VoxelFactory.Hex("5b4632");
                // fogueira no meio
                VoxelFactory.Cube(camp.root, new Vector3(0f, 0.1f, 0f), new Vector3(1.4f, 0.2f, 1.4f), stone, false, false, true, "v");
                VoxelFactory.Cube(camp.root, new Vector3(0f, 0.3f, 0f), new Vector3(0.9f, 0.2f, 0.2f), wood, false, false, true, "v");
                VoxelFactory.Cube(camp.root, new Vector3(0f, 0.3f, 0f), new Vector3(0.2f, 0.2f, 0.9f), wood, false, false, true, "v");
                VoxelFactory.Cube(camp.root, new Vector3(0f, 0.55f, 0f), new Vector3(0.35f, 0.4f, 0.35f), new Color(1f, 0.6f, 0.2f), true, false, false, "v");
                for (int k = 0; k < 3; k++)
                {
                    // Three pads 120° apart, starting at 0.5 rad, 6 m out from the fire, each at
                    // its own ground height.
                    float a = k * Mathf.PI * 2f / 3f + 0.5f;
                    Vector3 wp = p + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 6f;
                    wp.y = GroundY(wp.x, wp.z);
                    Vector3 lp = wp - p;
                    VoxelFactory.Cube(camp.root, lp + Vector3.up * 0.08f, new Vector3(2.6f, 0.16f, 2.6f), stone, false, false, true, "v");
                    VoxelFactory.Cube(camp.root, lp + Vector3.up * 0.18f, new Vector3(1.2f, 0.05f, 1.2f), TowerCols[0], true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                    camp.pads.Add(new TowerPad { pos = wp });
                }
                camps.Add(camp);
            }
        }

        TowerPad NearPad(Vector3 pp, out Camp camp, out int idx)
        {
            camp = null; idx = -1;
            // Only pads within 3 m on the flat count, and the nearest one wins.
            TowerPad best = null; float bd = 3f * 3f;
            foreach (var c in camps)
                for (int i = 0; i < c.pads.Count; i++)
                {
                    float d = Combat.Flat(c.pads[i].pos - pp).sqrMagnitude;
                    if (d < bd) { bd = d; best = c.pads[i]; camp = c; idx = i; }
                }
            return best;
        }

        void TryBuildTower(Vector3 pp)
        {
            if (downed || nearExit || reviveNear) return;
            TowerPad pad = NearPad(pp, out Camp camp, out int idx);
            if (pad == null || pad.lv >= 3) return;
            int cost = TowerCost[pad.lv];
            if (run.mats < cost)
            {
                Fx.Text("Materiais insuficientes", pad.pos + Vector3.up * 2.4f, new Color(1f, 0.5f, 0.45f), 0.9f, 1f);
                Sfx.Play(Snd.Click, 0.5f, UltPerHit, 0f);
                return;
            }
            int ci = camps.IndexOf(camp);
            // A client checks its own copy of mats only to show the message; the host checks cost,
            // reach and level again in OnTowerReq.
            if (NetClient)
            {
                NetToHost(MTowerReq, RoomService.Build(w => { w.Write((byte)ci); w.Write((byte)idx); }));
                return;
            }
            run.mats -= cost;
            SetPadLevel(camp, idx, pad.lv + 1);
            if (NetHost) HostSendTower(ci, idx);
        }

        void SetPadLevel(Camp camp, int idx, int lv)
        {
            if (camp == null || idx < 0 || idx >= camp.pads.Count) return;
            TowerPad pad = camp.pads[idx];
            lv = Mathf.Clamp(lv, 0, 3);
            // At the same level with a tower already built, nothing is rebuilt.
            if (lv == pad.lv && pad.tower != null) return;
            if (pad.tower != null) Destroy(pad.tower.gameObject);
            pad.tower = null; pad.crystal = null;
            pad.lv = lv;
            // Level 0 only removes the tower.
            if (lv <= 0 || camp.root == null) return;
            Transform t = VoxelFactory.Pivot(camp.root, pad.pos - camp.pos, "Torre");
            BuildTowerModel(t, lv, TowerCols[lv - 1], out Transform cr);
            pad.tower = t; pad.crystal = cr;
            pad.cd = 0.5f;
            Fx.Pillar(pad.pos, TowerCols[lv - 1], 12f, 1.6f, 0.9f);
            Sfx.Play(Snd.Build, 0.7f, 0.9f + 0.1f * lv);
        }

        void HostSendTower(int ci, int idx)
        {
            if (ci < 0 || ci >= camps.Count) return;
            int lv = camps[ci].pads[idx].lv, mats = run.mats;
            // The indices and the level go as single bytes, so camp and pad indices must stay
            // under 256. Clients also receive the host's materials total.
            NetSendAll(MTower, RoomService.Build(w => { w.Write((byte)ci); w.Write((byte)idx); w.Write((byte)lv); w.Write(mats); }));
        }

        void OnTowerReq(ulong sender, BinaryReader r)
        {
            // Only joined, living teammates may build.
            if (!NetHost || !inRun || !mates.TryGetValue(sender, out SMate m) || !m.joined || !m.alive) return;
            int ci = r.ReadByte(), idx = r.ReadByte();
            // Each request costs one token. The bytes are read before this check, and a request
            // rejected later still spends its token.
            if (m.reqTokens < 1f) return;
            m.reqTokens -= 1f;
            // The indices come from bytes, so they are never negative and only the upper bounds
            // need checking.
            if (ci >= camps.Count || idx >= camps[ci].pads.Count) return;
            TowerPad pad = camps[ci].pads[idx];
            // The teammate must be within 6 m of the pad.
            if (pad.lv >= 3 || Combat.Flat(pad.pos - m.pos).magnitude > 6f) return;
            int cost = TowerCost[pad.lv];
            if (run.mats < cost) return;
            run.mats -= cost;
            SetPadLevel(camps[ci], idx, pad.lv + 1);
            HostSendTower(ci, idx);
        }

        void OnTower(ulong sender, BinaryReader r)
        {
            if (!NetClient || !InRunState) return;
            int ci = r.ReadByte(), idx = r.ReadByte(), lv = r.ReadByte();
            int mats = r.ReadInt32();
            // The client takes the host's materials total, floored at 0.
            run.mats = Mathf.Max(0, mats);
            if (ci < camps.Count) SetPadLevel(camps[ci], idx, lv);
        }

        // ================================================= atmosfera
        void ApplyAtmosphere()
        {
            Pal p = Palette();
            Color fog = p.fog, tint = Color.white;
            // Time of day by map and stage: phase 1 uses 0.42, 0.62 and 0.85; phase 3 uses 0.45
            // for stages 0 and 1 and 0.7 for stage 2; phase 2 is always 0.8; other phases use
            // 0.42, 0.58 and 0.78.
            stageTod = phase == 1 ? (stageLevel == 2 ? 0.85f : stageLevel == 1 ? 0.62f : 0.42f)
                     : phase == 3 ? (stageLevel == 2 ? 0.7f : 0.45f)
                     : phase == 2 ? 0.8f
                     : (stageLevel == 2 ? 0.78f : stageLevel == 1 ? 0.58f : 0.42f);
            if (BagTheme >= 0) BagAtmosphere(ref fog, ref tint);
            RenderSettings.fogColor = fog;
            var bg = Background.I;
            // Without a Background, the fog color is still set; only the background settings are
            // skipped.
            if (bg == null) return;
            bg.SetMood(fog, tint, 0f);
            bg.ForceWeather(false, false);
            bg.timeOfDay = stageTod;
            bg.regionSnow = phase == 3 ? 1f : 0f;
            bg.regionDust = phase == 1 ? 0.4f : 0f;
        }

        // Reaplica a cada quadro: o fundo não deve derivar para o clima do mundo.
        void HoldAtmosphere(Vector3 focus)
        {
            var bg = Background.I;
            if (bg == null) return;
            bg.timeOfDay = stageTod;
            bg.center = focus;
            bg.ForceWeather(false, false);
        }
    }
}
