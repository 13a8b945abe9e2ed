/*
 * Animates each kart driver every frame and drives its particle effects, plus a small pool of
 * flying debris. ApplyVisual packs the driver's state into a bit field: the owner writes its own,
 * and a puppet reads the copy received over the network. It then smooths orientation, suspension,
 * lean, pitch, trick and spin angles into persistent fields on the driver, and poses the body,
 * wheels, wings, add-ons and rider from them. Effects are emitted only when Near reports the
 * driver within a radius, and at the end through DriftLevelFx and VehicleFx. SpawnDebris,
 * UpdateDebris and ClearDebris share the debris list, which is reused before it grows.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        // ------------------------------------------------------------------ visual driver

        void ApplyVisual(Driver d, float dt, float t)
        {
            // Returning here also skips updating prevFlags and prevVel, so the next drawn frame
            // compares against older values.
            var vm = d.vm;
            if (vm == null || d.go == null) return;

            // estado em bits: o dono escreve, o puppet lê o que chegou pela rede
            ushort flags = 0;
            // Bit layout: 1 drifting, 2 drift toward positive driftDir, 4 boost, 8 shield, 16
            // frozen, 32 spin, 64 dead, 128 gliding, 256 dragon, 512 trick, 1024 finished, 2048
            // invulnerable, 4096 out of battle. Everything below reads these bits, not the fields,
            // so owners and puppets animate alike.
            if (d.drifting) { flags |= 1; if (d.driftDir > 0) flags |= 2; }
            if (d.boostT > 0f) flags |= 4;
            if (d.shieldT > 0f) flags |= 8;
            if (d.frozenT > 0f) flags |= 16;
            if (d.spinT > 0f) flags |= 32;
            if (d.dead) flags |= 64;
            if (d.gliding) flags |= 128;
            if (d.dragonT > 0f) flags |= 256;
            if (d.trickT > 0f) flags |= 512;
            if (d.finished) flags |= 1024;
            if (d.invulnT > 0f) flags |= 2048;
            if (d.outOfBattle) flags |= 4096;
            if (!d.puppet) d.flags = flags; else flags = d.flags;
            // Bits set now but clear last frame. For example, prevFlags 1 and flags 9 give rising
            // 8, which fires one-shot reactions once per activation.
            var rising = (ushort)(flags & ~d.prevFlags);
            d.prevFlags = flags;

            var look = SafeLook(d.fwd, d.up, d.visRot);
            if (!d.visInit) { d.visRot = look; d.visInit = true; }
            else d.visRot = Quaternion.Slerp(d.visRot, look, 1f - Mathf.Exp(-dt * 14f));
            d.visUp = d.visRot * Vector3.up;
            var fwd = d.visRot * Vector3.forward;
            var right = d.visRot * Vector3.right;
            d.go.transform.SetPositionAndRotation(d.pos, d.visRot);

            bool drift = (flags & 1) != 0;
            bool boost = (flags & 4) != 0;
            bool spin = (flags & 32) != 0;
            bool frozen = (flags & 16) != 0;
            int side = (flags & 2) != 0 ? 1 : -1;
            float time = Time.time;
            // Puppets have no local grounded state, so it is inferred from a valid ground hit with
            // |hit.h| below 0.7.
            bool grounded = d.puppet ? d.hitOk && Mathf.Abs(d.hit.h) < 0.7f : d.grounded;

            var accel = Vector3.zero;
            if (dt > 0f)
            {
                accel = (d.vel - d.prevVel) / dt;
                // 810000 is 900 squared, so any acceleration spike above magnitude 900 is dropped
                // rather than thrown into the lean and pitch.
                if (accel.sqrMagnitude > 810000f) accel = Vector3.zero;
            }
            d.prevVel = d.vel;
            float accFwd = Mathf.Clamp(Vector3.Dot(accel, fwd), -60f, 60f);
            float accSide = Mathf.Clamp(Vector3.Dot(accel, right), -60f, 60f);
            float vUp = Vector3.Dot(d.vel, d.up);
            float vUpRate = dt > 0f ? Mathf.Clamp((vUp - d.prevVUp) / dt, -400f, 400f) : 0f;
            d.prevVUp = vUp;
            if (dt > 0f)
            {
                // A change in vertical speed kicks the spring. For example, landing from vUp -10
                // to 0 gives a clamped delta of 10, so suspV drops by 0.9 and the body compresses.
                if (grounded) d.suspV -= Mathf.Clamp(vUpRate * dt, -4f, 14f) * 0.09f;
                // On surf 2 owners add random jitter that grows with speed up to 20; puppets skip
                // it.
                if (grounded && d.surf == 2 && !d.puppet) d.suspV += Random.Range(-1f, 1f) * Mathf.Clamp01(Mathf.Abs(d.fwdSpeed) / 20f) * 0.35f;
                // Damped spring with stiffness 190 and damping 13, integrated semi-implicitly.
                // Travel is clamped to -0.24..0.16.
                d.suspV += (-190f * d.suspY - 13f * d.suspV) * dt;
                d.suspY = Mathf.Clamp(d.suspY + d.suspV * dt, -0.24f, 0.16f);
            }

            // Puppets have no input, so steering is estimated: ±0.6 toward the drift side,
            // otherwise from lateral acceleration (accSide 15 gives -0.3).
            float steer = d.puppet ? (drift ? side * 0.6f : Mathf.Clamp(-accSide * 0.02f, -0.6f, 0.6f)) : d.inp.steer;
            d.steerVis = Mathf.Lerp(d.steerVis, steer, 1f - Mathf.Exp(-dt * 10f));
            d.driftVis = Mathf.Lerp(d.driftVis, drift ? side * (vm.moto ? 32f : 26f) : 0f, 1f - Mathf.Exp(-dt * 9f));
            // Motorbikes lean hard into the steer (24° per unit, plus 18° when drifting). Karts
            // roll mostly from lateral acceleration, capped at ±6°.
            float lean = vm.moto
                ? -d.steerVis * 24f - (drift ? side * 18f : 0f)
                : Mathf.Clamp(accSide * 0.13f, -6f, 6f) + (drift ? side * 4.5f : 0f) - d.steerVis * 1.5f;
            d.leanVis = Mathf.Lerp(d.leanVis, lean, 1f - Mathf.Exp(-dt * 8f));
            // On the ground the nose rises under braking and dips 3° in boost. In the air, speed
            // along up sets pitch: rising at 10 gives -6°, clamped to ±10°.
            float pitch = grounded
                ? Mathf.Clamp(-accFwd * 0.22f, -6f, 7f) - (boost ? 3f : 0f)
                : Mathf.Clamp(Vector3.Dot(d.vel, d.visUp) * -0.6f, -10f, 10f);
            d.pitchVis = Mathf.Lerp(d.pitchVis, pitch, 1f - Mathf.Exp(-dt * 6f));
            // Fades in over about 1/6 s and out over 0.4 s.
            d.boostVis = Mathf.MoveTowards(d.boostVis, boost ? 1f : 0f, dt * (boost ? 6f : 2.5f));

            // A trick starts on the rising edge of bit 512. An owner steering past 0.4 picks roll
            // kind 3 (right) or 2 (left). Otherwise (seat + trickCount) % 3 cycles kinds; for
            // example seat 1 and count 4 give r = 2, and the even count picks 2.
            if ((rising & 512) != 0)
            {
                d.trickP = 0f;
                d.trickCount++;
                if (!d.puppet && Mathf.Abs(d.inp.steer) > 0.4f) d.trickKind = d.inp.steer > 0f ? 3 : 2;
                else
                {
                    int r = (d.seat + d.trickCount) % 3;
                    d.trickKind = r == 0 ? 0 : r == 1 ? 1 : (d.trickCount & 1) == 0 ? 2 : 3;
                }
                if (Near(d.pos, 50f)) Fx.Burst(d.pos + d.visUp * 0.8f, new Color(0.6f, 1f, 1f), 10, 5f, 0.12f, 0.4f, 0f, 0.6f, null);
            }
            // A full rotation takes 0.48 s while the trick bit holds; if the bit drops mid-trick,
            // the rest completes at the 0.2 s rate.
            if (d.trickP < 1f) d.trickP = Mathf.Min(1f, d.trickP + dt / ((flags & 512) != 0 ? 0.48f : 0.2f));
            // Exactly 360° keeps the start and end orientation identical, and the angle returns to
            // 0 when progress reaches 1.
            float trickAng = d.trickP < 1f ? 360f * Ease(d.trickP) : 0f;
            d.cheerVis = Mathf.MoveTowards(d.cheerVis, d.trickP < 1f || (flags & 512) != 0 ? 1f : 0f, dt * (d.trickP < 1f ? 7f : 2.2f));

            if ((rising & 32) != 0)
            {
                d.bounce = Mathf.Max(d.bounce, 0.55f);
                if (Near(d.pos, 50f)) Fx.Burst(d.pos + d.visUp * 2f, new Color(1f, 0.9f, 0.35f), 9, 3f, 0.13f, 0.7f, -1f, 0.6f, null);
            }

            // Spins at 820°/s. Afterwards it keeps turning forward to the next multiple of 360 at
            // 650°/s, then resets to 0 so the angle never accumulates; 500 settles at 720.
            if (spin) d.spinAng += dt * 820f;
            else if (d.spinAng != 0f)
            {
                float rest = Mathf.Ceil(d.spinAng / 360f) * 360f;
                d.spinAng = Mathf.MoveTowards(d.spinAng, rest, dt * 650f);
                if (Mathf.Abs(d.spinAng - rest) < 0.01f) d.spinAng = 0f;
            }
            d.flailVis = Mathf.MoveTowards(d.flailVis, spin ? 1f : 0f, dt * (spin ? 8f : 2.5f));
            d.bounce = Mathf.MoveTowards(d.bounce, 0f, dt * 3f);

            float speed = d.puppet ? d.vel.magnitude : Mathf.Abs(d.fwdSpeed);
            // Wheels turn backwards only when reversing faster than 0.5.
            float dirSign = d.fwdSpeed < -0.5f ? -1f : 1f;
            // Revving needs a negative t, owner throttle above 0.3, and a non-puppet driver.
            bool revving = t < 0f && d.inp.throttle > 0.3f && !d.puppet;
            // Adding the seat offsets the phase so stopped karts do not vibrate in unison.
            float idle = speed < 1.5f ? Mathf.Sin(time * 47f + d.seat) * (revving ? 0.022f : 0.007f) : 0f;
            float hover = vm.moto
                ? Mathf.Sin(time * 3.2f + d.seat) * 0.05f + 0.12f
                : Mathf.Sin(time * 30f) * 0.01f * Mathf.Clamp01(speed / 10f);
            float shiver = frozen ? Mathf.Sin(time * 61f) * 1.6f : 0f;
            float revPitch = revving ? -2.5f + Mathf.Sin(time * 31f) * 0.8f : 0f;
            var bodyRot = Quaternion.Euler(-d.bounce * 8f + d.pitchVis + revPitch, d.driftVis + d.spinAng + shiver, d.leanVis + shiver * 0.5f);
            var trickRot = Quaternion.identity;
            // Kind 1 flips about X, kinds 2 and 3 roll about Z in opposite directions, and kind 0
            // (or any other value) yaws.
            if (trickAng != 0f)
                trickRot = d.trickKind == 1 ? Quaternion.Euler(trickAng, 0f, 0f)
                    : d.trickKind == 2 ? Quaternion.Euler(0f, 0f, trickAng)
                    : d.trickKind == 3 ? Quaternion.Euler(0f, 0f, -trickAng)
                    : Quaternion.Euler(0f, trickAng, 0f);
            vm.body.localRotation = bodyRot * trickRot;
            var pivot = new Vector3(0f, 0.65f, 0f);
            float lift = trickAng != 0f ? Mathf.Sin(d.trickP * Mathf.PI) * 0.35f : 0f;
            // The offset pivot - trickRot*pivot makes the trick turn about a point 0.65 up instead
            // of the body origin; bodyRot is then applied to that offset. The sine lift peaks at
            // 0.35 mid-trick.
            vm.body.localPosition = new Vector3(0f, lift, 0f) + bodyRot * (pivot - trickRot * pivot);
            vm.tilt.localPosition = new Vector3(0f, hover + idle - d.bounce * 0.15f + d.suspY, 0f);

            d.wheelSpin += speed * dirSign * dt * 180f;
            // Rear wheels spin faster when drifting on the ground (1.45) or with throttle in the
            // air (1.6), and revving adds 900°/s.
            float rearMul = drift && grounded ? 1.45f : !grounded && d.inp.throttle > 0.3f ? 1.6f : 1f;
            d.wheelSpinR += speed * dirSign * dt * 180f * rearMul + (revving ? dt * 900f : 0f);
            // Rest positions are cached lazily and rebuilt if the wheel count changes; slots for
            // null wheels stay zero.
            if (vm.wheelBase == null || vm.wheelBase.Length != vm.wheels.Length)
            {
                vm.wheelBase = new Vector3[vm.wheels.Length];
                for (int i = 0; i < vm.wheels.Length; i++)
                    if (vm.wheels[i] != null) vm.wheelBase[i] = vm.wheels[i].localPosition;
            }
            float airDrop = grounded ? 0f : 0.1f;
            for (int i = 0; i < vm.wheels.Length; i++)
            {
                var wheel = vm.wheels[i];
                if (wheel == null) continue;
                // The first two wheels steer and use wheelSpin; the rest use wheelSpinR.
                bool front = i < 2;
                float yaw = front ? d.steerVis * 24f + (drift ? -side * 10f : 0f) : 0f;
                float sideSign = vm.wheelBase[i].x >= 0f ? 1f : -1f;
                float roll = vm.moto ? 0f : -sideSign * d.leanVis * 0.02f;
                // Wheels follow 0.8 of suspension travel. On karts, the body roll pushes the two
                // sides opposite ways, and airborne wheels hang 0.1 lower.
                wheel.localPosition = vm.wheelBase[i] + new Vector3(0f, -(d.suspY - roll) * 0.8f - airDrop, 0f);
                wheel.localRotation = Quaternion.Euler(0f, yaw, 0f) * Quaternion.Euler(front ? d.wheelSpin : d.wheelSpinR, 0f, 0f);
            }
            for (int i = 0; i < vm.rings.Length; i++)
                if (vm.rings[i] != null) vm.rings[i].localRotation = Quaternion.Euler((i == 0 ? d.wheelSpin : d.wheelSpinR) * 0.6f, 0f, 0f);

            // Flame length runs from 1 to 1.9 with boost; otherwise 0.35 when moving or revving
            // and 0.12 at rest. The z scale never drops below 0.01.
            float flame = d.boostVis > 0.01f ? 1f + d.boostVis * 0.9f : speed > 2f || revving ? 0.35f : 0.12f;
            for (int i = 0; i < vm.flames.Length; i++)
            {
                if (vm.flames[i] == null) continue;
                float len = flame * (1f + 0.22f * Mathf.Sin(time * 53f + i * 1.7f) + 0.12f * Mathf.Sin(time * 97f + i));
                float wid = 0.7f + 0.5f * d.boostVis;
                vm.flames[i].localScale = new Vector3(wid, wid, Mathf.Max(0.01f, len));
            }

            bool glide = (flags & 128) != 0;
            d.glideOpen = Mathf.MoveTowards(d.glideOpen, glide ? 1f : 0f, dt * (glide ? 3.2f : 4.5f));
            SetOn(vm.wings, d.glideOpen > 0.01f);
            if (vm.wings != null && d.glideOpen > 0.01f)
            {
                float open = d.glideOpen;
                // While opening, spread = 1 + 2.2(o-1)³ + 1.2(o-1)²: 0 at o = 0, about 1.025 at o
                // = 0.5 (an overshoot), and 1 at o = 1. Closing is linear. Fold runs from 85° at
                // spread 0 down to -12.75° at 1.15.
                float spread = glide ? 1f + 2.2f * Mathf.Pow(open - 1f, 3f) + 1.2f * Mathf.Pow(open - 1f, 2f) : open;
                float fold = 85f * (1f - Mathf.Clamp(spread, 0f, 1.15f));
                if (vm.wingL != null) vm.wingL.localRotation = Quaternion.Euler(0f, 0f, -fold);
                if (vm.wingR != null) vm.wingR.localRotation = Quaternion.Euler(0f, 0f, fold);
                // Puppets flap from vertical speed: falling at 8 gives 1.
                float flapTarget = d.puppet ? Mathf.Clamp(-d.vel.y / 8f, -1f, 1f) : d.glidePitch;
                d.glideFlap = Mathf.Lerp(d.glideFlap, flapTarget, 1f - Mathf.Exp(-dt * 5f));
                vm.wings.localRotation = Quaternion.Euler(d.glideFlap * 14f + Mathf.Sin(time * 2.1f) * 1.5f, 0f, -d.steerVis * 16f);
                vm.wings.localScale = Vector3.one * Mathf.Lerp(0.35f, 1f, Mathf.Clamp01(spread));
                for (int i = 0; i < vm.wingCloth.Length; i++)
                    if (vm.wingCloth[i] != null)
                        vm.wingCloth[i].localRotation = Quaternion.Euler(Mathf.Sin(time * (21f + i * 3f) + i) * (5f + speed * 0.25f), 0f, 0f);
                // Wingtip trails emit on about 70% of frames, only when the wings are over 90%
                // open.
                if (dt > 0f && open > 0.9f && glide && Near(d.pos, 60f) && Random.value < 0.7f)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var tip = i == 0 ? vm.wingTipL : vm.wingTipR;
                        if (tip != null)
                            Fx.Mote(tip.position, -d.vel * 0.08f, new Color(0.85f, 1f, 1f), new Color(d.def.glow.r, d.def.glow.g, d.def.glow.b, 0f), 0.16f, 0.6f, 0f);
                    }
                }
            }

            SetOn(vm.bubble, (flags & 8) != 0);
            SetOn(vm.ice, frozen);
            SetOn(vm.dragon, (flags & 256) != 0);
            if (vm.bubble != null && vm.bubble.gameObject.activeSelf) vm.bubble.localRotation = Quaternion.Euler(0f, time * 80f, time * 30f);
            if (vm.dragon != null && vm.dragon.gameObject.activeSelf) vm.dragon.localPosition = new Vector3(0f, 1.2f + Mathf.Sin(time * 4f) * 0.15f, 0f);

            // Dead or out-of-battle drivers are hidden. Invulnerable ones blink 10 times per
            // unscaled second, hidden 45% of each cycle, so the blink ignores time scale.
            bool hidden = (flags & (64 | 4096)) != 0;
            bool blink = !hidden && (flags & 2048) != 0 && Mathf.Repeat(Time.unscaledTime * 10f, 1f) < 0.45f;
            vm.SetHidden(hidden || blink);
            if (d.throwT > 0f) d.throwT = Mathf.Max(0f, d.throwT - dt);

            // cabeça: segue a curva, olha para trás no retrovisor, ou encara o vizinho mais próximo
            float headTarget = d.steerVis * 20f + (drift ? side * 22f : 0f);
            // The local player holding back turns the head 100°. Otherwise, when driving nearly
            // straight, the head looks at a nearby neighbour.
            if (d.isMe && d.inp.back) headTarget = 100f;
            else if (!drift && Mathf.Abs(d.steerVis) < 0.35f)
            {
                // best starts at 49 (7 squared), so only drivers within 7 units count. The closest
                // one at a flat bearing between 35° and 120° on either side wins. A neighbour at
                // 60° gives headTarget 45.
                float best = 49f;
                for (int i = 0; i < drivers.Count; i++)
                {
                    var other = drivers[i];
                    if (other == d || other.go == null || !other.Alive) continue;
                    var to = other.pos - d.pos;
                    float sq = to.sqrMagnitude;
                    if (sq > best) continue;
                    float ang = Vector3.SignedAngle(fwd, Vector3.ProjectOnPlane(to, d.visUp), d.visUp);
                    if (Mathf.Abs(ang) < 35f || Mathf.Abs(ang) > 120f) continue;
                    best = sq;
                    headTarget = Mathf.Clamp(ang * 0.75f, -75f, 75f);
                }
            }
            d.headYaw = Mathf.Lerp(d.headYaw, headTarget, 1f - Mathf.Exp(-dt * 6f));

            PoseRider(vm, new RiderPose
            {
                steer = d.steerVis,
                lean = d.leanVis,
                t = time,
                headYaw = d.headYaw,
                headPitch = grounded ? 0f : -8f,
                throwK = d.throwT > 0f ? 1f - d.throwT / ThrowTime : -1f,
                throwKind = d.throwKind,
                glide = d.glideOpen,
                cheer = d.cheerVis,
                flail = d.flailVis,
                boostK = d.boostVis,
                brace = Mathf.Clamp01(-d.suspY * 5f) + d.bounce * 0.6f
            });

            // Effects need a real frame step and a visible driver. Speed lines fire for the local
            // driver only, above 93% of TopSpeed and not while boosting.
            if (dt > 0f && !hidden)
            {
                DriftLevelFx(d, flags);
                if (d == me && grounded && !d.dead && speed > TopSpeed(d) * 0.93f && !boost)
                    Fx.SpeedLines(0.12f, new Color(1f, 1f, 1f, 0.5f));
                VehicleFx(d, flags, speed, dt);
            }
        }

        /// <summary>
        /// Starts a throw pose by setting throwT to ThrowTime. Item 5 maps to kind 1, items 4 and 6
        /// to kind 0, and any other to kind 2; a null driver is ignored.
        /// </summary>
        static void ThrowGesture(Driver d, int it)
        {
            if (d == null) return;
            d.throwT = ThrowTime;
            d.throwKind = it switch { 5 => 1, 4 or 6 => 0, _ => 2 };
        }

        /// <summary>
        /// Bursts when the drift level rises above last frame's value. Level counts only while the
        /// drift bit is set, and lvlPrev updates on every call, so ending a drift and starting
        /// again re-triggers. The sound plays only for other drivers within 18.
        /// </summary>
        void DriftLevelFx(Driver d, ushort f)
        {
            int lvl = (f & 1) != 0 ? d.driftLvl : 0;
            if (lvl > d.lvlPrev && lvl > 0 && Near(d.pos, 60f))
            {
                var tf = d.go.transform;
                var c = DriftCols[Mathf.Clamp(lvl, 0, 3)];
                foreach (float s in Sides)
                    Fx.Burst(tf.TransformPoint(new Vector3(s * 0.85f, 0.2f, -0.9f)), c, 6 + lvl * 3, 4f + lvl, 0.12f, 0.35f, 2f, 0.6f, null);
                if (d != me && Near(d.pos, 18f)) Sfx.Play(Snd.Blink, 0.12f, 1.2f + lvl * 0.15f, 0.06f);
            }
            d.lvlPrev = lvl;
        }

        /// <summary>
        /// Returns a unit vector between a and b. If a is near zero it returns b normalized, and if
        /// b is near zero it returns a. For nearly opposite vectors (dot below -0.97, about 166°),
        /// it rotates a about the given axis projected off a. The rotation is between 4° and 180k,
        /// because Slerp's path is unstable there. A cross product serves as the pivot when that
        /// projection vanishes.
        /// </summary>
        static Vector3 SafeSlerp(Vector3 a, Vector3 b, float k, Vector3 axis)
        {
            if (a.sqrMagnitude < 1e-06f) return b.normalized;
            a.Normalize();
            if (b.sqrMagnitude < 1e-06f) return a;
            b.Normalize();
            if (Vector3.Dot(a, b) < -0.97f)
            {
                // quase opostos: gira em torno de um eixo estável em vez de passar pelo zero
                var pivot = Vector3.ProjectOnPlane(axis, a);
                if (pivot.sqrMagnitude < 0.0001f) pivot = Vector3.Cross(a, Mathf.Abs(a.y) < 0.9f ? Vector3.up : Vector3.right);
                return (Quaternion.AngleAxis(Mathf.Max(4f, 180f * Mathf.Clamp01(k)), pivot.normalized) * a).normalized;
            }
            return Vector3.Slerp(a, b, Mathf.Clamp01(k)).normalized;
        }

        /// <summary>
        /// Keeps up exact and flattens forward onto its plane. When forward is parallel to up, it
        /// tries the fallback's forward, then the fallback's down, and finally returns the
        /// fallback, as it does for a zero up.
        /// </summary>
        static Quaternion SafeLook(Vector3 fwd, Vector3 up, Quaternion fallback)
        {
            if (up.sqrMagnitude < 1e-06f) return fallback;
            up.Normalize();
            var flat = Vector3.ProjectOnPlane(fwd, up);
            if (flat.sqrMagnitude < 0.0001f) flat = Vector3.ProjectOnPlane(fallback * Vector3.forward, up);
            if (flat.sqrMagnitude < 0.0001f) flat = Vector3.ProjectOnPlane(fallback * Vector3.down, up);
            if (flat.sqrMagnitude < 1e-06f) return fallback;
            return Quaternion.LookRotation(flat.normalized, up);
        }

        /// <summary>
        /// Skips SetActive when the object is already in the requested state.
        /// </summary>
        static void SetOn(Transform t, bool on)
        {
            if (t != null && t.gameObject.activeSelf != on) t.gameObject.SetActive(on);
        }

        /// <summary>
        /// Effects are gated by distance 70 and by a timer. The timer emits at 40 Hz in boost, 20
        /// Hz above speed 2, and about 8 Hz otherwise.
        /// </summary>
        void VehicleFx(Driver d, ushort f, float spd, float dt)
        {
            if (!Near(d.pos, 70f)) return;
            var tf = d.go.transform;
            var body = d.vm.body;
            d.fxT -= dt;
            if (d.fxT > 0f) return;
            bool boost = (f & 4) != 0;
            d.fxT = boost ? 0.025f : spd > 2f ? 0.05f : 0.12f;
            var glow = d.def.glow;

            foreach (var ex in d.vm.exhaust)
            {
                // Exhaust points are in body space, so they follow lean, bounce and tricks.
                var p = body.TransformPoint(ex);
                var v = -tf.forward * (boost ? 9f : 3f) + tf.up * 0.4f + Random.insideUnitSphere * 0.6f;
                if (boost)
                {
                    Fx.Mote(p, v, new Color(1f, 0.95f, 0.8f), new Color(glow.r, glow.g, glow.b, 0f), Random.Range(0.28f, 0.45f), 0.32f, -1f);
                    Fx.Mote(p, v * 0.8f, glow, new Color(1f, 0.4f, 0.8f, 0f), Random.Range(0.2f, 0.32f), 0.4f, -2f);
                }
                else Fx.Mote(p, v, Color.Lerp(glow, Color.white, 0.4f), new Color(glow.r, glow.g, glow.b, 0f), Random.Range(0.12f, 0.2f), 0.35f, -1.5f);
            }

            if ((f & 1) != 0)
            {
                // Puppets read the level from the 16-slot snapshot ring, at the entry just before
                // snapHead, or 0 if none has arrived.
                int lvl = !d.puppet ? d.driftLvl : d.snapN > 0 ? d.snaps[(d.snapHead + 15) % 16].lvl : 0;
                var c = DriftCols[Mathf.Clamp(lvl, 0, 3)];
                foreach (float s in Sides)
                {
                    var p = tf.TransformPoint(new Vector3(s * 0.85f, 0.1f, -0.9f));
                    Fx.Sparks(p, -tf.forward + tf.up * 0.6f + tf.right * s * 0.4f, c, 1 + lvl, 7f + lvl * 1.5f, 0.5f, 0.2f + lvl * 0.03f);
                    if (lvl >= 2)
                        Fx.Mote(p + tf.up * 0.2f, tf.up * 1.5f - tf.forward * 2f + Random.insideUnitSphere, c, new Color(c.r, c.g, c.b, 0f), 0.14f + lvl * 0.03f, 0.3f, -2f);
                    if (Random.value < 0.5f)
                        Fx.Mote(p, -tf.forward * 2.5f + tf.up * 1.2f + Random.insideUnitSphere * 0.8f, new Color(0.88f, 0.88f, 0.9f), new Color(0.7f, 0.7f, 0.75f, 0f), Random.Range(0.3f, 0.5f), 0.55f, -1.2f);
                }
            }

            if (boost && spd > 6f)
                foreach (float s in Sides)
                    Fx.Mote(tf.TransformPoint(new Vector3(s * 0.75f, 0.25f, -1.1f)), d.vel * 0.15f + Random.insideUnitSphere * 0.3f, Color.Lerp(glow, Color.white, 0.35f), new Color(glow.r, glow.g, glow.b, 0f), 0.22f, 0.45f, 0f);

            // Only owners throw road dust: grounded, above speed 14, on 35% of emissions. The
            // theme index is clamped to 0..4, and surf 3 uses a snow colour.
            if (!d.puppet && d.grounded && spd > 14f && d.fxT > 0f && Random.value < 0.35f)
            {
                var theme = zoneThemes[Mathf.Clamp((int)d.hit.th, 0, 4)];
                bool snow = d.surf == 3;
                var c = snow ? new Color(0.85f, 0.95f, 1f) : Color.Lerp(theme.road, Color.white, 0.25f);
                Fx.Mote(tf.TransformPoint(new Vector3(Random.Range(-0.9f, 0.9f), 0.05f, -1.1f)), tf.up * 1.2f - tf.forward * (spd * 0.12f) + Random.insideUnitSphere * 0.4f, c, new Color(c.r, c.g, c.b, 0f), snow ? 0.14f : 0.3f, 0.45f, snow ? 2f : -0.5f);
            }
            if (d.surf == 4 && spd > 6f && !d.puppet)
                Fx.Mote(tf.TransformPoint(new Vector3(Random.Range(-1f, 1f), 0.1f, -1.2f)), tf.up * 4f - tf.forward * 3f + Random.insideUnitSphere, new Color(0.85f, 0.95f, 1f), new Color(0.5f, 0.8f, 1f, 0f), 0.22f, 0.5f, 10f);
            if (d.surf == 2 && spd > 6f && !d.puppet)
                Fx.Mote(tf.TransformPoint(new Vector3(Random.Range(-1f, 1f), 0.1f, -1.2f)), tf.up * 2f - tf.forward * 2f, zoneThemes[Mathf.Clamp((int)d.hit.th, 0, 4)].shoulder, new Color(0.5f, 0.45f, 0.4f, 0f), 0.25f, 0.5f, 6f);

            // fumaça de avaria quando a vida está baixa
            if (!d.puppet && d.hp < d.maxHp * 0.3f || d.puppet && d.snapN > 0 && d.snaps[(d.snapHead + 15) % 16].hp < 30)
                Fx.Mote(tf.TransformPoint(new Vector3(0f, 1f, -0.8f)), tf.up * 2.5f + Random.insideUnitSphere * 0.5f, new Color(0.3f, 0.3f, 0.32f), new Color(0.1f, 0.1f, 0.1f, 0f), 0.4f, 0.8f, -2f);
        }

        /// <summary>
        /// Each piece reuses the first expired pooled entry. Otherwise a new cube is created,
        /// unless the pool already holds 90, which ends the loop. Index i%5 == 0 gets unlit glow,
        /// other multiples of 3 get dark grey, and the rest get paint; n = 6 gives glow, paint,
        /// paint, dark, paint, glow.
        /// </summary>
        void SpawnDebris(Vector3 at, Vector3 baseVel, Color paint, Color glow, int n)
        {
            for (int i = 0; i < n; i++)
            {
                Debris piece = null;
                foreach (var old in debris)
                    if (old.life <= 0f && old.t != null) { piece = old; break; }
                var c = i % 5 == 0 ? glow : i % 3 == 0 ? new Color(0.16f, 0.15f, 0.2f) : paint;
                float size = Random.Range(0.18f, 0.42f);
                if (piece == null)
                {
                    if (debris.Count >= 90) break;
                    var go = VoxelFactory.Cube(root, at, Vector3.one * size, c, i % 5 == 0, false, false, "Destroco");
                    piece = new Debris { t = go.transform };
                    debris.Add(piece);
                }
                else
                {
                    var mr = piece.t.GetComponent<MeshRenderer>();
                    if (mr != null) mr.sharedMaterial = i % 5 == 0 ? VoxelFactory.Unlit(c) : VoxelFactory.Lit(c);
                    piece.t.localScale = Vector3.one * size;
                }
                piece.t.gameObject.SetActive(true);
                piece.t.position = at + Random.insideUnitSphere * 0.6f;
                piece.v = baseVel + Random.onUnitSphere * Random.Range(5f, 13f) + Vector3.up * Random.Range(4f, 10f);
                piece.av = Random.insideUnitSphere * 720f;
                piece.life = Random.Range(1.6f, 2.6f);
            }
        }

        /// <summary>
        /// Gravity is 22. In the last 0.4 s a piece shrinks by a factor (1 - 4dt) each frame.
        /// Expired pieces are only deactivated and stay in the list for SpawnDebris to reuse.
        /// </summary>
        void UpdateDebris(float dt)
        {
            for (int i = 0; i < debris.Count; i++)
            {
                var piece = debris[i];
                if (piece.life <= 0f || piece.t == null) continue;
                piece.life -= dt;
                piece.v += Vector3.down * 22f * dt;
                piece.t.position += piece.v * dt;
                piece.t.rotation = Quaternion.Euler(piece.av * dt) * piece.t.rotation;
                if (piece.life < 0.4f) piece.t.localScale = Vector3.one * Mathf.Max(0.01f, piece.t.localScale.x * (1f - dt * 4f));
                if (piece.life <= 0f) piece.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Destroys every piece and empties the list, so the next spawn builds new cubes.
        /// </summary>
        void ClearDebris()
        {
            foreach (var piece in debris)
                if (piece.t != null) Destroy(piece.t.gameObject);
            debris.Clear();
        }
    }
}
