using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using FenvaLin.Localization;

/// <summary>
/// Script for operating daily challenges button in the MainHub screen.
/// Only works when <code>dailyChallengeActive</code> is enabled in <code>Constants</code>.
/// Refreshes the UI part of the MainHub screen daily challenge button. 
/// </summary>
[RequireComponent(typeof(Button))]
public class MainHubDailyChallengeButton : MonoBehaviour {

	/// <summary>
	/// Reference to text label with daily challenge name.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI challengeNameLabel;
	/// <summary>
	/// Reference to background image.
	/// </summary>
	[SerializeField]
	private Image background;
		
	private Action goToElementDelegate;
    private bool refreshed;

	private void Awake() {
		this.gameObject.GetComponent<Button>().onClick.AddListener(Clicked);
        this.refreshed = false;
    }

    /// <summary>
    /// Tries to refresh the UI state every Update until the ServerTime has been successfully updated.
    /// </summary>
    private void Update()
    {
        // Keeps polling every frame until one refresh has completed after server time became
        // known.
        if (!this.refreshed)
        {
            this.Refresh();
        }
    }

	/// <summary>
	/// Method for setting up main hub's daily challenge button state.
	/// </summary>
	/// <param name="goToElementDelegate">Action when button clicked.</param>
	public void Setup(Action goToElementDelegate) {
		this.goToElementDelegate = goToElementDelegate;
        // Setting up again forces one more refresh, so the label is rebuilt for the current time.
        this.refreshed = false;
    }

	/// <summary>
	/// Method responsible for refreshing UI.
	/// </summary>
	private void Refresh() {
        if (ServerTime.IsUpdated)
        {
            var challengeAvailable = false;

            if (GameDataManager.Instance.DailyChallengesStaticDataList != null)
            {
                foreach (DailyChallengeStaticData dailyChallenge in GameDataManager.Instance.DailyChallengesStaticDataList)
                {
                    // Both bounds are exclusive. If several challenges are active, the last one in
                    // the list sets the label.
                    if (dailyChallenge.StartTime < ServerTime.Now && ServerTime.Now < dailyChallenge.EndTime)
                    {
                        this.challengeNameLabel.text = LocalizationManager.Instance.GetLocalizedString(dailyChallenge.ChallengeName);
                        challengeAvailable = true;
                    }
                }
            }

            if (!challengeAvailable)
            {
                this.challengeNameLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_COMING_BACK");
            }

            this.refreshed = true;
        }
        else
        {
            // Until server time is known, the label shows a loading text and refreshed stays
            // false.
            this.challengeNameLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING") + "...";
        }
    }

	/// <summary>
	/// Method triggered on button clicked event.
	/// </summary>
	private void Clicked() {
		if(goToElementDelegate != null) {
			goToElementDelegate();
		}
	}
	
}
