/*
 * Fills a paged card scroller with jerseys and handles choosing and buying them. Awake loads and
 * sorts the jersey data; the first Update wires the scroller's page callback, maps its card views
 * into cardList and shows page 0. Each page change rebuilds every card from the current page's
 * slice of the data. Choosing an owned jersey equips it, while choosing another opens a purchase
 * modal. Confirming there spends hard currency and, once the removal succeeds, records the jersey
 * as bought and refreshes the cards.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

public class JerseyShop : MonoBehaviour
{
	public CardsScroller scroller;

	private List<JerseyStaticData> jerseyData;
	private List<JerseyCardView> cardList;
	private int currentPage;
	private int lastSideScroller;

	private int totalPages;
	// Use this for initialization
	void Awake()
	{
		firstEntry = true;
		// Sorts by league first, then cost: league 1 at cost 500 keys as 100500 and comes after
		// league 0 at cost 9000. The grouping holds only while costs stay under 100000.
		jerseyData = Singleton<GameDataManager>.Instance.JerseysStaticDataList.OrderBy(c => c.Cost + ((int)c.League * 100000)).ToList();
	}

	private bool firstEntry = true;
	// Update is called once per frame
	void Update()
	{
		// Setup runs once, on the first Update rather than in Awake. firstEntry is cleared first
		// so the updateCardPage call below is not skipped.
		if(firstEntry)
		{
			firstEntry = false;
			Build();
			cardList = new List<JerseyCardView>();

			// Interleaves the two halves of the scroller's prefab list: with 24 cards it takes 0
			// and 12, then 1 and 13, and so on.
			int cyclePerLines = (scroller.cardPrefabList.Count / 2);
			int aux = 0;
			
			for (int j = 0; j < cyclePerLines; j++)
			{
				for (int i = 0; i < 2; i++)
				{
					int cardidx = aux + cyclePerLines * i;
					JerseyCardView scc = scroller.cardPrefabList[cardidx].GetComponent<JerseyCardView>();
					cardList.Add(scc);
				}
				aux++;
			}		

			currentPage = 0;
			updateCardPage ();
		}
	}

	public void ResetCyclistData()
	{
	}

	private void Build()
	{
		scroller.changePageCallback = updateCardPage;
	}

	public void updateCardPage()
	{
		if (firstEntry)
			return;
		
		// A page holds two rows of cardsOnScreenHorizontal cards: 19 jerseys at 4 per row need 8
		// per page, which gives 3 pages.
		totalPages = (int)Mathf.Ceil(jerseyData.Count / (float)(scroller.cardsOnScreenHorizontal*2));

		foreach (JerseyCardView j in cardList)
			j.forceHide ();

		// With one page or none, the scroller's controllers are disabled.
		if (totalPages <= 1)
		{
			scroller.DisableControllers();
		}
		else
		{
			scroller.EnableControllers();
		}
		
		int maxCardInPage = scroller.cardsOnScreenHorizontal * 2;
		List<int> boughtJerseyIds = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetBoughtJerseysIds();

		// A nonzero currentSideScroll means the scroller just paged. currentPage moves the same
		// way and wraps across totalPages, then cards are filled from data index currentPage times
		// the page size; page 2 of 8-card pages starts at 16.
		if (scroller.currentSideScroll != 0)
		{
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

			int cardData = currentPage * maxCardInPage;
			if (scroller.currentSideScroll > 0)
			{
				for (int i = 0; i < cardList.Count; i++)
				{
					buildCard(i, cardData, boughtJerseyIds);
					cardData++;
				}
			}
			else
			{
				for (int i = 0; i < cardList.Count; i++)
				{
					bool hasData = buildCard(i, cardData, boughtJerseyIds);
					cardData++;
				}
			}
		}
		else
		{
			// Zero means a fresh start or a reset: page 0 is shown, the scroller's positions are
			// reset and card i gets jersey i.
			currentPage = 0;
			scroller.resetPositions();
			int pos = 0;
			for (int i = 0; i < cardList.Count; i++)
			{
				pos = i - maxCardInPage;
				if (pos < 0)
				{
					pos = (int)(Mathf.Ceil(jerseyData.Count / (float)totalPages) * totalPages) + pos;
				}
				buildCard(i, i, boughtJerseyIds);
			}
		}
		// Cards animate in the paging direction, or with 0 after a reset.
		AnimateChange (scroller.currentSideScroll);
	}

	void AnimateChange(int side)
	{
		foreach (JerseyCardView c in cardList) {
			c.AnimateChange (side);
		}
	}

	/// <summary>
	/// Treats a card as on screen when its anchored x lies between minus a quarter and 3.5 card
	/// widths; 200 wide cards give -50 to 700. On-screen cards that have data and are shown are
	/// forced visible, and all others are hidden. If none remain, the scroller is reset.
	/// </summary>
	void VerifyEmptyPage()
	{
		int shownCards = 0;
		float boundX = cardList[0].CardRect.rect.width * 3.5f;
		float boundMinusX = -cardList[0].CardRect.rect.width / 4;
		foreach (JerseyCardView j in cardList)
		{
			if (j.CardRect.anchoredPosition.x < boundX)
			{
				if (j.CardRect.anchoredPosition.x > boundMinusX)
				{
					if (j.JerseyData != null && j.Shown)
					{
						shownCards++;
						j.forceShow();
					}
					else
					{
						j.forceHide();
					}
					continue;
				}
			}
			j.forceHide();
		}

		if (shownCards <= 0)
		{
			scroller.resetPositions();
		}
	}

	bool buildCard(int cardID, int dataID, List<int> boughtJerseyIds)
	{
		// Indexes past the data, such as the tail of the last page, hide their card and return
		// false.
		if (dataID >= jerseyData.Count || dataID < 0)
		{
			cardList[cardID].hide();
			return false;
		}

		cardList[cardID].forceShow();

		cardList[cardID].BuildCard(jerseyData[dataID], Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey, CardSelected, boughtJerseyIds.Contains(jerseyData[dataID].JerseyDataId),false);
		return true;
	}

	public TeamManagmentScreen teamManagementScreen;

	public TeamController teamController;

	void CardSelected(JerseyStaticData jersey)
	{
		List<int> boughtJerseys = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetBoughtJerseysIds();
		if (boughtJerseys.Contains (jersey.JerseyDataId)) {
			Singleton<GameDataManager> .Instance.PlayerStateData.PlayerDefinedTeamJersey = jersey;
			teamController.ToTeamManagment (false);
			teamController.ChangeJerseyButton (Singleton<GameDataManager> .Instance.PlayerStateData.PlayerDefinedTeamJersey);
			updateCards ();
		} else {
			// Kept in a field because confirmBuyCard and BuyFinished run later from the modal and
			// read it.
			jerseyBeingBought = jersey;
			BuyJerseyModal bjc = (ScreenManager.Instance as FENVALINScreenManager).BuyJerseyModal;
			bjc.confirmCallback = confirmBuyCard;
			bjc.closeCallback = null;
			bjc.setData (jersey);
			ScreenManager.Instance.OpenInteractiveElement (bjc);
		}

	}

	internal void updateCards()
	{
		// Does nothing before the first Update has built cardList.
		if (cardList == null)
			return;
		
		List<int> boughtJerseyIds = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetBoughtJerseysIds();
		for (int i = 0; i < cardList.Count; i++)
			cardList [i].Refresh (Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey ,cardList [i].JerseyData != null ? boughtJerseyIds.Contains (cardList [i].JerseyData.JerseyDataId) : false);
	}
		

	private JerseyStaticData jerseyBeingBought;
	public void confirmBuyCard()
	{
		if (jerseyBeingBought != null)
		{
			// Only a balance of at least Cost goes ahead, removing 0 soft and Cost hard currency.
			// Otherwise the buy modal is closed and the not-enough-cash modal opens in CASH mode.
			if (Singleton<FenvaLin.Player.PlayerInventory>.Instance.HardCurrencyAmount >= jerseyBeingBought.Cost)
			{
				Singleton<FenvaLin.Player.PlayerInventory>.Instance.RemoveCurrencies(0, jerseyBeingBought.Cost, BuyFinished);
			}
			else
			{
				(ScreenManager.Instance as FENVALINScreenManager).BuyJerseyModal.Close();
				NotEnoughCashModalController c = ScreenManager.Instance.NotEnoughCashModal;
				c.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
				ScreenManager.Instance.OpenInteractiveElement(c);
			}
		}
		else
		{
			Debug.LogError("JerseyShop::confirmBuyCard - jerseyBeingBought is null!");
		}
	}

	private void BuyFinished(bool success)
	{
		if (!success)
		{
			return;
		}

		// Appends the id to the bought list read from the profile and writes the list back with
		// SetBoughtJerseysIds.
		List<int> jerseyIds = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetBoughtJerseysIds();
		jerseyIds.Add(jerseyBeingBought.JerseyDataId);
		Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetBoughtJerseysIds(jerseyIds);

		Singleton<SoundManager>.Instance.PlaySound("BUY", false);
		(ScreenManager.Instance as FENVALINScreenManager).refreshUI();
		(ScreenManager.Instance as FENVALINScreenManager).BuyJerseyModal.Close();
		updateCards();
		// Logs a sink of the jersey's cost under C_HARD with its underscore removed. A second,
		// AfterIAP event follows when LastIAPMade30MinsAgoIngame returns true.
		GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), jerseyBeingBought.Cost, "Jersey", "BuyJersey");

		if (Singleton<FenvaLin.Shop.IAPManager>.Instance.LastIAPMade30MinsAgoIngame()) {
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), jerseyBeingBought.Cost, "AfterIAP", "Jersey");

		}
	}


}
