/*
 * Drives the daily challenge team selection screen. It fills the participation tiers, reward
 * labels, progress bar and claim buttons from the current daily challenge data, and marks each
 * cyclist card as busy or outside the accepted leagues. Refresh runs on enable and retries from
 * Update until the challenge data is loaded, then stays idle until ForceRefresh or a new OnEnable
 * clears the refreshed flag. Build wires the team controller's callbacks so environment switches
 * go through ToggleReplacement and team-set changes re-run updateAlloweds. StartGame checks the
 * chosen team and either opens the confirm modal in its wrong state or continues to OnLaunchStage.
 */
using System.Collections.Generic;
using System.Linq;
using FenvaLin;
using FenvaLin.Localization;
using FenvaLin.Player;
using UnityEngine;

/// <summary>
/// Controller of the DailyChallengeTeamSelectionScreen.
/// </summary>
public class DailyChallengeTeamSelectionScreen : MonoBehaviour
{
	/// <summary>
	/// Parent screen. Its ShowButtons sets the lower button set, and its ToGame result decides
	/// whether a launch goes ahead.
	/// </summary>
	[SerializeField]
	private DailyChallengeScreen dailyChallengeScreenReference;

	/// <summary>
	/// Default team controller. Its currentTeamID is the team that is launched and the team whose
	/// slot is checked against the unlocked slots.
	/// </summary>
	[SerializeField]
	private TeamController teamController;

	/// <summary>
	/// Receives whichever team controller is current, so replacements act on that controller.
	/// </summary>
	[SerializeField]
	private ReplacementController replacementController;

	private MultiplayerStateData multiplayerData;

	/// <summary>
	/// Controller whose cards updateAlloweds checks. ToggleReplacement sets it, and ForceRefresh
	/// resets it to teamController. Until one of them runs it is null, and updateAlloweds then does
	/// nothing.
	/// </summary>
	private TeamController currentTeamController;

	private List<int> toRemoveAfter;

	/// <summary>
	/// ForceRefresh activates all of these at once when it accepts the three leagues.
	/// </summary>
	[SerializeField]
	private List<UnityEngine.GameObject> acceptedLeaguesNotifications;

	[SerializeField]
	private ParticipationBarManager participationBar;

	[SerializeField]
	private TMPro.TextMeshProUGUI tier1PartsLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI tier2PartsLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI tier3PartsLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI tier1RewardsLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI tier2RewardsLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI tier3RewardsLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI totalPartsLabel;

	[SerializeField]
	private UnityEngine.GameObject startStageLock;

	/// <summary>
	/// One claim button per participation tier, indexed in step with ParticipationRewards 0 to 2.
	/// </summary>
	[SerializeField]
	private UnityEngine.GameObject[] claimButtons;

	/// <summary>
	/// Whether the controller is in a team replacement context or not.
	/// </summary>
	/// <returns><c>true</c> if it is in the team replacement context; otherwise, <c>false</c>.</returns>
	public bool InReplace { get; private set; }

	/// <summary>
	/// False until Refresh finds loaded challenge data. While it stays false, Update calls Refresh
	/// every frame.
	/// </summary>
	private bool refreshed;

	/// <summary>
	/// Leagues whose cyclists may race. It starts empty, so every card is marked not allowed until
	/// ForceRefresh fills it.
	/// </summary>
	private List<LeagueCategory> accepteds = new List<LeagueCategory>();

	private NotEnoughStaminaModalController _NotEnoughStaminaModal;

	private ConfirmTeamModalController _ConfirmTeamModal;

	/// <summary>
	/// Looked up from ModalManager on first use and cached. While ModalManager has no instance this
	/// returns null and tries again on the next access.
	/// </summary>
	private NotEnoughStaminaModalController NotEnoughStaminaModal
	{
		get
		{
			if (this._NotEnoughStaminaModal == null && ModalManager.Instance != null)
			{
				this._NotEnoughStaminaModal = ModalManager.Instance.GetModal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
			}
			return this._NotEnoughStaminaModal;
		}
	}

	/// <summary>
	/// Cached the same way as NotEnoughStaminaModal.
	/// </summary>
	private ConfirmTeamModalController ConfirmTeamModal
	{
		get
		{
			if (this._ConfirmTeamModal == null && ModalManager.Instance != null)
			{
				this._ConfirmTeamModal = ModalManager.Instance.GetModal<ConfirmTeamModalController>("ConfirmTeamModal");
			}
			return this._ConfirmTeamModal;
		}
	}

	/// <summary>
	/// Stretches the screen to full width and the middle 90% of its parent's height. It also
	/// replaces the bar's default tier fill points before any SetParticipationCount call uses them.
	/// </summary>
	private void Awake()
	{
		var r = this.GetComponent<UnityEngine.RectTransform>();

		r.anchorMin = new UnityEngine.Vector2(0f, 0.05f);
		r.anchorMax = new UnityEngine.Vector2(1f, 0.95f);

		this.participationBar.FirstFillAmount = 0.246f;
		this.participationBar.SecondFillAmount = 0.618f;
	}

	private void OnEnable()
	{
		// Clearing the flag forces a full reload every time the screen is shown, even if it was
		// loaded before.
		this.refreshed = false;

		this.Refresh();
	}

	private void Update()
	{
		// Retries each frame because GameDataManager may not have the challenge data yet when the
		// screen is enabled.
		if (!this.refreshed)
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// Initializes the screen.
	/// </summary>
	public void Build()
	{
		// Hooks this screen into teamController, so environment switches reach ToggleReplacement
		// and team-set changes re-check the cards.
		this.teamController.changeEnvironmentCallback = this.ToggleReplacement;
		this.teamController.changeTeamSetCallback = this.updateAlloweds;
	}

	/// <summary>
	/// Walks the current cyclists and their cards by the same index. Each card is reset and marked
	/// not allowed when its league is not in accepteds. A card is shown busy while its cyclist is
	/// on a tour or training, which also puts the controller in busy mode. Does nothing without a
	/// current controller or with no cards.
	/// </summary>
	private void updateAlloweds()
    {
		if(this.currentTeamController != null && this.currentTeamController.cardList != null && this.currentTeamController.cardList.Length > 0)
        {
			var cyclists = currentTeamController.GetCurrentCyclists();

			// Indexes cardList by cyclist position, so it expects at least as many cards as
			// cyclists.
			for (var i = 0; i < cyclists.Count; i++)
			{
				this.currentTeamController.cardList[i].updateState();

				if (!accepteds.Contains(cyclists[i].StaticData.LeagueLevel))
				{
					this.currentTeamController.cardList[i].notAllowedState();
				}

				if (this.currentTeamController.cardList[i].cyclistModel.IsBusyWithTourOrTraining())
				{
					this.currentTeamController.cardList[i].ShowBusy();
					this.currentTeamController.isBusyMode = true;
				}
				else
				{
					this.currentTeamController.cardList[i].removeNotAllowedState();
				}
			}
        }
    }

	/// <summary>
	/// Button to exit from team replacement context.
	/// </summary>
	public void BackToTeamManagement()
	{
		this.currentTeamController.ToTeamManagment(false);
	}

	/// <summary>
	/// Action for the 'Team' button on the lower part of the screen.
	/// </summary>
	public void ToTeamManagement()
	{
		this.teamController.ToTeamManagment(true);
	}

	/// <summary>
	/// Turnes on/off the replacement context.
	/// </summary>
	/// <param name="currentTeamController">Current team controller - in the standart case is the <c>teamController</c>
	/// field but may change depending on the values of the <c>teamSet</c> field.</param>
	public void ToggleReplacement(TeamController currentTeamController)
	{
		// Later updateAlloweds calls and replacementController use this controller instead of the
		// default one.
		this.currentTeamController = currentTeamController;

		if (this.currentTeamController.inReplace)
		{
			// Replacement mode shows a different button set than the normal team view, and
			// InReplace mirrors the controller's flag.
			this.dailyChallengeScreenReference.ShowButtons(false, true, true);
			this.InReplace = true;
		}
		else
		{
			this.dailyChallengeScreenReference.ShowButtons(true, true, false);
			this.updateAlloweds();
			this.InReplace = false;
		}
		// Runs the card check again after 0.55 seconds as well as now. Invoke finds the method by
		// its name string, so the string must change if the method is renamed.
		this.Invoke("updateAlloweds", 0.55f);
		this.updateAlloweds();
		this.replacementController.teamController = this.currentTeamController;
	}

	/// <summary>
	/// Starts the match once the setup for the team is done.
	/// </summary>
	public void StartGame()
	{
		// Refreshes the cards first, so the marks the user sees match the check below.
		this.updateAlloweds();
		var w = false;
		var cyclists = this.currentTeamController.GetCurrentCyclists();
		// Any busy cyclist, or any cyclist from a league outside accepteds, blocks the launch.
		foreach(var c in cyclists)
        {
			if(c.IsBusyWithTourOrTraining() || !accepteds.Contains(c.StaticData.LeagueLevel))
            {
				w = true;
            }
        }

		// Also blocks when the selected team ID is not below LastUnlockedTeamSlot(). For example,
		// with 2 returned, team IDs 0 and 1 pass and 2 is blocked.
		if (PlayerInventory.Instance.LastUnlockedTeamSlot() <= this.teamController.currentTeamID)
		{
			w = true;
		}

		if (w)
		{
			// No confirm callback is set, so confirming this modal does not lead to OnLaunchStage
			// from here.
			this.ConfirmTeamModal.confirmCallback = null;
			this.ConfirmTeamModal.setAccepteds(this.accepteds);
			this.ConfirmTeamModal.SetWrong();
			ScreenManager.Instance.OpenInteractiveElement(this.ConfirmTeamModal);
		}
		else
		{
			this.OnLaunchStage();
		}
	}
	/// <summary>
	/// Opens the the playpass offer modal.
	/// </summary>
	public void OpenPlaypassModal()
	{
		print(NotEnoughStaminaModal);
		// Sets an empty confirm callback, so nothing on this screen reacts when the modal is
		// confirmed.
		NotEnoughStaminaModal.SetModalType(NotEnoughStaminaModalController.EnergyModalType.PLAYPASS);
		NotEnoughStaminaModal.confirmCallback = delegate ()
		{
		};
		ScreenManager.Instance.OpenInteractiveElement(NotEnoughStaminaModal);
	}

	/// <summary>
	/// forces refresh on the screen.
	/// </summary>
	public void ForceRefresh()
	{
		// Accepts these three leagues and shows every league notification.
		this.accepteds.Clear();
		this.accepteds.Add(LeagueCategory.BRONZE);
		this.accepteds.Add(LeagueCategory.SILVER);
		this.accepteds.Add(LeagueCategory.GOLD);

		for (var i = 0; i < this.acceptedLeaguesNotifications.Count; i++)
		{
			this.acceptedLeaguesNotifications[i].SetActive(true);
		}

        // Returns to the default team controller, dropping any controller chosen by
        // ToggleReplacement.
        this.currentTeamController = this.teamController;
		this.replacementController.ShowCyclistsInBusy();
		this.replacementController.teamController = this.currentTeamController;

		// Only clears the flag; the reload itself happens on the next Update.
		this.refreshed = false;
	}

	private void Refresh()
	{
		if (!this.refreshed)
		{
			// Read again on each attempt, so data that arrives later is picked up.
			this.multiplayerData = GameDataManager.Instance.MultiplayerStateData;

			if (this.multiplayerData != null
				&& this.multiplayerData.CurrentDailyChallengeData != null
				&& this.multiplayerData.CurrentDailyChallengeData.StaticData != null)
			{
				// Marks the screen done as soon as the challenge data exists, even when
				// ParticipationRewards is null and the tier labels stay unchanged.
				this.refreshed = true;
                // The lock overlay is shown whenever the challenge refuses a launch.
                this.startStageLock.SetActive(!this.multiplayerData.CurrentDailyChallengeData.CanLaunchStage());

				// Entries 0 to 2 are read below, so the rewards array needs at least three tiers.
				if (this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards != null)
				{
					this.tier1PartsLabel.text = this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[0].participationsNeeded.ToString();
					this.tier2PartsLabel.text = this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[1].participationsNeeded.ToString();
					this.tier3PartsLabel.text = this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[2].participationsNeeded.ToString();

					this.tier1RewardsLabel.text = this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[0].SoftCurrencyReward.ToString();
					this.tier2RewardsLabel.text = this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[1].SoftCurrencyReward.ToString();
					this.tier3RewardsLabel.text = this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[2].SoftCurrencyReward.ToString();

					// Fills the localized text by replacing {1} with the participations so far and
					// {2} with the maximum.
					this.totalPartsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_PARTICIPATION_COUNT").Replace("{1}", this.multiplayerData.CurrentDailyChallengeData.Participations.ToString()).Replace("{2}", this.multiplayerData.CurrentDailyChallengeData.StaticData.MaxParticipations.ToString());

					// Thresholds go in before the count, because SetParticipationCount reads them
					// and SetObjectives is where the bar fetches its Image.
					this.participationBar.SetObjectives(
						this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[0].participationsNeeded,
						this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[1].participationsNeeded,
						this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[2].participationsNeeded);

					this.participationBar.SetParticipationCount(this.multiplayerData.CurrentDailyChallengeData.Participations);

					for (var i = 0; i < 3; i++)
					{
						// Shows tier i's button once participations reach its threshold and fewer
						// than i+1 rewards are claimed. With thresholds 3, 6 and 10, 7
						// participations and 1 claimed, button 0 is hidden, button 1 is shown and
						// button 2 is hidden.
						this.claimButtons[i].SetActive(this.multiplayerData.CurrentDailyChallengeData.Participations >= this.multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards[i].participationsNeeded && this.multiplayerData.CurrentDailyChallengeData.ParticipationRewardsClaimed < i + 1);
					}
				}
			}
			// Runs on every attempt, including those where the data is not ready yet.
			this.updateAlloweds();
		}
	}

	/// <summary>
	/// Handles the logic of launching a match.
	/// </summary>
	public void OnLaunchStage()
	{
		// The participation limit is checked here, because StartGame only checks the team.
		if (this.multiplayerData.CurrentDailyChallengeData.CanLaunchStage())
		{
			SoundManager.Instance.PlaySound("MENU_SELECT");

			// The launch request is sent only if the parent screen agrees to switch to the game.
			// It uses the default controller's team ID, not currentTeamController's.
			if (this.dailyChallengeScreenReference.ToGame())
			{
				this.multiplayerData.LaunchDailyChallenge(this.teamController.currentTeamID);
			}
		}
		else
		{
			ScreenManager.Instance.InfoModal.Setup(LocalizationManager.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_REACHED_MAXIMUM_PARTICIPATIONS_TITLE")
												 , LocalizationManager.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_REACHED_MAXIMUM_PARTICIPATIONS_DESCRIPTION")
												 , LocalizationManager.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_REACHED_MAXIMUM_PARTICIPATIONS_BUTTON"));
		}
	}

	/// <summary>
	/// Hnadles the logic of claiming reward(s) for the screen.
	/// </summary>
	public void OnRewardClaim()
    {
		SoundManager.Instance.PlaySound("CLAIM_REWARD");

		// Hides all tier buttons immediately rather than waiting for the claim result.
		for(int i = 0; i < 3; i ++)
        {
			this.claimButtons[i].SetActive(false);
		}

		// ClaimParticipationReward takes no tier argument. Its callback asks the screen manager,
		// cast to FENVALINScreenManager, to refresh the UI.
		this.multiplayerData.CurrentDailyChallengeData.ClaimParticipationReward(delegate ()
		{
			(((object)ScreenManager.Instance) as FENVALINScreenManager).refreshUI();
		}
		);
	}
}
