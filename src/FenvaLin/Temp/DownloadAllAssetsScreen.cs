/*
 * Starts a BelviniaFileDownloader and drives a DownloadWindowScript from its callbacks. The window
 * opens when the downloader reports that it has started and closes when downloading finishes. Its
 * abort button calls Abort on the downloader.
 */
using System;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.UI;
using UnityEngine;

namespace FenvaLin.Temp
{
    public class DownloadAllAssetsScreen : MonoBehaviour
    {
        public BelviniaFileDownloader downloader;
        public DownloadWindowScript window;

        public void StartDownloading()
        {
            Debug.Log("StartDownloading");

            downloader.RunDownloadingProcess(DownloadingFinished, DownloadingFailed, DownloadingStarted);
        }

        private void DownloadingFinished()
        {
            Debug.Log("DownloadingFinished");

            window.HideWindow();
        }

        private void DownloadingFailed(Exception ex)
        {
            // Failure is only logged; the window is not hidden here.
            Debug.LogError("DownloadingFailed. ex: " + ex.Message);
        }

        private void DownloadingStarted(BelviniaFileDownloader downloader)
        {
            Debug.Log("DownloadingStarted. dwnlr: " + downloader);

            window.ShowWindow(downloader, DownloadingAborted, DownloadWindowScript.ButtonVisibility.NeededDownloadMode);
        }

        private void DownloadingAborted()
        {
            Debug.Log("DownloadingAborted");

            downloader.Abort();
        }
    }
}
