/*
 * Loads a scene from an asset bundle, single or additive, once LoadBase has loaded the manifest,
 * and logs the wall-clock duration.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class LoadScene : LoadBase
    {
        [Header("Scene")]
        [SerializeField] string sceneAssetBundle;

        [SerializeField] string levelName;
        [SerializeField] bool isAdditive;

        protected override IEnumerator CustomActionAsync()
        {
            float startTime = Time.realtimeSinceStartup;

            AssetBundleLoadOperation request = AssetBundleManager.Instance.LoadLevelAsync(sceneAssetBundle, levelName, isAdditive);
            // A null request ends early without the log; LoadBase still destroys the object
            // afterwards.
            if (request == null)
                yield break;
            yield return StartCoroutine(request);

            float elapsedTime = Time.realtimeSinceStartup - startTime;
            Debug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds");
            Destroy(gameObject);
        }
    }
}
