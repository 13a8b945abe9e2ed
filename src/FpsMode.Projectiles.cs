/*
 * Moves thrown and fired projectiles, the blast areas they leave, and short-lived visuals such as
 * tracers, impact marks and ice crystals, and supplies static helpers that build mesh parts.
 * ThrowGrenade and SpawnProj add entries to projs. UpdateProjectiles advances each entry every
 * frame by its kind, and a grenade whose fuse ends calls Explode, which may add a lingering Area
 * that UpdateAreas ticks until it expires. Damage is applied only where the simulation flag or
 * Authority holds; otherwise only the local shooter's client sends a hit claim. Tracers and marks
 * come from fixed-size pools that recycle old entries instead of growing.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        #region Granada / virote / foguete / área
        /// <summary>
        /// kind selects the behaviour: 0 builds a bolt, 2 a rocket, and any other value a grenade
        /// of type gtype. sim is stored so later steps know whether this copy may apply damage.
        /// </summary>
        private void SpawnProj(int kind, int gtype, int owner, int id, Vector3 p, Vector3 v, bool sim)
        {
            var proj = new Proj { kind = kind, gtype = gtype, owner = owner, id = id, p = p, v = v, sim = sim };
            string name = kind == 2 ? "Foguete" : kind == 0 ? "Virote" : "Granada";
            proj.vis = new GameObject(name).transform;
            proj.vis.SetParent(root, false);
            proj.vis.position = p;
            if (kind == 0)
            {
                BuildBoltMesh(proj.vis);
            }
            else if (kind == 2)
            {
                BuildRocketMesh(proj.vis);
                // LookRotation needs a non-zero direction, so a rocket spawned with almost no
                // velocity keeps the default rotation.
                if (v.sqrMagnitude > 0.01f)
                    proj.vis.rotation = Quaternion.LookRotation(v);
            }
            else
            {
                BuildGrenadeMesh(proj.vis, gtype, false);
            }
            projs.Add(proj);
            // Only grenades (kind 1) play a throw sound, and only within 30 units of the local
            // soldier.
            if (kind == 1 && me != null && Vector3.Distance(me.pos, p) < 30f)
                Sfx.Play(Snd.HeavySwing, 0.3f, 1.3f, 0.06f);
        }

        /// <summary>
        /// Destroys the scene objects of every projectile, area and transient before emptying the
        /// lists, so no orphaned GameObjects stay under root.
        /// </summary>
        private void ClearProjectiles()
        {
            foreach (Proj proj in projs)
                if (proj.vis != null) Destroy(proj.vis.gameObject);
            projs.Clear();
            foreach (Area area in areas)
                if (area.vis != null) Destroy(area.vis.gameObject);
            areas.Clear();
            foreach (Transient tr in transients)
                if (tr.t != null) Destroy(tr.t.gameObject);
            transients.Clear();
        }

        private void UpdateProjectiles(float dt)
        {
            // Iterates backwards so RemoveAt(i) does not shift entries that have not been visited
            // yet. proj.t is advanced before the step, so fuse and lifetime checks see the current
            // age.
            for (int i = projs.Count - 1; i >= 0; i--)
            {
                Proj proj = projs[i];
                proj.t += dt;
                if (proj.kind == 0) StepBolt(proj, dt);
                else if (proj.kind == 2) StepRocket(proj, dt);
                else StepGrenade(proj, dt);
                if (proj.dead)
                {
                    if (proj.vis != null) Destroy(proj.vis.gameObject);
                    projs.RemoveAt(i);
                }
            }
            // Transients are advanced here, so they stop changing whenever projectiles are not
            // being updated.
            UpdateTransients(dt);
        }

        private void StepBolt(Proj p, float dt)
        {
            // A stuck bolt stays visible for 5 seconds and is then removed. The 3 second flight
            // limit below does not apply to it.
            if (p.stuck)
            {
                p.stuckT += dt;
                if (p.stuckT > 5f) p.dead = true;
                return;
            }
            if (p.t > 3f)
            {
                p.dead = true;
                return;
            }
            // Bolts fall with a gravity of 6, much less than the 18 used for grenades, so they fly
            // nearly flat.
            p.v += Vector3.down * 6f * dt;
            Vector3 step = p.v * dt;
            float len = step.magnitude;
            // Dividing by at least 1e-05 avoids a division by zero when the step length is zero.
            Vector3 dir = step / Mathf.Max(1e-05f, len);
            Soldier shooter = BySeat(p.owner);
            float hitDist = len;
            Soldier victim = null;
            bool head = false;
            RaycastHit hit;
            // hitDist starts at the full step length and only shrinks: first to a map hit, then to
            // any closer soldier hit, so the nearest contact wins.
            if (MapRay(p.p, dir, len, out hit))
                hitDist = hit.distance;
            // Without a live shooter, no soldier can be hit and the bolt only tests against the
            // map.
            if (shooter != null)
            {
                for (int i = 0; i < soldiers.Count; i++)
                {
                    Soldier s = soldiers[i];
                    if (s != shooter && s.alive && Enemy(shooter, s))
                    {
                        bool isHead;
                        float d = HitSoldier(s, p.p, dir, hitDist, out isHead);
                        // HitSoldier is tested only up to the current hitDist. A negative return
                        // means a miss, and a soldier behind a wall is skipped because the map
                        // distance already caps the search.
                        if (d >= 0f && d <= hitDist)
                        {
                            hitDist = d;
                            victim = s;
                            head = isHead;
                        }
                    }
                }
            }
            Vector3 end = p.p + dir * hitDist;
            if (victim != null)
            {
                WDef w = W(3);
                if (p.sim && shooter != null)
                {
                    // Damage is w.dmg, multiplied by w.headMul on a headshot, times a falloff
                    // based on the shooter's distance to the impact point.
                    float dmg = w.dmg * (head ? w.headMul : 1f) * Falloff(w, Vector3.Distance(end, shooter.pos));
                    if (shooter.isMe) MyHitFeedback(victim, dmg, head, end);
                    // The authority applies damage directly. A non-authority client only sends a
                    // claim, and only for its own shots, so each hit is reported once.
                    if (Authority) DamageAuth(victim, shooter, dmg, head, 3, p.p);
                    else if (shooter.isMe) NetSendHitClaim(shooter, 3, p.p, victim, dmg, head, end);
                }
                Fx.Burst(end, w.trail, 8, 4f, 0.07f, 0.35f, 6f, 0.6f, null);
                p.dead = true;
                return;
            }
            p.p = end;
            if (p.vis != null)
                p.vis.SetPositionAndRotation(end, Quaternion.LookRotation(dir));
            // hitDist can only be below len here if the map ray hit, because a soldier hit has
            // already returned, so hit.normal is valid.
            if (hitDist < len)
            {
                p.stuck = true;
                ImpactFx(end, hit.normal, W(3).trail, 0.8f);
                if (me != null && Vector3.Distance(me.pos, end) < 25f)
                    Sfx.Play(Snd.Mine, 0.25f, 1.6f, 0.06f);
            }
            else if (Random.value < 0.5f)
            {
                Fx.Mote(end - dir * 0.3f, Vector3.zero, Color.white, W(3).trail, 0.06f, 0.25f, 0f);
            }
        }

        private void StepGrenade(Proj p, float dt)
        {
            // Grenades use a stronger gravity of 18 and collide as a sphere of radius 0.14 swept
            // along the step.
            p.v += Vector3.down * 18f * dt;
            Vector3 step = p.v * dt;
            float len = step.magnitude;
            RaycastHit hit;
            if (len > 1e-05f && MapSphere(p.p, 0.14f, step, len, out hit))
            {
                // Stopping 0.01 short of the contact keeps the sphere from starting the next sweep
                // inside the surface.
                p.p += step.normalized * Mathf.Max(0f, hit.distance - 0.01f);
                Vector3 n = hit.normal;
                // Each bounce keeps 42% of the reflected speed. Surfaces whose normal is within
                // about 53° of up also cut horizontal speed by a further 20%, so grenades roll to
                // a stop on floors.
                p.v = Vector3.Reflect(p.v, n) * 0.42f;
                if (Vector3.Dot(n, Vector3.up) > 0.6f)
                    p.v = new Vector3(p.v.x * 0.8f, p.v.y, p.v.z * 0.8f);
                if (p.v.magnitude > 2f && me != null && Vector3.Distance(me.pos, p.p) < 20f)
                    Sfx.Play(Snd.Bonk, 0.15f, 1.6f, 0.06f);
            }
            else
            {
                p.p += step;
            }
            if (p.vis != null)
            {
                p.vis.position = p.p;
                p.vis.Rotate(new Vector3(400f, 260f, 0f) * dt, Space.Self);
            }
            Color col = GrenadeColors[p.gtype];
            if (Random.value < 0.6f)
                Fx.Mote(p.p, Random.insideUnitSphere * 0.4f, Color.white, col, 0.08f, 0.35f, 0f);
            // The fuse is 1.7 seconds from spawn. A grenade that falls below killY also explodes
            // at once, so it cannot fall forever.
            if (p.t >= 1.7f || p.p.y < killY)
            {
                p.dead = true;
                Explode(p.gtype, p.p, p.owner, p.sim);
            }
        }

        private void ThrowGrenade(Soldier s)
        {
            int sel = s.grenSel;
            // Does nothing when the selected type has no stock left.
            if (s.gren[sel] <= 0) return;
            s.gren[sel]--;
            // Spawn point: 0.5 ahead of the eye and 0.2 to the soldier's left in yaw-only space,
            // so it does not start inside the view centre.
            Vector3 pos = s.Eye + s.Fwd * 0.5f + Quaternion.Euler(0f, s.yaw, 0f) * Vector3.left * 0.2f;
            // Launch velocity is 17 forward plus 3.5 up, plus half of the thrower's horizontal
            // velocity, so a running throw carries further.
            Vector3 vel = s.Fwd * 17f + Vector3.up * 3.5f + Combat.Flat(s.vel) * 0.5f;
            int id = NewProjId(s);
            // Only the authority's local copy simulates damage. The same spawn data is also sent
            // over the network under the same id.
            SpawnProj(1, sel, s.seat, id, pos, vel, Authority);
            NetSendProj(1, sel, s.seat, id, pos, vel);
            // Once the stock for this type is used up, the selection moves to another grenade
            // type.
            if (s.gren[sel] <= 0) NextGrenade(s);
            if (s.isMe) Sfx.Play(Snd.HeavySwing, 0.45f, 1.2f, 0.06f);
            AlertBots(s, 15f);
        }

        private void Explode(int g, Vector3 p, int ownerSeat, bool auth)
        {
            Soldier owner = BySeat(ownerSeat);
            Color col = GrenadeColors[g];
            // Type 1 has radius 5 and 48 damage, type 0 has 5.5 and 95, and any other type has 4.5
            // and 30.
            float radius = g == 1 ? 5f : g == 0 ? 5.5f : 4.5f;
            float damage = g == 1 ? 48f : g == 0 ? 95f : 30f;
            Fx.Burst(p, col, 40, 11f, 0.16f, 0.8f, g == 0 ? 4f : 8f, 0.6f, null);
            Fx.Burst(p, Color.white, 14, 6f, 0.1f, 0.4f, 0f, 0.6f, null);
            Fx.Ring(p, radius, col, 30, 12f, 0.1f, 0.3f, 0.45f);
            Fx.Shockwave(p, radius, col, 1f);
            float myDist = me != null ? Vector3.Distance(me.pos, p) : 99f;
            if (myDist < 60f)
            {
                Snd snd = g == 1 ? Snd.FrostBlast : g == 0 ? Snd.Explode : Snd.VortexBoom;
                // Volume falls linearly with distance: about 0.8 at the blast and 0.15 at 60
                // units. At 30 units it is about 0.475.
                Sfx.Play(snd, Mathf.Lerp(0.8f, 0.15f, myDist / 60f), g == 1 ? 1.1f : 0.9f, 0.06f);
                if (g == 1) Sfx.Play(Snd.Freeze, 0.4f, 1f, 0.06f);
                if (myDist < radius * 2.2f)
                {
                    // Camera kick scales from full at the blast point to zero at 2.2 × radius. For
                    // radius 5 that limit is 11, so a listener 5.5 away gets k = 0.5.
                    float k = 1f - myDist / (radius * 2.2f);
                    Fx.Shake(Mathf.Lerp(0.1f, 0.5f, k), 0.3f);
                    camPunchV -= 26f * k;
                    camRollKickV += Random.Range(-1f, 1f) * 30f * k;
                    fovKick += 5f * k;
                    vmHurtKick += 0.8f * k;
                }
            }
            if (g == 1) IceCrystals(p, radius);
            // Type 1 leaves ice crystals, while types 0 and 2 leave a lingering Area of the same
            // kind.
            if (g != 1) areas.Add(MakeArea(g, p, ownerSeat));
            for (int i = 0; i < soldiers.Count; i++)
            {
                Soldier s = soldiers[i];
                if (!s.alive) continue;
                // Range is measured to a point 1 unit above the soldier's feet.
                Vector3 body = s.pos + Vector3.up * 1f;
                float dist = Vector3.Distance(body, p);
                if (dist > radius) continue;
                // A soldier is reached only if the body point or the head can be seen from just
                // above the blast.
                if (!LineClear(p + Vector3.up * 0.3f, body) && !LineClear(p + Vector3.up * 0.3f, s.HeadC)) continue;
                // Allies of the owner are spared, but the owner can still be hit. With no owner,
                // everyone in range is affected.
                if (owner != null && s != owner && !Enemy(owner, s)) continue;
                float k = 1f - dist / radius;
                // Push, slow and the frost effect only touch soldiers whose puppet flag is false.
                // Damage below is still applied to every soldier reached.
                if (!s.puppet)
                {
                    Vector3 push = body - p;
                    push.y = Mathf.Max(push.y, 0.3f);
                    s.push += push.normalized * (g == 2 ? 3f : 9f) * k;
                    // The slow never shortens an existing one and lasts at least 1.75 seconds
                    // anywhere inside the radius.
                    if (g == 1) s.slowT = Mathf.Max(s.slowT, 3.5f * Mathf.Max(0.5f, k));
                    if (s == me && g == 1) frostT = 1f;
                }
                if (auth)
                    DamageAuth(s, owner, damage * Mathf.Pow(k, 0.6f), false, -1 - g, p);
            }
        }

        private Area MakeArea(int g, Vector3 p, int owner)
        {
            // Type 0 makes a fire area of radius 3.4 lasting 4.5 seconds. Any other type makes a
            // vortex of radius 6 lasting 2.6 seconds.
            var area = new Area { kind = g, owner = owner, p = p, r = g == 0 ? 3.4f : 6f, life = g == 0 ? 4.5f : 2.6f };
            area.vis = new GameObject(g == 0 ? "Chamas" : "Vortice").transform;
            area.vis.SetParent(root, false);
            area.vis.position = p;
            Color col = GrenadeColors[g];
            int count = g == 0 ? 10 : 14;
            for (int i = 0; i < count; i++)
            {
                float ang = i * Mathf.PI * 2f / count;
                // Fire cubes are scattered at random radii near the ground. Vortex cubes sit on a
                // fixed 2.2 ring at height 0.6.
                float dist = g == 0 ? Random.Range(0.6f, area.r) : 2.2f;
                VoxelFactory.Cube(area.vis,
                    new Vector3(Mathf.Cos(ang) * dist, g == 0 ? 0.15f : 0.6f, Mathf.Sin(ang) * dist),
                    Vector3.one * (g == 0 ? Random.Range(0.25f, 0.5f) : 0.3f),
                    Color.Lerp(col, Color.white, 0.25f), true, false, false, "v").transform.localRotation = Random.rotation;
            }
            return area;
        }

        private void UpdateAreas(float dt)
        {
            for (int i = areas.Count - 1; i >= 0; i--)
            {
                Area area = areas[i];
                area.t += dt;
                // tick counts down to the next periodic damage pulse, which is handled below.
                area.tick -= dt;
                Color col = GrenadeColors[area.kind];
                if (area.kind == 0)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        Vector2 off = Random.insideUnitCircle * area.r;
                        Fx.Mote(area.p + new Vector3(off.x, 0.1f, off.y), Vector3.up * Random.Range(1.5f, 3.5f),
                            new Color(1f, 0.85f, 0.4f), new Color(0.9f, 0.2f, 0.05f), Random.Range(0.18f, 0.32f), 0.6f, -2f);
                    }
                    if (area.vis != null)
                        area.vis.localScale = Vector3.one * (1f + 0.08f * Mathf.Sin(area.t * 18f));
                }
                else
                {
                    if (area.vis != null)
                    {
                        area.vis.Rotate(0f, 360f * dt, 0f);
                        // The vortex visual spins one full turn per second and shrinks to 30% of
                        // its size by the end of its life.
                        area.vis.localScale = Vector3.one * Mathf.Lerp(1f, 0.3f, area.t / area.life);
                    }
                    Vector2 edge = Random.insideUnitCircle.normalized * area.r;
                    Vector3 from = area.p + new Vector3(edge.x, Random.Range(0.2f, 2f), edge.y);
                    Fx.Mote(from, (area.p + Vector3.up - from) * 1.6f, new Color(0.9f, 0.6f, 1f), col, 0.16f, 0.55f, 0f);
                    for (int j = 0; j < soldiers.Count; j++)
                    {
                        Soldier s = soldiers[j];
                        if (!s.alive || s.puppet) continue;
                        Vector3 toCenter = area.p - s.pos;
                        toCenter.y = 0f;
                        float dist = toCenter.magnitude;
                        // The pull is horizontal only. Soldiers within 0.4 of the centre are
                        // skipped, which avoids dividing by a near-zero distance.
                        if (dist > area.r || dist < 0.4f) continue;
                        Soldier owner = BySeat(area.owner);
                        // Pull strength is 16 per second at the centre and falls to 8 at the rim.
                        // It uses the same owner rules as damage.
                        if (owner == null || owner == s || Enemy(owner, s))
                            s.push += toCenter / dist * 16f * dt * (1f - dist / area.r * 0.5f);
                    }
                }
                // Every 0.5 seconds the authority applies 7 fire damage or 9 vortex damage to
                // soldiers within r + 0.4 horizontally and 2.2 vertically.
                if (area.tick <= 0f)
                {
                    area.tick = 0.5f;
                    if (Authority)
                    {
                        Soldier owner = BySeat(area.owner);
                        for (int j = 0; j < soldiers.Count; j++)
                        {
                            Soldier s = soldiers[j];
                            if (!s.alive || Vector3.Distance(s.pos, area.p) > area.r + 0.4f || Mathf.Abs(s.pos.y - area.p.y) > 2.2f) continue;
                            if (owner != null && owner != s && !Enemy(owner, s)) continue;
                            if (area.kind == 0)
                            {
                                // Fire also refreshes a one-second burn and records who caused it.
                                // The burn timer runs down at the end of this method.
                                s.burnT = 1f;
                                s.burnBy = area.owner;
                            }
                            DamageAuth(s, owner, area.kind == 0 ? 7f : 9f, false, -1 - area.kind, area.p);
                        }
                    }
                }
                if (area.t >= area.life)
                {
                    // When a vortex expires it collapses, dealing a final 45 damage within 3.2
                    // units. Fire areas simply disappear.
                    if (area.kind == 2)
                    {
                        Fx.Burst(area.p + Vector3.up, col, 30, 9f, 0.14f, 0.6f, 0f, 0.6f, null);
                        Fx.Ring(area.p, 3.5f, col, 24, -10f, 0.5f, 0.25f, 0.4f);
                        if (me != null && Vector3.Distance(me.pos, area.p) < 40f)
                            Sfx.Play(Snd.Vortex, 0.5f, 1.2f, 0.06f);
                        if (Authority)
                        {
                            Soldier owner = BySeat(area.owner);
                            foreach (Soldier s in soldiers)
                            {
                                if (!s.alive || Vector3.Distance(s.pos, area.p) > 3.2f) continue;
                                if (owner == null || owner == s || Enemy(owner, s))
                                    DamageAuth(s, owner, 45f, false, -3, area.p);
                            }
                        }
                    }
                    if (area.vis != null) Destroy(area.vis.gameObject);
                    areas.RemoveAt(i);
                }
            }
            // Burn timers are decremented here for all soldiers, whether or not they stand in an
            // area.
            for (int i = 0; i < soldiers.Count; i++)
                if (soldiers[i].burnT > 0f) soldiers[i].burnT -= dt;
        }

        private void IceCrystals(Vector3 p, float r)
        {
            Transform group = new GameObject("CristaisDeGelo").transform;
            group.SetParent(root, false);
            group.position = p;
            // Nine crystals of random height are placed within 60% of the blast radius and partly
            // sunk into the ground.
            for (int i = 0; i < 9; i++)
            {
                Vector2 off = Random.insideUnitCircle * r * 0.6f;
                float h = Random.Range(0.8f, 2.2f);
                VoxelFactory.Cube(group, new Vector3(off.x, h * 0.4f - 0.2f, off.y), new Vector3(0.35f, h, 0.35f),
                    Color.Lerp(GrenadeColors[1], Color.white, Random.Range(0.2f, 0.6f)), false, false, false, "v").transform.localRotation =
                    Quaternion.Euler(Random.Range(-25f, 25f), Random.Range(0f, 90f), Random.Range(-25f, 25f));
            }
            // Registered as a transient with a lifetime of 3.2 seconds, so UpdateTransients scales
            // it in and out and then destroys it.
            transients.Add(new Transient { t = group, life = 0f, max = 3.2f, scale = Vector3.one });
        }

        private void UpdateTransients(float dt)
        {
            for (int i = transients.Count - 1; i >= 0; i--)
            {
                Transient tr = transients[i];
                tr.life += dt;
                // An entry whose transform has already been destroyed elsewhere is dropped as
                // well.
                if (tr.t == null || tr.life >= tr.max)
                {
                    if (tr.t != null) Destroy(tr.t.gameObject);
                    transients.RemoveAt(i);
                }
                else
                {
                    // Scale envelope: it grows over the first 0.15 seconds and shrinks over the
                    // last 0.6. With max 3.2, life 2.9 gives (3.2 − 2.9) / 0.6 = 0.5.
                    float k = tr.life < 0.15f ? tr.life / 0.15f
                        : tr.life > tr.max - 0.6f ? (tr.max - tr.life) / 0.6f
                        : 1f;
                    tr.t.localScale = tr.scale * Mathf.Max(0.01f, k);
                    transients[i] = tr;
                }
            }
        }
        #endregion

        #region Traçantes leves — malha de linha
        /// <summary>
        /// The material is created once and shared by all tracers. If the named shader cannot be
        /// loaded from Resources, an unlit white material is used instead.
        /// </summary>
        private static Material TracerMat()
        {
            if (tracerMat != null) return tracerMat;
            Shader shader = Resources.Load<Shader>("RennemexAdditive");
            tracerMat = shader != null ? new Material(shader) : new Material(VoxelFactory.Unlit(Color.white));
            return tracerMat;
        }

        private void AddTracer(Vector3 from, Vector3 to, Color c, float w, float life)
        {
            Tracer tr = null;
            // Prefers a tracer whose life has run out. If none is free and 48 already exist, the
            // first one is overwritten even while it is still visible.
            foreach (Tracer t in tracers)
            {
                if (t.t >= t.life)
                {
                    tr = t;
                    break;
                }
            }
            if (tr == null)
            {
                if (tracers.Count >= 48)
                {
                    tr = tracers[0];
                }
                else
                {
                    var go = new GameObject("Rastro");
                    go.transform.SetParent(root, false);
                    LineRenderer lr = go.AddComponent<LineRenderer>();
                    lr.sharedMaterial = TracerMat();
                    lr.positionCount = 2;
                    lr.useWorldSpace = true;
                    lr.shadowCastingMode = ShadowCastingMode.Off;
                    lr.receiveShadows = false;
                    lr.numCapVertices = 2;
                    tr = new Tracer { lr = lr };
                    tracers.Add(tr);
                }
            }
            tr.t = 0f;
            tr.life = life;
            tr.c = c;
            tr.w = w;
            tr.lr.enabled = true;
            tr.lr.SetPosition(0, from);
            tr.lr.SetPosition(1, to);
            // Applied immediately so a reused renderer does not show the previous tracer's faded
            // colours for a frame.
            ApplyTracer(tr);
        }

        private static void ApplyTracer(Tracer tr)
        {
            // k runs from 1 down to 0 over the tracer's life. The minimum life of 0.01 prevents
            // division by zero.
            float k = 1f - Mathf.Clamp01(tr.t / Mathf.Max(0.01f, tr.life));
            Color tail = tr.c * (0.35f * k);
            // Alpha stays at 1. Fading is carried by scaling the RGB values down toward black.
            tail.a = 1f;
            Color headCol = Color.Lerp(tr.c, Color.white, 0.5f) * k;
            headCol.a = 1f;
            tr.lr.startColor = tail;
            tr.lr.endColor = headCol;
            tr.lr.startWidth = tr.w * 0.5f;
            // The start width stays at half of w, while the end narrows from w to 0.6w. Halfway
            // through its life, k = 0.5 gives a tail colour of 0.175c and an end width of 0.8w.
            tr.lr.endWidth = tr.w * (0.6f + 0.4f * k);
        }

        private void UpdateTracers(float dt)
        {
            foreach (Tracer tr in tracers)
            {
                if (tr.t >= tr.life)
                {
                    // Expired tracers are disabled rather than destroyed, so AddTracer can reuse
                    // them.
                    if (tr.lr.enabled) tr.lr.enabled = false;
                }
                else
                {
                    tr.t += dt;
                    ApplyTracer(tr);
                }
            }
            // Impact marks are aged here alongside the tracers.
            UpdateMarks(dt);
        }

        private void ClearTracers()
        {
            foreach (Tracer tr in tracers)
                if (tr.lr != null) Destroy(tr.lr.gameObject);
            tracers.Clear();
            foreach (Mark m in marks)
                if (m.t != null) Destroy(m.t.gameObject);
            marks.Clear();
        }
        #endregion

        #region Decalques de impacto — marca curta em vez de esferas
        // reaproveita em vez de instanciar
        private void AddMark(Vector3 p, Vector3 n, Color c)
        {
            Mark mark;
            // Up to 40 marks are created. After that markNext cycles through them, overwriting the
            // oldest.
            if (marks.Count < 40)
            {
                GameObject go = VoxelFactory.Cube(root, p, Vector3.one, Color.white, true, false, false, "Marca");
                mark = new Mark { t = go.transform };
                marks.Add(mark);
                markNext = marks.Count - 1;
            }
            else
            {
                markNext = (markNext + 1) % marks.Count;
                mark = marks[markNext];
            }
            // A mark whose object has been destroyed is skipped, but its slot remains in the ring.
            if (mark.t == null) return;
            // A small offset along the surface normal keeps the flat mark in front of the surface
            // it sits on. The random roll varies the look of repeated hits.
            mark.t.position = p + n * 0.012f;
            mark.t.rotation = Quaternion.LookRotation(n) * Quaternion.Euler(0f, 0f, Random.Range(0f, 90f));
            mark.t.localScale = new Vector3(0.13f, 0.13f, 0.01f);
            Renderer rend = mark.t.GetComponent<Renderer>();
            if (rend != null)
                rend.sharedMaterial = VoxelFactory.Unlit(Color.Lerp(c, new Color(0.1f, 0.08f, 0.12f), 0.35f));
            mark.life = 7f;
            marks[markNext] = mark;
        }

        private void UpdateMarks(float dt)
        {
            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if (mark.t == null || mark.life <= 0f) continue;
                mark.life -= dt;
                // During its last second a mark shrinks in proportion to its remaining life. At
                // zero it is scaled to nothing but stays in the list for reuse.
                if (mark.life < 1f)
                    mark.t.localScale = new Vector3(0.13f, 0.13f, 0.01f) * Mathf.Max(0.01f, mark.life);
                if (mark.life <= 0f)
                    mark.t.localScale = Vector3.zero;
                marks[i] = mark;
            }
        }
        #endregion

        #region Malha procedural do FPS — helpers reusados pelos kits
        /// <summary>
        /// A box combined with a copy rotated 45° about z forms an octagonal prism along z. The
        /// copy is slightly shorter so its end faces do not coincide with the first box.
        /// </summary>
        private static void Octo(WorldGen.MB mb, Vector3 c, float w, float len, Color col, bool glow = false)
        {
            FBox(mb, c, new Vector3(w, w, len), col, glow);
            FBoxR(mb, c, new Vector3(w, w, len * 0.985f), Quaternion.Euler(0f, 0f, 45f), col, glow);
        }

        /// <summary>
        /// Chooses which world axis a part's local z maps to: 1 turns it onto the Y axis, 0 onto
        /// +X, and any other value leaves it on Z.
        /// </summary>
        private static Quaternion AxisBasis(int axis)
        {
            switch (axis)
            {
                case 1: return Quaternion.Euler(90f, 0f, 0f);
                case 0: return Quaternion.Euler(0f, 90f, 0f);
            }
            return Quaternion.identity;
        }

        private static void Gear(WorldGen.MB mb, Vector3 c, float r, float th, int teeth, Color col, Color hub, int axis)
        {
            Quaternion basis = AxisBasis(axis);
            // Two squares of width 1.5r, one turned 45°, form an octagonal disc. The teeth sit at
            // radius r, spaced 360/teeth degrees apart, so 8 teeth are 45° apart.
            FBoxR(mb, c, new Vector3(r * 1.5f, r * 1.5f, th), basis, col, false);
            FBoxR(mb, c, new Vector3(r * 1.5f, r * 1.5f, th * 0.98f), basis * Quaternion.Euler(0f, 0f, 45f), col, false);
            for (int i = 0; i < teeth; i++)
            {
                Quaternion q = basis * Quaternion.Euler(0f, 0f, i * 360f / teeth);
                FBoxR(mb, c + q * new Vector3(0f, r, 0f), new Vector3(r * 0.36f, r * 0.4f, th), q, col, false);
            }
            // The hub is 1.7 times thicker than the disc so it stands out on both faces.
            FBoxR(mb, c, new Vector3(r * 0.55f, r * 0.55f, th * 1.7f), basis * Quaternion.Euler(0f, 0f, 45f), hub, false);
        }

        private static void Rivets(WorldGen.MB mb, Vector3 from, Vector3 to, int n, float size, Color col)
        {
            for (int i = 0; i < n; i++)
            {
                // Spacing includes both endpoints. n = 3 places rivets at k = 0, 0.5 and 1, a
                // single rivet goes at the midpoint, and n ≤ 0 adds nothing.
                float k = n > 1 ? (float)i / (n - 1) : 0.5f;
                FBox(mb, Vector3.Lerp(from, to, k), Vector3.one * size, col, false);
            }
        }

        private static void Pipe(WorldGen.MB mb, Vector3 from, Vector3 to, float th, Color col, bool glow = false)
        {
            Vector3 dir = to - from;
            float len = dir.magnitude;
            // A zero-length pipe would have no direction, so it is skipped.
            if (len < 0.0001f) return;
            dir /= len;
            // For nearly vertical pipes the up hint switches to forward, since LookRotation cannot
            // use an up vector parallel to the direction.
            Quaternion rot = Quaternion.LookRotation(dir, Mathf.Abs(dir.y) > 0.95f ? Vector3.forward : Vector3.up);
            FBoxR(mb, (from + to) * 0.5f, new Vector3(th, th, len), rot, col, glow);
        }

        private static void RingZ(WorldGen.MB mb, Vector3 c, float r, float th, float twist, Color col, bool glow = false)
        {
            Quaternion baseRot = Quaternion.Euler(0f, 0f, twist);
            for (int i = 0; i < 4; i++)
            {
                Quaternion q = baseRot * Quaternion.Euler(0f, 0f, i * 90f);
                // Four bars set 90° apart, each 2r + th long and placed at distance r, close a
                // square frame in the XY plane. twist turns the whole frame.
                FBoxR(mb, c + q * new Vector3(0f, r, 0f), new Vector3(r * 2f + th, th, th), q, col, glow);
            }
        }

        private static void Vial(WorldGen.MB frame, WorldGen.MB glowMb, Vector3 c, float w, float h, float len, Color frameCol, Color glow)
        {
            // Frame bars go into the frame builder and the glowing core goes into glowMb, so the
            // two can be built with different appearance.
            FBox(frame, c + new Vector3(0f, h * 0.5f, 0f), new Vector3(w + 0.006f, 0.007f, len), frameCol, false);
            FBox(frame, c - new Vector3(0f, h * 0.5f, 0f), new Vector3(w + 0.006f, 0.007f, len), frameCol, false);
            FBox(frame, c + new Vector3(0f, 0f, len * 0.5f), new Vector3(w + 0.008f, h + 0.008f, 0.008f), frameCol, false);
            FBox(frame, c - new Vector3(0f, 0f, len * 0.5f), new Vector3(w + 0.008f, h + 0.008f, 0.008f), frameCol, false);
            for (int side = -1; side <= 1; side += 2)
                FBox(frame, c + new Vector3(-w * 0.5f, 0f, side * len * 0.18f), new Vector3(0.004f, h, 0.004f), frameCol, false);
            // The core is a 45°-turned box with a brighter, thinner box inside it.
            FBoxR(glowMb, c, new Vector3(w * 0.62f, h * 0.62f, len * 0.82f), Quaternion.Euler(0f, 0f, 45f), glow, true);
            FBox(glowMb, c, new Vector3(w * 0.3f, h * 0.3f, len * 0.92f), Color.Lerp(glow, Color.white, 0.6f), true);
        }

        private static void RuneRing(WorldGen.MB mb, Vector3 c, float r, int n, Color metal, Color glow)
        {
            for (int i = 0; i < n; i++)
            {
                Quaternion rune = Quaternion.Euler(0f, 0f, i * 360f / n);
                // Each link bar sits half a step between two runes, so n runes and n links
                // alternate around the circle.
                Quaternion link = Quaternion.Euler(0f, 0f, (i + 0.5f) * 360f / n);
                FBoxR(mb, c + rune * new Vector3(0f, r, 0f), new Vector3(0.012f, 0.018f, 0.007f), rune, glow, true);
                FBoxR(mb, c + link * new Vector3(0f, r, 0f), new Vector3(r * 0.62f, 0.005f, 0.005f), link, metal, false);
            }
        }
        #endregion
    }
}
