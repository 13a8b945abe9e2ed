/*
 * A projectile moves each frame under boomerang return, homing steering or gravity, rolls along or
 * ends on the ground, and strikes the owner's enemies within a radius. Fire and Make create
 * instances and register them in the static Live list. Send writes the launch parameters to the
 * recorded event stream, and ReadReplay reads them back in the same order to build a copy that is
 * only visual. Update drives movement and collision, HitTarget applies a hit and then chains,
 * pierces or ends, and End runs the optional explosion once and removes the object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public class BagProj : MonoBehaviour
    {
        public Fighter owner;
        public BagKind kind;
        public Vector3 vel;
        /// <summary>
        /// homing is a turn rate in degrees per second; chainRange is compared squared in
        /// NextChain.
        /// </summary>
        public float life = 1.2f, gravity, radius = 0.45f, kb = 6f, boomOut = .42f, homing, chainRange=7.5f;
        public HitInfo hit;
        public Vector3 spin=new Vector3(0,0,0);
        public bool boomerang, groundRoll;
        public bool visualOnly;
        public float scale = 1f;
        public Color col = Color.white;
        /// <summary>
        /// pierce counts extra hits before ending, and a negative value never ends on a hit; chain
        /// counts redirects to a fresh target.
        /// </summary>
        public int pierce, chain;
        public float explodeR, explodeDmg;
        public Action<Fighter> onHit;
        public Action<Vector3> onEnd;
        /// <summary>
        /// Every instance Make builds is added here; End, OnDestroy and ClearAll remove it.
        /// </summary>
        public static readonly List<BagProj> Live = new List<BagProj>();
        /// <summary>
        /// Fighters already struck are skipped by collision, Nearest and NextChain; clearing it on
        /// a boomerang's turn lets the return trip hit them again.
        /// </summary>
        readonly HashSet<Fighter> hitSet = new HashSet<Fighter>();

        public static BagProj Fire(Fighter owner, BagKind kind, Vector3 pos, Vector3 vel, HitInfo hit, float life = 1.2f, float scale = 1f)
        {
            var p = Make(kind, pos, vel, life, scale);
            // hit is a copy with attacker set, and col takes its effect colour for the trail and
            // the bursts.
            p.owner = owner; hit.attacker = owner; p.hit = hit; p.col = hit.fxColor; return p;
        }
        static BagProj Make(BagKind kind, Vector3 pos, Vector3 vel, float life, float scale)
        {
            var go = new GameObject("Bag_" + kind);
            go.transform.position = pos;
            var p = go.AddComponent<BagProj>();
            p.kind = kind; p.vel = vel; p.life = life; p.scale = scale; p.origin = pos;
            p.spin = BagProps.DefaultSpin(kind);
            if (!Application.isBatchMode) { p.vis = BagProps.Build(kind, go.transform, scale);
                // Facing the flattened velocity, or world forward when motion is nearly vertical,
                // avoids a zero LookRotation direction.
                if (vel.sqrMagnitude > .01f) p.vis.rotation = Quaternion.LookRotation(Combat.Flat(vel).sqrMagnitude>.01f?Combat.Flat(vel):Vector3.forward); }
            Live.Add(p); return p;
        }
        Transform vis; float age, trailT; Fighter target; bool returning; bool ended; Vector3 origin;
        public BagProj Send()
        {
            // Nothing is written for visual-only copies or when not recording; returning this
            // allows chained calls.
            if (visualOnly || !NetSync.Recording) return this;
            var w = NetSync.Ev(EvOp.BagProj);
            w.Write((byte)kind); w.W(transform.position); w.W(vel); w.Write(life); w.Write(scale);
            // Bit 1 is boomerang, bit 2 is positive gravity and bit 4 is groundRoll; the write
            // order must match ReadReplay.
            byte fl=(byte)((boomerang?1:0)|(gravity>0?2:0)|(groundRoll?4:0)); w.Write(fl); w.Write(gravity); w.Write(boomOut); return this;
        }
        public static void ReadReplay(BinaryReader r)
        {
            var kind=(BagKind)r.ReadByte(); var pos=r.V3(); var vel=r.V3(); float life=r.ReadSingle(); float scale=r.ReadSingle();
            byte fl=r.ReadByte(); float grav=r.ReadSingle(); float bo=r.ReadSingle();
            var p=Make(kind,pos,vel,life,scale); p.visualOnly=true;
            // Replayed copies have no owner, so Update never runs hits for them.
            p.boomerang=(fl&1)!=0; p.gravity=(fl&2)!=0?grav:0; p.groundRoll=(fl&4)!=0; p.boomOut=bo;
        }
        void Update()
        {
            if (ended) return;
            float dt = Time.deltaTime; age += dt;
            // Expiry ends with boom set, so an explosion and onEnd still happen.
            if (age >= life) { End(transform.position, true); return; }
            var pos = transform.position;
            if (boomerang)
            {
                // Outbound, speed decays by dt*1.6 each frame; from boomOut on, the boomerang
                // steers home.
                if (!returning && age >= boomOut) { returning = true; hitSet.Clear(); }
                if (returning)
                {
                    // The target is 1.2 above the owner, or the launch point if the owner is gone.
                    var tgt = (owner != null ? owner.transform.position + Vector3.up * 1.2f : origin) - pos;
                    float speed = Mathf.Max(vel.magnitude, 14f);
                    // At least 14 speed; at dt 0.02 the velocity moves 14% toward the new heading
                    // per frame.
                    vel = Vector3.Lerp(vel, tgt.normalized * speed, Mathf.Clamp01(dt * 7f));
                    // Catching it within 1.1 units ends without boom: no explosion, no onEnd.
                    if (tgt.magnitude < 1.1f) { End(pos, false); return; }
                }
                else vel *= 1f - Mathf.Clamp01(dt * 1.6f);
            }
            else if (homing > 0f && !visualOnly)
            {
                if (target == null || !target.IsAlive) target = Nearest(pos, 16f);
                if (target != null)
                {
                    var want = target.transform.position + Vector3.up * 1.0f - pos;
                    float sp = vel.magnitude;
                    var cur = vel.normalized;
                    // The turn step is homing*dt degrees while speed is kept, so homing 180 at dt
                    // 0.02 turns 3.6 degrees.
                    var nd = Vector3.RotateTowards(cur, want.normalized, homing * Mathf.Deg2Rad * dt, 0f);
                    vel = nd * sp;
                }
            }
            if (gravity > 0f) vel.y -= gravity * dt;
            var np = pos + vel * dt;
            // With no ground function the ground is flat at 0; a falling gravity shot ends with
            // boom once within 0.2 of it.
            float ground = GameBounds.GroundAt != null ? GameBounds.GroundAt(np.x, np.z) : 0f;
            if (groundRoll) np.y = ground + 0.45f * scale;
            else if (gravity > 0f && np.y <= ground + 0.2f && vel.y < 0f) { transform.position = new Vector3(np.x, ground + 0.2f, np.z); End(transform.position, true); return; }
            transform.position = np;
            if (vis != null)
            {
                if (spin.sqrMagnitude > .01f) vis.Rotate(spin * dt, Space.Self);
                else if (vel.sqrMagnitude > 0.1f) vis.rotation = Quaternion.LookRotation(vel.normalized);
            }
            trailT -= dt;
            // A trail mote is spawned every 0.05 seconds.
            if (trailT <= 0) { trailT = .05f; using (NetSync.Local()) Fx.Mote(np, -vel * .05f + UnityEngine.Random.insideUnitSphere * .3f, Color.Lerp(col, Color.white, .5f), col, .07f * scale, .3f); }
            if (visualOnly || owner == null) return;
            foreach (var e in Combat.Enemies(owner))
            {
                if (hitSet.Contains(e)) continue;
                var d = Combat.Flat(e.transform.position - np);
                float dy = np.y - e.transform.position.y;
                // The shot must sit between 1 below the enemy's base and 3.2 plus its body radius
                // above it.
                if (dy < -1f || dy > 3.2f + e.bodyRadius) continue;
                // Radius .45, scale 1 and bodyRadius .5 give a flat reach of 1.05.
                if (d.magnitude > radius * scale + e.bodyRadius + 0.1f) continue;
                // A true result means the shot ended, so the loop stops.
                if (HitTarget(e)) return;
            }
        }
        Fighter Nearest(Vector3 p, float range)
        {
            if (owner == null) return null;
            Fighter best = null; float bd = range * range;
            var v = Combat.Flat(vel).normalized;
            foreach (var e in Combat.Enemies(owner))
            {
                if (hitSet.Contains(e)) continue;
                var d = Combat.Flat(e.transform.position - p); float s = d.sqrMagnitude;
                if (s > bd) continue;
                // Homing of 400 or more ignores enemies beyond 2 units that lie behind the flat
                // heading.
                if (homing >= 400f && s > 4f && Vector3.Dot(v, d.normalized) < -.2f) continue;
                bd = s; best = e;
            }
            return best;
        }
        bool HitTarget(Fighter f)
        {
            hitSet.Add(f);
            var h = hit; h.attacker = owner;
            // Knockback follows the flat travel direction, or the push from shot to target when it
            // barely moves sideways, scaled by kb.
            var dir = Combat.Flat(vel); h.knockback = (dir.sqrMagnitude > .01f ? dir : Combat.Flat(f.transform.position - transform.position)).normalized * kb;
            f.TakeHit(h);
            onHit?.Invoke(f);
            if (Fx.ExtraOk(transform.position))
                Fx.Burst(transform.position, col, 5, 5f, .09f * scale, .3f, 10f, 0.6f);
            if (chain > 0) { chain--; var nxt = NextChain(f);
                // The shot flies at the next enemy at speed of at least 16 and with at most 0.8
                // seconds of life left, then keeps flying.
                if (nxt != null) { var d=(nxt.transform.position+Vector3.up*1f-transform.position); vel = d.normalized*Mathf.Max(vel.magnitude,16f); if(gravity>0)vel.y+=3f; age=Mathf.Min(age,life-.8f); return false; } }
            if (boomerang) return false;
            if (pierce < 0) return false;
            if (pierce > 0) { pierce--; return false; }
            // Only this path returns true, which tells Update the shot has ended.
            End(transform.position, true); return true;
        }
        Fighter NextChain(Fighter from)
        {
            // Distance is measured in 3D from the struck fighter.
            Fighter best = null; float bd = chainRange * chainRange; var p = from.transform.position;
            foreach (var e in Combat.Enemies(owner))
            { if (e == from || hitSet.Contains(e)) continue; float d = (e.transform.position - p).sqrMagnitude; if (d < bd) { bd = d; best = e; } }
            return best;
        }
        void End(Vector3 at, bool boom)
        {
            if (ended) return; ended = true;
            // Explosion damage is explodeDmg when positive, otherwise the hit's damage.
            if (boom && explodeR > 0f && !visualOnly && owner != null) { var h = hit; h.damage = explodeDmg > 0 ? explodeDmg : hit.damage; Combat.Radial(owner, at, explodeR, h, kb); }
            if (boom) onEnd?.Invoke(at);
            // Visual-only copies show a burst only on boom.
            if (!visualOnly || boom) using (NetSync.Local()) { if (explodeR > 0 && boom) Fx.Burst(at, col, 10, 7f, .12f * scale, .45f, 14f);
                else Fx.Burst(at, Color.Lerp(col, Color.white, .3f), 4, 3.5f, .08f * scale, .25f, 10f); }
            Live.Remove(this); Destroy(gameObject);
        }
        private void OnDestroy() { Live.Remove(this); }
        /// <summary>
        /// Destroy is deferred, so the list is cleared explicitly after the backward pass.
        /// </summary>
        public static void ClearAll() { for (int i = Live.Count - 1; i >= 0; i--) if (Live[i] != null) Destroy(Live[i].gameObject); Live.Clear(); }
    }
}
