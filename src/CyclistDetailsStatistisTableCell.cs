/*
 * Renders one competition row of the statistics table. Its background and best-rank text depend on
 * whether the best rank is first place, and the name line adds the localized participation count.
 * Competition data is found by id in GameDataManager's career state, and its logo name decides
 * whether the logo is shown and how far the name label is indented.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;

public class CyclistDetailsStatistisTableCell : MonoBehaviour 
{
    #region SETTINGS

    [SerializeField]
    private TextMeshProUGUI competitionNameLabel;
    [SerializeField]
    private TextMeshProUGUI bestRankLabel;

    [SerializeField]
    private Image background;
    [SerializeField]
    private Image logo;

    [SerializeField]
    private Color defaultBackgroundColor1;
    [SerializeField]
    private Color defaultBackgroundColor2;
    [SerializeField]
    private Color specialBackgroundColor1;
    [SerializeField]
    private Color specialBackgroundColor2;

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// A bestRank of 0 or less, such as the -1 the modal passes for no rank, shows a dash.
    /// </summary>
    public void Setup(bool backgroundColor, int bestRank, int participationCount, int competitionId)
    {
        // A win uses the special background pair, and backgroundColor only chooses which of the
        // two colors.
        if (bestRank == 1)
        {
            background.color = backgroundColor ? specialBackgroundColor1 : specialBackgroundColor2;
        }
        else
        {
            background.color = backgroundColor ? defaultBackgroundColor1 : defaultBackgroundColor2;
        }

        if (bestRank <= 0)
        {
            bestRankLabel.text = "-";
        }
        else if (bestRank == 1)
        {
            // First-place text is wrapped in a color tag, unlike the other ranks.
            bestRankLabel.text = "<color=#FFD400FF>" + Helpers.GetRankText(bestRank) + "</color>";
        }
        else
        {
            bestRankLabel.text = Helpers.GetRankText(bestRank);
        }

        CompetitionStaticData competitionStaticData = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetitionStaticData(competitionId);
        string competitionName = competitionStaticData.Name;
        // The participation line sits under the name on a second line, in its own color tag.
        competitionNameLabel.text = competitionName + "\n<color=#B7B7B7>" + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_STATISTICS_PARTICIPATIONS").Replace("{1}", participationCount.ToString()) + "</color>";
        
        // Without a logo name, the label starts at 5% of the row width and the logo is hidden;
        // with one, it starts at 20% to leave room for the loaded logo.
        if (competitionStaticData.LogoImageName == null || competitionStaticData.LogoImageName == string.Empty)
        {
            competitionNameLabel.rectTransform.anchorMin = new Vector2(0.05f, 0f);
            logo.gameObject.SetActive(false);
        }
        else
        {
            competitionNameLabel.rectTransform.anchorMin = new Vector2(0.2f, 0f);
            logo.gameObject.SetActive(true);
            SpriteLoader.LoadSprite(logo, competitionStaticData.LogoImageAssetBundle, competitionStaticData.LogoImageName);
        }
        // The offset is reset after the anchor change so the label sits exactly on its anchors.
        competitionNameLabel.rectTransform.anchoredPosition = new Vector2(0f, 0f);
    }
    #endregion

}
