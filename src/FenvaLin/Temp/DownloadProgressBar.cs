/*
 * Every frame, copies the downloader's total size, formatted by Helpers.FormatFileSize, into the
 * label and its progress into the slider.
 */
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.Temp
{
    public class DownloadProgressBar : MonoBehaviour
    {
        public BelviniaFileDownloader downloader;
        public Text text;
        public Slider slider;

        void Update()
        {
            text.text = "Downloading " + Helpers.FormatFileSize(downloader.DownloadSize);
            slider.value = downloader.DownloadProgress;
        }
    }
}
