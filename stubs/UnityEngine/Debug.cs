// Stand-in for UnityEngine.Debug (engine library; not rebuilt): log lines go to EngineHost.Log (by default the standard
// error stream, so that standard output keeps the host's screen prints) and to Application's log callbacks.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message, null); }
        public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, context); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message, context); }
        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            // Every exception logged here is also collected in EngineHost.Exceptions, which Unity
            // does not do.
            lock (EngineHost.Exceptions) EngineHost.Exceptions.Add(exception);
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, context, exception.ToString());
        }

        /// <summary>
        /// The context is ignored here; Unity uses it to select the object in the Editor console.
        /// </summary>
        static void Write(LogType type, object message, Object context, string stackTrace = null)
        {
            string text = message == null ? "Null" : message.ToString();
            if (EngineHost.Log != null) EngineHost.Log(type, text, stackTrace ?? "");
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
