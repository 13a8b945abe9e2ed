/*
 * Drives computer-controlled soldiers by filling the same SIn input record a human player would
 * fill, and switches the main camera into and out of first-person use. Each frame BotThink counts
 * down per-bot timers in the Bot state and rescans for a visible enemy every few tenths of a
 * second using FindVisibleEnemy. With a live target it aims with a drifting error, decides firing,
 * aiming down sights, strafing, rolling, sliding, reloading and weapon swaps through
 * BotBestWeapon. Without one it reloads, may throw a grenade, and walks a node path from
 * BotNavigate toward a goal chosen by BotGoal. BeginFpsCamera saves the camera settings that
 * EndFpsCamera later restores, so the two calls are meant to be paired in that order.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Fronte Arcano — shooter em primeira pessoa. Os NPCs são soldados com o MESMO controlador
    /// do jogador: a IA só preenche a entrada (SIn) que o jogador preencheria.
    /// </summary>
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        // =====================================================================  câmera
        float lookYaw, lookPitch;
        float kickPitch, kickYaw, kickNowP, kickNowY;
        float eyeY, camRoll, idleT;
        /// <summary>
        /// Culling mask saved by BeginFpsCamera; EndFpsCamera treats zero as nothing saved and then
        /// only adds the hand layer back to the current mask.
        /// </summary>
        int savedMask;
        bool camOn, cursorFree, deathCam;
        bool padSprint, crouchPrev, crossEnemy;
        float camDip, camDipV, fovKick;
        float camRollKick, camRollKickV, camPunch, camPunchV;
        int rollTapDir, rollTapPrev;
        bool padRollHold;
        Vector3 deathCamFrom;
        Soldier crossTarget;
        int projSeq;
        static Material tracerMat;
        int markNext;
        Transform vmFxRoot;
        float vmHeat, vmSpinA, vmSmokeT;

        // =====================================================================  posição
        bool hallMode;
        int fillTo;

        float hitMarkT, hurtT, frostT, killIconT;
        bool hitMarkKill, hitMarkHead;
        bool arsenalOpen;
        bool killIconHead;
        const string PrefDmgNum = "Obsanix.Fps.DmgNum";

        float speedLineK;

        static Texture2D scopeTex;
        // =====================================================================  mapas
        public const int MapCount = 5;

        const float OldMapScale = 1.35f;
        Transform mapRoot;
        Transform colRoot;
        System.Random mr;
        bool noShadow;

        Vector3 mapCenter, mapMin, mapMax;
        MapTheme theme;

        // pickups ---------------------------------------------------------------
        const int PHealth = 0, PArmor = 1, PAmmo = 2, POrb = 3, PWeapon = 4;

        Vector3 domPos;
        float domCap, domTick;
        Transform domVis, domCrystal;
        MaterialPropertyBlock tintMpb;

        const float NavStep = 2.5f;
        int searchId;
        Texture2D miniTex;
        const int MiniSize = 128;
        // =====================================================================
        public static FpsMode I;
        public const string DisplayName = "Fronte Arcano";
        public System.Action onExit;

        St st;
        bool running;
        Transform root;
        Camera cam;
        public const int MaxSoldiers = 12;

        // partida ---------------------------------------------------------------
        const int GTdm = 0, GFfa = 1, GArms = 2, GDom = 3;
        const float CountdownLen = 4f;
        const float ResultsWait = 12f;

        const float RespawnDelay = 3.2f;
        const float ArmsRespawn = 2f;            // no Duelo de Armas o ciclo é mais rápido
        int game;
        int mapId;
        float matchT;
        bool matchOver;
        float resultsAt;

        // ---- o jogador -------------------------------------------------------------
        Soldier me;

        // preferências -----------------------------------------------------------
        bool invertY;
        int prefGren;
        const string PrefSens = "Obsanix.Fps.Sens";
        const string PrefFov = "Obsanix.Fps.Fov";
        const string PrefInv = "Obsanix.Fps.InvY";
        const string PrefPrim = "Obsanix.Fps.Primary";
        const string PrefGren = "Obsanix.Fps.Gren";

        string toast;
        Color toastC;
        float toastUntil;
        float toastStart;

        // =====================================================================  REDE
        const int NetProto = 2;
        const int MaxNetMsg = 16000;
        const float NetRate = 0.05f;

        /// <summary>
        /// Reliable, fragmented and sequenced delivery: messages longer than one packet are split
        /// and arrive in order.
        /// </summary>
        const NetworkDelivery Rel = NetworkDelivery.ReliableFragmentedSequenced;
        /// <summary>
        /// Unreliable sequenced delivery: messages may be lost, and older ones arriving after newer
        /// ones are dropped.
        /// </summary>
        const NetworkDelivery Fast = NetworkDelivery.UnreliableSequenced;

        const string MHello = "fps.hello";
        const string MStart = "fps.start";
        const string MState = "fps.st";
        const string MStates = "fps.sts";
        const string MFx = "fps.fx";
        const string MProj = "fps.proj";
        const string MClaim = "fps.claim";
        const string MHit = "fps.hit";
        const string MKill = "fps.kill";
        const string MSpawn = "fps.spawn";
        const string MFell = "fps.fell";
        const string MPick = "fps.pick";
        const string MDom = "fps.dom";
        const string MInfo = "fps.info";
        const string MEnd = "fps.end";
        const string MToLobby = "fps.lobby";
        const string MMelee = "fps.melee";
        const string MGone = "fps.gone";

        NetRole netRole;
        NetworkManager nm;
        bool netHandlers;
        ulong myNetId;
        string netDropMsg;
        float netStateT, netInfoT;
        bool hallStarted;
        float hallWaitT, hallHelloT;
        byte[] hallStartData;
        // Sala de espera -------------------------------------------------------------
        List<SeatDef> startDefs;

        // =====================================================================  movimento
        const float StandH = 1.8f, CrouchH = 1.15f;
        const float EyeStand = 1.62f, EyeCrouch = 1.04f;
        const float WalkSpeed = 5.4f, SprintSpeed = 7.9f, CrouchSpeed = 2.9f, AdsSpeed = 3.6f;
        const float SlideSpeed = 11.2f;
        const float JumpV = 7.3f, Gravity = 21f;
        const float InterpDelay = 0.10f;

        // flags do estado
        const byte FCrouch = 1, FSlide = 2, FSprint = 4, FAds = 8, FGround = 16, FReload = 32, FAlive = 64, FRoll = 128;

        const float RollTime = 0.44f, RollSpeed = 12.5f, RollEnd = 4.2f, RollCd = 0.85f;

        const float LeanDist = 0.38f;
        /// <summary>
        /// BeginFpsCamera removes this layer from the main camera's culling mask while first-person
        /// mode runs.
        /// </summary>
        const int HandLayer = 28;
        // =====================================================================  arma em mãos
        Camera handCam;                // câmera da arma
        Transform vmRoot, vmPivot, vmGun, vmArmR, vmArmL, vmThrowArm, vmFlash;
        Light vmLight;
        VmParts vp;
        float vmBobT, vmRecoil, vmRecoilV, vmLandKick, vmHurtKick, vmSprintK, vmShellAnim, vmFlashT;
        float vmKickYaw, vmKickYawV, vmKickRoll, vmKickRollV, vmKickBack, vmKickBackV;
        float vmVert, vmVertV, vmStrafe, vmStrafeV;
        float vmRollPose, vmSlidePose, vmSlap;
        bool vmMeleeQuick;
        Vector2 vmSway, vmSwayV, vmLookPrev;
        Vector3 vmMagHome, vmSlideHome, vmExtraHome, vmArmLHome;
        Quaternion vmArmLRotHome;
        static Material fLit, fGlow;
        const float VmScale = 0.74f;
        bool vmLunge;
        float vmBlockK;

        // =====================================================================  catálogo
        public const int W_Varinha = 0, W_Fuzil = 1, W_Escopeta = 2, W_Besta = 3, W_Arco = 4,
                         W_Pistola = 5, W_Adaga = 6, W_Espadao = 7, W_Foguete = 8, W_Corrente = 9,
                         W_Estilhaco = 10;
        /// <summary>
        /// BotBestWeapon loops over ids 0 to WeaponCount-1, so this must match the eleven W_ ids
        /// above.
        /// </summary>
        public const int WeaponCount = 11;

        public const int G_Fogo = 0, G_Gelo = 1, G_Corrupcao = 2;
        public const int GrenadeCount = 3;

        // =====================================================================  bots
        SIn BotThink(Soldier s, float dt)
        {
            // Bot state lives on the soldier and persists across frames; every timer below is
            // decremented here and reloaded by the branch that uses it.
            Bot ai = s.ai;
            SIn inp = default;
            // A turn rate of zero or less marks an unconfigured bot: it is set up from the
            // soldier's skill and reset before anything else.
            if (ai.turn <= 0f)
            {
                ai.Setup(s.skill);
                ai.Reset();
            }
            // Before play is allowed the bot returns an empty input, so it stands still but its
            // setup has already happened.
            if (!CanPlay) return inp;

            WDef w = W(s.weapon);
            // Timers are allowed to go negative; each check below only tests for zero or less.
            ai.thinkT -= dt;
            ai.repathT -= dt;
            ai.strafeT -= dt;
            ai.jumpCd -= dt;
            ai.grenCd -= dt;
            ai.alertT -= dt;
            ai.crouchT -= dt;
            ai.weapT -= dt;

            if (ai.thinkT <= 0f)
            {
                // Rescanning every 0.18 to 0.24 s instead of every frame bounds the line-of-sight
                // raycasts, and the random spread keeps bots from scanning in lockstep.
                ai.thinkT = 0.18f + Rnd01() * 0.06f;
                Soldier seen = FindVisibleEnemy(s);
                if (seen != null)
                {
                    // Switching targets restarts the reaction clock seeT, rolls once whether to
                    // aim at the head, and seeds an aim error of up to three times aimErr on each
                    // axis.
                    if (ai.target != seen)
                    {
                        ai.target = seen;
                        ai.seeT = 0f;
                        ai.head = rng.NextDouble() < ai.headChance;
                        ai.err = new Vector2(Rnd01() * 2f - 1f, Rnd01() * 2f - 1f) * ai.aimErr * 3f;
                    }
                    ai.lostT = 0f;
                    ai.lastSeen = seen.pos;
                    ai.hasLast = true;
                }
                else
                {
                    // lostT grows by 0.2 per scan without sight, about one scan interval, and the
                    // target is dropped once it passes 0.6.
                    ai.lostT += 0.2f;
                    if (ai.lostT > 0.6f) ai.target = null;
                }

                // levou dano sem ver ninguém: vira pra quem mais machucou
                if (seen == null && matchT - s.lastHurtT < 0.6f)
                {
                    Soldier attacker = null;
                    float most = 0f;
                    foreach (var o in soldiers)
                    {
                        if (o.alive && Enemy(s, o) && s.dmgBy[o.seat] > most)
                        {
                            most = s.dmgBy[o.seat];
                            attacker = o;
                        }
                    }
                    if (attacker != null)
                    {
                        ai.alertPos = attacker.pos;
                        ai.alertT = 2.5f;
                    }
                }
            }

            // A target that died since the last scan is dropped at once; seeT only accumulates
            // while a live target exists.
            Soldier tgt = ai.target != null && ai.target.alive ? ai.target : null;
            if (tgt == null) ai.target = null;
            if (tgt != null) ai.seeT += dt;

            Vector3 wish = Vector3.zero;
            bool engaged = tgt != null;
            float dist = tgt != null ? Vector3.Distance(s.pos, tgt.pos) : 0f;

            if (engaged)
            {
                // Aims at the head centre or at 70% of body height plus 0.2, leading by 0.08 s of
                // target velocity. Rockets instead aim near the feet and lead by flight time: at
                // 20 m with projSpeed 40 and a target moving 5 m/s sideways, the lead is 20/40*5 =
                // 2.5 m.
                Vector3 aimAt = (ai.head ? tgt.HeadC : tgt.pos + Vector3.up * (tgt.BodyTop * 0.7f + 0.2f)) + tgt.vel * 0.08f;
                if (w.kind == WKind.Rocket)
                    aimAt = tgt.pos + Vector3.up * 0.25f + Combat.Flat(tgt.vel) * (dist / Mathf.Max(1f, w.projSpeed));

                // Error limit starts at 3.2 times aimErr when the target is first seen and decays
                // toward aimErr; after 1 s it is about 1.36 times aimErr.
                float errMax = ai.aimErr * (1f + 2.2f * Mathf.Exp(-ai.seeT * 1.8f));
                // errV is a damped random walk integrated into err and clamped, so the aim drifts
                // smoothly instead of jittering each frame.
                ai.errV += new Vector2(Rnd01() * 2f - 1f, Rnd01() * 2f - 1f) * errMax * 6f * dt;
                ai.errV *= Mathf.Exp(-dt * 3f);
                ai.err += ai.errV * dt * 6f;
                ai.err = Vector2.ClampMagnitude(ai.err, errMax);

                Vector3 to = aimAt - s.Eye;
                float wantYaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg + ai.err.x;
                float wantPitch = -Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg + ai.err.y * 0.6f;
                // Turning runs at 35% speed until the reaction time has passed; pitch turns at 80%
                // of the yaw rate and is clamped to ±80 degrees.
                float turn = ai.turn * (ai.seeT < ai.reaction ? 0.35f : 1f);
                s.yaw = Mathf.MoveTowardsAngle(s.yaw, wantYaw, turn * dt);
                s.pitch = Mathf.MoveTowards(s.pitch, Mathf.Clamp(wantPitch, -80f, 80f), turn * 0.8f * dt);

                // Misalignment is measured against the error-free direction, so a bot steering
                // toward a large error does not fire until the error drifts back within tolerance.
                float off = Mathf.Abs(Mathf.DeltaAngle(s.yaw, wantYaw - ai.err.x)) + Mathf.Abs(s.pitch - (wantPitch - ai.err.y * 0.6f));
                // Tolerance is 2.5 degrees plus 1.4 times the angle a 0.5 m target spans at this
                // distance, plus 4 for multi-pellet guns. At 10 m that is about 2.5 + 4.0 = 6.5
                // degrees, or 10.5 for a shotgun.
                float tol = 2.5f + Mathf.Atan2(0.5f, Mathf.Max(1f, dist)) * Mathf.Rad2Deg * 1.4f + (w.pellets > 1 ? 4f : 0f);
                bool inRange = w.kind == WKind.Melee ? dist < (w.id == W_Espadao ? 3.2f : 2.4f)
                             : w.kind == WKind.Shotgun ? dist < 24f
                             : w.kind == WKind.Chain ? dist < w.rangeEnd
                             : w.kind == WKind.Rocket ? dist > 3.5f && dist < 45f
                             : dist < 90f;
                bool shoot = ai.seeT >= ai.reaction && off < tol && inRange;

                // Aims down sights only with non-melee, non-shotgun, non-rocket, non-chain
                // weapons, beyond 13 m or with a sniper, and after 60% of the reaction time.
                inp.ads = w.kind != WKind.Melee && w.kind != WKind.Shotgun && w.kind != WKind.Rocket && w.kind != WKind.Chain
                          && (dist > 13f || w.kind == WKind.Sniper) && ai.seeT > ai.reaction * 0.6f;
                // The Espadao replaces that rule: ads is held when the bot was hurt in the last
                // 0.5 s beyond 6 m, with a 70% roll each frame. Between 3.2 and 6.5 m with the
                // cooldown ready, a melee is requested at about 2.5 tries per second.
                if (w.id == W_Espadao)
                {
                    inp.ads = s.skill > 0.4f && matchT - s.lastHurtT < 0.5f && dist > 6f && Rnd01() < 0.7f;
                    if (dist > 3.2f && dist < 6.5f && s.fireCd <= 0f && Rnd01() < 2.5f * dt)
                        inp.melee = true;
                }
                // A sniper that is not yet 95% scoped only fires within 12 m.
                if (w.kind == WKind.Sniper && s.adsK < 0.95f)
                    shoot = shoot && dist < 12f;

                if (shoot)
                {
                    // Automatic and chain weapons fire in bursts. Burst length is Lerp(0.35, 1.2,
                    // skill), cut to 60% beyond 25 m, and the pause after it is Lerp(0.5, 0.15,
                    // skill). At skill 0.5 this gives 0.775 s bursts and 0.325 s pauses.
                    if (w.kind == WKind.Auto || w.kind == WKind.Chain)
                    {
                        if (ai.pauseT > 0f) ai.pauseT -= dt;
                        else
                        {
                            inp.fire = true;
                            ai.burstT += dt;
                            if (ai.burstT > Mathf.Lerp(0.35f, 1.2f, s.skill) * (dist > 25f ? 0.6f : 1f))
                            {
                                ai.burstT = 0f;
                                ai.pauseT = Mathf.Lerp(0.5f, 0.15f, s.skill);
                            }
                        }
                    }
                    else if (w.kind == WKind.Melee)
                    {
                        inp.fire = true;
                    }
                    else if (s.fireCd <= 0f && rng.NextDouble() < Mathf.Lerp(0.25f, 0.8f, s.skill))
                    {
                        inp.fireDown = true;
                        inp.fire = true;
                    }
                }

                // distância preferida por arma + strafe
                Vector3 flat = Combat.Flat(tgt.pos - s.pos);
                // Falls back to world forward when the target is almost at the same horizontal
                // spot, so a zero vector is never normalized; side is the right-hand
                // perpendicular, so strafeDir +1 moves right.
                Vector3 fwd = flat.sqrMagnitude > 0.01f ? flat.normalized : Vector3.forward;
                Vector3 side = Vector3.Cross(Vector3.up, fwd);
                if (ai.strafeT <= 0f)
                {
                    // Strafe direction is rerolled as -1, 0 or 1; bots above skill 0.6 replace 0
                    // with 1 and never hold still sideways.
                    ai.strafeT = Mathf.Lerp(1.4f, 0.55f, s.skill) + Rnd01() * 0.6f;
                    ai.strafeDir = rng.Next(3) - 1;
                    if (ai.strafeDir == 0 && s.skill > 0.6f) ai.strafeDir = 1;
                }
                // Preferred distance for each weapon kind, with a dead band around it.
                float keep = w.kind == WKind.Melee ? 0.5f
                           : w.kind == WKind.Shotgun ? 6f
                           : w.kind == WKind.Sniper ? 30f
                           : w.kind == WKind.Chain ? 12f
                           : w.kind == WKind.Rocket ? 16f
                           : w.id == W_Varinha ? 10f : 18f;
                // The bot closes in beyond keep+6 and backs off at 70% speed inside keep-5. For
                // the default 18 m it approaches beyond 24 m and retreats under 13 m.
                float approach = dist > keep + 6f ? 1f : dist < keep - 5f ? -0.7f : 0f;
                wish = side * ai.strafeDir + fwd * approach;
                // Melee weapons charge straight at the target, sprinting while farther than 4 m.
                if (w.kind == WKind.Melee)
                {
                    wish = fwd;
                    inp.sprint = dist > 4f;
                }

                // crouchT cycles through 1 to 3 s, and the bot crouches only in the part above 1.5
                // s, while skill is above 0.45, it neither approaches nor strafes, and it is not
                // holding a melee weapon.
                if (ai.crouchT <= 0f) ai.crouchT = 1f + Rnd01() * 2f;
                inp.crouch = s.skill > 0.45f && approach == 0f && ai.strafeDir == 0 && w.kind != WKind.Melee && ai.crouchT > 1.5f;

                // Bots above skill 0.7 get a 1% per-frame jump chance, then a 2.5 s cooldown.
                if (s.skill > 0.7f && ai.jumpCd <= 0f && rng.NextDouble() < 0.01f)
                {
                    inp.jump = true;
                    ai.jumpCd = 2.5f;
                }

                // Roll chance is high for 0.3 s after being hurt and otherwise small while
                // strafing. It rolls in the strafe direction, or at random if the bot is not
                // strafing, and cuts strafeT to 0.4 so a new strafe is picked right after.
                if (s.rollCd <= 0f && s.grounded && w.kind != WKind.Melee && s.reloadT < 0f)
                {
                    float rollChance = matchT - s.lastHurtT < 0.3f ? (0.25f + 0.9f * s.skill) * dt * 4f
                                     : s.skill > 0.5f && ai.strafeDir != 0 ? 0.08f * s.skill * dt : 0f;
                    if (rollChance > 0f && Rnd01() < rollChance)
                    {
                        inp.roll = ai.strafeDir != 0 ? ai.strafeDir : Rnd01() < 0.5f ? -1 : 1;
                        ai.strafeT = 0.4f;
                    }
                }

                // Sprinting melee or shotgun bots between 5 and 11 m may start a slide by sending
                // a crouch press together with a held crouch.
                if (inp.sprint && s.sprint && dist > 5f && dist < 11f
                    && (w.kind == WKind.Melee || w.kind == WKind.Shotgun)
                    && s.slideCd <= 0f && Rnd01() < 0.6f * dt)
                {
                    inp.crouchDown = true;
                    inp.crouch = true;
                }

                // Reloads when the magazine is empty and reserve remains; inside 1.8 m a non-melee
                // bot has a 10% per-frame chance of a quick melee.
                if (w.mag > 0 && s.mag[w.id] == 0 && s.reserve[w.id] > 0) inp.reload = true;
                if (dist < 1.8f && w.kind != WKind.Melee && rng.NextDouble() < 0.1f) inp.melee = true;

                // Weapon choice is reviewed every Lerp(2.5, 1.1, skill) s, never during a reload
                // or melee. want holds the weapon index plus one, so 0 means no request.
                if (ai.weapT <= 0f && s.reloadT < 0f && s.meleeT < 0f)
                {
                    ai.weapT = Mathf.Lerp(2.5f, 1.1f, s.skill);
                    int best = BotBestWeapon(s, dist);
                    if (best >= 0 && best != s.weapon) inp.want = best + 1;
                }
                // Clearing the path makes BotNavigate plan anew as soon as the bot disengages.
                ai.path.Clear();
            }
            else
            {
                // With no target, the bot tops up any magazine below half that has reserve ammo.
                if (w.mag > 0 && s.mag[w.id] < w.mag * 0.5f && s.reserve[w.id] > 0) inp.reload = true;

                // granada onde o inimigo foi visto por último
                if (ai.hasLast && ai.lostT < 3f && ai.grenCd <= 0f && s.gren[s.grenSel] > 0)
                {
                    float d = Vector3.Distance(s.pos, ai.lastSeen);
                    if (d > 7f && d < 24f && rng.NextDouble() < 0.02f + 0.04f * s.skill)
                    {
                        Vector3 to = ai.lastSeen - s.pos;
                        s.yaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
                        s.pitch = -Mathf.Lerp(8f, 25f, d / 24f);
                        inp.grenade = true;
                        ai.grenCd = 9f;
                    }
                }
                wish = BotNavigate(s, ai, dt, ref inp);
            }

            // Outside the weapons-duel mode, an idle bot holding a melee weapon asks for the best
            // weapon scored at 20 m.
            if (W(s.weapon).kind == WKind.Melee && game != GArms && !engaged)
            {
                int best = BotBestWeapon(s, 20f);
                if (best >= 0 && best != s.weapon) inp.want = best + 1;
            }
            // An engaged bot whose gun has no magazine or reserve ammo left swaps to the best
            // remaining weapon, or to the pistol when nothing better is found.
            if (game != GArms && engaged && W(s.weapon).mag > 0 && s.mag[s.weapon] == 0 && s.reserve[s.weapon] == 0)
            {
                int best = BotBestWeapon(s, dist);
                inp.want = (best >= 0 && best != s.weapon ? best : W_Pistola) + 1;
            }

            // não anda pra fora da beirada
            if (wish.sqrMagnitude > 0.01f)
            {
                Vector3 dir = wish.normalized;
                if (!MapRay(s.pos + dir * 1.3f + Vector3.up * 0.6f, Vector3.down, 3.5f, out RaycastHit _))
                    wish = Vector3.zero;
            }

            // Projects the world-space wish onto the bot's yaw axes: x is the right component, y
            // the forward one, clamped to length 1. Sprint is dropped unless at least half of the
            // move is forward.
            Quaternion yawRot = Quaternion.Euler(0f, s.yaw, 0f);
            Vector3 fw = yawRot * Vector3.forward;
            Vector3 rt = yawRot * Vector3.right;
            inp.move = Vector2.ClampMagnitude(new Vector2(Vector3.Dot(wish, rt), Vector3.Dot(wish, fw)), 1f);
            if (inp.sprint && inp.move.y < 0.5f) inp.sprint = false;

            // preso: pula, replaneja e inverte o strafe
            if (inp.move.sqrMagnitude > 0.2f)
            {
                if ((s.pos - ai.lastPos).magnitude < 0.05f * dt * 60f) ai.stuckT += dt;
                else ai.stuckT = Mathf.Max(0f, ai.stuckT - dt);
                if (ai.stuckT > 0.7f)
                {
                    inp.jump = true;
                    ai.stuckT = 0f;
                    ai.repathT = 0f;
                    if (ai.path.Count > 0 && ai.pathI < ai.path.Count - 1) ai.pathI++;
                    ai.strafeDir = -ai.strafeDir;
                }
            }
            // Updated every frame, so the stuck test compares consecutive frames.
            ai.lastPos = s.pos;
            return inp;
        }

        /// <summary>
        /// Uniform float in [0, 1) from the shared rng.
        /// </summary>
        float Rnd01() => (float)rng.NextDouble();

        /// <summary>
        /// Scores every owned weapon that has ammo for the given distance; weapons with no
        /// magazine, such as melee, are always eligible. The current weapon gets +1 so close scores
        /// keep it, and ties favour the lower index because the comparison is strict. Returns -1 if
        /// nothing qualifies. At 8 m a rocket scores 8.5 and a shotgun 8, so a current shotgun wins
        /// with 9.
        /// </summary>
        int BotBestWeapon(Soldier s, float dist)
        {
            int best = -1;
            float bestScore = float.MinValue;
            for (int i = 0; i < WeaponCount; i++)
            {
                if (!Has(s, i)) continue;
                WDef w = W(i);
                if (w.mag > 0 && s.mag[i] + s.reserve[i] <= 0) continue;
                float score;
                switch (w.kind)
                {
                    case WKind.Melee:
                        score = i == W_Espadao ? (dist < 5f ? 9f : dist < 9f ? 3f : -4f) : (dist < 2.5f ? 4f : -8f);
                        break;
                    case WKind.Shotgun:
                        score = dist < 10f ? 8f : dist < (i == W_Estilhaco ? 22f : 16f) ? 3f : -3f;
                        break;
                    case WKind.Rocket:
                        score = dist > 5f && dist < 35f ? 8.5f : dist <= 5f ? -6f : 2f;
                        break;
                    case WKind.Chain:
                        score = dist < 22f ? 8f : -2f;
                        break;
                    case WKind.Sniper:
                        score = dist > 28f ? 9f : dist > 15f ? 4f : -2f;
                        break;
                    case WKind.Bolt:
                        score = dist > 15f ? 6f : 3f;
                        break;
                    case WKind.Semi:
                        score = 1.5f;
                        break;
                    default:
                        score = i == W_Varinha ? (dist < 14f ? 6f : 2f) : 5f;
                        break;
                }
                if (i == s.weapon) score++;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Nearest enemy the bot can notice: within 75 m and inside 62 degrees of its flat facing,
        /// unless closer than 7 m or already targeted. Crouched enemies beyond 40 m are ignored
        /// unless already targeted. The current target counts 8 m closer so bots keep it, and the
        /// raycasts to head or chest run only for candidates that would beat the best so far.
        /// </summary>
        Soldier FindVisibleEnemy(Soldier s)
        {
            Soldier best = null;
            float bestD = float.MaxValue;
            Vector3 eye = s.Eye;
            Vector3 fwd = Quaternion.Euler(0f, s.yaw, 0f) * Vector3.forward;
            foreach (var o in soldiers)
            {
                if (!o.alive || !Enemy(s, o)) continue;
                Vector3 to = o.pos - s.pos;
                float d = to.magnitude;
                if (d > 75f) continue;
                bool close = d < 7f;
                bool current = s.ai != null && s.ai.target == o;
                if (!close && !current && Vector3.Angle(fwd, Combat.Flat(to)) > 62f) continue;
                if (o.crouch && d > 40f && !current) continue;
                float score = d - (current ? 8f : 0f);
                if (score >= bestD) continue;
                if (LineClear(eye, o.HeadC) || LineClear(eye, o.pos + Vector3.up * 1f))
                {
                    best = o;
                    bestD = score;
                }
            }
            return best;
        }

        /// <summary>
        /// Only the authority changes bot state. Living enemy bots without a target within range of
        /// the source get a 3 s alert toward its position; distance is compared squared.
        /// </summary>
        void AlertBots(Soldier from, float range)
        {
            if (!Authority) return;
            foreach (var b in soldiers)
            {
                if (b.ai == null || !b.alive || b == from || !Enemy(b, from) || b.ai.target != null) continue;
                if ((b.pos - from.pos).sqrMagnitude > range * range) continue;
                b.ai.alertPos = from.pos;
                b.ai.alertT = 3f;
            }
        }

        /// <summary>
        /// Returns a flat unit move direction and may set jump, sprint or slide in the input; with
        /// no navigation nodes the bot stands still.
        /// </summary>
        Vector3 BotNavigate(Soldier s, Bot b, float dt, ref SIn inp)
        {
            if (nodes.Count == 0) return Vector3.zero;

            // While alerted, the bot turns toward the alert point at 60% of its turn rate, and
            // path-following does not steer its yaw.
            if (b.alertT > 0f)
            {
                Vector3 look = b.alertPos - s.pos;
                float lookYawTo = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
                s.yaw = Mathf.MoveTowardsAngle(s.yaw, lookYawTo, b.turn * 0.6f * dt);
            }

            // Replans when there is no path, the path is finished, or the 3.5 to 5.5 s timer
            // expires. The found list is reversed before it is walked from index 0, and the first
            // node is skipped if the bot is already within 1.4 m of it.
            if (b.path.Count == 0 || b.pathI >= b.path.Count || b.repathT <= 0f)
            {
                Vector3 goal = BotGoal(s, b);
                b.goal = goal;
                b.repathT = 3.5f + Rnd01() * 2f;
                int startNode = NearestNode(s.pos, true);
                int endNode = NearestNode(goal, false);
                if (FindPath(startNode, endNode, b.path))
                {
                    b.path.Reverse();
                    b.pathI = 0;
                    if (b.path.Count > 1 && Vector3.Distance(nodes[b.path[0]].p, s.pos) < 1.4f) b.pathI = 1;
                }
                else
                {
                    b.path.Clear();
                    b.pathI = 0;
                }
            }

            // Without a usable path, the bot heads straight for the goal until within 1 m
            // horizontally.
            if (b.path.Count == 0 || b.pathI >= b.path.Count)
            {
                Vector3 direct = Combat.Flat(b.goal - s.pos);
                return direct.sqrMagnitude > 1f ? direct.normalized : Vector3.zero;
            }

            Vector3 delta = nodes[b.path[b.pathI]].p - s.pos;
            Vector3 flat = Combat.Flat(delta);
            // A node counts as reached within 0.9 m horizontally and 1.6 m vertically, advancing
            // at most one node per frame.
            if (flat.magnitude < 0.9f && Mathf.Abs(delta.y) < 1.6f)
            {
                b.pathI++;
                if (b.pathI >= b.path.Count) return Vector3.zero;
                delta = nodes[b.path[b.pathI]].p - s.pos;
                flat = Combat.Flat(delta);
            }

            // Jumps when the next node is more than 0.55 m higher and within 2.6 m, with a 0.6 s
            // cooldown.
            if (delta.y > 0.55f && flat.magnitude < 2.6f && s.grounded && b.jumpCd <= 0f)
            {
                inp.jump = true;
                b.jumpCd = 0.6f;
            }
            if (b.alertT <= 0f && flat.sqrMagnitude > 0.01f)
            {
                float pathYaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                s.yaw = Mathf.MoveTowardsAngle(s.yaw, pathYaw, 300f * dt);
            }
            // Pitch eases back to level at 90 degrees per second while walking.
            s.pitch = Mathf.MoveTowards(s.pitch, 0f, 90f * dt);

            // Sprints while more than four nodes remain and it is not alerted; with more than six
            // it may slide.
            int left = b.path.Count - b.pathI;
            inp.sprint = left > 4 && b.alertT <= 0f;
            if (inp.sprint && s.sprint && left > 6 && s.grounded && s.slideCd <= 0f && s.skill > 0.35f && Rnd01() < 0.12f * dt)
            {
                inp.crouchDown = true;
                inp.crouch = true;
            }
            return flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.zero;
        }

        /// <summary>
        /// Goals in priority order: health when hp is below 45, ammo when reserve is below one
        /// magazine, then a weapon not owned (outside the duel mode, 70% chance, power weapons
        /// counted 20 m closer, under 40 m), then the alert point, then the last seen spot within 6
        /// s. After that come the domination point, armour, a random enemy and a random node.
        /// BotNavigate only calls this when nodes exist, so the final pick has a node to use.
        /// </summary>
        Vector3 BotGoal(Soldier s, Bot b)
        {
            if (s.hp < 45f)
            {
                Pickup med = NearestPickup(s.pos, PHealth);
                if (med != null) return med.p;
            }
            WDef w = W(s.weapon);
            if (w.mag > 0 && s.reserve[w.id] < w.mag)
            {
                Pickup ammo = NearestPickup(s.pos, PAmmo);
                if (ammo != null) return ammo.p;
            }
            if (game != GArms)
            {
                Pickup gun = null;
                float bestD = float.MaxValue;
                foreach (var p in pickups)
                {
                    if (!p.up || p.kind != PWeapon || Has(s, p.weapon)) continue;
                    float d = Vector3.Distance(p.p, s.pos) - (W(p.weapon).power ? 20f : 0f);
                    if (d < bestD)
                    {
                        bestD = d;
                        gun = p;
                    }
                }
                if (gun != null && bestD < 40f && rng.NextDouble() < 0.7) return gun.p;
            }
            if (b.alertT > 0f) return b.alertPos;
            if (b.hasLast && b.lostT < 6f) return b.lastSeen;
            // In domination the bot heads for a random spot within ±2 m of the point when its team
            // does not own it, or with 35% chance when it does.
            if (game == GDom && (domOwner != s.team || rng.NextDouble() < 0.35))
                return domPos + new Vector3(Rnd01() * 4f - 2f, 0f, Rnd01() * 4f - 2f);
            if (s.armor < 40f && rng.NextDouble() < 0.3)
            {
                Pickup armor = NearestPickup(s.pos, PArmor);
                if (armor != null) return armor.p;
            }
            var foes = new List<Soldier>();
            foreach (var o in soldiers)
                if (o.alive && Enemy(s, o)) foes.Add(o);
            // With 75% chance the bot hunts a random living enemy, aiming for a spot within ±5 m
            // of it.
            if (foes.Count > 0 && rng.NextDouble() < 0.75)
                return foes[rng.Next(foes.Count)].pos + new Vector3(Rnd01() * 10f - 5f, 0f, Rnd01() * 10f - 5f);
            return nodes[rng.Next(nodes.Count)].p;
        }

        /// <summary>
        /// Nearest available pickup of the given kind within 50 m, since the starting bound of 2500
        /// is squared; null if there is none.
        /// </summary>
        Pickup NearestPickup(Vector3 p, int kind)
        {
            Pickup best = null;
            float bestSq = 2500f;
            foreach (var k in pickups)
            {
                if (!k.up || k.kind != kind) continue;
                float d = (k.p - p).sqrMagnitude;
                if (d < bestSq)
                {
                    bestSq = d;
                    best = k;
                }
            }
            return best;
        }

        // =====================================================================  câmera FPS
        void BeginFpsCamera()
        {
            // The shared camera rig is disabled and emptied so it no longer moves the camera.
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
                // Field of view, near plane and mask are saved for EndFpsCamera, and the hand
                // layer is removed from the main camera.
                savedFov = cam.fieldOfView;
                savedNear = cam.nearClipPlane;
                savedMask = cam.cullingMask;
                cam.cullingMask &= ~(1 << HandLayer);
                fovNow = fovPref;
            }
            camOn = true;
            cursorFree = false;
            deathCam = false;
        }

        void EndFpsCamera()
        {
            // Unlocks and shows the cursor and re-enables the rig with no follow targets and no
            // FOV boost.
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
            if (cam != null)
            {
                // Only positive saved values are restored; resetting them to -1 afterwards keeps a
                // second call from reapplying stale settings.
                if (savedFov > 0f) cam.fieldOfView = savedFov;
                if (savedNear > 0f) cam.nearClipPlane = savedNear;
                cam.cullingMask = savedMask != 0 ? savedMask : cam.cullingMask | (1 << HandLayer);
            }
            savedFov = savedNear = -1f;
        }
    }
}
