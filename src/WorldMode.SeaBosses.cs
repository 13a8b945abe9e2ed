/*
 * Runs the sea-boss encounters, a kraken and a ghost ship, in realm 0 while the player is at sea.
 * Each frame UpdateSeaBosses first fires any due entries of seaEvts, which are delayed actions
 * tied to a boss. It then applies the whirlpool's spin and drift to the boat. Finally it walks
 * seaBosses, spawning, despawning, waking or sleeping each one by its distance from the player,
 * and calls that boss's behaviour tick. Attacks draw a telegraph and hand the damage to SeaAt with
 * a delay, so the hit lands after the warning. SeaLineHit and SeaRadial then hurt both the boat
 * and the boss's enemies.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void UpdateSeaBosses(float dt)
        {
            // Nothing runs in the sky, in dungeons, off realm 0 or without a player, so pending
            // events and timers simply wait.
            if (gen == null || gen.realm != 0 || player == null || inSky || inDungeon) return;
            EnsureSeaBosses();
            Vector3 pp = player.transform.position;
            float now = Time.time;
            // The loop runs backwards so that RemoveAt(i) only shifts entries that have already
            // been visited.
            for (int i = seaEvts.Count - 1; i >= 0; i--)
            {
                // a fired event may have cleared others from the list
                if (i >= seaEvts.Count) continue;
                SeaEvt ev = seaEvts[i];
                if (now < ev.at) continue;
                // The event is removed before it is invoked, and it is discarded without running
                // if its boss's fighter is gone or dead.
                seaEvts.RemoveAt(i);
                if (ev.sb.f != null && ev.sb.f.IsAlive) ev.a.Invoke();
            }

            // seaSpin is set by the whirlpool. For its duration the boat turns at 140 degrees a
            // second and drifts by seaPull. With a pull of 4 units a second over 2 seconds it
            // drifts up to 8 units, and any step that would leave deep water is skipped.
            if (seaSpin > 0f)
            {
                seaSpin -= dt;
                if (onBoat && boat != null)
                {
                    boatYaw += 140f * dt;
                    Vector3 np = boat.position + seaPull * dt;
                    if (gen.IsDeep(np.x, np.z)) boat.position = np;
                }
            }

            foreach (SeaBoss sb in seaBosses)
            {
                float homeD = Combat.Flat(sb.home - pp).magnitude;
                if (sb.f == null)
                {
                    // A boss with no fighter respawns once respawnAt has passed and the player is
                    // within 300 units of its home.
                    if (now >= sb.respawnAt && homeD < 300f) SpawnSeaBoss(sb);
                    continue;
                }

                if (!sb.f.IsAlive) continue;
                float d = Combat.Flat(sb.f.transform.position - pp).magnitude;
                // Despawning needs both the home and the boss itself to be over 460 units away.
                // That is well past the 300-unit spawn range, so the boss cannot flip between
                // spawned and gone at one distance.
                if (homeD > 460f && d > 460f)
                {
                    DespawnSeaBoss(sb);
                    continue;
                }

                bool able = player.IsAlive && !dead;
                // keep is looser than engage by 50 units of aggro and 30 of leash, so the boss
                // does not flicker at the edge. With aggro 80 it wakes inside 80 units but sleeps
                // only beyond 130. Leaving the boat, or dying, also puts it to sleep.
                bool engage = able && onBoat && boat != null && d < sb.def.aggro && homeD < sb.def.leash;
                bool keep = able && onBoat && boat != null && d < sb.def.aggro + 50f
                            && homeD < sb.def.leash + 30f;
                if (!sb.awake && engage) WakeSeaBoss(sb);
                else if (sb.awake && !keep) SleepSeaBoss(sb);

                if (sb.kraken) TickKraken(sb, dt, pp);
                else TickGhostShip(sb, dt, pp);

                // A drop of more than 0.5 hp since the last frame starts a quarter-second shake,
                // which TickKraken uses to jitter the visual.
                if (sb.f.hp < sb.lastHp - 0.5f) sb.hitShake = 0.25f;
                sb.lastHp = sb.f.hp;
                // While asleep the boss regains 4% of its max hp each second, so an empty bar
                // refills in 25 seconds.
                if (!sb.awake && sb.f.hp < sb.f.maxHp)
                    sb.f.hp = Mathf.Min(sb.f.maxHp, sb.f.hp + sb.f.maxHp * 0.04f * dt);

                // boss is claimed only while this boss is awake and within 110 units, and it is
                // released only if this boss held it.
                if (sb.awake && d < 110f) boss = sb.f;
                else if (boss == sb.f) boss = null;
            }
        }

        /// <summary>
        /// Builds the boss fighter at its home, sunk below the surface, and resets every per-life
        /// field. With no def it does nothing, so sb.f stays null and the next update tries again.
        /// </summary>
        void SpawnSeaBoss(SeaBoss sb)
        {
            MonsterDef def = sb.def;
            if (def == null) return;
            float sink = sb.kraken ? 8f : 9f;
            GameObject go = new GameObject(def.name);
            go.transform.SetParent(root, true);
            // The body sits sink units below y 1, and the SeaVis pivot below is raised by the same
            // sink, which returns the visual origin to y 1.
            go.transform.position = new Vector3(sb.home.x, 1f - sink, sb.home.z);
            Fighter f = go.AddComponent<Fighter>();
            f.InitMonster(def, def.lvMin, new MonsterBrain(def, sb.home));
            // The fighter is frozen with its controller off, because SeaMove moves it by writing
            // the transform directly.
            f.frozen = true;
            if (f.cc != null) f.cc.enabled = false;
            f.facing = Vector3.back;
            fighters.Add(f);
            sb.f = f;
            sb.lastHp = f.hp;
            sb.awake = false;
            sb.divesDone = 0;
            // A dive value of -1 means not diving, while a value of 0 or more counts the seconds
            // into a dive.
            sb.dive = -1f;
            sb.yaw = 180f;
            sb.atkCd = 2.5f;
            sb.specialCd = 8f;
            sb.callCd = 10f;
            sb.tents.Clear();
            sb.beard.Clear();
            sb.vis = VoxelFactory.Pivot(go.transform, new Vector3(0f, sink, 0f), "SeaVis");
            if (sb.kraken)
            {
                BuildKrakenVis(sb);
                // The kraken starts at visY -20, under water, and TickKraken raises it on waking.
                // The ghost ship starts level and gets a longer hit shape.
                sb.visY = -20f;
                return;
            }

            BuildGhostShipVis(sb);
            sb.visY = 0f;
            f.hitHalfLen = 14f;
            f.bodyRadius = 5.2f;
        }

        void DespawnSeaBoss(SeaBoss sb)
        {
            // Pending events are dropped first so none of them fire against a destroyed fighter.
            // Setting f to null hands the boss back to the respawn check in UpdateSeaBosses.
            seaEvts.RemoveAll(e => e.sb == sb);
            if (sb.f != null)
            {
                fighters.Remove(sb.f);
                if (boss == sb.f) boss = null;
                Destroy(sb.f.gameObject);
            }

            sb.f = null;
            sb.awake = false;
            sb.tents.Clear();
            sb.beard.Clear();
        }

        void WakeSeaBoss(SeaBoss sb)
        {
            sb.awake = true;
            sb.atkCd = 2.6f;
            MonsterDef def = sb.def;
            Vector3 pp = player.transform.position;
            Vector3 off = Combat.Flat(sb.f.transform.position - pp);
            // Records the player-to-boss angle at the moment of waking, measured with Atan2(z, x)
            // in the XZ plane.
            sb.orbitAng = Mathf.Atan2(off.z, off.x);
            if (sb.kraken)
            {
                Fx.Banner("O KRAKEN DESPERTOU",
                    "chefe dos mares  •  use os canhões do navio (Q/E)  •  desvie das áreas marcadas",
                    def.fx, 3.4f);
                Sfx.Play(Snd.UltBoom, 0.9f, 0.5f, 0f);
                Fx.Shake(1f, 0.8f);
            }
            else
            {
                Fx.Banner("O NAVIO FANTASMA",
                    "o Capitão Morvaal quer a sua alma  •  canhões do navio (Q/E)  •  saia das linhas de tiro",
                    def.fx, 3.4f);
                Sfx.Play(Snd.Gong, 0.9f, 0.6f, 0f);
                Fx.Flash(def.fx, 0.25f);
            }

            // Without ShipHasCannons the player gets the warning to flee, and the firing hint is
            // skipped.
            if (!ShipHasCannons)
            {
                AddChat("Sistema",
                    "Só os canhões de uma caravela ou de um galeão ferem os chefes dos mares. Fuja e volte com um navio armado!",
                    def.fx);
                return;
            }

            AddChat("Sistema", def.name + " apareceu! Q dispara a bateria da esquerda, E a da direita.", def.fx);
        }

        void SleepSeaBoss(SeaBoss sb)
        {
            sb.awake = false;
            seaEvts.RemoveAll(e => e.sb == sb);
            foreach (SeaTentacle t in sb.tents) t.slamT = -1f;
            if (boss == sb.f) boss = null;
            sb.dive = -1f;
        }

        void SeaLineHit(SeaBoss sb, Vector3 from, Vector3 dir, float len, float width, float dmg, Color c,
            HashSet<Fighter> once = null, float shipMul = 0.8f)
        {
            // The boat takes damage at the point of the line nearest to it, clamped to the range 0
            // to len, scaled by damageMult and shipMul.
            if (ShipInLine(from, dir, len, width))
                DamageShip(dmg * sb.f.damageMult * shipMul,
                    from + dir * Mathf.Clamp(Vector3.Dot(Combat.Flat(boat.position - from), dir), 0f, len));
            // The enemies are copied into seaTmp first, so the hits below are not applied while
            // Combat.Enemies is being walked.
            seaTmp.Clear();
            foreach (Fighter e in Combat.Enemies(sb.f)) seaTmp.Add(e);
            foreach (Fighter e in seaTmp)
            {
                if (once != null && once.Contains(e)) continue;
                Vector3 rel = Combat.Flat(e.transform.position - from);
                float along = Vector3.Dot(rel, dir);
                // A fighter counts as on the line when it lies from 1 unit before the start to 1
                // unit past the end. Its side distance must also be within half the width plus its
                // bodyRadius plus 0.8. For a width of 4.4 and a radius of 0.5, that limit is 3.5.
                if (along < -1f || along > len + 1f) continue;
                if ((rel - dir * along).magnitude > width * 0.5f + e.bodyRadius + 0.8f) continue;
                HitInfo h = Combat.Hit(dmg, 0.3f, c, 0f, true, false);
                h.attacker = sb.f;
                h.knockback = dir * 6f;
                // When a once set is passed, a fighter that actually took the hit is added to it
                // and is skipped by later calls that share the set.
                if (e.TakeHit(h)) once?.Add(e);
            }
        }

        int SeaRadial(SeaBoss sb, Vector3 center, float radius, float dmg, Color c)
        {
            // The boat takes 0.8 of the damage if it is inside the circle. The count returned by
            // Combat.Radial lets KrakenInk flash the screen only when a cloud hit something.
            if (ShipInCircle(center, radius)) DamageShip(dmg * sb.f.damageMult * 0.8f, center);
            return Combat.Radial(sb.f, center, radius, Combat.Hit(dmg, 0.35f, c, 0f, true, false), 8f, null);
        }

        void SeaSplash(Vector3 p, float size, Color tint)
        {
            p.y = 1.2f;
            // Particle counts grow with size, while speeds and scales grow with its square root.
            // At size 0.9 this gives 16 burst bits and 9 motes.
            float root2 = Mathf.Sqrt(size);
            Fx.Burst(p, VoxelFactory.Hex("e8f8ff"), (int)(18f * size), 7f * size, 0.18f * root2, 0.9f, 12f, 1.4f,
                null);
            for (int i = 0; i < (int)(10f * size); i++)
                Fx.Mote(p + Random.insideUnitSphere * size * 1.5f,
                    Vector3.up * Random.Range(6f, 12f) * root2 + Random.insideUnitSphere * 2f,
                    Color.white, tint, 0.25f * root2, 1.1f, 14f);
            Fx.Ring(p, 0.5f, VoxelFactory.Hex("cfeeff"), 28, 6f * root2, 0.1f, 0.3f, 0.7f);
        }

        static Vector3 SeaY(Vector3 p, float up = 0.25f)
        {
            // Puts a point at height 1 plus up, the level that spawning and the telegraphs use as
            // the sea surface.
            p.y = 1f + up;
            return p;
        }

        void TickKraken(SeaBoss sb, float dt, Vector3 pp)
        {
            Transform tr = sb.f.transform;
            float now = Time.time;
            // Away from a dive, an awake kraken aims for a point 19 units from the player on its
            // own side, but never more than 150 units from home. An asleep kraken drifts home at 3
            // units a second.
            if (sb.dive < 0f)
            {
                Vector3 goal = sb.home;
                if (sb.awake)
                {
                    Vector3 away = Combat.Flat(tr.position - pp);
                    if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
                    goal = pp + away.normalized * 19f;
                    Vector3 off = Combat.Flat(goal - sb.home);
                    if (off.magnitude > 150f) goal = sb.home + off.normalized * 150f;
                }

                SeaMove(sb, goal, sb.awake ? sb.def.speed : 3f, dt);
            }

            Vector3 look = sb.awake ? Combat.Flat(pp - tr.position) : Vector3.back;
            if (look.sqrMagnitude > 0.01f)
                sb.yaw = Mathf.MoveTowardsAngle(sb.yaw, Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg, 45f * dt);
            // The visual sinks to -24 during a dive and rests at -20 while asleep, moving at 12
            // units a second when diving and 5 otherwise.
            float wantY = sb.dive >= 0f ? -24f : sb.awake ? 0f : -20f;
            sb.visY = Mathf.MoveTowards(sb.visY, wantY, (sb.dive >= 0f ? 12f : 5f) * dt);
            float bob = Mathf.Sin(now * 0.8f) * 0.35f + SeaH(tr.position.x, tr.position.z, now);
            float shake = sb.hitShake > 0f ? Mathf.Sin(now * 70f) * 0.18f : 0f;
            sb.hitShake -= dt;
            sb.vis.localPosition = new Vector3(shake, 8f + sb.visY + bob, 0f);
            sb.vis.localRotation = Quaternion.Euler(Mathf.Sin(now * 0.6f) * 2.5f, sb.yaw,
                Mathf.Sin(now * 0.7f) * 2.5f);
            sb.f.facing = Quaternion.Euler(0f, sb.yaw, 0f) * Vector3.forward;
            AnimateTentacles(sb, now, dt);

            sb.fogT -= dt;
            if (sb.fogT <= 0f)
            {
                // Fog puffs come every 0.12 seconds near the surface and every 0.25 seconds once
                // the visual is deeper than 6 units.
                sb.fogT = sb.visY < -6f ? 0.25f : 0.12f;
                using (NetSync.Scope __sandboxScope = NetSync.Local())
                {
                    Fx.Mote(SeaY(tr.position, 0.1f)
                            + new Vector3(Random.Range(-7f, 7f), 0f, Random.Range(-7f, 7f)),
                        Vector3.up * Random.Range(0.5f, 1.5f), new Color(1f, 1f, 1f, 0.85f),
                        VoxelFactory.Hex("8ad0f0"), Random.Range(0.25f, 0.55f), 1.4f, 0f);
                }
            }

            if (!sb.awake) return;
            if (sb.dive >= 0f)
            {
                TickKrakenDive(sb, dt, pp);
                return;
            }

            float hpf = sb.f.HpFrac;
            // && binds tighter than ||, so the first dive starts below 55% hp and the second below
            // 22%. divesDone makes each one happen only once.
            if (sb.divesDone == 0 && hpf < 0.55f || sb.divesDone == 1 && hpf < 0.22f)
            {
                StartKrakenDive(sb);
                return;
            }

            sb.atkCd -= dt;
            sb.specialCd -= dt;
            // No attack starts while the body is still rising past -2, for example just after
            // surfacing from a dive.
            if (sb.atkCd > 0f || sb.visY < -2f) return;
            bool enraged = hpf < 0.4f;
            sb.atkCd = enraged ? 2.1f : 2.8f;
            float roll = Random.value;
            // When the whirlpool is ready, the odds are 35% whirlpool, 35% slam and 30% ink. When
            // it is not ready, a low roll falls through to the slam, giving 70% slam and 30% ink.
            if (sb.specialCd <= 0f && roll < 0.35f)
            {
                sb.specialCd = 13f;
                KrakenWhirlpool(sb, pp);
                return;
            }

            if (roll < 0.7f)
            {
                KrakenSlam(sb, pp, 0f);
                if (enraged)
                {
                    Vector3 jit = Random.insideUnitSphere * 7f;
                    jit.y = 0f;
                    KrakenSlam(sb, pp + jit, 0.45f);
                }
            }
            else
            {
                KrakenInk(sb, pp, enraged ? 7 : 5);
            }
        }

        void SeaMove(SeaBoss sb, Vector3 goal, float speed, float dt)
        {
            Transform visT = sb.f.transform;
            Vector3 from = visT.position;
            Vector3 to = Combat.Flat(goal - from);
            float d = to.magnitude;
            // Moves flat toward the goal by at most speed times dt and stops within 0.5 units. A
            // step is refused if the point 9 units beyond it is not deep, so the boss halts short
            // of shallow water.
            if (d < 0.5f) return;
            Vector3 dir = to / d;
            Vector3 np = from + dir * Mathf.Min(d, speed * dt);
            if (!gen.IsDeep(np.x + dir.x * 9f, np.z + dir.z * 9f)) return;
            visT.position = np;
        }

        void KrakenSlam(SeaBoss sb, Vector3 target, float delay)
        {
            // the free tentacle closest to the target
            SeaTentacle pick = null;
            float best = float.MaxValue;
            foreach (SeaTentacle t in sb.tents)
            {
                if (t.slamT >= 0f) continue;
                float d = Combat.Flat(t.yaw.position - target).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    pick = t;
                }
            }

            // With every tentacle already mid-slam, the attack is skipped.
            if (pick == null) return;
            Vector3 o = SeaY(pick.yaw.position, 0.25f);
            Vector3 aim = Combat.Flat(target - o);
            if (aim.sqrMagnitude < 0.01f) aim = sb.f.facing;
            // The reach is the distance plus 4, kept between 10 and 23. A target 8 units away
            // gives 12, and one 25 units away gives 23.
            float len = Mathf.Clamp(aim.magnitude + 4f, 10f, 23f);
            Vector3 dir = aim.normalized;
            float windup = 1.35f + delay;
            pick.slamT = 0f;
            pick.windup = windup;
            // The slam yaw is stored relative to the body yaw because AnimateTentacles applies it
            // as the tentacle's local rotation.
            pick.slamYaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg - sb.yaw;
            Telegraph.Line(o, dir, len, 4.4f, windup, Telegraph.Heavy, sb.f);
            Color c = sb.def.fx;
            // The damage lands 0.1 seconds after the windup ends, just behind the tentacle's
            // strike, with a splash every 4 units along the line.
            SeaAt(sb, windup + 0.1f, () =>
            {
                SeaLineHit(sb, o, dir, len, 4.4f, sb.def.dmg * 1.15f, c);
                for (float s = 4f; s <= len; s += 4f)
                    SeaSplash(o + dir * s, 0.9f, VoxelFactory.Hex("bfeaff"));
                Fx.Shake(0.55f, 0.35f);
                Sfx.Play(Snd.WallSlam, 0.9f, 0.6f, 0.06f);
                Sfx.Play(Snd.Splash, 1f, 0.7f, 0.06f);
            });
        }

        void KrakenInk(SeaBoss sb, Vector3 pp, int n)
        {
            Vector3 mouth = sb.vis.position + Vector3.up * 11f;
            Color ink = VoxelFactory.Hex("2a1030");
            Color inkHi = VoxelFactory.Hex("6a2a6a");
            for (int i = 0; i < n; i++)
            {
                // the first cloud goes where the player is standing; the rest are random
                Vector3 t = i == 0
                    ? pp
                    : pp + new Vector3(Random.Range(-10f, 10f), 0f, Random.Range(-10f, 10f));
                t = SeaY(t);
                // Each cloud lands 0.12 seconds after the last. Five clouds land from 1.55 to 2.03
                // seconds.
                float eta = 1.55f + i * 0.12f;
                Telegraph.Circle(t, 3.8f, eta, VoxelFactory.Hex("b04aff"), sb.f);
                const float Life = 1.15f;
                Vector3 pt = t;
                // The glob is launched Life seconds before impact. Its velocity is the distance to
                // the target divided by Life, plus an upward push of 9 times Life.
                SeaAt(sb, eta - Life, () =>
                {
                    Vector3 v = (pt - mouth) / Life + Vector3.up * (9f * Life);
                    using (Fx.EssentialScope __vfxScope = Fx.Essential())
                    {
                        Fx.Mote(mouth, v, ink, inkHi, 1.2f, Life, 18f);
                        Fx.Mote(mouth, v * 0.98f, inkHi, ink, 0.7f, Life, 18f);
                    }
                    if (Random.value < 0.4f) Sfx.Play(Snd.Glug, 0.7f, 0.6f, 0.06f);
                });
                SeaAt(sb, eta, () =>
                {
                    int hits = SeaRadial(sb, pt, 3.8f, sb.def.dmg * 0.75f, ink);
                    Fx.Burst(pt + Vector3.up * 0.4f, ink, 26, 7f, 0.3f, 0.9f, 10f, 1f, inkHi);
                    Fx.Ring(pt, 0.5f, inkHi, 24, 7f, 0.1f, 0.35f, 0.8f);
                    Sfx.Play(Snd.Splash, 0.8f, 0.6f, 0.06f);
                    if (hits > 0) Fx.Flash(VoxelFactory.Hex("1a0820"), 0.35f);
                });
            }

            Sfx.Play(Snd.Glug, 1f, 0.45f, 0.06f);
        }

        void KrakenWhirlpool(SeaBoss sb, Vector3 pp)
        {
            Vector3 t = SeaY(pp);
            // RuneTrigger serves as the telegraph time, the strike delay and the splash size. The
            // four ring events fire at 0, 0.5, 1 and 1.5 seconds.
            Telegraph.Circle(t, 11f, RuneTrigger, Telegraph.Heavy, sb.f);
            Fx.Text("Redemoinho!", pp + Vector3.up * 3.2f, VoxelFactory.Hex("8ad0f0"), 1.1f, 1.4f);
            // the ground ring tightens every half second until the whirlpool strikes
            for (int k = 0; k < 4; k++)
                SeaAt(sb, k * 0.5f, () =>
                {
                    using (Fx.EssentialScope __vfxScope = Fx.Essential())
                    {
                        Fx.Ring(t, 9.9f, VoxelFactory.Hex("cfeeff"), 32, -6f, 0.15f, 0.3f, 0.7f);
                    }
                });
            SeaAt(sb, RuneTrigger, () =>
            {
                SeaRadial(sb, t, 11f, sb.def.dmg * 1.3f, VoxelFactory.Hex("8ad0f0"));
                SeaSplash(t, RuneTrigger, VoxelFactory.Hex("8ad0f0"));
                Fx.Shake(0.7f, 0.5f);
                Sfx.Play(Snd.Vortex, 1f, 0.6f, 0.06f);
                // The spin reaches 13 units, past the 11-unit damage radius. It sets 2 seconds of
                // spin and a drift of 4 units a second toward the kraken, or no drift when the two
                // are within 1 unit of each other.
                if (onBoat && player != null
                           && Combat.Flat(player.transform.position - t).magnitude < 13f)
                {
                    seaSpin = 2f;
                    Vector3 lull = Combat.Flat(sb.f.transform.position - player.transform.position);
                    seaPull = lull.sqrMagnitude > 1f ? lull.normalized * 4f : Vector3.zero;
                }
            });
        }

        void StartKrakenDive(SeaBoss sb)
        {
            // The dive clock starts at 0, and any slams in progress are cancelled so their
            // tentacles return to rest.
            sb.dive = 0f;
            sb.divesDone++;
            foreach (SeaTentacle t in sb.tents) t.slamT = -1f;
            Fx.Text("O Kraken mergulhou...", player.transform.position + Vector3.up * 3.4f,
                sb.def.fx, 1.2f, 2f);
            SeaSplash(sb.f.transform.position, 2.5f, VoxelFactory.Hex("8ad0f0"));
            Sfx.Play(Snd.Splash, 1f, 0.5f, 0.06f);
        }

        void TickKrakenDive(SeaBoss sb, float dt, Vector3 pp)
        {
            float was = sb.dive;
            sb.dive += dt;
            // The invulnerability is renewed every frame of the dive and cleared when the kraken
            // surfaces.
            sb.f.invuln = 0.5f;
            // The was check makes the relocation happen on the single frame the clock crosses 1.7
            // seconds.
            if (was < 1.7f && sb.dive >= 1.7f)
            {
                Vector3 from = sb.f.transform.position;
                Vector3 target = from;
                // Up to 12 random points on a 14-unit ring around the player are tried. A point is
                // accepted only if it and the four points 8 units away along the axes are all
                // deep. If none passes, the kraken surfaces where it is.
                for (int k = 0; k < 12; k++)
                {
                    float an = Random.value * Mathf.PI * 2f;
                    Vector3 c = pp + new Vector3(Mathf.Cos(an), 0f, Mathf.Sin(an)) * 14f;
                    if (gen.IsDeep(c.x, c.z) && gen.IsDeep(c.x + 8f, c.z)
                                             && gen.IsDeep(c.x - 8f, c.z)
                                             && gen.IsDeep(c.x, c.z + 8f)
                                             && gen.IsDeep(c.x, c.z - 8f))
                    {
                        target = c;
                        break;
                    }
                }

                Transform tv = sb.f.transform;
                tv.position = new Vector3(target.x, tv.position.y, target.z);
                Vector3 marsh = SeaY(target);
                Telegraph.Circle(marsh, 9.5f, 1.4f, Telegraph.Heavy, sb.f);
                for (int k = 0; k < 6; k++)
                    using (NetSync.Scope __sandboxScope = NetSync.Local())
                    {
                        using (Fx.EssentialScope __vfxScope = Fx.Essential())
                        {
                            Fx.Mote(marsh + Random.insideUnitSphere * 4f, Vector3.up * 2f,
                                Color.white, VoxelFactory.Hex("8ad0f0"), 0.5f, 1.2f);
                        }
                    }
            }

            // The kraken surfaces at 3.1 seconds, which is the 1.7-second relocation plus the
            // 1.4-second telegraph. It hits 1.5 times its damage inside 9.5 units and can attack
            // again 1.2 seconds later.
            if (sb.dive < 3.1f) return;
            sb.dive = -1f;
            sb.visY = -7f;
            sb.f.invuln = 0f;
            Vector3 surf = sb.f.transform.position;
            Vector3 su = SeaY(surf);
            SeaRadial(sb, su, 9.5f, sb.def.dmg * 1.5f, sb.def.fx);
            SeaSplash(surf, 3.2f, VoxelFactory.Hex("8ad0f0"));
            Fx.Shake(1.1f, 0.7f);
            Sfx.Play(Snd.UltBoom, 1f, 0.55f, 0.06f);
            Sfx.Play(Snd.Splash, 1f, 0.5f, 0.06f);
            Fx.Banner("KRAKEN FURIOSO", "os tentáculos ficaram mais rápidos", sb.def.fx, 2f);
            sb.atkCd = 1.2f;
        }

        void AnimateTentacles(SeaBoss sb, float t, float dt)
        {
            foreach (SeaTentacle te in sb.tents)
            {
                // At rest, the first segment's pitch sways between 12 and 40 degrees and the other
                // segments' curl between 3 and 15, each tentacle offset by its phase.
                float rest = 26f + Mathf.Sin(t * 1.05f + te.phase) * 14f;
                float reachR = 9f + Mathf.Sin(t * 1.6f + te.phase * 2f) * 6f;
                float r = rest;
                float rr = reachR;
                float roll = Mathf.Sin(t * 0.9f + te.phase) * 12f;
                float sway = 6f;
                // A slam runs in stages. During the windup the tentacle rears back to -14. It then
                // strikes to 84 over 0.16 seconds and holds there until 1.1 seconds past the
                // windup. It returns to rest over the next 0.9 seconds, after which it is free
                // again.
                if (te.slamT >= 0f)
                {
                    te.slamT += dt;
                    float wind = te.windup;
                    if (te.slamT < wind)
                    {
                        float u = Mathf.SmoothStep(0f, 1f, te.slamT / wind);
                        r = Mathf.Lerp(rest, -14f, u);
                        rr = Mathf.Lerp(reachR, -6f, u);
                    }
                    else if (te.slamT < wind + 0.16f)
                    {
                        // strike down the fired line
                        float sw = (te.slamT - wind) / 0.16f;
                        r = Mathf.Lerp(-14f, 84f, sw);
                        rr = Mathf.Lerp(-6f, 1.2f, sw);
                    }
                    else if (te.slamT < wind + 1.1f)
                    {
                        // held down a beat, then pulled back
                        r = 84f;
                        rr = 1.2f;
                    }
                    else if (te.slamT < wind + 2f)
                    {
                        float back = (te.slamT - wind - 1.1f) / 0.9f;
                        r = Mathf.Lerp(84f, rest, back);
                        rr = Mathf.Lerp(1.2f, reachR, back);
                    }
                    else
                    {
                        te.slamT = -1f;
                    }

                    roll = 0f;
                    sway = 1.5f;
                    // A slamming tentacle turns toward its slam yaw at rate 9, while an idle one
                    // eases back to restYaw at rate 2.
                    te.yaw.localRotation = Quaternion.Slerp(te.yaw.localRotation,
                        Quaternion.Euler(0f, te.slamYaw, 0f), Mathf.Clamp01(dt * 9f));
                }
                else
                {
                    te.yaw.localRotation = Quaternion.Slerp(te.yaw.localRotation,
                        Quaternion.Euler(0f, te.restYaw, 0f), Mathf.Clamp01(dt * 2f));
                }

                // The root segment takes the main pitch, and the later segments share the curl
                // plus a wave that travels along the chain.
                te.segs[0].localRotation = Quaternion.Euler(r, 0f, roll);
                for (int s = 1; s < te.segs.Length; s++)
                    te.segs[s].localRotation = Quaternion.Euler(rr
                            + Mathf.Sin(t * 2.2f + te.phase + s * 0.7f) * sway,
                        0f,
                        Mathf.Sin(t * 1.3f + s * 0.5f + te.phase) * 4f);
            }
        }

        static GameObject SeaCube(Transform p, Vector3 pos, Vector3 size, Color c,
            bool glow = false)
        {
            // Wraps VoxelFactory.Cube with the remaining flags fixed and the name "v", so glow is
            // the only option.
            return VoxelFactory.Cube(p, pos, size, c, glow, false, true, "v");
        }
    }
}
