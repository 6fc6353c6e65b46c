// Replacement for fastJSONModBelvinia (the Belvinia SDK's modified fastJSON; not rebuilt): the members the SDK's
// JSONConverter calls (JSON.RegisterCustomType, JSON.ToJSON, JSONParameters, JsonParser.Decode), handing the work on
// to Newtonsoft.Json. Decode gives Dictionary<string,object>, List<object>, long, double, string, bool or null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace fastJSONModBelvinia
{
    public delegate string Serialize(object data);

    public delegate object Deserialize(string data);

    public sealed class JSONParameters
    {
        /// <summary>
        /// ToJSON never reads UseExtensions, so no type metadata is written; fastJSON with this
        /// flag set adds $type entries to its output.
        /// </summary>
        public bool UseExtensions = true;
        public bool SerializeNullValues = true;
        public List<Type> IgnoreAttributes = new List<Type>();
    }

    public static class JSON
    {
        static readonly Dictionary<Type, Serialize> serializers = new Dictionary<Type, Serialize>();
        /// <summary>
        /// The deserializers are kept, but nothing here reads them, since CustomTypeConverter
        /// cannot read; fastJSON uses them to turn JSON back into objects of the registered types.
        /// </summary>
        static readonly Dictionary<Type, Deserialize> deserializers = new Dictionary<Type, Deserialize>();

        public static void RegisterCustomType(Type type, Serialize serializer, Deserialize deserializer)
        {
            serializers[type] = serializer;
            deserializers[type] = deserializer;
        }

        public static string ToJSON(object obj, JSONParameters parameters)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = parameters.SerializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
                ContractResolver = new IgnoringResolver(parameters.IgnoreAttributes),
                Converters = new List<JsonConverter> { new CustomTypeConverter() },
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// Writes the values of the registered types through their registered serializer, as JSON strings.
        /// </summary>
        sealed class CustomTypeConverter : JsonConverter
        {
            public override bool CanRead { get { return false; } }

            public override bool CanConvert(Type objectType)
            {
                return serializers.ContainsKey(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                Serialize write;
                // A boxed DateTime? arrives as a DateTime, so the value's own type is looked up first.
                if (value == null || !serializers.TryGetValue(value.GetType(), out write))
                {
                    writer.WriteNull();
                    return;
                }
                writer.WriteValue(write(value));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        sealed class IgnoringResolver : DefaultContractResolver
        {
            readonly List<Type> ignored;

            public IgnoringResolver(List<Type> ignored)
            {
                this.ignored = ignored ?? new List<Type>();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                foreach (Type attribute in ignored)
                {
                    if (member.IsDefined(attribute, true))
                    {
                        property.Ignored = true;
                    }
                }
                return property;
            }
        }
    }

    public class JsonParser
    {
        readonly string json;

        public JsonParser(string json)
        {
            this.json = json;
        }

        public object Decode()
        {
            string text = json;
            if (text != null && text.Length > 0 && text[0] == '\uFEFF')
            {
                text = text.Substring(1);
            }
            using (var reader = new JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                JToken token = JToken.ReadFrom(reader);
                if (reader.Read() && reader.TokenType != JsonToken.Comment)
                {
                    throw new JsonReaderException("Unexpected text after the JSON value");
                }
                return ToPlain(token);
            }
        }

        static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dictionary[property.Name] = ToPlain(property.Value);
                    }
                    return dictionary;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                case JTokenType.Integer:
                    object integer = ((JValue)token).Value;
                    return integer is long ? integer : (object)Convert.ToDouble(integer);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value);
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value == null ? null : Convert.ToString(((JValue)token).Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
