/*
 * Drives one cyclist's card in the race HUD: Init fills the name, type icon, jersey and morale
 * bar, then Update polls the cyclist's state. Labels, energy bar, action icon and gate highlight
 * refresh about once per second, while the consume bar and morale bar ease toward their targets
 * every frame. UpdateMorale shows or hides the boost button, shows a first-time popup that pauses
 * the game, and plays particles when morale points rise or fall, comparing against a cached count.
 * The card slides horizontally whenever its Order changes. Init must run before Update, because
 * Update reads Cyclist without a null check.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using FenvaLin.Localization;
using FenvaLin;
using FenvaLin.ResourcesManagement.Loading;

public class InGameCardController : MonoBehaviour
{
    public Cyclist Cyclist;
    public RectTransform EnergyBar;
    public RectTransform ConsumeBar;
    public RectTransform MoraleBar;
    [SerializeField]
    private GameObject MoraleBarFullAnimationParent;
    [SerializeField]
    private GameObject MoraleUsedFirstTimePopupParent;
    public TextMeshProUGUI LabelRank;
    public TextMeshProUGUI LabelName;
    public TextMeshProUGUI LabelDescription;
    public Button ButtonFocus;
    public Image JerseyImage;
    public Animator Animator;
    public GameObject sprinterIco;
    public GameObject roulerIco;
    public GameObject baroudeurIco;
    public GameObject climberIco;
    /// <summary>
    /// Whether the card is expanded; Hide and Show fire their animator triggers only when this
    /// actually flips.
    /// </summary>
    private bool shown;
    /// <summary>
    /// Counts down from zero, so the first Update runs the once-per-second refresh immediately.
    /// </summary>
    private float updateTimer;
    public Image ActionIcon;
    private CyclistActionType currentActionIcon;
    [SerializeField]
    private Button useMoraleButton;
    [SerializeField]
    private Image boxBackground;
    [SerializeField]
    private GenericAnimationColorChange boxBackgroundColorChange;
    [SerializeField]
    private Color usingMoraleBackgroundColor;
    [SerializeField]
    private CanvasParticleAnimationController increaseMoraleAnimation;
    [SerializeField]
    private CanvasParticleAnimationController decreaseMoraleAnimation;
    [SerializeField]
    private CanvasParticleAnimationController useMoraleAnimation;
    [SerializeField]
    private TextMeshProUGUI moraleChangeLabel;
    /// <summary>
    /// Last morale count seen; UpdateMorale compares against it to detect a gain or loss, then
    /// overwrites it.
    /// </summary>
    private int currentMoralePoints;
    private string speedSuffixCache;
    /// <summary>
    /// Eased value of the consume bar, chasing consumeBarValue in UpdateConsumeBar.
    /// </summary>
    private float forceBarInterpolatedValue;
    private float consumeBarValue;
    /// <summary>
    /// -1 means the card has not been positioned yet.
    /// </summary>
    private int currentOrder = -1;
    /// <summary>
    /// Computed in Start from the screen aspect ratio, so slot spacing follows the screen width.
    /// </summary>
    private float cyclistBoxWidth = -1f;
    public int Order = -1;

    private void Start()
    {
        ButtonFocus.onClick.AddListener(OnButtonClick);
        // Fetched once so the description refresh doesn't query localization every second.
        speedSuffixCache = LocalizationManager.Instance.GetLocalizedString("ID_SPEED_SUFFIX");
        // Store the width of a cyclist box:
        cyclistBoxWidth = (Globals.VIRTUAL_HEIGHT * Screen.width / Screen.height) * 0.9f * 0.2f; // 0.2 because the canvas is scaled; 0.9 because that's the width of a box in the hierachy.
    }

    public void Init(Cyclist cyclist)
    {
        Cyclist = cyclist;
        UpdateLabelName();
        UpdateLabelDescription();
        UpdateLabelRanking();
        UpdateJersey();
        // Each icon is enabled only for its matching type, so at most one shows.
        sprinterIco.SetActive(Cyclist.Data.StaticData.Type == CyclistType.SPRINTER);
        roulerIco.SetActive(Cyclist.Data.StaticData.Type == CyclistType.ROULEUR);
        baroudeurIco.SetActive(Cyclist.Data.StaticData.Type == CyclistType.BAROUDEUR);
        climberIco.SetActive(Cyclist.Data.StaticData.Type == CyclistType.CLIMBER);
        // Seeding the cache here stops UpdateMorale from treating the starting points as a gain.
        currentMoralePoints = Cyclist.MoralePoints;
        // Sets the bar straight to the real value so it does not ease in from the prefab width.
        MoraleBar.anchorMax = new Vector2(Cyclist.MoralePointsPercentage, 1);
        MoraleBar.anchoredPosition = new Vector2(0, 0);
        // Zero alpha hides the change label until morale first moves.
        moraleChangeLabel.color = new Color(1,1,1,0);
    }

    public void Hiding()
    {
    }

    public void Showing()
    {
    }

    void Update()
    {
        if (!Cyclist.Finished)
        {
            updateTimer -= Time.deltaTime;
            if (updateTimer <= 0)
            {
                // Adding 1 rather than setting 1 keeps the average at one refresh per second; for
                // example, a timer at -0.02 becomes 0.98.
                updateTimer += 1f;
                UpdateLabelDescription();
                UpdateLabelRanking();
                UpdateEnergyBar(Cyclist.VirtualEnergy / Globals.CYCLIST_MAX_ENERGY);
                SetConsumeBar(Cyclist.ForceCurrentlyBeingApplied / Globals.CYCLIST_MAX_FORCE);

                // The sprite is reloaded only when the action type changes, not on every refresh.
                if (currentActionIcon != Cyclist.State.GetActionType())
                {
                    currentActionIcon = Cyclist.State.GetActionType();
                    SpriteLoader.LoadSprite(ActionIcon, "gameplay-scene-generic-assets", CyclistActionHelpers.GetIconName(currentActionIcon, false), false);
                }
                if (Cyclist.IsApproachingAGate())
                {
                    boxBackgroundColorChange.enabled = true;
                }
                else
                {
                    boxBackgroundColorChange.enabled = false;
                    // Disabling the colour animation is followed by an explicit reset to white.
                    boxBackground.color = Color.white;
                }
            }
            // These two run every frame, outside the one-second gate, so the bars move smoothly.
            UpdateConsumeBar();
            UpdateMorale();
        }
        else
        {
            // Once finished, only the rank keeps updating, and the boost button and highlight are
            // switched off.
            UpdateLabelRanking();
            useMoraleButton.gameObject.SetActive(false);
            boxBackgroundColorChange.enabled = false;
            boxBackground.color = Color.white;
        }

        // Update the position of the cyclist card if the order has changed:
        if (Order >= 0)
        {
            if (currentOrder < 0 || currentOrder != Order)
            {
                // Slot 2 is centred at x 0; Order 0 sits two box widths left, and Order 4 sits two
                // widths right, over a 0.5 s tween.
                transform.DOLocalMoveX((Order - 2) * cyclistBoxWidth, 0.5f);
                currentOrder = Order;
            }
        }
    }

    public void Hide()
    {
        if (shown)
            Animator.SetTrigger("Hide");

        shown = false;
    }

    public void Show()
    {
        if (!shown)
            Animator.SetTrigger("Show");

        shown = true;
    }

    public void ToggleOpening()
    {
        // Cyclist is null until Init runs, hence the guard.
        if (Cyclist != null)
        {
            SoundManager.Instance.PlaySound("DISPLAY_ACTIONS");
            GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(Cyclist, Cyclist.IsPlayerCyclist, true);
            Cyclist.Team.OnCyclistTapped(Cyclist);
        }
    }

    void OnButtonClick()
    {
        SoundManager.Instance.PlaySound("DISPLAY_ACTIONS");

        if (shown) Hide();
        else Show();
    }

    public void ShowNotification()
    {
        // Marks the card as shown so the next button click hides it.
        shown = true;
        Animator.CrossFade("ShowNotification", 0.2f);
    }

    public void HideNotification()
    {
        Animator.SetTrigger("HideNotification");
        shown = false;
    }

    public void UpdateEnergyBar(float normalValue)
    {
        // Starts a new 0.5 s tween toward the target width; Update calls this about once per
        // second.
        DG.Tweening.DOTween.To(() => EnergyBar.anchorMax, (x) => EnergyBar.anchorMax = x, new Vector2(normalValue, EnergyBar.anchorMax.y), 0.5f);
    }

    void UpdateMorale()
    {
        bool moraleIsUsageBlocked = GameplayController.Instance.MoraleUsageBlocked;
        // Each link is null-checked because the notification UI may not exist yet.
        bool isActionPopupVisible = GameplayUI.Instance != null && GameplayUI.Instance.TopUI != null && GameplayUI.Instance.TopUI.InGameNotificationController != null && GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible();
        bool moraleBoosterAvailable = Cyclist.MoralePoints > 0;
        bool isUsingMoraleBooster = Cyclist.IsUsingMoraleBooster();

        CyclistActionType actionType = Cyclist.State.GetActionType();
        // The boost is offered only during these three offensive actions.
        bool goodTimingToUse = actionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE || actionType == CyclistActionType.OFFENSIVE_TRY_ESCAPE || actionType == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE;

        // Update the bar
        float dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        float moraleValue = Cyclist.MoralePointsPercentage;
        // Moves the bar a fraction of the gap toward the target, clamped to 0..1. For example, x
        // 0.4, target 0.8 and dt 0.02 give 0.404. Scaling dt by the fast-forward speed keeps the
        // catch-up rate tied to race time.
        MoraleBar.anchorMax = new Vector2(Mathf.Min(1, Mathf.Max(0, MoraleBar.anchorMax.x - ((MoraleBar.anchorMax.x - moraleValue) * dt * 0.5f))), 1);
        MoraleBar.anchoredPosition = new Vector2(0, 0);
        MoraleBarFullAnimationParent.SetActive(moraleValue >= 1 || isUsingMoraleBooster);

        // Update visibility of the boost button:
        useMoraleButton.gameObject.SetActive(
            !isUsingMoraleBooster
            && goodTimingToUse
            && moraleBoosterAvailable
            && !isActionPopupVisible
            && !moraleIsUsageBlocked
        );

        // The game-wide flag means the popup appears once per game, the first time any card's
        // button becomes visible.
        if (useMoraleButton.gameObject.activeSelf && !GameplayController.Instance.MoraleFirstTimeUsedPopupShown)
        {
            GameplayController.Instance.MoraleFirstTimeUsedPopupShown = true;
            MoraleUsedFirstTimePopupParent.SetActive(true);
            GameplayController.Instance.PauseWithoutUI(true);
        }

        // If something else unpauses the game, the popup is just hidden.
        if (MoraleUsedFirstTimePopupParent.activeSelf && !GameplayController.Instance.IsPaused())
        {
            MoraleUsedFirstTimePopupParent.SetActive(false);
        }
        else if (MoraleUsedFirstTimePopupParent.activeSelf && !MoraleUsedFirstTimePopupParent.activeInHierarchy && GameplayController.Instance.IsPaused())
        {
            // first time used "fallback" in case the game was paused if the popup was shown but the pause button clicked without closing it
            MoraleFirstTimePossiblePopupTapped();
        }

        // Update animations:
        useMoraleAnimation.UpdateAnimationEmitters(isUsingMoraleBooster, -1);
        // While boosting, the gain and loss particles are suppressed.
        if (isUsingMoraleBooster)
        {
            // deactivate the up and down stuff:
            increaseMoraleAnimation.UpdateAnimationEmitters(false, -1);
            decreaseMoraleAnimation.UpdateAnimationEmitters(false, -1);
        }
        else if (currentMoralePoints > Cyclist.MoralePoints)
        {
            increaseMoraleAnimation.UpdateAnimationEmitters(false, -1);
            decreaseMoraleAnimation.UpdateAnimationEmitters(true, 2); // means for 2 seconds
            // The difference is already negative here, so 5 to 3 shows "-2".
            moraleChangeLabel.text = (Cyclist.MoralePoints - currentMoralePoints).ToString();
            moraleChangeLabel.color = new Color(1, 1, 1, 1);
        }
        else if (currentMoralePoints < Cyclist.MoralePoints)
        {
            increaseMoraleAnimation.UpdateAnimationEmitters(true, 2); // means for 2 seconds
            decreaseMoraleAnimation.UpdateAnimationEmitters(false, -1);
            // A positive difference carries no sign, so "+" is added; 3 to 5 shows "+2".
            moraleChangeLabel.text = "+" + (Cyclist.MoralePoints - currentMoralePoints).ToString();
            moraleChangeLabel.color = new Color(1, 1, 1, 1);
        }
        // Updating the cache means each change triggers its animation only once.
        currentMoralePoints = Cyclist.MoralePoints;
    }

    public void SetConsumeBar(float normalValue)
    {
        // Only stores the target; UpdateConsumeBar does the easing each frame.
        consumeBarValue = normalValue;
    }

    public void UpdateConsumeBar()
    {
        // Moves a deltaTime fraction toward the target, so 0.5 toward 1.0 at dt 0.02 gives 0.51.
        // Unlike the morale bar, this is not scaled by fast-forward.
        forceBarInterpolatedValue = forceBarInterpolatedValue + (consumeBarValue - forceBarInterpolatedValue) * Time.deltaTime;
        // Don't go below a certain percentage; and update the corresponding graphics.
        forceBarInterpolatedValue = forceBarInterpolatedValue < 0.15f ? 0.15f : forceBarInterpolatedValue;
        ConsumeBar.anchorMax = new Vector2(forceBarInterpolatedValue, ConsumeBar.anchorMax.y); // Needs to be slightly larger than zero so that it doesnt disapear from view
    }

    public void UpdateLabelName()
    {
        LabelName.text = Cyclist.Data.Name;
    }

    public void UpdateLabelDescription()
    {
        if (Cyclist.State != null && Cyclist.State.GetActionType() == CyclistActionType.GROUP_MATCH_PACE)
        {
            // The "00.0" format pads to two digits and one decimal, so 7.5 prints as "07.5".
            var speedKm = Helpers.KilometersInMilesIfNecessary(GameplayController.Instance.Peloton.DisplayVelocity / 1.86f).ToString("00.0");
            LabelDescription.text = CyclistStateHandler.GetActionOngoingName(CyclistActionType.GROUP_MATCH_PACE) + " <color=#FFFF00>" + speedKm + " " + speedSuffixCache + "</color>";
        }
        else
        {
            // With no state, the group-pace action name is shown without a speed.
            LabelDescription.text = (Cyclist.State != null) ? Cyclist.State.GetActionName() : CyclistStateHandler.GetActionOngoingName(CyclistActionType.GROUP_MATCH_PACE);
        }
    }

    public void UpdateLabelRanking()
    {
        if (GameplayController.Instance != null && GameplayController.Instance.Map != null)
        {
            if (Cyclist.Finished)
            {
                // Finished riders are ranked by their AssignedId in the last gate's ranking; if
                // the id is absent, IndexOf returns -1 and the rank becomes 0.
                int cyclistRank = GameplayController.Instance.Map.LastGateData.Ranking.IndexOf(Cyclist.AssignedId) + 1;
                LabelRank.text = Helpers.GetRankText(cyclistRank);
            }
            else
            {
                // Riders still racing are ranked by their position in the controller's cyclist
                // list.
                int cyclistRank = GameplayController.Instance.Cyclists.IndexOf(Cyclist) + 1;
                LabelRank.text = Helpers.GetRankText(cyclistRank);
            }
        }
    }

    public void UpdateJersey()
    {
        // The jersey depends on both the rider's data and the stage subtype.
        JerseyType wearingJersey = Helpers.GetWearingJersey(Cyclist.Data, GameplayController.Instance.Map.EtapeData.StaticData.SubType);
        Helpers.SetCorrectIngameJersey(JerseyImage, GameplayController.Instance.CompetitionType, wearingJersey, true);
    }

    #region Morale
    public void UseMoraleClicked()
    {
        // Tapping boost while the first-time popup is open closes the popup and calls
        // PauseWithoutUI(false) before boosting.
        if (MoraleUsedFirstTimePopupParent.activeSelf)
        {
            MoraleFirstTimePossiblePopupTapped();
        }
        Cyclist.UseMoraleBooster();
        // The camera then follows the boosted cyclist.
        GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(Cyclist, Cyclist.IsPlayerCyclist, true);
    }

    public void MoraleFirstTimePossiblePopupTapped()
    {
        MoraleUsedFirstTimePopupParent.SetActive(false);
        GameplayController.Instance.PauseWithoutUI(false);
    }
    #endregion
}
