//////////////////////////////////////////////////////////////////
//////////////////////PUBLIC CLASSES//////////////////////////////
//////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using UnityEngine;

namespace FenvaLin.Loaders.Behaviours
{
    /// <summary>
    /// Base step used by Loader. Its coroutine calls PreProcess first and PostProcess last, and it
    /// reports progress as exactly 0 or 1 depending on isReady. Subclasses override LoadingProcess
    /// and wait on their own flags between those two calls.
    /// </summary>
    public class LoadingBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Loader prints this name in its failure log.
        /// </summary>
        [Header("Behaviour Info")] public string LoadingProcessName;
        public string DisplayableDescriptionLocalizationID;
        /// <summary>
        /// Drives LoadingProgress. Loader treats progress 0 as the current step and progress 1 as a
        /// finished one.
        /// </summary>
        [SerializeField] protected bool isReady;
        
        //////////////////////////////////////////////////////////////////
        //////////////////////PUBLIC METHODS//////////////////////////////
        //////////////////////////////////////////////////////////////////

        public virtual float LoadingProgress => isReady ? 1 : 0;

        public virtual IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);
            yield return null;
            PostProcess();
        }

        //////////////////////////////////////////////////////////////////
        /////////////////////PROTECTED METHODS/////////////////////////////
        //////////////////////////////////////////////////////////////////

        #region Protected methods

        protected System.Action<LoadingBehaviour>               onProcessSuccess;
        /// <summary>
        /// PreProcess stores both callbacks so later async callbacks can report back to whoever
        /// started the step.
        /// </summary>
        protected System.Action<LoadingBehaviour, Exception>    onProcessFail;

        protected virtual void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            // Resetting isReady puts the step back to progress 0, which makes it Loader's
            // CurrentBehavior again.
            isReady = false;
            onProcessSuccess = onSuccess;
            onProcessFail = onFail;
        }

        protected virtual void PostProcess()
        {
            isReady = true;
            // Success is reported only after isReady is true, so a handler that reads
            // LoadingProgress sees 1.
            if(onProcessSuccess != null) onProcessSuccess(this);
        }
        
        protected virtual void OnProcessFailed(Exception ex)
        {
            // Stops any coroutine this component started under the name LoadingProcess, then
            // passes the step and exception to the stored fail callback.
            StopCoroutine("LoadingProcess");
            if (onProcessFail != null) onProcessFail(this, ex);
        }

        #endregion //Protected methods
    }
}
