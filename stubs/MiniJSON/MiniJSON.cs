// Stand-in for the global MiniJSON class (Hashtable flavour; outside library, not rebuilt): JsonDecode gives Hashtable,
// ArrayList, double, string, bool or null, and null for text that is not JSON; JsonEncode writes dictionaries, lists,
// strings, numbers (invariant culture), bools and null. The parsing and writing are handed on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
    public static object JsonDecode(string json)
    {
        if (json == null)
        {
            return null;
        }
        try
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                JToken token = JToken.ReadFrom(reader);
                if (reader.Read())
                {
                    return null;
                }
                return ToPlain(token);
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string JsonEncode(object json)
    {
        return JsonConvert.SerializeObject(json);
    }

    static object ToPlain(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var table = new Hashtable();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    table[property.Name] = ToPlain(property.Value);
                }
                return table;
            case JTokenType.Array:
                var list = new ArrayList();
                foreach (JToken item in (JArray)token)
                {
                    list.Add(ToPlain(item));
                }
                return list;
            case JTokenType.Integer:
            case JTokenType.Float:
                return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
            case JTokenType.Boolean:
                return (bool)((JValue)token).Value;
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
        }
    }
}
