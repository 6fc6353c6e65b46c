/*
 * Shows a confirmation modal for buying a jersey, pairing the jersey card with its cost. The flow
 * matches the other purchase modals. onConfirm locks the buttons behind a loader and runs
 * confirmCallback. Close restores them and runs closeCallback if one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuyJerseyModal : AbstractModalController
{
    public JerseyCardView toBuy;
    private bool thinking;

    public GameObject loader;
    public Action closeCallback;
    public TextMeshProUGUI costLabel;
    public GameObject PrefabCard;
    public RectTransform RectCardContainer;

    void Awake()
    {
        GameObject cardInstance = Instantiate(PrefabCard, Vector3.zero, Quaternion.identity) as GameObject;
        toBuy = cardInstance.GetComponent<JerseyCardView>();
        cardInstance.transform.SetParent(RectCardContainer.transform, false);
    }

    public override void Start()
    {
        base.Start();
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    internal void setData(JerseyStaticData jerseyData)
    {
        costLabel.text = jerseyData.Cost.ToString();
        // The card is built against the player's current team jersey read from GameDataManager.
        // The meaning of the trailing arguments lies in JerseyCardView.BuildCard.
        toBuy.BuildCard(jerseyData, GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey, null, false, true);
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
        // Both buttons are hidden before confirmCallback, so the purchase cannot be triggered
        // twice while the loader shows.
        buttonClose.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        loader.SetActive(true);
        confirmCallback();

    }

    public override void Close(UnityEngine.Object param = null)
    {
        // Close does nothing when the modal is not opened, and closeCallback is optional.
        if (!opened) { return; }

        base.Close(param);
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
        if (closeCallback != null)
        {
            closeCallback();
        }
    }
}
