/*
 * Stores an entity's JSON fields in one string-keyed dictionary that the protected getters convert
 * on read and SetValue writes into, so values keep whatever types the JSON parser gave them until
 * a getter asks. ToDictionary and plain turn the fields back into JSON-ready values, recursing
 * through nested entities, dictionaries and lists, and ToJSONSkipNulls and ToString serialize that
 * result with JSONConverter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Belvinia.Entities
{
    /// <summary>
    /// An entity of the platform kept as the JSON object it travels as: the typed properties of the
    /// subclasses read and write the fields of Data, so fields the SDK does not know are kept as they came.
    /// </summary>
    public class DictionaryBasedEntity
    {
        public DictionaryBasedEntity()
        {
            Data = new Dictionary<string, object>();
        }

        /// <summary>
        /// Starts from a copy of the given fields.
        /// </summary>
        public DictionaryBasedEntity(Dictionary<string, object> data)
        {
            // A shallow copy: later edits to the entity's own fields leave the caller's dictionary
            // alone, but nested dictionaries and lists stay shared.
            Data = data != null ? new Dictionary<string, object>(data) : new Dictionary<string, object>();
        }

        public Dictionary<string, object> Data { get; set; }

        public string ID
        {
            get { return GetString("id"); }
            // ID and id read and write the same "id" field.
            set { Data["id"] = value; }
        }

        public string id
        {
            get { return ID; }
            set { ID = value; }
        }

        /// <summary>
        /// The fields as plain JSON values (entities inside turned into dictionaries), without the null ones
        /// when skipNulls.
        /// </summary>
        public Dictionary<string, object> ToDictionary(bool skipNulls)
        {
            var result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> field in Data)
            {
                // With skipNulls, as ToJSONSkipNulls uses, a field set to null is left out of the
                // JSON rather than written as null.
                if (skipNulls && field.Value == null)
                {
                    continue;
                }
                result[field.Key] = plain(field.Value, skipNulls);
            }
            return result;
        }

        public string ToJSONSkipNulls()
        {
            return JSONConverter.ToJSON(ToDictionary(true));
        }

        public override string ToString()
        {
            return GetType().Name + " " + JSONConverter.ToJSON(ToDictionary(false));
        }

        static object plain(object value, bool skipNulls)
        {
            // Nested entities are checked first, since they would otherwise fall into the
            // non-enumerable case and pass through unconverted.
            var entity = value as DictionaryBasedEntity;
            if (entity != null)
            {
                return entity.ToDictionary(skipNulls);
            }
            // A string is enumerable but must stay whole; numbers, bools, dates and other
            // non-enumerables pass through as they are.
            if (value is string || value == null || !(value is IEnumerable))
            {
                return value;
            }
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var result = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (skipNulls && entry.Value == null)
                    {
                        continue;
                    }
                    // Keys become invariant strings, e.g. an int key 5 becomes "5", as JSON object
                    // keys are text.
                    result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = plain(entry.Value, skipNulls);
                }
                return result;
            }
            var list = new List<object>();
            // Any other collection, e.g. an int array {1, 2}, becomes a List<object>; null items
            // in it are kept even with skipNulls.
            foreach (object item in (IEnumerable)value)
            {
                list.Add(plain(item, skipNulls));
            }
            return list;
        }

        #region Field access for the subclasses
        protected object GetValue(string name)
        {
            object value;
            return Data.TryGetValue(name, out value) ? value : null;
        }

        protected string GetString(string name)
        {
            object value = GetValue(name);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected int? GetInt(string name)
        {
            object value = GetValue(name);
            // An empty string counts as absent; other text is parsed, and a fractional number is
            // rounded by Convert, e.g. 3.7 gives 4.
            if (value == null || value as string == string.Empty)
            {
                return null;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        protected long GetLong(string name)
        {
            object value = GetValue(name);
            // An absent field reads as 0, the same as a stored 0.
            return value == null ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        protected bool GetBool(string name)
        {
            object value = GetValue(name);
            // Absent reads as false; a string field is parsed, so "true" gives true.
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        protected DateTime? GetDate(string name)
        {
            object value = GetValue(name);
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            // Only DateTime and text are read; any other value, such as a number, gives null, and
            // text that is not a date makes Parse throw FormatException.
            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A nested object field, created (and stored) empty when absent so that it can be filled in place.
        /// </summary>
        protected Dictionary<string, object> GetDictionary(string name)
        {
            var dictionary = GetValue(name) as Dictionary<string, object>;
            if (dictionary == null)
            {
                dictionary = new Dictionary<string, object>();
                // Stored so that changes made to the returned dictionary stay in Data; a field
                // holding any other type is replaced.
                Data[name] = dictionary;
            }
            return dictionary;
        }

        protected void SetValue(string name, object value)
        {
            Data[name] = value;
        }
        #endregion
    }
}
