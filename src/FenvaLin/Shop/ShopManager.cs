/*
 * Handles shop purchases. Items and packages priced in resources are first checked against the
 * player's inventory and then passed to the backend manager, whose success and failure callbacks
 * go through two private handlers that log failures and call the caller's optional actions. In-app
 * packages go through the IAP manager, with a waiting popup shown for the whole attempt, and a
 * package already among the bought non-consumables is refused. Restoring walks the bought
 * non-consumables, skips packages whose label the inventory already holds, and adds the contents
 * of the rest in a single call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Belvinia.Entities;
using Belvinia.Entities.Inventory;
using FenvaLin.ResourcesManagement;

namespace FenvaLin.Shop
{
    public class ShopManager : Singleton<ShopManager>
    {
        private List<string> boughtProductsIdList;

        public ShopManager()
        {
        }

        /// <summary>
        /// When the player cannot afford the price, this fails at once through onFail and makes no
        /// backend call; otherwise the result arrives later through OnPurchaseSuccess or
        /// OnPurchaseFail.
        /// </summary>
        public void BuyItem(InventoryItem item, Price price, Action onSuccess, Action<Exception> onFail)
        {
            if(!Singleton<FenvaLin.Player.PlayerInventory>.Instance.HasEnoughResourcesForPrice(price))
            {
                if(onFail != null)
                    onFail(new Exception("Not enough resources for this item"));
                
                return;
            }

            Singleton<BelviniaManager>.Instance.BuyItem(item.belviniaItem, price, delegate(BuyTransaction bt) { OnPurchaseSuccess(bt, onSuccess); }, delegate(Exception ex) { OnPurchaseFail(ex, onFail); });
        }

        public void BuyPackage(ItemPackage package, Price price, Action onSuccess, Action<Exception> onFail)
        {
            if(!Singleton<FenvaLin.Player.PlayerInventory>.Instance.HasEnoughResourcesForPrice(price))
            {
                if(onFail != null)
                    onFail(new Exception("Not enough resources for this package"));
                
                return;
            }

            Singleton<BelviniaManager>.Instance.BuyItemPackage(package, price, delegate(BuyTransaction bt) { OnPurchaseSuccess(bt, onSuccess); }, delegate(Exception ex) { OnPurchaseFail(ex, onFail); });
        }

        public void BuyIAPPackage(IAPPackage _package, Action onSuccess, Action<Exception> onFail)
        {
            // The popup is shown before the ownership check, so every exit path below, including
            // the early refusal, must hide it again.
            Singleton<BelviniaManager>.Instance.ShowWaitingPopup(true);

            List<string> boughtNonConsumables = Singleton<IAPManager>.Instance.GetBoughtNonConsumables();
            List<IAPPackage> inventoryItems = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);

            foreach(var storeId in boughtNonConsumables)
            {
                // Maps each bought store id to its entry in the Packs list; finding the requested
                // package there means it is already owned.
                IAPPackage package = inventoryItems.Find(iap => iap.StoreID == storeId);

                if(package == _package)
                {
                    Singleton<BelviniaManager>.Instance.ShowWaitingPopup(false);

                    if(onFail != null)
                        onFail(new Exception("Already bought this item"));

                    return;
                }
            }

            Singleton<IAPManager>.Instance.BuyIAP(_package, 
                delegate { Singleton<BelviniaManager>.Instance.ShowWaitingPopup(false); onSuccess(); }, 
                delegate(Exception ex) { Singleton<BelviniaManager>.Instance.ShowWaitingPopup(false); onFail(ex); });
        }

        public void RestoreIAPPurchases(Action callback)
        {
			// Quantities are summed per item label across all restored packages, so an item
			// granting 3 in one package and 2 in another is added once as 5.
			var inventory = new ItemsCollection();
			var boughtNonConsumables = Singleton<IAPManager>.Instance.GetBoughtNonConsumables();
			var inventoryItems = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
			foreach(var storeId in boughtNonConsumables)
			{
				Debug.Log("[Restore] StoreId: " + storeId);

				IAPPackage package = inventoryItems.Find(iap => iap.StoreID == storeId);

				Debug.Log("[Restore] package.label: " + package.label);

				// A package label that is already in the inventory marks the package as restored
				// before, so its contents are not added a second time.
				if(Singleton<FenvaLin.Player.PlayerInventory>.Instance.GetInventory().ContainsKey(package.label))
				{
					continue;
				}

				Debug.Log("[Restore] Restoring: " + package.label);

				foreach(var addedValue in package.AddedValues)
				{
					if(inventory.ContainsKey(addedValue.item_label))
						inventory[addedValue.item_label] += addedValue.quantity;
					else
						inventory.Add(addedValue.item_label, addedValue.quantity);
				}
			}

			// The callback runs on both branches: after the add completes, or at once when there
			// is nothing to restore.
			if(inventory.Count > 0)
			{
				Singleton<FenvaLin.Player.PlayerInventory>.Instance.AddItems(inventory, delegate(bool success)
					{
						Debug.Log("[Restore] Restored purchases!");

						if(callback != null)
							callback();
					});
			}
			else
			{
				Debug.Log("[Restore] Nothing to restore!");

				if(callback != null)
					callback();
			}
        }

        private void OnPurchaseSuccess(BuyTransaction bt, Action onSuccess)
        {
            if(onSuccess != null)
                onSuccess();
        }

        private void OnPurchaseFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError("[ShopManager] OnPurchaseFail. ex:" + ex.Message);

            if(onFail != null)
                onFail(ex);
        }

		/// <summary>
		/// Ownership is judged only by whether the inventory holds an entry under this label.
		/// </summary>
		public bool IsIAPProductOwned(string label)
		{
			Debug.Log("[IAP] final label: " + label);

			Debug.Log("Player has item: " + Singleton<FenvaLin.Player.PlayerInventory>.Instance.GetInventory().ContainsKey(label));
			return Singleton<FenvaLin.Player.PlayerInventory>.Instance.GetInventory().ContainsKey(label);
		}
    }
}
