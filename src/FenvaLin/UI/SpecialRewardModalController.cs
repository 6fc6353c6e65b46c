namespace FenvaLin.UI
{
    /// <summary>
    /// Announces a special reward; opened when the profile grants one.
    /// </summary>
    public class SpecialRewardModalController : AbstractModalController
    {
    }
}
