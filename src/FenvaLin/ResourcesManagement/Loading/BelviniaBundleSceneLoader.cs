/*
 * Loads a scene packed in an asset bundle. The bundle name is remapped to its variant, the bundle
 * and its dependencies are loaded, and then the scene is loaded, additively when isAdditive is
 * set. If the bundle cannot be loaded, loading is restarted without skipping cached files, and no
 * success callback runs. LoadSceneFromBundle sets the scene and bundle names and starts the same
 * coroutine through StartLoading.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleSceneLoader : BelviniaBundleBaseLoader
    {
        [Header("Scene")]
        [SerializeField]
        private string sceneAssetBundle;
        [SerializeField]
        private string levelName;
        [SerializeField]
        private bool isAdditive;

        public string SceneAssetBundleName
        {
            get { return sceneAssetBundle; }
            set { sceneAssetBundle = value; }
        }

        public string SceneName
        {
            get { return levelName; }
            set { levelName = value; }
        }

        protected override IEnumerator LoadingCoroutine()
        {
            // Remap bundle name before downloading required bundles
            sceneAssetBundle = AssetBundleManager.Instance.RemapVariantName(sceneAssetBundle);

            // Load dependencies first
            bool loaded = LoadAssetBundleWithDependencies(SceneAssetBundleName);

            // Unlike the asset loaders, the result of the dependency load picks the path here. The
            // remapped name was written back into sceneAssetBundle, so SceneAssetBundleName
            // returns it afterwards.
            if (loaded == true)
            {
                // Load scene after dependencies are loaded
                AssetBundleLoadOperation request = AssetBundleManager.Instance.LoadLevelAsync(sceneAssetBundle, levelName, isAdditive);
                // A null operation ends the coroutine without the success callback.
                if (request == null)
                    yield break;
                yield return StartCoroutine(request);
            }
            else
            {
                Debug.LogError("[BelviniaBundleSceneLoader] First you need to download files! - Assuming game cache removed. Restarting loading without skipping cached files.");
                // The coroutine ends right after the restart is requested, so neither the callback
                // nor autoDestroy runs.
                Helpers.RestartLoadingWithoughSkippingCachedFiles();
                yield break;
            }

            if (onLoadingSuccess != null)
                onLoadingSuccess();

            if (autoDestroy)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Both names are stored in the fields before StartLoading because the coroutine reads them
        /// from there.
        /// </summary>
        public void LoadSceneFromBundle(string sceneName, string bundleName, Action OnSuccess = null)
        {
            levelName = sceneName;
            sceneAssetBundle = bundleName;
            StartLoading(OnSuccess);
        }
    }
}
