/*
 * Drives the bottom race HUD: a minimap strip with gate pins and a camera marker, a fixed pool of
 * group markers, timer, position and distance labels, objective widgets, sound toggles, pause
 * controls and a fade overlay. Awake builds everything once through Build and wires the buttons.
 * After that, Update refreshes the map, groups, timer, distance and objectives while the
 * GameplayController exists and the race is unfinished. Groups, distance and objectives are
 * throttled to about once per second by their own countdown fields. The fade and the Escape key
 * are handled every frame regardless of race state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using FenvaLin.Localization;

public class InGameBottomUIController : MonoBehaviour
{
    /// <summary>
    /// Size of the group-view pool created once in GenerateGroups and reused by UpdateGroups; no
    /// views are added later, so at most this many groups show at once.
    /// </summary>
    private const int GROUPS_OBJECTS_POOL_COUNT = 10;

    public Animator AnimatorButtonPause;
    public Animator AnimatorBottonUI;
    public Animator AnimatorLeaveButton;
    public GameObject PrefabPeloton;
    public GameObject PrefabPin;
    public RectTransform RectElementsContainer;
    public RectTransform RectPauseButton;
    public RectTransform RectInfos;

    public Image Fade;
    /// <summary>
    /// Total fade duration set by ShowFade; fadeTimer below counts down from it, and the fade only
    /// runs while fadeTimer is positive.
    /// </summary>
    private float fadeTime;
    private float fadeTimer;

    private List<InGameGroupUIController> groupsList = new List<InGameGroupUIController>();
    /// <summary>
    /// Countdown timers are topped up by one second rather than reset, so overshoot carries over: a
    /// timer at -0.03 becomes 0.97, which keeps the average period at one second.
    /// </summary>
    private float groupsUpdateTimer = 0f;
    private float objectivesUpdateTimer = 0f;

    public TextMeshProUGUI FastForwardingLabel;

    public MiniMap MiniMap;
    public Image CameraMarker;
    public TextMeshProUGUI LabelTimer;
    public TextMeshProUGUI LabelPosition;
    public TextMeshProUGUI LabelDistance;
    public Button ButtonLeave;
    public SliderButton ButtonMusic;
    public SliderButton ButtonSFX;

    private bool paused;

    /// <summary>
    /// Group count seen at the last refresh; a different count forces UpdateGroups to refresh
    /// before its timer expires.
    /// </summary>
    private int groupCount;

    /// <summary>
    /// Starts at zero, so the first Update after the race starts fills the position and distance
    /// labels immediately.
    /// </summary>
    private float updateLeftDistanceTimer;

    public GameObject InGameObjectivePrefab;
    public Transform InGameObjectivesContainer;

    /// <summary>
    /// Replaced with a fresh list by AddInGameObjectives, and filled only in non-tutorial,
    /// non-multiplayer races, the same condition UpdateInGameObjectives checks before reading it.
    /// </summary>
    public List<InGameObjectives> ListInGameObjectives;

    private void Awake()
    {
        // Build runs first because GameStarted(false) below hides the pooled group views that
        // Build creates.
        Build();

        ButtonLeave.onClick.AddListener(() =>
        {
            OnLeave();
        });

        ButtonSFX.button.onClick.AddListener(() =>
        {
            ToggleSFX();
        });

        ButtonMusic.button.onClick.AddListener(() =>
        {
            ToggleMusic();
        });

        GameStarted(false);

        // Buttons are reset and then set from SoundManager's current flags, so their look matches
        // the active sound and music state when the HUD opens.
        ButtonSFX.Reset();
        ButtonMusic.Reset();

        if (Singleton<SoundManager>.Instance.SoundOn)
        {
            ButtonSFX.Enable();
        }
        else
        {
            ButtonSFX.Disable();
        }

        if (Singleton<SoundManager>.Instance.MusicOn)
        {
            ButtonMusic.Enable();
        }
        else
        {
            ButtonMusic.Disable();
        }

        SetFastForwardingLabel();
    }

    /// <summary>
    /// Shows or hides the pause button, info panel, camera marker and every pooled group view
    /// together; showing also replays the scale-in tweens in ShowPauseButton.
    /// </summary>
    public void GameStarted(bool started = true)
    {
        ShowPauseButton(started);
        CameraMarker.gameObject.SetActive(started);

        for (int i = 0; i < groupsList.Count; i++)
        {
            groupsList[i].gameObject.SetActive(started);
        }
    }

    /// <summary>
    /// Updates the button visuals first, then flips SoundOn, and plays the select sound only after
    /// the change; ToggleMusic plays it before flipping its flag.
    /// </summary>
    void ToggleSFX()
    {
        bool newSFXState = !Singleton<SoundManager>.Instance.SoundOn;

        if (newSFXState)
        {
            ButtonSFX.Enable();
        }
        else
        {
            ButtonSFX.Disable();
        }

        Singleton<SoundManager>.Instance.SoundOn = newSFXState;
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
    }

    void ToggleMusic()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

        bool newMusicState = !Singleton<SoundManager>.Instance.MusicOn;

        if (newMusicState)
        {
            ButtonMusic.Enable();
        }
        else
        {
            ButtonMusic.Disable();
        }

        Singleton<SoundManager>.Instance.MusicOn = newMusicState;
    }

    private void OnLeave()
    {
        GameplayUI.Instance.OnQuitClick();
    }

    private void Update()
    {
        if (GameplayController.Instance != null && !GameplayController.Instance.Finished)
        {
            UpdateMap ();
            UpdateGroups();
            UpdateTimer();
            UpdateLeftDistance();
            UpdateInGameObjectives();
        }

        // The fade runs outside the race check, so it keeps animating after the race is finished.
        if (fadeTimer > 0)
        {
            fadeTimer -= Time.deltaTime;
            // Alpha grows linearly from 0 to 1: with fadeTime 2 and fadeTimer 0.5, alpha is (2 -
            // 0.5) / 2 = 0.75.
            Fade.color = new Color(0, 0, 0, (fadeTime - fadeTimer) / fadeTime);
            if (fadeTimer <= 0)
            {
                // On the final frame fadeTimer goes negative, which would push the ratio past 1,
                // so alpha is pinned to exactly 1.
                Fade.color = new Color(0, 0, 0, 1);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape does nothing during a mandatory tutorial, so pause cannot be toggled there.
            if (TutorialController.IsMandatoryTutorialInProgress())
            {
                return;
            }

            TogglePause();
        }
    }

    private void UpdatePosition(string position)
    {
        LabelPosition.text = position;
    }

    public void ToogleFastForwarding ()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        GameplayController.Instance.ToggleFastForwardingSpeed ();
        SetFastForwardingLabel();
    }

    public void SetFastForwardingLabel()
    {
        // Shows the speed with one decimal, e.g. a speed of 2 gives "2.0x".
        FastForwardingLabel.text = GameplayController.Instance.GetFastForwardingSpeed().ToString("0.0") + "x";
    }

    /// <summary>
    /// Runs once per second. Groups[0] is treated as the leading group, and its first cyclist
    /// supplies the distance.
    /// </summary>
    private void UpdateLeftDistance()
    {
        updateLeftDistanceTimer -= Time.deltaTime;

        if (updateLeftDistanceTimer <= 0)
        {
            updateLeftDistanceTimer++;

            if (GameplayController.Instance != null && 
                GameplayController.Instance.Groups.Count > 0 && 
                GameplayController.Instance.Map != null && 
                GameplayController.Instance.Map.FinishingLine != null)
            {
                // The position label reads "P" when the leading group is the peloton and "#1"
                // otherwise.
                UpdatePosition(GameplayController.Instance.Groups[0].Type == GroupType.PELOTON ? "P" : "#1");

                float distanceUntilFinishLine = GameplayController.Instance.Map.FinishingLine.Position.x - GameplayController.Instance.Groups[0].Cyclists[0].Position.x;
                // A rider already past the finish line gives a negative distance, so the label
                // shows "-" instead.
                string distanceUntilFinishLineStr = "-";
                if (distanceUntilFinishLine >= 0)
                {
                    // Converts scene units to kilometres: with the finish at x=500, the rider at
                    // x=300 and 100 units per km, this gives 2 km, shown as "2.0" plus the
                    // localized suffix after any mile conversion.
                    float distanceInKm = distanceUntilFinishLine / GameplayController.Instance.Map.OneKmOfStageInSceneValues;

                    distanceUntilFinishLineStr = Helpers.KilometersInMilesIfNecessary(distanceInKm).ToString("0.0") + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX");
                }
                
                UpdateDistance(distanceUntilFinishLineStr);
            }
        }
    }

    private void UpdateDistance(string distance)
    {
        LabelDistance.text = distance;
    }

    private void UpdateTimer()
    {
        // Race time is truncated to whole seconds; 3725 s is formatted below as 1:02:05 (hours,
        // then two-digit minutes and seconds).
        int timeElapsed = (int)GameplayController.Instance.GetCurrentRaceTime();

        // The label turns red once EndTime and TimeOfFirstRiderFinished differ by more than one
        // second; nothing in this class sets it back to another color.
        if (Mathf.Abs(GameplayController.Instance.EndTime - GameplayController.Instance.TimeOfFirstRiderFinished) > 1)
        {
            LabelTimer.color = Color.red;
        }

        LabelTimer.text = string.Format("{0}:{1:00}:{2:00}", timeElapsed / 3600, timeElapsed / 60 % 60, timeElapsed % 60);
    }

    private void UpdateMap()
    {
        if (GameplayController.Instance != null && 
            GameplayController.Instance.Map != null)
        {
            float mapRatio = MiniMap.GetRatioWidth();
            float minimapWidth = MiniMap.GetMinimapWidth();
            int roadTileSeen = GameplayController.Instance.Map.GetRoadTile(GameplayController.Instance.GameCamera.Position.x);
            // Marker x is the minimap's left edge (-width/2) plus the camera's road tile index
            // times pixels per tile: with ratio 2 and tile 40, x = -width/2 + 80.
            float tilePosition = roadTileSeen * mapRatio;
            // Move the camera marker
            CameraMarker.rectTransform.anchoredPosition = new Vector2(-minimapWidth / 2 + tilePosition, CameraMarker.rectTransform.anchoredPosition.y);

            // Width is the number of road tiles the camera view spans times pixels per tile: a
            // view of 10 scene units over tiles 2.5 units wide spans 4 tiles, so 8 px at ratio 2.
            CameraMarker.rectTransform.sizeDelta = new Vector2(mapRatio * MapHelpers.GetCameraViewInSceneValue() / MapHelpers.PixelValueToSceneValue(GameplayController.Instance.Map.SpritesReferences.RoadElementWidth), CameraMarker.rectTransform.sizeDelta.y);
        }
    }

    private void UpdateGroups()
    {
        groupsUpdateTimer -= Time.deltaTime;

        // Refreshes once per second, or at once when groups split or merge and the count changes.
        if (groupsUpdateTimer <= 0 || GameplayController.Instance.Groups.Count != groupCount)
        {
            groupsUpdateTimer++;

            groupCount = GameplayController.Instance.Groups.Count;
            int highestGroupShown = 0;
            // Only groups with at least one unfinished cyclist are shown; finished groups drop out
            // and later groups shift down a slot.
            List<Group> ongoingGroups = GameplayController.Instance.Groups.FindAll(g => { return !g.AllCyclistsFinished(); });

            for (int i = 0; i < groupsList.Count; i++)
            {
 
                // Pool slots beyond the ongoing groups get null, which clears them.
                groupsList[i].SetGroup(i < ongoingGroups.Count ? ongoingGroups[i] : null);
                highestGroupShown = i;
            }

            // Search for a peloton that  is not among the first handled groups 
            // and show it overlapping the first groups's row on the HUD
            for (int i=highestGroupShown + 1; i<ongoingGroups.Count; i++)
            {
                if (ongoingGroups[i].Type == GroupType.PELOTON)
                {
                    groupsList[groupsList.Count - 1].SetGroup(ongoingGroups[i]);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Creates one widget per current objective of the selected competition. SetParent with
    /// worldPositionStays false lets each widget take the container's layout.
    /// </summary>
    private void AddInGameObjectives()
    {
        if (!GameplayController.Instance.IsTutorial &&
            !GameplayController.Instance.IsMultiplayer)
        {
            CompetitionStateData csd = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
            List<CompetitionObjectivesSingleData> listCurrentObjectives = csd.Objectives.GetCurrentObjectives();

            ListInGameObjectives = new List<InGameObjectives>();

            for (int i = 0; i < listCurrentObjectives.Count; i++)
            {
                GameObject main = Instantiate(InGameObjectivePrefab) as GameObject;
                main.SetActive(true);

                InGameObjectives ce = main.GetComponent<InGameObjectives>();

                main.transform.SetParent(InGameObjectivesContainer, false);

                ce.Build(listCurrentObjectives[i], GameplayController.Instance.CompetitionType);

                ListInGameObjectives.Add(ce);
            }
        }
    }

    private void UpdateInGameObjectives()
    {
        if (!GameplayController.Instance.IsTutorial &&
            !GameplayController.Instance.IsMultiplayer)
        {
            objectivesUpdateTimer -= Time.deltaTime;

            // The strict comparison still fires on the first frame, because subtracting deltaTime
            // from the starting zero makes it negative.
            if (objectivesUpdateTimer < 0)
            {
                objectivesUpdateTimer++;

                int playerSprintPointsEarnedInMap = 0;
                int playerMountainPointsEarnedInMap = 0;

                for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++)
                {
                    Cyclist cyclist = GameplayController.Instance.PlayerCyclists[i];

                    // Virtual points minus the cyclist's stored points gives the points earned in
                    // this stage, summed over all player cyclists.
                    playerSprintPointsEarnedInMap += cyclist.VirtualSprintPoints - cyclist.Data.SprintPoints;

                    playerMountainPointsEarnedInMap += cyclist.VirtualMountainPoints - cyclist.Data.MountainPoints;
                }

                CompetitionStateData csd = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

                int bestPlayerCyclistRankingThisEtape = int.MaxValue;
                // Walks the last gate ranking in order, so the first player cyclist found gives
                // the best 1-based rank; it stays int.MaxValue if no player cyclist is ranked.
                for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; ++i)
                {
                    Cyclist cyclist = GameplayController.Instance.PlayerCyclists.Find(c => c.AssignedId == GameplayController.Instance.Map.LastGateData.Ranking[i]);
                    if (cyclist != null)
                    {
                        bestPlayerCyclistRankingThisEtape = i + 1;
                        break;
                    }
                }

                int playerTimeRankingCurrentPosition = int.MaxValue;
                int playerSprintRankingCurrentPosition = int.MaxValue;
                int playerMountainRankingCurrentPosition = int.MaxValue;
                int playerTimeCoronaRankingCurrentPosition = int.MaxValue;
                int playerSprintCoronaRankingCurrentPosition = int.MaxValue;
                int playerMountainCoronaRankingCurrentPosition = int.MaxValue;
                // Jersey positions are computed only once the last gate has a ranking; until then
                // they stay int.MaxValue. FindIndex returns -1 when no player cyclist is found, so
                // the position becomes 0.
                if (GameplayController.Instance.Map.LastGateData.Ranking.Count > 0)
                {
                    playerTimeRankingCurrentPosition = RankingsHelpers.OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.TIME_RANKING_JERSEY, csd.StaticData.Type).ToList().FindIndex(c => c.IsPlayerCyclist) + 1;
                    playerSprintRankingCurrentPosition = RankingsHelpers.OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.SPRINT_RANKING_JERSEY, csd.StaticData.Type).ToList().FindIndex(c => c.IsPlayerCyclist) + 1;
                    playerMountainRankingCurrentPosition = RankingsHelpers.OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, csd.StaticData.Type).ToList().FindIndex(c => c.IsPlayerCyclist) + 1;

                    // Overall tour rankings use TourCyclists and the player-team flag. They are
                    // computed only from the second stage onward, because IndexOf returns 0 for
                    // the first stage and -1 for a stage not in the list.
                    if (csd.EtapesDataList.Count > 1 && csd.EtapesDataList.IndexOf(GameplayController.Instance.Map.EtapeData) > 0)
                    {
                        playerTimeCoronaRankingCurrentPosition = RankingsHelpers.OrderForJerseyRanking(csd.TourCyclists, JerseyType.TIME_RANKING_JERSEY, csd.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
                        playerSprintCoronaRankingCurrentPosition = RankingsHelpers.OrderForJerseyRanking(csd.TourCyclists, JerseyType.SPRINT_RANKING_JERSEY, csd.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
                        playerMountainCoronaRankingCurrentPosition = RankingsHelpers.OrderForJerseyRanking(csd.TourCyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, csd.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
                    }
                }

                for (int i = 0; i < ListInGameObjectives.Count; i++)
                {
                    ListInGameObjectives[i].UpdateValues(bestPlayerCyclistRankingThisEtape, playerSprintPointsEarnedInMap, playerMountainPointsEarnedInMap,
                        playerTimeRankingCurrentPosition, playerSprintRankingCurrentPosition, playerMountainRankingCurrentPosition,
                        playerTimeCoronaRankingCurrentPosition, playerSprintCoronaRankingCurrentPosition, playerMountainCoronaRankingCurrentPosition,
                        csd.CurrentEtapeNumber == csd.AmountOfStages ? playerTimeRankingCurrentPosition : int.MaxValue,
                        csd.CurrentEtapeNumber == csd.AmountOfStages ? playerSprintRankingCurrentPosition : int.MaxValue,
                        csd.CurrentEtapeNumber == csd.AmountOfStages ? playerMountainRankingCurrentPosition : int.MaxValue);
                }
            }
        }
    }

    /// <summary>
    /// Each call instantiates new pins, another full pool of group views and new objective widgets
    /// without removing earlier ones.
    /// </summary>
    public void Build()
    {
        EtapeData etapeData = GameplayController.Instance.GetCorrectEtapeData();

        GenerateGates(etapeData);

        GenerateGroups(GameplayController.Instance.Groups);

        AddInGameObjectives();
    }

    void GenerateGates(EtapeData etape)
    {
        CompetitionStateData csd = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        Map map = GameplayController.Instance.Map;
        for (int i = 0; i < etape.EtapeGatesData.Length; ++i)
        {
            EtapeGateData etapeGate = etape.EtapeGatesData[i];

            // Start, finish and restock gates get no pin; every other gate does.
            if (etapeGate.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE ||
                etapeGate.StaticData.Type == EtapeGateType.GATE_TYPE_START_LINE ||
                etapeGate.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK)
            {
                continue;
            }

            // Pin position is the gate's fraction of the map length: tile 150 of a 600-tile map
            // gives 0.25.
            float normalizedPosition = ((float)etapeGate.StaticData.TilePosition) / ((float)map.LengthInTiles);
            AddPin(normalizedPosition, etapeGate.StaticData.Type, GameplayController.Instance.CompetitionType);
        }
    }

    void GenerateGroups(List<Group> groups)
    {
        for (int i = 0; i < GROUPS_OBJECTS_POOL_COUNT; ++i)
        {
            AddGroup();
        }

        // Reversing puts the last-instantiated view, the last sibling and so drawn on top in Unity
        // UI, at index 0, so the leading group's marker draws above the others.
        groupsList.Reverse();

        // Only the first min(group count, pool size) slots get a group and are shown at build
        // time; UpdateGroups fills or clears the rest later.
        for (int i = 0; i < GameplayController.Instance.Groups.Count && i < groupsList.Count; i++)
        {
            groupsList[i].SetGroup(GameplayController.Instance.Groups [i]);
            groupsList[i].Show();
        }
    }

    void AddPin(float normalizedPosition, EtapeGateType type, CompetitionType competitionType)
    {
        GameObject main = Instantiate(PrefabPin) as GameObject;
        TopologyPinController pin = main.GetComponent<TopologyPinController>();

        pin.setIcon(type, competitionType);

        main.transform.SetParent(RectElementsContainer.transform, false);

        RectTransform rtPin = main.GetComponent<RectTransform>();
        Vector2 position = Vector2.zero;
        position.x = normalizedPosition;
        // Equal min and max anchors at (x, 0) pin the marker at that fraction of the container
        // width on its bottom edge. Zeroing anchoredPosition removes any offset from the prefab.
        rtPin.anchorMax = position;
        rtPin.anchorMin = position;
        rtPin.anchoredPosition = Vector2.zero;
    }

    void AddGroup()
    {
        GameObject main = Instantiate(PrefabPeloton) as GameObject;
        InGameGroupUIController _groupController = main.GetComponent<InGameGroupUIController>();

        main.transform.SetParent(RectElementsContainer.transform, false);

        groupsList.Add(_groupController);
    }

    /// <summary>
    /// Hiding only deactivates the objects; showing scales both from half size, the pause button
    /// with an elastic ease over one second and the info panel over 0.2 s.
    /// </summary>
    public void ShowPauseButton(bool show = true)
    {
        RectInfos.gameObject.SetActive(show);
        RectPauseButton.gameObject.SetActive(show);

        if (show)
        {
            RectPauseButton.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            RectPauseButton.DOScale(1f, 1f).SetEase(Ease.OutElastic);

            RectInfos.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            RectInfos.DOScale(1f, 0.2f);
        }
    }

    /// <summary>
    /// The local paused flag decides which way to toggle, and GameplayController is told after the
    /// UI has changed.
    /// </summary>
    public void TogglePause()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

        if (paused)
        {
            Unpause();
            GameplayController.Instance.Pause(false);
        }
        else
        {
            Pause();
            GameplayController.Instance.Pause(true);
        }
    }

    /// <summary>
    /// Changes only the visuals and the local flag and leaves gameplay pause untouched, so the
    /// caller is expected to have set the gameplay state itself.
    /// </summary>
    public void HandlePauseUI(bool paused)
    {
        if (paused)
        {
            Pause();
        }
        else
        {
            Unpause();
        }
    }

    public void Pause ()
    {
        paused = true;
        AnimatorButtonPause.SetTrigger ("ToPause");
        AnimatorBottonUI.SetTrigger ("ToPause");
        // The leave button gets a trigger only here; Unpause sends it no matching trigger.
        AnimatorLeaveButton.SetTrigger ("ToCancel");
    }

    public void Unpause ()
    {
        paused = false;
        AnimatorButtonPause.SetTrigger ("ToPlay");
        AnimatorBottonUI.SetTrigger ("ToPlay");
    }

    /// <summary>
    /// Activates the overlay and restarts the countdown. A time of zero leaves fadeTimer at zero,
    /// so Update never divides by it and the overlay's current color stays unchanged.
    /// </summary>
    public void ShowFade(float time)
    {
        Fade.gameObject.SetActive(true);
        fadeTime = time;
        fadeTimer = fadeTime;
    }
}
