/*
 * Draws one skill row as a value bar and a training bar, both sized by anchorMax as fractions of
 * 100.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FenvaLin.Localization;

public class CyclistDetailsPopupSkillGauge : MonoBehaviour 
{
    [SerializeField]
    private TextMeshProUGUI skillLabel;
    [SerializeField]
    private TextMeshProUGUI skillValueLabel;
    [SerializeField]
    private TextMeshProUGUI skillValueShadowLabel;
    [SerializeField]
    private Image skillValueGauge;
    [SerializeField]
    private Image skillTrainingEffectGauge;

    public void SetValues(string locId, float skillValue, float trainingEffectValue)
    {
        skillLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(locId);
        skillValueLabel.text = skillValue.ToString("0") + "%";
        skillValueShadowLabel.text = skillValueLabel.text;
        // A skill of 60 puts the right anchor at 0.6; with a training effect of 10, the training
        // bar reaches 0.7, so the gap between them shows the effect. Neither bar is clamped.
        skillValueGauge.rectTransform.anchorMax = new Vector2(skillValue / 100.0f, 1.0f);
        // Offsets are reset after the anchor change so each bar starts at its left anchor.
        skillValueGauge.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
        skillTrainingEffectGauge.rectTransform.anchorMax = new Vector2((skillValue + trainingEffectValue) / 100.0f, 1.0f);
        skillTrainingEffectGauge.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
    }
}
