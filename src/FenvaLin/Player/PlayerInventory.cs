/*
 * Keeps a local copy of the player's server-side inventory and turns it into typed state: owned
 * cyclists, the equipped bike part of each type, the best training and team slot items, and the
 * soft and hard currency entries. LoadPlayerInventory fetches the inventory, and
 * NewInventoryReceived rebuilds that state from it. Purchases, upgrades and currency or item
 * changes go through the shop or server managers, and each success path reloads the inventory
 * before calling the caller back. The currency accessors and any lookup of playerInventory assume
 * a load has already finished, because the currency items and the collection itself are only set
 * by NewInventoryReceived.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Belvinia.Entities;
using Belvinia.Entities.Inventory;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using UnityEngine;

namespace FenvaLin.Player
{
    public class PlayerInventory : Singleton<PlayerInventory>
    {
        /// <summary>
        /// Raw label-to-count map from the last successful load; it stays null until the first load
        /// completes.
        /// </summary>
        private ItemsCollection playerInventory;

        public BikePartItem currentFrame;
        public BikePartItem currentHandlebar;
        public BikePartItem currentPedal;
        public BikePartItem currentShifter;
        public BikePartItem currentWheel;
        /// <summary>
        /// Training and team slot items with the highest "slots" property seen so far; they are not
        /// cleared between loads.
        /// </summary>
        private InventoryItem currentTrainingSlots;
        private InventoryItem currentTeamSlot;

        /// <summary>
        /// Catalogue entries for the currencies, found during a load by their exact labels; the
        /// amount properties read their labels, so they throw before a load has set them.
        /// </summary>
        private InventoryItem softCurrency;
        private InventoryItem hardCurrency;

        private List<CyclistItem> ownedCyclists = new List<CyclistItem>();

        public List<int> BoughtCyclistsIds => ownedCyclists.Select((CyclistItem x) => x.CyclistId).ToList();

        public int SoftCurrencyAmount
        {
            get { return Convert.ToInt32(playerInventory[softCurrency.label]); }
            // Negative values are clamped to 0 before the unsigned store, so setting -5 stores 0.
            set { playerInventory[softCurrency.label] = Convert.ToUInt32(value < 0 ? 0 : value); }
        }

        public int HardCurrencyAmount
        {
            get { return Convert.ToInt32(playerInventory[hardCurrency.label]); }
            set { playerInventory[hardCurrency.label] = Convert.ToUInt32(value < 0 ? 0 : value); }
        }

        /// <summary>
        /// Missing keys read as 0; Convert.ToInt32 on a uint count above int.MaxValue throws
        /// OverflowException.
        /// </summary>
        public int ChancesTimeRanking =>
            playerInventory.ContainsKey( "CHANCE_LV_T" ) ? Convert.ToInt32(playerInventory["CHANCE_LV_T"]) : 0;
        public int ChancesSprintRanking =>
            playerInventory.ContainsKey( "CHANCE_LV_S" ) ? Convert.ToInt32(playerInventory["CHANCE_LV_S"]) : 0;
        public int ChancesMountainRanking => 
            playerInventory.ContainsKey( "CHANCE_LV_M" ) ? Convert.ToInt32(playerInventory["CHANCE_LV_M"]) : 0;

        public int MoraleItemDirectorAttention => 
            playerInventory.ContainsKey( "Morale_DirectorAttention" ) ? Convert.ToInt32(playerInventory["Morale_DirectorAttention"]) : 0;
        public int MoraleItemSpa => playerInventory.ContainsKey( "Morale_Spa" ) ? Convert.ToInt32(playerInventory["Morale_Spa"]) : 0;
        public int MoraleItemSponsor => playerInventory.ContainsKey( "Morale_Sponsor" ) ? Convert.ToInt32(playerInventory["Morale_Sponsor"]) : 0;
        public int MoraleItemPressConference => playerInventory.ContainsKey( "Morale_PressConference" ) ? Convert.ToInt32(playerInventory["Morale_PressConference"]) : 0;

        /// <summary>
        /// Both callbacks run only after the server answers; success first rebuilds all local state
        /// and may remove surplus training slot items before onSuccess fires.
        /// </summary>
        public void LoadPlayerInventory(Action onSuccess, Action<Exception> onFail)
        {
            BelviniaManager.Instance.GetPlayerInventory(
                inventory =>
                {
                   NewInventoryReceived(inventory, onSuccess);
                },
                ex =>
                {
                    InventoryReceiveFailed(ex, onFail);
                });
        }

        public ItemsCollection GetInventory()
        {
            // Logs an error when no load has happened yet but still returns the null collection.
            Helpers.AssertError(playerInventory != null, "PlayerInventory::GetInventory - Inventory not loaded, returning null!");
            return playerInventory;
        }

        /// <summary>
        /// Pays with the first price set the player can currently afford, then reloads the
        /// inventory so the new cyclist appears before onSuccess.
        /// </summary>
        public void BuyCyclistItem(CyclistItem cyclist, Action onSuccess, Action<Exception> onFail)
        {
            var affordablePrice = GetFirstAffordablePrice(cyclist);

            ShopManager.Instance.BuyItem(cyclist, affordablePrice,
            () =>
            {
                PlayerInventory.Instance.LoadPlayerInventory(onSuccess, onFail);
            }, onFail);

            // Analytics uses only the first currency of the chosen price, with underscores
            // stripped, so {"C_SOFT": 500} is logged as "CSOFT" with amount 500. The event is sent
            // right after the purchase request, without waiting for its result.
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, affordablePrice.Keys.Count > 0 ? affordablePrice.Keys.First().Replace("_", string.Empty) : "UNDEFINED", (int) ( affordablePrice.Values.Count > 0 ? affordablePrice.Values.First() : 0), "Cyclist", "BuyCyclist");
            // A second sink event is recorded when the last in-game purchase was made within the
            // window this check applies.
            if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, affordablePrice.Keys.Count > 0 ? affordablePrice.Keys.First().Replace("_", string.Empty) : "UNDEFINED", (int)(affordablePrice.Values.Count > 0 ? affordablePrice.Values.First() : 0), "AfterIAP", "Cyclist");
            }
        }

        public void BuyCyclistItem(int cyclistId, Action onSuccess, Action<Exception> onFail)
        {
            // An unknown id silently does nothing; neither callback is invoked.
            CyclistItem cyclist = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
            if (cyclist != null)
            {
                BuyCyclistItem(cyclist, onSuccess, onFail);
            }
        }

        public void UpgradeBikePart(BikePartType bikePart, Action onSuccess, Action<Exception> onFail)
        {
            // When no higher-level part exists, the call does nothing and neither callback runs.
            if (IsUpgradeAvailable(bikePart))
            {
                var bikePartList = ItemDatabase.Instance.GetBikePartList(bikePart);
                var currentItem = GetPlayerCurrentItem(bikePart);
                int itemLevel = currentItem.GetItemLevel();
                // The list is indexed by the current level, so with level 2 this takes entry 2,
                // the third one; that is the next part only when the list is ordered by level
                // starting from 1.
                var newItem = bikePartList[itemLevel];

                var affordablePrice = GetFirstAffordablePrice(newItem);

                ShopManager.Instance.BuyItem(newItem, affordablePrice,
                () =>
                {
                    PlayerInventory.Instance.LoadPlayerInventory(onSuccess, onFail);
                }, onFail);

                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, affordablePrice.Keys.Count > 0 ? affordablePrice.Keys.First().Replace("_", string.Empty) : "UNDEFINED", (int)(affordablePrice.Values.Count > 0 ? affordablePrice.Values.First() : 0), "BikeUpgrade", "BikeUpgrade");
                if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, affordablePrice.Keys.Count > 0 ? affordablePrice.Keys.First().Replace("_", string.Empty) : "UNDEFINED", (int)(affordablePrice.Values.Count > 0 ? affordablePrice.Values.First() : 0), "BikeUpgrade", "BikeUpgrade");
                }
            }
        }

        public void UpgradeTrainingSlots(Action onSuccess, Action<Exception> onFail)
        {
			if (IsTrainingSlotUpgradeAvailable())
			{
	            var trainingSlotsList = ItemDatabase.Instance.GetTrainingSlotsList();
	            int slotsNumber = GetTrainingSlotsNumber();
	            // Indexes the catalogue by the current slot count: with 3 slots owned it takes
	            // entry 3, so the list order must match slot counts.
	            var newSlots = trainingSlotsList[slotsNumber];

	            var affordablePrice = GetFirstAffordablePrice(newSlots);

	            ShopManager.Instance.BuyItem(newSlots, affordablePrice,
	            () =>
	            {
	                PlayerInventory.Instance.LoadPlayerInventory(onSuccess, onFail);
	            }, onFail);
			}
        }

        /// <summary>
        /// True only when another team slot exists past the current count and at least one of its
        /// prices is covered by the inventory.
        /// </summary>
        public bool IsNextTeamSlotAffordable()
        {
            var teamSlotsList = ItemDatabase.Instance.GetTeamSlotsList();
            int slotsNumber = LastUnlockedTeamSlot();

            // Guards the index: with 4 slots unlocked and 4 list entries, there is no next slot
            // and the result is false.
            if (teamSlotsList.Count > slotsNumber)
            {
                var newSlots = teamSlotsList[slotsNumber];
                var affordablePrice = GetFirstAffordablePrice(newSlots);

                if (affordablePrice != null)
                    return true;
            }
            return false;
        }

        public void BuyNextTeamSlot(Action onSuccess, Action<Exception> onFail)
        {
            // The unlocked count doubles as the index of the next slot, so with 2 slots unlocked
            // entry 2 is bought.
            BuyTeamSlot(LastUnlockedTeamSlot(), onSuccess, onFail);
        }

        public void BuyTeamSlot(int index, Action onSuccess, Action<Exception> onFail)
        {
            var teamSlotsList = ItemDatabase.Instance.GetTeamSlotsList();
            // No bounds check here; an index at or beyond the list size throws
            // ArgumentOutOfRangeException.
            var newSlots = teamSlotsList[index];
            var affordablePrice = GetFirstAffordablePrice(newSlots);

            ShopManager.Instance.BuyItem(newSlots, affordablePrice,
                () =>
                {
                    PlayerInventory.Instance.LoadPlayerInventory(onSuccess, onFail);
                }, onFail);

            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, affordablePrice.Keys.Count > 0 ? affordablePrice.Keys.First().Replace("_", string.Empty) : "UNDEFINED", (int)(affordablePrice.Values.Count > 0 ? affordablePrice.Values.First() : 0), "TeamSlot", "TeamSlotUnlock");
            if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, affordablePrice.Keys.Count > 0 ? affordablePrice.Keys.First().Replace("_", string.Empty) : "UNDEFINED", (int)(affordablePrice.Values.Count > 0 ? affordablePrice.Values.First() : 0), "AfterIAP", "TeamSlot");
            }
        }

        public void RemoveItems(ItemsCollection items, Action<bool> callback)
        {
            // No error callback is passed, so failures are reported only through the bool
            // callback, if the manager uses it.
            BelviniaManager.Instance.RemoveItemsFromInventory(items, callback, null);
        }

        public void RemoveCurrencies(int softCurrencyAmount, int hardCurrencyAmount, Action<bool> callback)
        {
            RemoveCurrencies((uint)softCurrencyAmount, (uint)hardCurrencyAmount, callback);
        }

        public void RemoveCurrencies(uint softCurrencyAmount, uint hardCurrencyAmount, Action<bool> callback)
        {
            // Both currencies are always listed, even when one amount is 0.
            ItemsCollection items = new ItemsCollection
            {
                { softCurrency.label, softCurrencyAmount },
                { hardCurrency.label, hardCurrencyAmount }
            };

            RemoveItems(items, (success) =>
            {
                // The callback receives true after the reload whatever the removal result was, and
                // a failed reload never calls it.
                PlayerInventory.Instance.LoadPlayerInventory(() =>
                {
                    callback?.Invoke(true);
                }, null);
            });
        }

        public void AddCurrencies(int softCurrencyAmount, int hardCurrencyAmount, Action<bool> callback,
                                  Action<Exception> errorCallback = null)
        {
            // Casts to uint before forwarding; the amounts are sent as one combined add request.
            AddCurrencies((uint) softCurrencyAmount, (uint) hardCurrencyAmount, callback, errorCallback);
        }

        public void AddCurrencies(uint softCurrencyAmount, uint hardCurrencyAmount, Action<bool> callback,
                                  Action<Exception> errorCallback = null)
        {
            ItemsCollection items = new ItemsCollection
            {
                { softCurrency.label, softCurrencyAmount },
                { hardCurrency.label, hardCurrencyAmount }
            };

            BelviniaManager.Instance.AddItemsToInventory(items, (success) =>
            {
                // As with removal, the caller hears true only after the refreshed inventory has
                // been loaded.
                PlayerInventory.Instance.LoadPlayerInventory(() =>
                {
                    callback?.Invoke(true);
                }, null);
            },
            (exc) =>
            {
                // Failures go through OnAddCurrencyFail, which decides between reporting and
                // retrying.
                OnAddCurrencyFail(exc, softCurrencyAmount, hardCurrencyAmount, callback, errorCallback);
            });
        }

        public void AddItems(ItemsCollection items, Action<bool> callback)
        {
            BelviniaManager.Instance.AddItemsToInventory(items, (success) =>
            {
                PlayerInventory.Instance.LoadPlayerInventory(() =>
                {
                    callback?.Invoke(true);
                }, null);
            },
            (exc) =>
            {
                // Failures go through OnAddItemsFail with the same items, so a retry resends the
                // full collection.
                OnAddItemsFail(exc, items, callback);
            });
        }

        private void OnAddCurrencyFail(Exception exc, uint softCurrencyAmount, uint hardCurrencyAmount, Action<bool> callback, Action<Exception> errorCallback)
        {
            // exc.Data["status"] carries the server status; Convert.ToInt32 turns a missing entry
            // into 0, which counts as a retryable failure.
            Debug.LogError("[PlayerInventory] Fail to add currencies: " + exc.Message + " Status: " + exc.Data["status"]);

            // Status 412 is passed to errorCallback. Any other status resends the same amounts
            // without errorCallback, and resends continue until a request succeeds or returns 412.
            if (Convert.ToInt32(exc.Data["status"]) == 412)
            {
                errorCallback?.Invoke(exc);
            }
            else
            {
                AddCurrencies(softCurrencyAmount, hardCurrencyAmount, callback);
            }
        }

        private void OnAddItemsFail(Exception exc, ItemsCollection items, Action<bool> callback)
        {
            Debug.LogError("[PlayerInventory] Fail to add items: " + exc.Message + " Status: " + exc.Data["status"]);

            // Non-412 failures resend the same items; a 412 is treated as done, and the callback
            // gets true without a reload.
            if (Convert.ToInt32(exc.Data["status"]) != 412)
            {
                AddItems(items, callback);
            }
            else
            {
                callback?.Invoke(true);
            }
        }

        private void NewInventoryReceived(ItemsCollection inventory, Action onSuccess)
        {
            // Replaces the inventory reference first, so getters see the new data even while the
            // loop below runs.
            playerInventory = inventory;
            ownedCyclists.Clear();
            BoughtCyclistsIds.Clear();

            // Collects training slot items to delete from the server, so only the best one is
            // kept.
            ItemsCollection itemsCollectionToBeRemoved = new ItemsCollection();
            Helpers.AssertError(playerInventory != null, "PlayerInventory::NewInventoryReceived - playerInventory in NULL!");

            foreach (KeyValuePair<string, uint> playerInventoryItem in playerInventory)
            {
                // Each label is resolved against the local item catalogue; unknown labels are
                // logged and skipped.
                InventoryItem playerInventoryItemInfo = ItemDatabase.Instance.GetItem(playerInventoryItem.Key);
                if (playerInventoryItemInfo != null)
                {
                    // Enum.Parse throws ArgumentException when resource_type is not a ResourceType
                    // name, which aborts the rebuild and skips onSuccess.
                    ResourceType resourceType = (ResourceType) Enum.Parse(typeof(ResourceType), playerInventoryItemInfo.belviniaItem.resource_type);
                    switch (resourceType)
                    {
                        case ResourceType.Item:
                            // Labels are matched by substring, and the cyclist test runs first, so
                            // a label containing several of these markers is handled by the
                            // earliest match.
                            if(playerInventoryItemInfo.label.Contains("I_Cyclist_"))
                            {
                                // The as-cast adds null when the catalogue entry for the label is
                                // not a CyclistItem.
                                ownedCyclists.Add(playerInventoryItemInfo as CyclistItem);
                                BoughtCyclistsIds.Add((playerInventoryItemInfo as CyclistItem).CyclistId);
                            }
							else if(playerInventoryItemInfo.label.Contains("TrainingSlots_"))
							{
								int newSlotsValue = Convert.ToInt32(playerInventoryItemInfo.belviniaItem.properties["slots"]);
								int oldSlotsValue = (currentTrainingSlots != null) ? Convert.ToInt32(currentTrainingSlots.belviniaItem.properties["slots"]) : 0;

								// Keeps the item with the most slots: entries of 2, 5 and 3 slots
								// leave the 5-slot item current, whatever order they arrive in.
								if (oldSlotsValue < newSlotsValue)
                                    currentTrainingSlots = playerInventoryItemInfo;

								// Each training slot label is queued once with a count of 1, since
								// inventory keys are unique.
								if (!itemsCollectionToBeRemoved.ContainsKey(playerInventoryItemInfo.label))
									itemsCollectionToBeRemoved.Add(playerInventoryItemInfo.label, 1);
								else
									itemsCollectionToBeRemoved[playerInventoryItemInfo.label]++;
							}
							else if(playerInventoryItemInfo.label.Contains("TeamSlot_"))
							{
								int newSlotsValue = Convert.ToInt32(playerInventoryItemInfo.belviniaItem.properties["slots"]);
								int oldSlotsValue = (currentTeamSlot != null) ? Convert.ToInt32(currentTeamSlot.belviniaItem.properties["slots"]) : 0;

								// Team slots are not queued for removal; only the highest count is
								// remembered.
								if (oldSlotsValue < newSlotsValue)
                                    currentTeamSlot = playerInventoryItemInfo;
							}
                            
							else if (playerInventoryItemInfo is BikePartItem)
                            {
                                var bpItemInfo = playerInventoryItemInfo as BikePartItem;
                                BikePartType bpType = bpItemInfo.GetBikePartType();

                                // Each type holds whichever matching part came last in enumeration
                                // order, not the highest level; parts whose type matches no case
                                // are ignored.
                                switch (bpType)
                                {
                                    case BikePartType.FRAME:
                                        currentFrame = bpItemInfo;
                                        break;
                                    case BikePartType.HANDLEBAR:
                                        currentHandlebar = bpItemInfo;
                                        break;
                                    case BikePartType.PEDAL:
                                        currentPedal = bpItemInfo;
                                        break;
                                    case BikePartType.SHIFTER:
                                        currentShifter = bpItemInfo;
                                        break;
                                    case BikePartType.WHEEL:
                                        currentWheel = bpItemInfo;
                                        break;
                                }
                            }
                            break;
                        case ResourceType.Currency:
                            // The currency kind comes from the item's type string; Enum.Parse
                            // throws if it is not a CurrencyType name.
                            CurrencyType currencyType =
                                (CurrencyType) Enum.Parse(typeof(CurrencyType), playerInventoryItemInfo.GetItemType());
                           

                            switch (currencyType)
                            {
                                case CurrencyType.Soft:
                                    // Only the exact labels are adopted, so other soft or hard
                                    // currencies are counted in the raw map but never become the
                                    // tracked currency.
                                    if (playerInventoryItemInfo.label == "C_SOFT")
                                    {
                                        softCurrency = playerInventoryItemInfo;
                                    }
                                    break;
                                case CurrencyType.Hard:
                                    if (playerInventoryItemInfo.label == "C_HARD")
                                    {
                                        hardCurrency = playerInventoryItemInfo;
                                    }
                                    break;
                            }

                            break;
                    }
                }
                else
                {
                    Debug.LogError("[PlayerInventory] Fail to load item: " + playerInventoryItem.Key +
                                   ", value: " + playerInventoryItem.Value);
                }
            }

			// Snapshots the entries into an array so the collection can be edited while looping.
			var array = itemsCollectionToBeRemoved.ToArray();
			for (int i = 0; i < array.Length; i++)
			{
				// The training slot item chosen as current is taken off the removal list, so it
				// survives while lower ones are deleted.
				if(array[i].Key == currentTrainingSlots.label)
				{
					itemsCollectionToBeRemoved.Remove(array[i].Key);
				}
			}

			if (itemsCollectionToBeRemoved.Count > 0)
			{
				// onSuccess waits for the removal request and runs whatever its result.
				RemoveItems(itemsCollectionToBeRemoved, (res) =>
				{
					onSuccess?.Invoke();
				});
			}
			else
			{
				onSuccess?.Invoke();
			}
        }

        private void InventoryReceiveFailed(Exception ex, Action<Exception> onFail)
        {
            // The rebuild is skipped on failure, so the state from the previous load stays in
            // place.
            Debug.LogError("[PlayerInventory] InventoryReceiveFailed. ex:" + ex.Message);
            onFail?.Invoke(ex);
        }

        public void ReduceMoraleItemsCount(MoraleItemType type, Action callback, Action<Exception> errorCallback)
        {
            // Each morale type maps to the same key the MoraleItem* counters read.
            string key = null;
            switch (type)
            {
                case MoraleItemType.ATTENTION_FROM_DIRECTOR:
                    key = "Morale_DirectorAttention";
                    break;
                case MoraleItemType.SPA:
                    key = "Morale_Spa";
                    break;
                case MoraleItemType.SPONSOR:
                    key = "Morale_Sponsor";
                    break;
                case MoraleItemType.PRESS_CONFERENCE:
                    key = "Morale_PressConference";
                    break;
            }

            // An unmapped type does nothing and invokes neither callback.
            if (key != null)
            {
                BelviniaManager.Instance.RemoveItemsFromInventory(
                new ItemsCollection() { { key, 1 } },
                success =>
                {
                    // A removal that reports false becomes an exception for errorCallback; on true
                    // the inventory is reloaded so the counters drop before callback runs.
                    if (success)
                    {
                        // refresh Player Inventory
                        PlayerInventory.Instance.LoadPlayerInventory(
                            () =>
                            {
                                callback?.Invoke();
                            },
                            ex =>
                            {
                                errorCallback?.Invoke(ex);
                            });
                    }
                    else
                    {
                        errorCallback?.Invoke(new Exception("PlayerInventory::RemoveItemsFromInventory for ReduceMoraleItemsCount failed"));
                    }
                },
                ex =>
                {
                    errorCallback?.Invoke(ex);
                });
            }
        }

        /// <summary>
        /// Returns the part recorded during the last load for that type, or null for an unhandled
        /// type or a type with no part loaded.
        /// </summary>
        public BikePartItem GetPlayerCurrentItem(BikePartType bikePart)
        {
            switch( bikePart )
            {
                case BikePartType.FRAME:
                    return currentFrame;

                case BikePartType.HANDLEBAR:
                    return currentHandlebar;

                case BikePartType.PEDAL:
                    return currentPedal;

                case BikePartType.SHIFTER:
                    return currentShifter;

                case BikePartType.WHEEL:
                    return currentWheel;

                default:
                    return null;
            }
        }

        public int GetTrainingSlotsNumber()
        {
            // No training slot item means 0, which also makes the first catalogue entry the next
            // upgrade.
            if(currentTrainingSlots == null)
                return 0;
            
            return Convert.ToInt32(currentTrainingSlots.belviniaItem.properties["slots"]);
        }

        public List<CyclistItem> GetOwnedCyclists()
        {
            // Returns the live list, and it is cleared and refilled on every reload.
            return ownedCyclists;
        }

        public CyclistItem GetOwnedCyclist(int id)
        {
            // Linear search; returns null when the player does not own that cyclist.
            var x = ownedCyclists.Find(_x =>
            {
                return _x.CyclistId == id;
            });
            return x;
        }

        public bool ContainsItem(InventoryItem _item)
        {
            // Compares catalogue entries by reference, so _item must come from the same item
            // catalogue to match.
            foreach (KeyValuePair<string, uint> playerInventoryItem in playerInventory)
            {
                InventoryItem playerInventoryItemInfo = ItemDatabase.Instance.GetItem(playerInventoryItem.Key);
                if (playerInventoryItemInfo == _item)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsUpgradeAvailableAndAffordable(BikePartType bikePart)
        {
            var bpList = ItemDatabase.Instance.GetBikePartList(bikePart);
            var currentItem = GetPlayerCurrentItem(bikePart);

            // Upgradeable when any catalogue part has a higher level than the equipped one; the
            // level check throws if no part of that type is equipped.
            bool upgradeable = bpList.Any(e => e.GetItemLevel() > currentItem.GetItemLevel());
            if (upgradeable)
            {
                int itemLevel = currentItem.GetItemLevel();
                // Same level-as-index rule as UpgradeBikePart, so both pick the same next part.
                var newItem = bpList[itemLevel];

                var affordablePrice = GetFirstAffordablePrice(newItem);

                // True only when at least one of the next part's prices is covered right now.
                if (affordablePrice != null)
                    return true;
            }
            return false;
        }

        public bool IsUpgradeAvailable(BikePartType bikePart)
        {
            var bpList = ItemDatabase.Instance.GetBikePartList(bikePart);
            var currentItem = GetPlayerCurrentItem(bikePart);

            // Considers only the levels, not price; use IsUpgradeAvailableAndAffordable when cost
            // matters.
            bool upgradeable = bpList.Any(e => e.GetItemLevel() > currentItem.GetItemLevel());
            if (upgradeable)
                return true;

            return false;
        }

        public bool IsTrainingSlotUpgradeAvailable()
        {
            var trainingSlotsList = ItemDatabase.Instance.GetTrainingSlotsList();
            int slots = GetTrainingSlotsNumber();

            // Any catalogue entry with more slots than currently owned counts, so with 3 owned and
            // entries of 2 and 4 the result is true.
            bool upgradeable = trainingSlotsList.Any(e => Convert.ToInt32(e.belviniaItem.properties["slots"]) > slots);
            if (upgradeable)
                return true;

            return false;
        }

        public int LastUnlockedTeamSlot()
        {
            // Returns the slot count of the best team slot item, used both as a count and as the
            // next index in the team slot list.
            return (currentTeamSlot != null) ? Convert.ToInt32(currentTeamSlot.belviniaItem.properties["slots"]) : 0;
        }

        public bool HasEnoughResourcesForPrice(Price price)
        {
            // Every currency in the price must be present and at least as large; a price with no
            // entries always passes.
            foreach (KeyValuePair<string, uint> priceData in price)
            {
                if (!playerInventory.ContainsKey(priceData.Key))
                {
                    return false;
                }

                // Counts are compared as ints: owning 300 against a price of 500 fails here.
                if (playerInventory.ContainsKey(priceData.Key) && (Convert.ToInt32(playerInventory[priceData.Key]) < Convert.ToInt32(priceData.Value)))
                {
                    return false;
                }
            }

            return true;
        }

        public bool CanPlayerAffordItem(InventoryItem item)
        {
            // An item is affordable if any one of its alternative prices can be paid.
            foreach (Price price in item.Prices)
            {
                if (HasEnoughResourcesForPrice(price))
                {
                    return true;
                }
            }

            return false;
        }

        public Price GetFirstAffordablePrice(InventoryItem item)
        {
            // Prices are tried in the order the item lists them, so the earliest affordable one is
            // chosen; null means none can be paid.
            foreach (Price price in item.Prices)
            {
                if (PlayerInventory.Instance.HasEnoughResourcesForPrice(price))
                {
                    return price;
                }
            }
            return null;
        }
    }
}
