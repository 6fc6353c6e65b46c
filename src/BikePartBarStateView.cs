/*
 * Shows one stat as a bar whose fill width is set by the fill's right anchor, so 0.4 puts its edge
 * at 40% of the parent. tempFill is a second fill that previews a higher value. All values apply
 * at once.
 */
using DG.Tweening;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BikePartBarStateView : MonoBehaviour
{

    public BikeParamType panelType;

    public TextMeshProUGUI statsLabel;
    public TextMeshProUGUI value;
    public RectTransform fill;
    public RectTransform tempFill;

    public RectTransform fillArea;
    private float maxWidth;
    private int paramValue;

    /// <summary>
    /// The label comes from paramValue, so callers that want other text call UpdateLabels
    /// afterwards.
    /// </summary>
    public void UpdateBar(float normalValue, float delay = 0)
    {
        fill.DOKill(true);
        fill.anchorMax = new Vector2(normalValue, fill.anchorMax.y);
        value.text = paramValue.ToString();
    }

    public void UpdateTempBar(float normalValue, float delay = 0)
    {
        ResetTempBar();

        tempFill.DOKill(true);
        tempFill.anchorMax = new Vector2(normalValue, tempFill.anchorMax.y);
    }

    /// <summary>
    /// Unlike UpdateTempBar, this stops tweens without completing them before emptying the preview
    /// fill.
    /// </summary>
    public void ResetTempBar(float delay = 0)
    {
        tempFill.DOKill();
        tempFill.anchorMax = new Vector2(0, tempFill.anchorMax.y);
    }


	internal void UpdateLabels (string _value)
	{
		value.text = _value;
	}

    internal void HideLabels()
    {
        value.text = string.Empty;
        value.gameObject.SetActive(false);
    }
}
