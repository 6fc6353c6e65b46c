// Stand-in for the Unity engine's player loop (engine library; not rebuilt): the internal core behind Object/GameObject/
// MonoBehaviour. It keeps every live object, calls the messages in Unity's order (Awake+OnEnable on activation, Start before
// the first Update, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, end-of-frame destruction) and loads
// scenes through the host's registry. The host drives it through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal const int DontDestroyOnLoadScene = -1;
        internal static int CurrentScene = 1;
        internal static string ActiveSceneName = "";
        static int s_NextScene = 2;

        static readonly List<GameObject> s_All = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static int s_Suspend;
        static int s_BuildStart;
        static bool s_InEndOfFrame;

        internal static string PendingScene;
        internal static bool PendingAdditive;
        internal static AsyncOperation PendingSceneOperation;

        // ---- registration ----

        internal static void Register(GameObject go) { s_All.Add(go); }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) s_Behaviours.Add(mb);
        }

        internal static List<GameObject> AllGameObjects()
        {
            List<GameObject> list = new List<GameObject>(s_All.Count);
            foreach (GameObject go in s_All)
            {
                if (!go.m_Destroyed) list.Add(go);
            }
            return list;
        }

        internal static T[] Cast<T>(Component[] components)
        {
            T[] result = new T[components.Length];
            for (int i = 0; i < components.Length; i++) result[i] = (T)(object)components[i];
            return result;
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> list = new List<Object>();
            foreach (GameObject go in s_All.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { list.Add(go); if (firstOnly) return list; continue; }
                foreach (Component c in go.m_Components)
                {
                    if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                    list.Add(c);
                    if (firstOnly) return list;
                }
            }
            return list;
        }

        internal static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> list, bool firstOnly)
        {
            if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    list.Add(c);
                    if (firstOnly) return;
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                CollectInChildren(child.m_GameObject, type, includeInactive, list, firstOnly);
                if (firstOnly && list.Count > 0) return;
            }
        }

        static void CollectBehaviours(GameObject go, List<Behaviour> list)
        {
            foreach (Component c in go.m_Components)
            {
                if (c is Behaviour && !c.m_Destroyed) list.Add((Behaviour)c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) CollectBehaviours(child.m_GameObject, list);
        }

        static void CollectGameObjects(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) CollectGameObjects(child.m_GameObject, list);
        }

        // ---- activation: Awake, OnEnable, OnDisable ----

        internal static bool Suspended { get { return s_Suspend > 0; } }

        internal static void UpdateActivation(GameObject go)
        {
            if (s_Suspend > 0 || go.m_Destroyed) return;
            List<Behaviour> list = new List<Behaviour>();
            CollectBehaviours(go, list);
            foreach (Behaviour b in list) UpdateActivation(b);
        }

        internal static void UpdateActivation(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || s_Suspend > 0 || b.m_Destroyed) return;
            bool active = b.m_GameObject.activeInHierarchy;
            MonoBehaviour mb = b as MonoBehaviour;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                if (mb != null) Send(mb, "Awake");
                if (b.m_Destroyed) return;
                active = b.m_GameObject.activeInHierarchy;
            }
            bool enable = active && b.m_Enabled;
            if (enable && !b.m_EnableCalled)
            {
                b.m_EnableCalled = true;
                Guard(b.OnEngineEnable);
                if (mb != null) Send(mb, "OnEnable");
            }
            else if (!enable && b.m_EnableCalled)
            {
                b.m_EnableCalled = false;
                if (mb != null) Send(mb, "OnDisable");
                Guard(b.OnEngineDisable);
            }
            if (!active && mb != null && mb.m_Coroutines.Count > 0) StopCoroutines(mb, co => true);
        }

        /// <summary>Holds Awake/OnEnable back while a scene (or prefab) is put together; the last EndBuild runs them.</summary>
        internal static void BeginBuild()
        {
            if (s_Suspend++ == 0) s_BuildStart = Object.NextInstanceID;
        }

        internal static void EndBuild(bool fillSerializedFields)
        {
            if (s_Suspend == 1)
            {
                List<GameObject> built = s_All.FindAll(g => g.m_InstanceID >= s_BuildStart);
                if (fillSerializedFields) Placeholders.FillScene(built);
            }
            if (--s_Suspend > 0) return;
            foreach (GameObject go in s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) UpdateActivation(go);
            }
        }

        // ---- messages ----

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>
        /// Finds a method by name on the type or its bases (down to MonoBehaviour), private ones included, taking paramCount
        /// parameters (-1: none or one, as SendMessage allows).
        /// </summary>
        internal static MethodInfo FindMethod(Type type, string name, int paramCount = -1)
        {
            Dictionary<string, MethodInfo> cache;
            if (!s_Methods.TryGetValue(type, out cache)) s_Methods[type] = cache = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            string key = name + "/" + paramCount;
            if (cache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int count = mi.GetParameters().Length;
                    if (mi.Name == name && (paramCount < 0 ? count <= 1 : count == paramCount) && !mi.IsGenericMethodDefinition && !mi.IsAbstract)
                    {
                        m = mi;
                        break;
                    }
                }
                if (m != null) break;
            }
            cache[key] = m;
            return m;
        }

        internal static object Call(MonoBehaviour mb, MethodInfo m, object arg)
        {
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e, mb);
            }
            return null;
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Sends one engine message (one bool argument for OnApplicationPause/Focus); Start returning IEnumerator runs as a coroutine.</summary>
        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, arg == null ? 0 : 1);
            if (m == null) return;
            object r = Call(mb, m, arg);
            IEnumerator routine = r as IEnumerator;
            if (routine != null && !mb.m_Destroyed) StartCoroutine(mb, routine, null);
        }

        internal static bool SendMessageTo(MonoBehaviour mb, string methodName, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), methodName, 0);
            if (m == null) return false;
            Call(mb, m, value);
            return true;
        }

        internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string methodName, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), methodName);
            return m == null ? null : Call(mb, m, value) as IEnumerator;
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Awoken && mb.isActiveAndEnabled) Send(mb, message, arg);
            }
        }

        // ---- the frame ----

        internal static void Frame(float unscaledDelta)
        {
            // Frame sends no FixedUpdate and no OnGUI, while Unity's player loop also calls
            // FixedUpdate on its fixed timestep and OnGUI for GUI events.
            Time.Advance(unscaledDelta);
            Input.NextFrame();
            if (PendingScene != null)
            {
                string scene = PendingScene;
                AsyncOperation op = PendingSceneOperation;
                bool additive = PendingAdditive;
                PendingScene = null;
                PendingSceneOperation = null;
                LoadSceneNow(scene, additive);
                if (op != null) op.Complete();
            }

            MonoBehaviour[] snapshot = s_Behaviours.ToArray();
            foreach (MonoBehaviour mb in snapshot)
            {
                if (!mb.m_Destroyed && mb.m_Awoken && !mb.m_Started && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in snapshot)
            {
                if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled) Send(mb, "Update");
            }
            RunInvokes(snapshot);
            ResumeCoroutines(false);
            foreach (MonoBehaviour mb in snapshot)
            {
                if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            }
            s_InEndOfFrame = true;
            try { ResumeCoroutines(true); }
            finally { s_InEndOfFrame = false; }
            ProcessDestroyQueue();
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        // ---- Invoke ----

        internal sealed class InvokeEntry
        {
            public string MethodName;
            public float Due;
            public float Repeat;
        }

        internal static void AddInvoke(MonoBehaviour mb, string methodName, float time, float repeat)
        {
            if (FindMethod(mb.GetType(), methodName, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            mb.m_Invokes.Add(new InvokeEntry { MethodName = methodName, Due = Time.time + time, Repeat = repeat });
        }

        static void RunInvokes(MonoBehaviour[] snapshot)
        {
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.m_Destroyed || mb.m_Invokes.Count == 0) continue;
                foreach (InvokeEntry e in mb.m_Invokes.ToArray())
                {
                    if (mb.m_Destroyed || !mb.m_Invokes.Contains(e) || e.Due > Time.time) continue;
                    if (e.Repeat > 0f) e.Due += e.Repeat;
                    else mb.m_Invokes.Remove(e);
                    SendMessageTo(mb, e.MethodName, null);
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Root = routine;
            c.m_MethodName = methodName;
            c.m_Stack.Push(routine);
            owner.m_Coroutines.Add(c);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in owner.m_Coroutines.ToArray())
            {
                if (match(c)) Finish(c);
            }
        }

        /// <summary>A coroutine ended by an exception takes down the coroutines that yielded it (as in the engine).</summary>
        static void FinishFailed(Coroutine c)
        {
            if (!c.m_Done) Finish(c);
            foreach (Coroutine waiting in s_Coroutines.ToArray())
            {
                if (waiting.m_Waiting == c && !waiting.m_Done) FinishFailed(waiting);
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Owner.m_Coroutines.Remove(c);
            s_Coroutines.Remove(c);
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    FinishFailed(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        // A coroutine that yielded this one goes on at once, in the same frame.
                        foreach (Coroutine waiting in s_Coroutines.ToArray())
                        {
                            if (waiting.m_Waiting == c && !waiting.m_Done && !waiting.m_Owner.m_Destroyed)
                            {
                                waiting.m_Waiting = null;
                                Step(waiting);
                            }
                        }
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction)
                {
                    if (!((CustomYieldInstruction)y).keepWaiting) continue;
                }
                else if (y is IEnumerator)
                {
                    c.m_Stack.Push((IEnumerator)y);
                    continue;
                }
                c.m_Waiting = y;
                c.m_WaitFrame = Time.frameCount;
                c.m_WaitEndOfFrameNext = s_InEndOfFrame;
                if (y is WaitForSeconds) c.m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object y = c.m_Waiting;
            if (y is WaitForEndOfFrame)
            {
                return endOfFrame && (Time.frameCount > c.m_WaitFrame || !c.m_WaitEndOfFrameNext);
            }
            if (endOfFrame) return false;
            if (y is Coroutine) return ((Coroutine)y).m_Done;
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            if (y is CustomYieldInstruction) return !((CustomYieldInstruction)y).keepWaiting;
            if (Time.frameCount <= c.m_WaitFrame) return false;
            if (y is WaitForSeconds) return Time.time >= c.m_WaitUntil;
            return true;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_Owner.m_Destroyed) continue;
                if (Ready(c, endOfFrame))
                {
                    c.m_Waiting = null;
                    Step(c);
                }
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0) return;
            foreach (KeyValuePair<Object, float> e in s_DestroyQueue.ToArray())
            {
                if (e.Value > Time.time) continue;
                s_DestroyQueue.Remove(e);
                if (e.Key) DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> gos = new List<GameObject>();
                CollectGameObjects(go, gos);
                List<Behaviour> behaviours = new List<Behaviour>();
                CollectBehaviours(go, behaviours);
                foreach (Behaviour b in behaviours) Disable(b);
                foreach (Behaviour b in behaviours)
                {
                    if (b.m_Awoken && b is MonoBehaviour) Send((MonoBehaviour)b, "OnDestroy");
                }
                if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                foreach (GameObject g in gos)
                {
                    foreach (Component c in g.m_Components) MarkDestroyed(c);
                    g.m_Destroyed = true;
                    s_All.Remove(g);
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                Behaviour b = comp as Behaviour;
                if (b != null)
                {
                    Disable(b);
                    if (b.m_Awoken && b is MonoBehaviour) Send((MonoBehaviour)b, "OnDestroy");
                }
                MarkDestroyed(comp);
                if (comp.m_GameObject != null) comp.m_GameObject.m_Components.Remove(comp);
                return;
            }
            obj.m_Destroyed = true;
        }

        static void Disable(Behaviour b)
        {
            if (!b.m_EnableCalled) return;
            b.m_EnableCalled = false;
            if (b is MonoBehaviour) Send((MonoBehaviour)b, "OnDisable");
            Guard(b.OnEngineDisable);
        }

        static void MarkDestroyed(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopCoroutines(mb, co => true);
                mb.m_Invokes.Clear();
            }
            c.m_Destroyed = true;
        }

        // ---- scenes ----

        internal static void LoadSceneNow(string name, bool additive = false)
        {
            Action builder;
            if (!EngineHost.Scenes.TryGetValue(name, out builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in s_All.ToArray())
                {
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene != DontDestroyOnLoadScene && !go.m_IsAsset) DestroyNow(go);
                }
                s_DestroyQueue.RemoveAll(e => !e.Key);
                ActiveSceneName = name;
            }
            CurrentScene = s_NextScene++;
            BeginBuild();
            try
            {
                builder();
            }
            finally
            {
                EndBuild(true);
            }
        }

        /// <summary>
        /// Drops every object without messages (tests start again from nothing): the objects only turn "destroyed", so static
        /// references kept by game classes (singletons) compare equal to null and get created again.
        /// </summary>
        internal static void Reset()
        {
            foreach (GameObject go in s_All.ToArray())
            {
                foreach (Component c in go.m_Components) MarkDestroyed(c);
                go.m_Destroyed = true;
            }
            s_All.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_Suspend = 0;
            PendingScene = null;
            PendingSceneOperation = null;
            ActiveSceneName = "";
            CurrentScene = s_NextScene++;
        }
    }
}
