/*
 * Resolves melee, area and beam attacks against the fighters of whichever game mode is active, and
 * also provides a short-lived double-jump visual. Enemies filters the active fighter list by team,
 * group, network role, height and stealth. Arc, Radial and Line each rent a pooled snapshot of
 * those enemies and test their shape against a point on each target's body from HitPoint. For each
 * target inside the shape they copy the HitInfo, set attacker and knockback, call TakeHit and
 * count the successes. An optional shared HashSet stops a target from being hit twice by one
 * attack across several calls, and ClampToArena separately limits a movement step by walls, bounds
 * and ground.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public static class Combat
    {
        static List<Fighter> RentTargets(Fighter self)
        {
            // The hit loops iterate over this copied list rather than All itself, so changes to
            // All made while TakeHit runs do not touch the list being enumerated.
            var l = listPool.Count > 0 ? listPool.Pop() : new List<Fighter>(64);
            l.Clear();
            foreach (var f in Enemies(self)) l.Add(f);
            return l;
        }

        static void ReturnTargets(List<Fighter> l)
        {
            l.Clear();
            // The pool keeps at most 16 lists; any extra list returned beyond that is dropped and
            // left to the garbage collector.
            if (listPool.Count < 16) listPool.Push(l);
        }

        public static List<Fighter> All
        {
            get
            {
                // The modes are checked in a fixed order and the first active one wins; with no
                // mode and no MatchManager a shared empty list is returned.
                if (WorldMode.Active) return WorldMode.I.fighters;
                if (SurvivorsMode.Active) return SurvivorsMode.I.fighters;
                if (BravanixMode.Active) return BravanixMode.I.fighters;
                return MatchManager.I != null ? MatchManager.I.fighters : empty;
            }
        }

        static readonly Stack<List<Fighter>> listPool = new Stack<List<Fighter>>();
        static readonly List<Fighter> empty = new List<Fighter>();

        public static IEnumerable<Fighter> Enemies(Fighter self)
        {
            foreach (var f in All)
            {
                // Skips dead or null fighters, teammates, and fighters in another group.
                if (f == null || !f.IsAlive || f.team == self.team || f.group != self.group) continue;
                // Remote players are only targetable when self is local or is a monster that is
                // not remote-controlled.
                if (f.remotePlayer && !self.isLocal && !(self.isMonster && !self.remoteMob)) continue;
                // A remote-controlled monster never yields any targets, so its attacks resolve
                // nothing here.
                if (self.remoteMob) continue;
                if (!HeightOk(self, f)) continue;
                if (self.isMonster && f.Stealthed) continue;
                yield return f;
            }
        }

        /// <summary>Lado do chão — só acerta quem está quase no mesmo andar (altura compartilhando o chão da fase).</summary>
        static bool HeightOk(Fighter self, Fighter f)
        {
            // A positive dy means self is above f. Within 14 units either way counts as the same
            // floor; a tall body (hitTall) widens the band upward. Example: f.hitTall = 20 and
            // self 30 units above gives dy = 30 < 34, so the check passes.
            float dy = self.transform.position.y - f.transform.position.y;
            if (Mathf.Abs(dy) < 14f) return true;
            if (f.hitTall > 0f && dy > -14f && dy < f.hitTall + 14f) return true;
            // This is the mirror case, using self's own height when f is the one standing higher.
            if (self.hitTall > 0f && -dy > -14f && -dy < self.hitTall + 14f) return true;
            return false;
        }

        public static Fighter NearestEnemy(Fighter self, float maxDist = 999f)
        {
            Fighter best = null;
            // Squared distances are compared to avoid square roots; the result is null if no enemy
            // lies within maxDist on the horizontal plane.
            float bestD = maxDist * maxDist;
            foreach (var f in Enemies(self))
            {
                float d = Flat(f.transform.position - self.transform.position).sqrMagnitude;
                if (d < bestD) { bestD = d; best = f; }
            }
            return best;
        }

        /// <summary>
        /// Because v is a struct passed by value, zeroing y does not affect the caller's vector.
        /// </summary>
        public static Vector3 Flat(Vector3 v) { v.y = 0; return v; }

        /// <summary>Ponto de impacto sobre o corpo do alvo (segmento do tamanho real) — hitbox também cobre detalhes como asas.</summary>
        public static Vector3 HitPoint(Fighter f, Vector3 from)
        {
            Vector3 p = f.transform.position;
            // A target with no body length is treated as a single point at its position.
            if (f.hitHalfLen <= 0f) return p;
            Vector3 dir = Flat(f.facing).sqrMagnitude > 0.001f ? Flat(f.facing).normalized : Vector3.forward;
            // Projects the attacker's offset onto the target's facing axis and clamps it to the
            // body segment. Example: hitHalfLen 2 with the attacker 5 units ahead gives u = 2, so
            // the returned point is the front end of the body.
            float u = Mathf.Clamp(Vector3.Dot(Flat(from - p), dir), -f.hitHalfLen, f.hitHalfLen);
            return p + dir * u;
        }

        /// <summary>Acerta alvos num arco; dirBlend puxa o empurrão até eles.</summary>
        public static int Arc(Fighter self, Vector3 origin, Vector3 dir, float range, float halfAngle, HitInfo hit, float kbForce, HashSet<Fighter> already = null, float dirBlend = 0.5f, float liftY = 0f, float duration = 0f)
        {
            dir = Flat(dir).normalized;
            // duration > 0: o golpe segue ativo junto do atacante, cada alvo uma vez só
            if (duration > 0f) { already ??= new HashSet<Fighter>(); self.StartCoroutine(ArcLinger(self, origin - self.transform.position, dir, range, halfAngle, hit, kbForce, already, dirBlend, liftY, duration)); }
            int hits = 0;
            var targets = RentTargets(self);
            try
            {
                foreach (var f in targets)
            {
                if (already != null && already.Contains(f)) continue;
                Vector3 toP = Flat(HitPoint(f, origin) - origin);
                float dist = toP.magnitude;
                // Range is measured to the nearest body point and extended by bodyRadius.
                if (dist > range + f.bodyRadius) continue;
                // Within 0.6 units the angle test is skipped, since the direction to a point that
                // close is unreliable.
                if (dist > 0.6f && Vector3.Angle(dir, toP) > halfAngle) continue;
                // Knockback turns from the direction toward the target toward the swing direction.
                // A dirBlend of 0 pushes straight away from origin, 1 pushes along dir, and 0.5
                // lands halfway between.
                Vector3 d = Vector3.Slerp(dist > 0.01f ? toP / dist : dir, dir, dirBlend).normalized;
                HitInfo h = hit;
                h.attacker = self;
                h.knockback = (d + Vector3.up * liftY) * kbForce;
                if (f.TakeHit(h)) hits++;
                // A target is recorded even when TakeHit returns false, so it is not retried later
                // in a lingering arc.
                already?.Add(f);
            }
            }
            finally { ReturnTargets(targets); }
            return hits;
        }

        static System.Collections.IEnumerator ArcLinger(Fighter self, Vector3 offset, Vector3 dir, float range, float halfAngle, HitInfo hit, float kbForce, HashSet<Fighter> already, float dirBlend, float liftY, float duration)
        {
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                // It waits one frame before each re-check. The origin follows the attacker through
                // the stored offset, and the lingering stops early if the attacker dies or is
                // destroyed.
                yield return null;
                if (self == null || !self.IsAlive) yield break;
                Arc(self, self.transform.position + offset, dir, range, halfAngle, hit, kbForce, already, dirBlend, liftY);
            }
        }

        /// <summary>Acerta quem está dentro do raio; knockback espirala para fora.</summary>
        public static int Radial(Fighter self, Vector3 center, float radius, HitInfo hit, float kbForce = 0f, HashSet<Fighter> already = null)
        {
            int hits = 0;
            // skillArea scales the radius. For example, 1.5 turns a 4-unit blast into 6 units.
            if (self != null && self.skillArea != 1f) radius *= self.skillArea;  // efeito de skills
            var targets = RentTargets(self);
            try
            {
                foreach (var f in targets)
            {
                if (already != null && already.Contains(f)) continue;
                Vector3 toP = Flat(HitPoint(f, center) - center);
                float dist = toP.magnitude;
                if (dist > radius + f.bodyRadius * 0.9f) continue;
                // A target standing at the center has no usable direction, so it is pushed along
                // the attacker's facing instead.
                Vector3 d = toP.sqrMagnitude > 0.01f ? toP.normalized : Flat(self.facing).normalized;
                HitInfo h = hit;
                h.attacker = self;
                // Push falls linearly from full strength at the center to 65% at the edge; dist =
                // radius/2 gives 0.825. The Max guard avoids dividing by zero when the radius is
                // zero.
                float push = Mathf.Lerp(1f, 0.65f, dist / Mathf.Max(0.1f, radius));
                h.knockback = d * kbForce * push;
                if (f.TakeHit(h)) hits++;
                already?.Add(f);
            }
            }
            finally { ReturnTargets(targets); }
            return hits;
        }

        /// <summary>Acerta quem está numa faixa retangular à frente (laser/raio).</summary>
        public static int Line(Fighter self, Vector3 origin, Vector3 dir, float length, float width, HitInfo hit, float kbForce = 0f, HashSet<Fighter> already = null)
        {
            dir = Flat(dir).normalized;
            int hits = 0;
            var targets = RentTargets(self);
            try
            {
                foreach (var f in targets)
            {
                bool hitThis = false;
                // amostra pontos ao longo do corpo do alvo (silhueta maior que o centro dos pés)
                int pts = f.hitHalfLen > 0f ? 7 : 1;
                for (int i = 0; i < pts && !hitThis; i++)
                {
                    Vector3 p = f.transform.position;
                    if (pts > 1) p += Flat(f.facing).normalized * Mathf.Lerp(-f.hitHalfLen, f.hitHalfLen, i / (pts - 1f));
                    Vector3 toP = Flat(p - origin);
                    float along = Vector3.Dot(toP, dir);
                    // A point up to 0.3 units behind the origin still counts, so targets
                    // overlapping the caster are caught.
                    if (along < -0.3f || along > length + f.bodyRadius) continue;
                    // side is the perpendicular offset from the beam's centerline.
                    Vector3 side = toP - dir * along;
                    if (side.magnitude > width + f.bodyRadius) continue;
                    hitThis = true;
                }
                if (!hitThis) continue;
                // mesmo alvo atravessado por mais de um projétil do mesmo golpe NÃO toma o dano duplicado
                if (already != null && !already.Add(f)) continue;
                HitInfo h = hit;
                h.attacker = self;
                h.knockback = dir * kbForce;
                if (f.TakeHit(h)) hits++;
            }
            }
            finally { ReturnTargets(targets); }
            return hits;
        }

        public static HitInfo Hit(float dmg, float stun, Color fx, float launch = 0f, bool heavy = false, bool ult = false, bool fin = false)
        {
            return new HitInfo
            {
                damage = dmg, stun = stun, fxColor = fx, launch = launch,
                heavy = heavy || fin, ultimate = ult
            };
        }

        /// <summary>Trava posição dentro da arena (chão + paredes) — SphereCast contra o collider <see cref="ArenaWall"/>
        /// (invisível).</summary>
        public static Vector3 ClampToArena(Vector3 from, Vector3 to, float radius = 0.5f)
        {
            Vector3 mv = to - from;
            float len = mv.magnitude;
            if (len < 0.01f) return to;
            float clampDist = float.MaxValue;
            // The cast starts 0.9 units above the feet and ignores trigger colliders. Only hits
            // whose collider has an ArenaWall in its parents count.
            foreach (RaycastHit hit in UnityEngine.Physics.SphereCastAll(from + Vector3.up * 0.9f, radius, mv / len, len, -1, QueryTriggerInteraction.Ignore))
            {
                // A hit at distance 0 means the sphere already overlapped at the start, and it is
                // ignored so the mover is not locked in place.
                if (hit.distance > 0f && hit.distance < clampDist
                    && hit.collider.GetComponentInParent<ArenaWall>() != null)
                    clampDist = hit.distance;
            }
            if (clampDist < float.MaxValue)
                to = from + mv / len * Mathf.Max(0f, clampDist - 0.1f);   // só o primeiro, colado, sem quebrar o passo
            // Bounds are a square centered on the origin, with a 0.8-unit margin inside
            // GameBounds.Half.
            float half = GameBounds.Half - 0.8f;
            to.x = Mathf.Clamp(to.x, -half, half);
            to.z = Mathf.Clamp(to.z, -half, half);
            // The result is only raised, never lowered, so jumps stay intact while positions below
            // the terrain are lifted 0.05 above it.
            if (GameBounds.GroundAt != null) to.y = Mathf.Max(to.y, GameBounds.GroundAt(to.x, to.z) + 0.05f);
            return to;
        }
    }

    // circulo do ar / double jump: um circulo de voxel azul claro sob o corpo,
    // simbolando o ar onde o pulo duplo aconteceu. Cresce, gira e some.
    public class DoubleJumpCircle : MonoBehaviour
    {
        static readonly Color Blue = new Color(0.45f, 0.78f, 1f);
        static readonly Color Pale = new Color(0.82f, 0.95f, 1f);

        /// <summary>
        /// outer and inner are pivots that Update spins in opposite directions.
        /// </summary>
        Transform outer, inner;
        float t;
        const float Life = 0.6f;

        public static void Spawn(Vector3 pos)
        {
            var go = new GameObject("CirculoPuloDuplo");
            go.transform.position = pos;
            // Starts at 0.4 scale, matching the first value Update sets.
            go.transform.localScale = Vector3.one * 0.4f;
            go.AddComponent<DoubleJumpCircle>().Build();
        }

        void Build()
        {
            outer = VoxelFactory.Pivot(transform, Vector3.zero, "Fora");
            // 28 dashes sit on a 0.62 ring, turned tangent to it, with every seventh one pale
            // (four in all).
            for (int i = 0; i < 28; i++)
            {
                float a = i / 28f * Mathf.PI * 2f;
                var v = VoxelFactory.Cube(outer,
                    new Vector3(Mathf.Cos(a) * 0.62f, 0f, Mathf.Sin(a) * 0.62f),
                    new Vector3(0.12f, 0.015f, 0.035f), i % 7 == 0 ? Pale : Blue, true);
                v.transform.localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg + 90f, 0);
            }
            for (int i = 0; i < 6; i++)
            {
                float a = i / 6f * Mathf.PI * 2f;
                VoxelFactory.Cube(outer,
                    new Vector3(Mathf.Cos(a) * 0.5f, 0f, Mathf.Sin(a) * 0.5f),
                    new Vector3(0.07f, 0.015f, 0.07f), Pale, true).transform.localRotation = Quaternion.Euler(0, 45f, 0);
            }
            inner = VoxelFactory.Pivot(transform, Vector3.zero, "Dentro");
            // The inner ring has 16 dashes at radius 0.34.
            for (int i = 0; i < 16; i++)
            {
                float a = i / 16f * Mathf.PI * 2f;
                var v = VoxelFactory.Cube(inner,
                    new Vector3(Mathf.Cos(a) * 0.34f, 0f, Mathf.Sin(a) * 0.34f),
                    new Vector3(0.09f, 0.015f, 0.03f), Blue, true);
                v.transform.localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg + 90f, 0);
            }
            // Six short spokes sit at 0.17, alternating blue and pale.
            for (int i = 0; i < 6; i++)
            {
                float a = i / 6f * Mathf.PI * 2f;
                VoxelFactory.Cube(inner,
                    new Vector3(Mathf.Cos(a) * 0.17f, 0f, Mathf.Sin(a) * 0.17f),
                    new Vector3(0.2f, 0.012f, 0.02f), i % 2 == 0 ? Blue : Pale, true)
                    .transform.localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg, 0);
            }
            VoxelFactory.Cube(transform, Vector3.zero, new Vector3(0.06f, 0.02f, 0.06f), Color.white, true);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The object destroys itself after 0.6 seconds.
            if (t >= Life) { Destroy(gameObject); return; }
            float u = t / Life;
            // u runs from 0 to 1. The circle grows from 0.4 to 1 over the first quarter and holds
            // at 1. Once u passes 0.6 it shrinks toward 0; at u = 0.8, (0.8-0.6)/0.4 = 0.5 gives a
            // scale of 0.5.
            float scale = u < 0.25f
                ? Mathf.Lerp(0.4f, 1f, Mathf.SmoothStep(0f, 1f, u / 0.25f))
                : (u > Life ? Mathf.Lerp(1f, 0f, Mathf.SmoothStep(0f, 1f, (u - Life) / 0.4f)) : 1f);
            transform.localScale = Vector3.one * scale;
            if (outer != null) outer.Rotate(0, 220f * dt, 0, Space.Self);
            // The inner ring spins faster, in the opposite direction to the outer ring.
            if (inner != null) inner.Rotate(0, -340f * dt, 0, Space.Self);
        }
    }
}
