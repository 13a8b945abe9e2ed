// Stand-in for Unity's Instantiate and its serialization rules (Unity can't be had here).
// Assets (Mesh, Material, Texture...) are copied field by field, with their lists/arrays/dictionaries copied too.
// A GameObject is cloned with its children and components: the engine's own component types (this assembly) are copied
// field by field; the game's components are made new (constructor) and get their serialized fields copied (public, not
// readonly, not [NonSerialized], of a serializable type); references to objects of the original hierarchy point to the
// clone's. Awake/OnEnable run once the clone is in place, if it is active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool hasParent)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var dst = CloneTree(srcGo, map);
            dst.name = srcGo.name + "(Clone)";
            Transform st = srcGo.transform, dt = dst.transform;
            if (hasParent && Object.Alive(parent))
            {
                dt.SetParentRaw(parent);
                if (worldPositionStays)
                {
                    dt.position = st.position;
                    dt.rotation = st.rotation;
                    Vector3 a = st.lossyScale, b = parent.lossyScale;
                    dt.localScale = new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
                }
            }
            else
            {
                dt.position = st.position;
                dt.rotation = st.rotation;
            }
            CopyFields(map);
            if (dst.activeInHierarchy) PlayerLoop.ActivationChanged(dst);
            return original is GameObject ? dst : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            g.activeSelfField = src.activeSelfField;
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var c in src.comps.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                var k = CloneComponent(c);
                if (k == null) continue;
                g.Attach(k);
                map[c] = k;
            }
            foreach (var ch in src.transform.children.ToArray())
                CloneTree(ch.go, map).transform.SetParentRaw(g.transform);
            return g;
        }

        static bool Engine(Type t) => t.Assembly == typeof(Object).Assembly;

        static Component CloneComponent(Component c)
        {
            Component k;
            if (Engine(c.GetType()))
            {
                k = (Component)c.ShallowClone();
                k.ResetEngineState();
                foreach (var f in EngineFields(k.GetType())) CopyCollection(f, k);
                return k;
            }
            try { k = (Component)Activator.CreateInstance(c.GetType(), true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            if (c is Behaviour b) ((Behaviour)k).enabledField = b.enabledField;
            return k;
        }

        static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var kv in map)
            {
                if (!(kv.Key is Component src) || src is Transform) continue;
                var dst = kv.Value;
                if (Engine(src.GetType()))
                {
                    foreach (var f in EngineFields(dst.GetType()))
                        if (f.GetValue(dst) is Object o && map.TryGetValue(o, out var r)) f.SetValue(dst, r);
                }
                else
                {
                    foreach (var f in UnitySerialization.Fields(src.GetType(), true))
                        f.SetValue(dst, Copy(f.GetValue(src), map, 0));
                }
            }
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null field stays null in the clone, whereas Unity's serializer fills a null
                // field of a serializable class type with a new instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var r) ? r : o;
                case string _: return v;
                case Array a:
                {
                    var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return n;
                }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) n.Add(Copy(x, map, depth));
                    return n;
                }
            }
            // The type and its fields are taken from the runtime object, so a derived instance in
            // a field of base type keeps its type and extra fields, unlike Unity, which serializes
            // by the declared field type.
            var t = v.GetType();
            // A struct comes back as a copy of itself, so Object references inside it keep
            // pointing at the original hierarchy and its lists stay shared, unlike Unity, which
            // serializes a [Serializable] struct's fields as it does a class's.
            if (t.IsValueType) return v;
            if (depth >= 10) return null;
            var c = UnitySerialization.New(t);
            foreach (var f in UnitySerialization.Fields(t, true)) f.SetValue(c, Copy(f.GetValue(v), map, depth + 1));
            return c;
        }

        static Object CloneAsset(Object o)
        {
            var k = o.ShallowClone();
            k.ResetEngineState();
            foreach (var f in EngineFields(k.GetType())) CopyCollection(f, k);
            k.name = o.name + "(Clone)";
            return k;
        }

        static void CopyCollection(FieldInfo f, object target)
        {
            var v = f.GetValue(target);
            var n = DeepCopyCollections(v);
            if (!ReferenceEquals(v, n)) f.SetValue(target, n);
        }

        static readonly Dictionary<Type, FieldInfo[]> engineFields = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] EngineFields(Type t)
        {
            lock (engineFields)
            {
                if (engineFields.TryGetValue(t, out var r)) return r;
                var l = new List<FieldInfo>();
                for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component) && k != typeof(Object); k = k.BaseType)
                    foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        l.Add(f);
                return engineFields[t] = l.ToArray();
            }
        }

        // Listas, vetores, dicionários e conjuntos ganham cópia própria (com as coleções de dentro); o resto é partilhado.
        static object DeepCopyCollections(object v)
        {
            if (v == null) return null;
            var t = v.GetType();
            if (v is Array a)
            {
                var c = (Array)a.Clone();
                if (a.Rank == 1 && !t.GetElementType().IsValueType)
                    for (int i = 0; i < c.Length; i++) c.SetValue(DeepCopyCollections(c.GetValue(i)), i);
                return c;
            }
            if (!t.IsGenericType) return v;
            var g = t.GetGenericTypeDefinition();
            if (g == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) n.Add(DeepCopyCollections(x));
                return n;
            }
            if (g == typeof(Dictionary<,>))
            {
                var d = (IDictionary)v;
                var n = (IDictionary)Activator.CreateInstance(t, t.GetProperty("Comparer").GetValue(v));
                foreach (DictionaryEntry e in d) n[e.Key] = DeepCopyCollections(e.Value);
                return n;
            }
            if (g == typeof(HashSet<>)) return Activator.CreateInstance(t, v, t.GetProperty("Comparer").GetValue(v));
            return v;
        }
    }

    // As regras de serialização do Unity, usadas por Instantiate e por JsonUtility.
    static class UnitySerialization
    {
        static readonly Dictionary<(Type, bool), FieldInfo[]> cache = new Dictionary<(Type, bool), FieldInfo[]>();

        internal static FieldInfo[] Fields(Type t, bool objects)
        {
            lock (cache)
            {
                if (cache.TryGetValue((t, objects), out var r)) return r;
                var l = new List<FieldInfo>();
                for (var k = t; k != null && k != typeof(object) && k != typeof(MonoBehaviour) && k != typeof(Behaviour)
                     && k != typeof(Component) && k != typeof(Object) && k != typeof(ValueType); k = k.BaseType)
                    foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Serialized(f) && IsSerializableType(f.FieldType, objects)) l.Add(f);
                return cache[(t, objects)] = l.ToArray();
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.IsPublic) return true;
            // Only an attribute named SerializeField makes a non-public field count, so a private
            // field marked only [SerializeReference], which Unity serializes, is left out here.
            foreach (var a in f.CustomAttributes)
                if (a.AttributeType.Name == "SerializeField") return true;
            return false;
        }

        internal static bool IsSerializableType(Type t, bool objects)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return objects;
            Type elem = null;
            if (t.IsArray) { if (t.GetArrayRank() != 1) return false; elem = t.GetElementType(); }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) elem = t.GetGenericArguments()[0];
            if (elem != null)
                return !elem.IsArray && !(elem.IsGenericType && elem.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(elem, objects);
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."))) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
