/*
 * Drives a UI panel for one bike part: it shows the part's level out of the maximum level and a
 * localized title chosen by part type. It also turns a warning object on or off depending on the
 * player's hard currency and the part's current level. SetBikePart stores the item and calls
 * UpdateStats, so bikePart must be assigned before UpdateStats is called directly. Show, Hide and
 * Focus animate the panel's CanvasGroup and local x position with 0.5 s tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class BikePartPanelView : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public RectTransform rectTransform;
    public Button button;

    public TextMeshProUGUI level;
    public TextMeshProUGUI title;

    public BikePartItem bikePart;

    public GameObject warningContent;

    /// <summary>
    /// The fade runs from 1 to 0 over 0.5 s and starts only after the given delay.
    /// </summary>
    public void Hide(float delay = 0)
    {
        Fader.Fade(canvasGroup, 1.0f, 0.0f, 0.5f).SetDelay(delay);
    }

    public void Show(float delay = 0)
    {
        // Alpha and x are set right away, before the delay, so the panel waits hidden 100 units to
        // the right and does not show at its final place while the tweens are delayed.
        canvasGroup.alpha = 0.0f;
        Vector2 pos = rectTransform.localPosition;
        pos.x = 100;
        rectTransform.localPosition = pos;

        // Both tweens share the same 0.5 s duration and delay, so the slide to x = 0 and the
        // fade-in run together.
        Fader.Fade(canvasGroup, 0.0f, 1.0f, 0.5f).SetDelay(delay);
        rectTransform.DOLocalMoveX(0, 0.5f).SetDelay(delay);
    }

    public void HideWarning()
    {
        warningContent.SetActive(false);
    }

    public void ShowWarning()
    {
        warningContent.SetActive(true);
    }

    public void SetBikePart(BikePartItem _bikePart)
    {
        bikePart = _bikePart;

        UpdateStats();
    }

    public void UpdateStats()
    {
        // The result reads as current level over maximum, for example level 3 of a part whose
        // maximum is 5 gives "3/5".
        level.text = bikePart.Level + "/" + Singleton<GameDataManager>.Instance.BikeStaticData.GetMaximumLevel(bikePart.Type);

        // The warning is hidden when the next part costs more than the player's hard currency, or
        // when the level is already at or above the maximum. This check reads the current level
        // from the player's BikeData, not from bikePart.Level. Because of the "or", the
        // maximum-level lookup is skipped whenever the price test is already true.
        if (Singleton<GameDataManager>.Instance.BikeStaticData.GetNextPart(bikePart.Type, Singleton<GameDataManager>.Instance.PlayerStateData.BikeData.GetCurrentLevel(bikePart.Type)).Price > Singleton<FenvaLin.Player.PlayerInventory>.Instance.HardCurrencyAmount
            || Singleton<GameDataManager>.Instance.BikeStaticData.GetPart(bikePart.Type, Singleton<GameDataManager>.Instance.PlayerStateData.BikeData.GetCurrentLevel(bikePart.Type)).Level >= Singleton<GameDataManager>.Instance.BikeStaticData.GetMaximumLevel(bikePart.Type))
        {
            warningContent.SetActive(false);
        }
        else
        {
            warningContent.SetActive(true);
        }

        // A part type with no case here leaves the title text as it was.
        switch (bikePart.Type)
        {
            case BikePartType.FRAME:
                title.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_FRAMES");
                break;
            case BikePartType.HANDLEBAR:
                title.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_HANDLEBARS");
                break;
            case BikePartType.PEDAL:
                title.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_PEDALS");
                break;
            case BikePartType.SHIFTER:
                title.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_SHIFTERS");
                break;
            case BikePartType.WHEEL:
                title.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_WHEELS");
                break;
        }
    }

    internal void Focus()
    {
        // Slides right by half the panel's own width while fading out, with no delay.
        rectTransform.DOLocalMoveX(rectTransform.rect.width / 2, 0.5f);
        Fader.Fade(canvasGroup, 1.0f, 0.0f, 0.5f);
    }
}
