// Part of the stand-in for the game's Belvinia backend server: the entity store, one JSON file
// ({collection: [entity, ...]}) in the server's data folder, written after every call that changed it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelviniaServer
{
    public sealed class Store
    {
        readonly string path;
        readonly JObject root;
        string saved;

        Store(string path, JObject root)
        {
            this.path = path;
            this.root = root;
            saved = root.ToString(Formatting.None);
        }

        public static Store Open(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var root = File.Exists(path) ? (JObject)Json.Parse(File.ReadAllText(path)) : new JObject();
            return new Store(path, root);
        }

        JArray Collection(string name)
        {
            if (!(root[name] is JArray array))
                root[name] = array = new JArray();
            return array;
        }

        public IEnumerable<JObject> All(string collection)
        {
            return Collection(collection).OfType<JObject>().ToList();
        }

        public JObject Find(string collection, string id)
        {
            return id == null ? null : Collection(collection).OfType<JObject>().FirstOrDefault(e => (string)e["id"] == id);
        }

        /// <summary>Stores the entity, giving it a new id unless it has one.</summary>
        public JObject Add(string collection, JObject entity)
        {
            if (string.IsNullOrEmpty((string)entity["id"]))
                entity["id"] = NewId();
            Collection(collection).Add(entity);
            return entity;
        }

        public void Remove(string collection, JObject entity)
        {
            var array = Collection(collection);
            var stored = array.OfType<JObject>().FirstOrDefault(e => ReferenceEquals(e, entity) || (string)e["id"] == (string)entity["id"]);
            if (stored != null) array.Remove(stored);
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        public void Save()
        {
            var text = root.ToString(Formatting.Indented);
            if (text == saved) return;
            var temp = path + ".tmp";
            File.WriteAllText(temp, text);
            File.Move(temp, path, true);
            saved = text;
        }
    }

    /// <summary>
    /// The query of a collection call: "name=value" (a comma list means any of them), "name__gt=" and
    /// "name__lt=" for greater and lesser, "name__cast=int|float|bool|string", "search.name=" (equals),
    /// "limit", "offset"; "properties=a,b" picks profile properties of a score listing and is no filter.
    /// A name addresses the entity's own field, else the same key of its "properties", else of its "content".
    /// </summary>
    public static class Query
    {
        static readonly HashSet<string> NotFilters = new HashSet<string> { "limit", "offset", "properties" };

        public static IEnumerable<JObject> Apply(IEnumerable<JObject> entities, NameValueCollection query, params string[] ignored)
        {
            var result = entities.Where(e => Matches(e, query, ignored));
            return Page(result, query);
        }

        public static IEnumerable<JObject> Page(IEnumerable<JObject> entities, NameValueCollection query)
        {
            if (int.TryParse(query["offset"], out int offset)) entities = entities.Skip(offset);
            if (int.TryParse(query["limit"], out int limit) && limit > 0) entities = entities.Take(limit);
            return entities;
        }

        public static bool Matches(JObject entity, NameValueCollection query, params string[] ignored)
        {
            foreach (string key in query.AllKeys)
            {
                if (key == null || NotFilters.Contains(key) || ignored.Contains(key) || key.EndsWith("__cast")) continue;
                string value = query[key];
                string name = key.StartsWith("search.") ? key.Substring(7) : key, op = "eq";
                if (key.EndsWith("__gt")) { name = key.Substring(0, key.Length - 4); op = "gt"; }
                else if (key.EndsWith("__lt")) { name = key.Substring(0, key.Length - 4); op = "lt"; }
                string cast = query[name + "__cast"];
                var token = Field(entity, name);
                if (op == "eq")
                {
                    if (!value.Split(',').Any(v => Equal(token, v, cast))) return false;
                }
                else
                {
                    if (token == null || token.Type == JTokenType.Null) return false;
                    if (!double.TryParse(token.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double a)
                        || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double b)) return false;
                    if (op == "gt" ? !(a > b) : !(a < b)) return false;
                }
            }
            return true;
        }

        public static JToken Field(JObject entity, string name)
        {
            var token = entity[name];
            if (token == null && entity["properties"] is JObject properties) token = properties[name];
            if (token == null && entity["content"] is JObject content) token = content[name];
            return token;
        }

        static bool Equal(JToken token, string value, string cast)
        {
            if (token == null || token.Type == JTokenType.Null) return false;
            string text = token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false") : token.ToString();
            if (cast == "int" || cast == "float" || token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
            {
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double a)
                    && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double b)) return a == b;
            }
            if (cast == "bool" || token.Type == JTokenType.Boolean)
                return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
            return text == value;
        }
    }
}
