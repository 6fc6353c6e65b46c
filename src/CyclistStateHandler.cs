/*
 * Holds a cyclist's current behaviour state and answers questions about which kind of action it is
 * doing. Every transition goes through the State setter. The setter swaps in a fallback when the
 * requested state is null or not possible, calls OnExitState on the old state, and calls
 * OnEnterState and cyclist.OnStateChanged only when the object actually changes. It can then post
 * a notification about an off-screen rival attack. Update ticks the state and runs
 * JustReturnedToPelotonTimer, which some predicates use to treat a rider freshly back in the
 * peloton differently. Static helpers turn action types into localization keys.
 */
using UnityEngine;
using System.Collections.Generic;
using FenvaLin.Localization;

public class CyclistStateHandler
{
    // external
    public List<Cyclist> RegroupingTeammates = new List<Cyclist>();
    /// <summary>
    /// Held at 10 by Update while the cyclist is outside the peloton or doing an action outside its
    /// five listed ones. After that it counts down in game time, and predicates treat it as expired
    /// once it reaches 0 or below.
    /// </summary>
    public float JustReturnedToPelotonTimer;

    // private
    private Cyclist cyclist;

    // Cyclist state
    private CyclistState _state;
    public CyclistState State
    {
        get
        {
            return _state;
        }
        set
        {
            // Fallback order: match pace if the group is a peloton, otherwise share effort. If
            // that also fails the IsPossible check, try to finish the stage, which is taken
            // without its own IsPossible check.
            CyclistState newState = value;

            if (newState == null || !newState.IsPossible())
            {
                if(cyclist.Group.Type == GroupType.PELOTON)
                {
                    newState = new CyclistStateGroupMatchPace(cyclist);
                }
                else
                {
                    newState = new CyclistStateGroupShareEffort(cyclist);
                }

                if (!newState.IsPossible())
                {
                    // Because Match Pace and Share Effort are not always possible anymore
                    // In that case it means that the cyclist isn't back to the peloton and he cannot continue to share the effort
                    newState = new CyclistStateRecoveryTryToFinishTheStage(cyclist);
                }
            }

            // Exit runs before the identity check. Assigning the same object again calls
            // OnExitState but not OnEnterState or OnStateChanged.
            if (_state != null)
            {
                _state.OnExitState();
            }

            if (_state != newState)
            {
                _state = newState;
                _state.OnEnterState();
                cyclist.OnStateChanged();
            }

            // Runs after every assignment, including reassignments. It only applies to non-player
            // cyclists for whom cyclist.IsOffensive() holds once the new state is in place.
            if(GameplayUI.Instance != null
                && !cyclist.IsPlayerCyclist
                && cyclist.IsOffensive())
            {
                // Despite the name, this is the difference in x between cyclist and camera. For
                // example, with a view value of 20 and an offset of -12, |−12| > 10, so the
                // cyclist is off screen and isAboveScreen is true.
                float yOffset = cyclist.Position.x - GameplayController.Instance.GameCamera.Position.x;

                if (Mathf.Abs(yOffset) > MapHelpers.GetCameraViewInSceneValue() / 2f)
                {
                    // remote Cyclist is not on screen
                    bool isAboveScreen = yOffset < 0f;

                    // Skips when InfoBubbles already reports a rival-attack notification shown for
                    // that side, so repeated state changes don't stack bubbles.
                    if (!GameplayUI.Instance.InfoBubbles.IsAlreadyShowingRivalAttackingNotification(isAboveScreen))
                    {
                        // Rank is the 1-based position in GameplayController's cyclist list: index
                        // 0 gives GetRankText(1). A cyclist not in the list gives IndexOf -1, so
                        // the rank passed is 0.
                        string rank = Helpers.GetRankText(GameplayController.Instance.Cyclists.IndexOf(cyclist) + 1);
                        JerseyType wearingJersey = Helpers.GetWearingJersey(cyclist.Data, GameplayController.Instance.Map.EtapeData.StaticData.SubType);

                        // player clicked callback, camera should be moved to this cyclist
                        System.Action _clickAction = delegate {
                            // The delegate captures this handler's cyclist, so clicking the bubble
                            // focuses the camera on the rival who raised it, not on whoever is
                            // current at click time.
                            GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(cyclist, cyclist.IsPlayerCyclist, true);
                        };

                        GameplayUI.Instance.InfoBubbles.ShowRivalAttackingNotification(
                            rank,
                            cyclist.Data.Name,
                            Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_RIVAL_ATTACK_NOTIFICATION_BUBBLE_TEXT"),
                            wearingJersey == JerseyType.UNKNOWN_JERSEY, // condition for showing no jersey
                            wearingJersey,
                            isAboveScreen,
                            _clickAction);
                    }
                }
            }
        }
    }

    public CyclistStateHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;
    }

    public void Setup()
    {
        // Goes through the setter, so the fallback check, enter hook, OnStateChanged and the
        // notification check all run.
        State = new CyclistStateGroupMatchPace(cyclist);
    }

    public void Reset()
    {
        // Assigns a fresh match-pace object, so the old state's exit hook and the new state's
        // enter hook both run.
        State = new CyclistStateGroupMatchPace(cyclist);
    }

    public void Update()
    {
        // The state's own per-frame logic runs before the timer update below.
        if (State != null)
        {
            State.UpdateState();
        }

        // while not riding along inside the peloton, keep the timer reset
        if(cyclist.Group.Type != GroupType.PELOTON
            || (cyclist.State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE
            && cyclist.State.GetActionType() != CyclistActionType.GROUP_REACH_FRONT
            && cyclist.State.GetActionType() != CyclistActionType.GROUP_SLIPSTREAM
            && cyclist.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN
            && cyclist.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN))
        {
            // Any non-peloton group refills the timer. So does a peloton action other than the
            // five listed, for example GROUP_SHARE_EFFORT or an offensive action. The test reads
            // cyclist.State rather than this handler's State.
            JustReturnedToPelotonTimer = 10f;
        }

        // Runs every frame, including the refill frame, so the value is just under 10 straight
        // away and keeps falling below 0 while he stays. Scaling by fast-forward speed keeps it in
        // game time: at speed 2 the 10 seconds pass in 5 real seconds.
        JustReturnedToPelotonTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
    }

    /// <summary>
    /// A finished cyclist counts as offensive. Otherwise only the two attacking sprint actions and
    /// the three offensive actions return true, and a null State returns false.
    /// </summary>
    public bool IsOffensive()
    {
        if(cyclist != null && cyclist.Finished)
        {
            return true;
        }

        if(State != null)
        {
            switch (State.GetActionType())
            {
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        return false;
    }

    /// <summary>
    /// State must be non-null because it isn't checked. For the four group actions, forPeloton true
    /// adds the rule that the return-to-peloton timer has run out. For example, at 3.2 left it
    /// returns false, and at -0.1 it returns true.
    /// </summary>
    public bool IsInGroupAction(bool forPeloton)
    {
        switch(State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
                {
                    if (forPeloton)
                    {
                        return JustReturnedToPelotonTimer <= 0f;
                    }

                    return true;
                }
            default:
                {
                    return false;
                }
        }
    }

    /// <summary>
    /// True for train building and train attacking, for both leaders and helpers.
    /// </summary>
    public bool IsInTeamAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                {
                    return true;
                }
            default:
                {
                    return false;
                }
        }
    }

    /// <summary>
    /// Train attacks always count. The nine listed splitting or recovering actions never count. Any
    /// other action, such as match pace, reach front or train building, counts only once
    /// JustReturnedToPelotonTimer is at or below 0.
    /// </summary>
    public bool ShouldBeCountedAsPelotonBegining()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                {
                    return true;
                }
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                {
                    return false;
                }
            default:
                {
                    return JustReturnedToPelotonTimer <= 0f;
                }
        }
    }

    /// <summary>
    /// The nine actions listed here return true. The offensive actions, sprinting behind or for
    /// someone, and awaiting the next group all return false.
    /// </summary>
    public bool IsDoingInfiniteAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                {
                    return true;
                }
            default:
                {
                    return false;
                }
        }
    }

    /// <summary>
    /// Picks the ALONE key when aloneInGroup is true. GROUP_SLIPSTREAM uses the SUCK_WHEEL_ANYONE
    /// keys. An unlisted action leaves the tag empty, and it is still passed to GetLocalizedString.
    /// </summary>
    public static string GetActionName(CyclistActionType action, bool aloneInGroup)
    {
        string actionNameTag = string.Empty;

        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_GROUP_MATCH_PACE" : "ID_ACTION_NAME_GROUP_MATCH_PACE";
                    break;
                }
            case CyclistActionType.GROUP_REACH_FRONT:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_GROUP_REACH_FRONT" : "ID_ACTION_NAME_GROUP_REACH_FRONT";
                    break;
                }
            case CyclistActionType.GROUP_SLIPSTREAM:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_SUCK_WHEEL_ANYONE" : "ID_ACTION_NAME_SPRINTING_SUCK_WHEEL_ANYONE";
                    break;
                }
            case CyclistActionType.GROUP_SHARE_EFFORT:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_GROUP_SHARE_EFFORT" : "ID_ACTION_NAME_GROUP_SHARE_EFFORT";
                    break;
                }
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_GIVE_ALL_YOU_HAVE" : "ID_ACTION_NAME_OFFENSIVE_GIVE_ALL_YOU_HAVE";
                    break;
                }
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_RECOVER_TRY_TO_FINISH_THE_STAGE" : "ID_ACTION_NAME_RECOVER_TRY_TO_FINISH_THE_STAGE";
                    break;
                }
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_TRY_ESCAPE" : "ID_ACTION_NAME_OFFENSIVE_TRY_ESCAPE";
                    break;
                }
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_FOLLOW_ESCAPE" : "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                    break;
                }
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_RECOVER_AWAIT_NEXT_GROUP" : "ID_ACTION_NAME_RECOVER_AWAIT_NEXT_GROUP";
                    break;
                }
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_CREATE_TRAIN" : "ID_ACTION_NAME_SPRINTING_CREATE_TRAIN";
                    break;
                }
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_ATTACK_WITH_TRAIN" : "ID_ACTION_NAME_SPRINTING_ATTACK_WITH_TRAIN";
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_SPRINT_BEHIND_SOMEONE" : "ID_ACTION_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE";
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                {
                    actionNameTag = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_SPRINT_FOR_SOMEONE" : "ID_ACTION_NAME_SPRINTING_SPRINT_FOR_SOMEONE";
                    break;
                }
        }

        return Singleton<LocalizationManager>.Instance.GetLocalizedString(actionNameTag);
    }

    /// <summary>
    /// Uses the same action-to-key scheme as GetActionName, but with the ONGOING prefix and no
    /// alone variant.
    /// </summary>
    public static string GetActionOngoingName(CyclistActionType action)
    {
        string actionOngoingNameTag = string.Empty;

        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_GROUP_MATCH_PACE";
                    break;
                }
            case CyclistActionType.GROUP_REACH_FRONT:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_GROUP_REACH_FRONT";
                    break;
                }
            case CyclistActionType.GROUP_SLIPSTREAM:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_SPRINTING_SUCK_WHEEL_ANYONE";
                    break;
                }
            case CyclistActionType.GROUP_SHARE_EFFORT:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_GROUP_SHARE_EFFORT";
                    break;
                }
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_OFFENSIVE_GIVE_ALL_YOU_HAVE";
                    break;
                }
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_RECOVER_TRY_TO_FINISH_THE_STAGE";
                    break;
                }
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_OFFENSIVE_TRY_ESCAPE";
                    break;
                }
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                    break;
                }
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_RECOVER_AWAIT_NEXT_GROUP";
                    break;
                }
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_SPRINTING_CREATE_TRAIN";
                    break;
                }
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_SPRINTING_ATTACK_WITH_TRAIN";
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE";
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_NAME_SPRINTING_SPRINT_FOR_SOMEONE";
                    break;
                }
        }

        // Unlike the other two helpers, an unlisted action returns string.Empty here without
        // calling the localization manager.
        if (actionOngoingNameTag == string.Empty)
        {
            return string.Empty;
        }

        return Singleton<LocalizationManager>.Instance.GetLocalizedString(actionOngoingNameTag);
    }

    /// <summary>
    /// Uses the ONGOING_ALONE keys. It has no empty-tag check, so an unlisted action sends an empty
    /// tag to GetLocalizedString.
    /// </summary>
    public static string GetActionOngoingNameWhenAloneInGroup(CyclistActionType action)
    {
        string actionOngoingNameTag = string.Empty;

        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_GROUP_MATCH_PACE";
                    break;
                }
            case CyclistActionType.GROUP_REACH_FRONT:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_GROUP_REACH_FRONT";
                    break;
                }
            case CyclistActionType.GROUP_SLIPSTREAM:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_SUCK_WHEEL_ANYONE";
                    break;
                }
            case CyclistActionType.GROUP_SHARE_EFFORT:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_GROUP_SHARE_EFFORT";
                    break;
                }
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_GIVE_ALL_YOU_HAVE";
                    break;
                }
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_RECOVER_TRY_TO_FINISH_THE_STAGE";
                    break;
                }
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_TRY_ESCAPE";
                    break;
                }
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                    break;
                }
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_RECOVER_AWAIT_NEXT_GROUP";
                    break;
                }
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_CREATE_TRAIN";
                    break;
                }
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_ATTACK_WITH_TRAIN";
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE";
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                {
                    actionOngoingNameTag = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_SPRINT_FOR_SOMEONE";
                    break;
                }
        }

        return Singleton<LocalizationManager>.Instance.GetLocalizedString(actionOngoingNameTag);
    }
}
