// Stand-in for the Unity engine's serialization (engine library; not rebuilt): Instantiate's deep copy of a hierarchy with the
// references inside it remapped to the copies, and the blank placeholders that stand for the references a scene or prefab
// would have set in the inspector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        /// <summary>
        /// The fields the engine would serialize. For the game's types: public or [SerializeField] instance fields that are not
        /// [NonSerialized], readonly or const. For stand-in types of this assembly: every instance field except [NonSerialized] ones
        /// (their state lives in private fields), so that a copy of a Text or Button keeps what it shows.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == s_EngineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType)
                    {
                        if (f.IsInitOnly) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    }
                    yield return f;
                }
            }
        }

        internal static bool IsPlainSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                && !(t.Namespace ?? "").StartsWith("System")
                && (t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == s_EngineAssembly);
        }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        internal static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }
    }

    /// <summary>Instantiate: copies a GameObject hierarchy (or an asset) and remaps the references that point inside it.</summary>
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject;
            if (sourceRoot == null && original is Component) sourceRoot = ((Component)original).gameObject;
            if (sourceRoot == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Runtime.BeginBuild();
            GameObject cloneRoot;
            try
            {
                cloneRoot = CopyHierarchy(sourceRoot, null, map);
                cloneRoot.name = sourceRoot.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                }
                Transform t = cloneRoot.transform;
                t.localPosition = sourceRoot.transform.localPosition;
                t.localRotation = sourceRoot.transform.localRotation;
                t.localScale = sourceRoot.transform.localScale;
                if (parent != null) t.SetParent(parent, worldSpace && position == null);
                if (position != null) t.position = position.Value;
                if (rotation != null) t.rotation = rotation.Value;
            }
            finally
            {
                Runtime.EndBuild(false);
            }
            return (Object)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            RectTransform st = (RectTransform)source.transform;
            RectTransform ct = (RectTransform)copy.transform;
            map[st] = ct;
            if (parent != null)
            {
                ct.m_Parent = parent;
                parent.m_Children.Add(ct);
                copy.m_Scene = parent.root.gameObject.m_Scene;
            }
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            ct.anchorMin = st.anchorMin;
            ct.anchorMax = st.anchorMax;
            ct.pivot = st.pivot;
            ct.sizeDelta = st.sizeDelta;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)Serialization.NewInstance(c.GetType());
                cc.m_GameObject = copy;
                copy.m_Components.Add(cc);
                Runtime.ComponentAdded(cc);
                if (c is Behaviour) ((Behaviour)cc).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_Children.ToArray())
            {
                if (!child.m_Destroyed) CopyHierarchy(child.gameObject, ct, map);
            }
            return copy;
        }

        static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Serialization.SerializedFields(type))
            {
                object value = f.GetValue(source);
                object copy;
                if (TryCopyValue(value, f.FieldType, map, depth, out copy)) f.SetValue(target, copy);
            }
        }

        static bool TryCopyValue(object value, Type declared, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            // A null string, list, array or [Serializable] class value stays null in the copy
            // here. A Unity clone is built through the serializer, which cannot hold null for
            // these, so it gets an empty string or an empty or newly made instance instead.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return true;
            if (value is Delegate) return false;
            Object o = value as Object;
            if (o != null)
            {
                object mapped;
                if (map.TryGetValue(o, out mapped)) copy = mapped;
                return true;
            }
            Type t = value.GetType();
            if (t.IsValueType) return true;
            if (depth > 8) return false;
            // Array and list elements that are themselves arrays or lists are copied too, one
            // level at a time. Unity does not serialize nested arrays or lists, so its clone would
            // not carry them.
            if (t.IsArray)
            {
                Array a = (Array)value;
                if (a.Rank != 1) return false;
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e;
                    if (TryCopyValue(a.GetValue(i), t.GetElementType(), map, depth + 1, out e)) na.SetValue(e, i);
                }
                copy = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                IList nl = (IList)Activator.CreateInstance(t);
                Type et = t.GetGenericArguments()[0];
                if (typeof(Delegate).IsAssignableFrom(et))
                {
                    copy = nl;
                    return true;
                }
                foreach (object item in list)
                {
                    object e;
                    if (TryCopyValue(item, et, map, depth + 1, out e)) nl.Add(e);
                }
                copy = nl;
                return true;
            }
            if (!Serialization.IsPlainSerializableClass(t)) return false;
            object inst = Serialization.NewInstance(t);
            CopyFields(value, inst, t, map, depth + 1);
            copy = inst;
            return true;
        }
    }

    /// <summary>
    /// The blank placeholders for inspector references: each serialized field of an engine-object type still null gets a child
    /// GameObject named after the field carrying that component (or, for a field whose name says "Prefab", a prefab asset outside
    /// the scene), filled the same way; serialized strings, lists/arrays and [Serializable] class fields, never null in the engine,
    /// get "" or empty instances. Abstract and interface types stay null (the host's scene code sets those). A reference to a game
    /// class that the scene code itself placed in the scene resolves to that object (as the scene file would have it).
    /// </summary>
    internal static class Placeholders
    {
        /// <summary>The game components the scene code itself placed; a reference of such a type resolves to them.</summary>
        static List<Component> s_SceneComponents = new List<Component>();

        /// <summary>Fills the given objects (the ones a scene builder made), resolving references to their own game components first.</summary>
        internal static void FillScene(List<GameObject> built)
        {
            s_SceneComponents = new List<Component>();
            foreach (GameObject go in built)
            {
                foreach (Component c in go.m_Components)
                {
                    if (c is MonoBehaviour && !c.m_Destroyed && c.GetType().Assembly != typeof(Object).Assembly) s_SceneComponents.Add(c);
                }
            }
            try
            {
                foreach (GameObject go in built)
                {
                    if (!go.m_Destroyed) FillGameObject(go);
                }
            }
            finally
            {
                s_SceneComponents = new List<Component>();
            }
        }

        internal static void FillGameObject(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                FillObject(c, c.GetType(), go, new List<Type> { c.GetType() });
            }
        }

        static void FillObject(object target, Type type, GameObject owner, List<Type> path)
        {
            if (path.Count > 8) return;
            bool engineType = type.Assembly == typeof(Object).Assembly;
            foreach (FieldInfo f in Serialization.SerializedFields(type))
            {
                if (engineType && !f.IsDefined(typeof(SerializeField), true)) continue;
                if (f.GetValue(target) != null || EngineHost.IsLeftNull(target, f.Name)) continue;
                object value = MakePlaceholder(f.FieldType, f.Name, owner, path);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object MakePlaceholder(Type ft, string name, GameObject owner, List<Type> path)
        {
            if (ft.IsArray)
            {
                return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft == typeof(string)) return "";
            if (ft.IsValueType || ft.IsInterface || ft.IsAbstract) return null;
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (path.Contains(ft)) return null;
                bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                if (ft == typeof(GameObject)) return NewChild(name, owner, prefab);
                if (typeof(Component).IsAssignableFrom(ft))
                {
                    if (ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) return null;
                    if (!prefab)
                    {
                        Component existing = s_SceneComponents.Find(sc => ft.IsInstanceOfType(sc) && !sc.m_Destroyed);
                        if (existing != null) return existing;
                    }
                    GameObject child = NewChild(name, owner, prefab);
                    Component c = typeof(Transform).IsAssignableFrom(ft) ? child.transform : child.AddComponent(ft);
                    if (c == null || !ft.IsInstanceOfType(c)) return null;
                    if (!(c is Transform))
                    {
                        path.Add(ft);
                        FillObject(c, ft, child, path);
                        path.RemoveAt(path.Count - 1);
                    }
                    return c;
                }
                return EngineHost.CreatePlaceholderAsset(ft, name);
            }
            if (!Serialization.IsPlainSerializableClass(ft) || path.Contains(ft)) return null;
            object inst = Serialization.NewInstance(ft);
            path.Add(ft);
            FillObject(inst, ft, owner, path);
            path.RemoveAt(path.Count - 1);
            return inst;
        }

        static GameObject NewChild(string name, GameObject owner, bool prefab)
        {
            if (prefab) return EngineHost.CreatePrefab(name);
            GameObject child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            return child;
        }
    }
}
