/*
 * Hosts the daily challenge as a two-page dragged panel: the rank and leaderboard page and the
 * team selection page. Dragging is switched off, so the next and previous buttons are the only way
 * between the pages. TransitionIn rebuilds the panel and shows only the next button,
 * endTransitionOut tears it down, and Setup makes both pages reload their data.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeScreen : AbstractScreen
{
    [SerializeField]
    private DraggedPanel draggedPanel;
    [SerializeField]
    private DailyChallengeMyRankScreen myRanksAndLeaderboards;
    [SerializeField]
    private DailyChallengeTeamSelectionScreen teamSelectionWithParticipationRewards;
    public Button nextButton;
    public Button prevButton;

    bool resultsShown = false;

    public override void Build()
    {
        base.Build();
        teamSelectionWithParticipationRewards.Build();
    }

    public override void TransitionIn()
    {
        Enable();
        screenManager.FocusOnMainHub = true;

        draggedPanel.DestroyContents();
        draggedPanel.Init();
        draggedPanel.Build();
        draggedPanel.Reset(-1);
        draggedPanel.Fade(0.0f, 1.0f, 0.8f, 0.5f);
        draggedPanel.DeativeDrag();
        // Listeners are cleared before being added, so repeated transitions do not stack handlers
        // that would play the sound and move the panel more than once.
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(delegate ()
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            GoToNext();
        });

        prevButton.onClick.RemoveAllListeners();
        prevButton.onClick.AddListener(delegate ()
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            GoToPrev();
        });

        base.TransitionIn();

        nextButton.gameObject.SetActive(true);
        prevButton.gameObject.SetActive(false);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyChallenge");
    }

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen)
    {
        teamSelectionWithParticipationRewards.ToTeamManagement();
        base.TransitionOut(_nextScreen);
    }

    public override void endTransitionOut()
    {
        draggedPanel.DestroyContents();
        draggedPanel.Reset(-1);
        Disable();
        base.endTransitionOut();
    }

    /// <summary>
    /// While team selection is in replace mode, back only leaves replace mode and keeps this screen
    /// open.
    /// </summary>
    public override AbstractScreen CustomPrevScreen()
    {
        if (teamSelectionWithParticipationRewards.InReplace)
        {
            teamSelectionWithParticipationRewards.BackToTeamManagement();
            return this;
        }

        return base.CustomPrevScreen();
    }

    /// <summary>
    /// Opens the play pass modal and returns false when the player has no play passes left;
    /// otherwise it loads the gameplay scene and returns true.
    /// </summary>
    public bool ToGame()
    {
        if (Singleton<GameDataManager>.Instance.PlayerStateData.PlayPasses <= 0)
        {
            teamSelectionWithParticipationRewards.OpenPlaypassModal();
            return false;
        }
        SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
        return true;
    }

    public void ShowButtons(bool show = true, bool previous = true, bool next = true)
    {
        prevButton.gameObject.SetActive(show && previous);
        nextButton.gameObject.SetActive(show && next);
    }

    /// <summary>
    /// Page 0 shows only the next button, and page 1 shows only the previous one.
    /// </summary>
    void GoToPrev()
    {
        ShowButtons(true, false);
        draggedPanel.GoTo(0, 0f, false);
    }

    void GoToNext()
    {
        ShowButtons(true, true, false);
        draggedPanel.GoTo(1, 0f, false);
    }

    public void Setup()
    {
        myRanksAndLeaderboards.ForceRefresh();
        teamSelectionWithParticipationRewards.ForceRefresh();
    }
}
