/*
 * Loads a GameObject from a named asset bundle once LoadBase has loaded the manifest, instantiates
 * it if found, and logs how long that took.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class LoadAsset : LoadBase
    {
        [Header("Asset")]
        [SerializeField] string assetBundleName;

        [SerializeField] string assetName;

        protected override IEnumerator CustomActionAsync()
        {
            // Real time since startup ignores Time.timeScale, so the logged duration is wall-clock
            // time.
            float startTime = Time.realtimeSinceStartup;

            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
            // On a null request the log is skipped, but LoadBase still destroys the object
            // afterwards.
            if (request == null)
                yield break;
            yield return StartCoroutine(request);

            GameObject prefab = request.GetAsset<GameObject>();
            if (prefab != null)
                Instantiate(prefab);

            float elapsedTime = Time.realtimeSinceStartup - startTime;
            Debug.Log(assetName + ((prefab == null) ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");
            Destroy(gameObject);
        }
    }
}
