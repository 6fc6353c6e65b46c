/*
 * Drives AI teammates with fixed rules instead of a network. The base handler calls
 * RevalidateAction about once per scaled second and does nothing itself. The two subclasses read
 * the team's strategy executor each time and set the teammate's action. They skip any cyclist who
 * is currently helping a sprint. Each MakeAction call is guarded by a current-action check, so a
 * running action is not restarted.
 */
using UnityEngine.UI;
using UnityEngine;

public class CyclistTeammateStrategyHandler : CyclistStrategyHandler
{
	protected float updateTimer;
	/// <summary>
	/// Seconds of scaled game time between rule checks.
	/// </summary>
	protected float updateTime = 1f;
	protected Cyclist leader;

	public CyclistTeammateStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader): base(cyclist, objective, poi, rival)
	{
		leader = _leader;
		updateTimer = updateTime;
	}

	public override void Update()
	{
		base.Update();

		updateTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

		if(updateTimer <= 0f)
		{
			// Adding the interval back, instead of resetting, carries over any overshoot and keeps
			// the cadence steady.
			updateTimer += updateTime;
			RevalidateAction( );
		}
	}

	public override void RevalidateAction( bool actionFinished = false )
	{
		
	}
}

public class CyclistTeammateFocusOnPointsStrategyHandler : CyclistTeammateStrategyHandler
{
	public CyclistTeammateFocusOnPointsStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader): base(cyclist, objective, poi, rival, _leader)
	{
		
	}

	public override void RevalidateAction( bool actionFinished = false )
	{
		bool doingSprintHelp = false;
		
		switch(cyclist.State.GetActionType())
		{
			case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
			case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
			case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
				doingSprintHelp = true;
				break;
		}

		// A teammate busy with train-helper or sprint-for-someone actions is left alone.
		if(!doingSprintHelp)
		{
			// When the executor is giving all or trying to escape, this teammate stops working and
			// only tries to finish the stage.
			if(cyclist.Team.StrategyExecutor != null && 
			   ( cyclist.Team.StrategyExecutor.State.GetActionType() == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE || 
				cyclist.Team.StrategyExecutor.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE ) )
			{
				if(cyclist.State.GetActionType() != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE)
				{
					CyclistState.MakeAction( cyclist, CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE );
				}
			}
			else if(cyclist.Team.StrategyExecutor != null && cyclist.Team.StrategyExecutor.Group != cyclist.Group)
			{
				// If the executor is behind, the teammate waits for the next group. If the
				// executor is ahead, the teammate chases.
				if(cyclist.Team.StrategyExecutor.Position.x < cyclist.Position.x)
				{
					if(cyclist.State.GetActionType() != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
					{
						CyclistState.MakeAction( cyclist, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP );
					}
				}
				else
				{
					// A throwaway state object tests whether a train attack is possible. If it is
					// not, the teammate follows the escape.
					if(cyclist.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN && new CyclistStateSprintingAttackWithTrain( cyclist, null ).IsPossible())
						CyclistState.MakeAction( cyclist, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN );
					else if(cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE)
						CyclistState.MakeAction( cyclist, CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE );
				}
			}
			else
			{
				// With the executor in the same group and not attacking, the teammate shares the
				// pacing effort.
				if(cyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
				{
					CyclistState.MakeAction( cyclist, CyclistActionType.GROUP_SHARE_EFFORT );
				}
			}
		}
	}
}

public class CyclistTeammateWinByEscapeStrategyHandler : CyclistTeammateStrategyHandler
{
	int teammateIndex;

	public CyclistTeammateWinByEscapeStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader, int teammateIndex): base(cyclist, objective, poi, rival, _leader)
	{
		this.teammateIndex = teammateIndex;
	}
	
	public override void RevalidateAction( bool actionFinished = false )
	{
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
			// When the executor is attacking from the same group, the teammate only matches pace.
			// An attack from another group falls through to the next branch instead.
			if(cyclist.Team.StrategyExecutor != null && cyclist.Team.StrategyExecutor.Group == cyclist.Group && cyclist.Team.StrategyExecutor != null && 
			   ( cyclist.Team.StrategyExecutor.State.GetActionType() == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE || 
				 cyclist.Team.StrategyExecutor.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE ) )
			{
				if(cyclist.State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE)
				{
					CyclistState.MakeAction( cyclist, CyclistActionType.GROUP_MATCH_PACE );
				}
			}
			else if(cyclist.Team.StrategyExecutor != null && cyclist.Team.StrategyExecutor.Group != cyclist.Group)
			{
				if(cyclist.Team.StrategyExecutor.Position.x < cyclist.Position.x)
				{
					if(cyclist.State.GetActionType() != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
					{
						CyclistState.MakeAction( cyclist, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP );
					}
				}
				else
				{
					// Only teammates with an index of 2 or lower chase an executor who is ahead.
					// The rest match pace.
					if(teammateIndex <= 2)
					{
						if(cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE)
						{
							CyclistState.MakeAction( cyclist, CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE );
						}
					}
					else
					{
						if(cyclist.State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE)
						{
							CyclistState.MakeAction( cyclist, CyclistActionType.GROUP_MATCH_PACE );
						}
					}
				}
			}
			else
			{
				// With the executor in the same group and not attacking, the teammate shares the
				// effort.
				if(cyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
				{
					CyclistState.MakeAction( cyclist, CyclistActionType.GROUP_SHARE_EFFORT );
				}
			}
		}
	}
}
