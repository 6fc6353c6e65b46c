using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Belvinia.Entities
{
    /// <summary>
    /// Kinds of catalogue entries the game keeps in its inventory.
    /// </summary>
    public enum ResourceType
    {
        Item,
        Currency
    }

    /// <summary>
    /// An entry of the application's catalogue held by the platform, known by its label.
    /// </summary>
    public class Resource : DictionaryBasedEntity
    {
        public string label
        {
            get { return GetString("label"); }
            set { SetValue("label", value); }
        }

        public string resource_type
        {
            get { return GetString("resource_type"); }
        }

        public string description
        {
            get { return GetString("description"); }
        }
    }

    /// <summary>
    /// An amount to pay: currency label to amount.
    /// </summary>
    public class Price : Dictionary<string, uint>
    {
        public static Price ConvertToPrice(Dictionary<string, object> values)
        {
            var price = new Price();
            if (values != null)
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    price[value.Key] = Convert.ToUInt32(value.Value, CultureInfo.InvariantCulture);
                }
            }
            return price;
        }
    }

    /// <summary>
    /// A catalogue item or currency, with its prices (each one a way to pay for it).
    /// </summary>
    public class Item : Resource
    {
        public Dictionary<string, object> properties
        {
            get { return GetDictionary("properties"); }
        }

        public List<Price> Prices
        {
            get
            {
                var prices = GetValue("Prices") as List<object>;
                if (prices == null)
                {
                    return null;
                }
                return prices.Select(p => Price.ConvertToPrice(p as Dictionary<string, object>)).ToList();
            }
        }
    }

    /// <summary>
    /// Item and amount an in-app purchase package gives.
    /// </summary>
    public class AddedValue
    {
        public string item_label;

        public uint quantity;
    }

    /// <summary>
    /// Store details of an in-app purchase package.
    /// </summary>
    public class IAPPackageContent
    {
        public string store;
    }

    /// <summary>
    /// An in-app purchase package: the store product (StoreID) and what buying it gives.
    /// </summary>
    public class IAPPackage : Resource
    {
        public Dictionary<string, object> properties
        {
            get { return GetDictionary("properties"); }
        }

        public IAPPackageContent content
        {
            get
            {
                var content = GetValue("content") as Dictionary<string, object>;
                object store = null;
                if (content != null)
                {
                    content.TryGetValue("store", out store);
                }
                return new IAPPackageContent() { store = store as string };
            }
        }

        public string StoreID
        {
            get { return GetString("StoreID"); }
        }

        public List<AddedValue> AddedValues
        {
            get
            {
                var values = GetValue("AddedValues") as List<object>;
                var result = new List<AddedValue>();
                if (values == null)
                {
                    return result;
                }
                foreach (var value in values.OfType<Dictionary<string, object>>())
                {
                    object label;
                    object quantity;
                    value.TryGetValue("item_label", out label);
                    value.TryGetValue("quantity", out quantity);
                    result.Add(new AddedValue()
                    {
                        item_label = label as string,
                        quantity = quantity == null ? 0 : Convert.ToUInt32(quantity, CultureInfo.InvariantCulture)
                    });
                }
                return result;
            }
        }
    }

    /// <summary>
    /// A named setting of the application; DisplayableData holds its value.
    /// </summary>
    public class Setting : Resource
    {
        public object DisplayableData
        {
            get { return GetValue("DisplayableData"); }
        }
    }

    /// <summary>
    /// A catalogue entry whose content is the game's own JSON object.
    /// </summary>
    public class CustomResource : Resource
    {
        public object content
        {
            get { return GetValue("content"); }
        }
    }

    /// <summary>
    /// Rewards of a league: currency label to amount.
    /// </summary>
    public class RewardInfo
    {
        public Dictionary<string, uint> items = new Dictionary<string, uint>();

        public static RewardInfo FromDictionary(Dictionary<string, object> values)
        {
            var reward = new RewardInfo();
            var items = values != null && values.ContainsKey("items") ? values["items"] as Dictionary<string, object> : null;
            if (items != null)
            {
                foreach (var item in items)
                {
                    reward.items[item.Key] = Convert.ToUInt32(item.Value, CultureInfo.InvariantCulture);
                }
            }
            return reward;
        }

        public static List<RewardInfo> ListFrom(object values)
        {
            var list = values as List<object>;
            if (list == null)
            {
                return new List<RewardInfo>();
            }
            return list.Select(v => FromDictionary(v as Dictionary<string, object>)).ToList();
        }
    }

    /// <summary>
    /// One league of the configuration: its name, the rating needed to be in it and its rewards.
    /// </summary>
    public class LeagueConfig
    {
        public string name;

        public int min_rating;

        public List<RewardInfo> rewards = new List<RewardInfo>();
    }

    /// <summary>
    /// The leagues of the configuration.
    /// </summary>
    public class LeaguesConfigurationContent
    {
        public IEnumerable<LeagueConfig> leagues;
    }

    /// <summary>
    /// The catalogue entry "LeaguesConfiguration": every league, with its minimum rating and rewards.
    /// </summary>
    public class LeaguesConfiguration : Resource
    {
        public LeaguesConfigurationContent content
        {
            get
            {
                var content = GetValue("content") as Dictionary<string, object>;
                object leagues = null;
                if (content != null)
                {
                    content.TryGetValue("leagues", out leagues);
                }
                var list = (leagues as List<object>) ?? new List<object>();
                return new LeaguesConfigurationContent()
                {
                    leagues = list.OfType<Dictionary<string, object>>().Select(l => new LeagueConfig()
                    {
                        name = l.ContainsKey("name") ? l["name"] as string : null,
                        min_rating = l.ContainsKey("min_rating") ? Convert.ToInt32(l["min_rating"], CultureInfo.InvariantCulture) : 0,
                        rewards = RewardInfo.ListFrom(l.ContainsKey("rewards") ? l["rewards"] : null)
                    }).ToList()
                };
            }
        }
    }
}
