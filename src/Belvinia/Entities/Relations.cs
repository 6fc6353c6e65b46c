using System.Collections.Generic;

namespace Belvinia.Entities
{
    /// <summary>
    /// One element of a relation (a list of elements under a relation id), e.g. a profile's friend.
    /// </summary>
    public class RelationElement : DictionaryBasedEntity
    {
        public string element_id
        {
            get { return GetString("element_id"); }
            set { SetValue("element_id", value); }
        }

        public string relation_id
        {
            get { return GetString("relation_id"); }
            set { SetValue("relation_id", value); }
        }

        public int ord
        {
            get { return GetInt("ord") ?? 0; }
            set { SetValue("ord", value); }
        }

        /// <summary>
        /// Relation type the elements of this class are looked up by; none for a plain element.
        /// </summary>
        [JsonIgnore]
        public virtual string TypeInFilter
        {
            get { return null; }
        }
    }

    /// <summary>
    /// A relation element carrying a type and the game's own properties.
    /// </summary>
    public class GenericRelationElement : RelationElement
    {
        public string relation_type
        {
            get { return GetString("relation_type"); }
            set { SetValue("relation_type", value); }
        }

        public Dictionary<string, object> properties
        {
            get { return GetDictionary("properties"); }
            set { SetValue("properties", value); }
        }
    }

    /// <summary>
    /// A message sent to a profile, e.g. a league reward with attachments to collect.
    /// </summary>
    public class Message : DictionaryBasedEntity
    {
        public Dictionary<string, object> properties
        {
            get { return GetDictionary("properties"); }
        }
    }
}
