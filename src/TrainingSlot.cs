/*
 * Drives one training slot in three states: NORMAL shows a cyclist in training, ADD shows an empty
 * unlocked slot, and REACH shows a locked slot. updateState shows the panel for the current state.
 * build switches to NORMAL with the card and the speed-up button, and reset turns NORMAL back into
 * ADD. Update reads the current training's remaining time each frame to move the card timer and,
 * at zero, swaps the speed-up button for the benefits button. Server requests for speeding up,
 * finishing and unlocking go through TrainingManager or PlayerInventory. startThinking shows a
 * loader until their callbacks arrive.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FenvaLin.ResourcesManagement;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.Shop;

public class TrainingSlot : MonoBehaviour {

	public enum TrainingSlotState {
		NORMAL,
		ADD,
		REACH
	}

	public TrainingSlotState slotState;

	public RectTransform panelCard;
	public RectTransform panelAdd;
	public RectTransform panelReach;
	public RectTransform cardContainer;
	public CyclistStaticData cyclistModel;

	public Button addButton;
	public Button reachButton;
	public Button trainingButton;
	public Button speedUpButton;
	public Button benefitsButton;
	public Button unlockWithHardCurrencyButton;

	private CyclistCardView card;
	public GameObject cardPrefab;

	public TextMeshProUGUI hardCurrency;
	public TextMeshProUGUI reachLabel;
	public TextMeshProUGUI unlockWithHardCurrencyLabel;
	/// <summary>
	/// Set by TrainingController to the slot's index. In REACH, the slot can be bought now only
	/// when this equals the unlocked slot count.
	/// </summary>
	public int id;
	/// <summary>
	/// Set by build and cleared by reset.
	/// </summary>
	public bool inTraining;
	public bool inTrainingComplete;
	
	private int hardCurrencyTrainingSlotUnlockCost;
	private int levelToReachToUnlock;

	#region screen-nav
	
	private BenefitsTrainingModalController _BenefitsTrainingModal;
	/// <summary>
	/// Looked up on first use and cached once found; it stays null while ModalManager has no
	/// instance.
	/// </summary>
	private BenefitsTrainingModalController BenefitsTrainingModal{ 
		get{ 
			if (_BenefitsTrainingModal == null && ModalManager.Instance != null) {
				_BenefitsTrainingModal = ModalManager.Instance.GetModal<BenefitsTrainingModalController>("BenefitsTrainingModal");
			}
			return _BenefitsTrainingModal;
		}
	}
	
	private NotEnoughCashModalController _NotEnoughCashModal;
	private NotEnoughCashModalController NotEnoughCashModal{ 
		get{ 
			if (_NotEnoughCashModal == null && ModalManager.Instance != null) {
				_NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
			}
			return _NotEnoughCashModal;
		}
	}
	
	private FENVALINScreenManager _FENVALINScreenManager;
	private FENVALINScreenManager FENVALINScreenManager{ 
		get{ 
			if (_FENVALINScreenManager == null ) {
				_FENVALINScreenManager = (FENVALINScreenManager)ScreenManager.Instance;
			}
			return _FENVALINScreenManager;
		}
	}
	
	#endregion

	/// <summary>
	/// True between startThinking and stopThinking; TrainingController ignores add clicks
	/// meanwhile.
	/// </summary>
	internal bool thinking;
	internal TrainingState currentTrainingState;
	/// <summary>
	/// Makes Update call finishTraining only once per training; reset clears it.
	/// </summary>
	private bool isFinished;

	#region objects

	public GameObject loader;
	public GameObject addButtonView;
	public GameObject buttonsContainer;

	#endregion

	void Awake () {
		loader.SetActive(false);
		
		// One card per slot, stretched to fill its container through anchors from 0 to 1; taps on
		// the card go to CardTapped.
		var cardInstance = Instantiate(cardPrefab, new Vector3(), Quaternion.identity);
		cardInstance.transform.SetParent(cardContainer.transform, false);
		card = cardInstance.GetComponent<CyclistCardView>();
		card.actionButton.onClick.AddListener( () => {
			CardTapped();
		});

		var rectTransform = cardInstance.GetComponent<RectTransform>();
		rectTransform.anchorMin = new Vector2(0, 0);
		rectTransform.anchorMax = new Vector2(1, 1);
	}

	internal System.Action speedCallback;
	internal System.Action seeBenefitsCallback;
	internal System.Action finishTrainingCallback;
	
	public bool TutorialActive;
	private bool speedUpClick;

	void Update () {
		if (currentTrainingState == null) {
			return;
		}

		// Runs the local finish once, when the remaining time first reaches zero.
		if (currentTrainingState.RemainingTimeInSeconds <= 0 && !isFinished) {
			finishTraining ();
		}

		card.updateTimer (currentTrainingState.RemainingTimeInSeconds);

		// Refreshes the price label only while the remaining seconds are a multiple of 10, for
		// example at 120 or 110, not on every frame.
		if (currentTrainingState.RemainingTimeInSeconds % 10 == 0) {
			hardCurrency.text = currentTrainingState.CurrentSpeedUpPrice.ToString() ;
		}
	}

	/// <summary>
	/// Stores the unlock level and hard currency price; the price label is set here, and the reach
	/// text is rebuilt on each later updateState.
	/// </summary>
	internal void setReachLevel (int level, InventoryItem trainingSlot, bool possibleToUnlockNow) {
		levelToReachToUnlock = level;
		hardCurrencyTrainingSlotUnlockCost = trainingSlot.GetHardCurrencyPrice();
		unlockWithHardCurrencyLabel.text = hardCurrencyTrainingSlotUnlockCost.ToString();

		UpdateUnlockText(possibleToUnlockNow);
	}

	private void UpdateUnlockText(bool showUnlockNow) {

		// Builds the reach-level text; when the slot can be bought now, two more lines with the or
		// and unlock-now texts are added.
		reachLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_REACH_AT") + " " + LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + levelToReachToUnlock;
		if (showUnlockNow)
			reachLabel.text += "\n" + LocalizationManager.Instance.GetLocalizedString("ID_OR") + "\n" + LocalizationManager.Instance.GetLocalizedString("ID_UNLOCK_NOW");
	}

	/// <summary>
	/// Success callback of FinishTraining: it closes the benefits modal and returns the slot to
	/// ADD.
	/// </summary>
	private void closeBenefitsTrainingModal(){
		stopThinking ();

		BenefitsTrainingModal.Close (null);
		reset ();
	}

	internal void clear () {
		stopThinking ();
		reset ();
	}

	/// <summary>
	/// Confirm action of the benefits modal: it shows the loader and asks the server to finish the
	/// training.
	/// </summary>
	private void saveBenefits () {
		startThinking ();

		TrainingManager.Instance.FinishTraining (card.cyclistModel.StaticData.CyclistId, closeBenefitsTrainingModal, speedUpCallbackError);
	}

	private void saveSpeedUpBenefits () {
		TrainingManager.Instance.FinishTraining (card.cyclistModel.StaticData.CyclistId, closeBenefitsTrainingModal, speedUpCallbackError);
		reset ();
		startThinking ();
	}

	/// <summary>
	/// Looks up the cyclist's static data by id, advances the tutorial through seeBenefitsCallback,
	/// then opens the modal with saveBenefits as its confirm action.
	/// </summary>
	public void SeeBenefits(){
        SoundManager.Instance.PlaySound("MENU_SELECT");

		var data = GameDataManager.Instance.CyclistsStaticDataList.Find ((c) => {
			return c.CyclistId == card.cyclistModel.StaticData.CyclistId; } );


		var cyclist = new CyclistData ( data, null);
		BenefitsTrainingModal.setData (cyclist);
		seeBenefitsCallback ();
		BenefitsTrainingModal.confirmCallback = saveBenefits;
		ScreenManager.Instance.OpenInteractiveElement (BenefitsTrainingModal);
	}

	private void speedUpShortcut () {
		startThinking ();
		TrainingManager.Instance.SpeedUpTraining (card.cyclistModel.StaticData.CyclistId, speedUpCallback, speedUpCallbackError);
	}

	/// <summary>
	/// Local finish: swaps speed-up for benefits, marks the training finished and notifies
	/// TrainingController.
	/// </summary>
	private void finishTraining(){
		card.trainingCompleteState ();
		isFinished = true;
		speedUpButton.gameObject.SetActive (false);
		benefitsButton.gameObject.SetActive (true);
		speedUpClick = false;
		finishTrainingCallback ();
	}

	/// <summary>
	/// Makes the same swap after a server speed-up but leaves isFinished unset, so Update can still
	/// call finishTraining once the time reaches zero.
	/// </summary>
	private void speedUpCallback(){
		stopThinking ();
		speedUpButton.gameObject.SetActive (false);
		benefitsButton.gameObject.SetActive (true);
		card.trainingCompleteState ();
		FENVALINScreenManager.refreshUI ();
	}
	
	/// <summary>
	/// Hides the add and action buttons and shows the loader; stopThinking reverses each step.
	/// </summary>
	internal void startThinking () {
		thinking = true;
		loader.SetActive (true);
		addButtonView.SetActive (false);
		buttonsContainer.SetActive (false);
		if (card != null) {
			card.startThinking ();
		}
	}

	internal void stopThinking () {
		thinking = false;
		loader.SetActive (false);
		addButtonView.SetActive (true);
		buttonsContainer.SetActive (true);

		if (card != null) {
			card.stopThinking ();
		}
	}

	private void speedUpCallbackError(Exception exception){
	}

	/// <summary>
	/// With the tutorial active, the training is finished locally first. Then the cash check either
	/// opens the not-enough-cash modal or shows the loader and asks the server to speed up. The UI
	/// refreshes in both cases.
	/// </summary>
	public void SpeedUp() {
        SoundManager.Instance.PlaySound("TRAINING_SPEEDUP");

		speedUpClick = true;
		if (TutorialActive) {
			finishTraining ();
		}

		if(!TrainingManager.Instance.CanSpeedUpCyclist(card.cyclistModel.StaticData)) {
			NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
			FENVALINScreenManager.OpenInteractiveElement(NotEnoughCashModal);
		} else {
			startThinking();

			if (card != null) {
				TrainingManager.Instance.SpeedUpTraining (card.cyclistModel.StaticData.CyclistId, speedUpCallback, speedUpCallbackError);
			} else {
				speedUpCallback ();
			}
		}
		FENVALINScreenManager.refreshUI ();
	}

	/// <summary>
	/// Hides every panel, then shows the one for slotState. REACH also decides again whether this
	/// slot can be bought, which is true only for the next one to unlock.
	/// </summary>
	public void updateState() {
		panelCard.gameObject.SetActive (false);
		panelAdd.gameObject.SetActive (false);
		panelReach.gameObject.SetActive (false);
		unlockWithHardCurrencyButton.gameObject.SetActive (false);
		if (slotState == TrainingSlotState.NORMAL) {
			panelCard.gameObject.SetActive (true);
		}
		else if (slotState == TrainingSlotState.ADD) {
			panelAdd.gameObject.SetActive (true);
		}
		else if (slotState == TrainingSlotState.REACH) {
			panelReach.gameObject.SetActive (true);
			
			var currentTrainingSlotsNumber = PlayerInventory.Instance.GetTrainingSlotsNumber();
			
			var possibleToUnlockNow = currentTrainingSlotsNumber == id;
			unlockWithHardCurrencyButton.gameObject.SetActive (possibleToUnlockNow);
			UpdateUnlockText(possibleToUnlockNow);
		}

		if (card != null) {
			card.update ();
		}
	}

	internal void SetHardCurrency(int value) {
		hardCurrency.text = value.ToString();
	}

	/// <summary>
	/// Clears the training, turns NORMAL into ADD, keeps REACH as it is, and redraws.
	/// </summary>
	public void reset(){
		isFinished = false;
		currentTrainingState = null;
		if (slotState == TrainingSlotState.NORMAL) {
			slotState = TrainingSlotState.ADD;
		}

		inTraining = false;
		inTrainingComplete = false;
		updateState ();
	}

	/// <summary>
	/// The order matters: updateState shows the card panel, and stopThinking turns the buttons back
	/// on before speed-up is chosen over benefits.
	/// </summary>
	public void build(CyclistData cyclistData){
		slotState = TrainingSlotState.NORMAL;
		updateState ();

		inTraining = true;
		stopThinking ();
		benefitsButton.gameObject.SetActive (false);
		speedUpButton.gameObject.SetActive (true);

		if (card != null) {
			card.isAbleToTraining = false;
			card.training = inTraining;
			card.buildCard (cyclistData);
		}
		FENVALINScreenManager.refreshUI ();
	}

	/// <summary>
	/// The balance is checked locally before the request. On success the slot becomes ADD,
	/// ShouldRefreshUI makes TrainingController rebuild, and a hard currency sink event is logged,
	/// with the underscore removed from the currency name. A second event is logged when an in-app
	/// purchase was made recently.
	/// </summary>
	public void UnlockWithHardCurrencyClick() {
		if(PlayerInventory.Instance.HardCurrencyAmount >= hardCurrencyTrainingSlotUnlockCost) {
			BelviniaManager.Instance.ShowWaitingPopup(true);
			PlayerInventory.Instance.UpgradeTrainingSlots(
				() => { 
					slotState = TrainingSlotState.ADD;
					updateState();
					
					FENVALINScreenManager.refreshUI ();
					TrainingManager.Instance.ShouldRefreshUI = true;

					GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), hardCurrencyTrainingSlotUnlockCost, "TrainingSlot", "TrainingSlotBought"); 
					if(IAPManager.Instance.LastIAPMade30MinsAgoIngame()) {
						GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), hardCurrencyTrainingSlotUnlockCost, "AfterIAP", "TrainingSlot"); 	
					}
						
					BelviniaManager.Instance.ShowWaitingPopup(false);
				}, (ex) => {
					Debug.LogError(ex.ToString());
					BelviniaManager.Instance.ShowWaitingPopup(false);
				}
			);
		} else {
			ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
    		ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
		}
	}

	/// <summary>
	/// In NORMAL, the benefits button takes priority; a speed-up is ignored when 2 or fewer seconds
	/// remain.
	/// </summary>
	private void CardTapped () {
		if (slotState == TrainingSlotState.REACH || slotState == TrainingSlotState.ADD) {
			return;
		} else if (slotState == TrainingSlotState.NORMAL) {
			if (benefitsButton.gameObject.activeSelf) {
				SeeBenefits();
			} else if (speedUpButton.gameObject.activeSelf) {
				if (currentTrainingState.RemainingTimeInSeconds <= 2)
					return;

				SpeedUp();
			}
		}
	}
}
