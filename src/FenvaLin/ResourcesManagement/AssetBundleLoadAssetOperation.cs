/*
 * A load operation that also returns its loaded asset, cast to the requested Unity type.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace FenvaLin.ResourcesManagement
{
    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        abstract public T GetAsset<T>() where T : UnityEngine.Object;
    }
}
