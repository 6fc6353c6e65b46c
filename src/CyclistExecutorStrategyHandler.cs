/*
 * Runs the decisions of one AI cyclist through a neural network. A countdown scaled by
 * fast-forward speed, a finished action, or an offensive cyclist passing its point of interest
 * each trigger RevalidateAction. That method refreshes Poi and Rival and then calls TakeAction.
 * TakeAction feeds the enabled input features from GetInputValue and its helpers, most of them in
 * 0..1, into the objective's network. It then samples one output in proportion to its clamped
 * weight and maps that output to an action. The static GetPossibleActions separately lists
 * candidate actions from the group type and the current action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;

public class CyclistExecutorStrategyHandler: CyclistStrategyHandler
{
	public bool IsItPredefinedStrategy { get; protected set; }
	public bool IsPlayerStrategy { get; protected set; }
	/// <summary>
	/// Seconds of scaled game time between forced revalidations, set once in the constructor and
	/// reused by every reset of the countdown.
	/// </summary>
	protected float actionRevalidationTime;
	/// <summary>
	/// Countdown toward the next forced RevalidateAction; reset to actionRevalidationTime by Reset,
	/// RevalidateAction and the Poi-crossing branch of Update.
	/// </summary>
	protected float actionRevalidationTimer;
	/// <summary>
	/// Lazy cache of the map length used by GetStageSectionInputValue; -1 means not yet read. Being
	/// static, one value is shared by every handler instance.
	/// </summary>
	private static float stageLengthInSceneValues = -1f;

	public CyclistExecutorStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, bool isPredefinedStrategy): base(cyclist, objective, poi, rival)
	{
		float overallValue = cyclist.Data.GetOverallValue();
		overallValue = overallValue / 100f;
		// Overall value 75 gives 0.75, so the interval is 4 * 0.75 + 8 = 11 seconds; overall 0
		// gives 8.
		actionRevalidationTime = ( 4f * overallValue ) + 8f;
		actionRevalidationTimer = actionRevalidationTime;

		// Clearing the shared cache on each construction makes the next stage-section input read
		// the current map's length again.
		stageLengthInSceneValues = -1f;

		IsItPredefinedStrategy = isPredefinedStrategy;
	}

	public override void Setup()
	{
		base.Setup();

		IsStrategyExecutor = true;
	}

	public override void Reset()
	{
		base.Reset();

		actionRevalidationTimer = actionRevalidationTime;
	}

	public override void Update()
	{
		base.Update();

		// Multiplying by the fast-forward speed keeps the decision rate tied to simulated time
		// rather than real frames.
		actionRevalidationTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

		if(actionRevalidationTimer <= 0f)
		{
			// RevalidateAction resets the countdown itself, so no reset is needed here.
			RevalidateAction();
		}
		else if(Poi != null)
		{
			// Positive while the point of interest is still ahead along x, zero or negative once
			// reached or passed.
			float distanceToPoi = Poi.GetPosition().x - cyclist.Position.x;

			// Only an offensive cyclist that reaches its point of interest forces an early
			// decision. RevalidateAction reassigns Poi from AIManager, and the team is told only
			// after the new action is chosen.
			if(cyclist.IsOffensive() && distanceToPoi <= 0f)
			{
				Poi = null;
				actionRevalidationTimer = actionRevalidationTime;
				RevalidateAction( );
				
				cyclist.Team.StrategyExecutorCrossedPOI();
			}
		}
	}

	public override bool ActionFinished(CyclistActionType action)
	{
		// A player-controlled executor gets no AI decision; only the team is informed, and false
		// is returned.
		if(cyclist.IsPlayerCyclist)
		{
			cyclist.Team.StrategyExecutorActionFinished();
			return false;
		}
		else
		{
			if(!cyclist.IsDoingInfiniteAction())	//to prevent stack overflows
			{
				// Passing true makes TakeAction apply whatever action the network picks, instead
				// of keeping the current one.
				RevalidateAction( true );
				return true;
			}

			return false;
		}
	}

	public override void RevalidateAction( bool actionFinished = false )
	{
		// Resetting first means every trigger, whether timer, Poi crossing or finished action,
		// restarts the full interval.
		actionRevalidationTimer = actionRevalidationTime;
		
		base.RevalidateAction( actionFinished );
		
		// Poi and Rival must be refreshed before TakeAction, because many of the input helpers
		// read them.
		Poi = AIManager.GetPointOfInterest( Objective, cyclist );
		Rival = AIManager.GetRival( Objective, cyclist );


		TakeAction( actionFinished );
	}

	public Cyclist GetCyclist()
	{
		return cyclist;
	}

	public override CyclistExecutorStrategyHandler GetExecutorStrategyHandler()
	{
		return this;
	}



	/// <summary>
	/// Builds candidate actions from the group type and the current action, then drops any that are
	/// impossible or already running. The result can be empty.
	/// </summary>
	public static List<CyclistActionType> GetPossibleActions( Cyclist cyclist )
	{
		List<CyclistActionType> actionsList = new List<CyclistActionType>();
		
		CyclistActionType currentActionType = cyclist.State.GetActionType();

		//Recovering
		if(cyclist.Group.Type >= GroupType.PELOTON_BREAK)	//not in the peloton
		{
			// Relies on GroupType ordering: every type from PELOTON_BREAK upward is treated as a
			// non-peloton group.
			actionsList.Add(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP );
		}


		//Grouped
		if(cyclist.Group.Type == GroupType.PELOTON)
		{
			actionsList.Add(CyclistActionType.GROUP_MATCH_PACE );
		}

		if(cyclist.Group.Type == GroupType.PELOTON)
		{
			actionsList.Add(CyclistActionType.GROUP_REACH_FRONT );
		}

		if((cyclist.Group.Type != GroupType.PELOTON) && currentActionType != CyclistActionType.SPRINTING_CREATE_TRAIN && currentActionType != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN )
		{
			// Not offered while the cyclist is building or attacking with a sprint train.
			actionsList.Add(CyclistActionType.GROUP_SLIPSTREAM );
		}

		if(currentActionType != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN && currentActionType != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER && currentActionType != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER )
		{
			// Withheld while attacking with a train or helping someone else's train. If
			// CREATE_TRAIN is the current action, the filter drops it later.
			actionsList.Add(CyclistActionType.SPRINTING_CREATE_TRAIN );
		}

		if(currentActionType == CyclistActionType.SPRINTING_CREATE_TRAIN)
		{
			// Attacking with a train is offered only once a train is being built.
			actionsList.Add(CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN );
		}

		if(cyclist.Group.Type != GroupType.PELOTON && currentActionType != CyclistActionType.SPRINTING_CREATE_TRAIN && currentActionType != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN 
		   && currentActionType != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER && currentActionType != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER)
		{
			actionsList.Add(CyclistActionType.GROUP_SHARE_EFFORT );
		}

		if(currentActionType == CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN)
		{
			// Sprinting behind someone is offered only during a train attack.
			actionsList.Add(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
		}


		//Offensive
		if(cyclist.IsApproachingAGate())
		{
			//only way
			actionsList.Add(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE );
		}
		else
		{
			// Picks the first possible option in the order follow escape, try escape, then give
			// all. Near a gate that check is skipped and give all is the only option.
			if( CyclistState.IsPossible( cyclist, CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE) ) actionsList.Add(CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE );
			else if( CyclistState.IsPossible( cyclist, CyclistActionType.OFFENSIVE_TRY_ESCAPE) ) actionsList.Add(CyclistActionType.OFFENSIVE_TRY_ESCAPE );
			else actionsList.Add(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE );
		}
		

		//Filter
		actionsList = ExcludeNotPossibleActions( cyclist, actionsList );


		return actionsList;
	}

	static List<CyclistActionType> ExcludeNotPossibleActions( Cyclist cyclist, List<CyclistActionType> actionsList )
	{
		// Keeps the input order and removes any action that CyclistState rejects or that equals
		// the cyclist's current action.
		List<CyclistActionType> filteredActionsList = new List<CyclistActionType>();

		for(int a_action = 0; a_action < actionsList.Count; ++a_action)
		{
			if(CyclistState.IsPossible( cyclist, actionsList[ a_action ] ))
				if(cyclist.State.GetActionType() != actionsList[a_action])
					filteredActionsList.Add(actionsList[a_action]);
		}

		return filteredActionsList;
	}

	public void TakeAction(bool actionFinished)
	{
		if(cyclist.IsPlayerCyclist)	//just in case
			return;

		//strategy by data - neural network
		BasicNetworkContainer neuralNetwork = Objective.GetNeuralNetwork(cyclist.StrategyIsInStageBegining, cyclist.StrategyIsInPeloton);

		// The array holds every slot, but enabled inputs are packed from the front and the unused
		// tail stays 0. For example, a flag list [true, false, true] yields [v0, v2, 0].
		int arraySize = neuralNetwork.InputsList.Count;
		double[] inputValuesArray = new double[arraySize];

		//get the input values
		int inputInsertionCounter = 0;
		for(int a_input = 0; a_input < neuralNetwork.InputsList.Count; ++a_input)
		{
			bool inputIsValid = neuralNetwork.InputsList[ a_input ];

			if(inputIsValid)
			{
				// The feature is chosen by its original slot a_input, not by its packed position.
				inputValuesArray[ inputInsertionCounter ] = GetInputValue( a_input, neuralNetwork.IsForStageBegining, neuralNetwork.IsForPeloton );
				inputInsertionCounter++;
			}
		}

		double[] outputResults = new double[Globals.AI_NN_OUTPUT_COUNT];
		neuralNetwork.BasicNetwork.Compute( inputValuesArray, outputResults );

		for(int a_output = 0; a_output < outputResults.Length; ++a_output)
		{
			// Negative outputs are clamped to 0, so they can never be sampled.
			outputResults[ a_output ] = outputResults[ a_output ] < 0 ? 0 : outputResults[ a_output ];
		}

		// If the clamped outputs sum to 0.1 or less, index 0 is kept, which maps to
		// RECOVER_TRY_TO_FINISH_THE_STAGE.
		int finalChosenAction = 0;
		double resultsSum = outputResults.Sum();
		if(resultsSum > 0.1)
		{
			for(int a_output = 0; a_output < outputResults.Length; ++a_output)
			{
				// Normalising makes the outputs sum to 1, so they can serve as probabilities.
				outputResults[ a_output ] /= resultsSum;
			}

			//chose the action
			double chanceRoll = UnityEngine.Random.value;
			double cumulativeOutputValue = 0.0;

			// Roulette-wheel pick. Outputs [0.2, -0.1, 0.6] become [0.25, 0, 0.75]. A roll of 0.5
			// passes the cumulative values 0.25 and 0.25, stops at 1.0, and chooses index 2.
			for(int a_output = 0; a_output < outputResults.Length; ++a_output)
			{
				cumulativeOutputValue += outputResults[ a_output ];
				if(chanceRoll <= cumulativeOutputValue)
				{
					finalChosenAction = a_output;
					break;
				}
			}
		}

		CyclistActionType actionTypeFromOutput = GetActionFromOutputIndex( finalChosenAction );
		
		// The pick replaces the current action only when that action finished, runs indefinitely,
		// or when the pick is an all-out attack. Otherwise the network's choice is discarded.
		if(actionFinished || 
		   cyclist.IsDoingInfiniteAction() || 
		   actionTypeFromOutput == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
		{			
			CyclistState.MakeAction( cyclist, actionTypeFromOutput );
		}
	}

	/// <summary>
	/// Maps a network input slot to its feature value. The slot numbers must match the order the
	/// network was built with and the labels in GetInputValueName.
	/// </summary>
	public float GetInputValue(int inputType, bool stageBegining, bool peloton)
	{
		switch(inputType)
		{
			case 0:
			{
				return GetStageSectionInputValue( stageBegining );
			}
			case 1:
			{
				return GetEnergyInputValue();
			}
			case 2:
			{
				return GetCyclistPositionRegardingGroupsInputValue( peloton );
			}
			case 3:
			{
				return GetEveryoneDoingMakeNoEffortInputValue();
			}
			case 4:
			{
				return GetDistanceToFirstGroupInputValue();
			}
			case 5:
			{
				return GetDistanceToBackGroupInputValue();
			}
			case 6:
			{
				return GetDistanceToPelotonInputValue();
			}
			case 7:
			{
				return GetTeammatesCanHelpInputValue();
			}
			case 8:
			{
				return GetGateOrFinishIsInAttackRangeInputValue();
			}
			case 9:
			{
				return GetGateIsFinishInputValue();
			}
			case 10:
			{
				return GetGateOrFinishDistanceInputValue();
			}
			case 11:
			{
				return GetGateOrFinishInterestLevelInputValue( cyclist.PrefersMountainPoints );
			}
			case 12:
			{
				return GetImmediateRivalIsAtackingInputValue();
			}
			case 13:
			{
				return GetRivalDistanceInputValue();
			}
			case 14:
			{
				return GetRivalCurrentActionInputValue();
			}
			case 15:
			{
				return GetRivalCurrentTradeoffInputValue();
			}
		}


		// Slots outside 0 to 15 feed 0.
		return 0f;
	}

	/// <summary>
	/// Debug label for each input slot. Slot 3's label describes what
	/// GetEveryoneDoingMakeNoEffortInputValue actually checks, which is slipstreaming.
	/// </summary>
	string GetInputValueName( int inputType )
	{
		switch(inputType)
		{
			case 0:
			{
				return "StageSection";
			}
			case 1:
			{
				return "Energy";
			}
			case 2:
			{
				return "CyclistPositionRegardingGroups";
			}
			case 3:
			{
				return "EveryoneDoingSlipstreaming";
			}
			case 4:
			{
				return "DistanceToGroup - First";
			}
			case 5:
			{
				return "DistanceToGroup - Back";
			}
			case 6:
			{
				return "DistanceToGroup - Peloton";
			}
			case 7:
			{
				return "TeammatesCanHelp";
			}
			case 8:
			{
				return "GateOrFinish - IsInAttackRange";
			}
			case 9:
			{
				return "GateOrFinish - IsFinish";
			}
			case 10:
			{
				return "GateOrFinish - Distance";
			}
			case 11:
			{
				return "GateOrFinish - InterestLevel";
			}
			case 12:
			{
				return "Rival - IsAttacking";
			}
			case 13:
			{
				return "Rival - Distance";
			}
			case 14:
			{
				return "Rival - CurrentAction";
			}
			case 15:
			{
				return "Rival - CurrentTradeoff";
			}
		}

		return "ERROR";
	}

	string GetAdditionalInputValueData( int inputType )
	{
		string additionalDataText = string.Empty;

		// Inputs listed in Globals.IGNORED_INPUTS_TO_CHECK_POSSIBLE_ACTIONS_FOR_PLAYER get a red
		// marker in the rich-text label.
		if( Globals.IGNORED_INPUTS_TO_CHECK_POSSIBLE_ACTIONS_FOR_PLAYER.Contains( inputType ) )
			additionalDataText += "<color=#ff0000>(!!)</color> ";
		
		switch(inputType)
		{
			case 0:
			{
				// Shows the stage progress as a percentage of the map length.
				additionalDataText += "<color=#ffff00>(" + ( cyclist.Position.x / GameplayController.Instance.Map.LengthInSceneValue * 100f ).ToString( "0.0" ) + "%)</color>";
				break;
			}
			case 1:
			{
				additionalDataText += "<color=#ffff00>(" + ( ( cyclist.VirtualEnergy / Globals.CYCLIST_MAX_ENERGY ) * 100f ).ToString( "0.0" ) + "%)</color>";
				break;
			}
			case 2:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 3:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 4:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 5:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 6:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 7:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 8:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 9:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 10:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 11:
			{
				// Shows the point of interest's kind and how many kilometres ahead it lies, or
				// "---" when there is none.
				additionalDataText += "\n\t<color=#ffff00>(POI: " + ( Poi != null ? ( Poi.IsFinishingLine() ? "Finish Line" : Poi.Data.StaticData.Type.ToString().ToLower() ) + " - " + ( ( Poi.Position.x - cyclist.Position.x ) / GameplayController.Instance.Map.OneKmOfStageInSceneValues ).ToString( "0.0" ) + " km" : "---" ) + ")</color>";
				break;
			}
			case 12:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 13:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 14:
			{
				additionalDataText += string.Empty;
				break;
			}
			case 15:
			{
				// Shows the rival's name, team id (or P for player and multiplayer teams), type,
				// player or NPC flag, 1-based main ranking and 1-based index in the cyclist list.
				additionalDataText += "\n\t<color=#ffff00>(" + ( Rival != null ? Rival.Data.Name + " T#" + ( Rival.Team.Data.IsPlayerTeam || Rival.Team.Data.IsMultiplayer ? "P" : Rival.Team.Data.StaticData.TeamId.ToString() ) + " - " + Rival.Data.StaticData.Type.ToString().ToLower() + " " + ( Rival.IsPlayerCyclist ? "(P)" : "(NPC)" ) + " T#" + ( Singleton<StatisticsHelper>.Instance.GetMainRankingIndex( Rival ) + 1 ).ToString() + " - I#" + ( GameplayController.Instance.Cyclists.IndexOf( Rival ) + 1 ).ToString() : "---" ) + ")</color>";
				break;
			}
		}

		return additionalDataText;
	}


	/// <summary>
	/// Beginning-phase networks get progress / 0.66, so 33% of the stage gives 0.5. Later networks
	/// get (progress - 0.66) / 0.33, so 83% gives about 0.52. Neither value is clamped.
	/// </summary>
	float GetStageSectionInputValue(bool beginingPart)
	{
		if(stageLengthInSceneValues > 0f)
		{}
		else
		{
			// Read only while the cache is not positive, then reused by every instance.
			stageLengthInSceneValues = GameplayController.Instance.Map.LengthInSceneValue;
		}

		if(beginingPart)
			return ( cyclist.Position.x / stageLengthInSceneValues ) / 0.66f;
		else
			return ( ( cyclist.Position.x / stageLengthInSceneValues ) - 0.66f ) / 0.33f;
	}

	float GetEnergyInputValue()
	{
		// Energy as a fraction of Globals.CYCLIST_MAX_ENERGY.
		return cyclist.VirtualEnergy / Globals.CYCLIST_MAX_ENERGY;
	}

	float GetCyclistPositionRegardingGroupsInputValue(bool peloton)
	{
		if(peloton)
		{
			// For peloton networks: a solo escapee gives 1, a member of a larger escape gives 0.5,
			// and anyone else gives 0.
			if(cyclist.Group.Type == GroupType.ECHAPE && cyclist.Group.Cyclists.Count == 1)
				return 1f;
			else if(cyclist.Group.Type == GroupType.ECHAPE)
				return 0.5f;
			else
				return 0f;
		}
		else
		{
			if(cyclist.Group.Type == GroupType.PELOTON)
			{
				float myPosition = cyclist.Position.x;
				float frontLine = cyclist.Group.GroupEnding;

				// The span from GroupEnding to GroupBegining. With an ending of 100 and a
				// beginning of 140, the midpoint is 120, so a cyclist at 130 yields 1.
				float groupLengthInSceneValues = cyclist.Group.GroupBegining - frontLine;

				if(myPosition > ( frontLine + ( groupLengthInSceneValues / 2f ) ))
					return 1f;
			}

			// In the peloton but not past the midpoint gives 0.5; outside the peloton gives 0.
			if(cyclist.Group.Type == GroupType.PELOTON)
				return 0.5f;
			else
				return 0f;
		}
	}

	float GetEveryoneDoingMakeNoEffortInputValue()
	{
		// Only non-peloton groups can score 1. A cyclist alone in such a group also scores 1,
		// since the loop then finds no one to fail the check.
		if(cyclist.Group.Type >= GroupType.PELOTON_BREAK)
		{
			for(int a_cyclist = 0; a_cyclist < cyclist.Group.Cyclists.Count; ++a_cyclist)
			{
				Cyclist cyclistToCheck = cyclist.Group.Cyclists[ a_cyclist ];
				if(cyclistToCheck != cyclist)
				{
					// A single groupmate doing anything other than slipstreaming drops the value
					// to 0.
					if(cyclistToCheck.State.GetActionType() != CyclistActionType.GROUP_SLIPSTREAM)
					{
						return 0f;
					}
				}
			}

			return 1f;
		}
		
		return 0f;
	}

	float GetDistanceToFirstGroupInputValue()
	{
		//Get groups
		Group firstGroup = GameplayController.Instance.Groups[0];
		
		// Groups[0] is taken as the leading group.
		if(cyclist.Group == firstGroup)	//already in first group
			return 0f;

		// Both intermediate times are read at the same tile, the one this cyclist's group is
		// currently timing, so the two values are comparable.
		int tileToCalculateIntermediateTime = cyclist.Group.CurrentTileCalculatingIntermediateTimes;
		float firstGroupIntermediateTime = firstGroup.GetIntermediateTime( tileToCalculateIntermediateTime );
		float myGroupIntermediateTime = cyclist.Group.GetIntermediateTime( tileToCalculateIntermediateTime );
		float intermediateTimeDifference = myGroupIntermediateTime - firstGroupIntermediateTime;
		
		// Scaled by the stage's time parameter before bucketing. A raw gap of 50 with a parameter
		// of 1.5 becomes 75, which returns 0.75.
		intermediateTimeDifference *= GameplayController.Instance.Map.EtapeData.StaticData.TimeSpaceContinuumCurvatureParam;
		
		if(intermediateTimeDifference > 120f)
		{
			return 1f;
		}
		else if(intermediateTimeDifference > 60f)
		{
			return .75f;
		}
		else if(intermediateTimeDifference > 30f)
		{
			return .5f;
		}

		return .25f;
	}

	float GetDistanceToBackGroupInputValue()
	{
		// The back group is the next group after ours in the list whose type is PELOTON_BREAK or
		// later.
		int indexOfCyclistGroup = GameplayController.Instance.Groups.IndexOf( cyclist.Group );
		
		Group backGroup = null;
		
		if(indexOfCyclistGroup >= 0)
		{
			for(int a_group = indexOfCyclistGroup + 1; a_group < GameplayController.Instance.Groups.Count; ++a_group)
			{
				if(GameplayController.Instance.Groups[ a_group ].Type >= GroupType.PELOTON_BREAK)
				{
					backGroup = GameplayController.Instance.Groups[ a_group ];
					break;
				}
			}
		}
		
		if(backGroup != null)
		{
			int tileToCalculateIntermediateTime = backGroup.CurrentTileCalculatingIntermediateTimes;
			float behindGroupIntermediateTime = backGroup.GetIntermediateTime( tileToCalculateIntermediateTime );
			float myGroupIntermediateTime = cyclist.Group.GetIntermediateTime( tileToCalculateIntermediateTime );
			// Positive when the group behind trails us. The buckets give 0.75 above 120, 0.5 above
			// 60, 0.25 above 30, and 0 otherwise.
			float intermediateTimeDifference = behindGroupIntermediateTime - myGroupIntermediateTime;
			
			intermediateTimeDifference *= GameplayController.Instance.Map.EtapeData.StaticData.TimeSpaceContinuumCurvatureParam;
			
			if(intermediateTimeDifference > 120f)
			{
				return 0.75f;
			}
			else if(intermediateTimeDifference > 60f)
			{
				return 0.5f;
			}
			else if(intermediateTimeDifference > 30f)
			{
				return .25f;
			}

			return 0f;
		}
		
		// No qualifying group behind, or our own group missing from the list, yields 1.
		return 1f;
	}

	float GetDistanceToPelotonInputValue()
	{
		Group peloton = GameplayController.Instance.Peloton;
		
		// Being the peloton itself gives 0.25, and a smaller GroupBegining than the peloton's
		// returns 0.
		if(cyclist.Group == peloton)	//we are the peloton
			return 0.25f;
		
		if(cyclist.Group.GroupBegining < peloton.GroupBegining)	//we are ahead of the peloton
			return 0f;
		
		// Once the check above has passed, our GroupBegining is not below the peloton's, so the
		// peloton's current tile is the one used here.
		int tileToCalculateIntermediateTime = peloton.GroupBegining > cyclist.Group.GroupBegining ? cyclist.Group.CurrentTileCalculatingIntermediateTimes : peloton.CurrentTileCalculatingIntermediateTimes;
		float pelotonIntermediateTime = peloton.GetIntermediateTime( tileToCalculateIntermediateTime );
		float myGroupIntermediateTime = cyclist.Group.GetIntermediateTime( tileToCalculateIntermediateTime );
		float intermediateTimeDifference = myGroupIntermediateTime - pelotonIntermediateTime;
		
		intermediateTimeDifference *= GameplayController.Instance.Map.EtapeData.StaticData.TimeSpaceContinuumCurvatureParam;
		
		// Our intermediate time more than 60 below the peloton's gives 1, more than 30 below gives
		// 0.75, and anything else gives 0.5.
		if(intermediateTimeDifference < -60f)
		{
			return 1f;
		}
		else if(intermediateTimeDifference < -30f)
		{
			return 0.75f;
		}
		
		return 0.5f;
	}

	float GetTeammatesCanHelpInputValue()
	{
		for(int a_cyclist = 0; a_cyclist < cyclist.Team.Cyclists.Count; ++a_cyclist)
		{
			Cyclist cyclistWithFlowState = cyclist.Team.Cyclists[ a_cyclist ];
			// The first other teammate in the same group with at least a quarter of our energy
			// returns 1. With our energy at 80, a teammate with 20 qualifies.
			if(cyclistWithFlowState != cyclist && cyclistWithFlowState.Group == cyclist.Group && cyclistWithFlowState.VirtualEnergy >= cyclist.VirtualEnergy * .25f)
			{
				return 1f;
			}
		}
		
		return 0f;
	}

	float GetGateOrFinishIsInAttackRangeInputValue()
	{
		// True when the point of interest is closer than the tile distance for 200 metres. Because
		// the test is a plain less-than, a point already passed also counts.
		if(Poi != null && Poi.GetPosition().x - cyclist.Position.x < GameplayController.Instance.Map.GetTileDistance( 200 ) )	//200 meters
		{
			return 1f;
		}
		
		return 0f;
	}

	float GetGateIsFinishInputValue()
	{
		// 1 only for a point of interest whose static data marks it as the finish line.
		if(Poi != null && Poi is Gate && Poi.Data.StaticData.IsFinishLine )
		{
			return 1f;
		}
		
		return 0f;
	}

	float GetGateOrFinishDistanceInputValue()
	{
		if(Poi != null)
		{
			float distance = Poi.Position.x - cyclist.Position.x;
			if(distance < 0f)	//shouldn't happen
				return 0f;

			// Converts the gap to road tiles and divides by 300, clamped to 0..1. For example, 150
			// tiles gives 0.5. With no point of interest the value is 1.
			int tiles = GameplayController.Instance.Map.GetRoadTile( distance );
			float maxTileRange = 300f;
			float value = tiles / maxTileRange;
			return Mathf.Min( 1f, Mathf.Max( 0f, value ) );
		}

		return 1f;
	}

	float GetGateOrFinishInterestLevelInputValue(bool preferMountainPoints)
	{
		if(Poi != null)
		{
			// The objective is read through cyclist.ExecutorStrategy rather than this handler's
			// Objective. Win objectives always give 1 when a point of interest exists, and
			// unlisted objective types give 0.
			switch(cyclist.ExecutorStrategy.Objective.Type)
			{
				case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
				case CyclistAIObjectiveType.WIN_BY_ESCAPE:
				{
					return 1f;
				}
				case CyclistAIObjectiveType.FOCUS_ON_POINTS:
				{
					if(preferMountainPoints)
						return GetInterestLevelForGate( cyclist, JerseyType.MOUNTAIN_RANKING_JERSEY );
					else
						return GetInterestLevelForGate( cyclist, JerseyType.SPRINT_RANKING_JERSEY );
				}
			}
		}

		return 0f;
	}

	private static float GetInterestLevelForGate(Cyclist cyclistToCheck, JerseyType rankingType)
	{
		// Reads the point of interest from the given cyclist's executor strategy, not from this
		// handler.
		Gate poi = cyclistToCheck.ExecutorStrategy != null ? cyclistToCheck.ExecutorStrategy.Poi : null;

		if(poi != null && poi.Data.IsValid())
		{
			int pointsForRankingType = 0;
			if(rankingType == JerseyType.SPRINT_RANKING_JERSEY)
			{
				// Points still on offer depend on how many riders are already in the gate's
				// ranking.
				pointsForRankingType = StatisticsHelper.SprintPointForGate( GameplayController.Instance.Map.EtapeData.StaticData, poi.Data.StaticData, poi.Data.Ranking.Count, GameplayController.Instance.CompetitionRawType );
			}
			else if(rankingType == JerseyType.MOUNTAIN_RANKING_JERSEY)
			{
				pointsForRankingType = StatisticsHelper.MountainPointForGate( GameplayController.Instance.Map.EtapeData.StaticData, poi.Data.StaticData, poi.Data.Ranking.Count, GameplayController.Instance.CompetitionRawType );
			}

			// Capping at 1 makes the value 1 whenever at least one point is available: 3 points
			// gives 1, and 0 points gives 0.
			return Mathf.Min( pointsForRankingType, 1f );
		}

		return 0f;
	}

	float GetImmediateRivalIsAtackingInputValue()
	{
		// The rival counts as attacking when it is offensive and either shares our group or is
		// ahead along x.
		if(Rival != null && Rival.IsOffensive() && (Rival.Group == cyclist.Group || Rival.Position.x > cyclist.Position.x))
		{
			return 1f;
		}
		
		return 0f;
	}

	float GetRivalDistanceInputValue()
	{
		if(Rival != null)
		{
			int myGroupIndex = GameplayController.Instance.Groups.IndexOf( cyclist.Group );
			int rivalGroupIndex = GameplayController.Instance.Groups.IndexOf( Rival.Group );
			// A negative value means the rival's group comes earlier in the list, which is further
			// toward Groups[0]. For example, our index 3 and the rival's index 1 give -2, which
			// returns 1.
			int groupIndexDifference = rivalGroupIndex - myGroupIndex;

			if( groupIndexDifference <= -2 )
			{
				return 1f;
			}
			else if( groupIndexDifference == -1 )
			{
				return 0.75f;
			}
			else if( groupIndexDifference == 0 )
			{
				return 0.5f;
			}
			else if( groupIndexDifference == 1 )
			{
				return 0.25f;
			}
		}

		// A rival two or more groups behind, or no rival at all, gives 0.
		return 0f;
	}

	/// <summary>
	/// Grades the rival's current action from 1 for recovering down to 0 for all-out efforts.
	/// </summary>
	float GetRivalCurrentActionInputValue()
	{
		if(Rival != null)
		{
			CyclistActionType currentActionType = Rival.State.GetActionType();

			switch( currentActionType )
			{
				case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
				case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
				{
					return 1f;
				}
				case CyclistActionType.GROUP_MATCH_PACE:
				case CyclistActionType.GROUP_SLIPSTREAM:
				{
					return .75f;
				}
				case CyclistActionType.GROUP_REACH_FRONT:
				case CyclistActionType.GROUP_SHARE_EFFORT:
				case CyclistActionType.SPRINTING_CREATE_TRAIN:
				case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
				{
					return .5f;
				}
				case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
				case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
				case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
				case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
				{
					return .25f;
				}
				case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
				case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
				case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
				{
					return 0f;
				}
			}
		}

		// No rival, or an action not listed above, counts as 1.
		return 1f;
	}
	
	float GetRivalCurrentTradeoffInputValue()
	{
		return 1f;
	}

	/// <summary>
	/// Decodes a network output slot into an action. The slot order must match the network's output
	/// layout.
	/// </summary>
	CyclistActionType GetActionFromOutputIndex( int outputIndex )
	{
		switch(outputIndex)
		{
			case 0:		return CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
			case 1:		return CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
			case 2:		return CyclistActionType.GROUP_MATCH_PACE;
			case 3:		return CyclistActionType.GROUP_REACH_FRONT;
			case 4:		return CyclistActionType.GROUP_SHARE_EFFORT;
			case 5:		return CyclistActionType.GROUP_SLIPSTREAM;
			case 6:		return CyclistActionType.SPRINTING_CREATE_TRAIN;
			case 7:		return CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;
			case 8:		return CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE;
			case 9:		return CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE;
			case 10:	return CyclistActionType.OFFENSIVE_TRY_ESCAPE;
			case 11:	return CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
		}

		// Out-of-range indices fall back to RECOVER_TRY_TO_FINISH_THE_STAGE, the same action used
		// when no output wins.
		return CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
	}
}
