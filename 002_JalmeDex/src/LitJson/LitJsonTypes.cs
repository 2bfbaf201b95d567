/*
 * Type declarations for a JSON reader and writer: lexer and parser tokens, token and value kinds,
 * delegates for custom export and import, and a wrapper interface that lets one object serve as
 * list, dictionary or scalar. Internal members stay inside the assembly; the public delegates and
 * interfaces are what outside code can implement or supply.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;

namespace LitJson
{
    internal enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value,
    }

    internal delegate void ExporterFunc(object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    /// <summary>
    /// Implements both the list and the ordered dictionary interfaces plus typed getters and
    /// setters, so one node can hold an array, an object or a scalar, with the Is properties and
    /// GetJsonType telling which.
    /// </summary>
    public interface IJsonWrapper : IList, ICollection, IEnumerable, IOrderedDictionary, IDictionary
    {
        bool IsArray { get; }
        bool IsBoolean { get; }
        bool IsDouble { get; }
        bool IsInt { get; }
        bool IsLong { get; }
        bool IsObject { get; }
        bool IsString { get; }

        bool GetBoolean();
        double GetDouble();
        int GetInt();
        JsonType GetJsonType();
        long GetLong();
        string GetString();

        void SetBoolean(bool val);
        void SetDouble(double val);
        void SetInt(int val);
        void SetJsonType(JsonType type);
        void SetLong(long val);
        void SetString(string val);

        string ToJson();
        void ToJson(JsonWriter writer);
    }

    internal delegate object ImporterFunc(object input);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    public enum JsonToken
    {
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
        Null,
    }

    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean,
    }

    internal enum ParserToken
    {
        /// <summary>
        /// Starts at 65536, above every char value (0 to 65535), so parser token codes never clash
        /// with single characters.
        /// </summary>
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
        Epsilon,
    }

    internal struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool IsField;
        public Type Type;
    }

    public delegate IJsonWrapper WrapperFactory();
}
