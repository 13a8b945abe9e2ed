// Stand-in for UnityEngine's GameObject and Component (Unity can't be had here): a GameObject holds its Transform and
// components, its active state, layer and tag; AddComponent adds [RequireComponent] types first and runs Awake/OnEnable
// when the object is active (a BoxCollider added to an object with a mesh takes the mesh's bounds); GetComponent* search
// the object, its children or its parents in hierarchy order.
// CreatePrimitive builds the cube/sphere/quad/plane meshes for real (sizes as Unity's built-ins) with a collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal readonly Transform tr;
        internal bool activeSelfField = true;
        internal bool dontDestroy;

        public GameObject(string name)
        {
            base.SetName(name);
            tr = new Transform();
            tr.go = this;
            comps.Add(tr);
            PlayerLoop.Register(tr);
            PlayerLoop.AddGameObject(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept, where Unity accepts only layers 0 to 31 and reports an error otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept, where Unity reports an error for a tag that is not defined in the
        /// Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = tr; t != null; t = t.parentT)
                    if (!t.go.activeSelfField) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (was != activeInHierarchy) PlayerLoop.ActivationChanged(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (destroyed || type == null) return null;
            // Only [RequireComponent] is honoured; [DisallowMultipleComponent] is not checked, so
            // a second component of such a type is added, which Unity refuses.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.required != null && !rc.required.IsAbstract && GetComponent(rc.required) == null) AddComponent(rc.required);
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (Exception e)
            {
                Debug.LogException(e is System.Reflection.TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
                return null;
            }
            Attach(c);
            (c as BoxCollider)?.Fit();
            if (activeInHierarchy) PlayerLoop.Wake(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            comps.Add(c);
            PlayerLoop.Register(c);
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps)
                if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in comps)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            GetComponents(l);
            return l.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in comps)
                if (c is T t && !c.destroyed) results.Add(t);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            CollectInChildren(tr, includeInactive, l);
            return l.ToArray();
        }
        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> l)
        {
            if (!includeInactive && !t.go.activeInHierarchy) return;
            foreach (var c in t.go.comps)
                if (c is T x && !c.destroyed) l.Add(x);
            for (int i = 0; i < t.children.Count; i++) CollectInChildren(t.children[i], includeInactive, l);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => FindInChildren<T>(tr, includeInactive);
        static T FindInChildren<T>(Transform t, bool includeInactive)
        {
            if (!includeInactive && !t.go.activeInHierarchy) return default;
            foreach (var c in t.go.comps)
                if (c is T x && !c.destroyed) return x;
            for (int i = 0; i < t.children.Count; i++)
            {
                var r = FindInChildren<T>(t.children[i], includeInactive);
                if (r != null) return r;
            }
            return default;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = tr; t != null; t = t.parentT)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                foreach (var c in t.go.comps)
                    if (c is T x && !c.destroyed) return x;
            }
            return default;
        }

        // ---- destruction ----
        internal override void DestroyNow()
        {
            if (destroyed) return;
            var gos = new List<GameObject>();
            Collect(tr, gos);
            foreach (var g in gos)
                foreach (var c in g.comps.ToArray()) PlayerLoop.Disable(c);
            foreach (var g in gos)
                foreach (var c in g.comps.ToArray()) PlayerLoop.SendDestroy(c);
            tr.Detach();
            foreach (var g in gos)
            {
                foreach (var c in g.comps) { c.destroyed = true; PlayerLoop.Unregister(c); }
                g.destroyed = true;
                PlayerLoop.RemoveGameObject(g);
            }
        }
        static void Collect(Transform t, List<GameObject> l)
        {
            l.Add(t.go);
            foreach (var ch in t.children) Collect(ch, l);
        }

        // ---- primitives ----
        static readonly Dictionary<PrimitiveType, Mesh> primMeshes = new Dictionary<PrimitiveType, Mesh>();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            if (!primMeshes.TryGetValue(type, out var mesh) || mesh == null)
                primMeshes[type] = mesh = Primitives.Build(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Quad:
                case PrimitiveType.Plane: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
                default: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        // Estado do laço: Awake chamado, OnEnable em vigor, Start chamado.
        internal bool awoken, enabledCalled, started;
        internal PlayerLoop.Messages msgs;
        internal Action updateCall, lateCall, fixedCall, guiCall;

        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public string tag { get => go?.tag; set { if (go != null) go.tag = value; } }

        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

        internal override void ResetEngineState()
        {
            base.ResetEngineState();
            go = null;
            awoken = enabledCalled = started = false;
            msgs = null;
            updateCall = lateCall = fixedCall = guiCall = null;
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { Debug.LogError("Can't destroy Transform component of '" + name + "'."); return; }
            PlayerLoop.Disable(this);
            PlayerLoop.SendDestroy(this);
            go?.comps.Remove(this);
            destroyed = true;
            PlayerLoop.Unregister(this);
        }
    }

    // Malhas das primitivas, com as medidas das do Unity: cubo e esfera de lado/diâmetro 1, quad 1x1 em XY, plano 10x10 em XZ.
    static class Primitives
    {
        internal static Mesh Build(PrimitiveType type)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var tri = new List<int>();
            switch (type)
            {
                case PrimitiveType.Sphere: Sphere(v, n, uv, tri); break;
                case PrimitiveType.Quad: Grid(v, n, uv, tri, 1, 1f, true); break;
                case PrimitiveType.Plane: Grid(v, n, uv, tri, 10, 10f, false); break;
                // Every type other than Sphere, Quad and Plane, including Unity's Capsule and
                // Cylinder, gets the cube mesh here, where Unity builds capsule and cylinder
                // meshes.
                default: Cube(v, n, uv, tri); break;
            }
            var m = new Mesh { name = type.ToString() };
            m.vertices = v.ToArray();
            m.normals = n.ToArray();
            m.uv = uv.ToArray();
            m.triangles = tri.ToArray();
            m.RecalculateBounds();
            return m;
        }

        static void Cube(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> tri)
        {
            Vector3[] dirs = { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left };
            foreach (var d in dirs)
            {
                Vector3 a = Mathf.Abs(d.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 b = Vector3.Cross(d, a);
                int s = v.Count;
                v.Add((d - a - b) * 0.5f); v.Add((d + a - b) * 0.5f); v.Add((d + a + b) * 0.5f); v.Add((d - a + b) * 0.5f);
                for (int i = 0; i < 4; i++) n.Add(d);
                uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(0, 1));
                // Frente do Unity: horária vista de fora, isto é, Cross(b-a, c-a) aponta para fora.
                tri.Add(s); tri.Add(s + 1); tri.Add(s + 2); tri.Add(s); tri.Add(s + 2); tri.Add(s + 3);
                if (Vector3.Dot(Vector3.Cross(v[s + 1] - v[s], v[s + 2] - v[s]), d) < 0f)
                {
                    int k = tri.Count - 6;
                    (tri[k + 1], tri[k + 2]) = (tri[k + 2], tri[k + 1]);
                    (tri[k + 4], tri[k + 5]) = (tri[k + 5], tri[k + 4]);
                }
            }
        }

        static void Sphere(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> tri)
        {
            const int lon = 24, lat = 16;
            for (int y = 0; y <= lat; y++)
            {
                float th = Mathf.PI * y / lat;
                for (int x = 0; x <= lon; x++)
                {
                    float ph = 2f * Mathf.PI * x / lon;
                    var d = new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph));
                    v.Add(d * 0.5f); n.Add(d); uv.Add(new Vector2((float)x / lon, 1f - (float)y / lat));
                }
            }
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    tri.Add(a); tri.Add(a + 1); tri.Add(b);
                    tri.Add(a + 1); tri.Add(b + 1); tri.Add(b);
                }
        }

        static void Grid(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> tri, int cells, float size, bool xy)
        {
            for (int j = 0; j <= cells; j++)
                for (int i = 0; i <= cells; i++)
                {
                    float u = (float)i / cells, w = (float)j / cells;
                    float px = (u - 0.5f) * size, pz = (w - 0.5f) * size;
                    v.Add(xy ? new Vector3(px, pz, 0f) : new Vector3(-px, 0f, -pz));
                    n.Add(xy ? Vector3.back : Vector3.up);
                    uv.Add(new Vector2(u, w));
                }
            for (int j = 0; j < cells; j++)
                for (int i = 0; i < cells; i++)
                {
                    int a = j * (cells + 1) + i, b = a + cells + 1;
                    tri.Add(a); tri.Add(b); tri.Add(a + 1);
                    tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                }
        }
    }
}
