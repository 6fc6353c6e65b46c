using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Holder of the session the requests are made in.
    /// </summary>
    public interface ISessionsService
    {
        Session CurrentSession { get; set; }
    }
}
