/*
 * Defines what a cyclist can be doing in a race and maps each action to a short debug label and an
 * icon name. Both helpers are plain switches over the enum with no shared state. They differ in
 * fallbacks: unmapped actions get the label ERROR but the icon await_next.
 */
using System;

/// <summary>
/// Members take implicit ordinals in declaration order, so inserting one in the middle shifts the
/// numeric value of every later member wherever those numbers are stored or compared.
/// </summary>
public enum CyclistActionType
{
	GROUP_MATCH_PACE,
	GROUP_REACH_FRONT,
	GROUP_SHARE_EFFORT,

	OFFENSIVE_GIVE_ALL_YOU_HAVE,
	OFFENSIVE_TRY_ESCAPE,
	OFFENSIVE_FOLLOW_ESCAPE,

	GROUP_SLIPSTREAM,

	SPRINTING_CREATE_TRAIN,
	SPRINTING_CREATE_TRAIN_HELPER,
    SPRINTING_ATTACK_WITH_TRAIN,
    SPRINTING_ATTACK_WITH_TRAIN_HELPER,

	SPRINTING_SPRINT_BEHIND_SOMEONE,
	SPRINTING_SPRINT_FOR_SOMEONE,

	RECOVER_AWAIT_NEXT_GROUP,
	RECOVER_TRY_TO_FINISH_THE_STAGE,

	ABSENCE_OF_ACTION,

	OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER,
	OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM_HELPER,
	TEAM_REGROUP
}

public static class CyclistActionHelpers
{
	/// <summary>
	/// Labels do not always follow the enum names; for example, GROUP_SHARE_EFFORT becomes
	/// ExchangeEffort, so search logs by these strings.
	/// </summary>
	public static String GetShortDebugName(CyclistActionType action)
	{
        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                return "MatchPelotonPace";
            case CyclistActionType.GROUP_REACH_FRONT:
                return "ReachPelotonFront";
            case CyclistActionType.GROUP_SHARE_EFFORT:
                return "ExchangeEffort";
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                return "GivaAllYouHave";
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                return "TryToEscape";
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                return "FollowEscape";
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                return "AwaitNextGroup";
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                return "TryToFinishTheStage";
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                return "CreateTrain";
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                return "CreateTrainHelper";
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                return "AttackWithTrain";
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                return "AttackWithTrainHelper";
            case CyclistActionType.GROUP_SLIPSTREAM:
                return "Slipstream";
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                return "SprintingWithTeammate";
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                return "HelpingTeammateSprint";
            // Reached by ABSENCE_OF_ACTION, the two team-helper offensive actions and
            // TEAM_REGROUP, none of which has a label here.
            default:
                return "ERROR";
        }
	}

	public static String GetIconName(CyclistActionType action, Boolean isAlone) 
	{
		// This starting value is also the icon for every action without a case below, which are
		// the same four actions that get no debug label.
		String iconName = "await_next";
		
		switch(action) 
		{
		case CyclistActionType.GROUP_MATCH_PACE:
			iconName = "group_match_pace";
			break;
		case CyclistActionType.GROUP_REACH_FRONT:
			iconName = "group_reach_front";
			break;
		case CyclistActionType.GROUP_SHARE_EFFORT:
        	// Sharing effort is the only action whose icon depends on isAlone; a lone rider gets
        	// the put_effort variant.
        	iconName = isAlone ? "group_share_effort_put_effort" : "group_share_effort"; 
			break;
		case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
			iconName = "offensive_give_all_you_have";
			break;
		case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
			iconName = "offensive_try_escape";
			break;
		case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
			iconName = "offensive_follow_escape";
			break;
		case CyclistActionType.GROUP_SLIPSTREAM:
			iconName = "group_slipstream";
			break;
		case CyclistActionType.SPRINTING_CREATE_TRAIN:
			iconName = "sprinting_create_train";
			break;
		case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
			iconName = "sprinting_create_train_helper";
			break;
        case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            iconName = "sprinting_attack_with_train";
            break;
        case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            iconName = "sprinting_attack_with_train_helper";
            break;
		case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
			iconName = "sprinting_sprint_for_someone";
			break;
		case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
			iconName = "sprinting_sprint_behind_someone";
			break;
		case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            iconName = "await_next";
			break;
		case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
			iconName = "recover_try_to_finish_the_stage";
			break;
		}
		
		return iconName;
	}
}
