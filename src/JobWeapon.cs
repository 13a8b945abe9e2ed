/*
 * Supplies the shared combat kit for warrior weapons. It provides three own skills whose names,
 * cooldowns, descriptions and coroutines switch between a novice set and a warrior set through the
 * Novice flag. It also holds ultimate routines that subclasses pick through UltRun, basic-attack
 * helpers and a procedural sword model builder. Skill1 and Skill2 forward to OwnSkill(0) and
 * OwnSkill(1), and Ultimate forwards to UltRun. Most attack coroutines first fix a direction with
 * LockAim or LockAimAssist, then write owner state such as actionMove, superArmor and facing
 * between yields. The Heavy and Long flags widen reach, areas and dash lengths across many skills.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Base das armas dos guerreiros: golpes próprios de novato ou de guerreiro, mais um ultimate
    /// definido por cada arma.
    /// </summary>
    public abstract class JobWeapon : Weapon
    {
        /// <summary>
        /// Index 0 to 2 names the own skill whose cooldown sits at the same index of the matching
        /// cooldown table, so the two name tables and two cooldown tables must stay in the same
        /// order.
        /// </summary>
        private static readonly string[] NoviceNames =
            { "Golpe Firme", "Passo Rápido", "Corte Giratório" };
        private static readonly string[] WarriorNames =
            { "Corte em X", "Investida", "Impacto de Fúria" };
        /// <summary>
        /// Read only by OwnCd. Entry k belongs to the skill named at entry k of the matching name
        /// table; for example warrior index 2, Impacto de Fúria, gets 14.
        /// </summary>
        private static readonly float[] NoviceCd = { 5f, 8f, 10f };
        private static readonly float[] WarriorCd = { 6f, 9f, 14f };

        /// <summary>
        /// Filled by the Stow getter on the first lookup that finds a WeaponStow and reused
        /// afterwards; while it is still null the lookup is retried on every access.
        /// </summary>
        WeaponStow stowCache;
        protected abstract string BasicName { get; }
        protected abstract string UltName { get; }
        protected abstract string UltText { get; }
        /// <summary>
        /// Each concrete weapon returns one of the protected Ult* coroutines below, or its own, and
        /// Ultimate simply hands back whatever this returns.
        /// </summary>
        protected abstract IEnumerator UltRun();

        protected override bool UseKit => false;
        protected override bool PoolCooldowns => true;
        /// <summary>
        /// When true, OwnName, OwnCd, OwnSkill and OwnDesc all switch to the novice tables and
        /// routines; the default here is the warrior set.
        /// </summary>
        protected virtual bool Novice => false;
        /// <summary>
        /// Heavy and Long feed Reach and many per-skill branches. Reach tests Heavy before Long, so
        /// a weapon returning true for both gets the Heavy reach.
        /// </summary>
        protected virtual bool Heavy => false;
        protected virtual bool Long => false;

        public override Color FxColor => new Color(0.86f, 0.9f, 1f);
        /// <summary>
        /// The charge hint is appended directly after UltText with a leading space, so UltText
        /// should end with its own punctuation.
        /// </summary>
        public override string UltDesc => UltText + " Carrega ao causar e receber dano: aperte R quando a barra encher.";
        /// <summary>
        /// Four slots in fixed order: basic attack, own skill 0, own skill 1, ultimate. Own skill 2
        /// gets no slot in this list.
        /// </summary>
        public override string[] AbilityNames => new[] { BasicName, OwnName(0), OwnName(1), UltName };
        /// <summary>
        /// Only the cooldowns of own skills 0 and 1 are listed, matching the two skills that Skill1
        /// and Skill2 start.
        /// </summary>
        public override float[] CooldownMax => new[] { OwnCd(0), OwnCd(1) };
        protected override int OwnCount => 3;

        /// <summary>
        /// The index is clamped into the table, so 5 returns entry 2 and -1 returns entry 0 instead
        /// of throwing.
        /// </summary>
        protected override string OwnName(int i)
        {
            return (Novice ? NoviceNames : WarriorNames)[Mathf.Clamp(i, 0, 2)];
        }

        protected override float OwnCd(int i)
        {
            return (Novice ? NoviceCd : WarriorCd)[Mathf.Clamp(i, 0, 2)];
        }

        /// <summary>
        /// Any index other than 0 or 1 selects the third routine. The coroutine is created here,
        /// not started; the caller decides how to run it.
        /// </summary>
        protected override IEnumerator OwnSkill(int i)
        {
            if (Novice) return i == 0 ? FirmStrike() : i == 1 ? QuickStep() : SpinCut();
            return i == 0 ? CrossCut() : i == 1 ? Charge() : FuryImpact();
        }

        /// <summary>
        /// Novice descriptions are chosen by testing 2, then 1, so every other index, including
        /// negatives, gets the Golpe Firme text.
        /// </summary>
        protected override string OwnDesc(int i)
        {
            if (Novice)
                return i == 2 ? "Gira com a lâmina estendida, acertando tudo em volta."
                     : i == 1 ? "Um passo rápido para a frente com um corte leve."
                     : "Um corte firme e mais forte na frente.";
            // Warrior texts gain a suffix only when a flag really changes that skill: Heavy
            // enlarges FuryImpact's radius and CrossCut's reach through Reach, and Long extends
            // Charge's range.
            if (i == 2) return "Salta e bate a arma no chão: uma explosão de fogo em área grande que lança os inimigos." + (Heavy ? " Com arma de duas mãos a área é ainda maior." : "");
            if (i == 1) return "Com a arma apontada para a frente, dispara em linha reta até o alvo perfurando todos que estiverem no caminho." + (Long ? " Com lança vai mais longe." : "");
            return "Dois cortes cruzados em X na frente." + (Heavy ? " Com arma de duas mãos acerta mais longe." : "");
        }

        /// <summary>
        /// Skill1 and Skill2 map straight onto own skills 0 and 1; nothing in this class routes a
        /// call to OwnSkill(2).
        /// </summary>
        protected override IEnumerator Skill1() { return OwnSkill(0); }
        protected override IEnumerator Skill2() { return OwnSkill(1); }
        protected override IEnumerator Ultimate() { return UltRun(); }

        /// <summary>
        /// Base reach shared by CrossCut and the basic helpers: 3.4 with Heavy, else 3.2 with Long,
        /// else 2.6.
        /// </summary>
        float Reach => Heavy ? 3.4f : Long ? 3.2f : 2.6f;

        /// <summary>
        /// True only for a local owner whose Jobs.Lv value for this skill index is at least 5. A
        /// missing or non-local owner never gets the extra stages guarded by this check.
        /// </summary>
        bool Evo(int skill)
        {
            return owner != null && owner.isLocal && Jobs.Lv(skill) >= 5;
        }

        WeaponStow Stow
        {
            get
            {
                // Each link owner → model → weaponSocket is null-checked, so Stow returns null
                // instead of throwing before the model exists; Thrust and PoseForward both handle
                // that null.
                if (stowCache == null && owner != null && owner.model != null && owner.model.weaponSocket != null)
                {
                    stowCache = owner.model.weaponSocket.GetComponent<WeaponStow>();
                }
                return stowCache;
            }
        }

        /// <summary>
        /// Writes thrust on the cached WeaponStow and does nothing when none exists. SpearBasic and
        /// UltSpearRain pull back with a negative value before pushing out with a positive one.
        /// </summary>
        protected void Thrust(float v)
        {
            WeaponStow s = Stow;
            if (s != null) s.thrust = v;
        }

        /// <summary>
        /// Wraps owner.Pose and also tilts the stow's wristGrip from the right-arm pitch. owner is
        /// dereferenced first, so it must be set before calling.
        /// </summary>
        protected void PoseForward(Vector3 armR, Vector3 armL, Vector3 torso, float speed,
                                   float tipDown = 0f)
        {
            owner.Pose(armR, armL, torso, speed);
            WeaponStow s = Stow;
            // ajusta o pulso para a ponta acompanhar o ângulo do braço
            if (s != null) s.wristGrip = Quaternion.Euler(-armR.x - 45f + tipDown, 0f, 0f);
        }

        /// <summary>
        /// Novice skill 0. It uses one wind-up pose, a dash of speed 6 for 0.1, then a single
        /// Combat.Arc (2.7, 70) from Pos along the direction locked at the start.
        /// </summary>
        IEnumerator FirmStrike()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            owner.Pose(new Vector3(-150, 30, 0), new Vector3(-20, 0, -10), new Vector3(-4, 30, 0), 32f);
            yield return W(0.14f);
            owner.Pose(new Vector3(-40, -40, 0), new Vector3(-20, 0, -10), new Vector3(12, -30, 0), 50f);
            owner.Dash(dir * 6f, 0.1f);
            Sfx.Play(Snd.Slash, 0.95f, 0.9f);
            Fx.SlashArc(Pos, dir, 2.6f, 120f, FxColor, 1.1f, false, 0.16f, -0.6f);
            Combat.Arc(owner, Pos, dir, 2.7f, 70f, H(10f, 0.3f, 0f, true), 7f, duration: 0.5f);
            yield return W(0.28f);
        }

        /// <summary>Golpe rápido para a frente, menos dano e cooldown curto. Lock-on mais
        /// tolerante para o guerreiro não precisar centralizar o inimigo antes de apertar 1.</summary>
        IEnumerator QuickStep()
        {
            Vector3 dir = LockAimAssist(5f, 40f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-70, -20, 0), new Vector3(-10, 0, -10), new Vector3(14, 0, 0), 40f);
            Sfx.Play(Snd.Dash, 0.7f, 1.2f);
            // 16 × 0.22 gives about 3.5 units of travel. The arc below is evaluated only after the
            // following yield, using Pos at that later moment.
            owner.Dash(dir * 16f, 0.22f);
            Fx.Burst(Pos + Vector3.up * 0.3f, new Color(0.8f, 0.75f, 0.65f), 6, 3f, 0.12f, 0.4f, 2f, 0.6f);
            yield return W(0.2f);
            Fx.SlashArc(Pos, dir, 2.2f, 100f, FxColor, 1.0f, true, 0.10f, 0f);
            Combat.Arc(owner, Pos, dir, 2.3f, 60f, H(5f, 0.15f, 0f, false), 4f, duration: 0.5f);
            yield return W(0.15f);
        }

        /// <summary>Giro curto de 360° com a lâmina: seis cortes ao redor, cada alvo atingido
        /// uma vez só.</summary>
        IEnumerator SpinCut()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.1f;
            owner.Pose(new Vector3(-80, 70, 0), new Vector3(-20, 0, -20), new Vector3(0, 60, 0), 32f);
            yield return W(0.15f);
            Sfx.Play(Snd.HeavySwing, 0.9f, 1.0f);
            // One set is passed to all six Combat.Radial calls, so they share one record of
            // fighters across the whole spin.
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            // Yaw of the locked direction in degrees. Step k faces baseYaw + 60k, so k = 1..6
            // covers +60, +120 … +360, and the sixth cut points back along the locked direction.
            float baseYaw = Quaternion.LookRotation(dir).eulerAngles.y;
            for (int k = 1; k <= 6; k++)
            {
                Vector3 d = Quaternion.Euler(0, baseYaw + k * 60f, 0) * Vector3.forward;
                owner.facing = d;
                owner.Pose(new Vector3(-80, -60, 0), new Vector3(-20, 0, -20), new Vector3(0, 0, 0), 70f);
                Fx.SlashArc(Pos, d, 2.8f, 60f, FxColor, 1f, false, 0.14f, 0f);
                Combat.Radial(owner, Pos, 3.0f, H(14f, 0.4f, 3f, true), 9f, hit);
                yield return W(0.03f);
            }
            // Facing is set back to the locked direction because the loop left it at the last
            // rotated heading.
            owner.facing = dir;
            yield return W(0.25f);
        }

        /// <summary>Dois cortes cruzados na frente. No nível 5, após o corte duplo, a lâmina
        /// perfura em linha reta com a ponta.</summary>
        IEnumerator CrossCut()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            // CrossCut reach is Reach + 0.3: 2.9 for a plain weapon, 3.5 with Long and 3.7 with
            // Heavy.
            float r = Reach + 0.3f;
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            // Two cuts mirrored by side = +1 then -1. The sign flips the yaw terms of the poses
            // and the last argument of both slash calls.
            for (int k = 0; k < 2; k++)
            {
                float side = k == 0 ? 1f : -1f;
                owner.Pose(new Vector3(-165, 40 * side, 0), Heavy ? new Vector3(-150, 20 * side, 0) : new Vector3(-30, 10, -10), new Vector3(-4, 30 * side, 0), 40f);
                yield return W(0.09f);
                owner.Pose(new Vector3(-30, -45 * side, 0), Heavy ? new Vector3(-35, -30 * side, 0) : new Vector3(-30, 10, -10), new Vector3(14, -30 * side, 0), 60f);
                owner.Dash(dir * 5f, 0.08f);
                Sfx.Play(Heavy ? Snd.HeavySwing : Snd.Slash, 0.95f, k == 0 ? 1.05f : 0.9f);
                Fx.SlashArc(Pos, dir, r, 130f, FxColor, 1.15f, k == 1, 0.18f, side * 1f);
                Fx.SlashArc(Pos, dir, r - 0.3f, 110f, Color.white, 1.15f, k == 1, 0.06f, side * 1f);
                // Cleared before each cut, so fighters recorded by the first Combat.Arc call are
                // not carried into the second one.
                hit.Clear();
                Combat.Arc(owner, Pos, dir, r, 70f, H(Heavy ? 11f : 9f, 0.25f, 0f, true), 6f, hit, 0.5f);
                yield return W(0.1f);
            }
            // The extra stage runs only when Evo(0) holds. It uses Combat.Line with r + 0.8 and
            // 1.2 instead of an arc, and is called without the hit set.
            if (Evo(0))
            {
                owner.Pose(new Vector3(-175, 0, 0), Heavy ? new Vector3(-170, 0, 0) : new Vector3(-30, 10, -10), new Vector3(-8, 0, 0), 50f);
                yield return W(0.08f);
                owner.Pose(new Vector3(-40, 0, 0), Heavy ? new Vector3(-40, 0, 0) : new Vector3(-30, 10, -10), new Vector3(20, 0, 0), 80f);
                Sfx.Play(Snd.HeavySwing, 0.9f, 1.15f);
                Fx.SlashArc(Pos, dir, r + 0.4f, 60f, Color.white, 1.4f, false, 0.2f, 1.57f);
                hit.Clear();
                Combat.Line(owner, Pos, dir, r + 0.8f, 1.2f, H(Heavy ? 13f : 11f, 0.3f, 0f, true), 7f);
            }
            yield return W(0.22f);
        }

        IEnumerator Charge()
        {
            // Charge cap is 8, or 10 with Long. The enemy search uses range + 1, so a target just
            // past the cap can still set the stop point.
            float range = Long ? 10f : 8f;
            Vector3 dir = LockAimAssist(range, 35);
            float close = range;
            Fighter t = Combat.NearestEnemy(owner, range + 1f);
            // If the nearest enemy lies within 20 degrees of the locked direction, the charge ends
            // 1.2 past it, clamped to [2, range]. An enemy 5 away gives 6.2; one 0.3 away gives
            // 1.5, raised to 2. Otherwise the full range is used.
            if (t != null && Vector3.Angle(dir, Combat.Flat(t.transform.position - Pos)) < 20f)
                close = Mathf.Clamp(Combat.Flat(t.transform.position - Pos).magnitude + 1.2f, 2f, range);
            owner.actionMove = 0f;
            // Super armor covers the wind-up and the whole dash loop and is cleared only after the
            // trail line is issued.
            owner.superArmor = true;
            Vector3 arm = Heavy ? new Vector3(-92, 12, 0) : new Vector3(-30, 10, -15);
            PoseForward(new Vector3(Long ? -45 : -92, -4, 0), arm, new Vector3(22, -6, 0), 60f, 4f);
            // Only Long weapons push the stow thrust out for the charge; other weapons leave it as
            // it was.
            if (Long) Thrust(0.4f);
            yield return W(0.08f);
            Sfx.Play(Snd.Dash, 1f, 0.85f);
            Sfx.Play(Snd.Slash, 0.8f, 1.3f);
            float t2 = 0.26f;
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            Vector3 start = Pos;
            // Speed close / t2 held for t2 gives about close units of travel; the 6.2 example
            // above gives 6.2 / 0.26 ≈ 23.8.
            owner.Dash(dir * (close / t2), t2);
            // Steps of 0.03 from 0 while e < 0.26 give about nine passes, each running a
            // Combat.Arc around the current position while the dash is under way.
            for (float e = 0; e < t2; e += 0.03f)
            {
                PoseForward(new Vector3(Long ? -45 : -92, -4, 0), arm, new Vector3(22, -6, 0), 80f, 4f);
                Vector3 tip = Pos + Vector3.up * 1.1f + dir * (Long ? 2.2f : 1.6f);
                Fx.Mote(tip, -dir * 7f + Random.insideUnitSphere * 0.4f, Color.white, FxColor, 0.13f, 0.22f);
                Fx.Burst(Pos + Vector3.up * 0.15f, new Color(0.85f, 0.78f, 0.65f), 2, 2f, 0.12f, 0.35f, 2f, 0.6f);
                // Comparing the set size before and after the arc tells whether this pass added a
                // fighter; only then are the sparks and the hit sound played.
                int before = hit.Count;
                Combat.Arc(owner, Pos, dir, Long ? 2.4f : 1.9f, 40f, H(Long ? 11f : 10f, 0.35f, 0f, true), 3f, hit);
                if (hit.Count > before) { Fx.Sparks(tip, dir, Color.white, 10, 14f, 0.4f, 0.25f); Sfx.Play(Snd.Hit, 0.7f, 1.2f); }
                yield return W(0.03f);
            }
            // Horizontal distance actually covered, measured after the loop, which can differ from
            // close. Both the trail and the Evo(1) follow-up use this value.
            float end = Combat.Flat(Pos - start).magnitude;
            Fx.Line(start + Vector3.up * 1.1f, dir, end, FxColor);
            owner.superArmor = false;
            yield return W(0.18f);
            // Evo(1) follow-up: after another delay, a Combat.Line runs from the charge start
            // along the measured path, with six bursts placed at k/6 of that length for k = 1..6.
            if (Evo(1))
            {
                yield return W(0.12f);
                for (int k = 1; k <= 6; k++)
                    Fx.Burst(start + dir * (end * k / 6f) + Vector3.up * 0.2f, FxColor, 5, 4f, 0.1f, 0.3f, 4f, 0.6f);
                Fx.Line(start + Vector3.up * 0.3f, dir, end, Color.white);
                Sfx.Play(Snd.Slash, 0.9f, 0.8f);
                Combat.Line(owner, start, dir, end, 1.6f, H(Long ? 9f : 8f, 0.3f, 1.5f, true), 4f);
            }
        }

        /// <summary>Impacto de Fúria: salta e bate a arma no chão, abrindo uma explosão de fogo
        /// em área. No nível 5 deixa o chão queimando.</summary>
        IEnumerator FuryImpact()
        {
            LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            Color fire = new Color(1f, 0.5f, 0.15f);
            Color hot = new Color(1f, 0.85f, 0.35f);
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-12, 0, 0), 30f);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.1f);
            for (int k = 0; k < 4; k++)
            {
                Vector3 c = Pos;
                for (int i = 0; i < 4; i++)
                    Fx.Mote(c + new Vector3(Random.Range(-0.9f, 0.9f), 0.1f, Random.Range(-0.9f, 0.9f)),
                            Vector3.up * Random.Range(2f, 4f), hot, fire, 0.1f, 0.5f, -1f);
                yield return W(0.05f);
            }
            owner.vy = 6.5f;
            yield return W(0.22f);
            owner.Pose(new Vector3(-40, 0, 0), new Vector3(-40, 0, 0), new Vector3(34, 0, 0), 90f);  // bate a arma no chão
            yield return W(0.08f);
            // Radius is 6.2, or 7.5 with Heavy. It sizes the damage call and, scaled by 0.8, the
            // burning ground: 4.96 or 6.
            float rad = Heavy ? 7.5f : 6.2f;
            // Centre captured once after the slam, so the damage and the burning ground stay at
            // the impact point even if the owner moves later.
            Vector3 cc = Pos;
            Sfx.Play(Snd.Explosion, 1f, 0.85f);
            Sfx.Play(Snd.UltBoom, 0.7f, 1.2f, 0f);
            Fx.Shake(0.7f, 0.35f);
            Fx.HitStop(0.07f, 0.04f);
            Fx.Flash(fire, 0.18f);
            Fx.Shockwave(cc, rad, fire, 1.2f);
            Fx.Crater(cc, rad * 0.45f, new Color(0.25f, 0.12f, 0.06f));
            Fx.Ground(cc, rad, fire, 1.2f);
            Fx.Ring(cc, 0.4f, fire, 48, rad * 2.4f, 0.15f, 0.42f, 0.5f);
            Fx.Ring(cc, 0.3f, hot, 36, rad * 1.7f, 0.25f, 0.3f, 0.4f);
            Fx.Ring(cc, 0.2f, Color.white, 24, rad * 1.1f, 0.3f, 0.18f, 0.25f);
            Fx.Burst(cc + Vector3.up * 0.5f, fire, 34, 11f, 0.24f, 0.7f, 9f, 1.4f, new Color(0.3f, 0.1f, 0.05f, 0f));
            Fx.Burst(cc + Vector3.up * 0.3f, new Color(0.55f, 0.5f, 0.45f), 18, 6f, 0.3f, 0.9f, 6f, 1f);
            for (int k = 0; k < 18; k++)
            {
                float a = k / 18f * Mathf.PI * 2f;
                Fx.Mote(cc + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * rad * Random.Range(0.35f, 0.9f) + Vector3.up * 0.2f,
                        Vector3.up * Random.Range(4f, 7f) + Random.insideUnitSphere * 0.8f, hot, fire,
                        Random.Range(0.18f, 0.3f), Random.Range(0.5f, 0.8f), -2f);
            }
            // Single Combat.Radial over the full radius with no hit set, issued after all the
            // impact effects.
            Combat.Radial(owner, cc, rad, H(26f, 0.6f, 6f, true), 15f);
            // Super armor ends right after the damage call, before the trailing ember loop.
            owner.superArmor = false;
            // Started on owner rather than yielded, so the burn ticks run on their own while this
            // coroutine finishes its trailing loop.
            if (Evo(2)) owner.StartCoroutine(BurningGround(cc, rad * 0.8f));
            for (int k = 0; k < 6; k++)
            {
                Fx.Mote(cc + new Vector3(Random.Range(-rad, rad) * 0.7f, 2.5f, Random.Range(-rad, rad) * 0.7f),
                        Vector3.down * 1.5f, hot, fire, 0.1f, 0.6f, 0f);
                yield return W(0.04f);
            }
            yield return W(0.2f);
        }

        /// <summary>
        /// Five ticks spaced by WaitForSeconds(0.5), about 2.5 seconds in all, each running a
        /// Combat.Radial at the fixed centre c.
        /// </summary>
        protected IEnumerator BurningGround(Vector3 c, float rad)
        {
            Color fire = new Color(1f, 0.5f, 0.15f);
            for (int k = 0; k < 5; k++)
            {
                for (int i = 0; i < 10; i++)
                    Fx.Mote(c + new Vector3(Random.Range(-rad, rad), 0, Random.Range(-rad, rad)) * 0.85f + Vector3.up * 0.1f,
                            Vector3.up * Random.Range(2f, 4f), new Color(1f, 0.85f, 0.35f), fire, 0.16f, 0.6f, -1f);
                Fx.Ground(c, rad, fire, 0.7f);
                // Damage ticks are skipped once owner is null or not alive, while the visual calls
                // keep running for the remaining ticks.
                if (owner != null && owner.IsAlive)
                    Combat.Radial(owner, c, rad, H(5f, 0.05f, 0f, false), 0f);
                // Uses WaitForSeconds directly rather than W, as the only wait in this method.
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>Ult do Wanderer: três golpes mirados alternando lados.</summary>
        protected IEnumerator UltWanderer()
        {
            // Direction locked once with the assisted lock (8, 40); all three blows and their
            // dashes reuse it.
            Vector3 dir = LockAimAssist(8f, 40f);
            owner.actionMove = 0f;
            for (int k = 0; k < 3; k++)
            {
                // side is +1, -1, +1 for k = 0, 1, 2, mirroring the yaw terms. The third Sfx.Play
                // argument rises by 0.08 per blow.
                float side = k % 2 == 0 ? 1f : -1f;
                owner.Pose(new Vector3(-140, 50 * side, 0), new Vector3(-30, 10, -10), new Vector3(-4, 25 * side, 0), 60f);
                yield return W(0.06f);
                owner.Pose(new Vector3(-50, -50 * side, 0), new Vector3(-30, 10, -10), new Vector3(10, -25 * side, 0), 80f);
                owner.Dash(dir * 14f, 0.1f);
                Sfx.Play(Snd.Slash, 0.95f, 1.1f + k * 0.08f);
                Fx.SlashArc(Pos, dir, 3f, 140f, FxColor, 1.1f, k % 2 == 1, 0.16f, side * -0.7f);
                Combat.Arc(owner, Pos, dir, 3.2f, 75f, H(12f, 0.3f, 0f, true), 6f, duration: 0.5f);
                yield return W(0.12f);
            }
            yield return W(0.2f);
        }

        /// <summary>Ult de Cross Blade: giro de 360° e um corte cruzado final.</summary>
        protected IEnumerator UltCrossBlade()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            // Eight steps of 45 degrees, k = 1..8, end at baseYaw + 360, so the spin already faces
            // the locked direction before facing is reset.
            float baseYaw = Quaternion.LookRotation(dir).eulerAngles.y;
            Sfx.Play(Snd.HeavySwing, 1f, 1.1f);
            for (int k = 1; k <= 8; k++)
            {
                Vector3 d = Quaternion.Euler(0, baseYaw + k * 45f, 0) * Vector3.forward;
                owner.facing = d;
                owner.Pose(new Vector3(-90, -60, 0), new Vector3(-30, 10, -10), new Vector3(0, 0, 0), 90f);
                Fx.SlashArc(Pos, d, 3.4f, 50f, k % 2 == 0 ? FxColor : Color.white, 1f, false, 0.16f, 0f);
                // The eight Combat.Radial calls share this hit set; the final Combat.Arc below is
                // called without it.
                Combat.Radial(owner, Pos, 3.6f, H(9f, 0.25f, 0f, true), 5f, hit);
                yield return W(0.035f);
            }
            owner.facing = dir;
            owner.Pose(new Vector3(-170, 20, 0), new Vector3(-30, 10, -10), new Vector3(-8, 10, 0), 40f);
            yield return W(0.14f);
            // Taken before the final swing pose: 3 ahead of and 1.1 above Pos at that moment.
            Vector3 tip = Pos + dir * 3f + Vector3.up * 1.1f;
            owner.Pose(new Vector3(-30, -20, 0), new Vector3(-30, 10, -10), new Vector3(20, -10, 0), 90f);
            Sfx.Play(Snd.UltBoom, 0.9f, 1.3f, 0f);
            Fx.SlashArc(Pos, dir, 4.6f, 110f, Color.white, 1.2f, false, 0.22f, 1.1f);
            Fx.SlashArc(Pos, dir, 4.6f, 110f, FxColor, 1.2f, true, 0.22f, -1.1f);
            Fx.Burst(tip, Color.white, 24, 9f, 0.16f, 0.45f);
            Fx.Shake(0.4f, 0.2f);
            // Final cross cut via Combat.Arc (5, 70), issued after both crossed slashes and the
            // shake.
            Combat.Arc(owner, Pos, dir, 5f, 70f, H(30f, 0.6f, 3f, true), 12f);
            yield return W(0.35f);
        }

        /// <summary>Ult de Horizon: segura a carga e solta um corte horizontal largo.</summary>
        protected IEnumerator UltHorizon()
        {
            // Locks the direction, then does a wind-up of five 0.07 steps under super armor, then
            // one wide Combat.Arc (10, 75). Super armor drops right after that call.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-95, 85, 0), new Vector3(-95, 60, 0), new Vector3(0, 70, 0), 25f);
            Sfx.Play(Snd.UltCharge, 0.8f, 0.9f);
            for (int k = 0; k < 5; k++)
            {
                Fx.Mote(Pos + Vector3.up * 1.2f + Random.insideUnitSphere * 1.5f, Vector3.zero, Color.white, FxColor, 0.15f, 0.3f);
                yield return W(0.07f);
            }
            owner.Pose(new Vector3(-95, -85, 0), new Vector3(-95, -60, 0), new Vector3(10, -60, 0), 90f);
            Sfx.Play(Snd.HeavySwing, 1f, 0.6f);
            Sfx.Play(Snd.UltBoom, 0.9f, 0.9f, 0f);
            for (int k = 0; k < 3; k++)
                Fx.SlashArc(Pos, dir, 4f + k * 2.4f, 150f, k == 1 ? Color.white : FxColor, 1.1f, false, 0.26f, 0f);
            Fx.Shake(0.55f, 0.3f);
            Fx.HitStop(0.06f, 0.04f);
            Combat.Arc(owner, Pos, dir, 10f, 75f, H(34f, 0.6f, 2f, true), 14f);
            owner.superArmor = false;
            yield return W(0.4f);
        }

        /// <summary>Ult do Lancer: salva de estocadas rápidas na frente e relâmpagos em pontos
        /// aleatórios à frente.</summary>
        protected IEnumerator UltSpearRain()
        {
            // Seven thrusts, each a pull-back (Thrust -0.25) then a push (Thrust 0.5) with a
            // Combat.Line (4.2, 1.2). Five strikes at random points ahead follow.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            for (int k = 0; k < 7; k++)
            {
                // Alternating ±6 is added to the right-arm yaw, so successive thrusts come from
                // slightly different angles.
                float off = (k % 2 == 0 ? 1f : -1f) * 6f;
                PoseForward(new Vector3(-8, -20 + off, 0), new Vector3(-60, 30, 0), new Vector3(4, 20, 0), 90f, 3);
                Thrust(-0.25f);
                yield return W(0.03f);
                PoseForward(new Vector3(-48, 10 + off, 0), new Vector3(-60, 30, 0), new Vector3(14, -10, 0), 120f, 4);
                Thrust(0.5f);
                Sfx.Play(Snd.Slash, 0.7f, 1.3f + k * 0.03f);
                Fx.Burst(Pos + Vector3.up * 1.1f + dir * 3.6f, FxColor, 4, 4f, 0.08f, 0.2f);
                Combat.Line(owner, Pos, dir, 4.2f, 1.2f, H(5f, 0.15f, 0f, false), 2f);
                yield return W(0.05f);
            }
            // Cross(up, dir) is perpendicular to both. For dir = forward it gives (1, 0, 0), the
            // lateral axis for the random side offsets.
            Vector3 right = Vector3.Cross(Vector3.up, dir);
            for (int k = 0; k < 5; k++)
            {
                // Each strike centre is 2.5 to 6.5 ahead and up to 2.2 to either side of Pos at
                // that moment. Each strike has its own Combat.Radial of 1.8 and no shared hit set.
                Vector3 c = Pos + dir * Random.Range(2.5f, 6.5f) + right * Random.Range(-2.2f, 2.2f);
                Fx.Pillar(c, Color.Lerp(FxColor, Color.white, 0.4f), 7f, 0.5f, 0.35f);
                Fx.Ring(c, 0.2f, FxColor, 16, 4f, 0.1f, 0.18f, 0.3f);
                Sfx.Play(Snd.Zap, 0.6f, 1.2f);
                Combat.Radial(owner, c, 1.8f, H(10f, 0.3f, 2f, true), 4f);
                yield return W(0.08f);
            }
            yield return W(0.25f);
        }

        /// <summary>Ult do Knight: salta até o alvo mirado e cai como meteoro.</summary>
        protected IEnumerator UltSkyPierce()
        {
            // Locks with the assisted lock (9, 40), then accepts the nearest enemy within 9 only
            // if it lies within 25 degrees of that direction; otherwise the leap covers 6.
            Vector3 dir = LockAimAssist(9f, 40f);
            owner.actionMove = 0f;
            owner.superArmor = true;
            Fighter t = Combat.NearestEnemy(owner, 9f);
            float dist = t != null && Vector3.Angle(dir, Combat.Flat(t.transform.position - Pos)) < 25f
                ? Combat.Flat(t.transform.position - Pos).magnitude : 6f;
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-150, 20, 0), new Vector3(-14, 0, 0), 40f);
            Sfx.Play(Snd.Wind, 0.8f, 1.2f);
            owner.vy = 13f;
            // Speed dist / 0.55 held for 0.55 gives about dist units of travel; a target 4.4 away
            // gives a speed of 8.
            owner.Dash(dir * (dist / 0.55f), 0.55f);
            yield return W(0.45f);
            owner.Pose(new Vector3(-20, 0, 0), new Vector3(-30, 20, 0), new Vector3(30, 0, 0), 90f); // meteoro
            owner.vy = -26f;
            yield return W(0.12f);
            // Impact point taken after the descent wait. The Combat.Radial of 5 is centred here,
            // not on the chosen target.
            Vector3 c = Pos;
            Sfx.Play(Snd.Thunder, 1f, 1.1f, 0f);
            Fx.Lightning(c + Vector3.up * 12f, c, Color.white, 0.12f, 6, 0.3f);
            Fx.Pillar(c, FxColor, 10f, 1.4f, 0.5f);
            Fx.Shockwave(c, 5f, FxColor, 1f);
            Fx.Shake(0.6f, 0.3f);
            Fx.HitStop(0.06f, 0.04f);
            Combat.Radial(owner, c, 5f, H(36f, 0.7f, 4f, true), 12f);
            owner.superArmor = false;
            yield return W(0.4f);
        }

        /// <summary>Ult do Warrior: três golpes no chão abrindo fissuras em linha, cada uma mais
        /// longa que a anterior.</summary>
        protected IEnumerator UltSeismic()
        {
            // Three slams under super armor, each running a Combat.Line along the locked direction
            // whose length grows 6, 8, 10.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            Color rock = new Color(0.55f, 0.42f, 0.3f);
            for (int k = 0; k < 3; k++)
            {
                owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-12, 0, 0), 45f);
                yield return W(0.16f);
                owner.Pose(new Vector3(-40, 0, 0), new Vector3(-40, 0, 0), new Vector3(30, 0, 0), 100f);
                Sfx.Play(Snd.WallSlam, 1f, 0.8f + k * 0.1f);
                Fx.Shake(0.35f + k * 0.12f, 0.18f);
                float len = 6f + k * 2f;
                for (int s = 1; s <= 6; s++)
                {
                    // Six points at len × s/6 along dir, so the last one sits at the full line
                    // length; for the third slam they are 10/6, 20/6 … 10.
                    Vector3 wp = Pos + dir * (len * s / 6f);
                    Fx.Burst(wp + Vector3.up * 0.2f, rock, 6, 5f, 0.18f, 0.6f, 12f, 1.2f);
                    Fx.Ring(wp, 0.2f, new Color(1f, 0.7f, 0.35f), 10, 3f, 0.05f, 0.18f, 0.3f);
                }
                Fx.Crater(Pos + dir * 1.2f, 1.4f + k * 0.4f, new Color(0.22f, 0.16f, 0.1f));
                // The third slam (k == 2) passes 22 and 6 to H, where the first two pass 12 and 2.
                Combat.Line(owner, Pos, dir, len, 2.4f, H(k == 2 ? 22f : 12f, 0.45f, k == 2 ? 6f : 2f, true), 9f);
                yield return W(0.14f);
            }
            owner.superArmor = false;
            yield return W(0.3f);
        }

        /* ---------- Helpers de pose/FX ---------- */

        protected IEnumerator OneHandBasic(int step, float dmg)
        {
            // One-handed basic combo. Steps 0 and 1 are mirrored slashes and any other step runs
            // the wider finisher. Both use Reach, so Heavy or Long weapons calling this also gain
            // range.
            Vector3 dir = LockAim();
            owner.actionMove = 0.35f;
            if (step < 2)
            {
                // step 0 gives side +1 and step 1 gives -1, mirroring the poses and the slash
                // direction.
                float side = step == 0 ? 1f : -1f;
                owner.Pose(new Vector3(-140, 50 * side, 0), new Vector3(-30, 10, -10), new Vector3(-4, 25 * side, 0), 45f);
                yield return W(0.07f);
                owner.Pose(new Vector3(-50, -50 * side, 0), new Vector3(-30, 10, -10), new Vector3(10, -25 * side, 0), 60f);
                owner.Dash(dir * 5f, 0.07f);
                Sfx.Play(Snd.Slash, 0.8f, step == 0 ? 1.15f : 1.05f);
                Fx.SlashArc(Pos, dir, Reach, 120f, FxColor, 1.1f, step == 1, 0.12f, side * -0.7f);
                Combat.Arc(owner, Pos, dir, Reach, 70f, H(dmg, 0.18f, 0f, false), 4f);
                yield return W(0.17f);
            }
            else
            {
                owner.Pose(new Vector3(-95, 75, 0), new Vector3(-30, 10, -10), new Vector3(-4, 40, 0), 40f);
                yield return W(0.09f);
                owner.Pose(new Vector3(-95, -75, 0), new Vector3(-30, 10, -10), new Vector3(10, -40, 0), 60f);
                owner.Dash(dir * 7f, 0.08f);
                Sfx.Play(Snd.Slash, 0.95f, 0.9f);
                Fx.SlashArc(Pos, dir, Reach + 0.3f, 160f, FxColor, 1.05f, false, 0.16f, 0f);
                Fx.SlashArc(Pos, dir, Reach, 140f, Color.white, 1.05f, false, 0.06f, 0f);
                // The finisher uses Combat.Arc (Reach + 0.3, 85) with dmg × 1.5; dmg 8 becomes 12,
                // with a reach of 2.9 on a plain weapon.
                Combat.Arc(owner, Pos, dir, Reach + 0.3f, 85f, H(dmg * 1.5f, 0.32f, 0f, true), 8f);
                yield return W(0.22f);
            }
        }

        /// <summary>
        /// Spear basic combo: a pull-back pose with Thrust(-0.3), then a forward pose, push-out
        /// thrust, dash and Combat.Line along the locked direction. Step 2 is the finisher, and
        /// twoHand changes timing, dash and length.
        /// </summary>
        protected IEnumerator SpearBasic(int step, float dmg, bool twoHand)
        {
            Vector3 dir = LockAim();
            bool fin = step == 2;
            owner.actionMove = twoHand ? 0.2f : 0.3f;
            // Line length is Reach plus 1 for two hands or 0.5 for one, plus 0.8 on the finisher.
            // A Long weapon (3.2) two-handed on step 2 gives 3.2 + 1 + 0.8 = 5.
            float len = Reach + (twoHand ? 1f : 0.5f) + (fin ? 0.8f : 0f);
            Vector3 arm = twoHand ? new Vector3(-55, 25, 0) : new Vector3(-60, 30, 0);
            PoseForward(new Vector3(-8, -26, 0), arm, new Vector3(4, 26, 0), 45f, 3f);
            Thrust(-0.3f);
            yield return W(fin ? 0.13f : (twoHand ? 0.1f : 0.07f));
            PoseForward(new Vector3(-48, 12, 0), twoHand ? new Vector3(-62, 8, 0) : arm, new Vector3(14, -12, 0), 90f, 4f);
            Thrust(fin ? 0.75f : 0.5f);
            owner.Dash(dir * (fin ? 10f : (twoHand ? 6f : 5f)), fin ? 0.1f : 0.07f);
            Sfx.Play(Snd.Slash, 0.85f, fin ? 0.9f : (step == 0 ? 1.25f : 1.15f));
            Fx.Burst(Pos + Vector3.up * 0.95f + dir * len, FxColor, fin ? 10 : 5, 4f, 0.08f, 0.25f);
            Fx.Line(Pos + Vector3.up * 0.95f, dir, len, Color.Lerp(FxColor, Color.white, 0.4f));
            // The finisher passes dmg × 1.5 and true to H; the other steps pass dmg and false.
            Combat.Line(owner, Pos, dir, len, 1f, H(fin ? dmg * 1.5f : dmg, fin ? 0.32f : 0.2f, 0f, fin), fin ? 9f : 5f);
            yield return W(fin ? 0.24f : (twoHand ? 0.2f : 0.15f));
        }

        /// <summary>
        /// Two-handed basic combo with three shapes. Steps 0/1 with level use HeavySweep wind-up
        /// and swing; steps 0/1 without it use fixed overhead poses; any other step is a six-cut
        /// spin. reach scales only the non-level slashes and the spin.
        /// </summary>
        protected IEnumerator HeavyBasic(int step, float dmg, bool level = false, float reach = 1f)
        {
            Vector3 dir = LockAim();
            if (step < 2 && level)
            {
                float side = step == 0 ? 1f : -1f;
                owner.actionMove = 0.18f;
                HeavySweep.WindUp(owner, side, 32f);
                yield return W(0.13f);
                owner.Dash(dir * 5.5f, 0.1f);
                Sfx.Play(Snd.HeavySwing, 0.9f, step == 1 ? 0.95f : 0.88f);
                Fx.SlashArc(Pos, dir, 3.2f, 160f, FxColor, 1.05f, side > 0f, 0.2f, 0f);
                Combat.Arc(owner, Pos, dir, 3.6f, 95f, H(dmg, 0.25f, 0f, true), 7f);
                // The swing timings are passed to HeavySweep.Swing divided by WaitScale, while the
                // other waits in this method go through W unchanged.
                yield return HeavySweep.Swing(owner, side, 0.12f / WaitScale, 0.12f / WaitScale);
            }
            else if (step < 2)
            {
                float side = step == 0 ? 1f : -1f;
                owner.actionMove = 0.18f;
                owner.Pose(new Vector3(-150, 45 * side, 0), new Vector3(-140, 20 * side, 0), new Vector3(-6, 40 * side, 0), 32f); // overhead
                yield return W(0.13f);
                owner.Pose(new Vector3(-60, -45 * side, 0), new Vector3(-55, -30 * side, 0), new Vector3(16, -40 * side, 0), 50f); // corte por baixo
                owner.Dash(dir * 5.5f, 0.1f);
                Sfx.Play(Snd.HeavySwing, 0.9f, step == 1 ? 0.95f : 0.88f);
                Fx.SlashArc(Pos, dir, 3.2f * reach, 160f, FxColor, 1.15f, step == 1, 0.2f, step == 1 ? 0.9f : -0.9f);
                Combat.Arc(owner, Pos, dir, 3.6f * reach, 95f, H(dmg, 0.25f, 0f, true), 7f);
                yield return W(0.24f);
            }
            else
            {
                owner.actionMove = 0.1f;
                if (level) HeavySweep.SpinWindUp(owner, 32f);
                else owner.Pose(new Vector3(-22, 10, 12), new Vector3(-30, 35, -10), new Vector3(4, 60, 0), 32f);
                yield return W(0.18f);
                // Super armor is on only for the spin cuts, from the end of the wind-up until
                // facing is restored.
                owner.superArmor = true;
                if (level) HeavySweep.SpinHold(owner, 60f);
                else owner.Pose(new Vector3(-20, -6, 12), new Vector3(-28, 28, -10), new Vector3(12, 0, 0), 60f);
                Sfx.Play(Snd.HeavySwing, 1f, 0.7f);
                var hit = new System.Collections.Generic.HashSet<Fighter>();
                float baseYaw = Quaternion.LookRotation(dir).eulerAngles.y;
                for (int k = 1; k <= 6; k++)
                {
                    Vector3 d = Quaternion.Euler(0, baseYaw + k * 60f, 0) * Vector3.forward;
                    owner.facing = d;
                    if (level) HeavySweep.SpinHold(owner, 60f);
                    Fx.SlashArc(Pos, d, 3.4f * reach, 60f, k % 2 == 0 ? FxColor : Color.white, level ? 1.05f : 1f, false, 0.22f, 0f);
                    // The six Combat.Radial calls share one hit set and pass dmg × 1.4 with radius
                    // 3.8 × reach; for example, reach 1.2 gives 4.56.
                    Combat.Radial(owner, Pos, 3.8f * reach, H(dmg * 1.4f, 0.4f, 3f, true), 10f, hit);
                    yield return W(0.03f);
                }
                owner.facing = dir;
                owner.superArmor = false;
                // Level weapons recover through HeavySweep.SpinRecover, with the duration again
                // divided by WaitScale; others wait 0.3.
                if (level) yield return HeavySweep.SpinRecover(owner, 0.3f / WaitScale);
                else yield return W(0.3f);
            }
        }

        /// <summary>
        /// Static helper adding two VoxelFactory.Cube parts under s along local z. The grip cube is
        /// centred at back + len/2 with depth len, so it spans back to back + len, and a pommel
        /// cube sits 0.03 behind back.
        /// </summary>
        protected static void Grip(Transform s, float back, float len, Color leather, Color pommel)
        {
            VoxelFactory.Cube(s, new Vector3(0, 0, back + len * 0.5f), new Vector3(0.075f, 0.075f, len), leather, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0, back - 0.03f), new Vector3(0.11f, 0.11f, 0.07f), pommel, false, false, true, "v");
        }

        /// <summary>
        /// Builds a straight sword from cubes along local z in this order: grip and wraps, pommel,
        /// guard, blade with edge strips, optional shading, then two tip pieces. ModelGrade and
        /// golden decide which extras are added and the metal colour.
        /// </summary>
        protected void StraightSword(Transform s, float gripBack, float gripLen, float guardZ,
                                     float guardW, float guardT, float bladeStart, float bladeLen, float bladeW,
                                     float bladeT, float tipLen, Color steel, Color leather)
        {
            // Thresholds used below: tier 1 adds a third wrap, guard caps and blade shading; tier
            // 2 rotates the pommel 45 degrees and adds a guard collar; tier 3 adds FxColor
            // accents; tier 4 adds side plates and an FxColor tip.
            int tier = ModelGrade;
            Color bladeEdge = Color.Lerp(steel, Color.white, 0.4f);
            Color bladeShade = Color.Lerp(steel, Color.black, 0.3f);
            // golden takes precedence over tier; otherwise the first matching threshold, checked
            // from 3 down to 0, picks the metal colour.
            Color metal = golden ? VoxelFactory.Hex("fff1a8")
                        : tier >= 3 ? VoxelFactory.Hex("f0cc6a")
                        : tier >= 2 ? VoxelFactory.Hex("d9b75a")
                        : tier >= 1 ? VoxelFactory.Hex("a8864a")
                        : VoxelFactory.Hex("7a7e88");
            Color wrapC = Color.Lerp(leather, Color.white, 0.18f);
            VoxelFactory.Cube(s, new Vector3(0, 0, gripBack + gripLen * 0.5f), new Vector3(0.075f, 0.075f, gripLen), leather, false, false, true, "v");
            int wraps = tier >= 1 ? 3 : 2;
            for (int w = 0; w < wraps; w++)
            {
                // Wraps are spread evenly from 0.05 inside each grip end. With gripBack 0 and
                // gripLen 0.3, three wraps sit at 0.05, 0.15 and 0.25, and two at 0.05 and 0.25.
                // Odd-indexed wraps take the lighter wrapC only from tier 1.
                float wz = Mathf.Lerp(gripBack + 0.05f, gripBack + gripLen - 0.05f, wraps == 1 ? 0.5f : (float)w / (wraps - 1));
                VoxelFactory.Cube(s, new Vector3(0, 0, wz), new Vector3(0.083f, 0.083f, 0.028f), tier >= 1 && (w & 1) == 1 ? wrapC : Color.Lerp(leather, Color.black, 0.2f), false, false, true, "v");
            }
            GameObject pommel = VoxelFactory.Cube(s, new Vector3(0, 0, gripBack - 0.03f), new Vector3(0.11f, 0.11f, 0.07f), metal, false, false, true, "v");
            if (tier >= 2) pommel.transform.localRotation = Quaternion.Euler(0, 0, 45f);
            if (tier >= 3)
                VoxelFactory.Cube(s, new Vector3(0, 0, gripBack - 0.07f), new Vector3(0.045f, 0.045f, 0.02f), FxColor, true, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0, guardZ), new Vector3(guardT, guardW, guardT), metal, false, false, true, "v");
            if (tier >= 1)
            {
                foreach (float sg in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(0, sg * (guardW * 0.5f - 0.015f), guardZ), new Vector3(guardT + 0.02f, 0.04f, guardT + 0.012f), metal, false, false, true, "v");
            }
            if (tier >= 2)
                VoxelFactory.Cube(s, new Vector3(0, 0, guardZ + guardT * 0.5f), new Vector3(guardT + 0.015f, 0.08f, 0.05f), Color.Lerp(metal, Color.black, 0.15f), false, false, true, "v");
            if (tier >= 3)
            {
                foreach (float sg in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(sg * (guardT * 0.5f + 0.006f), 0, guardZ), new Vector3(0.008f, 0.035f, 0.035f), FxColor, true, false, true, "v");
            }
            // The blade body spans bladeStart to bladeStart + bladeLen, with two edge strips inset
            // 0.011 from each side of its width.
            VoxelFactory.Cube(s, new Vector3(0, 0, bladeStart + bladeLen * 0.5f), new Vector3(bladeT, bladeW, bladeLen), steel, false, false, true, "v");
            foreach (float sd in new[] { -1f, 1f })
                VoxelFactory.Cube(s, new Vector3(0, sd * (bladeW * 0.5f - 0.011f), bladeStart + bladeLen * 0.5f + 0.02f), new Vector3(bladeT + 0.004f, 0.022f, bladeLen * 0.94f), bladeEdge, false, false, true, "v");
            if (tier >= 1)
            {
                VoxelFactory.Cube(s, new Vector3(0, 0, bladeStart + 0.035f), new Vector3(bladeT + 0.006f, bladeW * 0.7f, 0.07f), bladeShade, false, false, true, "v");
                if (tier >= 3)
                    VoxelFactory.Cube(s, new Vector3(0, 0, bladeStart + bladeLen * 0.42f), new Vector3(bladeT + 0.008f, Mathf.Max(0.012f, bladeW * 0.12f), bladeLen * 0.66f), FxColor, true, false, true, "v");
                else
                    VoxelFactory.Cube(s, new Vector3(0, 0, bladeStart + bladeLen * 0.42f), new Vector3(bladeT + 0.005f, bladeW * 0.28f, bladeLen * 0.7f), bladeShade, false, false, true, "v");
            }
            if (tier >= 4)
            {
                foreach (float s2 in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(s2 * (bladeT * 0.5f + 0.003f), 0, bladeStart + 0.1f), new Vector3(0.004f, bladeW * 0.55f, 0.05f), metal, false, false, true, "v");
            }
            // Two tip pieces past the blade end: one tipLen long and centred half a tipLen beyond
            // it, then a narrower one centred at 1.15 × tipLen.
            VoxelFactory.Cube(s, new Vector3(0, 0, bladeStart + bladeLen + tipLen * 0.5f), new Vector3(bladeT * 0.9f, bladeW * 0.62f, tipLen), bladeEdge, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0, bladeStart + bladeLen + tipLen * 1.15f), new Vector3(bladeT * 0.8f, bladeW * 0.28f, tipLen * 0.6f), tier >= 4 ? Color.Lerp(FxColor, Color.white, 0.4f) : bladeEdge, tier >= 4, false, true, "v");
        }

        public override void BuildOffhand(Transform socketL, bool golden)
        {
            // The shield is built only when the socket exists, Jobs.TwoHanded(id) is false and
            // Jobs.HasShield(owner) holds; otherwise the left socket is left untouched.
            if (socketL == null || Jobs.TwoHanded(id) || !Jobs.HasShield(owner)) return;
            JobShield.Build(socketL, golden, true);
        }
    }
}
