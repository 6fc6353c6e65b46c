/*
 * Shows a confirmation modal for training a cyclist, listing the stat gains of the next training
 * level. Awake creates one card view, and setData fills that card, the five gain labels and the
 * level title. onConfirm hides both buttons behind a loader and then runs confirmCallback. Close
 * puts the buttons back, advances the tutorial if one is assigned, and runs closeCallback. Start
 * and Open reset the same button and loader state, so each showing begins interactive. setData
 * relies on toBuy, so it must run after Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FenvaLin.Localization;

public class BenefitsTrainingModalController : AbstractModalController
{
    public CyclistCardView toBuy;
    private bool thinking;

    public GameObject loader;
    public Action closeCallback;
    public TextMeshProUGUI titleLabel;

    public TextMeshProUGUI plusFlatEffect;
    public CanvasGroup plusFlatEffectContainer;
    public TextMeshProUGUI plusMountainEffect;
    public CanvasGroup plusMountainEffectContainer;
    public TextMeshProUGUI plusCooperationEffect;
    public CanvasGroup plusCooperationEffectContainer;
    public TextMeshProUGUI plusDeterminationEffect;
    public CanvasGroup plusDeterminationEffectContainer;
    public TextMeshProUGUI plusFinishingEffect;
    public CanvasGroup plusFinishingEffectContainer;

    public GameObject PrefabCard;
    public RectTransform RectCardContainer;

    public TutorialMainScreenController Tutorial;

    void Awake()
    {
        // The card is created once and reused by every later setData call. SetParent with
        // worldPositionStays false keeps the prefab's local layout inside the container.
        GameObject cardInstance = Instantiate(PrefabCard, Vector3.zero, Quaternion.identity) as GameObject;
        toBuy = cardInstance.GetComponent<CyclistCardView>();
        cardInstance.transform.SetParent(RectCardContainer.transform, false);
    }

    public override void Start()
    {
        base.Start();
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    internal void setData(CyclistData cyclistToBuy)
    {
        toBuy.inChange = true;
        toBuy.noButton = true;
        toBuy.buildCard(cyclistToBuy);

        // All five gain rows are hidden first. If GetNextLevelBenefitsForCyclist returns null, no
        // rows stay visible from a previously shown cyclist.
        plusFlatEffectContainer.alpha = 0;
        plusMountainEffectContainer.alpha = 0;
        plusCooperationEffectContainer.alpha = 0;
        plusDeterminationEffectContainer.alpha = 0;
        plusFinishingEffectContainer.alpha = 0;

        TrainingBenefits nextTrainingUpgrade = Singleton<TrainingManager>.Instance.GetNextLevelBenefitsForCyclist(cyclistToBuy.StaticData.CyclistId);

        if (nextTrainingUpgrade != null)
        {

            // The "0.00" format always gives two decimals, so a benefit of 1.5 shows as "+1.50".
            plusFlatEffect.text = "+" + nextTrainingUpgrade.FlatBenefit.ToString("0.00");
            plusFlatEffectContainer.alpha = 1;

            plusMountainEffect.text = "+" + nextTrainingUpgrade.MountainBenefit.ToString("0.00");
            plusMountainEffectContainer.alpha = 1;

            plusCooperationEffect.text = "+" + nextTrainingUpgrade.CooperationBenefit.ToString("0.00");
            plusCooperationEffectContainer.alpha = 1;

            plusDeterminationEffect.text = "+" + nextTrainingUpgrade.DeterminationBenefit.ToString("0.00");
            plusDeterminationEffectContainer.alpha = 1;

            plusFinishingEffect.text = "+" + nextTrainingUpgrade.FinishingBenefit.ToString("0.00");
            plusFinishingEffectContainer.alpha = 1;
        }

        string maxTraining = string.Empty;
        // CardLevel + 1 is the level shown in the title. The maximum-training suffix is added only
        // when that value is exactly 30, that is when CardLevel is 29.
        if (cyclistToBuy.TrainingData != null && cyclistToBuy.TrainingData.CardLevel + 1 == 30)
        {
            maxTraining = " (" + LocalizationManager.Instance.GetLocalizedString("ID_MAXIMUM_TRAINING") + ")";
        }

        // Without TrainingData the title falls back to level 1. With TrainingData, a CardLevel of
        // 4 gives level 5 plus any suffix built above.
        string levelDesc = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " 1";
        if (cyclistToBuy.TrainingData != null)
        {
            levelDesc = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + (cyclistToBuy.TrainingData.CardLevel + 1) + maxTraining;
        }

        titleLabel.text = cyclistToBuy.StaticData.Name + " - " + levelDesc;
    }

    public override void Open(UnityEngine.Object param = null)
    {
        base.Open(param);
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    public override void onConfirm()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        thinking = true;
        // The buttons are hidden and the loader shown before the callback runs, so nothing can be
        // confirmed or closed a second time meanwhile. Close, Open and Start make them visible
        // again.
        buttonClose.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        loader.SetActive(true);    
        confirmCallback();

    }

    public override void Close(UnityEngine.Object param = null)
    {
        // When the modal is not opened, Close returns at once and neither advances the tutorial
        // nor fires closeCallback.
        if(!opened) { return; }
        
        base.Close(param);
        if (Tutorial != null)
        {
            Tutorial.Next();
        }
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
        if (closeCallback != null)
        {
            closeCallback();
        }
    }
}
