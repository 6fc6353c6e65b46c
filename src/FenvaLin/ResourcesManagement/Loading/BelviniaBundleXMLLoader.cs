/*
 * Loads one TextAsset from an asset bundle in a coroutine. After the variant remap of the bundle
 * name and loading the bundle with its dependencies, the text asset is loaded asynchronously and
 * kept in LoadedXML. The success callback then runs and, with autoDestroy, the game object is
 * destroyed.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleXMLLoader : BelviniaBundleAssetLoader
    {
        [SerializeField]
        protected TextAsset loadedXML;

        public TextAsset LoadedXML
        {
            get { return loadedXML; }
        }

        protected override IEnumerator LoadingCoroutine()
        {
            // Remap bundle name before downloading required bundles
            assetBundleName = AssetBundleManager.Instance.RemapVariantName(assetBundleName);

            // Load dependencies first
            LoadAssetBundleWithDependencies(AssetBundleName);

            // Load xml after dependencies are loaded
            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(TextAsset));
            // A null operation stops the coroutine, with LoadedXML unchanged and no callback.
            if (request == null)
                yield break;
            yield return StartCoroutine(request);

            loadedXML = request.GetAsset<TextAsset>();
            if (onLoadingSuccess != null)
                onLoadingSuccess();

            // Destroy follows the callback, so the listener can still read LoadedXML.
            if (autoDestroy)
            {
                Destroy(gameObject);
            }
        }
    }
}
