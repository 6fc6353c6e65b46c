/*
 * UI screen that shows the player's inventory as text and sends bike part upgrades and in-app
 * purchases from its buttons to the PlayerInventory and ShopManager singletons. Each upgrade or
 * purchase passes RefreshInventory as its success callback. A completed action therefore reloads
 * the inventory, and the screen then either renders it through OnInventoryReceived or shows
 * placeholder text through OnInventoryReceiveFail. Rendering writes each inventory entry into
 * InventoryText and relabels the matching part button with its current and next level. This screen
 * passes no failure handler for upgrades or purchases.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;

namespace FenvaLin.Temp
{
    public class ShopAndInventoryFlowScreen : MonoBehaviour
    {
        #region Inspector Fields

        [Header("Inventory")]

        public Text InventoryText;
        public ButtonPack InventoryButton;

        [Header("Shop")]

        public ButtonPack FramesButton;
        public ButtonPack HandlersButton;
        public ButtonPack PedalsButton;
        public ButtonPack ShiftersButton;
        public ButtonPack WheelsButton;

        #endregion

        #region Unity Methods

        /// <summary>
        /// Renders whatever PlayerInventory already holds without asking for a load; call
        /// RefreshInventory to fetch fresh data first.
        /// </summary>
        private void Start()
        {
            OnInventoryReceived();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Asks PlayerInventory to load, then re-renders on success or shows the placeholder on
        /// failure; every upgrade and purchase below uses this as its success callback.
        /// </summary>
        public void RefreshInventory()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] RefreshInventory");

            Singleton<PlayerInventory>.Instance.LoadPlayerInventory(
                OnInventoryReceived,
                OnInventoryReceiveFail
            );
        }

        /// <summary>
        /// RefreshInventory as the success callback makes the new level show up; the other four
        /// upgrade methods follow the same pattern with their own BikePartType.
        /// </summary>
        public void UpgradeFrames()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] UpgradeFrames");

            Singleton<PlayerInventory>.Instance.UpgradeBikePart(
                BikePartType.FRAME,
                RefreshInventory,
                null
            );
        }

        public void UpgradeHandlers()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] UpgradeHandlers");

            Singleton<PlayerInventory>.Instance.UpgradeBikePart(
                BikePartType.HANDLEBAR,
                RefreshInventory,
                null
            );
        }

        public void UpgradePedals()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] UpgradePedals");

            Singleton<PlayerInventory>.Instance.UpgradeBikePart(
                BikePartType.PEDAL,
                RefreshInventory,
                null
            );
        }

        public void UpgradeShifters()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] UpgradeShifters");
            
            Singleton<PlayerInventory>.Instance.UpgradeBikePart(
                BikePartType.SHIFTER,
                RefreshInventory,
                null
            );
        }

        public void UpgradeWheels()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] UpgradeWheels");

            Singleton<PlayerInventory>.Instance.UpgradeBikePart(
                BikePartType.WHEEL,
                RefreshInventory,
                null
            );
        }

        /// <summary>
        /// Looks up a fixed IAP entry by id in ItemDatabase and buys it through ShopManager,
        /// reloading the inventory on success; IAPBuySoft and IAPBuyPack differ only in the id.
        /// </summary>
        public void IAPBuyHard()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] IAPBuyHard");

            var iap = Singleton<ItemDatabase>.Instance.GetIAP("IAP_Hard-Currency-1");

            Singleton<ShopManager>.Instance.BuyIAPPackage(
                iap, 
                RefreshInventory, 
                null
            );
        }

        public void IAPBuySoft()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] IAPBuySoft");

            var iap = Singleton<ItemDatabase>.Instance.GetIAP("IAP_Soft-Currency-1");

            Singleton<ShopManager>.Instance.BuyIAPPackage(
                iap, 
                RefreshInventory, 
                null
            );
        }

        public void IAPBuyPack()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] IAPBuyPack");

            var iap = Singleton<ItemDatabase>.Instance.GetIAP("IAP_Starter-Pack-1");

            Singleton<ShopManager>.Instance.BuyIAPPackage(
                iap, 
                RefreshInventory, 
                null
            );
        }

        /// <summary>
        /// Unlike the purchase methods, no callback is passed and the inventory is not refreshed,
        /// so restored items appear only after a later refresh.
        /// </summary>
        public void IAPRestore()
        {
            Debug.Log("[ShopAndInventoryFlowScreen] IAPRestore");

            Singleton<IAPManager>.Instance.RestorePurchases(null);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds one "key: value" line per inventory entry under an "Inventory:" header; entries
        /// that ItemDatabase reports as bike parts also relabel their upgrade button.
        /// </summary>
        private void OnInventoryReceived()
        {
            var inventory = Singleton<PlayerInventory>.Instance.GetInventory();

            var sb = new StringBuilder();

            sb.AppendLine("Inventory:");

            foreach (var kvp in inventory)
            {
                sb.AppendLine(kvp.Key + ": " + kvp.Value);

                var item = Singleton<ItemDatabase>.Instance.GetItem(kvp.Key);
                // The cast depends on IsBikePart meaning the item is a BikePartItem; other items
                // only add their text line.
                if (item.IsBikePart())
                {
                    UpdateButton(item as BikePartItem);
                }
            }

            InventoryText.text = sb.ToString();
        }

        /// <summary>
        /// The exception is not shown; fixed placeholder lines, one per bike part, replace the
        /// inventory text.
        /// </summary>
        private void OnInventoryReceiveFail(Exception ex)
        {
            var sb = new StringBuilder();

            sb.AppendLine("Inventory:");
            sb.AppendLine("Frame: xxxx");
            sb.AppendLine("Handlebars: xxxx");
            sb.AppendLine("Pedals: xxxx");
            sb.AppendLine("Shifters: xxxx");
            sb.AppendLine("Wheels: xxxx");

            InventoryText.text = sb.ToString();
        }

        /// <summary>
        /// The label holds the part type, current level and next level, e.g. a WHEEL at level 2
        /// becomes "WHEEL 2 -&gt; 3".
        /// </summary>
        private void UpdateButton(BikePartItem item)
        {
            var lvl     = item.GetItemLevel();
            var info    = string.Format("{0} {1} -> {2}", item.GetBikePartType().ToString(), lvl, (lvl + 1));

            // Each of the five part types maps to one button; any other type changes no label.
            switch (item.GetBikePartType())
            {
                case BikePartType.PEDAL:
                    PedalsButton.text.text = info;
                    break;
                case BikePartType.WHEEL:
                    WheelsButton.text.text = info;
                    break;
                case BikePartType.HANDLEBAR:
                    HandlersButton.text.text = info;
                    break;
                case BikePartType.FRAME:
                    FramesButton.text.text = info;
                    break;
                case BikePartType.SHIFTER:
                    ShiftersButton.text.text = info;
                    break;
            }
        }
        #endregion
    }
}
