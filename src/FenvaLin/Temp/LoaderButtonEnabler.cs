/*
 * Loader subclass that gates two buttons on the loading outcome. Retry is disabled while loading
 * runs and enabled after a failure, and Login is enabled once loading is done. Nothing here
 * disables Login again.
 */
using System;
using FenvaLin.Loaders;
using FenvaLin.Loaders.Behaviours;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.Temp
{
    public class LoaderButtonEnabler : Loader
    {
        [UnityEngine.Header("Temp")]
        public Button LoginButton;
        public Button RetryButton;

        public override void RunLoadingProcess()
        {
            RetryButton.interactable = false;

            base.RunLoadingProcess();
        }

        protected override void OnLoadingDone()
        {
            LoginButton.interactable = true;

            base.OnLoadingDone();
        }

        protected override void OnLoadFail(LoadingBehaviour loading, Exception ex)
        {
            RetryButton.interactable = true;

            base.OnLoadFail(loading, ex);
        }
    }
}
