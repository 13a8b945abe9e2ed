/*
 * Static tables and lookups for the character classes: class ids and their masculine and feminine
 * names, the weapon ids each class may use and how they are held, the active skills with each
 * class's buff, the talent trees, level caps and attribute texts. Skill lists and talent trees are
 * built on the first request and cached in static fields, so every later call returns the same
 * arrays. The simple-class tree is assembled from Skills, MainWeapons, ClassBuff and the per-class
 * description rows. SkillLevel and ShieldOf are delegates assigned from outside, and Learned, Lv
 * and HasShield each fall back to a fixed answer while they are null.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Classes do personagem: armas, habilidades, árvore de talentos e atributos.</summary>
    public static class Jobs
    {
        /// <summary>
        /// Class ids double as indices into Names, NamesF, others, otherTrees, OtherSkillNames,
        /// OtherDesc and OtherPassive, so they must stay 0..6; Count = 7 matches the length of each
        /// of those arrays.
        /// </summary>
        public const int Viajante = 0, Guerreiro = 1, Mago = 2, Discipulo = 3, Ladino = 4, Arqueiro = 5, Artista = 6, Count = 7;
        /// <summary>
        /// Also serves as the Viajante's level cap in MaxJobLevel.
        /// </summary>
        public const int FirstJobLevel = 10; // nível a partir do qual cada uma das classes iniciais pode ser escolhida

        /// <summary>
        /// Indexed by class id; Name clamps the id into this array's range before reading it.
        /// </summary>
        public static readonly string[] Names = { "Viajante", "Guerreiro", "Mago", "Discípulo", "Ladino", "Arqueiro", "Artista" };
        /// <summary>
        /// Feminine forms, in the same order and with the same length as Names, since Name clamps
        /// against Names.Length for both.
        /// </summary>
        public static readonly string[] NamesF = { "Viajante", "Guerreira", "Maga", "Discípula", "Ladina", "Arqueira", "Artista" };

        /// <summary>As classes que podem ser escolhidas a partir do Viajante.</summary>
        public static readonly int[] FirstJobs = { Guerreiro, Mago, Discipulo, Ladino, Arqueiro, Artista };

        /// <summary>A pose clássica de cada arma, do cajado de mago em diante (ver StanceId).</summary>
        static readonly int[] ClassicOf = { 5, 2, 18, 12, 6, 14, 11, 7, 0, 3, 4, 9, 15, 16, 17 };

        // Ids de arma usados pelas classes.
        public const int First = ShortSword, Last = Cards;
        /// <summary>
        /// Job weapon ids run contiguously from 19 to 40. IsJobWeapon tests only the
        /// ShortSword..Cards range, and StanceId maps MageStaff..Cards (15 ids) onto the 15 entries
        /// of ClassicOf, so new ids must keep this contiguity.
        /// </summary>
        public const int ShortSword = 19, Sword = 20, LongSword = 21;
        public const int Spear = 22, LongSpear = 23;
        public const int Shield = 24;
        public const int WarHammer = 25;
        /// <summary>
        /// MageStaff is the offset StanceId subtracts. Cards, 40, maps to index 40 - 26 = 14, the
        /// last ClassicOf entry.
        /// </summary>
        public const int MageStaff = 26, MageGrimoire = 27, MageOrb = 28;
        public const int HolyMace = 29, MonkFists = 30, HealStaff = 31;
        public const int Daggers = 32, Katars = 33, Katana = 34;
        public const int Bow = 35, Pistols = 36, Crossbow = 37;
        public const int Guitar = 38, Chakram = 39, Cards = 40;

        /// <summary>
        /// PlayerPrefs key under which Enabled is stored as 0 or 1.
        /// </summary>
        const string Key = "velterex.linhagens.v2";
        // Desligado por padrão.
        static int cached = -1;
        /// <summary>
        /// cached holds -1 until the first read, so the value is read from PlayerPrefs only once.
        /// Only a stored value of exactly 1 counts as enabled.
        /// </summary>
        public static bool Enabled
        {
            // A failing PlayerPrefs read is treated as 0, which means disabled. After the first
            // read, changes made to the key outside this setter are not seen.
            get { if (cached < 0) { try { cached = PlayerPrefs.GetInt(Key, 0); } catch { cached = 0; } } return cached == 1; }
            // The cache is updated before the write, so even if PlayerPrefs throws, the new value
            // holds for the rest of the session. Write errors are swallowed.
            set { cached = value ? 1 : 0; try { PlayerPrefs.SetInt(Key, cached); PlayerPrefs.Save(); } catch { } }
        }

        /// <summary>
        /// buff is true, and b is set, only in the fourth slot of a class's list. NoviceSkills has
        /// no such slot.
        /// </summary>
        public class Skill { public string name; public bool buff; public Buff b; } // slot de habilidade ativa (1/2/3/4)
        /// <summary>
        /// Returned by Skills for the Viajante and for any id the other branches do not handle. It
        /// has three entries, while each class list has four.
        /// </summary>
        static readonly Skill[] NoviceSkills = { new Skill { name = "Golpe Firme" }, new Skill { name = "Passo Rápido" }, new Skill { name = "Corte Giratório" } };

        // As habilidades ativas de cada classe; aqui só o nome.
        static Skill[] warrior, mage;
        /// <summary>
        /// Filled lazily by Skills, one entry per class id. Only the Discipulo..Artista indices are
        /// ever written.
        /// </summary>
        static readonly Skill[][] others = new Skill[7][];
        /// <summary>
        /// Rows 0..2 are null because those classes build their skills in Skills' own branches. Row
        /// position must equal the class id, and each row needs three names.
        /// </summary>
        static readonly string[][] OtherSkillNames = {
            null, null, null,
            new[] { "Luz Sagrada", "Palma Sagrada", "Círculo Sagrado" },
            new[] { "Lâmina Venenosa", "Passo Sombrio", "Tempestade de Lâminas" },
            new[] { "Tiro Perfurante", "Chuva de Flechas", "Salto Certeiro" },
            new[] { "Nota Cortante", "Passo de Dança", "Crescendo" },
        };

        /// <summary>O buff de uma classe (a habilidade 4).</summary>
        public class Buff
        {
            public string name, desc;
            public float cd, dur;
            public Fighter.BuffStat s1, s2;
            /// <summary>
            /// heal is a fraction of life: Blessing's 0.12 matches the "12%" in its description. In
            /// the shown buffs, two is set only where s2 and v2 are also filled (Adrenaline,
            /// EagleEye, BraveSong).
            /// </summary>
            public float v1, v2, heal;
            public bool two;
            /// <summary>
            /// Default tint, kept by Fortalecer and ArcaneGuard because they set no color.
            /// </summary>
            public Color color = new Color(1f, 0.7f, 0.35f);
        }
        /// <summary>
        /// Fortalecer and ArcaneGuard leave s1, s2, v1, v2 and heal at their defaults, so the
        /// effects named in their desc are not carried by these fields.
        /// </summary>
        static readonly Buff Fortalecer = new Buff { name = "Fortalecer", desc = "Atordoamento e empurrão chegam pela metade e você ganha +10% de defesa (+20% com escudo).", cd = 30f, dur = 10f };
        static readonly Buff ArcaneGuard = new Buff { name = "Proteção Arcana", desc = "Uma casca de runas em volta do corpo: +12% de defesa e +10% de dano das habilidades.", cd = 28f, dur = 10f };
        static readonly Buff Blessing = new Buff { name = "Bênção", desc = "Cura 12% da vida e dá +10% de dano por um tempo.", cd = 25f, dur = 10f, heal = 0.12f, s1 = Fighter.BuffStat.Damage, v1 = 0.10f, color = new Color(1f, 0.9f, 0.55f) };
        static readonly Buff Adrenaline = new Buff { name = "Adrenalina", desc = "+15% de velocidade de ataque e +10% de velocidade por um tempo.", cd = 25f, dur = 8f, s1 = Fighter.BuffStat.AtkSpd, v1 = 0.15f, s2 = Fighter.BuffStat.Move, v2 = 0.10f, two = true, color = new Color(0.75f, 0.45f, 1f) };
        static readonly Buff EagleEye = new Buff { name = "Olho de Águia", desc = "+10% de chance de crítico e +8% de dano por um tempo.", cd = 28f, dur = 10f, s1 = Fighter.BuffStat.Crit, v1 = 0.10f, s2 = Fighter.BuffStat.Damage, v2 = 0.08f, two = true, color = new Color(0.6f, 1f, 0.55f) };
        static readonly Buff BraveSong = new Buff { name = "Canção de Coragem", desc = "+8% de dano e +10% de velocidade por um tempo.", cd = 28f, dur = 10f, s1 = Fighter.BuffStat.Damage, v1 = 0.08f, s2 = Fighter.BuffStat.Move, v2 = 0.10f, two = true, color = new Color(1f, 0.55f, 0.85f) };

        // ---- árvore de talentos, uma por classe ----

        public enum Passive { None, MasterySword, MasterySpear, MasteryHammer, Vigor, Stamina, MasteryStaff, MasteryGrimoire, MasteryOrb, Mind,
            /// <summary>
            /// Mastery is shared by all the simple classes. The weapon it applies to comes from
            /// Node.weapon rather than from a separate enum member per weapon.
            /// </summary>
            Mastery, Precision, Rhythm } // nós mínimos das classes simples (uma maestria/passiva por classe, com a arma que ela já dá)

        /// <summary>Nó da árvore: uma habilidade (skill) ou uma passiva, com o nó exigido
        /// (req, no nível reqLv) e a posição na tela.</summary>
        public class Node { public string name, desc, evo; public int skill = -1, max = 5, req = -1, reqLv = 0, weapon = -1; public Passive passive; public Vector2 pos; }

        /// <summary>
        /// Per-class tree cache, filled by OtherTree and indexed like others.
        /// </summary>
        static readonly Node[][] otherTrees = new Node[7][];
        /// <summary>
        /// Each of these is built on its first Tree call and reused afterwards.
        /// </summary>
        static Node[] warriorTree, noviceTree, mageTree;

        /// <summary>
        /// Each row holds eight strings, which OtherTree reads by position. Indices 0..5 are the
        /// description and level-5 text for each of the three skills, 6 is the passive's name and 7
        /// is its description.
        /// </summary>
        static readonly string[][] OtherDesc =
        {
            null, null, null,
            new[] { "Uma coluna de luz cai no alvo e cura você um pouco.", "Nível 5: uma segunda coluna cai logo depois.", "Avança com a palma aberta e empurra todos à frente.", "Nível 5: uma onda de luz segue em linha.", "Um círculo sagrado em volta fere os inimigos e cura você.", "Nível 5: cura também os aliados perto.", "Fé", "+3% de vida e um pouco de regeneração por nível." },
            new[] { "Dois cortes rápidos que envenenam.", "Nível 5: o veneno é mais forte.", "Some e reaparece à frente cortando quem estiver no caminho.", "Nível 5: deixa uma sombra que corta de novo.", "Gira com as lâminas cortando tudo em volta várias vezes.", "Nível 5: área maior.", "Reflexos", "+2% de vida e +2% de velocidade por nível." },
            new[] { "Um tiro que atravessa a linha inteira.", "Nível 5: três tiros em leque.", "Flechas caem do céu numa área por um tempo.", "Nível 5: quem fica na chuva fica lento.", "Salta para trás e atira uma rajada para a frente.", "Nível 5: mais projéteis.", "Olhar Atento", "+1% de chance de crítico por nível." },
            new[] { "Notas de som cortantes em leque.", "Nível 5: mais notas.", "Dança girando para a frente, acertando quem passar.", "Nível 5: fica intocável durante a dança.", "Ondas de som crescem em volta e empurram todos.", "Nível 5: atordoa por mais tempo.", "Ritmo", "+3% de velocidade de ataque por nível." },
        };
        /// <summary>
        /// The passive on the eighth node of each simple-class tree, by class id. The None entries
        /// for 0..2 are never read, because OtherTree is only reached for Discipulo..Artista.
        /// </summary>
        static readonly Passive[] OtherPassive = { Passive.None, Passive.None, Passive.None, Passive.Vigor, Passive.Stamina, Passive.Precision, Passive.Rhythm };

        /// <summary>True se a arma é de classe.</summary>
        public static bool IsJobWeapon(int w) { return w >= ShortSword && w <= Cards; }
        /// <summary>True nas três armas de mago: cajado, grimório e orbe.</summary>
        public static bool IsMageWeapon(int w)
        {
            return w == MageStaff || w == MageGrimoire || w == MageOrb;
        }

        /// <summary>A pose da arma: do cajado de mago em diante, a pose clássica correspondente.</summary>
        public static int StanceId(int w)
        {
            // Ids outside MageStaff..Cards, which include the warrior weapons and any non-job
            // weapon, are returned as their own pose. For example, Katana (34) reads ClassicOf[34
            // - 26], which is ClassicOf[8].
            if (w < MageStaff || w > Cards) return w;
            return ClassicOf[w - MageStaff];
        }

        /// <summary>True se a arma é de duas mãos (espada longa, lança longa, martelo de guerra,
        /// cajado de mago, punhos e cajado de cura).</summary>
        public static bool TwoHanded(int w)
        {
            // Grimoire, orb, mace and every non-listed job weapon fall outside this test, so
            // HandText may report them as one-handed.
            return w == LongSword || w == LongSpear || w == WarHammer || w == MageStaff || w == MonkFists || w == HealStaff;
        }
        /// <summary>Uma mão: espada curta, espada e lança.</summary>
        public static bool OneHanded(int w) { return w == ShortSword || w == Sword || w == Spear; }
        /// <summary>Lança ou lança longa.</summary>
        public static bool IsSpear(int w) { return w == Spear || w == LongSpear; }
        /// <summary>
        /// The shield is the only offhand id.
        /// </summary>
        public static bool IsOffhand(int w) { return w == Shield; }

        /// <summary>As armas de cada classe.</summary>
        public static int[] MainWeapons(int job)
        {
            // A new array is built on each call, so callers can modify the result without
            // affecting later calls.
            switch (job)
            {
                case Guerreiro: return new[] { Sword, LongSword, Spear, LongSpear, WarHammer };
                case Mago: return new[] { MageStaff, MageGrimoire, MageOrb };
                case Discipulo: return new[] { HolyMace, MonkFists, HealStaff };
                case Ladino: return new[] { Daggers, Katars, Katana };
                case Arqueiro: return new[] { Bow, Pistols, Crossbow };
                case Artista: return new[] { Guitar, Chakram, Cards };
                // Any id not matched above, including negative or out-of-range ids, also lands
                // here.
                default: return new[] { ShortSword }; // Viajante e linhagens sem escolha ainda
            }
        }

        /// <summary>
        /// Only these two classes may carry a shield. This check decides whether Drops appends the
        /// shield and whether CanUse allows it.
        /// </summary>
        public static bool CanShield(int job) { return job == Guerreiro || job == Discipulo; }
        /// <summary>As armas que podem cair pra classe: as dela mais o escudo, se ela usa.</summary>
        public static int[] Drops(int job)
        {
            // For Guerreiro, the five weapons are copied and Shield is appended last, giving six
            // entries. Classes without a shield get MainWeapons' array unchanged.
            var w = MainWeapons(job);
            if (!CanShield(job)) return w;
            var r = new int[w.Length + 1];
            System.Array.Copy(w, r, w.Length);
            r[w.Length] = Shield;
            return r;
        }
        /// <summary>
        /// The shield is not in any MainWeapons list, so it is allowed separately, and only for
        /// shield classes. A Viajante can use only ShortSword.
        /// </summary>
        public static bool CanUse(int job, int w) { return System.Array.IndexOf(MainWeapons(job), w) >= 0 || (IsOffhand(w) && CanShield(job)); }

        /// <summary>
        /// The id is clamped before indexing: -1 gives Viajante and 99 gives Artista.
        /// </summary>
        public static string Name(int job, bool fem) { return (fem ? NamesF : Names)[Mathf.Clamp(job, 0, Names.Length - 1)]; }
        /// <summary>
        /// Checks run in order: shield, then two-handed, then job weapons that WeaponRegistry does
        /// not mark as dual-wield. Dual-wield job weapons and non-job weapons get an empty string.
        /// </summary>
        public static string HandText(int w) { return IsOffhand(w) ? "mão esquerda" : (TwoHanded(w) ? "duas mãos" : (IsJobWeapon(w) && !WeaponRegistry.DualWield(w) ? "uma mão" : "")); }

        // As habilidades ativas da classe; aqui só o nome.
        public static Skill[] Skills(int job)
        {
            // Discipulo..Artista share one generic builder that reads their names from
            // OtherSkillNames.
            if (job >= Discipulo && job < Count)
            {
                // Built once per class. The same array and Skill objects come back on every call,
                // so changing an entry changes it for all callers.
                if (others[job] == null)
                {
                    var n = OtherSkillNames[job];
                    // ClassBuff returns a non-null buff for every class in this range, and it
                    // fills the fourth slot.
                    var buff = ClassBuff(job, 0);
                    others[job] = new[] { new Skill { name = n[0] }, new Skill { name = n[1] }, new Skill { name = n[2] }, new Skill { name = buff.name, buff = true, b = buff } };
                }
                return others[job];
            }
            // The ?? with assignment builds the list on the first call and caches it in mage.
            if (job == Mago) return mage ?? (mage = new[] { new Skill { name = "Bola de Fogo" }, new Skill { name = "Lança de Gelo" }, new Skill { name = "Relâmpago" }, new Skill { name = "Proteção Arcana", buff = true, b = ArcaneGuard } });
            if (job == Guerreiro) return warrior ?? (warrior = new[] { new Skill { name = "Corte em X" }, new Skill { name = "Investida" }, new Skill { name = "Impacto de Fúria" }, new Skill { name = "Fortalecer", buff = true, b = Fortalecer } });
            // The Viajante, and every id not handled above, gets the three novice skills.
            return NoviceSkills;
        }

        /// <summary>Barra de habilidades inicial pra quem não salvou uma própria.</summary>
        public static int[] DefaultBar { get { return new[] { 2, 3, -1, -1, -1, -1, -1, -1, -1 }; } }
        /// <summary>
        /// Matches the nine entries DefaultBar returns. DefaultBar builds a new array on each read.
        /// </summary>
        public const int BarSize = 9;

        // Buff de cada classe (só no slot 0).
        public static Buff ClassBuff(int job, int slot)
        {
            // Only slot 0 carries a buff; every other slot returns null.
            if (slot != 0) return null;
            switch (job)
            {
                case Guerreiro: return Fortalecer;
                case Mago: return ArcaneGuard;
                case Discipulo: return Blessing;
                case Ladino: return Adrenaline;
                case Arqueiro: return EagleEye;
                case Artista: return BraveSong;
                // The Viajante and unknown ids have no buff. Skills and OtherTree only ask for ids
                // that have one.
                default: return null;
            }
        }

        // ---- nível de classe ----

        /// <summary>Teto de nível da classe: 40 em todas, menos no Viajante.</summary>
        public static int MaxJobLevel(int job)
        {
            if (job == Viajante) return FirstJobLevel; // o Viajante nasce sem classe, o avanço dele é só até o nível 10
            // Every other id, including out-of-range ones, is capped at 40.
            return 40;
        }

        /// <summary>
        /// One point per job level, with negatives clamped to 0. For example, job level 10 gives 10
        /// points.
        /// </summary>
        public static int SkillPoints(int jobLevel) { return Mathf.Max(0, jobLevel); }

        /// <summary>Árvore das classes simples (Discípulo a Artista): três habilidades, o buff
        /// da classe, uma maestria para cada arma da classe e a passiva própria dela.</summary>
        static Node[] OtherTree(int job)
        {
            // Cached after the first build, so the WeaponRegistry name lookups below run only once
            // per class.
            if (otherTrees[job] != null) return otherTrees[job];
            // This relies on Skills returning four entries, OtherDesc having an eight-string row,
            // and MainWeapons returning at least three weapons. Every simple class has exactly
            // three.
            var sk = Skills(job);
            var d = OtherDesc[job];
            var w = MainWeapons(job);
            var buff = ClassBuff(job, 0);
            // req is a node index within this array. Node 2 needs node 0 at level 3, and the buff
            // node (3) needs the passive node (7) at level 2. Reordering the nodes would break
            // these links. The layout matches the mage and warrior trees.
            otherTrees[job] = new[]
            {
                new Node { name = sk[0].name, skill = 0, pos = new Vector2(-0.55f, -0.35f), desc = d[0], evo = d[1] },
                new Node { name = sk[1].name, skill = 1, pos = new Vector2(0f, -0.62f), desc = d[2], evo = d[3] },
                new Node { name = sk[2].name, skill = 2, req = 0, reqLv = 3, pos = new Vector2(-0.88f, 0.12f), desc = d[4], evo = d[5] },
                new Node { name = buff.name, skill = 3, req = 7, reqLv = 2, pos = new Vector2(0.88f, 0.12f), desc = buff.desc, evo = "Nível 5: dura mais e o efeito fica mais forte." },
                new Node { name = "Maestria com " + WeaponRegistry.Names[w[0]], passive = Passive.Mastery, weapon = w[0], pos = new Vector2(-0.38f, 0.55f), desc = "+4% de dano por nível usando " + WeaponRegistry.Names[w[0]] + "." },
                new Node { name = "Maestria com " + WeaponRegistry.Names[w[1]], passive = Passive.Mastery, weapon = w[1], pos = new Vector2(0f, 0.7f), desc = "+4% de dano por nível usando " + WeaponRegistry.Names[w[1]] + "." },
                new Node { name = "Maestria com " + WeaponRegistry.Names[w[2]], passive = Passive.Mastery, weapon = w[2], pos = new Vector2(0.38f, 0.55f), desc = "+4% de dano por nível usando " + WeaponRegistry.Names[w[2]] + "." },
                new Node { name = d[6], passive = OtherPassive[job], pos = new Vector2(0.55f, -0.35f), desc = d[7] },
            };
            return otherTrees[job];
        }

        /// <summary>
        /// Dispatches on the same id ranges as Skills, so each tree's skill indices line up with
        /// that class's skill list.
        /// </summary>
        public static Node[] Tree(int job)
        {
            if (job >= Discipulo && job < Count) return OtherTree(job);
            if (job == Mago)
            {
                // Built on the first call and cached in mageTree.
                if (mageTree == null) mageTree = new[]
                {
                    new Node { name = "Bola de Fogo", skill = 0, pos = new Vector2(-0.55f, -0.35f), desc = "Uma bola de fogo que explode em área e queima.", evo = "Nível 5: deixa o chão em chamas onde explode." },
                    new Node { name = "Lança de Gelo", skill = 1, pos = new Vector2(0f, -0.62f), desc = "Uma lança de gelo atravessa a linha inteira e deixa todos lentos.", evo = "Nível 5: congela quem for atingido." },
                    new Node { name = "Relâmpago", skill = 2, req = 0, reqLv = 3, pos = new Vector2(-0.88f, 0.12f), desc = "Raios caem em volta do alvo e um raio grande no centro.", evo = "Nível 5: o dobro de raios." },
                    new Node { name = "Proteção Arcana", skill = 3, req = 7, reqLv = 2, pos = new Vector2(0.88f, 0.12f), desc = "Casca de runas: mais defesa e mais dano das habilidades por um tempo.", evo = "Nível 5: também cura 10% da vida." },
                    new Node { name = "Maestria com Cajado", passive = Passive.MasteryStaff, pos = new Vector2(-0.38f, 0.55f), desc = "+4% de dano por nível usando Cajado." },
                    new Node { name = "Maestria com Grimório", passive = Passive.MasteryGrimoire, pos = new Vector2(0f, 0.7f), desc = "+4% de dano por nível usando Grimório." },
                    new Node { name = "Maestria com Orbe", passive = Passive.MasteryOrb, pos = new Vector2(0.38f, 0.55f), desc = "+4% de dano por nível usando Orbe." },
                    new Node { name = "Mente Arcana", passive = Passive.Mind, pos = new Vector2(0.55f, -0.35f), desc = "+3% de dano das habilidades e -2% de recarga por nível." },
                };
                return mageTree;
            }
            if (job == Guerreiro)
            {
                // Built on the first call and cached in warriorTree. Its three masteries use
                // dedicated Passive values instead of Mastery with a weapon.
                if (warriorTree == null) warriorTree = new[]
                {
                    new Node { name = "Corte em X", skill = 0, pos = new Vector2(-0.55f, -0.35f), desc = "Dois cortes cruzados em X na frente.", evo = "Nível 5: um terceiro corte reto no meio do X." },
                    new Node { name = "Investida", skill = 1, pos = new Vector2(0f, -0.62f), desc = "Dispara em linha reta até o alvo perfurando todos no caminho.", evo = "Nível 5: deixa um rastro de corte no chão que acerta de novo." },
                    new Node { name = "Impacto de Fúria", skill = 2, req = 0, reqLv = 3, pos = new Vector2(-0.88f, 0.12f), desc = "Salta e bate a arma no chão: explosão de fogo em área grande.", evo = "Nível 5: o chão fica em chamas por alguns segundos." },
                    new Node { name = "Fortalecer", skill = 3, req = 7, reqLv = 2, pos = new Vector2(0.88f, 0.12f), desc = "Atordoamento e empurrão pela metade e mais defesa por um tempo.", evo = "Nível 5: também cura 10% da vida." },
                    new Node { name = "Maestria com Espada", passive = Passive.MasterySword, pos = new Vector2(-0.38f, 0.55f), desc = "+4% de dano por nível usando Espada ou Espada Longa." },
                    new Node { name = "Maestria com Lança", passive = Passive.MasterySpear, pos = new Vector2(0f, 0.7f), desc = "+4% de dano por nível usando Lança ou Lança Longa." },
                    new Node { name = "Maestria com Martelo", passive = Passive.MasteryHammer, pos = new Vector2(0.38f, 0.55f), desc = "+4% de dano por nível usando Martelo de Guerra." },
                    new Node { name = "Vigor", passive = Passive.Vigor, pos = new Vector2(0.55f, -0.35f), desc = "+3% de vida e um pouco de regeneração por nível." },
                };
                return warriorTree;
            }
            // The novice tree has four nodes and no buff. Corte Giratório needs node 0 at level 2,
            // not level 3 as in the class trees. The Viajante and any unmatched id get this tree.
            if (noviceTree == null) noviceTree = new[]
            {
                new Node { name = "Golpe Firme", skill = 0, pos = new Vector2(-0.55f, -0.3f), desc = "Um corte firme e mais forte na frente.", evo = "Nível 5: atordoa por mais tempo." },
                new Node { name = "Passo Rápido", skill = 1, pos = new Vector2(0.55f, -0.3f), desc = "Um passo rápido para a frente com um corte leve.", evo = "Nível 5: vai mais longe." },
                new Node { name = "Corte Giratório", skill = 2, req = 0, reqLv = 2, pos = new Vector2(-0.4f, 0.45f), desc = "Gira com a lâmina estendida, acertando tudo em volta.", evo = "Nível 5: área maior." },
                new Node { name = "Fôlego", passive = Passive.Stamina, pos = new Vector2(0.4f, 0.45f), desc = "+2% de vida e +2% de velocidade por nível." },
            };
            return noviceTree;
        }
        /// <summary>
        /// While SkillLevel is unassigned, every skill counts as learned. Otherwise a skill counts
        /// once its level is above zero.
        /// </summary>
        public static bool Learned(int skill) { return SkillLevel == null || SkillLevel(skill) > 0; }
        /// <summary>
        /// Assigned from outside; it takes a skill index and returns that skill's level.
        /// </summary>
        public static System.Func<int, int> SkillLevel;
        /// <summary>
        /// Returns 1 when SkillLevel is unassigned, which agrees with Learned treating every skill
        /// as learned.
        /// </summary>
        public static int Lv(int skill) { return SkillLevel != null ? SkillLevel(skill) : 1; }
        // 5 pontos na criação + 3 por nível acima do 1 (32 no 10). Só atributos.
        public static int AttrPoints(int level) { return 5 + Mathf.Max(0, level - 1) * 3; }

        // ---- atributos ----
        public static readonly string[] AttrNames = { "Força", "Agilidade", "Vitalidade", "Inteligência", "Destreza", "Sorte" };
        /// <summary>
        /// Same order and length (six) as AttrNames, AttrDesc and AttrColors, so one index selects
        /// the matching entry in each.
        /// </summary>
        public static readonly string[] AttrShort = { "FOR", "AGI", "VIT", "INT", "DES", "SOR" };
        public static readonly string[] AttrDesc =
        {
            "+1,5% de dano por ponto.",
            "+1,2% de velocidade de ataque por ponto e a esquiva volta um pouco mais rápido.",
            "+2% de vida por ponto e regeneração.",
            "+1,5% de dano das habilidades e -0,4% de recarga por ponto.",
            "+1,5% de dano crítico e -0,3% de recarga por ponto.",
            "+0,5% de chance de crítico e +1% de sorte nos drops por ponto.",
        };
        public static readonly Color[] AttrColors = { new Color(1f, 0.45f, 0.35f), new Color(0.45f, 1f, 0.6f), new Color(1f, 0.8f, 0.35f), new Color(0.6f, 0.6f, 1f), new Color(0.4f, 0.85f, 1f), new Color(1f, 0.6f, 0.9f) };

        /// <summary>
        /// The outfit is forced only while Enabled is on and the class is Viajante. In every other
        /// case both fields are cleared (-1 and null), so calling this again after a class change
        /// undoes the forced look.
        /// </summary>
        public static void Dress(CharacterLook l, int job)
        {
            // A null look is ignored.
            if (l == null) return;
            bool on = Enabled && job == Viajante;
            l.forcedOutfit = on ? MageStaff : -1;
            // The cast to Color? lets the conditional expression accept null in its other branch.
            l.outfitO = on ? (Color?)VoxelFactory.Hex("f2eee4") : null;
        }
        /// <summary>
        /// Assigned from outside. HasShield treats a null delegate, or a null result from it, as no
        /// shield.
        /// </summary>
        public static System.Func<Fighter, Item> ShieldOf;
        public static bool HasShield(Fighter f)
        {
            // Checks run from cheapest to the delegate call. A null fighter, a non-job weapon, a
            // two-handed weapon or an unassigned ShieldOf each return false before ShieldOf is
            // called.
            return f != null && IsJobWeapon(f.weaponId) && !TwoHanded(f.weaponId) && ShieldOf != null && ShieldOf(f) != null;
        }
    }
}
