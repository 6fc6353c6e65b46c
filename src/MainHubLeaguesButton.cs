using System;
using FenvaLin.Localization;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Script handling UI part of the MainHub League button.
/// </summary>
[RequireComponent(typeof(Button))]
public class MainHubLeaguesButton : MonoBehaviour {
	
	/// <summary>
	/// Reference to gameobject containing rank and league name labels.
	/// </summary>
	[SerializeField]
	private GameObject defaultStateParent;
	/// <summary>
	/// Reference to text element for player league name.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI leagueLabel;
	/// <summary>
	/// Reference to text element for player rank within league.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI rankLabel;
	/// <summary>
	/// Reference to text element for time to end of the season.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI timerLabel;

	private Action clickCallbackDelegate;
	private float timerUpdateTimer = 0;

	private void Update() {
		timerUpdateTimer -= Time.deltaTime;
		// The labels update at most once a second once data is ready; until then they update every
		// frame.
		if (timerUpdateTimer <= 0) {
			if(ServerTime.IsUpdated && BelviniaManager.Instance.AllLeaguesDataInitialized()) {
				timerUpdateTimer = 1;
				var playerLeague = BelviniaManager.Instance.GetPlayerLeague();
				var playerRank = BelviniaManager.Instance.GetPlayerLeagueRank();

				defaultStateParent.SetActive(playerLeague != null);
				// The timer is shown only when the player has no league; otherwise the name and
				// rank are shown.
				timerLabel.gameObject.SetActive(playerLeague == null);

				if(playerLeague != null) {
					this.leagueLabel.text = BelviniaLeaguesManager.GetLeagueLocalizedName(playerLeague.name);
					// A rank of zero or below is shown as a dash.
					this.rankLabel.text = playerRank <= 0 ? "-" : playerRank.ToString();
				}

				var timeToEndOfSeason = BelviniaManager.Instance.GetLeagueSeasonEndTime();
				this.timerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_NEXT_ASSIGNMENT_TIME").Replace("{1}", Helpers.GetTimeLeftString(timeToEndOfSeason));
				// A negative remaining time means season end is not yet known, so loading is shown
				// instead.
				if(timeToEndOfSeason.TotalSeconds < 0) {
					this.timerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
				}
			} else {
				defaultStateParent.SetActive(false);
				timerLabel.gameObject.SetActive(true);
				timerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
			}
		}
		// Runs every frame, outside the one-second update.
		BelviniaManager.Instance.CheckLeagueSeasonEnd();
	}

	/// <summary>
	/// Method for settings up leagues button in the MainHub screen.
	/// </summary>
	/// <param name="clickCallback">Action when button clicked.</param>
	public void Setup(Action clickCallback) {
		clickCallbackDelegate = clickCallback;
	}

	/// <summary>
	/// Method triggered on button clicked event.
	/// </summary>
	public void Clicked() {
		// Clicks are ignored until all league data has loaded.
		if(BelviniaManager.Instance.AllLeaguesDataInitialized() && clickCallbackDelegate != null) {
			clickCallbackDelegate();
		}
	}

}
