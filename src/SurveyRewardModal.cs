/*
 * Shows the survey reward amounts and holds the action to run when the player confirms. Setup
 * stores the callback, fills both labels and opens the modal; CustomConfirm closes it and then
 * runs the stored action.
 */
using FenvaLin;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class SurveyRewardModal : AbstractModalController
{
    [SerializeField]
    TextMeshProUGUI softCurrencyLabel;
    [SerializeField]
    TextMeshProUGUI hardCurrencyLabel;

    /// <summary>
    /// Holds the callback from the most recent Setup; each Setup replaces it.
    /// </summary>
    System.Action clickCallbackDelegate;

    #region LIFECYCLE
    public void Setup( System.Action clickCallback, int softReward, int hardReward )
    {
        clickCallbackDelegate = clickCallback;
        softCurrencyLabel.text = softReward.ToString();
        hardCurrencyLabel.text = hardReward.ToString();
        Open();
    }

    public void CustomConfirm()
    {
        // The modal is closed before the reward action runs.
        onConfirm();
        //Returning the player his reward
        if( clickCallbackDelegate != null )
        {
            clickCallbackDelegate.Invoke();
        }
    }

    
    /// <summary>
    /// Closing only disables the modal.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null)
    {
        Disable();
    }
    #endregion
}
