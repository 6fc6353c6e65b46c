/*
 * Loads the bundle manifest through the full asset load path.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace FenvaLin.ResourcesManagement
{
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, Type type)
            : base(bundleName, assetName, type)
        {
        }

        public override bool Update()
        {
            base.Update();

            // Once the request finishes, the manifest is handed to the AssetBundleManager
            // singleton before dependency loading starts, and returning false stops further
            // updates.
            if (m_Request != null && m_Request.isDone)
            {
                Singleton<AssetBundleManager>.Instance.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();

                Singleton<AssetBundleManager>.Instance.LoadDependencies();
                return false;
            }
            return true;
        }
    }
}
