/*
 * Drives the main-menu scene. It activates every modal and screen, then picks the starting screen
 * from a static redirect request and the player's saved tutorial step. It wires profile, sync,
 * download and server events to modals that are looked up in ModalManager by name and cached on
 * first success. Screen switches go through Change, which plays a click, hides the HUD and fires
 * the fade-in trigger; startTransitionIn then updates the tutorial and HUD for the new screen and
 * fires the fade-out trigger. Awake chooses the screen before Start hooks up server events and
 * installs the callbacks.
 */
using System.Xml.Schema;
using FenvaLin.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FenvaLin.Player;

public class FENVALINScreenManager : ScreenManager {

	/// <summary>
	/// Awake maps STAGE, MAIN, WEEKLY_EVENT and DAILY_CHALLENGE each to one screen field, and NONE
	/// leaves currentScreen unchanged.
	/// </summary>
	public enum ScreenToRedirectType
	{
		STAGE,
		MAIN,
		WEEKLY_EVENT,
		DAILY_CHALLENGE,
		NONE
	}
	/// <summary>
	/// Read in Awake of the next instance; ReloadMain sets it to MAIN just before reloading the
	/// menu scene, so the reloaded menu opens on MainScreen unless a tutorial step picks another
	/// screen.
	/// </summary>
	public static ScreenToRedirectType SCREEN_TO_REDIRECT = ScreenToRedirectType.NONE;

	/// <summary>
	/// When false, startTransitionIn skips TutorialController.UpdateTutorial on every screen
	/// change.
	/// </summary>
	public static bool TUTORIAL_ACTIVE = true;

	public MainHUD topUI;

	public PlayerSurveyHandler PlayerSurveyHandler;


	/// <summary>
	/// Stays null while ModalManager.Instance is null or returns nothing for the name. The getter
	/// retries the lookup on each access until it gets a modal, then keeps it. Every modal property
	/// below follows the same pattern, so callers must still null-check.
	/// </summary>
	DownloadAssetsModalController _DownloadAssetsModal;
	DownloadAssetsModalController DownloadAssetsModal
	{
		get
		{
			if (_DownloadAssetsModal == null && ModalManager.Instance != null)
				_DownloadAssetsModal = ModalManager.Instance.GetModal<DownloadAssetsModalController>("DownloadAssetsModal");
			return _DownloadAssetsModal;
		}
	}

	FenvaLin.UI.LevelUpModalController _LevelUpModal;
	FenvaLin.UI.LevelUpModalController LevelUpModal
	{
		get
		{
			if (_LevelUpModal == null && ModalManager.Instance != null)
				_LevelUpModal = ModalManager.Instance.GetModal<FenvaLin.UI.LevelUpModalController>("LevelUpModal");
			return _LevelUpModal;
		}
	}

	FenvaLin.UI.RateAppModalController _RateAppModal;
	FenvaLin.UI.RateAppModalController RateAppModal
	{
		get
		{
			if (_RateAppModal == null && ModalManager.Instance != null)
				_RateAppModal = ModalManager.Instance.GetModal<FenvaLin.UI.RateAppModalController>("RateAppModal");
			return _RateAppModal;
		}
	}

	FenvaLin.UI.SpecialRewardModalController _SpecialRewardModal;
	FenvaLin.UI.SpecialRewardModalController SpecialRewardModal
	{
		get
		{
			if (_SpecialRewardModal == null && ModalManager.Instance != null)
				_SpecialRewardModal = ModalManager.Instance.GetModal<FenvaLin.UI.SpecialRewardModalController>("SpecialRewardModal");
			return _SpecialRewardModal;
		}
	}

	AbstractModalController _SyncProgressModal;
	AbstractModalController SyncProgressModal
	{
		get
		{
			if (_SyncProgressModal == null && ModalManager.Instance != null)
				_SyncProgressModal = ModalManager.Instance.GetModal<AbstractModalController>("SyncProgressModal");
			return _SyncProgressModal;
		}
	}

	AbstractModalController _SessionExpiredModal;
	AbstractModalController SessionExpiredModal
	{
		get
		{
			if (_SessionExpiredModal == null && ModalManager.Instance != null)
				_SessionExpiredModal = ModalManager.Instance.GetModal<AbstractModalController>("SessionExpiredModal");
			return _SessionExpiredModal;
		}
	}

	AbstractModalController _NoInternetModal;
	AbstractModalController NoInternetModal
	{
		get
		{
			if (_NoInternetModal == null && ModalManager.Instance != null)
				_NoInternetModal = ModalManager.Instance.GetModal<AbstractModalController>("NoInternetModal");
			return _NoInternetModal;
		}
	}

	AbstractModalController _ServerBusyModal;
	AbstractModalController ServerBusyModal
	{
		get
		{
			if (_ServerBusyModal == null && ModalManager.Instance != null)
				_ServerBusyModal = ModalManager.Instance.GetModal<AbstractModalController>("ServerBusyModal");
			return _ServerBusyModal;
		}
	}

	AbstractModalController _ServerErrorModal;
	AbstractModalController ServerErrorModal
	{
		get
		{
			if (_ServerErrorModal == null && ModalManager.Instance != null)
				_ServerErrorModal = ModalManager.Instance.GetModal<AbstractModalController>("ServerErrorModal");
			return _ServerErrorModal;
		}
	}


	NoSpaceAvailableModalController _NoSpaceAvailableModal;
	NoSpaceAvailableModalController NoSpaceAvailableModal
	{
		get
		{
			if (_NoSpaceAvailableModal == null && ModalManager.Instance != null)
				_NoSpaceAvailableModal = ModalManager.Instance.GetModal<NoSpaceAvailableModalController>("NoSpaceAvailableModal");
			return _NoSpaceAvailableModal;
		}
	}


	AbstractModalController _FatalErrorModal;
	AbstractModalController FatalErrorModal
	{
		get
		{
			if (_FatalErrorModal == null && ModalManager.Instance != null)
				_FatalErrorModal = ModalManager.Instance.GetModal<AbstractModalController>("FatalErrorModal");
			return _FatalErrorModal;
		}
	}

	LeagueRewardsModal _LeagueRewardsModal;
	/// <summary>
	/// These four modal properties are public so other scripts can reach them through this manager;
	/// the lookup is the same lazy one as above.
	/// </summary>
	public LeagueRewardsModal LeagueRewardsModal
	{
		get
		{
			if (_LeagueRewardsModal == null && ModalManager.Instance != null)
				_LeagueRewardsModal = ModalManager.Instance.GetModal<LeagueRewardsModal>("LeagueRewardsModal");
			return _LeagueRewardsModal;
		}
	}

	SurveyQuestionModal _SurveyQuestionModal;
	public SurveyQuestionModal SurveyQuestionModal
	{
		get
		{
			if (_SurveyQuestionModal == null && ModalManager.Instance != null)
				_SurveyQuestionModal = ModalManager.Instance.GetModal<SurveyQuestionModal>("SurveyQuestionModal");
			return _SurveyQuestionModal;
		}
	}

	SurveyRewardModal _SurveyRewardModal;
	public SurveyRewardModal SurveyRewardModal
	{
		get
		{
			if (_SurveyRewardModal == null && ModalManager.Instance != null)
				_SurveyRewardModal = ModalManager.Instance.GetModal<SurveyRewardModal>("SurveyRewardModal");
			return _SurveyRewardModal;
		}
	}
	
	BuyJerseyModal _BuyJerseyModal;
	public BuyJerseyModal BuyJerseyModal
	{
		get
		{
			if (_BuyJerseyModal == null && ModalManager.Instance != null)
				_BuyJerseyModal = ModalManager.Instance.GetModal<BuyJerseyModal>("BuyJerseyModal");
			return _BuyJerseyModal;
		}
	}

	public AbstractScreen ShowTeamScreen;
	public AbstractScreen StageScreen;
	public AbstractScreen MainScreen;
	public AbstractScreen TeamManagment;
	public AbstractScreen BikeScreen;
	public AbstractScreen WeeklyEventScreen;
	public AbstractScreen DailyChallengeScreen;
	public AbstractScreen LeaguesScreen;
	public AbstractScreen ShopScreen;

	public Animator AnimatorFade;

	public TutorialController TutorialController;

	/// <summary>
	/// Static flags rewritten in Awake from the tutorial step. startOnShowScreen sends the tutorial
	/// to ShowTeamScreen unless the objective tutorial is on.
	/// </summary>
	public static bool startOnTutorial = false;
	public static bool startOnShowScreen = false;
	public static bool showGoldenGuys = false;
	public GameObject Tutorial;
		
	public override void Awake()
	{
		base.Awake();

		// Runs after base.Awake; every registered modal, and below every screen, is switched
		// active.
		for (int i = 0; i < ModalManager.Instance.modals.Count; i++)
		{
			ModalManager.Instance.modals[i].gameObject.SetActive(true);
		}

		SoundManager.Instance.LoadSounds("MainMenu");
		SoundManager.Instance.PlayMusic("OUTGAME_MUSIC",true,15);


		// Swith all content
		for (int i = 0; i < screenList.Length; i++)
		{
			screenList[i].gameObject.SetActive(true);
		}




		// It's for screen redirects
		if (SCREEN_TO_REDIRECT != ScreenToRedirectType.NONE)
		{
			// Only the redirect target replaces currentScreen here; the tutorial block further
			// down may still override it.
			switch (SCREEN_TO_REDIRECT)
			{
				case ScreenToRedirectType.STAGE:
					currentScreen = StageScreen;
					break;
				case ScreenToRedirectType.MAIN:
					currentScreen = MainScreen;
					break;
				case ScreenToRedirectType.WEEKLY_EVENT:
					// Weekly and daily screens get Setup only when the matching multiplayer data
					// exists, but the screen is chosen either way.
					if (GameDataManager.Instance.MultiplayerStateData != null && GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData != null)
						(WeeklyEventScreen as WeeklyScreen).Setup(GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.TournamentType);
					currentScreen = WeeklyEventScreen;
					break;
				case ScreenToRedirectType.DAILY_CHALLENGE:
					if (GameDataManager.Instance.MultiplayerStateData != null && GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData != null)
						(DailyChallengeScreen as DailyChallengeScreen).Setup();
					currentScreen = DailyChallengeScreen;
					break;
			}
		}

		// Steps 1 to 6 each turn on one tutorial stage; any other value, including 0, turns the
		// tutorial off. Flags a branch does not assign keep their current static value, e.g. step
		// 1 sets only LOADER_TUTORIAL.
		int step = Singleton<PlayerProfile>.Instance.GetTutorialStep();
		
		if(step == 1)
		{
			startOnTutorial = true;
			startOnShowScreen = true;
			showGoldenGuys = false;

			TutorialController.LOADER_TUTORIAL = true;
		}else
		if(step == 2)
		{
			startOnTutorial = true;
			startOnShowScreen = true;
			showGoldenGuys = false;

			TutorialController.OBJECTIVE_TUTORIAL = true;
			TutorialController.LOADER_TUTORIAL = false;
			TutorialController.STAGE_TUTORIAL = false;
		}else
		if(step == 3)
		{
			startOnTutorial = true;
			startOnShowScreen = false;
			showGoldenGuys = false;
		
			TutorialController.STAGE_TUTORIAL = false;
			TutorialController.LOADER_TUTORIAL = false;
			TutorialController.OBJECTIVE_TUTORIAL = false;
			TutorialController.BIKE_TUTORIAL = false;
			TutorialController.TEAM_TUTORIAL = false;
			TutorialController.TEAM_JERSEY_AND_FLAG_TUTORIAL = false;
			TutorialController.SEASONS_TUTORIAL = true;
			TutorialController.MAIN_TUTORIAL = false;
		}else
		if(step == 4)
		{
			startOnTutorial = true;
			startOnShowScreen = false;
			showGoldenGuys = false;
		
			TutorialController.STAGE_TUTORIAL = false;
			TutorialController.LOADER_TUTORIAL = false;
			TutorialController.OBJECTIVE_TUTORIAL = false;
			TutorialController.BIKE_TUTORIAL = false;
			TutorialController.TEAM_TUTORIAL = false;
			TutorialController.TEAM_JERSEY_AND_FLAG_TUTORIAL = false;
			TutorialController.SEASONS_TUTORIAL = false;
			TutorialController.LEAGUES_TUTORIAL = true;
			TutorialController.MORALE_TUTORIAL = false;
			TutorialController.MAIN_TUTORIAL = false;
		}else
		if(step == 5)
		{
			startOnTutorial = true;
			startOnShowScreen = false;
			showGoldenGuys = false;
		
			TutorialController.STAGE_TUTORIAL = false;
			TutorialController.LOADER_TUTORIAL = false;
			TutorialController.OBJECTIVE_TUTORIAL = false;
			TutorialController.BIKE_TUTORIAL = false;
			TutorialController.TEAM_TUTORIAL = false;
			TutorialController.TEAM_JERSEY_AND_FLAG_TUTORIAL = true;
			TutorialController.SEASONS_TUTORIAL = false;
			TutorialController.LEAGUES_TUTORIAL = false;
			TutorialController.MORALE_TUTORIAL = false;
			TutorialController.MAIN_TUTORIAL = false;
		}
		else
		if(step == 6)
		{
			startOnTutorial = true;
			startOnShowScreen = false;
			showGoldenGuys = false;
		
			TutorialController.STAGE_TUTORIAL = false;
			TutorialController.LOADER_TUTORIAL = false;
			TutorialController.OBJECTIVE_TUTORIAL = false;
			TutorialController.BIKE_TUTORIAL = false;
			TutorialController.TEAM_TUTORIAL = false;
			TutorialController.TEAM_JERSEY_AND_FLAG_TUTORIAL = false;
			TutorialController.SEASONS_TUTORIAL = false;
			TutorialController.LEAGUES_TUTORIAL = false;
			TutorialController.MORALE_TUTORIAL = true;
			TutorialController.MAIN_TUTORIAL = false;
		}
		else
		{
			startOnTutorial = false;
			startOnShowScreen = false;
			showGoldenGuys = false;

			TutorialController.LOADER_TUTORIAL = false;
		}

		if (startOnTutorial == true)
		{
			TutorialController.GLOBAL_TUTORIAL = true;
			TutorialController.EnabledTutorial = true;
			Tutorial.SetActive(true);

			// True when only menu-side stages are on. Traced: step 3 sets SEASONS true and the
			// five listed flags false while startOnShowScreen is false, so currentScreen is left
			// as the redirect set it.
			bool menuOnlyTutorial = (TutorialController.SEASONS_TUTORIAL || TutorialController.LEAGUES_TUTORIAL || TutorialController.TEAM_JERSEY_AND_FLAG_TUTORIAL || TutorialController.MORALE_TUTORIAL)
				&& !TutorialController.MAIN_TUTORIAL && !TutorialController.TEAM_TUTORIAL && !TutorialController.OBJECTIVE_TUTORIAL && !TutorialController.LOADER_TUTORIAL && !TutorialController.STAGE_TUTORIAL;

			if (startOnShowScreen || !menuOnlyTutorial)
			{
				// Step 1 yields ShowTeamScreen when OBJECTIVE_TUTORIAL is false; step 2 sets
				// OBJECTIVE_TUTORIAL, so it yields StageScreen.
				currentScreen = (startOnShowScreen && !TutorialController.OBJECTIVE_TUTORIAL) ? ShowTeamScreen : StageScreen;
			}
		}
		else
		{
			Tutorial.SetActive(false);

			TutorialController.GLOBAL_TUTORIAL = false;
			TutorialController.EnabledTutorial = false;
		}

		// If there is no modals this happens
		if (FatalErrorModal != null)
			FatalErrorModal.confirmCallback = ReloadMain;

		// Called last in Awake, whether or not a tutorial was started.
		TutorialController.DisableAll();
	}

	/// <summary>
	/// Its confirm button reloads the menu, since Awake sets the modal's confirmCallback to
	/// ReloadMain.
	/// </summary>
	public void ShowFatalError()
	{
		OpenInteractiveElement(FatalErrorModal);
	}

	public void ToMainHub()
	{
		Change (MainScreen);
	}

	/// <summary>
	/// CURRENT_PAGE is static and is set before Change, so the tab id is already in place when the
	/// team screen is switched to.
	/// </summary>
	public void ToTeam(int tabId)
	{
		TeamManagmentScreen.CURRENT_PAGE = tabId;
		Change (TeamManagment);
	}

	public void ToBike()
	{
		Change (BikeScreen);
	}

	public void QuitGame()
	{
		Application.Quit();
	}

	public void ToStage()
	{
		Change (StageScreen);
	}

	public void ReloadMain()
	{
		FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;
		SceneRedirector.LoadScene ("MainMenu", "menu-scene");
	}

	/// <summary>
	/// Runs after Awake, so the screen choice and modal lookups from there are done before the
	/// server events and callbacks are hooked.
	/// </summary>
	public override void Start()
	{
		base.Start();

		BelviniaManager.Instance.OnServerErrorException += ShowFatalError;
		BelviniaManager.Instance.OnServerBusyErrorException += ShowFatalError;

		InitializePopups();
	}

	/// <summary>
	/// Both overloads play the select sound, hide the HUD and fire TransitionIn; the HUD is rebuilt
	/// in startTransitionIn.
	/// </summary>
	public override void Change(AbstractScreen _screen, ScreenModel _params)
	{
		SoundManager.Instance.PlaySound("MENU_SELECT",false);
		base.Change(_screen, _params);
		hideUI();
		AnimatorFade.SetTrigger("TransitionIn");
	}

	public override void Change(AbstractScreen _screen)
	{
		SoundManager.Instance.PlaySound("MENU_SELECT",false);
		ChangeWithoutSound(_screen);
	}
	/// <summary>
	/// Does everything Change does except the click sound.
	/// </summary>
	public  void ChangeWithoutSound(AbstractScreen _screen)
	{
		base.Change(_screen);
		hideUI();
		AnimatorFade.SetTrigger("TransitionIn");
	}

	/// <summary>
	/// Counterpart to the TransitionIn fired by Change. The tutorial object is activated only when
	/// TUTORIAL_ACTIVE is set and UpdateTutorial returns true for the new currentScreen. Then the
	/// HUD is rebuilt for that screen and TransitionOut fires.
	/// </summary>
	public override void startTransitionIn()
	{
		if(TUTORIAL_ACTIVE && TutorialController.UpdateTutorial(currentScreen))
		{
			TutorialController.gameObject.SetActive(true);
		}
		topUI.updateHUD(currentScreen);
		AnimatorFade.SetTrigger("TransitionOut");
	}

	public void refreshUI()
	{
		topUI.refresh();
	}

	public void hideUI()
	{
		topUI.hideHUD();
	}

	public void hideBottomUI()
	{
		topUI.hideBottomHUD();
	}

	public void showBottomUI()
	{
		topUI.showBottomHUD();
	}

	public void updateUI()
	{
		topUI.updateHUD(currentScreen);
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape goes back a screen only when no mandatory tutorial is running and
			// ElementEnabled is false.
			if(TutorialController.IsMandatoryTutorialInProgress() || ElementEnabled)
				return;
			
			CustomPrevScreen();
		}
	}

	/// <summary>
	/// Installs handlers on PlayerProfile, PlayerProgress and BelviniaManager, each of which opens
	/// its modal through OpenInteractiveElement.
	/// </summary>
	void InitializePopups()
	{	
		Singleton<PlayerProfile>.Instance.RateAppCallback = 
			() =>
			{
				OpenInteractiveElement(RateAppModal);
			};
		Singleton<PlayerProfile>.Instance.SpecialRewardCallback = 
			() =>
			{
				OpenInteractiveElement(SpecialRewardModal);
			};					
		Singleton<PlayerProfile>.Instance.LevelUpCallback = 
			(int levelReached) =>
			{
				print ("LEVEL UP");
				// The reached level is handed to the modal before it opens.
				LevelUpModal.PrepareToShow(levelReached);
				OpenInteractiveElement(LevelUpModal);
			};

		PlayerProgress.OnSynchronizingCallback = 
			() =>
			{
				// The sync modal opens half a second after synchronizing starts.
				Coroutiner.CallMethodWithDelay
				(
					() =>
					{
						OpenInteractiveElement(SyncProgressModal);
					}, 0.5f
				);
			};

		PlayerProgress.SynchronizationCompleteCallback = 
			() =>
			{
				// If the sync modal is enabled it closes after a 2 second delay; otherwise it is
				// closed and its object deactivated at once.
				if(SyncProgressModal.enabled)
				{
					Coroutiner.CallMethodWithDelay
					(
						()
						=>
						{
							SyncProgressModal.Close();
						}, 2
					);
				}
				else
				{
					SyncProgressModal.Close();
					SyncProgressModal.gameObject.SetActive(false);
				}
			};

		BelviniaManager.Instance.OnSessionExpiredException = OnSessionExpired;
		BelviniaManager.Instance.OnInternetConnectionLost = OnInternetConnectionLost;
		BelviniaManager.Instance.OnInternetConnectionRestored = OnInternetConnectionRestored;
		// The no-internet modal's button asks the server again: an answer raises
		// OnInternetConnectionRestored, no answer opens the modal again.
		if(NoInternetModal != null)
			NoInternetModal.confirmCallback = () => BelviniaManager.Instance.GetVersion(null, (ex) => { if(ex is Belvinia.ServerUnreachableException) OnInternetConnectionLost(); });
		BelviniaManager.Instance.OnServerErrorException = OnServerError;
		BelviniaManager.Instance.OnServerBusyErrorException = OnServerBusyError;
		BelviniaManager.Instance.OnDownloadStarted = OnDownloadStarted;
		BelviniaManager.Instance.OnNoFreeSpaceOnDevice = ShowNoSpaceAvailablePopup;



		ScreenManager.Instance.MoraleItemsReceivedModal.SetupIfNeeded();
	}

	/// <summary>
	/// The downloader is passed to the modal before it opens; with no modal found, the event is
	/// ignored here.
	/// </summary>
	void OnDownloadStarted(FenvaLin.ResourcesManagement.Loading.IBelviniaDownloader downloader)
	{
		if(DownloadAssetsModal != null)
		{
			DownloadAssetsModal.SetDownloader(downloader);
			OpenInteractiveElement(DownloadAssetsModal);
		}
	}

	/// <summary>
	/// Only logs and hides the HUD; it opens no modal.
	/// </summary>
	internal void openTutorialLevelUp() {
		print("TUTORIAL LEVEL UP");
		topUI.hideHUD ();
	}

	/// <summary>
	/// Both sizes go to Init unchanged before the modal opens; nothing happens when the modal is
	/// missing.
	/// </summary>
	void ShowNoSpaceAvailablePopup(ulong spaceNeeded, ulong spaceAvailable)
	{
		if(NoSpaceAvailableModal != null)
		{
			NoSpaceAvailableModal.Init(spaceNeeded, spaceAvailable);
			OpenInteractiveElement(NoSpaceAvailableModal);
		}
	}

	/// <summary>
	/// Each error handler below opens its modal only when the lookup found one.
	/// </summary>
	void OnServerBusyError()
	{
		if(ServerBusyModal != null)
		{
			OpenInteractiveElement(ServerBusyModal);
		}
	}


	void OnServerError()
	{
		if(ServerErrorModal != null)
		{
			OpenInteractiveElement(ServerErrorModal);
		}
	}

	void OnSessionExpired()
	{
		if(SessionExpiredModal != null)
		{
			OpenInteractiveElement(SessionExpiredModal);
		}
	}

	void OnInternetConnectionLost()
	{
		if(NoInternetModal != null)
		{
			OpenInteractiveElement(NoInternetModal);
		}
	}

	/// <summary>
	/// A retry of the download runs only if the download modal is active and enabled; otherwise the
	/// restore just closes the no-internet modal.
	/// </summary>
	void OnInternetConnectionRestored()
	{
		if(NoInternetModal != null)
		{
			NoInternetModal.Close();
		}

		if(DownloadAssetsModal != null && DownloadAssetsModal.isActiveAndEnabled)
		{
			DownloadAssetsModal.RetryDownload();
		}
	}
}
