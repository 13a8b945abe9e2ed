using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// Boss-only specials. They reuse Fighter's telegraph + dash + buff vocabulary,
    /// and every hit goes through the shared HitInfo helpers, so the usual
    /// mitigation still applies.
    public partial class MonsterWeapon : Weapon
    {
        /// True when special `s` may be used by this mob at distance `dist`.
        internal static bool UseNewSpecial(MonsterDef d, MSpecial s, float dist) =>
            s switch
            {
                MSpecial.TonguePull   => dist is > 3f and < 10f,
                MSpecial.ToxicTrail   => dist is > 2f and < 10f,
                MSpecial.Whirl        => dist < 2.6f * Mathf.Max(1f, d.scale * .75f),
                MSpecial.Shockline    => dist is > 1.5f and < 10f,
                MSpecial.TripleDash   => dist is > 3f and < 11f,
                MSpecial.SeekerOrbs   => dist < 14f,
                MSpecial.Roar         => dist < 4.5f * Mathf.Max(1f, d.scale * .6f),
                MSpecial.Howl         => dist < 12f,
                MSpecial.PoisonCloud  => dist < 11f,
                MSpecial.Guard        => dist < 4f,
                MSpecial.Beam         => dist is > 2.5f and < 13f,
                MSpecial.CorruptBolts => dist < 13f,
                MSpecial.CurseCircle  => dist < 14f,
                MSpecial.SunFlare     => dist < 2.8f * Mathf.Max(1f, d.scale * .7f),
                MSpecial.GlassRain    => dist < 14f,
                MSpecial.SandVortex   => dist is > 2.5f and < 12f,
                _ => false,
            };

        IEnumerator NewSpecial(MSpecial s) => s switch
        {
            MSpecial.TonguePull   => TonguePull(),
            MSpecial.ToxicTrail   => ToxicTrail(),
            MSpecial.Whirl        => Whirl(),
            MSpecial.Shockline    => Shockline(),
            MSpecial.TripleDash   => TripleDash(),
            MSpecial.SeekerOrbs   => SeekerOrbs(Big ? 5 : 3),
            MSpecial.Roar         => Roar(),
            MSpecial.Howl         => Howl(),
            MSpecial.PoisonCloud  => PoisonCloud(),
            MSpecial.Guard        => Guard(),
            MSpecial.Beam         => EyeBeam(),
            MSpecial.CorruptBolts => CorruptBolts(),
            MSpecial.CurseCircle  => CurseCircle(),
            MSpecial.SunFlare     => SunFlare(),
            MSpecial.GlassRain    => GlassRain(),
            MSpecial.SandVortex   => SandVortex(),
            _ => W(.1f),
        };

        Vector3 DirTo(Fighter t)
        {
            // Falls back to Aim when there is no target or it stands within 0.1 m on the flat
            // plane, because normalizing a near-zero vector would give a useless direction.
            if (t == null) return Aim;
            var v = Combat.Flat(t.transform.position - Pos);
            return v.sqrMagnitude > .01f ? v.normalized : Aim;
        }

        // --- TONGUE/TENTACLE PULL ------------------------------------------------
        // A long tongue lashes out; anyone it catches is yanked back toward the
        // mob and briefly staggered.
        IEnumerator TonguePull()
        {
            var target = Combat.NearestEnemy(owner, 12f);
            // With no enemy within 12 m the special ends after a short wait, so the caller still
            // gets a coroutine that takes some time.
            if (target == null) { yield return W(.1f); yield break; }
            var dir = DirTo(target);
            owner.facing = dir;
            owner.lockFacing = true;
            owner.actionMove = 0f;
            float L = 11f, wd = 1.3f;

            owner.Pose(new Vector3(-40, 0, 0), new Vector3(-40, 0, 0), new Vector3(-25, 0, 0), 18);
            float a = Wind(.6f);
            Telegraph.Line(Pos, dir, L, wd, a, TC(true), owner);
            WarnUp(a);
            Sfx.Play(Snd.Glug, .6f * MobVol, .8f);
            yield return W(a);

            owner.Pose(new Vector3(30, 0, 0), new Vector3(30, 0, 0), new Vector3(30, 0, 0), 60);
            var start = Chest + dir * (.5f * S);
            var col = d.model == MModel.Plant ? Color.Lerp(d.color, d.fx, .4f) : Color.Lerp(d.fx, Tongue, .6f);
            Sfx.Play(Snd.Slash, .7f * MobVol, 1.45f);

            bool caught = false;
            if (target != null && target.IsAlive)
            {
                var to = target.transform.position;
                var rel = Combat.Flat(to - Pos);
                float along = Vector3.Dot(rel, dir);
                float side = (rel - dir * along).magnitude;
                // The hit is a flat rectangle in front of the mob, widened by the target's body
                // radius. Targets behind the mob (along <= 0) are never caught.
                if (along > 0 && along < L + target.bodyRadius && side < wd * .5f + target.bodyRadius)
                {
                    // can't drag someone through the mob - stop them one body-width away
                    float pull = Mathf.Clamp(along - (owner.bodyRadius + 1.2f), 0, 10f);
                    // The knockback is -dir, which points back toward the mob. That is what makes
                    // this a pull rather than a push.
                    caught = HitOne(target, H(d.dmg * .6f, .45f), -dir * (pull * 2.2f + 3f));
                    Fx.Lightning(start, to + Vector3.up, col, .14f, segs: 4, jag: .3f);
                    if (caught) Fx.Text("PUXADO!", to + Vector3.up * 2.6f, d.fx, 1f, .8f);
                }
            }
            // On a miss the tongue is drawn to full length so the lash still shows.
            if (!caught) Fx.Lightning(start, start + dir * L, col, .12f, segs: 4, jag: .22f);
            yield return W(.55f);
        }

        // --- TOXIC TRAIL ---------------------------------------------------------
        // Sweeps forward leaving a pool behind. It's a dash + pools, not just the
        // pools, so closing in to hit the boss has a cost in stepping through what
        // it just dropped.
        IEnumerator ToxicTrail()
        {
            // DirTo handles a null result here, so with no enemy in range the sweep goes along
            // Aim.
            var dir = DirTo(Combat.NearestEnemy(owner, 12f));
            owner.facing = dir; owner.lockFacing = true;
            owner.actionMove = 0f;
            // With S = 1 this gives a length of 9 and a width of 1.8.
            float len = 7f + 2f * S, wd = 1.4f * S + .4f;
            owner.Pose(new Vector3(20, 0, 0), new Vector3(20, 0, 0), new Vector3(25, 0, 0), 20);
            float a = Wind(.45f);
            // The warning stays up 0.5 s past the wind-up, which covers the whole 0.5 s dash.
            Telegraph.Line(Pos, dir, len, wd, a + .5f, TC(), owner);
            WarnUp(a);
            yield return W(a);

            // A speed of len/0.5 over 0.5 s makes the dash cover about len metres.
            owner.Dash(dir * (len / .5f), .5f);
            var goo = Color.Lerp(d.fx, d.color, .3f);
            var pts = new List<Vector3>(6);
            // One hit set for the whole sweep, so each fighter takes the sweep damage at most
            // once.
            var hit = new HashSet<Fighter>();
            var h = H(d.dmg * .6f, .2f);
            float t = 0, drop = 0;
            while (t < .5f)
            {
                float dt = Time.deltaTime; t += dt; drop -= dt;
                if (drop <= 0)
                {
                    // A point drops every 0.11 s of a 0.5 s sweep, so about five pools. That fits
                    // the list's starting capacity of 6.
                    drop = .11f;
                    pts.Add(Pos);
                    Fx.MobBurst(Pos, goo, 4, 3f, .12f, .5f, 10f, .6f);
                }
                Combat.Arc(owner, Pos, dir, 1.1f * S, 100f, h, 6f, hit);
                yield return null;
            }
            owner.StopDash();
            float r = 1.4f * Mathf.Max(1f, S * .7f);
            // splat stamp on every dropped point, so the trail reads as hazard where it lands
            foreach (var p in pts) Fx.MobGround(p, r, goo, life: 3.7f);
            Sfx.Play(Snd.Splash, .6f * MobVol, .8f);
            // the pools linger on their own, out-living the sweep
            RunSide(Lingering(pts, r, 3.5f, d.dmg * .16f, -.3f, .5f, goo));
            yield return W(.45f);
        }

        // anim: a lentidão (negativa), pulsos de 0,5 s
        IEnumerator Lingering(List<Vector3> pts, float r, float dur, float dmg, float anim = 0f, Color colorA = default) => Lingering(pts, r, dur, dmg, anim, .5f, colorA);

        IEnumerator Lingering(List<Vector3> pts, float r, float dur, float dmg, float slow, float every, Color c)
        {
            var hit = new HashSet<Fighter>();
            var h = H(dmg, 0);
            float t = 0;
            // The pools stop as soon as the owner is destroyed or dies.
            while (t < dur && owner != null && owner.IsAlive)
            {
                // The set is cleared every pulse but shared across all points, so overlapping
                // pools hit a fighter once per pulse, not once per pool.
                hit.Clear();
                for (int i = 0; i < pts.Count; i++) Combat.Radial(owner, pts[i], r, h, 0, hit);
                // Only a negative value applies a slow. Remote players and remote mobs are
                // skipped, so only local fighters get the buff.
                if (slow < 0) foreach (var f in hit)
                    if (f != null && f.IsAlive && !f.remotePlayer && !f.remoteMob)
                        f.Buff(Fighter.BuffStat.Move, slow, every + .4f);
                if (pts.Count > 0) Fx.MobBurst(pts[Random.Range(0, pts.Count)], c, 3, 1.5f, .12f, .6f, -2f);
                yield return W(every);
                // Time advances by the pulse interval rather than real time. For example, dur 3.5
                // with every 0.5 gives 7 pulses.
                t += every;
            }
        }

        // --- WHIRL ---------------------------------------------------------------
        // Spins in place for a beat, burning everything around it. Moving out of
        // it is how the player wins the phase.
        IEnumerator Whirl()
        {
            owner.actionMove = 0f;
            float R = 2.6f * Mathf.Max(1f, S * .75f);
            owner.Pose(new Vector3(-90, 80, 0), new Vector3(-90, -80, 0), new Vector3(0, 60, 0), 16);
            float a = Wind(.55f);
            Telegraph.Circle(Pos, R, a, TC(true), owner);
            WarnUp(a);
            Sfx.Play(Snd.Wind, .6f * MobVol, 1.2f);
            // stay planted - the whole point is that moving out is the counter
            yield return W(a);

            // Super armor and the facing lock hold through the spin. Super armor is cleared after
            // the loop, even if the owner died and the loop ended early.
            owner.superArmor = true;
            owner.lockFacing = true;
            var hit = new HashSet<Fighter>();
            // The target is picked once, so the drift keeps following that fighter for the whole
            // spin.
            var target = Combat.NearestEnemy(owner, 14f);
            var h = H(d.dmg * .5f, .2f);
            float t = 0, tick = 0;
            float spin = 0;
            float dur = Big ? 1.6f : 1.2f;
            while (t < dur && owner.IsAlive)
            {
                float dt = Time.deltaTime; t += dt; tick -= dt;
                // The spin runs at 900 degrees a second, which is purely visual. Damage comes from
                // the radial tick, not from facing.
                spin += dt * 900f;
                owner.facing = Quaternion.Euler(0, spin, 0) * Vector3.forward;
                // drift toward the target while it is more than a metre off
                if (target != null && target.IsAlive)
                {
                    var tv = Combat.Flat(target.transform.position - Pos);
                    // A short 0.1 s dash is issued every frame, so the drift stops almost at once
                    // when the target comes within 1 m.
                    if (tv.sqrMagnitude > 1f) owner.Dash(tv.normalized * 1.8f, .1f);
                }
                if (tick <= 0)
                {
                    // A tick every 0.33 s gives about 4 hits in a 1.2 s spin and 5 in a 1.6 s one.
                    // Clearing the set lets the same fighter be hit on every tick.
                    tick = .33f;
                    hit.Clear();
                    Fx.SlashArc(Pos, owner.facing, R * .85f, 300f, d.fx, 0.9f * S);
                    Combat.Radial(owner, Pos, R, h, 5f, hit);
                    Sfx.Play(Snd.Slash, .5f * MobVol, 1.15f + Random.value * .2f);
                }
                yield return null;
            }
            owner.StopDash();
            owner.superArmor = false;
            owner.Pose(new Vector3(20, 0, 0), new Vector3(20, 0, 0), new Vector3(15, 0, 0), 30);
            yield return W(.8f);
        }

        // --- SHOCKLINE -----------------------------------------------------------
        // A single long line that shoots well past the normal AoE reach and
        // travels away from the mob tile by tile.
        IEnumerator Shockline()
        {
            var dir = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            // With S = 1 this gives L = 11.5 and a width of 1.9, so each of the five steps is 2.3
            // m.
            float L = 10f + 1.5f * S, Wd = 1.6f + .3f * S;
            bool roots = d.model == MModel.Treant || d.model == MModel.Plant;

            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-25, 0, 0), 14);
            float a = Wind(.7f);
            Telegraph.Line(Pos, dir, L, Wd, a + .3f, TC(true), owner);
            WarnUp(a);
            yield return W(a);

            owner.Pose(new Vector3(-20, 0, 0), new Vector3(-20, 0, 0), new Vector3(40, 0, 0), 70);
            Fx.Shake(.4f, .2f);
            Sfx.Play(Snd.HeavyHit, .9f * MobVol, .7f);
            var hit = new HashSet<Fighter>();
            // The roots variant stuns longer but knocks back less (1 vs 5 here, 2 vs 7 in the line
            // call), which keeps caught fighters in the lane.
            var h = H(d.dmg * 1.25f, roots ? .6f : .4f, roots ? 1f : 5f, true);
            var o = Pos;
            var c2 = roots ? Color.Lerp(d.color, VoxelFactory.Hex("6e5a44"), .4f) : d.fx;
            var dirt = Color.Lerp(d.color, Color.gray, .4f);
            // propagates tile by tile instead of resolving all at once, so the player
            // sees it travel and the decals leave a visible trail down the lane
            float step = L / 5f;
            for (int i = 0; i < 5; i++)
            {
                // Effects land at the middle of each segment, while the hit segment starts at its
                // near end.
                var offs = o + dir * (i * step + step * .5f);
                Fx.Impact(offs, dir, c2, 0.9f * Mathf.Max(1f, S * .5f), style: 2);
                // a burst per tile so the line reads as something hitting the ground,
                // not an invisible hitscan that's already over by the time it renders
                Fx.MobBurst(offs, dirt, 6, 6f, .14f, .5f, 16f, 1f);
                // A shared hit set means a fighter caught by one segment is not hit again by later
                // ones.
                Combat.Line(owner, o + dir * (i * step), dir, step, Wd * .5f, h, roots ? 2f : 7f, hit);
                Sfx.Play(Snd.Land, .5f * MobVol, .8f + i * .08f);
                yield return W(.07f);
            }
            // the roots version also slows everyone the line caught
            if (roots) foreach (var f in hit)
                if (f != null && f.IsAlive && !f.remotePlayer && !f.remoteMob)
                { f.Buff(Fighter.BuffStat.Move, -.5f, 2f); SupportFx.BuffMark(f, Fighter.BuffStat.Move, -.5f); }
            // Super armor is held for the whole propagation, so the five steps cannot be
            // interrupted.
            owner.superArmor = false;
            yield return W(.6f);
        }

        // --- TRIPLE DASH ---------------------------------------------------------
        // Three straight charges, each re-plotted at the player's position as of its
        // own telegraph, so dodging one doesn't dodge the next.
        IEnumerator TripleDash()
        {
            owner.actionMove = 0f;
            var hit = new HashSet<Fighter>();
            // one hit set, cleared before each charge
            for (int k = 0; k < 3; k++)
            {
                var tt = Combat.NearestEnemy(owner, 14f);
                // With no enemy in range the charge goes along the current facing.
                var v = tt != null ? Combat.Flat(tt.transform.position - Pos) : owner.facing;
                float vm = v.magnitude;
                var dir = vm > .01f ? v / vm : Aim;
                owner.facing = dir;
                owner.lockFacing = true;
                // The charge overshoots the target by 1.5 m and is clamped to 4..8 m. A target 10
                // m away gets an 8 m charge.
                float len = Mathf.Clamp(vm + 1.5f, 4f, 8f);
                float a = Wind(k == 0 ? .5f : .38f);
                Telegraph.Line(Pos, dir, len + .6f * S, 1.6f * S + .3f, a, TC(true), owner);
                // Only the first charge raises the big warning. The later ones rely on their
                // shorter telegraphs.
                if (k == 0) WarnUp(a);
                owner.Pose(new Vector3(30, 0, 0), new Vector3(30, 0, 0), new Vector3(20, 0, 0), 20);
                yield return W(a);

                // Clearing the set per charge lets each of the three charges hit the same fighter.
                hit.Clear();
                owner.Dash(dir * (len / .24f), .24f);
                owner.superArmor = true;
                bool last = k == 2;
                // Only the third charge carries knockback, so the first two do not push the target
                // out of the next charge's path.
                var h = H(d.dmg * .75f, .25f, last ? 4f : 0, last);
                Sfx.Play(Snd.Dash, .6f * MobVol, 1f + k * .1f);
                float t = 0, ghost = 0;
                while (t < .24f)
                {
                    float dt = Time.deltaTime; t += dt; ghost -= dt;
                    if (ghost <= 0) { ghost = .06f; Fx.Afterimage(owner.model, d.fx); }
                    Combat.Arc(owner, Pos, dir, 1.3f * S, 100f, h, 8f, hit);
                    yield return null;
                }
                owner.StopDash(); owner.superArmor = false;
                yield return W(.12f);
            }
            yield return W(.6f);
        }

        // --- SEEKER ORBS ---------------------------------------------------------
        // Targets a *position*: one orb lands where the player stands at cast time,
        // the rest in a ring a few metres around it, so the counter is movement,
        // not turning.
        IEnumerator SeekerOrbs(int n)
        {
            var tt = Combat.NearestEnemy(owner, 16f);
            if (tt == null) { yield return W(.1f); yield break; }
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-150, 30, 0), new Vector3(-150, -30, 0), new Vector3(-15, 0, 0), 18);
            Fx.MobBurst(Chest, d.fx, 10, 3f, .1f, .4f, 0, .6f);
            // where each orb will land right now - a ring with a little spread so
            // staying still means catching more than one, not all of them
            var c = tt.transform.position;
            var pts = new Vector3[n];
            pts[0] = c;
            float off = Random.value * 360f;
            for (int i = 1; i < n; i++)
            {
                // Orbs 1..n-1 share a full circle, so n = 3 puts two orbs 180 degrees apart and n
                // = 5 puts four orbs 90 degrees apart, each 2-3.2 m out. With n = 1 this loop
                // never runs, so there is no division by zero.
                var s = Quaternion.Euler(0, off + i * 360f / (n - 1), 0) * Vector3.forward * Random.Range(2f, 3.2f);
                pts[i] = Combat.ClampToArena(c, c + s);
            }
            float r = 1.6f * Mathf.Max(1f, S * .6f);
            float a = Wind(.35f);
            for (int i = 0; i < n; i++)
                Telegraph.Circle(pts[i], r, a + .9f + i * .08f, TC(), owner);
            WarnUp(a, strong: false);
            Sfx.Play(Snd.Rune, .5f * MobVol, 1.3f);
            yield return W(a);

            var h = H(d.dmg * .8f, .3f, 3f);
            // The callback runs when the orb explodes, possibly after this coroutine has ended, so
            // it checks the captured owner for null first.
            var self = owner;
            owner.Pose(new Vector3(-80, 0, 0), new Vector3(-80, 0, 0), new Vector3(10, 0, 0), 50);
            for (int i = 0; i < n; i++)
            {
                // A fresh local per iteration, so each callback explodes at its own point.
                var target = pts[i];
                var proj = Projectile.SpawnArc(owner, Chest + Vector3.up * .3f, target, .9f, h, 4f, d.fx);
                if (proj != null) proj.onExplode = _ => { if (self != null) Combat.Radial(self, target, r, h, 4f); };
                Sfx.Play(Snd.Bolt, .5f * MobVol, 1.1f + i * .05f);
                yield return W(.08f);
            }
            yield return W(.5f);
        }

        // --- ROAR ----------------------------------------------------------------
        // A big close AoE centred on the boss (not aimed): damage and knockback,
        // plus a slow and a damage debuff on every enemy it reaches.
        IEnumerator Roar()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            float R = 4.5f * Mathf.Max(1f, S * .6f);
            owner.Pose(new Vector3(-120, 60, 0), new Vector3(-120, -60, 0), new Vector3(-30, 0, 0), 14);
            float a = Wind(.7f);
            Telegraph.Circle(Pos, R, a, TC(), owner);
            WarnUp(a);
            Sfx.Play(Snd.Wind, .5f * MobVol, .5f);
            yield return W(a);

            owner.Pose(new Vector3(-60, 70, 0), new Vector3(-60, -70, 0), new Vector3(25, 0, 0), 60);
            bool undead = d.model is MModel.Undead or MModel.Bones or MModel.Skeleton;
            // The text sits above the character controller when there is one, and otherwise at a
            // height scaled by S.
            Fx.Text(undead ? "GEMIDO!" : "RUGIDO!", Pos + Vector3.up * (owner.cc != null ? owner.cc.height + .6f : 2f * S), d.fx, 1.2f, 0.9f);
            for (int i = 0; i < 3; i++)
                Fx.MobRing(Pos, .4f + i * .5f, i == 1 ? Color.white : d.fx, 30, 10f + i * 3f, .6f + i * .3f, .22f, .5f);
            // Damage and knockback are applied before the debuffs, in the same frame and over the
            // same radius.
            Combat.Radial(owner, Pos, R, H(d.dmg * .5f, .35f), 9f);
            DebuffEnemies(Pos, R, Fighter.BuffStat.Move, -.35f, 3f);
            DebuffEnemies(Pos, R, Fighter.BuffStat.Damage, -.2f, 4f);
            Sfx.Play(Snd.Vortex, .7f * MobVol, .55f);
            Fx.Shake(.4f, .25f);
            owner.superArmor = false;
            yield return W(.6f);
        }

        // --- HOWL ----------------------------------------------------------------
        // Buffs every living monster on the boss's own team in range - unlike
        // every other special this one helps the boss's side.
        IEnumerator Howl()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-30, 20, 0), new Vector3(-30, -20, 0), new Vector3(-40, 0, 0), 16);
            yield return W(.35f);
            bool wolfish = d.model == MModel.Wolf;
            Fx.Text(wolfish ? "AUUUU!" : "AVANTE!", Pos + Vector3.up * (owner.cc != null ? owner.cc.height + .6f : 2f * S), d.fx, 1.2f, 1f);
            SupportFx.Ripples(Pos, 10f, d.fx); // visualises the rally radius so the buff reads as an aura, not an invisible stat change
            Sfx.Play(Snd.Wind, .7f * MobVol, wolfish ? .6f : .45f);
            // bosses don't boost other bosses - their stats are already scaled
            foreach (var f in Combat.All)
            {
                // Remote mobs are skipped, so only local monsters receive the buff.
                if (f == null || !f.IsAlive || !f.isMonster || f.remoteMob || f.team != owner.team) continue;
                var fd = f.monsterDef;
                // The owner itself is exempt from this filter, so the howling boss buffs itself
                // too.
                if (f != owner && (f.isBoss || (fd != null && (fd.boss || fd.elite || fd.giant || fd.dungeonBoss || fd.raid)))) continue;
                // The 10 m cut-off matches the ripple radius drawn above.
                if (Combat.Flat(f.transform.position - Pos).magnitude > 10f) continue;
                f.Buff(Fighter.BuffStat.Damage, .2f, 5f);
                f.Buff(Fighter.BuffStat.Move, .2f, 5f);
                SupportFx.BuffMark(f, Fighter.BuffStat.Damage, .2f);
            }
            yield return W(.5f);
        }

        // --- POISON CLOUD --------------------------------------------------------
        // A delayed pool under the player itself - different from ToxicTrail's
        // (a sweep you also walk) because this one commits to where you were
        // at cast time, so moving off is the counter rather than moving
        // through it.
        IEnumerator PoisonCloud()
        {
            var tt = Combat.NearestEnemy(owner, 14f);
            // With no enemy in range the pool lands 5 m ahead of the mob.
            var dest = tt != null ? tt.transform.position : Pos + owner.facing * 5f;
            dest = Combat.ClampToArena(Pos, dest); // can't drop a pool over the wall
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-150, 30, 0), new Vector3(-150, -30, 0), new Vector3(-15, 0, 0), 18);
            float r = 3f * Mathf.Max(1f, S * .6f);
            float a = Wind(.8f);
            Telegraph.Circle(dest, r, a, TC(), owner);
            WarnUp(a, strong: false);
            Fx.MobBurst(Chest, d.fx, 12, 4f, .16f, .6f, -1, .6f);
            Sfx.Play(Snd.Glug, .6f * MobVol, .6f);
            yield return W(a);

            Fx.Spell(10, dest, r, 4.0f, d.fx);
            Sfx.Play(Snd.Poof, .7f * MobVol, .7f);
            // runs on its own rather than inline - the pool should keep going
            // after this cast ends
            RunSide(Lingering(new List<Vector3> { dest }, r, 4f, d.dmg * .22f, -.25f, .6f, d.fx));
            yield return W(.45f);
        }

        // --- GUARD shieldbash ----------------------------------------------------
        // A short Defense buff on the boss itself followed by a shove.
        IEnumerator Guard()
        {
            // The mob may still move at 30% while guarding. Movement drops to zero only for the
            // shove.
            owner.actionMove = .3f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-90, -40, 0), new Vector3(-90, 40, 0), new Vector3(10, 0, 0), 20);
            Fx.Text("DEFESA!", Pos + Vector3.up * (owner.cc != null ? owner.cc.height + .6f : 2f * S), d.fx, 1f, 0.9f);
            owner.Buff(Fighter.BuffStat.Defense, .6f, 2.2f);
            SupportFx.BuffMark(owner, Fighter.BuffStat.Defense, .6f);
            Fx.MobRing(Pos, owner.bodyRadius + .5f, d.fx, 24, .5f, .6f, .2f, 1.6f);
            Sfx.Play(Snd.Counter, .6f * MobVol, .9f);
            // Big mobs hold the guard for a shorter time before shoving.
            yield return W(Big ? 1.2f : 1.5f);

            // quick shove right after the buff - the payoff for having just tanked up
            var dir = LockAim();
            owner.actionMove = 0f;
            float reach = 2.6f * Mathf.Max(1f, S * .8f);
            float a = Wind(.4f);
            Telegraph.Cone(Pos, dir, reach, 110, a, TC(true), owner);
            WarnUp(a);
            yield return W(a);
            owner.Pose(new Vector3(35, 0, 0), new Vector3(35, 0, 0), new Vector3(25, 0, 0), 60);
            owner.Dash(dir * 8f, .12f);
            // Passing a null hit set means this single arc call does its own hit bookkeeping.
            Combat.Arc(owner, Pos, dir, reach, 55, H(d.dmg * 1.3f, .5f, 3f, true), 13f, null, .5f);
            Fx.Impact(Pos + dir * reach * .6f + Vector3.up * (.8f * S), dir, d.fx, 1, 0);
            Sfx.Play(Snd.HeavyHit, .8f * MobVol, .9f);
            owner.superArmor = false;
            yield return W(.55f);
        }

        // --- EYE BEAM ------------------------------------------------------------
        // Aims at the NEAREST ENEMY, not at Aim - on a mob Aim is just wherever it
        // last faced, which doesn't track the player once they move.
        IEnumerator EyeBeam()
        {
            // With no enemy within 15 m, DirTo falls back to Aim.
            var dir = DirTo(Combat.NearestEnemy(owner, 15f));
            owner.facing = dir;
            owner.lockFacing = true;
            owner.actionMove = 0;
            float L = 14f, wd = 1.1f + .2f * S;
            owner.Pose(new Vector3(-90, 20, 0), new Vector3(-90, -20, 0), new Vector3(-10, 0, 0), 18);
            float a = Wind(.75f);
            Telegraph.Line(Pos, dir, L, wd, a, TC(true), owner);
            WarnUp(a);
            Sfx.Play(Snd.UltCharge, .35f * MobVol, 1.5f);
            for (int i = 0; i < 8; i++)
                Fx.Mote(Chest + dir * (.6f * S) + Random.insideUnitSphere * .9f, -Random.insideUnitSphere * 1.5f,
                        Color.white, d.fx, .12f, .5f);
            yield return W(a);

            var start = Chest + dir * (.5f * S);
            Fx.Shot(1, start, dir, L, d.fx, 0.6f + .1f * S, .35f);
            // The hit line starts at Pos while the visible beam starts at the chest. Only the flat
            // geometry decides who is hit.
            Combat.Line(owner, Pos, dir, L, wd * .5f, H(d.dmg * 1.5f, .35f, 0, true), 6f, null);
            Sfx.Play(Snd.Zap, .8f * MobVol, 1.1f);
            Fx.Shake(.2f, .15f);
            yield return W(.6f);
        }
    }
}
