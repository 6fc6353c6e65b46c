/*
 * Drives the weekly event screen: a paged panel of my ranks, leaderboards, team selection and
 * stage selection pages with previous and next buttons. Setup fixes the tournament type and its
 * accepted leagues, sets the notification markers and refreshes three sub-screens. TransitionIn
 * rebuilds the panel and wires the buttons. goToNext checks the team before stage selection and
 * opens a confirm modal instead of moving when a rider is not eligible. updateAlloweds marks each
 * team card as not allowed or busy, and toggleReplacement, set as the team controller's callback,
 * switches between team and replacement views.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin;
using DG.Tweening;
using FenvaLin.Player;

public class WeeklyScreen : AbstractScreen
{

    /// <summary>
    /// Values 0 to 3 are the panel page indices that goToNext compares with the target position.
    /// </summary>
    enum EWeeklyScreen
    {
        MY_RANKS,
        LEADERBOARDS,
        TEAM_SELECTION,
        STAGE_SELECTION
    }

    //UI
    public DraggedPanel draggedPanel;
    public TeamController teamController;

    public WeeklyEventMyRanksScreen WeeklyEventMyRanksScreen;
    public WeeklyEventMultiplayerRanking WeeklyEventMultiplayerRanking;
    public WeeklyEventLaunchStage WeeklyEventLaunchStage;

    /// <summary>
    /// The modal is looked up on first access and cached; the lookup is retried while ModalManager
    /// is missing or the result is null.
    /// </summary>
    ConfirmTeamModalController ConfirmTeamModal
    {
        get
        {
            if( this._ConfirmTeamModal == null && ModalManager.Instance != null )
            {
                this._ConfirmTeamModal = ModalManager.Instance.GetModal<ConfirmTeamModalController>( "ConfirmTeamModal" );
            }
            return this._ConfirmTeamModal;
        }
    }
    private ConfirmTeamModalController _ConfirmTeamModal = null;

    NotEnoughStaminaModalController NotEnoughStaminaModal
    {
        get
        {
            if( this._NotEnoughStaminaModal == null && ModalManager.Instance != null )
            {
                this._NotEnoughStaminaModal = ModalManager.Instance.GetModal<NotEnoughStaminaModalController>( "NotEnoughStaminaModal" );
            }
            return _NotEnoughStaminaModal;
        }
    }
    NotEnoughStaminaModalController _NotEnoughStaminaModal = null;

    public Button nextButton;
    public Button prevButton;
    public ReplacementController replacementController;
    public List<LeagueCategory> accepteds;
    public List<GameObject> AcceptedLeaguesNotifications;

    public bool InReplace = false;
    TeamController currentTeamController;

    /// <summary>
    /// When non-null, each index is removed from the panel's starter contents during TransitionIn.
    /// Removals happen in list order, so each index refers to the list after the earlier removals.
    /// </summary>
    List<int> toRemoveAfter = null;

    TournamentType tournamentType;

    /// <summary>
    /// Back while replacing returns the team controller to team management and keeps this screen.
    /// </summary>
    public override AbstractScreen CustomPrevScreen()
    {
        if( InReplace )
        {
            currentTeamController.ToTeamManagment( false );
            return this;
        }
        return base.CustomPrevScreen();
    }

    /// <summary>
    /// The nav buttons are hidden while replacing and shown again for the team view.
    /// </summary>
    public void toggleReplacement( TeamController _currentTeamController )
    {
        currentTeamController = _currentTeamController;
        if( currentTeamController.inReplace )
        {
            toReplace();
            InReplace = true;
        }
        else
        {
            toTeam();
            InReplace = false;
        }
        // Eligibility is refreshed now and again after 0.55 s.
        Invoke( "updateAlloweds", 0.55f );
        updateAlloweds();
        replacementController.teamController = currentTeamController;
    }

    public override void Build()
    {
        base.Build();

        // The team controller reports view switches and team-set changes through these callbacks,
        // which must be set before the player interacts.
        teamController.changeEnvironmentCallback = this.toggleReplacement;
        teamController.changeTeamSetCallback = this.updateAlloweds;
    }

    public void OpenPlaypassModal()
    {
        print( NotEnoughStaminaModal );
        NotEnoughStaminaModal.SetModalType( NotEnoughStaminaModalController.EnergyModalType.PLAYPASS );
        NotEnoughStaminaModal.confirmCallback = delegate ()
        {
        };
        screenManager.OpenInteractiveElement( NotEnoughStaminaModal as InteractiveElement );
    }

    /// <summary>
    /// Without a play pass, it opens the play pass modal and returns false instead of loading the
    /// gameplay scene.
    /// </summary>
    public bool toGame()
    {
        if( Singleton<GameDataManager>.Instance.PlayerStateData.PlayPasses <= 0 )
        {
            OpenPlaypassModal();
            return false;
        }
        SceneRedirector.LoadScene( "Gameplay", "gameplay-scene" );
        return true;
    }

    public override void endTransitionOut()
    {
        draggedPanel.DestroyContents();
        draggedPanel.Reset( -1 );
        this.Disable();
        base.endTransitionOut();
    }
    /// <summary>
    /// Resets the team controller to team management before leaving, so the screen does not reopen
    /// in replacement mode.
    /// </summary>
    public override void TransitionOut( UIManager.IInteractiveElement _nextScreen )
    {
        teamController.ToTeamManagment( true );
        base.TransitionOut( _nextScreen );
    }

    public void toReplace()
    {
        prevButton.gameObject.SetActive( false );
        nextButton.gameObject.SetActive( false );
    }

    public void toTeam()
    {
        prevButton.gameObject.SetActive( true );
        nextButton.gameObject.SetActive( true );
        updateAlloweds();
    }

    public override void TransitionIn()
    {
        this.Enable();
        screenManager.FocusOnMainHub = true;
        draggedPanel.DestroyContents();
        // Unwanted starter pages are removed before Init and Build recreate the panel from them.
        if( toRemoveAfter != null )
        {
            foreach( int i in toRemoveAfter )
            {
                if( draggedPanel.starterContents != null && draggedPanel.starterContents.Count > i )
                {
                    draggedPanel.starterContents.RemoveAt( i );
                }
            }
        }
        draggedPanel.DestroyContents();
        draggedPanel.Init();

        draggedPanel.Build();
        draggedPanel.Reset( -1 );
        draggedPanel.Fade( 0f, 1f, 0.8f, 0.5f );
        draggedPanel.DeativeDrag();
        // Listeners are cleared first so repeated TransitionIn calls do not stack handlers.
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener( delegate () { Singleton<SoundManager>.Instance.PlaySound( "MENU_SELECT" ); goToNext(); } );

        prevButton.onClick.RemoveAllListeners();
        prevButton.onClick.AddListener( delegate () { Singleton<SoundManager>.Instance.PlaySound( "MENU_SELECT" ); goToPrev(); } );
        prevButton.gameObject.SetActive( false );

        // The buttons are set again after the base transition so that the first page shows only
        // Next.
        base.TransitionIn();
        nextButton.gameObject.SetActive( true );

        prevButton.gameObject.SetActive( false );

        currentTeamController = teamController;

        replacementController.ShowCyclistsInBusy();
        replacementController.teamController = currentTeamController;

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "MultiEvent:" + tournamentType.ToString() );

    }

    /// <summary>
    /// For example, from page 2 it moves to 1; from page 1 it moves to 0 and hides Previous; on
    /// page 0 it does not move and hides Previous.
    /// </summary>
    void goToPrev()
    {
        nextButton.gameObject.SetActive( true );

        int pos = draggedPanel.GetCurrentID() - 1;
        if( pos >= 0 )
            draggedPanel.GoTo( pos, 0f, false );

        if( pos <= 0 )
        {
            prevButton.gameObject.SetActive( false );
        }

    }

    /// <summary>
    /// Card i is matched to cyclist i, so cardList must have at least as many entries as the
    /// current team. A busy rider shows busy and keeps any not-allowed mark, and isBusyMode is only
    /// ever set to true here.
    /// </summary>
    void updateAlloweds()
    {
        if( currentTeamController != null && currentTeamController.cardList != null && currentTeamController.cardList.Length > 0 )
        {
            List<CyclistData> cur = currentTeamController.GetCurrentCyclists();

            for( int i = 0; i < cur.Count; i++ )
            {
                currentTeamController.cardList[i].updateState();

                if( !accepteds.Contains( cur[i].StaticData.LeagueLevel ) )
                {
                    currentTeamController.cardList[i].notAllowedState();
                }

                if( currentTeamController.cardList[i].cyclistModel.IsBusyWithTourOrTraining() )
                {
                    //profesional está stageando no se puede en evento semanal:
                    currentTeamController.cardList[i].ShowBusy();
                    currentTeamController.isBusyMode = true;
                }
                else if( accepteds.Contains( cur[i].StaticData.LeagueLevel ) )
                {
                    // This branch clears the not-allowed state only for a rider in an accepted
                    // league.
                    currentTeamController.cardList[i].removeNotAllowedState();
                }
            }
        }
    }

    /// <summary>
    /// For example, from page 1 the target is 2 (team selection) and eligibility is refreshed; from
    /// page 2 the target is 3 (stage selection) and the team is checked.
    /// </summary>
    void goToNext()
    {
        prevButton.gameObject.SetActive( true );
        nextButton.gameObject.SetActive( true );

        int pos = draggedPanel.GetCurrentID() + 1;

        bool showModal = false;

        if( pos == (int)EWeeklyScreen.TEAM_SELECTION )
        {
            updateAlloweds();
        }
        else if( pos == (int)EWeeklyScreen.STAGE_SELECTION )
        {
            bool hasNotAllowedCyclists = false;
            List<CyclistData> cur = currentTeamController.GetCurrentCyclists();
            foreach( CyclistData data in cur )
            {
                if( data.IsBusyWithTourOrTraining() || !accepteds.Contains( data.StaticData.LeagueLevel ) )
                {
                    hasNotAllowedCyclists = true;

                }
            }

            // A team whose ID is not below the last unlocked slot counts as not allowed as well.
            if( Singleton<PlayerInventory>.Instance.LastUnlockedTeamSlot() <= teamController.currentTeamID )
            {
                hasNotAllowedCyclists = true;
            }

            if( hasNotAllowedCyclists )
            {
                // Clears any earlier confirm callback so that confirming the warning only closes
                // it.
                ConfirmTeamModal.confirmCallback = null;

                ConfirmTeamModal.setAccepteds( accepteds );
                ConfirmTeamModal.SetWrong();
                showModal = true;

                screenManager.OpenInteractiveElement( ConfirmTeamModal as InteractiveElement );
            }
            else
            {
                //Allowed to start weekly turn!
                nextButton.gameObject.SetActive( false );
            }
        }

        // When the warning modal opens, the panel stays on the current page.
        if( !showModal ) { draggedPanel.GoTo( pos, 0f, false ); }
    }

    void buildStageContent( GameObject content, EtapeData etapeModel, bool locked, bool completed,
                            CompetitionType competitionType,
                            int competitionRawType )
    {


    }

    /// <summary>
    /// accepteds is cleared first so repeated Setup calls do not accumulate leagues. Notification
    /// markers 0, 1 and 2 stand for bronze, silver and gold.
    /// </summary>
    public void Setup( TournamentType type )
    {
        tournamentType = type;

        WeeklyEventMyRanksScreen.TournamentType = type;
        WeeklyEventMultiplayerRanking.TournamentType = type;
        WeeklyEventLaunchStage.TournamentType = type;

        accepteds.Clear();

        switch( type )
        {
            case TournamentType.STANDARD:
            // Any unlisted type is treated like STANDARD and accepts all three leagues.
            default:
                accepteds.Add( LeagueCategory.BRONZE );
                accepteds.Add( LeagueCategory.SILVER );
                accepteds.Add( LeagueCategory.GOLD );
                for( int i = 0; i < AcceptedLeaguesNotifications.Count; i++ )
                {
                    AcceptedLeaguesNotifications[i].SetActive( true );
                }
                break;
            case TournamentType.BRONZE_ONLY:
                accepteds.Add( LeagueCategory.BRONZE );
                for( int i = 0; i < AcceptedLeaguesNotifications.Count; i++ )
                {
                    AcceptedLeaguesNotifications[i].SetActive( i == 0 );
                }
                break;
            case TournamentType.SILVER_ONLY:
                accepteds.Add( LeagueCategory.SILVER );
                for( int i = 0; i < AcceptedLeaguesNotifications.Count; i++ )
                {
                    AcceptedLeaguesNotifications[i].SetActive( i == 1 );
                }
                break;
            case TournamentType.GOLD_ONLY:
                accepteds.Add( LeagueCategory.GOLD );
                for( int i = 0; i < AcceptedLeaguesNotifications.Count; i++ )
                {
                    AcceptedLeaguesNotifications[i].SetActive( i == 2 );
                }
                break;
        }

        // The sub-screens refresh only after their TournamentType has been set above.
        WeeklyEventMyRanksScreen.ForceRefresh();
        WeeklyEventMultiplayerRanking.ForceRefresh();
        WeeklyEventLaunchStage.ForceRefresh();
    }
}
