/*
 * Declares the nested data types that DuelMode uses for fighters, kill-feed lines, navigation
 * nodes, per-frame input, spawns, hit results, network snapshots and match state, plus the public
 * seat, options and result classes and a static entry point. DuelMinigame.Start proceeds only when
 * DuelMode.Available is true. It then obtains an instance through DuelMode.Ensure() and passes the
 * options, seats and completion callback to StartMinigame, returning its result. Running and Abort
 * both read DuelMode.Active, and Abort also goes through the DuelMode.I instance, so stopping a
 * match depends on that static state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Holds the whole per-fighter state: identity and appearance, scene objects, movement with
        /// dash and wall timers, attack and gun state, health, score counters and network snapshot
        /// data. The fields are public and mutable, but the class is private to DuelMode, so only
        /// code inside DuelMode can read or change it.
        /// </summary>
        class Duelist
        {
            public int seat;
            /// <summary>
            /// Starts at -1, which is outside the range of a team index, until a team is assigned.
            /// </summary>
            public int team = -1;
            public string name = "?";
            public int melee;
            public bool bot;
            public bool isMe;
            public bool puppet;
            public ulong owner;
            public CharacterLook look;
            public Color color;
            public Color ownColor;
            public bool hasOwnColor;
            public GameObject go;
            public CharacterController cc;
            public CapsuleCollider cap;
            public Transform vis;
            public Transform bladeR;
            public Transform bladeL;
            public Transform gunHand;
            public Transform gunBack;
            public Transform bladeBack;
            public CharacterModel m;
            public int armsBuilt = -1;
            public DBot ai;
            public float skill;
            public bool alive = true;
            public Vector3 pos;
            public Vector3 vel;
            public Vector3 push;
            public float yaw;
            public float pitch;
            public bool grounded;
            public float coyote;
            public float jumpBuf;
            public float airT;
            public float animT;
            public float animSpeed;
            public float stepT;
            public int airJumps;
            public bool airDashUsed;
            public bool climbUsed;
            public float dashT = -1f;
            public float dashLen;
            public float dashCd;
            public float dashSpeed;
            public Vector3 dashDir;
            public int dashKind;
            public Vector2 dashLocal;
            public float wallT = -1f;
            public float wallCd;
            public Vector3 wallN;
            public Vector3 wallAlong;
            public int wallSide;
            public bool wallClimb;
            public float flipT = -1f;
            public float stunT;
            public float bodyYaw;
            public float spinVis;
            public int slot;
            public float swapT;
            public float atkT = -1f;
            public float atkLen;
            public int atkStep;
            public int atkKind;
            public bool atkQueued;
            public float lastAtkEnd = -9f;
            /// <summary>
            /// Fixed at eight entries. The readonly modifier only stops the array reference from
            /// being replaced, so any reset has to overwrite the entries in place.
            /// </summary>
            public readonly bool[] atkHits = new bool[8];
            public bool guard;
            public float guardT;
            public float reloadT = -1f;
            public int shells = 6;
            public float fireCd;
            public float lastShotT = -9f;
            public float cancelT = -9f;
            public float hp = 100f;
            public float spawnProtect;
            public float hitFlash;
            public float lastHurtT = -99f;
            /// <summary>
            /// Also fixed at eight entries and indexed by an int. An index outside 0..7 throws
            /// IndexOutOfRangeException.
            /// </summary>
            public readonly float[] dmgBy = new float[8];
            public int kills;
            public int deaths;
            public int score;
            public int assists;
            public int streak;
            public int roundWins;
            public float deadT;
            public float respawnAt;
            public int killer = -1;
            public int killerWeapon;
            /// <summary>
            /// A ten-slot snapshot array kept alongside the snapN counter. Like the other readonly
            /// arrays, it cannot be reassigned, only written into.
            /// </summary>
            public readonly Snap[] snaps = new Snap[10];
            public int snapN;
            public float lastNetT;
            public float shotWindowT;
            public float meleeWindowT;
            public int shotWindowN;
            public int meleeWindowN;
            public ushort netFl;
            public int netAct = -1;
            public bool fellSent;

            /// <summary>
            /// Aim and hit points are fixed heights above pos. With pos at (0,0,0), Chest is
            /// (0,1.2,0) and HeadC is (0,1.6,0).
            /// </summary>
            public Vector3 Chest => pos + Vector3.up * 1.2f;
            public Vector3 HeadC => pos + Vector3.up * 1.6f;
            /// <summary>
            /// Rotates the forward axis by pitch and yaw as Unity Euler angles. For example, yaw 90
            /// with pitch 0 gives (1,0,0), and a positive pitch tilts the vector downward. FlatFwd
            /// drops pitch, so it stays horizontal with unit length.
            /// </summary>
            public Vector3 Fwd => Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward;
            public Vector3 FlatFwd => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            /// <summary>
            /// A negative atkT means no attack is in progress, which is why atkT starts at -1.
            /// </summary>
            public bool Attacking => atkT >= 0f;
        }

        class FeedLine
        {
            public string a;
            public string b;
            public string w;
            public Color ca;
            public Color cb;
            public bool mine;
            public float t;
        }

        class NavNode
        {
            public Vector3 p;
            public float g;
            public int from;
            public int open;
            public int closed;
            /// <summary>
            /// Only the list reference is readonly; its int entries can still be added or removed.
            /// </summary>
            public readonly List<int> nb = new List<int>();
        }

        class Mate
        {
            public ulong id;
            public string name = "?";
        }

        struct DIn
        {
            public Vector2 move;
            public bool jump;
            public bool attack;
            public bool attackDown;
            public bool guard;
            public bool reload;
            public bool swap;
            public int slot;
            public bool dash;
            public Vector2 dashDir;
        }

        struct DSpawn
        {
            public Vector3 p;
            public float yaw;
            public int team;
            public bool duel;
        }

        struct DmgDir
        {
            public Vector3 from;
            public float t;
        }

        struct MapTheme
        {
            public Color fog;
            public Color tint;
            public float tod;
            public float fogStart;
            public float fogEnd;
        }

        enum NetRole
        {
            Off,
            Host,
            Client
        }

        struct SeatDef
        {
            public int seat;
            public int team;
            public int melee;
            public string name;
            public ulong owner;
            public bool bot;
            public float skill;
            public CharacterLook look;
            public Color color;
            public bool hasColor;
        }

        struct ShotHit
        {
            public Vector3 point;
            public Vector3 normal;
            public Duelist victim;
            public bool world;
            public float dist;
        }

        struct Snap
        {
            public float t;
            public Vector3 p;
            public float yaw;
            public float pitch;
            public ushort fl;
            public byte act;
        }

        enum St
        {
            Idle,
            Joining,
            Play,
            Results
        }
    }

    public class DuelMiniSeat
    {
        public int idx;
        public int team;
        public string name;
        public CharacterLook look;
        public bool bot;
        public ulong owner;
        public Color color = Color.white;
        /// <summary>
        /// An unconfigured seat gets a white colour and a skill of 0.6.
        /// </summary>
        public float skill = 0.6f;
    }

    public class DuelMiniOptions
    {
        /// <summary>
        /// By default there are two teams, a time limit of 100 and map 1. Teams mode and online
        /// play stay off unless they are set.
        /// </summary>
        public int teamCount = 2;
        public bool teams;
        public Color[] teamColors;
        public string[] teamNames;
        public int seed;
        public float timeLimit = 100f;
        public int map = 1;
        public bool online;
        public bool isHost;
        public List<ulong> peers;
    }

    public class DuelMiniResult
    {
        public int[] kills;
        public int[] deaths;
        public int[] score;
        public bool completed;
    }

    public static class DuelMinigame
    {
        public static bool Start(DuelMiniOptions options, List<DuelMiniSeat> seats, Action<DuelMiniResult> onDone)
        {
            // The && short-circuits: when DuelMode.Available is false, Ensure() is never called
            // and false is returned.
            return DuelMode.Available && DuelMode.Ensure().StartMinigame(options, seats, onDone);
        }

        public static bool Running => DuelMode.Active;

        public static void Abort()
        {
            // Checking the instance for null first avoids calling Exit on a missing DuelMode. When
            // no mode is active, Abort does nothing.
            if (DuelMode.I != null && DuelMode.Active) DuelMode.I.Exit();
        }
    }
}
