/*
 * Fills and drives a modal that previews the next training level of one cyclist. setData reads the
 * cyclist's league and card level, looks up the price and duration in TrainingManager's per-league
 * table, and draws each stat row as a bar for the current benefit plus a temporary bar for current
 * plus next-level benefit. Open and Close bring back the close and confirm buttons and hide the
 * loader. onConfirm hides both buttons, shows the loader and then calls the inherited
 * confirmCallback. When a tutorial is assigned, it is advanced on both Open and Close, and Close
 * ends by invoking closeCallback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using FenvaLin.Player;

public class ChoiceTrainingModalController : AbstractModalController
{
	private bool thinking = false;
	/// <summary>
	/// Spinner that is visible only between onConfirm and the next Open or Close, while the
	/// confirmed purchase is pending.
	/// </summary>
	public GameObject loader;
	
	/// <summary>
	/// Invoked at the end of Close, after the buttons are restored and the tutorial is advanced.
	/// </summary>
	public Action closeCallback;
	
	public TMPro.TextMeshProUGUI levelLabel;
	public TMPro.TextMeshProUGUI titleLabel;
	public TMPro.TextMeshProUGUI timerLabel;
	public TMPro.TextMeshProUGUI topLabel;
	public TMPro.TextMeshProUGUI softLabel;
	/// <summary>
	/// setData treats these rows by position: index 0 is flat, 1 mountain, 2 determination, 3
	/// cooperation and 4 finishing, so at least five child views are expected.
	/// </summary>
	public StatsTrainingView[] statsTrainingList;
	
	public TutorialMainScreenController Tutorial;

	void Awake ()
	{
		statsTrainingList = GetComponentsInChildren<StatsTrainingView>();
	}

	public override void Start ()
	{
		base.Start();
		this.buttonClose.gameObject.SetActive( true );
		this.confirmButton.gameObject.SetActive( true );
		loader.SetActive( false ) ;
	}
	
	internal void setData(CyclistData cyclistToBuy)
	{
		// Awake does not run until the object is first activated, so setData may be called before
		// it with the list still unset; fetching the rows here covers that case.
		if(statsTrainingList == null)
		{
			statsTrainingList = GetComponentsInChildren<StatsTrainingView>();
		}
		
		int priceForNextLevel = 0;
		// League levels start at 1 while the training tables are zero-based, so LeagueLevel 2
		// reads row 1.
		int LeagueIndex = (int)cyclistToBuy.StaticData.LeagueLevel -1;
		TimeSpan nextLevelTimeSpan;
	
		// A type outside the four cases leaves this empty, and the title then ends in a bare " -
		// ".
		string typeString = String.Empty;
		switch(cyclistToBuy.StaticData.Type)
		{
			case CyclistType.SPRINTER:
				typeString = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_SPRINTER");
				break;
			case CyclistType.BAROUDEUR:
				typeString = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_BAROUDEUR");
				break;
			case CyclistType.ROULEUR:
				typeString = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_ROULEUR");
				break;
			case CyclistType.CLIMBER:
				typeString = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_CLIMBER");
				break;

			default:
				break;
		}
		
		// With no training record the card counts as level 0, so entry 0 of the league row gives
		// the cost and duration of reaching level 1.
		if(cyclistToBuy.TrainingData == null){
			
			levelLabel.text = ("0");
			priceForNextLevel = TrainingManager.Instance.TrainingStaticDataList[LeagueIndex][0].SoftCurrencyPrice;
			nextLevelTimeSpan = TimeSpan.FromSeconds(TrainingManager.Instance.TrainingStaticDataList[LeagueIndex][0].DurationInSeconds);
			
			titleLabel.text = cyclistToBuy.StaticData.Name + " - " + typeString;
			// Adding the int to the localized string concatenates it, so the label reads the
			// prefix followed by 1.
			topLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_TO_LEVEL") + 1;
		}
		else
		{
			
			levelLabel.text = (cyclistToBuy.TrainingData.CardLevel.ToString());
			titleLabel.text = cyclistToBuy.StaticData.Name + " - " + typeString;
			topLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_TO_LEVEL") + (cyclistToBuy.TrainingData.CardLevel + 1);
			// Entry CardLevel holds the step from the current level to the next one; for example,
			// CardLevel 3 reads entry 3, the move to level 4.
			priceForNextLevel = TrainingManager.Instance.TrainingStaticDataList[LeagueIndex][cyclistToBuy.TrainingData.CardLevel].SoftCurrencyPrice;
			nextLevelTimeSpan = TimeSpan.FromSeconds(TrainingManager.Instance.TrainingStaticDataList[LeagueIndex][cyclistToBuy.TrainingData.CardLevel].DurationInSeconds);
		}
		
		// Get Benefits
		
		TrainingBenefits cyclistNextLevelBenefits = TrainingManager.Instance.GetNextLevelBenefitsForCyclist(cyclistToBuy.StaticData.CyclistId);
		TrainingBenefits cyclistCurrentBenefits = TrainingManager.Instance.GetCurrentBenefitsForCyclist(cyclistToBuy.StaticData.CyclistId);
		
		// A missing current record counts as zero benefit in every stat, so the block below is
		// skipped only when the next-level benefits are null; the price and timer are written in
		// either case.
		if(cyclistCurrentBenefits == null)
		{
			cyclistCurrentBenefits = new TrainingBenefits(cyclistToBuy.StaticData.CyclistId.ToString(), 0, new Dictionary<string, object>());
		}
		
		if(cyclistNextLevelBenefits != null && cyclistCurrentBenefits != null)
		{
			// These per-league caps turn each benefit into a fraction of the league maximum for
			// the bars.
			float maxFlatValue = TrainingManager.Instance.MaxFlatTrainingEffect[(int)(cyclistToBuy.StaticData.LeagueLevel)-1];
			float maxMountainValue = TrainingManager.Instance.MaxMountainTrainingEffect[(int)(cyclistToBuy.StaticData.LeagueLevel)-1];
			float maxDeterminationValue = TrainingManager.Instance.MaxDeterminationTrainingEffect[(int)(cyclistToBuy.StaticData.LeagueLevel)-1];
			float maxCooperationValue = TrainingManager.Instance.MaxCooperationTrainingEffect[(int)(cyclistToBuy.StaticData.LeagueLevel)-1];
			float maxFinishingValue = TrainingManager.Instance.MaxFinishingTrainingEffect[(int)(cyclistToBuy.StaticData.LeagueLevel)-1];
			
			
			// Temporal Bar setup
			float tempFlatValue = (cyclistCurrentBenefits.FlatBenefit + cyclistNextLevelBenefits.FlatBenefit)/maxFlatValue;
			float tempMountainValue = (cyclistCurrentBenefits.MountainBenefit + cyclistNextLevelBenefits.MountainBenefit)/maxMountainValue;
			float tempDeterminationValue = (cyclistCurrentBenefits.DeterminationBenefit + cyclistNextLevelBenefits.DeterminationBenefit)/maxDeterminationValue;
			float tempCooperationValue = (cyclistCurrentBenefits.CooperationBenefit + cyclistNextLevelBenefits.CooperationBenefit)/maxCooperationValue;
			float tempFinishingValue = (cyclistCurrentBenefits.FinishingBenefit + cyclistNextLevelBenefits.FinishingBenefit)/maxFinishingValue;
			
			// Each label shows the trained stat with two decimals, followed by the next-level gain
			// in green rich text, for example "12.50 +0.75".
			statsTrainingList[0].SetValue(cyclistToBuy.StatFlatEaseWithTraining.ToString("0.00")+" <color=#00ff00>+"+cyclistNextLevelBenefits.FlatBenefit.ToString("0.00")+"</color>");
			statsTrainingList[1].SetValue(cyclistToBuy.StatMountainEaseWithTraining.ToString("0.00")+" <color=#00ff00>+"+cyclistNextLevelBenefits.MountainBenefit.ToString("0.00")+"</color>");
			statsTrainingList[2].SetValue(cyclistToBuy.StatDeterminationWithTraining.ToString("0.00")+" <color=#00ff00>+"+cyclistNextLevelBenefits.DeterminationBenefit.ToString("0.00")+"</color>");
			statsTrainingList[3].SetValue(cyclistToBuy.StatCooperationWithTraining.ToString("0.00")+" <color=#00ff00>+"+cyclistNextLevelBenefits.CooperationBenefit.ToString("0.00")+"</color>");
			statsTrainingList[4].SetValue(cyclistToBuy.StatFinishingWithTraining.ToString("0.00")+" <color=#00ff00>+"+cyclistNextLevelBenefits.FinishingBenefit.ToString("0.00")+"</color>");
			
			// The solid bar shows the current benefit over the cap, and the temp bar shows current
			// plus next; for example, current 2, next 1 and cap 10 give 0.2 and 0.3.
			statsTrainingList[0].UpdateBar(cyclistCurrentBenefits.FlatBenefit/maxFlatValue,0);
			statsTrainingList[1].UpdateBar(cyclistCurrentBenefits.MountainBenefit/maxMountainValue,0);
			statsTrainingList[2].UpdateBar(cyclistCurrentBenefits.DeterminationBenefit/maxDeterminationValue,0);
			statsTrainingList[3].UpdateBar(cyclistCurrentBenefits.CooperationBenefit/maxCooperationValue,0);
			statsTrainingList[4].UpdateBar(cyclistCurrentBenefits.FinishingBenefit/maxFinishingValue,0);
			
			statsTrainingList[0].UpdateTempBar(tempFlatValue,0);
			statsTrainingList[1].UpdateTempBar(tempMountainValue,0);
			statsTrainingList[2].UpdateTempBar(tempDeterminationValue,0);
			statsTrainingList[3].UpdateTempBar(tempCooperationValue,0);
			statsTrainingList[4].UpdateTempBar(tempFinishingValue,0);
		}
		
		softLabel.text = priceForNextLevel.ToString();
		// Days are folded into hours so that durations over a day still fit the format; for
		// example, 1 day 2 h 5 min 9 s becomes 26:05:09.
		string timeSpan = string.Format( "{0:D2}:{1:D2}:{2:D2}",
			nextLevelTimeSpan.Days * 24 + nextLevelTimeSpan.Hours,
			nextLevelTimeSpan.Minutes,
			nextLevelTimeSpan.Seconds
		);
		timerLabel.text = timeSpan;
	}
	
	public override void Open (UnityEngine.Object param = null)
	{
		
		base.Open(param);
		
		if(Tutorial != null)
			Tutorial.Next();
		
		// Resetting here matters because an earlier onConfirm may have left the buttons hidden and
		// the loader showing.
		this.buttonClose.gameObject.SetActive( true );
		this.confirmButton.gameObject.SetActive( true );
		loader.SetActive( false ) ;
	}
	
	public override void onConfirm()
	{
		SoundManager.Instance.PlaySound("BUY", false);
		
		thinking = true;
		// Both buttons are hidden before the callback runs, so the player cannot confirm again or
		// close while the purchase runs; only Open or Close show them again.
		this.buttonClose.gameObject.SetActive( false );
		this.confirmButton.gameObject.SetActive( false );
		loader.SetActive( true ) ;
		confirmCallback();
	}
	
	public override void Close (UnityEngine.Object param = null)
	{
		// When the modal is not open, Close returns here and neither advances the tutorial nor
		// invokes closeCallback.
		if( !opened )
			return;
		base.Close(param);
		this.buttonClose.gameObject.SetActive( true );
		this.confirmButton.gameObject.SetActive( true );
		loader.SetActive( false ) ;

		if(Tutorial != null)
			Tutorial.Next();
		
		closeCallback();
	}
}
