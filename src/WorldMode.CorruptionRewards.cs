/*
 * Runs the climax and aftermath of a Corruption run, and the relay messages that let other players
 * join it. The dungeon owner spawns a scaled-up boss. Victory sets corruptPhase to 3 and failure
 * sets it to 4. Victory saves records and builds a reward chest whose opening coroutine rolls,
 * credits and drops the loot. Every relay packet here uses id 86, and its first byte picks the
 * sub-message. The owner pushes roster and state to corruptMembers. Members accept these only from
 * dungeonOwner and mirror phase changes by calling the same victory and failure methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
public partial class WorldMode : MonoBehaviour {
    void SpawnCorruptBoss() {
        // Only the dungeon owner spawns the boss. The flag is set before any work, so the spawn
        // happens once per run. The Random is seeded from corruptSeed, so a given run seed yields
        // the same boss choice.
        if (corruptBossSpawned || !DungeonOwnerIsMe || dungeonRoot == null) return;
        corruptBossSpawned = true;
        var rnd = new System.Random(corruptSeed ^ 0x1B0551);
        // Chefe corrupto: sorteado entre os chefes dos biomas da fenda.
        var pool = new List<MonsterDef>();
        // The pool gathers the dungeon boss and region boss of each rift biome, skipping negative
        // ids and duplicates.
        foreach (var bz in corruptBiomes) {
            int id = MonsterDefs.DungeonBoss(bz); if (id >= 0 && !pool.Contains(MonsterDefs.Get(id))) pool.Add(MonsterDefs.Get(id));
            id = MonsterDefs.RegionBoss(bz); if (id >= 0 && !pool.Contains(MonsterDefs.Get(id))) pool.Add(MonsterDefs.Get(id));
        }
        // If the pool is empty, this falls back to the strongest corrupt def of a random rift
        // biome, or of Ruins when there are no biomes.
        var src = (pool.Count > 0 ? pool[rnd.Next(pool.Count)] : null)
            ?? Strongest(CorruptDefsFor(corruptBiomes.Count > 0 ? corruptBiomes[rnd.Next(corruptBiomes.Count)] : Zone.Ruins));
        // Stat changes go to d, the value CloneDef returns. src still feeds the colour blends and
        // the HP and damage normalisation below.
        var d = src.CloneDef();
        d.corruptBoss = true; d.scale *= 2.5f; d.radius *= 2.5f; d.range *= 2.125f;
        d.aggro = 70f; d.leash = 140f;
        d.attackRate *= 1.35f; d.specialCd *= 1.3f; d.special2Cd *= 1.3f;
        d.color = Color.Lerp(src.color, CorruptDeep, 0.35f);
        d.color2 = Color.Lerp(src.color2, CorruptPurple, 0.25f);
        d.fx = CorruptPurple;
        // The boss is two levels above the tier's normal monster level.
        int lvl = CorruptionMonsterLevel(corruptTier) + 2;
        var pos = corruptArenaCenter + new Vector3(0, 0, 8f); pos.y = dungeonFloorY + 0.6f;
        var go = new GameObject(d.name); go.transform.SetParent(dungeonRoot, true); go.transform.position = pos;
        var f = go.AddComponent<Fighter>();
        f.InitMonster(d, lvl, new MonsterBrain(d, pos) { relentless = true });
        // Normalises any source boss toward one HP budget. For src.hp 1300 the factor is 9100/1300
        // = 7. For src.hp 100 the floor of 200 gives 45.5, which is clamped to 20. For src.hp
        // 50000 the result is 0.18, clamped up to 0.3.
        float hpMul = Mathf.Clamp(9100f / Mathf.Max(200f, src.hp), 0.3f, 20f);
        // Same idea for damage. For src.dmg 20 the factor is 100/20 = 5. For dmg 4 the floor of 8
        // gives 12.5, which is clamped to 6.
        float dmgMul = Mathf.Clamp(100f / Mathf.Max(8f, src.dmg), 0.4f, 6f);
        // hp is reset after maxHp is multiplied, so the boss starts at full health.
        f.maxHp *= hpMul * 2.6f * CorruptionHpMul(corruptTier) * CorruptPartyHp; f.hp = f.maxHp; f.damageMult *= dmgMul * 1.15f * CorruptionDmgMul(corruptTier);
        f.isBoss = true; f.knockResist = 1f; f.displayName = "Chefe Corrupto " + src.name; f.facing = Vector3.back;
        fighters.Add(f); dungeonMonsters.Add(f); corruptBoss = f; boss = f;
        // Network registration is needed only once other players are in the run.
        if (corruptMembers.Count > 0) RegisterOwnedMob(f);
        AttachCorruptAura(f.transform, 8f);
        CorruptBossSetup(f, d);
        // State is sent after setup, so members receive the boss's mobId inside the state packet.
        if (corruptMembers.Count > 0) SendCorruptState();
        AttachCorruptBossLook(f, true);
        StartCoroutine(CorruptBossIntroOwner(f));
        CorruptAffixEvent(9, CFloorPt(pos), src.id);
    }
    void CorruptVictory() {
        // Any phase of 3 or higher means the run already ended, so a victory after a failure, or a
        // second victory, does nothing.
        if (corruptPhase >= 3 || !inCorruption) return;
        corruptPhase = 3;
        ClearCorruptBossExtras();
        // The clear time is the total run time minus the remaining time, floored at zero. With a
        // run time of 600 and 150 left, the clear time is 450.
        corruptClearTime = CorruptRunTime - Mathf.Max(0f, corruptTimeLeft);
        if (corruptMembers.Count > 0 && DungeonOwnerIsMe) SendCorruptState();
        corruptUnlockedNext = false;
        // The next tier is unlocked only when clearing at or above the unlocked tier, and the cap
        // is 50. For example, RuptureUnlocked 12 with tier 12 sets ruptureMax to 13.
        if (corruptTier >= RuptureUnlocked && RuptureUnlocked < 50) {
            Save.ruptureMax = Mathf.Clamp(corruptTier + 1, 1, 50);
            corruptUnlockedNext = true;
        }
        // A new record is a higher tier, or the same tier with no stored time (0 or less) or a
        // faster time.
        corruptNewRecord = corruptTier > Save.ruptureBest || (corruptTier == Save.ruptureBest && (Save.ruptureBestTime <= 0f || corruptClearTime < Save.ruptureBestTime));
        if (corruptNewRecord) { Save.ruptureBest = corruptTier; Save.ruptureBestTime = corruptClearTime; }
        Save.corruptClears++;
        // Progress is saved before the rank submission and the chest, so the clear persists even
        // if the chest is never opened.
        WorldSave.Save();
        SubmitCorruptRank(corruptTier, corruptClearTime, false);
        StartCoroutine(CorruptVictoryFanfare());
        var chestPos = corruptArenaCenter + new Vector3(0, 0, 4f); chestPos.y = dungeonFloorY;
        var gc = BuildGiantChest(chestPos);
        Fx.Pillar(chestPos, CorruptPurple, 12f, 2.4f, 1.6f);
        Fx.Ring(chestPos, 0.5f, CorruptPurple, 48, 9f, 0.2f, 0.3f, 0.7f);
        // The tier is copied into a local, so the chest lambda uses the tier from the moment of
        // victory.
        int tier = corruptTier;
        // use sets corruptChestOpen before starting the coroutine. available then turns false, so
        // the chest cannot be opened twice.
        var ch = new Interactable { pos = chestPos + new Vector3(0, 0, -1.6f), radius = 3.6f, prompt = "Abrir o baú da Corrupção", available = () => !corruptChestOpen, use = () => {
            corruptChestOpen = true;
            StartCoroutine(OpenCorruptChest(gc, chestPos, tier));
        }};
        interactables.Add(ch); dungeonInteract.Add(ch);
        // The exit portal sits at floor height, 9 units toward negative z from the arena centre.
        MakeDungeonPortal(corruptArenaCenter + new Vector3(0, dungeonFloorY - corruptArenaCenter.y, -9f), CorruptPurple, "Voltar ao Altar da Corrupção",
            () => LeaveCorruption(true), null);
    }
    /// <summary>
    /// Linear from 0.5% at tier 1 to 12% at tier 50. At tier 25 it is about 0.005 + 0.115 × 24/49 ≈
    /// 6.1%.
    /// </summary>
    public static float CorruptionMythicChance(int tier) => Mathf.Lerp(0.005f, 0.12f, (Mathf.Clamp(tier, 1, 50) - 1f) / 49f);
    List<Item> RollCorruptionRewards(int tier, Vector3 pos) {
        tier = Mathf.Clamp(tier, 1, 50);
        var drops = new List<Item>();
        int mLvl = CorruptionMonsterLevel(tier), itemLvl = mLvl + Mathf.RoundToInt(CorruptInBand(tier) * 2f);
        float luck = player != null ? player.LuckOut : 0f;
        // Equipment count is 3 + tier/10, plus one on a luck roll, capped at 8. At tier 35 that is
        // 6, or 7 with luck. At tier 50, 9 is capped to 8.
        int permCount = Mathf.Min(8, 3 + tier / 10 + (rng.NextDouble() < luck ? 1 : 0));
        // Sets the minimum rarity for the first piece only. Tier 40 and up splits it 50/50 between
        // Celestial and Legendary.
        Rarity floorRar = tier >= 40 ? (rng.NextDouble() < 0.5 ? Rarity.Celestial : Rarity.Legendary)
            : tier >= 20 ? Rarity.Legendary : Rarity.Epic;
        // The first piece has a 45% chance of being forced to Armor. A null type leaves the type
        // to ItemGen.
        drops.Add(ItemGen.Equipment(rng, itemLvl, CorruptRollGrade(rng, tier, floorRar), rng.NextDouble() < 0.45 ? (ItemType?)ItemType.Armor : null));
        // The loop starts at 1 because the first piece above already counts toward permCount.
        for (int k = 1; k < permCount; k++)
            drops.Add(ItemGen.Equipment(rng, itemLvl, CorruptRollGrade(rng, tier, Rarity.Epic)));
        drops.Add(ItemGen.Rune(rng, itemLvl, CorruptRollGrade(rng, tier, Rarity.Epic)));
        if (tier >= 30) drops.Add(ItemGen.Rune(rng, itemLvl, CorruptRollGrade(rng, tier, Rarity.Legendary)));
        // Only the owner gets the random mythic roll. The guaranteed mythics below use bits 1 and
        // 2 of Save.ruptureMythics to mark the first clear at tier 25+ and at tier 50. A first
        // tier-50 clear with both bits unset can give three mythics.
        int mythics = DungeonOwnerIsMe && rng.NextDouble() < CorruptionMythicChance(tier) ? 1 : 0;
        if (tier >= 25 && (Save.ruptureMythics & 1) == 0) { Save.ruptureMythics |= 1; mythics++; }
        if (tier >= 50 && (Save.ruptureMythics & 2) == 0) { Save.ruptureMythics |= 2; mythics++; }
        for (int k = 0; k < mythics; k++) {
            var my = CorruptMythicDrop(itemLvl);
            // Mythics are inserted at the front, so the chest drops them first. Only the first one
            // shows a banner.
            if (my != null) { drops.Insert(0, my); if (k == 0) Fx.Banner("ITEM MÍTICO!", my.name, RarityInfo.Colors[(int)my.rarity], 3.4f); }
        }
        TryDropCorruptCosmetic(tier, pos);
        // For example, tier 10 with mLvl 70 gives (400 + 2100 + 600) × 1.2 = 3720 gold.
        int gold = Mathf.RoundToInt((400 + mLvl * 30 + tier * 60) * (1f + tier * 0.02f));
        Save.gold += gold;
        // At tier 30 these amounts are fr = 7, st = 3 and es = 10.
        int fr = 2 + tier / 6, st = 1 + (tier >= 10 ? 1 : 0) + tier / 25, es = 4 + tier / 5;
        Save.mats[29] += fr; Save.mats[28] += st; Save.mats[PStar] += es;
        GainPop(29, fr); GainPop(28, st); GainPop(PStar, es);
        Fx.Text("+" + gold + " Ygras", pos + Vector3.up * 3.2f, Gui.Accent, 1.1f, 2.6f);
        // For example, tier 10 with mLvl 70 gives (1200 + 4200 + 1200) × 1.15 = 7590 XP.
        int xp = Mathf.RoundToInt((1200f + mLvl * 60f + tier * 120f) * (1f + tier * 0.015f));
        GainXp(xp);
        // Saves again, so the gold, materials and mythic bits credited above persist.
        WorldSave.Save();
        RecordCorruptLoot(drops, gold, fr, st, es, xp);
        return drops;
    }
    IEnumerator OpenCorruptChest(GiantChest gc, Vector3 pos, int tier) {
        // The resting position is kept so the shake can be undone afterwards.
        Vector3 bodyBase = gc.body.localPosition;
        Sfx.Play(Snd.Creak, 0.9f, 0.8f, 0f);
        for (float t = 0; t < 0.9f; t += Time.deltaTime) {
            // Every frame checks that the chest root still exists and ends the coroutine if it is
            // gone.
            if (gc.root == null) yield break;
            float u = t / 0.9f;
            // The jitter and lid rattle grow linearly with u over the 0.9 s windup.
            gc.body.localPosition = bodyBase + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)) * 0.06f * u;
            gc.lid.localRotation = Quaternion.Euler(Mathf.Abs(Mathf.Sin(t * 38f)) * 6f * u, 0f, 0f);
            if (gc.light != null) gc.light.intensity = 1.4f + u * 1.6f;
            yield return null;
        }
        if (gc.root == null) yield break;
        gc.body.localPosition = bodyBase;
        if (gc.light != null) gc.light.color = CorruptPurple;
        Sfx.Play(Snd.Victory, 0.9f, 1.05f, 0f);
        Sfx.Play(Snd.Loot, 0.8f, 1f, 0f);
        Fx.Flash(new Color(0.85f, 0.6f, 1f), 0.35f);
        Fx.Shake(0.45f, 0.35f);
        Fx.Pillar(pos + Vector3.up * 2f, CorruptPurple, 12f, 2.4f, 1.6f);
        Fx.Burst(pos + Vector3.up * 2.3f, CorruptPurple, 60, 9f, 0.13f, 1.1f, 12f, 1.2f, CHex("f0d0ff"));
        for (float t = 0; t < 0.5f; t += Time.deltaTime) {
            if (gc.root == null) yield break;
            float s = Mathf.Clamp01(t / 0.5f);
            // An overshoot ease: e is 0 at s = 0 and 1 at s = 1. Past the end it overshoots, for
            // example about 1.03 at s = 0.8, so the lid swings past 112° before settling.
            float e = 1f + 2.2f * Mathf.Pow(s - 1f, 3f) + 1.2f * Mathf.Pow(s - 1f, 2f);
            gc.lid.localRotation = Quaternion.Euler(112f * e, 0f, 0f);
            yield return null;
        }
        // Snaps to the exact final angle, since the loop can end before s reaches 1.
        gc.lid.localRotation = Quaternion.Euler(112f, 0f, 0f);
        // Rewards are rolled only once the lid is fully open. If the coroutine stops earlier,
        // nothing is credited.
        var drops = RollCorruptionRewards(tier, pos);
        Vector3 front = pos + new Vector3(0, 0, -3.8f);
        // Items are dropped one by one, 0.22 s apart, in front of the chest.
        foreach (var d in drops) {
            if (gc.root == null) yield break;
            var c = RarityInfo.Colors[(int)d.rarity];
            Fx.Burst(pos + Vector3.up * 2.2f, c, 10, 5f, 0.09f, 0.6f, 10f, 1.4f);
            Sfx.Play(Snd.Pluck, 0.6f, 1.1f + UnityEngine.Random.value * 0.3f);
            DropItem(d, front);
            yield return new WaitForSeconds(0.22f);
        }
        yield return new WaitForSeconds(0.7f);
        // Runs 0.7 s after the last item drops.
        CorruptLootDone();
    }
    void CorruptFail(bool ownerGone) {
        // The shared guard means a failure cannot override a victory, and the reverse holds too.
        if (corruptPhase >= 3 || !inCorruption) return;
        corruptPhase = 4;
        if (corruptMembers.Count > 0 && DungeonOwnerIsMe) SendCorruptState();
        SleepAllCorruptPacks();
        ClearCorruptBossExtras();
        // A living boss is taken out of fighters and destroyed, and boss is cleared if it points
        // to it. corruptBoss is nulled either way.
        if (corruptBoss != null && corruptBoss.IsAlive) { fighters.Remove(corruptBoss); if (boss == corruptBoss) boss = null; Destroy(corruptBoss.gameObject); }
        corruptBoss = null;
        Fx.Banner(ownerGone ? "A FENDA SE FECHOU" : "O TEMPO ACABOU", "a Corrupção venceu desta vez  •  sem recompensa", new Color(1f, 0.35f, 0.45f), 3.2f);
        Sfx.Play(Snd.Gong, 0.9f, 0.5f);
        showCorruptResult = true;
        // The result display ends 4.5 s after the failure.
        corruptEndAt = Time.time + 4.5f;
    }
    void CorruptRespawn() {
        dead = false; canBeRevived = false;
        if (player != null) { fighters.Remove(player); Destroy(player.gameObject); }
        // From phase 2 on, the player respawns at the arena entrance. Before that, the point comes
        // from CorruptRespawnPoint.
        var sp = corruptPhase >= 2 ? corruptArenaStart : CorruptRespawnPoint();
        SpawnPlayer(sp);
        curZone = (Zone)255;
        // The camera must be retargeted because the old player object was destroyed above.
        if (CameraRig.I != null) { CameraRig.I.follow = player.transform; CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist); }
        WarpIn(sp, CorruptPurple);
        Fx.Banner("DE VOLTA À CORRUPÇÃO", corruptPhase >= 2 ? "na entrada da arena  •  o tempo continua correndo" : "na última sala em que você entrou  •  o tempo continua correndo", CorruptPurple, 2.0f);
    }
    void RollCorruptShard(MonsterDef d, int level, bool isBoss, Vector3 pos) {
        if (d == null || d.dummy) return;
        int amount = 0;
        // Colossus or raid bosses give 4, dungeon bosses 3 and other bosses 2. Inside Corruption
        // the bonus is 1 + tier/15. A dungeon boss at tier 30 therefore gives 3 + 1 + 2 = 6.
        if (isBoss || d.boss || d.dungeonBoss || d.colossus >= 0 || d.giant)
            amount = (d.colossus >= 0 ? 4 : (d.raid && d.boss ? 4 : d.dungeonBoss ? 3 : 2)) + (inCorruption ? 1 + corruptTier / 15 : 0);
        else {
            // Non-boss chance. A dungeon elite at level 80 has 0.03 + 0.032 = 0.062, which drops
            // to 0.0372 inside Corruption.
            double chance = d.elite && !d.dungeonElite ? 0.15 : d.dungeonElite ? 0.03 + level * 0.0004 : 0.002 + level * 0.0002;
            if (inCorruption) chance *= 0.6;
            if (rng.NextDouble() < chance) amount = 1;
        }
        if (amount <= 0) return;
        Save.mats[28] += amount;
        GainPop(28, amount);
        Fx.Text("+" + amount + " Fragmento Corrupto", pos + Vector3.up * 2.6f, CorruptPurple, 0.6f, 1.4f);
    }
    // Corrupção: monstros comuns só soltam loot de vez em quando; chefes sempre.
    bool CorruptLootRoll(MonsterDef d, bool isBoss) {
        if (!inCorruption) return true;
        if (isBoss) return true;
        // Elites roll at 50% and other monsters at 10%. A null def counts as a common monster.
        return rng.NextDouble() < (d != null && (d.dungeonElite || d.elite) ? 0.5 : 0.1);
    }
    // Lista de convite: via 0 = ninguém, via 1 = grupo todo, via 2 = guilda por perto
    void CollectCorruptInvites(int via) {
        // The list is cleared first, so every early return leaves it empty.
        corruptInviteIds.Clear();
        var net = WorldNet.I;
        if (via <= 0 || !WorldNet.Online || net == null || player == null) return;
        // Any positive via other than 1 takes the guild path. That path gathers guild mates within
        // 70 units on the flattened offset, and finds nobody when the player has no guild.
        if (via == 1) { corruptInviteIds.AddRange(PartyOthers()); return; }
        if (!string.IsNullOrEmpty(Save.guildName)) {
            var rp = player.transform.position;
            foreach (var kv in net.remotes) {
                var rm = kv.Value;
                if (rm == null || rm.f == null || rm.guildName != Save.guildName) continue;
                if ((Combat.Flat(rm.f.transform.position - rp)).magnitude > 70f) continue;
                corruptInviteIds.Add(kv.Key);
            }
        }
    }
    void InviteToCorruption(int tier, int seed, int via) {
        var net = WorldNet.I;
        if (!WorldNet.Online || net == null) return;
        // The ids are copied and the stored list cleared. At most 4 invites go out, each carrying
        // sub 0, the seed, and tier and via as bytes.
        var ids = new List<uint>(corruptInviteIds);
        corruptInviteIds.Clear();
        int sent = 0;
        foreach (uint id in ids) {
            if (sent >= 4) break;
            net.SendRelay(id, Pack(86, (w) => {
                w.Write((byte)0); w.Write(seed); w.Write((byte)tier); w.Write((byte)via);
            }));
            sent++;
        }
        // Any via other than 1 is reported as a guild invite.
        AddChat("Corrupção", sent > 0 ? (via == 1 ? "Convite enviado para o grupo." : "Convite enviado para a guilda.") : "Ninguém por perto para convidar.", CorruptPurple);
    }
    void SendCorruptState() {
        var net = WorldNet.I;
        if (net == null) return;
        // Takes a snapshot for sub 3. The boss id is 0 when there is no living boss, and only
        // living crystals with a nonzero mobId are listed. The byte layout must match case 3 of
        // OnCorruptCall.
        byte ph = (byte)corruptPhase; float prog = corruptProgress, left = corruptTimeLeft;
        var aff = corruptAffixes.ToArray();
        uint bossId = corruptBoss != null && corruptBoss.IsAlive ? corruptBoss.mobId : 0u;
        var crys = new List<uint>();
        foreach (var c in corruptCrystals) if (c != null && c.IsAlive && c.mobId != 0) crys.Add(c.mobId);
        byte[] pay = Pack(86, (w) => {
            w.Write((byte)3); w.Write(ph); w.Write(prog); w.Write(left);
            w.Write((byte)aff.Length); foreach (var a in aff) w.Write((byte)a);
            w.Write(bossId); w.Write((byte)crys.Count); foreach (var c in crys) w.Write(c);
        });
        foreach (uint id in corruptMembers) net.SendRelay(id, pay);
    }
    void SendCorruptRoster() {
        var net = WorldNet.I;
        if (net == null) return;
        // Every member gets the full member list, including their own id. Receivers filter their
        // own id out in case 2.
        var ids = new List<uint>(corruptMembers);
        foreach (uint rid in ids)
            net.SendRelay(rid, Pack(86, (w) => { w.Write((byte)2); w.Write((byte)ids.Count); foreach (var x in ids) w.Write(x); }));
    }
    void OnCorruptCall(uint from, System.IO.BinaryReader r) {
        var net = WorldNet.I; if (net == null) return;
        byte sub = r.ReadByte();
        switch (sub) {
            case 0: { // convite {seed, tier, via}
                // The payload is read before the guards. An invite is ignored while in a dungeon,
                // dead or without a player. Below level 50, or more than 80 units from an altar,
                // it only posts a chat line.
                int seed = r.ReadInt32(); int tier = r.ReadByte(), via = r.ReadByte();
                if (inDungeon || player == null || dead) return;
                string name = RemoteName(from);
                if (Save.level < 50) { AddChat("Corrupção", name + " abriu uma Corrupção, mas ela é disponível a partir do nível 50.", CorruptPurple); break; }
                if (!CorruptNearAltar(player.transform.position, 80f)) { AddChat("Corrupção", name + " abriu uma Corrupção. Vá até um Altar da Corrupção para entrar junto.", CorruptPurple); break; }
                dialog = new Dialog { title = "Corrupção Dimensional", color = CorruptPurple,
                    text = name + (via == 2 ? " (guilda)" : " (grupo)") + " abriu uma fenda: Nível de Ruptura " + tier + " (monstros nível " + CorruptionMonsterLevel(tier) + "). Entrar junto? Quem abre a fenda já pagou o Fragmento Corrupto." };
                dialog.Add("Entrar", () => {
                    dialog = null;
                    if (inDungeon || player == null) return;
                    // Accepting sends sub 1 and records the pending owner. A timeout coroutine
                    // receives its own copy of from.
                    net.SendRelay(from, Pack(86, (w) => w.Write((byte)1)));
                    corruptPendingOwner = from;
                    AddChat("Corrupção", "Aguardando " + name + " abrir a fenda...", CorruptPurple);
                    var fromCopy = from; StartCoroutine(CorruptPendingTimeout(fromCopy));
                });
                dialog.Add("Agora não", () => { dialog = null; });
                Sfx.Play(Snd.Vortex, 0.6f, 1.2f);
                break; }
            case 1: { // join request
                // A join is refused with sub 6 unless this player owns a run in phase 1 with fewer
                // than 4 members and no more than 90 s elapsed.
                if (!inCorruption || !DungeonOwnerIsMe || corruptPhase != 1 || corruptMembers.Count >= 4 || corruptElapsed > 90f) {
                    net.SendRelay(from, Pack(86, (w) => w.Write((byte)6))); break; }
                bool first = corruptMembers.Count == 0;
                corruptMembers.Add(from);
                // On the first join, living monsters with mobId 0 are registered, since none were
                // registered while the owner was alone.
                if (first) foreach (var f in dungeonMonsters) if (f != null && f.IsAlive && f.mobId == 0) RegisterOwnedMob(f);
                // The reply carries the seed, tier and remaining time, so the joiner enters the
                // same run in sync.
                net.SendRelay(from, Pack(86, (w) => { w.Write((byte)7); w.Write(corruptSeed); w.Write((byte)corruptTier); w.Write(corruptTimeLeft); }));
                SendCorruptRoster();
                AddChat("Corrupção", RemoteName(from) + " entrou na Corrupção.", CorruptPurple);
                break; }
            case 2: { // roster
                int cnt = r.ReadByte();
                // When the roster comes from anyone but the owner, its ids are still read to drain
                // the payload. Otherwise the list is rebuilt as the owner plus every listed id
                // except this player's own.
                if (!inCorruption || from != dungeonOwner) { for (int i = 0; i < cnt; i++) r.ReadUInt32(); break; }
                corruptMembers.Clear(); corruptMembers.Add(from);
                for (int i = 0; i < cnt; i++) { uint id = r.ReadUInt32(); if (id != net.MyId) corruptMembers.Add(id); }
                break; }
            case 3: { // state
                byte ph = r.ReadByte(); float prog = r.ReadSingle(), left = r.ReadSingle();
                if (!inCorruption || from != dungeonOwner) break;
                // The affix, boss and crystal section is optional and is read only when bytes
                // remain. Affix values of 6 or more are dropped.
                if (r.BaseStream.Position < r.BaseStream.Length) { // afixos, chefe e cristais
                    int cn = r.ReadByte(); corruptAffixes.Clear();
                    for (int i = 0; i < cn; i++) { int af = r.ReadByte(); if (af < 6) corruptAffixes.Add((CAffix)af); }
                    corruptBossNetId = r.ReadUInt32(); int kn = r.ReadByte(); corruptCrystalNet.Clear();
                    for (int i = 0; i < kn; i++) corruptCrystalNet.Add(r.ReadUInt32());
                    corruptShieldNet = kn; DecorateCorruptPuppetIds();
                }
                corruptLastState = Time.time;
                // A rise of more than 0.01 in progress triggers the gain pulse.
                if (prog > corruptProgress + 0.01f) corruptGainPulse = 1f;
                corruptProgress = prog; corruptTimeLeft = left;
                corruptElapsed = CorruptRunTime - left;
                // The owner's phase is mirrored locally. Victory and failure run only if this
                // player's run has not already ended.
                if (ph == 2 && corruptPhase == 1) CorruptGoArena();
                else if (ph == 3 && corruptPhase < 3) CorruptVictory();
                else if (ph == 4 && corruptPhase < 3) CorruptFail(false);
                break; }
            case 9:
                ReadCorruptDamage(from, r); break;
            case 8:
                ReadCorruptAffixEvent(from, r); break;
            case 5: // leave
                // Only the owner rebroadcasts the roster after a member leaves.
                if (corruptMembers.Remove(from) && DungeonOwnerIsMe) {
                    SendCorruptRoster(); AddChat("Corrupção", RemoteName(from) + " saiu da Corrupção.", CorruptPurple);
                }
                break;
            case 6: // denied
                // A denial counts only if it comes from the owner this player is waiting on.
                if (corruptPendingOwner == from) {
                    corruptPendingOwner = 0;
                    AddChat("Corrupção", "A fenda já está fechada para novos jogadores.", CorruptPurple);
                }
                break;
            case 7: { // accepted
                int seed = r.ReadInt32(); int tier = r.ReadByte(); float left = r.ReadSingle();
                // An acceptance that is unexpected, or arrives while already in a dungeon, is
                // answered with sub 5, so the owner removes this player.
                if (corruptPendingOwner != from || inDungeon) { net.SendRelay(from, Pack(86, (w) => w.Write((byte)5))); break; }
                corruptPendingOwner = 0;
                corruptMembers.Clear(); corruptMembers.Add(from);
                // Enters with the owner's remaining time, so both clocks match.
                EnterCorruption(tier, seed, from, left);
                break; }
        }
    }
}
}
