/*
 * Turns one monster definition into a weapon whose four abilities are coroutines. Basic, Skill1,
 * Skill2 and Ultimate pick a routine by the definition's flags, checked in order: colossus index,
 * corrupt boss, boss or giant, model, and special kind. Most attacks follow the same pattern: lock
 * aim and pose, stretch the wind-up with Wind, paint a telegraph coloured by TC and call WarnUp,
 * wait, then deal damage through Combat and play effects. Several heavy moves raise
 * owner.superArmor for the committed phase and lower it before the recovery wait. Elite signature
 * moves share a 16 second gate kept in sigReadyAt.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>
    /// Ataques dos agressores do mapa como armas.
    /// Cada agressor tem 4 telas: Ataque / Especial / Especial 2 / Fúria.
    /// </summary>
    public partial class MonsterWeapon : Weapon
    {
        private float colMechAt = -1f;
        private int colMechLast = -1;
        private int colPhaseShown = 1;
        private int frostLast = -1;
        private int necroLast = -1;

        public MonsterWeapon(MonsterDef def) { d = def; }

        public override string Name        => d.name;
        public override string Description => "";
        public override Color FxColor      => d.fx;

        /// <summary>
        /// A non-colossus monster gets four fixed labels, and a Dragon model gets its own name for
        /// the fourth. Any colossus index of 0 or more reads its whole set of names from ColAbility
        /// instead.
        /// </summary>
        public override string[] AbilityNames
        {
            get {
                if (d.colossus < 0)
                    return new[]{"Ataque","Especial","Especial 2", d.model == MModel.Dragon ? "Tempestade do Dragão" : "Fúria"};
                return ColAbility[d.colossus];
            }
        }
        /// <summary>
        /// Only the two specials report a cooldown, in the order Skill1, Skill2.
        /// </summary>
        public override float[] CooldownMax   => new[]{ d.specialCd, d.special2Cd };
        public override float MoveSpeed       => d.speed;
        public override float MaxHp           => d.hp;
        public override float PreferredRange  => d.range;

        // Nunca usado: o ataque fica filho do próprio Fighter.
        public override void BuildModel(Transform socket, bool golden) { }

        float S     => d.scale;
        bool  Big   => d.boss || d.giant || d.elite;

        /// <summary>
        /// Boss owners play their sounds louder (0.9) than other mobs (0.55). Every sound volume
        /// below is scaled by this.
        /// </summary>
        float MobVol => owner != null && owner.isBoss ? 0.9f : 0.55f;

        // tell mais longo nos chefes para dar tempo de reagir
        float Wind(float t) => t + (d.corruptBoss ? 0.45f : d.boss ? 0.25f : Big ? 0.15f : 0f);

        // telegrafos dos agressores pintados por cima (grandes) + som de aviso localizado.
        Color TC(bool heavy = false) => !Big ? Telegraph.Soft : (heavy ? Telegraph.Heavy : Telegraph.Danger);
        /// <summary>
        /// Small mobs get a warning only for strong attacks: an orange "!" above the head and
        /// nothing more. Big ones set the owner's warnTimer and warnColor, show "!" or "!!", and on
        /// strong warnings also play a charge sound and draw a ring scaled by radius. The text
        /// height falls back to a multiple of S when the owner has no character controller.
        /// </summary>
        void WarnUp(float seconds, bool strong = false)
        {
            if (!Big)
            {
                if (!strong) return;
                float hs = owner.cc ? owner.cc.height + 0.5f : 2f * S;
                using (NetSync.Local()) Fx.Text("!", Pos + Vector3.up * hs,
                    new Color(1f,0.75f,0.35f), 0.8f, seconds + 0.1f);
                return;
            }
            owner.warnTimer = seconds;
            owner.warnColor = strong ? new Color(1f, 0.08f, 0.25f) : new Color(1f, 0.3f, 0.15f);
            float h = owner.cc ? owner.cc.height + 0.6f : 2.2f * S;
            using (NetSync.Local()) Fx.Text(strong ? "!!" : "!", Pos + Vector3.up * h,
                strong ? Telegraph.Heavy : Warn, Big ? 2.1f : 1.4f, seconds + 0.15f);
            if (Big && strong)
            {
                Sfx.Play(Snd.UltCharge, 0.45f * MobVol, d.boss ? 0.7f : 0.9f, 0.06f);
                using (Fx.Essential()) Fx.MobRing(Pos, Mathf.Max(1.2f, d.radius * 1.4f), Telegraph.Heavy, 28, 0.6f, 0.15f, 0.18f, seconds);
            }
            // Só na HOST (as chamadas da Basic/Skill já correm no servidor).
            WorldMode.I?.ShareMobWarn(owner, seconds, strong);
        }

        /// <summary>
        /// The colossus check comes first, so a colossus never reaches the boss or giant branches.
        /// A boss swaps its third combo step (step 2) for WingSlam. A giant has a 15% chance on
        /// step 1. Everything else uses Ranged for Spit and Melee otherwise.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            if (d.colossus >= 0) return ColBasic(step);
            if (d.corruptBoss) return CorruptBasic(step);
            if (d.boss && step == 2) return WingSlam();
            if (d.giant && step == 1 && Random.value < 0.15f) return WingSlam();
            return d.basic == MAttack.Spit ? Ranged() : Melee();
        }

        protected override IEnumerator Skill1() => d.colossus >= 0 ? ColSkill(0) : Special(d.special);
        protected override IEnumerator Skill2() => d.colossus >= 0 ? ColSkill(1) : Special(d.special2);
        /// <summary>
        /// Necromancer and FrostKing always get their model ultimates. A Dragon gets DragonStorm
        /// only when it is a boss, otherwise it falls through. Bosses then slam with radius
        /// min(2.5*S, 7): S=2 gives 5, S=4 gives 10, clamped to 7.
        /// </summary>
        protected override IEnumerator Ultimate()
        {
            if (d.colossus >= 0) return ColUlt();
            switch (d.model)
            {
                case MModel.Necromancer: return SoulHarvest();
                case MModel.FrostKing:   return EternalWinter();
                case MModel.Dragon:      if (d.boss) return DragonStorm(); else break;
            }
            return d.boss ? Slam(Mathf.Min(5f * S * 0.5f, 7f), 2.2f) : EliteSignature();
        }

        /// <summary>
        /// Several specials branch again on model, so a Dew, Necromancer or FrostKing replaces the
        /// generic version. For a giant the Slam radius is capped: S=2 gives 6.8, clamped to 6.
        /// Kinds without a case go to NewSpecial.
        /// </summary>
        IEnumerator Special(MSpecial s)
        {
            switch (s)
            {
                case MSpecial.Leap:  return Leap();
                case MSpecial.Charge: return Charge();
                case MSpecial.Slam:   return Slam(d.giant ? Mathf.Min(3.4f * S, 6f) : 3.4f * S, 1.6f);
                case MSpecial.Volley: return Volley(5, 30f, 0.7f);
                case MSpecial.SporeRing: return d.model == MModel.Dew ? DewSplash() : Volley(10, 180f, 0.6f);
                case MSpecial.Breath: return Breath();
                case MSpecial.Strikes:return Strikes();
                case MSpecial.Blink:  return Blink();
                case MSpecial.Burrow: return Burrow();
                case MSpecial.Web:    return Web();
                case MSpecial.Explode:return Explode();
                case MSpecial.Mend:   return Mend();
                case MSpecial.Summon: return RaiseDead();
                case MSpecial.Reap:   return d.model == MModel.Necromancer ? NecroSkill() : Reap();
                case MSpecial.ClawFrenzy: return ClawFrenzy();
                case MSpecial.IceHop:     return IceHop();
                case MSpecial.IceSlide:   return IceSlide();
                case MSpecial.IcicleRain: return d.model == MModel.FrostKing ? FrostSkill() : IcicleRain();
                default: return NewSpecial(s);
            }
        }

        /// <summary>
        /// Sits 0.9*S above the origin, so projectiles and bursts rise with the monster's scale.
        /// </summary>
        Vector3 Chest => Pos + Vector3.up * (0.9f * S);

        /// <summary>
        /// Smash counts as heavy, with a longer wind-up, more knockback and a heavy warning. Small
        /// non-heavy mobs get no telegraph and no stretch on the 0.32 s wind-up. Reach is
        /// range*max(1, S*0.8): range 2 with S=1 gives 2, with S=2 gives 3.2. The telegraph adds
        /// 0.3 so the painted cone slightly exceeds the real hit.
        /// </summary>
        IEnumerator Melee()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            bool heavy = d.basic == MAttack.Smash;
            owner.Pose(new Vector3(heavy ? -150 : -70, 20, 0), new Vector3(heavy ? -150 : -70, -20, 0), new Vector3(-18, 0, 0), 16f);
            float wind = heavy ? Wind(0.5f) : (Big ? Wind(0.32f) : 0.32f);
            if (heavy || Big)
            {
                float tr = d.range * Mathf.Max(1f, S * 0.8f);
                Telegraph.Cone(Pos, dir, tr + 0.3f, 130f, wind, TC(heavy), owner);
                WarnUp(wind, heavy);
            }
            yield return W(wind);
            owner.Pose(new Vector3(35, 0, 0), new Vector3(35, 0, 0), new Vector3(25f, 0, 0), 60f);
            // A short lunge (speed 5 for 0.08 s) happens before the hit so the arc lands a bit
            // forward.
            owner.Dash(dir * 5f, 0.08f);
            float reach = d.range * Mathf.Max(1f, S * 0.8f);
            switch (d.basic)
            {
                case MAttack.Bite:
                    Sfx.Play(Snd.Slash, 0.7f * MobVol, 0.7f, 0.06f);
                    Fx.SlashArc(Pos, dir, reach * 0.7f, 90f, Color.white, 0.8f * S, false, 0.12f, 0.2f);
                    break;
                case MAttack.Slash:
                    Sfx.Play(Snd.Slash, 0.8f * MobVol, 1f, 0.06f);
                    Fx.SlashArc(Pos, dir, reach * 0.85f, 150f, d.fx, 1.0f * S, false, 0.12f, 0.3f);
                    break;
                default: // Smash
                    Sfx.Play(Snd.HeavySwing, 0.9f * MobVol, 0.8f, 0.06f);
                    Vector3 hp = Pos + dir * reach * 0.7f;
                    Fx.MobRing(hp, 0.3f, d.fx, 24, 7f, 0.15f, 0.3f, 0.45f);
                    Fx.MobBurst(hp, Color.Lerp(d.color, Color.gray, 0.4f), 12, 7f, 0.18f, 0.6f, 18f, 1f);
                    Fx.Shake(0.3f, 0.15f);
                    break;
            }
            Combat.Arc(owner, Pos, dir, reach, 65f, H(d.dmg, heavy?0.4f:0.22f, heavy?4f:0f, heavy),
                       heavy ? 11f : 6f, liftY: 0.5f);
            yield return W(heavy ? 0.6f : 0.45f);
        }

        /// <summary>
        /// Only big shooters telegraph, with a line whose length is 0.9 of projSpeed. Small ones
        /// fire after a fixed 0.38 s.
        /// </summary>
        IEnumerator Ranged()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            owner.Pose(new Vector3(-120, 20, 0), new Vector3(-120, -20, 0), new Vector3(-12f, 0, 0), 20f);
            Fx.MobBurst(Chest + dir * 0.6f, d.fx, 6, 2f, 0.08f, 0.3f, 0, 0.6f);
            float wind = Big ? Wind(0.38f) : 0.38f;
            if (Big)
            {
                Telegraph.Line(Pos, dir, d.projSpeed * 0.9f, 0.9f + 0.2f * S, wind, TC(false), owner);
                WarnUp(wind, false);
            }
            yield return W(wind);
            owner.Pose(new Vector3(-80, 0, 0), new Vector3(-80, 0, 0), new Vector3(10f, 0, 0), 50f);
            // Water-themed models switch the projectile style just before spawning the shot.
            if (d.model == MModel.Dew || d.model == MModel.Jelly || d.model == MModel.ColAqua)
                Projectile.NextStyle = ProjStyle.Water;
            Projectile.Spawn(owner, Chest + dir * 0.7f * S, dir * d.projSpeed, 0.35f,
                             H(d.dmg, 0.15f, 0f, false), 4f, d.fx, 0.30f + 0.08f * S, 1.3f);
            Sfx.Play(Snd.Bolt, 0.6f * MobVol, 0.8f, 0.06f);
            yield return W(0.5f);
        }

        /// <summary>
        /// The telegraph is painted before the dash and has a fixed length of 8 + 1.4*S. The
        /// monster then dashes at speed 16 for 0.5 s with super armor.
        /// </summary>
        IEnumerator Charge()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(30, 0, 0), new Vector3(30, 0, 0), new Vector3(20f, 0, 0), 20f);
            float wind = Wind(0.6f);
            Telegraph.Line(Pos, dir, 8f + 1.4f * S, 2.4f * S + 0.4f, wind, TC(true), owner);
            WarnUp(wind, true);
            Sfx.Play(Snd.Wind, 0.5f * MobVol, 0.8f, 0.06f);
            yield return W(wind);
            owner.Dash(dir * 16f, 0.5f);
            owner.superArmor = true;
            // The same set is passed to every per-frame Arc, so each fighter takes the charge hit
            // at most once, even though the arc is tested every frame.
            var hit = new HashSet<Fighter>();
            float t = 0f, ghost = 0f;
            while (t < 0.5f)
            {
                t += Time.deltaTime;
                ghost -= Time.deltaTime;
                // An afterimage spawns about every 0.06 s for as long as the loop runs.
                if (ghost <= 0f) { ghost = 0.06f; Fx.Afterimage(owner.model, d.fx, .2f, .8f, 0.7f); }
                Combat.Arc(owner, Pos, dir, 1.4f * S, 100f, H(d.dmg * 1.4f, 0.5f, 3f, true), 13f, already: hit, liftY: 0.85f);
                yield return null;
            }
            // Super armor is cleared and the dash stopped only after the full 0.5 s, so the
            // recovery wait runs unarmored.
            owner.superArmor = false;
            owner.StopDash();
            yield return W(0.6f);
        }

        /// <summary>
        /// The landing point is the nearest enemy within 12, or 6 units ahead, clamped to the
        /// arena. The circle telegraph outlasts the wind-up by 0.6 s so it stays visible through
        /// the flight.
        /// </summary>
        IEnumerator Leap()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            Fighter tgt = Combat.NearestEnemy(owner, 12f);
            Vector3 land = tgt ? tgt.transform.position : Pos + dir * 6f;
            land = Combat.ClampToArena(Pos, land, 0.5f);
            Vector3 flat = Combat.Flat(land - Pos);
            owner.Pose(new Vector3(-60, 0, 0), new Vector3(-60, 0, 0), new Vector3(20f, 0, 0), 25f);
            float wind = Wind(0.35f);
            Telegraph.Circle(land, 2.4f * S, wind + 0.6f, TC(true), owner);
            WarnUp(wind, true);
            yield return W(wind);
            owner.vy = 11f;
            // Horizontal speed is the distance divided by 0.6, so the jump covers the ground in
            // about 0.6 s.
            owner.Dash(flat / 0.6f, 0.6f);
            owner.superArmor = true;
            float t = 0f;
            // The loop ends on touchdown once 0.3 s have passed, so take-off frames don't count as
            // landing. After 0.36 s the vertical speed is forced to at most -16 to drop the
            // monster. The 0.9 s cap ends the jump if it never grounds.
            while (t < 0.9f)
            {
                t += Time.deltaTime;
                if (t > 0.3f && owner.Grounded) break;
                // cai já a meio da viagem
                if (t > 0.36f) owner.vy = Mathf.Min(owner.vy, -16f);
                yield return null;
            }
            owner.StopDash();
            owner.superArmor = false;
            owner.Pose(new Vector3(30, 0, 0), new Vector3(30, 0, 0), new Vector3(30, 0, 0), 60f);
            Combat.Radial(owner, Pos, 2.4f * S, H(d.dmg * 1.4f, 0.45f, 5f, true), 11f);
            Fx.MobRing(Pos, 0.3f, d.fx, 28, 9f, 0.15f, 0.3f, 0.45f);
            Fx.MobBurst(Pos, Color.Lerp(d.color, Color.gray, 0.3f), 14, 8f, 0.16f, 0.6f, 20f, 1f);
            Fx.Shake(0.4f, 0.2f);
            Sfx.Play(Snd.Land, 0.9f * MobVol, 1.0f, 0.06f);
            yield return W(0.5f);
        }

        /// <summary>
        /// Super armor covers the wind-up and the impact. Giants hit with less knockback (3.5 vs 7,
        /// 9 vs 14) but recover twice as long (1.4 s vs 0.7 s).
        /// </summary>
        IEnumerator Slam(float radius, float mult)
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-25f, 0, 0), 14f);
            float wind = Wind(0.75f);
            Telegraph.Circle(Pos, radius, wind, TC(true), owner);
            WarnUp(wind, true);
            yield return W(wind);
            owner.Pose(new Vector3(-20, 0, 0), new Vector3(-20, 0, 0), new Vector3(40f, 0, 0), 70f);
            Combat.Radial(owner, Pos, radius, H(d.dmg * mult, 0.55f, d.giant?3.5f:7f, true), d.giant ? 9f : 14f);
            for (int i = 0; i < 3; i++)
                Fx.MobRing(Pos, 0.3f + i * 0.4f, i == 1 ? Color.white : d.fx, 32, 9f + i * 3f, 0.15f + i * 0.2f, 0.25f, 0.5f);
            Fx.MobBurst(Pos, Color.Lerp(d.color, Color.gray, 0.4f), 26, 10f, 0.22f, 0.9f, 22f, 1.2f);
            Fx.Shake(0.7f, 0.3f);
            Sfx.Play(Snd.HeavyHit, 1f * MobVol, 0.7f, 0.06f);
            Sfx.Play(Snd.Land, 1f * MobVol, 1f, 0.06f);
            owner.superArmor = false;
            yield return W(d.giant ? 1.4f : 0.7f);
        }

        /// <summary>
        /// Fires three waves of three bolts, re-aiming at the nearest enemy each wave. Speed is at
        /// least 8, range is capped at 14, and life is range/speed + 0.05. With projSpeed 10: len
        /// 9.5, life 1.0, so each bolt dies about where its telegraph line ends.
        /// </summary>
        IEnumerator CorruptBolts()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-150, 30, 0), new Vector3(-150, -30, 0), new Vector3(-15f, 0, 0), 18f);
            float th = owner.cc ? owner.cc.height + 0.6f : 2f * S;
            Fx.Text("RAJADA CORRUPTA", Pos + Vector3.up * th, d.fx, 1.1f, 0.9f);
            float spd = Mathf.Max(8f, d.projSpeed);
            float len = Mathf.Min(14f, spd * 0.95f);
            float life = len / spd + 0.05f;
            HitInfo hit = H(d.dmg * 0.55f, 0.15f, 0f, false);
            // The same HitInfo, with curse, is shared by all nine bolts.
            hit.curse = 2f;
            for (int k = 0; k < 3; k++)
            {
                Vector3 dir = DirTo(Combat.NearestEnemy(owner, 16f));
                owner.facing = dir;
                owner.lockFacing = true;
                // Odd waves turn the fan by 7 degrees. Wave 0 fires at -14, 0, 14 degrees and wave
                // 1 at -7, 7, 21, so standing in a gap of one wave doesn't dodge the next.
                float off = k % 2 == 1 ? 7f : 0f;
                float wind = Wind(k == 0 ? 0.55f : 0.4f);
                for (int i = -1; i <= 1; i++)
                    Telegraph.Line(Pos, Quaternion.Euler(0f, i * 14f + off, 0f) * dir, len, 0.9f, wind, TC(false), owner);
                // Only the first wave gets the strong warning. Later waves rely on their line
                // telegraphs.
                if (k == 0) WarnUp(wind, true);
                Fx.MobBurst(Chest + dir * 0.6f, d.fx, 8, 2.5f, 0.1f, 0.35f, 0, 0.6f);
                yield return W(wind);
                owner.Pose(new Vector3(-80, 0, 0), new Vector3(-80, 0, 0), new Vector3(10f, 0, 0), 50f);
                for (int i = -1; i <= 1; i++)
                {
                    Vector3 sd = Quaternion.Euler(0f, i * 14f + off, 0f) * dir;
                    Projectile.Spawn(owner, Chest + sd * (0.6f * S), sd * spd, 0.35f, hit, 4f, d.fx, 0.34f, life);
                }
                Sfx.Play(Snd.Bolt, 0.7f * MobVol, 0.75f + k * 0.08f, 0.06f);
                yield return W(0.18f);
            }
            yield return W(0.5f);
        }

        /// <summary>
        /// Needs a target within 16. Without one it waits 0.1 s and ends. The cursed disc of radius
        /// R = 3.2*max(1, S*0.6) lands first and lowers Defense by 0.2 for 5 s. A second ring from
        /// R out to 2.2*R follows after its own wind-up.
        /// </summary>
        IEnumerator CurseCircle()
        {
            Fighter tgt = Combat.NearestEnemy(owner, 16f);
            if (!tgt) { yield return W(0.1f); yield break; }
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-170, 25, 0), new Vector3(-170, -25, 0), new Vector3(-14f, 0, 0), 12f);
            Vector3 c0 = Combat.ClampToArena(Pos, tgt.transform.position, 0.5f);
            float R = 3.2f * Mathf.Max(1f, S * 0.6f);
            float wind = Wind(1.1f);
            float th = owner.cc ? owner.cc.height + 0.6f : 2f * S;
            Fx.Text("CÍRCULO DA MALDIÇÃO", Pos + Vector3.up * th, d.fx, 1.1f, 1f);
            Fx.Magic(1, c0, Vector3.forward, R, wind + 0.3f, d.fx);
            Telegraph.Circle(c0, R, wind, TC(true), owner);
            WarnUp(wind, true);
            Sfx.Play(Snd.Rune, 0.7f * MobVol, 0.6f, 0.06f);
            yield return W(wind);
            HitInfo inner = H(d.dmg * 1.4f, 0.4f, 4f, true);
            inner.curse = 4f;
            Combat.Radial(owner, c0, R, inner, 6f);
            DebuffEnemies(c0, R, Fighter.BuffStat.Defense, -0.2f, 5f);
            Fx.Pillar(c0, d.fx, 7f, R * 0.6f, 0.6f);
            Fx.MobBurst(c0, d.fx, 24, 9f, 0.18f, 0.7f, 6f, 1.2f, C(""));
            Fx.MobRing(c0, 0.3f, d.fx, 30, R * 3f, 0.15f, 0.25f, 0.45f);
            Sfx.Play(Snd.Explosion, 0.8f * MobVol, 0.8f, 0.06f);
            float outer = R * 2.2f;
            float wind2 = Wind(0.8f);
            Telegraph.Ring(c0, outer, R, wind2, TC(true), owner);
            owner.Pose(new Vector3(-120, 60, 0), new Vector3(-120, -60, 0), new Vector3(-10f, 0, 0), 20f);
            yield return W(wind2);
            HitInfo ring = H(d.dmg * 0.9f, 0.3f, 3f, false);
            ring.curse = 3f;
            // ringTmp is a shared scratch list and is cleared before and after use. Targets are
            // gathered first and hit in a second pass, which skips any that became null or died in
            // between.
            ringTmp.Clear();
            foreach (Fighter f in Combat.Enemies(owner))
            {
                float dist = Combat.Flat(f.transform.position - c0).magnitude;
                // Body radius widens the band: half a radius inward past R, 0.9 of a radius past
                // the outer edge.
                if (dist > R - f.bodyRadius * 0.5f && dist < outer + f.bodyRadius * 0.9f)
                    ringTmp.Add(f);
            }
            for (int i = 0; i < ringTmp.Count; i++)
            {
                Fighter f = ringTmp[i];
                if (f == null || !f.IsAlive) continue;
                Vector3 away = Combat.Flat(f.transform.position - c0);
                // Knockback points away from the centre. Within 0.1 units of it (sqrMagnitude
                // 0.01) the owner's facing is used instead.
                HitOne(f, ring, (away.sqrMagnitude > 0.01f ? away.normalized : owner.facing) * 6f);
            }
            ringTmp.Clear();
            for (int i = 0; i < 10; i++)
            {
                float ang = i / 10f * Mathf.PI * 2f;
                Vector3 v = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                // Ten impacts are spaced evenly around the middle of the ring, at (R+outer)/2.
                Fx.Impact(c0 + v * (R + outer) * 0.5f, v, d.fx, 0.8f, 2);
            }
            Sfx.Play(Snd.Shatter, 0.7f * MobVol, 0.7f, 0.06f);
            owner.superArmor = false;
            yield return W(0.6f);
        }

        /// <summary>
        /// Only plain elites qualify. Raid, boss, giant, dungeon, fun, corrupt and colossus
        /// monsters just wait 0.1 s. The 16 s gate and a target within 14 are also required.
        /// sigReadyAt is set before the move is chosen, so every path below starts the cooldown.
        /// </summary>
        IEnumerator EliteSignature()
        {
            if (!d.elite || d.raid || d.boss || d.giant || d.dungeonElite || d.dungeonBoss || d.fun || d.corruptBoss || d.colossus >= 0)
                return W(0.1f);
            if (Time.time < sigReadyAt || !Combat.NearestEnemy(owner, 14f))
                return W(0.1f);
            sigReadyAt = Time.time + 16f;
            // Any Spit elite gets SigStorm whatever its model. Heavy-bodied models quake, armed
            // humanoids cleave, and all others get SigFury.
            if (d.basic == MAttack.Spit) return SigStorm();
            switch (d.model)
            {
                case MModel.Golem:
                case MModel.Yeti:
                case MModel.Knight:
                case MModel.Treant:
                case MModel.Mimic:
                case MModel.Worm:
                case MModel.Plant:
                case MModel.Crab:
                case MModel.Turtle:
                    return SigQuake();
                case MModel.Goblin:
                case MModel.Skeleton:
                case MModel.Orc:
                case MModel.Undead:
                case MModel.Bones:
                case MModel.Corrupted:
                    return SigCleave();
                default:
                    return SigFury();
            }
        }

        /// <summary>
        /// The title sits higher than other warnings (0.8 above the controller height) and is
        /// larger, so it reads above "!" markers.
        /// </summary>
        void SigTitle(string t)
        {
            float th = owner.cc ? owner.cc.height + 0.8f : 2.4f * S;
            Fx.Text(t, Pos + Vector3.up * th, d.fx, 1.5f, 1.2f);
        }

        /// <summary>
        /// A blast of radius 5*max(1, S*0.5) comes first. Then the owner gains 25% Damage and Move
        /// for 6 s, which are still active during the TripleDash that follows.
        /// </summary>
        IEnumerator SigFury()
        {
            SigTitle("FÚRIA SELVAGEM");
            owner.actionMove = 0f;
            float R = 5f * Mathf.Max(1f, S * 0.5f);
            owner.Pose(new Vector3(-120, 60, 0), new Vector3(-120, -60, 0), new Vector3(-30f, 0, 0), 14f);
            float wind = Wind(0.8f);
            Telegraph.Circle(Pos, R, wind, TC(true), owner);
            WarnUp(wind, true);
            yield return W(wind);
            Combat.Radial(owner, Pos, R, H(d.dmg * 0.9f, 0.4f, 3f, true), 14f);
            for (int i = 0; i < 3; i++)
                Fx.MobRing(Pos, 0.4f + i * 0.5f, i == 1 ? Color.white : d.fx, 36, 12f + i * 3f, 0.3f + i * 0.3f, 0.25f, 0.5f);
            Fx.Shake(0.5f, 0.25f);
            Sfx.Play(Snd.Vortex, 0.8f * MobVol, 0.5f, 0.06f);
            owner.Buff(Fighter.BuffStat.Damage, 0.25f, 6f);
            owner.Buff(Fighter.BuffStat.Move, 0.25f, 6f);
            SupportFx.BuffMark(owner, Fighter.BuffStat.Damage, 0.25f);
            yield return W(0.3f);
            yield return TripleDash();
        }

        /// <summary>
        /// Hits three bands around the spot where the quake began, even if the monster moves. With
        /// S=1, r1=3, r2=5.7 and r3=8.4. The ring telegraphs last an extra 0.55 s and 1.1 s,
        /// matching the 0.55 s gaps between waves.
        /// </summary>
        IEnumerator SigQuake()
        {
            SigTitle("TERREMOTO");
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-25f, 0, 0), 14f);
            Vector3 c0 = Pos;
            float r1 = 3f * Mathf.Max(1f, S * 0.45f);
            float r2 = r1 * 1.9f;
            float r3 = r1 * 2.8f;
            float wind = Wind(0.9f);
            Telegraph.Circle(c0, r1, wind, TC(true), owner);
            Telegraph.Ring(c0, r2, r1, wind + 0.55f, TC(true), owner);
            Telegraph.Ring(c0, r3, r2, wind + 1.1f, TC(false), owner);
            WarnUp(wind, true);
            yield return W(wind);
            HitInfo hit = H(d.dmg * 1.3f, 0.5f, 5f, true);
            float[] inner = { 0f, r1, r2 };
            float[] outer = { r1, r2, r3 };
            for (int k = 0; k < 3; k++)
            {
                owner.Pose(new Vector3(-20, 0, 0), new Vector3(-20, 0, 0), new Vector3(40f, 0, 0), 70f);
                ringTmp.Clear();
                foreach (Fighter f in Combat.Enemies(owner))
                {
                    float dist = Combat.Flat(f.transform.position - c0).magnitude;
                    // The first band starts at 0, so the centre is included. Body radius gives 0.3
                    // tolerance inward and 0.9 outward.
                    if (dist >= inner[k] - f.bodyRadius * 0.3f && dist < outer[k] + f.bodyRadius * 0.9f)
                        ringTmp.Add(f);
                }
                for (int i = 0; i < ringTmp.Count; i++)
                {
                    Fighter f = ringTmp[i];
                    if (f == null || !f.IsAlive) continue;
                    Vector3 away = Combat.Flat(f.transform.position - c0);
                    HitOne(f, hit, (away.sqrMagnitude > 0.01f ? away.normalized : owner.facing) * 9f);
                }
                ringTmp.Clear();
                // Impacts grow per wave (6, 9, 12) around the band's middle, turned 0.3 rad each
                // wave so they don't line up.
                int n = 6 + k * 3;
                float mid = (inner[k] + outer[k]) * 0.5f;
                for (int i = 0; i < n; i++)
                {
                    float ang = (float)i / n * Mathf.PI * 2f + k * 0.3f;
                    Vector3 v = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                    Fx.Impact(c0 + v * mid, v, d.fx, 0.9f * Mathf.Max(1f, S * 0.4f), 2);
                }
                Fx.Shake(0.5f, 0.2f);
                Sfx.Play(Snd.HeavyHit, 0.9f * MobVol, 0.7f - k * 0.05f, 0.06f);
                // No re-pose or wait after the last wave. Super armor then drops and the 1 s
                // recovery begins.
                if (k < 2)
                {
                    owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-25f, 0, 0), 30f);
                    yield return W(0.55f);
                }
            }
            owner.superArmor = false;
            yield return W(1f);
        }

        /// <summary>
        /// Whirl runs to completion first. Aim is then re-taken at the nearest enemy within 14,
        /// because the target may have moved during the spin.
        /// </summary>
        IEnumerator SigCleave()
        {
            SigTitle("GOLPE DEVASTADOR");
            yield return Whirl();
            Vector3 dir = DirTo(Combat.NearestEnemy(owner, 14f));
            owner.facing = dir;
            owner.lockFacing = true;
            owner.actionMove = 0f;
            owner.superArmor = true;
            float R = 5f * Mathf.Max(1f, S * 0.5f);
            owner.Pose(new Vector3(-175, 30, 0), new Vector3(-175, -30, 0), new Vector3(-30f, 0, 0), 12f);
            float wind = Wind(0.9f);
            Telegraph.Cone(Pos, dir, R, 140f, wind, TC(true), owner);
            WarnUp(wind, true);
            yield return W(wind);
            owner.Pose(new Vector3(40, 0, 0), new Vector3(40, 0, 0), new Vector3(35f, 0, 0), 70f);
            Fx.SlashArc(Pos, dir, R * 0.9f, 140f, d.fx, 1.3f * S, false, 0.2f, 0.3f);
            Fx.Impact(Pos + dir * R * 0.5f, dir, d.fx, 1.2f, 1);
            Combat.Arc(owner, Pos, dir, R, 70f, H(d.dmg * 1.8f, 0.6f, 5f, true), 15f, liftY: 0.5f);
            Fx.Shake(0.6f, 0.25f);
            Sfx.Play(Snd.HeavySwing, 1f * MobVol, 0.7f, 0.06f);
            Sfx.Play(Snd.HeavyHit, 0.9f * MobVol, 0.75f, 0.06f);
            owner.superArmor = false;
            yield return W(0.9f);
        }

        /// <summary>
        /// Two volleys of six seeker orbs, 0.2 s apart.
        /// </summary>
        IEnumerator SigStorm()
        {
            SigTitle("TEMPESTADE ARCANA");
            yield return SeekerOrbs(6);
            yield return W(0.2f);
            yield return SeekerOrbs(6);
        }

        /// <summary>
        /// Grows by one unit per point of scale: S=1 gives 5.2.
        /// </summary>
        float DewR => 4.2f + S;
    }
}
