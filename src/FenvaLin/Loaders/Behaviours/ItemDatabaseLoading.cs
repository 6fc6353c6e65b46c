//////////////////////////////////////////////////////////////////
//////////////////////PUBLIC CLASSES//////////////////////////////
//////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using FenvaLin.Account;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using UnityEngine;

namespace FenvaLin.Loaders.Behaviours
{
    /// <summary>
    /// Loading step that loads the item database and then initializes purchasing, but only when the
    /// device is logged in. Otherwise it completes at once without loading anything.
    /// </summary>
    public class ItemDatabaseLoading : LoadingBehaviour
    {
        /// <summary>
        /// OnItemsLoaded sets this flag, and PreProcess clears it so each run waits again.
        /// </summary>
        [Header("Login"), SerializeField] protected bool areItemsLoaded;

        //////////////////////////////////////////////////////////////////
        //////////////////////PUBLIC METHODS//////////////////////////////
        //////////////////////////////////////////////////////////////////

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            // Without a device login the wait is skipped, and PostProcess still reports success.
            if (DeviceLogin.Instance.IsLoggedIn)
            {
                // A failure goes through OnProcessFailed and leaves areItemsLoaded false, so this
                // loop never ends on its own.
                ItemDatabase.Instance.LoadItemDatabase(OnItemsLoaded, OnProcessFailed);
                while (!areItemsLoaded) yield return null;
            }
            PostProcess();
        }

        //////////////////////////////////////////////////////////////////
        /////////////////////PROTECTED METHODS/////////////////////////////
        //////////////////////////////////////////////////////////////////

        protected override void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            areItemsLoaded = false;
        }

        private void OnItemsLoaded()
        {
            // The login state is checked again when the callback runs, before purchasing is
            // initialized. areItemsLoaded is set in both cases so the coroutine can finish.
            if (DeviceLogin.Instance.IsLoggedIn)
            {
                IAPManager.Instance.InitializePurchasing ();
            }
            areItemsLoaded = true;
        }
    }
}
