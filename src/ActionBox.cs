/*
 * Drives a panel of twelve action buttons for the cyclist that the game camera follows. A button
 * click passes an integer id, which is mapped to a CyclistActionType and checked with
 * CyclistState.IsPossible. If the action is allowed, it is applied with CyclistState.MakeAction
 * and the panel hides. While the GameObject is active, Update refreshes every 0.3 seconds, showing
 * each action black when allowed and gray otherwise, and shrinking the button of the current
 * action.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ActionBox : MonoBehaviour
{
    public Button MatchGroupPaceButton;
    public Button ReachFrontOfTheGroupButton;
    public Button ShareEffortButton;
    public Button MakeNoEffortButton;
    public Button GiveAllYouHaveButton;
    public Button TryToEscapeButton;
    public Button FollowEscapeButton;
    public Button FollowEscapeWithTeamButton;
    public Button PrepareForGateWithTeamButton;
    public Button TeamRegroupButton;
    public Button AwaitNextGroupButton;
    public Button TryToFinishTheStageButton;

    public TextMeshProUGUI MatchGroupPaceButtonTextLabel;
    public TextMeshProUGUI ReachFrontOfTheGroupButtonTextLabel;
    public TextMeshProUGUI ShareEffortButtonTextLabel;
    public TextMeshProUGUI MakeNoEffortButtonTextLabel;
    public TextMeshProUGUI GiveAllYouHaveButtonTextLabel;
    public TextMeshProUGUI TryToEscapeButtonTextLabel;
    public TextMeshProUGUI FollowEscapeButtonTextLabel;
    public TextMeshProUGUI FollowEscapeWithTeamButtonTextLabel;
    public TextMeshProUGUI PrepareForGateWithTeamButtonTextLabel;
    public TextMeshProUGUI TeamRegroupButtonTextLabel;
    public TextMeshProUGUI AwaitNextGroupButtonTextLabel;
    public TextMeshProUGUI TryToFinishTheStageButtonTextLabel;


    /// <summary>
    /// Tracks the active state last set through Show and is what IsShown reports.
    /// </summary>
    private bool isShown = false;

    /// <summary>
    /// Seconds until the next refresh in Update. Starting at 0 makes the first Update refresh at
    /// once. While the object is inactive the countdown pauses, so a leftover value carries over to
    /// the next showing.
    /// </summary>
    float updateTimer = 0;

    /// <summary>
    /// Click handler for the buttons, where actionDebugId is the id from 1 to 12 mapped in
    /// GetActionTypeFromButtonIndex. An impossible action is ignored and the panel stays open;
    /// otherwise the action is applied and the panel closes.
    /// </summary>
    public void ActionButtonClicked(int actionDebugId)
    {
        // The target is whichever cyclist the camera follows at click time, the same cyclist
        // Update uses to colour the labels.
        var cyclist = GameplayController.Instance.GameCamera.CameraFollowedCyclist;

        if (!IsPossibleAction(actionDebugId, cyclist))
        {
            return;
        }

        CyclistState.MakeAction(cyclist, GetActionTypeFromButtonIndex(actionDebugId));

        ButtonClicked(false);
    }

    bool IsPossibleAction(int actionDebugId, Cyclist cyclist)
    {
        return CyclistState.IsPossible(cyclist, GetActionTypeFromButtonIndex(actionDebugId));
    }

    /// <summary>
    /// Fixed mapping from button id to action: 1 to 4 are group actions, 5 to 9 offensive, 10 team
    /// regroup, and 11 and 12 recovery. Buttons have to pass exactly these ids.
    /// </summary>
    CyclistActionType GetActionTypeFromButtonIndex(int actionDebugId)
    {
        switch(actionDebugId)
        {
            case 1: return CyclistActionType.GROUP_MATCH_PACE;
            case 2: return CyclistActionType.GROUP_REACH_FRONT;
            case 3: return CyclistActionType.GROUP_SHARE_EFFORT;
            case 4: return CyclistActionType.GROUP_MAKE_NO_EFFORT;

            case 5: return CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
            case 6: return CyclistActionType.OFFENSIVE_TRY_ESCAPE;
            case 7: return CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE;
            case 8: return CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM;
            case 9: return CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM;

            case 10: return CyclistActionType.TEAM_REGROUP;

            case 11: return CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
            case 12: return CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
        }

        // Any id outside 1 to 12, for example 0 or 13, falls through to
        // RECOVER_TRY_TO_FINISH_THE_STAGE rather than failing.
        return CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
    }

    /// <summary>
    /// Closes the panel on a click outside it without taking any action.
    /// </summary>
    public void OnOutsideClicked()
    {
        ButtonClicked();
    }

    /// <summary>
    /// Shared close path for both a taken action and an outside click.
    /// </summary>
    void ButtonClicked(bool closeActionWheel=false)
    {
        Show(false);
    }

    void Update()
    {
        // Counts down by frame time so the refresh below runs about every 0.3 seconds instead of
        // every frame, e.g. roughly every 18 frames at 60 fps.
        updateTimer -= Time.deltaTime;
        if (updateTimer <= 0)
        {
            updateTimer = 0.3f;
            var cyclist = GameplayController.Instance.GameCamera.CameraFollowedCyclist;

            // Every button is reset to scale 1 first, so only the one chosen by the switch below
            // stays shrunk; without the reset a previously current action would remain small.
            MatchGroupPaceButton.transform.localScale = Vector3.one;
            // Each check builds a throwaway state object for the cyclist and asks IsPossible.
            // Black means the action can be taken now; gray means a click on it would be ignored
            // by ActionButtonClicked.
            MatchGroupPaceButtonTextLabel.color = new CyclistStateGroupMatchPace(cyclist).IsPossible() ? Color.black : Color.gray;


            ReachFrontOfTheGroupButton.transform.localScale = Vector3.one;
            ReachFrontOfTheGroupButtonTextLabel.color = new CyclistStateGroupReachFrontOfTheGroup(cyclist).IsPossible() ? Color.black : Color.gray;

            ShareEffortButton.transform.localScale = Vector3.one;
            ShareEffortButtonTextLabel.color = new CyclistStateGroupShareEffort(cyclist, false).IsPossible() ? Color.black : Color.gray;

            MakeNoEffortButton.transform.localScale = Vector3.one;
            MakeNoEffortButtonTextLabel.color = new CyclistStateGroupMakeNoEffort(cyclist).IsPossible() ? Color.black : Color.gray;

            GiveAllYouHaveButton.transform.localScale = Vector3.one;
            GiveAllYouHaveButtonTextLabel.color = new CyclistStateOffensiveGiveAllYouHave(cyclist).IsPossible() ? Color.black : Color.gray;

            TryToEscapeButton.transform.localScale = Vector3.one;
            TryToEscapeButtonTextLabel.color = new CyclistStateOffensiveTryToEscape(cyclist).IsPossible() ? Color.black : Color.gray;

            FollowEscapeButton.transform.localScale = Vector3.one;
            FollowEscapeButtonTextLabel.color = new CyclistStateOffensiveFollowEscape(cyclist).IsPossible() ? Color.black : Color.gray;

            FollowEscapeWithTeamButton.transform.localScale = Vector3.one;
            FollowEscapeWithTeamButtonTextLabel.color = new CyclistStateOffensiveFollowEscapeWithTeam(cyclist).IsPossible() ? Color.black : Color.gray;

            PrepareForGateWithTeamButton.transform.localScale = Vector3.one;
            PrepareForGateWithTeamButtonTextLabel.color = new CyclistStateOffensivePrepareForGateWithTeam(cyclist).IsPossible() ? Color.black : Color.gray;

            TeamRegroupButton.transform.localScale = Vector3.one;
            // Team regroup is judged differently: black whenever the cyclist's group holds any
            // cyclist of the same team, with no state object involved.
            TeamRegroupButtonTextLabel.color = cyclist.Group.Cyclists.Find(c => c.Team == cyclist.Team) != null ? Color.black : Color.gray;


            AwaitNextGroupButton.transform.localScale = Vector3.one;
            AwaitNextGroupButtonTextLabel.color = new CyclistStateRecoveryAwaitNextGroup(cyclist).IsPossible() ? Color.black : Color.gray;

            TryToFinishTheStageButton.transform.localScale = Vector3.one;
            TryToFinishTheStageButtonTextLabel.color = new CyclistStateRecoveryTryToFinishTheStage(cyclist).IsPossible() ? Color.black : Color.gray;

            // The current action's button is shrunk to 0.8 on x and y to mark it. An action type
            // not listed here leaves every button at full size.
            var currentAction = cyclist.State.GetActionType();
            switch(currentAction)
            {
                case CyclistActionType.GROUP_MATCH_PACE:
                    MatchGroupPaceButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
                case CyclistActionType.GROUP_REACH_FRONT:
                    ReachFrontOfTheGroupButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
                case CyclistActionType.GROUP_SHARE_EFFORT:
                    ShareEffortButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
                case CyclistActionType.GROUP_MAKE_NO_EFFORT:
                    MakeNoEffortButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;

                case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                    GiveAllYouHaveButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
                case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                    TryToEscapeButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                    FollowEscapeButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                    FollowEscapeWithTeamButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
                case CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM:
                    PrepareForGateWithTeamButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;

                case CyclistActionType.TEAM_REGROUP:
                    TeamRegroupButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;

                case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                    AwaitNextGroupButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
                case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                    TryToFinishTheStageButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    break;
            }
        }
    }

    /// <summary>
    /// Deactivating the GameObject also stops Update, since Unity does not call Update on inactive
    /// objects, so the labels are refreshed only while the panel is shown.
    /// </summary>
    public void Show(bool show=true, bool instantHide=false)
    {
        this.gameObject.SetActive(show);
        isShown = show;
    }

    public bool IsShown()
    {
        return isShown;
    }
}
