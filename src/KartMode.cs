/*
 * Bot driving, placement safety checks and the race camera handover for the kart mode, plus the
 * mode's settings, network, track and session fields. Each bot's decisions come out of BotThink as
 * the same KIn a player fills, and in battle it hands off to BattleThink. Both end in BotItems,
 * which decides whether to fire the held item through UseItem. Lane choice asks SafeAt about
 * points ahead on the path at the time the bot would reach them. BeginCamera and EndCamera bracket
 * a session: the first disables the shared CameraRig and records its state in prevRig, and the
 * second restores it.
 */
using System;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        // Chase camera.
        private float camKick, hurtFlash, stormFlash;
        /// <summary>
        /// BeginCamera raises camOn and EndCamera drops it; camSnap is raised by both BeginCamera
        /// and SnapCamera.
        /// </summary>
        private bool camOn, camSnap;
        private Vector3 camPos, camLook;
        private float camSway;
        private float menuCamT;
        private float camBackK;
        private float camDip;
        private float camRoll;
        private float camRollT;

        /// <summary>
        /// BeginCamera saves the camera's current field of view in savedFov, then sets fovNow to
        /// this value.
        /// </summary>
        private const float FovBase = 64f;

        /// <summary>The driver the camera watches when the local one is out.</summary>
        private Driver spectate;

        public const int MaxDrivers = 8;
        private const float Grav = 32f;
        private const float RespawnDelay = 2.3f;
        private const float FallDelay = 1.3f;
        private const float Drift1 = 0.85f, Drift2 = 1.75f, Drift3 = 2.75f;

        // status bits
        private const ushort FDrift = 1, FDriftR = 2, FBoost = 4, FShield = 8, FFrozen = 16,
            FSpin = 32, FDead = 64, FGlide = 128, FDragon = 256, FTrick = 512,
            FFinished = 1024, FBlink = 2048, FOut = 4096;

        /// <summary>
        /// The local driver. CamTarget prefers it while it is still in the battle, and BotThink
        /// measures raceDist gaps against it to scale each bot's speed.
        /// </summary>
        private Driver me;
        private bool driftPrev;

        private const float ThrowTime = 0.55f;

        private AudioSource engine;
        /// <summary>
        /// Static, so one clip is shared by every KartMode instance.
        /// </summary>
        private static AudioClip engineClip;

        // --- Ghost replay ------------------------------------------------------
        private const float GhostStep = 0.1f;
        private float ghostRecT;
        private GFrame[] ghostPlay;
        private int ghostVeh = -1;
        private Transform ghostT;
        private VModel ghostVm;


        // Minigame seam --------------------------------------------------------
        private bool hallMode;
        private bool minigame;
        private System.Action<KartRaceResult> miniDone;
        /// <summary>Team per seat for the minigame (null in normal play).</summary>
        private int[] miniTeams;

        // --- Garage ------------------------------------------------------------
        private int menuMode, menuTrack, menuCup;
        private bool fromMenu;
        private Transform garageRoot;
        private VModel garageVm;
        private bool garageReady;
        private bool garageOnline;
        private float garageAt;
        private float garageYaw;

        // --- Item boxes and hazards --------------------------------------------
        private const int ItTurbo = 0, ItTurbo3 = 1, ItShield = 2, ItBreath = 3, ItLance = 4,
            ItMine = 5, ItIce = 6, ItStorm = 7, ItDragon = 8, ItRepair = 9;
        /// <summary>
        /// Counts the It* item kinds, which run 0 through 9 with no gaps.
        /// </summary>
        private const int ItemKinds = 10;
        private const float BoxBack = 3f, RepairBack = 9f;

        private int projSeq;

        // --- State -------------------------------------------------------------
        public static KartMode I;
        public const string DisplayName = "Turbo Arcano";
        public System.Action onExit;

        private St st;
        private bool running, paused;

        private Transform root; // everything built for this session
        private Camera cam;

        // --- Race session -------------------------------------------------------
        private const float CountdownLen = 5f;
        private const float AfterFirst = 28f;
        private const float BattleTime = 180f;  // the KO-mode timer
        private int raceIdx;
        private double simClock, goAt;          // seconds; the clock that paces the race
        private float resultsAt;
        private bool raceOver;
        private int orderN;                     // finish-order counter
        private int lastStage;
        private bool newRecord;                 // the race being read was a new best time
        private float prevBest;                 // the record it had to beat (0 = none)

        private int selVeh;                     // chosen vehicle (from the garage)
        private const string PrefVeh = "Obsanix.Kart.Veh";
        private const string PrefPaint = "Obsanix.Kart.Paint";
        /// <summary>
        /// PrefBest and PrefGhost are prefixes; the track index is appended to make a per-track
        /// key, so each track keeps its own best time and ghost.
        /// </summary>
        private const string PrefBest = "Obsanix.Kart.Best.";     // + track index
        private const string PrefGhost = "Obsanix.Kart.Ghost.";   // + track index
        private const string PrefMode = "Obsanix.Kart.Mode";
        private const string PrefTrack = "Obsanix.Kart.Track";
        private const string PrefCup = "Obsanix.Kart.Cup";
        private const string PrefBots = "Obsanix.Kart.Bots";
        private const string PrefLevel = "Obsanix.Kart.Level";
        private const string PrefCc = "Obsanix.Kart.Cc";
        /// <summary>
        /// EndCamera reads this to decide whether the CameraRig goes back to its recorded enabled
        /// state or is simply switched on.
        /// </summary>
        private bool asMinigame;

        // small toast
        private string toast;
        private Color toastC;
        private float toastUntil;
        private float toastStart;

        // Network --------------------------------------------------------------
        private const int NetProto = 1;
        private const int MaxNetMsg = 16000;
        /// <summary>How far in the past remote cars are shown (100 ms).</summary>
        private const float InterpDelay = 0.1f;
        /// <summary>Own-state rate while racing: 20 Hz.</summary>
        private const float NetRate = 0.05f;
        private const float ResultsWait = 10f;
        private const float GarageTime = 14f;
        /// <summary>
        /// ReliableFragmentedSequenced lets one Netcode message span several packets and still
        /// arrive whole and in order.
        /// </summary>
        private const NetworkDelivery Rel = NetworkDelivery.ReliableFragmentedSequenced;

        private const string MHello = "kar.hello";
        private const string MStart = "kar.start";
        private const string MPing = "kar.ping";
        private const string MPong = "kar.pong";
        private const string MState = "kar.st";
        private const string MStates = "kar.sts";
        private const string MEv = "kar.ev";
        private const string MUse = "kar.use";
        private const string MFin = "kar.fin";
        private const string MFins = "kar.fins";
        private const string MRes = "kar.res";
        private const string MPodium = "kar.podium";
        private const string MEnd = "kar.end";
        private const string MGone = "kar.gone";

        // Event kinds.
        private const byte EvHurt = 1, EvKo = 2, EvShieldPop = 3, EvBox = 4, EvRepair = 5, EvGone = 6;

        private NetRole netRole;
        private NetworkManager nm;
        private bool netHandlers, helloSent;
        private ulong myNetId;
        private string netDropMsg;
        private float netStateT, netPingT, netBeganAt;
        private double clockOffset;
        private bool clockSynced;
        private bool hostStarted;


        // --- Track -------------------------------------------------------------
        // Surface flags along the path.
        private const ushort SfIce = 1, SfWater = 2, SfMagnet = 4, SfGap = 8,
                             SfGlide = 16, SfLoop = 32, SfTunnel = 64, SfDyn = 128, SfBridge = 256;

        // What a point of the track is, as SurfAt reports it.
        private const byte SurfNone = 0, SurfRoad = 1, SurfOff = 2, SurfIce = 3, SurfWater = 4;

        private KPath main;
        private Transform trackRoot;

        private KTheme theme;

        private Vector3 tp = new Vector3(0, 6, 0);
        private float tyaw = -90f;
        private float tdist = 7f;

        private static Material tLit, tGlow;
        private static Material tAdd;
        private float turtleLen;
        private float curT;

        private const float SpeedRingR = 3.3f;

        private System.Random tr;

        // --- track construction scratch ---------------------------------------
        private const float RoadThick = 1.6f;

        // The overview's picture of the track — world rect and the texture.
        private Texture2D miniTex;
        private Vector2 miniMin, miniMax;
        private const int MiniSize = 192;

        // --- Tracks & menu -----------------------------------------------------
        public const int TrackCount = 7;
        /// <summary>Tracks 0..5 are race tracks; track 6 is the battle arena.</summary>
        public const int RaceTrackCount = 6;
        /// <summary>
        /// ArenaTrack equals RaceTrackCount, so the arena is the one index after the race tracks.
        /// </summary>
        public const int ArenaTrack = 6;

        /// <summary>
        /// The skill band comes from the level: 0 gives 0.25, 1 gives 0.55, and any other value
        /// gives 0.85. A random jitter of up to ±0.125 is then added, and the result is clamped to
        /// 0..1.
        /// </summary>
        private float BotSkill(int level, int i)
        {
            float b = level == 0 ? 0.25f : (level == 1 ? 0.55f : 0.85f);
            // Example: level 1 with NextDouble 0.2 gives 0.55 + (0.2 − 0.5) × 0.25 = 0.475.
            return Mathf.Clamp01(b + ((float)rng.NextDouble() - 0.5f) * 0.25f);
        }


        // ---------------------------------------------------------------------
        // Safety — where item boxes and hazards may be placed.
        // ---------------------------------------------------------------------
        #region Safety

        /// <summary>Safety query: is (path,s,lat) good to put something at, at
        /// time t? Not where there is no surface (unless over a gap with no
        /// platform there), not off the road, and not where a moving obstacle
        /// hits that point.</summary>
        private bool SafeAt(KPath P, float s, float lat, float t)
        {
            // Without a path there is nothing to test against, so the point counts as usable.
            if (P == null) return true;
            // Closed loops wrap s and open paths clamp it. On a closed path of length 500, s = 520
            // becomes 20; on an open one it becomes 500.
            s = P.closed ? Mathf.Repeat(s, P.len) : Mathf.Clamp(s, 0, P.len);
            int i = IndexAt(P, s);
            KHit H = new KHit { path = P, i = i, s = s, lat = lat, half = P.half[i],
                sh = P.sh[i], fl = P.fl[i], rails = P.rails[i], th = P.th[i] };
            float lift;
            // SurfAt is given the time t, so the answer describes the surface at that moment, not
            // at the current one.
            byte srf = SurfAt(ref H, t, out lift);
            // A point with no surface and no gap flag is a hole in the road, so it is rejected.
            if (srf == SurfNone && (P.fl[i] & SfGap) == 0) return false;
            // Over a flagged gap, a platform (KPlats) that covers s makes the point unusable. With
            // no platform, the check falls through to the remaining tests.
            if (srf == SurfNone && (P.fl[i] & SfGap) != 0)
            {
                bool onPlat = false;
                foreach (KDyn d in dyns)
                    if (d is KPlats && d.path == P && d.In(s)) { onPlat = true; break; }
                if (onPlat) return false;
            }
            if (srf == SurfOff) return false;   // no item off the road
            Vector3 n;
            // The world position is the path point shifted sideways by lat along PathPoint's third
            // output, the same lateral axis the bots use for lanes.
            Vector3 pos = PathPoint(P, s, out _, out _, out n) + n * lat;
            // Any dynamic obstacle on this path whose span covers s and that would hit this
            // position at time t rules the point out.
            foreach (KDyn d in dyns)
                if (d.path == P && d.In(s) && d.Hit(pos, s, lat, t, out _, out _, out _)) return false;
            return true;
        }

        #endregion

        // ---------------------------------------------------------------------
        // Strategic AI — every think tick the bot scores a few lanes around the
        // one it wants (item boxes, boosts, speed rings, open shortcuts) for
        // safety ahead, then steers, drifts, glides, tricks and fires items
        // through the same KIn a player's input fills.
        // ---------------------------------------------------------------------
        #region Strategic AI

        private KIn BotThink(Driver d, float dt, float t)
        {
            Bot b = d.ai;
            KIn o = new KIn { throttle = 1f };
            // With no ground contact or while dead, the bot keeps full throttle and gives no
            // steer.
            if (!d.hitOk || d.dead) return o;
            float spd = Mathf.Max(0f, d.fwdSpeed);
            KPath P = d.path;
            float s = d.hit.s, half = d.hit.half;
            float surch = 1f;
            // Rubber-banding applies in races only. A bot more than 90 ahead of the local driver
            // slows down, reaching ×0.9 at 240 ahead. A bot more than 120 behind speeds up,
            // reaching ×1.07 at 270 behind. Example: 165 ahead gives a factor of 0.95.
            if (!battle && me != null && me != d && !me.finished)
            {
                float sep = d.raceDist - me.raceDist;   // >0 means ahead of you
                if (sep > 90f) surch = Mathf.Lerp(1f, 0.9f, Mathf.Clamp01((sep - 90f) / 150f));
                else if (sep < -120f) surch = Mathf.Lerp(1f, 1.07f, Mathf.Clamp01((-sep - 120f) / 150f));
            }
            // Example: skill 0.5 with surch 0.95 gives (0.9 + 0.05) × 0.95 ≈ 0.90. In battle surch
            // stays 1, so speedMul depends on skill alone.
            b.speedMul = (0.9f + 0.1f * b.skill) * surch;
            if (battle) return BattleThink(d, dt, t, o);

            // --- 1. lane choice ----------------------------------------------
            b.thinkT -= dt;
            // The bot rethinks its lane on a timer. The interval shrinks from 0.45 s to 0.18 s as
            // skill rises.
            if (b.thinkT <= 0f)
            {
                b.thinkT = Mathf.Lerp(0.45f, 0.18f, b.skill);
                // desire starts at laneT. The later desire == laneT test tells whether an item box
                // has already claimed the lane.
                float desire = b.laneT;
                // Boxes are sought only with empty hands, no roll running and items enabled. Boxes
                // that have not yet respawned are skipped.
                if (d.item < 0 && d.rollT <= 0f && itemsOn)
                {
                    float want = 45f;
                    foreach (KBox bx in boxes)
                    {
                        if (bx.path != P) continue;
                        if (bx.back >= 0f && t < bx.back) continue;   // hasn't come back yet
                        // Distances ahead wrap on closed paths. With length 600, a bot at 590 and
                        // a box at 10 gives sa = 20.
                        float sa = bx.s - s; if (P.closed && sa < 0f) sa += P.len;
                        // Each match lowers want to its own distance, so the nearest box between 4
                        // and 45 ahead wins.
                        if (sa < 4f || sa > want) continue;
                        want = sa; desire = bx.lat / Mathf.Max(1f, half);
                    }
                }
                // Only bots above skill 0.4 with no box target chase boosts and rings. Both loops
                // share want, so the nearest of either kind wins.
                if (desire == b.laneT && b.skill > 0.4f)
                {
                    float want = 38f;
                    foreach (KBoost k in boosts)
                    {
                        if (k.path != P) continue;
                        float sa = k.s - s; if (P.closed && sa < 0f) sa += P.len;
                        if (sa < 5f || sa > want) continue;
                        want = sa; desire = k.lat / Mathf.Max(1f, half);
                    }
                    foreach (KRing g in speedRings)
                    {
                        if (g.path != P) continue;
                        float sa = g.s - s; if (P.closed && sa < 0f) sa += P.len;
                        if (sa < 4f || sa > want) continue;
                        want = sa; desire = g.lat / Mathf.Max(1f, half);
                    }
                }
                // Shortcuts are weighed only from the main path. Each is checked for whether its
                // gate will be open at the bot's estimated arrival, e.g. 30 ahead at speed 15
                // means 2 s from now. The last qualifying branch in the list wins.
                if (!P.branch)
                    foreach (KPath B in branches)
                    {
                        float sa = B.mainD0 - s; if (sa < 0f) sa += main.len;
                        if (sa > 45f || sa < 0f) continue;
                        if (!b.takeShortcut || !GateOpen(B, t + sa / Mathf.Max(10f, spd))) continue;
                        desire = B.splitLat * 0.6f;
                    }
                float best = b.lane, bestC = float.MaxValue;
                // Each lane offset is clamped to ±0.7 of the half-width and probed at three points
                // ahead. At speed 20 the probes are at 18, 30 and 42, timed by speed (at least 8).
                foreach (float off in LaneOpts)
                {
                    float cand = Mathf.Clamp(desire + off, -0.7f, 0.7f);
                    float latc = cand * half;
                    bool doab = true;
                    for (int j = 1; j <= 3 && doab; j++)
                    {
                        float sa = 6f + j * 7f + spd * 0.25f * j;
                        float tt = t + sa / Mathf.Max(8f, spd);
                        if (!SafeAt(P, s + sa, latc, tt)) doab = false;
                    }
                    // Example: desire 0.5 from lane 0. An unsafe 0.5 costs 0 + 0.15 + 10 = 10.15,
                    // while a safe 0.2 costs 0.3 + 0.06 = 0.36 and is chosen.
                    float cost = Mathf.Abs(cand - desire)
                               + Mathf.Abs(cand - b.lane) * 0.3f
                               + (doab ? 0f : 10f);
                    if (cost < bestC) { bestC = cost; best = cand; }
                }
                b.lane = best;
                // Each rethink may start a 0.6 s wobble. The chance is (1 − skill) × 5%, so 4% at
                // skill 0.2.
                if (rng.NextDouble() < (1f - b.skill) * 0.05f) b.mistakeT = 0.6f;
            }

            // --- 2. the line this tick holds ---------------------------------
            float look = 8f + spd * 0.42f;
            Vector3 np, nt, nb;
            Vector3 aim = PathPoint(P, s + look, out np, out nt, out nb) + nb * (b.lane * half);
            Vector3 to = Vector3.ProjectOnPlane(aim - d.pos, d.up);
            Vector3 fwdL = Vector3.ProjectOnPlane(d.fwd, d.up);
            float head = Vector3.SignedAngle(fwdL.normalized, to.normalized, d.up);
            // During a mistake, the heading error gains a sine wobble of up to 25°, phased by seat
            // so bots don't wobble in step.
            if (b.mistakeT > 0f) { b.mistakeT -= dt; head += 25f * Mathf.Sin(t * 3f + d.seat); }
            // The heading error is divided by 28. A 14° error gives half steer, and 28° or more
            // gives full lock.
            o.steer = Mathf.Clamp(head / AfterFirst, -1f, 1f);

            // --- 3. corners — look around BEFORE cutting --------------------
            float farLook = 26f + spd * 0.2f;
            Vector3 fn, ft2, fb;
            PathPoint(P, s + farLook, out fn, out ft2, out fb);
            float bend = Vector3.SignedAngle(Vector3.ProjectOnPlane(d.hit.f, d.up),
                                             Vector3.ProjectOnPlane(fn, d.up), d.up);
            // A corner counts as a hairpin when it turns more than 32° while the bot is above
            // speed 17 and not on a magnet or gap section.
            bool hairpin = Mathf.Abs(bend) > Grav && spd > 17f && (d.hit.fl & (SfMagnet | SfGap)) == 0;
            // A bot above skill 0.3 that is grounded and not already drifting starts a drift into
            // the bend. The chance per call is 8% plus 25% × skill.
            if (!d.drifting && hairpin && b.skill > 0.3f && d.grounded && rng.NextDouble() < 0.08f + b.skill * 0.25f)
            {
                o.driftDown = true; o.drift = true; o.steer = Mathf.Sign(bend);
                b.driftWant = true;
            }
            else if (d.drifting)
            {
                // && binds tighter than ||, so the drift holds if the bend is over 10° while below
                // level 3, or at any level once it is over 18°.
                o.drift = Mathf.Abs(bend) > 10f && d.driftLvl < 3 || Mathf.Abs(bend) > 18f;
                o.steer = Mathf.Clamp(o.steer + d.driftDir * 0.25f, -1f, 1f);
            }
            // Throttle eases to 0.4 only when the heading error passes 55° above speed 14 and the
            // bot is not drifting.
            if (Mathf.Abs(head) > 55f && spd > GarageTime && !d.drifting) o.throttle = 0.4f;

            // --- glider wing angle -------------------------------------------
            if (d.gliding)
            {
                // The glider checks whether the point 8 + 0.5 × speed ahead is a gap. Over a gap
                // the pitch is 0 above height 9 and −1 below. Elsewhere it is 1 above height 2.5
                // and 0.2 below.
                bool overGap = (P.fl[IndexAt(P, s + 8f + spd * 0.5f)] & SfGap) != 0;
                if (overGap) o.pitch = d.hit.h > 9f ? 0f : -1f;
                else o.pitch = d.hit.h > 2.5f ? 1f : 0.2f;
                // The first listed ring 3 to 30 ahead on this path overrides the pitch toward the
                // ring's height. This is not wrapped for closed paths, and the ring is not
                // necessarily the nearest.
                foreach (KRing g in speedRings)
                {
                    if (g.path != P) continue;
                    float sa = g.s - s; if (sa < 3f || sa > 30f) continue;
                    float top = d.hit.h - g.h;
                    o.pitch = Mathf.Clamp(top * 0.5f, -1f, 1f); break;
                }
            }

            // --- 4. tricks: press drift inside the trick window --------------
            if (!d.grounded && d.trickWin > 0f && d.trickWin < 0.45f && !d.trickDone
                && rng.NextDouble() < 0.04f + b.skill * 0.2f)
                o.driftDown = true;

            // Items are decided after steering, on the same KIn. The wrong-way override that
            // follows still wins the steer.
            BotItems(d, b, dt, t, o, bend);

            // --- wrong-way recovery ------------------------------------------
            if (d.wrongT > 1f) o.steer = 1f;

            return o;
        }

        /// <summary>Battle brain: drive at the nearest enemy when holding an
        /// item or skilled enough, otherwise roam the track, backing away from
        /// the edge.</summary>
        private KIn BattleThink(Driver d, float dt, float t, KIn inp)
        {
            Bot b = d.ai;
            // Only enemies within 70 are considered. A driver with team below 0 counts as an enemy
            // to everyone.
            Driver best = null; float bd = 70f;
            foreach (Driver o in drivers)
                if (o != d && o.Alive && o.go != null && (o.team < 0 || o.team != d.team))
                {
                    float dd = Vector3.Distance(o.pos, d.pos);
                    if (dd < bd) { bd = dd; best = o; }
                }
            Vector3 aim;
            // The bot chases the nearest enemy when it holds an item or has skill above 0.5.
            // Otherwise it roams 20 along the main path in whichever direction it already faces,
            // weaving up to 0.6 of the half-width.
            if (best != null && (d.item >= 0 || b.skill > 0.5f)) aim = best.pos;
            else
            {
                float dir = Vector3.Dot(d.fwd, d.hit.f) >= 0f ? 1f : -1f;
                Vector3 bb;
                aim = PathPoint(main, d.hit.s + dir * 20f, out _, out _, out bb)
                      + bb * (Mathf.Sin(t * 0.3f + d.seat) * d.hit.half * 0.6f);
            }
            Vector3 to = Vector3.ProjectOnPlane(aim - d.pos, d.up);
            Vector3 fwdL = Vector3.ProjectOnPlane(d.fwd, d.up);
            // If the target is almost on top of the car, the heading is treated as 0 so
            // SignedAngle never gets a zero vector.
            float head = to.sqrMagnitude > 0.01f ? Vector3.SignedAngle(fwdL, to.normalized, d.up) : 0f;
            inp.steer = Mathf.Clamp(head / 30f, -1f, 1f);
            // When the target is behind, more than 100° off, throttle halves while the car turns.
            inp.throttle = Mathf.Abs(head) > 100f ? 0.5f : 1f;
            // Within 1.5 of the edge and facing outward (more than 0.6 along the edge side), the
            // bot reverses with flipped steer to back toward the middle.
            if (d.hitOk && Mathf.Abs(d.hit.lat) > d.hit.half - 1.5f
                && Vector3.Dot(d.fwd, d.hit.rt * Mathf.Sign(d.hit.lat)) > 0.6f)
            { inp.throttle = -1f; inp.steer = -inp.steer; }   // back toward the middle
            // Bend is 0 here, so turbos fire whenever the bot is grounded and not already
            // boosting.
            BotItems(d, b, dt, t, inp, 0f);
            return inp;
        }

        private void BotItems(Driver d, Bot b, float dt, float t, KIn inp, float bend)
        {
            // While empty-handed or rolling, the delay is reset each call, from 1.6 s down to 0.4
            // s with skill. A new item is therefore never used on the same call it arrives.
            if (d.item < 0 || d.rollT > 0f) { b.itemT = Mathf.Lerp(1.6f, 0.4f, b.skill); return; }
            b.itemT -= dt;
            // itemT keeps falling below 0 while the bot waits. That negative value serves as
            // patience for the lance (−6), ice (−8) and mine (−7), which then fire even without a
            // target.
            if (b.itemT > 0f) return;
            bool fire = false;
            switch (d.item)
            {
                case ItTurbo: case ItTurbo3:
                    // Turbos wait for a corner under 14°, ground contact and no boost already
                    // running.
                    fire = Mathf.Abs(bend) < GarageTime && d.grounded && d.boostT <= 0f;
                    break;
                case ItShield:  fire = true; break;
                // Example: hp 50 of 100 is under the 60 threshold, so repair fires.
                case ItRepair:  fire = d.hp < d.maxHp * 0.6f; break;
                case ItStorm: case ItDragon: fire = true; break;
                case ItBreath:
                    foreach (Driver o in drivers)
                        if (o != d && o.Alive)
                        {
                            Vector3 v = o.pos - d.pos;
                            // Breath fires when any live driver is within 16 and about 32° of
                            // straight ahead (dot above 0.85).
                            if (v.magnitude < 16f && Vector3.Dot(v.normalized, d.fwd) > 0.85f) { fire = true; break; }
                        }
                    break;
                case ItLance:
                    fire = PickTarget(d, 200f) >= 0 || b.itemT < -6f;
                    break;
                case ItIce:
                    fire = PickTarget(d, 70f) >= 0 || b.itemT < -8f;
                    break;
                case ItMine:
                    // A mine drops when some live driver trails by 3 to 30 in raceDist. In battle
                    // it always drops once the timer runs out.
                    foreach (Driver o in drivers)
                        if (o != d && o.Alive && d.raceDist - o.raceDist > 3f && d.raceDist - o.raceDist < 30f)
                        { fire = true; break; }
                    if (battle || b.itemT < -7f) fire = true;
                    break;
            }
            // After firing, the timer restarts at 1.5 s down to 0.5 s with skill.
            if (fire) { UseItem(d); b.itemT = Mathf.Lerp(1.5f, 0.5f, b.skill); }
        }

        /// <summary>Plain path-following input at the given throttle.</summary>
        private KIn AutoInput(Driver d, float throttle)
        {
            // Unlike BotThink, this has no lanes, items or drifting. It only aims along the path
            // centre at the given throttle.
            KIn i = new KIn { throttle = throttle };
            if (!d.hitOk) return i;
            float spd = Mathf.Max(0f, d.fwdSpeed);
            Vector3 np, nr, nf;
            // The target is on the path centre, 9 + 0.4 × speed ahead, flattened onto the car's
            // ground plane.
            Vector3 to = Vector3.ProjectOnPlane(PathPoint(d.path, d.hit.s + 9f + spd * 0.4f, out np, out nr, out nf) - d.pos, d.up);
            Vector3 fwdL = Vector3.ProjectOnPlane(d.fwd, d.up);
            Vector3 fwdN = fwdL.normalized;
            // A target almost at the car yields throttle only, so SignedAngle never gets a zero
            // vector.
            if (to.sqrMagnitude < 0.01f) return i;
            float head = Vector3.SignedAngle(fwdN, to.normalized, d.up);
            // The heading error is divided by 25, so 12.5° gives half steer.
            i.steer = Mathf.Clamp(head / 25f, -1f, 1f);
            return i;
        }

        /// <summary>Stuck detection: a bot that stays stopped or drives the
        /// wrong way too long is dropped out as fallen, hidden until it
        /// respawns.</summary>
        private void BotStuck(Driver d, float dt)
        {
            // Stuck checks are skipped for dead bots and during the first 3 s of the race.
            if (d.dead || RaceT < 3f) return;
            // Slow time adds up, and moving time pays it back at double rate. Example: 2 s stopped
            // then 1 s moving brings it back to 0.
            if (d.Speed < 2.5f) d.stuckT += dt;
            else d.stuckT = Mathf.Max(0f, d.stuckT - dt * 2f);
            if (d.stuckT > 3f || d.wrongT > 4f)
            {
                // Both timers reset so the bot is not dropped again right after it respawns. It is
                // marked dead and fell with a 0.6 s death timer, and its model is hidden.
                d.stuckT = 0f; d.wrongT = 0f; d.dead = true; d.fell = true; d.deadT = 0.6f;
                if (d.vm != null) d.vm.SetHidden(true);
            }
        }

        #endregion

        // ---------------------------------------------------------------------
        // Camera — takes over from the shared follow rig while the mode runs
        // ---------------------------------------------------------------------
        #region Camera

        private void BeginCamera()
        {
            CameraRig rig = CameraRig.I;
            // prevRig counts as enabled when no rig exists. The rig is then cleared and disabled
            // so it stops moving the camera.
            prevRig = rig == null || rig.enabled;
            if (rig != null)
            {
                rig.showcase = false;
                rig.follow = null;
                rig.targets.Clear();
                rig.enabled = false;
            }
            if (cam != null) { savedFov = cam.fieldOfView; fovNow = FovBase; }
        // camSnap asks for the first camera update to start without easing from the old view.
        camOn = true; camSnap = true;
        }

        /// <summary>
        /// Undoes BeginCamera and also frees the cursor and resets region weather.
        /// </summary>
        private void EndCamera()
        {
            camOn = false;
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            CameraRig rig = CameraRig.I;
            if (rig != null)
            {
                // A minigame hands the rig back in the state it was found. Normal play always
                // turns it back on.
                rig.enabled = asMinigame ? prevRig : true;
                rig.follow = null;
                rig.targets.Clear();
                rig.fovBoost = 0f;
            }
            // The field of view is restored only if one was saved, so a session begun without a
            // camera leaves it untouched.
            if (cam != null && savedFov > 0f) cam.fieldOfView = savedFov;
            ResetRegionWeather();
        }
        /// <summary>
        /// Raises the same flag as BeginCamera, so the next camera update starts from a fresh
        /// position.
        /// </summary>
        private void SnapCamera() { camSnap = true; }

        /// <summary>The spectate ladder: the local car while it's racing, else
        /// whoever the camera already saw, else the first driver still going.
        /// Null when everyone is out.</summary>
        private Driver CamTarget
        {
            get
            {
                // The local car stays the target while it is in the battle, even if it is dead.
                if (me != null && me.go != null && !me.outOfBattle) return me;
                // The remembered spectate target is kept while it is alive, so the view doesn't
                // jump between drivers.
                if (spectate != null && spectate.go != null && spectate.Alive) return spectate;
                foreach (Driver d in drivers)
                    if (d.go != null && d.Alive) { spectate = d; return d; }
                return null;
            }
        }
        #endregion
    }
}
