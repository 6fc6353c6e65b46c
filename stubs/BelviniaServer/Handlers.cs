// Part of the stand-in for the game's Belvinia backend server: the calls. Each one reads the stored entities,
// the catalogue and the request, and answers from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BelviniaServer
{
    public sealed partial class Server
    {
        Reply Route(Call c)
        {
            string m = c.Method;
            switch (c.Seg(0))
            {
                case "accounts":
                    if (m == "POST" && c.Path.Count == 1) return CreateAccount(c);
                    if (m == "PUT" && c.Path.Count == 2) return UpdateAccount(c, c.Seg(1));
                    break;
                case "sessions":
                    if (m == "POST" && c.Path.Count == 1) return Login(c);
                    if (m == "DELETE") return Logout(c);
                    break;
                case "oauth":
                    if (m == "POST" && c.Seg(1) == "sessions") return OAuthLogin(c);
                    if (m == "POST" && c.Seg(1) == "accounts") return OAuthLink(c);
                    if (m == "GET" && c.Path.Count == 3) return OAuthIsUsed(c.Seg(1), c.Seg(2));
                    break;
                case "profiles":
                    if (m == "POST" && c.Path.Count == 1) return CreateProfile(c);
                    if (m == "GET" && c.Seg(2) == "count") return Reply.Text(ListProfiles(c).Count().ToString());
                    if (m == "GET" && c.Path.Count == 2) return Reply.Json(new JArray(Query.Page(ListProfiles(c), c.Query)));
                    if (m == "GET" && c.Path.Count == 3) return Reply.Json(new JArray(ListProfiles(c).FirstOrDefault(p => (string)p["id"] == c.Seg(2)) ?? throw NotFound("Profile")));
                    if (m == "PUT" && c.Path.Count >= 2) return UpdateProfile(c, c.Path[c.Path.Count - 1]);
                    break;
                case "resources":
                    if (m == "GET" && c.Seg(2) == "count") return Reply.Text(ListResources(c).Count().ToString());
                    if (m == "GET" && c.Path.Count <= 2) return Reply.Json(new JArray(Query.Page(ListResources(c), c.Query)));
                    break;
                case "files":
                    if (m == "GET" && c.Path.Count == 2) return FileContent(c.Seg(1));
                    break;
                case "relations":
                    RequireSession(c);
                    if (m == "GET" && c.Path.Count == 2) return RelationElements(c);
                    if (m == "GET" && c.Path.Count == 3) return Reply.Json(new JArray(Query.Apply(Relation(c.Seg(2)), c.Query)));
                    if (m == "POST" && (c.Path.Count == 1 || (c.Path.Count == 2 && c.Seg(1) == "multiple"))) return CreateRelationElements(c);
                    if (m == "PUT" && c.Path.Count == 3) return UpdateRelationElement(c, c.Seg(1), c.Seg(2));
                    if (m == "DELETE" && c.Path.Count == 2) return DeleteRelation(c.Seg(1), null);
                    if (m == "DELETE" && c.Path.Count == 3) return DeleteRelation(c.Seg(1), c.Seg(2));
                    break;
                case "states":
                    RequireSession(c);
                    if (m == "POST" && c.Path.Count == 2) return ApplyState(c, c.Seg(1));
                    if (m == "GET" && c.Path.Count == 2) return Reply.Json(new JArray(Query.Apply(Store.All("states"), c.Query)));
                    break;
                case "inventories":
                    if (m == "GET" && c.Path.Count == 2) return Reply.Json(Inventory(c, c.Seg(1))["items"]);
                    if (m == "POST" && c.Path.Count == 3 && c.Seg(2) == "add") return AddItems(c, c.Seg(1));
                    if (m == "POST" && c.Path.Count == 3 && c.Seg(2) == "remove") return RemoveItems(c, c.Seg(1));
                    break;
                case "transactions":
                    if (m == "POST" && c.Path.Count == 1) return BuyItem(c);
                    break;
                case "iap":
                    if (m == "POST" && c.Seg(1) == "transactions" && c.Path.Count == 2) return StartIAP(c);
                    if (m == "PUT" && c.Seg(1) == "transactions" && c.Path.Count == 3) return VerifyIAP(c, c.Seg(2));
                    break;
                case "leaderboards":
                    if (m == "GET" && c.Path.Count == 4 && c.Seg(2) == "name") { RequireSession(c); return Reply.Json(Leaderboard(c.Seg(3))); }
                    if (c.Seg(2) == "scores") return LeaderboardScores(c, c.Seg(1));
                    break;
                case "leagues":
                    RequireSession(c);
                    if (c.Path.Count == 3 && m == "GET") return Reply.Json(LeagueInfo(c.Seg(2)));
                    if (c.Path.Count == 4 && c.Seg(3) == "scores" && m == "GET") return LeagueGroupScores(c, c.Seg(2));
                    if (c.Path.Count == 4 && c.Seg(3) == "scores" && m == "POST") return SubmitLeagueScore(c, c.Seg(2));
                    break;
                case "messages":
                    RequireSession(c);
                    RollSeasons();
                    if (m == "GET" && c.Path.Count == 2) return Reply.Json(new JArray(Query.Apply(Store.All("messages"), c.Query)));
                    if (m == "POST" && c.Path.Count == 3 && c.Seg(2) == "receive") return ReceiveAttachments(c, c.Seg(1));
                    if (m == "DELETE" && c.Path.Count == 2) return DeleteMessage(c.Seg(1));
                    break;
                case "version":
                    if (m == "GET") return Reply.Json(new JObject { ["version"] = (string)Catalogue.Config["version"] ?? "1", ["server_time"] = Now() });
                    break;
            }
            throw new ApiError(404, "Not found", "No such call: " + c.Method + " /" + string.Join("/", c.Path));
        }

        // ---------------------------------------------------------------------------------------------------
        // Accounts, sessions, OAuth

        Reply CreateAccount(Call c)
        {
            var body = c.BodyObject;
            string email = (string)body["email_address"];
            if (string.IsNullOrEmpty(email)) throw new ApiError(400, "Bad request", "email_address is required");
            if (Store.All("accounts").Any(a => (string)a["email_address"] == email))
                throw new ApiError(409, "Conflict", "An account with this email address exists");
            var account = Store.Add("accounts", new JObject
            {
                ["email_address"] = email,
                ["password"] = (string)body["password"],
                ["fullname"] = (string)body["fullname"],
                ["created"] = Now()
            });
            return Reply.Json(Public(account), 201);
        }

        Reply UpdateAccount(Call c, string id)
        {
            var session = RequireSession(c);
            var account = Store.Find("accounts", id) ?? throw NotFound("Account");
            if ((string)session["account_id"] != id) throw new ApiError(403, "Forbidden", "Not your account");
            foreach (var p in c.BodyObject.Properties())
                if (p.Name != "id" && p.Name != "created") account[p.Name] = p.Value;
            return Reply.Json(Public(account));
        }

        static JObject Public(JObject account)
        {
            var copy = (JObject)account.DeepClone();
            copy.Remove("password");
            return copy;
        }

        Reply Login(Call c)
        {
            var body = c.BodyObject;
            var account = Store.All("accounts").FirstOrDefault(a => (string)a["email_address"] == (string)body["email_address"]);
            if (account == null) throw NotFound("Account");
            if ((string)account["password"] != (string)body["password"])
                throw new ApiError(401, "Unauthorized", "Wrong password");
            return Reply.Json(NewSession(account, (string)body["application_id"]), 201);
        }

        JObject NewSession(JObject account, string applicationId)
        {
            return Store.Add("sessions", new JObject
            {
                ["token"] = Guid.NewGuid().ToString("N"),
                ["account_id"] = account["id"],
                ["application_id"] = string.IsNullOrEmpty(applicationId) ? Catalogue.ApplicationId : applicationId,
                ["created"] = Now()
            });
        }

        Reply Logout(Call c)
        {
            if (c.Session != null) Store.Remove("sessions", c.Session);
            return Reply.Ok();
        }

        Reply OAuthLogin(Call c)
        {
            var body = c.BodyObject;
            string provider = (string)body["provider"], userId = (string)body["user_id"];
            var link = Store.All("oauth_accounts").FirstOrDefault(o => (string)o["provider"] == provider && (string)o["user_id"] == userId);
            JObject account;
            if (link != null)
            {
                account = Store.Find("accounts", (string)link["account_id"]) ?? throw NotFound("Account");
            }
            else
            {
                if (body["auto_create_account"]?.Type != JTokenType.Boolean || !(bool)body["auto_create_account"])
                    throw NotFound("OAuth account");
                account = Store.Add("accounts", new JObject { ["email_address"] = provider + "_" + userId, ["created"] = Now() });
                Store.Add("oauth_accounts", new JObject { ["provider"] = provider, ["user_id"] = userId, ["account_id"] = account["id"] });
            }
            return Reply.Json(NewSession(account, (string)body["application_id"]), 201);
        }

        Reply OAuthIsUsed(string provider, string userId)
        {
            bool used = Store.All("oauth_accounts").Any(o => (string)o["provider"] == provider && (string)o["user_id"] == userId);
            return Reply.Text(used ? "true" : "false", 200, "application/json");
        }

        Reply OAuthLink(Call c)
        {
            var session = RequireSession(c);
            var body = c.BodyObject;
            string provider = (string)body["provider"], userId = (string)body["user_id"];
            var link = Store.All("oauth_accounts").FirstOrDefault(o => (string)o["provider"] == provider && (string)o["user_id"] == userId);
            if (link != null && (string)link["account_id"] != (string)session["account_id"])
                throw new ApiError(409, "Conflict", "This user id is linked to another account");
            link = link ?? Store.Add("oauth_accounts", new JObject { ["provider"] = provider, ["user_id"] = userId, ["account_id"] = session["account_id"] });
            return Reply.Json(link, 201);
        }

        // ---------------------------------------------------------------------------------------------------
        // Profiles and inventories

        Reply CreateProfile(Call c)
        {
            var session = RequireSession(c);
            var profile = c.BodyObject;
            profile.Remove("id");
            if (profile["account_id"] == null) profile["account_id"] = session["account_id"];
            if (profile["application_id"] == null) profile["application_id"] = session["application_id"];
            if (!(profile["properties"] is JObject properties)) profile["properties"] = properties = new JObject();

            JObject inventoryItems = new JObject();
            string templateName = (string)profile["profile_template"];
            if (templateName != null)
            {
                var template = Catalogue.Resource(templateName)?["content"] as JObject ?? throw NotFound("Profile template " + templateName);
                if (template["properties"] is JObject templateProperties)
                    foreach (var p in templateProperties.Properties())
                        if (properties[p.Name] == null) properties[p.Name] = p.Value.DeepClone();
                if (template["name"] != null && profile["name"] == null) profile["name"] = template["name"];
                if (template["inventory"] is JObject start) inventoryItems = (JObject)start.DeepClone();
                profile.Remove("profile_template");
            }
            var inventory = Store.Add("inventories", new JObject { ["items"] = inventoryItems });
            properties["inventory_id"] = inventory["id"];
            profile["created"] = Now();
            Store.Add("profiles", profile);
            return Reply.Json(profile, 201);
        }

        IEnumerable<JObject> ListProfiles(Call c)
        {
            RequireSession(c);
            string app = c.Seg(1);
            return Store.All("profiles").Where(p => (string)p["application_id"] == app && Query.Matches(p, c.Query));
        }

        Reply UpdateProfile(Call c, string id)
        {
            var session = RequireSession(c);
            var profile = Store.Find("profiles", id) ?? throw NotFound("Profile");
            if ((string)profile["account_id"] != (string)session["account_id"]) throw new ApiError(403, "Forbidden", "Not your profile");
            var body = c.BodyObject;
            var inventoryId = profile["properties"]?["inventory_id"];
            foreach (var p in body.Properties())
                if (p.Name != "id" && p.Name != "account_id" && p.Name != "application_id" && p.Name != "created")
                    profile[p.Name] = p.Value;
            if (!(profile["properties"] is JObject properties)) profile["properties"] = properties = new JObject();
            properties["inventory_id"] = inventoryId;
            return Reply.Ok();
        }

        /// <summary>The profile of the session's account in the session's application.</summary>
        JObject MyProfile(Call c)
        {
            var session = RequireSession(c);
            return Store.All("profiles").FirstOrDefault(p => (string)p["account_id"] == (string)session["account_id"]
                && (string)p["application_id"] == (string)session["application_id"]) ?? throw NotFound("Profile");
        }

        JObject ProfileInventory(JObject profile)
        {
            return Store.Find("inventories", (string)profile["properties"]?["inventory_id"]) ?? throw NotFound("Inventory");
        }

        /// <summary>The inventory of a profile of the session's account.</summary>
        JObject Inventory(Call c, string profileId)
        {
            var session = RequireSession(c);
            var profile = Store.Find("profiles", profileId) ?? throw NotFound("Profile");
            if ((string)profile["account_id"] != (string)session["account_id"]) throw new ApiError(403, "Forbidden", "Not your inventory");
            return ProfileInventory(profile);
        }

        static IEnumerable<KeyValuePair<string, long>> Counts(JToken collection)
        {
            if (!(collection is JObject o)) throw new ApiError(400, "Bad request", "A {label: count} object is required");
            foreach (var p in o.Properties())
            {
                long n = (long)p.Value;
                if (n < 0) throw new ApiError(400, "Bad request", "Negative count for " + p.Name);
                yield return new KeyValuePair<string, long>(p.Name, n);
            }
        }

        static void Give(JObject inventory, string label, long count)
        {
            var items = (JObject)inventory["items"];
            items[label] = (items[label] == null ? 0 : (long)items[label]) + count;
        }

        /// <summary>Takes every count or nothing: false when one of them is not held.</summary>
        bool Take(JObject inventory, IEnumerable<KeyValuePair<string, long>> counts)
        {
            var items = (JObject)inventory["items"];
            var list = counts.ToList();
            if (list.Any(kv => kv.Value > 0 && (items[kv.Key] == null || (long)items[kv.Key] < kv.Value))) return false;
            foreach (var kv in list)
            {
                if (kv.Value == 0) continue;
                long left = (long)items[kv.Key] - kv.Value;
                // A currency stays in the inventory at 0; any other item goes when none is left.
                if (left == 0 && (string)Catalogue.Item(kv.Key)?["resource_type"] != "Currency") items.Remove(kv.Key);
                else items[kv.Key] = left;
            }
            return true;
        }

        Reply AddItems(Call c, string id)
        {
            var inventory = Inventory(c, id);
            var counts = Counts(c.Body).ToList();
            foreach (var kv in counts)
                if (Catalogue.Item(kv.Key) == null && Catalogue.Resource(kv.Key) == null) throw NotFound("Item " + kv.Key);
            foreach (var kv in counts) Give(inventory, kv.Key, kv.Value);
            return Reply.Text("true", 200, "application/json");
        }

        static ApiError InsufficientFunds()
        {
            return new ApiError(400, "Insufficient funds", "Not enough of what the price asks", "InsufficientFunds");
        }

        Reply RemoveItems(Call c, string id)
        {
            var inventory = Inventory(c, id);
            return Reply.Text(Take(inventory, Counts(c.Body)) ? "true" : "false", 200, "application/json");
        }

        /// <summary>
        /// Buys one item: the price must be one of the item's prices and must be held; it is taken and
        /// the item added. What has no price (an in-app package: only a verified receipt credits it) is not sold.
        /// </summary>
        Reply BuyItem(Call c)
        {
            var body = c.BodyObject;
            var profile = Store.Find("profiles", (string)body["profile_id"]) ?? MyProfile(c);
            if ((string)profile["account_id"] != (string)RequireSession(c)["account_id"]) throw new ApiError(403, "Forbidden", "Not your profile");
            bool isPackage = body["package_id"] != null;
            string label = isPackage ? (string)body["package_label"] : (string)body["item_label"];
            var bought = isPackage
                ? Catalogue.Resources.FirstOrDefault(r => (string)r["id"] == (string)body["package_id"])
                : Catalogue.Item(label);
            if (bought == null) throw NotFound((isPackage ? "Package " : "Item ") + label);
            var price = body["price"] as JObject ?? throw new ApiError(400, "Bad request", "price is required");
            var prices = bought["Prices"] as JArray ?? new JArray();
            if (!prices.OfType<JObject>().Any(p => JToken.DeepEquals(p, price)))
                throw new ApiError(400, "Bad request", "This price is not a price of " + label);
            var inventory = ProfileInventory(profile);
            if (!Take(inventory, Counts(price))) throw InsufficientFunds();
            if (isPackage)
                foreach (JObject added in bought["AddedValues"] as JArray ?? new JArray())
                    Give(inventory, (string)added["item_label"], (long)added["quantity"]);
            else
                Give(inventory, label, 1);
            var transaction = Store.Add("transactions", new JObject
            {
                ["profile_id"] = profile["id"],
                ["item_label"] = label,
                ["price"] = price,
                ["created"] = Now()
            });
            return Reply.Json(transaction, 201);
        }

        // ---------------------------------------------------------------------------------------------------
        // Resources and files

        IEnumerable<JObject> ListResources(Call c)
        {
            return Catalogue.Resources.Where(r => Query.Matches(r, c.Query));
        }

        Reply FileContent(string id)
        {
            if (!Catalogue.FilePaths.TryGetValue(id, out string path)) throw NotFound("File " + id);
            return new Reply { ContentType = "application/octet-stream", Bytes = File.ReadAllBytes(path) };
        }

        // ---------------------------------------------------------------------------------------------------
        // Relations

        Reply CreateRelationElements(Call c)
        {
            var body = c.Body;
            if (body is JArray array)
            {
                // Elements sent together without a relation id go into one new relation.
                string relationId = null;
                var created = new JArray();
                foreach (JObject element in array)
                {
                    if (element["relation_id"] == null) element["relation_id"] = relationId = relationId ?? Store.NewId();
                    created.Add(AddRelationElement(element));
                }
                return Reply.Json(created, 201);
            }
            var single = c.BodyObject;
            if (single["relation_id"] == null) single["relation_id"] = Store.NewId();
            return Reply.Json(AddRelationElement(single), 201);
        }

        JObject AddRelationElement(JObject element)
        {
            if (element["element_id"] == null) element["element_id"] = Store.NewId();
            if (Store.All("relation_elements").Any(e => (string)e["relation_id"] == (string)element["relation_id"] && (string)e["element_id"] == (string)element["element_id"]))
                throw new ApiError(409, "Conflict", "The element is already in the relation");
            if (element["ord"] == null) element["ord"] = Store.All("relation_elements").Count(e => (string)e["relation_id"] == (string)element["relation_id"]);
            element["id"] = Store.NewId();
            return Store.Add("relation_elements", element);
        }

        /// <summary>The elements of a relation; 404 when it has none.</summary>
        List<JObject> Relation(string relationId)
        {
            var elements = Store.All("relation_elements").Where(e => (string)e["relation_id"] == relationId).ToList();
            if (elements.Count == 0) throw NotFound("Relation");
            return elements;
        }

        JObject RelationElement(string relationId, string elementId)
        {
            return Store.All("relation_elements").FirstOrDefault(e => (string)e["relation_id"] == relationId && (string)e["element_id"] == elementId);
        }

        /// <summary>Replaces the sent fields of the element; the sent properties are merged into the stored ones.</summary>
        Reply UpdateRelationElement(Call c, string relationId, string elementId)
        {
            var element = RelationElement(relationId, elementId) ?? throw NotFound("Relation element");
            foreach (var p in c.BodyObject.Properties())
            {
                if (p.Name == "properties" && p.Value is JObject sent && element["properties"] is JObject stored)
                    foreach (var q in sent.Properties()) stored[q.Name] = q.Value;
                else if (p.Name != "id" && p.Name != "relation_id" && p.Name != "element_id") element[p.Name] = p.Value;
            }
            return Reply.Json(element);
        }

        /// <summary>
        /// The relation elements matching the query; none is "not found" (404), which the game reads as "no record yet" (a
        /// first morale or statistics save then creates the relation and loads it back; no training benefits yet).
        /// </summary>
        Reply RelationElements(Call c)
        {
            var elements = Query.Apply(Store.All("relation_elements"), c.Query).ToList();
            if (elements.Count == 0) throw NotFound("Relation elements");
            return Reply.Json(new JArray(elements));
        }

        Reply DeleteRelation(string relationId, string elementId)
        {
            var elements = Store.All("relation_elements").Where(e => (string)e["relation_id"] == relationId
                && (elementId == null || (string)e["element_id"] == elementId)).ToList();
            if (elements.Count == 0) throw NotFound("Relation");
            foreach (var e in elements) Store.Remove("relation_elements", e);
            return Reply.Ok();
        }

        // ---------------------------------------------------------------------------------------------------
        // Application states: the training state machine

        Reply ApplyState(Call c, string action)
        {
            var profile = MyProfile(c);
            var body = c.BodyObject;
            var parameters = body["parameters"] as JObject ?? new JObject();
            var inventory = ProfileInventory(profile);
            var now = Clock();
            switch (action)
            {
                case "train":
                {
                    string card = (string)parameters["card_id"];
                    if (Catalogue.Item(card) == null) throw NotFound("Item " + card);
                    if (!((JObject)inventory["items"]).ContainsKey(card)) throw new ApiError(409, "Conflict", "The card " + card + " is not owned");
                    string label = "TrainingConfiguration_" + (int)parameters["target_level"] + "_" + (int)parameters["card_type"];
                    var configuration = Catalogue.Resource(label)?["content"] as JObject ?? throw NotFound("Training configuration " + label);
                    if (Running(profile).Any(s => (string)s["parameters"]["card_id"] == card || (int?)s["parameters"]["slot"] == (int?)parameters["slot"]))
                        throw new ApiError(409, "Conflict", "That card or slot is already training");
                    if (!Take(inventory, Counts(configuration["price"] ?? new JObject()))) throw InsufficientFunds();
                    var state = Store.Add("states", new JObject
                    {
                        ["name"] = "StartTraining",
                        ["state_machine_type"] = body["state_machine_type"],
                        ["profile_id"] = profile["id"],
                        ["application_id"] = profile["application_id"],
                        ["reward_received"] = false,
                        ["parameters"] = parameters,
                        ["properties"] = new JObject
                        {
                            ["start_time"] = Time(now),
                            ["end_time"] = Time(now.AddSeconds((int)configuration["duration"]))
                        }
                    });
                    return Reply.Json(state, 201);
                }
                case "speedup":
                {
                    var state = RunningState(profile, (string)parameters["training_id"]);
                    if (!Take(inventory, Counts(parameters["speedup_price"] ?? new JObject()))) throw InsufficientFunds();
                    state["properties"]["end_time"] = Time(now);
                    return Reply.Json(state, 201);
                }
                case "finish":
                {
                    var state = RunningState(profile, (string)parameters["training_id"]);
                    if (ParseTime((string)state["properties"]["end_time"]) > now) throw new ApiError(409, "Conflict", "The training is not over");
                    state["reward_received"] = true;
                    GrantTrainingBenefits(profile, (JObject)state["parameters"]);
                    return Reply.Json(state, 201);
                }
            }
            throw new ApiError(404, "Not found", "No such state action: " + action);
        }

        IEnumerable<JObject> Running(JObject profile)
        {
            return Store.All("states").Where(s => (string)s["profile_id"] == (string)profile["id"] && !(bool)s["reward_received"]);
        }

        JObject RunningState(JObject profile, string id)
        {
            return Running(profile).FirstOrDefault(s => (string)s["id"] == id) ?? throw NotFound("Running training " + id);
        }

        /// <summary>
        /// The card's benefits are the sums of the TrainingBenefits rows of its league up to the level
        /// reached; they are kept in the profile's TrainingBenefitsRelation element, keyed by card label.
        /// </summary>
        void GrantTrainingBenefits(JObject profile, JObject parameters)
        {
            string card = (string)parameters["card_id"];
            int level = (int)parameters["target_level"], league = (int)parameters["card_type"];
            var totals = new JObject { ["trainings"] = level };
            foreach (var row in Catalogue.OfType("TrainingBenefits"))
            {
                var parts = ((string)row["label"]).Split('_');
                if (parts.Length < 3 || int.Parse(parts[2]) != league || int.Parse(parts[1]) > level) continue;
                foreach (var p in ((JObject)row["content"]).Properties())
                    totals[p.Name] = (totals[p.Name] == null ? 0.0 : (double)totals[p.Name]) + (double)p.Value;
            }
            var element = Store.All("relation_elements").FirstOrDefault(e => (string)e["relation_type"] == "TrainingBenefitsRelation"
                && (string)e["element_id"] == (string)profile["id"]);
            if (element == null)
                element = AddRelationElement(new JObject
                {
                    ["relation_id"] = Store.NewId(),
                    ["element_id"] = profile["id"],
                    ["relation_type"] = "TrainingBenefitsRelation",
                    ["properties"] = new JObject()
                });
            element["properties"][card] = totals;
        }

        // ---------------------------------------------------------------------------------------------------
        // IAP

        Reply StartIAP(Call c)
        {
            var profile = MyProfile(c);
            string packageId = (string)c.BodyObject["package_id"];
            var package = Catalogue.Resources.FirstOrDefault(r => (string)r["id"] == packageId && (string)r["resource_type"] == "IAPPackage")
                ?? throw NotFound("IAP package " + packageId);
            var transaction = Store.Add("iap_transactions", new JObject
            {
                ["package_id"] = package["id"],
                ["profile_id"] = profile["id"],
                ["status"] = "started",
                ["created"] = Now()
            });
            return Reply.Json(transaction, 201);
        }

        /// <summary>
        /// Verifies a store receipt and only then credits the package. The receipt is the store's JSON
        /// (orderId, productId, ...); its signature must be the store's: Base64 of HMAC-SHA256 of the
        /// receipt text with the store key of server.json. The product must be the package's and an
        /// order is credited once.
        /// </summary>
        Reply VerifyIAP(Call c, string id)
        {
            var profile = MyProfile(c);
            var transaction = Store.Find("iap_transactions", id) ?? throw NotFound("IAP transaction");
            if ((string)transaction["profile_id"] != (string)profile["id"]) throw new ApiError(403, "Forbidden", "Not your transaction");
            if ((string)transaction["status"] != "started") throw new ApiError(409, "Conflict", "The transaction is " + (string)transaction["status"]);
            var body = c.BodyObject;
            string receiptText = (string)body["payload"], signature = (string)body["signature"];
            var package = Catalogue.Resources.First(r => (string)r["id"] == (string)transaction["package_id"]);

            JObject receipt = null;
            try { receipt = Json.Parse(receiptText ?? "") as JObject; } catch (Exception) { }
            string key = (string)Catalogue.Config["store_key"];
            bool signed = receipt != null && signature != null && key != null && signature == Sign(key, receiptText);
            string orderId = (string)receipt?["orderId"];
            if (!signed || (string)receipt["productId"] != (string)package["StoreID"] || string.IsNullOrEmpty(orderId)
                || Store.All("iap_transactions").Any(t => (string)t["order_id"] == orderId))
            {
                transaction["status"] = "rejected";
                throw new ApiError(402, "Payment required", "The receipt was not verified");
            }

            var inventory = ProfileInventory(profile);
            foreach (JObject added in (JArray)package["AddedValues"] ?? new JArray())
                Give(inventory, (string)added["item_label"], (long)added["quantity"]);
            transaction["status"] = "completed";
            transaction["order_id"] = orderId;
            transaction["localized_price"] = body["localized_price"];
            return Reply.Json(transaction, 200);
        }

        public static string Sign(string key, string text)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes(key)))
                return Convert.ToBase64String(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)));
        }
    }
}
