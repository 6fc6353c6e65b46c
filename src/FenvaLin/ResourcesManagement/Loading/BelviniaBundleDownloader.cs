/*
 * Extends the file downloader for asset bundles. Before downloading, it adds every dependency
 * bundle to the file list. It turns each file name into a per-platform label for the request, and
 * turns returned labels and file names back before saving. Streamed content is saved fragment by
 * fragment through FileManager. Update runs two countdowns: one restarts the whole process when
 * nothing has progressed, and one reloads StartScene when no file finishes soon after a content
 * callback. Once every label is done, the optional Loader is started.
 */
using System;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement.Handlers;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleDownloader : BelviniaFileDownloader
    {
        [Header("Bundle")]
        [SerializeField]
        protected bool autoDestroy = false;

        [SerializeField]
        protected BelviniaBundleBaseLoader Loader;

        bool backFromPause = false;
        /// <summary>
        /// Seconds left before Retry is called while DownloadProgress is still zero or less; zero
        /// or below means the countdown is off.
        /// </summary>
        float retryTimer = -1;
        /// <summary>
        /// Seconds left before StartScene is reloaded; each content success arms it, and
        /// OnFileLoaded and PostDownloading switch it off.
        /// </summary>
        float restartTimer = -1;

        /// <summary>
        /// Replaces the base version instead of calling it. It stores the three callbacks, stops
        /// when the platform manifest is not loaded, and arms the retry countdown before
        /// DownloadFiles. Retry reaches this override through the virtual call, so each retry arms
        /// the countdown again at 15 seconds.
        /// </summary>
        public override void RunDownloadingProcess(Action onSuccess, Action<Exception> onFail, Action<BelviniaFileDownloader> onStart)
        {
            OnDownloadingStart = onStart;

            onDownloadingDone = onSuccess;
            onDownloadingFail = onFail;

            if (!Utility.IsPlatformManifestLoaded())
            {
                // The return comes before the retry countdown is armed, so this failure starts no
                // retry countdown of its own.
                if (onFail != null) onFail(new Exception("Platform manifest is not loaded!"));
                return;
            }

            retryTimer = 15;

            DownloadFiles();
        }

        // To handle pause and retry issue
        void OnApplicationFocus(bool focusStatus)
        {
            backFromPause = true;
        }
        void OnApplicationPause(bool pauseStatus)
        {
            backFromPause = true;
        }

        void Update()
        {
            // Skips exactly one Update after a focus or pause change, so that frame's
            // unscaledDeltaTime is taken off neither countdown.
            if (backFromPause)
            {
                backFromPause = false;
                return;
            }

            // Counts down only while no progress has been reported. The first frame with progress,
            // or a value already at or below zero, sets it to -1 until the next run. For example,
            // with progress stuck at 0 for 15 seconds, the value drops below zero and Retry starts
            // over.
            if (retryTimer > 0 && DownloadProgress <= 0)
            {
                retryTimer -= Time.unscaledDeltaTime;
                if (retryTimer < 0 && DownloadProgress <= 0)
                {
                    Retry();
                }
            }
            else retryTimer = -1;

            // Runs regardless of progress. If neither OnFileLoaded nor PostDownloading clears it
            // within 20 seconds of the last content success, StartScene is loaded.
            if (restartTimer > 0)
            {
                restartTimer -= Time.unscaledDeltaTime;
                if (restartTimer < 0)
                {
                    SceneRedirector.LoadScene("StartScene", null);
                }
            }
        }

        /// <summary>
        /// Expands filesToLoad with the dependencies of every listed bundle, then runs the base
        /// per-label chain, so dependency bundles are requested after the listed files.
        /// </summary>
        protected override void DownloadFiles()
        {
            List<string> assemblyFiles = new List<string>();

            foreach (string f in filesToLoad)
            {
                AssetBundleManager.Instance.GetAssetBundleDependencies(f, ref assemblyFiles);
            }

            foreach (string af in assemblyFiles)
            {
                // New names go into filesToLoad itself, so a Retry sees the expanded list; the
                // Contains check keeps a second expansion from adding duplicates.
                if (!filesToLoad.Contains(af))
                {
                    filesToLoad.Add(af);
                }
            }

            fileLoadedCount = 0;
            DownloadNextFile();
        }

        public void SetAutoDestroy()
        {
            autoDestroy = true;
        }

        /// <summary>
        /// Turns each returned label back into file form before the base class stores the handlers
        /// and checks them for updates; for example, "maps-iOS_sd" becomes "maps.sd".
        /// </summary>
        protected override void GetResourceSuccess(bool useStreaming, FileHandlerWithLocalContent[] fhs)
        {
            foreach (FileHandlerWithLocalContent item in fhs)
            {
                item.label = ParsePlatformResourceToFile(item.label);
            }

            base.GetResourceSuccess(useStreaming, fhs);
        }

        protected override void DownloadContentSuccess(Handlers.FileHandlerWithLocalContent fh)
        {
            restartTimer = 20; // If downloading won't be complete in 20 seconds, we need to restart

            string fileName = ParsePlatformResourceToFile(fh.FileName);

            if (fh.UseStreaming)
            {
                var fragments = fh.GetStreamedFragments();
                bool completed = fh.IsStreamingFinished;

                if (fragments != null)
                {
                    // The returned offset is kept on the handler so the next call continues from
                    // it; the timestamp is update_time when set, else creation_time.
                    fh.offset = FileManagement.FileManager.Instance.SaveStreamedFile(fileName, fh.update_time.HasValue ? fh.update_time : fh.creation_time, fragments, fh.offset, completed);
                }

                // Reset offset once streaming is finished
                if (completed)
                {
                    fh.offset = 0;
                    // Only a finished stream counts as loaded; earlier calls only save fragments
                    // and arm the restart countdown again.
                    OnFileLoaded();
                }
            }
            else
            {
                // Unlike the base class, null Content neither saves nor requests the file again,
                // and OnFileLoaded is not called, so the restart countdown armed above keeps
                // running.
                if (fh.Content != null)
                {
                    FileManagement.FileManager.Instance.SaveFile(fileName, fh.update_time.HasValue ? fh.update_time : fh.creation_time, fh.Content, false);

                    OnFileLoaded();
                }
            }
        }

        /// <summary>
        /// The base invokes onDownloadingDone first. The Loader then starts if it is assigned and
        /// not destroyed, as Unity's object truth test checks. Both countdowns are switched off
        /// last.
        /// </summary>
        protected override void PostDownloading()
        {
            base.PostDownloading();

            if (Loader)
            {
                Loader.StartLoading();
            }

            retryTimer = -1;
            restartTimer = -1;
        }

        /// <summary>
        /// Builds the request label in three steps. With platform "iOS", "maps.sd" is passed
        /// through the variant remap, becomes "maps-iOS.sd", and then "maps-iOS_sd". When the list
        /// is done, or static data need not be checked, it goes straight to PostDownloading.
        /// </summary>
        protected override void DownloadNextFile()
        {
            if (fileLoadedCount < filesToLoad.Count && Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA)
            {
                string file = filesToLoad[fileLoadedCount];

                file = AssetBundleManager.Instance.RemapVariantName(file);

                file = ParseFileToPlatformResource(file);

                if (file.EndsWith(".hd"))
                {
                    file = file.Replace(".hd", "_hd");
                }
                else if (file.EndsWith(".sd"))
                {
                    file = file.Replace(".sd", "_sd");
                }

                Belvinia.Services.ResourcesService.Instance.GetByLabel<FileHandlerWithLocalContent>(file, APP_ID,
                    fhs => { GetResourceSuccess(false, fhs); },
                    GetResourceFail, 200, false);
            }
            else
            {
                PostDownloading();
            }
        }

        protected override void OnFileLoaded()
        {
            // On general healthy file loaded, disable retry
            retryTimer = -1;
            // Both countdowns are cleared before the base class requests the next label; only a
            // later content success arms the restart countdown again.
            restartTimer = -1;
            base.OnFileLoaded();
        }

        /// <summary>
        /// Inserts the platform ending after the part before the first dot and keeps the rest. With
        /// platform "iOS", "maps.sd" gives "maps-iOS.sd", while "maps-iOS.sd" comes back unchanged.
        /// </summary>
        protected virtual string ParseFileToPlatformResource(string fileName)
        {
            string[] parsedFileName = fileName.Split(new char[] { '.' });
            if (!parsedFileName[0].EndsWith(GetPlatformFileEnding()))
            {
                fileName = parsedFileName[0] + GetPlatformFileEnding();
                for (int i = 1; i < parsedFileName.Length; i++)
                {
                    fileName += "." + parsedFileName[i];
                }
            }
            return fileName;
        }
        protected virtual string ParsePlatformResourceToFile(string platformResourceName)
        {
            // Turns a trailing "_hd"/"_sd" back into ".hd"/".sd", which undoes that rewrite;
            // otherwise drops everything from the first underscore on, which also cuts any name
            // that has its own underscore.
            if (platformResourceName.EndsWith("_hd") || platformResourceName.EndsWith("_sd"))
                platformResourceName = platformResourceName.Substring(0, platformResourceName.Length - 3) + "." + platformResourceName.Substring(platformResourceName.Length - 2);
            else
                platformResourceName = platformResourceName.Split(new char[] { '_' })[0];
            string[] parsedResourceName = platformResourceName.Split(new char[] { '.' });
            // Inverse of ParseFileToPlatformResource. For example, with platform "iOS",
            // "maps-iOS_sd" becomes "maps-iOS.sd" and then "maps.sd".
            if (parsedResourceName[0].EndsWith(GetPlatformFileEnding()))
            {
                platformResourceName = parsedResourceName[0].Remove(parsedResourceName[0].Length - GetPlatformFileEnding().Length);
                for (int i = 1; i < parsedResourceName.Length; i++)
                {
                    platformResourceName += "." + parsedResourceName[i];
                }
            }
            return platformResourceName;
        }
        /// <summary>
        /// Both parse methods add or strip this same ending, so they undo each other only while
        /// Utility.GetPlatformName returns the same name.
        /// </summary>
        protected string GetPlatformFileEnding()
        {
            // Add platform extension
            return "-" + Utility.GetPlatformName();
        }
    }
}
