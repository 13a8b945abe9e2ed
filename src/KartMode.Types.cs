/*
 * Holds the shared static tables and nested data types for the kart racing and battle mode. Items
 * are described by parallel arrays indexed by item number: names, colours, icons, textures and
 * per-placement odds. Drivers, bots, projectiles, boxes, rings and paths are plain field holders
 * filled and read by the rest of the mode. Dynamic track pieces derive from KDyn and are queried
 * by arc length s along a path, lateral offset lat and time t. Their Pose methods move visuals
 * from t and a second clock rt. Each piece keeps a KartMode reference for the main loop length,
 * race stage, path sampling and proximity checks.
 */
using System;
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace SelvaNex
{
    /// <summary>
    /// Modo Corrida: karts e motos correm por circuitos do Santuário dos Primeiros Magos já no jeito
    /// do Mario Kart - volta, posição, item na caixa, trio de turbo por curva derrapando e fantasmas
    /// das melhores voltas.
    /// </summary>
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Five lateral lane offsets: centre first, then narrow and wide pairs of opposite sign.
        /// </summary>
        static readonly float[] LaneOpts = { 0f, -0.35f, 0.35f, -0.65f, 0.65f };
        /// <summary>
        /// One preallocated hit buffer of eight entries, static and so shared by every KartMode
        /// instance.
        /// </summary>
        static readonly RaycastHit[] camHits = new RaycastHit[8];
        static readonly Color[] DriftCols = { Color.white, new Color(0.35f, 0.75f, 1f), new Color(1f, 0.6f, 0.2f), new Color(0.85f, 0.4f, 1f) };
        /// <summary>
        /// Eight seat colours, one per seat slot.
        /// </summary>
        static readonly Color[] SeatColors = { new Color(1f, 0.82f, 0.3f), new Color(0.45f, 0.85f, 1f), new Color(1f, 0.45f, 0.5f),
            new Color(0.55f, 1f, 0.55f), new Color(0.85f, 0.55f, 1f), new Color(1f, 0.6f, 0.25f), new Color(0.4f, 1f, 0.9f), new Color(1f, 0.6f, 0.85f) };
        /// <summary>
        /// Four team colours whose order matches the team numbers listed on Driver.team.
        /// </summary>
        public static readonly Color[] TeamColors = { new Color(1f, 0.35f, 0.3f), new Color(0.3f, 0.6f, 1f), new Color(0.4f, 0.95f, 0.45f), new Color(1f, 0.85f, 0.3f) };
        static readonly float[] Sides = { -1f, 1f };

        public static HallModeId HallId = HallModeId.Kart;
        /// <summary>
        /// Mode names and ModeDescs are parallel arrays of four entries each.
        /// </summary>
        static readonly string[] ModeNames = { "Grande Prêmio", "Corrida", "Contra o Relógio", "Batalha" };
        static readonly string[] ModeDescs = {
            "Uma copa de pistas seguidas: pontos por chegada e pódio no fim.",
            "Uma pista, 3 voltas, itens e muita bagunça.",
            "Sozinho, sem itens, contra o fantasma do seu recorde.",
            "Coliseu Arcano: 3 vidas, acerte os outros e seja o último de pé.",
        };
        /// <summary>
        /// Difficulty and speed-class names, three entries each.
        /// </summary>
        static readonly string[] LevelNames = { "Fácil", "Normal", "Difícil" };
        static readonly string[] CcNames = { "Brisa", "Vendaval", "Tempestade" };
        static readonly Color Neon = new Color(0.45f, 0.95f, 1f);
        static readonly Color Arcane = new Color(0.8f, 0.5f, 1f);
        /// <summary>
        /// Ten item names; every item table below (colours, odds, art, textures) uses the same
        /// index.
        /// </summary>
        public static readonly string[] ItemNames = { "Turbo Mágico", "Turbo Triplo", "Escudo Rúnico", "Sopro do Dragão",
            "Lança Espectral", "Mina da Corrupção", "Tumba de Gelo", "Raio da Tempestade", "Dragão Ancestral", "Cristal de Reparo" };
        static readonly Color[] ItemColors = { new Color(0.45f, 0.9f, 1f), new Color(0.4f, 0.75f, 1f), new Color(0.55f, 0.85f, 1f),
            new Color(1f, 0.55f, 0.2f), new Color(0.75f, 1f, 0.95f), new Color(0.8f, 0.4f, 1f), new Color(0.6f, 0.9f, 1f),
            new Color(1f, 0.95f, 0.4f), new Color(1f, 0.7f, 0.25f), new Color(0.45f, 1f, 0.55f) };

        // Odds por colocação e na batalha, índice = item
        static readonly int[] OddsFront = { 12, 0, 24, 10, 20, 24, 4, 0, 0, 6 };
        /// <summary>
        /// Odds rows are integer weights rather than percentages: OddsFront, OddsMid and OddsBattle
        /// add up to 100, but OddsBack adds to 103 and OddsLast to 106.
        /// </summary>
        static readonly int[] OddsMid = { 18, 8, 10, 14, 20, 10, 12, 0, 0, 8 };
        static readonly int[] OddsBack = { 14, 22, 4, 12, 14, 4, 15, 8, 0, 10 };
        static readonly int[] OddsLast = { 8, 24, 2, 10, 10, 2, 12, 16, 10, 12 };
        static readonly int[] OddsBattle = { 5, 0, 12, 18, 25, 20, 15, 0, 0, 5 };

        // Ícones dos itens 12x12
        static readonly string[][] ItemArt = {
            new[] {"....XX......", "...XXXX.....", "..XX..XX....", ".XX....XX...", "XXXX..XXXX..", "...X..X.....", "...XXXX.....", "....XX......", "...X..X.....", "..X....X....", ".X......X...", "X........X.."},
            new[] {"..X...X...X.", ".XXX.XXX.XXX", "XX.XXX.XXX.X", "..X...X...X.", "..X...X...X.", "..X...X...X.", "..X...X...X.", "............", ".X.X.X.X.X..", "X.X.X.X.X.X.", "............", "............"},
            new[] {"...XXXXXX...", "..X......X..", ".X..XXXX..X.", ".X.X....X.X.", ".X.X.XX.X.X.", ".X.X.XX.X.X.", ".X.X....X.X.", ".X..XXXX..X.", "..X......X..", "...X....X...", "....X..X....", ".....XX....."},
            new[] {"XX..........", "XXX...X.X...", ".XXXX..X.X..", "..XXXXX.X.X.", "...XXXXXXXXX", "..XXXXX.X.X.", ".XXXX..X.X..", "XXX...X.X...", "XX..........", "............", "............", "............"},
            new[] {"..........XX", ".........XXX", "........XXX.", ".......XXX..", "......XXX...", ".....XXX....", "....XXX.....", "...XXX......", "X.XXX.......", ".XXX........", "X.X.........", "............"},
            new[] {"............", "....X..X....", "..X.XXXX.X..", "...XXXXXX...", "..XXX..XXX..", ".XXX.XX.XXX.", ".XXX.XX.XXX.", "..XXX..XXX..", "...XXXXXX...", "..X.XXXX.X..", "....X..X....", "............"},
            new[] {".....XX.....", "...X.XX.X...", "....XXXX....", ".X..XXXX..X.", "XXXXX..XXXXX", ".X..XXXX..X.", "....XXXX....", "...X.XX.X...", ".....XX.....", "............", "............", "............"},
            new[] {"......XXXX..", ".....XXXX...", "....XXXX....", "...XXXX.....", "..XXXXXXXX..", ".....XXXX...", "....XXXX....", "...XXX......", "..XXX.......", ".XX.........", "X...........", "............"},
            new[] {".X......X...", "XXX....XXX..", "XXXX..XXXX..", ".XXXXXXXX...", "..XXXXXX....", "..X.XX.X....", "..XXXXXX....", "...XXXX.....", "..XX..XX....", ".XX....XX...", "XX......XX..", "............"},
            new[] {".....XX.....", "....XXXX....", "...XXXXXX...", "..XX.XX.XX..", "..XX.XX.XX..", "..XXXXXXXX..", "..XX.XX.XX..", "..XX.XX.XX..", "...XXXXXX...", "....XXXX....", ".....XX.....", "............"},
        };
        /// <summary>
        /// Ten texture slots, one per item, matching the ItemArt order.
        /// </summary>
        static readonly Texture2D[] itemTex = new Texture2D[10];

        public static readonly bool Released = true;
        /// <summary>
        /// Grand prix points for places one to eight; for example, a driver finishing 1st, 3rd and
        /// 2nd over three tracks collects 15 + 10 + 12 = 37.
        /// </summary>
        static readonly int[] GpPoints = { 15, 12, 10, 8, 6, 4, 2, 1 };
        /// <summary>
        /// Fourteen bot display names.
        /// </summary>
        static readonly string[] BotNames = { "Bruma Veloz", "Caio Faísca", "Lia Cometa", "Tito Ventania", "Nara Runa", "Davi Turbina",
            "Mel Relâmpago", "Otto Rodão", "Iara Nevasca", "Gael Trovão", "Bia Vórtice", "Raul Brasa", "Luma Estrela", "Téo Corisco" };

        /// <summary>
        /// Fourteen network message names, all sharing the "kar." prefix.
        /// </summary>
        static readonly string[] NetMsgs = { "kar.hello", "kar.start", "kar.ping", "kar.pong", "kar.st", "kar.sts", "kar.ev", "kar.use",
            "kar.fin", "kar.fins", "kar.res", "kar.podium", "kar.end", "kar.gone" };

        // Origem das pistas (piso em Y 40).
        static readonly Vector3 Origin = new Vector3(3000f, 40f, 3000f);
        /// <summary>
        /// Seven track names with TrackDescs parallel to them; index 6 is the battle arena.
        /// </summary>
        public static readonly string[] TrackNames = { "Ilhas Celestes", "Fenda Corrompida", "Tumba de Gelo", "Catacumbas Assombradas",
            "Porto dos Galeões", "Grande Travessia", "Coliseu Arcano" };
        static readonly string[] TrackDescs = {
            "Plane sobre as cachoeiras de Himmelstor, encare o loop rúnico e corra da ponte que desaba.",
            "Rachaduras abrem a cada volta, a ponte torce e um dragão corrompido cospe fogo na pista.",
            "Gelo escorregadio, estalactites caindo, salto no abismo e uma meia-calha congelada.",
            "Túneis escuros, esmagadores, fantasmas e criptas secretas que abrem em voltas alternadas.",
            "Água, balas de canhão, jangadas que deslizam e um salto direto no convés de um galeão.",
            "Céu, corrupção, gelo e mar numa pista só: loop, viaduto em 8 e parede anti-gravidade.",
            "Arena circular: acerte os outros com os itens e seja o último com vida.",
        };
        /// <summary>
        /// Cups lists track indices into TrackNames. The third cup runs tracks 0 to 5 in order, and
        /// no cup includes the arena at index 6.
        /// </summary>
        public static readonly string[] CupNames = { "Copa Celeste", "Copa Sombria", "Copa Suprema" };
        public static readonly int[][] Cups = {
            new[] {0, 2, 4}, new[] {3, 1, 5}, new[] {0, 1, 2, 3, 4, 5},
        };

        // Carros e motos, índices estáveis - nomes, notas de 1 a 5 e cores.
        public static readonly VDef[] Vehicles =
        {
            new VDef { name = "Faísca Rúnica", desc = "Kart equilibrado, bom em tudo.", speed = 3, accel = 3, handling = 3, weight = 3, hp = 100f, drift = 0.5f,
                body = new Color(0.95f, 0.3f, 0.25f), glow = new Color(0.45f, 0.95f, 1f) },
            new VDef { name = "Carruagem Celeste", desc = "Leve e ágil, arranca rápido. Pouca vida.", speed = 3, accel = 5, handling = 4, weight = 1, hp = 80f, drift = 0.6f,
                body = new Color(0.96f, 0.95f, 0.9f), glow = new Color(1f, 0.85f, 0.4f) },
            new VDef { name = "Couraça Dracônica", desc = "Pesado e veloz, aguenta muita pancada.", speed = 5, accel = 1, handling = 2, weight = 5, hp = 140f, drift = 0.35f,
                body = new Color(0.3f, 0.55f, 0.3f), glow = new Color(1f, 0.55f, 0.15f) },
            new VDef { name = "Lanterna Espectral", desc = "Faz curva como ninguém. Assombrado.", speed = 2, accel = 4, handling = 5, weight = 2, hp = 95f, drift = 0.75f,
                body = new Color(0.2f, 0.32f, 0.3f), glow = new Color(0.5f, 1f, 0.8f) },
            new VDef { name = "Lâmina Arcana", moto = true, desc = "Moto flutuante feita para retas longas.", speed = 5, accel = 2, handling = 3, weight = 2, hp = 85f, drift = 0.55f,
                body = new Color(0.2f, 0.45f, 0.95f), glow = new Color(0.5f, 1f, 1f) },
            new VDef { name = "Cometa Glacial", moto = true, desc = "Derrapagem fechadinha e turbo fácil.", speed = 3, accel = 3, handling = 5, weight = 2, hp = 90f, drift = 0.85f,
                body = new Color(0.75f, 0.9f, 1f), glow = new Color(0.55f, 0.9f, 1f) },
            new VDef { name = "Víbora do Vazio", moto = true, desc = "Arranque violento da corrupção.", speed = 4, accel = 4, handling = 3, weight = 2, hp = 85f, drift = 0.6f,
                body = new Color(0.45f, 0.2f, 0.65f), glow = new Color(1f, 0.4f, 0.95f) },
            new VDef { name = "Tempestade", moto = true, desc = "Moto do trovão: rápida e resistente.", speed = 4, accel = 3, handling = 2, weight = 3, hp = 105f, drift = 0.45f,
                body = new Color(0.98f, 0.85f, 0.25f), glow = new Color(1f, 1f, 0.6f) },
        };
        /// <summary>
        /// Twelve paint colours a driver can pick independently of the vehicle's own body colour.
        /// </summary>
        public static readonly Color[] Paints = {
            new Color(0.95f, 0.3f, 0.25f), new Color(1f, 0.6f, 0.2f), new Color(0.98f, 0.85f, 0.25f), new Color(0.45f, 0.85f, 0.3f),
            new Color(0.2f, 0.75f, 0.65f), new Color(0.25f, 0.6f, 1f), new Color(0.35f, 0.3f, 0.9f), new Color(0.65f, 0.3f, 0.9f),
            new Color(1f, 0.45f, 0.75f), new Color(0.96f, 0.95f, 0.9f), new Color(0.25f, 0.25f, 0.3f), new Color(0.6f, 0.4f, 0.25f),
        };

        /// <summary>
        /// Per-bot driving state attached to a Driver through its ai field.
        /// </summary>
        class Bot
        {
            public float skill;
            public float lane;
            public float laneT;
            public float speedMul = 1f;
            public float itemT;
            public float thinkT;
            public float mistakeT;
            public bool driftWant;
            public bool takeShortcut;
            public float steerNoise;
        }

        /// <summary>
        /// One racer, human or bot, local or remote. It holds physics state, race progress, battle
        /// stats, item state, snapshot history and visual animation values together.
        /// </summary>
        class Driver
        {
            public int seat, veh, paint, place;
            public int team = -1;            // -1 sem time; 0 vermelho, 1 azul, 2 verde, 3 amarelo
            public string name;
            public bool isMe, bot, puppet;
            public ulong owner;
            public VDef def;
            public Color color;
            public CharacterLook look;
            public GameObject go;
            public VModel vm;
            public Vector3 pos, vel, fwd = Vector3.forward, up = Vector3.up;
            public Vector3 visUp = Vector3.up;
            public Quaternion visRot = Quaternion.identity;
            public bool visInit;
            public bool grounded, gliding;
            public float airT, noGround, fwdSpeed, boostPow = 1.3f, startPress = -99f;
            public KPath path;
            public int hint;
            public KHit hit;
            public bool hitOk;
            public byte surf;
            public bool drifting, hopping;
            public int driftDir, driftLvl;
            public float driftT, trickWin, trickT;
            public bool trickDone, startDone;
            public float boostT;
            public float hp, maxHp;
            public float spinT, frozenT, shieldT, invulnT, hurtT, slowT, dragonT, deadT, wrongT;
            public int lives = 3;
            public bool dead, fell;
            public int kos;
            public bool outOfBattle;
            public float dmgDealt;
            public float raceDist;
            public float mainS, lapStart;
            public float finishTime = -1f, bestLap = -1f, lastLap = -1f;
            public int lapsDone;
            public bool finished;
            public KPath safePath;
            public float safeS;
            public int safeHint;
            public Vector3 lastPos;
            public int item = -1, itemUses;
            public float rollT;
            public int rollItem = -1;
            public float stuckT, stuckDist;
            /// <summary>
            /// Fixed buffer of sixteen snapshots; snapN and snapHead index into it, and the array
            /// itself is never replaced because the field is readonly.
            /// </summary>
            public readonly Snap[] snaps = new Snap[16];
            public int snapN, snapHead;
            public double lastSnapT = -1d;
            public float ringTime = -99f;
            public int lastRing = -1;
            public ushort flags;
            public ushort prevFlags;
            public float wheelSpin, steerVis, leanVis, driftVis, trickSpin, bounce, fxT, sparkT,
                glidePitch, glideOpen, glideFlap;
            public float suspY, suspV, pitchVis, rollVis, wheelSpinR, trickP = 1f;
            public float boostVis, cheerVis, flailVis, throwT, headYaw, spinAng;
            public int trickKind, trickCount, throwKind;
            public int lvlPrev;
            public Vector3 prevVel;
            public float prevVUp;
            /// <summary>
            /// Total speed from the full velocity vector, unlike fwdSpeed, which is stored
            /// separately.
            /// </summary>
            public float Speed => vel.magnitude;
            /// <summary>
            /// A driver counts as alive only when neither dead nor out of the battle.
            /// </summary>
            public bool Alive => !dead && !outOfBattle;
            public KIn inp;
            public Bot ai;
            /// <summary>
            /// Clears both go and vm after asking Unity to destroy the object, so later null checks
            /// treat the visual as gone. Unity destroys the object at the end of the frame, not at
            /// once.
            /// </summary>
            public void Destroy()
            {
                if (go != null) UnityEngine.Object.Destroy(go);
                go = null;
                vm = null;
            }
        }
        /// <summary>
        /// Data holder for a loose piece of debris: its transform, two vectors and a remaining
        /// life.
        /// </summary>
        class Debris
        {
            public Transform t;
            public Vector3 v, av;
            public float life;
        }
        /// <summary>
        /// Data holder for a projectile: path position (s, lat, hint), world position and velocity,
        /// visual transform and a gone flag.
        /// </summary>
        class Proj
        {
            public int id, owner, kind, target;
            public KPath path;
            public int hint;
            public float s, lat, born, life;
            public Vector3 pos, vel;
            public Transform vis;
            public bool gone;
        }
        class Breath
        {
            public int owner;
            public float until, tick;
        }
        /// <summary>
        /// A session participant; paint and seat start at -1 and name at "?".
        /// </summary>
        class Mate
        {
            public ulong id;
            public string name = "?";
            public int paint = -1, seat = -1, veh;
            public bool hello;
        }

        /// <summary>
        /// Sampled track path of n points with parallel per-point arrays and total length len. A
        /// branch path is a detour that maps back onto the main loop between mainD0 and mainD1.
        /// </summary>
        class KPath
        {
            public int n;
            public Vector3[] p, f, u, r;
            public float[] d, half, sh;
            public ushort[] fl;
            public byte[] rails, th;
            public float len;
            public bool closed = true;
            public bool branch;
            public float mainD0, mainD1, splitLat;
            public int gate;
            public Transform gateVis;

            // Arco equivalente na rota principal; um desvio é esticado entre os pontos de saída e volta.
            public float MainD(float s, float mainLen)
            {
                // Main loop positions are returned as they are; only branches need remapping.
                if (!branch) return s;
                // The span wraps past the loop's end when the exit point lies before the entry.
                // Example: mainLen 1000, mainD0 900, mainD1 100 gives span -800 + 1000 = 200. A
                // point halfway along a 50-long branch (s = 25) maps to 900 + 200 * 0.5 = 1000,
                // which Repeat wraps to 0.
                float span = mainD1 - mainD0;
                if (span < 0f) span += mainLen;
                // Max(1, len) keeps a zero-length branch from dividing by zero, and Clamp01 pins s
                // to the branch's two ends.
                return Mathf.Repeat(mainD0 + span * Mathf.Clamp01(s / Mathf.Max(1f, len)), mainLen);
            }

            /// <summary>
            /// Closed paths wrap to index 0, while open ones stop at the last point. With n = 5,
            /// Next(4) is 0 when closed and 4 when open.
            /// </summary>
            public int Next(int i) => closed ? (i + 1) % n : Mathf.Min(n - 1, i + 1);
        }

        /// <summary>
        /// Base for moving track sections covering arc range s0..s1. The defaults mean no hole, no
        /// floor, no roll and no hit, so subclasses override only what they change.
        /// </summary>
        abstract class KDyn
        {
            public KPath path;
            public float s0, s1;
            public bool coversRoad;
            public virtual bool Hole(float s, float lat, float t) => false;
            public virtual bool Floor(float s, float lat, float t, out float carry)
            {
                carry = 0f;
                return false;
            }
            public virtual float Roll(float s, float t) => 0f;
            public virtual void Pose(float t, float rt) { }
            public virtual bool Hit(Vector3 pos, float s, float lat, float t, out float dmg, out float spin, out Vector3 push)
            {
                dmg = 0f;
                spin = 0f;
                push = Vector3.zero;
                return false;
            }
            public virtual bool KeepEdges => false;
            /// <summary>
            /// Range test that also handles sections crossing the loop's start. With s0 = 950 and
            /// s1 = 50, s = 980 and s = 20 are inside while s = 500 is outside.
            /// </summary>
            public bool In(float s) => s0 <= s1 ? s >= s0 && s <= s1 : s >= s0 || s <= s1;
        }

        class KRamp
        {
            /// <summary>
            /// Jump ramp at arc position s on its path, with power, half-width and a glide flag.
            /// </summary>
            public KPath path;
            public float s, power, half;
            public bool glide;
        }
        class KBoost
        {
            public KPath path;
            public float s, lat, w;
            public Transform vis, arrows;
        }
        class KBox
        {
            public KPath path;
            public float s, lat;
            public Vector3 pos;
            public Transform vis;
            public int id;
            public float back = -1f;
        }
        class KRing
        {
            public KPath path;
            public float s, lat, h, flash;
            public Vector3 c, f;
            public Transform vis, spin;
        }

        // Piso de ladrilhos que caem: modo 1 abre por etapa da corrida, senão uma onda que percorre as fileiras.
        class KTiles : KDyn
        {
            public KartMode km;
            public int rows, cols, mode;
            public float rowLen, half;
            public Transform[] tiles;
            public Vector3[] home, homeUp;
            public int[] openStage;
            public override bool KeepEdges => true;

            // 0 firme, 1 tremendo, 2 aberto
            public int State(int r, int c, float t, out float shake)
            {
                // Reports 0 solid, 1 shaking or 2 open, setting shake only for state 1.
                shake = 0f;
                int stage = km.Stage(t);
                if (mode == 1)
                {
                    // In stage mode each tile opens once the race stage reaches its openStage
                    // value, and it starts shaking when the stage three seconds ahead would open
                    // it.
                    int open = openStage[r * cols + c];
                    if (stage >= open) return 2;
                    if (km.Stage(t + 3f) >= open) { shake = 1f; return 1; }
                    return 0;
                }
                // The wave stays idle until stage 1. After that it advances one column every 1.7
                // seconds, and each row's open column is offset by the row number, so the gap runs
                // diagonally.
                if (stage < 1) return 0;
                int step = Mathf.FloorToInt(t / 1.7f);
                float frac = t / 1.7f - step;
                // From stage 2 the next column is also opened on even rows. Example: cols 4 and t
                // 5.2 give step 3; row 0 opens column 3, row 1 opens column 0, and row 0 also
                // opens column 0.
                if ((r + step) % cols == c || stage >= 2 && (r + step + 1) % cols == c && (r & 1) == 0) return 2;
                // The tile about to open shakes for the rest of the step once frac passes
                // ThrowTime, with intensity rising by 1 every 0.45 of a step.
                if ((r + step + 1) % cols == c && frac > ThrowTime)
                {
                    shake = (frac - ThrowTime) / 0.45f;
                    return 1;
                }
                return 0;
            }

            public override bool Hole(float s, float lat, float t)
            {
                // Anything beyond the half-width is off the tiles and so never a hole.
                if (Mathf.Abs(lat) > half) return false;
                float along = s - s0;
                // along wraps by the main loop's length, so sections crossing the start still
                // measure from s0.
                if (along < 0f) along += km.main.len;
                int r = Mathf.Clamp(Mathf.FloorToInt(along / rowLen), 0, rows - 1);
                // Column width is 2 * half / cols. With half 6 and cols 4 the width is 3: lat -5
                // falls in column 0 and lat 5 in column 3. Clamping keeps edge values inside the
                // grid.
                int c = Mathf.Clamp(Mathf.FloorToInt((lat + half) / (2f * half / cols)), 0, cols - 1);
                return State(r, c, t, out _) == 2;
            }

            public override void Pose(float t, float rt)
            {
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < cols; c++)
                    {
                        int i = r * cols + c;
                        Transform tile = tiles[i];
                        if (tile == null) continue;
                        int state = State(r, c, t, out float shake);
                        Vector3 target = home[i];
                        if (state == 1)
                            target += new Vector3(Mathf.Sin(rt * 60f + i) * 0.08f * shake, 0f, Mathf.Cos(rt * 53f + i) * 0.08f * shake);
                        else if (state == 2)
                            target -= homeUp[i] * (mode == 1 ? 30f : 7f);
                        // Each call moves the tile part of the way toward its target, slower when
                        // dropping (0.12) than when shaking or rising back (0.35). Open tiles sink
                        // 30 units in stage mode or 7 units in wave mode.
                        tile.position = Vector3.Lerp(tile.position, target, state == 2 ? 0.12f : 0.35f);
                    }
            }
        }

        // Plataformas que deslizam de lado a lado e carregam o kart junto.
        class KPlats : KDyn
        {
            public float[] a, b, phase;
            public float w, amp, period;
            public Transform[] vis;
            public KartMode km;

            /// <summary>
            /// Sine offset across the road for platform k, with amplitude amp and a full swing
            /// every period seconds.
            /// </summary>
            float Center(int k, float t) => amp * Mathf.Sin((t / period + phase[k]) * Mathf.PI * 2f);
            /// <summary>
            /// Exact time derivative of Center, so the carry matches how fast the platform is
            /// moving.
            /// </summary>
            float Vel(int k, float t) => amp * Mathf.Cos((t / period + phase[k]) * Mathf.PI * 2f) * Mathf.PI * 2f / period;

            public override bool Floor(float s, float lat, float t, out float carry)
            {
                carry = 0f;
                float along = s - s0;
                if (along < 0f) along += km.main.len;
                for (int k = 0; k < a.Length; k++)
                {
                    // A 0.6 margin along the road and 0.4 across make footing a little more
                    // forgiving than the visual size. The first matching platform wins.
                    if (along >= a[k] - 0.6f && along <= b[k] + 0.6f && Mathf.Abs(lat - Center(k, t)) <= w * 0.5f + 0.4f)
                    {
                        carry = Vel(k, t);
                        return true;
                    }
                }
                return false;
            }

            public override void Pose(float t, float rt)
            {
                for (int k = 0; k < vis.Length; k++)
                {
                    if (vis[k] == null) continue;
                    // Each platform is drawn at the midpoint of its a..b range, shifted sideways
                    // by Center, with a small bob from rt that the Floor test ignores.
                    float s = s0 + (a[k] + b[k]) * 0.5f;
                    Vector3 pos = km.PathPoint(path, s, out Vector3 fwd, out Vector3 up, out Vector3 right);
                    vis[k].SetPositionAndRotation(pos + right * Center(k, t) + up * (Mathf.Sin(rt * 1.7f + k) * 0.06f), Quaternion.LookRotation(fwd, up));
                }
            }
        }

        // Ponte que torce em torno do próprio eixo, suave nas pontas.
        class KTwist : KDyn
        {
            public float amp, freq;
            public Transform[] slices;
            public float[] sliceS;
            public Vector3[] sliceP, sliceF, sliceU;
            public KartMode km;

            public override float Roll(float s, float t)
            {
                float along = s - s0;
                float span = s1 - s0;
                if (span < 0f) span += km.main.len;
                if (along < 0f) along += km.main.len;
                // The ease is the product of an entry ramp and an exit ramp, each ResultsWait
                // long. This makes roll exactly zero at both ends of the bridge and full in the
                // middle.
                float ease = Mathf.Clamp01(along / ResultsWait) * Mathf.Clamp01((span - along) / ResultsWait);
                return amp * Mathf.Sin(t * freq * Mathf.PI * 2f) * Mathf.SmoothStep(0f, 1f, ease);
            }

            public override void Pose(float t, float rt)
            {
                for (int i = 0; i < slices.Length; i++)
                {
                    if (slices[i] == null) continue;
                    float roll = Roll(sliceS[i], t);
                    // Positions stay fixed; only the roll about each slice's own forward axis
                    // changes, applied on top of the slice's base orientation.
                    slices[i].SetPositionAndRotation(sliceP[i], Quaternion.AngleAxis(roll, sliceF[i]) * Quaternion.LookRotation(sliceF[i], sliceU[i]));
                }
            }
        }

        /// <summary>
        /// Base for hazards that need the owning KartMode's proximity test to gate effects and
        /// sound.
        /// </summary>
        abstract class KHazard : KDyn
        {
            public KartMode km;
            protected bool Near(Vector3 p, float d) => km.Near(p, d);
        }

        // Estalactites: avisam, tremem, caem e voltam a crescer a cada ciclo.
        class KIcicles : KHazard
        {
            public Vector3[] spot, up;
            public float[] phase;
            public Transform[] vis, mark;
            public int[] lastCycle;
            const float Period = 5.2f;
            const float Warn = 1.3f;
            const float Fall = 0.35f;

            /// <summary>
            /// Per-icicle time inside a 5.2 second cycle, shifted by its phase.
            /// </summary>
            float Age(int k, float t) => Mathf.Repeat(t + phase[k], Period);

            public override void Pose(float t, float rt)
            {
                for (int i = 0; i < spot.Length; i++)
                {
                    float age = Age(i, t);
                    const float hang = 9.5f;
                    float h = hang;
                    // Timeline of one icicle cycle: it hangs at 9.5 until 3.55, jitters until
                    // 4.85, then falls over Fall seconds with a quadratic ease down to 0.6. In the
                    // first 0.6 seconds of the next cycle it sits low and sinks from 0.6 to -1.2
                    // before jumping back up.
                    if (age > 3.55f && age < 4.85f)
                        h = hang + Mathf.Sin(rt * 40f) * NetRate;
                    else if (age >= 4.85f)
                    {
                        float k = (age - 4.85f) / Fall;
                        h = Mathf.Lerp(hang, 0.6f, k * k);
                    }
                    else if (age < 0.6f)
                        h = 0.6f - age * 3f;
                    if (vis[i] != null) vis[i].position = spot[i] + up[i] * h;
                    // The warning mark shows from 3.55 and grows from 0.6 to 1.0 scale over Warn
                    // seconds, reaching full size exactly when the fall starts at 4.85.
                    bool warn = age > 3.55f;
                    if (mark[i] != null)
                    {
                        if (mark[i].gameObject.activeSelf != warn) mark[i].gameObject.SetActive(warn);
                        if (warn) mark[i].localScale = Vector3.one * (0.6f + 0.4f * Mathf.Clamp01((age - 3.55f) / Warn));
                    }
                    int cycle = Mathf.FloorToInt((t + phase[i]) / Period);
                    // lastCycle lets the shatter burst fire once per cycle during the first 0.2
                    // seconds. The t > 0 check suppresses it before the clock starts.
                    if (age < 0.2f && cycle != lastCycle[i] && t > 0f)
                    {
                        lastCycle[i] = cycle;
                        if (Near(spot[i], 60f))
                        {
                            Fx.Burst(spot[i] + up[i] * 0.6f, new Color(0.75f, 0.92f, 1f), 18, 8f, 0.16f, 0.6f, GarageTime, 0.6f, null);
                            if (Near(spot[i], 25f)) Sfx.Play(Snd.Shatter, 0.4f, 1.2f, 0.06f);
                        }
                    }
                }
            }

            public override bool Hit(Vector3 pos, float s, float lat, float t, out float dmg, out float spin, out Vector3 push)
            {
                dmg = 0f;
                spin = 0f;
                push = Vector3.zero;
                for (int i = 0; i < spot.Length; i++)
                {
                    float age = Age(i, t);
                    // Damage applies only late in the fall (age 5.12 or more, height about 4.2) or
                    // in the first 0.15 seconds after impact, within a 2.6 radius of the spot. The
                    // first icicle that matches decides the result.
                    if ((age >= 5.12f || age <= 0.15f) && (pos - spot[i]).sqrMagnitude <= 2.6f * 2.6f)
                    {
                        dmg = AfterFirst;
                        spin = 1.1f;
                        push = up[i] * 3f;
                        return true;
                    }
                }
                return false;
            }
        }

        // Esmagadores: sobem, esperam, batem no chão e voltam devagar.
        partial class KCrushers : KHazard
        {
            /// <summary>
            /// Per-crusher arrays, all indexed the same way as at.
            /// </summary>
            public Vector3[] at, up;
            public float[] lat, phase, wide;
            public Transform[] vis;
            public float[] sAt;
            public int[] lastCycle;
            const float Period = 3.4f;

            public float Lift(int k, float t)
            {
                // The cycle splits as fractions of 3.4 seconds: raised at 7 until 0.42 (about 1.43
                // s), a quadratic drop until 0.5 (about 0.27 s), down until 0.72 (about 0.75 s),
                // then a smoothstep rise for the rest (about 0.95 s).
                float p = Mathf.Repeat(t + phase[k], Period) / Period;
                if (p < 0.42f) return 7f;
                if (p < 0.5f)
                {
                    float fall = (p - 0.42f) / 0.08f;
                    return Mathf.Lerp(7f, 0f, fall * fall);
                }
                if (p < 0.72f) return 0f;
                return Mathf.Lerp(0f, 7f, Mathf.SmoothStep(0f, 1f, (p - 0.72f) / 0.28f));
            }

            public override void Pose(float t, float rt)
            {
                for (int i = 0; i < at.Length; i++)
                {
                    if (vis[i] != null) vis[i].position = at[i] + up[i] * Lift(i, t);
                    float p = Mathf.Repeat(t + phase[i], Period) / Period;
                    int cycle = Mathf.FloorToInt((t + phase[i]) / Period);
                    // The impact effect fires once per cycle in the window just after the crusher
                    // lands (0.5 to 0.56 of the cycle). Dust shows within 50 units, and sound and
                    // camera shake within 22.
                    if (p >= 0.5f && p < 0.56f && cycle != lastCycle[i] && t > 0f)
                    {
                        lastCycle[i] = cycle;
                        if (Near(at[i], 50f))
                        {
                            Fx.Burst(at[i] + up[i] * 0.3f, new Color(0.8f, 0.78f, 0.72f), 12, 6f, 0.15f, 0.5f, 12f, 0.6f, null);
                            if (Near(at[i], 22f))
                            {
                                Sfx.Play(Snd.HeavyHit, 0.4f, 0.7f, 0.06f);
                                Fx.Shake(0.15f, 0.15f);
                            }
                        }
                    }
                }
            }
        }
    }
}
