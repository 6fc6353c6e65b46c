/*
 * Holds the game's static tables and the player's career state behind a singleton, and tracks how
 * long the game has run. Load fills the static tables once, and only after the downloaded
 * spreadsheets report loaded, refreshing server time and languages first. LoadDynamicData then
 * builds career state from those tables and loads the player and multiplayer state, so it needs
 * Load to have finished. Update accumulates unscaled play time, while OnApplicationPause drops or
 * refreshes the server time and flags the next frame's delta to be skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.ResourcesManagement;
using FenvaLin.Localization;
using FenvaLin.Player;

public class GameDataManager : Singleton<GameDataManager>
{
    /// <summary>
    /// Environment names; the gameplay controller picks a random entry for generated
    /// daily-challenge stages, so the list should not be empty there.
    /// </summary>
    public List<string>                                 AvailableEnvironments;
    public List<JerseyStaticData>                       JerseysStaticDataList;
    public List<TeamStaticData>                         TeamsStaticDataList;
    public List<CyclistStaticData>                      CyclistsStaticDataList;
    public BikeStaticData                               BikeStaticData;
    public List<ChallengeStaticData>                    ChallengesStaticDataList;
    public Dictionary<int, EtapeGateTypeStaticData>     EtapeGateTypeStaticDataDictionary;
    public List<CyclistAIObjectiveStaticData>           AIObjectiveStaticDataList;
    public CareerStaticData                             CareerStaticData;
    public List<MultiplayerPlayerStaticData>            TournamentsFakePlayerList;
    public LevelStaticData                              LevelStaticData;
    public List<TicketsStaticData>                      TicketsStaticData;
    public List<MultiEventStaticData>                   WeeklyEventStaticDataList;
    public List<MultiEventStaticData>                   BronzeEventsStaticDataList;
    public List<MultiEventStaticData>                   SilverEventsStaticDataList;
    public List<MultiEventStaticData>                   GoldEventsStaticDataList;
    public List<DailyChallengeStaticData>               DailyChallengesStaticDataList;
    public List<Belvinia.Entities.LeagueConfig>         LeagueInfoList;
    public List<BelviniaLeagueLevelUpReward>            LeagueLevelUpRewardsList;
    public List<string>                                 FlagsStaticDataList;
    public Dictionary<MoraleInfluenceType, int>         MoraleInfluences;
    public Dictionary<MoraleItemType, int>              MoraleItemsCost;
    public Dictionary<LeagueCategory, int>              MoraleMaxValue;

    // All game
    public CareerStateData CareerStateData;    // Here we saved what the player did, have and what he is doing

    /// <summary>
    /// Assumes the two ticket entries are a pass and a tour ticket in either order: if entry 0
    /// isn't a PlayPass, entry 1 is returned unchecked, so the list must hold at least two entries.
    /// </summary>
    public TicketsStaticData PlaypassStaticData
    {
        get { return TicketsStaticData[0].TicketType == TicketType.PlayPass ? TicketsStaticData[0] : TicketsStaticData[1]; }
    }

    public TicketsStaticData TourTicketStaticData
    {
        get { return TicketsStaticData[0].TicketType == TicketType.TourTicket ? TicketsStaticData[0] : TicketsStaticData[1]; }
    }

    /// <summary>
    /// Not stored here; each read goes through the PlayerProfile singleton.
    /// </summary>
    public PlayerStateData PlayerStateData
    {
        get { return PlayerProfile.Instance.PlayerStateData; }
    }

    public MultiplayerStateData MultiplayerStateData
    {
        get { return PlayerProfile.Instance.MultiplayerStateData; }
    }

    /// <summary>
    /// One-shot guard for Load; the dynamic-data guard below is its public counterpart.
    /// </summary>
    bool isStaticDataLoaded = false;
    public bool isDynamicDataLoaded = false;

    /// <summary>
    /// Does nothing until the spreadsheets are loaded, so callers can retry it. The flag is set
    /// before loading, so once the spreadsheets are ready this runs a single time and later calls
    /// skip it.
    /// </summary>
    public void Load()
    {
        if (!isStaticDataLoaded && DownloadedSpreadsheetData.SpreadsheetsLoaded)
        {
            isStaticDataLoaded = true;

            ServerTime.Update();
            LocalizationManager.Instance.LoadLanguages();
            this.LoadStaticData();
        }
    }

    void LoadStaticData()
    {
        AvailableEnvironments = SaveHelper.LoadStaticAvailableEnvironmentsNames();
        JerseysStaticDataList = SaveHelper.LoadStaticJerseysData();
        CyclistsStaticDataList = SaveHelper.LoadStaticCyclistsData();
        // Teams are built from the cyclist and jersey lists, so those two must load first.
        TeamsStaticDataList = SaveHelper.LoadStaticTeamsData(CyclistsStaticDataList, JerseysStaticDataList);
        BikeStaticData = new BikeStaticData();
        EtapeGateTypeStaticDataDictionary = SaveHelper.LoadStaticEtapeGateTypesData();
        AIObjectiveStaticDataList = SaveHelper.LoadCyclistAIObjectiveStaticDataList();
        CareerStaticData = SaveHelper.LoadStaticCareerData();
        TournamentsFakePlayerList = SaveHelper.LoadStaticTournamentsFakePlayersData();
        LevelStaticData = SaveHelper.LoadLevelStaticData();
        TicketsStaticData = SaveHelper.LoadTicketsStaticData();
        WeeklyEventStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2016_static_weekly_events");
        BronzeEventsStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2016_static_bronze_events");
        SilverEventsStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2016_static_silver_events");
        GoldEventsStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2016_static_gold_events");
        DailyChallengesStaticDataList = SaveHelper.LoadDailyChallengesStaticData();
        LeagueLevelUpRewardsList = SaveHelper.LoadLeagueLevelUpRewardsList();
        FlagsStaticDataList = SaveHelper.LoadFlagsStaticDataList();
        MoraleInfluences = SaveHelper.LoadMoraleInfluencesStaticDataDictionary();
        MoraleItemsCost = SaveHelper.LoadMoraleItemsCostStaticDataDictionary();
        MoraleMaxValue = SaveHelper.LoadMoraleMaxValueStaticDataDictionary();

        // Runs last, after every table above has been filled.
        for (int i = 0; i < CareerStaticData.CareerSteps.Count; ++i)
        {
            CareerStaticData.CareerSteps[i].InitializeDependencies();
        }
    }

    /// <summary>
    /// Needs Load done first: JerseysStaticDataList is dereferenced below, and career state is
    /// built from CareerStaticData.
    /// </summary>
    public void LoadDynamicData()
    {
        if (!isDynamicDataLoaded)
        {
            isDynamicDataLoaded = true;
            CareerStateData = new CareerStateData(CareerStaticData);
            PlayerProfile.Instance.LoadPlayerStateData();
            PlayerProfile.Instance.LoadMultiplayerStateData();
            this.CareerStateData.Init();

            // Grants every free jersey (Cost zero or less) the player doesn't own yet, and writes
            // back only when something was added. For example, bought {3} with free jerseys 1 and
            // 3 becomes {3, 1} and is saved, while bought {1, 3} is left untouched.
            bool savePlayerData = false;
            List<int> boughtJerseys = PlayerProfile.Instance.GetBoughtJerseysIds();
            List<JerseyStaticData> defaultOwnedJerseys = JerseysStaticDataList.FindAll(j => j.Cost <= 0).ToList();
            for (int iDefaultJersey = 0; iDefaultJersey < defaultOwnedJerseys.Count; ++iDefaultJersey)
            {
                if (!boughtJerseys.Contains(defaultOwnedJerseys[iDefaultJersey].JerseyDataId))
                {
                    boughtJerseys.Add(defaultOwnedJerseys[iDefaultJersey].JerseyDataId);
                    savePlayerData = true;
                }
            }

            if (savePlayerData)
            {
                PlayerProfile.Instance.SetBoughtJerseysIds(boughtJerseys);
            }
        }
    }

    private float gameLaunchedTime = 0;

    /// <summary>
    /// Adds unscaled time so that a slowed or zero time scale still counts, except on the first
    /// frame after a pause or focus change.
    /// </summary>
    void Update()
    {
        if (toIgnoreNextDeltaTime)
        {
            toIgnoreNextDeltaTime = false;
        }
        else
        {
            gameLaunchedTime += Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Set by OnApplicationPause so that the frame after resuming is not counted, since its delta
    /// would span the time spent paused.
    /// </summary>
    bool toIgnoreNextDeltaTime = false;

    void OnApplicationPause(bool pauseStatus)
    {
        toIgnoreNextDeltaTime = true;

        // Going to the background drops the cached server time; on return it is fetched again only
        // if it is not already current.
        if (pauseStatus)
        {
            ServerTime.InvalidateServerTime();
        }
        else if (!ServerTime.IsUpdated)
        {
            ServerTime.Update();
        }
    }

    public float GetGameLaunchTime()
    {
        return gameLaunchedTime;
    }
}
