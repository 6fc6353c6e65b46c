/*
 * Decides after download whether static data must be fetched again. For each handler it decodes
 * the file text and compares it, and a saved asset version, with values stored in PlayerPrefs.
 * When both match, Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA becomes false, which makes the
 * downloaders' DownloadNextFile skip their requests. Each handler's text is stored in
 * NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_DOWNLOADED_VALUE, so with several handlers the last one's
 * text remains.
 */
using System;
using System.Text;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaFileVersionCheckFileDownloader : BelviniaFileDownloader
    {
        public BelviniaFileVersionCheckFileDownloader()
        {
        }

        protected override void PostDownloading()
        {
            foreach (Handlers.FileHandlerWithLocalContent fileHandler in fileHandlers)
            {
                // Text comes from fresh Content, else from LocalContent, else stays empty; bytes
                // are decoded as ASCII.
                string fileContent = string.Empty;
                if (fileHandler.HasContent)
                {
                    fileContent = Encoding.ASCII.GetString(fileHandler.Content);
                }
                else
                {
                    byte[] localContent = fileHandler.LocalContent;
                    if (localContent != null)
                    {
                        fileContent = Encoding.ASCII.GetString(localContent);
                    }
                }

                // Read the already saved version string
                string savedFileString = PlayerPrefs.HasKey("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY") ? PlayerPrefs.GetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY") : "error_no_version";

                // Chech asset bundle number version - in order to know when to redownload new asset bundles
                string savedAssetVersion = PlayerPrefs.HasKey("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY") ? PlayerPrefs.GetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY") : "error_no_version";

                // Compare in order to define if we need to redownload static data
                if (savedFileString.Equals(fileContent))
                {
                    // Both checks must pass to clear the flag. An absent key reads as
                    // "error_no_version" and fails unless the compared value is that same text.
                    // Nothing here writes these keys.
                    if (savedAssetVersion.Equals(200.ToString()))
                    {
                        Debug.Log("Skipping checking for static data updates (to redownload)! (Check FilesVersionNumber resource on Belvinia)");
                        // Nothing here sets it back to true; the downloaders' DownloadNextFile
                        // then goes straight to PostDownloading.
                        Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = false;
                    }
                }

                Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_DOWNLOADED_VALUE = fileContent;
            }
            // The done callback runs only after the flag and stored text are updated, so the
            // listener sees the outcome.
            base.PostDownloading();
        }
    }
}
