/*
 * Loads a sprite from an asset bundle, downloading the bundle first if needed, and delivers it
 * through a callback or straight into a UI Image. Each call creates a temporary GameObject
 * carrying a BelviniaBundleSpriteLoader, which also hosts any download and polling coroutine. That
 * object is destroyed once the sprite is delivered or loading gives up. The static bundlesLoading
 * list, shared by all calls, marks bundles whose download a call has started, so a second request
 * for the same bundle polls for it rather than starting another download. On download failure the
 * callback is never invoked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class SpriteLoader
    {
        public SpriteLoader()
        {
        }

        /// <summary>
        /// A bundle name is added when its download starts and removed when a sprite load from it
        /// completes or its download fails; waiting calls stop polling once it is gone.
        /// </summary>
        private static List<string> bundlesLoading = new List<string>();

        public static void LoadSprite(Action<Sprite> callback, string bundle, string imageName)
        {

            var loader = PrepareLoader(bundle, imageName);

            // Deferred until the bundle is loaded; on completion it clears the bundle's entry,
            // passes the loader's sprite to the callback, then destroys the temporary object.
            Action StartLoading = () =>
            {
                loader.StartLoading(() =>
                    {
                        if (bundlesLoading.Contains(bundle))
                        {
                            bundlesLoading.Remove(bundle);
                        }

                        callback(loader.LoadedSprite);

                        GameObject.Destroy(loader.gameObject);
                    });
            };

            // An already loaded bundle skips both the download and the waiting.
            if (AssetBundleManager.Instance.IsAssetBundleLoaded(bundle))
            {
                StartLoading();
            }
            else
            {
                if (bundlesLoading.Contains(bundle))
                {
                    // Polls on this call's own loader object until another call's download has
                    // loaded the bundle or ended without loading it.
                    loader.StartCoroutine(StartLoadingWhenBundleIsReady(bundle, () =>
                    {
                        if (AssetBundleManager.Instance.IsAssetBundleLoaded(bundle))
                        {
                            StartLoading();
                        }
                        else
                        {
                            GameObject.Destroy(loader.gameObject);
                        }
                    }));
                }
                else
                {
                    // The downloader is attached to the temporary object, so destroying that
                    // object on failure removes the downloader too.
                    BelviniaBundleDownloader bundleDownloader =
                        loader.gameObject.AddComponent<BelviniaBundleDownloader>();

                    List<string> filesToDownload = new List<string>();

                    filesToDownload.Add(bundle);

                    // Registered before the download starts so that concurrent calls for the same
                    // bundle take the waiting branch.
                    bundlesLoading.Add(bundle);

                    bundleDownloader.SetFilesToDownload(filesToDownload);

                    bundleDownloader.RunDownloadingProcess(
                        () =>
                        {
                            StartLoading();
                        },
                        (exc) =>
                        {
                            if (bundlesLoading.Contains(bundle))
                            {
                                bundlesLoading.Remove(bundle);
                            }

                            GameObject.Destroy(loader.gameObject);
                        }
                    );
                }
            }
        }

        private static IEnumerator StartLoadingWhenBundleIsReady(string bundle, Action startLoading)
        {
            // Checked once per frame: the wait ends when the bundle is loaded or when no call is
            // loading it any more, e.g. after a failed download.
            while (!AssetBundleManager.Instance.IsAssetBundleLoaded(bundle) && bundlesLoading.Contains(bundle))
            {
                yield return new WaitForEndOfFrame();
            }

            startLoading();
        }

        public static void LoadSprite(Image targetImage, string bundle, string imageName, bool setNativeSize = false)
        {
            LoadSprite(sprite =>
            {
                // The target Image may be destroyed before the sprite arrives; Unity's null check
                // on destroyed objects makes the assignment skip in that case.
                if (targetImage != null)
                {
                    targetImage.sprite = sprite;

                    if (setNativeSize)
                    {
                        targetImage.SetNativeSize();
                    }
                }
            }, bundle, imageName);
        }

        private static BelviniaBundleSpriteLoader PrepareLoader(string bundle, string imageName)
        {
            // One new scene object per request; it lives until loading ends.
            GameObject go = new GameObject("SpriteLoader");

            BelviniaBundleSpriteLoader loader = go.AddComponent<BelviniaBundleSpriteLoader>();

            loader.AssetBundleName = bundle;
            loader.AssetName = imageName;

            return loader;
        }
    }
}
