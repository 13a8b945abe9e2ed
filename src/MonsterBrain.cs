using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Enemy AI. Leaves home, finds the nearest enemy, orbits in its preferred
    // range, winds up and fires its basic + specials. Drops its target and walks
    // home (regenerating) if you leave its leash.
    public class MonsterBrain : IFighterBrain
    {
        private readonly MonsterDef d;
        public Vector3 home;
        private float thinkTimer = 0f;
        public Fighter target;
        private float wanderTimer = 0f;
        private Vector3 wanderPoint;
        private Vector3 strafe;
        private float strafeTimer = 0f;
        private float hookCd = 4f;
        private float lungeCd = 2.5f;
        public bool returning;
        public bool relentless;   // world mobs / raid mobs: never go home, always chase
        public float leashBonus;  // +range while holding the crossroads point
        public bool raidMob;      // the big gear-tier raid mobs: pull hook, lunges
        public bool hook;         // throws a towing chain at the player
        public bool lunge;        // closes distance with a burst of speed
        private float attackTimer = 1f;
        private float hookWind;
        private Vector3 hookDir;

        public MonsterBrain(MonsterDef def, Vector3 home)
        {
            d = def;
            this.home = home;
            wanderPoint = home;
        }

        public FighterCommand Tick(Fighter self)
        {
            FighterCommand cmd = default;
            float dt = Time.deltaTime;
            Vector3 pos = self.transform.position;
            float fromHome = Combat.Flat(pos - home).magnitude;

            if (relentless)
            {
                returning = false;  // world mobs have no leash — they never fall back to respawn
            }
            // While returning, the mob ignores targets entirely and regenerates 30% of maxHp per
            // second until it is within 2.5 m of home, so a full heal takes about 3.3 s of
            // walking.
            if (returning)
            {
                if (fromHome < 2.5f) returning = false;
                else
                {
                    cmd.move = Combat.Flat(home - pos).normalized;
                    self.hp = Mathf.Min(self.maxHp, self.hp + self.maxHp * 0.3f * dt);
                    return cmd;
                }
            }

            // re-validate / re-acquire the target at 4 Hz
            thinkTimer -= dt;
            if (thinkTimer <= 0f)
            {
                thinkTimer = 0.25f;
                // A target is dropped when dead, stealthed, or, for non-relentless mobs, farther
                // than 2.5x the aggro radius plus leashBonus; e.g. aggro 8 with no bonus lets a
                // chase run to 20 m before re-acquiring.
                if (target != null &&
                    (!target.IsAlive || target.Stealthed ||
                     (!relentless && Combat.Flat(target.transform.position - pos).magnitude > d.aggro * 2.5f + leashBonus)))
                    target = null;
                if (target == null)
                {
                    target = Combat.NearestEnemy(self, d.aggro);
                    // With no enemy in aggro range, the last attacker is taken back only while it
                    // is alive and visible and either the mob is relentless or it was hurt within
                    // the last 6 s.
                    if (target == null && self.lastAttacker != null && self.lastAttacker.IsAlive &&
                        !self.lastAttacker.Stealthed &&
                        (relentless || Time.time - self.lastHurtTime < 6f))
                        target = self.lastAttacker;
                    if (target == null && WorldMode.I != null) target = WorldMode.I.AllyTarget(self, 11f); // back up nearby party
                }
                // regional mobs only fight their own region — the searching player must set foot in it
                if (target != null && d.colossus >= 0)
                {
                    Vector3 e = target.transform.position;
                    // "region K+1" is the bounty-camp range for world genome region K.
                    if (WorldGen.FKRegion(e.x, e.z) != d.colossus + 1 && WorldGen.FKRegion(pos.x, pos.z) != d.colossus + 1)
                    {
                        target = null;
                        returning = true;
                        return cmd;
                    }
                }
            }
            // Leash is measured from home, not from the target, so a relentless-free mob gives up
            // once it has been dragged past d.leash + leashBonus however close the target is;
            // returning the empty command idles it for this frame.
            if (target != null && fromHome > d.leash + leashBonus && !relentless)
            {
                target = null;
                returning = true;    // went too far, the boss gives up — world mobs / raid mobs never do
                return cmd;
            }

            if (target == null)
            {
                wanderTimer -= dt;
                if (wanderTimer <= 0f)
                {
                    wanderTimer = Random.Range(3f, 7f);
                    Vector2 c = Random.insideUnitCircle * 6f;
                    wanderPoint = home + new Vector3(c.x, 0f, c.y);
                }
                Vector3 toPoint = Combat.Flat(wanderPoint - pos);
                // Wandering is at 40% speed and stops inside 0.8 m of the point to avoid jitter
                // around it.
                if (toPoint.magnitude > 0.8f) cmd.move = toPoint.normalized * 0.4f;
                // Out of combat a leashed mob heals 5% of maxHp per second; relentless mobs do
                // not.
                if (self.hp < self.maxHp && !relentless) self.hp = Mathf.Min(self.maxHp, self.hp + self.maxHp * 0.05f * dt);
                return cmd;
            }

            Vector3 to = Combat.Flat(target.transform.position - pos);
            // Distance is gap between bodies: the target's full radius plus 60% of our own radius
            // is subtracted, clamped at zero, so big mobs measure ranges from near their surface.
            float dist = Mathf.Max(0f, to.magnitude - target.bodyRadius - self.bodyRadius * 0.6f);
            // Falls back to the current facing when the target is nearly on top of us, avoiding
            // normalizing a near-zero vector.
            Vector3 dir = to.sqrMagnitude > 0.001f ? to.normalized : self.facing;
            cmd.aim = dir;

            bool ranged = d.basic == MAttack.Spit;
            // Melee reach grows with scale only above 1.25 (scale * 0.8 > 1); e.g. range 2 at
            // scale 2.5 gives 4 m, while spitters keep d.range as is.
            float atkRange = ranged ? d.range : d.range * Mathf.Max(1f, d.scale * 0.8f);
            // Spitters hold at 7 m and back off under 4 m; melee mobs close until 75% of their
            // reach, then strafe.
            float hold = ranged ? 7f : atkRange * 0.75f;
            strafeTimer -= dt;
            if (strafeTimer <= 0f)
            {
                strafeTimer = Random.Range(0.8f, 1.8f);
                // A perpendicular sidestep of length 0.5 with random side, rerolled every 0.8–1.8
                // s.
                strafe = Vector3.Cross(Vector3.up, dir) * (Random.value < 0.5f ? -1f : 1f) * 0.5f;
            }
            if (dist > hold) cmd.move = dir;
            else if (ranged && dist < 4f) cmd.move = (-dir + strafe).normalized;
            else cmd.move = strafe * 0.6f;

            // raid mobs juggle a few extra moves — a heavy pull hook, a leaping lunge
            if (raidMob && RaidMoves(self, ref cmd, pos, dir, dist, dt))
                return cmd;

            Weapon w = self.weapon;
            // Specials are checked before ult and basic, and a special that fires returns at once,
            // so only one action is issued per tick; the 60% roll keeps specials from firing the
            // first instant they are ready.
            if (w.cooldown[0] <= 0f && UseSpecial(d.special, dist) && Random.value < 0.6f) { cmd.skill1 = true; return cmd; }
            if (d.special2 != MSpecial.None && w.cooldown[1] <= 0f && UseSpecial(d.special2, dist) && Random.value < 0.6f)
            { cmd.skill2 = true; return cmd; }
            if (self.UltReady) { cmd.ult = true; return cmd; }

            attackTimer -= dt;
            // The basic timer ticks only when this point is reached, so frames spent on specials,
            // ult or raid moves do not count it down; 0.2 m of slack is allowed past the range.
            if (attackTimer <= 0f && dist <= atkRange + 0.2f)
            {
                cmd.basic = true;
                // Next basic comes after 85%–120% of attackRate to desync groups of mobs.
                attackTimer = d.attackRate * Random.Range(0.85f, 1.2f);
            }
            return cmd;
        }

        // the raid boss's pull hook (a wind-up, then a 14 m chain) and its lunge
        // (a burst of dash-movement closing the distance). true while one is using the turn.
        private bool RaidMoves(Fighter self, ref FighterCommand cmd, Vector3 pos, Vector3 dir, float dist, float dt)
        {
            // Both cooldowns run every tick this is called, including during a wind-up.
            hookCd -= dt; lungeCd -= dt;
            // During the wind-up the mob stands still and stays aimed at the direction locked when
            // the hook started, even if the target moves.
            if (hookWind > 0f)
            {   // an arm winds back — let the warning show, then the chain flies
                hookWind -= dt;
                cmd.move = Vector3.zero; cmd.aim = hookDir; self.facing = hookDir;
                if (hookWind <= 0f) ThrowHook(self, pos);
                return true;
            }
            // Busy or stunned mobs start no new hook or lunge, but a wind-up already underway
            // still finishes above.
            if (self.Busy || self.stunTimer > 0f) return false;
            if (hook && hookCd <= 0f && dist > 5f && dist < 13f && Random.value < 0.5f)
            {
                hookCd = Random.Range(8f, 12f); hookWind = 0.6f; hookDir = dir;
                Telegraph.Line(pos, dir, 14f, 1.6f, 0.6f, Telegraph.Danger, self);  // the hook's flight line
                self.Pose(new Vector3(-150f, 30f, 0f), new Vector3(-30f, 0f, 0f), new Vector3(-10f, 25f, 0f), 16f);
                using (NetSync.Local())
                    Fx.Text("!", pos + Vector3.up * (2.3f * d.scale), Telegraph.Danger, 1.2f, 0.6f);
                return true;
            }
            if (lunge && lungeCd <= 0f && dist > 3.5f && dist < 10f && Random.value < 0.45f)
            {
                lungeCd = Random.Range(5f, 8f);
                // Stops 1.2 m short of the target, capped at 9 m; dist > 3.5 keeps span positive.
                float span = Mathf.Min(dist - 1.2f, 9f);            // close to basic range, not over it
                self.facing = dir;
                // Speed is span over the 0.28 s dash time, e.g. an 8.8 m span gives about 31 m/s.
                self.Dash(dir * (span / 0.28f), 0.28f);             // short, sharp burst
                using (NetSync.Local())
                {
                    Fx.MobBurst(pos + Vector3.up * 0.3f, d.fx, 8, 4f, 0.1f, 0.4f, 6f, 0.5f);
                    Fx.MobRing(pos + Vector3.up * 0.2f, 0.4f, d.fx, 16, 5f, 0.1f, 0.15f, 0.35f);
                }
                Sfx.Play(Snd.Dash, 0.4f, 0.85f);
                // Lowers the basic timer only if it is above 0.3, so a strike lands soon after the
                // dash without delaying one already due.
                attackTimer = Mathf.Min(attackTimer, 0.3f);          // then strikes right as it lands
                return true;
            }
            return false;
        }

        // fires the hook: a heavy chain along hookDir. It
        // deals a hit and pulls a grazed target toward the wielder.
        private void ThrowHook(Fighter self, Vector3 pos)
        {
            self.ClearPose();
            Vector3 hand = pos + Vector3.up * (1.0f * d.scale);
            Color chain = Color.Lerp(d.fx, new Color(0.75f, 0.75f, 0.8f), 0.5f);
            Sfx.Play(Snd.HeavySwing, 0.55f, 1.25f);
            bool grabbed = false;
            if (target != null && target.IsAlive)
            {
                Vector3 tp = target.transform.position;
                Vector3 rel = Combat.Flat(tp - pos);
                float along = Vector3.Dot(rel, hookDir);
                Vector3 lateral = rel - hookDir * along;
                float reach = lateral.magnitude;
                // Hits only a target in front along the locked line, within 14.5 m ahead and
                // within 0.8 m plus its body radius sideways.
                if (along > 0f && along < 14.5f && reach < 0.8f + target.bodyRadius)
                {
                    grabbed = true;
                    HitInfo h = Combat.Hit(d.dmg * 0.45f, 0.35f, d.fx);
                    h.attacker = self;
                    // Pull grows with how far out the target was: at 10 m along, pull is 8 and the
                    // knockback toward the mob is 8 * 2.2 + 4 = 21.6.
                    float pull = Mathf.Clamp(along - 2f, 0f, 12f);
                    h.knockback = -hookDir * (pull * 2.2f + 4f);
                    target.TakeHit(h);
                    using (NetSync.Local())
                    {
                        Fx.Lightning(hand, tp + Vector3.up, chain, 0.1f, 10, 0.35f);
                        Fx.Text("PUXADO!", tp + Vector3.up * 2.6f, d.fx, 1f, 0.8f);
                    }
                }
            }
            // A miss still shows the full 14 m chain so the throw reads clearly.
            if (!grabbed)
            {
                using (NetSync.Local())
                    Fx.Lightning(hand, hand + hookDir * 14f, chain, 0.08f, 10, 0.25f);
            }
        }

        private bool UseSpecial(MSpecial s, float dist)
        {
            // Colossus-region mobs skip the per-special ranges and fire any special within 45 m.
            if (d.colossus >= 0) return dist < 45f;      // the titan just pounds / rains when the player gets close
            switch (s)
            {
                case MSpecial.Charge: return dist > 3f && dist < 10f;
                case MSpecial.Leap: return dist > 2.5f && dist < 9f;
                case MSpecial.Slam: return dist < (d.giant ? Mathf.Min(2.8f * d.scale, 4.5f) : 2.8f * d.scale);
                case MSpecial.Volley:
                case MSpecial.SporeRing: return dist < (d.model == MModel.Dew ? 3.6f + d.scale : 11f);    // a dew shrub's "volley" is its short thorn spray, not a ranged thing
                case MSpecial.Breath: return dist < 12f;
                case MSpecial.Strikes: return dist < 25f;
                case MSpecial.Blink: return dist > 3f && dist < 13f;
                case MSpecial.Burrow: return dist > 4f && dist < 15f;   // a caller closes to ~3m to start; 15m stops it starting at long range and sitting out
                case MSpecial.Web: return dist > 2f && dist < 11f;
                case MSpecial.Explode: return dist < 2.6f;
                case MSpecial.Mend: return dist < 14f;
                case MSpecial.Summon: return dist < 30f;
                case MSpecial.Reap: return d.model == MModel.Necromancer ? dist < 40f : dist < 3.2f * d.scale;
                case MSpecial.ClawFrenzy: return dist < 6.5f * Mathf.Max(1f, d.scale * 0.6f);
                case MSpecial.IceHop: return dist > 2f && dist < 11f;
                case MSpecial.IceSlide: return dist > 3f && dist < 12f;
                case MSpecial.IcicleRain: return dist < 22f;
                default: return MonsterWeapon.UseNewSpecial(d, s, dist);
            }
        }
    }

    // Cheap ambient embers floating off a body, only near the camera.
    public class EmberFx : MonoBehaviour
    {
        public Color color = new Color(1f, 0.6f, 0.2f);
        private float t;
        private void Update()
        {
            t -= Time.deltaTime;
            if (t > 0f) return;
            t = Random.Range(0.18f, 0.35f);
            Camera cam = Camera.main;
            // Spawns nothing when there is no main camera or it is over 45 m away, yet the timer
            // is still reset so the check stays cheap.
            if (cam == null || (cam.transform.position - transform.position).sqrMagnitude > 45f * 45f) return;
            Fx.MobBurst(transform.position + Vector3.up * 0.3f,
                Random.value < 0.5f ? color : new Color(1f, 0.85f, 0.3f), 2, 1.4f, 0.07f, 0.9f, -3f, 1.2f);
        }
    }

    // Glitch-wight look: a handful of body parts flicker to another material
    // and jitter position a few times per second, with coloured bits
    // orbiting the body. Runs on the model's own renderers.
    public class GlitchFx : MonoBehaviour
    {
        private Renderer[] parts;
        private Material[] mats;
        private Vector3[] basePos;
        private Color c1, c2;
        private Transform root;       // the monster's model root
        private Transform bits;
        private float next;
        private float restoreAt = -1f;
        private readonly List<int> touched = new List<int>();

        public void Init(CharacterModel m, Color a, Color b)
        {
            // the parts must be separate renderers to be swapped one by one,
            // so the model comes out of the merged mesh first.
            CharMerge.Unmerge(m);
            root = m.root;
            c1 = a; c2 = b;
            parts = m.root.GetComponentsInChildren<Renderer>();
            mats = new Material[parts.Length];
            basePos = new Vector3[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // Original materials and positions are cached once here; Restore puts them back
                // from these arrays.
                mats[i] = parts[i].sharedMaterial;
                basePos[i] = parts[i].transform.localPosition;
            }
            bits = VoxelFactory.Pivot(m.torso, new Vector3(0f, 0.4f, 0f), "GlitchBits");
            for (int i = 0; i < 6; i++)
            {
                float a2 = i / 6f * Mathf.PI * 2f;
                VoxelFactory.Cube(bits, new Vector3(Mathf.Cos(a2) * 0.55f, (i % 3) * 0.25f - 0.2f, Mathf.Sin(a2) * 0.55f),
                    Vector3.one * (0.06f + (i % 2) * 0.04f), i % 2 == 0 ? a : b, true, false, true, "v");
            }
            bits.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 120f, 0f);
        }

        private void Update()
        {
            if (parts == null) return;
            float now = Time.time;
            // Restores after a short 0.05–0.12 s flicker even when the next glitch is not due yet.
            if (restoreAt > 0f && now >= restoreAt) Restore();
            if (now < next) return;
            next = now + Random.Range(0.12f, 0.6f);
            Camera cam = Camera.main;
            // Beyond 50 m no new glitch starts, but a pending restore above still runs, so parts
            // never stay displaced.
            if (cam != null && (cam.transform.position - transform.position).sqrMagnitude > 50f * 50f) return;
            Restore();
            int n = Random.Range(1, 4);
            for (int k = 0; k < n; k++)
            {
                // The same part may be picked twice in one burst; it is added to touched twice,
                // which Restore handles since resetting is idempotent.
                int i = Random.Range(0, parts.Length);
                if (parts[i] == null) continue;
                touched.Add(i);
                parts[i].transform.localPosition = basePos[i] +
                    new Vector3(Random.Range(-0.12f, 0.12f), Random.Range(-0.05f, 0.05f), Random.Range(-0.08f, 0.08f));
                parts[i].sharedMaterial = VoxelFactory.Unlit(Random.value < 0.5f ? c1 : c2);
            }
            if (Random.value < 0.25f && bits != null)
                bits.localPosition = new Vector3(Random.Range(-0.2f, 0.2f), 0.4f + Random.Range(-0.2f, 0.3f), 0f);

            restoreAt = now + Random.Range(0.05f, 0.12f);
        }

        // resets whatever parts are out of place — always called right before
        // touching new ones, so the jitter never stacks.
        private void Restore()
        {
            foreach (int i in touched)
            {
                // Guards against indexes outside the current arrays and renderers destroyed since
                // Init.
                if (i < parts.Length && parts[i] != null)
                {
                    parts[i].transform.localPosition = basePos[i];
                    parts[i].sharedMaterial = mats[i];
                }
            }
            touched.Clear();
            restoreAt = -1f;
        }
    }

    public class CoatDef
    {
        public string name;
        public Color body, mane, points, pat;
        public CoatPattern pattern;
        public bool blaze, socks, dorsal, fantasy;
    }
}
