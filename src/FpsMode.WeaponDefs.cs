/*
 * Holds the weapon table and the arena mode's shared state, static lookup tables and nested data
 * classes. BuildWeapons fills the static Weapons array once, when the type is initialized. W reads
 * entries from it with a clamped id, and BuildSlotOrder derives the number-key cycling order from
 * each entry's slot. Falloff turns a weapon's range fields into a damage multiplier for a given
 * distance. Bot keeps AI tuning that Setup derives from a skill value, plus per-life state that
 * Reset clears. Soldier computes eye, head and body heights from its crouch blend and lean, and
 * keeps per-weapon ammo in arrays indexed by weapon id.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Arena Rúnica — multiplayer tático:
    /// times, mata-mata/domínio/corrida/todos, armas com dano por distância,
    /// 3 granadas, corpo a corpo, cobertura (apontar de lado) e soldados IA
    /// com navegação no grafo, cobertura e escuta. Até 12 soldados por partida.</summary>
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Tuning record for one weapon. An entry in BuildWeapons that leaves a field out keeps the
        /// default set here, such as one pellet, slot 1 and a 25 to 60 falloff band with a 0.6
        /// floor.
        /// </summary>
        private class WDef
        {
            /// <summary>
            /// Equals the entry's position in the Weapons array for every entry in the table, so
            /// W(id) returns the weapon whose id is id.
            /// </summary>
            public int id;
            public string name;
            public string shortName;
            public WKind kind;
            public float dmg;
            public float headMul = 1.8f;
            public float interval;
            public float reload;
            /// <summary>
            /// Only the Escopeta sets this (0.48). It also sets shellLoad true and reload 0, which
            /// marks it as the one weapon in the table loaded shell by shell.
            /// </summary>
            public float shellTime;
            public int mag;
            public int reserve;
            /// <summary>
            /// Stays 1 for single-projectile weapons. The two shotgun-kind entries set 8 (id 2) and
            /// 12 (id 10).
            /// </summary>
            public int pellets = 1;
            public float spreadHip;
            public float spreadAds;
            public float spreadMove;
            public float bloom;
            public float bloomMax;
            public float recoilPitch;
            public float recoilYaw;
            public float kick;
            public float adsFov = 52f;
            public float adsTime = 0.18f;
            public float moveMul = 1f;
            /// <summary>
            /// Falloff reads rangeFull, rangeEnd and minMul together. Damage is full up to
            /// rangeFull and falls linearly to minMul at rangeEnd. Melee entries set both ranges to
            /// the same value with minMul 1, so distance never lowers their damage.
            /// </summary>
            public float rangeFull = 25f;
            public float rangeEnd = 60f;
            public float minMul = 0.6f;
            /// <summary>
            /// Nonzero only for the Besta (85) and the Lança-Runas (38). Every other entry keeps 0.
            /// </summary>
            public float projSpeed;
            /// <summary>
            /// Only the Lança-Runas sets a splash radius (4.2).
            /// </summary>
            public float splash;
            public Color metal;
            public Color wood;
            public Color glow;
            public Color trail;
            /// <summary>
            /// Only the Arco Sentinela sets scope. It is also the entry with the narrowest adsFov
            /// (18).
            /// </summary>
            public bool scope;
            public bool shellLoad;
            /// <summary>
            /// True only for ids 8 and 9, the two entries whose table comments mark them as
            /// map-only.
            /// </summary>
            public bool power;
            public Snd snd = Snd.Shot;
            public float sndPitch = 1f;
            public float sndVol = 0.6f;
            public float tracerW = 0.035f;
            /// <summary>
            /// Number-key group from 1 to 9. BuildSlotOrder sorts weapons by this, and SlotKeys
            /// holds the key for each group.
            /// </summary>
            public int slot = 1;
        }

        /// <summary>
        /// Starts at -1, which no real field of view or clip distance takes, so a value is
        /// distinguishable from nothing stored yet.
        /// </summary>
        private float savedFov = -1f;
        private float savedNear = -1f;
        private float fovNow = 78f;
        private int rollLastSide = 1;
        private float rollTapT = -9f;
        private readonly List<TraceHit> shotHits = new List<TraceHit>();
        private readonly List<Vector3> shotEnds = new List<Vector3>();
        private readonly List<Proj> projs = new List<Proj>();
        private readonly List<Area> areas = new List<Area>();
        private readonly List<Transient> transients = new List<Transient>();
        private readonly List<Tracer> tracers = new List<Tracer>();
        private readonly List<Mark> marks = new List<Mark>();
        private readonly List<VmFxP> vmFxPool = new List<VmFxP>();
        private readonly List<Transform> vmDebris = new List<Transform>();
        private readonly List<Vector3> vmDebrisV = new List<Vector3>();
        private readonly List<float> vmDebrisT = new List<float>();
        private Vector3 vmCoreScale = Vector3.one;
        private string hallSettings = "";
        private readonly List<HallPlayer> hallRoster = new List<HallPlayer>();
        private float myHitAt = -9f;
        private float myHitSndAt = -9f;
        private bool dmgNumbers = true;
        private readonly List<FeedLine> killFeed = new List<FeedLine>();
        private readonly List<DmgDir> dmgDirs = new List<DmgDir>();
        private readonly List<Soldier> boardTmp = new List<Soldier>();
        private int dragSlider = -1;
        private float mapK = 1f;
        private readonly List<Spawn> spawns = new List<Spawn>();
        private readonly Dictionary<long, WorldGen.MB> chunks = new Dictionary<long, WorldGen.MB>();
        private readonly Dictionary<long, WorldGen.MB> chunksNoShadow = new Dictionary<long, WorldGen.MB>();
        /// <summary>
        /// Starts at -1, which matches no index into MapNames (0 to 4).
        /// </summary>
        private int builtMap = -1;
        private float killY = -20f;
        private readonly List<Transform> spinners = new List<Transform>();
        private readonly List<Light> mapLights = new List<Light>();

        // pickups (vida, armadura, munição, poder)
        private static readonly string[] PickupNames = { "Frasco de Vida", "Égide Rúnica", "Munição Arcana", "Orbe da Corrupção" };
        /// <summary>
        /// Indexed in parallel with PickupNames, so entry k colors the pickup kind named by
        /// PickupNames[k].
        /// </summary>
        private static readonly Color[] PickupColors =
        {
            new Color(1f, 0.35f, 0.45f), new Color(0.45f, 0.8f, 1f),
            new Color(1f, 0.85f, 0.35f), new Color(0.72f, 0.3f, 1f)
        };
        /// <summary>
        /// Also parallel to PickupNames by kind. For example, kind 2 ("Munição Arcana") waits 14
        /// and kind 3 ("Orbe da Corrupção") waits 32.
        /// </summary>
        private static readonly float[] PickupRespawn = { 18f, 26f, 14f, 32f };
        private readonly List<Pickup> pickups = new List<Pickup>();
        /// <summary>
        /// Static, so every FpsMode instance shares this one 16-slot buffer.
        /// </summary>
        private static readonly Collider[] overlapCols = new Collider[16];
        private float domR = 4.2f;

        // domínio
        private int domOwner = -1;

        // grafo de navegação
        private readonly List<Node> nodes = new List<Node>();
        /// <summary>
        /// Instance-level list of node indices kept beside the nodes list. Each Node also carries
        /// its own open marker.
        /// </summary>
        private readonly List<int> openList = new List<int>();

        // partida
        private int botLevel = 1;
        private int timeLimit = 480;
        private int killsPerLevel = 1;
        /// <summary>
        /// Both start at -1, which is not a valid team index (0 or 1) or seat index.
        /// </summary>
        private int winnerTeam = -1;
        private int winnerSeat = -1;
        /// <summary>
        /// Two entries, one per team, in the same order as TeamNames and TeamColors.
        /// </summary>
        private readonly int[] teamScore = new int[2];
        /// <summary>
        /// Sized by MaxSoldiers, the same bound used for each Soldier's dmgBy array, so a seat
        /// number indexes both.
        /// </summary>
        private readonly Soldier[] seats = new Soldier[MaxSoldiers];
        private readonly List<Soldier> soldiers = new List<Soldier>();
        /// <summary>
        /// A System.Random instance, separate from the UnityEngine.Random calls in Bot.Reset.
        /// </summary>
        private readonly System.Random rng = new System.Random();
        private float sens = 1f;
        private float fovPref = 78f;
        /// <summary>
        /// Id 1 is the Fuzil Arcano. Soldier.primary uses the same default.
        /// </summary>
        private int prefPrimary = 1;
        private string netStatus = "";
        /// <summary>
        /// A HashSet, so a client id added more than once counts once.
        /// </summary>
        private readonly HashSet<ulong> hallReady = new HashSet<ulong>();
        private readonly Dictionary<ulong, Mate> mates = new Dictionary<ulong, Mate>();
        private readonly List<Vector3> fxEnds = new List<Vector3>();

        // arma na mão (viewmodel)
        private int vmBuiltFor = -1;
        private float vmPumpT = -1f;
        private float vmDrawT = -1f;
        private float vmMeleeT = -1f;
        private float vmThrowT = -1f;
        private float vmReloadPrev = -1f;
        private int vmSwingDir = 1;

        /// <summary>
        /// Static, so every instance shares this one 32-slot buffer.
        /// </summary>
        private static readonly RaycastHit[] rayHits = new RaycastHit[32];

        // modo / bots
        public static readonly bool Released = true; // já incluído na Arena Rúnica
        /// <summary>
        /// Public, unlike the other name tables. Its index range of 0 to 4 is the range builtMap's
        /// -1 lies outside.
        /// </summary>
        public static readonly string[] MapNames = { "Praça de Mármore", "Ruínas Corrompidas", "Catacumbas de Gelo", "Porto Pirata", "Bastião do Dragão" };
        private static readonly string[] GameNames = { "Mata-mata em equipe", "Todos contra todos", "Corrida Armada", "Domínio do Cristal" };
        private static readonly string[] TeamNames = { "Vanguarda Celeste", "Pacto Carmesim" };
        private static readonly Color[] TeamColors = { new Color(0.38f, 0.74f, 1f), new Color(1f, 0.42f, 0.32f) };
        /// <summary>
        /// Twelve colors, matching the twelve entries of BotNames.
        /// </summary>
        private static readonly Color[] SeatColors =
        {
            new Color(1f, 0.82f, 0.3f), new Color(0.45f, 0.85f, 1f), new Color(1f, 0.45f, 0.5f),
            new Color(0.55f, 1f, 0.55f), new Color(0.85f, 0.55f, 1f), new Color(1f, 0.6f, 0.25f),
            new Color(0.4f, 1f, 0.9f), new Color(1f, 0.6f, 0.85f), new Color(0.75f, 0.75f, 1f),
            new Color(0.9f, 1f, 0.45f), new Color(1f, 0.75f, 0.6f), new Color(0.6f, 0.9f, 0.7f)
        };
        private static readonly string[] BotNames =
        {
            "Arqueiro Lume", "Vigia Brasa", "Caçadora Neve", "Runa Veloz", "Corsário Tide",
            "Sentinela Aurora", "Lâmina Vesper", "Faísca Rubra", "Guarda Zéfiro", "Bruma Sombria",
            "Atiradora Lis", "Capitão Ferrugem"
        };
        public static HallModeId FpsHallId = HallModeId.Fps;

        // rede
        private static readonly string[] NetMsgs =
        {
            "fps.hello", "fps.start", "fps.st", "fps.sts", "fps.fx", "fps.proj", "fps.claim",
            "fps.hit", "fps.kill", "fps.spawn", "fps.fell", "fps.pick", "fps.dom", "fps.info",
            "fps.end", "fps.lobby", "fps.melee", "fps.gone"
        };

        // visual
        private static readonly Color HudWhite = new Color(0.95f, 0.97f, 1f, 0.95f);
        private static readonly Color HudDim = new Color(1f, 1f, 1f, 0.55f);
        private static readonly Color HudRed = new Color(1f, 0.32f, 0.3f);
        private static readonly Color DustColor = new Color(0.74f, 0.69f, 0.6f);
        private static readonly Color Copper = new Color(0.72f, 0.39f, 0.23f);
        private static readonly Color Leather = new Color(0.29f, 0.19f, 0.13f);
        private static readonly Color ShellRed = new Color(0.78f, 0.29f, 0.23f);

        // granadas
        private static readonly string[] GrenadeNames = { "Granada de Fogo", "Granada de Gelo", "Granada da Corrupção" };
        /// <summary>
        /// Parallel to GrenadeNames. Both have three entries, as does each Soldier's gren array.
        /// </summary>
        private static readonly Color[] GrenadeColors = { new Color(1f, 0.5f, 0.15f), new Color(0.55f, 0.9f, 1f), new Color(0.72f, 0.3f, 1f) };

        // ---------------------------------------------------------------------
        // armas
        // ---------------------------------------------------------------------
        private static WDef[] BuildWeapons()
        {
            // Each entry's position equals its id. Shotgun-kind entries set reload to 0 or a
            // positive value depending on whether they load by shell. The H arguments are passed
            // through as written.
            return new[]
            {
                // 0 — Varinha Faísca: auto, pistola-metralhadora médio alcance (reforçada)
                new WDef { id = 0, name = "Varinha Faísca", shortName = "Varinha", kind = WKind.Auto, dmg = 17, headMul = 1.6f, interval = 0.068f, reload = 1.8f, mag = 36, reserve = 144, spreadHip = 2.6f, spreadAds = 1.0f, spreadMove = 1.2f, bloom = 0.18f, bloomMax = 2.4f, recoilPitch = 0.55f, recoilYaw = 0.35f, kick = 0.6f, adsFov = 60, adsTime = 0.13f, moveMul = 1.06f, rangeFull = 12, rangeEnd = 35, minMul = 0.55f, metal = H("3a3550"), wood = H(""), glow = H("ff7af0"), trail = H(""), snd = Snd.Zap, sndPitch = 1.35f, sndVol = 0.42f, tracerW = 0.028f, slot = 3 },
                // 1 — Fuzil Arcano: rifle versátil
                new WDef { id = 1, name = "Fuzil Arcano", shortName = "Fuzil", kind = WKind.Auto, dmg = 25, headMul = 1.8f, interval = 0.1f, reload = 2.1f, mag = 30, reserve = 120, spreadHip = 2.4f, spreadAds = 0.28f, spreadMove = 1.6f, bloom = 0.22f, bloomMax = 2.6f, recoilPitch = 0.9f, recoilYaw = 0.4f, kick = 1.0f, adsFov = 50, adsTime = 0.18f, moveMul = 1.0f, rangeFull = 28, rangeEnd = 70, minMul = 0.65f, metal = H("4a5266"), wood = H(""), glow = H("5fe8ff"), trail = H("9af4ff"), snd = Snd.Shot, sndPitch = 1.08f, sndVol = 0.5f, slot = 4 },
                // 2 — Escopeta Rúnica: devastadora de perto
                new WDef { id = 2, name = "Escopeta Rúnica", shortName = "Escopeta", kind = WKind.Shotgun, dmg = 14, headMul = 1.4f, interval = 0.82f, reload = 0, shellTime = 0.48f, mag = 6, reserve = 30, pellets = 8, spreadHip = 6.5f, spreadAds = 4.6f, spreadMove = 1.2f, bloom = 0f, bloomMax = 0f, recoilPitch = 4.2f, recoilYaw = 1.2f, kick = 2.6f, adsFov = 60, adsTime = 0.2f, moveMul = 0.98f, rangeFull = 8, rangeEnd = 24, minMul = 0.25f, metal = H("54485a"), wood = H("5a3420"), glow = H("ffb347"), trail = H(""), snd = Snd.Explosion, sndPitch = 1.6f, sndVol = 0.45f, tracerW = 0.022f, shellLoad = true, slot = 5 },
                // 3 — Besta de Repetição: precisa, dano forte, meio
                new WDef { id = 3, name = "Besta de Repetição", shortName = "Besta", kind = WKind.Bolt, dmg = 58, headMul = 2.0f, interval = 0.36f, reload = 2.5f, mag = 8, reserve = 40, spreadHip = 1.6f, spreadAds = 0.15f, spreadMove = 1.4f, bloom = 0.3f, bloomMax = 1.5f, recoilPitch = 1.8f, recoilYaw = 0.5f, kick = 1.6f, adsFov = 46, adsTime = 0.2f, moveMul = 0.96f, rangeFull = 40, rangeEnd = 90, minMul = 0.8f, projSpeed = 85, metal = H(""), wood = H("6b4428"), glow = H(""), trail = H(""), snd = Snd.BowShot, sndPitch = 0.85f, sndVol = 0.6f, slot = 6 },
                // 4 — Arco Sentinela: luneta, letal de longe
                new WDef { id = 4, name = "Arco Sentinela", shortName = "Sentinela", kind = WKind.Sniper, dmg = 92, headMul = 2.5f, interval = 1.25f, reload = 2.7f, mag = 5, reserve = 25, spreadHip = 7.0f, spreadAds = 0.02f, spreadMove = 4.0f, bloom = 0f, bloomMax = 0f, recoilPitch = 3.4f, recoilYaw = 0.6f, kick = 1.4f, adsFov = 18, adsTime = 0.3f, moveMul = 0.92f, rangeFull = 200, rangeEnd = 300, minMul = 1f, scope = true, metal = H(""), wood = H(""), glow = H("ffe27a"), trail = H(""), snd = Snd.Thunder, sndPitch = 1.5f, sndVol = 0.5f, tracerW = 0.06f, slot = 9 },
                // 5 — Pistola Rúnica: secundária confiável
                new WDef { id = 5, name = "Pistola Rúnica", shortName = "Pistola", kind = WKind.Semi, dmg = 31, headMul = 2.0f, interval = 0.15f, reload = 1.35f, mag = 12, reserve = 72, spreadHip = 1.4f, spreadAds = 0.45f, spreadMove = 0.9f, bloom = 0.35f, bloomMax = 2.0f, recoilPitch = 1.6f, recoilYaw = 0.5f, kick = 1.2f, adsFov = 58, adsTime = 0.12f, moveMul = 1.08f, rangeFull = 18, rangeEnd = 45, minMul = 0.6f, metal = H(""), wood = H("2a2430"), glow = H("7aa8ff"), trail = H(""), snd = Snd.Shot, sndPitch = 1.3f, sndVol = 0.45f, tracerW = 0.03f, slot = 2 },
                // 6 — Adaga Sombria: agitação (silenciosa)
                new WDef { id = 6, name = "Adaga Sombria", shortName = "Adaga", kind = WKind.Melee, dmg = 55, headMul = 1f, interval = 0.5f, reload = 0, mag = 0, reserve = 0, spreadHip = 0, spreadAds = 0, moveMul = 1.12f, rangeFull = 2.3f, rangeEnd = 2.3f, minMul = 1f, metal = H(""), wood = H(""), glow = H("b06aff"), trail = H(""), snd = Snd.Slash, sndPitch = 1.2f, sndVol = 0.5f, slot = 1 },
                // 7 — Espadão Rúnico: agitação lenta (silenciosa)
                new WDef { id = 7, name = "Espadão Rúnico", shortName = "Espadão", kind = WKind.Melee, dmg = 70, headMul = 1f, interval = 0.62f, reload = 0, mag = 0, reserve = 0, spreadHip = 0, spreadAds = 0, moveMul = 1.02f, rangeFull = 3.4f, rangeEnd = 3.4f, minMul = 1f, adsTime = 0.12f, adsFov = 78, metal = H("dfe6f0"), wood = H(""), glow = H(""), trail = H(""), snd = Snd.HeavySwing, sndPitch = 1.0f, sndVol = 0.55f, slot = 1 },
                // 8 — Lança-Runas: foguete, splash em área (apenas mapa)
                new WDef { id = 8, name = "Lança-Runas", shortName = "Lança-Runas", kind = WKind.Rocket, dmg = 105, headMul = 1f, interval = 0.95f, reload = 2.4f, mag = 4, reserve = 12, spreadHip = 0.5f, spreadAds = 0.1f, spreadMove = 0.4f, bloom = 0, bloomMax = 0, recoilPitch = 3.2f, recoilYaw = 0.8f, kick = 2.6f, adsFov = 58, adsTime = 0.22f, moveMul = 0.94f, rangeFull = 99, rangeEnd = 99, minMul = 1f, projSpeed = 38, splash = 4.2f, metal = H(""), wood = H(""), glow = H(""), trail = H("ffb070"), snd = Snd.Fireball, sndPitch = 0.8f, sndVol = 0.6f, slot = 8, power = true },
                // 9 — Corrente Rúnica: raio contínuo que salta entre alvos (apenas mapa)
                new WDef { id = 9, name = "Corrente Rúnica", shortName = "Corrente", kind = WKind.Chain, dmg = 9, headMul = 1.3f, interval = 0.075f, reload = 2.0f, mag = 60, reserve = 120, spreadHip = 0.7f, spreadAds = 0.3f, spreadMove = 0.4f, bloom = 0, bloomMax = 0, recoilPitch = 0.12f, recoilYaw = 0.12f, kick = 0.25f, adsFov = 62, adsTime = 0.14f, moveMul = 1f, rangeFull = 18, rangeEnd = 26, minMul = 0.5f, metal = H(""), wood = H("c8a050"), glow = H("7af0ff"), trail = H(""), snd = Snd.Zap, sndPitch = 0.75f, sndVol = 0.28f, tracerW = 0.05f, slot = 7, power = true },
                // 10 — Canhão de Estilhaços: cone amplo de 12 estilhaços (apenas mapa)
                new WDef { id = 10, name = "Canhão de Estilhaços", shortName = "Estilhaços", kind = WKind.Shotgun, dmg = 10, headMul = 1.3f, interval = 1.0f, reload = 2.3f, mag = 4, reserve = 16, pellets = 12, spreadHip = 7.5f, spreadAds = 5.5f, spreadMove = 1f, bloom = 0, bloomMax = 0, recoilPitch = 5f, recoilYaw = 1.4f, kick = 3f, adsFov = 62, adsTime = 0.22f, moveMul = 0.95f, rangeFull = 11, rangeEnd = 32, minMul = 0.3f, metal = H(""), wood = H(""), glow = H("7aff9a"), trail = H(""), snd = Snd.Shatter, sndPitch = 0.8f, sndVol = 0.55f, tracerW = 0.03f, slot = 5 }
            };
        }

        private static readonly WDef[] Weapons = BuildWeapons();

        /// <summary>
        /// Clamps the id into the table, so an out-of-range id returns the first or last entry
        /// instead of throwing. For example, -3 returns entry 0.
        /// </summary>
        private static WDef W(int id) { return Weapons[Mathf.Clamp(id, 0, W_Estilhaco)]; }
        // armas que só aparecem nos mapas (Arena Rúnica)
        private static bool MapOnly(int id) { return id >= 7; }
        /// <summary>
        /// Ids of the choosable primaries in display order, with the Fuzil first. All are below 7,
        /// so MapOnly is false for each of them.
        /// </summary>
        private static readonly int[] Primaries = { 1, 0, 2, 3, 4 };
        /// <summary>
        /// Ids 0 through 6 in ascending order. None reaches 7, so the list holds no id that MapOnly
        /// flags.
        /// </summary>
        private static readonly int[] Ladder = { 0, 1, 2, 3, 4, 5, 6 };
        // grupos de slot 1-9 (cada um cicla entre as armas do grupo ao repetir a tecla)
        private static readonly AVKey[] SlotKeys = { AVKey.Alpha1, AVKey.Alpha2, AVKey.Alpha3, AVKey.Alpha4, AVKey.Alpha5, AVKey.Alpha6, AVKey.Alpha7, AVKey.Alpha8, AVKey.Alpha9 };
        /// <summary>
        /// Filled from Weapons during type initialization, which is why it sits below the Weapons
        /// field.
        /// </summary>
        private static readonly int[] SlotOrder = BuildSlotOrder();
        /// <summary>
        /// Walks the slots 1 to 9 in order, and within a slot the weapon ids below WeaponCount in
        /// ascending order. Slot 1 yields 6 then 7, and slot 5 yields 2 then 10, so weapons sharing
        /// a key sit next to each other. A weapon whose slot lies outside 1 to 9 never appears.
        /// </summary>
        private static int[] BuildSlotOrder()
        {
            var l = new List<int>();
            for (int s = 1; s <= 9; s++)
                for (int i = 0; i < WeaponCount; i++) if (Weapons[i].slot == s) l.Add(i);
            return l.ToArray();
        }
        // enciclopédia enxuta de armas
        private static string WeaponBlurb(int id)
        {
            // Id 6 (Adaga Sombria) has no case of its own and, like any unmatched id, returns the
            // default silent-strike text.
            switch (id)
            {
                case 0: return "Rajada de faíscas: cadência altíssima, melhor de perto.";
                case 1: return "Automático e preciso: bom em qualquer distância.";
                case 2: return "Oito estilhaços de runa: devastadora no corpo a corpo.";
                case 3: return "Virotes que caem com a distância: dois no corpo derrubam.";
                case 4: return "Luneta de cristal: um tiro na cabeça derruba de qualquer lugar.";
                case 5: return "Reserva rápida e confiável.";
                case 7: return "Golpe largo que pega vários; F investe; botão direito bloqueia de frente.";
                case 8: return "Foguete arcano: explode em área (até você, se estiver perto).";
                case 9: return "Raio contínuo que salta para inimigos próximos.";
                case 10: return "Doze estilhaços de cristal: forte até a meia distância.";
                default: return "Golpe silencioso: pelas costas derruba na hora.";
            }
        }

        /// <summary>
        /// Worked example for the Fuzil (28, 70, 0.65) at distance 49: (49 - 28) / 42 = 0.5, so the
        /// multiplier is Lerp(1, 0.65, 0.5) = 0.825. The Lerp line runs only when the distance lies
        /// strictly between the two ranges.
        /// </summary>
        private static float Falloff(WDef w, float dist)
        {
            if (dist <= w.rangeFull) return 1f;
            if (dist >= w.rangeEnd) return w.minMul;
            return Mathf.Lerp(1f, w.minMul, (dist - w.rangeFull) / Mathf.Max(0.01f, w.rangeEnd - w.rangeFull));
        }

        /// <summary>
        /// Prepends "#" and parses the result as an HTML color. The success flag is discarded, and
        /// the out value is returned as is.
        /// </summary>
        private static Color H(string hex) { ColorUtility.TryParseHtmlString("#" + hex, out var c); return c; }

        // ponto do arco (u de 0 a 1)
        internal static Vector3 ArcPoint(float u)
        {
            // x runs linearly from -13 to 9, while y is 3 plus 8.5 times the sine of up to 0.86π.
            // At u = 0 the point is (-13, 3, 0). The peak of y = 11.5 falls near u ≈ 0.58, where x
            // ≈ -0.2. At u = 1, sin(0.86π) ≈ 0.43, so y ≈ 6.6 at x = 9.
            return V(Mathf.Lerp(-13f, 9f, u), 3f + 8.5f * Mathf.Sin(Mathf.Lerp(0f, 0.86f, u) * Mathf.PI), 0f);
        }

        // ---------------------------------------------------------------------
        // tipos
        // ---------------------------------------------------------------------
        private class Bot
        {
            public float reaction;
            public float turn;
            public float aimErr;
            public float spreadMul = 1f;
            public float headChance;
            public Soldier target;
            public float seeT;
            public float lostT;
            public float thinkT;
            public float repathT;
            public float strafeT;
            public float burstT;
            public float pauseT;
            public float jumpCd;
            public float crouchT;
            public float grenCd;
            public float stuckT;
            public float alertT;
            public float lookT;
            public float weapT;
            public bool head;
            public bool hasLast;
            public Vector3 lastSeen;
            public Vector3 alertPos;
            public Vector3 lastPos;
            public Vector3 goal;
            public Vector2 err;
            public Vector2 errV;
            public int strafeDir = 1;
            public readonly List<int> path = new List<int>();
            public int pathI;

            /// <summary>
            /// Mathf.Lerp clamps skill to 0..1, where 0 gives the slowest, least accurate bot and 1
            /// the sharpest. At skill 0.5 the values are reaction 0.435, turn 355, aimErr 2.85,
            /// spreadMul 1.25 and headChance 0.23.
            /// </summary>
            public void Setup(float skill)
            {
                reaction = Mathf.Lerp(0.7f, 0.17f, skill);
                turn = Mathf.Lerp(150f, 560f, skill);
                aimErr = Mathf.Lerp(5f, 0.7f, skill);
                spreadMul = Mathf.Lerp(1.6f, 0.9f, skill);
                headChance = Mathf.Lerp(0.04f, 0.42f, skill);
            }

            /// <summary>
            /// Clears targeting, path and timer state but leaves the tuning from Setup untouched,
            /// so the bot keeps its skill across calls.
            /// </summary>
            public void Reset()
            {
                target = null;
                seeT = 0f;
                // Set high rather than to 0, so the bot starts as if its last sighting were long
                // ago.
                lostT = 99f;
                hasLast = false;
                path.Clear();
                pathI = 0;
                repathT = 0f;
                alertT = 0f;
                burstT = pauseT = 0f;
                // Draws each component from UnityEngine.Random in [-1, 1] and scales it by 6,
                // giving a fresh random offset of up to 6 per axis on every Reset.
                err = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * 6f;
            }

            public void OnFired() { }
        }

        private class Proj
        {
            public int kind;
            public int gtype;
            public int owner;
            public int id;
            public Vector3 p;
            public Vector3 v;
            public float t;
            public float stuckT;
            public bool stuck;
            public bool dead;
            public bool sim;
            public Transform vis;
        }

        private class Area
        {
            public int kind;
            public int owner;
            public Vector3 p;
            public float r;
            public float t;
            public float life;
            public float tick;
            public Transform vis;
        }

        private class Tracer
        {
            public LineRenderer lr;
            public float t;
            public float life;
            public Color c;
            public float w;
        }

        private class VmFxP
        {
            public Transform t;
            public Renderer r;
            public Vector3 p;
            public Vector3 v;
            public Vector3 spinAx;
            public float life;
            public float max;
            public float size;
            public float grav;
            public float drag;
            public float spin;
            public bool on;
            public bool shrink;
        }

        private class FeedLine
        {
            public string a;
            public string b;
            public string w;
            public Color ca;
            public Color cb;
            public bool head;
            public bool mine;
            public float t;
        }

        private class Pickup
        {
            public Vector3 p;
            public int kind;
            public int weapon = -1;
            public bool up = true;
            public float back;
            public Transform vis;
            public Transform item;
            public Transform[] seg;
            public int segOn = -1;
        }

        private class Node
        {
            public Vector3 p;
            public bool cover;
            public readonly List<int> nb = new List<int>();
            public float g;
            public float f;
            public int from;
            public int open;
        }

        private class Mate
        {
            public ulong id;
            public string name = "?";
        }

        private class Soldier
        {
            /// <summary>
            /// Seat index, in the range used for the seats array and for indexing dmgBy.
            /// </summary>
            public int seat;
            public int team = -1;
            public string name = "?";
            public bool bot;
            public bool isMe;
            public bool puppet;
            public ulong owner;
            public CharacterLook look;
            public Color color;
            public GameObject go;
            public CharacterController cc;
            public CapsuleCollider cap;
            public Transform vis;
            public Transform gunTp;
            public int gunTpId = -1;
            public CharacterModel m;
            public Bot ai;
            public float skill;

            // movimento
            public Vector3 pos;
            public Vector3 vel;
            public Vector3 push;
            public float yaw;
            public float pitch;
            public bool grounded;
            public bool crouch;
            public bool sliding;
            public bool sprint;
            public bool ads;
            public float crouchK;
            public float slideT;
            public float slideCd;
            public float coyote;
            public float jumpBuf;
            public float adsK;
            public float animT;
            public float animSpeed;
            public float stepT;
            public float landT;
            public float airT;
            public float rollT = -1f;
            public float rollCd;
            public int rollSide = 1;
            public float slideAge;
            public float slideDrop;
            public float dustT;
            public float slideLean;
            public Vector3 rollDir;
            public bool slideQueue;
            public bool rollFlagPrev;
            public float lean;
            public float lungeT = -1f;
            public Vector3 lungeDir;

            // vida
            public bool alive = true;
            public float hp = 100f;
            public float armor;
            public float spawnProtect;
            public float lastHurtT = -99f;
            public float slowT;
            public float burnT;
            public int burnBy = -1;
            /// <summary>
            /// One entry per possible seat, sized by MaxSoldiers like the seats array.
            /// </summary>
            public readonly float[] dmgBy = new float[MaxSoldiers];

            // armas
            public int weapon;
            public int prevWeapon;
            public int primary = 1;
            /// <summary>
            /// mag, reserve and owned are sized by WeaponCount and indexed by weapon id, so each
            /// soldier tracks ammo and ownership separately for every weapon.
            /// </summary>
            public readonly int[] mag = new int[WeaponCount];
            public readonly int[] reserve = new int[WeaponCount];
            /// <summary>
            /// One count per grenade type, in GrenadeNames order.
            /// </summary>
            public readonly int[] gren = new int[3];
            public readonly bool[] owned = new bool[WeaponCount];
            public int grenPref;
            public int grenSel;
            public bool meleeLunge;
            public float fireCd;
            public float reloadT = -1f;
            public float reloadLen;
            public float swapT = 1f;
            public float bloomK;
            public float fireFlash;
            public float meleeT = -1f;
            public bool meleeQuick;
            public bool meleeHit;
            public float throwT = -1f;
            public bool shellReload;
            public bool triggerHeld;
            public int burstShots;

            // placar
            public int kills;
            public int deaths;
            public int score;
            public int assists;
            public int level;
            public int levelKills;
            public int streak;
            public int myStreakShown;
            public float deadT;
            public float respawnAt;
            public int killer = -1;
            public int killerWeapon;

            // rede
            public readonly Snap[] snaps = new Snap[10];
            public int snapN;
            public float lastNetT;
            public float lastShotT = -99f;
            public float shotWindowT;
            public int shotWindowN;
            public bool fellSent;
            public byte netNeeds = 3;

            /// <summary>
            /// Blends from EyeStand at crouchK 0 to EyeCrouch at crouchK 1. Because Mathf.Lerp
            /// clamps, a crouchK outside 0..1 cannot push the eye past either height.
            /// </summary>
            public float EyeH { get { return Mathf.Lerp(EyeStand, EyeCrouch, crouchK); } }
            /// <summary>
            /// Rotates a sideways offset by yaw only, so pitch has no effect. With lean = 1 the eye
            /// moves LeanDist to the soldier's right and 0.07 down. A negative lean mirrors the
            /// sideways part while still dropping by 0.07 times its magnitude.
            /// </summary>
            public Vector3 LeanOff
            {
                get
                {
                    if (lean != 0f)
                        return Quaternion.Euler(0f, yaw, 0f) * new Vector3(lean * LeanDist, -Mathf.Abs(lean) * 0.07f, 0f);
                    return Vector3.zero;
                }
            }
            public Vector3 Eye { get { return pos + Vector3.up * EyeH + LeanOff; } }
            public Vector3 Fwd { get { return Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward; } }
            /// <summary>
            /// Standing head height is 1.6, blending to EyeCrouch when crouched, and it follows 95%
            /// of the lean offset.
            /// </summary>
            public Vector3 HeadC { get { return pos + Vector3.up * Mathf.Lerp(1.6f, EyeCrouch, crouchK) + LeanOff * 0.95f; } }
            /// <summary>
            /// At crouchK 0.5 the top is Lerp(1.36, 0.82, 0.5) = 1.09.
            /// </summary>
            public float BodyTop { get { return Mathf.Lerp(1.36f, 0.82f, crouchK); } }
        }

        private class VmParts
        {
            public Transform body;
            public Transform mag;
            public Transform slide;
            public Transform extra;
            public Transform muzzle;
            public Transform gripL;
            public Transform core;
            public Transform spin;
            public Vector3 spinAxis;
            public float sightY = 0.13f;
            /// <summary>
            /// Default offset from the camera when the weapon is held at the hip.
            /// </summary>
            public Vector3 hip = new Vector3(0.13f, -0.15f, 0.3f);
            public float adsZ = 0.2f;
        }
    }
}
