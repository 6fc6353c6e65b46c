/*
 * Fills a weekly event's launch panel from the player's event data: participation tiers and their
 * rewards, per-stage participation counts, stage locks and tier claim buttons. It also handles
 * launching a stage and claiming a participation reward. Refresh runs on enable and then from
 * Update every frame until the event's entry exists and is non-null. ForceRefresh clears the flag
 * so the next Update redraws. OnLaunchStage and OnRewardClaim read the multiplayerData field that
 * Refresh caches.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class WeeklyEventLaunchStage : MonoBehaviour {

    public TournamentType TournamentType;

    public WeeklyScreen weeklyScreen;

    public ParticipationBarManager participationBar;

    public TextMeshProUGUI Tier1PartsLabel;
    public TextMeshProUGUI Tier2PartsLabel;
    public TextMeshProUGUI Tier1RewardsLabel;
    public TextMeshProUGUI Tier2RewardsLabel;
    public TextMeshProUGUI Tier3RewardsLabel;
    public TextMeshProUGUI Tier3PartsLabel;

    public TextMeshProUGUI TotalPartsLabel;

    public TextMeshProUGUI LeftStagePartsLabel;
    public TextMeshProUGUI RightStagePartsLabel;
    public TextMeshProUGUI LeftStageCostLabel;
    public TextMeshProUGUI RightStageCostLabel;

    public GameObject LeftStageLock;
    public GameObject RightStageLock;
    public GameObject LeftStageParent;
    public GameObject RightStageParent;

    public List<GameObject> AdditionalLayoutElements;

    public GameObject[] ClaimButtons;

    MultiplayerStateData multiplayerData;
    /// <summary>
    /// Set only once the event entry was found and the panel drawn.
    /// </summary>
    bool refreshed;

    ScreenManager _ScreenManagerInstance;
    /// <summary>
    /// Looked up lazily with FindObjectOfType and cached after the first non-null result.
    /// </summary>
    ScreenManager ScreenManagerInstance { get { if (_ScreenManagerInstance == null) _ScreenManagerInstance = FindObjectOfType<ScreenManager>(); return _ScreenManagerInstance; } }

    private void Awake()
    {
        RectTransform rt = GetComponent<RectTransform>();
        // Anchors the panel to the full parent width and from 10% to 95% of its height.
        rt.anchorMin = new Vector2(0, 0.1f);
        rt.anchorMax = new Vector2(1, 0.95f);
    }

    void OnEnable()
    {
        refreshed = false;
        Refresh();
    }

    void Update()
    {
        if (!refreshed)
            Refresh();
    }

    public void ForceRefresh()
    {
        refreshed = false;
    }

    void Refresh()
    {
        if (!refreshed)
        {
            multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
            if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(TournamentType) && multiplayerData.MultiEventsData[TournamentType] != null)
            {
                refreshed = true;
                MultiEventStaticData multiEventStaticData = multiplayerData.MultiEventsData[TournamentType].StaticData;
                ParticipationReward[] participationsRewards = multiEventStaticData.ParticipationRewards;

                // A stage whose maximum is zero or less is hidden entirely. The extra layout
                // elements appear when either stage is hidden.
                bool leftWillLock = multiplayerData.MultiEventsData[TournamentType].StaticData.MaxLeftStageParticipations <= 0;
                bool rightWillLock = multiplayerData.MultiEventsData[TournamentType].StaticData.MaxRightStageParticipations <= 0;
                LeftStageParent.SetActive(!leftWillLock);
                RightStageParent.SetActive(!rightWillLock);
                for (int i = 0; i < AdditionalLayoutElements.Count; i++)
                {
                    AdditionalLayoutElements[i].SetActive(leftWillLock || rightWillLock);
                }

                // The lock overlay shows when CanLaunchStage is false for that side; true means
                // the left stage.
                LeftStageLock.SetActive(!multiplayerData.MultiEventsData[TournamentType].CanLaunchStage(true));
                RightStageLock.SetActive(!multiplayerData.MultiEventsData[TournamentType].CanLaunchStage(false));

                // Indexes tiers 0 to 2 and ClaimButtons 0 to 2, so both need at least three
                // entries. A null array leaves every label as it was.
                if (participationsRewards != null)
                {
                    Tier1PartsLabel.text = participationsRewards[0].participationsNeeded.ToString();
                    Tier2PartsLabel.text = participationsRewards[1].participationsNeeded.ToString();
                    Tier3PartsLabel.text = participationsRewards[2].participationsNeeded.ToString();
                    Tier1RewardsLabel.text = participationsRewards[0].SoftCurrencyReward.ToString();
                    Tier2RewardsLabel.text = participationsRewards[1].SoftCurrencyReward.ToString();
                    Tier3RewardsLabel.text = participationsRewards[2].SoftCurrencyReward.ToString();

                    int participationsInTotal = multiplayerData.MultiEventsData[TournamentType].ParticipationsInTotal;
                    TotalPartsLabel.text = $"{Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_PARTICIPATION_COUNT")} {participationsInTotal}";

                    // Each stage label reads participations so far over the stage maximum, e.g.
                    // "3/5".
                    LeftStagePartsLabel.text = $"{multiplayerData.MultiEventsData[TournamentType].LeftStageParticipations}/{multiEventStaticData.MaxLeftStageParticipations}";
                    RightStagePartsLabel.text = $"{multiplayerData.MultiEventsData[TournamentType].RightStageParticipations}/{multiEventStaticData.MaxRightStageParticipations}";

                    participationBar.SetObjectives(participationsRewards[0].participationsNeeded, participationsRewards[1].participationsNeeded, participationsRewards[2].participationsNeeded);
                    participationBar.SetParticipationCount(participationsInTotal);

                    // Button i shows when the total reached tier i's threshold and fewer than i+1
                    // rewards were claimed. For example, with total 12, thresholds 5/10/20 and 1
                    // claimed, button 0 is hidden (1 is not below 1), button 1 is shown (12 ≥ 10
                    // and 1 < 2), and button 2 is hidden (12 < 20).
                    for (int i = 0; i < 3; i++)
                        ClaimButtons[i].SetActive(participationsInTotal >= participationsRewards[i].participationsNeeded && multiplayerData.MultiEventsData[TournamentType].ParticipationRewardsClaimed < i + 1);
                }
            }
        }
    }

    /// <summary>
    /// When the stage can launch, the launch happens only if weeklyScreen.toGame() returns true.
    /// Otherwise a modal appears whose text depends on whether the other stage can still launch.
    /// </summary>
    public void OnLaunchStage(bool left)
    {
        if (multiplayerData.MultiEventsData[TournamentType].CanLaunchStage(left))
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            if (weeklyScreen.toGame())
                multiplayerData.LaunchStage(TournamentType, left, weeklyScreen.teamController.currentTeamID);
        }
        else
            ScreenManager.Instance.InfoModal.Setup(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_MULTIPLAYER_REACHED_MAXIMUM_PARTICIPATIONS_TITLE"), 
                Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(multiplayerData.MultiEventsData[TournamentType].CanLaunchStage(!left) ? "ID_MULTIPLAYER_REACHED_MAX_DESC_OTHER_POSSIBLE" : "ID_MULTIPLAYER_REACHED_MAX_DESC_ALL_LOCKED"), 
                Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_MULTIPLAYER_REACHED_MAXIMUM_PARTICIPATIONS_BUTTON"));
    }

    public void OnRewardClaim()
    {
        Singleton<SoundManager>.Instance.PlaySound("CLAIM_REWARD", false);
        // The buttons stay hidden until the next Refresh, after a re-enable or ForceRefresh.
        for (int i = 0; i < 3; i++)
            ClaimButtons[i].SetActive(false);
        multiplayerData.MultiEventsData[TournamentType].ClaimParticipationReward(() => {
            // The UI refresh happens only when the found screen manager is a
            // FENVALINScreenManager.
            if (ScreenManagerInstance is FENVALINScreenManager) (ScreenManagerInstance as FENVALINScreenManager).refreshUI();
        });
    }
}
