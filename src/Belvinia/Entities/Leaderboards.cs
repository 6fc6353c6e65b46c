using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
    /// <summary>
    /// A leaderboard, known by its name; a scheduled one ends at expires.
    /// </summary>
    public class Leaderboard : DictionaryBasedEntity
    {
        public string name
        {
            get { return GetString("name"); }
        }

        public DateTime? expires
        {
            get { return GetDate("expires"); }
        }
    }

    /// <summary>
    /// A profile's score on a leaderboard, its rank, and (in lists) the profile with the asked properties.
    /// </summary>
    public class Score : DictionaryBasedEntity
    {
        public string profile_id
        {
            get { return GetString("profile_id"); }
        }

        public int? rank
        {
            get { return GetInt("rank"); }
        }

        public int? value
        {
            get { return GetInt("value"); }
        }

        public Profile profile
        {
            get
            {
                var data = GetValue("profile") as Dictionary<string, object>;
                return data == null ? null : EntityFactory<Profile>.FromDictionary(data);
            }
        }
    }

    /// <summary>
    /// Properties of a league: its rewards.
    /// </summary>
    public class LeagueInfoProperties
    {
        public List<RewardInfo> rewards;
    }

    /// <summary>
    /// The league a profile is in this season.
    /// </summary>
    public class LeagueInfo : DictionaryBasedEntity
    {
        public string name
        {
            get { return GetString("name"); }
        }

        public int min_rating
        {
            get { return GetInt("min_rating") ?? 0; }
        }

        public LeagueInfoProperties properties
        {
            get
            {
                object rewards;
                GetDictionary("properties").TryGetValue("rewards", out rewards);
                return new LeagueInfoProperties() { rewards = RewardInfo.ListFrom(rewards) };
            }
        }
    }
}
