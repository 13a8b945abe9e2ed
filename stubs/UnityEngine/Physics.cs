// Stand-in for UnityEngine's physics (Unity can't be had here): colliders and bodies keep their settings; nothing is simulated.
// The queries are real geometry over the enabled colliders of active objects, each through its transform (position,
// rotation, scale) as synced to physics once a frame and at SyncTransforms: BoxCollider (added to an object with a mesh it
// takes the mesh's bounds), SphereCollider (the primitive's, radius 0.5), CapsuleCollider, CharacterController (its capsule)
// and MeshCollider (its triangles, read at the first query after sharedMesh is set; rays and sweeps hit front faces only);
// the layer mask and QueryTriggerInteraction.Ignore are honoured. Raycast answers the nearest hit; the All/NonAlloc forms
// one hit per collider, unsorted; a sweep that starts touching a collider reports it at distance 0 with point zero and the
// normal against the sweep; a ray that starts inside a box, sphere or capsule doesn't hit it.
// CharacterController.Move moves its transform and only stops a fall on box and mesh colliders.
using System.Collections.Generic;
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        const float Inf = float.PositiveInfinity;
        static readonly List<RaycastHit> found = new List<RaycastHit>();
        static readonly List<Collider> touched = new List<Collider>();
        internal static int syncs;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            int n = Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
            for (int i = 0; i < n; i++) if (i == 0 || found[i].distance < hitInfo.distance) hitInfo = found[i];
            return n > 0;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Cast(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
            return found.ToArray();
        }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Copy(found, Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            return found.ToArray();
        }
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Inf,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Copy(found, Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(position, position, radius, layerMask, queryTriggerInteraction).ToArray();
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(point0, point1, radius, layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Copy(touched, Overlap(point0, point1, radius, layerMask, queryTriggerInteraction).Count, results);
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            touched.Clear();
            var q = Shape.Box(center, orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward, Shape.Abs(halfExtents));
            foreach (var c in Collider.Live)
                if (Queried(c, mask, queryTriggerInteraction) && Shape.Of(c, out var s) && s.Near(q.lo, q.hi) && s.Meets(ref q)) touched.Add(c);
            return Copy(touched, touched.Count, results);
        }
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(start, end, radius, layerMask, queryTriggerInteraction).Count > 0;
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }
        public static void SyncTransforms() => syncs++;

        static bool Queried(Collider c, int mask, QueryTriggerInteraction q) =>
            c && c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore) && c.gameObject.activeInHierarchy;

        static int Copy<T>(List<T> from, int n, T[] to)
        {
            n = Math.Min(n, to.Length);
            from.CopyTo(0, to, 0, n);
            return n;
        }

        // Varre uma esfera de raio r (0: um raio) de o na direção dir até max; guarda em 'found' o primeiro toque em cada colisor.
        static int Cast(Vector3 o, float r, Vector3 dir, float max, int mask, QueryTriggerInteraction q)
        {
            found.Clear();
            if (dir.sqrMagnitude < 1e-12f || !(max >= 0f)) return 0;
            float len = Mathf.Min(max, 1e5f);
            r = Mathf.Max(0f, r);
            Vector3 d = dir.normalized, e = o + d * len, pad = Vector3.one * r, lo = Vector3.Min(o, e) - pad, hi = Vector3.Max(o, e) + pad;
            foreach (var c in Collider.Live)
                if (Queried(c, mask, q) && Shape.Of(c, out var s) && s.Near(lo, hi) && s.Touch(o, r, d, len, true, out var h))
                {
                    h.collider = c;
                    found.Add(h);
                }
            return found.Count;
        }

        // Os colisores que a cápsula p0-p1 de raio r toca (uma esfera se p0 == p1).
        static List<Collider> Overlap(Vector3 p0, Vector3 p1, float r, int mask, QueryTriggerInteraction q)
        {
            touched.Clear();
            Vector3 v = p1 - p0, pad = Vector3.one * r, lo = Vector3.Min(p0, p1) - pad, hi = Vector3.Max(p0, p1) + pad;
            float len = v.magnitude;
            Vector3 d = len > 1e-6f ? v / len : Vector3.up;
            foreach (var c in Collider.Live)
                if (Queried(c, mask, q) && Shape.Of(c, out var s) && s.Near(lo, hi) && s.Touch(p0, r, d, len > 1e-6f ? len : 0f, false, out _)) touched.Add(c);
            return touched;
        }
    }

    // A forma de um colisor no mundo: caixa orientada, cápsula (a esfera é a cápsula de segmento nulo) ou malha de triângulos.
    struct Shape
    {
        const float Inf = float.PositiveInfinity;
        static readonly Vector3[] pts = new Vector3[8];
        int kind;                           // 0 caixa, 1 cápsula, 2 malha
        Vector3 c, ax, ay, az, e;           // caixa: centro, eixos unitários e meias medidas
        Vector3 a, b; float r;              // cápsula: segmento e raio
        Matrix4x4 m; Vector3[] v; int[] t;  // malha: local -> mundo, vértices e triângulos
        Collider col;
        internal Vector3 lo, hi;            // a caixa alinhada que a contém

        internal static Vector3 Abs(Vector3 p) => new Vector3(Math.Abs(p.x), Math.Abs(p.y), Math.Abs(p.z));

        internal static Shape Box(Vector3 c, Vector3 x, Vector3 y, Vector3 z, Vector3 h)
        {
            float lx = x.magnitude, ly = y.magnitude, lz = z.magnitude;
            var s = new Shape { kind = 0, c = c, e = new Vector3(h.x * lx, h.y * ly, h.z * lz),
                ax = lx > 0f ? x / lx : Vector3.right, ay = ly > 0f ? y / ly : Vector3.up, az = lz > 0f ? z / lz : Vector3.forward };
            Vector3 ext = Abs(s.ax) * s.e.x + Abs(s.ay) * s.e.y + Abs(s.az) * s.e.z;
            s.lo = c - ext; s.hi = c + ext;
            return s;
        }

        // Cápsula de pé no eixo 'up' (já com a escala), raio com a escala 'side'.
        static Shape Capsule(Vector3 c, Vector3 up, float radius, float height, float side)
        {
            float lu = up.magnitude, r = Math.Abs(radius) * side, half = Math.Max(0f, Math.Abs(height) * 0.5f * lu - r);
            Vector3 u = lu > 0f ? up / lu : Vector3.up;
            var s = new Shape { kind = 1, a = c - u * half, b = c + u * half, r = r };
            s.lo = Vector3.Min(s.a, s.b) - Vector3.one * r; s.hi = Vector3.Max(s.a, s.b) + Vector3.one * r;
            return s;
        }

        internal static bool Of(Collider col, out Shape s)
        {
            s = default;
            var m = col.Pose(false);
            Vector3 x = new Vector3(m.m00, m.m10, m.m20), y = new Vector3(m.m01, m.m11, m.m21), z = new Vector3(m.m02, m.m12, m.m22);
            switch (col)
            {
                case BoxCollider bx: s = Box(m.MultiplyPoint3x4(bx.center), x, y, z, Abs(bx.size) * 0.5f); return true;
                case SphereCollider _: s = Capsule(m.MultiplyPoint3x4(Vector3.zero), y, 0.5f, 0f, Math.Max(x.magnitude, Math.Max(y.magnitude, z.magnitude))); return true;
                case CapsuleCollider cp: s = Capsule(m.MultiplyPoint3x4(cp.center), y, cp.radius, cp.height, Math.Max(x.magnitude, z.magnitude)); return true;
                case CharacterController cc: s = Capsule(m.MultiplyPoint3x4(cc.center), y, cc.radius, cc.height, Math.Max(x.magnitude, z.magnitude)); return true;
                case MeshCollider mc:
                    if (!mc.Baked(out s.v, out s.t, out Bounds bb)) return false;
                    s.kind = 2; s.m = m; s.col = col;
                    Vector3 mid = m.MultiplyPoint3x4(bb.center), ex = bb.extents;
                    Vector3 ext = Abs(x) * ex.x + Abs(y) * ex.y + Abs(z) * ex.z;
                    s.lo = mid - ext; s.hi = mid + ext;
                    return true;
            }
            return false;
        }

        internal bool Near(Vector3 l, Vector3 h) =>
            lo.x <= h.x && hi.x >= l.x && lo.y <= h.y && hi.y >= l.y && lo.z <= h.z && hi.z >= l.z;

        // Primeiro toque da esfera de raio r que parte de o na direção d (unitária) e anda até len (cull: só a frente dos
        // triângulos). Se já toca no início, é um toque à distância 0, com ponto zero e normal contra a varredura; mas um
        // raio (r = 0) que parte de dentro de uma forma convexa não a toca.
        internal bool Touch(Vector3 o, float r, Vector3 d, float len, bool cull, out RaycastHit h)
        {
            h = default;
            if ((r > 0f || kind != 2) && Within(o, r))
            {
                h.normal = -d;
                return r > 0f;
            }
            if (len <= 0f) return false;
            float best; Vector3 p, n;
            if (kind == 1)
            {
                if (!RayCapsule(o, d, a, b, this.r + r, out best) || best > len) return false;
                Vector3 x = o + d * best, q = OnSeg(a, b, x);
                n = (x - q).normalized; p = q + n * this.r;
            }
            else if (!(kind == 0 ? SweepBox(o, r, d, len, out best, out p, out n) : SweepMesh(o, r, d, len, cull, out best, out p, out n))) return false;
            h.distance = best; h.point = p; h.normal = n;
            return true;
        }

        // A forma está a até r do ponto o (dentro dela conta).
        bool Within(Vector3 o, float r)
        {
            if (kind == 1) return (o - OnSeg(a, b, o)).sqrMagnitude <= (this.r + r) * (this.r + r);
            if (kind == 0) return (o - OnBox(o)).sqrMagnitude <= r * r;
            Local(o - Vector3.one * r, o + Vector3.one * r, out Vector3 l, out Vector3 h);
            for (int i = 0; i + 2 < t.Length; i += 3)
                if (Tri(i, l, h, out Vector3 A, out Vector3 B, out Vector3 C) && (o - OnTri(o, A, B, C)).sqrMagnitude <= r * r) return true;
            return false;
        }

        // Caixa contra caixa e contra triângulos por eixos separadores; a cápsula como a esfera que varre seu segmento.
        internal bool Meets(ref Shape q)
        {
            if (kind == 1) { Vector3 ab = b - a; float n = ab.magnitude; return q.Touch(a, r, n > 1e-6f ? ab / n : Vector3.up, n > 1e-6f ? n : 0f, false, out _); }
            if (kind == 0)
            {
                for (int k = 0; k < 8; k++) pts[k] = Corner(k);
                return Joined(ref q, 8, ax, ay, az);
            }
            Local(q.lo, q.hi, out Vector3 l, out Vector3 h);
            for (int i = 0; i + 2 < t.Length; i += 3)
                if (Tri(i, l, h, out pts[0], out pts[1], out pts[2]) && Joined(ref q, 3, pts[1] - pts[0], pts[2] - pts[1], pts[0] - pts[2], true)) return true;
            return false;
        }

        // O convexo de pontos pts[0..n) e a caixa q não se separam em nenhum eixo (os de q, u/v/w e seus produtos; num
        // triângulo u/v/w são as arestas e conta também a normal).
        static bool Joined(ref Shape q, int n, Vector3 u, Vector3 v, Vector3 w, bool tri = false)
        {
            if (Apart(ref q, n, q.ax) || Apart(ref q, n, q.ay) || Apart(ref q, n, q.az)) return false;
            if (tri ? Apart(ref q, n, Vector3.Cross(u, v)) : Apart(ref q, n, u) || Apart(ref q, n, v) || Apart(ref q, n, w)) return false;
            foreach (var k in new[] { q.ax, q.ay, q.az })
                if (Apart(ref q, n, Vector3.Cross(k, u)) || Apart(ref q, n, Vector3.Cross(k, v)) || Apart(ref q, n, Vector3.Cross(k, w))) return false;
            return true;
        }
        static bool Apart(ref Shape q, int n, Vector3 l)
        {
            if (l.sqrMagnitude < 1e-12f) return false;
            float mid = Vector3.Dot(q.c, l), rad = q.e.x * Math.Abs(Vector3.Dot(q.ax, l)) + q.e.y * Math.Abs(Vector3.Dot(q.ay, l)) + q.e.z * Math.Abs(Vector3.Dot(q.az, l));
            float mn = Inf, mx = -Inf;
            for (int k = 0; k < n; k++) { float p = Vector3.Dot(pts[k], l); mn = Math.Min(mn, p); mx = Math.Max(mx, p); }
            return mn > mid + rad || mx < mid - rad;
        }

        Vector3 Corner(int k) => c + ax * ((k & 1) != 0 ? e.x : -e.x) + ay * ((k & 2) != 0 ? e.y : -e.y) + az * ((k & 4) != 0 ? e.z : -e.z);

        Vector3 OnBox(Vector3 o)
        {
            Vector3 p = o - c;
            return c + ax * Mathf.Clamp(Vector3.Dot(p, ax), -e.x, e.x) + ay * Mathf.Clamp(Vector3.Dot(p, ay), -e.y, e.y) + az * Mathf.Clamp(Vector3.Dot(p, az), -e.z, e.z);
        }

        // Pelas faces (placas da caixa engordada de r); fora da região de uma face, pelas arestas como cápsulas de raio r.
        bool SweepBox(Vector3 o, float r, Vector3 d, float len, out float best, out Vector3 p, out Vector3 n)
        {
            best = Inf; p = n = default;
            Vector3 lp = o - c, lpl = new Vector3(Vector3.Dot(lp, ax), Vector3.Dot(lp, ay), Vector3.Dot(lp, az)), ld = new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
            float t0 = -Inf, t1 = Inf; int face = -1;
            for (int i = 0; i < 3; i++)
            {
                float ei = e[i] + r;
                if (Math.Abs(ld[i]) < 1e-9f) { if (Math.Abs(lpl[i]) > ei) return false; continue; }
                float u = (-ei - lpl[i]) / ld[i], w = (ei - lpl[i]) / ld[i];
                if (u > w) (u, w) = (w, u);
                if (u > t0) { t0 = u; face = i; }
                t1 = Math.Min(t1, w);
            }
            if (t0 > t1 || t1 < 0f || t0 > len) return false;
            if (t0 >= 0f && face >= 0)
            {
                Vector3 q = lpl + ld * t0;
                bool onFace = true;
                for (int j = 0; j < 3; j++) if (j != face && Math.Abs(q[j]) > e[j] + 1e-5f) onFace = false;
                if (onFace) best = t0;
            }
            if (best == Inf && r > 0f)
                for (int k = 0; k < 8; k++)
                    for (int bit = 1; bit < 8; bit <<= 1)
                        if ((k & bit) == 0 && RayCapsule(o, d, Corner(k), Corner(k | bit), r, out float te) && te < best) best = te;
            if (best > len) return false;
            Vector3 x = o + d * best;
            if (r > 0f) { p = OnBox(x); n = (x - p).normalized; }
            else { p = x; n = (face == 0 ? ax : face == 1 ? ay : az) * (ld[face] > 0f ? -1f : 1f); }
            return true;
        }

        // Cada triângulo que a caixa da varredura alcança: o raio pelo teste de Möller-Trumbore; a esfera pelo plano recuado
        // de r e, fora do triângulo, pelas arestas como cápsulas.
        bool SweepMesh(Vector3 o, float r, Vector3 d, float len, bool cull, out float best, out Vector3 p, out Vector3 n)
        {
            best = Inf; p = n = default;
            Vector3 pad = Vector3.one * r, end = o + d * len, A0 = default, B0 = default, C0 = default;
            Local(Vector3.Min(o, end) - pad, Vector3.Max(o, end) + pad, out Vector3 l, out Vector3 h);
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                if (!Tri(i, l, h, out Vector3 A, out Vector3 B, out Vector3 C)) continue;
                Vector3 fn = Vector3.Cross(B - A, C - A);
                float dn = Vector3.Dot(fn, d), tt = Inf;
                if (cull && dn >= 0f) continue;
                if (dn > 0f) fn = -fn;
                if (r <= 0f)
                {
                    Vector3 e1 = B - A, e2 = C - A, pv = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, pv);
                    if (det == 0f) continue;
                    Vector3 s = o - A; float u = Vector3.Dot(s, pv) / det;
                    if (u < 0f || u > 1f) continue;
                    Vector3 qv = Vector3.Cross(s, e1); float w = Vector3.Dot(d, qv) / det;
                    if (w < 0f || u + w > 1f) continue;
                    tt = Vector3.Dot(e2, qv) / det;
                    if (tt < 0f) continue;
                }
                else
                {
                    Vector3 nn = fn.normalized;
                    float s0 = Vector3.Dot(o - A, nn), dd = Vector3.Dot(d, nn);
                    if (s0 < -r) continue;
                    if (s0 > r && dd < 0f)
                    {
                        float tf = (s0 - r) / -dd;
                        Vector3 q = o + d * tf - nn * r;
                        if (Vector3.Dot(Vector3.Cross(B - A, q - A), fn) >= 0f && Vector3.Dot(Vector3.Cross(C - B, q - B), fn) >= 0f && Vector3.Dot(Vector3.Cross(A - C, q - C), fn) >= 0f) tt = tf;
                    }
                    if (tt == Inf)
                    {
                        if (RayCapsule(o, d, A, B, r, out float te)) tt = te;
                        if (RayCapsule(o, d, B, C, r, out te) && te < tt) tt = te;
                        if (RayCapsule(o, d, C, A, r, out te) && te < tt) tt = te;
                    }
                }
                if (tt < best) { best = tt; n = fn; A0 = A; B0 = B; C0 = C; }
            }
            if (best > len) return false;
            Vector3 x = o + d * best;
            if (r > 0f) { p = OnTri(x, A0, B0, C0); n = (x - p).normalized; }
            else { p = x; n = n.normalized; }
            return true;
        }

        // O triângulo i da malha no mundo, se seus vértices (no espaço da malha) alcançam a caixa l-h.
        bool Tri(int i, Vector3 l, Vector3 h, out Vector3 A, out Vector3 B, out Vector3 C)
        {
            Vector3 p = v[t[i]], q = v[t[i + 1]], s = v[t[i + 2]];
            A = B = C = default;
            if (Math.Max(p.x, Math.Max(q.x, s.x)) < l.x || Math.Min(p.x, Math.Min(q.x, s.x)) > h.x ||
                Math.Max(p.y, Math.Max(q.y, s.y)) < l.y || Math.Min(p.y, Math.Min(q.y, s.y)) > h.y ||
                Math.Max(p.z, Math.Max(q.z, s.z)) < l.z || Math.Min(p.z, Math.Min(q.z, s.z)) > h.z) return false;
            A = m.MultiplyPoint3x4(p); B = m.MultiplyPoint3x4(q); C = m.MultiplyPoint3x4(s);
            return Vector3.Cross(B - A, C - A).sqrMagnitude > 0f;
        }

        // A caixa do mundo l0-h0 levada ao espaço da malha (a caixa alinhada que a contém lá).
        void Local(Vector3 l0, Vector3 h0, out Vector3 l, out Vector3 h)
        {
            var inv = col.Pose(true);
            Vector3 mid = inv.MultiplyPoint3x4((l0 + h0) * 0.5f), ex = (h0 - l0) * 0.5f;
            Vector3 ext = Abs(new Vector3(inv.m00, inv.m10, inv.m20)) * ex.x + Abs(new Vector3(inv.m01, inv.m11, inv.m21)) * ex.y + Abs(new Vector3(inv.m02, inv.m12, inv.m22)) * ex.z;
            l = mid - ext; h = mid + ext;
        }

        static Vector3 OnSeg(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            return l > 0f ? a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l) : a;
        }

        // O ponto do triângulo a-b-c mais perto de p (pelas regiões de Voronoi dos vértices, arestas e face).
        static Vector3 OnTri(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            float den = 1f / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }

        // Entrada do raio (o, d unitário) que parte de fora na cápsula de segmento a-b e raio R.
        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float R, out float t)
        {
            t = Inf;
            Vector3 ab = b - a, ao = o - a;
            float abab = Vector3.Dot(ab, ab), abd = Vector3.Dot(ab, d), abao = Vector3.Dot(ab, ao);
            if (abab > 1e-12f)
            {
                float A = abab - abd * abd, B = abab * Vector3.Dot(ao, d) - abao * abd, C = abab * Vector3.Dot(ao, ao) - abao * abao - R * R * abab, h = B * B - A * C;
                if (A > 1e-12f && h >= 0f)
                {
                    float tc = (-B - Mathf.Sqrt(h)) / A, y = abao + tc * abd;
                    if (tc >= 0f && y > 0f && y < abab) t = tc;
                }
            }
            RaySphere(o, d, a, R, ref t);
            RaySphere(o, d, b, R, ref t);
            return t < Inf;
        }
        static void RaySphere(Vector3 o, Vector3 d, Vector3 c, float R, ref float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), h = b * b - (Vector3.Dot(m, m) - R * R);
            if (h < 0f) return;
            float s = -b - Mathf.Sqrt(h);
            if (s >= 0f && s < t) t = s;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // Os colisores vivos, para o CharacterController pousar sobre caixas e malhas.
        internal static readonly List<Collider> Live = new List<Collider>();
        void Awake() => Live.Add(this);
        void OnDestroy() => Live.Remove(this);
        internal bool Solid => enabled && !isTrigger && this && gameObject.activeInHierarchy && !(this is CharacterController);

        // A pose que as consultas veem: como no motor (sem autoSyncTransforms), os transforms passam à física uma vez
        // por quadro e a cada Physics.SyncTransforms; aqui lida na primeira consulta depois disso.
        int poseFrame = -1, poseSync;
        bool invOk;
        Matrix4x4 pose, inv;
        internal Matrix4x4 Pose(bool inverse)
        {
            if (poseFrame != Time.frameCount || poseSync != Physics.syncs)
            {
                pose = transform.localToWorldMatrix;
                poseFrame = Time.frameCount; poseSync = Physics.syncs; invOk = false;
            }
            if (inverse && !invOk) { inv = pose.inverse; invOk = true; }
            return inverse ? inv : pose;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // Como no motor: posta (AddComponent) num objeto com malha, a caixa toma os limites da malha.
        internal void Fit()
        {
            var m = GetComponent<MeshFilter>()?.sharedMesh;
            if (m != null) { center = m.bounds.center; size = m.bounds.size; }
        }
    }

    // Posta por GameObject.CreatePrimitive(Sphere): a esfera da primitiva, raio 0,5 no centro; o jogo não lê nada dela.
    public class SphereCollider : Collider { }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;
        Vector3[] verts;
        int[] tris;
        Bounds box;

        // Como no motor, a forma é a da malha posta; aqui lida na primeira consulta depois de posta (pôr de novo a relê).
        public Mesh sharedMesh { get => mesh; set { mesh = value; verts = null; } }

        internal bool Baked(out Vector3[] v, out int[] t, out Bounds b)
        {
            if (mesh == null) { verts = null; v = null; t = null; b = default; return false; }
            if (verts == null)
            {
                verts = mesh.vertices;
                tris = mesh.triangles;
                if (Array.Exists(tris, i => i < 0 || i >= verts.Length)) tris = new int[0];
                box = new Bounds(verts.Length > 0 ? verts[0] : Vector3.zero, Vector3.zero);
                foreach (var p in verts) box.Encapsulate(p);
            }
            v = verts; t = tris; b = box;
            return true;
        }
    }

    public class CharacterController : Collider
    {
        CollisionFlags last;

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public float skinWidth { get; set; } = 0.08f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float minMoveDistance { get; set; } = 0.001f;
        public Vector3 velocity { get; private set; }
        // "No chão" quando o último Move pousou sobre um colisor.
        public bool isGrounded => (last & CollisionFlags.Below) != 0;

        // Sem motor de física: o transform anda o pedido e só a queda é detida, pelo topo das caixas
        // (BoxCollider) e das malhas (MeshCollider) sob a base da cápsula. Paredes não bloqueiam.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            if (motion.sqrMagnitude < minMoveDistance * minMoveDistance) motion = Vector3.zero;
            Vector3 start = transform.position;
            Vector3 p = start + motion;
            last = CollisionFlags.None;
            if (motion.y <= 0f)
            {
                float baseOff = center.y - height * 0.5f;
                float feet = p.y + baseOff, from = start.y + baseOff + stepOffset, top = float.NegativeInfinity;
                foreach (var c in Collider.Live)
                    if (c.Solid && c.gameObject != gameObject) top = Mathf.Max(top, Floor(c, new Vector3(p.x, from, p.z), from - feet + skinWidth));
                if (top > float.NegativeInfinity && top >= feet - skinWidth) { p.y = top - baseOff; last = CollisionFlags.Below; }
            }
            transform.position = p;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (p - start) / dt : Vector3.zero;
            return last;
        }

        // Altura do chão do colisor (caixa ou malha) sob o ponto 'o', descendo até 'reach'; -infinito se não houver.
        static float Floor(Collider c, Vector3 o, float reach) =>
            (c is BoxCollider || c is MeshCollider) && Shape.Of(c, out var s) && s.Near(o - Vector3.up * reach, o) && s.Touch(o, 0f, Vector3.down, reach, false, out var h)
                ? h.point.y : float.NegativeInfinity;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }
}
