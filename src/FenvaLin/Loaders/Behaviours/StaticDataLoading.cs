//////////////////////////////////////////////////////////////////
//////////////////////PUBLIC CLASSES//////////////////////////////
//////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using FenvaLin.ResourcesManagement;

namespace FenvaLin.Loaders.Behaviours
{
    /// <summary>
    /// Loading step that calls GameDataManager.Load, waits one frame and then marks itself ready.
    /// </summary>
    public class StaticDataLoading : LoadingBehaviour
    {
        //////////////////////////////////////////////////////////////////
        //////////////////////PUBLIC METHODS//////////////////////////////
        //////////////////////////////////////////////////////////////////

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            // PreProcess is never called, so the callbacks are neither stored nor invoked. Loader
            // still moves on once this coroutine ends.
            GameDataManager.Instance.Load();
            yield return null;
            // Sets progress to 1 directly instead of through PostProcess.
            isReady = true;
        }
    }
}
