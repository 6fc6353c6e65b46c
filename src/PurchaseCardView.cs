/*
 * Displays one purchasable item in a gold, money or pack layout. updateState shows the panel for
 * cardState and picks the matching PurchaseContentView, and buildCard then fills that view from a
 * PurchaseCardModel, so updateState must run first. The confirm button hands the model back
 * through confirmCallback, and BlockCard and UnblockCard toggle the chosen view's blocker.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class PurchaseCardView : MonoBehaviour
{

    public PurchaseCardState cardState;

    public RectTransform panelGold;
    public RectTransform panelMoney;
    public RectTransform panelPack;
    public RectTransform currentPanel;

    public PurchaseContentView moneyContent;
    public PurchaseContentView goldContent;
    public PurchaseContentView packContent;

    public PurchaseContentView currentContent;

    public System.Action<PurchaseCardModel> confirmCallback;

    public PurchaseCardModel purchaseModel;

    /// <summary>
    /// Discount shown on the reduction label when above zero; Start sets it to 0, so a value
    /// assigned before Start runs is overwritten.
    /// </summary>
    public int reduction;

    public enum PurchaseCardState
    {
        GOLD,
        MONEY,
        PACK
    }

    /// <summary>
    /// Groups the widgets of one layout; any of the labels may be left unassigned, and buildCard
    /// skips those.
    /// </summary>
    [System.Serializable]
    public class PurchaseContentView
    {
        public Text buttonLabel;
        public TextMeshProUGUI descriptionLabel;
        public TextMeshProUGUI titleLabel;
        public TextMeshProUGUI ReductionLabel;
        public TextMeshProUGUI SoftCurrencyLabel;
        public TextMeshProUGUI HardCurrencyLabel;
        public Button confirmButton;
        public UnityEngine.UI.Image image;
        public GameObject blocker;
    }
        
    private void Start()
    {
        reduction = 0;
    }

    /// <summary>
    /// Sends the stored model, so confirmCallback must be set before the button is pressed.
    /// </summary>
    private void onConfirm()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

        confirmCallback(purchaseModel);
    }

    /// <summary>
    /// All three panels are hidden first so only the one matching cardState is shown; with a state
    /// outside the enum none shows and currentContent keeps its previous value.
    /// </summary>
    public void updateState()
    {

        panelGold.gameObject.SetActive(false);
        panelMoney.gameObject.SetActive(false);
        panelPack.gameObject.SetActive(false);



        if (cardState == PurchaseCardState.GOLD)
        {

            panelGold.gameObject.SetActive(true);
            currentContent = goldContent;
        }
        else if (cardState == PurchaseCardState.MONEY)
        {

            panelMoney.gameObject.SetActive(true);
            currentContent = moneyContent;
        }
        else if (cardState == PurchaseCardState.PACK)
        {

            panelPack.gameObject.SetActive(true);
            currentContent = packContent;
        }

    }


    internal void buildCard(PurchaseCardModel _purchaseModel)
    {
        purchaseModel = _purchaseModel;

        if (currentContent.buttonLabel)
            currentContent.buttonLabel.text = purchaseModel.price;

        if (currentContent.titleLabel)
            currentContent.titleLabel.text = purchaseModel.title;

        if (currentContent.descriptionLabel)
            currentContent.descriptionLabel.text = purchaseModel.description;

        // The localized ID_PRICE_REDUCTION string is used as a format string with reduction as its
        // first argument.
        if (currentContent.ReductionLabel)
        {
            if(reduction > 0)
            {
                currentContent.ReductionLabel.gameObject.SetActive(true);

                currentContent.ReductionLabel.text = string.Format(
                        Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_PRICE_REDUCTION"),
                        reduction
                    );

            }
            else
            {
                currentContent.ReductionLabel.gameObject.SetActive(false);
            }
      

        }


        if (currentContent.SoftCurrencyLabel)
            currentContent.SoftCurrencyLabel.text = purchaseModel.GetSoftCurrencyValue().ToString();

        if (currentContent.HardCurrencyLabel)
            currentContent.HardCurrencyLabel.text = purchaseModel.GetHardCurrencyValue().ToString();


        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(currentContent.image, purchaseModel.bundle, purchaseModel.image);

        // Clearing listeners first keeps repeated builds from calling confirm more than once per
        // press.
        currentContent.confirmButton.onClick.RemoveAllListeners();
        currentContent.confirmButton.onClick.AddListener(onConfirm);


        // Building always ends unblocked; BlockCard can be called afterwards.
        UnblockCard();

    }

    public void BlockCard()
    {
        if (currentContent.blocker != null)
            currentContent.blocker.SetActive(true);
    }

    public void UnblockCard()
    {
        if (currentContent.blocker != null)
            currentContent.blocker.SetActive(false);
    }


}
