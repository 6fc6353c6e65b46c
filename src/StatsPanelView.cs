/*
 * Shows one bike parameter as a fill bar with a "value/max" label, plus a temporary preview bar.
 * The bars are sized by setting anchorMax.x to a fraction between 0 and 1. UpdateStats sets the
 * main bar and the text. UpdateTempBar sets the preview and shows "+influence" when it is
 * positive. ResetTempBar collapses the preview to zero.
 */
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class StatsPanelView : MonoBehaviour
{
    public BikeParamType panelType;

    public TextMeshProUGUI statsLabel;

    public TextMeshProUGUI value;

    public TextMeshProUGUI plus;

    public RectTransform fill;
    public RectTransform tempFill;
    public RectTransform fillArea;

    private float maxWidth;

    private int paramValue;
    private bool shouldUpdate;

    private void Awake()
    {
        maxWidth = fill.rect.width;
    }

    public void UpdateStats(float paramValue, float maxValue, float normalValue, float delay = 0)
    {
        UpdateBar(normalValue, delay);
        // For example, 12 and 20 give "12/20".
        value.text = paramValue.ToString() + "/" + maxValue.ToString();
    }

    public void UpdateBar(float normalValue, float delay = 0)
    {
        // Tweens are killed with completion, so any pending tween jumps to its end before the new
        // anchor is set.
        DOTween.Kill(tempFill, true);

        DOTween.Kill(fill, true);
        fill.anchorMax = new Vector2(normalValue, fill.anchorMax.y);
    }

    public void UpdateTempBar(float normalValue, float influence, float delay = 0)
    {
        DOTween.Kill(tempFill, true);
        // anchorMax.x is a fraction of the parent's width, so 0.75 places the right edge three
        // quarters of the way across.
        tempFill.anchorMax = new Vector2(normalValue, tempFill.anchorMax.y);
        tempFill.DOAnchorPos(new Vector2(0, 0), 0.3f).SetDelay(delay);

        // A zero or negative influence hides the label, while 2.5 shows "+2.5".
        if (influence > 0)
        {
            plus.gameObject.SetActive(true);
            plus.text = "+" + influence.ToString();
        }
        else
        {
            plus.gameObject.SetActive(false);
        }
    }

    public void ResetTempBar(float delay = 0)
    {
        plus.gameObject.SetActive(false);
        // The tween is killed without completing, and the preview is collapsed by setting
        // anchorMax.x to 0.
        DOTween.Kill(tempFill, false);
        tempFill.anchorMax = new Vector2(0, tempFill.anchorMax.y);
        tempFill.DOAnchorPos(new Vector2(0, 0), 0.6f).SetDelay(delay);
    }
}
