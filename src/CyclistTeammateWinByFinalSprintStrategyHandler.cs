using UnityEngine;

/// <summary>
/// Teammate of a rider who aims to win the stage in the final sprint: it keeps the sprinter's
/// group together, pulls the peloton when a breakaway is ahead of it, and leaves sprint-train
/// roles to the sprinter's own actions.
/// </summary>
public class CyclistTeammateWinByFinalSprintStrategyHandler : CyclistTeammateStrategyHandler
{
	public CyclistTeammateWinByFinalSprintStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader): base(cyclist, objective, poi, rival, _leader)
	{
		
	}

	public override void RevalidateAction( bool actionFinished = false )
	{
		// Teammates taken into the sprinter's train or lead-out are left alone until it ends.
		bool doingSprintHelp = false;

		switch(cyclist.State.GetActionType())
		{
			case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
			case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
			case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
				doingSprintHelp = true;
				break;
		}

		if(!doingSprintHelp)
		{
			Cyclist executor = cyclist.Team.StrategyExecutor;
			if(executor != null && executor.Group != cyclist.Group)
			{
				// A sprinter behind is waited for; a sprinter ahead is joined.
				if(executor.Position.x < cyclist.Position.x)
				{
					if(cyclist.State.GetActionType() != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
					{
						CyclistState.MakeAction( cyclist, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP );
					}
				}
				else if(cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE)
				{
					CyclistState.MakeAction( cyclist, CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE );
				}
			}
			else if(cyclist.Group.Type == GroupType.PELOTON)
			{
				// With a breakaway ahead of the sprinter's peloton, the team rides at its front to
				// bring it back before the finish.
				CyclistActionType wanted = GameplayController.Instance.Groups.IndexOf(cyclist.Group) > 0 ? CyclistActionType.GROUP_REACH_FRONT : CyclistActionType.GROUP_MATCH_PACE;
				if(cyclist.State.GetActionType() != wanted)
				{
					CyclistState.MakeAction( cyclist, wanted );
				}
			}
			else
			{
				if(cyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
				{
					CyclistState.MakeAction( cyclist, CyclistActionType.GROUP_SHARE_EFFORT );
				}
			}
		}
	}
}
