/*
 * Builds the first-person hands-and-weapon pose every frame. UpdateViewmodel keeps a second hand
 * camera matched to the main camera and shows it only while the player is alive and showing is
 * requested. It rebuilds the model when the weapon changes, then sums layered offsets into one
 * local position and rotation for vmPivot: rest pose, bob, look lag, springs, movement poses, wall
 * press, swap tuck, reload, melee and throw. AnimateReload resets reload-driven parts to their
 * homes and adds its pose into the same pos and rot by reference. Ease and Spring are the shared
 * shaping helpers, and timers such as vmPumpT, vmThrowT and vmMeleeT use a negative value to mean
 * idle.
 */
using UnityEngine;

namespace SelvaNex
{
    // Hands-and-weapon first-person view-model.
    // Mechanics are untouched — this is pure presentation.
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// AnimateReload adds 500 to this each time a magazine reload crosses 68% of its phase.
        /// </summary>
        private float vmSpinV;   // orb spin momentum (set on reload seat)
        /// <summary>
        /// Set to 1 at the same 68% reload crossing as vmSpinV and vmSlap.
        /// </summary>
        private float vmCoreFlare; // orb core flare on impact

        /// <summary>
        /// The camera sync and the light decay run before the visibility early-returns, so they
        /// still happen while the view-model is hidden.
        /// </summary>
        private void UpdateViewmodel(float dt, bool show)
        {
            // EnsureHandCam may leave handCam null, and then nothing else in the frame runs.
            EnsureHandCam();
            if (handCam == null) return;

            // Keep the hand camera locked to the main camera (same render instant).
            handCam.transform.SetPositionAndRotation(cam.transform.position, cam.transform.rotation);

            // Muzzle light decays.
            if (vmLight != null)
            {
                // Decays at 40 units per second, so an intensity of 2 reaches zero in 0.05 s.
                // Below 0.01 the light is switched off rather than left on at near zero.
                vmLight.intensity = Mathf.MoveTowards(vmLight.intensity, 0f, dt * 40f);
                if (vmLight.intensity <= 0.01f) vmLight.enabled = false;
            }

            // The enabled and active states are written only when they differ, so steady frames
            // make no redundant toggles.
            bool want = show && me != null && me.alive;
            if (handCam.enabled != want) handCam.enabled = want;
            if (vmRoot != null && vmRoot.gameObject.activeSelf != want) vmRoot.gameObject.SetActive(want);
            if (!want || vmRoot == null) return;

            // Rebuilds when the equipped weapon differs from the one the model was built for. The
            // next line stops if the build left vp or vmPivot missing.
            if (vmBuiltFor != me.weapon) BuildViewmodel(me.weapon);
            if (vp == null || vmPivot == null) return;
            WDef w = W(me.weapon);

            // Aim blend is eased, and the hand camera narrows from 66 degrees at hip to 56 when
            // fully aimed.
            float ads = Ease(me.adsK);
            handCam.fieldOfView = Mathf.Lerp(66f, 56f, ads);

            // ---- Input-driven lag + strafe lean ---------------------------------------
            Vector2 lookNow = new Vector2(lookYaw, lookPitch);
            // DeltaAngle handles yaw wraparound, so turning from 359 to 1 gives 2 rather than
            // -358. Pitch uses a plain difference.
            Vector2 lookDelta = new Vector2(Mathf.DeltaAngle(vmLookPrev.x, lookNow.x), lookNow.y - vmLookPrev.y);
            vmLookPrev = lookNow;
            // Lag opposes the yaw change at 0.6 degrees per degree of look, clamped to ±6, and
            // drops to 25% when fully aimed. A 5 degree turn gives a target of -3.
            Vector2 lagTarget = new Vector2(Mathf.Clamp(-lookDelta.x * 0.6f, -6f, 6f),
                                            Mathf.Clamp(lookDelta.y * 0.6f, -6f, 6f)) * (1f - ads * 0.75f);
            // Stiffness 90 with damping 14 is slightly underdamped: 14 / (2·√90) ≈ 0.74, so the
            // sway overshoots a little before settling.
            Spring(ref vmSway.x, ref vmSwayV.x, lagTarget.x, 90f, 14f, dt);
            Spring(ref vmSway.y, ref vmSwayV.y, lagTarget.y, 90f, 14f, dt);

            // Movement bob counts only while grounded, not sliding and not rolling (rollT < 0).
            // Planar speed is normalised so 5.4 or more gives full bob.
            float planar = Combat.Flat(me.vel).magnitude;
            float moveK = (me.grounded && !me.sliding && me.rollT < 0f)
                ? Mathf.Clamp01(planar / 5.4f) : 0f;
            vmSprintK = Mathf.MoveTowards(vmSprintK, me.sprint ? 1f : 0f, dt * 5f);

            // Head-bob.
            vmBobT += dt * (me.sprint ? 13f : 8.5f) * Mathf.Max(moveK, 0.0001f);
            // bob2 is a slow, time-based idle drift, independent of movement, that adds even when
            // standing still.
            float bob2 = Time.time * 1.4f;
            // Step bob scales with movement and keeps only 15% of its size when fully aimed.
            float bobScale = moveK * (1f - ads * 0.85f);
            // Vertical bob uses -|cos|, so the weapon only dips below rest and dips twice per
            // side-to-side cycle.
            Vector3 bobPos = new Vector3(Mathf.Sin(vmBobT) * 0.012f * (1f + vmSprintK * 1.2f),
                                         -Mathf.Abs(Mathf.Cos(vmBobT)) * 0.013f * (1f + vmSprintK * 1.5f), 0f) * bobScale;
            bobPos += new Vector3(Mathf.Sin(bob2 * 0.5f) * 0.002f,
                                  Mathf.Sin(bob2) * 0.0025f, 0f) * (1f - ads * 0.8f);
            float roll = Mathf.Sin(vmBobT) * (2f + vmSprintK * 4f) * bobScale;

            // Recoil/kick springs.
            Spring(ref vmRecoil, ref vmRecoilV, 0f, 260f, 24f, dt);
            // All four kick springs pull back to zero; stiffer, more damped ones return faster.
            // Only their decay happens here.
            Spring(ref vmKickBack, ref vmKickBackV, 0f, 320f, 26f, dt);
            Spring(ref vmKickYaw, ref vmKickYawV, 0f, 200f, 20f, dt);
            Spring(ref vmKickRoll, ref vmKickRollV, 0f, 180f, 18f, dt);
            // Linear decay: a landing kick of 1 clears in about 0.29 s, a hurt kick of 1 in 0.2 s.
            vmLandKick = Mathf.MoveTowards(vmLandKick, 0f, dt * 3.5f);
            vmHurtKick = Mathf.MoveTowards(vmHurtKick, 0f, dt * 5f);

            // Slide strafe lean & vertical inertia.
            Quaternion ygq = Quaternion.Euler(0f, me.yaw, 0f);
            // Velocity is projected onto the yaw-only right vector, so the lean ignores pitch. 7.9
            // units of sideways speed gives a lean target of 1.
            float locStrafe = Vector3.Dot(me.vel, ygq * Vector3.right);
            Spring(ref vmStrafe, ref vmStrafeV, Mathf.Clamp(locStrafe / 7.9f, -1.2f, 1.2f), 90f, 15f, dt);
            // Falling gives a positive target, so -6 velocity gives 0.5. The range is -0.8 to 1,
            // and the target is zero on the ground.
            Spring(ref vmVert, ref vmVertV, me.grounded ? 0f : Mathf.Clamp(-me.vel.y / 12f, -0.8f, 1f), 70f, 12f, dt);

            // ---- Pose targets ---------------------------------------------------------
            vmSlidePose = Mathf.MoveTowards(vmSlidePose, me.sliding ? 1f : 0f, dt * 7f);
            // rp is a sine arc across a 0.44 s roll: 0 at the start, 1 at 0.22 s and 0 at the end.
            // It is signed by rollSide and smoothed exponentially at rate 22, which keeps the
            // blend frame-rate independent.
            float rp = me.rollT >= 0f ? Mathf.Sin(Mathf.Clamp01(me.rollT / 0.44f) * Mathf.PI) : 0f;
            vmRollPose = Mathf.Lerp(vmRollPose, rp * me.rollSide, 1f - Mathf.Exp(-dt * 22f));

            Vector3 restHip = new Vector3(vp.hip.x + 0.06f, vp.hip.y - 0.005f, vp.hip.z + 0.08f);
            // The aimed rest has zero sideways offset and is lowered by the scaled sight height.
            Vector3 restAds = new Vector3(0f, -vp.sightY * VmScale, vp.adsZ + 0.04f);
            // Melee weapons keep the hip rest, so aiming does not move them.
            if (w.kind == WKind.Melee) restAds = restHip;
            Vector3 pos = Vector3.Lerp(restHip, restAds, ads) + bobPos;
            // Every later layer multiplies onto rot, and quaternion products depend on order, so
            // reordering these blocks changes the final pose.
            Quaternion rot = Quaternion.Euler(0f, 0f, roll);

            // Sprint: down, inward, pitched.
            pos += new Vector3(-0.04f, -0.035f, -0.02f) * vmSprintK;
            rot *= Quaternion.Euler(12f * vmSprintK, -28f * vmSprintK, 10f * vmSprintK);
            // Slide: tucked, rolled.
            pos += new Vector3(-0.03f, -0.04f, -0.015f) * vmSlidePose + Vector3.up * (Mathf.Sin(Time.time * 38f) * 0.002f * vmSlidePose);
            rot *= Quaternion.Euler(6f * vmSlidePose, -6f * vmSlidePose, 24f * vmSlidePose);
            // Roll: dip, rotate toward the camera axis.
            float rpa = Mathf.Abs(vmRollPose);
            pos += new Vector3(-0.05f * vmRollPose, -0.09f * rpa, -0.06f * rpa);
            rot *= Quaternion.Euler(28f * rpa, 0f, -38f * vmRollPose);
            // Airborne: raise & push back; lean with strafing.
            pos += new Vector3(-vmStrafe * 0.012f, -vmVert * 0.03f, 0f) * (1f - ads * 0.7f);
            rot *= Quaternion.Euler(vmVert * 6f * (1f - ads * 0.6f), 0f, -vmStrafe * 5f * (1f - ads * 0.6f));

            // ADS sway (damped: input-made, not motion). Kick: biggest retract shows while scoped.
            rot *= Quaternion.Euler(vmSway.y, vmSway.x, -vmSway.x * 0.6f);
            pos += new Vector3(vmSway.x * 0.0018f, vmSway.y * 0.0018f, 0f);
            float rbk = vmRecoil;
            // Recoil pushes back 0.012 per unit (1.4× for shotguns) and lifts slightly, plus a
            // separate kick-back term.
            pos += new Vector3(0f, rbk * 0.002f, -rbk * 0.012f * (w.kind == WKind.Shotgun ? 1.4f : 1f) - vmKickBack * 0.02f);
            // Muzzle climb is 1.8 degrees per recoil unit for sniper and shotgun and 1.1
            // otherwise, halved at full aim.
            rot *= Quaternion.Euler(-rbk * (w.kind == WKind.Sniper || w.kind == WKind.Shotgun ? 1.8f : 1.1f) * (1f - ads * 0.5f),
                                    vmKickYaw * 0.05f, vmKickRoll * 0.06f * (1f - ads * 0.6f));
            // Landing + hurt judder.
            pos += Vector3.down * (vmLandKick * 0.035f);
            // The hurt judder oscillates through Sin(time·60) and fades as vmHurtKick decays.
            rot *= Quaternion.Euler(vmLandKick * 5f + Mathf.Sin(Time.time * 60f) * vmHurtKick * 1.5f, 0f, 0f);
            // vmSlap decays from 1 in about 0.17 s; the reload sets it to 1 at 68% for a seating
            // bump.
            vmSlap = Mathf.MoveTowards(vmSlap, 0f, dt * 6f);
            pos += Vector3.up * (vmSlap * 0.012f);
            rot *= Quaternion.Euler(-vmSlap * 5f, 0f, -vmSlap * 4f);

            // Wall press: pull back when close to a wall.
            if (MapRay(cam.transform.position, cam.transform.forward, 0.85f, out var wall))
            {
                // Press is 0 at 0.85 m and 1 at contact. At 0.425 m it is 0.5, pulling the weapon
                // back 0.06 and yawing it 17.5 degrees.
                float press = 1f - wall.distance / 0.85f;
                pos += new Vector3(0.02f, -0.06f, -0.12f) * press;
                rot *= Quaternion.Euler(10f * press, -35f * press, 0f);
            }

            // Weapon swap tuck.
            float sw = Mathf.Clamp01(me.swapT);
            // At swapT 0 the weapon is fully tucked: 0.28 down, 0.05 right and heavily rotated. At
            // 1 it is at rest. swK adds a settle bump over the last 40%, peaking at 0.35 when
            // swapT is 0.8.
            float swE = Ease(sw);
            float swK = sw > 0.6f ? Mathf.Sin((sw - 0.6f) / 0.4f * Mathf.PI) * 0.35f : 0f;
            pos += Vector3.down * (1f - swE) * 0.28f + Vector3.right * (1f - swE) * 0.05f;
            rot *= Quaternion.Euler((1f - swE) * 45f - swK * 6f, (1f - swE) * -20f, (1f - swE) * -40f + swK * 4f);

            // ---------------------------------------------------------------------- Reload
            AnimateReload(w, ref pos, ref rot, dt);

            // -------------------------------------------------------------------- Melee
            if (me.weapon == 7)
                GreatswordPose(w, ref pos, ref rot, dt);
            else if (vmMeleeT >= 0f)
            {
                // Weapon 7 takes GreatswordPose instead. Other melee swings run while vmMeleeT ≥
                // 0.
                vmMeleeT += dt;
                // Quick flicks last 0.55 s and aimed lunges 0.85 s; a normal swing uses the
                // weapon's fire interval.
                float duration = vmMeleeQuick ? 0.55f : (me.ads ? 0.85f : w.interval);
                float mt = Mathf.Clamp01(vmMeleeT / duration);
                // Swing rises over the first 25% of the duration and eases back over the remaining
                // 75%.
                float swing = mt < 0.25f ? Ease(mt / 0.25f) : 1f - Ease((mt - 0.25f) / 0.75f);
                if (vmMeleeQuick)
                { // flick: small, fast
                    pos += new Vector3(-0.12f, 0.03f, 0.1f) * swing;
                    rot *= Quaternion.Euler(-10f * swing, -55f * swing, -35f * swing);
                }
                else if (me.ads)
                { // over-the-shoulder lunge
                    pos += new Vector3(-0.10f, 0.04f, 0.18f) * swing;
                    rot *= Quaternion.Euler(-70f * swing, -10f * swing, 0f);
                }
                else
                { // big sideways swing
                    pos += new Vector3(-0.2f * swing, 0.02f, 0.06f * swing);
                    rot *= Quaternion.Euler(-20f * swing, -70f * swing, -60f * swing);
                }
                // Setting -1 marks the swing finished, so later frames fall through to the idle
                // melee pose.
                if (vmMeleeT >= duration) vmMeleeT = -1f;
            }
            else if (w.kind == WKind.Melee)
            { // Idle: blade up and out
                // A fixed idle pose, applied only to melee weapons when no swing is running.
                rot *= Quaternion.Euler(-60f, 0f, 20f);
            }

            // ----------------------------------------------------------- Grenade throw
            if (vmThrowArm != null)
            {
                // The throw arm is shown only while the throw timer is non-negative.
                bool throwing = vmThrowT >= 0f;
                if (vmThrowArm.gameObject.activeSelf != throwing) vmThrowArm.gameObject.SetActive(throwing);
                if (throwing)
                {
                    vmThrowT += dt;
                    // The throw lasts 0.68 s. The main weapon dips over the first 20%, holds, then
                    // returns over the last 25%.
                    float tt = Mathf.Clamp01(vmThrowT / 0.68f);
                    float dip = tt < 0.2f ? Ease(tt / 0.2f) : tt > 0.75f ? 1f - Ease((tt - 0.75f) / 0.25f) : 1f;
                    pos += new Vector3(0.04f, -0.22f, -0.05f) * dip;
                    rot *= Quaternion.Euler(30f * dip, 0f, 0f);
                    // The arm raises until 44%, then the release thrust runs from 44% to 60%,
                    // pushing forward 0.35 and pitching 90 degrees.
                    float raise = tt < 0.44f ? Ease(tt / 0.44f) : 1f;
                    float release = tt < 0.44f ? 0f : Ease(Mathf.Clamp01((tt - 0.44f) / 0.16f));
                    vmThrowArm.localPosition = new Vector3(-0.16f,
                                                           Mathf.Lerp(-0.35f, -0.08f, raise) + release * 0.05f,
                                                           Mathf.Lerp(0.2f, 0.12f, raise) + release * 0.35f);
                    vmThrowArm.localRotation = Quaternion.Euler(Mathf.Lerp(10f, -40f, raise) + release * 90f, 20f, 0f);
                    // Looks up the child by name every frame; if it is absent, only the orb steps
                    // are skipped.
                    Transform orb = vmThrowArm.Find("Orbe");
                    // The orb hides just after the release starts (47%), matching the moment it
                    // leaves the hand.
                    bool orbOn = tt < 0.47f;
                    if (orb != null && orb.gameObject.activeSelf != orbOn) orb.gameObject.SetActive(orbOn);
                    if (orb != null) orb.Rotate(0f, 200f * dt, 0f, Space.Self);
                    // Resetting to -1 hides the arm on the next frame through the activeSelf check
                    // above.
                    if (tt >= 1f) vmThrowT = -1f;
                }
            }

            // Assemble.
            vmPivot.localPosition = pos;
            // The assembled pose is written once, after every layer has added its part.
            vmPivot.localRotation = rot;

            // One-frame sprite flash.
            if (vmFlash != null)
            {
                // While on, the flash grows by a factor of (1 + 7·dt) each frame and spins at 400
                // degrees per second.
                vmFlashT -= dt;
                bool fOn = vmFlashT > 0f;
                if (vmFlash.gameObject.activeSelf != fOn) vmFlash.gameObject.SetActive(fOn);
                if (fOn) { vmFlash.localScale *= 1f + dt * 7f; vmFlash.Rotate(0f, 0f, 400f * dt); }
            }

            // Runs after the pivot is placed, so its effects see this frame's pose.
            UpdateVmFx(dt, w);
        }

        // Detach/grab animations for the active weapon, driven by me.reloadT (weapon-specific).
        private void AnimateReload(WDef w, ref Vector3 pos, ref Quaternion rot, float dt)
        {
            // Each of these parts may be null, and each use below is guarded.
            Transform mag = vp.mag, slide = vp.slide, extra = vp.extra;
            // Restore homes first; each block below layers its own pose.
            if (mag != null) mag.localPosition = vmMagHome;
            if (slide != null) slide.localPosition = vmSlideHome;
            if (vmArmL != null)
            {
                vmArmL.localPosition = vmArmLHome;
                vmArmL.localRotation = vmArmLRotHome;
            }
            // Bolt and sniper weapons animate extra by scale, not position, so only their scale is
            // reset.
            if (extra != null && w.kind != WKind.Bolt && w.kind != WKind.Sniper) extra.localPosition = vmExtraHome;
            if (extra != null && (w.kind == WKind.Bolt || w.kind == WKind.Sniper)) extra.localScale = Vector3.one;
            if (slide != null)
            {
                // Slide blowback comes from recoil: vmRecoil·0.08 is clamped to 1, so recoil of
                // 12.5 or more gives the full 0.045 travel.
                if (w.kind == WKind.Semi)
                    slide.localPosition = vmSlideHome + Vector3.back * Mathf.Clamp01(vmRecoil * 0.08f) * 0.045f;
                else if (w.kind == WKind.Auto)
                    slide.localPosition = vmSlideHome + Vector3.back * Mathf.Clamp01(vmRecoil * 0.08f) * 0.03f;
            }

            // Shotgun pump: rack sweep, creak at 0.2s.
            if (vmPumpT >= 0f && slide != null)
            {
                vmPumpT += dt;
                // The pump waits 0.18 s, then travels back and forward over 0.42 s, and the timer
                // clears at 0.62.
                float pp = Mathf.Clamp01((vmPumpT - 0.18f) / 0.42f);
                float pump = pp < 0.5f ? Ease(pp * 2f) : 1f - Ease((pp - 0.5f) * 2f);
                slide.localPosition = vmSlideHome + Vector3.back * 0.09f * pump;
                if (vmArmL != null) vmArmL.localPosition = vmArmLHome + Vector3.back * 0.09f * pump;
                rot *= Quaternion.Euler(-4f * pump, 0f, 6f * pump);
                // Comparing the previous time (vmPumpT - dt) with the current one fires the creak
                // once, on the frame that crosses 0.2 s.
                if (vmPumpT - dt < 0.2f && vmPumpT >= 0.2f) Sfx.Play(Snd.Creak, 0.3f, 1.6f, 0f);
                if (vmPumpT >= 0.62f) vmPumpT = -1f;
            }

            // Bolt / Scout: up-then-down bolt; Sniper also slides the scope forward & stretches.
            if (w.kind == WKind.Sniper || w.kind == WKind.Bolt)
            {
                // dk is progress over 90% of the interval (at least 0.1 s) and is 1 when no draw
                // is running. It is computed before the timer advances this frame.
                float dk = vmDrawT >= 0f ? Mathf.Clamp01(vmDrawT / Mathf.Max(0.1f, w.interval * 0.9f)) : 1f;
                if (vmDrawT >= 0f) { vmDrawT += dt; if (vmDrawT >= w.interval) vmDrawT = -1f; }
                if (w.kind == WKind.Sniper && slide != null)
                {
                    // The sniper slide starts 0.12 forward and eases home after 15%, while the
                    // scope stretches up to 6% taller.
                    float bk = dk < 0.15f ? 0f : Ease((dk - 0.15f) / 0.85f);
                    slide.localPosition = vmSlideHome + Vector3.forward * 0.12f * (1f - bk);
                    if (extra != null) extra.localScale = new Vector3(1f, 1f + 0.06f * bk, 1f);
                }
                else if (slide != null && dk < 1f)
                {
                    // The bolt lift follows a sine arc, reaching 60 degrees at dk 0.5.
                    float lift = Mathf.Sin(dk * Mathf.PI);
                    slide.localRotation = Quaternion.Euler(-60f * lift, 0f, 0f);
                    // Left hand hovers over the bolt.
                    if (vmArmL != null) vmArmL.localPosition = vmArmLHome + new Vector3(0.03f, 0.12f * lift, -0.12f * lift);
                }
                else if (slide != null) slide.localRotation = Quaternion.identity;
            }

            // With no reload running, the cue tracker is reset and a shell-loading weapon's shell
            // is hidden.
            if (me.reloadT < 0f)
            {
                vmReloadPrev = -1f;
                if (w.shellLoad) { vmShellAnim = 0f; }
                if (extra != null && w.shellLoad) extra.gameObject.SetActive(false);
                return;
            }

            // Shell-loading weapons use their own pose and skip the magazine sequence below.
            if (w.shellLoad)
            {
                // Shell chambered into the tube.
                rot *= Quaternion.Euler(-6f, 10f, -24f);
                pos += new Vector3(-0.02f, 0.02f, 0f);
                // t rises from 0 to 1 as vmShellAnim drains at 2.4 per second, so a value of 1
                // drains in about 0.42 s.
                vmShellAnim = Mathf.MoveTowards(vmShellAnim, 0f, dt * 2.4f);
                float t = 1f - vmShellAnim;
                if (extra != null)
                {
                    extra.gameObject.SetActive(true);
                    // The shell rises from its offset to home over the first half of t.
                    extra.localPosition = vmExtraHome + new Vector3(0.06f, -0.12f, 0f)
                                        * (1f - Ease(Mathf.Clamp01(t * 2f)));
                }
                if (vmArmL != null)
                {
                    float s = Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI);
                    // The left hand stays between 60% and 100% of the way to the shell, reaching
                    // it at the middle of t.
                    vmArmL.localPosition = Vector3.Lerp(vmArmLHome, vmExtraHome + new Vector3(0f, -0.04f, -0.02f), 0.6f + 0.4f * s);
                    vmArmL.localRotation = Quaternion.Euler(10f, 60f, -40f);
                }
                return;
            }

            // Length is floored at 0.05 to avoid dividing by zero. phase runs from 0 to 1 across
            // the reload.
            float len = Mathf.Max(0.05f, me.reloadLen);
            float phase = Mathf.Clamp01(me.reloadT / len);
            // The tuck eases in over 0–15%, holds, then eases out over 88–100%.
            float tuck = phase < 0.15f ? Ease(phase / 0.15f) : phase > 0.88f ? 1f - Ease((phase - 0.88f) / 0.12f) : 1f;
            rot *= Quaternion.Euler(-8f * tuck, 12f * tuck, 26f * tuck);
            pos += new Vector3(-0.02f, 0.015f, -0.02f) * tuck;

            // Grip hand down to the mag.
            bool bolt = w.kind == WKind.Bolt;
            // Bolt weapons lift the magazine up; others drop it down.
            Vector3 drop = bolt ? Vector3.up : Vector3.down;
            float down = 0f;
            // down is 0 until 15%, eases to 1 by 35%, holds until 50%, and returns to 0 by 72%.
            if (phase < 0.15f) down = 0f;
            else if (phase < 0.35f) down = Ease((phase - 0.15f) / 0.20f);
            else if (phase < 0.50f) down = 1f;
            else if (phase < 0.72f) down = 1f - Ease((phase - 0.50f) / 0.22f);

            if (mag != null)
            {
                mag.localPosition = vmMagHome + drop * 0.3f * down;
                mag.localRotation = Quaternion.Euler(25f * down, 0f, 0f);
                // The magazine is hidden between 20% and 47%, while it is off the weapon.
                bool magOn = !(phase > 0.20f && phase < 0.47f);
                if (mag.gameObject.activeSelf != magOn) mag.gameObject.SetActive(magOn);
            }
            if (vmArmL != null)
            {
                // The hand reaches out by 12%, stays until 78%, and returns by 90%.
                float reach = phase < 0.12f ? Ease(phase / 0.12f)
                            : phase < 0.78f ? 1f : 1f - Ease((phase - 0.78f) / 0.12f);
                Vector3 grip = vmMagHome + drop * (0.3f * down) + new Vector3(-0.03f, bolt ? 0.05f : -0.06f, -0.02f);
                Vector3 tLocal = Vector3.Lerp(vmArmLHome, grip, reach);
                // Between 33% and 50% the hand dips an extra 0.25 in a sine arc, deepest at about
                // 41.5%.
                if (phase > 0.33f && phase < 0.50f)
                    tLocal += Vector3.down * 0.25f * Mathf.Sin((phase - 0.33f) / 0.17f * Mathf.PI);
                vmArmL.localPosition = tLocal;
                vmArmL.localRotation = Quaternion.Slerp(vmArmLRotHome, Quaternion.Euler(-10f, 20f, -20f), reach);
            }

            // Cock at ~78%.
            if (slide != null && phase > 0.76f && phase < 0.92f)
            {
                // The cock runs from 76% to 92% and peaks at 84%.
                float ck = Mathf.Sin((phase - 0.76f) / 0.16f * Mathf.PI);
                if (bolt) slide.localRotation = Quaternion.Euler(-60f * ck, 0f, 0f);
                else slide.localPosition = vmSlideHome + Vector3.back * 0.06f * ck;
            }

            // One-shot sound cues as phases cross.
            if (vmReloadPrev < 0.20f && phase >= 0.20f) VmDropMag();
            // Crossings compare the previous phase with the current one, so each cue fires once.
            // vmReloadPrev starts at -1, so a reload that begins past a threshold still fires it.
            if (vmReloadPrev < 0.68f && phase >= 0.68f)
            { vmSlap = 1f; vmCoreFlare = 1f; vmSpinV += 500f; /* crystal bounce */ }
            vmReloadPrev = phase;
            // vmReloadPrev has already been overwritten, so these two cues estimate the previous
            // phase as phase minus deltaTime divided by length.
            if (phase > 0.70f && phase - Time.deltaTime / Mathf.Max(0.05f, me.reloadLen) <= 0.70f) Sfx.Play(Snd.Anvil, 0.12f, 2.2f, 0f);
            if (phase > 0.86f && phase - Time.deltaTime / Mathf.Max(0.05f, me.reloadLen) <= 0.86f) Sfx.Play(Snd.Click, 0.45f, 1.1f, 0f);
        }

        /// <summary>
        /// Clamped smoothstep 3x² - 2x³. For example, 0.25 gives 0.15625 and 0.5 gives 0.5.
        /// </summary>
        private static float Ease(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        /// <summary>
        /// A semi-implicit Euler step: velocity is updated first, and position uses the new
        /// velocity. From x = 0, v = 0, target 1, k = 90, c = 14 and dt = 0.01, v becomes 0.9 and x
        /// becomes 0.009.
        /// </summary>
        private static void Spring(ref float x, ref float v, float target, float k, float c, float dt)
        {
            float a = (target - x) * k - v * c;
            v += a * dt;
            x += v * dt;
        }
    }
}
