// Unity engine stand-in: Debug (log lines to standard output, raising Application.logMessageReceived).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Writes each message as one line on standard output, tagging every type except Log, then
    /// raises the Application log event; context arguments are ignored.
    /// </summary>
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static readonly object s_Lock = new object();

        public static bool isDebugBuild => true;

        private static void Write(LogType type, string text, string stack = "")
        {
            lock (s_Lock)
            {
                Console.Out.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
                Console.Out.Flush();
            }
            Application.RaiseLog(text, stack, type);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");

        public static void Log(object message, Object context) => Log(message);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");

        public static void LogWarning(object message, Object context) => LogWarning(message);

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");

        public static void LogError(object message, Object context) => LogError(message);

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString(), exception.StackTrace ?? "");

        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void Assert(bool condition, object message = null)
        {
            if (!condition) Write(LogType.Assert, message?.ToString() ?? "Assertion failed");
        }

        /// <summary>
        /// Draws nothing here, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
    }
}
