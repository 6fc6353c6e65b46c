/*
 * Shows one cyclist on a card and keeps its buttons in step with the card's mode flags. buildCard
 * fills the flag, portrait, type icon, league-tinted backgrounds and text, stats, overall value,
 * stars and morale gauge from a CyclistData, then calls updateState. updateState hides every
 * action element and shows the one that belongs to the first true flag in a fixed priority order;
 * callers set those flags beforehand, and startThinking/stopThinking pause and resume it. Update
 * moves the morale gauge fill toward the target that buildCard computes. The selected, not-allowed
 * and busy overlays go on top through foregroundContainer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FenvaLin;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;
using DG;
using DG.Tweening;

//******************************************************
//* Renders a cyclist model in a card visualization.
//******************************************************

public class CyclistCardView : MonoBehaviour {


	public RectTransform cardRect;
    public RectTransform innerPanelRect;
    public CanvasGroup canvasGroup;
    /// <summary>
    /// The cyclist shown; buildCard replaces it and update() does nothing while it is null.
    /// </summary>
    public CyclistData cyclistModel;
    public Vector2 initInerPosition;
    public Button actionButton;


	[SerializeField] private GameObject mentalGaugeParent;
	[SerializeField] private Image mentalGaugeValueImage;
	[SerializeField] private GameObject mentalIncreasingAnimationParent;
	[SerializeField] private CanvasParticleEmitter[] mentalIncreasingAnimationParticleEmitters;

    public GameObject replaceButton;
    public GameObject buyButton;
    public GameObject sellButton;
    public GameObject assignButton;
	public GameObject exchangeButton;
	public GameObject notAllowedExchangeButton;
	public GameObject trainButton;
	public GameObject trainingButton;
	public GameObject trainingCompleteButton;
    public GameObject notAllowed;
	public GameObject checkIcon;
	public GameObject energyContainer;
	public Image energyBar;

    public TextMeshProUGUI labelFlat;
    public TextMeshProUGUI labelMountain;
    public TextMeshProUGUI labelDetermination;
    public TextMeshProUGUI labelCoop;
    public TextMeshProUGUI labelFinishing;

    public TextMeshProUGUI labelName;
	public TextMeshProUGUI labelValue;

    public GameObject sprinterIco;
    public GameObject roulerIco;
    public GameObject baroudeurIco;
    public GameObject climberIco;

	[Serializable]
	public class BackgroundData
	{
		public Sprite BackgroundCard;
		public Sprite BackgroundGradient;
	}

	public List<Image> ForegroundShapes;
	public List<Image> BackgroundShapes;
	public List<Image> BackgroundGradientsShapes;

	public List<BackgroundData> ListBackgroundData;
	public List<Sprite> ListSpriteType;

	public TextMeshProUGUI actionButtonLabel;

    /// <summary>
    /// Mode flags read by updateState; isBought is refreshed from the player's inventory by update
    /// and buildCard, the others are set from outside.
    /// </summary>
    internal bool isBought;
    internal bool inChange;
	internal bool repleceable;
	internal bool inCurrentTeam;

	public TextMeshProUGUI timerLabel;
	public TextMeshProUGUI LabelNotAllowed;

	public GameObject startsContainer;

	/// <summary>
	/// StarView children of startsContainer, collected on the first buildCard and reused
	/// afterwards.
	/// </summary>
	private StarView[] starList;
	/// <summary>
	/// Every TextMeshProUGUI under the card, recolored by buildCard according to league and level.
	/// </summary>
	private TextMeshProUGUI[] textMeshList;

	/// <summary>
	/// Indexed by the same background index as ListBackgroundData, so both need an entry for the
	/// highest index buildCard can compute.
	/// </summary>
	public List<Color> colorList;
	public Material whiteFontMaterial;
	public Material regularMaterial;

	public GameObject foregroundContainer;

	public Image gradientMask;

	public Image flagImage;
	public Image ImageCyclist;

	public bool inTemSet;

    internal bool isAbleToTraining;
    internal bool training;
    internal bool trainingComplete;

	/// <summary>
	/// While true, updateState hides everything and shows no button; set by startThinking, cleared
	/// by stopThinking.
	/// </summary>
	private bool thinking;
	internal bool noButton;
	internal bool Shown;

    public bool isSellingEnabled;
    public bool forMoraleSelect;
	public bool forMoraleScreen;

	public TextMeshProUGUI MaxLevelLabel;

	private bool moraleGaugeAnimationEmittersEnabled;
	/// <summary>
	/// Target gauge fill from 0 to 1; -1 means no target for the current cyclist yet, so the next
	/// buildCard sets the fill at once instead of animating it.
	/// </summary>
	private float moraleGaugePercentage = -1f;
	// used to interpolate the animation value for morale


	void Awake()
    {
        noButton = false;
        // Collected here so buildCard can recolor text even when it runs before Start.
        textMeshList = GetComponentsInChildren<TextMeshProUGUI>();
    }

    // Use this for initialization
    void Start () 
	{
		if(textMeshList == null)
        {
			textMeshList = GetComponentsInChildren<TextMeshProUGUI>();
		}

		initInerPosition = innerPanelRect.position;

		inChange = false;
	}

	

	void Update()
	{
		// The gauge only animates upward: it grows by 0.1 per second, so an empty bar fills in 10
		// s, and a target below the current fill is left alone. Example: fill 0.30, target 0.80,
		// deltaTime 0.02 gives 0.302.
		if(moraleGaugePercentage > 0f)
		{
			float oldValue = mentalGaugeValueImage.rectTransform.anchorMax.x;
			if(moraleGaugePercentage - oldValue > 0.01f)
			{
				// moraleGaugePercentage is greater than oldValue - interpolate
				float newValue = oldValue + Time.deltaTime/10f;	// the newValue must interpolate over a constant time - regardless of delta time - use 10 seconds animation time
				newValue = Mathf.Min(newValue, moraleGaugePercentage);
				// Emitters run while the gap left after this step exceeds 0.01, and stop on the
				// step that reaches the target.
				EnableMoraleGaugeAnimationEmitters(moraleGaugePercentage - newValue > 0.01f);
				mentalGaugeValueImage.rectTransform.anchorMax = new Vector2(newValue, 1f);
			}
		}
	}

    /// <summary>
    /// Days are folded into hours: 90061 s is 1 d 1 h 1 min 1 s, shown as "25:01:01".
    /// </summary>
    internal void updateTimer(int remainingTimeInSeconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(remainingTimeInSeconds);
        string timeAsString = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);
        timerLabel.text = timeAsString;
    }

    /// <summary>
    /// Rebuilds only a bought cyclist's card; a card not in the inventory keeps its previous
    /// content.
    /// </summary>
    public void update(){

        if (cyclistModel == null)
        {
            return;
        }

        isBought = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistModel.StaticData.CyclistId);

        if (isBought)
        {
            buildCard(cyclistModel);
        }
    }

    /// <summary>
    /// Clears the other training flags so updateState reaches the trainingComplete branch, unless
    /// forMoraleSelect or isSellingEnabled take priority.
    /// </summary>
    public void trainingCompleteState()
    {
        isAbleToTraining = false;
        training = false;
        trainingComplete = true;

        updateState();
    }

    void OnDestroy()
    {
        flagImage = null;
        ImageCyclist = null;
    }

	public void ShowEnergy()
	{
		energyContainer.SetActive(true);
	}

	public void UpdateEnergy(float value, float time = 0.2f, float delay = 0)
	{
		// this prevents invariably the bar from going beyond 90% full and state it's at 100%
		const float maxValueBeforeRounding = 10f;
		// Integer division by 10 after flooring keeps tenths only: 0.97 becomes 0.9 and 1.0 stays
		// 1.0.
		value = Mathf.FloorToInt(value * maxValueBeforeRounding)/maxValueBeforeRounding;

		// Stops any running fill tween so two animations do not fight over the bar; the new tween
		// waits for delay before starting.
		energyBar.DOKill();
		energyBar.DOFillAmount(value, time).SetDelay(delay);
	}

	/// <summary>
	/// Resets every state element; notAllowedExchangeButton and foregroundContainer are not touched
	/// here.
	/// </summary>
	public void HideAllStates()
	{
		replaceButton.SetActive(false);
		buyButton.SetActive(false);
		sellButton.SetActive(false);
		assignButton.SetActive(false);
		exchangeButton.SetActive(false);
		trainButton.SetActive(false);
		trainingButton.SetActive(false);
		trainingCompleteButton.SetActive(false);
		notAllowed.SetActive(false);
		checkIcon.SetActive(false);
		energyContainer.SetActive(false);
		MaxLevelLabel.gameObject.SetActive(false);
	}

    /// <summary>
    /// The first true flag wins, in this order: forMoraleSelect, isSellingEnabled,
    /// isAbleToTraining, training, trainingComplete, inTemSet, inCurrentTeam, repleceable,
    /// inChange, isBought, otherwise buy. Only some branches set actionButton.enabled, so the other
    /// branches keep its previous value.
    /// </summary>
    public void updateState()
    {

        HideAllStates();

        if (noButton)
        {
            return;
        }
       

		if(thinking){
			return;
		}

        if (forMoraleSelect)
        {
            assignButton.SetActive(true);
            actionButtonLabel.text = "isBought";
            actionButton.enabled = true;
        }
        else if (isSellingEnabled)
        {
            sellButton.SetActive(true);
            actionButtonLabel.text = "isSold";
            actionButton.enabled = true;
        }
        else if (isAbleToTraining)
        {
            // From card level 30 the max-level label replaces the train button, and
            // actionButtonLabel keeps its previous text.
            if (cyclistModel != null && cyclistModel.TrainingData != null && cyclistModel.TrainingData.CardLevel >= 30)
            {
                MaxLevelLabel.gameObject.SetActive(true);
                return;
            }

            actionButtonLabel.text = "isAbleToTraining";
            trainButton.SetActive(true);
        }
        else if (training)
        {
            actionButtonLabel.text = "training";
            trainingButton.SetActive(true);
        }
        else if (trainingComplete)
        {
            actionButtonLabel.text = "trainingComplete";
            trainingCompleteButton.SetActive(true);
        }
        else if (inTemSet)
        {
            actionButtonLabel.text = "inTemSet";
            replaceButton.SetActive(true);
        }
        else if (inCurrentTeam)
        {
            actionButtonLabel.text = "In your team";
            exchangeButton.SetActive(true);
        }
        else if (repleceable)
        {
            actionButtonLabel.text = "Replace";
            assignButton.SetActive(true);
        }
        else if (inChange)
        {
            actionButtonLabel.text = "inChange";
            actionButton.enabled = false;
        }
        else if (isBought)
        {
            assignButton.SetActive(true);
            buyButton.SetActive(false);
            actionButtonLabel.text = "isBought";
        }
        else
        {
            actionButtonLabel.text = "!isBought";
            replaceButton.SetActive(false);
            buyButton.SetActive(true);
            // This branch reads cyclistModel, so an unbought card must have a model before
            // updateState; the label ends up showing the cost.
            actionButtonLabel.text = cyclistModel.StaticData.Cost.ToString();
        }
    }

    /// <summary>
    /// Unlike HideAllStates, this leaves notAllowed, checkIcon and the energy bar as they are.
    /// </summary>
    internal void startThinking(){
		thinking = true;
		replaceButton.SetActive(false);
		buyButton.SetActive(false);
		sellButton.SetActive(false);
		assignButton.SetActive(false);
		exchangeButton.SetActive(false);
		trainButton.SetActive(false);
		trainingButton.SetActive(false);
		trainingCompleteButton.SetActive(false);
		MaxLevelLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Recomputes the buttons from the flags, which may have changed while thinking.
	/// </summary>
	internal void stopThinking(){
		thinking = false;
		updateState ();
	}

    public void buildCard(CyclistData _cyclistModel)
    {
        // The icons are reset only when sprinterIco is assigned, but the switch below uses all
        // four icons either way.
        if(sprinterIco != null)
        {
            sprinterIco.SetActive(false);
            roulerIco.SetActive(false);
            baroudeurIco.SetActive(false);
            climberIco.SetActive(false);
        }


		SpriteLoader.LoadSprite(flagImage, "flagsbig-gfx", _cyclistModel.StaticData.Nationality, false);
		SpriteLoader.LoadSprite(ImageCyclist, "portraits-gfx", _cyclistModel.StaticData.Portrait, false);


		// A different cyclist resets the gauge target, so the gauge jumps to the new value instead
		// of animating from the previous cyclist's fill.
		if(cyclistModel == null || _cyclistModel == null || cyclistModel.StaticData.CyclistId != _cyclistModel.StaticData.CyclistId)
		{
			moraleGaugePercentage = -1f;
		}
        cyclistModel = _cyclistModel;
        // UNKNOWN and any type not listed fall back to the sprinter icon.
        switch (cyclistModel.StaticData.Type)
        {

            case CyclistType.UNKNOWN:
                sprinterIco.SetActive(true);
            break;
            case CyclistType.SPRINTER:
                sprinterIco.SetActive(true);
            break;
            case CyclistType.BAROUDEUR:
                baroudeurIco.SetActive(true);
            break;
            case CyclistType.ROULEUR:
                roulerIco.SetActive(true);
            break;
            case CyclistType.CLIMBER:
                climberIco.SetActive(true);
            break;
            default:
                sprinterIco.SetActive(true);
            break;

        }

        isBought = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistModel.StaticData.CyclistId);

		foregroundContainer.SetActive(false);

		// Background index: bronze level n gives n, silver n+3, gold n+6, any other league 0; at
		// level 2, bronze and silver also switch to the white font. Example: silver level 2 gives
		// index 5 with white text.
		int background = 0;
		int levelInLeague = cyclistModel.LeagueLevel;
		Material fontMaterial = regularMaterial;
		if(cyclistModel.StaticData.LeagueLevel == LeagueCategory.BRONZE)
		{
			if(levelInLeague == 2){
				fontMaterial = whiteFontMaterial;
			}

			background = levelInLeague;
		}
        else if(cyclistModel.StaticData.LeagueLevel == LeagueCategory.SILVER)
		{
			if(levelInLeague == 2){
				fontMaterial = whiteFontMaterial;
			}

			background = levelInLeague + 3;
		} 
        else if (cyclistModel.StaticData.LeagueLevel == LeagueCategory.GOLD)
		{
			background = levelInLeague + 6;
		}

		foreach(Image image in ForegroundShapes)
		{
			image.sprite = ListBackgroundData[background].BackgroundCard;
		}

		foreach(Image image in BackgroundShapes)
		{
			image.sprite = ListBackgroundData[background].BackgroundCard;
		}

		foreach(Image image in BackgroundGradientsShapes)
		{
			image.sprite = ListBackgroundData[background].BackgroundGradient;
		}

		if(textMeshList == null){
			textMeshList = GetComponentsInChildren<TextMeshProUGUI>();
		}

		// The value label keeps its own color and material.
		foreach(TextMeshProUGUI textMesh in textMeshList)
		{
			if(textMesh.name != "label_value")
			{
				textMesh.color = colorList[background];
				textMesh.fontMaterial = fontMaterial;
			}
		}

		labelFlat.text = Mathf.FloorToInt(cyclistModel.StatFlatEaseWithTraining).ToString();
        labelMountain.text = Mathf.FloorToInt(cyclistModel.StatMountainEaseWithTraining).ToString();
		labelDetermination.text = Mathf.FloorToInt(cyclistModel.StatDeterminationWithTraining).ToString();
		labelCoop.text = Mathf.FloorToInt(cyclistModel.StatCooperationWithTraining).ToString();
		labelFinishing.text = Mathf.FloorToInt(cyclistModel.StatFinishingWithTraining).ToString();

        labelName.text = cyclistModel.Name;

		// A cyclist without training data shows no stars.
		float stars = cyclistModel.TrainingData == null?0:cyclistModel.TrainingData.Stars;
		float overAllValue = cyclistModel.GetOverallValue();
		labelValue.text = Mathf.Round (overAllValue).ToString();


		// morale gauge
		int moraleTotalValue = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclistModel.StaticData.CyclistId).GetMoraleTotalValue();
		int leagueMaxValue = Singleton<GameDataManager>.Instance.MoraleMaxValue[cyclistModel.StaticData.LeagueLevel];
		// Read before the target is overwritten: a first build, or any screen except the morale
		// screen, sets the fill directly instead of animating it.
		bool moraleGaugeNotSet = moraleGaugePercentage < 0f || !forMoraleScreen;	// if not set or it's not the morale screen, set immediately
		// The float cast avoids integer division; the ratio is capped at 1: 45 of 60 gives 0.75
		// and 90 of 60 gives 1.
		moraleGaugePercentage = Mathf.Min(1f, moraleTotalValue / (float) leagueMaxValue);
		mentalIncreasingAnimationParent.SetActive(forMoraleScreen);
		EnableMoraleGaugeAnimationEmitters(false);

		// Otherwise the current fill stays and Update animates it toward the new target.
		if(moraleGaugeNotSet)
		{
			mentalGaugeValueImage.rectTransform.anchorMax = new Vector2(moraleGaugePercentage, 1f);
			mentalGaugeValueImage.rectTransform.anchoredPosition = new Vector2(0f, 0f);
		}




		if(starList == null){
			starList = startsContainer.GetComponentsInChildren<StarView>();

		}

		for (int i=0;i<starList.Length;i++)
		{
			// Fills the first whole-number count of stars: 3 fills indices 0 to 2, and 2.5 fills
			// indices 0 and 1.
			if(i<=stars-1)
			{
				starList[i].fill();
			}
			else
			{
				starList[i].unfill();
			}
		}

        updateState();
    }

    /// <summary>
    /// Only the Shown flag changes; the object stays active.
    /// </summary>
    internal void hide()
    {
        Shown = false;
    }

    internal void show()
    {
        Shown = true;
    }

    /// <summary>
    /// Also dims the canvas group, which forceShow brings back to full opacity.
    /// </summary>
    internal void forceHide()
    {
        gameObject.SetActive(false);
        Shown = false;
        canvasGroup.alpha = 0.3f;
    }

    internal void forceShow()
    {
        gameObject.SetActive(true);
        Shown = true;
        canvasGroup.alpha = 1;
    }


    internal void notAllowedState()
    {


        checkIcon.SetActive(false);
        notAllowed.SetActive(true);
        foregroundContainer.SetActive(true);
        actionButton.enabled = true;
    }


    internal void removeNotAllowedState()
    {
        notAllowed.SetActive(false);
        foregroundContainer.SetActive(false);
    }




    internal void setSelectedState()
    {
        notAllowed.SetActive(false);
        checkIcon.SetActive(true);
        foregroundContainer.SetActive(true);
        actionButton.enabled = false;
    }

    internal void removeSelectedState()
    {
        foregroundContainer.SetActive(false);
        actionButton.enabled = true;
    }

    /// <summary>
    /// Does nothing on the morale selection screen or when the cyclist is free.
    /// </summary>
    internal void ShowBusy()
    {
		if(forMoraleSelect)
		{
			return;
		}

		if(cyclistModel.IsBusyWithTourOrTraining())
		{
			notAllowedState();
	        if (LabelNotAllowed != null)
	        {
	            // HideAllStates also turns off notAllowed, so it is switched back on right after.
	            HideAllStates();
	            notAllowed.SetActive(true);

	            // Training is checked before tour, so the training message wins when both apply.
	            if (cyclistModel.IsBusyWithTraining())
	            {
	                LabelNotAllowed.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_BUSY_TRAINING");
					notAllowedExchangeButton.SetActive(true);
	            }
	            else if (cyclistModel.IsBusyWithTour())
	            {
	                LabelNotAllowed.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_BUSY_TOUR");
					notAllowedExchangeButton.SetActive(false);
	            }
	        }
		}
    }




	/// <summary>
	/// Enables or disables the animation emitters for the morale gauge
	/// </summary>
	private void EnableMoraleGaugeAnimationEmitters(bool enable = true)
	{
		// The emitters restart only when they switch on, not every frame; a disable request or
		// performance mode pauses both. At least two emitters must be assigned.
		if(enable && !Singleton<Controller>.Instance.ShouldOptimizePerformance)
		{
			if(!moraleGaugeAnimationEmittersEnabled)
			{
				moraleGaugeAnimationEmittersEnabled = true;
				mentalIncreasingAnimationParticleEmitters[0].RestartEmitter();
				mentalIncreasingAnimationParticleEmitters[1].RestartEmitter();
			}
		}
		else
		{
			moraleGaugeAnimationEmittersEnabled = false;
			mentalIncreasingAnimationParticleEmitters[0].PauseEmitter();
			mentalIncreasingAnimationParticleEmitters[1].PauseEmitter();
		}
	}


}
