// Stand-in for the engine's Debug log: writes to the console and raises Application's log events.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public bool IsLogTypeAllowed(LogType logType) => logEnabled && (logType == LogType.Exception || logType <= filterLogType);
        public void Log(object message) => Debug.Write(LogType.Log, message, null);
        public void Log(LogType logType, object message) => Debug.Write(logType, message, null);
        public void LogError(string tag, object message) => Debug.Write(LogType.Error, tag + ": " + message, null);
        public void LogWarning(string tag, object message) => Debug.Write(LogType.Warning, tag + ": " + message, null);
        public void LogException(Exception exception) => Debug.LogException(exception);
    }

    public static class Debug
    {
        [ThreadStatic] static bool t_InHandler;

        public static Logger unityLogger { get; } = new Logger();
        /// <summary>
        /// Fixed at true here; Unity gives true only in the editor and in development builds, and
        /// false in release builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) => Write(LogType.Log, message, null);
        /// <summary>
        /// The context object is dropped here and in the other overloads that take one, while Unity
        /// keeps it with the log entry so the editor can select that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
            => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        public static void LogAssertion(object message) => Write(LogType.Assert, message, null);

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args), null); }

        /// <summary>
        /// Draws nothing here, as do the other drawing calls below; Unity draws these lines in the
        /// Scene view, and in the Game view when gizmos are on.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        /// <summary>
        /// Does nothing here; Unity pauses the editor.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }

        internal static void Write(LogType type, object message, string stackTrace)
        {
            if (!unityLogger.IsLogTypeAllowed(type)) return;
            string text = message == null ? "Null" : message.ToString();
            if (stackTrace == null)
                stackTrace = type == LogType.Log || type == LogType.Warning || !Application.HasLogHandlers ? "" : Environment.StackTrace;
            var writer = type == LogType.Log ? Console.Out : Console.Error;
            writer.WriteLine(type == LogType.Log ? text : type + ": " + (type == LogType.Exception ? stackTrace : text));
            if (t_InHandler) return;
            t_InHandler = true;
            try { Application.RaiseLog(text, stackTrace, type); }
            finally { t_InHandler = false; }
        }
    }
}
