/*
 * A view for a single morale item card. BuildCard stores the item and a click callback, then sets
 * the value, text, color and sprite from the item's type, taking the value from the
 * GameDataManager influence table. UpdateState fills in the quantity and cost and shows or hides
 * the assign row for a selected cyclist. The show and hide methods only set the Shown flag, while
 * their force versions also change the GameObject's active state and the alpha. AnimateChange uses
 * DOTween to slide and fade the card in from one side.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using DG.Tweening;

public class MoraleItemCardView : MonoBehaviour
{

    [SerializeField]
    private RectTransform cardRect;

    [SerializeField]
    private RectTransform innerPanelRect;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private Button actionButton;

	[SerializeField]
	private GameObject quantityParent;
	[SerializeField]
	private TextMeshProUGUI quantityLabel;

	[SerializeField]
	private TextMeshProUGUI valueLabel;
	[SerializeField]
	private TextMeshProUGUI textLabel;
    [SerializeField]
    private TextMeshProUGUI assignLabel;
    [SerializeField]
    private TextMeshProUGUI costLabel;

    [SerializeField]
    private Image textBackground;
	[SerializeField]
	private Image image;

	[SerializeField]
	private Color pressConferenceTitleColor;
	[SerializeField]
	private Sprite pressConferenceSprite;
	[SerializeField]
	private Color attentionFromDirectorColor;
	[SerializeField]
	private Sprite attentionFromDirectorSprite;
	[SerializeField]
	private Color spaColor;
	[SerializeField]
	private Sprite spaSprite;
	[SerializeField]
	private Color sponsorColor;
	[SerializeField]
	private Sprite sponsorSprite;

    private MoraleItemData moraleItemData;

	/// <summary>
	/// Captured once in Start from the inner panel's world position.
	/// </summary>
	private Vector2 initInerPosition;

	/// <summary>
	/// Set by BuildCard and invoked by Clicked with this card.
	/// </summary>
	private Action<MoraleItemCardView> clickDelegate;
    private bool isSelected;
	private bool shown;

    /// <summary>
    /// Set only by SetForShop and never cleared here; it must be set before UpdateState runs for
    /// the cost to be filled in.
    /// </summary>
    private bool forShop;

    public RectTransform CardRect
    {
        get
        {
            return cardRect;
        }
    }

    public MoraleItemData MoraleItemData {
		get {
			return moraleItemData;
		}
	}

    public bool Shown
    {
        get
        {
            return shown;
        }
    }

    public Button ActionButton
    {
        get
        {
            return actionButton;
        }
    }

    void Start ()
	{
		initInerPosition = innerPanelRect.position;
	}
    public void Refresh(CyclistData selectedCyclistData)
    {
        UpdateState(selectedCyclistData);
    }
    /// <summary>
    /// A null cyclist hides the assign label's parent row; otherwise the "{1}" placeholder in the
    /// localized ID_MORALE_ASSIGN text is replaced with the cyclist's name.
    /// </summary>
    public void UpdateState (CyclistData selectedCyclistData)
	{
        if (selectedCyclistData != null)
        {
            assignLabel.transform.parent.gameObject.SetActive(true);
            assignLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_MORALE_ASSIGN").Replace("{1}", selectedCyclistData.StaticData.Name);
        }
        else
        {
            assignLabel.transform.parent.gameObject.SetActive(false);
        }
		if(moraleItemData != null)
        {
            // A quantity of 3 shows as "x3".
            quantityLabel.text = "x" + moraleItemData.Quantity;
        }

        // The cost is filled in only for shop cards that have item data; in every other case the
        // cost label's parent row is hidden.
        if (forShop && moraleItemData != null)
        {
            costLabel.text = moraleItemData.Cost.ToString();
        }
        else
        {
            costLabel.transform.parent.gameObject.SetActive(false);

        }
    }

	/// <summary>
	/// The value label is "+" followed by the influence for the item's type, so an influence of 5
	/// shows "+5". A type outside the four cases leaves the labels, color and sprite unchanged.
	/// </summary>
	public void BuildCard(MoraleItemData _moraleItemData, Action<MoraleItemCardView> _clickDelegate)
	{
		moraleItemData = _moraleItemData;

		clickDelegate = _clickDelegate;

		switch (moraleItemData.Type) {
		case MoraleItemType.ATTENTION_FROM_DIRECTOR:
			valueLabel.text = "+" + Singleton<GameDataManager>.Instance.MoraleInfluences [MoraleInfluenceType.ATTENTION_FROM_DIRECTOR];
			textLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString ("ID_MORALE_ATTENTION_FROM_DIRECTOR");
			textBackground.color = attentionFromDirectorColor;
			image.sprite = attentionFromDirectorSprite;
			break;
		case MoraleItemType.SPA:
			valueLabel.text = "+" + Singleton<GameDataManager>.Instance.MoraleInfluences [MoraleInfluenceType.SPA];
			textLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString ("ID_MORALE_SPA");
			textBackground.color = spaColor;
			image.sprite = spaSprite;
			break;
		case MoraleItemType.SPONSOR:
			valueLabel.text = "+" + Singleton<GameDataManager>.Instance.MoraleInfluences [MoraleInfluenceType.SPONSOR];
			textLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString ("ID_MORALE_SPONSOR");
			textBackground.color = sponsorColor;
			image.sprite = sponsorSprite;
			break;
		case MoraleItemType.PRESS_CONFERENCE:
			valueLabel.text = "+" + Singleton<GameDataManager>.Instance.MoraleInfluences [MoraleInfluenceType.PRESS_CONFERENCE];
			textLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString ("ID_MORALE_PRESS_CONFERENCE");
			textBackground.color = pressConferenceTitleColor;
			image.sprite = pressConferenceSprite;
			break;
			
		}

        // Called with null, so the assign row stays hidden until Refresh is called with a cyclist.
        UpdateState(null);

    }



	public void Clicked ()
	{
		if (clickDelegate != null)
			clickDelegate (this);
	}

    /// <summary>
    /// Changes only the flag; the card's visibility and alpha are not touched.
    /// </summary>
    internal void hide()
    {
        shown = false;
    }

    internal void show()
    {
        shown = true;
    }

    /// <summary>
    /// The alpha stays at 0.3 until forceShow sets it back to 1.
    /// </summary>
    internal void forceHide()
    {
        gameObject.SetActive(false);
        shown = false;
        canvasGroup.alpha = 0.3f;
    }

    internal void forceShow()
    {
        gameObject.SetActive(true);
        shown = true;
        canvasGroup.alpha = 1f;
    }

    /// <summary>
    /// Disabling the Button component stops the selected card from taking clicks until
    /// removeSelectedState.
    /// </summary>
    internal void setSelectedState()
    {
        actionButton.enabled = false;
    }

    internal void removeSelectedState()
    {
        actionButton.enabled = true;
    }

    /// <summary>
    /// DOKill(true) completes the card's running tweens so the position read below is final. From()
    /// runs each tween from the given value back to the current one: for example, side 1 at x 0
    /// starts at -100 and slides to 0 over 0.7s while fading in from alpha 0.
    /// </summary>
    public void AnimateChange(int side)
    {

        cardRect.DOKill(true);

        canvasGroup.DOFade(0, 0.3f).From();
        cardRect.DOLocalMoveX(cardRect.localPosition.x - side * 100f, 0.7f).From();
    }

    public void SetForShop()
    {
        forShop = true;
    }
}
