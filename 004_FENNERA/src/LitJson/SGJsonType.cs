/*
 * Enumerates the token kinds a JSON reader reports and the value kinds a JSON value can hold; None
 * is 0 in both.
 */
using System;

namespace FENNERA.LitJson
{
  public enum JsonToken {
      None,

      ObjectStart,
      PropertyName,
      ObjectEnd,

      ArrayStart,
      ArrayEnd,

      Int,
      Long,
      Double,
      String,

      Boolean,
      Null
  }

  public enum JsonType {
    None,

    Object,
    Array,
    String,
    Int,
    Long,
    Double,
    Boolean
  }
}
