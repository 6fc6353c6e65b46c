using Belvinia.Entities;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using UnityEngine;
using UnityEngine.Purchasing;

public class FeaturedController : MonoBehaviour
{
    public InfinityScroller featuredScroller;
    List<FeaturedContentView> featuredContents;

    public List<FeaturedCardView> featuredCards;

    public List<PurchaseCardModel> purchaseModelList;
    public ShopScreen shopScreen;

    bool firstEntry;

    public GameObject ShopNotInitializedCorrectlyInfoParent;
    public TMPro.TextMeshProUGUI ShopNotInitializedLabel;


    private void Start()
    {
        bool hasItens = false;
        string text = "ID_SHOP_NOT_INITIALIZED_LOGIN_ITUNES";
#if UNITY_IOS && !UNITY_EDITOR
        text = "ID_SHOP_NOT_INITIALIZED_LOGIN_ITUNES";
#else
        text = "ID_SHOP_NOT_INITIALIZED_LOGIN_GOOGLE_PLAY";
#endif

        ShopNotInitializedLabel.text = LocalizationManager.Instance.GetLocalizedString(text);

        firstEntry = true;
        PurchaseCardModel purchaseCardModel;
        List<IAPPackage> featuredProducts = new List<IAPPackage>();
        List<IAPPackage> softCoin = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.SoftCurrency);
        List<IAPPackage> hardCoin = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency);
        List<IAPPackage> shopPacks = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);

        if (softCoin.Count >= 2)
            featuredProducts.Add(softCoin[softCoin.Count - 2]);
        if (hardCoin.Count >= 2)
            featuredProducts.Add(hardCoin[hardCoin.Count - 2]);
        if (shopPacks.Count > 0)
            featuredProducts.Add(shopPacks[0]);

        purchaseModelList = new List<PurchaseCardModel>();
        for (int i = 0; i < featuredProducts.Count; i++)
        {
            Product p = IAPManager.Instance.GetStoreProduct(featuredProducts[i].StoreID);
            if (p != null)
            {


                string[] images = featuredProducts[i].properties["Image"].ToString().Split(':');
                string file = images[0];
                string sprite = images[1];

                purchaseCardModel = new PurchaseCardModel();
                purchaseCardModel.price = p.metadata.localizedPriceString;
                purchaseCardModel.description = p.metadata.localizedDescription;
                purchaseCardModel.title = p.metadata.localizedTitle;
                purchaseCardModel.image = sprite;
                purchaseCardModel.bundle = file;
                purchaseCardModel.isNonConsumable = p.definition.type == ProductType.NonConsumable;
                purchaseCardModel.storeId = featuredProducts[i].StoreID;
                purchaseCardModel.IAP = featuredProducts[i];

                purchaseModelList.Add(purchaseCardModel);

                hasItens = true;
            }
        }


        ShopNotInitializedCorrectlyInfoParent.SetActive(!hasItens);
    }

    public void goTo(int i)
    {
        if (featuredScroller.page == i || featuredScroller.snapping)
            return;

        bool dir = featuredScroller.page > i;

        if((Mathf.Abs(featuredScroller.page) + Mathf.Abs(i)) == 2)
        {
            dir = !dir;
        }

        featuredScroller.snapPage(dir);
        updatePage();
    }
    void updatePage()
    {
        for (int i = 0; i < featuredCards.Count; i++)
        {
            featuredCards[i].unselected();

            if (i < purchaseModelList.Count)
            {
                featuredCards[i].buildCard(purchaseModelList[i]);
            }

            if (i < purchaseModelList.Count && purchaseModelList[i].isNonConsumable && ShopManager.Instance.IsIAPProductOwned(purchaseModelList[i].IAP.label))
            {
                featuredContents[i].setAquired();
                featuredCards[i].setAquired();
            }
        }
            
        if(featuredScroller.page >= 0 && featuredScroller.page < featuredCards.Count)
            featuredCards[featuredScroller.page].selected();
    }

    private void Update()
    {
        if (firstEntry && featuredScroller.cardPrefabList.Count > 0)
        {
            configFirstStepEntry();
        }
    }

    void configFirstStepEntry()
    {
        firstEntry = false;
        featuredContents = new List<FeaturedContentView>();

        FeaturedContentView featuredContentView;
        for (int i = 0; i < featuredScroller.lanes[0].Count && i < purchaseModelList.Count; i++)
        {
            featuredContentView = featuredScroller.lanes[0][i].GetComponent<FeaturedContentView>();
            featuredContents.Add(featuredContentView);
            featuredContentView.buildCard(purchaseModelList[i]);
            PurchaseCardModel capture = featuredContentView.purchaseModel;
            featuredContentView.confirmCallback = () =>
            {
                openModal(capture);
            };
        }
        featuredScroller.changePageCallback = updatePage;
        updatePage();
    }

    void openModal(PurchaseCardModel purchaseModel)
    {
        shopScreen.SetLoading(true);

        ShopManager.Instance.BuyIAPPackage(purchaseModel.IAP, () =>
        {
            SoundManager.Instance.PlaySound("BUY", false);
            shopScreen.RefreshShop();
        }, (System.Exception ex) => { shopScreen.SetLoading(false); });
    }
}
