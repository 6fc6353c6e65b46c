using UnityEngine;

/// <summary>
/// This class handles all physics calculations for a single Cyclist.
/// Most of it's methods run Update() and LateUpdate() calls.
/// </summary>
public class CyclistPhysicsHandler
{
    /// <summary>
    /// REFERENCES
    /// The current Cyclist's handler used in this class.
    /// </summary>
    private Cyclist cyclist;

    /// <summary>
    /// REFERENCES
    /// The Group object assigned to this handler.
    /// </summary>
    public Group Group;

    /// <summary>
    /// Holds the current force vector that is not lowered by environment factors.
    /// Merely depends on the force the cyclist is capable to put out.
    /// </summary>
    private Vector2 forceVector;

    /// <summary>
    /// Caches the current forceVector's magnitude.
    /// </summary>
    public float ForceVectorMagnitudeCache;

    /// <summary>
    /// Caches the signed magnitude of the total force vector.
    /// </summary>
    private float forceAbsoluteValue;

    /// <summary>
    /// Current forward velocity (not in total, just the horizontal one)
    /// </summary>
    public float ForwardVelocity;

    /// <summary>
    /// OFFSET/POSITION
    /// Marks the distance traveled (generally).
    /// Is stored for better performance.
    /// </summary>
    public float _forwardPosition;

    /// <summary>
    /// Remembers the road tile the cyclist was on during the last update.
    /// </summary>
    public int PreviousTile;

    /// <summary>
    /// Remembers the road tile the cyclist is currently on.
    /// </summary>
    public int CurrentTile;

    /// <summary>
    /// Remember the road type the cyclist is currently on.
    /// </summary>
    private MapRoadType currentRoadType;

    /// <summary>
    /// Remembers the road type the cyclist is currently on, but as an averaged value.
    /// </summary>
    private MapRoadType currentAverageRoadType;

    /// <summary>
    /// Defines horizontally the speed of movement towards Target lane.
    /// </summary>
    public float RoadLaneChangeVelocity;

    /// <summary>
    /// The acceleration applied to the road lane change velocity.
    /// </summary>
    public float RoadLaneChangeAcceleration;

    /// <summary>
    /// Defines the position of the cyclist across the road lanes.
    /// </summary>
    public float _roadLanePosition;

    /// <summary>
    /// The road lane the cyclist is currently on.
    /// </summary>
    public int CurrentRoadLane;

    /// <summary>
    /// AI helper variable that defines a target lane that cyclist fights to get to.
    /// </summary>
    public int TargetLane = -1;

    /// <summary>
    /// REFERENCES
    /// Used to avoid GetComponent calls, whenever possible.
    /// </summary>
    private Transform transformCache;

    /// <summary>
    /// REFERENCES
    /// Map referencing caches
    /// </summary>
    private static Map mapCache;
    private static int mapLengthInTilesCache;

    /// <summary>
    /// Memory handles for faster access via pointer
    /// </summary>
    private static int[] cyclistsAirResistanceBubbleArrayPointer;
    private static int[] cyclistsRoadBlockageArrayPointer;
    private static float[] cyclistsOnRoadVelocityArrayPointer;

    /// <summary>
    /// Acquires all dependencies.
    /// Performs assignment of the key variables.
    /// Performs the basic initializing of the class.
    /// </summary>
    public CyclistPhysicsHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;

        transformCache = cyclist.transform;

        mapCache = GameplayController.Instance.Map;
        // The shared arrays are lane-major: cell = tile + lane * mapLengthInTilesCache. Gameplay
        // tiles are twice as fine as map tiles, so the stride is LengthInTiles * 2.
        mapLengthInTilesCache = mapCache.LengthInTiles * 2;
        cyclistsAirResistanceBubbleArrayPointer = GameplayController.Instance.Adaptee.CyclistsAirResistanceBubbleArray;
        cyclistsRoadBlockageArrayPointer = GameplayController.Instance.Adaptee.CyclistsRoadBlockageArray;
        cyclistsOnRoadVelocityArrayPointer = GameplayController.Instance.Adaptee.CyclistsOnRoadVelocityArray;
    }

    /// <summary>
    /// Getter/Setter method of the Forward variable.
    /// </summary>
    public float ForwardPosition
    {
        get
        {
            return _forwardPosition;
        }
        set
        {
            _forwardPosition = value;
        }
    }

    /// <summary>
    /// Getter/Setter method of the Vertical variable.
    /// </summary>
    public float RoadLanePosition
    {
        get
        {
            return _roadLanePosition;
        }
        set
        {
            _roadLanePosition = value;
        }
    }

    /// <summary>
    /// Maintain a cached version for better performance.
    /// </summary>
    private Vector2 _position;
    public Vector2 Position
    {
        get
        {
            return _position;
        }
        set
        {
            ForwardPosition = value.x;
            RoadLanePosition = value.y;

            _position = new Vector2(ForwardPosition, value.y);

            /// MAP HEIGHT CALCULATIONS
            float height = mapCache.GetRoadHeight(ForwardPosition) + value.y - 1.62f;
            // Depth per lane: lane position * 10000 plus AssignedId * 10 keeps each rider on its
            // own depth. For example, lane position 0.5 with id 3 gives 5030. A negative lane
            // position is treated as 0.
            float zOffset = (value.y < 0 ? 0 : value.y) * 10000 + (cyclist.AssignedId * 10);
            
            // The fixed offsets apply only to the scene transform. ForwardPosition and _position
            // keep the unshifted values.
            transformCache.localPosition = new Vector3(ForwardPosition - 0.61f, height, zOffset);
            // Tilt is written to the transform here and read back as the slope angle in Update, so
            // the angle lags the position by one frame.
            transformCache.localEulerAngles = new Vector3(0, 0, mapCache.GetRoadTilt(ForwardPosition));
        }
    }

    /// <summary>
    /// Method invoked once per lifetime of this class.
    /// </summary>
    public void Setup()
    {
        
    }

    /// <summary>
    /// Method invoked every time new race setup occurs.
    /// </summary>
    public void Reset()
    {
        forceVector = new Vector2(0, 0);
        forceAbsoluteValue = 0;
        // Every rider starts a race at 60, well above the 24 floor that Update enforces.
        ForwardVelocity = 60f;
        // -1 differs from any tile, so the first LateUpdate always refreshes the road types.
        PreviousTile = -1;
        CurrentTile = 0;
        RoadLaneChangeAcceleration = 0;
        RoadLaneChangeVelocity = 0;
        CurrentRoadLane = 0;
        currentRoadType = MapRoadType.FLAT;
        currentAverageRoadType = MapRoadType.FLAT;
        Group = GameplayController.Instance.Peloton;
    }

    /// <summary>
    /// Used when cyclist had finished but has not left the scene (still waiting for the group).
    /// </summary>
    public void UpdateWhenFinished()
    {
        if (cyclist.Finished)
        {
            // Uses the same fast-forward scaling as Update, so a finished rider keeps the speed it
            // had at the line.
            float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
            Position += new Vector2(CalculatePositionDeltaFromVelocity(ForwardVelocity, deltaTime), 0);
        }
    }

    /// <summary>
    /// Performs essential calculations used in backbone of the game.
    /// </summary>
    public void Update()
    {
        if (cyclist.Finished)
        {
            return;
        }

        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        /// ** ROAD MANAGEMENT ** 
        /// Slow down road change force exponentially
        if (RoadLaneChangeAcceleration == 0)
        { 
            // Without lane acceleration, lateral velocity shrinks by 2 * deltaTime of itself each
            // frame. For example, 1.0 at deltaTime 0.02 becomes 0.96. A negative velocity falls
            // below 0 after the subtraction and so is set to 0 at once.
            float lowerValue = RoadLaneChangeVelocity * deltaTime * 2.0f;
            RoadLaneChangeVelocity = RoadLaneChangeVelocity - lowerValue < 0 ? 0 : RoadLaneChangeVelocity - lowerValue;
        }
        else
        {
            RoadLaneChangeVelocity += RoadLaneChangeAcceleration * deltaTime;
        }


        /// ** FORCE COLLISION DETECTION **
        float powerModificator = Helpers.GetCorrectSkillSetSpeedModificator(cyclist) ;
        // forceAbsoluteValue was computed at the end of the previous Update, so force acts on
        // velocity one frame late.
        ForwardVelocity += forceAbsoluteValue * deltaTime * 0.1f * powerModificator;
        // Floor of 24 so no rider stalls or rolls backwards, however steep the slope or low the
        // force.
        if (ForwardVelocity < 24)
        {
            ForwardVelocity = 24;
        }

        /// ** FINAL POSITION CALCULATIONS **
        Position = new Vector2(ForwardPosition + CalculatePositionDeltaFromVelocity(ForwardVelocity, deltaTime), Mathf.Min(2.3f, Mathf.Max(0, RoadLanePosition + RoadLaneChangeVelocity * deltaTime)));

        /// ** ROAD COLLISION RESOLVER **
        bool applyAccelerationDecelerationFix = false;
        // The bounds keep the CurrentTile + 1 read inside the lane row.
        if (CurrentTile > 0 && CurrentTile < mapLengthInTilesCache - 3)
        {
            // Counts come from the previous LateUpdate, which adds 1 for this rider's own cell. So
            // more than 1 on the own tile means someone else is there too, while any count on the
            // next tile means a rider directly ahead.
            if (cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane * mapLengthInTilesCache)] > 1 || 
                cyclistsRoadBlockageArrayPointer[(CurrentTile + 1) + (CurrentRoadLane * mapLengthInTilesCache)] > 0)
            {
                /// Check adjacent lanes for cyclists running in the same direction
                int adjacentRoadLaneIndex = PhysicsHelpers.WhichRoadLaneIsLessCrowded(CurrentRoadLane, CurrentTile, mapLengthInTilesCache, cyclistsRoadBlockageArrayPointer, 1);
                // An adjacent lane counts as free only if nobody is on the current tile in it.
                int cyclistsRoadBlockageValue = cyclistsRoadBlockageArrayPointer[CurrentTile + adjacentRoadLaneIndex * mapLengthInTilesCache];

                /// Change current cyclist's targetRoadlane
                if (adjacentRoadLaneIndex != CurrentRoadLane &&
                    cyclistsRoadBlockageValue == 0 && 
                    (cyclist.IsOffensive() == false || cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining))
                {                    
                    // Lane acceleration is always ±0.25. The sign points toward the chosen lane.
                    RoadLaneChangeAcceleration = adjacentRoadLaneIndex > CurrentRoadLane ? 0.25f : -0.25f;
                }
                /// Try to overtake on the opposite side
                else
                {
                    if (cyclist.IsOffensive() == false && cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_TRY_ESCAPE ||
                        cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining)
                    {
                        int predictedAdjacentRoadLaneIndex = PhysicsHelpers.WhichRoadLaneIsLessCrowded(CurrentRoadLane, CurrentTile, mapLengthInTilesCache, cyclistsRoadBlockageArrayPointer, 1);
                        int predictedCyclistsRoadBlockageValue = cyclistsRoadBlockageArrayPointer[CurrentTile + predictedAdjacentRoadLaneIndex * mapLengthInTilesCache];

                        if (predictedAdjacentRoadLaneIndex != CurrentRoadLane &&
                            predictedCyclistsRoadBlockageValue == 0)
                        {
                            RoadLaneChangeAcceleration = predictedAdjacentRoadLaneIndex > CurrentRoadLane ? 0.25f : -0.25f;
                        }
                        else
                        {
                            /// Adjust acceleration to velocity so we accelerate and deccelerate correctly
                            float cyclist_predicted_speed = cyclistsOnRoadVelocityArrayPointer[(CurrentTile + 1) + CurrentRoadLane * mapLengthInTilesCache];
                            // Brake only when a recorded speed exists for the tile ahead (0 means
                            // no rider logged) and this rider is within 5% of it or faster.
                            if (cyclist_predicted_speed > 0 && ForwardVelocity >= cyclist_predicted_speed * 0.95f)
                            {
                                applyAccelerationDecelerationFix = true;
                            }   
                        }
                    }
                    ///NOTE: Ugly hack
                    else
                    {
                        // Together with the -0.25 below, this rider brakes and drifts toward lower
                        // lanes.
                        applyAccelerationDecelerationFix = true;
                        RoadLaneChangeAcceleration = -0.25f;
                    }             
                }
                
            }
            else
            {
                // Cleared first so that, when no branch below applies, the rider keeps its lane.
                RoadLaneChangeAcceleration = 0;

                /// Head towards current target lane.
                if (TargetLane >= 0)
                {
                    // TargetLane below 0 means no AI target, and the peloton logic below is used
                    // instead.
                    if (TargetLane < CurrentRoadLane)
                    {
                        RoadLaneChangeAcceleration = -0.25f;
                    }
                    else if (TargetLane > CurrentRoadLane)
                    {
                        RoadLaneChangeAcceleration = 0.25f;
                    }
                    else
                    {
                        RoadLaneChangeAcceleration = 0;
                    }
                }
                else
                {
                    /// Get Peloton group drafting
                    /// Get ahead of the peloton
                    if (ForwardVelocity < (GameplayController.Instance.Peloton.Velocity * 0.98f))
                    {
                        // Lanes run 0..8. Moving down needs lane 1 or higher and a free cell on
                        // this tile and the next.
                        if (CurrentRoadLane > 0 &&
                            cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane - 1) * mapLengthInTilesCache] == 0 &&
                            cyclistsRoadBlockageArrayPointer[(CurrentTile + 1) + (CurrentRoadLane - 1) * mapLengthInTilesCache] == 0)
                        {
                            RoadLaneChangeAcceleration = -0.25f;
                        }
                    }
                    /// Move back to the Peloton
                    else if (ForwardVelocity > (GameplayController.Instance.Peloton.Velocity * 1.05f))
                    {
                        // Moving up is capped at lane 8, the last of the nine lanes.
                        if (CurrentRoadLane < 8 &&
                            cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane + 1) * mapLengthInTilesCache] == 0 &&
                            cyclistsRoadBlockageArrayPointer[(CurrentTile + 1) + (CurrentRoadLane + 1) * mapLengthInTilesCache] == 0)
                        {
                            RoadLaneChangeAcceleration = 0.25f;
                        }
                    }
                    /// If already in the group, try to stabilize on it's line
                    else if (CurrentRoadLane != 4)
                    {
                        /// Not on Peloton's exact line
                        if (CurrentRoadLane < 4 &&
                            cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane+1) * mapLengthInTilesCache] == 0 &&
                            cyclistsRoadBlockageArrayPointer[(CurrentTile + 1) + (CurrentRoadLane + 1) * mapLengthInTilesCache] == 0)
                        {
                            RoadLaneChangeAcceleration = 0.25f;
                        }
                        else if (CurrentRoadLane > 4 && 
                            cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane - 1) * mapLengthInTilesCache] == 0 &&
                            cyclistsRoadBlockageArrayPointer[(CurrentTile + 1) + (CurrentRoadLane - 1) * mapLengthInTilesCache] == 0)
                        {
                            RoadLaneChangeAcceleration = -0.25f;
                        }
                    }

                    /// Ride on the side of the road
                    if (cyclist.State.TryToRideOnLeftSideOfTheRoad)
                    {
                        RoadLaneChangeAcceleration = 0.25f;
                    }
                       

                    /// If not in peloton, try to find the best possible air resistance lane.
                    int cyclistsRoadAirResistanceValue = PhysicsHelpers.WhichRoadLaneHasLowestAirResistance(CurrentRoadLane, CurrentTile, mapLengthInTilesCache, cyclistsAirResistanceBubbleArrayPointer, 6);
                    if (cyclistsRoadAirResistanceValue != CurrentRoadLane &&
                        cyclistsRoadBlockageArrayPointer[CurrentTile + cyclistsRoadAirResistanceValue * mapLengthInTilesCache] == 0)
                    {
                        RoadLaneChangeAcceleration = cyclistsRoadAirResistanceValue > CurrentRoadLane ? 0.25f : -0.25f;
                    }
                }

                
            }
        }
        else
        {
            RoadLaneChangeAcceleration = 0;
        }

        
        /// ** STEEPNESS FORCE CALCULATION **
        /// Angle between horizontal line in cyclist's vector direction
        int cylindricRelativeAngle = ((int)transformCache.localEulerAngles.z + 360) % 360;
        float trigoSine = PhysicsHelpers.TrigonometrySineCache[cylindricRelativeAngle];
        float trigoCosine = PhysicsHelpers.TrigonometryCosineCache[cylindricRelativeAngle];
        float gravityForceMultiplier;
        Vector2 steepnessDirectionVector = new Vector2(trigoCosine, trigoSine).normalized;
        
        // Positive sine (uphill) gives a force pointing backwards and negative sine gives a push
        // forwards. The force scales with rider plus bike weight, times 9.81 and 1.6.
        gravityForceMultiplier = trigoSine * Globals.GRAVITY * (cyclist.Data.StaticData.Weight + cyclist.BikeWeight) * 1.6f;
        Vector2 steepnessForceVector = -steepnessDirectionVector * gravityForceMultiplier;


        /// ** AIR RESISTANCE CALCULATION **
        float cyclistsResistanceDistanceBubbleElement = GetAirResistanceModifier(CurrentTile, CurrentRoadLane);
        // Drag grows with velocity squared. The skill term is 1.0 for powerModificator 1 and 1.25
        // for 0.5. For example, velocity 40 with modifier 1 and full air resistance gives 1600 *
        // 0.05 = 80.
        float airResistance = ForwardVelocity * ForwardVelocity * 0.05f * cyclistsResistanceDistanceBubbleElement * ((2 - powerModificator - 0.5f) * 0.5f + 0.75f);
        Vector2 airResistanceForceVector = -steepnessDirectionVector * airResistance;
        
        /// Cummulate two forces together to know what force you must exert to stabilize the current velocity.
        Vector2 neededForceToStabilizeCurrentVelocity = -(steepnessForceVector + airResistanceForceVector);

        
        /// ** PLAYER FORCE CALCULATION **
        if (applyAccelerationDecelerationFix && cyclist.Group.Type != GroupType.PELOTON)
        {
            // Braking force grows with speed. forceVector.x is clamped to 0 below, so the rider's
            // own force never points backwards.
            float powerMultiplier = ForwardVelocity * 16f;
            forceVector = neededForceToStabilizeCurrentVelocity - powerMultiplier * steepnessDirectionVector;
                
            if (forceVector.x <= 0)
            {
                forceVector = Vector2.zero;
            }
        }
        else
        {
            // The rider's force ceiling is MaxPossibleForce * 800, along the slope direction.
            float maxPossibleForceModifier = cyclist.MaxPossibleForce * 800;
            Vector2 powerVector = maxPossibleForceModifier * steepnessDirectionVector;
            float predefinedForceFactor = cyclist.State.PredefinedForceFactor();
            
            /// Apply decceleration current velocity through Peloton drafting
            if (applyAccelerationDecelerationFix && cyclist.Group.Type == GroupType.PELOTON)
            {
                Vector2 forceVectorPelotonDrafting = cyclist.State.NeededForce(cyclist.Group.Velocity) * steepnessDirectionVector + neededForceToStabilizeCurrentVelocity;
                // Take whichever is smaller on x, the drafting force or the ceiling, so the
                // peloton's pace never exceeds the rider's power.
                forceVector = forceVectorPelotonDrafting.x <= powerVector.x ? forceVectorPelotonDrafting : powerVector;
            }
            /// Some state defined huge forces like: respositioning in the group, offensive behaviour
            else if (predefinedForceFactor > 0)
            {
                // State-driven efforts bypass the needed-force calculation and use a fraction of
                // the ceiling.
                forceVector = powerVector * predefinedForceFactor;
            }
            /// Player has to fight for the entire resistance
            else
            {
                Vector2 forceVectorNeededForce = cyclist.State.NeededForce(-1f) * steepnessDirectionVector + neededForceToStabilizeCurrentVelocity;
                // Same cap as in the drafting branch, with the needed force computed without a
                // target velocity (-1).
                forceVector = (forceVectorNeededForce.x <= powerVector.x ? forceVectorNeededForce : powerVector);
            }            
        }

        
        /// ** TOTAL FORCE CALCULATION **
        Vector2 totalForceVector = steepnessForceVector + airResistanceForceVector + forceVector;
        // Reported as 0 whenever the rider is not pushing forwards.
        ForceVectorMagnitudeCache = forceVector.x <= 0 ? 0 : forceVector.magnitude;
        // The sign follows the x direction of the total force. Next frame's velocity change uses
        // this value.
        forceAbsoluteValue = totalForceVector.x == 0 ? 0 : totalForceVector.x > 0 ? totalForceVector.magnitude : -totalForceVector.magnitude;
    }

    /// <summary>
    /// Late update happens after all cyclists'
    /// Update calls. This allows us to synchronize all Cyclist's
    /// Draft mechanics.
    /// </summary>
    public void LateUpdate()
    {
        if (cyclist.Finished)
        {
            return;
        }

        UpdateCyclistPositionData();
    }

    /// <summary>
    /// Sets the road lane and the matching road lane position.
    /// </summary>
    /// <param name="roadLane"></param>
    public void SetRoadLane(int roadLane)
    {
        CurrentRoadLane = roadLane;
        // One lane spans 0.25555554, and 3.9130435 in GetRoadLaneFromRoadLanePosition is its
        // inverse. Lane 8 sits at 2.044, inside the 2.3 clamp in Update.
        RoadLanePosition = roadLane * 0.25555554f;
    }

    /// <summary>
    /// Wrapper to convert Road lane position into a road lane (int type)
    /// </summary>
    /// <param name="roadLanePosition"></param>
    private int GetRoadLaneFromRoadLanePosition(float roadLanePosition) { return Mathf.Min(8, Mathf.Max(0, (int)Mathf.Floor(roadLanePosition * 3.9130435f))); }

    /// <summary>
    /// Sets the start location depending on the race type.
    /// </summary>
    public void SetStartPosition(bool forceBeingFirst = false)
    {
        if (GameplayController.Instance.IsTeamTimeTrial)
        {
            Position = new Vector2(Random.Range(5f, 9f), 0);
            // The integer Random.Range excludes its maximum, so lanes 0..8 are picked.
            SetRoadLane(Random.Range(0, Globals.ROAD_LANES_NUMBER));
        }
        else if (GameplayController.Instance.IsTimeTrial)
        {
            Position = new Vector2(7, 0);
            SetRoadLane(4);
        }
        else if (forceBeingFirst)
        {
            // Jersey wearers start ahead of the random field at 15 and beyond. The time jersey
            // wearer starts furthest forward, in the middle lane.
            Position = new Vector2(cyclist.Data.IsTimeRankingJerseyWearer ? 23 : 22, 0);
            SetRoadLane(cyclist.Data.IsTimeRankingJerseyWearer ? 4 : cyclist.Data.IsSprintRankingJerseyWearer ? 1 : 8);
        }
        else
        {
            Position = new Vector2(Random.Range(15f, 15f + GameplayController.Instance.Map.RoadElementWidthInSceneValues * 3f), 0);
            SetRoadLane(Random.Range(0, Globals.ROAD_LANES_NUMBER));
        }
    }

    /// <summary>
    /// Returns GroupPositioning enum value determining current cyclist's Group positioning towards the Group.
    /// </summary>
    public GroupPositioning GetGroupPositioning()
    {
        Group peloton = GameplayController.Instance.Peloton;

        if (Group == null || peloton == null)
        {
            return GroupPositioning.UNKNOWN;
        }
        else if (peloton.GroupBegining > Group.GroupBegining)
        {
            return GroupPositioning.BEHIND;
        }
        else
        {
            return Group.PositioningForCyclist(cyclist);
        }
    }

    /// <summary>
    /// Wrapper to return average road type.
    /// </summary>
    /// <returns></returns>
    public MapRoadType GetCurrentAverageRoadType() { return currentAverageRoadType; }

    /// <summary>
    /// Wrapper to return exact road type.
    /// </summary>
    /// <returns></returns>
    public MapRoadType GetCurrentRoadType() { return currentRoadType; }

    /// <summary>
    /// Performs update of the positional information, that is
    /// used to store the data in static arrays.
    /// Additionally, it determines cyclist's current road type.
    /// </summary>
    private void UpdateCyclistPositionData()
    {
        CurrentTile = GameplayController.Instance.Map.GetRoadTileForGameplay(ForwardPosition);
        CurrentRoadLane = (int)GetRoadLaneFromRoadLanePosition(RoadLanePosition);
        
        // Road types are looked up only on a tile change, at map resolution (half the gameplay
        // tile index).
        if (PreviousTile != CurrentTile)
        {
            int _currentTile = CurrentTile / 2;
            currentRoadType = GameplayController.Instance.Map.GetRoadType(_currentTile);
            currentAverageRoadType = GameplayController.Instance.Map.GetAverageRoadType(_currentTile);
            PreviousTile = CurrentTile;
        }

        // These writes feed the shared arrays read by every rider's next Update. All riders'
        // LateUpdate must therefore run before any Update reads them.
        UpdateAirResistanceMatrix();
        UpdateRoadBlockageMatrix();
        UpdateCyclistsOnRoadMatrix();
    }

    /// <summary>
    /// Updates the air resistance matrix.
    /// </summary>
    private void UpdateAirResistanceMatrix()
    {
        // CurrentTile > 8 keeps the deepest write (CurrentTile - 5) at or above 4. The + 3 bound
        // keeps CurrentTile + 2 inside the lane row.
        if (CurrentTile > 8 && CurrentTile + 3 < mapLengthInTilesCache && CurrentRoadLane >= 0 && CurrentRoadLane < Globals.ROAD_LANES_NUMBER)
        {
            // Shelter marks left in this rider's lane: 5 on two tiles ahead and on its own tile, 1
            // just behind, then 40, 40, 30 and 20 at two to five tiles behind. Higher totals mean
            // more shelter for whoever rides there.
            int ID = (CurrentTile + 2) + CurrentRoadLane * mapLengthInTilesCache;
            int IB = (CurrentTile + 1) + CurrentRoadLane * mapLengthInTilesCache;

            int IC = (CurrentTile) + CurrentRoadLane * mapLengthInTilesCache;
            int IA = (CurrentTile - 1) + CurrentRoadLane * mapLengthInTilesCache;

            int IA0 = (CurrentTile - 2) + CurrentRoadLane * mapLengthInTilesCache;
            int IA1 = (CurrentTile - 3) + CurrentRoadLane * mapLengthInTilesCache;

            int IA2 = (CurrentTile - 4) + CurrentRoadLane * mapLengthInTilesCache;
            int IA3 = (CurrentTile - 5) + CurrentRoadLane * mapLengthInTilesCache;

            int IDCminus1 = -1;
            int IDCminus2 = -1;
            int IDCminus3 = -1;
            int IDCplus1 = -1;
            int IDCplus2 = -1;
            int IDCplus3 = -1;

            // The neighbouring lanes get 40, 40 and 30 two to four tiles behind, but only where
            // those lanes exist.
            if (CurrentRoadLane > 0)
            {
                IDCminus1 = (CurrentTile - 2) + (CurrentRoadLane - 1) * mapLengthInTilesCache;
                IDCminus2 = (CurrentTile - 3) + (CurrentRoadLane - 1) * mapLengthInTilesCache;
                IDCminus3 = (CurrentTile - 4) + (CurrentRoadLane - 1) * mapLengthInTilesCache;
            }

            if (CurrentRoadLane < 8)
            {
                IDCplus1 = (CurrentTile - 2) + (CurrentRoadLane + 1) * mapLengthInTilesCache;
                IDCplus2 = (CurrentTile - 3) + (CurrentRoadLane + 1) * mapLengthInTilesCache;
                IDCplus3 = (CurrentTile - 4) + (CurrentRoadLane + 1) * mapLengthInTilesCache;
            }

            /// Performance optimization
            CyclistActionType actionType = cyclist.State.GetActionType();
            // A rider trying to escape or giving everything leaves no shelter behind it.
            if (actionType != CyclistActionType.OFFENSIVE_TRY_ESCAPE && actionType != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
            {
                if (ID >= 0 && ID < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[ID] += 5;
                if (IB >= 0 && IB < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IB] += 5;
                if (IC >= 0 && IC < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IC] += 5;
                if (IA >= 0 && IA < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IA] += 1;

                if (IA0 >= 0 && IA0 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IA0] += 40;
                if (IA1 >= 0 && IA1 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IA1] += 40;
                if (IA2 >= 0 && IA2 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IA2] += 30;
                if (IA3 >= 0 && IA3 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IA3] += 20;


                if (IDCminus1 >= 0 && IDCminus1 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IDCminus1] += 40;
                if (IDCminus2 >= 0 && IDCminus2 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IDCminus2] += 40;
                if (IDCminus3 >= 0 && IDCminus3 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IDCminus3] += 30;

                if (IDCplus1 >= 0 && IDCplus1 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IDCplus1] += 40;
                if (IDCplus2 >= 0 && IDCplus2 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IDCplus2] += 40;
                if (IDCplus3 >= 0 && IDCplus3 < cyclistsAirResistanceBubbleArrayPointer.Length) cyclistsAirResistanceBubbleArrayPointer[IDCplus3] += 30;


            }
            
        }
    }

    /// <summary>
    /// Updates the road blockage matrix.
    /// </summary>
    private void UpdateRoadBlockageMatrix()
    {
        int ID = -1;
        if (CurrentTile > 0 && CurrentTile < mapLengthInTilesCache && CurrentRoadLane >= 0 && CurrentRoadLane < Globals.ROAD_LANES_NUMBER)
        {
            ID = CurrentTile + CurrentRoadLane * mapLengthInTilesCache;
        }

        // Counts riders per cell. Values above 1 mean the cell is shared.
        if (ID >= 0 && ID < cyclistsRoadBlockageArrayPointer.Length) cyclistsRoadBlockageArrayPointer[ID] += 1;
    }

    /// <summary>
    /// Updates the cyclists on road matrix.
    /// </summary>
    private void UpdateCyclistsOnRoadMatrix()
    {
        int ID = -1;
        if (CurrentTile > 0 && CurrentTile < mapLengthInTilesCache && CurrentRoadLane >= 0 && CurrentRoadLane < Globals.ROAD_LANES_NUMBER)
        {
            ID = CurrentTile + CurrentRoadLane * mapLengthInTilesCache;
        }

        // Last writer wins when several riders share a cell.
        if (ID >= 0 && ID < cyclistsOnRoadVelocityArrayPointer.Length) cyclistsOnRoadVelocityArrayPointer[ID] = cyclist.ForwardVelocity;
    }

    /// <summary>
    /// Gets the air resistance value of the road element the cyclist is positioned on.
    /// </summary>
    private float GetAirResistanceModifier(int currentTile, int currentRoadLane)
    {
        float minValue = 0.3f;
        float maxValue = 1;
        int peakValue = 48;

        float cyclistsResistanceDistanceBubbleElement = 0;
        if (currentTile > 0 && currentTile < mapLengthInTilesCache - 1 && currentRoadLane >= 0 && currentRoadLane < Globals.ROAD_LANES_NUMBER)
        {
            cyclistsResistanceDistanceBubbleElement = cyclistsAirResistanceBubbleArrayPointer[currentTile + currentRoadLane * mapLengthInTilesCache];
        }

        // Modifier falls linearly from 1 at shelter 0 to 0.3 at 48 and stays at 0.3 beyond. For
        // example, shelter 24 gives 0.65.
        if (cyclistsResistanceDistanceBubbleElement >= peakValue)
        {
            return minValue;
        }
        else
        {
            float valueDiff = (maxValue - minValue) / peakValue;
            return 1 - (valueDiff * cyclistsResistanceDistanceBubbleElement);
        }
    }

    /// <summary>
    /// Performs calculations determining the position
    /// based on passed velocity and time interval.
    /// </summary>
    /// <param name="velocity"></param>
    /// <param name="deltaTime"></param>
    /// <returns></returns>
    private float CalculatePositionDeltaFromVelocity(float velocity, float deltaTime)
    {
        // Scene distance = velocity * 0.08 * deltaTime. For example, 60 at deltaTime 0.02 moves
        // 0.096.
        return velocity * 0.08f * deltaTime;
    }
}
