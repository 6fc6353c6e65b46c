/*
 * Chooses which tutorial overlay to show for the current screen and tracks tutorial progress in
 * static flags shared by every instance, where true means still pending. UpdateTutorial copies
 * EnabledTutorial into GLOBAL_TUTORIAL; when that is off, it clears every flag and hides every
 * tutorial. Otherwise, if no tutorial GameObject is active, it gives each tutorial a
 * back-reference and activates the one bound to the screen while deactivating the rest. Active
 * chooses by Label, holds later tutorials until earlier flags clear, and saves a step number to
 * the profile. Remove is called by a finished tutorial to clear its flag, and finishing STAGE
 * enables OBJECTIVE.
 */
using System.Collections.Generic;
using FenvaLin;
using FenvaLin.Player;
using UnityEngine;

public class TutorialController : MonoBehaviour
{

    public List<TutorialMainScreenController> ListTutorial;

    /// <summary>
    /// Static, so any code can read or change the pending state through the class name without a
    /// reference to the controller.
    /// </summary>
    public static bool STAGE_TUTORIAL = true;
    public static bool LOADER_TUTORIAL = true;
    public static bool BIKE_TUTORIAL = true;
    public static bool TEAM_TUTORIAL = true;
    public static bool TEAM_JERSEY_AND_FLAG_TUTORIAL = true;
    public static bool SEASONS_TUTORIAL = true;
    public static bool LEAGUES_TUTORIAL = true;
    public static bool MORALE_TUTORIAL = true;

    /// <summary>
    /// Starts false; Remove on the STAGE tutorial switches it on, so OBJECTIVE follows STAGE.
    /// </summary>
    public static bool OBJECTIVE_TUTORIAL = false;
    public static bool GLOBAL_TUTORIAL = true;
    public static bool MAIN_TUTORIAL = true;

    /// <summary>
    /// Inspector switch copied into GLOBAL_TUTORIAL in Start and again on each UpdateTutorial.
    /// </summary>
    public bool EnabledTutorial;

    /// <summary>
    /// Last tutorial passed to Active; passing the same one again returns early.
    /// </summary>
    TutorialMainScreenController currentTutorialMainScreenController;

    void Start()
    {
        GLOBAL_TUTORIAL = EnabledTutorial;
    }

    public void DisableAll()
    {
        foreach( TutorialMainScreenController t in ListTutorial )
        {
            t.DeactiveTutorial();
        }
    }

    /// <summary>
    /// BIKE_TUTORIAL and GLOBAL_TUTORIAL are not part of this check, so a pending bike tutorial
    /// does not count as mandatory.
    /// </summary>
    public static bool IsMandatoryTutorialInProgress()
    {
        return STAGE_TUTORIAL || LOADER_TUTORIAL || OBJECTIVE_TUTORIAL || TEAM_TUTORIAL || SEASONS_TUTORIAL || LEAGUES_TUTORIAL || MORALE_TUTORIAL || MAIN_TUTORIAL || TEAM_JERSEY_AND_FLAG_TUTORIAL;
    }

    public bool UpdateTutorial( AbstractScreen screen )
    {
        // Recomputed on every call, so switching EnabledTutorial at runtime takes effect on the
        // next screen update.
        GLOBAL_TUTORIAL = EnabledTutorial;
        if( !GLOBAL_TUTORIAL )
        {
            STAGE_TUTORIAL = false;
            LOADER_TUTORIAL = false;
            OBJECTIVE_TUTORIAL = false;
            BIKE_TUTORIAL = false;
            TEAM_TUTORIAL = false;
            TEAM_JERSEY_AND_FLAG_TUTORIAL = false;
            SEASONS_TUTORIAL = false;
            LEAGUES_TUTORIAL = false;
            MORALE_TUTORIAL = false;
            MAIN_TUTORIAL = false;
            DisableAll();
            return false;
        }
        bool _toGo = false;

        // Any tutorial that is already visible blocks this pass, so a running tutorial is not
        // replaced when the screen changes.
        var currentActive = ListTutorial.Find( t => t.gameObject.activeSelf ) != null;

        if( !currentActive )
        {
            foreach( TutorialMainScreenController t in ListTutorial )
            {

                // The back-reference lets a tutorial call Remove when it reaches its last step.
                t.TutorialController = this;

                // Matching is by reference to the screen object; every tutorial bound to the same
                // screen is passed to Active.
                if( t.Screen == screen )
                {
                    print( "active this - " + t.Label );
                    Active( t );
                }
                else
                {
                    t.DeactiveTutorial();
                }
            }
        }

        return _toGo;
    }

    internal void Active( TutorialMainScreenController tutorialMainScreenController )
    {
        // Repeated updates for the same screen do not restart its tutorial or reset its step.
        if( currentTutorialMainScreenController == tutorialMainScreenController ) { return; }

        currentTutorialMainScreenController = tutorialMainScreenController;

        // A Label not listed here only updates currentTutorialMainScreenController.
        switch( tutorialMainScreenController.Label )
        {
            case "OBJECTIVE":
                if( OBJECTIVE_TUTORIAL )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    tutorialMainScreenController.Next();
                    // The profile step numbers run STAGE 2, OBJECTIVE 3, SEASONS 4, LEAGUES 5,
                    // JERSEY_AND_FLAG 6 and MORALE 7.
                    PlayerProfile.Instance.SetTutorialStep( 3 );
                }
                else
                {
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
            case "BIKE":
                // Runs only while the player's bike level is 5 or less. The flag is cleared on
                // both branches, so the bike tutorial is tried at most once while the statics
                // persist.
                if( BIKE_TUTORIAL && Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel( Singleton<GameDataManager>.Instance.PlayerStateData.BikeData ) <= 5 )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    BIKE_TUTORIAL = false;
                    tutorialMainScreenController.Next();
                }
                else
                {
                    BIKE_TUTORIAL = false;
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
            case "TEAM":
                if( TEAM_TUTORIAL )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    TEAM_TUTORIAL = false;
                    // Starting the team tutorial also clears STAGE, before the team tutorial is
                    // completed.
                    STAGE_TUTORIAL = false;
                    tutorialMainScreenController.Next();
                }
                else
                {
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
            case "STAGE":
                if( STAGE_TUTORIAL )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    tutorialMainScreenController.Next();
                    PlayerProfile.Instance.SetTutorialStep( 2 );
                }
                else
                {
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
            case "MAIN":
                if( MAIN_TUTORIAL )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    tutorialMainScreenController.Next();
                }
                else
                {
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
            case "SEASONS":
                // Each later tutorial waits for the ones before it, for example SEASONS needs MAIN
                // done. While SEASONS is pending, the LEAGUES screen's tutorial is deactivated.
                if( SEASONS_TUTORIAL && !MAIN_TUTORIAL )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    tutorialMainScreenController.Next();
                    PlayerProfile.Instance.SetTutorialStep( 4 );
                }
                else
                {
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
            case "LEAGUES":
                if( LEAGUES_TUTORIAL && !SEASONS_TUTORIAL && !MAIN_TUTORIAL )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    tutorialMainScreenController.Next();
                    PlayerProfile.Instance.SetTutorialStep( 5 );
                }
                else
                {
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
            case "JERSEY_AND_FLAG":
                // JERSEY_AND_FLAG also waits on TEAM, and MORALE waits on JERSEY_AND_FLAG and all
                // of its prerequisites.
                if( TEAM_JERSEY_AND_FLAG_TUTORIAL && !TEAM_TUTORIAL && !LEAGUES_TUTORIAL && !SEASONS_TUTORIAL && !MAIN_TUTORIAL )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    tutorialMainScreenController.Next();
                    PlayerProfile.Instance.SetTutorialStep( 6 );
                }
                else
                {
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
            case "MORALE":
                if( MORALE_TUTORIAL && !TEAM_JERSEY_AND_FLAG_TUTORIAL && !TEAM_TUTORIAL && !LEAGUES_TUTORIAL && !SEASONS_TUTORIAL && !MAIN_TUTORIAL )
                {
                    tutorialMainScreenController.ActiveTutorial();
                    gameObject.SetActive( true );
                    tutorialMainScreenController.Next();
                    PlayerProfile.Instance.SetTutorialStep( 7 );
                }
                else
                {
                    tutorialMainScreenController.DeactiveTutorial();
                }
                break;
        }

    }

    /// <summary>
    /// Clears the finished tutorial's flag, and only when it is still set, so a second call does
    /// nothing.
    /// </summary>
    internal void Remove( TutorialMainScreenController tutorialMainScreenController )
    {

        switch( tutorialMainScreenController.Label )
        {
            case "OBJECTIVE":
                if( OBJECTIVE_TUTORIAL )
                {
                    OBJECTIVE_TUTORIAL = false;
                    // Finishing OBJECTIVE also clears STAGE.
                    STAGE_TUTORIAL = false;
                }
                break;
            case "BIKE":
                if( BIKE_TUTORIAL )
                {
                    BIKE_TUTORIAL = false;
                }
                break;
            case "TEAM":
                if( TEAM_TUTORIAL )
                {
                    TEAM_TUTORIAL = false;
                }
                break;
            case "STAGE":
                if( STAGE_TUTORIAL )
                {
                    STAGE_TUTORIAL = false;
                    // Finishing STAGE switches OBJECTIVE on, which is the only place that flag
                    // becomes true.
                    OBJECTIVE_TUTORIAL = true;
                }
                break;
            case "MAIN":
                if( MAIN_TUTORIAL )
                {
                    MAIN_TUTORIAL = false;
                }
                break;
            case "SEASONS":
                if( SEASONS_TUTORIAL )
                {
                    SEASONS_TUTORIAL = false;
                }
                break;
            case "LEAGUES":
                if( LEAGUES_TUTORIAL )
                {
                    LEAGUES_TUTORIAL = false;
                }
                break;
            case "MORALE":
                if( MORALE_TUTORIAL )
                {
                    MORALE_TUTORIAL = false;
                }
                break;
            case "JERSEY_AND_FLAG":
                if( TEAM_JERSEY_AND_FLAG_TUTORIAL )
                {
                    TEAM_JERSEY_AND_FLAG_TUTORIAL = false;
                }
                break;
        }
    }
}
