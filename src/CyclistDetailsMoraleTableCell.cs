/*
 * Renders one row of the morale table and maps morale enums to localized names. Setup picks an
 * alternating background, overrides it for influences that come from item cards, and shows the
 * points for one occurrence from GameDataManager next to the occurrence count worked out by the
 * caller. The two static GetMoraleInfluenceName overloads turn an item type or an influence type
 * into a localization key and return the localized text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FenvaLin.Localization;

public class CyclistDetailsMoraleTableCell : MonoBehaviour 
{
    #region SETTINGS

    [SerializeField]
    private TextMeshProUGUI pointsLabel;
    [SerializeField]
    private TextMeshProUGUI quantityLabel;
    [SerializeField]
    private TextMeshProUGUI nameLabel;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Color defaultBackgroundColor1;
    [SerializeField]
    private Color defaultBackgroundColor2;
    [SerializeField]
    private Color specialBackgroundColor;
    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// backgroundColor is a flag that chooses between the two default colors, not a color itself;
    /// quantity is shown as given.
    /// </summary>
    public void Setup(bool backgroundColor, MoraleInfluenceType type, int quantity)
    {
        background.color = backgroundColor ? defaultBackgroundColor1 : defaultBackgroundColor2;
        // Influences from item cards replace the striped color with the special one.
        if (MoraleInfluenceTypeHelper.IsInfluenceFromItemCard(type))
        {
            background.color = specialBackgroundColor;
        }
        int points = Singleton<GameDataManager>.Instance.MoraleInfluences[type];
        // Positive points get a plus sign: 5 shows "+5", -3 shows "-3" and 0 shows "0".
        pointsLabel.text = (points > 0 ? "+" : string.Empty) + points.ToString();
        // The count is shown with a leading x, so 3 becomes "x3".
        quantityLabel.text = "x" + quantity.ToString();
        nameLabel.text = GetMoraleInfluenceName(type);
        
    }

    #endregion

    #region PUBLIC STATIC METHODS

    /// <summary>
    /// Item types map to ID_MORALE_ keys. Any value not listed falls through default into
    /// ATTENTION_FROM_DIRECTOR and gets that key.
    /// </summary>
    public static string GetMoraleInfluenceName(MoraleItemType itemType)
    {
        string result = string.Empty;
        switch (itemType)
        {
            default:
            case MoraleItemType.ATTENTION_FROM_DIRECTOR:
                result = "ID_MORALE_ATTENTION_FROM_DIRECTOR";
                break;
            case MoraleItemType.SPA:
                result = "ID_MORALE_SPA";
                break;
            case MoraleItemType.SPONSOR:
                result = "ID_MORALE_SPONSOR";
                break;
            case MoraleItemType.PRESS_CONFERENCE:
                result = "ID_MORALE_PRESS_CONFERENCE";
                break;
        }
        return Singleton<LocalizationManager>.Instance.GetLocalizedString(result);
    }

    /// <summary>
    /// Influence types map to the longer ID_MORALE_NAME_ keys, which are separate from the
    /// item-type keys above.
    /// </summary>
    public static string GetMoraleInfluenceName(MoraleInfluenceType type)
    {
        string result = string.Empty;
        switch (type)
        {
            case MoraleInfluenceType.ATTENTION_FROM_DIRECTOR:
                result = "ID_MORALE_NAME_ATTENTION_FROM_DIRECTOR";
                break;
            case MoraleInfluenceType.SPONSOR:
                result = "ID_MORALE_NAME_SPONSOR";
                break;
            case MoraleInfluenceType.SPA:
                result = "ID_MORALE_NAME_SPA";
                break;
            case MoraleInfluenceType.PRESS_CONFERENCE:
                result = "ID_MORALE_NAME_PRESS_CONFERENCE";
                break;
            case MoraleInfluenceType.PERFECT_NIGHT_SLEEP:
                result = "ID_MORALE_NAME_PERFECT_NIGHT_SLEEP";
                break;
            case MoraleInfluenceType.FINISHED_PHYSICAL_TRAINING:
                result = "ID_MORALE_NAME_FINISHED_PHYSICAL_TRAINING";
                break;
            case MoraleInfluenceType.TEAM_ON_TOP_OF_TEAM_RANKING_BIG_COMPETITION:
                result = "ID_MORALE_NAME_TEAM_ON_TOP_OF_TEAM_RANKING_BIG_COMPETITION";
                break;
            case MoraleInfluenceType.WON_PREVIOUS_STAGE_BIG_COMPETITION:
                result = "ID_MORALE_NAME_WON_PREVIOUS_STAGE_BIG_COMPETITION";
                break;
            case MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION:
                result = "ID_MORALE_NAME_WEARING_A_JERSEY_BIG_COMPETITION";
                break;
            case MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY:
                result = "ID_MORALE_NAME_PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY";
                break;
            case MoraleInfluenceType.FIRST_ON_GATE:
                result = "ID_MORALE_NAME_FIRST_ON_GATE";
                break;
            case MoraleInfluenceType.SUCCESSFUL_ESCAPE:
                result = "ID_MORALE_NAME_SUCCESSFUL_ESCAPE";
                break;
            case MoraleInfluenceType.ESCAPE_CACHED:
                result = "ID_MORALE_NAME_ESCAPE_CACHED";
                break;
        }
        return Singleton<LocalizationManager>.Instance.GetLocalizedString(result);
    }
    #endregion

}
