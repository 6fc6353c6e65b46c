/*
 * Wraps an inventory item as a cyclist and reads its id from the cyclist_id property; without that
 * property CyclistId keeps its default of 0.
 */
using System;
using Belvinia.Entities;

namespace FenvaLin.ResourcesManagement
{
    public class CyclistItem : InventoryItem
    {
        public int CyclistId
        {
            get;
            private set;
        }

        public CyclistItem(Item _belviniaItem)
            : base(_belviniaItem)
        {
            if (belviniaItem.properties.ContainsKey("cyclist_id"))
            {
                CyclistId = Convert.ToInt32(belviniaItem.properties["cyclist_id"]);
            }
        }
    }
}
