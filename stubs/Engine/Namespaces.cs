// Stand-in for the small engine namespaces src/ imports: UnityEngine.Assertions and UnityEngine.PlayerLoop (engine not rebuilt).
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(message + (userMessage == null ? string.Empty : " " + userMessage))
        {
        }
    }

    /// <summary>A failed assertion is logged (Unity's default: raiseExceptions false).</summary>
    public static class Assert
    {
        public static bool raiseExceptions { get; set; }

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions)
                throw new AssertionException(message, userMessage);
            Debug.LogAssertion("Assertion failed. " + message + (userMessage == null ? string.Empty : " " + userMessage));
        }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) { IsNull(value, null); }
        public static void IsNull(object value, string message) { if (!IsNullLike(value)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value) { IsNotNull(value, null); }
        public static void IsNotNull(object value, string message) { if (IsNullLike(value)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message) { if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message); }

        private static bool IsNullLike(object value)
        {
            var o = value as Object;
            return value == null || (!ReferenceEquals(o, null) && o == null);
        }
    }
}

namespace UnityEngine.PlayerLoop
{
    /// <summary>Names of Unity's player loop phases (only imported by src/).</summary>
    public struct Initialization
    {
    }
}
