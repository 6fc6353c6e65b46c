using System;
using UnityEngine;

namespace FenvaLin.ResourcesManagement
{
    /// <summary>
    /// Loads an asset of a bundle: waits until the bundle is loaded, then reads the asset from it.
    /// </summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected Type m_Type;
        protected AssetBundleRequest m_Request = null;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
        {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
        }

        public override T GetAsset<T>()
        {
            return m_Request != null && m_Request.isDone ? m_Request.asset as T : null;
        }

        /// <summary>
        /// Returns true while the bundle is not loaded yet (more Update calls are needed).
        /// </summary>
        public override bool Update()
        {
            if (m_Request != null)
            {
                return false;
            }
            LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName);
            if (bundle != null)
            {
                m_Request = bundle.AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
                return false;
            }
            return true;
        }

        public override bool IsDone()
        {
            return m_Request != null && m_Request.isDone;
        }

        public override float Progress()
        {
            return m_Request != null ? m_Request.progress : 0f;
        }
    }
}
