/*
 * Runs in-app purchases through Unity IAP while a game backend records each transaction. BuyIAP
 * stores a PurchaseData under the package's StoreID in purchaseProcesses and asks BelviniaManager
 * to open a transaction. OnTransactionStart then saves that transaction, and BuyProductID hands
 * the product to the store controller. The store later calls ProcessPurchase, whose
 * ValidatePurchase sends the receipt payload to the backend and logs analytics;
 * OnTransactionVerify or OnTransactionFail then invoke the caller's callbacks.
 * InitializePurchasing must have led to OnInitialized, which sets the static controller and
 * extension provider, before buying, restoring or querying products.
 */
using Belvinia.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace FenvaLin.Shop
{
	/// <summary>
	/// Serves as the store listener passed to UnityPurchasing.Initialize, so Unity IAP calls
	/// OnInitialized, OnInitializeFailed, ProcessPurchase and OnPurchaseFailed on it.
	/// </summary>
	public class IAPManager : Singleton<IAPManager>, IStoreListener
	{
		/// <summary>
		/// Per-purchase state keyed by StoreID: the package, the backend transaction filled in by
		/// OnTransactionStart, and the caller's callbacks.
		/// </summary>
		protected class PurchaseData
		{
			public IAPPackage package;
			public IAPTransaction transaction;
			public System.Action onSuccessCallback;
			public System.Action<System.Exception> onFailedCallback;
		}

		/// <summary>
		/// Static, so the controller and provider are shared by every instance; both stay null
		/// until OnInitialized runs, which is what IsInitialized checks.
		/// </summary>
		private static IStoreController m_StoreController;
		private static IExtensionProvider m_StoreExtensionProvider;
		private static IAppleConfiguration m_AppleConfig;
		/// <summary>
		/// Set by RestorePurchases on Apple platforms and cleared in OnTransactionRestored; while
		/// true, ProcessPurchase also confirms the pending purchase.
		/// </summary>
		protected bool isRestoringPurchases;

		/// <summary>
		/// Game launch time stamped at the last validated purchase; the float.MinValue start makes
		/// LastIAPMade30MinsAgoIngame return false until then.
		/// </summary>
		public float LastIAPGameLaunchedTime = float.MinValue;
		
		/// <summary>
		/// Holds one entry per StoreID; a second BuyIAP for the same StoreID replaces the first
		/// entry, and OnTransactionVerify removes it.
		/// </summary>
		protected Dictionary<string, PurchaseData> purchaseProcesses = new Dictionary<string, PurchaseData>();

		public void InitializePurchasing()
		{
			// Returning early keeps products from being registered a second time.
			if (IsInitialized()) { return; }

			StandardPurchasingModule module = StandardPurchasingModule.Instance();
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
			builder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
			
			// Add Feature Packs
			List<IAPPackage> IAPList = Singleton<ResourcesManagement.ItemDatabase>.Instance.GetIAPShopList(ResourcesManagement.IAPShopViewEnum.Feature);
			// Each of the four shop lists registers its packages under StoreID, with the product
			// type read from the "Store_Type" property through ParseIAPType.
			foreach (var package in IAPList)
			{
				builder.AddProduct(package.StoreID, ParseIAPType(package.properties["Store_Type"].ToString()));
			}

			// Add HardCurrency Packs
			IAPList = Singleton<ResourcesManagement.ItemDatabase>.Instance.GetIAPShopList(ResourcesManagement.IAPShopViewEnum.HardCurrency);
			foreach (var package in IAPList)
			{
				builder.AddProduct(package.StoreID, ParseIAPType(package.properties["Store_Type"].ToString()));
			}

			// Add Packs
			IAPList = Singleton<ResourcesManagement.ItemDatabase>.Instance.GetIAPShopList(ResourcesManagement.IAPShopViewEnum.Packs);
			foreach (var package in IAPList)
			{
				builder.AddProduct(package.StoreID, ParseIAPType(package.properties["Store_Type"].ToString()));
			}

            // Add SoftCurrency Packs
            IAPList = Singleton<ResourcesManagement.ItemDatabase>.Instance.GetIAPShopList(ResourcesManagement.IAPShopViewEnum.SoftCurrency);
            foreach (var package in IAPList)
            {
                builder.AddProduct(package.StoreID, ParseIAPType(package.properties["Store_Type"].ToString()));
            }

            // Initialization completes later; the store controller becomes available only when
            // Unity IAP calls OnInitialized.
            UnityPurchasing.Initialize (this, builder);
			m_AppleConfig = builder.Configure<IAppleConfiguration>();
		}

		protected bool IsInitialized()
		{
			return (object)(m_StoreController) != null && (object)(m_StoreExtensionProvider) != null;
		}

		/// <summary>
		/// Expects a purchaseProcesses entry for productId, created by BuyIAP. Failures before the
		/// store takes over go to that entry's onFailedCallback, while a successful purchase
		/// arrives later through ProcessPurchase.
		/// </summary>
		protected void BuyProductID(string productId)
		{
			try
			{
				if (IsInitialized())
				{
					Product product = m_StoreController.products.WithID(productId);

					// A product unknown to the store or not availableToPurchase is reported as
					// failed instead of being initiated.
					if (product != null && product.availableToPurchase)
					{
						m_StoreController.InitiatePurchase(product);
					}
					else if (purchaseProcesses[productId].onFailedCallback != null)
					{
						purchaseProcesses[productId].onFailedCallback(new Exception("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase"));
					}
				}
				else if (purchaseProcesses[productId].onFailedCallback != null)
				{
					purchaseProcesses[productId].onFailedCallback(new Exception("BuyProductID FAIL. Not initialized."));
				}
			}
			catch (Exception e)
			{
				if (purchaseProcesses[productId].onFailedCallback != null)
				{
					purchaseProcesses[productId].onFailedCallback(new Exception("BuyProductID: FAIL. Exception during purchase. " + e.Message));
				}
			}
		}

		/// <summary>
		/// When not initialized this only logs, so callback is not invoked in that case.
		/// </summary>
		public void RestorePurchases(System.Action callback = null)
		{
			if (!IsInitialized())
			{
				Debug.Log("RestorePurchases FAIL. Not initialized.");
				return;
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.OSXPlayer)
			{
				Debug.Log("RestorePurchases started ...");

				var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
				// Set before RestoreTransactions so restored purchases reaching ProcessPurchase
				// get confirmed.
				isRestoringPurchases = true;
				apple.RestoreTransactions((bool success) =>
				{
					OnTransactionRestored(success, callback);
				});
			}
			else
			{
				// Other platforms skip the store restore and ask ShopManager directly.
				Singleton<ShopManager>.Instance.RestoreIAPPurchases(callback);
			}
		}
		
		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			m_StoreController = controller;
			m_StoreExtensionProvider = extensions;
		}
		
		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
		}
		
		/// <summary>
		/// Returns Complete in every case, including when validation throws; such an exception is
		/// passed to OnPurchaseFailed as DuplicateTransaction.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			try
			{
				Debug.Log("[IAPManager] ProcessPurchase: " + args.purchasedProduct.definition.id);
				ValidatePurchase(args.purchasedProduct);
			}
			catch (Exception e)
			{
				Debug.LogError("[IAPManager] catch: " + e.Message);
				OnPurchaseFailed(args.purchasedProduct, PurchaseFailureReason.DuplicateTransaction);
			}

			if (isRestoringPurchases)
			{
				m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
			}
			
			return PurchaseProcessingResult.Complete;
		}
		
		/// <summary>
		/// Also called by Unity IAP. It notifies the failed callback of the matching entry but
		/// leaves the entry in purchaseProcesses.
		/// </summary>
		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
		{
			Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
			                        product.definition.storeSpecificId, failureReason));

			if (purchaseProcesses.ContainsKey(product.definition.id))
			{
				if (purchaseProcesses[product.definition.storeSpecificId].onFailedCallback != null)
				{
					purchaseProcesses[product.definition.storeSpecificId].onFailedCallback(new Exception(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
					                                                                                                   product.definition.storeSpecificId, failureReason)));
				}
			}
		}
		
		/// <summary>
		/// Entry point for a purchase. A product IsProductBought reports as owned skips the backend
		/// and store: ShopManager's restore runs with onSuccess instead.
		/// </summary>
		public void BuyIAP(IAPPackage iappackage, System.Action onSuccess, System.Action<System.Exception> onFailed)
		{
			if (purchaseProcesses.ContainsKey(iappackage.StoreID))
			{
				Debug.LogWarning(string.Format(("[IAPManager] Overriding process:{0}") , iappackage.StoreID));
			}

			purchaseProcesses[iappackage.StoreID] = new PurchaseData()
			{
				package = iappackage,
				onSuccessCallback = onSuccess,
				onFailedCallback = onFailed
			};

			// Consumables never count as bought, so they always start a new backend transaction.
			if (IsProductBought(iappackage.StoreID))
			{
				Singleton<ShopManager>.Instance.RestoreIAPPurchases(onSuccess);
			}
			else
			{
				Singleton<BelviniaManager>.Instance.StartIAPTransaction(iappackage.id,
				                                                        (IAPTransaction transaction) => { OnTransactionStart(iappackage, transaction); },
				                                                        (Exception ex) => { OnTransactionFail(iappackage, ex); });
			}
		}

		/// <summary>
		/// Returns without action for products with no entry, such as purchases not begun by
		/// BuyIAP.
		/// </summary>
		public void ValidatePurchase(Product product)
		{
			if (!purchaseProcesses.ContainsKey(product.definition.id)) { return; }

			var iappackage = purchaseProcesses[product.definition.id].package;

			Debug.Log(string.Format("[IAPManager] ProductLabel: {0} ProductID: {1} Price: {2} TransactionID: {3} Receipt: {4}",
				iappackage.label, product.definition.id, product.metadata.localizedPriceString, product.transactionID, product.receipt));
			// The store receipt is JSON with a "Payload" string; on Google Play that payload is
			// itself JSON holding the purchase "json" and its "signature", decoded below.
			Hashtable receiptWrapper = MiniJSON.JsonDecode(product.receipt) as Hashtable;
			// Relies on the transaction stored by OnTransactionStart.
			string transactionId = purchaseProcesses[product.definition.id].transaction.id;
			var verifyReceipt = (string)receiptWrapper["Payload"].ToString();

			string iapType = "unknown";
			// Example: one added value labelled "Coins" gives "Coins", two or more give
			// "PromoPack", and none leaves "unknown".
			if (iappackage.AddedValues.Count > 0)
			{
				iapType = iappackage.AddedValues[0].item_label;
				if (iappackage.AddedValues.Count > 1)
				{
					iapType = "PromoPack";
				}
			}

			var verifyPayloadWrapper = MiniJSON.JsonDecode(verifyReceipt) as Hashtable;
			var receipt = (string)verifyPayloadWrapper["json"];
			var signature = (string)verifyPayloadWrapper["signature"];

			Singleton<BelviniaManager>.Instance.IAPBuy(transactionId,
			                                           verifyPayloadWrapper,
			                                           product.metadata.localizedPriceString,
			                                           (IAPTransaction transaction) => { OnTransactionVerify(iappackage, transaction); },
			                                           (Exception ex) => { OnTransactionFail(iappackage, ex); });

			// The price goes out in minor units: a localizedPrice of 4.99 becomes 499 after
			// multiplying by 100 and truncating to int.
			GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(product.metadata.isoCurrencyCode, (int)(product.metadata.localizedPrice * 100m), iapType, iappackage.StoreID, "Shop", receipt, signature);            
			
			foreach (var addedValue in iappackage.AddedValues)
			{
				// Underscores are stripped from the label, so "hard_currency" is reported as
				// "hardcurrency".
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, 
                    addedValue.item_label.Replace("_", string.Empty), (float) addedValue.quantity, "Purchase", iappackage.StoreID);
			}

			// Stamped when the receipt is sent, independent of the backend's answer.
			LastIAPGameLaunchedTime = Singleton<GameDataManager>.Instance.GetGameLaunchTime();
		}

		protected void OnTransactionStart(IAPPackage iappackage, IAPTransaction transaction)
		{
			if (purchaseProcesses.ContainsKey(iappackage.StoreID))
			{
				purchaseProcesses[iappackage.StoreID].transaction = transaction;
			}

			BuyProductID(iappackage.StoreID);
		}
		
		/// <summary>
		/// Runs when the backend confirms the purchase; it logs analytics, updates player stats and
		/// calls the caller's success callback.
		/// </summary>
		protected void OnTransactionVerify(IAPPackage iappackage, IAPTransaction transaction)
		{
			// First-purchase events are sent only while IsIAPAlreadyMade is false.
			if (!Singleton<GameDataManager>.Instance.PlayerStateData.IsIAPAlreadyMade)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstIAP:DayAfterInstall", Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetNumberOfDaysFromProfileCreation());
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstIAP:CareerSeason", Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetSeasonNumber());
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstIAP:XPLevel", (float) Singleton<GameDataManager>.Instance.PlayerStateData.XP);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstIAP:League:" + (Singleton<BelviniaManager>.Instance.GetPlayerLeague() != null ? Singleton<BelviniaManager>.Instance.GetPlayerLeague().name : "None"));
            }

            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:Competition:" + Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedCompetitionLocId);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:MultiEvent:" + Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedMultiEventLocId);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:OtherIAPsDone", Singleton<GameDataManager>.Instance.PlayerStateData.InAppPurchasesMade);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:XPLevel", (float) Singleton<GameDataManager>.Instance.PlayerStateData.XP);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:League:" + (Singleton<BelviniaManager>.Instance.GetPlayerLeague() != null ? Singleton<BelviniaManager>.Instance.GetPlayerLeague().name : "None"));
            
            // Incremented after the events, so IAP:OtherIAPsDone reports the purchases made before
            // this one.
            Singleton<GameDataManager>.Instance.PlayerStateData.InAppPurchasesMade++;
			Singleton<GameDataManager>.Instance.PlayerStateData.LastIAPDate = ServerTime.Now;

			if (purchaseProcesses.ContainsKey(iappackage.StoreID))
			{
				if (purchaseProcesses[iappackage.StoreID].onSuccessCallback != null)
				{
					purchaseProcesses[iappackage.StoreID].onSuccessCallback();
				}
			}
			else
			{
				Debug.LogError(string.Format("[IAPManager] ProcessPurchase: PASS. Product: {0}, But unable to recognize product.", iappackage.StoreID));
			}
			
			// Removing the entry ends the process; later reports for this StoreID find no entry.
			purchaseProcesses.Remove(iappackage.StoreID);
		}
		
		/// <summary>
		/// Leaves the entry in place, so a retry through BuyIAP overrides it with a warning.
		/// </summary>
		protected void OnTransactionFail(IAPPackage iappackage, Exception ex)
		{
			if (purchaseProcesses.ContainsKey(iappackage.StoreID))
			{
				if (purchaseProcesses[iappackage.StoreID].onFailedCallback != null)
				{
					purchaseProcesses[iappackage.StoreID].onFailedCallback(ex);
				}
			}
		}
		
		protected void OnTransactionRestored(bool success, System.Action callback)
		{
			// Cleared once Apple finishes, whether or not it succeeded, before ShopManager
			// restores.
			isRestoringPurchases = false;
			Singleton<ShopManager>.Instance.RestoreIAPPurchases(callback);
		}

		protected void OnTransactionDeferred(Product product)
		{

		}

		public Product GetStoreProduct(string storeID)
		{
			Product product = m_StoreController.products.WithStoreSpecificID(storeID);
			return product;
		}

		/// <summary>
		/// True only for a product that has a receipt and is not Consumable, such as a
		/// non-consumable already owned.
		/// </summary>
		public bool IsProductBought(string storeID)
		{
			Product product = m_StoreController.products.WithStoreSpecificID(storeID);
			return product.hasReceipt && product.definition.type != ProductType.Consumable;
		}

		/// <summary>
		/// Collects store-specific IDs of every non-consumable that has a receipt.
		/// </summary>
		public List<string> GetBoughtNonConsumables()
		{
			List<string> nonConsumables = new List<string>();

			foreach (var product in m_StoreController.products.all)
			{
				if (product.definition.type == ProductType.NonConsumable && product.hasReceipt)
				{
					nonConsumables.Add(product.definition.storeSpecificId);
				}
			}

			return nonConsumables;
		}

		/// <summary>
		/// Only the exact string "Consumable" maps to Consumable; anything else, including
		/// "consumable" in lower case, becomes NonConsumable.
		/// </summary>
		protected ProductType ParseIAPType(string type)
		{
			if (type.Equals("Consumable"))
			{
				return ProductType.Consumable;
			}
			else
			{
				return ProductType.NonConsumable;
			}
		}

        /// <summary>
        /// 1800 seconds is 30 minutes: a launch time of 5000 against a stamp of 4000 gives 1000, so
        /// true. A stamp not above zero, including the float.MinValue start, gives false.
        /// </summary>
        public bool LastIAPMade30MinsAgoIngame()
        {
            if(LastIAPGameLaunchedTime > 0f)
            {
                return Singleton<GameDataManager>.Instance.GetGameLaunchTime() - LastIAPGameLaunchedTime < 1800f;
            }
            return false;
        }
	}
}
