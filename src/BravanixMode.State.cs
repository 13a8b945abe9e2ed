/*
 * Declares the shared state of the BravanixMode partial class; no methods live here. Fields cover
 * the inventory, hotbar and tool wear; dropped items; first- and third-person view models;
 * critters, mobs and the map; the crafting recipe table; saved worlds; room browsing and online
 * peers; and water ripples. Several fields start at sentinel values (-999, -1, int.MinValue, NaN)
 * that no real value matches, so the first comparison against them always reports a change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Services.Multiplayer;

namespace SelvaNex
{
public partial class BravanixMode : MonoBehaviour
{
    public static readonly bool Released = false;

    /// <summary>
    /// Keyed by item byte, the same codes used by ArivItems.MaxUses.
    /// </summary>
    private readonly Dictionary<byte, int> toolUses = new Dictionary<byte, int>();
    private int heldShown = -999;        // fingerprint do item na mão (-999 = limpa, forçando redesenho)
    private float actionPitch = 14f;     // inclinação da câmera em 3ª pessoa
    private float actionDist = 6.5f;     // afastamento da câmera em 3ª pessoa

    // --- Drops: itens quicando no chão, com imã ---
    private class Drop { public Transform t; public byte b; public int n; public Vector3 vel; public float age, phase; public bool landed, magnet; }
    private readonly List<Drop> drops = new List<Drop>();
    private float savedFov = -1, savedNear = -1;
    private int vmShown = -999;          // item da viewmodel atual (-999 = redesenhar)
    private float vmSwapT = 1f;          // 1 = pronto pra mostrar
    private int fpWeaponShown = -1;      // fingerprint da viewmodel extra da 1ª pessoa

    /// <summary>
    /// Property ids are hashed once. Setting both _Color and _BaseColor covers the built-in and
    /// URP-style colour property names.
    /// </summary>
    private static readonly int VmColorId = Shader.PropertyToID("_Color"), VmBaseColorId = Shader.PropertyToID("_BaseColor");
    /// <summary>
    /// Left and right shoulder offsets are mirror images across x.
    /// </summary>
    private static readonly Vector3 VmShoulderR = new Vector3(0.24f, -0.62f, -0.06f), VmShoulderL = new Vector3(-0.24f, -0.62f, -0.06f);
    private readonly List<Renderer> fpExtraHidden = new List<Renderer>();   // viewmodels extras escondidas na 1ª pessoa
    private readonly List<Renderer> vmLitR = new List<Renderer>();
    private readonly List<Color> vmLitC = new List<Color>();
    private float vmShade = 1f;
    /// <summary>
    /// Both start outside the normal 0-1 colour and saturation range, so the first tint pass always
    /// applies.
    /// </summary>
    private Color vmTintApplied = new Color(-1, 0, 0, 0);
    private float vmSatApplied = -1f;


    // ---------- inventário, ferramentas e cosméticos ----------
    private readonly Dictionary<byte, int> inv = new Dictionary<byte, int>();
    /// <summary>
    /// Nine fixed slots of item bytes, all starting at 0.
    /// </summary>
    private readonly byte[] hotbar = new byte[9];
    // --- Modo de jogo Bravanix: mundo de blocos no mapa, inventário/crafting semi-Minecraft ---
    private int pickWeapon = 8;        // arma (0-18) escolhida

    // ---------- bichos, mobs e mapa ----------
    private enum Kind { Rabbit, Deer, Boar, Sheep, Bird, Fish }
    /// <summary>
    /// Each ambient animal keeps a species, a home point, a desired direction and its own leg
    /// transforms.
    /// </summary>
    private class Critter
    {
        public Kind k;
        public Transform t;
        public Vector3 vel, home, wish;
        public float timer, phase, speed;
        public Transform[] legs;
    }
    private readonly List<Fighter> mobs = new List<Fighter>();
    /// <summary>
    /// Kept separate from mobs; nothing in these declarations links an index in one list to the
    /// other.
    /// </summary>
    private readonly List<Vector3> mobCenters = new List<Vector3>();
    private readonly List<Critter> critters = new List<Critter>();
    public readonly List<Fighter> fighters = new List<Fighter>();

    /// <summary>
    /// A fixed point at y -61000, far from the world origin.
    /// </summary>
    private static readonly Vector3 MapOrigin = new Vector3(0f, -61000f, 0f);
    private readonly List<Transform> mapDots = new List<Transform>();
    /// <summary>
    /// int.MinValue never equals a real centre, so the first check always counts as moved.
    /// </summary>
    private int mapCX = int.MinValue;
    private readonly List<Transform> mapMates = new List<Transform>();

    // buffers de malha compartilhados
    private static readonly List<Vector3> mv = new List<Vector3>(80000);
    private static readonly List<Color32> mc = new List<Color32>(80000);
    private static readonly List<Vector2> mu0 = new List<Vector2>(80000);
    private static readonly List<Vector2> mu1 = new List<Vector2>(80000);
    private static readonly List<Vector2> mu2 = new List<Vector2>(80000);
    /// <summary>
    /// 120000 indices is 1.5 × 80000, the 6-indices-per-4-vertices ratio of quads, so 20000 quads
    /// fit without growing.
    /// </summary>
    private static readonly List<int> mt = new List<int>(120000);

    /// <summary>
    /// Shader ids cached once for the occlusion camera and player parameters.
    /// </summary>
    private static readonly int OccCamId = Shader.PropertyToID("_OccCam");
    private static readonly int OccPlayerId = Shader.PropertyToID("_OccPlayer");

    // ---------- crafting ----------
    private struct Recipe { public byte outB; public int outN; public byte a; public int an; public byte b; public int bn; public byte c; public int cn; }
    /// <summary>
    /// Tool recipes share one shape across tiers and only swap the main material: a pick or axe
    /// needs 3 of it plus 2 Stick (200), and a shovel 1 plus 2. Material 17 makes wood tools
    /// (210-216), 18 stone (211-217) and IronIngot 201 iron (212-218). Weapon outputs use
    /// WeaponItem, so index 6 becomes byte 236.
    /// </summary>
    private static readonly Recipe[] Recipes =
    {
        new Recipe { outB = 17, outN = 4, a = 9, an = 1 },
        new Recipe { outB = 17, outN = 4, a = 25, an = 1 },
        new Recipe { outB = 200, outN = 4, a = 17, an = 2 },
        new Recipe { outB = 210, outN = 1, a = 17, an = 3, b = 200, bn = 2 },
        new Recipe { outB = 213, outN = 1, a = 17, an = 3, b = 200, bn = 2 },
        new Recipe { outB = 216, outN = 1, a = 17, an = 1, b = 200, bn = 2 },
        new Recipe { outB = 211, outN = 1, a = 18, an = 3, b = 200, bn = 2 },
        new Recipe { outB = 214, outN = 1, a = 18, an = 3, b = 200, bn = 2 },
        new Recipe { outB = 217, outN = 1, a = 18, an = 1, b = 200, bn = 2 },
        new Recipe { outB = 201, outN = 1, a = 13, an = 1, b = 11, bn = 1 },
        new Recipe { outB = 212, outN = 1, a = 201, an = 3, b = 200, bn = 2 },
        new Recipe { outB = 215, outN = 1, a = 201, an = 3, b = 200, bn = 2 },
        new Recipe { outB = 218, outN = 1, a = 201, an = 1, b = 200, bn = 2 },
        new Recipe { outB = 28, outN = 4, a = 11, an = 1, b = 200, bn = 1 },
        new Recipe { outB = 44, outN = 4, a = 18, an = 4 },
        new Recipe { outB = 45, outN = 1, a = 4, an = 2, b = 11, bn = 1 },
        new Recipe { outB = 29, outN = 2, a = 20, an = 2, b = 11, bn = 1 },
        new Recipe { outB = 5, outN = 1, a = 4, an = 4 },
        new Recipe { outB = ArivItems.WeaponItem(6), outN = 1, a = 201, an = 2, b = 18, bn = 4 },
        new Recipe { outB = ArivItems.WeaponItem(0), outN = 1, a = 201, an = 3, b = 200, bn = 2, c = 11, cn = 2 },
        new Recipe { outB = ArivItems.WeaponItem(1), outN = 1, a = 201, an = 2, b = 18, bn = 6, c = 200, cn = 3 },
        new Recipe { outB = ArivItems.WeaponItem(7), outN = 1, a = 201, an = 3, b = 12, bn = 2, c = 200, cn = 2 },
        new Recipe { outB = ArivItems.WeaponItem(13), outN = 1, a = 201, an = 4, b = 17, bn = 4, c = 200, cn = 1 },
        new Recipe { outB = ArivItems.WeaponItem(9), outN = 1, a = 17, an = 6, b = 201, bn = 2, c = 200, cn = 4 },
        new Recipe { outB = ArivItems.WeaponItem(4), outN = 1, a = 201, an = 4, b = 17, bn = 2, c = 11, cn = 3 },
        new Recipe { outB = ArivItems.WeaponItem(15), outN = 1, a = 17, an = 6, b = 200, bn = 2, c = 201, cn = 1 },
        new Recipe { outB = ArivItems.WeaponItem(2), outN = 1, a = 17, an = 4, b = 15, bn = 2, c = 11, cn = 1 },
        new Recipe { outB = ArivItems.WeaponItem(14), outN = 1, a = 200, an = 3, b = 15, bn = 2, c = 42, cn = 1 },
        new Recipe { outB = ArivItems.WeaponItem(16), outN = 1, a = 201, an = 3, b = 14, bn = 2 },
        new Recipe { outB = ArivItems.WeaponItem(10), outN = 1, a = 201, an = 3, b = 15, bn = 3, c = 14, cn = 1 },
        new Recipe { outB = ArivItems.WeaponItem(17), outN = 1, a = 15, an = 2, b = 38, bn = 3, c = 42, cn = 1 },
        new Recipe { outB = ArivItems.WeaponItem(18), outN = 1, a = 15, an = 4, b = 35, bn = 2, c = 42, cn = 2 },
    };

    private enum Vm { Blade, Heavy, Staff, Mace, Dual, Fist, Guns, Bow, Caster, Generic }

    private enum St { Menu, Loading, Play, Dead, Online, Joining }
    // Mundo salvo: nome, arquivo, seed e versão de geração
    private struct WorldInfo { public string name, path; public int seed, version; public DateTime when; }
    // gGen guarda a versão de geração do mundo carregado (1 = legado).
    private string gWorld = "", newSeed = "";
    private int genVersion = 1, gGen = 1;
    private string roomPass = "";              // senha informada ao CRIAR a sala
    private int roomMax = 8;                   // limite de jogadores da sala sendo criada
    private string joinPass = "";              // senha digitada no browser de salas pra entrar numa sala trancada
    /// <summary>
    /// A dedicated System.Random, separate from UnityEngine.Random's global state.
    /// </summary>
    private readonly System.Random rng = new System.Random();
    private readonly List<Fighter> netMobTmp = new List<Fighter>();
    /// <summary>
    /// Holds one entry in the room browser list, including whether a password is required and its
    /// occupancy against the cap.
    /// </summary>
    private class RoomInfo
    {
        public string id, name, world, host;
        public bool locked;
        public int players, max;
    }
    private readonly List<RoomInfo> rooms = new List<RoomInfo>();
    /// <summary>
    /// -999 lies far below any Time.time value.
    /// </summary>
    private float roomsT = -999f;
    private string roomsErr = "";
    private string roomNameField = "", roomPassField = "", joinCodeField = "";
    private int roomMaxField = 8;
    private string passField = "";   // senha opcional da sala
    private string netStatus = "";

    private string hostName = "", roomTitle = "";
    private string worldName = "", newName = "Meu Mundo";

    // modo online
    private enum NetRole { Off, Host, Client }
    private string sentApp = "";
    /// <summary>
    /// Holds the per-peer record of one other player in an online session.
    /// </summary>
    private class NetMate
    {
        public string name = "?";
        public ulong id;
        public CharacterLook look;
        public int weapon = 0, level = 1;
        public byte[] state;             // estado cosmético compartilhado do outro
        public bool stateNew;
        public float stateTime;           // Time.time de quando essa aparência chegou
        public Vector3 pos;
        public Fighter f;            // corpo do outro jogador
        public Transform heldModel;  // arma na mão do corpo dele
        public bool ready;
        public byte[] worldData;     // mundo inteiro enviado pra ele quando entrou (só o host guarda)
        public int sendPart, parts;  // cursor do envio do snapshot
        public bool appDirty = true, alive = true;
        /// <summary>
        /// -999 is the same "nothing drawn yet" sentinel as heldShown and vmShown.
        /// </summary>
        public int held = -999;      // fingerprint da arma que ele está segurando
        /// <summary>
        /// Starting budgets per peer: 240 for edits and 60 for hits.
        /// </summary>
        public float editTokens = 240, hitTokens = 60, joinedAt;
    }
    /// <summary>
    /// Keyed by the same ulong stored in NetMate.id.
    /// </summary>
    private readonly Dictionary<ulong, NetMate> mates = new Dictionary<ulong, NetMate>();
    /// <summary>
    /// Each entry pairs a client id with a float time.
    /// </summary>
    private readonly List<KeyValuePair<ulong, float>> netKicks = new List<KeyValuePair<ulong, float>>();
    // Mobs puppet no cliente, com o último momento em que cada um foi visto
    private readonly Dictionary<uint, Fighter> mobPuppets = new Dictionary<uint, Fighter>();
    /// <summary>
    /// Keyed by the same uint ids as mobPuppets.
    /// </summary>
    private readonly Dictionary<uint, float> mobSeen = new Dictionary<uint, float>();
    // Registro de bloco editado
    private struct NetEdit { public ulong who; public int x, z; public byte y, v; }
    private readonly List<NetEdit> outEdits = new List<NetEdit>();    // coalescência no cliente (único remetente)
    private readonly List<NetEdit> pendingEdits = new List<NetEdit>(); // revisão do host: host não espera a rede

    /// <summary>
    /// Sixteen message names, all sharing the "ariv." prefix.
    /// </summary>
    private static readonly string[] NetMsgs = { "ariv.hello", "ariv.welcome", "ariv.part", "ariv.deny", "ariv.roster", "ariv.app", "ariv.state", "ariv.states", "ariv.edit", "ariv.fx", "ariv.mobs", "ariv.mobgone", "ariv.mobhit", "ariv.mobatk", "ariv.time", "ariv.bye" };
    /// <summary>
    /// One stream reused for outgoing effect data instead of allocating per message.
    /// </summary>
    private readonly MemoryStream fxOut = new MemoryStream();

    // ---------- água ----------
    private class Ripple { public Vector3 p; public float t0, amp, maxR; }
    /// <summary>
    /// NaN compares unequal to every value, itself included, so the first centre check always
    /// reports a change.
    /// </summary>
    private float waveCX = float.NaN, waveCZ = float.NaN;
    private readonly List<Ripple> ripples = new List<Ripple>();
    /// <summary>
    /// Per-fighter water state is split between a membership set and two dictionaries keyed by
    /// Fighter.
    /// </summary>
    private readonly HashSet<Fighter> wetIn = new HashSet<Fighter>();
    private readonly Dictionary<Fighter, float> wetNext = new Dictionary<Fighter, float>();
    private readonly Dictionary<Fighter, Vector3> wetLast = new Dictionary<Fighter, Vector3>();

    private float air = 1f;
    private readonly Dictionary<long, sbyte> seaCache = new Dictionary<long, sbyte>();

}
}
