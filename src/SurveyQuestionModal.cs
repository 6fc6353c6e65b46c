/*
 * Shows a modal that offers the survey. Every button closes it through onConfirm; confirm also
 * opens the survey handler, and cancel records the survey as filled in the player profile.
 */
using FenvaLin;
using FenvaLin.Player;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class SurveyQuestionModal : AbstractModalController
{
    #region LIFECYCLE
    public void Setup()
    {
        Open();
    }

    public void CustomConfirm()
    {
        onConfirm();
        //Opens the website
        FENVALINScreenManager screenManager = ScreenManager.Instance as FENVALINScreenManager;
        // Reaches the survey handler through the screen manager, which must be a
        // FENVALINScreenManager for this cast to yield a usable reference.
        screenManager.PlayerSurveyHandler.OpenSurvey();
    }

    public void CustomIgnore()
    {
        onConfirm();
    }

    public void CustomCancel()
    {
        onConfirm();
        //The user declined the survey
        Singleton<PlayerProfile>.Instance.SetSurveyFilled();
    }

    /// <summary>
    /// Closing only disables the modal, with no base transition animation.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null)
    {
        Disable();
    }
    #endregion
}
