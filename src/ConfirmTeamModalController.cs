/*
 * Drives a confirm-team modal: two methods swap between an accepted view and a rejected view with
 * its container, Open hides the close button while both the global and the stage tutorial flags
 * are set, and setAccepteds shows one medal object per accepted league category.
 */
using System.Collections.Generic;

using UnityEngine;

public class ConfirmTeamModalController : AbstractModalController
{
    public GameObject aceptableContainer;
    public GameObject wrong;
    public GameObject correct;
    public GameObject gold;
    public GameObject silver;
    public GameObject bronze;

    internal void SetCorrect()
    {
        aceptableContainer.gameObject.SetActive(false);
        wrong.gameObject.SetActive(false);
        correct.gameObject.SetActive(true);
    }

    internal void SetWrong()
    {
        aceptableContainer.gameObject.SetActive(true);
        wrong.gameObject.SetActive(true);
        correct.gameObject.SetActive(false);
    }


    public override void Open(Object param = null)
    {
        base.Open(param);


        if(TutorialController.GLOBAL_TUTORIAL && TutorialController.STAGE_TUTORIAL)
        {
            buttonClose.gameObject.SetActive(false);
        } else
        {
            buttonClose.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Hides all three medals first, then turns on the one for each listed category, so an empty
    /// list leaves none shown, repeats are harmless and any other enum value is ignored.
    /// </summary>
    internal void setAccepteds(List<LeagueCategory> accepteds)
    {
        bronze.SetActive(false);
        silver.SetActive(false);
        gold.SetActive(false);

        foreach(LeagueCategory leagueCategory in accepteds)
        {
            switch (leagueCategory)
            {
                case LeagueCategory.BRONZE:
                    bronze.SetActive(true);
                    break;
                case LeagueCategory.SILVER:
                    silver.SetActive(true);
                    break;
                case LeagueCategory.GOLD:
                    gold.SetActive(true);
                    break;
            }
        }
    }
}
