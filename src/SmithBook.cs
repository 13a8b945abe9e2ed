using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Forge (Smithbook) data and the crafted-item builder: 8 gear tiers,
    /// 18 weapon trees + 4 armor trees, a variant on tiers 2/4/6, forge perks and
    /// the voxel adornment engraved on items.</summary>
    public static class SmithBook
    {
        public const int Tiers = 8, MaxLevel = 50;
        public const int WeaponTrees = 18, TreeCount = 22;

        public static readonly string[] Metal = { "Cobre", "Ferro", "Prata", "Lunarita", "Adamantita", "Estrelita", "Dracônico", "Celestial" };
        public static readonly int[] Req = { 1, 4, 8, 13, 18, 24, 32, 42 };
        public static readonly int[] ItemLv = { 3, 8, 14, 20, 26, 32, 40, 48 };
        public static readonly Rarity[] Rar = { Rarity.Common, Rarity.Common, Rarity.Rare, Rarity.Rare, Rarity.Epic, Rarity.Epic, Rarity.Legendary, Rarity.Celestial };
        public static readonly int[] Ore = { 12, 13, 14, 15, 16, 17, 17, 18 };      // main ore of each tier
        public static readonly int[] OreQty = { 4, 6, 6, 6, 7, 7, 6, 5 };
        public static readonly int[] Extra = { 1, 1, 2, 5, 8, 9, 7, 19 };            // secondary material
        public static readonly int[] ExtraQty = { 2, 3, 3, 3, 3, 3, 3, 3 };
        static readonly int[] WoodTier = { 22, 22, 23, 23, 24, 25, 27, 25 };
        public static readonly int[] Gold = { 20, 50, 100, 180, 300, 480, 750, 1200 }; // gold fee per tier
        public static readonly string[] TreeNames = { "Cabeça", "Peitoral", "Pernas", "Costas" };

        public static bool HasVariant(int tier) => tier == 2 || tier == 4 || tier == 6;
        public static bool IsWeapon(int tree) => tree < WeaponTrees;
        /// <summary>
        /// Armor trees 18 to 21 map to item types 1 to 4 in order, so the armor ItemType values
        /// must follow that order.
        /// </summary>
        public static ItemType TypeOf(int tree) => IsWeapon(tree) ? ItemType.Weapon : (ItemType)(tree - WeaponTrees + 1);
        public static string VariantName(int tree) => IsWeapon(tree) ? "Afiada" : (tree == 21 ? "Mística" : "Reforçada");
        public static string VariantDesc(int tree) => IsWeapon(tree)
            ? "mais crítico e velocidade de ataque, um pouco menos de dano"
            : (tree == 21 ? "mais recarga, um pouco menos de crítico" : "mais defesa, um pouco menos de vida");
        public static int XpFor(int tier) => 25 + 20 * tier;
        public static int XpNeed(int lvl) => 60 + 40 * lvl;
        public static int OreCost(int tier, bool variant) => OreQty[tier] + (variant ? 2 : 0);

        // Heavy weapon trees spend more wood than the others.
        static bool WoodHeavy(int tree) => tree == 3 || tree == 5 || tree == 9 || tree == 14 || tree == 15;

        /// <summary>Wood material a weapon tree uses at a tier, or -1 when it uses none
        /// (armor and the two staff trees).</summary>
        public static int WoodMat(int tree, int tier)
        {
            // Trees 6 and 17 are the staves, and only weapons use wood; the tier is clamped
            // because WoodTier holds 8 entries.
            if (!IsWeapon(tree) || tree == 6 || tree == 17) return -1;       // staves: no wood
            tier = Mathf.Clamp(tier, 0, 7);
            if ((tree == 3 || tree == 9) && (tier == 2 || tier == 3)) return 26; // pole shafts
            return WoodTier[tier];
        }
        /// <summary>Wood amount before any saving; 0 when the tree uses no wood.</summary>
        public static int WoodBase(int tree, int tier, bool variant)
        {
            if (WoodMat(tree, tier) < 0) return 0;
            return WoodHeavy(tree) ? 4 + tier / 2 + (variant ? 1 : 0) : 1 + tier / 3;
        }
        /// <summary>Wood after the saving fraction, rounded up and never below 1
        /// when the tree uses wood.</summary>
        public static int WoodCost(int tree, int tier, bool variant, float save)
        {
            int b = WoodBase(tree, tier, variant);
            // The 1e-4 subtraction stops float error from rounding an exact result up by one.
            // Example: base 5 with save 0.4 gives 3, not 4.
            return b <= 0 ? 0 : Mathf.Max(1, Mathf.CeilToInt(b * (1f - Mathf.Clamp01(save)) - 1e-4f));
        }
        /// <summary>Gold fee of a craft; variants cost 20% more.</summary>
        public static int GoldCost(int tier, bool variant) => Mathf.RoundToInt(Gold[tier] * (variant ? 1.2f : 1f));

        /// <summary>Builds the crafted item for a tree + tier + variant. Stats rise
        /// with the forge level, and with an rng the item may roll a masterwork
        /// (one rarity tier up) and forge perks.
        /// <param name="smithLv">forge level; values below 1 count as 1.</param></summary>
        public static Item Make(int tree, int tier, bool variant, int smithLv, string maker, System.Random rng)
        {
            // This generator is seeded only by tree, tier and variant, so base stats are the same
            // for every craft of one recipe; the random parts come only from the rng argument.
            // Example: tree 0, tier 2, variant gives 7919 + 262 + 17 = 8198.
            var r = new System.Random(7919 * (tree + 1) + 131 * tier + (variant ? 17 : 0));
            var type = TypeOf(tree);
            var it = ItemGen.Equipment(r, ItemLv[tier], Rar[tier], type, false, true);
            if (type == ItemType.Weapon)
            {
                it.weaponType = tree; it.sockets = RarityInfo.Sockets[(int)it.rarity];
                if (it.aspd <= 0f) it.aspd = (0.025f + 0.0012f * it.level) * RarityInfo.StatMult[(int)it.rarity];
            }
            // The forge level is clamped to 1 to 50, so the multiplier runs from 1.206 to 1.5.
            float mul = 1.2f + 0.006f * Mathf.Clamp(smithLv, 1, MaxLevel);
            it.atk *= mul; it.def *= mul; it.hp *= mul; it.crit *= mul; it.speed *= mul; it.cdr *= mul; it.aspd *= mul; it.skill *= mul;
            if (variant)
            {
                // The variant crit keeps a floor that grows with tier before the 1.25 boost, so
                // weapons rolled with near-zero crit still gain some.
                if (type == ItemType.Weapon) { it.atk *= 0.9f; it.crit = Mathf.Max(it.crit, 0.03f + 0.008f * tier) * 1.25f; it.aspd *= 1.5f; }
                else if (type == ItemType.Back) { it.cdr *= 1.45f; it.crit *= 0.85f; }
                else { it.def *= 1.35f; it.hp *= 0.85f; }
            }
            // forge level 10: one more engraving slot on weapons
            if (smithLv >= 10 && type == ItemType.Weapon) it.sockets = Mathf.Min(3, it.sockets + 1);
            // forge level bonuses at 15/25/35
            if (smithLv >= 15) it.cdr += 0.02f;
            if (smithLv >= 25) it.crit += 0.02f;
            if (smithLv >= 35) it.hp += 0.04f;
            string baseName = type == ItemType.Weapon ? ItemGen.WeaponBase[tree] : EquipVisuals.VisualName(type, it.visual);
            it.name = baseName + " " + (tier == 6 ? "Dracônica" : tier == 7 ? "Celestial" : "de " + Metal[tier])
                      + (variant ? " " + VariantName(tree) : "");
            // obra-prima: chance de subir um degrau de raridade, cresce com o nível da forja
            if (rng != null && it.rarity < Rarity.Celestial && rng.NextDouble() < 0.05 + 0.004 * smithLv)
            {
                // The stat gain is the ratio of the next rarity multiplier to the current one, so
                // the item matches the stat scale of the higher rarity.
                float gain = RarityInfo.StatMult[(int)it.rarity + 1] / RarityInfo.StatMult[(int)it.rarity];
                it.rarity = it.rarity + 1;
                it.atk *= gain; it.def *= gain; it.hp *= gain; it.crit *= gain;
                it.speed *= gain; it.cdr *= gain; it.aspd *= gain; it.skill *= gain;
                if (type == ItemType.Weapon)
                    it.sockets = Mathf.Min(3, Mathf.Max(it.sockets, RarityInfo.Sockets[(int)it.rarity]));
                it.name = "★ " + it.name;
            }
            it.crafted = true;
            // The forge level stored on the item is at least 1, matching the clamp used for the
            // stat multiplier.
            it.smith = Mathf.Max(1, smithLv);
            it.maker = maker;
            if (rng != null) RollPerks(it, tier, smithLv, rng);
            return it;
        }

        // ---------- passivas de forja: 3 slots, rolados por chance ------
        public static readonly string[] PerkNames =
            { "Vampírico", "Executor", "Relampejante", "Ágil", "Furioso", "Inabalável", "Regenerador", "Devastador", "Veloz", "Sábio", "Abençoado" };
        static readonly float[] PerkBase = { .02f, .10f, .05f, .10f, .10f, .20f, .004f, .15f, .04f, .03f, .06f };
        public static string PerkText(int k, float v) =>
            PerkNames[Mathf.Clamp(k, 0, PerkNames.Length - 1)] + ": "
            + (k == 0 || k == 2 || k == 6 ? "" : k == 1 || k == 4 || k == 5 || k == 7 || k == 8 || k == 10 ? "+" : "-")
            + (v * 100f).ToString(k == 6 ? "0.0" : "0") + (
                k == 0 ? "% de roubo de vida" : k == 1 ? "% de dano em alvos com pouca vida" :
                k == 2 ? "% de chance de raio encadeado" : k == 3 ? "% de recarga da esquiva" :
                k == 4 ? "% de carga da ultimate" : k == 5 ? "% de firmeza contra empurrões" :
                k == 6 ? "% de vida por segundo fora de combate" : k == 7 ? "% de dano crítico" :
                k == 8 ? "% de velocidade" : k == 10 ? "% de Poder de Cura" : "% de recarga das habilidades");
        /// <summary>slot 0: 12% + 1,4% por nível (teto 85%). slot 1: a partir do nv 10 (teto 45%).
        /// slot 2: a partir do nv 25 (teto 25%).</summary>
        public static float PerkChance(int slot, int smithLv) => slot switch
        {
            0 => Mathf.Min(.85f, .12f + .014f * smithLv),
            1 => smithLv >= 10 ? Mathf.Min(.45f, (smithLv - 8) * .011f) : 0f,
            _ => smithLv >= 25 ? Mathf.Min(.25f, (smithLv - TreeCount) * .009f) : 0f,
        };
        public static void RollPerks(Item it, int tier, int smithLv, System.Random rng)
        {
            it.perks = new List<int>(); it.perkVal = new List<float>();
            for (int slot = 0; slot < 3; slot++)
            {
                // Each slot rolls on its own, so a later slot can fill even when an earlier one
                // misses.
                if (rng.NextDouble() >= PerkChance(slot, smithLv)) continue;
                int k = -1;
                // Up to 20 draws are made to find a perk not already on the item; if every draw
                // repeats, the remaining slots are dropped.
                for (int t = 0; t < 20; t++) { int c = rng.Next(PerkNames.Length); if (!it.perks.Contains(c)) { k = c; break; } }
                if (k < 0) break;
                // The value scales with tier (0.6× at tier 0, 1.3× at tier 7), a random ±15%, and
                // 0.4% per forge level.
                float v = PerkBase[k] * (0.6f + 0.1f * tier) * (0.85f + (float)rng.NextDouble() * 0.3f) * (1 + .004f * smithLv);
                it.perks.Add(k); it.perkVal.Add(v);
            }
        }
        public static void ApplyPerks(Item it, Fighter f)
        {
            if (it == null || it.perks == null || f == null) return;
            for (int i = 0; i < it.perks.Count; i++)
            {
                // A perk with no stored value applies 0 instead of throwing.
                float v = it.perkVal != null && i < it.perkVal.Count ? it.perkVal[i] : 0f;
                switch (it.perks[i])
                {
                    case 0: f.lifesteal += v; break;                                    // Vampírico
                    case 1: f.executeBonus += v; break;                                  // Executor
                    case 2: f.chainChance += v; break;                                   // Relampejante
                    // Ágil and the default case (which is Sábio, perk 9) stack multiplicatively
                    // and have floors of 0.4 and 0.35, so stacked perks cannot drop the cooldown
                    // to zero.
                    case 3: f.dodgeCdMult = Mathf.Max(.4f, f.dodgeCdMult * (1 - v)); break; // Ágil
                    case 4: f.ultGainMult += v; break;                                   // Furioso
                    case 5: f.knockResist += v; break;                                   // Inabalável
                    case 6: f.regenPerSec += v; break;                                   // Regenerador
                    case 7: f.critMult += v; break;                                      // Devastador
                    case 8: f.moveMult += v; break;                                      // Veloz
                    case 10: f.healPower += v; break;                                    // Abençoado
                    default: f.cooldownMult = Mathf.Max(.35f, f.cooldownMult * (1 - v)); break; // Sábio
                }
            }
        }

        // ---------- Voxel adorn (cubes engraved on an item, by forge level) ------------
        // Each forge level tier allows more cubes and a longer reach on the grid.
        public static readonly int[] AdornTierLv   = { 1, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50 };
        public static readonly int[] AdornTierVox  = { 6, 10, 16, 22, 30, 38, 46, 56, 66, 78, 90 };
        public static readonly int[] AdornTierReach = { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
        public const float AdornGrid = 0.03f;       // grid pitch of the cube positions
        public const float AdornSize = 0.06f;
        public const int AdornPerRarity = 2;
        public const float AdornAtkCap = 0.15f, AdornCritCap = 0.05f;
        public const float AdornCapDmg = AdornAtkCap, AdornCapCrit = AdornCritCap;
        /// <summary>Highest adorn tier whose level the forge level reaches.</summary>
        public static int AdornTier(int smithLv)
        {
            int t = 0;
            // AdornTierLv must stay ascending; this returns the last level reached, and tier 0
            // even when the level is below 1.
            for (int i = 0; i < AdornTierLv.Length; i++) if (smithLv >= AdornTierLv[i]) t = i;
            return t;
        }
        /// <summary>Item's cube budget: forge level tier plus 2 per rarity step.</summary>
        public static int AdornLimit(Item it, int smithLv) => AdornTierVox[AdornTier(smithLv)] + 2 * (it == null ? 0 : (int)it.rarity);
        public static int AdornReach(int smithLv) => AdornTierReach[AdornTier(smithLv)];
        /// <summary>Gold per placed cube, by material tier.</summary>
        public static int AdornGold(int mat) => 6 + 6 * Materials.Tier[mat];
        /// <summary>Adorn materials and the forge level that unlocks each.</summary>
        public static readonly int[] AdornMats = { 12, 13, 14, 5, 6, 15, 8, 11, 16, 9, 20, 17, 7, 19, 18 };
        public static readonly int[] AdornMatLv = { 1, 1, 6, 8, 10, 13, 15, 17, 18, 21, 24, 26, 30, 35, 42 };
        /// <summary>
        /// A material missing from the list returns 999, so it never unlocks.
        /// </summary>
        public static int AdornMatReq(int mat) { for (int i = 0; i < AdornMats.Length; i++) if (AdornMats[i] == mat) return AdornMatLv[i]; return 999; }
        public static bool AdornMatOpen(int mat, int smithLv) => smithLv >= AdornMatReq(mat);
        public static int AdornXp(int mat) => 2 + Materials.Tier[mat];
        /// <summary>serialized as "x,y,z,m;x,y,z,m;..."</summary>
        public struct Vox { public int x, y, z, m; }
        public static List<Vox> ParseAdorn(string s)
        {
            var list = new List<Vox>();
            if (string.IsNullOrEmpty(s)) return list;
            foreach (var part in s.Split(';'))
            {
                var p = part.Split(',');
                // Malformed entries are skipped silently; the material index is clamped so
                // Materials.Colors cannot be indexed out of range.
                if (p.Length >= 4 && int.TryParse(p[0], out int x) && int.TryParse(p[1], out int y)
                    && int.TryParse(p[2], out int z) && int.TryParse(p[3], out int m))
                    list.Add(new Vox { x = x, y = y, z = z, m = Mathf.Clamp(m, 0, Materials.Count - 1) });
            }
            return list;
        }
        public static string SerializeAdorn(List<Vox> l)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var v in l) { if (sb.Length > 0) sb.Append(';'); sb.Append(v.x).Append(',').Append(v.y).Append(',').Append(v.z).Append(',').Append(v.m); }
            return sb.ToString();
        }
        /// <summary>One adorn cube: local grid position × AdornGrid, in material colors.</summary>
        public static GameObject AdornCube(Transform parent, Vox v, string name = "Adorn")
            => VoxelFactory.Cube(parent, new Vector3(v.x, v.y, v.z) * AdornGrid, Vector3.one * AdornSize,
                Materials.Colors[v.m], Materials.Glows(v.m), false, false, name);
        /// <summary>(Re)build the engraved cubes under a socket.</summary>
        public static void BuildAdorn(Transform sock, string adorn)
        {
            if (sock == null) return;
            var old = sock.Find("AdornRoot");
            // The old root is detached before being destroyed, because Destroy is deferred and
            // Find would otherwise still see it on a rebuild in the same frame.
            if (old != null) { old.SetParent(null, false); Object.Destroy(old.gameObject); }
            if (string.IsNullOrEmpty(adorn)) return;
            var root = VoxelFactory.Pivot(sock, Vector3.zero, "AdornRoot");
            foreach (var v in ParseAdorn(adorn)) AdornCube(root, v);
        }
        /// <summary>Bonus of one cube by material: ore gives attack only, other
        /// materials give less attack plus critical.</summary>
        public static void AdornStats(int mat, out float atk, out float crit)
        {
            int tier = Materials.Tier[mat];
            if (Materials.IsOre(mat)) { atk = 0.0016f * tier; crit = 0f; return; }
            atk = 0.0006f * tier;
            crit = 0.0009f * tier;
        }
        /// <summary>Summed cube bonuses, saturating toward AdornAtkCap / AdornCritCap.</summary>
        public static void AdornBonus(List<Vox> adorn, List<Vox> wand, out float atk, out float crit)
        {
            float a = 0f, c = 0f;
            if (adorn != null) foreach (var v in adorn) { AdornStats(v.m, out float va, out float vc); a += va; c += vc; }
            if (wand != null) foreach (var v in wand) { AdornStats(v.m, out float va, out float vc); a += va; c += vc; }
            // The total approaches the cap without exceeding it, following cap × (1 −
            // e^(−sum/cap)). Example: a raw attack of 0.15 gives about 0.095.
            atk = AdornAtkCap * (1 - Mathf.Exp(-a / AdornAtkCap));
            crit = AdornCritCap * (1 - Mathf.Exp(-c / AdornCritCap));
        }

        // ---------- Forge perks (lv 10 / 15 / 25 / 35) ---------
        public static string PerksText(int lv)
        {
            var sb = new System.Text.StringBuilder();
            // These percentages must match the formulas in Make and PerkChance, or the text drifts
            // from the real stats.
            sb.Append("Atributos +").Append(Mathf.RoundToInt((0.2f + 0.006f * lv) * 100f).ToString()).Append("% acima dos itens que caem de monstros\n");
            sb.Append("Chance de obra-prima (raridade acima): ").Append(Mathf.RoundToInt((0.05f + 0.004f * lv) * 100f).ToString()).Append("%\n");
            sb.Append(lv >= 10 ? "<color=#5cff9a>" : "<color=#7a7a8a>").Append("Nv 10: armas com +1 engaste de runa</color>\n");
            sb.Append(lv >= 15 ? "<color=#5cff9a>" : "<color=#7a7a8a>").Append("Nv 15: +2% de recarga em tudo que forjar</color>\n");
            sb.Append(lv >= 25 ? "<color=#5cff9a>" : "<color=#7a7a8a>").Append("Nv 25: +2% de crítico em tudo que forjar</color>\n");
            sb.Append(lv >= 35 ? "<color=#5cff9a>" : "<color=#7a7a8a>").Append("Nv 35: +4% de vida em tudo que forjar</color>\n");
            sb.Append("<color=#ffb86a>Passivas extras: 1ª ").Append(Mathf.RoundToInt(PerkChance(0, lv) * 100)).Append("%  ·  2ª ")
              .Append(Mathf.RoundToInt(PerkChance(1, lv) * 100)).Append("%  ·  3ª ").Append(Mathf.RoundToInt(PerkChance(2, lv) * 100)).Append("%</color>");
            return sb.ToString();
        }
    }
}
