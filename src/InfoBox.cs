/*
 * Shows queued title-and-message notices one at a time in a box that opens, closes by itself and
 * can carry one action button. Callers push notices with AddInfoBoxText and may set a one-shot
 * callback with SetActionForButton. Each ticking frame, Update runs the auto-close check, counts
 * down the open/close timer and then tries to show the next notice. A notice is shown only while
 * the box is closed, its 0.4 s closing time has run out and any delay has passed. In tutorial mode
 * the box has no arrows and no time-out, and it closes whenever another notice is waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Enums;
using DG.Tweening;
using FenvaLin.Localization;
using UnityEngine;
using UnityEngine.UI;

public class InfoBox : MonoBehaviour
{
    /// <summary>
    /// One queued notice. ButtonLabelLocId is a localization key, and null means the notice has no
    /// button.
    /// </summary>
    protected class InfoBoxMessage
    {
        public InfoSpeechesPriority Priority;
        public string Title;
        public string Message;
        public string ButtonLabelLocId;

        public InfoBoxMessage(InfoSpeechesPriority priority, string title, string message, string buttonLabelLocId = null)
        {
            Priority = priority;
            Title = title;
            Message = message;
            ButtonLabelLocId = buttonLabelLocId;
        }
    }

    public GameObject InfoBoxParent;
    public TMPro.TextMeshProUGUI InfoBoxTitleLabel;
    public TMPro.TextMeshProUGUI InfoBoxMessageLabel;
    public GameObject InfoBoxButton;
    public TMPro.TextMeshProUGUI InfoBoxButtonLabel;
    public Image ArrowUp;
    public Image ArrowDown;
    public Action ButtonCallback;
    public Image AdvisorSprite;
    public Image Background1;
    public Image Background2;
    /// <summary>
    /// Notices wait here first in, first out, and the code sets no limit on how many can wait.
    /// </summary>
    Queue<InfoBoxMessage> MessagesQueue = new Queue<InfoBoxMessage>();

    public float OpenedOffset = -337;
    public float DefaultPos = 212;

    /// <summary>
    /// Counts down in real seconds on every frame the box ticks. Closing sets it to 0.4, so the
    /// next notice waits that long.
    /// </summary>
    private float openingTimer = 0;
    private bool isOpening = false;
    private bool isTutorial = false;

    /// <summary>
    /// Real seconds an open, non-tutorial box stays up. It is reset to 5.4 each time the box opens
    /// or closes.
    /// </summary>
    private float BeingAutoClosedTimer = 5.4f;
    private float unscaledDeltaTimePreviousTime;
    private float unscaledDeltaTime;
    /// <summary>
    /// Counts down in scaled game time, unlike the other timers, so changes to the time scale speed
    /// it up or slow it down.
    /// </summary>
    private float delayTimer = 0;

    public bool IsTutorialInfoBox = false;

    /// <summary>
    /// Reports the open/closed flag, not whether the opening has finished.
    /// </summary>
    public bool IsOpened
    {
        get
        {
            return isOpening;
        }
    }

    // Use this for initialization
    public void Start()
    {
        // Without a GameplayController the box always runs in tutorial mode.
        if (GameplayController.Instance == null || GameplayController.Instance.IsTutorial || IsTutorialInfoBox)
        {
            ArrowUp.gameObject.SetActive(false);
            ArrowDown.gameObject.SetActive(false);
            isTutorial = true;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        // The box ticks when there is no controller, when the race is running and not paused, or
        // when it is a tutorial box. Otherwise all its timers stand still.
        if (GameplayController.Instance == null || ((!GameplayController.Instance.Finished && !GameplayController.Instance.IsPaused()) || IsTutorialInfoBox))
        {
            // Frame time comes from realtimeSinceStartup, so a zero time scale does not freeze the
            // box. While the previous time is still 0, the first tick gets a delta of 0.
            unscaledDeltaTime = unscaledDeltaTimePreviousTime == 0 ? 0 : Time.realtimeSinceStartup - unscaledDeltaTimePreviousTime;
            unscaledDeltaTimePreviousTime = Time.realtimeSinceStartup;
            UpdateAutoClose();
            UpdatePosition();
            CheckForNewMessage();
        }
    }

    public void AddInfoBoxText(InfoSpeechesPriority priority, string title, string message, string buttonLabelLocId = null, float delay = 0.0f)
    {
        MessagesQueue.Enqueue(new InfoBoxMessage(priority, title, message, buttonLabelLocId));
        // Each call overwrites any pending delay, so the latest delay applies to whichever notice
        // is next in the queue.
        delayTimer = delay;
    }

    public void SetActionForButton(Action callbackAction)
    {
        ButtonCallback = callbackAction;
    }

    public void Clicked()
    {
        OnPress(true);
    }

    public void OnPress(bool pressed)
    {
        if (pressed && ButtonCallback != null)
        {
            // The callback is cleared before it runs. It therefore fires once per
            // SetActionForButton, and it may install a new callback from inside itself.
            var callback = ButtonCallback;
            ButtonCallback = null;
            callback();
        }
    }

    public void InfoBoxTapped()
    {
        Open(!isOpening);
    }

    /// <summary>
    /// Timers reset only when the state actually changes, but the arrows are refreshed on every
    /// call. Closing also hides the button, while opening leaves button visibility to
    /// CheckForNewMessage.
    /// </summary>
    public void Open(bool open = true)
    {
        if (isOpening != open)
        {
            isOpening = open;
            if (open)
            {
                openingTimer = 0.4f - openingTimer;
            }
            else
            {
                openingTimer = 0.4f;
            }
            BeingAutoClosedTimer = 5.4f;
        }
        ArrowUp.gameObject.SetActive(isOpening && !isTutorial);
        ArrowDown.gameObject.SetActive(!isOpening && !isTutorial);

        if (!open)
        {
            InfoBoxButton.SetActive(open);
        }
    }

    private void CheckForNewMessage()
    {
        if (delayTimer > 0)
        {
            delayTimer -= Time.deltaTime;
        }

        // Example: a notice added with a 1 s delay just after the box closed appears once both the
        // 0.4 s real-time wait and the 1 s scaled delay have passed.
        if (!isOpening && openingTimer <= 0 && delayTimer <= 0 && MessagesQueue.Count > 0)
        {
            var message = MessagesQueue.Dequeue();

            InfoBoxTitleLabel.text = message.Title;
            InfoBoxMessageLabel.text = message.Message;
            InfoBoxButton.SetActive(message.ButtonLabelLocId != null);
            InfoBoxButtonLabel.text = message.ButtonLabelLocId != null ? LocalizationManager.Instance.GetLocalizedString(message.ButtonLabelLocId) : string.Empty;

            // Colors are reset for every notice shown, so a tint set elsewhere on these elements
            // lasts only until the next notice.
            this.InfoBoxTitleLabel.color = new Color(1.0f, 0.93f, 0.0f);
            this.InfoBoxMessageLabel.color = Color.white;
            if (AdvisorSprite != null)
                this.AdvisorSprite.color = Color.white;
            if (Background1 != null)
                this.Background1.color = Color.white;
            if (Background2 != null)
                this.Background2.color = Color.white;
            Open();
        }
    }

    private void UpdatePosition()
    {
        openingTimer -= unscaledDeltaTime;
    }

    private void UpdateAutoClose()
    {
        // In tutorial mode an open box closes as soon as another notice is queued. The new notice
        // then replaces it after the 0.4 s wait instead of the box timing out.
        if (isTutorial)
        {
            if (MessagesQueue.Count > 0)
            {
                Open(false);
            }
        }
        else if (isOpening)
        {
            BeingAutoClosedTimer -= unscaledDeltaTime;
            if (BeingAutoClosedTimer <= 0)
            {
                Open(false);
            }
        }
    }
}
