/*
 * Coroutines for a monster's boss attacks, in two groups. Each Mech attack announces itself with
 * MechCast, draws Telegraph shapes for a wind-up from MechT, waits, applies hits and effects, and
 * finishes with MechEnd and a 0.8 s pause; ColPhase 3 adds waves or steps. The frost attacks steer
 * the owner directly through Pose, Dash, superArmor and actionMove, using Wind and WarnUp for
 * their warnings. FrostSkill picks one of the frost attacks by the HP-based FrostPhase and stores
 * the pick in frostLast to avoid repeats. The returned coroutines must be run by the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Arma de MOBS (implementa os ataques reais).</summary>
    public partial class MonsterWeapon : Weapon
    {
        // 1) Muralhas sísmicas — faixas alternadas em ondas; troque de corredor
        IEnumerator MechSeismicWalls()
        {
            // The phase is read once, so the wave count stays fixed even if ColPhase changes while
            // the attack runs.
            int ph = ColPhase;
            Vector3 aim = LockAim();
            // Horizontal axis perpendicular to the aim; the lanes are spread along it.
            Vector3 side = Vector3.Cross(Vector3.up, aim).normalized;
            // a is the first wave's wind-up and b the wind-up of each later wave.
            float a = MechT(2.8f);
            float b = MechT(2.0f);
            MechCast("MURALHAS SÍSMICAS", "fique no corredor livre  →  depois troque!", a + b);
            int waves = ph == 3 ? 3 : 2;
            for (int w = 0; w < waves; w++)
            {
                // The centre is re-read each wave, so the lanes follow the boss's current
                // position.
                Vector3 c = GPos; float tele = w == 0 ? a : b;
                var lanes = new List<Vector3>();
                // Of the nine offsets k = -4..4, only those with k + w even are kept. Wave 0 gets
                // lanes at -24, -12, 0, 12 and 24, and wave 1 gets -18, -6, 6 and 18. Each 6-wide
                // lane fills the gap left by the other wave, which forces the switch of corridor.
                // Each lane starts 35 behind the centre and runs 70, so it is centred on the boss.
                for (int k = -4; k <= 4; k++) if ((k + w) % 2 == 0) lanes.Add(c + side * (k * 6f) - aim * 35f);
                foreach (var p in lanes) Telegraph.Line(p, aim, 70f, 6f, tele, TC(true), owner);
                yield return W(tele);
                foreach (var p in lanes)
                {
                    HitLine(p, aim, 70f, 6f, 0.9f);
                    // i = 1..5 puts bursts at 70·i/6 along the lane (about 11.7, 23.3, 35, 46.7
                    // and 58.3), so none lands on either end.
                    for (int i = 1; i < 6; i++) MechBoom(p + aim * (70f * i / 6f), 3.2f, false);
                }
                Fx.Shake(1.1f, 0.45f);
                Sfx.Play(Snd.WallSlam, 1f * MobVol, 0.45f, 0.06f);
                Sfx.Play(Snd.Land, 1f * MobVol, 0.5f, 0.06f);
            }
            MechEnd();
            yield return W(0.8f);
        }

        // 2) Olho do furacão — anel externo + cruz de vento
        IEnumerator MechHurricaneEye()
        {
            int ph = ColPhase;
            float r0 = owner.bodyRadius;
            // The safe zone is the band from the body edge out to 5.5 beyond it; the ring covers
            // everything from there to 46.
            float inner = r0 + 5.5f, outer = 46f;
            float a = MechT(2.8f);
            float b = MechT(2.2f);
            MechCast("OLHO DO FURACÃO", "entre no olho (perto)  →  fuja da cruz de vento", a + b);
            // The donut uses this centre; the crosses below re-read GPos each time.
            Vector3 c = GPos;
            Telegraph.Ring(c, outer, inner, a, TC(true), owner);
            Fx.Text("PERTO!", c + Vector3.up * (1.6f * S), Color.white, 2f, a);
            Sfx.Play(Snd.Wind, 1f * MobVol, 0.6f, 0.06f);
            yield return W(a);
            HitDonut(c, inner, outer, 1f);
            DonutFx(c, inner, outer);
            Fx.Shake(0.9f, 0.4f);
            Sfx.Play(Snd.Wind, 1f * MobVol, 0.45f, 0.06f);
            int crosses = ph == 3 ? 2 : 1;
            // Random.Range with ints excludes the upper bound, so the start angle is 0 or 45.
            float startA = Random.Range(0, 2) * 45f;
            for (int i = 0; i < crosses; i++)
            {
                c = GPos;
                // In phase 3 the second cross is turned 45° from the first, so orthogonal and
                // diagonal crosses alternate.
                float ang = startA + i * 45f;
                for (int s = 0; s < 2; s++)
                    Telegraph.Line(c - (Quaternion.Euler(0, ang + s * 90f, 0) * Vector3.forward) * 48f,
                        Quaternion.Euler(0, ang + s * 90f, 0) * Vector3.forward, 96f, 6f, b, TC(true), owner);
                yield return W(b);
                for (int s = 0; s < 2; s++)
                {
                    Vector3 dd = Quaternion.Euler(0, ang + s * 90f, 0) * Vector3.forward;
                    HitLine(c - dd * 48f, dd, 96f, 6f, 1f);
                    // Two visual streaks run from opposite ends of the same line.
                    Fx.Shot(0, c - dd * 48f, dd, 96f, d.fx, 2.2f, 0.45f);
                    Fx.Shot(0, c + dd * 48f, -dd, 96f, Color.white, 1.4f, 0.45f);
                }
                MechBoom(c, 8f, true);
                Fx.Shake(1f, 0.4f);
                Sfx.Play(Snd.Wind, 1f * MobVol, 0.8f, 0.06f);
                Sfx.Play(Snd.UltBoom, 0.8f * MobVol, 0.7f, 0.06f);
            }
            MechEnd();
            yield return W(0.8f);
        }

        // 3) Lâminas de vento — cones de 120° que alternam de lado em sequência
        IEnumerator MechWindBlades()
        {
            int ph = ColPhase;
            Vector3 dir = LockAim();
            float R = 40f;
            float a = MechT(2.4f);
            float b = MechT(1.5f);
            // Only the first wind-up is announced here, since the later cones follow on a shorter
            // timer.
            MechCast("LÂMINAS DE VENTO", "corra para onde o vento já passou!", a);
            float side = Random.value < 0.5f ? 1f : -1f;
            int steps = ph == 3 ? 4 : 3;
            for (int i = 0; i < steps; i++)
            {
                // Step 0 hits along the locked aim, and later steps alternate between +120° and
                // -120° times side. For example, side = 1 gives 0, 120, -120, 120. Three 120°
                // cones cover the full circle, so the cone just fired is the safe spot for the
                // next one.
                float ya = i == 0 ? 0f : (i % 2 == 1 ? 120f : -120f) * side;
                Vector3 dd = Quaternion.Euler(0, ya, 0) * dir;
                Vector3 c = GPos;
                float tele = i == 0 ? a : b;
                Telegraph.Cone(c, dd, R, 120f, tele, TC(true), owner);
                yield return W(tele);
                // The cone centre is captured before the wait, so the hit lands where it was
                // telegraphed even if the boss moves.
                Combat.Arc(owner, c, dd, R, 60f, H(MechDmg * 0.9f, 0.5f, 5f), 18f, null, 0.5f);
                Fx.SlashArc(c, dd, R * 0.7f, 120f, Color.white, 1.4f, i % 2 == 0, 0.3f, 0.2f);
                Fx.SlashArc(c, dd, R * 0.55f, 110f, d.fx, 1.2f, i % 2 == 0, 0.45f, 0.2f);
                // Four streaks fan out at -37.5°, -12.5°, 12.5° and 37.5° around the cone's axis.
                for (int g = 0; g < 4; g++) Fx.Shot(0, c, Quaternion.Euler(0, (g - 1.5f) * 25f, 0) * dd, R, d.fx, 1.6f, 0.35f);
                Fx.Shake(0.8f, 0.3f);
                // Pitch rises by 0.08 per step to build tension across the sequence.
                Sfx.Play(Snd.Wind, 1f * MobVol, 0.7f + i * 0.08f, 0.06f);
            }
            MechEnd();
            yield return W(0.8f);
        }

        // 4) Golpe partido — cone de 180° que alterna frente/costas
        IEnumerator MechSplitStrike()
        {
            int ph = ColPhase;
            Vector3 dir = LockAim();
            float R = 42f;
            float a = MechT(2.7f);
            float b = MechT(2.0f);
            MechCast("GOLPE PARTIDO", "vá para as costas dele  →  depois para a frente", a + b);
            int steps = ph == 3 ? 3 : 2;
            for (int i = 0; i < steps; i++)
            {
                // Even steps strike forward along the locked aim and odd steps strike behind, so
                // phase 3 goes front, back, front.
                Vector3 dd = (i % 2 == 0) ? dir : -dir;
                Vector3 c = GPos;
                float tele = i == 0 ? a : b;
                Telegraph.Cone(c, dd, R, 180f, tele, TC(true), owner);
                // Turns the boss toward the cone it is about to swing.
                owner.facing = dd;
                yield return W(tele);
                Combat.Arc(owner, c, dd, R, 90f, H(MechDmg, 0.55f, 6f), 20f, null, 0.5f);
                // Seven bursts span -78° to 78° in 26° steps, at 55% of the radius.
                for (int g = -3; g <= 3; g++) MechBoom(c + Quaternion.Euler(0, g * 26f, 0) * dd * (R * 0.55f), 5f, false);
                MechBoom(c + dd * 6f, 9f, true);
                Fx.Shake(1.3f, 0.5f);
                Sfx.Play(Snd.HeavyHit, 1f * MobVol, 0.45f, 0.06f);
                Sfx.Play(Snd.UltBoom, 0.9f * MobVol, 0.55f, 0.06f);
            }
            MechEnd();
            yield return W(0.8f);
        }

        // 5) Forja do abismo — estouro central + minas espalhadas
        IEnumerator MechAbyssForge()
        {
            int ph = ColPhase;
            float r0 = owner.bodyRadius;
            // The blast radius grows with the body, reaching 12 beyond its edge.
            float R = r0 + 12f;
            float a = MechT(2.6f);
            float b = MechT(2.0f);
            MechCast("FORJA DO ABISMO", "saia de perto  →  depois espalhe-se", a + b);
            Vector3 c = GPos;
            Telegraph.Circle(c, R, a, TC(true), owner);
            Fx.Text("LONGE!", c + Vector3.up * (1.6f * S), d.fx, 2f, a);
            yield return W(a);
            HitCircle(c, R, 1f, 20f, null);
            MechBoom(c, R, true);
            // Ten bursts every 36° on a ring at 70% of the blast radius.
            for (int i = 0; i < 10; i++) MechBoom(c + Quaternion.Euler(0, i * 36f, 0) * Vector3.forward * (R * 0.7f), 4f, false);
            Fx.Shake(1.2f, 0.45f);
            Sfx.Play(Snd.UltBoom, 1f * MobVol, 0.5f, 0.06f);
            int waves = ph == 3 ? 2 : 1;
            for (int w = 0; w < waves; w++)
            {
                // The mine count grows with phase: 6 in phase 1, 8 in phase 2 and 10 in phase 3,
                // where there are two waves.
                List<Vector3> pts = ColPoints(4 + ph * 2, 30f, 70f);
                foreach (var pz in pts) Telegraph.Circle(pz, 6.5f, b, TC(true), owner);
                yield return W(b);
                // Each mine hits and bursts with the same 6.5 radius as its telegraph.
                foreach (var pz in pts) { HitCircle(pz, 6.5f, 0.85f, 10f, null); MechBoom(pz, 6.5f, false); }
                Fx.Shake(0.9f, 0.35f);
                Sfx.Play(Snd.Explosion, 1f * MobVol, 0.65f, 0.06f);
            }
            MechEnd();
            yield return W(0.8f);
        }

        // 6) Constelação — estrelas estouram uma a uma, depois raios entre elas
        IEnumerator MechConstellation()
        {
            int ph = ColPhase;
            int n = ph == 3 ? 8 : 6;
            float ring = 20f, starR = 6f;
            float tele = MechT(2.6f);
            float step = ph == 3 ? 0.3f : 0.4f;
            float last = MechT(1.8f);
            // The announced duration covers the first wind-up, n staggered star bursts and the
            // line wind-up.
            MechCast("CONSTELAÇÃO", "fuja das estrelas  →  depois das linhas entre elas", tele + n * step + last);
            Vector3 c = GPos;
            float rot = Random.Range(0f, 360f);
            var stars = new List<Vector3>();
            for (int i = 0; i < n; i++)
            {
                Vector3 dd = Quaternion.Euler(0, rot + i * (360f / n), 0) * Vector3.forward;
                // Odd-indexed stars sit 6 further out (radius 26 instead of 20), making a zigzag
                // ring.
                Vector3 p = c + dd * (ring + (i % 2) * 6f);
                // Each star is moved to the ground height at its own x and z.
                p = new Vector3(p.x, GroundY(p), p.z);
                stars.Add(p);
                // Star i explodes at tele + i·step, because the burst loop below waits step after
                // each star. Its telegraph is given exactly that duration, so each warning ends
                // when its star bursts.
                Telegraph.Circle(p, starR, tele + i * step, TC(true), owner);
                Fx.Magic(1, p, Vector3.forward, starR * 0.8f, tele + i * step, Color.Lerp(d.fx, Color.white, 0.4f));
            }
            yield return W(tele);
            for (int i = 0; i < n; i++)
            {
                HitCircle(stars[i], starR, 0.9f, 10f, null);
                MechBoom(stars[i], starR, true);
                Sfx.Play(Snd.Explosion, 0.8f * MobVol, 0.8f + i * 0.04f, 0.06f);
                // This wait also runs after the last star, matching the n·step in the cast
                // duration.
                yield return W(step);
            }
            for (int i = 0; i < n; i++)
            {
                // The modulo wraps the last star to the first, so the lines close the polygon: n
                // stars give n segments.
                Vector3 a = stars[i], b = stars[(i + 1) % n];
                Vector3 fl = Combat.Flat(b - a);
                // The telegraph and the HitLine below use the same start, direction, length and
                // 4.5 width, so the warning matches the damage area.
                Telegraph.Line(a, fl.normalized, fl.magnitude, 4.5f, last, TC(true), owner);
            }
            yield return W(last);
            for (int i = 0; i < n; i++)
            {
                Vector3 a = stars[i], b = stars[(i + 1) % n];
                Vector3 fl = Combat.Flat(b - a);
                HitLine(a, fl.normalized, fl.magnitude, 4.5f, 0.9f);
                Fx.Lightning(a + Vector3.up, b + Vector3.up, Color.white, 0.25f, 4, 0.4f);
                Fx.Lightning(a + Vector3.up * 1.2f, b + Vector3.up * 1.2f, d.fx, 0.6f, 6, 0.5f);
            }
            Fx.Shake(1.2f, 0.5f);
            Sfx.Play(Snd.Thunder, 1f * MobVol, 0.7f, 0.06f);
            MechEnd();
            yield return W(0.8f);
        }

        // 7) Colapso estelar — alterna longe/perto
        IEnumerator MechStellarCollapse()
        {
            int ph = ColPhase;
            float r0 = owner.bodyRadius;
            float R = r0 + 13f;
            float inner = r0 + 5f, outer = 46f;
            float a = MechT(2.7f);
            float b = MechT(2.1f);
            // Phase 3 adds a third step, so the hint gains a final "longe" and the duration a +
            // 2b.
            MechCast("COLAPSO ESTELAR", "longe  →  perto" + (ph == 3 ? "  →  longe" : ""), a + b * (ph == 3 ? 2 : 1));
            int steps = ph == 3 ? 3 : 2;
            for (int i = 0; i < steps; i++)
            {
                // Even steps are a filled circle (get away) and odd steps a donut (get close), so
                // phase 3 runs circle, donut, circle.
                bool donut = i % 2 == 1;
                float tele = i == 0 ? a : b;
                Vector3 c = GPos;
                if (donut) Telegraph.Ring(c, outer, inner, tele, TC(true), owner);
                else Telegraph.Circle(c, R, tele, TC(true), owner);
                Fx.Text(donut ? "PERTO!" : "LONGE!", c + Vector3.up * (1.6f * S), donut ? Color.white : d.fx, 2f, tele);
                yield return W(tele);
                if (donut)
                {
                    HitDonut(c, inner, outer, 1f);
                    DonutFx(c, inner, outer);
                }
                else
                {
                    HitCircle(c, R, 1f, 18f, null);
                    MechBoom(c, R, true);
                    // Eight small bursts are offset by 22° from the 45° grid, at 60% of the
                    // radius.
                    for (int j = 0; j < 8; j++) MechBoom(c + Quaternion.Euler(0, j * 45f + 22f, 0) * Vector3.forward * (R * 0.6f), 4f, false);
                }
                Fx.Shake(1.2f, 0.45f);
                Sfx.Play(Snd.UltBoom, 1f * MobVol, donut ? 0.45f : 0.6f, 0.06f);
            }
            MechEnd();
            yield return W(0.8f);
        }

        /// <summary>
        /// Shared spike hit for IceHop and IcicleRain. The visual size is 55% of the radius,
        /// clamped to 0.6..2.6 (radius 2.3 gives about 1.27). Damage is d.dmg scaled by mult.
        /// </summary>
        void IceSpikesAt(Vector3 p, float radius, float mult)
        {
            Fx.Impact(p, owner.facing, d.fx, Mathf.Clamp(radius * 0.55f, 0.6f, 2.6f), 2);
            Fx.MobBurst(p, IceWhite, 8, 6f, 0.12f, 0.5f, 14f);
            Combat.Radial(owner, p, radius, H(d.dmg * mult, 0.35f, 4f), 9f);
        }

        /// <summary>Três rasgos com investida — estilo garra.</summary>
        IEnumerator ClawFrenzy()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-120f, 40f, 0f), new Vector3(-120f, -40f, 0f), new Vector3(-15f, 0f, 0f), 18);
            float tele = Wind(0.4f);
            // Length and width scale with max(1, S·0.6), so a small S never shrinks the warning
            // below its base size.
            Telegraph.Line(Pos, dir, 7f * Mathf.Max(1f, S * 0.6f), 1.8f * Mathf.Max(1f, S * 0.6f), tele, TC(true), owner);
            WarnUp(tele);
            yield return W(tele);
            // The set is cleared before each swipe: a target is hit at most once per swipe but can
            // be hit by each of the three.
            var hit = new HashSet<Fighter>();
            for (int i = 0; i < 3; i++)
            {
                hit.Clear();
                // The first swipe follows the locked direction; later swipes re-read Aim and track
                // the target.
                Vector3 dd = i == 0 ? dir : Aim;
                owner.Pose(new Vector3(i % 2 == 0 ? 60 : -150, 30f, 0f), new Vector3(i % 2 == 0 ? -150 : 60, -30f, 0f),
                    new Vector3(20f, i % 2 == 0 ? 30 : -30, 0f), 70f);
                // A short lunge of speed 12 for 0.16 s with each swipe.
                owner.Dash(dd * 12f, 0.16f);
                float dist = 2.6f * Mathf.Max(1f, S * 0.7f);
                Fx.SlashArc(Pos, dd, dist, 160f, d.fx, 1.1f * S, i % 2 == 1, 0.12f, 0.25f);
                Fx.Sparks(Pos + dd * dist * 0.6f + Vector3.up * S, dd, IceWhite, 10, 12f, 0.7f, 0.3f);
                Sfx.Play(Snd.Slash, 0.9f * MobVol, 1.15f + i * 0.08f, 0.06f);
                // Only the third swipe passes 4 and true to H; the first two pass 0 and false.
                Combat.Arc(owner, Pos, dd, dist, 75f, H(d.dmg * 0.75f, 0.25f, i == 2 ? 4 : 0, i == 2), 8f, hit);
                yield return W(0.2f);
            }
            yield return W(0.55f);
        }

        /// <summary>Salto em direção a um alvo — cai coberto de espinhos de gelo.</summary>
        IEnumerator IceHop()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            var tgt = Combat.NearestEnemy(owner, 13f);
            // Falls back to a spot 6 ahead if no enemy is within 13.
            Vector3 goal = tgt != null ? tgt.transform.position : Pos + dir * 6f;
            goal = Combat.ClampToArena(Pos, goal, 0.5f);
            Vector3 flat = Combat.Flat(goal - Pos);
            float R1 = 2.6f * Mathf.Max(1f, S * 0.75f);
            float tele = Wind(0.35f);
            // The inner warning lasts the wind-up plus the 0.7 s jump. The outer one, at twice the
            // radius, lasts 0.45 longer, matching the wait before the outer spikes.
            Telegraph.Circle(goal, R1, tele + 0.7f, TC(true), owner);
            Telegraph.Circle(goal, R1 * 2f, tele + 0.7f + 0.45f, TC(false), owner);
            WarnUp(tele);
            yield return W(tele);
            owner.vy = 13f;
            // A speed of flat/0.7 over 0.7 s covers the horizontal distance to the goal.
            owner.Dash(flat / 0.7f, 0.7f);
            owner.superArmor = true;
            float t = 0f;
            // The loop runs at most 1 s. After 0.3 s, landing ends it. After 0.42 s, vertical
            // speed is held at or below -18 to force the descent.
            while (t < 1f)
            {
                t += Time.deltaTime;
                if (t > 0.3f && owner.Grounded) break;
                if (t > 0.42f) owner.vy = Mathf.Min(owner.vy, -18f);
                yield return null;
            }
            // Dash and super armor end together, whether the loop stopped on landing or on the 1 s
            // cap.
            owner.StopDash();
            owner.superArmor = false;
            Vector3 pos = Pos;
            IceSpikesAt(pos, R1, 1.3f);
            Fx.MobRing(pos, 0.3f, d.fx, 30, 10f, 0.15f, 0.3f, 0.45f);
            Fx.Shake(0.45f, 0.2f);
            Sfx.Play(Snd.Shatter, 0.9f * MobVol, 0.9f, 0.06f);
            yield return W(0.45f);
            // espinhos externos
            int outer = 8;
            for (int i = 0; i < outer; i++)
            {
                float ang = i / (float)outer * Mathf.PI * 2f;
                // Eight spikes sit at 1.55 times the radius, inside the 2·R1 radial hit that
                // follows.
                Vector3 p = pos + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * R1 * 1.55f;
                Fx.Impact(p, new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)), d.fx, 0.9f * Mathf.Max(1f, S * 0.5f), 2);
            }
            Combat.Radial(owner, pos, R1 * 2f, H(d.dmg * 0.8f, 0.3f, 3f, false), 7f);
            Sfx.Play(Snd.Shatter, 0.7f * MobVol, 1.15f, 0.06f);
            yield return W(0.5f);
        }

        /// <summary>Desliza em linha reta pelo gelo — espinhos onde passou.</summary>
        IEnumerator IceSlide()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(20f, 0f, 0f), new Vector3(20f, 0f, 0f), new Vector3(25f, 0f, 0f), 20);
            float len = 13f * Mathf.Max(1f, S * 0.5f);
            float tele = Wind(0.5f);
            Telegraph.Line(Pos, dir, len, 2.2f * Mathf.Max(1f, S * 0.6f), tele + 0.9f, TC(true), owner);
            WarnUp(tele);
            Sfx.Play(Snd.Wind, 0.6f * MobVol, 1.3f, 0.06f);
            yield return W(tele);
            // A speed of len/0.55 over the 0.55 s loop travels the telegraphed length.
            owner.Dash(dir * (len / 0.55f), 0.55f);
            owner.superArmor = true;
            var hit = new HashSet<Fighter>();
            var trail = new List<Vector3>();
            // drop starts at 0, so a trail point is recorded on the first frame, then every 0.09 s
            // (about seven points over the slide).
            float t = 0f, drop = 0f;
            while (t < 0.55f)
            {
                t += Time.deltaTime;
                drop -= Time.deltaTime;
                if (drop <= 0f)
                {
                    drop = 0.09f;
                    trail.Add(Pos);
                    Fx.MobBurst(Pos, IceWhite, 4, 4f, 0.1f, 0.4f);
                }
                // The arc runs every frame but shares the hit set, so each target takes slide
                // damage only once.
                Combat.Arc(owner, Pos, dir, 1.5f * S, 110f, H(d.dmg * 1.1f, 0.4f, 3f), 12f, hit, 0.85f);
                yield return null;
            }
            owner.superArmor = false;
            owner.StopDash();
            yield return W(0.3f);
            // espinhos deixados no caminho
            hit.Clear();
            // Spikes appear only at every other trail point.
            for (int i = 0; i < trail.Count; i += 2)
            {
                Fx.Impact(trail[i], dir, d.fx, 0.9f * Mathf.Max(1f, S * 0.5f), 2);
                Combat.Radial(owner, trail[i], 1.8f * Mathf.Max(1f, S * 0.6f), H(d.dmg * 0.7f, 0.3f, 3f, false), 7f, hit);
            }
            Sfx.Play(Snd.Shatter, 0.8f * MobVol, 1f * 1f, 0.06f);
            yield return W(0.6f);
        }

        /// <summary>Chuva de pingentes perto de alvos + pontos ao acaso.</summary>
        IEnumerator IcicleRain()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-30, 0, 0), 14);
            Fx.Text("CHUVA DE PINGENTES", Pos + Vector3.up * (2.6f * S), d.fx, 1.3f, 0.9f);
            Sfx.Play(Snd.Wind, 0.7f * MobVol, 0.8f, 0.06f);
            var pts = new List<Vector3>();
            // Enemies within 30 are targeted where they stand now; the 1 s warning gives them time
            // to move.
            foreach (var f in Combat.Enemies(owner))
            {
                Vector3 delta = f.transform.position - Pos;
                if (delta.magnitude < 30f) pts.Add(f.transform.position);
            }
            for (int i = 0; i < 5; i++) // mais pontos ao acaso
            {
                Vector2 rnd = Random.insideUnitCircle * 11f;
                // Five extra points fall within 11 of the boss, kept inside the arena.
                pts.Add(Combat.ClampToArena(Pos, Pos + new Vector3(rnd.x, 0f, rnd.y), 0.5f));
            }
            foreach (var pt in pts) Telegraph.Circle(pt, 2.3f, 1f, TC(false), owner);
            yield return W(1f);
            foreach (var pt in pts)
            {
                Fx.Pillar(pt, IceWhite, 9f, 0.5f, 0.35f);
                IceSpikesAt(pt, 2.3f, 0.95f);
            }
            Fx.Shake(0.35f, 0.2f);
            Sfx.Play(Snd.Shatter, 1f * MobVol, 0.85f, 0.06f);
            yield return W(0.8f);
        }

        // ── Sequências de GELO (escolha por fase) ──
        int FrostPhase => owner != null ? (owner.HpFrac > 0.6f ? 1 : owner.HpFrac > 0.3f ? 2 : 3) : 1;

        IEnumerator FrostSkill()
        {
            int ph = FrostPhase;
            // Phase 1 includes 6, which no case matches, so it falls through to IcicleRain. Phase
            // 3 lists 3 twice, doubling Avalanche's chance.
            int[] seq = ph == 2 ? new[] { 0, 1, 2, 3, 4, 5 }
                      : ph == 1 ? new[] { 0, 1, 2, 4, 6 }
                      : new[] { 1, 2, 3, 3, 4, 5, 0 };
            int pick = seq[Random.Range(0, seq.Length)];
            // Rerolls up to four times while the pick equals the previous one, so a repeat is
            // possible but rarer.
            for (int t = 0; t < 4 && pick == frostLast; t++) pick = seq[Random.Range(0, seq.Length)];
            frostLast = pick;
            // The selection runs as soon as FrostSkill is called, because this method only returns
            // the chosen coroutine.
            switch (pick)
            {
                case 0: return FrostFan(ph);
                case 1: return WinterCrown(ph);
                case 2: return FrostLances(ph);
                case 3: return Avalanche(ph);
                case 4: return FrozenPrison(ph);
                case 5: return GlacierCharge(ph);
            }
            return IcicleRain();
        }

        /// <summary>
        /// Wind-up multiplier of 1 in phase 1, 0.88 in phase 2 and 0.76 in phase 3. For example,
        /// 1.25 s in phase 3 becomes 0.95 s.
        /// </summary>
        float FrostWind(int ph, float baseT) => baseT * (ph == 2 ? 0.88f : ph == 1 ? 1f : 0.76f);

        void FrostTitle(string t)
        {
            Fx.Text(t, Pos + Vector3.up * (2.2f * S), d.fx, 2f, 1.4f);
            Sfx.Play(Snd.UltCharge, 0.7f * MobVol, 0.55f, 0.06f);
        }

        /// <summary>Leque glacial: corta lado a lado em sequência.</summary>
        IEnumerator FrostFan(int ph)
        {
            owner.actionMove = 0f;
            // Super armor is held for the whole fan and cleared only after the last cut.
            owner.superArmor = true;
            Vector3 dir = LockAim();
            FrostTitle("LEQUE GLACIAL");
            float R = 13f + S * 1.6f;
            float side = Random.value < 0.5f ? 1f : -1f;
            int n = ph >= 3 ? 4 : 3;
            for (int i = 0; i < n; i++)
            {
                // Cuts go 0°, then alternate ±75° times side. For example, side = -1 gives 0, -75,
                // 75, -75.
                float yaw = i == 0 ? 0f : (i % 2 == 1 ? 75f : -75f) * side;
                Vector3 dd = Quaternion.Euler(0, yaw, 0) * dir;
                float tele = FrostWind(ph, i == 0 ? 1.25f : 0.95f);
                // Adding 0.01 makes the first cut, at yaw 0, use the positive pose.
                owner.Pose(new Vector3(-150, 30 * Mathf.Sign(yaw + 0.01f), 0), new Vector3(-60, -20, 0), new Vector3(-10, yaw * 0.3f, 0), 14);
                owner.facing = dd;
                Telegraph.Cone(Pos, dd, R, 100f, tele, TC(true), owner);
                WarnUp(tele);
                yield return W(tele);
                owner.Pose(new Vector3(-30, -40 * Mathf.Sign(yaw + 0.01f), 0), new Vector3(-30, 20, 0), new Vector3(20, -yaw * 0.3f, 0), 70);
                Fx.SlashArc(Pos, dd, R * 0.9f, 100f, d.fx, 1.2f, false, 0.4f, 0f);
                Fx.SlashArc(Pos, dd, R * 0.75f, 90f, IceWhite, 1.3f, false, 0.15f, 0f);
                for (int j = 0; j < 6; j++)
                    Fx.Impact(Pos + Quaternion.Euler(0, -45f + j * 18f, 0) * dd * R * Random.Range(0.45f, 0.9f), dd, d.fx, 1.2f, 2);
                Combat.Arc(owner, Pos, dd, R, 50f, H(d.dmg * 1.25f, 0.4f, 4f, true), 14f);
                // Targets in a circle centred halfway along the cone, radius 0.6R, lose 30%
                // movement for 2 s.
                DebuffEnemies(Pos + dd * R * 0.5f, R * 0.6f, Fighter.BuffStat.Move, -0.3f, 2f);
                Sfx.Play(Snd.Shatter, 1f * MobVol, 0.75f + i * 0.08f, 0.06f);
                Fx.Shake(0.5f, 0.2f);
            }
            owner.superArmor = false;
            yield return W(0.7f);
        }
    }
}
