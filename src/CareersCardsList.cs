/*
 * Builds a horizontally scrolling row of career step cards and wires each card to open the chosen
 * step. Build reads the career step state data from GameDataManager, sorts it by the static Order
 * and turns it into a CareerModel of step and competition models. It then creates one card per
 * step, sizes the dragged panel and scrolls the content so the second-to-last cell sits half a
 * virtual screen left of the view. A card click calls Redirect with the card's index, which
 * selects that step, loads its progress data and switches the parent ScreenManager to
 * targetScreen.
 */
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class CareersCardsList : MonoBehaviour {

	public GameObject cardPrefab;
	public RectTransform contentPanel;
	public RectTransform parentTransform;
	public AbstractScreen targetScreen;
	public DraggedPanel draggedPanel;
	private List<UnityEngine.UI.Button> redirectButtons;
	public List<CompetitionStepCardView> CareerStepsCards = new List<CompetitionStepCardView>();

	private int VIRTUAL_WIDTH;
	private int VIRTUAL_HEIGHT = 1536;
	public Models.CareerModel careerModel;
	private ScreenManager screen;
	private float aspect;
	private bool built = false;

	// Use this for initialization
	public void Build() {
		// Build runs once, so later calls can't create a second set of cards or listeners.
		if (built)
			return;
		built = true;

		// The virtual height is fixed at 1536 and the width follows the device aspect, e.g. a
		// 1920x1080 screen gives aspect ≈ 1.4222 and VIRTUAL_WIDTH = (int)(1920 × 1.4222) = 2730.
		aspect = (float) VIRTUAL_HEIGHT / Screen.height;
		VIRTUAL_WIDTH = (int) (Screen.width * aspect);

		Controller.Instance.InitCheck();
		careerModel = new Models.CareerModel();

		List<CareerStepStateData> careerList = GameDataManager.Instance.CareerStateData.CareerStepStateDataList.OrderBy(cs => cs.StaticData.Order).ToList();

		for (int i = 0; i < careerList.Count; i++) {
			CareerStepStateData currentStateData = careerList[i];
			Models.CareerStepModel currentModel = AddCareerStep(careerModel, currentStateData);
			currentModel.staticStepStateData = currentStateData;
			for (int j = 0; j < currentStateData.Pages.Count; j++) {
				CareerStepPageStateData pageStateData = careerList[i].Pages[j];
				for (int k = 0; k < pageStateData.Competitions.Count; k++) {
					CompetitionStateData competitionStateData = pageStateData.Competitions[k];
					Models.CompetitionModel competitionModel = AddCompetition(currentModel, competitionStateData);
				}
			}
		}

		HorizontalLayoutGroup layout = parentTransform.GetComponent<HorizontalLayoutGroup>();
		GameObject go = new GameObject();
		RectTransform rec = new RectTransform();
		List<Models.CareerStepModel> sortedCareerList = careerModel.carrerStepList.OrderBy(cs => cs.staticStepStateData.StaticData.Order).ToList();

		for (int i = 0; i < sortedCareerList.Count; i++) {
			go = Instantiate(cardPrefab, contentPanel.position, Quaternion.identity) as GameObject;
			go.transform.SetParent(parentTransform, false);
			Vector2 currentPos = (Vector2)go.transform.localPosition;
			rec = go.GetComponentInChildren<RectTransform>();
			currentPos.x = ((i - 1) * rec.rect.width);
			currentPos.y = 0;
			go.transform.localPosition = currentPos;
			CompetitionStepCardView cardView = go.GetComponentInChildren<CompetitionStepCardView>();
			cardView.buildCard(sortedCareerList[i]);
			// Copies of i and the step id are taken because a lambda would otherwise capture the
			// shared loop variable and see its final value.
			int captured = i;
			// The captured index refers to sortedCareerList, which matches
			// careerModel.carrerStepList used by Redirect, since both lists are sorted by the same
			// Order with the stable OrderBy.
			int capturedId = sortedCareerList[i].staticStepStateData.StaticData.CareerStepId;
			cardView.mainButton.onClick.AddListener(() => {
				Redirect(captured);
				GameAnalytics.NewDesignEvent("CareerStep_" + capturedId.ToString());
			});

			CareerStepsCards.Add(cardView);
		}
		// Redirect needs this ScreenManager, so card clicks only work after Build has run.
		screen = GetComponentInParent<ScreenManager>();
		draggedPanel.Init();
		draggedPanel.Build();
		Vector2 finalPos = (Vector2)contentPanel.localPosition;

		// The cell width is read from the last card created in the loop.
		float cellWidth = go.GetComponent<LayoutElement>().preferredWidth;
		int cellCount = draggedPanel.contents.Count;

		// Example: a 300-wide cell with 3 contents gives 300 × 9 − 300 × 3 × 2 = 900.
		float newWidth = cellWidth * 9 - (cellWidth * cellCount) * 2;
		draggedPanel.UpdateSizeContainer(newWidth);

		// This needs at least two entries in draggedPanel.contents, or the index is out of range.
		Vector2 cardPos = (Vector2)draggedPanel.contents[draggedPanel.contents.Count - 2].localPosition;
		// VIRTUAL_WIDTH / 2 is integer division, e.g. a cell at x = 600 with width 2730 gives 600
		// + 1365 = 1965.
		finalPos.x = cardPos.x + VIRTUAL_WIDTH / 2;
		contentPanel.localPosition = finalPos;
	}

	private Models.CareerStepModel AddCareerStep(Models.CareerModel career, CareerStepStateData carrerStepStateData) {
		Models.CareerStepModel carrerStep = new Models.CareerStepModel();
		carrerStep.parentModel = career;
		carrerStep.staticStepStateData = carrerStepStateData;
		career.carrerStepList.Add(carrerStep);
		return carrerStep;
	}

	private Models.CompetitionModel AddCompetition(Models.CareerStepModel careerStep, CompetitionStateData stateData) {
		Models.CompetitionModel competition = new Models.CompetitionModel();
		competition.parentModel = careerStep;
		competition.staticData = stateData.StaticData;
		competition.name = stateData.StaticData.Name;
		competition.stateData = stateData;
		// Only Variant 1 sets the type. Any other variant keeps the type field's default value.
		if (stateData.StaticData.Variant == 1)
			competition.type = Models.CompetitionModel.CompetitionType.COMPETITION;
		careerStep.competitionList.Add(competition);
		return competition;
	}

	/// <summary>
	/// id is an index into careerModel.carrerStepList, not a CareerStepId.
	/// </summary>
	public void Redirect(int id) {
		EventsScreen.EVENT_SELECTED_PAGE = 0;
		ScreenModel tempModel = new ScreenModel();
		// The step must be selected before InitInside and before GetSelectedCareerStep on the next
		// lines, which read this selection.
		Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCareerStep(careerModel.carrerStepList[id].staticStepStateData.StaticData.CareerStepId);
		Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
		// The screen changes only inside the progress callback, so nothing switches until the
		// progress data request answers.
		Singleton<FenvaLin.Player.PlayerProfile>.Instance.PlayerProgress.GetLVL2ProgressData(Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().StaticData.CareerStepId, (LVL2ProgressData) => {
			tempModel.abstractModel = careerModel.carrerStepList[id];
			tempModel.origin = id.ToString();
			screen.Change(targetScreen, tempModel);
		});
	}
}
