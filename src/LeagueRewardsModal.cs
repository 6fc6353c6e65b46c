/*
 * Reward popup for the end of a league season. Setup stores the click callback, fills the title,
 * description and currency amounts, then opens the modal. CustomConfirm runs the base confirm,
 * then the stored callback. TransitionOut only disables the modal.
 */
using FenvaLin.Localization;
using UnityEngine;
using System;
using Belvinia.Entities;
using TMPro;

public class LeagueRewardsModal : AbstractModalController {

	[SerializeField]
	private TextMeshProUGUI titleLabel;

	[SerializeField]
	private TextMeshProUGUI descriptionLabel;

	[SerializeField]
	private TextMeshProUGUI softCurrencyLabel;
	
	[SerializeField]
	private TextMeshProUGUI hardCurrencyLabel;

	[SerializeField]
	private GameObject laurels;

	private Action clickCallbackDelegate;

	public void Setup(Action clickCallback, LeagueInfo playerLeague, BelviniaLeagueReward rewardData, bool isBetterReward)
	{
		this.clickCallbackDelegate = clickCallback;

		this.titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString( isBetterReward ? "ID_LEAGUE_REWARDS_NEW_LEAGUE_POPUP_TITLE" : "ID_LEAGUE_REWARDS_POPUP_TITLE");
		// The league name goes into {1} wrapped in a yellow rich-text colour tag. A null league
		// gives "[ERROR]".
		this.descriptionLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString( isBetterReward ? "ID_LEAGUE_REWARDS_NEW_LEAGUE_POPUP_DESCRIPTION" : "ID_LEAGUE_REWARDS_POPUP_DESCRIPTION" ).Replace("{1}", playerLeague != null ? "<color=yellow>" + BelviniaLeaguesManager.GetLeagueLocalizedName(playerLeague.name) + "</color>" : "[ERROR]");
		
		this.softCurrencyLabel.text = rewardData.SoftCurrencyReward.ToString();
		this.hardCurrencyLabel.text = rewardData.HardCurrencyReward.ToString();
		
		// Each currency block is hidden at the label's grandparent when its amount is zero or
		// less.
		this.softCurrencyLabel.transform.parent.parent.gameObject.SetActive( rewardData.SoftCurrencyReward>0);
		this.hardCurrencyLabel.transform.parent.parent.gameObject.SetActive( rewardData.HardCurrencyReward>0);

		// Laurels and the "new league" texts both follow isBetterReward.
		this.laurels.SetActive( isBetterReward );

		// Opened only after every label is filled.
		Open(null);
	}

	public void CustomConfirm()
	{
		// Runs the base confirm first, then the callback if one was given.
		this.onConfirm();
		if(this.clickCallbackDelegate != null) {
			this.clickCallbackDelegate();
		}
	}

	/// <summary>
	/// Ignores the next screen and just disables the modal.
	/// </summary>
	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null) {
		this.Disable();
	}
}
