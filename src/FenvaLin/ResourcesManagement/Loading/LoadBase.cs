/*
 * Runs a fixed sequence on its own GameObject: detach from the parent, survive scene loads, load
 * the asset bundle manifest from the local data folder, run the subclass action, then destroy
 * itself.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class LoadBase : MonoBehaviour
    {
        [Header("Base")]
        [SerializeField] protected bool downloadAtStart;

        protected virtual void Start()
        {
            if (downloadAtStart)
                StartDownload();
        }

        public virtual void StartDownload()
        {
            StartCoroutine(StartDownloading());
        }

        protected virtual IEnumerator StartDownloading()
        {
            // DontDestroyOnLoad works only on root objects, so the object is moved to the root
            // first while keeping its world position.
            transform.SetParent(null, true);
            yield return StartCoroutine(Initialize());
            yield return StartCoroutine(CustomActionAsync());
            Destroy(gameObject);
        }

        protected virtual IEnumerator Initialize()
        {
            DontDestroyOnLoad(gameObject);

            // Bundles are read from Application.dataPath with a trailing slash; a null manifest
            // request is not waited on.
            AssetBundleManager.Instance.SetSourceAssetBundleURL(Application.dataPath + "/");
            AssetBundleLoadManifestOperation request = AssetBundleManager.Instance.LoadAssetBundleManifest();
            if (request != null)
                yield return StartCoroutine(request);
        }

        // Loading action. Override it.
        protected virtual IEnumerator CustomActionAsync()
        {
            yield return null;
        }
    }
}
