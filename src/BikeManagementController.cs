/*
 * Drives the bike management screen: part panels with matching in-bike hotspots, four stat bars,
 * and a buy panel that grows from the selected part's row to preview its next level. partSelected
 * turns the row into a vertical anchor for openPurchase; if a panel is already open, closePurchase
 * shrinks it and then reopens it at the new row when its tween completes. The purchase button
 * opens the shared upgrade modal, whose confirm runs buyPart and whose close collapses the buy
 * panel. After a level increase, updateBikeInfo recalculates the bike and rebuilds the bars and
 * panels. The purchaseOpened and inTransition flags gate these transitions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement;
using DG.Tweening;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;

public class BikeManagementController : MonoBehaviour {

	public Animator animator;

	public FENVALINScreenManager screenManager;

	public RectTransform buyPanel;
	public RectTransform buyPanelContent;
	public RectTransform purchaseContainer;
	public CanvasGroup buyPanelCanvasGroup;
	public Button closePurchaseButton;

    /// <summary>
    /// Indexed in parallel: entry i of partsPanelList and inBikePartList is the same slot, with 0
    /// to 4 mapped to frame, handlebar, pedal, shifter and wheel. updateBikePartsView indexes
    /// inBikePartList by the parts panel index, so it needs at least as many entries.
    /// </summary>
    public List<BikePartPanelView> partsPanelList;
    public List<InBikePartView> inBikePartList;
    public List<StatsPanelView> statsPanelList;


    /// <summary>
    /// Resolved from ModalManager on first access and cached. While ModalManager.Instance is
    /// missing it returns null and looks the modal up again on the next access. The cash modal
    /// below uses the same pattern.
    /// </summary>
    private BikePartUpgradeModalController _BikePartUpgradeModal;
    private BikePartUpgradeModalController BikePartUpgradeModal
    {
        get
        {
            if (_BikePartUpgradeModal == null && ModalManager.Instance != null)
                _BikePartUpgradeModal = ModalManager.Instance.GetModal<BikePartUpgradeModalController>("BikePartUpgradeModal");
            return _BikePartUpgradeModal;
        }
    }

    private NotEnoughCashModalController _NotEnoughCashModal;
    private NotEnoughCashModalController NotEnoughCashModal
    {
        get
        {
            if (_NotEnoughCashModal == null && ModalManager.Instance != null)
                _NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            return _NotEnoughCashModal;
        }
    }
 

	public TextMeshProUGUI bikeLevelLabel;
	public TextMeshProUGUI partLevelLabel;
	public TextMeshProUGUI descriptionLabel;
	public TextMeshProUGUI titleLabel;
	public TextMeshProUGUI purchaseButtonLabel;
	/// <summary>
	/// purchaseOpened is true once a panel has opened. openPurchase switches parts by closing
	/// first, and the close button ignores clicks while it is false. inTransition is true for the
	/// length of a size tween, and partSelected drops clicks then.
	/// </summary>
	bool purchaseOpened;
	bool inTransition = false;

    /// <summary>
    /// This is the part at the player's current level for the selected slot, set by openPurchase.
    /// The upgrade modal, buyPart and updateTempStats all read it, so they need a part selected
    /// first.
    /// </summary>
    BikePartItem currentBikePartItem;

	public Button purchaseUpgradeButton;

	public CanvasGroup closeModalCanvasGroup;

	public GameObject possibleBuy;
	public GameObject notPossibleBuy;

	public Image purchaseImage;

	public BikeScreen BikeScreen;

    void Awake()
    {
        Controller.Instance.InitCheck();
        closeModalCanvasGroup.alpha = 0;
        purchaseOpened = false;
        purchaseContainer.localPosition = Vector2.zero;

        // Collapses toward the top edge (anchor 1), but only while a panel is open.
        closePurchaseButton.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            if (!purchaseOpened)
                return;

            closePurchase(1);
        });

        closePurchase(0);
		purchaseUpgradeButton.onClick.AddListener (() =>
		{
            SoundManager.Instance.PlaySound("MENU_SELECT");
            openUpgradeModal();
        });
        // Resolving the modal here needs ModalManager.Instance to exist at Awake. The modal calls
        // closeCallback from Close, so closing it also collapses the buy panel toward the bottom
        // edge.
        BikePartUpgradeModal.closeCallback = closeModal;
	}

	public void closeModal()
	{
		closePurchase (0);
	}

	/// <summary>
	/// Collapses the buy panel, then points the modal's confirm at buyPart and fills it with the
	/// current part and the part one level above before the screen manager opens it.
	/// </summary>
	public void openUpgradeModal()
	{
		if(BikeScreen != null)
			BikeScreen.Tutorial.Next();
		closePurchase (0);

		BikePartUpgradeModal.confirmCallback = buyPart;
        BikePartUpgradeModal.BuildParts(this.currentBikePartItem, GameDataManager.Instance.BikeStaticData.GetNextPart(currentBikePartItem.Type, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(currentBikePartItem.Type)));
        this.screenManager.OpenInteractiveElement(BikePartUpgradeModal);

	}

	/// <summary>
	/// IsPartPurchasable checks the selected slot against the player's bike data. On success the
	/// level-increase callback plays the sound and refreshes the screen, which also closes the
	/// modal.
	/// </summary>
	public void buyPart()
	{
        var isAfordable = GameDataManager.Instance.BikeStaticData.IsPartPurchasable(currentBikePartItem.Type, GameDataManager.Instance.PlayerStateData.BikeData);

        if (isAfordable)
        {
            GameDataManager.Instance.PlayerStateData.BikeData.IncreaseLevel(currentBikePartItem.Type, () =>
            {
                SoundManager.Instance.PlaySound("BUY");
                updateBikeInfo();
            });
        }
        else
        {
            // Closing the upgrade modal runs its closeCallback, so the buy panel collapses before
            // the cash modal opens.
            BikePartUpgradeModal.Close();
            NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
            screenManager.OpenInteractiveElement(NotEnoughCashModal);
        }
    }

    /// <summary>
    /// Close returns early when the modal is not open, so calls from Start and Reset only refresh
    /// the view.
    /// </summary>
    void updateBikeInfo()
	{	
        screenManager.refreshUI();
        BikePartUpgradeModal.Close();
        // Recalculated before the effects are read below, so the bars show post-upgrade values.
        GameDataManager.Instance.PlayerStateData.BikeData.RecalculateParams();

		float normalizedValue = 0;
		float bikeParam = 0;
		float maxBikepParam = 0;

		Controller.Instance.InitCheck();

		// Each bar gets value over maximum; a flat effect of 40 with a maximum of 100 gives 0.4.
		// The delays step by 0.1 s, from 0.2 s for the first bar to 0.5 s for the fourth.
		for(int i=0;i<statsPanelList.Count;i++)
		{
            statsPanelList[i].UpdateTempBar(0, 0);
            switch (i)
			{
				case 0:

                    statsPanelList[i].panelType = BikeParamType.FLAT_EFFECT;
					bikeParam = GameDataManager.Instance.PlayerStateData.BikeData.FlatEffect;
					maxBikepParam = GameDataManager.Instance.BikeStaticData.MaximumFlatEffect;
				    normalizedValue = bikeParam / maxBikepParam;

                    break;
                case 1:

                    statsPanelList[i].panelType = BikeParamType.MOUNTAIN_EFFECT;
                    bikeParam = GameDataManager.Instance.PlayerStateData.BikeData.MountainEffect;
					maxBikepParam = GameDataManager.Instance.BikeStaticData.MaximumMountainEffect;
				    normalizedValue = bikeParam / maxBikepParam;
                   

                    break;
                case 2:

                    statsPanelList[i].panelType = BikeParamType.FINISHING_EFFECT;

                    bikeParam = GameDataManager.Instance.PlayerStateData.BikeData.FinishingEffect;
					maxBikepParam = GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect;
				    normalizedValue = bikeParam / maxBikepParam;

                    break;
                case 3:

                    statsPanelList[i].panelType = BikeParamType.AERODYNAMICS_EFFECT;
                    bikeParam = GameDataManager.Instance.PlayerStateData.BikeData.AerodynamicsEffect;
					maxBikepParam = GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect;
				    normalizedValue = bikeParam / maxBikepParam;


                    break;
                default:
					break;
			}		

			statsPanelList[i].UpdateTempBar(0, 0);
            statsPanelList[i].UpdateStats(bikeParam, maxBikepParam, normalizedValue, 0.2f + 0.1f * i);
        }

        this.bikeLevelLabel.text = GameDataManager.Instance.BikeStaticData.GetBikeLevel(GameDataManager.Instance.PlayerStateData.BikeData).ToString();

        updateBikePartsView ();
	}

	void Start ()
	{
		removeTempStats();
		updateBikeInfo();
	}

	void OnDestroy(){
		purchaseImage = null;
	}

	/// <summary>
	/// Shrinks the buy panel to zero height and hides it. anchorY pins the anchors and pivot so it
	/// collapses toward that height: 0 for the bottom, 1 for the top. A nextAnchor of 0 or more
	/// chains into openPurchase(nextAnchor, id) once the shrink finishes; the default -1 is a plain
	/// close.
	/// </summary>
	void closePurchase(float anchorY, float nextAnchor = -1, int id = 0)
	{
		purchaseOpened = false;

        // Hotspot highlights are cleared only on a plain close; when chaining, openPurchase sets
        // them itself.
        if(nextAnchor <= -1)
        {
            for (int i = 0; i < inBikePartList.Count; i++)
            {
                inBikePartList[i].Deactive();
            }
        }


		closeModalCanvasGroup.alpha = 0;
		Vector2 anchorMax = buyPanel.anchorMax;
		Vector2 anchorMin = buyPanel.anchorMin;
		Vector2 pivotMax = buyPanel.pivot;
		anchorMax.y = anchorY;
		buyPanel.anchorMax = anchorMax;
		anchorMin.y = anchorY;
		buyPanel.anchorMin = anchorMin;
		pivotMax.y = anchorY;
		buyPanel.pivot = pivotMax;
		Vector2 sizeDeltaClosed = buyPanel.sizeDelta;
		// The full height is saved so OnComplete can restore it after hiding. openPurchase reads
		// sizeDelta as its target height and depends on this.
		var tempSizeDeltaInit = buyPanel.sizeDelta;
		sizeDeltaClosed.y  = 0;
		buyPanel.gameObject.SetActive (true);
		// DOKill(true) completes any running size tween first, which also runs its OnComplete.
		buyPanel.DOKill (true);
		inTransition = true;
        buyPanel.DOSizeDelta(sizeDeltaClosed, 0.45f).OnComplete(() => 
		{
			inTransition = false;
			buyPanel.sizeDelta = tempSizeDeltaInit;
			buyPanel.gameObject.SetActive(false);
			if(nextAnchor >= 0)
			{				
				openPurchase(nextAnchor, id);
			}
		});
		buyPanelCanvasGroup.DOKill (true);
        Fader.Fade(buyPanelCanvasGroup, 1, 0, 0.5f, 0).SetDelay(0.4f);

		// Panels reappear bottom-up: with five panels, the last shows after 0.05 s and the first
		// after 0.25 s.
		for (int i = partsPanelList.Count-1; i >= 0; i--)
		{
            partsPanelList[i].Show((partsPanelList.Count -i)*0.05f);
		}

		removeTempStats();
	}

	/// <summary>
	/// If a panel is already open, this closes it and is called again from the close tween's
	/// OnComplete. Otherwise it fills the panel for slot id and grows it at anchorY.
	/// </summary>
	void openPurchase(float anchorY, int id)
	{
		if(BikeScreen!= null)
			BikeScreen.Tutorial.Next();
		if(purchaseOpened)
		{
			closePurchase(1,anchorY, id);
			return;
		}

        for (int i = 0; i < inBikePartList.Count; i++)
        {
            
            if (i == id)
            {
                inBikePartList[i].Active();
            }
            else
            {
                inBikePartList[i].Deactive();
            }
        }

        closeModalCanvasGroup.alpha = 1;

        // Ids outside 0 to 4 leave currentBikePartItem and the title unchanged.
        switch (id)
        {
			case 0:
                
				currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.FRAME, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.FRAME));
				titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_FRAMES");

				break;
			case 1:
				currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.HANDLEBAR, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.HANDLEBAR));
				titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_HANDLEBARS");
				break;
			case 2:
				currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.PEDAL, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.PEDAL));
				titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_PEDALS");
				break;
			case 3:
				currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.SHIFTER, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.SHIFTER));
				titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_SHIFTERS");
				break;
			case 4:
				currentBikePartItem = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.WHEEL, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.WHEEL));
				titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_WHEELS");
				break;
			default:
				break;
		}		



        // The image, level, name and price come from the next part. For a current level of 2 and a
        // maximum of 10, the label shows the localized level word and then 3/10.
        BikePartItem nextBikePart = GameDataManager.Instance.BikeStaticData.GetNextPart(currentBikePartItem.Type, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(currentBikePartItem.Type));
		SpriteLoader.LoadSprite(purchaseImage, nextBikePart.BundleName, nextBikePart.ImageName);

		partLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") +" "+ nextBikePart.Level + "/" + GameDataManager.Instance.BikeStaticData.GetMaximumLevel(nextBikePart.Type);

		descriptionLabel.text = nextBikePart.Name;
		
        purchaseButtonLabel.text = nextBikePart.Price.ToString();

        // A part at or above its maximum shows the not-possible state and leaves the other panels
        // and bars as they are. Otherwise the other panels hide, the bars preview the upgrade, and
        // the selected panel is focused either way.
        if (currentBikePartItem.Level >= GameDataManager.Instance.BikeStaticData.GetMaximumLevel(currentBikePartItem.Type))
        {
            notPossibleBuy.SetActive(true);
            possibleBuy.SetActive(false);
        }
        else
        {
            notPossibleBuy.SetActive(false);
            possibleBuy.SetActive(true);

            for (int i = 0; i < partsPanelList.Count; i++)
            {
                partsPanelList[i].Hide();
            }

            updateTempStats(partsPanelList[id].bikePart);
        }
       
        partsPanelList[id].Focus();

        purchaseOpened = true;
		Vector2 anchorMax = buyPanel.anchorMax;
		Vector2 anchorMin = buyPanel.anchorMin;
		Vector2 pivotMax = buyPanel.pivot;
		anchorMax.y = anchorY;
		buyPanel.anchorMax = anchorMax;
		anchorMin.y = anchorY;
		buyPanel.anchorMin = anchorMin;
		pivotMax.y = anchorY;
		buyPanel.pivot = pivotMax;
        // sizeDelta must hold the full height here, as closePurchase restores it. The panel starts
        // at height 0 and grows back to it after a 0.2 s delay.
        Vector2 sizeDeltaClosed = buyPanel.sizeDelta;
		Vector2 sizeDeltaOpened = buyPanel.sizeDelta;

        sizeDeltaClosed.y  = 0;
		buyPanel.sizeDelta = sizeDeltaClosed;
		buyPanel.DOKill (true);
		inTransition = true;
        buyPanel.DOSizeDelta(sizeDeltaOpened, 0.6f).SetDelay(0.2f).OnComplete(() => 
		{
			inTransition = false;
		});
		buyPanel.gameObject.SetActive (true);
		buyPanelCanvasGroup.DOKill (true);
        Fader.Fade(buyPanelCanvasGroup, 0, 1, 0.5f, 0).SetDelay(0.2f);

    }

	/// <summary>
	/// Previews each stat after the upgrade as the current effect plus the next part's influence,
	/// over the maximum. A flat effect of 40, an influence of 5 and a maximum of 100 give a bar at
	/// 0.45 and a delta of 5. The next part comes from currentBikePartItem.
	/// </summary>
	void updateTempStats(BikePartItem bikePart)
	{
		float normalizedValue = 0;
		float bikeParamTemp = 0;
		float bikeParam = 0;
		float maxBikeParam = 0;

		BikePartItem tempBikepartItem = GameDataManager.Instance.BikeStaticData.GetNextPart(currentBikePartItem.Type,GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(currentBikePartItem.Type));

		for(int i=0;i<statsPanelList.Count;i++)
        {
            statsPanelList[i].UpdateTempBar(0, 0);

			// At level 10 every preview bar is only cleared.
			if(currentBikePartItem.Level == 10)
			{

			}
			else
			{

				switch (i)
				{
					case 0:
                        
                        statsPanelList[i].panelType = BikeParamType.FLAT_EFFECT;
						bikeParamTemp = tempBikepartItem.FlatEffectInfluence;                        
						bikeParam = GameDataManager.Instance.PlayerStateData.BikeData.FlatEffect + bikeParamTemp;
						maxBikeParam = GameDataManager.Instance.BikeStaticData.MaximumFlatEffect;
					    normalizedValue = bikeParam / maxBikeParam;

                        break;
                    case 1:

                        statsPanelList[i].panelType = BikeParamType.MOUNTAIN_EFFECT;
                        bikeParamTemp = tempBikepartItem.MountainEffectInfluence;
						bikeParam = GameDataManager.Instance.PlayerStateData.BikeData.MountainEffect + bikeParamTemp;
						maxBikeParam = GameDataManager.Instance.BikeStaticData.MaximumMountainEffect;
				        normalizedValue = bikeParam / maxBikeParam;


                        break;
                    case 2:

                        statsPanelList[i].panelType = BikeParamType.FINISHING_EFFECT;
                        bikeParamTemp = tempBikepartItem.FinishingEffectInfluence;
						bikeParam = GameDataManager.Instance.PlayerStateData.BikeData.FinishingEffect + bikeParamTemp;
						maxBikeParam = GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect;
				        normalizedValue = bikeParam / maxBikeParam;

                        break;
                    case 3:

                        statsPanelList[i].panelType = BikeParamType.AERODYNAMICS_EFFECT;
                        bikeParamTemp = tempBikepartItem.AerodynamicsEffectInfluence;
                        bikeParam = GameDataManager.Instance.PlayerStateData.BikeData.AerodynamicsEffect + bikeParamTemp;
				        maxBikeParam = GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect;
						normalizedValue = bikeParam / maxBikeParam;

                        break;
                    default:
						break;
				}		

				statsPanelList[i].UpdateTempBar(normalizedValue, bikeParamTemp, 0.08f * i);
        }

	}
}

	/// <summary>
	/// Resets from last to first, with the last bar given the longest delay at 0.1 s per index.
	/// </summary>
	void removeTempStats()
	{
		for(int i=statsPanelList.Count-1;i>=0;i--)
		{
            statsPanelList[i].ResetTempBar(0.1f * i);
		}
	}

	/// <summary>
	/// Returns the screen to its entry state: the panel is closed and hidden without a tween, the
	/// transitionIn animation restarts at normalized time 0, and the panels and stats are rebuilt.
	/// </summary>
	public void Reset()
	{
		purchaseOpened = false;
		closeModalCanvasGroup.alpha = 0;
		animator.Play("transitionIn",-1,0f);
		buyPanel.gameObject.SetActive (false);
		updateBikePartsView();
		// Disabling the AspectRatioFitter stops it from driving the panel's size, leaving
		// sizeDelta to the open and close tweens.
		buyPanel.GetComponent<AspectRatioFitter> ().enabled = false;
		updateBikeInfo();
	}

	private void updateBikePartsView()
	{
		for(int i=0;i<partsPanelList.Count;i++)
		{

			partsPanelList[i].Show(0.2f+i*0.1f);

			// Copied into a local so each lambda keeps its own index instead of the shared loop
			// variable.
			int catched = i;
			// Listeners are cleared first because this runs from Start and every Reset; otherwise
			// each click would fire once per earlier call.
			partsPanelList [i].button.onClick.RemoveAllListeners ();
			partsPanelList[i].button.onClick.AddListener(() => 
			{
				SoundManager.Instance.PlaySound("MENU_SELECT");
				partSelected(catched);
			});

            switch (i)
			{
				case 0:
                    partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.FRAME, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.FRAME)));
                    break;
				case 1:
                    partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.HANDLEBAR, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.HANDLEBAR)));
                    break;
				case 2:
                    partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.PEDAL, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.PEDAL)));
                    break;
				case 3:
                    partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.SHIFTER, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.SHIFTER)));
                    break;
				case 4:
                    partsPanelList[i].SetBikePart(GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.WHEEL, GameDataManager.Instance.PlayerStateData.BikeData.GetCurrentLevel(BikePartType.WHEEL)));
                    break;

				default:
					break;
			}

			inBikePartList [i].button.onClick.RemoveAllListeners ();
			inBikePartList[i].button.onClick.AddListener(() => 
			{
				SoundManager.Instance.PlaySound("MENU_SELECT");
				partSelected(catched);
			});

            inBikePartList[i].Deactive();
        }
	}

	/// <summary>
	/// The anchor is the centre of the panel's row, counted from the top. With 5 panels the step is
	/// 0.2, so panel 0 gives 1 - 0.2 + 0.1 = 0.9 and panel 4 gives 0.1.
	/// </summary>
	void partSelected(int panelId)
	{
		if(inTransition)
			return;
		
		buyPanel.DOKill (true);
		float yStartingPoint = 1 / (float)partsPanelList.Count;
		float anchorYPoint = 1 - (panelId+1) * yStartingPoint + yStartingPoint * 0.5f;
		openPurchase(anchorYPoint, panelId);
	}
}
