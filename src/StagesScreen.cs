/*
 * Runs the stage screen for the competition currently selected in GameDataManager: a paged panel
 * (draggedPanel) holds fixed starter pages followed by one page per stage and per rest day, with a
 * row of bottom buttons for jumping between pages. TransitionIn rebuilds everything on each entry.
 * Before the competition starts, the player moves through the starter pages with the next/prev
 * buttons and the tabs, and confirms a team through ConfirmTeamModal. After that, changeBehaviour
 * switches to free dragging and the bottom-button bar. Team controllers call back into
 * toggleReplacement and updateAlloweds, which mark cyclists outside the allowed league categories.
 * toGame checks energy and tickets before either simulating a time trial or loading gameplay.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using FenvaLin;

public class StagesScreen : AbstractScreen
{
    /// <summary>
    /// Paged container. Its current page index drives the tabs, the highlighted bottom button and
    /// the next/prev logic.
    /// </summary>
    public DraggedPanel draggedPanel;
    public GameObject stageContentPrefab;
    public GameObject infoPanel;
    /// <summary>
    /// Tracks whether BikeContainer sits at index 1 of starterContents. Tutorial entry removes
    /// index 1 and clears this flag, so the next normal entry inserts the bike page again.
    /// </summary>
    public bool hasBike = true;
    public GameObject bikeManagement;
    public GameObject teamManagment;

    /// <summary>
    /// When set, Awake overrides the career selection with a fixed step, page and competition
    /// before the screen is used.
    /// </summary>
    public bool forceEntry = false;

    public TeamController teamController;

    /// <summary>
    /// Static, so the value is shared across instances. TransitionIn only jumps the panel to it
    /// when it is zero or less.
    /// </summary>
    static public int CURRENT_STAGE_HIGHLIGHTED = 0;

    public GameObject bronze1;
    public GameObject silver1;
    public GameObject gold1;

    public GameObject bronze2;
    public GameObject silver2;
    public GameObject gold2;

    CompetitionStateData currentCompetitionModel;
    public ObjectivesController objectivesController;

    // DATA
    CompetitionStateData competitionModel;
    /// <summary>
    /// Stage pages in build order, so index i is stage i. confirmRestDay and completeGoTo index
    /// into it directly.
    /// </summary>
    List<StageContainerController> stageContainerList;
    /// <summary>
    /// Breadcrumb tabs for the starter pages; updateTabs sets their states from the panel's current
    /// page.
    /// </summary>
    public List<TwoStatesButton> tabsList;
    public Button nextButton;
    public Button prevButton;

    // private
    private ConfirmTeamModalController _ConfirmTeamModal;
    /// <summary>
    /// Looked up from ModalManager on first access and cached. While ModalManager.Instance is null
    /// it returns null and retries on the next access.
    /// </summary>
    private ConfirmTeamModalController ConfirmTeamModal {
        get {
            if (_ConfirmTeamModal == null &&
                ModalManager.Instance != null) {
                _ConfirmTeamModal = ModalManager.Instance.GetModal<ConfirmTeamModalController>("ConfirmTeamModal");
            }
            return _ConfirmTeamModal;
        }
    }
    private EnergyAlertModalController _EnergyAlertModal;
    /// <summary>
    /// Same lazy lookup-and-cache pattern as ConfirmTeamModal, keyed "EnergyAlertModal".
    /// </summary>
    private EnergyAlertModalController EnergyAlertModal {
        get {
            if (_EnergyAlertModal == null &&
                ModalManager.Instance != null) {
                _EnergyAlertModal = ModalManager.Instance.GetModal<EnergyAlertModalController>("EnergyAlertModal");
            }
            return _EnergyAlertModal;
        }
    }

    private NotEnoughStaminaModalController _NotEnoughStaminaModal;
    /// <summary>
    /// Same lazy lookup-and-cache pattern, keyed "NotEnoughStaminaModal".
    /// </summary>
    private NotEnoughStaminaModalController NotEnoughStaminaModal {
        get {
            if (_NotEnoughStaminaModal == null &&
                ModalManager.Instance != null) {
                _NotEnoughStaminaModal = ModalManager.Instance.GetModal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            }
            return _NotEnoughStaminaModal;
        }
    }

    public GameObject stageButtonsPrefab;
    public RectTransform controllersContainer;
    /// <summary>
    /// Each button jumps to the panel page whose index equals its position in this list. A button
    /// only lands on its own page when buttons are added in page order.
    /// </summary>
    public List<StageButtonController> bottomButtonsList;

    public ScrollRect BottomButtonsScrollRect;
    public GameObject BottomButtonsContainer;
    public ReplacementController replacementController;

    public GameObject tabsContainer;
    /// <summary>
    /// Allowed league categories, taken from the competition page's static data on each
    /// TransitionIn. Used to mark cards as not allowed and to validate the team in goToNext.
    /// </summary>
    public List<LeagueCategory> accepted;

    public RankingController rankingController;
    public RectTransform rankingContainer;
    public PageView TeamPageController;

    public EnergyFillController EnergyFillController;

    public GameObject LeaveCompetitionContainer;

    private void Awake() {
        if(forceEntry){
            Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCareerStep(2);
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().SetSelectedPage(202);
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().SetSelectedCompetition(202);
        }
    }

    public GameObject PrefabRestDays;
    /// <summary>
    /// Set by toggleReplacement. While true, the back action leaves replacement mode instead of
    /// leaving the screen.
    /// </summary>
    public bool InReplace = false;
    private TeamController currentTeamController;

    /// <summary>
    /// Back handling runs in priority order: leave replacement mode first, then close the morale
    /// screen. Only when neither applies are the bottom controls and arrows hidden and the base
    /// navigation used.
    /// </summary>
    public override AbstractScreen CustomPrevScreen()
    {
        if(InReplace){
            currentTeamController.ToTeamManagment(false);
            return this;
        }
        if(this.EnergyFillController.ShowingMoraleScreen){
            this.EnergyFillController.CloseMoraleAssigmentScreen(false);
            return this;
        }
        controllersContainer.gameObject.SetActive(false);
        prevButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(false);
        return base.CustomPrevScreen();
    }

	/// <summary>
	/// Installed as changeEnvironmentCallback on the main team controller and on each rest day's
	/// team controller. It refreshes energy cards, replaced cyclists and rest day points, then
	/// shows either the replacement layout or the team layout.
	/// </summary>
	public void toggleReplacement(TeamController _currentTeamController)
	{
        currentTeamController = _currentTeamController;
        this.EnergyFillController.UpdateCards();
        if(replacementController != null && competitionModel != null)
            replacementController.UpdateReplaceds(competitionModel.GetReplacedCyclistsIds());
        updateRestDaysPoints();
		if(currentTeamController.inReplace){
			controllersContainer.gameObject.SetActive(false);
			toReplace();
			InReplace = true;
		} else {
			toTeam();
			InReplace = false;
		}
        Invoke("updateAlloweds", 0.55f);
        updateAlloweds();
		// The replacement controller is pointed at whichever team controller fired this callback,
		// so replacements apply to that team view.
		replacementController.teamController = currentTeamController;
	}

	public override void Build()
	{
		base.Build();
        // Wires the team controller so view switches and team-set changes come back to this
        // screen.
        teamController.changeEnvironmentCallback = toggleReplacement;
        teamController.changeTeamSetCallback = updateAlloweds;
        stageContainerList = new List<StageContainerController>();
	}

	/// <summary>
	/// Hides all six medal objects and clears the three filter flags before enabling the ones for
	/// each listed category. Index 0 is gold, 1 silver, 2 bronze. Example: {BRONZE, GOLD} shows
	/// bronze1/2 and gold1/2 and leaves filtersMarked as [true, false, true]. ANY enables nothing.
	/// </summary>
	public void setAccepteds(List<LeagueCategory> list){
        bronze1.SetActive(false);
        bronze2.SetActive(false);
        silver1.SetActive(false);
        silver2.SetActive(false);
        gold2.SetActive(false);
        gold1.SetActive(false);

        replacementController.filtersMarked[0] = false;
        replacementController.filtersMarked[1] = false;
        replacementController.filtersMarked[2] = false;

		foreach(LeagueCategory li in list){
			switch (li){
				case LeagueCategory.ANY:
				break;
				
				case LeagueCategory.BRONZE:
                    bronze1.SetActive(true);
                    bronze2.SetActive(true);
                    replacementController.filtersMarked[2] = true;
				break;
				
				case LeagueCategory.SILVER:
                    silver1.SetActive(true);
                    silver2.SetActive(true);
                    replacementController.filtersMarked[1] = true;
				break;
				
				case LeagueCategory.GOLD:
                    gold1.SetActive(true);
                    gold2.SetActive(true);
                    replacementController.filtersMarked[0] = true;
				break;
				
				default:
				break;
			}
		}
	}

    public void OpenStaminaModal()
    {
        print(NotEnoughStaminaModal);
        NotEnoughStaminaModal.SetModalType(NotEnoughStaminaModalController.EnergyModalType.STAMINA);
        // The confirm action does nothing; the modal is informational here.
        NotEnoughStaminaModal.confirmCallback =()=> {};
        screenManager.OpenInteractiveElement(NotEnoughStaminaModal);
    }

    /// <summary>
    /// Set when the energy alert is dismissed, so toGame shows that alert at most once per
    /// TransitionIn, which resets it.
    /// </summary>
    bool energyAlertClose = false;
    // REDIRECTING METHODS
    public void toGame(int id)
    {
        // While unspent energy points remain and some cyclist is below full energy, the alert
        // interrupts the start. Confirming it moves to the energy page; closing it lets the next
        // call through.
        if(competitionModel.EnergyPointsAvailable > 0 &&
           competitionModel.IsAnyCyclistNotFullEnergy() &&
           !energyAlertClose) {
            EnergyAlertModal.closeCallback = EnergyCloseCallback;
            EnergyAlertModal.confirmCallback = RedirectToEnergyFill;
            EnergyAlertModal.SetAvaliablePloints(competitionModel.EnergyPointsAvailable);
            screenManager.OpenInteractiveElement(EnergyAlertModal);
            return;
        }

        Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted = false;
        int _id = id;

        CompetitionStateData loadedCStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
        EtapeData etapeData = (_id >= 1 && _id <= loadedCStateData.EtapesDataList.Count) ? loadedCStateData.EtapesDataList[_id - 1] : null;
        long etapeId = (etapeData != null) ? etapeData.StaticData.EtapeId : -1;

        // SelectedEtapeId is only overwritten for a valid positive id, so a bad id keeps the
        // previous selection.
        if (etapeId > 0) {
            loadedCStateData.SelectedEtapeId = etapeId;
        }

        if (etapeData != null)
        {	
            // Time trials and team time trials are not played. Results are simulated into the
            // competition and the main menu reloads with a redirect back to this screen. This
            // happens before the ticket check, so no ticket is used.
            if (etapeData.StaticData.Type == EtapeType.ETAPE_TIME_TRIAL || etapeData.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL)
            {
                RankingsHelpers.SimulateTimeTrial(loadedCStateData, etapeData, etapeData.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL);
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.STAGE;
                SceneRedirector.LoadScene("MainMenu", "menu-scene");
                return;
            }
        }

        if(Tutorial != null && Tutorial.TutorialActive){
            Tutorial.Next();
            Tutorial.Next();
        }
        
        // With zero or fewer tickets the stamina modal opens and the scene stays.
        if (Singleton<GameDataManager>.Instance.PlayerStateData.TourTickets <= 0)
        {
            OpenStaminaModal();
            return;
        }
        
        Singleton<GameDataManager>.Instance.PlayerStateData.ConsumeTourTicket();

        if (etapeId > 0)
        {
            SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
        }
        else
        {
            Debug.LogError("StagesScreen::toGame - wrong etape id - id: " + id + ", selectedCompetitionId: " + loadedCStateData.StaticData.CompetitionId + ", competition etapes count: " +
                (loadedCStateData.EtapesDataList != null ? loadedCStateData.EtapesDataList.Count.ToString() : "NULL"));
        }
    }

    /// <summary>
    /// Confirm action of the energy alert; it moves the panel to page index 3.
    /// </summary>
    private void RedirectToEnergyFill() {
        draggedPanel.GoTo(3,0,false);
    }

    private void EnergyCloseCallback() {
        energyAlertClose = true;
    }

    #region TUTORIAL

    public TutorialMainScreenController Tutorial;

    /// <summary>
    /// Registered as Tutorial.TriggerCallback during tutorial entry. Step 1 reveals the next button
    /// and step 2 hides it again.
    /// </summary>
    private void TutorialTriggerCallback() {
        print(Tutorial.CurrentStep);
        switch (Tutorial.CurrentStep)
        {
        case 1:
            nextButton.gameObject.SetActive(true);
            break;
        case 2:
            nextButton.gameObject.SetActive(false);
            break;
        default:
            break;
        }
    }
    #endregion

    /// <summary>
    /// Clears dynamic pages and resets the panel so the next TransitionIn starts from an empty
    /// panel.
    /// </summary>
    public override void endTransitionOut() {
        if(Tutorial != null && Tutorial.TutorialActive){
            Tutorial.Next();
        }

        controllersContainer.gameObject.SetActive(false);
        draggedPanel.DestroyContents();
        draggedPanel.Reset(-1);
        Disable();
        base.endTransitionOut();
    }
    
    /// <summary>
    /// Hides the arrows and returns the team controller to team management before the base
    /// transition runs.
    /// </summary>
    public override void TransitionOut (UIManager.IInteractiveElement _nextScreen)
    {
        prevButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(false);

        if(Tutorial != null && Tutorial.TutorialActive){
            Tutorial.Next();
        }

        teamController.ToTeamManagment(true);
        base.TransitionOut (_nextScreen);
    }

	/// <summary>
	/// Hides every navigation control so only the replacement UI is reachable.
	/// </summary>
	public void toReplace(){
        controllersContainer.gameObject.SetActive(false);
        tabsContainer.SetActive(false);
        prevButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(false);
	}
	/// <summary>
	/// Before start (breadcrumbsActives) it restores the tabs and arrows, subject to the tutorial
	/// flags. After changeBehaviour it restores the bottom-button bar instead.
	/// </summary>
	public void toTeam(){
        updateAlloweds();

        if(breadcrumbsActives) {
            if((!TutorialController.OBJECTIVE_TUTORIAL))
                tabsContainer.SetActive(true);

            if((!TutorialController.STAGE_TUTORIAL))
                prevButton.gameObject.SetActive(true);
            else if(Tutorial != null && Tutorial.TutorialActive){
                print("NEXT");
            }
            nextButton.gameObject.SetActive(true);
        }else{
            controllersContainer.gameObject.SetActive(true);
        }
	}

    public RectTransform BikeContainer;
    /// <summary>
    /// Rebuilds the whole screen from the selected competition: starter pages, bottom buttons, one
    /// page per stage and rest day, and navigation listeners. Then it picks the before-start or
    /// in-progress layout.
    /// </summary>
    public override void TransitionIn () {

        if(TutorialController.STAGE_TUTORIAL || TutorialController.OBJECTIVE_TUTORIAL){
            Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
        }

        competitionModel = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        Enable();
        draggedPanel.DestroyContents();

        if(bottomButtonsList != null){
            foreach(StageButtonController scb in bottomButtonsList){
                Destroy(scb.gameObject);
            }
        }
        
        stageContainerList= new List<StageContainerController>();
        bottomButtonsList = new List<StageButtonController>();
        RestDays = new List<RestDaysController>();
        objectivesController.setStateData(competitionModel);


        // True once play has moved past the first stage. Example: CurrentEtapeNumber 3 adds the
        // ranking page and its button.
        bool startingChampionship = competitionModel.CurrentEtapeNumber > 1;
        bool beforeStart = false;

        // True when this competition is not the season's current one. The leave container and the
        // next button are then hidden, so it can only be viewed.
        bool isNotPlaying = !(this.competitionModel.StaticData.CompetitionId == Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        LeaveCompetitionContainer.SetActive(!isNotPlaying);

        // ALLOWED RIDER TABS
        accepted = this.competitionModel.PageReference.StaticData.AllowedRiders;
        setAccepteds(accepted);

        // In tutorials the bike page at index 1 is removed. hasBike is cleared so a later normal
        // entry inserts it back at index 1.
        if(TutorialController.STAGE_TUTORIAL || TutorialController.OBJECTIVE_TUTORIAL){
            beforeStart = true;
            draggedPanel.starterContents.RemoveAt(1);
            hasBike = false;
            Tutorial.TriggerCallback = TutorialTriggerCallback;
        }else{
            if(!hasBike){
                draggedPanel.starterContents.Insert(1,BikeContainer); // add bike screen
                hasBike = true;
            }
            beforeStart = !competitionModel.IsInProgress;
        }

        // Removes pages inserted into starterContents on the previous entry, currently the ranking
        // page at index 1, so starterContents does not grow with each visit. The count check skips
        // indices that no longer exist.
        if(toRemoveAfter != null)
            foreach(int j in toRemoveAfter){
                if(draggedPanel.starterContents != null && draggedPanel.starterContents.Count > j)
                    draggedPanel.starterContents.RemoveAt(j);
            }

        toRemoveAfter = new List<int>();

		// BOTTOM BUTTONS
		addButton(0).SetBackType(
            competitionModel.Objectives.IsThereAnythingToClaim() ? 2 : 0,
            0); // PRIZES

        // TEAM

        teamController.ShowTeamSets();

        // In progress: the team page shows its second view, the energy fill is built, and the
        // ranking page is added only after the first stage.
        if(!beforeStart){
            TeamPageController.GoTo(1);
            EnergyFillController.Build();

            if(startingChampionship && rankingContainer != null) {
                rankingContainer.gameObject.SetActive(true);
                draggedPanel.starterContents.Insert(1,rankingContainer);
                toRemoveAfter.Add(1);
                addButton(3);
            }
        } else {
            // Before start: team-set listeners are unblocked, the first team view is shown, the
            // ranking is hidden and breadcrumb navigation is enabled.
            teamController.blockListeners = false;
            TeamPageController.GoTo(0);

            if(rankingContainer != null)
                rankingContainer.gameObject.SetActive(false);

            breadcrumbsActives = true;
        }
        
        addButton(2).SetBackType(
            Singleton<GameDataManager>.Instance.BikeStaticData.CanBeUpgraded(Singleton<GameDataManager>.Instance.PlayerStateData.BikeData) ? 2 : 0,
            2); // BIKE MANAGMENT

        // ENERGY
        addButton(1).SetBackType(
            (competitionModel.EnergyPointsAvailable > 0 && competitionModel.IsAnyCyclistNotFullEnergy()) ? 2 : 0,
            1);
        energyAlertClose = false;

        // STAGES CONTENT
        draggedPanel.DestroyContents();
        draggedPanel.Init();
        controllersContainer.gameObject.SetActive(false);

        bool _locked = false;
        bool _completed = false;
        // Stage state follows CurrentEtapeNumber. Example with 5 stages and CurrentEtapeNumber 3:
        // indices 0–1 completed (button state 0), index 2 playable (state 1), indices 3–4 locked
        // (state 3).
        for ( int i = 0; i < competitionModel.EtapesDataList.Count; i++) {
            _locked = false;
            _completed = false;
            GameObject etapa = draggedPanel.addDynamicContent(stageContentPrefab);
            
            if(i >= competitionModel.CurrentEtapeNumber) {
                _locked = true;
            }else if(i < competitionModel.CurrentEtapeNumber - 1) {
                _completed = true;
            }

            buildStageContent(etapa, competitionModel.EtapesDataList[i],_locked,_completed, competitionModel.StaticData.Type, competitionModel.StaticData.TypeRawValue);

            int state = 1;
            if(_locked) state = 3;
            else if(_completed) state = 0;

            addButton(competitionModel.EtapesDataList[i].StaticData.SubType).SetBackType(state); // stage

            // A rest day page follows its stage when the competition has one there. It is active
            // only if it follows the most recently finished stage and RestDayEnabled is still set.
            if(competitionModel.IsRestDayAfterEtape(competitionModel.EtapesDataList[i].StaticData.EtapeNumber)) {
                bool enabled = competitionModel.EtapesDataList[i].StaticData.EtapeNumber == competitionModel.CurrentEtapeNumber - 1;

                addRestDay(enabled && competitionModel.RestDayEnabled, i, competitionModel.EtapesDataList[i].StaticData); // ENABLED
            }
        }

        draggedPanel.completeGo= completeGoTo;
        draggedPanel.Build ();
        draggedPanel.Reset (-1);
        draggedPanel.Fade (0,1,0.8F,0.5F);
        // Dragging stays off until changeBehaviour, so before start the pages are reached only
        // through next/prev.
        draggedPanel.DeativeDrag();

        // Listeners are cleared first because TransitionIn runs on every entry and would otherwise
        // stack handlers.
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(()=>{
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            goToNext();
        });
        prevButton.onClick.RemoveAllListeners();
        prevButton.onClick.AddListener(()=>{
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            goToPrev();
        });
        prevButton.gameObject.SetActive(false);

        base.TransitionIn ();

        if(TutorialController.STAGE_TUTORIAL || TutorialController.OBJECTIVE_TUTORIAL){
            (screenManager as FENVALINScreenManager).hideUI();
        }

        nextButton.gameObject.SetActive(!isNotPlaying);
        prevButton.gameObject.SetActive(false);
        tabsContainer.SetActive(true);

        updateTabs();
        replacementController.UpdateReplaceds(competitionModel.GetReplacedCyclistsIds());
        replacementController.ShowCyclistsInBusy();
        // In progress: switches to bottom-button navigation. The panel only jumps to
        // CURRENT_STAGE_HIGHLIGHTED when that value is zero or less.
        if(!beforeStart){
            changeBehaviour();
            if(CURRENT_STAGE_HIGHLIGHTED <= 0){
                draggedPanel.GoTo(CURRENT_STAGE_HIGHLIGHTED,0F,false);
            }
        }else{
            // Before start, the tabs show when playing this competition or in the stage tutorial;
            // the stage tutorial also hides the second tab.
            tabsContainer.SetActive(!isNotPlaying || TutorialController.STAGE_TUTORIAL);
            foreach(TwoStatesButton ts in tabsList){
                ts.gameObject.SetActive(true);
            }
            if(TutorialController.STAGE_TUTORIAL){
                tabsList[1].gameObject.SetActive(false);
            }
            currentTeamController = teamController;
            replacementController.teamController = currentTeamController;
        }

        objectivesController.TutorialEnabled = false;
        if(TutorialController.OBJECTIVE_TUTORIAL) {
            objectivesController.TutorialEnabled = true;
            tabsContainer.SetActive(false);
            prevButton.gameObject.SetActive(false);
            nextButton.gameObject.SetActive(false);
            objectivesController.TutorialMode();
        } else if(TutorialController.STAGE_TUTORIAL){
            objectivesController.TutorialEnabled = true;
            objectivesController.TutorialModeFirst();
            nextButton.gameObject.SetActive(false);
        }

        updateAlloweds();
        // Runs two seconds later to possibly lock team selection; see updateListeners.
        Invoke("updateListeners",2f);
    }

    /// <summary>
    /// starterContents indices inserted during this visit, removed at the start of the next
    /// TransitionIn.
    /// </summary>
    List<int> toRemoveAfter;
    /// <summary>
    /// True while in before-start breadcrumb mode; changeBehaviour clears it.
    /// </summary>
    bool breadcrumbsActives = false;

	/// <summary>
	/// Outside tutorials, once the competition is in progress and it has Variant 1 or a single
	/// stage, team sets are hidden and listeners blocked, so the team can no longer be switched.
	/// </summary>
	void updateListeners()
	{
        teamController.ShowTeamSets();
		if(!TutorialController.STAGE_TUTORIAL && !TutorialController.OBJECTIVE_TUTORIAL){
	        CompetitionStateData model = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
            bool beforeStart = !model.IsInProgress;

            if(!beforeStart){
                if(model.StaticData.Variant == 1 || model.StaticData.NumberOfEtapes == 1){
                    teamController.blockListeners = true;
                    teamController.HideTeamSets();
                }
            }        
        }
	}

    public List<RestDaysController> RestDays;

	/// <summary>
	/// Adds the rest day's bottom button (back style 4), which uses type 2 only when the day is
	/// active, replacements are allowed and some are left, otherwise 3. It then adds the rest day
	/// page. The rest day's own TeamController borrows the main controller's references and
	/// callbacks, and becomes the replacement controller's target until toggleReplacement or the
	/// before-start branch of TransitionIn reassigns it.
	/// </summary>
	void addRestDay(bool active, int id, EtapeStaticData etapeData)
	{
        bool canShow = active && competitionModel.CanReplaceCyclists() && competitionModel.ReplacementsLeft > 0;
            StageButtonController b = addButton(0);
            b.SetBackType( canShow ? 2 : 3 ,4);
            b.RestDayEtapeNumber = etapeData.EtapeNumber;

            GameObject go = draggedPanel.addDynamicContent(PrefabRestDays);
            go.transform.localScale = new Vector3(1,1,1);

            RestDaysController script = go.GetComponentInChildren<RestDaysController>();
            // GetComponentInChildren checks the object itself first, so this is the page's root
            // rect; its vertical anchors are narrowed to 12%–88% of the parent.
            RectTransform rt = go.GetComponentInChildren<RectTransform>();
            rt.anchorMax = new Vector2(rt.anchorMax.x, 0.88F);
            rt.anchorMin = new Vector2(rt.anchorMin.x, 0.12F);
            script.EtapeStaticData = etapeData;
            script.TeamController.replacmentController = this.teamController.replacmentController;
            script.TeamController.replacmentController = this.teamController.replacmentController;
            script.TeamController.screenManager = this.teamController.screenManager;
            script.TeamController.replacePanel = this.teamController.replacePanel;
            replacementController.teamController = script.TeamController;
            replacementController.teamController.changeEnvironmentCallback = toggleReplacement;
            replacementController.teamController.changeTeamSetCallback = updateAlloweds;

            if(active){
                // Receives the 1-based position of the stage this rest day follows.
                script.SetAvaliableState(id + 1);
                script.UpdatePoints();
                script.ConfirmButton.onClick.AddListener(()=>{
                    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                    confirmRestDay(script);
                });
            }else{
                script.SetNotAvaliableState();
                script.DisableRestDays();
            }
            
            if(RestDays == null)
                RestDays = new List<RestDaysController>();

            RestDays.Add(script);
	}

    

	/// <summary>
	/// The controller's id is used directly as an index into stageContainerList to unlock that
	/// stage page. The panel then advances one page. RestDayEnabled is cleared on the stored
	/// competition so the next TransitionIn builds this rest day as inactive.
	/// </summary>
	void confirmRestDay(RestDaysController restDaysController)
	{
        print((int)restDaysController.id);
        stageContainerList[(int)restDaysController.id].setLock(false);
        restDaysController.DisableRestDays();
        draggedPanel.GoTo(draggedPanel.GetCurrentID() + 1, 0F, false);
        Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().RestDayEnabled = false;
        Invoke("disableRestDays",.5F);
	}

	void disableRestDays()
	{
	}

	/// <summary>
	/// Called after team changes so every rest day page shows current points; RestDays is recreated
	/// on each TransitionIn.
	/// </summary>
	void updateRestDaysPoints()
	{
		foreach(RestDaysController rdc in RestDays){
            rdc.UpdatePoints();
            rdc.ChangesMade();
        }
	}

	/// <summary>
	/// Moves back one page, never below 0, and hides the prev button on reaching page 0.
	/// </summary>
	void goToPrev()
	{
		int prev = draggedPanel.GetCurrentID() - 1;
        if(prev >= 0)
            draggedPanel.GoTo(prev, 0F, false);

        if(prev == 0)
            prevButton.gameObject.SetActive(false);

	}    

	/// <summary>
	/// Builds a standard button for the given icon id with back type 0; callers override the back
	/// type afterwards.
	/// </summary>
	private StageButtonController addButton(int id)
	{
		StageButtonController cObj = addButton();
        cObj.SetStandard(id);
        cObj.SetBackType(0);
        return cObj;
	}

	/// <summary>
	/// Parents the new button under controllersContainer and captures its list index at creation
	/// time. A click deactivates all buttons, activates this one and moves the panel to that index.
	/// With more than 12 buttons the container slides so the chosen one is in view. Example: a
	/// button at local x 900 moves the container to x -900 over 0.35 s.
	/// </summary>
	private StageButtonController addButton(EtapeSubType type = EtapeSubType.CLOBBERSTONE)
    {
        GameObject obj = Instantiate(stageButtonsPrefab,Vector3.zero,Quaternion.identity) as GameObject; // add bottom button
        obj.transform.SetParent(controllersContainer.transform,false);

        StageButtonController tsb = obj.GetComponent<StageButtonController>();
        tsb.Build(type);

        int catched = bottomButtonsList.Count;

        tsb.button.onClick.AddListener(()=>{
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            foreach(StageButtonController sb in bottomButtonsList){
                sb.Deactive();
            }
            
            bottomButtonsList[catched].Active();
            draggedPanel.GoTo(catched,0F,false);
            if(bottomButtonsList.Count > 12){
                BottomButtonsContainer.transform.DOLocalMoveX(-bottomButtonsList[catched].transform.localPosition.x,0.35F);
            }
        });

        bottomButtonsList.Add(tsb);

        return tsb;
    }

    /// <summary>
    /// ConfirmTeamModal's confirm action. It initializes the competition with the team set at
    /// currentTeamID and advances one page. Reaching page 3 or beyond switches to the in-progress
    /// layout, and completeGoTo runs half a second later to refresh tabs and buttons.
    /// </summary>
    void confirmTeam()
    {
        if(Tutorial != null && Tutorial.TutorialActive){
            Tutorial.Next();

            nextButton.gameObject.SetActive(false);
            if(TutorialController.STAGE_TUTORIAL){
                (screenManager as FENVALINScreenManager).updateUI();
                tabsContainer.gameObject.SetActive(false);
            }
        }
        competitionModel.InitializeWithTeam(Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[teamController.currentTeamID]);
        int i = draggedPanel.GetCurrentID() + 1;
        print("CONFIRM TEAM" + i);
        draggedPanel.GoTo(i,0F,false);
        if(i >= 3){
            changeBehaviour();
        }
        Invoke("completeGoTo",.5F);
    }

    /// <summary>
    /// Card i is assumed to show cyclist i. Each card is refreshed and marked not allowed when its
    /// league is outside accepted. A busy cyclist shows as busy and puts the controller in busy
    /// mode; otherwise an allowed cyclist loses the not-allowed mark. Without a populated team
    /// controller, only the replacement filters are reset to ALL.
    /// </summary>
    void updateAlloweds()
    {
        if(currentTeamController != null && currentTeamController.cardList != null && currentTeamController.cardList.Length > 0){
            var cyclistList = currentTeamController.GetCurrentCyclists();

            for(int i = 0; i < cyclistList.Count; i++){
                currentTeamController.cardList[i].updateState();
                if(!accepted.Contains(cyclistList[i].StaticData.LeagueLevel)){
                    currentTeamController.cardList[i].notAllowedState();
                }
                if(currentTeamController.cardList[i].cyclistModel.IsBusyWithTourOrTraining()){
                    currentTeamController.cardList[i].ShowBusy();
                    currentTeamController.isBusyMode = true;
                }else if(accepted.Contains(cyclistList[i].StaticData.LeagueLevel)){
                    currentTeamController.cardList[i].removeNotAllowedState();
                }
            }
        }
        replacementController.ResetCyclistData();
        replacementController.UpdateFilter(ShopFilteringType.ALL);
        replacementController.UpdateRarityFilter(ShopFilteringType.ALL);
    }

    // BUTTONS METHODS
    void goToNext()
    {
        if(!TutorialController.STAGE_TUTORIAL){
            prevButton.gameObject.SetActive(true);
        }else if(Tutorial != null && Tutorial.TutorialActive){
            Tutorial.Next();
        }
        int i = draggedPanel.GetCurrentID() + 1;
        if(i == 2 && !TutorialController.STAGE_TUTORIAL){
            updateAlloweds();
        }
        if(i == 3 || (i == 2 && TutorialController.STAGE_TUTORIAL)){
            bool isWorng = false;
            var cyclistList = currentTeamController.GetCurrentCyclists();
            foreach(CyclistData c in cyclistList){
                if(!accepted.Contains(c.StaticData.LeagueLevel)){
                    isWorng = true;
                }
                if(c.IsBusyWithTourOrTraining()){
                    isWorng = true;
                }
            }
            // The team controller is tested through Unity's object-to-bool conversion, which is
            // false for a missing or destroyed object.
            if((teamController) && (Singleton<FenvaLin.Player.PlayerInventory>.Instance.LastUnlockedTeamSlot() <= teamController.currentTeamID)){
                isWorng = true;
            }
            if(isWorng){
                ConfirmTeamModal.confirmCallback = null;
                ConfirmTeamModal.setAccepteds(accepted);
                ConfirmTeamModal.SetWrong();
            }else{
                ConfirmTeamModal.confirmCallback = confirmTeam;
                ConfirmTeamModal.SetCorrect();
            }
            if(Tutorial != null && Tutorial.TutorialActive){
                nextButton.gameObject.SetActive(false);
            }
            screenManager.OpenInteractiveElement(ConfirmTeamModal);
        }else{
            draggedPanel.GoTo(i,0F,false);
            if(i >= 3){
                nextButton.gameObject.SetActive(false);
                changeBehaviour();
            }
        }
    }
    
    /// <summary>
    /// Switches to in-progress navigation. It rebuilds the ranking (after stage 1), the energy fill
    /// and each rest day's team, enables dragging, shows the bottom bar, hides the arrows and tabs,
    /// and highlights the button for the current page.
    /// </summary>
    void changeBehaviour()
    {

        CompetitionStateData model = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        bool startingChampionship = model.CurrentEtapeNumber > 1;
        if(startingChampionship){
            rankingController.Build(false);
        }
        bool isNotPlaying = !(this.competitionModel.StaticData.CompetitionId == Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        LeaveCompetitionContainer.SetActive(!isNotPlaying);

        teamController.ShowTeamSets();

        TeamPageController.GoTo(1);

        EnergyFillController.Build();

        foreach(RestDaysController rdc in RestDays){
            rdc.TeamController.Build();
        }
        draggedPanel.ActiveDrag();
        controllersContainer.gameObject.SetActive(true);
        nextButton.gameObject.SetActive(false);
        prevButton.gameObject.SetActive(false);

        foreach(TwoStatesButton ts in tabsList){
            ts.gameObject.SetActive(false);
        }

        for (int i = 0;i< bottomButtonsList.Count;i++)
        {
			float j = (0.1F*i) + 0.5F;
            bottomButtonsList[i].rect.localPosition = new Vector2(30F,bottomButtonsList[i].rect.position.y);
        }
        foreach (StageButtonController bb in bottomButtonsList)
        {
            bb.Deactive();
        }
        // Relies on bottom button index matching panel page index.
        bottomButtonsList[draggedPanel.GetCurrentID()].Active();
        
        if(bottomButtonsList.Count > 12){
            BottomButtonsContainer.transform.DOLocalMoveX(-bottomButtonsList[draggedPanel.GetCurrentID()].transform.localPosition.x,0.35F);
        }

        breadcrumbsActives = false;
    }
    
    /// <summary>
    /// Tabs before the current page are active, the current one is inactive but enabled, and later
    /// ones are inactive. Example: current page 1 with 3 tabs gives active, inactive+enabled,
    /// inactive. Nothing changes once the current page is past the last tab.
    /// </summary>
    void updateTabs()
    {
        int cI = draggedPanel.GetCurrentID();

        if(cI < tabsList.Count){
            for(int i = 0; i < tabsList.Count; i++){
                if(i < cI){
                    tabsList[i].ActiveTab();
                }else if(i > cI){
                    tabsList[i].InactiveTab();
                }else{
                    tabsList[i].InactiveTab();
                    tabsList[i].Enable();
                }
            }
        }
    }

    /// <summary>
    /// Completion callback for panel moves. It highlights the matching button and prepares gate
    /// data for stages near the current page. The window spans the rest day count on each side, or
    /// 2 when there are no rest days. Example: 4 starter pages, page 6, one rest day gives helper 2
    /// and prepares stages 2, 1 and 3.
    /// </summary>
    void completeGoTo()
    {
        int cI = draggedPanel.GetCurrentID();
        updateTabs();

        foreach (StageButtonController bb in bottomButtonsList)
        {
            bb.Deactive();
        }
        bottomButtonsList[cI].Active();
        if(bottomButtonsList.Count > 12){
            BottomButtonsContainer.transform.DOLocalMoveX(-bottomButtonsList[cI].transform.localPosition.x,0.35F);
        }

        int restDay = competitionModel.GetRestDays() != null ? competitionModel.GetRestDays().Count : 2;

        int helper = cI - draggedPanel.starterContents.Count;
        for(int i = 0;i <= restDay; i++){
            if(helper-i >= 0 && helper - i < stageContainerList.Count)
                stageContainerList[helper-i].PrepareGatesData();
            if(helper+i >= 0 && helper + i < stageContainerList.Count)
                stageContainerList[helper+i].PrepareGatesData();
        }
    }
    
    /// <summary>
    /// Registers the stage page and gives it a 1-based Id, so the first stage gets Id 1.
    /// </summary>
    void buildStageContent(GameObject content, EtapeData etapeModel, bool locked, bool completed, CompetitionType competitionType, int competitionRawType)
    {
        StageContainerController scc = content.GetComponent<StageContainerController>();
        scc.stageScreen = this;

        scc.setLock(locked);
        if (completed) {
            scc.setComplete();
        }

        scc.buildStage(etapeModel, competitionType, competitionRawType);
        stageContainerList.Add(scc);

        scc.Id = stageContainerList.Count;
    }
}
