/*
 * Tracks the player's progress in one weekly event: launches per stage, participation reward tiers
 * claimed, and standing on three jersey leaderboards. Progress round-trips through SaveToJSON and
 * LoadFromJSON, and LoadFromJSON restores static data by EventID. LaunchStage counts a
 * participation, picks the player's team and requests opponents, topping them up with bots to 20
 * in MultiplayerStateData. Leaderboards must be fetched before ranks or scores, because those
 * calls target LeaderboardsService's shared CurrentLeaderboard, which each method sets just before
 * calling BelviniaManager. Ranks then select jersey rewards from the static data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using Belvinia.Entities.Inventory;
using Belvinia.Entities;
using Belvinia.Services;
using FenvaLin;
using Belvinia;
using FenvaLin.Player;
using System.Xml.Serialization;
using Belvinia.Entities.RelationElements;

public class WeeklyEventData
{

    /// <summary>
    /// Null until Init or LoadFromJSON resolves an event; stage limits, reward lookups and
    /// leaderboard names all read it.
    /// </summary>
    public WeeklyEventStaticData StaticData;
    public bool IsStarted { get; private set; }
    public int LeftStageParticipations { get; private set; }
    public int RightStageParticipations { get; private set; }
    /// <summary>
    /// Number of participation reward tiers already granted, compared as a one-based tier count
    /// against StaticData.ParticipationRewards.
    /// </summary>
    public int ParticipationRewardsClaimed { get; private set; }
    public int ParticipationsInTotal { get { return LeftStageParticipations + RightStageParticipations; } }


    /// <summary>
    /// Stored by FetchLeaderboards; the score-reading methods below return without calling back
    /// while their board is still null.
    /// </summary>
    private Leaderboard YellowJerseyLeaderboard;
    private Leaderboard GreenJerseyLeaderboard;
    private Leaderboard PolkaDotJerseyLeaderboard;
    private const string LEADERBOARD_YELLOW_NAME = "LB_WEEKLY_EVENT_YELLOW";
    private const string LEADERBOARD_GREEN_NAME = "LB_WEEKLY_EVENT_GREEN";
    private const string LEADERBOARD_POLKA_NAME = "LB_WEEKLY_EVENT_POLKA";

    /// <summary>
    /// Last rank entries returned for the player; null means unknown, which the properties below
    /// turn into rank 0 and score -1.
    /// </summary>
    private Score yellowRank;
    private Score greenRank;
    private Score polkaRank;

    public int YellowRank { get { return GetPlayerRank(yellowRank); } }
    public int GreenRank { get { return GetPlayerRank(greenRank); } }
    public int PolkaRank { get { return GetPlayerRank(polkaRank); } }

    public int YellowScore { get { return GetPlayerScore(yellowRank); } }
    public int GreenScore { get { return GetPlayerScore(greenRank); } }
    public int PolkaScore { get { return GetPlayerScore(polkaRank); } }

    /// <summary>
    /// Built by LaunchStage from the chosen saved team; null until a stage is launched.
    /// </summary>
    TeamData selectedTeam;

    public TeamData SelectedTeam
    {
        get { return selectedTeam; }
    }

    public WeeklyEventData()
    {
        IsStarted = false;
    }

    #region Save & load methods
    /// <summary>
    /// Resets all progress for a new event; a null argument is logged but still stored, so
    /// StaticData ends up null.
    /// </summary>
    public void Init(WeeklyEventStaticData staticData)
    {
        if (staticData == null)
        {
            Debug.LogError("Weekly event static data is null! This should never be the case!");
        }

        StaticData = staticData;
        IsStarted = false;
        LeftStageParticipations = 0;
        RightStageParticipations = 0;
        ParticipationRewardsClaimed = 0;
    }

    /// <summary>
    /// Writes only EventID and the progress fields; without StaticData the encoded table is empty.
    /// </summary>
    public string SaveToJSON()
    {
        Hashtable hashTable = new Hashtable();

        if (StaticData != null)
        {
            hashTable["EventID"] = StaticData.EventID;
            hashTable["IsStarted"] = IsStarted;
            hashTable["LeftStageParticipations"] = LeftStageParticipations;
            hashTable["RightStageParticipations"] = RightStageParticipations;
            hashTable["ParticipationRewardsClaimed"] = ParticipationRewardsClaimed;
        }

        return MiniJSON.JsonEncode(hashTable);
    }

    /// <summary>
    /// Keys missing from the JSON keep their current values, so call Init first for defaults; a
    /// null string, or a null decode result, changes nothing.
    /// </summary>
    public void LoadFromJSON(string json)
    {
        if (json == null)
        {
            return;
        }

        Hashtable hashTable = (Hashtable)MiniJSON.JsonDecode(json);
        if (hashTable == null)
        {
            return;
        }                   

        if (hashTable.ContainsKey("EventID"))
        {
            string eventId = hashTable["EventID"].ToString();
            // List.Find returns null when no static event has this id, so an unknown saved id
            // leaves StaticData null.
            StaticData = Singleton<GameDataManager>.Instance.WeeklyEventStaticDataList.Find(ev => ev.EventID == eventId);
        }
        if (hashTable.ContainsKey("IsStarted"))
        {
            // Each value goes through ToString and Parse, so a value in the wrong form throws a
            // FormatException.
            IsStarted = bool.Parse(hashTable["IsStarted"].ToString());
        }
        if (hashTable.ContainsKey("LeftStageParticipations"))
        {
            LeftStageParticipations = int.Parse(hashTable["LeftStageParticipations"].ToString());
        }
        if (hashTable.ContainsKey("RightStageParticipations"))
        {
            RightStageParticipations = int.Parse(hashTable["RightStageParticipations"].ToString());
        }
        if (hashTable.ContainsKey("ParticipationRewardsClaimed"))
        {
            ParticipationRewardsClaimed = int.Parse(hashTable["ParticipationRewardsClaimed"].ToString());
        }
    }
    #endregion

    #region start and launch event
    /// <summary>
    /// Only sets IsStarted; the counters are reset by Init, not here.
    /// </summary>
    public void StartEvent()
    {
        Debug.LogError("Starting new event!");
        IsStarted = true;
    }

    /// <summary>
    /// The participation counter rises only while CanLaunchStage allows it, but the team selection,
    /// opponent request and multiplayer team update below run either way.
    /// </summary>
    public void LaunchStage(bool isLeft, int selectedTeamId)
    {
        if (CanLaunchStage(isLeft))
        {
            if (isLeft)
            {
                LeftStageParticipations++;
            }
            else
            {
                RightStageParticipations++;
            }
        }

        // Falls back to slot 0 when the id is negative, past the end of TeamDataList, or above
        // LastUnlockedTeamSlot; e.g. with three saved teams and slot 1 last unlocked, id 2 becomes
        // 0.
        selectedTeamId = (selectedTeamId < 0 || selectedTeamId >= Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList.Count || selectedTeamId > Singleton<PlayerInventory>.Instance.LastUnlockedTeamSlot()) ? 0 : selectedTeamId;

        // A new TeamData is built from the saved team's cyclist ids instead of using the saved
        // object itself.
        selectedTeam = new TeamData(null, true, true, Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[selectedTeamId].GetCyclistIdsArray());


        // The same bike level and team value go both to the opponent search and to the
        // WeeklyEventPlayer record sent to BelviniaManager.
        int playerBikeLevel = Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(Singleton<GameDataManager>.Instance.PlayerStateData.BikeData);
        GetOpponents((int)selectedTeam.GetValue(), playerBikeLevel);

        WeeklyEventPlayer player = new WeeklyEventPlayer();
        player.BikeLevel = playerBikeLevel;
        player.TeamRating = (int)selectedTeam.GetValue();
        player.Name = Singleton<PlayerProfile>.Instance.UniqueTeamName;
        player.Team = selectedTeam;

        Singleton<BelviniaManager>.Instance.UpdateMultiplayerTeam(player);
    }

    /// <summary>
    /// Success and failure both end in OnGetOpponents; failure passes null, which yields an
    /// opponent list made only of bots.
    /// </summary>
    public void GetOpponents(int teamRating, int bikeLevel)
    {
        Singleton<BelviniaManager>.Instance.GetOpponents(teamRating, 3, bikeLevel, 10, OnGetOpponents, (exc) => { OnGetOpponents(null); });
    }

    /// <summary>
    /// Refills MultiplayerStateData.CurrentMultiplayerOpponents with at most 20 teams: real players
    /// from the response first, then bots from TournamentsFakePlayerList to cover the shortfall.
    /// </summary>
    private void OnGetOpponents(string response)
    {
        List<WeeklyEventPlayer> opponents = new List<WeeklyEventPlayer>();

        if (response != null)
        {
            var v = EntityFactory<GenericRelationElement>.CreateArray(response);
            foreach (GenericRelationElement p in v)
            {
                // Entries owned by the player's own profile are skipped, and so are entries
                // carrying the player's own team name.
                if (p.properties["owner_profile_id"].ToString() != Singleton<PlayerProfile>.Instance.GetProfile().id)
                {
                    if (p.properties["Name"].ToString() == Singleton<PlayerProfile>.Instance.UniqueTeamName)
                    {
                        Debug.LogWarning("Taking the player itself as his opponent?");
                        continue;
                    }

                    WeeklyEventPlayer opponent = new WeeklyEventPlayer();

                    opponent.BikeLevel = Convert.ToInt32(p.properties["BikeLevel"]);
                    opponent.TeamRating = Convert.ToInt32(p.properties["TeamRating"]);
                    opponent.Name = p.properties["Name"].ToString();
                    // The opponent's jersey id is looked up from its name.
                    opponent.Team.LoadFromJson(p.properties["Team"].ToString(), JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(p.properties["Name"].ToString()));
                    opponent.Team.IsMultiplayer = true;
                    opponent.Team.IsPlayerTeam = false;

                    opponents.Add(opponent);                   
                }

                // Checked after every entry, skipped ones included; reading stops once 20 real
                // opponents are kept.
                if (opponents.Count == 20)
                {
                    break;
                }
            }
        }

        //now get the missing bot players
        int missingOpponents = 20 - opponents.Count;

        List<MultiplayerPlayerStaticData> botOpponentsList = new List<MultiplayerPlayerStaticData>();

        // Bot matching uses the saved bike and MultiplayerStateData.PlayerTeam's value, not the
        // team chosen in LaunchStage.
        int bikeLevel = Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(Singleton<GameDataManager>.Instance.PlayerStateData.BikeData);
        int teamRating = (int)Singleton<GameDataManager>.Instance.MultiplayerStateData.PlayerTeam.GetValue(); 

        // A bot qualifies when its five part levels sum to within 10 of the player's bike level
        // and its team value is within 3 of the rating; e.g. bike level 20 and rating 50 accept
        // parts summing to 27 with value 48.
        List<MultiplayerPlayerStaticData> safeBots = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.FindAll(p => Mathf.Abs(p.BikePart1UpgradeLevel + p.BikePart2UpgradeLevel + p.BikePart3UpgradeLevel + p.BikePart4UpgradeLevel + p.BikePart5UpgradeLevel - bikeLevel) <= 10 && Mathf.Abs(p.GetTeamValue() - teamRating) <= 3).ToList();

        //full range bots are only used if reaallyyy needed
        if (missingOpponents > safeBots.Count)
        {
            // GetRange over the whole list returns a new list, so the removals below leave
            // TournamentsFakePlayerList itself untouched.
            safeBots = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.GetRange(0, Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count);
        }

        // Each pass removes one bot and lowers the shortfall by one, so their gap never changes:
        // the loop takes the first missingOpponents bots in list order, or none if even the list
        // is too short. E.g. 14 real players leave 6 missing; with 4 safe bots the full list is
        // used and its first 6 are taken.
        while (missingOpponents > 0 && safeBots.Count >= missingOpponents)
        {
            missingOpponents--;
            MultiplayerPlayerStaticData opponent = safeBots[0];
            botOpponentsList.Add(opponent);
            safeBots.Remove(opponent);
        }

        // Each bot's bike level is the sum of its five part levels, and its team is built from its
        // five cyclist ids.
        while (botOpponentsList.Count > 0)
        {
            MultiplayerPlayerStaticData botPlayer = botOpponentsList[0];
            botOpponentsList.Remove(botPlayer);

            WeeklyEventPlayer opponent = new WeeklyEventPlayer();

            opponent.BikeLevel = (botPlayer.BikePart1UpgradeLevel + botPlayer.BikePart2UpgradeLevel + botPlayer.BikePart3UpgradeLevel + botPlayer.BikePart4UpgradeLevel + botPlayer.BikePart5UpgradeLevel);
            opponent.TeamRating = (int)botPlayer.GetTeamValue();
            opponent.Name = botPlayer.Name;
            opponent.Team = new TeamData(null, false, true, new int[] { botPlayer.Cyclist1Id, botPlayer.Cyclist2Id, botPlayer.Cyclist3Id, botPlayer.Cyclist4Id, botPlayer.Cyclist5Id }, JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(botPlayer.Name));
            opponent.Team.IsMultiplayer = true;
            opponent.Team.IsPlayerTeam = false;
            
            opponents.Add(opponent);
        }

        // The stored list is replaced, not appended to; every team gets its player's name, and
        // because all teams built above are marked non-player, each also gets its rating and bike
        // level as overrides.
        Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Clear();
        foreach (WeeklyEventPlayer opponent in opponents)
        {
            opponent.Team.MultiplayerOpponentName = opponent.Name;
            if (!opponent.Team.IsPlayerTeam)
            {
                opponent.Team.SetOverridenTeamValue(opponent.TeamRating);
                opponent.Team.SetOverridenBikeUpgradeLevels(opponent.BikeLevel);
            }
            Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Add(opponent.Team);
        }

        Singleton<GameDataManager>.Instance.MultiplayerStateData.PlayerTeam.MultiplayerOpponentName = Singleton<PlayerProfile>.Instance.UniqueTeamName;
    }
    #endregion

    #region submit and get leaderboard scores and ranks

    /// <summary>
    /// Needs StaticData; true while the chosen side's counter is below its maximum, e.g. 2 left
    /// launches against a maximum of 3 allow one more.
    /// </summary>
    public bool CanLaunchStage(bool isLeft)
    {        
        if (isLeft)
        {
            return (LeftStageParticipations < StaticData.MaxLeftStageParticipations);
        }
        else
        {
            return (RightStageParticipations < StaticData.MaxRightStageParticipations);
        }            
    }

    /// <summary>
    /// An unknown rank reads as 0.
    /// </summary>
    private int GetPlayerRank(Score score)
    {
        if (score == null || !score.rank.HasValue)
        {
            return 0;
        }

        return score.rank.Value;
    }

    /// <summary>
    /// An unknown score reads as -1, which is distinct from a real score of 0.
    /// </summary>
    private int GetPlayerScore(Score score)
    {
        if (score == null || !score.value.HasValue)
        {
            return -1;
        }

        return score.value.Value;
    }

    /// <summary>
    /// Does nothing when MultiplayerStateData reports the event outdated; each submission sends the
    /// last known total plus the new points and stores the returned entry as that jersey's rank.
    /// </summary>
    public void SubmitScores(int yellowScore, int greenScore, int polkaScore)
    {
        if(Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayerEventOutdated())
        {
            return;
        }

        // CurrentLeaderboard is shared service state, so it is set right before each submission to
        // target that jersey's board.
        LeaderboardsService.Instance.CurrentLeaderboard = YellowJerseyLeaderboard;
        Singleton<BelviniaManager>.Instance.SubmitPlayerScore(YellowScore + yellowScore, (score) => { yellowRank = score; });

        LeaderboardsService.Instance.CurrentLeaderboard = GreenJerseyLeaderboard;
        Singleton<BelviniaManager>.Instance.SubmitPlayerScore(GreenScore + greenScore, (score) => { greenRank = score; });

        LeaderboardsService.Instance.CurrentLeaderboard = PolkaDotJerseyLeaderboard;
        Singleton<BelviniaManager>.Instance.SubmitPlayerScore(PolkaScore + polkaScore, (score) => { polkaRank = score; });
    }

    /// <summary>
    /// Returns without invoking callback until the yellow board has been fetched; the three
    /// score-list methods below behave the same for their own boards.
    /// </summary>
    public void GetYellowScoreCount(Action<uint> callback)
    {           
        if (YellowJerseyLeaderboard == null)
            return;

        LeaderboardsService.Instance.CurrentLeaderboard = YellowJerseyLeaderboard;
        Singleton<BelviniaManager>.Instance.GetScoreCount(callback);
    }

    public void GetYellowScores(int limit, int offset, Action<Score[]> callback)
    {
        if (YellowJerseyLeaderboard == null)
            return;

        LeaderboardsService.Instance.CurrentLeaderboard = YellowJerseyLeaderboard;
        Singleton<BelviniaManager>.Instance.GetScores(limit, offset, callback);
    }

    public void GetGreenScores(int limit, int offset, Action<Score[]> callback)
    {
        if (GreenJerseyLeaderboard == null)
            return;

        LeaderboardsService.Instance.CurrentLeaderboard = GreenJerseyLeaderboard;
        Singleton<BelviniaManager>.Instance.GetScores(limit, offset, callback);
    }

    public void GetPolkaScores(int limit, int offset, Action<Score[]> callback)
    {
        if (PolkaDotJerseyLeaderboard == null)
            return;

        LeaderboardsService.Instance.CurrentLeaderboard = PolkaDotJerseyLeaderboard;
        Singleton<BelviniaManager>.Instance.GetScores(limit, offset, callback);
    }
    #endregion

    #region fetch leaderboards names and player ranks
    /// <summary>
    /// Produces the base name, an underscore, the start year-month-day, "_to_", then the end
    /// year-month-day, with month and day not zero-padded.
    /// </summary>
    private string GetLeaderBoardNameFromStaticData(string baseName)
    {
        var start = StaticData.StartTime;
        var end = StaticData.EndTime;
        return baseName + '_' + start.Year + '-' + StaticData.StartTime.Month + '-' + StaticData.StartTime.Day + "_to_" + end.Year + '-' + end.Month + '-' + end.Day;
    }

    /// <summary>
    /// Resolves the three boards named after this event's dates; FetchCurrentLeaderboards uses the
    /// plain base names instead.
    /// </summary>
    public void FetchLeaderboardsFromStaticData(Action callback, Action<System.Exception> errorCallback)
    {
        string yellowName = GetLeaderBoardNameFromStaticData(LEADERBOARD_YELLOW_NAME);
        string greenName = GetLeaderBoardNameFromStaticData(LEADERBOARD_GREEN_NAME);
        string polkaName = GetLeaderBoardNameFromStaticData(LEADERBOARD_POLKA_NAME);

        FetchLeaderboards(yellowName, greenName, polkaName, () =>
        {
            Debug.Log("LBs and ranks fetched!");
            if (callback != null)
            {
                callback();
            }
        }, errorCallback);
    }

    /// <summary>
    /// When the event is outdated nothing is fetched and callback runs at once; otherwise boards
    /// come first because the rank requests target them through CurrentLeaderboard, and rank
    /// failures never reach errorCallback.
    /// </summary>
    public void FetchCurrentLeaderboardsAndRanks(Action callback, Action<System.Exception> errorCallback = null)
    {
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayerEventOutdated())
        {
            if (callback != null)
            {
                callback();
            }
        }
        else
        {
            FetchCurrentLeaderboards(() =>
            {
                FetchCurrentLeaderboardsRanks(() =>
                {
                    Debug.Log("LBs and ranks fetched!");
                    if (callback != null)
                    {
                        callback();
                    }
                });
            }, errorCallback);
        }
    }

    private void FetchCurrentLeaderboards(Action callback, Action<System.Exception> errorCallback)
    {
        FetchLeaderboards(LEADERBOARD_YELLOW_NAME, LEADERBOARD_GREEN_NAME, LEADERBOARD_POLKA_NAME, callback, errorCallback);
    }

    /// <summary>
    /// Requests yellow, then green, then polka, each started from the previous callback; a failure
    /// at any step goes to errorCallback and ends the chain, so callback runs only after all three
    /// boards are stored.
    /// </summary>
    private void FetchLeaderboards(string yellowName, string greenName, string polkaName, Action callback, Action<System.Exception> errorCallback)
    {
        Action<Leaderboard> OnGetPolkaLB = (lb) =>
        {
            PolkaDotJerseyLeaderboard = lb;

            if (callback != null)
            {
                callback();
            }
        };

        Action<Leaderboard> OnGetGreenLB = (lb) =>
        {
            GreenJerseyLeaderboard = lb;
            Singleton<BelviniaManager>.Instance.GetLeaderboard(polkaName, OnGetPolkaLB, errorCallback);
        };

        Action<Leaderboard> OnGetYellowLB = (lb) =>
        {
            YellowJerseyLeaderboard = lb;
            Singleton<BelviniaManager>.Instance.GetLeaderboard(greenName, OnGetGreenLB, errorCallback);
        };

        Singleton<BelviniaManager>.Instance.GetLeaderboard(yellowName, OnGetYellowLB, errorCallback);
    }

    /// <summary>
    /// Ranks are requested one board at a time in the yellow, green, polka order, because each
    /// request reads the CurrentLeaderboard set just before it; every error becomes a null score,
    /// so the chain always reaches callback and a failed board reads as rank 0.
    /// </summary>
    public void FetchCurrentLeaderboardsRanks(Action callback)
    {        
        Action<Score> OnGetPolkaRank = (score) =>
        {
            polkaRank = score;
            if (callback != null)
            {
                callback();
            }
        };

        Action<Score> OnGetGreenRank = (score) =>
        {
            greenRank = score;
            LeaderboardsService.Instance.CurrentLeaderboard = PolkaDotJerseyLeaderboard;
            Singleton<BelviniaManager>.Instance.GetPlayerLeaderboardRank(OnGetPolkaRank, (ex) =>
            {
                OnGetPolkaRank(null);
            });
        };

        Action<Score> OnGetYellowRank = (score) =>
        {
            yellowRank = score;
            LeaderboardsService.Instance.CurrentLeaderboard = GreenJerseyLeaderboard;
            Singleton<BelviniaManager>.Instance.GetPlayerLeaderboardRank(OnGetGreenRank, (ex) =>
            {
                OnGetGreenRank(null);
            });
        };

        LeaderboardsService.Instance.CurrentLeaderboard = YellowJerseyLeaderboard;        
        Singleton<BelviniaManager>.Instance.GetPlayerLeaderboardRank(OnGetYellowRank, (ex) =>
        {
            OnGetYellowRank(null);
        });
    }
    #endregion

    #region claim rewards and finish tournament
    /// <summary>
    /// True when the current ranks earn any jersey reward; an unknown rank enters the lookup as 0.
    /// </summary>
    public bool IsThereAnythingToClaim()
    {
        return (GetJerseyRewards(YellowRank, GreenRank, PolkaRank).Count > 0);
    }

    /// <summary>
    /// With nothing earned, callback receives false and the inventory is not touched; otherwise
    /// callback is handed to PlayerInventory.AddItems.
    /// </summary>
    private void ClaimJerseyRewards(int yellowRank, int greenRank, int polkaDotRank, Action<bool> callback)
    {
        ItemsCollection its = GetJerseyRewards(yellowRank, greenRank, polkaDotRank);

        if (its.Count > 0)
        {
            Singleton<PlayerInventory>.Instance.AddItems(its, callback);
        }
        else
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }

    /// <summary>
    /// Merges the rewards for the three ranks into one collection; a rank outside every tier gets
    /// null from the static data.
    /// </summary>
    private ItemsCollection GetJerseyRewards(int yellowRank, int greenRank, int polkaDotRank)
    {
        ItemsCollection its = new ItemsCollection();

        Helpers.AddItemsToItemCollection(ref its, StaticData.GetYellowJerseyRewardForRank(yellowRank));
        Helpers.AddItemsToItemCollection(ref its, StaticData.GetGreenJerseyRewardForRank(greenRank));
        Helpers.AddItemsToItemCollection(ref its, StaticData.GetPolkaDotJerseyRewardForRank(polkaDotRank));

        return its;
    }

    public uint GetMyYellowJerseyCurrencyReward(string rewardType)
    {
        return GetMyJerseyCurrencyReward(StaticData.GetYellowJerseyRewardForRank(YellowRank), rewardType);
    }

    public uint GetMyGreenJerseyCurrencyReward(string rewardType)
    {
        return GetMyJerseyCurrencyReward(StaticData.GetGreenJerseyRewardForRank(GreenRank), rewardType);
    }

    public uint GetMyPolkaJerseyCurrencyReward(string rewardType)
    {
        return GetMyJerseyCurrencyReward(StaticData.GetPolkaDotJerseyRewardForRank(PolkaRank), rewardType);
    }
    /// <summary>
    /// Returns the amount of the first entry whose key equals rewardType, or 0 when the reward is
    /// null or has no such entry.
    /// </summary>
    private uint GetMyJerseyCurrencyReward(ItemsCollection reward, string rewardType)
    {
        uint amount = 0;

        if (reward != null)
        {
            foreach (var it in reward)
            {
                if (it.Key == rewardType)
                {
                    amount = it.Value;
                    break;
                }
            }
        }

        return amount;
    }

    /// <summary>
    /// Uses the ranks held now, so fetch ranks before claiming.
    /// </summary>
    public void ClaimRewardsAndFinish(Action<bool> callback)
    {
        ClaimJerseyRewards(YellowRank, GreenRank, PolkaRank, callback);
    }

    /// <summary>
    /// Finds the highest reached, unclaimed tier and grants every tier after the claimed count up
    /// to it in one AddItems call. E.g. tiers needing 2, 5 and 8 participations, with 1 claimed and
    /// 6 played, give newRewardsClaimedCount 2, so only tier 2's reward is added.
    /// </summary>
    public void ClaimParticipationReward(Action callback)
    {
        int newRewardsClaimedCount = -1;
        for (int i = 1; i <= StaticData.ParticipationRewards.Length; i++)
        {
            if (i > ParticipationRewardsClaimed && ParticipationsInTotal >= StaticData.ParticipationRewards[i - 1].participationsNeeded)
            {
                newRewardsClaimedCount = i;
            }
        }

        ItemsCollection its = new ItemsCollection();
        for (int i = 1; i <= newRewardsClaimedCount; i++)
        {
            if (i > ParticipationRewardsClaimed)
            {                
                Helpers.AddItemsToItemCollection(ref its, StaticData.ParticipationRewards[i - 1].reward);
            }
        }
        // When no new tier is reached, the collection stays empty and the method returns without
        // adding items, saving or calling callback.
        if(its.Count > 0)
        {
            Singleton<PlayerInventory>.Instance.AddItems(its, (success) =>
            {
                // The claimed count is updated and saved inside the AddItems callback, whatever
                // its success flag.
                ParticipationRewardsClaimed = newRewardsClaimedCount;
                Singleton<PlayerProfile>.Instance.SaveMultiplayerStateData(callback);

                if (callback != null)
                {
                    callback();
                }
            });
        }
    }

    /// <summary>
    /// Returns the first reached tier at or after the claimed count, using zero-based indexes: with
    /// 1 claimed the search starts at ParticipationRewards[1]. Returns null when no such tier is
    /// reached.
    /// </summary>
    public ParticipationReward GetParticipationRewardToClaim()
    {
        for (int i = 0; i < StaticData.ParticipationRewards.Length; i++)
        {
            if (i >= ParticipationRewardsClaimed && ParticipationsInTotal >= StaticData.ParticipationRewards[i].participationsNeeded)
            {
                return StaticData.ParticipationRewards[i];
            }
        }
        return null;
    }
    #endregion
}
