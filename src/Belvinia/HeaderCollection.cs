using System.Collections.Generic;
using System.Linq;

namespace Belvinia
{
	/// <summary>
	/// Header names map to a single value each. Setting an existing key replaces its value rather
	/// than appending a second one.
	/// </summary>
	public class HeaderCollection : Dictionary<string, string>
	{
		public static readonly string BelviniaRequestIdHeaderName = "Belvinia-Request-Id";

		public override string ToString ()
		{
			// Keys and values are written without escaping, so a quote inside a value yields
			// invalid JSON.
			return "{" + string.Join(",", this.Select(kv => string.Format("\"{0}\": \"{1}\"", kv.Key, kv.Value)).ToArray()) + "}";
		}

		/// <summary>
		/// Merges with other header collection and sets all the equal keys from other to given values.
		/// </summary>
		/// <param name='headers'>
		/// Other collection.
		/// </param>
		public void MergeWithOther(HeaderCollection headers) 
		{
			foreach (var header in headers) 
			{
				this[header.Key] = header.Value;
			}
		}

		public static HeaderCollection FromDictionary(System.Collections.Generic.IDictionary<string, List<string>> dictionary) 
		{
			var result = new HeaderCollection ();

			foreach (var item in dictionary) 
			{
				// Only the first value of a multi-valued header is kept. An empty list stores
				// null.
				result [item.Key] = item.Value.FirstOrDefault ();
			}

			return result;
		}
	}
}
