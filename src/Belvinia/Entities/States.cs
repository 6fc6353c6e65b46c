using System.Collections.Generic;

namespace Belvinia.Entities
{
    /// <summary>
    /// An action asked of one of the platform's state machines (e.g. start a training) with its parameters.
    /// </summary>
    public class AppliedState : DictionaryBasedEntity
    {
        public string profile_id
        {
            get { return GetString("profile_id"); }
            set { SetValue("profile_id", value); }
        }

        public string state_machine_type
        {
            get { return GetString("state_machine_type"); }
            set { SetValue("state_machine_type", value); }
        }

        public Dictionary<string, object> parameters
        {
            get { return GetDictionary("parameters"); }
            set { SetValue("parameters", value); }
        }
    }

    /// <summary>
    /// A state kept by a state machine of the platform: the parameters it was started with and its own
    /// properties (e.g. start and end times).
    /// </summary>
    public class State : DictionaryBasedEntity
    {
        public Dictionary<string, object> parameters
        {
            get { return GetDictionary("parameters"); }
        }

        public Dictionary<string, object> properties
        {
            get { return GetDictionary("properties"); }
        }
    }
}
