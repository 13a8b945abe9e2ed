/*
 * Runs the Corruption Crystal panel and the affixes of the corrupted floor boss. The panel draws,
 * takes input and, once a charge completes, spends a shard check to open a run at the chosen tier.
 * When the boss appears, CorruptBossSetup rolls the affixes from a shared seed, and
 * UpdateCorruptBossAffixes fires their timed events each frame during phase 2. Adds, shield
 * crystals and events are created only by the floor owner. They are applied locally through
 * CorruptAffixEvent and relayed to group members, whose puppets are decorated by id through
 * corruptDecorated so each id is styled once.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>
    /// Cristal da Corrupção — painel, afixos dos chefes corruptos, cristais da blindagem
    /// e sincronização dos eventos com o grupo.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Decoração corrompida dos puppets (chefe e cristais).</summary>
        private void CorruptDecoratePuppet(Fighter f)
        {
            if (!inCorruption || f == null || f.monsterDef == null) return;
            var def = f.monsterDef;
            // A puppet counts as the boss if its def is flagged as a boss or if its mobId matches
            // the networked boss id; a zero id never matches. Crystals are styled only the first
            // time, because HashSet.Add returns false for an id already in corruptDecorated.
            bool isBoss = def.dungeonBoss || def.boss || (corruptBossNetId != 0u && f.mobId == corruptBossNetId);
            if (isBoss) DecorateCorruptBossPuppet(f);
            else if (f.mobId != 0u && corruptCrystalNet.Contains(f.mobId) && corruptDecorated.Add(f.mobId))
                DecorateCorruptCrystal(f);
        }

        // =====================================================================
        //  UI — painel do Cristal (abas Cristal / Ranking).
        // =====================================================================
        private void OpenCorruptPanel()
        {
            if (inDungeon) return;
            showCorrupt = true;
            corruptPanelTab = 0;
            // A stored tier of 1 or less means none was chosen, so the highest unlocked tier is
            // preselected; any other value is kept and clamped into 1..RuptureUnlocked.
            corruptSelTier = Mathf.Clamp(corruptSelTier <= 1 ? RuptureUnlocked : corruptSelTier,
                1, RuptureUnlocked);
            RequestCorruptTop();
            showInv = showMap = showTree = false; dialog = null;
            RnOnOpen();
        }

        private static string CorruptClock(float s)
        {
            // Negative times show as zero and fractions round up. The result is t / ItemCampfire,
            // a colon, then the remainder padded to two digits.
            int t = Mathf.CeilToInt(Mathf.Max(0f, s));
            return (t / ItemCampfire) + ":" + (t % ItemCampfire).ToString("00");
        }

        private void DrawCorruptPanel()
        {
            if (!showCorrupt) return;
            if (inDungeon) { showCorrupt = false; return; }
            // IMGUI calls this once per event, so per-frame work (baking, ticking, firing the
            // charge) is gated on the Repaint event to run once per frame.
            bool repaint = Event.current.type == EventType.Repaint;
            float now = Time.unscaledTime;
            RnLayout();
            if (repaint) RnBakeStep();                      // bake em faixas (pré-aquecimento)
            int cap = RuptureUnlocked;
            corruptSelTier = Mathf.Clamp(corruptSelTier, 1, cap);
            // rnChargeAt is reset to -1 before TryOpenCorruption so a completed 0.8 s charge fires
            // only once. The shard check passes when Save.mats[28] is at least 1.
            if (rnChargeAt >= 0f && now - rnChargeAt >= 0.8f && repaint)
            {                                               // carga concluída (0,8 s): tenta abrir a incursão
                int via = rnChargeVia;
                rnChargeAt = -1f;
                TryOpenCorruption(via, Save.mats[28] >= 1);
                if (!showCorrupt) return;                   // incursão aberta → painel fechado
            }
            float W = Mathf.Min(1080f, Gui.W - CorruptDonutOuter);
            float H = Mathf.Min(700f, Gui.H - 60f);
            Vector2 sh = RnShakeOffset(now);
            var rect = new Rect(Gui.W / 2f - W / 2f + sh.x, Gui.H / 2f - H / 2f + sh.y, W, H);
            // The record shown is never below cap - 1, even if the saved best is lower.
            int recMax = Mathf.Max(Save.ruptureBest, cap - 1);
            // Stage fica DENTRO do fundo panorâmico (parte de baixo do cartão)
            var stage = new Rect(rect.x + SvmFogCell, rect.y + 124f, rect.width - 48f, rect.height - 142f);
            // The drawer is a SerpentR-wide column at the right edge of the stage; the map gets
            // the remaining width minus a TunnelCeil gap.
            var drawer = new Rect(stage.xMax - SerpentR, stage.y, SerpentR, stage.height);
            var mapArea = new Rect(stage.x, stage.y, drawer.x - TunnelCeil - stage.x, stage.height);
            // Map input is read only on the Cristal tab; on the Ranking tab the hover is cleared
            // so no map highlight lingers.
            if (corruptPanelTab == 0) RnMapInput(mapArea, cap); else rnHover = 0;
            if (repaint) RnTick(mapArea, cap, now);
            RnDrawFrame(rect, mapArea, now);
            Gui.OrnateTitle(rect.center.x, rect.y + CorruptDonutOuter, "Cristal da Corrupção", AscMax, 200f, 1f);
            if (Gui.GlassClose(new Rect(rect.xMax - 46f, rect.y + FarCell, 30f, 30f))) { showCorrupt = false; return; }
            // abas: Cristal / Ranking
            var tCr = new Rect(rect.x + 30f, rect.y + 76f, TreeGuideArtS, GlHalf);
            var tRk = new Rect(tCr.xMax + 10f, tCr.y, TreeGuideArtS, GlHalf);
            if (Gui.PillTab(tCr, "Cristal", "gem", CorruptPurple, corruptPanelTab == 0, 15)) corruptPanelTab = 0;
            if (Gui.PillTab(tRk, "Ranking", "crown", Gui.Accent, corruptPanelTab == 1, 15))
            {
                // Refetches the ranking only when switching into the tab and more than 5 s after
                // the last request, so repeated clicks don't flood requests.
                if (corruptPanelTab != 1 && Time.unscaledTime - corruptTopReqAt > 5f) RequestCorruptTop();
                corruptPanelTab = 1;
            }
            if (corruptPanelTab == 1)
            {
                // The ranking tab returns before the map and card are drawn, but the overlay is
                // still drawn on top.
                DrawCorruptRanking(new Rect(rect.x + 30f, tCr.yMax + TunnelCeil,
                    rect.width - 60f, rect.yMax - tCr.yMax - CorruptDonutOuter));
                RnDrawOverlay(rect, now);
                return;
            }
            RnDrawMap(mapArea, cap, recMax, now);
            RnDrawCard(drawer, cap, recMax, now);
            RnDrawOverlay(rect, now);
        }

        private void TryOpenCorruption(int via, bool shardOk)
        {
            // Missing shard: plays the denial sound and shows a toast. If a rift is busy, the call
            // returns silently and the panel stays open.
            if (!shardOk) { RnSndDenied(); Toast("Sem Fragmento Corrupto", "cai de monstros fortes, épicos e chefes", CorruptPurple); return; }
            if (RiftBusy) return;
            showCorrupt = false;
            OpenCorruption(corruptSelTier, via);
        }

        // =====================================================================
        //  AFIXOS DOS CHEFES CORRUPTOS — sorteio do andar, timers e sincronização
        //  de eventos em grupo.
        // =====================================================================
        private float CorruptK => (Mathf.Clamp(corruptTier, 1, 50) - 1f) / 49f;   // dificuldade 0→1

        /// <summary>
        /// Linear search over the current affix list, which holds at most three entries.
        /// </summary>
        private bool HasAffix(CAffix a) { return corruptAffixes.Contains(a); }

        /// <summary>
        /// Prefers the tracked corrupt boss; otherwise it falls back to the generic boss, but only
        /// inside a corruption run and only if that fighter is flagged as a boss.
        /// </summary>
        private Fighter CorruptBossRef => corruptBoss != null ? corruptBoss : (inCorruption && boss != null && boss.isBoss ? boss : null);

        /// <summary>Guarda o sorteio do andar (chave determinística: todos sorteiam iguais).</summary>
        private void RollCorruptAffixes(){corruptAffixes.Clear();var rg = new System.Random(corruptSeed ^ 717253 ^ (corruptAffixSalt * 7919));int t = corruptTier;
            // Tiers below 15 get 2 affixes and tiers 35+ get 3. In between, the chance of 3 is (t
            // - 14) / 20; for example, tier 24 gives 50%. The pool holds the six enum values 0..5.
            int n = t < 15 ? 2 : (t < 35 ? (rg.NextDouble() < (t - 14) / 20.0 ? 3 : 2) : 3);var pool = new List<CAffix>();for (int i = 0; i < 6; i++) pool.Add((CAffix)(byte)i);
            // Each pick removes its value from the pool, so the affixes are distinct. Every one of
            // the six timers is zeroed, so affixes not drawn keep no stale countdown.
            for (int i = 0; i < n && pool.Count > 0; i++){int k = rg.Next(pool.Count);corruptAffixes.Add(pool[k]);pool.RemoveAt(k);}for (int k2 = 0; k2 < 6; k2++) corruptAffixT[k2] = 0f;
            // First triggers are staggered by draw order: the first affix fires after 5 s, and
            // each later one RuneR seconds after the previous.
            for (int k3 = 0; k3 < corruptAffixes.Count; k3++) corruptAffixT[(int)corruptAffixes[k3]] = 5f + k3 * RuneR;
        }

        private string CorruptAffixList()
        {
            string s = "";
            // Names are joined with a bullet separator; with no affixes the result is an empty
            // string.
            for (int i = 0; i < corruptAffixes.Count; i++) s += (i > 0 ? "  •  " : "") + CAffixNames[(int)corruptAffixes[i]];
            return s;
        }

        /// <summary>Boss do andar virou realidade (servidor ou solo): sorteia e configura os afixos.</summary>
        private void CorruptBossSetup(Fighter f, MonsterDef def)
        {
            // Rolling comes first so the CrystalShield check at the end sees this floor's affixes.
            RollCorruptAffixes();
            // corruptBossUnit is the base damage that every affix event scales from. It grows with
            // tier through AltarStepRise * CorruptK.
            corruptBossUnit = def.dmg * f.damageMult * (1f + AltarStepRise * CorruptK);
            // The boss's unshielded damage-taken multiplier is saved here so the crystal shield
            // can divide it and later restore it.
            corruptBossTakenBase = f.damageTakenMult;
            corruptShield50 = false;
            corruptLastTrail = f.transform.position;
            corruptTrailT = 0f;
            corruptRiftPending = false; corruptPendingAdds.Clear();
            corruptMechT = 11f; corruptMechLast = -1;
            AttachCorruptBossShards(f.transform, def.radius);
            if (HasAffix(CAffix.CrystalShield)) SpawnCorruptCrystals();
        }

        /// <summary>Renova os afixos do MESMO chefe (os membros recebem o estado por relay).</summary>
        private void CorruptRerollAffixes()
        {
            var b = corruptBoss;
            if (b == null || !b.IsAlive) return;
            // Removes the old adds, crystals and hazards before the new draw, so effects from the
            // previous affixes don't outlive them.
            ClearCorruptBossExtras();
            corruptAffixSalt++;
            RollCorruptAffixes();
            corruptShield50 = false;
            b.damageTakenMult = corruptBossTakenBase;
            if (HasAffix(CAffix.CrystalShield)) SpawnCorruptCrystals();
            // Members get the new affix state by relay instead of rolling it themselves.
            if (corruptMembers.Count > 0) SendCorruptState();
            Fx.Banner("AFIXOS SORTEADOS", CorruptAffixList(), CorruptPurple, GainLife);
        }

        /// <summary>Avalia cooldowns/timers dos afixos com o boss vivo — independe de quem está
        /// com aggro (longe também sofre o evento).</summary>
        private void UpdateCorruptBossAffixes(float dt)
        {
            var b = corruptBoss;
            // Affixes run only while the boss is alive and the floor is in phase 2.
            if (b == null || !b.IsAlive || corruptPhase != 2) return;
            float k = CorruptK;
            Vector3 p = b.transform.position;
            UpdateCorruptMechanics(b, dt, k);
            for (int i = 0; i < corruptAffixes.Count; i++)
            {
                CAffix a = corruptAffixes[i];
                // Fire trail and crystal shield have no countdown timer; they are handled after
                // this loop.
                if (a == CAffix.FireTrail || a == CAffix.CrystalShield) continue;
                int ai = (int)a;
                corruptAffixT[ai] -= dt;
                if (corruptAffixT[ai] > 0f) continue;
                switch (a)
                {
                    case CAffix.VoidPulse:
                    {
                        // Each case resets its own timer when it fires. The Lerp by k moves the
                        // cooldown between its low-tier and high-tier values.
                        corruptAffixT[ai] = Mathf.Lerp(12f, RWallH, k);
                        CorruptAffixEvent(1, CFloorPt(p), corruptBossUnit * 0.55f, Mathf.Lerp(TrRibWide, 9f, k),
                            1.5f, Mathf.Max(1.5f, b.bodyRadius), null);
                        break;
                    }
                    case CAffix.Summoner:
                    {
                        corruptAffixT[ai] = Mathf.Lerp(FarCell, 10f, k);
                        corruptAdds.RemoveAll(x => x == null || !x.IsAlive);
                        // Alive adds plus pending adds are capped at 8. For example, with 5 alive
                        // and 1 pending, at most 2 more spawn, even if 3 + tier / PCrystal is
                        // larger.
                        int n = Mathf.Min(3 + corruptTier / PCrystal, 8 - corruptAdds.Count - corruptPendingAdds.Count);
                        // At the cap, the summon retries in 4 s instead of waiting a full
                        // cooldown.
                        if (n <= 0) { corruptAffixT[ai] = 4f; break; }
                        var pts = new List<Vector3>();
                        for (int j = 0; j < n; j++)
                        {
                            // Spawn points split the circle into n equal slots, each jittered by
                            // up to half a slot. With n = 4, they sit near 0°, 90°, 180° and 270°,
                            // plus up to 45° each.
                            float ang = (j + (float)rng.NextDouble() * 0.5f) / n * Mathf.PI * 2f;
                            Vector3 sp = CArenaClamp(p + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang))
                                * (6f + (float)rng.NextDouble() * 5f), CorruptDonutOuter);
                            pts.Add(sp);
                            // The due time of Time.time + 1.3 matches the 1.3 s warning sent in
                            // the kind-5 event below; the pending loop further down spawns the add
                            // when it is due.
                            corruptPendingAdds.Add(new KeyValuePair<float, Vector3>(Time.time + 1.3f, sp));
                        }
                        CorruptAffixEvent(5, CFloorPt(p), 0f, 1.3f, 0f, 0f, pts);
                        break;
                    }
                    case CAffix.ShardRain:
                    {
                        corruptAffixT[ai] = Mathf.Lerp(10f, 6f, k);
                        var pts = new List<Vector3>();
                        // Fills corruptNear with player positions, so every player gets one shard
                        // aimed at them.
                        CorruptPlayersPositions();
                        foreach (var q in corruptNear) pts.Add(CArenaClamp(q, 42f));
                        // Extra random shards land within GalHoldZ1 of the boss; for example, tier
                        // 30 adds 5 + 5 = 10.
                        int xr = 5 + corruptTier / 6;
                        for (int j = 0; j < xr; j++)
                        {
                            Vector2 o = Random.insideUnitCircle * GalHoldZ1;
                            pts.Add(CArenaClamp(p + new Vector3(o.x, 0f, o.y), 42f));
                        }
                        CorruptAffixEvent(3, CFloorPt(p), corruptBossUnit * NarrIn, Mathf.Lerp(1.9f, 1.5f, k), GainLife, 0f, pts);
                        break;
                    }
                    case CAffix.UnstableRift:
                    {
                        corruptAffixT[ai] = Mathf.Lerp(13f, 8f, k);
                        var cand = new List<Fighter>();
                        if (player != null && player.IsAlive && !dead) cand.Add(player);
                        foreach (var m in corruptMembers)
                        {
                            Fighter f = RemoteFighter(m);
                            if (f != null && f.IsAlive) cand.Add(f);
                        }
                        // The cooldown has already been reset, so a skipped rift waits a full
                        // cycle. Only one rift can be pending at a time.
                        if (cand.Count == 0 || corruptRiftPending) break;
                        Fighter t = cand[rng.Next(cand.Count)];
                        Vector3 tp = t.transform.position;
                        Vector3 fw = Combat.Flat(t.facing);
                        // A near-zero facing would give no usable direction, so world forward is
                        // used in its place.
                        if (fw.sqrMagnitude <= 0.01f) fw = Vector3.forward;
                        fw = fw.normalized;
                        // The destination is behind the target, farther for larger bosses, and
                        // clamped to LairRSafe around the arena centre.
                        Vector3 dest = CArenaClamp(tp - fw * (3.2f + b.bodyRadius * 0.5f), LairRSafe);
                        float rd = Mathf.Lerp(KPersp, 1.3f, k);
                        corruptRiftPending = true;
                        corruptRiftAt = Time.time + rd;
                        corruptRiftDest = dest;
                        corruptRiftLook = tp;
                        // Kind 4 warns at the destination for rd seconds. The teleport itself
                        // happens in the pending-rift block below, once Time.time reaches
                        // corruptRiftAt.
                        CorruptAffixEvent(4, CFloorPt(dest), corruptBossUnit * RiftClose, rd, GalHAx1 + b.bodyRadius * NarrOut, 0f, null);
                        break;
                    }
                }
            }
            // rastro de fogo (cai sobre os próprios pés conforme anda)
            if (HasAffix(CAffix.FireTrail))
            {
                corruptTrailT -= dt;
                // Both conditions must hold: the cooldown has expired and the boss has moved more
                // than RuneTrigger on the flat plane since the last drop. A boss standing still
                // leaves no new trail.
                if (corruptTrailT <= 0f && Combat.Flat(p - corruptLastTrail).magnitude > RuneTrigger)
                {
                    corruptTrailT = NarrIn;
                    corruptLastTrail = p;
                    CorruptAffixEvent(2, CFloorPt(p), corruptBossUnit * 0.07f, RuneTrigger + b.bodyRadius * 0.35f, Mathf.Lerp(5.5f, 8f, k), 0f, null);
                }
            }
            // cristais da blindagem: renascem abaixo de 50% de vida e reduzem o dano enquanto houver cristal
            if (HasAffix(CAffix.CrystalShield))
            {
                corruptCrystals.RemoveAll(x => x == null || !x.IsAlive);
                // corruptShield50 makes the below-half-health respawn happen at most once per
                // roll; it only fires if every crystal is already gone.
                if (!corruptShield50 && b.HpFrac < 0.5f && corruptCrystals.Count == 0)
                {
                    corruptShield50 = true;
                    SpawnCorruptCrystals();
                }
                // While any crystal lives, the boss takes 10% of its base damage-taken multiplier;
                // otherwise the saved base is restored.
                b.damageTakenMult = corruptCrystals.Count > 0 ? corruptBossTakenBase * 0.1f : corruptBossTakenBase;
            }
            // chegada dos adendos invocados (1,3 s depois do aviso)
            for (int i = corruptPendingAdds.Count - 1; i >= 0; i--)
            {
                if (Time.time < corruptPendingAdds[i].Key) continue;
                var at = corruptPendingAdds[i].Value;
                corruptPendingAdds.RemoveAt(i);
                SpawnCorruptAdd(at);
            }
            // rift: teleporta o chefe para trás do alvo sorteado
            if (corruptRiftPending && Time.time >= corruptRiftAt)
            {
                corruptRiftPending = false;
                using (NetSync.Scope scope = NetSync.Local())
                {
                    // The departure warp is played at the old position before the teleport moves
                    // the boss.
                    Fx.Warp(b.transform.position, CorruptPurple, false);
                }
                // The boss lands NarrOut above the chosen point, turns toward where the target
                // stood when the rift was announced, and has any stun cleared.
                b.Teleport(corruptRiftDest + Vector3.up * NarrOut);
                Vector3 lk = Combat.Flat(corruptRiftLook - corruptRiftDest);
                if (lk.sqrMagnitude > 0.01f) b.facing = lk.normalized;
                b.stunTimer = 0f;
            }
        }

        /// <summary>Clamp/altura na área de batalha fixa do andar corrompido.</summary>
        private static Vector3 CFloorPt(Vector3 p) { p.y = CorruptY; return p; }

        private Vector3 CArenaClamp(Vector3 p, float maxR)
        {
            Vector3 off = Combat.Flat(p - corruptArenaCenter);
            // Points beyond maxR on the flat plane are pulled onto the circle. For example, with
            // the centre at the origin and maxR 42, the point (50, y, 0) becomes (42, CorruptY,
            // 0).
            if (off.magnitude > maxR) p = corruptArenaCenter + off.normalized * maxR;
            p.y = CorruptY;
            return p;
        }

        /// <summary>Adendo invocado pelo chefe: age/morre como mob normal.</summary>
        private void SpawnCorruptAdd(Vector3 pos)
        {
            // Only the floor owner spawns adds; members receive them as owned mobs through
            // RegisterOwnedMob.
            if (!DungeonOwnerIsMe || dungeonRoot == null || corruptPhase != 2 || corruptBiomes.Count == 0) return;
            Zone z = corruptBiomes[rng.Next(corruptBiomes.Count)];
            var defs = CorruptDefsFor(z);
            if (defs.Count == 0) return;
            MonsterDef src = CorruptTint(defs[rng.Next(defs.Count)]);
            pos.y = dungeonFloorY + 0.15f;
            GameObject go = new GameObject(src.name);
            go.transform.SetParent(dungeonRoot, true);
            go.transform.position = pos;
            Fighter f = go.AddComponent<Fighter>();
            f.InitMonster(src, CorruptionMonsterLevel(corruptTier), new MonsterBrain(src, pos) { relentless = true });
            Vector2 avg = CorruptZoneAvg(z);
            // Health is normalised against the x component of the zone average, clamped to
            // 0.4..TunnelCeil, then multiplied by the tier, party and RollTime factors.
            f.maxHp *= Mathf.Clamp(MqHuntR / Mathf.Max(GalHoldZ1, avg.x), 0.4f, TunnelCeil)
                     * CorruptionHpMul(corruptTier) * CorruptPartyHp * RollTime;     // adendo pesa como mobinho do bioma
            f.hp = f.maxHp;
            // Damage is scaled the same way against the y component, clamped to 0.5..8, then
            // multiplied by the tier factor.
            f.damageMult *= Mathf.Clamp(CathGarden / Mathf.Max(4f, avg.y), 0.5f, 8f) * CorruptionDmgMul(corruptTier);
            float g = CorruptGrowth;
            go.transform.localScale = Vector3.one * g;
            f.bodyRadius *= g;
            if (corruptBoss != null) f.facing = Combat.Flat(corruptBoss.transform.position - pos).normalized;
            // corruptSilent marks the add as a silent mob, so its death goes through
            // CorruptSilentDied.
            fighters.Add(f); dungeonMonsters.Add(f); corruptAdds.Add(f); corruptSilent.Add(f);
            if (corruptMembers.Count > 0) RegisterOwnedMob(f, -1);
            using (NetSync.Scope scope = NetSync.Local())
            {
                Fx.Warp(pos, CorruptPurple, true);
            }
        }

        /// <summary>Modelo dos cristais da blindagem (sem IA/stats de monstro: não anda nem ataca).</summary>
        private static MonsterDef CorruptCrystalDef()
        {
            // The definition is built once and cached in a static, so later calls reuse the same
            // MonsterDef.
            if (corruptCrystalDef != null) return corruptCrystalDef;
            MonsterDef chosen = null;
            foreach (var m in MonsterDefs.All)                    // escolhido por CONTEÚDO (model/flags)
            {
                if (m == null) continue;
                // Takes the first non-elite Sentinel definition; if none exists, it falls back to
                // the dummy definition.
                if (m.model == MModel.Sentinel && !m.elite && !m.dungeonElite) { chosen = m; break; }
            }
            if (chosen == null) chosen = MonsterDefs.Get(MonsterDefs.DummyId);
            // The chosen definition is cloned and then zeroed for speed, damage, aggro and range,
            // so the crystal is a stationary target.
            var d = chosen.CloneDef();
            d.name = "Cristal do Vazio";
            d.color = CHex("3a1868");
            d.color2 = CHex("d58cff");
            d.fx = CorruptPurple;
            d.speed = 0f;
            d.dmg = 0f;
            d.aggro = 0f;
            d.range = 0f;
            d.special = MSpecial.None;
            d.special2 = MSpecial.None;
            d.knockResist = 1f;
            d.radius = NormDmg;
            d.scale = 1.2f;
            d.dummy = false;
            corruptCrystalDef = d;
            return d;
        }

        private void SpawnCorruptCrystals()
        {
            if (!DungeonOwnerIsMe || dungeonRoot == null || corruptBoss == null) return;
            corruptCrystals.RemoveAll(x => x == null || !x.IsAlive);
            MonsterDef def = CorruptCrystalDef();
            // For example, when PCrystal divides tier 30 into 2, that gives 5 crystals. Each one
            // gets 3% of the boss's max health at tier 1, rising to 4% at tier 50.
            int n = 3 + corruptTier / PCrystal;
            float a0 = (float)rng.NextDouble() * Mathf.PI * 2f;
            float hp = corruptBoss.maxHp * (0.03f + 0.01f * CorruptK);
            var pts = new List<Vector3>();
            for (int i = 0; i < n; i++)
            {
                // Crystals are evenly spaced from a random start angle, alternating between radius
                // 25 and 29 around the arena centre.
                float ang = a0 + i / (float)n * Mathf.PI * 2f;
                Vector3 sp = corruptArenaCenter + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang))
                    * (25f + (i % 2) * 4f);
                sp.y = dungeonFloorY + 0.15f;
                GameObject go = new GameObject(def.name);
                go.transform.SetParent(dungeonRoot, true);
                go.transform.position = sp;
                Fighter f = go.AddComponent<Fighter>();
                // A null brain gives the crystal no AI.
                f.InitMonster(def, corruptBoss.level, null);
                f.maxHp = hp;
                f.hp = hp;
                f.knockResist = 1f;
                f.facing = Combat.Flat(corruptArenaCenter - sp).normalized;
                fighters.Add(f); dungeonMonsters.Add(f); corruptCrystals.Add(f); corruptSilent.Add(f);
                // corruptNoGrow keeps the crystals out of the scaling applied to other corrupted
                // mobs.
                corruptNoGrow.Add(f);
                DecorateCorruptCrystal(f);           // todo dono decora o SEU puppet (espectador: no spawn)
                if (corruptMembers.Count > 0) RegisterOwnedMob(f, -1);
                pts.Add(sp);
            }
            // Kind 7 carries the crystal positions for the event effects; the state message that
            // follows tells members the shield changed.
            CorruptAffixEvent(7, CFloorPt(corruptBoss.transform.position), 0f, 0f, 0f, 0f, pts);
            if (corruptMembers.Count > 0) SendCorruptState();
        }

        /// <summary>Transforma o puppet do cristal (só visual): esconde o modelo-base e ganha o
        /// cristal flutuante, a aura e o brilho. No espectador o puppet nasce pela relay do
        /// dono — a decoração roda no spawn.</summary>
        private void DecorateCorruptCrystal(Fighter f)
        {
            if (f == null) return;
            f.displayName = "Cristal do Vazio";
            corruptNoGrow.Add(f);                 // cristal não cresce
            float sc = f.transform.localScale.x;  // desfaz qualquer crescimento já aplicado
            // Any growth already applied is undone. For example, a scale of 1.5 with bodyRadius 3
            // becomes scale 1 with radius 2.
            if (sc > 0.01f && Mathf.Abs(sc - 1f) > 0.001f)
            {
                f.bodyRadius /= sc;
                f.transform.localScale = Vector3.one;
            }
            if (f.model != null && f.model.renderers != null)
                foreach (var r in f.model.renderers) if (r != null) r.enabled = false;   // esconde o modelo-base
            var go = new GameObject("CristalDoEscudo");
            go.transform.SetParent(f.transform, false);
            go.transform.localPosition = Vector3.up * KPersp;
            go.transform.localScale = Vector3.one * NarrOut;
            go.AddComponent<MeshFilter>().sharedMesh = CorruptCrystalMesh();
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = CorruptCrystalMat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            go.AddComponent<CorruptSpin>().speed = CorruptDonutOuter;
            var l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = new Color(0.55f, 0.8f, 1f);
            l.range = 9f;
            l.intensity = 1.4f;
            l.shadows = LightShadows.None;
            using (NetSync.Scope scope = NetSync.Local())
            {
                Fx.Pillar(f.transform.position, new Color(0.55f, 0.8f, 1f), 10f, 1.6f, 0.9f);
                CorruptVfx.CrystalDecor(f, CorruptVfx.Ice);       // aura + chão do cristal
            }
        }

        /// <summary>Limpa adendos/cristais (somem em silêncio).</summary>
        private void ClearCorruptBossExtras()
        {
            // KillCorruptExtra does not touch corruptAdds or corruptCrystals, so those lists are
            // emptied here after the loops.
            foreach (var f in corruptAdds) KillCorruptExtra(f);
            foreach (var f in corruptCrystals) KillCorruptExtra(f);
            corruptAdds.Clear(); corruptCrystals.Clear();
            corruptPendingAdds.Clear();
            corruptRiftPending = false;
            ClearCorruptHazards();
            if (corruptShieldFx != null) Object.Destroy(corruptShieldFx);
            corruptShieldFx = null;
            corruptShieldSr = null;
            // Passing null and false turns off the shield link visuals.
            CorruptShieldLinks(null, false);     // também desliga os elos do escudo
        }

        private void KillCorruptExtra(Fighter f)
        {
            if (f == null) return;
            corruptSilent.Remove(f);
            corruptNoGrow.Remove(f);
            fighters.Remove(f);
            dungeonMonsters.Remove(f);
            // Forgets the owned mob only if it has a network id; zero means it was never
            // registered.
            if (f.mobId != 0u) ForgetOwnedMob(f);
            // The burst plays only for extras still alive; the object is destroyed either way.
            if (f.IsAlive) using (NetSync.Scope scope = NetSync.Local())
            {
                Fx.Burst(f.transform.position + Vector3.up, CorruptPurple, 12, 6f, 0.12f, 0.5f, TunnelCeil, 0.6f);
            }
            Object.Destroy(f.gameObject);
        }

        /// <summary>Mob silencioso (adendo/cristal) morreu: sai das listas; cristal quebrado toca
        /// o som e avisa quando o escudo cai.</summary>
        private void CorruptSilentDied(Fighter f)
        {
            // List.Remove returns true only if f was a crystal, which decides whether the shield
            // logic below runs.
            bool wasCrystal = corruptCrystals.Remove(f);
            corruptAdds.Remove(f);
            corruptNoGrow.Remove(f);
            if (f.mobId != 0u) mobContrib.Remove(f.mobId);
            if (!wasCrystal) return;
            Sfx.Play(Snd.Shatter, 0.9f, 0.8f, 0f);
            int left = 0;
            // Counts only the survivors, so null or dead entries do not keep the shield up; the
            // banner shows once none remain.
            foreach (var c in corruptCrystals) if (c != null && c.IsAlive) left++;
            if (left == 0) Fx.Banner("ESCUDO QUEBRADO!", "o Chefe Corrupto está vulnerável", new Color(0.55f, RiftClose, 1f), RuneTrigger);
            if (corruptMembers.Count > 0) SendCorruptState();
        }

        /// <summary>Aplica a decoração corrompida nos puppets já existentes dos ids do boss/cristais.</summary>
        private void DecorateCorruptPuppetIds()
        {
            // Covers puppets that existed before the boss and crystal ids arrived;
            // corruptDecorated stops them from being decorated twice.
            if (corruptBossNetId != 0u && mobPuppets.TryGetValue(corruptBossNetId, out var bp) && bp.f != null)
                DecorateCorruptBossPuppet(bp.f);
            foreach (uint cid in corruptCrystalNet)
                if (!corruptDecorated.Contains(cid) && mobPuppets.TryGetValue(cid, out var pc) && pc.f != null)
                {
                    corruptDecorated.Add(cid);
                    DecorateCorruptCrystal(pc.f);
                }
        }

        // -------------------------------------------------------------- VISUAIS dos chefes corruptos

        private void DecorateCorruptBossPuppet(Fighter f)
        {
            // A zero mobId or an id already styled returns early, so each boss puppet is styled
            // once.
            if (f == null || f.monsterDef == null || f.mobId == 0u || corruptDecorated.Contains(f.mobId)) return;
            corruptDecorated.Add(f.mobId);
            MonsterDef o = f.monsterDef;
            f.isBoss = true;
            f.displayName = "Chefe Corrupto " + o.name;
            // Sets boss to this puppet, which CorruptBossRef falls back to when no owner-side
            // corruptBoss exists.
            boss = f;
            AttachCorruptAura(f.transform, 8f);
            AttachCorruptBossShards(f.transform, o.radius * 2.5f);
            AttachCorruptBossLook(f, false);
        }

        /// <summary>7 estilhaços roxos orbitando o chefe corrompido.</summary>
        private void AttachCorruptBossShards(Transform follow, float radius)
        {
            if (follow == null || dungeonRoot == null) return;
            var holder = new GameObject("EstilhacosDoVazio");
            // The holder hangs from dungeonRoot, not from the boss; the CorruptBossShards
            // component follows the boss through its follow field.
            holder.transform.SetParent(dungeonRoot, false);
            var cs = holder.AddComponent<CorruptBossShards>();
            cs.follow = follow;
            cs.height = Mathf.Max(2f, radius * 2.4f);
            // The ring radius is at least 2.4 and the height at least 2, so small bosses still get
            // a visible orbit.
            float r = Mathf.Max(2.4f, radius * RuneTrigger);
            for (int i = 0; i < 7; i++)
            {
                float ang = i / 7f * Mathf.PI * 2f;
                var sh = new GameObject("Estilhaco");
                sh.transform.SetParent(holder.transform, false);
                // The seven shards are 360/7 degrees apart, with a vertical wobble of
                // sin(3·angle)·0.6. Even-index shards are larger, and sizes scale with the radius
                // clamped to 1..3.
                sh.transform.localPosition = new Vector3(Mathf.Cos(ang) * r,
                    Mathf.Sin(ang * 3f) * 0.6f, Mathf.Sin(ang) * r);
                sh.transform.localScale = Vector3.one * ((i % 2 == 0 ? 0.11f : 0.075f)
                    * Mathf.Clamp(radius, 1f, 3f));
                sh.transform.localRotation = Quaternion.Euler(i * 31f, i * 57f, i * 13f);
                sh.AddComponent<MeshFilter>().sharedMesh = CorruptCrystalMesh();
                var mr = sh.AddComponent<MeshRenderer>();
                mr.sharedMaterial = CorruptCrystalMat();
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
        }

        // =====================================================================
        //  REDE DOS AFIXOS — o dono do andar executa e espalha o evento;
        //  os membros do grupo recebem e aplicam nas próprias cópias.
        // =====================================================================

        /// <summary>Aplica o evento localmente e, sendo o dono do andar, espalha para os
        /// membros do grupo.</summary>
        private void CorruptAffixEvent(byte kind, Vector3 p, float dmg, float time = 0f, float rad = 0f, float extra = 0f,
            List<Vector3> pts = null)
        {
            // Applied locally first on every peer that calls it; only the floor owner, when online
            // and with members, goes on to broadcast.
            ApplyCorruptAffixEvent(kind, p, dmg, time, rad, extra, pts);
            WorldNet net = WorldNet.I;
            if (!WorldNet.Online || net == null || corruptMembers.Count == 0 || !DungeonOwnerIsMe) return;
            // At most IceRaidLevel points are sent, and the count is written as a byte.
            int n = pts != null ? Mathf.Min(pts.Count, IceRaidLevel) : 0;
            var xy = new Vector3[n];
            for (int i = 0; i < n; i++) xy[i] = pts[i];
            var payload = Pack(86, w =>
            {
                w.Write((byte)8);
                w.Write(kind);
                w.Write(p.x); w.Write(p.y); w.Write(p.z);
                w.Write(dmg); w.Write(time); w.Write(rad); w.Write(extra);
                w.Write((byte)n);
                // Only x and z of each point are written; the y values are not sent.
                for (int i = 0; i < n; i++) { w.Write(xy[i].x); w.Write(xy[i].z); }
            });
            // Each member receives a separate relay of the same packed payload.
            foreach (uint m in corruptMembers) net.SendRelay(m, payload);
        }
    }
}
