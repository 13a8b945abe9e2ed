using System;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Geração procedural de equipamento, runas e materiais. O nome do item nasce daqui:
    /// combinações de adjetivo/sufixo, raridade dita a qualidade do conjunto e a cor do nome.
    /// </summary>
    public static class ItemGen
    {
        /// <summary>
        /// Visual indices of the dragon pieces; they match the indices DragonPiece uses for
        /// HeadNames, ChestNames, LegsNames and BackNames.
        /// </summary>
        public const int DragonHead = 6;
        public const int DragonChest = 5;
        public const int DragonLegs = 4;
        public const int DragonBack = 4;

        /// <summary>
        /// Indexed by rarity value, so it has one row per rarity up to the highest one used; each
        /// row must hold 4 words since the pick is rng.Next(4).
        /// </summary>
        private static readonly string[][] Adjectives =
        {
            new[] { "Simples", "Gasto", "do Recruta", "Comum" },
            new[] { "Afiado", "do Viajante", "Reforçado", "Veloz" },
            new[] { "Rúnico", "Sombrio", "do Trovão", "Ancestral" },
            new[] { "Lendário", "do Dragão", "dos Heróis", "Imortal" },
            new[] { "Celestial", "da Árvore Mãe", "Divino", "das Estrelas" },
            new[] { "Sanguinário", "Abissal", "Corrompido", "Eterno" },
        };

        public static readonly string[] HeadNames = { "Elmo de Ferro", "Elmo com Chifres", "Capuz", "Tiara", "Coroa", "Auréola Celestial", "Elmo do Dragão do Trovão" };
        public static readonly string[] ChestNames = { "Colete de Couro", "Armadura de Placas", "Manto Arcano", "Armadura Samurai", "Armadura Celestial", "Couraça do Dragão do Trovão" };
        public static readonly string[] LegsNames = { "Grevas de Couro", "Grevas de Placas", "Calças de Seda", "Grevas Celestiais", "Grevas do Dragão do Trovão" };
        public static readonly string[] BackNames = { "Capa", "Capa Rasgada", "Asas de Dragão", "Asas Celestiais", "Asas de Raijorn" };
        /// <summary>
        /// Indexed by weaponType; several names appear twice because different weapon ids share a
        /// display name.
        /// </summary>
        public static readonly string[] WeaponBase = { "Katana", "Martelo", "Grimório",
            "Arco", "Pistolas", "Cajado", "Punhos", "Katares", "Espadão",
            "Bestas Duplas", "Lâmina Arcana", "Lâminas Duplas", "Maça Sagrada",
            "Escudos Gêmeos", "Cajado de Cura",
            "Violão", "Chakram", "Cartas Arcanas",
            "Orbe Dimensional",
            "Espada Curta",
            "Espada",
            "Espada Longa",
            "Lança",
            "Lança Longa",
            "Escudo",
            "Martelo de Guerra",
            "Cajado",
            "Grimório",
            "Orbe",
            "Maça Sagrada",
            "Punhos",
            "Cajado de Cura",
            "Lâminas Duplas",
            "Katares",
            "Katana",
            "Arco",
            "Pistolas",
            "Bestas",
            "Violão",
            "Chakram",
            "Cartas Arcanas",
            "Lança do Dragão" };

        // ---------- rolagem ----------

        /// <summary><paramref name="elite"/>: inimigo de elite (nunca cai item comum).</summary>
        public static Rarity RollRarity(System.Random rng, int level, bool boss, bool dungeon, bool elite = false)
        {
            // One draw is compared against cumulative thresholds, highest rarity first, so each
            // band takes its share of the number line.
            double r = rng.NextDouble();
            // Celestial only from bosses at level 22+ (6%) or dungeons at level 20+ (0.5%).
            double celestial = boss && level >= 22 ? 0.06 : dungeon && level >= 20 ? 0.005 : 0.0;
            double legendary = boss ? 0.25 : elite ? 0.02 : 0.002 + level * 0.0005 + (dungeon ? 0.008 : 0.0);
            double epic = boss ? 0.60 : elite ? 0.28 : 0.03 + level * 0.004 + (dungeon ? 0.05 : 0.0);
            // An elite's rare band is 1.0, so every draw that misses the higher bands lands on
            // Rare and elites never drop Common.
            double rare = elite ? 1.0 : 0.22 + level * 0.008;
            if (r < celestial) return Rarity.Celestial;
            if (r < celestial + legendary) return Rarity.Legendary;
            if (r < celestial + legendary + epic) return Rarity.Epic;
            // Bosses never fall below Epic, whatever is left of the draw.
            if (boss) return Rarity.Epic;
            if (r < celestial + legendary + epic + rare) return Rarity.Rare;
            return Rarity.Common;
        }

        /// <summary><paramref name="plain"/>: sem efeitos extras — usado nas peças de conjunto (raridade
        /// é definida pelo conjunto, e os efeitos de set entram por cima).</summary>
        public static Item Equipment(System.Random rng, int level, Rarity rarity,
            ItemType? forceType = null, bool plain = false, bool noArcane = false)
        {
            // Draws type 0..4; the cast depends on ItemType's underlying values.
            var type = forceType ?? (ItemType)rng.Next(0, 5);
            var item = new Item { type = type, rarity = rarity, level = Mathf.Max(1, level) };
            // Starts at 1 so the look seed is never zero; it drives the arcane/leather rolls and
            // form picks.
            item.look = rng.Next(1, int.MaxValue);
            float mult = RarityInfo.StatMult[(byte)rarity];
            float L = item.level;
            string adj = Adjectives[(byte)rarity][rng.Next(4)];
            // Arsenal Arcano / couro: versão única sorteada pela semente do item. Não vale pras
            // peças de conjunto (plain) — mantêm a aparência dos sets — nem pra arma.
            bool arcane = !plain && !noArcane && (byte)type != 0 && EquipVisuals.RollArcane(item.look);
            // Leather is only rolled when arcane failed, so the two never combine.
            bool leather = !plain && !noArcane && !arcane && (byte)type != 0 && EquipVisuals.RollLeather(item.look);
            switch (type)
            {
                case ItemType.Weapon:
                    // AllowedWeapons, when set by a caller, restricts the pick; otherwise a
                    // classic weapon is drawn.
                    item.weaponType = AllowedWeapons != null && AllowedWeapons.Length > 0 ? AllowedWeapons[rng.Next(AllowedWeapons.Length)] : WeaponRegistry.RandomClassic(rng);
                    // Weapon id 24 is the shield: it gets def/hp, with no atk, crit or aspd.
                    if (item.weaponType == 24)
                    {
                        // Escudo: defensivo, sem dano (DEF/HP fixo)
                        item.def = (0.03f + 0.004f * L) * mult;
                        item.hp = (0.04f + 0.005f * L) * mult;
                        item.sockets = RarityInfo.Sockets[(byte)rarity];
                        item.name = WeaponBase[item.weaponType] + " " + adj;
                    }
                    else
                    {
                        item.atk = (0.050f + 0.012f * L) * mult;
                        // Example: a rarity 3 weapon gets 0.03 * (0.5..1.5) = 1.5%..4.5% crit.
                        if ((byte)rarity >= 1) item.crit = 0.01f * (byte)rarity * (float)(0.5 + rng.NextDouble());
                        // raridade maior sobe a chance da arma vir com vel. de ataque extra
                        if (rng.NextDouble() < 0.45 + 0.08 * (byte)rarity)
                            item.aspd = (0.03f + 0.0015f * L) * mult * (float)(0.6 + rng.NextDouble() * 0.6);
                        item.sockets = RarityInfo.Sockets[(byte)rarity];
                        string form = ItemStyle.FormName(item);
                        item.name = WeaponBase[item.weaponType] + (form.Length > 0 ? " " + form : "") + " " + adj;
                    }
                    break;
                case ItemType.Head:
                    // Celestial and above forces visual 5, while a Legendary has a 40% chance of
                    // visual 4; PickVisual otherwise.
                    item.visual = EquipVisuals.DropVisual(type, rarity >= Rarity.Celestial ? 5
                        : rarity == Rarity.Legendary && rng.NextDouble() < 0.4 ? 4
                        : EquipVisuals.PickVisual(rng, type, item.level), rarity);
                    // Arcane and leather overrides replace the visual chosen above.
                    if (arcane) item.visual = EquipVisuals.ArcaneVisual(type, item.look);
                    if (leather) item.visual = EquipVisuals.LeatherVisual(type, item.look);
                    item.def = (0.020f + 0.003f * L) * mult;
                    item.hp = (0.030f + 0.004f * L) * mult;
                    item.name = EquipVisuals.VisualName(type, item.visual) + " " + adj;
                    break;
                case ItemType.Chest:
                    item.visual = EquipVisuals.DropVisual(type, rarity >= Rarity.Celestial ? 4
                        : EquipVisuals.PickVisual(rng, type, item.level), rarity);
                    if (arcane) item.visual = EquipVisuals.ArcaneVisual(type, item.look);
                    if (leather) item.visual = EquipVisuals.LeatherVisual(type, item.look);
                    item.def = (0.030f + 0.004f * L) * mult;
                    item.hp = (0.060f + 0.008f * L) * mult;
                    item.name = EquipVisuals.VisualName(type, item.visual) + " " + adj;
                    break;
                case ItemType.Legs:
                    item.visual = rarity >= Rarity.Celestial ? 3 : EquipVisuals.PickVisual(rng, type, item.level);
                    if (arcane) item.visual = EquipVisuals.ArcaneVisual(type, item.look);
                    if (leather) item.visual = EquipVisuals.LeatherVisual(type, item.look);
                    item.def = (0.015f + 0.002f * L) * mult;
                    item.speed = (0.020f + 0.002f * L) * mult;
                    item.name = EquipVisuals.VisualName(type, item.visual) + " " + adj;
                    break;
                default:
                    item.visual = EquipVisuals.DropVisual(ItemType.Back, rarity >= Rarity.Celestial ? 3
                        : EquipVisuals.PickVisual(rng, ItemType.Back, item.level), rarity);
                    if (arcane) item.visual = EquipVisuals.ArcaneVisual(ItemType.Back, item.look);
                    if (leather) item.visual = EquipVisuals.LeatherVisual(ItemType.Back, item.look);
                    item.crit = (0.012f + 0.0015f * L) * mult;
                    item.cdr = (0.015f + 0.0015f * L) * mult;
                    if (rng.NextDouble() < 0.35) item.aspd = (0.020f + 0.001f * L) * mult;
                    item.name = EquipVisuals.VisualName(ItemType.Back, item.visual) + " " + adj;
                    break;
            }
            // Set pieces (plain) skip the archetype bonuses here; BossSetPiece applies them itself
            // afterwards.
            if (!plain && (byte)type != 0)
            {
                ArmorArchetype(item, L, mult);
                // Arcane/leather names are set after the archetype, replacing the name built in
                // the switch.
                if (arcane) item.name = EquipVisuals.ArcName(item);
                if (leather) item.name = EquipVisuals.LeaName(item);
            }
            return item;
        }

        /// <summary>Arquétipo de armadura: conforme a classe do visual, soma bônus secundários
        /// coerentes — conjurador ganha habilidade e recarga, tank ganha defesa, vida e um pouco
        /// de dano, guerreiro ganha crítico e vel. de ataque.</summary>
        public static void ArmorArchetype(Item it, float L, float m)
        {
            // Classes other than 1..3 add nothing.
            switch (EquipVisuals.ArmorClass(it))
            {
                case 1: // conjurador: habilidade + recarga
                    switch (it.type)
                    {
                        case ItemType.Head:
                            it.skill = (0.020f + 0.0025f * L) * m;
                            it.cdr += (0.010f + 0.0008f * L) * m;
                            break;
                        case ItemType.Chest:
                            it.skill = (0.025f + 0.003f * L) * m;
                            it.cdr += (0.012f + 0.001f * L) * m;
                            break;
                        case ItemType.Legs:
                            it.skill = (0.015f + 0.002f * L) * m;
                            it.cdr += (0.008f + 0.0006f * L) * m;
                            break;
                        default:
                            it.skill = (0.020f + 0.0025f * L) * m;
                            // Back already has cdr from Equipment, so the caster bonus scales it
                            // instead of adding a flat amount.
                            it.cdr *= 1.25f;
                            break;
                    }
                    break;
                case 2: // tank: mais defesa e vida
                    // Tank replaces atk outright; armor has no atk before this, so nothing is
                    // lost.
                    it.def *= 1.3f;
                    it.hp *= 1.2f;
                    switch (it.type)
                    {
                        case ItemType.Head: it.atk = (0.008f + 0.001f * L) * m; break;
                        case ItemType.Chest: it.atk = (0.012f + 0.0015f * L) * m; break;
                        default: it.atk = (0.006f + 0.001f * L) * m; break;
                    }
                    break;
                case 3: // guerreiro: eixo = vel. de ataque + crítico
                    switch (it.type)
                    {
                        case ItemType.Head:
                            it.crit += (0.008f + 0.0006f * L) * m;
                            it.aspd += (0.010f + 0.0008f * L) * m;
                            break;
                        case ItemType.Chest:
                            it.crit += (0.008f + 0.0007f * L) * m;
                            it.aspd += (0.020f + 0.0015f * L) * m;
                            break;
                        case ItemType.Back:
                            it.crit += (0.006f + 0.0005f * L) * m;
                            it.aspd += (0.012f + 0.0008f * L) * m;
                            break;
                        default:
                            it.crit += (0.006f + 0.0005f * L) * m;
                            it.aspd += (0.015f + 0.001f * L) * m;
                            break;
                    }
                    break;
            }
        }

        /// <summary>Runa solta (drop de mob/mina/baú). <paramref name="el"/> = NONE sorteia elemento ou atributo.</summary>
        public static Item Rune(System.Random rng, int level, Rarity rarity, Element el = Element.None)
        {
            if (el == Element.None)
            {
                // Half of unspecified runes become attribute runes, built elsewhere and returned
                // as is.
                if (rng.NextDouble() < 0.5)
                    return RuneCraft.DropStatRune(rng, level, rarity);
                // Elements 1..7; 0 is None and never comes out of this draw.
                el = (Element)rng.Next(1, 8);
            }
            float mult = RarityInfo.StatMult[(byte)rarity];
            return new Item
            {
                type = ItemType.Rune,
                rarity = rarity,
                level = level,
                element = el,
                power = Mathf.Clamp01((0.12f + level * 0.006f) * mult * (0.85f + (float)rng.NextDouble() * 0.3f)),
                name = "Runa de " + Elements.Names[(byte)el] + " " + Adjectives[(byte)rarity][rng.Next(4)],
            };
        }

        /// <summary>Peça do conjunto do Rei Dragão: sempre lendária (ou celestial), com nome próprio e
        /// um bônus de atributo contínuo. O slot sorteado define o visual (cabeça/peitoral/pernas/costas).</summary>
        public static Item DragonPiece(System.Random rng, int level, int pieceType = -1)
        {
            // Celestial 15%, Legendary otherwise.
            var rarity = rng.NextDouble() < 0.15 ? Rarity.Celestial : Rarity.Legendary;
            var type = (ItemType)(pieceType >= 0 ? pieceType : rng.Next(0, 5));
            // plain so the set bonus below is the only extra; the switch then sets the fixed
            // dragon visuals.
            var item = Equipment(rng, level, rarity, type, plain: true);
            item.set = "dragon";
            // bônus: +25% nos atributos principais
            float bonusMult = 1.25f;
            item.atk *= bonusMult; item.def *= bonusMult; item.hp *= bonusMult;
            item.crit *= bonusMult; item.speed *= bonusMult; item.cdr *= bonusMult; item.aspd *= bonusMult;
            switch (type)
            {
                case ItemType.Weapon:
                    item.name = WeaponBase[item.weaponType] + " do Dragão do Trovão";
                    item.crit = Mathf.Max(item.crit, 0.06f);
                    // Raises sockets only if the rarity gave fewer than 2.
                    item.sockets = Mathf.Max(item.sockets, 2);
                    break;
                case ItemType.Head: item.visual = 6; item.name = HeadNames[6]; break;
                case ItemType.Chest: item.visual = 5; item.name = ChestNames[5]; break;
                case ItemType.Legs: item.visual = 4; item.name = LegsNames[4]; break;
                default:
                    item.visual = 4;
                    // Only the Celestial back uses the named entry from BackNames.
                    item.name = rarity == Rarity.Celestial ? BackNames[4] : "Capa de Raijorn";
                    item.crit += 0.03f;
                    break;
            }
            return item;
        }

        /// <summary>Peça do conjunto Primordial (Colosso): sempre celestial, crit base alto, com bônus
        /// +45% em todos os atributos — o set mais raro do jogo, comparável só com o Mito.</summary>
        public static Item ColossusPiece(System.Random rng, ItemType type, int weaponType = -1)
        {
            // AllowedWeapons is static, so it is swapped for the call and restored right after.
            int[] prev = AllowedWeapons;
            if (type == ItemType.Weapon && weaponType >= 0) AllowedWeapons = new[] { weaponType };
            // Always level 50, whatever the caller's level.
            var item = Equipment(rng, 50, Rarity.Celestial, type, plain: true);
            AllowedWeapons = prev;
            item.set = "colossus";
            float bonusMult = 1.45f;
            item.atk *= bonusMult; item.def *= bonusMult; item.hp *= bonusMult;
            item.crit *= bonusMult; item.speed *= bonusMult; item.cdr *= bonusMult; item.aspd *= bonusMult;
            switch (type)
            {
                case ItemType.Weapon:
                    item.name = WeaponBase[item.weaponType] + " Primordial";
                    item.crit = Mathf.Max(item.crit, 0.080f);
                    item.sockets = 3;
                    break;
                case ItemType.Head: item.name = "Elmo Primordial"; break;
                case ItemType.Chest: item.name = "Couraça Primordial"; break;
                case ItemType.Legs: item.name = "Grevas Primordiais"; break;
                default:
                    item.name = "Asas Primordiais";
                    item.crit += 0.040f;
                    break;
            }
            return item;
        }

        /// <summary>Peça do conjunto Mítico: sempre MÍTICA, com nome e visual próprios do conjunto
        /// sorteado (ou do conjunto pedido).</summary>
        public static Item MythicPiece(System.Random rng, int level, ItemType type, int weaponType = -1, string set = null)
        {
            // Mythic sets have no rune piece, so a rune request becomes a weapon.
            if (type == ItemType.Rune) type = ItemType.Weapon;
            set = MythicSets.Pick(rng, set);
            int[] prev = AllowedWeapons;
            if (type == ItemType.Weapon && weaponType >= 0) AllowedWeapons = new[] { weaponType };
            Item item;
            // finally restores AllowedWeapons even if generation throws.
            try { item = Equipment(rng, Mathf.Max(1, level), Rarity.Mythic, type, plain: true); }
            finally { AllowedWeapons = prev; }

            item.set = set;
            if (type == ItemType.Weapon)
            {
                // crit base mínimo garantido (foco)
                if (item.weaponType != 24) item.crit = Mathf.Max(item.crit, 0.080f);
                item.sockets = RarityInfo.Sockets[(byte)Rarity.Mythic];
                // Clamped because weaponType may come from the caller through AllowedWeapons.
                item.name = WeaponBase[Mathf.Clamp(item.weaponType, 0, WeaponBase.Length - 1)] + MythicSets.Suffix(set);
            }
            else
            {
                item.visual = EquipVisuals.MythicVisualFor(type, set); // visual próprio do set
                item.name = MythicSets.PieceName(type, set);
            }
            return item;
        }

        /// <summary>Peça de um conjunto de CHEFE: armadura lendária sem efeitos extras, com visual e nome
        /// próprios do chefe e +15% em todos os atributos. <paramref name="set"/>: índice do conjunto
        /// (0-4) ou -1 pra sortear.</summary>
        public static Item BossSetPiece(System.Random rng, int level, int set = -1, ItemType? type = null)
        {
            // Out-of-range indexes are redrawn, so set is always 0..4 past this line.
            if (set < 0 || set >= 5) set = rng.Next(5);
            ItemType t = type ?? (ItemType)rng.Next(1, 5);
            // Boss sets are armor only; a weapon or rune request becomes a chest.
            if (t == ItemType.Weapon || t == ItemType.Rune) t = ItemType.Chest;
            // raridade fixa (lendária) — aparência vem do visual do boss (EquipVisuals.BossVisualFor).
            var item = Equipment(rng, Mathf.Max(1, level), Rarity.Legendary, t, plain: true);
            item.set = "boss_" + BossSets.Ids[set];
            item.visual = EquipVisuals.BossVisualFor(t, set); // visual próprio do boss
            // Equipment skipped the archetype because of plain; it is applied here, before the 15%
            // bonus so the bonus covers it too.
            ArmorArchetype(item, item.level, RarityInfo.StatMult[(byte)Rarity.Legendary]);
            item.atk = item.atk * 1.15f; item.def = item.def * 1.15f; item.hp = item.hp * 1.15f; item.crit = item.crit * 1.15f; item.speed = item.speed * 1.15f; item.cdr = item.cdr * 1.15f; item.aspd = item.aspd * 1.15f; item.skill = item.skill * 1.15f;
            item.name = BossSets.PieceName(set, t);
            return item;
        }

        /// <summary>Arma inicial comum, de nível 1, com um pouco de dano.</summary>
        public static Item Starter(int weaponType) => new Item
        {
            type = ItemType.Weapon,
            weaponType = weaponType,
            rarity = Rarity.Common,
            level = 1,
            atk = 0.02f,
            name = WeaponBase[weaponType] + " de Treino",
        };

        public static int[] AllowedWeapons;

        /// <summary>Corrige o nome de armas antigas da postura de lâminas duplas: nomes que começam com
        /// "Adagas" ou "Lâminas Gêmeas" passam a começar com "Lâminas Duplas". Retorna se trocou.
        /// NÃO regenera Look/estilo: aparência e efeitos continuam os do item que caiu.</summary>
        public static bool FixLegacyName(Item it)
        {
            // Only weapons of stance 11 with a name are renamed; everything else returns false
            // unchanged.
            if (it == null || it.type != ItemType.Weapon || string.IsNullOrEmpty(it.name)) return false;
            if (Jobs.StanceId(it.weaponType) != 11) return false;
            if (it.name.StartsWith("Adagas"))
            {
                // Substring(6) keeps the rest after "Adagas", e.g. "Adagas Afiado" becomes
                // "Lâminas Duplas Afiado".
                it.name = "Lâminas Duplas" + it.name.Substring(6);
                return true;
            }

            if (it.name.StartsWith("Lâminas Gêmeas"))
            {
                // 14 is the length of "Lâminas Gêmeas".
                it.name = "Lâminas Duplas" + it.name.Substring(14);
                return true;
            }

            return false;
        }

        /// <summary>Pó devolvido ao desmontar um item: cresce com raridade e nível; armas rendem 50% a mais.</summary>
        public static int SalvageDust(Item it)
        {
            int R = (byte)it.rarity;
            float w = it.type == ItemType.Weapon ? 1.5f : 1f;
            // Example: a rarity 2, level 20 weapon gives (2 + 12 + 4 + 5) * 1.5 = 34.5, rounded to
            // 34 (Mathf rounds halves to even).
            return Mathf.RoundToInt((2 + R * R * 3 + R * 2 + it.level / 4f) * w);
        }

        /// <summary>Ouro devolvido ao desmontar um item.</summary>
        public static int SalvageGold(Item it)
        {
            int R = (byte)it.rarity;
            // Example: rarity 1, level 10 armor gives 8 + 60 + 40 = 108.
            return Mathf.RoundToInt((8 + it.level * 3 * (1 + R) + R * R * 40) * (it.type == ItemType.Weapon ? 1.5f : 1f));
        }

        /// <summary>Minério devolvido ao desmontar um equipamento: o tier depende do nível do item e sobe
        /// um a partir de lendário. Retorna o id do mat (-1 pra runas) e a quantidade.</summary>
        public static int SalvageOre(Item it, out int count)
        {
            count = 0;
            if (it.type == ItemType.Rune) return -1; // runas não viram minério
            int R = (byte)it.rarity;
            // Example: level 20 Legendary is 2 + 1 = tier 3, i.e. Silver (id 14 is tier 2, so
            // tiers here are offsets from Copper).
            int tier = Mathf.Clamp(it.level / 8 + (R >= (byte)Rarity.Legendary ? 1 : 0), 0, 6);
            // level / 15 is integer division, so only every full 15 levels adds one.
            count = Mathf.RoundToInt((1 + R + it.level / 15) * (it.type == ItemType.Weapon ? 1.5f : 1f));
            return 12 + tier; // Cobre..Celestium (12..18)
        }
    }
}
