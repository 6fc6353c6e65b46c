/*
 * Shows a paged list of nationality flags on the cards a CardsScroller creates, and records the
 * one the player picks. Awake sorts the flag list by localized name. Setup is deferred to the
 * first Update, since the scroller creates cardPrefabList in its Start; there it hooks
 * updateCardPage as the scroller's page callback and orders the cards by column. updateCardPage
 * moves currentPage by the scroller's currentSideScroll, wrapping around totalPages, and fills the
 * cards with consecutive sorted entries, hiding those past the end. Picking a card stores the
 * nationality, returns through the team controller and refreshes every card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class FlagSelectionScreen : MonoBehaviour
	{
	public CardsScroller scroller;

	/// <summary>
	/// While true, updateCardPage returns at once, so a page callback that arrives before setup
	/// does nothing.
	/// </summary>
	private bool firstEntry = true;

	private List<string> nationalityData;

	private List<FlagCardView> cardList;

	private int currentPage;

	private int lastSideScroller;

	private int totalPages;

	public TeamManagmentScreen teamManagementScreen;

	public TeamController teamController;

	private void Awake()
	{
		this.firstEntry = true;
		this.nationalityData = Enumerable.ToList<string>(Enumerable.OrderBy<string, string>(Singleton<GameDataManager>.Instance.FlagsStaticDataList, (string f) => Helpers.GetLocalizedNationality(f)));
	}

	private void Update()
	{
		if (this.firstEntry)
		{
			// Cleared before Build so that the updateCardPage call at the end of this block is not
			// skipped.
			this.firstEntry = false;
			this.Build();
			this.cardList = new List<FlagCardView>();
			// The scroller's card list holds 2 rows laid out row by row; with 10 cards,
			// cyclePerLines is 5 and cardList gets the order 0,5,1,6,2,7,... so each column's top
			// and bottom card sit next to each other. An odd count leaves the last card out.
			int cyclePerLines = this.scroller.cardPrefabList.Count / 2;
			int column = 0;
			for (int i = 0; i < cyclePerLines; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					int cardIdx = column + cyclePerLines * j;
					FlagCardView card = this.scroller.cardPrefabList[cardIdx].GetComponent<FlagCardView>();
					this.cardList.Add(card);
				}
				column++;
			}
			this.currentPage = 0;
			this.updateCardPage();
		}
	}
	public void ResetCyclistData()
		{
	}

	private void Build()
	{
		this.scroller.changePageCallback = new Action(this.updateCardPage);
	}

	public void updateCardPage()
	{
		if (this.firstEntry)
		{
			return;
		}
		// A page holds two rows. For example, 50 nationalities with 4 cards across gives 8 per
		// page and ceil(6.25) = 7 pages.
		this.totalPages = (int)Mathf.Ceil((float)this.nationalityData.Count / (this.scroller.cardsOnScreenHorizontal * 2));
		foreach (var card in this.cardList)
		{
			card.forceHide();
		}
		if (this.totalPages > 1)
		{
			this.scroller.EnableControllers();
		}
		else
		{
			this.scroller.DisableControllers();
		}
		int maxCardInPage = this.scroller.cardsOnScreenHorizontal * 2;
		// Nonzero only after snapPage; resetPositions sets it back to 0.
		if (this.scroller.currentSideScroll != 0)
		{
			this.currentPage += this.scroller.currentSideScroll;
			this.lastSideScroller = this.scroller.currentSideScroll;
			// Wraps both ways: with 7 pages, page 0 - 1 becomes 6 and page 6 + 1 becomes 0.
			if (this.currentPage < 0)
			{
				this.currentPage = this.totalPages - 1;
			}
			else if (this.currentPage >= this.totalPages)
			{
				this.currentPage = 0;
			}
			// Page 3 with 8 per page starts at data index 24, and each card takes the next index.
			int cardData = this.currentPage * maxCardInPage;
			if (this.scroller.currentSideScroll > 0)
			{
				for (int i = 0; i < this.cardList.Count; i++)
				{
					this.buildCard(i, cardData);
					cardData++;
				}
			}
			else
			{
				for (int j = 0; j < this.cardList.Count; j++)
				{
					bool hasData = this.buildCard(j, cardData);
					cardData++;
				}
			}
		}
		else
		{
			this.currentPage = 0;
			this.scroller.resetPositions();
			int pos = 0;
			for (int k = 0; k < this.cardList.Count; k++)
			{
				pos = k - maxCardInPage;
				if (pos < 0)
				{
					pos = (int)(Mathf.Ceil((float)this.nationalityData.Count / this.totalPages) * this.totalPages) + pos;
				}
				// The reset path always fills cards from data index 0; pos is worked out but not
				// used to pick the data.
				this.buildCard(k, k);
			}
		}
		// The side passed is 0 on the reset path.
		this.AnimateChange(this.scroller.currentSideScroll);
	}

	private void AnimateChange(int side)
	{
		foreach (var card in this.cardList)
		{
			card.AnimateChange(side);
		}
	}

	/// <summary>
	/// Only cards whose anchored x lies between -w/4 and 3.5w (w being the first card's width) and
	/// that have a shown nationality stay visible. If none qualify, the scroller layout is reset.
	/// </summary>
	private void VerifyEmptyPage()
	{
		int shownCards = 0;
		float boundX = this.cardList[0].CardRect.rect.width * 3.5f;
		float boundMinusX = -this.cardList[0].CardRect.rect.width / 4f;
		foreach (var card in this.cardList)
		{
			if (card.CardRect.anchoredPosition.x < boundX && card.CardRect.anchoredPosition.x > boundMinusX)
			{
				if (card.Nationality != null && card.Shown)
				{
					shownCards++;
					card.forceShow();
				}
				else
				{
					card.forceHide();
				}
			}
			else
			{
				card.forceHide();
			}
		}
		if (shownCards <= 0)
		{
			this.scroller.resetPositions();
		}
	}

	private bool buildCard(int cardID, int dataID)
	{
		// Indices outside the data hide the card with hide() rather than forceHide() and report
		// false.
		if (dataID >= this.nationalityData.Count || dataID < 0)
		{
			this.cardList[cardID].hide();
			return false;
		}
		this.cardList[cardID].forceShow();

		// Passes the currently chosen nationality and CardSelected as the card's selection
		// callback.
		this.cardList[cardID].BuildCard(this.nationalityData[dataID], Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality, CardSelected);
		return true;
	}

	private void CardSelected(string nationality)
	{
		Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality = nationality;

		teamController.ToTeamManagment(false);
		teamController.ChangeFlagButton(Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
		updateCards();
	}

	internal void updateCards()
	{
		// cardList is null until the first Update, so calls made before then do nothing.
		if (cardList == null)
		{
			return;
		}
		for (int i = 0; i < this.cardList.Count; i++)
		{
			this.cardList[i].Refresh(Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
		}
	}
}
