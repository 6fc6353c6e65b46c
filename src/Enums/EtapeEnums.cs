/// <summary>
/// Stage mode; read as the int "mode" of the stages sheet.
/// </summary>
public enum EtapeType
{
    ETAPE_NORMAL = 0,
    ETAPE_TIME_TRIAL = 1,
    ETAPE_TEAM_TIME_TRIAL = 2
}

/// <summary>
/// Stage profile; read as the int "sub_t" of the stages sheet. Values start at 1
/// (CompetitionThumbView shows iconList[value - 1]).
/// </summary>
public enum EtapeSubType
{
    NORMAL_FLAT = 1,
    NORMAL_BUMPY = 2,
    NORMAL_MOUNTAIN = 3,
    CLOBBERSTONE = 4,
    TIME_TRIAL = 5,
    TEAM_TIME_TRIAL = 6
}

/// <summary>
/// Kind of a gate on the road. NONE (the default) marks a plain road cell.
/// </summary>
public enum EtapeGateType
{
    NONE = 0,
    GATE_TYPE_START_LINE,
    GATE_TYPE_FINISH_LINE,
    GATE_TYPE_INTERMEDIATE_SPRINT,
    GATE_TYPE_RESTOCK,
    GATE_TYPE_MOUNTAIN_HC,
    GATE_TYPE_MOUNTAIN_1,
    GATE_TYPE_MOUNTAIN_2,
    GATE_TYPE_MOUNTAIN_3,
    GATE_TYPE_MOUNTAIN_4
}

/// <summary>
/// Scenery of a stage; read as the int "terrain" of the stages sheet.
/// </summary>
public enum EtapeTerrainType
{
    PLAINS = 0
}

/// <summary>
/// Finish of a stage; read as the int "finish" of the stages sheet.
/// </summary>
public enum EtapeFinishType
{
    ETAPE_FINISH_FLAT = 0
}

/// <summary>
/// Road tile type. The first seven values are indexed by MapRoadType_TMXMapping.tmxValues
/// ("2", "4", "12", "6", "14", "40", "41"), so their order must not change.
/// </summary>
public enum MapRoadType
{
    FLAT = 0,
    LIGHT_ASC = 1,
    LIGHT_DESC = 2,
    HARD_ASC = 3,
    HARD_DESC = 4,
    SECOND_TYPE_OF_ROAD_BEGINING = 5,
    SECOND_TYPE_OF_ROAD_ENDING = 6,
    HARD_ASC_BEGIN,
    HARD_ASC_END,
    LIGHT_ASC_BEGIN,
    LIGHT_ASC_END,
    HARD_DESC_BEGIN,
    HARD_DESC_END,
    LIGHT_DESC_BEGIN,
    LIGHT_DESC_END
}

/// <summary>
/// Lanes a cyclist state aims for (cast to int for Cyclist.TargetLane; the road has
/// Globals.ROAD_LANES_NUMBER lanes, 0 to 8). NULL (-1) means no target lane.
/// </summary>
public enum RoadLane
{
    NULL = -1,
    RIGHT = 1,
    CENTER_RIGHT = 3,
    CENTER_INSIDE = 4
}
