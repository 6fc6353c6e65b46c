//////////////////////////////////////////////////////////////////
//////////////////////PUBLIC CLASSES//////////////////////////////
//////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;

namespace FenvaLin.Loaders.Behaviours
{
    /// <summary>
    /// Loading step that starts a group of file downloaders and waits until they report success.
    /// </summary>
    public class FilesLoading : LoadingBehaviour
    {
        /// <summary>
        /// Must be assigned in the inspector; without it the step fails immediately.
        /// </summary>
        [Header("Files")] public BelviniaFileGroupDownloader groupDownloader;

        [SerializeField] protected bool isLoaded;

        //////////////////////////////////////////////////////////////////
        //////////////////////PUBLIC METHODS//////////////////////////////
        //////////////////////////////////////////////////////////////////

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            // Unity's bool conversion on the object is false both for null and for a destroyed
            // object, so either case takes the failure branch.
            if (groupDownloader)
                groupDownloader.StartDownloaders(OnDownloadSuccess, OnProcessFailed);
            else
            {
                OnProcessFailed(new Exception("groupDownloader is not assigned!"));
                // Ends this coroutine after reporting the failure, so the wait loop and
                // PostProcess never run.
                yield break;
            }
            while (!isLoaded) yield return null;

            PostProcess();
        }
        
        //////////////////////////////////////////////////////////////////
        /////////////////////PROTECTED METHODS/////////////////////////////
        //////////////////////////////////////////////////////////////////

        protected override void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            isLoaded = false;
        }

        /// <summary>
        /// Only success sets isLoaded; downloader failures go straight to OnProcessFailed in the
        /// base class.
        /// </summary>
        private void OnDownloadSuccess() => isLoaded = true;

        /// <summary>
        /// Stops the downloaders and starts them again with the same callbacks. isLoaded is not
        /// reset here, so a coroutine still waiting on it finishes when the restarted downloaders
        /// succeed.
        /// </summary>
        public void Retry() {
            groupDownloader.StopDownloaders ();
            groupDownloader.StartDownloaders (OnDownloadSuccess, OnProcessFailed);
        }
    }
}
