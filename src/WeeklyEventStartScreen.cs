/*
 * Shows the start screen of a weekly event for one tournament type: the countdown, event name,
 * participation count and the combined currency rewards of three reward tiers. Setup must be
 * called first to pick the tournament type and the card-themed visuals. Update then checks server
 * time every frame, fills the reward rows once per event ID and the name once, and invokes
 * changeToRewardsScreenDelegate once the time left turns negative.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FenvaLin.Localization;
using System.Collections.Generic;

public class WeeklyEventStartScreen : MonoBehaviour {

    [SerializeField] private SpriteWithData goldCardSprite;
    [SerializeField] private SpriteWithData silverCardSprite;
    [SerializeField] private SpriteWithData bronzeCardSprite;
    [SerializeField] private TextMeshProUGUI eventNameLabel;
    [SerializeField] private TextMeshProUGUI eventDescriptionLabel;
    [SerializeField] private TextMeshProUGUI timeLeftLabel;
    [SerializeField] private TextMeshProUGUI participationsLabel;
    [SerializeField] private Image fade;
    [SerializeField] private GameObject cardParent;
    [SerializeField] private Image cardLeftPart;
    [SerializeField] private Image cardRightPart;
    [SerializeField] private List<TextMeshProUGUI> rewardsRanks;
    [SerializeField] private List<TextMeshProUGUI> rewardsQuantitySoft;
    [SerializeField] private List<Image> rewardsSoftIcon;
    [SerializeField] private List<TextMeshProUGUI> rewardsQuantityHard;
    [SerializeField] private List<Image> rewardsHardIcon;
    [SerializeField] private UnityEvent changeToRewardsScreenDelegate;
    private TournamentType tournamentType;
    private bool nameInitialized;
    /// <summary>
    /// ID of the event whose rewards are on screen. It starts at "0", so the first event with any
    /// other ID fills the rows, and a new event ID refills them.
    /// </summary>
    private string rewardsInitializedForEventId = "0";

    // Use this for initialization
    void Start ()
    {
        // Lets Update fill the name and participation labels once the event data arrives.
        nameInitialized = false;
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Shows only a loading text until ServerTime.IsUpdated. tournamentType is set only by
        // Setup, so before Setup runs it holds the enum's default value.
        MultiplayerStateData multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        if (ServerTime.IsUpdated)
        {
            TimeSpan timeLeft = multiplayerData.TournamentTimeLeft(tournamentType);
            // Zero counts as still running; only a negative time left switches to the rewards
            // screen.
            if (timeLeft >= TimeSpan.Zero)
            {
                timeLeftLabel.text = Helpers.GetTimeLeftString(timeLeft);

                MultiEventStaticData currEvent = multiplayerData.GetCurrentEvent(tournamentType);
                // Reward rows are rebuilt only when the current event's ID differs from the last
                // one filled.
                if(currEvent != null && !rewardsInitializedForEventId.Equals(currEvent.EventID))
                {
                    // Rank ranges come from the yellow jersey tiers alone, with the localized
                    // total word appended in upper case.
                    rewardsRanks[0].text = WeeklyEventMyRanksScreen.GetRanksString(currEvent.YellowJerseyRewards[0].HighThreshold, currEvent.YellowJerseyRewards[0].LowThreshold) + "  " + LocalizationManager.Instance.GetLocalizedString("ID_TOTAL").ToUpper();
                    rewardsRanks[1].text = WeeklyEventMyRanksScreen.GetRanksString(currEvent.YellowJerseyRewards[1].HighThreshold, currEvent.YellowJerseyRewards[1].LowThreshold) + "  " + LocalizationManager.Instance.GetLocalizedString("ID_TOTAL").ToUpper();
                    rewardsRanks[2].text = WeeklyEventMyRanksScreen.GetRanksString(currEvent.YellowJerseyRewards[2].HighThreshold, currEvent.YellowJerseyRewards[2].LowThreshold) + "  " + LocalizationManager.Instance.GetLocalizedString("ID_TOTAL").ToUpper();
                    // Each of the three rows sums one tier across all three jerseys. For example,
                    // if tier 0 pays 100 soft in yellow, 50 in polka and 0 in green, the row shows
                    // 150 soft. A currency whose total is 0 has its amount and icon hidden.
                    for (int i = 0; i < 3; i++)
                    {
                        int numSoft = (int)MultiEventData.GetMyJerseyCurrencyReward(currEvent.YellowJerseyRewards[i].reward, "C_SOFT");
                        int numHard = (int)MultiEventData.GetMyJerseyCurrencyReward(currEvent.YellowJerseyRewards[i].reward, "C_HARD");
                        numSoft += (int)MultiEventData.GetMyJerseyCurrencyReward(currEvent.PolkaDotJerseyRewards[i].reward, "C_SOFT");
                        numHard += (int)MultiEventData.GetMyJerseyCurrencyReward(currEvent.PolkaDotJerseyRewards[i].reward, "C_HARD");
                        numSoft += (int)MultiEventData.GetMyJerseyCurrencyReward(currEvent.GreenJerseyRewards[i].reward, "C_SOFT");
                        numHard += (int)MultiEventData.GetMyJerseyCurrencyReward(currEvent.GreenJerseyRewards[i].reward, "C_HARD");
                        rewardsQuantitySoft[i].text = numSoft.ToString();
                        rewardsQuantityHard[i].text = numHard.ToString();
                        rewardsQuantitySoft[i].transform.parent.gameObject.SetActive(numSoft > 0);
                        rewardsSoftIcon[i].transform.parent.gameObject.SetActive(numSoft > 0);
                        rewardsQuantityHard[i].transform.parent.gameObject.SetActive(numHard > 0);
                        rewardsHardIcon[i].transform.parent.gameObject.SetActive(numHard > 0);
                    }
                    
                    // Recorded after filling so the rows are not rebuilt every frame.
                    rewardsInitializedForEventId = currEvent.EventID;
                }
            }
            else if(changeToRewardsScreenDelegate != null)
            {
                // Called on every frame in which the time left is negative, since nothing here
                // stops it after the first call.
                changeToRewardsScreenDelegate.Invoke();
            }

            // The name and the participation text, shown as participations/max, are set once;
            // later frames do not update the count.
            if (!nameInitialized && multiplayerData.MultiEventsData.ContainsKey(tournamentType) && multiplayerData.MultiEventsData[tournamentType] != null)
            {
                nameInitialized = true;
                eventNameLabel.text = LocalizationManager.Instance.GetLocalizedString(multiplayerData.MultiEventsData[tournamentType].StaticData.EventName);
                participationsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_YOUR_PARTICIPATION") + ": " + multiplayerData.MultiEventsData[tournamentType].ParticipationsInTotal + "/" + multiplayerData.MultiEventsData[tournamentType].StaticData.MaxtotalParticipations;
            }
        }
        else
        {
            timeLeftLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
        }
    }

    /// <summary>
    /// Stores the tournament type that Update reads, and themes the screen. The three card-only
    /// types show both card halves with their sprite and tint the fade with the card's color.
    /// STANDARD and any other value hide the card and use a white fade.
    /// </summary>
    public void Setup(TournamentType type)
    {
        tournamentType = type;
        switch (type)
        {
            case TournamentType.STANDARD:
            default:
                cardParent.SetActive(false);
                fade.color = Color.white;
                eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_PLAY_AGAINST_OTHER_PLAYERS");
                break;
            case TournamentType.BRONZE_ONLY:
                cardParent.SetActive(true);
                cardLeftPart.sprite = bronzeCardSprite.Sprite;
                cardRightPart.sprite = bronzeCardSprite.Sprite;
                fade.color = bronzeCardSprite.Color;
                eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BRONZE_EVENTS_GENERIC_DESCRIPTION");
                break;
            case TournamentType.SILVER_ONLY:
                cardParent.SetActive(true);
                cardLeftPart.sprite = silverCardSprite.Sprite;
                cardRightPart.sprite = silverCardSprite.Sprite;
                fade.color = silverCardSprite.Color;
                eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_SILVER_EVENTS_GENERIC_DESCRIPTION");
                break;
            case TournamentType.GOLD_ONLY:
                cardParent.SetActive(true);
                cardLeftPart.sprite = goldCardSprite.Sprite;
                cardRightPart.sprite = goldCardSprite.Sprite;
                fade.color = goldCardSprite.Color;
                eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_GOLD_EVENTS_GENERIC_DESCRIPTION");
                break;
        }
    }
}
