using System;
using System.Collections.Generic;

namespace Belvinia
{
    /// <summary>
    /// What a list or count request asks for: filters on the entities' fields (path parameters or query
    /// string), free searches, and paging. The services turn it into the request's URL.
    /// </summary>
    public class Criteria
    {
        public Criteria()
        {
            Filters = new FilterCollection();
            Searches = new Dictionary<string, string>();
        }

        public FilterCollection Filters { get; set; }

        /// <summary>
        /// Equality searches on keys the platform indexes (e.g. "Platform" of files).
        /// </summary>
        public Dictionary<string, string> Searches { get; private set; }

        /// <summary>
        /// Most entities asked; unset (null) leaves the platform's default.
        /// </summary>
        public uint? Limit { get; set; }

        public uint? Offset { get; set; }

        /// <summary>
        /// One condition on a field: compare the field with Value using Operator, after casting both to
        /// PropertyCastType when it is set.
        /// </summary>
        public class Filter
        {
            public enum Operators
            {
                equals,
                greater,
                lesser
            }

            public object Value { get; set; }

            public Operators Operator { get; set; }

            public Type PropertyCastType { get; set; }
        }

        /// <summary>
        /// The filters by field name, one filter per field.
        /// </summary>
        public class FilterCollection : Dictionary<string, Filter>
        {
            public void AddSimpleValueFilter(string name, object value)
            {
                this[name] = new Filter() { Value = value, Operator = Filter.Operators.equals };
            }
        }
    }
}
