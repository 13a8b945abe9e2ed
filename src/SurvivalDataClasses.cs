/*
 * Holds the survival save records and a static catalogue of item ids, names, colours, drops, break
 * times and recipes. The save keeps one SvWorldInv per world, one SvProg for the character, and
 * the permission fields for the open world. Ids below 128 are palette blocks whose data comes from
 * SvB. Higher ids are fixed constants, except tools and weapons, whose ids pack a kind and a tier
 * as base + kind*5 + tier; the helpers below unpack them again. Drops and BreakTime read the block
 * definitions in SvB.D. The recipe list is built on the first read of Recipes, and its negative
 * input tags are expanded by Group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace SelvaNex
{
    /// <summary>Inventory stored inside one world: each world keeps its own pockets, chest, equipment, hotbar and vitals.</summary>
    [Serializable]
    public class SvWorldInv
    {
        public int gen;
        public string key = "";
        public List<int> items = new();
        public List<int> chest = new();
        public List<int> wear = new();
        /// <summary>
        /// The hotbar starts as nine zeroed slots, created with each new instance.
        /// </summary>
        public int[] bar = new int[9];
        public int sel;
        public bool hasPos;
        public bool hasBed;
        public float px, py, pz;
        public float bx, by, bz;
        /// <summary>
        /// These initializers are the values a fresh world inventory starts with: full hunger at
        /// 100, warmth at 50, and hp and mana at -1.
        /// </summary>
        public float hunger = 100, hp = -1, mana = -1, warmth = 50;
        public string fog = "";
        public long lastSeen;
    }

    /// <summary>Character progression, kept in the save.</summary>
    [Serializable]
    public class SvProg
    {
        /// <summary>
        /// A new character starts at level 1, with every counter below at zero.
        /// </summary>
        public int level = 1;
        public int xp;
        /// <summary>
        /// Fixed-size arrays allocated with the object: five attribute slots here and forty node
        /// slots below, all zero at first.
        /// </summary>
        public int[] attr = new int[5];
        public int attrPts;
        public int[] nodes = new int[40];
        public int skillPts;
        public int spell;
        public int kills;
        public int mined;
        public int crafted;
        public int cooked;
    }

    /// <summary>Survival save: worlds each keep their own inventory, the character keeps his progression, and the
    /// world permissions decide who may join the open world: own guild / own friends / allowed names.</summary>
    [Serializable]
    public class SurvivalSave
    {
        public bool openWorld;
        public bool introSeen;
        public bool diveTipSeen;
        public List<SvWorldInv> worlds = new();
        public SvProg prog = new();
        /// <summary>
        /// Both the guild and friends permissions start enabled, and the allow list of names starts
        /// empty.
        /// </summary>
        public bool guildWorld = true;
        public bool friendsWorld = true;
        public List<string> allow = new();
    }

    /// <summary>Non-palette item ids and the crafting tables. Palette blocks use their own id (0–127).</summary>
    public static class SvItems
    {
        // raw materials
        public const int Stick = 128, Fiber = 129, Coal = 130,
            RawCopper = 131, RawIron = 132, RawSilver = 133, RawGold = 134, Crystal = 135, CorruptOre = 136,
            CopperIngot = 137, IronIngot = 138, SilverIngot = 139, GoldIngot = 140,
            Leather = 141, Bone = 142, Rope = 143, Feather = 144, CorruptEssence = 145;

        // food
        public const int RawMeat = 160, CookedMeat = 161, RawFish = 162, CookedFish = 163,
            Berries = 164, Apple = 165, ShroomItem = 166,
            Stew = 167, RoastShroom = 168, BerryPie = 169, Egg = 170, Omelet = 171;

        // potions
        public const int PotionHp = 175, PotionMana = 176, PotionWarm = 177;

        // tools: ToolBase + kind*5 + tier
        public const int ToolBase = 180, FishRod = 195;
        // weapons: WeaponBase + kind*5 + tier
        public const int WeaponBase = 200;
        /// <summary>
        /// The id helpers below use the literal 5 instead of Tiers in their arithmetic, so Tiers
        /// must stay 5 for ids to decode correctly.
        /// </summary>
        public const int Tiers = 5, ToolKinds = 3, WeaponKinds = 6;
        public const int TPick = 0, TAxe = 1, TShovel = 2;
        public const int WGreat = 0, WSpear = 1, WBow = 2, WHammer = 3, WStaff = 4, WDagger = 5;

        // stations
        public const int StHand = 0, StBench = 1, StFurnace = 2, StFire = 3, StAnvil = 4;

        // recipe inputs that accept several items of one family
        public const int AnyLog = -1, AnyPlanks = -2, AnyFuel = -3;

        /// <summary>
        /// Indexed by tier 0–4. Name joins it to a tool or weapon name, and Source uses it for the
        /// pickaxe an ore needs.
        /// </summary>
        public static readonly string[] TierNames = { "de Madeira", "de Pedra", "de Cobre", "de Ferro", "de Cristal" };
        public static readonly string[] TierShort = { "Madeira", "Pedra", "Cobre", "Ferro", "Cristal" };
        static readonly string[] ToolNames = { "Picareta", "Machado", "Pá" };
        public static readonly string[] WeaponNames = { "Espadão", "Lança", "Arco", "Martelo", "Cajado", "Adagas" };
        /// <summary>
        /// Holds one entry per weapon kind, in the same WGreat..WDagger order as WeaponNames.
        /// </summary>
        public static readonly int[] WeaponModel = { 8, 41, 3, 1, 5, 11 };
        // damage and speed multipliers by tier
        public static readonly float[] TierDmg = { 0.62f, 0.85f, 1.10f, 1.42f, 1.85f };
        /// <summary>
        /// Used by BreakTime as the divisor for the right tool. A higher tier shortens mining in
        /// proportion, so crystal (8) is four times faster than wood (2).
        /// </summary>
        public static readonly float[] TierSpeed = { 2.0f, 3.2f, 4.4f, 5.8f, 8f };
        /// <summary>
        /// Durability by tier, read by MaxUses. Weapons get double these values.
        /// </summary>
        public static readonly int[] TierUses = { 70, 160, 300, 520, 1100 };
        static readonly Color[] TierCol = {
            new Color(0.72f,0.54f,0.34f), new Color(0.62f,0.62f,0.66f), new Color(0.88f,0.52f,0.30f),
            new Color(0.86f,0.88f,0.93f), new Color(0.55f,0.95f,1f) };

        /// <summary>
        /// The tier is clamped, so out-of-range values take the nearest end colour: -1 gives wood
        /// and 7 gives crystal.
        /// </summary>
        public static Color TierColor(int t) => TierCol[Mathf.Clamp(t, 0, 4)];
        /// <summary>
        /// Excludes empty (0), every non-palette id (128 and up), any palette entry SvB marks
        /// invalid, and id 8.
        /// </summary>
        public static bool IsBlock(int id) => id > 0 && id < Stick && SvB.Valid(id) && id != 8;
        /// <summary>
        /// Covers 180–194, which is 15 ids for 3 kinds × 5 tiers. FishRod (195) sits just past the
        /// range, so it is not a tool.
        /// </summary>
        public static bool IsTool(int id) => id >= ToolBase && id < FishRod;
        /// <summary>
        /// Decoding example: id 187 gives kind (187-180)/5 = 1 (TAxe) and tier 7%5 = 2, a copper
        /// axe. Only call these on ids that pass IsTool.
        /// </summary>
        public static int ToolKind(int id) => (id - ToolBase) / 5; public static int ToolTier(int id) => (id - ToolBase) % 5;
        public static int Tool(int kind, int tier) => ToolBase + kind * 5 + tier;
        /// <summary>
        /// Covers 200–229, which is 6 kinds × 5 tiers.
        /// </summary>
        public static bool IsWeapon(int id) => id >= WeaponBase && id < WeaponBase + WeaponKinds * Tiers;
        /// <summary>
        /// Example: id 213 gives kind 13/5 = 2 (WBow) and tier 13%5 = 3, an iron bow.
        /// </summary>
        public static int WeaponKind(int id) => (id - WeaponBase) / 5; public static int WeaponTier(int id) => (id - WeaponBase) % 5;
        public static int Weapon(int kind, int tier) => WeaponBase + kind * 5 + tier;
        public static bool Wears(int id) => IsTool(id) || IsWeapon(id) || id == FishRod;
        /// <summary>
        /// Items that do not wear return 0. Examples: an iron pickaxe (183) gets TierUses[3] = 520,
        /// an iron bow (213) gets 520×2 = 1040, and the fishing rod gets a flat 120.
        /// </summary>
        public static int MaxUses(int id) => IsTool(id) ? TierUses[ToolTier(id)]
            : IsWeapon(id) ? TierUses[WeaponTier(id)] * 2
            : id == FishRod ? 120 : 0;
        /// <summary>
        /// Fluid palette blocks count as blocks but cannot be placed.
        /// </summary>
        public static bool Placeable(int id) => IsBlock(id) && !SvB.D[id].fluid;

        /// <summary>
        /// hunger and heal are the amounts restored on eating. raw marks food that is better
        /// cooked, and fx names an extra effect, which is null for most foods.
        /// </summary>
        public struct Food { public float hunger, heal; public bool raw; public string fx; }
        /// <summary>
        /// Non-food ids return false with f set to default. Potions are not listed, so IsFood never
        /// treats them as food.
        /// </summary>
        public static bool IsFood(int id, out Food f)
        {
            switch (id)
            {
                case Berries: f = new Food { hunger = 8, heal = 2 }; return true;
                case Apple: f = new Food { hunger = 12, heal = 4 }; return true;
                case ShroomItem: f = new Food { hunger = 5, raw = true }; return true;
                case RawMeat: f = new Food { hunger = 7, raw = true }; return true;
                case RawFish: f = new Food { hunger = 5, raw = true }; return true;
                case Egg: f = new Food { hunger = 4, raw = true }; return true;
                case CookedMeat: f = new Food { hunger = 32, heal = 14 }; return true;
                case CookedFish: f = new Food { hunger = 26, heal = 12 }; return true;
                case RoastShroom: f = new Food { hunger = 14, heal = 6 }; return true;
                case Omelet: f = new Food { hunger = 22, heal = 10 }; return true;
                case Stew: f = new Food { hunger = 48, heal = 30, fx = "regen" }; return true;
                case BerryPie: f = new Food { hunger = 42, heal = 20, fx = "speed" }; return true;
                default: f = default; return false;
            }
        }

        public static string Name(int id)
        {
            // Zero and negative ids, which include the recipe group tags, give an empty name.
            // GroupName handles the tags before it falls back here.
            if (id <= 0) return "";
            // This must come before the tool and weapon checks. Palette names come from SvB for
            // every id below 128, even invalid ones.
            if (id < Stick) return SvB.Name(id);                 // blocks own their names
            if (IsTool(id)) return ToolNames[ToolKind(id)] + " " + TierNames[ToolTier(id)];
            if (IsWeapon(id)) return WeaponNames[WeaponKind(id)] + " " + TierNames[WeaponTier(id)];
            switch (id)
            {
                case Stick: return "Graveto";
                case Fiber: return "Fibra";
                case Coal: return "Carvão";
                case RawCopper: return "Minério de Cobre";
                case RawIron: return "Minério de Ferro";
                case RawSilver: return "Minério de Prata";
                case RawGold: return "Minério de Ouro";
                case Crystal: return "Cristal Bruto";
                case CorruptOre: return "Minério Corrompido";
                case CopperIngot: return "Lingote de Cobre";
                case IronIngot: return "Lingote de Ferro";
                case SilverIngot: return "Lingote de Prata";
                case GoldIngot: return "Lingote de Ouro";
                case Leather: return "Couro";
                case Bone: return "Osso";
                case Rope: return "Corda";
                case Feather: return "Pena";
                case CorruptEssence: return "Essência Corrompida";
                case RawMeat: return "Carne Crua";
                case CookedMeat: return "Carne Assada";
                case RawFish: return "Peixe Cru";
                case CookedFish: return "Peixe Assado";
                case Berries: return "Frutas Silvestres";
                case Apple: return "Maçã";
                case ShroomItem: return "Cogumelo";
                case Stew: return "Ensopado do Caçador";
                case RoastShroom: return "Cogumelo Assado";
                case BerryPie: return "Torta de Frutas";
                case Egg: return "Ovo";
                case Omelet: return "Omelete";
                case PotionHp: return "Poção de Vida";
                case PotionMana: return "Poção de Mana";
                case PotionWarm: return "Chá Quente";
                case FishRod: return "Vara de Pesca";
            }
            // Ids that match nothing, such as the unused gap 146–159, show "?".
            return "?";
        }

        /// <summary>
        /// The checks run in order: tools, weapons, food, single items, the raw-material range,
        /// then placeable palette blocks. Anything left gets an empty string.
        /// </summary>
        public static string Desc(int id)
        {
            if (IsTool(id))
                switch (ToolKind(id))
                {
                    case TAxe: return "troncos, tábuas e folhas";
                    // The ore level shown is tier + 1, so a stone pickaxe (tier 1) reads "nível
                    // 2".
                    case TPick: return "pedra, minérios e metal  •  nível " + (ToolTier(id) + 1) + " de minério";
                    // This default branch also catches TShovel and any kind above 2.
                    default: return "terra, areia, neve, cascalho e argila";
                }
            if (IsWeapon(id))
                switch (WeaponKind(id))
                {
                    case WGreat: return "golpes largos e pesados  •  Q e E do Espadão";
                    case WSpear: return "alcance longo e investidas";
                    case WBow: return "ataque à distância  •  ótimo para caçar";
                    case WHammer: return "lento, atordoa e derruba";
                    case WStaff: return "magia: gasta mana  •  a escola Arcanista melhora";
                    default: return "rápidas, críticos e esquiva";
                }
            if (IsFood(id, out Food f))
                return "comida  •  +" + Mathf.RoundToInt(f.hunger) + " de fome" + (f.heal > 0 ? "  •  +" + Mathf.RoundToInt(f.heal) + " de vida" : "")
                    + (f.raw ? "  •  cru: melhor assar na fogueira" : "") + "  •  botão direito: comer";
            switch (id)
            {
                case PotionHp: return "recupera 60% da vida  •  botão direito";
                case PotionMana: return "recupera toda a mana  •  botão direito";
                case PotionWarm: return "aquece por 3 min (frio e nevasca)  •  botão direito";
                case FishRod: return "na beira da água: botão direito para pescar";
                case Coal: return "combustível da fornalha e das tochas";
                case Stick: return "cabos de ferramentas e armas, tochas";
                case Fiber: return "vira corda (3 fibras)";
                case Rope: return "arcos, adagas e camas";
            }
            // The range is 131–136, so it also covers Crystal and CorruptOre besides the four raw
            // metals.
            if (id >= RawCopper && id <= CorruptOre) return "derreta na fornalha";
            if (IsBlock(id))
            {
                SvB.Def d = SvB.D[id];
                // Station blocks get a text per block id from StationDesc. Other blocks are split
                // into plants and plain blocks.
                if (d.station) return StationDesc(id);
                return d.plant ? "enfeite  •  botão direito para pôr" : "bloco  •  botão direito para pôr";
            }
            return "";
        }
        /// <summary>
        /// Keyed by the palette ids of the station blocks. Any other id returns an empty string.
        /// </summary>
        static string StationDesc(int id)
        {
            switch (id)
            {
                case 80: return "bancada: ferramentas, armas e estações  •  ponha no chão";
                case 81: return "fornalha: minério vira lingote, areia vira vidro";
                case 82: return "baú: guarda itens (cada baú abre o seu estoque deste mundo)";
                case 83: return "cama: botão direito marca o lugar de voltar e passa a noite";
                case 84: return "fogueira: assa comida, aquece e afasta o frio";
                case 85: return "tocha: ilumina (monstros da noite evitam a luz)";
                case 86: return "bigorna: armas e ferramentas de ferro e cristal";
            }
            return "";
        }
        /// <summary>
        /// Tells where to obtain an item. It accepts the AnyLog tag as well as plain ids, so it can
        /// describe recipe inputs.
        /// </summary>
        public static string Source(int id)
        {
            // Builds the hint from the ore block's own required tier, clamped to 0–4. Example: a
            // block whose def tier is 2 gives "minere <name> com picareta de Cobre ou melhor".
            string Ore(int b) => "minere " + SvB.Name(b) + " com picareta " + TierNames[Mathf.Clamp(SvB.D[b].tier, 0, 4)] + " ou melhor";

            switch (id)
            {
                case AnyLog: case 26: case 27: case 28: case 29: case 44:
                    return "corte árvores: segure o botão esquerdo no tronco";
                case 42: return "árvores das Terras Corrompidas";
                case 4: return "praias e desertos (a pá é mais rápida)";
                case 20: return "desertos, embaixo da areia";
                case 15: return "beira de rios e lagos";
                case Fiber: return "quebre capim, samambaia e junco (às vezes dá fibra)";
                case Coal: return Ore(41) + " (ou fundir troncos na Fornalha)";
                case RawCopper: return Ore(35);
                case RawIron: return Ore(36);
                case RawSilver: return Ore(37) + " (cavernas fundas)";
                case RawGold: return Ore(38) + " (cavernas fundas)";
                case Crystal: return Ore(39) + " (fundo das cavernas)";
                case CorruptOre: return "Terras Corrompidas: minério corrompido e monstros corrompidos";
                case Leather: return "caçar cervos, coelhos, javalis e lobos";
                case Bone: return "esqueletos, lobos e cervos";
                case RawMeat: return "caçar animais (soco ou arma)";
                case Feather: return "galinhas";
                case Egg: return "galinhas botam ovos (fique por perto)";
                case Berries: return "arbustos de frutas";
                case Apple: return "folhas de carvalho e bétula (às vezes)";
                case ShroomItem: return "cogumelos das cavernas e do pântano";
                case RawFish: return "pesque com a Vara de Pesca";
                case 68: return "ovelhas (ou 6 fibras na Bancada)";
                case 62: return "quebre pedra com uma picareta";
                case 112: return "cogumelo luminoso das cavernas";
            }
            // The fallback for any other valid palette block. Non-palette ids without a case, such
            // as ingots and tools, get an empty string.
            if (id > 0 && id < Stick && SvB.Valid(id)) return "quebre " + SvB.Name(id) + " no mundo";
            return "";
        }

        /// <summary>
        /// Palette ids use the block's side colour, or gray when the entry is invalid. Tools and
        /// weapons take their tier colour, fixed items have set colours, and everything else is
        /// white.
        /// </summary>
        public static Color ItemColor(int id)
        {
            if (id > 0 && id < Stick)
            {
                SvB.Def d = SvB.D[id];
                return d.valid ? d.side : Color.gray;
            }
            if (IsTool(id)) return TierColor(ToolTier(id));
            if (IsWeapon(id)) return TierColor(WeaponTier(id));
            switch (id)
            {
                case Stick: return new Color(0.55f, 0.38f, 0.22f);
                case Fiber: case Rope: return new Color(0.75f, 0.7f, 0.45f);
                case Coal: return new Color(0.18f, 0.17f, 0.20f);
                case RawCopper: case CopperIngot: return new Color(0.85f, 0.5f, 0.28f);
                case RawIron: case IronIngot: return new Color(0.82f, 0.82f, 0.86f);
                case RawSilver: case SilverIngot: return new Color(0.92f, 0.94f, 1f);
                case RawGold: case GoldIngot: return new Color(1f, 0.82f, 0.3f);
                case Crystal: return new Color(0.55f, 0.95f, 1f);
                case CorruptOre: case CorruptEssence: return new Color(0.7f, 0.35f, 1f);
                case Leather: return new Color(0.55f, 0.36f, 0.22f);
                case Bone: return new Color(0.92f, 0.9f, 0.82f);
                case Feather: return new Color(0.95f, 0.95f, 0.98f);
                case RawMeat: return new Color(0.85f, 0.35f, 0.35f);
                case CookedMeat: return new Color(0.62f, 0.32f, 0.16f);
                case RawFish: return new Color(0.55f, 0.7f, 0.85f);
                case CookedFish: return new Color(0.8f, 0.55f, 0.3f);
                case Berries: return new Color(0.85f, 0.15f, 0.3f);
                case Apple: return new Color(0.9f, 0.2f, 0.18f);
                case ShroomItem: case RoastShroom: return new Color(0.78f, 0.3f, 0.22f);
                case Stew: return new Color(0.66f, 0.42f, 0.2f);
                case BerryPie: return new Color(0.82f, 0.55f, 0.3f);
                case Egg: case Omelet: return new Color(0.98f, 0.92f, 0.7f);
                case PotionHp: return new Color(0.95f, 0.25f, 0.3f);
                case PotionMana: return new Color(0.35f, 0.55f, 1f);
                case PotionWarm: return new Color(1f, 0.6f, 0.25f);
                case FishRod: return new Color(0.6f, 0.45f, 0.3f);
            }
            return Color.white;
        }

        /// <summary>What breaking block b yields, and whether the tool is allowed to mine it.</summary>
        public static void Drops(int b, int tool, Random rng, List<int> outIds, out bool ok)
        {
            // The list is cleared first, so the caller can reuse one buffer across calls.
            outIds.Clear();
            ok = true;
            // Only the low eight bits of b select the definition.
            SvB.Def d = SvB.D[b & 0xFF];
            // An invalid definition leaves ok true and the list empty.
            if (!d.valid) return;
            // Fists and non-pickaxe tools get -1, so they fail every tier check below.
            int pickTier = IsTool(tool) && ToolKind(tool) == TPick ? ToolTier(tool) : -1;
            // Example: a block with tool 1 and tier 3, mined with a copper pickaxe (tier 2), gives
            // ok false and no drops.
            if (d.tool == 1 && d.tier > 0 && pickTier < d.tier) { ok = false; return; }  // need a better pick
            // A pickaxe block with no tier still needs some pickaxe. Plants, stations and block 7
            // are exempt from this rule.
            if (d.tool == 1 && !d.plant && pickTier < 0 && b != 7 && !d.station) { ok = false; return; }
            // Drop codes: -1 gives nothing, 0 gives the block itself, -2 uses the ore table, -3
            // leaves, -4 grass, -5 berry bushes, and a positive value gives that item id.
            switch (d.drop)
            {
                case -1: return;
                case 0: outIds.Add(b); return;
                case -2:
                    switch (b)
                    {
                        case 35: outIds.Add(RawCopper); break;
                        case 36: outIds.Add(RawIron); break;
                        case 37: outIds.Add(RawSilver); break;
                        case 38: outIds.Add(RawGold); break;
                        // Gives one crystal, plus a second with 35% chance, for 1.35 on average.
                        // Coal below gives 1.3 on average.
                        case 39: outIds.Add(Crystal); if (rng.NextDouble() < 0.35) outIds.Add(Crystal); break;
                        case 40: outIds.Add(CorruptOre); break;
                        case 41: outIds.Add(Coal); if (rng.NextDouble() < 0.3) outIds.Add(Coal); break;
                    }
                    return;
                case -3:   // leaves: sticks, sometimes an apple
                    if (rng.NextDouble() < 0.18) outIds.Add(Stick);
                    // Only blocks 30 and 33 among the leaves can also drop an apple.
                    if (b == 30 || b == 33) if (rng.NextDouble() < 0.07) outIds.Add(Apple);
                    return;
                case -4:   // tall grass, ferns and rushes
                    if (rng.NextDouble() < 0.45) outIds.Add(Fiber);
                    return;
                case -5:   // berry bushes always give berries
                    // Gives two berries for sure and a third half the time.
                    outIds.Add(Berries); outIds.Add(Berries);
                    if (rng.NextDouble() < 0.5) outIds.Add(Berries);
                    return;
                default:
                    if (d.drop > 0) outIds.Add(d.drop);
                    return;
            }
        }

        /// <summary>Seconds to break block b with the tool in hand (fists included).</summary>
        public static float BreakTime(int b, int tool, float gatherMult)
        {
            SvB.Def d = SvB.D[b & 0xFF];
            // An invalid definition breaks in a fixed 0.30 seconds.
            if (!d.valid) return 0.30f;
            float hard = d.hard;
            // Plants ignore the tool and take their hardness as seconds, with a floor of 0.05.
            if (d.plant) return Mathf.Max(0.05f, hard);
            // Def tool codes map to tools: 1 is the pickaxe, 2 the axe and 3 the shovel. Any other
            // pairing counts as the wrong tool.
            bool rightTool = IsTool(tool) && ((ToolKind(tool) == TPick && d.tool == 1) || (ToolKind(tool) == TAxe && d.tool == 2) || (ToolKind(tool) == TShovel && d.tool == 3));
            float tierSpeed = rightTool ? TierSpeed[ToolTier(tool)] : 1f;
            // The wrong tool or fists normally mine at speed 1. Pickaxe blocks drop to 0.30
            // without a pickaxe, even with an axe in hand.
            if (d.tool == 1 && !rightTool) tierSpeed = 0.30f;   // stone is slow with the fists
            // Example: hardness 3 with an iron pickaxe (5.8) and gatherMult 1 takes 3/5.8 ≈ 0.52
            // s, and by hand it takes 3/0.3 = 10 s. gatherMult is floored at 0.3 and the result at
            // 0.12 s.
            return Mathf.Max(0.12f, hard / (tierSpeed * Mathf.Max(0.3f, gatherMult)));
        }

        /// <summary>
        /// Maps a broken block to three outputs: block, mat and gold. Blocks with no case keep
        /// block -1, mat -1 and gold 0, which the caller must treat as no credit.
        /// </summary>
        public static void MainCredit(int b, out int block, out int mat, out int gold)
        {
            block = -1; mat = -1; gold = 0;
            switch (b)
            {
                case 1: case 2: case 9: case 10: case 11: case 12: case 13: case 47: case 49: block = 2; break;
                case 3: case 21: case 46: block = 3; break;
                case 4: case 5: block = 4; break;
                case 20: block = 12; break;
                case 6: block = 5; break;
                case 7: block = 6; break;
                case 15: case 16: case 17: case 18: case 19: block = 8; break;
                case 14: block = 9; break;
                case 26: case 28: case 29: block = 17; mat = 22; break;
                case 27: block = 18; mat = 23; break;
                case 44: block = 17; mat = 26; break;
                case 42: mat = 24; break;
                case 30: case 31: case 32: case 33: case 45: case 48: block = 19; break;
                case 35: mat = 12; break;
                case 36: mat = 13; break;
                case 37: mat = 14; break;
                case 38: gold = 12; break;
                case 39: case 118: mat = 9; break;
                case 25: case 40: mat = 19; break;
            }
        }

        public sealed class Recipe
        {
            public int station;
            public string cat = "";
            public int outId;
            public int outN = 1;
            /// <summary>
            /// Example: {62, 8} means eight of id 62. A negative id is a group tag expanded by
            /// Group.
            /// </summary>
            public int[] inp;         // pairs: item id (or AnyXxx tag), count
            /// <summary>
            /// R never sets minLevel, so every recipe built here has 0.
            /// </summary>
            public int minLevel;
        }

        /// <summary>
        /// Appends to recipes directly, so it may only run inside BuildRecipes after the list
        /// exists.
        /// </summary>
        static void R(int st, string cat, int outId, int outN, params int[] inp)
            => recipes.Add(new Recipe { station = st, cat = cat, outId = outId, outN = outN, inp = inp });

        static void BuildRecipes()
        {
            // Each run builds a new list and replaces the old one.
            recipes = new List<Recipe>();
            // hand crafting
            R(StHand, "Básico", 60, 4, 26, 1);
            R(StHand, "Básico", 60, 4, 29, 1);
            R(StHand, "Básico", 60, 4, 28, 1);
            R(StHand, "Básico", 60, 4, 44, 1);
            R(StHand, "Básico", 73, 4, 27, 1);
            R(StHand, "Básico", 61, 4, 42, 1);
            R(StHand, "Básico", SvItems.Stick, 4, AnyPlanks, 2);
            R(StHand, "Básico", SvItems.Rope, 1, Fiber, 3);
            R(StHand, "Básico", 80, 1, AnyPlanks, 4);
            R(StHand, "Básico", 85, 4, Stick, 1, Coal, 1);
            R(StHand, "Básico", 84, 1, Stick, 3, AnyLog, 1);
            // stations
            R(StBench, "Estações", 81, 1, 62, 8);
            R(StBench, "Estações", 82, 1, AnyPlanks, 8);
            // Two recipes share the same output with different second inputs. The list keeps both,
            // and either one crafts the bed block.
            R(StBench, "Estações", 83, 1, AnyPlanks, 3, 68, 3);
            R(StBench, "Estações", 83, 1, AnyPlanks, 3, SvItems.Leather, 4);
            R(StBench, "Estações", 86, 1, IronIngot, 6, 62, 4);
            R(StBench, "Estações", SvItems.FishRod, 1, Stick, 3, Rope, 2);
            R(StBench, "Blocos", 63, 4, 62, 4);
            R(StBench, "Blocos", 67, 4, 20, 4);
            R(StBench, "Blocos", 66, 2, Fiber, 4);
            R(StBench, "Blocos", 71, 2, Crystal, 1, IronIngot, 1);
            R(StBench, "Blocos", 71, 2, Crystal, 1, SilverIngot, 1);
            R(StBench, "Blocos", 72, 1, Crystal, 4);
            R(StBench, "Blocos", 69, 1, IronIngot, 6);
            R(StBench, "Blocos", 70, 1, CopperIngot, 6);
            R(StBench, "Blocos", 68, 1, Fiber, 6);
            R(StBench, "Poções", PotionHp, 1, Berries, 3, 112, 1);
            R(StBench, "Poções", PotionMana, 1, 112, 2, Crystal, 1);
            R(StBench, "Poções", PotionWarm, 1, Berries, 2, Coal, 1);
            // The main material per tier index, from 0 (planks) to 4 (crystal).
            int[] cuts = { AnyPlanks, 62, CopperIngot, IronIngot, Crystal };
            for (int t = 0; t < 5; t++)
            {
                // Tiers 0–2 craft at the bench and tiers 3–4 at the anvil.
                int st = t <= 2 ? StBench : StAnvil;
                int m = cuts[t];
                // tools
                R(st, "Ferramentas", Tool(TPick, t), 1, m, 3, Stick, 2);
                R(st, "Ferramentas", Tool(TAxe, t), 1, m, 3, Stick, 2);
                R(st, "Ferramentas", Tool(TShovel, t), 1, m, 1, Stick, 2);
                // weapons
                if (t == 4)
                {
                    R(st, "Armas", Weapon(WGreat, t), 1, m, 3, GoldIngot, 1, Stick, 1);
                    R(st, "Armas", Weapon(WSpear, t), 1, m, 2, GoldIngot, 1, Stick, 3);
                    R(st, "Armas", Weapon(WBow, t), 1, m, 2, GoldIngot, 1, Rope, 3);
                    R(st, "Armas", Weapon(WHammer, t), 1, m, 4, GoldIngot, 1, Stick, 2);
                    R(st, "Armas", Weapon(WStaff, t), 1, m, 3, CorruptEssence, 1, Stick, 2);
                    R(st, "Armas", Weapon(WDagger, t), 1, m, 2, GoldIngot, 1, Rope, 1);
                }
                else
                {
                    R(st, "Armas", Weapon(WGreat, t), 1, m, 3, Stick, 1);
                    R(st, "Armas", Weapon(WSpear, t), 1, m, 1, Stick, 3);
                    // The wooden bow uses 3 sticks in place of planks, plus 2 rope.
                    R(st, "Armas", Weapon(WBow, t), 1, t == 0 ? Stick : m, 3, Rope, 2);
                    R(st, "Armas", Weapon(WHammer, t), 1, m, 4, Stick, 2);
                    // The staff material changes by tier: 1 of id 112 at tier 0, 1 crystal at tier
                    // 1, and 2 of the tier metal at tiers 2–3. For example, tier 2 needs 2 copper
                    // ingots and 3 sticks.
                    R(st, "Armas", Weapon(WStaff, t), 1, t == 0 ? 112 : t == 1 ? Crystal : m, t <= 1 ? 1 : 2, Stick, 3);
                    R(st, "Armas", Weapon(WDagger, t), 1, m, 2, Rope, 1);
                }
            }
            // smelting
            R(StFurnace, "Fundir", CopperIngot, 2, RawCopper, 2, AnyFuel, 1);
            R(StFurnace, "Fundir", IronIngot, 2, RawIron, 2, AnyFuel, 1);
            R(StFurnace, "Fundir", SilverIngot, 2, RawSilver, 2, AnyFuel, 1);
            R(StFurnace, "Fundir", GoldIngot, 2, RawGold, 2, AnyFuel, 1);
            R(StFurnace, "Fundir", CorruptEssence, 1, CorruptOre, 2, AnyFuel, 1);
            R(StFurnace, "Fundir", 65, 2, 4, 2, AnyFuel, 1);
            R(StFurnace, "Fundir", 64, 2, 15, 2, AnyFuel, 1);
            R(StFurnace, "Fundir", 3, 2, 62, 2, AnyFuel, 1);
            // Turning logs into coal needs no fuel input.
            R(StFurnace, "Fundir", Coal, 2, AnyLog, 2);
            R(StFurnace, "Cozinhar", CookedMeat, 2, RawMeat, 2, AnyFuel, 1);
            R(StFurnace, "Cozinhar", CookedFish, 2, RawFish, 2, AnyFuel, 1);
            // The campfire cooks one for one and needs no fuel, unlike the furnace version above.
            R(StFire, "Cozinhar", CookedMeat, 1, RawMeat, 1);
            R(StFire, "Cozinhar", CookedFish, 1, RawFish, 1);
            R(StFire, "Cozinhar", RoastShroom, 1, ShroomItem, 1);
            R(StFire, "Cozinhar", Omelet, 1, Egg, 2);
            R(StFire, "Cozinhar", Stew, 1, RawMeat, 1, ShroomItem, 2);
            R(StFire, "Cozinhar", BerryPie, 1, Berries, 4, Apple, 1, Egg, 1);
        }

        static List<Recipe> recipes;
        /// <summary>
        /// The list is built on first access. Code that reads the private field must go through
        /// this property, or it may see null.
        /// </summary>
        public static List<Recipe> Recipes { get { if (recipes == null) BuildRecipes(); return recipes; } }

        // recipe groups: any log, any plank, any burnable
        public static readonly int[] Logs = { 26, 27, 29, 28, 44, 42 };
        public static readonly int[] PlanksAll = { 60, 73, 61 };
        public static readonly int[] Fuels = { Coal, 26, 27, 29, 28, 44, 60, 73 };
        /// <summary>
        /// Returns null for any id that is not a tag, which lets callers tell plain item ids from
        /// groups.
        /// </summary>
        public static int[] Group(int tag)
        {
            switch (tag) { case AnyLog: return Logs; case AnyPlanks: return PlanksAll; case AnyFuel: return Fuels; }
            return null;
        }
        /// <summary>
        /// Plain ids fall back to Name, so this works on every entry of a recipe's inp.
        /// </summary>
        public static string GroupName(int tag)
        {
            switch (tag) { case AnyLog: return "Tronco (qualquer)"; case AnyPlanks: return "Tábuas (quaisquer)"; case AnyFuel: return "Combustível (carvão ou madeira)"; }
            return Name(tag);
        }

        /// <summary>
        /// Indexed by the St constants, from StHand = 0 to StAnvil = 4.
        /// </summary>
        public static readonly string[] StationNames = { "Mãos", "Bancada", "Fornalha", "Fogueira", "Bigorna" };
    }
}
