// The host's engine part, usable by the program and by tests: it sets up the engine stand-in (data folder, Resources,
// language, platform, speed), starts the server stand-in in-process unless one answers at the backend address, registers
// the scenes, loads the first one and runs frames; it carries out the typed commands and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Host
{
    public sealed class HostOptions
    {
        /// <summary>The data folder (PlayerPrefs, persistent data, download cache, the in-process server's store).</summary>
        public string DataDir = "data";

        public string Backend = "http://127.0.0.1:8787/";
        public SystemLanguage Language = SystemLanguage.English;

        /// <summary>Application.platform; the desktop player of this machine by default.</summary>
        public RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;

        public float Speed = 1f;

        /// <summary>A file of commands read instead of standard input (program only).</summary>
        public string Script;

        /// <summary>The engine Resources folder (default: src/Resources of the repository).</summary>
        public string ResourcesDir;

        /// <summary>What the server holds (default: content/ of the repository).</summary>
        public string ContentDir;

        public string FirstScene = "StartScene";

        public static HostOptions Parse(string[] args)
        {
            HostOptions o = new HostOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--data": o.DataDir = value; i++; break;
                    case "--backend": o.Backend = value.EndsWith("/") ? value : value + "/"; i++; break;
                    case "--language": o.Language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), value, true); i++; break;
                    case "--platform": o.Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), value, true); i++; break;
                    case "--speed": o.Speed = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); i++; break;
                    case "--script": o.Script = value; i++; break;
                    case "--resources": o.ResourcesDir = value; i++; break;
                    case "--content": o.ContentDir = value; i++; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }
    }

    public sealed class GameHost : IDisposable
    {
        public readonly HostOptions Options;

        /// <summary>The in-process server stand-in, or null when another one answered at the backend address.</summary>
        public BelviniaServer.Server Server { get; private set; }

        /// <summary>The in-process server's store folder and content (null when another server answered).</summary>
        string serverData, serverContent;

        public GameHost(HostOptions options)
        {
            Options = options;
        }

        /// <summary>This source file's folder when it was compiled (host/ of the repository), wherever the build output went.</summary>
        static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>Finds a folder of the repository (e.g. "src/Resources") upwards from the current, the program's and the source folder.</summary>
        public static string FindRepositoryFolder(string relative)
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, SourceFolder() })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string candidate = Path.Combine(d.FullName, relative);
                    if (Directory.Exists(candidate)) return candidate;
                }
            }
            return Path.GetFullPath(relative);
        }

        /// <summary>True if something accepts connections at the backend address.</summary>
        public static bool BackendAnswers(string backend)
        {
            Uri uri = new Uri(backend);
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(500) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Sets the engine up, starts the server stand-in if needed, and loads the first scene.</summary>
        public void Start()
        {
            EngineHost.Reset();
            EngineHost.DataPath = Path.GetFullPath(Options.DataDir);
            Directory.CreateDirectory(EngineHost.DataPath);
            EngineHost.ResourcesPath = Options.ResourcesDir != null ? Path.GetFullPath(Options.ResourcesDir) : FindRepositoryFolder(Path.Combine("src", "Resources"));
            EngineHost.Language = Options.Language;
            EngineHost.Platform = Options.Platform;
            EngineHost.Speed = Options.Speed;
            string content = Options.ContentDir != null ? Path.GetFullPath(Options.ContentDir) : FindRepositoryFolder("content");

            if (!BackendAnswers(Options.Backend))
            {
                serverData = Path.Combine(EngineHost.DataPath, "server");
                serverContent = content;
                Server = BelviniaServer.Server.Start(Options.Backend, serverData, content);
            }

            Scenes.Register(Options.Backend, ApplicationId(content));
            EngineHost.LoadScene(Options.FirstScene);
        }

        static string ApplicationId(string content)
        {
            string file = Path.Combine(content, "catalogue", "server.json");
            if (File.Exists(file))
            {
                Newtonsoft.Json.Linq.JObject server = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
                string id = (string)server["application_id"];
                if (!string.IsNullOrEmpty(id)) return id;
            }
            return "fenvalin";
        }

        // ---- frames ----

        /// <summary>One frame, timed by the real time since the previous one.</summary>
        public void Frame() { EngineHost.Frame(); }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Paced();
        }

        /// <summary>The game time a device's frame steps the game by (30 frames a second).</summary>
        const double DeviceFrame = 1.0 / 30.0;

        /// <summary>
        /// One frame, about 15 ms of real time after the previous one (so network replies have time to come); at a high
        /// speed sooner, so that a frame steps the game by no more than a device's frame while the machine keeps up (the
        /// game's code looks at the race once a frame: a step of a third of a second can jump over what it waits for).
        /// </summary>
        void Paced()
        {
            double wait = Math.Min(0.015, DeviceFrame / Math.Max(1f, EngineHost.Speed));
            if (wait > 0.0005) Thread.Sleep(TimeSpan.FromSeconds(wait));
            EngineHost.Frame();
        }

        /// <summary>Runs frames until seconds of game time (unscaled, so it passes at Speed times real time) have gone by.</summary>
        public void Wait(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end && !EngineHost.QuitRequested) Paced();
        }

        /// <summary>Runs frames until condition holds or maxSeconds of game time passed; returns whether it held.</summary>
        public bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.realtimeSinceStartup + maxSeconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup >= end || EngineHost.QuitRequested) return false;
                Paced();
            }
            return true;
        }

        // ---- finding things on screen ----

        /// <summary>The active GameObjects named name (or whose path ends with name when it holds '/').</summary>
        public static List<GameObject> Active(string name)
        {
            return EngineHost.AllGameObjects().Where(g => g.activeInHierarchy && (g.name == name || (name.Contains("/") && PathOf(g).EndsWith("/" + name)))).ToList();
        }

        /// <summary>
        /// The active matches of "NAME" or "NAME#N" (the N-th match, 1-based, counted in the order `screen` prints).
        /// </summary>
        public static List<GameObject> Pick(string spec)
        {
            int hash = spec.LastIndexOf('#');
            int n;
            if (hash <= 0 || !int.TryParse(spec.Substring(hash + 1), out n)) return Active(spec);
            HashSet<GameObject> matches = new HashSet<GameObject>(Active(spec.Substring(0, hash)));
            List<GameObject> ordered = new List<GameObject>();
            Action<GameObject> walk = null;
            walk = g =>
            {
                if (matches.Contains(g)) ordered.Add(g);
                foreach (Transform child in g.transform) walk(child.gameObject);
            };
            foreach (GameObject root in EngineHost.AllGameObjects().Where(g => g.transform.parent == null)) walk(root);
            return n >= 1 && n <= ordered.Count ? new List<GameObject> { ordered[n - 1] } : new List<GameObject>();
        }

        public static string PathOf(GameObject g)
        {
            string path = g.name;
            for (Transform t = g.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return "/" + path;
        }

        /// <summary>The active, enabled component whose class is typeName (plain or full name).</summary>
        public static List<Component> ActiveComponents(string typeName)
        {
            Type t = SceneKit.FindType(typeName);
            if (t == null) return new List<Component>();
            return UnityEngine.Object.FindObjectsOfType(t).OfType<Component>()
                .Where(c => !(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled).ToList();
        }

        static Component WidgetOn(GameObject g, params string[] typeNames)
        {
            foreach (Component c in g.GetComponents<Component>())
            {
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    if (typeNames.Contains(t.Name)) return c;
                }
            }
            return null;
        }

        // ---- commands ----

        /// <summary>Carries out one command line (tap, call, type, wait, screen, quit) and returns what it prints.</summary>
        public string Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (command)
                {
                    case "tap": return Tap(rest);
                    case "call": return Call(rest);
                    case "type":
                        {
                            int s = rest.IndexOf(' ');
                            return s < 0 ? TypeText(rest, "") : TypeText(rest.Substring(0, s), rest.Substring(s + 1));
                        }
                    case "wait":
                        Wait(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                        return "";
                    case "screen": return Screen();
                    case "quit":
                        EngineHost.QuitRequested = true;
                        return "";
                    default: return "unknown command: " + command + " (tap, call, type, wait, screen, quit)";
                }
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                return command + " failed: " + inner.GetType().Name + ": " + inner.Message;
            }
        }

        /// <summary>
        /// Presses the active Button (its onClick listeners run) or Toggle whose GameObject is name ("name#N": the N-th such object).
        /// "BackButton" is the device's back key: KeyCode.Escape is down during the next frame, and the game reads it itself.
        /// </summary>
        public string Tap(string name)
        {
            if (name == "BackButton")
            {
                EngineHost.PressKey(KeyCode.Escape);
                return "tapped BackButton";
            }
            foreach (GameObject g in Pick(name))
            {
                Component w = WidgetOn(g, "Button", "Toggle");
                if (w == null) continue;
                MethodInfo press = w.GetType().GetMethod("Press", Type.EmptyTypes);
                if (press != null)
                {
                    bool done = (bool)press.Invoke(w, null);
                    return done ? "tapped " + name : name + " is not interactable";
                }
                PropertyInfo isOn = w.GetType().GetProperty("isOn");
                if (isOn != null)
                {
                    isOn.SetValue(w, !(bool)isOn.GetValue(w));
                    return "tapped " + name;
                }
            }
            return "no active button or toggle " + name;
        }

        /// <summary>Runs a public method of the active TYPE component: "TYPE.METHOD arg1 arg2" (arguments converted to the parameters).</summary>
        public string Call(string spec)
        {
            string[] parts = SplitArgs(spec);
            string target = parts[0];
            int dot = target.LastIndexOf('.');
            if (dot < 0) return "call TYPE.METHOD [ARGS]";
            string typeName = target.Substring(0, dot);
            string method = target.Substring(dot + 1);
            string[] args = parts.Skip(1).ToArray();
            List<Component> found = ActiveComponents(typeName);
            if (found.Count == 0) return "no active " + typeName;
            Component c = found[0];
            MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length)
                .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            if (m == null) return typeName + " has no public method " + method + " taking " + args.Length + " argument(s)";
            ParameterInfo[] ps = m.GetParameters();
            object[] values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++) values[i] = i < args.Length ? SceneKit.Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            object result = m.Invoke(c, values);
            return m.ReturnType == typeof(void) ? "called " + typeName + "." + method : typeName + "." + method + " = " + (result ?? "null");
        }

        static string[] SplitArgs(string s)
        {
            List<string> list = new List<string>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            bool any = false;
            foreach (char ch in s)
            {
                if (ch == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any) list.Add(current.ToString());
                    current.Clear();
                    any = false;
                    continue;
                }
                current.Append(ch);
                any = true;
            }
            if (any) list.Add(current.ToString());
            return list.ToArray();
        }

        /// <summary>Types text into the active InputField whose GameObject is name (onValueChanged, then onEndEdit).</summary>
        public string TypeText(string name, string text)
        {
            foreach (GameObject g in Pick(name))
            {
                Component field = WidgetOn(g, "InputField", "TMP_InputField");
                if (field == null) continue;
                MethodInfo type = field.GetType().GetMethod("Type", new[] { typeof(string) });
                if (type != null)
                {
                    bool done = (bool)type.Invoke(field, new object[] { text });
                    return done ? "typed into " + name : name + " is not interactable";
                }
                field.GetType().GetProperty("text").SetValue(field, text);
                return "typed into " + name;
            }
            return "no active input field " + name;
        }

        // ---- the screen ----

        /// <summary>The active objects and what they show (texts, images, widgets with their state), as an indented tree.</summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("== scene " + EngineHost.ActiveScene + " (game time " + Time.realtimeSinceStartup.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " s)");
            foreach (GameObject root in EngineHost.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
            {
                Print(root, 0, sb);
            }
            return sb.ToString();
        }

        bool Print(GameObject g, int depth, StringBuilder sb)
        {
            StringBuilder children = new StringBuilder();
            bool anyChild = false;
            foreach (Transform child in g.transform)
            {
                if (child.gameObject.activeInHierarchy) anyChild |= Print(child.gameObject, depth + 1, children);
            }
            string shows = Describe(g);
            if (shows.Length == 0 && !anyChild) return false;
            sb.Append(new string(' ', depth * 2)).Append(g.name);
            if (shows.Length > 0) sb.Append(" ").Append(shows);
            sb.AppendLine();
            sb.Append(children);
            return true;
        }

        static object Prop(object o, string name)
        {
            PropertyInfo p = o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
            try
            {
                return p == null ? null : p.GetValue(o);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static bool Is(Component c, string typeName)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                if (t.Name == typeName) return true;
            }
            return false;
        }

        /// <summary>What one object shows: its texts, images and widgets (components of the UI stand-ins, read by their properties).</summary>
        static string Describe(GameObject g)
        {
            List<string> parts = new List<string>();
            foreach (Component c in g.GetComponents<Component>())
            {
                if (c is Behaviour && !((Behaviour)c).enabled) continue;
                if (Is(c, "SliderButton"))
                {
                    object state = c.GetType().GetField("currentState") == null ? null : c.GetType().GetField("currentState").GetValue(c);
                    parts.Add("[switch " + (state != null && state.ToString() == "ENABLED" ? "on" : state != null && state.ToString() == "DISABLED" ? "off" : "-") + "]");
                }
                else if (Is(c, "UniWebView"))
                {
                    if (true.Equals(Prop(c, "Shown"))) parts.Add("[web page " + Prop(c, "currentUrl") + "]");
                }
                else if (Is(c, "Button")) parts.Add(Interactable(c) ? "[button]" : "[button, not interactable]");
                else if (Is(c, "Toggle")) parts.Add("[toggle " + (true.Equals(Prop(c, "isOn")) ? "on" : "off") + (Interactable(c) ? "" : ", not interactable") + "]");
                else if (Is(c, "Slider")) parts.Add("[slider " + Prop(c, "value") + "]");
                else if (Is(c, "InputField") || Is(c, "TMP_InputField")) parts.Add("[input \"" + Prop(c, "text") + "\"" + (Interactable(c) ? "" : ", not interactable") + "]");
                else if (Prop(c, "text") is string text && !(c is MonoBehaviour && c.GetType().Assembly != typeof(GameObject).Assembly)) parts.Add("\"" + text.Replace("\n", "\\n") + "\"");
                else if (Is(c, "Image") || Is(c, "SpriteRenderer"))
                {
                    UnityEngine.Object sprite = Prop(c, "sprite") as UnityEngine.Object;
                    if (sprite != null) parts.Add("image:" + sprite.name);
                }
                else if (Is(c, "RawImage"))
                {
                    UnityEngine.Object texture = Prop(c, "texture") as UnityEngine.Object;
                    if (texture != null) parts.Add("image:" + texture.name);
                }
            }
            return string.Join(" ", parts);
        }

        static bool Interactable(Component c)
        {
            MethodInfo m = c.GetType().GetMethod("IsInteractable", Type.EmptyTypes);
            if (m != null) return (bool)m.Invoke(c, null);
            return !false.Equals(Prop(c, "interactable"));
        }

        /// <summary>Ends the game as the engine does: OnApplicationQuit, PlayerPrefs saved, every object destroyed.</summary>
        public void Quit()
        {
            EngineHost.Quit();
        }

        /// <summary>
        /// Stops the in-process server and drops the engine's objects without messages (PlayerPrefs saved), so that a test can
        /// start another host in the same process (a quit would leave the game's singletons refusing to come back).
        /// </summary>
        public void Dispose()
        {
            PlayerPrefs.Save();
            EngineHost.Reset();
            if (Server != null)
            {
                Server.Stop();
                Server = null;
            }
        }
    }
}
