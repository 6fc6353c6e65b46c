/*
 * Shows one stat as a value label and a filled bar, plus a second temporary bar animated with
 * DOTween to preview a change. Both bars take their length from anchorMax.x, a normalized 0 to 1
 * value.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class StatsTrainingView : MonoBehaviour {
	public TextMeshProUGUI statsLabel;
	public TextMeshProUGUI valueLabel;
	public TextMeshProUGUI plus;
	public GameObject plusContainer;
	public RectTransform fill;
	public RectTransform tempFill;
	public RectTransform fillArea;

	private float maxWidth;
	private int paramValue;
	private bool shouldUpdate;
	void Awake() {

		maxWidth = fill.rect.width;
	}

	public void UpdateStats(float paramValue, float maxValue, float normalValue, float delay = 0){
		UpdateBar (normalValue, delay);
		valueLabel.text = paramValue.ToString() + "/" + maxValue.ToString ();
	}

	public void UpdateBar(float value, float delay = 0){
		// DOKill(true) completes any running tweens at once, so they can't overwrite the new
		// anchor afterward.
		tempFill.DOKill (true);
		fill.DOKill (true);


		fill.anchorMax = new Vector2 (value, fill.anchorMax.y);
	}

	public void UpdateTempBar(float normalValue, float delay = 0){
		tempFill.DOKill (true);
		tempFill.anchorMax = new Vector2 (normalValue, tempFill.anchorMax.y);
		// The temporary bar jumps to x = -350 at once, then slides back to 0 over 0.3 seconds
		// after the delay.
		tempFill.DOAnchorPos (new Vector2 (-350, 0), 0);
		tempFill.DOAnchorPos (new Vector2 (0, 0), 0.3f).SetDelay(delay);

		plus.gameObject.SetActive(false);
		plusContainer.SetActive(false);
	}

	public void ResetTempBar(float delay = 0){
		plus.gameObject.SetActive(false);
		// DOKill(false) stops tweens without completing them, leaving the bar where it was before
		// it slides out over 0.6 seconds.
		tempFill.DOKill(false);
		tempFill.anchorMax = new Vector2 (0, tempFill.anchorMax.y);
		tempFill.DOAnchorPos (new Vector2 (-350, 0), 0.6f).SetDelay(delay);
	}

	internal void SetValue(float value){
		// The value is floored, so 12.9 shows as "12".
		valueLabel.text = Mathf.FloorToInt (value).ToString ();
	}

	internal void SetValue (string value) {
		valueLabel.text = value;
	}
}
