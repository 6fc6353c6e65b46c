/// <summary>
/// Type of a group in the race. The order matters, the code compares values:
/// up to GENERIC_LOW_EFFORT counts as being in the peloton (CyclistStrategyHandler.IsInPeloton),
/// above GROUP as being in an escape (CyclistMoraleHandler), from PELOTON_BREAK on as out of the
/// peloton and able to wait for the next group (CyclistExecutorStrategyHandler), above CHASER
/// as in the leading escape (tutorial).
/// </summary>
public enum GroupType
{
    UNKNOWN,
    PELOTON,
    GENERIC_LOW_EFFORT,
    LAGGERS,
    GROUP,
    PELOTON_BREAK,
    CHASE,
    CHASER,
    FOLLOWERS,
    ECHAPE
}

/// <summary>
/// Where a cyclist rides relative to his group.
/// </summary>
public enum GroupPositioning
{
    UNKNOWN,
    BEHIND,
    BACK,
    MIDDLE,
    FRONT,
    AHEAD
}

/// <summary>
/// Speciality of a cyclist; read as the int "speciality" of the cyclists sheet. The real types
/// start at 1 (CyclistTypeMethods.ToInt gives value - 1).
/// </summary>
public enum CyclistType
{
    UNKNOWN = 0,
    SPRINTER = 1,
    CLIMBER = 2,
    BAROUDEUR = 3,
    ROULEUR = 4
}

/// <summary>
/// Skills of CyclistSkillsSetData.
/// </summary>
public enum SkillSetType
{
    ESCAPING,
    FOLLOWING_ESCAPE,
    FOLLOWING_ESCAPE_WITH_TEAM,
    REGROUPING,
    PREPARATION,
    SHARING_EFFORT,
    GIVING_ALL
}

/// <summary>
/// What changes a cyclist's morale; read as the int "influence_id" of the morale sheet and saved
/// as "morale_" + value. The first four are the morale items (same order as MoraleItemType).
/// </summary>
public enum MoraleInfluenceType
{
    ATTENTION_FROM_DIRECTOR,
    SPONSOR,
    SPA,
    PRESS_CONFERENCE,
    PERFECT_NIGHT_SLEEP,
    FINISHED_PHYSICAL_TRAINING,
    TEAM_ON_TOP_OF_TEAM_RANKING_BIG_COMPETITION,
    WON_PREVIOUS_STAGE_BIG_COMPETITION,
    WEARING_A_JERSEY_BIG_COMPETITION,
    PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY,
    FIRST_ON_GATE,
    SUCCESSFUL_ESCAPE,
    ESCAPE_CACHED
}

/// <summary>
/// How a cyclist action ended (CyclistState.Callback).
/// </summary>
public enum CallbackType
{
    ACTION_FINISHED,
    ACTION_FAILED
}

/// <summary>
/// Steps of the in-race tutorial, in the order they run (the tutorial handler moves to
/// current + 1).
/// </summary>
public enum IngameTutorialStep
{
    CYCLIST_BOXES_EXPLANATION,
    WAITING_TO_TAP_ON_SPRINTER,
    ACTION_BOX_EXPLANATION,
    WAITING_FOR_RIVAL_TO_ESCAPE,
    INFO_ABOUT_RIVAL_ESCAPING,
    WAITING_FOR_TAPPING_ON_FOLLOW_ESCAPE,
    FOLLOWING_ESCAPE,
    ESCAPE_CACHED,
    WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE,
    WAITING_FOR_TAPPING_ON_COLLABORATE,
    GROUPS_NOTIFICATION_BUBBLES_EXPLANATION,
    COLLABORATING,
    PELOTON_STARTING_ATTACKING,
    INFO_ABOUT_PELOTON_ATTACKING,
    PELOTON_ATTACKING_EXPLANATION,
    WAITING_TO_TAP_TO_GO_BACK_TO_ESCAPE,
    RIVALS_NOT_COLLABORAING_EXPLANATION,
    WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN,
    WAITING_FOR_TAPPING_ON_TRY_TO_ESCAPE,
    ESCAPING,
    ESCAPE_FINISHED,
    CLOSING_TO_FINISH,
    FINISH_CLOSE_EXPLANATION,
    WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN_2,
    WAITING_FOR_TAPPING_ON_GIVE_ALL_YOU_HAVE,
    SPRINTING,
    FINISHED_FIRST_EXPLANATION,
    OTHERS_FINISHING,
    FADE_OUT,
    END
}
