// Stand-in for Unity's serializer: which fields Unity serializes, JsonUtility, and the copy that Instantiate makes of an object tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, FieldInfo[]> s_cache = new System.Collections.Concurrent.ConcurrentDictionary<Type, FieldInfo[]>();
        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        // Fields as Unity serializes them: public or [SerializeField], not static, readonly or [NonSerialized], of a type Unity serializes.
        public static FieldInfo[] Of(Type type)
        {
            if (s_cache.TryGetValue(type, out var list)) return list;
            var result = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)) break;
                bool engine = t.Assembly == EngineAssembly;
                int at = 0;
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && f.GetCustomAttribute<SerializeReference>() == null && !IsSerializedType(f.FieldType)) continue;
                    result.Insert(at++, f);
                }
            }
            return s_cache[type] = result.ToArray();
        }

        // A [Serializable] class or struct of the game's or an engine's own; .NET's collections (Dictionary, HashSet...) are not serialized.
        public static bool IsSerializableClass(Type t)
            => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
               && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
               && (t.IsSerializable || t.GetCustomAttribute<SerializableAttribute>() != null)
               && !(t.Namespace ?? "").StartsWith("System");

        public static bool IsSerializedType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var elem = ElementType(t);
            if (elem != null) return ElementType(elem) == null && IsSerializedType(elem);
            return IsSerializableClass(t) || (t.Assembly == EngineAssembly && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t));
        }

        public static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }
    }

    // JSON read and write over Unity's serialized fields.
    internal static class FieldJson
    {
        public static object Read(JsonElement e, Type type, object existing, Func<JsonElement, Type, object> objectRef)
        {
            if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return objectRef?.Invoke(e, type);
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (type.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (e.ValueKind == JsonValueKind.String) return Convert.ChangeType(e.GetString(), type, CultureInfo.InvariantCulture);
                if (type == typeof(float)) return (float)e.GetDouble();
                if (type == typeof(double)) return e.GetDouble();
                if (type == typeof(char)) return (char)e.GetInt32();
                return Convert.ChangeType(e.GetDecimal(), type, CultureInfo.InvariantCulture);
            }
            var elem = SerializedFields.ElementType(type);
            if (elem != null)
            {
                if (e.ValueKind != JsonValueKind.Array) return existing;
                var items = e.EnumerateArray().Select(x => Read(x, elem, null, objectRef)).ToList();
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var i in items) list.Add(i);
                return list;
            }
            if (e.ValueKind != JsonValueKind.Object) return existing;
            var target = existing ?? New(type);
            Fill(e, target, objectRef);
            return target;
        }

        // Unity makes serialized objects without needing a parameterless constructor.
        internal static object New(Type type)
            => type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);

        // After loading, Unity's serialized fields of list, array and [Serializable] class types are never null.
        public static void FillNulls(object target, int depth = 0)
        {
            // Recursion stops past depth 7, so objects nested deeper than eight levels keep their
            // nulls, where Unity's serialization depth limit is 10.
            if (target == null || depth > 7) return;
            foreach (var f in SerializedFields.Of(target.GetType()))
            {
                var t = f.FieldType;
                if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || f.DeclaringType.Assembly == SerializedFields.EngineAssembly) continue;
                var v = f.GetValue(target);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (SerializedFields.ElementType(t) != null || SerializedFields.IsSerializableClass(t)) v = New(t);
                    else continue;
                    f.SetValue(target, v);
                }
                if (SerializedFields.IsSerializableClass(t) && SerializedFields.ElementType(t) == null) FillNulls(v, depth + 1);
            }
        }

        public static void Fill(JsonElement e, object target, Func<JsonElement, Type, object> objectRef)
        {
            var fields = SerializedFields.Of(target.GetType());
            foreach (var p in e.EnumerateObject())
            {
                var f = fields.FirstOrDefault(x => x.Name == p.Name);
                if (f == null) continue;
                f.SetValue(target, Read(p.Value, f.FieldType, f.GetValue(target), objectRef));
            }
        }

        public static void Write(Utf8JsonWriter w, object value, Type type)
        {
            if (value == null)
            {
                if (type == typeof(string)) w.WriteStringValue("");
                else if (SerializedFields.ElementType(type) != null) { w.WriteStartArray(); w.WriteEndArray(); }
                else if (typeof(Object).IsAssignableFrom(type)) { w.WriteStartObject(); w.WriteNumber("instanceID", 0); w.WriteEndObject(); }
                else if (!type.IsValueType && SerializedFields.IsSerializableClass(type)) Write(w, New(type), type);
                else w.WriteNullValue();
                return;
            }
            switch (value)
            {
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); return;
                case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
            }
            if (type.IsPrimitive || type == typeof(decimal)) { w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            var elem = SerializedFields.ElementType(type);
            if (elem != null)
            {
                w.WriteStartArray();
                foreach (var item in (IEnumerable)value) Write(w, item, elem);
                w.WriteEndArray();
                return;
            }
            w.WriteStartObject();
            foreach (var f in SerializedFields.Of(value.GetType()))
            {
                if (!SerializedFields.IsSerializedType(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                Write(w, f.GetValue(value), f.FieldType);
            }
            w.WriteEndObject();
        }

    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var buffer = new System.IO.MemoryStream();
            using (var w = new Utf8JsonWriter(buffer, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                FieldJson.Write(w, obj, obj.GetType());
            return Encoding.UTF8.GetString(buffer.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            return FieldJson.Read(doc.RootElement, type, null, null);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            using var doc = JsonDocument.Parse(json);
            FieldJson.Fill(doc.RootElement, objectToOverwrite, null);
        }
    }

    // The copy that Instantiate makes: new objects for the tree, serialized fields copied, references inside the tree remapped.
    internal sealed class ObjectCloner
    {
        readonly Dictionary<Object, Object> m_map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        public GameObject Root;

        public Object Map(Object o) => o != null && m_map.TryGetValue(o, out var c) ? c : o;

        // The copy of an object that is not in a tree: the game's ScriptableObject is made anew from its serialized
        // fields and wakes; an engine holder (Material, Mesh...) is copied with collections of its own.
        public static Object CloneAsset(Object src)
        {
            var type = src.GetType();
            if (src is ScriptableObject && type.Assembly != SerializedFields.EngineAssembly)
            {
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                var cloner = new ObjectCloner();
                foreach (var f in SerializedFields.Of(type)) f.SetValue(so, cloner.CopyValue(f.GetValue(src), f.FieldType, false));
                so.name = src.name + "(Clone)";
                so.RunAwake();
                return so;
            }
            var clone = src.ShallowCopy();
            clone.name = src.name + "(Clone)";
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(clone);
                    if (v is Array arr) f.SetValue(clone, arr.Clone());
                    else if (v != null && (v is IList || v is IDictionary) && v.GetType().Namespace == "System.Collections.Generic")
                        f.SetValue(clone, CopyCollection(v));
                }
            return clone;
        }

        static object CopyCollection(object v)
        {
            var copy = Activator.CreateInstance(v.GetType());
            if (v is IDictionary d)
                foreach (DictionaryEntry e in d) ((IDictionary)copy)[e.Key] = e.Value;
            else
                foreach (var item in (IList)v) ((IList)copy).Add(item);
            return copy;
        }

        public static ObjectCloner CloneTree(GameObject src, Transform parent, bool worldPositionStays)
        {
            var cloner = new ObjectCloner();
            var root = cloner.CreateObjects(src, null);
            root.name = src.name + "(Clone)";
            cloner.Root = root;
            foreach (var kv in cloner.m_map.ToArray())
                if (kv.Key is Component sc) cloner.CopyFields(sc, (Component)kv.Value);
            var t = root.transform;
            foreach (var c in cloner.m_map.Values.OfType<Behaviour>()) Lifecycle.Register(c);
            // The copied local values (a RectTransform's anchors and anchored position) stay as they are under the new parent unless world space is kept.
            if (parent != null) t.SetParent(parent, worldPositionStays);
            else root.MoveToScene(SceneManagement.SceneManager.ActiveSceneData);
            if (root.activeInHierarchy) Lifecycle.ActiveChanged(root, true);
            return cloner;
        }

        GameObject CreateObjects(GameObject src, Transform parent)
        {
            var go = new GameObject(src.name, false) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            go.m_activeSelf = src.activeSelf;
            m_map[src] = go;
            if (src.transform is RectTransform) go.ReplaceTransform(typeof(RectTransform));
            m_map[src.transform] = go.transform;
            if (parent != null)
            {
                go.transform.m_parent = parent;
                parent.m_children.Add(go.transform);
            }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.m_components.Add(copy);
                m_map[c] = copy;
            }
            foreach (var child in src.transform.m_children) CreateObjects(child.m_gameObject, go.transform);
            return go;
        }

        void CopyFields(Component src, Component dst)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.m_localPosition = st.m_localPosition;
                dt.m_localRotation = st.m_localRotation;
                dt.m_localScale = st.m_localScale;
            }
            for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                bool engine = t.Assembly == SerializedFields.EngineAssembly;
                var fields = engine
                    ? t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    : SerializedFields.Of(t).Where(f => f.DeclaringType == t).ToArray();
                foreach (var f in fields)
                {
                    if (f.IsInitOnly && !engine) continue;
                    if (engine && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, engine));
                }
            }
        }

        object CopyValue(object v, Type type, bool engine)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return Map(o);
                case string _: return v;
                case Events.UnityEventBase ev: return ev.CloneWithoutRuntimeListeners(Map);
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsArray)
            {
                var src = (Array)v;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(CopyValue(src.GetValue(i), t.GetElementType(), engine), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) list.Add(CopyValue(item, t.GetGenericArguments()[0], engine));
                return list;
            }
            // A [Serializable] class with no public parameterless constructor skips this branch
            // and reaches the final return, so the clone shares the source's instance, unlike
            // Unity, whose Instantiate gives each serialized class field its own copy.
            if (SerializedFields.IsSerializableClass(t) && !t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = Activator.CreateInstance(t, true);
                foreach (var f in SerializedFields.Of(t)) f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, false));
                return copy;
            }
            // A struct also lands here and is returned as the same boxed value, so Object
            // references inside it are not remapped to the tree's copies, whereas Unity remaps
            // serialized references within the cloned tree.
            return v;
        }
    }
}
