using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The stage road built by MapBuilder: one road element per map tile (each column of the TMX road
/// row is two map tiles, as in EtapeGateStaticData.TilePosition), with its road type, altitude and
/// tilt, and the gates placed on it. Physics works on gameplay tiles, twice as fine as map tiles.
/// </summary>
public class Map
{
    /// <summary>
    /// Height of one altitude step of the map data, in road element widths. A light slope climbs
    /// one step per tile (about 7 degrees), a hard slope two.
    /// </summary>
    public const float ALTITUDE_STEP_IN_ROAD_ELEMENT_WIDTHS = 0.125f;

    public EtapeData EtapeData;
    public MapSpritesReferences SpritesReferences;

    public GameObject RoadParent;
    public GameObject FirstPlaneParent;

    public List<Gate> Gates = new List<Gate>();
    public Gate FinishingLine;

    public float RoadElementWidthInSceneValues;

    private MapRoadType[] roadTypes;
    private MapRoadType[] averageRoadTypes;
    private int[] altitudes;
    private float[] tilts;
    private EtapeGateData[] gatesByTile;

    public Map(EtapeData etapeData, MapSpritesReferences spritesReferences, MapRoadType[] roadTypesPerTile)
    {
        EtapeData = etapeData;
        SpritesReferences = spritesReferences;
        RoadElementWidthInSceneValues = MapHelpers.PixelValueToSceneValue(spritesReferences.RoadElementWidth);
        roadTypes = roadTypesPerTile;

        // Each tile's type sets the altitude step into the next tile, as SaveHelper builds RawData.
        altitudes = new int[roadTypes.Length + 1];
        for (int i = 0; i < roadTypes.Length; i++)
        {
            altitudes[i + 1] = altitudes[i] + GetAltitudeStep(roadTypes[i]);
        }

        float stepHeight = RoadElementWidthInSceneValues * ALTITUDE_STEP_IN_ROAD_ELEMENT_WIDTHS;
        tilts = new float[roadTypes.Length];
        for (int i = 0; i < roadTypes.Length; i++)
        {
            tilts[i] = Mathf.Atan2((altitudes[i + 1] - altitudes[i]) * stepHeight, RoadElementWidthInSceneValues) * Mathf.Rad2Deg;
        }

        // The averaged type looks at MAP_GENERATION_SMOOTHING_FACTOR tiles centred on the tile.
        averageRoadTypes = new MapRoadType[roadTypes.Length];
        int halfWindow = Globals.MAP_GENERATION_SMOOTHING_FACTOR / 2;
        for (int i = 0; i < roadTypes.Length; i++)
        {
            int sum = 0;
            int count = 0;
            for (int j = i - halfWindow; j <= i + halfWindow; j++)
            {
                if (j >= 0 && j < roadTypes.Length)
                {
                    sum += GetAltitudeStep(roadTypes[j]);
                    count++;
                }
            }
            float average = count > 0 ? (float)sum / count : 0f;
            if (average >= 1.5f) averageRoadTypes[i] = MapRoadType.HARD_ASC;
            else if (average >= 0.5f) averageRoadTypes[i] = MapRoadType.LIGHT_ASC;
            else if (average <= -1.5f) averageRoadTypes[i] = MapRoadType.HARD_DESC;
            else if (average <= -0.5f) averageRoadTypes[i] = MapRoadType.LIGHT_DESC;
            else averageRoadTypes[i] = MapRoadType.FLAT;
        }

        // Gate data by tile; a start line never hides another gate on the same tile.
        gatesByTile = new EtapeGateData[roadTypes.Length];
        if (EtapeData.EtapeGatesData != null)
        {
            for (int i = 0; i < EtapeData.EtapeGatesData.Length; i++)
            {
                EtapeGateData gateData = EtapeData.EtapeGatesData[i];
                int tile = gateData.StaticData.TilePosition;
                if (tile >= 0 && tile < gatesByTile.Length && (gatesByTile[tile] == null || gatesByTile[tile].StaticData.Type == EtapeGateType.GATE_TYPE_START_LINE))
                {
                    gatesByTile[tile] = gateData;
                }
            }
        }
    }

    public int LengthInTiles { get { return roadTypes.Length; } }

    public float LengthInSceneValue { get { return LengthInTiles * RoadElementWidthInSceneValues; } }

    /// <summary>
    /// Scene length of one kilometre of the stage; a stage without a distance counts as one
    /// kilometre long.
    /// </summary>
    public float OneKmOfStageInSceneValues
    {
        get { return EtapeData.StaticData.DistanceKM > 0f ? LengthInSceneValue / EtapeData.StaticData.DistanceKM : LengthInSceneValue; }
    }

    /// <summary>
    /// Scene values per kilometre of the map scale; the callers apply the stage's time-space
    /// curvature on top.
    /// </summary>
    public float SceneValuePerKM { get { return OneKmOfStageInSceneValues; } }

    public float TrackBeginPosition { get { return 0f; } }

    public float TrackEndPosition { get { return LengthInSceneValue; } }

    public EtapeGateData LastGateData { get { return FinishingLine != null ? FinishingLine.Data : null; } }

    /// <summary>
    /// Tiles outside the road read as flat.
    /// </summary>
    public MapRoadType GetRoadType(int tile)
    {
        return tile >= 0 && tile < roadTypes.Length ? roadTypes[tile] : MapRoadType.FLAT;
    }

    public MapRoadType GetAverageRoadType(int tile)
    {
        return tile >= 0 && tile < averageRoadTypes.Length ? averageRoadTypes[tile] : MapRoadType.FLAT;
    }

    /// <summary>
    /// Map tile under a scene position (or the number of tiles in a scene distance).
    /// </summary>
    public int GetRoadTile(float position)
    {
        return Mathf.Max(0, Mathf.FloorToInt(position / RoadElementWidthInSceneValues));
    }

    /// <summary>
    /// Gameplay tile under a scene position: Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER per map
    /// tile.
    /// </summary>
    public int GetRoadTileForGameplay(float position)
    {
        return Mathf.Max(0, Mathf.FloorToInt(position * Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER / RoadElementWidthInSceneValues));
    }

    /// <summary>
    /// Scene distance covered by a number of map tiles.
    /// </summary>
    public float GetTileDistance(int tiles)
    {
        return tiles * RoadElementWidthInSceneValues;
    }

    /// <summary>
    /// Road height at a scene position, interpolated along the tile; flat before the start and
    /// after the end.
    /// </summary>
    public float GetRoadHeight(float position)
    {
        float tilePosition = position / RoadElementWidthInSceneValues;
        float stepHeight = RoadElementWidthInSceneValues * ALTITUDE_STEP_IN_ROAD_ELEMENT_WIDTHS;
        if (tilePosition <= 0f)
        {
            return altitudes[0] * stepHeight;
        }
        if (tilePosition >= roadTypes.Length)
        {
            return altitudes[roadTypes.Length] * stepHeight;
        }
        int tile = (int)tilePosition;
        return Mathf.Lerp(altitudes[tile], altitudes[tile + 1], tilePosition - tile) * stepHeight;
    }

    /// <summary>
    /// Road tilt in degrees at a scene position: positive uphill, negative downhill.
    /// </summary>
    public float GetRoadTilt(float position)
    {
        int tile = Mathf.FloorToInt(position / RoadElementWidthInSceneValues);
        return tile >= 0 && tile < tilts.Length ? tilts[tile] : 0f;
    }

    /// <summary>
    /// The gate whose tile position is the given map tile, or null.
    /// </summary>
    public EtapeGateData GetGate(int tile)
    {
        return tile >= 0 && tile < gatesByTile.Length ? gatesByTile[tile] : null;
    }

    /// <summary>
    /// Clears the gates' rankings and times for a new race.
    /// </summary>
    public void ResetGates()
    {
        if (EtapeData.EtapeGatesData != null)
        {
            EtapeData.Reset();
        }
    }

    private static int GetAltitudeStep(MapRoadType type)
    {
        switch (type)
        {
            case MapRoadType.LIGHT_ASC: return Globals.MAP_GENERATION_TOOL_SMALL_SLOPE_DIFF;
            case MapRoadType.HARD_ASC: return Globals.MAP_GENERATION_TOOL_BIG_SLOPE_DIFF;
            case MapRoadType.LIGHT_DESC: return -Globals.MAP_GENERATION_TOOL_SMALL_SLOPE_DIFF;
            case MapRoadType.HARD_DESC: return -Globals.MAP_GENERATION_TOOL_BIG_SLOPE_DIFF;
            default: return 0;
        }
    }
}
