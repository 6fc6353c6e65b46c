/*
 * Wraps a Belvinia Item and exposes its label, description and prices. Helpers read the price,
 * level and type from the item's price entries and properties dictionary, and BikePartItem and
 * CyclistItem read belviniaItem and these helpers in their constructors.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;

namespace FenvaLin.ResourcesManagement
{
    public class InventoryItem
    {
        public InventoryItem(Item _belviniaItem)
        {
            belviniaItem = _belviniaItem;
        }

        public Item belviniaItem
        {
            get;
            protected set;
        }

        public string label
        {
            get { return belviniaItem.label; }
        }

        public string description
        {
            get { return belviniaItem.description; }
        }

        public List<Price> Prices
        {
            get { return belviniaItem.Prices; }
        }

        public int GetSoftCurrencyPrice()
        {
            int price = 0;
            // Every entry is checked, so if several hold C_SOFT the last one wins, and if none
            // does the result is 0.
            foreach (Price p in belviniaItem.Prices)
            {
                if (p.ContainsKey("C_SOFT"))
                {
                    price = (int)p["C_SOFT"];
                }
            }
            return price;
        }

        public int GetHardCurrencyPrice()
        {
            int price = 0;
            foreach (Price p in belviniaItem.Prices)
            {
                if (p.ContainsKey("C_HARD"))
                {
                    price = (int)p["C_HARD"];
                }
            }
            return price;
        }

        public int GetItemLevel()
        {
            int level = -1;
            // Returns -1 when there is no item or no Level property.
            if (belviniaItem != null && belviniaItem.properties.ContainsKey("Level"))
            {
                level = Convert.ToInt32(belviniaItem.properties["Level"]);
            }
            return level;
        }

        public string GetItemType()
        {
            string type = "undefined";
            // Falls back to "undefined" when the item or its Type property is missing.
            if (belviniaItem != null && belviniaItem.properties.ContainsKey("Type"))
            {
                type = (string)belviniaItem.properties["Type"];
            }
            return type;
        }

        public bool IsBikePart()
        {
            // True only when the type string exactly names a BikePartType member, which is the
            // condition the Enum.Parse in BikePartItem needs to succeed.
            return Enum.IsDefined(typeof(BikePartType), GetItemType());
        }
    }
}
