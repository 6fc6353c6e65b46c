// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (engine library; not rebuilt): components forward lookups
// to their GameObject; MonoBehaviour gets its messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationPause/Focus/Quit) from the Runtime, found by name on private methods too, plus coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        /// <summary>
        /// Null when no GameObject is set, a case Unity never has, since its components exist only
        /// on a GameObject; the name accessors below then fall back to the Object's own name.
        /// </summary>
        public Transform transform { get { return m_GameObject == null ? null : m_GameObject.m_Transform; } }

        internal override string GetName() { return m_GameObject == null ? base.GetName() : m_GameObject.name; }
        internal override void SetName(string value) { if (m_GameObject == null) base.SetName(value); else m_GameObject.name = value; }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public Component GetComponentInChildren(Type t) { return m_GameObject.GetComponentInChildren(t); }
        public Component GetComponentInChildren(Type t, bool includeInactive) { return m_GameObject.GetComponentInChildren(t, includeInactive); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type t) { return m_GameObject.GetComponentsInChildren(t); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return m_GameObject.GetComponentsInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_GameObject.GetComponentsInChildren(includeInactive, result); }
        public Component GetComponentInParent(Type t) { return m_GameObject.GetComponentInParent(t); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        // Message state kept by the Runtime.
        internal bool m_Awoken;
        internal bool m_EnableCalled;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject != null) Runtime.UpdateActivation(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }

        /// <summary>Called by the Runtime when the behaviour becomes active and enabled (OnEnable time); a hook for UI stand-ins.</summary>
        internal protected virtual void OnEngineEnable() { }

        /// <summary>Called by the Runtime when the behaviour stops being active and enabled (OnDisable time).</summary>
        internal protected virtual void OnEngineDisable() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;

        public static void print(object message) { Debug.Log(message); }
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<Runtime.InvokeEntry> m_Invokes = new List<Runtime.InvokeEntry>();

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Runtime.CallForEnumerator(this, methodName, value);
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Runtime.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { Runtime.StopCoroutines(this, c => c.m_Root == routine); }
        public void StopCoroutine(Coroutine routine) { Runtime.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Runtime.StopCoroutines(this, c => c.m_MethodName == methodName); }
        public void StopAllCoroutines() { Runtime.StopCoroutines(this, c => true); }

        // ---- Invoke ----

        public void Invoke(string methodName, float time) { Runtime.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Runtime.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { m_Invokes.Clear(); }
        public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(i => i.MethodName == methodName); }
        public bool IsInvoking() { return m_Invokes.Count > 0; }
        public bool IsInvoking(string methodName) { return m_Invokes.Exists(i => i.MethodName == methodName); }
    }
}
