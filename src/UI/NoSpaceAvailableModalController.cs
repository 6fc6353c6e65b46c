using TMPro;

/// <summary>
/// Tells the player the device lacks the space a download needs, showing both sizes.
/// </summary>
public class NoSpaceAvailableModalController : AbstractModalController
{
    public TextMeshProUGUI spaceNeededLabel;
    public TextMeshProUGUI spaceAvailableLabel;

    /// <summary>
    /// Shows the sizes in the largest fitting unit, e.g. 52428800 bytes as "50 MB".
    /// </summary>
    public void Init(ulong spaceNeeded, ulong spaceAvailable)
    {
        spaceNeededLabel.text = Helpers.FormatFileSize((long)spaceNeeded);
        spaceAvailableLabel.text = Helpers.FormatFileSize((long)spaceAvailable);
    }

    public void Open(ulong spaceNeeded, ulong spaceAvailable)
    {
        Init(spaceNeeded, spaceAvailable);
        Open();
    }
}
