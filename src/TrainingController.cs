/*
 * Builds five training slots from a prefab and keeps them in step with TrainingManager. Start
 * creates the slots and wires each one's buttons and callbacks to its index. It marks each slot
 * open or locked by the unlocked slot count and sets its unlock level, then calls updateSlots to
 * place the current trainings. Update calls updateSlots again whenever TrainingManager raises
 * ShouldRefreshUI. setCyclistToTraining shows a slot as busy and asks TrainingManager to train;
 * the success callback advances the tutorial and rebuilds the slots.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement;
using FenvaLin.Player;

public class TrainingController : MonoBehaviour {
	public GameObject TrainingSlotPrefab;
	public TeamManagmentScreen teamManagmentScreen;
	public GameObject slotsPanel;
	private List<TrainingSlot> slotsList;
	private int currentSlotId;
	private CyclistData currentSelectedCyclist;
	
	internal TutorialMainScreenController Tutorial;
	/// <summary>
	/// Set by finishTraining and cleared by speedTraining; while the tutorial is active it blocks
	/// another finish until the delayed speedTraining has run.
	/// </summary>
	private bool invokingFinish;

	void Start () {

		slotsList = new List<TrainingSlot> ();
		// The count of 5 is fixed, so the training slot item list read below needs at least 5
		// entries.
		for (int i = 0; i < 5; i++) {
			GameObject temp = Instantiate (TrainingSlotPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			temp.transform.SetParent (slotsPanel.transform);
			temp.transform.localScale = Vector3.one;
			temp.transform.localPosition = Vector3.zero;
			slotsList.Add (temp.GetComponent<TrainingSlot> ());
		}

		TrainingManager.Instance.LoadTrainingStaticData(null);
		Controller.Instance.InitCheck ();

		TrainingState[] currentTrainings = TrainingManager.Instance.GetCurrentTrainings();
		List<InventoryItem> staticTrainingSlotsItems = ItemDatabase.Instance.GetTrainingSlotsList();
		int unlockedTrainingSlotsNumber = PlayerInventory.Instance.GetTrainingSlotsNumber();

		for (int i = 0; i < slotsList.Count; i++) {

			// A copy for each pass, so every listener keeps its own slot index rather than the
			// loop's final value.
			int captured = i;

			slotsList [i].id = i;

			slotsList[i].addButton.onClick.AddListener(() => {
				SoundManager.Instance.PlaySound("MENU_SELECT");
				slotClickCallback(captured);
			});

			slotsList[i].reachButton.onClick.AddListener(() => {
				reachCallback(captured);
			});

            slotsList[i].trainingButton.onClick.AddListener( () => {
                SoundManager.Instance.PlaySound("MENU_SELECT");
                trainingCallback(captured);
            });

			slotsList [i].speedCallback = speedTraining;
			slotsList [i].seeBenefitsCallback = seeBenefitsCallback;
			slotsList [i].finishTrainingCallback = finishTraining;
			// Tutorial is read here, so it must be assigned before Start runs.
			slotsList [i].TutorialActive = Tutorial.TutorialActive;
			
			// For example, with 2 slots unlocked, slots 0 and 1 become ADD and slots 2 to 4 become
			// REACH.
			if(unlockedTrainingSlotsNumber > i) {
				slotsList [i].slotState = TrainingSlot.TrainingSlotState.ADD;
			} else {
				slotsList [i].slotState = TrainingSlot.TrainingSlotState.REACH;
			}
			
			// Asks for the level required for i + 1 slots and adds one. The last argument is true
			// only for the next locked slot, for example index 2 when 2 are unlocked.
			int levelRequired = GameDataManager.Instance.LevelStaticData.GetLevelRequiredForTrainingSlots(i + 1) + 1;
			slotsList [i].setReachLevel (levelRequired, staticTrainingSlotsItems[i], unlockedTrainingSlotsNumber == i);

		}

		updateSlots ();
		invokingFinish = false;
	}

	/// <summary>
	/// On the first enable, Start hasn't run and the list is null; later enables refresh every
	/// slot.
	/// </summary>
	void OnEnable(){
		if (slotsList != null) {
			for (int i = 0; i < slotsList.Count; i++) {
				slotsList [i].updateState ();
			}
		}
	}

	void Update(){
		if (TrainingManager.Instance.ShouldRefreshUI) {
			// The flag is cleared before the rebuild, so one request causes one rebuild.
			TrainingManager.Instance.ShouldRefreshUI = false;

			updateSlots ();
		}
	}

	private void reachCallback(int id){

	}

	private void trainingCallback(int id){

	}

	private void slotClickCallback(int id){
		// Clicks are ignored while the slot waits for a server reply.
		if (slotsList [id].thinking)
			return;
		
		if (Tutorial != null) {
			Tutorial.Next ();
		}

		teamManagmentScreen.AddCardOnSlot (slotsList [id]);
	}

	public void updateSlots(){

		// Every slot is cleared first, which turns NORMAL slots back into ADD; then only the slots
		// with a current training are rebuilt.
		for (int i = 0; i < slotsList.Count; i++) {
			slotsList [i].updateState ();
			slotsList[i].clear ();
		}

		TrainingState[] trainingList = TrainingManager.Instance.GetCurrentTrainings ();

		for (int i = 0; i < trainingList.Length; i++) {
			var cyclist = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == trainingList[i].CyclistId);
			// The training's Slot value indexes the list directly, so it must be from 0 to 4.
			slotsList[trainingList[i].Slot].SetHardCurrency(trainingList[i].CurrentSpeedUpPrice);
			slotsList [trainingList [i].Slot].build(new CyclistData(cyclist, null));
			slotsList[trainingList[i].Slot].currentTrainingState = trainingList[i];
		}
	}

	internal void seeBenefitsCallback () {
		if (Tutorial != null) {
			Tutorial.Next ();
		}
	}

	internal void speedTraining () {
		invokingFinish = false;
		if (Tutorial != null) {
			Tutorial.Next ();
		}
	}

	internal void finishTraining () {

		// While the tutorial is active, a second finish is ignored until the pending one has run
		// speedTraining.
		if (Tutorial.TutorialActive && invokingFinish) {
			return;
		}

		invokingFinish = true;

		if (Tutorial != null) {
			Tutorial.Next ();
		}
		// One second later, speedTraining clears invokingFinish and advances the tutorial again.
		Invoke ("speedTraining", 1f);
	}

	internal void setCyclistToTraining (CyclistData currentCyclist, int id) {
		this.currentSelectedCyclist = currentCyclist;
		currentSlotId = id;

		slotsList [id].startThinking ();

		// The slot stays busy until addCyclistOnSlot rebuilds the slots, because updateSlots calls
		// clear, which stops the busy state.
		TrainingManager.Instance.TrainCyclist(currentCyclist.StaticData, currentSlotId, addCyclistOnSlot);
	}

	private void addCyclistOnSlot () {
		if (Tutorial != null) {
			Tutorial.Next ();
		}

		updateSlots();
	}
}
