//////////////////////////////////////////////////////////////////
//////////////////////PUBLIC CLASSES//////////////////////////////
//////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using FenvaLin.Account;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using UnityEngine;

namespace FenvaLin.Loaders.Behaviours
{
    /// <summary>
    /// Loading step that runs only when the device is logged in. It loads the player profile, then
    /// the inventory, then dynamic game data and training, and finishes only once all three flags
    /// are set.
    /// </summary>
    public class PlayerLoading : LoadingBehaviour
    {
        [Header("Player"), SerializeField] protected bool isProfileLoaded;
        [SerializeField] protected bool isInventoryLoaded;
        [SerializeField] protected bool isTrainingLoaded;

        /// <summary>
        /// Prevents LoadDynamicData from starting again on every frame while a training
        /// initialization is still pending.
        /// </summary>
        private bool dynamicDataLoading;

        //////////////////////////////////////////////////////////////////
        //////////////////////PUBLIC METHODS//////////////////////////////
        //////////////////////////////////////////////////////////////////

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            // When the device is not logged in, nothing is loaded and the step still reports
            // success.
            if (DeviceLogin.Instance.IsLoggedIn)
            {
                // The inventory load is chained from the profile callback, so the order is
                // profile, then inventory, then dynamic data.
                PlayerProfile.Instance.LoadPlayerProfile(OnPlayerProfileLoaded, OnProcessFailed);
                while (!isProfileLoaded || !isInventoryLoaded || !isTrainingLoaded)
                {
                    // Dynamic data is started from this loop, not from a callback. Example:
                    // inventory is true, training is false and no attempt is pending, so
                    // LoadDynamicData runs; on later frames it is skipped until the training
                    // callback arrives.
                    if (isInventoryLoaded && !isTrainingLoaded && !dynamicDataLoading) LoadDynamicData();
                    yield return null;
                }

            }
            // Reset here because PreProcess does not clear it, so a later run can start dynamic
            // data again.
            dynamicDataLoading = false;
            PostProcess();
        }

        private void OnPlayerProfileLoaded()
        {
            // Set before the inventory request goes out.
            isProfileLoaded = true;
            PlayerInventory.Instance.LoadPlayerInventory(OnPlayerInventoryLoaded, OnProcessFailed);
        }

        private void OnPlayerInventoryLoaded()
        {
            isInventoryLoaded = true;
        }

        private void LoadDynamicData()
        {
            dynamicDataLoading = true;
            // This call takes no callback, so only the training result decides when the wait loop
            // ends.
            GameDataManager.Instance.LoadDynamicData();
            TrainingManager.Instance.Initialize((isSuccess) =>
            {
                // A failed training result does not call OnProcessFailed; the loop simply keeps
                // waiting.
                isTrainingLoaded = isSuccess;
                // A failed attempt lets the loop start dynamic data again.
                if (!isSuccess) dynamicDataLoading = false;
            });
        }

        //////////////////////////////////////////////////////////////////
        /////////////////////PROTECTED METHODS/////////////////////////////
        //////////////////////////////////////////////////////////////////

        protected override void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            // All three flags start false, so each run needs fresh callbacks before the wait loop
            // can end.
            isProfileLoaded = false;
            isInventoryLoaded = false;
            isTrainingLoaded = false;
        }
    }
}
