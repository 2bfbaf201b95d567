using System;

namespace FENNERA.LitJson
{
  /// <summary>
  /// Thrown for malformed JSON text and for values that cannot be mapped to the requested type.
  /// </summary>
  public class JsonException : Exception
  {
    public JsonException () : base () { }

    public JsonException (string message) : base (message) { }

    public JsonException (string message, Exception innerException) : base (message, innerException) { }

    internal JsonException (JsonToken token, Type type)
      : base (String.Format ("Can't assign value of type {0} to type {1}", token, type)) { }

    internal JsonException (int c, int position)
      : base (String.Format ("Invalid character '{0}' in input string at {1}", (char) c, position)) { }
  }
}
