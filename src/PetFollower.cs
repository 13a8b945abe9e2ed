/*
 * Moves and animates a small companion each frame in one of three modes: a preview loop that only
 * poses the rig, a roam mode that walks a virtual leader around a home point, and a follow mode
 * that trails an owner. Update picks the mode, then hands a leader position, facing and speed to
 * either the bird path (UpdateBird then PoseBird) or the walker path (UpdateWalker then
 * PoseWalker). Walkers switch to UpdateFlyingWalker while the owner flies and stay there until
 * they touch ground. All paths share the velocity, phase, idle timer and act state, and TickAct
 * and TickEars are common to every pose method. Create must build the rig first, because Update
 * does nothing while rig is null.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Client-visual companion that trails its owner (or roams around a home point) and plays
    /// one small act per idle beat: birds tap-dance, preen and honk-stretch; cats and dogs
    /// sit, play-bow, spin or poof their tails; the chill kind sits down and grazes.
    /// Ears softly twitch.
    /// </summary>
    public class PetFollower : MonoBehaviour
    {
        public Fighter owner;
        public PetDef def;
        public Companions.Rig rig;
        [NonSerialized] public int petIndex, acc;
        [NonSerialized] public bool preview;
        /// <summary>
        /// Roam mode replaces owner-following: Update calls RoamTick and skips the owner checks
        /// entirely.
        /// </summary>
        [NonSerialized] public bool roam;
        [NonSerialized] public Vector3 roamHome;
        [NonSerialized] public float roamRadius = 7f;
        /// <summary>
        /// Maps (x, z) to ground height for roaming; when null, roaming height stays at roamHome.y.
        /// </summary>
        [NonSerialized] public Func<float, float, float> roamGround;
        /// <summary>
        /// roamPos is a virtual leader that wanders between targets; the pet follows it with the
        /// normal bird or walker logic, as if it were the owner. roamWait starts at 1, so the first
        /// second is spent standing still.
        /// </summary>
        Vector3 roamPos, roamTarget; float roamWait = 1f; bool roamInit;
        /// <summary>
        /// Shared by every movement mode, so momentum carries over when the mode changes.
        /// </summary>
        Vector3 vel;
        /// <summary>
        /// phase is accumulated time for all sine animations; idle counts seconds the leader has
        /// been still; playT counts down a play hop and playTimer is its cooldown; orbit is the
        /// bird's orbit angle in radians.
        /// </summary>
        float phase, idle, playT, playTimer = 3f, orbit;
        // walker posture / actions
        float sitK, perchK, lieK, grazeK, headDownK, graze, gait;
        bool walking;
        /// <summary>
        /// act 0 means no act. The same codes mean different moves for birds and walkers. actCd is
        /// the countdown to the next act, and spin is the yaw in degrees used by act 4.
        /// </summary>
        int act; float actT, actDur = 1f, actCd = 3f, spin;
        /// <summary>
        /// earK is a flick envelope decaying from 1 to 0, earT counts down to the next flick, and
        /// earSide picks which ear flicks.
        /// </summary>
        float earK, earT = 2f, earSide = 1f;
        Vector3 lastOwnerPos;
        float lodAcc;
        // flying walkers idle up near the owner
        float flyK;
        float flap;
        /// <summary>
        /// Built lazily on the first flying-walker tick, and null until then.
        /// </summary>
        Transform flyWingL, flyWingR;

        /// <summary>
        /// Parents the host while keeping its world position, so 'at' stays the spawn point. The
        /// orbit angle and first act cooldown (2–5 s) are randomized, so pets created together
        /// start out of step.
        /// </summary>
        public static PetFollower Create(Transform parent, Fighter owner, int index, int acc, Vector3 at)
        {
            var host = new GameObject("PetFollower");
            host.transform.SetParent(parent, true);
            host.transform.position = at;
            var f = host.AddComponent<PetFollower>();
            f.owner = owner; f.petIndex = index; f.acc = acc;
            f.def = Companions.Pet(index);
            f.rig = Companions.BuildPet(host.transform, f.def, acc);
            if (owner != null) CharLod.AttachRoot(host, owner);
            f.orbit = UnityEngine.Random.value * 6f;
            f.actCd = 2f + UnityEngine.Random.value * 3f;
            if (owner != null) f.lastOwnerPos = owner.transform.position;
            return f;
        }

        /// <summary>
        /// Uses the owner's height as a reference. If the sampled ground is more than 3.5 units
        /// from it, the owner's height wins: with the owner at y=10 and GroundAt returning 15, the
        /// result is 10.
        /// </summary>
        float Ground(Vector3 p)
        {
            // While roaming, follow the roam ground function.
            if (roam && roamGround != null) return roamGround(p.x, p.z);
            float near = owner != null ? owner.transform.position.y : p.y;
            float g = GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : near;
            return Mathf.Abs(g - near) > 3.5f ? near : g;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            // Skips paused frames; a zero dt would also divide by zero in the owner speed below.
            if (dt <= 0 || rig == null) return;
            if (preview) { phase += dt; AnimatePreview(dt); return; }
            if (roam) { RoamTick(dt); return; }
            // Only follow mode removes the pet when its owner or the owner's model is gone.
            if (owner == null || owner.model == null) { Destroy(gameObject); return; }
            // When Step returns false this frame is skipped; otherwise dt is replaced by the value
            // it writes out, and every later step uses that value.
            if (!PerfLod.Step(transform.position, GetEntityId().GetHashCode(), ref lodAcc, dt, out dt))
                return;
            phase += dt;
            Vector3 op = owner.transform.position;
            // Owner speed is measured from the position change: 0.6 units over 0.1 s gives 6
            // units/s.
            float ownerSpeed = (op - lastOwnerPos).magnitude / dt;
            lastOwnerPos = op;
            bool still = ownerSpeed < 0.3f;
            // Any movement at or above 0.3 units/s resets the idle timer to zero.
            idle = still ? idle + dt : 0f;

            var face = owner.facing.sqrMagnitude > 0.01f ? owner.facing.normalized : Vector3.forward;
            // The right vector is on the owner's side: with face = +z, right = +x.
            var right = Vector3.Cross(Vector3.up, face);

            if (def.kind == PetKind.Bird) { UpdateBird(dt, op, face, right, ownerSpeed); return; }
            // Birds never take the flying-walker path; walkers stay on it until flyK has decayed
            // after landing.
            if (owner.flying || flyK > 0.001f) { UpdateFlyingWalker(dt, op, face, right, ownerSpeed); return; }
            UpdateWalker(dt, op, face, right, ownerSpeed);
        }

        // ---------------- roam ----------------
        void RoamTick(float dt)
        {
            // Seeds the virtual leader at the pet's current position on the first tick.
            if (!roamInit) { roamInit = true; roamPos = roamTarget = transform.position; }
            phase += dt;
            float speed = 0f;
            Vector3 to = roamTarget - roamPos; to.y = 0f;
            // A new target is chosen only once the wait has run out and the leader has arrived, so
            // each stop is a pause before the next stroll.
            if (roamWait > 0f) roamWait -= dt;
            else if (to.magnitude < 0.3f)
            {
                // About 35% of pauses are long (8–18 s); the rest last 2–6 s.
                roamWait = UnityEngine.Random.value < 0.35f
                    ? UnityEngine.Random.Range(8f, 18f) : UnityEngine.Random.Range(2f, 6f);
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                // The distance from home is between a quarter of the radius and the full radius:
                // with the default 7 that is 1.75 to 7 units.
                float rr = UnityEngine.Random.Range(roamRadius * 0.25f, roamRadius);
                roamTarget = roamHome + new Vector3(Mathf.Cos(ang) * rr, 0f, Mathf.Sin(ang) * rr);
            }
            else
            {
                float v = 1.15f; // strolling pace
                // Capping the step at the remaining distance stops the leader from overshooting
                // the target.
                Vector3 step = to.normalized * Mathf.Min(v * dt, to.magnitude);
                roamPos += step;
                speed = v;
            }
            roamPos.y = roamGround != null ? roamGround(roamPos.x, roamPos.z) : roamHome.y;
            idle = speed < 0.1f ? idle + dt : 0f;
            // The leader faces its target; when it is at the target, the pet's current forward is
            // used, flattened, with world forward as a last fallback.
            var face = to.sqrMagnitude > 0.01f ? to.normalized : transform.forward;
            face.y = 0f; if (face.sqrMagnitude < 0.01f) face = Vector3.forward; face.Normalize();
            var right = Vector3.Cross(Vector3.up, face);
            // The leader speed passed on is either 1.15 or 0, which drives the idle and rest logic
            // in the pose methods.
            if (def.kind == PetKind.Bird) UpdateBird(dt, roamPos, face, right, speed);
            else UpdateWalker(dt, roamPos, face, right, speed);
        }

        /// <summary>
        /// Rise-and-fall envelope over a normalized act time: 0 and 1 give 0, 0.5 gives 1, and 0.25
        /// gives about 0.71.
        /// </summary>
        static float Ease(float k) => Mathf.Sin(Mathf.Clamp01(k) * Mathf.PI);

        /// <summary>
        /// Like Ground but without the 3.5-unit clamp or the roam function, so flying walkers land
        /// on the real sampled height.
        /// </summary>
        float GroundRaw(Vector3 p)
        {
            float near = owner != null ? owner.transform.position.y : p.y;
            if (GameBounds.GroundAt == null) return near;
            return GameBounds.GroundAt(p.x, p.z);
        }

        /// <summary>
        /// Builds one wing from voxel cubes under the body, sized from body width with a minimum
        /// span of 0.16. For example, bw=0.2 gives span 0.25. Side -1 or +1 mirrors the X offsets.
        /// </summary>
        Transform MakeFlyWing(int side)
        {
            float bw = rig.bodyW, bh = rig.bodyH, bl = rig.bodyL;
            float span = Mathf.Max(0.16f, bw * 1.25f);
            var w = new GameObject(side < 0 ? "AsinhaE" : "AsinhaD").transform;
            w.SetParent(rig.body, false);
            w.localPosition = new Vector3(side * bw * 0.45f, bh * 0.42f, bl * 0.12f);
            var snow = new Color(0.98f, 0.97f, 0.95f);
            var snow2 = new Color(0.93f, 0.9f, 0.86f);
            var tip = new Color(1.0f, 0.86f, 0.9f);
            VoxelFactory.Cube(w, new Vector3(side * span * 0.32f, 0f, 0f),
                new Vector3(span * 0.64f, span * 0.1f, span * 0.42f), snow, false, false, false, "v");
            VoxelFactory.Cube(w, new Vector3(side * span * 0.72f, -span * 0.02f, -span * 0.06f),
                new Vector3(span * 0.42f, span * 0.08f, span * 0.36f), snow2, false, false, false, "v");
            VoxelFactory.Cube(w, new Vector3(side * span * 1.0f, -span * 0.04f, -span * 0.14f),
                new Vector3(span * 0.26f, span * 0.07f, span * 0.26f), tip, false, false, false, "v");
            // Three small cubes step back along the trailing edge; the third uses the tip colour.
            for (int i = 0; i < 3; i++)
                VoxelFactory.Cube(w, new Vector3(side * span * (0.22f + i * 0.26f), -span * 0.03f,
                        -span * (0.26f + i * 0.04f)),
                    new Vector3(span * 0.2f, span * 0.06f, span * 0.2f), i == 2 ? tip : snow2,
                    false, false, false, "v");
            // Starts at zero scale, so the wing is hidden until flyK grows it.
            w.localScale = Vector3.zero;
            return w;
        }

        void UpdateFlyingWalker(float dt, Vector3 op, Vector3 face, Vector3 right, float ownerSpeed)
        {
            if (flyWingL == null && rig.body != null)
            {
                flyWingL = MakeFlyWing(-1);
                flyWingR = MakeFlyWing(1);
            }
            Vector3 pos = transform.position;
            bool aloft = owner.flying;
            // Aloft, the pet floats 1.5 right, 1.1 behind and about 0.7 up with a ±0.18 bob;
            // grounded, it aims for the same spot as the walker follow target.
            Vector3 target = aloft
                ? op + right * 1.5f - face * 1.1f + Vector3.up * (0.7f + Mathf.Sin(phase * 2.1f) * 0.18f)
                : op + right * 1.3f - face * 0.9f;
            if (!aloft) target.y = GroundRaw(target);
            Vector3 d = target - pos;
            // Beyond 25 units the pet snaps to the target instead of flying there.
            if (d.magnitude > 25f) { pos = target; vel = Vector3.zero; d = Vector3.zero; }
            // Speed is at least 4.5; with the owner at 6 units/s it is 8.9.
            float spd = Mathf.Max(4.5f, ownerSpeed * 1.15f + 2f);
            // Close in, speed is limited to 3.2 times the distance, so it slows on approach: 1
            // unit away gives 3.2.
            Vector3 dv = d.magnitude > 0.05f ? d.normalized * Mathf.Min(spd, d.magnitude * 3.2f) : Vector3.zero;
            // Acceleration is capped at 20 units/s², which smooths turns and stops.
            vel = Vector3.MoveTowards(vel, dv, dt * 20f);
            pos += vel * dt;
            bool landed = false;
            if (!aloft)
            {
                float g = GroundRaw(pos);
                // Counts as landed only once within 0.06 of the ground, either after touching it
                // or when nearly at the target.
                if (pos.y <= g + 0.03f || d.magnitude < 0.12f)
                {
                    pos.y = Mathf.Max(pos.y, g);
                    landed = Mathf.Abs(pos.y - g) < 0.06f;
                }
            }
            // Rises at 3/s while aloft or descending and falls at 2.5/s after landing, so a full
            // exit from flying mode takes 0.4 s.
            flyK = Mathf.MoveTowards(flyK, aloft || !landed ? 1f : 0f, dt * (aloft ? 3f : 2.5f));
            transform.position = pos;

            Vector3 hv = new Vector3(vel.x, 0f, vel.z);
            Vector3 look = hv.sqrMagnitude > 0.25f ? hv : face;
            // The 1 - exp(-dt·k) factor makes the smoothing independent of frame rate.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look), 1f - Mathf.Exp(-dt * 8f));
            // Clears walker posture and any act, so the walker pose resumes from neutral after
            // landing.
            idle = 0f; sitK = lieK = grazeK = headDownK = 0f;
            act = 0; playT = 0f;
            if (rig.prop != null && rig.prop.gameObject.activeSelf) rig.prop.gameObject.SetActive(false);
            if (rig.prop2 != null && rig.prop2.gameObject.activeSelf) rig.prop2.gameObject.SetActive(false);
            float spd2 = vel.magnitude;
            // Wingbeat rate is 13 rad/s, plus up to 6 more at speed 6 and more again while
            // climbing.
            flap += dt * (13f + Mathf.Clamp01(spd2 / 6f) * 6f + Mathf.Max(0f, vel.y) * 2f);
            // Wing size, tilt and bob all scale with the smoothed flyK, so wings grow and shrink
            // while the pet takes off and lands.
            float k = Mathf.SmoothStep(0f, 1f, flyK);
            float wingPitch = Mathf.Sin(flap) * 42f * k;
            if (flyWingL != null)
            {
                flyWingL.localScale = Vector3.one * k;
                flyWingR.localScale = Vector3.one * k;
                flyWingL.localRotation = Quaternion.Euler(0f, -10f, -wingPitch - 8f);
                flyWingR.localRotation = Quaternion.Euler(0f, 10f, wingPitch + 8f);
            }
            for (int i = 0; i < rig.legs.Count; i++)
                rig.legs[i].localRotation = Quaternion.Slerp(rig.legs[i].localRotation, Quaternion.identity, 1f - Mathf.Exp(-dt * 10f));
            gait = 0f;
            rig.root.localRotation = Quaternion.identity;
            if (rig.body != null)
            {
                float bounce = Mathf.Sin(flap) * 0.02f * k;
                float tilt = Mathf.Clamp(Vector3.Dot(hv, transform.forward) * 1.6f, -6f, 12f) * k;
                rig.body.localPosition = new Vector3(0f, rig.bodyY + bounce, 0f);
                rig.body.localRotation = Quaternion.Euler(tilt, 0f, Mathf.Sin(phase * 1.3f) * 3f * k);
            }
            if (rig.tail != null)
                rig.tail.localRotation = Quaternion.Euler(-10f * k, Mathf.Sin(phase * 5f) * 18f, 0f);
            if (rig.head != null)
                rig.head.localRotation = Quaternion.Euler(-6f * k + Mathf.Sin(flap) * 2f, Mathf.Sin(phase * 0.8f) * 10f, 0f);
            if (rig.tongue != null) { rig.tongue.localScale = Vector3.one; rig.tongue.localRotation = Quaternion.identity; }
            TickEars(dt, -Mathf.Sin(flap) * 8f * k);
            // Snapping to exactly zero hides the wings, and Update then returns to UpdateWalker.
            if (flyK <= 0.001f)
            {
                flyK = 0f;
                if (flyWingL != null) { flyWingL.localScale = Vector3.zero; flyWingR.localScale = Vector3.zero; }
            }
        }

        /// <summary>
        /// A running act advances and ends at actDur or as soon as the pet moves. The early return
        /// keeps the cooldown frozen while an act plays, and it is also frozen while acts are not
        /// allowed.
        /// </summary>
        void TickAct(float dt, bool allow, bool resting, bool moving)
        {
            if (act != 0)
            {
                actT += dt;
                if (actT >= actDur || moving) { act = 0; actT = 0; spin = 0; }
                return;
            }
            if (!allow) return;
            actCd -= dt;
            if (actCd > 0) return;
            // The next cooldown is 3.5–8.5 s.
            actCd = 3.5f + UnityEngine.Random.value * 5f;
            float r = UnityEngine.Random.value;
            bool cat = def.kind == PetKind.Cat, dog = def.kind == PetKind.Dog;
            if (def.kind == PetKind.Bird)
            {
                // Only bird variant 0 can honk-stretch; for other variants the first 45% of rolls
                // all become tap-dance.
                if (def.variant == 0 && r < 0.25f) act = 8;       // honk-stretch
                else if (r < 0.45f) act = 1;                      // tap-dance
                else if (r < 0.62f) act = 6;                      // preen
                else if (r < 0.80f) act = 5;                      // head dip
                else act = 7;                                     // hop
            }
            else if (cat) act = r < 0.45f ? 1 : r < 0.75f ? 3 : 5;
            else if (dog) act = (def.variant == 2 && resting) ? (r < 0.6f ? 5 : 2) : (resting ? (r < 0.5f ? 2 : 5) : (r < 0.45f ? 4 : r < 0.75f ? 3 : 2));
            else act = r < 0.6f ? 5 : 3;
            // Any act not listed, including act 5, lasts 1.4 s.
            actDur = act == 1 ? 2.4f : act == 2 ? 1.7f : act == 3 ? 1.6f : act == 4 ? 1.1f : act == 6 ? 1.3f : act == 7 ? 0.5f : act == 8 ? 2.6f : 1.4f;
            actT = 0f;
        }

        void TickEars(float dt, float stepBounce)
        {
            earT -= dt;
            // Starts a flick on one random ear every 1.5–5.5 s.
            if (earT <= 0f) { earT = 1.5f + UnityEngine.Random.value * 4f; earK = 1f;
                earSide = UnityEngine.Random.value < 0.5f ? -1f : 1f; }
            earK = Mathf.MoveTowards(earK, 0f, dt * 4f);
            // earK falls to zero in 0.25 s, sweeping sin through one full cycle for a single
            // out-and-back flick: earK 0.75 gives -22°.
            float flick = Mathf.Sin(earK * Mathf.PI * 2f) * 22f;
            // Ears splay 12° for cats and 10° otherwise, mirrored between sides; stepBounce adds
            // pitch from gait or wingbeat.
            if (rig.earL != null) rig.earL.localRotation = Quaternion.Euler(stepBounce, 0f, (def.kind == PetKind.Cat ? 12f : 10f) + (earSide < 0 ? flick : 0f));
            if (rig.earR != null) rig.earR.localRotation = Quaternion.Euler(stepBounce, 0f, -(def.kind == PetKind.Cat ? 12f : 10f) - (earSide > 0 ? flick : 0f));
        }

        void UpdateWalker(float dt, Vector3 op, Vector3 face, Vector3 right, float ownerSpeed)
        {
            Vector3 pos = transform.position;
            // The follow spot is 1.3 units to the owner's right and 0.9 behind.
            Vector3 target = op + right * 1.3f - face * 0.9f;
            Vector3 d = target - pos; d.y = 0;
            float dist = d.magnitude;
            if (dist > 22f) { pos = target; vel = Vector3.zero; }
            // Starting beyond 1.7 and stopping under 0.8 keeps the pet from stuttering at the edge
            // of the follow spot.
            if (!walking && dist > 1.7f) walking = true;
            else if (walking && dist < 0.8f) walking = false;
            float catchUp = Mathf.Max(2.2f, ownerSpeed * 1.08f);
            // Beyond 6 units the pet runs at least 2 faster than the owner. For example, owner 5
            // and distance 8 give max(5.4, 7) = 7, or 6.3 for a capybara.
            float speed = (dist > 6f ? Mathf.Max(catchUp, ownerSpeed + 2f) : catchUp)
                        * (def.kind == PetKind.Capybara ? 0.9f : 1f);
            // Close in, speed is capped at 0.6 + 1.4·dist, so the pet eases in: 1 unit away gives
            // 2.0.
            Vector3 desired = walking ? d.normalized * Mathf.Min(speed, 0.6f + dist * 1.4f) : Vector3.zero;
            // A seated or lying pet stays put unless the owner drifts more than 2.2 units away.
            if (sitK > 0.5f || lieK > 0.5f) { if (dist < 2.2f) desired = Vector3.zero; }
            vel = Vector3.MoveTowards(vel, desired, dt * 9f);
            pos += vel * dt;
            float velMag = vel.magnitude;

            playTimer -= dt;
            // A play hop fires only after 1.5–4 s of idleness, near the owner, for non-capybaras,
            // with a 4–9 s cooldown.
            if (idle > 1.5f && idle < 4f && playTimer <= 0f && dist < 2.5f && def.kind != PetKind.Capybara)
            { playT = 0.6f; playTimer = 4f + UnityEngine.Random.value * 5f; }
            playT = Mathf.Max(0f, playT - dt);
            // Over its 0.6 s, |sin(t·3.3π)| gives about two bounces, peaking at 0.22 units.
            float hop = playT > 0 ? Mathf.Abs(Mathf.Sin(playT * Mathf.PI * 3.3f)) * 0.22f : 0f;
            // A spin adds two small 0.1-unit hops over the act.
            if (act == 4) hop += Mathf.Abs(Mathf.Sin(actT / actDur * Mathf.PI * 2f)) * 0.1f;
            pos.y = Ground(pos) + hop;
            transform.position = pos;

            Vector3 look = velMag > 0.3f ? vel : (op - pos);
            look.y = 0;
            // Seated or lying pets keep their heading instead of turning.
            if (look.sqrMagnitude > 0.001f && sitK < 0.5f && lieK < 0.5f)
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look), 1f - Mathf.Exp(-dt * 10f));

            // The pet rests after 2.5 s of owner stillness when within 1.8 units and not mid-hop;
            // moving means faster than 0.6.
            bool rest = idle > 2.5f && dist < 1.8f && playT <= 0f;
            PoseWalker(dt, velMag, rest, velMag > 0.6f);
        }

        void PoseWalker(float dt, float speed, bool resting, bool moving)
        {
            bool cat = def.kind == PetKind.Cat;
            bool dog = def.kind == PetKind.Dog;
            bool chill = def.kind == PetKind.Capybara;
            // Dog variant 2 lies down instead of sitting when it rests.
            bool bunny = dog && def.variant == 2;

            sitK = Mathf.MoveTowards(sitK, (resting && !bunny) ? 1f : 0f, dt * 2.5f);
            lieK = Mathf.MoveTowards(lieK, (resting && bunny) ? 1f : 0f, dt * 2f);
            // Acts wait while the pet moves, and for capybaras also once grazing is well under
            // way.
            TickAct(dt, !moving && (!chill || grazeK <= 0.2f), resting, moving);
            float ak = act != 0 ? Ease(actT / actDur) : 0f;

            // Chill: a seated beat = eat first (head-down nibbling loop), then a head-lift
            // beat with the shrinking snack shown.
            bool wantGraze = chill && sitK > 0.6f && act == 0;
            // Grazing runs a 6 s loop: 3 s head down nibbling, then 3 s head up while the snack
            // prop shrinks. At cyc 4.5 its scale is 0.65.
            grazeK = Mathf.MoveTowards(grazeK, wantGraze ? 1f : 0f, dt * 1.5f);
            graze = wantGraze ? graze + dt : 0f;
            float cyc = Mathf.Repeat(graze, 6f);
            bool nibbling = wantGraze && cyc < 3f;
            bool petting = wantGraze && cyc >= 3f;
            headDownK = Mathf.MoveTowards(headDownK, nibbling ? 1f : 0f, dt * 2.2f);
            if (rig.prop != null)
            {
                // The snack shows only once the head has mostly lifted.
                bool show = petting && headDownK < 0.4f;
                if (rig.prop.gameObject.activeSelf != show) rig.prop.gameObject.SetActive(show);
                if (show) rig.prop.localScale = Vector3.one * Mathf.Lerp(1f, 0.3f, (cyc - 3f) / 3f);
            }
            if (rig.prop2 != null) { bool show = grazeK > 0.3f; if (rig.prop2.gameObject.activeSelf != show) rig.prop2.gameObject.SetActive(show); }

            // run reaches 1 at 2.5 units/s and scales leg swing, bob and head nod.
            float run = Mathf.Clamp01(speed / 2.5f);
            float stride = Mathf.Max(0.38f, rig.legLen * 3.2f);
            // Gait cycles per second are speed over stride, capped at 3.4: speed 2 with legLen 0.2
            // gives stride 0.64 and 3.125 cycles/s.
            float gaitRate = Mathf.Min(speed / stride, 3.4f);
            gait += gaitRate * Mathf.PI * 2f * dt;
            // When stopped, gait eases to the nearest multiple of π, where sin is zero, so the
            // legs settle straight.
            if (speed < 0.05f) gait = Mathf.MoveTowards(gait, Mathf.Round(gait / Mathf.PI) * Mathf.PI, dt * 6f);
            float swing = Mathf.Sin(gait) * 30f * run;

            // Legs 0 and 3 swing opposite legs 1 and 2. Sitting folds legs 2 and 3 by 70°, and
            // cats also tuck 0 and 1.
            float[] legs = { swing, -swing, -swing, swing };
            float tuck = cat ? 30f : chill ? 12f : 18f;
            legs[2] -= 70f * sitK; legs[3] -= 70f * sitK;
            if (cat) { legs[0] += tuck * sitK; legs[1] += tuck * sitK; }
            legs[0] -= 75f * lieK; legs[1] -= 75f * lieK;
            legs[2] += 75f * lieK; legs[3] += 75f * lieK;

            float bodyPitch = -sitK * tuck, bodyRoll = 0f;
            float headPitch = sitK * (cat ? 24f : 14f), headYaw = 0f, headRoll = 0f;
            float idleTail = 0f;

            switch (act)
            {
                case 1: // paw raise
                    legs[1] = Mathf.Lerp(legs[1], -110f, ak);
                    headYaw = 25f * ak;
                    headPitch += 26f * ak + Mathf.Sin(phase * 16f) * 7f * ak;
                    break;
                case 2: // play-bow
                    legs[3] = Mathf.Lerp(legs[3], -45f + Mathf.Sin(phase * 42f) * 22f, ak);
                    headRoll = 24f * ak;
                    bodyRoll = -8f * ak;
                    break;
                case 3: // tail-poof
                    bodyPitch += 16f * ak;
                    legs[0] -= 60f * ak; legs[1] -= 60f * ak;
                    headPitch -= 14f * ak;
                    idleTail = -35f * ak;
                    break;
                case 4: spin = (actT / actDur) * 360f; break;
                case 5: headPitch -= 24f * ak; break;
            }

            // Only the first four legs are posed, and only if the rig has at least four.
            if (rig.legs.Count >= 4)
                for (int i = 0; i < 4; i++) rig.legs[i].localRotation = Quaternion.Euler(legs[i], 0f, 0f);

            rig.root.localRotation = Quaternion.Euler(0f, act == 4 ? spin : 0f, 0f);

            if (rig.body != null)
            {
                float gaitBob = Mathf.Abs(Mathf.Sin(gait)) * 0.025f * run;
                float breath = Mathf.Sin(phase * 2.2f) * 0.006f * (1f - run);
                // Sitting lowers the body by 0.45 leg lengths (0.6 for capybaras), and lying
                // lowers it by 0.85.
                rig.body.localPosition = new Vector3(0f,
                    rig.bodyY + gaitBob + breath - sitK * rig.legLen * (chill ? 0.6f : 0.45f) - lieK * rig.legLen * 0.85f, 0f);
                rig.body.localRotation = Quaternion.Euler(bodyPitch, 0f, bodyRoll);
            }

            if (rig.tail != null)
            {
                // Dogs wag at 14 rad/s when playing, idle or in preview and at 6 otherwise; other
                // kinds sway slowly at 2.2.
                float tailRate = dog ? (playT > 0 || idle > 0.5f || preview ? 14f : 6f) : 2.2f;
                float baseTail = cat ? 10f + sitK * 45f : 0f;
                rig.tail.localRotation = Quaternion.Euler(baseTail + idleTail,
                    Mathf.Sin(phase * tailRate) * (dog ? 30f : 16f), 0f);
            }

            if (rig.head != null)
            {
                headPitch += headDownK * 50f + (petting ? Mathf.Sin(phase * 14f) * 4f : 0f);
                headPitch += Mathf.Sin(gait * 2f) * 2.5f * run; // head nods with big strides
                // A slow head sway appears only after 2 s idle, with no act and no grazing.
                if (act == 0 && grazeK < 0.1f && idle > 2f) headRoll += Mathf.Sin(phase * 0.9f) * 12f;
                rig.head.localRotation = Quaternion.Euler(headPitch, headYaw, headRoll);
            }

            if (rig.tongue != null)
            {
                // Pants while resting, above 3 units/s or during act 5, by stretching the tongue
                // along Z and tipping it down.
                float pant = (resting || speed > 3f || act == 5) ? 1f : 0f;
                float ext = 1f + pant * (0.7f + Mathf.Sin(phase * 12f) * 0.25f)
                              + (act == 5 ? ak * 0.6f : 0f);
                rig.tongue.localScale = new Vector3(1f, 1f, ext);
                rig.tongue.localRotation = Quaternion.Euler(pant * 25f, 0f, 0f);
            }

            TickEars(dt, Mathf.Sin(gait * 2f) * 6f * run);
        }

        void UpdateBird(float dt, Vector3 op, Vector3 face, Vector3 right, float ownerSpeed)
        {
            Vector3 pos = transform.position;
            // Perch on the owner's torso while fully idle, otherwise orbit overhead.
            bool wantPerch = owner != null && idle > 3f && owner.model != null && owner.model.torso != null && !owner.Busy;
            perchK = Mathf.MoveTowards(perchK, wantPerch ? 1f : 0f, dt * 1.5f);
            Vector3 target;
            if (perchK > 0.5f && owner != null && owner.model.torso != null)
                // perch point on the owner's back
                target = owner.model.torso.TransformPoint(new Vector3(0.30f, 0.66f, -0.02f));
            else
            {
                // Orbits slower and tighter while the owner moves faster than 1 unit/s.
                orbit += dt * (ownerSpeed > 1f ? 0.6f : 1.1f);
                float r = ownerSpeed > 1f ? 1.2f : 1.8f; // tucks in closer in a sprint
                // The ellipse sits 2.3 units up with a ±0.3 bob: r wide across and 0.6r fore-aft,
                // pulled back 0.4 in a sprint.
                target = op + Vector3.up * (2.3f + Mathf.Sin(phase * 1.7f) * 0.3f)
                       + right * Mathf.Cos(orbit) * r
                       + face * (Mathf.Sin(orbit) * r * 0.6f - (ownerSpeed > 1f ? 0.4f : 0f));
            }
            Vector3 d = target - pos;
            if (d.magnitude > 25f) { pos = target; vel = Vector3.zero; }
            float spd = Mathf.Max(5f, ownerSpeed + 4f);
            // A higher approach gain while perching lets the bird settle onto the moving torso.
            Vector3 desired = d.magnitude > 0.05f ? d.normalized * Mathf.Min(spd, d.magnitude * (perchK > .5f ? 8f : 3.2f)) : Vector3.zero;
            vel = Vector3.MoveTowards(vel, desired, dt * 26f);
            pos += vel * dt;
            // Near a full perch the bird is locked to the torso point so it rides the owner
            // exactly.
            if (perchK > 0.95f) pos = target;
            transform.position = pos;

            Vector3 hv = vel; hv.y = 0f;
            Vector3 look = perchK > 0.5f ? face : (hv.sqrMagnitude > 0.05f ? hv : face);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look), 1f - Mathf.Exp(-dt * 8f));
            // Flying is treated as perchK below 0.6; the bird pose uses it to choose wings, tilt
            // and acts.
            PoseBird(dt, perchK < .6f, vel);
        }

        void PoseBird(float dt, bool flying, Vector3 v)
        {
            // Acts run only while perched or standing; resting is always true, which matters only
            // for dog choices.
            TickAct(dt, !flying, true, flying);
            float ak = act != 0 ? Ease(actT / actDur) : 0f;
            float roll = 0f, wingL = 75f, wingR = 75f;
            if (flying)
            {
                // fast level flight: flap-flap-glide
                bool glide = (v.y < 0.2f && new Vector2(v.x, v.z).magnitude > 3f)
                    ? (Mathf.Repeat(phase, 2.2f) > 1.4f) : false;
                float amp = v.y > 0.3f ? 26f : 16f;
                // Flapping rolls the whole wing pair ±55°, faster when climbing.
                roll = glide ? 8f + Mathf.Sin(phase * 3f) * 4f : Mathf.Sin(phase * amp) * 55f;
                // Wings rest folded at 75° and open to 0° in flight; roll is mirrored between
                // sides.
                wingL = wingR = 0f;
            }
            else
            {
                if (act == 6) wingR = Mathf.Lerp(75f, -15f, ak);   // preen
                if (act == 1) wingR = Mathf.Lerp(75f, 50f, ak);    // tap-dance wing cock
            }
            if (rig.wingL != null) rig.wingL.localRotation = Quaternion.Euler(0f, -wingL * 0.3f, roll + wingL);
            if (rig.wingR != null) rig.wingR.localRotation = Quaternion.Euler(0f, wingR * 0.3f, -roll - wingR);

            float hop = act == 7 ? Mathf.Abs(Mathf.Sin(actT / actDur * Mathf.PI)) * 0.1f : 0f;
            float sway = act == 8 ? Mathf.Sin(phase * 6f) * 12f : 0f;
            if (rig.body != null)
            {
                rig.body.localPosition = new Vector3(0f, ((preview && flying) ? Mathf.Sin(phase * 2.2f) * 0.05f : 0f) + hop + (flying ? 0 : Mathf.Sin(phase*2.6f)*0.004f), 0f);
                // Pitch follows vertical speed, clamped to ±25 and offset 8°: descending at 2
                // units/s gives 20°.
                rig.body.localRotation = Quaternion.Euler(flying ? Mathf.Clamp(-v.y * 6f, -25f, 25f) + 8f : 0f, 0f, sway);
            }
            if (rig.head != null)
            {
                float hp = 0f, hy = 0f, hz = 0f;
                if (!flying)
                {
                    // A 25° side-eye tilt fills 0.6 s of every 4 s.
                    if (act == 0) hz = Mathf.Repeat(phase, 4f) < 0.6f ? 25f : 0f; // side-eye look
                    if (act == 1) { hy = 110f * ak; hp = 25f * ak + Mathf.Sin(phase * 18f) * 6f * ak; } // tap-dance
                    if (act == 5) hp = -18f * ak;
                    if (act == 8) hp = Mathf.Sin(phase * 10f) * 18f; // honk-stretch bob
                }
                rig.head.localRotation = Quaternion.Slerp(rig.head.localRotation,
                    Quaternion.Euler(hp, hy, hz), 1f - Mathf.Exp(-dt * 12f));
            }
            if (rig.jaw != null)
            {
                // beak chatters during the head dip; variant 2 opens slower and wider
                float open = act == 5 ? Mathf.Abs(Mathf.Sin(actT * (def.variant == 2 ? 7f : 14f))) * (def.variant == 2 ? 32f : 22f) * Mathf.Min(1f, ak * 3f) : 0f;
                rig.jaw.localRotation = Quaternion.Euler(open, 0f, 0f);
            }
            if (rig.tail != null)
            {
                float baseP = flying ? -10f : 18f + (act == 1 ? Mathf.Sin(phase * 20f) * 8f * ak : 0f);
                rig.tail.localRotation = Quaternion.Euler(baseP, act == 8 ? Mathf.Sin(phase * 6f) * 20f : 0f, 0f);
            }
            foreach (var leg in rig.legs)
                leg.localRotation = Quaternion.Euler(flying ? 60f : 0f, 0f, 0f);
        }

        void AnimatePreview(float dt)
        {
            // Preview loops every 14 s, with idle set to the cycle time so idle-driven wagging and
            // head sway follow. Birds fly for the first 4 s then stand; walkers rest after 4 s.
            float cycle = Mathf.Repeat(phase, 14f);
            idle = cycle;
            if (def.kind == PetKind.Bird) PoseBird(dt, cycle < 4f, Vector3.zero);
            else PoseWalker(dt, 0f, cycle > 4f, false);
        }
    }
}
