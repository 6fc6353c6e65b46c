/*
 * Pairs a loaded AssetBundle with a reference count, which the constructor starts at 1 for the
 * first user.
 */
using UnityEngine;

namespace FenvaLin.ResourcesManagement
{
    public class LoadedAssetBundle
    {
        public AssetBundle AssetBundle;
        public int ReferenceCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            AssetBundle = assetBundle;
            ReferenceCount = 1;
        }
    }
}
