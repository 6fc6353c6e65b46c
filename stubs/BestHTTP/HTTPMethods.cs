// Stand-in for BestHTTP's HTTPMethods enum (outside HTTP library; not rebuilt). The game's Belvinia SDK names the verb
// of each request with it; the SDK's CommunicationModule sends the requests through System.Net.Http.
namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post,
        Put,
        Delete
    }
}
