/*
 * Loads one Sprite from an asset bundle in a coroutine. After the bundle name is remapped to its
 * variant and the bundle is loaded with its dependencies, the sprite is loaded asynchronously and
 * kept in LoadedSprite. The success callback then runs and, with autoDestroy, the game object is
 * destroyed.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleSpriteLoader : BelviniaBundleAssetLoader
    {
        [SerializeField]
        protected Sprite loadedSprite;

        public Sprite LoadedSprite
        {
            get { return loadedSprite; }
        }

        protected override IEnumerator LoadingCoroutine()
        {
            // Remap bundle name before downloading required bundles
            assetBundleName = AssetBundleManager.Instance.RemapVariantName(assetBundleName);

            // Load dependencies first
            LoadAssetBundleWithDependencies(AssetBundleName);

            // Load sprite after dependencies are loaded
            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(Sprite));
            // Without an operation the coroutine stops, leaving LoadedSprite unchanged and calling
            // no callback.
            if (request == null)
                yield break;
            yield return StartCoroutine(request);

            // The sprite is stored before the callback runs, so the listener can read it through
            // LoadedSprite.
            loadedSprite = request.GetAsset<Sprite>();
            if (onLoadingSuccess != null)
                onLoadingSuccess();

            if (autoDestroy)
            {
                Destroy(gameObject);
            }
        }
    }
}
