using UnityEngine;

/// <summary>
/// This class is responsible for mock ranking calculations, that tell 
/// the current Cyclist possible outcomes of the situation on the track.
/// </summary>
public class CyclistRankingDataHandler
{
    /// <summary>
    /// REFERENCES
    /// The current Cyclists object.
    /// </summary>
    private Cyclist cyclist;

    /// <summary>
    /// Class fields used for storing the last velue
    /// </summary>
    private int previousTileForGates;
    private int previousTileForGatesAhead;

    /// <summary>
    /// VIRTUAL STATISTICS
    /// Game mocks the total time.
    /// </summary>
    public float VirtualTotalTime;

    /// <summary>
    /// Game mocks the progress of obtaining ranking points
    /// </summary>
    public int VirtualSprintPoints;

    /// <summary>
    /// Game mocks the progress of obtaining ranking points
    /// </summary>
    public int VirtualMountainPoints;

    /// <summary>
    /// Game mocks the progress of obtaining ranking points
    /// </summary>
    public int VirtualLaVueltaCombinedRankingPoints;

    /// <summary>
    /// Game mocks the current ranking position.
    /// </summary>
    public int VirtualTimeRankingPosition;
    public int VirtualAdditionalRankingPosition = -1;
     
    /// <summary>
    /// Game mocks the current ranking position.
    /// </summary>
    public int VirtualMountainRankingPosition;

    /// <summary>
    /// Game mocks the current ranking position.
    /// </summary>
    public int VirtualSprintRankingPosition;

    /// <summary>
    /// Records for data saving.
    /// </summary>
    public bool HadTimeRankingJersey;
    public bool HadSprintRankingJersey;
    public bool HadMountainRankingJersey;
    public bool HadAdditionalRankingJersey;

    /// <summary>
    /// Cyclist is able to prefer mountains.
    /// Which means he obtains more points on mountain part of the race.
    /// </summary>
    public bool PrefersMountainPoints;

    /// <summary>
    /// When cyclist is approaching a gate, we should store it's reference.
    /// </summary>
    private EtapeGateData approachingGate;

    /// <summary>
    /// Storage variable used for descreasing space complexity
    /// </summary>
    private Map mapReferenceCache;
    private int mapLenghtInTilesCache;

    /// <summary>
    /// Cache of the competition type raw value
    /// </summary>
    private int rawTypeValue;

    /// <summary>
    /// Assigns the cyclist and caches the competition type.
    /// </summary>
    public CyclistRankingDataHandler(Cyclist _cyclist) { cyclist = _cyclist; rawTypeValue = GameplayController.Instance.CompetitionRawType; }

    /// <summary>
    /// Method invoked once per lifetime of this class.
    /// </summary>
    public void Setup()
    {

    }

    /// <summary>
    /// Restores the ranking data and resets the gate tracking for a new race.
    /// </summary>
    public void Reset(CyclistData data)
    {
        /// Restore previous ranking data for player and all AIs.
        if (data != null)
        {
            VirtualSprintPoints = data.SprintPoints;
            VirtualMountainPoints = data.MountainPoints;
            VirtualTotalTime = data.TotalTime;

            HadTimeRankingJersey = data.IsTimeRankingJerseyWearer;
            HadSprintRankingJersey = data.IsSprintRankingJerseyWearer;
            HadMountainRankingJersey = data.IsMountainRankingJerseyWearer;
            HadAdditionalRankingJersey = data.IsAdditionalRankingJerseyWearer;

            PrefersMountainPoints = cyclist.Data.StaticData.Type == CyclistType.CLIMBER;
        }      

        previousTileForGates = 0;
        previousTileForGatesAhead = 0;

        mapReferenceCache = GameplayController.Instance.Map;
        mapLenghtInTilesCache = mapReferenceCache.LengthInTiles;
    }

    /// <summary>
    /// Handles the gates passed since the last update and the gates ahead of the cyclist.
    /// </summary>
    public void Update()
    {
        int currentTile = cyclist.GetCurrentTile();

        // Walks only the tiles crossed since the last frame, so each gate is handled once. If the
        // rider has not reached a new tile, the loop is empty and nothing changes.
        for (int i = previousTileForGates; i >= 0 && i < currentTile && i < mapLenghtInTilesCache; ++i)
        {
            /// Is the tile a gate?
            EtapeGateData gate = mapReferenceCache.GetGate(i);
            if (gate != null)
            {                
                float time = GameplayController.Instance.GetCurrentRaceTime();

                if (gate.StaticData.IsFinishLine || gate.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE)
                {
                    cyclist.Finished = true;
                    
                    if (gate.StaticData.EtapeStaticDataReference.TerrainType == EtapeTerrainType.PLAINS)
                    {
                        /// Set as default at start of the peloton finish sequence
                        if (gate.Ranking.Count <= 0)
                        {
                            GroupManager.CyclistsGroupFinishTime = 0;
                        }         
                        
                        /// Apply the exact arrival time at start of the peloton finish sequence
                        if (GroupManager.CyclistsGroupFinishTime <= 0)
                        {
                            GroupManager.CyclistsGroupFinishTime = time;
                        }
                        
                        /// Assign the time
                        time = GroupManager.CyclistsGroupFinishTime;
                    }
                }

                // The returned value is the 1-based place at this gate.
                int rankingIndex = HandleGate(gate, time);

                if (gate.StaticData.IsFinishLine || gate.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE)
                {
                    /// Reset the time if any outlier left the group (by crash etc.)
                    if (gate.StaticData.EtapeStaticDataReference.TerrainType == EtapeTerrainType.PLAINS && rankingIndex < GameplayController.Instance.Cyclists.Count)
                    {
                        if (GameplayController.Instance.Cyclists[rankingIndex].Position.x + Globals.GROUPS_MERGING_GAP < cyclist.Position.x)
                        {
                            GroupManager.CyclistsGroupFinishTime = 0;
                        }
                    }
                }
            }

            previousTileForGates = currentTile;
        }

        // Looks 250 tiles ahead. Moving the start past that window means each gate is announced
        // only once.
        for (int i = previousTileForGatesAhead; i >= 0 && i < currentTile + 250 && i < mapLenghtInTilesCache; ++i)
        {
            /// Is the tile a gate?
            EtapeGateData _gate = mapReferenceCache.GetGate(i);
            if (_gate != null)
            {
                if (cyclist.IsPlayerCyclist)
                {
                    GameplayUI.Instance.TopUI.GateApproachingNotification.ShowNotification(_gate);
                }

                // Keeps the last gate found in the window, which IsApproachingAGate compares with
                // the current tile.
                approachingGate = _gate;
            }

            previousTileForGatesAhead = currentTile + 250;
        }
    }

    /// <summary>
    /// Registers the passing of a gate: ranking, time, bonuses and points.
    /// Returns the ranking position at the gate.
    /// </summary>
    public virtual int HandleGate(EtapeGateData gateData, float time, CyclistData overrideAssigmentCyclistData = null, int overrideCyclistAssignedId = -1)
    {
        /// Add tile to race ranking.
        gateData.Ranking.Add(overrideAssigmentCyclistData != null ? overrideCyclistAssignedId : cyclist.AssignedId);
        // Count after adding gives this rider's 1-based place.
        int currentIndex = gateData.Ranking.Count;

        /// Mock individual cyclist time based on index order.
        time += (float)currentIndex / 1000;

        /// Mock individual cyclist time based on bonuses.
        if (gateData.StaticData.IsFinishLine)
        {
            // The bonus table is 0-based, and places beyond its length get no bonus.
            int timeIndex = currentIndex - 1;
            EtapeGateTypeStaticData competitionTypeData = Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary.ContainsKey(rawTypeValue) ? Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary[rawTypeValue] : null;
            if (competitionTypeData != null &&
                timeIndex >= 0 && timeIndex < competitionTypeData.BonusTimeOnArrival.Length)
            {
                time -= competitionTypeData.BonusTimeOnArrival[timeIndex];
            }
        }

        /// Add time to race ranking.
        gateData.CyclistsTime.Add(time);

        /// Deliver race points for faster speeds
        int sprintPointsToGive = StatisticsHelper.SprintPointForGate(GameplayController.Instance.Map.EtapeData.StaticData, gateData.StaticData, currentIndex, rawTypeValue);
        int mountainPointsToGive = StatisticsHelper.MountainPointForGate(GameplayController.Instance.Map.EtapeData.StaticData, gateData.StaticData, currentIndex, rawTypeValue);

        cyclist.OnGatePassed(gateData, currentIndex, mountainPointsToGive, sprintPointsToGive);
        
        if (mountainPointsToGive > 0)
        {
            if (cyclist.IsPlayerCyclist)
            {
                Singleton<SoundManager>.Instance.PlaySound("COLLECT_POINTS", false);
            }

            if (overrideAssigmentCyclistData != null)
            {
                overrideAssigmentCyclistData.MountainPoints += mountainPointsToGive;
            }
            else
            {
                VirtualMountainPoints += mountainPointsToGive;
            }
            
            Singleton<StatisticsHelper>.Instance.ReorderMountainRanking(cyclist);
        }

        if (sprintPointsToGive > 0)
        {
            if (cyclist.IsPlayerCyclist)
            {
                Singleton<SoundManager>.Instance.PlaySound("COLLECT_POINTS", false);
            }

            if (overrideAssigmentCyclistData != null)
            {
                overrideAssigmentCyclistData.SprintPoints += sprintPointsToGive;
            }
            else
            {
                VirtualSprintPoints += sprintPointsToGive;
            }
            
            Singleton<StatisticsHelper>.Instance.ReorderSprintRanking(cyclist);
        }

        /// Player has finished race
        if (gateData.StaticData.IsFinishLine || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE)
        {
            // The victory sound plays only if the player's cyclist shares Data with the first
            // entry of Cyclists.
            if (cyclist.IsPlayerCyclist && cyclist.Data == GameplayController.Instance.Cyclists[0].Data)
            {
                Singleton<SoundManager>.Instance.PlaySound("STAGE_VICTORY", false);
            }

            if (overrideAssigmentCyclistData != null)
            {
                // With override data the time is added to its stored total. Otherwise the virtual
                // total is rebuilt from the cyclist's stored total, so repeated calls do not
                // stack.
                overrideAssigmentCyclistData.TotalTime += time;
            }
            else
            {
                VirtualTotalTime = cyclist.Data.TotalTime + time;
            }
        }

        return currentIndex;
    }

    /// <summary>
    /// Determines whether cyclist is approaching the gate.
    /// </summary>
    public bool IsApproachingAGate()
    {
        // The gate counts only while it still lies ahead of the current tile.
        return approachingGate != null && approachingGate.StaticData.TilePosition > cyclist.GetCurrentTile();
    }
}
