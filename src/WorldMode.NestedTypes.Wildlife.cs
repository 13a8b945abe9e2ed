/*
 * Holds the per-feature state that WorldMode keeps for quests, guides, sea bosses, trains,
 * territory sites, waterfalls, wakes, vendors and similar systems, plus a few types with behavior
 * of their own. OpBrain and StageBrain implement IFighterBrain, so a Fighter calls Tick and
 * receives a FighterCommand of move, aim, basic attack and jump. TombAngel is a MonoBehaviour that
 * animates an angel and its two wings every frame and now and then emits a mote.
 * TrainStation.SummitPos derives a ground point from WorldGen's train line. WildlifeModels.Deer
 * builds a voxel deer on a Critter, sculpts it, then stores its animated pivots back on that
 * Critter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

namespace SelvaNex {
  public partial class WorldMode : MonoBehaviour {
    private class FloatTreasure {
      public Transform t;
      public Vector3 pos;
      public float until;
      public Interactable it;
      public bool rich;
    }

    /// <summary>
    /// Has two modes. With fight set, it chases and attacks the nearest enemy within fightRange,
    /// and goes back toward home when there is none. Without it, it walks to goal if one is set.
    /// When it is not moving, both modes can turn it to face.
    /// </summary>
    private class OpBrain : IFighterBrain {
      public Vector3? goal;
      public bool fight;
      public Vector3 home;
      public Vector3 face;
      /// <summary>
      /// Used unclamped when chasing an enemy but clamped to 0..1 when walking to goal. With speed
      /// 1.5 the chase move has length 1.5 and the goal walk has length 1.
      /// </summary>
      public float speed = 1f;
      /// <summary>
      /// Distance to goal, in the flat plane, at or under which goal walking stops.
      /// </summary>
      public float stop = 0.7f;
      public float fightRange = 30f;
      /// <summary>
      /// lastP and stuckT persist between ticks so Stuck can measure movement from one tick to the
      /// next.
      /// </summary>
      private Vector3 lastP;
      private float stuckT;

      /// <summary>
      /// Think runs first so that Stuck sees whether this tick's command asks to move. A move
      /// counts as wanted when its squared length exceeds 0.01, which means a length above 0.1.
      /// </summary>
      public FighterCommand Tick(Fighter self) {
        FighterCommand cmd = Think(self);
        cmd.jump = Stuck(self.transform.position, cmd.move.sqrMagnitude > 0.01f);
        return cmd;
      }

      private FighterCommand Think(Fighter self) {
        FighterCommand cmd = default(FighterCommand);
        Vector3 pos = self.transform.position;
        if (fight) {
          Fighter enemy = Combat.NearestEnemy(self, fightRange);
          if (enemy != null) {
            Vector3 toEnemy = Combat.Flat(enemy.transform.position - pos);
            // Preferred range is the weapon's PreferredRange clamped to 1.6..9, so 12 becomes 9
            // and 0.5 becomes 1.6. With no weapon it is 2.
            float range = self.weapon != null ? Mathf.Clamp(self.weapon.PreferredRange, 1.6f, 9f) : 2f;
            // Outside range the fighter only closes in. Inside range it stops, aims at the enemy
            // and requests a basic attack.
            if (toEnemy.magnitude > range) {
              cmd.move = toEnemy.normalized * speed;
            } else {
              cmd.aim = toEnemy.normalized;
              cmd.basic = true;
            }
            // While approaching, aim is still zero, so this faces the fighter toward the enemy.
            // Aim stays zero when the enemy is within 0.1 units, where the direction is not
            // meaningful.
            if (cmd.aim == Vector3.zero && toEnemy.sqrMagnitude > 0.01f) cmd.aim = toEnemy.normalized;
            return cmd;
          }
          // No enemy within fightRange: head home while more than 2 flat units away, otherwise
          // turn to face.
          Vector3 toHome = Combat.Flat(home - pos);
          if (toHome.magnitude > 2f) {
            cmd.move = toHome.normalized * RollTime;
          } else if (face.sqrMagnitude > 0.01f) {
            cmd.aim = face;
          }
          return cmd;
        }
        if (goal.HasValue) {
          Vector3 toGoal = Combat.Flat(goal.Value - pos);
          // Moves only while farther than stop. The command has no vertical part because
          // Combat.Flat is applied first.
          if (toGoal.magnitude > stop) cmd.move = toGoal.normalized * Mathf.Clamp01(speed);
        }
        // Face is applied only when no move was produced, so a walking fighter is not given a
        // separate aim.
        if (cmd.move == Vector3.zero && face.sqrMagnitude > 0.01f) cmd.aim = face;
        return cmd;
      }

      /// <summary>
      /// Accumulates time during which a move is wanted but the fighter covers no more than 1.2 ×
      /// deltaTime of flat distance in a tick, about 1.2 units per second. At 60 fps that is
      /// roughly 0.02 units per frame. Once the total exceeds AltarStepRise, it returns true on
      /// every tick until real movement resumes or the move is no longer wanted.
      /// </summary>
      private bool Stuck(Vector3 p, bool wants) {
        float moved = Combat.Flat(p - lastP).magnitude;
        // Updated before the early return, so each comparison is always against the previous
        // tick's position.
        lastP = p;
        if (!wants || moved > Time.deltaTime * 1.2f) {
          stuckT = 0f;
          return false;
        }
        stuckT += Time.deltaTime;
        return stuckT > AltarStepRise;
      }
    }

    private struct PadHubItem {
      public string name;
      public string icon;
      public AVKey key;
      public PadHubItem(string n, string i, AVKey k) {
        name = n;
        icon = i;
        key = k;
      }
    }

    private class PartyPos {
      public Vector3 pos;
      public float yaw;
      public float time;
      public int realm;
      public bool sky;
      public bool dungeon;
    }

    /// <summary>
    /// Marked Serializable so Unity serialization can treat the item list as a field of an object.
    /// </summary>
    [Serializable]
    private class ItemList {
      public List<Item> items = new List<Item>();
    }

    private class QDoneCard {
      public string kind;
      public string title;
      public string what;
      public string from;
      public Color col;
      public readonly List<(string, Color)> chips = new List<(string, Color)>();
      public float t0 = -1f;
    }

    private class GuideTarget {
      public string key;
      public string title;
      public string step;
      public Color col;
      public Vector3 pos;
      public bool ok;
      public bool main;
      public bool craft;
      public bool sky;
      public bool chron;
      public int count;
      public string[] lines;
      public float area;
      public Vector3 areaC;
      public string goal = "";
      public int prog = -1;
      public float at = -9f;
      public int sqIndex = -1;
    }

    private class RaidRoom {
      public Vector2Int c;
      public int hw;
      public int hh;
      public int shape;
      public int wing;
      public int index;
      public bool boss;
      public bool miniboss;
      public bool branch;
      public bool entrance;
      public bool active;
      public Vector3 center;
    }

    private class Tomb {
      public GameObject go;
      public Vector3 pos;
      public Interactable it;
      public string name;
    }

    /// <summary>
    /// angel, wingL and wingR must be assigned before Start runs. Start records the angel's rest
    /// position and a random phase of 0–5 seconds, so separate angels do not move in step.
    /// </summary>
    public class TombAngel : MonoBehaviour {
      public Transform angel;
      public Transform wingL;
      public Transform wingR;
      private Vector3 basePos;
      private float t;

      private void Start() {
        basePos = angel.localPosition;
        t = UnityEngine.Random.value * 5f;
      }

      private void Update() {
        t += Time.deltaTime;
        // Bobs around the rest position: ±0.15 on x at 0.6 rad/s and ±0.18 on y at 1.4 rad/s.
        angel.localPosition = basePos + new Vector3(Mathf.Sin(t * 0.6f) * 0.15f, Mathf.Sin(t * 1.4f) * 0.18f, 0f);
        // Yaw swings around -30 degrees, with an amplitude of GalHoldZ1, at 0.5 rad/s.
        angel.localRotation = Quaternion.Euler(0f, Mathf.Sin(t * 0.5f) * WorldMode.GalHoldZ1 - 30f, 0f);
        // Flap is ±22 degrees at 3 rad/s. The left wing gets -25 + flap and the right gets 25 -
        // flap, so the two mirror each other.
        float flap = Mathf.Sin(t * 3f) * 22f;
        wingL.localRotation = Quaternion.Euler(0f, -25f + flap, 0f);
        wingR.localRotation = Quaternion.Euler(0f, 25f - flap, 0f);
        // A chance of deltaTime × 4 per frame gives about four motes per second at any frame rate,
        // as long as that product stays below 1.
        if (UnityEngine.Random.value < Time.deltaTime * 4f) {
          using (NetSync.Scope scope = NetSync.Local()) {
            Fx.Mote(angel.position + UnityEngine.Random.insideUnitSphere * 0.5f, Vector3.down * WorldMode.NarrOut, Color.white, new Color(1f, 0.95f, WorldMode.RollTime), 0.06f, 1.2f, 0f);
          }
        }
      }
    }

    private class SeaTentacle {
      public Transform yaw;
      public Transform[] segs;
      public float phase;
      public float restYaw;
      public float slamYaw;
      public float slamT = -1f;
      public float windup = 1.3f;
    }

    private class SeaBoss {
      public MonsterDef def;
      public Vector3 home;
      public Fighter f;
      public Transform vis;
      public Transform captain;
      public Transform claw;
      public bool kraken;
      public bool awake;
      public float respawnAt;
      public float atkCd;
      public float specialCd;
      public float callCd;
      public float visY;
      public float yaw;
      public float orbitAng;
      public float flipCd;
      public float hitShake;
      public float lastHp;
      public float fogT;
      public float clawUp;
      public int divesDone;
      public readonly List<Transform> beard = new List<Transform>();
      public readonly List<SeaTentacle> tents = new List<SeaTentacle>();
      public float dive = -1f;
      public float orbitDir = 1f;
    }

    private class SeaEvt {
      public float at;
      public Action a;
      public SeaBoss sb;
    }

    private class SurfaceCritter {
      public Transform t;
      public Vector3 center;
      public Vector3 dir;
      public float phase;
      public float speed;
      public float radius;
      public float timer;
      public float seed;
      public int kind;
      public bool airborne;
    }

    private class Folk {
      public string key;
      public string name;
      public string role;
      public string text;
      public float ang;
      public float r;
      public Action talk;
      public bool ok;
      public Vector2 spot;
      public Vector2 face;
      public Npc npc;
    }

    private class SqDef {
      public string id;
      public string key;
      public string title;
      public string intro;
      public string done;
      public bool craft;
      public bool wood;
      public bool boss;
      public string loot;
      public bool gather;
      public bool purify;
      public string monster;
      public Zone zone;
      public int lv;
      public int count;
      public int mat;
      public int matN;
      public int bonusMat;
      public int bonusN;
      public int craftXp;
      public string what;
      public int xp;
      public int gold;
      public int potions;
      public string rewardText;
      public SideGiver giver;
      public float lootP = 0.5f;
      public int portPick = -1;
      /// <summary>
      /// -2 means not yet resolved, -1 means resolved with no match, and any other value is a
      /// cached MonsterDef id.
      /// </summary>
      private int defId = -2;

      /// <summary>
      /// Forces the next DefId read to search again. It must be called after monster or boss
      /// changes, or the old cached id stays in use.
      /// </summary>
      public void ResetDef() {
        defId = -2;
      }

      /// <summary>
      /// Resolves lazily by a linear scan of MonsterDefs.All for a def whose name equals monster,
      /// and the first match wins. When nothing matches and boss is set, it falls back to
      /// MonsterDefs.BossId. The result is cached.
      /// </summary>
      public int DefId {
        get {
          if (defId != -2) return defId;
          // Set to -1 before the scan so that a failed lookup is cached as -1 and the scan does
          // not repeat on every read.
          defId = -1;
          foreach (MonsterDef def in MonsterDefs.All) {
            if (def.name == monster) {
              defId = def.id;
              break;
            }
          }
          if (defId < 0 && boss) defId = MonsterDefs.BossId;
          return defId;
        }
      }
    }

    private class SideGiver {
      public string name;
      public string role;
      public string greet;
      public string thanks;
      public bool craft;
      public bool atShrine;
      public Zone shrineZone;
      public Vector2 shrineRef;
      public SqDef[] quests;
      public int lookSeed;
      public string settleKey;
      public float settleAng;
      public float settleR;
      public bool ok;
      public Vector2 spot;
      public Vector2 face;
      public Npc npc;
      public string place = "";
      public string tipSub = "";
      public int station = -1;
      public int fallbackStation = -1;
    }

    private class FloatSign {
      public Vector3 pos;
      public string title;
      public string sub;
      public string icon;
      public Color col;
      public bool sky;
    }

    public class TavernInfo {
      public string name;
      public Rect area;
      public GameObject roof;
      public Vector3 firePos;
      public bool normalCam;
      public GameObject upper;
      public float upperY;
      public bool tavern = true;
    }

    private class Comet {
      public Transform root;
      public SpriteRenderer head;
      public SpriteRenderer[] tail;
      public Vector3[] hist;
      public Vector3 a;
      public Vector3 b;
      public float t;
      public float dur;
      public Color c;
    }

    private class RemoteStatus {
      public float hp;
      public float maxHp;
      public float time;
      public int power;
    }

    private class StageBrain : IFighterBrain {
      public FighterCommand Tick(Fighter self) {
        return default(FighterCommand);
      }
    }

    private class ShopOrder {
      public string id;
      public string item;
      public string name;
      public string pix;
      public int cents;
      public bool test;
      public Texture2D qr;
      public bool waiting;
      public float since;
    }

    private class RemoteTalk {
      public bool open;
      public int count;
      public float seen;
      public string topic = "";
    }

    private class FoodSpot {
      public string name;
      public BuffKind buff;
      public float heal;
      public float readyAt;
      public GameObject visual;
      public bool upper;
    }

    private class TerrBannerVis {
      public GameObject go;
      public Fighter target;
      public int terr;
      public string guild;
      public Vector3 pos;
      public float pendingDmg;
      public int sig;
    }

    private class TerrCoreVis {
      public GameObject go;
      public int sig;
      public Interactable it;
      public readonly List<Mesh> meshes = new List<Mesh>();
    }

    private class TerrNpcActor {
      public Npc npc;
      public Interactable inter;
      public int type;
      public int idx;
      public Vector3 home;
      public Vector3 target;
      public float wait;
      public float workT;
      public bool moving;
      public bool working;
      public int leg;
      public float speed = 1.5f;
    }

    private class TerrNpcSite {
      public int terr;
      public int sig;
      public GameObject root;
      public Vector3 core;
      public Vector3 board;
      public Vector3 store;
      public Vector3 stall;
      public Transform crateRoot;
      public Vector3 arch;
      public Npc architect;
      public Interactable archIt;
      public readonly List<TerrNpcActor> actors = new List<TerrNpcActor>();
      public readonly List<Interactable> its = new List<Interactable>();
      public readonly List<Vector3> nodes = new List<Vector3>();
      public int crateShown = -1;
    }

    private class TrainStation {
      public string name;
      public float s;
      public Vector3 platform;
      public Interactable inter;
      /// <summary>Meio do trecho alpino da linha, no chão.</summary>
      public static Vector3 SummitPos {
        get {
          // Finds the first and last path indices whose AlpsW weight exceeds 0.3 and takes the
          // index halfway between them. Alpine points from 40 to 60 give index 50. The midpoint is
          // by index, not by distance, and any non-alpine points between the two ends still count.
          WorldGen.TrainLine(out var path, out _, out _, out _, out _);
          int a = -1, b = -1;
          for (int i = 0; path != null && i < path.Length; i++) if (WorldGen.AlpsW(path[i].x, path[i].y) > 0.3f) { if (a < 0) a = i; b = i; }
          // Also reached when the path is null, because the loop never runs and a stays -1.
          if (a < 0) return WorldGen.AlpsCityPos;
          Vector2 p = path[(a + b) / 2];
          var g = WorldMode.I != null ? WorldMode.I.gen : null;
          // The path's y component is world z. Height is the generator's surface height plus 1
          // when WorldMode.I and its gen exist, and AlpsCityPos.y otherwise.
          return new Vector3(p.x, g != null ? g.SurfaceHeight(p.x, p.y) + 1f : WorldGen.AlpsCityPos.y, p.y);
        }
      }
    }

    private class TrainLeg {
      public double t0;
      public double dur;
      public float s0;
      public float s1;
      public int station = -1;
    }

    private class TrainSet {
      public Transform root;
      public float s;
      public float stopLeft;
      public bool warnedDoors;
      public Mesh rib;
      public Transform ribT;
      public int ribHead;
      public int ribCount;
      public int ribSegId;
      public int ribSerial;
      public Vector3 ribLast;
      public bool ribHasLast;
      public bool ribWasSky;
      public Light headA;
      public Light headB;
      public Light inner;
      public float arriveEta;
      /// <summary>
      /// cars, carPiece, doors and night each have five slots, one per index.
      /// </summary>
      public Transform[] cars = new Transform[5];
      public int[] carPiece = new int[5];
      public GameObject[] doors = new GameObject[5];
      public int stopped = -1;
      public int nextStation = -1;
      /// <summary>
      /// ribP, ribTime, ribPh and ribSeg are parallel arrays of 112 entries, so a single index
      /// addresses all four.
      /// </summary>
      public readonly Vector3[] ribP = new Vector3[112];
      public readonly float[] ribTime = new float[112];
      public readonly float[] ribPh = new float[112];
      public readonly int[] ribSeg = new int[112];
      public int ribTrail = -1;
      public int ribPiece = -1;
      public float lastS = float.NaN;
      public float moveDir = 1f;
      public GameObject[] night = new GameObject[5];
      public int arriveStation = -1;
    }

    private class TrainPortal {
      public Light light;
      public Vector3 pos;
    }

    private class Traveler {
      public Npc npc;
      public Interactable inter;
      public int idx;
      public int dir;
      public int kind;
      public float speed;
      public float side;
      public float pause;
      public float y;
      public bool moving;
      public Vector3 target;
      public string dest;
      public WeaponVendor shop;
    }

    private class CrestAnim {
      public float swap;
      public float ang = 90f;
      public int lastCur = -1;
    }

    private class UnlockCard {
      public string title;
      public string sub;
      public Color col;
      public (string key, string how)[] steps;
      public float t0 = -1f;
    }

    private class Ripple {
      public Vector3 p;
      public float t0;
      public float amp;
      public float maxR;
    }

    private class WakePt {
      public Vector3 p;
      public Vector3 right;
      public float t;
      public float k;
    }

    private class WakeTrail {
      public Transform src;
      public float halfW;
      public float halfLen;
      public float foamAcc;
      public Mesh mesh;
      public GameObject go;
      public Vector3 last;
      public float sampleT;
      public float rippleT;
      public float speed;
      public readonly List<WakePt> pts = new List<WakePt>();
      public readonly List<Vector3> v = new List<Vector3>();
      public readonly List<Color32> c = new List<Color32>();
      public readonly List<int> tri = new List<int>();
    }

    private class WindStreak {
      public Transform t;
      public Material m;
      public Vector3 p;
      public Vector3 v;
      public float age;
      public float life;
      public float len;
      public float a;
    }

    private class Waterfall {
      public WorldGen.FallSite site;
      public GameObject go;
      public Transform foam;
      public Renderer front;
      public Renderer back;
      public Renderer foamR;
      public ParticleSystem mist;
      public ParticleSystem spray;
      public ParticleSystem foamPs;
      public ParticleSystem splash;
      public ParticleSystem rainbow;
      public ParticleSystem[] fx;
      public float[] fxRate;
      public float[] fxRange;
      public Vector3 bottom;
      public Vector3 impact;
      public float glow;
      public float seed;
      public bool elf;
      public Vector3 basePos;
      public Vector3[] path;
      public AudioSource snd;
      public Renderer halo;
      public Vector3 haloAt;
      public List<ParticleSystem> fxB;
      public List<float> rateB;
      public List<float> rangeB;
      public float fade = -1f;
      public float farPush = -1f;
      public float vol = 0.85f;
      public readonly List<Renderer> streams = new List<Renderer>();
    }

    private class WeaponVendor {
      public string name;
      public string place;
      public string greet;
      public Color color;
      public int[] levels;
      public int[] types;
      public int seed;
      public bool traveler;
      public Transform anchor;
      public float markup = 1f;
    }

    internal static partial class WildlifeModels {
      /// <summary>
      /// Neck pitch angles in degrees. Deer applies NeckRest as the neck's X rotation once building
      /// is done.
      /// </summary>
      private const float NeckRest = 25f;
      private const float NeckGraze = 150f;

      /// <summary>
      /// Converts a hex string to a Color through VoxelFactory.Hex.
      /// </summary>
      private static Color C(string h) {
        return VoxelFactory.Hex(h);
      }

      /// <summary>
      /// B and G both add a cube centered at (x, y, z) with size (sx, sy, sz) under p. They differ
      /// only in the three boolean flags passed to VoxelFactory.Cube. The deer's eyes use G and
      /// everything else uses B.
      /// </summary>
      private static void B(Transform p, float x, float y, float z, float sx, float sy, float sz, Color c) {
        VoxelFactory.Cube(p, new Vector3(x, y, z), new Vector3(sx, sy, sz), c, false, false, true, "v");
      }

      private static void G(Transform p, float x, float y, float z, float sx, float sy, float sz, Color c) {
        VoxelFactory.Cube(p, new Vector3(x, y, z), new Vector3(sx, sy, sz), c, true, false, false, "v");
      }

      /// <summary>
      /// Per-voxel color callback passed to Sculptify. Colors with saturation below 0.12 and value
      /// above 0.8 go straight to Sculpt.Grain. Every other color is scaled by 0.8 + streak × 0.26
      /// + (noise − 0.5) × 0.1, which is about 0.75 to 1.11. For example, streak 0.5 and noise 0.5
      /// give 0.93.
      /// </summary>
      private static Color? DeerPaint(string path, Color c, Vector3 p) {
        float hue, sat, val;
        Color.RGBToHSV(c, out hue, out sat, out val);
        if (sat < 0.12f && val > 0.8f) return Sculpt.Grain(c, p);
        // Sampling is stretched: x is scaled by 26 while z is scaled by 7, with y × 22 added, so
        // the noise runs in streaks across the fur.
        float streak = Mathf.PerlinNoise(p.x * 26f + 3f, p.z * 7f + p.y * 22f);
        float noise = Sculpt.N(p, 6f);
        Color shaded = c * (0.8f + streak * 0.26f + (noise - 0.5f) * 0.1f);
        // Multiplying a Color also scales its alpha, so alpha is reset to opaque here.
        shaded.a = 1f;
        // Where Sculpt.H at scale 0.04 falls below 0.04, the shaded color is darkened by 0.12.
        return Sculpt.H(p, 0.04f) < 0.04f ? Sculpt.Dk(shaded, 0.12f) : shaded;
      }

      /// <summary>
      /// Picks a variant, adds cubes under cr.body, sculpts the result, then poses the neck and
      /// head and stores the pivots on the Critter. A fawn is never a buck and is always spotted.
      /// An adult is a buck with chance NarrIn, and a non-buck adult is spotted with chance 0.35,
      /// so bucks are never spotted.
      /// </summary>
      public static void Deer(WorldMode.Critter cr, bool fawn) {
        int furIdx = UnityEngine.Random.Range(0, DeerFur.Length);
        bool buck = !fawn && UnityEngine.Random.value < NarrIn;
        bool spotted = fawn || !buck && UnityEngine.Random.value < 0.35f;
        Color fur = C(DeerFur[furIdx]);
        Color dark = Color.Lerp(fur, Color.black, 0.32f);
        Color belly = C("");
        Color white = C("f2ece0");
        Color muzzle = Color.Lerp(fur, belly, 0.4f);
        Color hoof = C("2a2018");
        Transform body = cr.body;
        // Head end is +z, since the neck pivot sits at z 0.52 and the tail at z -0.62. The torso
        // is a central box with front and rear boxes, followed by a dark back stripe, belly, chest
        // and rump patches.
        B(body, 0f, 1.08f, 0f, 0.56f, 0.54f, 1.16f, fur);
        B(body, 0f, 1.12f, 0.4f, 0.6f, 0.52f, 0.42f, fur);
        B(body, 0f, 1.14f, -0.4f, 0.6f, 0.52f, 0.42f, fur);
        B(body, 0f, 1.36f, 0f, 0.42f, 0.08f, 1.08f, dark);
        B(body, 0f, 0.83f, 0.02f, 0.42f, 0.1f, 0.9f, belly);
        B(body, 0f, 1f, 0.6f, 0.4f, 0.38f, 0.1f, Color.Lerp(fur, belly, NarrIn));
        B(body, 0f, 1.12f, -0.62f, 0.38f, HouseFloorY, 0.06f, white);
        if (spotted) {
          // Read in steps of three: the first entry is the spot's z and the second is its y. Each
          // spot is placed on both flanks at x ±0.29.
          float[] spots = new float[] { AltarStepRise, 1.24f, 0.28f, -0.05f, 1.28f, 0.12f, 0.15f, 1.18f, TrSitBack, -0.2f, 1.26f, -0.25f, 0.05f, 1.32f, 0.38f, -0.32f, 1.2f, 0f };
          for (int s = 0; s < spots.Length; s += 3) {
            foreach (float side in new float[] { -1f, 1f }) {
              // The side × 0.02 offset shifts the left and right spots slightly in z, so the two
              // flanks do not match exactly.
              B(body, side * 0.29f, spots[s + 1], spots[s] + side * 0.02f, 0.04f, 0.07f, 0.08f, white);
            }
          }
        }
        Transform[] legs = new Transform[4];
        // Indices 0 and 1 are the front hips at z 0.44, and 2 and 3 are the hind hips at z -0.42.
        // Each pair runs x -0.19 then x +0.19, so w >= 2 picks out the hind legs.
        Vector3[] hips = new Vector3[] { new Vector3(-0.19f, TrSitHeight, 0.44f), new Vector3(0.19f, TrSitHeight, 0.44f), new Vector3(-0.19f, 0.88f, -0.42f), new Vector3(0.19f, 0.88f, -0.42f) };
        for (int w = 0; w < 4; w++) {
          // Each leg is its own pivot at the hip, and the four are stored in cr.parts in hip
          // order. Rotating a pivot swings its upper block, shin and hoof together.
          Transform leg = VoxelFactory.Pivot(body, hips[w], "Leg" + w.ToString());
          bool hind = w >= 2;
          if (hind) {
            B(leg, 0f, -0.12f, -0.02f, 0.18f, 0.42f, 0.28f, fur);
          } else {
            B(leg, 0f, -0.18f, 0f, 0.14f, GlBallR, 0.16f, fur);
          }
          // Hind shins and hooves sit slightly lower and farther back than the front ones,
          // matching the larger hind thigh block.
          B(leg, 0f, hind ? -0.55f : -0.53f, hind ? -0.05f : 0.01f, 0.09f, 0.44f, 0.1f, Color.Lerp(fur, belly, 0.15f));
          B(leg, 0f, hind ? -0.83f : -0.81f, hind ? -0.04f : 0.02f, 0.11f, 0.08f, 0.13f, hoof);
          legs[w] = leg;
        }
        cr.parts = legs;
        // Pivots chain body, then neck, then head, then ears, so a neck rotation carries the head
        // and ears with it.
        Transform neck = VoxelFactory.Pivot(body, new Vector3(0f, 1.28f, 0.52f), "Neck");
        B(neck, 0f, NarrOut, 0.04f, 0.24f, 0.66f, 0.26f, fur);
        B(neck, 0f, 0.24f, 0.16f, 0.17f, 0.5f, 0.06f, belly);
        B(neck, 0f, GlBallR, -0.08f, 0.14f, 0.5f, 0.04f, dark);
        Transform head = VoxelFactory.Pivot(neck, new Vector3(0f, 0.62f, 0.05f), "Head");
        B(head, 0f, 0.04f, 0.1f, 0.28f, 0.28f, HouseFloorY, fur);
        B(head, 0f, 0.17f, 0.08f, 0.22f, 0.04f, 0.24f, dark);
        B(head, 0f, -0.03f, 0.33f, 0.19f, 0.18f, 0.2f, muzzle);
        B(head, 0f, -0.11f, NarrOut, 0.14f, 0.04f, 0.14f, white);
        B(head, 0f, 0.01f, 0.44f, 0.11f, 0.08f, 0.03f, C("1a1414"));
        foreach (float side in new float[] { -1f, 1f }) {
          G(head, side * 0.142f, 0.07f, 0.17f, 0.02f, 0.07f, 0.07f, C("140e0c"));
          G(head, side * 0.146f, 0.09f, 0.19f, 0.015f, 0.02f, 0.02f, Color.white);
          G(head, side * 0.14f, 0.12f, 0.17f, 0.02f, 0.015f, 0.08f, C(""));
        }
        Transform earL = VoxelFactory.Pivot(head, new Vector3(-0.12f, 0.15f, 0f), "EarL");
        Transform earR = VoxelFactory.Pivot(head, new Vector3(0.12f, 0.15f, 0f), "EarR");
        // Each ear pivot is rolled 22 degrees about z, with the sign taken from its side, so the
        // two ears tilt in mirrored directions.
        foreach ((Transform ear, float side) in new (Transform, float)[] { (earL, -1f), (earR, 1f) }) {
          B(ear, side * 0.1f, 0.05f, -0.01f, 0.2f, 0.1f, 0.05f, fur);
          B(ear, side * 0.1f, 0.05f, 0.022f, 0.14f, 0.06f, 0.03f, C(""));
          ear.localRotation = Quaternion.Euler(0f, 0f, side * 22f);
        }
        // Bucks only: each side gets three beam blocks climbing upward and outward, plus three
        // tine blocks.
        if (buck) {
          Color antler = C("");
          Color tip = C("f4ecd8");
          foreach (float side in new float[] { -1f, 1f }) {
            B(head, side * 0.09f, NarrOut, 0.02f, 0.07f, 0.28f, 0.07f, antler);
            B(head, side * 0.16f, 0.46f, -0.02f, 0.18f, 0.07f, 0.07f, antler);
            B(head, side * 0.24f, 0.6f, -0.03f, 0.07f, 0.26f, 0.07f, antler);
            B(head, side * 0.12f, 0.42f, 0.1f, 0.06f, 0.06f, 0.16f, tip);
            B(head, side * 0.22f, 0.72f, 0.05f, 0.06f, 0.06f, 0.14f, tip);
            B(head, side * NarrOut, 0.66f, TrSitBack, 0.06f, 0.06f, 0.12f, tip);
          }
        }
        Transform tail = VoxelFactory.Pivot(body, new Vector3(0f, 1.3f, -0.62f), "Tail");
        B(tail, 0f, -0.09f, -0.03f, 0.14f, 0.2f, 0.07f, fur);
        B(tail, 0f, TrSitBack, -0.07f, 0.11f, 0.16f, 0.02f, white);
        // Runs after every block is added. The name combines the fur index with a variant letter,
        // m for buck, s for spotted and f for plain, so each fur and variant pair gets its own
        // name. The neck and head rotations are set only afterward, so sculpting works on the
        // unrotated pose.
        Sculpt.Sculptify(body, "CERVO_" + furIdx.ToString() + (buck ? "m" : spotted ? "s" : "f"), 0.035f, true, false, DeerPaint);
        neck.localRotation = Quaternion.Euler(NeckRest, 0f, 0f);
        head.localRotation = Quaternion.Euler(GalCabinZ, 0f, 0f);
        // These pivots are stored on the Critter so that other code can animate them later.
        cr.neck = neck;
        cr.head = head;
        cr.earL = earL;
        cr.earR = earR;
        cr.tail = tail;
        // A random 0.5–3 second graze timer staggers deer spawned together.
        cr.grazeT = UnityEngine.Random.Range(0.5f, 3f);
        // A fawn is scaled to 0.62 of full size and has its speed multiplied by NormDmg.
        if (fawn) {
          cr.t.localScale = Vector3.one * 0.62f;
          cr.speed *= NormDmg;
        }
      }
    }
  }
}
