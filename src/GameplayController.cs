/*
 * Drives one race scene. Awake chooses the stage and environment, starts an asynchronous download
 * of the environment bundle and reads the stage map text from Resources. ScenePrepared runs once,
 * when the map text, the environment assets and, in multiplayer, opponent data are all present;
 * whichever of those arrives last triggers it, with Update polling for opponents. It then picks a
 * mode-specific handler in Adaptee, starts it and builds the race camera. After StartGame, Update,
 * LateUpdate and the pause hooks forward to that handler until the race is dropped, and most
 * public methods simply delegate to it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using FenvaLin.ResourcesManagement;
using FenvaLin.Player;
using System.Linq;
using System.Text;
using FenvaLin.ResourcesManagement.Loading;

public class GameplayController : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null outside this scene's lifetime.
    /// </summary>
    public static GameplayController Instance;

    /// <summary>
    /// Kept if assigned before ScenePrepared; otherwise ScenePrepared chooses it from the mode
    /// flags. Null until then.
    /// </summary>
    public GameplayControllerHandlerGeneric Adaptee;

    public List<Cyclist>  Cyclists = new List<Cyclist>();
    public List<Team>     Teams = new List<Team>();
    public List<Group>    Groups = new List<Group>();

    public List<Cyclist>  PlayerCyclists = new List<Cyclist>();

	public GameObject CyclistPrefab;
	public GameObject TrackGateFinishPrefab;
	public GameObject TrackGateIntermediateSprintPrefab;
	public GameObject TrackGateMountainPrefab;

	public GameObject TrackGateHardAscFinishPrefab;
	public GameObject TrackGateHardAscIntermediateSprintPrefab;
	public GameObject TrackGateHardAscMountainPrefab;

	public GameObject TrackGateLightAscFinishPrefab;
	public GameObject TrackGateLightAscIntermediateSprintPrefab;
	public GameObject TrackGateLightAscMountainPrefab;

    public GameObject RestockZonePrefab;

    public GameObject GameplayUIPrefab;

	public Camera MainCamera;
    public Camera CyclistCamera;
	public Camera ForegroundsCamera;

    public BelviniaBundleSceneLoader SceneLoader;

    // Game Core Variables
    string envBundleBeingLoaded;
    /// <summary>
    /// Null means no stage map text yet. Besides the Resources load in Awake,
    /// GenerateRandomEtapeStaticData can fill it for daily challenges.
    /// </summary>
    string loadedEtapeDefinitionFileText = null;
    bool environmentAssetsLoaded = false;
    /// <summary>
    /// Third gate for ScenePrepared; it is false only in multiplayer, until opponents arrive.
    /// </summary>
    bool teamsDataReady;

    public bool ScenePreparationStarted { get; private set; }
    public CompetitionType CompetitionType { get; private set; }
    public int CompetitionRawType { get; private set; }
    public bool IsTimeTrial { get { return false; } }
    public bool IsTeamTimeTrial { get { return false; } }
    public bool IsTutorial { get { return TutorialController.TEAM_TUTORIAL; } }
    public bool IsMultiplayer { get { return IsMultiplayerELO || IsMultiplayerWeeklyEvent || IsMultiplayerSpecialEvent; } }
    public bool IsMultiplayerWeeklyEvent { get; private set; }
    public bool IsMultiplayerELO { get; private set; }
    public bool IsMultiplayerSpecialEvent { get; private set; }

    private bool _MoraleFirstTimeUsedPopupShown;
    /// <summary>
    /// In the tutorial this always reads true, whatever was stored, so the first-use popup is
    /// treated as already shown.
    /// </summary>
    public bool MoraleFirstTimeUsedPopupShown {
        get {
            if (IsTutorial) {
                return true;
            }
            return _MoraleFirstTimeUsedPopupShown;
        }
        set {
            _MoraleFirstTimeUsedPopupShown = value;
        }
    }

    /// <summary>
    /// Filled once by GetCorrectEtapeData for multiplayer and reused for the rest of the scene.
    /// </summary>
    EtapeData multiplayerEtapeDataCache;

    public InGameCamera GameCamera;

    public Map Map;

    public bool Started;
    public bool Finished;
    public bool Dropped;
    public float StartTime;
    public float TimeOfFirstRiderFinished;
    public float EndTime;

    public Group Peloton;
    public Cyclist PlayerLeader;

    public int RoadLaneChosingCounter;

    public bool MoraleUsageBlocked = true;

    private void Awake()
    {
        Instance = this;

        PhysicsHelpers.LoadTrigonometryCaches();

        GameDataManager.Instance.CareerStateData.InitInside();

        // ELO and special events are forced off, so IsMultiplayer here equals whether a
        // multiplayer game was started.
        IsMultiplayerWeeklyEvent = GameDataManager.Instance.MultiplayerStateData.MultiplayerGameStarted;
        IsMultiplayerELO = false;
        IsMultiplayerSpecialEvent = false;

        // Career and tutorial races need no opponent data; multiplayer waits until Update sees at
        // least one opponent.
        teamsDataReady = true;
        if (IsMultiplayer)
        {
            teamsDataReady = false;
        }

		if (IsTutorial)
		{
			// The tutorial overrides the career selection with fixed step, page, competition and
			// stage ids, so the lookup below finds its stage.
			GameDataManager.Instance.CareerStateData.SetSelectedCareerStep(7);
			GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().SetSelectedPage(708);
			GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().SetSelectedCompetition(708);
			GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().SelectedEtapeId = 70801;
		}

        CompetitionStateData competitionData = GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
        long stageIdToLoad = competitionData.SelectedEtapeId;
        // A stage id missing from the list gives null, which falls back to a fixed environment
        // name and a null map file name.
        EtapeData currentEtapeData = competitionData.EtapesDataList.Find(e => e.StaticData.EtapeId == stageIdToLoad);
        string environmentToUse = currentEtapeData != null ? currentEtapeData.StaticData.EnvironmentTypeName : "CountrysideUnitedKingdom";
        if (GameDataManager.Instance.MultiplayerStateData.MultiplayerGameStarted)
        {
            // Multiplayer takes its stage from GetCorrectEtapeData, which also fills the cache
            // and, for a daily challenge, generates the stage and its map text.
            environmentToUse = GetCorrectEtapeData().StaticData.EnvironmentTypeName;
        }
        // Bundle names are the environment name lowercased with a prefix; for example,
        // CountrysideUnitedKingdom becomes environment-countrysideunitedkingdom.
        envBundleBeingLoaded = "environment-" + environmentToUse.ToLower();

        // prepare environment and graphics
        List<string> environmentAssetsToDownload = new List<string>() { envBundleBeingLoaded };
        GameObject environmentDownloader = new GameObject("EnvironmentDownloader");
        var environmentDownloaderComponent = environmentDownloader.AddComponent<BelviniaBundleDownloader>();
        // The downloader removes itself when done; success continues in
        // EnvironmentAssetsDownloaded and failure in EnvironmentDownloadFailed.
        environmentDownloaderComponent.SetAutoDestroy();
        environmentDownloaderComponent.SetFilesToDownload(environmentAssetsToDownload);
        environmentDownloaderComponent.RunDownloadingProcess(EnvironmentAssetsDownloaded, EnvironmentDownloadFailed);

        // Same fallback as the environment: no matching stage gives a null file name, and
        // multiplayer replaces it from the cached stage data.
        string stageFileName = currentEtapeData != null ? currentEtapeData.StaticData.MapFileName : null;
        if (GameDataManager.Instance.MultiplayerStateData.MultiplayerGameStarted)
        {
            stageFileName = GetCorrectEtapeData().StaticData.MapFileName;
        }
        // Resources.Load runs synchronously while the bundle download is still pending; with a
        // null or empty file name the path is just the folder.
        MapAssetFileLoaded(Resources.Load("Data/Maps/" + stageFileName) as TextAsset);

        // Static group finish time is reset for the new race.
        GroupManager.CyclistsGroupFinishTime = 0f;

        MoraleFirstTimeUsedPopupShown = PlayerProfile.Instance.GetMoraleIngameShown();
	}

    /// <summary>
    /// Second step after the download: loads the PrefabDatabase asset from the same bundle, and the
    /// loader removes itself afterwards.
    /// </summary>
    private void EnvironmentAssetsDownloaded()
    {
        GameObject environmentLoader = new GameObject("EnvironmentLoader");
        var environmentLoaderComponent = environmentLoader.AddComponent<BelviniaBundleAssetLoader>();
        environmentLoaderComponent.autoDestroy = true;
        environmentLoaderComponent.AssetBundleName = envBundleBeingLoaded;
        environmentLoaderComponent.AssetName = "PrefabDatabase";
        environmentLoaderComponent.StartLoading(EnvironmentLoaded);
    }
    private void EnvironmentDownloadFailed(System.Exception ex)
    {
        Helpers.AssertError(false, "MapBuilder::EnvironmentDownloadFailed: " + (ex != null ? ex.ToString() : "Exception is NULL"));
        // A failed download logs the exception and sends the player back to the main menu scene
        // instead of preparing the race.
        SceneRedirector.LoadScene("MainMenu", "menu-scene");
    }
    private void EnvironmentLoaded()
    {
        environmentAssetsLoaded = true;
        // Whichever of the map text and the environment arrives second starts preparation.
        if (loadedEtapeDefinitionFileText != null)
        {
            ScenePrepared() ;
        }
    }

	private void MapAssetFileLoaded(TextAsset xmlFile)
    {
        // Text is replaced only by a non-null asset, so map text generated during Awake for a
        // daily challenge is kept if no asset is found.
        if (xmlFile != null)
        {
            loadedEtapeDefinitionFileText = xmlFile.text;
        }

        if (environmentAssetsLoaded)
        {
            ScenePrepared();
        }
	}

	/// <summary>
	/// Runs at most once. The flag is set before any work so that reentrant calls return, and the
	/// checks defer it until map text, environment assets and teams data are all ready.
	/// </summary>
	private void ScenePrepared() {
        if (ScenePreparationStarted)
        {
            return;
        }
        if ((loadedEtapeDefinitionFileText == null) || (!environmentAssetsLoaded) || (!teamsDataReady))
        {
            return;
        }

        ScenePreparationStarted = true;

        Controller.Instance.InitCheck();
        // Load is a no-op if static data is already loaded.
        GameDataManager.Instance.Load();

		CompetitionStateData competitionStateData = null;
        if (!IsMultiplayer && !IsTutorial)
        {
            competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
        }

		// Only career races take the rules from the selected competition; tutorial and multiplayer
		// start from TOUR_DE_FRANCE_RULES_COMPETITION with raw type 0.
		CompetitionType = competitionStateData != null ? competitionStateData.StaticData.Type : CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
        CompetitionRawType = competitionStateData != null ? competitionStateData.StaticData.TypeRawValue : 0;

        if (IsMultiplayer)
        {
            // Daily challenges keep the default rules, while other events take the selected
            // event's type; VUELTA_A_ESPANA_RULES_COMPETITION additionally sets raw type 1.
            CompetitionType = GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallenge ? CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION : GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.Type;
            if (CompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
            {
                CompetitionRawType = 1;
            }
        }

        // The flags are tested in this order, so the tutorial takes precedence over a weekly
        // event, and any remaining non-multiplayer race gets the normal handler.
        if (Adaptee == null)
        {
            if (IsTimeTrial)
            {
            }
            else if (IsTeamTimeTrial)
            {
            }
            else if (IsTutorial)
            {
                Adaptee = new GameplayControllerHandlerTutorial(this);
            }
            else if (IsMultiplayerELO)
            {
            }
            else if (IsMultiplayerWeeklyEvent)
            {
                Adaptee = new GameplayControllerHandlerMultiplayerWeekly(this);
            }
            else if (IsMultiplayerSpecialEvent)
            {
            }
            else
            {
                Adaptee = new GameplayControllerHandlerNormal(this);
            }
        }

        // Start runs before the camera is built, and the camera then follows Cyclists[0], so the
        // list must hold at least one cyclist at this point.
        Adaptee.Start();

        GameCamera = new InGameCamera(MainCamera, CyclistCamera, ForegroundsCamera, MainCamera.transform, Map.TrackBeginPosition, Map.TrackEndPosition, Map.GetRoadHeight);
        GameCamera.SetCameraFollowedCyclist(Cyclists[0], true, false);

	}
		
	/// <summary>
	/// Before preparation, this only polls for multiplayer opponents and retries ScenePrepared once
	/// one exists; after it, it forwards to the handler only while the race is started and not
	/// dropped.
	/// </summary>
	private void Update ()
    {
        if (!ScenePreparationStarted)
        {
            if (!teamsDataReady)
            {
                if (IsMultiplayer)
                {
                    teamsDataReady = GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count >= 1;
                    if (teamsDataReady)
                        ScenePrepared();
                }
                else
                {
                    teamsDataReady = true;
                }
            }
            return;
        }

        if ((!Started) || (Dropped))
        {
            return;
        }

        Adaptee.Update();
	}

    void LateUpdate()
    {
        if (!ScenePreparationStarted)
        {
            return;
        }

        if ((!Started) || (Dropped))
        {
            return;
        }

        Adaptee.LateUpdate();
    }

    /// <summary>
    /// Losing focus is handled like a pause, and only after preparation has begun.
    /// </summary>
    void OnApplicationFocus(bool focused)
    {
        if (!ScenePreparationStarted)
        {
            return;
        }

        OnApplicationPause(!focused);
    }

    void OnApplicationPause(bool isPausing)
    {
        if (!ScenePreparationStarted)
        {
            return;
        }

        // Only a running, unfinished, non-tutorial race without a triggered faster finish is
        // paused, with the pause UI shown; a resume event changes nothing here.
        if (Started && !Finished && !Adaptee.EtapeFasterFinishTriggered && !IsTutorial)
        {
            if (isPausing)
            {
                Pause(true);
                GameplayUI.Instance.BottomUI.HandlePauseUI(true);
            }
        }
    }

    void OnDestroy()
    {
        // Handler cleanup runs only if a handler was created.
        if (Adaptee != null)
            Adaptee.OnDestroy();
        Instance = null;
    }

    /// <summary>
    /// Reads 0 until a handler exists.
    /// </summary>
    public float GetCurrentRaceTime()
    {
        if (Adaptee != null)
        {
            return Adaptee.GetCurrentRaceTime();
        }
        return 0f;
	}

    /// <summary>
    /// This method and the forwarding methods below dereference Adaptee without a check, so they
    /// need ScenePrepared to have run.
    /// </summary>
    public Cyclist GetCyclistById(int id, bool tryInactiveCyclists = false)
    {
        return Adaptee.GetCyclistById(id, tryInactiveCyclists);
	}
		
    public Cyclist GetCyclistByData(CyclistData data)
    {
        return Adaptee.GetCyclistByData(data);
	}

    public bool IsPaused()
    {
        return Adaptee.IsPaused();
    }

    public void Pause(bool pause)
    {
        Adaptee.Pause(pause);
    }
    public void PauseWithoutUI(bool pause)
    {
        Adaptee.PauseWithoutUI(pause);
    }

	public float GetFastForwardingSpeed()
	{
        return Adaptee.GetFastForwardingSpeed();
	}

	public void SetFastForwardingSpeed(float value)
	{
        Adaptee.SetFastForwardingSpeed(value);
	}

	public void ToggleFastForwardingSpeed()
	{
        Adaptee.ToggleFastForwardingSpeed();
	}

    /// <summary>
    /// Before a handler exists, loading progress reports a fixed 0.08.
    /// </summary>
    public float GetStartingProgress()
    {
        return Adaptee != null ? Adaptee.StartingProgress : 0.08f;
    }

    public bool IsEverythingLoaded()
    {
        return Adaptee != null ? Adaptee.EverythingLoaded : false;
    }

    /// <summary>
    /// Generated stage for daily challenges, reused while the map text also exists.
    /// </summary>
    EtapeStaticData dailyChallengeGeneratedEtapeStaticData;
    public void GenerateRandomEtapeStaticData()
    {
        // Regenerates unless both the stage and the map text exist, so calling it while either is
        // missing builds a new random stage.
        if ((dailyChallengeGeneratedEtapeStaticData != null) && (loadedEtapeDefinitionFileText != null))
        {
            return;
        }

        dailyChallengeGeneratedEtapeStaticData = new EtapeStaticData();
        dailyChallengeGeneratedEtapeStaticData.CompetitionId = 101;
        dailyChallengeGeneratedEtapeStaticData.EtapeId = 10101;
        dailyChallengeGeneratedEtapeStaticData.EtapeNumber = 1;
        dailyChallengeGeneratedEtapeStaticData.NameLocalizationId = string.Empty;
        dailyChallengeGeneratedEtapeStaticData.NameLocalizationParam = string.Empty;
        dailyChallengeGeneratedEtapeStaticData.DayOfTheWeek = 1;
        dailyChallengeGeneratedEtapeStaticData.DayOfTheMonth = 1;
        dailyChallengeGeneratedEtapeStaticData.Month = 1;
        dailyChallengeGeneratedEtapeStaticData.Year = 2016;
        dailyChallengeGeneratedEtapeStaticData.StartCity = string.Empty;
        dailyChallengeGeneratedEtapeStaticData.EndCity = string.Empty;
        // Distance is a random float from 2 to 5 km.
        dailyChallengeGeneratedEtapeStaticData.DistanceKM = UnityEngine.Random.Range(2f, 5f);
        dailyChallengeGeneratedEtapeStaticData.Type = EtapeType.ETAPE_NORMAL;
        dailyChallengeGeneratedEtapeStaticData.BestTimeTrialTime = 0f;
        dailyChallengeGeneratedEtapeStaticData.WorstTimeTrialTime = 0f;
        dailyChallengeGeneratedEtapeStaticData.MapFileName = string.Empty;
        // Random index over the whole list, since the integer Range excludes its upper bound; an
        // empty list makes this throw.
        dailyChallengeGeneratedEtapeStaticData.EnvironmentTypeName = GameDataManager.Instance.AvailableEnvironments[UnityEngine.Random.Range(0, GameDataManager.Instance.AvailableEnvironments.Count)];
        dailyChallengeGeneratedEtapeStaticData.FinishType = EtapeFinishType.ETAPE_FINISH_FLAT;
        dailyChallengeGeneratedEtapeStaticData.TimeSpaceContinuumCurvatureParam = 1.0f;
        dailyChallengeGeneratedEtapeStaticData.TimeFakingMultiplicator = 1.0f;
        dailyChallengeGeneratedEtapeStaticData.TerrainType = EtapeTerrainType.PLAINS;
        dailyChallengeGeneratedEtapeStaticData.SubType = EtapeSubType.NORMAL_FLAT;
        dailyChallengeGeneratedEtapeStaticData.IsMythical = false;
        dailyChallengeGeneratedEtapeStaticData.Country = "FRANCE";

        // Map width in tiles, from 80 to 249 because the upper bound is excluded.
        int length = UnityEngine.Random.Range(80, 250);
        StringBuilder sb = new StringBuilder(1000);
        sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><map version=\"1.0\" orientation=\"orthogonal\" renderorder=\"right-down\" width=\"");
        sb.Append(length.ToString());
        sb.Append("\" height=\"5\" tilewidth=\"32\" tileheight=\"32\" nextobjectid=\"4\"><tileset firstgid=\"1\" name=\"blocs_2014\" tilewidth=\"32\" tileheight=\"32\"><image source=\"blocs_2014.bmp\" width=\"256\" height=\"256\"/></tileset><layer name=\"Tile Layer 1\" width=\"");
        sb.Append(length.ToString());
        sb.Append("\" height=\"5\"><data encoding=\"csv\">\n");
        // Writes five CSV rows of length values each, the first all 2 and the other four all 0.
        // Each row ends with a newline instead of a comma; for example, length 3 gives 2,2,2
        // followed by four rows of 0,0,0.
        for (int i = 0; i < length; ++i)
        {
            sb.Append(i < length - 1 ? "2," : "2\n");
        }
        for (int i = 0; i < length; ++i)
        {
            sb.Append(i < length - 1 ? "0," : "0\n");
        }
        for (int i = 0; i < length; ++i)
        {
            sb.Append(i < length - 1 ? "0," : "0\n");
        }
        for (int i = 0; i < length; ++i)
        {
            sb.Append(i < length - 1 ? "0," : "0\n");
        }
        for (int i = 0; i < length; ++i)
        {
            sb.Append(i < length - 1 ? "0," : "0\n");
        }
        sb.Append("\n</data></layer><objectgroup name=\"Object Layer 1\"><object id=\"1\" name=\"Lusail Circuit\" x=\"-16\" y=\"64\" width=\"32\" height=\"32\"><properties><property name=\"name\" value=\"Lusail Circuit\"/></properties></object><object id=\"2\" name=\"Lusail Circuit\" x=\"3486\" y=\"58\" width=\"32\" height=\"32\"><properties><property name=\"name\" value=\"Lusail Circuit\"/></properties></object><object id=\"3\" name=\"MAPINFO\" x=\"0\" y=\"96\" width=\"32\" height=\"32\"><properties><property name=\"RealKilometersLength\" value=\"11\"/> </properties></object></objectgroup></map>");
        loadedEtapeDefinitionFileText = sb.ToString();

        // Gates and messages for the generated stage are read from this map text.
        SaveHelper.LoadStaticEtapeGatesAndMessages(dailyChallengeGeneratedEtapeStaticData, loadedEtapeDefinitionFileText);
    }

	/// <summary>
	/// For a daily challenge, a missing map text is generated on first request; otherwise the text
	/// from Awake is returned, which may be null.
	/// </summary>
	public string GetEtapeMapFileText()
	{
        if (IsMultiplayer && GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallenge)
        {
            if (loadedEtapeDefinitionFileText == null)
            {
                GenerateRandomEtapeStaticData();
            }
            return loadedEtapeDefinitionFileText;
        }

		return loadedEtapeDefinitionFileText;
	}
		
    public GameplayControllerHandlerGeneric GetAdaptee()
    {
        return Adaptee;
    }

    /// <summary>
    /// Multiplayer stage data is built once and cached, while career data is looked up through the
    /// current selection on every call.
    /// </summary>
    public EtapeData GetCorrectEtapeData()
    {
        if (IsMultiplayer)
        {
            if (multiplayerEtapeDataCache != null)
            {
                return multiplayerEtapeDataCache;
            }

            if (multiplayerEtapeDataCache == null)
            {
                if (GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallenge)
                {
                    GenerateRandomEtapeStaticData();
                    multiplayerEtapeDataCache = new EtapeData(dailyChallengeGeneratedEtapeStaticData);
                }
                else
                {
                    // Non-daily events find their stage by the selected event's tournament type
                    // and LeftStageStarted.
                    multiplayerEtapeDataCache = new EtapeData(GameDataManager.Instance.MultiplayerStateData.FindMultiplayerEtapeData(GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.TournamentType, GameDataManager.Instance.MultiplayerStateData.LeftStageStarted));
                }
            }
            return multiplayerEtapeDataCache;
        }
        else
        {
            return GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().GetSelectedEtapeData();
        }
    }

	/// <summary>
	/// Ignored until a handler exists. Started is set first, so Update and LateUpdate forward to
	/// the handler from the next frame on.
	/// </summary>
	public void StartGame()
	{
        if (Adaptee != null)
        {
            Started = true;
            Adaptee.StartGame();
			GameCamera.SetDefaultCameraZoom();
            SendAnalytics("Start");
        }
	}

	/// <summary>
	/// Dropped is set even without a handler, which stops the Update and LateUpdate forwarding.
	/// </summary>
	public void Quit()
	{
		this.Dropped = true;
        if (Adaptee != null)
        {
            Adaptee.Quit();
            SendAnalytics("Quit");
        }
	}

    /// <summary>
    /// Builds a design event name from the mode. For example, Start with event id 5 and stage id 12
    /// gives Start:MultiEventId_5:EtapeId_12; daily challenges use the challenge id instead, and
    /// career races add the career step and competition ids. Nothing is sent when the challenge,
    /// event or competition data is null.
    /// </summary>
    public void SendAnalytics(string eventName)
    {
        if (IsMultiplayer)
        {
            if (GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallenge)
            {
                DailyChallengeData dailyChallengeData = GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData;
                if (dailyChallengeData != null)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":DailyChallengeId_" + dailyChallengeData.StaticData.ChallengeID);
                }
            }
            else
            {
                MultiEventData multiEvent = GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData;
                if (multiEvent != null)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":MultiEventId_" + multiEvent.StaticData.EventID + ":EtapeId_" + GameDataManager.Instance.MultiplayerStateData.SelectedEtapeId);
                }
            }
        }
        else
        {
            CompetitionStateData competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
            if (competitionStateData != null)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":CareerStepId_" + competitionStateData.PageReference.CareerStepReference.StaticData.CareerStepId + ":CompetitionId_" + competitionStateData.StaticData.CompetitionId + ":EtapeId_" + competitionStateData.GetSelectedEtapeData().StaticData.EtapeId);
            }
        }
    }

    public void TutorialActionDone()
    {
        Adaptee.TutorialActionDone();
    }
}
