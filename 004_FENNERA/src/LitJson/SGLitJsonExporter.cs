/*
 * Delegate shapes for functions that write an object to a JsonWriter, one untyped and one generic.
 */
namespace FENNERA.LitJson {
  internal delegate void ExporterFunc(object obj, JsonWriter writer);
  public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

  public delegate void ExporterGenerFunc(object obj, JsonWriter writer);

}
