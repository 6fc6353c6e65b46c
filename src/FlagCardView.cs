/*
 * Shows one nationality as a selectable flag card. BuildCard stores the nationality and the click
 * callback, loads the flag sprite and the localized name, rewires the button to pass the
 * nationality to the callback, and then calls UpdateState. UpdateState marks the card selected
 * when it matches the player's nationality, which disables the button and shows the
 * already-selected marker.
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
//* Renders a flag in a card visualization.
//*************************************

public class FlagCardView : MonoBehaviour 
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

	[SerializeField] private GameObject alreadySelectedParent;

	[SerializeField] private TextMeshProUGUI labelName;

	[SerializeField] private Image flagImage;

	/// <summary>
	/// Null until BuildCard runs; Refresh checks this before comparing.
	/// </summary>
	private string nationality;
	public string Nationality 
	{
		get 
		{
			return this.nationality;
		}
	}

	private Vector2 initInerPosition;

    private Action<string> clickDelegate;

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
	/// Safe to call on a card that is not built yet: it returns without changing anything.
	/// </summary>
	public void Refresh(string playerSelectedNationality)
	{
		if (this.nationality == null)
			return;
		this.UpdateState(playerSelectedNationality);
	}

	public void UpdateState(string playerSelectedNationality)
	{
		// Exact, case-sensitive string match against the player's choice.
		this.isSelected = this.nationality.Equals(playerSelectedNationality);
		this.actionButton.enabled = !this.isSelected;
		this.alreadySelectedParent.SetActive(this.isSelected);
	}

	public void BuildCard(string _nationality, string playerSelectedNationality, Action<string> _clickDelegate)
	{
		this.nationality = _nationality;

		this.clickDelegate = _clickDelegate;

        SpriteLoader.LoadSprite(this.flagImage, "flagsbig-gfx", this.nationality, false);
        this.labelName.text = Helpers.GetLocalizedNationality(this.nationality);
        // Clears earlier listeners so a rebuilt card does not fire its callback more than once.
        this.actionButton.onClick.RemoveAllListeners ();
		this.actionButton.onClick.AddListener(
			delegate {
				Clicked ();
			}
		);

        this.UpdateState(playerSelectedNationality);
    }

	private void Clicked()
	{
		this.clickDelegate(this.nationality);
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
    /// DOKill(true) completes running tweens first; From makes the card fade in from 0 over 0.3 s
    /// and slide in from side × 100 units over 0.7 s, so side 1 enters from the left and -1 from
    /// the right.
    /// </summary>
    public void AnimateChange(int side)
    {
        this.cardRect.DOKill(true);
        this.canvasGroup.DOFade(0, 0.3f).From();
        this.cardRect.DOLocalMoveX(this.cardRect.localPosition.x - (side * 100f), 0.7f).From();
    }
}
