// Stand-in for UnityEngine.Object (Unity can't be had here): a named object with an id; Destroy marks it for the end of
// the frame (then it compares == null and its bool is false), DestroyImmediate at once; Instantiate clones assets
// (fields copied, lists/arrays copied) and GameObject hierarchies (see CoreClone.cs); FindObjectsByType looks
// through the live GameObjects.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideAndDontSave = 61,
    }

    public enum FindObjectsSortMode
    {
        None = 0,
    }

    public readonly struct EntityId : IEquatable<EntityId>
    {
        readonly int id;
        internal EntityId(int id) { this.id = id; }
        public bool Equals(EntityId o) => id == o.id;
        public override bool Equals(object o) => o is EntityId e && e.id == id;
        public override int GetHashCode() => id;
        public override string ToString() => id.ToString();
    }

    public class Object
    {
        static int nextId;
        internal int instanceId;
        internal bool destroyed;
        string objName;

        public Object() { instanceId = Interlocked.Increment(ref nextId); }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName ?? "";
        internal virtual void SetName(string value) => objName = value;

        public HideFlags hideFlags { get; set; }

        public EntityId GetEntityId() => new EntityId(instanceId);

        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = !Alive(a), bn = !Alive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!Alive(obj)) return;
            obj.DestroyNow();
        }

        // Apaga de verdade: GameObject e Component sobrescrevem (mensagens, hierarquia).
        internal virtual void DestroyNow() => destroyed = true;

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!Alive(go)) return;
            // A component or a child object marks its root object here; Unity acts only on root
            // objects (or components on them) and, for a child, just logs a warning.
            go.transform.root.gameObject.dontDestroy = true;
        }

        // ---- cloning ----
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, true, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, true);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays, true);

        internal Object ShallowClone() => (Object)MemberwiseClone();

        // Estado do motor que uma cópia não herda.
        internal virtual void ResetEngineState()
        {
            instanceId = Interlocked.Increment(ref nextId);
            destroyed = false;
        }

        // ---- finding ----
        public static T[] FindObjectsByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var result = new List<T>();
            foreach (var go in PlayerLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                // A found GameObject ends the search of that object, so with T as Object its
                // components are left out; Unity's search by Object returns them as well.
                if (go is T g) { result.Add(g); continue; }
                foreach (var c in go.comps)
                    if (c is T t && !c.destroyed) result.Add(t);
            }
            return result.ToArray();
        }
    }
}
