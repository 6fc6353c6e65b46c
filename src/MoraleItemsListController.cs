/*
 * Lists the player's morale items as cards in a paged scroller and applies one to the selected
 * cyclist when its card is clicked. On the first Update after Awake, the card views are collected
 * from the scroller's prefabs into cardList. Build then hooks updateCardPage as the scroller's
 * page callback and calls Refresh. Refresh rebuilds itemsData from PlayerInventory counts, stores
 * the cyclist and repaints the page. A click asks PlayerInventory to use up the item, and on
 * success applies its influence and refreshes again.
 */
using UnityEngine;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.Player;
using DG.Tweening;
using System;
using UnityEngine.Events;

public class MoraleItemsListController : MonoBehaviour {
	[SerializeField] CardsScroller scroller;
	[SerializeField] MoraleController moraleController;
	[SerializeField] TeamManagmentScreen teamManagementScreen;
	[SerializeField] TeamController teamController;

	/// <summary>
	/// One entry per item type whose inventory count is above zero, in the order director
	/// attention, spa, sponsor, press conference.
	/// </summary>
	List<MoraleItemData> itemsData;
	List<MoraleItemCardView> cardList = null;

	int currentPage;
	int lastSideScroller;
	int totalPages;
	int half;

	/// <summary>
	/// Set in Awake and cleared by the first Update; while true, updateCardPage returns at once, so
	/// no card is touched before cardList exists.
	/// </summary>
	bool firstEntry = true;
	CyclistData selectedCyclistData;

	void Awake() {
		firstEntry = true;
	}

	void OnEnable () {
		Refresh( selectedCyclistData );
	}

	void Update() {
		if( firstEntry ) {
			firstEntry = false;
			cardList = new List<MoraleItemCardView>();
			// Prefabs are paired across the two halves. With 6 prefabs, half is 3 and the order is
			// 0,3,1,4,2,5. With an odd count such as 7, index 6 is never added.
			half = scroller.cardPrefabList.Count / 2;
			int c0 = 0;
			for( var c = 0; c < half; c++ ) {
				for( var j = 0; j < 2; j++ ) {
					var index = c0 + ( half * j );
					MoraleItemCardView card = scroller.cardPrefabList[ index ].GetComponent<MoraleItemCardView>();
					cardList.Add( card );
				}
				c0++;
			}
			currentPage = 0;
			Build();
		}
	}

	void Build() {
		scroller.changePageCallback 	= updateCardPage;
		Refresh( null );
	}

	public void Refresh(CyclistData _selectedCyclistData ) {

		// The same list is reused; on the first call it is created here.
		if (itemsData != null ) {
			itemsData.Clear();
		}
		else {
			itemsData = new List<MoraleItemData>();
		}

		PlayerInventory lPlayerInventory = PlayerInventory.Instance;
		if( lPlayerInventory.MoraleItemDirectorAttention > 0 ) {
			itemsData.Add( new MoraleItemData( MoraleItemType.ATTENTION_FROM_DIRECTOR, lPlayerInventory.MoraleItemDirectorAttention, 0 ) );
		}
		if( lPlayerInventory.MoraleItemSpa > 0 ) {
			itemsData.Add( new MoraleItemData( MoraleItemType.SPA, lPlayerInventory.MoraleItemSpa, 0 ) );
		}
		if( lPlayerInventory.MoraleItemSponsor > 0 ) {
			itemsData.Add( new MoraleItemData( MoraleItemType.SPONSOR, lPlayerInventory.MoraleItemSponsor, 0 ) );
		}
		if( lPlayerInventory.MoraleItemPressConference > 0 ) {
			itemsData.Add( new MoraleItemData( MoraleItemType.PRESS_CONFERENCE, lPlayerInventory.MoraleItemPressConference, 0 ) );
		}
		
		selectedCyclistData = _selectedCyclistData;

		// cardList is null before the first Update, so an early OnEnable call only rebuilds the
		// data and the shop button.
		if (cardList != null && scroller != null ) {
			// Dragging is blocked when there are fewer card views than one page of two rows.
			scroller.blockDrag = cardList.Count < ( scroller.cardsOnScreenHorizontal * 2);
			// A side scroll of zero makes updateCardPage take its reset branch, which goes back to
			// page 0.
			scroller.currentSideScroll =  0;
			updateCardPage();

			for (int i = 0; i < cardList.Count; i++) {
				cardList[i].Refresh(_selectedCyclistData);
			}
		}
		// The go-to-shop option is shown only when the inventory holds no morale items.
		moraleController.ShowGoToShop(itemsData.Count <= 0);
	}

	public void ShowCyclistListToSelect () {
		if( teamController != null ) {
			teamController.ToReplaceCards( ShopFilteringType.NONE, true );
		}
	}

	public void updateCardPage() {

		if (firstEntry) 
			return;

		// A page holds two rows. With 2 cards per row, 4 items give 1 page and 5 items give 2. No
		// items give 0 pages, which also disables the controllers.
		totalPages = (int)(Mathf.Ceil((float)itemsData.Count/(float)(scroller.cardsOnScreenHorizontal*2)));

		foreach( var lCard in cardList ) {
			lCard.forceHide();
		}

		if (totalPages <= 1)	{
			scroller.DisableControllers();
		} else {
			scroller.EnableControllers();
		}

		int lCardAmountPerPage = scroller.cardsOnScreenHorizontal*2;

		// A non-zero side is a scroll step, and the page wraps at both ends. With 2 pages, moving
		// +1 from page 1 gives 2, which wraps to 0; moving -1 from page 0 gives page 1.
		if (scroller.currentSideScroll != 0) 
		{
			currentPage += scroller.currentSideScroll;
			// save the last choosed state to animate
			lastSideScroller = scroller.currentSideScroll;

			if (currentPage < 0) 
			{
				currentPage = totalPages - 1;
			} 
			else if (currentPage >= totalPages) 
			{
				currentPage = 0;
			}

			// First item of the page. Cards then take consecutive items in cardList order, and
			// buildCard hides those past the end.
			int _dataID = currentPage * lCardAmountPerPage;

			if( scroller.currentSideScroll > 0)  { // Scroll Left to Right
				for (int i = 0; i < cardList.Count; i++)	{
					buildCard(i, _dataID);
					_dataID++;
				}
			} else { // Scroll Right to Left
				for (int i = 0; i < cardList.Count; i++)	{
					var result = buildCard(i, _dataID);
					_dataID++;
				}
			}
		} else {
			// With no scroll step, the view returns to page 0 with positions reset, and card i is
			// built from item i.
			currentPage = 0;
			scroller.resetPositions();
			int lDataID = 0;
			for (int i = 0; i < cardList.Count; i++)	{
				lDataID = i - lCardAmountPerPage;
				if(lDataID < 0)
				{
					lDataID = (int)(Mathf.Ceil((float)itemsData.Count/(float)totalPages)*totalPages)+lDataID;
				}
				buildCard(i, i);
			}
		}

		// Each card animates with the side value, which is 0 after a reset.
		animateChange(scroller.currentSideScroll);
	}

	void animateChange(int side)
	{
		foreach( var lCard in cardList ) {
			lCard.AnimateChange(side);
		}
	}

	void VerifyEmptyPage() {
		int counter = 0;
		// Cards count as on screen when their x lies between minus a quarter and 3.5 card widths;
		// with a width of 200 that is between -50 and 700. If no card on screen has data and is
		// shown, the scroller positions are reset.
		float maxValue = cardList[0].CardRect.rect.width * 3.5f;
		float minValue = -cardList[0].CardRect.rect.width / 4.0f;
		foreach( var lCard in cardList ) {
			if (lCard.CardRect.anchoredPosition.x < maxValue && lCard.CardRect.anchoredPosition.x > minValue) {
				if (lCard.MoraleItemData != null && lCard.Shown) {
					counter++;
					lCard.forceShow();
				} else {
					lCard.forceHide();
				}
			} else {
				lCard.forceHide();
			}
		}
		if (counter <= 0 )
		{
            scroller.resetPositions();
		}
	}

	bool buildCard(int cardID, int dataID) {
 		// An index outside itemsData hides the card with hide rather than forceHide and returns
 		// false. Otherwise the card is shown and bound to the item and the click handler.
 		if (dataID >= itemsData.Count || dataID < 0) {
 			cardList[cardID].hide();
 			return false;
 		} else {
 			cardList[cardID].forceShow();
 		}
 		cardList[cardID].BuildCard(itemsData[dataID], MoraleItemCardClicked);
		return true;
	}

	public void SimulateMoraleCardClicked()
	{
		// Goes through the same checks as a real click, so it does nothing without a selected
		// cyclist.
		if(cardList != null && cardList.Count > 0)
			MoraleItemCardClicked(cardList[0]);
	}

	void MoraleItemCardClicked(MoraleItemCardView moraleCardView) {
		MoraleItemData itemData = moraleCardView.MoraleItemData;

		if (selectedCyclistData == null)
			return;

		CyclistMoraleData cyclistData = BelviniaManager.Instance.GetCyclistMoraleData(selectedCyclistData.StaticData.CyclistId);
		// The item is used only while the cyclist's total morale is below the maximum for their
		// league level; otherwise the warning modal is shown.
		if (cyclistData.GetMoraleTotalValue() < GameDataManager.Instance.MoraleMaxValue[selectedCyclistData.StaticData.LeagueLevel])
		{


			// Runs after the inventory reduction succeeds. It fetches the morale data again,
			// applies the item type, and refreshes the cyclist card and this list, which drops
			// types whose count reached zero.
			Action completeCb = () =>	{
				CyclistMoraleData lData = BelviniaManager.Instance.GetCyclistMoraleData( selectedCyclistData.StaticData.CyclistId );
				lData.ApplyInfluence( moraleCardView.MoraleItemData.Type );
				moraleController.RefreshCyclistCard();
				Refresh(selectedCyclistData);
				Helpers.ShowWaitingPopup(false);
			};

			// On failure only the waiting popup opened below is closed, and morale is unchanged.
			Action<Exception> failCb = (ex) => {
				Helpers.ShowWaitingPopup(false);
			};

			Helpers.ShowWaitingPopup(true);
			PlayerInventory.Instance.ReduceMoraleItemsCount( itemData.Type, completeCb, failCb );

		}
		else
        {
			ScreenManager.Instance.InfoModal.Setup(LocalizationManager.Instance.GetLocalizedString("ID_MORALE_ASSIGN_MAX_WARNING_POPUP_TITLE"), LocalizationManager.Instance.GetLocalizedString("ID_MORALE_ASSIGN_MAX_WARNING_POPUP_DESCRIPTION"), LocalizationManager.Instance.GetLocalizedString("ID_MORALE_ASSIGN_MAX_WARNING_POPUP_BUTTON"));
		}


		return;

	}

}
