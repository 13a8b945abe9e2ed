// Stand-in for UnityEngine.JsonUtility (Unity can't be had here), on Newtonsoft.Json with Unity's rules: only fields
// (public, or marked SerializeField; not static, readonly or [NonSerialized]) of serializable types (primitives, strings,
// enums as numbers, the engine's structs, [Serializable] classes/structs, arrays and List<T> of those; no dictionaries,
// no properties, no object references). On writing, a null string is "", a null array/list is [] and a null
// [Serializable] class is written as a new one (unless the type holds itself). Reading fills a new object made with its
// constructor; fields missing from the text keep their initial values; unknown names are ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            FloatFormatHandling = FloatFormatHandling.Symbol,
            MaxDepth = 128,
        });

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                lock (serializer) serializer.Serialize(w, obj);
            return sw.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            try
            {
                using (var r = new JsonTextReader(new StringReader(json)))
                    lock (serializer) return serializer.Deserialize<T>(r);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                new List<MemberInfo>(UnitySerialization.Fields(objectType, false));

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.PropertyName = member.Name;
                var t = ((FieldInfo)member).FieldType;
                if (NeedsDefault(t)) p.ValueProvider = new NoNullProvider(p.ValueProvider, t);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (!objectType.IsAbstract && !objectType.IsInterface)
                {
                    c.DefaultCreator = () => UnitySerialization.New(objectType);
                    c.DefaultCreatorNonPublic = false;
                }
                return c;
            }

            static bool NeedsDefault(Type t) =>
                t == typeof(string) || t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                || (t.IsClass && !Holds(t, t, new HashSet<Type>()));

            // O tipo chega a si mesmo pelos seus campos? Então o nulo fica nulo (o Unity corta pela profundidade).
            static bool Holds(Type t, Type target, HashSet<Type> seen)
            {
                if (!seen.Add(t)) return false;
                foreach (var f in UnitySerialization.Fields(t, false))
                {
                    var ft = f.FieldType;
                    if (ft.IsArray) ft = ft.GetElementType();
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) ft = ft.GetGenericArguments()[0];
                    if (ft == target) return true;
                    if (ft.IsClass && ft != typeof(string) && Holds(ft, target, seen)) return true;
                }
                return false;
            }
        }

        sealed class NoNullProvider : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public NoNullProvider(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = inner.GetValue(target);
                if (v != null) return v;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (typeof(IList).IsAssignableFrom(type)) return Activator.CreateInstance(type);
                return UnitySerialization.New(type);
            }
        }
    }
}
