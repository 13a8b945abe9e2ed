using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Layers equipment, runes, smith perks, boss sets and armor-class sets onto the player's
        /// current stats. It only multiplies and adds and never resets any field, so each call
        /// compounds on whatever values the player already holds. Where a step multiplies or caps a
        /// running value, the order of the steps changes the result.
        /// </summary>
        void ApplyEquipmentStats()
        {
            EquipStats(out float atk, out float dr, out float hp, out float crit, out float spd, out float cdr);
            // In JobMode the weapon level counts as 1, so the per-level factor below is exactly 1.
            // For example, atk 0.2 at weapon level 5 gives damageMult × 1.2 × 1.12 = ×1.344.
            int wl = JobMode ? 1 : Save.WeaponLevel(Save.weapon);
            // hp, like atk, dr and cdr, comes from EquipStats as a fraction, so 0.15 means +15%
            // max HP.
            player.maxHp *= 1f + hp;
            // Cada nível da arma soma 3% de dano base.
            player.damageMult *= (1f + atk) * (1f + 0.03f * (wl - 1));
            // Reduction is capped at 60% before it applies, and the result is floored at 0.3. With
            // dr 0.8 and a starting multiplier of 1, min gives 0.6, so the result is 0.4.
            player.damageTakenMult = Mathf.Max(0.3f, player.damageTakenMult * (1f - Mathf.Min(0.6f, dr)));
            player.critChance += crit;
            player.moveMult += spd;

            // Velocidade de ataque: peças equipadas, arma e runas engastadas nela.
            foreach (int u in Save.equip)
            {
                // Uids that no longer resolve to an item are skipped, so empty or stale slots add
                // nothing.
                Item piece = Save.FindItem(u);
                if (piece != null) player.atkSpeed += piece.aspd;
            }
            // w0 is the item instance behind the active weapon type; the attack-speed, perk and
            // skill passes below all reuse it.
            Item w0 = EquippedWeaponItem(Save.weapon);
            if (w0 != null)
            {
                player.atkSpeed += w0.aspd;
                foreach (int r in w0.runes)
                {
                    Item rune = Save.FindItem(r);
                    // Only runes with runeStat > 0 count here. The perk and skill passes use the
                    // same filter, so all three must change together or the stats would disagree.
                    if (rune != null && rune.runeStat > 0) player.atkSpeed += rune.aspd;
                }
            }
            // Cooldown reduction is capped at 40% and the multiplier is floored at 0.35. For
            // example, cdr 0.25 from 1.0 gives 0.75.
            player.cooldownMult = Mathf.Max(0.35f, player.cooldownMult * (1f - Mathf.Min(0.4f, cdr)));

            // Perks do ferreiro: peças, arma e runas.
            foreach (int u in Save.equip) SmithBook.ApplyPerks(Save.FindItem(u), player);
            // Unlike the loops above, the perk pass hands FindItem results and w0 straight to
            // ApplyPerks without a null check.
            SmithBook.ApplyPerks(w0, player);
            if (w0 != null)
            {
                foreach (int r in w0.runes)
                {
                    Item rune = Save.FindItem(r);
                    if (rune != null && rune.runeStat > 0) SmithBook.ApplyPerks(rune, player);
                }
            }

            // Sets de chefe.
            int dragon = Save.SetPieces("dragon");
            // Set thresholds are cumulative: four dragon pieces get both the damage and the HP
            // bonus.
            if (dragon >= 2) player.damageMult *= 1.12f;
            if (dragon >= 4) player.maxHp *= 1.2f;
            // Five colossus pieces get all three tiers: ×1.15 damage, ×1.25 HP with +8% crit, then
            // ×0.85 damage taken.
            int colossus = Save.SetPieces("colossus");
            if (colossus >= 2) player.damageMult *= 1.15f;
            if (colossus >= 4) { player.maxHp *= 1.25f; player.critChance += 0.08f; }
            if (colossus >= 5) player.damageTakenMult *= 0.85f;

            // Poder de habilidade somado de peças, arma e runas.
            float skill = 0f;
            foreach (int u in Save.equip)
            {
                Item piece = Save.FindItem(u);
                if (piece != null) skill += piece.skill;
            }
            if (w0 != null)
            {
                skill += w0.skill;
                foreach (int r in w0.runes)
                {
                    Item rune = Save.FindItem(r);
                    if (rune != null && rune.runeStat > 0) skill += rune.skill;
                }
            }

            // Classes de armadura: arcana, pesada, couro.
            int arc = Save.ArmorClassPieces(1, out int arcTier);
            // This floor is 0.3, below the 0.35 applied earlier, so the arcane set can push
            // cooldowns under that first cap.
            if (arc >= 2) player.cooldownMult = Mathf.Max(0.3f, player.cooldownMult * (1f - ArmorSets.ArcCdr(arcTier)));
            if (arc >= 4)
            {
                // The arcane four-piece adds to skill before skillPower and ultPower are derived,
                // so it must stay above those two assignments.
                skill += ArmorSets.ArcInt(arcTier);
                player.ultGainMult *= 1.1f;
            }
            // The ultimate gets half the skill bonus. For example, skill 0.4 gives skillPower 1.4
            // and ultPower 1.2. Both are assigned outright, so earlier values are overwritten.
            player.skillPower = 1f + skill;
            player.ultPower = 1f + skill * 0.5f;
            int heavy = Save.ArmorClassPieces(2, out int heavyTier);
            // Heavy pieces count from two for damage. The three-piece tier adds defense, HP and
            // knock resistance.
            if (heavy >= 2) player.damageMult *= 1f + ArmorSets.HeavyDmg(heavyTier);
            if (heavy >= 3)
            {
                player.damageTakenMult *= 1f - ArmorSets.HeavyDef(heavyTier);
                player.maxHp *= 1f + ArmorSets.HeavyHp(heavyTier);
                // Knock resistance is only raised to at least 0.25, never lowered.
                player.knockResist = Mathf.Max(player.knockResist, 0.25f);
            }
            int leather = Save.ArmorClassPieces(3, out int leatherTier);
            // Leather adds crit chance at two pieces, and attack speed plus crit damage at three.
            if (leather >= 2) player.critChance += ArmorSets.LeatherCrit(leatherTier);
            if (leather >= 3)
            {
                player.atkSpeed += ArmorSets.LeatherAspd(leatherTier);
                player.critMult += ArmorSets.LeatherCritDmg(leatherTier);
            }
        }

        // Em combate até 5 s depois do último golpe dado ou recebido.
        bool InCombat => player != null && Time.time - Mathf.Max(player.lastHurtTime, player.lastHitTime) < 5f;
        /// <summary>
        /// Seconds until InCombat turns false, clamped at 0. A last hit 3.2 s ago gives 1.8, which
        /// CombatLockMsg shows as 2 through CeilToInt.
        /// </summary>
        float CombatLeft => player == null ? 0f : Mathf.Max(0f, 5f - (Time.time - Mathf.Max(player.lastHurtTime, player.lastHitTime)));

        /// <summary>
        /// Tab cycling over the three weapon slots, blocked while busy, dead, on a boat or sitting.
        /// </summary>
        void CycleWeapon()
        {
            if (player == null || player.Busy || !player.IsAlive || onBoat || player.sitting) return;
            if (AnySupremeActive) { SupremeLockMsg(); return; }
            // The slots are normalised before they are read, so the cycle works on a consistent
            // array.
            Save.FixEquipped();
            // cur is -1 when the active weapon sits in no slot; the loop then starts from slot 0.
            int cur = Array.IndexOf(Save.equipped, Save.weapon);
            // Checks the next slots in circular order. With cur 0 the order is 1, 2, 0, and the
            // last step lands on the active weapon, which e != Save.weapon skips. The first owned
            // weapon found is switched to.
            for (int i = 1; i <= 3; i++) { int e = Save.equipped[((cur < 0 ? 0 : cur) + i) % 3]; if (e >= 0 && e != Save.weapon && Save.OwnsWeapon(e)) { SwitchToWeapon(e); return; } }
            // Reached only when no other owned weapon sits in a slot.
            Fx.Text("Só uma arma equipada. Equipe até 3 no inventário (I)", player.transform.position + Vector3.up * 2.4f, Color.white, 0.8f, 1.4f);
        }
        void SupremeLockMsg()
        {
            if (player != null) Fx.Text("Durante a Suprema você fica com a arma da Ascensão", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.86f, 0.42f), 0.8f, 1.2f);
        }

        /// <summary>
        /// Makes w the active weapon, placing it into a slot if needed, then rebuilds stats and
        /// plays the switch effects.
        /// </summary>
        void SwitchToWeapon(int w)
        {
            if (player == null) return;
            // Weapon ids are kept within 0..41, the range used to index the weapon tables here and
            // in SalvageItem.
            w = Mathf.Clamp(w, 0, 41);
            if (!Save.OwnsWeapon(w)) return;
            // In JobMode, off-hand weapons and weapons the job can't use are rejected silently.
            if (JobMode && (Jobs.IsOffhand(w) || !Jobs.CanUse(Save.job, w))) return;
            // During a Supreme only the current weapon id passes, which then just refreshes the
            // equipment.
            if (AnySupremeActive && w != player.weaponId) { SupremeLockMsg(); return; }
            if (!Save.IsWeaponEquipped(w))
            {
                // fora dos 3 slots: só troca fora de combate, no lugar da arma atual (ou num vazio)
                if (InCombat) { CombatLockMsg(); return; }
                // An unslotted weapon takes the active weapon's slot, else the first empty slot
                // (-1), else slot 0.
                int slot = Array.IndexOf(Save.equipped, Save.weapon);
                if (slot < 0) slot = Array.IndexOf(Save.equipped, -1);
                Save.equipped[slot < 0 ? 0 : slot] = w;
            }
            // Re-selecting the active weapon only refreshes the equipment: no stat rebuild, no
            // cooldown restore, no effects.
            if (w == Save.weapon && player.weaponId == w) { RefreshEquipment(); return; }
            Save.weapon = w;
            player.SwitchWeapon(w);
            // The stats are rebuilt after Save.weapon changes, because weapon level, attack speed,
            // runes and skill all read the active weapon.
            ApplyStats(false);
            player.RestoreCooldowns();
            RefreshEquipment();
            Color c = WeaponRegistry.Sample(w).FxColor;
            Vector3 p = player.transform.position;
            Fx.Burst(p + Vector3.up, c, 18, 5f, 0.1f, 0.5f, 3f, 0.6f);
            Fx.Ring(p, 0.3f, c, 18, 6f, 0.2f, 0.12f, 0.3f);
        }

        void CombatLockMsg()
        {
            if (player == null) return;
            Fx.Text("Em combate: só o Tab entre as 3 armas (" + Mathf.CeilToInt(CombatLeft) + " s)", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.6f, 0.5f), 0.85f, 1.2f);
            Sfx.Play(Snd.Click, 0.5f, 0.6f, 0f);
        }

        /// <summary>
        /// Puts weapon w into slot 0..2. If w already sat in another slot, the two slots swap. With
        /// equipped [3,7,-1], setting slot 2 to 3 gives [-1,7,3].
        /// </summary>
        void SetEquippedSlot(int slot, int w)
        {
            if (InCombat) { CombatLockMsg(); return; }
            if (!Save.OwnsWeapon(w) || slot < 0 || slot > 2) return;
            int old = Save.equipped[slot];
            int from = Array.IndexOf(Save.equipped, w);
            if (from >= 0) Save.equipped[from] = old;   // já estava em outro slot: troca de lugar
            Save.equipped[slot] = w;
            // Switches when the replaced weapon was the active one and w came from outside. The
            // else branch covers the active weapon having left the slots.
            if (old == Save.weapon && from < 0) SwitchToWeapon(w);
            else if (!Save.IsWeaponEquipped(Save.weapon)) SwitchToWeapon(w);
            Sfx.Play(Snd.Click, 0.7f, 1.2f, 0f);
            WorldSave.Save();
        }

        // XP da arma em uso; também alimenta a classe de ascensão ativa.
        void GainWeaponXp(int amount)
        {
            // Weapons gain no XP in JobMode.
            if (JobMode) return;
            int w = Save.weapon;
            int lv0 = Save.WeaponLevel(w);
            // At least 1 XP is granted even for zero or negative amounts. The same floor applies
            // to the ascension XP below.
            Save.weaponXp[w] += Mathf.Max(1, amount);
            int cls = AscensionTree.Active(Save);
            // A positive result from GainXp triggers the ascension-point toast, ring, pillar and
            // sound.
            if (cls >= 0 && AscensionTree.GainXp(Save, Mathf.Max(1, amount)) > 0 && player != null)
            {
                Toast(AscensionTree.AscClassName(cls) + "  •  nível " + AscensionTree.ShownLevel(Save, cls), "+1 ponto de ascensão da classe  (K > ASCENSÃO)", AscCol);
                Fx.Ring(player.transform.position, 0.4f, AscCol, 40, 9f, 0.2f, 0.2f, 0.6f);
                Fx.Pillar(player.transform.position, AscCol, 14f, 1.4f, 0.9f);
                Sfx.Play(Snd.Rune, 0.8f, 1.3f, 0.06f);
            }
            // Levels are compared before and after the gain. On a level-up the weaponUp fields
            // record the unscaled time, level and weapon for display.
            int lv1 = Save.WeaponLevel(w);
            if (lv1 > lv0 && player != null)
            {
                ApplyStats(false);
                Color c = WeaponRegistry.Sample(w).FxColor;
                weaponUpT = Time.unscaledTime;
                weaponUpLv = lv1;
                weaponUpW = w;
                Fx.Ring(player.transform.position, 0.4f, c, 24, 5f, 0.2f, 0.14f, 0.4f);
                Sfx.Play(Snd.Rune, 0.8f, 1.1f, 0.06f);
            }
            // The milestone fires only on the call that crosses AscMax (lv0 below it, lv1 at or
            // above it), so it never repeats.
            if (lv0 >= AscMax || lv1 < AscMax || player == null) return;
            // Chegou ao máximo da arma: marco (a ascensão continua no Ancião).
            Vector3 p = player.transform.position;
            Fx.Banner(WeaponRegistry.Names[w].ToUpperInvariant() + " - ASCENSÃO",
                "classe no nível máximo! ascenda com o Ancião na Torre Celestial (Himmelstor)", AscCol, 4f);
            Fx.Pillar(p, AscCol, 26f, 2.4f, 1.6f);
            Fx.Ring(p, 0.4f, AscCol, 64, 14f, 0.25f, 0.3f, 1f);
            Sfx.Play(Snd.Victory, 0.9f, 1f, 0f); Sfx.Play(Snd.UltCharge, 0.7f, 1.2f, 0f);
            AddChat("Ascensão", WeaponRegistry.Names[w] + " chegou ao nível " + AscMax + "! O Ancião Elarion (Torre Celestial) pode ascender a arma e abrir as passivas de Ascensão.", AscCol);
        }

        // Derruba a recompensa de um monstro.
        void DropLoot(Fighter victim, Vector3 pos, bool dungeon)
        {
            // Reads definition, level and boss flag from the fighter and delegates to the overload
            // below.
            DropLoot(victim.monsterDef, victim.level, victim.isBoss, pos, dungeon);
        }
        /// <summary>
        /// Rolls every drop category for a kill: equipment, elite bonus, rune, common material,
        /// dragon or colossus loot, giant bonus, boss set piece and boss materials.
        /// </summary>
        void DropLoot(MonsterDef d, int L, bool isBoss, Vector3 pos, bool dungeon)
        {
            // A kill counts as a boss if either the definition or the instance says so.
            bool boss = d.boss || isBoss;
            bool elite = d.elite;
            float lk = player != null ? player.LuckOut : 0f;
            // equipamento: chefes/elites recheados; comuns às vezes
            int n = boss ? 2 : (elite && !d.dungeonElite) ? 2 : (rng.NextDouble() < (d.dungeonElite ? 0.45 : dungeon ? 0.28 : 0.18) * (1 + lk) ? 1 : 0);
            // Dungeon elites lose the elite flag after the count is set. Rarity rolls and the
            // guaranteed drop then treat them as common, and they use the 12% branch instead.
            if (d.dungeonElite && !boss) elite = false;
            // Luck can add one more piece: luck 0.4 gives a 20% chance.
            if (lk > 0 && rng.NextDouble() < lk * 0.5f) n++;   // sorte
            for (int i = 0; i < n; i++)
            {
                Rarity r = ItemGen.RollRarity(rng, L, boss, dungeon, elite);
                // 35% of pieces are forced to be weapons; null lets ItemGen pick the type.
                ItemType? only = rng.NextDouble() < 0.35 ? (ItemType?)ItemType.Weapon : null;
                DropItem(ItemGen.Equipment(rng, L, r, only), pos);
            }
            // elite: além do pacote normal, uma rara/épica garantida
            if (elite) DropItem(ItemGen.Equipment(rng, L,
                rng.NextDouble() < 0.35 ? Rarity.Epic : Rarity.Rare), pos);
            else if (d.dungeonElite && rng.NextDouble() < 0.12)
                // elite de catacumba: 12% de uma rara/épica
                DropItem(ItemGen.Equipment(rng, L, rng.NextDouble() < 0.2 ? Rarity.Epic : Rarity.Rare), pos);
            // runa: garantida no chefe
            if (boss || rng.NextDouble() < (elite ? 0.5 : 0.1))
            {
                // Rune rarity never gets the elite bonus, since false is passed for elite.
                Rarity r = ItemGen.RollRarity(rng, L, boss, dungeon, false);
                // The monster's drop index is clamped into the material table and mapped to an
                // element. 40% of runes, or any with no element, become element-less.
                Element el = Materials.Elem[Mathf.Clamp(d.drop, 0, Materials.Count - 1)];
                if (el == Element.None || rng.NextDouble() < 0.4) el = Element.None;   // mistura comum às vezes
                DropItem(ItemGen.Rune(rng, L, r, el), pos);
            }
            // material: 5% nos comuns, 1–3 do tier do nível
            if (!boss && rng.NextDouble() < 0.05)
            {
                // The material tier is 1 + L/7, clamped to 1..5. L 15 gives 3, and L 40 would give
                // 6 but is clamped to 5.
                int t = Mathf.Clamp(1 + L / 7, 1, 5);
                var cand = new List<int>();
                for (int m = 0; m < Materials.Count; m++)
                    if (Materials.Tier[m] == t && m != PFine && !Materials.IsWood(m)) cand.Add(m);
                // Materials go straight into Save.mats instead of dropping on the ground. If no
                // material of that tier qualifies, nothing is given.
                if (cand.Count > 0) { int m = cand[rng.Next(cand.Count)]; int q = 1 + rng.Next(3); Save.mats[m] += q; GainPop(m, q); }
            }
            if (d.set == "dragon")
            {
                // Dragon sets always drop one piece, have a 35% chance of a second, and give 3 to
                // 6 of material 7, since rng.Next(4) is 0..3.
                DropItem(ItemGen.DragonPiece(rng, L), pos);
                if (rng.NextDouble() < 0.35) DropItem(ItemGen.DragonPiece(rng, L), pos);
                int q = 3 + rng.Next(4); Save.mats[7] += q; GainPop(7, q);   // escamas do chefe
            }
            if (d.colossus >= 0) DropColossusLoot(d, L, pos);   // colossos têm loot próprio
            if (d.giant)            // gigantes: 1 épica/lendária
                DropItem(ItemGen.Equipment(rng, L, rng.NextDouble() < 0.3 ? Rarity.Legendary : Rarity.Epic), pos);
            // Dragon and colossus bosses are excluded here because they drop their own set loot
            // above.
            if (boss && d.colossus < 0 && d.set != "dragon")   // peça do SET do boss (8%, 20% nos gigantes)
            {
                if (rng.NextDouble() < (d.giant ? 0.2 : 0.08)) DropItem(ItemGen.BossSetPiece(rng, L), pos);
            }
            if (boss)
            {
                // Bosses give 2 to 4 of one material: PEmber from level 22, index 16 below that.
                int m = L >= 22 ? PEmber : 16;
                int q = 2 + rng.Next(3); Save.mats[m] += q; GainPop(m, q);
            }
        }

        // GM / debug: entrega mesmo com a mochila cheia.
        void GmGive(Item it, Vector3 pos) { GiveItem(it, pos, true); }

        /// <summary>
        /// Adds a looted item to the bag, auto-equips it into an empty armor slot, and announces
        /// it. force skips the bag-size check.
        /// </summary>
        void GiveItem(Item it, Vector3 pos, bool force = false)
        {
            // With a full bag, the item never enters the bag; it is converted to rune dust.
            if (!force && Save.BagCount >= Save.bagSize)
            {   // mochila cheia: o item vira pó de runa automaticamente
                int dust = SalvageDustFor(it); Save.mats[PFine] += dust;
                Fx.Text("Mochila cheia: +" + dust + " Pó de Runa", pos + UnityEngine.Vector3.up * 2.6f, Materials.Colors[PFine], 0.55f, 1.5f);
                // The floating text shows on every conversion, but the toast is throttled to once
                // per 8 s of unscaled time.
                if (UnityEngine.Time.unscaledTime - bagFullToastT > 8f)
                {
                    bagFullToastT = UnityEngine.Time.unscaledTime;
                    Toast("Mochila cheia", it.name + " virou " + dust + " Pó de Runa  •  libere espaço (I)", new Color(1f, 0.6f, 0.45f));
                }
                return;
            }
            Save.AddItem(it);
            // Runs before the armor check; for weapons it handles first-of-type unlocks.
            UnlockIfNew(it);
            if (it.type != ItemType.Weapon && it.type != ItemType.Rune)
            {
                // ItemType minus 1 maps to the armor slot. A piece is auto-equipped only when its
                // slot resolves to no item, so it never replaces an equipped piece.
                int slot = (int)it.type - 1;
                if (slot >= 0 && slot < Save.equip.Length && Save.FindItem(Save.equip[slot]) == null)
                {
                    Save.equip[slot] = it.uid; ApplyStats(false); RefreshEquipment();
                    Fx.Text("Equipado: " + it.name, pos + UnityEngine.Vector3.up * 2.9f, Color.white, 0.5f, 1.4f);
                }
            }
            // O clarão fica só local.
            Color c = RarityInfo.Colors[(int)it.rarity];
            // Only the burst runs inside the local NetSync scope; the text, sound, banner and chat
            // below are outside it.
            using (NetSync.Scope _n = NetSync.Local())
                Fx.Burst(pos + UnityEngine.Vector3.up * 0.6f, c, 4 + (int)it.rarity * 2, 2f, 0.05f, 0.45f, -1f, 0.6f);
            Fx.Text(it.name, pos + UnityEngine.Vector3.up * 2.4f, c, it.rarity >= Rarity.Rare ? 0.62f : 0.52f, 1.6f);
            Sfx.Play(Snd.Loot, it.rarity >= Rarity.Rare ? 0.9f : 0.6f, 1f + (int)it.rarity * 0.08f, 0f);
            // Divine or better keeps the banner up for 3.6 s instead of 2.6 s.
            if (it.rarity >= Rarity.Epic)   // anúncio para toda a tela em épico ou melhor
                Fx.Banner(((RarityInfo.Name(it.rarity)).ToString()).ToUpperInvariant() + "!", it.name, c, it.rarity >= Rarity.Divine ? 3.6f : 2.6f);
            AddChat("", "Você obteve: " + it.name + " (" + RarityInfo.Name(it.rarity) + ")", c);
        }

        /// <summary>
        /// Registers the first weapon owned of each type and fills an empty slot with it.
        /// </summary>
        void UnlockIfNew(Item it)
        {
            // Non-weapons and weapon types already owned return at once.
            if (it.type != ItemType.Weapon || Save.OwnsWeapon(it.weaponType)) return;
            if (JobMode && (Jobs.IsOffhand(it.weaponType) || !Jobs.CanUse(Save.job, it.weaponType)))
            {
                // no Rito só o escudo (mão esquerda) entra fora das armas do ofício
                if (!Jobs.IsOffhand(it.weaponType) || !Jobs.CanShield(Save.job)) return;
                // A qualifying shield becomes the chosen instance of its type but never takes one
                // of the three weapon slots.
                Save.weaponEquip[it.weaponType] = it.uid;
                JobRebuildHands();
                Fx.Banner("NOVO ESCUDO", "equipado na mão esquerda  •  aparece com arma de uma mão", RarityInfo.Color(it.rarity), 3f);
                Sfx.Play(Snd.Victory, 0.7f, 1.1f, 0f);
                return;
            }
            // weaponEquip maps a weapon type to the uid of its chosen item instance.
            Save.weaponEquip[it.weaponType] = it.uid;
            // A new weapon only fills an empty slot. With all three full, the banner asks the
            // player to equip it from the inventory.
            int free = Array.IndexOf(Save.equipped, -1);   // arma nova só ocupa slot vazio
            if (free >= 0) Save.equipped[free] = it.weaponType;
            Color cA = WeaponRegistry.Sample(it.weaponType).FxColor;
            Fx.Banner("NOVA ARMA: " + ((WeaponRegistry.Names[it.weaponType])).ToUpperInvariant(), free >= 0 ? "equipada  •  Tab alterna entre as 3 armas" : "equipe no inventário (I) para usar no Tab", cA, 3f);
            Sfx.Play(Snd.Victory, 0.7f, 1.1f, 0f);
        }

        /// <summary>
        /// Equips an item by type: weapons pick the instance and may switch, runes are marked for
        /// socketing, and armor takes its slot.
        /// </summary>
        void EquipItem(Item it)
        {
            if (it == null) return;
            switch (it.type)
            {
                case ItemType.Weapon:
                    // In combat, only re-choosing the instance already chosen for that weapon type
                    // passes.
                    if (InCombat && Save.weaponEquip[it.weaponType] != it.uid) { CombatLockMsg(); return; }
                    Save.weaponEquip[it.weaponType] = it.uid;
                    // weaponEquip is written before SwitchToWeapon runs its own checks, so the
                    // chosen instance stays recorded even when the switch returns early.
                    if (it.weaponType == Save.weapon) { ApplyStats(false); RefreshEquipment(); }
                    else SwitchToWeapon(it.weaponType);
                    break;
                case ItemType.Rune:
                    // A rune only becomes the socket target. Returning here skips the click sound
                    // and the save.
                    socketTarget = it.uid; return;
                default:
                    // Armor replaces whatever occupies its slot, with no empty-slot check.
                    Save.equip[(int)it.type - 1] = it.uid;
                    ApplyStats(false);
                    RefreshEquipment();
                    break;
            }
            Sfx.Play(Snd.Click, 0.7f, 1.2f, 0f);
            WorldSave.Save();
        }

        void UnequipItem(Item it)
        {
            if (it == null || it.type == ItemType.Weapon || it.type == ItemType.Rune) return;
            int slot = (int)it.type - 1;
            // The slot is cleared only if it holds this item; stats are still rebuilt and saved
            // either way.
            if (Save.equip[slot] == it.uid)
            {
                Save.equip[slot] = 0;
            }
            ApplyStats(false);
            RefreshEquipment();
            WorldSave.Save();
        }

        // Engasta a runa na arma (até o número de engastes dela).
        void SocketRune(Item weapon, Item rune)
        {
            if (weapon == null || rune == null || weapon.type != ItemType.Weapon || rune.type != ItemType.Rune) return;
            // Each refusal shows a toast; the socket count and capacity checks also beep.
            if (weapon.sockets <= 0) { Toast("Sem engaste", weapon.name + " não tem engaste de runa (raras ou melhores têm)", new Color(1f, 0.6f, 0.5f)); Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f); return; }
            if (weapon.runes.Count >= weapon.sockets) { Toast("Engastes cheios", "tire uma runa de " + weapon.name + " para pôr outra", new Color(1f, 0.6f, 0.5f)); Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f); return; }
            // A rune for which Save.IsEquipped is true is refused, so one rune can't occupy two
            // weapons.
            if (Save.IsEquipped(rune)) { Toast("Runa já engastada", "tire ela da outra arma primeiro", new Color(1f, 0.6f, 0.5f)); return; }
            weapon.runes.Add(rune.uid);
            Sfx.Play(Snd.Rune, 0.8f, 1f, 0.06f);
            Color c = RuneTint(rune);
            Toast("Runa engastada", rune.name + "  →  " + weapon.name, c);
            // Records the weapon, the new rune's index, the time and the colour so the socket
            // animation can play.
            socketFxUid = weapon.uid; socketFxIdx = weapon.runes.Count - 1; socketFxT = UnityEngine.Time.unscaledTime; socketFxC = c;
            invSel = weapon.uid;   // segue a arma engastada
            Sfx.Play(Snd.Blink, 0.35f, 1.5f, 0f);
            if (player != null) Fx.Burst(player.transform.position + UnityEngine.Vector3.up * 1.2f, c, 20, 5f, 0.1f, 0.7f, -2f, 0.6f);
            ApplyStats(false);
            RefreshEquipment();
            WorldSave.Save();
        }
        void UnsocketRune(Item weapon, int idx)
        {
            // The rune stays in the bag as a separate item and only leaves the socket list. Stats
            // are rebuilt afterwards.
            if (weapon == null || idx < 0 || idx >= weapon.runes.Count) return;
            // Removal is by index, so later runes shift down one place.
            weapon.runes.RemoveAt(idx);
            Sfx.Play(Snd.Click, 0.7f, 0.8f, 0f);
            ApplyStats(false);
            RefreshEquipment();
            WorldSave.Save();
        }

        // Pode minerar: peça fora de uso; arma só se sobrar outra na mochila.
        bool CanSalvage(Item it)
        {
            // Any piece may be salvaged if unequipped. A weapon may be salvaged, even the active
            // one, as long as the count, which includes the weapon itself, is at least 2.
            if (it == null) return false;
            if (it.type != ItemType.Weapon) return !Save.IsEquipped(it);
            int weapons = 0;
            foreach (Item x in Save.items) if (x.type == ItemType.Weapon) weapons++;
            return weapons > 1;
        }

        // Ao minerar uma arma, as runas engastadas voltam avulsas para a mochila.
        int ReleaseRunes(Item it, bool tell)
        {
            // Returns how many socketed runes still resolve to bag items. Weapons without runes
            // return 0.
            if (it == null || it.type != ItemType.Weapon || it.runes == null || it.runes.Count == 0) return 0;
            int back = 0;
            // Only uids that still resolve are counted, but the whole socket list is cleared.
            foreach (int u in it.runes) if (Save.FindItem(u) != null) back++;
            it.runes.Clear();
            if (tell && back > 0)
                Toast(back == 1 ? "Runa de volta" : "Runas de volta", back + (back == 1 ? " runa engastada voltou" : " runas engastadas voltaram") + " para a mochila", new Color(0.7f, 0.85f, 1f));
            return back;
        }
        void SalvageItem(Item it)
        {
            // SyncWardrobe runs before the eligibility check.
            SyncWardrobe();
            if (!CanSalvage(it)) return;
            // In combat, the chosen instance of a weapon type can't be salvaged.
            if (it.type == ItemType.Weapon && InCombat && Save.weaponEquip[it.weaponType] == it.uid) { CombatLockMsg(); return; }
            // Runes are freed before the weapon leaves the bag, so they stay behind as separate
            // items.
            ReleaseRunes(it, true);
            int dust = SalvageDustFor(it);
            int gold = ItemGen.SalvageGold(it);
            int mOre = ItemGen.SalvageOre(it, out int mAmt);
            Save.mats[PFine] += dust;
            if (mOre >= 0 && mAmt > 0) Save.mats[mOre] += mAmt;
            Save.gold += gold;
            // The item is removed before the replacement search, so it can't choose itself.
            Save.items.Remove(it);
            if (it.type == ItemType.Weapon && Save.weaponEquip[it.weaponType] == it.uid)
            {
                // próxima arma do mesmo tipo na mochila
                Item next = null;
                foreach (var x in Save.items)
                    if (x.type == ItemType.Weapon && x.weaponType == it.weaponType && (next == null || x.Score > next.Score)) next = x;
                Save.weaponEquip[it.weaponType] = next != null ? next.uid : 0;
                Save.FixEquipped();
                if (Save.weapon == it.weaponType)
                {
                    if (next != null) { ApplyStats(false); RefreshEquipment(); }
                    else
                    {
                        // With no instance left for the active type, switch to the first owned
                        // weapon in a slot, else to any owned id 0..41.
                        int sw = -1;
                        for (int i = 0; i < Save.equipped.Length; i++) { int e = Save.equipped[i]; if (e >= 0 && Save.OwnsWeapon(e)) { sw = e; break; } }
                        if (sw < 0) for (int i = 0; i < 42; i++) if (Save.OwnsWeapon(i)) { sw = i; break; }
                        if (sw >= 0) SwitchToWeapon(sw);
                    }
                }
            }
            // Clears the inventory selection and the salvage confirmation after every salvage.
            invSel = -1; salvageConfirm = 0;
            Sfx.Play(Snd.Anvil, 0.5f, 1.3f, 0.06f);
            if (player != null)
            {
                Fx.Text("+" + dust + " Pó de Runa  +" + gold + " Ygras", player.transform.position + Vector3.up * 2.6f, Materials.Colors[PFine], 0.9f, 1.4f);
                if (mOre >= 0 && mAmt > 0) Fx.Text("+" + mAmt + " " + Materials.Names[mOre], player.transform.position + Vector3.up * 3.2f, Materials.Colors[mOre], 0.8f, 1.5f);
            }
            WorldSave.Save();
        }

        // Botão de reciclagem acima da mochila e o balão de filtros abaixo dele.
        static Rect RecycleButtonRect(Rect view)
        {
            // A 180×40 button, 10 px in from the view's right edge and 52 px above its top.
            return new Rect(view.xMax - 190f, view.y - 52f, 180f, 40f);
        }
        static Rect RecyclePopRect(Rect view)
        {
            Rect b = RecycleButtonRect(view);
            // A 440×268 popup whose right edge lines up with the button's, 6 px below it.
            return new Rect(b.xMax - 440f, b.yMax + 6f, 440f, 268f);
        }

        // Peça em uso no mesmo slot (ou a arma do mesmo tipo) para comparar.
        Item MineFor(Item it)
        {
            // A weapon is compared with the chosen instance of its own type; the type is clamped
            // into the table.
            if (it.type == ItemType.Weapon)
                return Save.FindItem(Save.weaponEquip[Mathf.Clamp(it.weaponType, 0, Save.weaponEquip.Length - 1)]);
            // Runes have no counterpart.
            if (it.type == ItemType.Rune) return null;
            int slot = (int)it.type - 1;
            if (slot < 0 || slot >= Save.equip.Length) return null;
            return Save.FindItem(Save.equip[slot]);
        }

        // Nunca recicla em massa o que está equipado.
        bool BulkSafe(Item it)
        {
            if (it == null || Save.IsEquipped(it)) return false;
            // Weapons are also protected while they are the chosen instance of their type.
            if (it.type == ItemType.Weapon && Save.weaponEquip[Mathf.Clamp(it.weaponType, 0, Save.weaponEquip.Length - 1)] == it.uid) return false;
            return true;
        }

        // Itens que a reciclagem pegaria com os filtros de tipo/raridade; `weaker` = só os piores que o equipado.
        List<Item> RecycleList(List<Item> bag, bool weaker)
        {
            var list = new List<Item>();
            foreach (Item it in bag)
            {
                // Divine or better is never picked for bulk recycling.
                if (!BulkSafe(it) || it.rarity >= Rarity.Divine) continue;
                // A filter value of -1 means every type or grade passes.
                if (recycleType >= 0 && (int)it.type != recycleType) continue;
                if (recycleGrade >= 0 && (int)it.rarity != recycleGrade) continue;
                if (weaker)
                {
                    Item mine = MineFor(it);
                    // With weaker, an item is skipped when nothing is equipped to compare against,
                    // when it is the equipped item, or when its Score is not lower.
                    if (mine == null || mine == it || it.Score >= mine.Score) continue;
                }
                list.Add(it);
            }
            return list;
        }

        // Fileira de chips de filtro; o primeiro chip é "todos" (sel = -1). Devolve o chip clicado ou -1.
        int RecycleChips(Rect row, string[] names, int sel, Func<int, Color> colOf)
        {
            int n = names.Length;
            int hit = -1;
            float gap = 5f;
            // Chips share the row evenly after the gaps. A 400 px row with 5 chips gives (400 −
            // 20) / 5 = 76 px each.
            float w = (row.width - gap * (n - 1)) / n;
            Event e = Event.current;
            for (int i = 0; i < n; i++)
            {
                Rect r = new Rect(row.x + i * (w + gap), row.y, w, row.height);
                // Chip i stands for filter value i − 1, so chip 0 is "all" (-1).
                bool on = sel == i - 1;
                bool hover = r.Contains(e.mousePosition);
                Color c = colOf(i);
                Gui.RoundRect(r, on ? new Color(c.r * 0.4f, c.g * 0.4f, c.b * 0.4f, 0.95f) : new Color(1f, 1f, 1f, hover ? 0.1f : 0.04f), row.height / 2f);
                Gui.RoundFrame(r, new Color(c.r, c.g, c.b, on ? 0.95f : 0.3f), on ? 1.5f : 1f, row.height / 2f);
                Gui.TextFit(r, names[i], 13, on ? Color.white : new Color(c.r, c.g, c.b, 0.85f), TextAnchor.MiddleCenter, 1);
                // Clicks are read from recycleClick and its stored position, not from the current
                // event. If several chips match, the last one wins.
                if (recycleClick && r.Contains(recycleClickPos)) hit = i;
            }
            return hit;
        }
    }
}
