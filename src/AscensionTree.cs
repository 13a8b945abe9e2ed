/*
 * Holds the data and rules of a per-class ascension chart. Each class has eleven nodes whose ranks
 * live in WorldSave.ascRanks, and its ascension XP is stored in WorldSave.ascXpW. XP enters
 * through GainXp for the active class. AscLevel turns stored XP into a level of 0..30, each level
 * grants one point, and CanTake/Take spend those points on nodes. Totals sums node bonuses by
 * stat, and Apply folds them into a Fighter's multipliers and skill damage. Migrate converts saves
 * with ascVer below 1 and runs first in GainXp and Apply, while Fix resizes or remaps the rank
 * array before every rank read or write.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Ascension chart. Reaching level 30 in a class opens that class's Ascension: stat nodes, a class capstone and a Supreme skill
    /// </summary>
    public static class AscensionTree
    {
        /// <summary>
        /// Width of each class's block in ascRanks: class w, node n sits at index w * NodesPer + n,
        /// so changing this reshapes every save's rank array. Fix only remaps from the six-wide
        /// layout.
        /// </summary>
        public const int NodesPer = 11;
        // Node layout: 0 Awaken; 1..3 class stats; 4 skill damage; 5 capstone; 6..8 general stats; 9 Domínio Supremo; 10 Supreme Ascendida
        private static readonly int[] Ranks = { 3, 3, 3, 3, 3, 1, 3, 3, 3, 4, 1 };
        public const int RankMax = 3;
        /// <summary>
        /// Points that must already be spent in the class before the capstone node (NodeCap) can be
        /// taken; CanTake checks it.
        /// </summary>
        public const int CapNeed = 10;
        /// <summary>
        /// Spent points required before the Supreme node. Domínio needs the Supreme node first, so
        /// it effectively needs this many as well.
        /// </summary>
        public const int SupremeNeed = 15;
        public const int MaxPoints = 30;     // level 31..60
        /// <summary>
        /// Number of ascension XP levels. AscLevel never returns more than this, and PointsTotal
        /// turns each level into one point.
        /// </summary>
        public const int AscLevels = 30;
        public const int NodeCap = 5;
        public const int NodeDominio = 9;
        public const int NodeSupreme = 10;
        /// <summary>
        /// The node index is clamped to 0..NodeSupreme before the rank limit is read, so an
        /// out-of-range node reports the limit of node 0 or of the Supreme node.
        /// </summary>
        public static int MaxRank(int node) => Ranks[Mathf.Clamp(node, 0, NodeSupreme)];

        /// <summary>
        /// One stat bonus: the stat it raises and its amount per rank as a fraction. For example
        /// 0.04 is shown as 4% and is added rank times into Totals.
        /// </summary>
        public struct Fx
        {
            public AscStat s;
            public float v;
            public Fx(AscStat s, float v)
            {
                this.s = s;
                this.v = v;
            }
        }

        // nodes 1..3, per class: one bonus each
        private static readonly Fx[][] Mid =
        {
            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.CritMult, 0.15f), new Fx(AscStat.AtkSpd, 0.06f) },
            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Knock, 0.15f), new Fx(AscStat.Execute, 0.06f) },
            new[] { new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.UltGain, 0.10f), new Fx(AscStat.Chain, 0.05f) },

            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Move, 0.03f) },
            new[] { new Fx(AscStat.AtkSpd, 0.07f), new Fx(AscStat.Crit, 0.03f), new Fx(AscStat.Move, 0.03f) },
            new[] { new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.Chain, 0.06f), new Fx(AscStat.UltGain, 0.10f) },

            new[] { new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Lifesteal, 0.02f), new Fx(AscStat.Hp, 0.06f) },
            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.Execute, 0.07f), new Fx(AscStat.Move, 0.03f) },
            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Execute, 0.06f), new Fx(AscStat.Lifesteal, 0.02f) },

            new[] { new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Chain, 0.05f), new Fx(AscStat.Crit, 0.03f) },
            new[] { new Fx(AscStat.Crit, 0.03f), new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.CritMult, 0.12f) },
            new[] { new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.Move, 0.04f) },

            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Regen, 0.006f), new Fx(AscStat.Taken, 0.04f) },
            new[] { new Fx(AscStat.Hp, 0.1f), new Fx(AscStat.Taken, 0.05f), new Fx(AscStat.Knock, 0.2f) },
            new[] { new Fx(AscStat.Regen, 0.008f), new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.Hp, 0.07f) },

            new[] { new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.UltGain, 0.12f), new Fx(AscStat.Move, 0.04f) },
            new[] { new Fx(AscStat.Chain, 0.06f), new Fx(AscStat.AtkSpd, 0.05f), new Fx(AscStat.Move, 0.04f) },
            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.Chain, 0.05f), new Fx(AscStat.UltGain, 0.1f) },

            new[] { new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.UltGain, 0.1f), new Fx(AscStat.Chain, 0.05f) },
            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Execute, 0.06f), new Fx(AscStat.Lifesteal, 0.02f) },
            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Execute, 0.06f), new Fx(AscStat.Lifesteal, 0.02f) },

            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Execute, 0.06f), new Fx(AscStat.Lifesteal, 0.02f) },
            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Execute, 0.06f), new Fx(AscStat.Lifesteal, 0.02f) },
            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Execute, 0.06f), new Fx(AscStat.Lifesteal, 0.02f) },
            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Execute, 0.06f), new Fx(AscStat.Lifesteal, 0.02f) },

            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Knock, 0.15f), new Fx(AscStat.Execute, 0.06f) },
            new[] { new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.UltGain, 0.1f), new Fx(AscStat.Chain, 0.05f) },
            new[] { new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.UltGain, 0.1f), new Fx(AscStat.Chain, 0.05f) },

            new[] { new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.UltGain, 0.1f), new Fx(AscStat.Chain, 0.05f) },
            new[] { new Fx(AscStat.Hp, 0.08f), new Fx(AscStat.Regen, 0.006f), new Fx(AscStat.Taken, 0.04f) },
            new[] { new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Lifesteal, 0.02f), new Fx(AscStat.Hp, 0.06f) },
            new[] { new Fx(AscStat.Regen, 0.008f), new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.Hp, 0.07f) },
            new[] { new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.Move, 0.04f) },
            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.Execute, 0.07f), new Fx(AscStat.Move, 0.03f) },
            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.CritMult, 0.15f), new Fx(AscStat.AtkSpd, 0.06f) },
            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Move, 0.03f) },
            new[] { new Fx(AscStat.AtkSpd, 0.07f), new Fx(AscStat.Crit, 0.03f), new Fx(AscStat.Move, 0.03f) },
            new[] { new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Chain, 0.05f), new Fx(AscStat.Crit, 0.03f) },
            new[] { new Fx(AscStat.Cdr, 0.04f), new Fx(AscStat.UltGain, 0.12f), new Fx(AscStat.Move, 0.04f) },
            new[] { new Fx(AscStat.Chain, 0.06f), new Fx(AscStat.AtkSpd, 0.05f), new Fx(AscStat.Move, 0.04f) },
            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.Chain, 0.05f), new Fx(AscStat.UltGain, 0.1f) },
            new[] { new Fx(AscStat.Crit, 0.04f), new Fx(AscStat.AtkSpd, 0.06f), new Fx(AscStat.Dmg, 0.04f) },
        };
        /// <summary>
        /// Clamps a class index into the rows of Mid. The same clamped index is used for Cap and
        /// CapName, so those tables need at least as many rows.
        /// </summary>
        private static int W(int w) => Mathf.Clamp(w, 0, Mid.Length - 1);

        // capstone: three bonuses per class
        public static int Count => 42;
        /// <summary>
        /// Nodes per class in the older rank layout; Fix uses it to spot and remap arrays saved
        /// with six slots per class.
        /// </summary>
        private const int OldNodesPer = 6;
        /// <summary>
        /// Capstone node names, one per class, read through W in NodeName.
        /// </summary>
        private static readonly string[] CapName =
        {
            "Lâmina do Céu Partido", "Fúria do Titã", "Tomo Proibido", "Olho do Falcão Celeste", "Tambor Infinito", "Coração dos Elementos", "Punho do Dragão Ascendido",
            "Sombra Sem Rosto", "Ira do Colosso", "Tempestade de Virotes", "Espada Astral", "Mil Facadas", "Julgamento Divino", "Bastião Eterno", "Graça da Aurora", "Balada Lendária",
            "Dança Orbital", "Carta do Destino", "Zênite Absoluto",
            "Passo do Viajante",
            "Lâmina Fiel", "Lâmina Imensa", "Ponta Certeira", "Lança do Horizonte", "Muralha", "Terremoto", "Cajado Primordial", "Tomo Eterno", "Orbe Absoluto",
            "Julgamento Divino", "Punho do Dragão Ascendido", "Graça da Aurora", "Mil Facadas", "Sombra Sem Rosto", "Lâmina do Céu Partido", "Olho do Falcão Celeste", "Tambor Infinito",
            "Tempestade de Virotes", "Balada Lendária", "Dança Orbital", "Carta do Destino",
            "Sangue de Dragão"
        };
        /// <summary>
        /// Capstone bonuses, one row of three per class. All three apply together once the single
        /// rank of NodeCap is taken.
        /// </summary>
        private static readonly Fx[][] Cap =
        {
            new[] { new Fx(AscStat.Crit, 0.08f), new Fx(AscStat.CritMult, 0.35f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Hp, 0.15f), new Fx(AscStat.Taken, 0.08f) },
            new[] { new Fx(AscStat.SkillDmg, 0.30f), new Fx(AscStat.Cdr, 0.08f), new Fx(AscStat.UltDmg, 0.25f) },
            new[] { new Fx(AscStat.CritMult, 0.40f), new Fx(AscStat.Dmg, 0.10f), new Fx(AscStat.Crit, 0.05f) },
            new[] { new Fx(AscStat.AtkSpd, 0.20f), new Fx(AscStat.Dmg, 0.10f), new Fx(AscStat.Lifesteal, 0.03f) },
            new[] { new Fx(AscStat.SkillDmg, 0.30f), new Fx(AscStat.Chain, 0.10f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.AtkSpd, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.Execute, 0.15f), new Fx(AscStat.CritMult, 0.30f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.Dmg, 0.18f), new Fx(AscStat.Hp, 0.12f), new Fx(AscStat.Knock, 0.30f) },
            new[] { new Fx(AscStat.AtkSpd, 0.15f), new Fx(AscStat.Chain, 0.10f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.SkillDmg, 0.25f), new Fx(AscStat.Crit, 0.06f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.AtkSpd, 0.15f), new Fx(AscStat.CritMult, 0.30f), new Fx(AscStat.Execute, 0.08f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Lifesteal, 0.04f), new Fx(AscStat.Hp, 0.12f) },
            new[] { new Fx(AscStat.Taken, 0.12f), new Fx(AscStat.Hp, 0.20f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.SkillDmg, 0.30f), new Fx(AscStat.Regen, 0.015f), new Fx(AscStat.Cdr, 0.08f) },
            new[] { new Fx(AscStat.SkillDmg, 0.25f), new Fx(AscStat.UltGain, 0.25f), new Fx(AscStat.Hp, 0.10f) },
            new[] { new Fx(AscStat.Chain, 0.12f), new Fx(AscStat.Dmg, 0.12f), new Fx(AscStat.AtkSpd, 0.10f) },
            new[] { new Fx(AscStat.Crit, 0.08f), new Fx(AscStat.CritMult, 0.30f), new Fx(AscStat.UltDmg, 0.30f) },
            new[] { new Fx(AscStat.SkillDmg, 0.30f), new Fx(AscStat.UltDmg, 0.30f), new Fx(AscStat.Cdr, 0.06f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Hp, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Hp, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Hp, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Hp, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Hp, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Hp, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Hp, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.SkillDmg, 0.30f), new Fx(AscStat.Cdr, 0.08f), new Fx(AscStat.UltDmg, 0.25f) },
            new[] { new Fx(AscStat.SkillDmg, 0.30f), new Fx(AscStat.Cdr, 0.08f), new Fx(AscStat.UltDmg, 0.25f) },
            new[] { new Fx(AscStat.SkillDmg, 0.30f), new Fx(AscStat.Cdr, 0.08f), new Fx(AscStat.UltDmg, 0.25f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.Lifesteal, 0.04f), new Fx(AscStat.Hp, 0.12f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.AtkSpd, 0.12f), new Fx(AscStat.Taken, 0.06f) },
            new[] { new Fx(AscStat.SkillDmg, 0.30f), new Fx(AscStat.Regen, 0.015f), new Fx(AscStat.Cdr, 0.08f) },
            new[] { new Fx(AscStat.AtkSpd, 0.15f), new Fx(AscStat.CritMult, 0.30f), new Fx(AscStat.Execute, 0.08f) },
            new[] { new Fx(AscStat.Execute, 0.15f), new Fx(AscStat.CritMult, 0.30f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.Crit, 0.08f), new Fx(AscStat.CritMult, 0.35f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.CritMult, 0.40f), new Fx(AscStat.Dmg, 0.10f), new Fx(AscStat.Crit, 0.05f) },
            new[] { new Fx(AscStat.AtkSpd, 0.20f), new Fx(AscStat.Dmg, 0.10f), new Fx(AscStat.Lifesteal, 0.03f) },
            new[] { new Fx(AscStat.AtkSpd, 0.15f), new Fx(AscStat.Chain, 0.10f), new Fx(AscStat.Dmg, 0.10f) },
            new[] { new Fx(AscStat.SkillDmg, 0.25f), new Fx(AscStat.UltGain, 0.25f), new Fx(AscStat.Hp, 0.10f) },
            new[] { new Fx(AscStat.Chain, 0.12f), new Fx(AscStat.Dmg, 0.12f), new Fx(AscStat.AtkSpd, 0.10f) },
            new[] { new Fx(AscStat.Crit, 0.08f), new Fx(AscStat.CritMult, 0.30f), new Fx(AscStat.UltDmg, 0.30f) },
            new[] { new Fx(AscStat.Dmg, 0.15f), new Fx(AscStat.AtkSpd, 0.12f), new Fx(AscStat.CritMult, 0.25f) },
        };

        /// <summary>
        /// Node names indexed by the integer value of the node's first stat, not by node number.
        /// Every AscStat used in Mid or in the fixed nodes must therefore be below this array's
        /// length.
        /// </summary>
        private static readonly string[] StatNodeName =
        {
            "Despertar", "Corpo Ascendido", "Olhar Mortal", "Golpe Devastador", "Ritmo Celestial",
            "Mente Acelerada", "Pele Celestial", "Sede de Batalha", "Passos de Vento", "Fluxo Vital",
            "Instinto Executor", "Alma em Chamas", "Técnica Ascendida", "Clímax Ascendido",
            "Eco Encadeado", "Postura Inabalável"
        };
        /// <summary>
        /// Icon keys indexed the same way as StatNodeName; NodeIcon reads it for nodes below
        /// NodeDominio.
        /// </summary>
        public static readonly string[] StatIcon = { "espadas", "cura", "certeiro", "mil cortes", "dança", "selo", "escudo", "vampír", "veloz", "cura", "golpe fatal", "meteoro", "feitiço", "meteoro", "corrente", "escudo" };

        /// <summary>
        /// Ascended class titles by class index, used when the index falls inside this array.
        /// </summary>
        private static readonly string[] AscClass =
        {
            "Kensei", "Titã", "Necromante", "Sentinela Celeste", "Fora da Lei", "Arquimago", "Mestre Dragão", "Ceifador",
            "Berserker", "Franco-Atirador", "Lâmina Astral", "Sombra", "Inquisidor", "Colosso", "Sumo Sacerdote", "Virtuoso",
            "Valsa de Aço", "Oráculo", "Arauto do Vazio"
        };
        /// <summary>
        /// Feminine titles matched position by position with AscClass, so both arrays must keep the
        /// same order and this one at least the same length.
        /// </summary>
        private static readonly string[] AscClassF =
        {
            "Kensei", "Titânide", "Necromante", "Sentinela Celeste", "Fora da Lei", "Arquimaga", "Mestra Dragão", "Ceifadora",
            "Berserker", "Franco-Atiradora", "Lâmina Astral", "Sombra", "Inquisidora", "Colossa", "Suma Sacerdotisa", "Virtuosa",
            "Valsa de Aço", "Oráculo", "Arauta do Vazio"
        };
        // classes without an ascended name of their own fall back to the class name; 41 has its own
        public static string AscClassName(int w) { return AscClassName(w, WeaponRegistry.HeroFemale); }
        /// <summary>
        /// Resolves a title in three steps: the AscClass/AscClassF tables for indices inside them,
        /// a fixed pair for class 41, and otherwise WeaponRegistry.ClassName with a gendered
        /// suffix. A negative index also reaches the last step.
        /// </summary>
        public static string AscClassName(int w, bool fem)
        {
            if (w >= 0 && w < AscClass.Length) return fem ? AscClassF[w] : AscClass[w];
            if (w == 41) return fem ? "Dracônica" : "Dracônico";
            return WeaponRegistry.ClassName(w) + (fem ? " Ascendida" : " Ascendido");
        }

        public static bool HasSupreme(int w)
        {
            // The index is clamped to 0..41 before sampling. A null sample and an empty
            // SupremeName both count as having no Supreme skill.
            Weapon def = WeaponRegistry.Sample(Mathf.Clamp(w, 0, 41));
            return def != null && !string.IsNullOrEmpty(def.SupremeName);
        }
        public static string SupremeName(int w)
        {
            Weapon def = WeaponRegistry.Sample(Mathf.Clamp(w, 0, 41));
            // Falls back to the generic name when the class has no Supreme skill of its own, so
            // Describe and NodeName always get text.
            return def != null && !string.IsNullOrEmpty(def.SupremeName) ? def.SupremeName : "Suprema Ascendida";
        }
        /// <summary>
        /// True only when the class is ascended, has a Supreme skill and holds at least one rank in
        /// NodeSupreme.
        /// </summary>
        public static bool SupremeLearned(WorldSave s, int w) => Ascended(s, w) && HasSupreme(w) && Rank(s, w, NodeSupreme) > 0;
        /// <summary>
        /// Cooldown reduction from the Domínio node, 6% per rank. At its rank limit of 4 this gives
        /// 0.24.
        /// </summary>
        public static float DominioCdr(WorldSave s, int w) => 0.06f * Rank(s, w, NodeDominio);
        /// <summary>
        /// Damage bonus from Domínio, 8% per rank, so rank 2 gives 0.16. Neither value goes through
        /// Totals, because Effects lists nothing for this node.
        /// </summary>
        public static float DominioDmg(WorldSave s, int w) => 0.08f * Rank(s, w, NodeDominio);

        /// <summary>
        /// Returns the bonuses one rank of a node grants. The node must be 0..NodeSupreme, because
        /// nodes 1..3 index Mid[w][node - 1] directly.
        /// </summary>
        public static Fx[] Effects(int w, int node)
        {
            w = W(w);
            switch (node)
            {
                case 0: return new[] { new Fx(AscStat.Dmg, 0.06f) };
                case 4: return new[] { new Fx(AscStat.SkillDmg, 0.12f) };
                // Returns the Cap row array itself rather than a copy, so callers must not write
                // into the result.
                case NodeCap: return Cap[w];
                case 6: return new[] { new Fx(AscStat.Hp, 0.05f) };
                case 7: return new[] { new Fx(AscStat.CritMult, 0.10f) };
                case 8: return new[] { new Fx(AscStat.AtkSpd, 0.04f) };
                // Domínio and Supreme give no stat entries. Their numbers come from DominioCdr,
                // DominioDmg and the text in Describe.
                case NodeDominio: return new Fx[0];
                case NodeSupreme: return new Fx[0]; // numbers shown via Describe()
                // Nodes 1..3 pick the class's own mid bonus; for example node 2 for class 0 is
                // CritMult 0.15.
                default: return new[] { Mid[w][node - 1] };
            }
        }
        public static string NodeName(int w, int node)
        {
            switch (node)
            {
                case NodeCap: return CapName[W(w)];
                case 6: return "Vigor Ascendido";
                case 7: return "Fúria Ascendida";
                case 8: return "Ímpeto Ascendido";
                case NodeDominio: return "Domínio Supremo";
                case NodeSupreme: return SupremeName(w);
                // Only nodes 0..4 reach here, and each is named after its first stat, so node 0
                // takes the Dmg name and node 4 the SkillDmg name. Domínio and Supreme need their
                // own cases because Effects returns nothing for them, and [0] would fail.
                default: return StatNodeName[(int)Effects(w, node)[0].s];
            }
        }
        /// <summary>
        /// Nodes from NodeDominio up share one icon, which also keeps the [0] lookup away from
        /// their empty effect arrays.
        /// </summary>
        public static string NodeIcon(int w, int node) => node >= NodeDominio ? "celestial" : StatIcon[(int)Effects(w, node)[0].s];

        public static string StatText(AscStat s, float v)
        {
            // Fractions become whole percents by rounding: 0.04 gives 4, but 0.006 would give 1,
            // which is why Regen is formatted separately.
            int pct = Mathf.RoundToInt(v * 100f);
            switch (s)
            {
                case AscStat.Dmg: return "+" + pct + "% de dano";
                case AscStat.Hp: return "+" + pct + "% de vida máxima";
                case AscStat.Crit: return "+" + pct + "% de chance de crítico";
                case AscStat.CritMult: return "+" + pct + "% de dano crítico";
                case AscStat.AtkSpd: return "+" + pct + "% de velocidade de ataque";
                // Cdr and Taken are shown with a minus sign because they lower cooldowns and
                // incoming damage.
                case AscStat.Cdr: return "-" + pct + "% de recarga das habilidades";
                case AscStat.Taken: return "-" + pct + "% de dano recebido";
                case AscStat.Lifesteal: return "+" + pct + "% de roubo de vida";
                case AscStat.Move: return "+" + pct + "% de velocidade de movimento";
                // Regen keeps one decimal, so 0.006 reads as 0.6. ToString uses the current
                // culture, which decides the decimal separator.
                case AscStat.Regen: return "+" + (v * 100f).ToString("0.0") + "% de vida regenerada por segundo";
                case AscStat.Execute: return "+" + pct + "% de dano em inimigos com pouca vida";
                case AscStat.UltGain: return "+" + pct + "% de carga do ultimate";
                case AscStat.SkillDmg: return "+" + pct + "% de dano das habilidades";
                case AscStat.UltDmg: return "+" + pct + "% de dano do ultimate";
                case AscStat.Chain: return "+" + pct + "% de chance de acerto em cadeia";
                case AscStat.Knock: return "+" + pct + "% de resistência a empurrão";
            }
            // A stat with no case produces an empty line in Describe.
            return "";
        }
        public static string Describe(int w, int node)
        {
            // The Domínio text is fixed apart from the Supreme name. Its percent values mirror
            // DominioCdr and DominioDmg and must be kept in step with them by hand.
            if (node == NodeDominio) return "-6% de recarga e +8% de dano da " + SupremeName(w) + " por nível (máx. 4)\nPrecisa da Suprema Ascendida.";
            if (node == NodeSupreme)
            {
                // Sampled with W(w), which clamps to the same 0..41 range HasSupreme uses. def is
                // only read after HasSupreme returns true for that index.
                Weapon def = WeaponRegistry.Sample(W(w));
                if (!HasSupreme(w)) return "SUPREMA ASCENDIDA — em breve para esta classe.";
                return "SUPREMA ASCENDIDA (tecla X)\n" + def.SupremeDesc + "\nRecarga: " + Mathf.RoundToInt(def.SupremeCdMax) + " s (não carrega com golpes)\nPrecisa de " + SupremeNeed + " pontos gastos nesta classe.";
            }
            Fx[] opts = Effects(w, node);
            var sb = new System.Text.StringBuilder();
            // Each effect becomes its own line; for example the capstone of class 0 gives three
            // lines: crit chance, crit damage and damage.
            for (int i = 0; i < opts.Length; i++)
            {
                if (i > 0) sb.Append('\n');
                sb.Append(StatText(opts[i].s, opts[i].v));
            }
            // The per-rank suffix goes after the last line only and is skipped for the capstone.
            // Node 1 of class 0 reads "+4% de chance de crítico por nível (máx. 3)".
            if (node != NodeCap && MaxRank(node) > 1) sb.Append(" por nível (máx. " + MaxRank(node) + ")");
            return sb.ToString();
        }

        /// <summary>
        /// Cache for XpToMax; -1 means it has not been computed yet.
        /// </summary>
        private static int xpTo30 = -1;
        private static int XpToMax
        {
            get
            {
                // Sums WeaponXpFor over levels 1..29 once per run. Older saves count only weaponXp
                // above this total as ascension XP.
                if (xpTo30 < 0) { xpTo30 = 0; for (int l = 1; l < MaxPoints; l++) xpTo30 += WorldSave.WeaponXpFor(l); }
                return xpTo30;
            }
        }
        /// <summary>
        /// Base unit of ascension XP: the weapon XP cost at level 30, scaled per level by AscXpFor
        /// and OldAscXpFor.
        /// </summary>
        public static int XpPerPoint => WorldSave.WeaponXpFor(MaxPoints);

        public static bool Ascended(WorldSave s, int w)
        {
            // A null save or a negative index is never ascended, and indices above 30 count only
            // when WeaponRegistry.IsClassic accepts them. Both the reached-level check and the
            // separate AscBit flag must hold.
            if (s == null || w < 0 || (w > MaxPoints && !WeaponRegistry.IsClassic(w))) return false;
            return s.IsAscended(w) && s.AscBit(w);
        }
        /// <summary>
        /// The cost of ascension level k grows linearly. With XpPerPoint 1000, level 0 costs 3000,
        /// level 10 costs 6500 and level 29 costs 13150. The result is rounded to int before it is
        /// widened to long.
        /// </summary>
        public static long AscXpFor(int k) => Mathf.RoundToInt(XpPerPoint * (3f + 0.35f * k)); // v1 had 1 + 0.05k

        // XP progress inside the ascension (0 = fresh class, 30 = chart finished)
        public static int AscLevel(WorldSave s, int w, out float progress)
        {
            // progress stays 0 on every early return and at the top level, where there is no next
            // level to fill.
            progress = 0f;
            if (s == null || w < 0) return 0;
            // Saves not yet migrated still keep ascension XP inside weaponXp, so they are read
            // through the old curve.
            if (s.ascVer < 1 || s.ascXpW == null) return OldAscLevel(s, w, out progress);
            if (w >= s.ascXpW.Length) return 0;
            // ascXpW[w] holds the class's cumulative ascension XP; the level is found by
            // subtracting each level's cost in turn.
            long rem = s.ascXpW[w];
            if (rem <= 0) return 0;
            int k = 0;
            // Example with XpPerPoint 1000 and 7000 XP: 3000 is removed for level 0 and 3350 for
            // level 1. The remaining 650 is below level 2's cost of 3700, so it returns 2 with
            // progress of about 0.18.
            while (k < AscLevels && rem >= AscXpFor(k)) { rem -= AscXpFor(k); k++; }
            // At AscLevels the remainder is discarded, so XP past the last level never shows.
            if (k < AscLevels) progress = (float)rem / AscXpFor(k);
            return k;
        }
        // v1 save where the ascension XP was stored inside weaponXp minus XpToMax
        private static int OldAscLevel(WorldSave s, int w, out float progress)
        {
            progress = 0f;
            if (s == null || s.weaponXp == null || w < 0 || w >= s.weaponXp.Length) return 0;
            // Only XP beyond the sum of levels 1..29 counts, so a class below that total has
            // ascension level 0.
            long rem = s.weaponXp[w] - XpToMax;
            if (rem <= 0) return 0;
            int k = 0;
            while (k < AscLevels && rem >= OldAscXpFor(k)) { rem -= OldAscXpFor(k); k++; }
            if (k < AscLevels) progress = (float)rem / OldAscXpFor(k);
            return k;
        }
        /// <summary>
        /// Older, flatter curve: with XpPerPoint 1000, level 0 cost 1000 and level 10 cost 1500.
        /// </summary>
        private static long OldAscXpFor(int k) => Mathf.RoundToInt(XpPerPoint * (1f + 0.05f * k));
        // v1 saves that earned the ascension before this version: embed the XP inside ascXpW, pick the active one
        public static void Migrate(WorldSave s)
        {
            if (s == null) return;
            // Grows ascXpW to one slot per class while keeping existing values. This runs on every
            // call, even for already migrated saves.
            if (s.ascXpW == null || s.ascXpW.Length < Count)
            {
                long[] nx = new long[Count];
                if (s.ascXpW != null) System.Array.Copy(s.ascXpW, nx, Mathf.Min(s.ascXpW.Length, nx.Length));
                s.ascXpW = nx;
            }
            // The XP conversion below runs only once, because ascVer is set at the end and stops
            // it on later calls.
            if (s.ascVer >= 1) return;
            int first = -1;
            // Only ascended indices 0..30 are converted.
            for (int w = 0; w < Count && w <= MaxPoints; w++)
            {
                if (!Ascended(s, w)) continue;
                if (first < 0) first = w;
                float p;
                // Read through the old curve, since ascVer is still below 1 at this point.
                int lv = OldAscLevel(s, w, out p);
                long v = 0;
                for (int k = 0; k < lv; k++) v += AscXpFor(k);
                // Rebuilds XP so the same level and fraction hold on the new curve. Old level 2 at
                // 0.5 becomes AscXpFor(0) + AscXpFor(1) + half of AscXpFor(2).
                if (lv < AscLevels) v += (long)(p * AscXpFor(lv));
                s.ascXpW[w] = v;
            }
            // Keeps the active class if it is still valid. Otherwise it prefers the equipped
            // weapon's class, then the first converted class, or -1 when none is ascended.
            if (s.ascActive < 0 || !Ascended(s, s.ascActive)) s.ascActive = Ascended(s, s.weapon) ? s.weapon : first;
            s.ascVer = 1;
        }

        /// <summary>
        /// Returns the stored active class only while it is still ascended, else -1, so callers
        /// never act on a lapsed selection.
        /// </summary>
        public static int Active(WorldSave s) => s != null && s.ascActive >= 0 && Ascended(s, s.ascActive) ? s.ascActive : -1;
        public static int GainXp(WorldSave s, int amount)
        {
            int w = Active(s);
            if (w < 0 || amount <= 0) return 0;
            // Migrating before reading levels puts the save on the ascXpW path and sizes the
            // array, so the add below lands in the slot AscLevel reads.
            Migrate(s);
            float p;
            int before = AscLevel(s, w, out p);
            // A finished chart takes no more XP.
            if (before >= AscLevels) return 0;
            // The whole amount is added even when it crosses the last level; AscLevel caps the
            // result at AscLevels.
            s.ascXpW[w] += amount;
            int after = AscLevel(s, w, out p);
            // Returns the number of levels gained, so 2 before and 4 after returns 2. Each level
            // becomes one new point through PointsTotal.
            return after - before;
        }
        // displayed class level (1..60)
        public static int ShownLevel(WorldSave s, int w)
        {
            // Before ascension the class shows its weapon level; afterwards it shows 30 plus the
            // ascension level, giving 30..60.
            if (!Ascended(s, w)) return s.WeaponLevel(w);
            float p;
            return MaxPoints + AscLevel(s, w, out p);
        }
        /// <summary>
        /// One point per ascension level, capped at MaxPoints; a class that is not ascended has
        /// none.
        /// </summary>
        public static int PointsTotal(WorldSave s, int w)
        {
            if (!Ascended(s, w)) return 0;
            float p;
            return Mathf.Min(MaxPoints, AscLevel(s, w, out p));
        }
        /// <summary>
        /// Fraction toward the next ascension level, 0 at level 30. It does not check Ascended.
        /// </summary>
        public static float NextPointProgress(WorldSave s, int w)
        {
            float p;
            AscLevel(s, w, out p);
            return p;
        }

        public static void Fix(WorldSave s)
        {
            // Every class index up to Count gets a block of NodesPer slots.
            int need = Count * NodesPer;
            if (s.ascRanks == null || s.ascRanks.Length < need)
            {
                int[] n = new int[need];
                if (s.ascRanks != null)
                {
                    // A nonzero length that is a multiple of six and no longer than Count times
                    // six is read as the old six-slot layout; any other length is copied slot for
                    // slot. In the old layout, slot 7 (class 1, node 1) moves to 1 * 11 + 1 = 12,
                    // and nodes 6..10 of each class start at 0.
                    bool oldLayout = s.ascRanks.Length == 0 || s.ascRanks.Length % OldNodesPer != 0 || s.ascRanks.Length > Count * OldNodesPer ? false : true;
                    if (oldLayout)
                        for (int i = 0; i < s.ascRanks.Length; i++) n[(i / OldNodesPer) * NodesPer + (i % OldNodesPer)] = s.ascRanks[i];
                    else
                        for (int i = 0; i < s.ascRanks.Length && i < need; i++) n[i] = s.ascRanks[i];
                }
                // The array is replaced only when it was missing or short, so a correctly sized
                // array is kept as it is.
                s.ascRanks = n;
            }
        }
        /// <summary>
        /// The class is clamped by W but the node is not, so the node must be 0..10 to stay inside
        /// the class's block.
        /// </summary>
        public static int Rank(WorldSave s, int w, int node) { Fix(s); return s.ascRanks[W(w) * NodesPer + node]; }
        public static int Spent(WorldSave s, int w)
        {
            int t = 0;
            // Total points spent in the class, summed over all its nodes.
            for (int n = 0; n < NodesPer; n++) t += Rank(s, w, n);
            return t;
        }
        /// <summary>
        /// Floored at 0, so a save with more points spent than earned shows no free points rather
        /// than a negative count.
        /// </summary>
        public static int Free(WorldSave s, int w) => Mathf.Max(0, PointsTotal(s, w) - Spent(s, w));

        /// <summary>
        /// The checks run in a fixed order and the first failure fills why, so the message shown is
        /// the earliest unmet rule.
        /// </summary>
        public static bool CanTake(WorldSave s, int w, int node, out string why)
        {
            why = "";
            // Checks IsAscended and AscBit separately to tell a class below level 30 apart from
            // one that reached it but has not been ascended.
            if (!s.IsAscended(w)) { why = "A classe precisa chegar ao nível " + MaxPoints + " (agora: " + s.WeaponLevel(w) + ")"; return false; }
            if (!s.AscBit(w)) { why = "Nível " + MaxPoints + "! Ascenda a classe com o Ancião Elarion (Torre Celestial)"; return false; }
            int r = Rank(s, w, node);
            if (node == NodeSupreme && !HasSupreme(w)) { why = "Suprema Ascendida desta classe: em breve"; return false; }
            if (r >= MaxRank(node)) { why = "Nível máximo"; return false; }
            if (Free(s, w) <= 0) { why = "Sem pontos: suba a classe (1 ponto por nível, do 31 ao 60)"; return false; }
            // Awaken (node 0) gates every node except Domínio and Supreme, which have their own
            // gates below.
            if (node != 0 && node != NodeSupreme && node != NodeDominio && Rank(s, w, 0) == 0) { why = "Aprenda o Despertar primeiro"; return false; }
            // For example, with 9 points spent the capstone is refused; at 10 it opens, and the
            // Supreme node waits until 15.
            if (node == NodeCap && Spent(s, w) < CapNeed) { why = "Precisa de " + CapNeed + " pontos gastos nesta classe"; return false; }
            if (node == NodeSupreme && Spent(s, w) < SupremeNeed) { why = "Precisa de " + SupremeNeed + " pontos gastos nesta classe"; return false; }
            // Domínio needs at least one Supreme rank, and that rank itself needed 15 points
            // spent.
            if (node == NodeDominio && Rank(s, w, NodeSupreme) == 0) { why = "Aprenda a Suprema Ascendida primeiro"; return false; }
            return true;
        }
        /// <summary>
        /// Adds one rank with no checks, so callers must run CanTake first.
        /// </summary>
        public static void Take(WorldSave s, int w, int node) { Fix(s); s.ascRanks[W(w) * NodesPer + node]++; }
        public static void Reset(WorldSave s, int w)
        {
            Fix(s);
            // Zeroes every node of the class. This frees all its points, because Free is derived
            // from Spent.
            for (int n = 0; n < NodesPer; n++) s.ascRanks[W(w) * NodesPer + n] = 0;
        }

        // totals for the active class's ascension, by stat
        public static float[] Totals(WorldSave s, int w)
        {
            // One slot per stat, indexed by the stat's integer value. A class that is not ascended
            // returns all zeros.
            float[] t = new float[16];
            if (!Ascended(s, w)) return t;
            for (int node = 0; node < NodesPer; node++)
            {
                int r = Rank(s, w, node);
                if (r <= 0) continue;
                // Each node adds its per-rank values times its rank; class 0 node 1 at rank 3 adds
                // 0.12 crit chance. Domínio and Supreme add nothing here.
                foreach (Fx f in Effects(w, node)) t[(int)f.s] += f.v * r;
            }
            return t;
        }
        public static void Apply(WorldSave s, Fighter p)
        {
            if (p == null || s == null) return;
            // Migrate runs first, so the active class and its XP come from the converted save.
            Migrate(s);
            int w = Active(s);
            if (w < 0) return;
            float[] t = Totals(s, w);
            // Damage and max HP scale multiplicatively, and the other stats are added. Each call
            // changes the fighter's current values, so a second call on the same fighter applies
            // the bonuses again.
            p.damageMult *= 1f + t[(int)AscStat.Dmg];
            p.maxHp *= 1f + t[(int)AscStat.Hp];
            p.critChance += t[(int)AscStat.Crit];
            p.critMult += t[(int)AscStat.CritMult];
            p.atkSpeed += t[(int)AscStat.AtkSpd];
            // The cooldown multiplier is floored at 0.3: 1.0 with 0.12 Cdr gives 0.88, while
            // starting from 1.0 any Cdr total past 0.7 stops at 0.3.
            p.cooldownMult = Mathf.Max(0.3f, p.cooldownMult * (1f - t[(int)AscStat.Cdr]));
            // The damage-taken factor is floored at 0.4 before multiplying, so reductions beyond
            // 60% have no effect.
            p.damageTakenMult *= Mathf.Max(0.4f, 1f - t[(int)AscStat.Taken]);
            p.lifesteal += t[(int)AscStat.Lifesteal];
            p.moveMult += t[(int)AscStat.Move];
            p.regenPerSec += t[(int)AscStat.Regen];
            p.executeBonus += t[(int)AscStat.Execute];
            p.ultGainMult += t[(int)AscStat.UltGain];
            p.chainChance += t[(int)AscStat.Chain];
            // Knockback resistance is capped at 0.9.
            p.knockResist = Mathf.Min(0.9f, p.knockResist + t[(int)AscStat.Knock]);
            if (p.weapon != null)
            {
                // Skill damage is added to every poolDmg entry, and half of it also goes into
                // ultDmg on top of UltDmg itself. For example, 0.42 SkillDmg and 0.25 UltDmg add
                // 0.46 to ultDmg.
                for (int i = 0; i < p.weapon.poolDmg.Length; i++) p.weapon.poolDmg[i] += t[(int)AscStat.SkillDmg];
                p.weapon.ultDmg += t[(int)AscStat.UltDmg] + t[(int)AscStat.SkillDmg] * 0.5f;
            }
        }
    }
}
