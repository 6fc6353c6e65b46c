/*
 * Shows one jersey as a card for buying or selecting. BuildCard stores the jersey data and click
 * callback, loads the jersey sprite, name and cost, picks a league background for all four
 * background images, rewires the button, and then calls UpdateState. UpdateState compares jersey
 * IDs with the player's current jersey to choose between the selected, owned and for-sale
 * overlays. Refresh repeats that step once the card has been built.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using DG;
using DG.Tweening;

//*************************************
//* Renders a jersey in a card visualization.
//*************************************

public class JerseyCardView : MonoBehaviour 
{
	[SerializeField] private RectTransform cardRect;
    public RectTransform CardRect
    {
        get
        {
            return this.cardRect;
        }
    }

    [SerializeField] private RectTransform innerPanelRect;
	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private Button actionButton;
	public Button ActionButton 
	{
		get 
		{
			return this.actionButton;
		}
	}

	[SerializeField] private GameObject alreadyBoughtParent;
	[SerializeField] private GameObject toBuyParent;
	[SerializeField] private GameObject alreadySelectedParent;

	[SerializeField] private TextMeshProUGUI labelName;

	[SerializeField] private Image jerseyImage;

	[SerializeField] private TextMeshProUGUI costLabel;

	[SerializeField] private Image leftBackground;
	[SerializeField] private Image rightBackground;
	[SerializeField] private Image leftFadeBackground;
	[SerializeField] private Image rightFadeBackground;

	[SerializeField] private Sprite goldBackgroundSprite;
	[SerializeField] private Sprite silverBackgroundSprite;
	[SerializeField] private Sprite bronzeBackgroundSprite;

	/// <summary>
	/// Null until BuildCard runs; Refresh skips the update while it is null.
	/// </summary>
	private JerseyStaticData jerseyData;
	public JerseyStaticData JerseyData 
	{
		get 
		{
			return this.jerseyData;
		}
	}

	private Vector2 initInerPosition;

	private Action<JerseyStaticData> clickDelegate;

	private bool isSelected;

	private bool shown;
	public bool Shown
	{
		get
		{
			return this.shown;
		}
	}

	// Use this for initialization
	void Start () 
	{
		this.initInerPosition = this.innerPanelRect.position;
	}

	/// <summary>
	/// Does nothing before BuildCard, so it can be called on every card in a list.
	/// </summary>
	public void Refresh(JerseyStaticData playerSelectedJersey, bool isBought)
	{
		if (this.jerseyData == null)
			return;
		this.UpdateState(playerSelectedJersey, isBought);
	}

	/// <summary>
	/// playerSelectedJersey must not be null, because its ID is read; selection compares IDs, not
	/// references.
	/// </summary>
	public void UpdateState(JerseyStaticData playerSelectedJersey, bool isBought, bool forConfirmPopup = false)
	{
        this.isSelected = this.jerseyData.JerseyDataId == playerSelectedJersey.JerseyDataId;

        this.actionButton.enabled = !this.isSelected;

        this.alreadySelectedParent.SetActive(this.isSelected);
        // The selected marker hides the owned marker, and a confirm popup shows neither the owned
        // nor the for-sale overlay. Example: owned, not selected, not in a popup shows only the
        // owned overlay.
        this.alreadyBoughtParent.SetActive(isBought && !forConfirmPopup && !this.isSelected);
		this.toBuyParent.SetActive(!isBought && !forConfirmPopup);

	}

	public void BuildCard(JerseyStaticData _jerseyData, JerseyStaticData playerSelectedJersey, Action<JerseyStaticData> _clickDelegate, bool isBought, bool forConfirmPopup = false)
	{
        this.jerseyData = _jerseyData;

        this.clickDelegate = _clickDelegate;
		
		// The sprite key is the jersey ID as text.
		SpriteLoader.LoadSprite(this.jerseyImage, "teamjerseys-big-gfx", this.jerseyData.JerseyDataId.ToString(), false);
		this.labelName.text = this.jerseyData.Name;
		this.costLabel.text = this.jerseyData.Cost.ToString();

		// Silver and gold have their own sprites, and every other league gets the bronze one.
		Sprite backgroundSprite = goldBackgroundSprite;
		switch (this.jerseyData.League)
		{
			case LeagueCategory.SILVER:
			backgroundSprite = silverBackgroundSprite;
			break;
			case LeagueCategory.GOLD:
			backgroundSprite = goldBackgroundSprite;
			break;
			default:
			backgroundSprite = bronzeBackgroundSprite;
			break;
		}
		this.leftBackground.sprite = backgroundSprite;
		this.rightBackground.sprite = backgroundSprite;
		this.leftFadeBackground.sprite = backgroundSprite;
		this.rightFadeBackground.sprite = backgroundSprite;
		
        // Clears earlier listeners so a rebuilt card fires the callback once.
        this.actionButton.onClick.RemoveAllListeners ();
		this.actionButton.onClick.AddListener(
			delegate {
				Clicked ();
			}
		);
        
		this.UpdateState(playerSelectedJersey, isBought, forConfirmPopup);
    }

	/// <summary>
	/// A null callback makes clicks do nothing.
	/// </summary>
	private void Clicked()
	{
        if (this.clickDelegate != null)
            this.clickDelegate(this.jerseyData);
	}

	internal void hide()
	{
		this.shown = false;
	}

	internal void show()
	{
		this.shown = true;
	}

	/// <summary>
	/// Dims as well as deactivating, so forceShow restores full opacity.
	/// </summary>
	internal void forceHide()
	{
		this.gameObject.SetActive(false);
		this.shown = false;
		this.canvasGroup.alpha = 0.3f;
	}

	internal void forceShow()
	{
		this.gameObject.SetActive(true);
		this.shown = true;
		this.canvasGroup.alpha = 1f;
	}

	internal void setSelectedState(){
		this.actionButton.enabled = false;
	}

	internal void removeSelectedState(){
		this.actionButton.enabled = true;
	}

    /// <summary>
    /// DOKill(true) completes running tweens; From makes the card fade in from 0 over 0.3 s and
    /// slide in from side × 100 units over 0.7 s.
    /// </summary>
    public void AnimateChange(int side)
    {
        this.cardRect.DOKill(true);
        this.canvasGroup.DOFade(0, 0.3f).From();
        this.cardRect.DOLocalMoveX(this.cardRect.localPosition.x - (side * 100f), 0.7f).From();
    }
}
