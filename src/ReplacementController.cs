/*
 * Drives a paged grid of cyclist cards used for buying, swapping cyclists into a team, picking
 * cyclists for training and picking one for morale. A master list with one CyclistData per static
 * entry is built once. UpdateFilter derives the shown list (owned, all or available) from it, and
 * UpdateRarityFilter then drops gold, silver or bronze entries, sorts the result and calls
 * updateCardPage, which maps it onto pooled CyclistCardView objects owned by the scroller. Nothing
 * is drawn until the first Update builds the data and cards; until then firstEntry makes
 * updateCardPage return early. Card clicks go through selectedCardID, which sends the cyclist to
 * the team controller, the detail modal, the training modal or the buy modal depending on the
 * current mode.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FenvaLin.Player;
using System.Linq;
using FenvaLin.UI;
using FenvaLin;

public class ReplacementController : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Master list with one CyclistData per entry of GameDataManager.CyclistsStaticDataList. Every
    /// filter starts from it, and selectedCardID resolves clicked ids against it.
    /// </summary>
    private System.Collections.Generic.List<CyclistData> cyclistsData;
    private System.Collections.Generic.List<CyclistData> aquireOnlyData;
    private System.Collections.Generic.List<CyclistData> avaliableData;
    private System.Collections.Generic.List<CyclistData> allData;
    /// <summary>
    /// The list the cards are drawn from. It is reassigned to each filter result and then
    /// reordered. UpdateRarityFilter removes entries from it in place, so it may be the same object
    /// as allData, avaliableData or aquireOnlyData at that moment.
    /// </summary>
    private System.Collections.Generic.List<CyclistData> currentCyclistsData;
    private System.Collections.Generic.List<CyclistData> cyclistsDataGold;
    private System.Collections.Generic.List<CyclistData> cyclistsDataSilver;
    private System.Collections.Generic.List<CyclistData> cyclistsDataBronze;
    public UnityEngine.GameObject filtersContainer;
    public UnityEngine.GameObject trainingTitleContainer;
    public CardsScroller scroller;
    /// <summary>
    /// Card views in fill order. lateUpdate pairs prefab i with prefab i+half, so consecutive data
    /// items land on the two prefabs of each pair.
    /// </summary>
    private System.Collections.Generic.List<CyclistCardView> cardList;
    /// <summary>
    /// Zero-based page; each page holds cardsOnScreenHorizontal * 2 items, and paging wraps at both
    /// ends.
    /// </summary>
    private int currentPage;
    private int lastSideScroller;
    private int totalPages;
    private int half;

    #region FILTERS
    /// <summary>
    /// Last main filter applied; UpdateFilter forces it to OWNED while SellingCyclistsEnabled is
    /// set.
    /// </summary>
    private ShopFilteringType currentFilter;
    public ShopFilteringType initialFilter;
    public TwoStatesButton aquireFilterButton;
    public TwoStatesButton allFilterButton;

    public ShopFilteringType rarityFilter;
    public TwoStatesButton goldFilterButton;
    public TwoStatesButton silverFilterButton;
    public TwoStatesButton bronzeFilterButton;

    public TwoStatesButton avaliableFilterButton;
    #endregion

    /// <summary>
    /// Rarity flags: index 0 gold, 1 silver, 2 bronze; true means that rarity is shown. Code
    /// indexes all three, so the list must hold at least three entries.
    /// </summary>
    public System.Collections.Generic.List<bool> filtersMarked;

    public bool SellingCyclistsEnabled;


    private BuyCardModalController _BuyCardModal;

    /// <summary>
    /// Looked up once from ModalManager and cached; if no ModalManager exists yet it returns null
    /// and tries again on the next access. The two properties below work the same way.
    /// </summary>
    private BuyCardModalController BuyCardModal
    {
        get
        {
            if (_BuyCardModal == null && ModalManager.Instance != null)
            {
                _BuyCardModal = ModalManager.Instance.GetModal<BuyCardModalController>("BuyCardModal");
            }
            return _BuyCardModal;
        }
    }

    private ChoiceTrainingModalController _ChoiceTrainingModal;

    private ChoiceTrainingModalController ChoiceTrainingModal
    {
        get
        {
            if (_ChoiceTrainingModal == null && ModalManager.Instance != null)
            {
                _ChoiceTrainingModal = ModalManager.Instance.GetModal<ChoiceTrainingModalController>("ChoiceTrainingModal");
            }
            return _ChoiceTrainingModal;
        }
    }

    private NotEnoughCashModalController _NotEnoughCashModal;

    private NotEnoughCashModalController NotEnoughCashModal
    {
        get
        {
            if (_NotEnoughCashModal == null && ModalManager.Instance != null)
            {
                _NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            }
            return _NotEnoughCashModal;
        }
    }

    public FENVALINScreenManager screenManager;

    private CyclistData currentCyclist;

    public TeamManagmentScreen teamManagementScreen;

    public TeamController teamController;

    public TeamData currentTeamData;

    private bool inTrainingMode;

    /// <summary>
    /// OWNED makes updateCardPage move bought cyclists ahead of the rest, keeping the existing
    /// order inside each group.
    /// </summary>
    public enum ShopSortType
    {
        OWNED,
        NONE
    }

    public ShopSortType SortBy = ShopSortType.NONE;

    public bool disableFilters;

    /// <summary>
    /// True until the first Update has run lateUpdate. It gates updateCardPage and the refresh in
    /// OnEnable.
    /// </summary>
    private bool firstEntry = true;

    /// <summary>
    /// When set, ApplyBusyState marks cards whose cyclist is busy with a tour or training.
    /// </summary>
    private bool showBusy = false;


    public bool MoraleSelect { get; private set; }

    public float rnd;

    public TutorialMainScreenController Tutorial;

    /// <summary>
    /// Gives the three rarity flags a default of "shown" when the serialized list is empty.
    /// </summary>
    private void Awake()
    {
        firstEntry = true;

        if (filtersMarked.Count <= 0)
        {
            filtersMarked = new List<bool>();
            filtersMarked.Add(true);
            filtersMarked.Add(true);
            filtersMarked.Add(true);
        }
    }


    /// <summary>
    /// Rebuilds the master list and shows it unfiltered and unsorted, without redrawing any cards.
    /// </summary>
    public void ResetCyclistData()
    {
        cyclistsData = new List<CyclistData>();

        for (int j = 0; j < Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Count; j++)
        {
            cyclistsData.Add(new CyclistData(Singleton<GameDataManager>.Instance.CyclistsStaticDataList[j], null));
        }
        currentCyclistsData = cyclistsData;
    }

    private void Build()
    {
        // rnd receives a new random value on each build; nothing in this class reads it.
        rnd = UnityEngine.Random.Range(0, 111111111f);

        // Runs the controller's init check before static data is read.
        Singleton<Controller>.Instance.InitCheck();
        cyclistsData = new List<CyclistData>();

        for (int j = 0; j < Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Count; j++)
        {
            cyclistsData.Add(new CyclistData(Singleton<GameDataManager>.Instance.CyclistsStaticDataList[j], null));
        }

        currentCyclistsData = cyclistsData;

        // The scroller calls updateCardPage whenever the user changes page.
        scroller.changePageCallback = updateCardPage;

        // Main-filter buttons rebuild the list, then call UpdateRarityFilter with ALL. ALL toggles
        // no flag but reapplies the current rarity flags, the sort and the page redraw.
        if(aquireFilterButton != null) 
            aquireFilterButton.button.onClick.AddListener(() => { Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT"); UpdateFilter(ShopFilteringType.OWNED); UpdateRarityFilter(ShopFilteringType.ALL); });
        if(allFilterButton != null)
            allFilterButton.button.onClick.AddListener(() => { Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT"); UpdateFilter(ShopFilteringType.ALL); UpdateRarityFilter(ShopFilteringType.ALL); });
        
        // Rarity buttons first rebuild the full list for the current main filter, so turning a
        // rarity back on can restore entries an earlier pass removed; then the flag is toggled.
        // disableFilters blocks the change, but the click sound still plays.
        if(goldFilterButton != null)
            goldFilterButton.button.onClick.AddListener(()=> { Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
                if (disableFilters) return;
                UpdateFilter( currentFilter, true);
                UpdateRarityFilter(ShopFilteringType.GOLD);
            });
        
        if(silverFilterButton != null)
            silverFilterButton.button.onClick.AddListener(()=> { Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
                if (disableFilters) return;
                UpdateFilter( currentFilter, true);
                UpdateRarityFilter(ShopFilteringType.SILVER);
            });
        
        if(bronzeFilterButton != null) 
            bronzeFilterButton.button.onClick.AddListener(()=> { Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
                if (disableFilters) return;
                UpdateFilter( currentFilter, true);
                UpdateRarityFilter(ShopFilteringType.BRONZE);
            });
        
        if(avaliableFilterButton != null)
            avaliableFilterButton.button.onClick.AddListener(()=> { Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");  UpdateFilter(ShopFilteringType.AVALIABLE); UpdateRarityFilter(ShopFilteringType.ALL); });

        // Initial state: the inspector's main filter with all current rarity flags applied.
        UpdateFilter(initialFilter);
        UpdateRarityFilter(ShopFilteringType.ALL);
    }

    /// <summary>
    /// lateUpdate clears firstEntry, so this builds everything exactly once, on the first frame.
    /// </summary>
    void Update()
    {
        if (firstEntry)
        {
            lateUpdate();
           
        }
    }

    /// <summary>
    /// Modal callbacks are rewired on each enable. On a return visit the lists are rebuilt so
    /// purchases made elsewhere show up. When currentFilter holds a main-filter value, passing it
    /// to UpdateRarityFilter toggles no rarity flag.
    /// </summary>
    void OnEnable()
    {
        SetPopupCallbacks();

        if (!firstEntry)
        {
            UpdateFilter(currentFilter);
            UpdateRarityFilter(currentFilter);
        }


    }

    /// <summary>
    /// Builds the data and button wiring, then gathers the card views. Example: 8 prefabs gives
    /// half 4, and the loop adds prefabs 0,4,1,5,2,6,3,7 in that order. firstEntry is cleared
    /// before the page is drawn, because updateCardPage returns at once while it is still set.
    /// </summary>
    void lateUpdate () {
       
        Build();
        firstEntry = false;
        cardList = new List<CyclistCardView>();
        half = scroller.cardPrefabList.Count / 2;
        int k = 0;
        for (int i = 0; i < half; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                int id = k + (half * j);
                CyclistCardView cc = scroller.cardPrefabList[id].GetComponent<CyclistCardView>();
                cc.isSellingEnabled = SellingCyclistsEnabled;
                cc.forMoraleSelect = MoraleSelect;
                cardList.Add(cc);
            }
            k++;
        }
        currentPage = 0;
        updateCardPage();
    }

    private void closeModal()
    {
    }

    private void buyPart()
    {
    }

    void SetPopupCallbacks()
    {
        

        if (ChoiceTrainingModal != null)
        {
            ChoiceTrainingModal.closeCallback = closeTrainingChoiceModal;
            ChoiceTrainingModal.confirmCallback = confirmCyclistOnTraining;
        }
    }

    /// <summary>
    /// In training or morale mode the list becomes the owned cyclists taken straight from the
    /// master list, so main and rarity filters are not applied. Training mode also leaves out any
    /// cyclist already in a current training; morale mode keeps every owned one. In other modes the
    /// current list is only re-sorted.
    /// </summary>
    internal void setCardsToTrainingMode(bool trainingStat,bool moraleSelect = false)
    {

        var trainingList = Singleton<TrainingManager>.Instance.GetCurrentTrainings();

        MoraleSelect = moraleSelect;

        inTrainingMode = trainingStat;

        var isPossible = true;
        if (inTrainingMode || MoraleSelect)
        {
            aquireOnlyData = new List<CyclistData>();

            for (int i = 0; i < cyclistsData.Count; i++)
            {
               
                isPossible = true;
                // Only bought cyclists can be trained or chosen for morale.
                if (Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistsData[i].StaticData.CyclistId))
                {

                    if (!MoraleSelect)
                    {
                        for (int index = 0; index < trainingList.Length; index++)
                        {

                            var training = trainingList[index];

                            // Looks up each running training's cyclist and compares ids with the
                            // candidate.
                            var staticData = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == training.CyclistId);

                            if (staticData.CyclistId == cyclistsData[i].StaticData.CyclistId)
                            {
                                isPossible = false;
                            }
                        }
                    }

                    if(isPossible)
                        aquireOnlyData.Add(cyclistsData[i]);
                }
               
            }

            currentCyclistsData = aquireOnlyData;
        }




        // Sort key is the overall value minus a rarity offset: 1000 for bronze, 100 for silver, 10
        // otherwise, in ascending order. Example: bronze 80 gives -920, silver 80 gives -20, gold
        // 80 gives 70, so they come in that order. OrderBy is stable, so equal keys keep their
        // previous order.
        currentCyclistsData = currentCyclistsData.OrderBy(c => c.GetOverallValue() - (c.StaticData.LeagueLevel == LeagueCategory.BRONZE ? 1000 : (c.StaticData.LeagueLevel == LeagueCategory.SILVER ? 100 : 10))).ToList();

        // During the stage tutorial the cyclist with id 56 is moved to index 3. Insert(3) needs at
        // least three other entries left in the list.
        if (TutorialController.STAGE_TUTORIAL)
        {
            var findCatch = currentCyclistsData.Find(c => c.StaticData.CyclistId == 56);
            if (findCatch != null)
            {
                currentCyclistsData.Remove(findCatch);
                currentCyclistsData.Insert(3, findCatch);
            }
        }

        // updateTrainingMode runs with its default moraleSelect of false. updateCardPage then sets
        // forMoraleSelect from MoraleSelect again, but only on cards that receive data.
        updateTrainingMode(inTrainingMode);
        updateCardPage();

        SetPopupCallbacks();
    }

    /// <summary>
    /// Pushes the mode flags onto every card and has each card redraw its state.
    /// </summary>
    private void updateTrainingMode(bool inTrainingMode,bool moraleSelect=false)
    {
        for (int i = 0; i < cardList.Count; i++)
        {
            cardList[i].forMoraleSelect = moraleSelect;
            cardList[i].isAbleToTraining = inTrainingMode;
            cardList[i].updateState();
        }
    }

    /// <summary>
    /// The filter bar and the training title are shown one at a time; each is skipped if not
    /// assigned.
    /// </summary>
    internal void ShowFilters()
    {
        if (filtersContainer)
            filtersContainer.SetActive(true);

        if (trainingTitleContainer)
            trainingTitleContainer.SetActive(false);
    }

    internal void HideFilters()
    {
        if (filtersContainer)
            filtersContainer.SetActive(false);

        if (trainingTitleContainer)
            trainingTitleContainer.SetActive(true);
    }

    /// <summary>
    /// Makes sure three rarity flags exist, sets them all to shown and applies the main filter.
    /// Only training mode redraws the page here; otherwise the cards keep their old content until
    /// the next updateCardPage.
    /// </summary>
    internal void SetCurrentFilter(ShopFilteringType filter)
    {
        if (filtersMarked == null)
        {
            filtersMarked = new List<bool>();
            filtersMarked.Add(true);
            filtersMarked.Add(true);
            filtersMarked.Add(true);
        }
        if (filtersMarked.Count < 3)
        {
            filtersMarked = new List<bool>();
            filtersMarked.Add(true);
            filtersMarked.Add(true);
            filtersMarked.Add(true);
        }

        currentFilter = filter;
        filtersMarked[0] = filtersMarked[1] = filtersMarked[2] = true;
        UpdateFilter(currentFilter);

        if (inTrainingMode)
        {
            updateCardPage();
        }
    }

    /// <summary>
    /// Morale selection clears team membership on all cards. On a rest day the team comes from the
    /// selected career competition; otherwise it is read by index from the player's team list.
    /// </summary>
    internal void setCurrentTeam(int currentTeamID,bool isRestDay = false,bool forMoraleSelect = false)
    {
        MoraleSelect = forMoraleSelect;
        if (forMoraleSelect)
            updateCurrentTeam(null);
        else
        {
            if (isRestDay)
                currentTeamData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().PlayerTeam;
            else
                currentTeamData = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[currentTeamID];

            updateCurrentTeam(currentTeamData);
        }
    }

    private void closeTrainingChoiceModal()
    {
    }

    /// <summary>
    /// Refreshes every card from its model, puts the busy overlay back and then the selection
    /// highlight. It does nothing before lateUpdate has created the cards.
    /// </summary>
    internal void updateCards()
    {
        if (cardList == null)
            return;
        for (int i = 0; i < cardList.Count; i++)
        {
            cardList[i].update();
            ApplyBusyState(i);

        }

        updateSelectedCard();
    }

    /// <summary>
    /// Redraws the visible page from currentCyclistsData. It either advances by the scroller's side
    /// scroll, wrapping around, or resets to page 0 when there is no scroll.
    /// </summary>
    public void updateCardPage()
    {
        if(firstEntry) return;

        #region TYPE SORT
        switch (SortBy)
        {
            case ShopSortType.OWNED:
                List<CyclistData> owned = new List<CyclistData>();
                List<CyclistData> notOwned = new List<CyclistData>();
                foreach (var v in currentCyclistsData)
                {
                    if (Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(v.StaticData.CyclistId))
                        owned.Add(v);
                    else
                        notOwned.Add(v);
                }
                // Replaces the list with a new, regrouped list, so any list it was shared with is
                // left untouched.
                currentCyclistsData = owned.Concat(notOwned).ToList();
                break;
            case ShopSortType.NONE:
                break;
            default:
                break;
        }
        #endregion


        // Example: 25 items with 5 cards per row gives 10 per page and Ceil(2.5) = 3 pages. An
        // empty list gives 0 pages.
        totalPages = (int)UnityEngine.Mathf.Ceil((float)currentCyclistsData.Count / (float)(scroller.cardsOnScreenHorizontal * 2));

        // Every card is hidden first; buildCard shows only those that get data.
        for (int i = 0; i < cardList.Count; i++)
        {
            cardList[i].forceHide();
        }
        // Paging controls are only offered when there is more than one page.
        if (totalPages <= 1)
        {
            scroller.DisableControllers();
        }
        else
        {
            scroller.EnableControllers();
        }

        int rightSide = scroller.cardsOnScreenHorizontal * 2;
        // Non-zero scroll: move by the scroll amount and wrap. Example with 3 pages: page 2 plus 1
        // becomes 0, and page 0 minus 1 becomes 2.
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

            // First data index of the page. Card i gets item rightPage + i; an index past the end
            // hides that card. Example: page 2 with 10 per page starts at item 20.
            int rightPage = (currentPage) * rightSide;
            // Both directions fill the cards the same way; the direction only affects the slide in
            // animateChange.
            if (scroller.currentSideScroll > 0)
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    buildCard(i, rightPage);
                    rightPage++;
                }
            }
            else
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    bool n = buildCard(i, rightPage);
                    rightPage++;
                }
            }
        }
        else
        {
            // No scroll, such as after a filter change: back to page 0 with the scroller reset,
            // and card i shows item i.
            currentPage = 0;
            scroller.resetPositions();
            int set = 0;
            for (int i = 0; i < cardList.Count; i++)
            {
                set = (i - rightSide);
                if (set < 0)
                {
                    set = (int)(UnityEngine.Mathf.Ceil(currentCyclistsData.Count / (float)totalPages) * totalPages) + set;
                }
                buildCard(i, i);
            }
        }

        // New models were just placed on the cards, so team membership flags must be worked out
        // again.
        if (currentTeamData != null)
        {
            updateCurrentTeam(currentTeamData);
        }

        animateChange(scroller.currentSideScroll);
    }

    /// <summary>
    /// DOKill(true) first finishes any running tweens, so From() measures from the settled
    /// position. Each card fades in from 0 over 0.3s and slides from x - side*100 to its place over
    /// 0.7s. Example: side 1 starts 100 units to the left. With side 0 the card only fades.
    /// </summary>
    private void animateChange(int side)
    {
        foreach (var c in cardList)
        {
            c.cardRect.DOKill(true);
            c.canvasGroup.DOFade(0, 0.3f).From();
            c.cardRect.DOLocalMoveX(c.cardRect.localPosition.x - (side * 100), 0.7f).From();
        }
    }

    /// <summary>
    /// Shows only cards whose anchored x is inside (-w/4, 3.5w) and that hold a shown model; every
    /// other card is hidden. Example: w = 200 gives the window (-50, 700). If no card is visible,
    /// the scroller resets.
    /// </summary>
    private void VerifyEmptyPage()
    {
        int sum = 0;
        float widthTop = cardList[0].cardRect.rect.width * 3.5f;
        float widthBottom = -cardList[0].cardRect.rect.width / 4;
        foreach (var c in cardList)
        {
            if (c.cardRect.anchoredPosition.x < widthTop && c.cardRect.anchoredPosition.x > widthBottom)
            {
                if (c.cyclistModel != null && c.Shown)
                {
                    sum++;
                    c.forceShow();
                }
                else
                {
                    c.forceHide();
                }
            }
            else
            {
                c.forceHide();
            }
        }

        if (sum <= 0)
        {
            scroller.resetPositions();
        }
    }


    /// <summary>
    /// Returns false and hides the card when dataID is out of range. Otherwise it rebinds the card
    /// to the item and returns true. RemoveAllListeners stops a reused card from also firing its
    /// previous cyclist's handler. The static id is captured by value, so the click still refers to
    /// this cyclist after the list changes.
    /// </summary>
    bool buildCard(int cardID, int dataID)
    {
        if (dataID >= currentCyclistsData.Count || dataID < 0)
        {
            cardList[cardID].hide();
            return false;
        }
        else
        {
            int cyclistStaticId = currentCyclistsData[dataID].StaticData.CyclistId;
            if (teamManagementScreen == null)
            {
                cardList[cardID].repleceable = false;
                cardList[cardID].inTemSet = false;
            }
            cardList[cardID].repleceable = false;
            cardList[cardID].inTemSet = false;
            cardList[cardID].actionButton.onClick.RemoveAllListeners();
            cardList[cardID].actionButton.onClick.AddListener(() => selectedCardID(cyclistStaticId));
            cardList[cardID].forMoraleSelect = MoraleSelect;
            cardList[cardID].isAbleToTraining = inTrainingMode;
            cardList[cardID].forceShow();
            cardList[cardID].buildCard(currentCyclistsData[dataID]);

            ApplyBusyState(cardID);


            return true;
        }
    }

    /// <summary>
    /// Marks cards whose cyclist id appears in replaceds as not allowed, then reapplies the busy
    /// overlay on every card.
    /// </summary>
    internal void UpdateReplaceds(int[] replaceds)
    {
        if (cardList == null)
            return;
        for (int i = 0; i < cardList.Count; i++)
        {
            foreach (var replaced in replaceds)
            {
                if (cardList[i] != null && cardList[i].cyclistModel != null && cardList[i].cyclistModel.StaticData.CyclistId == replaced)
                {
                    cardList[i].notAllowedState();
                }
            }

            ApplyBusyState(i);
        }
    }

    /// <summary>
    /// Only ever calls ShowBusy and never clears it. Each loop that refreshes card state calls it
    /// afterwards so the busy look goes back on top.
    /// </summary>
    internal void ApplyBusyState(int i)
    {
        if (showBusy && cardList[i].cyclistModel != null && cardList[i].cyclistModel.IsBusyWithTourOrTraining())
        {
            cardList[i].ShowBusy();
        }
    }

    internal void ShowCyclistsInBusy()
    {
        showBusy = true;
        updateCards();
    }

    internal void HideCyclistsInBusy()
    {
        showBusy = false;
        updateCards();
    }

    /// <summary>
    /// Closes the choice modal, then either opens the not-enough-coins modal or sends the cyclist
    /// to training in the team screen's current slot.
    /// </summary>
    private void confirmCyclistOnTraining()
    {
        ChoiceTrainingModal.Close(null);

        if (currentCyclist == null || currentCyclist.StaticData == null)
            return;

        if (!Singleton<TrainingManager>.Instance.CanTrainCyclist(currentCyclist.StaticData))
        {
            NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN);
            screenManager.OpenInteractiveElement(NotEnoughCashModal);
        }
        else
        {
            teamManagementScreen.ToTraining();

            teamManagementScreen.setCyclistToTraining(currentCyclist, teamManagementScreen.currentSlot.id);
        }
    }

    /// <summary>
    /// The clicked id is matched against the master list, not the filtered one. If nothing matches,
    /// currentCyclist keeps its previous value. Modes are checked in this order: morale, selling,
    /// owned outside training, then training or purchase.
    /// </summary>
    private void selectedCardID(int id)
    {
        bool changeMode = false;

        foreach (var c in cyclistsData)
        {
            if (c.StaticData.CyclistId == id)
            {
                currentCyclist = c;
                break;
            }
        }
       
        if (MoraleSelect)
        {
            teamManagementScreen.moraleController.SetCyclist(currentCyclist);
            Singleton<SoundManager>.Instance.PlaySound("REPLACE_CYCLIST");
            teamController.ToTeamManagment(false);
            return;
        }
        else if (SellingCyclistsEnabled)
        {
            ScreenManager.Instance.CyclistDetailModal.Setup(currentCyclist, Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(currentCyclist.StaticData.CyclistId), false);

            return;
        }
        else if (Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(currentCyclist.StaticData.CyclistId) && !inTrainingMode)
        {
            // changeMode is true when the cyclist is already in the current team, so the team
            // controller treats the click as a change rather than adding a new cyclist.
            for (int i = 0; i < currentTeamData.Cyclists.Count; i++)
            {
                if (currentTeamData.Cyclists[i].StaticData.CyclistId == currentCyclist.StaticData.CyclistId)
                {
                    changeMode = true;
                    break;
                }
            }

            teamController.setCyclistToChange(currentCyclist, changeMode);
        }
        else
        {
            if (inTrainingMode)
            {
                ChoiceTrainingModal.setData(currentCyclist);
                screenManager.OpenInteractiveElement(ChoiceTrainingModal);

            }
            else
            {
                // An active tutorial is moved to its next step before the buy modal opens.
                if(Tutorial != null && Tutorial.TutorialActive)    Tutorial.Next();
                // The buy modal is shared, so its callbacks are set again on every open.
                BuyCardModal.confirmCallback = confirmBuyCard;
                BuyCardModal.closeCallback = closeModal;
                BuyCardModal.setData(currentCyclist);
                screenManager.OpenInteractiveElement(BuyCardModal);
            }
        }
    }

    /// <summary>
    /// Looks up the shop item for currentCyclist. If the player can afford it, the purchase runs
    /// with closeBuyCardModal as its completion callback; otherwise the buy modal closes and the
    /// not-enough-coins modal opens. If no item exists, it throws.
    /// </summary>
    public void confirmBuyCard()
    {
        print("CONFIRM BUY");
        print(currentCyclist.StaticData.Name);
        var item = Singleton<FenvaLin.ResourcesManagement.ItemDatabase>.Instance.GetCyclistItemByID(currentCyclist.StaticData.CyclistId);

        if (item != null)
        {
            if (Singleton<PlayerInventory>.Instance.CanPlayerAffordItem(item))
            {
                Singleton<PlayerInventory>.Instance.BuyCyclistItem(item, closeBuyCardModal, null);
            }
            else
            {
                BuyCardModal.Close(null);
                NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN);
                screenManager.OpenInteractiveElement(NotEnoughCashModal);
            }
        }
        else
        {
            throw new NullReferenceException("Can't find cyclist inventory item.");
        }
    }

    /// <summary>
    /// After a purchase: plays the sound, refreshes the UI and rebuilds the list, so an OWNED view
    /// now includes the new cyclist. It then closes the modal, passes the cyclist to the team
    /// controller as a new pick and redraws the cards.
    /// </summary>
    internal void closeBuyCardModal()
    {
        print("CLOSE BUY");

        Singleton<SoundManager>.Instance.PlaySound("BUY");
        screenManager.refreshUI();
        UpdateFilter(currentFilter, true);
        UpdateRarityFilter(ShopFilteringType.ALL);
        BuyCardModal.Close(null);

        if (teamController != null)
        {
            print("setCyclistToChange");
            teamController.setCyclistToChange(currentCyclist, false);
        }

        updateCardPage();
        updateCards();
    }

    /// <summary>
    /// Highlights the card holding the team controller's selected cyclist and clears the highlight
    /// on all others. In morale mode every card is cleared.
    /// </summary>
    internal void updateSelectedCard()
    {
        if (teamManagementScreen != null && teamController.currenteSelectedCyclist != null)
        {
            for (int i = 0; i < cardList.Count; i++)
            {
                if (cardList[i].cyclistModel != null && cardList[i].cyclistModel.StaticData.CyclistId == teamController.currenteSelectedCyclist.StaticData.CyclistId && !MoraleSelect)
                {
                    cardList[i].setSelectedState();
                }
                else
                {
                    cardList[i].removeSelectedState();
                }

                ApplyBusyState(i);

            }
        }
    }

    internal void removeSelectedCard()
    {
        if (teamManagementScreen != null && teamController.currenteSelectedCyclist != null)
        {
            for (int i = 0; i < cardList.Count; i++)
            {
                cardList[i].removeSelectedState();
                ApplyBusyState(i);
            }
        }
    }

    /// <summary>
    /// Sets inCurrentTeam on each card whose cyclist is in teamData. A null teamData clears the
    /// flag on every card.
    /// </summary>
    internal void updateCurrentTeam(TeamData teamData)
    {
        for (int i = 0; i < cardList.Count; i++)
        {
            cardList[i].inCurrentTeam = false;
            if (teamData != null)
            {
                if (cardList[i].cyclistModel != null)
                {
                    for (int j = 0; j < teamData.Cyclists.Count; j++)
                    {
                        if (teamData.Cyclists[j].StaticData.CyclistId == cardList[i].cyclistModel.StaticData.CyclistId)
                        {
                            cardList[i].inCurrentTeam = true;
                        }
                    }
                }
            }
            cardList[i].updateState();

            ApplyBusyState(i);
        }

        updateSelectedCard();
    }

    #region FILTERS

    /// <summary>
    /// GOLD, SILVER and BRONZE toggle their flag and button. Any other value toggles nothing and
    /// just reapplies the current flags.
    /// </summary>
    public void UpdateRarityFilter(ShopFilteringType type = ShopFilteringType.ALL)
    {
        if (currentCyclistsData == null)
        {
            return;
        }

        #region SET RARITY VISUAL

        if (type == ShopFilteringType.BRONZE)
        {
            filtersMarked[2] = !filtersMarked[2];

            if (filtersMarked[2])
                bronzeFilterButton.Enable();
            else
                bronzeFilterButton.Disable();
        }
        else if (type == ShopFilteringType.SILVER)
        {
            filtersMarked[1] = !filtersMarked[1];

            if (filtersMarked[1])
                silverFilterButton.Enable();
            else
                silverFilterButton.Disable();
        }
        else if (type == ShopFilteringType.GOLD)
        {
            filtersMarked[0] = !filtersMarked[0];

            if (filtersMarked[0])
                goldFilterButton.Enable();
            else
                goldFilterButton.Disable();
        }

        #endregion

        // Turning the last rarity off turns all three back on, so the grid cannot be emptied by
        // rarity alone.
        if(!filtersMarked[0] && !filtersMarked[1] && !filtersMarked[2])
        {
            filtersMarked[0] = filtersMarked[1] = filtersMarked[2] = true;
            goldFilterButton.Enable();
            silverFilterButton.Enable();
            bronzeFilterButton.Enable();
        }

        #region CONTROL REMOVE ITEMS
        // Matches are collected first and removed afterwards, because a list cannot be changed
        // while a for loop indexes over it.
        bool r = false;
        List<CyclistData> rbdList = new List<CyclistData>();

        for (int i = 0; i < currentCyclistsData.Count; i++)
        {
            r = false;
            if (currentCyclistsData[i].StaticData.LeagueLevel == LeagueCategory.GOLD && !filtersMarked[0]) r = true;
            if (currentCyclistsData[i].StaticData.LeagueLevel == LeagueCategory.SILVER && !filtersMarked[1]) r = true;
            if (currentCyclistsData[i].StaticData.LeagueLevel == LeagueCategory.BRONZE && !filtersMarked[2]) r = true;

            if (r)
            {
                rbdList.Add(currentCyclistsData[i]);
            }
        }

        foreach(var rd in rbdList)
        {
            currentCyclistsData.Remove(rd);
        }

        #endregion




        // Keeps only cyclists that are in the shop or already bought, then sorts with the same
        // rarity-offset key used above. FindAll returns a new list, so earlier aliasing ends here.
        currentCyclistsData = currentCyclistsData.FindAll(c => c.StaticData.AvailableInShop || Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c.StaticData.CyclistId)).OrderBy(c => c.GetOverallValue() - (c.StaticData.LeagueLevel == LeagueCategory.BRONZE ? 1000 : (c.StaticData.LeagueLevel == LeagueCategory.SILVER ? 100 : 10))).ToList();

        if (TutorialController.STAGE_TUTORIAL)
        {
            var findCatch = currentCyclistsData.Find(c => c.StaticData.CyclistId == 56);
            if (findCatch != null)
            {
                currentCyclistsData.Remove(findCatch);
                currentCyclistsData.Insert(3, findCatch);
            }
        }


        updateCardPage();

    }

    /// <summary>
    /// Rebuilds currentCyclistsData from the master list but does not redraw. Callers follow it
    /// with UpdateRarityFilter, which does.
    /// </summary>
    public void UpdateFilter(ShopFilteringType type, bool force = false)
    {
        if (aquireFilterButton != null)
            aquireFilterButton.Disable();
        if (allFilterButton != null)
            allFilterButton.Disable();


        currentFilter = type;
        // The stored filter becomes OWNED whenever selling is enabled; the list below is still
        // chosen by type.
        if(SellingCyclistsEnabled)
            currentFilter = ShopFilteringType.OWNED;

        // ALL: cyclists that are in the shop or already bought.
        if (type == ShopFilteringType.ALL)
        {
            allData = new List<CyclistData>();
            for (int i = 0; i < cyclistsData.Count; i++)
            {
                if (cyclistsData[i].StaticData.AvailableInShop || Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistsData[i].StaticData.CyclistId))
                {
                    allData.Add(cyclistsData[i]); 

                }
            }

            currentCyclistsData = allData;

            if (allFilterButton != null)
                allFilterButton.Enable();
        }
        else
        if (type == ShopFilteringType.AVALIABLE)
        {
            avaliableData = new List<CyclistData>();
            for (int i = 0; i < cyclistsData.Count; i++)
            {
                if (!Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistsData[i].StaticData.CyclistId))
                {
                    if (cyclistsData[i].StaticData.AvailableInShop)
                    {
                       
                        avaliableData.Add(cyclistsData[i]);

                    }
                }
            }

            currentCyclistsData = avaliableData;
        }
        else
        if (type == ShopFilteringType.OWNED)
        {
            if (aquireFilterButton != null)
                aquireFilterButton.Enable();

            aquireOnlyData = new List<CyclistData>();
            for (int i = 0; i < cyclistsData.Count; i++)
            {
                if (Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistsData[i].StaticData.CyclistId))
                {
                    aquireOnlyData.Add(cyclistsData[i]);
                }
            }

            currentCyclistsData = aquireOnlyData;
        }


        // Any other type keeps the current list and only re-sorts it.
        currentCyclistsData = currentCyclistsData.OrderBy(c => c.GetOverallValue() - (c.StaticData.LeagueLevel == LeagueCategory.BRONZE ? 1000 : (c.StaticData.LeagueLevel == LeagueCategory.SILVER ? 100 : 10))).ToList();

        if (TutorialController.STAGE_TUTORIAL)
        {
            var findCatch = currentCyclistsData.Find(c => c.StaticData.CyclistId == 56);
            if (findCatch != null)
            {
                currentCyclistsData.Remove(findCatch);
                currentCyclistsData.Insert(3, findCatch);
            }
        }

        // Dragging is blocked when there is less than one full page. Example: 5 per row gives 10
        // per page, so 9 items block dragging.
        if (currentCyclistsData.Count < scroller.cardsOnScreenHorizontal * 2)
        {
            scroller.blockDrag = true;
        }
        else
        {
            scroller.blockDrag = false;
        }

        // Clearing the side scroll makes the next updateCardPage take the reset branch and start
        // again at page 0.
        scroller.currentSideScroll = 0;
    }
    #endregion
}
