/*
 * Drives a hopping monster through a crouch, launch, airborne and landing cycle, and animates its
 * body to match. Steer receives each movement command and always zeroes its ground movement. It
 * turns the wanted direction into a crouch, a launch with a precomputed vertical speed and
 * horizontal pull, and a ride along that path until landing, then either chains another hop or
 * waits in Idle. LateUpdate runs every frame on its own: it tracks speed, springs the root scale
 * into squash and stretch, tilts the hips, eases limb rotations toward targets and swells the
 * "Papo" pouch. Both paths share st, stT and crouchDur, and Attach must create the component so
 * Init fills the references first.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>상태기반 호핑 이동. 쭈그림→도약→착지→짧게 대기 순으로 뛴다. 물 개구리만 물로 진입, 수영 중엔 기다림.</summary>
    public class FrogHop : MonoBehaviour
    {
        /// <summary>
        /// Both values feed the trajectory maths in StartCrouch: launch speed comes from Gup, and
        /// airtime is the rise time under Gup plus the fall time under Gdown.
        /// </summary>
        const float Gup = 30f, Gdown = 26f; // 상승/하강 중력 (하강이 빨라 띵 튐 방지)
        /// <summary>
        /// Past this distance from the main camera, LateUpdate stops after updating hSpeed and
        /// skips all pose work.
        /// </summary>
        const float VisDist = 70f;
        static readonly bool CroakSound;

        Fighter f;
        CharacterModel m;
        MonsterDef d;
        Transform papo;
        Vector3 baseScale, papoBase;
        /// <summary>
        /// Clamped to 0.5–3.5 in Init. It scales the flee radius and splash size directly, while
        /// hop height, distance and probe reach use hk.
        /// </summary>
        float k;
        float hk;                       // sqrt(k) — 거리감 스케일
        /// <summary>
        /// Limb rotations carried between frames and slerped toward each frame's target, so poses
        /// ease in instead of snapping.
        /// </summary>
        Quaternion curLegL = Quaternion.identity, curLegR = Quaternion.identity,
            curArmL = Quaternion.identity, curArmR = Quaternion.identity;

        enum St { Idle, Crouch, Air, Land }
        St st = St.Idle;
        /// <summary>
        /// stT is the time spent in the current state; Enter resets it and only Steer advances it.
        /// pause counts down in Idle before the next hop may start.
        /// </summary>
        float stT, crouchDur, landDur, pause, lastSteer;
        /// <summary>
        /// Remaining quick follow-up hops that start straight from Land without passing through
        /// Idle.
        /// </summary>
        int chain;
        /// <summary>
        /// Fixed when an Idle hop starts; it shortens crouch and landing and switches hop distance
        /// to the speed-based formula.
        /// </summary>
        bool urgent;
        Vector3 hopDir, hopVel;
        float vLaunch;

        /// <summary>
        /// sq and sqV are the squash spring's position and velocity; visAir is the time since last
        /// grounded; lastVy holds the previous frame's vertical speed for impact strength.
        /// </summary>
        float sq, sqV, pitch, pitchKick, visAir, lastVy, hSpeed;
        bool wasAir;
        Vector3 lastPos;

        float croakT, croakAt, idleSeed;

        /// <summary>
        /// Only swamp and jungle monsters may land on shallow water; CanLand rejects deep water for
        /// every frog.
        /// </summary>
        bool WaterFrog { get { return d != null && (d.zone == Zone.Swamp || d.zone == Zone.Jungle); } }

        public static FrogHop Attach(Fighter f)
        {
            // Returns null without adding anything when any reference Init dereferences is
            // missing.
            if (f == null || f.model == null || f.model.root == null || f.monsterDef == null) return null;
            var x = f.gameObject.AddComponent<FrogHop>();
            x.Init(f);
            return x;
        }

        void Init(Fighter fighter)
        {
            f = fighter; m = f.model; d = f.monsterDef;
            // Kept so the squash can scale from it and OnDestroy can restore it.
            baseScale = m.root.localScale;
            k = Mathf.Clamp(d.scale, 0.5f, 3.5f);
            hk = Mathf.Sqrt(k);
            papo = m.head != null ? m.head.Find("Papo") : null;
            if (papo != null) papoBase = papo.localScale;
            // Random starting pause, croak delay and idle phase keep frogs spawned together from
            // moving in step.
            pause = Random.Range(0.2f, 1.5f);
            croakAt = Random.Range(3f, 10f);
            idleSeed = Random.value * 10f;
            lastPos = transform.position;
            // Starting from now keeps LateUpdate's 0.3 s no-steer timeout from firing before the
            // first Steer call.
            lastSteer = Time.time;
        }

        void Enter(St s) { st = s; stT = 0f; }

        public void Steer(ref FighterCommand c, float dt, bool canControl)
        {
            if (m == null || f == null) return;
            lastSteer = Time.time;
            stT += dt;
            bool g = f.Grounded;
            // While swimming or diving, the hop state is dropped and the command is returned
            // untouched, so the normal swim movement applies.
            if (f.swimming || f.diving)
            {
                if (st != St.Idle) Enter(St.Idle);
                return;
            }

            // 공중: 출발 시 계산한 궤적을 (AI·조종 방식과 무관하게) 그대로 탄다
            if (st == St.Air)
            {
                // Evaluated as (a && b && c) || d. A landing needs 0.08 s of flight, so the
                // still-grounded launch frame doesn't count, plus ground contact and vy at most
                // 0.5; after 2 s a landing is forced regardless.
                if (stT > 0.08f && g && f.vy <= 0.5f || stT > 2f)
                {
                    Enter(St.Land);
                    landDur = urgent ? Random.Range(0.06f, 0.1f) : Random.Range(0.12f, 0.2f);
                }
                else
                {
                    // The pull is reapplied every flight frame while not Busy to hold the launch's
                    // horizontal velocity, and the command's own move is cleared so it can't steer
                    // mid-air.
                    if (!f.Busy) f.AddPull(hopVel);
                    c.move = Vector3.zero;
                    if (!f.Busy && hopDir.sqrMagnitude > 0.01f) c.aim = hopDir;
                    return;
                }
            }

            bool someMove = f.Busy || f.hasPose;
            bool action = c.basic || c.skill1 || c.skill2 || c.ult || c.dodge;
            // Actions, poses or lost control cancel only a pending crouch; a Land state keeps its
            // timer and resumes later.
            if (someMove || !canControl || action)
            {
                if (st == St.Crouch) Enter(St.Idle);
                c.move = Vector3.zero;
                return;
            }

            Vector3 want = Combat.Flat(c.move);
            float intent = Mathf.Clamp01(want.magnitude);
            var brain = f.brain as MonsterBrain;
            bool engaged = brain != null && (brain.target != null || brain.returning);
            bool threat = false;
            // 교전 중이 아닐 때 가까이 온 적 플레이어를 피해 달아난다
            if (brain != null && !engaged && WorldMode.Active && WorldMode.I.player != null &&
                WorldMode.I.player.IsAlive && WorldMode.I.player != f &&
                WorldMode.I.player.team != f.team)
            {
                Vector3 away = Combat.Flat(transform.position - WorldMode.I.player.transform.position);
                // Flee radius grows with size: for k = 1, a hostile player within 3.6 units
                // triggers flight. A player exactly on top makes the frog flee opposite its
                // facing.
                float sd = 2.6f + k;
                if (away.sqrMagnitude < sd * sd)
                {
                    want = away.sqrMagnitude > 0.01f ? away.normalized : -f.facing;
                    intent = 1f;
                    threat = true;
                }
            }

            if (st == St.Land)
            {
                c.move = Vector3.zero;
                if (stT < landDur) return;
                Vector3 d2;
                // A chained hop needs chain left, ground contact, some intent and a landable
                // direction. The direction is jittered ±18° for a zig-zag, and the crouch is
                // shortened.
                if (chain > 0 && g && intent > 0.05f && PickDir(want.normalized, !engaged, out d2))
                {
                    chain--;
                    StartCrouch(Quaternion.Euler(0f, Random.Range(-18f, 18f), 0f) * d2, intent, true);
                    return;
                }
                chain = 0;
                // After a chain ends, an urgent hop that is engaged with little intent waits
                // 0.25–0.8 s, other urgent hops wait 0–0.12 s, and calm hops wait 0.5–2.6 s.
                pause = urgent ? (engaged && intent < 0.5f ? Random.Range(0.25f, 0.8f) : Random.Range(0f, 0.12f))
                               : Random.Range(0.5f, 2.6f);
                Enter(St.Idle);
            }
            if (st == St.Crouch)
            {
                c.move = Vector3.zero;
                c.aim = hopDir;
                if (stT >= crouchDur)
                {
                    // If the crouch ends while not grounded, the hop is abandoned instead of
                    // launching from the air.
                    if (g) Launch(); else Enter(St.Idle);
                }
                return;
            }

            c.move = Vector3.zero;
            pause -= dt;
            // Under threat the wait is cut to at most 0.15 s, so the frog flees almost at once.
            if (threat && pause > 0.15f) pause = 0.15f;
            if (intent < 0.05f || pause > 0f || !g) return;

            urgent = threat || engaged || intent > 0.7f;
            Vector3 dir;
            // Direction probing only happens when not engaged. If no probe is landable, the frog
            // waits 0.6–1.4 s before trying again.
            if (!PickDir(want.normalized, !engaged, out dir))
            {
                pause = Random.Range(0.6f, 1.4f);
                return;
            }
            // The integer Random.Range excludes its maximum, so this gives one or two follow-up
            // hops. It is always set under threat, set with a 30% chance when calm, and never for
            // urgent non-threat hops.
            chain = threat ? Random.Range(1, 3)
                : (!urgent && Random.value < 0.3f ? Random.Range(1, 3) : 0);
            StartCrouch(dir, intent, false);
        }

        void StartCrouch(Vector3 dir, float intent, bool quick)
        {
            hopDir = Combat.Flat(dir).normalized;
            // Falls back to the flattened facing when the requested direction has no horizontal
            // part.
            if (hopDir.sqrMagnitude < 0.01f) hopDir = Combat.Flat(f.facing).normalized;
            float turn = Vector3.Angle(Combat.Flat(f.facing), hopDir);
            // A turn of more than 60° adds 0.08 s so the frog visibly winds up before changing
            // direction.
            crouchDur = (urgent ? Random.Range(0.07f, 0.11f) : Random.Range(0.13f, 0.22f))
                        + (turn > 60f ? 0.08f : 0f);
            if (quick) crouchDur *= 0.6f;
            // 몸집이 클수록 도약 높이·사거리를 sqrt(k)에 비례시켜 과하게 튀지 않게 한다
            float hMin = 0.7f, hMax = 4.5f;
            float hop = (urgent ? Random.Range(0.45f, 0.75f) : Random.Range(0.3f, 0.55f)) * hk;
            // 언덕 위로 뛸 땐 지면이 발보다 높으니 목표 위치 지면만큼 도약을 키운다(경사에서 멀리 못 뛰던 문제)
            float rise = GroundRise(transform.position + hopDir * (1.2f * hk));
            // Ground height is sampled 1.2·hk ahead; an uphill target raises the hop to at least
            // the rise plus 0.35.
            if (rise > 0.05f) hop = Mathf.Max(hop, rise + 0.35f);
            vLaunch = Mathf.Sqrt(2f * Gup * hop);
            // Example: hop = 0.5 gives vLaunch = √30 ≈ 5.48, rise time ≈ 0.183 s and fall time
            // √(1/26) ≈ 0.196 s, so T ≈ 0.38 s.
            float T = vLaunch / Gup + Mathf.Sqrt(2f * hop / Gdown);
            // Urgent distance is speed × intent (at least 0.35) × the whole hop cycle time,
            // clamped to 0.7·hk–4.5·hk. Calm hops pick 0.8–1.6·hk at random.
            float dist = urgent
                ? Mathf.Clamp(d.speed * Mathf.Max(0.35f, intent) * (crouchDur + T + 0.1f), hMin * hk, hMax * hk)
                : Random.Range(0.8f, 1.6f) * hk;
            // Horizontal speed is chosen to cover dist in the computed airtime; T has a floor of
            // 0.1 so the division stays bounded.
            hopVel = hopDir * (dist / Mathf.Max(0.1f, T));
            Enter(St.Crouch);
        }

        void Launch()
        {
            f.vy = vLaunch;
            f.AddPull(hopVel);
            Enter(St.Air);
        }

        /// <summary>
        /// When careless, or when there is no generated terrain to test, the direction is accepted
        /// as is. Otherwise six angles are probed at 1.7·hk: 0, +55, −55, +110, −110 and +165°. The
        /// first landable one wins.
        /// </summary>
        bool PickDir(Vector3 dir, bool careful, out Vector3 res)
        {
            res = dir;
            if (!careful) return true;
            WorldMode wm = WorldMode.Active ? WorldMode.I : null;
            if (wm == null || wm.gen == null || wm.inSky || wm.inDungeon) return true;
            Vector3 p = transform.position;
            if (WorldGen.InOpenArea(p.x)) return true;
            float reach = 1.7f * hk;
            for (int i = 0; i < 6; i++)
            {
                float ang = i == 0 ? 0f : (i % 2 == 1 ? 1f : -1f) * ((i + 1) / 2) * 55f;
                Vector3 dv = Quaternion.Euler(0f, ang, 0f) * dir;
                if (CanLand(wm.gen, p, p + dv * reach)) { res = dv; return true; }
            }
            return false;
        }

        // 목표 위치 지면이 내 발보다 얼마나 더 높은지(언덕 오르막 도약 보정)
        float GroundRise(Vector3 to)
        {
            WorldMode wm = WorldMode.Active ? WorldMode.I : null;
            if (wm == null || wm.gen == null || wm.inSky || wm.inDungeon || WorldGen.InOpenArea(to.x)) return 0f;
            // Returns how far the target ground sits above the feet, clamped to 0–2.5; downhill
            // gives 0.
            return Mathf.Clamp(wm.gen.Ground(to.x, to.z) - transform.position.y, 0f, 2.5f);
        }

        bool CanLand(WorldGen gen, Vector3 from, Vector3 to)
        {
            // The local hk holds the ground height and shadows the field, so this.hk is the size
            // root. For k = 1, a step up of more than 1.5 or a drop of more than 3 is rejected.
            if (gen.IsDeep(to.x, to.z)) return false;
            if (!WaterFrog && gen.IsWater(to.x, to.z)) return false;
            float hk = gen.Ground(to.x, to.z);
            if (hk - from.y > 1.2f * this.hk + 0.3f) return false;
            if (from.y - hk > 3f) return false;
            return true;
        }

        void LateUpdate()
        {
            if (f == null || m == null || m.root == null || !f.IsAlive) return;
            // Capping dt keeps the squash spring and smoothing steady after a long frame.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            if (dt <= 0f) return;

            // 조종이 끊기면 쭈그림 상태가 남지 않게 idle로
            if (!f.puppet && st != St.Idle && Time.time - lastSteer > 0.3f) Enter(St.Idle);

            Vector3 pos = transform.position;
            Vector3 v = Combat.Flat(pos - lastPos);
            lastPos = pos;
            // Exponential smoothing with a cap of 20 units/s; it runs before the distance check so
            // lastPos stays current even when far away.
            hSpeed = Mathf.Lerp(hSpeed, Mathf.Min(v.magnitude / dt, 20f), 1f - Mathf.Exp(-dt * 12f));

            var cam = Camera.main;
            if (cam != null && (cam.transform.position - pos).sqrMagnitude > VisDist * VisDist) return;

            bool g = f.puppet ? f.netGrounded : f.Grounded;
            float vy = f.puppet ? f.netVy : f.vy;
            bool submerged = f.swimming || f.diving;
            // The frog counts as airborne only after 0.04 s off the ground, so brief contact
            // losses don't flip the pose.
            visAir = (g || submerged) ? 0f : visAir + dt;
            bool air = visAir > 0.04f;

            // ── 스쿼시(꺾임 방지로 몸체 스케일만) ──
            if (!wasAir && air && vy > 1f) sqV += 3f;
            if (wasAir && !air)
            {
                // Uses the lower of this frame's and last frame's vy, so whichever saw the faster
                // fall counts. A fall of 9 or faster gives imp = 1, and sqV drops by 6.7.
                float imp = Mathf.Clamp01(-Mathf.Min(vy, lastVy) / 9f);
                sqV -= 2.2f + 4.5f * imp;     // 뒤로 확 눌림 → 퉁
                pitch = Mathf.Min(pitch, 6f); // 넘어가던 몸 세우기
                pitchKick = 5f + 4f * imp;
                LandFx(pos, imp, cam);
            }
            wasAir = air;
            lastVy = vy;

            // Crouch depth runs 0 to 1, smoothstepped over crouchDur from the timer Steer
            // advances; it is always 0 for puppets.
            float crouch = (!f.puppet && st == St.Crouch)
                ? Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(stT / Mathf.Max(0.01f, crouchDur))) : 0f;
            float time = Time.time;
            float croak = 0f;

            // 울음주머니 — 가끔, 지상에서만
            if (papo != null)
            {
                croakAt -= dt;
                // A croak starts only when the countdown has expired, no croak is running and the
                // frog is grounded, above water, not crouching and not Busy.
                if (croakT <= 0f && croakAt <= 0f && !air && !submerged && crouch <= 0f && !f.Busy)
                {
                    croakT = 1.1f;
                    croakAt = Random.Range(5f, 14f);
                    if (CroakSound && cam != null && (cam.transform.position - pos).sqrMagnitude < 14f * 14f)
                        using (NetSync.Scope ns = NetSync.Local()) Sfx.Play(Snd.Glug, 0.18f, Random.Range(0.45f, 0.6f), 0.05f);
                }
                if (croakT > 0f)
                {
                    croakT -= dt;
                    // Over 1.1 s, |sin(2π·progress)| swells twice. Jumping or crouching ends the
                    // croak at once.
                    croak = Mathf.Abs(Mathf.Sin(Mathf.Clamp01(1f - croakT / 1.1f) * Mathf.PI * 2f));
                    if (air || crouch > 0f) croakT = 0f;
                }
                // At croak = 1 the pouch reaches 2.9 times its base scale.
                papo.localScale = papoBase * (1f + croak * 1.9f);
            }

            float sqT;
            if (air)
            {
                // In the air the target stretches more at higher speed, up to 0.2 when rising fast
                // and 0.12 when falling fast.
                sqT = vy > 0f ? Mathf.Lerp(0.05f, 0.2f, Mathf.Clamp01(vy / 7f))
                              : Mathf.Lerp(0.04f, 0.12f, Mathf.Clamp01(-vy / 9f));
            }
            else
            {
                // On the ground the target squashes by up to 0.24 when fully crouched, plus a
                // small seeded breathing wave and croak swell.
                sqT = -0.24f * crouch
                    + Mathf.Sin(time * 2.4f + idleSeed) * 0.012f + croak * 0.025f;
            }
            // A damped spring with stiffness 240 and damping 13 pulls sq toward sqT, so landing
            // kicks overshoot and settle.
            sqV += ((sqT - sq) * 240f - sqV * 13f) * dt;
            sq = Mathf.Clamp(sq + sqV * dt, -0.32f, 0.3f);
            // The spring output is clamped to −0.32 to 0.3. Height scales by 1+sq and width and
            // depth by 1/√(1+sq), which keeps volume constant: sq = −0.24 gives y 0.76 and x, z ≈
            // 1.147.
            float sx = 1f + sq, yS = 1f / Mathf.Sqrt(sx);
            m.root.localScale = new Vector3(baseScale.x * yS, baseScale.y * sx, baseScale.z * yS);

            // ── 몸통 앞기울기(골반 회전만, 스쿼시는 스케일을 쓴다) ──
            float targetPitch = air
                ? Mathf.Clamp(-Mathf.Atan2(vy, Mathf.Max(hSpeed, 1.2f)) * Mathf.Rad2Deg * 0.6f, -30f, 26f)
                : -7f * crouch;
            pitch = Mathf.Lerp(pitch, targetPitch, 1f - Mathf.Exp(-dt * 14f));
            pitchKick = Mathf.MoveTowards(pitchKick, 0f, dt * 45f);
            if (m.hips != null) m.hips.localRotation = Quaternion.Euler(pitch + pitchKick, 0f, 0f);

            // ── 팔·다리 포즈(위상 목표 → 관절 정렬 속도로 따라가기) ──
            Quaternion tgLegL, tgLegR, tgArmL, tgArmR;
            if (air)
            {
                // t = 0.2·vy + 0.3, clamped, so t is 1 at vy ≥ 3.5 and 0 at vy ≤ −1.5.
                float t = Mathf.Clamp01(vy / 7f * 1.4f + 0.3f);     // 0=내림 정점,1=오름 정점
                float gx = Mathf.Lerp(6f, 72f, t), ax = Mathf.Lerp(-38f, 42f, t);
                float sp = 4f + t * 8f;
                tgLegL = Quaternion.Euler(gx, 0f, -sp);
                tgLegR = Quaternion.Euler(gx, 0f, sp);
                tgArmL = Quaternion.Euler(ax, 0f, -4f);
                tgArmR = Quaternion.Euler(ax, 0f, 4f);
            }
            else
            {
                // On the ground the limbs bend with the squash, reaching full bend at sq = −0.25.
                float w = Mathf.Clamp01(-sq / 0.25f);
                float hx = -14f * w, ax = 12f * w;
                tgLegL = Quaternion.Euler(hx, 0f, -3f * w);
                tgLegR = Quaternion.Euler(hx, 0f, 3f * w);
                tgArmL = Quaternion.Euler(ax, 0f, -2f);
                tgArmR = Quaternion.Euler(ax, 0f, 2f);
            }
            float rate = 1f - Mathf.Exp(-dt * 26f);
            curLegL = Quaternion.Slerp(curLegL, tgLegL, rate);
            curLegR = Quaternion.Slerp(curLegR, tgLegR, rate);
            m.legL.localRotation = curLegL;
            m.legR.localRotation = curLegR;
            // Arms follow the hop pose only without an active pose. Otherwise the current values
            // are copied from the pose, so blending resumes from there without a jump.
            if (!f.hasPose)
            {
                curArmL = Quaternion.Slerp(curArmL, tgArmL, rate);
                curArmR = Quaternion.Slerp(curArmR, tgArmR, rate);
                m.armL.localRotation = curArmL;
                m.armR.localRotation = curArmR;
            }
            else
            {
                curArmL = m.armL.localRotation;   // 연기·기본공격 포즈 존중
                curArmR = m.armR.localRotation;
            }
        }

        /// <summary>
        /// Does nothing beyond 28 units from the camera. On shallow water below height 1.4 it makes
        /// a splash sized by impact and k; otherwise it bursts 2–5 dust particles sized by hk.
        /// </summary>
        void LandFx(Vector3 p, float imp, Camera cam)
        {
            if (cam == null || (cam.transform.position - p).sqrMagnitude > 28f * 28f) return;
            using (NetSync.Scope ns = NetSync.Local())
            {
                WorldMode wm = WorldMode.Active ? WorldMode.I : null;
                if (wm != null && wm.gen != null && !wm.inSky && !wm.inDungeon && !WorldGen.InOpenArea(p.x) &&
                    wm.gen.IsWater(p.x, p.z) && p.y < 1.4f)
                    wm.WaterSplash(p, 0.08f + 0.1f * imp * k, false);
                else
                    Fx.Burst(p + Vector3.up * 0.05f, VoxelFactory.Hex("c9bfa8"), 2 + Mathf.RoundToInt(imp * 3f),
                        1.6f * hk, 0.07f * hk, 0.3f, 4f, 0.3f);
            }
        }

        /// <summary>
        /// Restores the root scale and hip rotation that LateUpdate overwrites every frame.
        /// </summary>
        void OnDestroy()
        {
            // 스쿼시로 늘린 루트 스케일·골반 회전 복원
            if (m != null && m.root != null) m.root.localScale = baseScale;
            if (m != null && m.hips != null) m.hips.localRotation = Quaternion.identity;
        }
    }
}
