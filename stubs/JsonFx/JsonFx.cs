// Stand-in for JsonFx.Json: JSON text is read and written with Newtonsoft.Json; values are mapped to and from types with JsonFx's rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }

    public class JsonDeserializationException : Exception
    {
        /// <summary>
        /// JsonFx's JsonDeserializationException also carries the character index where reading
        /// failed. This one has no index and only wraps the Newtonsoft.Json error, whose message
        /// states the line and position.
        /// </summary>
        public JsonDeserializationException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonTypeCoercionException : ArgumentException
    {
        public JsonTypeCoercionException(string message) : base(message) { }
        public JsonTypeCoercionException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonSerializationException : InvalidOperationException
    {
        public JsonSerializationException(string message) : base(message) { }
    }

    // The members JsonFx maps: public instance fields and public properties that can be both read and written, less [JsonIgnore].
    internal static class JsonMembers
    {
        static readonly Dictionary<Type, MemberInfo[]> s_cache = new Dictionary<Type, MemberInfo[]>();

        public static MemberInfo[] Of(Type type)
        {
            lock (s_cache)
            {
                if (s_cache.TryGetValue(type, out var list)) return list;
                var result = new List<MemberInfo>();
                foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length != 0) continue;
                    if (p.IsDefined(typeof(JsonIgnoreAttribute), true)) continue;
                    result.Add(p);
                }
                foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (f.IsDefined(typeof(JsonIgnoreAttribute), true)) continue;
                    result.Add(f);
                }
                return s_cache[type] = result.ToArray();
            }
        }

        public static Type TypeOf(MemberInfo m) => m is PropertyInfo p ? p.PropertyType : ((FieldInfo)m).FieldType;

        public static object Get(MemberInfo m, object target) => m is PropertyInfo p ? p.GetValue(target) : ((FieldInfo)m).GetValue(target);

        public static void Set(MemberInfo m, object target, object value)
        {
            if (m is PropertyInfo p) p.SetValue(target, value);
            else ((FieldInfo)m).SetValue(target, value);
        }

        // A value type that only converts implicitly to and from one primitive (e.g. an obscured int) stands for that primitive.
        public static MethodInfo ImplicitTo(Type type)
        {
            if (!type.IsValueType || type.IsPrimitive || type.IsEnum || type.GetFields(BindingFlags.Public | BindingFlags.Instance).Length != 0) return null;
            return type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.GetParameters().Length == 1
                && m.GetParameters()[0].ParameterType == type && (m.ReturnType.IsPrimitive || m.ReturnType == typeof(string)));
        }

        public static MethodInfo ImplicitFrom(Type type)
        {
            if (!type.IsValueType || type.IsPrimitive || type.IsEnum || type.GetFields(BindingFlags.Public | BindingFlags.Instance).Length != 0) return null;
            return type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type
                && m.GetParameters().Length == 1 && (m.GetParameters()[0].ParameterType.IsPrimitive || m.GetParameters()[0].ParameterType == typeof(string)));
        }
    }

    public class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            object result = Deserialize(value, typeof(T));
            return result == null ? default : (T)result;
        }

        static object Deserialize(string value, Type type)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            JToken token;
            try
            {
                using var text = new JsonTextReader(new StringReader(value)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                token = JToken.ReadFrom(text);
            }
            catch (JsonReaderException e)
            {
                throw new JsonDeserializationException(e.Message, e);
            }
            return Coerce(token, type);
        }

        static object Coerce(JToken token, Type type)
        {
            if (type == null || type == typeof(object)) return Untyped(token);
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) type = underlying;

            switch (token.Type)
            {
                case JTokenType.Object: return CoerceObject((JObject)token, type);
                case JTokenType.Array: return CoerceArray((JArray)token, type);
                default: return CoerceValue(Untyped(token), type);
            }
        }

        // Without a target type: objects become Dictionary<string, object>, numbers int, long or double, and an array
        // becomes an array of its items' common type (object[] when they differ).
        static object Untyped(JToken token)
        {
            switch (token?.Type)
            {
                case null:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in ((JObject)token).Properties()) dict[p.Name] = Untyped(p.Value);
                    return dict;
                case JTokenType.Array:
                    var items = ((JArray)token).Select(Untyped).ToList();
                    Type common = null;
                    bool mixed = false;
                    foreach (var item in items)
                    {
                        if (item == null) { if (common != null && common.IsValueType) mixed = true; continue; }
                        var t = item.GetType();
                        if (common == null) common = t;
                        else if (!common.IsAssignableFrom(t))
                        {
                            if (t.IsAssignableFrom(common)) common = t; else mixed = true;
                        }
                    }
                    if (mixed || common == null || common == typeof(object) || (common.IsValueType && items.Contains(null))) return items.ToArray();
                    var typed = Array.CreateInstance(common, items.Count);
                    for (int i = 0; i < items.Count; i++) typed.SetValue(items[i], i);
                    return typed;
                case JTokenType.Integer:
                    var v = ((JValue)token).Value;
                    if (v is long l) return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                default:
                    return ((JValue)token).Value;
            }
        }

        static object CoerceObject(JObject obj, Type type)
        {
            if (typeof(IDictionary).IsAssignableFrom(type) || GenericDictionary(type) != null)
                return CoerceDictionary(obj, type);
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum || type.IsArray)
                throw new JsonTypeCoercionException($"Only objects can be coerced from a JSON object, not {type.FullName}.");

            object result = Create(type);
            var members = JsonMembers.Of(type);
            foreach (var p in obj.Properties())
            {
                var member = members.FirstOrDefault(m => m.Name == p.Name) ?? members.FirstOrDefault(m => string.Equals(m.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                if (member == null) continue;
                JsonMembers.Set(member, result, Coerce(p.Value, JsonMembers.TypeOf(member)));
            }
            return result;
        }

        static Type[] GenericDictionary(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) return type.GetGenericArguments();
            var iface = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return iface?.GetGenericArguments();
        }

        static object CoerceDictionary(JObject obj, Type type)
        {
            var args = GenericDictionary(type);
            Type keyType = args?[0] ?? typeof(string), valueType = args?[1] ?? typeof(object);
            if (type.IsInterface) type = args != null ? typeof(Dictionary<,>).MakeGenericType(args) : typeof(Dictionary<string, object>);
            object result = Create(type);
            if (result is IDictionary plain)
            {
                foreach (var p in obj.Properties()) plain[CoerceValue(p.Name, keyType)] = Coerce(p.Value, valueType);
                return result;
            }
            var indexer = type.GetProperty("Item", valueType, new[] { keyType });
            foreach (var p in obj.Properties()) indexer.SetValue(result, Coerce(p.Value, valueType), new[] { CoerceValue(p.Name, keyType) });
            return result;
        }

        static object CoerceArray(JArray array, Type type)
        {
            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                var result = Array.CreateInstance(elementType, array.Count);
                for (int i = 0; i < array.Count; i++) result.SetValue(Coerce(array[i], elementType), i);
                return result;
            }

            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            var itemType = enumerable?.GetGenericArguments()[0] ?? typeof(object);
            if (type.IsInterface)
            {
                if (!type.IsAssignableFrom(typeof(List<>).MakeGenericType(itemType)))
                    throw new JsonTypeCoercionException($"A JSON array cannot be coerced to {type.FullName}.");
                type = typeof(List<>).MakeGenericType(itemType);
            }
            if (!typeof(IEnumerable).IsAssignableFrom(type) || type == typeof(string))
                throw new JsonTypeCoercionException($"A JSON array cannot be coerced to {type.FullName}.");

            var items = array.Select(t => Coerce(t, itemType)).ToArray();
            var add = type.GetMethod("Add", new[] { itemType });
            if (add != null && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object result = Create(type);
                foreach (var item in items) add.Invoke(result, new[] { item });
                return result;
            }
            var typedItems = Array.CreateInstance(itemType, items.Length);
            Array.Copy(items, typedItems, items.Length);
            var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsAssignableFrom(typedItems.GetType()));
            if (ctor == null) throw new JsonTypeCoercionException($"A JSON array cannot be coerced to {type.FullName}.");
            return ctor.Invoke(new object[] { typedItems });
        }

        static object Create(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                throw new JsonTypeCoercionException($"Only objects with default constructors can be deserialized. ({type.FullName})");
            return Activator.CreateInstance(type, true);
        }

        static object CoerceValue(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            try
            {
                if (type.IsEnum)
                {
                    if (value is string name) return Enum.Parse(type, name, true);
                    return Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
                }
                if (type == typeof(string))
                    return value is IFormattable f ? f.ToString(value is double || value is float ? "r" : null, CultureInfo.InvariantCulture) : value.ToString();
                if (type == typeof(char) && value is string s) return s.Length > 0 ? s[0] : '\0';
                if (type == typeof(Guid)) return new Guid(value.ToString());
                if (type == typeof(DateTime)) return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind | DateTimeStyles.AllowWhiteSpaces);
                if (type == typeof(TimeSpan)) return value is string ts ? TimeSpan.Parse(ts, CultureInfo.InvariantCulture) : new TimeSpan(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                if (type == typeof(Uri)) return new Uri(value.ToString(), UriKind.RelativeOrAbsolute);
                if (type == typeof(Version)) return new Version(value.ToString());
                if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                var from = JsonMembers.ImplicitFrom(type);
                if (from != null) return from.Invoke(null, new[] { CoerceValue(value, from.GetParameters()[0].ParameterType) });
                var converter = TypeDescriptor.GetConverter(type);
                if (converter.CanConvertFrom(value.GetType())) return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
            catch (Exception e) when (!(e is JsonTypeCoercionException))
            {
                throw new JsonTypeCoercionException($"Error converting \"{value}\" to {type.FullName}.", e);
            }
            throw new JsonTypeCoercionException($"Error converting {value.GetType().FullName} to {type.FullName}.");
        }
    }

    public class JsonWriter
    {
        const int MaxDepth = 25;

        public static string Serialize(object value)
        {
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text) { Formatting = Formatting.None, StringEscapeHandling = StringEscapeHandling.EscapeNonAscii })
                Write(writer, value, 0);
            return text.ToString();
        }

        static void Write(JsonTextWriter w, object value, int depth)
        {
            if (depth > MaxDepth) throw new JsonSerializationException($"The maxiumum depth of {MaxDepth} was exceeded. Check for cycles in object graph.");
            if (value == null || value is DBNull) { w.WriteNull(); return; }
            if (value is Enum e) { w.WriteValue(EnumName(e)); return; }

            switch (value)
            {
                case string s: w.WriteValue(s); return;
                case bool b: w.WriteValue(b); return;
                case char c: w.WriteValue(c.ToString()); return;
                case float f: WriteReal(w, f, f.ToString("r", CultureInfo.InvariantCulture)); return;
                case double d: WriteReal(w, d, d.ToString("r", CultureInfo.InvariantCulture)); return;
                case long l: WriteBig(w, l, l.ToString(CultureInfo.InvariantCulture)); return;
                case ulong ul: WriteBig(w, ul, ul.ToString(CultureInfo.InvariantCulture)); return;
                case decimal m: WriteBig(w, m, m.ToString(CultureInfo.InvariantCulture)); return;
                case byte or sbyte or short or ushort or int or uint:
                    w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture)); return;
                case DateTime dt:
                    w.WriteValue(dt.Kind == DateTimeKind.Unspecified ? dt.ToString("s", CultureInfo.InvariantCulture) : dt.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture) + "Z");
                    return;
                case Guid g: w.WriteValue(g.ToString("D")); return;
                case Uri u: w.WriteValue(u.ToString()); return;
                case TimeSpan span: w.WriteRawValue(span.Ticks.ToString(CultureInfo.InvariantCulture)); return;
                case Version v: w.WriteValue(v.ToString()); return;
            }

            var type = value.GetType();
            if (value is IDictionary dict)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry entry in dict)
                {
                    w.WritePropertyName(entry.Key is Enum ek ? EnumName(ek) : Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    Write(w, entry.Value, depth + 1);
                }
                w.WriteEndObject();
                return;
            }
            if (type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                throw new JsonSerializationException("Types which implement Generic IDictionary<TKey, TValue> must also implement IDictionary to be serialized.");
            if (value is IEnumerable items)
            {
                w.WriteStartArray();
                foreach (var item in items) Write(w, item, depth + 1);
                w.WriteEndArray();
                return;
            }

            var to = JsonMembers.ImplicitTo(type);
            if (to != null) { Write(w, to.Invoke(null, new[] { value }), depth); return; }

            w.WriteStartObject();
            foreach (var member in JsonMembers.Of(type))
            {
                // Names are written exactly as declared. This stub has no JsonName attribute,
                // which JsonFx uses to rename a member when writing and reading.
                w.WritePropertyName(member.Name);
                Write(w, JsonMembers.Get(member, value), depth + 1);
            }
            w.WriteEndObject();
        }

        // NaN and infinities have no JSON form and are written as null.
        static void WriteReal(JsonTextWriter w, double value, string text)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) w.WriteNull();
            else w.WriteRawValue(text);
        }

        // Whole numbers that a JavaScript number (IEEE-754 double) cannot hold exactly are written as strings.
        static void WriteBig(JsonTextWriter w, decimal value, string text)
        {
            bool exact;
            try { exact = (decimal)(double)value == value; }
            catch (OverflowException) { exact = false; }
            if (exact) w.WriteRawValue(text); else w.WriteValue(text);
        }

        static string EnumName(Enum value)
        {
            var type = value.GetType();
            if (type.IsDefined(typeof(FlagsAttribute), true) && !Enum.IsDefined(type, value))
            {
                ulong bits = Bits(value);
                var names = new List<string>();
                foreach (Enum flag in Enum.GetValues(type))
                {
                    ulong f = Bits(flag);
                    if (f != 0 && (bits & f) == f) names.Add(flag.ToString("f"));
                }
                if (names.Count > 0) return string.Join(", ", names);
            }
            return value.ToString("f");
        }

        static ulong Bits(Enum value) => Enum.GetUnderlyingType(value.GetType()) == typeof(ulong)
            ? Convert.ToUInt64(value, CultureInfo.InvariantCulture) : unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture));
    }
}
