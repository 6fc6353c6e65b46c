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
    /// Loading step that asks AccountFlowManager to log in and waits for the result. If that fails
    /// without an inner exception, it falls back to a device login followed by a player profile
    /// load.
    /// </summary>
    public class AccountLoading : LoadingBehaviour
    {
        /// <summary>
        /// Only the login callbacks set this; the coroutine checks it every frame and ends once it
        /// is true.
        /// </summary>
        [Header("Login"), SerializeField] protected bool isLoaded;

        //////////////////////////////////////////////////////////////////
        //////////////////////PUBLIC METHODS//////////////////////////////
        //////////////////////////////////////////////////////////////////

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);
            // The call returns before the login completes. The result arrives later through
            // OnLoginSuccess or OnLoginFail, which is why the loop below keeps checking isLoaded.
            AccountFlowManager.Instance.TryToLogin(OnLoginSuccess, OnLoginFail);
            while (!isLoaded) yield return null;
            PostProcess();
        }

        //////////////////////////////////////////////////////////////////
        /////////////////////PROTECTED METHODS/////////////////////////////
        //////////////////////////////////////////////////////////////////

        protected override void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            // Cleared after the base call so that a second run waits for a fresh login instead of
            // passing the loop at once.
            isLoaded = false;
        }

        protected void OnLoginSuccess(LoginMethodType type) => isLoaded = true;

        protected void OnLoginFail(Exception ex)
        {
            // A null exception, or one without an inner exception, is treated as recoverable. An
            // already logged-in device completes the step; otherwise a device login and profile
            // load are tried. Any exception with an inner exception goes straight to
            // OnProcessFailed.
            if (ex == null || ex.InnerException == null)
            {
                if (DeviceLogin.Instance.IsLoggedIn)
                {
                    isLoaded = true;
                }
                else
                {
                    // The profile load is chained inside the device login success callback, so
                    // isLoaded turns true only after both succeed; a failure in either goes to
                    // OnProcessFailed.
                    AccountFlowManager.Instance.LoginDevice(() =>
                        PlayerProfile.Instance.LoadPlayerProfile(() => isLoaded = true, OnProcessFailed)
                        , OnProcessFailed);
                }
            }
            else OnProcessFailed(ex);
        }
    }
}
