/*
 * Fills one league row with the league name, the currency amounts of its first reward tier, and a
 * status label. The label comes from comparing the player's current league minimum and points
 * against this league's min_rating.
 */
using FenvaLin.Localization;
using UnityEngine;
using Belvinia.Entities;
using TMPro;
using UnityEngine.UI;

public class LeagueInfoUI : MonoBehaviour {

	[SerializeField]
	private TextMeshProUGUI leagueNameLabel;

	[SerializeField]
	private TextMeshProUGUI softRewardLabel;

	[SerializeField]
	private TextMeshProUGUI hardRewardLabel;

	[SerializeField]
	private TextMeshProUGUI pointsNeededLabel;

	[SerializeField]
	private GameObject progressBarParent;

	[SerializeField]
	private Image progressBarImage;

	[SerializeField]
	private Image selectionHighlight;


	/// <summary>
	/// The player's current league is recognised when playerLeagueMinRating equals this league's
	/// min_rating. A null config leaves the row unchanged.
	/// </summary>
	public void Setup(LeagueConfig leagueConfig, int playerLeagueMinRating, int currentPlayerPoints, bool toBeReachedNext, bool willThisBeLeagueNextSeason) {
		if(leagueConfig != null) {
			leagueNameLabel.text = BelviniaLeaguesManager.GetLeagueLocalizedName(leagueConfig.name);
			if(leagueConfig.rewards != null && leagueConfig.rewards.Count > 0) {
				// Only the first reward tier is read, and only the C_SOFT and C_HARD keys are
				// used. A label whose key is missing keeps its previous text.
				foreach(var reward in leagueConfig.rewards[0].items) {
					if(reward.Key.Equals("C_SOFT")) {
						softRewardLabel.text = reward.Value.ToString();
					}
					else if(reward.Key.Equals("C_HARD")) {
						hardRewardLabel.text = reward.Value.ToString();
					}
				}
			}


			// The highlight marks only the current league. The progress bar is hidden here and
			// shown again only by the to-be-reached branch.
			selectionHighlight.gameObject.SetActive(playerLeagueMinRating == leagueConfig.min_rating);
			progressBarParent.gameObject.SetActive(false);

			// Branch order sets priority: current league, next season's league, next target,
			// already passed (label hidden), and otherwise the bare min_rating at 1.5 scale.
			if(playerLeagueMinRating == leagueConfig.min_rating) {
				pointsNeededLabel.gameObject.SetActive(true);
				pointsNeededLabel.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
				pointsNeededLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_CURRENT_LEAGUE");
			}
			else if(willThisBeLeagueNextSeason) {
				pointsNeededLabel.gameObject.SetActive(true);
				pointsNeededLabel.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
				pointsNeededLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_REACHED");
			}
			else if(toBeReachedNext) {
				pointsNeededLabel.gameObject.SetActive(true);
				// Example: min_rating 500 and 320 points give "180" in the {1} slot and a bar fill
				// of 0.64.
				pointsNeededLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_TO_GO").Replace("{1}", (leagueConfig.min_rating - currentPlayerPoints).ToString());
				pointsNeededLabel.transform.localScale = Vector3.one;

				progressBarParent.gameObject.SetActive(true);
				progressBarImage.fillAmount = (float)currentPlayerPoints / (float)leagueConfig.min_rating;
			}
			else if(currentPlayerPoints >= leagueConfig.min_rating) {
				pointsNeededLabel.gameObject.SetActive(false);
				pointsNeededLabel.transform.localScale = Vector3.one;
			}
			else {
				pointsNeededLabel.gameObject.SetActive(true);
				pointsNeededLabel.text = leagueConfig.min_rating.ToString();
				pointsNeededLabel.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			}
		}
	}

}
