/*
 * Reads the local player's input and decides each bot's actions for the arena duel, and both
 * produce the same DIn record. ReadInput updates the look angles every frame, then fills in move,
 * jump, attack, guard, reload, slot, swap and dash, with ReadDash turning fresh direction presses
 * into double-tap dashes. BeginDuelCamera and EndDuelCamera pass the camera between the shared
 * CameraRig and this mode, saving and restoring field of view and near clip. BotThink ticks
 * per-bot timers, picks a target through PickBotTarget, turns its aim toward that target at a
 * limited speed, and moves toward it or along nav nodes given by NextPathPoint.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Duelo Arcano — duelo de arena em 3ª pessoa, local ou em rede, com bots.</summary>
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        // ---------------- look / tap state --------------------------------------------
        float lookYaw, lookPitch, kickPitch;
        float idleT;
        /// <summary>
        /// Turns off the CameraRig and clears its follow and targets so it does not drive the
        /// camera during the duel. Saves the camera's field of view and near clip for EndDuelCamera
        /// to restore.
        /// </summary>
        private void BeginDuelCamera()
        {
            var r = CameraRig.I;
            if (r != null) { r.showcase = false; r.follow = null; r.targets.Clear(); r.enabled = false; }
            if (cam != null) { savedFov = cam.fieldOfView; savedNear = cam.nearClipPlane; fovNow = fovPref; }
            camOn = true; cursorFree = false; deathCam = false; pivotInit = false;
        }
        private void EndDuelCamera()
        {
            camOn = false; cursorFree = false;
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            var r = CameraRig.I;
            if (r != null) { r.enabled = true; r.follow = null; r.targets.Clear(); r.fovBoost = 0; }
            // The restore runs only for saved values above zero. Resetting them to -1 afterwards
            // means a second call without a new BeginDuelCamera leaves the camera as it is.
            if (cam != null) { if (savedFov > 0) cam.fieldOfView = savedFov; if (savedNear > 0) cam.nearClipPlane = savedNear; }
            savedFov = savedNear = -1;
        }
        bool ExtPaused => minigame && MgRunner.I != null && MgRunner.I.Paused;
        /// <summary>
        /// Mouse look and the mouse buttons depend on this. It holds only while playing with no
        /// pause, no open loadout, no external minigame pause, no Alt-freed cursor, and the window
        /// focused.
        /// </summary>
        bool CursorLocked => camOn && st == St.Play && !paused && !loadoutOpen && !cursorFree && !ExtPaused && Application.isFocused;
        private DIn ReadInput()
        {
            var i = new DIn();
            // A long frame hitch counts as 0.05 s, so a 0.3 s stall cannot swing the stick look by
            // six frames' worth.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);  // clamp na look (freeze de frame)
            // Look is updated before the early return, so pitch clamping and kick decay still run
            // while input is blocked.
            UpdateLook(dt);
            // Clearing the previous tap mask while blocked means a direction still held on resume
            // counts as a new press.
            if (st != St.Play || paused || loadoutOpen || ExtPaused || me == null) { tapPrevMask = 0; return i; }
            i.move = InputUtil.WASD();
            i.jump = InputUtil.KeyDown(AVKey.Space) || InputUtil.PadDown(InputUtil.PadBtn.South);
            bool locked = CursorLocked;
            // && binds tighter than ||, so the mouse button needs the locked cursor but the pad
            // trigger works either way. The same holds for attackDown and guard.
            i.attack = locked && InputUtil.MouseHeld(0) || InputUtil.PadHeld(InputUtil.PadBtn.R2);
            i.attackDown = locked && InputUtil.MouseDown(0) || InputUtil.PadDown(InputUtil.PadBtn.R2);
            i.guard = locked && InputUtil.MouseHeld(1) || InputUtil.PadHeld(InputUtil.PadBtn.L2);
            i.reload = InputUtil.KeyDown(AVKey.R) || InputUtil.PadDown(InputUtil.PadBtn.West);
            if (InputUtil.KeyDown(AVKey.Alpha1)) i.slot = 1;
            else if (InputUtil.KeyDown(AVKey.Alpha2)) i.slot = 2;
            i.swap = InputUtil.KeyDown(AVKey.Q) || InputUtil.PadDown(InputUtil.PadBtn.North);
            // The wheel counts as a swap only when the cursor is locked and the scroll passes the
            // 0.05 dead zone.
            if (locked && Mathf.Abs(InputUtil.Scroll()) > 0.05f) i.swap = true;
            ReadDash(ref i);
            return i;
        }
        // double-tap em direcção absoluta + shift / East — edge-detected a partir do move
        int tapPrevMask;
        /// <summary>
        /// Builds a 4-bit mask of keyboard directions pushed past 0.6, and keeps only the bits that
        /// were not set last frame. A second fresh press of the same bit within 0.25 s dashes that
        /// way. For example, W at t=1.00 records tapDir 0; release and press again at t=1.18 gives
        /// a dash up. After a dash tapDir becomes -1 and tapT -9, so a third tap starts a new pair.
        /// </summary>
        private void ReadDash(ref DIn i)
        {
            Vector2 m = i.move;
            int mask = 0;
            // With a pad active the mask stays 0, so no double-tap can fire and only Shift/East
            // dashes.
            if (!InputUtil.PadActive)                    // analógico é instantâneo, não tap
            {
                if (m.y >  0.6f) mask |= 1;  // W
                if (m.y < -0.6f) mask |= 2;  // S
                if (m.x < -0.6f) mask |= 4;  // A
                if (m.x >  0.6f) mask |= 8;  // D
            }
            int fresh = mask & ~tapPrevMask; tapPrevMask = mask;
            for (int b = 0; b < 4; b++)
            {
                if ((fresh & (1 << b)) == 0) continue;
                if (tapDir == b && Time.unscaledTime - tapT < 0.25f)
                {
                    i.dash = true;
                    i.dashDir = b == 0 ? Vector2.up : b == 1 ? Vector2.down : b == 2 ? Vector2.left : Vector2.right;
                    tapDir = -1; tapT = -9;
                }
                else { tapDir = b; tapT = Time.unscaledTime; }
            }
            if (!i.dash && (InputUtil.KeyDown(AVKey.Shift) || InputUtil.PadDown(InputUtil.PadBtn.East)))
            {
                i.dash = true;
                // Dashes along the current move, or straight forward when the move is near zero
                // (squared length 0.05 or less).
                i.dashDir = m.sqrMagnitude > 0.05f ? m.normalized : Vector2.up;
            }
        }
        private void UpdateLook(float dt)
        {
            // Alt toggles cursorFree, which drops CursorLocked and frees the mouse without
            // pausing.
            if (st == St.Play && !paused && InputUtil.KeyDown(AVKey.Alt)) cursorFree = !cursorFree;
            if (st == St.Play && !paused && !loadoutOpen && !ExtPaused)
            {
                if (CursorLocked)
                {
                    var d = InputUtil.MouseDelta();
                    // Mouse delta is scaled by 0.1 times sensitivity, and invertY flips the pitch
                    // sign.
                    lookYaw += d.x * 0.1f * sens;
                    lookPitch -= d.y * 0.1f * sens * (invertY ? -1f : 1f);
                }
                Vector2 p = InputUtil.PadLook();
                if (p.sqrMagnitude > 0f)                    // stick direito
                {
                    // When crossEnemy is set, stick speed drops to 60%. At full deflection and
                    // sensitivity 1 the stick turns 250 deg/s in yaw and 170 deg/s in pitch, or
                    // 150 and 102 on an enemy.
                    float aim = crossEnemy ? 0.6f : 1f;     // magnetismo: stick suave em inimigo
                    lookYaw += p.x * 250f * sens * aim * dt;
                    lookPitch -= p.y * 170f * sens * aim * dt * (invertY ? -1f : 1f);
                }
            }
            // Pitch stays within -70..78 degrees even outside play, so stored look never drifts
            // past the limits.
            lookPitch = Mathf.Clamp(lookPitch, -70f, 78f);
            // coice procedural amortecido
            kickPitch = Mathf.MoveTowards(kickPitch, 0f, dt * (6f + kickPitch * 4f));
            // The kick decays toward zero at 6 + 4·kick deg/s, so larger kicks fall faster; a 5°
            // kick shrinks at 26 deg/s. The duelist gets look minus kick, clamped to the wider
            // -80..85 so the kick can push past the look limits. Nothing is written while dead.
            if (me != null && me.alive)
            {
                me.yaw = lookYaw;
                me.pitch = Mathf.Clamp(lookPitch - kickPitch, -80f, 85f);
            }
        }
        private void UpdateLookOnly()
        {
            UpdateLook(Mathf.Min(Time.unscaledDeltaTime, 0.05f));
        }
        /// <summary>
        /// Switches to the death camera and zeroes every kick, dip, FOV and punch term, so no shake
        /// carries into the death view.
        /// </summary>
        private void OnMyDeath()
        {
            deathCam = true;
            kickPitch = 0; camDip = camDipV = 0; fovKick = 0; camPunch = camPunchV = 0;
            Sfx.Play(Snd.Gong, 0.35f, 0.7f, 0f);
        }
        // ---------------- camera -----------------------------------------------------
        Vector3 CamPos => cam != null ? cam.transform.position : camPosNow;
        // mola amortecida
        private static void Spring(ref float x, ref float v, float target, float k, float damp, float dt)
        {
            // Semi-implicit Euler: velocity updates first, then position uses the new velocity.
            // With x=0, v=0, target=1, k=100, damp=10, dt=0.01 this gives v=1 and x=0.01.
            v += (-(x - target) * k - v * damp) * dt; x += v * dt;
        }
        float camRoll;
        bool camOn, cursorFree, deathCam;
        float camDip, camDipV, fovKick, camPunch, camPunchV;
        Vector3 deathCamFrom, pivotNow, camPosNow;
        bool pivotInit;

        // ---------------- mira + magnetismo ------------------------------------------
        Duelist crossTarget; bool crossEnemy;
        /// <summary>
        /// Without a camera it returns false, with origin zero and direction forward, so callers
        /// still get defined values.
        /// </summary>
        private bool CamRay(out Vector3 o, out Vector3 d)
        {
            o = Vector3.zero; d = Vector3.forward;
            if (cam == null) return false;
            o = cam.transform.position; d = cam.transform.forward; return true;
        }

        // ---- arma: espingarda recarrega por casquilho ----
        const int WKatana = 0, WDaggers = 1, WShotgun = 2, WFall = -1;
        /// <summary>
        /// A full shot is nine pellets of 8 damage, 72 in total.
        /// </summary>
        const int ShotgunMag = 6, Pellets = 9; const float PelletDmg = 8f;
        const float PumpTime = 0.85f, SwapTime = 0.26f, CancelWindow = 0.50f, ReloadShell = 0.42f;
        const float ShotRange = 45f, ShotSpread = 5.2f;

        // ---------------- melee ------------------------------------------------------
        const float LungeLen = 0.62f;      // investida curta
        const float PerfectGuard = 0.24f;  // janela de parry perfeito
        const float CounterDmg = 14f;      // dano do contra-ataque
        static Material tracerMat;
        const float StandH = 1.8f, BodyR = 0.38f, MaxHp = 100f;
        const float RunSpeed = 8.4f, BackSpeed = 6.8f;
        const float JumpV = 8.6f, DoubleJumpV = 8.1f, Gravity = 24f;
        const float InterpDelay = 0.10f;
        const float DashSpeed = 19f, DashEnd = 7f, DashLen = 0.30f, DashCd = 0.42f;
        const float AirDashSpeed = 16.5f, AirDashLen = 0.24f;

        // ---------------- movement ---------------------------------------------------
        const float WallRunSpeed = 10.5f, WallRunMax = 1.05f, WallGravity = 7.5f;
        const float WallClimbV = 8.6f, WallClimbMax = 0.42f, WallKickOut = 7.8f, WallKickUp = 9.2f;
        const float FlipTime = 0.42f;
        const float LungeSpeed = 15f, LungeDrop = 11f;
        /// <summary>
        /// Each flag is a single distinct bit, up to bit 14 (16384), so the whole set fits in one
        /// ushort.
        /// </summary>
        const ushort FGround = 1, FGuard = 2, FDash = 4, FWall = 8, FAlive = 16, FGun = 32,
            FDaggers = 64, FAtk = 128, FAirAtk = 256, FStun = 512, FReload = 1024, FFlip = 2048,
            FWallRight = 4096, FClimb = 8192, FDashAir = 16384;

        // ---------------- modes ------------------------------------------------------
        bool hallMode;

        // ---------------- minijogo ---------------------------------------------------
        bool minigame; System.Action<DuelMiniResult> miniDone;

        // ---------------- feedback ---------------------------------------------------
        float hitMarkT, hurtT;
        float cancelShowT; bool hitMarkKill;
        bool loadoutOpen;

        // ---------------- maps (2) ---------------------------------------------------
        public const int MapCount = 2;
        Transform mapRoot, colRoot;
        System.Random mr;
        bool noShadow;
        Vector3 mapCenter, mapMin, mapMax;
        MapTheme theme;
        static Material dLit, dGlow;
        float emberT;

        // ---------------- nav --------------------------------------------------------
        const float NavStep = 3f;
        bool navReady; Coroutine navCo; int searchId;
        const float LvB = -9f, LvU = 11f, LvR = 22f;

        // ---------------- singleton + lifecycle --------------------------------------
        public static DuelMode I;
        public const string DisplayName = "Duelo Arcano";
        public Action onExit;

        St st;
        bool running, paused;
        Transform root;
        Camera cam;

        public const int MaxDuelists = 8;
        public const int MaxTeams = 4;
        /// <summary>
        /// Values for the game field: free-for-all, team deathmatch and duel.
        /// </summary>
        const int GFfa = 0, GTdm = 1, GDuel = 2;
        const float CountdownLen = 4f, ResultsWait = 12f;
        // ronda: intro → jogo → outro
        const float RoundIntroLen = 3.2f, RoundOutroLen = 3.2f, RoundTime = 99f;
        int game, mapId;
        float matchT;
        bool matchOver;
        float resultsAt;
        Duelist me;                           // piloto local
        int roundPhase = RPlay; float roundT; // ronda actual
        bool invertY; int prefMelee = -1;
        const string PrefSens = "Obsanix.Duel.Sens", PrefFov = "Obsanix.Duel.Fov",
            PrefInv = "Obsanix.Duel.InvY", PrefMelee = "Obsanix.Duel.Melee";
        string toast;
        Color toastC;
        float toastUntil, toastStart;

        // ---------------- protocolo --------------------------------------------------
        const int NetProto = 1;
        const int MaxNetMsg = 16000;
        const float NetRate = 0.05f;
        /// <summary>
        /// The reliable fragmented channel can carry messages larger than one packet in order. The
        /// unreliable sequenced channel drops packets that arrive after newer ones, which suits the
        /// frequent state updates.
        /// </summary>
        const NetworkDelivery Rel = NetworkDelivery.ReliableFragmentedSequenced;
        const NetworkDelivery Fast = NetworkDelivery.UnreliableSequenced;
        const string MHello = "dua.hello", MStart = "dua.start", MState = "dua.st", MStates = "dua.sts",
            MShot = "dua.shot", MClaim = "dua.claim", MHit = "dua.hit", MKill = "dua.kill",
            MSpawn = "dua.spawn", MFell = "dua.fell", MInfo = "dua.info", MRound = "dua.round", MEnd = "dua.end", MToLobby = "dua.lobby", MGone = "dua.gone";

        // ---------------- rede -------------------------------------------------------
        NetRole netRole;
        NetworkManager nm;
        bool netHandlers;
        ulong myNetId;
        string netDropMsg;
        float netStateT, netInfoT;
        bool hallStarted; float hallWaitT, hallHelloT; byte[] hallStartData;
        List<SeatDef> startDefs;

        // ---------------- bots -------------------------------------------------------
        // A IA escreve o mesmo DIn que o jogador.
        DIn BotThink(Duelist s, float dt)
        {
            // Returns empty input when the duelist has no bot brain, play is not allowed, or it is
            // stunned, so it stands still.
            DIn i = new DIn();
            DBot b = s.ai;
            if (b == null || !CanPlay || s.stunT > 0f) return i;
            float sk = s.skill;

            // 1) alvo
            b.thinkT -= dt;
            b.repathT -= dt;
            b.strafeT -= dt; b.guardT -= dt; b.aimT -= dt; b.comboT -= dt; b.wanderT -= dt; b.actT -= dt;
            if (b.thinkT <= 0f)
            {
                // Retargets every 0.35 s at skill 1 and every 0.6 s at skill 0.
                b.thinkT = 0.35f + (1f - sk) * 0.25f;
                b.target = PickBotTarget(s);
            }
            Duelist t = BySeat(b.target);
            // A dead target is dropped here so the rest of the method treats it as having no
            // target.
            if (t != null && !t.alive) { t = null; b.target = -1; }

            // Sight is tested from 0.3 m above the bot's chest to the target's chest.
            bool sees = t != null && LineClear(s.Chest + Vector3.up * 0.3f, t.Chest);
            float dist = t != null ? Vector3.Distance(s.pos, t.pos) : 999f;

            // 2) mira — yaw limitado pela velocidade de virar + imprecisão
            Vector3 aimAt;
            if (b.aimT <= 0f)
            {
                // The aim error offset is rerolled every 0.6 s at skill 0 down to every 0.25 s at
                // skill 1. Its radius goes from 0.9 to 0.12.
                b.aimT = Mathf.Lerp(0.6f, 0.25f, sk);
                float err = Mathf.Lerp(0.9f, 0.12f, sk);
                b.aimErr = UnityEngine.Random.insideUnitSphere * err;
            }
            if (t != null && sees)
            {
                Vector3 lead = Combat.Flat(t.vel) * Mathf.Lerp(0.02f, 0.12f, sk);
                // Leads by flat velocity times 0.02..0.12 s. The error scales with distance/10,
                // clamped to 0.4..2, so at 30 m it is doubled and at 2 m it is 0.4×.
                aimAt = t.Chest + lead + b.aimErr * Mathf.Clamp(dist / 10f, 0.4f, 2f);
            }
            else aimAt = NextPathPoint(s, t) + Vector3.up * 1.2f;

            Vector3 toAim = aimAt - (s.pos + Vector3.up * 1.4f);
            if (toAim.sqrMagnitude > 0.01f)
            {
                // Yaw 0 faces +Z, and a target above gives a negative pitch.
                float wantYaw = Mathf.Atan2(toAim.x, toAim.z) * Mathf.Rad2Deg;
                float wantPitch = -Mathf.Atan2(toAim.y, Combat.Flat(toAim).magnitude) * Mathf.Rad2Deg;
                // At skill 0.5 this is 480 deg/s, or 9.6° in a 0.02 s frame. Pitch turns at 70% of
                // that.
                float turn = (220f + 520f * sk) * dt;           // graus/seg: 220..740
                s.yaw = Mathf.MoveTowardsAngle(s.yaw, wantYaw, turn);
                s.pitch = Mathf.MoveTowards(s.pitch, Mathf.Clamp(wantPitch, -70f, 75f), turn * 0.7f);
            }
            // With no usable aim direction the angle counts as 180°, which fails the shotgun fire
            // test below.
            float errAng = toAim.sqrMagnitude > 0.01f ? Vector3.Angle(s.Fwd, toAim) : 180f;

            // 3) movimento — aproxima-se com strafe; com a espingarda recua se estiver perto
            bool closing = t != null && sees && dist < 24f;
            Vector3 target;
            if (closing)
            {
                // Keeps 1.6 m in slot 0, otherwise 5 m. Only in slot 1 inside that distance does
                // the goal become the point mirrored away from the target, so the bot backs off.
                float keep = s.slot == 0 ? 1.6f : 5f;
                target = t.pos;
                if (dist < keep && s.slot == 1) target = s.pos - (t.pos - s.pos);
                if (b.strafeT <= 0f) { b.strafeT = UnityEngine.Random.Range(0.5f, 1.4f); b.strafeDir = UnityEngine.Random.value < 0.5f ? -1f : 1f; }
            }
            else target = NextPathPoint(s, t);
            Vector3 want = Combat.Flat(target - s.pos);
            Quaternion bodyR = Quaternion.Euler(0f, s.yaw, 0f);
            Vector3 bf = bodyR * Vector3.forward, br = bodyR * Vector3.right;
            // Projects the world direction onto the body axes: x is right and y is forward,
            // matching the player's WASD.
            if (want.sqrMagnitude > 0.04f) { want.Normalize(); i.move = new Vector2(Vector3.Dot(want, br), Vector3.Dot(want, bf)); }
            // Beyond 2.2 m a side strafe of 0.3..0.75 is added, scaled by skill.
            if (closing && dist > 2.2f) i.move.x += b.strafeDir * Mathf.Lerp(0.3f, 0.75f, sk);
            if (i.move.sqrMagnitude > 1f) i.move.Normalize();
            if (b.jumpHold > 0f) b.jumpHold -= dt;
            // salto — desnível até à meta ou preso no caminho
            float travel = Combat.Flat(s.pos - b.lastPos).magnitude;
            b.lastPos = s.pos;
            // Counts as stuck when pushing movement on the ground while covering less than 1.2
            // m/s. The timer winds down otherwise.
            if (i.move.sqrMagnitude > 0.3f && travel < 1.2f * dt && s.grounded) b.stuckT += dt; else b.stuckT = Mathf.Max(0f, b.stuckT - dt);
            float dy = target.y - s.pos.y;
            // A ground jump fires when the goal is over 0.65 m up or the bot has been stuck for
            // 0.35 s. The air jump needs airJumps still 0 and rising slower than 1.5 m/s.
            if (s.grounded && (dy > 0.65f || b.stuckT > 0.35f)) { i.jump = true; b.stuckT = 0f; b.jumpHold = 0.25f; }
            else if (!s.grounded && s.airJumps == 0 && s.vel.y < 1.5f && (dy > 1.2f || (closing && UnityEngine.Random.value < sk * dt * 1.2f))) i.jump = true;
            else if (closing && s.grounded && UnityEngine.Random.value < dt * (0.15f + sk * 0.45f)) i.jump = true;
            // On a wall the bot keeps pushing forward, and when closing it kicks off after
            // 0.45–0.85 s.
            if (s.wallT >= 0f) { i.move.y = 1f; if (s.wallT > 0.45f + UnityEngine.Random.value * 0.4f && closing) i.jump = true; }
            if (closing && s.dashCd <= 0f)
            {
                // Sidesteps when the target holds slot 1 and faces within 9° of the bot's chest
                // inside 16 m. The chance per second is 0.6 + 3.5·skill.
                if (t.slot == 1 && Vector3.Angle(t.Fwd, s.Chest - t.HeadC) < 9f && dist < 16f && UnityEngine.Random.value < dt * (0.6f + sk * 3.5f))
                { i.dash = true; i.dashDir = new Vector2(UnityEngine.Random.value < 0.5f ? -1f : 1f, 0f); }
                else if (dist > 6f && dist < 16f && UnityEngine.Random.value < dt * (DashLen + sk * 1.2f)) { i.dash = true; i.dashDir = Vector2.up; }
            }

            // sawAttack makes each enemy swing roll for a guard only once, and it clears when the
            // swing ends.
            if (closing && t.slot == 0 && t.Attacking && dist < 3.6f && !b.sawAttack)
            { b.sawAttack = true; if (UnityEngine.Random.value < 0.15f + sk * 0.6f) b.guardT = UnityEngine.Random.Range(0.25f, 0.45f); }
            if (t == null || !t.Attacking) b.sawAttack = false;
            // While guarding in slot 0 the bot returns early and does nothing else.
            if (b.guardT > 0f && s.slot == 0) { i.guard = true; return i; }
            // Combo 1 is set after a close slot-1 shot. Outside slot 1 the bot dashes in if
            // farther than 2.4 m, attacks, and enters combo 2 for 0.9 s.
            if (b.combo == 1)
            {
                if (s.slot == 1) i.slot = 1;
                else
                {
                    if (dist > 2.4f && s.dashCd <= 0f && s.dashT < 0f) { i.dash = true; i.dashDir = Vector2.up; }
                    i.attackDown = true; b.combo = 2; b.comboT = 0.9f;
                }
                return i;
            }
            // Combo 2 attacks with 60% odds per frame within 3 m. A bot above skill 0.6 with
            // shells switches to slot 2 beyond 4 m. The combo ends on timeout or with no target.
            if (b.combo == 2) { if (b.comboT <= 0f || t == null) b.combo = 0; else if (dist < 3f) i.attackDown = UnityEngine.Random.value < 0.6f; else if (s.shells > 0 && dist > 4f && sk > 0.6f && !s.Attacking) { i.slot = 2; b.combo = 0; } return i; }

            if (!closing)
            {
                // Reloads a partial magazine only when not engaging and no reload is already
                // running.
                if (s.slot == 1 && s.shells < ShotgunMag && s.reloadT < 0f) i.reload = true;
                return i;
            }
            if (s.slot == 1)
            {
                // Fires only when off cooldown and not swapping, within 18 m, aimed within 9°
                // (skill 0) to 4° (skill 1), and past the action delay.
                if (dist < 2.3f || s.shells == 0) i.slot = 1;
                else if (s.fireCd <= 0f && s.swapT <= 0f && dist < 18f && errAng < Mathf.Lerp(9f, 4f, sk)
                    && b.actT <= 0f)
                {
                    i.attackDown = true;
                    b.actT = Mathf.Lerp(0.5f, 0.15f, sk);
                    if (dist < 6.5f && UnityEngine.Random.value < 0.2f + sk * 0.75f) b.combo = 1;
                }
            }
            else
            {
                // Drops an air attack on a target within 6 m that is not more than 0.5 m above the
                // bot, while off the wall and airborne for over 0.2 s.
                if (!s.grounded && s.airT > 0.2f && dist < 6f && t.pos.y < s.pos.y + 0.5f && s.wallT < 0f && UnityEngine.Random.value < dt * (1f + sk * 3f))
                    i.attackDown = true;
                else if (dist < 2.8f) i.attackDown = b.actT <= 0f || s.Attacking;
                else if (dist > 4.5f && dist < LungeSpeed && s.shells > 0 && s.swapT <= 0f && !s.Attacking && UnityEngine.Random.value < dt * (0.8f + sk)) i.slot = 2;
                // The next attack delay is 0.45 s at skill 0 down to InterpDelay (0.10 s) at skill
                // 1.
                if (i.attackDown && !s.Attacking) b.actT = Mathf.Lerp(0.45f, InterpDelay, sk);
            }
            return i;
        }

        /// <summary>
        /// Returns the seat of the living enemy with the smallest weighted distance, or -1. A
        /// blocked line of sight multiplies the distance by 1.7 and spawn protection by 1.3. So a
        /// visible enemy at 20 m beats a hidden one at 13 m (22.1).
        /// </summary>
        int PickBotTarget(Duelist s)
        {
            int best = -1; float bs = float.MaxValue;
            for (int i = 0; i < duelists.Count; i++)
            {
                var d = duelists[i];
                if (d == s || !d.alive || !Enemy(s, d)) continue;
                float w = Vector3.Distance(s.pos, d.pos);
                if (!LineClear(s.Chest, d.Chest)) w *= 1.7f;        // preferência, não obsessão
                if (d.spawnProtect > 0f) w *= 1.3f;                   // protegido ao nascer: menos apetecível
                if (w < bs) { bs = w; best = d.seat; }
            }
            return best;                                              // -1: sem alvo
        }

        Vector3 NextPathPoint(Duelist s, Duelist t)
        {
            DBot b = s.ai;
            // Without nav nodes the bot heads straight for the target, or 4 m ahead of itself.
            if (!navReady || navNodes.Count == 0) return t != null ? t.pos : s.pos + s.FlatFwd * 4f;
            if (t == null)          // sem alvo: patrulha de nó a nó (reescolhe ~12 s ou ao chegar)
            {
                // The wander goal is kept until it is reached within 2 m or its 12 s timer ends. A
                // new random node forces an immediate repath.
                if (!(b.hasGoal && b.wanderT > 0f && Combat.Flat(b.goal - s.pos).magnitude >= 2f))
                { b.goal = navNodes[UnityEngine.Random.Range(0, navNodes.Count)].p; b.hasGoal = true; b.wanderT = 12f; b.repathT = 0f; }
            }
            Vector3 goal = t != null ? t.pos : b.goal;
            if (b.repathT <= 0f || b.pathI >= b.path.Count)
            {
                // Repaths every 0.9–1.3 s, or when the current path runs out.
                b.repathT = 0.9f + UnityEngine.Random.value * 0.4f;
                int from = NearestNode(s.pos, false), to = NearestNode(goal, false);
                // pathI walks down through b.path, starting one below its last entry. If no path
                // is found the bot heads straight for the goal and drops its wander goal.
                if (FindPath(from, to, b.path)) b.pathI = Mathf.Max(0, b.path.Count - 2);
                else { b.path.Clear(); b.pathI = 0; if (t == null) b.hasGoal = false; return goal; }
            }
            while (b.pathI >= 0 && b.pathI < b.path.Count)
            {
                Vector3 p = navNodes[b.path[b.pathI]].p;
                Vector3 dv = p - s.pos;
                Vector3 flat = Combat.Flat(dv);
                // A node counts as reached within 1.3 m flat and 1.6 m vertical, and the bot moves
                // on to the next one.
                if (flat.magnitude < 1.3f && Mathf.Abs(dv.y) < 1.6f) b.pathI -= 1; else return p;
            }
            // With every node passed, the next call repaths and this one heads straight for the
            // goal.
            b.repathT = 0f;
            return goal;
        }
    }
}
