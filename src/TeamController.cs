/*
 * Runs a team-management screen. Build makes five cyclist cards and wires the numbered team-slot
 * buttons and the card buttons. For each slot it shows either that team's cyclists with an
 * animated average rating or an unlock panel. Picking a card slides to a replacement panel, and a
 * confirmed choice goes through replace or swapCards into player state (or the selected
 * competition's team on a rest day), then rebuilds the cards. The ToTeamManagment, ToReplaceCards,
 * ToFlagSelection and ToJerseyShop methods move panels with DOTween and report each switch through
 * changeEnvironmentCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FenvaLin.Player;
using TMPro;
using DG.Tweening;
using FenvaLin.ResourcesManagement.Loading;
using System;

public class TeamController : MonoBehaviour {
	/// <summary>
	/// When true, Start calls Build; otherwise cardList and buttonList stay unfilled until Build is
	/// called.
	/// </summary>
	public bool AutoBuild=true;
	[SerializeField]
	private Image currentNationalityFlag;
	[SerializeField]
	private FlagSelectionScreen flagSelectionScreen;
	[SerializeField]
	private RectTransform flagSelectionScreenRectTransform;
	[SerializeField]
	private Sprite loaderSprite;
	[SerializeField]
	private Image currentJersey;
	[SerializeField]
	private JerseyShop jerseyShop;
	[SerializeField]
	private RectTransform jerseyShopRectTransform;
	public GameObject teamListPanel;
	public GameObject buttonListPanel;
	public GameObject teamRatingPanel;
	public GameObject unlockPanel;
	public Button purchaseUnlockButton;
	PurchaseTeamsetModalController _PurchaseTeamsetModal;
	/// <summary>
	/// Local Y the middle panel slides to when the replacement, flag or jersey screen opens;
	/// ToTeamManagment moves it back to 0.
	/// </summary>
	public int SCREEN_HEIGHT=1536;
	/// <summary>
	/// Fetches the modal by name on first use and caches it; while ModalManager.Instance is null it
	/// returns null and tries again on the next access.
	/// </summary>
	PurchaseTeamsetModalController PurchaseTeamsetModal{
		get{ 
			if (_PurchaseTeamsetModal == null && ModalManager.Instance != null) {
				_PurchaseTeamsetModal = ModalManager.Instance.GetModal <PurchaseTeamsetModalController>("PurchaseTeamsetModal");	
			}
            return _PurchaseTeamsetModal;
		}
	}
	/// <summary>
	/// Index of the shown team slot, used both in buttonList and in PlayerStateData.TeamDataList.
	/// </summary>
	public int currentTeamID;
	private TeamsetButton[] buttonList;
	public CyclistCardView[] cardList;
	public GameObject PrefabCard;
	/// <summary>
	/// Lets the first updateButtons after Build skip the bounce tween on the highlighted slot
	/// button.
	/// </summary>
	private bool firstButtonUpdate=true;

	/// <summary>
	/// Card position picked in selectCard; replace and swapCards write the new cyclist into this
	/// position.
	/// </summary>
	public int currentSelectedID;

	public TextMeshProUGUI averageLabel;
	public RectTransform averageFill;
	public RectTransform averageBackground;
	public CanvasGroup averageCanvasGroup;

	public TextMeshProUGUI reachLevelLabel;
	public TextMeshProUGUI unlockPriceLabel;
	public TextMeshProUGUI unlockSoftPriceLabel;
	public GameObject buttonSoft;
	public GameObject buttonHard;
	NotEnoughCashModalController _NotEnoughCashModal;
	NotEnoughCashModalController NotEnoughCashModal
    {
		get
		{
			if(_NotEnoughCashModal==null && ModalManager.Instance!=null)
            {
				_NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            }
			return _NotEnoughCashModal;
		}
	}

	ChangeCardsModalController _ChangeCardsModal;
	ChangeCardsModalController ChangeCardsModal
	{
		get
		{
			if(_ChangeCardsModal==null && ModalManager.Instance!=null)
			{
				_ChangeCardsModal = ModalManager.Instance.GetModal<ChangeCardsModalController>("ChangeCardsModal");
			}
			return _ChangeCardsModal;
		}
	}


	public FENVALINScreenManager screenManager;
	public ReplacementController replacmentController;
	public CyclistData currenteSelectedCyclist;
	/// <summary>
	/// Holds the chosen cyclist between setCyclistToChange and the modal's confirm callback
	/// changeCards.
	/// </summary>
	CyclistData cyclistToChange;

	private float initYPosition;
	public bool toReplaceInit=false;
	public bool autoGetCoins=false;
	public bool inReplace=false;
	public bool FlagSelectionOpened=false;
	public bool JerseyShopOpened=false;
	public RectTransform middlePanel;
	public RectTransform replacePanel;
	public CanvasGroup parentCanvasGroup;


	 
	 
	void Awake()
    {
		// Build later sets this to 0 whenever middlePanel is assigned.
		initYPosition=middlePanel.transform.position.y;

    }

	/// <summary>
	/// Invoked with this controller on every panel switch, after inReplace, FlagSelectionOpened and
	/// JerseyShopOpened are updated.
	/// </summary>
	internal Action<TeamController> changeEnvironmentCallback;

	internal Action changeTeamSetCallback;

	public bool isRestDay=false;
	/// <summary>
	/// While true, selectCard and changeTeam return at once, so card and slot clicks have no
	/// effect.
	/// </summary>
	public bool blockListeners=false;
	public bool Built=false;
	public float rnd=0.0f;
	/// <summary>
	/// When true, every card built by updateCardList or showCards is also put into its busy
	/// display.
	/// </summary>
	public bool isBusyMode;
	public void Build()
	{	
		// Guard keeps Build to one run; a second run would instantiate five more cards and add a
		// second listener to every button.
		if (Built)
		{
			return;
		}

		if (middlePanel!=null)
		{
			initYPosition=0.0f;
		}

		Built=true;
		
		blockListeners=false;
		// The double negation uses UnityEngine.Object's bool conversion, which is false for a
		// destroyed object as well as for null.
		if (!!unlockPanel) {
			unlockPanel.SetActive (false);
		}

		Singleton<Controller>.Instance.InitCheck ();

		if (LabelTeamName != null && Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName!=null) {
			LabelTeamName.text=Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
		}
		// A null or empty nationality is replaced by "FRANCE" and stored in player state before
		// the flag sprite loads.
		if (Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality == null || Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality == string.Empty) {
			Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality = "FRANCE";
		}

		ChangeFlagButton (Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
		ChangeJerseyButton (Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey);
		firstButtonUpdate = true;

		if (buttonListPanel != null) {
			// Slot buttons are collected in hierarchy order; the i-th found becomes slot i in
			// initButtons.
			buttonList = buttonListPanel.GetComponentsInChildren<TeamsetButton> ();
			for (int i=0; i<cardList.Length; i++) {
				Destroy (cardList [i]);
			}
		}

		// Passing false to SetParent keeps the prefab's local layout under the list panel;
		// cardList is then re-read from the panel's children.
		for (int i=0; i<5; i++) {
			GameObject card=Instantiate (PrefabCard);
			card.transform.SetParent (teamListPanel.transform, false);
		}

		if (teamListPanel != null) {
			cardList = teamListPanel.GetComponentsInChildren<CyclistCardView> ();
			// getCurrentTeamID returns 0, so every Build starts on the first slot.
			currentTeamID = getCurrentTeamID ();
			initButtons ();
			showCards ();
			changeTeam (currentTeamID);
			// Assignment replaces any confirm callback that was set on the shared modal earlier.
			PurchaseTeamsetModal.confirmCallback = onConfirmPurchase;
			purchaseUnlockButton.onClick.AddListener (() => {
				Singleton<SoundManager>.Instance.PlaySound ("MENU_SELECT");
				openUnlockModal ();
			});
		}
	}


	public TextMeshProUGUI LabelTeamName;

	public TutorialMainScreenController Tutorial;

	void Start () {
		rnd=UnityEngine.Random.Range (0.0f, 111111111.0f);
		if (AutoBuild) {
            
            Build();
		}
	}

	/// <summary>
	/// OnEnable runs before Start, so on the first enable cardList is still null and the refresh is
	/// skipped.
	/// </summary>
	void OnEnable()
    {
		if (cardList != null)
		{
            for (int i = 0; i < cardList.Length; i++)
            {
				cardList[i].update();
            }
        }
    }

	/// <summary>
	/// Insufficient funds opens the coin modal both when the affordability check fails and when the
	/// purchase reports an error. On success, hideCards fades every card out, and the last fade's
	/// completion calls showCards, so the cards rebuild and fade back in.
	/// </summary>
	public void onConfirmPurchase()
    {
		if (Singleton<GameDataManager>.Instance.PlayerStateData.IsNextTeamSlotAffordable())
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.BuyNextTeamSlot(() =>
				{
					updateButtons();
					unlockPanel.SetActive(false);
					updateAverage();
					hideCards();
				}, ex => {
					NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN);
					screenManager.OpenInteractiveElement(NotEnoughCashModal);
				});
		}
        else
        {
			NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN);
			screenManager.OpenInteractiveElement(NotEnoughCashModal);
		}
	}

	/// <summary>
	/// Buys the next slot directly without showing the purchase modal; on success it also plays the
	/// buy sound and refreshes the screen manager UI.
	/// </summary>
	public void openUnlockModal () {
		if (Singleton<GameDataManager>.Instance.PlayerStateData.IsNextTeamSlotAffordable())
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.BuyNextTeamSlot(() =>
				{
					Singleton<SoundManager>.Instance.PlaySound("BUY");
					updateButtons();
					unlockPanel.SetActive(false);
					updateAverage();
					hideCards();
					screenManager.refreshUI();
				}, ex => {
					NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN);
					screenManager.OpenInteractiveElement(NotEnoughCashModal);
				});
		}
        else
        {
			NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN);
			screenManager.OpenInteractiveElement(NotEnoughCashModal);
		}
	}

	/// <summary>
	/// Remembers a hide request so that initButtons and updateButtons hide the slot row again after
	/// they run.
	/// </summary>
	bool teamsetsShouldBeHidden;
	public void ShowTeamSets()
    {
		teamsetsShouldBeHidden = false;
		if (buttonList != null && buttonList.Length > 0)
		{
			// The object toggled is three levels above the first slot button.
			buttonList[0].transform.parent.parent.parent.gameObject.SetActive(true);
		}
	}

	public void HideTeamSets()
    {
		teamsetsShouldBeHidden = true;
		if (buttonList != null && buttonList.Length > 0)
		{
			buttonList[0].transform.parent.parent.parent.gameObject.SetActive(false);
		}
	}



	private void initButtons () {
		
		for (int i=0; i<buttonList.Length; i++) {
			// Each listener captures its own copy of i, so it changes to its own slot; labels are
			// 1-based, so button 0 reads "1".
			int captured = i;
			buttonList [i].label.text = (i + 1).ToString ();
			buttonList [i].button.onClick.AddListener (() => {
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
				changeTeam (captured);
			});
		}
		for (int i=0; i<cardList.Length; i++) {
			int captured = i;
			cardList [i].repleceable = true;

			cardList [i].actionButton.onClick.AddListener (() => {
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
				selectCard (captured);
			});
		}
		if (teamsetsShouldBeHidden)
		{
			HideTeamSets();
		}
	}

	private void updateButtons () {
		buttonSoft.SetActive(false);
		buttonHard.SetActive(false);
		// Shown level is the static value plus one: if the next slot needs level 4, the label
		// reads "5".
		reachLevelLabel.text = (Singleton<GameDataManager>.Instance.LevelStaticData.GetPlayerLevelNeededToUnlockTeamSlot(Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()) + 1).ToString();
		// A hard-currency price above 0 shows only the hard button with that price; otherwise only
		// the soft button is shown, with the soft price.
		if (Singleton<GameDataManager>.Instance.LevelStaticData.GetHardCurrencyNeededToUnlockTeamSlot(Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()) > 0)
		{
			unlockPriceLabel.text = Singleton<GameDataManager>.Instance.LevelStaticData.GetHardCurrencyNeededToUnlockTeamSlot(Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()).ToString();
			buttonHard.SetActive(true);
		}
        else
        {
			unlockSoftPriceLabel.text = Singleton<GameDataManager>.Instance.LevelStaticData.GetSoftCurrencyNeededToUnlockTeamSlot(Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()).ToString();
			buttonSoft.SetActive(true);
		}


		// With LastUnlockedTeamSlot returning 2, buttons 0–1 are normal, 2 is offered for unlock
		// and 3 onward are locked; the current slot is then highlighted on top of that state.
		for (int i=0; i<buttonList.Length; i++) {
			if (i > Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()) {
				buttonList [i].toLock ();
			} else if (i == Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()) {
				buttonList [i].toPossibleUnlock ();
			} else {
				buttonList [i].toNormal ();
			}
		}


		buttonList [currentTeamID].toHighlight ();

		// From() plays the move from a point 10 right and 15 up back to the button's real
		// position, giving a bounce with OutBack.
		RectTransform rectT = buttonList [currentTeamID].GetComponent<RectTransform> ();
		Vector2 from = rectT.position;
		from.y+=15f;
		from.x+=10f;

		if (firstButtonUpdate) {
			firstButtonUpdate = false;
		} else {
			rectT.DOMove (from, 0.4f).From ().SetEase (Ease.OutBack).SetEase (Ease.OutBack);

		}
		if (teamsetsShouldBeHidden)
        {
			HideTeamSets();
        }
	}

	public void swapCards(CyclistData cyclistData, CyclistData cyclistData2)
    {
		if (isRestDay)
		{
			// On a rest day the cyclist goes into the selected competition's team at
			// currentSelectedID; otherwise into team currentTeamID of player state at the same
			// position.
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().ReplaceCyclist(currentSelectedID, cyclistData2);
		}
		else
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.ReplaceCyclist(currentTeamID, currentSelectedID, cyclistData2);
		}
		updateCardList();
	}

	public void replace(CyclistData cyclistData)
    {	
		// While the tutorial is active, a completed replacement advances it one step.
		if (Tutorial != null && Tutorial.TutorialActive) {
			print ("CHANGE CARDS");
			Tutorial.Next ();
		}


		if (isRestDay)
		{
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().ReplaceCyclist(currentSelectedID, cyclistData);
		}
		else
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.ReplaceCyclist(currentTeamID, currentSelectedID, cyclistData);
		}
		updateCardList();

	}

	internal void setCurrentCyclistSelected(CyclistData cyclistModel)
	{
		if (Tutorial != null && Tutorial.TutorialActive) {
			Tutorial.Next ();
		}

		currenteSelectedCyclist = cyclistModel;
		// Opens the replacement list unfiltered, with the current team's cyclists.
		ToReplaceCards(ShopFilteringType.NONE);

	}

	/// <summary>
	/// Nothing happens unless the cyclist's id is among bought cyclists. With swap true the modal
	/// data is set and the change applies at once; otherwise the modal opens and its confirm calls
	/// changeCards.
	/// </summary>
	internal void setCyclistToChange(CyclistData cyclistModel,bool swap=false)
	{	
		

		cyclistToChange=cyclistModel;
		ChangeCardsModal.confirmCallback=changeCards;
		if (Singleton<FenvaLin.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistToChange.StaticData.CyclistId))
		{
			ChangeCardsModal.setData(cyclistToChange,currenteSelectedCyclist,swap,currentTeamID);
			if (!swap)
			{
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
				screenManager.OpenInteractiveElement(ChangeCardsModal);
			}
            else
            {
				changeCards();
            }
		}
	}
	void changeCards()
    {
		// Swap comes from the modal's state set in setData; after the change, the view returns to
		// team management with animation.
		if (ChangeCardsModal.Swap)
		{
			swapCards(currenteSelectedCyclist, cyclistToChange);
		}
		else
		{
			replace(cyclistToChange);
		}
		Singleton<SoundManager>.Instance.PlaySound("REPLACE_CYCLIST");
	
		
		ToTeamManagment(false);
	}

	/// <summary>
	/// force makes the middle and replace panels move instantly; the flag and jersey screens always
	/// snap below the screen. The callback fires before the tweens finish.
	/// </summary>
	public void ToTeamManagment (bool force) {
		inReplace = false;
		FlagSelectionOpened = false;
		JerseyShopOpened = false;
		if(changeEnvironmentCallback != null)
			changeEnvironmentCallback(this);
		parentCanvasGroup.DOFade (1, 0.5f);
		middlePanel.DOLocalMoveY (0, force ? 0f : 0.5f);
		replacePanel.DOMoveY (-Screen.height, force ? 0f : 0.5f);
		if (flagSelectionScreenRectTransform != null)
		{
			flagSelectionScreenRectTransform.DOMoveY(-Screen.height, 0f);
		}
		if (jerseyShopRectTransform != null)
		{
			jerseyShopRectTransform.DOMoveY(-Screen.height, 0f);
		}
		replacmentController.removeSelectedCard ();
	}

	/// <summary>
	/// Flag and jersey screens snap off-screen first so only the replacement panel slides in.
	/// </summary>
	public void ToReplaceCards (ShopFilteringType filter=ShopFilteringType.NONE, bool moraleSelect=false) {
		
		if (flagSelectionScreenRectTransform != null)
		{
			flagSelectionScreenRectTransform.DOMoveY(-Screen.height, 0f);
		}
		if (jerseyShopRectTransform != null)
		{
			jerseyShopRectTransform.DOMoveY(-Screen.height, 0f);
		}
		replacmentController.scroller.currentSideScroll = 0;
		screenManager.hideBottomUI();
		parentCanvasGroup.DOFade (0, 0.5f);
		middlePanel.DOLocalMoveY (SCREEN_HEIGHT, 0.5f);
		replacePanel.DOMoveY (0, 0.5f);
        // A filter other than NONE puts the list in training mode, clears the selected cyclist and
        // hides filters; NONE loads the current team and rest-day state into the list and shows
        // the filters.
        if (filter != ShopFilteringType.NONE)
        {
			currenteSelectedCyclist = null;
			replacmentController.setCardsToTrainingMode(true);

            replacmentController.HideFilters();
		}
        else
        {
			replacmentController.setCardsToTrainingMode(false, moraleSelect);

			replacmentController.setCurrentTeam(currentTeamID, isRestDay, moraleSelect);
			replacmentController.ShowFilters();
		}

		inReplace = true;
		if (changeEnvironmentCallback != null)
			changeEnvironmentCallback(this);

	}

	/// <summary>
	/// Same slide-out as ToReplaceCards, but brings the flag screen to y 0 and keeps the jersey
	/// shop below the screen.
	/// </summary>
	public void ToFlagSelection(){
		screenManager.hideBottomUI();
		parentCanvasGroup.DOFade (0, 0.5f);
		middlePanel.DOLocalMoveY (SCREEN_HEIGHT, 0.5f);
		if (flagSelectionScreenRectTransform != null)
		{
			flagSelectionScreenRectTransform.DOMoveY(0, 0.5f);
		}
		if (jerseyShopRectTransform != null)
		{
			jerseyShopRectTransform.DOMoveY(-Screen.height, 0f);
		}
		FlagSelectionOpened = true;
		if(changeEnvironmentCallback != null)
			changeEnvironmentCallback(this);
	}


    public void ToJerseyShop()
    {
		screenManager.hideBottomUI();
		parentCanvasGroup.DOFade(0, 0.5f);
		middlePanel.DOLocalMoveY(SCREEN_HEIGHT, 0.5f);
		if (jerseyShopRectTransform != null)
		{
			jerseyShopRectTransform.DOMoveY(0, 0.5f);
		}
		if (flagSelectionScreenRectTransform != null)
		{
			flagSelectionScreenRectTransform.DOMoveY(-Screen.height, 0f);
		}
		JerseyShopOpened = true;
		if (changeEnvironmentCallback != null)
		{
			changeEnvironmentCallback(this);
		}
	}

	public void ChangeFlagButton(string nationality)
    {
		if (currentNationalityFlag != null)
		{
			SpriteLoader.LoadSprite(currentNationalityFlag, "flagssmall-gfx", nationality, false);
		}
	}

	public void ChangeJerseyButton(JerseyStaticData jerseyData)
    {
		if (currentJersey != null)
		{
			currentJersey.sprite = loaderSprite;
			// The loader sprite shows until the jersey sprite, keyed by JerseyDataId, is loaded;
			// jerseyData itself must be non-null.
			SpriteLoader.LoadSprite(currentJersey, "teamjerseys-gfx", jerseyData.JerseyDataId.ToString(), false);
		}
	}

	private void selectCard (int id) {
		if (blockListeners)
			return;

		currentSelectedID = id;
		// The card index picks the cyclist at the same position in the current team's list.
		setCurrentCyclistSelected (GetCurrentCyclists () [id]);
	}



	void changeTeam(int team){
		
		if (blockListeners)
			return;

        if(changeTeamSetCallback != null)
			changeTeamSetCallback();

		currentTeamID = team;
		updateButtons();
		// Slots at or beyond LastUnlockedTeamSlot show the unlock panel instead of cards.
		// DOKill(true) jumps running card tweens to their end before the 0.2 s fade-out.
		if (team >= Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()) {
			for(int i = 0; i < cardList.Length; i++)
			{
				cardList[i].DOKill(true);
				cardList[i].canvasGroup.DOFade(0, 0.2f);
			}
			teamRatingPanel.gameObject.SetActive (false);
			teamListPanel.gameObject.SetActive (false);
			unlockPanel.SetActive (true);
			RectTransform rectT = unlockPanel.GetComponent<RectTransform> ();
			Vector2 from = rectT.position;
			from.y+=15;
			// The unlock panel bounces in from 15 units above its position.
			rectT.DOMove (from, 0.4f).From ().SetEase (Ease.OutBack).SetEase (Ease.OutBack);
		} else {
			unlockPanel.SetActive (false);
			updateAverage ();
			hideCards();
			updateCardList ();
			
		}
	}

	void updateAverage () {
		teamRatingPanel.gameObject.SetActive (true);
		float average=0.0f;

		List<CyclistData> cyclists=GetCurrentCyclists();

		foreach (CyclistData c in cyclists) {
			average+=c.GetOverallValue ();
		}
		// The sum is divided by 5, the card count: overalls 70, 72, 68, 80, 75 give 365 / 5 = 73,
		// so the label reads "73" and the fill targets 73% of the background width.
		average/=5f;

		// If the rounded value did not change, the bar animation is not replayed.
		if (averageLabel.text == Math.Round((double)average).ToString())
		{
			return;
		}

		averageLabel.text = Math.Round((double)average).ToString();
        averageFill.DOKill ();
		// The fill shrinks to width 0 over 0.15 s, then after a 0.5 s delay grows to the target
		// over 1 s while the group fades in.
		Vector2 reset = averageFill.sizeDelta;
		reset.x = 0;
		averageFill.DOSizeDelta (reset, 0.15f);
		Vector2 targetSize = averageFill.sizeDelta;
		targetSize.x = averageBackground.rect.width * (average / 100);
		averageFill.DOSizeDelta(targetSize, 1.0f).SetDelay(0.5f);
		averageCanvasGroup.alpha = 0;
		averageCanvasGroup.DOFade(1, 1).SetDelay(0.5f);
	}

	/// <summary>
	/// With no id, all cards fade out with 0.04 s steps (the fifth card starts at 0.16 s) and the
	/// last fade's completion calls showCards. With an id, only that card is made invisible and
	/// fades in after 0.5 s.
	/// </summary>
	void hideCards (int id=-1) {
		if (id < 0) {
			for(int i = 0; i < cardList.Length; i++)
			{
				if (i == cardList.Length - 1)
				{
					cardList[i].canvasGroup.DOFade(0, 0.2f).SetDelay((float)(0.04 * i)).OnComplete(() => completeHideCards());
				}
				else
				{
					cardList[i].canvasGroup.DOFade(0, 0.2f).SetDelay((float)(0.04 * i));
				}
			}
		
		} else {
			cardList [id].canvasGroup.alpha = 0;
			cardList[id].canvasGroup.DOFade(1, 0.2f).SetDelay(0.5f);
		}
	}
	internal void updateCards()
	{
		
		for(int i = 0; i < cardList.Length; i++)
		{
			cardList[i].update();
			
		}
	}

	/// <summary>
	/// On a rest day, returns the selected competition's player team, or null when it has none;
	/// otherwise the team at currentTeamID.
	/// </summary>
	public List<CyclistData> GetCurrentCyclists()
    {
		if  (isRestDay)
        {
			CompetitionStateData comp = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
            if (comp.PlayerTeam != null)
            {
                return comp.PlayerTeam.Cyclists;
            }
            else
            {
				return null;
            }
		}

		return Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[currentTeamID].Cyclists;
	}

	private void completeHideCards () {
		showCards ();
	}

	void updateCardList()
    {
		updateAverage();

		
        if (isRestDay)
        {
            for (int i = 0; i < GetCurrentCyclists().Count; i++)
            {
                if (cardList[i].cyclistModel != GetCurrentCyclists()[i])
                {
                    hideCards(i);
                }
				
                cardList[i].buildCard(GetCurrentCyclists()[i]);
            }
        }
		
		// A card whose current model differs from the cyclist now at its position gets the
		// single-card fade-in before it is rebuilt.
		for (int i=0; i<GetCurrentCyclists().Count; i++) {
            if (cardList[i].cyclistModel != GetCurrentCyclists()[i])
            {
                hideCards(i);
            }
		
			cardList [i].buildCard (GetCurrentCyclists () [i]);
			if (isBusyMode){
				cardList[i].ShowBusy();
			}
		}
	}


	private void showCards () {
		teamListPanel.gameObject.SetActive (true);

		// The loop runs over the cyclist count but indexes cardList, so a team must not have more
		// cyclists than there are cards. Fade-in delays step by 0.06 s: 0, 0.06 … 0.24 s for five
		// cards.
		for (int i=0; i<GetCurrentCyclists ().Count; i++) {
			cardList [i].buildCard (GetCurrentCyclists () [i]);
			if (isBusyMode){
				cardList[i].ShowBusy();
			}
			if (i == cardList.Length - 1)
			{
				cardList[i].canvasGroup.DOFade(1, 0.2f).SetDelay((float)(0.06 * i)).OnComplete(() => completeShowCards());
			}
			else
			{
				cardList[i].canvasGroup.DOFade(1, 0.2f).SetDelay((float)(0.06 * i));
			}
		}
	}

	private void completeShowCards () {
	}

	/// <summary>
	/// Always returns slot 0.
	/// </summary>
	private int getCurrentTeamID () {
		return 0;
	}
}
