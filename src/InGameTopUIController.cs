using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Top bar of the race: one card per rider of the player's team, the action dialog and the
/// approaching-gate notification.
/// </summary>
public class InGameTopUIController : MonoBehaviour
{
    public InGameNotificationController InGameNotificationController;
    public InGameApproachingGateNotificationController GateApproachingNotification;

    /// <summary>
    /// Prefab of a rider card (carries InGameCardController) and the container the cards go in.
    /// </summary>
    public GameObject CyclistCardPrefab;
    public Transform CyclistCardsContainer;

    public List<InGameCardController> CyclistCards = new List<InGameCardController>();

    private Team playerTeam;

    public void Init(Team team)
    {
        playerTeam = team;
        HideNotification();

        for (int i = 0; i < playerTeam.Cyclists.Count; i++)
        {
            GameObject cardObject = Instantiate(CyclistCardPrefab) as GameObject;
            cardObject.SetActive(true);
            cardObject.transform.SetParent(CyclistCardsContainer, false);

            InGameCardController card = cardObject.GetComponent<InGameCardController>();
            card.Order = i;
            card.Init(playerTeam.Cyclists[i]);
            CyclistCards.Add(card);
        }
    }

    public void DisplayPossibleActions(Cyclist cyclist, List<CyclistActionType> possibleActions, bool aloneInGroup = false)
    {
        InGameNotificationController.Show(cyclist, possibleActions, aloneInGroup);
    }

    public void HideNotification()
    {
        InGameNotificationController.Hide();
    }

    public bool IsActionDialogBoxVisibleForCyclist(Cyclist cyclist)
    {
        return InGameNotificationController.IsVisible() && InGameNotificationController.SelectedCyclist == cyclist;
    }
}
