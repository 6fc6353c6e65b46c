/*
 * Requests every file the resources service holds for the current platform, records each file name
 * once in the inherited filesToLoad list, and passes the handlers to the inherited
 * GetResourceSuccess to continue downloading. RunDownloadingProcess stores the three callbacks
 * before making the request, so both result paths can reach them.
 */
using System;
using UnityEngine;
using FenvaLin.ResourcesManagement.Handlers;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaAllBundleDownloader : BelviniaBundleDownloader
    {
        public override void RunDownloadingProcess(Action onSuccess, Action<Exception> onFail, Action<BelviniaFileDownloader> onStart)
        {
            OnDownloadingStart = onStart;
            onDownloadingDone = onSuccess;
            onDownloadingFail = onFail;

            GetAllAssetBundles();
        }

        protected virtual void GetAllAssetBundles()
        {
            Belvinia.Criteria criteria = new Belvinia.Criteria();
            criteria.Searches.Add("Platform", Utility.GetPlatformName());
            Belvinia.Services.ResourcesService.Instance.Get<FileHandlerWithLocalContent>(
                criteria,
                OnReceiveFilesSuccess,
                OnReceiveFilesFail,
                true,
                200,
                false);
        }

        protected virtual void OnReceiveFilesSuccess(FileHandlerWithLocalContent[] fhs)
        {
            foreach (FileHandlerWithLocalContent fh in fhs)
            {
                // Skipping names already present keeps filesToLoad free of duplicates even when
                // the service returns the same file twice.
                if (!filesToLoad.Contains(fh.FileName))
                {
                    filesToLoad.Add(fh.FileName);
                }
            }

            GetResourceSuccess(true, fhs);
        }

        protected virtual void OnReceiveFilesFail(Exception ex)
        {
            onDownloadingFail?.Invoke(ex);
        }
    }
}
