/*
 * Drives the morale screen's cyclist slot. It holds the selected cyclist, shows either the card
 * panel or the empty panel, and passes the selection to the morale item list on every change. The
 * card view is created on the first SetCyclist, reused afterwards, and its action button opens the
 * detail modal on the morale tab. Start calls SetCyclist(null), so the screen begins with no
 * cyclist and with the card already built but hidden.
 */
using UnityEngine;

public class MoraleController : MonoBehaviour 
{
    #region SETTINGS
    [SerializeField]
    private GameObject cyclistCardContainer;
    [SerializeField]
    private GameObject cyclistCardPanel;
    [SerializeField]
    private GameObject emptyCardPanel;    
    [SerializeField]
    private MoraleItemsListController moraleItemsList;
    [SerializeField]
    private GameObject cyclistCardPrefab;
    [SerializeField]
    private GameObject cyclistCardReplaceButton;
    [SerializeField]
    private GameObject noMoraleCardsGoToShopParent;

    private CyclistCardView cyclistCard;
    private CyclistData cyclistData;

    #endregion

    #region MONOBEHAVIOURS

    void Start () 
    {
        SetCyclist(null);
    }
    
    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Null clears the selection, hides the card and still refreshes the item list with null.
    /// </summary>
    public void SetCyclist(CyclistData _cyclistData)
    {
        cyclistData = _cyclistData;
        cyclistCardPanel.SetActive(cyclistData != null);
        emptyCardPanel.SetActive(cyclistData == null);
        // The card is created only once and then reused for every later cyclist.
        if (cyclistCard == null)
        {
            cyclistCard = Instantiate(cyclistCardPrefab).GetComponent<CyclistCardView>();
            cyclistCard.isSellingEnabled = true;
            cyclistCard.forMoraleScreen = true;
            cyclistCard.transform.SetParent(cyclistCardContainer.transform);
            cyclistCard.transform.localPosition = Vector3.zero;
            cyclistCard.transform.localScale = Vector3.one;
            RectTransform rectTrans = cyclistCard.gameObject.GetComponent<RectTransform>();
            // Anchors at 0 and 1 with zero offsets stretch the card to fill its container.
            rectTrans.anchorMin = new Vector2(0, 0);
            rectTrans.anchorMax = new Vector2(1, 1);
            rectTrans.anchoredPosition = new Vector2(0, 0);
            rectTrans.offsetMin = new Vector2(0, 0);
            rectTrans.offsetMax = new Vector2(0, 0);
            // Listeners that came with the prefab are removed, so the button runs only
            // CyclistCardClicked.
            cyclistCard.actionButton.onClick.RemoveAllListeners();
            cyclistCard.actionButton.onClick.AddListener(CyclistCardClicked);
        }
        cyclistCard.gameObject.SetActive(cyclistData != null);
        if (cyclistData != null)
        {
            cyclistCard.buildCard(cyclistData);
        }

        moraleItemsList.Refresh(cyclistData);
    }

    public void RefreshCyclistCard()
    {
        if (cyclistCard != null)
        {
            cyclistCard.update();
        }
    }

    /// <summary>
    /// Reads cyclistData.StaticData, so a cyclist must be set; the card button that calls this is
    /// hidden when none is. The true argument opens the modal on the morale tab.
    /// </summary>
    public void CyclistCardClicked()
    {
        ScreenManager.Instance.CyclistDetailModal.Setup(cyclistData, Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(cyclistData.StaticData.CyclistId), true);
    }

    public void ReplaceCardThatIsBeingBoosted()
    {
        moraleItemsList.ShowCyclistListToSelect();
    }

    public void HideCyclistChangeButton()
    {
        cyclistCardReplaceButton.gameObject.SetActive(false);
    }

    public void ShowGoToShop(bool show = true)
    {
        noMoraleCardsGoToShopParent.SetActive(show);
    }

    public void GoToMoraleShopButtonClicked()
    {
        ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).ShopScreen);
        ((ScreenManager.Instance as FENVALINScreenManager).ShopScreen as ShopScreen).pageView.startedContentID = 6;
    }
    public bool IsCyclistSelected()
    {
        return cyclistData != null;
    }
    public void SimulateMoraleCardClicked()
    {
        moraleItemsList.SimulateMoraleCardClicked();
    }
    /// <summary>
    /// Refreshes only the item list with the current selection, which may be null;
    /// RefreshCyclistCard is what updates the card.
    /// </summary>
    public void Refresh()
    {
        moraleItemsList.Refresh(cyclistData);
    }
    #endregion

}
