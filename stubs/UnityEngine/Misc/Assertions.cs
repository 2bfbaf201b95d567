// Stand-in for Unity's UnityEngine.Assertions: Assert checks that throw AssertionException on failure, as Unity does in development builds.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : UnityException
    {
        readonly string m_userMessage;
        public AssertionException(string message, string userMessage) : base(message) => m_userMessage = userMessage;
        public override string Message => m_userMessage == null ? base.Message : base.Message + "\n" + m_userMessage;
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage == null ? message : message + "\n" + userMessage);
        }

        static string Show(object o) => o is null ? "Null" : o.ToString();

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Assertion failure. Value was False\nExpected: True", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Assertion failure. Value was True\nExpected: False", message); }

        // Unity objects compare by Unity's null rules; everything else by EqualityComparer.
        static bool Same<T>(T a, T b) => a is Object || b is Object ? (a as Object) == (b as Object) : EqualityComparer<T>.Default.Equals(a, b);

        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message) { if (!Same(expected, actual)) Fail($"Assertion failure. Values are not equal.\nExpected: {Show(expected)} == {Show(actual)}", message); }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (Same(expected, actual)) Fail($"Assertion failure. Values are equal.\nExpected: {Show(expected)} != {Show(actual)}", message); }

        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class { if (!(value is null || (value is Object o && o == null))) Fail($"Assertion failure. Value was not Null\nExpected: Value was Null", message); }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class { if (value is null || (value is Object o && o == null)) Fail("Assertion failure. Value was Null\nExpected: Value was not Null", message); }
    }
}
