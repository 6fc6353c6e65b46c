namespace FenvaLin.UI
{
    /// <summary>
    /// Asks the player to rate the game; opened when the profile asks for it.
    /// </summary>
    public class RateAppModalController : AbstractModalController
    {
    }
}
