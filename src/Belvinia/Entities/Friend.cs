/*
 * Relation element that filters as ProfileFriend, excluded from JSON.
 */
namespace Belvinia.Entities
{
	public class Friend : RelationElement
	{
		public Friend () 
		{
		}

		[JsonIgnore]
		public override string TypeInFilter
		{
			get { return "ProfileFriend"; }
		}
	}
}
