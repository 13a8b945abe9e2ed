using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ----------------- MISSÕES DE CAMPO: FENDAS (voltam 5 min depois de purificadas) -----------------
        void FieldQuestTargets(List<GuideTarget> list)
        {
            if (cpoints == null || player == null || inSky || inDungeon || gen == null || gen.realm != 0) return;
            Vector3 pp = player.transform.position;
            CorruptPoint cur = cpEvent;
            if (cur == null)
            {                                   // a fenda mais próxima que pode abrir
                // This starts as the squared search radius, 320 units, so only rifts within 320
                // flat units are suggested.
                float bd = 102400f;
                foreach (CorruptPoint c in cpoints)
                {
                    if (!c.ok || CpClean(c)) continue;
                    float d = (Combat.Flat(c.pos - pp)).sqrMagnitude;
                    if (d < bd) { bd = d; cur = c; }
                }
            }
            // A hidden quest hides even the rift whose event is running.
            if (cur == null || QuestHidden("cp:" + cur.id)) return;
            GuideTarget g = GuideFor("cp:" + cur.id);
            g.main = false; g.craft = false; g.chron = false; g.sky = false; g.col = CpPurple;
            g.sqIndex = -1; g.lines = null; g.step = null;
            g.title = "Missão de campo  •  " + cur.name;
            // The wave counter is capped at 4, and from wave 4 on the goal switches to purifying
            // the Heart.
            g.goal = cpEvent == cur
                ? (cpWave >= 4 ? "Purifique o Coração (F)" : "Vença as ondas de Fraturados  •  " + Mathf.Min(cpWave + 1, 4) + "/" + 4)
                : "Purifique a fenda: vença as hordas (Nv " + cur.lv + ")";
            g.pos = cur.pos; g.ok = true; g.count = 0; g.prog = 0;
            list.Add(g);
        }

        void FieldQuestEntries(List<QEntry> list)
        {
            if (cpoints == null || player == null || gen == null || gen.realm != 0) return;
            Vector3 pp = player.transform.position;
            List<CorruptPoint> live = new List<CorruptPoint>();
            foreach (CorruptPoint c in cpoints) if (c.ok) live.Add(c);
            // as que podem abrir primeiro; depois por distância
            live.Sort((a, b) =>
            {
                bool ca = CpClean(a), cb = CpClean(b);
                // Rifts that can open sort ahead of the purified ones, and within each group the
                // closer rift comes first.
                if (ca != cb) return ca ? 1 : -1;
                float da = (Combat.Flat(a.pos - pp)).sqrMagnitude, db = (Combat.Flat(b.pos - pp)).sqrMagnitude;
                return da.CompareTo(db);
            });
            // At most 6 entries are listed.
            int show = Mathf.Min(6, live.Count);
            for (int i = 0; i < show; i++)
            {
                CorruptPoint c = live[i];
                long cd = CpCooldownLeft(c);
                int d = Mathf.RoundToInt(Combat.Flat(c.pos - pp).magnitude);
                list.Add(new QEntry
                {
                    key = "cp:" + c.id, main = false, craft = false, col = CpPurple,
                    tag = "DE CAMPO", title = c.name,
                    goal = cd > 0 ? "Purificada  •  a corrupção volta em " + CpTimeText(cd) : "Purifique a fenda (Nv " + c.lv + ")  •  " + (d >= 1000 ? (d / 1000f).ToString("0.0") + " km" : d + " m"),
                    status = "Missão de campo (opcional, pode repetir)",
                    body = c.blurb + "\nChegue perto e aperte F no Coração: vença 4 ondas de Fraturados e o Arauto da Fratura e purifique o Coração. A fenda volta 5 minutos depois.",
                    reward = "Recompensa: muita EXP (a primeira vez vale mais), Ygras e um item da região",
                    foot = Zones.Name(c.zone)
                });
            }
        }

        // posição/nome/nível das fendas por id
        bool CpPos(string id, out Vector3 p) { CorruptPoint c = CpGet(id); p = (c != null && c.ok) ? c.pos : Vector3.zero; return c != null && c.ok; }
        /// <summary>
        /// An unknown id falls back to the id itself as the name and to level 1.
        /// </summary>
        string CpName(string id) { CorruptPoint c = CpGet(id); return c != null ? c.name : id; }
        int CpLevel(string id) { CorruptPoint c = CpGet(id); return c != null ? c.lv : 1; }

        // ============ CORRUPÇÃO DIMENSIONAL — instância em grupo (até 5) ============
        int RuptureUnlocked { get { return Mathf.Clamp(Save.ruptureMax, 1, 50); } }

        static int CorruptBand(int tier)
        {
            tier = Mathf.Clamp(tier, 1, 50);
            // BandEnd holds the last tier of each band in rising order. The first band whose end
            // is at or above the tier wins, and anything above the last end falls into the last
            // band.
            for (int i = 0; i < BandEnd.Length; i++) if (tier <= BandEnd[i]) return i;
            return BandEnd.Length - 1;
        }
        /// <summary>0..1 do avanço dentro da Faixa atual.</summary>
        static float CorruptInBand(int tier)
        {
            int f = CorruptBand(tier);
            // Position inside the band from 0 to 1. Max(1, ...) keeps a one-tier band from
            // dividing by zero.
            return Mathf.Clamp01((Mathf.Clamp(tier, 1, 50) - BandStart[f]) / (float)Mathf.Max(1, BandEnd[f] - BandStart[f]));
        }
        /// <summary>Nível do monstro corrompido: sobe 1 a cada 10 níveis de Ruptura.</summary>
        public static int CorruptionMonsterLevel(int tier) { return 50 + Mathf.Clamp(tier, 1, 50) / 10; }
        /// <summary>Multiplicador da vida dos monstros da Corrupção pela Faixa e pelo avanço dentro dela.</summary>
        public static float CorruptionHpMul(int tier) { return 0.8f * (1f + 0.75f * CorruptBand(tier)) * (1f + 0.35f * CorruptInBand(tier)); }
        /// <summary>Multiplicador do dano dos monstros da Corrupção pela Faixa e pelo avanço dentro dela.</summary>
        public static float CorruptionDmgMul(int tier) { return 0.8f * (1f + 0.18f * CorruptBand(tier)) * (1f + 0.12f * CorruptInBand(tier)); }
        /// <summary>Vida do grupo: +50% por membro (até +200%).</summary>
        float CorruptPartyHp { get { return 1f + 0.5f * Mathf.Min(4, corruptMembers.Count); } }
        /// <summary>Quanto cada monstro spawnado vai crescendo pela espera (1 → 2, em ~7min41s).</summary>
        float CorruptGrowth { get { return 1f + Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(corruptElapsed / 460.8f)); } }

        // ---- Elenco dos packs: os inimigos reais do mundo (próprios da zona), tintos de púrpura ----
        static List<MonsterDef> CorruptDefsFor(Zone z)
        {
            List<MonsterDef> l;
            if (corruptDefsByZone.TryGetValue(z, out l)) return l;
            l = new List<MonsterDef>();
            foreach (MonsterDef d in MonsterDefs.ForZone(z))
            {
                // Only ordinary roaming monsters that move and deal damage go into packs. Bosses,
                // elites, sea, abyss, raid, dummy and colossus monsters are all left out.
                if (d == null || d.dummy || d.sea || d.abyss || d.boss || d.raid || d.elite || d.dmg <= 0f || d.speed <= 0f || d.colossus >= 0) continue;
                l.Add(d);
            }
            // A zone with no valid monster falls back to the Meadow roster, so packs never come
            // out empty.
            if (l.Count == 0) l.AddRange(MonsterDefs.ForZone(Zone.Meadow));
            corruptDefsByZone[z] = l;
            return l;
        }
        /// <summary>Vida/dano médios de uma zona (pra escalar o monstro pela zona do pack).</summary>
        static Vector2 CorruptZoneAvg(Zone z)
        {
            Vector2 a;
            if (corruptZoneAvg.TryGetValue(z, out a)) return a;
            List<MonsterDef> l = CorruptDefsFor(z);
            float sh = 0f, sd = 0f;
            foreach (MonsterDef d in l) { sh += d.hp; sd += d.dmg; }
            a = l.Count > 0 ? new Vector2(sh / l.Count, sd / l.Count) : new Vector2(300f, 30f);
            corruptZoneAvg[z] = a;
            return a;
        }
        /// <summary>Clone do def com aspecto corrompido (púrpura pulsante), cacheado por def.</summary>
        static MonsterDef CorruptTint(MonsterDef d)
        {
            if (d == null) return null;
            MonsterDef c;
            // Keyed by def id, so every pack shares one tinted clone per monster type.
            if (corruptTinted.TryGetValue(d.id, out c)) return c;
            c = d.CloneDef();
            c.color = Color.Lerp(d.color, CorruptDeep, 0.2f);
            c.fx = Color.Lerp(d.fx, CorruptPurple, 0.6f);
            c.corruptLook = true;                       // aparência púrpura pulsante
            corruptTinted[d.id] = c;
            return c;
        }

        /// <summary>Entrada: abre a fenda e, quando o portal termina, monta a instância da Corrupção (online com o dono indicado, ou local).</summary>
        void EnterCorruption(int tier, int seed, uint owner, float timeLeft)
        {
            if (inDungeon || player == null || RiftBusy) return;
            StopEmote(); StandUp(false); showCorrupt = false; dialog = null;
            corruptFromSky = inSky;
            corruptReturn = player.transform.position + Vector3.up * 0.2f;      // volta pra onde estava (chão ou céu)
            dungeonExitReturn = corruptReturn;

            corruptTier = Mathf.Clamp(tier, 1, 50);
            corruptSeed = seed;
            // The time left is clamped into the range GalHoldZ1..CorruptRunTime, so an invite
            // received late still keeps at least that minimum.
            float left = Mathf.Clamp(timeLeft, GalHoldZ1, CorruptRunTime);  // convite em curso → herda a contagem
            Sfx.Play(Snd.Vortex, 0.9f, 0.8f, 0);
            Sfx.Play(Snd.Portal, 0.9f, RiftClose, 0);
            Fx.Shake(0.35f, 0.6f);
            StartRift(() =>
            {
                if (player == null) return;
                DespawnAllMonsters();                  // a dimensão leva a aglomeração consigo (o overworld volta depois)
                ClearMobPuppets();
                WorldNet n = WorldNet.I;
                // When offline the owner is 0. When online, a join passes the host's id, and an
                // owner of 0 means this player opened the instance and is the owner.
                dungeonOwner = (WorldNet.Online && n != null) ? (owner != 0 ? owner : n.MyId) : 0;
                inDungeon = true; inCorruption = true; inSky = false; SetSkyVisible(false);
                dungeonIndex = -1; dungeonDepth = 0; dungeonFloorY = CorruptY;
                corruptOrigin = CorruptOriginOf(dungeonOwner, corruptSeed);
                // Elapsed time is derived from the time left. For example, joining with 300 s left
                // of the run time sets elapsed to the run time minus 300, so growth and surges
                // pick up where the host already is.
                corruptPhase = 1; corruptTimeLeft = left; corruptElapsed = CorruptRunTime - left;
                corruptProgress = corruptShown = 0f; corruptBossSpawned = corruptChestOpen = corruptUnlockedNext = corruptNewRecord = false;
                showCorruptResult = false; ResetCorruptResultData();
                corruptBoss = null; corruptLastState = Time.time;
                corruptAffixes.Clear(); corruptAffixSalt = 0; corruptBossNetId = 0; corruptShieldNet = 0;
                corruptCrystalNet.Clear(); corruptDecorated.Clear();
                corruptCrystals.Clear(); corruptAdds.Clear(); corruptSilent.Clear(); corruptNoGrow.Clear();
                corruptPendingAdds.Clear(); corruptHazards.Clear(); corruptLastRoom = 0;
                corruptSurge1 = corruptSurge2 = false; corruptShiftReadyAt = 0f;
                corruptUnstable = CorruptIsUnstable(corruptSeed, corruptTier); corruptOpenMap = CorruptIsOpen(corruptSeed);
                cGround = null;
                GenerateCorruption();
                // Open maps reach much further down, so the fall floor is placed 60 units below
                // the instance instead of 12.
                GameBounds.MinY = CorruptY - (corruptOpenMap ? 60f : 12f);                // os mapas abertos são abismos
                // Max keeps any larger bound already set, and the origin quadrants reach out to
                // about 11400 units from centre.
                GameBounds.Half = Mathf.Max(GameBounds.Half, 13500f);
                player.Teleport(corruptRunStart);
                player.facing = Vector3.forward;
                if (CameraRig.I != null) CameraRig.I.SnapTo(corruptRunStart + Vector3.up, CameraRig.I.followDist);
                // 255 is not a real zone here. It forces the next zone check to count as a change.
                curZone = (Zone)255;
                RefreshMusic();
                string open = corruptOpenMap ? ("Fenda aberta  •  " + corruptOpenName + "  •  ") : "";
                Fx.Banner("CORRUPÇÃO DIMENSIONAL", open + "Nível de Ruptura " + corruptTier + "  •  encha a barra e derrote o Chefe Corrupto", CorruptPurple, GalHoldY);
                if (corruptUnstable) AddChat("Corrupção", "Esta Corrupção é instável: as salas limpas podem se reconfigurar com mais monstros.", CorruptPurple);
                // Invites go out only after the instance exists, so guests receive a valid seed
                // and owner.
                if (corruptPendingVia > 0) { InviteToCorruption(corruptTier, corruptSeed, corruptPendingVia); corruptPendingVia = 0; }
            });
        }

        /// <summary>Quadrante da instância, pelo dono e pela semente.</summary>
        static Vector3 CorruptOriginOf(uint owner, int seed)
        {
            // The owner id is multiplied by a large odd constant and XORed with the scaled seed,
            // so different owners or seeds usually land in different quadrants of the grid.
            uint h = owner * 2654435761u ^ (uint)(seed * 40503);
            // Each axis takes a value 0..12 from the hash and shifts it by -6, giving a 13x13 grid
            // of cells 1900 units apart, from -11400 to +11400. The subtraction is done as uint
            // and then cast to int, so a value of 0 wraps around and comes back as -6.
            return new Vector3((int)(h % 13u - 6u) * 1900f, 0f, (int)((h / 13u) % 13u - 6u) * 1900f);
        }

        /// <summary>Abre a Corrupção: gasta 1 Fragmento Corrupto e convida o grupo pra subir a Ruptura juntos.</summary>
        void OpenCorruption(int tier, int via)
        {
            if (inDungeon || player == null) { return; }
            if (Save.level < 50)
            {
                Fx.Banner("NÍVEL " + 50 + " NECESSÁRIO", "Disponível a partir do nível " + 50, new Color(1f, 0.35f, 0.35f), 2.4f); Sfx.Play(Snd.Beep, 0.6f, RollTime, 0.06f);
                return;
            }
            if (Save.mats[28] < 1) { Fx.Banner("SEM FRAGMENTO CORRUPTO", "Você precisa de 1 Fragmento Corrupto", new Color(1f, 0.35f, 0.35f), 2.4f); Sfx.Play(Snd.Beep, 0.6f, RollTime, 0.06f); return; }
            Save.mats[28]--;
            WorldSave.Save();
            int seed = rng.Next(1, 2147483647);
            corruptMembers.Clear();
            corruptPendingVia = via;     // os convites saem quando a instância abrir
            CollectCorruptInvites(via);
            EnterCorruption(tier, seed, 0, CorruptRunTime);
        }

        /// <summary>Sai da Corrupção, com ou sem o efeito de fenda.</summary>
        void LeaveCorruption(bool rift)
        {
            if (!inCorruption) return;
            if (rift) { StartRift(() => { if (inCorruption) LeaveDungeon(true); }); Sfx.Play(Snd.Portal, 0.9f, 1.05f, 0f); }
            else LeaveDungeon(true);
        }

        /// <summary>Limpa o estado da Corrupção ao sair. Quem não é o dono avisa o dono; o dono com grupo encerra a instância para todos.</summary>
        bool ClearCorruption()
        {
            if (!inCorruption) return false;
            if (WorldNet.Online && WorldNet.I != null)
            {
                // A guest only tells the owner it left. The owner, while the run is still open and
                // it has members, sets phase 4 so the guests' instances close too.
                if (!DungeonOwnerIsMe && dungeonOwner != 0)
                    WorldNet.I.SendRelay(dungeonOwner, Pack(86,
                        w => { w.Write((byte)5); } /* SAIU */));
                else if (DungeonOwnerIsMe && corruptPhase < 3 && corruptMembers.Count > 0)
                {
                    corruptPhase = 4;           // encerra a run pra quem ainda está na Corrupção
                    SendCorruptState();
                }
            }
            // Phase 0 is set after the closing state is sent, so phase 4 is the state that goes
            // out.
            inCorruption = false; corruptPhase = 0;
            corruptPacks.Clear(); corruptMobPack.Clear(); corruptElites.Clear(); corruptActive = 0;
            corruptOrbs.Clear(); corruptBoss = null; corruptMembers.Clear();
            showCorruptResult = false;
            corruptAffixes.Clear(); corruptCrystals.Clear(); corruptAdds.Clear(); corruptSilent.Clear();
            corruptNoGrow.Clear(); corruptPendingAdds.Clear(); corruptHazards.Clear();
            corruptShieldFx = null; corruptShieldSr = null;
            corruptShieldRune = null;
            CorruptVfx.ClearAll();
            corruptBossNetId = 0; corruptShieldNet = 0; corruptCrystalNet.Clear(); corruptDecorated.Clear();
            corruptRooms.Clear(); cFloor = null; cBio = null; cGround = null;
            corruptOpenMap = false;
            // The generated map object has to be destroyed here. Otherwise the next entry would
            // stack a second map on top.
            if (corruptMap != null) UnityEngine.Object.Destroy(corruptMap);
            corruptMap = null;
            return true;
        }

        void UpdateCorruption(Vector3 pp)
        {
            if (!inCorruption) return;
            float dt = Time.deltaTime;
            bool mine = DungeonOwnerIsMe;
            TrackCorruptDamage(dt);
            if (cam != null && cam.farClipPlane < 900f) cam.farClipPlane = 900f;
            UpdateCorruptOrbs(dt);
            // The bar moves at least 6 units/s, or 3× the current gap per second, so large gains
            // catch up quickly.
            corruptShown = Mathf.MoveTowards(corruptShown, corruptProgress, Mathf.Max(6f, Mathf.Abs(corruptProgress - corruptShown) * 3f) * dt);
            corruptGainPulse = Mathf.Max(0f, corruptGainPulse - dt * RuneTrigger);

            // cronômetro da run (só o dono encerra por tempo)
            if (corruptPhase == 1 || corruptPhase == 2)
            {
                corruptTimeLeft -= dt; corruptElapsed += dt;
                // Only the owner fails the run on timeout. Guests wait for the owner's state
                // instead.
                if (corruptTimeLeft <= 0f) { if (mine) { corruptTimeLeft = 0f; CorruptFail(false); } }
            }

            // a cada AltarStepRise segundos, os monstros ainda vivos crescem conforme o tempo passa
            corruptGrowTimer -= dt;
            if (corruptGrowTimer <= 0f) { corruptGrowTimer = AltarStepRise; UpdateCorruptGrowth(); }

            // bioma/sala atual + visual das cópias remotas
            corruptRoomTimer -= dt;
            if (corruptRoomTimer <= 0f)
            {
                corruptRoomTimer = 0.5f;
                int bi = CorruptBioAt(pp);
                if (bi >= 0 && bi < corruptBiomes.Count) dungeonZone = corruptBiomes[bi];
                // The last room is only recorded for a living player during the pack phase.
                if (corruptPhase == 1 && player != null && player.IsAlive && !dead)
                {
                    int r = CorruptRoomAt(pp);
                    if (r >= 0) corruptLastRoom = r;
                }
                if (!mine) DecorateCorruptPuppetIds();
            }
            UpdateCorruptHazards(dt);
            UpdateCorruptShieldFx(dt);

            if (mine)
            {
                if (corruptPhase == 1)
                {
                    corruptPackTimer -= dt;
                    if (corruptPackTimer <= 0f) { corruptPackTimer = 0.4f; UpdateCorruptPacks(); }
                    // Surges fire once each, at 2 and 4.5 minutes of elapsed time.
                    if (!corruptSurge1 && corruptElapsed >= 120f) { corruptSurge1 = true; CorruptSurge(1); }
                    if (!corruptSurge2 && corruptElapsed >= 270f) { corruptSurge2 = true; CorruptSurge(2); }
                    if (corruptProgress >= CorruptNeed) CorruptStartBoss();
                }
                if (corruptPhase == 2)
                {
                    if (!corruptBossSpawned && Time.time >= corruptBossSpawnAt) SpawnCorruptBoss();
                    UpdateCorruptBossAffixes(dt);
                    if (corruptBossSpawned && corruptBoss != null && !corruptBoss.IsAlive) CorruptVictory();
                }
                if (corruptMembers.Count > 0 && WorldNet.Online && WorldNet.I != null)
                {
                    corruptStateTimer -= dt;
                    if (corruptStateTimer <= 0f) { corruptStateTimer = 0.5f; SendCorruptState(); }
                }
            }
            else if (corruptPhase == 1 || corruptPhase == 2)
            {
                // A guest that hears no state from the host for 8 s treats the host as gone and
                // fails locally.
                if (Time.time - corruptLastState > 8f)
                {                                         // o host sumiu: fecha
                    AddChat("Corrupção", "O líder saiu da Corrupção. A fenda está se fechando.", CorruptPurple);
                    CorruptFail(true);
                }
            }
            if (corruptPhase == 4 && Time.time >= corruptEndAt) LeaveCorruption(true);   // vitória/derrota: breve celebração/luto e volta
        }

        /// <summary>Ajusta a escala dos monstros vivos ao crescimento pelo tempo; o chefe cresce só 15% disso.</summary>
        void UpdateCorruptGrowth()
        {
            float gMul = CorruptGrowth;
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.isMonster || f.team != 1 || !f.IsAlive || f.monsterDef == null || corruptNoGrow.Contains(f)) continue;
                bool isChief = f.isBoss;
                // The boss gains only 15% of the growth. For example, growth 2 scales the boss to
                // 1.15.
                float want = isChief ? (1f + (gMul - 1f) * 0.15f) : gMul;
                // A remote boss gets an extra ×2.5 scale on top.
                if (isChief && f.remoteMob) want *= 2.5f;      // chefe remoto: escala x2,5
                Vector3 S = Vector3.one * want;
                Transform t = f.transform;
                // This skips the write when the scale is already there, so the body radius is not
                // rescaled repeatedly.
                if ((t.localScale - S).sqrMagnitude < 1e-5f) continue;
                float oldU = Mathf.Max(0.01f, t.localScale.x);
                t.localScale = S;
                // The radius is scaled by the ratio of new to old scale, so it stays proportional
                // to the size.
                f.bodyRadius *= (want / oldU);   // acompanha o tamanho visual
            }
        }

        // ---- PACKS ----
        void CorruptPlayersPositions()
        {
            corruptNear.Clear();
            if (player != null && player.IsAlive) corruptNear.Add(player.transform.position);
            foreach (uint pid in corruptMembers)
            {
                Fighter rf = RemoteFighter(pid);
                if (rf != null && rf.IsAlive) corruptNear.Add(rf.transform.position);
            }
        }

        void UpdateCorruptPacks()
        {
            CorruptPlayersPositions();
            if (corruptNear.Count == 0) return;
            for (int i = 0; i < corruptPacks.Count; i++)
            {
                CPack pk = corruptPacks[i];
                float dmin = float.MaxValue;
                for (int k = 0; k < corruptNear.Count; k++) dmin = Mathf.Min(dmin, Combat.Flat(corruptNear[k] - pk.c).magnitude);
                if (!pk.active)
                {
                    int pend = pk.normalsLeft + (pk.eliteLeft ? 1 : 0);
                    // A pack wakes when a player comes within 62 units, and only if all of its
                    // pending monsters fit under the active cap.
                    if (pend > 0 && dmin < 62f && corruptActive + pend <= CorruptActiveCap) ActivateCorruptPack(pk);
                }
                else
                {
                    // The sleep distance of 140 is well above the wake distance of 62, so packs do
                    // not flicker between states at the edge.
                    if (dmin > 140f && !CorruptPackEngaged(pk)) SleepCorruptPack(pk);          // longe E sem ninguém engajado: dorme
                }
            }
        }

        void ActivateCorruptPack(CPack pk)
        {
            pk.active = true;
            // The pack seed makes every wake-up place the same monsters in the same layout.
            System.Random r = new System.Random(pk.seed);
            int lvl = CorruptionMonsterLevel(corruptTier);   // cresce com a Ruptura: 50 no começo → 55 no fim
            for (int k = 0; k < pk.normalsLeft; k++)
            {
                // The circle is divided evenly among the normal monsters, with each angle jittered
                // by up to 0.6 of a slot.
                float a = (k + (float)r.NextDouble() * 0.6f) / Mathf.Max(1, pk.normalsLeft) * Mathf.PI * 2f;
                float rr = 3.2f + (float)r.NextDouble() * 3.2f;
                Vector3 pos = pk.c + new Vector3(Mathf.Cos(a) * rr, 0f, Mathf.Sin(a) * rr);
                // If there is no floor at that point, the monster is pulled in to 1.5 units from
                // the centre.
                if (!CorruptFloorAt(pos)) pos = pk.c + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 1.5f;
                MonsterDef d = MonsterDefs.Get(pk.defs[r.Next(pk.defs.Length)]);
                Fighter f = SpawnCorruptMob(CorruptTint(d), lvl, pos, pk, false);
                if (f != null) pk.mobs.Add(f);
            }
            if (pk.eliteLeft && pk.eliteDef >= 0)
            {     // elite: entra por último, no centro e um nível acima
                Fighter e = SpawnCorruptMob(CorruptTint(MonsterDefs.Get(pk.eliteDef)), lvl + 1, pk.c, pk, true);
                if (e != null) pk.mobs.Add(e);
            }
        }

        /// <summary>Algum daquele pack está perseguindo um jogador ou perto de um? (aí não dorme.)</summary>
        bool CorruptPackEngaged(CPack pk)
        {
            for (int k = 0; k < pk.mobs.Count; k++)
            {
                Fighter m = pk.mobs[k];
                if (m == null || !m.IsAlive) continue;
                MonsterBrain b = m.brain as MonsterBrain;
                if (b != null && b.target != null && b.target.IsAlive) return true;
                for (int j = 0; j < corruptNear.Count; j++) if (Combat.Flat(corruptNear[j] - m.transform.position).magnitude < 140f) return true;
            }
            return false;
        }

        /// <summary>Recolhe o pack distante; ele volta a nascer quando alguém se aproxima.</summary>
        void SleepCorruptPack(CPack pk)
        {
            for (int k = 0; k < pk.mobs.Count; k++)
            {
                Fighter f = pk.mobs[k]; if (f == null) continue;
                corruptMobPack.Remove(f); corruptElites.Remove(f);
                fighters.Remove(f); dungeonMonsters.Remove(f); if (boss == f) boss = null;
                // Each destroyed monster frees a slot. The counts stay in normalsLeft, so the pack
                // respawns only what is still alive.
                corruptActive--;
                UnityEngine.Object.Destroy(f.gameObject);
            }
            corruptActive = Mathf.Max(0, corruptActive);
            pk.mobs.Clear();
            pk.active = false;    // remobiliza quando alguém se aproxima de novo (com progresso já contado)
        }

        void SleepAllCorruptPacks()
        {
            for (int i = 0; i < corruptPacks.Count; i++) if (corruptPacks[i].active) SleepCorruptPack(corruptPacks[i]);
        }

        /// <summary>Cria um monstro da Corrupção: ancorado no pack, escalado pela zona + Ruptura + nº de membros.</summary>
        Fighter SpawnCorruptMob(MonsterDef def, int level, Vector3 pos, CPack pk, bool elite)
        {
            // Only the owner spawns monsters, and guests see them replicated.
            if (!DungeonOwnerIsMe || dungeonRoot == null || def == null) return null;
            pos.y = CorruptGroundAt(pos.x, pos.z) + 0.15f;
            GameObject go = new GameObject(def.name);
            go.transform.SetParent(dungeonRoot, true); go.transform.position = pos;
            Fighter f = go.AddComponent<Fighter>();
            f.InitMonster(def, level, new MonsterBrain(def, pos) { relentless = true });
            Vector2 avg = CorruptZoneAvg(pk.zone);
            // HP and damage are divided by the zone average, which brings a weak zone and a strong
            // zone to the same baseline before the tier and party multipliers are applied.
            float zh = Mathf.Clamp(MqHuntR / Mathf.Max(GalHoldZ1, avg.x), 0.4f, TunnelCeil);
            float zd = Mathf.Clamp(CathGarden / Mathf.Max(4f, avg.y), 0.5f, 8f);
            f.maxHp *= zh * CorruptionHpMul(corruptTier) * CorruptPartyHp; f.hp = f.maxHp;
            f.damageMult *= zd * CorruptionDmgMul(corruptTier);
            float a = (float)rng.NextDouble() * Mathf.PI * 2f; f.facing = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            float g = CorruptGrowth;
            // New spawns start at the current growth, so they match the monsters already alive.
            go.transform.localScale = Vector3.one * g; f.bodyRadius *= g;
            fighters.Add(f); dungeonMonsters.Add(f);
            corruptMobPack[f] = pk; if (elite) corruptElites.Add(f);
            corruptActive++;
            if (corruptMembers.Count > 0) RegisterOwnedMob(f, -1);     // o dono replica o monstro pro grupo
            return f;
        }

        /// <summary>Morte de monstro da Corrupção: conta o progresso do pack e solta orbes. Retorna true só para invocações silenciosas.</summary>
        bool CorruptOnMobDied(Fighter f)
        {
            if (!inCorruption || f == null) return false;
            if (f == corruptBoss) return false;                              // o chefe da Corrupção encerra na CorruptVictory (tem prêmio próprio)
            // Summons leave through the silent path and never touch pack counts.
            if (corruptSilent.Remove(f)) { CorruptSilentDied(f); return true; }   // invocações/adds: morte silenciosa, sem orbes nem progresso de pack
            CPack pk;
            if (!corruptMobPack.TryGetValue(f, out pk)) return false;
            corruptMobPack.Remove(f);
            pk.mobs.Remove(f);
            // The count is clamped so a double death report cannot drive it negative.
            corruptActive = Mathf.Max(0, corruptActive - 1);
            bool wasElite = corruptElites.Remove(f);
            if (wasElite) pk.eliteLeft = false; else pk.normalsLeft = Mathf.Max(0, pk.normalsLeft - 1);
            Vector3 dp = f.transform.position;
            if (corruptPhase == 1) SpawnCorruptOrbs(dp, wasElite ? 5 : 1, wasElite ? 2f : 1f, true);   // a elite solta mais orbes
            if (wasElite)
            {
                Fx.Ring(new Vector3(dp.x, CorruptGroundAt(dp.x, dp.z), dp.z), 0.5f, CorruptPurple, 36, 8f, 0.2f, AltarStepRise, 0.6f);
                Sfx.Play(Snd.Vortex, 0.55f, 1.3f, 0.05f);
            }
            if (pk.normalsLeft <= 0 && !pk.eliteLeft) CorruptOnPackCleared(pk);
            return false;
        }

        /// <summary>Cópia do dono viu um monstro da instância morrer: cai o orbe na ponta dele (pra quem estiver lá sentir junto).</summary>
        void CorruptOnPuppetDied(Fighter f)
        {
            // Guests only spawn orbs for show. Progress is counted by the owner alone.
            if (!inCorruption || f == null || DungeonOwnerIsMe || corruptPhase != 1) return;   // o dono já contou e já soltou os seus
            MonsterDef d = f.monsterDef;
            bool e = d != null && (d.dungeonElite || d.elite);
            SpawnCorruptOrbs(f.transform.position, e ? 5 : 1, 0f, false);
        }

        // ---------- Chefe Corrupto em arena ----------
        /// <summary>Barra cheia: recolhe os packs e leva o grupo à arena do Chefe Corrupto.</summary>
        void CorruptStartBoss()
        {
            if (corruptPhase != 1) return;
            corruptPhase = 2;
            // The bar is snapped full in case the last gain overshot.
            corruptProgress = CorruptNeed;
            SleepAllCorruptPacks();
            if (corruptMembers.Count > 0) SendCorruptState();
            CorruptGoArena();
            // 4.2 s lets the arena portal finish before the boss appears.
            corruptBossSpawnAt = Time.time + 4.2f;   // o chefe nasce depois do portal
        }

        /// <summary>Apaga os orbes, abre a fenda e leva o jogador pra arena, acendendo o FX dela. O chefe nasce um pouco depois (SpawnCorruptBoss).</summary>
        void CorruptGoArena()
        {
            corruptPhase = 2;
            Fx.Banner("A CORRUPÇÃO TRANSBORDA!", "o Chefe Corrupto desperta na arena do vazio", CorruptPurple, 3f);
            Sfx.Play(Snd.Gong, 0.9f, RollTime, 0f);
            // Leftover orbs are removed so no progress can be picked up after the bar is full.
            foreach (COrb o in corruptOrbs) if (o.t != null) UnityEngine.Object.Destroy(o.t.gameObject);
            corruptOrbs.Clear();
            StartRift(() =>
            {
                // The rift callback runs later, and it aborts if the player left or the run ended
                // in the meantime.
                if (!inCorruption || player == null) return;
                CorruptVfx.Root = dungeonRoot;
                CorruptVfx.Warm();
                dungeonStart = corruptArenaStart;
                player.Teleport(corruptArenaStart); player.facing = Vector3.forward;
                if (CameraRig.I != null) CameraRig.I.SnapTo(corruptArenaStart + Vector3.up, CameraRig.I.followDist);
                if (corruptArenaFx != null)
                {
                    corruptArenaFx.SetActive(true);
                    foreach (ParticleSystem ps in corruptArenaFx.GetComponentsInChildren<ParticleSystem>()) ps.Play();
                }
            });
        }
    }
}
