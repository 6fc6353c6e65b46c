namespace Belvinia.Core
{
    /// <summary>
    /// Something that talks to the platform through CommunicationModule.
    /// </summary>
    public interface ICommunicationModule
    {
    }
}
