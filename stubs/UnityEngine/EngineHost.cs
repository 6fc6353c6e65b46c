// The engine stand-in's host interface (no Unity counterpart): what the host program (host/) and the tests use to play the
// engine's part: the data folder, the Resources folder, language/platform options, the speed factor, the scene registry,
// building a scene, running frames, pressing a device key, pausing/quitting, and the log. Everything here is plain public static members.
// Typical use: set DataPath/ResourcesPath/Language/Platform/Speed, fill Scenes, LoadScene(first), then call Frame() in a loop;
// game code reaches the same registry through SceneManager.LoadScene(Async).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>The data folder: PlayerPrefs file, persistentDataPath (DATA/persistent), temporaryCachePath (DATA/cache).</summary>
        public static string DataPath = Path.GetFullPath("data");

        /// <summary>The folder that Resources.Load reads (the game's src/Resources).</summary>
        public static string ResourcesPath = Path.GetFullPath("Resources");

        /// <summary>Game time runs this many times faster than real time (Time.unscaledDeltaTime is real time times Speed).</summary>
        public static float Speed = 1f;

        public static SystemLanguage Language = SystemLanguage.English;
        public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
        public static int ScreenWidth = 1280;
        public static int ScreenHeight = 720;
        public static float ScreenDpi = 160f;

        /// <summary>The scene registry: scene name -> builder creating the scene's root objects (messages wait until it returns).</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        /// <summary>Where log lines go (type, message, stack trace). Defaults to the standard error stream.</summary>
        public static Action<LogType, string, string> Log = DefaultLog;

        /// <summary>Exceptions thrown by game code inside messages and coroutines (the engine logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Addresses passed to Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>Set when the game called Application.Quit.</summary>
        public static bool QuitRequested;

        static DateTime s_LastFrame = DateTime.MinValue;

        static void DefaultLog(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            Console.Error.WriteLine(prefix + message);
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Error.WriteLine(stackTrace);
        }

        /// <summary>The name of the scene loaded last.</summary>
        public static string ActiveScene { get { return Runtime.ActiveSceneName; } }

        /// <summary>Loads a scene now (replacing the current one), then runs Awake/OnEnable on its objects.</summary>
        public static void LoadScene(string name) { Runtime.LoadSceneNow(name); }

        /// <summary>Runs one frame, advancing time by the real time since the previous frame (capped, times Speed).</summary>
        public static void Frame()
        {
            DateTime now = DateTime.UtcNow;
            float real = s_LastFrame == DateTime.MinValue ? 0.016f : (float)(now - s_LastFrame).TotalSeconds;
            s_LastFrame = now;
            Runtime.Frame(real);
        }

        /// <summary>Runs one frame as if realSeconds of real time had passed (still capped and times Speed).</summary>
        public static void Frame(float realSeconds)
        {
            s_LastFrame = DateTime.UtcNow;
            Runtime.Frame(realSeconds);
        }

        /// <summary>Presses a key of the device (the back key is KeyCode.Escape): Input.GetKeyDown answers true during the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.Press(key); }

        /// <summary>Creates GameObjects with messages held back until EndBuild (as a scene's objects are set up before Awake).</summary>
        public static void BeginBuild() { Runtime.BeginBuild(); }

        /// <summary>Ends BeginBuild: optionally fills the placeholders of what was built, then runs Awake/OnEnable.</summary>
        public static void EndBuild(bool fillPlaceholders) { Runtime.EndBuild(fillPlaceholders); }

        /// <summary>Fills the null serialized engine-object fields of the components of go and its children with placeholders.</summary>
        public static void FillPlaceholders(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            foreach (Component c in go.GetComponentsInChildren<Transform>(true)) all.Add(c.gameObject);
            foreach (GameObject g in all) Placeholders.FillGameObject(g);
        }

        static readonly HashSet<KeyValuePair<object, string>> s_LeftNull = new HashSet<KeyValuePair<object, string>>();

        /// <summary>Keeps a serialized field of one component empty when placeholders are filled (a reference the scene left unset).</summary>
        public static void LeaveNull(object component, string field) { s_LeftNull.Add(new KeyValuePair<object, string>(component, field)); }

        internal static bool IsLeftNull(object component, string field) { return s_LeftNull.Contains(new KeyValuePair<object, string>(component, field)); }

        /// <summary>A prefab asset: a GameObject outside every scene (never active, never found) that Instantiate copies.</summary>
        public static GameObject CreatePrefab(string name) { return new GameObject(name, true); }

        /// <summary>A blank placeholder of an asset type (Sprite, Texture, AudioClip, TextAsset, ScriptableObject...).</summary>
        public static Object CreatePlaceholderAsset(Type type, string name)
        {
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            Object o = (Object)Serialization.NewInstance(type);
            o.name = name;
            return o;
        }

        /// <summary>Sends OnApplicationPause(paused) and OnApplicationFocus(!paused) to the active behaviours.</summary>
        public static void Pause(bool paused)
        {
            Runtime.SendToAll("OnApplicationPause", paused);
            Runtime.SendToAll("OnApplicationFocus", !paused);
        }

        /// <summary>Ends the game: OnApplicationQuit to the active behaviours, then every object is destroyed; PlayerPrefs are saved.</summary>
        public static void Quit()
        {
            Runtime.SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
            foreach (GameObject go in Runtime.AllGameObjects())
            {
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            }
        }

        /// <summary>Drops every object without messages and clears the registry and logs (each test starts from nothing).</summary>
        public static void Reset()
        {
            Runtime.Reset();
            Scenes.Clear();
            s_LeftNull.Clear();
            Exceptions.Clear();
            OpenedUrls.Clear();
            QuitRequested = false;
            Input.Reset();
            Time.timeScale = 1f;
            PlayerPrefs.Reload();
        }

        /// <summary>All live GameObjects (scene and DontDestroyOnLoad ones, not prefab assets) in creation order.</summary>
        public static List<GameObject> AllGameObjects()
        {
            List<GameObject> list = Runtime.AllGameObjects();
            list.RemoveAll(g => g.m_IsAsset || IsUnderAsset(g));
            return list;
        }

        static bool IsUnderAsset(GameObject g)
        {
            return g.transform.root.gameObject.m_IsAsset;
        }
    }
}
