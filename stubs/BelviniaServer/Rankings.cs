// Part of the stand-in for the game's Belvinia backend server: leaderboards, leagues and the league reward
// messages. Scheduled leaderboards (server.json "schedules": name -> days) run in periods counted from
// "schedule_start"; when a LEAGUES period ends, every league group is ranked and its rewarded ranks get a
// league_reward message, and the new season starts with no league points and no best-players scores.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace BelviniaServer
{
    public sealed partial class Server
    {
        static readonly Regex DatedName = new Regex(@"_(\d+)-(\d+)-(\d+)_to_(\d+)-(\d+)-(\d+)$");

        /// <summary>The leaderboard of that name, made on first use.</summary>
        JObject Leaderboard(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ApiError(400, "Bad request", "name is required");
            RollSeasons();
            var board = Store.All("leaderboards").FirstOrDefault(b => (string)b["name"] == name);
            if (board != null) return board;
            board = new JObject { ["name"] = name, ["application_id"] = Catalogue.ApplicationId };
            var dated = DatedName.Match(name);
            var days = Catalogue.Config["schedules"]?[name];
            if (dated.Success)
            {
                var g = dated.Groups;
                board["starts"] = Time(new DateTime(int.Parse(g[1].Value), int.Parse(g[2].Value), int.Parse(g[3].Value), 0, 0, 0, DateTimeKind.Utc));
                board["expires"] = Time(new DateTime(int.Parse(g[4].Value), int.Parse(g[5].Value), int.Parse(g[6].Value), 0, 0, 0, DateTimeKind.Utc).AddDays(1));
            }
            else if (days != null)
            {
                SetPeriod(board, (int)days);
            }
            return Store.Add("leaderboards", board);
        }

        /// <summary>Puts a scheduled leaderboard in the period that holds the present time.</summary>
        void SetPeriod(JObject board, int days)
        {
            var origin = ParseTime((string)Catalogue.Config["schedule_start"] ?? "2026-01-05T00:00:00Z");
            long periods = (long)Math.Floor((Clock() - origin).TotalDays / days);
            var starts = origin.AddDays(periods * days);
            board["starts"] = Time(starts);
            board["expires"] = Time(starts.AddDays(days));
        }

        /// <summary>
        /// Ends every scheduled period that is over: its scores go. A LEAGUES season pays its rewards; then the season's
        /// league points go (the points of all seasons keep each player in his league) and so do the scores of the
        /// league's best-players board.
        /// </summary>
        void RollSeasons()
        {
            foreach (var board in Store.All("leaderboards"))
            {
                var days = Catalogue.Config["schedules"]?[(string)board["name"]];
                if (days == null || board["expires"] == null || ParseTime((string)board["expires"]) > Clock()) continue;
                var ended = new List<string> { (string)board["id"] };
                if ((string)board["name"] == "LEAGUES")
                {
                    PayLeagueRewards((string)board["expires"]);
                    foreach (var score in Store.All("league_scores")) score.Remove("value");
                    ended.AddRange(Store.All("leaderboards").Where(b => (string)b["name"] == BestPlayersBoard).Select(b => (string)b["id"]));
                }
                foreach (var score in Store.All("scores").Where(s => ended.Contains((string)s["leaderboard_id"])))
                    Store.Remove("scores", score);
                SetPeriod(board, (int)days);
            }
        }

        Reply LeaderboardScores(Call c, string boardId)
        {
            RequireSession(c);
            var board = Store.Find("leaderboards", boardId) ?? throw NotFound("Leaderboard");
            var ranked = Ranked(Store.All("scores").Where(s => (string)s["leaderboard_id"] == boardId)).ToList();
            if (c.Method == "POST" && c.Path.Count == 3)
            {
                var profile = Store.Find("profiles", (string)c.BodyObject["profile_id"]) ?? MyProfile(c);
                if ((string)profile["account_id"] != (string)RequireSession(c)["account_id"]) throw new ApiError(403, "Forbidden", "Not your profile");
                var value = c.BodyObject["value"] ?? throw new ApiError(400, "Bad request", "value is required");
                var score = Store.All("scores").FirstOrDefault(s => (string)s["leaderboard_id"] == boardId && (string)s["profile_id"] == (string)profile["id"]);
                if (score == null) score = Store.Add("scores", new JObject { ["leaderboard_id"] = boardId, ["profile_id"] = profile["id"] });
                score["value"] = (long)value;
                score["updated"] = Now();
                var mine = Ranked(Store.All("scores").Where(s => (string)s["leaderboard_id"] == boardId)).First(s => (string)s["id"] == (string)score["id"]);
                return Reply.Json(mine, 201);
            }
            if (c.Method != "GET") throw new ApiError(404, "Not found", "No such call");
            if (c.Path.Count == 4 && c.Seg(3) == "count") return Reply.Text(ranked.Count.ToString());
            if (c.Path.Count == 4)
            {
                var mine = ranked.FirstOrDefault(s => (string)s["profile_id"] == c.Seg(3))
                    ?? new JObject { ["leaderboard_id"] = boardId, ["profile_id"] = c.Seg(3), ["rank"] = null, ["value"] = null };
                return Reply.Json(mine);
            }
            if (c.Query["relation_id"] != null)
            {
                var friends = Relation(c.Query["relation_id"]).Select(e => (string)e["element_id"]).ToList();
                ranked = ranked.Where(s => friends.Contains((string)s["profile_id"])).ToList();
            }
            return Reply.Json(new JArray(Query.Page(ranked, c.Query).Select(s => WithProfile(s, c.Query["properties"]))));
        }

        /// <summary>Copies of the scores, best first (the earlier one first on a tie), with their rank.</summary>
        static IEnumerable<JObject> Ranked(IEnumerable<JObject> scores)
        {
            int rank = 0;
            foreach (var s in scores.OrderByDescending(s => (long)s["value"]).ThenBy(s => (string)s["updated"], StringComparer.Ordinal))
            {
                var copy = (JObject)s.DeepClone();
                copy["rank"] = ++rank;
                yield return copy;
            }
        }

        /// <summary>Adds the score's profile with only the asked properties (a comma list).</summary>
        JObject WithProfile(JObject score, string propertyNames)
        {
            var profile = Store.Find("profiles", (string)score["profile_id"]);
            if (profile == null) return score;
            var properties = new JObject();
            foreach (var name in (propertyNames ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                if (profile["properties"]?[name] != null) properties[name] = profile["properties"][name];
            score["profile"] = new JObject { ["id"] = profile["id"], ["name"] = profile["name"], ["properties"] = properties };
            return score;
        }

        // ---------------------------------------------------------------------------------------------------
        // Leagues: a player's league is the one with the highest min_rating not above the points gathered in all
        // seasons (total); a player who has never scored is in none. His group ranks this season's points (value),
        // among the players of his league who have scored this season.

        /// <summary>The global board of the top league's players (the game's league screen), one a season.</summary>
        const string BestPlayersBoard = "BestPlayersLeagues";

        List<JObject> LeagueConfigs()
        {
            var config = Catalogue.Resource("LeaguesConfiguration")?["content"]?["leagues"] as JArray ?? throw NotFound("LeaguesConfiguration");
            return config.OfType<JObject>().OrderBy(l => (int)l["min_rating"]).ToList();
        }

        JObject LeagueOf(long points)
        {
            return LeagueConfigs().LastOrDefault(l => (int)l["min_rating"] <= points);
        }

        JObject LeagueScore(string profileId)
        {
            return Store.All("league_scores").FirstOrDefault(s => (string)s["profile_id"] == profileId);
        }

        JObject LeagueInfo(string profileId)
        {
            RollSeasons();
            var score = LeagueScore(profileId) ?? throw NotFound("League of profile " + profileId);
            var league = LeagueOf((long)score["total"]) ?? throw NotFound("League of profile " + profileId);
            return new JObject
            {
                ["name"] = league["name"],
                ["min_rating"] = league["min_rating"],
                ["properties"] = new JObject { ["rewards"] = league["rewards"] ?? new JArray() }
            };
        }

        /// <summary>The ranked scores of every player in the same league as the profile.</summary>
        List<JObject> LeagueGroup(string leagueName)
        {
            return Ranked(Store.All("league_scores").Where(s => s["value"] != null && (string)LeagueOf((long)s["total"])?["name"] == leagueName)).ToList();
        }

        Reply LeagueGroupScores(Call c, string profileId)
        {
            string leagueName = (string)LeagueInfo(profileId)["name"];
            return Reply.Json(new JArray(LeagueGroup(leagueName).Select(s => WithProfile(s, c.Query["properties"]))));
        }

        Reply SubmitLeagueScore(Call c, string profileId)
        {
            var profile = MyProfile(c);
            if ((string)profile["id"] != profileId) throw new ApiError(403, "Forbidden", "Not your profile");
            RollSeasons();
            long delta = (long)(c.BodyObject["value"] ?? throw new ApiError(400, "Bad request", "value is required"));
            var score = LeagueScore(profileId) ?? Store.Add("league_scores", new JObject { ["profile_id"] = profileId });
            score["total"] = Math.Max(0, ((long?)score["total"] ?? 0) + delta);
            score["value"] = Math.Max(0, ((long?)score["value"] ?? 0) + delta);
            score["updated"] = Now();
            string leagueName = (string)LeagueOf((long)score["total"])?["name"];
            var mine = LeagueGroup(leagueName).First(s => (string)s["profile_id"] == profileId);
            return Reply.Json(mine, 201);
        }

        void PayLeagueRewards(string seasonEnd)
        {
            foreach (var league in LeagueConfigs())
            {
                var rewards = league["rewards"] as JArray ?? new JArray();
                foreach (var score in LeagueGroup((string)league["name"]))
                {
                    int rank = (int)score["rank"];
                    if (rank > rewards.Count) break;
                    Store.Add("messages", new JObject
                    {
                        ["application_id"] = Catalogue.ApplicationId,
                        ["destination"] = score["profile_id"],
                        ["type"] = "league_reward",
                        ["received"] = false,
                        ["created"] = seasonEnd,
                        ["properties"] = new JObject
                        {
                            ["rank"] = rank,
                            ["league"] = league["name"],
                            ["attachments"] = rewards[rank - 1]["items"]?.DeepClone() ?? new JObject()
                        }
                    });
                }
            }
        }

        Reply ReceiveAttachments(Call c, string messageId)
        {
            var profile = MyProfile(c);
            var message = Store.Find("messages", messageId) ?? throw NotFound("Message");
            if ((string)message["destination"] != (string)profile["id"]) throw new ApiError(403, "Forbidden", "Not your message");
            if ((bool)message["received"]) throw new ApiError(412, "Precondition failed", "The attachments were already received");
            var inventory = ProfileInventory(profile);
            foreach (var kv in Counts(message["properties"]?["attachments"] ?? new JObject()))
                Give(inventory, kv.Key, kv.Value);
            message["received"] = true;
            return Reply.Ok();
        }

        Reply DeleteMessage(string messageId)
        {
            var message = Store.Find("messages", messageId) ?? throw NotFound("Message");
            Store.Remove("messages", message);
            return Reply.Ok();
        }
    }
}
