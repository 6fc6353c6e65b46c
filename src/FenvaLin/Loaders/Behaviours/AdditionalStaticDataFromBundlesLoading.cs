//////////////////////////////////////////////////////////////////
//////////////////////PUBLIC CLASSES//////////////////////////////
//////////////////////////////////////////////////////////////////

using System;
using System.Collections;

namespace FenvaLin.Loaders.Behaviours
{
    /// <summary>
    /// Step that finishes on its first frame without loading anything.
    /// </summary>
    public class AdditionalStaticDataFromBundlesLoading : LoadingBehaviour
    {
        private int filesToLoadCount;
        private int loadedFilesCount;

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            // isReady is set directly and PreProcess and PostProcess are skipped, so progress
            // reads 1 but the onSuccess and onFail callbacks are never stored or called.
            isReady = true;
            yield return null;
        }
    }
}
