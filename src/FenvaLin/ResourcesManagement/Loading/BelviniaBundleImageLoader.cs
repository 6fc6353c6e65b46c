/*
 * Loads one Texture from an asset bundle in a coroutine. The bundle name is replaced by its
 * variant mapping, and the bundle and its dependencies are loaded. The texture is then loaded
 * asynchronously and kept in LoadedTexture. After that the success callback runs and, if
 * autoDestroy is set, the game object is destroyed.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleImageLoader : BelviniaBundleAssetLoader
    {
        [SerializeField]
        protected UnityEngine.Texture loadedTexture;

        public Texture LoadedTexture
        {
            get { return loadedTexture; }
        }

        protected override IEnumerator LoadingCoroutine()
        {
            // Remap bundle name before downloading required bundles
            assetBundleName = AssetBundleManager.Instance.RemapVariantName(assetBundleName);

            // Load dependencies first
            LoadAssetBundleWithDependencies(AssetBundleName);

            // Load texture after dependencies are loaded
            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(Texture));
            // A null operation ends the coroutine with no texture and no callback.
            if (request == null)
                yield break;
            yield return StartCoroutine(request);

            loadedTexture = request.GetAsset<Texture>();
            if (onLoadingSuccess != null)
                onLoadingSuccess();

            // Destroy comes after the callback, so the listener can read LoadedTexture first.
            if (autoDestroy)
            {
                Destroy(gameObject);
            }
        }
    }
}
