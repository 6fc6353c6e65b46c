/*
 * Renders one selectable featured-purchase card from a PurchaseCardModel: buildCard fills price,
 * title and image and hides the acquired marker, selected and unselected toggle a highlight image,
 * and setAquired shows the acquired marker. Because buildCard hides that marker, setAquired must
 * be called after buildCard for the marker to stay visible.
 */
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Shop;

public class FeaturedCardView : MonoBehaviour {

    public Button contentButton;
    public CanvasGroup canvasGroup;
    public Text labelPrice;
    public TMPro.TextMeshProUGUI labelDescription;


    public TMPro.TextMeshProUGUI labelPriceReduction;
    public PurchaseCardModel purchaseModel;
    public Image SelectedImage;

    public Image IAPImage;

    public GameObject AquiredButton;

    public void selected()
    {
        SelectedImage.gameObject.SetActive(true);
    }

    public void unselected()
    {
        SelectedImage.gameObject.SetActive(false);
    }

    public void setAquired()
    {
        AquiredButton.SetActive(true);

    }

    internal void buildCard(PurchaseCardModel _purchaseModel)
    {
        AquiredButton.SetActive(false);

        purchaseModel = _purchaseModel;
        labelPrice.text = purchaseModel.price;
        labelDescription.text = purchaseModel.title;

        SpriteLoader.LoadSprite(IAPImage, purchaseModel.bundle, purchaseModel.image, false);

        int softCurrency = purchaseModel.GetSoftCurrencyValue();
        int hardCurrency = purchaseModel.GetHardCurrencyValue();


        // The reduction label, formatted with the fixed argument 100, appears only for bundles
        // that grant both currencies; for example soft 500 and hard 20 shows it, while soft 500
        // and hard 0 hides it.
        if(softCurrency > 0 && hardCurrency > 0)
        {
            labelPriceReduction.gameObject.SetActive(true);
            labelPriceReduction.text = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_PRICE_REDUCTION"), 100);
        }
        else
            labelPriceReduction.gameObject.SetActive(false);
    }
}
