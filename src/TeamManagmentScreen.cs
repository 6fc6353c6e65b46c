/*
 * Hosts the team area, with its training, team and morale controllers and a PageView of tabs.
 * Build runs once: it places the replace panel, returns to the team view, opens a page and hooks
 * up the tutorial. CustomPrevScreen catches the back action while a team sub-panel is open and
 * returns to the team view instead of leaving. The static CURRENT_PAGE chooses the page Build
 * opens.
 */
using UnityEngine;
using DG.Tweening;


public class TeamManagmentScreen : AbstractScreen
{
    /// <summary>
    /// The value is static, so other code can set it before the screen is built.
    /// </summary>
    public static int CURRENT_PAGE = 0;

    /// <summary>
    /// Tab indices taken by FENVALINScreenManager.ToTeam, in the order of TeamPageView's pages.
    /// </summary>
    public enum Tabs { TRAINING, TEAM, MORALE }

    /// <summary>
    /// Page indices of TeamPageView.
    /// </summary>
    public enum TeamPageType { TRAINING, TEAM }

    public RectTransform middlePanel;
    public RectTransform replacePanel;
    public CanvasGroup parentCanvasGroup;

    public CyclistData currenteSelectedCyclist;
    private CyclistData cyclistToChange;
    
    public TrainingController trainingController;
    public TeamController teamController;
    public MoraleController moraleController;

    public ReplacementController replacmentController;
    public ReplacementController myRidersController;

    private float initYPosition;
    private bool inReplace;
    public TrainingSlot currentSlot;
    public PageView TeamPageView;

    public TutorialMainScreenController Tutorial;

    void Awake()
    {
        initYPosition = middlePanel.transform.position.y;
    }
   
    #region AbstractScreen
    public override void Build()
    {
        // Repeat calls return early once the screen has been built.
        if (built) { return; }

        base.Build();
        Controller.Instance.InitCheck();
        // DOMoveY with duration 0 places the panel at once. The target is half the screen height,
        // negated in integer maths, so 1080 gives -540.
        replacePanel.transform.DOMoveY(-Screen.height / 2, 0);

        ToTeamManagment();

        // An active tutorial always opens page 1, the TEAM page, whatever CURRENT_PAGE holds.
        if(Tutorial != null && Tutorial.TutorialActive)
        {
            TeamPageView.GoTo(1);
        }
        else
        {
            TeamPageView.GoTo(CURRENT_PAGE);
        }

        // ToTeamManagment above hid the busy cyclists, and this call shows them again.
        replacmentController.ShowCyclistsInBusy();
        if(Tutorial != null)
        {
            Tutorial.Next();
            trainingController.Tutorial = Tutorial;
        }
    }

    public override AbstractScreen CustomPrevScreen()
    {
        // While replace, flag selection or the jersey shop is open, back returns to the team view.
        // Returning this keeps the player on this screen.
        if (teamController.inReplace || teamController.FlagSelectionOpened || teamController.JerseyShopOpened)
        {
            teamController.ToTeamManagment(false);
            return this;
        }
        return base.CustomPrevScreen();
    }

    public override void TransitionIn()
    {
        base.TransitionIn();
        teamController.ToTeamManagment(true);
    }

    public override void TransitionOut(UIManager.IInteractiveElement nextScreen = null)
    {
        base.TransitionOut(nextScreen);
    }

    public override void endTransitionOut()
    {
        Disable();
        base.endTransitionOut();
    }

    #endregion

    #region Replace
    public override void startLoad(System.Action callback)
    {
        // The screen is activated and the callback is invoked synchronously.
        gameObject.SetActive(true);
        callback();
    }

    public void AddCardOnSlot(TrainingSlot trainingSlot)
    {
        // The slot is remembered before the replacement list opens, filtered to owned cards.
        currentSlot = trainingSlot;
        ToReplaceCards(ShopFilteringType.OWNED);
    }

    private void ToReplaceCards(ShopFilteringType filter = ShopFilteringType.NONE)
    {
        teamController.ToReplaceCards(filter);
    }
    #endregion

    internal void ToTeamManagment()
    {
        teamController.ToTeamManagment(false);
        replacmentController.HideCyclistsInBusy();
    }

    /// <summary>
    /// This differs from ToTeamManagment only in showing, rather than hiding, the busy cyclists.
    /// </summary>
    internal void ToTraining()
    {
        teamController.ToTeamManagment(false);
        replacmentController.ShowCyclistsInBusy();
    }

    internal void setCyclistToTraining(CyclistData currentCyclist, int id)
    {
        trainingController.setCyclistToTraining(currentCyclist, id);
    }
}
