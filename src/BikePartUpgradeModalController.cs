/*
 * A modal that compares the player's bike stats now against the stats after one part upgrade,
 * using two StatsList groups of four bars. BuildParts fills both from BikeData and the upgrade's
 * influences. onConfirm locks the buttons and hands off to confirmCallback, which the owner
 * assigns. Close runs the base close, steps the tutorial and then calls closeCallback. Open
 * restores the buttons, so a modal reopened after a confirm accepts input again.
 */
using FenvaLin.ResourcesManagement;
using System;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;
using TMPro;
using DG.Tweening;

public class BikePartUpgradeModalController : AbstractModalController
{
    /// <summary>
    /// Marked Serializable so Unity shows and stores its fields inline on the modal.
    /// </summary>
    [Serializable]
    public class StatsList
    {
        public BikePartBarStateView stamina;
        public BikePartBarStateView speed;
        public BikePartBarStateView cardio;
        public BikePartBarStateView strenght;

        public Image image;


        private BelviniaBundleImageLoader loader;

        /// <summary>
        /// Arguments are reordered here: the loader takes the bundle first, then the asset.
        /// </summary>
        public void Load(string assetName, string bundleName)
        {
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(image, bundleName, assetName);
        }
    }

    public StatsList currentBikePart;
    public StatsList upgradedBikePart;

    /// <summary>
    /// Called from every Close that passes the opened check, so it must be assigned first;
    /// BikeManagementController does this in Awake.
    /// </summary>
    public Action closeCallback;
    public TextMeshProUGUI buttonLabel;
    public TextMeshProUGUI titleLabel;
    public GameObject loader;

    private bool thinking = false;

    public TutorialMainScreenController Tutorial;

    public TextMeshProUGUI CurrentLevel;
    public TextMeshProUGUI NextLevel;

    public override void Start()
    {
        base.Start();

    }

    private void OnDestroy()
    {

        currentBikePart.image = null;
        upgradedBikePart.image = null;
    }

    /// <summary>
    /// Both buttons are hidden and the loader shown, so confirm can't be pressed again while
    /// confirmCallback runs.
    /// </summary>
    public override void onConfirm()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        
        thinking = true;
        buttonClose.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        loader.SetActive(true);
        confirmCallback();
    }

    /// <summary>
    /// The early return keeps a second Close, such as the one in updateBikeInfo after buyPart, from
    /// stepping the tutorial or calling closeCallback twice.
    /// </summary>
    public override void Close(UnityEngine.Object param = null)
    {
        if (!this.opened)
            return;

        base.Close(param);

        if (Tutorial != null)
        {
            Tutorial.Next();
        }

        closeCallback();
    }

	public override void Open(UnityEngine.Object param = null)
	{
		base.Open(param);
		buttonClose.gameObject.SetActive(true);
		confirmButton.gameObject.SetActive(true);
		loader.SetActive(false);

	}

    /// <summary>
    /// UpdateLabels always follows UpdateBar because UpdateBar overwrites the label. The casts keep
    /// each division fractional if the stats are integers.
    /// </summary>
    public void BuildParts(BikePartItem currentPart, BikePartItem upgradePart)
    {
        CurrentLevel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + currentPart.Level;
        NextLevel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + upgradePart.Level;
        
        currentBikePart.stamina.UpdateBar((float)GameDataManager.Instance.PlayerStateData.BikeData.FlatEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumFlatEffect, 0.2f);
        currentBikePart.stamina.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.FlatEffect).ToString());

        currentBikePart.speed.UpdateBar((float)GameDataManager.Instance.PlayerStateData.BikeData.MountainEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumMountainEffect, 0.3f);
        currentBikePart.speed.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.MountainEffect).ToString());

        currentBikePart.cardio.UpdateBar((float)GameDataManager.Instance.PlayerStateData.BikeData.FinishingEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect, 0.4f);
        currentBikePart.cardio.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.FinishingEffect).ToString());

        currentBikePart.strenght.UpdateBar((float)GameDataManager.Instance.PlayerStateData.BikeData.AerodynamicsEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect, 0.5f);
        currentBikePart.strenght.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.AerodynamicsEffect).ToString());

        // Preview bars on the current side are cleared so only the base value shows.
        currentBikePart.stamina.ResetTempBar();
        currentBikePart.speed.ResetTempBar();
        currentBikePart.cardio.ResetTempBar();
        currentBikePart.strenght.ResetTempBar();
        
        upgradedBikePart.stamina.UpdateBar((float)GameDataManager.Instance.PlayerStateData.BikeData.FlatEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumFlatEffect, 0.2f);
        upgradedBikePart.speed.UpdateBar((float)GameDataManager.Instance.PlayerStateData.BikeData.MountainEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumMountainEffect, 0.3f);
        upgradedBikePart.cardio.UpdateBar((float)GameDataManager.Instance.PlayerStateData.BikeData.FinishingEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect, 0.4f);
        upgradedBikePart.strenght.UpdateBar((float)GameDataManager.Instance.PlayerStateData.BikeData.AerodynamicsEffect / (float)GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect, 0.2f);

        // The upgraded side keeps the base bar at the current value and sets the preview to
        // current plus influence. A mountain effect of 30, an influence of 6 and a maximum of 120
        // give 0.25 and 0.3.
        upgradedBikePart.stamina.UpdateTempBar((float)(GameDataManager.Instance.PlayerStateData.BikeData.FlatEffect + upgradePart.FlatEffectInfluence) / (float)GameDataManager.Instance.BikeStaticData.MaximumFlatEffect, 0.3f);
        upgradedBikePart.speed.UpdateTempBar((float)(GameDataManager.Instance.PlayerStateData.BikeData.MountainEffect + upgradePart.MountainEffectInfluence) / (float)GameDataManager.Instance.BikeStaticData.MaximumMountainEffect, 0.4f);
        upgradedBikePart.cardio.UpdateTempBar((float)(GameDataManager.Instance.PlayerStateData.BikeData.FinishingEffect + upgradePart.FinishingEffectInfluence) / (float)GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect, 0.5f);
        upgradedBikePart.strenght.UpdateTempBar((float)(GameDataManager.Instance.PlayerStateData.BikeData.AerodynamicsEffect + upgradePart.AerodynamicsEffectInfluence) / (float)GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect, 0.6f);


        // Labels show the current value; stats the upgrade raises also show the gain.
        upgradedBikePart.stamina.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.FlatEffect).ToString());
        upgradedBikePart.speed.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.MountainEffect).ToString());
        upgradedBikePart.cardio.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.FinishingEffect).ToString());
        upgradedBikePart.strenght.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.AerodynamicsEffect).ToString());
        // With a flat effect of 40 and an influence of 5, the label reads 40 followed by a colored
        // +5. Stats with no gain keep the plain value.
        if (upgradePart.FlatEffectInfluence > 0)
        {
            upgradedBikePart.stamina.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.FlatEffect).ToString() + " <color=#39881EFF>+" + upgradePart.FlatEffectInfluence);
        }

        if (upgradePart.MountainEffectInfluence > 0)
        {
            upgradedBikePart.speed.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.MountainEffect).ToString() + " <color=#39881EFF>+" + upgradePart.MountainEffectInfluence);
        }
        if (upgradePart.FinishingEffectInfluence > 0)
        {
			upgradedBikePart.cardio.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.FinishingEffect).ToString() + " <color=#39881EFF>+" + upgradePart.FinishingEffectInfluence);
        }

        if (upgradePart.AerodynamicsEffectInfluence > 0)
        {
			upgradedBikePart.strenght.UpdateLabels((GameDataManager.Instance.PlayerStateData.BikeData.AerodynamicsEffect).ToString() + " <color=#39881EFF>+" + upgradePart.AerodynamicsEffectInfluence);
        }

        upgradedBikePart.Load(upgradePart.ImageName, upgradePart.BundleName);
        currentBikePart.Load(currentPart.ImageName, currentPart.BundleName);

        buttonLabel.text = upgradePart.Price.ToString();
        titleLabel.text = upgradePart.Name;
    }
}
