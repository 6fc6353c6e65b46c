using UnityEngine;

namespace FenvaLin.ResourcesManagement
{
    /// <summary>
    /// Platform helpers of the asset bundles: bundles and the platform manifest are named after the
    /// platform.
    /// </summary>
    public static class Utility
    {
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return "Linux";
                default:
                    return Application.platform.ToString();
            }
        }

        /// <summary>
        /// True once the platform manifest has been loaded and read.
        /// </summary>
        public static bool IsPlatformManifestLoaded()
        {
            return AssetBundleManager.Instance.IsAssetBundleLoaded(GetPlatformName()) && AssetBundleManager.Instance.AssetBundleManifestObject != null;
        }
    }
}
