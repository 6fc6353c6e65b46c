/*
 * Confirmation modal for buying a morale item with soft currency. Setup shows one card view and
 * the cost for the given item, then opens the modal. CustomConfirm removes the cost, adds 5 of
 * that item to the inventory and closes on success. When the balance is short, it switches to the
 * not-enough-coins modal instead.
 */
using UnityEngine;
using Belvinia.Entities.Inventory;
using TMPro;

public class MoraleItemBuyConfirmationPopup : AbstractModalController
{
		[SerializeField] private GameObject moraleItemsCardPrefab;
		[SerializeField] private RectTransform cardsParent;
		[SerializeField] private TextMeshProUGUI costLabel;

		private MoraleItemCardView card;
		private MoraleItemData moraleItemData;

		public void Setup(MoraleItemData data) {
				moraleItemData = data;
				if (moraleItemData != null) {
						// The card view is created on the first Setup and rebuilt with the new
						// data on later calls.
						if (card == null) {
								var go = Instantiate(moraleItemsCardPrefab,Vector3.zero,Quaternion.identity) as GameObject;
								go.transform.SetParent(cardsParent.transform, false);
								go.transform.localScale = Vector3.one;
								go.transform.localPosition = Vector3.zero;
								card = go.GetComponent<MoraleItemCardView>();
						}
						card.BuildCard(moraleItemData, null);
						costLabel.text = moraleItemData.Cost.ToString();
				}
				// Opens even when data is null; CustomConfirm then only logs an error.
				Open();
		}

		public void CustomConfirm() {
				if (moraleItemData != null) {
						if (Singleton<FenvaLin.Player.PlayerInventory>.Instance.SoftCurrencyAmount >= moraleItemData.Cost) {
								// Each path through both callbacks below hides the waiting popup
								// again.
								Helpers.ShowWaitingPopup(true);
								Singleton<FenvaLin.Player.PlayerInventory>.Instance.RemoveCurrencies(moraleItemData.Cost, 0, (bool success) => 
								{
									if (success)
									{
										ItemsCollection itemsCollection = new ItemsCollection();
										// One purchase grants 5 units of the item type, keyed by
										// its label.
										itemsCollection.Add(MoraleItemTypeHelper.GetMoraleItemLabel(moraleItemData.Type), 5);
										Singleton<FenvaLin.Player.PlayerInventory>.Instance.AddItems(itemsCollection, (bool result) =>
										{
											if (result) {
												Singleton<SoundManager>.Instance.PlaySound("BUY", false);
												(ScreenManager.Instance as FENVALINScreenManager).refreshUI();
												this.Close();
												Helpers.ShowWaitingPopup(false);
											} else {
												Helpers.ShowWaitingPopup(false);
											}
										});
										// The analytics events go out right after AddItems is
										// called, without waiting for its result.
										GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), moraleItemData.Cost, "Morale", "BuyMoraleItem");
										if (Singleton<FenvaLin.Shop.IAPManager>.Instance.LastIAPMade30MinsAgoIngame()) {
											GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), moraleItemData.Cost, "AfterIAP", "Morale");
										}
									}
									else
									{
										Helpers.ShowWaitingPopup(false);
									}
								});
						}
						else {
								Close();
								NotEnoughCashModalController c = ScreenManager.Instance.NotEnoughCashModal;
								c.SetModalType(NotEnoughCashModalController.CashModalType.COIN);
								ScreenManager.Instance.OpenInteractiveElement(c);
						}
				}
				else {
						Debug.LogError("MoraleItemBuyConfirmationPopup::CustomConfirm - moraleItemData is null!");
				}
		}

		public void CustomClose() {
				this.Close();
		}

		/// <summary>
		/// Transitioning out only calls Disable, whatever the next screen is.
		/// </summary>
		public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null) {
				Disable ();
		}
}
