/*
 * Shows the player's current rank in each of the three jersey rankings of one tournament type,
 * with the position range and rewards of each of three reward tiers. Update keeps calling Refresh
 * until the refreshed flag is set. Refresh loads the jersey sprites once and hands off to
 * FillJerseyLabels. FillJerseyLabels either requests leaderboard data and clears the flag so
 * polling resumes, or fills each panel through FillJerseyRankLabels and SetRewardLabel.
 * SetRewardLabel also records which rankings offer a cyclist card, and the three click handlers
 * read those flags to open the card info modal.
 */
using System;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Belvinia.Entities.Inventory;

public class WeeklyEventMyRanksScreen : MonoBehaviour
{

    /// <summary>
    /// Serialized UI references for one jersey panel: the player's rank, plus the position range,
    /// currency reward and cyclist-card reward of each of three tiers. FillJerseyLabels expects the
    /// list entries in the order sprint, time, mountain.
    /// </summary>
    [Serializable]
    public class JerseyRankLabels
    {
        public TextMeshProUGUI RankLabel;
        public TextMeshProUGUI FirstTierPosLabel;
        public TextMeshProUGUI FirstTierRewardLabel;
        public Image FirstTierRewardIcon;
        public TextMeshProUGUI FirstTierRewardCyclistLabel;
        public Image FirstTierRewardCyclistIcon;
        public TextMeshProUGUI SecondTierPosLabel;
        public TextMeshProUGUI SecondTierRewardLabel;
        public Image SecondTierRewardIcon;
        public TextMeshProUGUI SecondTierRewardCyclistLabel;
        public Image SecondTierRewardCyclistIcon;
        public TextMeshProUGUI ThirdTierPosLabel;
        public TextMeshProUGUI ThirdTierRewardLabel;
        public Image ThirdTierRewardIcon;
        public TextMeshProUGUI ThirdTierRewardCyclistLabel;
        public Image ThirdTierRewardCyclistIcon;
    }

    public TournamentType TournamentType;
    [SerializeField] public Image SprintRankingRewardJerseyImage;
    [SerializeField] public Image TimeRankingRewardJerseyImage;
    [SerializeField] public Image MountainRankingRewardJerseyImage;
    /// <summary>
    /// Guards the one-time jersey sprite load in Refresh; ForceRefresh clears it so the sprites are
    /// requested again.
    /// </summary>
    bool jerseySpritesLoadInitialized = false;
    [SerializeField] public Sprite softCurrencyIcon;
    [SerializeField] public Sprite hardCurrencyIcon;
    [SerializeField] public Sprite timeCyclistIcon;
    [SerializeField] public Sprite sprintCyclistIcon;
    [SerializeField] public Sprite mountainCyclistIcon;
    [SerializeField] public GameObject TextAboutGoldCardTime;
    [SerializeField] public GameObject TextAboutGoldCardSprint;
    [SerializeField] public GameObject TextAboutGoldCardMountain;
    public Button ButtonAboutGoldCardTime;
    public Button ButtonAboutGoldCardSprint;
    public Button ButtonAboutGoldCardMountain;
    /// <summary>
    /// Set by SetRewardLabel when any tier of that ranking includes a cyclist-card item. Nothing in
    /// this class ever sets them back to false, and each is read by the matching click handler.
    /// </summary>
    bool sprintRankingHasCardAsReward;
    bool timeRankingHasCardAsReward;
    bool mountainRankingHasCardAsReward;

    /// <summary>
    /// Cached modal instance, filled lazily by the property below.
    /// </summary>
    private CyclistCardRewardInfoModal _CyclistCardRewardInfoModal;
    /// <summary>
    /// Looks the modal up by name on first use and caches it. It returns null while
    /// ModalManager.Instance is null, and the lookup is retried on later reads as long as the cache
    /// is still null.
    /// </summary>
    private CyclistCardRewardInfoModal CyclistCardRewardInfoModal
    {
        get
        {
            if (_CyclistCardRewardInfoModal == null && ModalManager.Instance != null)
            {
                _CyclistCardRewardInfoModal = ModalManager.Instance.GetModal<CyclistCardRewardInfoModal>("CyclistCardRewardInfoModal");
            }
            return _CyclistCardRewardInfoModal;
        }
    }

    [SerializeField] public List<JerseyRankLabels> JerseyRankLabelsList;
    /// <summary>
    /// Snapshot taken from GameDataManager on each Refresh and read by FillJerseyLabels.
    /// </summary>
    MultiplayerStateData multiplayerData;
    /// <summary>
    /// False makes the next Update run Refresh; it is set true once labels are filled or a
    /// leaderboard fetch has been started.
    /// </summary>
    bool refreshed;

    /// <summary>
    /// Anchors stretch the screen across the full width of its parent and from 5% to 95% of its
    /// height.
    /// </summary>
    private void Awake()
    {
        RectTransform transform = GetComponent<RectTransform>();
        transform.anchorMin = new Vector2(0f, 0.05f);
        transform.anchorMax = new Vector2(1f, 0.95f);
    }

    /// <summary>
    /// Re-enabling the screen makes the next Update refill the labels.
    /// </summary>
    void OnEnable()
    {
        refreshed = false;
    }

    void Update()
    {
        if(!refreshed){
            Refresh();
        }
    }

    /// <summary>
    /// Rebuilds the screen: the next Update reloads the jersey sprites and refills all labels.
    /// </summary>
    public void ForceRefresh()
    {
        refreshed = false;
        jerseySpritesLoadInitialized = false;
    }

    void Refresh()
    {
        if (!refreshed)
        {
            multiplayerData = GameDataManager.Instance.MultiplayerStateData;
            // The sprite block needs the event entry and its StaticData; it runs at most once
            // until ForceRefresh resets the flag.
            if (multiplayerData != null
                 && multiplayerData.MultiEventsData.ContainsKey(TournamentType)
                 && multiplayerData.MultiEventsData[TournamentType] != null
                 && multiplayerData.MultiEventsData[TournamentType].StaticData != null
                 && !jerseySpritesLoadInitialized)
            {
                jerseySpritesLoadInitialized = true;
                // The atlas depends on the competition type: TOUR_DE_FRANCE_RULES_COMPETITION uses
                // one atlas and every other type uses the other. The sprite names requested inside
                // it are the same for both.
                string prizesAtlasName = multiplayerData.MultiEventsData[TournamentType].StaticData.Type == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION ?
                    "weekly-event-jerseys-fenvalin-gfx" : "weekly-event-jerseys-lv-gfx";

                if (TimeRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(TimeRankingRewardJerseyImage, prizesAtlasName, "yellowRanks", false);
                }
                if (MountainRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(MountainRankingRewardJerseyImage, prizesAtlasName, "polkaRanks", false);
                }
                if (SprintRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(SprintRankingRewardJerseyImage, prizesAtlasName, "greenRanks", false);
                }
            }
            // Labels are filled whenever the event entry exists, even when the sprite block was
            // skipped because StaticData is null; FillJerseyLabels checks StaticData itself.
            if (multiplayerData != null
                && multiplayerData.MultiEventsData[TournamentType] != null
                )
            {
                // Marked refreshed before filling, so that a fetch started inside FillJerseyLabels
                // can clear the flag again from its callback.
                refreshed = true;
                FillJerseyLabels();
            }
        }
    }

    void FillJerseyLabels()
    {
        // Green, yellow and polka ranks feed the sprint, time and mountain panels respectively.
        int sprintRank = multiplayerData.MultiEventsData[TournamentType].GreenRank;
        int timeRank = multiplayerData.MultiEventsData[TournamentType].YellowRank;
        int mountainRank = multiplayerData.MultiEventsData[TournamentType].PolkaRank;
        // A time rank below 1 is treated as not yet known: leaderboards are fetched and their
        // callback clears refreshed so Update tries again. Nothing is filled in the meantime.
        if (timeRank < 1)
        {
            multiplayerData.MultiEventsData[TournamentType].FetchCurrentLeaderboardsAndRanks(() =>
            {
                refreshed = false;
            }, null);
        }
        else if (multiplayerData.MultiEventsData[TournamentType].StaticData != null)
        {
            // List indices 0, 1 and 2 must hold the sprint, time and mountain panels. Each panel
            // gets its own rewards array, rank, and gold-card text and button.
            FillJerseyRankLabels(JerseyRankLabelsList[0], multiplayerData.MultiEventsData[TournamentType].StaticData.GreenJerseyRewards, sprintRank, JerseyType.SPRINT_RANKING_JERSEY, TextAboutGoldCardSprint, ButtonAboutGoldCardSprint);
            FillJerseyRankLabels(JerseyRankLabelsList[1], multiplayerData.MultiEventsData[TournamentType].StaticData.YellowJerseyRewards, timeRank, JerseyType.TIME_RANKING_JERSEY, TextAboutGoldCardTime, ButtonAboutGoldCardTime);
            FillJerseyRankLabels(JerseyRankLabelsList[2], multiplayerData.MultiEventsData[TournamentType].StaticData.PolkaDotJerseyRewards, mountainRank, JerseyType.MOUNTAIN_RANKING_JERSEY, TextAboutGoldCardMountain, ButtonAboutGoldCardMountain);
        }
    }
    
    /// <summary>
    /// Fills one jersey panel. rewards must have at least three entries, one per tier in display
    /// order, because indices 0–2 are read without checks.
    /// </summary>
    void FillJerseyRankLabels(JerseyRankLabels labels, PrizeReward[] rewards, int rank, JerseyType jerseyType, GameObject goldCardTextParent, Button goldCardButton)
    {
        string suffixNumber = Helpers.GetRankSuffix(rank);
        // Rank number followed by its suffix, drawn larger and in gold; for rank 12 the text
        // starts "12<size=60><color=#EAB625FF>", then the suffix.
        labels.RankLabel.text = string.Format("{0}<size=60><color=#EAB625FF>{1}</color></size>", rank, suffixNumber);

        SetRankPosTextToLabel(labels.FirstTierPosLabel, rewards[0].HighThreshold, rewards[0].LowThreshold);
        SetRankPosTextToLabel(labels.SecondTierPosLabel, rewards[1].HighThreshold, rewards[1].LowThreshold);
        SetRankPosTextToLabel(labels.ThirdTierPosLabel, rewards[2].HighThreshold, rewards[2].LowThreshold);

        // Every cyclist-card part and the gold-card text and button are hidden first, so a refill
        // does not leave items from earlier data visible. SetRewardLabel below shows them again
        // for any tier that has a card.
        labels.FirstTierRewardCyclistLabel.transform.parent.gameObject.SetActive(false);
        labels.FirstTierRewardCyclistIcon.transform.parent.gameObject.SetActive(false);
        labels.SecondTierRewardCyclistLabel.transform.parent.gameObject.SetActive(false);
        labels.SecondTierRewardCyclistIcon.transform.parent.gameObject.SetActive(false);
        labels.ThirdTierRewardCyclistLabel.transform.parent.gameObject.SetActive(false);
        labels.ThirdTierRewardCyclistIcon.transform.parent.gameObject.SetActive(false);
        goldCardTextParent.SetActive(false);
        goldCardButton.gameObject.SetActive(false);

        // The gold-card text and button are shared by all three tiers, so they end up visible if
        // any one tier offers a card.
        SetRewardLabel(labels.FirstTierRewardLabel, labels.FirstTierRewardIcon, labels.FirstTierRewardCyclistLabel, labels.FirstTierRewardCyclistIcon, rewards[0].reward, jerseyType, goldCardTextParent, goldCardButton);
        SetRewardLabel(labels.SecondTierRewardLabel, labels.SecondTierRewardIcon, labels.SecondTierRewardCyclistLabel, labels.SecondTierRewardCyclistIcon, rewards[1].reward, jerseyType, goldCardTextParent, goldCardButton);
        SetRewardLabel(labels.ThirdTierRewardLabel, labels.ThirdTierRewardIcon, labels.ThirdTierRewardCyclistLabel, labels.ThirdTierRewardCyclistIcon, rewards[2].reward, jerseyType, goldCardTextParent, goldCardButton);
    }

    void SetRankPosTextToLabel(TextMeshProUGUI label, int highPos, int lowPos)
    {
        label.text = GetRanksString(highPos, lowPos);
    }

    /// <summary>
    /// Builds a range such as 1 to 3 as "1" plus its gold suffix, then " - ", then "3" plus its
    /// suffix. The relative size tag draws each suffix 8 points smaller than the surrounding text.
    /// The method is static so WeeklyEventStartScreen can reuse it.
    /// </summary>
    static public string GetRanksString(int highPos, int lowPos)
    {
        string suffixFromNumber = Helpers.GetRankSuffix(highPos);
        string suffixToNumber = Helpers.GetRankSuffix(lowPos);
        return string.Format("{0}<size=-8><color=#EAB625FF>{1}</color></size> - {2}<size=-8><color=#EAB625FF>{3}</color></size>", highPos, suffixFromNumber, lowPos, suffixToNumber);
    }

    /// <summary>
    /// Shows one tier's reward. Currency items set the icon and the amount; chance items reveal the
    /// cyclist icon and count and mark the ranking as having a card.
    /// </summary>
    void SetRewardLabel(TextMeshProUGUI label, Image icon, TextMeshProUGUI cyclistLabel, Image cyclistIcon, ItemsCollection reward, JerseyType jerseyType, GameObject goldCardTextParent, Button goldCardButton)
    {
        // Stays 0 when reward is null or holds no positive C_SOFT or C_HARD entry; the label then
        // shows 0 and the icon keeps its previous sprite.
        uint number = 0;
        if(reward != null)
        {
            foreach(var item in reward)
            {
                // Items with a value of 0 match no branch and are skipped. If both currencies are
                // present, the one iterated last sets the icon and the amount.
                if(item.Key == "C_SOFT" && item.Value > 0)
                {
                    icon.sprite = softCurrencyIcon;
                    number = item.Value;
                }
                else if(item.Key == "C_HARD" && item.Value > 0)
                {
                    icon.sprite = hardCurrencyIcon;
                    number = item.Value;
                }
                else if(item.Key == "CHANCE_LV_T" && item.Value > 0)
                {
                    // The three chance keys differ only in which cyclist icon they show. A later
                    // chance item in the same reward overwrites the icon and count.
                    cyclistIcon.transform.parent.gameObject.SetActive(true);
                    cyclistLabel.transform.parent.gameObject.SetActive(true);
                    cyclistIcon.sprite = timeCyclistIcon;
                    cyclistLabel.text = item.Value.ToString();
                    // Only the flag matching this panel's jersey type can turn true; the other two
                    // are OR-ed with false and keep their values.
                    timeRankingHasCardAsReward |= jerseyType == JerseyType.TIME_RANKING_JERSEY;
                    sprintRankingHasCardAsReward |= jerseyType == JerseyType.SPRINT_RANKING_JERSEY;
                    mountainRankingHasCardAsReward |= jerseyType == JerseyType.MOUNTAIN_RANKING_JERSEY;
                    goldCardTextParent.SetActive(true);
                    goldCardButton.gameObject.SetActive(true);
                }
                else if (item.Key == "CHANCE_LV_S" && item.Value > 0)
                {
                    cyclistIcon.transform.parent.gameObject.SetActive(true);
                    cyclistLabel.transform.parent.gameObject.SetActive(true);
                    cyclistIcon.sprite = sprintCyclistIcon;
                    cyclistLabel.text = item.Value.ToString();
                    timeRankingHasCardAsReward |= jerseyType == JerseyType.TIME_RANKING_JERSEY;
                    sprintRankingHasCardAsReward |= jerseyType == JerseyType.SPRINT_RANKING_JERSEY;
                    mountainRankingHasCardAsReward |= jerseyType == JerseyType.MOUNTAIN_RANKING_JERSEY;
                    goldCardTextParent.SetActive(true);
                    goldCardButton.gameObject.SetActive(true);
                }
                else if (item.Key == "CHANCE_LV_M" && item.Value > 0)
                {
                    cyclistIcon.transform.parent.gameObject.SetActive(true);
                    cyclistLabel.transform.parent.gameObject.SetActive(true);
                    cyclistIcon.sprite = mountainCyclistIcon;
                    cyclistLabel.text = item.Value.ToString();
                    timeRankingHasCardAsReward |= jerseyType == JerseyType.TIME_RANKING_JERSEY;
                    sprintRankingHasCardAsReward |= jerseyType == JerseyType.SPRINT_RANKING_JERSEY;
                    mountainRankingHasCardAsReward |= jerseyType == JerseyType.MOUNTAIN_RANKING_JERSEY;
                    goldCardTextParent.SetActive(true);
                    goldCardButton.gameObject.SetActive(true);
                }
            }
        }
        // Written after the loop, so the amount of the last matching currency is the one shown.
        label.text = number.ToString();
    }

    /// <summary>
    /// Bound to the time panel's card button. It opens the info modal only if some time tier offers
    /// a card, and does nothing otherwise.
    /// </summary>
    public void OnTimeRankingCardRewardClick()
    {
        if(timeRankingHasCardAsReward)
        {
            CyclistCardRewardInfoModal.Setup(JerseyType.TIME_RANKING_JERSEY);
        }
    }

    public void OnSprintRankingCardRewardClick()
    {
        if (sprintRankingHasCardAsReward)
        {
            CyclistCardRewardInfoModal.Setup(JerseyType.SPRINT_RANKING_JERSEY);
        }
    }

    public void OnMountainRankingCardRewardClick()
    {
        if (mountainRankingHasCardAsReward)
        {
            CyclistCardRewardInfoModal.Setup(JerseyType.MOUNTAIN_RANKING_JERSEY);
        }
    }

}
