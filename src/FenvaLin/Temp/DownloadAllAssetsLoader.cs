/*
 * Loader subclass that ties a start button to the loading process. The button is disabled when
 * loading starts, enabled when it finishes, and left disabled after a failure. Each override
 * changes the button before calling the base behaviour.
 */
using System;
using FenvaLin.Loaders;
using FenvaLin.Loaders.Behaviours;
using UnityEngine.UI;

namespace FenvaLin.Temp
{
    public class DownloadAllAssetsLoader : Loader
    {
        [UnityEngine.Header("DownloadAllAssetsLoader")]
        public Button startButton;

        public override void RunLoadingProcess()
        {
            startButton.interactable = false;

            base.RunLoadingProcess();
        }

        protected override void OnLoadingDone()
        {
            startButton.interactable = true;

            base.OnLoadingDone();
        }

        protected override void OnLoadFail(LoadingBehaviour loading, Exception ex)
        {
            startButton.interactable = false;

            base.OnLoadFail(loading, ex);
        }
    }
}
