/*
 * Manages a group of event cards that share one career page. addCompetition spawns a card for each
 * competition, builds it and wires its purchase and entry buttons. Each call also refreshes the
 * group's title, season label and accepted league badges from that competition's page. Entry
 * selects the page and competition on the selected career step, then redirects through
 * EventsScreen. Purchase records the card and opens the screen's purchase modal.
 */
#region Usings

using System.Collections.Generic;
using Models;
using FenvaLin.Localization;
using FenvaLin.Player;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#endregion

public class EventGroupView : MonoBehaviour
{
    #region Fields

    public List<CompetitionModel> competitionDataList = new List<CompetitionModel>();

    public List<EventCardView> eventCardList;
    public TextMeshProUGUI labelTitle;

    public TextMeshProUGUI SeasonLabel;

    public EventsScreen eventScreen;
    public GameObject eventCardPrefab;
    public Transform cardContainer;

    public int groupID;

    #endregion

    #region Methods

    bool started;

    /// <summary>
    /// Cards already in the list at start stay invisible until they are built.
    /// </summary>
    void Awake()
    {
        foreach (EventCardView eventCard in eventCardList)
        {
            eventCard.hide();
        }
    }
public GameObject gold;
public GameObject silver;
public GameObject bronze;

/// <summary>
/// Resets all badges, then turns on one for each listed league; ANY turns none on. Every
/// addCompetition call overwrites the badges, so the last added competition's page decides them.
/// </summary>
public void setAccepteds(List<LeagueCategory> list)
{
    bronze.SetActive(false);
    silver.SetActive(false);
    gold.SetActive(false);
    foreach (var lC in list)
    {
        switch (lC)
        {
            case LeagueCategory.ANY:
                break;
            case LeagueCategory.BRONZE:
                bronze.SetActive(true);
                break;
            case LeagueCategory.SILVER:
                silver.SetActive(true);
                break;
            case LeagueCategory.GOLD:
                gold.SetActive(true);
                break;
            default:
                break;
        }
    }
}



    #region Business logic

    public EventCardView currentCard;
    private CompetitionModel competitionData;

    /// <summary>
    /// eventCardList and competitionDataList must be the same length before each call, because the
    /// new card is looked up by competitionDataList.Count.
    /// </summary>
    public void addCompetition(CompetitionModel _competitionData)
    {
        competitionData = _competitionData;
        GameObject eventCard = Instantiate(eventCardPrefab, Vector2.zero, Quaternion.identity);
        // SetParent without false keeps the card's world position under the container.
        eventCard.transform.SetParent(cardContainer);
        eventCardList.Add(eventCard.GetComponent<EventCardView>());

        groupID = competitionData.staticData.CareerStepPageId;

        // Indexing before competitionDataList.Add picks the card just appended: on the first call
        // the lists hold one card and zero models, so the index is 0. If eventCardList started
        // with inspector-assigned cards, this picks one of those instead.
        EventCardView tempCard = eventCardList[competitionDataList.Count];
        tempCard.buildCard(competitionData, eventScreen);
        tempCard.purchaseButton.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            showPurchase(tempCard);
        });
        // tempCard is a new local on each call, so each listener acts on its own card.
        tempCard.entryButton.onClick.AddListener(() => { onEntry(tempCard); });
        competitionDataList.Add(competitionData);

        if (!eventScreen)
        {
            // This lookup runs after buildCard, so the card was built with eventScreen as it was
            // before the lookup.
            eventScreen = GetComponentInParent<EventsScreen>();
        }
        setAccepteds(competitionData.stateData.PageReference.StaticData.AllowedRiders);
        
        if (labelTitle)
        {
            labelTitle.text = _competitionData.stateData.PageReference.StaticData.Name;
        }


        if (SeasonLabel)
        {
            SeasonLabel.text = Singleton<LocalizationManager>.Instance
                .GetLocalizedString("ID_CAREER_SEASON")
                .Replace("{0}", PlayerProfile.Instance.GetSeasonNumber().ToString());
        }
    }

    /// <summary>
    /// Stores the card in currentCard before opening the modal with that card's static data.
    /// </summary>
    private void showPurchase(EventCardView item)
    {
        currentCard = item;
        eventScreen.showPurchaseModal(item.competitionStaticData.staticData);
    }

    private void onEntry(EventCardView item)
    {
        // The page is set first, and the competition is then set on whatever GetSelectedPage
        // returns.
        Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep()
            .SetSelectedPage(item.competitionStaticData.staticData.CareerStepPageId);

        Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage()
            .SetSelectedCompetition(item.competitionStaticData.staticData.CompetitionId);
        
        eventScreen.RedirectStage();
    }

    #endregion

    #endregion
}
