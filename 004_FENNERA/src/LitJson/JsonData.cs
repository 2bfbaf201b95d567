/*
 * JsonData is a mutable JSON value whose kind is kept in the type field, with one backing field
 * per kind; only the field that matches type is meaningful. Objects keep two views of their
 * members, inst_object for lookup by name and object_list for insertion order, and the
 * object-changing members update both. An instance with no kind becomes an object when first used
 * by name and an array on its first Add; after that, using it the other way throws. The
 * non-generic collection interfaces and IJsonWrapper let JsonMapper fill and write instances
 * generically, and WriteJson walks the tree to produce text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FENNERA.LitJson
{
  /// <summary>
  /// A JSON value of any kind: object (ordered members), array, string, number or boolean.
  /// Setting a member by key makes it an object, adding an item makes it an array.
  /// </summary>
  public class JsonData : IJsonWrapper, IEquatable<JsonData>
  {
    /// <summary>
    /// The kind of value held, which selects the one backing field below that is read; the other
    /// fields may still hold older values.
    /// </summary>
    private JsonType type;
    private bool inst_boolean;
    private double inst_double;
    private int inst_int;
    private long inst_long;
    private string inst_string;
    private List<JsonData> inst_array;
    /// <summary>
    /// Members are stored twice: the dictionary gives lookup by name and the list keeps insertion
    /// order for Keys, enumeration and output. Both must always hold the same keys.
    /// </summary>
    private Dictionary<string, JsonData> inst_object;
    private List<KeyValuePair<string, JsonData>> object_list;

    #region Properties
    /// <summary>
    /// Counts items or members; scalars and instances with no kind throw InvalidOperationException,
    /// because EnsureCollection never initializes.
    /// </summary>
    public int Count => EnsureCollection ().Count;

    public bool IsArray => type == JsonType.Array;
    public bool IsBoolean => type == JsonType.Boolean;
    public bool IsDouble => type == JsonType.Double;
    public bool IsInt => type == JsonType.Int;
    public bool IsLong => type == JsonType.Long;
    public bool IsObject => type == JsonType.Object;
    public bool IsString => type == JsonType.String;

    /// <summary>
    /// Member names in insertion order; an empty list when this is not an object.
    /// </summary>
    public ICollection<string> Keys
    {
      get {
        // Builds a fresh list on each call, so changing it does not affect this object.
        if (type != JsonType.Object) return new List<string> ();
        return object_list.Select (p => p.Key).ToList ();
      }
    }

    public JsonData this [string prop_name]
    {
      get {
        // Reading by name turns an instance with no kind into an empty object. A missing name then
        // throws KeyNotFoundException, and an array or scalar throws InvalidOperationException.
        EnsureDictionary ();
        return inst_object[prop_name];
      }
      set {
        EnsureDictionary ();
        // An existing name is replaced in place in the ordered list so it keeps its position; a
        // new name is appended at the end.
        if (inst_object.ContainsKey (prop_name)) {
          for (int i = 0; i < object_list.Count; i++) {
            if (object_list[i].Key == prop_name) {
              object_list[i] = new KeyValuePair<string, JsonData> (prop_name, value);
              break;
            }
          }
        } else {
          object_list.Add (new KeyValuePair<string, JsonData> (prop_name, value));
        }
        inst_object[prop_name] = value;
      }
    }

    /// <summary>
    /// For an array, the item at the index; for an object, the value of the index-th member.
    /// </summary>
    public JsonData this [int index]
    {
      get {
        // On an object the index is a position in insertion order, e.g. after setting "a" and then
        // "b", this[1] is b's value.
        EnsureCollection ();
        if (type == JsonType.Array)
          return inst_array[index];
        return object_list[index].Value;
      }
      set {
        EnsureCollection ();
        if (type == JsonType.Array) {
          inst_array[index] = value;
        } else {
          // Replaces the value but keeps the key and its position, and updates the dictionary as
          // well so both views agree.
          var entry = object_list[index];
          object_list[index] = new KeyValuePair<string, JsonData> (entry.Key, value);
          inst_object[entry.Key] = value;
        }
      }
    }
    #endregion

    #region Constructors
    public JsonData () { }

    public JsonData (bool boolean)
    {
      type = JsonType.Boolean;
      inst_boolean = boolean;
    }

    public JsonData (double number)
    {
      type = JsonType.Double;
      inst_double = number;
    }

    public JsonData (int number)
    {
      type = JsonType.Int;
      inst_int = number;
    }

    public JsonData (long number)
    {
      type = JsonType.Long;
      inst_long = number;
    }

    public JsonData (string str)
    {
      type = JsonType.String;
      inst_string = str;
    }

    /// <summary>
    /// Wraps a bool, number or string; anything else is not a JSON scalar.
    /// </summary>
    public JsonData (object obj)
    {
      // Smaller integer types widen to Int, uint widens to Long, and float or decimal become
      // Double, where decimal may lose digits. Null leaves the instance with no kind, like the
      // parameterless constructor. Other types such as ulong, sbyte or char fall through and throw
      // ArgumentException.
      switch (obj) {
        case bool b: type = JsonType.Boolean; inst_boolean = b; return;
        case double d: type = JsonType.Double; inst_double = d; return;
        case float f: type = JsonType.Double; inst_double = f; return;
        case decimal m: type = JsonType.Double; inst_double = (double) m; return;
        case int i: type = JsonType.Int; inst_int = i; return;
        case short s: type = JsonType.Int; inst_int = s; return;
        case byte by: type = JsonType.Int; inst_int = by; return;
        case long l: type = JsonType.Long; inst_long = l; return;
        case uint ui: type = JsonType.Long; inst_long = ui; return;
        case string str: type = JsonType.String; inst_string = str; return;
        case null: return;
      }
      throw new ArgumentException ("Unable to wrap the given object with JsonData");
    }
    #endregion

    #region Implicit Conversions
    public static implicit operator JsonData (bool data) => new JsonData (data);
    public static implicit operator JsonData (double data) => new JsonData (data);
    /// <summary>
    /// The float widens to double, so 0.1f is stored as the double nearest to that float rather
    /// than as 0.1.
    /// </summary>
    public static implicit operator JsonData (float data) => new JsonData ((double) data);
    public static implicit operator JsonData (int data) => new JsonData (data);
    public static implicit operator JsonData (long data) => new JsonData (data);
    public static implicit operator JsonData (string data) => new JsonData (data);
    #endregion

    #region Explicit Conversions
    public static explicit operator bool (JsonData data)
    {
      if (data.type != JsonType.Boolean)
        throw new InvalidCastException ("Instance of JsonData doesn't hold a boolean");
      return data.inst_boolean;
    }

    public static explicit operator double (JsonData data)
    {
      // Every numeric kind converts; a long above 2^53 may lose precision.
      switch (data.type) {
        case JsonType.Double: return data.inst_double;
        case JsonType.Int: return data.inst_int;
        case JsonType.Long: return data.inst_long;
      }
      throw new InvalidCastException ("Instance of JsonData doesn't hold a number");
    }

    public static explicit operator float (JsonData data) => (float) (double) data;

    public static explicit operator int (JsonData data)
    {
      switch (data.type) {
        case JsonType.Int: return data.inst_int;
        // A long outside int range throws OverflowException instead of wrapping; a double is
        // truncated toward zero, e.g. 2.9 gives 2.
        case JsonType.Long: return checked ((int) data.inst_long);
        case JsonType.Double: return (int) data.inst_double;
      }
      throw new InvalidCastException ("Instance of JsonData doesn't hold an int");
    }

    public static explicit operator long (JsonData data)
    {
      switch (data.type) {
        case JsonType.Long: return data.inst_long;
        case JsonType.Int: return data.inst_int;
        case JsonType.Double: return (long) data.inst_double;
      }
      throw new InvalidCastException ("Instance of JsonData doesn't hold a long");
    }

    public static explicit operator string (JsonData data)
    {
      // A null reference gives null here, while the other explicit conversions read data.type
      // first and so throw NullReferenceException on null.
      if (data == null) return null;
      if (data.type != JsonType.String)
        throw new InvalidCastException ("Instance of JsonData doesn't hold a string");
      return data.inst_string;
    }
    #endregion

    #region ICollection / IDictionary / IList
    int ICollection.Count => Count;
    bool ICollection.IsSynchronized => EnsureCollection ().IsSynchronized;
    object ICollection.SyncRoot => EnsureCollection ().SyncRoot;

    bool IDictionary.IsFixedSize => false;
    bool IDictionary.IsReadOnly => false;
    ICollection IDictionary.Keys => Keys.ToList ();
    ICollection IDictionary.Values
    {
      get {
        EnsureDictionary ();
        return object_list.Select (p => p.Value).ToList ();
      }
    }

    bool IList.IsFixedSize => false;
    bool IList.IsReadOnly => false;

    /// <summary>
    /// The non-generic views cast the key to string, so a non-string key throws
    /// InvalidCastException, and they wrap plain values through ToJsonData.
    /// </summary>
    object IDictionary.this [object key]
    {
      get => this[(string) key];
      set => this[(string) key] = ToJsonData (value);
    }

    object IOrderedDictionary.this [int idx]
    {
      get => this[idx];
      set => this[idx] = ToJsonData (value);
    }

    object IList.this [int index]
    {
      get => this[index];
      set => this[index] = ToJsonData (value);
    }

    void ICollection.CopyTo (Array array, int index)
    {
      // Objects copy only their values, in the dictionary's own enumeration order rather than
      // through object_list. An instance with no kind becomes an empty object, and a scalar
      // throws.
      if (type == JsonType.Array)
        ((ICollection) inst_array).CopyTo (array, index);
      else
        EnsureDictionary ().Values.ToArray ().CopyTo (array, index);
    }

    void IDictionary.Add (object key, object value)
    {
      this[(string) key] = ToJsonData (value);
    }

    void IDictionary.Clear () => Clear ();

    bool IDictionary.Contains (object key) => key is string k && ContainsKey (k);

    IDictionaryEnumerator IDictionary.GetEnumerator () => ((IOrderedDictionary) this).GetEnumerator ();

    void IDictionary.Remove (object key) => Remove ((string) key);

    int IList.Add (object value) => Add (value);

    void IList.Clear () => Clear ();

    /// <summary>
    /// Lookups wrap the value and compare with JsonData.Equals, so 1 matches a stored 1 whether it
    /// is held as Int or as Long; an instance with no kind becomes an array first.
    /// </summary>
    bool IList.Contains (object value) => EnsureList ().Contains (ToJsonData (value));

    int IList.IndexOf (object value) => EnsureList ().IndexOf (ToJsonData (value));

    void IList.Insert (int index, object value)
    {
      EnsureList ().Insert (index, ToJsonData (value));
    }

    void IList.Remove (object value)
    {
      EnsureList ().Remove (ToJsonData (value));
    }

    void IList.RemoveAt (int index)
    {
      EnsureCollection ();
      // Arrays remove the item; objects remove the member at that position from both views.
      if (type == JsonType.Array) inst_array.RemoveAt (index);
      else ((IOrderedDictionary) this).RemoveAt (index);
    }

    IDictionaryEnumerator IOrderedDictionary.GetEnumerator ()
    {
      EnsureDictionary ();
      // Walks object_list, so dictionary-style enumeration follows insertion order.
      return new OrderedDictionaryEnumerator (object_list.GetEnumerator ());
    }

    void IOrderedDictionary.Insert (int idx, object key, object value)
    {
      // Any old member with this key is removed, the setter appends the new member at the end, and
      // that last entry is then moved to idx. For example, members a, b, c with Insert(0, "c", x)
      // give c, a, b; idx counts positions after the old member is gone.
      string property = (string) key;
      JsonData data = ToJsonData (value);
      Remove (property);
      this[property] = data;
      var entry = object_list[object_list.Count - 1];
      object_list.RemoveAt (object_list.Count - 1);
      object_list.Insert (idx, entry);
    }

    void IOrderedDictionary.RemoveAt (int idx)
    {
      EnsureDictionary ();
      // The key is read from the list entry before that entry is removed, so the dictionary is
      // updated first.
      inst_object.Remove (object_list[idx].Key);
      object_list.RemoveAt (idx);
    }
    #endregion

    #region IJsonWrapper
    /// <summary>
    /// These getters use the explicit conversions, so a wrong kind throws InvalidCastException.
    /// </summary>
    bool IJsonWrapper.GetBoolean () => (bool) this;
    double IJsonWrapper.GetDouble () => (double) this;
    int IJsonWrapper.GetInt () => (int) this;
    long IJsonWrapper.GetLong () => (long) this;
    string IJsonWrapper.GetString () => (string) this;

    /// <summary>
    /// The setters change the kind without clearing the other backing fields.
    /// </summary>
    void IJsonWrapper.SetBoolean (bool val) { type = JsonType.Boolean; inst_boolean = val; }
    void IJsonWrapper.SetDouble (double val) { type = JsonType.Double; inst_double = val; }
    void IJsonWrapper.SetInt (int val) { type = JsonType.Int; inst_int = val; }
    void IJsonWrapper.SetLong (long val) { type = JsonType.Long; inst_long = val; }
    void IJsonWrapper.SetString (string val) { type = JsonType.String; inst_string = val; }

    string IJsonWrapper.ToJson () => ToJson ();
    void IJsonWrapper.ToJson (JsonWriter writer) => ToJson (writer);
    #endregion

    #region Private Methods
    /// <summary>
    /// Unlike EnsureDictionary and EnsureList, this never initializes: it returns the store of an
    /// array or object and throws for anything else.
    /// </summary>
    private ICollection EnsureCollection ()
    {
      if (type == JsonType.Array)
        return inst_array;
      if (type == JsonType.Object)
        return inst_object;
      throw new InvalidOperationException ("The JsonData instance has to be initialized first");
    }

    /// <summary>
    /// Makes an instance with no kind into an object, creating the dictionary and the ordered list
    /// together; any other existing kind throws.
    /// </summary>
    private IDictionary<string, JsonData> EnsureDictionary ()
    {
      if (type == JsonType.Object)
        return inst_object;
      if (type != JsonType.None)
        throw new InvalidOperationException ("Instance of JsonData is not a dictionary");
      type = JsonType.Object;
      inst_object = new Dictionary<string, JsonData> ();
      object_list = new List<KeyValuePair<string, JsonData>> ();
      return inst_object;
    }

    private IList<JsonData> EnsureList ()
    {
      if (type == JsonType.Array)
        return inst_array;
      if (type != JsonType.None)
        throw new InvalidOperationException ("Instance of JsonData is not a list");
      type = JsonType.Array;
      inst_array = new List<JsonData> ();
      return inst_array;
    }

    /// <summary>
    /// Null stays null, and an existing JsonData is returned as the same instance, so one instance
    /// can end up in two containers. Other values go through the object constructor and may throw
    /// ArgumentException.
    /// </summary>
    private static JsonData ToJsonData (object obj)
    {
      if (obj == null) return null;
      if (obj is JsonData data) return data;
      return new JsonData (obj);
    }

    /// <summary>
    /// Tests the kind flags in a fixed order and writes the matching scalar, or recurses into array
    /// items and object members. Members come out in insertion order through the IOrderedDictionary
    /// enumerator.
    /// </summary>
    private static void WriteJson (IJsonWrapper obj, JsonWriter writer)
    {
      if (obj == null) {
        writer.Write ((string) null);
        return;
      }
      if (obj.IsString) { writer.Write (obj.GetString ()); return; }
      if (obj.IsBoolean) { writer.Write (obj.GetBoolean ()); return; }
      if (obj.IsDouble) { writer.Write (obj.GetDouble ()); return; }
      if (obj.IsInt) { writer.Write (obj.GetInt ()); return; }
      if (obj.IsLong) { writer.Write (obj.GetLong ()); return; }
      if (obj.IsArray) {
        writer.WriteArrayStart ();
        // A null item casts to a null JsonData and is written as JSON null.
        foreach (object elem in (IList) obj)
          WriteJson ((JsonData) elem, writer);
        writer.WriteArrayEnd ();
        return;
      }
      if (obj.IsObject) {
        writer.WriteObjectStart ();
        foreach (DictionaryEntry entry in (IOrderedDictionary) obj) {
          writer.WritePropertyName ((string) entry.Key);
          WriteJson ((JsonData) entry.Value, writer);
        }
        writer.WriteObjectEnd ();
        return;
      }
      // An instance that was never given a value is written as null.
      writer.Write ((string) null);
    }
    #endregion

    /// <summary>
    /// Appends to an array (a fresh instance becomes an array); returns the new item's index.
    /// </summary>
    public int Add (object value)
    {
      // An instance with no kind becomes an array here, and a null value is stored as a null item.
      var list = EnsureList ();
      list.Add (ToJsonData (value));
      return list.Count - 1;
    }

    public bool ContainsKey (string key)
    {
      if (type != JsonType.Object) return false;
      return inst_object.ContainsKey (key);
    }

    public bool Remove (string key)
    {
      if (type != JsonType.Object || !inst_object.ContainsKey (key)) return false;
      inst_object.Remove (key);
      // Keeps the ordered list in step with the dictionary.
      object_list.RemoveAll (p => p.Key == key);
      return true;
    }

    public void Clear ()
    {
      // Empties the contents but keeps the kind; scalars and instances with no kind are left
      // unchanged.
      if (IsObject) {
        inst_object.Clear ();
        object_list.Clear ();
      } else if (IsArray) {
        inst_array.Clear ();
      }
    }

    /// <summary>
    /// Arrays enumerate their items; objects enumerate their members as key/value pairs.
    /// </summary>
    public IEnumerator GetEnumerator ()
    {
      if (type == JsonType.Array)
        return inst_array.GetEnumerator ();
      if (type == JsonType.Object)
        return object_list.GetEnumerator ();
      // Scalars and instances with no kind enumerate nothing instead of throwing; object members
      // come out as KeyValuePair values.
      return Enumerable.Empty<JsonData> ().GetEnumerator ();
    }

    /// <summary>
    /// Int and Long compare by value across kinds, e.g. Int 5 equals Long 5, but Double 5.0 equals
    /// neither. Doubles use double.Equals, so NaN equals NaN. Arrays and objects compare by their
    /// JSON text, so member order matters: {"a":1,"b":2} differs from {"b":2,"a":1}.
    /// </summary>
    public bool Equals (JsonData x)
    {
      if (x == null) return false;
      if (x.type != type) {
        bool numbers = (type == JsonType.Int || type == JsonType.Long) && (x.type == JsonType.Int || x.type == JsonType.Long);
        return numbers && (long) this == (long) x;
      }
      switch (type) {
        case JsonType.None: return true;
        case JsonType.Object: return ToJson () == x.ToJson ();
        case JsonType.Array: return ToJson () == x.ToJson ();
        case JsonType.String: return inst_string == x.inst_string;
        case JsonType.Int: return inst_int == x.inst_int;
        case JsonType.Long: return inst_long == x.inst_long;
        case JsonType.Double: return inst_double.Equals (x.inst_double);
        case JsonType.Boolean: return inst_boolean == x.inst_boolean;
      }
      return false;
    }

    public override bool Equals (object obj) => obj is JsonData data && Equals (data);

    /// <summary>
    /// Hashes the JSON text, which walks and writes the whole tree on every call.
    /// </summary>
    public override int GetHashCode () => ToJson ().GetHashCode ();

    public JsonType GetJsonType () => type;

    /// <summary>
    /// Changing the kind drops the old value and starts from an empty one of the new kind.
    /// </summary>
    public void SetJsonType (JsonType type)
    {
      // Asking for the current kind returns early and keeps the contents, e.g. SetJsonType(Array)
      // on a filled array does not empty it.
      if (this.type == type) return;
      switch (type) {
        case JsonType.Object:
          inst_object = new Dictionary<string, JsonData> ();
          object_list = new List<KeyValuePair<string, JsonData>> ();
          break;
        case JsonType.Array: inst_array = new List<JsonData> (); break;
        case JsonType.String: inst_string = default; break;
        case JsonType.Int: inst_int = default; break;
        case JsonType.Long: inst_long = default; break;
        case JsonType.Double: inst_double = default; break;
        case JsonType.Boolean: inst_boolean = default; break;
      }
      this.type = type;
    }

    public string ToJson ()
    {
      var writer = new JsonWriter ();
      WriteJson (this, writer);
      return writer.ToString ();
    }

    public void ToJson (JsonWriter writer)
    {
      // Turns off the writer's validation while this value is written and then puts back the
      // previous setting.
      bool old_validate = writer.Validate;
      writer.Validate = false;
      WriteJson (this, writer);
      writer.Validate = old_validate;
    }

    /// <summary>
    /// Scalars give their value as text (a string without quotes); arrays and objects give JSON.
    /// </summary>
    public override string ToString ()
    {
      switch (type) {
        case JsonType.Array:
        case JsonType.Object: return ToJson ();
        case JsonType.Boolean: return inst_boolean ? "true" : "false";
        // The "R" format with the invariant culture gives text that parses back to the same
        // double, with a dot as the decimal separator whatever the current culture.
        case JsonType.Double: return inst_double.ToString ("R", CultureInfo.InvariantCulture);
        case JsonType.Int: return inst_int.ToString (CultureInfo.InvariantCulture);
        case JsonType.Long: return inst_long.ToString (CultureInfo.InvariantCulture);
        case JsonType.String: return inst_string;
      }
      return "Uninitialized JsonData";
    }
  }

  /// <summary>
  /// Adapts the typed enumerator over object_list to IDictionaryEnumerator by building a
  /// DictionaryEntry for each pair, so non-generic dictionary enumeration also follows insertion
  /// order.
  /// </summary>
  internal class OrderedDictionaryEnumerator : IDictionaryEnumerator
  {
    private readonly IEnumerator<KeyValuePair<string, JsonData>> list_enumerator;

    public object Current => Entry;

    public DictionaryEntry Entry
    {
      get {
        KeyValuePair<string, JsonData> curr = list_enumerator.Current;
        return new DictionaryEntry (curr.Key, curr.Value);
      }
    }

    public object Key => list_enumerator.Current.Key;
    public object Value => list_enumerator.Current.Value;

    public OrderedDictionaryEnumerator (IEnumerator<KeyValuePair<string, JsonData>> enumerator)
    {
      list_enumerator = enumerator;
    }

    public bool MoveNext () => list_enumerator.MoveNext ();

    public void Reset () => list_enumerator.Reset ();
  }
}
