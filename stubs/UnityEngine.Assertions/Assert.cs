// Stand-in for UnityEngine.Assertions.Assert: a failed check logs an "[Assert]" line, as a player build does.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions { get; set; }

        static void Fail(string message) => Debug.Write(LogType.Assert, "Assertion failed" + (string.IsNullOrEmpty(message) ? "" : ": " + message));

        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail(message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail(message); }
        public static void IsNull(object value, string message = null) { if (value != null && !(value is Object o && !o)) Fail(message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && !o) Fail(message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) Fail(message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (Equals(expected, actual)) Fail(message); }
    }
}
