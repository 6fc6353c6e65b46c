/*
 * Hosts three league panels (group ranking, league list, global ranking) inside a draggable panel.
 * Update repopulates them once league data is ready whenever the refresh flag is set. The flag
 * starts set, is set again by Refresh, and is set when the main season leaderboard differs from
 * the one last shown. Every frame also asks the manager to check for the season's end.
 */
using Belvinia.Entities;
using System;

public class LeaguesScreen : AbstractScreen {


	[UnityEngine.SerializeField]
	private DraggedPanel draggedPanel;

	[UnityEngine.SerializeField]
	private LeaguesScreenGroupRanking leaguesScreenGroupRanking;

	[UnityEngine.SerializeField]
	private LeaguesScreenLeaguesInfo leaguesScreenLeaguesInfo;

	[UnityEngine.SerializeField]
	private LeaguesScreenGlobalsRanking leaguesScreenGlobalsRanking;

	/// <summary>
	/// The leaderboard taken at the last repopulation. LeagueSeasonChanged compares the current one
	/// against it.
	/// </summary>
	private Leaderboard currentLeagueSeasonLeaderboard;

	/// <summary>
	/// Starts true, so the panels fill on the first frame the league data is initialized.
	/// </summary>
	private bool refresh = true;


	/// <summary>
	/// All three panels are activated before the dragged panel is initialised.
	/// </summary>
	private void Awake() {
		leaguesScreenGroupRanking.gameObject.SetActive(true);
		leaguesScreenLeaguesInfo.gameObject.SetActive(true);
		leaguesScreenGlobalsRanking.gameObject.SetActive(true);
		this.draggedPanel.Init();
	}


	private void Update() {
		if(this.refresh && Singleton<BelviniaManager>.Instance.AllLeaguesDataInitialized()) {
			this.refresh = false;
			this.RefreshState();
		}

		if(this.LeagueSeasonChanged()) {
			// Only sets the flag. The repopulation on a later frame replaces the stored
			// leaderboard, and that ends the mismatch.
			this.Refresh();
		}

		Singleton<BelviniaManager>.Instance.CheckLeagueSeasonEnd();
	}

	public override void TransitionIn() {
		this.Enable();
		screenManager.FocusOnMainHub = true;
		this.draggedPanel.Build();
		// Every entry jumps straight to the first page and fades the panel in.
		this.draggedPanel.GoTo(0, 0f, false);
		this.draggedPanel.Fade(0f, 1f, 0.8f, 0.5f);
		base.TransitionIn();
	}

	public override void Build() {
		base.Build();
	}

	public override void endTransitionOut() {
		this.Disable();
		base.endTransitionOut();
	}

	public void Refresh() {
		this.refresh = true;
	}

	/// <summary>
	/// Reads the player's league and group scores, the player's league score and the best global
	/// scores in a single pass.
	/// </summary>
	private void RefreshState() {
		this.currentLeagueSeasonLeaderboard = Singleton<BelviniaManager>.Instance.GetMainLeagueLeaderboard();

		this.leaguesScreenGroupRanking.Refresh(Singleton<BelviniaManager>.Instance.GetPlayerLeagueGroupScores(), Singleton<BelviniaManager>.Instance.GetPlayerLeague());
		this.leaguesScreenLeaguesInfo.Refresh(Singleton<BelviniaManager>.Instance.GetPlayerLeague(), Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLeagueScore());
		this.leaguesScreenGlobalsRanking.Refresh(Singleton<BelviniaManager>.Instance.GetBestLeaguePlayersScores());

	}

	private bool LeagueSeasonChanged() {
		// Returns false until the data is initialized and both leaderboards exist. After that, a
		// different leaderboard or a different expiry counts as a new season.
		if(Singleton<BelviniaManager>.Instance.AllLeaguesDataInitialized() && this.currentLeagueSeasonLeaderboard != null && Singleton<BelviniaManager>.Instance.GetMainLeagueLeaderboard() != null) {
			if(!this.currentLeagueSeasonLeaderboard.Equals(Singleton<BelviniaManager>.Instance.GetMainLeagueLeaderboard())) {
				return true;
			}
			if(!this.currentLeagueSeasonLeaderboard.expires.Equals(Singleton<BelviniaManager>.Instance.GetMainLeagueLeaderboard().expires)) {
				return true;
			}
		}
		return false;
	}

	public void FocusOnScreen(int id) {
		// id is the page index of the dragged panel. The jump is immediate.
		this.draggedPanel.GoTo(id, 0f, false);
	}
}
