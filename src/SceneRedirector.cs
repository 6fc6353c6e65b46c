/*
 * Switches scenes through an intermediate scene named "Load". LoadScene stores the target in
 * static fields, which outlive the scene change, and opens that scene. A SceneRedirector there
 * waits half a second of unscaled time, unloads all asset bundles and unused assets, and resets
 * the time scale. It then loads the target either from its asset bundle through SceneLoader or by
 * name.
 */
using System;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneRedirector : MonoBehaviour
{
    public BelviniaBundleSceneLoader SceneLoader;

    private static string sceneNameToLoad;
    private static string assetBundleNameToLoad;

    private bool initialized;

    /// <summary>
    /// Counted down with unscaled time, so the delay elapses even when timeScale is 0.
    /// </summary>
    private float initializeTimer = 0.5f;

    private void Update()
    {
        if (initializeTimer > 0)
        {
            initializeTimer -= Time.unscaledDeltaTime;

            if (initializeTimer <= 0f)
            {
                InitializeLoading();
            }
        }
    }

    private void InitializeLoading()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        AssetBundleManager.Instance.UnloadAllAssetBundles();

        // Collecting and waiting for finalizers before UnloadUnusedAssets lets assets held only by
        // collected objects be freed.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Resources.UnloadUnusedAssets();

        Time.timeScale = 1.0f;

        // A null bundle name means the target scene is loaded by name from the build.
        if (assetBundleNameToLoad != null)
        {
            SceneLoader.SceneAssetBundleName = assetBundleNameToLoad;
            SceneLoader.SceneName = sceneNameToLoad;
            SceneLoader.autoDestroy = true;
            SceneLoader.StartLoading();
        }
        else
        {
            SceneManager.LoadScene(sceneNameToLoad, LoadSceneMode.Single);
        }
    }

    public static void LoadScene(string sceneName, string assetBundleName)
    {
        sceneNameToLoad = sceneName;
        assetBundleNameToLoad = assetBundleName;

        SceneManager.LoadScene("Load", LoadSceneMode.Single);
    }
}
