/*
 * Fills and shows a three-tab cyclist detail popup (info, morale, statistics) from a cyclist's
 * data and optional statistics. Setup reads static data, reads morale from BelviniaManager, reads
 * the morale maximum and influence points from GameDataManager, and reads training from
 * TrainingManager. It writes every label, gauge and sprite, rebuilds both tables, calls Open, and
 * only then selects the starting tab. The two cell lists hold the rows made by the previous Setup
 * so they can be destroyed before new ones are built. The tab handlers switch the three content
 * roots and, through SetTabsButtonState, the paired active and inactive tab buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine.EventSystems;
using FenvaLin.Localization;

public class CyclistDetailModal : AbstractModalController
{
    #region SETTINGS

    /// <summary>
    /// Content roots of the three tabs; after any tab handler runs, exactly one of them is active.
    /// </summary>
    [SerializeField]
    private GameObject infoParent;
    [SerializeField]
    private GameObject moraleParent;
    [SerializeField]
    private GameObject statisticsParent;

    /// <summary>
    /// Each tab has an active and an inactive button object, and SetTabsButtonState shows one
    /// object of each pair.
    /// </summary>
    [SerializeField]
    private GameObject infoButtonActive;
    [SerializeField]
    private GameObject infoButtonUnactive;
    [SerializeField]
    private GameObject moraleButtonActive;
    [SerializeField]
    private GameObject moraleButtonUnactive;
    [SerializeField]
    private GameObject statisticsButtonActive;
    [SerializeField]
    private GameObject statisticsButtonUnactive;

    [Header("Info content")]
    [SerializeField]
    private TextMeshProUGUI cyclistNameTitleLabel;
    [SerializeField]
    private TextMeshProUGUI specialityLabel;
    [SerializeField]
    private TextMeshProUGUI rarityLabel;
    [SerializeField]
    private TextMeshProUGUI ageLabel;
    [SerializeField]
    private TextMeshProUGUI weightLabel;
    [SerializeField]
    private TextMeshProUGUI heightLabel;
    [SerializeField]
    private TextMeshProUGUI teamLabel;
    [SerializeField]
    private TextMeshProUGUI nationalityLabel;
    [SerializeField]
    private TextMeshProUGUI skillNameLabel;           
    /// <summary>
    /// Setup indexes gauges 0 to 6, one per skill in a fixed order, so this list must hold at least
    /// seven entries arranged in that order.
    /// </summary>
    [SerializeField]
    private List<CyclistDetailsPopupSkillGauge> skillGauges;
    [SerializeField]
    private TextMeshProUGUI skillTrainingLabel;
    [SerializeField]
    private TextMeshProUGUI moraleLabel;
    [SerializeField]
    private Image rarityLeft;
    [SerializeField]
    private Image rarityRight;
    
    [SerializeField]
    private Image jersey;
    [SerializeField]
    private Image flag;
    [SerializeField]
    private Image portrait;
    [SerializeField]
    private Image specialityIcon;

    /// <summary>
    /// Medal sprites are picked by league level and applied to both rarity images.
    /// </summary>
    [SerializeField]
    private Sprite goldSprite;
    [SerializeField]
    private Sprite silverSprite;
    [SerializeField]
    private Sprite bronzeSprite;
    /// <summary>
    /// Speciality icons are picked by cyclist type in Setup.
    /// </summary>
    [SerializeField]
    private Sprite sprinterIcon;
    [SerializeField]
    private Sprite climberIcon;
    [SerializeField]
    private Sprite roulerIcon;
    [SerializeField]
    private Sprite baroudeurIcon;

    [SerializeField]
    [Header("Morale content")]
    private Image moraleValueGaugeImage;
    [SerializeField]
    private TextMeshProUGUI moraleValueLabel;
    [SerializeField]
    private TextMeshProUGUI moraleValueLabelShadow;

    [SerializeField]
    private TextMeshProUGUI moraleZeroLabel;

    [SerializeField]
    private RectTransform moraleTable;
    [SerializeField]
    private GameObject moraleTextPrefab;
    /// <summary>
    /// Morale rows and placeholders built by the last Setup; the next Setup destroys them and
    /// clears the list.
    /// </summary>
    private List<CyclistDetailsMoraleTableCell> moraleCells = new List<CyclistDetailsMoraleTableCell>();

    // hack needed to correctly update GridLayoutGroup after a screen transition
    private bool notUpdatedScrollViewTextsWorkaroundFlagMorale = false;

    [SerializeField]
    [Header("Statictics content")]
    private TextMeshProUGUI victoriesLabel;
    [SerializeField]
    private TextMeshProUGUI podiumsLabel;
    [SerializeField]
    private TextMeshProUGUI statisticsNoDataLabel;
    [SerializeField]
    private RectTransform table;
    [SerializeField]
    private GameObject competitionsStatsPrefab;
    /// <summary>
    /// Statistics rows and placeholders built by the last Setup; the next Setup destroys them and
    /// clears the list.
    /// </summary>
    private List<CyclistDetailsStatistisTableCell> cells = new List<CyclistDetailsStatistisTableCell>();

    // hack needed to correctly update GridLayoutGroup after a screen transition
    private bool notUpdatedScrollViewTextsWorkaroundFlag = false;

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Rebuilds all three tabs for the given cyclist and opens the modal. statisticData may be
    /// null: victories and podiums then read 0 and the no-data label shows. forceMoraleTab opens on
    /// the morale tab instead of info. It can be called again on an already built modal, because
    /// old table rows are destroyed before new ones are made.
    /// </summary>
    public void Setup(CyclistData cyclistData, CyclistStatisticData statisticData, bool forceMoraleTab = false)
    {
        CyclistStaticData cyclistStaticData = cyclistData.StaticData;

        cyclistNameTitleLabel.text = cyclistStaticData.Name;

        CyclistMoraleData cyclistMoralaeData = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclistData.StaticData.CyclistId);
        int moraleTotalValue = cyclistMoralaeData.GetMoraleTotalValue();
        // The morale maximum depends on the cyclist's league level and is looked up by indexing
        // MoraleMaxValue with it.
        int maxMoraleValue = Singleton<GameDataManager>.Instance.MoraleMaxValue[cyclistData.StaticData.LeagueLevel];
        // Gauge fill fraction, capped at 1: a total of 150 with a max of 100 gives 1.0, and a
        // total of 40 gives 0.4.
        float moraleGaugePercentage = Mathf.Min((float)moraleTotalValue / (float)maxMoraleValue, 1.0f);

        // Uses the team's name when a team reference exists, and a localized fallback string
        // otherwise.
        teamLabel.text = (cyclistStaticData.TeamStaticDataReference != null) ? cyclistStaticData.TeamStaticDataReference.Name : Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_ORIGINAL_TEAM");
        // Cleared first, so a type not handled by the switch leaves the label empty; the icon then
        // keeps whatever sprite it already had.
        specialityLabel.text = string.Empty;
        switch (cyclistStaticData.Type)
        {
            case CyclistType.SPRINTER:
                specialityLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SPRINTER");
                specialityIcon.sprite = sprinterIcon;
                break;
            case CyclistType.BAROUDEUR:
                specialityLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_BAROUDEUR");
                specialityIcon.sprite = baroudeurIcon;
                break;
            case CyclistType.ROULEUR:
                specialityLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_ROULEUR");
                specialityIcon.sprite = roulerIcon;
                break;
            case CyclistType.CLIMBER:
                specialityLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLIMBER");
                specialityIcon.sprite = climberIcon;
                break;
        }
        
        // The "0" format prints these values with no decimal places.
        ageLabel.text = cyclistStaticData.Age.ToString("0");
        weightLabel.text = cyclistStaticData.Weight.ToString("0");
        heightLabel.text = cyclistStaticData.Height.ToString("0");

        // Falls back to jersey id 23 when the cyclist has no team or the team has no jersey; the
        // id is then used as the sprite name in the big jersey bundle.
        int jerseyDataId = cyclistStaticData.TeamStaticDataReference != null && cyclistStaticData.TeamStaticDataReference.JerseyStaticDataReference != null ? cyclistStaticData.TeamStaticDataReference.JerseyStaticDataReference.JerseyDataId : 23;
        SpriteLoader.LoadSprite(jersey, "teamjerseys-big-gfx", jerseyDataId.ToString());
        nationalityLabel.text = Helpers.GetLocalizedNationality(cyclistStaticData.Nationality);
        SpriteLoader.LoadSprite(flag, "flagsbig-gfx", cyclistStaticData.Nationality);
        SpriteLoader.LoadSprite(portrait, "portraits-gfx", cyclistStaticData.Portrait);
        // The localization key is built from the league name, so GOLD becomes "ID_GOLD".
        rarityLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_" + cyclistStaticData.LeagueLevel.ToString().ToUpper());
        switch (cyclistStaticData.LeagueLevel)
        {
            case LeagueCategory.BRONZE:
                rarityLeft.sprite = bronzeSprite;
                rarityRight.sprite = bronzeSprite;    
                break;
            case LeagueCategory.SILVER:
                rarityLeft.sprite = silverSprite;
                rarityRight.sprite = silverSprite;
                break;
            case LeagueCategory.GOLD:
                rarityLeft.sprite = goldSprite;
                rarityRight.sprite = goldSprite;
                break;
        }

        // The title joins two localized strings, with the second one inside a TextMeshPro color
        // tag.
        skillNameLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SKILLS") + " <color=#60CA57FF>(" + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_TRAINING_EFFECTS") +")</color>";

        TrainingBenefits tb = Singleton<TrainingManager>.Instance.GetCurrentBenefitsForCyclist(cyclistStaticData.CyclistId);
        // The training effect is the mean of the flat and mountain benefits, and this one value is
        // passed to every skill gauge.
        float overallTrainingEffect = (tb.FlatBenefit + tb.MountainBenefit) / 2;
        // Shows the card level over a fixed maximum of 30.
        skillTrainingLabel.text = tb.CardLevel.ToString() + "/30";
        // Shows the total clamped to the maximum, so 150 of 100 reads "100/100"; the gauge
        // fraction above uses the same cap.
        moraleLabel.text = Mathf.Min(moraleTotalValue, maxMoraleValue).ToString() + "/" + maxMoraleValue.ToString(); 

        // Each skill value is the mean of that skill's flat and mountain main effects.
        float escapingValue = (cyclistStaticData.EscapingSkill.FlatMainEffect + cyclistStaticData.EscapingSkill.MountainMainEffect) / 2;
        float followingEscapeValue = (cyclistStaticData.FollowingEscapeSkill.FlatMainEffect + cyclistStaticData.FollowingEscapeSkill.MountainMainEffect) / 2;
        float followingEscapeWithTeamValue = (cyclistStaticData.FollowingEscapeWithTeamSkill.FlatMainEffect + cyclistStaticData.FollowingEscapeWithTeamSkill.MountainMainEffect) / 2;
        float regroupingValue = (cyclistStaticData.RegroupingSkill.FlatMainEffect + cyclistStaticData.RegroupingSkill.MountainMainEffect) / 2;
        float cooperatingValue = (cyclistStaticData.SharingEffortSkill.FlatMainEffect + cyclistStaticData.SharingEffortSkill.MountainMainEffect) / 2;
        float finishingValue = (cyclistStaticData.PreparationSkill.FlatMainEffect + cyclistStaticData.PreparationSkill.MountainMainEffect) / 2;
        float sprintingValue = (cyclistStaticData.GivingAllSkill.FlatMainEffect + cyclistStaticData.GivingAllSkill.MountainMainEffect) / 2;
        // The gauge order must match the skill order listed in the inspector for skillGauges.
        skillGauges[0].SetValues("ID_SKILL_NAME_ESCAPING", escapingValue, overallTrainingEffect);
        skillGauges[1].SetValues("ID_SKILL_NAME_CATCHING_ESCAPES", followingEscapeValue, overallTrainingEffect);
        skillGauges[2].SetValues("ID_SKILL_NAME_CATCHING_ESCAPES_WITH_TEAM", followingEscapeWithTeamValue, overallTrainingEffect);
        skillGauges[3].SetValues("ID_SKILL_NAME_TEAM_WORKING", regroupingValue, overallTrainingEffect);
        skillGauges[4].SetValues("ID_SKILL_NAME_COLLABORATING", cooperatingValue, overallTrainingEffect);
        skillGauges[5].SetValues("ID_SKILL_NAME_PREPARING_TO_FINISH", finishingValue, overallTrainingEffect);
        skillGauges[6].SetValues("ID_SKILL_NAME_SPRINTING", sprintingValue, overallTrainingEffect);

        // morale content

        moraleValueLabel.text = Mathf.Min(moraleTotalValue, maxMoraleValue).ToString() + "/" + maxMoraleValue.ToString();
        // The shadow label mirrors the text so both layers stay identical.
        moraleValueLabelShadow.text = moraleValueLabel.text;

        // This counts entries even when their value is 0, which the loop below skips, so the zero
        // label shows only for an empty dictionary.
        bool hasMoraleInfluences = cyclistMoralaeData.MoraleInfluences.Count > 0;
        moraleZeroLabel.gameObject.SetActive(!hasMoraleInfluences);

        // Sets the fill by moving the gauge's right anchor to the fraction, then resets the offset
        // so the bar starts at its left anchor.
        RectTransform moraleGraphRect = moraleValueGaugeImage.GetComponent<RectTransform>();
        moraleGraphRect.anchorMax = new Vector2(moraleGaugePercentage, 1.0f);
        moraleGraphRect.anchoredPosition = new Vector2(0.0f, 0.0f);

        // DestroyImmediate removes the old rows within this frame, so the grid does not still
        // count them when the new rows are parented.
        for (int i = 0; i < moraleCells.Count; i++)
        {
            DestroyImmediate(moraleCells[i].gameObject);
        }
        moraleCells.Clear();

        int counter = 0;
        foreach (KeyValuePair<MoraleInfluenceType, int> pair in cyclistMoralaeData.MoraleInfluences)
        {
            // Influences with a value of 0 get no row and do not advance the stripe counter.
            if (pair.Value == 0)
                continue;

            GameObject moraleCellGo = Instantiate(moraleTextPrefab);
            // SetParent keeps world position and scale, so local position and scale are reset
            // afterwards to sit cleanly inside the table.
            moraleCellGo.transform.SetParent(moraleTable);
            moraleCellGo.transform.localPosition = Vector3.zero;
            moraleCellGo.transform.localScale = Vector3.one;

            CyclistDetailsMoraleTableCell moraleCell = moraleCellGo.GetComponent<CyclistDetailsMoraleTableCell>();
            // Rows alternate background on counter. The quantity is the stored value divided by
            // the points for one occurrence of that influence, so 30 with 10 points per occurrence
            // shows x3. This is integer division, so any remainder is dropped.
            moraleCell.Setup(counter % 2 == 0, pair.Key, pair.Value / Singleton<GameDataManager>.Instance.MoraleInfluences[pair.Key]);
            moraleCells.Add(moraleCell);

            counter++;
        }

        // Pads the table with transparent placeholders until it has eight cells; with eight or
        // more real rows, nothing is added. Placeholders carry the cell component so they go into
        // moraleCells and are destroyed with the rest on the next Setup.
        for (int i = counter; i < 8; i++)
        {
            GameObject emptyCellGo = new GameObject();
            emptyCellGo.transform.SetParent(moraleTable);
            emptyCellGo.transform.localPosition = Vector3.zero;
            emptyCellGo.transform.localScale = Vector3.one;
            CyclistDetailsMoraleTableCell emptyCell = emptyCellGo.AddComponent<CyclistDetailsMoraleTableCell>();
            moraleCells.Add(emptyCell);
            Image image = emptyCellGo.AddComponent<Image>();
            image.color = new Color(0, 0, 0, 0);
        }

        moraleTable.transform.localPosition = new Vector3(0f, -2000f, 0f);

        // statistics content

        victoriesLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_STATISTICS_VICTORIES").Replace("{1}", (statisticData != null) ? statisticData.VictoriesCount.ToString() : "0");
        // As with victories, the {1} placeholder is replaced by the count, or by 0 when there are
        // no statistics.
        podiumsLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_STATISTICS_PODIUMS").Replace("{1}", (statisticData != null) ? statisticData.PodiumsCount.ToString() : "0");

        // DestroyImmediate removes the old rows within this frame, so the grid does not still
        // count them when the new rows are parented.
        for (int i = 0; i < cells.Count; i++)
        {
            DestroyImmediate(cells[i].gameObject);
        }
        cells.Clear();
        
        bool entriesInTable = false;
        // Rows are built only when there is at least one participation entry; otherwise the table
        // stays empty with no placeholders and entriesInTable stays false.
        if (statisticData != null && statisticData.CompetitionsParticipationCounts != null && statisticData.CompetitionsParticipationCounts.Count > 0)
        {
            int counterStat = 0;
            foreach (KeyValuePair<int, int> pair in statisticData.CompetitionsParticipationCounts)
            {
                int competitionId = pair.Key;
                int participationCount = pair.Value;
                // -1 marks a competition with no recorded best rank, and the cell shows a dash for
                // it.
                int bestRank = -1;
                if (statisticData.BestCompetitionsRanks != null && statisticData.BestCompetitionsRanks.ContainsKey(competitionId))
                {
                    bestRank = statisticData.BestCompetitionsRanks[competitionId];
                }

                GameObject cellGo = Instantiate(competitionsStatsPrefab);
                cellGo.transform.SetParent(table);
                cellGo.transform.localPosition = Vector3.zero;
                cellGo.transform.localScale = Vector3.one;
                CyclistDetailsStatistisTableCell cell = cellGo.GetComponent<CyclistDetailsStatistisTableCell>();

                // The background flag follows counterStat % 4 < 2, so cells 0 and 1 get true,
                // cells 2 and 3 get false, and cells 4 and 5 get true again.
                cell.Setup((counterStat % 4) < 2, bestRank, participationCount, competitionId);
                cells.Add(cell);
                entriesInTable = true;

                counterStat++;
            }

            // Pads to ten cells with transparent placeholders, which are tracked in cells so the
            // next Setup removes them.
            for (int i = counterStat; i < 10; i++)
            {
                GameObject cellGo = new GameObject();
                cellGo.transform.SetParent(table);
                cellGo.transform.localPosition = Vector3.zero;
                cellGo.transform.localScale = Vector3.one;
                CyclistDetailsStatistisTableCell cell = cellGo.AddComponent<CyclistDetailsStatistisTableCell>();
                cells.Add(cell);
                Image image = cellGo.AddComponent<Image>();
                image.color = new Color(0, 0, 0, 0);
            }
        }

        // The cyclist's name fills the {1} placeholder; the label is visible only when no
        // statistics row was built.
        statisticsNoDataLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_STATISTICS_NO_DATA_YET").Replace("{1}", cyclistStaticData.Name);
        statisticsNoDataLabel.gameObject.SetActive(!entriesInTable);

        // open modal common

        Open();
        
        // initial state
        if (forceMoraleTab)
            MoraleClicked();
        else
            InfoClicked();
    }

    /// <summary>
    /// Leaving this modal only disables it, whatever the next screen is.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null)
    {
        Disable();
    }

    /// <summary>
    /// Closes through the inherited onConfirm callback.
    /// </summary>
    public void CustomClose()
    {
        onConfirm();
    }

    /// <summary>
    /// Selects the info tab; it plays no sound itself, but SetTabsButtonState does.
    /// </summary>
    public void InfoClicked()
    {
        infoParent.SetActive(true);
        moraleParent.SetActive(false);
        statisticsParent.SetActive(false);
        SetTabsButtonState(0);
    }

    public void MoraleClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        infoParent.SetActive(false);
        moraleParent.SetActive(true);
        statisticsParent.SetActive(false);
		
        // hack needed to correctly update GridLayoutGroup after a screen transition
        notUpdatedScrollViewTextsWorkaroundFlagMorale = !notUpdatedScrollViewTextsWorkaroundFlagMorale;
        
        GridLayoutGroup gridLayoutGroup = moraleTable.GetComponent<GridLayoutGroup>();
        // The flag flips on every click, so the cell width goes up by 1 and then back down by 1.
        // It never drifts more than one unit from its serialized size, yet each change makes the
        // grid lay out its children again.
        gridLayoutGroup.cellSize = gridLayoutGroup.cellSize + new Vector2((notUpdatedScrollViewTextsWorkaroundFlagMorale ? 1.0f : -1.0f), 0.0f);
		
        SetTabsButtonState(1);
    }

    public void StatisticsClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        infoParent.SetActive(false);
        moraleParent.SetActive(false);
        statisticsParent.SetActive(true);
		
        // hack needed to correctly update GridLayoutGroup after a screen transition
        notUpdatedScrollViewTextsWorkaroundFlag = !notUpdatedScrollViewTextsWorkaroundFlag;
        
        GridLayoutGroup gridLayoutGroup = table.GetComponent<GridLayoutGroup>();
        // The same one-unit width toggle as the morale tab, tracked by its own flag so the two
        // grids do not affect each other.
        gridLayoutGroup.cellSize = gridLayoutGroup.cellSize + new Vector2((notUpdatedScrollViewTextsWorkaroundFlag ? 1.0f : -1.0f), 0.0f);
        
        SetTabsButtonState(2);
    }

    #endregion

    #region PRIVATE HELPERS METHODS

    /// <summary>
    /// tabId 0 is info, 1 is morale and 2 is statistics; any other value shows every tab as
    /// inactive.
    /// </summary>
    private void SetTabsButtonState(int tabId)
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        infoButtonActive.SetActive(tabId == 0);
        infoButtonUnactive.SetActive(tabId != 0);
        moraleButtonActive.SetActive(tabId == 1);
        moraleButtonUnactive.SetActive(tabId != 1);
        statisticsButtonActive.SetActive(tabId == 2);
        statisticsButtonUnactive.SetActive(tabId != 2);
    }
    #endregion

}
