/*
 * Drives the pre-race loading screen. Update polls each frame until the game data manager has a
 * selected career step, then calls Build and starts the music. After that it copies
 * GameplayController's starting progress onto the load bar, whose x scale is the fraction loaded.
 * Build chooses the competition and stage from the career state, from fixed tutorial ids or from
 * multiplayer data, then loads images, fills the objective slots and sums the stage's sprint and
 * mountain points. When a multiplayer game has started, Build spawns a separate loader prefab and
 * hides this screen instead. RedirectToGame fades the screen out and starts or resumes gameplay.
 */
using FenvaLin.Localization;
using DG.Tweening;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class GameLoaderScreen : AbstractScreen {
	//Text
	public TextMeshProUGUI LabelTitle;
	public TextMeshProUGUI LabelStartCity;
	public TextMeshProUGUI LabelArrivalCity;
	public TextMeshProUGUI LabelSprintPoints;
	public TextMeshProUGUI LabelMouintainPoints;
	public TextMeshProUGUI LabelLoader;

	//Visual Elements
	public List<SingleObjectiveController> ObjectivesList;
	public CompetitionThumbView CompetitionThumb;
	public Image ImageStageLogo;
	public Image ImageStageCover;

	//Loader
	public bool Force;
	public RectTransform LoadBar;
	public Button StartButton;

	/// <summary>
	/// Set at the top of Build. It stops Build from running twice and turns on the per-frame loader
	/// updates in Update.
	/// </summary>
	private bool initialized = false;

	public CanvasGroup CanvasGroup;

	public GameObject WeeklyEventLoaderPrefab;

	public Image ImageMountainPoints;
	public Color MountainPointsColor;
	public TutorialMainScreenController Tutorial;

	/// <summary>
	/// Set by UpdateLoader once progress reaches 1, so Update stops replacing the start label with
	/// loading text.
	/// </summary>
	private bool loadingFinished = false;

	private void OnDestroy() {
		ImageStageCover = null;
		ImageStageLogo = null;
	}

	private void Update() {
		// Build is called only once every link down to the selected career step exists, because
		// Build dereferences that chain. Build then sets initialized, so this branch and its music
		// call run only once.
		if(!initialized && Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.CareerStateData != null && Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep() != null)  {
			Build();
			Singleton<SoundManager>.Instance.PlayMusic("PREGAMEPLAY_MUSIC");
		}
		if(initialized) {
			// Progress is pushed every frame. The IsEverythingLoaded check below then forces a
			// full bar, which also enables the start button.
			UpdateLoader(GameplayController.Instance.GetStartingProgress());

			if(!loadingFinished) {
				// Picks between two loading texts, depending on whether scene preparation has
				// started.
				LabelLoader.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(GameplayController.Instance.ScenePreparationStarted ? "ID_LOADING" : "ID_LOADING_STEP_ASSET_BUNDLES");
			}

			if(GameplayController.Instance.IsEverythingLoaded()) {
				UpdateLoader(1f);
			}
		}
	}


	public override void Build() {
		if(initialized) {
			return;
		}
		LabelLoader.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");

		// Set before the multiplayer early return, so any later call to Build returns at once in
		// every mode.
		initialized = true;
		Singleton<SoundManager>.Instance.LoadSounds("Gameplay");
		base.Build();
		//------------ Manage Hot Seat ------------
		if(Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted) {
			// Multiplayer path: spawns the separate loader and deactivates this object, which
			// skips all the career setup below and also stops Update.
			GameObject _gloader = GameObject.Instantiate(WeeklyEventLoaderPrefab);
			_gloader.transform.localScale = Vector3.one;
			base.gameObject.SetActive(false);
			return;
		}
		//------------ Manage Career ------------
		StartButton.enabled = false;
		// The bar starts at zero width and the start button stays disabled until UpdateLoader
		// receives 1.
		LoadBar.localScale = new Vector3(0f, 1f, 1f);
		//------------ Force select if play from gameplay ------------
		if(Force) {
			Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCareerStep(1);
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().SetSelectedPage(1);
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().SetSelectedCompetition(1);
			UpdateLoader(1f);
		}
		bool _isMultiplayer = GameplayController.Instance.IsMultiplayer;
		// The loader tutorial shows only once: the static flag is cleared after activation, so
		// later loads destroy the tutorial object instead. It is also skipped in multiplayer.
		if(Tutorial != null && TutorialController.LOADER_TUTORIAL && !_isMultiplayer) {
			Tutorial.gameObject.SetActive(true);
			Tutorial.ActiveTutorial();
			Tutorial.Next();
			TutorialController.LOADER_TUTORIAL = false;
		} else if(Tutorial != null) {
			GameObject.Destroy(Tutorial.gameObject);
		}
		CompetitionStateData _selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
		//------------ Check Tutorial ------------
		if(GameplayController.Instance.IsTutorial) {
			// Tutorial mode replaces the selection with career step 1, page 102, competition 102.
			// Each Find result is dereferenced, so all three must exist in the career state.
			_selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.CareerStepStateDataList.Find((CareerStepStateData c) => {
				return c.StaticData.CareerStepId == 1;
			}).Pages.Find((CareerStepPageStateData p) => {
				return p.StaticData.PageId == 102;
			}).Competitions.Find((CompetitionStateData c) => {
				return c.StaticData.CompetitionId == 102;
			});
		}
		//------------ Set Information about etape ------------
		EtapeData _selectedEtape = GameplayController.Instance.IsTutorial ? _selectedCompetition.EtapesDataList[0] : _selectedCompetition.EtapesDataList[_selectedCompetition.CurrentEtapeNumber - 1];

		//ETAPE DATA SEZIONE MULTIPLAYER

		if(_isMultiplayer) {
			_selectedEtape = GameplayController.Instance.GetCorrectEtapeData();
		}

		string logoImage = _selectedCompetition.StaticData.LogoImageName;
		string logoBundle = _selectedCompetition.StaticData.LogoImageAssetBundle;
		string imageBundle = _selectedCompetition.StaticData.ImageBundleName;
		string imageName = _selectedCompetition.StaticData.ImageName;
		//------------ Image Name ------------
		if(imageName == null || imageName == string.Empty) {

			imageName = _selectedEtape.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN ? "img_mountain" : "img_flat";
		}
		//------------ Override to localisation ------------
		if(_isMultiplayer) {
			logoImage = null;
			logoBundle = null;
			imageBundle = "maps-default-gfx";
			imageName = Singleton<GameDataManager>.Instance.MultiplayerStateData.LeftStageStarted ? "img_mountain" : "img_flat";
		}
		//------------ Load UI Information ------------
		ImageStageLogo.gameObject.SetActive(true);
		if(logoImage != null && logoImage != string.Empty) {
			SpriteLoader.LoadSprite(ImageStageLogo, logoBundle, logoImage);
		}
		else {
			ImageStageLogo.gameObject.SetActive(false);
		}

		SpriteLoader.LoadSprite(ImageStageCover, imageBundle, imageName);

		ImageMountainPoints.color = MountainPointsColor;

		//------------ Check Tutorial ------------
		if(Tutorial != null && Tutorial.TutorialActive) {
			List<CompetitionObjectivesSingleData> _tutorialObjectives = getTutorialObjectives();
			for(int i = 0; i < _tutorialObjectives.Count; i++) {
				ObjectivesList[i].gameObject.SetActive(true);
				ObjectivesList[i].drawObjective(_tutorialObjectives[i], _selectedCompetition.StaticData.Type);
			}
		} else {
			// Outside the tutorial, all slots are hidden first. Then min(objective count, slot
			// count) slots are filled. Multiplayer leaves every slot hidden.
			foreach(SingleObjectiveController socEle in ObjectivesList)
				socEle.gameObject.SetActive(false);
			if(!_isMultiplayer) {
				List<CompetitionObjectivesSingleData> _objectives = _selectedCompetition.Objectives.GetCurrentObjectives();
				for(int i = 0; i < _objectives.Count && i < ObjectivesList.Count; i++) {
					ObjectivesList[i].gameObject.SetActive(true);
					ObjectivesList[i].drawObjective(_objectives[i], _selectedCompetition.StaticData.Type);
				}
			}
		}

		LabelTitle.text = _selectedCompetition.StaticData.Name;
		LabelStartCity.text = _selectedEtape.StaticData.StartCity;
		LabelArrivalCity.text = _selectedEtape.StaticData.EndCity;

		if(_isMultiplayer) {
			LabelStartCity.gameObject.SetActive(false);
			LabelArrivalCity.gameObject.SetActive(false);
		}

		// Points are summed over every gate except NONE gates. Multiplayer passes competition type
		// 0 instead of the competition's raw type.
		int _sprintPoint = 0;
		int _mountPoint = 0;
		int _competitionType = _selectedCompetition.StaticData.TypeRawValue;
		if(_isMultiplayer) {
			_competitionType = 0;
		}

		float _endOfStage = _selectedEtape.StaticData.LastGateStaticData.TilePosition;
		for(int h = 0; h < _selectedEtape.StaticData.EtapeGatesStaticData.Length; h++) {
			EtapeGateStaticData _gate = _selectedEtape.StaticData.EtapeGatesStaticData[h];
			if(_gate.Type == EtapeGateType.NONE) {
				continue;
			}

			_mountPoint += StatisticsHelper.MountainPointForGate(_selectedEtape.StaticData, _gate, -1, _competitionType);
			_sprintPoint += StatisticsHelper.SprintPointForGate(_selectedEtape.StaticData, _gate, -1, _competitionType);
		}

		LabelSprintPoints.text = _sprintPoint.ToString();
		LabelMouintainPoints.text = _mountPoint.ToString();

		// Runs in every mode. In multiplayer the thumb is hidden right after.
		CompetitionThumb.SetNumberOfEtapes(_selectedEtape.StaticData.SubType, -1);

		// Multiplayer fills the point labels and then hides them along with the thumb.
		if(_isMultiplayer) {
			LabelSprintPoints.gameObject.SetActive(false);
			LabelMouintainPoints.gameObject.SetActive(false);
			CompetitionThumb.gameObject.SetActive(false);
		}

	}

	/// <summary>
	/// Builds three tutorial objectives, each at 0 of a target of 1, in the order the slots show
	/// them.
	/// </summary>
	private List<CompetitionObjectivesSingleData> getTutorialObjectives() {
		var _objectives = new List<CompetitionObjectivesSingleData>();
		var _frsObj = new CompetitionObjectivesSingleData();
		_frsObj.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_1;
		_frsObj.CurrentValue = 0;
		_frsObj.TargetValue = 1;
		var _sndObj = new CompetitionObjectivesSingleData();
		_sndObj.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_2;
		_sndObj.CurrentValue = 0;
		_sndObj.TargetValue = 1;
		var _trdObj = new CompetitionObjectivesSingleData();
		_trdObj.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_3;
		_trdObj.CurrentValue = 0;
		_trdObj.TargetValue = 1;
		_objectives.Add(_frsObj);
		_objectives.Add(_sndObj);
		_objectives.Add(_trdObj);
		return _objectives;
	}

	//Percent 0 - 1
	public void UpdateLoader(float percent) {
		// Only the x scale changes. A value of 1 or more enables start, sets the start label and
		// marks loading finished. Lower values never disable the button again.
		LoadBar.localScale = new Vector3(percent, 1f, 1f);
		if(percent >= 1f) {
			StartButton.enabled = true;
			LabelLoader.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_START");
			loadingFinished = true;
		}
	}

	public void RedirectToGame() {
		// Moves the tutorial to its next step and clears the flag so it won't show on later loads.
		if(Tutorial != null && Tutorial.TutorialActive) {
			Tutorial.Next();
			TutorialController.LOADER_TUTORIAL = false;
		}

		// SetUpdate(true) makes the half-second fade ignore Time.timeScale. The object is
		// deactivated when the fade completes.
		CanvasGroup.DOFade(0f, 0.5f).SetUpdate(true).OnComplete(() => {
			gameObject.SetActive(false);
		});

		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

		GameplayUI.Instance.ShowGameplayUI(true);
		GameplayController.Instance.Pause(false);
		// The first call starts the game; later calls only unpause it.
		if(!GameplayController.Instance.Started) {
			GameplayController.Instance.StartGame();
		}
	}
}
