/*
 * Keeps one group of cyclists: its members, its type, a velocity and intermediate times stored one
 * slot per five map tiles. Position properties read the cyclist list as ordered from front to
 * back, which is the order GroupManager.UpdateGroups sorts it into. UpdateVelocity takes the speed
 * of a leading cyclist, and for a peloton replaces it with a fixed speed for the road type under
 * that cyclist. UpdateIntermediateTimes records a time each time the group reaches a higher tile.
 * GetIntermediateTime reads those times back, falling back to earlier slots.
 */
using System;
using System.Collections.Generic;

//=========================================================================
// CLASS: Group
// 
// Represents a group of cyclists
//=========================================================================
public class Group
{
    // PUBLIC FIELDS

    public GroupType Type;
    /// <summary>
    /// Ordered by descending x after each GroupManager update, so index 0 is the front cyclist and
    /// the last index is the back.
    /// </summary>
    public List<Cyclist> Cyclists = new List<Cyclist>();
    /// <summary>
    /// One slot per five tiles, sized by integer division: a 52-tile map gives 10 slots.
    /// </summary>
    public float[] IntermediateTimes;
    /// <summary>
    /// Velocity as taken from a cyclist, before UpdateVelocity replaces a peloton's Velocity with a
    /// terrain value.
    /// </summary>
    public float DisplayVelocity;


    // PRIVATE FIELDS

    private int currentTile = -1;
    /// <summary>
    /// Starts at the flat-road peloton speed until UpdateVelocity runs.
    /// </summary>
    public float Velocity = 60f;


    //**
    // CONSTRUCTORS
    //**
    public Group(int mapLengthInTiles, GroupType groupType = GroupType.UNKNOWN)
    {
        // Reset sets Type to UNKNOWN, so it must run before the requested type is assigned.
        Reset();
        Type = groupType;
        IntermediateTimes = new float[mapLengthInTiles / 5];
    }

    /// <summary>
    /// Stays -1 until UpdateIntermediateTimes or AssignIntermediateTimes stores a tile.
    /// </summary>
    public int CurrentTileCalculatingIntermediateTimes
    {
        get
        {
            return currentTile;
        }
    }

    /// <summary>
    /// Assign average velocity of this group by taking velocity of leading cyclist or velocity on current tile if it is peloton
    /// </summary>
    public void UpdateVelocity()
    {
        // Fallback for when every cyclist is building a sprint train and the loop below finds
        // nobody.
        if (Cyclists.Count > 0)
            Velocity = Cyclists[0].ForwardVelocity;
        for (int i = 0; i < Cyclists.Count; i++)
        {
            Cyclist cyclist = Cyclists[i];
            if (cyclist.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN && cyclist.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER)
            {
                Velocity = cyclist.ForwardVelocity;
                break;
            }
        }

        MapRoadType type = MapRoadType.FLAT;
        Cyclist leading = null;
        // A peloton instead uses the first cyclist at or behind GroupBegining who is not in a
        // sprint train, and also takes that cyclist's road type; if none qualifies, the type stays
        // FLAT.
        if (Type == GroupType.PELOTON)
        {
            for (int i = 0; i < Cyclists.Count; i++)
            {
                Cyclist cyclist = Cyclists[i];
                if (cyclist.Position.x <= GroupBegining && cyclist.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN && cyclist.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER)
                {
                    leading = cyclist;
                    Velocity = cyclist.ForwardVelocity;
                    type = cyclist.GetCurrentRoadType();
                    break;
                }
            }
        }

        // Captured before the terrain override below, so it keeps the real cyclist speed.
        DisplayVelocity = Velocity;

        if (Type == GroupType.PELOTON)
        {
            // Only a peloton gets fixed speeds. For example, any HARD_ASC road type gives 42. A
            // road type not listed leaves the cyclist's velocity in place.
            switch (type)
            {
                case MapRoadType.FLAT:
                case MapRoadType.SECOND_TYPE_OF_ROAD_BEGINING:
                case MapRoadType.SECOND_TYPE_OF_ROAD_ENDING:
                    Velocity = 60f;
                    break;
                case MapRoadType.HARD_ASC:
                case MapRoadType.HARD_ASC_BEGIN:
                case MapRoadType.HARD_ASC_END:
                    Velocity = 42f;
                    break;
                case MapRoadType.LIGHT_ASC:
                case MapRoadType.LIGHT_ASC_BEGIN:
                case MapRoadType.LIGHT_ASC_END:
                    Velocity = 51f;
                    break;
                case MapRoadType.HARD_DESC:
                case MapRoadType.HARD_DESC_BEGIN:
                case MapRoadType.HARD_DESC_END:
                    Velocity = 75f;
                    break;
                case MapRoadType.LIGHT_DESC:
                case MapRoadType.LIGHT_DESC_BEGIN:
                case MapRoadType.LIGHT_DESC_END:
                    Velocity = 69f;
                    break;
            }
        }
    }

    /// <summary>
    /// An empty group gives 0. A peloton's front is the first cyclist for whom
    /// ShouldBeCountedAsPelotonBegining returns true, or else the back cyclist. Other groups use
    /// the first cyclist not in a sprint train, or else the front cyclist.
    /// </summary>
    public float GroupBegining
    {
        get
        {
            if (Cyclists.Count == 0) return 0;
            if (Type == GroupType.PELOTON)
            {
                float pos = Cyclists[Cyclists.Count - 1].Position.x;
                for (int i = 0; i < Cyclists.Count; i++)
                {
                    if (Cyclists[i].ShouldBeCountedAsPelotonBegining())
                    {
                        pos = Cyclists[i].Position.x;
                        break;
                    }
                }

                return pos;
            }
            else
            {
                float pos = Cyclists[0].Position.x;
                for (int i = 0; i < Cyclists.Count; i++)
                {
                    if (Cyclists[i].State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN && Cyclists[i].State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER)
                    {
                        pos = Cyclists[i].Position.x;
                        break;
                    }
                }

                return pos;
            }
        }
    }

    /// <summary>
    /// An empty group gives 0; otherwise this is the x of the back cyclist.
    /// </summary>
    public float GroupEnding
    {
        get
        {
            if (Cyclists.Count == 0) return 0;
            return Cyclists[Cyclists.Count - 1].Position.x;
        }
    }

    //we use this for gap calculation
    //if group is stretched it will ensure that the gap will be calculated properly as cyclists are not equaly spread in stretched group
    public float GroupCenter
    {
        get
        {
            if (Cyclists.Count == 0) return 0;
            if (Cyclists.Count == 1) return Cyclists[0].Position.x;
            // Midpoint of front and back: a front of 100 and a back of 80 gives 90.
            return GroupEnding + (GroupBegining - GroupEnding) * 0.5f;
        }
    }

    public int CyclistsCount
    {
        get
        {
            return Cyclists.Count;
        }
    }

    public void Reset()
    {
        Cyclists.Clear();
        Type = GroupType.UNKNOWN;
    }

    /// <summary>
    /// Uses the transform's local x rather than Position. Bands are tenths of the group length.
    /// With a front of 100 and a back of 80, a step is 2: below 80 is BEHIND, below 82 is BACK,
    /// below 90 is MIDDLE, below 94 is FRONT, and the rest is AHEAD.
    /// </summary>
    public GroupPositioning PositioningForCyclist(Cyclist cyclist)
    {
        float cyclistPosX = cyclist.transform.localPosition.x;
        float groupBeginning = GroupBegining;
        float groupEnding = GroupEnding;

        if (cyclistPosX < groupEnding)
            return GroupPositioning.BEHIND;

        float gap = (groupBeginning - groupEnding) / 10f;
        if (cyclistPosX < groupEnding + gap)
            return GroupPositioning.BACK;

        if (cyclistPosX < groupEnding + gap * 5)
            return GroupPositioning.MIDDLE;

        if (cyclistPosX < groupEnding + gap * 7)
            return GroupPositioning.FRONT;

        return GroupPositioning.AHEAD;
    }

    /// <summary>
    /// A null group sorts before any group; otherwise groups order by the integer value of Type.
    /// </summary>
    public static int CompareByType(Group group, Group other)
    {
        if (group == null)
        {
            if (other == null)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }
        else
        {
            if (other == null)
                return 1;

            if (group.Type == other.Type)
            {
                return 0;
            }
            else if ((int)group.Type > (int)other.Type)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    public bool HasJersey(JerseyType jersey)
    {
        for (int i = 0; i < Cyclists.Count; i++)
            if (Cyclists[i].Data.JerseyType == jersey)
                return true;
        return false;
    }

    /// <summary>
    /// True for any jersey other than the team jersey or the unknown one.
    /// </summary>
    public bool HasImportantJersey()
    {
        for (int i = 0; i < Cyclists.Count; i++)
        {
            if (Cyclists[i].Data.JerseyType != JerseyType.TEAM_JERSEY && Cyclists[i].Data.JerseyType != JerseyType.UNKNOWN_JERSEY)
                return true;
        }

        return false;
    }

    public int GetCyclistsDoingAction(CyclistActionType action)
    {
        int cyclistsDoingAction = 0;
        if (Cyclists != null)
        {
            for (int i = 0; i < Cyclists.Count; i++)
            {
                if (Cyclists[i].State.GetActionType() == action)
                    cyclistsDoingAction++;
            }
        }

        return cyclistsDoingAction;
    }

    /// <summary>
    /// Only an increase in tile counts. The time goes into the slot of the tile stored before the
    /// call. C# integer division truncates, so the starting value -1 gives slot 0. For example,
    /// with a stored tile of 9 and a call with 10, slot 1 gets the time and the stored tile becomes
    /// 10.
    /// </summary>
    public void UpdateIntermediateTimes(int _currentTile, float _currentTime)
    {
        if (currentTile < _currentTile)
        {
            int index = currentTile / 5;
            if (index >= 0 && index < IntermediateTimes.Length)
            {
                IntermediateTimes[index] = _currentTime;
            }
            currentTile = _currentTile;
        }
    }

    /// <summary>
    /// The tile's slot is clamped into range. A slot holding 0 means no time, so the search walks
    /// back to the nearest earlier positive slot. For example, tile 23 with slot 4 empty and slot 3
    /// holding 41.5 returns 41.5. With no time at all, the assert expects the last cyclist to have
    /// finished, and 0 is returned.
    /// </summary>
    public float GetIntermediateTime(int tile)
    {
        int index = tile / 5;
        index = index < 0 ? 0 : (index >= IntermediateTimes.Length ? IntermediateTimes.Length - 1 : index);
        if (IntermediateTimes[index] > 0)
            return IntermediateTimes[index];
        else
        {
            for (int i = index - 1; i >= 0; i--)
            {
                if (IntermediateTimes[i] > 0)
                    return IntermediateTimes[i];
            }

            Helpers.AssertError(Cyclists != null && Cyclists.Count > 0 && Cyclists[Cyclists.Count - 1].Finished, "Group::GetIntermediateTime - wrong index!");
            return 0;
        }
    }

    /// <summary>
    /// Copies only the slots both arrays share, then takes over the tile counter, so a group split
    /// off another continues its timing.
    /// </summary>
    public void AssignIntermediateTimes(float[] times, int _currentTile)
    {
        for (int i = 0; i < times.Length && i < IntermediateTimes.Length; i++)
            IntermediateTimes[i] = times[i];
        currentTile = _currentTile;
    }

    /// <summary>
    /// Returns true for an empty group.
    /// </summary>
    public bool AllCyclistsFinished()
    {
        for (int i = 0; i < Cyclists.Count; i++)
        {
            if (!Cyclists[i].Finished)
                return false;
        }

        return true;
    }


}
