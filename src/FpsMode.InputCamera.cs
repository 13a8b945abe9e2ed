/*
 * Turns keyboard, mouse and gamepad state into an SIn each frame, drives the first-person look and
 * camera, and runs every soldier's weapon state. ReadInput always calls UpdateLook first, so Alt
 * toggling and recoil decay still run when gameplay input is suppressed. UpdateFpsCamera then
 * places the camera from the soldier's yaw and pitch plus bob, roll and spring offsets. It
 * refreshes crossTarget and crossEnemy, which UpdateLook reads on the next frame to slow pad
 * aiming. Hit tests filter physics hits to solid map colliders through the shared rayHits buffer
 * and use analytic sphere and capsule tests for soldiers. UpdateWeapon is a timer-driven state
 * machine in which a negative meleeT, throwT, reloadT or rollT means that action is idle.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        // ✅ CursorLocked = o mouse tá travado pra FPS. Soldado só controla com isso.
        bool CursorLocked { get { return camOn && st == St.Play && !paused && !arsenalOpen && !cursorFree && Application.isFocused; } }

        // =========================================================
        //  INPUT (teclado + mouse + pad)
        // =========================================================
        SIn ReadInput()
        {
            // A default SIn has every action off, so the early return yields neutral input. Look
            // is still updated first, with dt capped at 0.05 s so a long frame can't make
            // rate-based pad look jump.
            SIn inp = default(SIn);
            UpdateLook(Mathf.Min(Time.unscaledDeltaTime, 0.05f));
            if (st != St.Play || paused || arsenalOpen || me == null) return inp;

            inp.move = InputUtil.WASD();
            inp.jump = InputUtil.KeyDown(AVKey.Space);
            // L3 latches pad sprint. Any forward stick value below 0.2 (for example 0.1) clears
            // the latch on the same frame.
            if (InputUtil.PadDown(InputUtil.PadBtn.L3)) padSprint = !padSprint;
            if (inp.move.y < 0.2f) padSprint = false;
            // Shift sprints only while pad East isn't held, because held East is read as crouch
            // below.
            inp.sprint = (InputUtil.KeyHeld(AVKey.Shift) && !InputUtil.PadHeld(InputUtil.PadBtn.East)) || padSprint;
            // ReadRoll may set padRollHold, and it runs before the release check so a roll started
            // this frame keeps its hold.
            inp.roll = ReadRoll(inp.move);
            // Once East is released the hold clears, so the next East hold crouches normally.
            if (!InputUtil.PadHeld(InputUtil.PadBtn.East)) padRollHold = false;

            // East counts as crouch only when it didn't start a roll, so holding East after a
            // sideways-stick roll doesn't also crouch.
            bool crouch = InputUtil.KeyHeld(AVKey.Ctrl) || InputUtil.KeyHeld(AVKey.C) || (InputUtil.PadHeld(InputUtil.PadBtn.East) && !padRollHold);
            // Edge detection: crouchDown is true only on the frame crouch goes from off to on,
            // using crouchPrev kept from the previous call.
            inp.crouchDown = crouch && !crouchPrev;
            crouchPrev = crouch;
            inp.crouch = crouch;

            bool locked = CursorLocked;
            // Mouse buttons count only while the cursor is locked, so clicks with a free cursor
            // don't fire or aim. Pad triggers always count.
            inp.fire = (locked && InputUtil.MouseHeld(0)) || InputUtil.PadHeld(InputUtil.PadBtn.R2);
            inp.fireDown = (locked && InputUtil.MouseDown(0)) || InputUtil.PadDown(InputUtil.PadBtn.R2);
            inp.ads = (locked && InputUtil.MouseHeld(1)) || InputUtil.PadHeld(InputUtil.PadBtn.L2);
            // Several keyboard bindings here are dropped on frames where a paired pad button is
            // also active. R is ignored when L2 was pressed this frame.
            inp.reload = (InputUtil.KeyDown(AVKey.R) && !InputUtil.PadDown(InputUtil.PadBtn.L2)) || InputUtil.PadDown(InputUtil.PadBtn.West);

            // The first slot key pressed wins. inp.slot is 1-based, with 0 meaning no request. The
            // first two keys are skipped when pad Left or Down was pressed on the same frame.
            for (int i = 0; i < SlotKeys.Length; i++)
            {
                if (!InputUtil.KeyDown(SlotKeys[i])) continue;
                if (i == 0 && InputUtil.PadDown(InputUtil.PadBtn.Left)) continue;
                if (i == 1 && InputUtil.PadDown(InputUtil.PadBtn.Down)) continue;
                inp.slot = i + 1;
                break;
            }
            // North requests forward cycling. A scroll read below can overwrite this while the
            // cursor is locked.
            if (InputUtil.PadDown(InputUtil.PadBtn.North)) inp.cycle = 1;
            inp.lastWeapon = InputUtil.KeyDown(AVKey.Z);

            bool leanL = InputUtil.KeyHeld(AVKey.Q) && !InputUtil.PadHeld(InputUtil.PadBtn.L1);
            bool leanR = InputUtil.KeyHeld(AVKey.E) && !InputUtil.PadHeld(InputUtil.PadBtn.R1);
            // Both lean keys or neither give 0; only Q gives -1 and only E gives 1.
            inp.lean = leanL == leanR ? 0 : leanL ? -1 : 1;

            if (locked)
            {
                float sc = InputUtil.Scroll();
                // Scrolling up (positive) cycles backward and scrolling down cycles forward.
                // Values within ±0.05 are ignored.
                if (Mathf.Abs(sc) > 0.05f) inp.cycle = sc > 0f ? -1 : 1;
            }
            // Melee comes from V, from F unless North was pressed this frame, or from R3.
            inp.melee = InputUtil.KeyDown(AVKey.V) || (InputUtil.KeyDown(AVKey.F) && !InputUtil.PadDown(InputUtil.PadBtn.North)) || InputUtil.PadDown(InputUtil.PadBtn.R3);
            inp.grenade = InputUtil.KeyDown(AVKey.G) || InputUtil.PadDown(InputUtil.PadBtn.R1);
            inp.nextGren = InputUtil.KeyDown(AVKey.T) || InputUtil.PadDown(InputUtil.PadBtn.L1);
            return inp;
        }

        // Rolê: duplo toque pro lado (teclado), X, ou East + analógico de lado (pad).
        int ReadRoll(Vector2 move)
        {
            int roll = 0;
            // Horizontal input beyond ±0.6 counts as a side. rollLastSide keeps the last nonzero
            // side for X rolls made with no direction held.
            int side = move.x > 0.6f ? 1 : move.x < -0.6f ? -1 : 0;
            if (side != 0) rollLastSide = side;
            // Double-tap is read only when the pad isn't active, and only on the frame the side
            // changes to a new nonzero value, since rollTapPrev holds last frame's side.
            if (!InputUtil.PadActive && side != 0 && side != rollTapPrev)
            {
                // A second tap on the same side within 0.26 s rolls. For example, taps at 10.00
                // and 10.20 roll. Resetting rollTapT to -9 and rollTapDir to 0 makes a third tap
                // start a new pair instead of rolling again.
                if (side == rollTapDir && Time.unscaledTime - rollTapT < 0.26f)
                {
                    roll = side;
                    rollTapT = -9f;
                    rollTapDir = 0;
                }
                else
                {
                    // Any other tap becomes the first of a possible pair.
                    rollTapDir = side;
                    rollTapT = Time.unscaledTime;
                }
            }
            rollTapPrev = side;
            // X rolls toward the held direction when |x| > 0.3, otherwise toward rollLastSide. It
            // is ignored on frames where R3 was pressed.
            if (InputUtil.KeyDown(AVKey.X) && !InputUtil.PadDown(InputUtil.PadBtn.R3))
                roll = move.x < -0.3f ? -1 : move.x > 0.3f ? 1 : rollLastSide;
            if (InputUtil.PadDown(InputUtil.PadBtn.East))
            {
                Vector2 stick = InputUtil.PadStick(false);
                // A pad roll needs a mostly sideways stick. (0.8, 0.3) rolls right, while (0.8,
                // 0.6) doesn't, so East then only crouches.
                if (Mathf.Abs(stick.x) > 0.65f && Mathf.Abs(stick.y) < 0.55f)
                {
                    roll = stick.x > 0f ? 1 : -1;
                    padRollHold = true;
                }
            }
            return roll;
        }

        // =========================================================
        //  CÂMERA FPS
        // =========================================================
        void UpdateLook(float dt)       // ✅ look LOCAL
        {
            if (me == null) return;
            // Alt flips cursorFree, which makes CursorLocked false and frees the mouse without
            // pausing.
            if (st == St.Play && !paused && InputUtil.KeyDown(AVKey.Alt))  // ✅ soltar/travar o mouse no meio do jogo
                cursorFree = !cursorFree;

            // Look speed scales with the weapon's adsFov over the FOV preference, clamped to 0.2–1
            // and blended by adsK. For example, adsFov 39 and fovPref 78 at adsK 1 give 0.5, so
            // aiming is half as fast; at adsK 0 the factor is 1. fovPref is floored at 30 before
            // dividing.
            float ads = Mathf.Lerp(1f, Mathf.Clamp(W(me.weapon).adsFov / Mathf.Max(30f, fovPref), 0.2f, 1f), me.adsK);

            if (st == St.Play && !paused && !arsenalOpen && me.alive)
            {
                if (CursorLocked)
                {
                    // The mouse delta is per-frame movement, so it isn't multiplied by dt. invertY
                    // flips the sign of pitch.
                    Vector2 d = InputUtil.MouseDelta();
                    lookYaw += d.x * 0.1f * sens * ads;
                    lookPitch -= d.y * 0.1f * sens * ads * (invertY ? -1f : 1f);
                }

                // Analógico direito do pad: olhar à vontade (e levemente
                // mais lento com um inimigo na mira — ajuda na mira).
                Vector2 pl = InputUtil.PadLook();
                // Pad look is rate-based: at full deflection, sens 1 and no ADS it turns 240°/s in
                // yaw and 170°/s in pitch. crossEnemy comes from the previous frame's
                // UpdateCrosshairTarget.
                if (pl.sqrMagnitude > 0f)
                {
                    float pads = crossEnemy ? 0.55f : 1f;
                    lookYaw += pl.x * 240f * sens * ads * pads * dt;
                    lookPitch -= pl.y * 170f * sens * ads * pads * dt * (invertY ? -1f : 1f);
                }
            }
            // Pitch is held within ±86° so the view can't flip over the poles.
            lookPitch = Mathf.Clamp(lookPitch, -86f, 86f);

            // Recoil targets decay toward zero faster when larger (pitch at 5 + 3.5·kickPitch
            // °/s). The kickNow values chase them with 1 − e^(−28·dt) smoothing, which eases
            // recoil in independent of frame rate.
            kickPitch = Mathf.MoveTowards(kickPitch, 0f, dt * (5f + kickPitch * 3.5f));
            kickYaw = Mathf.MoveTowards(kickYaw, 0f, dt * (4f + Mathf.Abs(kickYaw) * 3f));
            kickNowP = Mathf.Lerp(kickNowP, kickPitch, 1f - Mathf.Exp(-dt * 28f));
            kickNowY = Mathf.Lerp(kickNowY, kickYaw, 1f - Mathf.Exp(-dt * 28f));
            // Yaw and pitch are written only while alive, so the death camera keeps the facing
            // from the moment of death. Subtracting kick raises the view, and the ±88° clamp lets
            // recoil go slightly past the ±86° look limit.
            if (me.alive)
            {
                me.yaw = lookYaw + kickNowY;                               // ✅ local
                me.pitch = Mathf.Clamp(lookPitch - kickNowP, -88f, 88f);
            }
        }

        /// <summary>
        /// Sets deathCam so UpdateFpsCamera uses the death view, and zeroes all recoil and camera
        /// spring state before the gong plays.
        /// </summary>
        void OnMyDeath()
        {
            deathCam = true;
            kickPitch = kickYaw = kickNowP = kickNowY = 0f;
            camDip = camDipV = fovKick = camRollKick = camRollKickV = camPunch = camPunchV = 0f;  // 📢 antes os coices vazavam pra tela morta
            Sfx.Play(Snd.Gong, 0.35f, 0.7f, 0f);
        }

        void UpdateFpsCamera(float dt)
        {
            if (cam == null || !camOn) return;
            // Cursor lock and visibility follow CursorLocked every frame; lockState is assigned
            // only when it differs.
            var wantLock = CursorLocked ? CursorLockMode.Locked : CursorLockMode.None;
            if (Cursor.lockState != wantLock) Cursor.lockState = wantLock;
            Cursor.visible = !CursorLocked;
            if (cam.nearClipPlane != 0.05f) cam.nearClipPlane = 0.05f;          // ✅ 5cm pra arma de perto não clipar

            Vector3 eye; Quaternion rot; float targetFov = fovPref; bool showHands = false;
            // There are three cases: an orbit during results or with no soldier, the death view,
            // and first person.
            if (st == St.Results || me == null)
            {
                idleT += dt;
                // The orbit looks 28° down, turns 9°/s and sits 34 units back and 6 up from
                // mapCenter. idleT is shared with UpdateIdleCamera, so the angle carries over
                // between the two.
                rot = Quaternion.Euler(28f, idleT * 9f, 0f);
                eye = mapCenter + Vector3.up * 6f - rot * Vector3.forward * 34f;
            }
            else if (!me.alive || deathCam)
            {
                Soldier killer = BySeat(me.killer);
                // The death eye rises up to 1.6 and pulls back up to 2.2 along the death yaw. For
                // example, at deadT 0.5 it is 1.0 up and 1.5 back.
                Vector3 eye2 = deathCamFrom + Vector3.up * Mathf.Min(1.6f, me.deadT * 2f) - Quaternion.Euler(0f, me.yaw, 0f) * Vector3.forward * Mathf.Min(2.2f, me.deadT * 3f);
                // The view aims at the killer's chest height when a live killer object exists and
                // it isn't self; otherwise it aims at a point 4 units ahead.
                Vector3 faceDir = (killer != null && killer != me && killer.go != null ? killer.pos + Vector3.up * 1.3f : deathCamFrom + Quaternion.Euler(0f, me.yaw, 0f) * Vector3.forward * 4f) - eye2;
                // When the target is almost at the eye, the current rotation is kept instead of
                // calling LookRotation on a near-zero vector.
                Quaternion faceRot = faceDir.sqrMagnitude > 0.01f ? Quaternion.LookRotation(faceDir) : cam.transform.rotation;
                // Both rotation and position ease from the camera's current transform, so the
                // death view glides in from wherever the camera was.
                rot = Quaternion.Slerp(cam.transform.rotation, faceRot, 1f - Mathf.Exp(-dt * 4f));
                eye = Vector3.Lerp(cam.transform.position, eye2, 1f - Mathf.Exp(-dt * 6f));
                targetFov = fovPref - 10f;
            }
            else
            {
                Vector3 e = me.Eye;
                // Eye height is smoothed, but a jump of more than 1.2 snaps at once. Smoothing
                // runs faster (30 instead of 20) while rolling or sliding.
                eyeY = Mathf.Abs(e.y - eyeY) > 1.2f ? e.y : Mathf.Lerp(eyeY, e.y, 1f - Mathf.Exp(-dt * (me.rollT >= 0f || me.sliding ? 30f : 20f)));
                eye = new Vector3(e.x, eyeY, e.z);
                Quaternion baseRot = Quaternion.Euler(0f, me.yaw, 0f);
                float planarSpeed = Combat.Flat(me.vel).magnitude;
                float strafeSpeed = Vector3.Dot(me.vel, baseRot * Vector3.right);
                // Roll sums a -9° slide tilt, a strafe tilt (speed clamped to ±8, so at most
                // ∓1.44°) and 12° per lean unit.
                float targetRoll = (me.sliding ? -9f : 0f) - Mathf.Clamp(strafeSpeed, -8f, 8f) * 0.18f - me.lean * 12f;
                float dodgePitch = 0f;
                if (me.rollT >= 0f)
                {
                    // During a roll, k traces half a sine over 0.44 s of rollT: 0 at the start, 1
                    // at 0.22 s, then back to 0. It replaces the roll with up to 24° and lowers
                    // the eye by up to 0.28.
                    float k = Mathf.Sin(Mathf.Clamp01(me.rollT / 0.44f) * Mathf.PI);
                    targetRoll = -me.rollSide * 24f * k;
                    dodgePitch = -0.28f * k;
                }
                camRoll = Mathf.Lerp(camRoll, targetRoll, 1f - Mathf.Exp(-dt * (me.rollT >= 0f ? 18f : 8f)));
                Spring(ref camDip, ref camDipV, 0f, 140f, 15f, dt);
                // After the Spring step, camDip is kept within -0.35 to 0.2 before it offsets eye
                // height and pitch.
                camDip = Mathf.Clamp(camDip, -0.35f, 0.2f);
                eye.y += camDip * 0.22f + dodgePitch;
                // The bob factor runK is nonzero only when grounded, not sliding or rolling, and
                // moving faster than 1. It scales with the fraction of SprintSpeed and loses 85%
                // at full ADS. For example, half SprintSpeed gives 0.5 at adsK 0 and 0.075 at adsK
                // 1.
                float runK = me.grounded && !me.sliding && me.rollT < 0f && planarSpeed > 1f ? Mathf.Clamp01(planarSpeed / SprintSpeed) * (1f - me.adsK * 0.85f) : 0f;
                // Vertical bob runs at twice the lateral frequency, tracing a figure-eight.
                eye.y += Mathf.Sin(vmBobT * 2f) * 0.022f * runK;
                eye += (baseRot * Vector3.right) * (Mathf.Sin(vmBobT) * 0.012f * runK);
                float vmRoll = Mathf.Sin(vmBobT) * (me.sprint ? 0.9f : 0.4f) * runK;
                Spring(ref camRollKick, ref camRollKickV, 0f, 220f, 18f, dt);   // balanço lateral da coronha
                Spring(ref camPunch, ref camPunchV, 0f, 180f, 16f, dt);          // coice vertical
                rot = Quaternion.Euler(me.pitch - camDip * 4f + camPunch, me.yaw, camRoll + vmRoll + camRollKick);

                WDef mw = W(me.weapon);
                // Non-scoped ADS FOV scales with fovPref/78, so zoom stays proportional to the
                // player's FOV. For example, adsFov 60 with fovPref 90 gives about 69.2. Scoped
                // weapons use adsFov as is.
                float adsFov = mw.scope ? mw.adsFov : mw.adsFov * fovPref / 78f;
                // Scopes blend only 0.25·adsK until adsK passes 0.95, then jump to full zoom.
                // Hands are hidden at that same threshold.
                float blend = mw.scope ? (me.adsK > 0.95f ? 1f : me.adsK * 0.25f) : me.adsK;
                targetFov = Mathf.Lerp(fovPref, adsFov, blend);
                if (me.sprint) targetFov += 6f;  // ✅ FOV forte no sprint (+6°) — sensação de velocidade
                if (me.sliding) targetFov += 8f;
                if (me.rollT >= 0f) targetFov += 4f;
                // fovKick decays faster when larger and is capped at 14. At full ADS blend only
                // 20% of it reaches the FOV.
                fovKick = Mathf.MoveTowards(fovKick, 0f, dt * (6f + fovKick * 4f));
                fovKick = Mathf.Min(fovKick, 14f);
                targetFov += fovKick * (1f - blend * 0.8f);
                showHands = !mw.scope || !(me.adsK > 0.95f);
            }

            // Shake amplitude a is shake × 0.05, or × 0.018 when CameraPrefs.Shake is off. It
            // jitters position by ±a and rotation by ±30a degrees.
            float shake = Fx.I != null ? Fx.I.shake : 0f;
            if (shake > 0f)
            {
                float a = shake * (CameraPrefs.Shake ? 0.05f : 0.018f);
                eye += new Vector3(Random.Range(-a, a), Random.Range(-a, a), Random.Range(-a, a));
                rot = rot * Quaternion.Euler(Random.Range(-a, a) * 30f, Random.Range(-a, a) * 30f, 0f);
            }

            cam.transform.SetPositionAndRotation(eye, rot);
            // The applied FOV eases toward the target at rate 14, so every FOV bonus above fades
            // in rather than snapping.
            fovNow = Mathf.Lerp(fovNow, targetFov, 1f - Mathf.Exp(-dt * 14f));
            cam.fieldOfView = fovNow;
            CameraRig.I?.SnapTo(eye, 1.5f);

            UpdateCrosshairTarget();
            // The crosshair is tested after the camera is placed, so it uses this frame's view.
            // Hands are drawn only during Play.
            UpdateViewmodel(dt, showHands && st == St.Play);
        }

        // =========================================================
        //  MIRA / BALA
        // =========================================================
        void UpdateCrosshairTarget()
        {
            crossEnemy = false;
            crossTarget = null;
            if (me == null || !me.alive || cam == null) return;
            Vector3 origin = cam.transform.position, dir = cam.transform.forward;
            // The search starts at 120 and shrinks to the nearest map hit, so soldiers behind
            // walls are skipped.
            float best = 120f;
            if (MapRay(origin, dir, 120f, out RaycastHit hit)) best = hit.distance;
            foreach (Soldier s in soldiers)
            {
                if (s == me || !s.alive) continue;
                float d = HitSoldier(s, origin, dir, best, out _);
                // If the exact head and body test misses, a looser 0.9-radius sphere 1 unit above
                // the feet still registers the target.
                if (d < 0f) d = RaySphere(origin, dir, s.pos + Vector3.up * 1f, 0.9f);
                if (d >= 0f && d <= best) { best = d; crossTarget = s; }
            }
            // crossTarget can be any nearest live soldier, but crossEnemy is set only for an
            // enemy.
            crossEnemy = crossTarget != null && Enemy(me, crossTarget);
        }

        /// <summary>
        /// A plain orbit with no soldier view: 22° down, 7°/s, 30 back and 4 up. It frees the
        /// cursor, fixes FOV at 60 and turns handCam off.
        /// </summary>
        void UpdateIdleCamera(float dt)
        {
            if (cam == null || !camOn) return;
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            idleT += dt;
            Quaternion rot = Quaternion.Euler(22f, idleT * 7f, 0f);
            Vector3 pos = mapCenter + Vector3.up * 4f - rot * Vector3.forward * 30f;
            cam.transform.SetPositionAndRotation(pos, rot);
            cam.fieldOfView = 60f;
            CameraRig.I?.SnapTo(pos, 1.5f);
            if (handCam != null && handCam.enabled) handCam.enabled = false;
        }

        // Só colliders sólidos do mapa (sem triggers nem cápsulas de personagem).
        static bool IsMapCol(Collider c)
        {
            // CharacterController and CapsuleCollider are both Collider types, so these checks
            // drop capsule-shaped bodies along with triggers.
            return c != null && !c.isTrigger && !(c is CharacterController) && !(c is CapsuleCollider);
        }

        static bool MapRay(Vector3 o, Vector3 d, float len, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            // A zero length or zero direction returns no hit before any query. The direction is
            // normalised so len is in world units.
            if (len <= 0f || d.sqrMagnitude < 1e-8f) return false;
            // RaycastNonAlloc fills the static rayHits buffer shared with MapSphere and doesn't
            // sort it, so the loop keeps the nearest hit that passes the map filter.
            int n = Physics.RaycastNonAlloc(o, d.normalized, rayHits, len, -1, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            bool found = false;
            for (int i = 0; i < n; i++)
            {
                RaycastHit h = rayHits[i];
                if (!IsMapCol(h.collider) || h.distance >= best) continue;
                best = h.distance;
                hit = h;
                found = true;
            }
            return found;
        }

        static bool MapSphere(Vector3 o, float r, Vector3 d, float len, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            // Same nearest-map-hit scan as MapRay, but sweeping a sphere of radius r.
            int n = Physics.SphereCastNonAlloc(o, r, d.normalized, rayHits, len, -1, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            bool found = false;
            for (int i = 0; i < n; i++)
            {
                RaycastHit h = rayHits[i];
                if (!IsMapCol(h.collider) || h.distance >= best) continue;
                best = h.distance;
                hit = h;
                found = true;
            }
            return found;
        }

        static bool LineClear(Vector3 a, Vector3 b)
        {
            // True when no map collider lies on the segment from a to b.
            Vector3 d = b - a;
            return !MapRay(a, d, d.magnitude, out _);
        }

        // Cabeça = esfera; corpo = cápsula. Corpo só ganha se bem mais perto que a cabeça.
        static float HitSoldier(Soldier s, Vector3 o, Vector3 d, float len, out bool head)
        {
            head = false;
            float best = -1f;
            // The head is a 0.25 sphere at HeadC, counted only within len. The body is a 0.4
            // capsule from 0.2 above the feet to BodyTop. The body overrides the head only when at
            // least 0.05 closer: head 10.00 with body 9.98 stays a head hit, while body 9.90 wins.
            // A miss returns -1.
            float hd = RaySphere(o, d, s.HeadC, 0.25f);
            if (hd >= 0f && hd <= len) { best = hd; head = true; }
            Vector3 lo = s.pos + Vector3.up * 0.2f;
            Vector3 hi = s.pos + Vector3.up * s.BodyTop;
            float bd = RayCapsule(o, d, len, lo, hi, 0.4f);
            if (bd >= 0f && (best < 0f || bd < best - 0.05f)) { best = bd; head = false; }
            return best;
        }

        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            // Solves |oc + t·d|² = r² for a unit d with no length limit. It exits early when the
            // origin is outside and the centre is behind. An origin inside returns 0. For example,
            // origin at 0, d = (0,0,1), centre (0,0,5), r = 1 gives b = -5, cc = 24, disc = 1 and
            // t = 4.
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d);
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc > 0f && b > 0f) return -1f;
            float disc = b * b - cc;
            if (disc < 0f) return -1f;
            float t = -b - Mathf.Sqrt(disc);
            return t < 0f ? 0f : t;
        }

        // Distância entre o segmento do raio e o eixo da cápsula.
        static float RayCapsule(Vector3 o, Vector3 d, float len, Vector3 a, Vector3 b, float r)
        {
            // Finds the closest points between the ray segment o..o+d·len and the axis a..b, with
            // clamped parameters t and u. t is recomputed after u is clamped.
            Vector3 ray = d * len, seg = b - a, w = o - a;
            float rr = Vector3.Dot(ray, ray);
            float rs = Vector3.Dot(ray, seg);
            float ss = Vector3.Dot(seg, seg);
            float rw = Vector3.Dot(ray, w);
            float sw = Vector3.Dot(seg, w);
            float den = rr * ss - rs * rs;
            float t = den > 1e-6f ? Mathf.Clamp01((rs * sw - ss * rw) / den) : 0f;
            float u = ss > 1e-6f ? Mathf.Clamp01((rs * t + sw) / ss) : 0f;
            t = rr > 1e-6f ? Mathf.Clamp01((rs * u - rw) / rr) : 0f;
            Vector3 pr = o + ray * t, ps = a + seg * u;
            float dist = (pr - ps).magnitude;
            if (dist > r) return -1f;
            // The entry distance backs off sqrt(r² − dist²) from the closest point, assuming unit
            // d. For example, an axis 5 ahead and 0.3 to the side with r 0.4 gives 5 − 0.265 =
            // 4.735.
            float back = Mathf.Sqrt(Mathf.Max(0f, r * r - dist * dist));
            return Mathf.Max(0f, t * len - back);
        }

        TraceHit Trace(Soldier shooter, Vector3 o, Vector3 d, float range)
        {
            // Starts as a miss at full range with the normal facing back. A map hit shortens dist,
            // and soldiers are tested only up to it, so walls block shots.
            TraceHit tr = new TraceHit { point = o + d * range, dist = range, normal = -d };
            if (MapRay(o, d, range, out RaycastHit hit))
            {
                tr.point = hit.point;
                tr.normal = hit.normal;
                tr.dist = hit.distance;
                tr.world = true;
            }
            for (int i = 0; i < soldiers.Count; i++)
            {
                Soldier s = soldiers[i];
                // Only live enemies other than the shooter are tested, so teammates don't stop the
                // trace. Each closer hit shortens dist further, leaving the nearest one.
                if (s == shooter || !s.alive || !Enemy(shooter, s)) continue;
                float t = HitSoldier(s, o, d, tr.dist, out bool head);
                if (t < 0f || t > tr.dist) continue;
                tr.dist = t;
                tr.point = o + d * t;
                tr.normal = -d;
                tr.victim = s;
                tr.head = head;
                tr.world = false;
            }
            return tr;
        }

        // =========================================================
        //  ARMA
        // =========================================================
        void UpdateWeapon(Soldier s, SIn inp, float dt)
        {
            WDef w = W(s.weapon);
            // These timers tick on every call, even when play is off or the soldier is dead. Bloom
            // decays at w.bloomMax × 2.4 + 1 per second.
            s.fireCd -= dt;
            s.bloomK = Mathf.MoveTowards(s.bloomK, 0f, dt * (w.bloomMax * 2.4f + 1f));
            // ADS needs no reload, melee, throw or roll, a swap at least 0.9 done, and not a melee
            // weapon except id 7. adsK then moves fully in adsTime seconds, with a 0.05 minimum.
            bool canAds = s.ads && s.reloadT < 0f && s.meleeT < 0f && s.throwT < 0f && s.swapT >= 0.9f && (w.kind != WKind.Melee || w.id == 7) && s.rollT < 0f;
            s.adsK = Mathf.MoveTowards(s.adsK, canAds ? 1f : 0f, dt / Mathf.Max(0.05f, w.adsTime));
            // swapT reaches 1 in about 0.3 s. ADS is gated at 0.9, and firing and lunging at 0.85.
            s.swapT = Mathf.Min(1f, s.swapT + dt * 3.3f);
            if (!CanPlay || !s.alive) return;

            // troca: pedido direto > slot > última > scroll
            int want = -1;
            // inp.want is a 1-based weapon id, with 0 meaning none.
            if (inp.want > 0) want = inp.want - 1;
            else if (inp.slot > 0) want = SlotPick(s, inp.slot);
            else if (inp.lastWeapon) want = s.prevWeapon;
            else if (inp.cycle != 0) want = CycleWeapon(s, inp.cycle);
            // A switch is refused during melee or throw. When it happens it ends this frame's
            // processing.
            if (want >= 0 && want != s.weapon && Has(s, want) && s.meleeT < 0f && s.throwT < 0f)
            {
                SwitchTo(s, want);
                return;
            }

            // Melee timing counts from 0. meleeHit makes the strike apply once when the timer
            // crosses its mark, and meleeT = -1 ends the state.
            if (s.meleeT >= 0f)
            {
                s.meleeT += dt;
                if (w.id == 7)
                {
                    if (!s.meleeHit && s.meleeT >= (s.meleeLunge ? 0.16f : 0.17f))
                    {
                        s.meleeHit = true;
                        GreatSwing(s, s.meleeLunge);
                    }
                    if (s.meleeT >= (s.meleeLunge ? 0.72f : w.interval)) s.meleeT = -1f;
                    return;
                }
                // Quick melee strikes at 0.14 s with 50 and ends at 0.55 s. ADS melee strikes at
                // 0.1 s with 90 and ends at 0.85 s. Otherwise the strike is 55 at 0.1 s, ending at
                // interval.
                if (!s.meleeHit && s.meleeT >= (s.meleeQuick ? 0.14f : 0.1f))
                {
                    s.meleeHit = true;
                    DoMelee(s, s.meleeQuick ? 50f : s.ads ? 90f : 55f);
                }
                if (s.meleeT >= (s.meleeQuick ? 0.55f : s.ads ? 0.85f : w.interval)) s.meleeT = -1f;
                return;
            }

            if (s.throwT >= 0f)
            {
                // The grenade is released only on the frame throwT crosses 0.3 s, so it is thrown
                // once. The throw ends at 0.68 s and blocks everything else meanwhile.
                float prev = s.throwT;
                s.throwT += dt;
                if (prev < 0.3f && s.throwT >= 0.3f) ThrowGrenade(s);
                if (s.throwT >= 0.68f) s.throwT = -1f;
                return;
            }

            if (inp.nextGren) NextGrenade(s);
            // During a roll, processing continues only if a reload is running, so reloads keep
            // progressing while nothing new starts.
            if (s.rollT >= 0f && s.reloadT < 0f) return;

            // estocada da arma pesada
            if (inp.melee && w.id == 7 && s.fireCd <= 0f && s.swapT >= 0.85f)
            {
                s.meleeT = 0f;
                s.meleeQuick = false;
                s.meleeLunge = true;
                s.meleeHit = false;
                s.fireCd = 1.3f;
                s.lungeT = 0f;
                Vector3 fwd = Combat.Flat(s.Fwd);
                // The lunge follows the flattened facing, falling back to yaw when the facing is
                // nearly vertical. fireCd 1.3 blocks another lunge until it runs out.
                s.lungeDir = fwd.sqrMagnitude > 0.01f ? fwd.normalized : Quaternion.Euler(0f, s.yaw, 0f) * Vector3.forward;
                s.ads = false;
                if (s.isMe)
                {
                    VmGreat(true);
                    Sfx.Play(Snd.Dash, 0.45f, 0.9f, 0.06f);
                    fovKick += 6f;
                }
                return;
            }

            // faca rápida
            if (inp.melee && w.kind != WKind.Melee)
            {
                s.reloadT = -1f;
                s.meleeT = 0f;
                s.meleeQuick = true;
                s.meleeHit = false;
                if (s.isMe) VmMelee(true);
                return;
            }

            // Needs ammo of the selected grenade type. Like quick melee, it cancels any reload.
            if (inp.grenade && s.gren[s.grenSel] > 0)
            {
                s.reloadT = -1f;
                s.throwT = 0f;
                if (s.isMe) VmThrow();
                return;
            }

            if (s.reloadT >= 0f)
            {
                s.reloadT += dt;
                if (w.shellLoad)
                {
                    // cartucho a cartucho; atirar interrompe
                    if (inp.fireDown && s.mag[w.id] > 0)
                        s.reloadT = -1f;
                    else if (s.reloadT >= w.shellTime)
                    {
                        // Each shellTime adds one shell and restarts the timer. For example, mag
                        // 2/6, reserve 10 and shellTime 0.5 end after 2 s at 6 with reserve 6.
                        // Loading stops when full or when reserve is empty.
                        s.reloadT = 0f;
                        if (s.reserve[w.id] > 0 && s.mag[w.id] < w.mag)
                        {
                            s.mag[w.id]++;
                            s.reserve[w.id]--;
                            if (s.isMe)
                            {
                                VmShell();
                                Sfx.Play(Snd.Click, 0.4f, 0.8f, 0.06f);
                            }
                        }
                        if (s.mag[w.id] >= w.mag || s.reserve[w.id] <= 0)
                        {
                            s.reloadT = -1f;
                            if (s.isMe)
                            {
                                VmPump();
                                Sfx.Play(Snd.Creak, 0.35f, 1.5f, 0.06f);
                            }
                        }
                    }
                    if (s.reloadT >= 0f) return;
                }
                else
                {
                    // A magazine reload waits reloadLen, then moves min(missing, reserve). For
                    // example, mag 30 holding 12 with reserve 10 becomes 22 with reserve 0.
                    if (s.reloadT < s.reloadLen) return;
                    int n = Mathf.Min(w.mag - s.mag[w.id], s.reserve[w.id]);
                    s.mag[w.id] += n;
                    s.reserve[w.id] -= n;
                    s.reloadT = -1f;
                }
            }

            // A roll blocks starting a reload or firing.
            if (s.rollT >= 0f) return;
            if (w.kind != WKind.Melee && inp.reload && s.mag[w.id] < w.mag && s.reserve[w.id] > 0)
            {
                StartReload(s);
                return;
            }
            if (s.swapT < 0.85f) return;

            // Weapon 7's primary swing starts only when not aiming, with cooldown set to interval.
            if (w.id == 7)
            {
                if (inp.fire && !s.ads && s.fireCd <= 0f)
                {
                    s.meleeT = 0f;
                    s.meleeQuick = false;
                    s.meleeLunge = false;
                    s.meleeHit = false;
                    s.fireCd = w.interval;
                    if (s.isMe) VmGreat(false);
                }
                return;
            }

            if (w.kind == WKind.Melee)
            {
                if ((inp.fire || inp.ads) && s.fireCd <= 0f)
                {
                    s.meleeT = 0f;
                    s.meleeQuick = false;
                    s.meleeHit = false;
                    // An ADS swing uses a 0.85 cooldown, matching when that swing ends.
                    s.fireCd = s.ads ? 0.85f : w.interval;
                    if (s.isMe) VmMelee(false);
                }
                return;
            }

            // Auto and Chain fire while held; every other kind needs a fresh press.
            bool trigger = w.kind == WKind.Auto || w.kind == WKind.Chain ? inp.fire : inp.fireDown;
            if (trigger && s.fireCd <= 0f)
            {
                // Firing on an empty mag sets a 0.3 cooldown and reloads if there is reserve;
                // otherwise the local player gets a click and a toast.
                if (s.mag[w.id] <= 0)
                {
                    s.fireCd = 0.3f;
                    if (s.reserve[w.id] > 0)
                    {
                        StartReload(s);
                        return;
                    }
                    if (s.isMe)
                    {
                        Sfx.Play(Snd.Click, 0.5f, 1.6f, 0f);
                        Toast("SEM MUNIÇÃO", new Color(1f, 0.6f, 0.4f), 1f);
                    }
                    return;
                }
                Fire(s, w);
            }
            else if (s.mag[w.id] <= 0 && s.reserve[w.id] > 0 && !inp.fire && s.fireCd <= 0f)
                StartReload(s);
        }

        int CycleWeapon(Soldier s, int dir)
        {
            // Walks SlotOrder from the current position in direction dir, wrapping, and returns
            // the first owned weapon. The double modulo keeps negatives in range: at 0, dir -1, n
            // 5 gives index 4. An unlisted current weapon starts from index 0.
            int n = SlotOrder.Length;
            int at = System.Array.IndexOf(SlotOrder, s.weapon);
            if (at < 0) at = 0;
            for (int i = 1; i <= n; i++)
            {
                int k = ((at + (dir > 0 ? i : -i)) % n + n) % n;
                if (Has(s, SlotOrder[k])) return SlotOrder[k];
            }
            return s.weapon;
        }

        // Mesmo slot de novo = próxima arma do slot depois da atual.
        int SlotPick(Soldier s, int slot)
        {
            // first is the earliest owned weapon in the slot other than the current one; after is
            // the first owned one past the current. With A (current), B and C owned, repeated
            // presses go B, C, then A. Nothing else owned returns -1, which UpdateWeapon ignores.
            int first = -1, after = -1;
            bool seenCur = false;
            foreach (int id in SlotOrder)
            {
                if (W(id).slot != slot) continue;
                if (id == s.weapon) seenCur = true;
                else if (Has(s, id))
                {
                    if (first < 0) first = id;
                    if (seenCur && after < 0) after = id;
                }
            }
            return after < 0 ? first : after;
        }

        void SwitchTo(Soldier s, int wid)
        {
            // prevWeapon changes only on a real switch, so the last-weapon key toggles between
            // two. swapT 0 restarts the raise, and fireCd is at least 0.12.
            if (s.weapon != wid) s.prevWeapon = s.weapon;
            s.weapon = wid;
            s.reloadT = -1f;
            s.swapT = 0f;
            s.fireCd = Mathf.Max(s.fireCd, 0.12f);
            s.adsK = 0f;
            if (s.isMe)
            {
                OnMyWeaponChanged(false);
                Sfx.Play(Snd.WeaponSwap, 0.4f, 1.1f, 0.06f);
            }
        }

        void NextGrenade(Soldier s)
        {
            // Tries the next three indices cyclically, and the third is the current one. With no
            // grenades at all the selection is unchanged.
            for (int i = 1; i <= 3; i++)
            {
                int k = (s.grenSel + i) % 3;
                if (s.gren[k] <= 0) continue;
                s.grenSel = k;
                if (s.isMe) Sfx.Play(Snd.Click, 0.4f, 1.3f, 0f);
                return;
            }
        }

        void StartReload(Soldier s)
        {
            WDef w = W(s.weapon);
            // A running reload is never restarted, and melee weapons never reload.
            if (s.reloadT >= 0f || w.kind == WKind.Melee) return;
            s.reloadT = 0f;
            // Shell loading times one shell. A magazine reload takes 12% longer from empty; for
            // example, 2.0 s becomes 2.24 s.
            s.reloadLen = w.shellLoad ? w.shellTime : w.reload * (s.mag[w.id] == 0 ? 1.12f : 1f);
            s.adsK = 0f;
            if (s.isMe)
            {
                VmReload();
                Sfx.Play(Snd.Click, 0.45f, 0.85f, 0f);
            }
        }
    }
}
