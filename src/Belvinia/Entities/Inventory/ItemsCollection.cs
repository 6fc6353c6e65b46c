using System.Collections.Generic;

namespace Belvinia.Entities.Inventory
{
    /// <summary>
    /// Counts of items by label: an inventory, or the items to add to or take from one.
    /// </summary>
    public class ItemsCollection : Dictionary<string, uint>
    {
    }
}
