/*
 * Debug shop for cyclist items that lists owned cyclists and lists unowned ones with their prices.
 * It creates one buy button per unowned cyclist. Start renders from the inventory PlayerInventory
 * already holds. Each purchase or removal reloads the inventory, and the success callback,
 * OnInventoryReceived, redraws the owned list and then the available list and buttons. Buttons
 * persist across refreshes and are destroyed only when clicked.
 */
using System.Collections.Generic;
using System.Text;
using Belvinia.Entities.Inventory;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.Temp
{
    public class CyclistShopScreen : MonoBehaviour
    {
        [Header("Inventory")]
        public Text InventoryText;
        public ButtonPack InventoryButton;

        [Header("Available")]
        public Text AvailableText;

        [Header("Shop")]
        public Transform ButtonsContainer;
        public ButtonPack ButtonPrefab;

        private void Start()
        {
            OnInventoryReceived();
        }

        private void BuyCyclist(CyclistItem cyclist)
        {
            Debug.Log("[ShopAndInventoryFlowScreen] BuyCyclist");

            // Cyclists missing from the item database list get no purchase request, but the caller
            // still destroys their button.
            if (!Singleton<ItemDatabase>.Instance.GetCyclistsList().Contains(cyclist))
            {
                return;
            }

            // On success the inventory is reloaded; no failure callback is passed.
            Singleton<PlayerInventory>.Instance.BuyCyclistItem(
                cyclist,
                RefreshInventory,
                null
            );
        }

        public void BuyCyclistButtonClick(ButtonPack button, CyclistItem cyclist)
        {
            BuyCyclist(cyclist);
            // The button is removed right after the request is sent, without waiting for its
            // result.
            Destroy(button.gameObject);
        }

        public void RefreshInventory()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] RefreshInventory");

            Singleton<PlayerInventory>.Instance.LoadPlayerInventory(OnInventoryReceived, OnInventoryReceiveFail);
        }

        public void RemoveCyclistsFromInventory()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] RemoveCyclistsFromInventory");

            ItemsCollection parsedInventory = Singleton<PlayerInventory>.Instance.GetInventory();
            ItemsCollection cyclistsInventory = new ItemsCollection();

            foreach (var item in parsedInventory)
            {
                InventoryItem inventoryItem = Singleton<ItemDatabase>.Instance.GetItem(item.Key);

                if (inventoryItem.GetItemType() == "CYCLIST")
                {
                    // Each cyclist found is queued for removal with quantity 1, whatever count the
                    // inventory holds.
                    cyclistsInventory.Add(inventoryItem.label, 1);
                }
            }

            // The inventory is reloaded whatever isRemoved reports.
            Singleton<PlayerInventory>.Instance.RemoveItems(cyclistsInventory, isRemoved =>
            {
                RefreshInventory();
            });
        }

        void OnInventoryReceived()
        {
            ItemsCollection parsedInventory = Singleton<PlayerInventory>.Instance.GetInventory();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Inventory:");

            foreach (var item in parsedInventory)
            {
                InventoryItem inventoryItem = Singleton<ItemDatabase>.Instance.GetItem(item.Key);

                // Only Item resources of type CYCLIST are listed, as key and count; a key with
                // value 2 gives the line "key: 2".
                if (inventoryItem.belviniaItem.resource_type.Equals("Item") && inventoryItem.GetItemType() == "CYCLIST")
                {
                    sb.AppendLine(item.Key + ": " + item.Value);
                }
            }

            InventoryText.text = sb.ToString();

            // Chained here so the available list is rebuilt from the inventory just loaded.
            OnAvailableReceived();
        }

        void OnAvailableReceived()
        {
            List<CyclistItem> cyclistsList = Singleton<ItemDatabase>.Instance.GetCyclistsList();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Available:");

            foreach (CyclistItem cyclist in cyclistsList)
            {
                if (cyclist.belviniaItem.resource_type.Equals("Item") && cyclist.GetItemType() == "CYCLIST")
                {
                    // Owned cyclists get no price line and no new button; a button made earlier
                    // stays until clicked.
                    if (!Singleton<PlayerInventory>.Instance.ContainsItem(cyclist))
                    {
                        string price = cyclist.label + ": ";
                        // Every key and value of every price entry is appended with no separator
                        // between pairs. A single entry with key A and value 100 gives "label: A
                        // 100".
                        foreach (var p in cyclist.Prices)
                        {
                            foreach (var pp in p)
                            {
                                price += pp.Key;
                                price += " " + pp.Value;
                            }
                        }

                        sb.AppendLine(price);

                        // Buttons are named after the label, so this lookup keeps refreshes from
                        // adding a second button for the same cyclist.
                        if (ButtonsContainer.FindChild(cyclist.label) == null)
                        {
                            ButtonPack buyButton = Instantiate(ButtonPrefab);
                            buyButton.transform.SetParent(ButtonsContainer);
                            buyButton.name = cyclist.label;
                            buyButton.text.text = string.Format("Buy {0}", cyclist.description);

                            // The lambda captures this button and this cyclist, so each click buys
                            // and removes only its own entry.
                            var callbackItem = cyclist;
                            buyButton.button.onClick.AddListener(() =>
                            {
                                BuyCyclistButtonClick(buyButton, callbackItem);
                            });
                        }
                    }
                }
            }

            AvailableText.text = sb.ToString();
        }

        void OnInventoryReceiveFail(System.Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Inventory:");
            // On load failure the owned list is replaced by a fixed line instead of counts, and
            // the available list is not refreshed.
            sb.AppendLine("Cyclist: xxxx");

            InventoryText.text = sb.ToString();
        }
    }
}
