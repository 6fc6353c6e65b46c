/*
 * Shows a confirmation modal for buying a cyclist card, with the card and its coin cost. onConfirm
 * hides the buttons behind a loader and runs confirmCallback. Close restores the buttons and
 * invokes closeCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuyCardModalController : AbstractModalController
{
    public CyclistCardView toBuy;
    private bool thinking;

    public GameObject loader;
    public Action closeCallback;
    public TextMeshProUGUI coinsLabel;
    public GameObject PrefabCard;
    public RectTransform RectCardContainer;

    void Awake()
    {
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
        // The cost is written with the default ToString formatting and no currency text.
        coinsLabel.text = cyclistToBuy.StaticData.Cost.ToString();
        
        toBuy.buildCard(cyclistToBuy);
        // After buildCard, every state overlay is hidden and inTemSet is cleared. updateState then
        // redraws the card from those flags, so this order matters.
        toBuy.HideAllStates();
        toBuy.inTemSet = false;
        toBuy.updateState();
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
        buttonClose.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        loader.SetActive(true);    
        confirmCallback();

    }

    public override void Close(UnityEngine.Object param = null)
    {
        // A Close call on a modal that is not opened does nothing.
        if(!opened) { return; }
        
        base.Close(param);
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
        // closeCallback is called here without a null check, so it must be assigned before an
        // opened modal is closed.
        closeCallback();
    }
}
