// Part of the stand-in for the game's Belvinia backend server: what the server holds for the game and the game
// never writes, read from content/ at start:
//   content/catalogue/server.json             application id, version, store key, leaderboard schedules
//   content/catalogue/resources/*.json        arrays of resources (items, IAP packages, settings, training, leagues,
//                                             profile templates)
//   content/files/files.json                  records of the downloadable files [{label, mimetype, Platform, file}];
//                                             a record {bundle, file} stands for one asset bundle per platform of
//                                             server.json "platforms", labelled "<bundle>-<Platform>" (the platform
//                                             manifest bundle when bundle is ""); any other file under content/files/
//                                             is served under its own name as label, with an empty mimetype.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BelviniaServer
{
    public sealed class Catalogue
    {
        public JObject Config = new JObject();
        public List<JObject> Resources = new List<JObject>();
        /// <summary>Downloadable file path by resource id.</summary>
        public Dictionary<string, string> FilePaths = new Dictionary<string, string>();

        public string ApplicationId
        {
            get { return (string)Config["application_id"] ?? "BELVINIA_APP_ID"; }
        }

        public static Catalogue Load(string contentDir)
        {
            var catalogue = new Catalogue();
            string dir = Path.Combine(contentDir, "catalogue");
            string configPath = Path.Combine(dir, "server.json");
            if (File.Exists(configPath)) catalogue.Config = (JObject)Json.Parse(File.ReadAllText(configPath));

            string resourcesDir = Path.Combine(dir, "resources");
            if (Directory.Exists(resourcesDir))
            {
                foreach (var file in Directory.GetFiles(resourcesDir, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                {
                    foreach (JObject resource in (JArray)Json.Parse(File.ReadAllText(file)))
                    {
                        if (resource["id"] == null)
                            resource["id"] = ((string)resource["resource_type"] + "-" + (string)resource["label"]).ToLowerInvariant();
                        catalogue.Resources.Add(resource);
                    }
                }
            }
            catalogue.LoadFiles(Path.Combine(contentDir, "files"));
            return catalogue;
        }

        void LoadFiles(string filesDir)
        {
            if (!Directory.Exists(filesDir)) return;
            var listed = new HashSet<string>(StringComparer.Ordinal);
            string recordsPath = Path.Combine(filesDir, "files.json");
            if (File.Exists(recordsPath))
            {
                foreach (JObject record in (JArray)Json.Parse(File.ReadAllText(recordsPath)))
                {
                    string file = (string)record["file"];
                    listed.Add(file);
                    record.Remove("file");
                    string bundle = (string)record["bundle"];
                    if (bundle == null)
                    {
                        AddFile(record, Path.Combine(filesDir, file));
                        continue;
                    }
                    foreach (string platform in Config["platforms"] as JArray ?? new JArray())
                    {
                        var perPlatform = new JObject
                        {
                            ["label"] = bundle == "" ? platform : bundle + "-" + platform,
                            ["mimetype"] = record["mimetype"] ?? "",
                            ["Platform"] = platform
                        };
                        AddFile(perPlatform, Path.Combine(filesDir, file));
                    }
                }
            }
            foreach (var path in Directory.GetFiles(filesDir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string relative = Path.GetRelativePath(filesDir, path).Replace('\\', '/');
                if (relative == "files.json" || relative.EndsWith(".md") || listed.Contains(relative)) continue;
                AddFile(new JObject { ["label"] = Path.GetFileName(path), ["mimetype"] = "" }, path);
            }
        }

        void AddFile(JObject record, string path)
        {
            var info = new FileInfo(path);
            string id = "file-" + ((string)record["label"] + (string.IsNullOrEmpty((string)record["mimetype"]) ? "" : "." + (string)record["mimetype"])).ToLowerInvariant();
            record["id"] = id;
            record["resource_type"] = "File";
            record["mimetype"] = (string)record["mimetype"] ?? "";
            record["Size"] = info.Length;
            record["creation_time"] = Server.Time(info.LastWriteTimeUtc);
            record["update_time"] = Server.Time(info.LastWriteTimeUtc);
            if (record["properties"] == null) record["properties"] = new JObject();
            FilePaths[id] = path;
            Resources.Add(record);
        }

        public JObject Resource(string label)
        {
            return Resources.FirstOrDefault(r => (string)r["label"] == label);
        }

        public IEnumerable<JObject> OfType(string resourceType)
        {
            return Resources.Where(r => (string)r["resource_type"] == resourceType);
        }

        public JObject Item(string label)
        {
            return Resources.FirstOrDefault(r => (string)r["label"] == label
                && ((string)r["resource_type"] == "Item" || (string)r["resource_type"] == "Currency"));
        }
    }
}
