/*
 * Runs the first-launch login screen, which has a team-name panel and a Facebook panel. A typed
 * name is upper-cased, checked for uniqueness on the server, and the result recolours the input
 * field and enables Confirm. Continue stores the name and starts the bundle loader. The Facebook
 * path either logs into an existing Facebook-linked account, or attaches Facebook to the current
 * account, reloads the profile and resends the name before loading. lastName holds the last name
 * sent for checking and is reused whenever the name is stored. Server-error and connection
 * callbacks set in Awake show or hide the matching modals.
 */
using Facebook.Unity;
using System;
using FenvaLin.Account;
using FenvaLin.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;

public class LoginScreen : MonoBehaviour {

	public GameObject TeamNameScreen;
	public GameObject FacebookScreen;
	public GameObject Loading;
	public GameObject MergePopup;
	public GameObject NoAccountPopup;

	public Button ConfirmButton;
	public GameObject GreenTick;
	public GameObject RedTick;
	public InputField InputField;
	public Text InputFieldText;

	public Sprite ConfirmButtonGreen;
	public Sprite ConfirmButtonGrey;
	public Sprite InputFieldRed;
	public Sprite InputFieldGreen;
	public Sprite InputFieldWhite;
	public Color TeamNameCorrectColor;
	public Color TeamNameWrongColor;
	public Color TeamNameInitialColor;

	[SerializeField]
	protected BelviniaBundleBaseLoader Loader;

	string lastName;

	private AbstractModalController _ServerErrorModal;
	/// <summary>
	/// The modal is looked up on first use and cached. If ModalManager is absent or the modal isn't
	/// found, null is returned and the lookup is retried on the next access.
	/// </summary>
	private AbstractModalController ServerErrorModal {
		get {
			if (_ServerErrorModal == null && ModalManager.Instance != null) {
				_ServerErrorModal = ModalManager.Instance.GetModal<AbstractModalController>("ServerErrorModal");
			}
			return _ServerErrorModal;
		}
	}

	private AbstractModalController _NoInternetModal;
	private AbstractModalController NoInternetModal {
		get {
			if (_NoInternetModal == null && ModalManager.Instance != null) {
				_NoInternetModal = ModalManager.Instance.GetModal<AbstractModalController>("NoInternetModal");
			}
			return _NoInternetModal;
		}
	}

	void Awake() {
		// Starting from empty means the first non-empty input always differs from lastName and
		// triggers a check.
		lastName = string.Empty;
		RedTick.SetActive(false);
		HidePopups();
		// These assignments replace any handlers set before.
		BelviniaManager.Instance.OnServerErrorException = OnServerError;
		BelviniaManager.Instance.OnInternetConnectionLost = OnConnectionLost;
		BelviniaManager.Instance.OnInternetConnectionRestored = OnConnectionRestored;
		SoundManager.Instance.LoadSounds("MainMenu");

		// With no stored team name the screen starts idle with Confirm disabled. Otherwise the
		// stored name is locked in and shown as already valid.
		if (string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName)) {
			Loading.SetActive(false);
			ConfirmButton.interactable = false;
			GreenTick.SetActive(false);
		} else {
			InputField.interactable = false;
			InputField.text = PlayerProfile.Instance.UniqueTeamName;
			OnTeamNameValidated(true);
		}
	}

	private void OnServerError() {
		if (ServerErrorModal != null) {
			ServerErrorModal.gameObject.SetActive(true);
		}
	}

	private void OnConnectionLost() {
		if (NoInternetModal != null) {
			NoInternetModal.gameObject.SetActive(true);
		}
	}

	private void OnConnectionRestored() {
		if (NoInternetModal != null) {
			NoInternetModal.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// This is the uniqueness-check callback. One flag drives the button state, both ticks, the
	/// field sprite and the text colour together.
	/// </summary>
	private void OnTeamNameValidated(bool isAvailable) {
		Loading.SetActive(false);
		ConfirmButton.interactable = isAvailable;
		ConfirmButton.image.sprite = isAvailable ? ConfirmButtonGreen : ConfirmButtonGrey;
		GreenTick.SetActive(isAvailable);
		RedTick.SetActive(!isAvailable);
		InputField.image.sprite = isAvailable ? InputFieldGreen : InputFieldRed;
		InputFieldText.color = isAvailable ? TeamNameCorrectColor : TeamNameWrongColor;
	}

	public void OnFBConnectClick() {
		SoundManager.Instance.PlaySound("MENU_SELECT");
		Loading.SetActive(true);

		// From the team-name panel, only an existing Facebook account is logged into. If none
		// exists, loading just stops.
		if (TeamNameScreen.activeInHierarchy) {
			FacebookLogin.Instance.IsFacebookAccountCreated(isFBAccountCreated => {
				if (isFBAccountCreated) {
					AccountFlowManager.Instance.LoginFacebook(false, RunLoader, (ex) => {
						Loading.SetActive(false);
						Debug.LogError("[LoginScreen] Can't login for some reason: " + ex);
					});
				} else {
					Loading.SetActive(false);
					Debug.LogError("[LoginScreen] No account merged with given fb creds");
				}
			}, ex => {
				Debug.LogError("[LoginScreen] Can't check if account exists: " + ex);
				Loading.SetActive(false);
			});
		} else {
			FacebookLogin.Instance.IsFacebookAccountCreated(isFBAccountCreated => {
				if (isFBAccountCreated) {
					// The device session is logged out before the Facebook login replaces it. Null
					// callbacks mean its outcome isn't awaited.
					DeviceLogin.Instance.Logout(null, null);
					AccountFlowManager.Instance.LoginFacebook(false, RunLoader, (ex) => {
						Loading.SetActive(false);
						Debug.Log("[LoginScreen] Couldn't log in to fb acc: " + ex.Message);
					});
				} else {
					// When no Facebook account exists, Facebook is attached to the current
					// account, then the profile is reloaded and the name resent.
					AccountFlowManager.Instance.AttachFacebook(() => {
						PlayerProfile.Instance.LoadPlayerProfile(() => {
							// The loader starts whatever isunique reports.
							PlayerProfile.Instance.SetUniqueTeamName(false, lastName, (isunique) => {
								RunLoader();
							});
						}, ex => {
							Loading.SetActive(false);
							Debug.LogError("Couldn't load profile: " + ex.Message);
						});
					}, (ex) => {
						Loading.SetActive(false);
						Debug.LogError("[LoginScreen] Can't attach account to facebook: " + ex);
					});
				}
			}, ex => {
				Loading.SetActive(false);
				Debug.LogError("[LoginScreen] Can't check if FB account created: " + ex.Message);
			});
		}
	}

	public void OnMergeAccounts(bool merge) {
		MergePopup.SetActive(false);
		Loading.SetActive(true);
		// merge = true keeps the current account and attaches Facebook. false drops the device
		// session and logs into the Facebook account with the flag set.
		if (merge) {
			AccountFlowManager.Instance.AttachFacebook(() => {
				PlayerProfile.Instance.LoadPlayerProfile(() => {
					PlayerProfile.Instance.SetUniqueTeamName(false, lastName, (isunique) => {
						RunLoader();
					});
				}, ex => {
					Loading.SetActive(false);
					Debug.LogError("Couldn't load profile: " + ex.Message);
				});
			}, (ex) => {
				Loading.SetActive(false);
				Debug.LogError("[LoginScreen] Can't attach account to facebook: " + ex);
			});
		} else {
			DeviceLogin.Instance.Logout(null, null);
			AccountFlowManager.Instance.LoginFacebook(true, () => {
				PlayerProfile.Instance.LoadPlayerProfile(() => {
					PlayerProfile.Instance.SetUniqueTeamName(false, lastName, (isunique) => {
						RunLoader();
					});
				}, ex => {
					Loading.SetActive(false);
					Debug.LogError("Couldn't load profile: " + ex.Message);
				});
			}, ex => {
				// This failure only hides the loading indicator and logs nothing.
				Loading.SetActive(false);
			});
		}
	}

	public void HidePopups() {
		MergePopup.SetActive(false);
		NoAccountPopup.SetActive(false);
		Loading.SetActive(false);
	}

	public void ValidateTeamName() {
		InputField.text = InputField.text.ToUpper();
		// A check starts only when the upper-cased text changed, e.g. "abc" becomes "ABC" and
		// differs from a stored "AB".
		if (InputField.text != lastName) {
			lastName = InputField.text;
			ConfirmButton.interactable = false;

			// Empty input resets the visuals to neutral and sends no request.
			if (string.IsNullOrEmpty(InputField.text)) {
				ConfirmButton.image.sprite = ConfirmButtonGrey;
				Loading.SetActive(false);
				GreenTick.SetActive(false);
				RedTick.SetActive(false);
				InputField.image.sprite = InputFieldWhite;
				InputFieldText.color = TeamNameInitialColor;
				return;
			}

			BelviniaManager.Instance.IsProfileTeamNameUnique(lastName, OnTeamNameValidated, ex => {
				Loading.SetActive(false);
				Debug.LogError("[LoginScreen] Can't validate username: " + ex.Message);
			});
			Loading.SetActive(true);
		}
	}

	public void GoToTeamNameScreen() {
		TeamNameScreen.SetActive(true);
		FacebookScreen.SetActive(false);
	}

	public void GoToFacebookScreen() {
		// An account already on Facebook skips the Facebook panel and continues straight away.
		if (AccountManager.Instance.IsCurrentAccountFacebook) {
			OnContinueClick();
		} else {
			SoundManager.Instance.PlaySound("MENU_SELECT");
			TeamNameScreen.SetActive(false);
			FacebookScreen.SetActive(true);
		}
	}

	public void OnContinueClick() {
		SoundManager.Instance.PlaySound("MENU_SELECT");
		// The null callback means loading starts without waiting for the name to be stored.
		PlayerProfile.Instance.SetUniqueTeamName(false, lastName, null);
		RunLoader();
	}

	void RunLoader() {
		// If no loader is assigned, nothing starts.
		if (Loader)
			Loader.StartLoading();
	}

	void Update() {
		// Escape, which Unity also reports for the Android back button, returns from the Facebook
		// panel to the team-name panel.
		if (!TeamNameScreen.activeInHierarchy) {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				SoundManager.Instance.PlaySound("MENU_SELECT");
				GoToTeamNameScreen();
			}
		}
	}
}
