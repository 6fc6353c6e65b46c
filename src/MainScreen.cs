/*
 * Builds and runs the main hub screen around a horizontally dragged panel. Awake inserts a daily
 * challenge page and one page per tournament type with event data at the front of
 * DraggedPanel.starterContents. Each inserted page gets a matching slider button in the bottom
 * bar, and Awake records where every tournament page ends up so the multiplayer button can jump to
 * it. Whenever the panel builds or the screen transitions in, afterDragBuild restores the page
 * kept in the static CURRENT_CONTENT and rebuilds the career cards. Each frame, Update toggles the
 * arrows. LateUpdate offers the survey once per run and opens at most one cyclist reward modal per
 * pass.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;

public class MainScreen : AbstractScreen
{
    /// <summary>
    /// The page index DraggedPanel reported when its last move completed; -1 means no move has
    /// completed yet. Because it is static, it outlives this screen instance, so a rebuilt hub
    /// reopens on the same page.
    /// </summary>
    public static int CURRENT_CONTENT = -1;
    public DraggedPanel DraggedPanel;
    public CareersCardsList CareerCardList;

    [SerializeField]
    GameObject panelMiddle;
    [SerializeField]
    GameObject multiEventPrefab;
    [SerializeField]
    GameObject dailyChallengePrefab;
    [SerializeField]
    GameObject panelBottomButtons;
    [SerializeField]
    GameObject sliderButtonPrefab;
    QuitModalController _QuitModal;
    private QuitModalController QuitModal {
        get { 
            // The modal is looked up from ModalManager on first use and cached. While ModalManager
            // has no instance this returns null, and the lookup is tried again on the next access.
            if (_QuitModal == null && ModalManager.Instance != null) {
                _QuitModal = ModalManager.Instance.GetModal<QuitModalController>("QuitModal");
            }
            return _QuitModal;
        }
    }
    public GameObject LeftArrow;
    public GameObject RightArrow;

    CyclistCardRewardGivenModal _CyclistCardRewardGivenModal;
    private CyclistCardRewardGivenModal CyclistCardRewardGivenModal {
        get { 
            if (_CyclistCardRewardGivenModal == null && ModalManager.Instance != null) {
                _CyclistCardRewardGivenModal = ModalManager.Instance.GetModal<CyclistCardRewardGivenModal>("CyclistCardRewardGivenModal");
            }
            return _CyclistCardRewardGivenModal;
        }
    }
    /// <summary>
    /// Per instance. It is set when the reward check runs, and cleared again when a second reward
    /// is still waiting, so that a later LateUpdate can show it.
    /// </summary>
    private bool cyclistRewardsPopupToShowChecked = false;

    /// <summary>
    /// Static, so the survey is considered at most once per application run, not once per screen
    /// instance.
    /// </summary>
    private static bool wasSurveyChecked = false;

    public TextMeshProUGUI CareerLabel;

    [SerializeField]
    private MainHubDailyChallengeButton dailyChallengeButton;
    [SerializeField]
    private MainHubMultiplayerButton multiplayerButton;
    [SerializeField]
    private MainHubLeaguesButton leaguesButton;

    private static System.Action additionalFunctionalityOnStart;
    private static System.Action additionalFunctionalityOnEnable;
    private static System.Action<TournamentType> additionalFunctionalityOnGoToElement;
    private static System.Action additionalFunctionalityOnAfterDragBuild;
    private static System.Action additionalFunctionalityoOnUpdate;
    
    /// <summary>
    /// Maps each tournament type that got a page to that page's index in starterContents. Every new
    /// page is inserted at index 0, so each insertion shifts the earlier entries by one.
    /// </summary>
    private Dictionary<TournamentType, int> tournamentDraggableIndexes = new Dictionary<TournamentType, int>();

    private void Awake()
    {
        // Daily challenge data is requested only when it is missing. If it is still null
        // afterwards, no daily challenge page or slider button is added.
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData == null)
        {
            Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdateDailyChallengeData();
        }
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData != null)
        {
            GameObject dailyChallenge = Instantiate(dailyChallengePrefab) as GameObject;
            dailyChallenge.transform.SetParent(panelMiddle.transform);
            dailyChallenge.transform.localPosition = Vector3.zero;
            dailyChallenge.transform.localScale = Vector3.one;
            // Inserted at the front. Tournament pages inserted later push it to higher indexes.
            DraggedPanel.starterContents.Insert(0, dailyChallenge.transform as RectTransform);
            dailyChallenge.GetComponent<DailyChallengeController>().Setup(
                () =>
                {
                    FENVALINScreenManager screenManager = ScreenManager.Instance as FENVALINScreenManager;
                    (screenManager.DailyChallengeScreen as DailyChallengeScreen).Setup();
                    screenManager.ChangeWithoutSound(screenManager.DailyChallengeScreen);
                },
                () =>
                {
                    FENVALINScreenManager screenManager = ScreenManager.Instance as FENVALINScreenManager;
                    screenManager.refreshUI();
                });
            GameObject sliderButton = Instantiate(sliderButtonPrefab) as GameObject;
            sliderButton.transform.SetParent(panelBottomButtons.transform);
            sliderButton.transform.SetSiblingIndex(1);
            sliderButton.transform.localPosition = Vector3.zero;
            sliderButton.transform.localScale = Vector3.one;
            // The bottom bar mirrors the pages. The new slider button is spliced in right after
            // element 0 of placedControllers, matching its sibling index 1. For example, [A,B,C]
            // becomes [A,new,B,C]. The splice needs placedControllers to have at least one
            // element.
            RectTransform[] tmpDraggedPanelBottomButtons = new RectTransform[DraggedPanel.placedControllers.Length + 1];
            tmpDraggedPanelBottomButtons[0] = DraggedPanel.placedControllers[0];
            tmpDraggedPanelBottomButtons[1] = sliderButton.transform as RectTransform;
            for(int i = 1; i < DraggedPanel.placedControllers.Length; i++)
            {
                tmpDraggedPanelBottomButtons[i+1] = DraggedPanel.placedControllers[i];
            }
            DraggedPanel.placedControllers = tmpDraggedPanelBottomButtons;
        }
        // Every enum value is checked. Player event data is requested only for types absent from
        // MultiEventsData, and a page is built only when the stored entry is non-null.
        foreach (TournamentType currentType in Enum.GetValues(typeof(TournamentType)).Cast<TournamentType>())
        {
            if (!Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData.ContainsKey(currentType))
            {
                Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerEventData(currentType);
            }
            if (Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData.ContainsKey(currentType) && Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData[currentType] != null)
            {
                GameObject weeklyEvent = Instantiate(multiEventPrefab) as GameObject;
                weeklyEvent.transform.SetParent(panelMiddle.transform);
                weeklyEvent.transform.localPosition = Vector3.zero;
                weeklyEvent.transform.localScale = Vector3.one;
                DraggedPanel.starterContents.Insert(0, weeklyEvent.transform as RectTransform);
                weeklyEvent.GetComponent<WeeklyEventController>().Setup(
                    currentType,
                    (TournamentType tournamentType) =>
                    {
                        FENVALINScreenManager screenManager = ScreenManager.Instance as FENVALINScreenManager;
                        (screenManager.WeeklyEventScreen as WeeklyScreen).Setup(tournamentType);
                        screenManager.ChangeWithoutSound(screenManager.WeeklyEventScreen);
                    },
                    () =>
                    {
                        FENVALINScreenManager screenManager = ScreenManager.Instance as FENVALINScreenManager;
                        screenManager.refreshUI();
                    });
                // Shifts the existing tournament indexes because the new page takes index 0. For
                // example, after two tournament pages are built, the first ends at 1 and the
                // second at 0, and a daily challenge page inserted before them ends at 2.
                for (int i = 0; i < tournamentDraggableIndexes.Count; i++) 
                {
                    KeyValuePair<TournamentType, int> pair = tournamentDraggableIndexes.ElementAt(i);
                    tournamentDraggableIndexes[pair.Key] = pair.Value + 1;
                }
                tournamentDraggableIndexes.Add(currentType, 0);
                GameObject sliderButton = Instantiate(sliderButtonPrefab) as GameObject;
                sliderButton.transform.SetParent(panelBottomButtons.transform);
                sliderButton.transform.SetSiblingIndex(1);
                sliderButton.transform.localPosition = Vector3.zero;
                sliderButton.transform.localScale = Vector3.one;
                RectTransform[] tmpDraggedPanelBottomButtons = new RectTransform[DraggedPanel.placedControllers.Length + 1];
                tmpDraggedPanelBottomButtons[0] = DraggedPanel.placedControllers[0];
                tmpDraggedPanelBottomButtons[1] = sliderButton.transform as RectTransform;
                for(int i = 1; i < DraggedPanel.placedControllers.Length; i++)
                {
                    tmpDraggedPanelBottomButtons[i+1] = DraggedPanel.placedControllers[i];
                }
                DraggedPanel.placedControllers = tmpDraggedPanelBottomButtons;
            }
        }

        // The default start is the second-to-last starter page. afterDragBuild falls back to it
        // when no page has been stored yet.
        DraggedPanel.initContentID = DraggedPanel.starterContents.Count - 2;

        // BuildCallback re-applies the stored page once the panel has built. completeGo records
        // the page index after each finished move, which keeps CURRENT_CONTENT current.
        DraggedPanel.BuildCallback = () =>
        {
            afterDragBuild();
        };
        DraggedPanel.completeGo = updateCurrentContent;
        multiplayerButton.Setup(
            (TournamentType type) =>
            {
                // Types without a page are ignored, so a click for a type whose data was null
                // during Awake does nothing.
                if (tournamentDraggableIndexes.ContainsKey(type))
                {
                    DraggedPanel.GoTo(tournamentDraggableIndexes[type], 0f, false);
                }
            });
        dailyChallengeButton.Setup(
            () =>
            {
                // Jumps to the third-from-last starter page. The index is counted from the end, so
                // the pages inserted at the front do not change it.
                DraggedPanel.GoTo(DraggedPanel.starterContents.Count - 3, 0f, false);
            });
        Singleton<BelviniaManager>.Instance.SetupLeagues();
        leaguesButton.Setup(
            () =>
            {
                ((ScreenManager.Instance as FENVALINScreenManager).LeaguesScreen as LeaguesScreen).Refresh();
                ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).LeaguesScreen);
            });
    }

    void OnEnable()
    {
        // Rebuilt each time the screen is enabled, so the season number is current. The {0} in the
        // ID_SEASON string is replaced by that number.
        CareerLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GO_CAREER") + "\n" + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SEASON").Replace("{0}", Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetSeasonNumber().ToString());
    }

    // Update is called once per frame
    void Update()
    {
        // The arrows are updated only once the panel has contents and at least one career step
        // card exists. The right arrow shows while the last card's world x is past the horizontal
        // centre of the screen.
        if (DraggedPanel != null && DraggedPanel.contents != null && CareerCardList.CareerStepsCards.Count > 0)
        {
            LeftArrow.SetActive(CURRENT_CONTENT > 0);
            Transform lastCardTrasform = CareerCardList.CareerStepsCards[CareerCardList.CareerStepsCards.Count - 1].transform;
            RightArrow.SetActive(lastCardTrasform.position.x > Screen.width / 2);
        }
    }

    private void LateUpdate()
    {
        if (!wasSurveyChecked)
        {
            wasSurveyChecked = true;
            // The survey opens only for players past their first season who have not filled it in.
            if (!Singleton<FenvaLin.Player.PlayerProfile>.Instance.WasSurveyFilled() && Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetSeasonNumber() > 1)
            {
                (ScreenManager.Instance as FENVALINScreenManager).SurveyQuestionModal.Setup();
            }
        }

        // The check waits until the reward modal exists and is not already showing.
        if (!cyclistRewardsPopupToShowChecked && CyclistCardRewardGivenModal != null && !CyclistCardRewardGivenModal.isActiveAndEnabled)
        {
            bool modalShown = false;
            cyclistRewardsPopupToShowChecked = true;
            // Reward ids are checked in a fixed order: 456, 455, then 454. Each is offered only if
            // it was bought and not yet seen, and it is marked seen as soon as its modal is set
            // up.
            int cyclistId = 456;
            if (Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetCyclistRewardSeen(cyclistId) == 0 && Singleton<FenvaLin.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistId))
            {
                CyclistCardRewardGivenModal.Setup(JerseyType.MOUNTAIN_RANKING_JERSEY);
                Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetCyclistRewardSeen(cyclistId);
                modalShown = true;
            }
            cyclistId = 455;
            if (Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetCyclistRewardSeen(cyclistId) == 0 && Singleton<FenvaLin.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistId))
            {
                // Only one modal opens per pass. Finding a second pending reward clears the
                // checked flag, so a later LateUpdate, once the modal is no longer showing, offers
                // it.
                if (modalShown)
                {
                    cyclistRewardsPopupToShowChecked = false;
                }
                else
                {
                    CyclistCardRewardGivenModal.Setup(JerseyType.SPRINT_RANKING_JERSEY);
                    Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetCyclistRewardSeen(cyclistId);
                    modalShown = true;
                }
            }
            cyclistId = 454;
            if (Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetCyclistRewardSeen(cyclistId) == 0 && Singleton<FenvaLin.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistId))
            {
                if (modalShown)
                {
                    cyclistRewardsPopupToShowChecked = false;
                }
                else
                {
                    CyclistCardRewardGivenModal.Setup(JerseyType.TIME_RANKING_JERSEY);
                    Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetCyclistRewardSeen(cyclistId);
                    modalShown = true;
                }
            }
        }
    }

    public override AbstractScreen CustomPrevScreen()
    {
        // Back navigation opens the quit confirmation first, then defers to the base behaviour for
        // the previous screen.
        screenManager.OpenInteractiveElement(QuitModal);

        return base.CustomPrevScreen();
    }

    private void updateCurrentContent()
    {
        CURRENT_CONTENT = DraggedPanel.GetCurrentID();
    }

    private void afterDragBuild()
    {
        // Returns to the last page the user reached. On the first build, while CURRENT_CONTENT is
        // still -1, it uses initContentID instead.
        if (CURRENT_CONTENT >= 0)
        {
            DraggedPanel.GoTo(CURRENT_CONTENT, 0, true);
        }
        else
        {
            DraggedPanel.GoTo(DraggedPanel.initContentID, 0, true);
        }
        CareerCardList.Build();
    }

    public override void TransitionIn()
    {
        base.TransitionIn();
        // The page is restored and the career cards are rebuilt every time the screen transitions
        // in.
        afterDragBuild();

        // A mandatory tutorial overrides the career-step request and sends the panel to the main
        // hub page. Each request flag is reset only in the branch that handles it.
        if (screenManager.FocusOnCurrentCareerStep && !TutorialController.IsMandatoryTutorialInProgress())
        {
            this.GoToCurrentCareerStep();
            screenManager.FocusOnCurrentCareerStep = false;
        }
        else if (screenManager.FocusOnMainHub || TutorialController.IsMandatoryTutorialInProgress() )
        {
            // The main hub is taken to be the second-to-last entry in contents.
            int mainHubIndex = DraggedPanel.contents.Count - 2;
            if (DraggedPanel.contents.Count > mainHubIndex)
            {
                DraggedPanel.GoToElement(DraggedPanel.contents[mainHubIndex]);
            }

            screenManager.FocusOnMainHub = false;
        }
    }

    public void GoToCurrentCareerStep()
    {
        // The last entry in contents is used as the career page.
        int careerObjectiveIndex = DraggedPanel.contents.Count - 1;
        if (DraggedPanel.contents.Count > careerObjectiveIndex)
        {
            DraggedPanel.GoToElement(DraggedPanel.contents[careerObjectiveIndex]);
        }

        int step = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetitionCareerStepStaticData(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetSeasonCurrentCompetitionId()).Order;
        // Converts the screen width into virtual canvas units by scaling it by VIRTUAL_HEIGHT over
        // the real height. This gives the width of one page.
        float floatWidth = (float)Screen.width * Globals.VIRTUAL_HEIGHT / (float)Screen.height;
        float stepDistance = 1007f;
        // The target x scrolls past careerObjectiveIndex full pages, then into the career strip by
        // (step - 0.5) steps of 1007 units, plus 82. For example, with floatWidth 1920, index 3
        // and step 2: -5760 - 1510.5 + 82 = -7188.5.
        Vector3 dest = new Vector3(-floatWidth * careerObjectiveIndex - ((float)step - 0.5f) * stepDistance + 82f, DraggedPanel.RectDraggedContainer.position.y, DraggedPanel.RectDraggedContainer.position.z);
        // Any tween already running on the container is killed first, so it cannot compete with
        // the new 0.5-second move.
        DraggedPanel.RectDraggedContainer.DOKill();
        DraggedPanel.RectDraggedContainer.DOLocalMoveX(dest.x, 0.5f);
    }

    public void ArrowTapped(bool left)
    {
        // The target is the current page plus or minus one. This method does not clamp it itself.
        if (left)
        {
            DraggedPanel.GoTo(DraggedPanel.GetCurrentID() - 1, 0f, false);
        }
        else
        {
            DraggedPanel.GoTo(DraggedPanel.GetCurrentID() + 1, 0f, false);
        }
    }
}
