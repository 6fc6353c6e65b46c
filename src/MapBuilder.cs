using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using FenvaLin.ResourcesManagement;

/// <summary>
/// Builds the race Map of a stage from its TMX map text: the road row gives the road type of each
/// map tile (each TMX column is doubled, as in SaveHelper), and the stage's gate data gives the
/// gates, which get their track gate objects from GameplayController's prefabs.
/// </summary>
public static class MapBuilder
{
    public static bool IsTileAscending(MapRoadType type)
    {
        return type == MapRoadType.LIGHT_ASC || type == MapRoadType.HARD_ASC;
    }

    public static bool IsTileDescending(MapRoadType type)
    {
        return type == MapRoadType.LIGHT_DESC || type == MapRoadType.HARD_DESC;
    }

    public static Map CreateMap(EtapeData etapeData, string mapFileText)
    {
        // Stages whose gates were not read yet get them from the same map text.
        if (etapeData.EtapeGatesData == null || etapeData.EtapeGatesData.Length == 0)
        {
            SaveHelper.LoadStaticEtapeGatesAndMessages(etapeData.StaticData, mapFileText);
            etapeData.EtapeGatesData = new EtapeGateData[etapeData.StaticData.EtapeGatesStaticData.Length];
            for (int i = 0; i < etapeData.EtapeGatesData.Length; i++)
            {
                etapeData.EtapeGatesData[i] = new EtapeGateData(etapeData.StaticData.EtapeGatesStaticData[i]);
            }
        }

        Map map = new Map(etapeData, LoadSpritesReferences(etapeData.StaticData.EnvironmentTypeName), ReadRoadTypes(mapFileText));
        map.RoadParent = new GameObject("Road");
        map.FirstPlaneParent = new GameObject("FirstPlane");

        for (int i = 0; i < etapeData.EtapeGatesData.Length; i++)
        {
            Gate gate = CreateGate(map, etapeData.EtapeGatesData[i]);
            map.Gates.Add(gate);
            if (gate.IsFinishingLine())
            {
                map.FinishingLine = gate;
            }
        }
        // Gates are kept in road order, nearest to the start first.
        map.Gates.Sort((a, b) => a.Position.x.CompareTo(b.Position.x));

        return map;
    }

    /// <summary>
    /// The environment's sprite references from PrefabDatabase; an environment that registered
    /// none gets the default settings.
    /// </summary>
    private static MapSpritesReferences LoadSpritesReferences(string environmentName)
    {
        MapSpritesReferences references = Singleton<PrefabDatabase>.Instance.Spawn<MapSpritesReferences>("MapSpritesReferences_" + environmentName);
        if (references == null)
        {
            references = new GameObject("MapSpritesReferences_" + environmentName).AddComponent<MapSpritesReferences>();
        }
        return references;
    }

    /// <summary>
    /// Reads the second line of the map's CSV data (the road row), each value twice, as
    /// SaveHelper.LoadStaticEtapeGatesAndMessages reads it.
    /// </summary>
    private static MapRoadType[] ReadRoadTypes(string mapFileText)
    {
        using (XmlReader xmlReader = XmlReader.Create(new StringReader(mapFileText)))
        {
            while (xmlReader.Read())
            {
                if (xmlReader.IsStartElement() && xmlReader.Name == "data")
                {
                    xmlReader.Read();
                    StringReader csvReader = new StringReader(xmlReader.Value);
                    csvReader.ReadLine();
                    // Split as SaveHelper splits it, so the trailing comma's empty cell is a flat tile
                    // here too and the road matches the stage's RawData.
                    string[] roadRow = csvReader.ReadLine().Split(new char[] { ',' });
                    MapRoadType[] roadTypes = new MapRoadType[roadRow.Length * Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER];
                    for (int i = 0; i < roadTypes.Length; i++)
                    {
                        roadTypes[i] = MapRoadType_TMXMapping.GetMapRoadType(roadRow[i / Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER].Trim());
                    }
                    return roadTypes;
                }
            }
        }
        throw new InvalidDataException("MapBuilder::ReadRoadTypes - the map has no data element");
    }

    private static Gate CreateGate(Map map, EtapeGateData gateData)
    {
        GameplayController gc = GameplayController.Instance;
        MapRoadType roadType = map.GetRoadType(gateData.StaticData.TilePosition);
        bool hardAscent = roadType == MapRoadType.HARD_ASC;
        bool lightAscent = roadType == MapRoadType.LIGHT_ASC;

        GameObject prefab = null;
        if (gateData.StaticData.IsFinishLine || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE)
        {
            prefab = hardAscent ? gc.TrackGateHardAscFinishPrefab : lightAscent ? gc.TrackGateLightAscFinishPrefab : gc.TrackGateFinishPrefab;
        }
        else if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT)
        {
            prefab = hardAscent ? gc.TrackGateHardAscIntermediateSprintPrefab : lightAscent ? gc.TrackGateLightAscIntermediateSprintPrefab : gc.TrackGateIntermediateSprintPrefab;
        }
        else if (gateData.StaticData.IsMountainGate())
        {
            prefab = hardAscent ? gc.TrackGateHardAscMountainPrefab : lightAscent ? gc.TrackGateLightAscMountainPrefab : gc.TrackGateMountainPrefab;
        }
        else if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK)
        {
            prefab = gc.RestockZonePrefab;
        }

        GameObject gateObject = prefab != null ? UnityEngine.Object.Instantiate<GameObject>(prefab) : new GameObject();
        gateObject.name = "Gate - " + gateData.StaticData.Type + " - " + gateData.StaticData.TilePosition;
        gateObject.transform.SetParent(map.RoadParent.transform, false);

        // Riders cross a gate when they leave its tile.
        float x = map.GetTileDistance(gateData.StaticData.TilePosition + 1);
        Gate gate = gateObject.AddComponent<Gate>();
        gate.Data = gateData;
        gate.Position = new Vector2(x, map.GetRoadHeight(x));
        gateObject.transform.localPosition = new Vector3(gate.Position.x, gate.Position.y, 0f);
        return gate;
    }
}
