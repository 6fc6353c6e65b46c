/*
 * Fetches the platform's asset bundle manifest and hands it to AssetBundleManager before the
 * download finishes. Awake records the platform name as the manifest label and selects the "hd" or
 * "sd" bundle variant, so it has to run before RunDownloadingProcess. If the manifest bundle is
 * not loaded yet, its file handlers are requested by that label. Each handler's bytes come from a
 * fresh download or from the local file, are loaded as a manifest in a coroutine, and then the
 * downloading process is run again with the stored callbacks. Otherwise PostDownloading is called
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belvinia.Services;
using FenvaLin.FileManagement;
using FenvaLin.ResourcesManagement.Handlers;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaPlatformManifestDownloader : BelviniaFileDownloader
    {
        protected string platformManifest;

        public BelviniaPlatformManifestDownloader() : base()
        {

        }

        protected void Awake()
        {
            // The platform name is also the label that the manifest is requested and checked by.
            platformManifest = Utility.GetPlatformName();

            // Only one variant is active at a time, chosen from the controller's HD quality
            // setting.
            string[] activeVariants = new string[]
            {
                Singleton<Controller>.Instance.QualityHD ? "hd" : "sd"
            };

            AssetBundleManager.Instance.ActiveVariants = activeVariants;
        }

        public override void RunDownloadingProcess(System.Action onSuccess, Action<Exception> onFail, Action<BelviniaFileDownloader> onStart)
        {
            // The callbacks are stored in fields because later steps, including the re-run after
            // the manifest loads, read them from there.
            OnDownloadingStart = onStart;
            onDownloadingDone = onSuccess;
            onDownloadingFail = onFail;

            // When the manifest bundle is already loaded, no request is made and the download goes
            // straight to PostDownloading.
            if (!AssetBundleManager.Instance.IsAssetBundleLoaded(platformManifest))
            {
                ResourcesService.Instance.GetByLabel<FileHandlerWithLocalContent>(
                    platformManifest,
                    APP_ID,
                    fhs =>
                        GetResourceSuccess(false, fhs)
                    , GetResourceFail, 200, false);
            }
            else
            {
                PostDownloading();
            }
        }

        protected override void GetResourceSuccess(bool useStreaming, FileHandlerWithLocalContent[] fhs)
        {
            foreach (FileHandlerWithLocalContent fh in fhs)
            {
                FileHandlerWithLocalContent item = fh;
                this.fileHandlers.Add(item);
                // A file needs updating by comparison with update_time, or with creation_time when
                // update_time has no value.
                item.NeedUpdate = FileManager.Instance.FileNeedUpdate(item.FileName,
                    item.update_time.HasValue == false ? item.creation_time : item.update_time);

                if (item.NeedUpdate)
                {
                    item.DownloadContent(useStreaming,
                        () =>
                        {
                            DownloadContentSuccess(item);
                        }, (ex) =>
                        {
                            DownloadContentFail(ex, item);
                        });
                }
                else
                {
                    // Up-to-date files are read from local storage under their label instead of
                    // being downloaded.
                    var data = FileManager.Instance.LoadFile(item.label);

                    LoadManifest(item.label, data);
                }
            }

            // The start callback fires at most once per call, after every needed download has been
            // started, and only if at least one handler needed an update.
            if (fhs.Any(b => b.NeedUpdate) && OnDownloadingStart != null)
            {
                OnDownloadingStart(this);
            }
        }

        protected override void DownloadContentSuccess(FileHandlerWithLocalContent fh)
        {
            LoadManifest(fh.label, fh.Content);
        }

        protected virtual void LoadManifest(string label, byte[] content)
        {
            AssetBundleLoadManifestOperation request = AssetBundleManager.Instance.LoadAssetBundleManifest(label, content);

            StartCoroutine(WaitToFinish(request, () =>
            {
                // Runs the downloading process again with the stored success and fail callbacks,
                // without the start callback.
                RunDownloadingProcess(onDownloadingDone, onDownloadingFail);
            }));
        }

        protected virtual IEnumerator WaitToFinish(IEnumerator request, Action onDone = null)
        {
            // A null request skips straight to onDone, so the continuation still runs.
            if (request != null)
            {
                yield return StartCoroutine(request);
            }

            if (onDone != null)
            {
                onDone();
            }
        }
    }
}
