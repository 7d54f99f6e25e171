// Stand-in for UnityEngine.Debug (Unity engine) and LogType: log lines go to the Debug.Logged event
// (host hook: Action<LogType, string>); with no subscriber, errors and exceptions go to stderr.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        /// <summary>Host hook: every Debug.Log* line with its type.</summary>
        public static event Action<LogType, string> Logged;

        private static void Emit(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            var h = Logged;
            if (h != null) h(type, text);
            else if (type == LogType.Error || type == LogType.Exception)
                System.Console.Error.WriteLine($"[{type}: Unity] {text}");
        }

        public static void LogWarning(object message) => Emit(LogType.Warning, message);
        public static void LogError(object message) => Emit(LogType.Error, message);
        public static void LogException(Exception exception) => Emit(LogType.Exception, exception);
    }
}
