/*
 * Presents morale items the player has just been granted and adds them to the inventory. Other
 * code appends types to the static MoraleItemsToGive queue. SetupIfNeeded groups that queue by
 * type, rebuilds the cards and opens the modal. CustomConfirm sends the grouped items to
 * PlayerInventory. When that finishes, it confirms the modal, adds the total to the player's
 * received count and refreshes the team screen's morale view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Belvinia.Entities.Inventory;
using FenvaLin.Player;
using System.Linq;

public class MoraleItemsReceivedModal : AbstractModalController
{
    [SerializeField]
    private GameObject moraleItemsCardPrefab;
    [SerializeField]
    private RectTransform cardsParent;

    /// <summary>
    /// The list is static, so items queued before this modal exists are still shown the next time
    /// SetupIfNeeded runs.
    /// </summary>
    public static List<MoraleItemType> MoraleItemsToGive = new List<MoraleItemType>();

    private List<MoraleItemCardView> cards = new List<MoraleItemCardView>();
    private List<MoraleItemData> receivedItems = new List<MoraleItemData>();

    public void SetupIfNeeded()
    {
        // With a null or empty queue, nothing is rebuilt and the modal is not opened.
        if (MoraleItemsToGive != null && MoraleItemsToGive.Count > 0)
        {
            receivedItems = new List<MoraleItemData>();
            for (int i = 0; i < MoraleItemsToGive.Count; i++)
            {
                // Equal types merge into one entry. For example, SPA, SPA, SPONSOR becomes SPA×2
                // and SPONSOR×1.
                MoraleItemData existingItem = receivedItems.Find(it => { return it.Type == MoraleItemsToGive[i]; });
                if(existingItem != null)
                {
                    existingItem.ChangeQuantity(existingItem.Quantity + 1);
                }
                else
                {
                    receivedItems.Add(new MoraleItemData(MoraleItemsToGive[i], 1));
                }
            }
            // Entries are sorted by quantity, highest first. When there are more than three, only
            // the last one is dropped, so four types become three.
            receivedItems = receivedItems.OrderByDescending(it => it.Quantity).ToList();
            if(receivedItems.Count > 3)
            {
                receivedItems.Remove(receivedItems[receivedItems.Count - 1]);
            }
            // The queue is cleared so the same grant is not shown again.
            MoraleItemsToGive.Clear();
            for (int i = 0; i < cards.Count; i++)
            {
                // DestroyImmediate removes old cards at once, so they do not sit in the layout
                // beside the new ones this frame.
                DestroyImmediate(cards[i].gameObject);
            }
            cards.Clear();
            for (int i = 0; i < receivedItems.Count; i++)
            {
                GameObject cardInstance = Instantiate(moraleItemsCardPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                cardInstance.transform.SetParent(cardsParent.transform, false);
                cardInstance.transform.localScale = Vector3.one;
                cardInstance.transform.localPosition = Vector3.zero;
                MoraleItemCardView card = cardInstance.GetComponent<MoraleItemCardView>();
                card.BuildCard(receivedItems[i], null);
                cards.Add(card);
            }
            Open();
        }
    }

    public void CustomConfirm()
    {
        int amountOfItemsGiven = 0;
        ItemsCollection itemsToAdd = new ItemsCollection();
        for (int i = 0; i < receivedItems.Count; i++)
        {
            // Each entry is keyed by the label from MoraleItemTypeHelper, with its quantity cast
            // to UInt32.
            itemsToAdd.Add(MoraleItemTypeHelper.GetMoraleItemLabel(receivedItems[i].Type), (UInt32)receivedItems[i].Quantity);
            amountOfItemsGiven += receivedItems[i].Quantity;
        }
        Helpers.ShowWaitingPopup(true);

        // The waiting popup stays up until the inventory callback runs. The callback then adds the
        // given total to the profile's count, for example 2 + 1 = 3.
        PlayerInventory.Instance.AddItems(itemsToAdd, (result) =>
        {
            Helpers.ShowWaitingPopup(false);
            onConfirm();
            PlayerProfile.Instance.SetMoraleItemsReceived(PlayerProfile.Instance.GetMoraleItemsReceived() + amountOfItemsGiven);
            (((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen) as TeamManagmentScreen).moraleController.Refresh();
        });
    }

    /// <summary>
    /// The override calls Disable directly instead of the base transition.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null)
    {
        Disable();
    }
}
