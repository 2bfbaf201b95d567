/*
 * Converts between CLR objects, JsonData trees and JSON text, using JsonWriter to write and
 * JsonReader to read. Export (WriteValue) and import (ConvertValue) each try handlers in a fixed
 * order: an exact-type custom handler, then the first generic handler whose base type fits, then
 * built-in conversions, and finally reflection over the type's public members. Import first parses
 * the whole value into a JsonData tree and then converts that tree. Reflection metadata is cached
 * per type under one lock, and each handler table is locked while it is read or changed at
 * runtime. Both directions stop at a fixed nesting depth, which also ends recursion on object
 * graphs with cycles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FENNERA.LitJson
{
  /// <summary>
  /// Maps objects to JSON text and back. An object is written as its public instance
  /// properties (readable, not indexers) followed by its public instance fields; reading fills
  /// the writable ones by exact name and skips members the type does not have.
  /// </summary>
  public static class JsonMapper
  {
    /// <summary>
    /// Depth counts from 0 at the top value, and a value more than this many levels below it throws
    /// JsonException.
    /// </summary>
    private const int max_nesting_depth = 100;

    /// <summary>
    /// Invariant number formatting keeps conversions the same whatever the current culture is.
    /// </summary>
    private static readonly IFormatProvider number_format = NumberFormatInfo.InvariantInfo;

    /// <summary>
    /// type_properties lists the readable members for export, and object_metadata maps the writable
    /// members by name for import. Each is filled the first time a type is seen and is never
    /// cleared.
    /// </summary>
    private static readonly Dictionary<Type, IList<PropertyMetadata>> type_properties = new Dictionary<Type, IList<PropertyMetadata>> ();
    private static readonly Dictionary<Type, IDictionary<string, PropertyMetadata>> object_metadata = new Dictionary<Type, IDictionary<string, PropertyMetadata>> ();
    private static readonly object metadata_lock = new object ();

    /// <summary>
    /// The base table is filled once by the static constructor and read without a lock; the custom
    /// and generic tables can change at runtime and are read under their own locks.
    /// </summary>
    private static readonly Dictionary<Type, ExporterFunc> base_exporters_table = new Dictionary<Type, ExporterFunc> ();
    private static readonly Dictionary<Type, ExporterFunc> custom_exporters_table = new Dictionary<Type, ExporterFunc> ();
    private static readonly List<KeyValuePair<Type, ExporterGenerFunc>> gener_exporters = new List<KeyValuePair<Type, ExporterGenerFunc>> ();

    /// <summary>
    /// Importer tables are keyed first by the CLR type of the JSON value (bool, int, long, double,
    /// string or JsonData) and then by the target type.
    /// </summary>
    private static readonly Dictionary<Type, Dictionary<Type, ImporterFunc>> base_importers_table = new Dictionary<Type, Dictionary<Type, ImporterFunc>> ();
    private static readonly Dictionary<Type, Dictionary<Type, ImporterFunc>> custom_importers_table = new Dictionary<Type, Dictionary<Type, ImporterFunc>> ();
    private static readonly List<KeyValuePair<Type, ImporterGenerFunc>> gener_importers = new List<KeyValuePair<Type, ImporterGenerFunc>> ();

    static JsonMapper ()
    {
      RegisterBaseExporters ();
      RegisterBaseImporters ();
    }

    #region Registration
    private static void RegisterBaseExporters ()
    {
      // Small integer types are written as int, uint as ulong and char as a one-character string.
      // DateTime and DateTimeOffset use the round-trip "o" format, and Guid uses its default
      // string form.
      base_exporters_table[typeof (byte)] = (obj, writer) => writer.Write (Convert.ToInt32 ((byte) obj));
      base_exporters_table[typeof (sbyte)] = (obj, writer) => writer.Write (Convert.ToInt32 ((sbyte) obj));
      base_exporters_table[typeof (short)] = (obj, writer) => writer.Write (Convert.ToInt32 ((short) obj));
      base_exporters_table[typeof (ushort)] = (obj, writer) => writer.Write (Convert.ToInt32 ((ushort) obj));
      base_exporters_table[typeof (uint)] = (obj, writer) => writer.Write (Convert.ToUInt64 ((uint) obj));
      base_exporters_table[typeof (ulong)] = (obj, writer) => writer.Write ((ulong) obj);
      base_exporters_table[typeof (char)] = (obj, writer) => writer.Write (Convert.ToString ((char) obj));
      base_exporters_table[typeof (decimal)] = (obj, writer) => writer.Write ((decimal) obj);
      base_exporters_table[typeof (DateTime)] = (obj, writer) => writer.Write (((DateTime) obj).ToString ("o", CultureInfo.InvariantCulture));
      base_exporters_table[typeof (DateTimeOffset)] = (obj, writer) => writer.Write (((DateTimeOffset) obj).ToString ("o", CultureInfo.InvariantCulture));
      base_exporters_table[typeof (Guid)] = (obj, writer) => writer.Write (obj.ToString ());
    }

    private static void RegisterBaseImporters ()
    {
      // The built-in importers convert the reader's int, long and double to other numeric types,
      // and strings to char, dates and Guid. Convert throws OverflowException when a value is out
      // of range, e.g. int 300 to byte.
      RegisterImporter (base_importers_table, typeof (int), typeof (byte), input => Convert.ToByte ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (sbyte), input => Convert.ToSByte ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (short), input => Convert.ToInt16 ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (ushort), input => Convert.ToUInt16 ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (uint), input => Convert.ToUInt32 ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (ulong), input => Convert.ToUInt64 ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (long), input => Convert.ToInt64 ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (float), input => Convert.ToSingle ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (double), input => Convert.ToDouble ((int) input));
      RegisterImporter (base_importers_table, typeof (int), typeof (decimal), input => Convert.ToDecimal ((int) input));
      RegisterImporter (base_importers_table, typeof (long), typeof (uint), input => Convert.ToUInt32 ((long) input));
      RegisterImporter (base_importers_table, typeof (long), typeof (ulong), input => Convert.ToUInt64 ((long) input));
      RegisterImporter (base_importers_table, typeof (long), typeof (int), input => Convert.ToInt32 ((long) input));
      RegisterImporter (base_importers_table, typeof (long), typeof (float), input => Convert.ToSingle ((long) input));
      RegisterImporter (base_importers_table, typeof (long), typeof (double), input => Convert.ToDouble ((long) input));
      RegisterImporter (base_importers_table, typeof (long), typeof (decimal), input => Convert.ToDecimal ((long) input));
      RegisterImporter (base_importers_table, typeof (double), typeof (float), input => Convert.ToSingle ((double) input));
      RegisterImporter (base_importers_table, typeof (double), typeof (decimal), input => Convert.ToDecimal ((double) input));
      // Convert rounds to the nearest integer with ties to even, e.g. 2.5 gives 2, unlike
      // JsonData's int cast, which truncates.
      RegisterImporter (base_importers_table, typeof (double), typeof (int), input => Convert.ToInt32 ((double) input));
      RegisterImporter (base_importers_table, typeof (double), typeof (long), input => Convert.ToInt64 ((double) input));
      RegisterImporter (base_importers_table, typeof (string), typeof (char), input => Convert.ToChar ((string) input));
      // RoundtripKind keeps the Kind given in the text, matching the "o" format the exporter
      // writes.
      RegisterImporter (base_importers_table, typeof (string), typeof (DateTime), input => DateTime.Parse ((string) input, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
      RegisterImporter (base_importers_table, typeof (string), typeof (DateTimeOffset), input => DateTimeOffset.Parse ((string) input, CultureInfo.InvariantCulture));
      RegisterImporter (base_importers_table, typeof (string), typeof (Guid), input => Guid.Parse ((string) input));
    }

    private static void RegisterImporter (Dictionary<Type, Dictionary<Type, ImporterFunc>> table, Type json_type, Type value_type, ImporterFunc importer)
    {
      // Creates the inner map for a JSON type on first use; registering the same pair again
      // replaces the earlier importer.
      lock (table) {
        if (!table.TryGetValue (json_type, out var map))
          table[json_type] = map = new Dictionary<Type, ImporterFunc> ();
        map[value_type] = importer;
      }
    }

    public static void RegisterExporter<T> (ExporterFunc<T> exporter)
    {
      // Keyed by the exact runtime type, so values of derived types do not use it; registering the
      // same type again replaces the earlier exporter.
      lock (custom_exporters_table)
        custom_exporters_table[typeof (T)] = (obj, writer) => exporter ((T) obj, writer);
    }

    /// <summary>
    /// Exports every value whose type is, or derives from, baseType.
    /// </summary>
    public static void RegisterGenerExporter (Type baseType, ExporterGenerFunc exporter)
    {
      // Any entry for the same base type is removed first, and the re-registered entry goes to the
      // end. Lookups take the first match in list order, so for overlapping base types the
      // earliest registered match wins.
      lock (gener_exporters) {
        gener_exporters.RemoveAll (p => p.Key == baseType);
        gener_exporters.Add (new KeyValuePair<Type, ExporterGenerFunc> (baseType, exporter));
      }
    }

    public static void RegisterImporter<TJson, TValue> (ImporterFunc<TJson, TValue> importer)
    {
      // Matching is on the CLR type of the JSON value, so TJson has to be bool, int, long, double,
      // string or JsonData for the importer to be used.
      RegisterImporter (custom_importers_table, typeof (TJson), typeof (TValue), input => importer ((TJson) input));
    }

    /// <summary>
    /// Imports every target type that is, or derives from, baseType; the importer gets the JSON
    /// value (bool, int, long, double, string, or JsonData for arrays and objects) and the
    /// target type.
    /// </summary>
    public static void RegisterGenerImporter (Type baseType, ImporterGenerFunc importer)
    {
      lock (gener_importers) {
        gener_importers.RemoveAll (p => p.Key == baseType);
        gener_importers.Add (new KeyValuePair<Type, ImporterGenerFunc> (baseType, importer));
      }
    }

    /// <summary>
    /// Removes only the custom and generic handlers; the built-in tables stay.
    /// </summary>
    public static void UnregisterExporters ()
    {
      lock (custom_exporters_table) custom_exporters_table.Clear ();
      lock (gener_exporters) gener_exporters.Clear ();
    }

    public static void UnregisterImporters ()
    {
      lock (custom_importers_table) custom_importers_table.Clear ();
      lock (gener_importers) gener_importers.Clear ();
    }
    #endregion

    #region Metadata
    private static IList<PropertyMetadata> GetTypeProperties (Type type)
    {
      lock (metadata_lock) {
        if (type_properties.TryGetValue (type, out var props))
          return props;
        props = new List<PropertyMetadata> ();
        // Indexers and write-only properties are skipped, and fields are added after all
        // properties, so exported objects list properties before fields.
        foreach (PropertyInfo p_info in type.GetProperties (BindingFlags.Public | BindingFlags.Instance)) {
          if (p_info.GetIndexParameters ().Length > 0 || !p_info.CanRead)
            continue;
          props.Add (new PropertyMetadata { Info = p_info, IsField = false, Type = p_info.PropertyType });
        }
        foreach (FieldInfo f_info in type.GetFields (BindingFlags.Public | BindingFlags.Instance))
          props.Add (new PropertyMetadata { Info = f_info, IsField = true, Type = f_info.FieldType });
        type_properties[type] = props;
        return props;
      }
    }

    private static IDictionary<string, PropertyMetadata> GetObjectMetadata (Type type)
    {
      lock (metadata_lock) {
        if (object_metadata.TryGetValue (type, out var map))
          return map;
        map = new Dictionary<string, PropertyMetadata> ();
        foreach (PropertyInfo p_info in type.GetProperties (BindingFlags.Public | BindingFlags.Instance)) {
          // Only properties with a public setter are importable. Readonly fields are kept and only
          // constants are skipped.
          if (p_info.GetIndexParameters ().Length > 0 || p_info.GetSetMethod () == null)
            continue;
          map[p_info.Name] = new PropertyMetadata { Info = p_info, IsField = false, Type = p_info.PropertyType };
        }
        foreach (FieldInfo f_info in type.GetFields (BindingFlags.Public | BindingFlags.Instance)) {
          if (f_info.IsLiteral)
            continue;
          map[f_info.Name] = new PropertyMetadata { Info = f_info, IsField = true, Type = f_info.FieldType };
        }
        object_metadata[type] = map;
        return map;
      }
    }
    #endregion

    #region Export
    private static void WriteValue (object obj, JsonWriter writer, int depth)
    {
      // The depth check runs before the null check, so a null value at too great a depth still
      // throws.
      if (depth > max_nesting_depth)
        throw new JsonException (String.Format ("Max allowed object depth reached while trying to export from type {0}", obj?.GetType ()));

      if (obj == null) {
        writer.Write ((string) null);
        return;
      }
      // JsonData and other wrappers write themselves through the same writer.
      if (obj is IJsonWrapper wrapper) {
        if (wrapper is JsonData data) data.ToJson (writer);
        else wrapper.ToJson (writer);
        return;
      }
      // Common scalars are written before any table lookup, so custom or generic exporters for
      // string, double, float, int, bool or long are never used.
      switch (obj) {
        case string s: writer.Write (s); return;
        case double d: writer.Write (d); return;
        case float f: writer.Write (f); return;
        case int i: writer.Write (i); return;
        case bool b: writer.Write (b); return;
        case long l: writer.Write (l); return;
      }

      Type obj_type = obj.GetType ();

      ExporterFunc exporter;
      // Exact-type custom exporters come first, then generic ones, then the built-in table, so a
      // custom exporter can replace the built-in form of DateTime or Guid.
      lock (custom_exporters_table)
        custom_exporters_table.TryGetValue (obj_type, out exporter);
      if (exporter != null) {
        exporter (obj, writer);
        return;
      }
      ExporterGenerFunc gener = null;
      lock (gener_exporters) {
        foreach (var pair in gener_exporters) {
          if (pair.Key.IsAssignableFrom (obj_type)) {
            gener = pair.Value;
            break;
          }
        }
      }
      if (gener != null) {
        gener (obj, writer);
        return;
      }
      if (base_exporters_table.TryGetValue (obj_type, out exporter)) {
        exporter (obj, writer);
        return;
      }

      // Enums are written as their numeric value, widened by underlying type: long as long, uint
      // and ulong as ulong, and all others as int.
      if (obj is Enum) {
        Type e_type = Enum.GetUnderlyingType (obj_type);
        if (e_type == typeof (long))
          writer.Write (Convert.ToInt64 (obj));
        else if (e_type == typeof (ulong) || e_type == typeof (uint))
          writer.Write (Convert.ToUInt64 (obj));
        else
          writer.Write (Convert.ToInt32 (obj));
        return;
      }

      // Delegates, reflection objects and pointers have no JSON form without a registered exporter.
      if (obj is Delegate || obj is MemberInfo || obj is IntPtr || obj is UIntPtr) {
        writer.Write ((string) null);
        return;
      }

      // Checked before IEnumerable because dictionaries are enumerable too. Keys are written as
      // invariant-culture text, e.g. key 1.5 gives "1.5".
      if (obj is IDictionary dictionary) {
        writer.WriteObjectStart ();
        foreach (DictionaryEntry entry in dictionary) {
          writer.WritePropertyName (Convert.ToString (entry.Key, CultureInfo.InvariantCulture));
          WriteValue (entry.Value, writer, depth + 1);
        }
        writer.WriteObjectEnd ();
        return;
      }

      // Any other enumerable becomes an array; strings were handled earlier and never reach this
      // point.
      if (obj is IEnumerable enumerable) {
        writer.WriteArrayStart ();
        foreach (object elem in enumerable)
          WriteValue (elem, writer, depth + 1);
        writer.WriteArrayEnd ();
        return;
      }

      // Remaining objects are written as their cached public properties and then fields, each
      // value recursing one level deeper.
      IList<PropertyMetadata> props = GetTypeProperties (obj_type);
      writer.WriteObjectStart ();
      foreach (PropertyMetadata p_data in props) {
        object value = p_data.IsField
          ? ((FieldInfo) p_data.Info).GetValue (obj)
          : ((PropertyInfo) p_data.Info).GetValue (obj, null);
        writer.WritePropertyName (p_data.Info.Name);
        WriteValue (value, writer, depth + 1);
      }
      writer.WriteObjectEnd ();
    }

    public static string ToJson (object obj)
    {
      var writer = new JsonWriter ();
      WriteValue (obj, writer, 0);
      return writer.ToString ();
    }

    public static void ToJson (object obj, JsonWriter writer)
    {
      WriteValue (obj, writer, 0);
    }

    /// <summary>
    /// Same as ToJson, indented one member per line when format is true.
    /// </summary>
    public static string ToFormatJson (object obj, bool format)
    {
      // PrettyPrint is set on a fresh writer, so the setting affects only this call.
      var writer = new JsonWriter { PrettyPrint = format };
      WriteValue (obj, writer, 0);
      return writer.ToString ();
    }
    #endregion

    #region Import
    /// <summary>
    /// Reads the first token and builds one value; empty input gives null, and anything after that
    /// first complete value is not read.
    /// </summary>
    private static JsonData ReadJsonData (JsonReader reader)
    {
      if (!reader.Read ())
        return null;
      var data = ReadCurrent (reader, 0);
      return data;
    }

    private static JsonData ReadCurrent (JsonReader reader, int depth)
    {
      if (depth > max_nesting_depth)
        throw new JsonException ("Max allowed nesting depth reached");
      // Each case starts on the current token. The array and object cases read further tokens
      // themselves and return at their matching end token.
      switch (reader.Token) {
        // JSON null becomes a null reference, not a JsonData with no kind.
        case JsonToken.Null: return null;
        case JsonToken.String: return new JsonData ((string) reader.Value);
        case JsonToken.Int: return new JsonData ((int) reader.Value);
        case JsonToken.Long: return new JsonData ((long) reader.Value);
        case JsonToken.Double: return new JsonData ((double) reader.Value);
        case JsonToken.Boolean: return new JsonData ((bool) reader.Value);
        case JsonToken.ArrayStart: {
          var array = new JsonData ();
          array.SetJsonType (JsonType.Array);
          while (true) {
            if (!reader.Read ())
              throw new JsonException ("Input ended inside an array");
            if (reader.Token == JsonToken.ArrayEnd)
              return array;
            array.Add (ReadCurrent (reader, depth + 1));
          }
        }
        case JsonToken.ObjectStart: {
          var obj = new JsonData ();
          obj.SetJsonType (JsonType.Object);
          while (true) {
            if (!reader.Read ())
              throw new JsonException ("Input ended inside an object");
            if (reader.Token == JsonToken.ObjectEnd)
              return obj;
            // reader.Value is taken as the member name here, and the next Read moves onto its
            // value.
            string property = (string) reader.Value;
            if (!reader.Read ())
              throw new JsonException ("Input ended inside an object");
            // A name repeated in the input keeps its first position and takes the last value,
            // through JsonData's string indexer.
            obj[property] = ReadCurrent (reader, depth + 1);
          }
        }
      }
      throw new JsonException ("Unexpected token " + reader.Token);
    }

    /// <summary>
    /// The CLR value of a scalar (bool, int, long, double or string); arrays and objects stay JsonData.
    /// </summary>
    private static object ScalarValue (JsonData data)
    {
      switch (data.GetJsonType ()) {
        case JsonType.Boolean: return (bool) data;
        case JsonType.Int: return (int) data;
        case JsonType.Long: return (long) data;
        case JsonType.Double: return (double) data;
        case JsonType.String: return (string) data;
      }
      return data;
    }

    private static JsonToken TokenOf (JsonData data)
    {
      switch (data.GetJsonType ()) {
        case JsonType.Object: return JsonToken.ObjectStart;
        case JsonType.Array: return JsonToken.ArrayStart;
        case JsonType.Boolean: return JsonToken.Boolean;
        case JsonType.Int: return JsonToken.Int;
        case JsonType.Long: return JsonToken.Long;
        case JsonType.Double: return JsonToken.Double;
        case JsonType.String: return JsonToken.String;
      }
      return JsonToken.Null;
    }

    /// <summary>
    /// Returns the closed generic interface, e.g. IList&lt;int&gt; for List&lt;int&gt;, or the type
    /// itself when it is that interface, or null when the type does not implement it.
    /// </summary>
    private static Type ElementTypeOf (Type type, Type generic_interface)
    {
      if (type.IsGenericType && type.GetGenericTypeDefinition () == generic_interface)
        return type;
      return type.GetInterfaces ().FirstOrDefault (i => i.IsGenericType && i.GetGenericTypeDefinition () == generic_interface);
    }

    /// <summary>
    /// Uses a constructor without parameters, non-public ones allowed. If there is none, the object
    /// is created without running any constructor, so fields keep default values and their
    /// initializers do not run.
    /// </summary>
    private static object CreateInstance (Type type)
    {
      try {
        return Activator.CreateInstance (type, true);
      } catch (MissingMethodException) {
        return RuntimeHelpers.GetUninitializedObject (type);
      }
    }

    private static object ConvertValue (JsonData data, Type inst_type, int depth)
    {
      if (depth > max_nesting_depth)
        throw new JsonException ("Max allowed nesting depth reached");

      // Nullable<T> targets are converted as T, except that JSON null gives null.
      Type underlying = Nullable.GetUnderlyingType (inst_type);
      Type value_type = underlying ?? inst_type;

      // Missing or null JSON gives the default: a zeroed struct for non-nullable value types and
      // null otherwise, e.g. null into int gives 0 and into int? gives null.
      if (data == null || data.GetJsonType () == JsonType.None) {
        if (inst_type.IsValueType && underlying == null)
          return Activator.CreateInstance (inst_type);
        return null;
      }

      // JsonData and IJsonWrapper targets receive the parsed tree unchanged.
      if (value_type == typeof (JsonData) || value_type == typeof (IJsonWrapper))
        return data;

      // Scalars are unwrapped to bool, int, long, double or string so the importer tables keyed by
      // CLR type can match; arrays and objects use typeof(JsonData) as their key.
      object input = ScalarValue (data);
      Type json_type = input is JsonData ? typeof (JsonData) : input.GetType ();

      ImporterFunc importer = null;
      lock (custom_importers_table) {
        if (custom_importers_table.TryGetValue (json_type, out var map))
          map.TryGetValue (value_type, out importer);
      }
      // A custom importer needs an exact match on both the JSON value type and the target type.
      if (importer != null)
        return importer (input);
      ImporterGenerFunc gener = null;
      lock (gener_importers) {
        foreach (var pair in gener_importers) {
          if (pair.Key.IsAssignableFrom (value_type)) {
            gener = pair.Value;
            break;
          }
        }
      }
      // The generic importer gets the unwrapped scalar, or the JsonData for arrays and objects,
      // together with the target type.
      if (gener != null)
        return gener (input, value_type);

      // object targets get the unwrapped scalar or, for arrays and objects, the JsonData itself.
      if (value_type == typeof (object))
        return input;

      if (!(input is JsonData)) {
        // A scalar that already has the target type is returned as is, e.g. JSON 5 into int or
        // int?.
        if (value_type.IsInstanceOfType (input))
          return input;
        if (base_importers_table.TryGetValue (json_type, out var base_map) && base_map.TryGetValue (value_type, out importer))
          return importer (input);
        // Enums accept a name, matched without regard to case, or a number, e.g. "red" or 1 for a
        // member Red = 1.
        if (value_type.IsEnum) {
          if (input is string name)
            return Enum.Parse (value_type, name, true);
          return Enum.ToObject (value_type, Convert.ToInt64 (input, number_format));
        }
        // Non-string scalars become text: booleans as lowercase true or false, numbers in
        // invariant format, e.g. 1.5 as "1.5".
        if (value_type == typeof (string)) {
          if (input is bool flag) return flag ? "true" : "false";
          return Convert.ToString (input, number_format);
        }
        // Other primitives go through Convert.ChangeType, e.g. JSON 3.7 into a byte gives 4.
        // Format, cast and overflow failures become a JsonException that keeps the original error
        // as its inner exception.
        if (value_type.IsPrimitive || value_type == typeof (decimal)) {
          try {
            return Convert.ChangeType (input, value_type, number_format);
          } catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) {
            throw new JsonException (String.Format ("Can't assign value '{0}' ({1}) to type {2}", input, TokenOf (data), value_type), e);
          }
        }
        // Any other target, such as a class or a struct, cannot be built from a scalar.
        throw new JsonException (TokenOf (data), value_type);
      }

      if (data.IsArray) {
        // The array is sized from the item count and filled item by item, each item converted one
        // level deeper.
        if (value_type.IsArray) {
          Type elem_type = value_type.GetElementType ();
          var array = Array.CreateInstance (elem_type, data.Count);
          for (int i = 0; i < data.Count; i++)
            array.SetValue (ConvertValue (data[i], elem_type, depth + 1), i);
          return array;
        }
        // The first generic interface found in this order gives the item type; with none, items
        // stay object.
        Type list_interface = ElementTypeOf (value_type, typeof (IList<>)) ?? ElementTypeOf (value_type, typeof (ICollection<>))
          ?? ElementTypeOf (value_type, typeof (IEnumerable<>)) ?? ElementTypeOf (value_type, typeof (IReadOnlyList<>));
        Type item_type = list_interface?.GetGenericArguments ()[0] ?? typeof (object);
        IList list;
        // Interface and abstract targets get a List<T> of the item type, e.g. IEnumerable<string>
        // gets List<string>. Concrete targets must implement the non-generic IList, or a
        // JsonException is thrown.
        if (value_type.IsInterface || value_type.IsAbstract)
          list = (IList) Activator.CreateInstance (typeof (List<>).MakeGenericType (item_type));
        else if (typeof (IList).IsAssignableFrom (value_type))
          list = (IList) CreateInstance (value_type);
        else
          throw new JsonException (JsonToken.ArrayStart, value_type);
        for (int i = 0; i < data.Count; i++)
          list.Add (ConvertValue (data[i], item_type, depth + 1));
        return list;
      }

      // An object: a dictionary, or a type whose fields and properties are filled by name.
      Type dict_interface = ElementTypeOf (value_type, typeof (IDictionary<,>));
      if (dict_interface != null || typeof (IDictionary).IsAssignableFrom (value_type)) {
        // Without a generic dictionary interface, keys are strings and values are object.
        Type key_type = dict_interface?.GetGenericArguments ()[0] ?? typeof (string);
        Type val_type = dict_interface?.GetGenericArguments ()[1] ?? typeof (object);
        IDictionary dict = value_type.IsInterface || value_type.IsAbstract
          ? (IDictionary) Activator.CreateInstance (typeof (Dictionary<,>).MakeGenericType (key_type, val_type))
          : (IDictionary) CreateInstance (value_type);
        foreach (string key in data.Keys) {
          // Member names are converted to the key type: enums by name without regard to case,
          // others with Convert.ChangeType, e.g. "42" for an int key gives 42.
          object dict_key = key_type == typeof (string) || key_type == typeof (object)
            ? key
            : key_type.IsEnum ? Enum.Parse (key_type, key, true) : Convert.ChangeType (key, key_type, number_format);
          dict[dict_key] = ConvertValue (data[key], val_type, depth + 1);
        }
        return dict;
      }

      // These targets cannot be filled member by member from a JSON object, so they are rejected
      // here.
      if (value_type.IsPrimitive || value_type == typeof (string) || value_type.IsEnum || value_type.IsArray || value_type.IsInterface || value_type.IsAbstract)
        throw new JsonException (JsonToken.ObjectStart, value_type);

      object instance = CreateInstance (value_type);
      IDictionary<string, PropertyMetadata> members = GetObjectMetadata (value_type);
      // Members are filled in JSON order. Names must match exactly, case included, or they are
      // skipped, and members absent from the JSON keep whatever construction left in them.
      foreach (string property in data.Keys) {
        if (!members.TryGetValue (property, out PropertyMetadata prop_data))
          continue;
        object value = ConvertValue (data[property], prop_data.Type, depth + 1);
        // For a struct, instance is already boxed, so setting its members changes the value that
        // is returned.
        if (prop_data.IsField)
          ((FieldInfo) prop_data.Info).SetValue (instance, value);
        else
          ((PropertyInfo) prop_data.Info).SetValue (instance, value, null);
      }
      return instance;
    }

    public static JsonData ToObject (JsonReader reader)
    {
      return ReadJsonData (reader);
    }

    public static JsonData ToObject (TextReader reader)
    {
      return ReadJsonData (new JsonReader (reader));
    }

    public static JsonData ToObject (string json)
    {
      return ReadJsonData (new JsonReader (json));
    }

    public static T ToObject<T> (JsonReader reader)
    {
      // Parses one value into a JsonData tree, then converts it to T.
      return (T) ConvertValue (ReadJsonData (reader), typeof (T), 0);
    }

    public static T ToObject<T> (TextReader reader)
    {
      return ToObject<T> (new JsonReader (reader));
    }

    /// <summary>
    /// Empty text or JSON null gives the type's default value.
    /// </summary>
    public static T ToObject<T> (string json)
    {
      return ToObject<T> (new JsonReader (json));
    }

    public static object ToObject (string json, Type type)
    {
      return ConvertValue (ReadJsonData (new JsonReader (json)), type, 0);
    }

    /// <summary>
    /// Converts already parsed JSON to a type.
    /// </summary>
    public static T ToObject<T> (JsonData data)
    {
      return (T) ConvertValue (data, typeof (T), 0);
    }

    public static IJsonWrapper ToWrapper (WrapperFactory factory, string json)
    {
      return ToWrapper (factory, new JsonReader (json));
    }

    public static IJsonWrapper ToWrapper (WrapperFactory factory, JsonReader reader)
    {
      // The factory supplies a fresh wrapper for the root and for every array item and object
      // member; empty input leaves the root as the factory made it.
      IJsonWrapper instance = factory ();
      JsonData data = ReadJsonData (reader);
      FillWrapper (factory, instance, data);
      return instance;
    }

    private static void FillWrapper (WrapperFactory factory, IJsonWrapper instance, JsonData data)
    {
      // JSON null leaves the wrapper untouched.
      if (data == null)
        return;
      switch (data.GetJsonType ()) {
        case JsonType.String: instance.SetString ((string) data); return;
        case JsonType.Int: instance.SetInt ((int) data); return;
        case JsonType.Long: instance.SetLong ((long) data); return;
        case JsonType.Double: instance.SetDouble ((double) data); return;
        case JsonType.Boolean: instance.SetBoolean ((bool) data); return;
        case JsonType.Array:
          // Each item is filled before it is added. The casts require the wrapper to implement
          // IList for arrays and IDictionary for objects.
          instance.SetJsonType (JsonType.Array);
          for (int i = 0; i < data.Count; i++) {
            IJsonWrapper item = factory ();
            FillWrapper (factory, item, data[i]);
            ((IList) instance).Add (item);
          }
          return;
        case JsonType.Object:
          instance.SetJsonType (JsonType.Object);
          foreach (string key in data.Keys) {
            IJsonWrapper item = factory ();
            FillWrapper (factory, item, data[key]);
            ((IDictionary) instance)[key] = item;
          }
          return;
      }
    }
    #endregion
  }
}
