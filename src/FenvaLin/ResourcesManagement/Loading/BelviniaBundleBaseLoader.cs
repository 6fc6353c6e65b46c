/*
 * Runs a loading coroutine on a GameObject kept alive across scene changes, started at Start when
 * runAtStart is set or by a StartLoading call, with subclasses replacing LoadingCoroutine to do
 * the actual work. LoadAssetBundleWithDependencies reads a bundle and its dependencies from files
 * held by FileManager and registers them with AssetBundleManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FenvaLin.FileManagement;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleBaseLoader : MonoBehaviour
    {
        [Header("Base")]
        [SerializeField] protected bool runAtStart;
        public bool autoDestroy = false;

        protected Action onLoadingSuccess;
        protected Action<Exception> onLoadingFail;

        protected virtual void Start()
        {
            if (runAtStart)
                StartLoading();
        }

        public virtual void StartLoading()
        {
            StartLoading(null);
        }
  
        public virtual void StartLoading(Action onSuccess)
        {
            // Without a loaded platform manifest this returns silently, so onSuccess is never
            // called.
            if (!Utility.IsPlatformManifestLoaded())
                return;

            onLoadingSuccess = onSuccess;
            RunLoadingProcess();
        }

        protected virtual void RunLoadingProcess()
        {
            // Keeping the object alive across scene loads lets the coroutine finish even when a
            // subclass loads a scene in Single mode.
            DontDestroyOnLoad(gameObject);
            StartCoroutine(LoadingCoroutine());
        }

        protected virtual IEnumerator LoadingCoroutine()
        {
            yield return null;
            onLoadingSuccess?.Invoke();

            if(autoDestroy)
                Destroy(gameObject);
        }

        /// <summary>
        /// Dependencies are loaded before the bundle itself. For example, if ui depends on fonts
        /// and atlas and fonts is already loaded, only atlas and then ui are read from disk. The
        /// first missing file stops the method with false, leaving bundles loaded so far in place.
        /// </summary>
        protected virtual bool LoadAssetBundleWithDependencies(string bundleName)
        {
            List<string> dependencies = new List<string>();
            AssetBundleManager.Instance.GetAssetBundleDependencies(bundleName, ref dependencies);

            foreach (string d in dependencies)
            {
                if (!AssetBundleManager.Instance.IsAssetBundleLoaded(d))
                {
                    if (FileManager.Instance.FileExists(d))
                    {
                        byte[] data = FileManager.Instance.LoadFile(d);
                        AssetBundleManager.Instance.LoadAssetBundle(d, data, false);
                    }
                    else
                    {
                        Debug.LogError("[BelviniaBundleSceneLoader] Cant load file: " + d);
                        return false;
                    }

                }
            }
            if (!AssetBundleManager.Instance.IsAssetBundleLoaded(bundleName))
            {
                if (FileManager.Instance.FileExists(bundleName))
                {
                    byte[] data = FileManager.Instance.LoadFile(bundleName);
                    AssetBundleManager.Instance.LoadAssetBundle(bundleName, data, false);
                }
                else
                {
                    Debug.LogError("[BelviniaBundleSceneLoader] Cant load file: " + bundleName);
                    return false;
                }
            }

            return true;
        }
    }
}
