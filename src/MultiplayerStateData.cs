/*
 * Keeps the player's multiplayer state: progress for each tournament type, the current daily
 * challenge, and flags for the game being played. It turns that state into a JSON string and
 * restores it from one. Static event definitions come from GameDataManager lists: the code picks
 * the entry whose start/end window contains ServerTime.Now and caches it per type until it
 * expires. Actions such as StartEvent, LaunchStage and ClaimRewardsAndFinish refresh or change the
 * MultiEventData for a type, then call Save. Several methods index MultiEventsData[type] directly,
 * so UpdatePlayerEventData or IsPlayerEventOutdated must first create that entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FenvaLin.Player;
using UnityEngine;

public class MultiplayerStateData
{
    public string Timestamp { get; set; }
    public DailyChallengeData CurrentDailyChallengeData;


    private const string MULTIPLAYER_STATE_SAVE_TAG = "MultiplayerStateData";

    /// <summary>
    /// Values may be null. UpdatePlayerEventData and IsPlayerEventOutdated add a null placeholder
    /// for a type, and ClaimRewardsAndFinish sets the entry to null after claiming, so readers
    /// check both the key and the value.
    /// </summary>
    public Dictionary<TournamentType, MultiEventData> MultiEventsData = new Dictionary<TournamentType, MultiEventData>(); //Key: Tournament Type, Value: MultiEventData


    #region Static Data Related


    /// <summary>
    /// Cached static definitions, filled by GetCurrentEvent and GetCurrentDailyChallenge and reused
    /// until their EndTime passes; they are not part of the saved JSON.
    /// </summary>
    private MultiEventStaticData _currentStandardEvent; //To initialize once 
    private MultiEventStaticData _currentBronzeEvent; //To initialize once
    private MultiEventStaticData _currentSilverEvent; //To initialize once 
    private MultiEventStaticData _currentGoldEvent; //To initialize once 
    private DailyChallengeStaticData _currentDailyChallenge; //To initialize once 


    #endregion

    #region Register/Save Data And Retrieve Data


    /// <summary>
    /// Each child value is the child's own JSON string, so the output is JSON holding encoded
    /// strings; LoadFromJSON hands those strings back to the children to decode. For example, a
    /// standard event and a gold event are saved under "PlayerWeeklyEvent" and
    /// "GOLD_ONLY_SAVE_DATA".
    /// </summary>
    public string SaveToJSON()
    {
        var hash = new Hashtable();

        hash["Timestamp"] = Timestamp;

        foreach (var playerEvent in MultiEventsData.Values)
        {
            // Null entries (placeholders or claimed events) are skipped, so a claimed event has no
            // key in the saved data.
            if (playerEvent != null)
            {
                hash[GetMultiEventSaveKey(playerEvent.TournamentType)] = playerEvent.SaveToJSON();
            }
        }

        if(CurrentDailyChallengeData != null)
        {
            hash["DailyChallenge"] = CurrentDailyChallengeData.SaveToJSON();
        }

        var result = MiniJSON.JsonEncode(hash);

        return result;
    }

    /// <summary>
    /// A null json leaves the state untouched. Entries for types that have no key in the json are
    /// kept as they are, not cleared.
    /// </summary>
    public void LoadFromJSON(string json)
    {
        if (json != null)
        {
            var hash = (Hashtable)MiniJSON.JsonDecode(json);

            // A failed decode gives null; the method returns early and keeps the current state.
            if (hash == null)
            {
                Debug.LogWarning("[MultiplayerStateData] Hash is null, something went wrong!");
                return;
            }

            if (hash.ContainsKey("Timestamp"))
                Timestamp = (string)hash["Timestamp"];
            
            // The loop walks the enum values, not the saved keys, so a saved key with no matching
            // TournamentType is ignored.
            foreach (TournamentType type in Enum.GetValues(typeof(TournamentType)))
            {
                if (hash.ContainsKey(GetMultiEventSaveKey(type)))
                {
                    if (!MultiEventsData.ContainsKey(type))
                    {
                        MultiEventsData.Add(type, new MultiEventData());
                    }

                    if (MultiEventsData[type] == null)
                    {
                        MultiEventsData[type] = new MultiEventData();
                    }
                    
                    // Event values were saved as strings, so ToString returns the nested JSON
                    // text.
                    MultiEventsData[type].LoadFromJSON(hash[GetMultiEventSaveKey(type)].ToString());
                }
            }

            if (hash.ContainsKey("DailyChallenge"))
            {
                if(CurrentDailyChallengeData == null)
                {
                    CurrentDailyChallengeData = new DailyChallengeData();
                }
                CurrentDailyChallengeData.LoadFromJSON((string)hash["DailyChallenge"]);
            }

        }
    }

    /// <summary>
    /// STANDARD uses a fixed key, and every other type uses its enum name plus a suffix; changing
    /// either form stops existing saves from loading into that type.
    /// </summary>
    private string GetMultiEventSaveKey(TournamentType type)
    {
        if(type == TournamentType.STANDARD)
        {
            return "PlayerWeeklyEvent";
        }
        
        return type.ToString() + "_SAVE_DATA";
    }


    #endregion


    #region Common Region

    public int SelectedEtapeId;


    #endregion

    #region Refills

    public int CompetitionTypeId;

    public void CheckPlayPassRefill()
    {
        var gameDataManager = GameDataManager.Instance;
        
        var playerStateData = gameDataManager.PlayerStateData;
        playerStateData.CheckPlaypassRefill();
    }

    #endregion

    #region PlayInside State Management

    /// <summary>
    /// All persistence goes through PlayerProfile, and every state-changing method below ends with
    /// this call.
    /// </summary>
    public void Save()
    {
        var currentPlayer = PlayerProfile.Instance;

        currentPlayer.SaveMultiplayerStateData(null);
    }

    #endregion

    #region Timing

    /// <summary>
    /// Uses the end time of the player's initialized event first, then the current static event. If
    /// there is neither, the result is zero. The result is negative once the event has ended:
    /// EndTime 10:00 with now 10:05 gives −5 minutes.
    /// </summary>
    public TimeSpan TournamentTimeLeft(TournamentType type)
    {
        var endTime = ServerTime.Now;

        if (MultiEventsData.ContainsKey(type) && MultiEventsData[type] != null && MultiEventsData[type].StaticData != null)
        {
            endTime = MultiEventsData[type].StaticData.EndTime;
        }
        else
        {
            var current = GetCurrentEvent(type);
            endTime = (current != null) ? current.EndTime : ServerTime.Now;
        }

        return endTime.Subtract(ServerTime.Now);
    }

    #endregion

    #region Multiplayer Management

    public bool IsPlayingDailyChallenge;
    public bool MultiplayerGameStarted;

    /// <summary>
    /// Needs an active event for the type, because UpdatePlayerEventData fills the entry only when
    /// GetCurrentEvent finds one.
    /// </summary>
    public void StartEvent(TournamentType type)
    {
        UpdatePlayerEventData(type);

        MultiEventsData[type].StartEvent();

        Save();
    }

    public MultiEventData SelectedMultiEventData;

    /// <summary>
    /// Makes sure the key exists, possibly with a null value. When a current static event exists,
    /// it reuses any existing instance and calls Init on it with that event each time.
    /// </summary>
    public void UpdatePlayerEventData(TournamentType type)
    {
        if (!MultiEventsData.ContainsKey(type))
        {
            MultiEventsData.Add(type, null);
        }

        var playerEvent = GetCurrentEvent(type);

        if (playerEvent != null)
        {
            if (MultiEventsData[type] == null)
            {
                MultiEventsData[type] = new MultiEventData();
            }

            MultiEventsData[type].Init(playerEvent, type);
        }
    }

    /// <summary>
    /// The entry is set to null right after the call returns, not when the callback fires, so the
    /// Save below already leaves this event out.
    /// </summary>
    public void ClaimRewardsAndFinish(TournamentType type, Action<bool> callback)
    {
        MultiEventsData[type].ClaimRewardsAndFinish(callback);
        MultiEventsData[type] = null;
        Save();
    }

    public bool LeftStageStarted;

    /// <summary>
    /// Needs a non-null entry for the type. Consumes a play pass, marks a multiplayer (non-daily)
    /// game as started, and stores which side was chosen along with a reference to the event data.
    /// </summary>
    public void LaunchStage(TournamentType type, bool isLeftStage, int selectedTeamId)
    {
        MultiEventsData[type].LaunchStage(isLeftStage, selectedTeamId);
        GameDataManager.Instance.PlayerStateData.ConsumePlaypass();
        IsPlayingDailyChallenge = false;

        SelectedMultiEventData = MultiEventsData[type];
        MultiplayerGameStarted = true;
        LeftStageStarted = isLeftStage;

        Save();
    }

    public List<TeamData> CurrentMultiplayerOpponents = new List<TeamData>();

    #endregion

    #region Events Management

    /// <summary>
    /// This check has side effects: it creates a placeholder key and tries to fill it from the
    /// current static event. It returns true when there is no data or no static data; otherwise it
    /// returns whether EndTime has passed.
    /// </summary>
    public bool IsPlayerEventOutdated(TournamentType type)
    {
        if (!MultiEventsData.ContainsKey(type))
        {
            MultiEventsData.Add(type, null);
        }

        if(MultiEventsData.ContainsKey(type) && MultiEventsData[type] == null )
        {
            UpdatePlayerEventData(type);
        }

        if (MultiEventsData.ContainsKey(type) && (MultiEventsData[type] == null || MultiEventsData[type].StaticData == null))
        {
            return true;
        }

        return MultiEventsData[type].StaticData.EndTime < ServerTime.Now;
    }

    public EtapeStaticData FindMultiplayerEtapeData(TournamentType type, bool leftClicked)
    {
        if(MultiEventsData.ContainsKey(type) && MultiEventsData[type] != null)
        {
            // Both branches below replace this starting value.
            var etapeId = 1010101L;

            //Find Etape
            if (leftClicked)
            {
                etapeId = MultiEventsData[type].StaticData.LeftStageEtapeId;
            }
            else
            {
                etapeId = MultiEventsData[type].StaticData.RightStageEtapeId;
            }

            //Find CareerStep
            for (var i = 0; i < GameDataManager.Instance.CareerStaticData.CareerSteps.Count; i++)
            {
                var step = GameDataManager.Instance.CareerStaticData.CareerSteps[i];

                for (var j = 0; j < step.Pages.Count; j++)
                {
                    var page = step.Pages[j];

                    for (var k = 0; k < page.Competitions.Count; k++)
                    {
                        var etape = page.Competitions[k].EtapeStaticDataList.Find(e => e.EtapeId == etapeId);
                        if(etape != null)
                        {
                            return etape;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Needs the etape lookup to succeed for the event's type and side. For each gate it adds the
    /// point values for j = 1 to 5 for the chosen jersey. Jerseys other than sprint and mountain
    /// add nothing, so they return 0.
    /// </summary>
    public int MaxGainedPointsInStage(MultiEventData weeklyEventData, bool isLeft, JerseyType jersey)
    {
        GameDataManager.Instance.CareerStateData.InitInside();
        
        var chosenEtape = FindMultiplayerEtapeData(weeklyEventData.TournamentType, isLeft);

        var maxPoints = 0;

        for (var i = 0; i < chosenEtape.EtapeGatesStaticData.Length; i++)
        {
            var chosenGate = chosenEtape.EtapeGatesStaticData[i];

            // j runs from 1 to 5 inclusive, so three gates give fifteen lookups.
            for (var j = 1; j <= 5; j++)
            {
                if (jersey == JerseyType.SPRINT_RANKING_JERSEY)
                {
                    maxPoints += StatisticsHelper.SprintPointForGate(chosenEtape, chosenGate, j, (int)weeklyEventData.StaticData.Type);
                }
                else if (jersey == JerseyType.MOUNTAIN_RANKING_JERSEY)
                {
                    maxPoints += StatisticsHelper.MountainPointForGate(chosenEtape, chosenGate, j, (int)weeklyEventData.StaticData.Type);
                }
            }
        }

        return maxPoints;
    }

    /// <summary>
    /// Picks the cache field and static list for the type; values not listed fall back to STANDARD.
    /// </summary>
    public MultiEventStaticData GetCurrentEvent(TournamentType type)
    {
        MultiEventStaticData currentEvent = null;
        List<MultiEventStaticData> datas = null;

        switch (type)
        {
            case TournamentType.STANDARD:
            default:
                currentEvent = _currentStandardEvent;
                datas = GameDataManager.Instance.WeeklyEventStaticDataList;
                break;
            case TournamentType.BRONZE_ONLY:
                currentEvent = _currentBronzeEvent;
                datas = GameDataManager.Instance.BronzeEventsStaticDataList;
                break;
            case TournamentType.SILVER_ONLY:
                currentEvent = _currentSilverEvent;
                datas = GameDataManager.Instance.SilverEventsStaticDataList;
                break;
            case TournamentType.GOLD_ONLY:
                currentEvent = _currentGoldEvent;
                datas = GameDataManager.Instance.GoldEventsStaticDataList;
                break;
        }

        // While server time is not updated, the method returns null even if a cached event exists.
        if (ServerTime.IsUpdated)
        {
            // A new scan happens only when the cache is empty or expired. For example, a cached
            // EndTime of 9:00 checked at 9:30 triggers a rescan.
            if (currentEvent == null || currentEvent.EndTime < ServerTime.Now)
            {
                if (datas != null)
                {
                    foreach (var eventData in datas)
                    {
                        // Both bounds are strict, so an event whose StartTime equals now does not
                        // match yet. The first matching entry in list order wins.
                        if (eventData.StartTime < ServerTime.Now && ServerTime.Now < eventData.EndTime)
                        {
                            switch (type)
                            {
                                case TournamentType.STANDARD:
                                default:
                                	_currentStandardEvent = eventData;
                                	return _currentStandardEvent;
                                case TournamentType.BRONZE_ONLY:
                                    _currentBronzeEvent = eventData;
                                    return _currentBronzeEvent;
                                case TournamentType.SILVER_ONLY:
                                    _currentSilverEvent = eventData;
                                    return _currentSilverEvent;
                                case TournamentType.GOLD_ONLY:
                                    _currentGoldEvent = eventData;
                                    return _currentGoldEvent;
                            }
                        }
                    }
                }

                // No active event leaves the expired cache in place and returns null.
                return null;
            }
            return currentEvent;
        }
        return null;
    }

    /// <summary>
    /// Scans the list each time, with no cache and no ServerTime.IsUpdated check, so it can return
    /// true while GetCurrentEvent returns null.
    /// </summary>
    public bool TournamentIsOngoing(TournamentType type)
    {
        List<MultiEventStaticData> datas = null;

        switch (type)
        {
            case TournamentType.STANDARD:
            default:
                datas = GameDataManager.Instance.WeeklyEventStaticDataList;
                break;
            case TournamentType.BRONZE_ONLY:
                datas = GameDataManager.Instance.BronzeEventsStaticDataList;
                break;
            case TournamentType.SILVER_ONLY:
                datas = GameDataManager.Instance.SilverEventsStaticDataList;
                break;
            case TournamentType.GOLD_ONLY:
                datas = GameDataManager.Instance.GoldEventsStaticDataList;
                break;
        }

        if (datas != null)
        {
            foreach (var eventData in datas)
            {
                if (eventData.StartTime < ServerTime.Now && ServerTime.Now < eventData.EndTime)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null both for a missing key and for a null placeholder.
    /// </summary>
    public MultiEventData GetMultiEventData(TournamentType type)
    {
        if (MultiEventsData.ContainsKey(type) && MultiEventsData[type] != null)
        {
            return MultiEventsData[type];
        }
        return null;
    }

    #endregion

    #region Daily Challenge

    /// <summary>
    /// May create CurrentDailyChallengeData as a side effect when a challenge is active.
    /// </summary>
    public bool IsDailyChallengeOutdated()
    {
        if (CurrentDailyChallengeData == null)
        {
            UpdateDailyChallengeData();
        }

        if (CurrentDailyChallengeData == null || CurrentDailyChallengeData.StaticData == null)
        {
            return true;
        }

        return CurrentDailyChallengeData.StaticData.EndTime < ServerTime.Now;
    }

    /// <summary>
    /// When no challenge is active, the existing data is left as it is.
    /// </summary>
    public void UpdateDailyChallengeData()
    {
        var playerEvent = GetCurrentDailyChallenge();

        if (playerEvent != null)
        {
            if(CurrentDailyChallengeData == null)
            {
                CurrentDailyChallengeData = new DailyChallengeData();
            }

            CurrentDailyChallengeData.Init(playerEvent);
        }
    }

    /// <summary>
    /// Same caching and strict time-window rules as GetCurrentEvent, but for the single daily
    /// challenge list.
    /// </summary>
    public DailyChallengeStaticData GetCurrentDailyChallenge()
    {
        if (ServerTime.IsUpdated)
        {
            if (_currentDailyChallenge == null || _currentDailyChallenge.EndTime < ServerTime.Now)
            {
                if (GameDataManager.Instance.DailyChallengesStaticDataList != null)
                {
                    foreach (var eventData in GameDataManager.Instance.DailyChallengesStaticDataList)
                    {
                        if (eventData.StartTime < ServerTime.Now && ServerTime.Now < eventData.EndTime)
                        {
                            _currentDailyChallenge = eventData;
                            return _currentDailyChallenge;
                        }
                    }
                }

                return null;
            }
            return _currentDailyChallenge;
        }
        return null;
    }

    /// <summary>
    /// Needs an active challenge or existing CurrentDailyChallengeData.
    /// </summary>
    public void StartDailyChallenge()
    {
        UpdateDailyChallengeData();

        CurrentDailyChallengeData.StartChallenge();

        Save();
    }

    /// <summary>
    /// Prefers the stored challenge's end time, then the current static one, and otherwise returns
    /// zero; the result is negative after expiry.
    /// </summary>
    public TimeSpan DailyChallengeTimeLeft()
    {
        var endTime = ServerTime.Now;

        if (CurrentDailyChallengeData != null && CurrentDailyChallengeData.StaticData != null)
        {
            endTime = CurrentDailyChallengeData.StaticData.EndTime;
        }
        else
        {
            var current = GetCurrentDailyChallenge();
            endTime = (current != null) ? current.EndTime : ServerTime.Now;
        }

        return endTime.Subtract(ServerTime.Now);
    }

    /// <summary>
    /// Needs existing CurrentDailyChallengeData. SelectedMultiEventData and LeftStageStarted are
    /// not touched here and keep their previous values.
    /// </summary>
    public void LaunchDailyChallenge(int selectedTeamId)
    {
        CurrentDailyChallengeData.LaunchStage(selectedTeamId);
        GameDataManager.Instance.PlayerStateData.ConsumePlaypass();
        IsPlayingDailyChallenge = true;

        MultiplayerGameStarted = true;

        Save();
    }

    /// <summary>
    /// Like TournamentIsOngoing, this ignores ServerTime.IsUpdated and the cache.
    /// </summary>
    public bool DailyChallengeIsOngoing()
    {
        if(GameDataManager.Instance.DailyChallengesStaticDataList != null)
        {
            foreach (var eventData in GameDataManager.Instance.DailyChallengesStaticDataList)
            {
                if (eventData.StartTime < ServerTime.Now && ServerTime.Now < eventData.EndTime)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The data is set to null as soon as the claim call returns, before the callback runs, and
    /// Save then leaves out the "DailyChallenge" key.
    /// </summary>
    public void ClaimDailyChallengeRewardsAndFinish(Action<bool> callback)
    {
        CurrentDailyChallengeData.ClaimRewardsAndFinish(callback);
        CurrentDailyChallengeData = null;
        Save();
    }

    #endregion
}
