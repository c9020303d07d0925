/*
 * Wraps UnityEngine.Debug so that log, warning, draw and assert calls compile away except in
 * development builds and the editor, while error and exception logging always stays. The compiler
 * removes calls to a Conditional method, including the evaluation of their arguments, unless one
 * of the listed symbols is defined where the call is made.
 */
using System.Diagnostics;
using UnityEngine;

namespace Playful.Unity.Debug
{
    public class DebugPlayful
    {
        /// <summary>
        /// Several Conditional attributes combine with OR: the call is kept if either
        /// DEVELOPMENT_BUILD or UNITY_EDITOR is defined.
        /// </summary>
        [Conditional("DEVELOPMENT_BUILD")]
        [Conditional("UNITY_EDITOR")]
        public static void Log(string logString)
        {
            UnityEngine.Debug.Log(logString);
        }

        [Conditional("DEVELOPMENT_BUILD")]
        [Conditional("UNITY_EDITOR")]
        public static void Log(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.Log(message, context);
        }

        [Conditional("DEVELOPMENT_BUILD")]
        [Conditional("UNITY_EDITOR")]
        public static void LogFormat(object message, params object[] args)
        {
            string formatted = string.Format(message.ToString(), args);
        }

        [Conditional("DEVELOPMENT_BUILD")]
        [Conditional("UNITY_EDITOR")]
        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        [Conditional("DEVELOPMENT_BUILD")]
        [Conditional("UNITY_EDITOR")]
        public static void LogWarning(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogWarning(message, context);
        }

        [Conditional("DEVELOPMENT_BUILD")]
        [Conditional("UNITY_EDITOR")]
        public static void LogWarningFormat(string format, params object[] args)
        {
            string formatted = string.Format(format.ToString(), args);
        }

        /// <summary>
        /// Not conditional, so errors are still logged in release players.
        /// </summary>
        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }

        public static void LogError(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogError(message, context);
        }

        /// <summary>
        /// The message's ToString is used as the format string, so a placeholder with no matching
        /// argument makes string.Format throw FormatException.
        /// </summary>
        public static void LogErrorFormat(object message, params object[] args)
        {
            string formatted = string.Format(message.ToString(), args);
            LogError(formatted);
        }

        public static void LogException(System.Exception message)
        {
            UnityEngine.Debug.LogException(message);
        }

        public static void LogException(System.Exception message, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogException(message, context);
        }

        /// <summary>
        /// Kept only in the editor; a null color falls back to white.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void DrawLine(Vector3 start, Vector3 end, Color? color = null, float duration = 0f, bool depthTest = true)
        {
            UnityEngine.Debug.DrawLine(start, end, color.HasValue ? color.Value : Color.white, duration, depthTest);
        }

        [Conditional("UNITY_EDITOR")]
        public static void DrawRay(Vector3 start, Vector3 dir, Color? color = null, float duration = 0f, bool depthTest = true)
        {
            UnityEngine.Debug.DrawRay(start, dir, color.HasValue ? color.Value : Color.white, duration, depthTest);
        }

        [Conditional("DEVELOPMENT_BUILD")]
        [Conditional("UNITY_EDITOR")]
        public static void Assert(bool condition)
        {
        }
    }
}
