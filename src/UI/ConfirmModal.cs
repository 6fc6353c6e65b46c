using System;
using TMPro;

/// <summary>
/// Asks the player a yes/no question. The answer goes to the callback given to Setup: true from
/// the confirm button, false when the modal is closed instead.
/// </summary>
public class ConfirmModal : AbstractModalController
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI descriptionLabel;
    public TextMeshProUGUI confirmLabel;
    public TextMeshProUGUI cancelLabel;

    private Action<bool> answerCallback;

    public void Setup(string title, string description, string confirm, string cancel, Action<bool> callback)
    {
        titleLabel.text = title;
        descriptionLabel.text = description;
        confirmLabel.text = confirm;
        cancelLabel.text = cancel;
        answerCallback = callback;
        Open();
    }

    public override void onConfirm()
    {
        Answer(true);
    }

    public override void Close(UnityEngine.Object param = null)
    {
        Answer(false);
    }

    /// <summary>
    /// Closes the modal and answers once; a second close of the same question is ignored.
    /// </summary>
    private void Answer(bool answer)
    {
        if (!opened)
        {
            return;
        }
        base.Close();

        Action<bool> callback = answerCallback;
        answerCallback = null;
        if (callback != null)
        {
            callback(answer);
        }
    }
}
