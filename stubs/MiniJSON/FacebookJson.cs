// Stand-in for Facebook.MiniJSON.Json (ships with the Facebook SDK; not rebuilt): Deserialize gives
// Dictionary<string,object>, List<object>, long, double, string, bool or null (null for text that is not JSON).
// Parsing is handed on to the fastJSON replacement's parser.
using System;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                return new fastJSONModBelvinia.JsonParser(json).Decode();
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }
    }
}
