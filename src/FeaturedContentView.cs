/*
 * Shows the large featured-offer panel for one PurchaseCardModel and forwards its confirm button
 * to a callback supplied by the owner. buildCard fills title, price and image, shows the gold and
 * cash rows only for positive currency amounts, and shows the reduction label only when both
 * amounts are positive. Because buildCard hides the acquired marker, setAquired only sticks if it
 * is called after buildCard.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Shop;

public class FeaturedContentView : MonoBehaviour
{

    public TMPro.TextMeshProUGUI labelDescription;
    public TMPro.TextMeshProUGUI labelPriceReduction;
    public TMPro.TextMeshProUGUI labelGold;
    public TMPro.TextMeshProUGUI labelCash;
    public Text labelPrice;
    public Button confirmButton;
    /// <summary>
    /// Must be assigned before the confirm button is clicked, because onConfirm invokes it without
    /// checking for null.
    /// </summary>
    public Action confirmCallback;
    public PurchaseCardModel purchaseModel;
    public Image IAPImage;

    public GameObject AquiredButton;

    // Use this for initialization
    void Start()
    {
        confirmButton.onClick.AddListener(onConfirm);
    }

    void onConfirm()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT", false);
        confirmCallback();
    }

    public void setAquired()
    {
        AquiredButton.SetActive(true);
    }
    public void buildCard(PurchaseCardModel _purchaseModel)
    {
        AquiredButton.SetActive(false);
        purchaseModel = _purchaseModel;
        labelDescription.text = purchaseModel.title;
        labelPrice.text = purchaseModel.price;

        SpriteLoader.LoadSprite(IAPImage, purchaseModel.bundle, purchaseModel.image, false);

        int softCurrency = purchaseModel.GetSoftCurrencyValue();
        int hardCurrency = purchaseModel.GetHardCurrencyValue();


        if (softCurrency > 0)
        {
            // Toggling the label's parent hides the whole row, not just the text, when the amount
            // is zero or negative.
            labelGold.transform.parent.gameObject.SetActive(true);
            labelGold.text = softCurrency.ToString();
        }
        else
            labelGold.transform.parent.gameObject.SetActive(false);

        if (hardCurrency > 0)
        {
            labelCash.transform.parent.gameObject.SetActive(true);
            labelCash.text = hardCurrency.ToString();
        }
        else
            labelCash.transform.parent.gameObject.SetActive(false);


        if (softCurrency > 0 && hardCurrency > 0)
        {
            labelPriceReduction.gameObject.SetActive(true);
            labelPriceReduction.text = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_PRICE_REDUCTION"), 100);
        }
        else
            labelPriceReduction.gameObject.SetActive(false);
    }
}
