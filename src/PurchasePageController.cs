using System.Collections.Generic;
using System;
using UnityEngine;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using FenvaLin.Localization;
using Belvinia.Entities;
using UnityEngine.Purchasing;

public class PurchasePageController : MonoBehaviour {

    public GameObject cardPrefab;
    public RectTransform cardsContainer;
    public PurchaseCardView.PurchaseCardState pageStateCards;
    public ShopScreen shopScreen;

    public List<PurchaseCardView> cardsList;


    public GameObject ShopNotInitializedCorrectlyInfoParent;
    public TMPro.TextMeshProUGUI ShopNotInitializedLabel;




    void Start()
    {
        bool hasItens = false;
        string text = "ID_SHOP_NOT_INITIALIZED_LOGIN_ITUNES";
#if UNITY_IOS && !UNITY_EDITOR
        text = "ID_SHOP_NOT_INITIALIZED_LOGIN_ITUNES";
#else
        text = "ID_SHOP_NOT_INITIALIZED_LOGIN_GOOGLE_PLAY";
#endif

        ShopNotInitializedLabel.text = LocalizationManager.Instance.GetLocalizedString(text);

        cardsList = new List<PurchaseCardView>();

        GameObject go;


        PurchaseCardModel purchaseCardModel;
        List<IAPPackage> ListToUse = new List<IAPPackage>();
        switch (pageStateCards)
        {
            case PurchaseCardView.PurchaseCardState.GOLD: ListToUse = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.SoftCurrency);
                break;
            case PurchaseCardView.PurchaseCardState.MONEY: ListToUse = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency);
                break;
            case PurchaseCardView.PurchaseCardState.PACK: ListToUse = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
                break;
            default:
                break;
        }

        for (int i = 0; i < ListToUse.Count; i++)
        {
            purchaseCardModel = new PurchaseCardModel();
            Product p = IAPManager.Instance.GetStoreProduct(ListToUse[i].StoreID);

            if (p != null)
            {
                string[] images = ListToUse[i].properties["Image"].ToString().Split(':');
                string file = images[0];
                string sprite = images[1];

                purchaseCardModel.price = p.metadata.localizedPriceString;
                purchaseCardModel.description = p.metadata.localizedDescription;
                purchaseCardModel.title = p.metadata.localizedTitle;
                purchaseCardModel.image = sprite;
                purchaseCardModel.bundle = file; 
                purchaseCardModel.storeId = ListToUse[i].StoreID;
                purchaseCardModel.isNonConsumable = p.definition.type == ProductType.NonConsumable;
                purchaseCardModel.IAP = ListToUse[i];

                go = Instantiate(cardPrefab, cardsContainer.position, Quaternion.identity) as GameObject;
                go.transform.SetParent(cardsContainer, false);

                PurchaseCardView controller = go.GetComponentInChildren<PurchaseCardView>();
                controller.cardState = pageStateCards;

                if (pageStateCards == PurchaseCardView.PurchaseCardState.PACK)
                {
                    if (i == 0)
                        controller.reduction = 100;
                    else if (i == 1)
                        controller.reduction = 185;
                    else if (i == 2)
                        controller.reduction = 250;
                }
                controller.updateState();
                controller.buildCard(purchaseCardModel);
                UpdateCardState(controller);
                controller.confirmCallback = (PurchaseCardModel model) =>
                {
                    openModal(model);
                };

                cardsList.Add(controller);

                hasItens = true;
            }
        }

        ShopNotInitializedCorrectlyInfoParent.SetActive(!hasItens);
    }

    void UpdateCardState(PurchaseCardView card)
    {
        if (pageStateCards == PurchaseCardView.PurchaseCardState.PACK)
        {
            if (ShopManager.Instance.IsIAPProductOwned(card.purchaseModel.IAP.label))
            {
                card.BlockCard();
            }
        }
    }

    void openModal(PurchaseCardModel purchaseModel)
    {
        shopScreen.SetLoading(true);

        ShopManager.Instance.BuyIAPPackage(purchaseModel.IAP, () =>
        {
            SoundManager.Instance.PlaySound("BUY", false);
            shopScreen.RefreshShop();
        }, (Exception ex) => { shopScreen.SetLoading(false); });
    }

    public void Refresh()
    {
        shopScreen.SetLoading(false);
        for (int i = 0; i < cardsList.Count; i++)
        {
            UpdateCardState(cardsList[i]);
        }
        (shopScreen.screenManager as FENVALINScreenManager).refreshUI();
    }
}
