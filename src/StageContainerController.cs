/*
 * Fills one stage card of a stage list from an EtapeData and the currently selected career
 * competition. buildStage must run first. It stores the stage, shows the icon for its sub-type,
 * wires the details toggle and the start button, and opens the info panel. PrepareGatesData then
 * reads that stored data to fill the labels, draw the elevation line and add a pin and a detail
 * row per gate. The built flag makes later calls do nothing until buildStage runs again. setLock
 * and setComplete switch the card between its locked, playable and finished looks.
 */
using System.Linq;
using FenvaLin.ResourcesManagement.Loading;
using Vectrosity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class StageContainerController : MonoBehaviour {
	public Image ImageLogo;
	public Image ImageMountainPointsPin;
	public Button startButton;
	public StagesScreen stageScreen;
	public TextMeshProUGUI labelTitle;
	public TextMeshProUGUI labelStages;
	public TextMeshProUGUI startCity;
	public TextMeshProUGUI endCity;
	public TextMeshProUGUI terrain;
	public TextMeshProUGUI mountainPoints;
    public TextMeshProUGUI sprintPoints;
	public TextMeshProUGUI distance;
	public TextMeshProUGUI LabelLetsRide;
	public TextMeshProUGUI LabelStamina;
	public EtapeTerrainType terrainType;
	public RectTransform pinsContainer;
	public GameObject topologyPin;
	public GameObject mountainIcon;
	public GameObject flatIcon;
	public GameObject hillyIcon;
	public GameObject pavingIcon;
	public GameObject teamTrialIcon;
	public GameObject trialIcon;
	public GameObject lockButton;
	public GameObject completeState;
	public GameObject detailPrefab;
	public RectTransform detailList;
	public TwoStatesButton showDetails;
	public RectTransform detailsContainer;
	public RectTransform infoContainer;
	/// <summary>
	/// Added in Awake so that ShowDetails and ShowStandard can fade both panels through their
	/// alpha.
	/// </summary>
	CanvasGroup canvasGroupDetailsContainer;
	CanvasGroup canvasGroupInfoContainer;
	public Canvas TopologyLineCanvas;
    /// <summary>
    /// Static, so every card shares one line texture. The first PrepareGatesData call that finds it
    /// null creates it, and OnDestroy on any card destroys it and sets it back to null.
    /// </summary>
    private static Texture2D topologyLineStaticTexture;
    private int[] topologyRawData;

    private CompetitionType competitionType;
    private int competitionRawType;
    private EtapeData etapeModel;
    /// <summary>
    /// Cleared by buildStage and set by PrepareGatesData, so pins and detail rows are only added
    /// once per build.
    /// </summary>
    private bool built = false;

    public int Id;
    public GameObject LoadingState;
    public GameObject StandardState;

    /// <summary>
    /// Every card starts on its loading state; PrepareGatesData swaps to the standard state once
    /// the data is filled in.
    /// </summary>
    private void Awake() {
        StandardState.SetActive(false);
        LoadingState.SetActive(true);

        canvasGroupDetailsContainer = detailsContainer.gameObject.AddComponent<CanvasGroup>();
        canvasGroupInfoContainer = infoContainer.gameObject.AddComponent<CanvasGroup>();
    }

    private void OnDestroy() {
        Destroy(topologyLineStaticTexture);
        topologyLineStaticTexture = null;
    }

    /// <summary>
    /// Stores the inputs that PrepareGatesData reads later. Id is fixed at 1 and is what the start
    /// button passes to toGame and to the analytics event.
    /// </summary>
    public void buildStage(EtapeData _etapeModel, CompetitionType _competitionType, int _competitionRawType) {

        built = false;
        Id = 1;
        var _competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        etapeModel = _etapeModel;
        competitionRawType = _competitionRawType;
        competitionType = _competitionType;

        // Every icon is hidden first so that at most one shows; a sub-type the switch does not
        // list leaves all of them hidden.
        mountainIcon.SetActive(false);
        flatIcon.SetActive(false);
        hillyIcon.SetActive(false);
        pavingIcon.SetActive(false);
        teamTrialIcon.SetActive(false);
        trialIcon.SetActive(false);
        showDetails.Reset();

        switch (etapeModel.StaticData.SubType) {
            case EtapeSubType.NORMAL_FLAT: flatIcon.SetActive(true); break;
            case EtapeSubType.NORMAL_BUMPY: hillyIcon.SetActive(true); break;
            case EtapeSubType.NORMAL_MOUNTAIN: mountainIcon.SetActive(true); break;
            case EtapeSubType.TIME_TRIAL: trialIcon.SetActive(true); break;
            case EtapeSubType.TEAM_TIME_TRIAL: teamTrialIcon.SetActive(true); break;
            case EtapeSubType.CLOBBERSTONE: pavingIcon.SetActive(true); break;
            default: break;
        }

        // Listeners are cleared before adding so that calling buildStage again on the same card
        // does not stack click handlers.
        showDetails.button.onClick.RemoveAllListeners();
        showDetails.button.onClick.AddListener(() => {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            showDetails.Toggle();
            // The check runs after Toggle, so an active button brings the info panel back and an
            // inactive one shows the details.
            if (showDetails.active) ShowStandard();
            else ShowDetails();
        });

        startButton.onClick.RemoveAllListeners();
        startButton.onClick.AddListener(() => {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            stageScreen.toGame(Id);
            var _competitionStateData2 = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
            // The competition is looked up again at click time. The event reads as
            // CareerStep_<step id>:Competition_<name id>:EtapeNumber_<Id>.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CareerStep_" + _competitionStateData2.PageReference.CareerStepReference.StaticData.CareerStepId + ":Competition_" + _competitionStateData2.StaticData.NameLocalizationId + ":EtapeNumber_" + Id);
        });

        ShowStandard();
    }

    /// <summary>
    /// Only activates the details object; the info panel is faded out by alpha but stays active.
    /// </summary>
    private void ShowDetails() {
        detailsContainer.gameObject.SetActive(true);
        Fader.Fade(canvasGroupDetailsContainer, 0f, 1f, 0.5f, 0.2f);
        Fader.Fade(canvasGroupInfoContainer, 1f, 0f, 0.5f, 0f);
    }

    /// <summary>
    /// Mirror of ShowDetails: activates the info object and fades the details group out while the
    /// info group fades in.
    /// </summary>
    private void ShowStandard() {
        infoContainer.gameObject.SetActive(true);
        Fader.Fade(canvasGroupDetailsContainer, 1f, 0f, 0.5f, 0f);
        Fader.Fade(canvasGroupInfoContainer, 0f, 1f, 0.5f, 0.2f);
    }

	/// <summary>
	/// Restock gates get no row. The row is parented with worldPositionStays false, so it takes its
	/// placement from the list rather than from its spawn point.
	/// </summary>
	void AddDetailLine(int id, string gateName, string gateDistanceText, string gatePercentText, string gateLengthText, EtapeGateType gateType, CompetitionType competitionType) {
	    if (gateType == EtapeGateType.GATE_TYPE_RESTOCK ) {
	        return;
	    }

	    var go = Instantiate(detailPrefab, default(Vector2), Quaternion.identity) as GameObject;
		go.transform.SetParent (detailList.transform, false);
		StageDetailController detail = go.GetComponent ("StageDetailController") as StageDetailController;
        detail.Build(id, gateName, gateDistanceText, gatePercentText, gateLengthText, gateType, competitionType);
	}
	
	public void PrepareGatesData() {
        if (built)
            return;

	    var _competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

	    // The logo is shown and loaded only when a logo name is set; otherwise it is hidden.
	    if (_competitionStateData.StaticData.LogoImageName != null && _competitionStateData.StaticData.LogoImageName != string.Empty) {
	        ImageLogo.gameObject.SetActive(true);
	        SpriteLoader.LoadSprite(ImageLogo, _competitionStateData.StaticData.LogoImageAssetBundle, _competitionStateData.StaticData.LogoImageName, false);
	    }
	    else {
            ImageLogo.gameObject.SetActive(false);
	    }

        // Under Vuelta rules the mountain-points pin gets a white pin sprite tinted blue;
        // otherwise only its tint is reset to white. A card without this image skips both.
        if (ImageMountainPointsPin != null && _competitionStateData.StaticData.Type == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION) {
            SpriteLoader.LoadSprite(ImageMountainPointsPin, "small-icons-gfx", "pin_white", false);
            ImageMountainPointsPin.color = new Color(0.1f, 0.3f, 0.65f);
        }
        else if (ImageMountainPointsPin != null) {
            ImageMountainPointsPin.color = Color.white;
        }

        labelTitle.text = etapeModel.StaticData.Name;

        startCity.text = etapeModel.StaticData.StartCity;
        endCity.text = etapeModel.StaticData.EndCity;

        // A 4x4 all-white texture, so the line's final colour comes from the SetColor call in
        // CreateTopologyLine.
        if (topologyLineStaticTexture == null) {
            topologyLineStaticTexture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int y = 0; y < topologyLineStaticTexture.width; y++) {
                for (int x = 0; x < topologyLineStaticTexture.height; x++) {
                    topologyLineStaticTexture.SetPixel(y, x, Color.white);
                }
            }
            topologyLineStaticTexture.Apply();
        }

		topologyRawData = etapeModel.StaticData.RawData;

	    // Time trials and team time trials change the start caption and set the stamina label to
	    // "0" instead of "1".
	    bool isATimeTrial = etapeModel.StaticData.Type == EtapeType.ETAPE_TIME_TRIAL || etapeModel.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL;
	    LabelLetsRide.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(isATimeTrial ? "ID_SIMULATE_TIME_TRIAL" : "ID_LETS_RIDE");
	    LabelStamina.text = isATimeTrial ? "0" : "1";

        StandardState.SetActive(true);
        LoadingState.SetActive(false);

        CreateTopologyLine(topologyRawData);

	    var staticData = etapeModel.StaticData;

        // Set before the gate loop, so a second call returns early even if the loop throws partway
        // through.
        built = true;

        var sprintPts = 0;
        var mountainPts = 0;

        var etapeGateType = Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary.ContainsKey(competitionRawType) ? Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary[competitionRawType] : null;

	    var lastGateTilePosition = staticData.LastGateStaticData.TilePosition;
	    // Gates whose type is the enum default are skipped completely: they add no points, no pin
	    // and no row. The mountain and sprint totals are summed over all the other gates.
	    for ( var i = 0; i < staticData.EtapeGatesStaticData.Length; i++ ) {
	        var gate = staticData.EtapeGatesStaticData[i];
	        if ( gate.Type == default(EtapeGateType) ) {
	            continue;
	        }

            mountainPts += StatisticsHelper.MountainPointForGate(staticData, gate, -1, competitionRawType);
            sprintPts += StatisticsHelper.SprintPointForGate(staticData, gate, -1, competitionRawType);
            
            var name = gate.Name;
	        // The gate's distance is its TilePosition as a share of the last gate's, times the
	        // stage length. For example, a gate a quarter of the way along a 120 km stage reads
	        // 30, or that distance in miles when conversion applies, rounded by "0." and followed
	        // by the suffix.
	        var gateDistanceText = Helpers.KilometersInMilesIfNecessary(gate.TilePosition / lastGateTilePosition * staticData.DistanceKM).ToString("0.") + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX");
            // A summit length or percentage of zero is shown as "-".
            var lenght = gate.SummitLength != 0 ? "" + gate.SummitLength : "-";
            var percent = gate.SummitPercentage != 0 ? gate.SummitPercentage + "%" : "-";

            // Start and finish gates get a row but no pin. Other pins set both anchors to (t, 0),
            // which places them at that fraction of the container's width along its bottom edge.
            if (gate.Type != EtapeGateType.GATE_TYPE_START_LINE && gate.Type != EtapeGateType.GATE_TYPE_FINISH_LINE) {
                var t = gate.TilePosition / lastGateTilePosition;

                GameObject pinObj = Instantiate(topologyPin, new Vector3(), Quaternion.identity) as GameObject;
                var pin = pinObj.GetComponent<TopologyPinController>();
                pin.setIcon(gate.Type, competitionType);
                pinObj.transform.SetParent(pinsContainer.transform, false);
                RectTransform rectTransform = pinObj.GetComponent<RectTransform>();
                var anchor = new Vector2();
                anchor.x = t;
                rectTransform.anchorMax = anchor;
                rectTransform.anchorMin = anchor;
                rectTransform.anchoredPosition = new Vector2();
            }

            // The row index is the gate's array index, so skipped gates leave gaps in the grey and
            // black alternation.
            AddDetailLine(i, name, gateDistanceText, percent, lenght, gate.Type, competitionType);
        }

	    Sprite terrainIcon;
        string terrain;

        // Picks the terrain caption by sub-type. Any sub-type not listed falls back to the flat
        // caption.
        if ( etapeModel.StaticData.SubType == EtapeSubType.CLOBBERSTONE ) {
            terrainIcon = null;
            terrain = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_PAVEMENT");
        }
        else if ( etapeModel.StaticData.SubType == EtapeSubType.TEAM_TIME_TRIAL ) {
            terrainIcon = null;
            terrain = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_TEAM_TIME_TRIAL");
        }
        else if ( etapeModel.StaticData.SubType == EtapeSubType.TIME_TRIAL ) {
            terrainIcon = null;
            terrain = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_TIME_TRIAL");
        }
        else if ( etapeModel.StaticData.SubType == EtapeSubType.NORMAL_BUMPY ) {
            terrainIcon = null;
            terrain = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_BUMPY");
        }
        else if ( etapeModel.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN ) {
            terrainIcon = null;
            terrain = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_MOUNTAIN");
        }
        else {
            terrainIcon = null;
            terrain = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_FLAT");
        }

        var sprintPointsText = sprintPts.ToString();
        var mountainPointsText = mountainPts.ToString();
        // A stage type of 0 gets the tutorial label and any other type the stage label, each
        // followed by the stage number.
        var labelStagesText = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(staticData.Type == 0 ? "ID_ETAPE_DETAILS_TUTORIAL" : "ID_ETAPE_DETAILS_STAGE") + " " + staticData.EtapeNumber;

	    // Rounded up before formatting, so 87.2 becomes "88".
	    var distanceText = Mathf.CeilToInt(Helpers.KilometersInMilesIfNecessary(staticData.DistanceKM)).ToString("0.") + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX");

        labelStages.text = labelStagesText;
        distance.text = distanceText;
        mountainPoints.text = mountainPointsText;
        sprintPoints.text = sprintPointsText;
    }

    /// <summary>
    /// Clears the completed look, then shows either the lock or the start button depending on the
    /// flag.
    /// </summary>
    internal void setLock(bool locked) {
        completeState.SetActive(false);
        lockButton.SetActive(locked);
        startButton.gameObject.SetActive(!locked);
    }

    /// <summary>
    /// Hides both the lock and the start button so that only the completed state shows.
    /// </summary>
    internal void setComplete() {
        lockButton.SetActive(false);
        startButton.gameObject.SetActive(false);
        completeState.SetActive(true);
    }

    /// <summary>
    /// Draws nothing for null data. Each sample gets an equal share of the canvas width: for
    /// example, 600 px across 300 samples gives 2 px per point.
    /// </summary>
    private void CreateTopologyLine(int[] rawData)
    {
        if (rawData != null)
        {
            var width = TopologyLineCanvas.GetComponent<RectTransform>().rect.width;
            var pixelsPerItem = width / rawData.Length;

            Vector2[] points = MiniMap.GeneratePoints(MiniMap.NormalizeData(rawData, 130, 0.55f), 10, pixelsPerItem);

            // Builds a 20-pixel continuous line with welded joins, draws it and colours it yellow.
            // It is then moved under the canvas with unit scale, bottom-left anchors and an
            // 80-pixel downward offset.
            var tempVectorLine = new VectorLine("TopologyLine", points.ToList<Vector2>(), topologyLineStaticTexture, 20.0f, LineType.Continuous, Joins.Weld);
            tempVectorLine.Draw();
            tempVectorLine.SetColor(Color.yellow);
            tempVectorLine.rectTransform.SetParent(TopologyLineCanvas.transform);
            tempVectorLine.rectTransform.localScale = Vector3.one;
            tempVectorLine.rectTransform.localPosition = Vector3.zero;
            tempVectorLine.rectTransform.anchorMin = Vector2.zero;
            tempVectorLine.rectTransform.anchorMax = Vector2.zero;
            tempVectorLine.rectTransform.anchoredPosition = new Vector3(0, -80, 0);
            // The line's parent is now the canvas transform, so this removes any Mask component on
            // the canvas object.
            Destroy(tempVectorLine.rectTransform.parent.gameObject.GetComponent<Mask>());
        }
    }
}
