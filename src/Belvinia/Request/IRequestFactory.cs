namespace Belvinia.Request
{
    /// <summary>
    /// Source of a service's requests, settable on every service; the SDK's own HTTP requests are used.
    /// </summary>
    public interface IRequestFactory
    {
    }
}
