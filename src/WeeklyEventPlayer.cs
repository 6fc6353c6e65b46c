/*
 * Describes one multiplayer team entry (name, team rating, bike level, team) and round-trips it
 * through a JSON object, with the team stored as a nested JSON string.
 */
using System.Collections;

public class WeeklyEventPlayer
{
    public int TeamRating;
    public int BikeLevel;
    public string Name;
    public TeamData Team;

    public WeeklyEventPlayer()
    {
        // Team starts as a five-cyclist team, so the loaders can fill it in place.
        Team = new TeamData(null, false, true, new int[] { 1, 1, 1, 1, 1 }, -1);
    }

    public string SaveToJSON()
    {
        Hashtable obj = new Hashtable();

        obj["TeamRating"] = TeamRating;
        obj["BikeLevel"] = BikeLevel;
        obj["Name"] = Name;
        obj["Team"] = Team.SaveToJson();

        return MiniJSON.JsonEncode(obj);
    }

    public void LoadFromJSON(string json)
    {
        if (json != null)
        {
            Hashtable obj = (Hashtable)MiniJSON.JsonDecode(json);

            if (obj == null)
            {
                return;
            }

            if (obj.ContainsKey("TeamRating"))
            {
                // Numbers are parsed from their string form, so a non-integer value throws.
                TeamRating = int.Parse(obj["TeamRating"].ToString());
            }

            if (obj.ContainsKey("BikeLevel"))
            {
                BikeLevel = int.Parse(obj["BikeLevel"].ToString());
            }

            if (obj.ContainsKey("Name"))
            {
                Name = obj["Name"].ToString();
            }

            if (obj.ContainsKey("Team"))
            {
                // Loads into the existing Team with jersey id -1. Keys missing from the JSON leave
                // their fields unchanged.
                Team.LoadFromJson(obj["Team"].ToString(), -1);
            }
        }
    }
}
