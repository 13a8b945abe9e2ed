/*
 * Holds the shared state and nested types behind a race mode: camera values, per-item lookup
 * tables, bot brains, runners, track points, hazards, moving surfaces and the fields for an online
 * room browser and lobby. Hazards expose Pose(t), which moves their visuals, and Hits(feet, t),
 * which repeats the same time formula for collision, so what is drawn and what is tested agree for
 * a given t. Item ids index several parallel tables, and seat-related arrays are sized for eight
 * runners. Other parts of the partial class fill and read these fields; RankRow is a separate
 * plain data row.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;
using static SelvaNex.WorldGen;

namespace SelvaNex
{
    public partial class RaceMode : MonoBehaviour, IHallMode
    {
        public static readonly bool Released = true;

        enum St { Menu, Online, Joining, Lobby, Race, Results }
        float camPitch = 13f, camDist = 6.8f;
        float savedFov = -1f, lastMouseT = -99f, fovNow = 62f;
        /// <summary>
        /// Preallocated, static hit buffers shared by every instance; whatever fills them can
        /// receive at most 16 and 12 hits respectively.
        /// </summary>
        static readonly RaycastHit[] camHits = new RaycastHit[16];
        static readonly RaycastHit[] probeHits = new RaycastHit[12];
        // Fantasma: quadros gravados da corrida (tempo, posição, direção e animação).
        readonly List<GFrame> ghostRec = new List<GFrame>(2048);
        string hallSettings = "";
        readonly List<HallPlayer> hallRoster = new List<HallPlayer>();
        /// <summary>
        /// A set, so a repeated id is stored once.
        /// </summary>
        readonly HashSet<ulong> hallHello = new HashSet<ulong>();
        readonly System.Random hallRng = new System.Random();
        public static readonly string[] TrackNames = {"Bosque de Lumenrael", "Ruínas do Desertão", "Pico Gelado"};
        static readonly string[] LevelNames = {"Fácil", "Normal", "Difícil"};
        /// <summary>
        /// Item ids index this table and the parallel ItemDescs, ItemColors, ItemArt, itemTex and
        /// itemW arrays, all seven entries long, so a new item must be appended to each of them in
        /// the same position.
        /// </summary>
        static readonly string[] ItemNames = {"Turbo", "Bolha", "Raio", "Geleia", "Orbe Gélido", "Ímã", "Asas de Pena"};
        static readonly string[] ItemDescs = {"Dispara na velocidade máxima por alguns segundos.",
            "Uma bolha que te protege de um golpe ou item.",
            "Todos à sua frente ficam lentos por um tempinho.",
            "Larga uma poça de geleia: quem pisar escorrega.",
            "Voa atrás de quem está logo à frente e congela.",
            "Puxa você rapidinho até quem está à frente.",
            "Planar e bater as asas no ar (pule várias vezes!)."};
        static readonly Color[] ItemColors = {new Color(1f, .75f, .25f), new Color(.45f, .85f, 1f), new Color(1f, .95f, .35f),
            new Color(.8f, .45f, 1f), new Color(.6f, .95f, 1f), new Color(1f, .4f, .45f), new Color(1f, 1f, .9f)};
        static readonly string[] BotNames = {"Pipo Veloz", "Lia Faísca", "Tuco Saltador", "Mel Ventania", "Bento Raio", "Nina Pluma",
            "Zeca Turbo", "Duda Cometa", "Rafa Bolinha", "Jade Corisco", "Teo Pipoca", "Lua Ligeira"};

        class Bot
        {
            public float skill, lane, laneT, dodgeX, dodgeT, braceT, thinkT, waitT, jitter, dashT;
            public bool dblPending;
            public bool altPref;   // ficou com a linha de cima ou de baixo da curva
            public bool altDecided;
            // Pensa num tempo de reação curto antes de usar um item recebido, e não segura o item parado na frente.
            public float useDelay = -1f;
            public int lastFlag = -1;
        }

        // ---------- caixas de item penduradas no chão ----------
        class BoxSpot { public Vector3 p; public bool on = true; public bool pending; public float back, pendT; public Transform t; }
        readonly List<BoxSpot> boxSpots = new List<BoxSpot>();

        // ---------- trampa (cogumelo) ----------
        class Trap { public int id, owner; public Vector3 p; public float born; public Transform t; }
        readonly List<Trap> traps = new List<Trap>();

        // ---------- orbe gélido ----------
        class IceOrb { public int id, owner, target; public Vector3 p, v; public float born, trailT; public Transform t; }
        readonly List<IceOrb> orbs = new List<IceOrb>();

        readonly float[] itemW = new float[7]; // roda dos bots conforme a posição na pista (último sobe mais)
        bool itemsOn = true;

        // ---------- artes dos itens: item na mão, cartela pequena, caixa no chão ----------
        // Grade de pixels: X pinta, ponto fica vazio.
        static readonly string[][] ItemArt = {
            new[] {"XX..XX...", ".XX..XX..", "..XX..XX.", "...XX..XX", "..XX..XX.", ".XX..XX..", "XX..XX..."},   // Turbo
            new[] {"..XXXXX..", ".X.....X.", "X..XX...X", "X..X....X", "X.......X", "X.......X", ".X.....X.", "..XXXXX.."}, // Bolha
            new[] {"....XXX..", "...XXX...", "..XXX....", ".XXXXXX..", "....XXX..", "...XXX...", "..XX.....", ".X......."}, // Raio
            new[] {".........", "...XXX...", "..XXXXX..", ".XX.X.XX.", ".XXXXXXX.", "XXXXXXXXX", "X.X.X.X.X"},  // Geleia
            new[] {"....X....", ".X..X..X.", "..X.X.X..", "...XXX...", "XXXXXXXXX", "...XXX...", "..X.X.X..", ".X..X..X.", "....X...."}, // Orbe Gélido
            new[] {"XXX...XXX", "XXX...XXX", "X.X...X.X", "XX.....XX", "XX.....XX", ".XX...XX.", "..XXXXX..", "...XXX..."}, // Ímã
            new[] {"X........", "XX.......", "XXX......", "XXXX.....", ".XXXXX...", "..XXXXXX.", "...XXXXXX", ".....XXXX"}, // Asas de Pena
        };
        static readonly Color[] BoxCols = { new Color(1f, .55f, .6f), new Color(.55f, .85f, 1f), new Color(.7f, 1f, .55f), new Color(1f, .85f, .4f), new Color(.85f, .6f, 1f) };
        /// <summary>
        /// Static, so the seven item textures are shared across instances; array slots start null
        /// until a texture is assigned.
        /// </summary>
        static readonly Texture2D[] itemTex = new Texture2D[7];

        // ---------- estado de corrida ----------
        readonly List<Runner> runners = new List<Runner>();
        /// <summary>
        /// Eight slots, matching the eight SeatColors entries and the default room size of 8 in
        /// roomMax and newMax.
        /// </summary>
        readonly Runner[] order = new Runner[8];
        /// <summary>
        /// selTrack starts at -1, outside the three TrackNames entries, so it cannot index that
        /// table until a track is chosen.
        /// </summary>
        int selTrack = -1, botCount = 5, botLevel = 1;
        /// <summary>
        /// float.MaxValue keeps the end moment beyond any reachable game time until a real value is
        /// assigned.
        /// </summary>
        float endAt = float.MaxValue;
        readonly System.Random rng = new System.Random();

        static readonly Color[] SeatColors = {
            new Color(1f, .82f, .3f), new Color(.45f, .85f, 1f), new Color(1f, .45f, .5f), new Color(.55f, 1f, .55f),
            new Color(.85f, .55f, 1f), new Color(1f, .6f, .25f), new Color(.4f, 1f, .9f), new Color(1f, .6f, .85f)
        };

        // ---------- modo online ----------
        static readonly string[] NetMsgs = {
            "run.hello", "run.deny", "run.lobby", "run.pick", "run.start", "run.ping", "run.pong", "run.st", "run.sts",
            // caixas, itens, armadilhas, orbes, contato entre corredores e placar
            "run.boxreq", "run.box", "run.use", "run.trap", "run.trapgone", "run.traphit", "run.orb", "run.orbgone", "run.hit",
            "run.fin", "run.fins", "run.res", "run.tolobby", "run.bye", "run.chat", "run.gone"
        };
        string netStatus = "";
        float bestRtt = 9f, autoStartAt = -1f;
        string roomTitle = "", hostName = "", roomPass = "", joinPass = "";
        int roomMax = 8, roomSlot = 1, roomTrack = -1;
        bool roomBots = true;
        static readonly Color NetBlue = new Color(.55f, .9f, 1f);
        static readonly Color FreeC = new Color(.55f, 1f, .65f), WaitC = new Color(.55f, .85f, 1f), RaceC = new Color(1f, .65f, .35f);
        readonly Dictionary<ulong, Mate> mates = new Dictionary<ulong, Mate>();
        /// <summary>
        /// A list of pairs rather than a dictionary, so the same client id may appear more than
        /// once.
        /// </summary>
        readonly List<KeyValuePair<ulong, float>> netKicks = new List<KeyValuePair<ulong, float>>();
        float lobbyAutoIn = -1f;
        readonly List<string> chat = new List<string>();
        string joinCodeField = "", passField = "", chatField = "", newTitleField = "", newPassField = "";
        int newMax = 8, newTrack = -1, newSlot = -1; // -1 = aleatório/livre
        bool newBots = true;
        /// <summary>
        /// Fixed 30 entries; as SlotInfo is a class, each element is null until an object is stored
        /// there.
        /// </summary>
        readonly SlotInfo[] slots = new SlotInfo[30];
        float roomsT = -999f;
        string roomsErr = "";
        float slotCheckAt = -1f;
        string migrateHost = "", migrateTitle = "", migratePass = "";
        readonly HashSet<string> quickTried = new HashSet<string>();
        class SlotInfo
        {
            public string id, title, owner; public int slot, track, players, max; public bool racing, locked, quick; public long stamp;
        }

        /// <summary>
        /// seat starts at -1, outside the eight seats, and state stays null until bytes are stored.
        /// </summary>
        class Mate { public ulong id; public string name = "?"; public int ch, seat = -1, order; public bool ready, joined; public float joinedAt; public byte[] state; }
        struct SeatInfo { public int seat, ch; public string name; public ulong owner; public bool bot; public float skill; public CharacterLook look; }

        // ---------- gameplay ----------
        class Runner
        {
            public int seat, ch, place;
            public string name;
            public Color color;
            public bool isMe, bot, puppet;
            public ulong owner;
            public GameObject go;
            public CharacterController cc;
            public Transform vis, wings, bubble, ice;
            public CharacterModel m;
            public CharacterLook look;

            /// <summary>
            /// Falls back to the origin once go is gone, which includes after Destroy below,
            /// instead of throwing.
            /// </summary>
            public Vector3 Pos => go != null ? go.transform.position : Vector3.zero;

            // visibilidade do personagem sem mexer na escala do avatar: liga e desliga os renderers,
            // o que não invalida os bounds nem a culling; renderers destruídos são ignorados.
            bool blinkOff;
            /// <summary>
            /// Toggles renderers instead of scaling, so bounds and culling are untouched; the
            /// cached blinkOff makes a repeated call with the same value return at once.
            /// </summary>
            public void SetBlink(bool off)
            {
                // blinkOff is only updated after the null checks pass, so a call made while the
                // model or its renderer list is missing is not remembered and a later call will
                // still apply.
                if (off == blinkOff || m == null || m.renderers == null) return;
                blinkOff = off;
                foreach (var r in m.renderers)
                    if (r != null) r.enabled = !off;
            }
            public Vector3 hv, gNormal = Vector3.up;
            public float vy;
            public float yaw, coyote, jumpBuf, airT, padCd;
            public int airJumps;
            public bool grounded, jumpedNow;
            public Collider gCol;
            public float boost, boostT, speedT, shieldT, slowT, freezeT, slipT, stunT, wingsT, magnetT, respawnT, invulnT;
            public float pendingDash;
            public Runner magnetTarget; // colado no anterior: rebocador mais próximo na frente
            public int cp, ptIdx;
            public float progress, centerY, lateral;
            public float animSpeed;    // velocidade ao longo da pista só para animar
            public bool finished;
            public float finishTime;
            public float rollT, landT;
            public byte anim;          // animação atual do corredor
            public byte flags;
            public float runPhase;     // ciclo de corrida derivado da velocidade horizontal
            public float flipT, spin;
            /// <summary>
            /// -1 lies outside the seven-entry item tables, so code holding these values must check
            /// before indexing.
            /// </summary>
            public int item0 = -1, item1 = -1, rollItem = -1;
            /// <summary>
            /// snaps has a fixed 16 entries, so no more than 16 snapshots can be held at once.
            /// </summary>
            public int snapN, snapHead;
            public readonly Snap[] snaps = new Snap[16]; // snapshots com timestamp para interpolação do corredor remoto
            public double lastSnapT = -1;        // relógio do último snapshot deste remoto
            public Bot ai;
            public float stuckT, stuckProg;
            public int stuckCount;
            /// <summary>
            /// Clearing go and cc makes a second call do nothing and makes Pos return the origin;
            /// Unity destroys the object at the end of the frame, not immediately.
            /// </summary>
            public void Destroy() { if (go != null) UnityEngine.Object.Destroy(go); go = null; cc = null; }
        }

        // ---------- obstáculos ----------
        abstract class Hazard
        {
            public Vector3 c;       // centro do gatilho (eixo do pino / centro da estrutura)
            public float reach;
            public bool jumpable;
            public abstract void Pose(float t);
            /// <summary>
            /// On a miss push and stun are left at zero; on a hit they carry the knock-back and
            /// stun seconds for the runner.
            /// </summary>
            public abstract bool Hits(Vector3 feet, float t, out Vector3 push, out float stun);
        }
        // tronco/espada girando em torno de um eixo vertical
        class Sweeper : Hazard
        {
            public Transform pivot;
            public float len, h;   // h: altura do eixo no pé
            public float speed, phase;
            public int arms;
            /// <summary>
            /// Angle in degrees grows linearly with time, so a negative speed spins the other way.
            /// </summary>
            float Angle(float t) { return phase + speed * t; }
            public override void Pose(float t) { if (pivot != null) pivot.localRotation = Quaternion.Euler(0, Angle(t), 0); }
            public override bool Hits(Vector3 feet, float t, out Vector3 push, out float stun)
            {
                push = Vector3.zero; stun = 0;
                float axis = c.y + h;
                // Vertical gate: the arms sit at height axis and the body spans 1.7 up from the
                // feet, with 0.28 tolerance; with axis 1 and feet at 1.3 the first test fails (1.3
                // > 1.28) and the runner is safe.
                if (feet.y > axis + 0.28f || feet.y + 1.7f < axis - 0.28f) return false;
                Vector3 d = Flat(feet - c);
                // Cheap reject by squared distance before checking each arm.
                if (d.sqrMagnitude > (len + 0.7f) * (len + 0.7f)) return false;
                float ang = Angle(t);
                for (int i = 0; i < arms; i++)
                {
                    // Arms are evenly spaced around the turn: with arms = 3 they sit at ang,
                    // ang+120 and ang+240 degrees; arms of 0 skips the loop and never hits.
                    float a = ang + i * 360f / arms;
                    Vector3 axis2 = Fwd(a);
                    float along = Vector3.Dot(d, axis2);
                    if (along < -0.2f || along > len + 0.35f) continue;
                    Vector3 perp = Fwd(a + 90f);
                    if (Mathf.Abs(Vector3.Dot(d, perp)) > 0.62f) continue;
                    // empurra na direção do giro
                    push = perp * (Mathf.Sign(speed) * ResultsWait) + Vector3.up * 7f; stun = 0.55f; return true;
                }
                return false;
            }
        }
        // pêndulo de lâmina: balança para os lados da pista
        class Pendulum : Hazard
        {
            public Transform pivot;
            public Vector3 top, s, k;   // eixo de apoio, lateral, eixo ao longo da lâmina
            public float R, amp, w, phase, rb, halfLen;
            public Quaternion baseRot;
            /// <summary>
            /// Swing angle in degrees, oscillating between -amp and +amp.
            /// </summary>
            float Theta(float t) { return amp * Mathf.Sin(w * t + phase); }
            // direção do braço do pêndulo, com seno e cosseno do mesmo ângulo
            Vector3 BobDir(float t) { float a = Theta(t) * Mathf.Deg2Rad; return s * Mathf.Sin(a) - Vector3.up * Mathf.Cos(a); }
            public override void Pose(float t)
            {
                if (pivot == null) return;
                // Rotates the rest pose baseRot so its downward axis follows the current arm
                // direction; at angle 0 BobDir is straight down and baseRot is applied unchanged.
                pivot.rotation = Quaternion.FromToRotation(Vector3.down, BobDir(t)) * baseRot;
            }
            public override bool Hits(Vector3 feet, float t, out Vector3 push, out float stun)
            {
                push = Vector3.zero; stun = 0;
                Vector3 bobDir = BobDir(t);
                Vector3 bob = top + bobDir * R;
                // Projects the feet onto the blade axis k and clamps to ±halfLen to get the
                // closest point along the blade.
                float along = Mathf.Clamp(Vector3.Dot(feet - bob, k), -halfLen, halfLen);
                Vector3 s = bob + k * along;
                // testa contra a faixa do corpo entre a cintura e o peito
                float cy2 = Mathf.Clamp(s.y, feet.y + 0.45f, feet.y + 1.3f);
                Vector3 foot = new Vector3(feet.x, cy2, feet.z);
                if ((s - foot).sqrMagnitude > (rb + 0.42f) * (rb + 0.42f)) return false;
                // The cosine is the sign of the sine's rate of change (for positive w), so the
                // push follows the direction the blade is currently moving.
                float swing = Mathf.Cos(w * t + phase);
                push = this.s * (Mathf.Sign(swing) * 15f) + Vector3.up * 5.5f; stun = 0.6f; return true;
            }
        }
        // Esmagador: fica no alto, desce de golpe, fica no chão por um instante e sobe devagar.
        class Crusher : Hazard
        {
            public Transform pivot;
            public Quaternion rot, inv;
            public Vector3 half, fwd;
            public float top, period, phase;
            public float Lift(float t)
            {
                // Repeat keeps u in [0, 1); with period 4 s the block rests on top 1.8 s, falls in
                // 0.28 s with a squared ease that speeds up, stays down 0.8 s and rises over 1.12
                // s.
                float u = Mathf.Repeat(t + phase, period) / period;
                if (u < .45f) return top;                                      // parado no alto
                if (u < .52f) { float f = (u - .45f) / .07f; return Mathf.Lerp(top, 0f, f * f); }  // descendo
                if (u < .72f) return 0f;                                      // no chão
                return Mathf.Lerp(0f, top, Mathf.SmoothStep(0f, 1f, (u - .72f) / .28f));
            }
            public override void Pose(float t) { if (pivot != null) pivot.position = c + Vector3.up * Lift(t); }
            public override bool Hits(Vector3 feet, float t, out Vector3 push, out float stun)
            {
                push = Vector3.zero; stun = 0;
                // inv takes the feet into the block's local frame so the footprint test is an
                // axis-aligned box check with 0.35 margin.
                Vector3 d = inv * (feet - c);
                if (Mathf.Abs(d.x) > half.x + 0.35f || Mathf.Abs(d.z) > half.z + 0.35f) return false;
                float topY = c.y + Lift(t);
                // Requires overlap between the body span (feet to feet+1.7) and the block span
                // (topY to topY + 2*half.y).
                if (feet.y + 1.7f < topY || feet.y > topY + half.y * 2f) return false;
                float u = Mathf.Repeat(t + phase, period) / period;
                bool kills = u >= .45f && u < .72f;   // descendo ou no chão
                // Outside the falling and grounded phases, a block whose bottom sits above 1.2 up
                // the body does nothing, so only a fuller overlap pushes.
                if (!kills && feet.y + 1.2f < topY) return false;
                push = -fwd * 8f + Vector3.up * 4f;   // empurrão para trás
                stun = kills ? 1.1f : GoodLate; return true;
            }
        }
        // bola de rolamento atravessando a pista em rajadas (vão fixo, atraso de fase)
        class Roller : Hazard
        {
            public Transform[] balls;
            public Vector3 a, dir;
            public float len, r, speed, interval, phase;
            public override void Pose(float t)
            {
                if (balls == null) return;
                // pass is how long one ball takes to cross len.
                float pass = len / speed;
                Vector3 roll = Vector3.Cross(Vector3.up, dir);
                for (int i = 0; i < balls.Length; i++)
                {
                    Transform b = balls[i]; if (b == null) continue;
                    // Ball i has t2 in [i*interval, (i+1)*interval); with len 12, speed 4 (pass 3)
                    // and interval 2, ball 0 is always active and ball 1 is active for the first
                    // second of each interval.
                    float t2 = Mathf.Repeat(t - phase, interval) + i * interval;
                    bool on = t2 <= pass;
                    if (b.gameObject.activeSelf != on) b.gameObject.SetActive(on);
                    if (!on) continue;
                    b.position = a + dir * (t2 * speed) + Vector3.up * r;
                    // Turning by distance over radius, in degrees, around up×dir makes the ball
                    // roll without sliding.
                    b.rotation = Quaternion.AngleAxis(t2 * speed / r * Mathf.Rad2Deg, roll);
                }
            }
            public override bool Hits(Vector3 feet, float t, out Vector3 push, out float stun)
            {
                push = Vector3.zero; stun = 0;
                float pass = len / speed;
                int n = balls != null ? balls.Length : 0;
                for (int i = 0; i < n; i++)
                {
                    // Same timing as Pose, so only visible ball positions are tested.
                    float t2 = Mathf.Repeat(t - phase, interval) + i * interval;
                    if (t2 > pass) continue;
                    Vector3 p = a + dir * (t2 * speed) + Vector3.up * r;
                    float cy = Mathf.Clamp(p.y, feet.y + 0.45f, feet.y + 1.3f);
                    Vector3 c = new Vector3(feet.x, cy, feet.z);
                    if ((p - c).sqrMagnitude > (r + GoodLate) * (r + GoodLate)) continue;
                    // empurra no sentido em que a bola rola
                    push = Flat(dir).normalized * FovKick + Vector3.up * 8f; stun = 0.75f; return true;
                }
                return false;
            }
        }

        // ---------- superfícies com física própria ----------
        struct Pad { public Vector3 c, half, dir; public Quaternion inv; public byte kind; public float power, fwd; public Transform vis; }
        class Plat { public Transform t; public Vector3 a, b; public float period, phase, baseYaw, yawSpeed, dYaw; Matrix4x4 cur, prevInv; float lastYaw; bool started;
            /// <summary>
            /// p eases 0→1→0 with a cosine, so the platform goes from a to b and back once per
            /// period while yaw turns at yawSpeed; prev keeps last call's matrix.
            /// </summary>
            public void Pose(float time)
            { float p = 0.5f - 0.5f * Mathf.Cos((time / period + phase) * Mathf.PI * 2f), yaw = baseYaw + yawSpeed * time; Matrix4x4 prev = cur; t.SetPositionAndRotation(Vector3.Lerp(a, b, p), Quaternion.Euler(0, yaw, 0)); cur = t.localToWorldMatrix;
              // On the first call the previous pose equals the current one, so Carry is an
              // identity and dYaw is zero instead of jumping from a default matrix.
              if (!started) { prev = cur; lastYaw = yaw; started = true; }
              prevInv = prev.inverse; dYaw = Mathf.DeltaAngle(lastYaw, yaw); lastYaw = yaw; }
            /// <summary>
            /// Takes a world point into the platform's previous local frame and back out with the
            /// current matrix, so a point resting on it follows both the move and the turn since
            /// the last Pose.
            /// </summary>
            public Vector3 Carry(Vector3 p) { return cur.MultiplyPoint3x4(prevInv.MultiplyPoint3x4(p)); }
            /// <summary>
            /// Same easing as Pose but without touching the transform, giving the position at any
            /// time.
            /// </summary>
            public Vector3 PosAt(float time) { return Vector3.Lerp(a, b, 0.5f - 0.5f * Mathf.Cos((time / period + phase) * Mathf.PI * 2f)); } }
        class Tile { public Transform t; public BoxCollider col; public Vector3 home; public float half; public int state; public float trigT = -99f; }
        class Belt { public Transform[] stripes; public Vector3 a, dir; public float len, speed; }

        struct Surf { public byte kind; public Vector3 vel; }
        readonly Dictionary<Collider, Surf> surfs = new Dictionary<Collider, Surf>();
        readonly Dictionary<Collider, Plat> platByCol = new Dictionary<Collider, Plat>();

        // Um ponto do percurso.
        struct CP
        {
            public Vector3 p;
            public float d, half, botOff, altOff;
            public byte fl;
            public short plat;
        }
        /// <summary>
        /// Empty arrays instead of null, so Length reads zero before a track is built; the same
        /// holds for the cp arrays below.
        /// </summary>
        CP[] pts = new CP[0];
        readonly List<CP> ptBuild = new List<CP>();

        float[] cpDist = new float[0], cpYaw = new float[0];
        Vector3[] cpPos = new Vector3[0], cpRight = new Vector3[0];
        int[] cpPt = new int[0];
        readonly List<int> cpBuild = new List<int>();
        readonly List<float> cpYawBuild = new List<float>();
        int trackId = -1;
        readonly List<Hazard> hazards = new List<Hazard>();
        readonly List<Plat> plats = new List<Plat>();
        readonly List<Tile> tiles = new List<Tile>();
        readonly List<Pad> pads = new List<Pad>();
        readonly List<Belt> belts = new List<Belt>();
        readonly List<Transform> spinDeco = new List<Transform>();
        int padBounceIdx = -1;

        // ---------- cenário ----------
        readonly Dictionary<long, MB> chunks = new Dictionary<long, MB>();
        float bW = 9f;

        struct GFrame { public float t, yaw; public Vector3 p; public byte anim; }
        enum NetRole { Off, Host, Client }
        struct RIn { public Vector3 move; public bool jump, jumpHeld, dash, use, swap; }
        struct Snap { public double t; public Vector3 p, v; public float yaw, prog; public byte anim, flags; }

        struct Theme
        {
            public Color floor, floor2, edge, wall, accent, glow, water, ground, fog, tint, post, metal;
            public float tod;
            public int kind;
        }
    }

    /// <summary>
    /// String fields start empty rather than null.
    /// </summary>
    public class RankRow
    {
        public int rank;
        public double score;
        public float seconds;
        public bool me;
        public string playerId = "";
        public string name = "";
        public string extra = "";
    }
}
