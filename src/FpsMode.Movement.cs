/*
 * Advances soldier movement each tick and replays remote soldiers from network snapshots. Sim
 * reads one input sample, updates the timers for roll, slide, lunge, coyote time and jump
 * buffering, and picks a horizontal velocity mode. It then adds the jump and gravity, moves the
 * CharacterController, and corrects the velocity against what actually happened. Remote soldiers
 * go the other way: PushSnap queues timestamped snapshots, and UpdatePuppet interpolates them,
 * decoding the state bits that FlagsOf packs, so the two must share one bit layout. AnimateBody
 * poses the third-person rig from the resulting state, and the static helpers build voxel mesh
 * parts with lazily created shared materials.
 */
using Unity.Netcode;
using Unity.Services.Authentication;
using UnityEngine;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Runs one movement step for a soldier that has a CharacterController. Several values
        /// written here (slideDrop, sprint, grounded, airT) are read back on the next call, so the
        /// steps depend on their order.
        /// </summary>
        private void Sim(Soldier s, SIn inp, float dt)
        {
            if (s.cc == null || dt <= 0f) return;
            bool canPlay = CanPlay;
            // When play is blocked the actions are zeroed but the rest still runs, so the soldier
            // keeps falling and slowing down.
            if (!canPlay) { inp.move = Vector2.zero; inp.jump = inp.sprint = inp.crouchDown = false; inp.roll = 0; }

            Quaternion yawQ = Quaternion.Euler(0f, s.yaw, 0f);
            Vector3 fwd = yawQ * Vector3.forward, right = yawQ * Vector3.right;

            // Coyote time is refilled to 0.1s while grounded and counts down once airborne, so a
            // jump still works shortly after leaving a ledge. A jump press is remembered for
            // 0.13s, so pressing just before touchdown still jumps.
            s.coyote = s.grounded ? 0.1f : s.coyote - dt;
            s.jumpBuf = inp.jump ? 0.13f : s.jumpBuf - dt;
            s.slideCd -= dt; s.rollCd -= dt;
            if (s.slowT > 0f) s.slowT -= dt;

            Vector3 hvel = Combat.Flat(s.vel);
            float hsp = hvel.magnitude;

            if (inp.roll != 0 && canPlay && s.rollT < 0f && s.rollCd <= 0f
                && (s.grounded || s.coyote > 0f) && s.meleeT < 0f && s.throwT < 0f)
                StartRoll(s, inp.roll, inp.move.y, fwd, right);
            // rollT of -1 means no roll; a roll counts up from 0 and is cleared once it reaches
            // RollTime.
            if (s.rollT >= 0f)
            {
                s.rollT += dt;
                if (s.rollT >= RollTime) s.rollT = -1f;
            }
            bool rolling = s.rollT >= 0f;

            // The lunge is started elsewhere and lasts 0.26s here; while it runs it overrides
            // every other horizontal mode below.
            if (s.lungeT >= 0f)
            {
                s.lungeT += dt;
                if (s.lungeT > 0.26f) s.lungeT = -1f;
            }

            // Pressing crouch in the air above 5 m/s queues a slide for landing, and releasing
            // crouch cancels the queue.
            if (inp.crouchDown && !s.grounded && hsp > 5f) s.slideQueue = true;
            if (!inp.crouch && !inp.crouchDown) s.slideQueue = false;
            // s.sprint still holds last tick's value at this point. The speed needed is 5.2 when
            // queued, 5.6 after sprinting and 6.4 otherwise.
            bool slideOk = s.slideQueue ? hsp > 5.2f : s.sprint ? hsp > 5.6f : hsp > 6.4f;
            bool wantSlide = ((inp.crouchDown || s.slideQueue && s.grounded) && s.grounded) && slideOk && s.slideCd <= 0f && !s.sliding && !rolling;
            if (wantSlide)
            {
                s.sliding = true; s.slideT = 0.95f; s.slideAge = 0f; s.slideQueue = false;
                Vector3 dir = hsp > 0.5f ? hvel / hsp : fwd;
                // Entering a slide adds 2.8 to the current speed, with SlideSpeed as the floor.
                // For example, at 7 m/s the slide starts at max(9.8, SlideSpeed).
                hvel = dir * Mathf.Max(hsp + 2.8f, SlideSpeed);
                s.slideCd = 0.9f;
                if (s.isMe)
                {
                    Sfx.Play(Snd.Sprint, 0.5f, 0.88f, 0.06f);
                    Sfx.Play(Snd.Wind, 0.18f, 1.5f, 0.06f);
                    // Camera and viewmodel kicks apply only to the local soldier; other soldiers
                    // produce only distance-scaled sound.
                    vmLandKick += 0.4f; fovKick += 7f;
                }
                else NearSound(s, Snd.Sprint, 0.3f, 0.9f, 20f);
                Fx.Burst(s.pos + Vector3.up * 0.1f + dir * 0.4f, DustColor,
                    7, 3f, 0.12f, 0.45f, 3f, 0.4f);
            }
            if (s.sliding)
            {
                s.slideT -= dt; s.slideAge += dt;
                bool botDone = s.ai == null && !inp.crouch && s.slideAge > 0.3f;
                // A slide ends when its timer runs out, when speed falls below 3.4, or after 0.35s
                // in the air.
                if (s.slideT <= 0f || hsp < 3.4f || (!s.grounded && s.airT > 0.35f) || botDone) s.sliding = false;
            }

            bool wantsCrouch = ((inp.crouch || s.sliding) || rolling);
            // CanStand keeps the soldier crouched while something overhead would block a standing
            // capsule.
            if (!wantsCrouch && s.crouch && !CanStand(s)) wantsCrouch = true;
            s.crouch = wantsCrouch;
            s.crouchK = Mathf.MoveTowards(s.crouchK, s.crouch ? 1f : 0f, dt * ((rolling || s.sliding) ? 12f : 7.5f));
            float h = Mathf.Lerp(StandH, CrouchH, s.crouchK);
            // The capsule center rises with half the height plus 0.04, so the capsule's bottom
            // stays at the same offset above the pivot as it shrinks or grows.
            s.cc.height = h; s.cc.center = new Vector3(0f, h * 0.5f + 0.04f, 0f);

            s.sprint = inp.sprint && inp.move.y > 0.3f && !s.crouch && !inp.ads && !inp.fire
                       && s.meleeT < 0f && s.throwT < 0f && !rolling;
            s.ads = inp.ads && !s.sprint && canPlay && !rolling;

            // Target speed follows a priority order: crouch, then sprint, then aiming (adsK above
            // 0.5), then walk. The weapon's multiplier and a 0.48 slow factor are applied on top.
            float target = s.crouch ? CrouchSpeed : s.sprint ? SprintSpeed : s.adsK > 0.5f ? AdsSpeed : WalkSpeed;
            target *= W(s.weapon).moveMul;
            if (s.slowT > 0f) target *= 0.48f;

            Vector3 horz = fwd * inp.move.y + right * inp.move.x;
            // Input is normalized only when longer than 1, so diagonals are not faster but partial
            // stick input keeps its smaller speed.
            if (horz.sqrMagnitude > 1f) horz.Normalize();
            horz *= target;

            // The lunge speed falls linearly from 16 to 7 over its 0.26s.
            if (s.lungeT >= 0f) hvel = s.lungeDir * Mathf.Lerp(16f, 7f, s.lungeT / 0.26f);
            else if (rolling)
            {
                float u = Mathf.Clamp01(s.rollT / RollTime);
                // Roll speed eases from RollSpeed toward RollEnd on u², so most of the loss comes
                // late. A slowed soldier rolls at 0.6 of that speed.
                float mul = Mathf.Lerp(RollSpeed, RollEnd, u * u) * (s.slowT > 0f ? 0.6f : 1f);
                hvel = s.rollDir * mul;
            }
            else if (s.sliding)
            {
                float t = Mathf.Clamp01(s.slideAge / 0.95f);
                // Slide friction grows from 3 to 12 m/s per second on t². For example, at slideAge
                // 0.475, t is 0.5 and the loss rate is 3 + 9 × 0.25 = 5.25.
                float loss = Mathf.Lerp(3f, 12f, t * t) * dt;
                float sp = Mathf.Max(0f, hvel.magnitude - loss);
                // slideDrop is last tick's downward travel while sliding on the ground. Sliding
                // downhill adds speed, less at higher speed: a 0.05 drop at 10 m/s adds 0.084. It
                // also stretches slideT, capped at 1.2.
                if (s.slideDrop > 0.002f)
                {
                    sp += 16.800001f * s.slideDrop /
                        Mathf.Max(1f, sp);
                    s.slideT = Mathf.Min(s.slideT + dt * RollCd, 1.2f);
                }
                sp = Mathf.Min(sp, 16.2f);
                Vector3 d = hvel.sqrMagnitude > 0.01f ? hvel.normalized : fwd;
                if (horz.sqrMagnitude > 0.01f)
                    d = Vector3.RotateTowards(d, horz.normalized, 0.9f * dt, 0f);
                hvel = d * sp;
            }
            else if (s.grounded)
            {
                // On the ground, speeding up uses 62 m/s² and slowing down uses 48.
                float accel = horz.sqrMagnitude > hvel.sqrMagnitude ? 62f : 48f;
                hvel = Vector3.MoveTowards(hvel, horz, accel * dt);
            }
            else
            {
                Vector3 next = Vector3.MoveTowards(hvel, horz, 14f * dt);
                // In the air, with no input or when the step would slow the soldier, speed may
                // fall by no more than 1.5 m/s per second, so momentum is kept while the direction
                // still turns.
                if (horz.sqrMagnitude < 0.01f || next.magnitude < hvel.magnitude)
                    next = next.normalized * Mathf.Max(next.magnitude, hvel.magnitude - 1.5f * dt);
                hvel = next;
            }

            float vy = s.vel.y;
            if (s.jumpBuf > 0f && s.coyote > 0f && canPlay && !rolling)
            {
                vy = JumpV;
                // Clearing the buffer, the coyote time and grounded stops one press or one ledge
                // window from firing a second jump.
                s.jumpBuf = 0f; s.coyote = 0f; s.grounded = false;
                bool bh = s.sliding;
                if (bh)
                {
                    s.sliding = false;
                    float sp = hvel.magnitude;
                    // A jump out of a slide adds StandH to the horizontal speed, capped at 14.2,
                    // and uses its own vertical speed.
                    if (sp > 0.1f) hvel = hvel / sp * Mathf.Min(sp + StandH, 14.2f);
                    vy = 7.738f;
                }
                if (s.isMe)
                {
                    Sfx.Play(Snd.Dash, bh ? 0.38f : 0.25f, bh ? 1.1f : 1.3f, 0.06f);
                    vmLandKick -= bh ? 0.45f : 0.25f;
                    if (bh) fovKick += 5f;
                }
            }
            vy -= Gravity * dt;
            s.vel = hvel + Vector3.up * vy;

            Vector3 before = s.go.transform.position;
            // push is an external impulse added only to this move, not to vel. It decays at 16/s
            // on the ground and 5/s in the air, and its upward part also loses gravity.
            var flags = s.cc.Move((s.vel + s.push) * dt);
            s.push = Vector3.MoveTowards(s.push, Vector3.zero, dt * (s.grounded ? 16f : 5f));
            if (s.push.y > 0f) s.push.y = Mathf.Max(0f, s.push.y - Gravity * dt);

            Vector3 after = s.go.transform.position;
            bool wasGround = s.grounded;
            s.grounded = s.cc.isGrounded;

            // This records the downward travel that the next tick's slide branch turns into speed.
            s.slideDrop = s.sliding && s.grounded ? Mathf.Max(0f, before.y - after.y) : 0f;

            if ((flags & CollisionFlags.Above) != 0 && s.vel.y > 0f) s.vel.y = 0f;
            if (s.grounded)
            {
                // Landing effects fire only after more than 0.25s airborne, with the impact speed
                // taken from the downward velocity.
                if (!wasGround && s.airT > 0.25f) Landed(s, -s.vel.y);
                // Keeping a small downward velocity makes the next Move press into the floor
                // instead of hovering.
                if (s.vel.y < 0f) s.vel.y = -2f;
                s.airT = 0f;
            }
            else s.airT += dt;

            Vector3 real = Combat.Flat(after - before) / dt;
            Vector3 cmd = Combat.Flat(s.vel);
            // When walls or slopes held the actual horizontal speed under about 95% of the
            // commanded speed, the velocity is replaced by the actual one. For example, commanding
            // 10 m/s but moving at 6 leaves vel at 6, so collisions bleed off momentum.
            if (real.sqrMagnitude < cmd.sqrMagnitude * 0.9f)
                s.vel = real + Vector3.up * s.vel.y;

            s.pos = after;
            s.animSpeed = Mathf.Min(real.magnitude, 14f);

            // Leaning is suppressed while sprinting, sliding, rolling or lunging, and UpdateLean
            // then eases it back to 0.
            UpdateLean(s, canPlay && !s.sprint && !s.sliding && s.rollT < 0f && s.lungeT < 0f ? inp.lean : 0, dt);

            Footsteps(s, dt);

            if (s.alive && s.pos.y < killY) FellOff(s);
        }

        private void UpdateLean(Soldier s, int want, float dt)
        {
            float maxLean = 1f;
            if (want != 0)
            {
                Vector3 dirV = Quaternion.Euler(0f, s.yaw, 0f) * Vector3.right * want;
                float open = 0.48f;
                // A sphere cast from the eye toward the lean side limits the lean to the free
                // space. A hit at distance d allows (d − 0.08) / LeanDist of a full lean.
                if (MapSphere(s.pos + Vector3.up * s.EyeH, 0.16f, dirV, open, out var hit))
                    maxLean = Mathf.Clamp01((hit.distance - 0.08f) / LeanDist);
            }
            float target = want * maxLean;
            s.lean = Mathf.MoveTowards(s.lean, target, dt * 6.5f);
            // If a wall cuts the limit below the current lean on the same side, the lean snaps to
            // the new limit instead of easing through the wall.
            if (Mathf.Abs(s.lean) > maxLean && Mathf.Sign(s.lean) == want) s.lean = target;
        }

        private void StartRoll(Soldier s, int side, float moveY, Vector3 fwd, Vector3 right)
        {
            side = side < 0 ? -1 : 1;
            s.sliding = false; s.rollT = 0f; s.rollSide = side; s.rollCd = RollCd;
            // The roll is mostly sideways, with a forward or back share of at most 0.3 taken from
            // the stick. The fallback direction covers a vector too short to normalize.
            Vector3 d = right * side + fwd * Mathf.Clamp(moveY, -0.6f, 0.6f) * 0.5f;
            s.rollDir = d.sqrMagnitude > 0.01f ? d.normalized : right * side;
            RollFx(s);
        }

        private void RollFx(Soldier s)
        {
            Fx.Burst(s.pos + Vector3.up * 0.1f, DustColor, 6, 2.5f, 0.12f, 0.4f,
                4f, 0.3f);
            if (s.isMe)
            {
                Sfx.Play(Snd.Dash, 0.36f, 1.12f, 0.06f);
                Sfx.Play(Snd.Footstep, 0.2f, 0.75f, 0.06f);
                fovKick += 4f;
            }
            else NearSound(s, Snd.Dash, 0.25f, 1.05f, 22f);
        }

        private void NearSound(Soldier s, Snd snd, float vol, float pitch, float range)
        {
            if (me == null || s == null) return;
            float d = Vector3.Distance(me.pos, s.pos);
            // Volume falls off linearly to zero at range. Nothing plays when there is no local
            // soldier to measure from.
            if (d < range) Sfx.Play(snd, vol * (1f - d / range), pitch, 0.06f);
        }

        private void Landed(Soldier s, float speed)
        {
            if (s.isMe)
            {
                // The local feedback scales with impact speed. At 14 m/s the kick is 1, the dip is
                // −1.6, and the volume is 0.7 clamped to 0.5.
                vmLandKick += Mathf.Clamp(speed / 14f, 0.2f, 1f);
                camDipV -= Mathf.Clamp(speed / 14f, 0.25f, 1.1f) * 1.6f;
                Sfx.Play(Snd.JumpLand, Mathf.Clamp(speed / 20f, 0.15f, 0.5f), 1f, 0.06f);
                if (speed > 13f) Fx.Shake(0.08f, 0.1f);
            }
            else if (me != null && Vector3.Distance(me.pos, s.pos) < 18f)
                Sfx.Play(Snd.Land, 0.12f, 1.1f, 0.06f);
            if (speed > 9f)
                Fx.Burst(s.pos + Vector3.up * 0.08f, DustColor, 5, 2.2f, 0.11f, 0.4f, 3f, 0.2f);
        }

        private void Footsteps(Soldier s, float dt)
        {
            if (!s.grounded || s.sliding || s.rollT >= 0f || s.animSpeed < 1.5f) return;
            // stepT gathers distance travelled, so step rate follows actual speed. The stride is
            // 2.6 when sprinting and 2.1 otherwise.
            s.stepT += dt * s.animSpeed;
            float len = s.sprint ? 2.6f : 2.1f;
            if (s.stepT < len) return;
            s.stepT -= len;
            // Crouched movement still advances the stride counter but makes no sound.
            if (s.crouch) return;

            if (s.isMe)
            {
                Sfx.Play(Snd.Footstep, s.sprint ? 0.2f : 0.13f, 1f, 0.06f);
                return;
            }
            if (me != null)
            {
                float d = Vector3.Distance(me.pos, s.pos);
                if (d < 22f) Sfx.Play(Snd.Footstep, 0.18f * (1f - d / 22f), 0.9f, 0.06f);
            }
        }

        private bool CanStand(Soldier s)
        {
            const float r = 0.34f;
            // The cast starts from a sphere that fits under the crouch height and goes up 0.7; any
            // hit means standing would clip geometry.
            return !MapSphere(s.pos + Vector3.up * (CrouchH - r), r, Vector3.up, 0.7f, out _);
        }

        private void FellOff(Soldier s)
        {
            // The authority applies 999 damage directly. A client reports only its own fall, and
            // fellSent makes sure the report is sent once.
            if (Authority) DamageAuth(s, null, 999f, false, -1, Vector3.zero);
            else if (s == me && !s.fellSent) { s.fellSent = true; NetSendFell(); }
        }

        private void PushSnap(Soldier s, Vector3 p, float yaw, float pitch, float lean, byte fl, byte wpn)
        {
            float now = Time.unscaledTime;
            Snap sn = new Snap { t = now, p = p, yaw = yaw, pitch = pitch, lean = Mathf.Clamp(lean, -1f, 1f), fl = fl, wpn = wpn };
            // Snapshots fill the array in order. Once it is full, every entry shifts left, so the
            // oldest is dropped and the array stays sorted by local receive time.
            if (s.snapN < s.snaps.Length) s.snaps[s.snapN++] = sn;
            else
            {
                for (int q = 1; q < s.snaps.Length; q++) s.snaps[q - 1] = s.snaps[q];
                s.snaps[s.snaps.Length - 1] = sn;
            }
            s.lastNetT = now;
        }

        private void UpdatePuppet(Soldier s, float dt)
        {
            if (s.snapN == 0 || s.go == null) return;
            // Remote soldiers are shown InterpDelay behind now, so a later snapshot is usually on
            // hand to blend toward.
            float rt = Time.unscaledTime - InterpDelay;
            Snap a = s.snaps[0], b = s.snaps[0];
            // a becomes the newest snapshot at or before rt, and b the first at or after it. Past
            // the newest snapshot, both end on the newest; before the oldest, both stay on the
            // first. span is then 1 and the pose holds.
            for (int q = 0; q < s.snapN; q++)
            {
                if (s.snaps[q].t <= rt) a = s.snaps[q];
                if (s.snaps[q].t >= rt) { b = s.snaps[q]; break; }
                b = s.snaps[q];
            }
            // For example, with a.t = 1.0, b.t = 1.1 and rt = 1.04, span is 0.4.
            float span = b.t > a.t ? Mathf.Clamp01((rt - a.t) / (b.t - a.t)) : 1f;
            Vector3 p = Vector3.Lerp(a.p, b.p, span);
            Vector3 pos0 = s.pos;
            s.pos = p; s.go.transform.position = p;
            s.yaw = Mathf.LerpAngle(a.yaw, b.yaw, span);
            s.pitch = Mathf.Lerp(a.pitch, b.pitch, span);
            s.lean = Mathf.Lerp(a.lean, b.lean, span);
            // Discrete state cannot blend, so it comes from whichever snapshot is nearer in time.
            byte fl = span < 0.5f ? a.fl : b.fl;
            s.crouch = (fl & 1) != 0; s.sliding = (fl & 2) != 0; s.sprint = (fl & 4) != 0;
            s.ads = (fl & 8) != 0; s.grounded = (fl & 16) != 0;
            // With the roll bit set, bit 2 carries the roll side instead of sliding. The roll
            // starts on the bit's rising edge and then runs on its own local timer.
            bool roll = (fl & MiniSize) != 0;
            if (roll)
            {
                s.sliding = false;
                if (!s.rollFlagPrev && s.rollT < 0f && s.alive) { s.rollT = 0f; s.rollSide = (fl & 2) != 0 ? 1 : -1; RollFx(s); }
            }
            s.rollFlagPrev = roll;
            if (s.rollT >= 0f)
            {
                s.rollT += dt;
                if (s.rollT >= RollTime) s.rollT = -1f;
            }
            s.crouchK = Mathf.MoveTowards(s.crouchK, s.crouch ? 1f : 0f, dt * ((s.rollT >= 0f || s.sliding) ? 12f : 7.5f));
            if (s.cap != null)
            {
                float h = Mathf.Lerp(StandH, CrouchH, s.crouchK);
                // The puppet capsule is sized like the controller but without the 0.04 lift, and
                // it is switched off for dead soldiers.
                s.cap.height = h; s.cap.center = new Vector3(0f, h * 0.5f, 0f);
                s.cap.enabled = s.alive;
            }
            int w = b.wpn;
            // Weapon indexes outside the table are ignored.
            if (w < WeaponCount && w != s.weapon) s.weapon = w;
            // Speed is worked out from interpolated movement and smoothed with 1 − exp(−10·dt), so
            // the smoothing doesn't depend on frame rate.
            s.animSpeed = dt > 0f ? Mathf.Lerp(s.animSpeed, Combat.Flat(p - pos0).magnitude / dt, 1f - Mathf.Exp(-dt * 10f)) : s.animSpeed;
            if (s.alive) Footsteps(s, dt);
        }

        private byte FlagsOf(Soldier s)
        {
            byte f = 0;
            // The bits are crouch 1, slide 2, sprint 4, aim 8, grounded 16, reloading 32, alive
            // 64, and MiniSize for rolling.
            if (s.crouch) f |= 1; if (s.sliding) f |= 2; if (s.sprint) f |= 4; if (s.ads) f |= 8;
            if (s.grounded) f |= 16; if (s.reloadT >= 0f) f |= 32; if (s.alive) f |= 64;
            if (s.rollT >= 0f)
            {
                f |= MiniSize;
                // While rolling, bit 2 is set for a right roll and cleared for a left one, which
                // matches how UpdatePuppet decodes it.
                if (s.rollSide > 0) f |= 2; else f &= unchecked((byte)~2);
            }
            return f;
        }

        private void AnimateBody(Soldier s, float dt)
        {
            if (s.vis == null || s.m == null) return;
            UpdateTpGun(s);

            if (!s.alive)
            {
                s.deadT += dt;
                // A dead body tips back to −88° over 0.4s, sinks 0.6 between 1.6s and 2.8s, and is
                // hidden after 2.8s.
                float k = Mathf.Clamp01(s.deadT / 0.4f);
                s.vis.localRotation = Quaternion.Euler(-88f * k * k, s.yaw, 0f);
                s.vis.localPosition = new Vector3(0f, -Mathf.Clamp01((s.deadT - 1.6f) / 1.2f) * 0.6f + 0.12f * k, 0f);
                bool show = s.deadT < 2.8f;
                if (s.vis.gameObject.activeSelf != show) s.vis.gameObject.SetActive(show);
                return;
            }
            if (!s.vis.gameObject.activeSelf) s.vis.gameObject.SetActive(true);

            s.slideLean = Mathf.MoveTowards(s.slideLean, s.sliding ? 1f : 0f, dt * 6f);
            Quaternion tilt = Quaternion.Euler(-16f * s.slideLean, s.yaw, 0f);
            Vector3 rootOff = Vector3.zero;
            if (s.rollT >= 0f)
            {
                float u = Mathf.Clamp01(s.rollT / RollTime);
                tilt = Quaternion.Euler(0f, s.yaw, 0f) * Quaternion.AngleAxis(-s.rollSide * 360f * Ease(u), Vector3.forward);
                Vector3 c = Vector3.up * 0.55f;
                // Offsetting the root by c − tilt·c turns the full roll about a point 0.55 up, the
                // body's middle, instead of about the feet. A sine dip of up to 0.12 is added.
                rootOff = c - tilt * c + Vector3.down * 0.12f * Mathf.Sin(u * Mathf.PI);
            }
            s.vis.localPosition = rootOff;
            s.vis.rotation = tilt;
            if (s.sliding && s.grounded)
            {
                s.dustT -= dt;
                if (s.dustT <= 0f)
                {
                    s.dustT = 0.07f;
                    Vector3 d = Combat.Flat(s.vel); d = d.sqrMagnitude > 0.01f ? d.normalized : Vector3.zero;
                    // Dust motes spawn every 0.07s and only within 40m of the local soldier.
                    // Comparing squared distances avoids a square root.
                    if (me == null || (me.pos - s.pos).sqrMagnitude < 40f * 40f)
                        Fx.Mote(s.pos + Vector3.up * 0.06f + d * 0.35f + new Vector3(Random.Range(-0.2f, 0.2f), 0f, Random.Range(-0.2f, 0.2f)),
                            -d * Random.Range(0.5f, 1.6f) + Vector3.up * Random.Range(0.6f, 1.6f),
                            DustColor, Color.Lerp(DustColor, Color.white, 0.3f), Random.Range(0.08f, 0.15f), 0.45f, 1.5f);
                }
            }

            var cm = s.m;
            float sp = s.animSpeed;
            // The stride phase speeds up with movement speed and stops below 0.4. The swing
            // reaches full size at 4 m/s: 28°, or 42° when sprinting.
            s.animT += dt * (sp > 0.4f ? 2.2f + sp * 0.95f : 0f);
            float amp = Mathf.Clamp01(sp / 4f);
            float swing = Mathf.Sin(s.animT) * (s.sprint ? 42f : 28f) * amp;
            float crouch = s.crouchK;
            float slide = s.sliding ? 1f : 0f;

            if (cm.hips != null)
                cm.hips.localPosition = new Vector3(0f, cm.hipsY - 0.34f * crouch + Mathf.Abs(Mathf.Cos(s.animT)) * 0.04f * amp, 0f);
            float legBase = -62f * crouch;
            // The legs swing in opposite phase, crouching cuts the swing by up to 60%, and sliding
            // kicks the legs apart.
            if (cm.legL != null) cm.legL.localRotation = Quaternion.Euler(legBase + swing * (1f - crouch * 0.6f) - slide * 20f, 0f, 0f);
            if (cm.legR != null) cm.legR.localRotation = Quaternion.Euler(legBase - swing * (1f - crouch * 0.6f) + slide * 30f, 0f, 0f);

            float pitch = Mathf.Clamp(s.pitch, -70f, 70f);
            if (cm.torso != null) cm.torso.localRotation = Quaternion.Euler(pitch * 0.3f + 14f * crouch + (s.sprint ? 8f : 0f) - slide * 22f, 0f, -s.lean * 24f);
            if (cm.head != null) cm.head.localRotation = Quaternion.Euler(pitch * 0.5f, 0f, -s.lean * 8f);
            bool meleeVis = W(s.weapon).kind == WKind.Melee;
            float runArm = s.sprint ? 35f : 0f;
            // fireFlash briefly pulls both gun arms back as recoil. It is counted down at the end
            // of the method.
            float fl = s.fireFlash > 0f ? 6f : 0f;
            if (cm.armR != null)
                cm.armR.localRotation = meleeVis
                    ? Quaternion.Euler(-60f + pitch * 0.6f + runArm - (s.meleeT >= 0f ? 50f * Mathf.Sin(Mathf.Clamp01(s.meleeT / 0.3f) * Mathf.PI) : 0f), 10f, 0f)
                    : Quaternion.Euler(-88f + pitch * 0.7f + runArm - fl, 8f, 0f);
            if (cm.armL != null)
                cm.armL.localRotation = meleeVis
                    ? Quaternion.Euler(-20f - swing * 0.5f, 0f, 0f)
                    : Quaternion.Euler(-80f + pitch * 0.7f + runArm - fl * 0.5f, -34f, 0f);
            if (s.fireFlash > 0f) s.fireFlash -= dt;
        }

        private Transform vmMuzzle => vp == null ? null : vp.muzzle;

        private static void EnsureMats()
        {
            // Materials are static and shared, and they are created once. If the shaders aren't in
            // Resources, materials from VoxelFactory are used instead.
            if (fLit != null) return;
            var lit = Resources.Load<Shader>("RennemexVertexLit");
            var glow = Resources.Load<Shader>("RennemexVertexGlow");
            fLit = lit != null ? new Material(lit) : new Material(VoxelFactory.Lit(Color.white));
            fGlow = glow != null ? new Material(glow) : new Material(VoxelFactory.Unlit(Color.white));
        }

        /// <summary>
        /// Forces full alpha so that every box vertex is opaque.
        /// </summary>
        private static Color A1(Color c) { c.a = 1f; return c; }

        private static void FBox(WorldGen.MB mb, Vector3 center, Vector3 size, Color col, bool glow = false)
        {
            FBoxR(mb, center, size, Quaternion.identity, col, glow);
        }

        private static void FBoxR(WorldGen.MB mb, Vector3 center, Vector3 size, Quaternion rot, Color col, bool glow = false)
        {
            // Only the vertices appended after this count belong to the new box, so only they are
            // rotated and moved. Normals are rotated but not moved.
            int s = mb.v.Count;
            Vector3 h = size * 0.5f;
            WorldGen.BoxFaces(mb, -h, h, A1(col), glow, true);
            for (int i = s; i < mb.v.Count; i++)
            {
                mb.v[i] = center + rot * mb.v[i];
                mb.n[i] = rot * mb.n[i];
            }
        }

        private static Transform MakePart(Transform parent, string name, Vector3 pos, WorldGen.MB mb, bool shadows)
        {
            var p = VoxelFactory.Pivot(parent, pos, name);
            // An empty builder gives a bare pivot with no mesh.
            if (mb.v.Count == 0) return p;
            EnsureMats();
            // Vertices are shifted into pivot-local space. This changes the caller's builder in
            // place.
            for (int i = 0; i < mb.v.Count; i++) mb.v[i] -= pos;
            var mr = WorldGen.MakeObject(p, name + "_m", mb, new WorldGen.MB(), fLit, fGlow, false)
                .GetComponent<MeshRenderer>();
            // Parts built with shadows off neither cast nor receive shadows.
            if (mr != null && !shadows)
            {
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            return p;
        }
    }
}
