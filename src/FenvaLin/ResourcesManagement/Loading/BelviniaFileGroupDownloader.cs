/*
 * Runs a list of BelviniaFileDownloader children side by side as one download. StartDownloaders
 * starts all of them with shared callbacks. OnDownloaderDone counts completions and calls the done
 * callback once every child has finished. The first reported failure aborts all children and is
 * reported once. downloadersDoneCount and downloadersStopped are the state these callbacks share,
 * and each StartDownloaders call resets both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.FileManagement;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaFileGroupDownloader : MonoBehaviour, IBelviniaDownloader
    {
        [Header("Base")]
        [SerializeField]
        protected bool downloadAtStart = false;

        [Header("Group")]
        [SerializeField]
        protected List<BelviniaFileDownloader> downloaders;
        protected int downloadersDoneCount;

        protected Action onDownloadersDone;
        protected Action<Exception> onDownloadersFailed;
        /// <summary>
        /// Set by StopDownloaders and cleared by StartDownloaders; while set, child failures are
        /// ignored.
        /// </summary>
        private bool downloadersStopped;

        /// <summary>
        /// Builds a new concatenated list on each read; a file listed by two children appears
        /// twice.
        /// </summary>
        public System.Collections.Generic.List<string> FilesToLoad
        {
            get
            {
                System.Collections.Generic.List<string> res = new System.Collections.Generic.List<string>();
                foreach (var item in downloaders)
                {
                    foreach (string file in item.FilesToLoad)
                    {
                        res.Add(file);
                    }
                }
                return res;
            }
        }
        public Action<BelviniaFileGroupDownloader> OnDownloadingStart { get; set; }

        /// <summary>
        /// True when any child, not every child, has a handler for each of its files.
        /// </summary>
        public bool HasAllFileHandlers
        {
            get
            {
                return downloaders.Any((fd) => { return fd.HasAllFileHandlers; });
            }
        }

        /// <summary>
        /// Plain mean of the children's fractions, not weighted by size: children at 0.5 and 1.0
        /// give 0.75.
        /// </summary>
        public float DownloadProgress
        {
            get
            {
                return downloaders.Sum((dw) => { return dw.DownloadProgress; }) / downloaders.Count;
            }
        }

        public long DownloadSize
        {
            get
            {
                return downloaders.Sum((dw) => { return dw.DownloadSize; });
            }
        }

        protected virtual void Start()
        {
            if (downloadAtStart)
            {
                StartDownloaders();
            }
        }

        /// <summary>
        /// The counter and flag are reset before any child starts. A child with nothing to request
        /// finishes, and calls OnDownloaderDone, inside its own RunDownloadingProcess call.
        /// </summary>
        public virtual void StartDownloaders(System.Action onSuccess = null, System.Action<System.Exception> onFail = null)
        {
            downloadersDoneCount = 0;
            downloadersStopped = false;
            onDownloadersDone = onSuccess;
            onDownloadersFailed = onFail;
            foreach (BelviniaFileDownloader downloader in downloaders)
            {
                downloader.RunDownloadingProcess(OnDownloaderDone, OnDownloaderFail,
                    (dw) => 
                    {
                        // Forwarded once for each child that reports a start, and only while
                        // HasAllFileHandlers holds.
                        if (HasAllFileHandlers && OnDownloadingStart != null)
                        {
                            OnDownloadingStart(this);
                        }
                    });
            }
        }

        public virtual void StopDownloaders()
        {
            // A stop asked for is no failure: the children's abort callbacks are not reported.
            downloadersStopped = true;
            // The flag is set before this loop because each child's Abort calls its fail callback,
            // which would otherwise enter OnDownloaderFail and StopDownloaders again.
            foreach (BelviniaFileDownloader downloader in downloaders)
            {
                downloader.Abort();
            }
        }

        protected void OnDownloaderDone()
        {
            downloadersDoneCount++;
            // Completes when the count equals the number of children: with three children, the
            // third call runs PostDownloading.
            if (downloaders.Count == downloadersDoneCount)
            {
                PostDownloading();
            }
        }

        protected void OnDownloaderFail(System.Exception ex)
        {
            // Checked first so that the Abort callbacks raised by StopDownloaders below, and
            // failures after a stop, are not reported again.
            if (downloadersStopped) return;
            Debug.LogError("[GroupDownloader] GetResourceFail: " + ex.Message);
            // A single failure stops every downloader and reports once through onDownloadersFailed.
            StopDownloaders();
            if (onDownloadersFailed != null) onDownloadersFailed(ex);
        }

        protected virtual void PostDownloading()
        {
            if (onDownloadersDone != null) onDownloadersDone();
        }

        /// <summary>
        /// Leaves downloadersStopped as it is. If the children were started here and not yet
        /// stopped, the first child's abort callback reaches OnDownloaderFail, which stops all
        /// children and reports "Download aborted!" once. The list is then emptied, so a later
        /// StartDownloaders starts nothing.
        /// </summary>
        public virtual void Abort()
        {
            foreach (var dw in downloaders)
            {
                dw.Abort();
            }
            downloaders.Clear();
            downloadersDoneCount = 0;
        }
    }
}
