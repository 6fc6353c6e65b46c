using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One notification bubble at a side of the race screen (a group ahead or behind, a rival
/// attacking off screen, a gate ahead). Tapping it runs its action, such as moving the camera.
/// </summary>
public class InGameSmallNotificationController : MonoBehaviour
{
    public TextMeshProUGUI ValueLabel;
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI TextLabel;
    public Image JerseyImage;
    public Button Button;

    private Action clickAction;
    private float autoHideTimer;

    void Awake()
    {
        Button.onClick.AddListener(OnClick);
    }

    void Update()
    {
        if (autoHideTimer > 0f)
        {
            autoHideTimer -= Time.unscaledDeltaTime;
            if (autoHideTimer <= 0f)
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// Shows the bubble; with autoHideTime above zero it hides itself after that many real
    /// seconds.
    /// </summary>
    public void Show(string value, string name, string text, bool hideJersey, JerseyType jersey, Action onClick, float autoHideTime = 0f)
    {
        ValueLabel.text = value;
        NameLabel.text = name;
        TextLabel.text = text;
        JerseyImage.gameObject.SetActive(!hideJersey && jersey != JerseyType.UNKNOWN_JERSEY);
        clickAction = onClick;
        autoHideTimer = autoHideTime;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        autoHideTimer = 0f;
        gameObject.SetActive(false);
    }

    public bool IsShown()
    {
        return gameObject.activeSelf;
    }

    public void OnClick()
    {
        if (clickAction != null)
        {
            clickAction();
        }
    }
}
