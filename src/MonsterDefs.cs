/*
 * Builds the game's whole monster catalogue once, in the static constructor, as MonsterDef entries
 * appended to All, where each entry's position is its id. Plain monsters are declared first.
 * Helper passes then derive giants, elites, dungeon elites and bosses by copying and scaling
 * earlier entries, so the order of additions fixes every id and every derived stat. Add sorts each
 * entry into per-zone plain or elite lists, or into the abyss list, while raid, fun, boss and
 * several special entries stay reachable only by id or through their own collections. Public
 * lookups such as ForZone, ElitesFor, RegionBoss, DungeonElite, OpenRoster, Xp and Gold read the
 * finished catalogue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Monster roster: every monster, elite, boss and raid definition, plus per-zone lookups.</summary>
    public static class MonsterDefs {
        /// <summary>
        /// Five slots, one per Colossus index 0–4, parallel to ColossusShort; each stays -1 until
        /// AddForgotten registers that Colossus and stores its id here.
        /// </summary>
        static readonly int[] colossusIds = { -1, -1, -1, -1, -1 };
        /// <summary>
        /// Indexed the same way as colossusIds, so ColossusShort[i] labels the Colossus whose id
        /// ColossusId(i) returns.
        /// </summary>
        public static readonly string[] ColossusShort = { "Maremor", "Terrabos", "Céfiro", "Gorvak", "Astraeon" };

        // ---- Ice Tomb raid monsters and bosses ----
        public static int FrostanId, IcenusId, IceWolfId;
        /// <summary>
        /// These raid ids are filled by AddIceTomb during the static constructor and index into
        /// All; until then they hold the int default, while FrostKingId starts at -1.
        /// </summary>
        public static int YetiTombId, WispTombId, SpiderTombId;
        /// <summary>Ice Tomb bosses; FrostKingId is the level-43 king.</summary>
        public static int FrostanBossId, IcenusBossId, IceWolfBossId, FrostKingId = -1;

        /// <summary>
        /// Returns -1 for an index outside 0–4 rather than throwing, and also -1 for a valid index
        /// whose Colossus was never registered.
        /// </summary>
        public static int ColossusId(int i) {
            if (i < 0 || i >= colossusIds.Length) return -1;
            return colossusIds[i];
        }

        // ---- Fun roster: always in the meadow, levels 1-60 ----
        static MonsterDef FunAdd(MonsterDef d) {
            // Every Fun entry is forced into the meadow at levels 1–60 whatever the caller set, so
            // FunMob, FunElite and the boss builder never pass a zone or level band.
            d.fun = true;
            d.zone = Zone.Meadow;
            d.lvMin = 1; d.lvMax = 60;
            // Add assigns the id and appends to All but returns early because fun is set, so Fun
            // entries never reach the per-zone lists and are found only through the three Fun
            // lists.
            Add(d);
            (d.boss ? FunBosses : d.elite ? FunElites : Fun).Add(d);
            // Returns the same def so callers can adjust fields after registration, as the chair,
            // brick and capybara lines do.
            return d;
        }
        /// <summary>Looks up a Fun monster, elite or boss by name.</summary>
        public static MonsterDef FunNamed(string n) {
            // Searches the plain list, then elites, then bosses, and returns the first exact name
            // match, or null when no Fun entry has that name.
            foreach (var f in Fun) if (f.name == n) return f;
            foreach (var f in FunElites) if (f.name == n) return f;
            foreach (var f in FunBosses) if (f.name == n) return f;
            return null;
        }
        /// <summary>
        /// Makes a Fun elite from a plain Fun monster with the same multipliers as Elite, except
        /// that the fx colour is blended toward white and the zone and level band come from FunAdd.
        /// </summary>
        static void FunElite(string baseName, string name, float scaleMul = 1.6f) {
            MonsterDef b = null;
            // Only the plain Fun list is searched, so the base must already have been registered
            // through FunMob; an unknown name silently adds nothing.
            foreach (var d in Fun) if (d.name == baseName) { b = d; break; }
            if (b == null) return;
            // Worked example for Torradeira Turbo 4 Fatias: the toaster's hp 70 becomes 350, dmg 8
            // becomes 12.4, and scale 1 times 1.6 gives 1.6. The second special falls back to Slam
            // when the base has none, always on a fixed 7 s cooldown.
            FunAdd(new MonsterDef {
                name = name, model = b.model, color = Color.Lerp(b.color, b.fx, 0.2f), color2 = b.color2,
                fx = Color.Lerp(b.fx, Color.white, 0.35f), hp = b.hp * 5f, dmg = b.dmg * 1.55f,
                speed = b.speed * 1.05f, aggro = b.aggro + 3f, leash = b.leash + 8f, range = b.range,
                basic = b.basic, special = b.special, specialCd = b.specialCd * 0.8f,
                special2 = b.special2 == MSpecial.None ? MSpecial.Slam : b.special2, special2Cd = 7f,
                scale = b.scale * scaleMul, radius = b.radius * scaleMul, knockResist = Mathf.Max(0.5f, b.knockResist),
                attackRate = b.attackRate * 0.9f, projSpeed = b.projSpeed * 1.1f, xpMult = b.xpMult * 5f,
                packMin = 1, packMax = 1, elite = true
            });
        }

        /// <summary>Forgotten Zone (levels 45-50): five regular monsters, two elites and the five
        /// level-50 Colossi (Maremor, Terrabos, Céfiro, Gorvak and Astraeon).</summary>
        static void AddForgotten() {
            // Local helper that turns a base def into a level-50 Colossus boss: it rewrites zone,
            // level, attacks and flags, multiplies size by 3.5, and records the id in
            // colossusIds[i].
            void Col(int i, MonsterDef d) {
                d.zone = Zone.Forgotten; d.lvMin = d.lvMax = 50;
                // Aggro is raised to 46 only when the def set less than 40, so Céfiro (50) and
                // Astraeon (55) keep their own values before the radius bonus below is added.
                if (d.aggro < 40f) d.aggro = 46f;
                if (d.leash < 100f) d.leash = 125f;
                // Scale and radius are multiplied after the per-Colossus values are set, so
                // Céfiro's radius 6.4 becomes 22.4.
                d.scale *= 3.5f;
                d.radius *= 3.5f;
                // The aggro bonus uses the already scaled radius: for Céfiro, 50 + 22.4 × 0.9
                // gives about 70.2, which keeps the pull range outside the huge body.
                d.aggro += d.radius * 0.9f;
                // Every Colossus ends with leash 99999 whatever was set before, Astraeon's
                // explicit 135 included.
                d.leash = 99999f;
                // Speed example: Astraeon's 9.6 becomes about 17.3.
                d.speed *= 1.8f;
                d.basic = MAttack.Smash; d.special = MSpecial.Slam; d.special2 = MSpecial.Slam;
                // With xpMult 140, Xp at level 50 is (12 + 450) × 140 = 64680.
                d.knockResist = 1f; d.xpMult = 140f; d.projSpeed = 22f;
                d.boss = true; d.colossus = i; d.set = "colossus";
                // Add appends to All but keeps bosses out of the zone lists, so a Colossus is
                // reachable only through ColossusId or its stored id.
                Add(d); colossusIds[i] = d.id;
            }
            // The Forgotten regulars go through Add without the boss flag, so they land in the
            // Forgotten zone list. This runs after RemapLevels, so their 45–50 band is used
            // exactly as written.
            Add(new MonsterDef { name = "Sentinela Esquecida", drop = 17, zone = Zone.Forgotten, lvMin = 45, lvMax = 50, model = MModel.Golem,
                color = C("a8a89a"), color2 = C(""), fx = C("8af0ff"), hp = 1300f, dmg = 74f, speed = 3.3f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 3.2f, radius = 1.9f, knockResist = 0.8f,
                xpMult = 2.2f, packMin = 1, packMax = 1, attackRate = 2f });
            Add(new MonsterDef { name = "Lobo Celestial", drop = 17, zone = Zone.Forgotten, lvMin = 45, lvMax = 50, model = MModel.Wolf,
                color = C(""), color2 = C(""), fx = C("ffe8a0"), hp = 640f, dmg = 64f, speed = 6.8f, range = 1.9f, aggro = 14f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, scale = 2.3f, radius = 1.2f,
                packMin = 2, packMax = 3, attackRate = 1.2f });
            Add(new MonsterDef { name = "Espectro Esquecido", drop = 9, zone = Zone.Forgotten, lvMin = 45, lvMax = 50, model = MModel.IceSpirit,
                color = C(""), color2 = C(""), fx = C("bfe8ff"), hp = 560f, dmg = 60f, speed = 4.8f, range = 11f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, scale = 2.1f, radius = 1.2f,
                packMin = 1, packMax = 2, attackRate = 1.4f, projSpeed = 19f });
            Add(new MonsterDef { name = "Guardião Musgoso", drop = 10, zone = Zone.Forgotten, lvMin = 45, lvMax = 50, model = MModel.Treant,
                color = C(""), color2 = C(""), fx = C(""), hp = 950f, dmg = 70f, speed = 3.8f, range = 2.4f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 7f, scale = 2.9f, radius = 1.9f, knockResist = 0.6f,
                xpMult = 1.7f, packMin = 1, packMax = 2, attackRate = 1.8f });
            Add(new MonsterDef { name = "Escorpião Astral", drop = 17, zone = Zone.Forgotten, lvMin = 45, lvMax = 50, model = MModel.Scorpion,
                color = C(""), color2 = C("4a4458"), fx = C(""), hp = 820f, dmg = 68f, speed = 4.6f, range = 2.2f,
                basic = MAttack.Bite, special = MSpecial.Volley, specialCd = 6f, scale = 2.6f, radius = 1.7f, knockResist = 0.5f,
                xpMult = 1.6f, packMin = 1, packMax = 2 });
            // Elite copies the base's band plus two, so both Forgotten elites span levels 47–52
            // and land in the Forgotten elite list.
            Elite("Sentinela Esquecida", "Sentinela Primordial", Zone.Forgotten, 1.4f);
            Elite("Lobo Celestial", "Lobo Estelar Alfa", Zone.Forgotten, 1.5f);
            // Index 0 of colossusIds and ColossusShort. The basic attack and both specials are set
            // by Col; the cooldowns and drop given here stay.
            Col(0, new MonsterDef { name = "Maremor, a Corrupção das Marés", model = MModel.ColAqua,
                color = C("24384a"), color2 = C("162430"), fx = C("6af0ff"), hp = 15000f, dmg = 66f, speed = 4.6f,
                range = 2.2f, scale = 8.0f, radius = 7f, attackRate = 1.7f, specialCd = 9f, special2Cd = 13f, drop = 18});
            Col(1, new MonsterDef { name = "Terrabos, a Corrupção Andarilha", model = MModel.ColBeast,
                color = C("443c4a"), color2 = C("2a2430"), fx = C(""), hp = 17000f, dmg = 72f, speed = 5.2f,
                range = 2.4f, scale = 8.5f, radius = 7.4f, attackRate = 1.8f, specialCd = 8f, special2Cd = 12f, drop = 18});
            Col(2, new MonsterDef { name = "Céfiro, a Corrupção dos Ventos", model = MModel.ColBird,
                color = C(""), color2 = C(""), fx = C("bfe8ff"), hp = 13500f, dmg = 62f, speed = 6.2f,
                range = 2.6f, scale = 7.4f, radius = 6.4f, aggro = 50, attackRate = 1.6f, specialCd = 8f, special2Cd = 12f, drop = 18});
            Col(3, new MonsterDef { name = "Gorvak, a Corrupção de Ferro e Pelo", model = MModel.ColGolem,
                color = C("3e383c"), color2 = C("26222a"), fx = C(""), hp = 20000f, dmg = 80f, speed = 4.0f,
                range = 2f, scale = 9.0f, radius = 6.2f, attackRate = 2f, specialCd = 9f, special2Cd = 13f, drop = 18});
            Col(4, new MonsterDef { name = "Astraeon, a Corrupção Estelar", model = MModel.ColTitan,
                color = C("221a38"), color2 = C("ece6f6"), fx = C(""), hp = 24000f, dmg = 76f, speed = 9.6f,
                range = 2.2f, scale = 11.5f, radius = 9.2f, aggro = 55, leash = 135, attackRate = 1.3f, specialCd = 7f, special2Cd = 11f, drop = 18});
        }

        /// <summary>Ice Tomb raid (levels 39-43): six raid monsters, three tomb bosses, the Winter King
        /// and one dungeon elite for each of the six raid monsters.</summary>
        static void AddIceTomb() {
            // Local helper that marks a def as raid, puts it in the Ice zone and registers it. Add
            // skips every zone list for raid entries, so these are reached only through the ids
            // stored below.
            MonsterDef T(MonsterDef f) {
                f.raid = true;
                f.zone = Zone.Ice;
                Add(f);
                return f;
            }
            // Each T call returns the registered def, so .id captures its index in All for the
            // elite pass at the end.
            FrostanId = T(new MonsterDef { name = "Frostan", drop = 5, lvMin = 39, lvMax = 41, model = MModel.Frostan,
                color = C("cfeeff"), color2 = C(""), fx = C("8ae8ff"), hp = 620f, dmg = 58f, speed = 4.7f, range = 2.4f, aggro = 15f,
                basic = MAttack.Slash, special = MSpecial.ClawFrenzy, specialCd = 6f, special2 = MSpecial.Slam, special2Cd = 10f,
                scale = 1.25f, radius = 0.6f, knockResist = 0.45f, xpMult = 1.6f, attackRate = 1.3f }).id;
            IcenusId = T(new MonsterDef { name = "Icenus", drop = 5, lvMin = 39, lvMax = 41, model = MModel.Icenus,
                color = C("aee6ff"), color2 = C("e8faff"), fx = C("7ad8ff"), hp = 540f, dmg = 54f, speed = 5.4f, range = 2f, aggro = 15f,
                basic = MAttack.Bite, special = MSpecial.IceHop, specialCd = 6f, special2 = MSpecial.IceSlide, special2Cd = 8f,
                scale = 1.15f, radius = 0.65f, knockResist = 0.3f, xpMult = 1.5f, attackRate = 1.5f }).id;
            IceWolfId = T(new MonsterDef { name = "Lobo Glacial Couraçado", drop = 5, lvMin = 39, lvMax = 41, model = MModel.Wolf, look = 1,
                color = C(""), color2 = C(""), fx = C("8ae8ff"), hp = 560f, dmg = 58f, speed = 6.9f, range = 2f, aggro = 16f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, special2 = MSpecial.Leap, special2Cd = 7f,
                scale = 1.35f, radius = 0.7f, knockResist = 0.35f, xpMult = 1.5f, packMin = 2, packMax = 3, attackRate = 1.2f }).id;
            YetiTombId = T(new MonsterDef { name = "Yeti da Tumba", drop = 5, lvMin = 39, lvMax = 41, model = MModel.Yeti,
                color = C(""), color2 = C(""), fx = C("8ae8ff"), hp = 900f, dmg = 64f, speed = 4f, range = 2.7f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, special2 = MSpecial.Charge, special2Cd = 9f,
                scale = 1.75f, radius = 1.05f, knockResist = 0.6f, xpMult = 2f, attackRate = 1.9f }).id;
            WispTombId = T(new MonsterDef { name = "Espírito da Tumba", drop = 5, lvMin = 39, lvMax = 41, model = MModel.IceSpirit,
                color = C("bfe8ff"), color2 = C(""), fx = C(""), hp = 480f, dmg = 54f, speed = 4.8f, range = 11f, aggro = 16f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, special2 = MSpecial.Blink, special2Cd = 8f,
                scale = 1.1f, radius = 0.6f, xpMult = 1.4f, attackRate = 1.5f, projSpeed = 18f }).id;
            SpiderTombId = T(new MonsterDef { name = "Aranha de Cristal", drop = 5, lvMin = 39, lvMax = 41, model = MModel.Spider,
                color = C(""), color2 = C(""), fx = C(""), hp = 500f, dmg = 54f, speed = 5.6f, range = 2f, aggro = 15f,
                basic = MAttack.Bite, special = MSpecial.Web, specialCd = 7f, special2 = MSpecial.Leap, special2Cd = 6f,
                scale = 1.2f, radius = 0.75f, xpMult = 1.4f, attackRate = 1.3f }).id;
            // The three tomb bosses carry only the raid flag, not boss; Add treats them alike
            // either way because the raid check comes first.
            FrostanBossId = T(new MonsterDef { name = "Frostan Ancestral, a Garra do Inverno", drop = 15, lvMin = 42, lvMax = 42, model = MModel.Frostan,
                color = C(""), color2 = C(""), fx = C("aef4ff"), hp = 7200f, dmg = 80f, speed = 4.4f, range = 3f, aggro = 22f, leash = 55f,
                basic = MAttack.Slash, special = MSpecial.ClawFrenzy, specialCd = 6f, special2 = MSpecial.Slam, special2Cd = 8f,
                scale = 2.4f, radius = 1.3f, knockResist = 1f, xpMult = 16f, attackRate = 1.4f }).id;
            IcenusBossId = T(new MonsterDef { name = "Rainha Icenus", drop = 15, lvMin = 42, lvMax = 42, model = MModel.Icenus,
                color = C(""), color2 = C(""), fx = C(""), hp = 7000f, dmg = 76f, speed = 5f, range = 3f, aggro = 22f, leash = 55f,
                basic = MAttack.Bite, special = MSpecial.IceHop, specialCd = 5f, special2 = MSpecial.IceSlide, special2Cd = 6.5f,
                scale = 2.7f, radius = 1.6f, knockResist = 1f, xpMult = 16f, attackRate = 1.6f }).id;
            IceWolfBossId = T(new MonsterDef { name = "Fenrigel, o Lobo da Nevasca", drop = 15, lvMin = 42, lvMax = 42, model = MModel.Wolf, look = 1,
                color = C(""), color2 = C(""), fx = C("aef4ff"), hp = 6800f, dmg = 80f, speed = 6.6f, range = 2.8f, aggro = 24f, leash = 55f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, special2 = MSpecial.IcicleRain, special2Cd = 9f,
                scale = 2.5f, radius = 1.4f, knockResist = 1f, xpMult = 16f, attackRate = 1.2f }).id;
            // Hrimvald is the only entry in this method with the boss flag.
            FrostKingId = T(new MonsterDef { name = "Hrimvald, o Rei do Inverno", drop = 15, lvMin = 43, lvMax = 43, model = MModel.FrostKing,
                color = C(""), color2 = C("cfeeff"), fx = C("8ae8ff"), hp = 42000f, dmg = 104f, speed = 4.2f, range = 2.4f, aggro = 50f, leash = 120f,
                basic = MAttack.Slash, special = MSpecial.Summon, specialCd = 22f, special2 = MSpecial.IcicleRain, special2Cd = 6.5f,
                scale = 7.2f, radius = 4.2f, knockResist = 1f, xpMult = 240f, attackRate = 1.5f, projSpeed = 18f, boss = true }).id;
            // Builds one dungeon elite per raid monster. This pass runs after AddDungeonElites,
            // which skips raid entries, so these are the only elites for the Ice Tomb monsters.
            foreach (int baseId in new[] { FrostanId, IcenusId, IceWolfId, YetiTombId, WispTombId, SpiderTombId }) {
                // Indexing All by id works because Add sets each id to the entry's position in
                // All.
                var b = All[baseId];
                // CloneDef supplies every field not overwritten below, such as model, look,
                // specials and drop.
                var e = b.CloneDef();
                e.name = b.name + " Elite";
                e.color = Color.Lerp(b.color, b.fx, 0.18f);
                e.fx = Color.Lerp(b.fx, C(""), 0.3f);
                // Example for Frostan: hp 620 × 2.6 = 1612, dmg 58 × 1.3 = 75.4, speed 4.7 × 1.05
                // ≈ 4.94.
                e.hp = b.hp * 2.6f; e.dmg = b.dmg * 1.3f; e.speed = b.speed * 1.05f;
                e.aggro = b.aggro + 3f; e.leash = b.leash + 10f;
                e.specialCd = b.specialCd * 0.85f;
                e.scale = b.scale * 1.25f; e.radius = b.radius * 1.25f;
                // Knockback resistance has a floor of 0.4, so Espírito da Tumba, which sets none,
                // ends up with at least 0.4.
                e.knockResist = Mathf.Max(0.4f, b.knockResist);
                e.attackRate = b.attackRate * 0.92f;
                // Example: Yeti da Tumba's xpMult 2 becomes 5.
                e.xpMult = b.xpMult * 2.5f;
                e.packMin = 1; e.packMax = 1;
                // The raid flag keeps the elite out of the zone and elite lists in Add;
                // dungeonElite lets FindCommon, FindElite and ApplySkillKits tell it apart.
                e.elite = true; e.raid = true; e.dungeonElite = true;
                Add(e);
                // Afterwards DungeonElite(baseId) returns this id.
                eliteOf[baseId] = e.id;
            }
        }

        /// <summary>Fun monsters, elites and bosses.</summary>
        public static readonly List<MonsterDef> Fun = new();
        /// <summary>
        /// FunElites and FunBosses are filled by FunAdd, which picks the list by testing boss
        /// before elite.
        /// </summary>
        public static readonly List<MonsterDef> FunElites = new();
        public static readonly List<MonsterDef> FunBosses = new();

        /// <summary>
        /// Fills the three Fun lists in order: plain mobs, then elites that copy a plain mob by
        /// name, then four bosses. Elites must follow their bases because FunElite finds only plain
        /// mobs that are already registered.
        /// </summary>
        static void AddSurvivorsFun() {
            // Local boss builder with shared stats (hp 2000, dmg 30, xpMult 16); only the look,
            // attacks and size vary. The boss and giant flags send each one to FunBosses.
            MonsterDef Boss(string name, MModel model, string c, string c2, string fx, MAttack atk, MSpecial sp, float cd,
                            MSpecial sp2, float cd2, float scale, float radius) {
                return FunAdd(new MonsterDef {
                    name = name, model = model, color = C(c), color2 = C(c2), fx = C(fx),
                    hp = 2000f, dmg = 30f, speed = 4.2f, range = 3.2f, aggro = 26f, leash = 48f,
                    basic = atk, special = sp, specialCd = cd, special2 = sp2, special2Cd = cd2,
                    scale = scale, radius = radius, knockResist = 1f, xpMult = 16f, attackRate = 1.9f, projSpeed = 15f,
                    boss = true, giant = true, packMin = 1, packMax = 1
                });
            }
            // After the colours, FunMob takes hp, dmg, speed, basic attack, special, cooldown,
            // scale, radius, pack min, pack max, range and attack rate; here that is a pack of
            // 2–3, range 1.8 and rate 1.6.
            FunMob("Cogumelo de Pantufa", MModel.FunShroom, "e8484a", "f6f0e4", "ff9ad0", 55f, 7f, 3.4f, MAttack.Bite, MSpecial.SporeRing, 8f, 0.9f, 0.5f, 2, 3, 1.8f, 1.6f);
            // Spitting mobs pass a long range, here 8, where melee mobs pass 1.8.
            FunMob("Torradeira Possuída", MModel.FunToaster, "c8ccd6", "e8a050", "ffb04a", 70f, 8f, 3.2f, MAttack.Spit, MSpecial.Volley, 7f, 1f, 0.55f, 1, 2, 8f, 1.8f);
            FunMob("Caixa de Papelão", MModel.FunBox, "c49a5a", "e84848", "ffd08a", 85f, 9f, 4.2f, MAttack.Smash, MSpecial.Charge, 6f, 1f, 0.6f, 1, 2, 1.8f, 1.6f);
            // FunMob returns the registered def, so a field can be set on the returned value after
            // registration.
            FunMob("Pato de Borracha Gigante", MModel.FunDuck, "ffd21a", "ff8a1a", "fff08a", 110f, 10f, 3.6f, MAttack.Bite, MSpecial.Leap, 5f, 1.15f, 0.7f, 1, 1, 1.8f, 1.6f).knockResist = 0.3f;
            FunMob("Meia Perdida", MModel.FunSock, "e86a4a", "f4f4f0", "ffb08a", 32f, 5f, 5.4f, MAttack.Bite, MSpecial.Leap, 6f, 0.75f, 0.4f, 3, 5, 1.8f, 1.6f);
            // A cooldown of 99 is paired with MSpecial.None.
            FunMob("Sorvete Derretendo", MModel.FunIceCream, "ff9ac8", "d89a5a", "ffd0e8", 60f, 7f, 3f, MAttack.Bite, MSpecial.None, 99f, 0.95f, 0.5f, 1, 2, 1.8f, 1.6f);
            var chair = FunMob("Cadeira de Plástico Raivosa", MModel.FunChair, "f2f2ee", "c8ccd0", "ffffff", 75f, 9f, 4.6f, MAttack.Smash, MSpecial.Leap, 5f, 1f, 0.6f, 1, 2, 1.8f, 1.6f);
            // Gives the chair a second special. Its elite, made later by FunElite, inherits Slam,
            // but on FunElite's fixed 7 s cooldown rather than 9 s.
            chair.special2 = MSpecial.Slam; chair.special2Cd = 9f;
            FunMob("Galinha-Bomba", MModel.FunChicken, "f6f2ea", "e84848", "ffb02a", 40f, 14f, 4.8f, MAttack.Bite, MSpecial.Explode, 3f, 0.85f, 0.45f, 1, 2, 1.8f, 1.6f);
            FunMob("Carrinho de Mercado Desgovernado", MModel.FunCart, "c8ccd6", "e84848", "ffffff", 120f, 11f, 4.8f, MAttack.Smash, MSpecial.Charge, 4f, 1.1f, 0.75f, 1, 1, 1.8f, 1.6f).knockResist = 0.4f;
            FunMob("Nuvem de Mau Humor", MModel.FunCloud, "8a90a8", "5a6078", "8ad0ff", 70f, 8f, 3.2f, MAttack.Spit, MSpecial.Strikes, 11f, 1.1f, 0.7f, 1, 1, 9f, 1.8f);
            FunMob("Espantalho Dançarino", MModel.FunScarecrow, "e8c068", "c84a3a", "ffe08a", 90f, 9f, 3.8f, MAttack.Slash, MSpecial.SporeRing, 7f, 1.05f, 0.55f, 1, 2, 1.8f, 1.6f);
            FunMob("Panela de Pressão", MModel.FunPot, "c8ccd6", "2a2a32", "ff6a3a", 65f, 15f, 3.6f, MAttack.Bite, MSpecial.Explode, 4f, 0.95f, 0.5f, 1, 1, 1.8f, 1.6f);
            FunMob("Fantasma de Lençol", MModel.FunGhost, "f4f4f8", "2a6ae8", "c8e0ff", 60f, 9f, 4.4f, MAttack.Slash, MSpecial.Blink, 7f, 1f, 0.5f, 1, 2, 1.8f, 1.6f);
            FunMob("Lhama Cuspideira", MModel.FunLlama, "f2e6cc", "e84a8a", "c8ffd0", 95f, 9f, 3.8f, MAttack.Spit, MSpecial.Charge, 8f, 1.1f, 0.7f, 1, 2, 9f, 1.9f);
            FunMob("Repolho Ninja", MModel.FunCabbage, "7ac84a", "1a1a22", "c8ff8a", 55f, 9f, 5.2f, MAttack.Slash, MSpecial.Blink, 5f, 0.85f, 0.45f, 2, 3, 1.8f, 1.6f);
            var brick = FunMob("Tijolo de Bigode", MModel.FunBrick, "c4583a", "2a1a14", "ffb08a", 220f, 15f, 2.8f, MAttack.Smash, MSpecial.Slam, 7f, 1.2f, 0.8f, 1, 1, 2.2f, 2f);
            // The brick's xpMult 1.6 becomes 8 in its elite through FunElite's ×5.
            brick.knockResist = 0.6f; brick.xpMult = 1.6f;
            FunMob("Guarda-Chuva Bravo", MModel.FunUmbrella, "e84848", "f4f4f0", "8ad0ff", 60f, 8f, 4f, MAttack.Bite, MSpecial.Leap, 4f, 1f, 0.5f, 1, 2, 1.8f, 1.6f);
            FunMob("Abacaxi Armado", MModel.FunPineapple, "f0b828", "3aa84a", "8ae0ff", 80f, 8f, 3.6f, MAttack.Spit, MSpecial.Volley, 7f, 1f, 0.55f, 1, 2, 9f, 1.8f);
            FunMob("Coxinha Fujona", MModel.FunCoxinha, "d88a3a", "f0b05a", "ffd08a", 38f, 6f, 5.6f, MAttack.Bite, MSpecial.Leap, 6f, 0.75f, 0.42f, 3, 4, 1.8f, 1.6f);
            FunMob("Pastel de Feira Voador", MModel.FunPastel, "f0c060", "c88a3a", "ffe08a", 50f, 8f, 4.8f, MAttack.Bite, MSpecial.Leap, 5f, 0.9f, 0.5f, 2, 3, 1.8f, 1.6f);
            var capybara = FunMob("Capivara Marrenta", MModel.FunCapybara, "9a6a42", "6a4a2e", "ffb04a", 160f, 12f, 3.6f, MAttack.Bite, MSpecial.Charge, 6f, 1.15f, 0.75f, 1, 1, 1.8f, 1.6f);
            capybara.knockResist = 0.5f; capybara.xpMult = 1.3f;
            var saci = FunMob("Saci Redemoinho", MModel.FunSaci, "5a3a28", "e83a3a", "e8d8b0", 70f, 9f, 5f, MAttack.Slash, MSpecial.Blink, 5f, 0.9f, 0.45f, 1, 2, 1.8f, 1.6f);
            saci.special2 = MSpecial.SporeRing; saci.special2Cd = 9f;
            FunMob("Isopor Bravo", MModel.FunCooler, "f6f8fa", "2a8ae8", "c8f0ff", 100f, 10f, 4f, MAttack.Bite, MSpecial.Charge, 6f, 1f, 0.6f, 1, 2, 1.8f, 1.6f);
            FunMob("Pipoca Saltitante", MModel.FunPopcorn, "fff6d8", "ffd25a", "fff0a0", 26f, 5f, 5f, MAttack.Bite, MSpecial.Leap, 3f, 0.6f, 0.35f, 4, 6, 1.8f, 1.6f);
            FunMob("Pombo da Praça", MModel.FunPigeon, "8e96a8", "5ac8a0", "c8d0e0", 30f, 5f, 5.2f, MAttack.Bite, MSpecial.Leap, 4f, 0.7f, 0.4f, 3, 5, 1.8f, 1.6f);
            // Each FunElite names an existing plain Fun mob; a misspelled base name would add
            // nothing, and no error is raised.
            FunElite("Torradeira Possuída", "Torradeira Turbo 4 Fatias", 1.6f);
            FunElite("Carrinho de Mercado Desgovernado", "Carrinho Lotado de Promoção", 1.5f);
            FunElite("Tijolo de Bigode", "Tijolão Bigodudo", 1.5f);
            FunElite("Capivara Marrenta", "Capivara Chefona", 1.6f);
            FunElite("Lhama Cuspideira", "Lhama Diva", 1.5f);
            FunElite("Pato de Borracha Gigante", "Pato Rei da Banheira", 1.7f);
            FunElite("Cadeira de Plástico Raivosa", "Cadeira do Tio do Pavê", 1.6f);
            FunElite("Isopor Bravo", "Isopor Família", 1.6f);
            // After the colours, the boss builder takes basic attack, special, cooldown, second
            // special, second cooldown, scale and radius.
            Boss("Rei Pombo Gordo", MModel.FunBossPigeon, "8e96a8", "ffd34d", "c8d0e0", MAttack.Smash, MSpecial.Leap, 6f, MSpecial.Slam, 8f, 2.6f, 1.6f);
            Boss("Geladeira Ancestral", MModel.FunBossFridge, "eef4fa", "8ae0ff", "8ae0ff", MAttack.Smash, MSpecial.Volley, 6f, MSpecial.Slam, 9f, 2.4f, 1.5f);
            Boss("Máquina de Lavar Centrifugadora", MModel.FunBossWasher, "f2f4f8", "4a8aff", "8ad8ff", MAttack.Smash, MSpecial.Charge, 5f, MSpecial.SporeRing, 7f, 2.3f, 1.5f);
            Boss("Torre de Pratos Sujos", MModel.FunBossPlates, "f4f4f4", "a86a3a", "ffd08a", MAttack.Smash, MSpecial.Volley, 5f, MSpecial.Slam, 8f, 2.4f, 1.4f);
        }

        /// <summary>Four extra desert monsters plus the Escaravelho Rei-Sol elite, all with look 7.</summary>
        static void AddDesertVariety() {
            // Every def in this method, the elite included, uses this same look value.
            int look = 7;
            Add(new MonsterDef { name = "Escaravelho Solar", drop = 3, zone = Zone.Desert, lvMin = 20, lvMax = 23, model = MModel.Crab, look = look,
                color = C("b8501a"), color2 = C(""), fx = C(""), hp = 130f, dmg = 15f, speed = 4.6f, range = 1.8f,
                basic = MAttack.Bite, special = MSpecial.SunFlare, specialCd = 8f, special2 = MSpecial.Charge, special2Cd = 7f,
                scale = 0.95f, radius = 0.55f, packMin = 2, packMax = 3, attackRate = 1.4f });
            Add(new MonsterDef { name = "Vidrante", drop = 3, zone = Zone.Desert, lvMin = 21, lvMax = 25, model = MModel.FireElemental, look = look,
                color = C("e8c890"), color2 = C(""), fx = C(""), hp = 210f, dmg = 19f, speed = 3.4f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.GlassRain, specialCd = 8f, special2 = MSpecial.Volley, special2Cd = 6f,
                scale = 1.15f, radius = 0.65f, knockResist = 0.3f, xpMult = 1.4f, packMin = 1, packMax = 1, attackRate = 1.7f, projSpeed = 15f });
            Add(new MonsterDef { name = "Simum Errante", drop = 3, zone = Zone.Desert, lvMin = 20, lvMax = 24, model = MModel.IceSpirit, look = look,
                color = C("d8b878"), color2 = C(""), fx = C(""), hp = 170f, dmg = 17f, speed = 4.6f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.SandVortex, specialCd = 8f, special2 = MSpecial.Blink, special2Cd = 7f,
                scale = 1.1f, radius = 0.6f, packMin = 1, packMax = 2, attackRate = 1.6f, projSpeed = 15f });
            Add(new MonsterDef { name = "Chacal de Brasa", drop = 3, zone = Zone.Desert, lvMin = 20, lvMax = 23, model = MModel.Wolf, look = look,
                color = C(""), color2 = C(""), fx = C(""), hp = 120f, dmg = 15f, speed = 6f, range = 1.8f, aggro = 13f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, special2 = MSpecial.ToxicTrail, special2Cd = 9f,
                scale = 0.95f, radius = 0.5f, packMin = 2, packMax = 3, attackRate = 1.3f });
            // Remembers the count so the elite's look is set only if Elite actually appended an
            // entry.
            int before = All.Count;
            // Elite adds two levels, so the base's 20–23 gives the elite 22–25; this runs after
            // RemapLevels and is not stretched.
            Elite("Escaravelho Solar", "Escaravelho Rei-Sol", Zone.Desert, 1.8f);
            // Elite does not copy look, so it is set here on the last appended entry.
            if (All.Count > before) All[All.Count - 1].look = look;
        }

        /// <summary>Elf Valley monsters (forest, levels 20-32). They are kept out of the zone lists
        /// and only tracked here.</summary>
        public static readonly List<MonsterDef> ElfValley = new();
        /// <summary>
        /// Elf Valley elites; among the defs below only Cervo Ancião das Sombras has the elite
        /// flag.
        /// </summary>
        public static readonly List<MonsterDef> ElfValleyElites = new();
        /// <summary>
        /// Follows the same id rule as Add but skips its routing, so these defs reach only All and
        /// the two Elf Valley lists.
        /// </summary>
        static void AddElf(MonsterDef d) {
            d.id = All.Count; All.Add(d);
            (d.elite ? ElfValleyElites : ElfValley).Add(d);
        }
        /// <summary>
        /// Runs after RemapLevels, so the 20–30 and 22–32 bands stay as written, and after
        /// AddDungeonElites, so no dungeon elites are made from these.
        /// </summary>
        static void AddElfValley() {
            AddElf(new MonsterDef { name = "Cervo Sombrio", drop = 2, zone = Zone.Forest, lvMin = 20, lvMax = 30, model = MModel.Boar, look = 5,
                color = C("3a3448"), color2 = C(""), fx = C("8af0ff"), hp = 340f, dmg = 30f, speed = 5.2f, range = 2.4f, aggro = 13f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 6f, special2 = MSpecial.TripleDash, special2Cd = 8f,
                scale = 1.25f, radius = 0.8f, knockResist = 0.3f, xpMult = 1.4f, packMin = 1, packMax = 2, attackRate = 1.6f });
            AddElf(new MonsterDef { name = "Mariposa Lunar", drop = 2, zone = Zone.Forest, lvMin = 20, lvMax = 30, model = MModel.Imp, look = 5,
                color = C(""), color2 = C("8af0ff"), fx = C("ffe8a8"), hp = 240f, dmg = 27f, speed = 5.4f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 6f, special2 = MSpecial.SeekerOrbs, special2Cd = 9f,
                scale = 1.1f, radius = 0.5f, packMin = 1, packMax = 3, attackRate = 1.4f, projSpeed = 16f });
            AddElf(new MonsterDef { name = "Sentinela de Âmbar", drop = 2, zone = Zone.Forest, lvMin = 20, lvMax = 30, model = MModel.Golem, look = 5,
                color = C(""), color2 = C(""), fx = C(""), hp = 560f, dmg = 38f, speed = 3.2f, range = 2.8f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 7f, special2 = MSpecial.Shockline, special2Cd = 9f,
                scale = 1.55f, radius = 1f, knockResist = 0.6f, xpMult = 1.8f, packMin = 1, packMax = 1, attackRate = 2f });
            AddElf(new MonsterDef { name = "Espinhoso da Mata", drop = 2, zone = Zone.Forest, lvMin = 20, lvMax = 30, model = MModel.Boar, look = 6,
                color = C(""), color2 = C(""), fx = C(""), hp = 380f, dmg = 32f, speed = 4.4f, range = 2.2f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, special2 = MSpecial.Whirl, special2Cd = 9f,
                scale = 1.2f, radius = 0.85f, knockResist = 0.45f, xpMult = 1.4f, packMin = 1, packMax = 2, attackRate = 1.7f });
            AddElf(new MonsterDef { name = "Arqueiro Caído", drop = 2, zone = Zone.Forest, lvMin = 20, lvMax = 30, model = MModel.Knight, look = 5,
                color = C("24323a"), color2 = C(""), fx = C(""), hp = 260f, dmg = 30f, speed = 4.6f, range = 11f, aggro = 14f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 6f, special2 = MSpecial.Blink, special2Cd = 9f,
                scale = 1.05f, radius = 0.45f, packMin = 1, packMax = 2, attackRate = 1.5f, projSpeed = 20f });
            // The one Elf Valley elite; AddElf routes it to ElfValleyElites through its elite
            // flag.
            AddElf(new MonsterDef { name = "Cervo Ancião das Sombras", drop = 2, zone = Zone.Forest, lvMin = 22, lvMax = 32, model = MModel.Boar, look = 5,
                color = C("2a2438"), color2 = C(""), fx = C(""), hp = 1700f, dmg = 47f, speed = 5.4f, range = 2.8f, aggro = 15f, leash = 40f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 5f, special2 = MSpecial.Roar, special2Cd = 8f,
                scale = 2f, radius = 1.3f, knockResist = 0.6f, xpMult = 7f, packMin = 1, packMax = 1, attackRate = 1.5f, elite = true });
        }

        // ---------------- Skill kits: second specials for common monsters and their elites ----------------

        /// <summary>Elite name → the common monster it was made from.</summary>
        static readonly string[,] ElitePairs = {
            { "Goro Dourado", "Goro" }, { "Javali Chifre-de-Ferro", "Javali" }, { "Arvoredo Ancião", "Arvoredo" },
            { "Lobo Alfa Sombrio", "Lobo Sombrio" }, { "Escorpião Rubro", "Escorpião" }, { "Olhudo Abissal", "Olhudo" },
            { "Yeti Glacial", "Yeti" }, { "Mímico Voraz", "Mímico" }, { "Chefe Goblin Tribal", "Goblin da Selva" },
            { "Salamandra Infernal", "Salamandra" }, { "Espírito Estelar", "Espírito Prismático" },
            { "Contramestre Maldito", "Esqueleto Pirata" }, { "Chefe de Guerra Orc", "Orc Machadeiro" },
            { "Baro Flamejante", "Baro" }, { "Corrompido Primordial", "Corrompido Voraz" }, { "Gota Viva Cristalina", "Gota Viva" },
            { "Rainha Aranha", "Aranha da Mata" }, { "Devorador das Dunas", "Verme da Areia" },
            { "Caranguejo Rei", "Caranguejo Couraçado" }, { "Tota Rei", "Tota" }
        };

        /// <summary>
        /// Returns the first plain entry with this name, skipping any def with an elite, boss,
        /// giant, raid, abyss, fun, dummy, dungeon or Colossus marker; null when none matches. A
        /// name shared with a raid monster, such as Aranha de Cristal, resolves to the plain one.
        /// </summary>
        static MonsterDef FindCommon(string name) {
            foreach (var d in All)
                if (d.name == name && !d.elite && !d.boss && !d.giant && !d.raid && !d.abyss && !d.fun && !d.dummy
                    && !d.dungeonElite && !d.dungeonBoss && d.colossus < 0) return d;
            return null;
        }
        /// <summary>
        /// Returns the first elite with this name that is neither raid, boss nor dungeon elite, or
        /// null.
        /// </summary>
        static MonsterDef FindElite(string name) {
            foreach (var d in All)
                if (d.name == name && d.elite && !d.raid && !d.boss && !d.dungeonElite) return d;
            return null;
        }
        /// <summary>
        /// Sets a second special and cooldown on a plain monster; an unknown name is ignored.
        /// </summary>
        static void Kit(string name, MSpecial sp2, float cd) {
            var d = FindCommon(name); if (d == null) return;
            d.special2 = sp2; d.special2Cd = cd;
        }
        /// <summary>
        /// Like Kit, but targets an elite through FindElite and overwrites whatever second special
        /// it inherited.
        /// </summary>
        static void EliteKit(string name, MSpecial sp2, float cd) {
            var d = FindElite(name); if (d == null) return;
            d.special2 = sp2; d.special2Cd = cd;
        }
        /// <summary>
        /// Runs last in the constructor. It snapshots every second special, applies the plain kits,
        /// lets paired elites follow their rekitted base, applies the elite-only kits, then updates
        /// dungeon elites that still hold Slam.
        /// </summary>
        static void ApplySkillKits() {
            // The snapshot lets the later loops detect which bases actually changed, so elites of
            // bases that were not rekitted keep their own second special.
            var before = new Dictionary<MonsterDef, MSpecial>();
            foreach (var d in All) before[d] = d.special2;
            // Tota now gets ToxicTrail on 13 s; its elite Tota Rei follows in the pairs loop
            // below.
            Kit("Tota", MSpecial.ToxicTrail, 13f);
            Kit("Goro", MSpecial.Whirl, 12f);
            Kit("Javali", MSpecial.TripleDash, 12f);
            Kit("Gota Viva", MSpecial.ToxicTrail, 12f);
            Kit("Toio", MSpecial.PoisonCloud, 13f);
            Kit("Sapo do Prado", MSpecial.TonguePull, 11f);
            Kit("Lobo do Bosque", MSpecial.Howl, 14f);
            Kit("Lobo Sombrio", MSpecial.Howl, 13f);
            // Kit matches the exact name, so "Goblin" affects only that entry and not Goblin da
            // Selva, which has its own line.
            Kit("Goblin", MSpecial.SeekerOrbs, 10f);
            Kit("Arvoredo", MSpecial.Shockline, 9f);
            Kit("Orc Machadeiro", MSpecial.Whirl, 9f);
            Kit("Orc Brigão", MSpecial.Roar, 12f);
            Kit("Esqueleto Guerreiro", MSpecial.Guard, 11f);
            Kit("Aranha da Mata", MSpecial.ToxicTrail, 11f);
            Kit("Xamã Goblin", MSpecial.SeekerOrbs, 9f);
            Kit("Escorpião", MSpecial.TripleDash, 10f);
            Kit("Golem de Areia", MSpecial.Shockline, 9f);
            Kit("Cacto Andante", MSpecial.Whirl, 10f);
            Kit("Baro", MSpecial.SeekerOrbs, 10f);
            Kit("Cogumelo Venenoso", MSpecial.PoisonCloud, 10f);
            Kit("Sapo Gigante", MSpecial.TonguePull, 8f);
            Kit("Olhudo", MSpecial.Beam, 9f);
            Kit("Morto-vivo", MSpecial.Roar, 12f);
            Kit("Corrompido", MSpecial.TripleDash, 9f);
            Kit("Fada Sombria", MSpecial.SeekerOrbs, 8f);
            Kit("Yeti", MSpecial.Roar, 12f);
            Kit("Espírito de Gelo", MSpecial.SeekerOrbs, 9f);
            Kit("Floco de Neve", MSpecial.Whirl, 10f);
            Kit("Cavaleiro do Trovão", MSpecial.Shockline, 9f);
            Kit("Sentinela Rúnica", MSpecial.Beam, 9f);
            Kit("Sapo Venenoso", MSpecial.TonguePull, 8f);
            Kit("Goblin da Selva", MSpecial.SeekerOrbs, 9f);
            Kit("Planta Carnívora", MSpecial.TonguePull, 9f);
            Kit("Golem de Magma", MSpecial.Shockline, 9f);
            Kit("Salamandra", MSpecial.ToxicTrail, 9f);
            Kit("Golem de Cristal", MSpecial.Shockline, 9f);
            Kit("Espírito Prismático", MSpecial.Beam, 9f);
            Kit("Esqueleto Pirata", MSpecial.Whirl, 9f);
            Kit("Fantasma do Mar", MSpecial.SeekerOrbs, 9f);
            // Elites inherit their base's new kit (a bit faster) when the base got one above.
            for (int i = 0; i < ElitePairs.GetLength(0); i++) {
                var elite = FindElite(ElitePairs[i, 0]);
                var common = FindCommon(ElitePairs[i, 1]);
                // Only bases that ended up with a second special are considered; a row whose elite
                // or base is missing is skipped.
                if (elite != null && common != null && common.special2 != MSpecial.None) {
                    // Copies only when the base's special2 differs from the snapshot, that is,
                    // when the base was rekitted above.
                    if (!before.TryGetValue(common, out var old) || old != common.special2) {
                        elite.special2 = common.special2;
                        // The elite's cooldown is 70% of the base's with a 5 s floor: Goro's Whirl
                        // at 12 s gives Goro Dourado 8.4 s, and a 6 s base would give 5 s rather
                        // than 4.2 s.
                        elite.special2Cd = Mathf.Max(5f, common.special2Cd * 0.7f);
                    }
                }
            }
            // These run after the pairs loop, so they override anything copied there; Mímico
            // Voraz, whose base is not rekitted, still gets TonguePull.
            EliteKit("Mímico Voraz", MSpecial.TonguePull, 6f);
            EliteKit("Devorador das Dunas", MSpecial.Shockline, 7f);
            EliteKit("Caranguejo Rei", MSpecial.Guard, 8f);
            EliteKit("Rainha Aranha", MSpecial.PoisonCloud, 7f);
            EliteKit("Corrompido Primordial", MSpecial.TripleDash, 6f);
            EliteKit("Chefe Goblin Tribal", MSpecial.Howl, 9f);
            // Dungeon elites still on the default Slam take over their base's new kit.
            foreach (var d in All) {
                // Only names ending in " Elite" are considered. The Ice Tomb and Ruins raid elites
                // end this way too, but their bases are raid entries, which FindCommon rejects.
                if (d.dungeonElite && d.name != null && d.name.EndsWith(" Elite")) {
                    // Strips the six-character " Elite" suffix, so "Goro Elite" looks up "Goro".
                    var common = FindCommon(d.name.Substring(0, d.name.Length - 6));
                    // A dungeon elite whose base had no second special received Slam on 9 s in
                    // AddDungeonElites. It takes over the base's new kit only if it still holds
                    // Slam and the base changed here; Goro Elite, for example, would then get
                    // Whirl on 12 s.
                    if (common != null && before.TryGetValue(common, out var old) && old != common.special2 && d.special2 == MSpecial.Slam) {
                        d.special2 = common.special2;
                        // Unlike paired elites, dungeon elites copy the base cooldown unchanged.
                        d.special2Cd = common.special2Cd;
                    }
                }
            }
        }

        /// <summary>
        /// Parses a hex colour string through VoxelFactory.Hex; all the string colours in this file
        /// go through here.
        /// </summary>
        static Color C(string h) { return VoxelFactory.Hex(h); }

        // ---------------- Roster storage ----------------
        public static readonly List<MonsterDef> All = new();
        /// <summary>
        /// Receives every entry Add sees with the abyss flag, elites included: the ocean-floor
        /// monsters, lake fish and lake turtles.
        /// </summary>
        public static readonly List<MonsterDef> Abyss = new();
        /// <summary>
        /// Ids of the thunder dragon, training dummy, Kraken and ghost ship, stored as each is
        /// registered in the static constructor.
        /// </summary>
        public static int BossId, DummyId, KrakenId, DavyId;
        /// <summary>
        /// Plain monsters per zone, filled by Add and read by ForZone.
        /// </summary>
        static readonly Dictionary<Zone, List<MonsterDef>> byZone = new();
        /// <summary>
        /// Elites per zone, filled by Add with elites that are not fun, raid or abyss entries, and
        /// read by ElitesFor.
        /// </summary>
        static readonly Dictionary<Zone, List<MonsterDef>> eliteByZone = new();
        /// <summary>
        /// Maps a zone to its giant region boss id. Giant writes it, and a later Giant call for the
        /// same zone would replace the earlier id.
        /// </summary>
        static readonly Dictionary<Zone, int> regionBoss = new();

        /// <summary>
        /// C# runs this once, before any member of MonsterDefs is first used, so every list and id
        /// is complete when callers read them. The first nine Add calls fix ids 0–8, which the
        /// index-based Giant calls below rely on.
        /// </summary>
        static MonsterDefs() {
            // Tota is id 0 and the base of the Rei Gosma giant.
            Add(new MonsterDef { name = "Tota", drop = 0, zone = Zone.Meadow, lvMin = 1, lvMax = 3, model = MModel.Blob,
                color = C(""), color2 = C(""), fx = C("b8ecff"), hp = 42f, dmg = 6f, speed = 3.2f, range = 1.5f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 7f, scale = 0.85f, radius = 0.5f, packMin = 2, packMax = 3, attackRate = 1.8f });
            Add(new MonsterDef { name = "Javali", drop = 1, zone = Zone.Meadow, lvMin = 2, lvMax = 5, model = MModel.Boar,
                color = C(""), color2 = C(""), fx = C(""), hp = 70f, dmg = 9f, speed = 4.4f, range = 1.8f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 6f, radius = 0.6f, packMin = 1, packMax = 2 });
            Add(new MonsterDef { name = "Lobo Sombrio", drop = 2, zone = Zone.Forest, lvMin = 5, lvMax = 8, model = MModel.Wolf,
                color = C(""), color2 = C(""), fx = C(""), hp = 85f, dmg = 11f, speed = 5.8f, range = 1.8f, aggro = 13f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, radius = 0.55f, packMin = 2, packMax = 3, attackRate = 1.3f });
            Add(new MonsterDef { name = "Goblin", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 10, model = MModel.Goblin,
                color = C("6aa84f"), color2 = C(""), fx = C(""), hp = 95f, dmg = 12f, speed = 4.8f, range = 2f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 6f, scale = 0.8f, packMin = 2, packMax = 4, attackRate = 1.4f });
            Add(new MonsterDef { name = "Escorpião", drop = 3, zone = Zone.Desert, lvMin = 10, lvMax = 13, model = MModel.Scorpion,
                color = C("c4482c"), color2 = C(""), fx = C(""), hp = 150f, dmg = 16f, speed = 4.2f, range = 2f,
                basic = MAttack.Bite, special = MSpecial.Volley, specialCd = 6f, radius = 0.7f, packMin = 1, packMax = 2 });
            Add(new MonsterDef { name = "Golem de Areia", drop = 3, zone = Zone.Desert, lvMin = 11, lvMax = 14, model = MModel.Golem,
                color = C("d9b06a"), color2 = C("a8834b"), fx = C(""), hp = 320f, dmg = 24f, speed = 2.9f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 7f, scale = 1.55f, radius = 0.95f, knockResist = 0.6f,
                xpMult = 1.8f, packMin = 1, packMax = 1, attackRate = 2.1f });
            Add(new MonsterDef { name = "Cogumelo Venenoso", drop = 4, zone = Zone.Swamp, lvMin = 12, lvMax = 15, model = MModel.Mushroom,
                color = C(""), color2 = C(""), fx = C("d18aff"), hp = 140f, dmg = 14f, speed = 3f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.SporeRing, specialCd = 7f, radius = 0.6f, packMin = 2, packMax = 3, attackRate = 1.9f, projSpeed = 12f });
            Add(new MonsterDef { name = "Sapo Gigante", drop = 4, zone = Zone.Swamp, lvMin = 13, lvMax = 16, model = MModel.Frog,
                color = C("4fa86b"), color2 = C("f0e08a"), fx = C("aaff8a"), hp = 220f, dmg = 18f, speed = 3.8f, range = 3.2f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 5f, scale = 1.3f, radius = 0.85f, knockResist = 0.3f,
                xpMult = 1.3f, packMin = 1, packMax = 2 });
            Add(new MonsterDef { name = "Yeti", drop = 5, zone = Zone.Ice, lvMin = 15, lvMax = 19, model = MModel.Yeti,
                color = C("eef2f8"), color2 = C(""), fx = C("bfe6ff"), hp = 420f, dmg = 28f, speed = 3.9f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 1.65f, radius = 1f, knockResist = 0.5f,
                xpMult = 1.8f, packMin = 1, packMax = 1, attackRate = 1.9f });
            Add(new MonsterDef { name = "Espírito de Gelo", drop = 5, zone = Zone.Ice, lvMin = 16, lvMax = 19, model = MModel.IceSpirit,
                color = C(""), color2 = C(""), fx = C("bfeaff"), hp = 180f, dmg = 20f, speed = 4.5f, range = 10f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.6f, packMin = 1, packMax = 2, attackRate = 1.6f, projSpeed = 16f });
            Add(new MonsterDef { name = "Cavaleiro do Trovão", drop = 6, zone = Zone.Ruins, lvMin = 18, lvMax = 22, model = MModel.Knight,
                color = C("2d3561"), color2 = C("63e6ff"), fx = C("63e6ff"), hp = 480f, dmg = 30f, speed = 4.3f, range = 2.5f,
                basic = MAttack.Smash, special = MSpecial.Leap, specialCd = 6f, scale = 1.15f, radius = 0.6f, knockResist = 0.4f,
                xpMult = 1.6f, packMin = 1, packMax = 2, attackRate = 1.7f });
            Add(new MonsterDef { name = "Sentinela Rúnica", drop = 6, zone = Zone.Ruins, lvMin = 19, lvMax = 23, model = MModel.Sentinel,
                color = C("4a4660"), color2 = C("63e6ff"), fx = C("63e6ff"), hp = 260f, dmg = 26f, speed = 3.6f, range = 11f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.7f, packMin = 1, packMax = 2, attackRate = 1.5f, projSpeed = 18f });
            // Built as a local so its id, known only after Add, can be stored in BossId; the boss
            // flag keeps it out of the zone lists.
            var dragon = new MonsterDef { name = "Raijorn, o Dragão do Trovão", drop = 7, zone = Zone.Ruins, lvMin = 25, lvMax = 25, model = MModel.Dragon,
                color = C(""), color2 = C("63e6ff"), fx = C("63e6ff"), hp = 9000f, dmg = 46f, speed = 5.2f, range = 9f, aggro = 42f, leash = 70f,
                basic = MAttack.Bite, special = MSpecial.Breath, specialCd = 6f, special2 = MSpecial.Strikes, special2Cd = 8f,
                scale = 5.6f, radius = 4.6f, knockResist = 1f, xpMult = 80f, attackRate = 1.5f, projSpeed = 20f, boss = true, set = "dragon" };
            Add(dragon);
            BossId = dragon.id;
            Add(new MonsterDef { name = "Sapo Venenoso", drop = 10, zone = Zone.Jungle, lvMin = 24, lvMax = 28, model = MModel.Frog,
                color = C(""), color2 = C("f0e08a"), fx = C("d18aff"), hp = 260f, dmg = 30f, speed = 4f, range = 3.2f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 5f, scale = 1.35f, radius = 0.85f, knockResist = 0.3f,
                xpMult = 1.3f, packMin = 1, packMax = 2 });
            Add(new MonsterDef { name = "Goblin da Selva", drop = 10, zone = Zone.Jungle, lvMin = 24, lvMax = 28, model = MModel.Goblin,
                color = C("3fa89a"), color2 = C(""), fx = C("7affd8"), hp = 200f, dmg = 30f, speed = 5f, range = 2f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 5f, scale = 0.85f, packMin = 2, packMax = 3, attackRate = 1.3f });
            Add(new MonsterDef { name = "Golem de Magma", drop = 8, zone = Zone.Volcano, lvMin = 26, lvMax = 30, model = MModel.Golem,
                color = C("c43a1a"), color2 = C(""), fx = C(""), hp = 560f, dmg = 40f, speed = 3f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 1.6f, radius = 0.95f, knockResist = 0.6f,
                xpMult = 1.8f, packMin = 1, packMax = 1, attackRate = 2f });
            Add(new MonsterDef { name = "Salamandra", drop = 8, zone = Zone.Volcano, lvMin = 26, lvMax = 30, model = MModel.Wolf,
                color = C("d9541f"), color2 = C(""), fx = C(""), hp = 240f, dmg = 33f, speed = 6f, range = 1.8f, aggro = 13f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, radius = 0.55f, packMin = 2, packMax = 3, attackRate = 1.3f });
            Add(new MonsterDef { name = "Golem de Cristal", drop = 9, zone = Zone.Crystal, lvMin = 28, lvMax = 32, model = MModel.Golem,
                color = C(""), color2 = C(""), fx = C(""), hp = 620f, dmg = 42f, speed = 3f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 1.6f, radius = 0.95f, knockResist = 0.6f,
                xpMult = 1.8f, packMin = 1, packMax = 1, attackRate = 2f });
            Add(new MonsterDef { name = "Espírito Prismático", drop = 9, zone = Zone.Crystal, lvMin = 28, lvMax = 32, model = MModel.IceSpirit,
                color = C(""), color2 = C(""), fx = C(""), hp = 300f, dmg = 36f, speed = 4.6f, range = 10f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.6f, packMin = 1, packMax = 2, attackRate = 1.5f, projSpeed = 17f });
            Add(new MonsterDef { name = "Esqueleto Pirata", drop = 11, zone = Zone.Pirate, lvMin = 30, lvMax = 35, model = MModel.Skeleton,
                color = C(""), color2 = C("c0a040"), fx = C(""), hp = 420f, dmg = 44f, speed = 5f, range = 2.1f,
                basic = MAttack.Slash, special = MSpecial.Charge, specialCd = 5f, packMin = 2, packMax = 3, attackRate = 1.3f, xpMult = 1.3f });
            Add(new MonsterDef { name = "Fantasma do Mar", drop = 11, zone = Zone.Pirate, lvMin = 30, lvMax = 35, model = MModel.IceSpirit,
                color = C(""), color2 = C(""), fx = C("7affe8"), hp = 360f, dmg = 42f, speed = 4.8f, range = 11f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.6f, packMin = 1, packMax = 2, attackRate = 1.4f, projSpeed = 18f });

            // The index-based giants use ids 0, 2, 5, 7 and 8 (Tota, Lobo Sombrio, Golem de Areia,
            // Sapo Gigante and Yeti). Example: Rei Gosma from Tota gets hp 42 × 14 = 588 and scale
            // 0.85 × 3.4 = 2.89.
            Giant(0, "Rei Gosma", Zone.Meadow, 8, 3.4f);
            Giant(2, "Lobo Ancião", Zone.Forest, 13, 3f);
            Giant(5, "Colosso das Areias", Zone.Desert, 18, 3f);
            Giant(7, "Matriarca dos Sapos", Zone.Swamp, 20, 3f);
            Giant(8, "Yeti Ancestral", Zone.Ice, 23, 2.8f);
            // Passing -1 together with a base name makes Giant search by name; the name search is
            // used whenever baseName is not null.
            Giant(-1, "Rainha da Selva", Zone.Jungle, 31, 3f, "Sapo Venenoso");
            Giant(-1, "Titã de Magma", Zone.Volcano, 34, 2.8f, "Golem de Magma");
            Giant(-1, "Golem Prismático Supremo", Zone.Crystal, 36, 2.8f, "Golem de Cristal");
            Giant(-1, "Capitão Fantasma", Zone.Pirate, 38, 3f, "Esqueleto Pirata");
            Giant(-1, "Cavaleiro do Trovão Caído", Zone.Ruins, 28, 2.6f, "Cavaleiro do Trovão");

            // The dummy is appended to All directly rather than through Add, so it is in no zone
            // list; its dummy flag also makes RemapLevels and AddDungeonElites skip it.
            var dummy = new MonsterDef { name = "Boneco de Treino", zone = Zone.Sky, lvMin = 1, lvMax = 1, model = MModel.Dummy,
                color = C("c9a46a"), color2 = C(""), fx = Color.white, hp = 5000f, dmg = 0f, speed = 0f, aggro = 0f, range = 0f,
                basic = MAttack.Bite, special = MSpecial.None, scale = 1f, radius = 0.5f, knockResist = 1f, dummy = true };
            dummy.id = All.Count; All.Add(dummy);
            DummyId = dummy.id;

            Add(new MonsterDef { name = "Goro", drop = 0, zone = Zone.Meadow, lvMin = 1, lvMax = 4, model = MModel.Goro,
                color = C(""), color2 = C("e8a81f"), fx = C(""), hp = 50f, dmg = 7f, speed = 3.4f, range = 1.5f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 6f, scale = 0.85f, radius = 0.5f, packMin = 2, packMax = 3, attackRate = 1.7f });
            Add(new MonsterDef { name = "Arvoredo", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 10, model = MModel.Treant,
                color = C("7a5434"), color2 = C("4e3420"), fx = C(""), hp = 150f, dmg = 13f, speed = 3.7f, range = 2.2f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 7f, scale = 1.1f, radius = 0.75f, knockResist = 0.3f,
                xpMult = 1.3f, packMin = 1, packMax = 2, attackRate = 1.8f });
            Add(new MonsterDef { name = "Cacto Andante", drop = 3, zone = Zone.Desert, lvMin = 10, lvMax = 14, model = MModel.Cactus,
                color = C(""), color2 = C(""), fx = C(""), hp = 160f, dmg = 15f, speed = 3.4f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 6f, radius = 0.55f, packMin = 1, packMax = 2, attackRate = 1.6f, projSpeed = 16f });
            Add(new MonsterDef { name = "Olhudo", drop = 4, zone = Zone.Swamp, lvMin = 12, lvMax = 16, model = MModel.Eye,
                color = C("f2ece4"), color2 = C(""), fx = C("ff6ad8"), hp = 130f, dmg = 16f, speed = 4.2f, range = 10f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.55f, packMin = 1, packMax = 2, attackRate = 1.5f, projSpeed = 15f });
            Add(new MonsterDef { name = "Floco de Neve", drop = 5, zone = Zone.Ice, lvMin = 15, lvMax = 19, model = MModel.Puff,
                color = C(""), color2 = C("cfe8ff"), fx = C("bfeaff"), hp = 165f, dmg = 18f, speed = 4.6f, range = 1.6f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 5f, scale = 0.9f, radius = 0.55f, packMin = 2, packMax = 4, attackRate = 1.4f });
            // Mímico sets Leap as its second special, so its elite Mímico Voraz inherits Leap
            // instead of the Slam fallback.
            Add(new MonsterDef { name = "Mímico", drop = 6, zone = Zone.Ruins, lvMin = 18, lvMax = 23, model = MModel.Mimic,
                color = C(""), color2 = C(""), fx = C(""), hp = 330f, dmg = 30f, speed = 4.8f, range = 2f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, special2 = MSpecial.Leap, special2Cd = 7f,
                radius = 0.7f, packMin = 1, packMax = 1, xpMult = 1.6f, attackRate = 1.4f });
            // Recolours Rei Gosma after Giant built it from Tota and switches it to the Goro
            // model; matching by name reaches the giant because it is the only entry with that
            // name.
            foreach (var d in All) {
                if (d.name == "Rei Gosma") {
                    d.model = MModel.Goro;
                    d.color = C("e8402a"); d.color2 = C("a8201a"); d.fx = C("");
                }
            }
            // Each elite copies its base's current levels plus two; RemapLevels later stretches
            // these bands together with the bases.
            Elite("Goro", "Goro Dourado", Zone.Meadow, 1.7f);
            Elite("Javali", "Javali Chifre-de-Ferro", Zone.Meadow, 1.55f);
            Elite("Arvoredo", "Arvoredo Ancião", Zone.Forest, 1.55f);
            Elite("Lobo Sombrio", "Lobo Alfa Sombrio", Zone.Forest, 1.55f);
            Elite("Escorpião", "Escorpião Rubro", Zone.Desert, 1.55f);
            Elite("Olhudo", "Olhudo Abissal", Zone.Swamp, 1.55f);
            Elite("Yeti", "Yeti Glacial", Zone.Ice, 1.4f);
            Elite("Mímico", "Mímico Voraz", Zone.Ruins, 1.55f);
            Elite("Goblin da Selva", "Chefe Goblin Tribal", Zone.Jungle, 1.55f);
            Elite("Salamandra", "Salamandra Infernal", Zone.Volcano, 1.55f);
            Elite("Espírito Prismático", "Espírito Estelar", Zone.Crystal, 1.55f);
            Elite("Esqueleto Pirata", "Contramestre Maldito", Zone.Pirate, 1.4f);

            // Sea bosses set no attacks or specials here. The boss flag keeps them out of every
            // list, so only KrakenId and DavyId reach them.
            var kraken = new MonsterDef { name = "Kraken, o Terror do Norte", drop = 10, zone = Zone.Ocean, lvMin = 32, lvMax = 32, model = MModel.Kraken,
                color = C(""), color2 = C("e08aa0"), fx = C(""), hp = 1900f, dmg = 30f, speed = 7f, range = 30f, aggro = 90f, leash = 160f,
                scale = 1f, radius = 7f, knockResist = 1f, xpMult = 40f, boss = true, sea = true };
            Add(kraken);
            KrakenId = kraken.id;
            var ghostShip = new MonsterDef { name = "Capitão Morvaal, o Navio Fantasma", drop = 10, zone = Zone.Ocean, lvMin = 34, lvMax = 34, model = MModel.GhostShip,
                color = C("26383a"), color2 = C(""), fx = C(""), hp = 2000f, dmg = 30f, speed = 9f, range = 34f, aggro = 95f, leash = 170f,
                scale = 1f, radius = 8f, knockResist = 1f, xpMult = 42f, boss = true, sea = true };
            Add(ghostShip);
            DavyId = ghostShip.id;

            Add(new MonsterDef { name = "Gota Viva", drop = 0, zone = Zone.Meadow, lvMin = 2, lvMax = 5, model = MModel.Dew,
                color = C(""), color2 = C(""), fx = C(""), hp = 55f, dmg = 7f, speed = 3.6f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.SporeRing, specialCd = 7f, scale = 0.85f, radius = 0.5f,
                packMin = 2, packMax = 3, attackRate = 1.7f, projSpeed = 13f });
            Add(new MonsterDef { name = "Orc Machadeiro", drop = 2, zone = Zone.Forest, lvMin = 7, lvMax = 10, model = MModel.Orc,
                color = C(""), color2 = C(""), fx = C(""), hp = 140f, dmg = 16f, speed = 4.2f, range = 2.2f,
                basic = MAttack.Slash, special = MSpecial.Charge, specialCd = 6f, scale = 1.2f, radius = 0.6f, knockResist = 0.3f,
                xpMult = 1.3f, packMin = 1, packMax = 2, attackRate = 1.6f });
            Add(new MonsterDef { name = "Orc Brigão", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 9, model = MModel.Orc,
                color = C("6aa84a"), color2 = C(""), fx = C(""), hp = 125f, dmg = 14f, speed = 4.6f, range = 1.8f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 1.15f, radius = 0.58f, knockResist = 0.2f,
                xpMult = 1.2f, packMin = 2, packMax = 3, attackRate = 1.3f });
            Add(new MonsterDef { name = "Esqueleto Guerreiro", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 10, model = MModel.Bones,
                color = C(""), color2 = C(""), fx = C("7af0ff"), hp = 100f, dmg = 13f, speed = 4.4f, range = 2f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 6f, packMin = 2, packMax = 3, attackRate = 1.4f });
            Add(new MonsterDef { name = "Morto-vivo", drop = 4, zone = Zone.Swamp, lvMin = 12, lvMax = 16, model = MModel.Undead,
                color = C("8fa486"), color2 = C(""), fx = C(""), hp = 190f, dmg = 17f, speed = 3f, range = 1.8f,
                basic = MAttack.Bite, special = MSpecial.SporeRing, specialCd = 8f, packMin = 2, packMax = 3, attackRate = 1.7f, projSpeed = 11f });
            Add(new MonsterDef { name = "Corrompido", drop = 4, zone = Zone.Swamp, lvMin = 13, lvMax = 16, model = MModel.Corrupted,
                color = C(""), color2 = C("2aff8a"), fx = C(""), hp = 200f, dmg = 19f, speed = 4.4f, range = 2f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 5f, packMin = 1, packMax = 2, attackRate = 1.4f });
            Add(new MonsterDef { name = "Baro", drop = 3, zone = Zone.Desert, lvMin = 11, lvMax = 14, model = MModel.Goro,
                color = C("e8402a"), color2 = C("a8201a"), fx = C(""), hp = 150f, dmg = 16f, speed = 4f, range = 8f,
                basic = MAttack.Spit, special = MSpecial.Breath, specialCd = 7f, radius = 0.5f, packMin = 1, packMax = 3, attackRate = 1.6f, projSpeed = 15f });
            Add(new MonsterDef { name = "Esqueleto Ancestral", drop = 6, zone = Zone.Ruins, lvMin = 19, lvMax = 24, model = MModel.Bones,
                color = C(""), color2 = C("2d3561"), fx = C("63e6ff"), hp = 300f, dmg = 29f, speed = 4.6f, range = 2.1f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 5f, special2 = MSpecial.Charge, special2Cd = 8f,
                packMin = 2, packMax = 3, xpMult = 1.2f, attackRate = 1.3f });
            Add(new MonsterDef { name = "Corrompido Voraz", drop = 6, zone = Zone.Ruins, lvMin = 20, lvMax = 25, model = MModel.Corrupted,
                color = C(""), color2 = C("3aff9a"), fx = C("c07aff"), hp = 330f, dmg = 32f, speed = 4.8f, range = 2.1f,
                basic = MAttack.Slash, special = MSpecial.Strikes, specialCd = 7f, special2 = MSpecial.Leap, special2Cd = 6f,
                packMin = 1, packMax = 2, xpMult = 1.4f, attackRate = 1.3f });
            // Elite takes the first entry with the base name, so each base must already be in All
            // when its elite is made.
            Elite("Orc Machadeiro", "Chefe de Guerra Orc", Zone.Forest, 1.4f);
            Elite("Baro", "Baro Flamejante", Zone.Desert, 1.6f);
            Elite("Corrompido Voraz", "Corrompido Primordial", Zone.Ruins, 1.4f);
            Elite("Gota Viva", "Gota Viva Cristalina", Zone.Meadow, 1.6f);

            Add(new MonsterDef { name = "Gosma Explosiva", drop = 0, zone = Zone.Meadow, lvMin = 2, lvMax = 5, model = MModel.Blob,
                color = C(""), color2 = C("c0451a"), fx = C(""), hp = 38f, dmg = 16f, speed = 4.6f, range = 1.6f,
                basic = MAttack.Bite, special = MSpecial.Explode, specialCd = 3f, scale = 0.8f, radius = 0.5f, packMin = 1, packMax = 2, attackRate = 1.8f });
            Add(new MonsterDef { name = "Aranha da Mata", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 9, model = MModel.Spider,
                color = C(""), color2 = C(""), fx = C(""), hp = 110f, dmg = 13f, speed = 5.2f, range = 1.9f,
                basic = MAttack.Bite, special = MSpecial.Web, specialCd = 6f, radius = 0.7f, packMin = 2, packMax = 3, attackRate = 1.3f });
            Add(new MonsterDef { name = "Xamã Goblin", drop = 2, zone = Zone.Forest, lvMin = 7, lvMax = 10, model = MModel.Goblin,
                color = C("7ab84f"), color2 = C(""), fx = C("8affc0"), hp = 90f, dmg = 12f, speed = 4.2f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Mend, specialCd = 7f, scale = 0.85f, packMin = 1, packMax = 1, attackRate = 1.7f, projSpeed = 13f });
            Add(new MonsterDef { name = "Bruxo Corrupto", drop = 4, zone = Zone.Swamp, lvMin = 13, lvMax = 16, model = MModel.Goblin, look = 3,
                color = C(""), color2 = C("3aff9a"), fx = C("c07aff"), hp = 190f, dmg = 20f, speed = 3.4f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.CorruptBolts, specialCd = 6f, special2 = MSpecial.CurseCircle, special2Cd = 10f,
                scale = 1.05f, radius = 0.5f, knockResist = 0.2f, xpMult = 1.3f, packMin = 1, packMax = 1, attackRate = 1.7f, projSpeed = 14f });
            Add(new MonsterDef { name = "Fada Sombria", drop = 4, zone = Zone.Swamp, lvMin = 12, lvMax = 16, model = MModel.Imp, look = 2,
                color = C(""), color2 = C(""), fx = C(""), hp = 150f, dmg = 18f, speed = 5f, range = 8f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 5f, scale = 0.8f, radius = 0.45f,
                packMin = 1, packMax = 2, attackRate = 1.4f, projSpeed = 15f });
            Add(new MonsterDef { name = "Verme da Areia", drop = 3, zone = Zone.Desert, lvMin = 11, lvMax = 14, model = MModel.Worm,
                color = C("c9945a"), color2 = C(""), fx = C(""), hp = 260f, dmg = 22f, speed = 3.8f, range = 2.6f,
                basic = MAttack.Bite, special = MSpecial.Burrow, specialCd = 6f, special2 = MSpecial.Slam, special2Cd = 9f,
                scale = 1.45f, radius = 0.9f, knockResist = 0.5f, xpMult = 1.5f, packMin = 1, packMax = 1, attackRate = 1.7f });
            Add(new MonsterDef { name = "Aranha Glacial", drop = 5, zone = Zone.Ice, lvMin = 15, lvMax = 18, model = MModel.Spider,
                color = C("cfe6ff"), color2 = C(""), fx = C(""), hp = 220f, dmg = 22f, speed = 5.2f, range = 2f,
                basic = MAttack.Bite, special = MSpecial.Web, specialCd = 5f, special2 = MSpecial.Leap, special2Cd = 7f,
                scale = 1.15f, radius = 0.8f, packMin = 1, packMax = 2, attackRate = 1.3f });
            Add(new MonsterDef { name = "Diabrete do Trovão", drop = 6, zone = Zone.Ruins, lvMin = 19, lvMax = 23, model = MModel.Imp,
                color = C("2d3561"), color2 = C(""), fx = C("63e6ff"), hp = 240f, dmg = 27f, speed = 5.4f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 4f, special2 = MSpecial.Volley, special2Cd = 7f,
                scale = 0.85f, radius = 0.45f, packMin = 2, packMax = 3, attackRate = 1.3f, projSpeed = 18f });
            Add(new MonsterDef { name = "Planta Carnívora", drop = 10, zone = Zone.Jungle, lvMin = 24, lvMax = 28, model = MModel.Plant,
                color = C("3fa84a"), color2 = C("e8403a"), fx = C(""), hp = 320f, dmg = 32f, speed = 1.2f, range = 3.2f,
                basic = MAttack.Bite, special = MSpecial.Volley, specialCd = 4f, scale = 1.3f, radius = 0.8f, knockResist = 0.9f,
                xpMult = 1.3f, packMin = 1, packMax = 2, attackRate = 1.4f, projSpeed = 14f });
            Add(new MonsterDef { name = "Diabrete de Fogo", drop = 8, zone = Zone.Volcano, lvMin = 26, lvMax = 30, model = MModel.Imp,
                color = C("a8241a"), color2 = C(""), fx = C(""), hp = 260f, dmg = 34f, speed = 5.6f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 4f, special2 = MSpecial.SporeRing, special2Cd = 8f,
                scale = 0.85f, radius = 0.45f, packMin = 2, packMax = 3, attackRate = 1.3f, projSpeed = 17f });
            Add(new MonsterDef { name = "Gosma de Magma", drop = 8, zone = Zone.Volcano, lvMin = 26, lvMax = 30, model = MModel.Blob,
                color = C("2a2228"), color2 = C(""), fx = C(""), hp = 200f, dmg = 60f, speed = 5f, range = 1.6f,
                basic = MAttack.Bite, special = MSpecial.Explode, specialCd = 3f, scale = 1f, radius = 0.55f, packMin = 1, packMax = 3, attackRate = 1.6f });
            Add(new MonsterDef { name = "Aranha de Cristal", drop = 9, zone = Zone.Crystal, lvMin = 28, lvMax = 32, model = MModel.Spider,
                color = C(""), color2 = C(""), fx = C(""), hp = 340f, dmg = 38f, speed = 5.4f, range = 2f,
                basic = MAttack.Bite, special = MSpecial.Web, specialCd = 5f, special2 = MSpecial.Blink, special2Cd = 8f,
                scale = 1.2f, radius = 0.8f, packMin = 1, packMax = 2, attackRate = 1.3f });
            Add(new MonsterDef { name = "Caranguejo Couraçado", drop = 11, zone = Zone.Pirate, lvMin = 30, lvMax = 35, model = MModel.Crab,
                color = C("d9452a"), color2 = C(""), fx = C(""), hp = 560f, dmg = 46f, speed = 3.8f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 6f, special2 = MSpecial.Slam, special2Cd = 8f,
                scale = 1.4f, radius = 1f, knockResist = 0.7f, xpMult = 1.6f, packMin = 1, packMax = 2, attackRate = 1.8f });
            Elite("Aranha da Mata", "Rainha Aranha", Zone.Forest, 1.8f);
            Elite("Verme da Areia", "Devorador das Dunas", Zone.Desert, 1.6f);
            Elite("Caranguejo Couraçado", "Caranguejo Rei", Zone.Pirate, 1.4f);

            // Abyss (ocean floor)
            Add(new MonsterDef { name = "Tubarão Abissal", drop = 11, zone = Zone.Ocean, lvMin = 20, lvMax = 30, model = MModel.Shark,
                color = C(""), color2 = C("e8eef4"), fx = C(""), abyss = true, hp = 300f, dmg = 30f, speed = 6.4f, range = 2.4f, aggro = 14f, leash = 40f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, scale = 1.15f, radius = 0.8f, knockResist = 0.4f,
                xpMult = 1.4f, packMin = 1, packMax = 2, attackRate = 1.3f });
            Add(new MonsterDef { name = "Peixe-Lanterna", drop = 9, zone = Zone.Ocean, lvMin = 20, lvMax = 30, model = MModel.Angler,
                color = C(""), color2 = C(""), fx = C("8af0ff"), abyss = true, hp = 220f, dmg = 24f, speed = 3.8f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 6f, scale = 1f, radius = 0.7f, xpMult = 1.2f,
                packMin = 1, packMax = 2, attackRate = 1.6f, projSpeed = 13f });
            Add(new MonsterDef { name = "Água-viva Elétrica", drop = 9, zone = Zone.Ocean, lvMin = 20, lvMax = 30, model = MModel.Jelly,
                color = C(""), color2 = C(""), fx = C("63e6ff"), abyss = true, hp = 160f, dmg = 20f, speed = 2.6f, range = 2.2f,
                basic = MAttack.Bite, special = MSpecial.SporeRing, specialCd = 6f, scale = 1f, radius = 0.7f, xpMult = 1f,
                packMin = 2, packMax = 3, attackRate = 1.8f, projSpeed = 10f });
            Add(new MonsterDef { name = "Enguia Trovejante", drop = 11, zone = Zone.Ocean, lvMin = 20, lvMax = 30, model = MModel.Eel,
                color = C(""), color2 = C(""), fx = C("ffe24a"), abyss = true, hp = 260f, dmg = 27f, speed = 5.4f, range = 2.4f,
                basic = MAttack.Bite, special = MSpecial.Strikes, specialCd = 8f, scale = 1f, radius = 0.6f, xpMult = 1.3f,
                packMin = 1, packMax = 2, attackRate = 1.4f });
            Add(new MonsterDef { name = "Caranguejo Abissal", drop = 11, zone = Zone.Ocean, lvMin = 20, lvMax = 30, model = MModel.Crab,
                color = C(""), color2 = C("8af0ff"), fx = C("63e6ff"), abyss = true, hp = 420f, dmg = 32f, speed = 3.6f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 6f, special2 = MSpecial.Slam, special2Cd = 8f,
                scale = 1.3f, radius = 0.95f, knockResist = 0.7f, xpMult = 1.5f, packMin = 1, packMax = 1, attackRate = 1.8f });
            // Megalodonte carries both the elite and abyss flags; Add tests abyss first, so it
            // goes to Abyss rather than to an ocean elite list.
            Add(new MonsterDef { name = "Megalodonte", drop = 11, zone = Zone.Ocean, lvMin = 22, lvMax = 32, model = MModel.Shark,
                color = C("3a4458"), color2 = C("d8dce4"), fx = C(""), abyss = true, elite = true, hp = 1500f, dmg = 48f, speed = 6.6f, range = 3.4f,
                aggro = 18f, leash = 50f, basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 4f, special2 = MSpecial.Slam, special2Cd = 7f,
                scale = 2.2f, radius = 1.6f, knockResist = 0.8f, xpMult = 7f, packMin = 1, packMax = 1, attackRate = 1.4f });

            // The order of the passes below matters. Lake monsters are remapped with the rest,
            // raid monsters come after the remap so their bands stay as written, dungeon elites
            // are cloned only from entries present at that point, and the skill kits run last so
            // they see every entry.
            AddLakeMonsters();
            // RemapLevels touches every entry added so far, bases and elites alike; later passes
            // either add monsters at their written levels or remap them themselves.
            RemapLevels();
            AddRaidMonsters();
            // Needs the giants from the Giant calls and the remapped levels, since each dungeon
            // elite copies its base's band.
            AddDungeonElites();
            AddForgotten();
            // Must follow AddRaidMonsters, whose ids it reads, and AddDungeonElites, since it
            // skips bases already present in eliteOf.
            AddRaidElites();
            AddMeadowVariety();
            AddSurvivorsFun();
            AddIceTomb();
            AddElfValley();
            AddOpenGuardians();
            AddDesertVariety();
            // Needs NecroId, which AddRaidMonsters sets.
            AddRaidShades();
            // Needs every entry, including the dungeon elites, which it matches by name.
            ApplySkillKits();
        }

        /// <summary>Extra meadow/forest monsters plus the Tota Rei elite, remapped to the current zone levels.</summary>
        static void AddMeadowVariety() {
            // Start index, so the remap loop below touches only the entries appended here, which
            // arrive after the global RemapLevels.
            int first = All.Count;
            Add(new MonsterDef { name = "Toio", drop = 0, zone = Zone.Meadow, lvMin = 1, lvMax = 3, model = MModel.Mushroom,
                color = C(""), color2 = C(""), fx = C(""), hp = 40f, dmg = 6f, speed = 3f, range = 1.5f,
                basic = MAttack.Bite, special = MSpecial.SporeRing, specialCd = 8f, scale = 0.7f, radius = 0.45f, packMin = 2, packMax = 3, attackRate = 1.8f });
            Add(new MonsterDef { name = "Sapo do Prado", drop = 0, zone = Zone.Meadow, lvMin = 2, lvMax = 4, model = MModel.Frog,
                color = C("7fd06a"), color2 = C(""), fx = C(""), hp = 50f, dmg = 7f, speed = 3.6f, range = 7f,
                basic = MAttack.Spit, special = MSpecial.Leap, specialCd = 6f, scale = 0.6f, radius = 0.45f,
                packMin = 2, packMax = 3, attackRate = 1.9f, projSpeed = 12f });
            Add(new MonsterDef { name = "Laco", drop = 0, zone = Zone.Meadow, lvMin = 1, lvMax = 4, model = MModel.Puff,
                color = C(""), color2 = C(""), fx = C(""), hp = 45f, dmg = 6f, speed = 3.4f, range = 1.6f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 7f, scale = 0.75f, radius = 0.45f, packMin = 2, packMax = 4, attackRate = 1.8f });
            Add(new MonsterDef { name = "Lobo do Bosque", drop = 2, zone = Zone.Forest, lvMin = 4, lvMax = 7, model = MModel.Wolf,
                color = C(""), color2 = C(""), fx = C(""), hp = 70f, dmg = 9f, speed = 5.4f, range = 1.8f, aggro = 12f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 6f, scale = 0.85f, radius = 0.5f, packMin = 2, packMax = 4, attackRate = 1.4f });
            // Elite copies Tota's band, already remapped, plus two.
            Elite("Tota", "Tota Rei", Zone.Meadow, 1.7f);
            for (int i = first; i < All.Count; i++) {
                var d = All[i];
                int z = (int)d.zone;
                // Zones whose index lies outside the level tables are left at their written
                // levels.
                if (z < 0 || z >= Zones.MinLv.Length) continue;
                int oldMin = Zones.OldMinLv[z], oldMax = Zones.OldMaxLv[z];
                int newMin = Zones.MinLv[z], newMax = Zones.MaxLv[z];
                // Nothing changes when the zone has no old band (oldMax ≤ 0) or its band is
                // unchanged.
                if (oldMax <= 0 || (oldMin == newMin && oldMax == newMax)) continue;
                // Scale factor between the bands; Max(1, …) avoids dividing by zero when the old
                // band is a single level.
                float k = (float)(newMax - newMin) / Mathf.Max(1, oldMax - oldMin);
                d.lvMin = Mathf.RoundToInt(newMin + (d.lvMin - oldMin) * k);
                // Same linear map for the upper level, clamped so it never falls below the new
                // lower level.
                d.lvMax = Mathf.Max(d.lvMin, Mathf.RoundToInt(newMin + (d.lvMax - oldMin) * k));
            }
        }

        /// <summary>Stretches each monster's level band from the old zone range to the current one.</summary>
        static void RemapLevels() {
            // Covers every entry registered so far, including giants, lake monsters and elites.
            foreach (var d in All) {
                int z = (int)d.zone;
                // The dummy keeps its level 1 whatever its zone's tables say.
                if (z < 0 || z >= Zones.MinLv.Length || d.dummy) continue;
                int oldMin = Zones.OldMinLv[z], oldMax = Zones.OldMaxLv[z];
                int newMin = Zones.MinLv[z], newMax = Zones.MaxLv[z];
                if (oldMax <= 0 || (oldMin == newMin && oldMax == newMax)) continue;
                // Example: for an old band of 10–14 and a current band of 20–28, k = 8 / 4 = 2, so
                // a monster at 11–13 maps to 22–26.
                float k = (float)(newMax - newMin) / Mathf.Max(1, oldMax - oldMin);
                d.lvMin = Mathf.RoundToInt(newMin + (d.lvMin - oldMin) * k);
                // Rounding can collapse a narrow band, so Max keeps lvMax from ever dropping below
                // lvMin.
                d.lvMax = Mathf.Max(d.lvMin, Mathf.RoundToInt(newMin + (d.lvMax - oldMin) * k));
            }
        }

        /// <summary>
        /// Derives a zone elite from the first entry named baseName: five times the hp, 1.55× the
        /// damage, levels raised by two, single-monster packs, and Slam on 7 s as second special
        /// when the base has none.
        /// </summary>
        static void Elite(string baseName, string name, Zone zone, float scaleMul = 1.55f) {
            MonsterDef b = null;
            // Matches the first entry with that name, whatever its flags; with no match nothing is
            // added.
            foreach (var d in All) if (d.name == baseName) { b = d; break; }
            if (b == null) return;
            // Worked example for Goro Dourado from Goro: hp 50 → 250, dmg 7 → 10.85, levels 1–4 →
            // 3–6 before remapping, and scale 0.85 × 1.7 ≈ 1.45.
            Add(new MonsterDef {
                name = name, drop = b.drop, zone = zone, lvMin = b.lvMin + 2, lvMax = b.lvMax + 2, model = b.model,
                color = Color.Lerp(b.color, b.fx, 0.22f), color2 = b.color2, fx = Color.Lerp(b.fx, C(""), 0.35f),
                hp = b.hp * 5f, dmg = b.dmg * 1.55f, speed = b.speed * 1.05f, aggro = b.aggro + 3f, leash = b.leash + 8f,
                range = b.range, basic = b.basic, special = b.special, specialCd = b.specialCd * 0.8f,
                special2 = b.special2 == MSpecial.None ? MSpecial.Slam : b.special2, special2Cd = 7f,
                scale = b.scale * scaleMul, radius = b.radius * scaleMul, knockResist = Mathf.Max(0.5f, b.knockResist),
                attackRate = b.attackRate * 0.9f, projSpeed = b.projSpeed * 1.1f, xpMult = b.xpMult * 5f,
                packMin = 1, packMax = 1, elite = true
            });
        }

        /// <summary>
        /// Returns null, not an empty list, for a zone without elites, unlike ForZone, which falls
        /// back to the meadow.
        /// </summary>
        public static List<MonsterDef> ElitesFor(Zone z) {
            return eliteByZone.TryGetValue(z, out var list) ? list : null;
        }

        /// <summary>Region boss: a giant version of a base monster (by index, or by name when given).</summary>
        static void Giant(int baseIndex, string name, Zone zone, int level, float scaleMul, string baseName = null) {
            // Searches by name when one is given, otherwise by index; an out-of-range index or an
            // unknown name adds nothing.
            MonsterDef b = null;
            if (baseName != null) {
                foreach (var d in All) if (d.name == baseName) { b = d; break; }
            } else if (baseIndex >= 0 && baseIndex < All.Count) {
                b = All[baseIndex];
            }
            if (b == null) return;
            // Stats scale from the base: hp ×14, dmg ×1.7, range × scaleMul × 0.75, fixed aggro 26
            // and leash 48, and Slam as second special on 13 s. For Yeti Ancestral from Yeti that
            // gives hp 5880 and range 2.6 × 2.8 × 0.75 = 5.46.
            var g = new MonsterDef {
                name = name, drop = b.drop, zone = zone, lvMin = level, lvMax = level, model = b.model,
                color = Color.Lerp(b.color, Color.black, 0.18f), color2 = b.color2, fx = b.fx,
                hp = b.hp * 14f, dmg = b.dmg * 1.7f, speed = b.speed * 1.05f, range = b.range * scaleMul * 0.75f,
                aggro = 26f, leash = 48f, basic = b.basic,
                special = b.special == MSpecial.None ? MSpecial.Slam : b.special, specialCd = 8f,
                special2 = MSpecial.Slam, special2Cd = 13f,
                scale = b.scale * scaleMul, radius = b.radius * scaleMul, knockResist = 1f, xpMult = 16f,
                attackRate = b.attackRate, projSpeed = b.projSpeed * 1.2f, boss = true, giant = true
            };
            // Appended directly rather than through Add, so giants stay out of every zone list and
            // are reached through regionBoss.
            g.id = All.Count; All.Add(g);
            // One giant per zone; a second Giant call for the same zone would overwrite the first.
            regionBoss[zone] = g.id;
        }

        /// <summary>Lake fish and turtles (levels 1-30, abyss-flagged so they stay out of the land lists).</summary>
        static void AddLakeMonsters() {
            // Local fish factory: hp and damage scale with size (120 and 12 per unit of scale),
            // every fish spans levels 1–30, and anglers spit while the rest bite.
            void Fish(string n, Zone z, MModel model, string c, string c2, string fx, float scale, int pMin, int pMax, MSpecial sp) {
                Add(new MonsterDef {
                    name = n, drop = 9, zone = z, lvMin = 1, lvMax = 30, model = model,
                    color = C(c), color2 = C(c2), fx = C(fx), abyss = true,
                    hp = 120f * scale, dmg = 12f * scale, speed = 5.2f, range = 2f, aggro = 10f, leash = 30f,
                    basic = model == MModel.Angler ? MAttack.Spit : MAttack.Bite, special = sp, specialCd = 6f,
                    scale = scale, radius = 0.5f * scale, xpMult = 1f, packMin = pMin, packMax = pMax,
                    attackRate = 1.3f, projSpeed = 12f
                });
            }
            // With elite set, LakeTurtle multiplies hp by 5 and damage by 1.6 and enlarges the
            // body; the abyss flag keeps all lake creatures in the Abyss list.
            LakeTurtle("Tartaruga Gigante do Lago", Zone.Meadow, "5a8a4a", "9ac07a", "00000000", 1f, false);
            Fish("Enguia do Lago", Zone.Meadow, MModel.Eel, "6a7a4a", "c8d89a", "8af0ff", 0.8f, 1, 2, MSpecial.Strikes);
            LakeTurtle("Tartaruga Anciã do Lago", Zone.Meadow, "4a7a3a", "8ab06a", "ffd34d", 1f, true);
            LakeTurtle("Tartaruga Musgosa", Zone.Forest, "3a5a32", "6a8a5a", "7aff9a", 1.15f, false);
            Fish("Enguia das Raízes", Zone.Forest, MModel.Eel, "2f4a2a", "8ad0a0", "7aff9a", 0.9f, 1, 2, MSpecial.Strikes);
            Fish("Peixe-Lanterna do Bosque", Zone.Forest, MModel.Angler, "2a3a2a", "5a6a4a", "c8ff6a", 0.8f, 1, 1, MSpecial.Volley);
            LakeTurtle("Tartaruga Ancestral da Floresta", Zone.Forest, "2f4a2a", "5a7a4a", "7aff9a", 1.15f, true);
            // A piranha at scale 0.5 gets hp 60, dmg 6 and radius 0.25, in packs of 3–4.
            Fish("Piranha do Oásis", Zone.Desert, MModel.Shark, "c8a050", "f0e0b0", "ff6a3a", 0.5f, 3, 4, MSpecial.Charge);
            LakeTurtle("Tartaruga de Casco de Areia", Zone.Desert, "c89a5a", "e8c88a", "ffb04a", 1.25f, false);
            LakeTurtle("Guardiã do Oásis", Zone.Desert, "b07a3a", "e0b878", "ffd34d", 1.25f, true);
            Fish("Piranha Rubi", Zone.Jungle, MModel.Shark, "b8303a", "f0c0b0", "ff4a3a", 0.5f, 3, 5, MSpecial.Charge);
            LakeTurtle("Jabuti-Gigante da Selva", Zone.Jungle, "4a6a2a", "a8a05a", "ff9a3a", 1.3f, false);
            LakeTurtle("Rei-Jabuti da Selva", Zone.Jungle, "3a5a22", "908848", "ff9a3a", 1.3f, true);
            LakeTurtle("Tartaruga de Gelo", Zone.Ice, "9fd8f0", "d8f0ff", "8af0ff", 1.4f, false);
            Fish("Enguia Glacial", Zone.Ice, MModel.Eel, "5a8aa0", "d8f0ff", "8af0ff", 1f, 1, 2, MSpecial.Strikes);
            LakeTurtle("Colosso de Gelo das Águas", Zone.Ice, "7ab8d8", "c8e8ff", "ffffff", 1.4f, true);
            Fish("Água-viva Rúnica", Zone.Ruins, MModel.Jelly, "8a7aff", "63e6ff", "b46bff", 1f, 2, 3, MSpecial.SporeRing);
            Fish("Guardião Afogado", Zone.Ruins, MModel.Angler, "3a3a5a", "6a6a8a", "63e6ff", 1.1f, 1, 1, MSpecial.Volley);
            LakeTurtle("Tartaruga Rúnica", Zone.Ruins, "5a5670", "8a86a0", "63e6ff", 1.35f, true);
            LakeTurtle("Tartaruga Marinha Gigante", Zone.Ocean, "3a7a6a", "a8d0b0", "00000000", 1.6f, false);
        }

        /// <summary>
        /// Returns the giant id for a zone, or -1 for a zone that had no Giant call.
        /// </summary>
        public static int RegionBoss(Zone z) { return regionBoss.TryGetValue(z, out int v) ? v : -1; }

        /// <summary>
        /// Builds a new list on every read, with each giant id once, in the dictionary's
        /// enumeration order.
        /// </summary>
        public static List<int> RegionBossIds {
            get {
                var ids = new List<int>();
                foreach (int id in regionBoss.Values) if (!ids.Contains(id)) ids.Add(id);
                return ids;
            }
        }

        /// <summary>Registers a monster; only plain monsters and elites go into the per-zone lists.</summary>
        static void Add(MonsterDef d) {
            // The id equals the entry's position in All, which Get, direct All[id] lookups and
            // every stored id field depend on.
            d.id = All.Count;
            All.Add(d);
            // Fun and raid entries stay in All only. Because the checks run in this order, a raid
            // elite never reaches eliteByZone and an abyss elite goes to Abyss.
            if (d.fun || d.raid) return;
            if (d.abyss) { Abyss.Add(d); return; }
            // Bosses, the sea bosses and Colossi among them, are kept out of every per-zone list.
            if (d.boss) return;
            if (d.elite) {
                // Creates a zone's list the first time an entry for that zone arrives.
                if (!eliteByZone.TryGetValue(d.zone, out var elites)) eliteByZone[d.zone] = elites = new List<MonsterDef>();
                elites.Add(d);
                return;
            }
            if (!byZone.TryGetValue(d.zone, out var list)) byZone[d.zone] = list = new List<MonsterDef>();
            list.Add(d);
        }

        /// <summary>
        /// Falls back to the meadow list for any zone without plain monsters; that list exists
        /// because Tota is registered first.
        /// </summary>
        public static List<MonsterDef> ForZone(Zone z) {
            return byZone.TryGetValue(z, out var list) ? list : byZone[Zone.Meadow];
        }

        /// <summary>
        /// Clamps the id into range, so -1 yields the first entry and an oversized id the last,
        /// instead of throwing.
        /// </summary>
        public static MonsterDef Get(int id) { return All[Mathf.Clamp(id, 0, All.Count - 1)]; }

        public static int Xp(MonsterDef d, int level) {
            // Example: a level-10 monster with xpMult 1.8 gives (12 + 90) × 1.8 = 183.6, rounded
            // to 184.
            return Mathf.RoundToInt((12 + 9 * level) * d.xpMult);
        }

        public static int Gold(MonsterDef d, int level, System.Random r) {
            // The random part adds 0–3, since Next's upper bound is exclusive, and xpMult raises
            // gold only above about 1.67. Level 10 with xpMult 1 gives 17 plus 0–3; a boss with
            // xpMult 16 gives 17 × 9.6 = 163.2 → 163, plus 0–3.
            return Mathf.RoundToInt((2f + level * 1.5f) * Mathf.Max(1f, d.xpMult * 0.6f)) + r.Next(0, 4);
        }

        // ---------------- Raid and dungeon ----------------
        public static int CryptGuardId, CryptArcherId, GhoulId, RotterId, AbominationId, WraithId;
        /// <summary>
        /// Ruins raid boss ids, set by AddRaidMonsters.
        /// </summary>
        public static int BoneWardenId, AbominationBossId, WailQueenId, NecroId;
        /// <summary>
        /// Maps a base id to its dungeon elite id; AddDungeonElites, AddRaidElites and AddIceTomb
        /// fill it.
        /// </summary>
        static readonly Dictionary<int, int> eliteOf = new();
        /// <summary>
        /// Maps a zone to its dungeon boss id, filled by AddDungeonElites from the region giants.
        /// </summary>
        static readonly Dictionary<Zone, int> dungeonBossOf = new();

        /// <summary>Dungeon elite made from a base monster, or the base id itself when there is none.</summary>
        public static int DungeonElite(int baseId) { return eliteOf.TryGetValue(baseId, out int v) ? v : baseId; }

        /// <summary>
        /// Makes one dungeon elite for each eligible plain land monster and one dungeon boss for
        /// each region giant; both kinds carry the raid flag, so they stay out of the zone lists.
        /// </summary>
        static void AddDungeonElites()
        {
            // One dungeon elite per common land monster
            foreach (var b in new List<MonsterDef>(All))
            {
                // The loop walks a copy of All because Add appends during the loop, which would
                // break enumeration of All itself. Bosses, raid, abyss, elite, dummy and sea
                // entries are skipped, as is anything in Ocean or Sky.
                if (b.boss || b.raid || b.abyss || b.elite || b.dummy || b.sea || b.zone == Zone.Ocean || b.zone == Zone.Sky) continue;
                // Example for Tota: hp 42 × 3.2 = 134.4 and dmg 6 × 1.4 = 8.4, with levels copied
                // unchanged. A base without a second special gives its elite Slam on 9 s.
                var e = new MonsterDef
                {
                    name = b.name + " Elite", drop = b.drop, zone = b.zone,
                    lvMin = b.lvMin, lvMax = b.lvMax, model = b.model,
                    color = Color.Lerp(b.color, b.fx, 0.18f), color2 = b.color2, fx = Color.Lerp(b.fx, Color.white, 0.3f),
                    hp = b.hp * 3.2f, dmg = b.dmg * 1.4f, speed = b.speed * 1.05f, aggro = b.aggro + 3f, leash = b.leash + 10f,
                    range = b.range, basic = b.basic, special = b.special, specialCd = b.specialCd * 0.85f,
                    special2 = b.special2 == MSpecial.None ? MSpecial.Slam : b.special2,
                    special2Cd = b.special2 == MSpecial.None ? 9f : b.special2Cd,
                    scale = b.scale * 1.25f, radius = b.radius * 1.25f, knockResist = Mathf.Max(0.4f, b.knockResist),
                    attackRate = b.attackRate * 0.92f, projSpeed = b.projSpeed, xpMult = b.xpMult * 3f,
                    packMin = 1, packMax = 1, elite = true, raid = true, dungeonElite = true
                };
                Add(e);
                // Links base to elite for DungeonElite.
                eliteOf[b.id] = e.id;
            }
            // Regional bosses (one Dungeon Boss per zone)
            foreach (var kv in new List<KeyValuePair<Zone, int>>(regionBoss))
            {
                // regionBoss holds ids, so the giant itself is fetched from All.
                var b = All[kv.Value];
                // The dungeon boss keeps the giant's name, hp and damage but is drawn 15% smaller,
                // and its specials recharge faster; the giant's Slam at 13 s becomes 9.75 s.
                var e = new MonsterDef
                {
                    name = b.name, drop = b.drop,
                    zone = b.zone, lvMin = b.lvMin, lvMax = b.lvMax, model = b.model,
                    color = Color.Lerp(b.color, b.fx, 0.12f), color2 = b.color2, fx = Color.Lerp(b.fx, Color.white, 0.2f),
                    hp = b.hp, dmg = b.dmg, speed = b.speed, range = b.range, aggro = 30f, leash = 90f, basic = b.basic,
                    special = b.special, specialCd = b.specialCd * 0.8f,
                    special2 = b.special2, special2Cd = b.special2Cd * 0.75f,
                    scale = b.scale * 0.85f, radius = b.radius * 0.85f, knockResist = 1f, xpMult = b.xpMult * 1.5f,
                    attackRate = b.attackRate * 0.9f, projSpeed = b.projSpeed,
                    packMin = 1, packMax = 1, raid = true, dungeonBoss = true
                };
                Add(e);
                // One dungeon boss per zone, read by DungeonBoss.
                dungeonBossOf[kv.Key] = e.id;
            }
        }

        /// <summary>Ruins raid (levels 19-23): six raid monsters, three raid bosses and Morthak the Necromancer.</summary>
        static void AddRaidMonsters() {
            // Local helper that marks each def as raid and places it in Ruins before registering,
            // so none of them enters the zone lists.
            MonsterDef R(MonsterDef d) {
                d.raid = true;
                d.zone = Zone.Ruins;
                Add(d);
                return d;
            }
            // Each .id is stored; AddRaidElites reads these ids, and AddOpenGuardians copies
            // Sentinela da Cripta by name.
            CryptGuardId = R(new MonsterDef { name = "Sentinela da Cripta", drop = 6, lvMin = 19, lvMax = 21, model = MModel.CryptBones,
                color = C("e6dfca"), color2 = C(""), fx = C("7affc8"), hp = 300f, dmg = 24f, speed = 4.3f, range = 2.2f, aggro = 14f,
                basic = MAttack.Slash, special = MSpecial.Charge, specialCd = 7f, scale = 1.05f, radius = 0.5f, knockResist = 0.3f,
                xpMult = 1.4f, attackRate = 1.5f }).id;
            CryptArcherId = R(new MonsterDef { name = "Arqueiro Ossudo", drop = 6, lvMin = 19, lvMax = 21, model = MModel.CryptArcher,
                color = C(""), color2 = C(""), fx = C("c07aff"), hp = 190f, dmg = 22f, speed = 4f, range = 12f, aggro = 16f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 6f, scale = 1f, radius = 0.45f, xpMult = 1.3f,
                attackRate = 1.6f, projSpeed = 21f }).id;
            GhoulId = R(new MonsterDef { name = "Carniçal", drop = 4, lvMin = 19, lvMax = 21, model = MModel.Ghoul,
                color = C(""), color2 = C(""), fx = C(""), hp = 220f, dmg = 20f, speed = 6.2f, range = 1.9f, aggro = 15f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 5f, scale = 1f, radius = 0.5f, xpMult = 1.3f, attackRate = 1.1f }).id;
            RotterId = R(new MonsterDef { name = "Zumbi Pútrido", drop = 4, lvMin = 19, lvMax = 21, model = MModel.Rotter,
                color = C(""), color2 = C("c8bfa0"), fx = C("8aff3a"), hp = 420f, dmg = 26f, speed = 2.8f, range = 2f,
                basic = MAttack.Smash, special = MSpecial.SporeRing, specialCd = 8f, special2 = MSpecial.Explode, special2Cd = 16f,
                scale = 1.1f, radius = 0.6f, knockResist = 0.4f, xpMult = 1.5f, attackRate = 1.9f, projSpeed = 10f }).id;
            AbominationId = R(new MonsterDef { name = "Abominação Costurada", drop = 4, lvMin = 21, lvMax = 21, model = MModel.Abomination,
                color = C("c9a89a"), color2 = C(""), fx = C("8aff3a"), hp = 1400f, dmg = 36f, speed = 3.4f, range = 2.8f, aggro = 15f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 8f, special2 = MSpecial.Slam, special2Cd = 10f,
                scale = 1.35f, radius = 0.95f, knockResist = 0.85f, xpMult = 6f, attackRate = 2f }).id;
            WraithId = R(new MonsterDef { name = "Espectro Lamentoso", drop = 6, lvMin = 19, lvMax = 21, model = MModel.Wraith,
                color = C("1c2433"), color2 = C(""), fx = C(""), hp = 260f, dmg = 25f, speed = 4.8f, range = 11f, aggro = 16f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 7f, special2 = MSpecial.Volley, special2Cd = 9f,
                scale = 1.05f, radius = 0.5f, xpMult = 1.5f, attackRate = 1.5f, projSpeed = 16f }).id;
            BoneWardenId = R(new MonsterDef { name = "Carcereiro dos Ossos", drop = 6, lvMin = 22, lvMax = 22, model = MModel.CryptBones,
                color = C(""), color2 = C(""), fx = C("63e6ff"), hp = 3200f, dmg = 40f, speed = 4f, range = 2.6f, aggro = 20f, leash = 50f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 9f, special2 = MSpecial.Charge, special2Cd = 8f,
                scale = 2.2f, radius = 1.2f, knockResist = 1f, xpMult = 14f, attackRate = 1.8f }).id;
            AbominationBossId = R(new MonsterDef { name = "Gorgoth, a Carne Costurada", drop = 4, lvMin = 22, lvMax = 22, model = MModel.Abomination,
                color = C("b89080"), color2 = C(""), fx = C("aaff3a"), hp = 3600f, dmg = 44f, speed = 3.6f, range = 3f, aggro = 20f, leash = 50f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 7f, special2 = MSpecial.SporeRing, special2Cd = 9f,
                scale = 2f, radius = 1.4f, knockResist = 1f, xpMult = 15f, attackRate = 2f, projSpeed = 11f }).id;
            WailQueenId = R(new MonsterDef { name = "Rainha dos Lamentos", drop = 6, lvMin = 22, lvMax = 22, model = MModel.Wraith,
                color = C("201a33"), color2 = C(""), fx = C(""), hp = 3000f, dmg = 40f, speed = 4.6f, range = 12f, aggro = 22f, leash = 50f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 6f, special2 = MSpecial.SporeRing, special2Cd = 8f,
                scale = 2f, radius = 1f, knockResist = 1f, xpMult = 14f, attackRate = 1.4f, projSpeed = 17f }).id;
            // Morthak is the only boss-flagged entry this method adds, and AddRaidShades derives
            // the shade from it.
            NecroId = R(new MonsterDef { name = "Morthak, o Necromante", drop = 7, lvMin = 23, lvMax = 23, model = MModel.Necromancer,
                color = C(""), color2 = C("c9a24a"), fx = C(""), hp = 26000f, dmg = 60f, speed = 3.8f, range = 2.2f, aggro = 44f, leash = 90f,
                basic = MAttack.Slash, special = MSpecial.Summon, specialCd = 14f, special2 = MSpecial.Reap, special2Cd = 6.5f,
                scale = 8.4f, radius = 5f, knockResist = 1f, xpMult = 160f, attackRate = 1.35f, projSpeed = 16f, boss = true }).id;
        }

        /// <summary>Dungeon elites for the six Ruins raid monsters.</summary>
        static void AddRaidElites()
        {
            // Only the six raid monsters get dungeon elites here, not the raid bosses.
            int[] all = { CryptGuardId, CryptArcherId, GhoulId, RotterId, AbominationId, WraithId };
            foreach (int bi in all)
            {
                if (bi <= 0 || eliteOf.ContainsKey(bi)) continue; // skip missing/duplicate base id
                // The ids come from AddRaidMonsters and index directly into All.
                var b = All[bi];
                // These multipliers are lower than for the land dungeon elites (hp ×2.6 instead of
                // ×3.2, xp ×2.5 instead of ×3); Carniçal's hp 220 becomes 572.
                var e = new MonsterDef
                {
                    name = b.name + " Elite", drop = b.drop, zone = b.zone,
                    lvMin = b.lvMin, lvMax = b.lvMax, model = b.model,
                    color = Color.Lerp(b.color, b.fx, 0.18f), color2 = b.color2, fx = Color.Lerp(b.fx, Color.white, 0.3f),
                    hp = b.hp * 2.6f, dmg = b.dmg * 1.3f, speed = b.speed * 1.05f, aggro = b.aggro + 3f, leash = b.leash + 10f,
                    range = b.range, basic = b.basic, special = b.special, specialCd = b.specialCd * 0.85f,
                    special2 = b.special2 == MSpecial.None ? MSpecial.Slam : b.special2,
                    special2Cd = b.special2 == MSpecial.None ? 9f : b.special2Cd,
                    scale = b.scale * 1.25f, radius = b.radius * 1.25f, knockResist = Mathf.Max(0.4f, b.knockResist),
                    attackRate = b.attackRate * 0.92f, projSpeed = b.projSpeed, xpMult = b.xpMult * 2.5f,
                    packMin = 1, packMax = 1, elite = true, raid = true, dungeonElite = true
                };
                Add(e);
                eliteOf[bi] = e.id;
            }
        }

        /// <summary>Dungeon version of a zone's regional boss, or -1.</summary>
        public static int DungeonBoss(Zone z) { return dungeonBossOf.TryGetValue(z, out int v) ? v : -1; }

        /// <summary>
        /// Returns the first entry with the exact name, whatever its flags, or null.
        /// </summary>
        static MonsterDef Named(string n) {
            foreach (var d in All) if (d.name == n) return d;
            return null;
        }

        /// <summary>Open-world guardians, one per zone, each a tougher clone of a base monster.</summary>
        public static readonly Dictionary<Zone, MonsterDef> OpenGuardians = new();
        /// <summary>
        /// Runs after the raid monsters exist, since the Ruins guardian copies Sentinela da Cripta,
        /// and before ApplySkillKits, so guardians copy the second special their base had before
        /// the kits.
        /// </summary>
        static void AddOpenGuardians() {
            // Clones the base, clears the raid, dungeon, boss and giant flags, marks the clone
            // elite, then scales it; a missing base name skips that zone.
            void G(Zone z, string baseName, string name, string col, string col2, string fx, float scaleMul) {
                var b = Named(baseName); if (b == null) return;
                var d = b.CloneDef();
                d.name = name; d.zone = z; d.elite = true; d.raid = false; d.dungeonElite = false; d.boss = false; d.giant = false;
                d.color = C(col); d.color2 = C(col2); d.fx = C(fx);
                d.hp = b.hp * 7f; d.dmg = b.dmg * 1.7f; d.speed = b.speed * 1.05f;
                d.aggro = b.aggro + 6f; d.leash = b.leash + 16f;
                // The special cooldown drops to 75% with a 3.5 s floor; Golem de Areia's 7 s gives
                // 5.25 s.
                d.specialCd = Mathf.Max(3.5f, b.specialCd * 0.75f);
                // A base whose second special is still None at this point gives its guardian Roar
                // on 8 s.
                if (d.special2 == MSpecial.None) { d.special2 = MSpecial.Roar; d.special2Cd = 8f; }
                d.scale = b.scale * scaleMul; d.radius = b.radius * scaleMul;
                d.knockResist = Mathf.Max(0.7f, b.knockResist);
                d.xpMult = b.xpMult * 8f;
                d.packMin = d.packMax = 1;
                // Appended directly, so guardians are outside the zone and elite lists and reached
                // only through OpenGuardians.
                d.id = All.Count; All.Add(d);
                // One guardian per zone; the dictionary keeps the last one set for a zone.
                OpenGuardians[z] = d;
            }
            // Colosso de Âmbar example: hp 320 × 7 = 2240, dmg 24 × 1.7 = 40.8, xpMult 1.8 × 8 =
            // 14.4, scale 1.55 × 1.35 ≈ 2.09.
            G(Zone.Meadow,  "Golem de Areia",    "Colosso de Âmbar",        "c89a3a", "ffd36a", "ffe8a0", 1.35f);
            G(Zone.Forest,  "Aranha da Mata",    "Mãe-Teia das Raízes",     "2a2030", "8a5ad8", "c8a0ff", 2.1f);
            G(Zone.Desert,  "Esqueleto Ancestral","Faraó Sahrun",           "e8d090", "2a6ad8", "ffc24a", 1.8f);
            G(Zone.Swamp,   "Cogumelo Venenoso", "Cogumelo-Mãe",            "ff5ac0", "e8dcc0", "6affb0", 2.4f);
            G(Zone.Ice,     "Yeti",              "Titã do Gelo Eterno",     "cfeaff", "4a8ad8", "8fe8ff", 1.45f);
            G(Zone.Ruins,   "Sentinela da Cripta","Guardião do Trono de Ossos","d8d0b8", "2a2440", "9ab8ff", 1.9f);
            G(Zone.Jungle,  "Sapo Venenoso",     "Sapo-Jade Ancestral",     "2ab88a", "f0e08a", "5affc8", 2.2f);
        }

        /// <summary>Per-zone open-world roster by name; falls back to the zone list when fewer than three are found.</summary>
        static readonly Dictionary<Zone, string[]> openRosterNames = new() {
            { Zone.Meadow, new[] { "Gosma Explosiva", "Gota Viva", "Aranha da Mata", "Goblin", "Esqueleto Guerreiro", "Toio" } },
            { Zone.Forest, new[] { "Aranha da Mata", "Lobo Sombrio", "Esqueleto Guerreiro", "Xamã Goblin", "Morto-vivo", "Olhudo" } },
            { Zone.Desert, new[] { "Escorpião", "Golem de Areia", "Esqueleto Ancestral", "Mímico", "Sentinela Rúnica", "Zumbi Pútrido",
                                   "Escaravelho Solar", "Vidrante", "Simum Errante", "Chacal de Brasa" } },
            { Zone.Swamp,  new[] { "Cogumelo Venenoso", "Fada Sombria", "Bruxo Corrupto", "Olhudo", "Corrompido", "Sapo Gigante" } },
            { Zone.Ice,    new[] { "Aranha Glacial", "Espírito de Gelo", "Yeti", "Frostan", "Icenus", "Floco de Neve" } },
            { Zone.Ruins,  new[] { "Sentinela da Cripta", "Arqueiro Ossudo", "Carniçal", "Espectro Lamentoso", "Zumbi Pútrido", "Esqueleto Ancestral" } },
            { Zone.Jungle, new[] { "Goblin da Selva", "Planta Carnívora", "Sapo Venenoso", "Sentinela Rúnica", "Mímico", "Espinhoso da Mata" } },
        };
        /// <summary>
        /// Filled lazily by OpenRoster, one zone at a time, the first time that zone is asked for.
        /// </summary>
        static readonly Dictionary<Zone, List<MonsterDef>> openRoster = new();

        /// <summary>
        /// Returns the cached list when one exists, so later calls for the same zone all get the
        /// same list object.
        /// </summary>
        public static List<MonsterDef> OpenRoster(Zone z) {
            if (openRoster.TryGetValue(z, out var list)) return list;
            list = new List<MonsterDef>();
            if (openRosterNames.TryGetValue(z, out var names)) {
                foreach (var n in names) {
                    // Named takes the first entry with the name, so "Frostan" and "Zumbi Pútrido"
                    // resolve to raid monsters.
                    var d = Named(n);
                    // Unknown names, bosses and the dummy are dropped without error.
                    if (d != null && !d.boss && !d.dummy) list.Add(d);
                }
            }
            // With fewer than three matches, a copy of the zone's plain list is used instead. A
            // zone missing from the names table, such as Forgotten, gets a copy of its ForZone
            // list, which is the meadow list for zones with no plain monsters.
            if (list.Count < 3) list = new List<MonsterDef>(ForZone(z));
            // Fallback results are cached as well, so later changes to byZone are not reflected.
            openRoster[z] = list;
            return list;
        }

        /// <summary>Raid shade: a weaker shadow copy of Morthak.</summary>
        public static int NecroShadeId = -1;
        static void AddRaidShades() {
            // Skips the shade when NecroId was never set; otherwise the shade derives its colours
            // and size from Morthak.
            if (NecroId <= 0) return;
            var n = All[NecroId];
            // Scale is 82% of Morthak's, 8.4 × 0.82 ≈ 6.89, while hp is a fixed 2400 rather than
            // scaled.
            var shade = new MonsterDef {
                name = "Sombra de Morthak", drop = -1, zone = Zone.Ruins, lvMin = 23, lvMax = 23, model = MModel.Necromancer,
                color = Color.Lerp(n.color, C("06040a"), 0.35f), color2 = Color.Lerp(n.color2, C(""), 0.4f), fx = C(""),
                hp = 2400f, dmg = 30f, speed = 4.4f, range = 12f, aggro = 60f, leash = 90f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5.5f, special2 = MSpecial.Blink, special2Cd = 7f,
                scale = n.scale * 0.82f, radius = n.radius * 0.8f, knockResist = 1f, xpMult = 3f,
                attackRate = 1.5f, projSpeed = 17f, packMin = 1, packMax = 1, raid = true
            };
            // The raid flag keeps the shade in All only; NecroShadeId is the way to reach it.
            Add(shade);
            NecroShadeId = shade.id;
        }

        /// <summary>
        /// Shared builder for plain Fun mobs with fixed aggro 14, leash 40 and projectile speed 13;
        /// FunAdd sets the zone and levels.
        /// </summary>
        internal static MonsterDef FunMob(string name, MModel model, string c, string c2, string fx, float hp, float dmg, float speed,
                                          MAttack atk, MSpecial sp, float cd, float scale = 1f, float radius = 0.5f,
                                          int pMin = 1, int pMax = 2, float range = 1.8f, float rate = 1.6f) {
            // Returns the registered def so callers can tweak individual mobs.
            return FunAdd(new MonsterDef {
                name = name, model = model, color = C(c), color2 = C(c2), fx = C(fx),
                hp = hp, dmg = dmg, speed = speed, range = range, basic = atk, special = sp, specialCd = cd,
                scale = scale, radius = radius, packMin = pMin, packMax = pMax, attackRate = rate,
                aggro = 14f, leash = 40f, projSpeed = 13f
            });
        }

        /// <summary>
        /// Lake turtle builder. The elite flag multiplies hp by 5 and damage by 1.6 and switches to
        /// larger size, knockback and xp values; Tartaruga Ancestral da Floresta at hpM 1.15 gets
        /// 260 × 1.15 × 5 = 1495 hp and 28.8 damage.
        /// </summary>
        internal static void LakeTurtle(string n, Zone z, string c, string c2, string fx, float hpM, bool elite = false) {
            // Add tests abyss first, so elite turtles go to Abyss and never to a zone elite list.
            Add(new MonsterDef {
                name = n, drop = 9, zone = z, lvMin = 1, lvMax = 30, model = MModel.Turtle,
                color = C(c), color2 = C(c2), fx = C(fx), abyss = true, elite = elite,
                hp = 260f * hpM * (elite ? 5f : 1f), dmg = 18f * (elite ? 1.6f : 1f), speed = 2.8f, range = 2.4f,
                aggro = 9f, leash = 30f, basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 7f,
                special2 = MSpecial.Slam, special2Cd = 9f,
                scale = elite ? 2.8f : 1.6f, radius = elite ? 1.8f : 1.05f, knockResist = elite ? 0.9f : 0.6f,
                xpMult = elite ? 7f : 1.4f, packMin = 1, packMax = 1, attackRate = 1.7f
            });
        }
    }
}
