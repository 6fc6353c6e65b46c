/*
 * Loads a bundle and its dependencies from local files, then loads a GameObject asset from it
 * asynchronously and instantiates it.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleAssetLoader : BelviniaBundleBaseLoader
    {
        [Header("Asset")]
        [SerializeField]
        protected string assetBundleName;
        [SerializeField]
        protected string assetName;

        public string AssetBundleName { get => assetBundleName; set => assetBundleName = value; }
        public string AssetName { get => assetName; set => assetName = value; }

        protected override IEnumerator LoadingCoroutine()
        {
            // The remapped name is written back into the field, so every call below uses the
            // variant name.
            assetBundleName = AssetBundleManager.Instance.RemapVariantName(assetBundleName);

            LoadAssetBundleWithDependencies(AssetBundleName);

            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, AssetName, typeof(GameObject));
            if (request == null)
                yield break;
            yield return StartCoroutine(request);

            GameObject prefab = request.GetAsset<GameObject>();
            if (prefab != null)
                Instantiate(prefab);

            // Success is reported even when no prefab was found; only a null request ends the
            // coroutine early without it.
            onLoadingSuccess?.Invoke();

            if(autoDestroy)
                Destroy(gameObject);
        }
    }
}
