/*
 * Internal enums for parser tokens and parser contexts; ParserToken starts at 65536, so Number is
 * 65537, True is 65538 and so on.
 */
namespace FENNERA.LitJson {

  internal enum ParserToken {
    None = 65536,

    Number,
    True,
    False,
    Null,
    CharSeq,
    Char,

    Text,
    Object,
    ObjectPrime,
    Pair,
    PairRest,
    Array,
    ArrayPrime,
    Value,
    ValueRest,
    String,

    End,

    Epsilon
  }

  internal enum Condition {
    InArray,
    InObject,
    NotAProperty,
    Property,
    Value
  }
}
