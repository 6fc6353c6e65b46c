/*
 * Drives a login UI with three mutually exclusive panels: a login panel, a device-account panel
 * and a Facebook-account panel. On Start it asks AccountFlowManager to restore a login and picks
 * the panel from the returned method. The public methods, used as button handlers, each hide every
 * panel, call the matching manager operation and show a panel from its success or error callback.
 * Showing either account panel also enables ContinueToMenu and starts the optional loader.
 */
using FenvaLin.Account;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.Temp
{
    public class AccountFlowScreen : MonoBehaviour
    {
        public GameObject LoginScreen;
        public GameObject DeviceAccountScreen;
        public GameObject FacebookAccountScreen;
        public Button ContinueToMenu;

        /// <summary>
        /// Optional; RunLoader skips it when it is unassigned.
        /// </summary>
        [SerializeField] protected FenvaLin.ResourcesManagement.Loading.BelviniaBundleBaseLoader Loader;

        void Start()
        {
            // Nothing is shown and ContinueToMenu stays disabled until TryToLogin reports back
            // through one of its callbacks.
            HideAllScreens();

            Singleton<AccountFlowManager>.Instance.TryToLogin(
                type =>
                {
                    switch (type)
                    {
                        case LoginMethodType.Device:
                            {
                                ShowDeviceAccountScreen();
                                break;
                            }
                        case LoginMethodType.Facebook:
                            {
                                ShowFacebookAccountScreen();
                                break;
                            }
                        // Any login type other than Device or Facebook falls back to the login
                        // panel.
                        default:
                            {
                                ShowLoginScreen();
                                break;
                            }
                    }
                },
                ex =>
                {
                    // A failed login attempt is not logged here; the user simply gets the login
                    // panel.
                    ShowLoginScreen();
                }
            );
        }

        public void LoginDevice()
        {
            // Hiding first leaves no panel visible and ContinueToMenu disabled while the request
            // runs.
            HideAllScreens();

            Singleton<AccountFlowManager>.Instance.LoginDevice(
                () =>
                {
                    ShowDeviceAccountScreen();
                },
                ex =>
                {
                    Debug.LogError(string.Format("[AccountFlowScreen] LoginDevice ex: {0}", ex.Message));
                    ShowLoginScreen();
                }
            );
        }

        public void LoginFacebook()
        {
            HideAllScreens();

            Singleton<AccountFlowManager>.Instance.LoginFacebook(
                true,
                () =>
                {
                    ShowFacebookAccountScreen();
                },
                ex =>
                {
                    Debug.LogError(string.Format("[AccountFlowScreen] LoginFacebook ex: {0}", ex.Message));
                    ShowLoginScreen();
                }
            );
        }

        public void AttachFacebook()
        {
            HideAllScreens();

            Singleton<AccountFlowManager>.Instance.AttachFacebook(
                () =>
                {
                    ShowFacebookAccountScreen();
                },
                ex =>
                {
                    Debug.LogError(string.Format("[AccountFlowScreen] AttachFacebook ex: {0}", ex.Message));
                    ShowDeviceAccountScreen();
                }
            );
        }

        public void DetachFacebook()
        {
            HideAllScreens();

            Singleton<AccountFlowManager>.Instance.DetachFacebook(
                () =>
                {
                    // After detaching Facebook the screen logs in again by device. That shows the
                    // device panel on success or the login panel on error.
                    LoginDevice();
                },
                ex =>
                {
                    Debug.LogError(string.Format("[AccountFlowScreen] DetachFacebook ex: {0}", ex.Message));
                    ShowFacebookAccountScreen();
                }
            );
        }

        public void LogoutDevice()
        {
            HideAllScreens();

            Singleton<AccountFlowManager>.Instance.LogoutDevice(
                () =>
                {
                    ShowLoginScreen();
                },
                ex =>
                {
                    // A failed logout shows the account panel again rather than the login panel.
                    Debug.LogError(string.Format("[AccountFlowScreen] LogoutDevice ex: {0}", ex.Message));
                    ShowDeviceAccountScreen();
                }
            );
        }

        public void LogoutFacebook()
        {
            HideAllScreens();

            Singleton<AccountFlowManager>.Instance.LogoutFacebook(
                () =>
                {
                    ShowLoginScreen();
                },
                ex =>
                {
                    Debug.LogError(string.Format("[AccountFlowScreen] LogoutFacebook ex: {0}", ex.Message));
                    ShowFacebookAccountScreen();
                }
            );
        }

        private void ShowLoginScreen()
        {
            // Every Show method hides all panels first, so at most one panel is active at a time.
            HideAllScreens();

            LoginScreen.SetActive(true);
        }

        private void ShowDeviceAccountScreen()
        {
            HideAllScreens();

            DeviceAccountScreen.SetActive(true);
            ContinueToMenu.interactable = true;

            // Runs each time an account panel is shown, so each successful login or attach
            // callback starts the loader again.
            RunLoader();
        }

        private void ShowFacebookAccountScreen()
        {
            HideAllScreens();

            FacebookAccountScreen.SetActive(true);
            ContinueToMenu.interactable = true;

            RunLoader();
        }

        private void HideAllScreens()
        {
            LoginScreen.SetActive(false);
            DeviceAccountScreen.SetActive(false);
            FacebookAccountScreen.SetActive(false);

            // Reset here so that only the two account panels turn ContinueToMenu back on.
            ContinueToMenu.interactable = false;
        }

        private void RunLoader()
        {
            // Unity's bool conversion treats an unassigned or destroyed loader as false.
            if (Loader)
            {
                Loader.StartLoading();
            }
        }
    }
}
