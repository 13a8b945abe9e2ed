/*
 * Runs a colossus boss's attacks as Unity coroutines, each of which poses the owner, shows a
 * telegraph and WarnUp, yields W for the windup, then applies Combat damage and effects. ColPhase
 * maps the owner's HP fraction to phases 1 to 3. ColPhaseCheck raises colPhaseShown and sets
 * colRage, which several attacks read to add fans, leaps, pounces or rain. ColMechReady gates
 * ColMechanic on the colMechAt timer, whose interval shortens by phase, and ColMechanic picks one
 * of two exclusive mechanics per d.colossus. Those mechanics share MechCast and MechEnd, which set
 * and clear superArmor, and HitCircle, HitDonut and HitLine, which all scale from MechDmg.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class MonsterWeapon : Weapon
    {
        // ---------- COLOSSUS CORE: primary multi-stage + secondary mechanic ----------
        IEnumerator ColTornado(Vector3 p, float life)
        {
            // tick starts at 0.6, so the first damage lands after 0.6 s and later ones every 0.45
            // s; fx starts at 0, so motes appear on the first frame.
            float t = 0f, tick = 0.6f, fx = 0f;
            // The telegraph is drawn once at the spawn point and does not follow p as the tornado
            // moves.
            Telegraph.Circle(p, 3.6f * Z, 0.6f, TC(false), owner);
            // owner is null-checked before IsAlive is read, and either condition ends the tornado
            // early.
            while (t < life && owner != null && owner.IsAlive)
            {
                float dt = Time.deltaTime; t += dt; tick -= dt; fx -= dt;
                // bd starts at 2500, a squared distance, so only enemies within 50 flat units are
                // chased; with none in range the tornado holds still.
                Fighter best = null; float bd = 2500f;
                foreach (var f in Combat.Enemies(owner))
                {
                    // Squared flat distance picks the nearest enemy without a square root and
                    // ignores height.
                    float dd = Combat.Flat(f.transform.position - p).sqrMagnitude;
                    if (dd < bd) { bd = dd; best = f; }
                }
                if (best != null)
                {
                    Vector3 to = Combat.Flat(best.transform.position - p);
                    // The step is capped at 6.2 units per second and at the remaining distance, so
                    // it never overshoots; within 0.3 units it stops. At dt 0.02 the step is
                    // 0.124.
                    if (to.magnitude > 0.3f) p += to.normalized * Mathf.Min(to.magnitude, 6.2f * dt);
                    // Height is re-snapped to the ground after each flat move.
                    p.y = GroundY(p);
                }
                if (fx <= 0f)
                {
                    // Three motes every 0.16 s gives about 19 motes per second.
                    fx = 0.16f;
                    for (int i = 0; i < 3; i++)
                    {
                        // rr sets both height and radius (0.8 + rr·0.25), so high motes sit wider:
                        // rr 9 gives radius 3.05. The velocity (-sin, cos) is tangent to the
                        // circle, which makes the motes swirl.
                        float ang = Random.value * Mathf.PI * 2f, rr = Random.Range(0.3f, 9f);
                        using (Fx.Essential())
                            Fx.Mote(p + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * (0.8f + rr * 0.25f) + Vector3.up * rr,
                                new Vector3(-Mathf.Sin(ang), 1.2f, Mathf.Cos(ang)) * 7f, Color.white, d.fx, 0.28f, 0.45f, 0f);
                    }
                }
                if (tick <= 0f)
                {
                    tick = 0.45f;
                    // Each tick hits everything within 3.6·Z of the current p for 0.35×d.dmg.
                    Combat.Radial(owner, p, 3.6f * Z, H(d.dmg * 0.35f, 0.2f, 4f, false), 7f);
                }
                yield return null;
            }
        }
        IEnumerator ColFeatherStorm()
        {
            owner.actionMove = 0f;
            Fx.Text("TEMPESTADE DE PENAS", Pos + Vector3.up * (2.4f * S), d.fx, 1.8f, 1.3f);
            Fx.Flash(Color.white, 0.2f);
            // Four ColRain volleys are awaited one after another, each followed by W(0.15f),
            // before the closing blast.
            for (int k = 0; k < 4; k++)
            {
                yield return ColRain(7, 3.4f * Z, 0.9f, 34f, 0.8f, d.fx);
                yield return W(0.15f);
            }
            // The telegraph, WarnUp and W all use 0.9·RK, so the blast lands as the warning ends.
            Telegraph.Circle(Pos, 20f * Z, 0.9f * RK, TC(true), owner);
            WarnUp(0.9f * RK, true);
            yield return W(0.9f * RK);
            Combat.Radial(owner, Pos, 20f * Z, H(d.dmg * 1.2f, 0.4f, 6f, true), 30f);
            Fx.MobRing(Pos, 1f, Color.white, 72, 40f, 0.5f, 0.5f, 0.5f);
            Sfx.Play(Snd.Wind, 1f * MobVol, 0.5f, 0.06f);
            yield return W(0.8f);
        }
        IEnumerator ColSeismicFist()
        {
            // Aim is locked once, so the fans do not track targets during the windup.
            Vector3 dir = LockAim();
            owner.actionMove = 0f; owner.superArmor = true;
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-30, 0, 0), 10f);
            Fx.Text("PUNHO SÍSMICO", Pos + Vector3.up * (1.8f * S), d.fx, 1.5f, 1.1f);
            int fans = colRage ? 5 : 3;
            var dirs = new List<Vector3>();
            // Fans are centred on dir, 28° apart: 3 fans give -28, 0, 28 and 5 give -56 to 56.
            for (int i = 0; i < fans; i++) dirs.Add(Quaternion.Euler(0, (i - (fans - 1) * 0.5f) * 28f, 0) * dir);
            float t = Wind(0.9f) * RK;
            // Each line lasts t + 0.5 so it stays visible while the nine steps (9×0.07 s) roll
            // out.
            foreach (var dn in dirs) Telegraph.Line(Pos, dn, 40f * Z, 5f * Z, t + 0.5f, TC(true), owner);
            WarnUp(t, true);
            yield return W(t);
            owner.Pose(new Vector3(30, 0, 0), new Vector3(30, 0, 0), new Vector3(45, 0, 0), 70f);
            ColImpact(Pos, 8f * Z, 1.2f);
            // One set is created per cast and passed to every Radial call across all nine steps
            // and all fans.
            var hit = new HashSet<Fighter>();
            for (int s = 1; s <= 9; s++)
            {
                foreach (var nd in dirs)
                {
                    // Step s sits s·4.4·Z along each fan; step 9 reaches 39.6·Z, just inside the
                    // 40·Z telegraph.
                    Vector3 dot = Pos + nd * (s * 4.4f * Z); dot.y = GroundY(dot);
                    Combat.Radial(owner, dot, 3.2f * Z, H(d.dmg * 1.1f, 0.5f, 9f, true), 6f, hit);
                    Fx.MobBurst(dot, Color.Lerp(d.color, Color.gray, 0.3f), 8, 9f, 0.35f, 0.8f, 22f, 1.6f);
                }
                // Pitch rises 0.03 per step, from 0.63 to 0.87.
                Sfx.Play(Snd.Land, 0.6f * MobVol, 0.6f + s * 0.03f, 0.06f);
                yield return W(0.07f);
            }
            // superArmor drops after the wave and before the 0.9 recovery.
            owner.superArmor = false;
            yield return W(0.9f);
        }
        IEnumerator ColChains()
        {
            owner.actionMove = 0f; owner.superArmor = true;
            owner.Pose(new Vector3(-100, 70, 0), new Vector3(-100, -70, 0), new Vector3(-10, 0, 0), 12f);
            Fx.Text("CORRENTES DO ABISMO", Pos + Vector3.up * (1.8f * S), d.fx, 1.5f, 1.2f);
            // R is both the telegraph radius and the maximum pull range.
            float R = 28f * Z;
            Telegraph.Circle(Pos, R, 1.2f * RK, TC(false), owner);
            WarnUp(1.2f * RK, true);
            yield return W(1.2f * RK);
            owner.Pose(new Vector3(-40, -30, 0), new Vector3(-40, 30, 0), new Vector3(20, 0, 0), 30f);
            float e = 0f, fx = 0f;
            // The pull phase lasts 1.4 s of frame time.
            while (e < 1.4f)
            {
                e += Time.deltaTime; fx -= Time.deltaTime;
                foreach (var f in Combat.Enemies(owner))
                {
                    Vector3 pull = Combat.Flat(Pos - f.transform.position);
                    // Enemies beyond R or closer than 6 units are skipped, so the pull stops once
                    // a target is within 6.
                    if (pull.magnitude > R || pull.magnitude < 6f) continue;
                    // Remote players get no local pull, but the lightning below still draws to
                    // them.
                    if (!f.remotePlayer) f.AddPull(pull.normalized * 9f);
                    if (fx <= 0f) Fx.Lightning(Chest, f.transform.position + Vector3.up, VoxelFactory.Hex("4a4a52"), 0.25f, 8, 0.16f);
                }
                // fx is reset only after the loop, so on a bolt frame every in-range enemy gets
                // its bolt.
                if (fx <= 0f) fx = 0.15f;
                yield return null;
            }
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-30, 0, 0), 30f);
            // The closing slam has a shorter windup (0.55·RK) and a smaller radius than the pull
            // circle.
            Telegraph.Circle(Pos, 11f * Z, 0.55f * RK, TC(true), owner);
            yield return W(0.55f * RK);
            owner.Pose(new Vector3(30, 0, 0), new Vector3(30, 0, 0), new Vector3(45, 0, 0), 70f);
            ColImpact(Pos, 11f * Z, 1.8f);
            owner.superArmor = false;
            yield return W(1f);
        }
        IEnumerator ColFury()
        {
            Fx.Text("FÚRIA DO GIGANTE", Pos + Vector3.up * (1.8f * S), d.fx, 1.8f, 1.3f);
            int n = colRage ? 5 : 4;
            for (int i = 0; i < n && owner.IsAlive; i++)
            {
                Fighter t = Combat.NearestEnemy(owner, 50f);
                // With no enemy within 50, the leap lands 12 units ahead along facing.
                Vector3 to = t != null ? t.transform.position : Pos + owner.facing * 12f;
                to = Combat.ClampToArena(Pos, to, 0.5f);
                Vector3 flat = Combat.Flat(to - Pos);
                owner.actionMove = 0f;
                owner.Pose(new Vector3(-70, 0, 0), new Vector3(-70, 0, 0), new Vector3(20, 0, 0), 20f);
                // Only the first leap uses the full Wind window; later leaps use a fixed 0.5
                // before RK.
                float t0 = (i == 0 ? Wind(0.7f) : 0.5f) * RK;     // a 1ª leva a janela inteira
                // The circle lasts t0 + 0.75, which covers the windup plus the 0.75 s dash.
                Telegraph.Circle(to, 10f * Z, t0 + 0.75f, TC(true), owner);
                WarnUp(t0, true);
                yield return W(t0);
                owner.vy = 13f;
                // Velocity is flat / 0.75 over 0.75 s, so the dash covers the whole flat distance:
                // 15 units gives 20 units per second.
                owner.Dash(flat / 0.75f, 0.75f);
                owner.superArmor = true;
                float e = 0f;
                // Landing is accepted only after 0.35 s so the grounded takeoff frame doesn't end
                // the leap. After 0.45 s, vertical speed is forced to -20 or lower, and 1.15 s is
                // the hard cap.
                while (e < 1.15f)
                {
                    e += Time.deltaTime;
                    if (e > 0.35f && owner.Grounded) break;
                    if (e > 0.45f) owner.vy = Mathf.Min(owner.vy, -20f);
                    yield return null;
                }
                // The dash is stopped explicitly, because an early landing can end the loop before
                // its 0.75 s runs out.
                owner.StopDash();
                owner.Pose(new Vector3(30, 0, 0), new Vector3(30, 0, 0), new Vector3(40, 0, 0), 70f);
                ColImpact(Pos, 10f * Z, 1.5f);
                owner.superArmor = false;
                yield return W(0.4f);
            }
            yield return W(1f);
        }
        IEnumerator ColDoubleClaw()
        {
            for (int i = 0; i < 2; i++)
            {
                // Each of the two swipes re-aims.
                Vector3 dir = LockAim();
                owner.actionMove = 0f;
                owner.Pose(new Vector3(-110, i == 0 ? 40 : -40, 0), new Vector3(-110, i == 0 ? -40 : 40, 0), new Vector3(-15, i == 0 ? 20 : -20, 0), 18f);
                // The first swipe uses Wind(0.45), the second a fixed 0.3, both scaled by RK.
                float tw = (i == 0 ? Wind(0.45f) : 0.3f) * RK;
                Telegraph.Cone(Pos, dir, 13f * Z, 110f, tw, TC(true), owner);
                // The second argument is true only for the first swipe.
                WarnUp(tw, i == 0);
                yield return W(tw);
                owner.Pose(new Vector3(40, 0, 0), new Vector3(40, 0, 0), new Vector3(25, i == 0 ? -25f : 25f, 0), 60f);
                owner.Dash(dir * 10f, 0.15f);
                Fx.SlashArc(Pos, dir, 10f, 110f, d.fx, 0.5f * S, false, 0.12f, 0.25f);
                // Each swipe deals 0.9×d.dmg, so the full combo deals 1.8× to a target hit by
                // both.
                Combat.Arc(owner, Pos, dir, 13f * Z, 55f, H(d.dmg * 0.9f, 0.3f, 3f, true), 12f, null, 0.5f);
                Sfx.Play(Snd.Slash, 1f * MobVol, 0.6f);
                yield return W(0.22f);
            }
            yield return W(0.4f);
        }
        IEnumerator ColPounces()
        {
            int n = colRage ? 4 : 3;
            Fx.Text("BOTE RELÂMPAGO", Pos + Vector3.up * (1.8f * S), d.fx, 1.5f, 1.1f);
            for (int i = 0; i < n && owner.IsAlive; i++)
            {
                Fighter t = Combat.NearestEnemy(owner, 60f);
                // The series ends early once no enemy is within 60 units.
                if (t == null) break;
                // The target position is captured before the windup, so moving during tw avoids
                // the landing.
                Vector3 at = t.transform.position;
                owner.actionMove = 0f;
                owner.Pose(new Vector3(-60, 0, 0), new Vector3(-60, 0, 0), new Vector3(30, 0, 0), 20f);
                float tw = (i == 0 ? 0.65f : 0.5f) * RK;
                Telegraph.Circle(at, 8f * Z, tw, TC(true), owner);
                WarnUp(tw, true);
                yield return W(tw);
                Vector3 from = Pos;
                // Four bursts mark 1/5 to 4/5 of the path, raised 3 units.
                for (int j = 1; j <= 4; j++) Fx.MobBurst(Vector3.Lerp(from, at, j / 5f) + Vector3.up * 3f, d.fx, 6, 4f, 0.25f, 0.4f, 0f, 0.5f);
                Fx.Afterimage(owner.model, d.fx, 0.35f, 0.8f, 0.7f);
                // Only the teleport destination is clamped to the arena.
                owner.Teleport(Combat.ClampToArena(from, at, 0.5f));
                Fx.Lightning(from + Vector3.up * 4f, at + Vector3.up * 2f, d.fx, 0.5f, 8, 0.2f);
                owner.Pose(new Vector3(30, 0, 0), new Vector3(30, 0, 0), new Vector3(40, 0, 0), 70f);
                ColImpact(at, 8f * Z, 1.25f);
                Sfx.Play(Snd.Blink, 1f * MobVol, 0.6f);
                yield return W(0.3f);
            }
            yield return W(0.8f);
        }
        IEnumerator ColRoar()
        {
            owner.actionMove = 0f; owner.superArmor = true;
            owner.Pose(new Vector3(-30, 0, 0), new Vector3(-30, 0, 0), new Vector3(-40, 0, 0), 10f);
            Fx.Text("RUGIDO ESTELAR", Pos + Vector3.up * (1.8f * S), d.fx, 1.6f, 1.2f);
            // The roar telegraph uses TC(false), unlike the other single blasts here, which use
            // TC(true).
            float t = Wind(0.8f) * RK;
            Telegraph.Circle(Pos, 26f * Z, t, TC(false), owner);
            WarnUp(t, true);
            yield return W(t);
            Fx.MobRing(Pos, 2f, d.fx, 72, 50f, 1.5f, 0.5f, 0.6f);
            Fx.Shake(1.0f, 0.6f);
            Sfx.Play(Snd.UltBoom, 1f * MobVol, 0.5f, 0.06f);
            Combat.Radial(owner, Pos, 26f * Z, H(d.dmg * 0.6f, 0.8f, 2f, false), 10f);
            // The slow radius is a plain 26 with no Z factor; it applies -0.4 to Move for 3.5.
            DebuffEnemies(Pos, 26f, Fighter.BuffStat.Move, -0.4f, 3.5f);
            owner.superArmor = false;
            // superArmor is already off while the follow-up rain (14 in rage, else 10) falls.
            yield return ColRain(colRage ? 14 : 10, 4.5f * Z, 1f, 30f, 0.9f, d.fx);
            yield return W(0.6f);
        }
        IEnumerator ColCataclysm()
        {
            owner.actionMove = 0f;
            Fx.Text("CATACLISMO PRIMORDIAL", Pos + Vector3.up * (1.8f * S), d.fx, 2f, 1.4f);
            Fx.Flash(d.fx, 0.35f);
            // Four rains of 10 precede the charged blast, each followed by W(0.12f).
            for (int k = 0; k < 4; k++) { yield return ColRain(10, 4.2f * Z, 1f, 40f, 0.75f, d.fx); yield return W(0.12f); }
            owner.superArmor = true;
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-40, 0, 0), 8f);
            Telegraph.Circle(Pos, 28f * Z, 1.6f * RK, TC(true), owner);
            WarnUp(1.6f * RK, true);
            yield return W(1.6f * RK);
            // The blast deals 2×d.dmg over 28·Z, and the circle, WarnUp and W share 1.6·RK.
            Combat.Radial(owner, Pos, 28f * Z, H(d.dmg * 2.0f, 0.8f, 10f, true), 24f);
            // The four rings alternate d.fx and white, growing in start size and speed with i.
            for (int i = 0; i < 4; i++)
                Fx.MobRing(Pos, 1f + i, i % 2 == 0 ? d.fx : Color.white, 80, 30f + i * 6f, 0.3f + i * 0.4f, 0.5f, 0.8f);
            Fx.Pillar(Pos, d.fx, 60f, 10f, 1.4f);
            Fx.Flash(Color.white, 0.6f);
            Fx.Shake(1.6f, 0.8f);
            Sfx.Play(Snd.UltBoom, 1f * MobVol, 0.45f, 0.06f);
            owner.superArmor = false;
            yield return W(1.2f);
        }

        // ---------- COLOSSOS: mecânicas EXCLUSIVAS (2 por gigante) ----------

        /// <summary>Fase pelo HP: 1 acima de 66%, 2 acima de 33%, senão 3.</summary>
        int ColPhase => owner == null ? 1 : owner.HpFrac > 0.66f ? 1 : owner.HpFrac > 0.33f ? 2 : 3;
        /// <summary>Ao mudar de fase, anuncia a fase nova (número + nome), FX épico e sobe a fúria.</summary>
        void ColPhaseCheck()
        {
            // Phases only move upward: once shown, a lower or equal phase returns at once, even
            // after healing.
            int p = ColPhase;
            if (p <= colPhaseShown) return;
            colPhaseShown = p;
            // colRage turns on from phase 2 and stays on, because the phase never steps back.
            colRage = p >= 2;
            // The clamp keeps the ColPhaseNames index in 0 to 4, and p - 1 selects the name for
            // phase 1 to 3.
            int col = Mathf.Clamp(d.colossus, 0, 4);
            Vector3 at = Pos;
            at.y = GroundY(at);
            Fx.Text("FASE " + p + "  •  " + ColPhaseNames[col][p - 1], Pos + Vector3.up * (2.4f * S), d.fx, 2.6f, 2.2f);
            Fx.Shockwave(at, 30f, d.fx, 2f);
            Fx.Magic(1, at, Vector3.forward, owner.bodyRadius + 6f, 2.2f, d.fx);
            Fx.GlowAt(at + Vector3.up * 4f, d.fx, 40f, 4f, 1.4f);
            for (int i = 0; i < 3; i++) Fx.MobRing(at, 1f + i * 2f, i == 1 ? Color.white : d.fx, 64, 26f + i * 6f, 0.3f, 0.5f, 0.8f);
            Fx.Shake(1.4f, 0.7f);
            // Phase 3 plays the boom at a lower pitch (0.45 against 0.55).
            Sfx.Play(Snd.UltBoom, 1f * MobVol, p == 3 ? 0.45f : 0.55f);
            Sfx.Play(Snd.Gong, 0.9f * MobVol, 0.5f);
            // This overwrites colMechAt, so a mechanic never starts within 2.5 s after a phase
            // change.
            colMechAt = Time.time + 2.5f;    // respiro depois da virada de fase
        }

        /// <summary>Cadência da mecânica exclusiva: mais frequente a cada fase (20s / 16s / 12s).</summary>
        bool ColMechReady()
        {
            // A negative colMechAt means not yet scheduled: the first call only arms a 12 s delay
            // and returns false.
            if (colMechAt < 0f) { colMechAt = Time.time + 12f; return false; }
            if (Time.time < colMechAt) return false;
            int ph = ColPhase;
            // The next interval uses the phase at fire time, so 20, 16 or 12 seconds.
            colMechAt = Time.time + (ph == 1 ? 20f : ph == 2 ? 16f : 12f);
            return true;
        }
        /// <summary>
        /// Phase shortens windups to 100%, 88% or 78% of Wind(t); for example, MechT(2.8) in phase
        /// 3 is Wind(2.8)×0.78.
        /// </summary>
        float MechT(float t) => Wind(t) * (ColPhase == 1 ? 1f : ColPhase == 2 ? 0.88f : 0.78f);
        float MechDmg => d.dmg * 2.1f;      // forte — ainda escapável pelas janelas de telegrafo

        /// <summary>Uma das 10 mecânicas exclusivas do colosso (2 por criatura); sorteio que evita repetir a
        /// mesma duas vezes seguidas.</summary>
        protected IEnumerator ColMechanic()
        {
            // A negative d.colossus falls back to 0, and values above 4 are clamped.
            int col = d.colossus >= 0 ? Mathf.Clamp(d.colossus, 0, 4) : 0;
            int v = Random.value < 0.5f ? 0 : 1;
            // A repeat of the last variant is flipped 70% of the time, so a repeat happens with
            // probability 0.5×0.3 = 0.15.
            if (v == colMechLast && Random.value < 0.7f) v = 1 - v;
            colMechLast = v;
            // Each branch returns the iterator unstarted, and the caller must run it.
            if (col == 0 && v == 0) return MechTideCrown();    // água: coroa alternada ↔ prisão d'água
            if (col == 0) return MechTidePrison();
            if (col == 1 && v == 0) return MechRadialRifts(); // terra: fendas radiais giratórias ↔ muralhas
            if (col == 1) return MechSeismicWalls();
            if (col == 2 && v == 0) return MechHurricaneEye(); // ar: olho do furacão ↔ lâminas de vento
            if (col == 2) return MechWindBlades();
            if (col == 3 && v == 0) return MechSplitStrike();   // fogo: golpe dividido ↔ forja abissal
            if (col == 3) return MechAbyssForge();
            if (col == 4 && v == 0) return MechConstellation(); // cósmico: constelações ↔ colapso estelar
            return MechStellarCollapse();
        }

        /// <summary>
        /// GPos is the owner position snapped to ground height.
        /// </summary>
        Vector3 GPos { get { Vector3 p = Pos; p.y = GroundY(p); return p; } }
        void MechCast(string name, string hint, float secs)            // conjuração comum: fúria + poses + runas + aviso
        {
            // StopDash keeps the caster from sliding while it channels.
            owner.actionMove = 0f; owner.superArmor = true; owner.StopDash();
            owner.Pose(new Vector3(-170, 20, 0), new Vector3(-170, -20, 0), new Vector3(-25, 0, 0), 12f);
            Vector3 at = GPos;
            float rr = owner.bodyRadius;
            // Both texts stay at least 1.6 s, even for short casts.
            Fx.Text(name, at + Vector3.up * (2.3f * S), d.fx, 2.4f, Mathf.Max(1.6f, secs));
            Fx.Text(hint, at + Vector3.up * (2.3f * S) - Vector3.up * 3.2f, Color.white, 1.4f, Mathf.Max(1.6f, secs));
            Fx.Magic(1, at, Vector3.forward, rr + 4f, secs + 0.3f, d.fx);
            Fx.Magic(1, at, Vector3.right, rr + 1.8f, secs + 0.3f, Color.Lerp(d.fx, Color.white, 0.5f));
            Fx.GlowAt(at + Vector3.up * (1.2f * S), d.fx, 26f, 2.6f, secs);
            // secs is the caller's total windup, so the warning spans every stage the caller
            // passes in.
            WarnUp(secs, true);
            Sfx.Play(Snd.UltCharge, 0.9f * MobVol, 0.5f);
            Sfx.Play(Snd.Rune, 0.7f * MobVol, 0.7f);
        }
        void MechEnd()
        {
            owner.superArmor = false;
            owner.ClearPose();
        }
        /// <summary>Explosão no chão, com VFX conforme o elemento do colosso.</summary>
        void MechBoom(Vector3 p, float r, bool big = false)
        {
            // Height is re-snapped to the ground here, so callers may pass any y.
            p.y = GroundY(p);
            Color head = Color.Lerp(d.fx, Color.white, 0.55f);
            Fx.Shockwave(p, r, d.fx, big ? 1.8f : 1.1f);
            Fx.Impact(p + Vector3.up, Vector3.up, d.fx, big ? 2f : 1.2f, 2);
            // The switch reads d.colossus unclamped, so negative values and values above 3 both
            // fall to the default case.
            switch (d.colossus)
            {
                case 0: // maré fervente: anel claro + rajada de espuma
                    Fx.MobRing(p, 0.4f, head, 40, r * 3f, 0.2f, 0.3f, 0.45f);
                    Fx.MobBurst(p + Vector3.up * 0.5f, head, 14, r * 1.6f, 0.12f, 0.7f, 10f, 2f, d.fx); break;
                case 1: // estilhaços de pedra na queda
                    Fx.Ground(p, r * 0.8f, d.fx, 1.6f, 1);
                    Fx.MobBurst(p + Vector3.up * 0.3f, Color.Lerp(d.color, Color.gray, 0.4f), 16, r * 1.8f, 0.22f, 0.8f, 20f, 2.2f); break;
                case 2: // onda de vento: anéis de cisalhamento
                    Fx.MobRing(p, 0.3f, Color.white, 40, r * 3.4f, 0.4f, 0.25f, 0.4f); Fx.MobRing(p, 0.3f, d.fx, 30, r * 2.4f, 1.4f, 0.2f, 0.5f); break;
                case 3: // brasa entornada: runas de fogo
                    Fx.Spell(9, p, r * 0.9f, 0.4f, d.fx); break;
                default: // estrela caindo: faísca + anel
                    Fx.Lightning(p + Vector3.up * 30f, p, head, 0.4f, 6, 0.25f); Fx.MobRing(p, 0.3f, head, 36, r * 3f, 0.2f, 0.28f, 0.4f); break;
            }
        }
        void HitCircle(Vector3 c, float r, float mult, float kb = 14f, HashSet<Fighter> skip = null)
        {
            // Damage is MechDmg × mult (2.1×d.dmg × mult); kb and skip pass straight through.
            Combat.Radial(owner, c, r, H(MechDmg * mult, 0.5f, 6f, true), kb, skip);
        }
        void HitDonut(Vector3 c, float inner, float outer, float mult)
        {
            // Enemies nearer the centre than inner minus 30% of their own bodyRadius are excluded
            // from the hit. With inner 10 and bodyRadius 2, anyone within 9.4 is skipped.
            var skip = new HashSet<Fighter>();
            foreach (var f in Combat.Enemies(owner))
                if (f != null && Combat.Flat(f.transform.position - c).magnitude < inner - f.bodyRadius * 0.3f) skip.Add(f);
            Combat.Radial(owner, c, outer, H(MechDmg * mult, 0.5f, 5f, true), 12f, skip);
        }
        void HitLine(Vector3 from, Vector3 dir, float len, float width, float mult)
        {
            Combat.Line(owner, from, dir, len, width, H(MechDmg * mult, 0.5f, 6f, true), 14f, null);
        }
        void DonutFx(Vector3 c, float inner, float outer)
        {
            // Three rings run from inner+3 to outer-3 with 8, 12 and 16 slots. Only even slots
            // boom, giving 4, 6 and 8 booms, and each ring is offset by half a slot.
            for (int ring = 0; ring < 3; ring++)
            {
                float rr = Mathf.Lerp(inner + 3f, outer - 3f, ring / 2f);
                int n = 8 + ring * 4;
                for (int i = 0; i < n; i++)
                {
                    float a = (i + ring * 0.5f) / n * Mathf.PI * 2f;
                    if (i % 2 == 0) MechBoom(c + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * rr, 4f);
                }
            }
            Fx.MobRing(c, inner, Color.white, 64, 0.5f, 0.2f, 0.35f, 0.6f);
        }

        /// <summary>MARÉ ANCESTRAL: anel PERTO, depois círculo LONGE (na fase 3, mais um anel) — fique no anel
        /// interno ou corra para longe.</summary>
        IEnumerator MechTideCrown()
        {
            int ph = ColPhase;
            // innerR and R both follow bodyRadius, while outerR is a fixed 44.
            float innerR = owner.bodyRadius + 5f, outerR = 44f, R = owner.bodyRadius + 11f;
            float t1 = MechT(2.8f), t2 = MechT(2.2f);
            // MechCast gets t1 + t2, even when phase 3 adds a third step.
            MechCast("MARÉ ANCESTRAL", "fique perto  →  depois fuja para longe", t1 + t2);
            // Steps alternate donut and circle by parity: phase 3 runs donut, circle, donut.
            int steps = ph == 3 ? 3 : 2;
            for (int s = 0; s < steps; s++)
            {
                bool donut = s % 2 == 0;
                float tw = s == 0 ? t1 : t2;
                // Each step re-centres on the caster's current ground position.
                Vector3 at = GPos;
                if (donut) Telegraph.Ring(at, outerR, innerR, tw, TC(true), owner);
                else Telegraph.Circle(at, R, tw, TC(true), owner);
                Fx.Text(donut ? "PERTO!" : "LONGE!", at + Vector3.up * (1.6f * S), donut ? Color.white : d.fx, 2f, tw);
                Sfx.Play(Snd.Splash, 0.9f * MobVol, 0.5f);
                yield return W(tw);
                // The donut's damage and its effects use the same centre and radii.
                if (donut) { HitDonut(at, innerR, outerR, 1f); DonutFx(at, innerR, outerR); }
                else
                {
                    HitCircle(at, R, 1f, 18f);
                    // Eight booms sit at 45° intervals on 0.65·R, plus a big one at the centre.
                    for (int i = 0; i < 8; i++) MechBoom(at + Quaternion.Euler(0, i * 45f, 0) * Vector3.forward * R * 0.65f, 4f);
                    MechBoom(at, R, true);
                }
                Fx.Shake(1.0f, 0.4f);
                Sfx.Play(Snd.UltBoom, 0.9f * MobVol, 0.6f);
                Sfx.Play(Snd.Splash, 1f * MobVol, 0.4f);
            }
            MechEnd();
            yield return W(0.8f);
        }

        /// <summary>PRISÃO DAS MARÉS: círculos espalhados pela arena (mais numerosos a cada fase); a partir da
        /// fase 2 vem uma segunda leva.</summary>
        IEnumerator MechTidePrison()
        {
            int ph = ColPhase;
            float t = MechT(2.6f);
            MechCast("PRISÃO DAS MARÉS", "espalhe-se e saia do seu círculo!", t);
            int bursts = ph >= 2 ? 2 : 1;
            for (int b = 0; b < bursts; b++)
            {
                // The number of circles grows with phase: 7, 9 or 11.
                var pts = ColPoints(5 + ph * 2, 26f, 70f);
                float r = 6.5f;
                // The second wave has a shorter windup, MechT(1.9f).
                float tw = b == 0 ? t : MechT(1.9f);
                foreach (var pt in pts) { Telegraph.Circle(pt, r, tw, TC(true), owner); Fx.Magic(1, pt, Vector3.forward, r * 0.8f, tw, d.fx); }
                yield return W(tw);
                // Each circle hits at 0.85 multiplier with knockback 10 and no skip set.
                foreach (var pt in pts) { HitCircle(pt, r, 0.85f, 10f); MechBoom(pt, r); }
                Fx.Shake(0.9f, 0.35f);
                Sfx.Play(Snd.Splash, 1f * MobVol, 0.45f);
                Sfx.Play(Snd.Explosion, 0.8f * MobVol, 0.7f);
            }
            MechEnd();
            yield return W(0.8f);
        }

        /// <summary>FENDAS RADIAIS: levas de 8 fendas girando 22.5° entre uma e outra (3 levas na fase 3) —
        /// entre as rachaduras de uma leva há terreno seguro, e a leva seguinte corta as mesmas frestas.</summary>
        IEnumerator MechRadialRifts()
        {
            int ph = ColPhase;
            float t1 = MechT(2.8f), t2 = MechT(2.1f);
            MechCast("FENDAS RADIAIS", "fique entre as rachaduras  →  elas giram!", t1 + t2);
            // Rifts are 45° apart, so a 0 to 45° start offset covers every distinct layout.
            float a0 = Random.Range(0f, 45f);
            int sets = ph == 3 ? 3 : 2;
            for (int s = 0; s < sets; s++)
            {
                Vector3 at = GPos;
                float tw = s == 0 ? t1 : t2;
                // Each set turns 22.5°, half the spacing, so its rifts run along the previous
                // set's gaps. Set 2 at +45° retraces set 0's lines.
                float off = a0 + s * 22.5f;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 dir = Quaternion.Euler(0, off + i * 45f, 0) * Vector3.forward;
                    // Rifts start half a bodyRadius out from the centre and run 46 units long and
                    // 5.5 wide.
                    Telegraph.Line(at + dir * (owner.bodyRadius * 0.5f), dir, 46f, 5.5f, tw, TC(true), owner);
                }
                Sfx.Play(Snd.Land, 0.9f * MobVol, 0.5f);
                yield return W(tw);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 dir = Quaternion.Euler(0, off + i * 45f, 0) * Vector3.forward;
                    Vector3 from = at + dir * (owner.bodyRadius * 0.5f);
                    HitLine(from, dir, 46f, 5.5f, 0.9f);
                    Fx.Shot(4, from, dir, 46f, d.fx, 1.2f, 0.6f);
                    // The boom marks each rift's midpoint, 23 units out.
                    MechBoom(from + dir * 46f * 0.5f, 4f);
                }
                Fx.Shake(1.1f, 0.45f);
                Sfx.Play(Snd.WallSlam, 1f * MobVol, 0.5f);
                Sfx.Play(Snd.UltBoom, 0.8f * MobVol, 0.55f);
            }
            // MechEnd runs only after every set, so superArmor holds for the whole sequence.
            MechEnd();
            yield return W(0.8f);
        }
    }
}
