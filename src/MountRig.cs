/*
 * Animates a mount under a fighter, or a standalone preview copy, by writing local rotations and
 * offsets onto a rig that Companions builds. Attach and Preview both go through Setup, which
 * resolves the definition and rig and captures the rest pose. Each frame, Update finds a ground
 * speed: from the owner's horizontal movement, or from a scripted cycle in preview. It then runs
 * FlyAnim for flying definitions, or hoof audio plus GroundAnim otherwise. Every pose is an
 * animated offset multiplied onto a rest rotation captured once. Springs, smoothed speeds and
 * countdown timers carry their state from one frame to the next.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Procedural animation of a fighter's mount: spring-damped secondary motion,
    // gait cycles driven by ground speed, and a flap envelope for flying mounts.
    // Geometry comes from Companions; every animated piece is an optional slot.
    public class MountRig : MonoBehaviour
    {
        /// <summary>
        /// Null for previews; outside preview, Update destroys this object as soon as the owner is
        /// gone.
        /// </summary>
        public Fighter owner;
        public MountDef def;
        /// <summary>
        /// Filled by Setup through Companions.BuildMount; Update does nothing while it is null.
        /// </summary>
        [System.NonSerialized] public Companions.Rig rig;
        /// <summary>
        /// In preview, speed comes from PreviewSpeed or a fixed flying value, and sounds, footfall
        /// dust, LOD stepping and turn-rate input are all skipped.
        /// </summary>
        public bool preview;
        /// <summary>
        /// Deepens the forward wing fold, forces gliding, lowers the tail pitch by 3° and enables
        /// the wing-tip trail in FlyAnim.
        /// </summary>
        public bool boost;
        /// <summary>
        /// In preview, forces the flying speed to zero so the legs stay still.
        /// </summary>
        public bool calm;
        public int index;

        /// <summary>
        /// calmFlap counts down the current preview flap burst in seconds; phase is the fly-mode
        /// leg stride phase, kept apart from gPhase.
        /// </summary>
        float calmFlap, phase;
        /// <summary>
        /// Horizontal change since the last frame, divided by dt, gives the ground speed.
        /// </summary>
        Vector3 lastPos;
        /// <summary>
        /// flapPh is in radians; lastVy holds the owner's previous y position, not a velocity, and
        /// FlyAnim derives vy from it.
        /// </summary>
        float flapPh, lastVy;

        // === HOOF SOUND ===
        static AudioClip gallopClip, neighClip;
        /// <summary>
        /// Static, so both clips are loaded at most once for all horse mounts, even if a load
        /// returns null.
        /// </summary>
        static bool horseClipsLoaded;
        /// <summary>
        /// Stays null for non-horses, previews and a missing gallop clip; UpdateHoofs then only
        /// tracks airT.
        /// </summary>
        AudioSource hoofSrc;
        /// <summary>
        /// Seconds since the owner was last grounded; footfall dust and hoof volume both need it
        /// below 0.2.
        /// </summary>
        float airT;

        /// <summary>
        /// A leg's phase dropping below its stored value means it wrapped from 1 to 0 this frame,
        /// which marks a footfall.
        /// </summary>
        readonly float[] lastU = new float[4]; // last stride phase per leg — footfalls
        /// <summary>
        /// Starting countdowns in seconds; InitGait randomises restTimer again so mounts do not
        /// shift their weight in step.
        /// </summary>
        float restTimer = 6f, lowerT = 8f, swishT = 3f;
        float earTL = 2f, earTR = 3f;
        /// <summary>
        /// Cooldown before a head prop may appear; it is reset to 10–20 s each time a prop goes
        /// away.
        /// </summary>
        float guestCd = 8f;
        /// <summary>
        /// Holds 2 or 3, a rear-leg index in LF, RF, LR, RR order; GroundAnim toggles it with 5 -
        /// restSide.
        /// </summary>
        int restSide = 2; // resting leg for the idle weight shift
        float calmT = 4f; // preview: time until the next flap burst
        float fold = 1f; // 0 = wings out, 1 = wings folded
        float cruiseT = 4f; // glide cadence — alternates flap bursts and glides
        /// <summary>
        /// Forced to -1 for flying mounts in Setup; otherwise validated by MountCoats.
        /// </summary>
        public int coat = -1, mane = -1;

        /// <summary>
        /// Only non-flying variant 0 counts as a horse, and only horses get hoof and neigh audio.
        /// </summary>
        bool IsHorse => def != null && def.variant == 0 && !def.fly;

        // Phase offsets indexed by limb order (LF, RF, LR, RR).
        static readonly float[] Lateral = { 0.25f, 0.75f, 0f, 0.5f }; // LF RF LR RR
        /// <summary>
        /// Diagonal pairs LF with RR at phase 0 and RF with LR at 0.5. Lateral above steps LR 0, LF
        /// 0.25, RR 0.5, RF 0.75, a four-beat order.
        /// </summary>
        static readonly float[] Diagonal = { 0f, 0.5f, 0.5f, 0f };

        /// <summary>
        /// Per-species tuning, suffixed W, T and G for walk, trot and gallop: off = per-leg phase
        /// offsets, duty = stance fraction, amp and flex = upper and lower leg degrees, str =
        /// stride length before rig scale. Trot blends in across tLo..tHi and gallop across
        /// gLo..gHi; values of 99 (≥ 50) disable a range.
        /// </summary>
        class Gait
        {
            public float[] offW, offT, offG;
            public float dutyW, dutyT, dutyG, ampW, ampT, ampG, flexW, flexT, flexG;
            public float strW, strT, strG, tLo, tHi, gLo, gHi;
            public float bobW, bobT, bobG, pitchG, rollW, rollT, nodW, nodG, maxHz, tailLift, tailTrail;
        }

        /// <summary>
        /// Uses all three gaits. The walk fades out over 2.2–3.4 and the gallop fades in over
        /// 6–7.5, with a pure trot between 3.4 and 6.
        /// </summary>
        static readonly Gait HorseG = new Gait
        {
            offW = Lateral, offT = Diagonal, offG = new float[] { 0.26f, 0.38f, 0f, 0.12f },
            dutyW = 0.62f, dutyT = 0.45f, dutyG = 0.36f,
            ampW = 13, ampT = 18, ampG = 26, flexW = 30, flexT = 50, flexG = 62,
            strW = 1.15f, strT = 1.75f, strG = 3.5f, tLo = 2.2f, tHi = 3.4f, gLo = 6f, gHi = 7.5f,
            bobW = 0.012f, bobT = 0.028f, bobG = 0.05f, pitchG = 3.2f, rollW = 1.0f, rollT = 0.6f,
            nodW = 3.5f, nodG = 6, maxHz = 2.7f, tailLift = 1.8f, tailTrail = 2.4f
        };

        /// <summary>
        /// The trot and gallop ranges coincide (2.8–4.2), so wlk = 1 - gal and trt = max(0, 1 - wlk
        /// - gal) = 0. The cat blends straight from walk to gallop and never trots.
        /// </summary>
        static readonly Gait CatG = new Gait
        {
            offW = Lateral, offT = Lateral, offG = new float[] { 0.40f, 0.28f, 0f, 0.12f },
            dutyW = 0.60f, dutyT = 0.60f, dutyG = 0.34f,
            ampW = 14, ampT = 14, ampG = 30, flexW = 30, flexT = 30, flexG = 55,
            strW = 1.0f, strT = 1.0f, strG = 3.2f, tLo = 2.8f, tHi = 4.2f, gLo = 2.8f, gHi = 4.2f,
            bobW = 0.010f, bobT = 0.010f, bobG = 0.045f, pitchG = 5f, rollW = 0.8f, rollT = 0.8f,
            nodW = 2.5f, nodG = 4f, maxHz = 2.6f, tailLift = 0f, tailTrail = -1f
        };

        /// <summary>
        /// Every range is 99, so gal is always 0 and GroundAnim forces wlk to 1: the turtle only
        /// ever walks.
        /// </summary>
        static readonly Gait TurtleG = new Gait
        {
            offW = Diagonal, offT = Diagonal, offG = Diagonal,
            dutyW = 0.65f, dutyT = 0.65f, dutyG = 0.65f,
            ampW = 16, ampT = 16, ampG = 16, flexW = 12, flexT = 12, flexG = 12,
            strW = 0.9f, strT = 0.9f, strG = 0.9f, tLo = 99f, tHi = 99f, gLo = 99f, gHi = 99f,
            bobW = 0.010f, bobT = 0.010f, bobG = 0.010f, pitchG = 0f, rollW = 1.5f, rollT = 1.5f,
            nodW = 2.0f, nodG = 2.0f, maxHz = 1.8f, tailLift = 0f, tailTrail = 0f
        };

        /// <summary>
        /// gLo of 99 keeps gal at 0; the capybara blends from walk to trot over 1.8–2.8 and never
        /// gallops.
        /// </summary>
        static readonly Gait CapyG = new Gait
        {
            offW = Lateral, offT = Diagonal, offG = Diagonal,
            dutyW = 0.62f, dutyT = 0.48f, dutyG = 0.48f,
            ampW = 14, ampT = 20, ampG = 20, flexW = 25, flexT = 35, flexG = 35,
            strW = 0.75f, strT = 1.1f, strG = 1.1f,
            tLo = 1.8f, tHi = 2.8f, gLo = 99f, gHi = 99f,
            bobW = 0.010f, bobT = 0.025f, bobG = 0.025f,
            pitchG = 0f, rollW = 2.0f, rollT = 3.0f,
            nodW = 3.0f, nodG = 3.0f, maxHz = 3.0f, tailLift = 0f, tailTrail = 0f
        };

        /// <summary>
        /// Species 1 is the turtle, 2 the cat and 3 the capybara; any other value uses the horse
        /// table. It is re-read on every call.
        /// </summary>
        Gait G => rig.species == 1 ? TurtleG : rig.species == 2 ? CatG : rig.species == 3 ? CapyG : HorseG;

        // --- spring-damped secondary motion: x follows the target with
        // stiffness w^2 and damping 2·z·w ---
        Quaternion[] restLeg, restLow, restNeck, restTail, restMane;
        /// <summary>
        /// Captured by InitGait; each frame's pose is the rest rotation times an offset, so these
        /// must be read before anything animates.
        /// </summary>
        Quaternion restHead, restEarL, restEarR, restFore;

        /// <summary>
        /// Semi-implicit Euler: velocity is updated first, then x moves with the new velocity. Here
        /// w is the natural frequency in rad/s and z the damping ratio, so z below 1 overshoots.
        /// For example, lean uses w = 7 and z = 0.55.
        /// </summary>
        struct Spr
        {
            public float x, v;

            public void Step(float target, float w, float z, float dt)
            {
                v += (w * w * (target - x) - 2f * z * w * v) * dt;
                x += v * dt;
            }
        }

        Spr lean, neckP, neckY;
        Spr[] tailP, tailY, maneP, maneR;
        /// <summary>
        /// gPhase counts stride cycles; sSm, accSm and yawSm are smoothed speed, acceleration and
        /// turn rate; sPrev, lastYaw and lastBob hold the previous frame's values for finite
        /// differences.
        /// </summary>
        float gPhase, sSm, sPrev, accSm, lastYaw, yawSm, lastBob;
        /// <summary>
        /// seed offsets the idle sines so mounts differ; idleT counts seconds standing still; restK
        /// (0..1) and lowerK (0..1) weight the resting-leg shift and the grazing dip.
        /// </summary>
        float seed, idleT, restK, shiftT, lowerHold, lowerK;
        float earKL, earKR;
        /// <summary>
        /// guest is 0 for none, 1 for prop, 2 for prop2; switched makes restSide flip only once per
        /// weight-shift window.
        /// </summary>
        float guestT; int guest; bool switched = false; Vector3 guestBase;
        /// <summary>
        /// Accumulator passed by ref to PerfLod.Step on every non-preview frame.
        /// </summary>
        float lodAcc;

        /// <summary>
        /// Without rig.gaited, restLeg stays null and GroundAnim retries this call every frame,
        /// then returns. Setup calls it right after building, so the captured poses hold no
        /// animated offsets.
        /// </summary>
        void InitGait()
        {
            if (rig == null || !rig.gaited) return;
            restLeg = Rest(rig.legs);
            restLow = Rest(rig.legLow);
            restNeck = Rest(rig.neck);
            restTail = Rest(rig.tailSegs);
            restMane = Rest(rig.mane);
            restHead = rig.head != null ? rig.head.localRotation : Quaternion.identity;
            restEarL = rig.earL != null ? rig.earL.localRotation : Quaternion.identity;
            restEarR = rig.earR != null ? rig.earR.localRotation : Quaternion.identity;
            restFore = rig.forelock != null ? rig.forelock.localRotation : Quaternion.identity;
            tailP = new Spr[rig.tailSegs.Count]; tailY = new Spr[rig.tailSegs.Count];
            maneP = new Spr[rig.mane.Count]; maneR = new Spr[rig.mane.Count];
            // Also written by InitFly; it shifts idle sines by up to 50 rad so mounts drift out of
            // sync.
            seed = Random.value * 50f;
            restTimer = 4f + Random.value * 6f;
            lastYaw = transform.eulerAngles.y;
            // Home position for the prop's hop in HeadGuest.
            if (rig.prop != null) guestBase = rig.prop.localPosition;
        }

        /// <summary>
        /// Copies each transform's current local rotation, in list order, so index i lines up with
        /// the matching transform in the rig list.
        /// </summary>
        static Quaternion[] Rest(List<Transform> l)
        {
            Quaternion[] a = new Quaternion[l.Count];
            for (int i = 0; i < l.Count; i++) a[i] = l[i].localRotation;
            return a;
        }

        // Stride curve: stance sweeps the leg linearly from -amp to +amp, swing
        // returns it on a cosine while the lower leg flexes.
        static void LegAngle(float u, float duty, float amp, float flex, bool front,
            out float up, out float low)
        {
            // Wraps any phase-plus-offset sum into [0,1); Floor also handles values above 1, such
            // as 0.75 + 0.5.
            u -= Mathf.Floor(u);
            if (u < duty)
            {
                // Example: duty 0.62 and u 0.31 give a = 0.5 and up = 0, so the leg is vertical at
                // mid-stance.
                float a = u / duty;
                up = amp * (2f * a - 1f);
                low = flex * 0.08f * Mathf.Sin(a * Mathf.PI); // support-phase hyperextension
            }
            else
            {
                // b runs 0..1 over the swing. At b = 0, cos gives +amp, matching the end of the
                // stance; at b = 1 it gives -amp, matching the next stance start, so the curve
                // stays continuous.
                float b = (u - duty) / (1f - duty);
                float s = Mathf.Sin(b * Mathf.PI);
                // Subtracting flex times sin lifts the leg higher mid-swing, more for front legs
                // (0.22) than hind legs (0.12).
                up = amp * Mathf.Cos(b * Mathf.PI) - flex * (front ? 0.22f : 0.12f) * s;
                low = flex * s;
            }
            if (!front) low = -low; // hock opposes the knee
        }

        // Preview speed cycles every 20 s: stand, walk, trot, then the fastest gait.
        float PreviewSpeed()
        {
            // Uses the current species table, so the speeds follow each gait range.
            Gait g = G;
            float t = Mathf.Repeat(Time.time + seed, 20f), walk = Mathf.Min(1.5f, g.tLo * 0.6f);
            // Species without a trot or gallop range fall back to a slower speed.
            float trot = g.tLo < 50f ? Mathf.Min((g.tHi + Mathf.Min(g.gLo, g.tHi + 3f)) * 0.5f, g.tHi + 1.5f) : walk * 1.6f;
            // Horse example: walk = min(1.5, 1.32) = 1.32; trot = min((3.4 + 6) × 0.5, 4.9) = 4.7;
            // canter = 7.5 + 2.5 = 10. The turtle gets trot = 1.08 × 1.6 and canter = trot.
            float canter = g.gLo < 50f ? g.gHi + 2.5f : trot;
            // Within each 20 s loop: 0–5 s stand, 5–10 walk, 10–15 trot, 15–20 canter; seed shifts
            // where each mount starts.
            return t < 5f ? 0f : t < 10f ? walk : t < 15f ? trot : canter;
        }

        /// <summary>
        /// Sets the gait weights, then legs, body, head, ears, tail, mane and head prop, and
        /// finally the reins, so the reins see this frame's pose. dt is capped at 0.05 so a long
        /// frame cannot destabilise the springs.
        /// </summary>
        void GroundAnim(float dtRaw, float rawSpeed)
        {
            if (restLeg == null) InitGait();
            if (restLeg == null) return;
            Gait g = G;
            float sc = rig.scale, dt = Mathf.Min(dtRaw, 0.05f), t = Time.time;
            // Frame-rate independent smoothing: each frame moves 1 - e^(-6·dt) of the way, about
            // 9.5% at 60 fps.
            sSm = Mathf.Lerp(sSm, rawSpeed, 1f - Mathf.Exp(-dt * 6f));
            float speed = sSm;
            // Differencing the smoothed speed keeps acceleration from spiking on noisy raw speed.
            float accRaw = (speed - sPrev) / dt; sPrev = speed;
            accSm = Mathf.Lerp(accSm, Mathf.Clamp(accRaw, -30f, 30f), 1f - Mathf.Exp(-dt * 5f));
            float yaw = transform.eulerAngles.y;
            // Preview mounts get a turn rate of zero, so they never lean or swing their neck and
            // tail into turns.
            float yawRate = preview ? 0 : Mathf.DeltaAngle(lastYaw, yaw) / dt;
            lastYaw = yaw;
            yawSm = Mathf.Lerp(yawSm, Mathf.Clamp(yawRate, -400f, 400f), 1f - Mathf.Exp(-dt * 8f));

            // Horse at speed 5: gal = 0 (below gLo 6), wlk = 0 (above tHi 3.4), trt = 1. At 6.75:
            // gal = 0.5, wlk = 0, trt = 0.5. The three weights always sum to 1.
            float gal = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(g.gLo, g.gHi, speed));
            float wlk = 1f - Mathf.SmoothStep(0, 1, Mathf.InverseLerp(g.tLo, g.tHi, speed));
            if (g.gLo >= 50f && g.tLo >= 50f) wlk = 1f; // gait-less animal
            wlk = Mathf.Min(wlk, 1f - gal);
            float trt = Mathf.Max(0, 1f - wlk - gal);

            // stride amplitude fades in from a standstill
            float blend = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.08f, 0.9f, speed));
            float strideWorld = (wlk * g.strW + trt * g.strT + gal * g.strG) * sc;
            // Horse trotting at 5 with scale 1: stride 1.75 gives 2.86 Hz, clamped to maxHz 2.7.
            // The lower bound keeps slow movement at 0.55 Hz or more.
            float freq = speed > 0.08f ? Mathf.Clamp(speed / Mathf.Max(0.1f, strideWorld), 0.55f, g.maxHz) : 0f;
            // accumulated through dt: a changing freq keeps its phase
            gPhase += freq * dt;
            // Subtracting a whole number of cycles keeps float precision and leaves every
            // fractional phase unchanged.
            if (gPhase > 1000f) gPhase -= 1000f;

            bool still = speed < 0.25f;
            idleT = still ? idleT + dt : 0;
            restTimer -= dt;
            // Every 7–12 s this opens a 1.6 s window in which restK falls toward 0.
            if (restTimer <= 0) { restTimer = Random.Range(7f, 12f); shiftT = 1.6f; }
            shiftT -= dt;
            restK = Mathf.MoveTowards(restK, idleT > 2.5f && shiftT <= 0 ? 1f : 0f, dt * 1.3f);
            // Once restK has nearly reached 0, the resting side flips 2 ↔ 3, at most once per
            // window; restK then rises on the new leg.
            if (shiftT > 0 && restK < 0.02f && !switched) { restSide = 5 - restSide; switched = true; }
            if (shiftT <= 0) switched = false;

            // footfall timing follows the dominant gait
            float[] offStep = gal > 0.5f ? g.offG : trt > wlk ? g.offT : g.offW;

            // --- legs and footfalls ---
            int L = Mathf.Min(rig.legs.Count, 4);
            for (int i = 0; i < L; i++)
            {
                bool front = i < 2;
                float up = 0, low = 0;
                // Each active gait's curve is added in proportion to its weight; gaits with a
                // weight of 0.001 or less are skipped.
                if (wlk > 0.001f) { LegAngle(gPhase + g.offW[i], g.dutyW, g.ampW, g.flexW, front, out var a, out var b); up += a * wlk; low += b * wlk; }
                if (trt > 0.001f) { LegAngle(gPhase + g.offT[i], g.dutyT, g.ampT, g.flexT, front, out var a, out var b); up += a * trt; low += b * trt; }
                if (gal > 0.001f) { LegAngle(gPhase + g.offG[i], g.dutyG, g.ampG, g.flexG, front, out var a, out var b); up += a * gal; low += b * gal; }
                up *= blend; low *= blend;
                // idle weight shift on the resting leg (not for the turtle)
                if (i == restSide && rig.species != 1) { up += 4f * restK; low -= 22f * restK; }
                rig.legs[i].localRotation = restLeg[i] * Quaternion.Euler(up, 0, 0);
                if (i < rig.legLow.Count) rig.legLow[i].localRotation = restLow[i] * Quaternion.Euler(low, 0, 0);
                // footfall: phase crossed the swing->support boundary (u wraps 1->0)
                float ph = Mathf.Repeat(gPhase + offStep[i], 1f);
                // Dust only when faster than 3, out of preview, grounded within 0.2 s, with a 70%
                // chance, and only if the leg has a lower segment to take the position from.
                if (ph < lastU[i] && speed > 3f && !preview && Fx.I != null && airT < 0.2f && Random.value < 0.7f && i < rig.legLow.Count)
                {
                    // Placed 0.05 above the mount root rather than at the hoof's own height.
                    Vector3 ftp = rig.legLow[i].position; ftp.y = transform.position.y + 0.05f;
                    Color tc = new Color(0.85f, 0.78f, 0.62f, 0.75f);
                    // dust kicked up and back behind the hoof
                    Fx.Mote(ftp, -transform.forward * 0.8f + Vector3.up * 0.7f + Random.insideUnitSphere * 0.3f,
                        tc, new Color(tc.r, tc.g, tc.b, 0f), 0.1f + 0.03f * sc, 0.5f, -0.2f);
                }
                // Updated every frame, even without dust, so the next wrap is caught on the frame
                // it happens.
                lastU[i] = ph;
            }

            // --- body bob, pitch and roll from the stride phase ---
            float phR = gPhase * Mathf.PI * 2f;
            // Walk and trot bob on cos(2·phR), twice per stride for the two support phases; the
            // gallop bobs once per stride.
            float bob = (-g.bobW * Mathf.Cos(2 * phR) * wlk
                       - g.bobT * Mathf.Cos(2 * phR) * trt
                       + g.bobG * Mathf.Sin(phR - 0.3f) * gal) * blend;
            float pitch = (0.8f * Mathf.Sin(2 * phR) * wlk
                         + 0.5f * Mathf.Sin(2 * phR) * trt
                         - g.pitchG * Mathf.Cos(phR) * gal) * blend;
            float roll = (g.rollW * Mathf.Sin(phR) * wlk + g.rollT * Mathf.Sin(phR) * trt) * blend;
            float nodA = g.nodW * Mathf.Sin(2 * phR + 0.6f) * wlk + 1.2f * Mathf.Sin(2 * phR) * trt
                       + g.nodG * Mathf.Cos(phR + 0.4f) * gal;
            nodA *= blend;

            // lean into turns, plus the idle weight shift
            lean.Step(Mathf.Clamp(-yawSm * speed * 0.011f, -8f, 8f), 7f, 0.55f, dt);
            // The resting-leg shift adds ±1.2° of roll, its sign set by which rear leg rests; the
            // turtle gets none.
            roll += lean.x + (rig.species != 1 ? (restSide == 2 ? 1.2f : -1.2f) * restK : 0f);
            // slow breathing bob while standing
            float impulse = Mathf.Sin(t * 1.5f + seed) * 0.004f * (1f - blend);
            // Vertical bob velocity, which the mane loop adds as a roll impulse.
            float drop = (bob - lastBob) / dt; lastBob = bob;
            if (rig.body != null)
            {
                // Also sinks the body 0.012 at full restK.
                rig.body.localPosition = new Vector3(0, rig.bodyY + bob + impulse - 0.012f * restK, 0);
                rig.body.localRotation = Quaternion.Euler(pitch, 0, roll);
            }
            // Scaled by rig size, so the fighter's code can follow the body motion.
            if (owner != null) owner.mountBob = bob * sc;

            // --- head: nod, yaw and idle grazing dip ---
            lowerT -= dt;
            // Needs 4 s of standing still and an expired cooldown; sets a 2.5–4.5 s hold and the
            // next cooldown of 10–18 s.
            if (still && idleT > 4f && lowerT <= 0 && lowerHold <= 0)
            { lowerHold = Random.Range(2.5f, 4.5f); lowerT = Random.Range(10f, 18f); }
            if (!still) lowerHold = 0;
            lowerHold -= dt;
            // At 0.8 per second a full dip takes 1.25 s to go in and to come out.
            lowerK = Mathf.MoveTowards(lowerK, lowerHold > 0 ? 1f : 0f, dt * 0.8f);

            float grzBob = Mathf.Sin(t * 0.37f + seed) * 7f * (1f - blend);
            // Stride nod plus a pitch of 1.1° per unit of smoothed acceleration, clamped to ±9°.
            neckP.Step(nodA + Mathf.Clamp(accSm * 1.1f, -9f, 9f), 9f, 0.45f, dt);
            neckY.Step(Mathf.Clamp(yawSm * 0.09f, -16f, 16f) + grzBob, 6f, 0.5f, dt);
            int cn = rig.neck.Count;
            // The grazing dip puts 26° on the first neck segment and 8° on each later one; yaw is
            // shared evenly across the cn segments.
            for (int i = 0; i < cn; i++)
                rig.neck[i].localRotation = restNeck[i] * Quaternion.Euler(
                    neckP.x * 0.4f + lowerK * (i == 0 ? 26f : 8f), neckY.x / cn, 0);
            if (rig.head != null)
                rig.head.localRotation = restHead * Quaternion.Euler(neckP.x * 0.5f, neckY.x * 0.4f, 0);

            if (rig.jaw != null)
            {
                // chewing while grazing; the capybara chews whenever it stands still
                float chew = lowerK > 0.5f || (rig.species == 3 && still)
                    ? Mathf.Max(0, Mathf.Sin(t * 9f)) * (rig.species == 3 ? 5f : 6f) : 0;
                rig.jaw.localRotation = Quaternion.Euler(chew, 0, 0);
            }
            // forelock sweeps back with speed
            if (rig.forelock != null)
                rig.forelock.localRotation = restFore * Quaternion.Euler(
                    -Mathf.Min(speed * 1.5f, 15f) - neckP.x * 0.3f, 0, 0);

            // --- ear twitches; the capybara twitches more often ---
            earTL -= dt; earTR -= dt;
            // Shortens the 1.5–5 s twitch interval to 0.9–3 s.
            float mul = rig.species == 3 ? 0.6f : 1; // the capy's ears get more wriggles
            // Each twitch sets its k to 1, which then decays at 3.5 per second, about 0.29 s per
            // twitch.
            if (earTL <= 0) { earTL = Random.Range(1.5f, 5f) * mul; earKL = 1f; }
            if (earTR <= 0) { earTR = Random.Range(1.5f, 5f) * mul; earKR = 1f; }
            earKL = Mathf.MoveTowards(earKL, 0, dt * 3.5f);
            earKR = Mathf.MoveTowards(earKR, 0, dt * 3.5f);
            // Ears pin back up to 18° as the gallop weight reaches 1.
            float pin = -gal * 18f;
            if (rig.earL != null) rig.earL.localRotation = restEarL * EarTwitch(earKL, pin, t, -1f);
            if (rig.earR != null) rig.earR.localRotation = restEarR * EarTwitch(earKR, pin, t, 1f);

            // --- tail: chained springs ---
            int tn = rig.tailSegs.Count;
            swishT -= dt;
            // Velocity impulses grow toward the tip (120 for segment 1, 170 for segment 2...),
            // skip the root when there are several segments, and let the springs carry the swing.
            if (swishT <= 0) // a weighted one-way swish, not a back-forth sweep
            {
                swishT = Random.Range(2f, 6f) * (still ? 1f : 2f);
                float sign = Random.value < 0.5f ? -1f : 1f;
                for (int i = 1; i < tn; i++) tailY[i].v += sign * (70f + 50f * i);
                if (tn == 1) tailY[0].v += sign * 90f;
            }
            for (int i = 0; i < tn; i++)
            {
                // 0 at the root and 1 at the tip; Max(1, tn - 1) avoids a division by zero for a
                // single segment.
                float frac = (float)i / Mathf.Max(1, tn - 1);
                // The root pitches up with speed by up to 24°; later segments trail by speed ×
                // tailTrail, clamped to -14..46°, more toward the tip.
                float baseP = i == 0 ? -Mathf.Min(speed * g.tailLift, 24f)
                                     : Mathf.Clamp(speed * g.tailTrail, -14f, 46f) * (0.5f + 0.5f * frac);
                float wY = -yawSm * 0.05f * (0.4f + frac) + Mathf.Sin(t * 1.3f - i * 0.6f + seed) * (rig.species == 2 ? 5f : 2f);
                // Stiffness falls toward the tip to a floor of 5: segment 0 gets 11, segment 4
                // gets 5.4.
                float wAmp = Mathf.Max(5f, 11f - i * 1.4f);
                tailP[i].Step(baseP, wAmp, 0.32f, dt);
                tailY[i].Step(wY, wAmp, 0.28f, dt);
                rig.tailSegs[i].localRotation = restTail[i] * Quaternion.Euler(tailP[i].x, tailY[i].x, 0);
            }

            // --- mane flares with speed and acceleration ---
            for (int i = 0; i < rig.mane.Count; i++)
            {
                float flare = Mathf.Min(speed * 2.2f, 40f) + Mathf.Clamp(accSm * 1.5f, -14f, 14f);
                maneP[i].Step(flare, 10 - (i % 2) * 2f, 0.3f, dt);
                // The body's vertical velocity kicks the mane's roll velocity before the spring
                // step, so the hair lags the bob.
                maneR[i].v += drop * 300f * dt;
                maneR[i].Step(Mathf.Clamp(-yawSm * 0.04f, -15f, 15f)
                              + Mathf.Min(speed * 0.6f, 8f), 9f, 0.28f, dt);
                rig.mane[i].localRotation = restMane[i] * Quaternion.Euler(maneP[i].x, 0f, maneR[i].x);
            }

            // --- optional head prop ---
            if (rig.prop != null || rig.prop2 != null)
                HeadGuest(dt, speed, still);

            // Runs after the neck and head are posed this frame.
            Companions.UpdateReins(rig);
        }

        // Quick outward flick; the capybara wiggles its ears instead.
        Quaternion EarTwitch(float k, float pin, float t, float side)
        {
            // The capybara's ears shake at 30 rad/s, with amplitude falling as k decays.
            if (rig.species == 3) return Quaternion.Euler(pin, 0f, Mathf.Sin(t * 30f) * 14f * k * side);
            // As k decays from 1 to 0, s runs one full sine cycle and is 0 at both ends, so the
            // flick returns to rest with no snap.
            float s = Mathf.Sin(k * Mathf.PI * 2f);
            return Quaternion.Euler(pin + s * 10f, side * s * 25f, 0);
        }

        // A head prop appears while idle and drops off when moving or after a while.
        void HeadGuest(float dt, float s, bool idle)
        {
            // The cooldown runs whether or not a prop is shown.
            guestCd -= dt;
            if (guest == 0)
            {
                // A per-frame chance of dt × 0.1 averages about one appearance per 10 s once 5 s
                // idle and off cooldown.
                if (idleT > 5f && guestCd <= 0 && Random.value < dt * 0.1f)
                {
                    // 55% pick prop (guest 1), otherwise prop2 (guest 2).
                    guest = Random.value < 0.55f ? 1 : 2; guestT = 0;
                    Transform gg = guest == 1 ? rig.prop : rig.prop2;
                    if (gg != null) gg.gameObject.SetActive(true);
                }
                return;
            }
            guestT += dt;
            Transform g = guest == 1 ? rig.prop : rig.prop2;
            // A prop leaves after 25 s, or sooner when speed exceeds 2.5 for guest 1 or 6 for
            // guest 2.
            bool drop = guestT > 25f || (guest == 1 ? s > 2.5f : s > 6f);
            if (g == null || drop)
            {
                if (g != null)
                {
                    g.gameObject.SetActive(false);
                    if (!preview && Fx.I != null)
                        Fx.Mote(g.position, (guest == 1 ? Vector3.up * 2.5f : Vector3.down) - transform.forward,
                            guest == 1 ? new Color(0.55f, 0.42f, 0.3f, 0.8f) : new Color(1f, 0.6f, 0.15f, 0.9f),
                            new Color(1, 1, 1, 0), 0.06f, 0.5f, 0);
                }
                // A missing transform also ends up here, clearing guest without any effect.
                guest = 0; guestCd = Random.Range(10f, 20f);
                return;
            }
            if (guest == 1)
            {
                // Every 3.1 s the prop hops 0.03 upward over a 0.25 s half-sine; it stays at rest
                // otherwise.
                float bob = Mathf.Repeat(guestT, 3.1f) < 0.25f ? Mathf.Sin(Mathf.Repeat(guestT, 3.1f) / 0.25f * Mathf.PI) * 0.03f : 0;
                g.localPosition = guestBase + Vector3.up * bob;
                float tilt = Mathf.Repeat(guestT + 1.2f, 2.3f) < 0.3f ? 35f : 0; // clean two-state tilt
                // Round(sin × 2) gives -2..2, so the yaw snaps between -70, -35, 0, 35 and 70°.
                g.localRotation = Quaternion.Euler(tilt, Mathf.Round(Mathf.Sin(guestT * 0.7f) * 2) * 35f, 0);
            }
        }


        // === HOOF SOUND ===
        AudioSource MakeSrc(float maxDist)
        {
            // Adds a new AudioSource on each call: fully 3D, linear falloff from 3 to maxDist, no
            // Doppler.
            AudioSource s = gameObject.AddComponent<AudioSource>();
            s.playOnAwake = false; s.spatialBlend = 1; s.rolloffMode = AudioRolloffMode.Linear;
            s.minDistance = 3f; s.maxDistance = maxDist; s.dopplerLevel = 0;
            return s;
        }

        /// <summary>
        /// Called once from Attach. It plays a neigh one-shot on its own source and prepares the
        /// looping gallop at volume 0 for UpdateHoofs to fade in.
        /// </summary>
        void HorseSounds()
        {
            if (!IsHorse || preview) return;
            if (!horseClipsLoaded) { horseClipsLoaded = true;
                gallopClip = Resources.Load<AudioClip>("SfxAmb/HorseGallop");
                neighClip = Resources.Load<AudioClip>("SfxAmb/HorseNeigh"); }
            // Falls back to 0.8 when Sfx.I is null; the same fallback is used in UpdateHoofs.
            float svol = Sfx.I != null ? Sfx.I.sfxVolume : 0.8f;
            if (neighClip != null)
            { AudioSource n = MakeSrc(45f); n.pitch = Random.Range(0.95f, 1.05f);
                n.PlayOneShot(neighClip, 0.85f * svol); }
            if (gallopClip != null)
            { hoofSrc = MakeSrc(35f); hoofSrc.clip = gallopClip; hoofSrc.loop = true;
                hoofSrc.volume = 0f; }
        }

        void UpdateHoofs(float dt, float speed)
        {
            // Remote players, a missing controller or a disabled controller all count as grounded.
            bool onGround = owner != null && (owner.remotePlayer || owner.cc == null
                                              || !owner.cc.enabled || owner.cc.isGrounded);
            airT = onGround ? 0f : airT + dt;
            if (hoofSrc == null) return;
            float svol = Sfx.I != null ? Sfx.I.sfxVolume : 0.8f;
            // Silent below speed 2.5, full at 8.5. Example: speed 5.5 gives 0.5 × 0.7 × svol.
            // Swimming or 0.2 s airborne forces 0.
            float target = owner != null && !owner.swimming && airT < 0.2f
                ? Mathf.Clamp01((speed - 2.5f) / 6f) * 0.7f * svol : 0f;
            // Volume eases at 2.5 per second, so a jump or stop fades out rather than cutting.
            hoofSrc.volume = Mathf.MoveTowards(hoofSrc.volume, target, dt * 2.5f);
            // Pitch rises from 0.85 at speed 3 to 1.12 at speed 13.
            hoofSrc.pitch = Mathf.Lerp(0.85f, 1.12f, Mathf.Clamp01((speed - 3f) / 10f));
            if (hoofSrc.volume > 0.001f && !hoofSrc.isPlaying)
            { hoofSrc.time = Random.Range(0f, hoofSrc.clip.length * 0.9f); hoofSrc.Play(); }
            else if (hoofSrc.volume <= 0.001f && hoofSrc.isPlaying) hoofSrc.Stop();
        }

        /// <summary>
        /// Returns null without an owner model. The rig is parented under the model root, and
        /// lastPos is seeded so the first frame reads no movement. Seat height comes from the rig's
        /// seatTop scaled and measured against hipsY when positive, otherwise from def.seat.
        /// Renderers are collected again so the mount's meshes are included.
        /// </summary>
        public static MountRig Attach(Fighter owner, int index, int coat = -1, int mane = -1)
        {
            if (owner == null || owner.model == null) return null;
            GameObject go = new GameObject("MountRig");
            go.transform.SetParent(owner.model.root, false);
            MountRig m = go.AddComponent<MountRig>();
            m.owner = owner;
            m.Setup(go.transform, index, coat, mane);
            m.lastPos = owner.transform.position;
            owner.mounted = true;
            owner.mountSeat = m.rig.seatTop > 0
                ? m.rig.seatTop * m.rig.scale + 0.02f - owner.model.hipsY : m.def.seat;
            owner.model.CollectRenderers();
            m.HorseSounds();
            return m;
        }

        /// Build without an owner, for previews.
        public static MountRig Preview(Transform parent, int index,
                                       int coat = -1, int mane = -1)
        {
            // No owner, so lastPos, the fighter flags and sounds are skipped; Update takes speed
            // from PreviewSpeed, or 3.5 for flyers.
            GameObject go = new GameObject("MountPreview");
            go.transform.SetParent(parent, false);
            MountRig m = go.AddComponent<MountRig>();
            m.preview = true;
            m.Setup(go.transform, index, coat, mane);
            return m;
        }

        void Setup(Transform at, int idx, int c, int m)
        {
            // An out-of-range index clamps to the first or last mount rather than failing.
            index = Mathf.Clamp(idx, 0, Companions.Mounts.Length - 1);
            def = Companions.Mount(index);
            coat = def.fly ? -1 : MountCoats.ValidCoat(c);
            mane = def.fly ? -1 : MountCoats.ValidMane(m);
            rig = Companions.BuildMount(at, def, coat, mane);
            // Captures the rest pose straight after building, before any Update writes offsets;
            // flying rigs capture again in InitFly.
            InitGait();
        }

        /// Dismount: stop driving the fighter BEFORE the build disappears.
        public void Remove()
        {
            // Flags are cleared before Destroy, so the fighter stops using the seat height this
            // same frame.
            if (owner != null) { owner.mounted = false; owner.mountSeat = 0f; }
            Destroy(gameObject);
            // The coroutine runs on the owner because this object is being destroyed, and its own
            // coroutines would stop with it.
            if (owner != null && owner.model != null) owner.StartCoroutine(Recollect(owner));
        }

        static System.Collections.IEnumerator Recollect(Fighter f)
        {
            // Waiting one frame lets the destroyed mount's renderers leave the hierarchy before
            // collecting.
            yield return null; // Unity destroys at end of frame — drop the mount renderers
            if (f != null && f.model != null) f.model.CollectRenderers();
        }

        void Update()
        {
            float rawDt = Time.deltaTime;
            // A paused frame (dt 0) or a missing rig skips all animation.
            if (rawDt <= 0 || rig == null) return;
            float speed, dt = rawDt;
            if (preview)
            {
                speed = def.fly ? 3.5f : PreviewSpeed();
            }
            else
            {
                if (owner == null) { Destroy(gameObject); return; }
                // When PerfLod.Step returns false, nothing is animated this frame; otherwise it
                // supplies the dt to use.
                if (!PerfLod.Step(transform.position, GetEntityId().GetHashCode(), ref lodAcc,
                                  rawDt, out dt)) return;
                Vector3 pos = owner.transform.position;
                // Only horizontal movement counts; jumps and falls do not speed up the gait.
                Vector3 dv = pos - lastPos; dv.y = 0f;
                speed = dv.magnitude / dt;
                lastPos = pos;
                // A jump of over 40 units per second is treated as a reposition and read as
                // standing still.
                if (speed > 40f) speed = 0; // teleport / spawn / respawn — not velocity
            }

            // Flying definitions never run hoof audio or GroundAnim, even when on the ground.
            if (def.fly) { FlyAnim(dt, speed); return; }
            if (!preview) UpdateHoofs(dt, speed);
            GroundAnim(dt, speed);
        }

        // ---------------- FLY ----------------
        bool fInit;
        Quaternion[] fRestLeg, fRestLow, fRestNeck, fRestTail;
        Quaternion fRestHead, fShutL, fShutR;
        Vector3 fWingL, fWingR; // rest positions of the wing roots
        Spr fRoll, fNeckP, fNeckY;
        float fVy, fYaw, fTurn;
        float glideK, glideHold;

        /// <summary>
        /// Called lazily on the first FlyAnim. It keeps its own rest arrays and uses Length guards
        /// later, because GroundAnim's arrays exist only for gaited rigs.
        /// </summary>
        void InitFly()
        {
            fInit = true;
            fRestLeg = Rest(rig.legs);
            fRestLow = Rest(rig.legLow);
            fRestNeck = Rest(rig.neck);
            fRestTail = Rest(rig.tailSegs);
            fRestHead = rig.head != null ? rig.head.localRotation : Quaternion.identity;
            if (rig.wingL != null) fWingL = rig.wingL.localPosition;
            if (rig.wingR != null) fWingR = rig.wingR.localPosition;
            fShutL = ShutPose(-1);
            fShutR = ShutPose(1);
            fYaw = transform.eulerAngles.y;
            seed = Random.value * 50f;
            // Seeds the previous height so the first frame reads no vertical speed.
            if (owner != null) lastVy = owner.transform.position.y;
        }

        // The folded wing pose.
        Quaternion ShutPose(int side)
        {
            // Builds the folded orientation in the XY plane, tilted by foldTilt and mirrored by
            // side. Example: foldTilt 0 gives forward (0,1,0) and up (-side,0,0).
            float a = rig.foldTilt * Mathf.Deg2Rad;
            Vector3 fwd = new Vector3(-side * Mathf.Sin(a), Mathf.Cos(a), 0);
            Vector3 up = new Vector3(-side * Mathf.Cos(a), -Mathf.Sin(a), 0);
            // The foldRise pitch is applied in front of the look rotation.
            return Quaternion.Euler(rig.foldRise, 0f, 0f) * Quaternion.LookRotation(fwd, up);
        }

        // Skewed sine: the stroke spends unequal time going up and coming down.
        static float Stroke(float x) { return Mathf.Sin(x - 0.4f * Mathf.Sin(x)); }

        /// <summary>
        /// Works out fold, glide and flap phase first, then poses the wings, fan, legs, body, neck,
        /// tail and jaw, and finally the boost trail. Each section reads the envelopes set above
        /// it.
        /// </summary>
        void FlyAnim(float dtRaw, float speed)
        {
            if (!fInit) InitFly();
            float dt = Mathf.Min(dtRaw, 0.05f);
            if (preview && calm) speed = 0f;
            // Outside preview, wings open only while the owner is flying; preview replaces this
            // with timed bursts.
            bool soar = !preview && owner != null && owner.flying;
            if (preview)
            {
                calmT -= dtRaw;
                // Every 7–14 s a 2.2 s burst opens the wings.
                if (calmT <= 0) { calmT = Random.Range(7f, 14f); calmFlap = 2.2f; }
                calmFlap -= dtRaw;
                soar = calmFlap > 0;
            }
            // in preview the wings open for a 2.2 s burst every 7–14 s
            fold = Mathf.MoveTowards(fold, soar ? 0f : 1f, dtRaw * (soar ? 2.2f : 1.3f));
            // 1 with the wings fully open, 0 when folded; most stroke terms are scaled by it.
            float burst = 1f - fold; // 0 folded → 1 flapping
            float t = Time.time;

            // vertical speed and turn rate of the rider
            float vy = 0;
            if (owner != null)
            {
                float y = owner.transform.position.y;
                // A near-zero dt is floored at 1e-4 to avoid dividing by zero.
                vy = (y - lastVy) / Mathf.Max(dtRaw, 1e-4f);
                lastVy = y;
                if (Mathf.Abs(vy) > 60f) vy = 0; // teleport / spawn — not rate
            }
            // Smoothed vertical speed drives climb pitch, flap rate and the gliding choice.
            fVy = Mathf.Lerp(fVy, vy, 1f - Mathf.Exp(-dt * 4f));
            float yaw = transform.eulerAngles.y;
            float yawRate = preview ? 0 : Mathf.DeltaAngle(fYaw, yaw) / Mathf.Max(dtRaw, 1e-4f);
            fYaw = yaw;
            fTurn = Mathf.Lerp(fTurn, Mathf.Clamp(yawRate, -240f, 240f), 1f - Mathf.Exp(-dt * 5f));

            // Flap bursts alternate with glides; a climb keeps the wings flapping.
            bool diving = fVy > 1.5f;
            // Each cruise cycle lasts 3–5.5 s plus an optional glide hold of 1.6–3 s, given only
            // when soaring faster than 8.
            cruiseT -= dt;
            if (cruiseT <= 0)
            {
                glideHold = soar && speed > 8f ? Random.Range(1.6f, 3f) : 0f;
                cruiseT = glideHold + Random.Range(3f, 5.5f);
            }
            glideHold -= dt;
            bool inAir = soar;
            // Only airborne; any of boost, speed over 26, sinking faster than 3, or an active
            // glide hold makes it glide, unless fVy exceeds 1.5.
            bool gliding = inAir && !diving && (boost || speed > 26f || fVy < -3f || glideHold > 0f);
            // Eases into a glide at 1.2 per second and back out faster, at 2.
            glideK = Mathf.MoveTowards(glideK, gliding ? 1f : 0f,
                dt * (gliding ? 1.2f : 2f));
            float glide = Mathf.SmoothStep(0, 1, glideK);
            // Full only when gliding with the wings open; it adds the slow soaring sway.
            float airK = glide * burst; // the soaring-pose strength

            float slow = Mathf.Clamp01(speed / 12f);
            // Flap rate rises in a climb and at low speed.
            float rate = preview ? 2.2f
                : Mathf.Lerp(1.6f, 2.9f, Mathf.Clamp01(Mathf.Max(0f, fVy) / 6f + (1f - slow) * 0.5f));
            // Cycles per second times 2π gives radians. The multiplier goes from max(burst, 0.2)
            // toward 0.35 as glide rises, so the phase still creeps while folded or gliding.
            // Preview at burst 1 flaps 2.2 times per second.
            flapPh += dtRaw * rate * Mathf.PI * 2f
                      * Mathf.Lerp(Mathf.Max(burst, 0.2f), 0.35f, glide);
            // 628.31854 is 200π, 100 whole cycles, so the wrap leaves every sine and cosine
            // unchanged.
            if (flapPh > 628.31854f) flapPh -= 628.31854f;

            // --- wing-stroke envelope: full while flapping, gone while gliding ---
            float spread = burst * (1f - glide) * Mathf.Lerp(34f, 46f, Mathf.Clamp01(fVy / 5f));
            // About 1 at a 40° spread; it scales the smaller stroke-linked motions.
            float strokeK = spread / 40f; // visual intensity for tips/bobs

            // The skewed sine makes the up and down halves of the stroke take unequal time.
            float u = Stroke(flapPh);           // upstroke ~+1 / downstroke ~-1
            float uLag = Stroke(flapPh - 0.8f); // tip phase lag

            // --- wing sweep ---
            float swL = burst * 8f + spread * u
                      + airK * (4f + Mathf.Sin(t * 0.9f + seed) * 2.5f);
            // The tip trails the root stroke by 0.8 rad through uLag.
            float swT = spread * 0.6f * uLag
                      + airK * (3f + Mathf.Sin(t * 1.3f + seed) * 1.5f);
            // forward fold, deeper under boost
            float cruise = burst * (boost ? 16f : 3f) + spread * 0.16f * Mathf.Cos(flapPh)
                          + airK * 6f;
            // Only the positive half of the cosine is used, so the tips sweep forward and never
            // back.
            float tipC = spread * 0.32f * Mathf.Max(0f, Mathf.Cos(flapPh - 0.5f))
                        + airK * 4f;

            // The fan bends up to ±8° with the stroke.
            float bend = -Mathf.Cos(flapPh - 1.4f) * 8f * strokeK; // −8° into the upstroke

            // foldK stays 0 until fold reaches 1/3, while fanK hits 1 at 2/3. Example fold 0.5:
            // foldK = 0.16, fanK = 0.84, so the fan and tips close well before the roots move
            // home.
            float foldK = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(fold * 1.5f - 0.5f)); // fan-halves-home band
            float fanK = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(fold * 1.5f)); // shared open-stack fade
            // About 0.035° of roll per °/s of turn, clamped to ±7° and faded out when folded.
            float rollK = Mathf.Clamp(fTurn * 0.035f, -7f, 7f) * burst; // lean into turns, ±7°
            for (int s = -1; s <= 1; s += 2)
            {
                Transform w = s < 0 ? rig.wingL : rig.wingR;
                Transform tip = s < 0 ? rig.wingTipL : rig.wingTipR;
                // A missing wing root skips that side, tip included.
                if (w == null) continue;
                Quaternion strokeQ = Quaternion.Euler(0, s * cruise, s * swL - rollK);
                w.localRotation = Quaternion.Slerp(strokeQ, s < 0 ? fShutL : fShutR, foldK);
                // Folding shifts each root outward by foldOut and up by 0.03.
                w.localPosition = (s < 0 ? fWingL : fWingR) + new Vector3(s * rig.foldOut, 0.03f, 0) * foldK;
                if (tip != null)
                {
                    // tip follows the stroke with a lag, then curls in when folded
                    Quaternion tipStroke = Quaternion.Euler(0f, s * tipC, s * swT);
                    // Fully folded, the tip rolls 178° inward.
                    tip.localRotation = Quaternion.Slerp(tipStroke, Quaternion.Euler(0, 0, -s * 178f), fanK);
                }
            }
            Quaternion bendQ = Quaternion.Euler(bend, 0f, 0f);
            // fanOpen and fanShut are indexed alongside wingFan and need at least fanN entries.
            int fanN = rig.wingFan.Count;
            for (int i = 0; i < fanN; i++)
            {
                // the fan blends between open (bending with the stroke) and shut
                rig.wingFan[i].localRotation = Quaternion.Slerp(rig.fanOpen[i] * bendQ, rig.fanShut[i], fanK);
            }

            // --- walking legs on the ground, tucked legs in flight ---
            float air = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.1f, 1.2f, speed)) * fold;
            // Stride rate is speed / 2.6 cycles per second, clamped to 0.5–2.2.
            if (speed > 0.1f) phase += dt * Mathf.Clamp(speed / 2.6f, 0.5f, 2.2f);
            if (phase > 1000f) phase -= 1000f;
            float stroke = Mathf.Sin(flapPh - 1.2f) * 5f * strokeK;

            for (int i = 0; i < rig.legs.Count && i < fRestLeg.Length; i++)
            {
                bool front = i < 2;
                // Every leg uses the front-leg curve in one shared lateral order; i % 4 reuses the
                // four offsets for extra legs.
                LegAngle(phase + Lateral[i % 4], 0.6f, 17f, 34f, true, out float walk, out float walkLow);
                float tuckUp = front ? 40f : 75f, tuckLow = front ? -95f : -5f;
                float up = walk * air;
                // burst blends each leg from its walking angle to the tucked pose, with a small
                // stroke-linked twitch.
                rig.legs[i].localRotation = fRestLeg[i]
                    * Quaternion.Euler(Mathf.Lerp(up, tuckUp + stroke, burst), 0f, 0f);
                if (i < rig.legLow.Count && i < fRestLow.Length)
                    rig.legLow[i].localRotation = fRestLow[i]
                        * Quaternion.Euler(Mathf.Lerp(walkLow * air, tuckLow - stroke, burst), 0f, 0f);
            }

            // --- body bob, pitch and roll ---
            float bankPitch = -Mathf.Sin(flapPh - 0.5f) * 0.11f * strokeK
                            + airK * Mathf.Sin(t * 0.7f + seed) * 0.06f;
            // Two bobs per stride cycle, scaled by the walk weight.
            float bob = air * 0.035f * Mathf.Cos(phase * Mathf.PI * 4f);
            float breath = Mathf.Sin(t * 1.3f + seed) * 0.018f * fold * (1f - air); // resting breath
            // Here drop is a vertical offset, not a velocity as in GroundAnim; it goes to both the
            // body and the owner.
            float drop = bankPitch + bob + breath;
            // Pitches the nose against the climb by up to ±6° while flapping, plus stroke and
            // walking rock.
            float pitch = -Mathf.Clamp(fVy * 1.2f, -6f, 6f) * burst
                        + Mathf.Sin(flapPh - 0.3f) * 1.5f * strokeK
                        + air * Mathf.Sin(phase * Mathf.PI * 4f) * 0.7f;

            // Banks opposite to the wing roll at 80%, through a softly damped spring.
            fRoll.Step(-rollK * 0.8f, 5f, 0.6f, dt);
            if (rig.body != null)
            {
                rig.body.localPosition = new Vector3(0, rig.bodyY + drop, 0);
                rig.body.localRotation = Quaternion.Euler(pitch, 0f, fRoll.x);
            }
            // Not scaled by rig.scale here, unlike the ground path.
            if (owner != null) owner.mountBob = drop;

            // --- head and neck springs ---
            float counter = -Mathf.Sin(flapPh - 1.1f) * 2.5f * strokeK;
            // The pitch target combines a 5° lift when open, a counter-swing against the stroke
            // and a climb response clamped to ±7°, plus a walking nod.
            fNeckP.Step(burst * 5f + counter + Mathf.Clamp(-fVy * 0.9f, -7f, 7f) * burst
                        + air * Mathf.Sin(phase * Mathf.PI * 4f + 0.6f) * 1.6f, 7f, 0.5f, dt);
            fNeckY.Step(Mathf.Clamp(fTurn * 0.1f, -16f, 16f)
                        + Mathf.Sin(t * 0.33f + seed) * 10f * fold * (1f - air), 5f, 0.55f, dt);
            int fn = rig.neck.Count;
            // Bounded by both the live list and the captured rest array.
            for (int i = 0; i < fn && i < fRestNeck.Length; i++)
                rig.neck[i].localRotation = fRestNeck[i] * Quaternion.Euler(
                    fNeckP.x * 0.6f + Mathf.Sin(t * 1.1f - i * 0.5f + seed) * 1.5f,
                    fNeckY.x / Mathf.Max(1, fn) + Mathf.Sin(t * 0.8f - i * 0.45f + seed) * 2.5f, 0);
            // The head pitch is scaled by the segment count fn, partly offsetting the 0.6 ×
            // fNeckP.x that each neck segment adds.
            if (rig.head != null)
                rig.head.localRotation = fRestHead * Quaternion.Euler(
                    -fNeckP.x * 0.45f * fn + Mathf.Sin(t * 1.05f + seed) * 3f,
                    fNeckY.x * 0.3f,
                    Mathf.Sin(t * 0.6f + seed) * 2f * fold);

            // --- tail: travelling sway, turn follow and droop when folded ---
            int tn = rig.tailSegs.Count;
            for (int i = 0; i < tn && i < fRestTail.Length; i++)
            {
                // A single segment is treated as the tip (f = 1).
                float f = tn > 1 ? (float)i / (tn - 1) : 1f;
                float tYaw = Mathf.Sin(t * Mathf.Lerp(1.0f, 1.4f, burst) - i * 0.6f + seed)
                            * Mathf.Lerp(4f, 2.2f, burst) * (0.4f + f)
                            + fTurn * 0.012f * (0.5f + f) * burst;
                // While folded, the root droops 7° and later segments 2.5°, reduced to 40% for
                // tails of four segments or fewer.
                float tPitch = burst * (Mathf.Sin(flapPh - 1.6f - i * 0.5f) * 2.4f * strokeK
                                       + (i == 0 ? 4f : 0f))
                            - fold * (i == 0 ? 7f : 2.5f) * (tn > 4 ? 1f : 0.4f)
                            - (boost ? 3f : 0f);
                rig.tailSegs[i].localRotation = fRestTail[i] * Quaternion.Euler(tPitch, tYaw, 0);
            }

            // --- jaw: occasional slow opening ---
            if (rig.jaw != null)
            {
                // Raising a clipped sine to the 8th power leaves brief, rare openings up to 18°,
                // plus a faint 2° tremor.
                rig.jaw.localRotation = Quaternion.Euler(
                    Mathf.Pow(Mathf.Max(0f, Mathf.Sin(t * 0.45f + seed)), 8f) * 18f
                    + Mathf.Max(0f, Mathf.Sin(t * 1.7f)) * 2f, 0, 0);
            }

            // --- boosted trail from the wing tips ---
            if (!preview && boost && Fx.I != null && Random.value < dt * 30f)
                foreach (Transform tip in new[] { rig.wingTipL, rig.wingTipR })
                    if (tip != null)
                    {
                        Color g = def.glow;
                        // Spawned 3 units out along each tip's local x, with a chance of dt × 30
                        // per frame, 0.5 at 60 fps.
                        Fx.Mote(tip.TransformPoint(new Vector3(tip == rig.wingTipL ? -3f : 3f, 0, 0f)),
                            -transform.forward * 2f, new Color(g.r, g.g, g.b, 0.8f),
                            new Color(1, 1, 1, 0), 0.14f, 0.7f, 0f);
                    }
        }
    }
}
