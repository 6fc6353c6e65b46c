/*
 * Wraps an inventory item as a bike part. The constructor reads the level, part type,
 * hard-currency price, four effect influences, and image and bundle names once from the item's
 * properties, while Name is localized on each read.
 */
using UnityEngine;
using System;
using Belvinia.Entities;
using FenvaLin.Localization;

namespace FenvaLin.ResourcesManagement
{
    public class BikePartItem : InventoryItem
    {
        public int Level;
        public BikePartType Type;
        public string NameLocalizationId;
        public int Price;
        public int FlatEffectInfluence;
        public int MountainEffectInfluence;
        public int FinishingEffectInfluence;
        public int AerodynamicsEffectInfluence;
        public string ImageName;
        public string BundleName;

        public BikePartItem(Item _belviniaItem)
            : base(_belviniaItem)
        {
            // Level is -1 when the property is missing, the same fallback GetItemLevel uses in the
            // base class.
            Level = belviniaItem.properties.ContainsKey("Level") ? Convert.ToInt32(belviniaItem.properties["Level"]) : -1;
            // Enum.Parse throws unless the string from GetItemType names a BikePartType member,
            // matched case-sensitively.
            Type = (BikePartType)Enum.Parse(typeof(BikePartType), GetItemType());
            NameLocalizationId = _belviniaItem.description;

            // This takes the first price entry that holds C_HARD, and with no Prices list or no
            // match Price is 0. The value is parsed from its string form, so a stored 250 becomes
            // 250.
            Price price = _belviniaItem.Prices != null ? _belviniaItem.Prices.Find(p => p.ContainsKey("C_HARD")) : null;
            Price = price != null ? int.Parse(price["C_HARD"].ToString()) : 0;

            // Each effect key that is absent leaves its influence at 0.
            FlatEffectInfluence = belviniaItem.properties.ContainsKey("e_flat") ? Convert.ToInt32(belviniaItem.properties["e_flat"]) : 0;
            MountainEffectInfluence = belviniaItem.properties.ContainsKey("e_mount") ? Convert.ToInt32(belviniaItem.properties["e_mount"]) : 0;
            FinishingEffectInfluence = belviniaItem.properties.ContainsKey("e_finish") ? Convert.ToInt32(belviniaItem.properties["e_finish"]) : 0;
            AerodynamicsEffectInfluence = belviniaItem.properties.ContainsKey("e_areo") ? Convert.ToInt32(belviniaItem.properties["e_areo"]) : 0;
            // Missing image or bundle names become empty strings rather than null.
            ImageName = belviniaItem.properties.ContainsKey("Image") ? belviniaItem.properties["Image"].ToString() : string.Empty;
            BundleName = belviniaItem.properties.ContainsKey("Bundle") ? belviniaItem.properties["Bundle"].ToString() : string.Empty;
        }

        public string Name
        {
            get
            {
                return LocalizationManager.Instance.GetLocalizedString(NameLocalizationId);
            }
        }

        public BikePartType GetBikePartType()
        {
            return Type;
        }
    }
}
