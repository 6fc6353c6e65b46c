using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
    /// <summary>
    /// A player profile of an account in one application.
    /// </summary>
    public class AbstractProfile : DictionaryBasedEntity
    {
        public string application_id
        {
            get { return GetString("application_id"); }
            set { SetValue("application_id", value); }
        }

        public string account_id
        {
            get { return GetString("account_id"); }
            set { SetValue("account_id", value); }
        }
    }

    /// <summary>
    /// The profile with its name and the game's own properties (changed in place, then sent back whole).
    /// </summary>
    public class Profile : AbstractProfile
    {
        public string name
        {
            get { return GetString("name"); }
            set { SetValue("name", value); }
        }

        public Dictionary<string, object> properties
        {
            get { return GetDictionary("properties"); }
            set { SetValue("properties", value); }
        }

        public DateTime? created
        {
            get { return GetDate("created"); }
        }
    }

    /// <summary>
    /// A profile to be created from a template held by the platform (its name and starting properties).
    /// </summary>
    public class TemplatedProfile : AbstractProfile
    {
        public string profile_template
        {
            get { return GetString("profile_template"); }
            set { SetValue("profile_template", value); }
        }
    }
}
