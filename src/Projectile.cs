/*
 * Moves, hit-tests and explodes projectiles, and mirrors them over the network as visual-only
 * clones. Spawn and SpawnArc build a projectile through Create, packing a trail style into the
 * colour's alpha. While recording, Spawn sends the spawn as an event. The receiving side rebuilds
 * it with SpawnVisual and tracks it in NetObjects by id. Update either follows a Bezier arc or
 * moves in a straight line with wall and enemy checks. Explode is the single end point: it fires
 * callbacks, emits the despawn event and keeps the object alive until its effects fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public class Projectile : MonoBehaviour
    {
        Fighter owner;
        Vector3 vel;
        float life;
        float radius;
        float kb;
        HitInfo hit;
        Color color;
        Transform visual;
        float trailTimer;
        float waterT;
        float size;
        /// <summary>
        /// Stays 0 unless Spawn ran while NetSync was recording; Explode only sends a despawn for a
        /// nonzero id.
        /// </summary>
        public int netId;
        bool visualOnly;
        public Action<Vector3> onExplode;
        public Action<Fighter> onHitFighter;
        ProjectileLook look;
        ProjStyle lookStyle;
        /// <summary>
        /// Set once by Explode; after that Update does nothing and the object only waits for its
        /// delayed Destroy.
        /// </summary>
        bool dead;
        bool arc;
        Vector3 arcFrom;
        Vector3 arcTo;
        Vector3 arcCtrl;
        float arcT;
        float arcDur;
        /// <summary>
        /// One-shot style override: Spawn reads it and clears it, so it applies only to the next
        /// spawned projectile.
        /// </summary>
        public static ProjStyle? NextStyle;
        // The trail family rides in the alpha byte, so the rpc carries it.
        static Color Encode(Color c, ProjStyle st) { c.a = 0.9f - (int)st * 0.01f; return c; }
        /// <summary>
        /// Alpha inside (0.75, 0.905) is read back as a style index, so styles 0 to 14 round-trip
        /// (style 3 encodes as 0.87, and (0.9-0.87)/0.01 rounds to 3). Any other alpha falls back
        /// to inferring the style from colour and size. Alpha is then reset to fully opaque.
        /// </summary>
        static ProjStyle Decode(ref Color c, float size)
        {
            ProjStyle st = c.a < 0.905f && c.a > 0.75f
                ? (ProjStyle)Mathf.RoundToInt((0.9f - c.a) / 0.01f)
                : ProjectileLook.Infer(c, size);
            c.a = 1f;
            return st;
        }
        // Visual-only clone of a projectile fired by another machine (received from the host).
        public static readonly Dictionary<int, GameObject> NetObjects = new Dictionary<int, GameObject>();
        /// <summary>
        /// Builds a clone with no owner, zero knockback and no hit data, so Update never runs enemy
        /// hit tests for it. The colour and a negative size from the event still carry the style
        /// and the arc flag into Create.
        /// </summary>
        public static void SpawnVisual(int id, Vector3 pos, Vector3 vel, Color color, float size, float life)
        {
            Projectile p = Create(null, pos, vel, 0.3f, default, 0f, color, size, life);
            p.visualOnly = true;
            p.netId = id;
            NetObjects[id] = p.gameObject;
        }
        /// <summary>
        /// Routes through Explode so the clone's impact fade still plays; the Remove afterwards
        /// also covers entries whose object is already gone.
        /// </summary>
        public static void Despawn(int id)
        {
            if (NetObjects.TryGetValue(id, out GameObject go))
            {
                if (go != null)
                {
                    var p = go.GetComponent<Projectile>();
                    if (p != null) p.Explode(go.transform.position); else Destroy(go);
                }
                NetObjects.Remove(id);
            }
        }

        public static Projectile Spawn(Fighter owner, Vector3 pos, Vector3 vel,
            float radius, HitInfo hit, float kb, Color color, float size = 0.35f, float life = 1.2f)
        {
            // Encoding happens before Create, so the style chosen here travels with the colour
            // both locally and in the network event.
            ProjStyle style = NextStyle ?? ProjectileLook.Infer(color, Mathf.Abs(size));
            NextStyle = null;
            color = Encode(color, style);
            var p = Create(owner, pos, vel, radius, hit, kb, color, size, life);
            if (NetSync.Recording)
            {
                p.netId = NetSync.NewId();
                var w = NetSync.Ev(EvOp.SpawnProj);
                w.Write(p.netId);
                // Writes the encoded colour and the signed size, so a receiving SpawnVisual
                // rebuilds the same style and, for arcs, the same curve.
                w.W(pos); w.W(vel); w.W(color); w.Write(size); w.Write(life);
            }
            return p;
        }

        // Parabolic mortar shell: travels from→to over `dur` with an arc.
        public static Projectile SpawnArc(Fighter owner, Vector3 from, Vector3 to,
            float dur, HitInfo hit, float kb, Color color, float size = 0.35f)
        {
            // Keeps the duration at least 0.15 s; the velocity (to-from)/dur lets Create recover
            // the target as pos + vel·life.
            dur = Mathf.Max(0.15f, dur);
            // The negative size is the arc flag that Create checks; Create restores the absolute
            // size.
            return Spawn(owner, from, (to - from) / dur, 0.5f, hit, kb, color, -Mathf.Abs(size), dur);
        }

        static Projectile Create(Fighter owner, Vector3 pos, Vector3 vel,
            float radius, HitInfo hit, float kb, Color color, float size, float life)
        {
            bool isArc = size < 0f;
            size = Mathf.Abs(size);
            var go = new GameObject("Projectile");
            go.transform.position = pos;
            var p = go.AddComponent<Projectile>();
            ProjStyle style = Decode(ref color, size);
            p.owner = owner;
            p.vel = vel;
            p.radius = radius;
            p.hit = hit;
            p.kb = kb;
            p.color = color;
            p.life = life;
            p.size = size;
            // Player shots get the player look; monster shots stay on the plain family.
            bool playerShot = owner != null && !owner.isMonster && owner.brain is KeyboardBrain;
            // No visual is built in batch mode, so look stays null and Explode destroys the object
            // with no delay.
            p.look = Application.isBatchMode ? null : ProjectileLook.Build(go, style, color, size, playerShot);
            p.lookStyle = style;
            p.visual = go.transform;
            if (isArc)
            {
                p.arc = true;
                p.arcFrom = pos;
                p.arcTo = pos + vel * life;
                p.arcDur = Mathf.Max(0.15f, life);
                float d = Vector3.Distance(pos, p.arcTo);
                // Control point sits above the midpoint by 3 + 0.35·distance; for a 10-unit shot
                // that is 6.5 units up.
                p.arcCtrl = (pos + p.arcTo) * 0.5f + Vector3.up * (3f + d * 0.35f);
                p.life = life + 1f;
            }
            return p;
        }

        void Update()
        {
            // Lifetime and the step vector are computed before the dead check, but a dead
            // projectile returns without using them.
            float dt = Time.deltaTime;
            life -= dt;
            var move = vel * dt;
            var next = transform.position + move;
            if (dead) return; // stay until the explosion FX have played.
            // Arc shells follow their curve without the linear wall ray test.
            if (arc)
            {
                arcT += dt;
                float u = Mathf.Clamp01(arcT / arcDur);
                // Easing 0.6u + 0.4u² still runs from 0 to 1 but speeds up late in flight; for
                // example, u = 0.5 gives e = 0.4.
                float e = Mathf.Lerp(u, u * u, 0.4f);
                float mt = 1f - e;
                Vector3 np = mt * mt * arcFrom + 2f * mt * e * arcCtrl + e * e * arcTo;
                // Velocity is rebuilt from the frame's displacement so the trail and the impact
                // effect point along the curve; the dt guard avoids dividing by a near-zero step.
                if (dt > 0.0001f) vel = (np - transform.position) / dt;
                transform.position = np;
                if (look != null) look.Tick(vel);
                // Arc shells end only here, at the target point, because this branch returns
                // before the lifetime check and the enemy tests.
                if (u >= 1f) Explode(arcTo);
                return;
            }
            // Impact on the actual arena wall, not on collider bounds.
            RaycastHit wall;
            // Casts ahead by this frame's step plus the radius on all layers, ignoring triggers.
            // Only colliders under an ArenaWall stop the shot; any other collider is passed
            // through.
            if (Physics.Raycast(transform.position, vel.normalized, out wall,
                move.magnitude + radius, ~0, QueryTriggerInteraction.Ignore)
                && wall.collider.GetComponentInParent<ArenaWall>() != null)
            { Explode(wall.point); return; }
            transform.position = next;
            if (look != null) look.Tick(vel);
            if (WorldMode.Active) WorldMode.ProjectileOverWater(next, vel, size, ref waterT);
            if (owner != null && !visualOnly)
            {
                foreach (var f in Combat.Enemies(owner))
                {
                    // Aims at the enemy's hit point raised by at least one unit, or 1.6 body
                    // radii, so the test compares against the body's middle height instead of its
                    // feet.
                    Vector3 to = Combat.HitPoint(f, transform.position) + Vector3.up * Mathf.Max(1f, f.bodyRadius * 1.6f) - transform.position;
                    // Usa a mesma banda de altura do ar do Fighter.
                    if (f.hitHalfLen > 0f) to.y = 0f; // boat: BoxHitsVolume is 2D
                    if (f.hitTall > 0f)
                    {
                        // For enemies with a height band, the shot must be between 2 units below
                        // their base and 2 units above hitTall; the test then continues in the
                        // horizontal plane only.
                        float rel = transform.position.y - f.transform.position.y;
                        if (rel < -2f || rel > f.hitTall + 2f) continue;
                        to.y = 0f;
                    }
                    // Contact when the distance is below the projectile radius plus the body
                    // radius plus a 0.05 margin; the first enemy that matches uses up the
                    // projectile.
                    if (to.magnitude < radius + f.bodyRadius + 0.05f)
                    {
                        var info = hit;
                        info.attacker = owner;
                        Vector3 dir = Combat.Flat(vel).normalized;
                        // Knockback uses only the horizontal direction of travel, scaled by kb.
                        info.knockback = dir * kb;
                        f.TakeHit(info);
                        // Errors thrown by the hit callback are swallowed so the explosion below
                        // still happens.
                        if (onHitFighter != null) { try { onHitFighter(f); } catch { } }
                        Explode(transform.position);
                        return;
                    }
                }
            }
            if (life <= 0f) Explode(transform.position);
        }

        void Explode(Vector3 at)
        {
            if (WorldMode.Active) WorldMode.ProjectileHitWater(at, size);
            // Repeat calls stop here, so the despawn event, callbacks and impact effect happen at
            // most once.
            if (dead) return;
            dead = true;
            transform.position = at;
            // Mantém o objeto vivo o tempo das partículas (stop + duração total).
            float keep = look != null ? look.Fade() : 0f;
            // Network clones only unregister and fade: they send no despawn event, run no callback
            // and spawn no impact effect.
            if (visualOnly) { NetObjects.Remove(netId); Destroy(gameObject, keep); return; }
            if (netId != 0 && NetSync.Recording) NetSync.Ev(EvOp.Despawn).Write(netId);
            // The callback is cleared before it runs, so it cannot fire twice even if it leads
            // back into Explode.
            if (onExplode != null) { var cb = onExplode; onExplode = null; cb(at); }
            ProjectileLook.Impact(lookStyle, at, vel, color, size);
            Destroy(gameObject, keep);
        }
    }
}
