/*
 * Tracks one player's progress in a multi-stage tournament event. It keeps participation counts on
 * two stage sides, three jersey leaderboards with the player's cached scores and ranks, the
 * opponent list for a stage, and reward claims. StaticData must be set by Init or LoadFromJSON
 * before the other methods are used. Server work goes through BelviniaManager in callback chains,
 * and each request first points the shared LeaderboardsService.CurrentLeaderboard at its board.
 * Rank fetching reads the board fields, so FetchLeaderboards has to finish before ranks can be
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using Belvinia.Entities;
using UnityEngine;
using Score = Belvinia.Entities.Score;

/// <summary>
/// Each instance holds the state of one event; the three ChancesToWin leaderboards are static and
/// so are shared by every instance.
/// </summary>
public class MultiEventData
{
    #region Leaderboard names 
    /// <summary>
    /// leaderboard name for the yellow jersey.
    /// </summary>
    private string LEADERBOARD_YELLOW_NAME
    {
        get
        {
            // Only the three single-tier types get their own name; every other TournamentType,
            // STANDARD included, falls back to the weekly name. FetchCurrentLeaderboards uses
            // these base names as they are, while FetchLeaderboardsFromStaticData combines them
            // with the event dates.
            switch (TournamentType)
            {
                case (TournamentType.BRONZE_ONLY):
                    return "LB_BRONZE_EVENT_YELLOW";
                case (TournamentType.SILVER_ONLY):
                    return "LB_SILVER_EVENT_YELLOW";
                case (TournamentType.GOLD_ONLY):
                    return "LB_GOLD_EVENT_YELLOW";
                default:
                    return "LB_WEEKLY_EVENT_YELLOW";
            }
        }
    }

    /// <summary>
    /// leaderboard name for the green jersey.
    /// </summary>
    private string LEADERBOARD_GREEN_NAME
    {
        get
        {
            // Uses the same tier mapping as the yellow name, so the three names always agree on
            // tier.
            switch (TournamentType)
            {
                case (TournamentType.BRONZE_ONLY):
                    return "LB_BRONZE_EVENT_GREEN";
                case (TournamentType.SILVER_ONLY):
                    return "LB_SILVER_EVENT_GREEN";
                case (TournamentType.GOLD_ONLY):
                    return "LB_GOLD_EVENT_GREEN";
                default:
                    return "LB_WEEKLY_EVENT_GREEN";
            }
        }
    }

    /// <summary>
    /// leaderboard name for the polka dot jersey.
    /// </summary>
    private string LEADERBOARD_POLKA_NAME
    {
        get
        {
            // Uses the same tier mapping as the other two jersey names.
            switch (TournamentType)
            {
                case (TournamentType.BRONZE_ONLY):
                    return "LB_BRONZE_EVENT_POLKA";
                case (TournamentType.SILVER_ONLY):
                    return "LB_SILVER_EVENT_POLKA";
                case (TournamentType.GOLD_ONLY):
                    return "LB_GOLD_EVENT_POLKA";
                default:
                    return "LB_WEEKLY_EVENT_POLKA";
            }
        }
    }
    #endregion
    /// <summary>
    /// Picks the leaderboard names and the static-data list that LoadFromJSON searches. It is also
    /// the key passed to IsPlayerEventOutdated.
    /// </summary>
    public TournamentType TournamentType;

    #region Dynamic data 

    /// <summary>
    /// Supplies participation limits, rewards and event dates. It must be non-null before stage,
    /// reward or leaderboard-name methods are called.
    /// </summary>
    public MultiEventStaticData StaticData;

    /// <summary>
    /// The private yellow jersey leaderboard field.
    /// </summary>
    private Leaderboard YellowJerseyLeaderboard;

    /// <summary>
    /// The private green jersey leaderboard field.
    /// </summary>
    private Leaderboard GreenJerseyLeaderboard;

    /// <summary>
    /// The private polka dot jersey leaderboard field.
    /// </summary>
    private Leaderboard PolkaDotJerseyLeaderboard;

    /// <summary>
    /// Filled by FetchLeaderboards and read by SubmitCurrentChancesToLeaderboards, which skips any
    /// board still null.
    /// </summary>
    private static Leaderboard ChancesToWinCyclistTimeRankingLeaderboard;
    private static Leaderboard ChancesToWinCyclistSprintRankingLeaderboard;
    private static Leaderboard ChancesToWinCyclistMountainRankingLeaderboard;

    /// <summary>
    /// The private yellow rank field.
    /// </summary>
    private Score yellowRank;

    /// <summary>
    /// The private green rank field.
    /// </summary>
    private Score greenRank;

    /// <summary>
    /// The private polka rank field.
    /// </summary>
    private Score polkaRank;

    /// <summary>
    /// The private selected team field.
    /// </summary>
    private TeamData selectedTeam;

    /// <summary>
    /// Gets the selected team.
    /// </summary>
    /// <value>The selected team.</value>
    public TeamData SelectedTeam => selectedTeam;

    /// <summary>
    /// Returns a boolean value telling if the event is started or not.
    /// </summary>
    public bool IsStarted { get; private set; }

    /// <summary>
    /// Returns the number of left stages left.
    /// </summary>
    public int LeftStageParticipations { get; private set; }

    /// <summary>
    /// Returns the number of right stages left.
    /// </summary>
    public int RightStageParticipations { get; private set; }

    /// <summary>
    /// Returns the number of participation rewards the player has claimed in the event.
    /// </summary>
    public int ParticipationRewardsClaimed { get; private set; }

    /// <summary>
    /// Returns the total number of participations that the player has completed in the event.
    /// </summary>
    public int ParticipationsInTotal => LeftStageParticipations + RightStageParticipations;

    #region Rank and Score getters 

    /// <summary>
    /// Gets your yellow jersey rank.
    /// </summary>
    /// <value>The yellow rank.</value>
    public int YellowRank => GetPlayerRank(yellowRank);

    /// <summary>
    /// Gets your green jersey rank.
    /// </summary>
    /// <value>The green rank.</value>
    public int GreenRank => GetPlayerRank(greenRank);

    /// <summary>
    /// Gets your polka-dot jersey rank.
    /// </summary>
    /// <value>The polka rank.</value>
    public int PolkaRank => GetPlayerRank(polkaRank);

    /// <summary>
    /// Gets your yellow jersey score.
    /// </summary>
    /// <value>The yellow score.</value>
    public int YellowScore => GetPlayerScore(yellowRank);

    /// <summary>
    /// Gets your green jersey score.
    /// </summary>
    /// <value>The green score.</value>
    public int GreenScore => GetPlayerScore(greenRank);

    /// <summary>
    /// Gets your polka-dot jersey score.
    /// </summary>
    /// <value>The polka score.</value>
    public int PolkaScore => GetPlayerScore(polkaRank);

    #endregion

    #endregion

    /// <summary>
    /// Init the weekly event.
    /// </summary>
    /// <param name="staticData">Static data.</param>
    public void Init(MultiEventStaticData staticData, TournamentType tournamentType)
    {
        // A null StaticData is only logged, not rejected; it is still stored below.
        if (staticData == null)
        {
            Debug.LogError("Weekly event static data is null! This should never be the case!");
        }

        // Resets all progress, so calling Init on an existing instance discards its participations
        // and claimed-reward count. Cached ranks and leaderboards are left as they were.
        StaticData = staticData;
        TournamentType = tournamentType;
        IsStarted = false;
        LeftStageParticipations = 0;
        RightStageParticipations = 0;
        ParticipationRewardsClaimed = 0;
    }

    public MultiEventData()
    {
        // IsStarted stays false until StartEvent or LoadFromJSON sets it; the counters keep their
        // int default of 0.
        IsStarted = false;
    }

    #region Save & Load methods 

    // Returns a JSON representation of the WeeklyEventData data.
    public string SaveToJSON()
    {
        Hashtable ht = new Hashtable();

        // With no StaticData nothing is written, so an empty table is encoded, and loading that
        // text back changes no field.
        if (StaticData != null)
        {
            ht["EventID"] = StaticData.EventID;
            // The enum is stored by name; LoadFromJSON parses it back case-insensitively.
            ht["TournamentType"] = TournamentType.ToString();
            ht["IsStarted"] = IsStarted;
            ht["LeftStageParticipations"] = LeftStageParticipations;
            ht["RightStageParticipations"] = RightStageParticipations;
            ht["ParticipationRewardsClaimed"] = ParticipationRewardsClaimed;
        }

        return MiniJSON.JsonEncode(ht);
    }

    // Load the WeeklyEventData data from a JSON formatted string.
    public void LoadFromJSON(string json)
    {
        // A null string, or one that decodes to null, leaves every field unchanged. Each key is
        // optional, and a missing key keeps the field's current value.
        if (json != null)
        {
            Hashtable ht = (Hashtable)MiniJSON.JsonDecode(json);
            if (ht == null)
            {
                return;
            }

            // Must run before the EventID lookup, because the tournament type picks which
            // static-data list is searched.
            if (ht.ContainsKey("TournamentType"))
            {
                // Enum.Parse throws when the stored name is not a TournamentType member.
                TournamentType = (TournamentType)Enum.Parse(typeof(TournamentType), ht["TournamentType"].ToString(), true);
            }

            // load weekly event static data
            if (ht.ContainsKey("EventID"))
            {
                string eventId = ht["EventID"].ToString();
                // The ID is looked up in its tier's list. List.Find returns null when no entry
                // matches, which leaves StaticData null. STANDARD and any unlisted type search the
                // weekly list.
                switch (TournamentType)
                {
                    case TournamentType.BRONZE_ONLY:
                        StaticData = Singleton<GameDataManager>.Instance.BronzeEventsStaticDataList.Find(ev => ev.EventID == eventId);
                        break;
                    case TournamentType.SILVER_ONLY:
                        StaticData = Singleton<GameDataManager>.Instance.SilverEventsStaticDataList.Find(ev => ev.EventID == eventId);
                        break;
                    case TournamentType.GOLD_ONLY:
                        StaticData = Singleton<GameDataManager>.Instance.GoldEventsStaticDataList.Find(ev => ev.EventID == eventId);
                        break;
                    case TournamentType.STANDARD:
                    default:
                        StaticData = Singleton<GameDataManager>.Instance.WeeklyEventStaticDataList.Find(ev => ev.EventID == eventId);
                        break;
                }
            }

            if (ht.ContainsKey("IsStarted"))
            {
                // Values go through ToString before parsing, so the decoder's own type does not
                // matter as long as the text is true/false or a whole number.
                IsStarted = bool.Parse(ht["IsStarted"].ToString());
            }

            if (ht.ContainsKey("LeftStageParticipations"))
            {
                LeftStageParticipations = int.Parse(ht["LeftStageParticipations"].ToString());
            }

            if (ht.ContainsKey("RightStageParticipations"))
            {
                RightStageParticipations = int.Parse(ht["RightStageParticipations"].ToString());
            }

            if (ht.ContainsKey("ParticipationRewardsClaimed"))
            {
                ParticipationRewardsClaimed = int.Parse(ht["ParticipationRewardsClaimed"].ToString());
            }
        }
    }
    #endregion

    /// <summary>
    /// Starts the event.
    /// </summary>
    public void StartEvent()
    {
        // Only sets the flag; participation counts are unaffected.
        IsStarted = true;
    }

    /// <summary>
    /// Launchs the stage and custom team performing.
    /// Register current team as a player and fetch the opponents right after.
    /// </summary>
    /// <param name="selectedTeamId">Selected team.</param>
    public void LaunchStage(bool isLeft, int selectedTeamId)
    {
        // The side's counter goes up only while it is under its StaticData limit, but the team
        // setup and opponent fetch below run either way.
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

        // Falls back to team 0 when the index is negative, past the saved team list, or beyond the
        // last unlocked slot. Example: with 4 saved teams and last unlocked slot 1, an id of 2
        // becomes 0 while 1 stays 1.
        selectedTeamId = (selectedTeamId < 0 || selectedTeamId >= Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList.Count || selectedTeamId > Singleton<FenvaLin.Player.PlayerInventory>.Instance.LastUnlockedTeamSlot()) ? 0 : selectedTeamId;

        // selectedTeam must be assigned before GetOpponents, since OnGetOpponents reads
        // SelectedTeam's value and sets its opponent name.
        selectedTeam = new TeamData(null, 
                                    true,
                                    true,
                                    Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[selectedTeamId].GetCyclistIdsArray(),
                                    -1);
        int bikeLevel = Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(Singleton<GameDataManager>.Instance.PlayerStateData.BikeData);
        // The team value is truncated to int both for the request and for the rating published
        // below.
        GetOpponents((int)selectedTeam.GetValue(), bikeLevel);

        // The entry published to the manager carries the same bike level and rating that were sent
        // with the opponent request.
        WeeklyEventPlayer player = new WeeklyEventPlayer();
        player.BikeLevel = bikeLevel;
        player.TeamRating = (int)selectedTeam.GetValue();
        player.Name = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
        player.Team = selectedTeam;
        Singleton<BelviniaManager>.Instance.UpdateMultiplayerTeam(player);
    }

    /// <summary>
    /// Gets the opponents.
    /// </summary>
    /// <param name="teamRating">Team rating.</param>
    public void GetOpponents(int teamRating, int bikeLevel)
    {
        // 15 is passed next to the rating and 10 next to the bike level, the same widths
        // OnGetOpponents uses in its local filters. On failure OnGetOpponents still runs with
        // null, so the list is built without server results.
        Singleton<BelviniaManager>.Instance.GetOpponents(teamRating, 15, bikeLevel, 10, OnGetOpponents, exc => {
            OnGetOpponents(null);
        });
    }

    /// <summary>
    /// Builds the list of opponents from league players, the response and fake players.
    /// </summary>
    /// <param name="response">Response.</param>
    private void OnGetOpponents(string response)
    {
        // Fills up to 20 opponents from three sources in priority order: league group players,
        // then server results, then fake players from static data. The result replaces
        // CurrentMultiplayerOpponents.
        List<WeeklyEventPlayer> opponents = new List<WeeklyEventPlayer>();

        List<Score> players = Singleton<BelviniaManager>.Instance.GetPlayerLeagueGroupScores();

        // A null league list skips this source entirely.
        if (players != null)
        {
            for (int i = 0; i < players.Count; i++)
            {
                // An entry is skipped when it belongs to the local profile id, lacks any of the
                // four required properties, or uses the local team name.
                if (players[i].profile != null
                    && players[i].profile.id != Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id)
                {
                    if (players[i] != null && players[i].profile != null && players[i].profile.properties != null
                        && players[i].profile.properties.ContainsKey("UniqueTeamName")
                        && players[i].profile.properties.ContainsKey("BikeLevel")
                        && players[i].profile.properties.ContainsKey("TeamRating")
                        && players[i].profile.properties.ContainsKey("TeamForTournaments"))
                    {
                        if (players[i].profile.properties["UniqueTeamName"].ToString() == Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName)
                        {
                            continue;
                        }
                        int bikeLevel = Convert.ToInt32(players[i].profile.properties["BikeLevel"]);
                        int teamRating = Convert.ToInt32(players[i].profile.properties["TeamRating"]);

                        // The window is exclusive on both ends and centred on PlayerProfile's
                        // values. With own bike level 30 and rating 100, a player at bike 39 and
                        // rating 114 is kept, but one at bike 40 or rating 85 is not.
                        if (bikeLevel > (Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetBikeLevel() - 10) && (bikeLevel < (Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetBikeLevel() + 10))
                            && teamRating > (Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetTeamRating() - 15) && teamRating < (Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetTeamRating() + 15))
                        {
                            WeeklyEventPlayer player = new WeeklyEventPlayer();
                            player.BikeLevel = bikeLevel;
                            player.TeamRating = teamRating;
                            player.Name = players[i].profile.properties["UniqueTeamName"].ToString();
                            // The team is rebuilt from the stored TeamForTournaments JSON, with a
                            // jersey id derived from the team name.
                            player.Team.LoadFromJson(players[i].profile.properties["TeamForTournaments"].ToString(),
                                                     JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(players[i].profile.properties["UniqueTeamName"].ToString()));
                            player.Team.IsMultiplayer = true;
                            player.Team.IsPlayerTeam = false;
                            opponents.Add(player);
                        }
                    }
                }
                // The check runs after each entry, so at most 20 league players are taken and
                // later sources may add none.
                if (opponents.Count == 20)
                {
                    break;
                }
            }
        }

        if (response != null)
        {
            // Server results use their own property names (Name, Team, owner_profile_id) and are
            // not filtered by bike level or rating here. The cap is checked before each element.
            GenericRelationElement[] generic_relation_elements = EntityFactory<GenericRelationElement>.CreateArray(response);

            foreach (GenericRelationElement element in generic_relation_elements)
            {
                if (opponents.Count == 20)
                {
                    break;
                }
                // An element is dropped when it belongs to the local profile or carries the local
                // team name.
                if (element.properties["owner_profile_id"].ToString() != Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id)
                {
                    if (element.properties["Name"].ToString() == Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName)
                    {
                        continue;
                    }

                    WeeklyEventPlayer player = new WeeklyEventPlayer();
                    player.BikeLevel = Convert.ToInt32(element.properties["BikeLevel"]);
                    player.TeamRating = Convert.ToInt32(element.properties["TeamRating"]);
                    player.Name = element.properties["Name"].ToString();
                    player.Team.LoadFromJson(element.properties["Team"].ToString(),
                                             JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(element.properties["Name"].ToString()));
                    player.Team.IsMultiplayer = true;
                    player.Team.IsPlayerTeam = false;
                    opponents.Add(player);
                }
            }
        }

        // Example: 12 real opponents leave 8 places for fake players.
        int placesLeft = (20 - opponents.Count);

        List<MultiplayerPlayerStaticData> fakePlayersPool = new List<MultiplayerPlayerStaticData>();
        int playerBikeLevel = Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(Singleton<GameDataManager>.Instance.PlayerStateData.BikeData);
        int playerTeamValue = (int)SelectedTeam.GetValue();

        // A fake player qualifies when the sum of its five bike part levels is within 10 of the
        // player's bike level and its team value is within 15 of the selected team, both
        // inclusive. The bike level here comes from GameDataManager bike data, not PlayerProfile.
        List<MultiplayerPlayerStaticData> matchedTeams = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.FindAll(p =>
            Mathf.Abs((p.BikePart1UpgradeLevel + p.BikePart2UpgradeLevel + p.BikePart3UpgradeLevel + p.BikePart4UpgradeLevel + p.BikePart5UpgradeLevel) - playerBikeLevel) <= 10 &&
            Mathf.Abs((p.GetTeamValue() - playerTeamValue)) <= 15
        ).ToList();

        // When too few match, the whole fake list is used instead. GetRange returns a new list, so
        // the removals below leave the static list intact.
        if (placesLeft > matchedTeams.Count)
        {
            matchedTeams = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.GetRange(0, Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count);
        }

        // Takes the first placesLeft entries in list order; both counts drop together, so the
        // condition keeps holding. Example: 3 places and 5 candidates take 3. If even the full
        // list is shorter than placesLeft, no fake player is added.
        while (placesLeft > 0 && matchedTeams.Count >= placesLeft)
        {
            placesLeft--;
            MultiplayerPlayerStaticData fakeOpponent = matchedTeams[0];
            fakePlayersPool.Add(fakeOpponent);
            matchedTeams.Remove(fakeOpponent);
        }

        #region Adds players
        while (fakePlayersPool.Count > 0)
        {
            // Each fake becomes an opponent whose bike level is the part-level sum, whose rating
            // is the truncated team value, and whose team is built from its five cyclist ids.
            MultiplayerPlayerStaticData fakeOpponent = fakePlayersPool[0];
            fakePlayersPool.Remove(fakeOpponent);

            WeeklyEventPlayer player = new WeeklyEventPlayer();
            player.BikeLevel = fakeOpponent.BikePart1UpgradeLevel + fakeOpponent.BikePart2UpgradeLevel + fakeOpponent.BikePart3UpgradeLevel + fakeOpponent.BikePart4UpgradeLevel + fakeOpponent.BikePart5UpgradeLevel;
            player.TeamRating = (int)fakeOpponent.GetTeamValue();
            player.Name = fakeOpponent.Name;
            player.Team = new TeamData(null,
                                       false,
                                       true,
                                       new int[]
                                       {
                                            fakeOpponent.Cyclist1Id,
                                            fakeOpponent.Cyclist2Id,
                                            fakeOpponent.Cyclist3Id,
                                            fakeOpponent.Cyclist4Id,
                                            fakeOpponent.Cyclist5Id,
                                       },
                                       JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(fakeOpponent.Name));
            player.Team.IsMultiplayer = true;
            player.Team.IsPlayerTeam = false;
            opponents.Add(player);
        }
        #endregion
        // The shared opponent list is cleared and rebuilt, so each launch replaces the previous
        // opponents. Every team added in this method has IsPlayerTeam false, so each one gets its
        // rating and bike level overridden with the values recorded above.
        Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Clear();
        foreach (WeeklyEventPlayer currentPlayer in opponents)
        {
            currentPlayer.Team.MultiplayerOpponentName = currentPlayer.Name;
            if (!currentPlayer.Team.IsPlayerTeam)
            {
                currentPlayer.Team.SetOverridenTeamValue(currentPlayer.TeamRating);
                currentPlayer.Team.SetOverridenBikeUpgradeLevels(currentPlayer.BikeLevel);
            }
            Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Add(currentPlayer.Team);
        }
        // Gives the player's own team the same naming field the opponents received.
        SelectedTeam.MultiplayerOpponentName = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;

        // Records which event and tier were last played; StaticData must be non-null here.
        Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedMultiEventId = StaticData.EventID;
        Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedMultiEventType = TournamentType;
    }

    /// <summary>
    /// Returns the bool telling if you can launch another stage.
    /// </summary>
    /// <param name="isLeft">If set to <c>true</c> is left.</param>
    public bool CanLaunchStage(bool isLeft)
    {
        // True while the chosen side's count is below its maximum. Example: with a maximum of 3,
        // counts 0 to 2 allow a launch and 3 does not. CheckExploitPossibility can raise both
        // counts to the maximum.
        if (isLeft)
        {
            return (LeftStageParticipations < StaticData.MaxLeftStageParticipations);
        }

        return (RightStageParticipations < StaticData.MaxRightStageParticipations);
    }

    /// <summary>
    /// Gets player rank in a leaderboard.
    /// If the score is not set, returns 0.
    /// </summary>
    /// <returns>The player rank.</returns>
    /// <param name="score">Score.</param>
    public static int GetPlayerRank(Score score)
    {
        // 0 is returned both for a missing Score and for one without a rank, so callers cannot
        // tell those cases apart.
        if (score == null || !score.rank.HasValue)
        {
            return 0;
        }

        return score.rank.Value;
    }

    /// <summary>
    /// Gets player score in a leaderboard.
    /// If the score is not set, returns -1.
    /// </summary>
    /// <returns>The player score.</returns>
    /// <param name="score">Score.</param>
    public static int GetPlayerScore(Score score)
    {
        // -1 marks a missing score and is distinct from a real 0; SubmitScores and
        // SubmitZeroScores branch on this sign.
        if (score == null || !score.value.HasValue)
        {
            return -1;
        }
        return score.value.Value;
    }

    /// <summary>
    /// Submit time, sprint and mountain points.
    /// </summary>
    /// <param name="yellowScore">Yellow score.</param>
    /// <param name="greenScore">Green score.</param>
    /// <param name="polkaScore">Polka score.</param>
    public void SubmitScores(int yellowScore, int greenScore, int polkaScore)
    {
        // Nothing is sent for an outdated event. Submissions are cumulative: the stage points are
        // added to the cached total, so a cached yellow 120 plus 30 sends 150. A board with no
        // cached score (-1) is skipped; SubmitZeroScores covers that case.
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayerEventOutdated(TournamentType)) { return; }

        if (YellowScore >= 0)
        {
            // The manager call takes no board argument, so CurrentLeaderboard is set right before
            // each submit. The returned Score replaces the cached rank when the callback runs.
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (YellowJerseyLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore((YellowScore + yellowScore), (Score score) =>
            {
                yellowRank = score;
            });
        }

        if (GreenScore >= 0)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (GreenJerseyLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore((GreenScore + greenScore), (Score score) =>
            {
                greenRank = score;
            });
        }

        if (PolkaScore >= 0)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (PolkaDotJerseyLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore((PolkaScore + polkaScore), (Score score) =>
            {
                polkaRank = score;
            });
        }
    }

    /// <summary>
    /// Submits 0 points to each jersey leaderboard.
    /// Used to get player rank before making him do any stage.
    /// </summary>
    public void SubmitZeroScores()
    {
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayerEventOutdated(TournamentType)) { return; }

        // Only boards with no cached score get a 0 entry, so existing totals are never reset. Once
        // the Score is stored, the score reads 0 instead of -1 and SubmitScores can add to it.
        if (YellowScore < 0)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (YellowJerseyLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore(0, (Score score) =>
            {
                yellowRank = score;
            });
        }

        if (GreenScore < 0)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (GreenJerseyLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore(0, (Score score) =>
            {
                greenRank = score;
            });
        }

        if (PolkaScore < 0)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (PolkaDotJerseyLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore(0, (Score score) =>
            {
                polkaRank = score;
            });
        }
    }

    /// <summary>
    /// Gets the yellow jersey competitors count.
    /// </summary>
    public void GetYellowScoreCount(Action<uint> callback)
    {
        // Returns without invoking callback when the board was not fetched.
        if (YellowJerseyLeaderboard == null)
        {
            return;
        }
        Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (YellowJerseyLeaderboard);
        Singleton<BelviniaManager>.Instance.GetScoreCount(callback);
    }

    /// <summary>
    /// Gets yellow jersey competitors.
    /// </summary>
    /// <param name="limit">Limit.</param>
    /// <param name="offset">Offset.</param>
    public void GetYellowScores(int limit, int offset, Action<Score[]> callback)
    {
        // Uses the same guard as the count query; limit and offset are passed through for paging.
        if (YellowJerseyLeaderboard == null)
        {
            return;
        }

        Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (YellowJerseyLeaderboard);
        Singleton<BelviniaManager>.Instance.GetScores(limit, offset, callback);
    }

    /// <summary>
    /// Gets green jersey competitors.
    /// </summary>
    /// <param name="limit">Limit.</param>
    /// <param name="offset">Offset.</param>
    public void GetGreenScores(int limit, int offset, Action<Score[]> callback)
    {
        if (GreenJerseyLeaderboard == null)
        {
            return;
        }

        Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (GreenJerseyLeaderboard);
        Singleton<BelviniaManager>.Instance.GetScores(limit, offset, callback);
    }

    /// <summary>
    /// Gets polka-dot jersey competitors.
    /// </summary>
    /// <param name="limit">Limit.</param>
    /// <param name="offset">Offset.</param>
    public void GetPolkaScores(int limit, int offset, Action<Score[]> callback)
    {
        if (PolkaDotJerseyLeaderboard == null)
        {
            return;
        }

        Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (PolkaDotJerseyLeaderboard);
        Singleton<BelviniaManager>.Instance.GetScores(limit, offset, callback);
    }

    /// <summary>
    /// Fetchs the leaderboards.
    /// </summary>
    public void FetchLeaderboardsFromStaticData(System.Action callback, System.Action<System.Exception> errorCallback)
    {
        // These names combine the event's start and end dates with the tier base name, unlike
        // FetchCurrentLeaderboards, which uses the base names alone.
        string YellowLB = BelviniaManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_YELLOW_NAME);
        string GreenLB = BelviniaManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_GREEN_NAME);
        string PolkaLB = BelviniaManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_POLKA_NAME);
        
        FetchLeaderboards(YellowLB, GreenLB, PolkaLB, () =>
        {
            if (callback != null)
            {
                callback();
            }
        }, errorCallback);
    }

    public void FetchCurrentLeaderboardsAndRanks(System.Action callback, Action<Exception> errorCallback = null)
    {
        // For an outdated event nothing is fetched and callback runs at once, leaving cached
        // boards and ranks as they were.
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayerEventOutdated(TournamentType))
        {
            if (callback != null) { callback(); }
            return;
        }

        // Ranks are requested only after all boards are fetched, since the rank chain reads the
        // board fields. errorCallback covers board fetching only; rank failures are absorbed.
        FetchCurrentLeaderboards(() =>
        {
            FetchCurrentLeaderboardsRanks(() => {
                if (callback != null)
                {
                    callback();
                }
            });
        }, errorCallback);
    }

    /// <summary>
    /// Fetches the current leaderboards.
    /// </summary>
    /// <param name="callback">Callback.</param>
    private void FetchCurrentLeaderboards(System.Action callback, System.Action<System.Exception> errorCallback)
    {
        // Passes the undated base names.
        FetchLeaderboards(LEADERBOARD_YELLOW_NAME, LEADERBOARD_GREEN_NAME, LEADERBOARD_POLKA_NAME, callback, errorCallback);
    }

    /// <summary>
    /// Fetches six boards strictly in sequence: yellow, green, polka, then the time, sprint and
    /// mountain ChancesToWin boards. Each step is started from the previous step's handler, which
    /// is why the handlers are declared last-first. A failed fetch reports through errorCallback
    /// and then continues with null, so errorCallback may fire several times while callback still
    /// runs once at the end.
    /// </summary>
    private void FetchLeaderboards(string yellowName, string greenName, string polkaName, System.Action callback, System.Action<System.Exception> errorCallback)
    {
        Action<Leaderboard> OnGetChancesMountainLB = (lb) => {
            ChancesToWinCyclistMountainRankingLeaderboard = lb;
            // After the last board is fetched, the player's chance counts are submitted to
            // whichever ChancesToWin boards were stored, before callback runs.
            SubmitCurrentChancesToLeaderboards();
            if (callback != null)
            {
                callback();
            }
        };

        Action<Leaderboard> OnGetChancesSprintLB = (lb) => {
            ChancesToWinCyclistSprintRankingLeaderboard = lb;
            Singleton<BelviniaManager>.Instance.GetLeaderboard("ChancesToWinCyclist_MountainRanking", OnGetChancesMountainLB, (ex) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }
                OnGetChancesMountainLB(null);
            }, false);
        };

        Action<Leaderboard> OnGetChancesTimeLB = (lb) => {
            ChancesToWinCyclistTimeRankingLeaderboard = lb;
            Singleton<BelviniaManager>.Instance.GetLeaderboard("ChancesToWinCyclist_SprintRanking", OnGetChancesSprintLB, (ex) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }
                OnGetChancesSprintLB(null);
            }, false);
        };

        Action<Leaderboard> OnGetPolkaLB = (lb_p) => {
            PolkaDotJerseyLeaderboard = lb_p;
            Singleton<BelviniaManager>.Instance.GetLeaderboard("ChancesToWinCyclist_TimeRanking", OnGetChancesTimeLB, (ex) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }
                OnGetChancesTimeLB(null);
            }, false);
        };

        Action<Leaderboard> OnGetGreenLB = (lb_g) => {
            GreenJerseyLeaderboard = lb_g;
            Singleton<BelviniaManager>.Instance.GetLeaderboard(polkaName, OnGetPolkaLB, (ex) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }
                OnGetPolkaLB(null);
            }, false);
        };

        Action<Leaderboard> OnGetYellowLB = (lb_y) => {
            // After a failure this stores null, which the score queries and rank chain check
            // before using the board.
            YellowJerseyLeaderboard = lb_y;
            Singleton<BelviniaManager>.Instance.GetLeaderboard(greenName, OnGetGreenLB, (ex) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }
                OnGetGreenLB(null);
            }, false);
        };
        Singleton<BelviniaManager>.Instance.GetLeaderboard(yellowName, OnGetYellowLB, (ex) =>
        {
            if (errorCallback != null)
            {
                errorCallback(ex);
            }
            OnGetYellowLB(null);
        }, false);
    }

    /// <summary>
    /// Reads the player's entry on yellow, green, then polka in sequence, caching each Score. A
    /// missing board or failed request stores null, which the getters report as rank 0 and score
    /// -1. callback runs once, after polka.
    /// </summary>
    public void FetchCurrentLeaderboardsRanks(Action callback)
    {
        Action<Score> OnGetPolkaRank = (score) => {
            polkaRank = score;
            // Only a positive score is checked against the event maximum.
            if (polkaRank != null && polkaRank.value.HasValue && polkaRank.value.Value > 0)
            {
                CheckExploitPossibility(polkaRank.value.Value, JerseyType.MOUNTAIN_RANKING_JERSEY);
            }
            if (callback != null)
            {
                callback();
            }
        };

        Action<Score> OnGetGreenRank = (score) => {
            greenRank = score;
            if (greenRank != null && greenRank.value.HasValue && greenRank.value.Value > 0)
            {
                CheckExploitPossibility(greenRank.value.Value, JerseyType.SPRINT_RANKING_JERSEY);
            }
            if (PolkaDotJerseyLeaderboard != null)
            {
                Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (PolkaDotJerseyLeaderboard);
                Singleton<BelviniaManager>.Instance.GetPlayerLeaderboardRank(OnGetPolkaRank, (ex) => { OnGetPolkaRank(null); });
            }
            else
            {
                OnGetPolkaRank(null);
            }
        };

        Action<Score> OnGetYellowRank = (score) => {
            yellowRank = score;
            if (yellowRank != null && yellowRank.value.HasValue && yellowRank.value.Value > 0)
            {
                CheckExploitPossibility(yellowRank.value.Value, JerseyType.TIME_RANKING_JERSEY);
            }
            if (GreenJerseyLeaderboard != null)
            {
                Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (GreenJerseyLeaderboard);
                Singleton<BelviniaManager>.Instance.GetPlayerLeaderboardRank(OnGetGreenRank, (ex) => { OnGetGreenRank(null); });
            }
            else
            {
                OnGetGreenRank(null);
            }
        };

        if (YellowJerseyLeaderboard != null)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (YellowJerseyLeaderboard);
            Singleton<BelviniaManager>.Instance.GetPlayerLeaderboardRank(OnGetYellowRank, (ex) => { OnGetYellowRank(null); });
        }
        else
        {
            OnGetYellowRank(null);
        }
    }

    /// <summary>
    /// Compares a leaderboard total with the most points the event could give. For time, the limit
    /// is MaxtotalParticipations; for sprint and mountain it is each side's per-stage maximum times
    /// its allowed participations. Example: 50 per left stage times 3 plus 40 per right times 2
    /// gives 230. A score of 230 or more sets both counters to their maximum, so CanLaunchStage is
    /// then false on both sides.
    /// </summary>
    private void CheckExploitPossibility(int points, JerseyType jersey)
    {
        bool isExploit = false;

        if (jersey == JerseyType.TIME_RANKING_JERSEY)
        {
            isExploit = points >= StaticData.MaxtotalParticipations;
        } else if(jersey == JerseyType.SPRINT_RANKING_JERSEY || jersey == JerseyType.MOUNTAIN_RANKING_JERSEY)
        {
            int maxLeftStagePoints = Singleton<GameDataManager>.Instance.MultiplayerStateData.MaxGainedPointsInStage(this, true, jersey);
            int maxRightStagePoints = Singleton<GameDataManager>.Instance.MultiplayerStateData.MaxGainedPointsInStage(this, false, jersey);
            int maxMultiEventPoints = (maxLeftStagePoints * StaticData.MaxLeftStageParticipations) + (maxRightStagePoints * StaticData.MaxRightStageParticipations);

            isExploit = points >= maxMultiEventPoints;
        }
        
        if (isExploit)
        {
            LeftStageParticipations = StaticData.MaxLeftStageParticipations;
            RightStageParticipations = StaticData.MaxRightStageParticipations;
        }
    }

    /// <summary>
    /// Returns a boolean value telling if there is rewards to claim or not.
    /// </summary>
    /// <returns><c>true</c>, if something to claim, <c>false</c> otherwise.</returns>
    public bool IsThereAnythingToClaim()
    {
        // True when the cached ranks yield any item; an unknown rank is passed as 0.
        return GetJerseyRewards(YellowRank, GreenRank, PolkaRank).Count > 0;
    }

    /// <summary>
    /// Claims the rewards.
    /// Checks the corresponding reward for the yellow,green,polka dot rank and add it to the player inventory.
    /// </summary>
    /// <param name="yellowRank">Yellow rank.</param>
    /// <param name="greenRank">Green rank.</param>
    /// <param name="polkaDotRank">Polka dot rank.</param>
    private void ClaimJerseyRewards(int yellowRank, int greenRank, int polkaDotRank, System.Action<bool> callback)
    {
        // Rewards from all three jerseys are merged into one collection before a single AddItems
        // call.
        var rewardItemCollection = GetJerseyRewards(yellowRank, greenRank, polkaDotRank);

        if (rewardItemCollection.Count > 0)
        {
            Singleton<FenvaLin.Player.PlayerInventory>.Instance.AddItems(rewardItemCollection, callback);

            foreach (var rewardItem in rewardItemCollection) {
                // Analytics events are sent right after AddItems is called, not in its callback,
                // with underscores stripped from each item key.
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, rewardItem.Key.Replace("_", string.Empty), rewardItem.Value, "Reward", "WeeklyEventMainReward");
            }
        } else if (callback != null)
        {
            // With nothing to claim, callback receives false immediately.
            callback(false);
        }
    }

    public Belvinia.Entities.Inventory.ItemsCollection GetJerseyRewards(int yellowRank, int greenRank, int polkaDotRank)
    {
        Belvinia.Entities.Inventory.ItemsCollection rewardItemCollection = new Belvinia.Entities.Inventory.ItemsCollection();

        // Each jersey's reward for its rank is merged into the collection passed by ref.
        Helpers.AddItemsToItemCollection(ref rewardItemCollection, StaticData.GetYellowJerseyRewardForRank(yellowRank));
        Helpers.AddItemsToItemCollection(ref rewardItemCollection, StaticData.GetGreenJerseyRewardForRank(greenRank));
        Helpers.AddItemsToItemCollection(ref rewardItemCollection, StaticData.GetPolkaDotJerseyRewardForRank(polkaDotRank));

        return rewardItemCollection;
    }

    public uint GetMyYellowJerseyCurrencyReward(string rewardType)
    {
        // Reads one key from the reward tied to the cached yellow rank.
        return GetMyJerseyCurrencyReward(StaticData.GetYellowJerseyRewardForRank(YellowRank), rewardType);
    }

    public uint GetMyYellowJerseyChancesReward()
    {
        // Each jersey uses a fixed key: CHANCE_LV_T for yellow, CHANCE_LV_S for green, CHANCE_LV_M
        // for polka.
        return GetMyJerseyCurrencyReward(StaticData.GetYellowJerseyRewardForRank(YellowRank), "CHANCE_LV_T");
    }

    public uint GetMyGreenJerseyCurrencyReward(string rewardType)
    {
        return GetMyJerseyCurrencyReward(StaticData.GetGreenJerseyRewardForRank(GreenRank), rewardType);
    }

    public uint GetMyGreenJerseyChancesReward()
    {
        return GetMyJerseyCurrencyReward(StaticData.GetGreenJerseyRewardForRank(GreenRank), "CHANCE_LV_S");
    }

    public uint GetMyPolkaJerseyCurrencyReward(string rewardType)
    {
        return GetMyJerseyCurrencyReward(StaticData.GetPolkaDotJerseyRewardForRank(PolkaRank), rewardType);
    }

    public uint GetMyPolkaJerseyChancesReward()
    {
        return GetMyJerseyCurrencyReward(StaticData.GetPolkaDotJerseyRewardForRank(PolkaRank), "CHANCE_LV_M");
    }

    public static uint GetMyJerseyCurrencyReward(Belvinia.Entities.Inventory.ItemsCollection reward, string rewardType)
    {
        // Returns the amount of the first entry whose key equals rewardType, or 0 when reward is
        // null or has no such key.
        uint currency = 0;

        if (reward != null)
        {
            foreach (KeyValuePair<string, uint> item in reward)
            {
                if (item.Key == rewardType)
                {
                    currency = item.Value;
                    break;
                }
            }
        }

        return currency;
    }
    #region Belvinia calls 
    /// <summary>
    /// Claims the rewards.
    /// </summary>
    public void ClaimRewardsAndFinish(System.Action<bool> callback)
    {
        // Uses the cached ranks, so FetchCurrentLeaderboardsRanks must have run for real ranks to
        // apply; otherwise each rank is 0.
        ClaimJerseyRewards(YellowRank, GreenRank, PolkaRank, callback);
    }

    /// <summary>
    /// Claims the participation reward.
    /// </summary>
    public void ClaimParticipationReward(System.Action callback)
    {
        // ParticipationRewardsClaimed counts rewards already claimed, and reward number rwIdx
        // (1-based) sits at index rwIdx-1. The first loop finds the highest unclaimed reward whose
        // threshold is met. Example: thresholds 3, 6 and 10, one reward claimed and 7
        // participations give 2.
        int maxNewParticipationReward = -1;

        for (int rwIdx = 1; rwIdx <= StaticData.ParticipationRewards.Length; rwIdx++)
        {
            if (rwIdx > ParticipationRewardsClaimed && ParticipationsInTotal >= StaticData.ParticipationRewards[rwIdx - 1].participationsNeeded)
            {
                maxNewParticipationReward = rwIdx;
            }
        }
        
        Belvinia.Entities.Inventory.ItemsCollection rewardItemCollection = new Belvinia.Entities.Inventory.ItemsCollection();

        // Adds every unclaimed reward up to that one, so several earned rewards are granted
        // together. With -1 the loop does not run and the collection stays empty.
        for (int rwIdx = 1; rwIdx <= maxNewParticipationReward; rwIdx++)
        {
            if (rwIdx > ParticipationRewardsClaimed)
            {
                Helpers.AddItemsToItemCollection(ref rewardItemCollection, StaticData.ParticipationRewards[rwIdx - 1].reward);
            }
        }

        if (rewardItemCollection.Count > 0)
        {
            // The claimed count advances only inside the AddItems callback, whatever success
            // reports, and the state is saved there.
            Singleton<FenvaLin.Player.PlayerInventory>.Instance.AddItems(rewardItemCollection, (bool success) =>
            {
                ParticipationRewardsClaimed = maxNewParticipationReward;
                Singleton<FenvaLin.Player.PlayerProfile>.Instance.SaveMultiplayerStateData(callback);
                if (callback != null)
                {
                    callback();
                }
            });

            foreach (var rewardItem in rewardItemCollection)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, rewardItem.Key.Replace("_", string.Empty), rewardItem.Value, "Reward", "WeeklyEventParticipationReward");
            }
        }
    }

    public ParticipationReward GetParticipationRewardToClaim()
    {
        // Returns the first earned but unclaimed reward, here with 0-based indexing: index rwIdx
        // is unclaimed when rwIdx >= ParticipationRewardsClaimed. Example: thresholds 3, 6 and 10,
        // one claimed and 7 participations return the reward at index 1. Returns null when none
        // qualifies.
        for (int rwIdx = 0; rwIdx < StaticData.ParticipationRewards.Length; rwIdx++)
        {
            if (rwIdx >= ParticipationRewardsClaimed && ParticipationsInTotal >= StaticData.ParticipationRewards[rwIdx].participationsNeeded)
            {
                return StaticData.ParticipationRewards[rwIdx];
            }
        }

        return null;
    }

    public static void SubmitCurrentChancesToLeaderboards()
    {
        // Pushes the inventory's three chance counts to the boards FetchLeaderboards stored,
        // skipping missing boards, and passes no callback.
        if (ChancesToWinCyclistTimeRankingLeaderboard != null)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (ChancesToWinCyclistTimeRankingLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore(Singleton<FenvaLin.Player.PlayerInventory>.Instance.ChancesTimeRanking, null);
        }

        if (ChancesToWinCyclistSprintRankingLeaderboard != null)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (ChancesToWinCyclistSprintRankingLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore(Singleton<FenvaLin.Player.PlayerInventory>.Instance.ChancesSprintRanking, null);
        }

        if (ChancesToWinCyclistMountainRankingLeaderboard != null)
        {
            Belvinia.Services.LeaderboardsService.Instance.CurrentLeaderboard = (ChancesToWinCyclistMountainRankingLeaderboard);
            Singleton<BelviniaManager>.Instance.SubmitPlayerScore(Singleton<FenvaLin.Player.PlayerInventory>.Instance.ChancesMountainRanking, null);
        }
    }
    #endregion
}
