/*
 * Drives the rest-day team-change panel: it switches between the available and not-available
 * container sets, shows the remaining replacements of the selected competition, and locks the
 * TeamController's listeners when none remain or rest days are disabled. Awake turns off the
 * TeamController's automatic build, then Start marks it as a rest day and refreshes the points.
 * The competition data is read again from GameDataManager's selected career step, page and
 * competition by each method that needs it, rather than kept across calls.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using Belvinia;
using Belvinia.Entities;
using Belvinia.Rest.Controllers;
using FenvaLin.Localization;

public class RestDaysController : MonoBehaviour
{

    public TeamController TeamController;

    public GameObject AvaliableTopContainer;
    public GameObject AvaliableBottom;


    public GameObject NotAvaliableTopContainer;
    public GameObject NotAvaliableBottomContainer;

    public TextMeshProUGUI PointsAvaliable1;
    public TextMeshProUGUI PointsAvaliable2;

    public TextMeshProUGUI ToAvaliableDescription;

    public TextMeshProUGUI LabelTitle;


    CompetitionStateData competitionStateData;

    public Button ConfirmButton;
    public TextMeshProUGUI ConfirmLabel;
    public EtapeStaticData EtapeStaticData {get;internal set;}

    public int id;

    public GameObject Blocker;


    void Awake()
    {
        // Set in Awake, which Unity runs before any Start, so the flag is in place before the
        // TeamController's Start runs.
        TeamController.AutoBuild = false;
    }

    void Start()
    {
        TeamController.isRestDay = true;
        UpdatePoints();
    }

    public void SetAvaliableState(int _id)
    {
        id = _id;
        NotAvaliableTopContainer.SetActive(false);
        NotAvaliableBottomContainer.SetActive(false);
        AvaliableTopContainer.SetActive(true);
        AvaliableBottom.SetActive(true);

        competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        ConfirmLabel.text = "Keep your team";

        Blocker.SetActive(false);
    }
    public void SetNotAvaliableState()
    {
        NotAvaliableTopContainer.SetActive(true);
        NotAvaliableBottomContainer.SetActive(true);
        AvaliableTopContainer.SetActive(false);
        AvaliableBottom.SetActive(false);
    }

    public void ChangesMade()
    {
        if (ConfirmLabel != null)
        {
            ConfirmLabel.text = "Confirm Changes";
        }
    }

    public void UpdatePoints()
    {
        competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        if (PointsAvaliable1 != null && PointsAvaliable2 != null)
        {
            PointsAvaliable1.text = competitionStateData.ReplacementsLeft.ToString();
            PointsAvaliable2.text = competitionStateData.ReplacementsLeft.ToString();
        }


        // Zero or negative replacements left blocks team edits; nothing in this class sets
        // blockListeners back to false, so the lock stays even if a later call sees a positive
        // count.
        if (competitionStateData.ReplacementsLeft <= 0 && TeamController != null)
        {
            TeamController.blockListeners = true;
        }
    }

    internal void DisableRestDays()
    {
        Blocker.SetActive(true);
        competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
        TeamController.blockListeners = true;
        SetNotAvaliableState();

        // Example: current etape 3 with rest etape 5 puts 5 - 3 + 1 = 3 in place of {1}, while
        // current etape 6 shows the passed message. EtapeStaticData must be set before this call.
        if(competitionStateData.CurrentEtapeNumber > EtapeStaticData.EtapeNumber)
        {
            ToAvaliableDescription.text = LocalizationManager.Instance.GetLocalizedString("ID_REST_DAYS_PASSED");
        }
        else
        {
            ToAvaliableDescription.text = LocalizationManager.Instance.GetLocalizedString("ID_NEXT_DAYS_WILL_BE").Replace("{1}", (EtapeStaticData.EtapeNumber - competitionStateData.CurrentEtapeNumber + 1).ToString());
        }

        
    }
}
