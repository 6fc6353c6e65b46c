/*
 * Group league panel. Refresh builds the title and top rewards from the player's league, fills a
 * highlighted row for the player, and reuses, adds or destroys ranking rows to match the group
 * scores. Update rewrites the season countdown labels about once a second. With no league
 * assigned, the rewards block is hidden and an assignment countdown shows instead.
 */
using FenvaLin.Localization;
using UnityEngine;
using Belvinia.Entities;
using System.Collections.Generic;
using System;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine.UI;

public class LeaguesScreenGroupRanking : MonoBehaviour
{

	[SerializeField]
	private TextMeshProUGUI titleLabel;

	[SerializeField]
	private GameObject rewardsParent;

	[SerializeField]
	private TextMeshProUGUI rewardsMainLabel;

	[SerializeField]
	private TextMeshProUGUI rewardsSoftCurrencyLabel;
	
	[SerializeField]
	private TextMeshProUGUI rewardsHardCurrencyLabel;

	[SerializeField]
	private TextMeshProUGUI rewardsTimeLabel;

	[SerializeField]
	private TextMeshProUGUI playerHighlightedRank;

	[SerializeField]
	private TextMeshProUGUI playerHighlightedTeamName;

	[SerializeField]
	private TextMeshProUGUI playerHighlightedPoints;

	[SerializeField]
	private Image playerHighlightedNationality;

	[SerializeField]
	private Image playerHighlightedJersey;
	
	[SerializeField]
	private TextMeshProUGUI toBeAssignedInLeagueTimerLabel;
	
	[SerializeField]
	private GameObject rankingRowsParent;

	[SerializeField]
	private GameObject rankingRowPrefab;


	/// <summary>
	/// Rows kept between refreshes so they can be reused by index.
	/// </summary>
	private List<RankingDetailContainer> rows = new List<RankingDetailContainer>();

	/// <summary>
	/// The first timer update comes 0.2 seconds after enable; later ones come every second.
	/// </summary>
	private float timeUpdateTimer = 0.2f;

	private void Update() {
		this.timeUpdateTimer -= Time.deltaTime;
		if( this.timeUpdateTimer <= 0f ) {
			this.timeUpdateTimer = 1f;

			TimeSpan ts = Singleton<BelviniaManager>.Instance.GetLeagueSeasonEndTime();
			string timeLabelString = Helpers.GetTimeLeftString(ts);

			// A negative remaining time means the season end has passed, and both labels show
			// loading text until new data arrives.
			if(ts.TotalSeconds >= 0) {
				this.rewardsTimeLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER") + " " + timeLabelString;
				this.toBeAssignedInLeagueTimerLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_TO_BE_PLACED_IN_GROUP").Replace("{1}", timeLabelString);
			} else {
				this.rewardsTimeLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
				this.toBeAssignedInLeagueTimerLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
			}
		}
	}

	public void Refresh(List<Score> groupScores, LeagueInfo playerLeague) {
		int softReward = 0;
		int hardReward = 0;

		// A null league means the player has no group yet: the title says so, the countdown shows,
		// and both rewards stay 0 with their block hidden.
		if(playerLeague != null) {
			if(playerLeague.properties.rewards != null && playerLeague.properties.rewards.Count > 0) {
				// Rewards come from the league's first reward tier only.
				softReward = BelviniaLeaguesManager.GetCurrencyReward(playerLeague.properties.rewards[0], "C_SOFT");
				hardReward = BelviniaLeaguesManager.GetCurrencyReward(playerLeague.properties.rewards[0], "C_HARD");
			}
			
			this.titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TYPE").Replace("{1}", BelviniaLeaguesManager.GetLeagueLocalizedName(playerLeague.name));
			this.toBeAssignedInLeagueTimerLabel.gameObject.SetActive(false);
			this.rewardsParent.SetActive(true);
		} else {
			this.titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TYPE_NOT_ASSIGNED");
			this.toBeAssignedInLeagueTimerLabel.gameObject.SetActive(true);
			this.rewardsParent.SetActive(false);
		}

		this.rewardsMainLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_LABEL");
		this.rewardsSoftCurrencyLabel.text = softReward.ToString();
		this.rewardsHardCurrencyLabel.text = hardReward.ToString();

		// Placeholders hold until the player is found in the group. Team name, flag and jersey
		// come from local player data.
		this.playerHighlightedRank.text = "-";
		this.playerHighlightedTeamName.text = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
		this.playerHighlightedPoints.text = "-";
		SpriteLoader.LoadSprite(this.playerHighlightedNationality, "flagssmall-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
		SpriteLoader.LoadSprite(this.playerHighlightedJersey, "teamjerseys-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString());

		if( groupScores != null ) {
			for( int i = 0; i < groupScores.Count; i++ ) {
				// Rank falls back to the 1-based position, and missing points count as 0, as in
				// the global ranking.
				int rank = groupScores[i].rank.HasValue ? groupScores[i].rank.Value : (i + 1);
				int points = groupScores[i].value.HasValue ? groupScores[i].value.Value : 0;

				Profile profile = groupScores[i].profile;
				string uniqueTeamName = profile.properties["UniqueTeamName"].ToString();
				string nationality = profile.properties.ContainsKey("Nationality") ? profile.properties["Nationality"].ToString() : null;
				int jerseyId = profile.properties.ContainsKey("Jersey") ? int.Parse(profile.properties["Jersey"].ToString()) : - 1;

				if( this.rows.Count > i ) {
					this.rows[i].Build(i, rank, uniqueTeamName, points, jerseyId, nationality);
				} else {
					var go = GameObject.Instantiate(this.rankingRowPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					go.transform.SetParent(this.rankingRowsParent.transform);
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = Vector3.zero;

					RankingDetailContainer rankingDetailContainer = go.GetComponent<RankingDetailContainer>();
					rankingDetailContainer.Build(i, rank, uniqueTeamName, points, jerseyId, nationality);

					this.rows.Add(rankingDetailContainer);
				}



				// Matches the row by profile id against the current profile. The player's rank,
				// name and points then replace the placeholders.
				if(groupScores[i].profile_id.Equals(FenvaLin.Player.PlayerProfile.Instance.GetProfile().id)) {
					this.playerHighlightedRank.text = rank.ToString();
					this.playerHighlightedTeamName.text = uniqueTeamName;
					this.playerHighlightedPoints.text = points.ToString();
				}
			}
			// Rows past the new score count are destroyed, nulled and then removed, so the list
			// ends at the same length as groupScores.
			if( this.rows.Count > groupScores.Count ) {
				for( int i = groupScores.Count; i < this.rows.Count; i++ ) {
					DestroyImmediate(this.rows[i].gameObject);
					this.rows[i] = null;
				}
			}
			this.rows.RemoveAll(r => r == null);
		}
	}
}
