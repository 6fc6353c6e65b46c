//////////////////////////////////////////////////////////////////
//////////////////////PUBLIC CLASSES//////////////////////////////
//////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Loaders.Behaviours;
using UnityEngine;

namespace FenvaLin.Loaders
{
    /// <summary>
    /// Runs its list of loading steps one after another, each as a nested coroutine, and reports
    /// progress across all of them.
    /// </summary>
    public class Loader : MonoBehaviour
    {
        [Header("Loader")]
        [SerializeField] protected bool beginLoadingAtStart;
        /// <summary>
        /// The order of this list is the loading order.
        /// </summary>
        [SerializeField] protected List<LoadingBehaviour> loadingBehaviours;
        /// <summary>
        /// Kept so that OnLoadFail can stop the whole sequence.
        /// </summary>
        protected Coroutine loadingProcess;

        //////////////////////////////////////////////////////////////////
        //////////////////////PUBLIC METHODS//////////////////////////////
        //////////////////////////////////////////////////////////////////

        public LoadingBehaviour CurrentBehavior
        {
            // Returns the first step with progress 0, or null if there is none, because the
            // exception First throws when nothing matches is caught. Example: progress values 1,
            // 1, 0, 0 give the third step.
            get
            {
                LoadingBehaviour currentBehaviour = null;
                try { currentBehaviour = loadingBehaviours.First(lb => lb.LoadingProgress == 0f); }
                catch (InvalidOperationException) { }
                catch (InvalidCastException) { }
                return currentBehaviour;
            }
        }

        /// <summary>
        /// Returns the last step with progress 1, or null if there is none. Example: progress
        /// values 1, 1, 0 give the second step.
        /// </summary>
        public LoadingBehaviour PreviousBehavior => loadingBehaviours.LastOrDefault(lb => lb.LoadingProgress == 1f);

        /// <summary>
        /// The average of all step progress values. Example: 2 of 4 steps ready gives 2 / 4 = 0.5.
        /// An empty list divides 0 by 0 in floating point, which gives NaN.
        /// </summary>
        public float ProcessProgress => loadingBehaviours.Sum(lb => lb.LoadingProgress) / TotalBehaviours;

        public int TotalBehaviours => loadingBehaviours.Count;

        //////////////////////////////////////////////////////////////////
        //////////////////////MONOBEHAVIOUR///////////////////////////////
        //////////////////////////////////////////////////////////////////

        void Start()
        {
            // When the flag is off, a caller has to invoke RunLoadingProcess.
            if (beginLoadingAtStart) RunLoadingProcess();
        }   

        //////////////////////////////////////////////////////////////////
        //////////////////////PUBLIC METHODS//////////////////////////////
        //////////////////////////////////////////////////////////////////

        public virtual void RunLoadingProcess()
        {
            // Calling this again starts another sequence and overwrites the stored handle.
            loadingProcess = StartCoroutine(LoadingProcess());
        }

        protected virtual IEnumerator LoadingProcess()
        {
            foreach(LoadingBehaviour loader in loadingBehaviours)
            {
                StartNewLoading(loader);
                // Yielding on the nested coroutine waits until that step's coroutine ends, so
                // steps run strictly in order. StartNewLoading is the hook called just before each
                // one.
                yield return StartCoroutine(loader.LoadingProcess(OnLoadSuccess, OnLoadFail));
            }
            // Reached only after every step's coroutine has ended and OnLoadFail has not stopped
            // the sequence.
            OnLoadingDone();
        }

        /// <summary>
        /// Empty hook that subclasses can override.
        /// </summary>
        protected virtual void StartNewLoading(LoadingBehaviour loader) {}

        protected virtual void OnLoadSuccess(LoadingBehaviour loading) {}

        protected virtual void OnLoadFail(LoadingBehaviour loading, Exception ex)
        {
            Debug.LogError(string.Format("[Loader] Loading failed at: {0}\nException: {1}", loading.LoadingProcessName, ex.Message));
            Debug.LogError(string.Format("[Loader] Abort loading process..."));
            // Stops the outer sequence, so no later step is started and OnLoadingDone is not
            // called.
            StopCoroutine(loadingProcess);
        }

        protected virtual void OnLoadingDone() {}
    }
}
