/*
 * Routes log calls to Unity's Debug methods only while Settings.IsLogEnabled is true. Init must be
 * called for persistence: when logging and persistence are both enabled, it registers a Unity log
 * callback. That callback stores every message Unity reports, not only those sent through this
 * class, as an Entry with a UTC timestamp in a static list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Belvinia
{
    public static class Log
    {
        public struct Entry
        {
            public string message;
            public string trace;
            public LogType type;
            public System.DateTime utcDateTime;
        };

        /// <summary>
        /// Returns the live list itself, so entries added later are visible through it and callers
        /// can change it.
        /// </summary>
        public static ICollection<Entry> PersistedEntries
        {
            get { return _persistedEntries; }
        }

        public static void Init()
        {
            if (Settings.IsLogEnabled && Settings.IsLogPersisted)
            {
                Application.RegisterLogCallback(_persistLog);
            }
        }

        public static void Debug(string format, params object[] args)
        {
            if (Settings.IsLogEnabled)
            {
                string message = _format(format, args);
                UnityEngine.Debug.Log(message);
            }
        }

        public static void Warning(string format, params object[] args)
        {
            if (Settings.IsLogEnabled)
            {
                string message = _format(format, args);
                UnityEngine.Debug.LogWarning(message);
            }
        }

        public static void Error(string format, params object[] args)
        {
            if (Settings.IsLogEnabled)
            {
                string message = _format(format, args);
                UnityEngine.Debug.LogError(message);
            }
        }

        /// <summary>
        /// With no arguments the text is returned as is, so braces in a plain message do not cause
        /// a FormatException. For example, Debug("{x}") logs {x}.
        /// </summary>
        static private string _format(string format, params object[] args)
        {
            string message = null;
            if (args.Length > 0)
            {
                message = string.Format(format, args);
            }
            else
            {
                message = format;
            }
            return message;
        }

        /// <summary>
        /// Runs for each message Unity logs after Init. The time is taken here, on receipt.
        /// </summary>
        static private void _persistLog(string message, string trace, LogType type)
        {
            _persistedEntries.Add(new Entry
            {
                message = message,
                trace = trace,
                type = type,
                utcDateTime = System.DateTime.UtcNow
            });
        }

		private static ICollection<Entry> _persistedEntries = new List<Entry>();
    }
}
