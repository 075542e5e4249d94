// Stand-in for UnityEngine.Debug (one printed line a call with its level: "[Log] text", "[Warning] text",
// "[Error] text", "[Exception] text"), LogType and UnityEngine.Assertions-free checks.
using System;
using StandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>
    /// Unlike Unity's Debug, this stub has no overloads taking a context object and no LogFormat or
    /// LogWarningFormat.
    /// </summary>
    public static class Debug
    {
        internal static void Write(LogType type, object message, string stackTrace = "")
        {
            var text = message is null ? "Null" : message is Object o && !Object.IsAlive(o) ? "null" : message.ToString();
            var level = type == LogType.Log ? "Log" : type.ToString();
            Host.Print($"[{level}] {text}");
            Application.RaiseLog(text, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
    }
}
