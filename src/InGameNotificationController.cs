using UnityEngine;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// The action dialog of the top bar: lists the actions possible for the selected player rider and
/// applies the one the player picks. The selected rider is kept after the dialog hides.
/// </summary>
public class InGameNotificationController : MonoBehaviour
{
    public TextMeshProUGUI CyclistNameLabel;
    public TextMeshProUGUI ActionsLabel;

    public Cyclist SelectedCyclist { get; private set; }

    private List<CyclistActionType> possibleActions = new List<CyclistActionType>();

    public void Show(Cyclist cyclist, List<CyclistActionType> actions, bool aloneInGroup)
    {
        SelectedCyclist = cyclist;
        possibleActions = actions;

        CyclistNameLabel.text = cyclist.Data.Name;
        // One line per action, numbered as ChooseAction expects.
        string actionsText = string.Empty;
        for (int i = 0; i < actions.Count; i++)
        {
            actionsText += (i > 0 ? "\n" : string.Empty) + i + ": " + CyclistStateHandler.GetActionName(actions[i], aloneInGroup);
        }
        ActionsLabel.text = actionsText;

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// The player picked the action at this index of the list. In the tutorial the pick only
    /// moves the tutorial on, which applies its own scripted action.
    /// </summary>
    public void ChooseAction(int index)
    {
        if (!IsVisible() || SelectedCyclist == null || index < 0 || index >= possibleActions.Count)
        {
            return;
        }

        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        Hide();

        if (GameplayController.Instance.IsTutorial)
        {
            GameplayController.Instance.TutorialActionDone();
        }
        else
        {
            SelectedCyclist.Team.ActionChosenByPlayer(possibleActions[index], SelectedCyclist);
        }
    }
}
