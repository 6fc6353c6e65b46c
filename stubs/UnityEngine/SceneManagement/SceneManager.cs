// Stand-in for UnityEngine.SceneManagement (engine library; not rebuilt): LoadScene(Async) asks the host's scene registry
// (EngineHost.Scenes) for the scene by name; the load happens at the start of the next frame (as in the engine), destroying
// the replaced scene's objects except DontDestroyOnLoad ones (an additive load keeps them).
using System;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Request(sceneName, mode, null);
        }

        /// <summary>The operation is done once the scene was loaded (next frame); null if the scene is unknown.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            if (!Request(sceneName, mode, op)) return null;
            return op;
        }

        static bool Request(string sceneName, LoadSceneMode mode, AsyncOperation op)
        {
            if (!EngineHost.Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            Runtime.PendingScene = sceneName;
            Runtime.PendingAdditive = mode == LoadSceneMode.Additive;
            Runtime.PendingSceneOperation = op;
            return true;
        }
    }
}
