// Stand-in for UnityEngine.Application, Screen, Input, SystemInfo and the platform enums (engine library; not rebuilt):
// paths under the host's data folder, language and platform from the host's options, OpenURL and Quit recorded for the host,
// a screen of the host's size, and an input with no touch and only the keys the host presses.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback s_LegacyCallback;

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform { get { return EngineHost.Platform; } }
        public static SystemLanguage systemLanguage { get { return EngineHost.Language; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "fr.selrolor.fenvalin2016";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The data folder's "persistent" subfolder (created on first use).</summary>
        public static string persistentDataPath { get { return Folder("persistent"); } }

        /// <summary>The data folder's "cache" subfolder (created on first use).</summary>
        public static string temporaryCachePath { get { return Folder("cache"); } }

        /// <summary>The data folder's "game" subfolder, standing for the installed game's own folder.</summary>
        public static string dataPath { get { return Folder("game"); } }

        static string Folder(string name)
        {
            string path = Path.Combine(EngineHost.DataPath, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }

        public static void Quit() { EngineHost.QuitRequested = true; }

        [Obsolete("use logMessageReceived")]
        public static void RegisterLogCallback(LogCallback handler) { s_LegacyCallback = handler; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            s_LegacyCallback?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Screen
    {
        public static int width { get { return EngineHost.ScreenWidth; } }
        public static int height { get { return EngineHost.ScreenHeight; } }
        public static float dpi { get { return EngineHost.ScreenDpi; } }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Mouse0 = 323,
        Mouse1 = 324
    }

    /// <summary>
    /// Nothing is touched: the host works the UI through its commands. A key the host presses (EngineHost.PressKey) is down
    /// during the next frame only, as a key pressed between two frames is in Unity.
    /// </summary>
    public static class Input
    {
        static HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

        internal static void Press(KeyCode key) { s_Pressed.Add(key); }

        /// <summary>At the start of a frame: the keys pressed since the last frame are down during this one.</summary>
        internal static void NextFrame()
        {
            HashSet<KeyCode> done = s_Down;
            s_Down = s_Pressed;
            done.Clear();
            s_Pressed = done;
        }

        internal static void Reset()
        {
            s_Pressed.Clear();
            s_Down.Clear();
        }
    }
}
