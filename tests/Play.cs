using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shared test plumbing: one game at a time (the engine is static), with the server stand-in started in-process on a free
    /// loopback port and a temporary data folder. Drive it with the host's own typed commands (Do) and wait on the screen.
    /// </summary>
    public sealed class Play : IDisposable
    {
        /// <summary>The temporary folder holding the server's store (server/) and each device's data folder (device1/, ...).</summary>
        public readonly string Root;
        public readonly string Backend;
        public readonly float Speed;
        /// <summary>The data folder of the device now running.</summary>
        public string DataDir { get; private set; }
        public GameHost Host { get; private set; }
        /// <summary>The server stand-in, started by Play (so it outlives restarts), or null while stopped.</summary>
        public BelviniaServer.Server Server { get; private set; }
        int devices;

        Play(float speed)
        {
            Root = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));
            Backend = "http://127.0.0.1:" + FreePort() + "/";
            Speed = speed;
            StartServer();
            NewDevice();
        }

        /// <summary>Starts the server and the game (StartScene) on a fresh data folder and a free port.</summary>
        public static Play Start(float speed = 20f)
        {
            return new Play(speed);
        }

        /// <summary>A fresh game taken through the real Login screen with teamName, up to the main menu (asserts on the way).</summary>
        public static Play NewGame(string teamName, float speed = 20f)
        {
            Play play = Start(speed);
            play.LogIn(teamName);
            return play;
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts the server stand-in again (same store) after StopServer.</summary>
        public void StartServer()
        {
            if (Server == null) Server = BelviniaServer.Server.Start(Backend, Path.Combine(Root, "server"), GameHost.FindRepositoryFolder("content"));
        }

        /// <summary>Stops the server stand-in (the game then finds no server at its address).</summary>
        public void StopServer()
        {
            if (Server != null) Server.Stop();
            Server = null;
        }

        void Launch()
        {
            GameStatics.Restore();
            EngineHost.Exceptions.Clear();
            Host = new GameHost(new HostOptions { DataDir = DataDir, Backend = Backend, Speed = Speed });
            Host.Start();
        }

        /// <summary>Ends this run (PlayerPrefs saved; the server keeps running) and launches again on the same data folder.</summary>
        public void Restart()
        {
            Host.Dispose();
            Launch();
        }

        /// <summary>Ends this run and launches the game on another device (a new, empty data folder) against the same server.</summary>
        public void NewDevice()
        {
            if (Host != null) Host.Dispose();
            devices++;
            DataDir = Path.Combine(Root, "device" + devices);
            Launch();
        }

        /// <summary>From the Login scene: types the name, waits for the check, confirms, continues without Facebook, waits for the main menu.</summary>
        public void LogIn(string teamName)
        {
            Assert.True(UntilScene("Login"), "Login scene not reached; " + Trouble());
            TypeName(teamName);
            Assert.True(Until(() => Interactable("ConfirmButton"), 30f), "team name not accepted; " + Trouble());
            Assert.Equal("tapped ConfirmButton", Do("tap ConfirmButton"));
            Assert.Equal("tapped ContinueButton", Do("tap ContinueButton"));
            Assert.True(UntilScene("MainMenu"), "MainMenu not reached; " + Trouble());
            Wait(1f);
        }

        /// <summary>Types into the Login screen's name field (its check then runs).</summary>
        public string TypeName(string teamName)
        {
            return Do("type InputField " + teamName);
        }

        /// <summary>Runs one typed command (tap, call, type, wait, screen) as the program does.</summary>
        public string Do(string command)
        {
            return Host.Execute(command);
        }

        public string Screen()
        {
            return Host.Screen();
        }

        public void Wait(float gameSeconds)
        {
            Host.Wait(gameSeconds);
        }

        /// <summary>Runs frames until condition holds (maxSeconds of game time; Speed times faster in real time).</summary>
        public bool Until(Func<bool> condition, float maxSeconds = 120f)
        {
            return Host.RunUntil(condition, maxSeconds);
        }

        public bool UntilScene(string scene, float maxSeconds = 300f)
        {
            return Until(() => EngineHost.ActiveScene == scene, maxSeconds);
        }

        public bool UntilActive(string objectName, float maxSeconds = 60f)
        {
            return Until(() => IsActive(objectName), maxSeconds);
        }

        public static bool IsActive(string objectName)
        {
            return GameHost.Active(objectName).Count > 0;
        }

        /// <summary>The first active object named name (or path ending), or null.</summary>
        public static GameObject Find(string name)
        {
            return GameHost.Active(name).FirstOrDefault();
        }

        /// <summary>The active, enabled component of the class named typeName (plain or full name), or null.</summary>
        public static Component Component(string typeName)
        {
            return GameHost.ActiveComponents(typeName).FirstOrDefault();
        }

        /// <summary>True if the active Button/Selectable named name can be pressed.</summary>
        public static bool Interactable(string name)
        {
            GameObject g = Find(name);
            UnityEngine.UI.Selectable s = g == null ? null : g.GetComponent<UnityEngine.UI.Selectable>();
            return s != null && s.IsInteractable();
        }

        /// <summary>The text shown by the first active object name (a path ending, or NAME#N as `tap` takes it), or null.</summary>
        public static string Text(string name)
        {
            return Text(GameHost.Pick(name).FirstOrDefault());
        }

        /// <summary>The text g shows (its component with a text: Text, TMP text, InputField), or null.</summary>
        public static string Text(GameObject g)
        {
            Component c = g == null ? null : g.GetComponents<Component>().FirstOrDefault(x => x.GetType().GetProperty("text") != null);
            return c == null ? null : (string)SceneKit.Get(c, "text");
        }

        /// <summary>The rider names shown by the active cards under cards (in screen order).</summary>
        public static List<string> Names(string cards)
        {
            List<string> names = new List<string>();
            for (int i = 1; GameHost.Pick(cards + "/labelName#" + i).Count > 0; i++) names.Add(Text(cards + "/labelName#" + i));
            return names;
        }

        /// <summary>Waits for the active object name, then taps it.</summary>
        public void Tap(string name)
        {
            Assert.True(UntilActive(name, 30f), name + " not shown; " + Trouble());
            Assert.Equal("tapped " + name, Do("tap " + name));
        }

        /// <summary>The count of label in the inventory of the one profile on the server.</summary>
        public int Count(string label)
        {
            JToken n = ((JObject)Server.Store.All("inventories").Single()["items"])[label];
            return n == null ? 0 : (int)n;
        }

        /// <summary>Puts the team's profile past the tutorials (the last menu tutorial records step 7) and launches again, to the hub.</summary>
        public void PastTheTutorials(string teamName)
        {
            StopServer();
            BelviniaServer.Store store = BelviniaServer.Store.Open(Path.Combine(Root, "server", "entities.json"));
            store.All("profiles").Single(x => string.Equals((string)x["properties"]?["UniqueTeamName"], teamName, StringComparison.OrdinalIgnoreCase))["properties"]["TUTORIAL_STEP"] = "7";
            store.Save();
            StartServer();
            Restart();
            Assert.True(UntilScene("MainMenu"), Trouble());
            Assert.True(UntilActive("CareerStepButton", 30f), Trouble());
        }

        /// <summary>A new team past the tutorials, on the hub.</summary>
        public static Play Veteran(string teamName)
        {
            Play play = NewGame(teamName);
            play.PastTheTutorials(teamName);
            return play;
        }

        /// <summary>From a competition's stages screen: the objectives, bike and team pages, the team confirmed, the stage played.</summary>
        public void PlayStage()
        {
            Assert.True(UntilActive("ObjectivesPage", 30f), Trouble());
            Wait(1.5f);
            for (int i = 0; i < 3; i++)
            {
                Wait(1f);
                Tap("NextButton");
            }
            Tap("ConfirmTeamButton");
            Wait(1f);
            Tap("PlayStageButton");
        }

        /// <summary>For assertion messages: the scene, the first game exceptions and the screen.</summary>
        public string Trouble()
        {
            return "scene " + EngineHost.ActiveScene + "; exceptions: "
                + string.Join(" | ", EngineHost.Exceptions.Take(3).Select(e => e.GetType().Name + ": " + e.Message + " " + (e.StackTrace ?? "").Split('\n').FirstOrDefault()))
                + "\n" + Screen();
        }

        public void Dispose()
        {
            Host.Dispose();
            StopServer();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The game's static fields as a fresh process holds them: taken when the test assembly loads (before any game runs)
    /// and put back before each launch, so that a game started after another in the same test process starts as new
    /// (no session, downloaded-sheet flags, tutorial flags or screen redirects left over). Collections get their items back.
    /// </summary>
    static class GameStatics
    {
        sealed class Saved
        {
            public FieldInfo Field;
            public object Value;
            public List<object> Items;
        }

        static List<Saved> s_Saved;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Take()
        {
            s_Saved = new List<Saved>();
            Assembly game = Host.SceneKit.Game;
            if (game == null) return;
            Type[] types;
            try { types = game.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type t in types.Where(t => !t.ContainsGenericParameters))
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral) continue;
                    try
                    {
                        object value = f.GetValue(null);
                        s_Saved.Add(new Saved { Field = f, Value = value, Items = Items(value) });
                    }
                    catch (Exception)
                    {
                        // A type whose initializer needs the running engine keeps its statics.
                    }
                }
            }
        }

        static List<object> Items(object value)
        {
            if (value is IDictionary d) return d.Cast<DictionaryEntry>().Select(e => (object)e).ToList();
            if (value is IList l) return l.Cast<object>().ToList();
            return null;
        }

        public static void Restore()
        {
            foreach (Saved s in s_Saved)
            {
                if (!s.Field.IsInitOnly) s.Field.SetValue(null, s.Value);
                if (s.Value is IDictionary d && !d.IsReadOnly)
                {
                    d.Clear();
                    foreach (DictionaryEntry e in s.Items) d.Add(e.Key, e.Value);
                }
                else if (s.Value is IList l && !l.IsReadOnly && !l.IsFixedSize)
                {
                    l.Clear();
                    foreach (object o in s.Items) l.Add(o);
                }
            }
        }
    }
}
