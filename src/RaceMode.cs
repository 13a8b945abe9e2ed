/*
 * Holds the race mode's shared constants and state, and also drives the bots, the follow camera,
 * the minimap and the personal-best ghost. Each tick, BotThink turns a bot's progress along the
 * sampled track points into move, jump, dash and use input. It calls BotAvoid for hazards and
 * BotWantsItem for item timing, while BotStuck respawns runners that stop advancing.
 * BeginRaceCamera disables the shared CameraRig, UpdateFollowCamera then owns the camera, and
 * EndRaceCamera hands it back. RecordGhost samples the local runner during a race, SaveGhost
 * writes those frames to PlayerPrefs, and LoadGhost reads them back and spawns a tinted replay
 * runner.
 */
using System;
using System.IO;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    /// <summary>
    /// Parkour racing minigame: its own follow camera and minimap, bot runners that steer, jump,
    /// dodge hazards and use items, a replay of your personal-best run as a ghost, and online rooms.
    /// </summary>
    public partial class RaceMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Static handle to the mode instance, so other systems can reach it without a lookup.
        /// </summary>
        public static RaceMode I;
        public Action onExit;

        St st = St.Lobby;
        bool running, paused;

        Transform root;
        Camera cam;

        public const int MaxRunners = 8;
        const float CountdownLen = 4f;
        const float FinalCountdown = 18f;
        const float ResultsWait = 12f;

        int selChar;
        const string PrefChar = "Obsanix.Race.Char", PrefTrack = "Obsanix.Race.Track", PrefBots = "Obsanix.Race.Bots", PrefLevel = "Obsanix.Race.Level";
        const string PrefBest = "Obsanix.Race.Best.", PrefGhost = "Obsanix.Race.Ghost.";

        int orderN;              // finish-order counter
        Runner me;

        // Race clock / countdown
        bool timeTrial;
        double simClock;
        double goAt;
        bool raceOver;
        float resultsAt;
        bool newRecord;
        float prevBest;

        // start timing window
        bool startDecided;
        /// <summary>
        /// Offsets around the go moment, with early ones negative: the perfect window sits inside
        /// the good one, and the good one sits inside the false-start bound.
        /// </summary>
        const float PerfectEarly = -0.25f, PerfectLate = 0.12f, GoodEarly = -0.55f, GoodLate = 0.4f, FalseFrom = -1f;
        bool fwdHeldPrev;
        string toast; Color toastC; float toastUntil, toastStart;

        // ---- online room ------------------------------------------------------------------------
        const int NetProto = 1;
        const string RoomTag = "RUN1";
        const int MaxNetMsg = 16000;
        const float InterpDelay = 0.1f, NetRate = 0.05f;
        /// <summary>
        /// Reliable, in-order delivery that can fragment payloads larger than one packet, which
        /// matters for messages up to MaxNetMsg.
        /// </summary>
        const NetworkDelivery Rel = NetworkDelivery.ReliableFragmentedSequenced;
        /// <summary>
        /// Named-message identifiers: peers match handlers by these exact strings, so renaming one
        /// breaks compatibility with other builds.
        /// </summary>
        const string MHello = "run.hello", MDeny = "run.deny", MLobby = "run.lobby", MPick = "run.pick", MStart = "run.start",
            MPing = "run.ping", MPong = "run.pong", MState = "run.st", MStates = "run.sts", MBoxReq = "run.boxreq", MBox = "run.box",
            MUse = "run.use", MTrap = "run.trap", MTrapGone = "run.trapgone", MTrapHit = "run.traphit", MOrb = "run.orb",
            MOrbGone = "run.orbgone", MHit = "run.hit", MFin = "run.fin", MFins = "run.fins", MRes = "run.res",
            MToLobby = "run.tolobby", MBye = "run.bye", MChat = "run.chat", MGone = "run.gone";

        NetRole netRole = NetRole.Off;
        Unity.Services.Multiplayer.ISession session;
        Unity.Netcode.NetworkManager nm;
        bool netHandlers, helloSent, netBusy, netLeaving;
        ulong myNetId;
        string netDropMsg;
        bool netDropMigrate;
        float helloT, netStateT, netPingT;
        double clockOffset;
        bool clockSynced;
        bool inRace;
        bool lobbyReady;
        bool roomQuick;
        long roomStamp;
        int joinSeq;
        int myOrder;
        float lobbyAutoAt;

        // ---- roster rooms -----------------------------------------------------------------------
        public const int SlotCount = 30;
        bool roomsBusy;
        bool nameSaving, nameDirty;
        bool slotChecking, migrating, migrateMe;
        float migrateUntil, migrateNextT;
        int migrateSlot, migrateMax, migrateTrack;
        bool migrateBots, migrateQuick, quickMode, quickDenied;
        float quickNextT;
        SlotInfo passAsk;

        // animation states
        const byte AnimIdle = 0, AnimRun = 1, AnimJump = 2, AnimFall = 3, AnimSlide = 4, AnimStun = 5, AnimGlide = 6,
                   AnimFrozen = 7, AnimDash = 8, AnimWin = 9, AnimFlip = 10, AnimSlip = 11;
        // runner flags
        const byte FShield = 1, FWings = 2, FFrozen = 4, FSlow = 8, FFast = 16, FFinished = 32, FBlink = 64, FMagnet = 128;

        /// <summary>
        /// RunSpeed is also the point where UpdateFollowCamera starts widening the FOV.
        /// </summary>
        public const float RunSpeed = 10.5f, FastSpeed = 17f, MaxBoost = 3f;
        const float Gravity = 36f, JumpV = 12.5f, DoubleV = 11f, FlapV = 7.5f;
        const float CoyoteTime = 0.12f, BufferTime = 0.14f, MaxFall = 38f, SlideCap = 22f;
        const float DashTime = 1f, BoostRegen = 1f / 9f;
        const float KillDrop = 8f, RespawnPenalty = 1f;
        const float ProbeR = 0.36f, ProbeUp = 0.5f, ProbeLift = 0.14f;

        static Material addMat;
        static Mesh blobMesh;

        bool jumpPrev;

        // ---- track -------------------------------------------------------------------------------
        public const int TrackCount = 3;
        const byte SurfNormal = 0, SurfIce = 1, SurfSlide = 2, SurfBelt = 3;
        int ptCount;
        float trackLen, finishDist, minY;
        int cpCount;
        Vector3 startPos; float startYaw;
        Transform trackRoot, colRoot;
        /// <summary>
        /// Bit flags on track points, tested with &amp; by BotThink: jump here, needs a double
        /// jump, alternate route, wait for a platform.
        /// </summary>
        const byte PJump = 1, PDouble = 2, PAlt = 4, PWait = 8;

        // ---- theme props ----------------------------------------------------------------------------
        Theme theme;
        float padBounceT;
        System.Random tr;
        Vector3 bp; float byaw;

        static Material tLit, tGlow;

        // follow camera
        float camYaw;
        float menuT;
        bool cursorFree;
        bool camSnap, camOn;
        Vector3 camFocus;
        const float CamHeight = 1.75f, FovBase = 62f, FovKick = 16f;

        // minimap: the whole track drawn once into a small readable texture
        Texture2D miniTex;
        Vector2 miniMin, miniMax;
        /// <summary>
        /// Side length in pixels of the square minimap texture.
        /// </summary>
        const int MiniSize = 160;

        // ghost: your own personal-best run, recorded while you race and replayed as an extra runner.
        // Saved per track: version byte, char id, look json, frame count, then frames
        // {float time, float3 pos, int16 yaw*10, byte anim}.
        float ghostRecT;
        /// <summary>
        /// Loaded replay frames; ghostIdx is the playback cursor into them and is reset to 0 on
        /// each load.
        /// </summary>
        GFrame[] ghostPlay;
        int ghostIdx;
        int ghostChar;
        string ghostLookJson;
        Runner ghost;
        /// <summary>
        /// LoadGhost rejects any save whose first byte differs, so changing this discards every
        /// stored ghost.
        /// </summary>
        const byte GhostVersion = 2;

        bool hallMode;
        bool hallEndPending;
        float hallStartAt;

        // item boxes
        const int ItTurbo = 0, ItBolha = 1, ItRaio = 2, ItGeleia = 3, ItOrbe = 4, ItIma = 5, ItAsas = 6;
        const int ItemKinds = 7;

        // item effect kinds
        const int EffSlow = 0, EffFreeze = 1, EffSlip = 2;
        const float BoxRespawn = 2.5f, OrbSpeed = 30f;
        int trapSeq, orbSeq;

        // ---- bots --------------------------------------------------------------------------------
        RIn BotThink(Runner r, float t, float dt)
        {
            Bot ai = r.ai;
            RIn inp = default(RIn);
            // No input before the start (t < 0), during a respawn, without a body, or for non-bot
            // runners.
            if (ai == null || t < 0f || r.respawnT > 0f || r.go == null) return inp;

            Vector3 pos = r.Pos;
            float speed = r.hv.magnitude;
            // Every 2–5 seconds the preferred lane drifts by up to ±0.45 and is clamped to [-1,
            // 1]. For example, a lane of 0.9 plus a roll of +0.4 clamps to 1.
            ai.laneT -= dt;
            if (ai.laneT <= 0f)
            {
                ai.laneT = 2f + (float)rng.NextDouble() * 3f;
                ai.lane = Mathf.Clamp(ai.lane + ((float)rng.NextDouble() - 0.5f) * 0.9f, -1f, 1f);
            }

            // Finished bots amble at half input toward a point 4 ahead, capped at the track end,
            // and stop once within 2 units of it (squared distance 4).
            if (r.finished)
            {
                int idx = r.ptIdx;
                Vector3 dir;
                Vector3 toGoal = Flat(PointAt(Mathf.Min(trackLen, r.progress + 4f), out dir, ref idx) + Vector3.right * ai.lane - pos);
                inp.move = toGoal.sqrMagnitude > 4f ? toGoal.normalized * 0.5f : Vector3.zero;
                return inp;
            }

            // The look-ahead grows with speed: at RunSpeed 10.5 it is 3.5 + 3.15 = 6.65 units
            // along the track.
            float lookAhead = 3.5f + speed * 0.3f;
            int aheadIdx = r.ptIdx;
            Vector3 tangent;
            Vector3 aim = PointAt(r.progress + lookAhead, out tangent, ref aheadIdx);
            // The point just past the look-ahead segment decides platform, alternate route and
            // lateral offset.
            CP next = pts[Mathf.Clamp(aheadIdx + 1, 0, ptCount - 1)];
            // Perpendicular to the tangent in the XZ plane, falling back to world right if the
            // tangent has no horizontal part.
            Vector3 right = new Vector3(tangent.z, 0f, -tangent.x);
            if (right.sqrMagnitude < 0.0001f) right = Vector3.right;
            else right.Normalize();

            // The alternate-route choice is rolled once per alternate stretch, with probability
            // skill × 0.7. It is cleared as soon as the next point lacks PAlt, so each new stretch
            // rolls again.
            if ((next.fl & PAlt) != 0 && !ai.altDecided)
            {
                ai.altDecided = true;
                ai.altPref = rng.NextDouble() < ai.skill * 0.7f;
            }
            if ((next.fl & PAlt) == 0) ai.altDecided = false;
            bool takeAlt = (next.fl & PAlt) != 0 && ai.altPref;

            // Lateral target, in order: a moving platform's predicted position 0.3 s ahead, the
            // alternate offset, or botOff plus the lane times 60% of the half-width. For example,
            // half 4 and lane 0.5 give botOff + 1.2.
            float side;
            if (next.plat >= 0 && next.plat < plats.Count)
                side = Vector3.Dot(plats[next.plat].PosAt(t + 0.3f) - next.p, right);
            else if (takeAlt)
                side = next.altOff;
            else
                side = next.botOff + ai.lane * next.half * 0.6f;
            // A dodge set by BotAvoid shifts the target sideways until its timer runs out.
            if (ai.dodgeT > 0f)
            {
                ai.dodgeT -= dt;
                side += ai.dodgeX;
            }

            Vector3 steer = Flat(aim + right * side - pos);
            // If the aim point is practically on the bot, it follows the track tangent instead of
            // a zero vector.
            inp.move = steer.sqrMagnitude > 0.01f ? steer.normalized : Flat(tangent).normalized;

            // Finds the first jump flag within the next 8 points that this bot has not already
            // used and that is no more than 0.5 behind it.
            int flag = -1;
            for (int q = r.ptIdx; q < Mathf.Min(ptCount, r.ptIdx + 8); q++)
            {
                if ((pts[q].fl & PJump) != 0 && q != ai.lastFlag && pts[q].d >= r.progress - 0.5f)
                {
                    flag = q;
                    break;
                }
            }
            if (flag >= 0)
            {
                CP jp = pts[flag];
                float dist = jp.d - r.progress;
                // Takeoff error is rolled once per flag and shrinks with skill: skill 0 gives
                // ±0.8, skill 1 gives none.
                if (ai.lastFlag != flag && ai.jitter == 0f)
                    ai.jitter = ((float)rng.NextDouble() - 0.5f) * (1f - ai.skill) * 1.6f;
                // The takeoff point moves earlier with speed: at 10.5 it is 0.8 + 1.26 = 2.06
                // before the flag, plus jitter.
                float takeoff = 0.8f + speed * 0.12f + ai.jitter;
                // The bot waits only at PWait flags whose platform, predicted 0.45 s ahead, is
                // more than 1.4 off to the side. After 4 seconds of waiting at that flag it jumps
                // anyway.
                bool wait = (jp.fl & PWait) != 0 && jp.plat >= 0 && jp.plat < plats.Count
                    && Mathf.Abs(Vector3.Dot(plats[jp.plat].PosAt(t + 0.45f) - pos, right)) > 1.4f
                    && ai.waitT < 4f;
                if (wait && dist < 3.2f)
                {
                    ai.waitT += dt;
                    // Within 1.2 of the flag it backs up at 30% input; otherwise it holds still.
                    inp.move = dist < 1.2f ? -Flat(tangent).normalized * 0.3f : Vector3.zero;
                }
                else if (dist <= takeoff && r.grounded)
                {
                    // Jumping consumes the flag, clears the per-flag jitter and wait state, and
                    // arms a double jump if the flag asks for one.
                    inp.jump = true;
                    ai.lastFlag = flag;
                    ai.jitter = 0f;
                    ai.waitT = 0f;
                    ai.dblPending = (jp.fl & PDouble) != 0;
                }
            }
            // The second jump fires once airborne and rising slower than 1.5, that is, near the
            // apex.
            if (ai.dblPending && !r.grounded && r.vy < 1.5f)
            {
                inp.jump = true;
                ai.dblPending = false;
            }

            // Hazard checks run every 0.08 s, with a chance of 0.3 + 0.65 × skill: 30% at skill 0
            // and 95% at skill 1.
            ai.thinkT -= dt;
            if (ai.thinkT <= 0f)
            {
                ai.thinkT = 0.08f;
                if (rng.NextDouble() < 0.3 + 0.65 * ai.skill)
                    BotAvoid(r, ai, pos, right, t, ref inp);
            }
            // Bracing overrides all movement, dodges included, for its short timer.
            if (ai.braceT > 0f)
            {
                ai.braceT -= dt;
                inp.move = Vector3.zero;
            }

            // A dash is considered twice a second, only when grounded, with at least one boost and
            // no jump flag pending. The chance runs from 15% at skill 0 to 50% at skill 1.
            ai.dashT -= dt;
            if (ai.dashT <= 0f)
            {
                ai.dashT = 0.5f;
                if (r.boost >= 1f && flag < 0 && r.grounded && rng.NextDouble() < 0.15 + 0.35 * ai.skill)
                    inp.dash = true;
            }

            // A negative useDelay means no delay has been rolled. Skill scales it, so at skill 0.5
            // the delay is 0.6–3.1 s. If BotWantsItem declines, the delay stays negative and a
            // fresh delay is rolled next tick.
            if (r.item0 >= 0 && r.rollT <= 0f)
            {
                if (ai.useDelay < 0f)
                    ai.useDelay = (0.6f + (float)rng.NextDouble() * 2.5f) / (0.5f + ai.skill);
                ai.useDelay -= dt;
                if (ai.useDelay <= 0f && BotWantsItem(r, r.item0, flag >= 0 ? pts[flag].d - r.progress : 99f, ai.useDelay < -6f))
                {
                    inp.use = true;
                    ai.useDelay = -1f;
                }
            }
            // Jump stays held for the whole airtime, so the bot never cuts a jump short.
            inp.jumpHeld = inp.jump || !r.grounded;
            return inp;
        }

        /// <summary>
        /// Probes two future points: where the bot will be in 0.3 s at its current velocity, and
        /// 2.4 units along its heading checked 0.45 s ahead. Only the first hazard that hits is
        /// handled. The bot jumps a jumpable hazard, sidesteps 2.4 toward a free side, or braces
        /// for 0.22 s if both sides are blocked.
        /// </summary>
        void BotAvoid(Runner r, Bot b, Vector3 pos, Vector3 right, float t, ref RIn inp)
        {
            Vector3 vel = Flat(r.hv);
            // Below speed 1 the velocity direction is noise, so the facing yaw is used instead.
            Vector3 heading = vel.sqrMagnitude > 1f ? vel.normalized : Fwd(r.yaw);
            Vector3 near = pos + vel * 0.3f;
            Vector3 far = pos + heading * 2.4f;
            for (int i = 0; i < hazards.Count; i++)
            {
                Hazard hz = hazards[i];
                // Skips hazards more than their reach plus 8 away, before any per-hazard hit test.
                if ((hz.c - pos).sqrMagnitude > (hz.reach + 8f) * (hz.reach + 8f)) continue;
                Vector3 push;
                float strength;
                bool hitNear = hz.Hits(near, t + 0.3f, out push, out strength);
                bool hitFar = !hitNear && hz.Hits(far, t + 0.45f, out push, out strength);
                if (!hitNear && !hitFar) continue;
                if (hz.jumpable)
                {
                    // Jumpable hazards are only jumped when the near probe hits while grounded; a
                    // far hit alone is ignored.
                    if (hitNear && r.grounded) inp.jump = true;
                    return;
                }
                for (int k = 0; k < 2; k++)
                {
                    // The first side tried matches the bot's lane sign: a lane of 0 or more tries
                    // +2.4 first, then -2.4.
                    float off = (k == 0 ? 1f : -1f) * (b.lane >= 0f ? 2.4f : -2.4f);
                    if (!hz.Hits(near + right * off, t + 0.3f, out push, out strength)
                        && !hz.Hits(far + right * off, t + 0.45f, out push, out strength))
                    {
                        b.dodgeX = off;
                        b.dodgeT = 0.6f;
                        return;
                    }
                }
                b.braceT = 0.22f;
                return;
            }
        }

        bool BotWantsItem(Runner r, int it, float jumpAhead, bool impatient)
        {
            // The impatient flag skips every per-item rule.
            if (impatient) return true;
            Runner ahead = RunnerAhead(r);
            // 999 when nobody is ahead, which fails every gap test below.
            float gap = ahead != null ? ahead.progress - r.progress : 999f;
            switch (it)
            {
                // Turbo is used only when the next jump flag is more than 10 away; BotThink passes
                // 99 when there is none.
                case ItTurbo: return jumpAhead > 10f;
                case ItBolha: return true;
                case ItRaio: return r.place > 1;
                // Jelly is used only when some unfinished runner trails by less than 14.
                case ItGeleia:
                    for (int i = 0; i < runners.Count; i++)
                    {
                        Runner o = runners[i];
                        float behind = r.progress - o.progress;
                        if (o != r && !o.finished && behind > 0f && behind < 14f) return true;
                    }
                    return false;
                // The orb needs a target ahead within 45; the magnet wants a gap between 3 and 28.
                case ItOrbe: return ahead != null && gap < 45f;
                case ItIma: return ahead != null && gap > 3f && gap < 28f;
                case ItAsas: return jumpAhead < 6f;
                default: return true;
            }
        }

        /// <summary>
        /// A watchdog: any gain of more than 2 in progress resets it. Six seconds without one
        /// triggers a respawn. From the second stuck respawn on, the checkpoint also advances, but
        /// never to the last index: with cpCount 5, cp stops at 3.
        /// </summary>
        void BotStuck(Runner r, float dt)
        {
            if (r.finished || r.respawnT > 0f) return;
            if (r.progress - r.stuckProg > 2f)
            {
                r.stuckProg = r.progress;
                r.stuckT = 0f;
                return;
            }
            r.stuckT += dt;
            if (r.stuckT < 6f) return;
            r.stuckCount++;
            if (r.stuckCount >= 2 && r.cp + 1 < cpCount - 1) r.cp++;
            Respawn(r, false);
        }

        // ---- camera ------------------------------------------------------------------------------
        void BeginRaceCamera()
        {
            // Turns the shared rig off and empties it so it does not also move the camera while
            // the race camera runs.
            CameraRig rig = CameraRig.I;
            if (rig != null)
            {
                rig.showcase = false;
                rig.follow = null;
                rig.targets.Clear();
                rig.enabled = false;
            }
            if (cam != null)
            {
                // Kept so EndRaceCamera can restore the pre-race field of view.
                savedFov = cam.fieldOfView;
                fovNow = FovBase;
            }
            camOn = true;
        }

        void EndRaceCamera()
        {
            camOn = false;
            cursorFree = false;
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            CameraRig rig = CameraRig.I;
            if (rig != null)
            {
                rig.enabled = true;
                rig.follow = null;
                rig.targets.Clear();
                rig.fovBoost = 0f;
            }
            // Restores only a positive saved FOV, so a camera never set up by BeginRaceCamera is
            // left alone.
            if (cam != null && savedFov > 0f) cam.fieldOfView = savedFov;
            ResetRegionWeather();
        }

        Vector3 MenuFocus
        {
            // 8 units ahead of the start along its facing and 1.5 up: the point the menu orbit
            // circles.
            get { return startPos + Fwd(startYaw) * 8f + Vector3.up * 1.5f; }
        }

        void MenuCamera(bool snap)
        {
            menuT = 0f;
            camSnap = snap;
        }

        void BeginFollowCamera(bool snap)
        {
            camYaw = startYaw;
            camPitch = 13f;
            camSnap = snap;
            // A very old mouse time lets speed-based auto-follow start at once, since it waits 0.8
            // s after mouse input.
            lastMouseT = -99f;
        }

        void SnapCameraBehind()
        {
            if (me != null) camYaw = me.yaw;
            camSnap = true;
        }

        Runner CamTarget
        {
            // Falls back to the leader when there is no local runner or its object is gone.
            get { return me == null || me.go == null ? Leader : me; }
        }

        void UpdateFollowCamera(float dt)
        {
            if (cam == null || !camOn) return;

            bool racing = st == St.Race && !paused && Application.isFocused;
            if (st == St.Race && !paused && InputUtil.KeyDown(AVKey.Alt)) cursorFree = !cursorFree;
            // The mouse is locked only while actually racing and focused, from RaceT -4 onward,
            // unless Alt has toggled a free cursor.
            bool lockMouse = racing && !cursorFree && RaceT > -4f;
            CursorLockMode lockMode = lockMouse ? CursorLockMode.Locked : CursorLockMode.None;
            if (Cursor.lockState != lockMode) Cursor.lockState = lockMode;
            Cursor.visible = !lockMouse;

            // Outside Race and Results there is no target, so the menu orbit below runs.
            Runner target = st == St.Race || st == St.Results ? CamTarget : null;
            if (target == null || target.go == null)
            {
                menuT += dt;
                // Swings ±28° around the direction facing back at the start, one cycle about every
                // 52 s (2π / 0.12), at a distance of 20.
                float orbit = startYaw + 180f + 28f * Mathf.Sin(menuT * 0.12f);
                Quaternion menuRot = Quaternion.Euler(16f, orbit + 180f, 0f);
                Vector3 focus = MenuFocus;
                if (camSnap)
                {
                    camFocus = focus;
                    camSnap = false;
                }
                // 1 - exp(-dt·k) gives frame-rate-independent smoothing: the same fraction of the
                // gap closes per second at any frame rate.
                camFocus = Vector3.Lerp(camFocus, focus, 1f - Mathf.Exp(-dt * 3f));
                cam.transform.SetPositionAndRotation(camFocus - menuRot * Vector3.forward * 20f, menuRot);
                fovNow = Mathf.Lerp(fovNow, FovBase, 1f - Mathf.Exp(-dt * 3f));
                cam.fieldOfView = fovNow;
                CameraRig.I?.SnapTo(camFocus, 20f);
                return;
            }

            if (lockMouse)
            {
                // A locked cursor uses lower sensitivity than right- or middle-drag. Tiny deltas
                // (under 2 pixels) do not postpone auto-follow.
                Vector2 md = InputUtil.MouseDelta();
                camYaw += md.x * 0.11f;
                camPitch = Mathf.Clamp(camPitch - md.y * 0.08f, -6f, 55f);
                if (md.sqrMagnitude > 4f) lastMouseT = Time.unscaledTime;
            }
            else if (st == St.Race && !paused && (InputUtil.MouseHeld(1) || InputUtil.MouseHeld(2)))
            {
                Vector2 md = InputUtil.MouseDelta();
                camYaw += md.x * 0.2f;
                camPitch = Mathf.Clamp(camPitch - md.y * 0.15f, -6f, 55f);
                lastMouseT = Time.unscaledTime;
            }
            if (st == St.Race && !paused)
            {
                float scroll = InputUtil.Scroll();
                // Scrolling zooms between 4 and 11 units.
                if (Mathf.Abs(scroll) > 0.01f) camDist = Mathf.Clamp(camDist - scroll * 0.8f, 4f, 11f);
            }

            if (target.finished || st == St.Results)
            {
                // Finished runners and the results screen get a slow 14°/s orbit.
                camYaw += dt * 14f;
            }
            else if (Time.unscaledTime - lastMouseT > 0.8f && target.animSpeed > 3f)
            {
                // Auto-follow engages above speed 3, and its rate rises from 0.8 to 3.2 per second
                // as speed goes from 3 to 11.
                float follow = Mathf.Clamp01((target.animSpeed - 3f) / 8f);
                camYaw = Mathf.LerpAngle(camYaw, target.yaw, 1f - Mathf.Exp(-dt * (0.8f + 2.4f * follow)));
            }

            Vector3 want = target.Pos + Vector3.up * CamHeight;
            // Jumps straight to the target when more than 20 units away (400 squared), for example
            // after a respawn, instead of sweeping across the track.
            if (camSnap || (camFocus - want).sqrMagnitude > 400f)
            {
                camFocus = want;
                camSnap = false;
            }
            // Vertical follow is slower than horizontal, so jumps move the view less than running
            // does.
            float kFlat = 1f - Mathf.Exp(-dt * 16f);
            float kUp = 1f - Mathf.Exp(-dt * 9f);
            camFocus = new Vector3(Mathf.Lerp(camFocus.x, want.x, kFlat), Mathf.Lerp(camFocus.y, want.y, kUp), Mathf.Lerp(camFocus.z, want.z, kFlat));

            Quaternion rot = Quaternion.Euler(camPitch, camYaw, 0f);
            Vector3 camPos = CamCollide(camFocus, camFocus - rot * Vector3.forward * camDist);
            if (Fx.I != null && Fx.I.shake > 0f && CameraPrefs.Shake)
            {
                float s = Fx.I.shake * 0.06f;
                camPos += new Vector3(UnityEngine.Random.Range(-s, s), UnityEngine.Random.Range(-s, s), UnityEngine.Random.Range(-s, s));
            }
            cam.transform.SetPositionAndRotation(camPos, rot);

            // The FOV widens with speed: at 17, (17 - 10.5 + 1) / 8 ≈ 0.94 adds about 15° to 62,
            // plus 4° more with FFast.
            float wantFov = FovBase + Mathf.Clamp01((target.animSpeed - RunSpeed + 1f) / 8f) * FovKick + ((target.flags & FFast) != 0 ? 4f : 0f);
            fovNow = Mathf.Lerp(fovNow, wantFov, 1f - Mathf.Exp(-dt * 4f));
            cam.fieldOfView = fovNow;
            CameraRig.I?.SnapTo(camFocus, camDist);
        }

        /// <summary>
        /// Sphere-casts with radius 0.3 from the focus toward the wanted spot and pulls the camera
        /// to 0.25 short of the nearest hit, never closer than 0.8. Triggers, CharacterControllers
        /// and zero-distance hits are ignored.
        /// </summary>
        Vector3 CamCollide(Vector3 focus, Vector3 pos)
        {
            Vector3 offset = pos - focus;
            float dist = offset.magnitude;
            if (dist < 0.3f) return pos;
            Vector3 dir = offset / dist;
            int hits = Physics.SphereCastNonAlloc(focus, 0.3f, dir, camHits, dist, -1, QueryTriggerInteraction.Ignore);
            float nearest = dist;
            for (int i = 0; i < hits; i++)
            {
                RaycastHit h = camHits[i];
                if (h.collider == null || h.collider is CharacterController || h.distance <= 0f) continue;
                if (h.distance < nearest) nearest = h.distance;
            }
            if (nearest >= dist) return pos;
            return focus + dir * Mathf.Max(0.8f, nearest - 0.25f);
        }

        // ---- minimap -----------------------------------------------------------------------------
        void BuildMinimap()
        {
            // Bounds are made square, padded by 20 and centred, so the track keeps its aspect and
            // never touches the border.
            if (ptCount < 2) return;
            miniMin = new Vector2(float.MaxValue, float.MaxValue);
            miniMax = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < ptCount; i++)
            {
                Vector3 p = pts[i].p;
                miniMin = Vector2.Min(miniMin, new Vector2(p.x, p.z));
                miniMax = Vector2.Max(miniMax, new Vector2(p.x, p.z));
            }
            float size = Mathf.Max(miniMax.x - miniMin.x, miniMax.y - miniMin.y) + 20f;
            Vector2 mid = (miniMin + miniMax) * 0.5f;
            miniMin = mid - Vector2.one * size * 0.5f;
            miniMax = mid + Vector2.one * size * 0.5f;

            if (miniTex == null)
            {
                miniTex = new Texture2D(MiniSize, MiniSize, TextureFormat.RGBA32, false);
                miniTex.filterMode = FilterMode.Bilinear;
                miniTex.wrapMode = TextureWrapMode.Clamp;
                miniTex.hideFlags = HideFlags.HideAndDontSave;
            }

            // A fresh, fully transparent buffer for each build, since pixels with alpha 0 mark
            // empty space.
            Color32[] px = new Color32[MiniSize * MiniSize];
            Color32 line = new Color32(255, 255, 255, 210);
            Color32 edge = new Color32(0, 0, 0, 120);
            for (int i = 0; i < ptCount - 1; i++)
            {
                Vector2 a = MiniUV(pts[i].p);
                Vector2 b = MiniUV(pts[i + 1].p);
                // About one sample per texture pixel along each segment, plus one, so the stroke
                // has no gaps.
                int steps = Mathf.CeilToInt(Vector2.Distance(a, b) * MiniSize) + 1;
                for (int s = 0; s <= steps; s++)
                {
                    Vector2 uv = Vector2.Lerp(a, b, (float)s / steps);
                    int cx = Mathf.RoundToInt(uv.x * (MiniSize - 1));
                    int cy = Mathf.RoundToInt(uv.y * (MiniSize - 1));
                    // Stamps a 5×5 block: the inner 3×3 is the white line, and the outer ring is a
                    // dark edge written only onto empty pixels, so it never covers the line.
                    for (int dy = -2; dy <= 2; dy++)
                    {
                        for (int dx = -2; dx <= 2; dx++)
                        {
                            int x = cx + dx, y = cy + dy;
                            if (x < 0 || y < 0 || x >= MiniSize || y >= MiniSize) continue;
                            int k = y * MiniSize + x;
                            if (Mathf.Abs(dx) <= 1 && Mathf.Abs(dy) <= 1) px[k] = line;
                            else if (px[k].a == 0) px[k] = edge;
                        }
                    }
                }
            }
            miniTex.SetPixels32(px);
            miniTex.Apply();
        }

        Vector2 MiniUV(Vector3 p)
        {
            // Maps world XZ to 0–1 texture coordinates; InverseLerp clamps points outside the
            // bounds.
            return new Vector2(Mathf.InverseLerp(miniMin.x, miniMax.x, p.x), Mathf.InverseLerp(miniMin.y, miniMax.y, p.z));
        }

        // ---- ghost -------------------------------------------------------------------------------
        void RecordGhost(float t)
        {
            // Samples at most every 0.1 s (10 Hz), only between the start and the local runner's
            // finish.
            if (me == null || t < 0f || me.finished || t < ghostRecT) return;
            ghostRecT = t + 0.1f;
            ghostRec.Add(new GFrame { t = t, p = me.Pos, yaw = me.yaw, anim = me.anim });
        }

        void SaveGhost(int track)
        {
            if (ghostRec.Count < 2 || me == null) return;
            // Adds a closing frame at the finish time with the win animation, so playback ends on
            // it.
            ghostRec.Add(new GFrame { t = me.finishTime, p = me.Pos, yaw = me.yaw, anim = AnimWin });
            try
            {
                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter w = new BinaryWriter(ms))
                {
                    w.Write(GhostVersion);
                    w.Write((byte)me.ch);
                    // An empty string marks a missing look; LoadGhost then builds one from the
                    // character.
                    w.Write(me.look != null ? JsonUtility.ToJson(me.look) : "");
                    w.Write(ghostRec.Count);
                    foreach (GFrame f in ghostRec)
                    {
                        w.Write(f.t);
                        w.Write(f.p.x);
                        w.Write(f.p.y);
                        w.Write(f.p.z);
                        // Yaw is wrapped to [0, 360) and stored in tenths, so 359.9 becomes 3599,
                        // which fits in an int16 at 0.1° precision.
                        w.Write((short)Mathf.RoundToInt(Mathf.Repeat(f.yaw, 360f) * 10f));
                        w.Write(f.anim);
                    }
                    w.Flush();
                    // Base64-encoded because PlayerPrefs stores strings, under one key per track.
                    PlayerPrefs.SetString(PrefGhost + track, Convert.ToBase64String(ms.ToArray()));
                    PlayerPrefs.Save();
                }
            }
            catch (Exception e)
            {
                // Any write failure is only logged; the previously saved ghost stays as it was.
                Debug.LogWarning("[Corrida] fantasma: " + e.Message);
            }
        }

        void LoadGhost(int track)
        {
            // Cleared first, so every early return below leaves the track with no ghost.
            ClearGhost();
            string data = PlayerPrefs.GetString(PrefGhost + track, "");
            if (string.IsNullOrEmpty(data)) return;
            try
            {
                using (BinaryReader rd = new BinaryReader(new MemoryStream(Convert.FromBase64String(data))))
                {
                    if (rd.ReadByte() != GhostVersion) return;
                    ghostChar = rd.ReadByte();
                    ghostLookJson = rd.ReadString();
                    int count = rd.ReadInt32();
                    // Rejects counts outside 2–20000 before allocating; at 10 Hz, 20000 frames is
                    // about 33 minutes.
                    if (count < 2 || count > 20000) return;
                    ghostPlay = new GFrame[count];
                    for (int i = 0; i < count; i++)
                    {
                        float time = rd.ReadSingle();
                        Vector3 p = new Vector3(rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle());
                        float yaw = rd.ReadInt16() / 10f;
                        byte anim = rd.ReadByte();
                        ghostPlay[i] = new GFrame { t = time, p = p, yaw = yaw, anim = anim };
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Corrida] fantasma salvo inválido: " + e.Message);
                // A partly read frame array is dropped so a truncated save never plays.
                ghostPlay = null;
                return;
            }

            CharacterLook look = null;
            if (!string.IsNullOrEmpty(ghostLookJson))
            {
                try { look = JsonUtility.FromJson<CharacterLook>(ghostLookJson); }
                catch { look = null; }
            }
            // Falls back to the character's default look when the JSON is missing or unreadable.
            if (look == null) look = CharDef(ghostChar).NewLook();
            // Overrides the outfit and accent colours so the ghost is visibly distinct from live
            // runners.
            look.outfitO = new Color(0.78f, 0.9f, 1f);
            look.accentO = new Color(1f, 1f, 1f);
            ghost = SpawnRunner(7, "Seu recorde", ghostChar, false, false, true, look, false);
            ghostIdx = 0;
        }
    }
}
