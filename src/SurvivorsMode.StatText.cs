/*
 * Turns a stat upgrade into a Portuguese tooltip line and declares the working state of the
 * survivors mode component. StatText picks a per-level factor for each SStat, scales both level
 * values a and b by it and hands the pair to Arrow. It builds the text itself for the jump and
 * shield stats, and any stat it does not list falls back to the StatDesc table. The fields below
 * hold timers, caches keyed by sentinel values, per-fighter and per-id dictionaries, and arrays
 * sized from the BagItems and Gears tables so their indices line up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Authentication;
using UnityEngine;
using Random = System.Random;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// a and b are the two level values scaled on either side of the arrow, while lv and now
        /// are read only by PuloExtra and Escudo; for those two, now false yields a
        /// before-and-after text and now true only the current value.
        /// </summary>
        private static string StatText(SStat s, float a, float b, int lv, bool now)
        {
            switch (s)
            {
                case SStat.Dano:
                    // Linear stats multiply each level by a fixed factor, so Dano with a = 3 and b
                    // = 4 hands 0.3 and 0.4 to Arrow with the "+" prefix.
                    return Arrow("Dano", 0.1f * a, 0.1f * b, "+", "");
                case SStat.Vida:
                    return Arrow("Vida máxima", 0.15f * a, 0.15f * b, "+", "");
                case SStat.Velocidade:
                    return Arrow("Velocidade", 0.07f * a, 0.07f * b, "+", "");
                case SStat.Critico:
                    return Arrow("Chance de crítico", 0.05f * a, 0.05f * b, "+", "");
                case SStat.Recarga:
                    // Reduction stats do not multiply: they pass a base factor and the level to
                    // Reduc and use the "-" prefix, the same pattern Armadura uses with 0.95 and
                    // Rolamento with 0.88.
                    return Arrow("Recarga das armas", Reduc(0.94f, a), Reduc(0.94f, b), "-", "");
                case SStat.VelAtaque:
                    return Arrow("Velocidade de ataque", 0.08f * a, 0.08f * b, "+", "");
                case SStat.RouboVida:
                    return Arrow("Roubo de vida", 0.02f * a, 0.02f * b, "+", "");
                case SStat.Regeneracao:
                    // Empty prefix, with the unit moved into the suffix text instead.
                    return Arrow("Regeneração", 0.005f * a, 0.005f * b, "", " da vida por segundo");
                case SStat.Coleta:
                    return Arrow("Alcance de coleta", 0.3f * a, 0.3f * b, "+", "");
                case SStat.Sabedoria:
                    return Arrow("Experiência", 0.12f * a, 0.12f * b, "+", "");
                case SStat.Armadura:
                    return Arrow("Dano recebido", Reduc(0.95f, a), Reduc(0.95f, b), "-", "");
                case SStat.PuloExtra:
                    // a and b are ignored here; the shown count comes from lv, so with lv = 2 and
                    // now false the text reads "Pulos no ar: 2 → 3".
                    if (!now)
                    {
                        return "Pulos no ar: " + lv + " → " + (lv + 1);
                    }
                    return "Pulos no ar: " + lv;
                case SStat.Impulso:
                    return Arrow("Altura do pulo", 0.1f * a, 0.1f * b, "+", "");
                case SStat.Esquiva:
                    // Both sides are capped at 0.6, so a = 13 gives 0.65 clamped to 0.6, and from
                    // level 12 upward both sides of the arrow show the same value.
                    return Arrow("Chance de desviar", Mathf.Min(0.6f, 0.05f * a), Mathf.Min(0.6f, 0.05f * b), "+", "");
                case SStat.Rolamento:
                    return Arrow("Recarga da esquiva", Reduc(0.88f, a), Reduc(0.88f, b), "-", "");
                case SStat.Escudo:
                {
                    // The new value comes from b with a floor of 3 before dividing by 100: b = 2
                    // gives max(3, 11) = 11 and 0.11, while b = 7 gives 15 - 14 = 1, raised to 3,
                    // and 0.03.
                    string d = Num(Mathf.Max(3f, 15f - 2f * b) / 100f);
                    // At lv 0 there is no earlier value, so even with now false only the single
                    // recharge line is returned.
                    if (lv != 0 && !now)
                    {
                        return "Bloqueia um golpe inteiro\nRecarga: " + Num(Mathf.Max(3f, 15f - 2f * a) / 100f) + " → " + d + " s";
                    }
                    return "Bloqueia um golpe inteiro\nRecarrega em " + d + " s";
                }
                case SStat.Espinhos:
                    return Arrow("Devolve", 0.5f * a, 0.5f * b, "", " do dano recebido a quem te acerta");
                case SStat.Amplitude:
                    return Arrow("Área das armas e habilidades", 0.08f * a, 0.08f * b, "+", "");
                case SStat.Alcance:
                    return Arrow("Alcance das armas automáticas", 0.1f * a, 0.1f * b, "+", "");
                default:
                    // Stats without their own case index StatDesc by their enum number, clamped so
                    // a negative value reads entry 0 and one past the end reads the last entry.
                    return StatDesc[Mathf.Clamp((int)s, 0, StatDesc.Length - 1)];
            }
        }

        private readonly List<BagSplat> bagSplats = new List<BagSplat>();
        private readonly List<BagFan> bagFans = new List<BagFan>();
        /// <summary>
        /// bagN, bagPw and bagItemT are all allocated from BagItems.Length, so index i in each
        /// refers to the same BagItems entry; because a field initializer cannot read instance
        /// members, BagItems has to be static.
        /// </summary>
        private readonly int[] bagN = new int[BagItems.Length];
        private readonly float[] bagPw = new float[BagItems.Length];
        private readonly float[] bagItemT = new float[BagItems.Length];
        private readonly List<int> bagRecent = new List<int>();
        private float bagToastT = -9f;
        /// <summary>
        /// Keyed by Fighter reference, holding one float per fighter.
        /// </summary>
        private readonly Dictionary<Fighter, float> pineHitT = new Dictionary<Fighter, float>();
        private float bagQuoteT = 3f;
        private readonly List<Puddle> mobPuddles = new List<Puddle>();
        private readonly Dictionary<Fighter, float> mobT = new Dictionary<Fighter, float>();
        /// <summary>
        /// bossT1 and bossT2 are two independent per-fighter float tables.
        /// </summary>
        private readonly Dictionary<Fighter, float> bossT1 = new Dictionary<Fighter, float>();
        private readonly Dictionary<Fighter, float> bossT2 = new Dictionary<Fighter, float>();
        /// <summary>
        /// Starts at -99, so the first comparison with any theme index from zero upward sees a
        /// difference.
        /// </summary>
        private int builtTheme = -99;
        private readonly List<KeyValuePair<SurvAch.Def, float>> achToasts = new List<KeyValuePair<SurvAch.Def, float>>();
        private int shopSel = -1;
        /// <summary>
        /// int.MinValue serves as an initial value for this cached key, paired with shopLookChar at
        /// -1.
        /// </summary>
        private int shopLookAcc = int.MinValue;
        private int shopLookChar = -1;
        private float iceFallT = 4f;
        private float nextAskT = -10f;
        private readonly NumText scoreText = new NumText("", "");
        private readonly NumText beyondText = new NumText("ALÉM +", "");
        private readonly ClockText beyondClock = new ClockText();
        /// <summary>
        /// stats and statPw are parallel tables keyed by SStat, and their indexer throws
        /// KeyNotFoundException for a stat not yet added, so reads of possibly absent stats need
        /// TryGetValue or ContainsKey.
        /// </summary>
        private readonly Dictionary<SStat, int> stats = new Dictionary<SStat, int>();
        private readonly Dictionary<SStat, float> statPw = new Dictionary<SStat, float>();
        private int classLv = 1;
        private float classPw = 1f;
        private readonly List<RuneSlot> runes = new List<RuneSlot>();
        private readonly List<SWeapon> weapons = new List<SWeapon>();
        private readonly List<Opt> offer = new List<Opt>();
        private float camPitch = 24f;
        private float camDist = 9.5f;
        private float camPull = -1f;
        /// <summary>
        /// A fixed buffer of 16 entries, so whatever fills it can hold at most 16 hits at a time.
        /// </summary>
        private readonly RaycastHit[] camHits = new RaycastHit[16];
        private float areaMult = 1f;
        private readonly List<KeyValuePair<SurvivorsCharacter, float>> unlockToasts = new List<KeyValuePair<SurvivorsCharacter, float>>();
        /// <summary>
        /// readonly fixes only the reference: the run state object stays the same instance for the
        /// component's lifetime while its contents can change.
        /// </summary>
        public readonly SurvivorsRunState run = new SurvivorsRunState();
        private float crystalFlashT = -9f;
        private int mapBlockers = -1;
        private float comboPopT = -99f;
        private float auraUpT = -99f;
        /// <summary>
        /// mateAuraTier and mateAuras are both keyed by the same ulong ids, one storing a tier
        /// number and the other the effect object.
        /// </summary>
        private readonly Dictionary<ulong, int> mateAuraTier = new Dictionary<ulong, int>();
        private readonly Dictionary<ulong, AuraFx> mateAuras = new Dictionary<ulong, AuraFx>();

        private readonly List<MonsterDef> corruptPool = new List<MonsterDef>();
        private readonly List<CrystalSlot> crystalSlots = new List<CrystalSlot>();
        private readonly List<Transform> itemVis = new List<Transform>();
        private readonly List<CrystalVis> crystalVis = new List<CrystalVis>();
        private readonly List<KeyValuePair<string, float>> dmgRows = new List<KeyValuePair<string, float>>();
        private readonly NumText essText = new NumText("", "");
        private readonly NumText essGainText = new NumText("+", "");
        private readonly List<CrystalFountain> fountains = new List<CrystalFountain>();
        /// <summary>
        /// gearN and gearPw follow the same rule as the bag arrays, sized from the static Gears
        /// table.
        /// </summary>
        private readonly int[] gearN = new int[Gears.Length];
        private readonly float[] gearPw = new float[Gears.Length];
        private float gearToastT = -9f;
        private readonly NumText matsFlashText = new NumText("+", "");
        private float matsFlashT = -9.0f;
        private readonly NumText matsText = new NumText("", "");
        private readonly ClockText stageClockText = new ClockText();
        private readonly ClockText runClockText = new ClockText();
        private readonly NumText killsText = new NumText("", "");
        private readonly NumText crystalsText = new NumText("", "");
        private readonly NumText flashText = new NumText("+", "");
        private readonly NumText chestCostText = new NumText("", "");
        private readonly NumText comboText = new NumText("", "");
        private readonly NumText auraTierText = new NumText("", "");
        private readonly NumText goalText = new NumText("/ ", "");
        private readonly NumText barText = new NumText("", "");
        private readonly NumText lvText = new NumText("", "");
        private readonly NumText bossPctText = new NumText("", "%");
        private readonly NumText lackText = new NumText("", "");
        private readonly NumText pendingText = new NumText("+", " depois");
        /// <summary>
        /// hpTextA and hpTextB start at int.MinValue with an empty hpText.
        /// </summary>
        private int hpTextA = int.MinValue;
        private int hpTextB = int.MinValue;
        private string hpText = "";
        private int hudLastLv = -1;
        private float lvPopT = -99.0f;
        private int ultIconFor = -999;
        private readonly NumText hitsText = new NumText("", "");
        /// <summary>
        /// endKey starts at int.MinValue while the end-screen strings below start empty.
        /// </summary>
        private int endKey = int.MinValue;
        private string endClock = "";
        private string endKills = "";
        private string endLevel = "";
        private string endChests = "";
        private string endCombo = "";
        private string endSub = "";

        /// <summary>
        /// Each blocker packs four floats into one Vector4.
        /// </summary>
        private readonly List<Vector4> blockers = new List<Vector4>();
        private readonly List<Massif> massifs = new List<Massif>();
        private readonly List<Vector3> craters = new List<Vector3>();
        private readonly List<Vector3> peakSpots = new List<Vector3>();
        private readonly List<Vector3> ledgeSpots = new List<Vector3>();
        private readonly List<Vector3> hillSpots = new List<Vector3>();
        private readonly List<Vector3> pools = new List<Vector3>();
        /// <summary>
        /// poolLv holds Vector2 entries in a separate list alongside pools.
        /// </summary>
        private readonly List<Vector2> poolLv = new List<Vector2>();
        private float tRough = 1f;
        private readonly List<CombineInstance> crystalParts = new List<CombineInstance>();
        private readonly List<Vector3> crystalSpots = new List<Vector3>();
        private readonly List<CPulse> cPulses = new List<CPulse>();
        private int pulseIdx = -1;
        private float riftT = 9f;
        private float riftAt = -1f;
        private float slamAt = -1f;
        private int mapTexKey = int.MinValue;
        private int newMapUnlocked = -1;
        /// <summary>
        /// A HashSet, so adding the same fighter twice keeps a single entry.
        /// </summary>
        private readonly HashSet<Fighter> minis = new HashSet<Fighter>();
        private float miniTimer = 100f;
        /// <summary>
        /// Public, like run, so code outside the class can read and change this list.
        /// </summary>
        public readonly List<Fighter> fighters = new List<Fighter>();
        /// <summary>
        /// Created with the default constructor, so the seed is not fixed and results differ
        /// between runs; System.Random is also not thread-safe.
        /// </summary>
        private readonly Random rng = new Random();
        private float hordeTimer = 45f;
        private int plvl = 1;
        private int xpNeed = 10;
        private float pickupR = 3.2f;
        private float xpMult = 1f;

        private readonly List<Orb> orbs = new List<Orb>();
        private readonly List<int> usedBosses = new List<int>();
        private string netStatus = "";
        private float chestReqT = -9.0f;
        private float altarReqT = -9.0f;

        private string roomTitle = "";
        private string hostName = "";
        private string roomPass = "";
        private string joinPass = "";
        private int roomMax = 4;
        private int mapSeed = 1234;
        /// <summary>
        /// Starts at int.MinValue, which differs from the initial mapSeed of 1234.
        /// </summary>
        private int builtSeed = int.MinValue;

        private readonly Dictionary<ulong, SMate> mates = new Dictionary<ulong, SMate>();
        private readonly List<KeyValuePair<ulong, float>> netKicks = new List<KeyValuePair<ulong, float>>();
        private readonly MemoryStream fxOut = new MemoryStream();
        private readonly List<Orb> orbsOut = new List<Orb>();
        private readonly List<Fighter> netMobTmp = new List<Fighter>();
        /// <summary>
        /// mobPuppets, mobSeen and mobExpect share uint keys, mapping one id to a fighter, a float
        /// and another float.
        /// </summary>
        private readonly Dictionary<uint, Fighter> mobPuppets = new Dictionary<uint, Fighter>();
        private readonly Dictionary<uint, float> mobSeen = new Dictionary<uint, float>();
        private readonly Dictionary<uint, float> mobExpect = new Dictionary<uint, float>();
        private readonly Dictionary<uint, float> hitsOut = new Dictionary<uint, float>();

        /// <summary>
        /// The queue gives first-in, first-out order, and inflightSum keeps a float per uint id
        /// next to it.
        /// </summary>
        private readonly Queue<Inflight> inflight = new Queue<Inflight>();
        private readonly Dictionary<uint, float> inflightSum = new Dictionary<uint, float>();
        private readonly List<uint> orbPicksOut = new List<uint>();
        /// <summary>
        /// A HashSet of uint ids, so each id is stored at most once.
        /// </summary>
        private readonly HashSet<uint> orbPicked = new HashSet<uint>();
        private string roomNameField = "";
        private string roomPassField = "";
        private string joinCodeField = "";
        private string passField = "";
        private int roomMaxField = 4;
        private readonly List<RoomService.Room> rooms = new List<RoomService.Room>();
        private float roomsT = -999f;
        private string roomsErr = "";

        private float ultHitBudget = 5f;
        private float ultReadyT = -99.0f;
        private float introT = -99.0f;
        private float bossIntroT = -99.0f;
        private string introTitle = "";
        private string introSub = "";
        private string bossIntroName = "";
        private Color introCol = Color.white;

        private int cxpChar = -1;
        private readonly List<SurvivorsCharacter> runUnlocks = new List<SurvivorsCharacter>();
        private readonly ResultsScreen endScreen = new ResultsScreen();
        private float endBuiltAt = -9.0f;
        private float lvCacheAt = -9.0f;
        private readonly Dictionary<ulong, DownInfo> downs = new Dictionary<ulong, DownInfo>();
        private readonly List<ulong> downTmp = new List<ulong>();
        private readonly Dictionary<Bless, int> blessLv = new Dictionary<Bless, int>();
        private readonly Dictionary<Bless, float> blessPw = new Dictionary<Bless, float>();

        private float echoT = 6f;
        private readonly List<BellShrine> shrines = new List<BellShrine>();

        private readonly List<SlashMark> slashLive = new List<SlashMark>();
        /// <summary>
        /// Stack order means the most recently pushed mark is the first popped.
        /// </summary>
        private readonly Stack<SlashMark> slashPool = new Stack<SlashMark>();
        private readonly List<MonsterDef> pool = new List<MonsterDef>();
        private readonly List<MonsterDef> elitePool = new List<MonsterDef>();
        private float eliteTimer = 70f;
        private readonly Dictionary<uint, Vector4> mobTrack = new Dictionary<uint, Vector4>();

        private readonly Dictionary<string, int[]> talRanks = new Dictionary<string, int[]>();
        /// <summary>
        /// Fixed at 17 slots, independent of the size of talRanks.
        /// </summary>
        private readonly float[] talSum = new float[17];
        private float talUltCharge = 1f;

        private readonly List<Camp> camps = new List<Camp>();
        /// <summary>
        /// camps and bolts start empty.
        /// </summary>
        private readonly List<TowerBolt> bolts = new List<TowerBolt>();
    }
}
