using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Belvinia.Entities;
using Belvinia.Entities.Inventory;
using Belvinia.Services;
using GameAnalyticsSDK;

/// <summary>
/// Holds one daily challenge's progress (participations, claimed participation rewards) and its
/// leaderboard state. StaticData must be set before most members are used.
/// </summary>
public class DailyChallengeData {


    public DailyChallengeStaticData StaticData;

    #region dynamic data

    public bool IsStarted { get; private set; }

    public int Participations { get; private set; }

    public int ParticipationRewardsClaimed { get; private set; }

    private string LEADERBOARD_NAME { get { return "LB_DAILY_CHALLENGE"; } }

    Leaderboard leaderboard;

    Score rank;

    /// <summary>
    /// Rank and Score come from the last Score returned by the leaderboard. Before any fetch or
    /// submit, rank stays unset.
    /// </summary>
    public int Rank { get { return MultiEventData.GetPlayerRank(rank); } }

    public int Score { get { return MultiEventData.GetPlayerScore(rank); } }
    #endregion

    #region Initialization and Definition

    public DailyChallengeData()
    {
        IsStarted = false;
    }

    /// <summary>
    /// Resets all progress. A null staticData is only logged, so later calls that read StaticData
    /// will throw.
    /// </summary>
    public void Init(DailyChallengeStaticData staticData)
    {
        if(staticData == null)
        {
            Debug.LogError("Daily challenge static data is null! This should never be the case!");
        }

        StaticData = staticData;

        IsStarted = false;
        Participations = 0;
        ParticipationRewardsClaimed = 0;
    }

    public string SaveToJSON()
    {
        Hashtable obj = new Hashtable();

        // With no static data, an empty object is written, and loading it back changes nothing.
        if (StaticData != null)
        {
            obj["ID"] = StaticData.ChallengeID;
            obj["IsStarted"] = IsStarted;
            obj["Participations"] = Participations;
            obj["ParticipationRewardsClaimed"] = ParticipationRewardsClaimed;
        }

        return MiniJSON.JsonEncode(obj);
    }

    public void LoadFromJSON(string json)
    {
        if (json != null)
        {
            Hashtable obj = (Hashtable)MiniJSON.JsonDecode(json);

            if (obj == null)
            {
                return;
            }

            if (obj.ContainsKey("ID"))
            {
                string challengeId = obj["ID"].ToString();
                // Static data is matched by ChallengeID. If no entry has that ID, StaticData
                // becomes null.
                StaticData = Singleton<GameDataManager>.Instance.DailyChallengesStaticDataList.Find(ev => ev.ChallengeID == challengeId);
            }

            if (obj.ContainsKey("IsStarted"))
            {
                // Values are parsed from their string form. A stored value that is not a valid
                // bool or int throws here.
                IsStarted = bool.Parse(obj["IsStarted"].ToString());
            }

            if (obj.ContainsKey("Participations"))
            {
                Participations = int.Parse(obj["Participations"].ToString());
            }

            if (obj.ContainsKey("ParticipationRewardsClaimed"))
            {
                ParticipationRewardsClaimed = int.Parse(obj["ParticipationRewardsClaimed"].ToString());
            }
        }
    }

    #endregion

    #region Participate and manage

    public void StartChallenge()
    {
        IsStarted = true;
    }

    private TeamData selectedTeam;
    public TeamData SelectedTeam{get{return selectedTeam;}}
    /// <summary>
    /// Counts a participation only while under MaxParticipations. The stage still launches once the
    /// limit is reached, without raising the count.
    /// </summary>
    public void LaunchStage(int selectedTeamId)
    {
        if(CanLaunchStage())
        {
            Participations++;
        }

        //Force parsing the teams to multiplayer
        selectedTeamId = selectedTeamId < 0 || 
            selectedTeamId >= Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList.Count ||
            selectedTeamId > Singleton<FenvaLin.Player.PlayerInventory>.Instance.LastUnlockedTeamSlot()
            ? 0 : selectedTeamId;
        // Builds a new multiplayer player team from the chosen slot's cyclists. Opponent matching
        // and the team upload both use this copy.
        selectedTeam = new TeamData(null, true, true, Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[selectedTeamId].GetCyclistIdsArray(), -1);


        int bikeLevel = Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(Singleton<GameDataManager>.Instance.PlayerStateData.BikeData);

        // The opponent search starts before SelectedTeam is uploaded. OnGetOpponents reads
        // SelectedTeam, so selectedTeam must be assigned before this call.
        GetOpponents((int)selectedTeam.GetValue(), bikeLevel);

        WeeklyEventPlayer wep = new WeeklyEventPlayer();
        wep.BikeLevel = bikeLevel;
        wep.TeamRating = (int)selectedTeam.GetValue();
        wep.Name = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
        wep.Team = selectedTeam;
        Singleton<BelviniaManager>.Instance.UpdateMultiplayerTeam(wep);
    }

    public void GetOpponents(int teamRating, int bikeLevel)
    {
        // Rating window 15 and bike window 10 match the tolerances used when filtering league
        // scores and fallback players in OnGetOpponents.
        Singleton<BelviniaManager>.Instance.GetOpponents(teamRating, 15, bikeLevel, 10,
            OnGetOpponents,
            delegate (Exception exc)
            {
                // On a failed request, opponents are still filled from the league group and the
                // fallback list.
                OnGetOpponents(null);
            });
    }

    /// <summary>
    /// Fills opponents in order: league group scores first, then the online response, then fallback
    /// players. Stops once the target count is reached. The result replaces
    /// CurrentMultiplayerOpponents.
    /// </summary>
    private void OnGetOpponents(string response)
    {
        List<WeeklyEventPlayer> opponentsList = new List<WeeklyEventPlayer>();
        int opponentsToFindCount = StaticData.OpponentCount;

#if DEBUG_OPPONENT_COUNT
        {
            // Debug opponents count:
            opponentsToFindCount = UnityEngine.Random.Range(1, 6);
        }
#endif

        List<Score> groupscores = Singleton<BelviniaManager>.Instance.GetPlayerLeagueGroupScores();
        if (groupscores != null)
        {
            for (int i = 0; i < groupscores.Count; i++)
            {
                // Skips the player's own profile. The null checks on the next line come after this
                // dereference, so a null entry throws here.
                if (groupscores[i].profile != null && groupscores[i].profile.id != Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id)
                {
                    if (groupscores[i] == null || 
                        groupscores[i].profile == null ||
                        groupscores[i].profile.properties == null ||
                        !groupscores[i].profile.properties.ContainsKey("UniqueTeamName") || 
                        !groupscores[i].profile.properties.ContainsKey("BikeLevel") || 
                        !groupscores[i].profile.properties.ContainsKey("TeamRating") ||
                        !groupscores[i].profile.properties.ContainsKey("TeamForTournaments"))
                    {
                        continue;
                    }

                    if(groupscores[i].profile.properties["UniqueTeamName"].ToString() == Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName)
                    {
                        continue;
                    }

                    int bikeLevel = Convert.ToInt32(groupscores[i].profile.properties["BikeLevel"]);
                    int teamRating = Convert.ToInt32(groupscores[i].profile.properties["TeamRating"]);
                    // Keeps only rivals strictly within 10 bike levels and 15 rating points. For
                    // example, with bike level 40 and rating 100, levels 31–49 and ratings 86–114
                    // pass.
                    if (bikeLevel > Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetBikeLevel() - 10 &&
                            bikeLevel < Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetBikeLevel() + 10 &&
                            teamRating > Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetTeamRating() - 15 &&
                            teamRating < Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetTeamRating() + 15)
                    {
                        WeeklyEventPlayer eventPlayer = new WeeklyEventPlayer();
                        eventPlayer.BikeLevel = bikeLevel;
                        eventPlayer.TeamRating = teamRating;
                        eventPlayer.Name = groupscores[i].profile.properties["UniqueTeamName"].ToString();
                        eventPlayer.Team.LoadFromJson(groupscores[i].profile.properties["TeamForTournaments"].ToString(), JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(groupscores[i].profile.properties["UniqueTeamName"].ToString()));
                        eventPlayer.Team.IsMultiplayer = true;
                        eventPlayer.Team.IsPlayerTeam = false;
                        opponentsList.Add(eventPlayer);
                    }
                }

                // An equality check, so if the list already exceeds the target, the loop does not
                // stop early.
                if (opponentsList.Count == opponentsToFindCount)
                {
                    break;
                }
            }
        }

        if (response != null)
        {
            GenericRelationElement[] opponents = EntityFactory<GenericRelationElement>.CreateArray(response);
            for (int p = 0; p < opponents.Length; p++)
            {
                if (opponentsList.Count == opponentsToFindCount)
                {
                    break;
                }

                // Online entries are read without key checks. A missing property throws.
                if (opponents[p].properties["owner_profile_id"].ToString() != Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id)
                {
                    if (opponents[p].properties["Name"].ToString() == Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName)
                    {
                        continue;
                    }
                    WeeklyEventPlayer eventPlayer = new WeeklyEventPlayer();
                    eventPlayer.BikeLevel = Convert.ToInt32(opponents[p].properties["BikeLevel"]);
                    eventPlayer.TeamRating = Convert.ToInt32(opponents[p].properties["TeamRating"]);
                    eventPlayer.Name = opponents[p].properties["Name"].ToString();
                    eventPlayer.Team.LoadFromJson(opponents[p].properties["Team"].ToString(), JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(opponents[p].properties["Name"].ToString()));
                    eventPlayer.Team.IsMultiplayer = true;
                    eventPlayer.Team.IsPlayerTeam = false;
                    opponentsList.Add(eventPlayer);
                }
            }
        }

        int missingOpponentsCount = opponentsToFindCount - opponentsList.Count;

        List<MultiplayerPlayerStaticData> opponentFakePlayers = new List<MultiplayerPlayerStaticData>();

        int playerBikeLevel = Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(Singleton<GameDataManager>.Instance.PlayerStateData.BikeData);
        int playerTeamValue = (int)SelectedTeam.GetValue();

        // Fallback players use the same windows but inclusive (<= 10, <= 15). Bike level is the
        // sum of the five part upgrade levels.
        List<MultiplayerPlayerStaticData> fakeList = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.FindAll(p => Mathf.Abs(p.BikePart1UpgradeLevel + p.BikePart2UpgradeLevel + p.BikePart3UpgradeLevel + p.BikePart4UpgradeLevel + p.BikePart5UpgradeLevel - playerBikeLevel) <= 10 && Mathf.Abs(p.GetTeamValue() - playerTeamValue) <= 15).ToList();
        // When too few players fit the windows, the whole fallback list is used instead,
        // unfiltered, taken in list order.
        if (missingOpponentsCount > fakeList.Count)
        {
            
            fakeList = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.GetRange(0, Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count);
        }

        // Takes players only while enough remain. If the full list is still shorter than the
        // shortfall, no fallback players are added.
        while (missingOpponentsCount > 0 && fakeList.Count >= missingOpponentsCount)
        {
            missingOpponentsCount--;
            MultiplayerPlayerStaticData opponent = fakeList[0];
            opponentFakePlayers.Add(opponent);
            fakeList.Remove(opponent);
        }

        while (opponentFakePlayers.Count > 0)
        {
            MultiplayerPlayerStaticData player = opponentFakePlayers[0];
            opponentFakePlayers.Remove(player);
            WeeklyEventPlayer eventPlayer = new WeeklyEventPlayer();
            eventPlayer.BikeLevel = player.BikePart1UpgradeLevel + player.BikePart2UpgradeLevel + player.BikePart3UpgradeLevel + player.BikePart4UpgradeLevel + player.BikePart5UpgradeLevel;
            eventPlayer.TeamRating = (int)player.GetTeamValue();
            eventPlayer.Name = player.Name;
            eventPlayer.Team = new TeamData(null, false, true, new int[] { player.Cyclist1Id, player.Cyclist2Id, player.Cyclist3Id, player.Cyclist4Id, player.Cyclist5Id }, JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(player.Name));
            eventPlayer.Team.IsMultiplayer = true;
            eventPlayer.Team.IsPlayerTeam = false;
            opponentsList.Add(eventPlayer);
        }

        Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Clear();
        foreach (WeeklyEventPlayer opponent in opponentsList)
        {
            opponent.Team.MultiplayerOpponentName = opponent.Name;
            // All entries have IsPlayerTeam false, so each team gets its rating and bike level
            // forced to the advertised values.
            if (!opponent.Team.IsPlayerTeam)
            {
                opponent.Team.SetOverridenTeamValue(opponent.TeamRating);
                opponent.Team.SetOverridenBikeUpgradeLevels(opponent.BikeLevel);
            }
            Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Add(opponent.Team);
        }

        SelectedTeam.MultiplayerOpponentName = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
    }

    public bool CanLaunchStage()
    {
        return Participations < StaticData.MaxParticipations;
    }

    /// <summary>
    /// Adds the new score to the stored total. It is skipped when the challenge is outdated or no
    /// rank is known yet, since Score is then negative.
    /// </summary>
    public void SubmitScores(int achievedScore)
    {
        if(Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
        {
            return;
        }

        if (Score >= 0)
        {
            // CurrentLeaderboard is shared service state, so it is set right before each call that
            // relies on it.
            LeaderboardsService.Instance.CurrentLeaderboard = leaderboard;
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore(Score + achievedScore,
                                                                        delegate (Score score)
                                                                        {
                                                                            rank = score;
                                                                        },
                                                                        null);
        }

    }

    /// <summary>
    /// Creates a leaderboard entry of 0 only when the player has none yet, which is marked by a
    /// negative Score.
    /// </summary>
    public void SubmitZeroScores()
    {
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
        {
            return;
        }

        if (Score < 0)
        {
            LeaderboardsService.Instance.CurrentLeaderboard = leaderboard;
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore(0,
                                                                        delegate (Score score)
                                                                        {
                                                                            rank = score;
                                                                        },
                                                                        null);
        }
    }

    public void GetScoreCount(Action<UInt32> callback)
    {
        if (leaderboard == null)
        {
            return;
        }
        LeaderboardsService.Instance.CurrentLeaderboard = leaderboard;
        Singleton<BelviniaManager>.Instance.GetScoreCount(callback, null);
    }

    public void GetScores(int limit, int offset, Action<Score[]> callback)
    {
        if (leaderboard == null)
        {
            return;
        }
        LeaderboardsService.Instance.CurrentLeaderboard = leaderboard;
        Singleton<BelviniaManager>.Instance.GetScores(limit, offset, callback, null);
    }

    #endregion

    #region Leaderboards stuff

    public void FetchLeaderboardsFromStaticData(Action callback, Action<Exception> errorCallback)
    {
        // Uses the leaderboard name derived from the challenge's start and end times, not the
        // current one.
        string leaderboardName = BelviniaManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_NAME);
        FetchLeaderboards(leaderboardName, () =>
        {
            if (callback != null) callback();
        }, errorCallback);
    }

    /// <summary>
    /// Fetches the leaderboard, then the rank. The callback always runs, even when the challenge is
    /// outdated.
    /// </summary>
    public void FetchCurrentLeaderboardsAndRanks(Action callback, Action<Exception> errorCallback = null)
    {
        if(Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }

        FetchCurrentLeaderboards(() =>
        {
            FetchCurrentLeaderboardsRanks(() =>
            {
                if (callback != null) callback();
            });
        }, errorCallback);
    }

    private void FetchCurrentLeaderboards(Action callback, Action<Exception> errorCallback)
    {
        FetchLeaderboards(LEADERBOARD_NAME, callback, errorCallback);
    }

    private void FetchLeaderboards(string leaderboardName, Action callback, Action<Exception> errorCallback)
    {
        Singleton<BelviniaManager>.Instance.GetLeaderboard(leaderboardName, (lb) =>
        {
            leaderboard = lb;

            if (callback != null) callback();
        },
        (ex) =>
        {
            // On error, both callbacks fire, so callers continue with leaderboard unchanged.
            if (errorCallback != null) errorCallback(ex);
            if (callback != null) callback();
        }, false);
    }

    public void FetchCurrentLeaderboardsRanks(Action callback)
    {
        Action<Score> OnGetRank = delegate (Score score)
        {
            rank = score;

            if (rank != null)
            {
                if (rank.value != null && rank.value.Value > 0)
                {
                    CheckExploitPossibility(rank.value.Value);
                }
            }

            if (callback != null)
            {
                callback();
            }
        };
        
        if (leaderboard != null)
        {
            LeaderboardsService.Instance.CurrentLeaderboard = leaderboard;
            Singleton<BelviniaManager>.Instance.GetPlayerLeaderboardRank(OnGetRank, delegate (Exception ex)
            {
                OnGetRank(null);
            });
        }
        else
        {
            OnGetRank(null);
        }
    }

    /// <summary>
    /// If the stored leaderboard points reach MaxParticipations, participations are capped to the
    /// maximum. This blocks further counted launches.
    /// </summary>
    private void CheckExploitPossibility(int points)
    {
        if(points >= StaticData.MaxParticipations)
        {
            Participations = StaticData.MaxParticipations;
        }
    }

    #endregion

    #region Claim

    public bool IsThereAnythingToClaim()
    {
        ItemsCollection jerseyRewards = GetRewards(Rank);
        return jerseyRewards.Count > 0;
    }

    /// <summary>
    /// Reports false through the callback when the rank gives no reward. Otherwise the inventory
    /// reports the result.
    /// </summary>
    private void ClaimJerseyRewards(int rank, Action<bool> callback)
    {
        ItemsCollection jerseyRewards = GetRewards(rank);
        if (jerseyRewards.Count > 0)
        {
            Singleton<FenvaLin.Player.PlayerInventory>.Instance.AddItems(jerseyRewards, callback);

            foreach (KeyValuePair<string, uint> reward in jerseyRewards)
            {
                // Underscores are stripped from item keys for the analytics currency name.
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, reward.Key.Replace("_", string.Empty), reward.Value, "Reward", "DailyChallengeMainReward");
            }
        }
        else
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }

    public ItemsCollection GetRewards(int rank)
    {
        var rewardCollection = new ItemsCollection();
        Helpers.AddItemsToItemCollection(ref rewardCollection, StaticData.GetRewardForRank(rank));

        return rewardCollection;
    }

    public uint GetMyCurrencyReward(string rewardType)
    {
        return MultiEventData.GetMyJerseyCurrencyReward(StaticData.GetRewardForRank(Rank), rewardType);
    }

    public void ClaimRewardsAndFinish(Action<bool> callback)
    {
        ClaimJerseyRewards(Rank, callback);
    }

    /// <summary>
    /// Reward indexes are 1-based here. ParticipationRewardsClaimed counts how many rewards from
    /// the start have been claimed. Example: with 2 claimed and 5 participations reaching rewards 3
    /// and 4, items from 3 and 4 are granted and the count becomes 4.
    /// </summary>
    public void ClaimParticipationReward(Action callback)
    {
        // Get highest participation reward to claim
        int newClaimedParticipationRewardValue = -1;
        for (int pr = 1; pr <= StaticData.ParticipationRewards.Length; pr++)
        {
            if (pr > ParticipationRewardsClaimed && Participations >= StaticData.ParticipationRewards[pr - 1].participationsNeeded)
            {
                newClaimedParticipationRewardValue = pr;
            }
        }

        // Aggregate items to reward
        ItemsCollection itemsToReward = new ItemsCollection();
        for (int pr = 1; pr <= newClaimedParticipationRewardValue; pr++)
        {
            if (pr > ParticipationRewardsClaimed)
            {
                Helpers.AddItemsToItemCollection(ref itemsToReward, StaticData.ParticipationRewards[pr - 1].reward);
            }
        }

        // Reward items
        if (itemsToReward.Count > 0)
        {
            Singleton<FenvaLin.Player.PlayerInventory>.Instance.AddItems(itemsToReward, delegate(bool success)
            {
                // The claimed count is set in the callback regardless of success. The callback is
                // passed to the save and is also called directly, so it may run twice.
                ParticipationRewardsClaimed = newClaimedParticipationRewardValue;
                Singleton<FenvaLin.Player.PlayerProfile>.Instance.SaveMultiplayerStateData(callback);

                if (callback != null)
                {
                    callback();
                }
            });

            foreach (KeyValuePair<string, uint> reward in itemsToReward)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, reward.Key.Replace("_", string.Empty), reward.Value, "Reward", "DailyChallengeParticipationReward");
            }
        }
    }

    /// <summary>
    /// Returns the first unclaimed reward already reached (0-based index compared to the claimed
    /// count), or null.
    /// </summary>
    public ParticipationReward GetParticipationRewardToClaim()
    {
        for (int pr = 0; pr < StaticData.ParticipationRewards.Length; pr++)
        {
            if (pr >= ParticipationRewardsClaimed && Participations >= StaticData.ParticipationRewards[pr].participationsNeeded)
            {
                return StaticData.ParticipationRewards[pr];
            }
        }

        return null;
    }
    #endregion

}
