/*
 * Monster skill coroutines that all follow the same shape: freeze the owner's movement, strike a
 * pose, place a telegraph (often with WarnUp), yield W(...) for the wind-up, then apply damage
 * through Combat.Radial, Combat.Arc or Projectile.Spawn with effects and sound, and yield W(...)
 * once more before ending. They share state through owner fields: actionMove, superArmor, invuln
 * and the model root's visibility and scale. Some routines set superArmor and clear it again, and
 * Burrow hides the model and then shows it again. NecroSkill uses NecroPhase and the necroLast
 * field to choose one of the Necro routines by the owner's health, and NecroTargets collects
 * nearby enemies by flat distance.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    public partial class MonsterWeapon : Weapon
    {
        IEnumerator DewSplash()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-150, 30, 0), new Vector3(-150, -30, 0), new Vector3(-15, 0, 0), 18f);
            float wt = Wind(0.6f);
            // The circle uses the same length wt that the coroutine yields below, so the telegraph
            // and the burst should stay in step.
            Telegraph.Circle(Pos, DewR, wt, TC(), owner);
            yield return W(wt);
            owner.Pose(new Vector3(35, 0, 0), new Vector3(35, 0, 0), new Vector3(25, 0, 0), 60f);
            Combat.Radial(owner, Pos, DewR, H(d.dmg * 0.9f, 0.12f), 4f);
            Sfx.Play(Snd.Splash, 0.6f * MobVol, 1.2f);
            yield return W(0.5f);
        }

        IEnumerator Volley(int count, float halfSpread, float mult)
        {
            // The direction is read once, and the telegraph and every shot reuse it, so the fan
            // does not follow targets that move during the wind-up.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-150, 30, 0), new Vector3(-150, -30, 0), new Vector3(-15, 0, 0), 18f);
            Fx.MobBurst(Chest, d.fx, 12, 3f, 0.1f, 0.4f, 0);
            float wt = Wind(0.5f);
            // The range shown is capped at 14. For example, a projSpeed of 10 gives min(14, 10 ×
            // 0.81) = 8.1.
            float range = Mathf.Min(14f, d.projSpeed * 0.9f * 0.9f);
            // A halfSpread of 180 or more means a full ring, so a circle is drawn. Otherwise the
            // cone is drawn 14 degrees wider than the real spread, so halfSpread 30 draws a
            // 74-degree cone.
            if (halfSpread >= 180f) Telegraph.Circle(Pos, range, wt, TC(), owner);
            else Telegraph.Cone(Pos, dir, range, halfSpread * 2f + 14f, wt, TC(), owner);
            WarnUp(wt);
            yield return W(wt);
            for (int i = 0; i < count; i++)
            {
                // This maps i evenly onto the range -1 to 1. With count 3 you get -1, 0 and 1,
                // which gives -30, 0 and 30 degrees when halfSpread is 30. The count == 1 branch
                // avoids dividing by zero.
                float a = count == 1 ? 0f : i / (float)(count - 1) * 2f - 1f;
                Vector3 shoot = Quaternion.Euler(0, a * halfSpread, 0) * dir;
                // In ring mode the fan angle is replaced by even steps. With count 8 the shots go
                // out at 0, 45 and so on up to 315 degrees.
                if (halfSpread >= 180f) shoot = Quaternion.Euler(0, i * 360f / count, 0) * dir;
                Projectile.Spawn(owner, Chest + shoot * 0.6f * S, shoot * d.projSpeed * 0.9f, 0.35f, H(d.dmg * mult), 4f, d.fx, 0.32f, 1.4f);
            }
            Sfx.Play(Snd.Bolt, 0.8f * MobVol, 0.7f);
            yield return W(0.6f);
        }

        IEnumerator Blink()
        {
            Fighter target = Combat.NearestEnemy(owner, 14f);
            // With no enemy within 14, the coroutine yields once and ends without posing or
            // moving.
            if (!target)
            {
                yield return W(0.1f);
                yield break;
            }
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-60, 30, 0), new Vector3(-60, -30, 0), new Vector3(-10, 0, 0), 25f);
            Fx.MobBurst(Chest, d.fx, 10, 3f, 0.1f, 0.35f, 0);
            yield return W(0.3f);
            Vector3 tp = target.transform.position;
            // The owner lands behind the target, opposite the way it faces. If the target's flat
            // facing is shorter than 0.1 (squared 0.01), Vector3.back is used so normalizing a
            // near-zero vector is avoided.
            Vector3 back = Combat.Flat(-target.facing).sqrMagnitude > 0.01f ? Combat.Flat(-target.facing).normalized : Vector3.back;
            // The spot 1.8 behind the target is clamped into the arena with a 0.5 margin, so the
            // teleport can land nearer than 1.8.
            Vector3 dest = Combat.ClampToArena(tp, tp + back * 1.8f, 0.5f);
            Fx.MobBurst(Chest, Color.Lerp(d.fx, Color.black, 0.5f), 16, 4f, 0.14f, 0.4f, -1f);
            owner.Teleport(dest);
            // The owner faces the target's position from before the teleport, and both the cone
            // and the Arc use that direction.
            owner.facing = Combat.Flat(tp - dest).normalized;
            Fx.MobBurst(dest + Vector3.up, d.fx, 16, 4f, 0.12f, 0.4f, -1f);
            Sfx.Play(Snd.Blink, 0.7f * MobVol, 1.1f);
            // Corrupt bosses give a longer warning (0.8 instead of 0.35), and only they call
            // WarnUp.
            float wt = d.corruptBoss ? 0.8f : 0.35f;
            Telegraph.Cone(Pos, owner.facing, 2.4f, 120f, wt, TC(), owner);
            if (d.corruptBoss) WarnUp(wt, true);
            yield return W(wt);
            owner.Pose(new Vector3(35, 0, 0), new Vector3(35, 0, 0), new Vector3(25, 0, 0), 60f);
            Fx.SlashArc(Pos, owner.facing, 1.8f, 140f, d.fx, 1f);
            Combat.Arc(owner, Pos, owner.facing, 2.4f, 65f, H(d.dmg * 1.2f, 0.3f, 0f), 6f);
            yield return W(0.5f);
        }

        IEnumerator Burrow()
        {
            Fighter target = Combat.NearestEnemy(owner, 16f);
            if (!target)
            {
                yield return W(0.1f);
                yield break;
            }
            // The start point is kept for the dirt burst. It is reassigned at the end of the loop
            // so that the eruption happens where the burrow stopped.
            Vector3 at = Pos;
            owner.actionMove = 0f;
            Color dirt = Color.Lerp(d.color, VoxelFactory.Hex("6e5a44"), 0.6f);
            owner.Pose(new Vector3(40, 0, 0), new Vector3(40, 0, 0), new Vector3(60, 0, 0), 20f);
            Fx.MobBurst(at, dirt, 18, 6f, 0.2f, 0.7f, 18f, 1f);
            Sfx.Play(Snd.Land, 0.8f * MobVol, 0.6f);
            // The model is hidden and invuln is set only after this pause. The early exit above
            // leaves both untouched.
            yield return W(0.25f);
            if (owner.model != null) owner.model.root.gameObject.SetActive(false);
            owner.invuln = 2.5f;
            // Because fx starts at 0, the first loop frame emits a dirt puff at once. After that
            // there is one puff every 0.08 seconds.
            float t = 0, fx = 0;
            // Tunnelling lasts at most 1.6 seconds and stops early if the target is destroyed or
            // dies.
            while (t < 1.6f && target && target.IsAlive)
            {
                t += Time.deltaTime;
                fx -= Time.deltaTime;
                // The vector is flattened, so height differences neither slow the chase nor count
                // toward the stopping distance.
                Vector3 to = Combat.Flat(target.transform.position - Pos);
                // The owner moves at most 9 units per second and stops moving inside 0.6. Within
                // 0.8 the loop ends on this frame instead of waiting out the 1.6 seconds.
                if (to.magnitude > 0.6f)
                    owner.Teleport(Pos + to.normalized * Mathf.Min(to.magnitude, 9f * Time.deltaTime));
                if (fx <= 0)
                {
                    fx = 0.08f;
                    Fx.MobBurst(Pos, dirt, 3, 3f, 0.16f, 0.5f, 18f, 0.6f);
                }
                if (to.magnitude < 0.8f) break;
                yield return null;
            }
            at = Pos;
            float wt = d.corruptBoss ? 1.05f : 0.55f;
            Telegraph.Circle(at, 2.4f * S, wt, TC(true), owner);
            WarnUp(wt, true);
            Sfx.Play(Snd.Wind, 0.5f * MobVol, 0.6f);
            yield return W(wt);
            // The model is shown again and invuln is cleared only after the telegraph wait, so the
            // owner stays hidden and invulnerable while its eruption is being telegraphed.
            if (owner.model != null) owner.model.root.gameObject.SetActive(true);
            owner.invuln = 0f;
            owner.Pose(new Vector3(-170, 0, 0), new Vector3(-170, 0, 0), new Vector3(-20, 0, 0), 60f);
            Combat.Radial(owner, at, 2.4f * S, H(d.dmg * 1.5f, 0.6f, 9f, true), 6f);
            Fx.MobBurst(at, dirt, 30, 10f, 0.24f, 0.9f, 20f, 1.5f);
            Fx.MobRing(at, 0.3f, d.fx, 26, 8f, 0.15f, 0.3f, 0.45f);
            Fx.Shake(0.5f, 0.25f);
            Sfx.Play(Snd.HeavyHit, 0.9f * MobVol, 0.6f);
            yield return W(0.7f);
        }

        IEnumerator Web()
        {
            Fighter target = Combat.NearestEnemy(owner, 12f);
            // Without an enemy within 12, the web lands 6 units ahead of the owner's facing, so
            // the skill still fires.
            Vector3 dest = target ? target.transform.position : Pos + owner.facing * 6f;
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-30, 0, 0), new Vector3(-30, 0, 0), new Vector3(-20, 0, 0), 25f);
            // The radius grows with S only past S = 1.25. For example, S = 2 gives 2.6 × 1.6 =
            // 4.16, while any smaller S gives 2.6.
            float r = 2.6f * Mathf.Max(1f, S * 0.8f);
            Telegraph.Circle(dest, r, d.corruptBoss ? 1f : 0.6f, TC(), owner);
            // The circle is shown for longer (1 or 0.6) than this wait. The strand animation below
            // fills the gap before the hit.
            yield return W(d.corruptBoss ? 0.7f : 0.3f);
            Vector3 from = Chest;
            // A strand mote travels along an arc over about ten steps of 0.03 seconds. sin(k·π)
            // lifts it by up to 2.5 at the midpoint.
            for (float k = 0; k < 1f; k += 0.1f)
            {
                Vector3 p = Vector3.Lerp(from, dest, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 2.5f;
                Fx.Mote(p, Vector3.zero, Color.white, d.fx, 0.3f, 0.12f);
                yield return W(0.03f);
            }
            for (int i = 0; i < 8; i++)
            {
                // Eight spokes are spaced 45 degrees apart, each reaching the full radius r.
                float a = i / 8f * Mathf.PI * 2f;
                Fx.Lightning(dest + Vector3.up * 0.06f, dest + new Vector3(Mathf.Cos(a) * r, 0.06f, Mathf.Sin(a) * r), Color.white, 0.05f, 1, 3f);
            }
            Fx.MobRing(dest, r * 0.5f, Color.white, 20, 0f, 0.06f, 0.05f, 3f);
            Fx.MobRing(dest, r, Color.white, 30, 0f, 0.06f, 0.05f, 3f);
            Combat.Radial(owner, dest, r, H(d.dmg * 0.6f, 0.9f, 0f, false));
            // Besides the damage, enemies in the circle get a -0.55 Move debuff that lasts 3.5.
            DebuffEnemies(dest, r, Fighter.BuffStat.Move, -0.55f, 3.5f);
            Sfx.Play(Snd.Splash, 0.6f * MobVol, 1.3f);
            yield return W(0.4f);
        }

        IEnumerator Explode()
        {
            // Unlike Blink and Burrow, this does a null comparison. With no enemy within 10, the
            // fuse never starts.
            if (Combat.NearestEnemy(owner, 10f) == null)
            {
                yield return W(0.1f);
                yield break;
            }
            owner.actionMove = 0f;
            // superArmor is never cleared here, because the routine ends by killing the owner.
            owner.superArmor = true;
            float r = 3.2f * Mathf.Max(1f, S);
            Telegraph.Circle(Pos, r, 1.2f, TC(true), owner);
            WarnUp(1.2f, true);
            Sfx.Play(Snd.Beep, 0.7f * MobVol, 1.4f);
            float t = 0;
            // The original scale is kept so the growth multiplies it instead of compounding. By t
            // = 1.2 the factor is about 1.42, plus a wobble of up to ±0.04.
            Vector3 baseScale = owner.model != null ? owner.model.root.localScale : Vector3.one;
            while (t < 1.2f && owner.IsAlive)
            {
                t += Time.deltaTime;
                if (owner.model != null)
                    owner.model.root.localScale = baseScale * (1f + t * 0.35f + Mathf.Sin(t * 30f) * 0.04f);
                if (Random.value < 0.3f) Fx.Sparks(Chest, Vector3.up, d.fx, 2, 6f, 1f, 0.2f);
                yield return null;
            }
            // If the owner was killed during the fuse, there is no blast.
            if (!owner.IsAlive) yield break;
            Combat.Radial(owner, Pos, r, H(d.dmg * 1.6f, 0.5f, 6f, true), 12f);
            Fx.MobBurst(Chest, d.fx, 36, 12f, 0.2f, 0.7f, 6f, 1.2f, C("3a2a2a"));
            Fx.MobRing(Pos, 0.3f, d.fx, 30, 11f, 0.15f, 0.25f, 0.45f);
            Fx.MobGround(Pos, r, d.fx, 2.5f, 1);
            Fx.Shake(0.5f, 0.25f);
            Sfx.Play(Snd.Explosion, 0.9f * MobVol, 1.1f);
            // The exploding monster takes true damage of hp + 1 on itself.
            owner.TakeTrueDamage(owner.hp + 1f, null, d.fx, false);
        }

        IEnumerator Mend()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-170, 0, 0), new Vector3(-60, 0, 0), new Vector3(-10, 0, 0), 25f);
            yield return W(0.45f);
            SupportFx.Ripples(Pos, 9f, d.fx);
            foreach (Fighter f in Combat.All)
            {
                // The heal reaches only living local monsters on the owner's team. No check
                // excludes the owner itself.
                if (f == null || !f.IsAlive || !f.isMonster || f.remoteMob || f.team != owner.team) continue;
                MonsterDef o = f.monsterDef;
                // Bosses, elites, giants, dungeon bosses, dungeon elites and raid monsters are
                // skipped, so Mend supports only ordinary mobs.
                if (f.isBoss || o != null && (o.boss || o.elite || o.giant || o.dungeonBoss || o.dungeonElite || o.raid)) continue;
                // The 9-unit range is flat distance and matches the ripple radius above.
                if (Combat.Flat(f.transform.position - Pos).magnitude > 9f) continue;
                // Each ally in range gets a quarter of its max HP back, plus a 0.25 Defense buff
                // for 5.
                f.Heal(f.maxHp * 0.25f);
                f.Buff(Fighter.BuffStat.Defense, 0.25f, 5f);
                SupportFx.HealMark(f, d.fx);
            }
            Sfx.Play(Snd.Rune, 0.6f * MobVol, 1.3f);
            yield return W(0.5f);
        }

        IEnumerator Breath()
        {
            // This direction drives only the telegraph and the charge motes. The waves below read
            // Aim again each time, so the breath can turn after the warning.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-40, 0, 0), new Vector3(-40, 0, 0), new Vector3(-25, 0, 0), 14f);
            Fx.Text("SOPRO DO TROVÃO", Pos + Vector3.up * 6f, d.fx, 1.3f, 0.9f);
            Sfx.Play(Snd.UltCharge, 0.8f * MobVol, 0.8f);
            // Twenty motes drift backward from the mouth as the charge-up.
            for (int i = 0; i < 20; i++)
                Fx.Mote(MouthPos + Random.insideUnitSphere, -dir * 2f, Color.white, d.fx, 0.15f, 0.5f, 0);
            Telegraph.Cone(Pos, dir, 20f, 62f, 0.95f, TC(true), owner);
            WarnUp(0.95f, true);
            yield return W(0.95f);
            owner.Pose(new Vector3(-20, 0, 0), new Vector3(-20, 0, 0), new Vector3(20, 0, 0), 40f);
            // The attack fires four waves of seven projectiles, 28 in total. Each one gets a
            // random yaw of up to 28 degrees and a speed from 16 to 22.
            for (int wave = 0; wave < 4; wave++)
            {
                Vector3 a = Aim;
                for (int i = 0; i < 7; i++)
                {
                    Vector3 v = Quaternion.Euler(0, Random.Range(-28f, 28f), 0) * a;
                    Projectile.Spawn(owner, MouthPos, v * Random.Range(16f, 22f), 0.45f, H(d.dmg * 0.45f, 0.15f, 0f, false), 5f, d.fx, 0.45f, 1.2f);
                }
                Fx.Lightning(MouthPos, MouthPos + a * 10f + Random.insideUnitSphere * 2f, d.fx, 0.15f, 8, 0.15f);
                Sfx.Play(Snd.Zap, 0.8f * MobVol, 0.9f);
                Fx.Shake(0.25f, 0.15f);
                yield return W(0.28f);
            }
            yield return W(0.5f);
        }

        /// <summary>
        /// The mouth point sits 1.44·S forward and 1.6·S up. At S = 1 that is 1.44 ahead and 1.6
        /// above Pos.
        /// </summary>
        Vector3 MouthPos => Pos + owner.facing * (2.4f * S * 0.6f) + Vector3.up * (1.6f * S);

        IEnumerator Strikes()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-30, 0, 0), 14f);
            Fx.Text("CHUVA DE RAIOS", Pos + Vector3.up * 6f, d.fx, 1.3f, 0.9f);
            Sfx.Play(Snd.Thunder, 0.7f * MobVol, 1.2f);
            var points = new System.Collections.Generic.List<Vector3>();
            // Every enemy within 32 (full 3D distance, not flattened) gets a bolt on its current
            // position. Those bolts do not follow the enemy once it moves.
            foreach (Fighter f in Combat.Enemies(owner))
            {
                Vector3 to = f.transform.position - Pos;
                if (to.magnitude < 32f) points.Add(f.transform.position);
            }
            // Five extra random points within 12 are added. They are snapped to terrain height
            // only when GroundAt is set.
            for (int i = 0; i < 5; i++)
            {
                Vector2 r = Random.insideUnitCircle * 12f;
                Vector3 p = Pos + new Vector3(r.x, 0, r.y);
                if (GameBounds.GroundAt != null) p.y = GameBounds.GroundAt(p.x, p.z);
                points.Add(p);
            }
            foreach (Vector3 p in points)
                Telegraph.Circle(p, 2.5f, 1.1f, TC(), owner);
            WarnUp(1.1f, true);
            yield return W(1.1f);
            // All bolts land together after the single shared wait, one Radial per point. Enemies
            // standing in overlapping circles can be hit more than once.
            foreach (Vector3 p in points)
            {
                Fx.Lightning(p + Vector3.up * 22f, p, d.fx, 0.3f, 10, 0.3f);
                Fx.MobRing(p, 0.2f, d.fx, 20, 8f, 0.2f, 0.2f, 0.4f);
                Fx.MobBurst(p, d.fx, 10, 8f, 0.12f, 0.4f, 14f, 0.6f);
                Combat.Radial(owner, p, 2.5f, H(d.dmg * 1.1f, 0.5f, 5f, true), 8f);
            }
            Sfx.Play(Snd.Zap, 1f * MobVol, 0.8f);
            Sfx.Play(Snd.Explosion, 0.8f * MobVol, 1.1f);
            Fx.Shake(0.6f, 0.3f);
            Fx.Flash(d.fx, 0.25f);
            yield return W(0.6f);
        }

        IEnumerator WingSlam()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            // The radius grows past 7 only when S is over 2.4, so S = 4.8 gives 14. Giants are
            // capped at 6.5 even at small S.
            float radius = Mathf.Min(7f * Mathf.Max(1f, S / 2.4f), d.giant ? 6.5f : 99f);
            owner.Pose(new Vector3(-160, 0, 0), new Vector3(-160, 0, 0), new Vector3(-30, 0, 0), 12f);
            Telegraph.Circle(Pos, radius, 1f, TC(true), owner);
            WarnUp(1.0f, true);
            yield return W(1.0f);
            owner.Pose(new Vector3(20, 0, 0), new Vector3(20, 0, 0), new Vector3(35, 0, 0), 60f);
            // Giants get less of a push (4 instead of 8) and a lower final argument (10 instead of
            // 18), and they recover longer afterward.
            Combat.Radial(owner, Pos, radius, H(d.dmg * 1.3f, 0.6f, d.giant ? 4f : 8f, true), d.giant ? 10f : 18f);
            for (int i = 0; i < 3; i++)
                Fx.MobRing(Pos, 0.5f + i * 0.6f, i == 1 ? Color.white : d.fx, 48, 14f + i * 3f, 0.2f + i * 0.2f, 0.3f, 0.6f);
            Fx.MobBurst(Pos, C("4a4660"), 30, 12f, 0.25f, 1f, 22f, 1.2f);
            Fx.Shake(0.9f, 0.35f);
            Sfx.Play(Snd.WallSlam, 1f * MobVol, 0.7f);
            // superArmor is cleared right after the hit, before the recovery wait.
            owner.superArmor = false;
            yield return W(d.giant ? 1.5f : 0.8f);
        }

        IEnumerator DragonStorm()
        {
            owner.actionMove = 0f;
            // Each of the six waves gathers enemy positions again (within 30) and adds four random
            // points within 14. Targets are therefore tracked wave by wave, unlike Strikes.
            for (int wave = 0; wave < 6; wave++)
            {
                var points = new System.Collections.Generic.List<Vector3>();
                foreach (Fighter f in Combat.Enemies(owner))
                {
                    Vector3 to = f.transform.position - Pos;
                    if (to.magnitude < 30f) points.Add(f.transform.position);
                }
                for (int i = 0; i < 4; i++)
                {
                    Vector2 r = Random.insideUnitCircle * 14f;
                    Vector3 p = Pos + new Vector3(r.x, 0, r.y);
                    if (GameBounds.GroundAt != null) p.y = GameBounds.GroundAt(p.x, p.z);
                    points.Add(p);
                }
                foreach (Vector3 p in points)
                    Telegraph.Circle(p, 2.3f, 0.7f, TC(), owner);
                yield return W(0.7f);
                foreach (Vector3 p in points)
                {
                    Fx.Lightning(p + Vector3.up * 25f, p, d.fx, 0.35f, 10, 0.25f);
                    Combat.Radial(owner, p, 2.3f, H(d.dmg * 0.9f, 0.4f, 4f, true), 7f);
                }
                Sfx.Play(Snd.Zap, 1f * MobVol, Random.Range(0.8f, 1.1f));
                Fx.Shake(0.4f, 0.2f);
            }
            // The storm ends with a 10-radius blast around the owner. Unlike WingSlam, this
            // routine never sets superArmor.
            Telegraph.Circle(Pos, 10f, 1f, TC(true), owner);
            WarnUp(1.0f, true);
            yield return W(1.0f);
            Combat.Radial(owner, Pos, 10f, H(d.dmg * 1.8f, 0.8f, 9f, true), 22f);
            for (int i = 0; i < 4; i++)
                Fx.MobRing(Pos, 0.5f + i * 0.5f, i % 2 == 0 ? d.fx : Color.white, 56, 16f + i * 4f, 0.2f + i * 0.3f, 0.3f, 0.7f);
            Fx.Flash(d.fx, 0.6f);
            Fx.Shake(1.2f, 0.5f);
            Sfx.Play(Snd.UltBoom, 1f * MobVol, 0.8f, 0f);
            yield return W(0.8f);
        }

        /// <summary>
        /// C is a short alias for VoxelFactory.Hex.
        /// </summary>
        static Color C(string h) => VoxelFactory.Hex(h);
        /// <summary>
        /// This overload builds an RGB colour, and Color keeps alpha at 1.
        /// </summary>
        static Color C(float r, float g, float b) => new Color(r, g, b);

        // --- Necrômante / Rei do Inverno: invocação ------------------------
        IEnumerator RaiseDead()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-170, 25, 0), new Vector3(-170, -25, 0), new Vector3(-14, 0, 0), 12f);
            // HP is sampled once. The fraction decides how many spawn points there are and is also
            // passed to RaidSummon.
            float frac = owner.HpFrac;
            // Lower HP gives more summons. A Necromancer gets 4, 7 or 10 at thresholds 0.7 and
            // 0.35, and other models get 3, 5 or 7 at 0.6 and 0.3. For example, a Necromancer at
            // 0.5 HP gets 7.
            int count = d.model == MModel.Necromancer
                ? (frac > 0.7f ? 4 : frac > 0.35f ? 7 : 10)
                : (frac > 0.6f ? 3 : frac > 0.3f ? 5 : 7);
            Fx.Text(d.model == MModel.FrostKing ? "LEVANTEM-SE, FILHOS DO INVERNO!" : "ERGAM-SE, SERVOS!",
                Pos + Vector3.up * (2.8f * S), d.fx, 1.5f, 1.4f);
            Sfx.Play(Snd.UltCharge, 0.8f * MobVol, 0.55f);
            var points = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                // The points are spread evenly around the owner with up to 0.6 rad of random
                // jitter. A Necromancer spreads them 8 to 18 away, other models 4.5 to 8.5.
                float a = i / (float)count * Mathf.PI * 2f + Random.value * 0.6f;
                float rr = d.model == MModel.Necromancer ? Random.Range(8f, 18f) : Random.Range(4.5f, 8.5f);
                // Each point is clamped into the arena, so points near a wall can end up closer
                // than the rolled radius.
                Vector3 p = Combat.ClampToArena(Pos, Pos + new Vector3(Mathf.Cos(a) * rr, 0, Mathf.Sin(a) * rr), 0.5f);
                points.Add(p);
                Telegraph.Circle(p, 1.4f, 1.4f, Telegraph.Soft, owner);
                Fx.MobRing(p, 1.2f, d.fx, 18, 0.5f, 0.12f, 0.2f, 1.4f);
            }
            yield return W(1.4f);
            foreach (var p in points)
            {
                Fx.Pillar(p, d.fx, 4.5f, 0.7f, 0.7f);
                Fx.MobBurst(p, d.model == MModel.FrostKing ? C("9AD2F2") : C("5b7a4e"), 10, 5f, 0.12f, 0.6f, 12f, 1.2f);
                if (d.model == MModel.FrostKing) Fx.Impact(p, Vector3.forward, d.fx, 1f, 2);
            }
            Sfx.Play(Snd.Rune, 0.9f * MobVol, 0.6f);
            Fx.Shake(0.35f, 0.2f);
            // If WorldMode.I is null, no summon is made, but the telegraphs, pillars and sounds
            // still play.
            WorldMode.I?.RaidSummon(owner, points, frac);
            owner.superArmor = false;
            yield return W(0.7f);
        }

        // --- Necrômante / Rei do Inverno: Ceifa (varredura ampla) ----------
        IEnumerator Reap()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            // The radius scales with S but is capped at 8. S = 3 would give 10.2 and becomes 8.
            float R = Mathf.Min(3.4f * S, 8f);
            owner.Pose(new Vector3(-100, 80, 0), new Vector3(-60, -40, 0), new Vector3(-10, 60, 0), 12f);
            Fx.Text("CEIFA DAS ALMAS", Pos + Vector3.up * (2.8f * S), d.fx, 1.3f, 1f);
            float wt = Wind(1f);
            Telegraph.Circle(Pos, R, wt, TC(true), owner);
            WarnUp(wt, true);
            yield return W(wt);
            // Two full-circle sweeps follow each other. The second flips the spin pose and the
            // slash-arc flag, and each sweep does its own Radial hit.
            for (int k = 0; k < 2; k++)
            {
                owner.Pose(new Vector3(-90, -80, 0), new Vector3(-40, 40, 0), new Vector3(0, k == 0 ? -70 : 70, 0), 55f);
                Fx.SlashArc(Pos, owner.facing, R * 0.92f, 360f, d.fx, 1.2f * S, k == 1, 0.16f, 0f);
                Fx.MobRing(Pos, R * 0.9f, d.fx, 40, 3f, 0.3f, 0.3f, 0.45f);
                Combat.Radial(owner, Pos, R, H(d.dmg * 1.45f, 0.35f, 3.5f, true), 12f);
                Sfx.Play(Snd.HeavySwing, 1f * MobVol, 0.6f + k * 0.1f);
                Fx.Shake(0.4f, 0.2f);
                yield return W(0.38f);
            }
            owner.superArmor = false;
            yield return W(0.8f);
        }

        /// <summary>
        /// The phase comes from the HP fraction: above 0.7 is 1, above 0.35 is 2, above 0.15 is 3,
        /// and otherwise 4. At 0.2 HP it is phase 3. With no owner it falls back to phase 1.
        /// </summary>
        int NecroPhase => owner == null ? 1 : owner.HpFrac > 0.7f ? 1 : owner.HpFrac > 0.35f ? 2 : owner.HpFrac > 0.15f ? 3 : 4;

        // --- Necrômante: escolhe a habilidade por fase, evitando repetir a última
        IEnumerator NecroSkill()
        {
            // There is no yield in this method, so it runs as a plain call. The pick and the
            // necroLast update happen when it is called, and the chosen coroutine is what gets
            // returned.
            int ph = NecroPhase;
            // Each phase has its own pool of skill codes. An entry listed twice, like 12 in phase
            // 3, is twice as likely. Code 1 (SoulVolley) appears only in phase 1.
            int[] pool = ph switch
            {
                2 => new[] { 0, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 },
                3 => new[] { 2, 3, 4, 5, 6, 7, 8, 10, 11, 12, 12 },
                4 => new[] { 7, 8, 11, 6, 9, 12, 2, 10 },
                _ => new[] { 0, 1, 2, 3, 4, 7, 9 },
            };
            int pick = pool[Random.Range(0, pool.Length)];
            // The pick is rerolled up to four times to avoid repeating necroLast. A repeat is
            // still possible, and in a pool with one distinct value it always happens.
            for (int tries = 0; tries < 4 && pick == necroLast; tries++)
                pick = pool[Random.Range(0, pool.Length)];
            necroLast = pick;
            switch (pick)
            {
                case 0: return Reap();
                case 1: return SoulVolley();
                case 2: return NecroChains(ph);
                case 3: return NecroLines(ph);
                case 4: return NecroCurse(ph);
                case 5: return NecroFear(ph);
                case 7: return NecroSweep(ph);
                case 8: return NecroDeathRay(ph);
                case 9: return NecroGraveyard(ph);
                case 10: return NecroBoneWalls(ph);
                case 11: return NecroTether(ph);
                case 12: return NecroClones(ph);
                // Any code without its own case, including 6 from the pools, falls through to
                // NecroGates.
                default: return NecroGates(ph);
            }
        }

        System.Collections.Generic.List<Fighter> NecroTargets(float r)
        {
            var l = new System.Collections.Generic.List<Fighter>();
            foreach (Fighter f in Combat.Enemies(owner))
                if (f != null && f.IsAlive && Combat.Flat(f.transform.position - Pos).magnitude < r) l.Add(f);
            return l;
        }
    }
}
