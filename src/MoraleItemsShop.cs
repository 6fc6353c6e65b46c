/*
 * Runs a morale-item shop that shows three items, each with quantity 5 and its cost taken from
 * GameDataManager, in a paged CardsScroller. Awake builds the item data. The first Update hooks
 * the scroller's page callback and gathers card views from its prefab list, then lays out page 0.
 * updateCardPage handles page turns: it works out the page count, wraps the current page and maps
 * each card slot to an item index. Slots beyond the data are hidden. Selecting a card opens the
 * buy confirmation popup.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;

public class MoraleItemsShop : MonoBehaviour
{
    public CardsScroller scroller;
    private List<MoraleItemData> moraleItemsData;
    private List<MoraleItemCardView> cardList;
    private int currentPage;
    private int lastSideScroller;
    private int totalPages;
    public TeamManagmentScreen teamManagementScreen;
    public TeamController teamController;
    private bool firstEntry = true;

    void Awake()
    {
        firstEntry = true;
        moraleItemsData = new List<MoraleItemData>();
        moraleItemsData.Add(new MoraleItemData(MoraleItemType.SPA, 5, GameDataManager.Instance.MoraleItemsCost[MoraleItemType.SPA]));
        moraleItemsData.Add(new MoraleItemData(MoraleItemType.SPONSOR, 5, GameDataManager.Instance.MoraleItemsCost[MoraleItemType.SPONSOR]));
        moraleItemsData.Add(new MoraleItemData(MoraleItemType.PRESS_CONFERENCE, 5, GameDataManager.Instance.MoraleItemsCost[MoraleItemType.PRESS_CONFERENCE]));
    }

    void Update()
    {
        // Setup runs once, on the first frame rather than in Awake. Until it runs, updateCardPage
        // returns early because of firstEntry.
        if (firstEntry)
        {
            firstEntry = false;
            Build();
            cardList = new List<MoraleItemCardView>();
            // The prefab list is read as two rows of pageCount cards. With 6 prefabs, cardList
            // takes indices 0,3,1,4,2,5, meaning each column's first-row card and then its
            // second-row card.
            int pageCount = scroller.cardPrefabList.Count / 2;
            int counter = 0;
            for (int i = 0; i < pageCount; i++)
            {
                for (int k = 0; k < 2; k++)
                {
                    int currentPosition = (counter + (pageCount * k));
                    MoraleItemCardView moraleItemCard = scroller.cardPrefabList[currentPosition].GetComponent<MoraleItemCardView>();
                    moraleItemCard.SetForShop();
                    cardList.Add(moraleItemCard);
                }
                counter++;
            }
            currentPage = 0;
            updateCardPage();
        }
    }

    private void Build()
    {
        scroller.changePageCallback = updateCardPage;
    }

    public void updateCardPage()
    {
        if (firstEntry) return;
        // A page holds two rows of cardsOnScreenHorizontal cards. Three items with 2 per row give
        // ceil(3/4) = 1 page, which disables the scroll controllers.
        totalPages = Mathf.CeilToInt((float)moraleItemsData.Count / (float)(scroller.cardsOnScreenHorizontal * 2));
        foreach (MoraleItemCardView item in cardList)
        {
            item.forceHide();
        }
        if (totalPages <= 1)
        {
            scroller.DisableControllers();
        }
        else
        {
            scroller.EnableControllers();
        }

        int cardsInSinglePage = scroller.cardsOnScreenHorizontal * 2;
        if (scroller.currentSideScroll != 0)
        {
            // A nonzero side scroll turns the page, with wraparound: past the last page leads to
            // 0, and below 0 leads to the last page.
            currentPage += scroller.currentSideScroll;
            lastSideScroller = scroller.currentSideScroll;
            if (currentPage < 0)
            {
                currentPage = totalPages - 1;
            }
            else if (currentPage >= totalPages)
            {
                currentPage = 0;
            }

            // Slot i shows item currentPage × cardsInSinglePage + i. With 4 per page on page 1,
            // the slots ask for items 4 and up, and buildCard hides those that do not exist.
            int startingPosition = (currentPage) * cardsInSinglePage;
            if (scroller.currentSideScroll > 0)
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    buildCard(i, startingPosition);
                    startingPosition++;
                }
            }
            else
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    bool shown = buildCard(i, startingPosition);
                    startingPosition++;
                }
            }
        }
        else
        {
            // Without a scroll the view returns to page 0, and slot i shows item i.
            currentPage = 0;
            scroller.resetPositions();
            int startingPosition = 0;
            for (int i = 0; i < cardList.Count; i++)
            {
                startingPosition = i - cardsInSinglePage;
                if (startingPosition < 0)
                {
                    startingPosition = (Mathf.CeilToInt((float)moraleItemsData.Count / (float)totalPages) * totalPages) + startingPosition;
                }
                buildCard(i, i);
            }
        }
        // The scroll direction is passed on so each card animates its page change that way.
        AnimateChange(scroller.currentSideScroll);
    }

    private void AnimateChange(int side)
    {
        foreach (MoraleItemCardView item in cardList)
        {
            item.AnimateChange(side);
        }
    }

    private void VerifyEmptyPage()
    {
        int shown = 0;
        // A card counts as on screen when its x lies between minus a quarter card width and 3.5
        // card widths. If no on-screen card has data and is shown, the scroller positions are
        // reset.
        float posX = cardList[0].CardRect.rect.width * 3.5f;
        float negX = -cardList[0].CardRect.rect.width / 4;
        foreach (MoraleItemCardView item in cardList)
        {
            if (item.CardRect.anchoredPosition.x < posX && item.CardRect.anchoredPosition.x > negX)
            {
                if (item.MoraleItemData != null && item.Shown)
                {
                    shown++;
                    item.forceShow();
                }
                else
                {
                    item.forceHide();
                }
            }
            else
            {
                item.forceHide();
            }
        }
        if (shown <= 0)
        {
            scroller.resetPositions();
        }
    }

    private bool buildCard(int cardID, int dataID)
    {
        // Indices outside the data hide the card and return false. Valid ones show it and wire
        // CardSelected.
        if (dataID >= moraleItemsData.Count || dataID < 0)
        {
            cardList[cardID].hide();
            return false;
        }
        cardList[cardID].forceShow();
        cardList[cardID].BuildCard(moraleItemsData[dataID], CardSelected);
        return true;
    }

    private void CardSelected(MoraleItemCardView moraleItem)
    {
        ScreenManager.Instance.MoraleItemBuyConfirmationPopup.Setup(moraleItem.MoraleItemData);
    }

    internal void updateCards()
    {
        // cardList stays null until the first Update, so earlier calls do nothing.
        if (cardList == null) return;
        for (int i = 0; i < cardList.Count; i++)
        {
            cardList[i].Refresh(null);
        }
    }
}
