/*
 * Thin wrappers that pass straight to UnityEngine.Debug. LogGreen and LogRed wrap the message in
 * rich-text color tags, so the message shows in color where the console renders rich text.
 */
using System;

namespace UnityEngine
{
    /// <summary>
    /// 日志输出 Writes through Debug, so lines reach the console and OutLogger from any thread.
    /// </summary>
    public static class Debugger
    {
        public static void Log(object message)
        {
            Debug.Log(message);
        }

        public static void LogWarning(object message)
        {
            Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            Debug.LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Debug.LogException(exception);
        }

        public static void LogGreen(object message)
        {
            // For example, done is logged as <color=green>done</color>.
            Debug.Log($"<color=green>{message}</color>");
        }

        public static void LogRed(object message)
        {
            Debug.Log($"<color=red>{message}</color>");
        }
    }
}
