// The host's tools for putting a scene together the way the engine's scene files would: root and child objects, prefabs,
// components of game types looked up by name in the Game assembly, inspector values set by reflection and button
// listeners (also the ones a prefab's copies keep).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class SceneKit
    {
        static Assembly s_Game;
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        /// <summary>The game's assembly ("Game"), or null while it is not built.</summary>
        public static Assembly Game
        {
            get
            {
                if (s_Game == null)
                {
                    s_Game = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game");
                    if (s_Game == null)
                    {
                        try { s_Game = Assembly.Load("Game"); }
                        catch (Exception) { }
                    }
                }
                return s_Game;
            }
        }

        /// <summary>A type by full name ("FenvaLin.Loaders.StartSceneLoader") or plain name, from the game first, then the stand-ins.</summary>
        public static Type FindType(string name)
        {
            Type t;
            if (s_Types.TryGetValue(name, out t)) return t;
            foreach (Assembly a in new[] { Game, typeof(GameObject).Assembly })
            {
                if (a == null) continue;
                t = a.GetType(name);
                if (t != null) break;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                t = types.FirstOrDefault(x => x.Name == name && x.Namespace == null) ?? types.FirstOrDefault(x => x.Name == name);
                if (t != null) break;
            }
            s_Types[name] = t;
            return t;
        }

        public static GameObject Root(string name, bool active = true)
        {
            GameObject go = new GameObject(name);
            if (!active) go.SetActive(false);
            return go;
        }

        public static GameObject Child(GameObject parent, string name, bool active = true)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>Adds the game component named typeName.</summary>
        public static Component Add(GameObject go, string typeName)
        {
            return go.AddComponent(FindType(typeName));
        }

        /// <summary>A child object carrying the component typeName.</summary>
        public static Component AddChild(GameObject parent, string name, string typeName, bool active = true)
        {
            return Add(Child(parent, name, active), typeName);
        }

        /// <summary>A child object carrying the engine component T (a Button, Image, Text...).</summary>
        public static T AddChild<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        /// <summary>A child object carrying a TMP text.</summary>
        public static TMPro.TextMeshProUGUI Label(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<TMPro.TextMeshProUGUI>();
        }

        /// <summary>The object at path ("A/B") under parent, its missing parts made (objects another wiring may have made first).</summary>
        public static GameObject ChildAt(GameObject parent, string path)
        {
            GameObject go = parent;
            foreach (string part in path.Split('/'))
            {
                Transform t = go.transform.Find(part);
                go = t != null ? t.gameObject : Child(go, part);
            }
            return go;
        }

        /// <summary>The game component typeName on go; null when go is null or has none.</summary>
        public static Component ComponentOf(GameObject go, string typeName)
        {
            return go == null ? null : go.GetComponent(FindType(typeName));
        }

        /// <summary>A prefab (outside the scene, copied by Instantiate) carrying the components typeNames.</summary>
        public static GameObject Prefab(string name, params string[] typeNames)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            foreach (string typeName in typeNames) Add(prefab, typeName);
            return prefab;
        }

        /// <summary>A prefab with the component typeName on its root: the component.</summary>
        public static Component PrefabWith(string name, string typeName)
        {
            return Add(EngineHost.CreatePrefab(name), typeName);
        }

        static MemberInfo FindMember(Type type, string member)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(member, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
                PropertyInfo p = t.GetProperty(member, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        /// <summary>The member of target to set, or null (a warning: the class has no such member).</summary>
        static MemberInfo MemberToSet(object target, string member)
        {
            MemberInfo m = FindMember(target.GetType(), member);
            if (m == null) Debug.LogWarning("[Host] " + target.GetType().Name + " has no member " + member);
            return m;
        }

        static Type TypeOf(MemberInfo m)
        {
            return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType;
        }

        static void Assign(MemberInfo m, object target, object value)
        {
            if (m is FieldInfo) ((FieldInfo)m).SetValue(target, value);
            else ((PropertyInfo)m).SetValue(target, value);
        }

        /// <summary>Sets a field or property (any visibility, also of a base class) as the inspector would; nothing when target is null.</summary>
        public static void Set(object target, string member, object value)
        {
            if (target == null) return;
            MemberInfo m = MemberToSet(target, member);
            if (m != null) Assign(m, target, Convert(value, TypeOf(m)));
        }

        public static object Get(object target, string member)
        {
            if (target == null) return null;
            MemberInfo m = FindMember(target.GetType(), member);
            if (m is FieldInfo) return ((FieldInfo)m).GetValue(target);
            if (m is PropertyInfo) return ((PropertyInfo)m).GetValue(target);
            return null;
        }

        /// <summary>Sets a list or array field to the given items (nulls left out).</summary>
        public static void SetList(object target, string member, IEnumerable items)
        {
            if (target == null) return;
            MemberInfo m = MemberToSet(target, member);
            if (m == null) return;
            Type mt = TypeOf(m);
            Type et = mt.IsArray ? mt.GetElementType() : mt.GetGenericArguments()[0];
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
            foreach (object o in items)
            {
                if (o != null && et.IsInstanceOfType(o)) list.Add(o);
                else if (o != null && !(o is Component)) list.Add(Convert(o, et));
            }
            object value = list;
            if (mt.IsArray)
            {
                Array a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                value = a;
            }
            Assign(m, target, value);
        }

        /// <summary>
        /// A Button on the object whose onClick runs target.method(args), as a listener set in the inspector would (nothing
        /// wired when target is null). An exception in the listener is logged, as the engine's event system does.
        /// </summary>
        public static Button OnClick(GameObject buttonObject, Component target, string method, params object[] args)
        {
            Button button = buttonObject.GetComponent<Button>() ?? buttonObject.AddComponent<Button>();
            if (target != null) button.onClick.AddListener(() => Invoke(target, method, args));
            return button;
        }

        /// <summary>
        /// A Button on the object (inside a prefab) whose instances run target.method(argument): a PrefabClick, copied with
        /// the prefab (nothing wired when target is null).
        /// </summary>
        public static Button PrefabOnClick(GameObject buttonObject, Component target, string method, string argument = null)
        {
            Button button = buttonObject.AddComponent<Button>();
            if (target == null) return button;
            PrefabClick click = buttonObject.AddComponent<PrefabClick>();
            click.Target = target;
            click.Method = method;
            click.Argument = argument;
            return button;
        }

        /// <summary>An InputField on the object whose onEndEdit runs target.method() (a listener without the text, as set in the inspector).</summary>
        public static InputField OnEndEdit(GameObject fieldObject, Component target, string method)
        {
            InputField field = fieldObject.GetComponent<InputField>() ?? fieldObject.AddComponent<InputField>();
            if (target != null) field.onEndEdit.AddListener(text => Invoke(target, method, new object[0]));
            return field;
        }

        static void Invoke(Component target, string method, object[] args)
        {
            // A method whose parameters past the given arguments are optional takes their defaults (a zero-argument listener
            // on Close(Object param = null)).
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.Name == method && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional))
                .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            if (m == null)
            {
                Debug.LogError("[Host] " + target.GetType().Name + " has no public method " + method);
                return;
            }
            object[] values = args.Concat(m.GetParameters().Skip(args.Length).Select(p => p.DefaultValue)).ToArray();
            try
            {
                m.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>Converts a value (or a command's text) to a member or parameter type.</summary>
        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            string s = value as string;
            if (s != null)
            {
                if (type.IsEnum) return Enum.Parse(type, s, true);
                if (type == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                if (Nullable.GetUnderlyingType(type) != null) return Convert(value, Nullable.GetUnderlyingType(type));
            }
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A button listener set on a prefab, as the inspector's persistent listener is: the engine copies the target
    /// reference into each instance (listeners added in code are not copied), and Awake adds target.Method(Argument)
    /// to the instance's Button.
    /// </summary>
    public class PrefabClick : MonoBehaviour
    {
        public Component Target;
        public string Method;
        public string Argument;

        void Awake()
        {
            object[] args = string.IsNullOrEmpty(Argument) ? new object[0] : new object[] { Argument };
            MethodInfo m = args.Length == 0
                ? Target.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)
                : Target.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.Public);
            if (args.Length > 0) args[0] = SceneKit.Convert(Argument, m.GetParameters()[0].ParameterType);
            GetComponent<Button>().onClick.AddListener(() =>
            {
                try
                {
                    m.Invoke(Target, args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            });
        }
    }
}
