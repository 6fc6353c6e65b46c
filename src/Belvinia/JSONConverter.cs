/*
 * Converts between JSON text and objects through the fastJSONModBelvinia library, using one shared
 * JSONParameters instance that skips properties marked JsonIgnore and writes null values. Init
 * registers DateTime conversions globally with that library. Entities derived from
 * DictionaryBasedEntity are serialized from their ToDictionary(false) form, and parse failures are
 * rethrown as JSONDeserializationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using fastJSONModBelvinia;

namespace Belvinia
{
    public static class JSONConverter
    {
        /// <summary>
        /// Uses invariant culture so the thread culture cannot change the output, and the zzz
        /// pattern appends the local UTC offset, for example +02:00.
        /// </summary>
        private static Serialize exportDateTime = delegate(object o)
        {
            return ((DateTime)o).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        };

        private static Serialize exportNullableDatetime = delegate(object o)
        {
			DateTime? dateTime = (DateTime?)(DateTime)o;
			if (dateTime != null && dateTime.HasValue) return exportDateTime(dateTime.Value);
            return null;
        };
        
        /// <summary>
        /// DateTime.Parse follows the current culture and throws FormatException on text it cannot
        /// read.
        /// </summary>
        private static Deserialize parseDate = delegate(String s)
        {
            return System.DateTime.Parse(s);
        };
        
        private static Deserialize parseNullableDateTime = delegate(String s)
        {
            return (System.DateTime?)System.DateTime.Parse(s);
        };

		/// <summary>
		/// This one static instance is shared by every ToJSON call, so a change made to it affects
		/// all later serialization.
		/// </summary>
		private static JSONParameters config = new JSONParameters {
			UseExtensions = false, 
			IgnoreAttributes = new List<Type> {typeof(JsonIgnoreAttribute)},
			SerializeNullValues = true
		};

		public static void Init() 
		{
			fastJSONModBelvinia.JSON.RegisterCustomType( typeof( System.DateTime ),  exportDateTime,  parseDate );
			fastJSONModBelvinia.JSON.RegisterCustomType( typeof( DateTime? ),  delegate(object dt) {
				return String.Empty;
			},  delegate(string s) {
				return DateTime.Now;
			});

			config.UseExtensions = false;
		}

        public static object ToObject(String jsonString)
        {
			try {
				JsonParser parser = new JsonParser( jsonString );
				object jsonObject = parser.Decode();
				return jsonObject;
               
			} catch ( Exception e ) {
	            throw new JSONDeserializationException( "Failed to deserialize JSON to object of type: JSON: " 
					+ jsonString + ": Inner Exception " + e.ToString(), e);
	        }  
        }


		public static String ToJSON( BaseException exception ) {
			var dict = new System.Collections.Generic.Dictionary<String, object>();

			// Type and status are always written, while the other fields are added only when
			// non-null, so absent values are left out instead of appearing as null under
			// SerializeNullValues.
			dict["type"] = exception.Type;
			dict["status"] = exception.Status;
			if (exception.Details != null) dict["details"] = exception.Details;
			if (exception.Error != null) dict["error"] = exception.Error;
			if (exception.Title != null) dict["title"] = exception.Title;
			if (exception.Message != null) dict["message"] = exception.Message;

			return ToJSON(dict);
		}

		public static String ToJSON( object obj ) {
			var node = obj as Belvinia.Entities.DictionaryBasedEntity;
			if (node != null) {
				return fastJSONModBelvinia.JSON.ToJSON(node.ToDictionary(false), config);
			}
			return fastJSONModBelvinia.JSON.ToJSON(obj, config);
		}

		public static string ToJSONFromEntities<TEntity>(IEnumerable<TEntity> obj)
			where TEntity : Entities.DictionaryBasedEntity
		{
			// Every entity gets a trailing comma. If none were added the buffer is just "[" and
			// becomes "[]". Otherwise the last comma is swapped for "]", so "[a,b," becomes
			// "[a,b]".
			var sb = new StringBuilder();
			sb.Append("[");
			foreach(TEntity entity in obj)
			{
				sb.Append(entity.ToJSONSkipNulls());
				sb.Append(",");
			}
			if (sb.Length == 1)
				sb.Append("]");
			else
				sb.Replace(",", "]", sb.Length - 1, 1);
			return sb.ToString();
		}
    }

}
