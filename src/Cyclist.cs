/*
 * Game-side cyclist component that owns eight handler objects (physics, animation, state, ranking,
 * condition, sounds, strategy and morale) and exposes most of their values through forwarding
 * properties. Awake builds the handlers. Start sets the bike influence values, runs each handler's
 * Setup and then Reset, and only then sets Initialized so that UpdateCyclist and LateUpdateCyclist
 * start driving the handlers. Those two methods are not Unity messages, so another object has to
 * call them each frame. They stop while the game is paused or once the cyclist has finished, and
 * after that Update runs the physics handler's finished-state update instead. At stage end the
 * virtual energy, time and points are copied back into Data.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Cyclist : MonoBehaviour
{
	/// <summary>
	/// Created in Awake and set up in Start. AssignStrategyHandler can later replace the strategy
	/// handler, so its concrete type can change during a stage.
	/// </summary>
	protected CyclistStrategyHandler cyclistStrategyHandler;
	protected CyclistStateHandler cyclistStateHandler;
	protected CyclistRankingDataHandler cyclistRankingDataHandler;
	protected CyclistPhysicsHandler cyclistPhysicsHandler;
	protected CyclistConditionHandler cyclistConditionHandler;
	protected CyclistAnimationHandler cyclistAnimationHandler;
	protected CyclistSoundsHandler cyclistSoundsHandler;
	protected CyclistMoraleHandler cyclistMoraleHandler;
	/// <summary>
	/// Set at the end of Start. UpdateCyclist and LateUpdateCyclist do nothing until it is true.
	/// </summary>
	protected bool Initialized;

	public bool Finished { get; set; }
	public bool IsPlayerCyclist { get; protected set; }
	public bool IsFake;
	public int AssignedId { get; protected set; }

	public void SetAssignedId(int id)
	{
		AssignedId = id;
	}

	public Team Team;

	private CyclistData _data;
	public CyclistData Data { 
		get{ return _data; } 
		// Setting Data re-seeds the condition and ranking handlers if they already exist. Before
		// Awake they are null, and the Reset call in Start applies the data instead.
		set{
			_data = value;
			if (cyclistConditionHandler != null)
				cyclistConditionHandler.Reset(_data);

			if (cyclistRankingDataHandler != null)
				cyclistRankingDataHandler.Reset(_data);
		}
	}

	public float ForceCurrentlyBeingApplied { get { return cyclistPhysicsHandler.ForceVectorMagnitudeCache; } }
	public float ForwardVelocity { get { return cyclistPhysicsHandler.ForwardVelocity; } }

	public int RoadLane { get { return cyclistPhysicsHandler.CurrentRoadLane; } }
	public int TargetLane {
		get{ return cyclistPhysicsHandler.TargetLane; }
		set{ cyclistPhysicsHandler.TargetLane = value; }
	}

	/// <summary>
	/// These backing values are used only while the condition or ranking handler is null, for
	/// example before Awake has run.
	/// </summary>
	private float fakeVirtualEnergy;

	private float fakeCyclistVirtualTotalTime;
	private int fakeCyclistVirtualSprintPoints;
	private int fakeCyclistVirtualMountainPoints;

	public float BikeWeight;

	public Transform TransformCache;

	/// <summary>
	/// Multipliers written by SetupBikeData during Start; they stay at 1 until then.
	/// </summary>
	public float BikeFlatEffectInfluenceCache = 1;
	public float BikeMountainEffectInfluenceCache = 1;
	public float BikeFinishingEffectInfluenceCache = 1;

	public Vector2 Position
	{
		get{ return cyclistPhysicsHandler.Position; }
		set{ cyclistPhysicsHandler.Position = value; }
	}
	public Group Group
	{
		get{ return cyclistPhysicsHandler.Group; }
		set { cyclistPhysicsHandler.Group = value; }
	}
	public GroupPositioning GroupPositioning
	{
		// Asks the current group for this cyclist's placing, so Group must already be set on the
		// physics handler.
		get{ return cyclistPhysicsHandler.Group.PositioningForCyclist(this); }
	}
	public CyclistExecutorStrategyHandler ExecutorStrategy { get { return cyclistStrategyHandler.GetExecutorStrategyHandler(); } }
	public bool StrategyIsInPeloton { get { return cyclistStrategyHandler.IsInPeloton(); } }
	public bool StrategyIsInStageBegining { get { return cyclistStrategyHandler.IsInStageBegining(); } }

	public CyclistState State
	{
		get{ return cyclistStateHandler.State; }
		set{ cyclistStateHandler.State = value; }
	}
	public List<Cyclist> RegroupingTeammates
	{
		get{ return cyclistStateHandler.RegroupingTeammates; }
		set{ cyclistStateHandler.RegroupingTeammates = value; }
	}

	/// <summary>
	/// True while the state handler's return-to-peloton timer is still above zero.
	/// </summary>
	public bool RecentlyReturnedToPeloton { get { return cyclistStateHandler.JustReturnedToPelotonTimer > 0; } }

	/// <summary>
	/// Reads and writes go to the condition handler when it exists and to fakeVirtualEnergy
	/// otherwise, so a value set before the handler exists is still kept.
	/// </summary>
	public float VirtualEnergy { get { return cyclistConditionHandler != null ? cyclistConditionHandler.VirtualEnergy : fakeVirtualEnergy; } set { if (cyclistConditionHandler != null) cyclistConditionHandler.VirtualEnergy = value; else fakeVirtualEnergy = value; } }
	public float MaxPossibleForce { get { return cyclistConditionHandler.MaxPossibleForce; } }
	public float Heartbeat { get { return cyclistConditionHandler.Heartbeat; } set { cyclistConditionHandler.Heartbeat = value; } }
	public bool PassedRestockZone { get { return cyclistConditionHandler.PassedRestockZone; } }
	public float WaterSupply { get { return cyclistConditionHandler.WaterSupply; } set { cyclistConditionHandler.WaterSupply = value; } }
	public int WaterBottleCount { get { return cyclistConditionHandler.WaterBottleCount; } set { cyclistConditionHandler.WaterBottleCount = value; } }
	public int ConsumableGelCount { get { return cyclistConditionHandler.ConsumableGelCount; } set { cyclistConditionHandler.ConsumableGelCount = value; } }
	public float WaterBottleDrinkingTimer { get { return cyclistConditionHandler.WaterBottleDrinkingTimer; } set { cyclistConditionHandler.WaterBottleDrinkingTimer = value; } }
	public float ConsumableGelEatingTimer { get { return cyclistConditionHandler.ConsumableGelEatingTimer; } set { cyclistConditionHandler.ConsumableGelEatingTimer = value; } }
	public float WaterBottleRequestCooldownTimer { get { return cyclistConditionHandler.WaterBottleRequestCooldownTimer; } set { cyclistConditionHandler.WaterBottleRequestCooldownTimer = value; } }
	public float ConsumableGelRequestCooldownTimer { get { return cyclistConditionHandler.ConsumableGelRequestCooldownTimer; } set { cyclistConditionHandler.ConsumableGelRequestCooldownTimer = value; } }
	public float ConsumedEnergyLastUpdate { get { return cyclistConditionHandler.GetConsumedEnergyLastUpdate(); } }

	/// <summary>
	/// Like VirtualEnergy, this property and the two point properties fall back to local fields
	/// when the ranking handler is null. The ranking properties below have no such fallback.
	/// </summary>
	public float VirtualTotalTime { get { return cyclistRankingDataHandler != null ? cyclistRankingDataHandler.VirtualTotalTime : fakeCyclistVirtualTotalTime; } set { if (cyclistRankingDataHandler != null) cyclistRankingDataHandler.VirtualTotalTime = value; else fakeCyclistVirtualTotalTime = value; } }

	public int VirtualSprintPoints { get { return cyclistRankingDataHandler != null ? cyclistRankingDataHandler.VirtualSprintPoints : fakeCyclistVirtualSprintPoints; } set { if (cyclistRankingDataHandler != null) cyclistRankingDataHandler.VirtualSprintPoints = value; else fakeCyclistVirtualSprintPoints = value; } }
	public int VirtualMountainPoints { get { return cyclistRankingDataHandler != null ? cyclistRankingDataHandler.VirtualMountainPoints : fakeCyclistVirtualMountainPoints; } set { if (cyclistRankingDataHandler != null) cyclistRankingDataHandler.VirtualMountainPoints = value; else fakeCyclistVirtualMountainPoints = value; } }

	public int VirtualLaVueltaCombinedRankingPoints { get { return cyclistRankingDataHandler.VirtualLaVueltaCombinedRankingPoints; } set { cyclistRankingDataHandler.VirtualLaVueltaCombinedRankingPoints = value; } }
	public int VirtualTimeRankingPosition { get { return cyclistRankingDataHandler.VirtualTimeRankingPosition; } set { cyclistRankingDataHandler.VirtualTimeRankingPosition = value; } }
	public int VirtualMountainRankingPosition { get { return cyclistRankingDataHandler.VirtualMountainRankingPosition; } set { cyclistRankingDataHandler.VirtualMountainRankingPosition = value; } }
	public int VirtualSprintRankingPosition { get { return cyclistRankingDataHandler.VirtualSprintRankingPosition; } set { cyclistRankingDataHandler.VirtualSprintRankingPosition = value; } }
	public int VirtualAdditionalRankingPosition { get { return cyclistRankingDataHandler.VirtualAdditionalRankingPosition; } set { cyclistRankingDataHandler.VirtualAdditionalRankingPosition = value; } }

	public bool HadTimeRankingJersey
	{
		get{ return cyclistRankingDataHandler.HadTimeRankingJersey; }
		set{ cyclistRankingDataHandler.HadTimeRankingJersey = value; }
	}
	public bool HadSprintRankingJersey
	{
		get{ return cyclistRankingDataHandler.HadSprintRankingJersey; }
		set{ cyclistRankingDataHandler.HadSprintRankingJersey = value; }
	}
	public bool HadMountainRankingJersey
	{
		get{ return cyclistRankingDataHandler.HadMountainRankingJersey; }
		set{ cyclistRankingDataHandler.HadMountainRankingJersey = value; }
	}
	public bool HadAdditionalRankingJersey
	{
		get{ return cyclistRankingDataHandler.HadAdditionalRankingJersey; }
		set{ cyclistRankingDataHandler.HadAdditionalRankingJersey = value; }
	}

	public bool PrefersMountainPoints { get { return cyclistRankingDataHandler.PrefersMountainPoints; } }

	public bool IsVisibleOnScreen { get { return cyclistAnimationHandler.IsVisible(); } }

	public void ShowNameLabel(bool show) { cyclistAnimationHandler.NameLabelsParent.SetActive(show); }
	public bool IsNameLabelVisible() { return cyclistAnimationHandler.NameLabelsParent.activeSelf; }
	public TextMesh NameLabel { get { return cyclistAnimationHandler.NameLabel; } }
	public TextMesh NameLabelShadow { get { return cyclistAnimationHandler.NameShadowLabel; } }
	public CyclistAnimationMain AnimationMain { get { return cyclistAnimationHandler.AnimationMain; } set { cyclistAnimationHandler.AnimationMain = value; } }
	public Renderer AnimationMainRenderer { get { return cyclistAnimationHandler.AnimationMainRendererComponent; } }
	public Renderer AnimationJerseyRenderer { get { return cyclistAnimationHandler.AnimationJerseyRendererComponent; } }
	public CyclistAnimationJersey AnimationJersey { get { return cyclistAnimationHandler.AnimationJersey; } set { cyclistAnimationHandler.AnimationJersey = value; } }
	public Shader Shader { get { return cyclistAnimationHandler.Shader; } set { cyclistAnimationHandler.Shader = value; } }
	public GameObject NameLabelsParent { get { return cyclistAnimationHandler.NameLabelsParent; } set { cyclistAnimationHandler.NameLabelsParent = value; } }
	public SpriteRenderer SelectionIndicator { get { return cyclistAnimationHandler.SelectionIndicator; } set { cyclistAnimationHandler.SelectionIndicator = value; } }

	/// <summary>
	/// Both morale readings return 0 when there is no morale handler.
	/// </summary>
	public int MoralePoints { get { return cyclistMoraleHandler != null ? cyclistMoraleHandler.MoralePoints : 0; } }
	public float MoralePointsPercentage { get { return cyclistMoraleHandler != null ? cyclistMoraleHandler.GetMoralePointsPercentage() : 0; } }

	/// <summary>
	/// Builds every handler with this cyclist as owner. The strategy handler comes from
	/// AssignStrategyHandler with no objective, which gives the plain handler to a player or
	/// tutorial cyclist and a generic teammate handler otherwise. Subclasses must set
	/// IsPlayerCyclist before calling this method, or that choice is wrong.
	/// </summary>
	protected virtual void Awake()
	{
		cyclistPhysicsHandler = new CyclistPhysicsHandler(this);
		cyclistAnimationHandler = new CyclistAnimationHandler(this);
		cyclistStateHandler = new CyclistStateHandler(this);
		cyclistRankingDataHandler = new CyclistRankingDataHandler(this);
		cyclistConditionHandler = new CyclistConditionHandler(this);
		cyclistSoundsHandler = new CyclistSoundsHandler(this);
		AssignStrategyHandler(false, null, null, null, null, false);
		cyclistMoraleHandler = new CyclistMoraleHandler(this);

		TransformCache = transform;
	}

	/// <summary>
	/// Runs SetupBikeData first, then each handler's Setup in a fixed order, then Reset so the
	/// handlers start from the current Data. Only after all of that is the cyclist marked
	/// Initialized.
	/// </summary>
	protected virtual void Start()
	{
		SetupBikeData ();

		cyclistPhysicsHandler.Setup();
		cyclistAnimationHandler.Setup();
		cyclistStateHandler.Setup();
		cyclistRankingDataHandler.Setup();
		cyclistConditionHandler.Setup();
		cyclistSoundsHandler.Setup();
		cyclistStrategyHandler.Setup();
		cyclistMoraleHandler.Setup();

		Reset();

		Initialized = true;
	}

	/// <summary>
	/// Unity's per-frame hook handles only the finished case; the normal simulation runs through
	/// UpdateCyclist.
	/// </summary>
	protected virtual void Update()
	{
		if (Finished)
			cyclistPhysicsHandler.UpdateWhenFinished();
	}

	/// <summary>
	/// Returns every handler to its start values, passing _data to the ranking and condition
	/// handlers, and clears Finished so UpdateCyclist runs again.
	/// </summary>
	public virtual void Reset()
	{
		cyclistPhysicsHandler.Reset();
		cyclistAnimationHandler.Reset();
		cyclistStateHandler.Reset();
		cyclistRankingDataHandler.Reset(_data);
		cyclistConditionHandler.Reset(_data);
		cyclistSoundsHandler.Reset();
		cyclistStrategyHandler.Reset();
		cyclistMoraleHandler.Reset();
		Finished = false;
	}
	
	/// <summary>
	/// Picks or refreshes the strategy handler. Player and tutorial cyclists get one plain handler,
	/// created once and never replaced. An executor gets a new executor handler registered with the
	/// team, unless it already executes an objective of the same type; in that case only the point
	/// of interest and the rival are reset. A teammate with an objective follows the same reuse
	/// rule with a type-specific handler. A teammate without an objective always gets a fresh
	/// generic handler.
	/// </summary>
	public void AssignStrategyHandler(bool shouldBeExecutor, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist executor, bool isPredefinedStrategy)
	{
		if (IsPlayerCyclist || GameplayController.Instance.IsTutorial)
		{
			if (cyclistStrategyHandler == null)
				cyclistStrategyHandler = new CyclistStrategyHandler(this, null, null, null);

			return;
		}

		if (shouldBeExecutor)
		{
			if (cyclistStrategyHandler == null || !cyclistStrategyHandler.IsStrategyExecutor || cyclistStrategyHandler.Objective == null || cyclistStrategyHandler.Objective.Type != objective.Type)
			{
				cyclistStrategyHandler = new CyclistExecutorStrategyHandler(this, objective, poi, rival, isPredefinedStrategy);
				this.Team.AssignStrategyExecutorHandler(cyclistStrategyHandler as CyclistExecutorStrategyHandler);
			}
			else
				cyclistStrategyHandler.Reset(poi, rival);
		}
		else if (objective != null)
		{
			if (cyclistStrategyHandler == null || cyclistStrategyHandler.IsStrategyExecutor || cyclistStrategyHandler.Objective == null || cyclistStrategyHandler.Objective.Type != objective.Type)
			{
				switch (objective.Type)
				{
				// Only the escape handler also receives this cyclist's index in the team's
				// Cyclists list.
				case CyclistAIObjectiveType.WIN_BY_ESCAPE: cyclistStrategyHandler = new CyclistTeammateWinByEscapeStrategyHandler(this, objective, poi, rival, executor, this.Team.Cyclists.IndexOf(this)); break;
				case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT: cyclistStrategyHandler = new CyclistTeammateWinByFinalSprintStrategyHandler(this, objective, poi, rival, executor); break;
				case CyclistAIObjectiveType.FOCUS_ON_POINTS: cyclistStrategyHandler = new CyclistTeammateFocusOnPointsStrategyHandler(this, objective, poi, rival, executor); break;
				}
			}
			else
				cyclistStrategyHandler.Reset(poi, rival);
		}
		else
			cyclistStrategyHandler = new CyclistTeammateStrategyHandler(this, null, poi, rival, null);

		// Whenever an objective is given, the resulting handler re-checks its current action
		// straight away.
		if (objective != null)
			cyclistStrategyHandler.RevalidateAction(false);
	}

	public bool ActionFinished(CyclistActionType action)
	{
		return cyclistStrategyHandler.ActionFinished(action);
	}

	/// <summary>
	/// Chooses the source of the bike upgrade data, checked in this order: the player's saved bike,
	/// the team's multiplayer levels, level 1 in the tutorial, or the level listed for the team in
	/// the selected career competition. If none of these applies, b stays null and the basic static
	/// effects are used.
	/// </summary>
	private void SetupBikeData()
	{
		BikeData b = null;
		if (IsPlayerCyclist)
		{
			b = GameDataManager.Instance.PlayerStateData.BikeData;
		}
		else if(!IsPlayerCyclist && GameplayController.Instance.IsMultiplayer)
		{
			b = new BikeData();
			b.AssignDifferentLevels(Team.Data.GetMultiplayerBikeUpgradeLevels ());
		}
		else if(!IsPlayerCyclist && GameplayController.Instance.IsTutorial)
		{
			b = new BikeData();
			b.AssignDifferentLevels(1);
		}
		else if (!IsPlayerCyclist && Data.TeamData != null && Data.TeamData.StaticData != null)
		{
			b = new BikeData();
			CompetitionStaticData c = GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().StaticData;
			// The team's position in the participant list selects its upgrade level. When i is not
			// below the count of the level list, level 1 is used.
			int i = c.ParticipatingTeamsIdList.IndexOf(Data.TeamData.StaticData.TeamId);
			int level = c.ParticipatingTeamsBikeUpgradeLevelList.Count > i ? c.ParticipatingTeamsBikeUpgradeLevelList[i] : 1;
			b.AssignDifferentLevels(level);
		}

		float flat = b != null ? b.FlatEffect : GameDataManager.Instance.BikeStaticData.BasicBikeFlatEffect;
		// Each effect is divided by 100 and scaled by its maximum influence. For example, a flat
		// effect of 50 gives 0.5 × MAX_BIKE_FLAT_INFLUENCE.
		BikeFlatEffectInfluenceCache = ((flat/100)*Globals.MAX_BIKE_FLAT_INFLUENCE);
		
		float mountain = b != null ? b.MountainEffect : GameDataManager.Instance.BikeStaticData.BasicBikeMountainEffect;
		BikeMountainEffectInfluenceCache = ((mountain/100)*Globals.MAX_BIKE_MOUNTAIN_INFLUENCE);
		
		float finishing = b != null ? b.FinishingEffect : GameDataManager.Instance.BikeStaticData.BasicBikeFinishingEffect;
		BikeFinishingEffectInfluenceCache = ((finishing/100)*Globals.MAX_BIKE_FINISHING_INFLUENCE);
		
		float aero = b != null ? b.AerodynamicsEffect : GameDataManager.Instance.BikeStaticData.BasicBikeAerodynamicsEffect;
		// Weight rises linearly with the aerodynamics effect. An effect of 0 gives
		// MIN_BIKE_WEIGHT, half of MaximumAerodynamicsEffect adds 1.875, and the full maximum adds
		// 3.75.
		BikeWeight = Globals.MIN_BIKE_WEIGHT + (3.75f *  (aero/GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect));
	}

	/// <summary>
	/// Outside multiplayer, writes the stage's virtual energy, time and points back into Data. In
	/// every case it lets the morale handler close the stage. Data must not be null.
	/// </summary>
	public void StageFinished(bool isMultiplayer)
	{
		Helpers.AssertError(Data != null, "Cyclist::StageFinished - Data in null!");

		if (!isMultiplayer)
		{
			Data.Energy = VirtualEnergy;
			Data.TotalTime = VirtualTotalTime;
			Data.SprintPoints = VirtualSprintPoints;
			Data.MountainPoints = VirtualMountainPoints;
		}

		if (cyclistMoraleHandler != null)
			cyclistMoraleHandler.StageFinished(isMultiplayer);
	}

	/// <summary>
	/// Advances every handler once per call, with physics first and strategy and morale last, so
	/// the later handlers see this frame's movement and state. Skipped before Start completes,
	/// while paused, and after finishing.
	/// </summary>
	public virtual void UpdateCyclist()
	{
		if (Initialized && !GameplayController.Instance.IsPaused() && !Finished)
		{
			cyclistPhysicsHandler.Update();
			cyclistStateHandler.Update();
			cyclistRankingDataHandler.Update();
			cyclistConditionHandler.Update();
			cyclistAnimationHandler.Update();
			cyclistSoundsHandler.Update();
			cyclistStrategyHandler.Update();
			cyclistMoraleHandler.Update();
		}
	}

	/// <summary>
	/// Physics is the only handler that has a late step.
	/// </summary>
	public virtual void LateUpdateCyclist()
	{
		if (Initialized && !GameplayController.Instance.IsPaused() && !Finished)
		{
			cyclistPhysicsHandler.LateUpdate();
		}
	}

	/// <summary>
	/// Here a state change only recolours the trail; subclasses can add to this.
	/// </summary>
	public virtual void OnStateChanged()
	{
		cyclistAnimationHandler.ChangeTrailColor();
	}

	/// <summary>
	/// Called for each gate pass with the cyclist's rank at the gate and the points it earned
	/// there.
	/// </summary>
	public virtual void OnGatePassed(EtapeGateData gateData, int rank, int aquiredMountainPoints, int aquiredSprintPoints)
	{
		// Only the first cyclist through the gate triggers the gate sound.
		if (rank == 1)
			cyclistSoundsHandler.PlayGateSounds(gateData.StaticData.Type);

		if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK)
			cyclistConditionHandler.OnPassedRestockZone();

		cyclistMoraleHandler.OnGatePassed(rank);

		// The first time a cyclist earns zero or fewer points at an intermediate sprint or
		// mountain gate, the gate is flagged, and later passes skip this check. For example, a
		// rider who earns 0 mountain points sets FlagNoMorePoints on that gateData.
		if (!gateData.FlagNoMorePoints)
		{
			switch (gateData.StaticData.Type)
			{
			case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT: gateData.FlagNoMorePoints = aquiredSprintPoints <= 0; break;
			case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
			case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
			case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
			case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
			case EtapeGateType.GATE_TYPE_MOUNTAIN_4: gateData.FlagNoMorePoints = aquiredMountainPoints <= 0; break;
			}
		}
	}

	/// <summary>
	/// True only when both cyclists share the same TeamData reference and this cyclist is a leader.
	/// </summary>
	public bool IsLeaderForCyclist(Cyclist c) { return Data.TeamData == c.Data.TeamData && Data.IsLeader(); }

	public bool IsOffensive() { return cyclistStateHandler.IsOffensive(); }
	public bool ShouldBeCountedAsPelotonBegining() { return cyclistStateHandler.ShouldBeCountedAsPelotonBegining(); }
	public bool IsDoingInfiniteAction() { return cyclistStateHandler.IsDoingInfiniteAction(); }

	public bool IsInTeamAction() { return cyclistStateHandler.IsInTeamAction(); }
	public bool IsInGroupAction(bool forPeloton = false) { return cyclistStateHandler.IsInGroupAction(forPeloton); }

	public void EatConsumableGel() { cyclistConditionHandler.EatConsumableGel(); }
	public void DrinkWater() { cyclistConditionHandler.DrinkWater(); }
	
	/// <summary>
	/// Integer division halves the physics tile index, so physics tile 7 is reported as 3.
	/// </summary>
	public int GetCurrentTile() { return cyclistPhysicsHandler.CurrentTile / 2; }
	public void SetRoadLane(int roadLane) { cyclistPhysicsHandler.SetRoadLane(roadLane); }
	public MapRoadType GetCurrentRoadType() { return cyclistPhysicsHandler.GetCurrentRoadType(); }
	public MapRoadType GetCurrentAverageRoadType() { return cyclistPhysicsHandler.GetCurrentAverageRoadType(); }
	public GroupPositioning GetGroupPositioning() { return cyclistPhysicsHandler.GetGroupPositioning(); }
	public void SetStartPosition(bool forceBeingFirst = false) { cyclistPhysicsHandler.SetStartPosition(forceBeingFirst); }
	public void SetIndicatorActive(bool active) { cyclistAnimationHandler.SetIndicatorActive(active); }
	public void PauseAnimation(bool isTutorialPause) { cyclistAnimationHandler.PauseAnimation(isTutorialPause); }
	public void ShowAnimations(bool show) { cyclistAnimationHandler.ShowAnimations(show); }
	/// <summary>
	/// The recover action is always allowed. Every other action needs VirtualEnergy strictly above
	/// 100, so exactly 100 fails.
	/// </summary>
	public bool EnoughEnergyForAction(CyclistActionType action)
	{
		switch(action)
		{
		case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE: return true;
		default: return VirtualEnergy > 100;
		}
	}
	
	public bool IsUsingMoraleBooster() { return cyclistMoraleHandler.IsUsingMoraleBooster(); }
	public void UseMoraleBooster() { cyclistMoraleHandler.UseMoraleBooster(); }
	public void DebugApplyInfluence(MoraleInfluenceType moraleType) { cyclistMoraleHandler.DebugApplyInfluence(moraleType); }
	public bool IsApproachingAGate() { return cyclistRankingDataHandler.IsApproachingAGate(); }
}
