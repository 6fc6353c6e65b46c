/*
 * Animates a two-state button. Enable grows AbleToFill, shrinks UnableToFill and turns Cross back
 * to 0°. Disable does the reverse and turns Cross to -45°. OnTouch, only while active, restarts a
 * bounce of AbleToFill and Cross from 0.8 scale. Reset hides UnableToFill after the base reset.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class FillButtonController : TwoStatesButton
{
    public RectTransform AbleToFill;
    public RectTransform UnableToFill;
    public RectTransform Cross;

    public GameObject PrefabParticle;

    public override void OnTouch()
    {
        if (active)
        {
            // Running tweens are killed without completing, so a repeated tap restarts the bounce
            // from 0.8 instead of snapping to the end.
            DOTween.Kill(AbleToFill, false);
            AbleToFill.localScale = new Vector3(0.8f, 0.8f, 1);
            AbleToFill.DOScale(1, 2).SetEase(Ease.OutElastic);

            Cross.localScale = new Vector3(0.8f, 0.8f, 1);
            Cross.DOScale(1, 1);
        }
    }

    public override void Disable()
    {
        UnableToFill.DOScale(1, 1).SetEase(Ease.OutBack);
        AbleToFill.DOScale(0, 1);
        Cross.DOLocalRotate(new Vector3(0, 0, -45), 1).SetEase(Ease.OutBack); ;

        base.Disable();
    }

    public override void Enable()
    {
        AbleToFill.DOScale(1, 1).SetEase(Ease.OutBack);
        UnableToFill.DOScale(0, 1);
        Cross.DOLocalRotate(new Vector3(0, 0, 0), 1).SetEase(Ease.OutBack); ;

        base.Enable();
    }

    public override void Reset()
    {
        base.Reset();

        UnableToFill.localScale = Vector3.zero;
    }
}
