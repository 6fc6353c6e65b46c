using System;

namespace Belvinia
{
	/// <summary>
	/// Json ignore attribute indicates that this property does not serialize to json
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute
	{
		/// <summary>
		/// Listed in JSONConverter's IgnoreAttributes, so marked properties are left out of
		/// serialized output.
		/// </summary>
		public JsonIgnoreAttribute()
		{
		}
	}
}
