/// <summary>
/// Purchase offer modal of the events screen, found through ModalManager by type and name.
/// </summary>
public class StandardPurchaseModalController : AbstractModalController
{
}
