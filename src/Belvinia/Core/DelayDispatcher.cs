using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Belvinia.Core
{
    /// <summary>
    /// The SDK's main-thread queue: replies that arrive on network threads and calls put off for a while wait
    /// here until the Controller's Update runs them, in the order they became due.
    /// </summary>
    public static class DelayDispatcher
    {
        struct Entry
        {
            public double due;
            public long order;
            public Action action;
        }

        static readonly object gate = new object();
        static readonly List<Entry> entries = new List<Entry>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static long nextOrder;

        /// <summary>
        /// Runs action on the main thread once delay seconds have passed.
        /// </summary>
        public static void DispatchLater(float delay, Action action)
        {
            lock (gate)
            {
                entries.Add(new Entry() { due = clock.Elapsed.TotalSeconds + delay, order = nextOrder++, action = action });
            }
        }

        /// <summary>
        /// Runs action on the main thread at its next update.
        /// </summary>
        public static void Dispatch(Action action)
        {
            DispatchLater(0f, action);
        }

        /// <summary>
        /// Runs every call that is due (called each frame by the Controller). A failing call is logged and
        /// does not stop the others.
        /// </summary>
        public static void RunDue()
        {
            List<Entry> due = new List<Entry>();
            lock (gate)
            {
                double now = clock.Elapsed.TotalSeconds;
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    if (entries[i].due <= now)
                    {
                        due.Add(entries[i]);
                        entries.RemoveAt(i);
                    }
                }
            }
            due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
            foreach (Entry entry in due)
            {
                try
                {
                    entry.action();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
