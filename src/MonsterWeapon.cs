/*
 * Builds the attack coroutines for the colossus bosses. ColBasic, ColSkill and ColUlt each pick
 * one routine from the boss definition's colossus index and return it. Most routines follow the
 * same order: stop movement, strike a pose, draw a telegraph, yield a wind-up scaled by RK, then
 * apply damage and effects. They share helpers for target points (ColPoints), heavy landings
 * (ColImpact), expanding rings (ColWave) and strikes from above (ColRain). The rage flag and the
 * phase behind RK change counts, wind-ups and follow-up waves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Ataques dos COLOSSOS (chefões): golpes básicos, duas habilidades e um
    /// supremo por colosso. As habilidades abrangem grandes áreas, sempre com
    /// TELEGRAFO para dar tempo de reagir; em fúria o colosso fica mais agressivo.
    /// </summary>
    public partial class MonsterWeapon : Weapon
    {
        /// <summary>
        /// When set, skills add extras: a second wave, more rain points, more charges, feathers or
        /// tornados, and a shorter stun.
        /// </summary>
        bool colRage;
        float sigReadyAt;
        /// <summary>
        /// Boss definition read throughout: colossus index, base damage, colours, effect colour and
        /// projectile speed.
        /// </summary>
        readonly MonsterDef d;

        /// <summary>
        /// Wind-up multiplier by phase: phase 1 keeps full telegraph time, phase 2 cuts it to 85%,
        /// any other phase to 74%. A 1 s wind-up becomes 0.74 s in the last phase.
        /// </summary>
        float RK => ColPhase switch { 1 => 1f, 2 => 0.85f, _ => 0.74f };
        /// <summary>
        /// Area scale with a floor of 1, so small bosses never shrink skill areas: S = 14 gives Z =
        /// 2, and a 42 * Z tsunami reaches 84; any S up to 7 gives 1.
        /// </summary>
        float Z => Mathf.Max(1f, S / 7f);

        void ColCheckRage() => ColPhaseCheck();

        /// <summary>
        /// Falls back to the point's own height when no ground sampler is registered.
        /// </summary>
        float GroundY(Vector3 p) => GameBounds.GroundAt != null
            ? GameBounds.GroundAt(p.x, p.z) : p.y;

        /// <summary>
        /// Returns aim points for area attacks: every enemy within the flat reach first, then
        /// random ground points inside the area radius around the boss until the list holds the
        /// count. If more enemies are in reach than the count, all of them are kept and the list is
        /// longer. Example: count 6 with 2 enemies in reach adds 4 random points.
        /// </summary>
        List<Vector3> ColPoints(int count, float area, float reach = 60f)
        {
            var points = new List<Vector3>();
            foreach (var f in Combat.Enemies(owner))
                if (Combat.Flat(f.transform.position - Pos).magnitude < reach)
                    points.Add(f.transform.position);
            // Each pass adds one point, so the guard caps random filling at 60 points.
            int guard = 0;
            while (points.Count < count && guard++ < 60)
            {
                Vector2 ring = Random.insideUnitCircle * area;
                Vector3 p = Pos + new Vector3(ring.x, 0f, ring.y);
                p.y = GroundY(p);
                points.Add(p);
            }
            return points;
        }

        // ------------------------------------------------------------ basic

        protected IEnumerator ColBasic(int step)
        {
            ColCheckRage();
            // A ready mechanic takes the place of the basic attack for this step.
            if (ColMechReady()) return ColMechanic();
            switch (d.colossus)
            {
                case 0: // Hidra
                    // Step 2 is the heavy variant for every colossus; other steps use the lighter
                    // attack.
                    if (step == 2) return ColSpin(13f * Z, 1.2f, Wind(0.9f));
                    // The range works out to 1.92 * S, so it scales with S and not with Z.
                    return ColSwipe(3.2f * S * 0.6f, 95f, 1f, Wind(0.6f), Snd.Slash);
                case 1: // Titã
                    if (step == 2) return ColStompAt(Pos + owner.facing * (S * 1.4f), 7.5f * Z, 1.5f, Wind(0.75f));
                    return ColSwipe(S * 2.1f, 75f, 1.1f, Wind(0.55f), Snd.HeavySwing);
                case 2: // Quimera
                    if (step == 2) return ColFeathers(9, 28f, 0.7f);
                    return ColGust();
                case 3: // Behemoth
                    if (step == 2) return ColStompAt(Pos + owner.facing * (S * 1.1f), 9f * Z, 1.7f, Wind(0.85f));
                    return ColSwipe(S * 1.8f, 85f, 1.25f, Wind(0.55f), Snd.HeavySwing);
                default: // Ciclope
                    if (step == 2) return ColSpin(15f * Z, 1.2f, Wind(0.6f));
                    return ColDoubleClaw();
            }
        }

        protected IEnumerator ColSkill(int k)
        {
            ColCheckRage();
            // Two skills per colossus, indexed colossus * 2 + k. Example: colossus 2 with k = 1
            // gives 5, the cyclones. Colossus 4 gives 8 or 9, and 9 or any out-of-range index
            // falls to the roar.
            switch (d.colossus * 2 + k)
            {
                case 0: return ColTsunami();
                case 1: return ColAbyssDive();
                case 2: return ColCharges();
                case 3: return ColQuake();
                case 4: return ColSkyDive();
                case 5: return ColCyclones();
                case 6: return ColSeismicFist();
                case 7: return ColChains();
                case 8: return ColPounces();
                default: return ColRoar();
            }
        }

        protected IEnumerator ColUlt()
        {
            ColCheckRage();
            // Colossus 0 to 3 each get their own supreme; every other index uses the cataclysm.
            switch (d.colossus)
            {
                case 0: return ColDeluge();
                case 1: return ColAvalanche();
                case 2: return ColFeatherStorm();
                case 3: return ColFury();
                default: return ColCataclysm();
            }
        }

        // --------------------------------------------------------- basics

        IEnumerator ColSwipe(float range, float arc, float mult, float wind, Snd snd)
        {
            // Direction is fixed before the wind-up, so the swing lands where the cone was drawn
            // even if the target moves.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-120f, 25f, 0f), new Vector3(-120f, -25f, 0f), new Vector3(-20f, 0f, 0f), 14f);
            // The telegraph shows the full arc width while the hit call below gets half of it, a
            // pattern ColGust repeats (80 drawn, 40 passed).
            Telegraph.Cone(Pos, dir, range, arc, wind * RK, TC(true), owner);
            WarnUp(wind * RK);
            yield return W(wind * RK);
            owner.Pose(new Vector3(40f, 0f, 0f), new Vector3(40f, 0f, 0f), new Vector3(30f, 0f, 0f), 60f);
            Fx.SlashArc(Pos, dir, range * 0.8f, arc, d.fx, 0.6f * S, false, 0.14f, 0.3f);
            Sfx.Play(snd, 1f * MobVol, 0.6f);
            Combat.Arc(owner, Pos, dir, range, arc * 0.5f, H(d.dmg * mult, 0.4f, 4f), 14f);
            Fx.Shake(0.4f, 0.2f);
            yield return W(0.55f);
        }

        /// <summary>
        /// Super armour covers the wind-up and the hit, then drops before the 0.8 recovery yield.
        /// </summary>
        IEnumerator ColSpin(float radius, float mult, float wind)
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-90f, 60f, 0f), new Vector3(-90f, -60f, 0f), new Vector3(0f, 40f, 0f), 14f);
            Telegraph.Circle(Pos, radius, wind * RK, TC(true), owner);
            WarnUp(wind * RK);
            yield return W(wind * RK);
            owner.Pose(new Vector3(-90f, -60f, 0f), new Vector3(-90f, 60f, 0f), new Vector3(0f, -50f, 0f), 50f);
            Combat.Radial(owner, Pos, radius, H(d.dmg * mult, 0.45f, 5f), 18f);
            Fx.MobRing(Pos, 1f, d.fx, 56, radius * 2.2f, 0.4f, 0.45f, 0.45f);
            Fx.MobBurst(Pos, Color.Lerp(d.color, Color.gray, 0.4f), 24, 10f);
            Sfx.Play(Snd.WallSlam, 1f * MobVol, 0.6f);
            Fx.Shake(0.6f, 0.3f);
            owner.superArmor = false;
            yield return W(0.8f);
        }

        IEnumerator ColStompAt(Vector3 at, float radius, float mult, float wind)
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            // The stomp centre is snapped to ground height so the telegraph and impact sit on
            // terrain.
            at.y = GroundY(at);
            owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-170f, 0f, 0f), new Vector3(-30f, 0f, 0f), 12f);
            Telegraph.Circle(at, radius, wind * RK, TC(true), owner);
            WarnUp(wind * RK);
            yield return W(wind * RK);
            owner.Pose(new Vector3(20f, 0f, 0f), new Vector3(20f, 0f, 0f), new Vector3(40f, 0f, 0f), 70f);
            ColImpact(at, radius, mult);
            owner.superArmor = false;
            yield return W(0.9f);
        }

        // Impacto pesado reutilizado pelo pisão, estrondo e ondas de solo.
        void ColImpact(Vector3 at, float radius, float mult)
        {
            // Heavy hit on everything in the radius, then three rings of growing size and
            // lifetime, the middle one white.
            Combat.Radial(owner, at, radius, H(d.dmg * mult, 0.55f, 6f), 15f);
            for (int i = 0; i < 3; i++)
                Fx.MobRing(at, 0.4f + i * 0.5f, i == 1 ? Color.white : d.fx, 40, radius * 1.4f + i * 3f, 0.2f + i * 0.2f, 0.35f, 0.55f);
            Fx.MobBurst(at, Color.Lerp(d.color, Color.gray, 0.4f), 28, 12f, 0.28f, 1f, 22f, 1.3f);
            Fx.Shake(0.8f, 0.35f);
            Sfx.Play(Snd.HeavyHit, 1f * MobVol, 0.55f);
            Sfx.Play(Snd.Land, 1f * MobVol, 0.7f);
        }

        // Onda de impacto circular que cresce em solo.
        IEnumerator ColWave(Vector3 c, float maxR, float mult, float speed, Color col)
        {
            // Enemies already struck; each is damaged at most once per wave.
            var hit = new HashSet<Fighter>();
            var tmp = new List<Fighter>();
            // The wave starts 3 units out, so the ring never begins at the boss's centre.
            float r = 3f;
            using (Fx.Essential())
            {
                // Ring lifetimes use the same travel time as the damage loop: maxR 42 at speed 30
                // gives (42 - 3) / 30 = 1.3 s.
                Fx.MobRing(c, r, col, 72, speed, 0.35f, 0.6f, (maxR - r) / speed);
                Fx.MobRing(c, r - 1f, Color.white, 48, speed, 0.8f, 0.35f, (maxR - r) / speed);
            }
            // The wave stops early if the owner is destroyed or dies.
            while (r < maxR && owner != null && owner.IsAlive)
            {
                r += speed * Time.deltaTime;
                tmp.Clear();
                // Enemies are copied to a reused list each frame and the copy is walked.
                foreach (var f in Combat.Enemies(owner)) tmp.Add(f);
                foreach (var f in tmp)
                {
                    if (hit.Contains(f)) continue;
                    Vector3 to = Combat.Flat(Combat.HitPoint(f, c) - c);
                    float dist = to.magnitude;
                    // Hits land in a band from 3.2 behind the front to the target's body radius
                    // ahead of it, so targets already inside the circle at the start are not
                    // struck.
                    if (dist >= r - 3.2f && dist <= r + f.bodyRadius)
                    {
                        hit.Add(f);
                        // Knockback points away from the centre; at the exact centre it falls back
                        // to the boss's facing.
                        HitOne(f, H(d.dmg * mult, 0.45f, 6f),
                            (dist > 0.01f ? to / dist : owner.facing) * 15f);
                    }
                }
                yield return 0;
            }
        }

        // Chuva de relâmpagos sobre os alvos próximos (ou pontos aleatórios).
        IEnumerator ColRain(int count, float radius, float mult, float area, float delay, Color col)
        {
            // All points are chosen and telegraphed first; after one shared delay every strike
            // lands in the same frame.
            var pts = ColPoints(count, area);
            foreach (var a in pts) Telegraph.Circle(a, radius, delay * RK, TC(false), owner);
            yield return W(delay * RK);
            foreach (var a in pts)
            {
                Fx.Lightning(a + Vector3.up * 34f, a, col, 0.55f, 6, 0.25f);
                Fx.MobBurst(a, col, 12, 9f, 0.18f, 0.6f, 14f, 1f);
                Fx.MobRing(a, 0.3f, Color.white, 20, radius * 2.2f, 0.2f, 0.25f, 0.35f);
                Combat.Radial(owner, a, radius, H(d.dmg * mult, 0.4f, 4f), 9f);
            }
            Sfx.Play(Snd.Explosion, 0.9f * MobVol, 0.9f);
            Fx.Shake(0.5f, 0.25f);
        }

        // --------------------------------------------------------- skills

        // s0 — TSUNAMI CIRCULAR
        IEnumerator ColTsunami()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-160f, 30f, 0f), new Vector3(-160f, -30f, 0f), new Vector3(-35f, 0f, 0f), 10f);
            Fx.Text("TSUNAMI CIRCULAR", Pos + Vector3.up * (1.8f * S), d.fx, 1.6f, 1.2f);
            // The tsunami telegraph lasts 1.4 s beyond the wind-up, about the 1.3 s the wave needs
            // to reach 42 at speed 30 when Z is 1.
            float tt = Wind(1.1f) * RK;
            Telegraph.Circle(Pos, 42f * Z, tt + 1.4f, TC(false), owner);
            WarnUp(tt);
            Sfx.Play(Snd.Splash, 1f * MobVol, 0.5f);
            yield return W(tt);
            owner.Pose(new Vector3(30f, 0f, 0f), new Vector3(30f, 0f, 0f), new Vector3(35f, 0f, 0f), 60f);
            Fx.Shake(1f, 0.5f);
            Sfx.Play(Snd.Vortex, 1f * MobVol, 0.6f);
            yield return ColWave(Pos, 42f * Z, 1.3f, 30f, d.fx);
            // In rage a second, faster white wave follows at lower damage.
            if (colRage)
            {
                yield return W(0.35f);
                yield return ColWave(Pos, 42f * Z, 1.1f, 36f, Color.white);
            }
            owner.superArmor = false;
            yield return W(0.6f);
        }

        // s1 — MERGULHO ABISSAL: some, persegue subterrâneo e emerge sob o alvo.
        IEnumerator ColAbyssDive()
        {
            Fighter target = Combat.NearestEnemy(owner, 50f);
            // With no enemy within 50 the skill ends after a short pause.
            if (target == null) { yield return W(0.2f); yield break; }
            owner.actionMove = 0f;
            owner.Pose(new Vector3(40f, 0f, 0f), new Vector3(40f, 0f, 0f), new Vector3(60f, 0f, 0f), 14f);
            Fx.Text("MERGULHO ABISSAL", Pos + Vector3.up * (1.8f * S), d.fx, 1.5f, 1.1f);
            Fx.MobBurst(Pos, d.fx, 40, 12f, 0.3f, 1f, 16f, 1.6f, Color.white);
            Sfx.Play(Snd.Splash, 1f * MobVol, 0.45f);
            yield return W(0.4f);
            // Submerso: invisível e intocável enquanto persegue.
            if (owner.model != null) owner.model.root.gameObject.SetActive(false);
            owner.invuln = 4f;
            float t = 0f, fx = 0f;
            // Chases for at most 2 s at 16 units per second on the flat plane, ending early when
            // within 1.5 units or when the target is gone or dead.
            while (t < 2f && target != null && target.IsAlive)
            {
                t += Time.deltaTime; fx -= Time.deltaTime;
                Vector3 to = Combat.Flat(target.transform.position - Pos);
                // Moves by teleport capped at the remaining distance, so the boss never
                // overshoots.
                if (to.magnitude > 1f) owner.Teleport(Pos + to.normalized * Mathf.Min(to.magnitude, 16f * Time.deltaTime));
                if (fx <= 0f)
                {
                    fx = 0.12f;
                    using (Fx.Essential()) Fx.MobBurst(Pos, d.fx, 6, 5f, 0.2f, 0.5f, 10f, 1f, Color.white);
                }
                if (to.magnitude < 1.5f) break;
                yield return 0;
            }
            // The emergence point is wherever the chase stopped, not the target's current spot.
            Vector3 at = Pos;
            Telegraph.Circle(at, 10f * Z, 0.75f * RK, TC(true), owner);
            WarnUp(0.75f * RK);
            yield return W(0.75f * RK);
            if (owner.model != null) owner.model.root.gameObject.SetActive(true);
            owner.invuln = 0f;
            owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-170f, 0f, 0f), new Vector3(-30f, 0f, 0f), 60f);
            Combat.Radial(owner, at, 10f * Z, H(d.dmg * 1.6f, 0.6f, 10f), 10f);
            Fx.Pillar(at, d.fx, 26f, 6f, 0.8f);
            Fx.MobBurst(at, d.fx, 50, 16f, 0.3f, 1.1f, 20f, 2.2f, Color.white);
            Fx.Shake(0.9f, 0.4f);
            Sfx.Play(Snd.Explosion, 1f * MobVol, 0.6f);
            // Follow-up rain around the emergence: 4 points, or 6 in rage.
            yield return ColRain(colRage ? 6 : 4, 4.5f * Z, 0.9f, 22f, 0.8f, d.fx);
            yield return W(0.7f);
        }

        // Supremo (Hidra) — DILÚVIO: cinco chuvas seguidas e uma onda final.
        IEnumerator ColDeluge()
        {
            owner.actionMove = 0f;
            Fx.Text("DILÚVIO", Pos + Vector3.up * (1.8f * S), d.fx, 1.8f, 1.3f);
            Fx.Flash(d.fx, 0.25f);
            // Five rounds of six rain points, each with its own telegraph delay and a 0.2 s gap,
            // then a wave reaching 46 * Z.
            for (int wave = 0; wave < 5; wave++)
            {
                yield return ColRain(6, 4.2f * Z, 0.9f, 36f, 0.85f, d.fx);
                yield return W(0.2f);
            }
            yield return ColWave(Pos, 46f * Z, 1.5f, 32f, d.fx);
            yield return W(0.8f);
        }

        // s2 (Titã) — INVESTIDA COLOSSAL: várias cargas em linha reta.
        IEnumerator ColCharges()
        {
            int n = colRage ? 4 : 3;
            // Stops between charges if the owner dies.
            for (int i = 0; i < n && owner.IsAlive; i++)
            {
                // Each charge re-aims at the nearest enemy within 70; with none it keeps its
                // current facing.
                Fighter t = Combat.NearestEnemy(owner, 70f);
                Vector3 dir = t != null
                    ? Combat.Flat(t.transform.position - Pos).normalized
                    : owner.facing;
                // A target at the same flat position normalises to zero, so the facing is used
                // instead.
                if (dir.sqrMagnitude < 0.01f) dir = owner.facing;
                owner.facing = dir;
                owner.lockFacing = true;
                owner.actionMove = 0f;
                owner.Pose(new Vector3(30f, 0f, 0f), new Vector3(30f, 0f, 0f), new Vector3(25f, 0f, 0f), 18f);
                // Only the first charge has the full wind-up; later charges use a fixed 0.55 s,
                // both scaled by RK.
                float wd = (i == 0 ? Wind(0.9f) : 0.55f) * RK;
                float dist = 42f * Z;
                Telegraph.Line(Pos, dir, dist, 10f * Z, wd, TC(true), owner);
                WarnUp(wd);
                if (i == 0) Fx.Text("INVESTIDA COLOSSAL", Pos + Vector3.up * (1.8f * S), d.fx, 1.5f, 1.1f);
                Sfx.Play(Snd.Wind, 0.8f * MobVol, 0.6f);
                yield return W(wd);
                // Speed is distance / 0.8 over 0.8 s, so each charge covers the telegraphed 42 * Z
                // line.
                owner.Dash(dir * (dist / 0.8f), 0.8f);
                owner.superArmor = true;
                // A new set for each charge, passed to every frame's arc check during that charge.
                var hit = new HashSet<Fighter>();
                float t0 = 0f, ghost = 0f, dust = 0f;
                while (t0 < 0.8f)
                {
                    t0 += Time.deltaTime; ghost -= Time.deltaTime; dust -= Time.deltaTime;
                    if (ghost <= 0f) { ghost = 0.10f; Fx.Afterimage(owner.model, d.fx, 0.25f, 0.8f); }
                    if (dust <= 0f)
                    {
                        dust = 0.12f;
                        Fx.MobBurst(Pos, Color.Lerp(d.color, Color.gray, 0.4f), 6, 6f, 0.25f, 0.6f, 14f, 0.8f);
                    }
                    Combat.Arc(owner, Pos, dir, 5.5f * Z, 100f, H(d.dmg * 1.35f, 0.5f, 5f),
                        20f, hit, 0.85f);
                    yield return 0;
                }
                // The dash is stopped after exactly the loop's 0.8 s, whatever the frame timing.
                owner.StopDash();
                owner.superArmor = false;
                Fx.Shake(0.5f, 0.25f);
                Sfx.Play(Snd.WallSlam, 0.9f * MobVol, 0.7f);
                yield return W(0.45f);
            }
            yield return W(0.6f);
        }

        // s3 (Titã) — PISOTEIO SÍSMICO: pisão circular + onda que cresce.
        IEnumerator ColQuake()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-170f, 0f, 0f), new Vector3(-45f, 0f, 0f), 9f);
            Fx.Text("PISOTEIO SÍSMICO", Pos + Vector3.up * (1.8f * S), d.fx, 1.5f, 1.1f);
            float tt = Wind(1f) * RK;
            Telegraph.Circle(Pos, 14f * Z, tt, TC(true), owner);
            WarnUp(tt);
            yield return W(tt);
            owner.Pose(new Vector3(20f, 0f, 0f), new Vector3(20f, 0f, 0f), new Vector3(45f, 0f, 0f), 70f);
            // Stomp damage at 14 * Z, then a ring running out to 34 * Z, which reaches past the
            // stomp.
            ColImpact(Pos, 14f * Z, 1.5f);
            yield return ColWave(Pos, 34f * Z, 0.9f, 24f, d.fx);
            // In rage a second, smaller stomp and a faster white wave follow the first.
            if (colRage)
            {
                owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-170f, 0f, 0f),
                    new Vector3(-45f, 0f, 0f), 14f);
                yield return W(0.4f);
                owner.Pose(new Vector3(20f, 0f, 0f), new Vector3(20f, 0f, 0f), new Vector3(45f, 0f, 0f), 70f);
                ColImpact(Pos, 12f * Z, 1.2f);
                yield return ColWave(Pos, 34f * Z, 0.8f, 28f, Color.white);
            }
            owner.superArmor = false;
            yield return W(1f);
        }

        // Supremo (Titã) — AVALANCHE: três levas de rochas arremessadas em arco.
        IEnumerator ColAvalanche()
        {
            owner.actionMove = 0f;
            Fx.Text("AVALANCHE", Pos + Vector3.up * (1.8f * S), d.fx, 1.8f, 1.3f);
            // Three volleys, each with 7 points, or 9 in rage, re-chosen so they follow moving
            // enemies.
            for (int volley = 0; volley < 3; volley++)
            {
                owner.Pose(new Vector3(-150f, 20f, 0f), new Vector3(-150f, -20f, 0f), new Vector3(-25f, 0f, 0f), 14f);
                var pts = ColPoints(colRage ? 9 : 7, 32f);
                // The 1.3 s telegraph roughly spans the 0.35 s pose plus the flight below when RK
                // is 1.
                foreach (var p in pts) Telegraph.Circle(p, 5f * Z, 1.3f * RK, TC(true), owner);
                yield return W(0.35f);
                owner.Pose(new Vector3(40f, 0f, 0f), new Vector3(40f, 0f, 0f), new Vector3(30f, 0f, 0f), 60f);
                Vector3 from = Chest;
                // u steps 0, 0.12 … 0.96, nine frames of 0.11 * RK (about 0.99 s at RK 1). Motes
                // follow a straight line raised by a sine arc that peaks 16 units high at u = 0.5.
                for (float u = 0f; u < 1f; u += 0.12f)
                {
                    foreach (var p in pts)
                        Fx.Mote(Vector3.Lerp(from, p, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 16f, Vector3.zero,
                            Color.Lerp(d.color, Color.gray, 0.3f), d.color, 0.9f, 0.14f);
                    yield return W(0.11f * RK);
                }
                // Damage lands only after the flight animation, at the same points the telegraphs
                // marked.
                foreach (var p in pts)
                {
                    Combat.Radial(owner, p, 5f * Z, H(d.dmg * 1.3f, 0.5f, 6f), 12f);
                    Fx.MobBurst(p, Color.Lerp(d.color, Color.gray, 0.3f), 18, 11f, 0.3f, 0.9f, 22f, 1.2f);
                    Fx.MobRing(p, 0.4f, d.fx, 24, 10f, 0.2f, 0.3f, 0.4f);
                }
                Fx.Shake(0.7f, 0.3f);
                Sfx.Play(Snd.Explosion, 1f * MobVol, 0.7f);
                yield return W(0.4f);
            }
            yield return W(0.8f);
        }

        /// <summary>
        /// Null when the owner has no model or model root; callers check for null before use.
        /// </summary>
        ColossusRig Rig => owner.model == null || owner.model.root == null
            ? null : owner.model.root.GetComponent<ColossusRig>();

        // Básicos da Quimera: rajada de vento em cone e leque de penas.
        IEnumerator ColGust()
        {
            // Fixed aim; the hit call gets half the 80° telegraph and uses the hit options with
            // the extra false flag, as the feathers do.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-90f, 0f, 0f), new Vector3(-90f, 0f, 0f), new Vector3(-20f, 0f, 0f), 12f);
            float wd = Wind(0.6f) * RK;
            Telegraph.Cone(Pos, dir, 18f * Z, 80f, wd, TC(false), owner);
            WarnUp(wd, false);
            yield return W(wd);
            owner.Pose(new Vector3(30f, 0f, 0f), new Vector3(30f, 0f, 0f), new Vector3(20f, 0f, 0f), 50f);
            Combat.Arc(owner, Pos, dir, 18f * Z, 40f, H(d.dmg * 0.8f, 0.3f, 3f, false), 26f);
            // Eighteen wind motes scattered up to 40° either side of the aim.
            for (int i = 0; i < 18; i++)
            {
                Vector3 rv = Quaternion.Euler(0f, Random.Range(-40f, 40f), 0) * dir;
                Fx.Mote(Pos + Vector3.up * Random.Range(1f, 5f) + rv * 3f, rv * 26f,
                    Color.white, d.fx, 0.25f, 0.6f);
            }
            Sfx.Play(Snd.Wind, 1f * MobVol, 0.7f);
            yield return W(0.5f);
        }

        IEnumerator ColFeathers(int count, float half, float mult)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-150f, 30f, 0f), new Vector3(-150f, -30f, 0f), new Vector3(-15f, 0f, 0f), 14f);
            float wd = Wind(0.55f) * RK;
            // The telegraph cone is 10° wider than the fan: half 28 draws 66°.
            Telegraph.Cone(Pos, dir, 22f, half * 2f + 10f, wd, TC(false), owner);
            WarnUp(wd, false);
            yield return W(wd);
            // Rage adds four feathers: 9 becomes 13.
            int n = colRage ? count + 4 : count;
            for (int i = 0; i < n; i++)
            {
                // Spreads feathers evenly from -1 to 1. With 9 feathers and half 28: i = 0 is
                // -28°, i = 4 is straight ahead, i = 8 is +28°, 7° apart. A single feather flies
                // straight, which also avoids dividing by zero.
                float t = n == 1 ? 0f : (float)i / (n - 1) * 2f - 1f;
                Vector3 pd = Quaternion.Euler(0f, t * half, 0f) * dir;
                Projectile.Spawn(owner, Chest + pd * 2f, pd * d.projSpeed, 0.6f,
                    H(d.dmg * mult, 0.2f, 0f, false), 6f, d.fx, 0.5f, 1.4f);
            }
            Sfx.Play(Snd.Bolt, 0.9f * MobVol, 0.7f);
            yield return W(0.5f);
        }

        // s4 (Quimera) — MERGULHO CELESTE: investe em mergulho na direção do alvo;
        // ao pousar fica ATORDOADA no chão (janela para bater).
        IEnumerator ColSkyDive()
        {
            // Aims at the nearest enemy within 60, falling back to the current facing, as the
            // charges do.
            Fighter t = Combat.NearestEnemy(owner, 60f);
            Vector3 dir = t != null
                ? Combat.Flat(t.transform.position - Pos).normalized : owner.facing;
            if (dir.sqrMagnitude < 0.01f) dir = owner.facing;
            owner.facing = dir;
            owner.lockFacing = true;
            owner.actionMove = 0f;
            Fx.Text("MERGULHO CELESTE", Pos + Vector3.up * (2.4f * S), d.fx, 1.5f, 1.1f);
            // Pose de voo antes do mergulho.
            owner.Pose(new Vector3(-160f, 0f, 0f), new Vector3(-160f, 0f, 0f),
                new Vector3(-30f, 0f, 0f), 12f);
            float wd = Wind(1f) * RK;
            float dist = 38f * Z;
            Telegraph.Line(Pos, dir, dist, 9f * Z, wd, TC(true), owner);
            WarnUp(wd);
            Sfx.Play(Snd.Wind, 1f * MobVol, 0.5f);
            yield return W(wd);
            var rig = Rig;
            // The rig's dive value is set for the dash and the stun, and cleared when the stun
            // ends.
            if (rig != null) rig.dive = 1f;
            // Covers the 38 * Z telegraphed line in 0.7 s.
            owner.Dash(dir * (dist / 0.7f), 0.7f);
            owner.superArmor = true;
            var hit = new HashSet<Fighter>();
            float t0 = 0f, ghost = 0f;
            while (t0 < 0.7f)
            {
                t0 += Time.deltaTime; ghost -= Time.deltaTime;
                if (ghost <= 0f) { ghost = 0.08f; Fx.Afterimage(owner.model, d.fx, 0.25f, 0.8f); }
                Combat.Arc(owner, Pos, dir, 5f * Z, 110f, H(d.dmg * 1.5f, 0.55f, 7f),
                    18f, hit, 0.85f);
                yield return 0;
            }
            owner.StopDash();
            owner.superArmor = false;
            // The landing uses the shared heavy impact, centred where the dash stopped.
            ColImpact(Pos, 9f * Z, 1.1f);
            Fx.Text("ATORDOADO!", Pos + Vector3.up * (1.2f * S), Color.white, 1.6f, 2.2f);
            // Atordoado: dano EXTRA enquanto está no chão.
            float keep = owner.damageTakenMult;
            owner.damageTakenMult = keep * 1.5f;
            owner.Pose(new Vector3(20f, 0f, 0f), new Vector3(20f, 0f, 0f),
                new Vector3(40f, 0f, 0f), 20f);
            // The stun lasts 2.6 s, shortened to 1.8 s in rage.
            yield return W(colRage ? 1.8f : 2.6f);
            owner.damageTakenMult = keep;
            if (rig != null) rig.dive = 0f;
            Fx.MobBurst(Pos, Color.white, 24, 10f, 0.2f, 0.8f, -2f, 2f);
            Sfx.Play(Snd.Wind, 0.8f * MobVol, 0.8f);
            yield return W(0.6f);
        }

        // s5 (Quimera) — CICLONE: ergue tornados ao redor de si.
        IEnumerator ColCyclones()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-170f, 40f, 0f), new Vector3(-170f, -40f, 0f), new Vector3(-20f, 0f, 0f), 12f);
            Fx.Text("CICLONE", Pos + Vector3.up * (2.4f * S), d.fx, 1.5f, 1.1f);
            // Only a short pose wind-up here; no telegraph is drawn by this routine.
            yield return W(0.6f * RK);
            int n = colRage ? 4 : 3;
            for (int i = 0; i < n; i++)
            {
                // Tornados are spaced evenly round a 9-unit circle, with a random offset under one
                // radian added to each angle on its own. For n = 3 the base angles are 0, 2.09 and
                // 4.19 rad.
                float a = i / (float)n * Mathf.PI * 2f + Random.value;
                Vector3 p = Pos + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 9f;
                p.y = GroundY(p);
                // Each tornado is started on the owner as its own coroutine, so it runs on after
                // this routine's 1.2 s yield ends.
                owner.StartCoroutine(ColTornado(p, colRage ? 7f : 6f));
            }
            Sfx.Play(Snd.Vortex, 1f * MobVol, 0.6f);
            yield return W(1.2f);
        }
    }
}
