/*
 * Drives the options screen: it binds the SFX, music and push-notification slider buttons to the
 * stored settings and runs the Facebook login, logout and account-merge flows. Awake wires every
 * button once and shows the current settings, and TransitionIn refreshes the Facebook panel
 * through updateLogged, which also hides the loading overlay and so serves as the recovery path
 * after a failed login check. A successful login, logout or merge always ends in ReloadGame, which
 * rebuilds the game from StartScene instead of patching this screen in place.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FenvaLin.Account;
using FenvaLin.Player;

public class OptionsScreen : AbstractScreen {
  public GameObject FBLoggedContainer;
  public GameObject FBLogInContainer;
  public Image AvatarImage;
  public TMPro.TextMeshProUGUI LabelName;
  public TMPro.TextMeshProUGUI LabelProfileId;

  public SliderButton ButtonMusic;
  public SliderButton ButtonNotifications;
  public SliderButton ButtonSFX;

  public Button ButtonLogin;
  public Button ButtonLogOut;
  private AbstractModalController _MergeModal;
  /// <summary>
  /// Looked up lazily by name and cached; it stays null, and is looked up again on the next access,
  /// while ModalManager has no instance.
  /// </summary>
  private AbstractModalController MergeModal {
    get {
      if (_MergeModal == null && ModalManager.Instance != null) {
        _MergeModal = ModalManager.Instance.GetModal<AbstractModalController>("MergeModal");
      }
      return _MergeModal;
    }
  }
  
  private void Awake() {
    // Listeners are cleared before being added so each click runs exactly one handler, even if the
    // button already had listeners attached.
    ButtonSFX.button.onClick.RemoveAllListeners();
    ButtonNotifications.button.onClick.RemoveAllListeners();
    ButtonMusic.button.onClick.RemoveAllListeners();
    ButtonSFX.button.onClick.AddListener(() => {
      ToggleSFX();
    }); 
    ButtonNotifications.button.onClick.AddListener(() => {
      ToggleNotifications();
    });
    ButtonMusic.button.onClick.AddListener(() => {
      ToggleMusic();
    });

    // Each slider is reset and then set to match the value already stored, so the screen opens
    // showing the real state rather than the prefab default.
    ButtonSFX.Reset();
    ButtonNotifications.Reset();
    ButtonMusic.Reset();

    if (Singleton<SoundManager>.Instance.SoundOn) {
      ButtonSFX.Enable();
    } else {
      ButtonSFX.Disable();
    }

    if (Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn) {
      ButtonNotifications.Enable();
    } else {
      ButtonNotifications.Disable();
    }

    if (Singleton<SoundManager>.Instance.MusicOn) {
      ButtonMusic.Enable();
    } else {
      ButtonMusic.Disable();
    }

    ButtonLogin.onClick.RemoveAllListeners();
    ButtonLogOut.onClick.RemoveAllListeners();

    ButtonLogin.onClick.AddListener(() => { OnFacebookLogin(); });
    ButtonLogOut.onClick.AddListener(() => { OnFacebookLogout(); });
	}

  private void OnFacebookLogin() {
    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

    screenManager.LoadingScreen.SetActive(true);

    // The check is asynchronous: an existing Facebook account leads to a plain Facebook login,
    // while an unknown one opens the merge modal, where OnMergeAccounts takes over.
    FacebookLogin.Instance.IsFacebookAccountCreated(isFBAccountCreated => {
      if (isFBAccountCreated) {
        // login with facebook
        DeviceLogin.Instance.Logout(null, null);
        AccountFlowManager.Instance.LoginFacebook(false, ReloadGame, ex => {
          // Refreshing here hides the loading overlay and redraws the panel for whatever login
          // state is left.
          updateLogged();
          Debug.Log(string.Format("[OptionScreen] Couldn't log in to fb acc: {0}", ex.Message));
        });

      } else {
        // show merge screen
        screenManager.LoadingScreen.SetActive(false);
        MergeModal.TransitionIn();
        Debug.LogError("[OptionScreen] Showing merge popup!");
      }
    }, ex => {
      updateLogged();
      Debug.LogError(string.Format("[OptionScreen] Can't check if FB account created: {0}", ex.Message));
    });
  }

  private void OnFacebookLogout() {
    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

    // Success and failure both reload, so the screen never stays in a half-logged-out state.
    AccountFlowManager.Instance.LogoutFacebook(ReloadGame, ex => {
      // ignore error, always relaod
      ReloadGame();
    });
  }

  public void ReloadGame() {
    // Clearing the flag makes StartScene load the dynamic data again for the account that is now
    // active, and the redirect sends the player to the main screen once it is loaded.
    Singleton<GameDataManager>.Instance.isDynamicDataLoaded = false;
    FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;
    SceneManager.LoadScene("StartScene", LoadSceneMode.Single);
  }

  public void OpenInfoModal(AbstractModalController modal) {
    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
    screenManager.OpenInteractiveElement(modal);
  }

  public void OnMergeAccounts(bool merge) {
    // The overlay stays visible until ReloadGame replaces the scene; every failure branch except
    // the login failure hides it again.
    screenManager.LoadingScreen.SetActive(true);

    MergeModal.TransitionOut();

    // With merge set, Facebook is attached to the current profile, which is then reloaded before
    // the game restarts; without it, the device session is dropped and the Facebook account is
    // logged in with true as the first argument.
    if (merge) {
      // log in to fb and merge accounts
      AccountFlowManager.Instance.AttachFacebook(() => {
        PlayerProfile.Instance.LoadPlayerProfile(() => {
          ReloadGame();
        }, ex => {
          screenManager.LoadingScreen.SetActive(false);
          Debug.LogError(string.Format("Couldn't load profile: {0}", ex.Message));
        });
      }, ex => {
        screenManager.LoadingScreen.SetActive(false);
        Debug.LogError("[OptionScreen] Can't attach account to facebook: " + ex);
      });

    } else {
      // log in without profile

      DeviceLogin.Instance.Logout(null, null);
      // This failure callback reloads the game, since the device session is already gone.
      AccountFlowManager.Instance.LoginFacebook(true, () => {
        PlayerProfile.Instance.LoadPlayerProfile(() => {
          ReloadGame();
        }, ex => {
          screenManager.LoadingScreen.SetActive(false);
          Debug.LogError(string.Format("Couldn't load profile: {0}", ex.Message));
        });
      }, ex => {
        // can't be logged in anyway - reload so the screen does not stay stuck.
        Debug.LogError(string.Format("[OptionScreen] Couldn't log in to fb acc: {0}", ex.Message));
        ReloadGame();
      });
    }
  }

  private void ToggleSFX() {
    // The new value is the inverse of the stored one; the slider is updated first, the setting is
    // stored after it, and the click sound plays last.
    bool on = !Singleton<SoundManager>.Instance.SoundOn;
    if (on) {
      ButtonSFX.Enable();
    } else {
      ButtonSFX.Disable();
    }
    Singleton<SoundManager>.Instance.SoundOn = on;
    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
  }

  private void ToggleNotifications() {
    bool on = !Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn;
    if (on) {
      ButtonNotifications.Enable();
    } else {
      ButtonNotifications.Disable();
    }
    Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn = on;
    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
  }

  private void ToggleMusic() {
    // Unlike the other two toggles, the click here plays before the setting changes.
    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

    bool on = !Singleton<SoundManager>.Instance.MusicOn;
    if (on) {
      ButtonMusic.Enable();
    } else {
      ButtonMusic.Disable();
    }
    Singleton<SoundManager>.Instance.MusicOn = on;
  }
	
  public override void TransitionIn() {
    base.TransitionIn();

    updateLogged();
  }

  private void updateLogged() {
    screenManager.LoadingScreen.SetActive(false);
    // Only the logged-in branch fills in the avatar and name; when no picture is available the
    // previous sprite is kept.
    if (FacebookLogin.Instance.IsLoggedIn) {
      FBLoggedContainer.SetActive(true);
      FBLogInContainer.SetActive(false);

      Texture2D texture2D = FacebookManager.Instance.GetProfilePicture() as Texture2D;

      if (texture2D != null) {
        AvatarImage.sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(texture2D.width, texture2D.height));
      }

      LabelName.text = FacebookManager.Instance.GetUserName();
    } else {
      FBLoggedContainer.SetActive(false);
      FBLogInContainer.SetActive(true);
    }
    
    // Set in both branches, so the profile ID is shown whether or not Facebook is connected.
    LabelProfileId.text = "ID: " + PlayerProfile.Instance.GetProfile().id;
  }
}
