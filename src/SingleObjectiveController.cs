/*
 * Fills one objective row of a competition. It picks a localized description by objective type,
 * loads the icon from a sprite set chosen by competition type, shows progress as current over
 * target, and turns on a check mark once the target is met.
 */
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SingleObjectiveController : MonoBehaviour
{
	public TextMeshProUGUI currentValue;

	public TextMeshProUGUI nextValue;

	public TextMeshProUGUI currentSpecialValue;

	public TextMeshProUGUI nextSpecialValue;

	public GameObject check;

	public TextMeshProUGUI description;

	public Image ObjectiveImage;

	internal void drawObjective(CompetitionObjectivesSingleData competitionObjectivesSingleData, CompetitionType competitionType)
	{
		// Objective types not handled below leave this empty, so the description label is shown
		// blank.
		string text = string.Empty;
		switch (competitionObjectivesSingleData.Type)
		{
		case CareerObjectiveType.BE_TOP_1_STAGE_RANKING:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_WIN_STAGE_X_TIMES");
			break;
		case CareerObjectiveType.BE_TOP_X_STAGE_RANKING:
			// Only the three top-X objectives fill the {1} placeholder, using TargetValueSpecial.
			// For example, a value of 3 replaces "{1}" with "3". The other texts are used as
			// localized.
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_PARTICULAR_AMOUNT_OF_TIMES").Replace("{1}", competitionObjectivesSingleData.TargetValueSpecial.ToString());
			break;
		case CareerObjectiveType.SPRINT_POINTS:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_SPRINT_POINTS");
			break;
		case CareerObjectiveType.MOUNTAIN_POINTS:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_MOUNTAIN_POINTS");
			break;
		case CareerObjectiveType.BE_TOP_X_TIME_RANKING:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_TIME_RANKING");
			break;
		case CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_DEFEND_TIME_RANKING_JERSEY_X_TIMES");
			break;
		case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_SPRINT_RANKING").Replace("{1}", competitionObjectivesSingleData.TargetValueSpecial.ToString());
			break;
		case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_DEFEND_SPRINT_RANKING_JERSEY_X_TIMES");
			break;
		case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_MOUNTAIN_RANKING").Replace("{1}", competitionObjectivesSingleData.TargetValueSpecial.ToString());
			break;
		case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_DEFEND_MOUNTAIN_RANKING_JERSEY_X_TIMES");
			break;
		case CareerObjectiveType.OBJECTIVE_TUTORIAL_1:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_1");
			break;
		case CareerObjectiveType.OBJECTIVE_TUTORIAL_2:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_2");
			break;
		case CareerObjectiveType.OBJECTIVE_TUTORIAL_3:
			text = Singleton<LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_3");
			break;
		}
		// Only the Vuelta competition uses its own icon set; every other competition type loads
		// the fenvalin one.
		string assetPath = ((competitionType != CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION) ? "objectives-icons-fenvalin" : "objectives-icons-lv");
		// ImageName picks the sprite inside whichever set was chosen above.
		SpriteLoader.LoadSprite(ObjectiveImage, assetPath, competitionObjectivesSingleData.ImageName, false);
		currentValue.text = competitionObjectivesSingleData.CurrentValue.ToString();
		// The two labels read as a fraction. A current value of 2 and a target of 5 show "2" and
		// "/5".
		nextValue.text = "/" + competitionObjectivesSingleData.TargetValue;
		description.text = text;
		// Meeting or passing the target counts as done, so 5 of 5 and 6 of 5 both show the check.
		if (competitionObjectivesSingleData.CurrentValue >= competitionObjectivesSingleData.TargetValue)
		{
			check.gameObject.SetActive(true);
		}
		else
		{
			check.gameObject.SetActive(false);
		}
	}
}
