namespace FenvaLin.Services
{
    /// <summary>
    /// Empty subclass that adds nothing to Belvinia.Controller.
    /// </summary>
    public class BelviniaController : Belvinia.Controller
    {
        public BelviniaController()
        {
        }
    }
}
