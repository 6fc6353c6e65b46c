using TMPro;

/// <summary>
/// Tells the player something: a title, a text and one button that closes it.
/// </summary>
public class InfoModal : AbstractModalController
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI descriptionLabel;
    public TextMeshProUGUI buttonLabel;

    public void Setup(string title, string description, string button)
    {
        titleLabel.text = title;
        descriptionLabel.text = description;
        buttonLabel.text = button;
        Open();
    }
}
