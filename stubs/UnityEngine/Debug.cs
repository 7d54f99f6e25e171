// Stand-in for UnityEngine.Debug (Unity engine) and LogType: log lines go to the Debug.Logged event
// (host hook: Action<LogType, string>); with no subscriber, errors and exceptions go to stderr.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        /// <summary>Host hook: every Debug.Log* line with its type.</summary>
        public static event Action<LogType, string> Logged;

        public static bool isDebugBuild => true;

        private static void Emit(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            var h = Logged;
            if (h != null) h(type, text);
            else if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                System.Console.Error.WriteLine($"[{type}: Unity] {text}");
        }

        public static void Log(object message) => Emit(LogType.Log, message);
        public static void Log(object message, Object context) => Emit(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Emit(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Emit(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Emit(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Emit(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Emit(LogType.Error, message);
        public static void LogError(object message, Object context) => Emit(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Emit(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Emit(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Emit(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Emit(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Emit(LogType.Assert, message); }
    }
}
