/*
 * Builds the events screen for the selected career step. On TransitionIn it turns every
 * competition on the step's pages into a CompetitionModel. It then fills draggedPanel with one
 * card for each competition that is not a group competition, and with one shared group view per
 * page for GROUPS competitions. The page dots follow the panel through updateDots, which the panel
 * calls whenever a move completes. Half a second after entry, changeInitialPage jumps to the page
 * of the season's current competition and sets userChanges, so later page moves are written to the
 * static EVENT_SELECTED_PAGE. RebuildAllCards and RebuildCard refresh the views already built
 * instead of recreating them.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FenvaLin.Player;
using FenvaLin.UI;
using FenvaLin.Localization;
using UnityEngine;
using Models;
using FenvaLin;

public class EventsScreen : AbstractScreen
{
    /// <summary>
    /// Static, so every instance shares the last selected page index and it outlives a rebuild of
    /// the screen.
    /// </summary>
    public static int EVENT_SELECTED_PAGE = 0;

    private System.Action endLoadCallback;

    public DraggedPanel draggedPanel;
    public GameObject eventCompetitionPrefab;
    public GameObject eventGroupContentPrefab;

    public AbstractScreen stagesScreen;

    /// <summary>
    /// These lists keep the built views so their cards can be rebuilt later. Both lists are
    /// replaced on each TransitionIn.
    /// </summary>
    private List<EventGroupView> eventGroupList;
    private List<CompetitionCardView> competitionsList;

    /// <summary>
    /// Holds one dot for each page. updateDots indexes this array by the panel's current ID.
    /// </summary>
    private SliderButton[] ListDots;

    private StandardPurchaseModalController _StandardPurchaseModal;

    /// <summary>
    /// Fetched lazily from ModalManager. If ModalManager has no instance, it returns null and tries
    /// again on the next access.
    /// </summary>
    private StandardPurchaseModalController StandardPurchaseModal
    {
        get
        {
            if (_StandardPurchaseModal == null && ModalManager.Instance != null)
            {
                _StandardPurchaseModal = ModalManager.Instance.GetModal<StandardPurchaseModalController>("StandardPurchaseModal");
            }
            return _StandardPurchaseModal;
        }
    }

    private EventCardView currentEventCardView;

    /// <summary>
    /// A new model is created on every TransitionIn. afterLoadData uses it as the parent of the
    /// competition model it builds.
    /// </summary>
    private CareerStepModel carrerStepModel;

    public bool forceEntry;

    private void Awake()
    {
        if(forceEntry)
        {
        }
    }

    public override void Build()
    {
        base.Build();
    }

    public override void Destroy()
    {
        // Contents are destroyed first, then the panel is reset to its current page, and only then
        // does the base class run.
        draggedPanel.DestroyContents();
        draggedPanel.Reset(draggedPanel.GetCurrentID());

        base.Destroy();
    }

    public override void endTransitionOut()
    {
        draggedPanel.Reset(draggedPanel.GetCurrentID());
        // Clearing userChanges stops updateDots from writing EVENT_SELECTED_PAGE until
        // changeInitialPage sets it again on the next entry.
        userChanges = false;
        Disable();

        base.endTransitionOut();
    }

    /// <summary>
    /// Copies the static data, name and state data into a new model and appends it to
    /// careerStep.competitionList. Only the AGENDA variant sets the type here; other variants keep
    /// the model's default type.
    /// </summary>
    private CompetitionModel AddCompetition(CareerStepModel careerStep, CompetitionStateData stateData)
    {
        CompetitionModel competitionModel = new CompetitionModel();
        competitionModel.parentModel = careerStep;

        competitionModel.staticData = stateData.StaticData;
        competitionModel.name = stateData.StaticData.Name;
        competitionModel.stateData = stateData;

        if (stateData.StaticData.Variant == CompetitionVariant.AGENDA)
        {
            competitionModel.type = CompetitionModel.CompetitionType.COMPETITION;
        }

        careerStep.competitionList.Add(competitionModel);

        return competitionModel;
    }

    public override void TransitionIn()
    {
        screenManager.FocusOnCurrentCareerStep = true;

        carrerStepModel = new CareerStepModel();

        CareerStepStateData careerstep = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep();

        CareerStepPageStateData page;
        CompetitionStateData competition;

        // When the career step id is 7 in season 1, only competition 708 is added. Every other
        // competition on every page of that step is skipped.
        bool JumpPirineosCondition = (careerstep.StaticData.CareerStepId == 7) && (Singleton<PlayerProfile>.Instance.GetSeasonNumber() == 1);

        for (int j = 0; j < careerstep.Pages.Count; j++)
        {
            page = careerstep.Pages[j];

            for (int i = 0; i < page.Competitions.Count; i++)
            {
                competition = page.Competitions[i];

                if(JumpPirineosCondition)
                {
                    if (competition.StaticData.CompetitionId == 708)
                    {
                        AddCompetition(carrerStepModel, competition);
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    AddCompetition(carrerStepModel, competition);
                }
            }
        }

        // Old cards are destroyed and the lists recreated before the rebuild, so entering the
        // screen again does not stack duplicate cards.
        draggedPanel.DestroyContents();
        eventGroupList = new List<EventGroupView>();
        competitionsList = new List<CompetitionCardView>();
        
        for (int i = 0; i < carrerStepModel.competitionList.Count; i++)
        {
            CompetitionModel competitionModel = carrerStepModel.competitionList[i] as CompetitionModel;
            // GROUPS competitions are placed in a group view shared by their page. Every other
            // type gets its own card from eventCompetitionPrefab.
            if (competitionModel.type == CompetitionModel.CompetitionType.GROUPS)
            {
                buildGroup(competitionModel);
            }
            else
            {
                GameObject content = draggedPanel.addDynamicContent(eventCompetitionPrefab);
                buildCompetition(content, competitionModel);
            }
        }

        // Build runs only after all content has been added. completeGo is then hooked so each
        // completed panel move refreshes the dots.
        draggedPanel.Build();
        draggedPanel.Reset(draggedPanel.GetCurrentID());
        draggedPanel.Fade(0f, 1, 0.8f, 0.5f);
        draggedPanel.completeGo = updateDots;

        // Gathered after Build. updateDots expects one dot for each page ID the panel can report.
        ListDots = draggedPanel.controllersContainer.GetComponentsInChildren<SliderButton>();
        updateDots();

        // Invoke finds the method by its name string, so renaming changeInitialPage would stop
        // this call from running.
        Invoke("changeInitialPage", 0.5f);

        base.TransitionIn();
        Enable();
    }

    private void changeInitialPage()
    {
        // Set before the early return, so page changes are recorded from here on even when the
        // panel stays on page 0.
        userChanges = true;
        CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetition(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        // The page index is the position of the competition's page within its career step. For
        // example, a competition on the third page gives 2, which leads to GoTo(2, 0).
        EVENT_SELECTED_PAGE = selectedCompetition.PageReference.CareerStepReference.Pages.IndexOf(selectedCompetition.PageReference);
        if (EVENT_SELECTED_PAGE == 0)
        {
            return;
        }

        draggedPanel.Reset(-1);
        draggedPanel.GoTo(EVENT_SELECTED_PAGE, 0);
    }

    bool userChanges;

    private void updateDots()
    {
        // Every dot is turned off first, then only the dot of the current page is turned back on.
        foreach (SliderButton item in ListDots)
        {
            item.Disable();
        }

        ListDots[draggedPanel.GetCurrentID()].Enable();

        if (userChanges)
        {
            EVENT_SELECTED_PAGE = draggedPanel.GetCurrentID();
        }
    }

    internal void showPurchaseModal(CompetitionStaticData competitionStaticData)
    {
    }

    /// <summary>
    /// Group cards and standalone cards are rebuilt in place. The panel is then moved to the page
    /// of the season's current competition.
    /// </summary>
    public void RebuildAllCards()
    {
        foreach (var item in eventGroupList)
        {
            foreach (var item1 in item.eventCardList)
            {
                item1.buildCard(item1.competitionStaticData, this);
            }
        }

        foreach (var item in competitionsList)
        {
            item.buildCard(item.competitionModel);
        }

        CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetition(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        EVENT_SELECTED_PAGE = selectedCompetition.PageReference.CareerStepReference.Pages.IndexOf(selectedCompetition.PageReference);
        draggedPanel.GoTo(EVENT_SELECTED_PAGE, 0f, false);
    }

    /// <summary>
    /// Group cards are searched before standalone cards, and only the first card with a matching id
    /// is rebuilt. An id that no card matches does nothing.
    /// </summary>
    private void RebuildCard(int competitionId)
    {
        foreach (var item in eventGroupList)
        {
            foreach (var item1 in item.eventCardList)
            {
                if (item1.competitionStaticData.staticData.CompetitionId == competitionId)
                {
                    item1.buildCard(item1.competitionStaticData, this);
                    return;
                }
            }
        }

        foreach (var item in competitionsList)
        {
            if (item.competitionModel.staticData.CompetitionId == competitionId)
            {
                item.buildCard(item.competitionModel);
                return;
            }
        }
    }

    /// <summary>
    /// Looks up fresh state data for the id. It returns the next competition on the same page, or
    /// else the first competition of the next page, or else -1 after the last page. For example,
    /// the last competition of page 1 out of 3 gives the first competition of page 2.
    /// </summary>
    public int GetNextCompetitionId(int competitionId)
    {
        CompetitionStateData upToDateCompetition = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetition(competitionId);
        int competitionIndex = upToDateCompetition.PageReference.GetCompetitionIndex(upToDateCompetition.StaticData.CompetitionId);
        if (competitionIndex < upToDateCompetition.PageReference.Competitions.Count - 1)
            return upToDateCompetition.PageReference.Competitions[competitionIndex + 1].StaticData.CompetitionId;
        
            int pageIndex = upToDateCompetition.PageReference.CareerStepReference.GetPageIndex(upToDateCompetition.PageReference.StaticData.PageId);
        if (pageIndex < upToDateCompetition.PageReference.CareerStepReference.Pages.Count - 1)
            return upToDateCompetition.PageReference.CareerStepReference.Pages[pageIndex + 1].Competitions[0].StaticData.CompetitionId;

        return -1;
    }

    private void buildCompetition(GameObject content, CompetitionModel competitionModel)
    {
        content.SetActive(true);
        CompetitionCardView competition = content.GetComponentInChildren<CompetitionCardView>();
        competition.eventScreen = this;
        competition.buildCard(competitionModel);

        // Removing and then adding keeps one entry per card and moves that card to the end of the
        // list.
        if (competitionsList.Contains(competition))
            competitionsList.Remove(competition);

        competitionsList.Add(competition);

        // Locked cards get no click listener.
        if (competition.competitionState == CompetitionStateType.LOCKED)
            return;

        Button leadTeamButton = competition.currentStateView.confirmButton;
        if (leadTeamButton != null)
        {
            // The model is copied into a local so the lambda keeps this card's own model.
            CompetitionModel captured = competitionModel;
            leadTeamButton.onClick.AddListener(() => this.RedirectStageList(captured));
        }
    }

    private void buildGroup(CompetitionModel competitionModel)
    {
        GameObject content;
        bool added = false;
        EventGroupView group = null;

        // eventScreen is set on each group scanned until a match is found. A group whose id is the
        // competition's CareerStepPageId is reused, so each page id gets at most one group view.
        foreach (EventGroupView item in eventGroupList)
        {
            item.eventScreen = this;
            if (item.groupID == competitionModel.staticData.CareerStepPageId)
            {
                added = true;
                group = item;
                break;
            }
        }

        // No group exists yet for this page id, so one is instantiated from the prefab and
        // registered in eventGroupList.
        if (!added)
        {
            content = draggedPanel.addDynamicContent(eventGroupContentPrefab);
            content.SetActive(true);
            group = content.GetComponentInChildren<EventGroupView>();
            group.groupID = competitionModel.staticData.CareerStepPageId;
            eventGroupList.Add(group);
            group.eventScreen = this;
        }

        // GetComponentInChildren returns null when the prefab has no EventGroupView, and in that
        // case the competition is not added.
        if (group != null)
        {
            group.addCompetition(competitionModel);
        }
    }

    private void RedirectStageList(CompetitionModel stageModel)
    {
    }

    /// <summary>
    /// Runs as the callback of LoadDynamicData. It builds a model for the selected competition
    /// under carrerStepModel and then switches to stagesScreen.
    /// </summary>
    void afterLoadData()
    {
        Models.StageModel stageModel = new Models.StageModel();
        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        CompetitionModel competitionModel = new CompetitionModel();
        competitionModel.parentModel = carrerStepModel;

        competitionModel.staticData = competition.StaticData;
        competitionModel.name = competition.StaticData.Name;
        competitionModel.stateData = competition;

        ScreenModel sm = new ScreenModel();
        sm.abstractModel = competitionModel;

        screenManager.Change(stagesScreen);
    }

    public void RedirectStage()
    {
        print("REDIRECT");

        // The highlighted stage is reset to 0 before the load starts. Screen selection continues
        // in afterLoadData once the dynamic data has loaded.
        StagesScreen.CURRENT_STAGE_HIGHLIGHTED = 0;
        Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().LoadDynamicData(afterLoadData);
    }

    IEnumerator doSomething()
    {
        yield return new WaitForSeconds(0);

        if (endLoadCallback != null)
        {
            endLoadCallback();
        }
    }

    public override void startLoad(System.Action callback)
    {
        // The object is activated before the request. The callback waits for the progress data of
        // the selected career step but ignores the data itself.
        gameObject.SetActive(true);

        Singleton<FenvaLin.Player.PlayerProfile>.Instance.PlayerProgress.GetLVL2ProgressData(Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().StaticData.CareerStepId, (LVL2ProgressData) =>
        {
            callback();
        });
    }
}
