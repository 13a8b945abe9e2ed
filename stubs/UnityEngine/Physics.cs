// Stand-in for UnityEngine's physics (Unity can't be had here): colliders and bodies keep their settings,
// every query answers "no hit"; CharacterController.Move moves its transform and only stops a fall on box and mesh colliders.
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

        // Sem motor de física não há com o que colidir: toda consulta responde "nada".
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => new RaycastHit[0];
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => new RaycastHit[0];
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Inf,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => new Collider[0];
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => new Collider[0];
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }
        public static void SyncTransforms() { }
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
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    // Posta por GameObject.CreatePrimitive(Sphere); o jogo não lê nada dela.
    public class SphereCollider : Collider { }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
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

        // Altura do chão do colisor sob o ponto 'o', descendo até 'reach'; -infinito se não houver.
        static float Floor(Collider c, Vector3 o, float reach)
        {
            var t = c.transform;
            if (c is BoxCollider b)
            {
                Vector3 l = t.InverseTransformPoint(o) - b.center, h = b.size * 0.5f;
                if (Mathf.Abs(l.x) > h.x || Mathf.Abs(l.z) > h.z) return float.NegativeInfinity;
                float y = t.TransformPoint(b.center + new Vector3(l.x, h.y, l.z)).y;
                return y <= o.y && y >= o.y - reach ? y : float.NegativeInfinity;
            }
            var m = (c as MeshCollider)?.sharedMesh;
            if (m == null) return float.NegativeInfinity;
            Vector3 lo = t.InverseTransformPoint(o), ld = t.InverseTransformVector(Vector3.down);
            var bb = m.bounds;
            if (lo.x < bb.min.x || lo.x > bb.max.x || lo.z < bb.min.z || lo.z > bb.max.z) return float.NegativeInfinity;
            var v = m.vertices; var tri = m.triangles;
            float best = float.NegativeInfinity;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, q = Vector3.Cross(ld, e2);
                float det = Vector3.Dot(e1, q);
                if (Mathf.Abs(det) < 1e-8f) continue;
                Vector3 s = lo - a; float u = Vector3.Dot(s, q) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 r = Vector3.Cross(s, e1); float w = Vector3.Dot(ld, r) / det;
                if (w < 0f || u + w > 1f) continue;
                float y = t.TransformPoint(lo + ld * (Vector3.Dot(e2, r) / det)).y;
                if (y <= o.y && y >= o.y - reach) best = Mathf.Max(best, y);
            }
            return best;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }
}
