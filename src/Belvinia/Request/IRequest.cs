namespace Belvinia.Request
{
    /// <summary>
    /// A request sent to the platform.
    /// </summary>
    public interface IRequest
    {
    }
}
