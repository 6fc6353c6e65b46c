using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FenvaLin.ResourcesManagement
{
    /// <summary>
    /// Keeps the asset bundles the game loaded from downloaded files (by name, with a reference
    /// count), the platform manifest that lists their dependencies and variants, and the load
    /// operations under way, which it advances every frame.
    /// </summary>
    public class AssetBundleManager : Singleton<AssetBundleManager>
    {
        private const string MANIFEST_ASSET_NAME = "AssetBundleManifest";

        private readonly Dictionary<string, LoadedAssetBundle> loadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        private readonly Dictionary<string, string[]> dependencies = new Dictionary<string, string[]>();
        private readonly List<AssetBundleLoadOperation> inProgressOperations = new List<AssetBundleLoadOperation>();
        private string baseDownloadingURL;
        private string manifestBundleName;

        /// <summary>Variants in use ("hd" or "sd"): a bundle with variants is read in the active one.</summary>
        public string[] ActiveVariants { get; set; }

        public AssetBundleManifest AssetBundleManifestObject { get; set; }

        /// <summary>
        /// Folder (or address) the platform manifest is read from by LoadAssetBundleManifest().
        /// </summary>
        public void SetSourceAssetBundleURL(string url)
        {
            baseDownloadingURL = url;
        }

        public bool IsAssetBundleLoaded(string assetBundleName)
        {
            return assetBundleName != null && loadedAssetBundles.ContainsKey(assetBundleName);
        }

        internal LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName)
        {
            LoadedAssetBundle bundle;
            loadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            return bundle;
        }

        /// <summary>
        /// Loads the platform manifest from the bundle file of the platform's name in the source
        /// folder. Null when there is no such file.
        /// </summary>
        public AssetBundleLoadManifestOperation LoadAssetBundleManifest()
        {
            string path = (baseDownloadingURL ?? string.Empty) + Utility.GetPlatformName();
            if (!File.Exists(path))
            {
                Debug.LogError("[AssetBundleManager] No platform manifest at " + path);
                return null;
            }
            return LoadAssetBundleManifest(Utility.GetPlatformName(), File.ReadAllBytes(path));
        }

        /// <summary>
        /// Loads the platform manifest bundle from its file content; the operation returned sets
        /// AssetBundleManifestObject when done.
        /// </summary>
        public AssetBundleLoadManifestOperation LoadAssetBundleManifest(string manifestAssetBundleName, byte[] content)
        {
            manifestBundleName = manifestAssetBundleName;
            LoadAssetBundle(manifestAssetBundleName, content, true);
            AssetBundleLoadManifestOperation operation = new AssetBundleLoadManifestOperation(manifestAssetBundleName, MANIFEST_ASSET_NAME, typeof(AssetBundleManifest));
            inProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Loads a bundle from its file content; a bundle already loaded gets one more reference.
        /// </summary>
        public void LoadAssetBundle(string assetBundleName, byte[] data, bool isLoadingAssetBundleManifest)
        {
            LoadedAssetBundle loaded;
            if (loadedAssetBundles.TryGetValue(assetBundleName, out loaded))
            {
                loaded.ReferenceCount++;
                return;
            }
            AssetBundle bundle = AssetBundle.LoadFromMemory(data);
            if (bundle == null)
            {
                Debug.LogError("[AssetBundleManager] Can't load bundle " + assetBundleName);
                return;
            }
            loadedAssetBundles.Add(assetBundleName, new LoadedAssetBundle(bundle));
            if (!isLoadingAssetBundleManifest && AssetBundleManifestObject != null)
            {
                dependencies[assetBundleName] = AssetBundleManifestObject.GetAllDependencies(assetBundleName);
            }
        }

        /// <summary>
        /// Reads from the manifest, just set, the dependencies of the bundles loaded before it.
        /// </summary>
        public void LoadDependencies()
        {
            if (AssetBundleManifestObject == null)
            {
                return;
            }
            foreach (string assetBundleName in loadedAssetBundles.Keys)
            {
                if (assetBundleName != manifestBundleName)
                {
                    dependencies[assetBundleName] = AssetBundleManifestObject.GetAllDependencies(assetBundleName);
                }
            }
        }

        /// <summary>
        /// Adds to the list the bundles this bundle depends on (from the manifest) that it does not
        /// hold yet.
        /// </summary>
        public void GetAssetBundleDependencies(string assetBundleName, ref List<string> assetBundleDependencies)
        {
            if (AssetBundleManifestObject == null)
            {
                return;
            }
            foreach (string dependency in AssetBundleManifestObject.GetAllDependencies(RemapVariantName(assetBundleName)))
            {
                if (!assetBundleDependencies.Contains(dependency))
                {
                    assetBundleDependencies.Add(dependency);
                }
            }
        }

        /// <summary>
        /// The name of the bundle to load for this name: the manifest's variant of it in the first
        /// active variant that exists ("ui" or "ui.sd" becomes "ui.hd" when "hd" is active).
        /// A name without variants is returned as it is.
        /// </summary>
        public string RemapVariantName(string assetBundleName)
        {
            if (AssetBundleManifestObject == null || ActiveVariants == null || assetBundleName == null)
            {
                return assetBundleName;
            }
            string baseName = assetBundleName.Split('.')[0];
            string[] bundlesWithVariant = AssetBundleManifestObject.GetAllAssetBundlesWithVariant();
            foreach (string variant in ActiveVariants)
            {
                string candidate = baseName + "." + variant;
                if (Array.IndexOf(bundlesWithVariant, candidate) >= 0)
                {
                    return candidate;
                }
            }
            return assetBundleName;
        }

        /// <summary>
        /// Loads an asset from a bundle; the operation completes once the bundle is loaded and the
        /// asset read.
        /// </summary>
        public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            AssetBundleLoadAssetOperationFull operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
            inProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Loads a scene held in a bundle, once the bundle is loaded.
        /// </summary>
        public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            LevelOperation operation = new LevelOperation(assetBundleName, levelName, isAdditive);
            inProgressOperations.Add(operation);
            return operation;
        }

        public void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
        {
            LoadedAssetBundle loaded;
            if (assetBundleName != null && loadedAssetBundles.TryGetValue(assetBundleName, out loaded))
            {
                loaded.AssetBundle.Unload(unloadAllLoadedObjects);
                loadedAssetBundles.Remove(assetBundleName);
                dependencies.Remove(assetBundleName);
            }
        }

        /// <summary>
        /// Unloads every bundle but the platform manifest, which stays for the next loads.
        /// </summary>
        public void UnloadAllAssetBundles()
        {
            foreach (string assetBundleName in new List<string>(loadedAssetBundles.Keys))
            {
                if (assetBundleName != manifestBundleName)
                {
                    UnloadAssetBundle(assetBundleName, false);
                }
            }
        }

        private void Update()
        {
            for (int i = 0; i < inProgressOperations.Count;)
            {
                if (!inProgressOperations[i].Update())
                {
                    inProgressOperations.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Scene load from a bundle: starts the scene load once the bundle is there.
        /// </summary>
        private class LevelOperation : AssetBundleLoadOperation
        {
            private readonly string assetBundleName;
            private readonly string levelName;
            private readonly bool isAdditive;
            private AsyncOperation request;

            public LevelOperation(string assetBundleName, string levelName, bool isAdditive)
            {
                this.assetBundleName = assetBundleName;
                this.levelName = levelName;
                this.isAdditive = isAdditive;
            }

            public override bool Update()
            {
                if (request != null)
                {
                    return false;
                }
                if (Instance.IsAssetBundleLoaded(assetBundleName))
                {
                    request = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                    return false;
                }
                return true;
            }

            public override bool IsDone()
            {
                return request != null && request.isDone;
            }

            public override float Progress()
            {
                return request != null ? request.progress : 0f;
            }
        }
    }
}
