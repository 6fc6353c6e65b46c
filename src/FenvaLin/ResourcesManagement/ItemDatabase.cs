/*
 * Builds an in-memory catalogue of game items and in-app purchase packages from two backend
 * requests made through BelviniaManager, then serves lookups by label, cyclist id, bike part type
 * and shop view. LoadItemDatabase resets every collection and fetches items. The item callback
 * files them into a label dictionary and per-category lists, then fetches IAP packages, whose
 * callback files them by shop view and finally calls onSuccess. A failure of either request goes
 * through OnReceiveItemsFail to onFail. The lookups read state filled by this chain, so
 * LoadItemDatabase must run first; before it the dictionaries are null and the Exists checks
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinia.Entities;
using UnityEngine;

namespace FenvaLin.ResourcesManagement
{
    public class ItemDatabase : Singleton<ItemDatabase>
    {
        /// <summary>
        /// Maps each item label to its wrapper; a repeated label keeps the last item seen, while
        /// the category lists keep every copy.
        /// </summary>
        private Dictionary<string, InventoryItem> itemDatabase;
        /// <summary>
        /// Maps each trimmed google package label to its package; the trimming happens in the IAP
        /// callback.
        /// </summary>
        private Dictionary<string, IAPPackage> iapDatabase;

        // Item lists by type
        public List<BikePartItem> I_Frames;
        public List<BikePartItem> I_Handlebars;
        public List<BikePartItem> I_Pedals;
        public List<BikePartItem> I_Shifters;
        public List<BikePartItem> I_Wheels;

        // Other lists
        List<CyclistItem> I_Cyclists;
        List<InventoryItem> I_TrainingSlots;
        List<InventoryItem> I_TeamSlots;
        List<InventoryItem> I_IAPs;

        // IAP Packages by shop view
        List<IAPPackage> IAPs_Features;
        List<IAPPackage> IAPs_SoftCurrency;
        List<IAPPackage> IAPs_HardCurrency;
        List<IAPPackage> IAPs_Packs;

        // Item Morale
        private List<InventoryItem> I_MoraleItems;

        // ------------------------------------------------------------------------------------------
        public void LoadItemDatabase(Action onSuccess, Action<Exception> onFail)
        {
            // Every collection is replaced rather than cleared, so a second call starts from empty
            // and list references handed out earlier no longer reflect the database.
            itemDatabase = new Dictionary<string, InventoryItem>();
            iapDatabase = new Dictionary<string, IAPPackage>();

            I_Frames = new List<BikePartItem>();
            I_Handlebars = new List<BikePartItem>();
            I_Pedals = new List<BikePartItem>();
            I_Shifters = new List<BikePartItem>();
            I_Wheels = new List<BikePartItem>();

            I_Cyclists = new List<CyclistItem>();
            I_TrainingSlots = new List<InventoryItem>();
            I_TeamSlots = new List<InventoryItem>();
            I_IAPs = new List<InventoryItem>();

            IAPs_Features = new List<IAPPackage>();
            IAPs_SoftCurrency = new List<IAPPackage>();
            IAPs_HardCurrency = new List<IAPPackage>();
            IAPs_Packs = new List<IAPPackage>();

            I_MoraleItems = new List<InventoryItem>();

            // Results arrive through callbacks, so nothing is filled when this method returns;
            // onSuccess fires only after the second request, for IAP packages, has been handled.
            BelviniaManager.Instance.GetItems((Item[] items) =>
            {
                OnReceiveItems(items, onSuccess, onFail);
            }, (Exception ex) => {
                OnReceiveItemsFail(ex, onFail);
            });
        }

        public bool IsItemExists(string itemName)
        {
            return itemDatabase.ContainsKey(itemName);
        }

        /// <summary>
        /// Returns null and logs an error for an unknown label instead of throwing.
        /// </summary>
        public InventoryItem GetItem(string itemName)
        {
            if (IsItemExists(itemName))
                return itemDatabase[itemName];

            Debug.LogError("[ItemDatabase] GetItem. Item " + itemName + " does not exist in our database");
            return null;
        }

        public CyclistItem GetCyclistItemByID(int cyclistId)
        {
            // List.Find returns the first cyclist with this id, or null when none matches.
            return I_Cyclists.Find(c => c.CyclistId == cyclistId);
        }

        public CyclistItem GetCyclistItemByItemName(string name)
        {
            // Compares against the full item label exactly, so the argument must be the label the
            // item was loaded under.
            return I_Cyclists.Find(c => c.label == name);
        }

        /// <summary>
        /// Returns the live list for the part type, not a copy, so edits by the caller change the
        /// database; a type with no case yields null.
        /// </summary>
        public List<BikePartItem> GetBikePartList(BikePartType type)
        {
            switch (type)
            {
                case BikePartType.PEDAL: return I_Pedals;
                case BikePartType.WHEEL: return I_Wheels;
                case BikePartType.HANDLEBAR: return I_Handlebars;
                case BikePartType.FRAME: return I_Frames;
                case BikePartType.SHIFTER: return I_Shifters;
                default: return null;
            }
        }

        public List<CyclistItem> GetCyclistsList()
        {
            return I_Cyclists;
        }

        public List<InventoryItem> GetTrainingSlotsList()
        {
            return I_TrainingSlots;
        }

        public List<InventoryItem> GetTeamSlotsList()
        {
            return I_TeamSlots;
        }
        
        public bool IsIAPExists(string IAPName)
        {
            return iapDatabase.ContainsKey(IAPName);
        }

        /// <summary>
        /// Expects the trimmed label, that is the package label without its last underscore
        /// segment.
        /// </summary>
        public IAPPackage GetIAP(string IAPName)
        {
            if (IsIAPExists(IAPName))
                return iapDatabase[IAPName];

            Debug.LogError("[ItemDatabase] GetIAP. IAP " + IAPName + " does not exist in our database");
            return null;
        }

        /// <summary>
        /// Returns the live list for the view, sorted by each package's Order property; a view with
        /// no case yields null.
        /// </summary>
        public List<IAPPackage> GetIAPShopList(IAPShopViewEnum view)
        {
            switch (view)
            {
                case IAPShopViewEnum.Feature: return IAPs_Features;
                case IAPShopViewEnum.SoftCurrency: return IAPs_SoftCurrency;
                case IAPShopViewEnum.HardCurrency: return IAPs_HardCurrency;
                case IAPShopViewEnum.Packs: return IAPs_Packs;
                default: return null;
            }
        }

        // ------------------------------------------------------------------------------------------
        void OnReceiveItems(Item[] items, Action onSuccess, Action<Exception> onFail)
        {
            // Each item is handled inside its own try, so one bad record is logged by label and
            // the remaining items still load.
            foreach (Item i in items)
            {
                try
                {
                    // An unknown resource_type skips just this item, as the catch logs it.
                    ResourceType type = (ResourceType)Enum.Parse(typeof(ResourceType), i.resource_type);
                    switch (type)
                    {
                        case ResourceType.Item:
                            // The label checks run in this order and the first Contains match
                            // wins, so a label holding two of these markers lands only in the
                            // earlier category.
                            if (i.label.Contains("I_Cyclist_"))
                            {
                                CyclistItem item = new CyclistItem(i);
                                itemDatabase[i.label] = item;
                                I_Cyclists.Add(item);
                            }
                            else if (i.label.Contains("IAP_"))
                            {
                                InventoryItem item = new InventoryItem(i);
                                itemDatabase[i.label] = item;
                                I_IAPs.Add(item);
                            }
                            else if (i.label.Contains("TrainingSlots_"))
                            {
                                InventoryItem item = new InventoryItem(i);
                                itemDatabase[i.label] = item;
                                I_TrainingSlots.Add(item);
                            }
                            else if (i.label.Contains("TeamSlot_"))
                            {
                                InventoryItem item = new InventoryItem(i);
                                itemDatabase[i.label] = item;
                                I_TeamSlots.Add(item);
                            }
                            else if (i.label.Contains("Morale_"))
                            {
                                InventoryItem item = new InventoryItem(i);
                                itemDatabase[i.label] = item;
                                I_MoraleItems.Add(item);
                            }
                            else
                            {
                                // An item with a Type property is treated as a bike part; its
                                // value must name a BikePartType member.
                                string bikePartItemType = null;
                                if (i.properties.ContainsKey("Type"))
                                {
                                    bikePartItemType = (string)i.properties["Type"];
                                }

                                if (bikePartItemType != null)
                                {
                                    BikePartItem item = new BikePartItem(i);
                                    itemDatabase[i.label] = item;
                                    // The part is already in the dictionary when its Type is
                                    // parsed, so a Type that fails to parse leaves it reachable
                                    // through GetItem but in no part list.
                                    BikePartType bikePartType = (BikePartType)Enum.Parse(typeof(BikePartType), bikePartItemType);
                                    switch (bikePartType)
                                    {
                                        case BikePartType.FRAME: I_Frames.Add(item); break;
                                        case BikePartType.HANDLEBAR: I_Handlebars.Add(item); break;
                                        case BikePartType.PEDAL: I_Pedals.Add(item); break;
                                        case BikePartType.SHIFTER: I_Shifters.Add(item); break;
                                        case BikePartType.WHEEL: I_Wheels.Add(item); break;
                                    }
                                }
                                else
                                {
                                    string itemType = null;
                                    if (i.properties.ContainsKey("item_type")) itemType = (string)i.properties["item_type"];

                                    // Items that match no category and have no Type are kept only
                                    // when item_type is one of these three values; all others are
                                    // dropped without a log.
                                    if (itemType == "CHANCE_LV_T" || itemType == "CHANCE_LV_S" || itemType == "CHANCE_LV_M")
                                    {
                                        itemDatabase[i.label] = new InventoryItem(i);
                                    }
                                }
                            }
                            break;
                        // Currency resources are stored by label only, with no category list; any
                        // other ResourceType is ignored.
                        case ResourceType.Currency:
                            itemDatabase[i.label] = new InventoryItem(i);
                            break;
                    }
                } catch (Exception)
                {
                    Debug.LogError("[ItemDatabase] Failed to process: " + i.label);
                }
            }

            // Sorting happens once after the loop; OrderBy is stable, so parts with equal level
            // keep their server order, and each line assigns a new list object.
            I_Frames = I_Frames.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
            I_Handlebars = I_Handlebars.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
            I_Pedals = I_Pedals.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
            I_Shifters = I_Shifters.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
            I_Wheels = I_Wheels.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();

            // Slot lists are ordered by their numeric slots property, so slots arriving as 6, 2, 4
            // end up as 2, 4, 6.
            I_TrainingSlots = I_TrainingSlots.OrderBy(e => Convert.ToInt32(e.belviniaItem.properties["slots"])).ToList();
            I_TeamSlots = I_TeamSlots.OrderBy(e => Convert.ToInt32(e.belviniaItem.properties["slots"])).ToList();
            
            // The IAP request goes out only after items are filed, which keeps the two loads
            // strictly in sequence.
            BelviniaManager.Instance.GetIAPPackages((IAPPackage[] ipaPackages) =>
            {
                OnReceiveItems(ipaPackages, onSuccess);

            }, (Exception ex) => {
                OnReceiveItemsFail(ex, onFail);
            });
        }

        void OnReceiveItems(IAPPackage[] iapPackages, Action onSuccess)
        {
            foreach (IAPPackage iapP in iapPackages)
            {
                // Packages for any store other than google are skipped, so they can be neither
                // fetched by GetIAP nor listed.
                if(iapP.content.store == "google")
                {
                    string labelPackage = iapP.label;
                    // The label loses its last underscore-separated segment: Pack_Gold_01 splits
                    // into Pack, Gold, 01 and is rebuilt as Pack_Gold, while a label with no
                    // underscore stays unchanged. The trimmed label is written back onto the
                    // package object.
                    string[] splitedLabel = labelPackage.Split('_');
                    labelPackage = splitedLabel[0];
                    for (int i = 1; i < splitedLabel.Length - 1; i++)
                    {
                        labelPackage = labelPackage + '_' + splitedLabel[i];
                    }

                    iapP.label = labelPackage;
                    iapDatabase[iapP.label] = iapP;

                    // Shop_View must name an IAPShopViewEnum member; by this point the package is
                    // already stored in iapDatabase.
                    IAPShopViewEnum ISVE = (IAPShopViewEnum)Enum.Parse(typeof(IAPShopViewEnum), (string)iapP.properties["Shop_View"]);
                    switch (ISVE)
                    {
                        case IAPShopViewEnum.Feature: IAPs_Features.Add(iapP); break;
                        case IAPShopViewEnum.SoftCurrency: IAPs_SoftCurrency.Add(iapP); break;
                        case IAPShopViewEnum.HardCurrency: IAPs_HardCurrency.Add(iapP); break;
                        case IAPShopViewEnum.Packs: IAPs_Packs.Add(iapP); break;
                    }
                }
            }

            // Each shop list is ordered by its integer Order property, so packages with Order 3,
            // 1, 2 come out as 1, 2, 3.
            IAPs_Features = IAPs_Features.OrderBy(e => Convert.ToInt32(e.properties["Order"])).ToList();
            IAPs_SoftCurrency = IAPs_SoftCurrency.OrderBy(e => Convert.ToInt32(e.properties["Order"])).ToList();
            IAPs_HardCurrency = IAPs_HardCurrency.OrderBy(e => Convert.ToInt32(e.properties["Order"])).ToList();
            IAPs_Packs = IAPs_Packs.OrderBy(e => Convert.ToInt32(e.properties["Order"])).ToList();

            // Success is reported only here, at the end of both loads.
            onSuccess?.Invoke();
        }

        /// <summary>
        /// Shared by both requests; it logs the message and passes the same exception on to onFail.
        /// </summary>
        void OnReceiveItemsFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError("[ItemDatabase] OnReceiveItemsFail. ex:" + ex.Message);
            onFail?.Invoke(ex);
        }
    }
}
