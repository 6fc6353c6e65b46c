/*
 * Downloads a list of labelled resources one label at a time. Each label is requested from the
 * resources service, every returned handler that is out of date is downloaded and saved through
 * FileManager, and the next label is requested only after all handlers of the current one have
 * loaded. fileLoadedCount indexes filesToLoad, batchFilesLeft counts the current label's
 * outstanding handlers, and fileHandlers collects every handler for progress and for subclasses.
 * The chain runs RunDownloadingProcess, DownloadFiles, DownloadNextFile, GetResourceSuccess,
 * DownloadContentSuccess and OnFileLoaded, then returns to DownloadNextFile. It ends in
 * PostDownloading, which calls the done callback.
 */
using Belvinia.Runtime;
using Belvinia.Services;
using Belvinia.Transports.Api.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.FileManagement;
using FenvaLin.ResourcesManagement.Handlers;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaFileDownloader : MonoBehaviour, IBelviniaDownloader
    {
        protected const string APP_ID = "YOUR_APP_ID";

        [Header("Base")]
        [SerializeField]
        protected bool downloadAtStart = false;

        [SerializeField]
        protected List<string> filesToLoad = new List<string>();
        protected List<FileHandlerWithLocalContent> fileHandlers = new List<FileHandlerWithLocalContent>();

        /// <summary>
        /// Position in filesToLoad of the label being downloaded; reaching filesToLoad.Count ends
        /// the chain.
        /// </summary>
        protected int fileLoadedCount = 0;
        /// <summary>
        /// Handlers of the last listed label that have not loaded yet; the label counts as loaded
        /// when this reaches zero.
        /// </summary>
        private int batchFilesLeft = 0;
        protected Action onDownloadingDone;
        protected Action<Exception> onDownloadingFail;

        private DownloadAssetsModalController _DownloadAssetsModal;

        public System.Collections.Generic.List<string> FilesToLoad
        {
            get
            {
                return filesToLoad;
            }
        }
        /// <summary>
        /// Compares counts only. It holds, for example, right after a run that skipped checking
        /// static data, or when each label returned exactly one handler.
        /// </summary>
        public bool HasAllFileHandlers
        {
            get
            {
                return fileHandlers.Count == filesToLoad.Count;
            }
        }

        public Action<BelviniaFileDownloader> OnDownloadingStart { get; set; }
        public Action OnDownloadingDone { get { return onDownloadingDone; } }
        public Action<Exception> OnDownloadingFail { get { return onDownloadingFail; } }

        /// <summary>
        /// Reflects only the most recently added handler and treats its DownloadProgress as a
        /// percentage. At 50 percent of 2000 bytes: 50 * 2000 / 100 = 1000, divided by DownloadSize
        /// 2000, gives 0.5.
        /// </summary>
        public float DownloadProgress
        {
            get
            {
                int count = fileHandlers.Count;
                if (count > 0)
                {
                    var fileHandler = fileHandlers[count - 1];
                    return (float)((fileHandler.DownloadProgress * fileHandler.Size / 100d)) / DownloadSize;
                }
                return 0;
            }
        }

        /// <summary>
        /// Size of the most recently added handler only, not a total over all files.
        /// </summary>
        public long DownloadSize
        {
            get
            {
                int count = fileHandlers.Count;
                if (count > 0)
                {
                    return fileHandlers[count - 1].Size;
                }
                return 0;
            }
        }

        /// <summary>
        /// Integer division truncates. For 1536, 1536 / 1024 = 1 is not below 1, but 1536 / 1048576
        /// = 0 is, so the result is "1 KB"; 5000000 gives "4 MB".
        /// </summary>
        public static string FormatFileSize(long size)
        {
            if (size / (1024) < 1) return size + " B";
            if (size / (1024 * 1024) < 1) return (size / 1024) + " KB";
            if (size / (1024 * 1024 * 1024) < 1) return (size / (1024 * 1024)) + " MB";
            return (size / (1024 * 1024 * 1024)) + " GB";
        }

        /// <summary>
        /// Looked up by name on first use and cached. While ModalManager.Instance or the modal is
        /// absent, the lookup is tried again on each access and null is returned.
        /// </summary>
        private DownloadAssetsModalController DownloadAssetsModal
        {
            get
            {
                if (_DownloadAssetsModal == null && ModalManager.Instance != null)
                {
                    _DownloadAssetsModal = ModalManager.Instance.GetModal<DownloadAssetsModalController>("DownloadAssetsModal");
                }
                return _DownloadAssetsModal;
            }
        }

        protected virtual void Start()
        {
            if (downloadAtStart)
            {
                RunDownloadingProcess();
            }
        }

        public virtual void RunDownloadingProcess()
        {
            RunDownloadingProcess(null, null);
        }

        public virtual void RunDownloadingProcess(System.Action onSuccess, System.Action<System.Exception> onFail)
        {
            RunDownloadingProcess(onSuccess, onFail, null);
        }

        /// <summary>
        /// Starts a fresh run by replacing fileHandlers. When static data need not be checked, one
        /// handler holding only its label is created per listed file, so PostDownloading overrides
        /// still get a handler for each label without any request.
        /// </summary>
        public virtual void RunDownloadingProcess(Action onSuccess, Action<Exception> onFail, Action<BelviniaFileDownloader> onStart)
        {
            fileHandlers = new List<FileHandlerWithLocalContent>();
            OnDownloadingStart = onStart;

            // Should we redownload all static data (and ignore cached files)
            if (!Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA)
            {
                for (int i = 0; i < filesToLoad.Count; i++)
                {
                    FileHandlerWithLocalContent fileHandler = new FileHandlerWithLocalContent();
                    fileHandler.label = filesToLoad[i];

                    fileHandlers.Add(fileHandler);
                }
            }

            // The callbacks are stored before DownloadFiles because, when nothing is to be
            // requested, the chain reaches PostDownloading and onDownloadingDone synchronously
            // inside that call.
            onDownloadingDone = onSuccess;
            onDownloadingFail = onFail;

            DownloadFiles();
        }

        /// <summary>
        /// Stops every handler's download, forgets the handlers and rewinds the index, then reports
        /// "Download aborted!" through onDownloadingFail; the group downloader filters this
        /// callback.
        /// </summary>
        public virtual void Abort()
        {
            foreach (var fileHandler in fileHandlers)
            {
                fileHandler.AbortDownload();
            }
            fileHandlers.Clear();
            fileLoadedCount = 0;

            if (onDownloadingFail != null) onDownloadingFail(new Exception("Download aborted!"));
        }

        /// <summary>
        /// Reruns with the stored callbacks through the virtual overload, so subclass overrides of
        /// RunDownloadingProcess apply.
        /// </summary>
        public virtual void Retry()
        {
            RunDownloadingProcess(onDownloadingDone, onDownloadingFail, OnDownloadingStart);
        }

        public virtual void SetFilesToDownload(List<string> fileList)
        {
            // Keeps the caller's list itself, not a copy, so changes made on either side are
            // shared, such as the dependency names the bundle downloader appends.
            filesToLoad = fileList;
        }

        protected virtual void DownloadFiles()
        {
            fileLoadedCount = 0;

            DownloadNextFile();
        }

        /// <summary>
        /// Handles the handlers returned for one label. Sizes of out-of-date handlers are summed in
        /// order, and a download starts only while the running total is below the free disk space.
        /// With 100 MB free and needs of 60 MB and 50 MB, the first starts, the second (total 110
        /// MB) does not, and OnNoFreeSpaceOnDevice receives 110 MB and 100 MB.
        /// </summary>
        protected virtual void GetResourceSuccess(bool useStreaming, FileHandlerWithLocalContent[] fhs)
        {
            bool enoughSpace = false;
            ulong tempNeededSize = 0;
            ulong availableSize = Helpers.GetAvailableDiskSpace();
            // Set before the loop because OnFileLoaded can run inside it for handlers that are
            // already current. With an empty array, no OnFileLoaded call happens and the index
            // stays on this label.
            batchFilesLeft = fhs.Length;
            for (int i = 0; i < fhs.Length; i++)
            {
                var fileHandler = fhs[i];

                fileHandlers.Add(fileHandler);
                if (DownloadAssetsModal != null)
                {
                    DownloadAssetsModal.SetDownloader(this);
                }

                fileHandler.UseStreaming = useStreaming;
                // FileManager judges this from the file name and update_time, or creation_time
                // when update_time is unset.
                fileHandler.NeedUpdate = FileManagement.FileManager.Instance.FileNeedUpdate(fileHandler.FileName, fileHandler.update_time.HasValue ? fileHandler.update_time : fileHandler.creation_time);
                if (fileHandler.NeedUpdate)
                {
                    tempNeededSize += (ulong)fileHandler.Size;

                    if (tempNeededSize < availableSize)
                    {
                        fileHandler.DownloadContent(useStreaming, 
                            () => 
                            {
                                DownloadContentSuccess(fileHandler);
                            },
                            (ex) =>
                            {
                                DownloadContentFail(ex, fileHandler);
                            });
                    }
                    else
                    {
                        // Handlers skipped here never call OnFileLoaded, so batchFilesLeft stays
                        // above zero and the chain does not move to the next label.
                        enoughSpace = true;
                    }
                }
                else
                {
                    // A file that is already current counts as loaded right away.
                    OnFileLoaded();
                }
            }

            // The start events fire only when nothing was skipped for space and at least one
            // handler needs an update, so a label whose files are all current raises neither.
            if (enoughSpace)
            {
                Debug.LogError("No space left on disk");
                if (BelviniaManager.Instance.OnNoFreeSpaceOnDevice != null)
                {
                    BelviniaManager.Instance.OnNoFreeSpaceOnDevice(tempNeededSize, availableSize);
                }
            }
            else if (fhs.Any((item) => { return item.NeedUpdate; }))
            {
                // Only triggered when downloading of any content begins
                if (BelviniaManager.Instance.OnDownloadStarted != null)
                {
                    BelviniaManager.Instance.OnDownloadStarted(this);
                }
                if (OnDownloadingStart != null)
                {
                    OnDownloadingStart(this);
                }
            }
        }

        /// <summary>
        /// Only logs: no fail callback runs and no further label is requested.
        /// </summary>
        protected virtual void GetResourceFail(System.Exception ex)
        {
            Debug.LogError("[BelviniaFileDownloader] GetResourceFail: " + ex.Message);
        }

        /// <summary>
        /// Saves received content and counts the handler as loaded. When Content is null, the
        /// handler goes back through GetResourceSuccess, which checks it again and, if still out of
        /// date, downloads it again without streaming.
        /// </summary>
        protected virtual void DownloadContentSuccess(Handlers.FileHandlerWithLocalContent fh)
        {
            if (fh == null)
            {
                Debug.LogError("Downloaded empty file!!!!");
                return;
            }
            string fileName = fh.FileName;

            if (fh.Content != null)
            {
                FileManagement.FileManager.Instance.SaveFile(fileName, fh.update_time.HasValue ? fh.update_time : fh.creation_time, fh.Content, false);
                OnFileLoaded();
            }
            else
            {
                Debug.LogError("REDOWNLOADING FILE " + fh.FileName);
                GetResourceSuccess(false, new FileHandlerWithLocalContent[1]{ fh });
            }
        }

        /// <summary>
        /// Logs and forwards the error; the index does not advance, so the chain does not move past
        /// this label.
        /// </summary>
        protected virtual void DownloadContentFail(Exception ex, Handlers.FileHandlerWithLocalContent fh)
        {
            Debug.LogError("[BelviniaFileDownloader] DownloadContentFail: " + ex.Message);
            if (onDownloadingFail != null) onDownloadingFail(ex);
        }
        protected virtual void OnFileLoaded()
        {
            // Counts by file-list position: a label that returns several handlers moves the index
            // once, when the last of them has loaded.
            if (--batchFilesLeft > 0) return;
            // For example, a label returning three handlers sets batchFilesLeft to 3. The first
            // two calls leave 2 and 1 and return; the third reaches 0 and requests the next label.
            fileLoadedCount++;
            DownloadNextFile();
        }
        protected virtual void PostDownloading()
        {
            // Runs whenever the chain ends, including at once when static data need not be
            // checked.
            if (onDownloadingDone != null) onDownloadingDone();
        }

        protected virtual void DownloadNextFile()
        {
            if (fileLoadedCount < filesToLoad.Count && Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA)
            {
                string file = filesToLoad[fileLoadedCount];

                // The request is never streamed: the success lambda passes false as useStreaming.
                Belvinia.Services.ResourcesService.Instance.GetByLabel<FileHandlerWithLocalContent>(file, APP_ID,
                    fhs => { GetResourceSuccess(false, fhs); },
                    GetResourceFail, 200, false);
            }
            else
            {
                PostDownloading(); // Callback
            }
        }
    }
}
