/// <summary>
/// Translates between map tile strings and MapRoadType. GetMapRoadType casts the matched array
/// index to the enum, so "12" yields the value with ordinal 2, and unmatched strings give FLAT.
/// GetMapRoadString covers five types and returns "2" for any other.
/// </summary>
public static class MapRoadType_TMXMapping
{
    public static string[] tmxValues = new string[] {
    "2", "4", "12", "6", "14", "40", "41" };



    public static MapRoadType GetMapRoadType(string tmx_value)
    {
        for (int i = 0; i < tmxValues.Length; i++)
        {
            if (tmx_value.Equals(tmxValues[i]))
                return (MapRoadType)i;
        }


        return MapRoadType.FLAT;
    }


    public static string GetMapRoadString(MapRoadType type)
    {
        switch (type)
        {
            case MapRoadType.FLAT:
                return "2";
            case MapRoadType.LIGHT_ASC:
                return "4";
            case MapRoadType.LIGHT_DESC:
                return "12";
            case MapRoadType.HARD_ASC:
                return "6";
            case MapRoadType.HARD_DESC:
                return "14";
        }

        return "2";
    }
}
