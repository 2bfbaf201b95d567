/*
 * Interface for a JSON value container that acts as both a list and an ordered dictionary. It
 * exposes checks for each value kind, typed getters and setters, and can write itself as JSON text
 * or to a writer. A factory delegate creates new instances.
 */
using System.Collections;
using System.Collections.Specialized;
using UnityEngine.Scripting;

namespace FENNERA.LitJson {

  public interface IJsonWrapper : IList, IOrderedDictionary {
    /// <summary>
    /// Preserve marks each member so that Unity's code stripping keeps it even when no code
    /// references it directly.
    /// </summary>
    [Preserve]
    bool IsArray { get; }
    [Preserve]
    bool IsBoolean { get; }
    [Preserve]
    bool IsDouble { get; }
    [Preserve]
    bool IsInt { get; }
    [Preserve]
    bool IsLong { get; }
    [Preserve]
    bool IsObject { get; }
    [Preserve]
    bool IsString { get; }

    [Preserve]
    bool GetBoolean();
    [Preserve]
    double GetDouble();
    [Preserve]
    int GetInt();
    [Preserve]
    JsonType GetJsonType();
    [Preserve]
    long GetLong();
    [Preserve]
    string GetString();

    [Preserve]
    void SetBoolean(bool val);
    [Preserve]
    void SetDouble(double val);
    [Preserve]
    void SetInt(int val);
    [Preserve]
    void SetJsonType(JsonType type);
    [Preserve]
    void SetLong(long val);
    [Preserve]
    void SetString(string val);

    [Preserve]
    string ToJson();
    [Preserve]
    void ToJson(JsonWriter writer);
  }

  public delegate IJsonWrapper WrapperFactory();
}
