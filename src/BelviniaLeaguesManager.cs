/*
 * Drives the player's league season against the Belvinia backend and decides when to show league
 * reward modals. Setup starts a chain of async callbacks: league config, then the main "LEAGUES"
 * leaderboard, then the global best-players leaderboard and its scores, then the player's league
 * info, then group scores, then reward messages. The last step sets AllInitialized. Update only
 * acts once AllInitialized is true, and rewardsClaimingInProgress keeps both reward modals from
 * reopening while a claim is pending. The expiry of the main leaderboard is the season end, and
 * reaching it reruns Setup to refresh everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belvinia;
using Belvinia.Entities;
using Belvinia.Services;
using FenvaLin;
using FenvaLin.Localization;
using FenvaLin.Player;

public class BelviniaLeaguesManager
{
	/// <summary>
	/// Set when the player's league info arrives. It stays non-null after a later fetch error,
	/// which is how that error handler tells a refresh from a first load.
	/// </summary>
	public LeagueInfo PlayerLeague { get; private set; }

	public bool PlayerAssignedToLeague { get; private set; }

	/// <summary>
	/// Cleared at the start of every config request and set at the end of the chain, or by the
	/// error handlers that give up. An error in the middle of the chain only logs, so it stays
	/// false.
	/// </summary>
	public bool AllInitialized { get; private set; }

	/// <summary>
	/// Its expiry defines the season end read by GetLeagueSeasonEndTime. It is non-null only after
	/// the main leaderboard has been fetched once.
	/// </summary>
	private Leaderboard leaguesMainScheduledLeaderboard = null;

	private List<Score> playerGroupScores = null;

	private Leaderboard bestPlayersGlobalLeaderboard = null;

	private List<Score> bestPlayersGlobalScores = null;

	/// <summary>
	/// True between starting a claim and its completion or failure. It blocks WasLeagueChanged and
	/// AreThereLeagueRewardsToClaim, so Update does not reopen a modal mid-claim.
	/// </summary>
	private bool rewardsClaimingInProgress = false;

	/// <summary>
	/// Only replaced when a fetch returns at least one message, so an empty fetch keeps whatever is
	/// cached. Cleared only by DeleteAllLeagueRewardsMessages.
	/// </summary>
	private List<Message> leagueRewardMessages = new List<Message>();

	public void Setup()
	{
		// Raises a zero or negative stored league score to 1 before the chain starts.
		if (Singleton<PlayerProfile>.Instance.GetLeagueScore() <= 0)
		{
			Singleton<PlayerProfile>.Instance.SetLeagueScore(1);
		}

		RequestLeaguesStaticConfig();
	}

	private void RequestLeaguesStaticConfig()
	{
		// Reset so Update ignores league state until the whole chain has finished again.
		AllInitialized = false;

		Criteria criteria = new Criteria();
		criteria.Filters = new Criteria.FilterCollection();
		criteria.Filters.AddSimpleValueFilter("label", "LeaguesConfiguration");

		Singleton<BelviniaManager>.Instance.GetResources<LeaguesConfiguration>(criteria, LeagueStaticInfoFetched, LeagueStaticInfoFetchError, true);
	}

	private IEnumerator RequestLeaguesStaticConfigWithWait()
	{
		// Waits 3 seconds before restarting the whole chain from the config request.
		yield return new UnityEngine.WaitForSeconds(3f);

		RequestLeaguesStaticConfig();

		yield return null;
	}

	private void LeagueStaticInfoFetched(LeaguesConfiguration[] leagueResource)
	{
		if (leagueResource != null && leagueResource.Length > 0)
		{
			// Only the first returned configuration resource is used. With a null or empty result
			// the previous league list is kept and the chain still continues.
			Singleton<GameDataManager>.Instance.LeagueInfoList = leagueResource[0].content.leagues.ToList();
		}

		// Continues the chain whether or not config arrived, so a failed config does not stop the
		// leaderboard fetches.
		Singleton<BelviniaManager>.Instance.GetLeaderboard("LEAGUES", LeaguesMainScheduledLeaderboardFetched, LeaguesMainScheduledLeaderboardFetchError);
	}

	private void LeagueStaticInfoFetchError(Exception ex)
	{
		UnityEngine.Debug.LogError("BelviniaLeaguesManager::LeagueInfoFetchError - exception: " + ex.ToString());

		// Retries only when the main leaderboard was fetched earlier, i.e. on a refresh. On a
		// first-load failure nothing retries and AllInitialized stays false.
		if (leaguesMainScheduledLeaderboard != null)
		{
			Coroutiner.StartCoroutine(RequestLeaguesStaticConfigWithWait());
		}
	}

	private void LeaguesMainScheduledLeaderboardFetched(Leaderboard leaderboard)
	{
		// Stored before the season check because GetLeagueSeasonEndTime reads this field.
		leaguesMainScheduledLeaderboard = leaderboard;

		//Time to start a new league
		if (GetLeagueSeasonEndTime().TotalSeconds <= 0)
		{
			// The season has already ended, so the whole chain is restarted after the delay
			// instead of loading scores for a finished season. AllInitialized stays false
			// meanwhile.
			Coroutiner.StartCoroutine(RequestLeaguesStaticConfigWithWait());
		}
		else
		{
			Singleton<BelviniaManager>.Instance.GetLeaderboard("BestPlayersLeagues", BestPlayersGlobalsLeaderboardFetched, BestPlayersGlobalsLeaderboardFetchError);
		}
	}

	private void LeaguesMainScheduledLeaderboardFetchError(Exception ex)
	{
		UnityEngine.Debug.LogError("BelviniaLeaguesManager::LeaguesMainScheduledLeaderboardFetchError - exception: " + ex.ToString());
	}

	private void BestPlayersGlobalsLeaderboardFetched(Leaderboard leaderboard)
	{
		bestPlayersGlobalLeaderboard = leaderboard;

		// Profile properties requested alongside each global score so the ranking can show team,
		// nationality and jersey.
		List<string> properties = new List<string>();
		properties.Add("UniqueTeamName");
		properties.Add("Nationality");
		properties.Add("Jersey");

		// The service works on its current leaderboard, so this must be set before GetScores.
		// SubmitLeagueScore sets it again before its submit.
		LeaderboardsService.Instance.CurrentLeaderboard = bestPlayersGlobalLeaderboard;
		LeaderboardsService.Instance.GetScores(BestPlayersGlobalsLeaderboardScoresFetched, BestPlayersGlobalsLeaderboardScoresFetchError, 100, 0, properties.ToArray());
	}

	private void BestPlayersGlobalsLeaderboardFetchError(Exception ex)
	{
		UnityEngine.Debug.LogError("BelviniaLeaguesManager::BestPlayersGlobalsLeaderboardFetchError - exception: " + ex.ToString());
	}

	private void BestPlayersGlobalsLeaderboardScoresFetched(Score[] scores)
	{
		bestPlayersGlobalScores = scores.ToList();

		LeagueService.Instance.GetLeagueInfo(Singleton<PlayerProfile>.Instance.GetProfile().id, Singleton<PlayerProfile>.Instance.GetProfile().application_id, PlayerLeagueInfoFetched, PlayerLeagueInfoFetchError);
	}

	private void BestPlayersGlobalsLeaderboardScoresFetchError(Exception ex)
	{
		UnityEngine.Debug.LogError("BelviniaLeaguesManager::BestPlayersGlobalsLeaderboardScoresFetchError - exception: " + ex.ToString());
	}

	private void PlayerLeagueInfoFetched(LeagueInfo info)
	{
		// The player counts as assigned as soon as league info arrives, even if the later
		// group-score fetch fails.
		PlayerAssignedToLeague = true;
		PlayerLeague = info;

		List<string> properties = new List<string>();
		properties.Add("UniqueTeamName");
		properties.Add("Nationality");
		properties.Add("Jersey");
		properties.Add("BikeLevel");
		properties.Add("TeamRating");
		properties.Add("TeamForTournaments");

		LeagueService.Instance.ViewLeagueScores(Singleton<PlayerProfile>.Instance.GetProfile().id, Singleton<PlayerProfile>.Instance.GetProfile().application_id, PlayerLeagueGroupScoresFetchedCallback, PlayerLeagueGroupScoresFetchError, properties);
	}

	private void PlayerLeagueInfoFetchError(Exception ex)
	{
		UnityEngine.Debug.LogError("BelviniaLeaguesManager::PlayerLeagueInfoFetchError - exception: " + ex.ToString());

		// An existing PlayerLeague means this is a refresh, so the chain is retried. Otherwise the
		// player is treated as unassigned and initialization completes without league data.
		if (PlayerLeague != null)
		{
			Coroutiner.StartCoroutine(RequestLeaguesStaticConfigWithWait());
		}
		else
		{
			PlayerLeague = null;
			PlayerAssignedToLeague = false;
			AllInitialized = true;
		}
	}

	private void PlayerLeagueGroupScoresFetchedCallback(Score[] scores)
	{
		playerGroupScores = scores.ToList();

		//Gets only the league_reward messages
		Criteria criteria = new Criteria();
		// Filters to reward messages addressed to this player's profile id and typed
		// "league_reward".
		criteria.Filters.AddSimpleValueFilter("destination", Singleton<PlayerProfile>.Instance.GetProfile().id);
		criteria.Filters.AddSimpleValueFilter("type", "league_reward");

		MessagesService.Instance.Get(criteria, PlayerLeagueRewardsFetchedCallback, PlayerLeagueRewardsFetchError);
	}

	private void PlayerLeagueGroupScoresFetchError(Exception ex)
	{
		UnityEngine.Debug.LogError("BelviniaLeaguesManager::PlayerLeagueGroupScoresFetchError - exception: " + ex.ToString());
	}

	private void PlayerLeagueRewardsFetchedCallback(Message[] messages)
	{
		if (messages != null && messages.Length > 0)
		{
			leagueRewardMessages = messages.ToList();
		}

		// Initialization completes even when no reward messages are found.
		AllInitialized = true;
	}

	private void PlayerLeagueRewardsFetchError(Exception ex)
	{
		UnityEngine.Debug.LogError("BelviniaLeaguesManager::PlayerLeagueRewardsFetchError - exception: " + ex.ToString());

		// A failed message fetch still completes initialization, so Update can run without
		// end-of-season rewards.
		AllInitialized = true;
	}

	public bool AreThereLeagueRewardsToClaim()
	{
		return leagueRewardMessages.Count > 0 && !rewardsClaimingInProgress;
	}

	public BelviniaLeagueReward GetLeagueRewards()
	{
		// Only the first cached message is read. Returns null when none is cached.
		if (leagueRewardMessages.Count > 0)
		{
			// Stays int.MaxValue if no "rank" property exists. int.TryParse writes 0 on a failed
			// parse, so an unparsable rank becomes 0, not MaxValue.
			int rank = int.MaxValue;
			int softCurrencyReward = 0;
			int hardCurrencyReward = 0;

			foreach (KeyValuePair<string, object> prop in leagueRewardMessages[0].properties)
			{
				if (prop.Key.Equals("rank"))
				{
					int.TryParse(prop.Value.ToString(), out rank);
				}

				if (prop.Key.Equals("attachments"))
				{
					// Expected to hold currency codes mapped to amounts. Only "C_SOFT" and
					// "C_HARD" are read, and any other key is ignored.
					var attachments = prop.Value as Dictionary<string, object>;

					foreach (KeyValuePair<string, object> attachment in attachments)
					{
						if (attachment.Key.Equals("C_SOFT"))
						{
							int.TryParse(attachment.Value.ToString(), out softCurrencyReward);
						}
						else if (attachment.Key.Equals("C_HARD"))
						{
							int.TryParse(attachment.Value.ToString(), out hardCurrencyReward);
						}
					}
				}
			}

			return new BelviniaLeagueReward(rank, softCurrencyReward, hardCurrencyReward);
		}

		return null;
	}

	public void ClaimLeagueRewards()
	{
		if (leagueRewardMessages.Count > 0)
		{
			// Set before the async claim so Update stops offering the same rewards while it runs.
			rewardsClaimingInProgress = true;
			Helpers.ShowWaitingPopup(true);

			// The amounts are computed from the same first message that is claimed below.
			// "C_SOFT".Replace gives the analytics currency name "CSOFT", and "C_HARD" gives
			// "CHARD".
			BelviniaLeagueReward leagueReward = GetLeagueRewards();
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), leagueReward.SoftCurrencyReward, "Reward", "LeagueEndReward");
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_HARD".Replace("_", string.Empty), leagueReward.HardCurrencyReward, "Reward", "LeagueEndReward");

			MessagesService.Instance.ReceiveAttachment(leagueRewardMessages[0], Singleton<PlayerProfile>.Instance.GetProfile().id, PlayerLeagueRewardMessageAttachementFetchedCallback, PlayerLeagueRewardMessageAttachementFetchError);
		}
	}

	private void PlayerLeagueRewardMessageAttachementFetchedCallback()
	{
		// Messages are deleted and the flag is cleared before the inventory reload, so the rewards
		// are not offered again even if the reload fails.
		DeleteAllLeagueRewardsMessages();

		Singleton<PlayerInventory>.Instance.LoadPlayerInventory(
			() => {
				if (ScreenManager.Instance != null)
				{
					(ScreenManager.Instance as FENVALINScreenManager).refreshUI();
				}

				// The waiting popup is closed on both reload paths.
				Helpers.ShowWaitingPopup(false);
			},
			ex => {
				UnityEngine.Debug.LogError("BelviniaLeaguesManager::PlayerLeagueRewardMessageAttachementFetchedCallback::LoadPlayerInventory - exception: " + ex.ToString());

				Helpers.ShowWaitingPopup(false);
			});
	}

	private void PlayerLeagueRewardMessageAttachementFetchError(Exception ex)
	{
		UnityEngine.Debug.LogError("BelviniaLeaguesManager::PlayerLeagueRewardMessageAttachementFetchError - exception: " + ex.ToString());

		// Messages are deleted even when receiving the attachment failed, so these rewards are not
		// offered again.
		DeleteAllLeagueRewardsMessages();
		Helpers.ShowWaitingPopup(false);
	}

	private void DeleteAllLeagueRewardsMessages()
	{
		// Deletes every cached reward message, not only the first one that was claimed. The delete
		// results are not awaited.
		for (int i = 0; i < leagueRewardMessages.Count; i++)
		{
			((IService)MessagesService.Instance).Delete(leagueRewardMessages[i].id, null, null, null);
		}

		leagueRewardMessages.Clear();
		rewardsClaimingInProgress = false;
	}

	/// <summary>
	/// True when the player has league info and the profile has no stored league name or a
	/// different one, unless a claim is running.
	/// </summary>
	private bool WasLeagueChanged()
	{
		//Compare league names
		return PlayerLeague != null && (Singleton<PlayerProfile>.Instance.GetLeagueInternalName() == null || !Singleton<PlayerProfile>.Instance.GetLeagueInternalName().Equals(PlayerLeague.name)) && !rewardsClaimingInProgress;
	}

	private void ClaimLeagueLevelUpRewards()
	{
		// Set first so WasLeagueChanged returns false and Update does not reopen the level-up
		// modal during the async grant.
		rewardsClaimingInProgress = true;

		Helpers.ShowWaitingPopup(true);

		BelviniaLeagueReward leagueReward = GetLeagueLevelUpRewards();
		int softCurrencyReward = leagueReward.SoftCurrencyReward;
		int hardCurrencyReward = leagueReward.HardCurrencyReward;

		Singleton<PlayerInventory>.Instance.AddCurrencies(softCurrencyReward, hardCurrencyReward, (bool success) =>
		{
			// Storing the current league name makes WasLeagueChanged false afterwards. On failure
			// the name is not stored, so Update offers the level-up reward again.
			Singleton<PlayerProfile>.Instance.SetLeagueInternalName(PlayerLeague.name);

			if (ScreenManager.Instance != null)
			{
				(ScreenManager.Instance as FENVALINScreenManager).refreshUI();
			}

			rewardsClaimingInProgress = false;

			Helpers.ShowWaitingPopup(false);

			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), softCurrencyReward, "Reward", "LeagueLevelUpReward");
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_HARD".Replace("_", string.Empty), hardCurrencyReward, "Reward", "LeagueLevelUpReward");
		},
		(ex) => 
		{
			UnityEngine.Debug.LogError("BelviniaLeaguesManager::ClaimLeagueLevelUpRewards::AddCurrencies - exception: " + ex.ToString());

			rewardsClaimingInProgress = false;

			Helpers.ShowWaitingPopup(false);
		});
	}

	private BelviniaLeagueReward GetLeagueLevelUpRewards()
	{
		if (PlayerLeague != null)
		{
			// The profile's stored league name marks the last league already rewarded.
			string previousLeagueName = Singleton<PlayerProfile>.Instance.GetLeagueInternalName();
			string currentLeagueName = PlayerLeague.name;

			// An unknown or null previous name gives -1 as the lower bound, so every league up to
			// the current one is included.
			LeagueConfig pastLeague = previousLeagueName != null ? Singleton<GameDataManager>.Instance.LeagueInfoList.Find(l => l.name.Equals(previousLeagueName)) : null;
			int previousLeagueMinRating = pastLeague != null ? pastLeague.min_rating : -1;
			// Keeps leagues whose min_rating lies above the previous league's and at or below the
			// current one's. For example, with leagues at 0, 100 and 200 and moving from 0 to 200,
			// the leagues at 100 and 200 are summed.
			List<LeagueConfig> leaguesUpToTheCurrentOne = Singleton<GameDataManager>.Instance.LeagueInfoList.FindAll(l => l.min_rating > previousLeagueMinRating && !(l.min_rating > PlayerLeague.min_rating));

			int softCurrencyReward = 0;
			int hardCurrencyReward = 0;

			for (int i = 0; i < leaguesUpToTheCurrentOne.Count; i++)
			{
				LeagueConfig leagueConfig = leaguesUpToTheCurrentOne[i];
				BelviniaLeagueLevelUpReward leagueReward = Singleton<GameDataManager>.Instance.LeagueLevelUpRewardsList.Find(l => l.LeagueInternalName.Equals(leagueConfig.name));

				softCurrencyReward += leagueReward.SoftCurrencyReward;
				hardCurrencyReward += leagueReward.HardCurrencyReward;
			}

			// Rank -1 marks this as a level-up reward rather than a season-end rank reward.
			return new BelviniaLeagueReward(-1, softCurrencyReward, hardCurrencyReward);
		}

		return new BelviniaLeagueReward(-1, 0, 0);
	}

	public void SubmitLeagueScore(int score)
	{
		// Adds to the locally stored cumulative league score as well as submitting to the league
		// service. The submit callbacks do nothing.
		Singleton<PlayerProfile>.Instance.AddLeagueScore(score);

		LeagueService.Instance.SubmitScore(Singleton<PlayerProfile>.Instance.GetProfile().id, Singleton<PlayerProfile>.Instance.GetProfile().application_id, score, ScoreSubmitedCallback, ScoreSubmitErrorCallback);

		if (PlayerLeague != null)
		{
			// The largest min_rating in the config identifies the top league.
			int highestLeagueScoreConstraint = Singleton<GameDataManager>.Instance.LeagueInfoList.OrderByDescending(l => l.min_rating).ToList()[0].min_rating;

			// Only players in the top league also submit to the global best-players leaderboard,
			// and they send the cumulative local score rather than this match's score.
			if (PlayerLeague.min_rating == highestLeagueScoreConstraint)
			{
				LeaderboardsService.Instance.CurrentLeaderboard = bestPlayersGlobalLeaderboard;
				LeaderboardsService.Instance.SubmitScore(Singleton<PlayerProfile>.Instance.GetLeagueScore(), ScoreSubmitedToGlobalRankingCallback, ScoreSubmitToGlobalRankingErrorCallback);
			}
		}
	}

	private void ScoreSubmitedCallback(Score score)
	{
		
	}

	private void ScoreSubmitErrorCallback(Exception ex)
	{

	}

	private void ScoreSubmitedToGlobalRankingCallback(Score score)
	{

	}

	private void ScoreSubmitToGlobalRankingErrorCallback(Exception ex)
	{
		
	}

	public void Update()
	{
		//Current League Expired? refresh data
		if (AllInitialized)
		{
			// An expired season reruns Setup, which clears AllInitialized, so the checks below are
			// skipped until the refresh finishes.
			if (GetLeagueSeasonEndTime().TotalSeconds < 0)
			{
				Setup();
			}
		}

		//League Changed?
		if (AllInitialized && WasLeagueChanged())
		{
			// The level-up modal is prepared only when the screen manager exists and the modal is
			// not already shown.
			if ((ScreenManager.Instance != null) && !(ScreenManager.Instance as FENVALINScreenManager).LeagueRewardsModal.gameObject.activeSelf)
			{
				(ScreenManager.Instance as FENVALINScreenManager).LeagueRewardsModal.Setup(ClaimLeagueLevelUpRewards, PlayerLeague, GetLeagueLevelUpRewards(), true);
			}
		}

		//Rewards available?
		if (AllInitialized && AreThereLeagueRewardsToClaim())
		{
			// The season-end rewards modal uses the same shown-check, with ClaimLeagueRewards as
			// its action.
			if ((ScreenManager.Instance != null) && !(ScreenManager.Instance as FENVALINScreenManager).LeagueRewardsModal.gameObject.activeSelf)
			{
				(ScreenManager.Instance as FENVALINScreenManager).LeagueRewardsModal.Setup(ClaimLeagueRewards, PlayerLeague, GetLeagueRewards(), false);
			}
		}
	}

	public TimeSpan GetLeagueSeasonEndTime()
	{
		//The end of the main league leaderboard is the end of the season
		if (leaguesMainScheduledLeaderboard != null)
		{
			if (leaguesMainScheduledLeaderboard.expires.HasValue)
			{
				// The remaining time is computed only once server time is synced, so a local clock
				// is never used.
				if (leaguesMainScheduledLeaderboard.expires.HasValue && ServerTime.IsUpdated)
				{
					return leaguesMainScheduledLeaderboard.expires.Value.Subtract(ServerTime.Now);
				}
			}
		}

		// Fixed positive fallback span used when there is no leaderboard, no expiry or no synced
		// server time. Being positive, it never counts as a season end.
		return new TimeSpan(3, 15, 34, 48);
	}

	public List<Score> GetPlayerLeagueScores()
	{
		return playerGroupScores;
	}

	public List<Score> GetBestPlayersScores()
	{
		return bestPlayersGlobalScores;
	}

	public Leaderboard GetMainLeagueLeaderboard()
	{
		return leaguesMainScheduledLeaderboard;
	}

	public int GetPlayerLeagueRank()
	{
		if (playerGroupScores != null && playerGroupScores.Count > 0)
		{
			// The 1-based position in the group list. A player missing from the list gives
			// FindIndex -1, so this returns 0. A null or empty list returns -1.
			return playerGroupScores.FindIndex(s => s.profile_id == Singleton<PlayerProfile>.Instance.GetProfile().id) + 1;
		}

		return -1;
	}

	public static string GetLeagueLocalizedName(string leagueInternalName)
	{
		// Builds the key from the upper-cased name without hyphens. For example, "pro-league"
		// becomes "ID_LEAGUE_PROLEAGUE".
		return Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_" + leagueInternalName.ToUpper().Replace("-", string.Empty));
	}

	public static int GetCurrencyReward(RewardInfo rewardInfo, string key)
	{
		// Returns the first item whose key matches, cast from uint to int, or 0 when the key is
		// absent.
		foreach (KeyValuePair<string, uint> kvp in rewardInfo.items)
		{
			if (kvp.Key.Equals(key))
			{
				return (int)kvp.Value;
			}
		}

		return 0;
	}

	public static LeagueConfig GetNextPlayerLeagueToReach(List<LeagueConfig> leaguesConfig, int playerPoints)
	{
		LeagueConfig playerNextLeague = null;

		//Select what is the next league
		List<LeagueConfig> nextLeagueEligible = leaguesConfig.FindAll(l => l.min_rating > playerPoints);

		if (nextLeagueEligible != null && nextLeagueEligible.Count > 0)
		{
			nextLeagueEligible = nextLeagueEligible.OrderBy(l => l.min_rating).ToList();
			playerNextLeague = nextLeagueEligible[0];
		}

		return playerNextLeague;
	}

	public static LeagueConfig GetPlayerLeagueNextSeason(List<LeagueConfig> leaguesConfig, int playerPoints)
	{
		LeagueConfig playerNextLeague = null;

		//Select what is the next league
		List<LeagueConfig> nextLeagueEligible = leaguesConfig.FindAll(l => l.min_rating <= playerPoints);

		if (nextLeagueEligible != null && nextLeagueEligible.Count > 0)
		{
			nextLeagueEligible = nextLeagueEligible.OrderByDescending(l => l.min_rating).ToList();
			playerNextLeague = nextLeagueEligible[0];
		}

		return playerNextLeague;
	}
}
