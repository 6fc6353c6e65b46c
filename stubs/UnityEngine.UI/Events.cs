// Stand-in for UnityEngine.Events (engine library; not rebuilt): UnityAction delegates and UnityEvent,
// a list of listeners that Invoke calls in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added in code; Invoke calls each of them in turn (a copy, so a listener may change the list).</summary>
    [Serializable]
    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        private readonly List<TAction> listeners = new List<TAction>();

        public void AddListener(TAction call) { listeners.Add(call); }

        public void RemoveListener(TAction call) { listeners.Remove(call); }

        public void RemoveAllListeners() { listeners.Clear(); }

        /// <summary>How many listeners are registered (the host reads it to tell a wired widget).</summary>
        public int ListenerCount { get { return listeners.Count; } }

        protected TAction[] Snapshot() { return listeners.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (UnityAction a in Snapshot())
            {
                a();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in Snapshot())
            {
                a(arg0);
            }
        }
    }
}
