/*
 * Animates a toggle between a plus icon and a minus icon. Enable shrinks the minus icon and pops
 * the plus icon in, Disable does the reverse, and Reset switches to the plus icon with no
 * animation.
 */
using DG.Tweening;
using UnityEngine;

public class ShowDetailsButtonController : TwoStatesButton
{
	public RectTransform plusButton;

	public RectTransform minusButton;
	private CanvasGroup canvasMinus;
	private CanvasGroup canvasPlus;

	private void Awake()
	{
		// Canvas groups are added here so that Enable and Disable can fade the icons, which means
		// Awake must run before either of them.
		canvasMinus = minusButton.gameObject.AddComponent<CanvasGroup>();
		canvasPlus = plusButton.gameObject.AddComponent<CanvasGroup>();
	}

	public override void Reset()
	{
		minusButton.gameObject.SetActive(false);
		plusButton.gameObject.SetActive(true);
		base.Reset();
	}

	public override void Enable()
	{
		Sequence sequence = DOTween.Sequence();
		plusButton.transform.localScale = new Vector3(1f, 1f, 1f);
		// Moving the incoming icon to the first sibling draws it behind the outgoing one while
		// that icon shrinks.
		plusButton.transform.SetAsFirstSibling();
		canvasPlus.alpha = 0f;
		sequence.Append(minusButton.DOScale(0f, 0.2f));
		// From() makes the icon start at scale 0.5 and spring back to the 1 set above, over 0.5 s,
		// once the 0.2 s shrink has finished.
		sequence.Append(plusButton.DOScale(0.5f, 0.5f).SetEase(Ease.OutElastic).From());
		// The fade is placed at time 0 with a 0.2 s delay, so it runs from 0.2 s to 0.5 s,
		// alongside the pop.
		sequence.Insert(0f, canvasPlus.DOFade(1f, 0.3f).SetDelay(0.2f));
		sequence.Play();
		plusButton.gameObject.SetActive(true);
		base.Enable();
	}

	public override void Disable()
	{
		Sequence sequence = DOTween.Sequence();
		minusButton.transform.localScale = new Vector3(1f, 1f, 1f);
		minusButton.transform.SetAsFirstSibling();
		canvasMinus.alpha = 0f;
		sequence.Append(plusButton.DOScale(0f, 0.2f));
		sequence.Append(minusButton.DOScale(0.5f, 0.5f).SetEase(Ease.OutElastic).From());
		sequence.Insert(0f, canvasMinus.DOFade(1f, 0.3f).SetDelay(0.2f));
		sequence.Play();
		minusButton.gameObject.SetActive(true);
		base.Disable();
	}
}
